/*
 * Names the preprocessor directives that Sourcecode.Prepare reads into its PragmaNode tree.
 */
namespace Legal.Compiler
{
	public enum PragmaType
	{
		IF,
		ELIF,
		ELSE,
		ENDIF,
		DEFINE,
		UNDEF,
	}
}
