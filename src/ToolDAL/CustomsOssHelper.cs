/*
 * Downloads and uploads objects in one Aliyun OSS bucket, with the endpoint, keys and bucket name
 * taken from configuration. Each call builds its own OssClient. Downloads buffer the whole object
 * in memory and return it as bytes or Base64. Failures are logged, then thrown again.
 */
using Aliyun.OSS;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL.ToolDAL
{
    public class CustomsOssHelper : OSSHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");
        /// <summary>
        /// These values are read once, when the class is first used, and are not reloaded
        /// afterwards.
        /// </summary>
        static string accessKeyId = ConfigHelper.GetConfigValue(ConfigKey.accessKeyId);
        static string accessKeySecret = ConfigHelper.GetConfigValue(ConfigKey.accessKeySecret);
        static string endpoint = ConfigHelper.GetConfigValue(ConfigKey.endpoint);
        static string bucketname = ConfigHelper.GetConfigValue(ConfigKey.bucketname);

        public static string GetObjectBase64(string fileName)
        {
            string base64String = null;
            try
            {
                OssClient client = new OssClient(endpoint, accessKeyId, accessKeySecret);
                OssObject ossObject = client.GetObject(new GetObjectRequest(bucketname, fileName));
                // The whole object is buffered before conversion; Base64 output is about a third
                // longer, 3 bytes to 4 characters.
                using (Stream content = ossObject.Content)
                using (MemoryStream memory = new MemoryStream())
                {
                    content.CopyTo(memory);
                    byte[] data = memory.ToArray();
                    base64String = Convert.ToBase64String(data);
                }
            }
            catch (Exception e)
            {
                logger.Info(("下载文件失败:" + e.Message));
                // The failure is logged at Info level and rethrown with its original stack trace.
                throw;
            }
            return base64String;
        }

        public static byte[] GetObjectByte(string fileName)
        {
            byte[] data = null;
            try
            {
                OssClient client = new OssClient(endpoint, accessKeyId, accessKeySecret);
                OssObject ossObject = client.GetObject(new GetObjectRequest(bucketname, fileName));
                using (Stream content = ossObject.Content)
                using (MemoryStream memory = new MemoryStream())
                {
                    content.CopyTo(memory);
                    data = memory.ToArray();
                    return data;
                }
            }
            catch (Exception e)
            {
                logger.Info(("下载文件失败:" + e.Message));
                throw;
            }
        }

        public static bool PutObject(string key, Stream fileToUpload)
        {
            bool resultbool = false;
            try
            {
                OssClient client = new OssClient(endpoint, accessKeyId, accessKeySecret);
                PutObjectResult result = client.PutObject(bucketname, key, fileToUpload);
                logger.Info("OSS file uploaded : " + JsonConvert.SerializeObject(result));
                // Success is judged only by a non-empty ETag in the response; a missing ETag
                // returns false without throwing.
                if (!string.IsNullOrEmpty(result.ETag))
                {
                    resultbool = true;
                }
            }
            catch (Exception e)
            {
                logger.Error("OSS uploaded error: ", e);
                // The caller gets a new exception whose message embeds the original one; the full
                // exception goes only to the log.
                throw new Exception("上传失败:" + e.Message + "不允许重复，请核查！");
            }
            return resultbool;
        }

    }
}
