/*
 * Queries partner systems for track events by shipping mark and normalizes the replies into track
 * models. Both public methods send a key plus the waybill's Marks through
 * TrackDALHelper.QueryPartnerTrack and pass the raw reply to ReadTracks. ReadTracks keeps the data
 * array and stamps each event with the waybill's own identifiers. NEX differs in that its URL and
 * key come from appSettings and each track also gets the combined number.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 按唛头查询伙伴系统轨迹的渠道（NEX、XINHONG 等自有轨迹）；骏川的轨迹查询在 BsdexpDALHelper.QueryBsdexpTrack
    /// </summary>
    public class JunChuanDALHelper
    {
        /// <summary>
        /// NEX 轨迹：地址 NEXTrackUrl、密钥 NEXTrackKey，按唛头查询；每条轨迹带上运单号、唛头、单号和柜号
        /// </summary>
        public static List<V_SupportTrackModel> NEXTrack(WayBillModel wayBill, string combineNo)
        {
            string res = TrackDALHelper.QueryPartnerTrack(ConfigHelper.GetConfigValue("NEXTrackUrl"), new { Key = ConfigHelper.GetConfigValue("NEXTrackKey"), Marks = wayBill.Marks });
            List<V_SupportTrackModel> lstTrack = ReadTracks(res, wayBill);
            // Only the NEX path sets InsideNO, after the common stamping.
            lstTrack.ForEach(t => t.InsideNO = combineNo);
            return lstTrack;
        }

        /// <summary>
        /// 自有轨迹（XINHONG、LEIXIN、YC、YAZE）：渠道账号为对方系统的轨迹地址，Key 为调用方的 Token，按唛头查询
        /// </summary>
        public static List<V_SupportTrackModel> QuerySelfTrack(WayBillModel wayBill)
        {
            // The endpoint and the key come from the waybill itself (ChannelAccount and Token),
            // not from configuration.
            string res = TrackDALHelper.QueryPartnerTrack(wayBill.ChannelAccount, new { Key = wayBill.Token, Marks = wayBill.Marks });
            return ReadTracks(res, wayBill);
        }

        /// <summary>
        /// 返回的 data 为轨迹列表（不是列表时为空）；每条轨迹带上运单号、唛头和单号
        /// </summary>
        private static List<V_SupportTrackModel> ReadTracks(string res, WayBillModel wayBill)
        {
            // A reply that deserializes to null, or one without data, yields null here. That leads
            // to an empty list instead of an error.
            JToken data = JsonConvert.DeserializeObject<JObject>(res)?["data"];
            List<V_SupportTrackModel> lstTrack = data != null && data.Type == JTokenType.Array ? data.ToObject<List<V_SupportTrackModel>>() : new List<V_SupportTrackModel>();
            foreach (V_SupportTrackModel track in lstTrack)
            {
                // Any number, mark or tracking number sent by the partner is overwritten with the
                // waybill's values, so every returned track matches this waybill.
                track.Number = wayBill.Number;
                track.Marks = wayBill.Marks;
                track.TrackNo = wayBill.TrackNO;
            }
            return lstTrack;
        }
    }
}
