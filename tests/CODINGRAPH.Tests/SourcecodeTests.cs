/*
 * Sourcecode's tokens and block tree: the file CodePanel opens, the hovered function's variable
 * links, preprocessor branches and their conditions, the block tree of C#, Python and Go, and
 * braces that are not blocks.
 */
using Legal.Compiler;

namespace CODINGRAPH.Tests
{
    public class SourcecodeTests
    {
        /// <summary>
        /// Returns the nth token, counted from zero, whose text is exactly the given text.
        /// ElementAt throws when there are fewer matches.
        /// </summary>
        private static Token Find(Sourcecode src, string text, int nth = 0)
        {
            return src.Tokens.Where(t => t.Buffer == text).ElementAt(nth);
        }

        [Fact]
        public void Opened_file_is_parsed_laid_out_and_its_function_highlighted()
        {
            // NOPE is never defined, so the "a++" inside #if is UNUSED, and the first "a" found is
            // the parameter. Painting lays out the tokens, indenting "return" to the right of the
            // brace. Hovering at y 15 activates the chart, and y 690, below the code, does not.
            CodePanel.Init("job.cs", "int F(int a)\n{\n#if NOPE\n    a++;\n#endif\n    return a;\n}\n");
            Panel.Paint(985, 15);

            Sourcecode src = Panel.Source()!;
            Assert.Equal(TokenType.UNUSED, Find(src, "++").Type);
            Assert.Equal(TokenType.PARAMETER, Find(src, "a").Type);
            Assert.True(Find(src, "return").Location.X > Find(src, "{").Location.X);
            Assert.True(CodePanel.Graph_Active());
            Panel.Paint(985, 690);
            Assert.False(CodePanel.Graph_Active());
        }

        [Fact]
        public void Hovered_function_links_its_variables_to_their_uses_but_not_to_members()
        {
            CodePanel.Init("vars.cs", "int F(int a)\n{\n    int x = a;\n    return other.a;\n}\n");
            Bitmap bmp = Panel.Paint(985, 15);

            // A link ends in a short drop onto the top centre of the use; the panel draws text 110
            // right of and 10 below its layout positions.
            int __drop(Token t)
            {
                // Here x is the use's screen centre and y its top edge. The lambda counts the four
                // rows just above the top in which any of the three centre columns differs from
                // the pixel four to the left on the same row.
                int x = (int)(t.Location.X + 110 + t.Size.Width / 2), y = (int)(t.Location.Y + 10);
                return Enumerable.Range(y - 5, 4).Count(v => Enumerable.Range(x - 1, 3).Any(u => bmp.GetPixel(u, v) != bmp.GetPixel(x - 4, v)));
            }
            Sourcecode src = Panel.Source()!;
            // The second "a", in "int x = a;", is linked. The third, in "other.a", is a member
            // access and gets no drop.
            Assert.True(__drop(Find(src, "a", 1)) > 0);
            Assert.Equal(0, __drop(Find(src, "a", 2)));
        }

        [Fact]
        public void Branches_not_taken_are_unused()
        {
            // Trace: A is defined and then undefined, and B is defined, so "#if A" hides x1 and
            // "#elif B && !C" keeps x2. Inside it, C is undefined and B && A is false, so "C ||
            // !(B && A)" is true: x3 is kept and D is defined, while x4 is unused. The outer #else
            // hides x5 and its "#define E", so E is never defined, and "D && !E" keeps x6.
            string code = "#define A\n#undef A\n#define B\n#if A\nx1;\n#elif B && !C\nx2;\n#if C || !(B && A)\nx3;\n#define D\n#else\nx4;\n#endif\n#else\nx5;\n#define E\n#endif\n#if D && !E\nx6;\n#endif\n";
            Sourcecode src = Panel.Parse(code, LANGUAGE_NAME.CSHARP);
            Assert.Equal(new[] { true, false, false, true, true, false }, new[] { "x1", "x2", "x3", "x4", "x5", "x6" }.Select(x => Find(src, x).Type == TokenType.UNUSED));
            Assert.Equal(TokenType.UNUSED, Find(src, "#define E").Type);
            Assert.Equal(TokenType.PRAGMA, Find(src, "#else").Type);

            // In the C case, "#ifndef M" defines M, so "#ifdef M" keeps y1, and "defined(M) && 0"
            // is false, hiding y2. X is undefined, so the outer #if hides y3. Even the "#if 1"
            // directive inside it is UNUSED, although its own condition is true.
            src = Panel.Parse("#ifndef M\n#define M\n#endif\n#ifdef M\ny1;\n#endif\n#if defined(M) && 0\ny2;\n#endif\n#if X\n#if 1\ny3;\n#endif\n#endif\n", LANGUAGE_NAME.C);
            Assert.Equal(new[] { false, true, true }, new[] { "y1", "y2", "y3" }.Select(x => Find(src, x).Type == TokenType.UNUSED));
            Assert.Equal(TokenType.UNUSED, Find(src, "#if 1").Type);

            // Conditions written as in source, with A defined.
            Assert.Equal(new[] { true, false, true, true, false }, new[] { "A || B", "!A", "(B)||(A)", "((A))", "A && (B || !A)" }.Select(c => StateCompiler.Execute(new List<string> { "A" }, new List<string>(), c)));
        }

