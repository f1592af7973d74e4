/*
 * Loads waybill data from SQL Server through Dapper for three callers. One call returns the full
 * detail of a single waybill with its child collections. One returns the waybills still awaiting
 * payment. One returns a paged, filterable list for an H5 page together with the total row count.
 * Each method opens its own connection from ConfigHelper.GetDBConnectionValue inside a using block
 * and rethrows any exception. The two list methods build a WHERE fragment from the model via
 * CommonFunctionHelper.GetSearchFormate, then let CommonFunctionDALHelper.GetDefaultProcessStatus
 * append conditions keyed by FormNO; the model, or DynamicParameters built from it, supplies the
 * named SQL parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Text.RegularExpressions;
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 根据运单ID查询运单详细信息
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static V_WayBillModel QueryGroupWayBillDetailById_dy(string Id)
        {
            // This empty instance is replaced by the result of the main query below; if that query
            // finds nothing, the method returns null rather than this object.
            V_WayBillModel v_WayBillModel = new V_WayBillModel();
            try
            {
                // A null, empty or whitespace id fails here before any connection is created; the
                // catch block below passes the message on to the caller unchanged.
                if (string.IsNullOrWhiteSpace(Id))
                {
                    throw new Exception("请传入运单号");
                }

                // All seven queries below share this connection object; it is never opened
                // explicitly, so Dapper opens and closes it around each call.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //查询运单基础信息
                    string sql = string.Format(@"select a.EXTRALONGFEE,a.SURCHARGE,a.OVERWEIGHTFEE,a.ISSHOWVLOUNM,a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId,IsSeparateCustomsClearance
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,case WriteOffStatus when '部分' then '部分付款' when '完全' then '已结清' else '未付款'  end as WriteOffStatus
                                                ,WriteOffAmount,Freight,Tax,ExtrasAmount,CustomsClearanceFee,PrintFormatId,PrintFormatName,a.ShipmentId ,LoadingDate ,a.PortName,BillRemarks
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark,StorageDate,SupplierCode
                                                ,(SpecialOperationFee+DeliveryCharge+InsuranceCost+FumigationCost-a.PreferentialAmount) as OtherTotalCost,a.FeeId
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId ,CustNumer
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PsRemarks ,InsideNO,EstimatedArrivalDate
                                                ,InsuranceCost,FumigationCost, ShipmentPortId, ClearanceWay, CabinetType,ExpressQTY,IsUnpack,i.ImageCount,a.IsCopy,a.FeeId
                                                , IsFumigation, IsInsurance, DestinationPortId,a.IsComplete,a.ConfirmWeight,a.ConfirmVolume,a.ActualDeclaredValue,a.UEN,a.UCompanyName 
                                                ,a.PaymentMethod  ,a.ValueAddedServices,a.ExpressBag,a.WovenBags,a.Cartons,PaymentDate,a.State as State, a.City as City,a.Area, a.CUSTREMARKS
                                                ,a.PostStationName,a.KOLName,a.LineFeature,a.TimeLiness,GroupId,ActualPayment,Coupon,t6.FBillingMethod BillingMethod,a.EndDeliveryName
                                                ,EndDeliveryEnName,ShippingChannelEName--,VolumeWeight,PackDate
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
                    // The main query reads the waybill view by id. InsideNO is a comma-joined list
                    // of container numbers built with STUFF/FOR XML PATH, with the leading comma
                    // cut off. Arrival and loading dates come from the container with the highest
                    // ContainerId. WriteOffStatus is mapped to a display label, and any unmatched
                    // value falls to the unpaid label. OtherTotalCost is special operation +
                    // delivery + insurance + fumigation − preferential, e.g. 10+20+5+0−3 = 32.
                    // Only the first row is kept.
                    v_WayBillModel = conn.QueryFirstOrDefault<V_WayBillModel>(sql, new { Id = Id });
                    if (v_WayBillModel == null)
                    {
                        // An unknown id stops here, so none of the child queries run and the
                        // caller receives null.
                        return null;
                    }

                    //查询运单商业体积
                    sql = string.Format(@"select a.FID as Id,a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FBATCHNO as BatchNo,a.FEXPRESSNUMBER as ExpressNumber,a.FWAYBILLNUMBER as WayBillNumber
                                        ,a.FEXPRESSCOMPANY as ExpressCompany,b.FMARKS AS Marks,Convert(nvarchar,b.FCREATEDATE,20) as WaybillCreateDate ,FUNITWEIGHT UnitWeight
                                        from T_SAL_WAYBILL_V a left join T_SAL_WAYBILL b on  a.FWAYBILLNUMBER=CONVERT(varchar(20), b.FId) where FWAYBILLID=@Id;");
                    // Commercial volume rows come from T_SAL_WAYBILL_V by FWAYBILLID.
                    // FWAYBILLNUMBER is matched against the waybill FId converted to varchar(20)
                    // to pull in Marks and the waybill creation date. Style 20 formats dates as
                    // yyyy-mm-dd hh:mi:ss text.
                    List<WayBillVolumeModel> volumes = conn.Query<WayBillVolumeModel>(sql, new { Id = Id }).ToList();

                    //查询报关订单
                    sql = string.Format(@"select a.FID as Id,FDECLARENAME as DeclareName,FQTY as QTY,FPRICE as Price,FAMOUNT as Amount, FCURRENCYID as CurrencyId,
                                            b.FNAME as CurrencyName,FEXCHANGERATE as ExchangeRate,FDECLAREENNAME as DeclareEnName,FOUTQTY as OutQTY
                                            from T_SAL_WAYBILL_D a left join T_BD_CURRENCY b on a.FCURRENCYID=b.FID
                                            where FWAYBILLID=@Id;");
                    // Customs declaration lines for the waybill, with the currency name joined in
                    // from T_BD_CURRENCY; a line with no matching currency keeps a null
                    // CurrencyName.
                    List<WayBillDeclareModel> declare = conn.Query<WayBillDeclareModel>(sql, new { Id = Id }).ToList();

                    //查询快递信息/托运信息
                    sql = string.Format(@"select t1.FID as WayBillId,t3.FEXPRESSNO as ExpressNO,Convert(varchar,t1.FCREATEDATE,120) as CreateDate,
                                             Convert(varchar,t3.FStorageDate,120) as StorageDate,t3.FRemarks as Remarks,t3.FGOODSNAME GoodsName,
                                            case t3.FEXPRESSTYPE when '大件货' then '大' else '' end +t3.FSHELFNO as ShelfNO ,t3.FStatus as Status,t3.FID as ExpressId ,
                                            t3.FMarks as ShippingMarksNumber ,t3.FBatchNumber as BatchNumber,t3.FExpressCompany as ExpressCompany,FPCS as PCS
                                             ,t4.Volume,t4.Weight,  t5.ImageId  from T_SAL_WAYBILL t1 
                                                        inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                                                        inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                        left join (select FEXPRESSID,sum(FVolume) as Volume,sum(FWeight) as Weight from T_SAL_DELIVERYEXPRESS_V group BY FEXPRESSID) t4 on t4.FEXPRESSID=t3.FId
                        left join (select FEXPRESSID, max(FID) as ImageId from T_SAL_DELIVERYEXPRESS_I group by FEXPRESSID) as t5 on t3.FId=t5.FEXPRESSID                                 
                                                        where t1.FID=@Id order by t3.FID desc;");
                    // Inner joins mean only express parcels actually linked through
                    // T_SAL_WAYBILL_E are returned. ShelfNO gets a one-character prefix when the
                    // express type equals the large-goods value. Volume and weight are summed per
                    // parcel, and ImageId is the highest image FID. Rows come newest parcel first.
                    List<WayBillExpressModel> expresses = conn.Query<WayBillExpressModel>(sql, new { Id = Id }).ToList();

                    //查询航次信息
                    sql = string.Format(@"select FWAYBILLID as WayBillId,ExternalNO,TitleNO,InsideNO,EstimatedArrivalDate,ExpectedDeliveryDate,LoadingDate,
                                            a.QTY,a.Volume,a.Weight from 
                                            (select FWAYBILLID,FCONTAINERID,sum(isnull(FQTY,0)) as QTY,sum(isnull(FVOLUME,0)) as Volume,sum(isnull(FWEIGHT,0)) as Weight
                                            from  T_SAL_CONTAINER_W group by FCONTAINERID,FWAYBILLID) a left join V_SAL_Container b on a.FCONTAINERID=b.Id
                                            
                                            where FWAYBILLID=@Id;");
                    // One row per container the waybill is loaded on. QTY, volume and weight are
                    // summed per container/waybill pair, with nulls counted as 0, so 2 + null + 3
                    // gives 5.
                    List<WayBillContainerModel> containers = conn.Query<WayBillContainerModel>(sql, new { Id = Id }).ToList();

                    //查询第二商业体积
                    sql = string.Format(@"select FID as Id,FLENGTH as Length,FWIDTH as Width,FHEIGHT as Height,FVOLUME as Volume, Convert(nvarchar,FCREATEDATE,20) as CreateDate
                                                                ,FWEIGHT as Weight,FQTY as QTY,FISFULLVOLUME as IsFullVolume,
                                                                FEXPRESSNUMBER as ExpressNumber,FWAYBILLNUMBER as WayBillNumber
                                                                from T_SAL_WAYBILL_CV where FWAYBILLID=@Id;");
                    // The second volume set reuses WayBillVolumeModel but selects no batch,
                    // express-company, marks or unit-weight columns, so those properties keep
                    // their defaults.
                    List<WayBillVolumeModel> cvolumes = conn.Query<WayBillVolumeModel>(sql, new { Id = Id }).ToList();

                    //查询运单费用信息
                    sql = string.Format(@"select t1.FID as Id,FFEETYPEID as FeeTypeId,t2.FNAME as FeeTypeName, t1.FCURRENCYID as CurrencyId,t1.FWAYBILLID as WayBillId
                                                                ,FPAYMENTMETHOD as PaymentMethod,FAMOUNT as Amount,FEXCHANGERATE as ExchangeRate,t3.FNAME as CurrencyName
                                                                from T_BD_EXPENSE t1 left join T_BD_SUPPORTINFO t2 on t1.FFEETYPEID=t2.FID
                                                                left join T_BD_CURRENCY t3 on t1.FCURRENCYID=t3.FID where FWAYBILLID=@Id;");
                    // Fee lines carry fee-type names from T_BD_SUPPORTINFO and currency names from
                    // T_BD_CURRENCY; both are left joins, so missing lookups give null names
                    // rather than dropping rows.
                    List<WayBillExpenseDetailsModel> fees = conn.Query<WayBillExpenseDetailsModel>(sql, new { Id = Id }).ToList();
                    // The collections are attached only after every query has succeeded. Dapper's
                    // Query plus ToList yields an empty list when there are no rows, so none of
                    // these is null.
                    v_WayBillModel.DeclareCollection = declare;
                    v_WayBillModel.VolumeCollection = volumes;
                    v_WayBillModel.CVolumeCollection = cvolumes;
                    v_WayBillModel.ExpressCollection = expresses;
                    v_WayBillModel.ContainerCollection = containers;
                    v_WayBillModel.FeeCollection = fees;
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the missing-id check, leaves the method through this
                // rethrow.
                throw ex;
            }
            // Reached only when the waybill exists, with all six child collections set.
            return v_WayBillModel;
        }
        /// <summary>
        /// 查询待收款运单
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryWayBillPayment(V_WayBillModel v_WayBillModel)
        {
            // Stays empty if the query returns no rows, so callers get an empty list rather than
            // null.
            List<V_WayBillModel> v_WayBillModels = new List<V_WayBillModel>();
            try
            {
                // GetSearchFormate turns the filled-in model fields into PKField and QueryField,
                // which decide the extra WHERE conditions below.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<V_WayBillModel>(v_WayBillModel);
                string sqlWhere = " 1=1 ";
                // A primary-key filter takes precedence and ignores QueryField entirely; @Id is
                // bound from v_WayBillModel.Id because the whole model is the parameter object.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    sqlWhere += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    sqlWhere += " and a." + searchFormateModel.QueryField;
                //获取查询默认的
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref sqlWhere);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Only rows with WriteOffAmount < TotalAmount and a write-off status that is
                    // null, empty or the partial value are returned. For example, a total of 100
                    // with 40 written off and a partial status is included, but any other status
                    // excludes the row whatever the amounts. The container join selects distinct
                    // BillId/ContainerId pairs, so a waybill on two containers yields two rows.
                    string sql = string.Format(@" select a.Id,a.Number,CustomerNumber,CustomerName,QTY,Weight,CombineNO,CustomerId
                                                    ,Volume,GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,Status,a.Remarks
                                                    ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                    ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                    ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark,ChannelSupplierId                                                             
                                                    ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,a.FeeId
                                                    ,Postcode,Address,Tel,Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,InsideNO,PackedDate
                                                    from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id  
                                                    left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                    left join (select BillId,ContainerId from V_SAL_ContrainerEntry group by BillId,ContainerId) d on d.BillId=a.Id 
	                                                left join (select Id,InsideNO,LoadingDate from  V_SAL_Container) e on d.ContainerId=e.Id
                                                    where  WriteOffAmount<TOTALAMOUNT  and (isnull(WRITEOFFSTATUS,'')='' or isnull(WRITEOFFSTATUS,'部分')='部分')
                                                    and {0}  order by Id desc;", sqlWhere);
                    // Passing the model as the parameter object lets Dapper bind only the names
                    // the SQL references, such as @Id or whatever QueryField and
                    // GetDefaultProcessStatus introduced.
                    v_WayBillModels = conn.Query<V_WayBillModel>(sql, v_WayBillModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return v_WayBillModels;
        }


        /// <summary>
        /// 用于H5页面运单查询
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryWayBillbyH5New(V_WayBillModel v_WayBillModel, ref int iCount)
        {
            // Returned as-is when nothing matches; iCount is set separately from the count query.
            List<V_WayBillModel> v_WayBillModels = new List<V_WayBillModel>();
            try
            {
                //预录运单状态特殊处理
                string sqlStatus = "";
                // Status is removed from the model so GetSearchFormate does not see it. It is kept
                // for filtering only when FormNO contains "SY" in any letter case, and is then
                // applied as a comma-separated IN list; for every other form the status value is
                // dropped.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Status))
                {
                    if (v_WayBillModel.FormNO != null && v_WayBillModel.FormNO.ToUpper().Contains("SY"))
                    {
                        sqlStatus = v_WayBillModel.Status;
                    }
                    v_WayBillModel.Status = null;
                }
                //唛头SQL组装
                List<string> marksList = null;
                // The marks list is taken off the model and cleared, then applied later as an IN
                // parameter rather than through GetSearchFormate.
                if (v_WayBillModel.MarkList != null && v_WayBillModel.MarkList.Count > 0)
                {
                    marksList = v_WayBillModel.MarkList;
                    v_WayBillModel.MarkList = null;
                }
                //Ids处理
                string ids = "";
                // Ids survive only as digits separated by single commas. "12,305,7" is kept, while
                // "12, 305" (with a space) or "12," is discarded without error. The model field is
                // cleared in both cases.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Ids))
                {
                    if (Regex.IsMatch(v_WayBillModel.Ids, @"^\d+(,\d+)*$"))
                    {
                        ids = v_WayBillModel.Ids;
                    }
                    v_WayBillModel.Ids = null;
                }

                // Runs after Status, MarkList and Ids have been nulled, so the generated fragment
                // covers only the remaining fields.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<V_WayBillModel>(v_WayBillModel);
                string sqlWhere = " 1=1 ";
                // Here the key condition is written against the base table alias t1.FID, because
                // this query reads T_SAL_WAYBILL directly instead of the view.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    sqlWhere += string.Format(" and t1.FID=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    sqlWhere += " and a." + searchFormateModel.QueryField;

                //Ids处理
                if (!string.IsNullOrWhiteSpace(ids))
                {
                    // The digits-and-commas check lets the ids be formatted straight into the IN
                    // list; "a.Id" is rewritten to "t1.FId" by the replacements below.
                    if (Regex.IsMatch(ids, @"^\d+(,\d+)*$"))
                    {
                        sqlWhere += string.Format(" and a.Id in ({0}) ", ids);
                    }
                }
                // The parameter bag is built from the model after the three fields were cleared,
                // and the list parameters are added to it afterwards.
                DynamicParameters parameters = new DynamicParameters(v_WayBillModel);
                //状态处理
                if (!string.IsNullOrWhiteSpace(sqlStatus))
                {
                    // Dapper expands "in @WayBillStatusList" into one parameter per array element,
                    // so "A,B" becomes two values.
                    sqlWhere += " and a.Status in @WayBillStatusList ";
                    parameters.Add("WayBillStatusList", sqlStatus.Split(','));
                }
                //关键词
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // Matches either an express number exactly through the waybill–express link
                    // table, or partial text. Id, customer number, number and delivery express
                    // number match anywhere, while consignee and marks only match as a suffix. For
                    // example, keyword "123" finds marks "AB123" but not "123AB".
                    sqlWhere += @" and (t1.FId in (SELECT FWAYBILLID FROM T_SAL_WAYBILL_E a1 left join T_SAL_DELIVERYEXPRESS a2 on a1.FEXPRESSID=a2.FID
                                where FEXPRESSNO = @Keywords) or (t1.FId like '%' + @Keywords + '%' or t1.FConsignees like '%' + @Keywords or t1.FMarks like '%' + @Keywords or t1.FCustNumer like '%' + @Keywords + '%' or t1.FNUMBER like '%' + @Keywords + '%' or t1.FDELIVERYEXPRESSNO like '%' + @Keywords + '%' )) ";
                }
                //唛头
                if (marksList != null && marksList.Count > 0)
                {
                    // The list is joined and split again, so an entry that itself holds commas
                    // becomes several values; ["M1","M2,M3"] yields three marks.
                    string markSql = String.Join(",", marksList);
                    sqlWhere += " and t1.FMARKS in @WayBillMarkList";
                    parameters.Add("WayBillMarkList", markSql.Split(','));
                }
                //获取查询默认的
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref sqlWhere);
                // The text replacements below map view-style column names in the WHERE fragment
                // onto the base-table aliases. The specific names must be replaced before the
                // general "a." → "t1.F" rule; otherwise "a.CustomerName" would become
                // t1.FCustomerName instead of t2.FName.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    sqlWhere = sqlWhere.Replace("ShippingMethodName", "t4.FNAME");
                    sqlWhere = sqlWhere.Replace("ShippingMethodNumber", "t4.FNUMBER");
                    sqlWhere = sqlWhere.Replace("a.CustomerName", "t2.FName");
                    sqlWhere = sqlWhere.Replace("and Status", "and t1.FStatus");
                    sqlWhere = sqlWhere.Replace("and (Status", "and (t1.FStatus");
                    sqlWhere = sqlWhere.Replace("FPortId", "t1.FPortId");
                    sqlWhere = sqlWhere.Replace("PostStationName", "t23.FNAME");
                    // General rule: every remaining "a." prefix becomes "t1.F", so "a.Status in
                    // @WayBillStatusList" becomes "t1.FStatus in @WayBillStatusList".
                    sqlWhere = sqlWhere.Replace("a.", "t1.F");
                    // Placed after the general rule because PaymentStatus lives on the fee table
                    // t16, not on t1.
                    sqlWhere = sqlWhere.Replace("and PaymentStatus", "and t16.FPAYMENTSTATUS");
                    // Only waybills with FGROUPID = 0 are listed. The image count and first URI
                    // exclude .mp4 files. InvoiceNo comes from the container row matching the
                    // statistics table's FCONTAINERID_MAX. The statement ends without ORDER BY so
                    // it can be cut for counting before paging is appended.
                    string sql = string.Format(@"select t2.FISSHOWVLOUNM ISSHOWVLOUNM,t1.FID as Id,t1.FNUMBER as Number,t2.FNumber as CustomerNumber,t2.FName as CustomerName
                    ,t1.FQTY as QTY,t1.FWEIGHT as Weight,FCOMBINENO as CombineNO,t1.FCUSTOMERID as CustomerId,t1.FGroupId as GroupId,t1.FVOLUME as Volume,  t1.FGOODSNAME as GoodsName
                    ,t4.FNUMBER as ShippingMethodNumber,t4.FNAME as ShippingMethodName,t1.FSHIPPINGMETHODID as ShippingMethodId,t5.FNAME as GoodsNatureName
					 ,t1.FSTATUS as Status ,t1.FREMARKS as Remarks,t5.FENAME as GoodsNatureEName
                    ,t1.FGOODSNATUREID as GoodsNatureId,t1.FISCOMBINE as IsCombine
                    ,CONVERT(nvarchar,t1.FCREATEDATE,20) as CreateDate
                    ,t1.FSHIPPINGCHANNELID as ShippingChannelId,t6.FNUMBER as ShippingChannelNumber,t6.FNAME as ShippingChannelName,t6.FENAME as  ShippingChannelEName,t6.FBillingMethod BillingMethod
                    ,t16.FWRITEOFFSTATUS as WriteOffStatus,t16.FWRITEOFFAMOUNT as WriteOffAmount
                    ,t16.FFREIGHT as Freight,t16.FTAX as Tax,t16.FEXTRASAMOUNT as ExtrasAmount
					,t16.FPAYMENTSTATUS AS PaymentStatus,t16.FTOTALAMOUNT as TotalAmount,t16.FDELIVERYCHARGE as DeliveryCharge
					 ,t16.FPACKINGCHARGE as PackingCharge,t16.FSPECIALOPERATIONFEE as SpecialOperationFee,t16.FPAYCHARGE as PayChargeStockName
					 ,t1.FCUSTOMERVOLUME as CustomerVolume,t16.FUNITPRICE as UnitPrice,t16.FChargeVolume as ChargeVolume
					 ,t1.FTRACKNO as TrackNo,t16.FCOSTFREIGHT as CostFreight
                    ,t16.FPREFERENTIALAMOUNT as  PreferentialAmount,t1.FPostcode as Postcode, t1.FAddress as Address
                    ,t1.FTEL as Tel,t1.FMARKS as Marks,t1.FConsignees as Consignees,t1.FPORTID as PortId 
					,t1.FSALERID as SalerId,t8.FName as SalerName,t1.FORDERTYPE AS OrderType,t16.FVOLUMEWEIGHT as VolumeWeight
					,e.FInsideNO as InsideNO,t16.FCUSTOMSCLEARANCEFEE as CustomsClearanceFee,isnull(e.FExpressBill,0) as ExpressBill
					,CONVERT(nvarchar,t1.FPACKEDDATE,20) as PackedDate ,CONVERT(nvarchar,t1.FDELIVERYDATE,20) as DeliveryDate
					,CONVERT(varchar(10),CAST(e.FEstimatedArrivalDate AS date),23) AS EstimatedArrivalDate,t1.FCUSTNUMER as CustNumer
					, e.FExpressQTY as ExpressQTY,t1.FSHIPMENTID as ShipmentId,t16.FINSURANCECOST as InsuranceCost ,t16.FFUMIGATIONCOST as FumigationCost,FISCOMPLETE as IsComplete,t16.FID as FeeId
					,t1.FPAYMENTMETHOD PaymentMethod,t10.FNAME AS PortName, t1.FCUSTREMARKS as CUSTREMARKS
					,t1.FCONFIRMWEIGHT AS ConfirmWeight ,t1.FCONFIRMVOLUME AS ConfirmVolume,FISUNPACK as IsUnpack
					,t16.FActualPayment ActualPayment,t24.ImageCount,t24.FIMAGEURI,t25.FNUMBER as SupplierCode
                    ,t1.FDELIVERYEXPRESSNO as DELIVERYEXPRESSNO,t1.FSTOCKID as StockId,t26.FNAME as STOCKNAME,t1.FCITY as City
                    ,FEstimatedVolume as EstimatedVolume ,FEstimatedStorageDate as EstimatedStorageDate,FEstimatedPCS as EstimatedPCS,tscw.FINVOICENO as InvoiceNo
                    from T_SAL_WAYBILL t1
                    left join T_BD_SUPPORTINFO t4 on t1.FSHIPPINGMETHODID=t4.FID
                    left join T_BD_SHIPPINGCHANNELENTRY t6 on t1.FSHIPPINGCHANNELID=t6.FID
                    left join T_BD_SUPPORTINFO t5 on t1.FGOODSNATUREID=t5.FID
                    left join T_BD_STAFF t8 on t1.FSALERID=t8.FID
                    left join T_BD_SUPPORTINFO t10 on t1.FPORTID=t10.FID
                    left join T_BD_CUSTOMER t2 on t1.FCUSTOMERID=t2.FId
                    left join T_BD_COMPANY t14 on t1.FCOMPANYID=t14.FID
                    left join T_BD_STAFF t15 on t1.FPICKERID=t15.FID
                    left join T_SAL_WAYBILL_FEE t16 on t1.FID=t16.FWAYBILLID
                    left join T_BD_COMPANY t18 on t16.FCOMPANYID=t18.FID
                    left join T_SAL_WAYBILL_STATISTICS e on t1.FId=e.FWAYBILLID 
                    left join T_SAL_CONTAINER_W tscw on tscw.FWAYBILLID = e.FWAYBILLID and tscw.FCONTAINERID = e.FCONTAINERID_MAX
	                left join T_SAL_GROUP t23 on t23.FID=t1.FGROUPID
					left join  (select FWAYBILLID, count (*) as ImageCount,max(FIMAGEURI) FIMAGEURI from  T_SAL_WAYBILL_I where FIMAGEURI not like '%.mp4' group by FWAYBILLID) t24 on t1.FID=t24.FWAYBILLID 
                    left join T_BD_CHANNEL_SUPPLIER bcs on t1.FCHANNELSUPPLIERID=bcs.FId
                    left join dbo.T_BD_SUPPORTINFO AS t25 ON bcs.FSUPPLIERID = t25.FID  
                    left join T_BD_WAREHOUSE as t26 on t26.FID = t1.FSTOCKID
                    where   {0} and t1.FGROUPID=0 ", sqlWhere);

                    // IndexOf is case-sensitive, and the column list contains no lowercase "from",
                    // so the cut falls at the main FROM and the count reuses the same joins and
                    // filters. Adding a column or subquery containing lowercase "from" before that
                    // point would break this.
                    string countSql = String.Format(@"select count(1) as Id " + sql.Substring(sql.IndexOf("from")));
                    // The count runs with the same parameters before ORDER BY and paging are
                    // appended, giving the full matching total.
                    iCount = conn.QueryFirstOrDefault<int>(countSql, parameters);
                    // page is 1-based: page 3 with limit 20 gives OFFSET 40 ROWS FETCH NEXT 20
                    // ROWS ONLY.
                    sql += string.Format(@"order by t1.FID desc  OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY ", v_WayBillModel.limit * (v_WayBillModel.page - 1), v_WayBillModel.limit);
                    // Runs the paged query with the same parameter bag used for the count, so both
                    // see identical filters.
                    v_WayBillModels = conn.Query<V_WayBillModel>(sql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                // Failures from validation, SQL building or either query leave through this
                // rethrow, and iCount may already have been set.
                throw ex;
            }
            return v_WayBillModels;
        }
    }
}
