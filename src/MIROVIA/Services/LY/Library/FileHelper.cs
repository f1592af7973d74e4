/*
 * Sweeps a directory tree and deletes files whose last write time is older than the given number
 * of days. Failures on single files are logged and skipped.
 */
using System;
using System.IO;
using log4net;

namespace MIROVIA.Services.LY.Library
{
    /// <summary>
    /// 文件工具
    /// </summary>
    public static class FileHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 删除目录下 days 天以前的文件（导出/导入的临时文件），目录不存在时不做事
        /// </summary>
        /// <param name="path">目录</param>
        /// <param name="days">保留天数</param>
        public static void DeleteSpecialDirectoryData(string path, int days)
        {
            if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path)) return;
            // Example: days=7 removes files last written more than a week ago. days=0 makes the
            // cutoff the current moment.
            DateTime limit = DateTime.Now.AddDays(-days);
            // SearchOption.AllDirectories walks every subfolder. Only files are removed, so
            // emptied folders remain.
            foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                try
                {
                    if (File.GetLastWriteTime(file) < limit) File.Delete(file);
                }
                catch (Exception ex)
                {
                    // A locked or denied file is logged and the loop goes on with the next file.
                    logger.Info("删除过期文件失败：" + file + "，" + ex.Message);
                }
            }
        }
    }
}
