/*
 * The flowchart part of Sourcecode. Graph_Building turns the body of a function block into a
 * control-flow graph of TupleNodes joined by TupleRules, in the form TupleGraph and Philson_Xu
 * read: node i has Id i, node 0 is BEGIN, every edge back to a loop is REVERSE, and flow that
 * runs off the end reaches END. The last nodes of a loop body and its continues also flow on to
 * what follows the loop, and a finally part after a try whose every part leaves is entered from
 * the TRY node, so every node lies on a forward route from BEGIN to an exit.
 * Graph_Goto_Connection then joins each goto to its label.
 */
using Legal.Graph;

namespace Legal.Compiler
{
    public partial class Sourcecode
    {
        /// <summary>
        /// Loop node of the innermost loop or switch being built (-1 for a switch), the direction
        /// of a continue's rule to it, the break nodes that leave it and its continue nodes.
        /// </summary>
        private class GraphExit
        {
            public int Loop = -1;
            public TupleRuleType Back = TupleRuleType.REVERSE;
            public List<int> Breaks = new List<int>();
            public List<int> Continues = new List<int>();
        }

        private Stack<GraphExit> graph_exits = new Stack<GraphExit>();
        /// <summary>
        /// else, else if, catch and finally blocks, built with the statement they follow.
        /// </summary>
        private HashSet<Block> graph_chained = new HashSet<Block>();

        /// <summary>
        /// True for a function block that has a body.
        /// </summary>
        public bool Graph_Function_Check(Block b)
        {
            return b.Type == BlockType.FUNCTION && b.Childrens.Count > 0 && b.Childrens[0].Type == BlockType.BRACKETS;
        }

        public void Graph_Building(TupleGraph g, Block b)
        {
            g.Clear();
            graph_exits.Clear();
            graph_chained = new HashSet<Block>(Blocks.SelectMany(x => x.Brothers));
            Block body = b.Childrens[0];
            int begin = __graph_node(g, TupleNodeType.BEGIN, b.Left, b.Name, b.Name, __code(b.Left, body.Left));
            List<int> outs = __graph_sequence(g, body.Childrens, new List<int> { begin });
            if (outs.Count > 0)
            {
                __graph_link(g, outs, __graph_node(g, TupleNodeType.END, body.Right, "", "END", ""));
            }
        }

        /// <summary>
        /// Adds a GOTO rule from each goto node to the node of its label.
        /// </summary>
        public void Graph_Goto_Connection(TupleGraph g)
        {
            foreach (TupleNode n in g.Nodes.Where(x => x.Type == TupleNodeType.GOTO).ToList())
            {
                TupleNode? label = g.Nodes.Find(x => x.Type == TupleNodeType.STATEMENT && x.Name.Length > 0 && x.Name == n.Name);
                if (label != null)
                {
                    __graph_rule(g, n.Id, label.Id, TupleRuleType.GOTO);
                }
            }
        }

        private int __graph_node(TupleGraph g, TupleNodeType type, int token, string name, string content, string code)
        {
            g.Node(new TupleNode { Id = g.Nodes.Count, Token = token, Type = type, Name = name, Content = content, Code = code });
            return g.Nodes.Count - 1;
        }

        private void __graph_rule(TupleGraph g, int from, int to, TupleRuleType direction = TupleRuleType.DEFAULT)
        {
            g.Rules.Add(new TupleRule { Id = g.Rules.Count, From = from, To = to, Direction = direction });
        }

        private void __graph_link(TupleGraph g, List<int> from, int to, TupleRuleType direction = TupleRuleType.DEFAULT)
        {
            foreach (int f in from.Distinct())
            {
                __graph_rule(g, f, to, direction);
            }
        }

        /// <summary>
        /// Where several parts flow on, they meet at a MIDDLE node.
        /// </summary>
        private List<int> __graph_meet(TupleGraph g, List<int> outs, int token)
        {
            if (outs.Distinct().Count() < 2)
            {
                return outs.Distinct().ToList();
            }
            int m = __graph_node(g, TupleNodeType.MIDDLE, token, "", "", "");
            __graph_link(g, outs, m);
            return new List<int> { m };
        }

        /// <summary>
        /// Builds the statements in order; ins are the nodes whose flow reaches the first one, and
        /// the result the nodes whose flow goes on after the last.
        /// </summary>
        private List<int> __graph_sequence(TupleGraph g, List<Block> blocks, List<int> ins)
        {
            foreach (Block s in blocks)
            {
                if (!graph_chained.Contains(s))
                {
                    ins = __graph_statement(g, s, ins);
                }
            }
            return ins;
        }

