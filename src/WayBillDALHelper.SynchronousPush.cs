/*
 * Copies a batch of not-yet-pushed waybills from the source database into the target database
 * named by TargetDatabase. The copy includes each waybill's volume rows, its linked express
 * records with their volume rows, its fee rows, one trace row and one statistics row.
 * BatchSynchronousPushData reads the source rows and the target lookup tables on one connection.
 * It then opens a second connection with a single transaction, and for each waybill it draws a new
 * Id from the target WaybillSequence and calls the Execute* helpers in a fixed order. The helpers
 * change the caller's shared lists and customer object in place, rewriting waybill ids and express
 * ids to their target values, so later steps read values that earlier steps wrote. SetWaybillMoney
 * separately updates a cost or profit column on a source fee row.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Returns true once the transaction commits; every failure surfaces as a thrown exception,
        /// so the method never returns false.
        /// </summary>
        public static bool BatchSynchronousPushData(BatchWaybillModelDatabase waybills)
        {
            string query = "";
            bool isSuccess = true;
            // The caller's TargetDatabase is overwritten, and this value is interpolated into
            // every cross-database name below as [YHNEW].[dbo].
            waybills.TargetDatabase = "YHNEW";
            List<V_WayBillModel> waybillMs = new List<V_WayBillModel>();
            List<WayBill_EModel> deliveryExpressIds = new List<WayBill_EModel>();
            List<WayBillVolumeModel> waybills_V = new List<WayBillVolumeModel>();
            List<WayBillFeeModel> waybillFees = new List<WayBillFeeModel>();
            List<SupportInfoModel> countrys = new List<SupportInfoModel>();
            List<ShippingChannelModel> shippingChannels = new List<ShippingChannelModel>();
            List<SupportInfoModel> supportInfoModels = new List<SupportInfoModel>();
            //客户信息
            CustomerModel customer = new CustomerModel();
            SqlTransaction tran;
            long supportInfoId = 0;
            using (IDbConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Only waybills whose FISPUSH is 0 or null are loaded, so requested ids that were
                // already pushed are skipped without error. The joins supply source-side port,
                // shipping method, goods nature and channel numbers plus the warehouse name, which
                // ExecuteWaybill later maps onto target-side Ids by number.
                query = "select a.FID as Id, a.FNUMBER as Number, a.FQTY as QTY, a.FVOLUME as Volume, a.FGOODSNAME as GoodsName, a.FSTORAGEDATE as StorageDate, a.FORDERTYPE as OrderType, a.FPOSTCODE as Postcode, a.FAddress as Address, a.FTel as Tel, a.FMARKS as marks, a.FCONSIGNEES as Consignees, a.FCUSTOMERID as CustomerId, a.FCOMPANYID as CompanyId, a.FSTATUS as Status, a.FWEIGHT as Weight, a.FCONFIRMWEIGHT as ConfirmWeight, a.FTRACKNO as TrackNO, a.FTAILMILENO as TailMileNo,a.FCUSTNUMER as CustNumer, a.FCONFIRMVOLUME as ConfirmVolume, a.FSALERID as SalerId, a.FDESTINATIONPORTID as DestinationPortId,a.FCLEARANCEWAY as ClearanceWay, a.FCABINETTYPE as CabinetType, a.FPAYMENTMETHOD as PaymentMethod, a.FSTORAGEDATE as StorageDate, a.FSUPPLIER as Supplier, a.FCUSTOMERVOLUME as CustomerVolume, b.FNUMBER as PortNumber, b.FNAME as PortName, c.FNUMBER as ShippingMethodNumber, c.FNAME as ShippingMethodName, d.FNUMBER as GoodsNatureNumber, d.FNAME as GoodsNatureName, e.FNUMBER as ShippingChannelNumber, e.FNAME as ShippingChannelName,f.FNAME STOCKNAME from T_SAL_WAYBILL a left join T_BD_SUPPORTINFO b on a.FPORTID = b.FID left join T_BD_SUPPORTINFO c on a.FSHIPPINGMETHODID = c.FID left join T_BD_SUPPORTINFO d on a.FGOODSNATUREID = d.FID left join T_BD_SHIPPINGCHANNELENTRY e on a.FSHIPPINGCHANNELID = e.FID left join T_BD_WAREHOUSE f on a.FSTOCKID = f.FID where a.FID in @Ids and (a.FISPUSH = 0 or a.FISPUSH is null)";
                //连接数据库查询数据
                waybillMs = oDapper.Query<V_WayBillModel>(query, new { Ids = waybills.WaybillIds }).ToList();
                // Thrown before any write, so an empty result leaves both databases unchanged.
                if (waybillMs.Count == 0)
                {
                    throw new Exception("未搜索到状态为待出货的运单");
                }

                query = "select FID as Id, FWAYBILLID as WayBillId, FLENGTH as Length, FWIDTH as Width, FHEIGHT as Height, FVOLUME as Volume, FWEIGHT as Weight, FQTY as QTY, FISFULLVOLUME as IsFullVolume, FEXPRESSNUMBER as ExpressNumber, FWAYBILLNUMBER as WayBillNumber, FBATCHNO as BatchNo, FEXPRESSCOMPANY as ExpressCompany, FCREATERID as CreaterId, FCREATEDATE as CreateDate, FGOODSNAME as GoodsName, FGOODSENNAME as GoodsEnName, FPCS as PCS, FPICTURE as Picture, FREMARKS as Remarks, FUNITWEIGHT as UnitWeight  from T_SAL_WAYBILL_V where FWAYBILLID in @Ids";
                // Volume rows are loaded for every requested id, including skipped ones;
                // ExecuteWaybill_V inserts only those belonging to the waybill it is given.
                waybills_V = oDapper.Query<WayBillVolumeModel>(query, new { Ids = waybills.WaybillIds }).ToList();

                query = "select FID as Id, FWAYBILLID as WaybillId, FEXPRESSID as ExpressId from T_SAL_WAYBILL_E where FWAYBILLID in @Ids";
                // Link rows are kept only for loaded waybills, which the remap and the link insert
                // after the loop depend on.
                deliveryExpressIds = oDapper.Query<WayBill_EModel>(query, new { Ids = waybills.WaybillIds }).Where(e => waybillMs.Any(w => w.Id == e.WaybillId)).ToList();

                // Target support-info rows of the 'ZCGJ' type; ExecuteWaybill matches PortNumber
                // against their Number to find the target PortId.
                query = $"select FID as Id,FNUMBER as Number from [{ waybills.TargetDatabase}].[dbo].T_BD_SUPPORTINFO where  FSUPPORTINFOTYPEID =(select FId from [{ waybills.TargetDatabase}].[dbo].T_BD_SUPPORTINFOTYPE where FNUMBER='ZCGJ')";
                countrys = oDapper.Query<SupportInfoModel>(query).ToList();

                query = $"select FID as Id, FNUMBER as Number from [{ waybills.TargetDatabase}].[dbo].T_BD_SHIPPINGCHANNELENTRY";
                shippingChannels = oDapper.Query<ShippingChannelModel>(query).ToList();

                query = $"select FID as Id, FNUMBER as Number, FName as Name from [{ waybills.TargetDatabase}].[dbo].T_BD_SUPPORTINFO";
                // Every target support-info row; ExecuteWaybill searches this one list for both
                // the shipping method and the goods nature, taking the first Number match.
                supportInfoModels = oDapper.Query<SupportInfoModel>(query).ToList();

                query = $"select FID as Id, FCOMPANY as Company from [{ waybills.TargetDatabase}].[dbo].T_BD_CUSTOMER where FNUMBER = 'FB'";
                try
                {
                    // QueryFirst throws when no row exists, so a missing 'FB' customer stops the
                    // push before the transaction starts; its Id and Company are used for every
                    // waybill in the batch.
                    customer = oDapper.QueryFirst<CustomerModel>(query);
                }
                catch (Exception e)
                {
                    throw new Exception("未获取客户信息表，报错信息:" + e.Message);
                }

                //获取轨迹的id
                query = $"select Id from [{ waybills.TargetDatabase}].[dbo].V_BD_SupportInfo where Number = 'YDRK'";
                try
                {
                    // The single track Id written into every trace row of this batch by
                    // ExecuteTrace.
                    supportInfoId = oDapper.QueryFirst<long>(query);
                }
                catch (Exception e)
                {
                    throw new Exception("未查询到YDRK的轨迹信息，报错信息：" + e.Message);
                }
            }
            try
            {
                // All writes go through this second connection and one transaction; the lookups
                // above ran outside it and are not re-read.
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    tran = oDapper.BeginTransaction();
                    //查询中转库表的自增id
                    foreach (var item in waybillMs)
                    {
                        // One sequence value is drawn per waybill, and this same value becomes the
                        // target waybill's FID.
                        var query2 = $"select NEXT VALUE FOR {waybills.TargetDatabase}.dbo.WaybillSequence;";
                        // newWaybillId is also the FWAYBILLID written into the volume, fee, trace
                        // and statistics rows and into the remapped link rows.
                        var newWaybillId = oDapper.QueryFirstOrDefault<long>(query2, null, tran);//中转段的自增Id
                        //获取快递的id
                        if (deliveryExpressIds.Count > 0)
                        {
                            //快递信息处理
                            ExecuteDeliveryExpress(deliveryExpressIds, oDapper, waybills.TargetDatabase, tran, item);
                        }
                        // ExecuteWaybill may change customer.Company for this waybill, and
                        // ExecuteWaybill_FEE runs after it so the fee row gets the same company.
                        // Saving the value here lets it be restored after the helpers.
                        var company = customer.Company;
                        //运单信息处理
                        ExecuteWaybill(item, countrys, waybills.TargetDatabase, oDapper, newWaybillId, shippingChannels, supportInfoModels, tran, customer);
                        //运单体积信息处理
                        ExecuteWaybill_V(item, waybills.TargetDatabase, oDapper, newWaybillId, waybills_V, tran);
                        //运单费用信息处理
                        ExecuteWaybill_FEE(item, waybills.TargetDatabase, newWaybillId, oDapper, tran, customer);
                        //运单轨迹新增
                        ExecuteTrace(newWaybillId, oDapper, tran, item, waybills.TargetDatabase, customer, supportInfoId);
                        //运单汇总新增
                        ExecuteStatistics(newWaybillId, oDapper, tran, waybills.TargetDatabase);
                        // Without this restore, a waybill that hit the override would pass Company
                        // "3" to every later waybill in the batch.
                        customer.Company = company;
                        // This remap must follow ExecuteDeliveryExpress, which matches link rows
                        // on the old source Id. After it, each link row carries both the target
                        // waybill Id and the target express Id.
                        foreach (var item_e in deliveryExpressIds)
                        {
                            if (item_e.WaybillId == item.Id)
                            {
                                item_e.WaybillId = newWaybillId;
                            }
                        }
                    }
                    // The link rows are inserted after every waybill has been processed, because
                    // the remap above only completes per waybill. Only rows whose waybill is in
                    // waybillMs were loaded, so every row has been remapped.
                    foreach (var item in deliveryExpressIds)
                    {
                        // Each row's field and value lists are built from the model, and the model
                        // itself is passed as the Dapper parameter object.
                        var search = CommonFunctionHelper.GetSearchFormate<WayBill_EModel>(item);
                        //新增关联表
                        oDapper.Execute($"insert [{waybills.TargetDatabase}].[dbo].[T_SAL_WAYBILL_E] " + search.InsertField + " values " + search.InsertValue + ";", item, transaction: tran);
                    }
                    //修改订单已推送
                    oDapper.Execute($"UPDATE T_SAL_WAYBILL set FISPUSH = 1 WHERE FID IN @Ids", new { Ids = waybills.WaybillIds }, transaction: tran);
                    // Nothing is written permanently until this point. If any earlier step throws,
                    // the uncommitted transaction is rolled back when the connection is disposed,
                    // and that includes the FISPUSH update and the number renames.
                    tran.Commit();
                }
            }
            catch (Exception ex)
            {
                // Only the message is passed on, so callers see the helper's wrapped text, such as
                // the trace or statistics message with the inner error appended.
                throw new Exception(ex.Message );
            }
            return isSuccess;

        }
        /// <summary>
        /// Inserts one trace row linking the new waybill to the batch's track Id, with the batch
        /// customer as creator.
        /// </summary>
        public static void ExecuteTrace(long newWaybillId, SqlConnection oDapper, SqlTransaction tran, V_WayBillModel waybill, string targetDatabase, CustomerModel customer, long supportInfoId)
        {
            // The date falls back from StorageDate to CreateDate to the current local time as a
            // string. For example, a blank StorageDate and a blank CreateDate give
            // DateTime.Now.ToString(). The value is written back onto the waybill object, after
            // ExecuteWaybill has already copied the unchanged StorageDate.
            waybill.StorageDate = !string.IsNullOrWhiteSpace(waybill.StorageDate) ? waybill.StorageDate: !string.IsNullOrWhiteSpace(waybill.CreateDate) ? waybill.CreateDate : DateTime.Now.ToString();
            // The numeric ids are interpolated into the text, and only the date is passed as a
            // parameter.
            string insert_query_trace = $"insert into [{targetDatabase}].[dbo].T_SAL_WAYBILL_T(FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE) " +
                $"values({newWaybillId}, {supportInfoId}, {customer.Id}, @StorageDate)";
            try
            {
                oDapper.Execute(insert_query_trace, new { waybill.StorageDate }, transaction: tran);
            }
            catch (Exception e)
            {
                throw new Exception("轨迹信息无法插入：报错信息" + e.Message);
            }
        }
        /// <summary>
        /// Inserts one statistics row per new waybill, supplying only FWAYBILLID.
        /// </summary>
        public static void ExecuteStatistics(long newWaybillId, SqlConnection oDapper, SqlTransaction tran, string targetDatabase)
        {
            string insert_query = $"insert into [{targetDatabase}].[dbo].T_SAL_WAYBILL_STATISTICS(FWAYBILLID) " +
                $"values({newWaybillId});";
            try
            {
                oDapper.Execute(insert_query, transaction: tran);
            }
            catch (Exception e)
            {
                throw new Exception("汇总信息无法插入：报错信息" + e.Message);
            }
        }
        /// <summary>
        /// Copies every source fee row of the old waybill Id into the target with INSERT ...
        /// SELECT. Each copy gets the new waybill Id, the batch customer's Id and the current
        /// company, and keeps the payment status, creator, creation date and customer type. When
        /// the source has no fee rows, nothing is inserted and no error is raised.
        /// </summary>
        public static void ExecuteWaybill_FEE(V_WayBillModel waybill, string targetDatabase, long newWaybillId, SqlConnection oDapper, SqlTransaction tran, CustomerModel customer)
        {
            // Same company rule as ExecuteWaybill: empty gives 0, "3" gives 3. Parsing happens
            // outside the try, so a non-numeric value throws without this method's message.
            var CompanyId = string.IsNullOrEmpty(customer.Company) ? 0 : long.Parse(customer.Company);
            string insert_query_fee = $"insert into [{targetDatabase}].[dbo].T_SAL_WAYBILL_FEE (FWAYBILLID,FCUSTOMERID,FCOMPANYID,FPAYMENTSTATUS,FCREATERID,FCREATEDATE,FCUSTOMERTYPE) "
                + $" select {newWaybillId},{customer.Id},{CompanyId},FPAYMENTSTATUS,FCREATERID,FCREATEDATE,FCUSTOMERTYPE from "
                + $"T_SAL_WAYBILL_FEE where FWAYBILLID={waybill.Id}";
            try
            {
                oDapper.Execute(insert_query_fee, transaction: tran);
            }
            catch (Exception e)
            {
                throw new Exception("费用查询不到,报错信息" + e.Message);
            }
        }
        /// <summary>
        /// For each link row of this waybill, copies the source express record and its volume rows
        /// into the target, then points the link row at the new target express.
        /// </summary>
        public static void ExecuteDeliveryExpress(List<WayBill_EModel> waybill_Es, SqlConnection oDapper, string targetDatabase, SqlTransaction tran, V_WayBillModel waybill)
        {
            foreach (var waybill_E in waybill_Es)
            {
                if (waybill_E.WaybillId == waybill.Id)
                {
                    var query = "select FID as Id, FCUSTOMERID as Customerid, FEXPRESSNO as ExpressNO, FSHELFNO as ShelfNO, FSTATUS as Status, FIMAGEURI as ImageUri, FGOODSNATUREID as GoodsNatureId, FGOODSNAME as GoodsName, FSTOCKID as StockId, FREMARKS as Remarks, FRELMARKUSERID as RelMarkUserId, FRELMARKDATE as RelMarkDate, FPACKINGUSERID as PackingUserId, FPACKINGDATE as PackingDate, FSTUFFUSERID as StuffUserId, FSTUFFDATE as StuffDate, FCREATERID as CreaterId, FCREATEDATE as CreateDate, FMODIFIERID as ModifierId, FMODIFYDATE as ModifyDate, FEXPRESSTYPE as ExpressType, FPAIDAMOUNT as PaidAmount, FSTORAGEDATE as StorageDate, FPUTAWAYDATE as PutawayDate, FDELIVERYDATE as DeliveryDate, FBATCHNUMBER as BatchNumber, FREJECTSTATUS as RejectStatus, FREJECTDATE as RejectDate, FISFORECAST as IsForecast, FPRINTCOUNT as PrintCount, FEXPRESSCOMPANY as ExpressCompany, FMARKS as Marks, FPCS as PCS, FGROUPNAME as GroupName, FISORDER as IsOrder, FCOMPANYID as CompanyId, FGOODSVALUE as GoodsValue, FGROUPID as GroupId, FPRIMARYID as PrimaryId, FISDELAY as IsDelay, FQTY as QTY, FVOLUME as Volume, FWEIGHT as Weight, FLASTSTATUS as LASTSTATUS, FSTORAGEID as StorageID, FPDF as PDF, FABNORMALCOMPONENT as AbnormalComponent, FSPLITEXPRESSID as SplitExpressId from T_SAL_DELIVERYEXPRESS " +
                        $"where FID = {waybill_E.ExpressId}";
                    ExpressModel delivery;
                    try
                    {
                        // QueryFirst throws when the linked express no longer exists, and the
                        // message names the missing express Id.
                        delivery = oDapper.QueryFirst<ExpressModel>(query, transaction: tran);
                    }
                    catch (Exception e)
                    {
                        throw new Exception($"根据关联表查询不到源数据库快递信息，查询快递信息Id{waybill_E.ExpressId}，报错信息：{e.Message}");
                    }
                    //新增快递信息
                    var search = CommonFunctionHelper.GetSearchFormate<ExpressModel>(delivery);
                    // The insert and SCOPE_IDENTITY run in one batch, so id is the identity
                    // generated for this inserted express row.
                    var id = oDapper.QueryFirstOrDefault<long>("insert [" + targetDatabase + "].[dbo].[T_SAL_DELIVERYEXPRESS] " + search.InsertField + " values " + search.InsertValue + ";SELECT SCOPE_IDENTITY();", delivery, transaction: tran);
                    //在查询快递重量
                    query = "select FID as Id, FEXPRESSID as ExpressId, FLENGTH as Length, FWIDTH as Width, FHEIGHT as Height, FVOLUME as Volume, FWEIGHT as Weight," +
                        $"FQTY as QTY, FISFULLVOLUME as IsFullVolume from T_SAL_DELIVERYEXPRESS_V where FEXPRESSID = {delivery.Id}";
                    try
                    {
                        var expressVs = oDapper.Query<ExpressVModel>(query, transaction: tran).ToList();
                        // An express with no volume rows is copied without any.
                        if (expressVs.Count > 0)
                        {
                            //新增
                            for (int j = 0; j < expressVs.Count; j++)
                            {
                                var expressv = expressVs[j];
                                // Each volume row is re-pointed to the new target express before
                                // its insert; its source FID stays in the model.
                                expressv.ExpressId = id;
                                var search_v = CommonFunctionHelper.GetSearchFormate<ExpressVModel>(expressv);
                                oDapper.Execute("insert [" + targetDatabase + "].[dbo].[T_SAL_DELIVERYEXPRESS_V] " + search_v.InsertField + " values " + search_v.InsertValue + ";", expressv, transaction: tran);

                            }
                        }
                    }
                    catch (Exception e)
                    {
                        throw new Exception($"根据关联表查不到源数据库快递重量，查询快递重量Id{delivery.Id},报错信息：{e.Message}");
                    }
                    //修改关联
                    waybill_E.ExpressId = id;
                }
            }
        }
        /// <summary>
        /// First rewrites this waybill's volume rows to the new Id, then inserts every row now
        /// carrying that Id. For example, with rows for waybills 10, 10 and 11 and new Id 5001 for
        /// waybill 10, the first two rows become 5001 and are inserted, while the row for 11 waits
        /// for its own waybill. Rows of earlier waybills already hold their own new Ids and do not
        /// match.
        /// </summary>
        public static void ExecuteWaybill_V(V_WayBillModel waybill, string targetDatabase, SqlConnection oDapper, long newWaybillId, List<WayBillVolumeModel> waybills_V, SqlTransaction tran)
        {
            foreach (var item in waybills_V)
            {
                if (item.WayBillId == waybill.Id)
                {
                    item.WayBillId = newWaybillId;
                }
            }
            foreach (var item in waybills_V)
            {
                if (item.WayBillId == newWaybillId)
                {
                    var search = CommonFunctionHelper.GetSearchFormate<WayBillVolumeModel>(item);
                    oDapper.Execute("insert [" + targetDatabase + "].[dbo].[T_SAL_WAYBILL_V] " + search.InsertField + " values " + search.InsertValue, item, transaction: tran);
                }
            }
        }
        public static void ExecuteWaybill(V_WayBillModel waybill, List<SupportInfoModel> countrys, string targetDatabase, SqlConnection oDapper, long newWaybillId, List<ShippingChannelModel> shippingChannels, List<SupportInfoModel> supportInfoModels, SqlTransaction tran, CustomerModel customer)
        {
            // customer is the single instance shared by the whole batch. Setting Company here
            // applies to this waybill's waybill and fee inserts; the caller restores it afterwards.
            if (waybill.PortNumber == "MY" && waybill.STOCKNAME != null && waybill.STOCKNAME.Contains("义乌"))
            {
                // PortNumber is rewritten before the country lookup below, so the port resolves to
                // the target entry numbered "MY-YW" rather than "MY".
                waybill.PortNumber = "MY-YW";
                customer.Company = "3";
            }
            // Each lookup is a linear scan with the first match winning. When nothing matches, the
            // property keeps whatever value the source query loaded.
            foreach (var item in countrys)
            {
                if (waybill.PortNumber == item.Number)
                {
                    waybill.PortId = item.Id;
                    break;
                }
            }

            foreach (var item in shippingChannels)
            {
                if (waybill.ShippingChannelNumber == item.Number)
                {
                    waybill.ShippingChannelId = item.Id;
                    break;
                }
            }

            foreach (var item in supportInfoModels)
            {
                if (item.Number == waybill.ShippingMethodNumber)
                {
                    waybill.ShippingMethodId = item.Id;
                    break;
                }
            }
            foreach (var item in supportInfoModels)
            {
                if (item.Number == waybill.GoodsNatureNumber)
                {
                    waybill.GoodsNatureId = item.Id;
                    break;
                }
            }
            var waybillM = new WayBillModel();
            // The target number is the source number with "FN" prepended, so "A100" becomes
            // "FNA100". The same string is written back to the source row below.
            waybillM.Number = "FN" + waybill.Number;
            waybillM.QTY = waybill.QTY;
            waybillM.Volume = waybill.Volume;
            waybillM.GoodsName = waybill.GoodsName;
            waybillM.StorageDate = waybill.StorageDate;
            waybillM.OrderType = waybill.OrderType;
            waybillM.PortId = waybill.PortId;
            waybillM.ShippingChannelId = waybill.ShippingChannelId;
            // Every pushed waybill gets the fixed STOCKID 1, whatever its source warehouse.
            waybillM.STOCKID = 1;
            waybillM.ShippingMethodId = waybill.ShippingMethodId;
            waybillM.GoodsNatureId = waybill.GoodsNatureId;
            waybillM.Postcode = waybill.Postcode;
            waybillM.Address = waybill.Address;
            waybillM.Tel = waybill.Tel;
            waybillM.Marks = waybill.Marks;
            waybillM.Consignees = waybill.Consignees;
            //客户信息
            waybillM.CustomerId = customer.Id;
            // The company is read after any override in this method, so an overridden waybill gets
            // 3.
            waybillM.CompanyId = string.IsNullOrEmpty(customer.Company) ? 0 : long.Parse(customer.Company);
            // Every pushed waybill starts in the same fixed status in the target, whatever its
            // source Status.
            waybillM.Status = "待出货";
            waybillM.PaymentStatus = waybill.PaymentStatus;
            waybillM.ActualPayment = waybill.ActualPayment;
            waybillM.Weight = waybill.Weight;
            waybillM.ConfirmWeight = waybill.ConfirmWeight;
            waybillM.VolumeWeight = waybill.VolumeWeight;
            waybillM.TrackNO = waybill.TrackNo;
            waybillM.TailMileNo = waybill.TailMileNo;
            waybillM.Supplier = waybill.Supplier;
            waybillM.CustNumer = waybill.CustNumer;
            waybillM.ConfirmVolume = waybill.ConfirmVolume;
            // The customer volume is converted only when non-empty; otherwise the model's default
            // value is inserted.
            if (!string.IsNullOrEmpty(waybill.CustomerVolume))
            {
                waybillM.CustomerVolume = waybill.CustomerVolume.ToDecimal();
            }
            // The charge volume follows the same rule: converted only when non-empty, otherwise
            // the model's default.
            if (!string.IsNullOrEmpty(waybill.ChargeVolume))
            {
                waybillM.ChargeVolume = waybill.ChargeVolume.ToDecimal();
            }
            waybillM.SalerId = waybill.SalerId;
            waybillM.DestinationPortId = waybill.DestinationPortId;
            waybillM.ClearanceWay = waybill.ClearanceWay;
            waybillM.CabinetType = waybill.CabinetType;
            waybillM.Consignees = waybill.Consignees;
            waybillM.Postcode = waybill.Postcode;
            waybillM.PaymentMethod = waybill.PaymentMethod;

            var search = CommonFunctionHelper.GetSearchFormate<WayBillModel>(waybillM);
            // Puts FID first in the column list and the sequence value first in the value list, so
            // the target row's key equals newWaybillId, which all child rows reference.
            search.InsertField = search.InsertField.Replace("(", "(FID,");
            search.InsertValue = search.InsertValue.Replace("(", $"({newWaybillId},");
            // The source row is renamed to the "FN" number inside the same transaction, so a
            // rollback also undoes the rename.
            oDapper.Execute("insert [" + targetDatabase + "].[dbo].[T_SAL_WAYBILL] " +
                search.InsertField + " values " + search.InsertValue, waybillM, transaction: tran);
            //更新订单编号，防止重复
            oDapper.Execute($"UPDATE T_SAL_WAYBILL set FNUMBER = @Number WHERE FID = {waybill.Id}", new { waybillM.Number }, transaction: tran);
        }
        /// <summary>
        /// 设置成本
        /// </summary>
        /// <param name="model"></param>
        /// <param name="oUserSession"></param>
        /// <returns></returns>
        public static bool SetWaybillMoney(SetWayBillMoneyModel model, UserSession oUserSession)
        {
            string sql = "";
            bool isCheck = false;
            using (IDbConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Type selects the fee column to set: actual total cost or actual profit.
                if (model.Type == "实际成本")
                {
                    sql = @"update T_SAL_WAYBILL_FEE set FActualTotalCost=@Money where FWAYBILLID=@WayBillId";
                }

                else if (model.Type == "实际毛利")
                {
                    sql = @"update T_SAL_WAYBILL_FEE set FActualProfit=@Money where FWAYBILLID=@WayBillId";
                }
                // Money and WayBillId are passed as parameters against the source
                // T_SAL_WAYBILL_FEE table.
                var count = oDapper.Execute(sql, new { model.Money, model.WayBillId });
                // Returns true only when exactly one fee row changed. Zero matching rows gives
                // false, and so do several, even though all of them were updated.
                if (count == 1)
                {
                    isCheck = true;
                }
            }
            return isCheck;
        }
    }
}
