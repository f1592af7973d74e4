/*
 * Reads waybill records from SQL Server with Dapper and returns them as model objects, and copies
 * the volume rows of grouped waybills. Each method opens its own connection from the ConfigHelper
 * connection string, runs parameterised queries and disposes the connection when done, so the
 * methods share no state of their own and need no call order. The express and declare queries
 * return flat lists for one waybill id. The two detail methods first load a header row and, only
 * when it exists, fill its child collections with more queries on the same connection. The
 * combine-number method reads the volume rows of every waybill that carries that combine number
 * and passes each one, rebuilt as a new model, to WayBillReceiving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Library;
using Dapper;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.DAL.ToolClass;
using System.Data;
using System.Data.SqlClient;


namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        #region 通过运单Id查询 快递单号 -- public static List<WayBillExpressModel> QueryWayBillExpressById(string Id, UserSession userSession = null)
        /// <summary>
        /// 通过运单Id查询 快递单号
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static List<WayBillExpressModel> QueryWayBillExpressById(string Id, UserSession userSession = null)
        {
            List<WayBillExpressModel> WayBillExpressList = new List<WayBillExpressModel>();
            // The connection is created closed; Dapper opens it for each query and the using block
            // disposes it, even when a query throws.
            using (SqlConnection cnn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // The inner joins through T_SAL_WAYBILL_E mean a waybill with no linked expresses
                // gives an empty list. t4 and t5 are grouped per express before joining, so each
                // express still yields one row. t5 keeps only the highest image FID. The CASE
                // prefixes the shelf number for the bulky-goods type: type '大件货' with shelf 'A3'
                // gives '大A3', and any other type gives 'A3'. COALESCE turns missing volume,
                // weight or image into 0, and rows come newest express first.
                string sql = string.Format(@"select t3.FGoodsValue GoodsValue,t1.FID as WayBillId,t3.FEXPRESSNO as ExpressNO,Convert(varchar,t1.FCREATEDATE,120) as CreateDate,
                                             Convert(varchar,t3.FStorageDate,120) as StorageDate,t3.FRemarks as Remarks,t3.FGOODSNAME GoodsName,
                                            case t3.FEXPRESSTYPE when '大件货' then '大' else '' end +t3.FSHELFNO as ShelfNO ,t3.FStatus as Status,t3.FID as ExpressId ,
                                            t3.FMarks as ShippingMarksNumber ,t3.FBatchNumber as BatchNumber,t3.FExpressCompany as ExpressCompany,t3.FPCS as PCS,t3.FQTY as QTY
                                             ,COALESCE(t4.Volume,0) Volume,COALESCE(t4.Weight,0) Weight,COALESCE(t5.ImageId,0) ImageId from T_SAL_WAYBILL t1 
                                                        inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                                                        inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                        left join (select FEXPRESSID,sum(FVolume) as Volume,sum(FWeight) as Weight from T_SAL_DELIVERYEXPRESS_V group BY FEXPRESSID) t4 on t4.FEXPRESSID=t3.FId
                         left join (select FEXPRESSID, max(FID) as ImageId from T_SAL_DELIVERYEXPRESS_I group by FEXPRESSID) as t5 on t3.FId=t5.FEXPRESSID 
                          
                                                        where t1.FID=@Id order by t3.FID desc;");
                // Id is bound as a SQL parameter, so the value is never spliced into the query
                // text.
                WayBillExpressList = cnn.Query<WayBillExpressModel>(sql, new { Id = Id }).ToList();
            }
            return WayBillExpressList;
        }
        #endregion

        #region 通过运单Id查询 报关单 -- public static List<WayBillDeclareModel> QueryWayBillDeclareById(string Id, UserSession userSession = null)
        /// <summary>
        /// 通过运单Id查询 报关单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static List<WayBillDeclareModel> QueryWayBillDeclareById(string Id, UserSession userSession = null)
        {
            List<WayBillDeclareModel> WayBillDeclareList = new List<WayBillDeclareModel>();
            using (SqlConnection cnn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // The left join keeps declare lines whose currency has no match in T_BD_CURRENCY;
                // for those, CurrencyName is null. An unknown waybill id gives an empty list, not
                // null.
                string sql = string.Format(@"select a.FID as Id,FDECLARENAME as DeclareName,FQTY as QTY,FPRICE as Price,FAMOUNT as Amount, FCURRENCYID as CurrencyId,
                                            b.FNAME as CurrencyName,FEXCHANGERATE as ExchangeRate,FDECLAREENNAME as DeclareEnName,FOUTQTY as OutQTY
                                            from T_SAL_WAYBILL_D a left join T_BD_CURRENCY b on a.FCURRENCYID=b.FID
                                            where FWAYBILLID=@Id;");
                WayBillDeclareList = cnn.Query<WayBillDeclareModel>(sql, new { Id = Id }).ToList();
            }
            return WayBillDeclareList;
        }
        #endregion

        #region 通过运单号查询运单信息-- public static V_WayBillModel QueryWayBillDetailByNumber(string Number, UserSession userSession = null)
        /// <summary>
        /// 通过运单号查询运单信息
        /// </summary>
        /// <param name="Number">运单号</param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static V_WayBillModel QueryWayBillDetailByNumber(string Number, UserSession userSession = null)
        {
            V_WayBillModel mV_WayBillModel = new V_WayBillModel();

            try
            {
                // Null, empty or whitespace input is rejected before any connection is opened.
                if (string.IsNullOrWhiteSpace(Number))
                {
                    throw new Exception("请传入运单号");
                }

                using (SqlConnection cnn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The value is matched against the waybill number and also against the id
                    // converted to text, so callers may pass either one. If several rows match,
                    // for example "1001" being one waybill's number and another waybill's id, the
                    // descending FId order lets QueryFirstOrDefault pick the highest id.
                    string sql = string.Format(@"select sw.FID Id,sw.FNUMBER Number,sw.FMARKS Marks,sw.FGoodsName GoodsName
                                                ,sw.FQTY QTY,sw.FVolume Volume
                                                ,sw.FWEIGHT Weight,Convert(nvarchar,sw.FStorageDate,20)  StorageDate
                                                ,sw.FREMARKS Remarks,sw.FCompanyId CompanyId,sw.FPORTID PortId,sw.FSTOCKID StockId
                                                ,sw.FADDRESS Address,sw.FTEL Tel,sw.FPOSTCODE PostCode
							  ,sw.FDELIVERYEXPRESSNO DELIVERYEXPRESSNO,sw.FCustomerId CustomerId ,bc.FNAME CustomerName,bc.FNUMBER CustomerNumber
                              ,sw.FSALERID SalerId,bs.FNAME SalerName,sw.FSHIPPINGCHANNELID ShippingChannelId
                               ,bss.FNAME ShippingChannelName,bss.FENAME ShippingChannelEName
                                                from T_SAL_WAYBILL sw 
                                                left join T_BD_CUSTOMER bc on bc.FID=sw.FCustomerId
                                                left join T_BD_STAFF bs on bs.FID=sw.FSalerId
                                                left join T_BD_SUPPORTINFO bss on bss.FId=sw.FSHIPPINGCHANNELID
                                                where  (sw.FNumber=@Number or Convert(nvarchar,sw.FID)=@Number)  order by sw.FId desc;"
                                            );
                    // QueryFirstOrDefault returns null when nothing matches, and that null
                    // replaces the model created above. The method then returns null, not an empty
                    // model.
                    mV_WayBillModel = cnn.QueryFirstOrDefault<V_WayBillModel>(sql, new { Number = Number });
                    if (mV_WayBillModel != null)
                    {
                        // Volume rows are found by the same number-or-id test on the joined
                        // waybill, not by the Id read above. Because the WHERE filters on b, rows
                        // whose waybill has no match are dropped despite the left join. Marks and
                        // WaybillCreateDate come from that joined waybill, and a null picture
                        // becomes an empty string.
                        sql = string.Format(@"select a.FID as Id,a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FBATCHNO as BatchNo,a.FEXPRESSNUMBER as ExpressNumber,a.FWAYBILLNUMBER as WayBillNumber
                                        ,a.FEXPRESSCOMPANY as ExpressCompany,b.FMARKS AS Marks,Convert(nvarchar,b.FCREATEDATE,20) as WaybillCreateDate,a.FGOODSNAME as GoodsName
                                        ,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,isnull(FPICTURE,'') as Picture ,FUNITWEIGHT UnitWeight
                                        from T_SAL_WAYBILL_V a left join T_SAL_WAYBILL b on  a.FWAYBILLID=b.FId where (b.FNUMBER=@Number or Convert(nvarchar,b.FID)=@Number);");
                        List<WayBillVolumeModel> WayBillVolumeList = cnn.Query<WayBillVolumeModel>(sql, new { Number = Number }).ToList();

                        // Photo rows use the same number-or-id filter and return only the image id
                        // and URI.
                        sql = string.Format(@"select a.FID as Id,FIMAGEURI as ImageUri from T_SAL_WAYBILL_I a  
                                                left join T_SAL_WAYBILL b on  a.FWAYBILLID=b.FId where (b.FNUMBER=@Number or Convert(nvarchar,b.FID)=@Number);");
                        List<WaybillPhotoModel> WayBillPhotoList = cnn.Query<WaybillPhotoModel>(sql, new { Number = Number }).ToList(); ;
                        if (mV_WayBillModel.VolumeCollection == null)
                            mV_WayBillModel.VolumeCollection = new List<WayBillVolumeModel>();

                        if (mV_WayBillModel.PhotoCollection == null)
                            mV_WayBillModel.PhotoCollection = new List<WaybillPhotoModel>();

                        // Both collections end up holding the query results, which are empty lists
                        // rather than null when no rows exist.
                        mV_WayBillModel.VolumeCollection = WayBillVolumeList;
                        mV_WayBillModel.PhotoCollection = WayBillPhotoList;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, including the missing-number check above, reaches the caller.
                throw ex;
            }

            return mV_WayBillModel;
        }
        #endregion

        #region 添加运单体积集装箱 -- public static void AddWayBillVolumeByMainId(string Id, UserSession userSession = null)
        /// <summary>
        /// 添加运单体积
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="Id"></param>
        public static void AddWayBillVolumeByMainId(string Id, UserSession userSession = null)
        {
            V_WayBillModel mV_WayBillModel = new V_WayBillModel();

            try
            {
                // A blank Id throws before the database is touched.
                if (string.IsNullOrWhiteSpace(Id))
                {
                    throw new Exception("请传入运单号");
                }

                using (SqlConnection cnn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Id is compared with the combine-number column, so this selects the volume
                    // rows of every waybill grouped under that combine number, not rows of the
                    // waybill with that id.
                    string sql = string.Format(
                        @"select * from T_SAL_WAYBILL_V where FWayBillId in (
                                                            select fid from T_SAL_WAYBILL where fCOMBINENO =@Id);");
                    DataTable dt = new DataTable();
                    // The reader is loaded fully into a DataTable and closed before the loop, so
                    // the connection is free for any later work.
                    using (IDataReader reader = cnn.ExecuteReader(sql, new { Id = Id }))
                    {
                        dt.Load(reader);
                    }
                    // When no grouped waybill has volume rows, the method returns without doing
                    // anything.
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        return;
                    }

                    foreach (DataRow dr in dt.Rows)
                    {
                        // Each source row is reattached to the waybill whose id is the Id value
                        // itself, the same value used as the combine number. Only size, weight,
                        // unit weight, quantity and the full-volume flag are copied; batch,
                        // express and waybill-number columns are not. The creator is the session
                        // user when a session is given, otherwise the row's original creator.
                        WayBillVolumeModel m = new WayBillVolumeModel()
                        {
                            WayBillId = Id.ToLong(), IsFullVolume = dr["FIsFullVolume"].ToStr(),
                            Length = dr["FLength"].ToDecimal(), Width = dr["FWidth"].ToDecimal(),
                            Height = dr["FHeight"].ToDecimal(), Volume = dr["FVolume"].ToDecimal(),
                            Weight = dr["FWeight"].ToDecimal(), UnitWeight = dr["FUnitWeight"].ToDecimal(),
                            QTY = dr["FQTY"].ToInt32(),
                            CreaterId = userSession == null ? dr["FCreaterId"].ToLong() : userSession.UserId
                        };
                        // The session is passed on unchanged, so a null session reaches
                        // WayBillReceiving as null.
                        WayBillReceiving(m, userSession);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region QueryGroupWayBillDetailById 合单信息查询
        /// <summary>
        /// QueryGroupWayBillDetailById 合单信息查询
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static V_WayBillModel QueryGroupWayBillDetailById(string Id)
        {
            V_WayBillModel mV_WayBillModel = new V_WayBillModel();

            try
            {
                // A blank Id throws, while an unknown Id returns null further down.
                if (string.IsNullOrWhiteSpace(Id))
                {
                    throw new Exception("请传入运单号");
                }

                using (SqlConnection cnn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The WriteOffStatus CASE turns '部分' into '部分付款' and '完全' into '已结清'; any
                    // other value, null included, becomes '未付款'. OtherTotalCost adds four fees and
                    // subtracts the preferential amount: 10+20+5+0-8 gives 27, and a null in any
                    // term makes the result null. The STUFF/FOR XML subquery joins the inside
                    // numbers of all containers holding the bill into one comma list: ',C1,C2' has
                    // its first character removed to give 'C1,C2'. max(ContainerId) picks one
                    // container, and that container alone supplies the loading and arrival dates
                    // and the invoice number. Subquery f sums PCS over the linked expresses into
                    // ExpressQTY. Subquery i counts images, and ImageCount is null when there are
                    // none.
                    string sql =string.Format(@"select a.TotalDeclaredValue,a.TailMileNo, a.PaymentStatus,a.PointsAmount,a.EXTRALONGFEE,a.SURCHARGE,a.OVERWEIGHTFEE,a.ISSHOWVLOUNM,a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId,IsSeparateCustomsClearance
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,case WriteOffStatus when '部分' then '部分付款' when '完全' then '已结清' else '未付款'  end as WriteOffStatus
                                                ,WriteOffAmount,Freight,Tax,ExtrasAmount,CustomsClearanceFee,PrintFormatId,PrintFormatName,a.ShipmentId ,LoadingDate ,a.PortName,BillRemarks
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,SST,TotalAmount,a.MembershipAmount,ChannelRemark,ChannelSupplierRemark,StorageDate,SupplierCode
                                                ,(SpecialOperationFee+DeliveryCharge+InsuranceCost+FumigationCost-a.PreferentialAmount) as OtherTotalCost,a.FeeId
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId ,CustNumer
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PsRemarks ,InsideNO,EstimatedArrivalDate
                                                ,InsuranceCost,FumigationCost, ShipmentPortId, ClearanceWay, CabinetType,ExpressQTY,IsUnpack,i.ImageCount,a.IsCopy,a.FeeId
                                                , IsFumigation, IsInsurance, DestinationPortId,a.IsComplete,a.ConfirmWeight,a.ConfirmVolume,a.ActualDeclaredValue,a.UEN,a.UCompanyName 
                                                ,a.PaymentMethod  ,a.ValueAddedServices,a.ExpressBag,a.WovenBags,a.Cartons,PaymentDate,a.State as State, a.City as City,a.Area, a.CUSTREMARKS
                                                ,a.PostStationName,a.KOLName,a.LineFeature,a.TimeLiness,GroupId,ActualPayment,Coupon,t6.FBillingMethod BillingMethod,a.EndDeliveryName,tscw.FINVOICENO as InvoiceNo
                                                ,EndDeliveryEnName,ShippingChannelEName,VolumeWeight,PackDate
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id  
                                                left join (select t3.BillId, max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from V_SAL_ContrainerEntry t1
                                                left join V_SAL_Container t2 on t1.ContainerId = t2.Id where t1.BillId = t3.BillId for xml path('')),1,1,'') as InsideNO
                                                from V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id = e.BillId
                                                left join(select Id, EstimatedArrivalDate,LoadingDate from  V_SAL_Container) d on d.id = e.ContainerId
                                                left join T_SAL_CONTAINER_W tscw on tscw.FCONTAINERID = e.ContainerId and tscw.FWAYBILLID =a.Id
                                                left join (select count(FEXPRESSID) as ExpressBill,FWAYBILLID as BillId,sum(b.FPCS) as ExpressQTY from T_SAL_WayBill_E a 
                                                left join T_SAL_DeliveryExpress b  on a.FEXPRESSID=b.FId group by FWAYBILLID) f on f.BillId=a.Id
                                                left join  (select FWAYBILLID, count (*) as ImageCount from  T_SAL_WAYBILL_I group by FWAYBILLID) i on i.FWAYBILLID=a.Id
                                                left join T_BD_SHIPPINGCHANNELENTRY t6 on a.SHIPPINGCHANNELID=t6.FID
                                              
                                                where  a.Id=@Id  order by a.Id desc;");
                    // No matching row returns null at once, so none of the child queries run.
                    mV_WayBillModel = cnn.QueryFirstOrDefault<V_WayBillModel>(sql, new { Id = Id });
                    if (mV_WayBillModel == null)
                        return null;

                    // Rows are taken by FWAYBILLID. The joined waybill, however, is the one whose
                    // id as text equals the row's FWAYBILLNUMBER, so Marks and WaybillCreateDate
                    // describe that waybill. They are null when no waybill matches.
                    sql = string.Format(@"select a.FID as Id,a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FBATCHNO as BatchNo,a.FEXPRESSNUMBER as ExpressNumber,a.FWAYBILLNUMBER as WayBillNumber
                                        ,a.FEXPRESSCOMPANY as ExpressCompany,b.FMARKS AS Marks,Convert(nvarchar,b.FCREATEDATE,20) as WaybillCreateDate ,FUNITWEIGHT UnitWeight
                                        from T_SAL_WAYBILL_V a left join T_SAL_WAYBILL b on  a.FWAYBILLNUMBER=CONVERT(varchar(20), b.FId) where FWAYBILLID=@Id;");
                    List<WayBillVolumeModel> WayBillVolumeList = cnn.Query<WayBillVolumeModel>(sql, new { Id = Id }).ToList();

                    sql = string.Format(@"select a.FID as Id,FDECLARENAME as DeclareName,FQTY as QTY,FPRICE as Price,FAMOUNT as Amount, FCURRENCYID as CurrencyId,
                                            b.FNAME as CurrencyName,FEXCHANGERATE as ExchangeRate,FDECLAREENNAME as DeclareEnName,FOUTQTY as OutQTY
                                            from T_SAL_WAYBILL_D a left join T_BD_CURRENCY b on a.FCURRENCYID=b.FID
                                            where FWAYBILLID=@Id;");
                    List<WayBillDeclareModel> WayBillDeclareList = cnn.Query<WayBillDeclareModel>(sql, new { Id = Id }).ToList();

                    // This repeats the express query of QueryWayBillExpressById without COALESCE
                    // or GoodsValue. Volume, Weight and ImageId therefore stay NULL for expresses
                    // with no volume or image rows, instead of becoming 0.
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
                    List<WayBillExpressModel> WayBillExpressList = cnn.Query<WayBillExpressModel>(sql, new { Id = Id }).ToList();

                    // Container loading rows are summed per container and waybill, with nulls
                    // counted as 0. Two partial loadings of 3 and 2 pieces into one container give
                    // a single row with QTY 5. Container details come from V_SAL_Container and are
                    // null when the container id has no match there.
                    sql = string.Format(@"select FWAYBILLID as WayBillId,ExternalNO,TitleNO,InsideNO,EstimatedArrivalDate,ExpectedDeliveryDate,LoadingDate,
                                            a.QTY,a.Volume,a.Weight from 
                                            (select FWAYBILLID,FCONTAINERID,sum(isnull(FQTY,0)) as QTY,sum(isnull(FVOLUME,0)) as Volume,sum(isnull(FWEIGHT,0)) as Weight
                                            from  T_SAL_CONTAINER_W group by FCONTAINERID,FWAYBILLID) a left join V_SAL_Container b on a.FCONTAINERID=b.Id
                                            
                                            where FWAYBILLID=@Id;");
                    List<WayBillContainerModel> WayBillContainerList = cnn.Query<WayBillContainerModel>(sql, new { Id = Id }).ToList();

                    // These are the T_SAL_WAYBILL_CV volume rows, kept apart from the
                    // T_SAL_WAYBILL_V rows and returned as CVolumeCollection.
                    sql = string.Format(@"select FID as Id,FLENGTH as Length,FWIDTH as Width,FHEIGHT as Height,FVOLUME as Volume, Convert(nvarchar,FCREATEDATE,20) as CreateDate
                                                                ,FWEIGHT as Weight,FQTY as QTY,FISFULLVOLUME as IsFullVolume,
                                                                FEXPRESSNUMBER as ExpressNumber,FWAYBILLNUMBER as WayBillNumber
                                                                from T_SAL_WAYBILL_CV where FWAYBILLID=@Id;");
                    List<WayBillVolumeModel> CV = cnn.Query<WayBillVolumeModel>(sql, new { Id = Id }).ToList();

                    // Expense lines keep their fee type and currency ids even when the lookup
                    // tables have no matching names, because both joins are left joins.
                    sql = string.Format(@"select t1.FID as Id,FFEETYPEID as FeeTypeId,t2.FNAME as FeeTypeName, t1.FCURRENCYID as CurrencyId,t1.FWAYBILLID as WayBillId
                                                                ,FPAYMENTMETHOD as PaymentMethod,FAMOUNT as Amount,FEXCHANGERATE as ExchangeRate,t3.FNAME as CurrencyName
                                                                from T_BD_EXPENSE t1 left join T_BD_SUPPORTINFO t2 on t1.FFEETYPEID=t2.FID
                                                                left join T_BD_CURRENCY t3 on t1.FCURRENCYID=t3.FID where FWAYBILLID=@Id;");
                    List<WayBillExpenseDetailsModel> WayBillExpenseDetailsList = cnn.Query<WayBillExpenseDetailsModel>(sql, new { Id = Id }).ToList();

                    sql = string.Format(@"select FFORMULA from T_SAL_WAYBILL_FEE where FWAYBILLID=@Id;");
                    // Formula is null when the waybill has no fee row; if several rows exist, the
                    // first one the database returns is used.
                    string Formula = cnn.QueryFirstOrDefault<string>(sql, new { Id = Id });
                    mV_WayBillModel.Formula = Formula;

                    mV_WayBillModel.DeclareCollection = WayBillDeclareList;
                    mV_WayBillModel.VolumeCollection = WayBillVolumeList;
                    mV_WayBillModel.CVolumeCollection = CV;
                    mV_WayBillModel.ExpressCollection = WayBillExpressList;
                    mV_WayBillModel.ContainerCollection = WayBillContainerList;
                    mV_WayBillModel.FeeCollection = WayBillExpenseDetailsList;
                    // Only the first entry of the returned price list is looked at.
                    List<V_AirPriceListModel> AirPriceList = PriceListDALHelper.QuerySchemePriceListByWayBillId(Id);
        
                    // CalRadio defaults to 6000 and is replaced only when a first price entry
                    // exists and its value converts to a positive integer. A value of 5000 gives
                    // 5000, while 0 or a non-numeric value keeps 6000.
                    mV_WayBillModel.CalRadio = 6000;
                    if (AirPriceList != null && AirPriceList.Count > 0 && AirPriceList[0].CalRadio.ToInt32() > 0)
                    {
                        mV_WayBillModel.CalRadio = AirPriceList[0].CalRadio.ToInt32();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return mV_WayBillModel;
        }
        #endregion

    }
}
