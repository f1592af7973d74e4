/*
 * Queues JSON messages in T_BD_PUSH and sends them later. InsertPushData adds a row marked not
 * pushed with a count of 0. Each WuKongPush run takes up to 50 of the oldest unpushed rows still
 * under the attempt limit, wraps each row's content with its push type, posts it, and records the
 * attempt. A row leaves the batch once it is marked pushed or has 3 attempts, so a failing row is
 * retried in at most three runs.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Dapper;
using log4net;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 悟空推送：业务处把推送报文写入推送队列 T_BD_PUSH（ISPUSH='未推送'），
    /// 定时任务（WuKongJob）逐条 POST 到悟空接口（appSettings WuKongPushUrl）并回写推送结果。
    /// </summary>
    public class WuKongDALHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");
        /// <summary>
        /// 每条最多推送次数
        /// </summary>
        public const int MAX_PUSH_COUNT = 3;

        /// <summary>
        /// 写入悟空推送队列，返回写入行数（失败为 0）
        /// </summary>
        /// <param name="content">推送报文(JSON)</param>
        /// <param name="pushType">推送类型：入库、出库、快递更新、订单信息</param>
        /// <param name="expressNo">快递单号</param>
        /// <param name="company">公司</param>
        public static int InsertPushData(string content, string pushType, string expressNo, string company)
        {
            // Any database error is logged and swallowed, so the caller only sees 0.
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    return conn.Execute(@"insert into T_BD_PUSH (FCONTENT,FPUSHTYPE,FEXPRESSNO,FCOMPANYNAME,ISPUSH,FPUSHCOUNT,FCREATEDATE)
                                          values (@Content,@PushType,@ExpressNO,@Company,'未推送',0,getdate());",
                        new { Content = content, PushType = pushType, ExpressNO = expressNo, Company = company });
                }
            }
            catch (Exception ex)
            {
                logger.Error("悟空推送写入队列失败：" + pushType + "," + expressNo + "," + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// 推送队列中未推送的数据到悟空：成功标记已推送，失败累加推送次数（满 3 次不再推送）
        /// </summary>
        public static void WuKongPush()
        {
            string url = ConfigHelper.GetConfigValue("WuKongPushUrl");
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // ToList reads the whole batch first, which frees the same connection for the
                // updates inside the loop.
                var rows = conn.Query(@"select top 50 FID as Id,FCONTENT as Content,FPUSHTYPE as PushType,FEXPRESSNO as ExpressNO
                                        from T_BD_PUSH where ISPUSH='未推送' and isnull(FPUSHCOUNT,0)<@Max order by FID",
                    new { Max = MAX_PUSH_COUNT }).ToList();
                foreach (var row in rows)
                {
                    bool pushed = false;
                    try
                    {
                        // The stored text is parsed back so it nests as a JSON object under
                        // "data". Content that is not valid JSON throws here and counts as a
                        // failed attempt.
                        string body = JsonConvert.SerializeObject(new { pushtype = (string)row.PushType, data = JsonConvert.DeserializeObject((string)row.Content) });
                        // Any response that does not throw counts as success; its body is only
                        // logged.
                        string result = CommonFun.HttpPostData(url, body, Encoding.UTF8, "application/json");
                        logger.Info("悟空推送成功：" + row.ExpressNO + "," + row.PushType + "，返回：" + result);
                        pushed = true;
                    }
                    catch (Exception ex)
                    {
                        logger.Error("悟空推送失败：" + row.ExpressNO + "," + row.PushType + "," + ex.Message);
                    }
                    // The count grows on every attempt, successful or not. This update is outside
                    // the try, so a database error ends the run with an exception.
                    conn.Execute(@"update T_BD_PUSH set FPUSHCOUNT=isnull(FPUSHCOUNT,0)+1,
                                   ISPUSH=case when @Pushed=1 then '已推送' else ISPUSH end where FID=@Id",
                        new { Pushed = pushed, Id = Convert.ToInt64(row.Id) });
                }
            }
        }
    }
}
