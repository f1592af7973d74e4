/*
 * Counts and maintains receivables tied to containers. It counts receivables or statements per
 * customer, lists one container's receivables, deletes a container's receivables when none are on
 * a statement, and inserts or updates receivables in batches. The count query builds its WHERE
 * text from fixed fragments chosen by FormNO, keywords, company lists and saleer, then rewrites
 * alias prefixes and picks either a statement query or a receivable query. The batch save first
 * fetches snapshots from WayBillDALHelper for the incoming Ids and does not write any row that has
 * one. It then updates or inserts each remaining row on its own connection, and a saved row may
 * add one derived receivable for the same container.
 */
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace MIROVIA.Services.LY.DAL
{
	public partial class ContainerDALHelper
	{
        /// <summary>
        /// Returns one row per customer (statement path) or per customer and container (receivable
        /// path), each with a count. customerModel must not be null, because Keywords and SaleerId
        /// are read without a null check.
        /// </summary>
        public static List<CustomerFeightCount> QueryCustoemrFreightCount(UserSession userSession,CustomerModel customerModel)
        {
            List<CustomerFeightCount> list = new List<CustomerFeightCount>();
            try
            {

                // Only the three codes below set a status. Any other FormNO, including DZD, leaves
                // it empty, so no status filter is added.
                string status = "";
                if (customerModel != null && !string.IsNullOrWhiteSpace(customerModel.FormNO))
                {
                    if (customerModel.FormNO == "DSCYF")
                    {
                        status = "待生成运费";
                    }
                    else if (customerModel.FormNO == "DSH")
                    {
                        status = "待审核";
                    }
                    else if (customerModel.FormNO == "DSCZD")
                    {
                        status = "待生成账单";
                    }
                }
                // search.PKField is only tested for emptiness here; the filter itself binds @Id
                // from the model through the parameters built next.
                SearchFormateModel search = CommonFunctionHelper.GetSearchFormate(customerModel);
                // Parameters come from the model's properties, so names such as @Id and @Keywords
                // in the filter resolve to model values.
                DynamicParameters parameters = new DynamicParameters(customerModel);
                string whereString = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(search.PKField))
                {
                    whereString += string.Format(" and sc.FId=@Id");
                }

                if (!string.IsNullOrWhiteSpace(customerModel.Keywords))
                {
                    // Wraps the keyword in % so LIKE matches it anywhere in the customer name; for
                    // example abc becomes %abc%. This changes the caller's model.
                    customerModel.Keywords =string.Format("%{0}%",customerModel.Keywords);
                    whereString += string.Format(" and t4.FNAME like @Keywords");
                }
                // t14 is the receivable and t17 the statement reached through
                // T_AR_STATEMENTRECEIVABLE. Every status requires that no statement be linked
                // (t17.FId null or 0).
                if (!string.IsNullOrWhiteSpace(status))
                {
                    if (status == "待生成运费")
                    {
                        // This condition starts with its own space, so it can follow any earlier
                        // fragment.
                        whereString += string.Format(" and isnull(t14.FAMOUNT,0)=0  and isnull(t17.FId,0)=0", status);
                    }
                    else
                    {
                        // The other two statuses both need an existing receivable with a non-zero
                        // amount and no statement. They differ only in audit status, '0' versus
                        // '1', and a null audit status counts as '0'.
                        string whereAudit = "";
                        if (status == "待审核")
                        {
                            whereAudit = string.Format("and isnull(t14.FAUDITSTATUS,'0')='0' and isnull(t14.FAMOUNT,0)!=0 ");
                            // The {0} slot follows a space, so whereAudit can begin directly with
                            // and.
                            whereString += string.Format(" and isnull(t14.FId,0)>0 and isnull(t17.FId,0)=0 {0}", whereAudit);
                        }
                        else if (status == "待生成账单")
                        {
                            whereAudit = string.Format("and isnull(t14.FAUDITSTATUS,'0')='1' and isnull(t14.FAMOUNT,0)!=0 ");
                            whereString += string.Format(" and isnull(t14.FId,0)>0 and isnull(t17.FId,0)=0 {0}", whereAudit);
                        }
                    }
                }
                // Company is a comma list that Dapper expands into an IN list. If the session's
                // company filter below also applies, a company must pass both filters.
                if (!string.IsNullOrWhiteSpace(customerModel.Company))
                {
                    parameters.Add("CompanyIdList", SplitCompanyIdList(customerModel.Company));
                    whereString += " and sc.FCompanyId in @CompanyIdList ";
                }
                // This adds to the requested company filter rather than replacing it. A null
                // session or a blank AllCompany skips it.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    parameters.Add("AllCompanyIdList", SplitCompanyIdList(userSession.AllCompany));
                    whereString += " and sc.FCompanyId in @AllCompanyIdList ";
                }
                // SaleerId is written into the text as a number; a null or non-positive value adds
                // no filter.
                if (customerModel.SaleerId != null && customerModel.SaleerId > 0)
                {
                    whereString += string.Format(" and t4.FSaleerId in ({0}) ", customerModel.SaleerId);
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    // Any a. in the filter text becomes t4.F, even where it is part of a longer
                    // word, so new fragments must avoid that substring.
                    whereString = whereString.Replace("a.", "t4.F");
                    // DZD switches to counting statements per customer. That query has no sc
                    // alias, so company filters are redirected to t4.FCompany.
                    if (!string.IsNullOrWhiteSpace(customerModel.FormNO) &&
                    customerModel.FormNO.ToUpper() == "DZD")
                    {
                        whereString = whereString.Replace("t4.FCustomerName", "t4.FNAME");
                        whereString = whereString.Replace("sc.FCompanyId", "t4.FCompany");
                        // Number carries the customer name, not the customer number. max()
                        // satisfies GROUP BY, since t4 is joined on the grouped customer Id and so
                        // does not vary within a group.
                        sql = string.Format(@"select max(isnull(t4.FNUMBER,'无')) as CustomerNumber, max(isnull(t4.FNAME,'无')) as Number
                                    ,t1.FCustomerId as CustomerId ,Count(t1.FId) Count
                                            from T_AR_STATEMENT t1  left join T_BD_CUSTOMER t4 on t1.FCUSTOMERID=t4.FID
                                            left join T_BD_CURRENCY t5 on t1.FCURRENCYID = t5.FID
                                             where  {0}  group by t1.FCUSTOMERId ", whereString);
                    }
                    else
                    {
                        // Grouping by customer and container returns a customer once per container
                        // that has receivables. Only receivables with both a container and a
                        // customer are counted, and rows come back largest count first.
                        sql = string.Format(@"select  max(isnull(t4.FNUMBER,'无')) as CustomerNumber, max(isnull(t4.FNAME,'无')) as Number
                                    ,t14.FCustomerId as CustomerId,Count(t14.FID) Count 
                                    from T_AR_RECEIVABLE t14
                                    left join T_BD_CUSTOMER t4 on t14.FCUSTOMERID=t4.FID 
                                    left join T_SAL_CONTAINER sc on sc.FId=t14.FCONTAINERID
									left join T_AR_STATEMENTRECEIVABLE t16 on t16.FRECEIVABLEID=t14.FId
									left join T_AR_STATEMENT t17 on t17.FID=t16.FSTATEMENTID
                                    where  {0}   and isnull(t14.FCONTAINERID,0)>0 
		                            and isnull(t14.FCUstomerID,0)>0 group by t14.FCUSTOMERId ,t14.FCONTAINERID
                                    order by Count desc;", whereString);
                    }
                    // Columns map onto CustomerFeightCount by their alias names.
                    list = conn.Query<CustomerFeightCount>(sql, parameters).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }

        /// <summary>
        /// Splits a comma list into Ids, trims spaces and single quotes around each, and drops
        /// empty items; for example '3', 5,, yields 3 and 5.
        /// </summary>
        private static List<string> SplitCompanyIdList(string value)
        {
            return value.Split(',')
                .Select(v => v.Trim().Trim('\'').Trim())
                .Where(v => v.Length > 0)
                .ToList();
        }

        /// <summary>
        /// 回退柜子确认
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static bool BackConfirmContainer(UserSession userSession, ContainerModel containerModel)
        {
            // Becomes true only after the commit. An exception skips both this and the operation
            // log.
            bool result = false;
            IDbTransaction tran = null;
            try
            {
                // Rejects a missing or non-positive container Id before any database work.
                if (containerModel == null || containerModel.Id == null || containerModel.Id <= 0)
                {
                    throw new Exception(string.Format("传入的参数不对，请传入收货单Id! "));
                }
                ContainerDALHelper.logger.Info(DateTime.Now.ToString() + "回退到确认柜子开始，操作人：" + StringUtils.JsonToString(userSession) + "参数：" + StringUtils.JsonToString(containerModel));
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Both commands run on this transaction. If the check throws, disposing the
                    // connection ends the transaction without a commit.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
              
                    /*删除费用信息*/
                    string sql =string.Format(@"select '1' InsideNO from T_SAL_CONTAINER t1 
                                                left join T_AR_RECEIVABLE t2 on t2.FCONTAINERID=t1.FID 
                                                left join T_AR_STATEMENTRECEIVABLE t3 on t3.FRECEIVABLEID=t2.FID
                                                where t1.FID in ({0}) and isnull(t3.FID,0)>0", containerModel.Id);
                    // Yields '1' when any receivable of the container is linked to a statement, or
                    // null when none is, which lets the delete go ahead.
                    string message = conn.QueryFirstOrDefault<string>(sql, null, tran);
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        throw new Exception(string.Format("柜子有应收已生成对账单，不可回退。"));
                    }
                    //存在已经进行了生成对账单则不可以删除
                    sql = string.Format($@"delete T_AR_RECEIVABLE where FCONTAINERID in ({containerModel.Id});");
                    // Deletes every receivable of the container. The count is not checked, so a
                    // container with no receivables still commits and returns true.
                    int receivableCount = conn.Execute(sql, null, tran);
                    tran.Commit();
                    result = true;
                }
                // The log is written after the connection closes, outside the transaction, and
                // userSession must be non-null here.
                CommonDALHelper.WriteOperateLog(new OperationLogModel()
                {
                    UserId = userSession.UserId,
                    BillId = containerModel.Id,
                    TableName = "T_AR_RECEIVABLE",
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = "批量返回柜子确认",
                    Contents = string.Format($"柜子{containerModel.Id}批量返回柜子确认"),
                    JsonData = result ? "成功" : "失败",
                    Remarks = "",
                });
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 根据Id查询收货单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static List<ReceivableInfoModel> QueryContainerReceivableById(UserSession userSession, string Id)
        {
            List<ReceivableInfoModel> list = new List<ReceivableInfoModel>();
            // A blank Id throws before any connection is made, outside the try.
            if (string.IsNullOrWhiteSpace(Id))
            {
                throw new Exception("请传入柜子Id");
            }
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    // Starts from the container and left-joins its receivables, so a container
                    // with no receivables still returns one row whose receivable fields are null.
                    // Volume and weight are summed over the container's waybill links, and the
                    // waybill columns come from the highest linked waybill Id. The customer is the
                    // container's own customer, falling back to the receivable's when the
                    // container has none.
                    sql = string.Format(@"SELECT t14.FID Id, sw.FNUMBER Number,0 WaybillId,t4.FNUMBER Marks,sw.FSTATUS Status, t4.FNUMBER as CustomerNumber,t4.FNAME as CustomerName,sc.FMarks as CustomerMarks
                              -- ,(case when sc.FCUSTOMERID is null then sw.FCUSTOMERID else sc.FCUSTOMERID end) CustomerId
                                ,t4.FID AS CustomerId
                                ,scw.FVolume Volume,scw.FWeight Weight,t14.FCONTAINERID ContainerId
                                ,isnull(t14.FBASECURRENCYAMOUNT,0) BaseCurrencyAmount,isnull(t14.FEXCHANGERATE,1) ExchangeRate,
	                                isnull(t14.FCalculateType,1) CalculateType										
                                ,0 BillingValue,sc.FINSIDENO InsideNO,t14.FID ReceivableId,t4.FSCHEMEID SchemeId,sw.FCOMPANYID CompanyId,sw.FPORTID PortId,t14.FNUMBER ReceivableNo
                                    ,t4.FCURRENCYID CustomerCurrencyId,t5.FNAME CustomerCurrencyName ,t14.FAMOUNT Amount,t14.FCURRENCYID CurrencyId,t18.FNAME CurrencyName
                                ,t15.FNAME ExpenseTypeName,t14.FExpenseTypeId ExpenseTypeId,Convert(nvarchar,t14.FCREATEDATE,20) CreateDate,Convert(nvarchar,sc.FLOADINGDATE,23) LoadingDate
                                 ,t14.FCHARGEUNIT ChargeUnit,t7.FName ChargeUnitName,t14.FRemarks as Remarks,t14.FWriteoffStatus as WriteoffStatus
                                ,t14.FUnitPrice UnitPrice,FCHARGEQUANTITY ChargeQuantity,sc.FId ContainerId,bs.FNAME SalerName,bs.FId SalerId 
								FROM T_SAL_CONTAINER sc 
									left join T_AR_RECEIVABLE t14 on sc.FId=t14.FCONTAINERID
                                left join T_BD_COMPANY bcp on sc.FCOMPANYID=bcp.FID
                                left join (select FCONTAINERID,max(FWAYBILLID) FWaybillId,sum(FVOLUME) FVolume,sum(FWEIGHT) FWEIGHT  
								from  T_SAL_CONTAINER_W group by FCONTAINERID) scw on scw.FCONTAINERID=sc.FID
								left join T_SAL_WAYBILL sw on sw.FId=scw.FWaybillId 
							    left join T_BD_CUSTOMER t4 on (case when sc.FCUSTOMERID is null then t14.FCUSTOMERID else sc.FCUSTOMERID end)=t4.FID
								--left join T_BD_CUSTOMER t4 on t4.FID = t14.FCUSTOMERID
                                left join T_BD_STAFF bs on bs.FID=t4.FSALEERID
                                left join T_BD_CURRENCY t5 on t4.FCURRENCYID = t5.FID --币别
									left join T_BD_CURRENCY t18 on t14.FCURRENCYID = t18.FID --币别
                                left join T_BD_SUPPORTINFO t15 on t14.FExpenseTypeId=t15.FID --费用类型
                                left join T_BD_SUPPORTINFO t7 on t14.FCHARGEUNIT=t7.FID
                                left join T_AR_STATEMENTRECEIVABLE t16 on t16.FRECEIVABLEID=t14.FId --账单应收关联表
                                left join T_AR_STATEMENT t17 on t17.FID=t16.FSTATEMENTID  --对账单
								where sc.FID=@Id order by t14.FID ");

                    // Id is bound as a string parameter, and SQL Server compares it with sc.FID.
                    list = conn.Query<ReceivableInfoModel>(sql, new { Id }).ToList();
                    // A single row with a null Id is the no-receivables case. It becomes a blank
                    // template with Id 0, zero amount, no exchange rate and today's date, and
                    // keeps the container and customer fields from the query.
                    if (list.Count == 1 && list[0].Id == null)
                    {
                        list[0].Id = 0;
                        list[0].Amount =0;
                        list[0].ExchangeRate = null;
                        list[0].CustomerCurrencyId = list[0].CustomerCurrencyId;
                        list[0].CustomerCurrencyName = list[0].CustomerCurrencyName;
                        list[0].CreateDate = DateTime.Now.ToString("yyyy-MM-dd");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }

        /// <summary>
        /// 批量修改应收信息
        /// </summary>
        /// <param name="batchReceivables"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static HttpResponseModel BatchModifyReceivableInfo(BatchReceivables batchReceivables,
            UserSession userSession)
        {
            // Starts as Fail so that the early returns for missing input report failure; it
            // switches to Success only at the end of the loop.
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            bool isOk = false;
            List<StatementBlockedFeeModel> blockedFeeList = new List<StatementBlockedFeeModel>();
            if (batchReceivables == null)
            {
                result.msg = "请传入参数";
                return result;
            }
            var receivables = new List<ReceivableInfoModel>();
            if (batchReceivables.Receivables == null || !(batchReceivables.Receivables.Count > 0))
            {
                result.msg = "请传入要添加的费用信息";
                return result;
            }
            // A blank audit status becomes null, and every row that is saved inherits this value.
            batchReceivables.AuditStatus = string.IsNullOrWhiteSpace(batchReceivables.AuditStatus) ? null : batchReceivables.AuditStatus;
            // Lists used later to decide whether a saved row adds a derived receivable. ZCGJ
            // entries are matched by port Id and their Code is divided by 100; YDFYLX entries must
            // include the YDYF and YDXFS expense types.
            var portSeaCharges = CommonCache.GetSupportInfoByNumber("ZCGJ");
            var driverCharges = CommonCache.GetSupportInfoByNumber("YDFYLX");

            // Any row whose customer converts to 0 rejects the whole batch before anything is
            // saved.
            if (batchReceivables.Receivables.Any(r => StringHelper.ToLong(r.CustomerId) == 0))
            {
                result.msg = "请先关联整柜的客户";
                return result;
            }

            // Snapshots keyed by receivable Id for the incoming Ids, read once on a short-lived
            // connection before any row is saved.
            Dictionary<long, WayBillDALHelper.ReceivableStatementSnapshot> existingReceivables;
            using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                connection.Open();
                existingReceivables = WayBillDALHelper.QueryStatementReceivableSnapshots(
                    connection,
                    batchReceivables.Receivables.Select(r => r.Id));
            }

            // Each row is handled on its own: it is skipped, updated or inserted, and may then be
            // followed by a derived receivable.
            foreach (ReceivableData receivableInfoModel in batchReceivables.Receivables)
            {
                WayBillDALHelper.ReceivableStatementSnapshot existingReceivable;
                // A row whose Id has a snapshot is never written. It is reported as blocked only
                // when HasReceivableChanged finds a difference, so an unchanged resubmission
                // passes without a report.
                if (receivableInfoModel.Id != null && existingReceivables.TryGetValue(receivableInfoModel.Id.Value, out existingReceivable))
                {
                    if (WayBillDALHelper.HasReceivableChanged(receivableInfoModel, existingReceivable))
                    {
                        blockedFeeList.Add(WayBillDALHelper.CreateReceivableBlockedFee(receivableInfoModel));
                    }
                    continue;
                }

                var expenseNumber = CommonCache.GetSupportInfoById(Convert.ToInt64(receivableInfoModel.ExpenseTypeId)).Number;

                // Each row uses its own connection and no transaction, so rows saved before a
                // failure stay saved.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    string appendWhere = "";
                    if (!string.IsNullOrWhiteSpace(receivableInfoModel.VolumeId))
                    {
                        appendWhere += " and a.FVOLUMEId=@VolumeId";
                    }
                    if (receivableInfoModel.Id != null && receivableInfoModel.Id > 0)
                    {
                        appendWhere += " and a.FID<>@Id";
                    }
                    // In batch mode the amount is recomputed as quantity times unit price and
                    // rounded to two decimals through a string; for example 3 x 12.346 = 37.038
                    // becomes 37.04.
                    if (batchReceivables.CalculateValue == "batch")
                    {
                        receivableInfoModel.Amount =
                            ToolClass.Transformation.ToDecimal(
                                ToolClass.Transformation.ToDecimal(receivableInfoModel.ChargeQuantity * receivableInfoModel.UnitPrice).ToString("0.00"));
                    }

                    receivableInfoModel.AuditStatus = batchReceivables.AuditStatus;
                    // Every row saved here is marked with receive type Z.
                    receivableInfoModel.ReceiveType = "Z";
                    // A positive Id means update; a null or non-positive Id means insert.
                    if (receivableInfoModel.Id != null && receivableInfoModel.Id > 0)
                    {
                        receivableInfoModel.ModifierId = userSession.UserId;
                        receivableInfoModel.ModifyDate = DateTime.Now.ToString();
                        sql = "";
                        SearchFormateModel search = CommonFunctionHelper.GetSearchFormate(receivableInfoModel);
                        // The NOT EXISTS guard makes the update affect no rows if the receivable
                        // became linked in T_AR_STATEMENTRECEIVABLE after the snapshot.
                        sql = string.Format(@"Update T_AR_RECEIVABLE set {0}
                                                where {1}
                                                and not exists (
                                                    select 1 from T_AR_STATEMENTRECEIVABLE
                                                    where FRECEIVABLEID=@Id
                                                );", search.UpdateField, search.PKField);
                        int receivableId = conn.Execute(sql, receivableInfoModel);
                        // When no rows are affected, a fresh snapshot is read, and if one exists
                        // the row is handled like a snapshotted row and skipped. Without a
                        // snapshot, the row goes on to the derived-receivable step.
                        if (receivableId <= 0)
                        {
                            var changedReceivables = WayBillDALHelper.QueryStatementReceivableSnapshots(conn, new long?[] { receivableInfoModel.Id });
                            WayBillDALHelper.ReceivableStatementSnapshot changedReceivable;
                            if (changedReceivables.TryGetValue(receivableInfoModel.Id.Value, out changedReceivable))
                            {
                                if (WayBillDALHelper.HasReceivableChanged(receivableInfoModel, changedReceivable))
                                {
                                    blockedFeeList.Add(WayBillDALHelper.CreateReceivableBlockedFee(receivableInfoModel));
                                }
                                continue;
                            }
                        }
                        isOk = receivableId > 0 ? true : false;
                    }
                    else
                    {
                        receivableInfoModel.CreaterId = userSession.UserId;
                        sql = "";
                        SearchFormateModel search = CommonFunctionHelper.GetSearchFormate(receivableInfoModel);
                        sql = string.Format(@"insert T_AR_RECEIVABLE {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", search.InsertField, search.InsertValue);
                        // SCOPE_IDENTITY returns the new Id, which is written back to the model so
                        // the rest of this pass uses it.
                        int receivableId = conn.QueryFirstOrDefault<int>(sql, receivableInfoModel);
                        isOk = receivableId > 0 ? true : false;
                        receivableInfoModel.Id = receivableId;
                    }

                    // The container's end port selects the ZCGJ entry below; a missing container
                    // gives 0.
                    long strPortId = conn.QueryFirstOrDefault<long>("select FENDPORTID from T_SAL_CONTAINER where FID=@ContainerId", new { receivableInfoModel.ContainerId });
                    //滚动记录应收信息
                    if (driverCharges.Any(r => r.Id == receivableInfoModel.ExpenseTypeId && r.Number == "YDYF") &&
                        driverCharges.Any(r => r.Number == "YDXFS") &&
                        portSeaCharges.Any(r => r.Id == strPortId && StringHelper.ToLong(r.Code) > 0))
                    {
                        // A derived receivable is added only when the saved expense type is YDYF,
                        // a YDXFS type exists, the port has a positive code, the currency number
                        // is neither RMB nor CNY, and the customer's FISTAX equals '是'.
                        string currencyNumber = conn.QueryFirstOrDefault<string>("select FNUMBER from T_BD_CURRENCY where FID=@CurrencyId", new { receivableInfoModel.CurrencyId });
                        string isTax = conn.QueryFirstOrDefault<string>("select FISTAX from T_BD_CUSTOMER where FID=@CustomerId", new { receivableInfoModel.CustomerId });
                        if (currencyNumber != "RMB" && currencyNumber != "CNY" && isTax == "是")
                        {
                            // The copy gets the YDXFS expense type, a unit price equal to the
                            // saved amount and a quantity of the port code divided by 100; for
                            // example, an amount of 1000 with code 6 gives quantity 0.06 and
                            // amount 60.00.
                            var copyReceivable = StringHelper.DeepCopyJson(receivableInfoModel);
                            //获取运费信息
                            var expense = driverCharges.FirstOrDefault(r => r.Number == "YDXFS");
                            var code = portSeaCharges.FirstOrDefault(r => r.Id == strPortId && StringHelper.ToLong(r.Code) > 0);
                            copyReceivable.Id = null;
                            copyReceivable.ExpenseTypeId = expense.Id;
                            copyReceivable.UnitPrice = receivableInfoModel.Amount;
                            copyReceivable.ChargeQuantity = ToolClass.Transformation.ToDecimal(code.Code) / 100;
                            copyReceivable.Amount = ToolClass.Transformation.ToDecimal(
                                ToolClass.Transformation.ToDecimal(copyReceivable.ChargeQuantity * copyReceivable.UnitPrice).ToString("0.00"));
                            // At most one such receivable is added per container and expense type.
                            // An existing one is left as it is, even if the base amount has
                            // changed.
                            var count = conn.QueryFirstOrDefault<int>("select count(*) from T_AR_RECEIVABLE where FEXPENSETYPEID=@ExpenseTypeId and FCONTAINERID=@ContainerId",
                                new { copyReceivable.ExpenseTypeId, copyReceivable.ContainerId });
                            if (count == 0)
                            {
                                SearchFormateModel search = CommonFunctionHelper.GetSearchFormate(receivableInfoModel);
                                sql = string.Format(@"insert T_AR_RECEIVABLE {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", search.InsertField, search.InsertValue);
                                conn.QueryFirstOrDefault<int>(sql, copyReceivable);
                            }
                        }
                    }
                }
            }

            // Blocked rows do not turn the result into a failure. data lists them, and the message
            // changes when that list is not empty.
            result.code = HttpResponseCode.Success;
            result.data = blockedFeeList;
            result.msg = blockedFeeList.Count > 0 ? "保存完成，但部分应收修改未生效" : "保存成功";
            return result;
        }

    }
}
