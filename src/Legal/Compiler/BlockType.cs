/*
 * Names the kinds of Block that Sourcecode.Parsing builds: type and namespace declarations,
 * functions, control statements, brace or indented bodies, case labels and single statements.
 */
namespace Legal.Compiler
{
	public enum BlockType
	{
		NAMESPACE,
		CLASS,
		RECORD,
		INTERFACE,
		STRUCT,
		ENUM,
		FUNCTION,
		CONTROL,
		BRACKETS,
		CASE,
		EXPRESSION,
	}
}
