/*
 * Data-access routines for customer credit lines and for writing off waybill amounts against a
 * customer's balance. Each method issues SQL through Dapper on its own SqlConnection. Adding and
 * modifying a credit build their column lists from CommonFunctionHelper.GetSearchFormate and
 * reject a customer that already has a credit record. The query methods assemble WHERE text from a
 * "1=1" seed. WriteOffByManual first reads the balance through QueryWriteOffData. It then runs one
 * transaction that rejects already-written-off waybills, inserts records, rewrites points, logs
 * the operation, and finishes with UpdateCustoemrCard and two other follow-ups before committing.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WriteOffDALHelper
    {
        #region 客户授信额度
        /// <summary>
        /// 添加客户授信额度
        /// </summary>
        /// <param name="customerCredit"></param>
        /// <returns></returns>
        public static bool AddCustomerCredit(Model.CustomerCredit customerCredit)
        {
            bool result = false;
            try
            {
                // GetSearchFormate derives the INSERT column list and the matching value
                // placeholders from the model, and Dapper binds those placeholders from
                // customerCredit at the Execute call below.
                var SearchFormateModel = CommonFunctionHelper.GetSearchFormate(customerCredit);

                // A null formatted model means there is nothing to insert, so the call stops with
                // an exception instead of returning false.
                if (SearchFormateModel == null) throw new Exception("插入内容不能为空！");
                // The repeat check runs before a connection is opened, so a customer that already
                // has a credit line gets an exception rather than a false result.
                if(CommonFunctionDALHelper.JudgeCustomerCreditRepeat(customerCredit.CustomerId, customerCredit.Id))
                { 
                throw new Exception($"该客户已添加授信额度，不允许重复添加！");
                }


                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    #region T_BD_CUSTOMERCREDIT
                    // Only the table name is fixed here; the columns and values come entirely from
                    // the formatted model.
                    var strsqlCustomerCredit = $@"insert T_BD_CUSTOMERCREDIT {SearchFormateModel.InsertField}
                                                                values {SearchFormateModel.InsertValue};";
                    int resultCustomerCredit = oDapper.Execute(strsqlCustomerCredit, customerCredit);
                    // True when at least one row was inserted; a zero-row insert returns false
                    // without throwing.
                    result = resultCustomerCredit > 0;


                    #endregion
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 更新客户授信额度
        /// </summary>
        /// <param name="customerCredit"></param>
        /// <returns></returns>
        public static bool ModifyCustomerCredit(Model.CustomerCredit customerCredit)
        {
            bool result = false;
            try
            {
                // The same model supplies the SET list, the key condition and the parameter values
                // used by the Execute call below.
                var SearchFormateModel = CommonFunctionHelper.GetSearchFormate(customerCredit);

                if (SearchFormateModel == null) throw new Exception("更新内容不能为空！");
                // PKField becomes the WHERE clause, so an update without a key is refused before
                // any SQL is built.
                if (string.IsNullOrWhiteSpace(SearchFormateModel.PKField)) throw new Exception("更新时不能没有主键！");
                // Passes the record's own Id along with CustomerId to the same repeat check used
                // on insert, and a true answer aborts the update.
                if (CommonFunctionDALHelper.JudgeCustomerCreditRepeat(customerCredit.CustomerId, customerCredit.Id))
                {
                    throw new Exception($"该客户已添加授信额度，不允许重复添加！");
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    #region 

                    var str = $@"Update T_BD_CUSTOMERCREDIT set {SearchFormateModel.UpdateField}
                                                                where  {SearchFormateModel.PKField};";
                    int resultCustomerCredit = oDapper.Execute(str, customerCredit);
                    // True when any row matched the key and was changed.
                    result = resultCustomerCredit > 0;


                    #endregion
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }


        /// <summary>
        /// 作废客户授信额度
        /// </summary>
        /// <param name="userSession">userSession</param>
        /// <param name="forbiddenModel">作废Model</param>
        /// <returns></returns>
        public static bool CancelCustomerCredit(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool result = false;
            try
            {
                // Delegates entirely to the shared Cancel routine with the credit table name,
                // passing the session and forbiddenModel through unchanged.
                result = CommonFunctionDALHelper.Cancel(userSession, DBTableName.CustomerCredit, forbiddenModel);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }


        /// <summary>
        /// 查询客户授信额度
        /// </summary>
        /// <param name="customerCredit"></param>
        /// <returns></returns>
        public static List<V_CustomerCredit> QueryCustomerCredit(V_CustomerCredit customerCredit, UserSession userSession = null)
        {
            List<V_CustomerCredit> result = new List<V_CustomerCredit>();
            try
            {
                // customerCredit is both the source of the filter text and the parameter object
                // that Dapper binds from at the query below.
                var SearchFormateModel = CommonFunctionHelper.GetSearchFormate(customerCredit);

                // The "1=1" seed lets every later condition be appended with a leading " and ".
                string strQueryCondition = " 1=1 ";
                // When a key is present, only Id=@Id is used and the other query fields are
                // ignored; QueryCustomerCreditDetail relies on this branch to fetch one record.
                if (!string.IsNullOrWhiteSpace(SearchFormateModel.PKField))
                {
                    strQueryCondition += $" and Id=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(SearchFormateModel.QueryField)) strQueryCondition += $" and " + SearchFormateModel.QueryField;
                if (!string.IsNullOrWhiteSpace(customerCredit.Keywords))
                {
                    // Keywords is rewritten in place into a LIKE pattern, so "ABC" becomes "%ABC%"
                    // on the caller's own object.
                    customerCredit.Keywords = $"%{customerCredit.Keywords}%";
                    // GetKeywordsSearchCondition receives strQueryCondition by ref and appends its
                    // keyword conditions, chosen by FormNO, directly to it.
                    string KeywordsField = CommonFunctionDALHelper.GetKeywordsSearchCondition(customerCredit.FormNO, ref strQueryCondition);
                }
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    // AllCompany is placed into the SQL text as written, so it must already be a
                    // comma-separated list of company ids.
                    strQueryCondition += $" and CompanyId in ({userSession.AllCompany}) ";
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    string strsql = $@"select Id,Number,CustomerId,CustomerNumber,CustomerName,CurrencyId,CurrencyName,SaleerId
                                                                ,CurrencyNumber,Amount,CreateDate,ModifyDate,CancelStatus,CancelDate,UsedAmount,RemainderAmount,Remarks
                                                                from V_BD_CustomerCredit
                                                                where  {strQueryCondition};";

                    // Dapper binds @Id, @Keywords and any placeholders from QueryField using the
                    // properties of customerCredit.
                    result =oDapper.Query<V_CustomerCredit>(strsql, customerCredit).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 查询客户授信额度详情
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static V_CustomerCredit QueryCustomerCreditDetail(long Id)
        {
            V_CustomerCredit result = new V_CustomerCredit();
            try
            {
                // Non-positive Ids are rejected before any database work.
                if (Id <= 0)
                {
                    throw new Exception("传入参数不对，Id必传！");
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Reuses QueryCustomerCredit with only Id set, so its key branch selects this
                    // record over a separate connection of its own.
                    result = QueryCustomerCredit(new V_CustomerCredit { Id = Id }).FirstOrDefault();

                    // When no credit matches, FirstOrDefault has replaced the initial instance
                    // with null, and null is returned without loading waybills.
                    if (result != null)
                    {
                        result.WayBillCollection = new List<V_CustomerCreditWayBillModel>();
                        string strsql = $@"select Id,CreditId,WayBillId,WayBillNO,WayBillAmount,WriteOffAmount,CreateDate,CreaterName
                                                ,ModifyDate,ModiferName
                                                from V_BD_CustomerCreditWayBill
                                                where CreditId=@Id;";
                        // Loads every waybill line whose CreditId equals the requested Id,
                        // replacing the empty list assigned just before.
                        result.WayBillCollection = oDapper.Query<V_CustomerCreditWayBillModel>(strsql, new { Id = Id }).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        #endregion

        #region 核销
        /// <summary>
        /// 查询 运单
        /// </summary>
        /// <param name="CustomerId"></param>
        /// <param name="keywords"></param>
        /// <returns></returns>
        public static List<V_WriteOffModel> QueryWriteOffData(string CustomerId,string FormNO, string keywords = null)
        {
            List<V_WriteOffModel> result = new List<V_WriteOffModel>();
            try
            {
                // CustomerId arrives as a string and must be non-blank; its format is not checked
                // here.
                if (string.IsNullOrWhiteSpace(CustomerId))
                {
                    throw new Exception("传入客户Id错误！");
                }
                string strWhere = " and 1=1 ";
                if (!string.IsNullOrEmpty(keywords))
                {
                    // One keyword is matched against the waybill number, the inside number, and
                    // the FTel and FMarks columns of the joined waybill table.
                    strWhere += " and (WayBillNumber like @Keywords or InsideNo like @Keywords or a.FTel like @Keywords or a.FMarks like @Keywords  )";
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // NotWriteOffAmount is ActualPayment minus WriteOffAmount, so 500 paid with
                    // 200 written off gives 300. BalanceAmount is ReceivedAmount minus UsedAmount,
                    // which WriteOffByManual compares with the requested total.
                    string strsql = $@"select Id,WayBillNumber,WayBillStatus,WayBillStorageDate,CustomerId,CustomerNumber,
                                                    CustomerName,CurrencyId,CurrencyName,CurrencyNumber,SysmBOL,TotalAmount,Coupon,ActualPayment,PointsAmount
                                                    ,WriteOffAmount,ActualPayment-WriteOffAmount as NotWriteOffAmount,WriteOffStatus,
                                                    (ReceivedAmount-UsedAmount) as BalanceAmount,CurrentWriteOffAmount,
                                                     TrackNo,LoadingDate,InsideNO,DeliveryDate
                                                    from V_SAL_WriteOff
                                                    left join T_SAL_WAYBILL a on WayBillNumber=a.FNUMBER 
                                                    where  CustomerId=@CustomerId " + strWhere + "";
                    // A FormNO containing "DL_" in any letter case switches the source view to
                    // V_SAL_WriteOff_A; the rest of the statement is unchanged.
                    if (!string.IsNullOrWhiteSpace(FormNO) && FormNO.ToUpper().Contains("DL_"))
                    {
                        strsql = strsql.Replace("V_SAL_WriteOff", "V_SAL_WriteOff_A");
                    }
                    // Keywords is always bound, becoming "%%" when keywords is null, but the SQL
                    // only references it when the keyword filter was appended.
                    result = oDapper.Query<V_WriteOffModel>(strsql, new { CustomerId = CustomerId, Keywords = $"%{keywords}%" }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 运单---查询水单
        /// </summary>
        /// <param name="CustomerId"></param>
        /// <param name="FormNO"></param>
        /// <returns></returns>
        public static List<WaterListModel> QueryWaterListData(string CustomerId, string FormNO, UserSession oUserSession)
        {
            List<WaterListModel> result = new List<WaterListModel>();
            try
            {
                if (string.IsNullOrWhiteSpace(CustomerId))
                {
                    throw new Exception("传入客户Id错误！");
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strWhere = "";
                    // Only waybills with a positive total and an unsettled remainder are listed,
                    // so a waybill paid 500 with 500 written off is excluded.
                    strWhere += " and isnull(TotalAmount,0)>0 and ActualPayment-WriteOffAmount > 0";
                    // Subquery e concatenates the InsideNO of every container on a bill with FOR
                    // XML PATH, and STUFF drops the leading comma, so ",C1,C2" becomes "C1,C2".
                    // Subquery scw keeps the largest invoice number per waybill, so each waybill
                    // joins at most one invoice row.
                    string strsql = $@"select WayBillNumber as WayBillId ,ActualPayment-WriteOffAmount as Amount,e.InsideNO ,Coupon,a.Number ,a.LoadingDate,a.DeliveryDate,scw.InvoiceNo
                                                    from V_SAL_WriteOff a  left join (select t3.BillId,max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from V_SAL_ContrainerEntry t1 
                                                left join V_SAL_Container  t2 on t1.ContainerId=t2.Id where t1.BillId=t3.BillId for xml path('')),1,1,'') as InsideNO
												 from  V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.WayBillNumber=e.BillId
                                left join (select FWAYBILLID,max( FINVOICENO) InvoiceNo from T_SAL_CONTAINER_W group by FWAYBILLID)as scw on scw.FWAYBILLID=a.WayBillNumber
                                                    where  CustomerId=@CustomerId   " + strWhere + " ;";

                    // The same "DL_" rule as in QueryWriteOffData swaps the view, so both methods
                    // read the same source for a given FormNO.
                    if (!string.IsNullOrWhiteSpace(FormNO) && FormNO.ToUpper().Contains("DL_"))
                    {
                        strsql = strsql.Replace("V_SAL_WriteOff", "V_SAL_WriteOff_A");
                    }
                    result = oDapper.Query<WaterListModel>(strsql, new { CustomerId = CustomerId }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }



        /// <summary>
        /// 手工核销
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="writeOffByManualModel"></param>
        /// <returns></returns>
        public static bool WriteOffByManual(UserSession userSession, WriteOffByManualModel writeOffByManualModel)
        {
            bool result = false;
            try
            {
                logger.Info("方法WriteOffByManual等待动态记录消费金额");
                // A null model, a zero CustomerId or an empty waybill list is rejected before any
                // lookup.
                if (writeOffByManualModel == null || writeOffByManualModel.CustomerId == 0 || writeOffByManualModel.WayBillCollection == null || writeOffByManualModel.WayBillCollection.Count == 0)
                {
                    throw new Exception("传入参数不对！");
                }
                // Duplicate WayBillIds are collapsed to their first entry and only positive
                // amounts are summed. For example, entries (W1,100), (W1,50), (W2,-10) and (W3,30)
                // give 130.
                decimal singleWriteOffAmount = writeOffByManualModel.WayBillCollection.GroupBy(g => g.WayBillId).Select(s => s.FirstOrDefault()).Where(i => i.WriteOffAmount > 0).Sum(i => i.WriteOffAmount ?? 0);
                // The first row returned for the customer supplies both BalanceAmount and
                // CurrencyId for the whole batch; when there are no rows, customer is null and the
                // check below throws.
                var customer = QueryWriteOffData(writeOffByManualModel.CustomerId.ToString(), writeOffByManualModel.FormNO).FirstOrDefault();
               
                // The balance check happens before a transaction is opened, so a refusal leaves
                // nothing to roll back.
                if (customer == null || customer.BalanceAmount < singleWriteOffAmount)
                {
                    throw new Exception("没有可用的余额及信用额度，请核查！");
                }
                logger.Info("货猫核销打印日志" + writeOffByManualModel.FormNO);
                // A FormNO containing the given marker, or a session whose LoginCompany equals the
                // given value, is refused with an exception before anything is written.
                if (!string.IsNullOrWhiteSpace(writeOffByManualModel.FormNO) && writeOffByManualModel.FormNO.LastIndexOf("server.talrorex") > -1)
                {
                    throw new Exception("余额充足，请联系客服扣款！");
                }
                if (userSession.LoginCompany == "dratetor")
                {
                    throw new Exception("余额充足，请联系客服扣款！");
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The connection is opened explicitly because BeginTransaction requires an
                    // open connection. Every later command passes oDbTransaction, and nothing is
                    // kept unless the Commit at the end is reached.
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    IDbTransaction oDbTransaction = oDapper.BeginTransaction();
                    #region 判断运单是否已经核销

                    var Ids = writeOffByManualModel.WayBillCollection.Select(i => i.WayBillId).ToList();
                    // Dapper expands "in @Ids" into a parameter list, and records whose
                    // FDISABLESTATUS is null or 0 count as active write-offs.
                    string queryStr = $@"select FSRCID from T_AR_WriteOffRecords where isnull(FDISABLESTATUS,0)=0 and FSRCID in @Ids";
                    var writeOffRecordIds = oDapper.Query<string>(queryStr, new { Ids }, oDbTransaction).ToList();
                    if (writeOffRecordIds != null && writeOffRecordIds.Count > 0)
                    {
                        // Any active record aborts the whole batch, and the message lists every
                        // already-written-off waybill.
                        throw new Exception($"运单{string.Join(",", writeOffRecordIds.ToArray())}已核销，请核查！");
                    }
                    //重复id 去除重复
                    writeOffByManualModel.WayBillCollection = writeOffByManualModel.WayBillCollection.GroupBy(g => g.WayBillId).Select(s => s.FirstOrDefault()).ToList();
                    #endregion
                    // Collects one ledger entry per written-off waybill, which is handed to
                    // AddCustomerStatementByReceipt_YUE after the loop.
                    List<ReceiptModel> addTotalAmountList = new List<ReceiptModel>();
                    foreach (var one in writeOffByManualModel.WayBillCollection)
                    {
                        // Waybills with a zero or negative amount get no record, points change,
                        // log entry or ledger entry.
                        if (one.WriteOffAmount <= 0) continue;

                        // Each waybill draws its own write-off sequence number inside the
                        // transaction, and that number is used again below to find the inserted
                        // row.
                        long writeOffSeq = CommonFunctionDALHelper.GetWriteOffSeq(oDapper, oDbTransaction);
                        string strsql = $@"insert T_AR_WRITEOFFRECORDS(FWRITEOFFSEQ,FCUSTOMERID,FCURRENCYID,FSRCTYPE,FSRCID,FWRITEOFFAMOUNT,FWRITEOFFTYPE,FCREATERID)
                                                                                values (@WriteOffSeq,@CustomerId,@CurrencyId,@SrcType,@SrcId,@WriteOffAmount,@WriteOffType,@CreaterId);";
                        var strsqlParam = new
                        {
                            WriteOffSeq = writeOffSeq,
                            CustomerId = writeOffByManualModel.CustomerId,
                            CurrencyId = customer.CurrencyId,
                            SrcType = WriteOffSrcType.WayBill,
                            SrcId = one.WayBillId,
                            WriteOffAmount = one.WriteOffAmount,
                            WriteOffType = WriteOffType.Balance,
                            CreaterId = userSession.UserId
                        };
                        int Point = ToolClass.Transformation.ToInt(one.WriteOffAmount);
                        Point = Point < 1 ? 1 : Point;
                        // These statements run in one batch with the insert. They remove the
                        // waybill's positive points rows and insert a fresh row whose total and
                        // points both copy FACTUALPAYMENT from the waybill fee table.
                        strsql += "delete from T_BD_POINTSRECORD where FWAYBILLID='" + one.WayBillId + "' and FINTEGRAL>0; ";
                        strsql += $@"INSERT INTO [dbo].[T_BD_POINTSRECORD] ([FWAYBILLID] ,[FTOTAL]  ,[FINTEGRAL] ,[FCUSTOMERID] ) 
                                      select FWAYBILLID,FACTUALPAYMENT,FACTUALPAYMENT,FCUSTOMERID from T_SAL_WAYBILL_FEE where FWAYBILLID='{one.WayBillId}' ;";
                        // The anonymous parameter object supplies only the placeholders of the
                        // insert, because the points statements carry the waybill id as text.
                        int resultCustomerCredit = oDapper.Execute(strsql, strsqlParam, oDbTransaction);
                        string deletestr = $@"delete T_BD_CUSTOMERCREDIT_W where FWAYBILLID=@Id;";
                        // Clears every row for this waybill from T_BD_CUSTOMERCREDIT_W inside the
                        // same transaction.
                        var deleteParam = oDapper.Execute(deletestr, new { Id = one.WayBillId }, oDbTransaction);
                        #region 记录操作日志

                        // The log is written on the same connection and transaction, so it is
                        // rolled back together with the write-off if a later step fails.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = one.WayBillId,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Create,
                            Contents = $"手工核销运单{one.WayBillId}",
                            JsonData = JsonConvert.SerializeObject(one)
                        }, oDapper, oDbTransaction);
                        #endregion

                        #region 添加到台账
                        ReceiptModel receiptmodel = new ReceiptModel();
                        // The ledger entry is marked with AuditStatus "1" and carries the amount
                        // just written off.
                        receiptmodel.AuditStatus = "1";
                        receiptmodel.RechargeAmount = one.WriteOffAmount;
                        receiptmodel.CustomerId = writeOffByManualModel.CustomerId;
                        // Company and waybill number come from the waybill, while the currency
                        // comes from its customer record. If the waybill is missing, wayBillInfo
                        // is null and the next line throws, abandoning the whole batch.
                        WayBillModel wayBillInfo = oDapper.Query<WayBillModel>("select  a.FCOMPANYID CompanyId,a.FNUMBER Number,b.FCURRENCYID CurrencyId from T_SAL_WAYBILL a" +
                            "\r\n                                                     left join T_BD_CUSTOMER b on a.FCUSTOMERID=b.FID where a.FID='" + one.WayBillId + "'", null, oDbTransaction).FirstOrDefault();
                        receiptmodel.CurrencyId = wayBillInfo.CurrencyId.ToLong();
                        receiptmodel.CompanyId = wayBillInfo.CompanyId;
                        receiptmodel.WaybillNumber = wayBillInfo.Number;
                        // The record inserted above is located by its sequence and waybill, and
                        // MAX(FId) yields one id; wayBillInfo is reused here only to carry that
                        // Id.
                        wayBillInfo = oDapper.Query<WayBillModel>("  select MAX(FId) Id from  T_AR_WRITEOFFRECORDS where FWRITEOFFSEQ=@WriteOffSeq and FSRCID=@SrcId", new { WriteOffSeq = writeOffSeq, SrcId = one.WayBillId }, oDbTransaction).FirstOrDefault();
                        receiptmodel.Id = wayBillInfo.Id;
                        addTotalAmountList.Add(receiptmodel);
                        #endregion
                    }
                    // Collects every de-duplicated waybill with a non-negative amount, including
                    // zero amounts skipped in the loop, and maps a null id to 0.
                    var modifyWayBillIds = writeOffByManualModel.WayBillCollection.Where(x => x.WriteOffAmount >= 0).Select(i => i.WayBillId ?? 0).Distinct().ToList();
                    if (!string.IsNullOrWhiteSpace(writeOffByManualModel.FormNO) && writeOffByManualModel.FormNO.ToUpper().Contains("DL_"))
                    {
                        // The "DL_" case changes LoginType on the caller's session object before
                        // the follow-up updates receive it.
                        userSession.LoginType = "代理";
                    }
                    // The three follow-ups run after all records are inserted and share the
                    // transaction, so they see the new write-offs and commit or roll back with
                    // them.
                    UpdateCustoemrCard(writeOffByManualModel.CustomerId ?? 0, oDapper, oDbTransaction, userSession);  // 周委托 动态更新金额记录消费金额
                    UpdateWriteOffInfo(userSession, oDapper, modifyWayBillIds, writeOffByManualModel.CustomerId ?? 0, oDbTransaction);    // 手工核销后在添加台账
                    AddCustomerStatementByReceipt_YUE(userSession, addTotalAmountList, oDapper, oDbTransaction);
                    // result becomes true only after a successful commit; any earlier exception
                    // propagates to the caller instead.
                    oDbTransaction.Commit();
                    result = true;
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
        /// Recomputes the customer's card spending as the sum of active write-off amounts and
        /// assigns the highest membership tier that total reaches. The SQL only runs when the
        /// ConnectString setting contains the given marker, and it runs inside the caller's
        /// transaction.
        /// </summary>
        public static bool UpdateCustoemrCard(long CustomerId, SqlConnection oDapper, IDbTransaction oDbTransaction, UserSession userSession)
        { 
            string connectString=System.Configuration.ConfigurationManager.AppSettings["ConnectString"];
            // When the setting lacks the marker, the method logs and returns false without
            // touching the database.
            if (!connectString.Contains("BRIVIVIO"))
             { 
                logger.Info("动态记录消费金额，失败，ConnectString不匹配");
                return false;
            }
            bool result = false;
            logger.Info("开始执行，动态记录消费金额");
            try
            {

               
                // m joins every tier whose FAMOUNT is at or below the total, and the m_higher
                // anti-join keeps only the tier with no higher qualifying tier. With tiers 0, 1000
                // and 5000 and a total of 3200, tier 0 is dropped because 1000 also qualifies, and
                // 1000 is kept. If no tier qualifies, FMEMBERCARDID becomes null while FCOSTAMOUNT
                // is still updated.
                string query = string.Format(@"
                            UPDATE a
                            SET 
                                a.FMEMBERCARDID = m.FID,
                                a.FCOSTAMOUNT = ISNULL(b.total_amount, 0)
                            FROM T_BD_CUSTOMER_CARD a
                            OUTER APPLY (
                                SELECT SUM(FWRITEOFFAMOUNT) AS total_amount
                                FROM T_AR_WRITEOFFRECORDS r
                                WHERE (r.FDISABLESTATUS = 0 OR r.FDISABLESTATUS IS NULL)
                                  AND r.FCUSTOMERID = a.FCUSTOMERID
                            ) b
                            LEFT JOIN T_BD_MEMBERCARDINFO m 
                                ON ISNULL(b.total_amount, 0) >= m.FAMOUNT
                            LEFT JOIN T_BD_MEMBERCARDINFO m_higher 
                                ON ISNULL(b.total_amount, 0) >= m_higher.FAMOUNT 
                               AND m_higher.FAMOUNT > m.FAMOUNT
                            WHERE a.FCUSTOMERID = {0}
                              AND m_higher.FID IS NULL;
                                ", CustomerId);
                logger.Info("进入方法，开始动态记录消费金额，SQL===:" + query);

                // Executing on the caller's transaction lets the sum include write-off records
                // inserted earlier in WriteOffByManual that are not yet committed.
                oDapper.Execute(query, null, oDbTransaction);
            }
            catch (Exception ex)
            {  throw ex;
            }
            return result;
        }

    }
}
