/*
 * The hovered function's flowchart: built, laid out, drawn, panned and walked through CodePanel,
 * every node on a route, and the nodes and rules Graph_Building gives each kind of statement,
 * written as "From>To" with the rule's direction when it is not DEFAULT.
 */
using Legal.Compiler;
using Legal.Graph;

namespace CODINGRAPH.Tests
{
    public class GraphTests
    {
        /// <summary>
        /// Builds the chart of the first block that Graph_Function_Check accepts, then adds goto
        /// links. No Optimization runs, so MIDDLE meeting nodes stay in the output. Each rule is
        /// rendered as "From&gt;To", where a node shows as Type(Content) or as Type alone when its
        /// content is empty. A ":Direction" suffix is added only when the direction is not DEFAULT.
        /// </summary>
        private static string Rules(string code, LANGUAGE_NAME language = LANGUAGE_NAME.CSHARP)
        {
            Sourcecode src = Panel.Parse(code, language);
            TupleGraph g = new TupleGraph();
            src.Graph_Building(g, src.Blocks.First(b => src.Graph_Function_Check(b)));
            src.Graph_Goto_Connection(g);
            // Node ids must equal their list positions, because the labels index Nodes directly by
            // a rule's From and To. Node 0 must be the BEGIN node.
            Assert.Equal(Enumerable.Range(0, g.Nodes.Count), g.Nodes.Select(n => n.Id));
            Assert.Equal(TupleNodeType.BEGIN, g.Nodes[0].Type);
            string __label(TupleNode n) => n.Type + (n.Content.Length > 0 ? "(" + n.Content + ")" : "");
            return string.Join(" ", g.Rules.Select(r => __label(g.Nodes[r.From]) + ">" + __label(g.Nodes[r.To]) + (r.Direction == TupleRuleType.DEFAULT ? "" : ":" + r.Direction)));
        }

        [Fact]
        public void Hovered_function_chart_is_built_then_drawn_and_zooms()
        {
            // The mouse at (985, 15) lies on the function's first line, so painting activates its
            // chart. After two paints at that point, a wheel step returns true because a chart
            // exists to zoom.
            CodePanel.Init("chart.cs", "int F(int a)\n{\n    while (a > 9)\n        a--;\n    if (a > 0)\n        return a;\n    return 0;\n}\n");
            Panel.Paint(985, 15);
            Panel.Paint(985, 15);
            Assert.True(CodePanel.Graph_MouseWheel(0.1f));
            Panel.Paint(985, 15);
        }

        /// <summary>
        /// A function tall enough that its box covers the whole chart, with a loop in its chart.
        /// </summary>
        private static readonly string Tall = "int F(int n)\n{\n" + new string('\n', 24) + "    while (n > 0)\n        n--;\n    return n;\n}\n";

        [Fact]
        public void Dragging_pans_the_chart()
        {
            CodePanel.Init("pan.cs", Tall);
            Panel.Paint(985, 15);
            Panel.Paint(985, 15);
            // The scan finds the first node point p before the drag. After a drag of (30, 40),
            // only the point moved on both axes is in a node again, so every node shifted by
            // exactly that offset.
            PointF p = Panel.Node();
            CodePanel.Graph_MouseMove(30, 40);
            Assert.False(CodePanel.Graph_MouseInNode(new PointF(p.X + 30, p.Y)));
            Assert.False(CodePanel.Graph_MouseInNode(new PointF(p.X, p.Y + 40)));
            Assert.True(CodePanel.Graph_MouseInNode(new PointF(p.X + 30, p.Y + 40)));
        }

