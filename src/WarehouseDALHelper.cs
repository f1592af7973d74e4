/*
 * Adds, updates, enables or disables, and lists warehouse rows in T_BD_WAREHOUSE, together with
 * their links to companies in T_BD_WAREHOUSECOMPANY. Each write method first takes the
 * comma-separated company list out of the model. It then uses
 * CommonFunctionHelper.GetSearchFormate to get SQL field fragments, and runs Dapper statements
 * with the model as the parameter object. The query method moves its filter fields (staff,
 * customer, company, forbid status) out of the model into local values, and turns them into extra
 * WHERE clauses. It then returns each warehouse with its linked company ids and names joined into
 * comma lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using MIROVIA.Services.LY.Model;
using Dapper;
using MIROVIA.Services.LY.DAL.ToolClass;
using System.Data.SqlClient;
using System.Linq.Expressions;
using System.Collections.Concurrent;
using System.Web;
using MIROVIA.Services.LY.Library;
using System.Data;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Data.Odbc;
using System.IO.Compression;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Stateless static helper; every method opens its own SqlConnection from ConfigHelper and
    /// rethrows any exception to the caller.
    /// </summary>
    public class WarehouseDALHelper
    {
        #region 编辑仓库

        /// <summary>
        /// 新增仓库
        /// </summary>
        /// <param name="warehouseModel"></param>
        /// <returns></returns>
        public static bool AddWarehouse(WarehouseModel warehouseModel)
        {
            bool flag = false;
            try
            {
                // The company ids arrive as one comma string such as "3,7". The property is
                // cleared before the model goes to GetSearchFormate and to Dapper, so the raw list
                // is not used as a warehouse column.
                List<string> nCompany = new List<string>();
                if (!string.IsNullOrWhiteSpace(warehouseModel.NCompany))
                {
                    nCompany = warehouseModel.NCompany.Split(',').ToList();
                    warehouseModel.NCompany = null;
                }

                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<WarehouseModel>(warehouseModel);
                if (searchFormateModel == null)
                    throw new Exception("插入内容不能为空！");

                // Passes both the name and the Id to the duplicate check, so an insert is refused
                // when the name is already taken.
                if (CommonDALHelper.JudgeWarehouseRepeat(warehouseModel.Name, warehouseModel.Id))
                    throw new Exception($"仓库名称:{warehouseModel.Name}不允许重复，请核查！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = $@"insert T_BD_WAREHOUSE {searchFormateModel.InsertField}
                                                                values {searchFormateModel.InsertValue};SELECT SCOPE_IDENTITY();";

                    // SCOPE_IDENTITY() returns the new FID. If nothing comes back,
                    // QueryFirstOrDefault yields 0, which leaves flag false and skips the company
                    // links.
                    int warehouseId = conn.QueryFirstOrDefault<int>(sql, warehouseModel);
                    flag = warehouseId > 0;

                    //插入授权公司
                    if (flag)
                    {
                        // The insert and the link rows run on the same connection without a
                        // transaction, so the warehouse row stays even if the link insert throws.
                        sql = $@"insert T_BD_WAREHOUSECOMPANY(FWAREHOUSEID,FCOMPANYID) values";
                        if (nCompany != null && nCompany.Count > 0)
                        {
                            DynamicParameters parameters = new DynamicParameters();
                            parameters.Add("WarehouseId", warehouseId);
                            int index = 0;
                            foreach (var item in nCompany)
                            {
                                // Builds one VALUES tuple per company, for example "
                                // (@WarehouseId,@Company0), (@WarehouseId,@Company1),". Each id is
                                // bound as a separate parameter.
                                sql += $" (@WarehouseId,@Company{index}),";
                                parameters.Add($"Company{index}", item);
                                index++;
                            }
                            // Strips the trailing comma left by the loop. The insert only runs
                            // when at least one company was given.
                            sql = sql.Substring(0, sql.Length - 1);
                            conn.Execute(sql, parameters);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }


        /// <summary>
        /// 修改仓库
        /// </summary>
        /// <param name="warehouseModel"></param>
        /// <returns></returns>
        public static bool ModifyWarehouse(WarehouseModel warehouseModel)
        {
            IDbTransaction trans = null;
            bool flag = false;
            try
            {
                // Same comma-list handling as AddWarehouse. An empty or blank NCompany leaves the
                // existing company links untouched.
                List<string> nCompany = new List<string>();
                if (!string.IsNullOrWhiteSpace(warehouseModel.NCompany))
                {
                    nCompany = warehouseModel.NCompany.Split(',').ToList();
                    warehouseModel.NCompany = null;
                }

                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<WarehouseModel>(warehouseModel);
                if (searchFormateModel == null)
                    throw new Exception("更新内容不能为空！");
                // The UPDATE needs a key condition; without PKField the statement would have no
                // WHERE clause target.
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                    throw new Exception("更新时不能没有主键！");

                if (CommonDALHelper.JudgeWarehouseRepeat(warehouseModel.Name, warehouseModel.Id))
                    throw new Exception($"仓库名称:{warehouseModel.Name}不允许重复，请核查！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();

                    // The update, the link delete and the link insert share this transaction, so
                    // they are committed together.
                    trans = conn.BeginTransaction();

                    string sql = $@"Update T_BD_WAREHOUSE set {searchFormateModel.UpdateField}
                                                                where  {searchFormateModel.PKField};";
                    int result = conn.Execute(sql, warehouseModel, trans);
                    flag = result > 0;

                    //修改授权公司
                    if (flag)
                    {
                        // Reset here, then set again from the update count after the commit.
                        flag = false;
                        if (nCompany != null && nCompany.Count > 0)
                        {
                            // Syncs the links in two steps. Links whose company is no longer
                            // listed are deleted, then only the missing ones are inserted.
                            // Example: stored {1,2}, new list "2,3" deletes 1 and reads back {2}.
                            conn.Execute("delete T_BD_WAREHOUSECOMPANY where FWAREHOUSEID=@WarehouseId and FCOMPANYID not in @CompanyId;", new { WarehouseId = warehouseModel.Id, CompanyId = nCompany }, trans);

                            var temp = conn.Query<string>("select FCOMPANYID from T_BD_WAREHOUSECOMPANY where FWAREHOUSEID=@WarehouseId;", new { WarehouseId = warehouseModel.Id }, trans).ToList();

                            // Except gives the listed ids not yet stored; {2,3} minus {2} gives
                            // {3}. It also drops repeated ids in the list, so "3,3" inserts one
                            // row.
                            var result2 = nCompany.Except(temp).ToList();

                            sql = $@"insert T_BD_WAREHOUSECOMPANY(FWAREHOUSEID,FCOMPANYID) values";
                            if (result2 != null && result2.Count > 0)
                            {
                                DynamicParameters parameters = new DynamicParameters();
                                parameters.Add("WarehouseId", warehouseModel.Id);
                                int index = 0;
                                foreach (var item in result2)
                                {
                                    sql += $" (@WarehouseId,@Company{index}),";
                                    parameters.Add($"Company{index}", item);
                                    index++;
                                }
                                sql = sql.Substring(0, sql.Length - 1);
                                // Passes the transaction explicitly; Dapper on a connection with
                                // an open transaction needs it on every command.
                                conn.Execute(sql, parameters, trans);
                            }
                        }
                    }

                    // The commit also runs when the update touched no row; the method returns
                    // true only when the update touched a row and the commit has succeeded.
                    trans.Commit();
                    flag = result > 0;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }
        /// <summary>
        /// 禁用/启用仓库
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenWarehouse(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool flag = false;
            try
            {
                // Delegates entirely to CommonDALHelper.Forbidden with the warehouse table name,
                // so the enable/disable rules live there.
                flag = CommonDALHelper.Forbidden(userSession, DBTableName.Warehouse, forbiddenModel);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }

        /// <summary>
        /// 查询仓库
        /// </summary>
        /// <param name="warehouseModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<WarehouseModel> QueryWarehouse(WarehouseModel warehouseModel, UserSession userSession)
        {
            List<WarehouseModel> result = new List<WarehouseModel>();
            try
            {
                // 股份公司人员 库存对象限制为其负责仓库 20211118 start
                string _staffId = "";
                // Each filter value is copied out and then nulled on the model, so
                // GetSearchFormate only builds conditions from the remaining properties.
                if (warehouseModel.StaffId != null && warehouseModel.StaffId > 0)
                {
                    _staffId = warehouseModel.StaffId.ToString();
                    warehouseModel.StaffId = null;
                }
                string _customerId = "";
                if (warehouseModel.CustomerId != null && warehouseModel.CustomerId > 0)
                {
                    _customerId = warehouseModel.CustomerId.ToString();
                    warehouseModel.CustomerId = null;
                }
                // 股份公司人员 库存对象限制为其负责仓库 20211118 end

                long _companyId = 0;
                // Kept before nulling, because the value 99999 selects a different branch below
                // and is not used as a company id.
                long? originalCompanyId = warehouseModel.CompanyId;
                if (warehouseModel.CompanyId != null && warehouseModel.CompanyId >= 1)
                {
                    _companyId = Convert.ToInt64(warehouseModel.CompanyId);
                    warehouseModel.CompanyId = null;
                }

                string forbidStatus = "";
                if (!string.IsNullOrWhiteSpace(warehouseModel.ForbidStatus))
                {
                    forbidStatus = warehouseModel.ForbidStatus;
                    warehouseModel.ForbidStatus = null;
                }

                SearchFormateModel searchForm = CommonFunctionHelper.GetSearchFormate<WarehouseModel>(warehouseModel);
                string queryCondition = " 1=1 ";
                // QueryField is prefixed with "a.F" to address the warehouse alias. The PK case
                // binds @Id from the model at execution.
                if (!string.IsNullOrWhiteSpace(searchForm.QueryField))
                    queryCondition += $" and  a.F{searchForm.QueryField}";
                if (!string.IsNullOrWhiteSpace(searchForm.PKField))
                {
                    queryCondition += $" and a.FId=@Id";
                }

                //禁用状态
                if (!string.IsNullOrWhiteSpace(forbidStatus))
                {
                    // Only "0" or "1" add a filter, which keeps the inlined value to those two
                    // literals. Any other non-blank value adds no status filter at all.
                    if (forbidStatus == "0" || forbidStatus=="1")
                    {
                        queryCondition += $" and a.FForbidStatus = {forbidStatus} ";
                    }
                }
                else {
                    // With no status given, only rows with FForbidStatus 0 are returned.
                    queryCondition += $" and a.FForbidStatus = 0 ";
                }


                // 查询条件增加公司 20210831 start
                if (_companyId > 0 && _companyId != 99999)
                {
                    // Limits results to warehouses linked to this company through
                    // T_BD_WAREHOUSECOMPANY.
                    queryCondition += $" and a.FId in (select FWAREHOUSEID from T_BD_WAREHOUSECOMPANY where FCOMPANYID={_companyId})";
                }
                // 股份公司人员 库存对象限制为其负责仓库 20211118 start
                else if(originalCompanyId == 99999)
                {
                    // For 99999, the current user's staff row supplies FSTOCK, a comma list of
                    // warehouse ids. If no staff row is found, no warehouse restriction is added.
                    DataTable dt = SqlHelper.Query("select * from T_BD_STAFF where fid=" + userSession.UserId).Tables[0];
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Doubles single quotes and then quotes each item. FSTOCK "5,8" becomes
                        // "5','8", giving a.FID in('5','8').
                        var repairCenterIds = dt.Rows[0]["FSTOCK"].ToString().Replace("'", "''").Replace(",", "','");
                        queryCondition += " and a.FID in('" + repairCenterIds + "')";
                    }
                }
                // 查询条件增加公司 20210831 end

                if (!string.IsNullOrWhiteSpace(warehouseModel.Keywords))
                {
                    // Wraps the keywords for a LIKE match; the helper appends its condition to
                    // queryCondition through the ref argument.
                    warehouseModel.Keywords = string.Format("%{0}%", warehouseModel.Keywords);
                    string condition = CommonFunctionDALHelper.GetKeywordsSearchCondition(warehouseModel.FormNO, ref queryCondition);
                }

                // 客户权限判断 20210831 start
                if (!string.IsNullOrWhiteSpace(_customerId))
                {
                    // Restricts to warehouses linked to the company recorded on the customer's
                    // FCompany.
                    queryCondition += $" and a.FId in (select FWAREHOUSEID from T_BD_WAREHOUSECOMPANY where FCOMPANYID=(select FCompany from T_BD_CUSTOMER where FId={_customerId})) ";
                }
                // 20210831 end

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The derived table groups links per warehouse. FOR XML PATH concatenates
                    // ",3,7" and STUFF removes the leading comma, giving "3,7" and the matching
                    // company names. Warehouses without links get null lists through the left
                    // join.
                    string sql = $@"select a.FID Id,a.FNUMBER Number, a.FENAME EName,a.FNAME Name,FREMARK Remark,FForbidStatus ForbidStatus
                                                ,Convert(nvarchar,a.FCREATEDATE,20) CreateDate,NCompany,NCompanyName,FSEQ Seq
                                                from T_BD_WAREHOUSE a left join (select FWAREHOUSEID
                                                ,NCompany = STUFF((select ','+CONVERT(varchar,FCOMPANYID) from dbo.T_BD_WAREHOUSECOMPANY b where a.FWAREHOUSEID = b.FWAREHOUSEID  for xml path('')),1,1,'')
                                                ,NCompanyName = STUFF((select ','+c.FCOMPANYNAME from dbo.T_BD_WAREHOUSECOMPANY b left join T_BD_COMPANY c on c.FID=b.FCOMPANYID where a.FWAREHOUSEID = b.FWAREHOUSEID  for xml path('')),1,1,'')
                                                from dbo.T_BD_WAREHOUSECOMPANY a  group by FWAREHOUSEID ) c on c.FWAREHOUSEID=a.FId
                                                               where  {queryCondition} order by a.FSEQ;";
                    // The model is the parameter source, so @Id and any keyword parameters are
                    // taken from its properties.
                    result = conn.Query<WarehouseModel>(sql, warehouseModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// A log4net logger looked up by name, held in a static field so it is obtained once for
        /// the type.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");
    }
}
