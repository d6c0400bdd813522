/*
 * Models a nested code block as a tree node. Each Block covers an inclusive range of token indices
 * from Left to Right, links to its Parent, and holds child blocks, sibling blocks and variable
 * tokens. Level and TabSize walk the Parent chain to measure nesting, and Son picks a leading
 * brackets child. The two ToHtml methods dump the tree, either as a plain property listing or as
 * nested bordered divs over the token list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Legal.Compiler
{
    public class Block
    {
        public BlockType Type { get; set; }

        public int Id { get; set; } = -1;
        public Block? Parent { get; set; }
        /// <summary>
        /// Left and Right index into the token list given to ToHtml(tokens), and both ends are
        /// rendered. The value -1 marks an unset bound.
        /// </summary>
        public int Left { get; set; } = -1;
        public int Right { get; set; } = -1;
        public int Begin { get; set; } = -1;
        public int Template { get; set; } = -1;
        public string Name { get; set; } = string.Empty;
        public string Statement { get; set; } = string.Empty;
        public float Start { get; set; } = 0;
        public float Width { get; set; } = 0;

        public List<Block> Childrens { get; set; } = new List<Block>();
        public List<Block> Brothers { get; set; } = new List<Block>();
        public List<Token> Variables { get; set; } = new List<Token>();

        public Block() { }

        public Block(BlockType type, string name, int left, int right = -1)
        {
            Type = type;
            Name = name;
            Left = left;
            Right = right;
        }

        /// <summary>
        /// Counts ancestors by walking Parent. A block with no parent is level 0, and its direct
        /// child is level 1.
        /// </summary>
        public int Level
        {
            get
            {
                int n = 0;
                for (Block? block = this; block.Parent != null; block = block.Parent)
                    n++;
                return n;
            }
        }

        public bool IsClass()
        {
            if (Type == BlockType.CLASS || Type == BlockType.RECORD || Type == BlockType.INTERFACE || Type == BlockType.STRUCT)
                return true;
            return false;
        }

        /// <summary>
        /// Returns the first child when it is a BRACKETS block, otherwise the block itself, so
        /// callers always get a block to descend into.
        /// </summary>
        public Block Son
        {
            get
            {
                if (Childrens.Count > 0 && Childrens[0].Type == BlockType.BRACKETS)
                    return Childrens[0];
                return this;
            }
        }

        /// <summary>
        /// Finds the direct child whose range starts at token index id. Only the first match in
        /// list order is returned.
        /// </summary>
        private bool InChildren(int id, out Block? son)
        {
            son = null;
            foreach (Block b in Childrens)
            {

                if (b.Left == id)
                {
                    son = b;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Recursively lists this block and every descendant, each nested block followed by a
        /// break.
        /// </summary>
        public string ToHtml()
        {
            var html = new StringBuilder();
            html.AppendLine($"Type={Type}<br>");
            html.AppendLine($"Name={Name}<br>");
            html.AppendLine($"Outter={Left}..{Right}<br>");
            if (Parent != null) html.AppendLine($"Parent={Parent.Name}<br>");
            else html.AppendLine($"Parent=null<br>");
            html.AppendLine($"<b>Childrens</b><br>");
            foreach (Block l in Childrens)
                html.AppendLine(l.ToHtml() + "<br>");
            html.AppendLine($"<b>Variables</b><br>");
            foreach (Token x in Variables)
                html.AppendLine(x.Buffer + "<br>");
            html.AppendLine($"<b>Attributes</b><br>");

            return html.ToString();
        }

        /// <summary>
        /// Renders tokens Left through Right. Where a child block starts, the child's own div is
        /// emitted and n jumps to the child's Right, so the loop's increment resumes just after the
        /// child.
        /// </summary>
        public string ToHtml(List<Token> tokens)
        {
            StringBuilder html = new();
            html.AppendLine("<div style='padding:5px;padding-left:25px;border:solid 1px #AAAAEE;'>");
            html.Append("<font style='color:#AAAAAA;'>");
            html.Append(Id.ToString() + ":");
            html.Append(Type.ToString() + "(");
            html.Append(Name + "):");
            html.Append(Left.ToString() + "," + Right.ToString() + "<br>");
            html.AppendLine("</font>");

            for (int n = Left; n <= Right; n++)
            {
                // The n > Left check keeps the first token in this block's own output, so a child
                // starting at the same index is not nested again.
                if (n > Left && InChildren(n, out Block? son) && son != null)
                {
                    html.Append(son.ToHtml(tokens));
                    n = son.Right;
                    continue;
                }
                html.Append(tokens[n].ToBlockHtml());
            }

            html.AppendLine("</div>");
            return html.ToString();
        }

        public int TabSize()
        {
            // Pushing from this block up to the root and then calling ToList gives the chain root
            // first, because a Stack enumerates from its top.
            Stack<Block> stack = new Stack<Block>();
            for (Block? s = this; s != null; s = s.Parent)
                stack.Push(s);
            int t = 0;
            List<Block> bs = stack.ToList();
            for (int i = 0; i < bs.Count; ++i)
            {
                // A BRACKETS block only adds a level when its parent is CASE or another BRACKETS
                // block. Every other block type adds one.
                if (bs[i].Type != BlockType.BRACKETS)
                    ++t;
                else if (bs[i].Type == BlockType.BRACKETS && bs[i].Parent != null && bs[i].Parent?.Type == BlockType.CASE)
                    ++t;
                else if (bs[i].Parent != null && bs[i].Parent?.Type == BlockType.BRACKETS)
                    ++t;
            }
            // A NAMESPACE root whose next block is not BRACKETS adds no indentation level.
            if (bs.Count > 1 && bs[0].Type == BlockType.NAMESPACE && bs[1].Type != BlockType.BRACKETS)
                --t;
            // Example: namespace, brackets, class, brackets, method counts the namespace, class
            // and method, so t = 3, and subtracting one gives 2. Zero or negative counts are
            // returned unchanged.
            if (t <= 0) return t;
            return t - 1;
        }
    }
}
