/*
 * Decides whether a preprocessor condition holds for the defined symbols. Execute rewrites the
 * condition text into a string of 't' and 'f' symbols and operator characters, and
 * ParseBoolExpression then reduces that string on a stack. Execute has to run first, because the
 * evaluator only handles single characters such as t, f, !, &, |, parentheses and commas.
 */
using System.Collections.Generic;

namespace Legal.Compiler
{
    /// <summary>
    /// progma 前置处理器状态语句分析
    /// </summary>
    static public class StateCompiler
    {
        /// <summary>
        /// A symbol found in either list counts as defined. Neither list is changed.
        /// </summary>
        static public bool Execute(List<string> functionProgma, List<string> projectProgma, string state)
        {
            // || -> |
            // && -> &
            state = state.Replace("||", "|");
            state = state.Replace("&&", "&");

            var tokenparser = new TokenParser();
            var tokens = tokenparser.Scan(state, LANGUAGE_NAME.CSHARP, false);

            var nt = new System.Text.StringBuilder();
            foreach (Token token in tokens)
            {
                // A symbol found in either list becomes 't'. Any other name that X.IsValidVarname
                // accepts becomes 'f'. Everything else, such as operators and parentheses, is
                // copied unchanged.
                if (functionProgma.Contains(token.Buffer)) nt.Append('t');
                else if (projectProgma.Contains(token.Buffer)) nt.Append('t');
                else if (X.IsValidVarname(token.Buffer, LANGUAGE_NAME.CSHARP)) nt.Append('f');
                else nt.Append(token.Buffer);
            }

            state = nt.ToString().Trim();
            // One pair of outer parentheses is stripped. For example, "(A)" with A defined becomes
            // "t", and the evaluator then returns that single character straight from the stack.
            if (state.StartsWith("(") && state.EndsWith(")"))
                state = state.Substring(1, state.Length - 2);
            return ParseBoolExpression(state);
        }

        /* 使用栈的方式运算
         * t true, f false
         * ! not
         * | or
         * & and
         */
        private static bool ParseBoolExpression(string expression)
        {
            // Each group is read as an operator character written just before '('. For example,
            // "|(f,t)" pushes | ( f t; at ')' it pops t and f, giving one true and one false, then
            // pops '(' and '|' and pushes 't'. The final top of the stack is the result.
            Stack<char> stack = new Stack<char>();
            int M = expression.Length;

            for (int i = 0; i < M; i++)
            {
                char v = expression[i];
                if (v == ',') continue;
                if (v != ')') stack.Push(v);
                else
                {
                    // Any popped character other than 't' counts as false.
                    int OCount = 0, FCount = 0; //TRUE和false计数器
                    while (stack.Peek() != '(')
                    {
                        if (stack.Pop() == 't') OCount++;
                        else FCount++;
                    }
                    stack.Pop();
                    // '!' gives true only when exactly one false operand was inside its
                    // parentheses. '&' needs no false operand. '|' needs at least one true
                    // operand.
                    switch (stack.Pop())
                    {
                        case '!':
                            stack.Push(FCount == 1 ? 't' : 'f');
                            break;
                        case '&':
                            stack.Push((FCount == 0) ? 't' : 'f');
                            break;
                        case '|':
                            stack.Push((OCount > 0) ? 't' : 'f');
                            break;
                    }
                }
            }
            return stack.Pop() == 't';
        }
    }
}