        [Fact]
        public void CSharp_blocks_form_a_tree_with_roots_brothers_and_variables()
        {
            // Block order in the expected list: 0 namespace, 2 class, 4 F, 5 F's body, 6 the
            // declaration, 7 if, 9 "x--;", 10 else, 13 foreach, 15 "y++;", and 16 return. Each
            // BRACKETS block follows its owner, including the brace-less foreach body at 14.
            string code = "namespace N\n{\n    class C\n    {\n        int F(int a, string b)\n        {\n            int x = a, y = 0;\n            if (x > 0) { x--; }\n            else { x++; }\n            foreach (var s in b) y++;\n            return other.x + y;\n        }\n    }\n}\n";
            Sourcecode src = Panel.Parse(code, LANGUAGE_NAME.CSHARP);
            List<Block> blocks = src.Blocks;

            Assert.Equal("NAMESPACE BRACKETS CLASS BRACKETS FUNCTION BRACKETS EXPRESSION CONTROL BRACKETS EXPRESSION CONTROL BRACKETS EXPRESSION CONTROL BRACKETS EXPRESSION EXPRESSION",
                string.Join(" ", blocks.Select(b => b.Type)));
            Assert.Equal(Enumerable.Range(0, blocks.Count), blocks.Select(b => b.Id));
            // The function block's Parent is the class's braces, and its first child is its body.
            // Left points at the return type "int". Its Right token and the body's '{' are
            // Brothers of each other.
            Block f = blocks[4];
            Assert.Equal("F", f.Name);
            Assert.Same(blocks[3], f.Parent);
            Assert.Same(blocks[5], f.Childrens[0]);
            Assert.Equal("int", src.Tokens[f.Left].Buffer);
            Assert.Same(src.Tokens[f.Right], src.Tokens[blocks[5].Left].Brother);
            Assert.Same(src.Tokens[blocks[5].Left], src.Tokens[f.Right].Brother);
            // Parameters belong to the function block. Locals, including the foreach variable s,
            // belong to its body, while "other.x" adds no variable.
            Assert.Equal(new[] { "a", "b" }, f.Variables.Select(v => v.Buffer));
            Assert.All(f.Variables, v => Assert.Equal(TokenType.PARAMETER, v.Type));
            Assert.Equal(new[] { "x", "y", "s" }, f.Childrens[0].Variables.Select(v => v.Buffer));
            Assert.All(f.Childrens[0].Variables, v => Assert.Equal(TokenType.VAR, v.Type));

            Block when = blocks[7];
            Assert.Equal("if", when.Name);
            Assert.Equal("x > 0", when.Statement);
            // The else is the if's only Brother rather than its child. The "--" token's Root is
            // the EXPRESSION block inside the if's braces, and the file's last '}' has no Root.
            Assert.Same(blocks[10], Assert.Single(when.Brothers));
            Assert.Equal("else", blocks[10].Name);
            Assert.Same(blocks[9], Find(src, "--").Root);
            Assert.Same(blocks[0], Find(src, "namespace").Root);
            Assert.Null(src.Tokens.Last().Root);
            Assert.Equal(";", src.Tokens[blocks[16].Right].Buffer);
            // The second '(' is the one after "if", and its Brother is the matching ')'. The
            // second "y" is the one in "y++", so its block is 15.
            Assert.Same(Find(src, ")", 1), Find(src, "(", 1).Brother);
            Assert.Same(blocks[15], src.Blocks_Start_At(Find(src, "y", 1)));
        }

