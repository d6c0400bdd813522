/*
 * Lists the source file types the tool opens as label:patterns entries and turns them into a
 * dialog filter or an extension test.
 */
using System.Text;

namespace CODINGRAPH
{
    public static class SupportExtentions
    {
        private static string[] items =
        {
            "All files:*.*",
            "C:*.c,*.h",
            "C++:*.cpp,*.hpp",
            "C#:*.cs",
            "Java:*.java",
            "Java-Script:*.js",
            "Type-Script:*.ts",
            "仓颉（Cangjie）:*.cj",
            "GO（Golang）:*.go",
            "Python:*.py"
        };

        /// <summary>
        /// Each entry becomes "label (patterns)|patterns|", for example "C (*.c,*.h)|*.c;*.h|", and
        /// the final bar is cut off.
        /// </summary>
        public static string AsFilter()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var s in items)
            {
                var sp = s.Split(':');
                sb.Append(sp[0] + " ("+sp[1]+ ")"+ "|"+sp[1].Replace(',', ';')+"|");
            }
            return sb.ToString().Substring(0, sb.Length - 1);
        }

        /// <summary>
        /// Lower-cases ext, prefixes "*" and looks for it among the patterns of each list. So ".CS"
        /// matches "*.cs", while ".c" does not match "*.cs" and an empty extension matches nothing.
        /// </summary>
        public static bool Valid(string ext)
        {
            foreach (var s in items)
            {
                var sp = s.Split(':');
                if (sp[1].Split(',').Contains("*"+ext.ToLower()))
                    return true;
            }
            return false;
        }
    }
}
