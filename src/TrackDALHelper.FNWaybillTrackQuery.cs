/*
 * Looks up tracking records for a waybill keyword and picks one of two sources. The keyword is
 * matched against waybills created within the last 186 days, by waybill number, by id, or by the
 * id of a waybill combined into it. A number containing "FN" that also exists in YHNEW is tracked
 * through QueryYHWayBillTrack, and the "data" field of its JSON is deserialized into the list.
 * Every other case falls back to QueryWayBillTrack with null extra arguments.
 */
namespace MIROVIA.Services.LY.DAL
{
    using Dapper;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using MIROVIA.Services.LY.Library;
    using MIROVIA.Services.LY.Model;

    public partial class TrackDALHelper
    {
        public static List<V_SupportTrackModel> QueryWayBillTrack_FN(V_SupportTrackModel v_SupportTrackModel, UserSession userSession)
        {
            List<V_SupportTrackModel> list = new List<V_SupportTrackModel>();
            using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // The self left join lets a keyword equal to a child waybill's id (its FCOMBINENO
                // pointing at a.FID) resolve to the parent's FNUMBER.
                string sql = "select a.FNUMBER Number from T_SAL_WAYBILL a  left join T_SAL_WAYBILL b on b.FCOMBINENO=a.FID  where  DateDiff(dd,a.FCREATEDATE,getdate())<=186  and (a.FNUMBER =@TrackKeywords or CONVERT(varchar,a.FId)=@TrackKeywords or CONVERT(varchar,b.FId)=@TrackKeywords) ";
                dynamic waybill = con.QueryFirstOrDefault<dynamic>(sql, new { TrackKeywords = v_SupportTrackModel.TrackKeywords });
                // When no waybill matches or its number is blank, the general query is used
                // instead.
                if (waybill == null || string.IsNullOrWhiteSpace(waybill.Number))
                {
                    list = QueryWayBillTrack(v_SupportTrackModel, userSession, null, null);
                    return list;
                }
                string number = waybill.Number.ToString();
                // For example, "FN123" takes the YHNEW path, while a number without "FN" goes to
                // the general query.
                if (number.Contains("FN"))
                {
                    sql = "select a.FMARKS as Marks,d.FNUMBER as LogisticsNumber,a.FNUMBER Number,a.FTRACKNO TrackNO,e.FSUPPLIERID SupplierId from YHNEW.dbo.T_SAL_WAYBILL a \r\n                        left join YHNEW.dbo.T_SAL_CONTAINER_W b on a.FID=b.FWaybillId left join YHNEW.dbo.T_SAL_CONTAINER c on c.FId=b.Fcontainerid \r\n                        left join YHNEW.dbo.T_BD_SUPPORTINFO d on c.FLOGISTICSID=d.FID left join YHNEW.dbo.T_BD_CHANNEL_SUPPLIER e on a.fCHANNELSUPPLIERID=e.fid \r\n                        where a.FNumber = @Number  ";
                    dynamic yhWaybill = con.QueryFirstOrDefault<dynamic>(sql, new { Number = number });
                    if (yhWaybill != null && yhWaybill.Number != null)
                    {
                        string str2 = QueryYHWayBillTrack(yhWaybill.Number);
                        JObject result = JsonConvert.DeserializeObject<JObject>(str2);
                        // A blank "data" leaves the list empty, without falling back to the
                        // general query.
                        if (result != null && !string.IsNullOrWhiteSpace(result["data"].ToString()))
                        {
                            list = JsonConvert.DeserializeObject<List<V_SupportTrackModel>>(result["data"].ToString());
                        }
                    }
                    else
                    {
                        // The number was not found in YHNEW, so the general query is used.
                        list = QueryWayBillTrack(v_SupportTrackModel, userSession, null, null);
                    }
                }
                else
                {
                    list = QueryWayBillTrack(v_SupportTrackModel, userSession, null, null);
                }
            }
            return list;
        }

    }
}
