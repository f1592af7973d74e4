/*
 * Reads and updates receivable bills with Dapper over SQL Server, each method opening its own
 * connection from ConfigHelper's connection string. QueryReceivable builds a WHERE clause from the
 * model's search format plus helper-appended conditions and reads the V_AR_Receivable view.
 * QueryReceivableDetail loads one header from that view and then its entry lines from
 * V_AR_ReceivableEntry on the same connection. ModifyReceivable writes to the T_AR_RECEIVABLE
 * table using the model's update and key fragments. Errors are caught and rethrown to the caller,
 * and no state is shared between calls.
 */
using Dapper;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System;
using System.Data.SqlClient;


namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 应收
    /// </summary>
    public class ReceivableDALHelper
    {
        /// <summary>
        /// 查询应收账单
        /// </summary>
        /// <param name="v_ReceivableModel"></param>
        /// <returns></returns>
        public static List<V_ReceivableModel> QueryReceivable(V_ReceivableModel v_ReceivableModel)
        {
            List<V_ReceivableModel> rtnValue = new List<V_ReceivableModel>();
            try
            {
                // The search format supplies the key, query and update SQL fragments that the
                // methods below splice into their statements.
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate<V_ReceivableModel>(v_ReceivableModel);
                // Starting with "1=1" lets every later condition be appended uniformly as " and
                // ...".
                string queryCondition = " 1=1 ";
                // A filled key takes precedence, so QueryField is ignored and the lookup narrows
                // to Id=@Id.
                if (!string.IsNullOrWhiteSpace(searchModel.PKField))
                {
                    queryCondition += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchModel.QueryField)) queryCondition += " and " + searchModel.QueryField;
                //关键字
                if (!string.IsNullOrWhiteSpace(v_ReceivableModel.Keywords))
                {
                    // The keyword is wrapped in % on the model itself so that, once Dapper binds
                    // the model's properties, a LIKE condition matches it anywhere in the text,
                    // e.g. "AB" becomes "%AB%".
                    v_ReceivableModel.Keywords = string.Format("%{0}%", v_ReceivableModel.Keywords);
                    // The helper appends the keyword condition for this form to queryCondition
                    // through the ref parameter.
                    string sqlOrder2 = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryReceivable, ref queryCondition);

                }

                // Appends a default status filter keyed by the form number, again by ref, so it is
                // applied after the key or query and keyword conditions.
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_ReceivableModel.FormNO, ref queryCondition);

                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"select 
                                                                Id,Number,ContainerNumber,CustomerId,CustomerName,PortId,ShippingMarksId,ShippingMarksInfo,QTY,Volume
                                                                ,Weight,Freight,Tax,ExtrasAmount,DeliveryCharge,PackingCharge,SpecialOperationFee,StockId,ShippingChannelId
                                                                ,PayCharge,TotalAmount,Remarks,Status,ShippingMethodId,ShippingMethodName
                                                                from V_AR_Receivable
                                                                where  {0};", queryCondition);
                    // Dapper binds @-parameters in the assembled clause from same-named properties
                    // of the passed model.
                    rtnValue = con.Query<V_ReceivableModel>(sql, v_ReceivableModel).ToList();
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            finally
            {
            }
            return rtnValue;
        }

        /// <summary>
        /// 查询应收账单详情
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static ReceivableModel QueryReceivableDetail(string Id)
        {
            ReceivableModel rtnValue = new ReceivableModel();
            try
            {
                // Empty input and "0" (compared case-insensitively) are rejected before any
                // connection is opened.
                if (string.IsNullOrWhiteSpace(Id) || string.Compare(Id, "0",true) == 0) throw new Exception("传入参数不对，请核查！");
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"select 
                                                                Id,Number,ContainerNumber,CustomerId,CustomerName,PortId,ShippingMarksId,ShippingMarksInfo,QTY,Volume
                                                                ,Weight,Freight,Tax,ExtrasAmount,DeliveryCharge,PackingCharge,SpecialOperationFee,StockId,ShippingChannelId
                                                                ,PayCharge,TotalAmount,Remarks,Status,ShippingMethodId,ShippingMethodName
                                                                from V_AR_Receivable
                                                                where  Id=@ARId;");
                    // FirstOrDefault yields null when no row has this Id, replacing the preset
                    // instance, so callers can receive null.
                    rtnValue = con.Query<ReceivableModel>(sql, new { ARId=Id }).FirstOrDefault();

                    // Entry lines are only loaded when the header exists.
                    if (rtnValue != null)
                    {
                        rtnValue.EntityCollection = new List<ReceivableEntryModel>();
                        sql = string.Format(@"select Id,WayBillNumber,WayBillId,Volume,Weight,QTY,GoodsName,Remarks,InstockDate
                                                            from V_AR_ReceivableEntry
                                                            where ARId=@Id;");
                        // Entries are linked to the header by ARId equal to the header's Id.
                        rtnValue.EntityCollection = con.Query<ReceivableEntryModel>(sql, new { Id = Id}).ToList();
                    }
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            finally
            {
            }
            return rtnValue;
        }

        /// <summary>
        /// 修改应收账单
        /// </summary>
        /// <param name="receivableModel"></param>
        /// <returns></returns>
        public static bool ModifyReceivable(ReceivableModel receivableModel)
        {
            bool rtnValue = false;
            try
            {
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate<ReceivableModel>(receivableModel);
                // A null search format means there is nothing to update.
                if (searchModel==null) throw new Exception("更新内容不能为空！");
                // Without a key fragment the UPDATE would have no row restriction, so it is
                // refused.
                if (string.IsNullOrWhiteSpace(searchModel.PKField)) throw new Exception("更新时不能没有主键！");
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // UpdateField supplies the SET list and PKField the WHERE condition, with
                    // their parameters bound from receivableModel's properties.
                    string sql = string.Format(@"Update T_AR_RECEIVABLE set {0}
                                                                where  {1};",searchModel.UpdateField, searchModel.PKField);
                    int result = con.Execute(sql, receivableModel);
                    // Any affected row counts as success; zero rows, for example an unmatched key,
                    // returns false rather than throwing.
                    rtnValue = result > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            finally
            {
            }
            return rtnValue;
        }


    }
}
