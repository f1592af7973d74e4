/*
 * Fetches shipment tracks from two partner systems and from ComoneDALHelper. The two partner
 * queries share one JSON POST helper; the endpoint is read from configuration and the body comes
 * from WDWayBillTrackdata or YHWayBillTrackdata. Track records returned by ComoneDALHelper are
 * stamped with the caller's numbers.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class TrackDALHelper
    {
        /// <summary>
        /// 查询伟迪智高轨迹：伙伴系统的轨迹接口（地址 WDTrackUrl），返回其 JSON，data 为轨迹列表
        /// </summary>
        public static string QueryWDWayBillTrack(string Marks)
        {
            return QueryPartnerTrack(ConfigHelper.GetConfigValue("WDTrackUrl"), WDWayBillTrackdata(Marks));
        }

        /// <summary>
        /// 查询 YH 轨迹：伙伴系统的轨迹接口（地址 YHTrackUrl），返回其 JSON，data 为轨迹列表
        /// </summary>
        public static string QueryYHWayBillTrack(string Marks)
        {
            return QueryPartnerTrack(ConfigHelper.GetConfigValue("YHTrackUrl"), YHWayBillTrackdata(Marks));
        }

        /// <summary>
        /// 伙伴系统的轨迹接口：POST { Key, Marks }（JSON），返回响应文本
        /// </summary>
        internal static string QueryPartnerTrack(string url, object trackdata)
        {
            // The response is logged and returned unparsed, so whatever text the partner sends
            // reaches the caller as it is.
            string res = CommonFun.HttpPostData(url, JsonConvert.SerializeObject(trackdata), Encoding.UTF8, "application/json");
            logger.Info("伙伴轨迹返回：" + res);
            return res;
        }

        /// <summary>
        /// 商壹轨迹（按国际单号），每条轨迹带上柜号和运单号
        /// </summary>
        public static List<V_SupportTrackModel> QuerySYTrack_CB(string TrackNo, string InsideNO, string Number)
        {
            List<V_SupportTrackModel> lstTrack = ComoneDALHelper.QueryComoneTrack(TrackNo);
            // Every returned record is overwritten with the three given values, so all of them
            // share the same tracking, inside and waybill numbers.
            foreach (V_SupportTrackModel track in lstTrack)
            {
                track.TrackNo = TrackNo;
                track.InsideNO = InsideNO;
                track.Number = Number;
            }
            return lstTrack;
        }
    }
}
