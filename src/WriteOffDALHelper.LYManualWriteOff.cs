/*
 * Manually writes off a customer's waybills against the customer's available balance or credit.
 * The input is validated and the customer is loaded. The deduplicated positive amounts are then
 * summed and checked against BalanceAmount from QueryWriteOffData, and some requests are refused
 * by FormNO or login company. Inside one SQL transaction it rejects waybills that are already
 * written off. For each positive line it inserts a write-off record, an optional points record,
 * fee and coupon updates and an operation log. It then refreshes the customer card and write-off
 * info and commits.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 运单核销DAL层
    /// </summary>
    public partial class WriteOffDALHelper
    {
        /// <summary>
        /// 手动核销运单
        /// </summary>
        /// <param name="userSession">登录账户信息</param>
        /// <param name="writeOffByManualModel">核销的数据模型</param>
        /// <returns></returns>
        public static bool WriteOffByManual_LY(UserSession userSession, WriteOffByManualModel writeOffByManualModel)
        {
            // Every failure path throws, so when the method returns, the value is true.
            bool result = false;
            try
            {
                logger.Info("方法WriteOffByManual_LY，等待动态记录消费金额");
                // CustomerId of 0 or an empty WayBillCollection is rejected before any database
                // access.
                if (writeOffByManualModel == null || writeOffByManualModel.CustomerId == 0 || writeOffByManualModel.WayBillCollection == null || writeOffByManualModel.WayBillCollection.Count == 0) { throw new Exception("传入参数不对！"); }
                //根据货主编码获取客户信息
                var customer = CustomerDALHelper.QueryCustomer(new CustomerModel()
                {
                    Id = writeOffByManualModel.CustomerId
                }).FirstOrDefault();
                // A customer row with a null or non-positive Id counts as missing.
                if (customer == null || customer.Id == null || customer.Id <= 0) { throw new Exception($"传入的客户信息{writeOffByManualModel.CustomerId}不存在！"); }

                //计算传入的核销金额总和
                var userAmounts = writeOffByManualModel.WayBillCollection.GroupBy(g => g.WayBillId).Select(s => s.FirstOrDefault()).Where(i => i.WriteOffAmount > 0).Sum(i => i.WriteOffAmount.GetValueOrDefault());

                //根据客户id和单号获取客户当前可用额度
                var writeOffModel = QueryWriteOffData(writeOffByManualModel.CustomerId.ToString(), writeOffByManualModel.FormNO).FirstOrDefault();
                //查询是否信用客户,不区分信用客户和余额客户
                if (writeOffModel == null || writeOffModel.BalanceAmount < userAmounts)
                {
                    // Equality passes: a BalanceAmount of 17 against a total of 17 is allowed. A
                    // null model or a smaller balance is rejected.
                    throw new Exception("没有可用的余额及信用额度，请核查！");
                }

                logger.Info($"货猫核销打印日志{writeOffByManualModel.FormNO}");
                //代表货猫网正常打印 余额|限额充足
                if (!string.IsNullOrWhiteSpace(writeOffByManualModel.FormNO) && writeOffByManualModel.FormNO.LastIndexOf("server.talrorex") > -1)
                {
                    // Requests whose FormNO contains this specific marker text are refused here,
                    // even after the balance check has passed.
                    throw new Exception("余额充足，请联系客服扣款！");
                }

                // A specific LoginCompany value is refused in the same way.
                if (userSession.LoginCompany == "dratetor")
                {
                    throw new Exception("余额充足，请联系客服扣款！");
                }

                // Every write below shares this connection and the transaction opened on it.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // The transaction is committed only at the end, so an exception at any step
                    // leaves nothing committed.
                    var tran = conn.BeginTransaction();

                    //1，需要判断该运单的金额是否已经完成核销，如果有，则不扣钱；不能重复核销
                    //这些只是运单的id 可以筛选
                    var Ids = writeOffByManualModel.WayBillCollection.Select(i => i.WayBillId).ToList();
                    // Only enabled records count, meaning FDISABLESTATUS is null or 0. Dapper
                    // expands the @Ids list into an IN list. The check runs on the raw list, so
                    // any submitted waybill id can trigger it, including ids with zero amounts.
                    var Idstr = $"select FSRCID from T_AR_WriteOffRecords where isnull(FDISABLESTATUS,0)=0 and FSRCID in @Ids";
                    //这里要使用select 查询  判断这个运单是否已经核销
                    var matchedIds = conn.Query<string>(Idstr, new { Ids = Ids }, tran).ToList();
                    // If any waybill already has a record, the whole batch is rejected, not just
                    // that waybill.
                    if (matchedIds != null && matchedIds.Count > 0)
                    {
                        throw new Exception($"运单{string.Join(",", matchedIds.ToArray())}已核销，请核查！");
                    }

                    //需要根据运单号进行分组，防止出现根据账单号和运单Id进行核销后回传运单号有重复数据导致后续账单核销扣款金额计算错误的问题
                    //进行分组只取第一次出现的数据进行后续的核销处理
                    writeOffByManualModel.WayBillCollection = writeOffByManualModel.WayBillCollection.GroupBy(g => g.WayBillId).Select(s => s.FirstOrDefault()).ToList();
                    // After the regrouping above, each WayBillId appears once, matching the
                    // amounts summed for the balance check.
                    foreach (var item in writeOffByManualModel.WayBillCollection)
                    {
                        // Zero or negative lines get no record, no points, no coupon update and no
                        // log.
                        if (item.WriteOffAmount <= 0) { continue; }
                        //生成核销记录信息
                        var writeOffSeq = CommonFunctionDALHelper.GetWriteOffSeq(conn, tran);
                        string sql = $@"insert T_AR_WRITEOFFRECORDS(FWRITEOFFSEQ,FCUSTOMERID,FCURRENCYID,FSRCTYPE,FSRCID,FWRITEOFFAMOUNT,FWRITEOFFTYPE,FCREATERID)
                                                                                values (@WriteOffSeq,@CustomerId,@CurrencyId,@SrcType,@SrcId,@WriteOffAmount,@WriteOffType,@CreaterId);";
                        // PointsAmount and Integral are used only by the points insert appended
                        // below. Integral is negated, so 50 points used is stored as -50.
                        var m = new { WriteOffSeq = writeOffSeq, CustomerId = writeOffByManualModel.CustomerId, CurrencyId = writeOffModel.CurrencyId, SrcType = WriteOffSrcType.WayBill, SrcId = item.WayBillId, WriteOffAmount = item.WriteOffAmount, WriteOffType = WriteOffType.Balance, CreaterId = userSession.UserId, PointsAmount = item.PointsAmount, Integral = -item.UserIntegral.ToInt() };

                        //积分减掉
                        var userIntegral = item.UserIntegral.ToInt();
                        // The points insert is appended to the same SQL text, so both statements
                        // run in the single Execute call further down.
                        if (userIntegral > 0)
                        {
                            sql += "INSERT INTO [dbo].[T_BD_POINTSRECORD] ([FWAYBILLID] ,[FTOTAL]  ,[FINTEGRAL] ,[FCUSTOMERID] ) VALUES (@SrcId,@PointsAmount,@Integral,@CustomerId) ;";
                        }

                        if (userSession != null && userSession.LoginCompany == "jalvera")
                        {
                            // Points are added only for one specific LoginCompany value, using the
                            // same transaction.
                            AddPoints_LY(userSession, conn, item, customer, tran);
                        }

                        //积分优惠归商家，客户不用扣除费用
                        //记录积分优惠金额到运单
                        if (userIntegral > 0 && item.PointsAmount > 0)
                        {
                            // This update and the coupon updates run before the combined insert
                            // batch.
                            conn.Execute("update T_SAL_WAYBILL_FEE set FPointsAmount=@PointsAmount where FWayBillId=@WayBillId", new { PointsAmount = item.PointsAmount, WayBillId = item.WayBillId }, tran);
                        }
                        //优惠券优惠归商家，客户不用扣除费用
                        if (item.Coupon > 0 && item.CouponId > 0)
                        {
                            // Both a positive Coupon amount and a positive CouponId are required.
                            // The customer's coupon row is then linked to this waybill.
                            conn.Execute("update T_SAL_WAYBILL_FEE set FCoupon=@Coupon where FWayBillId=@WayBillId", new { Coupon = item.Coupon, WayBillId = item.WayBillId }, tran);
                            //更新客户优惠券记录表中运单号
                            conn.Execute("update T_BD_CUSTOMER_COUPON set FWaybillId=@WayBillId where FCouponId=@CouponId and FCustomerId=@CustomerId", new { WayBillId = item.WayBillId, CouponId = item.CouponId, CustomerId = writeOffByManualModel.CustomerId }, tran);
                        }
                        // This runs the write-off insert, plus the points insert when one was
                        // appended.
                        int i = conn.Execute(sql, m, tran);
                        // 临时额度自动过期，去掉
                        conn.Execute($"delete T_BD_CUSTOMERCREDIT_W where FWAYBILLID=@Id;", new { Id = item.WayBillId }, tran);
                        //写运单操作记录
                        var operationLog = new OperationLogModel();
                        operationLog.UserId = userSession.UserId;
                        operationLog.BillId = item.WayBillId;
                        operationLog.TableName = DBTableName.WAYBILL;
                        operationLog.OperateDate = System.DateTime.Now.ToString();
                        operationLog.OperateType = OperationLogType.Create;
                        operationLog.Contents = $"手工核销运单{item.WayBillId},使用积分:{item.UserIntegral},核销金额:{item.WriteOffAmount},积分优惠金额:{item.PointsAmount},优惠券优惠金额:{item.Coupon}";
                        operationLog.JsonData = JsonConvert.SerializeObject(item);
                        // The log is written inside the transaction, so it is rolled back together
                        // with the write-off.
                        CommonDALHelper.WriteOperateLog(operationLog, conn, tran);
                    }
                    // Ids for refreshing write-off info include zero-amount lines but not negative
                    // ones. A null WayBillId becomes 0.
                    var ids = writeOffByManualModel.WayBillCollection.Where(x => x.WriteOffAmount >= 0).Select(i => i.WayBillId.GetValueOrDefault()).Distinct().ToList();
                    //代理核销
                    if (!string.IsNullOrWhiteSpace(writeOffByManualModel.FormNO) && writeOffByManualModel.FormNO.ToUpper().Contains("DL_"))
                    {
                        // This changes the caller's session object before UpdateCustoemrCard reads
                        // it. The match on FormNO ignores case.
                        userSession.LoginType = "代理";
                    }
                    // Both refreshes run inside the transaction, so a failure in either undoes all
                    // the inserts above.
                    UpdateCustoemrCard(writeOffByManualModel.CustomerId.GetValueOrDefault(), conn, tran, userSession);
                    UpdateWriteOffInfo(userSession, conn, ids, writeOffByManualModel.CustomerId.GetValueOrDefault(), tran);
                    tran.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are rethrown to the caller.
                throw ex;
            }

            return result;
        }
    }
}
