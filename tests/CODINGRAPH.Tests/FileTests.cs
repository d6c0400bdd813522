/*
 * Reading text files: encoding detection, binary files, line endings, free file names, sizes, and
 * the list of source file types the open dialog offers.
 */
using System.Text;

namespace CODINGRAPH.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own empty temporary folder.
    /// The constructor creates the folder, and Dispose deletes it with everything in it, so files
    /// from one test never meet another's.
    /// </summary>
    public class FileTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "codingraph-" + Guid.NewGuid().ToString("N"));

        public FileTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Writes the bytes exactly as given, with no encoding step, so a test controls byte order
        /// marks, NUL bytes and line endings. Returns the full path.
        /// </summary>
        private string Write(string name, byte[] bytes)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public void Encoding_is_detected_from_the_bytes()
        {
            // "plain" has no byte order mark but holds a non-ASCII character, so its "UTF-8" name
            // must come from the bytes themselves. "bom" starts with the UTF-8 preamble, and
            // "wide" and "wider" start with the UTF-16 little-endian preamble that
            // Encoding.Unicode writes.
            string plain = Write("plain.cs", Encoding.UTF8.GetBytes("int 数 = 1;"));
            string bom = Write("bom.cs", Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes("int x = 2;")).ToArray());
            string wide = Write("wide.cs", Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes("A = 3;")).ToArray());
            string wider = Write("wider.cs", Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes("x = 4;")).ToArray());

            Assert.Equal("UTF-8", FileHelper.GetFileEncodingName(new FileInfo(plain)));
            Assert.Equal("int 数 = 1;", File.ReadAllText(plain, FileHelper.GetFileEncoding(new FileInfo(plain))));
            Assert.Equal("UTF-8 + BOM", FileHelper.GetFileEncodingName(new FileInfo(bom)));
            // Load is expected to strip the preamble, so the text comes back with no leading mark
            // character.
            Assert.Equal("int x = 2;", EncodingFileHelper.Load(bom));
            Assert.Equal("Unicode", FileHelper.GetFileEncodingName(new FileInfo(wide)));
            Assert.Equal(Encoding.Unicode, FileHelper.GetFileEncoding(new FileInfo(wide)));
            Assert.Equal("A = 3;", EncodingFileHelper.Load(wide));
            Assert.Equal("Unicode", FileHelper.GetFileEncodingName(new FileInfo(wider)));
            Assert.Equal(Encoding.Unicode, FileHelper.GetFileEncoding(new FileInfo(wider)));
            Assert.Equal("int 数 = 1;", EncodingFileHelper.Load(plain));
            // A zero-byte file loads as the empty string rather than failing.
            Assert.Equal("", EncodingFileHelper.Load(Write("empty.cs", new byte[0])));
        }

        [Fact]
        public void Binary_files_are_told_by_a_nul_byte_or_their_extension()
        {
            string nul = Write("nul.cs", new byte[] { 0x41, 0x00, 0x42, 0x43, 0x44 });
            string text = Write("text.cs", Encoding.ASCII.GetBytes("x = 1;"));

            Assert.False(FileHelper.IsTextFile(nul));
            Assert.True(FileHelper.IsTextFile(text));
            Assert.Equal("Binary", FileHelper.GetFileEncodingName(new FileInfo(nul)));
            // This file holds only ASCII text, so "Binary" can come only from its extension. The
            // upper-case ".DLL" still matches.
            Assert.Equal("Binary", FileHelper.GetFileEncodingName(new FileInfo(Write("lib.DLL", Encoding.ASCII.GetBytes("not read")))));
        }

        [Fact]
        public void Unix_line_feeds_and_lone_carriage_returns_are_found_and_converted()
        {
            // "lines.cs" has lone CRs and one CRLF but no LF, yet it is reported as "UNIX".
            // UNIX_TO_PC turns each lone CR or LF into CRLF and leaves an existing CRLF as it is,
            // so "a\rb\r\nc\r" becomes "a\r\nb\r\nc\r\n", which then reads as "PC".
            string path = Write("lines.cs", Encoding.ASCII.GetBytes("a\rb\r\nc\r"));
            string unix = Write("unix.cs", Encoding.ASCII.GetBytes("\na\nb\r\n"));

            Assert.Equal("UNIX", EncodingFileHelper.PC_UNIX_CRLF(path));
            EncodingFileHelper.UNIX_TO_PC(path);
            Assert.Equal("a\r\nb\r\nc\r\n", File.ReadAllText(path));
            Assert.Equal("PC", EncodingFileHelper.PC_UNIX_CRLF(path));
            Assert.Equal("UNIX", EncodingFileHelper.PC_UNIX_CRLF(unix));
            EncodingFileHelper.UNIX_TO_PC(unix);
            // A leading bare LF is converted too, giving "\r\na\r\nb\r\n".
            Assert.Equal("\r\na\r\nb\r\n", File.ReadAllText(unix));
        }

        [Fact]
        public void A_free_name_is_found_beside_a_taken_one()
        {
            string taken = Write("x.cs", new byte[0]);
            string folder = Path.Combine(dir, "out");

            // A path that is free comes back unchanged.
            Assert.Equal(Path.Combine(dir, "free.cs"), FileHelper.FileEscape(Path.Combine(dir, "free.cs")));
            // A taken name gets " 02" before the extension. Once that is taken as well, the count
            // moves on to " 03".
            Assert.Equal(Path.Combine(dir, "x 02.cs"), FileHelper.FileEscape(taken));
            Write("x 02.cs", new byte[0]);
            Assert.Equal(Path.Combine(dir, "x 03.cs"), FileHelper.FileEscape(taken));
            Directory.CreateDirectory(folder);
            // A folder has no extension, so the suffix goes at the end of its whole path.
            Assert.Equal(folder + " 02", FileHelper.DirectoryEscape(folder));
        }

        [Fact]
        public void Sizes_are_shown_in_the_largest_unit_below_1024()
        {
            // Worked values: 500/1024 ≈ 0.488 shows as 0.49 KB, 1536/1024 = 1.5 KB, 5242880 =
            // 5·1024² gives 5.00 MB, and 2L << 30 = 2·1024³ gives 2.00 GB. The expected text is
            // built with ToString("F2"), so it uses the current culture's decimal separator, just
            // as FileSize must.
            Assert.Equal(0.49.ToString("F2") + " KB", FileHelper.FileSize(500));
            Assert.Equal(1.5.ToString("F2") + " KB", FileHelper.FileSize(1536));
            Assert.Equal(5.0.ToString("F2") + " MB", FileHelper.FileSize(5242880));
            Assert.Equal(2.0.ToString("F2") + " GB", FileHelper.FileSize(2L << 30));
        }

        [Fact]
        public void Source_types_make_the_dialog_filter_and_the_extension_test()
        {
            // The filter alternates display text and pattern, separated by '|', and starts with
            // the all-files entry. A type with several extensions lists them with ',' in its text
            // and ';' in its pattern.
            string filter = SupportExtentions.AsFilter();

            Assert.StartsWith("All files (*.*)|*.*|C (*.c,*.h)|*.c;*.h|", filter);
            Assert.EndsWith("|Python (*.py)|*.py", filter);
            // Valid ignores case and rejects any extension missing from the source type list, such
            // as ".txt".
            Assert.True(SupportExtentions.Valid(".CS"));
            Assert.True(SupportExtentions.Valid(".go"));
            Assert.False(SupportExtentions.Valid(".txt"));
        }
    }
}
