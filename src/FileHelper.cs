/*
 * Sorts files into binary-like kinds by extension, sniffs text encodings from the leading bytes,
 * finds unused file and folder names, and formats byte counts. GetFileEncodingName first rules out
 * short files and binary-like extensions. Both it and GetFileEncoding then look for a byte order
 * mark in the first 2400 bytes and fall back to the shared BytesEncoding scan.
 */
#pragma warning disable CS8618
using System.Text;

public static class FileHelper
{
    /// <summary>
    /// Extensions are stored lowercase with the leading dot, to match FileInfo.Extension after
    /// ToLower. ".cab" and ".chm" also appear in the archive list.
    /// </summary>
    static List<string> binary_file_extensions = new() {
        ".obj", ".exe", ".lib", ".dll", ".pdb", ".cab", ".chm", ".jar",
        ".class", ".pyc", ".pyo", ".pyw", ".pyd", ".pywz"
     };

    static List<string> office_file_extensions = new() {
        ".doc", ".docx", ".docm", ".dotx", ".dot",
        ".ppt", ".pptx", ".pptm", ".potx", ".pps", ".ppa",
        ".xls", ".xlsx", ".xlsm", ".xltm", ".xlt", ".mdb", ".pdf"
    };

    static List<string> image_file_extensions = new() {
        ".bmp", ".gif", ".jpg", ".jpeg", ".pgn",".tif",".tiff", ".dwg", ".ico",
        ".webp", ".pcx", ".tga", ".exif", ".fpx", ".svg",
        ".psd", ".cdr", ".pcd", ".ufo", ".eps", ".ai",
        ".hdri", ".raw", ".wmf", ".flic", ".emf"};

    static List<string> audio_video_file_extensions = new() {
        ".mpg", ".avi", ".wav", ".mp3", ".mp4", ".mov", ".mpeg"
    };

    static List<string> zip_file_extensions = new() {
        ".ar", ".arj", ".cab", ".chm", ".cpio", ".cramfs", 
        ".dmg", ".ext", ".fat", ".gpt", ".hfs", ".ihex",
        ".iso", ".lzh", ".lzma", ".mbr", ".msi", ".nsis",
        ".ntfs", ".qcow2", ".rar", ".rpm", ".squashfs",
        ".udf", ".uefi", ".vdi", ".vhd", ".vmdk", ".wim",
        ".xar", ".z", ".7z", ".zip"
    };

    /// <summary>
    /// True when the extension is in any of the five lists; a file without an extension always
    /// gives false.
    /// </summary>
    public static bool IsaBinaryFile(FileInfo file)
    {
        // https://www.computerhope.com/issues/ch001789.htm

        if (IsaBinaryFile(file.Extension))
            return true;

        if (IsaOfficeFile(file.Extension))
            return true;

        if (IsaImageFile(file.Extension))
            return true;

        if (IsaAudioVideoFile(file.Extension))
            return true;

        if (IsaZipFile(file.Extension))
            return true;

        return false;
    }

    /// <summary>
    /// An empty extension returns false before the lookup; the lookup uses the lowercased text, so
    /// ".DLL" matches.
    /// </summary>
    public static bool IsaBinaryFile(string fileExtention)
    {
        if (fileExtention.Length < 1)
            return false;

        return binary_file_extensions.Contains(fileExtention.ToLower());
    }

    public static bool IsaOfficeFile(string fileExtention)
    {
        if (fileExtention.Length < 1)
            return false;

        return office_file_extensions.Contains(fileExtention.ToLower());
    }

    public static bool IsaImageFile(string fileExtention)
    {
        if (fileExtention.Length < 1)
            return false;

        return image_file_extensions.Contains(fileExtention.ToLower());
    }

    public static bool IsaAudioVideoFile(string fileExtention)
    {
        if (fileExtention.Length < 1)
            return false;

        return audio_video_file_extensions.Contains(fileExtention.ToLower());
    }

    public static bool IsaZipFile(string fileExtention)
    {
        if (fileExtention.Length < 1)
            return false;

        return zip_file_extensions.Contains(fileExtention.ToLower());
    }

    public static bool IsTextFile(string fileName)
    {
        FileStream fs = new(fileName, FileMode.Open, FileAccess.Read);
        bool IsText = true;
        try
        {
            // Reads one byte at a time and stops at the first zero byte, returning false. An empty
            // file, or one with no zero byte, returns true.
            for (int i = 0, l = (int)fs.Length; i < l & IsText; i++) IsText = (byte)fs.ReadByte() != 0;
            return IsText;
        }
        catch (Exception e)
        {
            throw new("FileHelper.IsTextFile ERROR: " + e.Message);
        }
        finally
        {
            if (fs != null) fs.Close();
        }
    }

    public static string GetFileEncodingName(FileInfo file)
    {
        // Files of three bytes or fewer give an empty name, and a binary-like extension gives
        // "Binary" without opening the file.
        if (file.Length <= 3)
        {
            return "";
        }
        else if (IsaBinaryFile(file))
        {
            return "Binary";
        }

        try
        {
            FileStream fs = new(file.FullName, FileMode.Open, FileAccess.Read);
            BinaryReader r = new(fs);

            long size = Math.Min(2400, fs.Length);

            byte[] buffer = r.ReadBytes((int)size);
            // 从 buffer 逐个字节读取，当读到一个特征字符时，判断可能的文件编码，再校验其余缓存区中是否有看起来不可能的编码，
            // 一经发现确实不可能编码的发生，则跳出判断，继续读取，次数做判断，当全部字节都通过了判断，则认为是被测文本的编码，
            // 返还文件打开指针，并将被测文本的编码类型返回给调用函数。
            r.Close();
            if (buffer[0] == 0xEF && buffer[1] == 0xBB && buffer[2] == 0xBF)
            {
                return "UTF-8 + BOM";
            }
            else if (buffer[0] == 0xFE && buffer[1] == 0xFF)
            {
                return "BigEndianUnicode";
            }
            else if (buffer[0] == 0xFF && buffer[1] == 0xFE)
            {
                return "Unicode";
            }

            return BytesEncoding(buffer);
        }
        catch (Exception e)
        {
            throw new("\n" + e.Source + " " + e.TargetSite!.Name + " " + e.Message);
        }
    }

