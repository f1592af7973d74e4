/*
 * Provides static add, update, delete and query operations for activity records. Each call opens
 * its own SqlConnection from ConfigHelper and runs Dapper commands, writing to T_BD_ACTIVITY and
 * reading from the V_BD_ACTIVITY view. Insert and update statements are built from the column and
 * value fragments that CommonFunctionHelper.GetSearchFormate derives from the model, and the model
 * is the Dapper parameter object for the placeholders in them. Both query methods can narrow
 * results by the company list in the caller's UserSession. Every method logs a caught exception
 * through the shared logger and throws again, so a failure reaches the caller as an exception
 * rather than a false return.
 */
using Dapper;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 活动数据访问助手对象
    /// </summary>
    public class ActivityDALHelper
    {
        /// <summary>
        /// Shared by every method of the class; it is resolved once from the log4net logger named
        /// "logger".
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 添加活动
        /// </summary>
        /// <param name="activityModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool AddActivity(ActivityModel activityModel, UserSession userSession)
        {
            // Adds one activity after requiring a business type and confirming that no row with
            // the same BizType exists for any of the listed company ids. It returns true on
            // success, and every failure, including these validations, is logged and rethrown in a
            // new Exception.
            try
            {
                // The helper turns the model into insert field and value fragments; a null result
                // is treated as empty input and rejected.
                var searchModel = CommonFunctionHelper.GetSearchFormate(activityModel);
                if (searchModel == null)
                {
                    throw (new Exception("数据不能为空"));
                }

                //因为一个业务类型，只能允许存在一个活动（类似全屏图片广告)
                if (!activityModel.BizType.HasText())
                {
                    throw (new Exception("业务类型不能为空"));
                }
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // CompanyId may hold several ids separated by commas. Quotes are doubled and
                    // each comma becomes ',' so that CompanyId A01,B02 yields in('A01','B02'). A
                    // null CompanyId fails here and surfaces through the catch block below.
                    string querySql = $@"Select 1 From T_BD_ACTIVITY
                                                  Where FBizType = @BizType and FCOMPANYID in('{activityModel.CompanyId.Replace("'", "''").Replace(",", "','")}') ;";
                    // Only the row count matters, because the selected constant maps to no model
                    // property.
                    var oldActivityList = conn.Query<ActivityModel>(querySql, activityModel).ToList();

                    //增加业务验证
                    if (oldActivityList != null && oldActivityList.Count > 0)
                    {
                        throw (new Exception("只能存在一条业务类型为" + activityModel.BizType + "的记录，新增失败!"));
                    }

                    // SCOPE_IDENTITY returns the identity value created by this insert in the same
                    // batch, and that value is read back as the new id. Dapper fills any @
                    // parameters in the value fragment from the model's properties.
                    string insertSQL = $"insert T_BD_ACTIVITY {searchModel.InsertField} values {searchModel.InsertValue};SELECT SCOPE_IDENTITY()";
                    var id = conn.QueryFirstOrDefault<int>(insertSQL, activityModel);
                    // QueryFirstOrDefault gives 0 when no row comes back, so a zero id counts as a
                    // failed insert.
                    if (id == 0)
                    {
                        logger.Error("Insert Activity result 0 , SQL: " + insertSQL);
                        throw (new Exception("Insert Activity not succes, result 0"));
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                ActivityDALHelper.logger.Error("Catch error: ", ex);
                // Concatenating ex calls its ToString, so the message carries the original type,
                // message and stack trace as plain text.
                throw(new Exception("插入Activity发生异常,Error:"+ex));
            }
        }

        /// <summary>
        /// 更新活动
        /// </summary>
        /// <param name="activityModel"></param>
        /// <returns></returns>
        public static bool ModifyActivity(ActivityModel activityModel)
        {
            // Updates the activity selected by the key condition from GetSearchFormate, inside a
            // transaction on one connection. It returns true when at least one row changed;
            // otherwise it logs the SQL and throws.
            IDbTransaction trans = null;
            try
            {
                var searchModel = CommonFunctionHelper.GetSearchFormate(activityModel);
                if (searchModel == null) throw (new Exception("数据不能为空"));

                // Without a key fragment nothing would follow the WHERE keyword, so a missing
                // PKField is rejected before any connection opens.
                if (string.IsNullOrWhiteSpace(searchModel.PKField)) throw (new Exception("更新时不能没有主键！"));

                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // SqlConnection.BeginTransaction requires an open connection, so the
                    // connection is opened explicitly here.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();
                    string updateSQL = $@"Update T_BD_Activity set {searchModel.UpdateField}
                                                            where  {searchModel.PKField};";
                    var row = conn.Execute(updateSQL, activityModel, trans);
                    trans.Commit();
                    // Zero rows means no record matched the key. That case is logged with the SQL
                    // and then rewrapped by the catch block below.
                    if (row > 0)
                    {
                        return true;
                    }
                    else
                    {
                        logger.Error("Update record error,SQL: " + updateSQL);
                        throw (new Exception("更新失败,SQL:" + updateSQL));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Catch an error ", ex);
                // Only ex.Message reaches the new exception, whereas AddActivity embeds the full
                // exception text.
                throw (new Exception("更新失败,error:" + ex.Message));
            }
        }

        /// <summary>
        /// 删除活动
        /// </summary>
        /// <param name="activityModel"></param>
        /// <returns></returns>
        public static bool DeleteActivity(ActivityModel activityModel)
        {
            // Deletes one activity by FID in a transaction. It returns true when a row was removed
            // and throws in every other case.
            IDbTransaction trans = null;
            try
            {
                if (activityModel == null)
                {
                    throw (new Exception("数据不能为空"));
                }

                // A null or negative Id is rejected. Zero passes this check and, if no row has FID
                // 0, it fails later as a zero-row delete.
                if (activityModel.Id == null || activityModel.Id < 0)
                {
                    throw (new Exception("删除时不能没有主键！"));
                }

                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();
                    // The numeric Id is written directly into the statement text, so the statement
                    // has no @ placeholders for the model to fill.
                    var deletSQL = $@"Delete T_BD_Activity where FID = {activityModel.Id};";
                    var row = conn.Execute(deletSQL, activityModel, trans);
                    trans.Commit();
                    if (row > 0)
                    {
                        return true;
                    }
                    else
                    {
                        logger.Error("Delete record error,SQL: " + deletSQL);
                        throw (new Exception("删除失败,SQL:" + deletSQL));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Catch an error ", ex);
                throw (new Exception("删除失败,error:" + ex.Message));
            }
        }

        /// <summary>
        /// 查找活动信息
        /// </summary>
        /// <param name="activityModel"></param>
        /// <param name="userSession">用户登录信息，如果不为null,将会按照用户登录信息进行数据过滤</param>
        /// <returns></returns>
        public static List<ActivityModel> QueryActivity(ActivityModel activityModel, UserSession userSession)
        {
            // Builds a WHERE clause from the model and the session, runs it against V_BD_ACTIVITY
            // and returns the matches with the highest id first. When nothing matches, the result
            // is an empty list.
            List<ActivityModel> activityModels = new List<ActivityModel>();
            try
            {
                var searchModel = CommonFunctionHelper.GetSearchFormate(activityModel);
                // Starting with 1=1 lets each later condition be appended with a leading "and".
                string andWhere = " 1=1 ";
                //针对按照ID查询的场瑞，添加特殊的处理
                if (!string.IsNullOrWhiteSpace(searchModel.PKField))
                {
                    // Only one branch runs, so a key query binds @Id from the model and ignores
                    // the other filled properties.
                    andWhere += string.Format(" and Id=@Id");
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(searchModel.QueryField))
                    {
                        andWhere += " and " + searchModel.QueryField;
                    }
                }

                //限制只能看到对应公司下的数据（如果是集团总部登录，那么能看到所有公司经理数据，这里约定才有管理员才能看)
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    // For the group-headquarters login, rows are limited to the session's
                    // AllCompany list. For example, "A, B" becomes CompanyId in ('A','B') after
                    // each entry is trimmed and its quotes are doubled.
                    if (userSession.LoginCompany == "示例集团")
                    {
                        var allCompanyStr = string.Join(",", userSession.AllCompany.Split(new char[] { ',' }).Select(c => "'" + c.Trim().Replace("'", "''") + "'"));
                        andWhere += string.Format(" and CompanyId in ({0}) ", allCompanyStr);
                    }
                    //业务约定：只有管理员才能看所有公司
                    if (userSession.PostName != "管理员" )
                    {
                        //过滤数据中被选择一个公司，那么就可以查看到
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                        {
                            // Non-administrators also get one LIKE test per company, joined with
                            // OR. Wrapping the stored CompanyId in commas lets a row whose
                            // CompanyId is "A,B" match company B, because ",A,B," LIKE "%,B,%". A
                            // headquarters login that is not an administrator gets both this
                            // filter and the IN filter.
                            string[] companys = userSession.AllCompany.Split(new char[] { ',' });
                            List<string> companyStr = new List<string>();
                            foreach (var item in companys)
                            {
                                companyStr.Add("',' + CompanyId + ',' LIKE '%,' + '" + item.Replace("'", "''") + "' + ',%'");
                            }
                            andWhere += " AND (" + string.Join(" OR ", companyStr) + ")";
                        }
                    }
                }

                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string querySql = $@"Select ShortName,
                                                     Id, Title,	Summary, Content,PicUrl, PicThumb,BizType,Remarks
                                                    ,ModifierId, ModifyDate,CreaterId ,CreateDate, OriginalLink,
                                                    CompanyId,CompanyName
                                                   From V_BD_ACTIVITY
                                                  Where {andWhere} order by ID desc;";
                    // The model is the parameter object, so it supplies @Id and any @ names that
                    // appear inside QueryField.
                    activityModels = conn.Query<ActivityModel>(querySql, activityModel).ToList();
                }
            }
            catch (Exception ex)
            {
                ActivityDALHelper.logger.Error("Catch error: ", ex);
                throw ex;
            }
            return activityModels;
        }

        /// <summary>
        /// 按照服务链接类型，查询服务链接
        /// </summary>
        /// <returns></returns>
        public static List<ActivityModel> QueryServiceLinksByType(ServiceLinkQueryCondition queryCondition, UserSession userSession)
        {
            // Returns activities whose BizType is in the requested list, limited to the session's
            // companies when a company list is present, with the highest id first. A missing or
            // empty BizTypes list is rejected.
            List<ActivityModel> activityModels = new List<ActivityModel>();
            try
            {
                if (queryCondition.BizTypes == null || queryCondition.BizTypes.Count == 0)
                {
                    throw (new Exception("没有检测到查询条件：业务类型 BizTypes"));
                }

                string inBizType = "";
                // Each type is quoted with its single quotes doubled and followed by a comma, so
                // [X, Y] builds 'X','Y', and the trailing comma is removed below. A null entry
                // becomes the empty literal ''.
                for (int i = 0; i < queryCondition.BizTypes.Count; i++)
                {
                    var item = queryCondition.BizTypes[i];
                    inBizType =inBizType+ $"'{item?.Replace("'", "''")}',";
                }
                if(inBizType.EndsWith(","))
                {
                    inBizType = inBizType.Substring(0, inBizType.Length - 1);
                }

                string andWhere = $"BizType in ({inBizType})";
                //只想看到自己公司下的（注册公司:和自己检查当前公司) 
                //其中首页链接（配置各个公司，没有这个可能在部分公司没有显示效果）
                //付款、担保登录链接，配置公司录入时，对应的公司（比如说02 ，选择广州)
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    // This is the same comma-wrapped LIKE test as in QueryActivity, but here it
                    // applies to every session that has a company list, whatever the login company
                    // or post.
                    string[] companys = userSession.AllCompany.Split(new char[] { ',' });
                    List<string> companyStr = new List<string>();
                    foreach (var item in companys)
                    {
                        companyStr.Add("',' + CompanyId + ',' LIKE '%,' + '" + item.Replace("'", "''") + "' + ',%'");
                    }
                    andWhere += " AND (" + string.Join(" OR ", companyStr) + ")"; 
                }

                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string querySql = $@"Select 
                                                     Id, Title,	Summary, Content,PicUrl, PicThumb,BizType,Remarks
                                                    ,ModifierId, ModifyDate,CreaterId ,CreateDate, OriginalLink
                                                    ,CompanyId,CompanyName
                                                   From V_BD_ACTIVITY
                                                  Where {andWhere} order by ID desc;";
                    // The WHERE clause holds every value as a literal, so the statement has no @
                    // placeholders to bind.
                    activityModels = conn.Query<ActivityModel>(querySql, "").ToList();
                }
            }
            catch (Exception ex)
            {
                ActivityDALHelper.logger.Error("QueryServiceLinks catch an error ", ex);
                throw ex;
            }
            return activityModels;
        }
    }
}