        private List<int> __graph_statement(TupleGraph g, Block s, List<int> ins)
        {
            if (s.Type == BlockType.EXPRESSION)
            {
                return __graph_simple(g, s, ins);
            }
            if (s.Type == BlockType.CONTROL)
            {
                return __graph_control(g, s, ins);
            }
            if (s.Type == BlockType.BRACKETS || s.Type == BlockType.CASE)
            {
                return __graph_sequence(g, s.Childrens, ins);
            }
            // Nested functions and types do not run where they stand.
            return ins;
        }

        private List<int> __graph_simple(TupleGraph g, Block s, List<int> ins)
        {
            string first = Tokens[s.Left].Buffer;
            string code = __code(s.Left, s.Right);
            int n;
            if (s.Name.Length > 0)
            {
                // A label, which a goto can reach.
                n = __graph_node(g, TupleNodeType.STATEMENT, s.Left, s.Name, s.Statement, code);
                __graph_link(g, ins, n);
                return new List<int> { n };
            }
            TupleNodeType type = first == "return" ? TupleNodeType.RETURN : first == "throw" || first == "raise" ? TupleNodeType.THROW
                : first == "break" ? TupleNodeType.BREAK : first == "continue" ? TupleNodeType.CONTINUE : first == "goto" ? TupleNodeType.GOTO : TupleNodeType.STATEMENT;
            string name = type == TupleNodeType.GOTO ? s.Statement.Substring(4).Trim(' ', ';') : "";
            n = __graph_node(g, type, s.Left, name, s.Statement, code);
            __graph_link(g, ins, n);
            if (type == TupleNodeType.BREAK && graph_exits.Count > 0)
            {
                graph_exits.Peek().Breaks.Add(n);
                return new List<int>();
            }
            if (type == TupleNodeType.CONTINUE)
            {
                GraphExit? loop = graph_exits.FirstOrDefault(x => x.Loop >= 0);
                if (loop != null)
                {
                    __graph_rule(g, n, loop.Loop, loop.Back);
                    loop.Continues.Add(n);
                }
                return new List<int>();
            }
            return type == TupleNodeType.STATEMENT || type == TupleNodeType.BREAK ? new List<int> { n } : new List<int>();
        }

