/*
 * Starts the program: runs the main window, which opens the file named by the first
 * command-line argument, if any.
 */
namespace CODINGRAPH
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm(args));
        }
    }
}
