using System.Data.SqlClient;
using Dapper;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 公共数据访问：派送单与派送总单的单号查重
    /// </summary>
    public static partial class CommonDALHelper
    {
        /// <summary>
        /// 派送单单号是否已存在（T_SAL_DELIVER.FNUMBER），Id 为本单时不算重复
        /// </summary>
        public static bool JudgeDeliveryRepeat(string number, long? id = null)
        {
            return JudgeNumberRepeat("T_SAL_DELIVER", number, id);
        }

        /// <summary>
        /// 派送总单号是否已存在（T_SAL_DELIVER_LINE.FNUMBER），Id 为本单时不算重复
        /// </summary>
        public static bool JudgeDeliveryLineRepeat(string number, long? id = null)
        {
            return JudgeNumberRepeat("T_SAL_DELIVER_LINE", number, id);
        }

        private static bool JudgeNumberRepeat(string table, string number, long? id)
        {
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                return conn.ExecuteScalar<int>("select count(1) from " + table + " where FNUMBER=@Number and FID<>@Id;", new { Number = number, Id = id ?? 0 }) > 0;
            }
        }
    }
}
