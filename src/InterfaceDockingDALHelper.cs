/*
 * Fetches tracking events for one waybill from two external tracking web services and appends them
 * as V_SupportTrackModel rows to a list the caller passes in. Endpoints and credentials come from
 * app settings, with built-in defaults, and are read once when the class is first used. YDKTrack
 * posts a form-encoded request carrying a token and key. CNETrack posts JSON signed with an MD5 of
 * token, current millisecond timestamp and key. Both send through WayBillDALHelper.HttpPostData,
 * parse the reply with Json.NET and turn each event into location-plus-description text.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL
{
    public class InterfaceDockingDALHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");
        /// <summary>
        /// A tick is 100 ns, so after subtracting the epoch offset, dividing by 10,000,000 gives
        /// seconds and dividing by 10,000 gives milliseconds: 25,000,000 ticks past the offset give
        /// 2 here and 2500 below. Both values are fixed when the class initialises; only
        /// TimeStamp13 is later reassigned, by CNETrack.
        /// </summary>
        public static long TimeStamp10 = (long)(DateTime.Now.ToUniversalTime().Ticks - 621355968000000000) / 10000000;
        public static long TimeStamp13 = (long)(DateTime.Now.ToUniversalTime().Ticks - 621355968000000000) / 10000;


        /// <summary>
        /// Each setting falls back to its default only when the key is missing from app settings.
        /// </summary>
        public static string QPXYDKWebApiUrl = ConfigurationManager.AppSettings["QPXYDKWebApiUrl"] == null ? "http://customer.ydhex.com/webservice/PublicService.asmx/ServiceInterfaceUTF8" : ConfigurationManager.AppSettings["QPXYDKWebApiUrl"].ToString();
        public static string QPXYDKToken = ConfigurationManager.AppSettings["QPXYDKToken"] == null ? "YOUR_YDK_APP_TOKEN" : ConfigurationManager.AppSettings["QPXYDKToken"].ToString();
        public static string QPXYDKAppKey = ConfigurationManager.AppSettings["QPXYDKAppKey"] == null ? "YOUR_YDK_APP_KEY" : ConfigurationManager.AppSettings["QPXYDKAppKey"].ToString();

        public static string QPXCNEWebApiUrl = ConfigurationManager.AppSettings["QPXCNEWebApiUrl"] == null ? "http://customer.ydhex.com/webservice/PublicService.asmx/ServiceInterfaceUTF8" : ConfigurationManager.AppSettings["QPXCNEWebApiUrl"].ToString();
        public static string QPXCNEToken = ConfigurationManager.AppSettings["QPXCNEToken"] == null ? "YOUR_CNE_CLIENT_ID" : ConfigurationManager.AppSettings["QPXCNEToken"].ToString();
        public static string QPXCNEAppKey = ConfigurationManager.AppSettings["QPXCNEAppKey"] == null ? "YOUR_CNE_APP_KEY" : ConfigurationManager.AppSettings["QPXCNEAppKey"].ToString();

        public static List<V_SupportTrackModel> YDKTrack(V_WayBillModel v_WayBillModel, List<V_SupportTrackModel> lstReturn)
        {
            // The tracking number is placed inside paramsJson as raw text, with no escaping.
            string strRequestMes = "appToken=" + QPXYDKToken + "&appKey=" + QPXYDKAppKey + "&serviceMethod=gettrack&paramsJson={\"tracking_number\":\"" + v_WayBillModel.TrackNo + "\"}";
            string result = WayBillDALHelper.HttpPostData(QPXYDKWebApiUrl, strRequestMes, Encoding.UTF8, "application/x-www-form-urlencoded", null);
            YDKMes YDKMes = JsonConvert.DeserializeObject<YDKMes>(result);
            // Rows are added only when the service reports success 1 and the first data entry has
            // a details list; otherwise the list is returned unchanged.
            if (YDKMes.success == 1 && YDKMes.data[0].details != null)
            {
                foreach (YDKDetail item in YDKMes.data[0].details)
                {
                    V_SupportTrackModel m = new V_SupportTrackModel();
                    m.Marks = v_WayBillModel.Marks;
                    m.Number = v_WayBillModel.Id.ToString();
                    m.TrackNo = v_WayBillModel.TrackNo;
                    m.CreateDate = item.track_occur_date;
                    // TrackName uses the description field and TrackEnName uses
                    // track_description_en, each prefixed by the location and a space.
                    m.TrackName = item.track_location + " " + item.track_description;
                    m.TrackEnName = item.track_location + " " + item.track_description_en;
                    lstReturn.Add(m);
                }
            }
            // The list returned is the same one passed in, with any new rows appended after
            // existing ones.
            return lstReturn;
        }

        public static List<V_SupportTrackModel> CNETrack(V_WayBillModel v_WayBillModel, List<V_SupportTrackModel> lstReturn)
        {
            string strmd="",strRequest="", result = "";
            CNEMes CNEMes = null;
            DateTime baseTicks = DateTime.Now;
            baseTicks = baseTicks.ToUniversalTime();
            // The shared TimeStamp13 is recomputed on every call so that the signed timestamp is
            // current rather than the class-load value.
            TimeStamp13 = (long)(baseTicks.Ticks - 621355968000000000) / 10000;
            // The MD5 input is token, timestamp and app key joined in that order. The same
            // timestamp goes into the request, presumably so the service can recompute the hash.
            strmd = EncryDecryHelper.MD5ToLowerString(QPXCNEToken + TimeStamp13.ToString() + QPXCNEAppKey);
            strRequest = "{\"RequestName\":\"ClientTrack\",\"TimeStamp\":\"" + TimeStamp13.ToString() + "\",\"MD5\":\"" + strmd + "\",\"icID\":\"" + QPXCNEToken + "\",\"cNo\":\"" + v_WayBillModel.TrackNo + "\",\"lan\":\"en\"}";
            
            logger.Info("CNETrack发送值：" + strRequest);
            result = WayBillDALHelper.HttpPostData(QPXCNEWebApiUrl, strRequest, Encoding.UTF8, "application/json", null);
            logger.Info("CNETrack返回：" + result);
            CNEMes = JsonConvert.DeserializeObject<CNEMes>(result);
            // Events are mapped only when ReturnValue is above zero.
            if (CNEMes.ReturnValue > 0)
            {
                foreach (TrackingEventList item in CNEMes.trackingEventList)
                {
                    V_SupportTrackModel m = new V_SupportTrackModel();
                    m.Marks = v_WayBillModel.Marks;
                    m.Number = v_WayBillModel.Id.ToString();
                    m.TrackNo = v_WayBillModel.TrackNo;
                    m.CreateDate = item.date;
                    m.TrackName = item.place + " " + item.details;
                    // The same place-plus-details text fills both the local and English names,
                    // since the request asks for English with lan "en".
                    m.TrackEnName = item.place + " " + item.details;
                    lstReturn.Add(m);
                }
            }
            return lstReturn;
        }
    }
}
