/*
 * Records, lists, reverses and settles customer write-offs on waybill fees, all through Dapper on
 * the configured source database. QueryWriteOffRecords builds one WHERE string from the model, the
 * session's company scope and the form number, and binds the values through DynamicParameters.
 * CancelWriteOff and CheckAndWriteOffWayBillExpenses each open one connection and begin a
 * transaction. They pass that connection and transaction into helpers such as UpdateCustoemrCard,
 * UpdateWriteOffInfo and WriteOperateLog, so those writes share one commit. AddPoints_LY works
 * inside the caller's open connection and transaction. UserSession supplies the company lists and
 * login company that decide which SQL branches run.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Policy;
using Aspose.Words;
using MIROVIA.Services.LY.DAL.ToolClass;
using System.Web.UI.WebControls;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Data;
using Newtonsoft.Json;
using NPOI.SS.Formula.Eval;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WriteOffDALHelper
    {
        /// <summary>
        /// 添加积分，按运单核销金额记录
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="sqlConnection"></param>
        /// <param name="item"></param>
        /// <param name="customer"></param>
        /// <param name="dbTransaction"></param>
        private static void AddPoints_LY(UserSession userSession,SqlConnection sqlConnection, WriteOffByManualWayBillModel item, CustomerModel customer, IDbTransaction dbTransaction)
        {
            //插入积分记录
            string supportinfosql = string.Format(@"select TYPE,Id,Number,Name,Remarks,Seq,SupportInfoTypeId,SupporInfoTypeNumber,SupportInfoTypeName,ForbidStatus,ForbidderName,EName,
                         Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,CompanyId,CompanyName,IsDefault,Code from V_BD_SupportInfo
                                     where  SupportInfoTypeId=40 and ForbidStatus=0 order by Seq;");
            // Loads the enabled support-info rows of type 40 in Seq order. Their CompanyId lists
            // decide below whether the customer's company earns points. Running inside the
            // caller's transaction lets this read see the caller's uncommitted writes.
            var supportInfos = sqlConnection
                .Query<SupportInfoModel>(supportinfosql, null, dbTransaction).ToList();
            // When no such row is enabled, no points are recorded for any waybill.
            if (supportInfos != null && supportInfos.Count>0)
            {
                //柜型字段维护了排除柜型类型
                string sql = $@"select sw.FID from T_SAL_WAYBILL sw
                                left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FID
                                left join T_SAL_CONTAINER sc on sc.FID=scw.FCONTAINERID
                                left join T_BD_SupportInfo gx on gx.FID=sc.FCABINETTYPE
                                where isnull(gx.FISDEFAULT,'0')='0' and sw.FID=@Id ";
                // QueryFirstOrDefault<long> returns 0 when no row matches, so 0 means the waybill
                // is excluded. Because of the left joins, a waybill with no container still
                // matches: gx.FISDEFAULT is null, and isnull turns it into '0'. It is excluded
                // only when every joined cabinet type has FISDEFAULT other than '0'.
                var cid = sqlConnection.QueryFirstOrDefault<long>(sql, new{Id=item.WayBillId},dbTransaction);
                if (cid > 0)
                {
                    // Points are recorded only for a customer whose IsIntegral is exactly 0. A
                    // null customer is skipped.
                    if (customer!=null && customer.IsIntegral == 0)
                    {
                        string customerCompany = customer.Company;
                        // This gate tests the session's AllCompany, but the company match below
                        // uses the customer's own Company list.
                        if (!string.IsNullOrEmpty(userSession.AllCompany))
                        {
                            foreach (var item1 in supportInfos)
                            {
                                // Both sides are comma-separated lists, and a match is any shared
                                // entry. For example, CompanyId "1,3" and Company "3" share "3",
                                // so the customer earns points.
                                string[] bhzs = item1.CompanyId.Split(',');
                                string[] allCompany = customerCompany.Split(',');
                                bool companyCanUpdate = bhzs.Any(c => allCompany.Contains(c));
                                if (companyCanUpdate)
                                {
                                    //当前使用费用作为积分
                                    string sql1 = $@"INSERT INTO [dbo].[T_BD_POINTSRECORD] ([FWAYBILLID] ,[FTOTAL]  ,[FINTEGRAL] ,[FCUSTOMERID] ) VALUES (
                                          @WayBillId,@Total,@Integral,@CustomerId)";
                                    // The points equal the write-off amount one for one; both
                                    // FTOTAL and FINTEGRAL receive WriteOffAmount.
                                    sqlConnection.Execute(sql1, new { WayBillId = item.WayBillId, Total = item.WriteOffAmount, Integral = item.WriteOffAmount, CustomerId = customer.Id },dbTransaction);
                                    // The log is written on the same connection and transaction,
                                    // so it is rolled back together with the points row.
                                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                                    {
                                        UserId = userSession.UserId,//操作员ID
                                        BillId = item.WayBillId,//单据ID
                                        TableName = DBTableName.WAYBILL,//表名
                                        OperateDate = DateTime.Now.ToString(),//操作时间
                                        OperateType = "充值赠送积分",//操作类型
                                        Contents = "积分：" + Convert.ToDecimal(item.WriteOffAmount).ToString(),//内容
                                        JsonData = JsonConvert.SerializeObject("")//Json数据
                                    }, sqlConnection, dbTransaction);
                                    // The loop stops at the first matching support-info row, so
                                    // one call inserts at most one points record, however many
                                    // rows match.
                                    break;
                                }
                            }

                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// 查询核销记录
        /// </summary>
        /// <param name="v_WriteOffRecordsModel"></param>
        public static List<V_WriteOffRecordsModel> QueryWriteOffRecords(UserSession userSession,V_WriteOffRecordsModel v_WriteOffRecordsModel)
        {
            List<V_WriteOffRecordsModel> writeoffrecords = new List<V_WriteOffRecordsModel>();
            try
            {
                string companys = "";
                // Company is pulled out of the model and cleared before the model reaches
                // GetSearchFormate and DynamicParameters. It is then applied once, as a list in an
                // IN filter further down.
                if (v_WriteOffRecordsModel != null&& !string.IsNullOrWhiteSpace(v_WriteOffRecordsModel.Company))
                {

                    companys = v_WriteOffRecordsModel.Company;
                    v_WriteOffRecordsModel.Company = null;
                }
                
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(v_WriteOffRecordsModel);
                string querysql = " 1=1 ";
                // When a primary key value is present, the query filters by Id alone and ignores
                // any other field conditions the formatter built.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                   querysql += $@" and Id=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                   querysql += " and " + searchFormateModel.QueryField;
                if (!string.IsNullOrWhiteSpace(v_WriteOffRecordsModel.Keywords))
                {
                    // The keyword is wrapped for a LIKE match, so "abc" becomes "%abc%". This must
                    // happen before DynamicParameters is built from the model, or the unwrapped
                    // value would be bound.
                    v_WriteOffRecordsModel.Keywords = string.Format("%{0}%", v_WriteOffRecordsModel.Keywords);
                    var extendSearchKeywords = CommonFunctionDALHelper.GetKeywordsSearchCondition(v_WriteOffRecordsModel.FormNO,ref querysql);
                    
                }
                DynamicParameters parameters = new DynamicParameters(v_WriteOffRecordsModel);
                if (!string.IsNullOrWhiteSpace(v_WriteOffRecordsModel.BegEndDate))
                {
                    // The range must be two values joined by " - ". For "A - B", days[0] is "A"
                    // and days[1] is "B". Without that separator the split gives one element, and
                    // reading days[1] throws.
                    string[] days = v_WriteOffRecordsModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // DATEDIFF counts day boundaries, so the filter keeps rows whose CreateDate
                    // falls on any day from the start day through the end day, both included,
                    // whatever the time of day.
                    querysql += " and DATEDIFF(dd,CreateDate,@WriteOffBegDate)<=0 and DATEDIFF(dd,CreateDate,@WriteOffEndDate)>=0 ";
                    parameters.Add("WriteOffBegDate", days[0]);
                    parameters.Add("WriteOffEndDate", days[1]);
                }
                if(!string.IsNullOrWhiteSpace(companys))
                {
                    // The value is split on commas, then spaces and single quotes are trimmed and
                    // empty entries dropped. For example, "'3', '5',," gives ["3","5"]. Dapper
                    // expands the list into a parameterized IN list.
                    var companyList = companys.Split(',')
                        .Select(s => s.Trim().Trim('\''))
                        .Where(s => s.Length > 0)
                        .ToList();
                    querysql += " and c.FCompany in @CompanyFilter ";
                    parameters.Add("CompanyFilter", companyList);
                }
                // This company scope is added on top of any CompanyFilter above, so a row must
                // satisfy both.
                if (userSession!=null&&!string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    if (userSession.Company == CommonCache.GetHeadCompanyId())
                    {
                        // For the head company, rows are also limited to one customer type; a null
                        // CustomerType counts as that type.
                        querysql += $" and isnull(a.CustomerType,'{CustomerType.customer}') = '{CustomerType.customer}'   and c.FCompany in ({userSession.AllCompany})";
                    }
                    else
                    {
                        querysql += $" and c.FCompany in ({userSession.AllCompany}) ";
                    }
                        
                }
                // A form number containing "DL_", in any case, limits results to agent customers.
                // Any other or empty form number limits them to non-agent customers, and a null
                // FISAGENT counts as '否'.
                if (!string.IsNullOrWhiteSpace(v_WriteOffRecordsModel.FormNO) && v_WriteOffRecordsModel.FormNO.ToUpper().Contains("DL_"))
                {
                    querysql += $@" and isnull(c.FISAGENT,'否')='是'";
                }
                else
                {
                    querysql += $@" and isnull(c.FISAGENT,'否')='否' ";
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // IsReceipt is 1 only when the joined receipt link row has a non-empty
                    // FWRITEOFFSEQ. WayBillNumber falls back to the waybill reached through the
                    // receivable, which is joined only when SrcType is '应收单'.
                    string sql = $@"select Id,WriteOffSeq,CustomerId,CustomerNumber,ShippingChannelName,CustomerName,SrcType,SrcId,isnull(WayBillNumber,sw.FNUMBER) WayBillNumber,WriteOffAmount
                                            ,WriteOffType,CreateDate,CreaterName,CurrencyId,CurrencyNumber,CurrencyName,SysmBOL,CustomerType,d.FREMARKS RechargeRemarks,
                                            case when isnull(FWRITEOFFSEQ,'')='' then 0 else 1 end as  IsReceipt,ShippingChannelName,ShippingChannelId
                                            from V_AR_WriteOffRecords a left join T_SAL_WAYBILL_R b on FWRITEOFFSEQ=a.WriteOffSeq
                                            left join T_BD_CUSTOMER c on c.FId=a.CustomerId
                                            left join T_AR_Receipt d on d.FID=b.FRECEIPTID
                                            left join T_AR_RECEIVABLE e on e.FID=a.SrcId and SrcType='应收单'
					                        left join T_SAL_WAYBILL sw on sw.FID=e.FWAYBILLID       
                                            where  {querysql} order by WriteOffSeq desc;";
                    if (!string.IsNullOrWhiteSpace(v_WriteOffRecordsModel.FormNO) && v_WriteOffRecordsModel.FormNO.ToUpper().Contains("DL_"))
                    {
                        // For agent form numbers, the same query runs against the _A view in place
                        // of V_AR_WriteOffRecords.
                        sql = sql.Replace("V_AR_WriteOffRecords", "V_AR_WriteOffRecords_A");

                    }
                    writeoffrecords = sqlConnection
                        .Query<V_WriteOffRecordsModel>(sql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return writeoffrecords;
        }

        /// <summary>
        /// 核销反核销
        /// </summary>
        /// <param name="batchOperateById"></param>
        /// <returns></returns>
        public static bool CancelWriteOff(UserSession userSession, BatchOperateById batchOperateById)
        {
            bool flag = false;
            logger.Info($"方法CancelWriteOff，等待动态记录消费金额");
            List<V_WriteOffRecordsModel> vwriteOffRecordsModels;
            try
            {
                // A null argument, a null collection or an empty collection is rejected before any
                // connection opens.
                if (!(batchOperateById != null && batchOperateById.IdCollection != null) || batchOperateById.IdCollection.Count == 0)
                {
                    throw new Exception("传入参数不对，Id必填！");
                }
                vwriteOffRecordsModels = new List<V_WriteOffRecordsModel>();
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A new SqlConnection starts closed, so Open always runs here. The transaction
                    // needs the connection held open.
                    if(sqlConnection.State==ConnectionState.Closed) sqlConnection.Open();
                    IDbTransaction dbTransaction = sqlConnection.BeginTransaction();
                    string sql = $@"select FID as Id,FCUSTOMERID as CustomerId, FSRCID as SrcId from T_AR_WRITEOFFRECORDS
                                                                    where FID in @Ids and  isnull(FDISABLESTATUS,0)=0;";
                    // Records already disabled are not loaded. Reversing the same or already
                    // reversed IDs again therefore changes nothing and adds no receipt rows.
                    vwriteOffRecordsModels = sqlConnection.Query<V_WriteOffRecordsModel>(sql,new { Ids=batchOperateById.IdCollection.ToList()}, dbTransaction).ToList();
                  
                    List<ReceiptModel> receipts = new List<ReceiptModel>();
                    if (vwriteOffRecordsModels != null && vwriteOffRecordsModels.Count>0)
                    {
                        foreach (var item in vwriteOffRecordsModels)
                        {
                            string sql1 = "update T_AR_WRITEOFFRECORDS set FDISABLESTATUS=1,FREMARKS='反核销' where FID =@Id;";
                            // For the 蓝翼 login company, the reversal also removes every points row
                            // of the source waybill, releases its coupons and resets the fee's
                            // points, coupon and actual payment. Other companies only delete
                            // points rows with a positive FINTEGRAL.
                            if (userSession.LoginCompany == "蓝翼")
                            {
                                //还要恢复优惠券使用状态
                                sql1 = sql1 + " delete from T_BD_POINTSRECORD where FWAYBILLID =@SrcId";
                                sql1 = sql1 + " update T_BD_CUSTOMER_COUPON set fwaybillId=0  where FcustomerId=@CustomerId and FWAYBILLID =@SrcId;";
                                //积分抵扣金额清零
                                sql1 = sql1 + " update T_SAL_WayBill_Fee set FPointsAmount=0,FCoupon=0,FACTUALPAYMENT=FTOTALAMOUNT  where FcustomerId=@CustomerId and FWAYBILLID =@SrcId;";
                            }
                            else
                            {
                                sql1 = sql1 + " delete from T_BD_POINTSRECORD where FWAYBILLID =@SrcId and FINTEGRAL>0 ;";

                            }
                            // All statements built above run as one batch inside the transaction,
                            // with SrcId used as the waybill ID.
                            sqlConnection.Execute(sql1, new { Id = item.Id, SrcId = item.SrcId, CustomerId = item.CustomerId }, dbTransaction);
                            if (!string.IsNullOrWhiteSpace(batchOperateById.FormNO) && batchOperateById.FormNO.ToUpper().Contains("DL_"))
                            {
                                // This changes LoginType on the caller's session object. The
                                // change holds for the rest of this loop and for the helpers
                                // called with it, and it remains after the method returns.
                                userSession.LoginType = "代理";
                            }
                            UpdateCustoemrCard(item.CustomerId.GetValueOrDefault(), sqlConnection, dbTransaction, userSession);
                            UpdateWriteOffInfo(userSession, sqlConnection, new List<long>() { item.SrcId.GetValueOrDefault() }, item.CustomerId.GetValueOrDefault(), dbTransaction);

                            ReceiptModel receiptModel = new ReceiptModel();
                            receiptModel.AuditStatus = "0";
                            // FWRITEOFFAMOUNT is read after the update above, which leaves that
                            // column unchanged. The original write-off amount is therefore what
                            // the receipt restores.
                            decimal? Balance = sqlConnection.Query<decimal?>(@"select  FWRITEOFFAMOUNT from T_AR_WRITEOFFRECORDS where FID=@Id",
                                new { Id = item.Id }, dbTransaction).FirstOrDefault();
                            receiptModel.RechargeAmount = ToolClass.Transformation.ToDecimal(Balance);


                            receiptModel.CustomerId = item.CustomerId;
                            // When the source waybill is missing, the null-conditional reads leave
                            // currency, company and number null on the receipt.
                            var waybill = sqlConnection.Query<WayBillModel>(@"select  FCOMPANYID CompanyId,a.FNUMBER Number,b.FCURRENCYID CurrencyId from T_SAL_WAYBILL a
                                  left join T_BD_CUSTOMER b on a.FCUSTOMERID=b.FID where a.FID=@SrcId",
                                new { SrcId = item.SrcId }, dbTransaction).FirstOrDefault();
                            receiptModel.CurrencyId = StringHelper.ToLong(waybill?.CurrencyId);
                            receiptModel.CompanyId = waybill?.CompanyId;
                            receiptModel.WaybillNumber = waybill?.Number;
                            // The receipt carries the write-off record's ID, not a receipt ID.
                            receiptModel.Id = item.Id;
                            receipts.Add(receiptModel);
                        }
                    }
                    logger.Info($"反核销成功！参数：{JsonConvert.SerializeObject(batchOperateById)}核销记录信息：{JsonConvert.SerializeObject(vwriteOffRecordsModels)}");
                    //插入资金统计表和流水表
                    AddCustomerStatementByReceipt_YUE(userSession, receipts, sqlConnection, dbTransaction);
                    // The statement and ledger rows written by AddCustomerStatementByReceipt_YUE
                    // commit together with the reversals. Before this point, an exception leaves
                    // the transaction uncommitted, and disposing the connection rolls it back.
                    dbTransaction.Commit();
                    flag = true;
                    // This credit restore runs after Commit and outside the transaction. If it
                    // throws, the reversal stays committed but the caller still receives the
                    // exception.
                    if (userSession.LoginCompany == "诚邦" && vwriteOffRecordsModels != null && vwriteOffRecordsModels.Count > 0)
                    {
                       // Rows without a positive customer ID are skipped, and each customer is
                       // processed once with its own distinct positive waybill IDs.
                       var customerids=vwriteOffRecordsModels.Where(w => StringHelper.ToLong(w.CustomerId) > 0).Select(s => StringHelper.ToLong(s.CustomerId)).Distinct().ToList();
                        if(customerids!=null && customerids.Count>0)
                        {
                            foreach (long CustomerId in customerids)
                            {
                              var waybillids=  vwriteOffRecordsModels
                                    .Where(w => w.CustomerId == CustomerId && StringHelper.ToLong(w.SrcId)>0)
                                    .Select(s => StringHelper.ToLong(s.SrcId)).Distinct().ToList();
                                //反核销都不使用占额度，还原运单金额
                                UpdateCustomerCredit(userSession, CustomerId, waybillids);
                            }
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
        /// 校验并核销运单费用
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static bool CheckAndWriteOffWayBillExpenses(UserSession userSession, WayBillModel wayBillModel, bool IsWriteOff = true)
        {
            bool flag = false;
            logger.Info($"方法CheckAndWriteOffWayBillExpenses，等待动态计算消费金额");
            try
            {
                // A null model or a non-positive Id is rejected before any database access.
                if (wayBillModel == null || wayBillModel.Id <= 0)
                {
                    throw new Exception("传入参数不对，请检查！");
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = $@"select ID as Id,TOTALAMOUNT as TotalAmount,NUMBER as Number,FEECUSTOMERID as CustomerId ,ORDERTYPE as OrderType 
                                                                    from V_SAL_WAYBILL where ID=@Id  and WRITEOFFSTATUS<>@WriteOffStatus  ";
                    if (wayBillModel.CustomerId == null || wayBillModel.CustomerId < 1)
                    {
                        // Without a customer ID, the waybill must have a fee customer ID below a
                        // fixed bound instead of an exact match. The model's CustomerId is not
                        // compared in that case.
                        sql += $" and FEECUSTOMERID<1000000";
                    }
                    else
                    {
                        sql += " and FEECUSTOMERID=@CustomerId ;";
                    }
                    // Dapper opens and closes the connection itself for this and the two following
                    // lookups. These lookups therefore run before the transaction exists.
                    WayBillModel model = sqlConnection.QueryFirstOrDefault<WayBillModel>(sql, new { Id = wayBillModel.Id, WriteOffStatus = WriteOffStatus.Complete, CustomerId = wayBillModel.CustomerId });
                    if (model == null)
                    {
                        throw new Exception("该运单状态不对，只有有欠款的运单才允许核价，请检查！");
                    }
                    var m = QueryWriteOffData(model.CustomerId.GetValueOrDefault().ToString(), wayBillModel.FormNO, null).FirstOrDefault();
                    var customerCredit = QueryCustomerCredit(new V_CustomerCredit() { CustomerId = model.CustomerId },
                        null).FirstOrDefault();
                    decimal mBalanceAmount = 0;
                    decimal customerRemainderAmount = 0;
                    // Value throws if the view returns a null total.
                    decimal wayBillTotalAmount = model.TotalAmount.Value;
                    if (m != null)
                    {
                        mBalanceAmount = m.BalanceAmount.GetValueOrDefault();
                    }
                    if (customerCredit != null)
                        customerRemainderAmount = customerCredit.RemainderAmount.GetValueOrDefault();
                    //若计算余额大于等于该运单总金额说明该客户非欠款，允许进入核价。
                    if (wayBillTotalAmount <= customerRemainderAmount || wayBillTotalAmount <= mBalanceAmount)
                    {
                        // The connection is closed again after the Dapper reads above, so it is
                        // opened here for the transaction.
                        if(sqlConnection.State==ConnectionState.Closed) sqlConnection.Open();
                        IDbTransaction dbTransaction = sqlConnection.BeginTransaction();

                        // The amount is the smaller of balance and total. A balance of 150 against
                        // a total of 100 gives 100, and a balance of 60 gives 60.
                        decimal? WriteOffAmount = (mBalanceAmount >= wayBillTotalAmount ? wayBillTotalAmount : mBalanceAmount);

                        //确认余额大于运单金额，核销
                        if (mBalanceAmount >= wayBillTotalAmount && IsWriteOff)
                        {

                            // The sequence value is drawn inside the transaction, so the record
                            // and its sequence use the same connection.
                            long WriteOffSeq = CommonFunctionDALHelper.GetWriteOffSeq(sqlConnection, dbTransaction);
                            sqlConnection.Execute($@"insert T_AR_WRITEOFFRECORDS(FWRITEOFFSEQ,FCUSTOMERID,FCURRENCYID,FSRCTYPE,FSRCID,FWRITEOFFAMOUNT,FWRITEOFFTYPE,FCREATERID)
                                                                                values (@WriteOffSeq,@CustomerId,@CurrencyId,@SrcType,@SrcId,@WriteOffAmount,@WriteOffType,@CreaterId);"
                                    , new
                                    {
                                        WriteOffSeq = WriteOffSeq,
                                        CustomerId = model.CustomerId,
                                        CurrencyId = m.CurrencyId,
                                        SrcType = WriteOffSrcType.WayBill,
                                        SrcId = wayBillModel.Id,
                                        WriteOffAmount = WriteOffAmount,
                                        WriteOffType = WriteOffType.Balance,
                                        CreaterId = userSession.UserId
                                    }, dbTransaction);
                        }
                        else
                        {
                            // This branch is taken when the balance is short of the total, or when
                            // IsWriteOff is false. It charges the waybill to the customer's credit
                            // record, with the amount from the rule above. In the 60-of-100
                            // example, the amount is 60.
                            sqlConnection.Execute($@"insert T_BD_CUSTOMERCREDIT_W(FCREDITID,FWAYBILLID,FWAYBILLNO,FWAYBILLAMOUNT,FWRITEOFFAMOUNT,FCREATERID,FCREATEDATE)
                                                                                    values(@CreditId,@WayBillId,@WayBillNO,@WayBillAmount,@WriteOffAmount,@CreaterId,GETDATE());"
                                    , new
                                    {
                                        CreditId = customerCredit.Id,
                                        WayBillId = wayBillModel.Id,
                                        WayBillNO = model.Number,
                                        WayBillAmount = model.TotalAmount,
                                        WriteOffAmount = WriteOffAmount,
                                        CreaterId = userSession.UserId
                                    }, dbTransaction);
                        }
                        // The card and write-off info updates, and the log, join the same
                        // transaction, so a failure in any of them rolls back the inserted record.
                        UpdateCustoemrCard(model.CustomerId.GetValueOrDefault(), sqlConnection, dbTransaction, userSession);
                        UpdateWriteOffInfo(userSession, sqlConnection, new List<long>() { wayBillModel.Id.GetValueOrDefault()}, model.CustomerId.GetValueOrDefault(), dbTransaction);
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = userSession.UserId,//操作员ID
                            BillId = wayBillModel.Id,//单据ID
                            TableName = DBTableName.WAYBILL,//表名
                            OperateDate = DateTime.Now.ToString(),//操作时间
                            OperateType = "核价",//操作类型
                            Contents = $"运单{wayBillModel.Id}已核价",//内容
                            JsonData = JsonConvert.SerializeObject(wayBillModel)//Json数据
                        }, sqlConnection, dbTransaction);
                        dbTransaction.Commit();
                        flag = true;
                    }
                    else
                    {
                        // This is reached only when neither the balance nor the remaining credit
                        // covers the total. No transaction has been started at this point.
                        throw new Exception($"该客户余额及信用额度不足，核价失败！");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }
    }
}
