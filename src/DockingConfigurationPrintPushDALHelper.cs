/*
 * Collects tracks for a list of track numbers, one BsdexpDALHelper call per number using the given
 * docking configuration, and tags each event with the number that produced it.
 */
using System.Collections.Generic;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 对接配置的轨迹查询
    /// </summary>
    public class DockingConfigurationPrintPushDALHelper
    {
        /// <summary>
        /// 顺仓：逐个单号按对接配置的轨迹地址和 AppToken 查询骏川格式的轨迹（BsdexpDALHelper.QueryBsdexpTrack）
        /// </summary>
        public static List<V_SupportTrackModel> QueryJunChuanTrack_Docking(DockingConfigurationModel dtc, List<string> lst, UserSession userSession = null)
        {
            List<V_SupportTrackModel> lstTrack = new List<V_SupportTrackModel>();
            foreach (string trackNo in lst)
            {
                // Blank numbers are skipped without a call.
                if (string.IsNullOrWhiteSpace(trackNo))
                {
                    continue;
                }
                List<V_SupportTrackModel> tracks = BsdexpDALHelper.QueryBsdexpTrack(new WayBillModel { TrackNO = trackNo }, dtc);
                // Tagging each event with its queried number keeps the merged list separable by
                // number.
                tracks.ForEach(t => t.TrackNo = trackNo);
                lstTrack.AddRange(tracks);
            }
            return lstTrack;
        }
    }
}
