/*
 * Quartz job that, on each trigger, runs the tracking-push helper on a pool thread and logs its
 * start, any error and its completion. The same class also holds a standalone GET request to an
 * exchange-rate endpoint for CNY, which returns the raw response text; Execute does not call it.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Quartz;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using log4net;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Quartz will not start this job again while a run for the same job key is still in progress.
    /// </summary>
    [DisallowConcurrentExecution]
    public class GrabExchangeRate:IJob
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");
        private const String host = "https://jisuhuilv.market.alicloudapi.com";
        private const String path = "/exchange/single";
        private const String method = "GET";
        private const String appcode = "YOUR_APPCODE";
        public async Task Execute(IJobExecutionContext context)
        {
            // Errors are caught inside the task and logged with their message only, so the task
            // always completes and the completion line is always logged.
            await Task.Run(() => {
                try
                {
                    logger.Info("执行定时任务开始时间：" + DateTime.Now);
                    #region 推送物流信息到17Track
                    SeventeenTrackDALHelper.QueryToBeTrackWaybill();
                    #endregion
                }
                catch (Exception ex)
                {
                    logger.Error("执行失败" + DateTime.Now + ":" + ex.Message);
                }
                logger.Info("执行定时任务完成" + DateTime.Now);
            });
        }
        /// <summary>
        /// Builds the URL from host, path and the fixed query, then sends it with an "APPCODE"
        /// Authorization header.
        /// </summary>
        public static String Main()
        {
            String querys = "currency=CNY";
            String body = null;
            String url = host + path;
            HttpWebRequest httpRequest = null;
            HttpWebResponse httpResponse = null;

            if (0 < querys.Length)
            {
                url = url + "?" + querys;
            }

            if (host.Contains("https://"))
            {
                // This callback is set on the process-wide ServicePointManager, so it applies to
                // every HttpWebRequest made afterwards. It accepts a certificate only when there
                // are no policy errors.
                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                httpRequest = (HttpWebRequest)WebRequest.CreateDefault(new Uri(url));
            }
            else
            {
                httpRequest = (HttpWebRequest)WebRequest.Create(url);
            }
            httpRequest.Method = method;
            httpRequest.Headers.Add("Authorization", "APPCODE " + appcode);
            httpRequest.ContentType = "application/json; charset=UTF-8";
            // body is null here, so no request stream is written for this GET.
            if (null != body && 0 < body.Length)
            {
                byte[] data = Encoding.UTF8.GetBytes(body);
                using (Stream stream = httpRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            try
            {
                httpResponse = (HttpWebResponse)httpRequest.GetResponse();
            }
            catch (WebException ex)
            {
                // HTTP error statuses still yield their response body as text. A failure with no
                // response leaves httpResponse null.
                httpResponse = (HttpWebResponse)ex.Response;
            }

            Stream st = httpResponse.GetResponseStream();
            StreamReader reader = new StreamReader(st, Encoding.GetEncoding("utf-8"));
            return reader.ReadToEnd();
        }
        public static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

    }
}
