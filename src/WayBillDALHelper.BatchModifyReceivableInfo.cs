/*
 * Saves a batch of receivable fee lines for waybills inside one SQL transaction, updating lines
 * that have a positive Id and inserting the rest, and returns the lines whose changes could not be
 * applied. Lines already tied to a statement, as read in a snapshot at the start, are never
 * written; if their values differ from the snapshot they go into the blocked list. In batch
 * calculation mode each line's charge quantity and amount are derived from waybill data loaded
 * before the transaction and from the ZCGJ port tax-rate list. Any exception rolls back the whole
 * batch and is rethrown, and operation logs are written per waybill only after the commit.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 收货单数据库操作类
    /// </summary>
    public partial class WayBillDALHelper
    {
        #region 批量修改应收明细信息
        /// <summary>
        /// 批量修改应收明细信息
        /// </summary>
        /// <param name="batchReceivables"></param>
        /// <returns></returns>
        public static HttpResponseModel BatchModifyReceivableInfo(BatchReceivables batchReceivables, UserSession userSession)
        {
            // Fixed quantity of 1, used for the per-batch (PS) and system-default ("1") charge
            // units.
            int MLI = 1;
            HttpResponseModel rmodel = new HttpResponseModel();
            rmodel.code = HttpResponseCode.Fail;
            // Holds only the result of the most recent write and does not affect the response.
            bool isok = false;
            // Collects lines whose requested changes were skipped because the receivable is
            // already on a statement, and is returned as the response data.
            List<StatementBlockedFeeModel> blockedList = new List<StatementBlockedFeeModel>();
            if (batchReceivables == null)
            {
                rmodel.msg = "请传入参数";
                return rmodel;
            }
            if (batchReceivables.Receivables == null || !(batchReceivables.Receivables.Count > 0))
            {
                rmodel.msg = "请传入要添加的费用信息";
                return rmodel;
            }
            // Logs the whole incoming payload, keyed by the first line's waybill, before the
            // customer and waybill checks run.
            logger.Info($"收货单{batchReceivables.Receivables[0].WayBillId}管理应收成功。接受参数：{StringUtils.JsonToString(batchReceivables)}");
            // A blank or whitespace audit status becomes null, and this value is later copied onto
            // every line that is written.
            batchReceivables.AuditStatus = string.IsNullOrWhiteSpace(batchReceivables.AuditStatus) ? null : batchReceivables.AuditStatus;
            List<WaybillReceivableModel> WayBillList = null;
            int total = 0;
            // Loads all referenced waybills in one query before the transaction by joining their
            // ids into a comma-separated list. Lines are matched against this list by waybill Id
            // further down.
            WayBillList = QueryWayBillFreight(userSession, new WaybillReceivableModel
            {
                WaybillIds = string.Join(",", batchReceivables.Receivables.Select(r => r.WayBillId).ToArray())
            }, ref total);
            // ZCGJ entries hold per-port tax rates as a percentage in Code, and YDFYLX holds fee
            // types, including the YDYF and YDXFS types used for the extra tax line below.
            List<SupportInfoModel> zcgjlist = CommonCache.GetSupportInfoByNumber("ZCGJ");
            List<SupportInfoModel> ydfylx = CommonCache.GetSupportInfoByNumber("YDFYLX");
            // This check covers every line before the connection opens, so one missing or zero
            // customer rejects the whole batch with nothing written.
            if (batchReceivables.Receivables.Any(r => r.CustomerId==null || r.CustomerId == 0))
            {
                rmodel.msg = "请传入客户";
                return rmodel;
            }
            using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                if (connection.State == ConnectionState.Closed)
                    connection.Open();
                using (SqlTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // Reads, within the transaction, the lines that are already linked to a
                        // statement, keyed by receivable Id. Lines without an Id, or whose Id is
                        // not in the result, go on to be written.
                        var existingReceivables = QueryStatementReceivableSnapshots(
                            connection,
                            batchReceivables.Receivables.Select(r => r.Id),
                            transaction);
                        foreach (ReceivableData receivableInfoModel in batchReceivables.Receivables)
                        {
                            // A statement-linked line is never updated: an unchanged one is
                            // skipped silently and a changed one is reported as blocked.
                            if (receivableInfoModel.Id != null && existingReceivables.TryGetValue(receivableInfoModel.Id.Value, out ReceivableStatementSnapshot existingReceivable))
                            {
                                if (HasReceivableChanged(receivableInfoModel, existingReceivable))
                                {
                                    blockedList.Add(CreateReceivableBlockedFee(receivableInfoModel));
                                }
                                continue;
                            }

                            // This runs before any write for the line, so a lock on its waybill
                            // throws and rolls back the whole batch.
                            CheckWayBillIsLock(StringHelper.ToStr(receivableInfoModel.WayBillId, ""), connection, transaction); //检查运单是否被锁定
                            string feeType = CommonCache.GetSupportInfoById(Convert.ToInt64(receivableInfoModel.ExpenseTypeId)).Number;

                            // Replaces any per-line audit status with the batch value.
                            receivableInfoModel.AuditStatus = batchReceivables.AuditStatus;
                            receivableInfoModel.ReceiveType = "S";//销售应收

                            WaybillReceivableModel waybillReceivable = null;
                            if (WayBillList != null)
                            {
                                // If the waybill query returned nothing, this lookup is skipped
                                // and the not-found exception below is thrown.
                                waybillReceivable = WayBillList.FirstOrDefault((r) => { return r.Id == receivableInfoModel.WayBillId; });
                            }

                            if (waybillReceivable == null)
                            {
                                throw new Exception("找不到运单");
                            }
                            //应收核销链接PortId，目的港 对应的价目表
                            if (batchReceivables.CalculateValue == "batch")
                            {
                                SupportInfoModel model = new SupportInfoModel
                                {
                                    Id = receivableInfoModel.ChargeUnit
                                };
                                // Resolves the line's charge unit to its support-info Number,
                                // which selects how ChargeQuantity is derived.
                                SupportInfoModel model2 = CommonDALHelper.QuerySupportInfo(model, userSession).FirstOrDefault();
                                if (model2.Number == "JFZ")
                                {
                                    HttpResponseModel httpResponseModel = GetChargeVolume(new WayBillModel
                                    {
                                        Id = receivableInfoModel.WayBillId
                                    }, userSession);
                                    // Converts the untyped response data into a typed details
                                    // object by serializing it to JSON and deserializing it again.
                                    WaybillReceivableDetails WaybillReceivableDetails = JsonConvert.DeserializeObject<WaybillReceivableDetails>(JsonConvert.SerializeObject(httpResponseModel.data));
                                    if (WaybillReceivableDetails == null)
                                    {
                                        throw new Exception("获取计费值异常，请检查渠道价目表");
                                    }
                                    // The volume is rounded to three decimals through string
                                    // formatting, so 1.23456 becomes 1.235.
                                    receivableInfoModel.ChargeQuantity = Transformation.ToDecimal
                                        (Transformation.ToDecimal(WaybillReceivableDetails.Volume).ToString("0.000"));

                                }
                                else if (model2.Number == "SJTJ")
                                {
                                    // For SJTJ, and for SJZL below, .Value throws when the
                                    // waybill's volume or weight is null, which rolls back the
                                    // batch.
                                    receivableInfoModel.ChargeQuantity = waybillReceivable.Volume.Value;
                                }
                                else if (model2.Number == "SJZL")
                                {
                                    receivableInfoModel.ChargeQuantity = waybillReceivable.Weight.Value;
                                }
                                else if (model2.Number == "HZ")
                                {
                                    if (waybillReceivable.ActualDeclaredValue == null)
                                    {
                                        throw new Exception("运单" + waybillReceivable.Number + "没有货值");
                                    }

                                    // The tax rate comes from the port entry whose Code parses to
                                    // a positive number. For example, Code "13" gives a quantity
                                    // of 0.13, and with a declared value of 1000 as unit price the
                                    // amount becomes 130.000.
                                    SupportInfoModel model3 = zcgjlist.FirstOrDefault((r) => { return r.Id == waybillReceivable.PortId && (StringHelper.ToLong(r.Code) > 0); });
                                    if (model3 == null)
                                    {
                                        throw new Exception("运单目的地" + waybillReceivable.Number + "没有设置税率");
                                    }
                                    receivableInfoModel.ChargeQuantity = Transformation.ToDecimal(model3.Code) / 100;  //（目的港）对应的价目表的税率，税率不为0
                                    receivableInfoModel.UnitPrice = waybillReceivable.ActualDeclaredValue;  //申明价值字段（船代）带过来默认计费值
                                }
                                else if (model2.Number == "PS")   //批数
                                {
                                    receivableInfoModel.ChargeQuantity = MLI;
                                }
                                else if (model2.Number == "1")   //系统默认
                                {
                                    receivableInfoModel.ChargeQuantity = MLI;
                                }


                                // The amount is quantity times unit price, rounded to three
                                // decimals. For a charge unit Number not matched above, the
                                // submitted ChargeQuantity is kept and only the amount is
                                // recomputed.
                                receivableInfoModel.Amount = Transformation.ToDecimal(
                                       Transformation.ToDecimal(receivableInfoModel.ChargeQuantity * receivableInfoModel.UnitPrice).ToString("0.000"));

                            }
                            // The CheckReceivableExists call, made with false inside the
                            // transaction, is skipped when the login company name contains the
                            // literal text.
                            if (userSession.LoginCompany.IndexOf("志通") == -1)
                            {
                                CheckReceivableExists(receivableInfoModel, connection, transaction, false);
                            }
                            if (receivableInfoModel.Id != null && receivableInfoModel.Id > 0)
                            {
                                receivableInfoModel.ModifierId = userSession.UserId;
                                receivableInfoModel.ModifyDate = System.DateTime.Now.ToString();
                                // Builds the SET list and primary-key condition from the model's
                                // fields. Values are bound from the model as Dapper parameters.
                                SearchFormateModel searchFill = CommonFunctionHelper.GetSearchFormate(receivableInfoModel);
                                //修改记录
                                string sql_m = string.Format(@"Update T_AR_RECEIVABLE set {0}
                                                where {1}
                                                and not exists (
                                                    select 1 from T_AR_STATEMENTRECEIVABLE
                                                    where FRECEIVABLEID=@Id
                                                );", searchFill.UpdateField, searchFill.PKField);
                                // The NOT EXISTS guard makes the update affect zero rows when the
                                // receivable was linked to a statement after the snapshot was
                                // taken.
                                int o = connection.Execute(sql_m, receivableInfoModel, transaction);
                                // On zero rows the snapshot is read again. If the line is now
                                // statement-linked, it is handled like the early check and the
                                // loop moves on; otherwise the zero-row result falls through and
                                // is not logged.
                                if (o <= 0)
                                {
                                    Dictionary<long, ReceivableStatementSnapshot> currentSnapshots = QueryStatementReceivableSnapshots(connection, new long?[] { receivableInfoModel.Id }, transaction);
                                    if (currentSnapshots.TryGetValue(receivableInfoModel.Id.Value, out ReceivableStatementSnapshot currentReceivable))
                                    {
                                        if (HasReceivableChanged(receivableInfoModel, currentReceivable))
                                        {
                                            blockedList.Add(CreateReceivableBlockedFee(receivableInfoModel));
                                        }
                                        continue;
                                    }
                                }
                                isok = o > 0;
                                if (isok)
                                {
                                    logger.Info($"收货单{receivableInfoModel.WayBillId}修改应收成功。参数：{StringUtils.JsonToString(receivableInfoModel)}");
                                }
                            }
                            else
                            {
                                receivableInfoModel.CreaterId = userSession.UserId;
                                SearchFormateModel searchFill = CommonFunctionHelper.GetSearchFormate(receivableInfoModel);
                                string sql = $@"insert T_AR_RECEIVABLE {searchFill.InsertField}
                                                                values {searchFill.InsertValue};SELECT SCOPE_IDENTITY();";
                                //插入数据
                                int rid = connection.QueryFirstOrDefault<int>(sql, receivableInfoModel, transaction);
                                isok = rid > 0;
                                receivableInfoModel.Id = rid;
                                if (isok)
                                {
                                    logger.Info($"收货单{receivableInfoModel.WayBillId}添加应收成功。参数：{StringUtils.JsonToString(receivableInfoModel)}");
                                }
                                // An extra tax line is added only for a newly inserted YDYF fee,
                                // and only when a YDXFS fee type exists and the waybill's port has
                                // a positive tax rate.
                                if (ydfylx.Any(r => r.Id == receivableInfoModel.ExpenseTypeId && r.Number == "YDYF")
                                    && ydfylx.Any(r => r.Number == "YDXFS")
                                    && zcgjlist.Any(r => r.Id == waybillReceivable.PortId && (StringHelper.ToLong(r.Code) > 0)))
                                {
                                    string currencyNumber = connection.QueryFirstOrDefault<string>("select FNUMBER from T_BD_CURRENCY where FID=@Id", new { Id = receivableInfoModel.CurrencyId }, transaction);
                                    string isTax = connection.QueryFirstOrDefault<string>("select FISTAX from T_BD_CUSTOMER where FID=@Id", new { Id = receivableInfoModel.CustomerId }, transaction);
                                    // The extra line also requires a currency number other than
                                    // RMB or CNY and a customer whose FISTAX value is "是".
                                    if (currencyNumber != "RMB" && currencyNumber != "CNY" && isTax == "是")
                                    {
                                        // For example, an original amount of 500 with a port Code
                                        // of "6" gives quantity 0.06 and amount 30.00. This amount
                                        // is rounded to two decimals, unlike the three used above.
                                        ReceivableData dataModel = StringHelper.DeepCopyJson(receivableInfoModel);
                                        SupportInfoModel ydexfs = ydfylx.FirstOrDefault(r => r.Number == "YDXFS");
                                        SupportInfoModel supportInfoModel = zcgjlist.FirstOrDefault((r) => { return r.Id == waybillReceivable.PortId && (StringHelper.ToLong(r.Code) > 0); });
                                        dataModel.Id = null;
                                        dataModel.ExpenseTypeId = ydexfs.Id;
                                        dataModel.UnitPrice = receivableInfoModel.Amount;
                                        dataModel.ChargeQuantity = Transformation.ToDecimal(supportInfoModel.Code) / 100;
                                        dataModel.Amount = Transformation.ToDecimal(Transformation.ToDecimal(dataModel.ChargeQuantity * dataModel.UnitPrice).ToString("0.00"));
                                        //插入数据
                                        connection.QueryFirstOrDefault<int>(sql, dataModel, transaction);
                                    }
                                }
                            }
                        }
                        transaction.Commit();
                    }
                    catch (Exception)
                    {
                        // Any failure, including those thrown by the lock, waybill and rate checks
                        // above, undoes every insert and update in the batch before the exception
                        // is rethrown.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
            // Runs after the commit and outside the transaction, writing one log entry per
            // distinct waybill, including waybills whose lines were all blocked or skipped.
            IEnumerable<long?> wayBillIds = batchReceivables.Receivables.Select(r => r.WayBillId).Distinct();
            foreach (long? id in wayBillIds)
            {
                CommonDALHelper.WriteOperateLog(new OperationLogModel
                {
                    UserId = userSession.UserId,
                    BillId = id,
                    TableName = DBTableName.WAYBILL,
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = "管理应收",
                    Contents = string.Format("收货单{0}管理应收", id),
                    JsonData = "",
                    Remarks = ""
                });
            }
            // Success is reported even when some lines were blocked; the message and the returned
            // list tell the caller which changes did not take effect.
            rmodel.code = HttpResponseCode.Success;
            rmodel.data = blockedList;
            rmodel.msg = blockedList.Count > 0 ? "保存完成，但部分应收修改未生效" : "保存成功";
            return rmodel;
        }
        #endregion
    }
}
