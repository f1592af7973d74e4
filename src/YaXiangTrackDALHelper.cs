/*
 * Queries tracking events for one waybill from a configured tracking API and turns them into
 * V_SupportTrackModel rows. Settings are read once into static fields. The request is signed with
 * an MD5 hex digest of the serialized number list, the customer code and the key. The reply nests
 * JSON inside string fields, which are parsed in turn before each track event becomes one row
 * stamped with the waybill's own numbers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Security.Cryptography;
using System.Text;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// All settings are static readonly, so changes to configuration take effect only after the
    /// type is loaded again.
    /// </summary>
    public class YaXiangTrackDALHelper
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");
        private static readonly string customerCode = ConfigHelper.GetConfigValue("YaXiang_customerCode");
        /// <summary>
        /// An empty YaXiang_Api setting falls back to a fixed base address ending in a slash.
        /// </summary>
        private static readonly string api = string.IsNullOrEmpty(ConfigHelper.GetConfigValue("YaXiang_Api")) ? "http://203.0.113.10:729/" : ConfigHelper.GetConfigValue("YaXiang_Api");
        private static readonly string query_track_api = ConfigHelper.GetConfigValue("YaXiang_QueryTrack");
        private static readonly string key = ConfigHelper.GetConfigValue("YaXiang_key");
        public static List<V_SupportTrackModel> GetTrack_YaXiang(Model.WayBillModel wayBillModel)
        {
            // The URL is plain concatenation, so the base and the query path must fit together
            // without an extra separator.
            string url = api + query_track_api;
            List<V_SupportTrackModel> TrackCollection = new List<V_SupportTrackModel>();
            Dictionary<string,object> pairs = new Dictionary<string,object>();
            // Only the trimmed TrackNO is queried, and a null TrackNO throws here.
            List<string> nos = new List<string>{ wayBillModel.TrackNO.Trim() };
            pairs.Add("nos", nos);
            pairs.Add("customerCode", customerCode);
            // The signed text is the JSON array plus customer code plus key. For the number X1 it
            // starts with ["X1"], followed by the customer code and then the key.
            string Msg = JsonConvert.SerializeObject(nos) + customerCode + key;

            string signMsg = ComputeMD5Hash(Msg);
            pairs.Add("signMsg", signMsg);

            string httpMethod = "application/json";
            string strSource = JsonConvert.SerializeObject(pairs);
            string result = CommonFun.HttpPostData(url, strSource, System.Text.Encoding.UTF8, httpMethod, null,"");

            JObject jsonData = JsonConvert.DeserializeObject<JObject>(result);

            // A missing or non-boolean IsSucceed throws, and any exception from this method
            // reaches the caller.
            bool isSuccess = jsonData["IsSucceed"].Value<bool>();
            if (isSuccess)
            {
                // Entity is a JSON string holding an object whose Obj_Json field is itself a JSON
                // string of order results.
                string Tracks = jsonData["Entity"].Value<string>();
                JObject track = JsonConvert.DeserializeObject<JObject>(Tracks);
                string Obj_Json = track["Obj_Json"].Value<string>();
                // An empty Obj_Json returns null, while IsSucceed false returns an empty list, so
                // callers must handle both.
                if (string.IsNullOrEmpty(Obj_Json)) { return null;}

                List<Obj_JsonModel> PushResult_List = JsonConvert.DeserializeObject<List<Obj_JsonModel>>(Obj_Json);

                foreach (var item in PushResult_List)
                {
                    // An order with no trackResponses adds no rows.
                    foreach (var track_item in item.TrackResponses ?? new List<TrackResponse>())
                    {
                        V_SupportTrackModel trackModel = new V_SupportTrackModel();
                        trackModel.InsideNO = wayBillModel.CombineNO;
                        trackModel.Number = wayBillModel.Number;
                        trackModel.TrackNo = wayBillModel.TrackNO;
                        // Dates are written in a 24-hour sortable format. InsideNO, Number and
                        // TrackNo come from the waybill, not from the reply.
                        trackModel.CreateDate = track_item.Date.ToString("yyyy-MM-dd HH:mm:ss");
                        trackModel.TrackName = track_item.Content;
                        trackModel.TrackEnName = track_item.Position;

                        TrackCollection.Add(trackModel);
                    }
                }
            }

            return TrackCollection;
        }

        /// <summary>
        /// Returns the MD5 digest as 32 lowercase hexadecimal characters of the UTF-8 bytes.
        /// </summary>
        public static string ComputeMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                // 将输入字符串转换为字节数组
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);

                // 计算哈希值
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                // 将字节数组转换为十六进制字符串
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("x2"));
                }

                return sb.ToString();
            }
        }
    }
    /// <summary>
    /// One track event from the reply; Date must parse as a DateTime or deserialization fails.
    /// </summary>
    class TrackResponse
    {
        [JsonProperty("Date")]
        public DateTime Date { get; set; }

        [JsonProperty("Position")]
        public string Position { get; set; }

        [JsonProperty("Content")]
        public string Content { get; set; }
    }
    /// <summary>
    /// One order entry from Obj_Json. Only TrackResponses is read when building rows.
    /// </summary>
    class Obj_JsonModel
    {
        [JsonProperty("orderNo")]
        public string OrderNo { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("errorMsg")]
        public string ErrorMsg { get; set; }

        [JsonProperty("trackResponses")]
        public List<TrackResponse> TrackResponses { get; set; }
    }
}
