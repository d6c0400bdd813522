/*
 * Test helper: CodePanel keeps one file in static state, so the tests run one at a time, and the
 * parsed source it holds is read through reflection.
 */
using System.Reflection;
using Legal.Compiler;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CODINGRAPH.Tests
{
    internal static class Panel
    {
        public static Sourcecode? Source()
        {
            return (Sourcecode?)typeof(CodePanel).GetProperty("src", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null);
        }

        /// <summary>
        /// Paints the panel once on a 1000 by 700 bitmap with the mouse at (x, y), and returns it.
        /// </summary>
        public static Bitmap Paint(float x, float y, bool movie = false)
        {
            Bitmap bmp = new Bitmap(1000, 700);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                CodePanel.Paint(g, new SizeF(1000, 700), new PointF(x, y), movie);
            }
            return bmp;
        }

        /// <summary>
        /// The first point, row by row in steps of 5, that the hovered function's chart finds in
        /// one of its nodes.
        /// </summary>
        public static PointF Node()
        {
            for (int y = 0; y < 700; y += 5)
            {
                for (int x = 0; x < 1000; x += 5)
                {
                    if (CodePanel.Graph_MouseInNode(new PointF(x, y)))
                    {
                        return new PointF(x, y);
                    }
                }
            }
            throw new InvalidOperationException("no chart node is drawn");
        }

        public static Sourcecode Parse(string code, LANGUAGE_NAME language)
        {
            Sourcecode src = new Sourcecode();
            src.Prepare(language, code);
            src.Parsing(language);
            return src;
        }
    }
}