        [Fact]
        public void Clicking_a_node_plays_the_walk_along_its_paths()
        {
            // The walk lists its paths in white headers in the right tenth, where nothing else is
            // white.
            int __listed(Bitmap bmp) => Enumerable.Range(900, 100).Sum(x => Enumerable.Range(0, 700).Count(y => bmp.GetPixel(x, y).ToArgb() == Color.White.ToArgb()));
            CodePanel.Init("walk.cs", Tall);
            Panel.Paint(985, 15);
            Panel.Paint(985, 15);
            PointF p = Panel.Node();
            // Hovering a node lists no paths. After a click paint with movie set, the next movie
            // paint shows path headers in the right tenth.
            Assert.Equal(0, __listed(Panel.Paint(p.X, p.Y)));
            Assert.True(CodePanel.Graph_MouseInNode(p));
            Panel.Paint(p.X, p.Y, true);
            Assert.True(__listed(Panel.Paint(p.X, p.Y, true)) > 0);
        }

        [Fact]
        public void Every_node_of_a_loop_or_a_finally_part_lies_on_a_route_from_begin_to_an_exit()
        {
            // The cases are a JavaScript for loop around an if/else-if chain, a Python for loop
            // with continue and an else part, and a C# try/finally that returns inside the try.
            // After Optimization, the union of every route that GetPaths yields must be exactly
            // the sorted list of all node ids, so no node is left off every route.
            foreach ((string code, LANGUAGE_NAME language) in new[] {
                ("function fizz(n) {\n    for (let i = 1; i <= n; i++) {\n        if (i % 15 == 0) {\n            out(\"FizzBuzz\");\n        } else if (i % 3 == 0) {\n            out(\"Fizz\");\n        } else {\n            out(i);\n        }\n    }\n}\n", LANGUAGE_NAME.JAVA_SCRIPT),
                ("def f(xs):\n    for x in xs:\n        if x:\n            continue\n        x += 1\n    else:\n        x = 0\n    return x\n", LANGUAGE_NAME.PYTHON),
                ("int Read(string p)\n{\n    var f = Open(p);\n    try\n    {\n        return f.Read();\n    }\n    finally\n    {\n        f.Close();\n    }\n}\n", LANGUAGE_NAME.CSHARP) })
            {
                Sourcecode src = Panel.Parse(code, language);
                TupleGraph g = new TupleGraph();
                src.Graph_Building(g, src.Blocks.First(b => src.Graph_Function_Check(b)));
                src.Graph_Goto_Connection(g);
                g.Optimization();
                Assert.Equal(g.Nodes.Select(n => n.Id), g.GetPaths(g.GetGraph(0x10)).SelectMany(x => x).Distinct().OrderBy(i => i));
            }
        }

        [Fact]
        public void Hit_distance_routing_at_the_border_and_a_dead_end_meeting_node()
        {
            // The point (0, 5) sits straight above the first end of the segment from (0, 0) to
            // (10, 0), so its distance is the height, 5. The out value end comes back as 1.
            Assert.Equal(5, Point2D.DistanceToCapsule(new Point2D(0, 0), new Point2D(10, 0), new Point2D(0, 5), out int end));
            Assert.Equal(1, end);
            Assert.Empty(Legal.AI.Algorithm.AStar.Execute(new int[5, 5], 0, 4, 2, 0, 1));

            // Two statements meet at a MIDDLE node that leads nowhere: it stays, with its rules.
            TupleGraph g = new TupleGraph();
            // Node 0 is the function, nodes 1 and 2 are statements, and node 3 is an empty meeting
            // node. Each node's Type is left at its default.
            foreach (string content in new[] { "F", "a();", "b();", "" })
            {
                g.Nodes.Add(new TupleNode { Id = g.Nodes.Count, Content = content });
            }
            foreach ((int from, int to) in new[] { (0, 1), (0, 2), (1, 3), (2, 3) })
            {
                g.Rules.Add(new TupleRule { From = from, To = to });
            }
            g.Optimization();
            // The rules from nodes 1 and 2 were added third and fourth, so Skip(2) picks them, and
            // both must still end at node 3.
            Assert.Equal(4, g.Nodes.Count);
            Assert.Equal(new[] { 3, 3 }, g.Rules.Skip(2).Select(r => r.To));
        }

