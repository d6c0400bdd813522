/*
 * The main window that hosts CodePanel. It opens a file from the command line or Ctrl+O, paints
 * the panel on a dark background, hands mouse moves, drags, wheel turns and clicks on to the
 * panel, and repaints on a timer so a chart built during one paint shows on the next and the
 * animated walk steps on.
 */
namespace CODINGRAPH
{
    public class MainForm : Form
    {
        private PointF mouse = new PointF(0, 0);
        private bool movie = false;
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        public MainForm(string[] args)
        {
            Text = "CODINGRAPH";
            ClientSize = new Size(1280, 800);
            BackColor = Color.FromArgb(30, 30, 30);
            DoubleBuffered = true;
            ResizeRedraw = true;
            KeyPreview = true;
            timer.Interval = 200;
            timer.Tick += (sender, e) => Invalidate();
            timer.Start();
            if (args.Length > 0)
            {
                Open(args[0]);
            }
        }

        /// <summary>
        /// Reads the file in the encoding FileHelper detects and hands it to CodePanel.Init. A
        /// missing path or an extension SupportExtentions refuses is told to the user and changes
        /// nothing; so is a parse error. Returns whether the file was loaded.
        /// </summary>
        public bool Open(string path)
        {
            FileInfo fi = new FileInfo(path);
            if (!fi.Exists)
            {
                Warn("File not found: " + path);
                return false;
            }
            if (!SupportExtentions.Valid(fi.Extension))
            {
                Warn("Unsupported file type: " + fi.Name);
                return false;
            }
            try
            {
                string content = File.ReadAllText(fi.FullName, FileHelper.GetFileEncoding(fi));
                CodePanel.Init(fi.FullName, content);
            }
            catch (Exception e)
            {
                Warn(e.Message);
                return false;
            }
            Text = "CODINGRAPH - " + fi.Name;
            movie = false;
            Invalidate();
            return true;
        }

        protected virtual void Warn(string message)
        {
            MessageBox.Show(this, message, "CODINGRAPH");
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            CodePanel.Paint(e.Graphics, ClientSize, mouse, movie);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Control && e.KeyCode == Keys.O)
            {
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    dialog.Filter = SupportExtentions.AsFilter();
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        Open(dialog.FileName);
                    }
                }
            }
        }

        /// <summary>
        /// With the left button held over a hovered function, the move pans its chart.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == MouseButtons.Left && CodePanel.Graph_Active())
            {
                CodePanel.Graph_MouseMove(e.X - mouse.X, e.Y - mouse.Y);
            }
            mouse = e.Location;
            Invalidate();
        }

        /// <summary>
        /// Ctrl with the wheel sizes the font; otherwise the wheel zooms the hovered function's
        /// chart, or scrolls the code where there is no chart.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            float step = e.Delta > 0 ? 0.1f : -0.1f;
            if ((ModifierKeys & Keys.Control) != 0)
            {
                CodePanel.FontSize(step);
            }
            else if (!CodePanel.Graph_MouseWheel(step))
            {
                CodePanel.Scroll(e.Delta, ClientSize.Height);
            }
            Invalidate();
        }

        /// <summary>
        /// A left click on a chart node starts the animated walk from it; anywhere else it stops.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            mouse = e.Location;
            if (e.Button == MouseButtons.Left)
            {
                movie = CodePanel.Graph_MouseInNode(mouse);
                Invalidate();
            }
        }
    }
}
