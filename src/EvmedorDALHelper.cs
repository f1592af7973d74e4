/*
 * Queue rows are written inside the caller's transaction and later drained in batches of at most
 * 50 by GetPushData, which picks unpushed rows under the attempt cap, oldest first. EvmedorPush
 * posts express details for "推送快递" rows and writes each attempt's count and outcome itself.
 * EvmedorPush_YC_New reads "推送柜号" and "推送轨迹" rows and hands each one to SyviZoPushDALHelper. A row
 * that reaches the cap keeps '未推送' but is no longer selected.
 */
using System;
using System.Collections.Generic;
using System.Data;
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
    /// Evmedor 推送：推送队列 T_BD_WAYBILLPUSH（ISPUSH='未推送'）。
    /// 快递录入时写入“推送快递”，EvmedorJob 把快递信息 POST 到 appSettings EvmedorPushUrl；
    /// 装柜/轨迹时写入“推送柜号”“推送轨迹”，EvmedorYCJob 交给 SyviZoPushDALHelper 推送扬城。
    /// </summary>
    public class EvmedorDALHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");
        /// <summary>
        /// 每条最多推送次数
        /// </summary>
        public const int MAX_PUSH_COUNT = 3;

        /// <summary>
        /// 快递录入后写入“推送快递”队列（在调用方事务内），返回写入行数
        /// </summary>
        /// <param name="expressId">快递ID</param>
        /// <param name="expressNo">快递单号</param>
        /// <param name="formNo">单据内容</param>
        /// <param name="trans">调用方事务</param>
        /// <param name="conn">调用方连接</param>
        /// <param name="pushContent">推送内容</param>
        public static int InsertPushData(long expressId, string expressNo, string formNo, IDbTransaction trans, IDbConnection conn, string pushContent = null)
        {
            // The row starts unpushed with a count of 0. It is written on the caller's connection
            // and transaction, so it is kept or rolled back together with the caller's work.
            return conn.Execute(@"insert into T_BD_WAYBILLPUSH (FWAYBILLID,FWaybillNumber,FPUSHTYPE,ISPUSH,FFORMNO,FPUSHCOUNT,FPushContent)
                                  values (@Id,@ExpressNO,'推送快递','未推送',@FormNo,0,@PushContent)",
                new { Id = expressId, ExpressNO = expressNo, FormNo = formNo, PushContent = pushContent }, trans);
        }

        /// <summary>
        /// 取队列中未推送的数据
        /// </summary>
        private static List<EvmedorPushData> GetPushData(SqlConnection conn, params string[] pushTypes)
        {
            // A null push count is read as 0. Dapper expands pushTypes into the IN clause.
            return conn.Query<EvmedorPushData>(@"select top 50 FID as ID,FWAYBILLID as WayBillId,FWaybillNumber as WayBillNumber,FPUSHTYPE as PushType,
                                                 FFORMNO as ForMno,FPushContent as PushContent,FPUSHCOUNT as PushCount
                                                 from T_BD_WAYBILLPUSH
                                                 where ISPUSH='未推送' and FPUSHTYPE in @PushTypes and isnull(FPUSHCOUNT,0)<@Max order by FID",
                new { PushTypes = pushTypes, Max = MAX_PUSH_COUNT }).ToList();
        }

        /// <summary>
        /// 推送快递信息：成功标记已推送，失败累加推送次数
        /// </summary>
        public static void EvmedorPush()
        {
            string url = ConfigHelper.GetConfigValue("EvmedorPushUrl");
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                foreach (EvmedorPushData item in GetPushData(conn, "推送快递"))
                {
                    bool pushed = false;
                    try
                    {
                        // The express is looked up by the queue's FWAYBILLID, which InsertPushData
                        // fills with the express id. The weight is the sum of its volume rows, or
                        // null when there are none.
                        var express = conn.QueryFirstOrDefault(@"select a.FEXPRESSNO as expressno,a.FSTATUS as status,c.FNUMBER as customer,
                                                                 convert(nvarchar,a.FCREATEDATE,20) as createdate,
                                                                 (select sum(v.FWEIGHT) from T_SAL_DELIVERYEXPRESS_V v where v.FEXPRESSID=a.FID) as weight
                                                                 from T_SAL_DELIVERYEXPRESS a left join T_BD_CUSTOMER c on c.FID=a.FCUSTOMERID
                                                                 where a.FID=@Id", new { Id = item.WayBillId });
                        // A missing express is treated like a failed POST.
                        if (express == null) throw new Exception("快递不存在");
                        string result = CommonFun.HttpPostData(url, JsonConvert.SerializeObject(express), Encoding.UTF8, "application/json");
                        logger.Info("Evmedor推送快递成功：" + item.WayBillNumber + "，返回：" + result);
                        // Success means only that the POST did not throw, because the response
                        // body is logged and not inspected.
                        pushed = true;
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Evmedor推送快递失败：" + item.WayBillNumber + "," + ex.Message);
                    }
                    // The count rises on every attempt, success or failure, while the status
                    // changes only on success. A failing row is retried until its count reaches
                    // MAX_PUSH_COUNT.
                    conn.Execute(@"update T_BD_WAYBILLPUSH set FPUSHCOUNT=isnull(FPUSHCOUNT,0)+1,
                                   ISPUSH=case when @Pushed=1 then '已推送' else ISPUSH end where FID=@Id",
                        new { Pushed = pushed, Id = item.ID });
                }
            }
        }

        /// <summary>
        /// 扬城推送：“推送柜号”更新柜号，“推送轨迹”更新轨迹状态（推送次数与结果由 SyviZoPushDALHelper 回写）
        /// </summary>
        public static void EvmedorPush_YC_New()
        {
            List<EvmedorPushData> items;
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // The connection is closed before dispatching, since the handlers do their own
                // database work, including the count and result write-back.
                items = GetPushData(conn, "推送柜号", "推送轨迹");
            }
            foreach (EvmedorPushData item in items)
            {
                // Only the two types are selected, so every other row here is a "推送轨迹" row.
                if (item.PushType == "推送柜号")
                    SyviZoPushDALHelper.UpdateContainerId(item);
                else
                    SyviZoPushDALHelper.UpdateStatus(item);
            }
        }
    }
}
