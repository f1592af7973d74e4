/*
 * Inserts, updates, deletes and reads rows of the docking configuration table through Dapper over
 * SqlClient, and each method opens its own connection from ConfigHelper. The three write methods
 * each run one statement inside a transaction. They commit only when the statement reports an
 * affected row, returning true in that case and false otherwise. Add and modify set audit fields
 * from the user session and build their SQL column lists through GetSearchFormate, while the query
 * builds its WHERE clause from whichever filters are set. GetService chains two waybill lookups
 * into that query to pick one configuration for a waybill's supplier and the caller's company.
 */
using Aliyun.OSS;
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.Xml.Serialization;
using System.Web.UI.WebControls;
using log4net;
using System.Data.Common;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 对接平台配置
    /// </summary>
    public class DockingConfigurationDALHelper
    {
        private static ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 删除对接配置
        /// </summary>
        /// <param name="JobOrderInfo"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool DeleteDockingConfigurationModel(DockingConfigurationModel JobOrderInfo, UserSession userSession = null)
        {
            try
            {
                IDbTransaction tran = null;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();

                    // When nothing is deleted, the transaction is never committed, so disposing
                    // the connection at the end of the using block rolls it back.
                    tran = conn.BeginTransaction();
                    string sqlStr = @"delete T_BD_DockingConfiguration where FID=@ID";



                    // Dapper binds @ID from the anonymous object's ID property. Execute returns
                    // the affected row count, so an ID that matches no row gives 0 and the method
                    // returns false.
                    int num = conn.Execute(sqlStr, new { JobOrderInfo.ID }, tran);
                    if (num > 0)
                    {
                        tran.Commit();
                        return true;
                    }
                    else
                        return false;


                }

            }
            catch (Exception)
            {
                // Any failure, including a connection error, is replaced by a fixed message, so
                // the original exception detail does not reach the caller.
                throw new Exception("添加对接配置失败，服务器信息异常请联系管理员");
            }
        }
        /// <summary>
        /// 添加对接配置
        /// </summary>
        /// <param name="JobOrderInfo"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool AddDockingConfigurationModel(DockingConfigurationModel JobOrderInfo, UserSession userSession = null)
        {
            try
            {

                // Create and update stamps get the same instant. The company comes from the
                // session rather than from the caller's model, so a new row belongs to the
                // logged-in company.
                JobOrderInfo.CreateTime = JobOrderInfo.UpdateTime = DateTime.Now;
                JobOrderInfo.CreateUserID = JobOrderInfo.UpdateUserID = userSession.UserId;
                JobOrderInfo.CompanyName = userSession.LoginCompany;
                // The formatter supplies the column list and the matching parameter list that are
                // spliced into the INSERT text. A null formatter is treated as empty data and
                // rejected before any connection opens.
                SearchFormateModel formatter = JobOrderInfo.GetSearchFormate<DockingConfigurationModel>();
                if (formatter == null)
                {
                    throw new Exception("数据不能为空");
                }

                IDbTransaction tran = null;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();

                    tran = conn.BeginTransaction();
                    //插入对接配置表

                    string sqlStr = string.Format(@"insert T_BD_DockingConfiguration {0} values {1};SELECT SCOPE_IDENTITY()", formatter.InsertField, formatter.InsertValue);

                    // Dapper fills each parameter named in the formatter's value list from the
                    // model property of the same name. The count of inserted rows decides the
                    // return value.
                    int num = conn.Execute(sqlStr, JobOrderInfo, tran);
                    if (num > 0)
                    {
                        tran.Commit();
                        return true;
                    }
                    else
                        return false;
                }

            }
            catch (Exception)
            {
                throw new Exception("添加对接配置失败，服务器信息异常请联系管理员");
            }
        }
        /// <summary>
        /// 修改对接配置
        /// </summary>
        /// <param name="JobOrderInfo"></param>
        /// <returns></returns>
        public static bool ModifyDockingConfiguration(DockingConfigurationModel JobOrderInfo, UserSession userSession = null)
        {
            IDbTransaction tran = null;
            // Only the update stamps are refreshed here, so the creation fields keep whatever the
            // model carries. These assignments run outside the try block, so their exceptions are
            // not wrapped in the message below.
            JobOrderInfo.UpdateTime = DateTime.Now;
            JobOrderInfo.UpdateUserID = userSession.UserId;
            try
            {
                SearchFormateModel formatter = JobOrderInfo.GetSearchFormate<DockingConfigurationModel>();
                if (formatter == null)
                {
                    throw new Exception("数据不能为空");
                }
                // Without a key condition the UPDATE would have no row restriction, so an empty
                // PKField is refused before the database is touched.
                if (string.IsNullOrWhiteSpace(formatter.PKField)) throw new Exception("更新时不能没有主键！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    // UpdateField becomes the SET list and PKField the WHERE condition. Both are
                    // taken as SQL text from the formatter, and their values are bound from the
                    // model's properties.
                    string sqlStr = string.Format(@"Update T_BD_DockingConfiguration set {0}
                                                            where  {1};", formatter.UpdateField, formatter.PKField);


                    // When the key matches no row the method returns false, and the uncommitted
                    // transaction is discarded with the connection.
                    int num = conn.Execute(sqlStr, JobOrderInfo, tran);
                    if (num > 0)
                    {
                        tran.Commit();
                        return true;
                    }
                    else
                        return false;
                }

            }
            catch (Exception)
            {
                throw new Exception("修改对接配置失败，服务器信息异常请联系管理员");
            }
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="JobOrderInfo"></param>
        /// <returns></returns>
        public static List<DockingConfigurationModel> QueryDockingConfiguration(DockingConfigurationModel JobOrderInfo, UserSession userSession = null)
        {
            var result = new List<DockingConfigurationModel>();

            try
            {
                SearchFormateModel formatter = JobOrderInfo.GetSearchFormate<DockingConfigurationModel>();
                // Starting with 1=1 lets each optional filter be appended with a leading "and",
                // whether or not an earlier filter was added.
                string PKFields = @" 1=1 ";
                // A value of zero means no provider filter. For example, LogisticsProvidersID 5
                // with CompanyName "A" gives "1=1 and
                // a.FLogisticsProvidersID=@LogisticsProvidersID and a.FCompanyName=@CompanyName",
                // while leaving both unset returns every row.
                if (JobOrderInfo.LogisticsProvidersID != 0)
                {
                    PKFields += " and  a.FLogisticsProvidersID=@LogisticsProvidersID";
                }
                if (!string.IsNullOrEmpty(JobOrderInfo.CompanyName))
                {
                    PKFields += " and  a.FCompanyName=@CompanyName";
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {



                    //1配置信息，2对接名称
                    string sqlStr = string.Format(@"SELECT
                    a.FID AS ID,
                    a.FCompanyName AS CompanyName,
                    FOtherKey AS OtherKey,
                    FGetTokenUrl AS GetTokenUrl,
                    FLogisticsProvidersID AS LogisticsProvidersID,
                    FService AS Service,
                    FAppKey AS AppKey,
                    FAppSecret AS AppSecret,
                    FAppToken AS AppToken,
                    FPushOrdersUrl AS PushOrdersUrl,
                    FOrderingUrl AS OrderingUrl,
                    FQueryTrackUrl AS QueryTrackUrl,
                    FCreateTime AS CreateTime,
                    FCreateUserID AS CreateUserID,
                    FUpdateTime AS UpdateTime,
                    FUpdateUserID AS UpdateUserID,
                    FRemark AS Remark,
                    b.FNAME LogisticsProvidersName,
                    c.FName CreateUserName,
                    d.FName UpdateUserName
                    FROM T_BD_DockingConfiguration a
                    LEFT JOIN  T_BD_SUPPORTINFO b on a.FLogisticsProvidersID=b.FID
                    LEFT JOIN  T_BD_STAFF c on a.FCreateUserID=c.FID
                    LEFT JOIN  T_BD_STAFF d on a.FUpdateUserID=d.FID
                    where {0} order by a.FID desc", PKFields);

                    // Columns are aliased to the model's property names so Dapper maps them
                    // directly. Provider and staff names come from LEFT JOINs and stay null when
                    // no match exists, and rows arrive newest first by FID.
                    result = conn.Query<DockingConfigurationModel>(sqlStr, JobOrderInfo).ToList();

                    return result;
                }
            }
            catch (Exception ex)
            {

                // Unlike the write methods, this one appends the original exception message to the
                // text it throws.
                throw new Exception("服务器信息异常，请联系管理员：" + ex.Message);
            }
        }

        /// <summary>
        /// 通过运单信息查对接配置
        /// </summary>
        /// <param name="wayBill"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static DockingConfigurationModel GetService(V_WayBillModel wayBill, UserSession userSession = null)
        {
            try
            {
                // A single-item list is used so Dapper expands "in @lstOrder" into a parameter
                // list for the IN clause.
                List<string> lstOrder = new List<string>() { wayBill.Id.ToString() };
                DockingConfigurationModel result = new DockingConfigurationModel();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    //1、找到这个成本单对应的运单物流号
                    string sqlStr = string.Format(@"select FNumber as Number,FTrackNO as TrackNO from T_SAL_WAYBILL WHERE FID in @lstOrder;");
                    // This query serves as an existence check: when no waybill row has this ID,
                    // the method returns null.
                    var lstTrack = conn.QueryFirstOrDefault<WayBillModel>(sqlStr, new { lstOrder });
                    if (lstTrack == null)
                    {
                        return null;
                    }
                   
                    //2找到运单对应的供应商
                    sqlStr = string.Format(@"select b.SupplierId from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id where c.FID in @lstOrder;",wayBill.Id);
                    // The waybill's channel supplier is resolved through the view. A missing
                    // supplier link yields a null SupplierId, and the method then returns null.
                    var SupplierId = conn.QueryFirstOrDefault<long?>(sqlStr, new { lstOrder });
                    if (!SupplierId.HasValue)
                    {
                        return null;
                    }
                    // The supplier becomes the provider filter and the session company becomes the
                    // company filter. QueryDockingConfiguration applies both conditions, but it
                    // skips the company condition when the company is empty.
                    DockingConfigurationModel query = new DockingConfigurationModel() {
                        LogisticsProvidersID= SupplierId.Value,
                        CompanyName= userSession.LoginCompany
                    };
                    // Because the query orders by FID descending, FirstOrDefault picks the
                    // configuration with the highest ID, or null when none matches.
                    result= QueryDockingConfiguration(query, userSession).FirstOrDefault();
                    return result;
                }
            }
            catch (Exception)
            {
                
                // Every failure, including one thrown by the nested query, ends as a null result,
                // so callers cannot tell an error from a missing configuration.
                return null;
            }
        }

      

      
    }


}