        [Fact]
        public void Functions_over_32_nodes_get_no_chart()
        {
            // Forty calls give more than 32 nodes. The hover still makes the chart active, but no
            // chart is built, so the wheel has nothing to zoom and returns false.
            CodePanel.Init("big.cs", "void F()\n{\n" + string.Concat(Enumerable.Range(0, 40).Select(i => "    x" + i + "();\n")) + "}\n");
            Panel.Paint(985, 15);
            Panel.Paint(985, 15);
            Assert.True(CodePanel.Graph_Active());
            Assert.False(CodePanel.Graph_MouseWheel(0.1f));
        }

        [Fact]
        public void If_else_if_and_switch_branch_and_meet()
        {
            // In this chain, "else if" becomes a BRANCH under the first IF, while the final else
            // links straight from the IF. All three arms meet at one MIDDLE node before z(), and
            // the END node carries the content "END".
            Assert.Equal("BEGIN(F)>IF(a) IF(a)>STATEMENT(x();) IF(a)>BRANCH(b) BRANCH(b)>STATEMENT(y();) IF(a)>STATEMENT(w();) STATEMENT(x();)>MIDDLE STATEMENT(y();)>MIDDLE STATEMENT(w();)>MIDDLE MIDDLE>STATEMENT(z();) STATEMENT(z();)>END(END)",
                Rules("void F(bool a, bool b)\n{\n    if (a) { x(); }\n    else if (b) { y(); }\n    else { w(); }\n    z();\n}\n"));
            // Each case label, including default, is a BRANCH of the SWITCH. Each break leads into
            // the MIDDLE node that continues after the switch.
            Assert.Equal("BEGIN(F)>SWITCH(k) SWITCH(k)>BRANCH(case 1) BRANCH(case 1)>STATEMENT(a();) STATEMENT(a();)>BREAK(break;) SWITCH(k)>BRANCH(default) BRANCH(default)>STATEMENT(b();) STATEMENT(b();)>BREAK(break;) BREAK(break;)>MIDDLE BREAK(break;)>MIDDLE MIDDLE>STATEMENT(c();) STATEMENT(c();)>END(END)",
                Rules("void F(int k)\n{\n    switch (k)\n    {\n        case 1: a(); break;\n        default: b(); break;\n    }\n    c();\n}\n"));
        }

        [Fact]
        public void Loops_run_back_and_break_and_continue_leave_them()
        {
            // In the while loop, the body's last statement returns to its LOOP with REVERSE, and
            // the LOOP also leads to what follows. In for (;;), continue and the last statement
            // return with REVERSE, while break goes to the statement after the loop. In the
            // do-while, the body comes first and the LOOP, placed after it, runs back to it with
            // REVERSE.
            Assert.Equal("BEGIN(F)>LOOP(n > 0) LOOP(n > 0)>STATEMENT(n--;) STATEMENT(n--;)>LOOP(n > 0):REVERSE LOOP(n > 0)>LOOP(;;) STATEMENT(n--;)>LOOP(;;) LOOP(;;)>IF(n > 9) IF(n > 9)>BREAK(break;) IF(n > 9)>IF(n < 0) IF(n < 0)>CONTINUE(continue;) CONTINUE(continue;)>LOOP(;;):REVERSE IF(n < 0)>STATEMENT(n++;) STATEMENT(n++;)>LOOP(;;):REVERSE STATEMENT(n++;)>MIDDLE CONTINUE(continue;)>MIDDLE LOOP(;;)>STATEMENT(n--;) MIDDLE>STATEMENT(n--;) BREAK(break;)>STATEMENT(n--;) STATEMENT(n--;)>LOOP(n > 5) LOOP(n > 5)>STATEMENT(n--;):REVERSE LOOP(n > 5)>END(END)",
                Rules("void F(int n)\n{\n    while (n > 0) { n--; }\n    for (;;) { if (n > 9) break; if (n < 0) continue; n++; }\n    do { n--; } while (n > 5);\n}\n"));
        }

