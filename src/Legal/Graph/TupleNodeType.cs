/*
 * Numbers the kinds of control-flow graph node that a tuple's role maps to.
 */
namespace Legal.Graph
{
	/// <summary>
	/// Tuple 的角色转换成图的节点类型
	/// </summary>
	public enum TupleNodeType
	{
		// 无效节点
		UNDEFINDE = -1,

		// 代码的开始
		BEGIN = 0,

		// 控制节点
		CONTROL = 1,

		// 操作节点
		IF = 2,
		SWITCH = 3,
		TRY = 4,

		BRANCH = 5,

		STATEMENT = 6,
		MIDDLE = 7,

		// Code Exit
		GOTO = 8,
		/// <summary>
		/// The exit kinds, GOTO through RETURN, hold the contiguous values 8 to 11.
		/// </summary>
		EXIT = 9,
		THROW = 10,
		RETURN = 11,

		// 语法限制
		BREAK = 12,
		CONTINUE = 13,

		// 循环节点
		LOOP = 14,

		// 代码的终点
		END = 15,
	};
}
