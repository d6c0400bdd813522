/*
 * Reads text files with a guessed encoding and checks or converts their line endings. Load calls
 * GetFileEncodeType, which picks an encoding from the first two bytes when they look like a byte
 * order mark and otherwise runs IS_GB2312_CODEC over the whole file. That check compares how the
 * same bytes decode as ASCII and as UTF-8, through GB2312_LENGTH and UTF8_LENGTH. PC_UNIX_CRLF and
 * UNIX_TO_PC work on raw bytes and never decode text.
 */
#pragma warning disable CS8600
using System.Text;

public static class EncodingFileHelper
{
    public static string Load(string filename)
    {
        if (!File.Exists(filename))
        {
            throw new("\nFileHelper.Load ERROR: FILE NOT EXIST " + filename);
        }

        try
        {
            // Any failure while detecting or reading is rethrown as a new exception carrying only
            // the original message.
            return File.ReadAllText(filename, GetFileEncodeType(filename));
        }
        catch (Exception e)
        {
            throw new("FileHelper.Load ERROR: " + e.Message);
        }
    }

    /// <summary>
    /// Opens the file only to read its first two bytes. A file shorter than two bytes goes to the
    /// GB2312 test, which reports an empty file as not GB2312.
    /// </summary>
    public static Encoding GetFileEncodeType(string filename)
    {
        using (FileStream fs = new(filename, FileMode.Open, FileAccess.Read))
        {
            try
            {
                using (BinaryReader br = new(fs))
                {
                    Byte[] buffer = br.ReadBytes(2);

                    // Only a first byte of 0xEF or higher is compared against the UTF-8, UTF-16
                    // big-endian and UTF-16 little-endian byte order marks. A lower first byte
                    // goes to the GB2312 test instead.
                    if (buffer.Length == 2 && buffer[0] >= 0xef)
                    {
                        if (buffer[0] == 0xEF && buffer[1] == 0xBB)
                        {
                            return Encoding.UTF8;
                        }
                        else if (buffer[0] == 0xFE && buffer[1] == 0xFF)
                        {
                            return Encoding.BigEndianUnicode;
                        }
                        else if (buffer[0] == 0xFF && buffer[1] == 0xFE)
                        {
                            return Encoding.Unicode;
                        }
                        else
                        {
                            // Encoding.Default is UTF-8 under Mono.
                            return Encoding.Default;
                        }
                    }
                    else
                    {
                        if (IS_GB2312_CODEC(File.ReadAllBytes(filename)))
                        {
                            return Encoding.GetEncoding("GB2312");
                        }
                        else
                        {
                            return Encoding.Default;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new(e.Message);
            }
        }
    }

    /// <summary>
    /// Returns "UNIX" as soon as a 0x0A byte follows anything other than 0x0D, or a 0x0D byte is
    /// followed by anything other than 0x0A, and otherwise "PC". The last byte is never tested as
    /// a 0x0D, and an empty file gives "PC".
    /// </summary>
    public static string PC_UNIX_CRLF(string filename)
    {
        try
        {
            var buffer = File.ReadAllBytes(filename);
            if (buffer.Length > 0 && buffer[0] == 0x0A) return "UNIX";
            for (int ii = 0; ii < buffer.Length - 1; ii++)
            {
                if (buffer[ii] == 0x0D && buffer[ii + 1] != 0x0A) return "UNIX";
                if (buffer[ii] != 0x0D && buffer[ii + 1] == 0x0A) return "UNIX";
            }
            return "PC";
        }
        catch (Exception e)
        {
            throw new("FileHelper.PC_UNIX_CRLF ERROR:" + e.Message);
        }
    }

    public static void UNIX_TO_PC(string filename)
    {
        try
        {
            var buffer = File.ReadAllBytes(filename);
            List<byte> data = new();
            for (int ii = 0; ii < buffer.Length; ii++)
            {
                if (buffer[ii] == 0x0D)
                {
                    data.Add(0x0D);
                    // A 0x0D at the end of the file, or before a byte other than 0x0A, gets a 0x0A
                    // added after it. So "a\rb" becomes "a\r\nb", while existing CR LF pairs stay
                    // as they are; the file is overwritten in place.
                    if (ii + 1 == buffer.Length || buffer[ii + 1] != 0x0A) data.Add(0x0A);
                }
                else
                {
                    // A 0x0A that no 0x0D precedes gets one put before it, so "a\nb" becomes
                    // "a\r\nb".
                    if (buffer[ii] == 0x0A && (ii == 0 || buffer[ii - 1] != 0x0D)) data.Add(0x0D);
                    data.Add(buffer[ii]);
                }
            }
            File.WriteAllBytes(filename, data.ToArray());
        }
        catch (Exception e)
        {
            throw new("FileHelper.UNIX_TO_PC ERROR:" + e.Message);
        }
    }

    private static int[] GB2312_LENGTH(byte[] buffer)
    {
        string s = Encoding.ASCII.GetString(buffer);
        int ascii = 0, not_ascii = 0;
        for (int ii = 0; ii < s.Length; ii++)
        {
            string c = s.Substring(ii, 1);
            var b = Encoding.ASCII.GetBytes(c);
            if (b.Length == 1)
                ascii += 1;
            else
                not_ascii += b.Length;
        }
        return new int[] { ascii, not_ascii, s.Length, buffer.Length };
    }

    private static int[] UTF8_LENGTH(byte[] buffer)
    {
        string s = Encoding.UTF8.GetString(buffer);
        int not_ascii = 0;
        for (int ii = 0; ii < s.Length; ii++)
        {
            string c = s.Substring(ii, 1);
            var b = Encoding.UTF8.GetBytes(c);
            not_ascii += b.Length;
        }
        return new int[] { not_ascii, s.Length, buffer.Length };
    }

    /// <summary>
    /// Returns false when UTF-8 decoding gives more characters than ASCII decoding, or when the
    /// text UTF-8 decodes encodes back to as many bytes as the buffer holds, so the buffer is whole
    /// UTF-8 (plain ASCII included). Every other buffer is reported as GB2312.
    /// </summary>
    private static bool IS_GB2312_CODEC(byte[] buffer)
    {
        var ret1 = GB2312_LENGTH(buffer);
        var ret2 = UTF8_LENGTH(buffer);
        int len1 = ret1[2];
        int len2 = ret2[1];

        if (len2 > len1)
        {
            return false;
        }
        else if (Encoding.UTF8.GetByteCount(Encoding.UTF8.GetString(buffer)) == buffer.Length)
        {
            return false;
        }
        return true;
    }
}
