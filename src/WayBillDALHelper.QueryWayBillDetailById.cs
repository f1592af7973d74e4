/*
 * Loads one waybill by its Id, together with everything attached to it, and returns it as a single
 * V_WayBillModel. The method first logs the call and screens the session. It then runs a main
 * query whose column list depends on the caller's LoginCompany, and returns null if no waybill row
 * matches. With the main row in hand it runs further queries on the same connection for package
 * volumes, sub-orders, declarations, linked express parcels, container loads, chargeable volumes
 * and fees, and asks TrackDALHelper for tracking records. All results are attached to the model at
 * the end, so a failure in any query except the tracking lookup aborts the whole call.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL {
    public partial class WayBillDALHelper {

        /// <summary>
        /// 根据运单ID，查询运单详细信息
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static V_WayBillModel QueryWayBillDetailById(string Id, UserSession userSession = null) {
            // The model starts empty rather than null. The early return below hands back this
            // blank object, while a missing row later yields null, so callers can receive either.
            V_WayBillModel model = new V_WayBillModel();
            ILog queryLogger = log4net.LogManager.GetLogger("QueryLogger");
            // The session and Id are serialized and logged before any check, so calls that are
            // rejected or that throw are still recorded in the QueryLogger log.
            queryLogger.Info("QueryWayBillDetailById: " + Newtonsoft.Json.JsonConvert.SerializeObject(new { userSession, Id }));
            if (userSession != null) {
                // For one fixed UserId and LoginCompany pair the method returns the blank model at
                // once, without opening a connection or validating Id.
                if (userSession.UserId == 191843 && userSession.LoginCompany == "大猫") return model;

            }
            try {
                // An empty or whitespace Id throws here; the exception passes through the catch
                // below and reaches the caller.
                if (string.IsNullOrWhiteSpace(Id)) {
                    throw new Exception("请传入运单号");
                }
                // Every query below runs on this one connection, which the using block disposes at
                // the end; Dapper opens a closed connection for each call and closes it again.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue())) {
                    string sql;
                    string appendSql = "";
                    string appendSelectSql = "";
                    // For the matching company, when the post name contains the given text,
                    // appendSql becomes " null as ". That turns "{appendSql} ActualPayment" into
                    // "null as ActualPayment", so the payment column comes back null but keeps its
                    // name for mapping.
                    if (userSession != null && userSession.LoginCompany == "银合" && !string.IsNullOrWhiteSpace(userSession.PostName) && userSession.PostName.Contains("操作")) {
                        appendSql = " null as ";
                    }
                    // appendSelectSql adds one extra column at the end of the default select list.
                    // The companies checked here and the one checked next are distinct values, so
                    // at most one assignment takes effect.
                    if (userSession != null && (userSession.LoginCompany == "六象" || userSession.LoginCompany == "Exteam")) {
                        appendSelectSql = ",a.GoodsEnName";
                    }
                    //查询尾程单号
                    if (userSession != null && userSession.LoginCompany == "蓝鲸灵") {
                        // This company gets the tail-mile number column instead; like the line
                        // above, it reaches only the default query, not the alternate one below.
                        appendSelectSql = ",a.TailMileNo";
                    }
                    #region 运单
                    // Default main query. Subquery e groups container entries by waybill, keeps
                    // the highest ContainerId and joins all container InsideNO values with commas
                    // via STUFF and FOR XML PATH, e.g. "C1,C2"; d and tscw then use that single
                    // ContainerId for dates and invoice number. For ShippingMethodNumber 'KY',
                    // InsideNO comes from the first statistics row instead. OtherTotalCost adds
                    // four fees and subtracts the discount, e.g. 10+20+5+0-3 = 32; in SQL a NULL
                    // term makes the total NULL.
                    sql = $@"select a.TotalDeclaredValue,a.Shipper,a.ShipperEmail,a.ShipperTel,t6.FTaxRate TaxRate,t6.FTaxRateGoodsValue TaxRateGoodsValue,a.ActualDeclaredValue ,a.Manufacturer,a.Quality,a.Supplier,a.Email,a.ShelfNO,a.PACKAGINGTYPEID,a.MATERIALQUALITYID,a.DELIVERYEXPRESSCOMPANY,a.DELIVERYEXPRESSNO,a.COMPANYADDRESS ,a.IsShowFee
                        ,a.COMPANYWEBSITE,a.ISSHOWVLOUNM,a.STOCKID,a.STOCKNAME,a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId,IsSeparateCustomsClearance,a.MODIFYDATE
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,(select FNAME  from T_BD_Staff  ss left join T_SAL_WAYBILL waybill on waybill.FCREATERID=ss.FID where waybill.FID=a.Id) CreaterName
                                                 ,ShippingChannelId,ShippingChannelNumber,ShippingChannelName,{ appendSql } ActualPayment
                                                ,case WriteOffStatus when '部分' then '部分付款' when '完全' then '已结清' else '未付款'  end as WriteOffStatus,a.PaymentStatus
                                                ,WriteOffAmount,Freight,Tax,ExtrasAmount,CustomsClearanceFee,PrintFormatId,PrintFormatName,a.ShipmentId ,LoadingDate ,a.PortName,a.PortNumber,BillRemarks
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark,StorageDate 
                                                ,(SpecialOperationFee+DeliveryCharge+InsuranceCost+FumigationCost-a.PreferentialAmount) as OtherTotalCost,a.FeeId,a.GroupId
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId ,CustNumer,EndDeliveryId
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PsRemarks ,a.Brand
                                                ,case when a.ShippingMethodNumber='KY' then (select top 1 FINSIDENO from T_SAL_WAYBILL_STATISTICS s where s.FWAYBILLID=a.id ) else InsideNO end InsideNO --如果是空运的，就查这个
                                                ,EstimatedArrivalDate,a.CompanyName
                                                ,InsuranceCost,FumigationCost, ShipmentPortId, ClearanceWay, CabinetType,ExpressQTY,IsUnpack,i.ImageCount,a.IsCopy,a.FeeId,TotalDeclaredValue
                                                , IsFumigation, IsInsurance, DestinationPortId,a.IsComplete,a.ConfirmWeight,a.ConfirmVolume,a.ActualDeclaredValue,a.UEN,a.UCompanyName 
                                                ,a.PaymentMethod  ,a.ValueAddedServices,a.ExpressBag,a.WovenBags,a.Cartons,PaymentDate,a.State as State, a.City as City,a.Area, a.CUSTREMARKS
                                                ,TransporterId,IsRegisterTracks,t6.FBillingMethod,OverweightCount,OverweightPrice,BillingMethod,a.ReceveCompany,b.SupplierCode,a.CustServiceId,a.WovenBagQty,tscw.FINVOICENO AS InvoiceNo,OVERWEIGHTFEE,ForkliftFee,a.ProxyCollectionAmount,a.ProxyCollectionCurrencyId
                                                ,a.ExpressItemNumber {appendSelectSql}
                                                from V_SAL_WayBill a 
                                                left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id  
                                                left join (select t3.BillId, max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from V_SAL_ContrainerEntry t1
                                                left join V_SAL_Container t2 on t1.ContainerId = t2.Id where t1.BillId = t3.BillId for xml path('')),1,1,'') as InsideNO
                                                from V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id = e.BillId
                                                left join(select Id, EstimatedArrivalDate,LoadingDate from  V_SAL_Container) d on d.id = e.ContainerId
                                                left join T_SAL_CONTAINER_W tscw on tscw.FCONTAINERID = e.ContainerId and tscw.FWAYBILLID =a.Id
                                                left join (select count(FEXPRESSID) as ExpressBill,FWAYBILLID as BillId,sum(b.FPCS) as ExpressQTY from T_SAL_WayBill_E a 
                                                left join T_SAL_DeliveryExpress b  on a.FEXPRESSID=b.FId group by FWAYBILLID) f on f.BillId=a.Id
                                                left join  (select FWAYBILLID, count (*) as ImageCount from  T_SAL_WAYBILL_I group by FWAYBILLID) i on i.FWAYBILLID=a.Id
                                                left join T_BD_SHIPPINGCHANNELENTRY t6 on a.SHIPPINGCHANNELID=t6.FID
                                                where  a.Id=@Id  order by a.Id desc;";
                    // For one company the query is replaced entirely. It adds a stock Id column
                    // read from the waybill table, leaves out several default columns such as
                    // CreaterName, IsShowFee, Brand and InvoiceNo, and maps t6.FBillingMethod to
                    // BillingMethod. Neither appendSql nor appendSelectSql is used in this text.
                    if (userSession != null && userSession.LoginCompany == "陆特") {
                        sql = $@"select  (select FLuTeStockId as LuTeStockId from T_sal_waybill wstWay where wstWay.FID=a.Id) LuTeStockId ,a.TotalDeclaredValue,a.Shipper,a.ShipperEmail,a.ShipperTel,t6.FTaxRate TaxRate,t6.FTaxRateGoodsValue TaxRateGoodsValue,a.ActualDeclaredValue ,a.Manufacturer,a.Quality,a.Supplier,a.Email,a.ShelfNO,a.PACKAGINGTYPEID,a.MATERIALQUALITYID,a.DELIVERYEXPRESSCOMPANY,a.DELIVERYEXPRESSNO,a.COMPANYADDRESS ,a.COMPANYWEBSITE,a.ISSHOWVLOUNM,a.STOCKID,a.STOCKNAME,a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId,IsSeparateCustomsClearance,a.MODIFYDATE
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName,ActualPayment
                                                ,case WriteOffStatus when '部分' then '部分付款' when '完全' then '已结清' else '未付款'  end as WriteOffStatus,a.PaymentStatus
                                                ,WriteOffAmount,Freight,Tax,ExtrasAmount,CustomsClearanceFee,PrintFormatId,PrintFormatName,a.ShipmentId ,LoadingDate ,a.PortName,BillRemarks
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark,StorageDate 
                                                ,(SpecialOperationFee+DeliveryCharge+InsuranceCost+FumigationCost-a.PreferentialAmount) as OtherTotalCost,a.FeeId,a.GroupId
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId ,CustNumer,EndDeliveryId
                                                ,a.Postcode,a.Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PsRemarks ,
                                                case when a.ShippingMethodNumber='KY' then (select top 1 FINSIDENO from T_SAL_WAYBILL_STATISTICS s where s.FWAYBILLID=a.id ) else InsideNO end InsideNO,--如果是空运的，就查这个
                                                EstimatedArrivalDate
                                                ,InsuranceCost,FumigationCost, ShipmentPortId, ClearanceWay, CabinetType,ExpressQTY,IsUnpack,i.ImageCount,a.IsCopy,a.FeeId,TotalDeclaredValue
                                                , IsFumigation, IsInsurance, DestinationPortId,a.IsComplete,a.ConfirmWeight,a.ConfirmVolume,a.ActualDeclaredValue,a.UEN,a.UCompanyName 
                                                ,a.PaymentMethod  ,a.ValueAddedServices,a.ExpressBag,a.WovenBags,a.Cartons,PaymentDate,a.State as State, a.City as City,a.Area, a.CUSTREMARKS
                                                ,TransporterId,IsRegisterTracks,t6.FBillingMethod BillingMethod,a.ReceveCompany,b.SupplierCode
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id  
                                                left join (select t3.BillId, max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from V_SAL_ContrainerEntry t1
                                                left join V_SAL_Container t2 on t1.ContainerId = t2.Id where t1.BillId = t3.BillId for xml path('')),1,1,'') as InsideNO
                                                from V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id = e.BillId
                                                left join(select Id, EstimatedArrivalDate,LoadingDate from  V_SAL_Container) d on d.id = e.ContainerId
                                                left join (select count(FEXPRESSID) as ExpressBill,FWAYBILLID as BillId,sum(b.FPCS) as ExpressQTY from T_SAL_WayBill_E a 
                                                left join T_SAL_DeliveryExpress b  on a.FEXPRESSID=b.FId group by FWAYBILLID) f on f.BillId=a.Id
                                                left join  (select FWAYBILLID, count (*) as ImageCount from  T_SAL_WAYBILL_I group by FWAYBILLID) i on i.FWAYBILLID=a.Id
                                                left join T_BD_SHIPPINGCHANNELENTRY t6 on a.SHIPPINGCHANNELID=t6.FID
                                                where  a.Id=@Id  order by a.Id desc;";
                    }
                    // QueryFirstOrDefault maps the first row by column name onto V_WayBillModel
                    // and gives null when no row matches. In that case the method returns null and
                    // runs no detail queries. Columns without a matching property are ignored by
                    // Dapper.
                    model = conn.QueryFirstOrDefault<V_WayBillModel>(sql, new { Id });
                    if (model == null) return null;
                    #endregion
                    #region 拼接完整地址
                    // For one company the address is extended with area, city, state and postcode,
                    // in that order. Each part is appended with a leading space only if the
                    // address text does not already contain it. Blank parts become "", and since
                    // any string contains "", they are never appended. Example: "12 Main St" with
                    // area blank and city "Springfield" gives "12 Main St Springfield".
                    if (model != null && userSession != null && userSession.LoginCompany == "蓝鲸灵") {
                        string city = !string.IsNullOrWhiteSpace(model.City) ? model.City : "";
                        string state = !string.IsNullOrWhiteSpace(model.State) ? model.State : "";
                        string area = !string.IsNullOrWhiteSpace(model.Area) ? model.Area : "";
                        string postcode = !string.IsNullOrWhiteSpace(model.Postcode) ? model.Postcode : "";
                        string address = !string.IsNullOrWhiteSpace(model.Address) ? model.Address : "";
                        if (!address.Contains(area)) address = address + " " + area;
                        if (!address.Contains(city)) address = address + " " + city;
                        if (!address.Contains(state)) address = address + " " + state;
                        if (!address.Contains(postcode)) address = address + " " + postcode;
                        model.Address = address;
                    }
                    #endregion
                    #region 运单体积信息
                    // Package dimension rows for the waybill. The join back to T_SAL_WAYBILL
                    // compares FWAYBILLNUMBER with the waybill FId converted to text, supplying
                    // marks and creation date. Dates are returned as style 20 text, yyyy-mm-dd
                    // hh:mi:ss, and a null picture becomes "".
                    sql = $@"select a.FID as Id,a.FID as PackagingId, a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FBATCHNO as BatchNo,a.FEXPRESSNUMBER as ExpressNumber,a.FWAYBILLNUMBER as WayBillNumber
                                        ,a.FEXPRESSCOMPANY as ExpressCompany,b.FMARKS AS Marks,Convert(nvarchar,b.FCREATEDATE,20) as WaybillCreateDate,a.FGOODSNAME as GoodsName
                                        ,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,isnull(FPICTURE,'') as Picture ,FUNITWEIGHT UnitWeight,c.FNAME GoodsnatureName
                                        from T_SAL_WAYBILL_V a 
                                        left join T_SAL_WAYBILL b on  a.FWAYBILLNUMBER=CONVERT(varchar(20), b.FId) 
                                        LEFT JOIN T_BD_SUPPORTINFO c on c.FID = a.FGOODSNATURE
                                        where FWAYBILLID=@Id;";
                    List<WayBillVolumeModel> volumeList = conn.Query<WayBillVolumeModel>(sql, new { Id }).ToList();
                    #endregion

                    #region 子单号
                    // Sub-orders share the base part of the number, which is the text before the
                    // first hyphen. For example, "AB100-2" gives "AB100", and "AB100-2-1" also
                    // gives "AB100"; a number without a hyphen is used whole. Number is
                    // dereferenced without a null check, so the main row must supply it.
                    string number = model.Number;
                    if (model.Number.LastIndexOf("-") > -1) {
                        number = model.Number.Split('-')[0];
                    }
                    List<WayBillSubOrderModel> subOrderList = new List<WayBillSubOrderModel>();
                    // One company reads its sub-orders from a separate table keyed by waybill Id,
                    // with tracking, package, sort code, label and status fields.
                    if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "大管家") {
                        sql = $@"select a.FID Id ,a.FREFERENCENUMBER ReferenceNumber,FTrackingNumber TrackingNumber,FPACKAGENUMBER PackageNumber,FSORTCODE SortCode,FLABELURL LabelUrl,
                                            a.FPACKAGEID PackageId,a.FWAYBILLID WaybillId,a.FStatus Status
                                        from T_BD_KERRY a  where FWAYBILLID=@Id;";
                        subOrderList = conn.Query<WayBillSubOrderModel>(sql, new { Id }).ToList();
                        // SubOrderCollection is set only when rows were found; otherwise it keeps
                        // whatever the new model held.
                        if (subOrderList != null && subOrderList.Count > 0) {
                            model.SubOrderCollection = subOrderList;
                        }
                    } else {
                        // All other callers, including those without a session, match waybills
                        // whose FNUMBER starts with the base number. So "AB100%" returns AB100
                        // itself, AB100-1, AB100-2 and any other number with that prefix.
                        sql = $@"select a.FID Id,a.FNUMBER ReferenceNumber from T_SAL_WAYBILL a where a.fnumber  like @Number ;";
                        subOrderList = conn.Query<WayBillSubOrderModel>(sql, new { Number = number + "%" }).ToList();
                        if (subOrderList != null && subOrderList.Count > 0) {
                            model.SubOrderCollection = subOrderList;
                        }
                    }
                    #endregion

                    #region 申报信息
                    // Customs declaration lines, with the currency name joined by currency Id; an
                    // unmatched currency leaves CurrencyName null.
                    sql = $@"select a.FID as Id,FDECLARENAME as DeclareName,FQTY as QTY,FPRICE as Price,FAMOUNT as Amount, FCURRENCYID as CurrencyId,
                                            b.FNAME as CurrencyName,FEXCHANGERATE as ExchangeRate,FDECLAREENNAME as DeclareEnName,FOUTQTY as OutQTY
                                            from T_SAL_WAYBILL_D a left join T_BD_CURRENCY b on a.FCURRENCYID=b.FID
                                            where FWAYBILLID=@Id;";
                    List<WayBillDeclareModel> declareList = conn.Query<WayBillDeclareModel>(sql, new { Id }).ToList();
                    #endregion

                    #region 关联单号
                    // Express parcels linked to the waybill through T_SAL_WAYBILL_E; the inner
                    // joins give an empty list when no parcel is linked. Size joins each parcel's
                    // dimension rows as L*W*H with two decimals, comma-separated, e.g.
                    // "10.00*20.00*30.00,5.00*5.00*5.00". It skips rows where all three are zero
                    // or less and gives "" when none remain. t4 sums volume and weight per parcel,
                    // and t5 takes the highest image FID.
                    sql = $@"select 
isnull( stuff((
select ',' + (CONCAT(CONVERT(NUMERIC(10, 2),tb0.FLENGTH),'')+'*'+CONCAT(CONVERT(NUMERIC(10, 2),tb0.FWIDTH),'')+'*'+CONCAT(CONVERT(NUMERIC(10, 2),tb0.FHEIGHT),'')) from T_SAL_DELIVERYEXPRESS_V tb0  where  tb0.FEXPRESSID = t2.FEXPRESSID and (tb0.FLENGTH>0 or tb0.FWIDTH>0 or tb0.FHEIGHT>0) for xml path('')),1,1,''),'') 'Size',
t3.FGoodsValue GoodsValue,t1.FID as WayBillId,t3.FEXPRESSNO as ExpressNO,Convert(varchar,t1.FCREATEDATE,120) as CreateDate,
                                             Convert(varchar,t3.FStorageDate,120) as StorageDate,t3.FRemarks as Remarks,t3.FGOODSNAME GoodsName,
                                            case t3.FEXPRESSTYPE when '大件货' then '大' else '' end +t3.FSHELFNO as ShelfNO ,t3.FStatus as Status,t3.FID as ExpressId ,
                                            t3.FMarks as ShippingMarksNumber ,t3.FBatchNumber as BatchNumber,t3.FExpressCompany as ExpressCompany,t3.FPCS as PCS,t3.FQTY as QTY,isnull(ImageId,0) ImageId
                                             ,t4.Volume,t4.Weight ,t5.ImageId from T_SAL_WAYBILL t1 
                                                        inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                                                        inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                        left join (select FEXPRESSID,sum(FVolume) as Volume,sum(FWeight) as Weight from T_SAL_DELIVERYEXPRESS_V group BY FEXPRESSID) t4 on t4.FEXPRESSID=t3.FId
                          left join (select FEXPRESSID, max(FID) as ImageId from T_SAL_DELIVERYEXPRESS_I group by FEXPRESSID) as t5 on t3.FId=t5.FEXPRESSID 
                          
                                                        where t1.FID=@Id order by t3.FID desc;";
                    List<WayBillExpressModel> expressList = conn.Query<WayBillExpressModel>(sql, new { Id }).ToList();
                    #endregion
                    #region 海运集装箱关联
                    // Container loads. The inner subquery sums quantity, volume and weight per
                    // container and waybill, counting nulls as 0, so a waybill split across two
                    // containers gives two rows. Container details come from V_SAL_Container, and
                    // goods value comes from the parcel whose express number equals the
                    // container's ExternalNO.
                    sql = $@"select b.NewTrack,FWAYBILLID as WayBillId,ExternalNO,TitleNO,InsideNO,EstimatedArrivalDate,ExpectedDeliveryDate,LoadingDate,
                                            a.QTY,a.Volume,a.Weight,c.FGoodsValue as GoodsValue from 
                                            (select FWAYBILLID,FCONTAINERID,sum(isnull(FQTY,0)) as QTY,sum(isnull(FVOLUME,0)) as Volume,sum(isnull(FWEIGHT,0)) as Weight
                                            from  T_SAL_CONTAINER_W group by FCONTAINERID,FWAYBILLID) a 
                                            left join V_SAL_Container b on a.FCONTAINERID=b.Id
                                            left join T_SAL_DELIVERYEXPRESS c on b.ExternalNO = c.FEXPRESSNO
                                            where FWAYBILLID=@Id;";
                    List<WayBillContainerModel> containerList = conn.Query<WayBillContainerModel>(sql, new { Id }).ToList();
                    #endregion
                    #region 材积信息
                    // Chargeable-volume rows are read from T_SAL_WAYBILL_CV into the same
                    // WayBillVolumeModel type as the package list, but kept in a separate
                    // collection.
                    sql = $@"select FID as Id,FLENGTH as Length,FWIDTH as Width,FHEIGHT as Height,FVOLUME as Volume, Convert(nvarchar,FCREATEDATE,20) as CreateDate
                                                                ,FWEIGHT as Weight,FQTY as QTY,FISFULLVOLUME as IsFullVolume,
                                                                FEXPRESSNUMBER as ExpressNumber,FWAYBILLNUMBER as WayBillNumber
                                                                from T_SAL_WAYBILL_CV where FWAYBILLID=@Id;";
                    List<WayBillVolumeModel> cvolumeList = conn.Query<WayBillVolumeModel>(sql, new { Id }).ToList();
                    #endregion
                    #region 物流信息
                    // Tracking records are searched by the full waybill Number, not the
                    // hyphen-stripped base used for sub-orders.
                    V_SupportTrackModel queryModel = new V_SupportTrackModel();
                    queryModel.TrackKeywords = model.Number;
                    List<V_SupportTrackModel> trackList = new List<V_SupportTrackModel>();
                    // Tracking is fetched only when there is a session. Any exception from the
                    // lookup is discarded and the list stays empty, so tracking problems never
                    // fail the whole call.
                    if (userSession != null) {
                        try {
                            trackList = TrackDALHelper.QueryWayBillTrack(queryModel, userSession, null, null);
                        } catch (Exception) {

                        }
                    }
                    #endregion
                    #region 费用信息
                    // Fee lines, with the fee type name from T_BD_SUPPORTINFO and the currency
                    // name from T_BD_CURRENCY.
                    sql = $@"select t1.FID as Id,FFEETYPEID as FeeTypeId,t2.FNAME as FeeTypeName, t1.FCURRENCYID as CurrencyId,t1.FWAYBILLID as WayBillId
                                                                ,FPAYMENTMETHOD as PaymentMethod,FAMOUNT as Amount,FEXCHANGERATE as ExchangeRate,t3.FNAME as CurrencyName
                                                                from T_BD_EXPENSE t1 left join T_BD_SUPPORTINFO t2 on t1.FFEETYPEID=t2.FID
                                                                left join T_BD_CURRENCY t3 on t1.FCURRENCYID=t3.FID where FWAYBILLID=@Id;";
                    List<WayBillExpenseDetailsModel> feeList = conn.Query<WayBillExpenseDetailsModel>(sql, new { Id }).ToList();
                    #endregion
                    if (model.DeclareCollection == null) model.DeclareCollection = new List<WayBillDeclareModel>();
                    if (model.VolumeCollection == null) model.VolumeCollection = new List<WayBillVolumeModel>();
                    if (model.ExpressCollection == null) model.ExpressCollection = new List<WayBillExpressModel>();
                    if (model.ContainerCollection == null) model.ContainerCollection = new List<WayBillContainerModel>();
                    if (model.FeeCollection == null) model.FeeCollection = new List<WayBillExpenseDetailsModel>();
                    // Each collection is replaced by its query result. Query(...).ToList() always
                    // yields a list, possibly empty, so the queried collections end up non-null.
                    model.DeclareCollection = declareList;
                    model.VolumeCollection = volumeList;
                    model.CVolumeCollection = cvolumeList;
                    model.ExpressCollection = expressList;
                    model.ContainerCollection = containerList;
                    // trackList is still the initial empty list when there is no session or the
                    // lookup threw.
                    model.SupportTrackCollection = trackList;
                    model.FeeCollection = feeList;
                }

            } catch (Exception ex) {
                // Any exception from validation or the queries is rethrown to the caller; the
                // using block has already disposed the connection.
                throw ex;
            }
            // Reached with the fully loaded model; the null and blank-model cases have already
            // returned earlier.
            return model;
        }
    }
}
