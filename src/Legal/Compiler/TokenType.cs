/*
 * Classifies source-code tokens by numbered kind, running from layout and literals through syntax
 * to the names and members of namespaces, delegates, enums, classes, structs and interfaces.
 */
namespace Legal.Compiler
{
	#region Token 类型
	public enum TokenType
	{
		// 基础内容
		UNDEFINED = 0,  // 未知类型
		UNUSED = 1,  // 已经弃用

		// 基本类型
		LABEL = 2,  // 代码标记，"file: ..." 中 file 表示声明了一个名为 file 的标签

		/// <summary>
		/// The layout and annotation kinds, LINE through ATTRIBUTE, take values 3 to 7.
		/// </summary>
		LINE = 3,
		SPACE = 4,
		COMMENT = 5,
		PRAGMA = 6,
		ATTRIBUTE = 7,

		// 符号类型
		CHAR = 8,
		STRING = 9,
		LITERAL_STRING = 10,
		ORIGINAL_STRING = 11,
		STRING_INSERT_BEGIN = 12,
		STRING_INSERT_END = 13,

		ALPHA = 14,
		KEYWORD = 15,
		VAR = 16,

		// 值类型
		PARAMETER = 17,
		DIGITAL = 18,
		DATATYPE = 19,
		COMPLEX_DATA = 20,

		// 语法类型
		SYMBOL = 21,
		OPERATOR = 22,
		SEPARETOR = 23,
		BRACKETS = 24,

		// 命名空间
		NAMESPACE_NAME = 25,

		// 委托
		DELEGATE_NAME = 26,

		// 枚举
		ENUM_NAME = 27,
		ENUM_VALUE = 28,

		// 类
		CLASS_NAME = 29,
		/// <summary>
		/// Class, struct and interface each take three consecutive values, in the order name,
		/// property, function.
		/// </summary>
		CLASS_PROPERTY = 30,
		CLASS_FUNCTION = 31,

		// 结构
		STRUCT_NAME = 32,
		STRUCT_PROPERTY = 33,
		STRUCT_FUNCTION = 34,

		// 接口
		INTERFACE_NAME = 35,
		INTERFACE_PROPERTY = 36,
		INTERFACE_FUNCTION = 37,

		// 函数
		FUNCTION_FUNCTION = 38,
	}
	#endregion
}
