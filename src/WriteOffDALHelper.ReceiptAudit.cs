/*
 * Audits one receipt (top-up) record inside a single SQL transaction. It validates the request and
 * the stored receipt, marks the receipt audited, then either writes off every waybill linked to it
 * or, when none is linked, may add a bonus receipt row. Each write-off checks that the receipt
 * covers the linked balances and that each link matches its waybill's unpaid balance, then records
 * a sequence-numbered write-off, refreshes points and logs the step. Statement entries are then
 * booked according to status and form number, the transaction commits, and a member card and push
 * notifications may follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.Data.SqlClient;
using Dapper;
using System.Data;
using Newtonsoft.Json;
using System.Linq.Expressions;
using MIROVIA.Services.LY.DAL.ToolClass;
namespace MIROVIA.Services.LY.DAL
{
    public partial class WriteOffDALHelper
    {
        /// <summary>
        /// Returns true only after commit and the notification step; every validation failure
        /// throws instead. An uncommitted transaction is rolled back when the connection is
        /// disposed, so none of the SQL work survives a throw before commit.
        /// </summary>
        public static bool AuditReceipt(UserSession userSession, ReceiptModel receiptModel)
        {
            logger.Info("方法AuditReceipt，等待动态记录消费金额" + JsonConvert.SerializeObject(receiptModel));
            bool result = false;
            IDbTransaction trans = null;
            // Becomes true only when the stored receipt's PayType is TopUpMemberCard and the audit
            // update changed a row; after commit it gates the member-card gift.
            bool writeoffbyManual = false;
            try
            {
                // The UpdateField and PKField fragments built here are spliced into the UPDATE
                // below, and Dapper binds their parameters from receiptModel. The PKField check
                // stops an UPDATE from running without a key condition.
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate<ReceiptModel>(receiptModel);
                if (searchModel == null)
                {
                    throw new Exception("审核内容不能为空！");
                }
                if (string.IsNullOrWhiteSpace(searchModel.PKField))
                {
                    throw new Exception("审核时不能没有主键！");
                }
                //准确查询传入的客户ID
                if (receiptModel.CustomerId == null || receiptModel.CustomerId <= 0)
                {
                    logger.Error("审核收款记录：当前充值金额不等于所关联的运单总金额不可核销！充值信息：" + JsonConvert.SerializeObject(receiptModel));
                    throw new Exception("审核的收款记录不能没有关联客户！");
                }
                // The loaded customer is passed to AddPoints_LY later, so its existence is checked
                // before any connection work starts.
                var customerModel = CustomerDALHelper.QueryCustomer(new CustomerModel { Id = receiptModel.CustomerId }).FirstOrDefault();
                if (customerModel == null || customerModel.Id == null || customerModel.Id <= 0)
                {
                    throw new Exception(string.Format("传入的客户信息{0}不存在！", receiptModel.CustomerId));
                }
                // Reloads the stored receipt by Id and FormNO. The stored values, not the
                // request's, drive the amount check, the TopUpMemberCard branch, the statement
                // branch and the fields copied back before the statements.
                var realReceiptModel = ReceiptDALHelper.QueryReceipt(userSession, new ReceiptModel()
                {
                    Id = receiptModel.Id,
                    FormNO = receiptModel.FormNO
                }).FirstOrDefault();
                if (realReceiptModel == null)
                {
                    throw new Exception("所选充值记录已经不存在！");
                }
                // "1" is the audited value, the same one written to receiptModel.AuditStatus
                // before the statements. Rejecting it here keeps a second audit from recording the
                // write-offs and statements twice.
                if (realReceiptModel.AuditStatus == "1")
                {
                    throw new Exception("所选充值记录已经审核不可重复审核！");
                }
                // Every write below passes this one connection and trans to its helper, so each
                // helper's work commits or is discarded together with the rest.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();
                    // Declared outside the update branch because the statement section checks its
                    // Count to decide on per-waybill entries. It stays empty when no receipt row
                    // was updated or no waybill is linked.
                    List<WaterListModel> waterLists = new List<WaterListModel>();//需要修改的水单列表

                    //审核充值记录sql
                    string sqlText = "";
                    sqlText = string.Format(@"Update T_AR_RECEIPT set {0}
                                                                where  {1};", searchModel.UpdateField, searchModel.PKField);
                    var result1 = conn.Execute(sqlText, receiptModel, trans);
                    // The cached entries serve as bonus tiers in the no-waybill branch and are
                    // serialized into the operation logs.
                    var SupportInfos = CommonCache.GetSupportInfoByNumber("CZZS");

                    // result1 is the number of receipt rows the audit update changed. At zero the
                    // write-off, bonus and member-card steps are skipped, but the contact lookup,
                    // statements and commit below still run.
                    if (result1 > 0)
                    {
                        //判断是否已关联运单，若已关联循环遍历修改所关联的运单
                        sqlText = string.Format(@"select r.FWAYBILLID as WayBillId,r.FRECEIPTID as ReceiptId,(a.FACTUALPAYMENT-FWRITEOFFAMOUNT) as Amount ,(select FNUmber Number From T_sal_waybill aa where aa.FID=r.FWAYBILLID) Number
                                            ,(r.FAMOUNT) AmountR,a.FPointsAmount PointsAmount
                                            from T_SAL_WAYBILL_R r left join T_sal_waybill_fee a on a.FwayBillId=r.FWAYBILLID where  FRECEIPTID=@Id;");
                        logger.Error(receiptModel.FormNO?.ToUpper());
                        // A FormNO containing "DL_" (case-insensitive) switches the fee table to
                        // its _A counterpart. The same test switches the write-off view further
                        // down, so both lookups read the same set of tables.
                        if (receiptModel.FormNO != null && receiptModel.FormNO.ToUpper().Contains("DL_"))
                        {
                            sqlText = sqlText.Replace("T_sal_waybill_fee", "T_sal_waybill_fee_A");
                        }
                        logger.Error("审核收款记录：查询的关联运单信息：" + JsonConvert.SerializeObject(waterLists) + "充值信息：" + JsonConvert.SerializeObject(receiptModel) + "查询关联数据的Sql" + sqlText);
                        // Each row is one receipt-to-waybill link. Amount is the fee's actual
                        // payment minus what is already written off, AmountR is the link's own
                        // amount and Number is the waybill number. Through the left join, Amount
                        // is null when the waybill has no fee row.
                        waterLists = conn.Query<WaterListModel>(sqlText, new { Id = receiptModel.Id }, trans).ToList();

                        if (waterLists != null && waterLists.Count > 0)
                        {
                            //校验下当前充值的金额等不等于所有关联的运单总金额
                            decimal WaterAmount = waterLists.Sum(i => i.Amount.GetValueOrDefault());
                            // Null Amounts count as 0 in the sum. The stored receipt must at least
                            // cover the total at 2 decimals: a 100.00 receipt against links of
                            // 60.00 and 50.00 gives 100 < 110 and throws, while a 120.00 receipt
                            // passes.
                            if (Math.Round(realReceiptModel.Amount.Value, 2) < Math.Round(WaterAmount, 2))
                            {
                                logger.Error("审核收款记录：当前充值金额不等于所关联的运单总金额不可核销！关联的运单信息：" + JsonConvert.SerializeObject(waterLists) + "充值信息：" + JsonConvert.SerializeObject(receiptModel));
                                throw new Exception(" 当前充值金额不等于所关联的运单总金额不可核销！");
                            }
                            //判断当前所有的运单关联的运单金额是否等于每个运单的核销金额
                            foreach (var item4 in waterLists)
                            {
                                decimal FPointsAmount = item4.PointsAmount.ToDecimall();
                                if (item4.Amount != (item4.AmountR - item4.PointsAmount))
                                {
                                    logger.Error("审核收款记录： 当前所输入的运单核销金额不等于运单欠款总金额不可核销了！关联的运单信息： " + JsonConvert.SerializeObject(waterLists) + "充值信息：" + JsonConvert.SerializeObject(receiptModel) + "查询的Sql" + sqlText);
                                }
                                //校验单个的运单关联的金额是否大于可核销的金额
                                //同步数据的客户信息【v_sal_write】（只计算进客户对帐单）
                                sqlText = string.Format(@"select ActualPayment-WriteOffAmount as Amount
                                                        from V_SAL_WriteOff a 
                                                        where  CustomerId=@CustomerId and (TotalAmount-WriteOffAmount)>0 and WayBillNumber=@WayBillId;");
                                if (receiptModel.FormNO != null && receiptModel.FormNO.ToUpper().Contains("DL_"))
                                {
                                    sqlText = sqlText.Replace("V_SAL_WriteOff", "V_SAL_WriteOff_A");
                                }
                                // QueryFirstOrDefault<decimal> yields 0 when the view has no row,
                                // such as a waybill of another customer or one with no balance
                                // left. The zero test below then rejects it. Each link must
                                // therefore belong to this customer and still be unpaid.
                                decimal WriteOffAmount = conn.QueryFirstOrDefault<decimal>(sqlText, new { CustomerId = receiptModel.CustomerId, WayBillId = item4.WayBillId }, trans);
                                //可核销金额不能大于未核销金额
                                if (Math.Round(item4.Amount.Value, 2) != Math.Round(WriteOffAmount, 2) || WriteOffAmount <= 0)
                                {
                                    logger.Error("审核收款记录： 当前所输入的运单核销金额不等于运单欠款总金额不可核销了！关联的运单信息： " + JsonConvert.SerializeObject(waterLists) + "充值信息：" + JsonConvert.SerializeObject(receiptModel) + "查询的Sql" + sqlText);
                                    // Example: a link Amount of 50.00 against a view balance of
                                    // 49.99 differs at 2 decimals and throws, abandoning the whole
                                    // audit, including earlier waybills in this loop.
                                    throw new Exception(string.Format("当前所输入的运单核销金额{0}不等于运单欠款总金额{1}不可核销", item4.Amount, WriteOffAmount));
                                }
                                //核销记录
                                //写入核销序列号
                                long WriteOffSeq = CommonFunctionDALHelper.GetWriteOffSeq(conn, trans);
                                // The write-off type defaults to ReceiptBalance. When the request
                                // carries a PayType, it becomes that PayType followed by
                                // OnlineBalance.
                                string PayTypeName = WriteOffType.ReceiptBalance;
                                if (!string.IsNullOrWhiteSpace(receiptModel.PayType))
                                {
                                    PayTypeName = receiptModel.PayType + WriteOffType.OnlineBalance;
                                }
                                // One write-off record is written per waybill. Its amount is the
                                // link's outstanding Amount, and WriteOffSeq, drawn on the same
                                // transaction, ties it to the link row stamped next.
                                sqlText = string.Format(@"insert T_AR_WRITEOFFRECORDS(FWRITEOFFSEQ,FCUSTOMERID,FCURRENCYID,FSRCTYPE,FSRCID,FWRITEOFFAMOUNT,FWRITEOFFTYPE,FCREATERID)
                                                                   values (@WriteOffSeq,@CustomerId,@CurrencyId,@SrcType,@SrcId,@WriteOffAmount,@WriteOffType,@CreaterId);");

                                conn.Execute(sqlText, new
                                {
                                    WriteOffSeq = WriteOffSeq,
                                    CustomerId = receiptModel.CustomerId,
                                    CurrencyId = receiptModel.CurrencyId,
                                    SrcType = WriteOffSrcType.WayBill,
                                    SrcId = item4.WayBillId,
                                    WriteOffAmount = item4.Amount,
                                    WriteOffType = PayTypeName,
                                    CreaterId = userSession.UserId
                                }, trans);
                                //更新运单关联信息
                                sqlText = string.Format(@"update  T_SAL_WAYBILL_R set FWRITEOFFSEQ=@WriteOffSeq  where  FRECEIPTID=@Id and FWAYBILLID=@WayBillId;");
                                // Stamps the link row with the same sequence, so the write-off
                                // record and the receipt-waybill link can be joined later.
                                conn.Execute(sqlText, new { Id = receiptModel.Id, WayBillId = item4.WayBillId, WriteOffSeq = WriteOffSeq }, trans);

                                //是否符合积分有效性判断
                                int receiptRecordYN = item4.Amount.ToInt();
                                receiptRecordYN = receiptRecordYN < 1 ? 1 : receiptRecordYN;

                                string deleteSqlText = "delete  T_BD_CUSTOMERCREDIT_W  where  FWAYBILLID=@Id;";
                                // For login company "jalvera", points are added through
                                // AddPoints_LY. Any other company deletes the positive points row
                                // for the waybill and re-inserts one whose points equal
                                // FACTUALPAYMENT. Both branches clear T_BD_CUSTOMERCREDIT_W for
                                // the waybill.
                                if (userSession != null && userSession.LoginCompany == "jalvera")
                                {
                                    var model = new WriteOffByManualWayBillModel()
                                    {
                                        WayBillId = item4.WayBillId,
                                        WriteOffAmount = item4.Amount
                                    };
                                    // AddPoints_LY works on the same connection and transaction,
                                    // so its points rows are lost with everything else if a later
                                    // waybill fails.
                                    AddPoints_LY(userSession, conn, model, customerModel, trans);
                                }
                                else
                                {
                                    deleteSqlText += "delete from T_BD_POINTSRECORD where FWAYBILLID=@Id and FINTEGRAL>0 ; ";
                                    deleteSqlText += string.Format(@"INSERT INTO [dbo].[T_BD_POINTSRECORD] ([FWAYBILLID] ,[FTOTAL]  ,[FINTEGRAL] ,[FCUSTOMERID] ) 
                                      select FWAYBILLID,FACTUALPAYMENT,FACTUALPAYMENT,FCUSTOMERID from T_SAL_WAYBILL_FEE where FWAYBILLID=@Id ;");
                                }
                                // Runs the batch with @Id bound to the waybill Id. In the
                                // AddPoints_LY branch this runs after that call, so only the
                                // credit-row delete executes there.
                                conn.Execute(deleteSqlText, new { Id = item4.WayBillId }, trans);

                                //此时更新核销记录成功自动审核所关联的运单与核销
                                CommonDALHelper.WriteOperateLog(new OperationLogModel { UserId = userSession.UserId, BillId = item4.WayBillId, TableName = DBTableName.WAYBILL, OperateDate = DateTime.Now.ToString(), OperateType = OperationLogType.Create, Contents = string.Format("审核收款记录核销运单{0}", item4.WayBillId), JsonData = JsonConvert.SerializeObject(item4) }, conn, trans);
                            }
                            //自动计算积分
                            if (!string.IsNullOrWhiteSpace(receiptModel.FormNO) && receiptModel.FormNO.ToUpper().Contains("DL_"))
                            {
                                // Changes the caller's session object, which the following helpers
                                // receive. The new LoginType stays on the session after this
                                // method returns.
                                userSession.LoginType = "代理";
                            }
                            //当前所关联的所有运单ID

                            var WayBillList = waterLists.Where(x=>x.Amount >= 0).Select(i => i.WayBillId.GetValueOrDefault()).Distinct().ToList();
                            // Nulls compare false in Amount >= 0, so links with a null Amount are
                            // left out; null waybill ids become 0. Distinct keeps a waybill linked
                            // twice from being refreshed twice.
                            UpdateWriteOffInfo(userSession, conn, WayBillList, receiptModel.CustomerId.GetValueOrDefault(), trans);
                            // Uses the stored receipt's customer for the card refresh, while the
                            // write-off refresh above uses the request's customer, which the
                            // earlier checks tie to an existing customer.
                            UpdateCustoemrCard(realReceiptModel.CustomerId.GetValueOrDefault(), conn, trans, userSession);
                            logger.Info(" 关联的运单信息： " + JsonConvert.SerializeObject(waterLists) + "充值信息：" + JsonConvert.SerializeObject(receiptModel));
                        }
                        else
                        {
                            //若是还没有运金额这个时候审核需要撤单之前的充值审核记录
                            if (receiptModel.Amount == 0 || receiptModel.Amount == null)
                                receiptModel.Amount = realReceiptModel.Amount;
                            //同时记录日志
                            CommonDALHelper.WriteOperateLog(new OperationLogModel { UserId = userSession.UserId, BillId = receiptModel.Id, TableName = DBTableName.WAYBILL, OperateDate = DateTime.Now.ToString(), OperateType = "更新审核结果", Contents = "充值金额：" + Convert.ToDecimal(receiptModel.Amount), JsonData = JsonConvert.SerializeObject(SupportInfos) }, conn, trans);
                            // The bonus rows are only written when the ConnectString setting
                            // contains one of the two markers. Any other deployment just logs the
                            // audit.
                            string connectString = System.Configuration.ConfigurationManager.AppSettings["ConnectString"];
                            if (connectString.LastIndexOf("YDWL") > -1 || connectString.LastIndexOf("YSSWL") > -1)
                            {
                                //循环该类型的表
                                //系列 充值送起来
                                var i = 0;
                                // Scans the cached tiers in order. The first whose Name parses to
                                // the receipt Amount wins, and the break stops the scan. Amount
                                // was filled from the stored receipt above when the request sent 0
                                // or null.
                                for (; i < SupportInfos.Count(); i++)
                                {
                                    if (SupportInfos[i].Name.ToDecimal() == receiptModel.Amount)
                                    {
                                        // Deletes earlier bonus rows whose PPARENTID is this
                                        // receipt, then copies the receipt row with FAMOUNT taken
                                        // from the tier's EName text, spliced in as SQL, and
                                        // PPARENTID set to this receipt. Re-running therefore
                                        // replaces the bonus rather than adding another.
                                        sqlText = " delete from T_AR_RECEIPT where PPARENTID=@Id;";
                                        sqlText += "insert into T_AR_RECEIPT (FCUSTOMERID,FCURRENCYID,FAMOUNT,FPAIDDATE,FREMARKS,FCREATERID,FAUDITSTATUS,FCOMPANYID,FACCOUNTID,FPayType,FRECHARGECURRENCYID,FRECHARGEAMOUNT,FEXCHANGERATE,PPARENTID)  select FCUSTOMERID,FCURRENCYID,";
                                        sqlText += SupportInfos[i].EName;
                                        sqlText += " ,FPAIDDATE,'充值送',FCREATERID,FAUDITSTATUS,FCOMPANYID,FACCOUNTID,FPayType,FRECHARGECURRENCYID,FRECHARGEAMOUNT,FEXCHANGERATE,";
                                        sqlText += "@Id";
                                        sqlText += " from T_AR_RECEIPT where fid= ";
                                        sqlText += "@Id";
                                        sqlText += ";";
                                        // The operation log is written before the statement runs
                                        // and stores the generated SQL as its JsonData.
                                        CommonDALHelper.WriteOperateLog(new OperationLogModel { UserId = userSession.UserId, BillId = receiptModel.Id, TableName = DBTableName.WAYBILL, OperateDate = DateTime.Now.ToString(), OperateType = "充值送", Contents = string.Format("充值送：" + receiptModel.Id), JsonData = sqlText }, conn, trans);
                                        conn.Execute(sqlText, new { Id = receiptModel.Id }, trans);
                                        break;
                                    }
                                }
                            }
                        }
                        //充值成功之后判断是否是直接扣款，直接扣款的话要记录新的充值记录
                        if (!string.IsNullOrWhiteSpace(realReceiptModel.PayType) && realReceiptModel.PayType.Equals("TopUpMemberCard"))
                        {
                          
                            //记录新的充值记录
                            var receiptReModel = new ReceiptModel
                            {
                                Amount = -realReceiptModel.Amount,
                                PayType = realReceiptModel.PayType,
                                CustomerId = realReceiptModel.CustomerId,
                                CompanyId = realReceiptModel.CompanyId,
                                CurrencyId = realReceiptModel.CurrencyId,
                                CreaterId = realReceiptModel.CreaterId == null ? userSession.UserId : realReceiptModel.CreaterId,
                                CreateDate = DateTime.Now,
                                PaidDate = DateTime.Now.ToString(),
                                Status = receiptModel.Status,
                                AuditStatus = "1",
                                Remarks = "充值会员卡直接扣款"
                            };
                            // Builds an already-audited receipt with the negated stored amount and
                            // the same pay type and customer, so a 500 top-up yields a -500 row.
                            // Its insert fragments come from the same formatter used for the
                            // update.
                            SearchFormateModel receiptModel1 = CommonFunctionHelper.GetSearchFormate<ReceiptModel>(receiptReModel);
                            sqlText = string.Format(@"insert T_AR_RECEIPT {0}
                                                                    values {1};SELECT SCOPE_IDENTITY();", receiptModel1.InsertField, receiptModel1.InsertValue);
                            int Id = conn.QueryFirstOrDefault<int>(sqlText, receiptReModel, trans);
                            // Only ever set inside the result1 > 0 branch. It triggers the
                            // member-card gift after commit.
                            writeoffbyManual = result1 > 0 ? true : false;
                        }
                        
                    };
                    // The inner join returns a row only for a customer that has at least one
                    // receipt. OpenId, ClientId and Company feed the notifications after commit,
                    // and they are read inside the transaction.
                    string customerSql = string.Format(@"select distinct FOPENID as OpenId,FCLIENTID as ClientId,FCOMPANY as Company from T_BD_CUSTOMER t1 inner join T_AR_RECEIPT t2 on t2.FCUSTOMERID=t1.FId 
                                            where t1.FID=@CustomerId ");
                    dynamic dynamicCustomer = conn.Query(customerSql, new { CustomerId = receiptModel.CustomerId, Id = receiptModel.Id }, trans).FirstOrDefault();
                    logger.Info("审核充值记录成功");
                    // Copies the audited status and the stored account, recharge amount and
                    // company onto the request model, so the statement helpers book stored values
                    // rather than request values.
                    receiptModel.AuditStatus = "1";
                    receiptModel.AccountId = realReceiptModel.AccountId;
                    receiptModel.RechargeAmount = realReceiptModel.RechargeAmount;
                    receiptModel.CompanyId = realReceiptModel.CompanyId;
                    // Only one statement path runs. A stored Status of "返佣" gives a rebate entry
                    // and FormNO exactly "kkjl" gives a deduction entry; anything else gives
                    // account and customer entries plus per-waybill entries when waybills were
                    // written off.
                    if (realReceiptModel.Status != null&& realReceiptModel.Status == "返佣") {
                        AddCustomerStatementByReceipt_FanYong(userSession, receiptModel, conn, trans);
                    } else if (receiptModel.FormNO == "kkjl") {
                        AddCustomerStatementByReceipt_KouKuan(userSession, receiptModel, conn, trans);
                    }
                    else
                    {
                        AddReceiptAccountStatement(userSession, receiptModel, conn, trans);
                        AddCustomerStatementByReceipt(userSession, receiptModel, conn, trans);

                        if (waterLists.Count > 0)
                        {
                            //获取单号

                            List<ReceiptModel> receiptModels = new List<ReceiptModel>();
                            // Each waybill gets its own copy of receiptModel carrying that waybill's
                            // amount and number.
                            foreach (var item3 in waterLists)
                            {
                                // Each copy's RechargeAmount is the link's outstanding Amount and
                                // its WaybillNumber is the waybill number, so each per-waybill
                                // statement line carries one waybill's balance.
                                var itemReceipt = receiptModel.DeepCopyJson();
                                itemReceipt.RechargeAmount = item3.Amount;
                                itemReceipt.WaybillNumber = item3.Number;
                                receiptModels.Add(itemReceipt);
                            }

                            AddCustomerStatementByReceipt_WayBill(userSession, receiptModels, conn, trans);
                        }
                    }
                    // Everything written through trans becomes durable here. The member-card gift
                    // and notifications run afterwards, so an exception from them reaches the
                    // caller although the audit is already saved.
                    trans.Commit();
                    //同时记录日志
                    logger.Info("查询到的未修改时的充值信息：" + StringUtils.JsonToString(realReceiptModel));
                    CommonDALHelper.WriteOperateLog(new OperationLogModel { UserId = userSession.UserId, BillId = realReceiptModel.Id, TableName = "T_AR_RECEIPT", OperateDate = DateTime.Now.ToString(), OperateType = "更新审核结果", Contents = "审核充值记录" + realReceiptModel.Id + "金额：" + Convert.ToDecimal(realReceiptModel.Amount), JsonData = JsonConvert.SerializeObject(SupportInfos) }, conn, trans);
                    //若是直接扣款记录新的充值记录（审核充值记录）
                    if (writeoffbyManual)
                    {
                        // The card is looked up using the stored receipt's Status as its number.
                        // GiveMemberCard gets no connection or transaction, so it runs outside the
                        // committed work.
                        var card = CommonCache.GetMemberCardInfoByNumber(realReceiptModel.Status);
                        var cardModel = new CustomerMemberCardModel
                        {
                            CustomerId = receiptModel.CustomerId,
                            CreaterId = realReceiptModel.CreaterId == null ? userSession.UserId : realReceiptModel.CreaterId,
                            MemberCardId = card.Id
                        };
                        MemberCardInfoDALHelper.GiveMemberCard(cardModel);
                    }

                    //推送消息
                    if (dynamicCustomer != null)
                    {
                        // An applet message goes out only when an OpenId exists. Freight is the
                        // request Amount, which the no-waybill branch may have filled from the
                        // stored receipt, and the company's short name also fills an empty
                        // LoginCompany on the session.
                        if (!string.IsNullOrWhiteSpace(dynamicCustomer.OpenId))
                        {
                            AppletMessageModel appletMessageModel = new AppletMessageModel();
                            appletMessageModel.Token = receiptModel.Token;
                            appletMessageModel.openid = dynamicCustomer.OpenId;
                            appletMessageModel.templateId = "YOUR_TEMPLATE_ID";
                            appletMessageModel.OrderId = receiptModel.Id.ToString();
                            appletMessageModel.Freight = receiptModel.Amount;
                            appletMessageModel.OperationDate = DateTime.Now.ToString();
                            appletMessageModel.Status = "已审核";
                            V_CompanyInfoModel companyInfo = CommonCache.GetCompanyInfo(dynamicCustomer.Company);
                            appletMessageModel.CompanyName = companyInfo.ShortName;
                            logger.Info("客户公司" + dynamicCustomer.Company + "公司简称" + companyInfo.ShortName);
                            if (string.IsNullOrWhiteSpace(userSession.LoginCompany))
                            {
                                userSession.LoginCompany = companyInfo.ShortName;
                            }
                            AppletMessageDALHelper.AddPushMessage(appletMessageModel, userSession);
                        }

                        // A ClientId holding the literal text "null" counts as absent. Push
                        // failures are logged and swallowed, so they never change the result.
                        if (!string.IsNullOrWhiteSpace(dynamicCustomer.ClientId) && dynamicCustomer.ClientId != "null")
                        {
                            AppletMessageModel jiGuangPushMessageModel = new AppletMessageModel();
                            jiGuangPushMessageModel.ClientId = dynamicCustomer.ClientId;
                            jiGuangPushMessageModel.Title = "充值成功通知";
                            jiGuangPushMessageModel.Boby = string.Format("您的订单{0}充值成功。", receiptModel.Id.ToString() );
                            try { var info = getuiAPi.GeTuiPushToSingle(jiGuangPushMessageModel); }
                            catch (Exception ex) { logger.Error(ex.ToString()); }
                        }
                    }

                    // This line is reached only when every step above finished without throwing,
                    // so a true result means the audit was committed.
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
    }
}
