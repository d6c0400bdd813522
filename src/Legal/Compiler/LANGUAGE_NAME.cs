/*
 * Names the languages the tool reads. Each value is the slot of that language in X's keyword,
 * control, program, datatype, pragma, operator and modifier tables.
 */
namespace Legal.Compiler
{
	public enum LANGUAGE_NAME
	{
		CSHARP = 1,
		C = 2,
		CPP = 3,
		JAVA = 4,
		JAVA_SCRIPT = 5,
		TYPE_SCRIPT = 6,
		GO = 7,
		PYTHON = 8,
		CANGJIE = 9,
	}
}