        [Fact]
        public void Python_blocks_follow_the_indentation()
        {
            // Blocks: 0 def, 1 its body, 2 "total =", 3 for, 4 its body, 5 if, 6 its body, 7 "+=",
            // 8 return, and 9 print. A Python body starts at the ':' token. The function's Right
            // is the third "total", in the return line, because the body ends at its last indented
            // token.
            string code = "def area(w, h=2):\n    total = w * h\n    for i in range(3):\n        if i:\n            total += i\n    return total\n\nprint(area(1))\n";
            Sourcecode src = Panel.Parse(code, LANGUAGE_NAME.PYTHON);
            Block f = src.Blocks[0];

            Assert.Equal("FUNCTION BRACKETS EXPRESSION CONTROL BRACKETS CONTROL BRACKETS EXPRESSION EXPRESSION EXPRESSION", string.Join(" ", src.Blocks.Select(b => b.Type)));
            Assert.Equal("area", f.Name);
            Assert.Equal(":", src.Tokens[f.Childrens[0].Left].Buffer);
            Assert.Same(Find(src, "total", 2), src.Tokens[f.Right]);
            // The if's parent is the for's body. The print at column 0, after a blank line, has no
            // parent. The default value in "h=2" adds no variable.
            Assert.Same(src.Blocks[4], src.Blocks[5].Parent);
            Assert.Equal(new[] { "w", "h" }, f.Variables.Select(v => v.Buffer));
            Assert.Equal(new[] { "total", "i" }, f.Childrens[0].Variables.Select(v => v.Buffer));
            Assert.Null(src.Blocks[9].Parent);
        }

        [Fact]
        public void Go_statements_end_at_the_line_end()
        {
            // The line "total := 0 +" ends with an operator, so the statement runs on to "k" on
            // the next line. The for's Statement is its header without the brace. Locals are total
            // and x, but not "_".
            string code = "func Sum(xs []int, k int) int {\n\ttotal := 0 +\n\t\tk\n\tfor _, x := range xs {\n\t\ttotal += x\n\t}\n\treturn total\n}\n";
            Sourcecode src = Panel.Parse(code, LANGUAGE_NAME.GO);
            Block f = src.Blocks[0];

            Assert.Equal("FUNCTION BRACKETS EXPRESSION CONTROL BRACKETS EXPRESSION EXPRESSION", string.Join(" ", src.Blocks.Select(b => b.Type)));
            Assert.Same(Find(src, "k", 1), src.Tokens[src.Blocks[2].Right]);
            Assert.Equal("_, x := range xs", src.Blocks[3].Statement);
            Assert.Equal(new[] { "xs", "k" }, f.Variables.Select(v => v.Buffer));
            Assert.Equal(new[] { "total", "x" }, f.Childrens[0].Variables.Select(v => v.Buffer));
        }

        [Fact]
        public void Initializer_and_interpolation_braces_are_not_blocks()
        {
            // The braces counted from zero are: 0 the function body, 1 the List initializer, 2 the
            // array initializer, 3 the interpolation hole, and 4 the lambda body. Blocks_Start_At
            // returns a block with Id -1 for a brace that starts no block.
            string code = "void F()\n{\n    var l = new List<int> { 1 };\n    int[] a = { 2 };\n    var s = $\"{a}\";\n    l.ForEach(x => { a[0] = x; });\n}\n";
            Sourcecode src = Panel.Parse(code, LANGUAGE_NAME.CSHARP);

            Assert.Equal(-1, src.Blocks_Start_At(Find(src, "{", 1)).Id);
            Assert.Equal(-1, src.Blocks_Start_At(Find(src, "{", 2)).Id);
            Assert.Equal(-1, src.Blocks_Start_At(Find(src, "{", 3)).Id);
            Assert.Equal(BlockType.BRACKETS, src.Blocks_Start_At(Find(src, "{", 4)).Type);
            Assert.Equal(BlockType.BRACKETS, src.Blocks_Start_At(Find(src, "{", 0)).Type);
            // Initializer braces are still paired, and the first '}' in the file closes the List
            // initializer.
            Assert.Same(Find(src, "}", 0), Find(src, "{", 1).Brother);
        }
    }
}
