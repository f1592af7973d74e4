/*
 * Checks one uploaded HttpPostedFile in a fixed order and, if every check passes, returns a random
 * GUID-based name to store it under. ValidateFile stops at the first failure, in this order: empty
 * upload, bad file name, missing extension, a blacklisted inner extension, an extension outside
 * the requested type list, size over the per-extension or given limit, and leading bytes that do
 * not match the extension. The list overload only joins its items into the comma-separated text
 * that the string overload parses.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace MIROVIA.Services.LY.DAL.ToolClass
{
    /// <summary>
    /// 文件安全验证类
    /// 用于防止恶意文件上传和路径遍历攻击
    /// </summary>
    public class FileUploadSecurityHelper
    {
        /// <summary>
        /// 允许的文件类型映射
        /// </summary>
        private static readonly Dictionary<string, List<string>> AllowedFileTypes = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase)
        {
            { "Image", new List<string> { ".jpg", ".jpeg", ".png", ".gif", ".bmp" } },
            { "PDF", new List<string> { ".pdf" } },
            { "Excel", new List<string> { ".xls", ".xlsx" } },
            { "Document", new List<string> { ".doc", ".docx", ".ppt", ".pptx", ".txt" } }
        };

        /// <summary>
        /// 危险扩展名黑名单
        /// </summary>
        private static readonly HashSet<string> DangerousExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".aspx", ".ashx", ".asmx", ".asp", ".php", ".jsp",
            ".exe", ".dll", ".bat", ".cmd", ".com", ".scr", ".ps1", ".vbs", ".js",
            ".jar", ".config", ".cs", ".cshtml", ".html", ".htm"
        };

        /// <summary>
        /// 最大文件大小（单位：字节）
        /// </summary>
        private const int MaxFileSizeImage = 10485760;     // 10MB
        /// <summary>
        /// Limits are byte counts compared with ContentLength; PDF and the general fallback share
        /// 50MB, so only images and Excel files get a smaller cap.
        /// </summary>
        private const int MaxFileSizePDF = 52428800;       // 50MB
        private const int MaxFileSizeExcel = 20971520;     // 20MB
        private const int MaxFileSizeGeneral = 52428800;   // 50MB

        /// <summary>
        /// 验证上传的文件是否安全
        /// </summary>
        /// <param name="file">上传的文件</param>
        /// <param name="allowedFileType">允许的文件类型，逗号分隔，如：Image,PDF或.jpg,.png;All</param>
        /// <param name="maxFileSize">最大文件大小（可选）</param>
        /// <returns>验证结果</returns>
        public static ValidationResult ValidateFile(HttpPostedFile file, string allowedFileType = "All", int? maxFileSize = null)
        {
            // The result starts valid, and each failed check flips it, sets a message and returns
            // at once, so later checks never see input that an earlier one rejected.
            ValidationResult result = new ValidationResult { IsValid = true };

            // 1. 基础验证
            if (file == null || file.ContentLength == 0)
            {
                result.IsValid = false;
                result.ErrorMessage = "请选择要上传的文件";
                return result;
            }

            // 2. 文件名验证
            string fileName = Path.GetFileName(file.FileName);
            // Path.GetFileName keeps only the part after the last directory separator, so a name
            // sent with a client path is cut down to its last part, and a name ending in a
            // separator becomes empty and stops here.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                result.IsValid = false;
                result.ErrorMessage = "文件名不能为空";
                return result;
            }

            if (!IsValidFileName(fileName))
            {
                result.IsValid = false;
                result.ErrorMessage = "文件名包含非法字符";
                return result;
            }

            // 3. 扩展名验证
            string fileExtension = Path.GetExtension(fileName).ToLowerInvariant();
            // Names with no dot, or ending in a dot such as "report.", give an empty extension.
            // The extension is lower-cased here, and every later step relies on that, including
            // the case labels in ValidateFileContent.
            if (string.IsNullOrWhiteSpace(fileExtension))
            {
                result.IsValid = false;
                result.ErrorMessage = "文件扩展名不能为空";
                return result;
            }

            // 4. 检查危险扩展名
            if (ContainsDangerousExtension(fileName))
            {
                // ContainsDangerousExtension inspects only the segments before the final
                // extension, so a name like shell.aspx.jpg stops here even though .jpg alone would
                // be allowed.
                result.IsValid = false;
                result.ErrorMessage = "文件名包含不允许的危险扩展名";
                return result;
            }

            // 5. 检查允许的文件类型
            if (!IsAllowedFileType(fileExtension, allowedFileType))
            {
                result.IsValid = false;
                result.ErrorMessage = "不允许上传该类型文件类型，请上传允许的文件类型";
                return result;
            }

            // 6. 文件大小验证
            int maxSize = GetMaxFileSize(fileExtension);
            // An explicit maxFileSize replaces the per-extension limit in both directions, so it
            // can also raise it.
            if (maxFileSize.HasValue)
            {
                maxSize = maxFileSize.Value;
            }

            // The message divides with integers: a 20971520-byte limit shows 20MB, while a
            // 1500000-byte limit shows 1MB.
            if (file.ContentLength > maxSize)
            {
                result.IsValid = false;
                result.ErrorMessage = $"文件大小超过限制，最大允许 {maxSize / 1024 / 1024}MB";
                return result;
            }

            // 7. 文件内容验证（Magic Bytes）
            if (!ValidateFileContent(file, fileExtension))
            {
                result.IsValid = false;
                result.ErrorMessage = "文件内容验证失败，可能是伪造文件";
                return result;
            }

            // 8. 生成安全的文件名
            result.SafeFileName = GenerateSafeFileName(fileExtension);
            result.FileExtension = fileExtension;

            return result;
        }

        /// <summary>
        /// 验证上传的文件是否安全
        /// </summary>
        /// <param name="file">上传的文件</param>
        /// <param name="allowedFileTypes">允许的文件类型列表</param>
        /// <param name="maxFileSize">最大文件大小（可选）</param>
        /// <returns>验证结果</returns>
        public static ValidationResult ValidateFile(HttpPostedFile file, IEnumerable<string> allowedFileTypes, int? maxFileSize = null)
        {
            // A null list becomes "All"; an empty list, or one holding only blanks, joins to an
            // empty string, which IsAllowedFileType also treats as all known types.
            string allowedFileType = BuildAllowedFileTypeText(allowedFileTypes);
            return ValidateFile(file, allowedFileType, maxFileSize);
        }

        /// <summary>
        /// 验证文件名是否合法
        /// </summary>
        private static bool IsValidFileName(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return false;

            // 检查是否包含非法字符
            char[] invalidChars = Path.GetInvalidFileNameChars();
            // GetInvalidFileNameChars includes the directory separators, so no path part can
            // remain. The checks below also reject any run of two dots such as a..png, names
            // longer than 150 characters and control characters.
            if (fileName.Any(c => invalidChars.Contains(c)))
                return false;

            // 检查路径遍历字符
            if (fileName.Contains(".."))
                return false;

            // 检查文件名长度
            if (fileName.Length > 150)
                return false;

            // 检查是否包含控制字符
            if (fileName.Any(c => char.IsControl(c)))
                return false;

            return true;
        }

        /// <summary>
        /// 检查文件名是否包含危险扩展名
        /// </summary>
        private static bool ContainsDangerousExtension(string fileName)
        {
            // Strips one extension at a time and tests each one revealed: a.aspx.jpg yields a.aspx
            // and then .aspx, which matches, while a.b.jpg checks .b and then stops at a, which
            // has no dot. The final extension itself is never tested here; IsAllowedFileType
            // decides it.
            string nameWithoutExt = Path.GetFileNameWithoutExtension(fileName);

            while (!string.IsNullOrWhiteSpace(nameWithoutExt))
            {
                string segmentExt = Path.GetExtension(nameWithoutExt);
                if (string.IsNullOrWhiteSpace(segmentExt))
                    return false;

                if (DangerousExtensions.Contains(segmentExt))
                    return true;

                nameWithoutExt = Path.GetFileNameWithoutExtension(nameWithoutExt);
            }

            return false;
        }

        /// <summary>
        /// 检查文件类型是否允许
        /// </summary>
        private static bool IsAllowedFileType(string fileExtension, string allowedFileType)
        {
            if (string.IsNullOrWhiteSpace(allowedFileType) || allowedFileType.Equals("All", StringComparison.OrdinalIgnoreCase))
            {
                return AllowedFileTypes.Values.SelectMany(x => x).Contains(fileExtension);
            }

            HashSet<string> allowedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Items may be split by commas, semicolons or pipes, and may mix category names with
            // dotted extensions, e.g. "Image;.txt".
            string[] fileTypeList = allowedFileType.Split(new[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string item in fileTypeList)
            {
                string fileType = item.Trim();
                if (string.IsNullOrWhiteSpace(fileType))
                {
                    continue;
                }

                // An "All" item anywhere overrides the rest of the list, e.g. "Excel,All" allows
                // every known type.
                if (fileType.Equals("All", StringComparison.OrdinalIgnoreCase))
                {
                    return AllowedFileTypes.Values.SelectMany(x => x).Contains(fileExtension);
                }

                if (AllowedFileTypes.TryGetValue(fileType, out List<string> extensions))
                {
                    foreach (string ext in extensions)
                    {
                        allowedExtensions.Add(ext);
                    }
                    continue;
                }

                // Items that are neither a category nor start with a dot, such as "jpg", are
                // dropped without error. A custom extension such as .zip can pass this step, but
                // it still fails in ValidateFileContent, whose default case rejects it.
                if (fileType.StartsWith(".", StringComparison.Ordinal))
                {
                    allowedExtensions.Add(fileType);
                }
            }

            return allowedExtensions.Contains(fileExtension);
        }

        private static string BuildAllowedFileTypeText(IEnumerable<string> allowedFileTypes)
        {
            if (allowedFileTypes == null)
            {
                return "All";
            }

            return string.Join(",", allowedFileTypes
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => x.Trim())
                .ToArray());
        }

        /// <summary>
        /// 获取文件类型的最大允许大小
        /// </summary>
        private static int GetMaxFileSize(string fileExtension)
        {
            // Extensions without a case here, such as .docx or .txt, get the general 50MB limit.
            switch (fileExtension.ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                case ".png":
                case ".gif":
                case ".bmp":
                    return MaxFileSizeImage;
                case ".pdf":
                    return MaxFileSizePDF;
                case ".xls":
                case ".xlsx":
                    return MaxFileSizeExcel;
                default:
                    return MaxFileSizeGeneral;
            }
        }

        /// <summary>
        /// 通过Magic Bytes验证文件内容
        /// </summary>
        private static bool ValidateFileContent(HttpPostedFile file, string fileExtension)
        {
            try
            {
                // The stream must be seekable because it is read here and then rewound to position
                // 0, so a later save of the upload starts at its first byte.
                if (!file.InputStream.CanSeek)
                    return false;

                byte[] buffer = new byte[Math.Min(file.ContentLength, 4096)];
                int bytesRead = file.InputStream.Read(buffer, 0, buffer.Length);
                file.InputStream.Position = 0;
                if (bytesRead == 0)
                    return false;

                // 检查各种文件格式的魔术字节
                string hex = BitConverter.ToString(buffer, 0, Math.Min(bytesRead, 16)).Replace("-", "").ToUpperInvariant();

                switch (fileExtension)
                {
                    case ".jpg":
                    case ".jpeg":
                        // JPEG文件头: FF D8 FF
                        return hex.StartsWith("FFD8FF");

                    case ".png":
                        // PNG文件头: 89 50 4E 47 0D 0A 1A 0A
                        return hex.StartsWith("89504E470D0A1A0A");

                    case ".gif":
                        // GIF文件头: 47 49 46 38
                        return hex.StartsWith("47494638");

                    case ".bmp":
                        // BMP文件头: 42 4D
                        return hex.StartsWith("424D");

                    case ".pdf":
                        // PDF文件头: 25 50 44 46 (%PDF)
                        return hex.StartsWith("25504446");

                    case ".doc":
                    case ".ppt":
                    case ".xls":
                        // OLE文件头: D0 CF 11 E0
                        return hex.StartsWith("D0CF11E0") || hex.StartsWith("09080706");

                    case ".docx":
                    case ".pptx":
                    case ".xlsx":
                        // ZIP/Office 2007+格式: 50 4B 03 04
                        return hex.StartsWith("504B0304");

                    // Text is judged on all bytes read, up to 4096, not only the 16 used for the
                    // hex prefix.
                    case ".txt":
                        // TXT文件必须都是可读字符
                        return IsTextContent(buffer, bytesRead);

                    default:
                        // 未知文件类型不接受
                        return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 检查缓冲区是否都为可打印字符
        /// </summary>
        private static bool IsTextContent(byte[] buffer, int length)
        {
            // Rejects NUL and every byte below 32 other than tab, line feed and carriage return.
            // Bytes of 127 and above pass, so UTF-8 text such as Chinese characters is accepted.
            for (int i = 0; i < length; i++)
            {
                byte b = buffer[i];
                // 允许的字符：可打印ASCII（32-126）+ 换行（10, 13）+ 制表符（9）
                if (b == 0) return false; // 不允许null字节
                if (b < 32 && b != 9 && b != 10 && b != 13) return false; // 其他控制字符
            }
            return true;
        }

        /// <summary>
        /// 生成随机的安全文件名
        /// </summary>
        public static string GenerateSafeFileName(string extension)
        {
            // The "N" format gives 32 hex digits with no hyphens; the extension is appended as
            // passed, so it must carry its leading dot.
            string guid = Guid.NewGuid().ToString("N");
            return guid + extension;
        }

        /// <summary>
        /// 清理文件名中的危险字符
        /// </summary>
        public static string CleanFileName(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return fileName;

            // 仅保留安全字符（字母、数字、下划线、减号和点号）
            char[] invalidChars = Path.GetInvalidFileNameChars();
            // Drops invalid and control characters, then replaces anything outside \w, hyphen and
            // dot with an underscore. Because \w includes Unicode letters, Chinese names survive;
            // for example, my file(1).pdf becomes my_file_1_.pdf.
            string cleanedName = new string(fileName
                .Where(c => !invalidChars.Contains(c) && !char.IsControl(c))
                .Select(c => System.Text.RegularExpressions.Regex.IsMatch(c.ToString(), @"[\w\-.]", System.Text.RegularExpressions.RegexOptions.CultureInvariant)
                    ? c : '_')
                .ToArray());

            // 移除多个连续的点
            while (cleanedName.Contains(".."))
            {
                // Replace works without overlap, so a...b becomes a..b on the first pass and a.b
                // on the next; the loop repeats until no double dot remains.
                cleanedName = cleanedName.Replace("..", ".");
            }

            // Dots, spaces and underscores are trimmed only at the ends, so _.report_ becomes
            // report, and a name made only of these characters becomes empty.
            return cleanedName.Trim('.', ' ', '_');
        }
    }

    /// <summary>
    /// 文件验证结果类
    /// </summary>
    public class ValidationResult
    {
        /// <summary>
        /// 是否验证通过
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// 验证失败的错误信息
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 安全的文件名（中转用）
        /// </summary>
        public string SafeFileName { get; set; }

        /// <summary>
        /// 文件扩展名
        /// </summary>
        public string FileExtension { get; set; }
    }
}