        [Fact]
        public void Return_throw_and_goto_end_their_paths()
        {
            // No rule here reaches an END node, because every path stops at a RETURN or a THROW.
            // The catch is a BRANCH of the TRY, and the finally's h() follows the try's statement.
            Assert.Equal("BEGIN(F)>TRY(try) TRY(try)>STATEMENT(n = g();) TRY(try)>BRANCH(catch E e) BRANCH(catch E e)>THROW(throw;) STATEMENT(n = g();)>STATEMENT(h();) STATEMENT(h();)>IF(n > 0) IF(n > 0)>RETURN(return 1;) IF(n > 0)>THROW(throw new E();)",
                Rules("int F(int n)\n{\n    try { n = g(); }\n    catch (E e) { throw; }\n    finally { h(); }\n    if (n > 0) return 1;\n    throw new E();\n}\n"));
            // The C label is charted as a STATEMENT. The goto gets a rule back to that label with
            // direction GOTO, added by Graph_Goto_Connection.
            Assert.Equal("BEGIN(f)>STATEMENT(again:) STATEMENT(again:)>STATEMENT(n--;) STATEMENT(n--;)>IF(n > 0) IF(n > 0)>GOTO(goto again;) IF(n > 0)>RETURN(return n;) GOTO(goto again;)>STATEMENT(again:):GOTO",
                Rules("int f(int n)\n{\nagain:\n    n--;\n    if (n > 0) goto again;\n    return n;\n}\n", LANGUAGE_NAME.C));
        }

        [Fact]
        public void Python_and_Go_functions_are_charted()
        {
            // In Python, elif becomes a BRANCH, and an IF with no else also runs straight back to
            // its loop with REVERSE. The for loop's exits lead on to the while True loop.
            Assert.Equal("BEGIN(f)>LOOP(x in xs) LOOP(x in xs)>IF(x) IF(x)>CONTINUE(continue) CONTINUE(continue)>LOOP(x in xs):REVERSE IF(x)>BRANCH(x > 1) BRANCH(x > 1)>BREAK(break) IF(x)>LOOP(x in xs):REVERSE IF(x)>MIDDLE CONTINUE(continue)>MIDDLE LOOP(x in xs)>LOOP(True) MIDDLE>LOOP(True) BREAK(break)>LOOP(True) LOOP(True)>STATEMENT(pass) STATEMENT(pass)>LOOP(True):REVERSE LOOP(True)>RETURN(return 0) STATEMENT(pass)>RETURN(return 0)",
                Rules("def f(xs):\n    for x in xs:\n        if x:\n            continue\n        elif x > 1:\n            break\n    while True:\n        pass\n    return 0\n", LANGUAGE_NAME.PYTHON));
            // The tagless Go switch is labelled "switch", and its case keeps the condition text.
            // With no default, the SWITCH also links directly to the MIDDLE node.
            Assert.Equal("BEGIN(f)>SWITCH(switch) SWITCH(switch)>BRANCH(case n > 1) BRANCH(case n > 1)>STATEMENT(n--) STATEMENT(n--)>MIDDLE SWITCH(switch)>MIDDLE MIDDLE>LOOP(n > 0) LOOP(n > 0)>STATEMENT(n--) STATEMENT(n--)>LOOP(n > 0):REVERSE LOOP(n > 0)>RETURN(return n) STATEMENT(n--)>RETURN(return n)",
                Rules("func f(n int) int {\n\tswitch {\n\tcase n > 1:\n\t\tn--\n\t}\n\tfor n > 0 {\n\t\tn--\n\t}\n\treturn n\n}\n", LANGUAGE_NAME.GO));
        }
    }
}
