/*
 * Uploads and downloads objects in an Aliyun OSS bucket and gives the public URL prefix. Each call
 * builds a fresh OssClient and rereads the bucket name from appSettings. Errors are logged and
 * turned into a false result.
 */
using System;
using System.IO;
using Aliyun.OSS;
using log4net;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.Library
{
    /// <summary>
    /// 对象存储（OssClient，桶与地址取自配置 endpoint、bucketname 等）
    /// </summary>
    public class OSSHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        private static OssClient Client()
        {
            // The endpoint and both access keys are read on every call, so no client is cached
            // between operations.
            return new OssClient(ConfigHelper.GetConfigValue(ConfigKey.endpoint), ConfigHelper.GetConfigValue(ConfigKey.accessKeyId), ConfigHelper.GetConfigValue(ConfigKey.accessKeySecret));
        }

        private static string Bucket => ConfigHelper.GetConfigValue(ConfigKey.bucketname);

        /// <summary>
        /// 上传本地文件为对象
        /// </summary>
        public static bool PutObject(string objectName, string localFilePath)
        {
            try
            {
                // Any exception, including bad credentials or a missing local file, is logged and
                // reported as false.
                Client().PutObject(Bucket, objectName, localFilePath);
                return true;
            }
            catch (Exception ex)
            {
                logger.Info("上传文件失败:" + objectName + "，" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 下载对象到本地文件
        /// </summary>
        public static bool GetObject(string objectName, string localFilePath)
        {
            try
            {
                OssObject obj = Client().GetObject(Bucket, objectName);
                string dir = Path.GetDirectoryName(localFilePath);
                // Creates the target folder first. An existing file at localFilePath is truncated
                // by FileMode.Create.
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                using (obj)
                using (FileStream fs = new FileStream(localFilePath, FileMode.Create, FileAccess.Write))
                {
                    // Streams the object body straight to disk, and the using blocks release both
                    // the response and the file.
                    obj.Content.CopyTo(fs);
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Info("下载文件失败:" + objectName + "，" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 对象访问地址前缀（配置 OSSSrvFileVisitUrl），对象名接在其后
        /// </summary>
        public static string GetUrl()
        {
            return ConfigHelper.GetConfigValue(ConfigKey.OSSSrvFileVisitUrl);
        }
    }
}
