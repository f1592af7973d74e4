/*
 * Two of the methods undo freight setting by deleting accounts-receivable rows, either for a batch
 * of waybills or for a single container. Each first refuses the request if any affected receivable
 * already belongs to a statement and runs a lock check per waybill, all inside one transaction. A
 * third method replaces the set of bank accounts linked to a statement by deleting the links and
 * re-inserting them. The two kinds of write method share a pattern: open a connection, begin a
 * transaction, commit, then write an operation log after the connection closes. GetChargeVolume is
 * read-only and builds the default receivable lines for one waybill from its billing value, the
 * customer's currency and support-info codes.
 */
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Utilities.IO.Pem;
using Quartz.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using static System.Net.Mime.MediaTypeNames;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        #region 返回设置运费


        /// <summary>
        /// 批量返回设置运费
        /// </summary>
        /// <param name="batchWaybillVolumeModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool BatchBackSetFreight(BatchWaybillVolumeModel batchWaybillVolumeModel, UserSession userSession)
        {
            bool result = false;
            IDbTransaction dbTran = null;

            try
            {
                // A null model or an empty IdList is rejected before any connection is opened.
                if (batchWaybillVolumeModel == null || batchWaybillVolumeModel.IdList == null || !(batchWaybillVolumeModel.IdList.Count > 0))
                {
                    throw new Exception($"传入的参数不对，请传入收货单Id! ");
                }

                logger.Info(DateTime.Now.ToString() + " 返回设置运费开始，操作人：" + StringUtils.JsonToString(userSession) +
                    "参数：" + StringUtils.JsonToString(batchWaybillVolumeModel));

                // Each call opens its own connection. If an exception leaves the transaction
                // uncommitted, the transaction ends with the connection and none of the deletes
                // persist.
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed)
                        sqlConnection.Open();
                    // Every later query passes dbTran. Commands on a SqlConnection with a pending
                    // local transaction must name that transaction or they fail.
                    dbTran = sqlConnection.BeginTransaction();

                    //查询应收发票信息
                    string strSql = @"select t1.FNUMBER WayBillNumber,t1.FId WayBillId,t3.FSTATEMENTID StatementId from T_SAL_WAYBILL t1 
                                                left join T_AR_RECEIVABLE t2 on t2.FWAYBILLID=t1.FID 
                                                left join T_AR_STATEMENTRECEIVABLE t3 on t3.FRECEIVABLEID=t2.FID
                                                where t1.FID in @Ids";
                    // The waybill table is the left side of both joins. Any matched waybill
                    // therefore yields at least one row even without receivables. A waybill with
                    // several receivables yields one row per receivable.
                    var receInfoList = sqlConnection.Query<ReceivableInfoModel>(strSql, param: new { Ids = batchWaybillVolumeModel.IdList }, transaction: dbTran).ToList();
                    // The list is empty only when none of the given ids matched a waybill.
                    if (receInfoList == null || !(receInfoList?.Count > 0))
                    {
                        throw new Exception($"未找到发票{string.Join("','", batchWaybillVolumeModel.IdList.ToArray())}");
                    }

                    //检查已经生成对账单的单号
                    var statements = receInfoList.Where(w => w.StatementId >= 0)?.Select(s => s.WayBillNumber)?.Distinct().ToList();
                    if (statements != null && statements.Count > 0)
                    {
                        throw new Exception($"收货单{string.Join(",", statements.ToArray())}已经有应收生成对账单，不可回退。");
                    }

                    //检查发票是否有锁定的如果有锁定的则不让操作
                    foreach (var item in receInfoList)
                    {
                        CheckWayBillIsLock(item.WayBillId.ToStr(), sqlConnection, dbTran);
                    }

                    //设置运费
                    var wayBillIds = receInfoList.Select(s => s.WayBillId.GetValueOrDefault()).Distinct().ToList();
                    strSql = $@"delete T_AR_RECEIVABLE where FWAYBILLID in ({string.Join(",", wayBillIds.ToArray())});";
                    int row = sqlConnection.Execute(strSql, transaction: dbTran);

                    // The commit is the last step inside the using block, so the operation log
                    // below is written only after the delete is durable.
                    dbTran.Commit();
                    result = true;
                }

                // This is reached only when no exception occurred, so result is true here. BillId
                // is the current tick count because a batch has no single bill id.
                CommonDALHelper.WriteOperateLog(new OperationLogModel()
                {
                    UserId = userSession.UserId,
                    BillId = DateTime.Now.Ticks,
                    TableName = "T_AR_RECEIVABLE",
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = "批量返回设置运费",
                    Contents = $"发票{string.Join(",", batchWaybillVolumeModel.IdList.ToArray())}批量返回设置运费",
                    JsonData = result ? "成功" : "失败",
                    Remarks = ""
                }, null);
            }
            catch (Exception ex)
            {
                // Every failure propagates to the caller, and no operation log is written for it.
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 批量返回设置运费
        /// </summary>
        /// <param name="batchWaybillVolumeModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool BatchBackSetFreightByFCL(BatchWaybillVolumeModel batchWaybillVolumeModel, UserSession userSession)
        {
            bool result = false;
            IDbTransaction dbTran = null;

            try
            {
                if (batchWaybillVolumeModel == null || batchWaybillVolumeModel.IdList == null || !(batchWaybillVolumeModel.IdList.Count > 0))
                {
                    throw new Exception($"传入的参数不对，请传入收货单Id! ");
                }
                // More than one id is rejected, even though the query below accepts a list.
                if (batchWaybillVolumeModel.IdList.Count > 1)
                {
                    throw new Exception($"请选择单个发票回退! ");
                }
                ContainerModel containerModel = new ContainerModel();
                logger.Info(DateTime.Now.ToString() + " 返回设置运费开始，操作人：" + StringUtils.JsonToString(userSession) +
                    "参数：" + StringUtils.JsonToString(batchWaybillVolumeModel));

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed)
                        sqlConnection.Open();
                    dbTran = sqlConnection.BeginTransaction();

                    //查询应收发票信息
                    string strSql = @"select t2.FID Id, t2.FNUMBER Number,t2.FWAYBILLID WayBillId,t1.FId ContainerId,t3.FSTATEMENTID StatementId from T_SAL_CONTAINER t1 
                                                left join T_AR_RECEIVABLE t2 on t2.FCONTAINERID=t1.FID 
                                                left join T_AR_STATEMENTRECEIVABLE t3 on t3.FRECEIVABLEID=t2.FID
                                                where t1.FID in @ids";
                    var receInfoList = sqlConnection.Query<ReceivableInfoModel>(strSql, transaction: dbTran, param: new { ids = batchWaybillVolumeModel.IdList }).ToList();
                    if (receInfoList == null || !(receInfoList?.Count > 0))
                    {
                        throw new Exception($"未找到发票{string.Join("','", batchWaybillVolumeModel.IdList.ToArray())}");
                    }

                    //检查已经生成对账单的单号
                    var statements = receInfoList.Where(w => w.StatementId >= 0)?.Select(s => s.Number)?.Distinct().ToList();
                    if (statements != null && statements.Count > 0)
                    {
                        throw new Exception($"应收单{string.Join(",", statements.ToArray())}已经生成对账单，不可回退。");
                    }
                    //检查发票是否有锁定的如果有锁定的则不让操作
                    foreach (var item in receInfoList)
                    {
                        // This model's WayBillId is filled from the receivable's waybill id in the
                        // select above, and that is what the lock check receives.
                        CheckWayBillIsLock(item.WayBillId.ToStr(), sqlConnection, dbTran);
                    }
                    containerModel.Id = receInfoList[0].ContainerId;
                    //设置运费
                    var wayBillIds = receInfoList.Select(s => s.Id.GetValueOrDefault()).Distinct().ToList();
                    // Deleting by receivable FID removes only the rows linked to this container.
                    // Other receivables of the same waybills are kept.
                    strSql = $@"delete T_AR_RECEIVABLE where FID in ({string.Join(",", wayBillIds.ToArray())});";
                    int row = sqlConnection.Execute(strSql, transaction: dbTran);

                    dbTran.Commit();
                    result = true;
                }

                CommonDALHelper.WriteOperateLog(new OperationLogModel()
                {
                    UserId = userSession.UserId,
                    BillId = DateTime.Now.Ticks,
                    TableName = "T_AR_RECEIVABLE",
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = "批量返回设置运费",
                    Contents = $"发票{string.Join(",", batchWaybillVolumeModel.IdList.ToArray())}批量返回设置运费",
                    JsonData = result ? "成功" : "失败",
                    Remarks = ""
                }, null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 修改对账单银行账户
        /// </summary>
        /// <param name="statementAccount"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool ModifyStatementAccount(StatementAccount statementAccount, UserSession userSession)
        {
            bool result = false;
            IDbTransaction dbTran = null;

            try
            {
                if (statementAccount == null)
                {
                    throw new Exception($"传入的参数不可为空");
                }
                if (statementAccount.StatementId == null && statementAccount.StatementId <= 0)
                {
                    throw new Exception($"传入的参数对账单Id");
                }
                if (string.IsNullOrWhiteSpace(statementAccount.AccountIds))
                {
                    throw new Exception($"请选择需要修改的银行账户");
                }

                // AccountIds is a comma-separated id list. For example, "3,7" gives ["3","7"].
                var lstAccounts = statementAccount.AccountIds.Split(',').ToList();

                logger.Info(DateTime.Now.ToString() + " 修改对账单银行账户开始，操作人：" + StringUtils.JsonToString(userSession) +
                    "参数：" + StringUtils.JsonToString(statementAccount));

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed)
                        sqlConnection.Open();
                    dbTran = sqlConnection.BeginTransaction();

                    // Confirms the statement exists before its links are touched. No receivable
                    // data is read; the query only maps into ReceivableInfoModel.
                    string strSql = string.Format(@"select t1.FNUMBER StatementNumber,t1.FID StatementId from T_AR_STATEMENT t1 
                                                  where t1.FID = {0}", statementAccount.StatementId);
                    var receInfoList = sqlConnection.Query<ReceivableInfoModel>(strSql, transaction: dbTran).ToList();
                    if (receInfoList == null || receInfoList.Count == 0)
                    {
                        throw new Exception($"对账单{statementAccount.StatementNumber}未找到。");
                    }

                    //修改银行账户
                    if (lstAccounts != null && lstAccounts.Count > 0)
                    {
                        // All existing links for the statement are removed first, so the insert
                        // below defines the complete new set rather than adding to it.
                        strSql = $"delete T_AR_STATEMENT_BANK where FSTATEMENTID=@StatementId";
                        sqlConnection.Execute(strSql, transaction: dbTran, param: new { StatementId = statementAccount.StatementId });

                        strSql = $"insert T_AR_STATEMENT_BANK(FSTATEMENTID,FACCOUNTID) values ";

                        foreach (var ids in lstAccounts)
                        {
                            // Convert.ToInt32 throws on a non-numeric entry. The exception
                            // propagates before the commit, so the preceding delete is discarded
                            // as well. Negative ids are skipped.
                            if (ids != null && Convert.ToInt32(ids) >= 0)
                            {
                                strSql += $"({statementAccount.StatementId},{ids}),";
                            }
                        }
                        // Drops the trailing comma left by the loop. For StatementId 10 and
                        // accounts "3,7", the statement becomes "insert ... values (10,3),(10,7)".
                        strSql = strSql.Substring(0, strSql.Length - 1);
                        int row = sqlConnection.Execute(strSql, transaction: dbTran);
                    }

                    dbTran.Commit();
                    result = true;
                }

                // Here BillId is the statement id, unlike the freight methods, which use ticks.
                CommonDALHelper.WriteOperateLog(new OperationLogModel()
                {
                    UserId = userSession.UserId,
                    BillId = statementAccount.StatementId,
                    TableName = "T_AR_STATEMENT_BANK",
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = "修改对账单银行账户",
                    Contents = $"对账单{statementAccount.StatementNumber}修改银行账户",
                    JsonData = result ? "成功" : "失败",
                    Remarks = ""
                }, null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Computes the default receivable lines for one waybill and returns them in an
        /// HttpResponseModel. The code stays Fail unless a waybill row is found and processed.
        /// Missing input or an outer exception sets msg; a missing waybill leaves msg empty.
        /// </summary>
        public static HttpResponseModel GetChargeVolume(WayBillModel objWayBill, UserSession userSession)
        {
            // Quantity used for the paid-on-behalf line. That line carries its whole amount as a
            // single unit.
            int paidOnBehalfQty = 1;
            var responseModel = new HttpResponseModel();
            responseModel.code = HttpResponseCode.Fail;
            if (objWayBill == null || objWayBill.Id <= 0)
            {
                responseModel.msg = "请传入参数";
                return responseModel;
            }
            try
            {
                using (SqlConnection sqlConnection = new
                    SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The customer's FCURRENCYID is aliased to CurrencyName, so that property
                    // holds a currency id as text. It is parsed with StringHelper.ToLong further
                    // down.
                    string sersql = $@"SELECT
                                  vsw.VOLUME,
                                  vsw.WEIGHT,
                                  vsw.CustomerId,
                                  vsw.Id,
                                  vsw.PortId,
                                  vsw.BillingMethod,
                                  vsw.ShippingChannelId,
                                   vsw.CreateDate,
                                  tbc.FCURRENCYID as CurrencyName,
                                  tbc.FSCHEMEID
                                FROM
                                  V_SAL_WayBill vsw
                                  LEFT JOIN T_BD_CUSTOMER tbc ON tbc.fid= vsw.CustomerId 
                                WHERE
                                  vsw.id='{objWayBill.Id}'";
                    // When no waybill row matches, execution falls through to the final return
                    // with code Fail.
                    var wayBillModel = sqlConnection.QueryFirstOrDefault<WayBillModel>(sersql);
                    if (wayBillModel != null)
                    {
                        // Source of the charge quantity on the main line and of the Volume field.
                        decimal calWaybillVolume = CalWaybillBillingValueFromChannel(wayBillModel, userSession);
                        WaybillReceivableDetails waybillReceivableDetails = new WaybillReceivableDetails();
                        //费用类型
                        var ExpenseTypeinfo = CommonCache.GetSupportInfoByNumber("YDFYLX");
                        var info = ExpenseTypeinfo.FirstOrDefault(r => r.Number == "YDYF");

                        //计费单位
                        var ChargeUnitinfo = CommonCache.GetSupportInfoByNumber("JFDW");
                        //支持信息业务信息
                        var Supportinfo = CommonCache.GetSupportInfoByNumber("ZCGJ");

                        // Only currencies with ForbidStatus "0" are requested.
                        var queryCurrency = new CurrencyModel() { ForbidStatus = "0" };

                        // For one specific login company, rates are queried as of the waybill's
                        // creation date rather than without a date.
                        if (userSession.LoginCompany == "志通")
                        {
                            queryCurrency.CurrencyDate = wayBillModel.CreateDate;
                        }
                        //获取币种汇率表
                        List<CurrencyModel> currencysinfoList = CommonDALHelper.QueryALLCurrencyExchangeRate(queryCurrency);
                        var currencyModel = new CurrencyModel();

                        // The customer's currency is used when its id parses to a positive number
                        // and appears in the rate list. Otherwise the first currency in the list
                        // is taken.
                        if (StringHelper.ToLong(wayBillModel.CurrencyName) > 0 && currencysinfoList.Any(r => r.Id == StringHelper.ToLong(wayBillModel.CurrencyName)))
                        {
                            currencyModel = currencysinfoList.FirstOrDefault(r => r.Id == StringHelper.ToLong(wayBillModel.CurrencyName));
                        }
                        else
                        {
                            currencyModel = currencysinfoList[0];
                        }

                        #region 运单费用获取
                        // Errors while building the lines are swallowed. The response is still
                        // returned as Success, with whatever lines were built before the error,
                        // possibly none.
                        try
                        {
                            waybillReceivableDetails.ReceivableList = new List<ReceivableInfoModel>()
                                                                      {
                                                                          new ReceivableInfoModel
                                                                          {
                                                                              // Main freight line. Amount and Id are 0, and only
                                                                              // the quantity is filled. For example, a billing
                                                                              // value of 12.34567 with DecimalDigitLength 2 gives
                                                                              // a ChargeQuantity of 12.35.
                                                                              ExpenseTypeId = info == null ?  ExpenseTypeinfo[0].Id : info.Id,
                                                                              ExpenseTypeName = info == null ?  ExpenseTypeinfo[0].Name : info.Name,
                                                                              ChargeUnit = ChargeUnitinfo.FirstOrDefault(r => r.Number == "JFZ").Id,
                                                                              ChargeUnitName = ChargeUnitinfo.FirstOrDefault(r => r.Number == "JFZ").Name,
                                                                              CurrencyId = currencyModel.Id,
                                                                              CurrencyName = currencyModel.Name,
                                                                              CalculateType = currencyModel.CalculateType,

                                                                              ExchangeRate = currencyModel.ExchangeRate,
                                                                              Amount = 0,
                                                                              Id = 0,
                                                                              ChargeQuantity = Math.Round(calWaybillVolume, CommonDALHelper.DecimalDigitLength),
                                                                              CreateDate = DateTime.Now.ToString("yyyy-MM-dd")
                                                                          }

                                                                      };



                            // Applies only when an expense type "YDXFS" exists and the waybill's
                            // port has a support-info entry whose Code parses to a positive
                            // number.
                            if (ExpenseTypeinfo.Any(r => r.Number == "YDXFS") && Supportinfo.Any(r => r.Id == wayBillModel.PortId && StringHelper.ToLong(r.Code) > 0))
                            {
                                var FISTAX = sqlConnection.QueryFirstOrDefault<string>("select FISTAX from T_BD_CUSTOMER where FID=" + wayBillModel.CustomerId);
                                // When the customer's FISTAX equals "是", that port entry's Code is
                                // converted to decimal and stored in Weight.
                                if (FISTAX == "是")

                                    waybillReceivableDetails.Weight = Transformation
                                        .ToDecimal(Supportinfo.FirstOrDefault(r => r.Id == wayBillModel.PortId && StringHelper.ToLong(r.Code) > 0)?.Code);
                            }




                            // The paid-on-behalf line is considered only when the expense-type
                            // list contains "DFFY".
                            if (ExpenseTypeinfo.Any(r => r.Number == "DFFY"))
                            {
                                try
                                {
                                    // Sums FPaidAmount over the delivery-express records linked to
                                    // this waybill through T_SAL_WAYBILL_E. With no linked rows
                                    // the sum is null and no line is added.
                                    string selsql = @"SELECT SUM
	                                                ( FPaidAmount ) 
                                                FROM
	                                                T_SAL_DELIVERYEXPRESS dev
	                                                INNER JOIN T_SAL_WAYBILL_E devE ON devE.FEXPRESSID = dev.FID 
                                                WHERE
	                                                devE.FWAYBILLID=" + objWayBill.Id;
                                    var sumDev = sqlConnection.QueryFirstOrDefault<decimal?>(selsql);

                                    // For example, linked amounts of 30 and 20 give a sum of 50.
                                    // One line is then added with quantity 1, unit price 50 and
                                    // amount 50, in the RMB or CNY currency. Its Id of -1
                                    // distinguishes it from the main line's 0.
                                    if (sumDev != null && sumDev.Value > 0)
                                    {
                                        //代付费
                                        waybillReceivableDetails.ReceivableList.Add(new ReceivableInfoModel
                                        {
                                            ExpenseTypeId = ExpenseTypeinfo.FirstOrDefault(r => r.Number == "DFFY").Id,
                                            ExpenseTypeName = ExpenseTypeinfo.FirstOrDefault(r => r.Number == "DFFY").Name,
                                            ChargeUnit = ChargeUnitinfo.FirstOrDefault(r => r.Number == "PS").Id,
                                            ChargeUnitName = ChargeUnitinfo.FirstOrDefault(r => r.Number == "PS").Name,
                                            CurrencyId = currencysinfoList.FirstOrDefault(r => r.Number == "RMB" || r.Number == "CNY").Id,
                                            CurrencyName = currencysinfoList.FirstOrDefault(r => r.Number == "RMB" || r.Number == "CNY").Name,
                                            ExchangeRate = currencysinfoList.FirstOrDefault(r => r.Number == "RMB" || r.Number == "CNY").ExchangeRate,
                                            UnitPrice = sumDev,
                                            Amount = sumDev,
                                            Id = -1,
                                            ChargeQuantity = paidOnBehalfQty,
                                            CreateDate = DateTime.Now.ToString("yyyy-MM-dd")
                                        });
                                    }
                                }
                                catch (Exception){ }

                            }
                        }
                        catch (Exception)
                        {
                        }
                        #endregion

                        // Volume keeps the unrounded billing value, while the main line's
                        // ChargeQuantity is the rounded one.
                        waybillReceivableDetails.Volume = calWaybillVolume;

                        responseModel.data = waybillReceivableDetails;
                        responseModel.code = HttpResponseCode.Success;
                        return responseModel;
                    }
                }
            }
            catch (Exception ee)
            {
                // Errors from the connection, the waybill query, the billing calculation or the
                // currency lookup land here. The message is returned and the code stays Fail.
                responseModel.msg = ee.Message;
                return responseModel;
            }

            return responseModel;
        }

        #endregion

    }
}
