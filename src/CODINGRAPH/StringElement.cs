/*
 * One positioned run of laid-out source text: its string, font and brush at a place in panel
 * coordinates. CodePanel builds these during layout and paints them every frame at the current
 * scroll offset.
 */
namespace CODINGRAPH
{
    public class StringElement
    {
        public string Text { get; set; }
        public Font Font { get; set; }
        public SolidBrush Brush { get; set; }
        public float X { get; set; }
        public float Y { get; set; }

        public StringElement(string text, Font font, SolidBrush brush, float x, float y)
        {
            Text = text;
            Font = font;
            Brush = brush;
            X = x;
            Y = y;
        }

        /// <summary>
        /// Draws the text at (X + offset.X, Y + offset.Y) in the brush's colour with alpha as its
        /// opacity. The mouse position is passed on by CodePanel but changes nothing here.
        /// </summary>
        public void Paint(Graphics g, PointF offset, PointF mouse, int alpha)
        {
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(alpha, Brush.Color)))
            {
                g.DrawString(Text, Font, brush, X + offset.X, Y + offset.Y);
            }
        }
    }
}
