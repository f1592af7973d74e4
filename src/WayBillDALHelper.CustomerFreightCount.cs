/*
 * Counts records per customer, either waybills in shipping states or account statements, and
 * returns one row per customer with its number, name, id and count. A status code on the model
 * selects receivable and statement filters, the keyword and company scope are added, and the
 * clause is rewritten onto the customer table alias. The SQL is then run through Dapper, which
 * binds parameters from the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Data.SqlClient;
using Dapper;
using NPOI.XSSF.UserModel;
namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 运单数据层
    /// </summary>
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 查询客户的单数
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static List<CustomerFeightCount> QueryCustoemrFreightCount(UserSession userSession, CustomerModel customerModel)
        {
            List<CustomerFeightCount> lstResult = new List<CustomerFeightCount>();
            try
            {
                //10235 客户单数统计报表页面过滤条件:待更新运费(按运单数统计)、待付款、待生成账单三种状态，带出3种状态下分别对应的客户运单数和客户账单数
                string sWhereStatus = "";
                // The form code maps to a status label: DSCYF gives 待更新运费, DSH gives 待付款, DSCZD
                // gives 待生成账单. Any other code, including DZD, leaves the label empty, so no status
                // filter is added.
                if (customerModel != null && !string.IsNullOrWhiteSpace(customerModel.FormNO))
                {
                    if (customerModel.FormNO == "DSCYF")
                    {
                        sWhereStatus = "待更新运费";
                    }
                    else if (customerModel.FormNO == "DSH")
                    {
                        sWhereStatus = "待付款";
                    }
                    else if (customerModel.FormNO == "DSCZD")
                    {
                        sWhereStatus = "待生成账单";
                    }
                }
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate(customerModel);
                string strWhere = " 1=1 ";
          
                if (!string.IsNullOrWhiteSpace(searchModel.PKField))
                {
                    // Written against alias a, which the later rewrite turns into t4.FId.
                    strWhere += string.Format(" and a.Id=@Id");
                }
                if (!string.IsNullOrWhiteSpace(customerModel.Keywords))
                {
                    // The caller's model is changed in place, for example abc becomes %abc%, so
                    // that the like filter matches anywhere in the customer name or number.
                    customerModel.Keywords =string.Format("%{0}%",customerModel.Keywords);
                    strWhere += " and (t4.FNAME like @Keywords or t4.FNUMBER like @Keywords)";
                }
                if (!string.IsNullOrWhiteSpace(sWhereStatus))
                {
                    if (sWhereStatus == "待更新运费")
                    {
                        // Waiting for freight means the waybill has neither a receivable (t14) nor
                        // a statement (t17).
                        strWhere += string.Format(" and isnull(t14.FId,0)=0 and isnull(t17.FId,0)=0");
                    }
                    else
                    {
                        string strWhereRece = "";
                        if (sWhereStatus == "待付款")
                        {
                            // Waiting for payment means a receivable exists, no statement exists,
                            // and the receivable's audit status is 0 or null.
                            strWhereRece = string.Format("and isnull(t14.FAUDITSTATUS,'0')='0'");
                            strWhere += string.Format(" and isnull(t14.FId,0)>0 and isnull(t17.FId,0)=0 {0}", strWhereRece);
                        }
                        else if (sWhereStatus == "待生成账单")
                        {
                            // Waiting for a bill differs from waiting for payment only in
                            // requiring audit status 1.
                            strWhereRece = string.Format("and isnull(t14.FAUDITSTATUS,'0')='1'");
                            strWhere += string.Format(" and isnull(t14.FId,0)>0 and isnull(t17.FId,0)=0 {0}", strWhereRece);
                        }
                    }
                }
                //是否受SAAS公司范围
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    // AllCompany is inserted as text into the in list, so it must already be a
                    // comma-separated list of SQL values.
                    strWhere += string.Format(" and a.Company in ({0}) ", userSession.AllCompany);
                }
                string Connectstring = ConfigHelper.GetDBConnectionValue();
                using (SqlConnection connection = new SqlConnection(Connectstring))
                {
                    string strQuerySql = "";
                    //10217 账单和运单客户取值不一致，统一取同一个客户id
                    strWhere = strWhere.Replace("a.", "t4.F");
                    // DZD counts statements from T_AR_STATEMENT instead of waybills, and the case
                    // of the code is ignored.
                    if (!string.IsNullOrWhiteSpace(customerModel.FormNO) && customerModel.FormNO.ToUpper()== "DZD")
                    {
                        strWhere = strWhere.Replace("t4.FCustomerName", "t4.FNAME");
                        strWhere = strWhere.Replace("t4.FCompanyId", "t4.FCompany");
                        // ToLong on the salesperson id must return above 0 before a filter is
                        // added. In this branch the filter uses the customer's own FSALEERID
                        // column.
                        if (customerModel.SaleerId.ToLong() > 0)
                        {
                            strWhere += string.Format(" and t4.FSALEERID = @SaleerId", customerModel.SaleerId);
                        }
                        strQuerySql = string.Format(@"select max(isnull(t4.FNUMBER,'无')) as CustomerNumber, max(isnull(t4.FNAME,'无')) as Number
                                    ,t1.FCustomerId as CustomerId ,Count(t1.FId) Count
                                            from T_AR_STATEMENT t1  left join T_BD_CUSTOMER t4 on t1.FCUSTOMERID=t4.FID
                                            left join T_BD_CURRENCY t5 on t1.FCURRENCYID = t5.FID
                                             where  {0}  group by t1.FCUSTOMERId ", strWhere);
                    }
                    else
                    {
                        // For waybills the salesperson filter is on the waybill's FSALERID column,
                        // not the customer's.
                        if (customerModel.SaleerId.ToLong() > 0)
                        {
                            strWhere += string.Format(" and t1.FSALERID = @SaleerId", customerModel.SaleerId);
                        }
                        //BUG 9469 客户单数统计查询速度慢，按漏斗规则取运单数据
                        strQuerySql = string.Format(@"select  max(isnull(t4.FNUMBER,'无')) as CustomerNumber, max(isnull(t4.FNAME,'无')) as Number
                                    ,t1.FCustomerId as CustomerId ,Count(t1.FId) Count from T_SAL_WAYBILL t1 
                                    left join T_BD_CUSTOMER t4 on t1.FCUSTOMERID=t4.FID 
                                  
									left join T_AR_RECEIVABLE t14 on t1.FID=t14.FWAYBILLID
									left join T_AR_STATEMENTRECEIVABLE t16 on t16.FRECEIVABLEID=t14.FId
									left join T_AR_STATEMENT t17 on t17.FID=t16.FSTATEMENTID
                                    where  {0}  and t1.FStatus in ('待出货','部分出货','已出货', '待转大包', '已转大包','已签收','已扣货')
		                            and isnull(t1.FCUstomerID,0)>0 group by t1.FCUSTOMERId 
                                    order by Count desc;", strWhere);
                    }
                    // Dapper fills @Id, @Keywords and @SaleerId from the customerModel properties
                    // with matching names, and maps the aliased columns onto CustomerFeightCount.
                    lstResult = connection.Query<CustomerFeightCount>(strQuerySql, customerModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }



    }
}
