/*
 * Reads one source file for CodePanel. Prepare scans the tokens and turns every token of a
 * preprocessor branch that is not taken into UNUSED. Parsing pairs the brackets, builds the block
 * tree (namespaces, types, functions, control statements, bodies, cases and statements) in
 * document order with each parent before its children, gives every token its innermost block and
 * lists each function's parameters and the locals of its body. Brace languages are read statement
 * by statement over the tokens that are not space; Python is read line by line by indentation.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace Legal.Compiler
{
    public partial class Sourcecode
    {
        public List<Token> Tokens { get; set; } = new List<Token>();
        public List<Block> Blocks { get; set; } = new List<Block>();

        private LANGUAGE_NAME language = LANGUAGE_NAME.CSHARP;
        private string content = "";
        /// <summary>
        /// Token indices of the tokens that are not space (Token.IsSpace), in order; the parser
        /// walks positions in this list. pos maps a token index back to its position, or -1.
        /// </summary>
        private List<int> sig = new List<int>();
        private int[] pos = new int[0];
        /// <summary>
        /// brk[p] holds when a line break stands between sig[p - 1] and sig[p].
        /// </summary>
        private List<bool> brk = new List<bool>();
        /// <summary>
        /// Token indices of the braces of string interpolation holes, which are never blocks.
        /// </summary>
        private HashSet<int> holes = new HashSet<int>();

        /// <summary>
        /// Words that may stand before a declaration's kind word without being its name.
        /// </summary>
        private static readonly string[] declaration_modifiers = { "export", "default", "declare", "readonly", "ref", "unsafe", "final", "abstract", "static", "sealed", "open", "extern", "inline", "file", "new" };
        /// <summary>
        /// Words that start an expression, so a name followed by "(" after them is a call.
        /// </summary>
        private static readonly string[] expression_words = { "return", "throw", "new", "await", "yield", "delete", "typeof", "sizeof", "goto", "case", "in", "is", "as", "instanceof", "with", "else", "do", "function", "func", "def", "var", "let", "const", "using", "import", "package" };

        public void Prepare(LANGUAGE_NAME language, string content)
        {
            this.content = content;
            Tokens = new TokenParser().Scan(content, language);
            int line = 0;
            foreach (Token t in Tokens)
            {
                t.Line = line;
                line += t.Type == TokenType.LINE ? 1 : Regex.Matches(t.Buffer, "\r\n|\n|\r").Count;
            }
            if (X.IsPragma("#if", language))
            {
                __prepare_pragmas();
            }
        }

        #region 预处理指令
        /// <summary>
        /// Builds the PragmaNode tree of the directives and turns every token of a branch that is
        /// not taken, nested directives included, into UNUSED. #define and #undef change the
        /// defined symbols from that point on, in taken branches only.
        /// </summary>
        private void __prepare_pragmas()
        {
            List<string> defined = new List<string>();
            List<string> literals = new List<string> { "true" };
            PragmaNode root = new PragmaNode { Valid = true };
            PragmaNode branch = root;
            // One entry per open #if group: whether one of its branches has been taken.
            Stack<bool> taken = new Stack<bool>();
            foreach (Token t in Tokens)
            {
                if (t.Type != TokenType.PRAGMA)
                {
                    if (!branch.Valid)
                    {
                        t.Type = TokenType.UNUSED;
                    }
                    continue;
                }
                Match m = Regex.Match(t.Buffer, @"^\s*#\s*(\w+)\s*(.*?)\s*(//.*)?$");
                string word = m.Groups[1].Value;
                string rest = m.Groups[2].Value;
                PragmaNode node = new PragmaNode { Token = t, Statement = rest, Parent = branch, Valid = branch.Valid };
                if (word == "if" || word == "ifdef" || word == "ifndef")
                {
                    node.Type = PragmaType.IF;
                    node.Statement = word == "ifdef" ? rest : word == "ifndef" ? "!(" + rest + ")" : __pragma_condition(rest);
                    node.Valid = branch.Valid && StateCompiler.Execute(defined, literals, node.Statement);
                    branch.Childrens.Add(node);
                    taken.Push(node.Valid);
                    if (!branch.Valid)
                    {
                        t.Type = TokenType.UNUSED;
                    }
                    branch = node;
                    continue;
                }
                if ((word == "elif" || word == "else") && taken.Count > 0)
                {
                    PragmaNode outer = branch.Parent;
                    node.Type = word == "elif" ? PragmaType.ELIF : PragmaType.ELSE;
                    node.Parent = outer;
                    node.Statement = word == "elif" ? __pragma_condition(rest) : "";
                    node.Valid = outer.Valid && !taken.Peek() && (word == "else" || StateCompiler.Execute(defined, literals, node.Statement));
                    outer.Childrens.Add(node);
                    taken.Push(taken.Pop() || node.Valid);
                    if (!outer.Valid)
                    {
                        t.Type = TokenType.UNUSED;
                    }
                    branch = node;
                    continue;
                }
                if (word == "endif" && taken.Count > 0)
                {
                    taken.Pop();
                    branch = branch.Parent;
                    node.Type = PragmaType.ENDIF;
                    node.Parent = branch;
                    node.Valid = branch.Valid;
                }
                else if (word == "define" || word == "undef")
                {
                    node.Type = word == "define" ? PragmaType.DEFINE : PragmaType.UNDEF;
                    string symbol = rest.Split(' ', '\t', '(')[0];
                    if (branch.Valid && word == "define" && !defined.Contains(symbol))
                    {
                        defined.Add(symbol);
                    }
                    if (branch.Valid && word == "undef")
                    {
                        defined.Remove(symbol);
                    }
                }
                else
                {
                    if (!branch.Valid)
                    {
                        t.Type = TokenType.UNUSED;
                    }
                    continue;
                }
                branch.Childrens.Add(node);
                if (!branch.Valid)
                {
                    t.Type = TokenType.UNUSED;
                }
            }
        }

        /// <summary>
        /// Rewrites a directive's condition, such as "A || !(B &amp;&amp; C)", into the prefix form
        /// StateCompiler evaluates: a symbol, "!(x)", "&amp;(x,y)" or "|(x,y)", nested. defined(X)
        /// reads as X, 0 as false and any other number as true.
        /// </summary>
        private static string __pragma_condition(string condition)
        {
            List<string> words = new List<string>();
            foreach (Token t in new TokenParser().Scan(condition))
            {
                if (!t.IsSpace() && t.Buffer != "defined")
                {
                    words.Add(t.Type == TokenType.DIGITAL ? (t.Buffer.Trim('0', 'l', 'L', 'u', 'U').Length == 0 ? "false" : "true") : t.Buffer);
                }
            }
            int i = 0;
            string __unary()
            {
                if (i >= words.Count)
                {
                    return "false";
                }
                string w = words[i++];
                if (w == "!")
                {
                    return "!(" + __unary() + ")";
                }
                if (w == "(")
                {
                    string e = __or();
                    if (i < words.Count && words[i] == ")")
                    {
                        i++;
                    }
                    return e;
                }
                return w;
            }
            // Operands joined by word, such as "a && b && c", become op(a,b,c).
            string __chain(string word, string op, Func<string> operand)
            {
                List<string> items = new List<string> { operand() };
                while (i < words.Count && words[i] == word)
                {
                    i++;
                    items.Add(operand());
                }
                return items.Count == 1 ? items[0] : op + "(" + string.Join(",", items) + ")";
            }
            string __and() => __chain("&&", "&", __unary);
            string __or() => __chain("||", "|", __and);
            return __or();
        }
        #endregion

        public void Parsing(LANGUAGE_NAME language)
        {
            this.language = language;
            Blocks = new List<Block>();
            __index_tokens();
            __pair_brackets();
            if (language == LANGUAGE_NAME.PYTHON)
            {
                __python();
            }
            else
            {
                __statements(null, 0, sig.Count, null);
            }
            foreach (Block b in Blocks)
            {
                for (int i = b.Left; i <= b.Right; i++)
                {
                    Tokens[i].Root = b;
                }
            }
        }

        /// <summary>
        /// One entry per token, its Depth.
        /// </summary>
        public List<int> Tokens_Depth()
        {
            return Tokens.Select(t => t.Depth).ToList();
        }

        /// <summary>
        /// The innermost block whose Left is the token's Id, or a new Block (Id -1) when none
        /// starts there.
        /// </summary>
        public Block Blocks_Start_At(Token token)
        {
            for (int i = Blocks.Count - 1; i >= 0; i--)
            {
                if (Blocks[i].Left == token.Id)
                {
                    return Blocks[i];
                }
            }
            return new Block();
        }

        #region 词法索引
        private void __index_tokens()
        {
            sig = new List<int>();
            brk = new List<bool>();
            holes = new HashSet<int>();
            pos = new int[Tokens.Count];
            bool line = true;
            for (int i = 0; i < Tokens.Count; i++)
            {
                Token t = Tokens[i];
                pos[i] = -1;
                if (t.Type == TokenType.STRING_INSERT_BEGIN && t.Brother != null)
                {
                    for (int k = i + 1; k < t.Brother.Id; k++)
                    {
                        if (Tokens[k].Buffer == "{" || Tokens[k].Buffer == "}")
                        {
                            holes.Add(k);
                        }
                    }
                }
                if (t.IsSpace())
                {
                    line = line || t.Buffer.Contains("\n") || t.Buffer.Contains("\r");
                    continue;
                }
                pos[i] = sig.Count;
                sig.Add(i);
                brk.Add(line);
                line = false;
            }
        }

        /// <summary>
        /// Points every {}, () and [] pair at its partner through Brother, both ways. A closing
        /// bracket with no open partner of its kind is left alone.
        /// </summary>
        private void __pair_brackets()
        {
            Stack<Token> stack = new Stack<Token>();
            foreach (int i in sig)
            {
                Token t = Tokens[i];
                int open = "{([".IndexOf(t.Buffer);
                int close = "})]".IndexOf(t.Buffer);
                if (t.Buffer.Length != 1 || (open < 0 && close < 0))
                {
                    continue;
                }
                if (open >= 0)
                {
                    stack.Push(t);
                    continue;
                }
                string partner = "{(["[close].ToString();
                if (!stack.Any(s => s.Buffer == partner))
                {
                    continue;
                }
                while (stack.Peek().Buffer != partner)
                {
                    stack.Pop();
                }
                Token o = stack.Pop();
                o.Brother = t;
                t.Brother = o;
            }
        }

        private string B(int p)
        {
            return p >= 0 && p < sig.Count ? Tokens[sig[p]].Buffer : "";
        }

        private Token T(int p)
        {
            return Tokens[sig[p]];
        }

        /// <summary>
        /// The position of the partner of the bracket at p, or -1.
        /// </summary>
        private int __mate(int p)
        {
            Token? b = p < sig.Count ? T(p).Brother : null;
            return b == null ? -1 : pos[b.Id];
        }

        /// <summary>
        /// The position after the token at p, or after its bracket group when it opens one.
        /// </summary>
        private int __skip(int p)
        {
            int m = "([{".Contains(B(p)) && B(p).Length == 1 ? __mate(p) : -1;
            return m > p ? m + 1 : p + 1;
        }

        private bool __is_name(int p)
        {
            return p < sig.Count && T(p).Type == TokenType.ALPHA && X.IsValidVarname(B(p), language);
        }

        /// <summary>
        /// ":" followed at once by "=", which the scanner gives as two tokens in Go.
        /// </summary>
        private bool __is_define(int p)
        {
            return B(p) == ":" && B(p + 1) == "=" && sig[p + 1] == sig[p] + 1;
        }

        /// <summary>
        /// The source lines of tokens a to b inclusive, each trimmed, comments and inactive code
        /// left out.
        /// </summary>
        private string __code(int a, int b)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = a; i <= b && i < Tokens.Count; i++)
            {
                Token t = Tokens[i];
                if (t.Type == TokenType.LINE)
                {
                    sb.Append('\n');
                }
                else if (t.Type != TokenType.COMMENT && t.Type != TokenType.PRAGMA && t.Type != TokenType.UNUSED && t.Type != TokenType.STRING_INSERT_BEGIN && t.Type != TokenType.STRING_INSERT_END)
                {
                    sb.Append(t.Buffer);
                }
            }
            return string.Join("\n", sb.ToString().Split('\n').Select(l => Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l.Length > 0));
        }

        /// <summary>
        /// The same text on one line.
        /// </summary>
        private string __text(int a, int b)
        {
            return __code(a, b).Replace('\n', ' ');
        }
        #endregion

        #region 块
        private Block __new_block(BlockType type, string name, int p, Block? parent)
        {
            Block b = new Block(type, name, sig[p], sig[p]);
            b.Id = Blocks.Count;
            b.Parent = parent;
            Blocks.Add(b);
            parent?.Childrens.Add(b);
            return b;
        }

        /// <summary>
        /// A BRACKETS block from the "{" at p to its partner, with the statements inside.
        /// </summary>
        private Block __brackets(Block? parent, int p, Block? body, bool cases = false, bool own = false)
        {
            Block br = __new_block(BlockType.BRACKETS, "", p, parent);
            body = own ? br : body;
            int m = __mate(p);
            br.Right = sig[m];
            if (cases)
            {
                __cases(br, p + 1, m, body);
            }
            else
            {
                __statements(br, p + 1, m, body);
            }
            return br;
        }

        /// <summary>
        /// Reads the statements from position p up to end as children of parent. body is the
        /// function body that collects local declarations, or null outside functions.
        /// </summary>
        private void __statements(Block? parent, int p, int end, Block? body)
        {
            while (p < end)
            {
                p = __statement(parent, p, end, body);
            }
        }

        private int __statement(Block? parent, int p, int end, Block? body)
        {
            string w = B(p);
            if (w == ";" || w == "}" || w == ")" || w == "]")
            {
                return p + 1;
            }
            // Attributes in C# and annotations or decorators elsewhere stand outside the blocks.
            if (language == LANGUAGE_NAME.CSHARP ? w == "[" && __mate(p) > p : w.StartsWith("@") && w.Length > 1)
            {
                return w == "[" || B(p + 1) != "(" ? __skip(p) : __skip(p + 1);
            }
            if (w == "{")
            {
                if (__mate(p) < 0)
                {
                    return p + 1;
                }
                __brackets(parent, p, body);
                return __mate(p) + 1;
            }
            if (X.IsControl(w, language) && w != "case" && w != "default")
            {
                // checked { } and using ( ) are statements; checked(x) and using x; are not.
                string next = B(p + 1);
                bool control = w == "checked" || w == "unchecked" ? next == "{" : w == "using" || w == "lock" || w == "fixed" ? next == "(" : true;
                if (control)
                {
                    return __control(parent, p, end, body, null);
                }
            }
            if (body != null && T(p).Type == TokenType.ALPHA && B(p + 1) == ":" && !__is_define(p + 1) && B(p + 2) != ":")
            {
                Block label = __new_block(BlockType.EXPRESSION, w, p, parent);
                label.Right = sig[p + 1];
                label.Statement = w + ":";
                return p + 2;
            }
            int q = __type_declaration(parent, p, end);
            if (q > p)
            {
                return q;
            }
            q = __function(parent, p, end);
            if (q > p)
            {
                return q;
            }
            return __expression(parent, p, end, body);
        }

        /// <summary>
        /// A control statement with its header and body, and the else / else if / catch / finally
        /// that follow it, chained through head's Brothers.
        /// </summary>
        private int __control(Block? parent, int p, int end, Block? body, Block? head)
        {
            string w = B(p);
            Block b = __new_block(BlockType.CONTROL, w, p, parent);
            head?.Brothers.Add(b);
            int q = p + 1;
            if (w == "else" && B(q) == "if")
            {
                b.Name = "else if";
                q++;
            }
            if (B(q) == "(" && __mate(q) > q && language != LANGUAGE_NAME.GO)
            {
                b.Statement = __text(sig[q] + 1, sig[__mate(q)] - 1);
                __declare(q + 1, __mate(q), body, w);
                q = __mate(q) + 1;
            }
            else if (w != "else" && w != "try" && w != "do" && w != "finally" && w != "checked" && w != "unchecked")
            {
                // A header without parentheses, as in Go, runs to the body's "{".
                int h = q;
                while (q < end && B(q) != "{")
                {
                    q = __skip(q);
                }
                if (q > h)
                {
                    b.Statement = __text(sig[h], sig[q - 1]);
                    __declare(h, q, body, w);
                }
            }
            bool cases = w == "switch" || w == "select";
            if (q < end && B(q) == "{" && __mate(q) > q)
            {
                __brackets(b, q, body, cases);
                q = __mate(q) + 1;
            }
            else if (q < end && B(q) != "{")
            {
                // A body without braces is its one statement; an unpaired "{" is no body.
                Block br = __new_block(BlockType.BRACKETS, "", q, b);
                q = __statement(br, q, end, body);
                br.Right = sig[q - 1];
            }
            if (w == "do" && B(q) == "while")
            {
                int c = q + 1;
                if (B(c) == "(" && __mate(c) > c)
                {
                    b.Statement = __text(sig[c] + 1, sig[__mate(c)] - 1);
                    q = __mate(c) + 1;
                }
                if (B(q) == ";")
                {
                    q++;
                }
            }
            b.Right = sig[Math.Max(p, q - 1)];
            Block chain = head ?? b;
            string next = q < end ? B(q) : "";
            if ((w == "if" || b.Name == "else if") && next == "else" || (w == "try" || w == "catch") && (next == "catch" || next == "finally"))
            {
                return __control(parent, q, end, body, chain);
            }
            return q;
        }

        /// <summary>
        /// The body of a switch: each case x: or default: starts a CASE block that holds the
        /// statements up to the next label or the closing brace.
        /// </summary>
        private void __cases(Block parent, int p, int end, Block? body)
        {
            Block? cs = null;
            while (p < end)
            {
                string w = B(p);
                if (w == "case" || w == "default" && (B(p + 1) == ":" || B(p + 1) == "->"))
                {
                    cs = __new_block(BlockType.CASE, w, p, parent);
                    int c = p + 1;
                    while (c < end && (B(c) != ":" || __is_define(c)) && B(c) != "->")
                    {
                        c = __skip(c);
                    }
                    cs.Statement = w == "case" ? __text(sig[p + 1], c < end ? sig[c] - 1 : sig[end - 1]) : w;
                    cs.Right = sig[Math.Min(c, end - 1)];
                    p = c + 1;
                    continue;
                }
                p = __statement(cs ?? parent, p, end, body);
                if (cs != null)
                {
                    cs.Right = sig[p - 1];
                }
            }
        }

        /// <summary>
        /// A namespace, class, struct, interface, record or enum declared at p, with its body;
        /// Go's "type Name struct {". Returns p when none stands there. A namespace closed by
        /// ";" holds the rest of the range.
        /// </summary>
        private int __type_declaration(Block? parent, int p, int end)
        {
            int q = p;
            while (q < end && (X.IsModifier(B(q), language) || declaration_modifiers.Contains(B(q))))
            {
                q++;
            }
            if (language == LANGUAGE_NAME.GO && B(q) == "type" && __is_name(q + 1))
            {
                q += 2;
            }
            string w = B(q);
            if (!X.IsProgram(w, language))
            {
                return p;
            }
            BlockType type = w == "namespace" || w == "module" ? BlockType.NAMESPACE : w == "class" ? BlockType.CLASS : w == "record" ? BlockType.RECORD
                : w == "interface" ? BlockType.INTERFACE : w == "struct" || w == "union" ? BlockType.STRUCT : w == "enum" ? BlockType.ENUM : BlockType.EXPRESSION;
            if (type == BlockType.EXPRESSION)
            {
                return p;
            }
            if (w == "record" && (B(q + 1) == "struct" || B(q + 1) == "class"))
            {
                q++;
            }
            string name = language == LANGUAGE_NAME.GO ? B(q - 1) : B(q + 1) != "{" ? B(q + 1) : "";
            if (language != LANGUAGE_NAME.GO && B(q + 1) != "{" && __is_name(q + 2))
            {
                return p;
            }
            int c = q + 1;
            while (c < end && B(c) != "{" && B(c) != ";" && B(c) != "=")
            {
                c = __skip(c);
            }
            if (c >= end || B(c) == "=" || B(c) == "{" && __mate(c) < 0 || B(c) == ";" && type != BlockType.NAMESPACE)
            {
                return p;
            }
            Block b = __new_block(type, name, p, parent);
            b.Statement = __text(sig[p], sig[c - 1]);
            if (B(c) == ";")
            {
                b.Right = sig[end - 1];
                __statements(b, c + 1, end, null);
                return end;
            }
            __brackets(b, c, null);
            c = __mate(c) + 1;
            if (B(c) == ";" && !brk[c])
            {
                c++;
            }
            b.Right = sig[c - 1];
            return c;
        }

        /// <summary>
        /// A function, method or constructor declared at p with a body: the tokens before its
        /// name's "(" are only types, modifiers and names, and the scan after ")" reaches "{"
        /// before ";", "=" or "=>". Go's func reads its receiver and parameters. Returns p when
        /// none stands there.
        /// </summary>
        private int __function(Block? parent, int p, int end)
        {
            int name = -1;
            List<int> lists = new List<int>();
            int q = p;
            if (B(p) == "func" && language == LANGUAGE_NAME.GO)
            {
                q++;
                if (B(q) == "(")
                {
                    lists.Add(q);
                    q = __skip(q);
                }
                if (!__is_name(q) || B(q + 1) != "(")
                {
                    return p;
                }
                name = q;
            }
            else
            {
                bool operator_name = false;
                for (; q < end && B(q) != "("; q++)
                {
                    Token t = T(q);
                    operator_name = operator_name || t.Buffer == "operator";
                    bool word = t.Type == TokenType.ALPHA || t.Type == TokenType.DATATYPE || t.Type == TokenType.KEYWORD && !X.IsControl(t.Buffer, language) && !expression_words.Contains(t.Buffer);
                    bool mark = ".,:*&~?![]<>".Contains(t.Buffer) && t.Buffer.Length == 1 || t.Buffer == "::" || t.Buffer == "function" || t.Buffer == "func";
                    if (!word && !mark && !operator_name)
                    {
                        return p;
                    }
                }
                name = q - 1;
                if (B(name) == ">")
                {
                    // A generic method's name stands before its "<…>".
                    for (int depth = 0; name > p; name--)
                    {
                        depth += B(name) == ">" ? 1 : B(name) == "<" ? -1 : 0;
                        if (depth == 0)
                        {
                            break;
                        }
                    }
                    name--;
                }
                // A word the scanning language keeps as a keyword but the parsing one does not,
                // such as Cangjie's main read as TypeScript, may name a function.
                bool named = T(name).Type == TokenType.ALPHA || T(name).Type == TokenType.KEYWORD && !X.IsKeyword(B(name), language);
                if (q >= end || name < p || !named && !operator_name)
                {
                    return p;
                }
            }
            q = name + 1;
            lists.Add(q);
            if (__mate(q) < q)
            {
                return p;
            }
            q = __mate(q) + 1;
            while (q < end && B(q) != "{")
            {
                if (B(q) == ";" || B(q) == "=" || B(q) == "=>" || B(q) == "}" || __line_language() && brk[q])
                {
                    return p;
                }
                q = __skip(q);
            }
            if (q >= end || __mate(q) < 0)
            {
                return p;
            }
            Block f = __new_block(BlockType.FUNCTION, B(name), p, parent);
            f.Statement = __text(sig[p], sig[q - 1]);
            foreach (int l in lists)
            {
                __parameters(f, l);
            }
            f.Right = __brackets(f, q, null, false, true).Right;
            return __mate(q) + 1;
        }

        /// <summary>
        /// A statement from p to its ";" or, in languages where ";" may be left out, to the end
        /// of its line. Code braces inside it (lambdas, function expressions, accessors) become
        /// BRACKETS children; initializer braces are passed over.
        /// </summary>
        private int __expression(Block? parent, int p, int end, Block? body)
        {
            Block e = __new_block(BlockType.EXPRESSION, "", p, parent);
            bool lines = __line_language();
            int depth = 0;
            int q = p;
            while (q < end)
            {
                string w = B(q);
                if (q > p && depth == 0 && lines && brk[q] && !__continues(q))
                {
                    break;
                }
                if (w == ";" && depth == 0)
                {
                    q++;
                    break;
                }
                if (w == "}" || (w == ")" || w == "]") && depth == 0)
                {
                    break;
                }
                if (w == "(" || w == "[")
                {
                    depth++;
                }
                else if (w == ")" || w == "]")
                {
                    depth--;
                }
                else if (w == "{" && __mate(q) > q)
                {
                    bool code = __is_code_brace(q, p);
                    if (code)
                    {
                        __brackets(e, q, body);
                    }
                    q = __mate(q) + 1;
                    if (code && depth == 0 && q < end)
                    {
                        string n = B(q);
                        if (n == ";")
                        {
                            q++;
                            break;
                        }
                        if (!(n == "(" || n == ")" || n == "." || n == "," || T(q).Type == TokenType.OPERATOR))
                        {
                            break;
                        }
                    }
                    continue;
                }
                q++;
            }
            q = Math.Max(q, p + 1);
            e.Right = sig[q - 1];
            e.Statement = __text(e.Left, e.Right);
            __declare(p, q, body, "");
            return q;
        }

        /// <summary>
        /// Languages whose statements may end at the line's end without ";".
        /// </summary>
        private bool __line_language()
        {
            return language == LANGUAGE_NAME.GO || language == LANGUAGE_NAME.JAVA_SCRIPT || language == LANGUAGE_NAME.TYPE_SCRIPT || language == LANGUAGE_NAME.CANGJIE;
        }

        /// <summary>
        /// Whether a statement goes on across the line break before q: the line ends in an
        /// operator, "," or ".", or the next begins with "." or a binary operator.
        /// </summary>
        private bool __continues(int q)
        {
            Token last = T(q - 1);
            Token next = T(q);
            if (last.Type == TokenType.OPERATOR && last.Buffer != "++" && last.Buffer != "--" || last.Buffer == "," || last.Buffer == ".")
            {
                return true;
            }
            return next.Buffer == "." || next.Buffer == "?." || next.Type == TokenType.OPERATOR && !"++ -- ! ~ - + * & <-".Split(' ').Contains(next.Buffer);
        }

        /// <summary>
        /// A "{" inside a statement opens code after ")", "=>" or "->" (and after a name elsewhere than
        /// Go); after "=", "(", ",", "return" and other operators, after var / let / const, after
        /// new …, and in Go after a type, it opens an initializer, literal or pattern.
        /// </summary>
        private bool __is_code_brace(int q, int start)
        {
            if (holes.Contains(sig[q]))
            {
                return false;
            }
            if (q == start)
            {
                return true;
            }
            string prev = B(q - 1);
            if (prev == "=>" || prev == "->")
            {
                return true;
            }
            if (T(q - 1).Type == TokenType.OPERATOR || "( , [ return yield in of case throw await var let const".Split(' ').Contains(prev) || T(q - 1).Type == TokenType.STRING)
            {
                return false;
            }
            // Walks back over the type or call before the brace to find new or func.
            int k = q - 1;
            while (k > start)
            {
                string w = B(k);
                if ((w == ")" || w == "]") && T(k).Brother != null)
                {
                    k = pos[T(k).Brother!.Id] - 1;
                    continue;
                }
                if (w == "new" || w == "func")
                {
                    break;
                }
                if (T(k).Type == TokenType.ALPHA || T(k).Type == TokenType.DATATYPE || w == "." || w == "<" || w == ">" || w == "*" || w == "," || w == "::")
                {
                    k--;
                    continue;
                }
                break;
            }
            if (B(k) == "new")
            {
                return false;
            }
            if (language == LANGUAGE_NAME.GO)
            {
                return B(k) == "func";
            }
            return true;
        }
        #endregion

        #region 变量
        /// <summary>
        /// Marks the parameter names of the list opened at position p as PARAMETER and adds them
        /// to the function's Variables.
        /// </summary>
        private void __parameters(Block f, int p)
        {
            int m = __mate(p);
            List<List<int>> items = new List<List<int>> { new List<int>() };
            int angle = 0;
            for (int q = p + 1; q < m; q = __skip(q))
            {
                string w = B(q);
                angle += w == "<" ? 1 : w == ">" ? -1 : 0;
                if (w == "," && angle <= 0)
                {
                    items.Add(new List<int>());
                    angle = 0;
                }
                else
                {
                    items[items.Count - 1].Add(q);
                }
            }
            for (int i = 0; i < items.Count; i++)
            {
                List<int> item = items[i];
                int name = -1;
                if (language == LANGUAGE_NAME.GO)
                {
                    if (item.Count >= 2 || item.Count == 1 && items.Skip(i + 1).Any(x => x.Count >= 2))
                    {
                        name = item[0];
                    }
                }
                else if (language == LANGUAGE_NAME.JAVA_SCRIPT || language == LANGUAGE_NAME.TYPE_SCRIPT || language == LANGUAGE_NAME.CANGJIE || language == LANGUAGE_NAME.PYTHON)
                {
                    foreach (int q in item)
                    {
                        if (__is_name(q) && !X.IsModifier(B(q), language) && B(q) != "readonly")
                        {
                            name = q;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (int q in item)
                    {
                        if (B(q) == "=")
                        {
                            break;
                        }
                        if (__is_name(q))
                        {
                            name = q;
                        }
                    }
                }
                if (name >= 0 && __is_name(name))
                {
                    T(name).Type = TokenType.PARAMETER;
                    if (!f.Variables.Exists(v => v.Buffer == B(name)))
                    {
                        f.Variables.Add(T(name));
                    }
                }
            }
        }

        /// <summary>
        /// Adds the name at p to the body's locals once, in order of first appearance, as VAR.
        /// A name that is one of the function's parameters is not a new local.
        /// </summary>
        private void __local(int p, Block? body)
        {
            if (body == null || !__is_name(p) || B(p) == "_")
            {
                return;
            }
            if (body.Parent != null && body.Parent.Variables.Exists(v => v.Buffer == B(p)))
            {
                return;
            }
            T(p).Type = TokenType.VAR;
            if (!body.Variables.Exists(v => v.Buffer == B(p)))
            {
                body.Variables.Add(T(p));
            }
        }

        /// <summary>
        /// Finds the names a statement or control header from p to end declares: "Type name",
        /// var / let / const names, Go's ":=" and var, for-in names and catch names.
        /// </summary>
        private void __declare(int p, int end, Block? body, string control)
        {
            if (body == null || p >= end)
            {
                return;
            }
            if (language == LANGUAGE_NAME.GO)
            {
                if (B(p) == "var")
                {
                    if (B(p + 1) == "(")
                    {
                        for (int k = p + 2; k < __mate(p + 1); k = __skip(k))
                        {
                            if (k == p + 2 || brk[k])
                            {
                                __local(k, body);
                            }
                        }
                    }
                    for (int k = p + 1; __is_name(k); k += 2)
                    {
                        __local(k, body);
                        if (B(k + 1) != ",")
                        {
                            break;
                        }
                    }
                    return;
                }
                int n = p;
                while (__is_name(n) && B(n + 1) == ",")
                {
                    n += 2;
                }
                if (__is_name(n) && __is_define(n + 1))
                {
                    for (int k = p; k <= n; k += 2)
                    {
                        __local(k, body);
                    }
                }
                return;
            }
            if (language == LANGUAGE_NAME.JAVA_SCRIPT || language == LANGUAGE_NAME.TYPE_SCRIPT || language == LANGUAGE_NAME.CANGJIE)
            {
                string w = B(p);
                if (w == "var" || w == "let" || w == "const")
                {
                    for (int k = p + 1; k < end; k = __skip(k))
                    {
                        if ((k == p + 1 || B(k - 1) == ",") && (B(k) == "{" || B(k) == "[") && __mate(k) > k)
                        {
                            for (int d = k + 1; d < __mate(k); d++)
                            {
                                if (B(d + 1) != ":" && B(d + 1) != "(")
                                {
                                    __local(d, body);
                                }
                            }
                        }
                        else if (k == p + 1 || B(k - 1) == ",")
                        {
                            __local(k, body);
                        }
                    }
                }
                else if ((control == "for" || control == "catch") && __is_name(p) && (B(p + 1) == "in" || B(p + 1) == "of" || control == "catch"))
                {
                    __local(p, body);
                }
                return;
            }
            // C#, Java, C and C++: a type followed by a name, then further names after ",".
            int i = p;
            while (i < end && "const static final readonly volatile register unsafe ref scoped using await".Split(' ').Contains(B(i)))
            {
                i++;
            }
            int t = __skip_type(i, end);
            if (t > i && __is_name(t) && (t + 1 == end || "= ; , : in ) [".Split(' ').Contains(B(t + 1))))
            {
                __local(t, body);
                for (int k = t + 1; k < end; k = __skip(k))
                {
                    int n = k + 1;
                    while (B(n) == "*" || B(n) == "&")
                    {
                        n++;
                    }
                    if (B(k) == "," && __is_name(n) && (n + 1 == end || "= ; , [".Split(' ').Contains(B(n + 1))))
                    {
                        __local(n, body);
                    }
                }
            }
            // out var x, out int x and "is Type x" anywhere in the statement.
            for (int k = p; k < end; k++)
            {
                if (B(k) == "out" || B(k) == "is")
                {
                    int n = __skip_type(k + 1, end);
                    if (n > k + 1 && __is_name(n) && B(n + 1) != "." && B(n + 1) != "(")
                    {
                        __local(n, body);
                    }
                }
            }
        }

        /// <summary>
        /// The position after a type that starts at p (a name or datatype, qualified, generic,
        /// array, pointer or nullable), or -1 when none starts there.
        /// </summary>
        private int __skip_type(int p, int end)
        {
            int k = p;
            while (k < end && "const struct enum union unsigned signed volatile typename".Split(' ').Contains(B(k)))
            {
                k++;
            }
            if (k >= end || !(T(k).Type == TokenType.ALPHA || T(k).Type == TokenType.DATATYPE || B(k) == "auto"))
            {
                return -1;
            }
            k++;
            while (k < end)
            {
                string w = B(k);
                if ((w == "." || w == "::") && k + 1 < end && (T(k + 1).Type == TokenType.ALPHA || T(k + 1).Type == TokenType.DATATYPE))
                {
                    k += 2;
                }
                else if (w == "<")
                {
                    int depth = 0;
                    int a = k;
                    for (; a < end; a++)
                    {
                        string x = B(a);
                        depth += x == "<" ? 1 : x == ">" ? -1 : 0;
                        if (depth == 0)
                        {
                            break;
                        }
                        if (!(x == "<" || x == ">" || x == "," || x == "." || x == "?" || x == "[" || x == "]" || x == "::" || T(a).Type == TokenType.ALPHA || T(a).Type == TokenType.DATATYPE))
                        {
                            return k;
                        }
                    }
                    if (a >= end)
                    {
                        return k;
                    }
                    k = a + 1;
                }
                else if (w == "[" && (B(k + 1) == "]" || B(k + 1) == ","))
                {
                    k = __skip(k);
                }
                else if (w == "*" || w == "?" || w == "&" || w == "&&" || T(k).Type == TokenType.DATATYPE && T(k - 1).Type == TokenType.DATATYPE)
                {
                    k++;
                }
                else
                {
                    break;
                }
            }
            return k;
        }
        #endregion

        #region Python
        /// <summary>
        /// Reads Python by indentation: logical lines (joined inside brackets and after a
        /// backslash), each compound statement's suite being the lines indented under it.
        /// </summary>
        private void __python()
        {
            string[] text = Regex.Split(content, "\r\n|\n|\r");
            List<int[]> lines = new List<int[]>();
            for (int p = 0; p < sig.Count;)
            {
                int a = p;
                int depth = 0;
                do
                {
                    string w = B(p);
                    depth = Math.Max(0, depth + ("([{".Contains(w) && w.Length == 1 ? 1 : ")]}".Contains(w) && w.Length == 1 ? -1 : 0));
                    p++;
                }
                while (p < sig.Count && (!brk[p] || depth > 0 || B(p - 1) == "\\"));
                int indent = 0;
                string line = T(a).Line < text.Length ? text[T(a).Line] : "";
                for (int c = 0; c < line.Length && (line[c] == ' ' || line[c] == '\t'); c++)
                {
                    indent = line[c] == '\t' ? (indent / 8 + 1) * 8 : indent + 1;
                }
                lines.Add(new[] { indent, a, p });
            }
            __python_suite(null, lines, 0, lines.Count, null);
        }

        private void __python_suite(Block? parent, List<int[]> lines, int i0, int i1, Block? body)
        {
            Block? head = null;
            for (int i = i0; i < i1;)
            {
                int indent = lines[i][0], a = lines[i][1], b = lines[i][2];
                int j = i + 1;
                while (j < i1 && lines[j][0] > indent)
                {
                    j++;
                }
                int k = B(a) == "async" ? a + 1 : a;
                string w = B(k);
                int colon = -1;
                if ("def class if elif else for while try except finally with match case".Split(' ').Contains(w))
                {
                    for (int c = w == "def" && B(k + 2) == "(" ? __skip(k + 2) : k + 1; c < b; c = __skip(c))
                    {
                        if (B(c) == ":")
                        {
                            colon = c;
                            break;
                        }
                    }
                    if ((w == "match" || w == "case") && colon != b - 1)
                    {
                        colon = -1;
                    }
                }
                if (colon < 0)
                {
                    Block e = __new_block(BlockType.EXPRESSION, "", a, parent);
                    e.Right = sig[b - 1];
                    e.Statement = __text(e.Left, e.Right);
                    __python_declare(a, b, body);
                    head = null;
                    // Lines indented under a simple statement are read beside it.
                    __python_suite(parent, lines, i + 1, j, body);
                    i = j;
                    continue;
                }
                BlockType type = w == "def" ? BlockType.FUNCTION : w == "class" ? BlockType.CLASS : w == "case" ? BlockType.CASE : BlockType.CONTROL;
                Block blk = __new_block(type, type == BlockType.FUNCTION || type == BlockType.CLASS ? B(k + 1) : w, a, parent);
                blk.Statement = __text(sig[k + 1], sig[colon] - 1);
                if ("elif else except finally".Split(' ').Contains(w) && head != null)
                {
                    head.Brothers.Add(blk);
                }
                else
                {
                    head = w == "if" || w == "try" || w == "for" || w == "while" ? blk : null;
                }
                Block? inner = body;
                if (type == BlockType.FUNCTION && B(k + 2) == "(")
                {
                    __parameters(blk, k + 2);
                }
                if (w == "for")
                {
                    for (int n = k + 1; __is_name(n); n += 2)
                    {
                        __local(n, body);
                        if (B(n + 1) != ",")
                        {
                            break;
                        }
                    }
                }
                for (int n = k + 1; n < colon; n = __skip(n))
                {
                    if ((w == "with" || w == "except") && B(n) == "as")
                    {
                        __local(n + 1, body);
                    }
                }
                Block holder = blk;
                if (type != BlockType.CASE)
                {
                    holder = __new_block(BlockType.BRACKETS, "", colon, blk);
                    inner = type == BlockType.FUNCTION ? holder : type == BlockType.CLASS ? null : body;
                }
                if (colon + 1 < b)
                {
                    Block e = __new_block(BlockType.EXPRESSION, "", colon + 1, holder);
                    e.Right = sig[b - 1];
                    e.Statement = __text(e.Left, e.Right);
                    __python_declare(colon + 1, b, inner);
                }
                __python_suite(holder, lines, i + 1, j, inner);
                holder.Right = sig[lines[j - 1][2] - 1];
                blk.Right = holder.Right;
                i = j;
            }
        }

        /// <summary>
        /// A first assignment "name = …", "a, b = …" or "name: type = …" declares its names.
        /// </summary>
        private void __python_declare(int p, int end, Block? body)
        {
            int n = p;
            while (__is_name(n) && B(n + 1) == ",")
            {
                n += 2;
            }
            if (__is_name(n) && (B(n + 1) == "=" || B(n + 1) == ":" && n == p))
            {
                for (int k = p; k <= n; k += 2)
                {
                    __local(k, body);
                }
            }
        }
        #endregion
    }
}
