/*
 * Finds express numbers created in the last month that share a leading prefix with another number
 * but differ in full, and returns each such prefix as a DoubleExpress row. One SQL batch does the
 * work. It stages the letter-stripped numbers in a session temp table, then self-joins that table
 * three times, using a prefix length chosen by the first character.
 */
using Dapper;
using log4net;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using static System.Net.Mime.MediaTypeNames;

namespace MIROVIA.Services.LY.DAL
{
   public class StasticsDALHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        #region 获取重复单号

        /// <summary>
        /// 获取重复的运单号
        /// </summary>
        /// <param name="doubleExpress"></param>
        /// <returns></returns>
        public static List<DoubleExpress> QueryDoubleExpress(DoubleExpress doubleExpress)
        {
            List<DoubleExpress> doubleExpresses = new List<DoubleExpress>();
            try
            {
                string sqlWhere = "";
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The prefix length depends on the first character: 12 for 0 to 3, 14 for 4, 6
                    // or 7, and 11 for any other; numbers shorter than 11 are ignored. For
                    // example, 0123456789015 and 0123456789019 share the prefix 012345678901 and
                    // differ, so that prefix is returned once, with UNION removing repeats. The
                    // opening DROP keeps SELECT INTO from failing if the temp table still exists
                    // in the session.
                    string strSql = string.Format(@"IF OBJECT_ID('tempdb..#tmp2024') IS NOT NULL
                    DROP TABLE #tmp2024;
                    SELECT  distinct  dbo.RemoveLetters(FEXPRESSNO)  AS ExpressNO  into #tmp2024
                    FROM T_SAL_DELIVERYEXPRESS  where FCREATEDATE>=DATEADD(MONTH, -1, GETDATE()) 
                    
                    
                    SELECT  distinct  left(a.ExpressNO,11) AS ExpressNO
                    FROM #tmp2024 a ,#tmp2024 b 
                    where left(a.ExpressNO,11)=left(b.ExpressNO,11)
                    and a.ExpressNO<>b.ExpressNO  
                    and left(a.ExpressNO,1) not in('0','1','2','3','4','6','7')
                    and len(a.ExpressNO)>=11

                    union 
                    SELECT  distinct  left(a.ExpressNO,12) AS ExpressNO
                    FROM #tmp2024 a ,#tmp2024 b 
                    where left(a.ExpressNO,12)=left(b.ExpressNO,12)
                    and a.ExpressNO<>b.ExpressNO  
                    and left(a.ExpressNO,1)  in('0','1','2','3')
                    and len(a.ExpressNO)>=11
                    
                    union 
                    SELECT  distinct  left(a.ExpressNO,14) AS ExpressNO
                    FROM #tmp2024 a ,#tmp2024 b 
                    where left(a.ExpressNO,14)=left(b.ExpressNO,14)
                    and a.ExpressNO<>b.ExpressNO  
                    and left(a.ExpressNO,1)  in('4','6','7')
                    and len(a.ExpressNO)>=11");
                    // Dapper maps each ExpressNO column onto the model, and an empty list comes
                    // back when no collisions exist.
                    doubleExpresses = conn.Query<DoubleExpress>(strSql).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return doubleExpresses;

          
        }
        #endregion
    }
}
