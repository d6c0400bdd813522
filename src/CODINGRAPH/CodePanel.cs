/*
 * Lays out a parsed source file as positioned, coloured text and paints it each frame with block
 * highlighting, a variable link panel and a cached function flowchart. Init parses the content and
 * resets all static state. The first Paint after Init or FontSize runs the layout passes, which
 * store a position and size on every token, and the drawing passes read those positions. Each
 * frame first finds the block under the mouse and stores it in high_light_block; the variable
 * panel, the flowchart and the mouse handlers read it. Scroll only moves the vertical offset, so
 * scrolling needs no relayout.
 */
using Legal.Compiler;
using Legal.Graph;
using System.Collections;
using System.Drawing.Drawing2D;
using System.Text;

namespace CODINGRAPH
{
    /// <summary>
    /// All state is static, so only one source file is shown at a time and every public method acts
    /// on it.
    /// </summary>
    public static class CodePanel
    {
        /// <summary>
        /// Draws the flowchart of the hovered block once src accepts it through
        /// Graph_Function_Check. The chart is built once per block Id and cached in block_graph.
        /// The frame that builds it draws nothing, so the chart first appears on the next Paint.
        /// </summary>
        private static void Graph(Graphics g, SizeF size, PointF mouse, int alpha, bool movie)
        {
            if (high_light_block == null)
            {
                return;
            }
            Block b = high_light_block;
            if (!src.Graph_Function_Check(b))
            {
                return;
            }
            // Hashtable returns null for a missing key, which is the not-yet-built case.
            if (block_graph[b.Id] == null)
            {
                TupleGraph g2 = new TupleGraph();
                src.Graph_Building(g2, b);
                // Charts over 32 nodes get the trial message instead and are never cached, so the
                // build and this check run again on each paint while that block stays hovered.
                if (g2.Nodes.Count > 32)
                {
                    Graph_Demo(g, size);
                    return;
                }
                // The graph gets its goto connections and is optimised before Philson_Xu lays it
                // out with the token depth; SetNodes then assigns the resulting points to the
                // nodes.
                src.Graph_Goto_Connection(g2);
                g2.Optimization();
                Philson_Xu xu = new Philson_Xu(g2, src.Tokens_Depth());
                xu.Layout();
                g2.SetNodes(xu.GetPoints());
                block_graph.Add(b.Id, g2);
                return;
            }
            // Cached charts are drawn over a faint random text background.
            Graph_Fuzzy(g, size);
            ((TupleGraph)block_graph[b.Id]).DrawIt(g, size, mouse, movie);
        }

        /// <summary>
        /// Shows demo_warning in red, centred horizontally, with the text's bottom at the vertical
        /// centre; a 400 wide message on a 1000 wide panel starts at x = 300.
        /// </summary>
        private static void Graph_Demo(Graphics g, SizeF size)
        {
            Font font = new Font("Consolas", 32);
            SizeF temp = g.MeasureString(demo_warning, font);
            g.DrawString(demo_warning, font, new SolidBrush(Color.Red), size.Width / 2 - temp.Width / 2, size.Height / 2 - temp.Height);
        }

        /// <summary>
        /// Scatters 310 copies of a fixed string at random positions in the right 90% of the panel,
        /// with font sizes 12 to 31, alpha 8 to 17 and each colour channel 128 to 255. A new Random
        /// on each call gives a different pattern every frame.
        /// </summary>
        private static void Graph_Fuzzy(Graphics g, SizeF size)
        {
            Random rn = new Random();
            for (int i = 0; i < 310; i++)
            {
                float x = (float)(rn.NextDouble() * size.Width * 0.9 + size.Width * 0.1);
                float y = (float)(rn.NextDouble() * size.Height);
                using Font font = new Font("Consolas", 12 + rn.Next(20));
                using SolidBrush brush = new SolidBrush(Color.FromArgb(8 + rn.Next(10), 128 + rn.Next(128), 128 + rn.Next(128), 128 + rn.Next(128)));
                g.DrawString("CODINGRAPH", font, brush, x, y);
            }
        }

