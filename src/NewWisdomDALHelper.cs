/*
 * Fetches shipment tracking events from an HTTP tracking service and turns them into track rows.
 * Both public methods build the same JSON request for one tracking number, POST it with a bearer
 * token through CommonFun.HttpPostData, and map each entry of data.shipment.traces to a row. They
 * differ only in which token and base URL they read from appSettings and in their error log text.
 * Neither method throws: the rows built before any failure are returned, and the failure is
 * logged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Configuration;
using MIROVIA.Services.LY.DAL.ToolClass;
using NewWisdomModelV_SupportTrackModel = MIROVIA.Services.LY.Model.V_SupportTrackModel;

namespace MIROVIA.Services.LY.DAL
{
    public class NewWisdomDALHelper
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// Read once when the type is first used; a missing setting becomes an empty string, which
        /// still sends the header as just "Bearer ".
        /// </summary>
        public static string Token = ConfigurationManager.AppSettings["NewWisdomToken"] == null ? "" : ConfigurationManager.AppSettings["NewWisdomToken"].ToString();
        /// <summary>
        /// The endpoint path is appended directly to this value, so the setting must end with a
        /// slash to form a valid request URL.
        /// </summary>
        public static string Url = ConfigurationManager.AppSettings["NewWisdomUrl"] == null ? "" : ConfigurationManager.AppSettings["NewWisdomUrl"].ToString();


        /// <summary>
        /// Uses the shared Token and Url fields and returns one row per trace, in the order the
        /// response lists them.
        /// </summary>
        public static List<NewWisdomModelV_SupportTrackModel> NewWisdomTrack(string TrackNO, string marks)
        {
            List<NewWisdomModelV_SupportTrackModel> listM = new List<NewWisdomModelV_SupportTrackModel>();
            try
            {
                Data d = new Data();
                Shipment s = new Shipment();
                s.tracking_number = TrackNO;
                s.language = "zh";
                d.shipment = s;
                // Json.NET names JSON keys after the members, so the body nests tracking_number
                // and language under shipment.
                string post = JsonConvert.SerializeObject(d);

                string ContentType = "application/json";
                Dictionary<string, string> heads = new Dictionary<string, string> { { "Authorization", "Bearer " + Token } };
                string accept = "application/json";
                logger.Info("请求前" + TrackNO);
                string response = MIROVIA.Services.LY.Model.CommonFun.HttpPostData(Url + "api/v5/shipment/get_tracking",
                    post, Encoding.UTF8, ContentType, heads, accept);
                logger.Info("请求后" + response);
                JObject r = JsonConvert.DeserializeObject<JObject>(response);//json转集合  
                // A missing "data", "shipment" or "traces" key makes the indexer return null, and
                // the following ToString throws; that lands in the catch with an empty list.
                JObject dataJson = JsonConvert.DeserializeObject<JObject>(r["data"].ToString());

                JObject shipmentJson = JsonConvert.DeserializeObject<JObject>(dataJson["shipment"].ToString());
                JArray trackJson = JsonConvert.DeserializeObject<JArray>(shipmentJson["traces"].ToString());
                // If a trace is not a JSON object or lacks "info" or "time", the loop throws
                // partway, and the rows already added are still returned.
                foreach (JObject track in trackJson)
                {
                    NewWisdomModelV_SupportTrackModel m = new NewWisdomModelV_SupportTrackModel();
                    m.TrackName = track["info"].ToString();
                    // Trace times are normalised to a 24-hour "yyyy-MM-dd HH:mm:ss" string, for
                    // example 2:05 PM becomes 14:05:00.
                    m.CreateDate = ToolClass.Transformation.ConvertStringToDateTime(track["time"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");//时间
                    // The caller's marks value is copied unchanged onto every row of this lookup.
                    m.Marks = marks;
                    listM.Add(m);
                }

            }
            catch (Exception e)
            {
                logger.Error("轨迹获取异常" + TrackNO, e);
            }
            return listM;
        }

        /// <summary>
        /// Repeats NewWisdomTrack step for step against a second account, so a change to the
        /// request or the mapping must be made in both methods.
        /// </summary>
        public static List<NewWisdomModelV_SupportTrackModel> NewWisdomTrack_YYD(string TrackNO, string marks)
        {
            List<NewWisdomModelV_SupportTrackModel> listM = new List<NewWisdomModelV_SupportTrackModel>();
            // Every failure below, including a missing "data", "shipment" or "traces" key, ends in
            // the logging catch, so callers always get a list, never null, and cannot tell "no
            // events" from an error.
            try
            {
                // These locals shadow the static Token and Url, so this method reads only the _yyd
                // settings, and a missing one becomes an empty string.
                string Token = ConfigurationManager.AppSettings["NewWisdomToken_yyd"] == null ? "" : ConfigurationManager.AppSettings["NewWisdomToken_yyd"].ToString();
                string Url = ConfigurationManager.AppSettings["NewWisdomUrl_yyd"] == null ? "" : ConfigurationManager.AppSettings["NewWisdomUrl_yyd"].ToString();
                Data d = new Data();
                Shipment s = new Shipment();
                s.tracking_number = TrackNO;
                s.language = "zh";
                d.shipment = s;
                string post = JsonConvert.SerializeObject(d);

                string ContentType = "application/json";
                Dictionary<string, string> heads = new Dictionary<string, string> { { "Authorization", "Bearer " + Token } };
                string accept = "application/json";
                logger.Info("请求前" + TrackNO);
                string response = MIROVIA.Services.LY.Model.CommonFun.HttpPostData(Url + "api/v5/shipment/get_tracking",
                    post, Encoding.UTF8, ContentType, heads, accept);
                logger.Info("请求后" + response);
                JObject r = JsonConvert.DeserializeObject<JObject>(response);//json转集合  
                JObject dataJson = JsonConvert.DeserializeObject<JObject>(r["data"].ToString());

                JObject shipmentJson = JsonConvert.DeserializeObject<JObject>(dataJson["shipment"].ToString());
                JArray trackJson = JsonConvert.DeserializeObject<JArray>(shipmentJson["traces"].ToString());
                foreach (JObject track in trackJson)
                {
                    NewWisdomModelV_SupportTrackModel m = new NewWisdomModelV_SupportTrackModel();
                    m.TrackName = track["info"].ToString();
                    m.CreateDate = ToolClass.Transformation.ConvertStringToDateTime(track["time"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");//时间
                    m.Marks = marks;
                    listM.Add(m);
                }

            }
            catch (Exception e)
            {
                logger.Error("轨迹获取异常_yyd" + TrackNO, e);
            }
            return listM;
        }
    }
}
