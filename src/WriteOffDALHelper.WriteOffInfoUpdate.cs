/*
 * Recalculates the settlement state of a batch of waybills for one customer after audit, then
 * rebuilds the rebate receipts tied to them. Almost every statement runs on the caller's
 * sqlConnection inside dbTransaction. The steps run in a fixed order: validate the customer,
 * delete earlier rebate receipts, refresh the written-off amount, actual payment and status on the
 * fee table, insert new rebate receipts, and finally refresh the customer's credit figures. Later
 * steps read values the earlier ones wrote. An agent customer sets userSession.LoginType, which
 * switches the fee-table updates to T_SAL_WAYBILL_FEE_A, and the single sql variable is reused as
 * a buffer from step to step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using System.Data.SqlClient;
using MIROVIA.Services.LY.DAL.ToolClass;
using System.Data;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WriteOffDALHelper
    {
        ///<summary>
        /// 审核后核销更新字段
        ///</summary>
        ///<param name = "userSession" > 操作人 </ param >
        ///<param name = "WayBillIdCollection" > 运单ID集合 </ param >
        ///<param name = "CustomerId" > 客户Id </ param >
        ///<param name = "dbTransaction" > 事务 </ param >
        private static void UpdateWriteOffInfo(UserSession userSession, SqlConnection sqlConnection, List<long> WayBillIdCollection, long CustomerId, IDbTransaction dbTransaction)
        {
            // Any exception thrown here, including the validation exceptions below, leaves the
            // method before later steps run, so the caller's transaction holds only partial work.
            try
            {
                // A null FISAGENT is read as '否', so a customer with no agent flag follows the
                // non-agent path.
                var sql = "select isnull(FISAGENT,'否') IsAgent,FID Id,fcompany Company from T_BD_CUSTOMER where FId=@CustomerId";
                // QueryFirstOrDefault returns null when no T_BD_CUSTOMER row matches, which the
                // next check turns into an exception.
                var customer = sqlConnection.QueryFirstOrDefault<CustomerModel>(sql, new { CustomerId }, dbTransaction);
                if (customer == null)
                {
                    throw new Exception("传入的客户信息不存在");
                }
                // Only the exact value '是' selects agent handling; any other text, including the
                // '否' default, skips this block.
                if (customer.IsAgent == "是")
                {
                    // For agents, every requested waybill must already have a row in the agent fee
                    // table T_SAL_WAYBILL_FEE_A before any amounts are written.
                    sql = $"select FID from  T_SAL_WAYBILL_FEE_A t1 where t1.FWaybillID in @Ids ";
                    var aWayBillIdCollection = sqlConnection.Query<long>(sql, new { Ids = WayBillIdCollection }, dbTransaction, true).ToList();
                    // The check compares counts: if 3 ids are passed and only 2 rows come back,
                    // the method throws before anything is deleted or updated.
                    if (aWayBillIdCollection == null || aWayBillIdCollection.Count < WayBillIdCollection.Count)
                    {
                        // The message lists the entries of WayBillIdCollection that do not appear
                        // in the returned list.
                        var Differences = WayBillIdCollection.Except(aWayBillIdCollection).ToList();
                        throw new Exception($"运单{string.Join(",", Differences.ToArray())}需转代理计费后再扣款");
                    }
                    // Every later step in this method that tests LoginType for '代理' reads this
                    // value. If the session already held '代理' on entry, the agent tables are used
                    // even for a non-agent customer.
                    userSession.LoginType = "代理";
                }
                //处理返拥
                sql = "select c.FID,c.FNAME,c.FCOMPANY,c.FCURRENCYID,b.FCUSTOMERID  from T_BD_COMPANY a left join T_BD_CUSTOMER b on a.FID=b.FCOMPANY left join T_BD_CUSTOMER c on a.FHEAD=c.FID where b.FID='" + CustomerId.ToString() + "';";
                //返佣比例
                sql += $"  select  b.FReturnRate as FREMARKS,b.FReturnRate2 as FReturnRate2,b.FDECLAREDVALUERATE DeclaredValueRate  from T_BD_CUSTOMER a left join T_BD_COMPANY b on a.FCOMPANY = b.FID where a.FID = {CustomerId}; ";
                // The batch returns two result sets in statement order. The first holds the head
                // customer of the customer's company, joined through T_BD_COMPANY.FHEAD. The
                // second holds the company's rebate rates.
                var ds = SqlHelper.Query(sql);
                // Row 0 carries the head customer's FID, currency and company, plus the current
                // customer's own FCUSTOMERID, which later selects the first-level or second-level
                // head rebate.
                var dts = ds.Tables[0];//获取分公司
                // The column aliases FREMARKS, FReturnRate2 and DeclaredValueRate are read back by
                // name below. Case differences such as FRETURNRATE2 still resolve, because
                // DataColumnCollection lookups fall back to a case-insensitive match.
                var dts2 = ds.Tables[1];//返佣比例_完成时返

                //返现充值方式ID
                var RechargeMethodId = sqlConnection.QueryFirstOrDefault<long>("select FId from T_BD_SUPPORTINFO where FNUMBER='FLCZ'", null, dbTransaction);

                //删除返利金额  
                sql = "delete T_AR_RECEIPT  where  FWAYBILLID in @Ids and FRECHARGEMETHODID=@RechargeMethodId and FCUSTOMERID in (select FCUSTOMERID from T_BD_Customer t1 where FID=@CustomerId );";
                //逻辑调整：返现是对当前客户的返现，一级返佣是前一个客户的返佣，二级返佣是前二级客户的返佣
                sql += $@"delete T_AR_RECEIPT  where FREMARKS like '%一级返佣%' and FWAYBILLID in @Ids and FRECHARGEMETHODID=@RechargeMethodId and FCUSTOMERID in (select FCUSTOMERID from T_BD_Customer t1 where FID=@CustomerId );";
                // The second-level delete targets the customer two levels up, the FCUSTOMERID of
                // the customer's own FCUSTOMERID. The earlier deletes target the direct
                // FCUSTOMERID.
                sql += $@"delete T_AR_RECEIPT  where FREMARKS like '%二级返佣%' and FWAYBILLID in @Ids and FRECHARGEMETHODID=@RechargeMethodId and FCUSTOMERID in (select t2.FCUSTOMERID from T_BD_Customer t1 left join T_BD_Customer t2 on t1.FCUSTOMERID=t2.FID where t1.FID=@CustomerId );";
                // Head-of-company rebate receipts are removed only when a head row exists, because
                // the deletes need its FID. The FID is concatenated into the text as a quoted
                // string.
                if (dts != null && dts.Rows.Count > 0)
                {
                    // The three head deletes match on the same remark texts that the head inserts
                    // below write. Removing them first keeps a repeated write-off of the same
                    // waybills from stacking duplicate receipts.
                    sql += " delete T_AR_RECEIPT  where FREMARKS like '%给负责人的一级返佣%' and FWAYBILLID in @Ids and FRECHARGEMETHODID=@RechargeMethodId and FCUSTOMERID ='" + dts.Rows[0]["FID"]?.ToString() + "'";
                    sql += " delete T_AR_RECEIPT  where FREMARKS like '%给负责人的二级返佣%' and FWAYBILLID in @Ids and FRECHARGEMETHODID=@RechargeMethodId and FCUSTOMERID ='" + dts.Rows[0]["FID"]?.ToString() + "'";
                    sql += " delete T_AR_RECEIPT  where FREMARKS like '%给负责人按申报价值返佣%' and FWAYBILLID in @Ids and FRECHARGEMETHODID=@RechargeMethodId and FCUSTOMERID ='" + dts.Rows[0]["FID"]?.ToString() + "'";
                }
                // All the deletes share one parameter object, and Dapper expands @Ids into a list
                // for each IN clause.
                sqlConnection.Execute(sql, new { Ids = WayBillIdCollection, Complete = WriteOffStatus.Complete, RechargeMethodId = RechargeMethodId, CustomerId = CustomerId }, dbTransaction);

                //更新已核销金额
                sql = $@"update t1  set t1.FWRITEOFFAMOUNT=ISNULL((select SUM(FWRITEOFFAMOUNT) from T_AR_WRITEOFFRECORDS where FSRCID=t1.FWaybillID and FCUSTOMERID=t1.FCUSTOMERID
                                                         and isnull(FDISABLESTATUS,0)=0),0) 
                                                                                from T_SAL_WAYBILL_FEE t1
                                                                                where t1.FWaybillID in @Ids ;";
                // String Replace rewrites every occurrence of the substring, so any table name
                // added to this SQL that contains T_SAL_WAYBILL_FEE would also be redirected for
                // agents.
                if (userSession.LoginType == "代理")
                {
                    sql = sql.Replace("T_SAL_WAYBILL_FEE", "T_SAL_WAYBILL_FEE_A");
                }
                // The written-off amount is the sum of non-disabled T_AR_WRITEOFFRECORDS for the
                // same waybill and customer, or 0 when there are none. For example, records of 60
                // and 40, with the 40 disabled, give 60.
                sqlConnection.Execute(sql, new { Ids = WayBillIdCollection }, dbTransaction);

                //更新实际付款
                sql = $@"update t1 set t1.FACTUALPAYMENT=t1.FTOTALAMOUNT-t1.FCOUPON-t1.FPointsAmount
                                                      from T_SAL_WAYBILL_FEE t1
                                                      where t1.FWaybillID in @Ids;";
                // Uses the same agent switch as above, so the actual payment is computed on
                // whichever fee table was just updated.
                if (userSession.LoginType == "代理")
                {
                    sql = sql.Replace("T_SAL_WAYBILL_FEE", "T_SAL_WAYBILL_FEE_A");
                }
                // Actual payment is total minus coupon minus points: 120 − 10 − 5 = 105. It must
                // be written before the status step, which compares it with FWRITEOFFAMOUNT.
                sqlConnection.Execute(sql, new { Ids = WayBillIdCollection }, dbTransaction);

                //更新付款状态，核销状态
                sql = $@"update t1 set  t1.FWRITEOFFSTATUS=(case when t1.FACTUALPAYMENT=t1.FWRITEOFFAMOUNT and t1.FACTUALPAYMENT>0 then @Complete when t1.FWRITEOFFAMOUNT>0 then @Partion else '' end),
                                                                 t1.FPAYMENTSTATUS=(case when t1.FACTUALPAYMENT=t1.FWRITEOFFAMOUNT and t1.FACTUALPAYMENT>0 then @Paid  else @TobePaid end)
                                                                             from T_SAL_WAYBILL_FEE t1
                                                                             where t1.FWaybillID in @Ids;";
                // The status step depends on both columns the two previous updates wrote.
                if (userSession.LoginType == "代理")
                {
                    sql = sql.Replace("T_SAL_WAYBILL_FEE", "T_SAL_WAYBILL_FEE_A");
                }
                // Status rules, traced with payment 100 and write-off 100: Complete and Paid. With
                // 100 and 40: Portion and TobePaid. With any write-off of 0 or less, including a
                // payment of 0: '' and TobePaid.
                var reInt = sqlConnection.Execute(sql, new { Ids = WayBillIdCollection, Complete = WriteOffStatus.Complete, Partion = WriteOffStatus.Portion, Paid = PaymentStatus.Paid, TobePaid = PaymentStatus.TobePaid, CustomerId = CustomerId }, dbTransaction);

                //计算返现
                #region 计算返现  
                //查询返现配置信息
                var storeSupplier = sqlConnection.QueryFirstOrDefault<SupportInfoModel>($@"select t3.* from T_BD_Customer t1 	left join T_BD_Customer t2 on t2.FId=t1.FCUSTOMERID 
                                                                        left join V_BD_SUPPORTINFO t3 on t3.Id=t2.FReturnId where t1.FID=@CustomerId", new { CustomerId }, dbTransaction);
                // The config comes from V_BD_SUPPORTINFO, reached through the FReturnId of the
                // customer's parent customer (t2). Its TYPE, IsDefault, Name, EName and Remarks
                // drive the branches in the else block below.
                logger.Info("更新运单，信用额度的核销信息SupportInfoModel参数:" + JsonConvert.SerializeObject(storeSupplier));


                // The head-of-company scheme applies only when both result sets have a row and the
                // head FID is not blank. A head that the left join fails to find gives a DBNull
                // FID, whose ToString is empty, so control falls to the config-driven schemes
                // instead.
                if (dts != null && dts.Rows.Count > 0 && dts2 != null && dts2.Rows.Count > 0 && !string.IsNullOrWhiteSpace(dts.Rows[0]["FID"].ToString()))
                {
                    logger.Info("分公司返利参数");
                    decimal param = 0;
                    decimal params1 = 0;
                    decimal params2 = 0;
                    // The three rates are read in order param, params2, params1. If a conversion
                    // throws, the rates read before the failure keep their values and the rest
                    // stay 0.
                    try
                    {
                        param = dts2.Rows[0]["FREMARKS"].ToDecimal();
                        // Positive rates are percentages: 5 becomes 0.05. A zero or negative rate
                        // is left undivided, and the later > 0 tests then skip its insert.
                        if (param > 0)
                        {
                            param /= 100;
                        }
                        params2 = dts2.Rows[0]["FRETURNRATE2"].ToDecimal();
                        if (params2 > 0)
                        {
                            params2 /= 100;
                        }
                        params1 = dts2.Rows[0]["DeclaredValueRate"].ToDecimal();
                        if (params1 > 0)
                        {
                            params1 /= 100;
                        }
                    }
                    catch (Exception)
                    {

                    }

                    // If the head customer is the current customer's direct FCUSTOMERID, the head
                    // receives the first-level rebate (param). Otherwise the head receives the
                    // second-level rebate (params2).
                    if (dts.Rows[0]["FID"].ToInt() == dts.Rows[0]["FCUSTOMERID"].ToInt())
                    {
                        if (param > 0)
                        {
                            // Head FID, currency and company are formatted into the text as
                            // literals, and {3} repeats the head FID so the WHERE clause requires
                            // it to be positive. The amount is Freight × rate: 200 × 0.05 = 10.
                            sql = string.Format(@"insert T_AR_RECEIPT (FCUSTOMERID,FCURRENCYID,FAMOUNT,FSTATUS,FREMARKS,FCREATEDATE,FCREATERID,FPAIDDATE,FCOMPANYID,FWAYBILLID,FRECHARGEMETHODID,FREBATEPRICE)
                                                        select  {0},{1},a.Freight* @RebatePrice as Amount,
                                                        '返佣' as FSTATUS, '客户'+a.CustomerName+ '给负责人的一级返佣' as FREMARKS,GETDATE(),@CREATERID,GETDATE(),{2},a.Id ,@RechargeMethodId ,
                                                        @RebatePrice as RebatePrice from  V_SAL_WayBill a 
                                                     
                                                    
                                                    where ActualPayment=WRITEOFFAMOUNT and ActualPayment>0 and CUSTOMERID=@CustomerId and {3}>0 and a.Id in @Ids",
                                dts.Rows[0]["FID"], dts.Rows[0]["FCURRENCYID"], dts.Rows[0]["FCOMPANY"], dts.Rows[0]["FID"]
                                );

                            // Only waybills in the batch whose ActualPayment equals WRITEOFFAMOUNT
                            // and is above zero produce a receipt, which is the same test that
                            // sets Complete above.
                            sqlConnection.Execute(sql, new
                            {
                                CustomerId = CustomerId,
                                CREATERID = userSession.UserId,
                                RechargeMethodId = RechargeMethodId,
                                Ids = WayBillIdCollection,
                                Trader = "",
                                Trader_E = "",
                                RebatePrice = param
                            }, dbTransaction);
                        }
                    }
                    else
                    {
                        if (params2 > 0)
                        {
                            // This insert has the same shape as the first-level insert; only the
                            // remark text and the rate (params2) differ.
                            sql = string.Format(@"insert T_AR_RECEIPT (FCUSTOMERID,FCURRENCYID,FAMOUNT,FSTATUS,FREMARKS,FCREATEDATE,FCREATERID,FPAIDDATE,FCOMPANYID,FWAYBILLID,FRECHARGEMETHODID,FREBATEPRICE)
                                                        select  {0},{1},a.Freight* @RebatePrice as Amount,
                                                        '返佣' as FSTATUS, '客户'+a.CustomerName+ '给负责人的二级返佣' as FREMARKS,GETDATE(),@CREATERID,GETDATE(),{2},a.Id ,@RechargeMethodId ,
                                                        @RebatePrice as RebatePrice from  V_SAL_WayBill a 
                                                     
                                                    
                                                    where ActualPayment=WRITEOFFAMOUNT and ActualPayment>0 and CUSTOMERID=@CustomerId and {3}>0 and a.Id in @Ids",
                                dts.Rows[0]["FID"], dts.Rows[0]["FCURRENCYID"], dts.Rows[0]["FCOMPANY"], dts.Rows[0]["FID"]
                                );

                            sqlConnection.Execute(sql, new
                            {
                                CustomerId = CustomerId,
                                CREATERID = userSession.UserId,
                                RechargeMethodId = RechargeMethodId,
                                Ids = WayBillIdCollection,
                                Trader = "",
                                Trader_E = "",
                                RebatePrice = params2
                            }, dbTransaction);
                        }

                    }


                    // The declared-value rebate is added in either level case. Its amount is
                    // TotalDeclaredValue × rate, so a declared value of 1000 at a rate of 1 (0.01)
                    // gives 10.
                    if (params1 > 0)
                    {
                        sql = string.Format(@"insert T_AR_RECEIPT (FCUSTOMERID,FCURRENCYID,FAMOUNT,FSTATUS,FREMARKS,FCREATEDATE,FCREATERID,FPAIDDATE,FCOMPANYID,FWAYBILLID,FRECHARGEMETHODID,FREBATEPRICE)
                                                        select  {0},{1},a.TotalDeclaredValue* @RebatePrice as Amount,
                                                        '返佣' as FSTATUS, '客户'+a.CustomerName+ '给负责人按申报价值返佣' as FREMARKS,GETDATE(),@CREATERID,GETDATE(),{2},a.Id ,@RechargeMethodId ,
                                                        @RebatePrice as RebatePrice from  V_SAL_WayBill a 
                                                     
                                                    
                                                    where ActualPayment=WRITEOFFAMOUNT and ActualPayment>0 and CUSTOMERID=@CustomerId and {3}>0 and a.Id in @Ids",
                            dts.Rows[0]["FID"], dts.Rows[0]["FCURRENCYID"], dts.Rows[0]["FCOMPANY"], dts.Rows[0]["FID"]
                            );

                        sqlConnection.Execute(sql, new
                        {
                            CustomerId = CustomerId,
                            CREATERID = userSession.UserId,
                            RechargeMethodId = RechargeMethodId,
                            Ids = WayBillIdCollection,
                            Trader = "",
                            Trader_E = "",
                            RebatePrice = params1
                        }, dbTransaction);
                    }
                }
                else
                {
                    // This branch covers a config whose TYPE is blank or '一级分销' and whose
                    // IsDefault is set. The receipt goes to the fee customer's parent
                    // (b.FCUSTOMERID) in the parent's currency and company.
                    if (storeSupplier != null && !string.IsNullOrWhiteSpace(storeSupplier.IsDefault) && (string.IsNullOrWhiteSpace(storeSupplier.TYPE) || storeSupplier.TYPE == "一级分销"))
                    {
                        decimal RebatePrice_W = 0;
                        decimal RebatePrice_V = 0;
                        decimal Param2 = 0;
                        var flag = false;
                        // When IsDefault is "0" and both Name and EName are filled, they hold
                        // per-unit rates for two billing methods. A non-numeric value makes
                        // Convert.ToDecimal throw, which aborts the whole method.
                        if (storeSupplier.IsDefault == "0" && !string.IsNullOrWhiteSpace(storeSupplier.Name) && !string.IsNullOrWhiteSpace(storeSupplier.EName))
                        {
                            RebatePrice_W = Convert.ToDecimal(storeSupplier.Name);
                            RebatePrice_V = Convert.ToDecimal(storeSupplier.EName);

                            // The channel's FBILLINGMETHOD chooses the rate. With '1', a
                            // ChargeVolume of 3 at RebatePrice_V 2 gives 6; any other value uses
                            // RebatePrice_W. The isnull(b.FCUSTOMERID,0) > 0 test skips customers
                            // with no parent.
                            sql = @"insert T_AR_RECEIPT (FCUSTOMERID,FCURRENCYID,FAMOUNT,FSTATUS,FREMARKS,FCREATEDATE,FCREATERID,FPAIDDATE,FCOMPANYID,FWAYBILLID,FRECHARGEMETHODID,FREBATEPRICE)
                                                    select  b.FCUSTOMERID,b.FCURRENCYID,case when c.FBILLINGMETHOD='1' then (a.ChargeVolume* @RebatePrice_V) else (a.ChargeVolume* @RebatePrice_W) end as Amount,
                                                    '返佣' as FSTATUS, '客户'+a.CustomerName+ '返佣' as FREMARKS,GETDATE(),@CREATERID,GETDATE(),b.FCOMPANY,a.Id ,@RechargeMethodId ,
                                                      case when c.FBILLINGMETHOD='1' then  @RebatePrice_V else @RebatePrice_W end as RebatePrice from  V_SAL_WayBill a 
                                                    left join (select t1.FID ,t1.FCUSTOMERID,t2.FCURRENCYID,t2.FCOMPANY from T_BD_Customer t1 
                                                    left join T_BD_Customer t2 on t2.FId=t1.FCUSTOMERID  ) b on b.FId=a.FEECUSTOMERID 
                                                    left join T_BD_SHIPPINGCHANNELENTRY c on c.FId=a.ShippingChannelId
                                                where ActualPayment=WRITEOFFAMOUNT and ActualPayment>0 and CUSTOMERID=@CustomerId and isnull(b.FCUSTOMERID,0)>0 and a.Id in @Ids";
                            // flag guards the Execute, because sql still holds the last UPDATE
                            // text when no insert was built.
                            flag = true;
                        }
                        else
                        {
                            // Otherwise Remarks is a percentage of the actual payment. A blank or
                            // non-numeric Remarks leaves Param2 at 0, so no receipt is written.
                            try
                            {
                                Param2 = Convert.ToDecimal(storeSupplier.Remarks) / 100;
                            }
                            catch
                            {
                            }
                            if (Param2 > 0)
                            {
                                // Amount is ActualPayment × Param2: a Remarks of "3" on a payment
                                // of 500 gives 15.
                                sql = @"insert T_AR_RECEIPT (FCUSTOMERID,FCURRENCYID,FAMOUNT,FSTATUS,FREMARKS,FCREATEDATE,FCREATERID,FPAIDDATE,FCOMPANYID,FWAYBILLID,FRECHARGEMETHODID,FREBATEPRICE)
                                                        select  b.FCUSTOMERID,b.FCURRENCYID,a.ActualPayment* @RebatePrice as Amount,
                                                        '返佣' as FSTATUS, '客户'+a.CustomerName+ '返佣' as FREMARKS,GETDATE(),@CREATERID,GETDATE(),b.FCOMPANY,a.Id ,@RechargeMethodId ,
                                                        @RebatePrice as RebatePrice from  V_SAL_WayBill a 
                                                        left join (select t1.FID, t1.FCUSTOMERID,t2.FCURRENCYID,t2.FCOMPANY from T_BD_Customer t1 
                                                        left join T_BD_Customer t2 on t2.FId=t1.FCUSTOMERID  ) b on b.FId=a.FEECUSTOMERID 
                                                    
                                                    where ActualPayment=WRITEOFFAMOUNT and ActualPayment>0 and CUSTOMERID=@CustomerId and isnull(b.FCUSTOMERID,0)>0 and a.Id in @Ids";
                                flag = true;
                            }
                        }
                        if (flag)
                        {
                            // One parameter object serves both inserts. Each insert ignores the
                            // rate parameters it does not reference.
                            reInt = sqlConnection.Execute(sql, new
                            {
                                CustomerId = CustomerId,
                                CREATERID = userSession.UserId,
                                RechargeMethodId = RechargeMethodId,
                                Ids = WayBillIdCollection,
                                RebatePrice_V = RebatePrice_V,
                                RebatePrice_W = RebatePrice_W,
                                RebatePrice = Param2
                            }, dbTransaction);
                        }
                    }
                    else if (storeSupplier.TYPE == "二级分销")
                    {
                        // Either insert may be left out. If both Remarks and Name are blank,
                        // nothing is executed.
                        sql = "";

                        if (!string.IsNullOrWhiteSpace(storeSupplier.Remarks))
                        {
                            // Here Convert.ToDecimal has no try/catch, so a non-numeric Remarks
                            // throws. The percentage is formatted straight into the SQL text
                            // rather than passed as a parameter.
                            var rebatePrice = Convert.ToDecimal(storeSupplier.Remarks) / 100;
                            // The first-level receipt goes to the fee customer's parent, at
                            // ActualPayment × rate.
                            sql += string.Format(@"insert T_AR_RECEIPT (FCUSTOMERID,FCURRENCYID,FAMOUNT,FSTATUS,FREMARKS,FCREATEDATE,FCREATERID,FPAIDDATE,FCOMPANYID,FWAYBILLID,FRECHARGEMETHODID,FREBATEPRICE)
                                                        select  b.FCUSTOMERID,b.FCURRENCYID,a.ActualPayment* {0} as Amount,
                                                        '返佣' as FSTATUS, '客户'+a.CustomerName+ '一级返佣' as FREMARKS,GETDATE(),@CREATERID,GETDATE(),b.FCOMPANY,a.Id ,@RechargeMethodId ,
                                                        {1} as RebatePrice from  V_SAL_WayBill a 
                                                        left join (select t1.FID, t1.FCUSTOMERID,t2.FCURRENCYID,t2.FCOMPANY from T_BD_Customer t1 
                                                        left join T_BD_Customer t2 on t2.FId=t1.FCUSTOMERID  ) b on b.FId=a.FEECUSTOMERID 
                                                    
                                                    where ActualPayment=WRITEOFFAMOUNT and ActualPayment>0 and CUSTOMERID=@CustomerId and isnull(b.FCUSTOMERID,0)>0 and a.Id in @Ids;", rebatePrice, rebatePrice
                                );
                        }
                        if (!string.IsNullOrWhiteSpace(storeSupplier.Name))
                        {
                            // Name is the second-level percentage. Like Remarks above, it is
                            // parsed without a guard.
                            var rebatePrice = Convert.ToDecimal(storeSupplier.Name) / 100;
                            // In this subquery b.FCUSTOMERID comes from t2, the parent's own
                            // parent. The second-level receipt therefore goes two levels up, while
                            // currency and company still come from the parent.
                            sql += string.Format(@"insert T_AR_RECEIPT (FCUSTOMERID,FCURRENCYID,FAMOUNT,FSTATUS,FREMARKS,FCREATEDATE,FCREATERID,FPAIDDATE,FCOMPANYID,FWAYBILLID,FRECHARGEMETHODID,FREBATEPRICE)
                                                        select  b.FCUSTOMERID,b.FCURRENCYID,a.ActualPayment* {0} as Amount,
                                                        '返佣' as FSTATUS, '客户'+a.CustomerName+ '二级返佣' as FREMARKS,GETDATE(),@CREATERID,GETDATE(),b.FCOMPANY,a.Id ,@RechargeMethodId ,
                                                        {1} as RebatePrice from  V_SAL_WayBill a 
                                                        left join (select t1.FID, t2.FCUSTOMERID,t2.FCURRENCYID,t2.FCOMPANY from T_BD_Customer t1 
                                                        left join T_BD_Customer t2 on t2.FId=t1.FCUSTOMERID 
                                                        left join T_BD_Customer t3 on t3.FId=t2.FCUSTOMERID   ) b on b.FId=a.FEECUSTOMERID 
                                                    
                                                    where ActualPayment=WRITEOFFAMOUNT and ActualPayment>0 and CUSTOMERID=@CustomerId and isnull(b.FCUSTOMERID,0)>0 and a.Id in @Ids;", rebatePrice, rebatePrice
                            );
                        }


                        // Both inserts, when present, run as one batch in a single Execute.
                        if (!string.IsNullOrEmpty(sql))
                        {
                            sqlConnection.Execute(sql, new
                            {
                                CustomerId = CustomerId,
                                CREATERID = userSession.UserId,
                                RechargeMethodId = RechargeMethodId,
                                Ids = WayBillIdCollection
                            }, dbTransaction);
                        }

                    }
                    else if (storeSupplier.TYPE == "赠送金额")
                    {
                        // A fixed amount per qualifying waybill: Name is passed unparsed as both
                        // FAMOUNT and FREBATEPRICE.
                        sql = @"insert T_AR_RECEIPT (FCUSTOMERID,FCURRENCYID,FAMOUNT,FSTATUS,FREMARKS,FCREATEDATE,FCREATERID,FPAIDDATE,FCOMPANYID,FWAYBILLID,FRECHARGEMETHODID,FREBATEPRICE)
                                                        select  b.FCUSTOMERID,b.FCURRENCYID,@RebatePrice as Amount,
                                                        '返佣' as FSTATUS, '客户'+a.CustomerName+ '返佣' as FREMARKS,GETDATE(),@CREATERID,GETDATE(),b.FCOMPANY,a.Id ,@RechargeMethodId ,
                                                        @RebatePrice as RebatePrice from  V_SAL_WayBill a 
                                                        left join (select t1.FID, t1.FCUSTOMERID,t2.FCURRENCYID,t2.FCOMPANY from T_BD_Customer t1 
                                                        left join T_BD_Customer t2 on t2.FId=t1.FCUSTOMERID  ) b on b.FId=a.FEECUSTOMERID 
                                                         where ActualPayment=WRITEOFFAMOUNT and ActualPayment>0 and CUSTOMERID=@CustomerId and isnull(b.FCUSTOMERID,0)>0 and a.Id in @Ids";


                        sqlConnection.Execute(sql, new
                        {
                            CustomerId = CustomerId,
                            CREATERID = userSession.UserId,
                            RechargeMethodId = RechargeMethodId,
                            Ids = WayBillIdCollection,
                            RebatePrice = storeSupplier.Name
                        }, dbTransaction);

                    }
                    else if (storeSupplier.TYPE == "首单每单")
                    {
                        // Combines a fixed first-order amount from Name with a per-order
                        // percentage from Remarks.
                        logger.Info("首单每单返利参数");
                        // This query looks for any paid fee row of this customer outside the
                        // current batch. It reads T_SAL_WAYBILL_FEE whatever LoginType holds.
                        sql = $@"select FWayBillId from T_SAL_WAYBILL_FEE where FPAYMENTSTATUS='已付款' and FWayBillId not in @Id and  FCustomerId=@CustomerId";
                        var waybills = sqlConnection.Query<long>(sql, new { Id = WayBillIdCollection, CustomerId = CustomerId }, dbTransaction, true).ToList();
                        // With no earlier paid waybill, every qualifying waybill in this batch
                        // counts as a first order and gets the fixed Name amount.
                        if (waybills.Count <= 0)
                        {
                            sql = @"insert T_AR_RECEIPT (FCUSTOMERID,FCURRENCYID,FAMOUNT,FSTATUS,FREMARKS,FCREATEDATE,FCREATERID,FPAIDDATE,FCOMPANYID,FWAYBILLID,FRECHARGEMETHODID,FREBATEPRICE)
                                                        select  b.FCUSTOMERID,b.FCURRENCYID,@RebatePrice as Amount,
                                                        '返佣' as FSTATUS, '客户'+a.CustomerName+ '首单每单返佣,首单返佣' as FREMARKS,GETDATE(),@CREATERID,GETDATE(),b.FCOMPANY,a.Id ,@RechargeMethodId ,
                                                        @RebatePrice as RebatePrice from  V_SAL_WayBill a 
                                                        left join (select t1.FID, t1.FCUSTOMERID,t2.FCURRENCYID,t2.FCOMPANY from T_BD_Customer t1 
                                                        left join T_BD_Customer t2 on t2.FId=t1.FCUSTOMERID  ) b on b.FId=a.FEECUSTOMERID 
                                                         where ActualPayment=WRITEOFFAMOUNT and ActualPayment>0 and CUSTOMERID=@CustomerId and isnull(b.FCUSTOMERID,0)>0 and a.Id in @Ids";

                            // This insert writes only when the same payment test as the other
                            // schemes passes. The log below records the SQL text and parameters
                            // even when no rows qualified.
                            sqlConnection.Execute(sql, new
                            {
                                CustomerId = CustomerId,
                                CREATERID = userSession.UserId,
                                RechargeMethodId = RechargeMethodId,
                                Ids = WayBillIdCollection,
                                RebatePrice = storeSupplier.Name
                            }, dbTransaction);
                            logger.Info("首单返利SQL:" + sql + "，参数：" + StringUtils.JsonToString(new
                            {
                                CustomerId = CustomerId,
                                CREATERID = userSession.UserId,
                                RechargeMethodId = RechargeMethodId,
                                Ids = WayBillIdCollection,
                                RebatePrice = storeSupplier.Name
                            }));
                        }
                        // The per-order rebate is written on every call of this branch, including
                        // first orders, which then get two receipts. A Remarks of "2" on a payment
                        // of 300 gives 6.
                        var RebatePrice = storeSupplier.Remarks.ToDecimal() / 100;
                        sql = @"insert T_AR_RECEIPT (FCUSTOMERID,FCURRENCYID,FAMOUNT,FSTATUS,FREMARKS,FCREATEDATE,FCREATERID,FPAIDDATE,FCOMPANYID,FWAYBILLID,FRECHARGEMETHODID,FREBATEPRICE)
                                                    select  b.FCUSTOMERID,b.FCURRENCYID,a.ActualPayment*@RebatePrice as Amount,
                                                    '返佣' as FSTATUS, '客户'+a.CustomerName+ '首单每单返佣,每单返佣' as FREMARKS,GETDATE(),@CREATERID,GETDATE(),b.FCOMPANY,a.Id ,@RechargeMethodId ,
                                                    @RebatePrice as RebatePrice from  V_SAL_WayBill a 
                                                    left join (select t1.FID, t1.FCUSTOMERID,t2.FCURRENCYID,t2.FCOMPANY from T_BD_Customer t1 
                                                    left join T_BD_Customer t2 on t2.FId=t1.FCUSTOMERID  ) b on b.FId=a.FEECUSTOMERID 
                                                        where ActualPayment=WRITEOFFAMOUNT and ActualPayment>0 and CUSTOMERID=@CustomerId and isnull(b.FCUSTOMERID,0)>0 and a.Id in @Ids";

                        // This uses the same parent-customer join and payment filter as the
                        // first-order insert. Only the amount formula and the remark differ.
                        sqlConnection.Execute(sql, new
                        {
                            CustomerId = CustomerId,
                            CREATERID = userSession.UserId,
                            RechargeMethodId = RechargeMethodId,
                            Ids = WayBillIdCollection,
                            RebatePrice = RebatePrice
                        }, dbTransaction);

                        logger.Info("每单返利SQL:" + sql + "，参数：" + StringUtils.JsonToString(new
                        {
                            CustomerId = CustomerId,
                            CREATERID = userSession.UserId,
                            RechargeMethodId = RechargeMethodId,
                            Ids = WayBillIdCollection,
                            RebatePrice = RebatePrice
                        }));
                    }
                }
                #endregion

                //更新信用额度使用记录的已核销金额
                sqlConnection.Execute($@"update t1 set t1.FWRITEOFFAMOUNT=ISNULL((select SUM(FWRITEOFFAMOUNT) from T_AR_WRITEOFFRECORDS where FSRCID=t1.FWAYBILLID and  isnull(FDISABLESTATUS,0)=0),0)
                                                                                ,FMODIFIERID=@ModiferId,FMODIFYDATE=GETDATE()
                                                                                from T_BD_CUSTOMERCREDIT_W t1
                                                                                where t1.FWAYBILLID in @Ids;", new { Ids = WayBillIdCollection, ModiferId = userSession.UserId }, dbTransaction);


                //更新信用额度已使用额度
                sqlConnection.Execute($@"update t1 set t1.FUSEDAMOUNT=ISNULL((select SUM(FWAYBILLAMOUNT-FWRITEOFFAMOUNT) from T_BD_CUSTOMERCREDIT_W where FCREDITID=t1.FID),0)
                                                                            from T_BD_CUSTOMERCREDIT t1
                                                                            where t1.FCUSTOMERID=@CustomerId;", new { CustomerId = CustomerId }, dbTransaction);

                //更新信用额度剩余额度
                sqlConnection.Execute($@"update t1 set t1.FREMAINDERAMOUNT=t1.FAMOUNT-t1.FUSEDAMOUNT,FMODIFYDATE=GETDATE(),t1.FMODIFIERID=@ModifierId
                                                                            from T_BD_CUSTOMERCREDIT t1
                                                                            where t1.FCUSTOMERID=@CustomerId;", new { CustomerId = CustomerId, ModifierId = userSession.UserId }, dbTransaction);
                // The three credit statements above must run in this order. The first recomputes
                // each credit record's written-off amount from non-disabled write-off records. The
                // second sums waybill amount minus written-off amount into FUSEDAMOUNT. The third
                // sets remainder to limit minus used: a limit of 1000 with 300 used leaves 700.
                logger.Info("更新运单，信用额度的核销信息！参数：WayBillIdCollection:" + JsonConvert.SerializeObject(WayBillIdCollection) + "CustomerId:" + CustomerId.ToString());
            }
            catch (Exception ex)
            {
                // The exception is rethrown to the caller, which owns the connection and
                // dbTransaction.
                throw ex;
            }
        }
    }


}