    /// <summary>
    /// Walks the sample as UTF-8: each lead byte sets how many continuation bytes must follow, and
    /// each of those must have 10 as its top two bits. A zero byte gives "Binary" at once, and a
    /// lead byte matching no pattern gives "Default". Example: for C3 A9, 0xC3 &gt;&gt; 5 is 6, so
    /// code is 1 and one continuation byte is needed; 0xA9 &gt;&gt; 6 is 2, so the scan goes on.
    /// </summary>
    static string BytesEncoding(byte[] ss)
    {
        int length = ss.Length, code;
        int[] bitNum = new int[] { 7, 5, 4, 3, 2, 1, 0, 6, 14, 30, 62, 126 };

        for (int n = 0; n < length; n++)
        {
            byte TempByte = ss[n];
            // 这个比较重要，假如有'\u0000'字符则会被认作在使用 UNICODE 编码

            if (TempByte == 0) return "Binary";

            code = -1;
            // Each of the first six table slots is a shift, and the slot six places later is the
            // value the shifted byte must equal. Shift 7 must give 0 for a lone byte, shift 5 must
            // give 6 for one continuation byte, and so on up to shift 1 giving 126 for five.
            for (int i = 0; i < 6; i++)
            {
                if ((TempByte >> bitNum[i]) == bitNum[i + 6])
                {
                    code = i;
                    break;
                }
            }

            if (code == -1) return "Default";

            while (code-- > 0)
            {
                // A sequence cut off by the end of the sample also gives "Default", so a multibyte
                // character split at the 2400-byte limit fails the whole sample.
                if (++n == length || (ss[n] >> 6) != 2)
                {
                    return "Default";
                }
            }
        }
        return "UTF-8";
    }

    public static Encoding GetFileEncoding(FileInfo file)
    {
        try
        {
            // Files under three bytes return Encoding.Default, so a three-byte file is sampled
            // here but gets an empty name from GetFileEncodingName.
            if (file.Length < 3)
            {
                return Encoding.Default;
            }

            FileStream fs = new(file.FullName, FileMode.Open, FileAccess.Read);
            BinaryReader r = new(fs);

            long size = Math.Min(2400, fs.Length);

            byte[] buffer = r.ReadBytes((int)size);
            // 从 buffer 逐个字节读取，当读到一个特征字符时，判断可能的文件编码，再校验其余缓存区中是否有看起来不可能的编码，
            // 一经发现确实不可能编码的发生，则跳出判断，继续读取，次数做判断，当全部字节都通过了判断，则认为是被测文本的编码，
            // 返还文件打开指针，并将被测文本的编码类型返回给调用函数。
            r.Close();
            if (buffer[0] == 0xEF && buffer[1] == 0xBB && buffer[2] == 0xBF)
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
            else if (BytesEncoding(buffer) == "UTF-8")
            {
                return Encoding.UTF8;
            }

            return Encoding.Default;
        }
        catch (Exception e)
        {
            throw new("\n" + e.Source + " " + e.TargetSite!.Name + " " + e.Message);
        }
    }

    /// <summary>
    /// Cuts the extension off the end of the name only, so "a.b.b" gives "a.b".
    /// </summary>
    public static string Purename(FileInfo fx)
        => fx.Name.Substring(0, fx.Name.Length - fx.Extension.Length);

    public static string FileEscape(string filename)
    {
        if (!File.Exists(filename)) return filename;
        FileInfo fx = new(filename);
        // Tries "name 02.ext" through "name 99.ext" in the same folder and returns the first that
        // does not exist. If all are taken, the last tried "99" path is returned.
        for (int ii = 2; ii < 100; ii++)
        {
            filename = Path.Combine(
                fx.DirectoryName!, Purename(fx) + " " + $"{ii:D2}" + fx.Extension);
            if (!File.Exists(filename)) return filename;
        }
        return filename;
    }

    public static string DirectoryEscape(string folder)
    {
        if (!Directory.Exists(folder)) return folder;
        DirectoryInfo dx = new(folder);
        for (int ii = 2; ii < 100; ii++)
        {
            // Appends " 02" and upward to the full path, so "C:\src" is tried as "C:\src 02"; the
            // same 99 limit applies.
            folder = dx.FullName + " " + $"{ii:D2}";
            if (!Directory.Exists(folder)) return folder;
        }
        return folder;
    }

    public static string FileSize(long length)
    {
        long mb = 1048576;
        // Below 1 MiB the size is shown in KB, below 1 GiB in MB, below 1 TiB in GB, and otherwise
        // in TB, always with two decimals. For example, 1536 gives "1.50 KB", 500 gives "0.49 KB"
        // and 5242880 gives "5.00 MB".
        return length < mb ? $"{length / 1024.0:F2}" + " KB" : length < mb * 1024 ? $"{length / 1048576.0:F2}" + " MB" :
            length < mb * mb ? $"{length / 1073741824.0:F2}" + " GB" : $"{length / 1099511627776.0:F2}" + " TB";
    }
}
