/*
 * Ranks the kinds of rules that match or rewrite token tuples by numeric value, with negative
 * values used for graph-node outcomes instead of field types.
 */
namespace Legal.Compiler
{
	/// <summary>
	/// Tuple 规则类型，数值越大优先级越高，偶尔匹配时越先匹配
	/// </summary>
	public enum TupleRuleType
	{
		// Graph 节点
		FAIL = -2,
		REVERSE = -1,

		// 下一个字段的类型
		DEFAULT = 1,
		/// <summary>
		/// Ranking follows the numeric value, not declaration order, so LONG (3) outranks TEMPLATE
		/// (2).
		/// </summary>
		LONG = 3,  // DEFAULT / LONG 略有冲突，因为任何内容都可能要把 token 的字段补齐（TEMPLATE）
		TEMPLATE = 2,  // 这个优先级高，直接替换

		// 特殊情况
		GOTO = 10, // 完全替换当前匹配，比如 float = double; 这个规则是 "%1:DATATYPE;=;%2:double=%2:float;"；或者 using namespace std; 这个规则是 "using;namespace;%1:*+;;^^using 0 namespace;" 
		JUMP = 11, // 没有匹配的操作
	}
}
