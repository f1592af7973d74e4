/*
 * Fetches the tracking events for one order number with a GET request to a configured URL, passing
 * the number and an API code as query parameters. The JSON reply is read into the response types
 * declared below and flattened into track models. Any failure is logged and ends the loop, so the
 * caller receives whatever events were collected by then, often none.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Text;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 云第物流查询
    /// </summary>
    public class YunDiDALHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        public const string YunDiWebApiUrlKey = "YunDiWebApiUrl";
        public const string YunDiApicodeKey = "YunDiApicode";
        /// <summary>
        /// Both settings are read once, when the type is first used, from the configuration keys
        /// above.
        /// </summary>
        public static string OrderUrl = ConfigHelper.GetConfigValue(YunDiWebApiUrlKey);
        public static string YunDiApicode = ConfigHelper.GetConfigValue(YunDiApicodeKey);

        /// <summary>
        /// 查询云第物流轨迹
        /// </summary>
        /// <param name="Marks">云第订单号</param>
        public static List<V_SupportTrackModel> QueryYunDiTrack(string Marks)
        {
            List<V_SupportTrackModel> lstRelData = new List<V_SupportTrackModel>();
            
            try
            {
                string url = string.Format("{0}?trakingno={1}&apicode={2}", OrderUrl, Marks, YunDiApicode);
                string strData = CommonFun.HttpGetUrl(url, Encoding.UTF8);
                if (string.IsNullOrWhiteSpace(strData))
                    throw new Exception("查询云第返回为空，Marks = " + Marks);
                logger.Info($"查询云第轨迹返回：{strData}");
                YunDiResponse oResp = JsonConvert.DeserializeObject<YunDiResponse>(strData);
                // A res of "1" marks success; any other value is turned into an exception carrying
                // msg.
                if (oResp.res != "1")
                    throw new Exception("查询云第失败，Marks = " + Marks + "，消息：" + oResp.msg);
                foreach (YunDiData item in oResp.data)
                {
                    // Event text and remark are joined with a space; the English name is left
                    // empty.
                    string track = item.tracking + " " + item.remark;
                    lstRelData.Add(new V_SupportTrackModel()
                    {
                        Marks = Marks,
                        TrackName = track,
                        TrackEnName = "",
                        CreateDate = item.trackingtime
                    });
                }
            }
            catch (Exception ex)
            {
                // Empty replies, failed responses and parse errors all end here, returning the
                // events added so far.
                logger.Error($"查询云第轨迹异常：{ex.Message}");
            }

            return lstRelData;
        }
    }

    /// <summary>
    /// Reply shape: res is the status flag, msg the message, and data the list of events.
    /// </summary>
    public class YunDiResponse
    {
        public string res { get; set; }
        public string msg { get; set; }
        public List<YunDiData> data { get; set; }
    }

    public class YunDiData
    {
        public string Id { get; set; }
        public string package_id { get; set; }
        public string tracking { get; set; }
        public string trackingtime { get; set; }
        public string addtime { get; set; }
        public string remark { get; set; }
    }
}
