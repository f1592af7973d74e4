/*
 * Binds batches of waybills to a customer or a salesperson, and looks up and opens group-shipping
 * channels and groups. Each write method validates its input and then opens a connection and a
 * transaction. It looks up and checks the target record, updates the waybill rows by id, and
 * writes one operation log per waybill through CommonDALHelper.WriteOperateLog on the same
 * connection and transaction before committing. QueryShippingChannelGroup reads the group-enabled
 * channels and prices each one through CalWaybillBillingValue. AddGroup inserts new groups from
 * KOL customers' shipping marks after checking that the date range does not overlap an open group.
 */
using Dapper;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json;
using System;
using System.Runtime.Caching;
using NPOI.XWPF.UserModel;
using NPOI.OpenXmlFormats.Dml.WordProcessing;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 绑定客户
        /// </summary>
        /// <returns></returns>
        public static bool RelateCustomer(UserSession userSession, WayBillModels wayBillModels)
        {
            // Only becomes true after Commit succeeds; any earlier exception leaves the method
            // through the rethrow, so callers never see false.
            bool bResult = false;
            IDbTransaction idbtran = null;
            try
            {
                // CustomerId is tested against null, not zero: zero is a valid request that means
                // clear the customer from the waybills.
                if (wayBillModels == null || wayBillModels.CustomerId == null || wayBillModels.wayBills == null || wayBillModels.wayBills.Count == 0)
                {
                    throw new Exception(string.Format("传入的参数不对，运单号和客户编码必填! "));
                }
                // An exception before Commit leaves the transaction uncommitted, and disposing the
                // connection ends it without applying any of the updates or logs.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // The lookup, the status check, both updates and the log rows all pass this
                    // transaction, so the whole batch applies together or not at all.
                    idbtran = conn.BeginTransaction();
                    var sSql = "";
                    CustomerModel customer = null;
                    // With CustomerId 0 the lookup is skipped and customer stays null, which later
                    // selects the clearing update.
                    if (wayBillModels.CustomerId != 0)//如果客户是0，就只清空运单的客户
                    {
                        // Only customers whose FFORBIDSTATUS is 0 are found, so a forbidden
                        // customer is reported the same way as a missing one.
                        sSql = string.Format(@"select FID as Id,FSALEERID as SaleerId,FNAME as Name,FCOMPANY Company from T_BD_CUSTOMER where FID=@CustomerId and FFORBIDSTATUS=0;");
                        customer = conn.QueryFirstOrDefault<CustomerModel>(sSql, new { CustomerId = wayBillModels.CustomerId }, idbtran);
                        if (customer == null)
                        {
                            throw new Exception(string.Format("客户：{0}不存在，请检查！", wayBillModels.CustomerName));
                        }
                    }
                    // The ids come straight from the request list; duplicates are harmless in the
                    // IN lists below.
                    var ids = wayBillModels.wayBills.Select(i => i.Id).ToList();
                    // Selects every requested waybill whose payment status is anything other than
                    // updatedFreight; a single such row blocks the whole batch.
                    sSql = string.Format(@"select * from V_SAL_WAYBILL_FEE where Id in @Ids and  PAYMENTSTATUS<>@PaymentStatus");
                    // Dapper expands the Ids list into an IN parameter list, e.g. ids [5, 9]
                    // become (@Ids1, @Ids2).
                    var wayBills = conn.Query<V_WayBillModel>(sSql, new { Ids = ids, PaymentStatus = PaymentStatus.updatedFreight }, idbtran,buffered:true).ToList();
                    if (wayBills != null && wayBills.Count > 0)
                    {
                        logger.Error("运单关联客户失败!传入参数：" + JsonConvert.SerializeObject(wayBillModels) + "不可修改运单信息：" + JsonConvert.SerializeObject(wayBills));
                        throw new Exception("只有待更新运费状态的运单才可以修改客户！");
                    }
                    int iResult = 0;
                    // A null customer here can only mean CustomerId was 0, because a failed lookup
                    // has already thrown.
                    if (customer == null)
                    {
                        // Sets the customer to 0 on both the waybill and its fee rows but leaves
                        // the salesperson and company as they were.
                        sSql = string.Format(@"update T_SAL_WAYBILL set FCUSTOMERID=@CustomerId, FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FID in @Ids; 
                                                   update T_SAL_WAYBILL_FEE set FCUSTOMERID=@CustomerId where  FWAYBILLID in @Ids");
                        iResult = conn.Execute(sSql, new { CustomerId = 0, Ids = ids, ModifierId = userSession.UserId }, idbtran);
                    }
                    else if (userSession.LoginCompany != "闽菲" && userSession.LoginCompany != "ENT" && userSession.LoginCompany != "银合")
                    {
                        // Reached for login companies other than the three listed in the condition
                        // above; it copies the customer's salesperson and company onto the
                        // waybill, and the company onto the fee rows.
                        sSql = string.Format(@"update T_SAL_WAYBILL set FCUSTOMERID=@CustomerId, FSALERID=@SalerID,FCOMPANYID=@Company, FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE()
                                                        where FID in @Ids; update T_SAL_WAYBILL_FEE set FCUSTOMERID=@CustomerId,FCOMPANYID=@Company where  FWAYBILLID in @Ids");
                        iResult = conn.Execute(sSql, new { CustomerId = customer.Id, Ids = ids, ModifierId = userSession.UserId, SalerID = customer.SaleerId, Company = customer.Company }, idbtran);
                    }
                    else
                    {
                        // Reached for the three listed login companies; salesperson and customer
                        // change, but FCOMPANYID is left unchanged on both tables.
                        sSql = string.Format(@"update T_SAL_WAYBILL set FCUSTOMERID=@CustomerId, FSALERID=@SalerID, FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE()
                                                         where FID in @Ids; update T_SAL_WAYBILL_FEE set FCUSTOMERID=@CustomerId where  FWAYBILLID in @Ids");
                        iResult = conn.Execute(sSql, new { CustomerId = customer.Id, Ids = ids, ModifierId = userSession.UserId, SalerID = customer.SaleerId }, idbtran);
                    }

                    // Execute returns the rows affected by both statements together, e.g. 2
                    // waybills each with 1 fee row gives 4, so any match at all triggers logging.
                    if (iResult > 0)
                    {
                        foreach (var item in wayBillModels.wayBills)
                        {
                            // Each waybill gets its own one-element list and its own
                            // WriteOperateLog call, inside the same transaction as the updates.
                            var loglist = new List<OperationLogModel>();
                            loglist.Add(new OperationLogModel
                            {
                                UserId = userSession.UserId,
                                BillId = item.Id,
                                TableName = DBTableName.WAYBILL,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = OperationLogType.RelateCustomer,
                                Contents = string.Format("运单{1}关联客户，客户名称是[{0}]", wayBillModels.CustomerName, item.Number),
                                JsonData = JsonConvert.SerializeObject(item.Id),
                                Remarks = ""
                            });
                            // Log rows are written before Commit, so they are rolled back with the
                            // updates if a later step fails.
                            CommonDALHelper.WriteOperateLog(loglist, conn, idbtran);
                        }
                    }
                    // Reached even when no rows were updated, in which case nothing is logged and
                    // true is still returned.
                    idbtran.Commit();
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Reaching this line means Commit ran, so the value is always true here.
            return bResult;
        }
        /// <summary>
        /// 东马的绑定客户
        /// </summary>
        /// <returns></returns>
        public static bool RelateCustomer_DM(UserSession userSession, WayBillModels wayBillModels)
        {
            bool bResult = false;
            IDbTransaction idbtran = null;
            try
            {
                // Unlike RelateCustomer, a CustomerId of 0 has no clearing path here; the customer
                // must be found and enabled or the call throws.
                if (wayBillModels == null || wayBillModels.CustomerId == null || wayBillModels.wayBills == null || wayBillModels.wayBills.Count == 0)
                {
                    throw new Exception(string.Format("传入的参数不对，运单号和客户编码必填! "));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // The customer, the status check, the address lookup, the update and the logs
                    // all share this transaction.
                    idbtran = conn.BeginTransaction();
                    var sSql = "";

                    //1.取得客户信息
                    sSql = string.Format(@"select FID as Id,FSALEERID as SaleerId,FNAME as Name,FCOMPANY Company from T_BD_CUSTOMER where FID=@CustomerId and FFORBIDSTATUS=0;");
                    // The same enabled-customer lookup as in RelateCustomer; its salesperson and
                    // company are written onto the waybills in both update branches below.
                    var customer = conn.QueryFirstOrDefault<CustomerModel>(sSql, new { CustomerId = wayBillModels.CustomerId }, idbtran);
                    if (customer == null)
                    {
                        throw new Exception(string.Format("客户：{0}不存在，请检查！", wayBillModels.CustomerName));
                    }
                    else
                    {

                        //2.检查运单状态
                        var ids = wayBillModels.wayBills.Select(i => i.Id).ToList();
                        // The same rule as in RelateCustomer: any requested waybill not in
                        // updatedFreight status rejects the whole batch.
                        sSql = string.Format(@"select * from V_SAL_WAYBILL_FEE where Id in @Ids and  PAYMENTSTATUS<>@PaymentStatus");
                        var wayBills = conn.Query<V_WayBillModel>(sSql, new { Ids = ids, PaymentStatus = PaymentStatus.updatedFreight }, idbtran, buffered: true).ToList();
                        if (wayBills != null && wayBills.Count > 0)
                        {
                            logger.Error("东马运单关联客户失败!传入参数：" + JsonConvert.SerializeObject(wayBillModels) + "不可修改运单信息：" + JsonConvert.SerializeObject(wayBills));
                            throw new Exception("只有待更新运费状态的运单才可以修改客户！");
                        }

                        else
                        {
                            //3.取得客户地址
                            sSql = @"SELECT CustomerName,
                                    ShipToTel,
                                    ShipToState,
                                    ShipToCity,
                                    ShipToPostCode AS ShipToPostCode,
                                    ShipToAddr
                             FROM V_BD_ShippingMarks
                             WHERE CustomerId = @CustomerId";
                            // Reads every shipping-mark address row for the customer; how many
                            // rows come back decides which of the three paths is taken.
                            var customerAddr = conn.Query<ShippingMarksModel>(sSql, new { CustomerId = wayBillModels.CustomerId }, idbtran, buffered: true).ToList();

                            // Two or more addresses are rejected outright, since the code cannot
                            // tell which one to copy onto the waybills.
                            if (customerAddr != null && customerAddr.Count > 1)
                            {
                                logger.Error("东马运单关联客户失败!客户存在多条地址信息，传入参数：" + JsonConvert.SerializeObject(wayBillModels) + "地址信息：" + JsonConvert.SerializeObject(customerAddr));
                                throw new Exception("该客户有多条地址信息不支持绑定");
                            }
                            else
                            {
                                // At this point the count is 0 or 1: one row becomes the address
                                // to copy, and zero rows give null.
                                var customerA = customerAddr != null && customerAddr.Count == 1 ? customerAddr[0] : null;

                                int iResult = 0;
                                if (customerA == null)  //如果没有地址信息，只绑定客户
                                {
                                    // With no address, the waybill gets customer, salesperson and
                                    // company, and its existing consignee and address fields stay
                                    // as they were.
                                    sSql = string.Format(@"update T_SAL_WAYBILL set FCUSTOMERID=@CustomerId, FSALERID=@SalerID,FCOMPANYID=@Company, FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE()
                                                        where FID in @Ids; update T_SAL_WAYBILL_FEE set FCUSTOMERID=@CustomerId,FCOMPANYID=@Company where  FWAYBILLID in @Ids");
                                    iResult = conn.Execute(sSql, new { CustomerId = customer.Id, Ids = ids, ModifierId = userSession.UserId, SalerID = customer.SaleerId, Company = customer.Company }, idbtran);

                                    logger.Info("东马运单关联客户未同步地址，客户无地址信息。传入参数：" + JsonConvert.SerializeObject(wayBillModels));
                                }
                                else
                                {
                                    // With one address, the consignee, phone, state, city,
                                    // postcode and address on the waybill are overwritten from the
                                    // shipping mark; the fee rows only receive customer and
                                    // company.
                                    sSql = string.Format(@"update T_SAL_WAYBILL set FCUSTOMERID=@CustomerId, FSALERID=@SalerID,FCOMPANYID=@Company,
                                                               FConsignees=@Consignees, FTel=@Tel, FState=@State, FCity=@City, FPostcode=@Postcode, FAddress=@Address,
                                                               FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE()
                                                        where FID in @Ids; update T_SAL_WAYBILL_FEE set FCUSTOMERID=@CustomerId,FCOMPANYID=@Company where  FWAYBILLID in @Ids");
                                    iResult = conn.Execute(sSql, new {
                                        CustomerId = customer.Id,
                                        Ids = ids,
                                        ModifierId = userSession.UserId,
                                        SalerID = customer.SaleerId,
                                        Company = customer.Company,
                                        Consignees = customerA.CustomerName,
                                        Tel = customerA.ShipToTel,
                                        State = customerA.ShipToState,
                                        City = customerA.ShipToCity,
                                        Postcode = customerA.ShipToPostCode,
                                        Address = customerA.ShipToAddr
                                    }, idbtran);
                                    logger.Info("东马运单关联客户并同步地址成功。传入参数：" + JsonConvert.SerializeObject(wayBillModels) 
                                        + "地址信息：" + JsonConvert.SerializeObject(customerA));
                                }

                                // As in RelateCustomer, this counts the rows of both statements
                                // together, and logging is skipped only when nothing matched.
                                if (iResult > 0)
                                {
                                    //4.运单操作日志
                                    foreach (var item in wayBillModels.wayBills)
                                    {
                                        // The log text and JsonData record whether an address was
                                        // copied; when one was, the address itself is serialized
                                        // alongside the bill and customer ids.
                                        var loglist = new List<OperationLogModel>();
                                        loglist.Add(new OperationLogModel
                                        {
                                            UserId = userSession.UserId,
                                            BillId = item.Id,
                                            TableName = DBTableName.WAYBILL,
                                            OperateDate = DateTime.Now.ToString(),
                                            OperateType = OperationLogType.RelateCustomer,
                                            Contents = customerA == null ? string.Format("运单{1}关联客户，客户名称是{0}，客户无地址信息未同步地址", wayBillModels.CustomerName, item.Number) :
                                                string.Format("运单{1}关联客户，客户名称是{0}，并同步客户地址", wayBillModels.CustomerName, item.Number),
                                            JsonData = JsonConvert.SerializeObject(new { BillId = item.Id, CustomerId = customer.Id, Addr = customerA }),
                                            Remarks = ""
                                        });
                                        CommonDALHelper.WriteOperateLog(loglist, conn, idbtran);
                                    }
                                }

                            }
                        }       
                    }
                    // Commits all updates and logs as one unit; paths that threw earlier never
                    // reach this line.
                    idbtran.Commit();
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }
        /// <summary>
        /// 绑定销售员
        /// </summary>
        /// <returns></returns>
        public static bool RelateSaler(UserSession userSession, WayBillModels wayBillModels)
        {
            bool bResult = false;
            IDbTransaction idbtran = null;
            try
            {
                // Only SalerId is checked for null here; a SalerId of 0 passes this check but is
                // caught by the lookup below.
                if (wayBillModels == null || wayBillModels.SalerId == null || wayBillModels.wayBills == null || wayBillModels.wayBills.Count == 0)
                {
                    throw new Exception(string.Format("传入的参数不对，运单号和客户编码必填! "));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    idbtran = conn.BeginTransaction();
                    // A staff member is accepted only if one of its posts joins to a support-info
                    // row numbered SALES and the staff record is not forbidden.
                    var sSql = string.Format(@"select * from T_BD_STAFF a left join T_BD_STAFFPOST b on a.FID=b.FSTAFFID 
                                                left join T_BD_SUPPORTINFO c on c.FID=b.FPOSTID
                                    where c.FNUMBER='SALES' and a.FID=@SalerId and a.FFORBIDSTATUS=0;");
                    // QueryFirstOrDefault<long> maps the first column of the first row, and yields
                    // 0 when no row matches, which the next check treats as not found.
                    var salerId = conn.QueryFirstOrDefault<long>(sSql, new { SalerId = wayBillModels.SalerId }, idbtran);
                    // A zero result stands for no qualifying staff row, so an inactive or
                    // non-sales staff member is rejected with the same message as a missing one.
                    if (salerId == 0)
                    {
                        throw new Exception(string.Format("销售员：{0}不存在，请检查！", wayBillModels.SalerName));
                    }
                    var ids = wayBillModels.wayBills.Select(i => i.Id).ToList();
                    // Only the waybill table is touched; fee rows are not changed when the
                    // salesperson changes.
                    sSql = string.Format(@"update T_SAL_WAYBILL set FSALERID=@SalerId,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE()
                                                        where FID in @Ids ;");
                    var iResult = conn.Execute(sSql, new { SalerId = salerId, Ids = ids, ModifierId = userSession.UserId }, idbtran);
                    // Execute counts only waybill rows here, so any matching waybill triggers one
                    // log per requested waybill.
                    if (iResult > 0)
                    {
                        foreach (var item in wayBillModels.wayBills)
                        {
                            var loglist = new List<OperationLogModel>();
                            loglist.Add(new OperationLogModel
                            {
                                UserId = userSession.UserId,
                                BillId = item.Id,
                                TableName = DBTableName.WAYBILL,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = "关联销售员",
                                Contents = string.Format("运单{1}关联销售员，销售员名称是{0}", wayBillModels.SalerName, item.Number),
                                JsonData = JsonConvert.SerializeObject(wayBillModels),
                                Remarks = ""
                            });
                            // Each log entry stores the whole request as JsonData, not just the
                            // bill id as the customer methods do.
                            CommonDALHelper.WriteOperateLog(loglist, conn, idbtran);
                        }
                    }

                    // Commits the salesperson update and the logs together; without this the
                    // connection's disposal discards both.
                    idbtran.Commit();
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }
        /// <summary>
        /// 获取拼团的渠道队列
        /// </summary>
        /// <returns></returns>
        public static List<TryFreightResultModel> QueryShippingChannelGroup(WayBillModel wayBillModel, UserSession oUserSession)
        {

            var sSql = "";
            List<TryFreightResultModel> tryFreightResultModels;
            var channelResults = new List<TryFreightResultModel>();
            // The connection is never opened explicitly; Dapper opens a closed connection for each
            // query and closes it again afterwards.
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                //获取所有的拼团渠道
                 sSql = string.Format(@"select a.FNAME as ChannelName,a.FID as ChannelId,a.FREMARK as Remark,b.FCOUNTRYID as PortId from T_BD_SHIPPINGCHANNELENTRY a
                                        left join T_BD_SHIPPINGCHANNEL b on a.FSHIPPINGCHANNELID=b.FID
                                         where FISGROUP=1;");
                // Loads every channel entry flagged FISGROUP = 1 together with its parent
                // channel's country; nothing is filtered by the caller's port at this stage.
                tryFreightResultModels = conn.Query<TryFreightResultModel>(sSql, null, null, buffered: true).ToList();
                //获取对应客户的币别
                 sSql = string.Format(@" select t2.FNAME from T_BD_CUSTOMER t1
                left join T_BD_CURRENCY t2 on t1.FCURRENCYID = t2.FID
                where t1.FID =@CustomerId
               ;");

                // The customer's currency name is read once and stamped onto every result; a
                // customer with no currency, or no match, gives null.
                var coin= conn.QueryFirstOrDefault<string>(sSql, new { CustomerId = wayBillModel.CustomerId });
                //过滤
                for (int i = 0; i < tryFreightResultModels.Count; i++)
                {
                    // A fresh model per channel carries only the channel, customer, port, volume
                    // and weight into pricing, so other fields of the caller's model do not take
                    // part.
                    WayBillModel wayBillModel1 = new WayBillModel();
                    wayBillModel1.ShippingChannelId = tryFreightResultModels[i].ChannelId;
                    wayBillModel1.CustomerId = wayBillModel.CustomerId;
                    wayBillModel1.PortId = wayBillModel.PortId;
                    wayBillModel1.Volume = wayBillModel.Volume;
                    wayBillModel1.Weight = wayBillModel.Weight;
                    try
                    {

                        // A channel whose pricing throws is dropped by the empty catch below, so
                        // it is absent from the result instead of failing the whole query.
                        var oFreight = CalWaybillBillingValue(wayBillModel1, 3, oUserSession);
                        // A missing freight value is reported as 0, so a channel that priced
                        // without a freight still appears in the list.
                        if (!oFreight.Freight.HasValue)
                        {
                            oFreight.Freight = 0;
                        }
                        // PortId and Remark from the channel query are not copied into the result;
                        // only name, id, freight, currency and discount are.
                        var Reward = new TryFreightResultModel
                        {

                            ChannelName = tryFreightResultModels[i].ChannelName,
                            ChannelId = tryFreightResultModels[i].ChannelId,
                            Freight = oFreight.Freight.Value,
                            Coin= coin,
                            Discount=oFreight.Discount

                        };
                        // Results are appended in the same order as the channel query returned
                        // them.
                        channelResults.Add(Reward);
                    }
                    catch (Exception)
                    {
                    }
                    
                }

               
            }
            // The list returned holds the channels that could be priced, with their estimates.
            return channelResults;
        }
        /// <summary>
        /// Opens new groups for one shipping channel and date range, one per KOL shipping-mark
        /// address that a price list for that channel covers. Returns true after committing, and
        /// throws if the range overlaps an open group or if nothing could be created for a reason
        /// it can name.
        /// </summary>
        public static bool AddGroup(GroupModel groupModel)
        {
            bool bResult = false;
            IDbTransaction idbtran = null;
            try
            {
                // Only a null model is rejected; the channel id and dates are passed to SQL as
                // given.
                if (groupModel == null)
                {
                    throw new Exception(string.Format("传入的参数不可为空 "));
                }
                SearchFormateModel SearchFormate = CommonFunctionHelper.GetSearchFormate<GroupModel>(groupModel);

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // The overlap check, the inserts and the numbering update run in one
                    // transaction, so a failed diagnostic below also undoes nothing, since nothing
                    // was inserted.
                    idbtran = conn.BeginTransaction();
                    //判断渠道是否在该期间有未处理的团
                    var sSql = string.Format(@"select count(1) from T_SAL_GROUP   where FSTATUS='未截团' and 
                    FSHIPPINGCHANNELID=@ShippingChannelId and ( (FBEGDATE<=@BegDate and FENDDATE>=@BegDate) or 
                     (FBEGDATE<=@EndDate and FENDDATE>=@EndDate) or 
                     (FBEGDATE>=@BegDate and FENDDATE<=@EndDate) )");
                    // Counts open groups on the same channel that overlap the range: an existing 1
                    // to 10 clashes with a new 5 to 15 (begin inside), 0 to 5 (end inside) and 3
                    // to 8 (existing covers it through the first two), and an existing 2 to 8
                    // clashes with a new 0 to 20 (new covers it).
                    var count = conn.QueryFirstOrDefault<long>(sSql, new { ShippingChannelId = groupModel.ShippingChannelId, BegDate = groupModel.BegDate, EndDate = groupModel.EndDate }, idbtran);
                    // Any overlap rejects the request, whether it is partial or complete.
                    if(count>0)
                    {

                        throw new Exception(string.Format("在{0}到{1}这个期间，该渠道还有未结束的拼团！",
                           groupModel.BegDate, groupModel.EndDate));

                    }
                    else
                    {
                        //按KOL的地址信息新增拼团
                        sSql = string.Format(@"insert  T_SAL_GROUP 
                    (
                    FNAME,
                    FNUMBER,
                    FSHIPPINGCHANNELID,
                    FPORTID,
                    FADDR,
                    FCONTACT,
                    FTEL,
                    FSTATUS,
                    FCREATERID,
                    FCREATEDATE,
                    FBEGDATE,
                    FENDDATE,
                    FCUSTOMERID,
                    FAREA,
                    FCITY,
                    FSTATE,
                    FPOSTCODE
                    )

                    select t4.FNAME+'_'+t2.FNUMBER as FNAME,'' as FNUMBER,t1.FSHIPPINGCHANNELID,t2.FSHIPTOCOUNTRY,FSHIPTOADDR,FSHIPTOCONTACT,FSHIPTOTEL,
                    '未截团' as FSTATUS,@CreaterId as FCREATERID,getdate() as FCREATEDATE,@BegDate as FBEGDATE,@EndDate as FENDDATE,t2.FCUSTOMERID,
                    t2.FShipToArea,t2.FSHIPTOCITY,t2.FSHIPTOSTATE,t2.FSHIPTOPOSTCODE from 
                    (
				    select a1.FSHIPPINGCHANNELID,a1.FSCHEMEID, b1.FCOUNTRYID from T_SAL_MARINEPRICELIST a1 
					    inner join T_SAL_MARINEPRICELISTENTRY b1 on a1.FID=b1.FMARINEPRICELISTID  
					    union 
					    select a2.FSHIPPINGCHANNELID,a2.FSCHEMEID, b2.FCOUNTRYID from T_SAL_AIRPRICELIST a2 
					    inner join T_SAL_AIRPRICELISTENTRY b2 on a2.FID=b2.FAIRPRICELISTID 
					    ) as t1
					    inner join T_BD_SHIPPINGMARKS t2 on t1.FCOUNTRYID=t2.FSHIPTOCOUNTRY
					    inner join T_BD_CUSTOMER t3 on t2.FCUSTOMERID=t3.FID and t1.FSCHEMEID=t3.FSCHEMEID 
					    inner join T_BD_SHIPPINGCHANNELENTRY t4 on t1.FSHIPPINGCHANNELID=t4.FID 
					    where  t3.FKOL=1 and isnull(t2.FId,0)>0 and isnull(t2.FSHIPTOCITY,'')<>''   and t1.FSHIPPINGCHANNELID=@ShippingChannelId; ");
                        // New rows are inserted with an empty FNUMBER, and this statement then
                        // numbers them by their own FID, e.g. FNAME ChannelA_SM01 with FID 42
                        // becomes ChannelA_SM01_42 and FNUMBER 42.
                        sSql +=string.Format(@" update T_SAL_GROUP set FNUMBER=FID,FNAME=FNAME+'_'+Convert(varchar(50),FID) where isnull(FNUMBER,'')='' ");
                        // Dapper takes @ShippingChannelId, @CreaterId, @BegDate and @EndDate from
                        // the groupModel properties with those names.
                        var isResult = conn.Execute(sSql, groupModel, idbtran);
                        // The count covers both the insert and the numbering update; zero means no
                        // group was created, and the queries below try to name the reason.
                        if (isResult > 0)
                        {
                            // Halving assumes each new group is counted once by the insert and
                            // once by the numbering update, e.g. 3 groups give 6 affected rows and
                            // log 3.
                            logger.Info(string.Format("成功增加了{0}个新的拼团。", isResult/2));
                        }
                        else
                        {
                            //查询KOL
                            sSql = string.Format(@"select FID as Id from T_BD_CUSTOMER where FKOL=1");
                            // No KOL customers at all is the first reason reported for an empty
                            // insert.
                            var customerIds = conn.Query<long>(sSql, null, idbtran, true).ToList();
                            if (customerIds==null||customerIds.Count<=0)
                            {
                                logger.Error("开新的拼团保错， error :未找到KOL，请添加KOL");
                                throw new Exception("未找到KOL，请添加KOL");
                            }
                            //查询KOL对应国家
                            sSql = string.Format(@"select FSHIPTOCOUNTRY as CountryId from T_BD_SHIPPINGMARKS where FCUSTOMERID in @Ids and isnull(FSHIPTOCITY,'')<>''");
                            // Only shipping marks with a non-empty city count, the same condition
                            // the insert uses.
                            var countryIds = conn.Query<long>(sSql, new { Ids = customerIds }, idbtran, true).ToList();
                            if (countryIds == null || countryIds.Count <= 0)
                            {
                                logger.Error("开新的拼团保错， error :KOL都没有相应地址或地址不全，请为KOL添加相应地址");
                                throw new Exception("KOL都没有相应地址或地址不全，请为KOL添加相应地址");
                            }
                            //查询价格表是否是否有当前客户的价格方案中包含，且渠道包含的国家

                            sSql = string.Format(@"select count(*) as c from ( select a1.FSHIPPINGCHANNELID,a1.FSCHEMEID, b1.FCOUNTRYID from T_SAL_MARINEPRICELIST a1 
                                                inner join T_SAL_MARINEPRICELISTENTRY b1 on a1.FID = b1.FMARINEPRICELISTID
                                                union
                                                select a2.FSHIPPINGCHANNELID,a2.FSCHEMEID, b2.FCOUNTRYID from T_SAL_AIRPRICELIST a2
                                                inner join T_SAL_AIRPRICELISTENTRY b2 on a2.FID = b2.FAIRPRICELISTID) as t1 
                                                inner join T_BD_SHIPPINGMARKS t2 on t1.FCOUNTRYID=t2.FSHIPTOCOUNTRY
                                                inner join T_BD_CUSTOMER t3 on t2.FCUSTOMERID=t3.FID and t1.FSCHEMEID=t3.FSCHEMEID 
                                                inner join T_BD_SHIPPINGCHANNELENTRY t4 on t1.FSHIPPINGCHANNELID=t4.FID 
                                                where t3.FCUSTOMERID in @CustomerIds and t2.FSHIPTOCOUNTRY in @CountryIds   and t1.FSHIPPINGCHANNELID=@ShippingChannelId  ");
                            // Repeats the insert's join, restricted to the KOL customers and
                            // countries found above and to the requested channel, to check whether
                            // any price-list row matches at all.
                            var pcount = conn.QueryFirstOrDefault<long>(sSql, new { CustomerIds = customerIds, CountryIds = countryIds, ShippingChannelId = groupModel.ShippingChannelId }, idbtran);
                            // No matching price list is the third reason reported; when it finds a
                            // match, no reason is thrown and the method still goes on to commit.
                            if (pcount <= 0)
                            {
                                logger.Error("开新的拼团保错， error :选择的渠道未找到KOL的价目表，请设置KOl该渠道的价目表");
                                throw new Exception("选择的渠道未找到KOL的价目表，请设置KOl该渠道的价目表");
                            }
                        }

                       
                        // Reached either after a successful insert or after all three diagnostic
                        // checks pass with nothing inserted; both cases return true.
                        idbtran.Commit();
                        bResult = true;
                    }
                   
                }
              
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult ;
        }
    }
}
