using System.IO;

namespace MIROVIA.Services.LY.DAL.JYWMS
{
    /// <summary>
    /// 文件操作
    /// </summary>
    public static class fileoperate
    {
        /// <summary>
        /// 删除文件（不存在时不处理）
        /// </summary>
        public static void DeleteFile(string path)
        {
            // Null, blank or missing paths are ignored, so callers need not check before calling.
            if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                File.Delete(path);
        }
    }
}
