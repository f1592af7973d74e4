/*
 * Fetches one shipment's detail from a tracking HTTP API and turns its timestamp fields into
 * tracking events. QueryGZBHBillTrack builds a GET URL from the tracking number, a fixed customer
 * code and the lower-case MD5 of a fixed password, then parses the JSON reply with Json.NET. Each
 * non-empty time field becomes one V_SupportTrackModel with Chinese and English text. Events are
 * added from the latest stage, delivery, back to the earliest, order creation.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Runtime.Caching;
using System.Text;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public class GZBHDALHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");
        /// <summary>
        /// The endpoint, customer code and password are static and shared by every call; the
        /// password is hashed again on each request.
        /// </summary>
        public static string OrderUrl = "https://api.tracking-partner.example";
        public static string customerCode = "YOUR_CUSTOMER_CODE";
        public static string passWord = "YOUR_PASSWORD";

        //查询物流轨迹
        public static List<V_SupportTrackModel> QueryGZBHBillTrack(string Marks)
        {
            // The list stays empty unless the reply's status is 200 and response is non-null. HTTP
            // and parsing exceptions are not caught here and reach the caller.
            List<V_SupportTrackModel> model = new List<V_SupportTrackModel>();
            string url = "", msg = "", strParam = "";
            string Result = "";
            string TrackingNo = Marks;

            // The hashed password and the customer code go in the query string, and the tracking
            // number is appended to the path.
            string Md5Password = EncryDecryHelper.MD5ToLowerString(passWord);
            url = "/api/v1/dedicatedline/customer/order/detail/" + TrackingNo + "?customerCode=" + customerCode + "&passWord=" + Md5Password;

            string url1 = OrderUrl + url;
            strParam = "";
            var type = "application/x-www-form-urlencoded";
            Dictionary<string, string> ParamStr = new Dictionary<string, string>();
            // ParamStr is empty, so no extra headers are sent, and the reply is parsed directly as
            // a JSON object.
            var ret = CommonFun.HttpGetUrl(url1, Encoding.UTF8, ParamStr);
            JObject json = JsonConvert.DeserializeObject<JObject>(ret);
            // status is compared as text after lower-casing, so both a numeric 200 and the string
            // "200" pass. A reply without status throws a NullReferenceException.
            if (json["status"].ToString().ToLower().Equals("200"))
            {
                // A JSON null is checked for explicitly because the indexer returns a JValue of
                // type Null, not a C# null.
                if (json["response"] != null && json["response"].Type != JTokenType.Null)
                {
                    // response is serialized to text and parsed again; if it is not a JSON object,
                    // this throws.
                    JObject data = JsonConvert.DeserializeObject<JObject>(json["response"].ToString());
                    JObject jarry = data;

                    // A JSON null field gives "" from ToString and is skipped. A field missing
                    // from the reply makes the indexer return null, and ToString then throws, so
                    // all twelve keys must be present.
                    if (jarry["deliveryCompletedTime"].ToString() != "")
                    {
                        var Track = new V_SupportTrackModel();

                        Track.TrackName = "货物已送达";
                        Track.TrackEnName = "Done delivery";
                        // CreateDate keeps the reply's raw text; no date parsing happens.
                        Track.CreateDate = jarry["deliveryCompletedTime"].ToString();
                        model.Add(Track);
                    }
                    // When both an estimated and an actual time exist, both become events. The
                    // estimated-date events also repeat the date in their names.
                    if (jarry["expectedDeliveryTime"].ToString() != "")
                    {
                        var Track = new V_SupportTrackModel();

                        Track.TrackName = "预计送货日期:" + jarry["expectedDeliveryTime"].ToString();
                        Track.TrackEnName = "Estimated delivery date:" + jarry["expectedDeliveryTime"].ToString();
                        Track.CreateDate = jarry["expectedDeliveryTime"].ToString();
                        model.Add(Track);
                    }
                    if (jarry["carryContainerTime"].ToString() != "")
                    {
                        var Track = new V_SupportTrackModel();

                        Track.TrackName = "提柜日期:" + jarry["carryContainerTime"].ToString();
                        Track.TrackEnName = "Picked up container from destination port:" + jarry["carryContainerTime"].ToString();
                        Track.CreateDate = jarry["carryContainerTime"].ToString();
                        model.Add(Track);
                    }
                    // Arrival, release, customs, loading and goods events use fixed names; only
                    // CreateDate carries their time.
                    if (jarry["actualArrivalTime"].ToString() != "")
                    {
                        var Track = new V_SupportTrackModel();

                        Track.TrackName = "货物已到港,货物到港清关中";
                        Track.TrackEnName = "Vessel arrived at destination port.The container is in customs clearance";
                        Track.CreateDate = jarry["actualArrivalTime"].ToString();
                        model.Add(Track);
                    }

                    if (jarry["expectedArrivalTime"].ToString() != "")
                    {
                        var Track = new V_SupportTrackModel();

                        Track.TrackName = "预计到港日期:" + jarry["expectedArrivalTime"].ToString();
                        Track.TrackEnName = "Estimated arrival date:" + jarry["expectedArrivalTime"].ToString();
                        Track.CreateDate = jarry["expectedArrivalTime"].ToString();
                        model.Add(Track);
                    }
                    if (jarry["actualDepartureTime"].ToString() != "")
                    {
                        var Track = new V_SupportTrackModel();

                        Track.TrackName = "实际开船日期:" + jarry["actualDepartureTime"].ToString();
                        Track.TrackEnName = "Actual departure date:" + jarry["actualDepartureTime"].ToString();
                        Track.CreateDate = jarry["actualDepartureTime"].ToString();
                        model.Add(Track);
                    }

                    if (jarry["expectedDepartureTime"].ToString() != "")
                    {
                        var Track = new V_SupportTrackModel();

                        Track.TrackName = "预计开船日期:" + jarry["expectedDepartureTime"].ToString();
                        Track.TrackEnName = "Estimated departure date:" + jarry["expectedDepartureTime"].ToString();
                        Track.CreateDate = jarry["expectedDepartureTime"].ToString();
                        model.Add(Track);
                    }
                    // The order of these checks is the order of the list: release, then customs
                    // declaration, loading, goods arrival and finally creation. Nothing sorts the
                    // list by CreateDate afterwards.
                    if (jarry["releaseTime"].ToString() != "")
                    {
                        var Track = new V_SupportTrackModel();

                        Track.TrackName = "海关已放行";
                        Track.TrackEnName = "Customs released";
                        Track.CreateDate = jarry["releaseTime"].ToString();
                        model.Add(Track);
                    }
                    if (jarry["customsCompleteTime"].ToString() != "")
                    {
                        var Track = new V_SupportTrackModel();

                        Track.TrackName = "已完成报关";
                        Track.TrackEnName = "Export customs declaration completed";
                        Track.CreateDate = jarry["customsCompleteTime"].ToString();
                        model.Add(Track);
                    }
                    if (jarry["loadingCompleteTime"].ToString() != "")
                    {
                        var Track = new V_SupportTrackModel();

                        Track.TrackName = "已完成装柜";
                        Track.TrackEnName = "Finished loading container";
                        Track.CreateDate = jarry["loadingCompleteTime"].ToString();
                        model.Add(Track);
                    }
                    if (jarry["goodsCompleteTime"].ToString() != "")
                    {
                        var Track = new V_SupportTrackModel();

                        Track.TrackName = "货物已到齐";
                        Track.TrackEnName = "The goods are completed";
                        Track.CreateDate = jarry["goodsCompleteTime"].ToString();
                        model.Add(Track);
                    }

                    // createTime produces the last event, and its name includes the time as text.
                    if (jarry["createTime"].ToString() != "")
                    {
                        var Track = new V_SupportTrackModel();

                        Track.TrackName = "录入时间:" + jarry["createTime"].ToString();
                        Track.TrackEnName = "Order recording time:" + jarry["createTime"].ToString();
                        Track.CreateDate = jarry["createTime"].ToString();
                        model.Add(Track);
                    }
                }
            }
            return model;
        }
    }
}
