/*
 * Loads one waybill by Id from SQL Server through Dapper, either as a full detail record with
 * child lists or as smaller pieces for API callers. QueryWayBillDetailById_Dy runs a header query
 * first and returns null when no row matches. It then runs separate child queries on the same
 * connection, each keyed by the same @Id parameter, plus an optional track lookup, and attaches
 * every result to the header model. QueryWayBillBaseDetailById logs its input and runs only a
 * header query, which also builds a comma-joined weight string. The two volume methods each return
 * one list of package dimension rows, one from the measured table and one from the confirmed
 * table.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 订舱申请订单数据操作类
    /// </summary>
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 根据订舱申请订单ID，查询订舱申请订单明细
        /// </summary>
        /// <param name="Id">订单ID</param>
        /// <returns></returns>
        public static V_WayBillModel QueryWayBillDetailById_Dy(string Id, UserSession userSession = null)
        {
            // This starting value is never returned: a blank Id or a failed query throws, and
            // otherwise the base query result replaces it.
            V_WayBillModel model = new V_WayBillModel();
            try
            {
                // A null, empty or whitespace-only Id is rejected before any connection is opened.
                // The exception passes through the catch below and reaches the caller with the
                // message asking for a waybill number.
                if (string.IsNullOrWhiteSpace(Id))
                {
                    throw new Exception("请传入运单号");
                }
                // The base query reads one row from V_SAL_WayBill. WriteOffStatus maps '部分' to
                // '部分付款', '完全' to '已结清', and anything else, NULL included, to '未付款'. InsideNO
                // joins the InsideNO of each container entry with commas, and STUFF drops the
                // leading comma, so A1 and B2 give "A1,B2". When ShippingMethodNumber is 'KY', the
                // first FINSIDENO from T_SAL_WAYBILL_STATISTICS is used instead. OtherTotalCost
                // adds four fees and subtracts the preferential amount, for example 10+20+5+0-3 =
                // 32.
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //基础信息
                    string sql = string.Format(@"select a.Supplier,a.Email,a.ShelfNO,a.PACKAGINGTYPEID,a.MATERIALQUALITYID,a.DELIVERYEXPRESSCOMPANY,a.DELIVERYEXPRESSNO,a.COMPANYADDRESS ,a.COMPANYWEBSITE,a.ISSHOWVLOUNM,a.STOCKID,a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId,IsSeparateCustomsClearance,a.MODIFYDATE
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName,ActualPayment
                                                ,case WriteOffStatus when '部分' then '部分付款' when '完全' then '已结清' else '未付款'  end as WriteOffStatus,a.PaymentStatus
                                                ,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,a.ShipmentId ,LoadingDate ,a.PortName,BillRemarks
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark,StorageDate 
                                                ,(SpecialOperationFee+DeliveryCharge+InsuranceCost+FumigationCost-a.PreferentialAmount) as OtherTotalCost,a.FeeId,a.GroupId
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId ,CustNumer,EndDeliveryId
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PsRemarks ,
case when a.ShippingMethodNumber='KY' then (select top 1 FINSIDENO from T_SAL_WAYBILL_STATISTICS s where s.FWAYBILLID=a.id ) else InsideNO end InsideNO,--如果是空运的，就查这个
EstimatedArrivalDate
                                                ,InsuranceCost,FumigationCost, ShipmentPortId, ClearanceWay, CabinetType,ExpressQTY,IsUnpack,i.ImageCount,a.IsCopy,a.FeeId,TotalDeclaredValue
                                                , IsFumigation, IsInsurance, DestinationPortId,a.IsComplete,a.ConfirmWeight,a.ConfirmVolume,a.ActualDeclaredValue,a.UEN,a.UCompanyName 
                                                ,a.PaymentMethod  ,a.ValueAddedServices,a.ExpressBag,a.WovenBags,a.Cartons,PaymentDate,a.State as State, a.City as City,a.Area, a.CUSTREMARKS
                                                ,TransporterId,IsRegisterTracks,t6.FBillingMethod BillingMethod,a.ReceveCompany
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id  
                                                left join (select t3.BillId, max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from V_SAL_ContrainerEntry t1
                                                left join V_SAL_Container t2 on t1.ContainerId = t2.Id where t1.BillId = t3.BillId for xml path('')),1,1,'') as InsideNO
                                                from V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id = e.BillId
                                                left join(select Id, EstimatedArrivalDate,LoadingDate from  V_SAL_Container) d on d.id = e.ContainerId
                                                left join (select count(FEXPRESSID) as ExpressBill,FWAYBILLID as BillId,sum(b.FPCS) as ExpressQTY from T_SAL_WayBill_E a 
                                                left join T_SAL_DeliveryExpress b  on a.FEXPRESSID=b.FId group by FWAYBILLID) f on f.BillId=a.Id
                                                left join  (select FWAYBILLID, count (*) as ImageCount from  T_SAL_WAYBILL_I group by FWAYBILLID) i on i.FWAYBILLID=a.Id
                                                left join T_BD_SHIPPINGCHANNELENTRY t6 on a.SHIPPINGCHANNELID=t6.FID
                                                
                                                where  a.Id=@Id  order by a.Id desc;");
                    // QueryFirstOrDefault returns null when no waybill row matches the id. In that
                    // case no result is returned.
                    model = con.QueryFirstOrDefault<V_WayBillModel>(sql, new { Id = Id });
                    // EstimatedArrivalDate and LoadingDate in the header come from the container
                    // with the highest ContainerId among the entries, because subquery e keeps
                    // max(ContainerId) for the d join. ExpressQTY and ImageCount come from
                    // left-joined aggregates, so they are NULL for a waybill without parcels or
                    // images.
                    if (model == null) return null;
                    //订单体积明细
                    sql = string.Format(
                        @"select a.FID as Id,a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FBATCHNO as BatchNo,a.FEXPRESSNUMBER as ExpressNumber,a.FWAYBILLNUMBER as WayBillNumber
                                        ,a.FEXPRESSCOMPANY as ExpressCompany,b.FMARKS AS Marks,Convert(nvarchar,b.FCREATEDATE,20) as WaybillCreateDate,a.FGOODSNAME as GoodsName
                                        ,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,isnull(FPICTURE,'') as Picture ,FUNITWEIGHT UnitWeight
                                        from T_SAL_WAYBILL_V a left join T_SAL_WAYBILL b on  a.FWAYBILLNUMBER=CONVERT(varchar(20), b.FId) where FWAYBILLID=@Id;");
                    // Package dimension rows come from T_SAL_WAYBILL_V. Table b is matched by
                    // comparing FWAYBILLNUMBER with the waybill FId cast to varchar(20), and
                    // Picture falls back to an empty string when FPICTURE is NULL. ToList gives an
                    // empty list, not null, when no rows match.
                    List<WayBillVolumeModel> VolumeList = con.Query<WayBillVolumeModel>(sql, new { Id = Id }).ToList();

                    // Sub-order rows are read only when the session's LoginCompany equals one of
                    // three fixed values. For any other session, or no session at all,
                    // SubOrderCollection keeps the value the model already had.
                    if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) &&
                        (userSession.LoginCompany == "KEC" || userSession.LoginCompany == "天齐" || userSession.LoginCompany == "润峯"))
                    {
                        sql = string.Format(
                        @"select a.FID Id ,a.FREFERENCENUMBER ReferenceNumber,FTrackingNumber TrackingNumber,FPACKAGENUMBER PackageNumber,FSORTCODE SortCode,FLABELURL LabelUrl,
                                            a.FPACKAGEID PackageId,a.FWAYBILLID WaybillId,a.FStatus Status
                                        from T_BD_KERRY a  where FWAYBILLID=@Id;");

                        var subOrders = con.Query<WayBillSubOrderModel>(sql, new { Id = Id }).ToList();

                        // The list is assigned only when it has rows, so an empty result leaves
                        // SubOrderCollection untouched rather than replacing it with an empty
                        // list.
                        if (subOrders != null && subOrders.Count > 0)
                        {
                            model.SubOrderCollection = subOrders;
                        }
                    }
                    //订单申报明细
                    sql = string.Format(
                        @"select a.FID as Id,FDECLARENAME as DeclareName,FQTY as QTY,FPRICE as Price,FAMOUNT as Amount, FCURRENCYID as CurrencyId,
                                            b.FNAME as CurrencyName,FEXCHANGERATE as ExchangeRate,FDECLAREENNAME as DeclareEnName,FOUTQTY as OutQTY
                                            from T_SAL_WAYBILL_D a left join T_BD_CURRENCY b on a.FCURRENCYID=b.FID
                                            where FWAYBILLID=@Id;");
                    // Declaration lines take their currency name from T_BD_CURRENCY. Because of
                    // the left join, a missing currency gives a NULL CurrencyName instead of
                    // dropping the line.
                    List<WayBillDeclareModel> DeclareList = con.Query<WayBillDeclareModel>(sql, new { Id = Id }).ToList();
                    //运单出货明细
                    sql = string.Format(
                        @"select t3.FGoodsValue GoodsValue,t1.FID as WayBillId,t3.FEXPRESSNO as ExpressNO,Convert(varchar,t1.FCREATEDATE,120) as CreateDate,
                                             Convert(varchar,t3.FStorageDate,120) as StorageDate,t3.FRemarks as Remarks,t3.FGOODSNAME GoodsName,
                                            case t3.FEXPRESSTYPE when '大件货' then '大' else '' end +t3.FSHELFNO as ShelfNO ,t3.FStatus as Status,t3.FID as ExpressId ,
                                            t3.FMarks as ShippingMarksNumber ,t3.FBatchNumber as BatchNumber,t3.FExpressCompany as ExpressCompany,t3.FPCS as PCS,t3.FQTY as QTY,isnull(ImageId,0) ImageId
                                             ,t4.Volume,t4.Weight ,t5.ImageId from T_SAL_WAYBILL t1 
                                                        inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                                                        inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                        left join (select FEXPRESSID,sum(FVolume) as Volume,sum(FWeight) as Weight from T_SAL_DELIVERYEXPRESS_V group BY FEXPRESSID) t4 on t4.FEXPRESSID=t3.FId
                          left join (select FEXPRESSID, max(FID) as ImageId from T_SAL_DELIVERYEXPRESS_I group by FEXPRESSID) as t5 on t3.FId=t5.FEXPRESSID 
                          
                                                        where t1.FID=@Id order by t3.FID desc;");
                    // Express parcels are linked to the waybill through T_SAL_WAYBILL_E, and the
                    // inner joins drop links whose parcel row is missing. Volume and Weight are
                    // summed per parcel from T_SAL_DELIVERYEXPRESS_V, and ImageId comes from the
                    // highest image FID per parcel. ShelfNO gets a '大' prefix for '大件货' parcels,
                    // so shelf A03 becomes 大A03. Rows are ordered by descending parcel FID.
                    List<WayBillExpressModel> ExpressList = con.Query<WayBillExpressModel>(sql, new { Id = Id }).ToList();
                    //订单装柜明细
                    sql = string.Format(
                        @"select b.NewTrack,FWAYBILLID as WayBillId,ExternalNO,TitleNO,InsideNO,EstimatedArrivalDate,ExpectedDeliveryDate,LoadingDate,
                                            a.QTY,a.Volume,a.Weight,c.FGoodsValue as GoodsValue from 
                                            (select FWAYBILLID,FCONTAINERID,sum(isnull(FQTY,0)) as QTY,sum(isnull(FVOLUME,0)) as Volume,sum(isnull(FWEIGHT,0)) as Weight
                                            from  T_SAL_CONTAINER_W group by FCONTAINERID,FWAYBILLID) a 
                                            left join V_SAL_Container b on a.FCONTAINERID=b.Id
                                            left join T_SAL_DELIVERYEXPRESS c on b.ExternalNO = c.FEXPRESSNO
                                            where FWAYBILLID=@Id;");
                    // T_SAL_CONTAINER_W is first summed per container and waybill, with NULL
                    // quantities counted as zero. For example, two loads of 3 and 2 pieces in one
                    // container give a single row with QTY 5. GoodsValue is found by matching the
                    // container's ExternalNO against an express number.
                    List<WayBillContainerModel> ContainerList = con.Query<WayBillContainerModel>(sql, new { Id = Id }).ToList();

                    //订单确认体积重量明细
                    sql = string.Format(
                        @"select FID as Id,FLENGTH as Length,FWIDTH as Width,FHEIGHT as Height,FVOLUME as Volume, Convert(nvarchar,FCREATEDATE,20) as CreateDate
                                                                ,FWEIGHT as Weight,FQTY as QTY,FISFULLVOLUME as IsFullVolume,
                                                                FEXPRESSNUMBER as ExpressNumber,FWAYBILLNUMBER as WayBillNumber
                                                                from T_SAL_WAYBILL_CV where FWAYBILLID=@Id;");
                    // Confirmed dimensions come from T_SAL_WAYBILL_CV. They are kept apart from
                    // the measured list above and exposed as CVolumeCollection.
                    List<WayBillVolumeModel> CVolumeList = con.Query<WayBillVolumeModel>(sql, new { Id = Id }).ToList();

                    //追踪节点信息
                    V_SupportTrackModel SupportTrackModel = new V_SupportTrackModel();
                    // The waybill Id itself is passed as the track search keyword.
                    SupportTrackModel.TrackKeywords = Id;
                    List<V_SupportTrackModel> SupportTrackList = new List<V_SupportTrackModel>();
                    // Tracks are fetched only when a session is given. A null session, or any
                    // exception from the track lookup, leaves SupportTrackCollection as the empty
                    // list created above, so the rest of the detail still returns.
                    if (userSession != null)
                    {
                        try
                        {
                            SupportTrackList = TrackDALHelper.QueryWayBillTrack(SupportTrackModel, userSession, null, null);
                        }
                        catch (Exception)
                        {
                        }
                    }


                    //费用明细
                    sql = string.Format(
                        @"select t1.FID as Id,FFEETYPEID as FeeTypeId,t2.FNAME as FeeTypeName, t1.FCURRENCYID as CurrencyId,t1.FWAYBILLID as WayBillId
                                                                ,FPAYMENTMETHOD as PaymentMethod,FAMOUNT as Amount,FEXCHANGERATE as ExchangeRate,t3.FNAME as CurrencyName
                                                                from T_BD_EXPENSE t1 left join T_BD_SUPPORTINFO t2 on t1.FFEETYPEID=t2.FID
                                                                left join T_BD_CURRENCY t3 on t1.FCURRENCYID=t3.FID where FWAYBILLID=@Id;");
                    // Fee lines take their fee type name from T_BD_SUPPORTINFO and their currency
                    // name from T_BD_CURRENCY. Both are left joins, so a fee stays in the list
                    // even when its lookup row is missing.
                    List<WayBillExpenseDetailsModel> Feelist = con.Query<WayBillExpenseDetailsModel>(sql, new { Id = Id }).ToList();

                    //图片明细
                    sql = string.Format(
                        @"select a.FID as Id,FIMAGEURI as ImageUri from T_SAL_WAYBILL_I a  
                                             where FWAYBILLID=@Id;");
                    // Image URIs are read from T_SAL_WAYBILL_I, the same table the base query
                    // counts for ImageCount.
                    List<WaybillPhotoModel> WaybillPhotoModels = con.Query<WaybillPhotoModel>(sql, new { Id = Id }).ToList();
                    //签收信息
                    sql = string.Format(
                    @"select TABLEDATAID as Id,FILEURL as ImageUri,TYPE Type from T_BD_FILE  
                                             where TABLEDATAID=@Id and FORTABLE ='T_SAL_WAYBILL' ;");
                    // Files for this waybill are read from T_BD_FILE, limited to rows whose
                    // FORTABLE is 'T_SAL_WAYBILL'.
                    var signForRecords = con.Query<SignForModel>(sql, new { Id = Id }).ToList();
                    // Only files whose Type equals WayBillStatus.SignFor become sign-for records;
                    // other file types read by the query are dropped.
                    var signedRecords = signForRecords.Where(w => w.Type == WayBillStatus.SignFor);
                    model.SignForCollection = signedRecords.ToList();
                    if (model.DeclareCollection == null) model.DeclareCollection = new List<WayBillDeclareModel>();
                    if (model.VolumeCollection == null) model.VolumeCollection = new List<WayBillVolumeModel>();
                    if (model.ExpressCollection == null) model.ExpressCollection = new List<WayBillExpressModel>();
                    if (model.ContainerCollection == null) model.ContainerCollection = new List<WayBillContainerModel>();
                    if (model.FeeCollection == null) model.FeeCollection = new List<WayBillExpenseDetailsModel>();
                    // Every query-backed list here comes from ToList on a Dapper result, so each
                    // of these collections is an empty list rather than null when nothing matched.
                    model.DeclareCollection = DeclareList;
                    model.VolumeCollection = VolumeList;
                    model.CVolumeCollection = CVolumeList;
                    model.ExpressCollection = ExpressList;
                    model.ContainerCollection = ContainerList;
                    model.SupportTrackCollection = SupportTrackList;
                    model.FeeCollection = Feelist;
                    model.PhotoCollection = WaybillPhotoModels;
                }
            }
            catch (Exception ex)
            {
                // Any failure in this method, the blank-Id check included, leaves through here to
                // the caller, so no partly filled model is ever returned.
                throw ex;
            }
            return model;
        }

        #region API调用的方法
        /// <summary>
        /// API调用 根据订舱申请订单ID，查询订舱申请订单基础信息
        /// </summary>
        /// <param name="Id">订单ID</param>
        /// <returns></returns>
        public static V_WayBillModel QueryWayBillBaseDetailById(string Id, UserSession userSession = null)
        {
            // The log4net logger named QueryLogger receives the call record.
            ILog QueryLogger = LogManager.GetLogger("QueryLogger");//获取Log4net中的名称为QueryLogger的配置；用于写查询的日志；

            // The session and Id are serialized to JSON and logged before the Id is checked, so
            // calls with a blank Id are logged too.
            QueryLogger.Info("QueryWayBillBaseDetailById: " +
                 JsonConvert.SerializeObject(new { userSession, Id })
                );

            V_WayBillModel model = new V_WayBillModel();
            try
            {
                // As in the full detail method, a blank Id throws before any connection is opened.
                if (string.IsNullOrWhiteSpace(Id))
                {
                    throw new Exception("请传入运单号");
                }
                // This header query matches the full detail query, with two differences: it
                // selects TailMileNo instead of Supplier, and it adds WeightArr. WeightArr rounds
                // every package weight in T_SAL_WAYBILL_V to two decimals and joins them with
                // commas, so 1.5 and 2.256 give "1.50,2.26". With no packages, isnull turns the
                // result into an empty string.
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //基础信息
                    string sql = string.Format(@"select 
isnull( stuff((
select ',' + CONCAT(CONVERT(NUMERIC(10, 2),tb0.FWeight),'') from T_SAL_WAYBILL_V tb0  where tb0.FWAYBILLID = a.ID for xml path('')),1,1,''),'') WeightArr,

a.Email,a.TailMileNo,a.ShelfNO,a.PACKAGINGTYPEID,a.MATERIALQUALITYID,a.DELIVERYEXPRESSCOMPANY,a.DELIVERYEXPRESSNO,a.COMPANYADDRESS ,a.COMPANYWEBSITE,a.ISSHOWVLOUNM,a.STOCKID,a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId,IsSeparateCustomsClearance,a.MODIFYDATE
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName,ActualPayment
                                                ,case WriteOffStatus when '部分' then '部分付款' when '完全' then '已结清' else '未付款'  end as WriteOffStatus,a.PaymentStatus
                                                ,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,a.ShipmentId ,LoadingDate ,a.PortName,BillRemarks
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark,StorageDate 
                                                ,(SpecialOperationFee+DeliveryCharge+InsuranceCost+FumigationCost-a.PreferentialAmount) as OtherTotalCost,a.FeeId,a.GroupId
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId ,CustNumer,EndDeliveryId
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PsRemarks ,
case when a.ShippingMethodNumber='KY' then (select top 1 FINSIDENO from T_SAL_WAYBILL_STATISTICS s where s.FWAYBILLID=a.id ) else InsideNO end InsideNO,--如果是空运的，就查这个
EstimatedArrivalDate
                                                ,InsuranceCost,FumigationCost, ShipmentPortId, ClearanceWay, CabinetType,ExpressQTY,IsUnpack,i.ImageCount,a.IsCopy,a.FeeId,TotalDeclaredValue
                                                , IsFumigation, IsInsurance, DestinationPortId,a.IsComplete,a.ConfirmWeight,a.ConfirmVolume,a.ActualDeclaredValue,a.UEN,a.UCompanyName 
                                                ,a.PaymentMethod  ,a.ValueAddedServices,a.ExpressBag,a.WovenBags,a.Cartons,PaymentDate,a.State as State, a.City as City,a.Area, a.CUSTREMARKS
                                                ,TransporterId,IsRegisterTracks,t6.FBillingMethod BillingMethod,a.ReceveCompany
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id  
                                                left join (select t3.BillId, max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from V_SAL_ContrainerEntry t1
                                                left join V_SAL_Container t2 on t1.ContainerId = t2.Id where t1.BillId = t3.BillId for xml path('')),1,1,'') as InsideNO
                                                from V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id = e.BillId
                                                left join(select Id, EstimatedArrivalDate,LoadingDate from  V_SAL_Container) d on d.id = e.ContainerId
                                                left join (select count(FEXPRESSID) as ExpressBill,FWAYBILLID as BillId,sum(b.FPCS) as ExpressQTY from T_SAL_WayBill_E a 
                                                left join T_SAL_DeliveryExpress b  on a.FEXPRESSID=b.FId group by FWAYBILLID) f on f.BillId=a.Id
                                                left join  (select FWAYBILLID, count (*) as ImageCount from  T_SAL_WAYBILL_I group by FWAYBILLID) i on i.FWAYBILLID=a.Id
                                                left join T_BD_SHIPPINGCHANNELENTRY t6 on a.SHIPPINGCHANNELID=t6.FID
                                                
                                                where  a.Id=@Id  order by a.Id desc;");
                    // No child lists are loaded, and there is no null check, so an unknown Id
                    // returns null from this method.
                    model = con.QueryFirstOrDefault<V_WayBillModel>(sql, new { Id = Id });
                }
            }
            catch (Exception ex)
            {
                // Validation and query failures both reach the caller from here.
                throw ex;
            }
            return model;
        }

        /// <summary>
        /// API调用 根据订舱申请订单ID，查询订舱申请订单明细报关信息
        /// </summary>
        /// <param name="Id">订单ID</param>
        /// <returns></returns>
        public static List<WayBillVolumeModel> QueryWayBillVolumeById(string Id, UserSession userSession = null)
        {
            List<WayBillVolumeModel> VolumeList = new List<WayBillVolumeModel>();
            // The Id is not validated here; whatever value is given goes straight into the @Id
            // parameter, and there is no try block around the connection.
            using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string sql = "";
                //订单体积明细  需要换成识别码 
                if (userSession != null && userSession.LoginCompany == "优驿")
                {
                    // For one specific LoginCompany value, the query adds HsCode and takes
                    // WayBillNumber directly from the package's FWAYBILLNUMBER.
                    sql = string.Format(
               @"select a.FID as Id,a.FLENGTH as Length,a.FHSCODE as HsCode,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FBATCHNO as BatchNo,a.FEXPRESSNUMBER as ExpressNumber,a.FWAYBILLNUMBER as WayBillNumber
                                        ,a.FEXPRESSCOMPANY as ExpressCompany,b.FMARKS AS Marks,Convert(nvarchar,b.FCREATEDATE,20) as WaybillCreateDate,a.FGOODSNAME as GoodsName,a.FWaybillId WayBillId
                                        ,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,isnull(FPICTURE,'') as Picture ,FUNITWEIGHT UnitWeight,FREFERENCENUMBER ReferenceNumber
                                        ,c.FMARKS Marks
                                        from T_SAL_WAYBILL_V a left join T_SAL_WAYBILL b on  a.FWAYBILLNUMBER=CONVERT(varchar(20), b.FId) 
                                        left join T_SAL_WAYBILL c on c.FID=a.FWAYBILLID    
                                        where FWAYBILLID=@Id;");
                }
                else
                {
                    // All other callers, including a null session, get WayBillNumber from the
                    // linked waybill's FNUMBER. They also get GoodsnatureName, looked up in
                    // T_BD_SUPPORTINFO by the package's FGOODSNATURE.
                    sql = string.Format(
                      @"select a.FID as Id,a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FBATCHNO as BatchNo,a.FEXPRESSNUMBER as ExpressNumber,b.FNUMBER as WayBillNumber
                                        ,a.FEXPRESSCOMPANY as ExpressCompany,b.FMARKS AS Marks,Convert(nvarchar,b.FCREATEDATE,20) as WaybillCreateDate,a.FGOODSNAME as GoodsName,a.FWaybillId WayBillId
                                        ,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,isnull(FPICTURE,'') as Picture ,FUNITWEIGHT UnitWeight,FREFERENCENUMBER ReferenceNumber
                                        ,c.FMARKS Marks,d.FNAME GoodsnatureName
                                        from T_SAL_WAYBILL_V a left join T_SAL_WAYBILL b on  a.FWAYBILLNUMBER=CONVERT(varchar(20), b.FId) 
                                        left join T_SAL_WAYBILL c on c.FID=a.FWAYBILLID  
                                         LEFT JOIN T_BD_SUPPORTINFO d on d.FID = a.FGOODSNATURE
                                        where FWAYBILLID=@Id;");
                }

                // Both branches map onto WayBillVolumeModel. A column selected by only one branch,
                // such as HsCode or GoodsnatureName, stays at its default in rows from the other
                // branch.
                VolumeList = con.Query<WayBillVolumeModel>(sql, new { Id = Id }).ToList();
            }
            return VolumeList;
        }

        /// <summary>
        /// API调用 根据订舱申请订单ID，查询订舱申请订单确认的体积重量
        /// </summary>
        /// <param name="Id">订单ID</param>
        /// <returns></returns>
        public static List<WayBillVolumeModel> QueryWayBillConfirmVolumeById(string Id, UserSession userSession = null)
        {
            List<WayBillVolumeModel> VolumeList = new List<WayBillVolumeModel>();
            // There is no branching on the session: every caller gets the same confirmed-dimension
            // query, and userSession is never read.
            using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string sql = "";
                //订单确认体积重量明细
                sql = string.Format(
                    @"select a.FID as Id,a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FEXPRESSNUMBER as ExpressNumber,b.FNUMBER as WayBillNumber
                                        ,b.FMARKS AS Marks,Convert(nvarchar,b.FCREATEDATE,20) as WaybillCreateDate,a.FWaybillId WayBillId
                                     ,FUNITWEIGHT UnitWeight
                                        ,c.FMARKS Marks
                                        from T_SAL_WAYBILL_CV a left join T_SAL_WAYBILL b on  a.FWAYBILLNUMBER=CONVERT(varchar(20), b.FId) 
                                        left join T_SAL_WAYBILL c on c.FID=a.FWAYBILLID  
                                 
                                        where FWAYBILLID=@Id;");
                // Rows come from T_SAL_WAYBILL_CV, with WayBillNumber taken from the waybill whose
                // FId, as text, equals FWAYBILLNUMBER. The list is empty when the waybill has no
                // confirmed dimensions.
                VolumeList = con.Query<WayBillVolumeModel>(sql, new { Id = Id }).ToList();
            }
            return VolumeList;
        }
        #endregion
    }
}
