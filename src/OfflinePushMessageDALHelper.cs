/*
 * Reads and writes offline push message rows in T_BD_OFFLINEPUSHMESSAGE with Dapper, opening a new
 * SqlConnection from ConfigHelper's connection string in each method. Insert and update column
 * lists come from CommonFunctionHelper.GetSearchFormate applied to the model, and Dapper binds the
 * model's properties as SQL parameters. After inserting, AddOfflinePushMessage looks up the
 * related customer and, depending on which identifiers that customer holds, queues an applet
 * message and sends a single push through getuiAPi. Each method rewraps any exception in a new
 * Exception with a fixed prefix.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 离线消息
    /// </summary>
    public class OfflinePushMessageDALHelper
    {
        /// <summary>
        /// 新增离线信息
        /// </summary>
        /// <param name="offlinePushMessageModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool AddOfflinePushMessage(OfflinePushMessageModel offlinePushMessageModel, UserSession userSession)
        {
            // The validation throws inside this block are also caught below, so callers see them
            // with the prefixed message.
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A null format result means there is nothing to insert, so the method stops
                    // before any SQL runs.
                    SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate(offlinePushMessageModel);
                    if (searchModel == null)
                    {
                        throw new Exception("数据不能为空");

                    }
                    // SCOPE_IDENTITY in the same batch returns the identity of the row just
                    // inserted, which becomes the int result.
                    var sql = $"insert T_BD_OFFLINEPUSHMESSAGE {searchModel.InsertField} values {searchModel.InsertValue};SELECT SCOPE_IDENTITY()";
                    int result = conn.QueryFirstOrDefault<int>(sql, offlinePushMessageModel);
                    sql = $@"select FOPENID as OpenId,FCLIENTID as ClientId,FCOMPANY as Company from T_BD_CUSTOMER where FID=@Id";
                    // The model's OpenId value is matched against the customer FID column, and
                    // only the first matching row is used; with no match no notification is sent.
                    var dynamics = conn.Query(sql, new { Id = offlinePushMessageModel.OpenId }).FirstOrDefault();
                    if (dynamics!= null)
                    {
                        // A customer with a non-blank OpenId gets an applet message built from the
                        // pushed content.
                        if (!string.IsNullOrWhiteSpace(dynamics.OpenId))
                        {
                            AppletMessageModel appletMessageModel = new AppletMessageModel();
                            appletMessageModel.Token = offlinePushMessageModel.Token;
                            appletMessageModel.templateId = "YOUR_TEMPLATE_ID";
                            appletMessageModel.openid= dynamics.OpenId;
                            appletMessageModel.Marks = offlinePushMessageModel.Content;
                            appletMessageModel.OperationDate = DateTime.Now.ToString();
                            // OrderId carries the same OpenId value that located the customer.
                            appletMessageModel.OrderId = offlinePushMessageModel.OpenId;
                            appletMessageModel.Status = "离线";
                            // ShortName is read straight from the cached company found by the
                            // customer's Company value.
                            var company = CommonCache.GetCompanyInfo(dynamics.Company);
                            appletMessageModel.CompanyName = company.ShortName;
                            appletMessageModel.Remarks = "Please contact to our customer service via system login member centre";
                            AppletMessageDALHelper.AddPushMessage(appletMessageModel, userSession);
                        }
                        // The ClientId must be non-blank and must not be the literal text "null"
                        // before a push is sent.
                        if(!string.IsNullOrWhiteSpace(dynamics.ClientId) && dynamics.ClientId != "null")
                        {
                            AppletMessageModel appletMessageModel = new AppletMessageModel();
                            appletMessageModel.ClientId = dynamics.ClientId;
                            appletMessageModel.Title = "Customer Service";
                            appletMessageModel.Boby = "Please contact to our customer service via system login member centre";
                            // The push result is kept in result1 but does not affect the return
                            // value.
                            bool result1 = getuiAPi.GeTuiPushToSingle(appletMessageModel);
                        }
                    }
                    // The return value depends only on the inserted identity. Both notifications
                    // run before this check, so they are sent whatever the result.
                    if (result > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }


            }
            catch (Exception ex)
            {

                // The original exception type is not kept; only its message is appended after the
                // prefix.
                throw new Exception("服务器信息异常请联系管理员" + ex.Message);
            }
        }

        /// <summary>
        /// 修改离线信息
        /// </summary>
        /// <param name="offlinePushMessageModel"></param>
        /// <returns></returns>
        public static bool ModifyOfflinePushMessage(OfflinePushMessageModel offlinePushMessageModel)
        {
            try
            {
                string where = " 1=1 ";
                // An OpenId is required, so the update is always limited to rows with that
                // FOPENID; the resulting condition is " 1=1 AND FOPENID=@OpenId".
                if (string.IsNullOrWhiteSpace(offlinePushMessageModel.OpenId))
                {
                    throw new Exception("请传入客户会话的OpenId");
                }
                where += "AND FOPENID=@OpenId";
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate(offlinePushMessageModel);
                if (searchModel == null)
                {
                    throw new Exception("数据不能为空");

                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Every row sharing the OpenId gets the columns listed in UpdateField.
                    var sql = $@"Update T_BD_OFFLINEPUSHMESSAGE set {searchModel.UpdateField}
                                                            where  {where};";
                    int result = conn.Execute(sql, offlinePushMessageModel);
                    // Returns true when at least one row changed, false when no row had that
                    // OpenId.
                    if (result > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }


            }
            catch (Exception ex)
            {

                throw new Exception("服务器信息异常请联系管理员" + ex.Message);
            }
        }

        /// <summary>
        /// 查询离线信息
        /// </summary>
        /// <param name="offlinePushMessageModel"></param>
        /// <returns></returns>
        public static List<OfflinePushMessageModel> QueryOfflinePushMessage(OfflinePushMessageModel offlinePushMessageModel)
        {
            try
            {
                string where = " 1=1 ";
                // The OpenId filter is optional; with a blank OpenId, rows for all OpenIds are
                // returned.
                if (!string.IsNullOrWhiteSpace(offlinePushMessageModel.OpenId))
                {
                    where = where + "and FOPENID=@OpenId";
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Convert style 20 formats the dates as yyyy-mm-dd hh:mi:ss text. Only rows
                    // whose FStatus is null or empty are returned, newest first.
                    var sql = $@"select  FID as Id,FOPENID as OpenId,FNICKNAME as NickName, FCONTENT as Content,FUSERNAME as UserName,
                                        FSCENE as Scene,Convert(nvarchar,FCREATEDATE,20) as CreateDate,Convert(nvarchar,FPUSHDATE,20) as PushDate,FSTATUS AS Status 
                                        from T_BD_OFFLINEPUSHMESSAGE where {where} and isnull(FStatus,'')='' order by FCREATEDATE desc";
                    // The parameter object carries only OpenId, the one parameter the query can
                    // reference.
                    return conn.Query<OfflinePushMessageModel>(sql, new { OpenId = offlinePushMessageModel.OpenId }).ToList();
                }


            }
            catch (Exception ex)
            {

                throw new Exception("服务器信息异常请联系管理员" + ex.Message);
            }
        }



    }
}
