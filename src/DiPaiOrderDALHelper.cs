/*
 * Pushes tracking events for signed-for delivery orders to a configured URL and recomputes an
 * order's quantity, weight and volume from its detail rows. PushDiPaiOrderTrackToYiJingTong picks
 * a batch of at most 50 orders and builds each order's event list through AddTrack. It then posts
 * the orders one at a time, marking each one pushed only when its POST does not throw.
 * SummaryOrderVolume is independent and rewrites one order's totals.
 */
using System;
using System.Collections.Generic;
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
    /// 地派订单（T_SAL_DIPAIORDER）
    /// </summary>
    public partial class DiPaiOrderDALHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 易境通推送轨迹：已签收且未推送的地派订单，按入库、开始派送、异常、签收时间组成轨迹，
        /// POST 到 appSettings YiJingTongPushUrl，成功后标记 FISPUSH=1
        /// </summary>
        public static void PushDiPaiOrderTrackToYiJingTong()
        {
            string url = ConfigHelper.GetConfigValue("YiJingTongPushUrl");
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // The batch holds signed, tracked, not-yet-pushed orders, oldest FID first, at
                // most 50 per call. Repeated calls therefore work through the backlog.
                var orders = conn.Query(@"select top 50 FID as Id,FNUMBER as Number,FTRACKNO as TrackNo,FContainerNo as ContainerNo,
                                          FSTORAGEDATE as StorageDate,FSTARTDELIVERYDATE as StartDeliveryDate,
                                          FAbnormalDATE as AbnormalDate,FSignForDATE as SignForDate
                                          from T_SAL_DIPAIORDER
                                          where FSignForDATE is not null and isnull(FTRACKNO,'')<>'' and isnull(FISPUSH,0)=0
                                          order by FID").ToList();
                foreach (var order in orders)
                {
                    // Events are added in the fixed order storage, start of delivery, exception,
                    // signed. Missing dates are skipped, and the signed date is always present
                    // because of the query filter.
                    var tracks = new List<object>();
                    AddTrack(tracks, order.StorageDate, "已入库", "Received at warehouse");
                    AddTrack(tracks, order.StartDeliveryDate, "开始派送", "Out for delivery");
                    AddTrack(tracks, order.AbnormalDate, "派送异常", "Delivery exception");
                    AddTrack(tracks, order.SignForDate, "已签收", "Delivered");
                    try
                    {
                        // The rows are dynamic, so the casts give the serialized fields a string
                        // type.
                        string body = JsonConvert.SerializeObject(new { number = (string)order.Number, trackno = (string)order.TrackNo, containerno = (string)order.ContainerNo, tracks });
                        string result = CommonFun.HttpPostData(url, body, Encoding.UTF8, "application/json");
                        // FISPUSH is set as soon as the POST returns, whatever the response says.
                        // A POST that throws skips this, so the order stays unpushed and is picked
                        // again on the next call.
                        conn.Execute("update T_SAL_DIPAIORDER set FISPUSH=1 where FID=@Id", new { Id = Convert.ToInt64(order.Id) });
                        logger.Info("易境通推送轨迹成功：" + order.Number + "，返回：" + result);
                    }
                    catch (Exception ex)
                    {
                        logger.Error("易境通推送轨迹失败：" + order.Number + "," + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// 汇总：地派订单的件数、重量、体积按其体积明细（T_SAL_DIPAIORDER_V）重新合计，没有明细为0
        /// </summary>
        public static void SummaryOrderVolume(long Id)
        {
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Each total is the sum of the detail rows, or 0 when there are none. Weight and
                // volume are converted to decimal(23,3).
                conn.Execute(@"update t1 set FQTY=ISNULL((select SUM(e.FQTY) from T_SAL_DIPAIORDER_V e where e.FWAYBILLID=t1.FID),0)
                                ,FWEIGHT=ISNULL((select Convert(decimal(23,3),SUM(e.FWEIGHT)) from T_SAL_DIPAIORDER_V e where e.FWAYBILLID=t1.FID),0)
                                ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_DIPAIORDER_V e where e.FWAYBILLID=t1.FID),0)
                                from T_SAL_DIPAIORDER t1 where t1.FID=@Id", new { Id = Id });
            }
        }

        /// <summary>
        /// The date arrives as object from the dynamic row. A null or DBNull fails the DateTime
        /// pattern, so no event is added, and a time is written as "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        private static void AddTrack(List<object> tracks, object date, string name, string enName)
        {
            if (date is DateTime time)
                tracks.Add(new { time = time.ToString("yyyy-MM-dd HH:mm:ss"), name, enname = enName });
        }
    }
}