        private List<int> __graph_control(TupleGraph g, Block s, List<int> ins)
        {
            string w = s.Name;
            Block? body = s.Childrens.Count > 0 ? s.Childrens[0] : null;
            List<Block> inner = body?.Childrens ?? new List<Block>();
            string header = s.Statement.Length > 0 ? s.Statement : w;
            string code = __code(s.Left, body != null ? body.Left - 1 : s.Right);
            int last = s.Brothers.Count > 0 ? s.Brothers[s.Brothers.Count - 1].Right : s.Right;
            List<Block> __body_of(Block x)
            {
                return x.Childrens.Count > 0 ? x.Childrens[0].Childrens : new List<Block>();
            }
            if (w == "if")
            {
                int node = __graph_node(g, TupleNodeType.IF, s.Left, w, header, code);
                __graph_link(g, ins, node);
                List<int> outs = __graph_sequence(g, inner, new List<int> { node });
                bool otherwise = false;
                foreach (Block br in s.Brothers)
                {
                    if (br.Name == "else")
                    {
                        otherwise = true;
                        outs.AddRange(__graph_sequence(g, __body_of(br), new List<int> { node }));
                        continue;
                    }
                    int bn = __graph_node(g, TupleNodeType.BRANCH, br.Left, br.Name, br.Statement, __code(br.Left, br.Childrens.Count > 0 ? br.Childrens[0].Left - 1 : br.Right));
                    __graph_rule(g, node, bn);
                    outs.AddRange(__graph_sequence(g, __body_of(br), new List<int> { bn }));
                }
                if (!otherwise)
                {
                    outs.Add(node);
                }
                return __graph_meet(g, outs, last);
            }
            if (w == "for" || w == "foreach" || w == "while")
            {
                int loop = __graph_node(g, TupleNodeType.LOOP, s.Left, w, header, code);
                __graph_link(g, ins, loop);
                GraphExit exit = new GraphExit { Loop = loop };
                graph_exits.Push(exit);
                List<int> outs = __graph_sequence(g, inner, new List<int> { loop });
                graph_exits.Pop();
                List<int> ends = outs.Where(x => x != loop).ToList();
                __graph_link(g, ends, loop, TupleRuleType.REVERSE);
                // The body's ends and continues also flow on, as the loop does when it ends; Python's
                // for … else and while … else run the else part then.
                List<int> done = new List<int> { loop }.Concat(__graph_meet(g, ends.Concat(exit.Continues).ToList(), s.Right)).ToList();
                Block? otherwise = s.Brothers.Find(x => x.Name == "else");
                List<int> after = otherwise != null ? __graph_sequence(g, __body_of(otherwise), done) : done;
                return after.Concat(exit.Breaks).ToList();
            }
            if (w == "do")
            {
                int at = s.Right;
                while (at > s.Left && Tokens[at].Buffer != "while")
                {
                    at--;
                }
                int loop = __graph_node(g, TupleNodeType.LOOP, at, w, header, __code(at, s.Right));
                GraphExit exit = new GraphExit { Loop = loop, Back = TupleRuleType.DEFAULT };
                graph_exits.Push(exit);
                int rules = g.Rules.Count;
                List<int> outs = __graph_sequence(g, inner, ins);
                graph_exits.Pop();
                __graph_link(g, outs, loop);
                TupleRule? entry = g.Rules.Skip(rules).FirstOrDefault(r => ins.Contains(r.From));
                if (entry != null && entry.To != loop)
                {
                    __graph_rule(g, loop, entry.To, TupleRuleType.REVERSE);
                }
                return new List<int> { loop }.Concat(exit.Breaks).ToList();
            }
            if (w == "switch" || w == "select" || w == "match")
            {
                int sw = __graph_node(g, TupleNodeType.SWITCH, s.Left, w, header, code);
                __graph_link(g, ins, sw);
                GraphExit exit = new GraphExit();
                graph_exits.Push(exit);
                List<int> outs = new List<int>();
                bool otherwise = false;
                foreach (Block c in inner.Where(x => x.Type == BlockType.CASE))
                {
                    otherwise = otherwise || c.Name == "default" || c.Statement == "_";
                    string label = c.Name == "case" ? "case " + c.Statement : c.Name;
                    int bn = __graph_node(g, TupleNodeType.BRANCH, c.Left, c.Name, label, label);
                    __graph_rule(g, sw, bn);
                    outs.AddRange(__graph_sequence(g, c.Childrens, new List<int> { bn }));
                }
                graph_exits.Pop();
                if (!otherwise)
                {
                    outs.Add(sw);
                }
                return __graph_meet(g, outs.Concat(exit.Breaks).ToList(), s.Right);
            }
            if (w == "try")
            {
                int node = __graph_node(g, TupleNodeType.TRY, s.Left, w, "try", code);
                __graph_link(g, ins, node);
                List<int> done = __graph_sequence(g, inner, new List<int> { node });
                List<int> outs = new List<int>(done);
                Block? fin = null;
                foreach (Block br in s.Brothers)
                {
                    if (br.Name == "finally")
                    {
                        fin = br;
                    }
                    else if (br.Name == "else")
                    {
                        // Python's try … else runs after a try part that raised nothing.
                        outs.RemoveAll(done.Contains);
                        outs.AddRange(__graph_sequence(g, __body_of(br), done));
                    }
                    else
                    {
                        string label = br.Statement.Length > 0 ? br.Name + " " + br.Statement : br.Name;
                        int bn = __graph_node(g, TupleNodeType.BRANCH, br.Left, br.Name, label, label);
                        __graph_rule(g, node, bn);
                        outs.AddRange(__graph_sequence(g, __body_of(br), new List<int> { bn }));
                    }
                }
                outs = __graph_meet(g, outs, last);
                if (fin != null && outs.Count == 0)
                {
                    // Every part leaves; the finally part still runs, entered from the try.
                    outs.Add(node);
                }
                return fin != null ? __graph_sequence(g, __body_of(fin), outs) : outs;
            }
            // lock, using, checked, unchecked, fixed, with, and a lone else, catch or finally.
            int control = __graph_node(g, TupleNodeType.CONTROL, s.Left, w, w, code);
            __graph_link(g, ins, control);
            return __graph_sequence(g, inner, new List<int> { control });
        }
    }
}
