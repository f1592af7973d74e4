/*
 * Resolves a tracking keyword against waybill tables in SQL Server through Dapper: one method
 * returns the waybill marks and its container's logistics partner, another returns the waybill
 * number split from an _E or _Y suffix. Each query method opens and disposes its own connection,
 * so the methods need no call order and share no state beyond the class logger. Small helpers pair
 * a fixed key string with waybill marks for each partner, and a converter turns a millisecond
 * timestamp into local time.
 */
using Dapper;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace MIROVIA.Services.LY.DAL
{
    public partial class TrackDALHelper
    {
        /// <summary>
        /// Returns the waybill marks, or "" when nothing matches; LogisticsNumber and LogisticsName
        /// are assigned only on a match and otherwise keep the caller's values. Because both
        /// queries filter on d in WHERE, a waybill with no linked container partner record never
        /// matches despite the left joins.
        /// </summary>
        public static string QueryContainerWLS(string TrackKeywords ,ref string LogisticsNumber,ref string LogisticsName)
        {
            List<V_SupportTrackModel> list = new List<V_SupportTrackModel>();
            string status = "";
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                var sql = @"select a.FMARKS as Marks,d.FNUMBER as LogisticsNumber ,d.FNAME as LogisticsName from T_SAL_WAYBILL a 
                        left join T_SAL_CONTAINER_W b on a.FID=b.FWaybillId 
                        left join T_SAL_CONTAINER c on c.FId=b.Fcontainerid 
                        left join T_BD_SUPPORTINFO d on c.FLOGISTICSID=d.FID 
                        where (FTrackNo = @TrackKeywords or a.FNumber = @TrackKeywords or a.FMarks=@TrackKeywords) and d.FNUMBER = 'YH' ";
                var result = conn.QueryFirstOrDefault(sql, new { TrackKeywords });
                // Fallback for when the first query finds nothing: the keyword is compared against
                // the waybill ID converted to text, restricted to a different partner code and
                // name.
                if(result  == null)
                {
                    sql = @"select a.FMARKS as Marks,d.FNUMBER as LogisticsNumber ,d.FNAME as LogisticsName from T_SAL_WAYBILL a 
                        left join T_SAL_CONTAINER_W b on a.FID=b.FWaybillId 
                        left join T_SAL_CONTAINER c on c.FId=b.Fcontainerid 
                        left join T_BD_SUPPORTINFO d on c.FLOGISTICSID=d.FID 
                        where  d.FNUMBER = 'BH' and d.FNAME = '广州邦海' and convert(varchar, a.FID) = @TrackKeywords ";
                    result = conn.QueryFirstOrDefault(sql, new { TrackKeywords });
                }
                // A row whose LogisticsNumber is null counts as no match, so the ref values stay
                // unchanged and "" is returned.
                if (result != null && result.LogisticsNumber != null) {
                    status = result.Marks;
                    LogisticsNumber = result.LogisticsNumber;
                    LogisticsName= result.LogisticsName;
                }                                                 
            }      
            return status;
        }

        /// <summary>
        /// Returns null when no row matches or the number lacks a recognised suffix; for example
        /// "AB123_E" yields ["AB123", "_E"].
        /// </summary>
        public static string[] QueryWaybillNumber(string TrackKeywords)
        {
            string[] Number = null;
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                var sql = @"select a.FNUMBER as Number from T_SAL_WAYBILL a 
                         where FTrackNo = @TrackKeywords or a.FNumber = @TrackKeywords or convert(varchar, FID)=@TrackKeywords or FCUSTNUMER=@TrackKeywords ";
                var result = conn.QueryFirstOrDefault<string>(sql, new { TrackKeywords });
                if (!string.IsNullOrWhiteSpace(result))
                {
                    // The last two characters are compared as one string, so the suffix keeps its
                    // underscore in the second array element.
                    var lasttwo = result.Substring(result.Length - 2, 2);
                    if (lasttwo == "_E" || lasttwo == "_Y")
                    {
                        Number = new string[] { result.Substring(0, result.Length - 2), lasttwo };
                    }
                }
                // The info log records the raw number and the serialized result, including the
                // case where Number stays null.
                logger.Info(result + "测试" + StringUtils.JsonToString(Number));
            }
            
            return Number;
        }



        /// <summary>
        /// Each of these helpers returns an anonymous object holding that method's constant Key
        /// string and the caller's Marks unchanged.
        /// </summary>
        private static object YNWayBillTrackdata(string Marks)
        {
            string s1 = "YOUR_YN_ACCESS_TOKEN";
            return new { Key = s1, Marks = Marks };
        }
        private static object YHWayBillTrackdata(string Marks)
        {
            return new { Key = "YOUR_YH_APP_KEY&YOUR_YH_APP_SECRET", Marks = Marks };
        }

        #region ---------------------------------------------麓森---------------------------------------------  

        private static object ZTWayBillTrackdata(string Marks)
        {
            return new { Key = "YOUR_ZT_APP_KEY&YOUR_ZT_APP_SECRET", Marks = Marks };
        }

        #endregion

        #region ---------------------------------------------威霆---------------------------------------------  

        private static object WDWayBillTrackdata(string Marks)
        {
            return new { Key = "YOUR_WD_APP_KEY&YOUR_SHARED_APP_SECRET", Marks = Marks };
        }

        #endregion

        #region ---------------------------------------------快捷---------------------------------------------  

        private static object DGJWayBillTrackdata(string Marks)
        {
            return new { Key = "YOUR_DGJ_APP_KEY&YOUR_DGJ_APP_SECRET", Marks = Marks };
        }

        #endregion
        #region ---------------------------------------------环球---------------------------------------------  

        private static object ETAWayBillTrackdata(string Marks)
        {
            return new { Key = "YOUR_ETA_APP_KEY&YOUR_SHARED_APP_SECRET", Marks = Marks };
        }

        #endregion
        #region ---------------------------------------------彩贝---------------------------------------------  

        private static object CBWayBillTrackdata(string Marks)
        {
            return new { Key = "YOUR_ETA_APP_KEY&YOUR_SHARED_APP_SECRET", Marks = Marks };
        }

        #endregion


        /// <summary>
        /// The timestamp is read as milliseconds: appending "0000" multiplies it by 10,000, turning
        /// it into 100-nanosecond ticks, so "1000" gives 10,000,000 ticks, one second after an
        /// epoch already shifted by the current time zone. long.Parse throws when the input is not
        /// an integer string.
        /// </summary>
        public static DateTime ConvertStringToDateTime(string timeStamp)
        {
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            long lTime = long.Parse(timeStamp + "0000");
            TimeSpan toNow = new TimeSpan(lTime);
            return dtStart.Add(toNow);
        }
    }
}
