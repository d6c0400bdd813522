/*
 * The main window's open path: a file named on the command line is loaded and painted, and an
 * unsupported extension or a missing path is refused with a message and nothing loaded. Its wheel
 * scrolls the code and, with Ctrl, sizes its font.
 */
namespace CODINGRAPH.Tests
{
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// Overrides Warn to record each message instead of showing it, so a test can count
        /// refusals without a dialog appearing.
        /// </summary>
        private class QuietForm : MainForm
        {
            public List<string> Told = new List<string>();

            public QuietForm(string[] args) : base(args) { }

            protected override void Warn(string message)
            {
                Told.Add(message);
            }
        }

        private readonly string dir = Path.Combine(Path.GetTempPath(), "codingraph-" + Guid.NewGuid().ToString("N"));

        public MainFormTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void File_given_as_argument_is_loaded_and_painted()
        {
            // The .go file, passed as the only argument, is opened during construction. The test
            // expects no warnings and the file name in the window title.
            string path = Path.Combine(dir, "start.go");
            File.WriteAllText(path, "func main() {\n\tx := 1\n}\n");
            using (QuietForm form = new QuietForm(new[] { path }))
            using (Bitmap bmp = new Bitmap(form.Width, form.Height))
            {
                Assert.Empty(form.Told);
                Assert.Contains("start.go", form.Text);
                // After the form paints itself, the token x on the function's second line has a
                // positive layout Y.
                form.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
                Assert.True(Panel.Source()!.Tokens.First(t => t.Buffer == "x").Location.Y > 0);
            }
        }

        [Fact]
        public void Wheel_scrolls_the_code_and_ctrl_wheel_sizes_its_font()
        {
            // One short function followed by forty single-line fields makes the text long enough
            // to scroll. The hover point (985, 15) is on the function until Scroll moves the code,
            // after which the same point no longer activates a chart.
            CodePanel.Init("long.cs", "int F()\n{\n    return 1;\n}\n" + string.Concat(Enumerable.Range(0, 40).Select(i => "int x" + i + ";\n")));
            Panel.Paint(985, 15);
            Assert.True(CodePanel.Graph_Active());
            CodePanel.Scroll(-240, 700);
            Panel.Paint(985, 15);
            Assert.False(CodePanel.Graph_Active());

            Legal.Compiler.Token last = Panel.Source()!.Tokens.First(t => t.Buffer == "x39");
            float y = last.Location.Y;
            // Y is read from the paint after the 0.1 step, so it reflects the larger font. If a
            // step scales the size by one plus its amount, the second call returns it to the
            // start, since 1.1 × (1 − 0.1/1.1) = 1, leaving the shared static panel as the other
            // tests expect. No paint comes between that call and the check.
            CodePanel.FontSize(0.1f);
            Panel.Paint(985, 15);
            CodePanel.FontSize(-0.1f / 1.1f);
            Assert.True(last.Location.Y > y);
        }

        [Fact]
        public void Unsupported_or_missing_files_are_refused()
        {
            // The .txt file named at startup is refused with one warning. A missing .cs path then
            // makes Open return false with a second warning. The title never shows the refused
            // file.
            string text = Path.Combine(dir, "notes.txt");
            File.WriteAllText(text, "hello");
            CodePanel.Init("kept.cs", "int k;");
            object? kept = Panel.Source();

            using (QuietForm form = new QuietForm(new[] { text }))
            {
                Assert.Single(form.Told);
                Assert.False(form.Open(Path.Combine(dir, "missing.cs")));
                Assert.Equal(2, form.Told.Count);
                Assert.DoesNotContain("notes", form.Text);
            }
            // CodePanel is static, so "kept" still being the source shows that neither refusal
            // replaced what was loaded before.
            Assert.Same(kept, Panel.Source());
        }
    }
}
