/*
 * Guards waybill creation by marks with two database checks that signal failure by throwing rather
 * than by returning false. One check rejects marks that still have unfinished waybills in an
 * active status. The other rejects marks that match no customer number. Each check opens its own
 * connection from the configured connection string, and they share no state, so callers may run
 * them in any order.
 */
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.Net.Http;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {

        /// <summary>
        /// 校验运单是否进行唛头截单
        /// </summary>
        /// <param name="userSession"></param>
        public static bool CheckWayBillMarksComplete(UserSession userSession, WayBillModel wayBillModel)
        {
            bool result = false;
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed)
                        sqlConnection.Open();
                    // Statuses are inlined from WayBillStatus constants, while the marks value is
                    // bound as a parameter; a null FISCOMPLETE counts as not complete.
                    string sql = $"select FID Id,FNUMBER Number from T_SAL_WAYBILL where FMARKS=@Marks and FSTATUS in ('{WayBillStatus.WaitSip}','{WayBillStatus.WaitCabinet}','{WayBillStatus.PartShipped}','{WayBillStatus.Arrived}','{WayBillStatus.NotArrived}','{WayBillStatus.InProcess}') and isnull(FISCOMPLETE,0)=0;";
                    var waybillList = sqlConnection.Query<WayBillModel>(sql, new { Marks = wayBillModel.Marks }).ToList();
                    // Any matching row blocks creation, so the method returns false only when no
                    // row is found and throws otherwise.
                    if (waybillList != null && waybillList.Count > 0)
                    {
                        result = true;
                        throw new Exception($"唛头{wayBillModel.Marks}还有运单未截单！不可重复创建");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 用来判断运单的唛头信息是否存在 如果存在则可以创建成功 如果不存在则提示用户：输入的唛头无关联关系 不能创建成功
        /// </summary>
        public static bool CheckWayBillMarks_WQ(string marks)
        {
            bool result = false;
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed)
                        sqlConnection.Open();
                    string sql = "select FID  from T_BD_CUSTOMER where FNUMBER =@Marks ;";
                    // With no matching customer, QueryFirstOrDefault<int> yields 0, which fails
                    // the id > 0 test below.
                    var id = sqlConnection.QueryFirstOrDefault<int>(sql, new { Marks = marks });
                    if (!(id > 0))
                    {
                        throw new Exception($"唛头{marks}未关联客户，请输入有关联客户的唛头");
                    }
                    // Reaching here means a customer with a positive FID exists, so the method
                    // never returns false.
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }


    }
}