        /// <summary>
        /// Passes the wheel delta to the hovered function's cached chart and returns true only
        /// then; it returns false when no function is hovered or its chart is not built yet.
        /// </summary>
        public static bool Graph_MouseWheel(float delta)
        {
            if (high_light_block == null)
            {
                return false;
            }
            Block b = high_light_block;
            if (b.Type != BlockType.FUNCTION)
            {
                return false;
            }
            if (block_graph[b.Id] != null)
            {
                ((TupleGraph)block_graph[b.Id]).Mouse_Wheel(delta);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Passes a drag delta to the hovered function's cached chart; does nothing when no chart
        /// is built.
        /// </summary>
        public static void Graph_MouseMove(float dx, float dy)
        {
            if (high_light_block == null)
            {
                return;
            }
            Block b = high_light_block;
            if (b.Type != BlockType.FUNCTION)
            {
                return;
            }
            if (block_graph[b.Id] != null)
            {
                ((TupleGraph)block_graph[b.Id]).Mouse_Move(dx, dy);
            }
        }

        /// <summary>
        /// True only when a chart for the hovered function is cached and reports the point inside
        /// one of its nodes.
        /// </summary>
        public static bool Graph_MouseInNode(PointF mouse)
        {
            if (high_light_block == null)
            {
                return false;
            }
            Block b = high_light_block;
            if (b.Type != BlockType.FUNCTION)
            {
                return false;
            }
            if (block_graph[b.Id] != null && ((TupleGraph)block_graph[b.Id]).Mouse_In_Node(mouse))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reports whether a function is hovered, whether or not its chart exists; the frame that
        /// builds a chart already returns true here.
        /// </summary>
        public static bool Graph_Active()
        {
            if (high_light_block == null)
            {
                return false;
            }
            return high_light_block.Type == BlockType.FUNCTION;
        }

        /// <summary>
        /// Flowcharts keyed by block Id with TupleGraph values; Init clears it so charts never
        /// outlive the source they were built from.
        /// </summary>
        private static Hashtable block_graph { get; set; } = new Hashtable();

        /// <summary>
        /// Writes an adjacency list as text: row i is its index padded to three digits, a colon and
        /// a space, then each neighbour followed by a space, for example "002: 5 7 ".
        /// </summary>
        private static void WriteGraph(List<List<int>> g, string filename)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < g.Count; i++)
            {
                sb.Append(string.Format("{0:D3}: ", i));
                foreach (int j in g[i])
                {
                    sb.Append(j.ToString() + " ");
                }
                sb.AppendLine("");
            }
            File.WriteAllText(filename, sb.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Width of each box in the variable side list.
        /// </summary>
        private static float var_box_width = 120;
        /// <summary>
        /// Size of the colour tables below. Entries are indexed by a variable's position in the
        /// side list and filled by __prepare_link_colors.
        /// </summary>
        private static int var_link_pen_count = 200;
        private static Pen[] var_link_pen = new Pen[var_link_pen_count];
        private static Pen[] var_box_pen = new Pen[var_link_pen_count];
        private static SolidBrush[] var_box_brush = new SolidBrush[var_link_pen_count];
        
        /// <summary>
        /// Paints one frame. Layout is lazy: cal is false after Init or FontSize. The passes run in
        /// this order because __code_tokens_layout sets the token positions that __block_max_width
        /// reads. Link colours are re-randomised with each relayout.
        /// </summary>
        public static void Paint(Graphics g, SizeF size, PointF mouse, bool movie)
        {
            if (src == null)
            {
                return;
            }
            if (!cal)
            {
                __left_padding_of_blocks();
                __code_tokens_layout(g);
                __block_max_width();
                __prepare_link_colors();
                cal = true;
            }
            // The left tenth of the panel is kept free, so on a 1000 wide panel text starts at x =
            // 110 (100 + padding_left); delta is zero or negative and shifts everything up.
            Int32 scrollbar_width = (Int32)size.Width / 10;
            PointF offset = new PointF(scrollbar_width + padding_left, delta + padding_top);
            int layout_color = 255;
            // Draw order sets layering: guides and the hover box lie under the text, and the chart
            // and grid lines lie over it. __draw_highlight_block must run before __draw_vars and
            // Graph because it sets high_light_block for this frame.
            __draw_brackets_link(g, offset);
            __draw_highlight_block(g, size, offset, mouse);
            __draw_vars(g, size, offset, mouse);
            foreach (StringElement e in elements)
            {
                e.Paint(g, offset, mouse, layout_color);
            }
            Graph(g, size, mouse, 255, movie);
            __draw_grid_lines(g, size);
        }

        /// <summary>
        /// Positioned text runs rebuilt by __code_tokens_layout and painted each frame at the
        /// current offset.
        /// </summary>
        private static List<StringElement> elements { get; set; } = new List<StringElement>();
        private static float padding_left { get; set; } = 10;
        private static float padding_top { get; set; } = 10;
        private static float font_size { get; set; } = 12;
        /// <summary>
        /// Line height is the measured text height times this factor.
        /// </summary>
        private static float line_space_scale { get; set; } = 1.5f;
        /// <summary>
        /// Vertical scroll offset, kept at or below zero by Scroll.
        /// </summary>
        private static float delta { get; set; } = 0f;
        private static Font? font { get; set; } = null;
        /// <summary>
        /// Space, tab and line metrics are recomputed by FontSize from the current font.
        /// </summary>
        private static float space_size { get; set; } = 4;
        private static float tab_size { get; set; } = 16;
        private static float line_height { get; set; } = 18;
        /// <summary>
        /// Total laid-out text height, used by Scroll as its lower limit.
        /// </summary>
        private static float height { get; set; } = 0;
        private static Sourcecode? src { get; set; } = null;
        /// <summary>
        /// False means the layout is recomputed on the next Paint.
        /// </summary>
        private static bool cal { get; set; } = false;

        /// <summary>
        /// Gives every visible token an x, y and size and adds a StringElement for it. Indentation
        /// comes from the token's block depth, not from the source's spaces. root_cap is the
        /// current line's indent, first_cap is the running x on the line, offset_space is an extra
        /// tab after some opening braces, first counts characters already placed on the line (0
        /// means line start) and ln counts lines of a continued expression. record maps a closing
        /// brace Id to the indent its opening brace set, so the two line up.
        /// </summary>
        private static void __code_tokens_layout(Graphics g)
        {
            // Punctuation that is drawn tighter to its neighbours.
            bool __char_offset(string buf)
            {
                return "().,[]<>;".Contains(buf);
            }
            elements.Clear();
            Dictionary<int, float> record = new Dictionary<int, float>();
            float root_cap = 0;
            float cap = 0;
            float offset_space = 0;
            float first_cap = root_cap;
            float y = 0;
            int first = 0;
            int ln = 0;
            for (int i = 0; i < src.Tokens.Count; i++)
            {
                Token t = src.Tokens[i];
                string tstr = t.Buffer;
                // Consecutive UNUSED tokens merge into one string drawn as one run; i is stepped
                // back so the loop's increment lands on the first token after the run.
                if (t.Type == TokenType.UNUSED)
                {
                    StringBuilder unused = new StringBuilder();
                    while (i < src.Tokens.Count && src.Tokens[i].Type == TokenType.UNUSED)
                    {
                        unused.Append(src.Tokens[i].Buffer);
                        i++;
                    }
                    tstr = unused.ToString();
                    i--;
                }
                else if (t.Type == TokenType.STRING_INSERT_BEGIN || t.Type == TokenType.STRING_INSERT_END)
                {
                    // String interpolation markers are not drawn.
                    continue;
                }
                else if (t.Type == TokenType.LINE)
                {
                    // A newline resets to the block indent and moves down one line_height; the
                    // source's own indentation is never used.
                    first_cap = root_cap;
                    y += line_height;
                    first = 0;
                    ln++;
                    continue;
                }
                else if (t.Type == TokenType.SPACE)
                {
                    // Leading spaces are dropped because the indent is recomputed; a space after
                    // text adds only half a measured space.
                    if (first > 0)
                    {
                        first_cap += space_size / 2;
                        first++;
                    }
                    continue;
                }
                else
                {
                    if (t.Type == TokenType.PRAGMA || t.Type == TokenType.ATTRIBUTE)
                    {
                        first_cap = root_cap;
                        first = 0;
                    }
                }
                // The brush is chosen by token type; types not listed keep the default brush.
                SolidBrush brush = CodeBrush.GetBrush("default");
                if (t.Type == TokenType.UNUSED)
                {
                    brush = CodeBrush.GetBrush("unused");
                }
                else if (t.Type == TokenType.PRAGMA)
                {
                    brush = CodeBrush.GetBrush("pragma");
                }
                else if (t.Type == TokenType.STRING || t.Type == TokenType.CHAR || t.Type == TokenType.LITERAL_STRING || t.Type == TokenType.ORIGINAL_STRING)
                {
                    brush = CodeBrush.GetBrush("string");
                }
                else if (t.Type == TokenType.COMMENT)
                {
                    brush = CodeBrush.GetBrush("comment");
                }
                else if (t.Type == TokenType.KEYWORD)
                {
                    brush = CodeBrush.GetBrush("keyword");
                }
                else if (t.Type == TokenType.OPERATOR)
                {
                    brush = CodeBrush.GetBrush("operator");
                }
                else if (t.Type == TokenType.VAR || t.Type == TokenType.PARAMETER)
                {
                    brush = CodeBrush.GetBrush("var");
                }
                else if (t.Type == TokenType.DATATYPE)
                {
                    brush = CodeBrush.GetBrush("datatype");
                }
                else if (t.Type == TokenType.DIGITAL)
                {
                    brush = CodeBrush.GetBrush("digital");
                }
                else if (t.Type == TokenType.ALPHA)
                {
                    brush = CodeBrush.GetBrush("alpha");
                    // An identifier followed by "(" counts as a function name when it comes after
                    // "." or after a whitespace token, as in "obj.Run(" or "void Run(".
                    if (t.Left.Buffer == "." && t.Right.Buffer == "(")
                    {
                        brush = CodeBrush.GetBrush("function");
                    }
                    else if (t.Last != null && t.Last.IsSpace() && t.Right.Buffer == "(")
                    {
                        brush = CodeBrush.GetBrush("function");
                    }
                    else if (X.IsReversed(t.Buffer, Language)) {
                        brush = CodeBrush.GetBrush("reversed");
                    }
                }
                // Tokens containing newlines, such as block comments or multi-line strings, get
                // one element per line. Each line after the first starts at the block indent, and
                // y advances between lines but not after the last. The token's Location and Size
                // end up describing its last line.
                if (tstr.Contains("\n"))
                {
                    string[] lines = tstr.Split('\n');
                    int index = 0;
                    foreach (string line in lines)
                    {
                        if (index == 1)
                        {
                            first_cap = root_cap;
                        }
                        if (t.Type == TokenType.UNUSED)
                        {
                            // UNUSED lines start at x = 0 plus cap and offset_space and keep their
                            // spacing untrimmed.
                            elements.Add(new StringElement(line, font, brush, 0 + cap + offset_space, y));
                            t.Location.X = 0;
                            t.Location.Y = y;
                            t.Size = g.MeasureString(line, font);
                        }
                        else if (t.Type == TokenType.ORIGINAL_STRING && index > 0 && index < lines.Length - 1)
                        {
                            // Inner lines of an ORIGINAL_STRING are trimmed and indented one tab
                            // past the indent; its first and last lines follow the plain rule
                            // below.
                            elements.Add(new StringElement(line.Trim(), font, brush, first_cap + tab_size + cap + offset_space, y));
                            t.Location.X = first_cap + tab_size;
                            t.Location.Y = y;
                            t.Size = g.MeasureString(line.Trim(), font);
                        }
                        else
                        {
                            elements.Add(new StringElement(line.Trim(), font, brush, first_cap + cap + offset_space, y));
                            t.Location.X = first_cap;
                            t.Location.Y = y;
                            t.Size = g.MeasureString(line.Trim(), font);
                        }
                        if (index < lines.Length - 1)
                        {
                            y += line_height;
                        }
                        index++;
                    }
                    // Three lines move y down two line_heights and add 3 to ln; first_cap
                    // continues after the trimmed last line.
                    ln += lines.Length;
                    SizeF temp = g.MeasureString(lines[lines.Length - 1].Trim(), font);
                    first_cap = root_cap + temp.Width;
                }
                else if (first > 0 && tstr.Length == 1 && __char_offset(tstr))
                {
                    // Inside a line, a single bracket, comma, dot, angle bracket or semicolon is
                    // pulled back by an eighth of its width and advances by three quarters of it.
                    // With width 8 it is drawn 1 to the left, and the next token starts 5 further
                    // on instead of 8 minus a third of a space.
                    SizeF size = g.MeasureString(tstr, font);
                    first_cap -= size.Width / 8;
                    elements.Add(new StringElement(tstr, font, brush, first_cap + cap + offset_space, y));
                    t.Location.X = first_cap;
                    t.Location.Y = y;
                    t.Size = size;
                    first_cap += size.Width - size.Width / 4;
                    first++;
                }
                else
                {
                    // The left token of an expression block restarts the line count, so the
                    // continuation indent applies only to the expression's later lines.
                    if(t.Root!=null && t.Root.Type == BlockType.EXPRESSION && t.Id == t.Root.Left && ln > 0)
                    {
                        ln = 0;
                    }
                    // At line start the indent comes from the token's block: TabSize tabs, plus
                    // one tab for tokens after the opening token of CASE, BRACKETS or
                    // negative-Template blocks, plus one for continued expression lines. With
                    // TabSize 2, tab_size 16 and a token inside a CASE, root_cap is 48.
                    if (first == 0)
                    {
                        if (t.Root != null)
                        {
                            root_cap = t.Root.TabSize() * tab_size;
                            if (t.Root.Type == BlockType.CASE || t.Root.Type == BlockType.BRACKETS || t.Root.Template < 0)
                            {
                                if (t.Id > t.Root.Left)
                                {
                                    root_cap += tab_size;
                                }
                            }
                            if(t.Root.Type == BlockType.EXPRESSION && ln > 0)
                            {
                                root_cap += tab_size;
                            }
                            first_cap = root_cap;
                        }
                        else
                        {
                            root_cap = 0;
                            first_cap = root_cap;
                        }
                    }
                    // A "{" that opens a BRACKETS block spanning at least one newline moves to its
                    // own line at the block indent, and that indent is recorded for its closing
                    // brace; braces enclosing a single line stay inline.
                    if (t.Buffer == "{")
                    {
                        if (t.Root != null && t.Root.Type == BlockType.BRACKETS && t.Root.Left == t.Id)
                        {
                            int lns = 0;
                            // Counts LINE tokens between the brace and its matching brace,
                            // Brother.
                            for (Token x = t.Next; x.Next != null && x.Id < t.Brother.Id; x = x.Next)
                            {
                                if (x.Type == TokenType.LINE)
                                {
                                    lns++;
                                }
                            }
                            if (lns > 0)
                            {
                                if (first > 0)
                                {
                                    y += line_height;
                                }
                                first = 0;
                                root_cap = t.Root.TabSize() * tab_size;
                                first_cap = root_cap;
                                record.Add(t.Brother.Id, root_cap);
                            }
                        }
                    }
                    else if (tstr == "}")
                    {
                        // A recorded closing brace restores the indent of its opening brace, and
                        // any extra tab started by an opening brace ends here.
                        float lastcap;
                        if (record.TryGetValue(t.Id, out lastcap))
                        {
                            root_cap = lastcap;
                            first_cap = lastcap;
                        }
                        if(offset_space > 0)
                        {
                            offset_space = 0;
                        }
                        // cap returns to zero when the closing brace's block sits directly inside
                        // a class.
                        if(t.Root!=null && t.Root.Parent!=null && t.Root.Parent.Type == BlockType.CLASS)
                        {
                            cap = 0;
                        }
                    }
                    SizeF size = g.MeasureString(tstr, font);
                    float x_pos = first_cap + offset_space + cap;
                    // A recorded closing brace takes the exact x of its opening brace, so the pair
                    // aligns vertically.
                    if (record.TryGetValue(t.Id, out _))
                    {
                        x_pos = t.Brother.Location.X;
                    }
                    float y_pos = y;
                    elements.Add(new StringElement(tstr, font, brush, x_pos, y_pos));
                    t.Location.X = x_pos;
                    t.Location.Y = y_pos;
                    t.Size = size;
                    // The next token starts after this one, a third of a space closer than its
                    // full measured width.
                    first_cap += size.Width - space_size / 3;
                    // An opening brace at line start whose block from Blocks_Start_At has a
                    // negative Id indents the following text by one tab until the next closing
                    // brace.
                    if (first == 0)
                    {
                        if (t.Root != null && tstr == "{")
                        {
                            if (src.Blocks_Start_At(t).Id < 0)
                            {
                                offset_space = tab_size;
                            }
                        }
                    }
                    first += tstr.Length;
                }
            }
            // height includes the last line.
            height = y;
            height += line_height;
        }

        /// <summary>
        /// Widens every block to the right edge of its widest token plus padding_left, walking from
        /// each token's block up through all its parents. A token at x 200 with width 50 makes its
        /// block and every ancestor at least 260 wide. Widths only grow here and set the size of
        /// the highlight box.
        /// </summary>
        private static void __block_max_width()
        {
            for (int i = 0; i < src.Tokens.Count; i++)
            {
                Token t = src.Tokens[i];
                if (t.Type != TokenType.UNDEFINED && t.Type != TokenType.UNUSED && t.Root != null)
                {
                    Block b = t.Root;
                    while (b != null)
                    {
                        if (b.Width < (t.Location.X + t.Size.Width + padding_left))
                        {
                            b.Width = t.Location.X + t.Size.Width + padding_left;
                        }
                        b = b.Parent;
                    }
                }
            }
        }

        /// <summary>
        /// Draws a dashed grey guide from under each multi-line "{" down to its matching closing
        /// brace, slightly right of the brace's left edge. Braces on the same line, within 1 pixel,
        /// get no guide.
        /// </summary>
        private static void __draw_brackets_link(Graphics g, PointF offset)
        {
            for (int i = src.Blocks.Count - 1; i >= 0; i--)
            {
                Block b = src.Blocks[i];
                Token st = src.Tokens[b.Left];
                Token end = src.Tokens[b.Right];
                if (b.Type != BlockType.BRACKETS)
                {
                    continue;
                }
                if (st.Buffer != "{") continue;
                if (st.Location.Y < (st.Brother.Location.Y - 1))
                {
                    g.DrawLine(link_pen, st.Location.X + space_size * 0.75f + offset.X, st.Location.Y + line_height + offset.Y - 3, st.Brother.Location.X + space_size * 0.75f + offset.X, st.Brother.Location.Y + offset.Y);
                }
            }
        }

        /// <summary>
        /// Pens and brushes kept across frames; __prepare_link_colors forces full alpha on the
        /// string brush and the link pen.
        /// </summary>
        private static Pen link_pen { get; set; } = new Pen(Color.Gray);
        private static Pen box_pen { get; set; } = new Pen(Color.FromArgb(155, 155, 155));
        private static SolidBrush box_brush { get; set; } = new SolidBrush(Color.FromArgb(16, 255, 255, 255));
        private static SolidBrush var_string_brush { get; set; } = new SolidBrush(Color.FromArgb(32, 32, 32));
        /// <summary>
        /// Block under the mouse, set afresh by __draw_highlight_block on each Paint and read by
        /// the variable panel, the chart and the mouse handlers.
        /// </summary>
        private static Block? high_light_block { get; set; } = null;
        /// <summary>
        /// Finds the block under the mouse, fills it, outlines it unless it is a function, and
        /// records it in high_light_block. Blocks are tested from last to first, and the first hit
        /// wins. A BRACKETS block whose parent is not BRACKETS stands for its parent, so hovering a
        /// function body selects the function. Returns whether any block was hit; with none,
        /// high_light_block stays null.
        /// </summary>
        private static bool __draw_highlight_block(Graphics g, SizeF size, PointF offset, PointF mouse)
        {
            high_light_block = null;
            for (int i = src.Blocks.Count - 1; i >= 0; i--)
            {
                Block b = src.Blocks[i];
                if (b.Type == BlockType.BRACKETS && b.Parent!=null && b.Parent.Type!=BlockType.BRACKETS)
                {
                    b = b.Parent;
                }
                Token t1 = src.Tokens[b.Left];
                Token t2 = src.Tokens[b.Right];
                RectangleF rect;
                // Function boxes reach the panel's right edge and so also cover the variable side
                // list; other boxes use the width from __block_max_width.
                if (b.Type == BlockType.FUNCTION)
                {
                    // Height runs from the first to the last token's line plus one line and
                    // padding, and is never less than one line.
                    rect = new RectangleF(
                        t1.Location.X + offset.X - padding_left,
                        t1.Location.Y + offset.Y - padding_top,
                        size.Width - (t1.Location.X + offset.X),
                        Math.Max(0, t2.Location.Y - t1.Location.Y) + line_height + padding_top
                        );
                } else
                {
                    rect = new RectangleF(
                        t1.Location.X + offset.X - padding_left,
                        t1.Location.Y + offset.Y - padding_top,
                        b.Width,
                        Math.Max(0, t2.Location.Y - t1.Location.Y) + line_height + padding_top
                        );
                }
                if (mouse.X >= rect.X && mouse.Y >= rect.Y && mouse.X <= rect.Right && mouse.Y <= rect.Bottom)
                {
                    g.FillRectangle(box_brush, rect);
                    if(b.Type != BlockType.FUNCTION)
                    {
                        // The outline switches between dotted and dashed with the parity of the
                        // mouse y, so it changes as the mouse moves.
                        box_pen.DashStyle = (int)(mouse.Y) % 2 == 0 ? DashStyle.Dot : DashStyle.Dash;
                        g.DrawRectangle(box_pen, rect.X, rect.Y, rect.Width, rect.Height);
                    }
                    high_light_block = b;
                    return true;
                }
            }
            return false;
        }

        private static void __left_padding_of_blocks() //compute the block left padding space.
        {
            for (int i = 0; i < src.Blocks.Count; i++)
            {
                Block b = src.Blocks[i];
                // With TabSize 3 and tab_size 16, Start is 48; a negative result is clamped to 0.
                b.Start = b.TabSize() * tab_size;
                if (b.Start < 0) b.Start = 0;
            }
        }
        /// <summary>
        /// Draws nine faint green vertical lines at each tenth of the panel width, at x = 100, 200,
        /// ... 900 on a 1000 wide panel.
        /// </summary>
        private static void __draw_grid_lines(Graphics g, SizeF size)
        {
            using Pen pen = new Pen(Color.FromArgb(32, 128, 255, 128), .5f);
            for(int i = 1; i < 10; i++)
            {
                float x = size.Width * i / 10;
                g.DrawLine(pen, x, 0, x, size.Height);
            }
        }
        /// <summary>
        /// Fills the side-list colour tables with random colours. Channels are drawn from 32 to
        /// 254, and a colour is retried (i--) until their mean lies between 128 and 220, so none is
        /// too dark or too pale. Each colour gives a half-transparent link pen, an opaque box
        /// outline and an opaque fill 32 darker per channel, floored at 32: (200, 150, 100) has
        /// mean 150 and fills with (168, 118, 68).
        /// </summary>
        private static void __prepare_link_colors() {
            int trans = 128;
            int back = 255;
            var_string_brush.Color = Color.FromArgb(back, var_string_brush.Color);
            link_pen.Color = Color.FromArgb(back, link_pen.Color);
            for (int i = 0; i < var_link_pen_count; i++)
            {
                int r = rnd.Next(32, 255);
                int g = rnd.Next(32, 255);
                int b = rnd.Next(32, 255);
                int grey = (r + g + b) / 3;
                if (grey < 128 || grey > 220)
                {
                    i--;
                    continue;
                }
                // The colours of the previous layout are released before they are replaced.
                var_link_pen[i]?.Dispose();
                var_box_pen[i]?.Dispose();
                var_box_brush[i]?.Dispose();
                var_link_pen[i] = new Pen(Color.FromArgb(trans, r, g, b));
                var_box_pen[i] = new Pen(Color.FromArgb(back, r, g, b));
                var_box_brush[i] = new SolidBrush(Color.FromArgb(back, Math.Max(32, r-32), Math.Max(32, g-32), Math.Max(32, b-32)));
            }
        }
        /// <summary>
        /// Draws a list of the hovered function's variables near the right edge and lines from each
        /// entry to every use of that name inside the function. Entries come first from the
        /// function block's Variables, then from its first child BRACKETS block. A placeholder
        /// token stores each entry's list index as Id, which selects its colour. While the mouse is
        /// over an entry, only that entry's lines are drawn.
        /// </summary>
        static void __draw_vars(Graphics g, SizeF size, PointF offset, PointF mouse)
        {
            if (high_light_block == null)
            {
                return;
            }
            Block b = high_light_block;
            if (b.Type != BlockType.FUNCTION)
            {
                return;
            }
            Token st = src.Tokens[b.Left];
            // The list sits one box width and three paddings in from the right edge; the first box
            // starts a quarter line below the function's first line.
            float x = size.Width - var_box_width -padding_left*3;
            float sy = st.Location.Y + offset.Y + line_height / 4;
            float y = sy;
            List<Token> vars = new List<Token>();
            List<RectangleF> vbox = new List<RectangleF>();
            // Draws one entry: a filled box, an outline, a second inset outline when the source
            // token is a PARAMETER, and the name shrunk to fit. A name 220 wide with font_size 12,
            // box width 120 and padding 10 is drawn at size 12 * 110 / 220 = 6.
            void __draw_var_item(int vn, Token vx)
            {
                RectangleF rs = vbox[vn];
                g.FillRectangle(var_box_brush[vn], rs);
                g.DrawRectangle(var_box_pen[vn], rs.X, rs.Y, rs.Width, rs.Height);
                if (vx.Type == TokenType.PARAMETER)
                {
                    g.DrawRectangle(var_box_pen[vn], rs.Left + 2, rs.Top + 2, rs.Width - 4, rs.Height - 4);
                }
                SizeF temp = g.MeasureString(vx.Buffer, font);
                if (temp.Width < var_box_width - padding_left)
                {
                    g.DrawString(vx.Buffer, font, var_string_brush, rs.Left + padding_left / 4, rs.Top + (line_height * 0.8f - temp.Height) / 2);
                }
                else
                {
                    using Font ft = new Font(font.FontFamily, font_size * (var_box_width - padding_left) / temp.Width);
                    temp = g.MeasureString(vx.Buffer, ft);
                    g.DrawString(vx.Buffer, ft, var_string_brush, rs.Left + padding_left / 4, rs.Top + (line_height * 0.8f - temp.Height) / 2);
                }
            }
            foreach (Token t in b.Variables)
            {
                RectangleF rs = new RectangleF(x, y, var_box_width, line_height * 0.8f);
                vbox.Add(rs);
                // Function-level entries are typed PARAMETER with Level 0, which selects the
                // right-hand line route below.
                Token tt = new Token();
                tt.Id = vars.Count;
                tt.Level = 0;
                tt.Type = TokenType.PARAMETER;
                tt.Buffer = t.Buffer;
                tt.Location.X = x;
                tt.Location.Y = y + line_height / 2;
                vars.Add(tt);
                y += line_height;
            }
            if (b.Type == BlockType.FUNCTION && b.Childrens.Count > 0 && b.Childrens[0].Type == BlockType.BRACKETS)
            {            
                foreach (Token t in b.Childrens[0].Variables)
                {
                    RectangleF rs = new RectangleF(x, y, var_box_width, line_height * 0.8f);
                    vbox.Add(rs);
                    // Body entries are typed VAR and route their lines out of the box's left side.
                    Token tt = new Token();
                    tt.Id = vars.Count;
                    tt.Level = 0;
                    tt.Type = TokenType.VAR;
                    tt.Buffer = t.Buffer;
                    tt.Location.X = x;
                    tt.Location.Y = y + line_height / 2;
                    vars.Add(tt);
                    y += line_height;
                }
            }
            // Staggers the boxes leftwards, growing upwards: the last box stays put, and each box
            // above moves further by base_speed times a growing factor, giving shifts 0, 20, 44,
            // 72.8 with the defaults.
            float offset_x = 0f;
            float speed = 1f;
            float coe = 1.2f;
            float base_speed = 20f;
            // When the growth would pass a third of the panel width, coe is re-derived so that 20
            // times coe^n equals that third, and base_speed drops to 3; for width 900 and 30
            // entries, coe becomes 15^(1/30), about 1.094.
            if (base_speed * Math.Pow(coe, vars.Count) > size.Width / 3)
            {
                coe = (float)Math.Pow(size.Width / 3d / base_speed, 1d / vars.Count);
                base_speed = 3f;
            }
            for (int i = vars.Count - 1; i >= 0; i--)
            {
                vars[i].Location.X -= offset_x;
                RectangleF rs = vbox[i];
                rs.X -= offset_x;
                vbox[i] = rs;
                offset_x += base_speed * speed;
                speed *= coe; //1.2; just good for the demo
            }
            // Index of the first box under the mouse, or -1.
            int hovered = -1;
            for (int i = 0; i < vbox.Count && hovered < 0; i++)
            {
                if (mouse.X >= vbox[i].Left && mouse.Y >= vbox[i].Top && mouse.X <= vbox[i].Right && mouse.Y <= vbox[i].Bottom)
                {
                    hovered = i;
                }
            }
            y = sy;
            // Boxes are drawn in the order they were added, so k matches each vbox entry and
            // colour.
            int k = 0;
            foreach (Token t in b.Variables)
            {
                __draw_var_item(k, t);
                k++;
            }
            if (b.Type == BlockType.FUNCTION && b.Childrens.Count > 0 && b.Childrens[0].Type == BlockType.BRACKETS)
            {
                foreach (Token t in b.Childrens[0].Variables)
                {
                    __draw_var_item(k, t);
                    k++;
                }
            }
            float split = 20;
            float scale = 0.25f; //上面1/4的线高留给点位。隔开光线垂直方向避免糊屏，看上去阅读不顺畅。
            float local = 3;
            float lc = line_height * scale;
            float rc = lc;
            int lnc = 0;
            // Walks every token of the function and matches it by text against the list; the first
            // entry with that text wins, so a name listed twice always uses the first entry.
            for (int i = b.Left; i <= b.Right; i++)
            {
                Token t = src.Tokens[i];
                if (t.Type == TokenType.UNUSED)
                {
                    continue;
                }
                if(t.Type == TokenType.COMMENT)
                {
                    continue;
                }
                // A new line restarts the run height for the first link drawn on it.
                if(t.Type == TokenType.LINE)
                {
                    lnc = 0;
                }
                Token tx = vars.Find((Token v) => { return v.Buffer == t.Buffer; });
                if (tx==null || tx.Id < 0)
                {
                    continue;
                }
                if(t.Left.Buffer == ".")
                {
                    continue;
                }
                if (hovered >= 0 && tx.Id != hovered)
                {
                    continue;
                }
                SizeF dw = g.MeasureString(tx.Buffer, font);
                List<PointF> ps = new List<PointF>();
                PointF p0 = new PointF(tx.Location.X, tx.Location.Y);
                // Each line goes from the entry's box to the top centre of the use.
                PointF p2 = new PointF(t.Location.X + offset.X + dw.Width / 2, t.Location.Y + offset.Y);
                if (lnc == 0)
                {
                    rc = lc;
                }
                // Level-0 PARAMETER entries leave from the box's right edge, step right by split,
                // run vertically to just above the use's line, then go across and down to the
                // token.
                if (tx.Type == TokenType.PARAMETER)
                {
                    if (tx.Level == 0)
                    {
                        p0.X += var_box_width;
                        ps.Add(p0);
                        PointF p1 = new PointF(p0.X + split, p0.Y);
                        PointF p2t = new PointF(p0.X + split, p2.Y - rc);
                        PointF p3 = new PointF(p2.X, p2.Y - rc);
                        ps.Add(p1);
                        ps.Add(p2t);
                        ps.Add(p3);
                    }
                    else
                    {
                        if(p0.Y <= p2.Y - rc)
                        {
                            PointF p1 = new PointF(p0.X - 2 * split, p0.Y);
                            PointF p2t = new PointF(p0.X - 2 * split, p2.Y - rc);
                            PointF p3 = new PointF(p2.X, p2.Y - rc);
                            ps.Add(p0);
                            ps.Add(p1);
                            ps.Add(p2t);
                            ps.Add(p3);
                        }
                        else
                        {
                            PointF p1 = new PointF(p0.X - 2 * split, p0.Y);
                            PointF p2t = new PointF(p0.X - 2 * split - (p0.Y - (p2.Y - rc)), p2.Y - rc);
                            PointF p3 = new PointF(p2.X, p2.Y - rc);
                            ps.Add(p0);
                            ps.Add(p1);
                            ps.Add(p2t);
                            ps.Add(p3);
                        }
                    }
                }
                else
                {
                    // VAR entries leave from the left edge, step 2 * split left, run vertically,
                    // then go across. When the target row is above the box, the vertical leg
                    // slants left by the height gap: a box at y 300 and a target at 200 end the
                    // leg 40 + 100 left of the box.
                    if (p0.Y <= p2.Y - rc)
                    {
                        PointF p1 = new PointF(p0.X - 2 * split, p0.Y);
                        PointF p2t = new PointF(p0.X - 2 * split, p2.Y - rc);
                        PointF p3 = new PointF(p2.X, p2.Y - rc);
                        ps.Add(p0);
                        ps.Add(p1);
                        ps.Add(p2t);
                        ps.Add(p3);
                    }
                    else
                    {
                        PointF p1 = new PointF(p0.X - 2 * split, p0.Y);
                        PointF p2t = new PointF(p0.X - 2 * split - (p0.Y - (p2.Y - rc)), p2.Y - rc);
                        PointF p3 = new PointF(p2.X, p2.Y - rc);
                        ps.Add(p0);
                        ps.Add(p1);
                        ps.Add(p2t);
                        ps.Add(p3);
                    }
                }
                ps.Add(p2);
                g.DrawLines(var_link_pen[tx.Id], ps.ToArray());
                // Each further link on the same line runs local = 3 pixels closer to the token and
                // cycles back to lc when it would reach it. With line_height 27, lc is 6.75, so
                // runs sit 6.75, 3.75 and 0.75 above the token, then repeat.
                rc -= local;
                if (rc <= 0)
                {
                    rc = lc;
                }
                lnc++;
            }
        }

        /// <summary>
        /// Shared random source for the link colours.
        /// </summary>
        private static Random rnd { get; set; } = new Random();

        /// <summary>
        /// Language of the loaded file; it keeps its previous value when the extension is not
        /// recognised.
        /// </summary>
        private static LANGUAGE_NAME Language { get; set; } = LANGUAGE_NAME.CSHARP;
        /// <summary>
        /// Loads a new file: it picks the language from the extension, parses the content, and
        /// resets scroll, hover, layout and cached charts so the next Paint lays everything out
        /// again. FontSize(0) rebuilds the font and spacing metrics without changing the size.
        /// </summary>
        public static void Init(string filename, string content)
        {
            FileInfo fi = new FileInfo(filename);
            __prepare_link_colors();
            FontSize(0);
            link_pen.DashStyle = DashStyle.Dash;
            box_pen.DashStyle = DashStyle.Dash;
            // Extensions are compared case-sensitively, so ".CS" is not matched.
            if (fi.Extension == ".c" || fi.Extension == ".h") //c source file.
            {
                Language = LANGUAGE_NAME.C;
            }
            else if (fi.Extension == ".cpp" || fi.Extension == ".hpp") //c++ source file
            {
                Language = LANGUAGE_NAME.CPP;
            }
            else if (fi.Extension == ".cs") //c# source file
            {
                Language = LANGUAGE_NAME.CSHARP;
            }
            else if (fi.Extension == ".java") //java source file 
            {
                Language = LANGUAGE_NAME.JAVA;
            }
            else if (fi.Extension == ".js") //JavaScript source file.
            {
                Language = LANGUAGE_NAME.JAVA_SCRIPT;
            }
            else if (fi.Extension == ".ts") //TypeScript source file.
            {
                Language = LANGUAGE_NAME.TYPE_SCRIPT;
            }
            else if (fi.Extension == ".cj") //仓颉编程语言
            {
                Language = LANGUAGE_NAME.CANGJIE;
            }
            else if (fi.Extension == ".go") //go language 
            {
                Language = LANGUAGE_NAME.GO;
            }
            else if (fi.Extension == ".py") // Python source file.
            {
                Language = LANGUAGE_NAME.PYTHON;
            }
            src = new Sourcecode();
            src.Prepare(Language, content);
            // Cangjie content is prepared as CANGJIE but parsed as TYPE_SCRIPT, and Language stays
            // TYPE_SCRIPT for later colouring.
            if (Language == LANGUAGE_NAME.CANGJIE)
            {
                Language = LANGUAGE_NAME.TYPE_SCRIPT;
            }
            src.Parsing(Language);
            // Message shown in place of charts over 32 nodes.
            demo_warning = "体验版本受限，未绘制流程图！";
            delta = 0;
            cal = false;
            high_light_block = null;
            elements.Clear();
            // Charts are keyed by block Id, so none may carry over to a new source.
            block_graph.Clear();
        }

        private static string demo_warning { get; set; } = "";

        /// <summary>
        /// Scales the font by a relative factor: 0.1 turns 12 into 13.2, -0.1 turns it into 10.8,
        /// and 0 only rebuilds. One space is the width of four spaces and a slash minus a lone
        /// slash, divided by 4; the slash keeps the spaces inside the measured text. A tab is four
        /// spaces, and a line is the text height times line_space_scale. Clears the layout so the
        /// next Paint recomputes it.
        /// </summary>
        public static void FontSize(float delta)
        {
            font_size += font_size * delta;
            font?.Dispose();
            font = new Font("Consolas", font_size);
            using (Bitmap bmp = new Bitmap(100, 20))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    SizeF spaces_slash = g.MeasureString("    /", font);
                    SizeF slash = g.MeasureString("/", font);
                    space_size = (spaces_slash.Width - slash.Width) / 4;
                    tab_size = space_size * 4;
                    line_height = spaces_slash.Height * line_space_scale;
                    high_light_block = null;
                    elements.Clear();
                    cal = false;
                }
            }
        }
        /// <summary>
        /// Moves the view by dy and clamps it. With height 2000 and my 800, delta stays between
        /// -1200 and 0, so scrolling stops when the end of the text reaches my.
        /// </summary>
        public static void Scroll(float dy, float my)
        {
            delta += dy;
            if (delta < my - height)
            {
                delta = my - height;
            }
            if (delta > 0)
            {
                delta = 0;
            }
        }
    }
}
