/*
 * Decides whether a preprocessor condition holds for the defined symbols. Execute rewrites the
 * condition text into a string of 't' and 'f' symbols and operator characters, and
 * ParseBoolExpression then reduces that string on a stack. Execute has to run first, because the
 * evaluator only handles single characters such as t, f, !, &, |, parentheses, commas and blanks.
 * The condition may be written as in source, such as "A || !B", or in the prefix form "|(A,!(B))".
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
            // One pair of outer parentheses is stripped when the first one closes only at the end.
            // For example, "(A)" with A defined becomes "t", and the evaluator then returns that
            // single character straight from the stack; "(A)||(B)" is left whole.
            if (state.StartsWith("(") && state.EndsWith(")") && state.IndexOf(')') == state.Length - 1)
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
            // A prefix group is read as an operator character written just before '('. For
            // example, "|(f,t)" pushes | ( f , t; at ')' it pops t and f, giving one true and one
            // false, then pops '(' and '|' and pushes 't'. In source form an operand folds at once
            // into a '!' or an '&' written before it, so "t|f&!t" becomes t | f, and what is left
            // between parentheses or at the end is joined by '|'. The result is true when a 't'
            // is left on the stack.
            Stack<char> stack = new Stack<char>();
            int M = expression.Length;

            for (int i = 0; i < M; i++)
            {
                char v = expression[i];
                if (char.IsWhiteSpace(v)) continue;
                if (v != ')') stack.Push(v);
                else
                {
                    // Any popped character other than 't', ',' and '|' counts as false.
                    int TCount = 0, FCount = 0; //TRUE和false计数器
                    while (stack.Peek() != '(')
                    {
                        char c = stack.Pop();
                        if (c == 't') TCount++;
                        else if (c != ',' && c != '|') FCount++;
                    }
                    stack.Pop();
                    // '!' gives true only when no true operand was inside its parentheses. '&'
                    // needs no false operand. '|' needs at least one true operand. Parentheses
                    // with no prefix operator before them, or after an operand, are a plain group
                    // and give whether a true operand was inside.
                    char op = stack.Count > 0 ? stack.Peek() : ' ';
                    if (op != '!' && (op != '&' && op != '|' || stack.Count > 1 && "tf".Contains(stack.ElementAt(1))))
                    {
                        op = ' ';
                    }
                    else
                    {
                        stack.Pop();
                    }
                    switch (op)
                    {
                        case '!':
                            stack.Push(TCount == 0 ? 't' : 'f');
                            break;
                        case '&':
                            stack.Push((FCount == 0) ? 't' : 'f');
                            break;
                        case '|':
                        case ' ':
                            stack.Push((TCount > 0) ? 't' : 'f');
                            break;
                    }
                }
                // An operand on top folds into a '!' just before it, then into an '&' with the
                // operand before that.
                while (stack.Count > 1 && (stack.Peek() == 't' || stack.Peek() == 'f'))
                {
                    char b = stack.Pop();
                    if (stack.Peek() == '!')
                    {
                        stack.Pop();
                        stack.Push(b == 't' ? 'f' : 't');
                    }
                    else if (stack.Peek() == '&' && stack.Count > 1 && "tf".Contains(stack.ElementAt(1)))
                    {
                        stack.Pop();
                        stack.Push(stack.Pop() == 't' && b == 't' ? 't' : 'f');
                    }
                    else
                    {
                        stack.Push(b);
                        break;
                    }
                }
            }
            return stack.Contains('t');
        }
    }
}
