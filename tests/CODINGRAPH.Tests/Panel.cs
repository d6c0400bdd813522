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
        /// Paints the panel once on a 1000 by 700 bitmap with the mouse at (x, y).
        /// </summary>
        public static void Paint(float x, float y)
        {
            using (Bitmap bmp = new Bitmap(1000, 700))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                CodePanel.Paint(g, new SizeF(1000, 700), new PointF(x, y), false);
            }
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
