/*
 * Reads waybill data and merges small-parcel waybills into one new big-parcel waybill, all with
 * Dapper over a fresh SqlConnection per call. QueryGroupWayBillbyH5 builds a dynamic WHERE clause
 * from a search model and returns only waybills that belong to a group. QueryWayBillDetail and
 * QueryTransferToSeaBigParcelDetail read the volume, express, container and summary rows that a
 * caller shows before or after a merge. TransferToSeaBigParcel does the merge in one transaction:
 * it checks the small waybills, inserts the big waybill, copies their child rows onto it, marks
 * them combined, commits, and then updates marks and statistics outside the transaction.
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
    public partial class WayBillDALHelper
    {
        #region 小程序
        /// <summary>
        /// Returns grouped waybills matching the model, newest Id first, with container numbers,
        /// express counts and image counts joined in; a non-empty Status on the incoming model is
        /// always cleared here, so the caller's object is changed.
        /// </summary>
        public static List<V_WayBillModel> QueryGroupWayBillbyH5(V_WayBillModel v_WayBillModel)
        {
            var list = new List<V_WayBillModel>();
            try
            {
                string WriteOffStatus = "";
                //实时查询-收银台
                if (v_WayBillModel != null && !String.IsNullOrWhiteSpace(v_WayBillModel.Status))
                {
                    // Status is only kept as a filter when FormNO contains "SY" in any letter
                    // case. It then becomes a comma-separated multi-status filter instead of a
                    // single-value field filter.
                    if (v_WayBillModel.FormNO != null && v_WayBillModel.FormNO.ToUpper().Contains("SY"))
                    {
                        WriteOffStatus = v_WayBillModel.Status;
                    }
                    // Status is cleared before GetSearchFormate runs, so the generic query builder
                    // never adds its own equality condition on Status.
                    v_WayBillModel.Status = null;
                }
                var formate = CommonFunctionHelper.GetSearchFormate(v_WayBillModel);
                var parameters = new DynamicParameters(v_WayBillModel);
                string whereStr = " 1=1 ";
                // A primary-key value takes priority: the query filters on Id alone and ignores
                // the other query fields.
                if (!string.IsNullOrWhiteSpace(formate.PKField))
                {
                    whereStr += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(formate.QueryField))
                    whereStr = whereStr + " and a." + formate.QueryField;//添加查询条件 
                if (!string.IsNullOrWhiteSpace(WriteOffStatus))
                {
                    // Example: Status "1,2" on an "SY" form gives the array ["1","2"], and Dapper
                    // expands "in @WriteOffStatusList" into one parameter per element.
                    whereStr += " and a.Status in @WriteOffStatusList ";
                    parameters.Add("WriteOffStatusList", WriteOffStatus.Split(','));
                }
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {//添加单号
                    // A keyword matches in three ways: an exact express number linked to the
                    // waybill through T_SAL_WAYBILL_E, an Id containing it, or a consignee name
                    // ending with it, because there is no trailing wildcard on Consignees.
                    whereStr += $@" and (a.Id in (SELECT a.FWAYBILLID FROM T_SAL_WAYBILL_E a left join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID=b.FID
                                where FEXPRESSNO = @Keywords) or (a.Id like '%' + @Keywords + '%' or a.Consignees like'%' + @Keywords)) ";
                }

                // Appends a form-specific default status condition to whereStr by reference, so it
                // must run after all other conditions and before the SQL text is built.
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref whereStr);

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Join e groups container entries per bill, turns their InsideNO values into
                    // one comma list with FOR XML PATH, and uses STUFF to drop the leading comma.
                    // Its max ContainerId picks the container whose EstimatedArrivalDate is shown.
                    // Join f counts linked express rows and sums their pieces. Join i counts
                    // images. GroupId > 0 keeps only grouped waybills.
                    string sql = $@"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId,a.GroupId
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,a.PaymentStatus,TotalAmount
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,e.InsideNO,a.CustomsClearanceFee
                                                ,isnull(f.ExpressBill,0) as ExpressBill,a.PackedDate,a.DeliveryDate,d.EstimatedArrivalDate,CustNumer,ExpressQTY
                                               ,a.ShipmentId ,InsuranceCost,FumigationCost,a.IsComplete,a.FeeId,a.PaymentMethod
                                                ,a.PortName,a.DestinationPortName,a.ShipmentName,a.ShipmentPortName,ConfirmWeight,ConfirmVolume,IsUnpack,a.Area
                                                ,a.CUSTREMARKS,a.PostStationName,PickStatus,i.ImageCount
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join (select t3.BillId,max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from V_SAL_ContrainerEntry t1 
                                                left join V_SAL_Container  t2 on t1.ContainerId=t2.Id where t1.BillId=t3.BillId for xml path('')),1,1,'') as InsideNO
							                                 from  V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id=e.BillId
										                                 left join(select Id,EstimatedArrivalDate from  V_SAL_Container) d on d.id=e.ContainerId  
                                                left join (select count(FEXPRESSID) as ExpressBill,FWAYBILLID as BillId,sum(b.FPCS) as ExpressQTY from T_SAL_WayBill_E a 
                                                left join T_SAL_DeliveryExpress b  on a.FEXPRESSID=b.FId group by FWAYBILLID) f on f.BillId=a.Id
                                                left join  (select FWAYBILLID, count (*) as ImageCount from  T_SAL_WAYBILL_I group by FWAYBILLID) i on i.FWAYBILLID=a.Id
                                                where  {whereStr} and isnull(a.GroupId,0)>0  order by a.Id desc,e.InsideNO;";

                    list = conn.Query<V_WayBillModel>(sql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }
        #endregion

        #region 小包合并成大包运单
        /// <summary>
        /// 查询运单详情
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static V_WayBillDetailModel QueryWayBillDetail(string Id, UserSession userSession)
        {
            // The detail model is returned even when no rows exist, with empty collections in that
            // case.
            V_WayBillDetailModel v_WayBillDetailModel = new V_WayBillDetailModel();
            log4net.ILog logger = log4net.LogManager.GetLogger("QueryLogger");
            // Logs the caller's session and the requested Id as JSON before any query runs.
            logger.Info("QueryWayBillDetail: " + JsonConvert.SerializeObject(new { userSession = userSession, Id = Id }));
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Volume rows are the per-carton measurements stored for this waybill. After a
                    // merge, a big parcel's rows carry each source small waybill's Id in
                    // FWAYBILLNUMBER.
                    string sql = $@"select FID as Id,FLENGTH as Length,FWIDTH as Width,FHEIGHT as Height,FVOLUME as Volume
                                                                ,FWEIGHT as Weight,FQTY as QTY,FISFULLVOLUME as IsFullVolume,
                                                                FEXPRESSNUMBER as ExpressNumber,FWAYBILLNUMBER as WayBillNumber,FGoodsName as GoodsName
                                                        ,FGoodsEnName as GoodsEnName,FPCS as PCS,FRemarks as Remarks,FPICTURE as Picture  ,FUNITWEIGHT UnitWeight
                                                                from T_SAL_WAYBILL_V where FWAYBILLID=@Id;";

                    var volumeCollection = conn.Query<WayBillVolumeModel>(sql, new { Id = Id }).ToList();


                    // For express rows of type 大件货 the shelf number gets the prefix "大", giving
                    // "大A01" for shelf "A01". One specific LoginCompany value gets no prefix, and
                    // other express types never get one.
                    string shelfNo = "大";
                    if (userSession.LoginCompany == "甲公司")
                    {
                        shelfNo = "";
                    }
                    // Express rows are ordered by status descending, then shelf number, then
                    // express Id, so rows with the same status are grouped and sorted by shelf
                    // location.
                    sql = $@"select t1.FID as WayBillId,t3.FEXPRESSNO as ExpressNO,Convert(varchar,t1.FCREATEDATE,120) as CreateDate,t3.FGOODSNAME GoodsName,
                                            Convert(varchar,t3.FStorageDate,120) as StorageDate,t3.FRemarks as Remarks,t3.FIMAGECOUNT ImageId,
                                            case t3.FEXPRESSTYPE when '大件货' then '{shelfNo}' else '' end +t3.FSHELFNO as ShelfNO ,t3.FStatus as Status,t3.FID as ExpressId 
                                            ,t4.FNUMBER as ShippingMarksNumber ,t3.FBatchNumber as BatchNumber,t3.FExpressCompany as ExpressCompany,FPCS as PCS
                                                        from T_SAL_WAYBILL t1 
                                                        inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                                                        inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                                                        left join T_BD_SHIPPINGMARKS t4 on t3.FSHIPPINGMARKSID=t4.Fid 
                                                        where t1.FID=@Id order by t3.FStatus desc, t3.FSHELFNO ,t3.FId;";

                    var expressCollection = conn.Query<WayBillExpressModel>(sql, new { Id = Id }).ToList();


                    // Container loading rows are first summed per container and waybill, with
                    // nulls counted as 0, then joined to the container view for its numbers and
                    // dates. The result is one row per container this waybill is loaded in.
                    sql = $@"select FWAYBILLID as WayBillId,ExternalNO,TitleNO,InsideNO,EstimatedArrivalDate,ExpectedDeliveryDate,LoadingDate,
                                            a.QTY,a.Volume,a.Weight from 
                                            (select FWAYBILLID,FCONTAINERID,sum(isnull(FQTY,0)) as QTY,sum(isnull(FVOLUME,0)) as Volume,sum(isnull(FWEIGHT,0)) as Weight
                                            from  T_SAL_CONTAINER_W group by FCONTAINERID,FWAYBILLID) a left join V_SAL_Container b on a.FCONTAINERID=b.Id
                                            where FWAYBILLID=@Id;";
                    var containerCollection = conn.Query<WayBillContainerModel>(sql, new { Id = Id }).ToList();

                    v_WayBillDetailModel.VolumeCollection = new List<WayBillVolumeModel>();
                    v_WayBillDetailModel.ExpressCollection = new List<WayBillExpressModel>();
                    v_WayBillDetailModel.VolumeCollection = volumeCollection;
                    v_WayBillDetailModel.ExpressCollection = expressCollection;
                    v_WayBillDetailModel.ContainerCollection = containerCollection;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return v_WayBillDetailModel;
        }

        /// <summary>
        /// 查询小包转大包合并-小包运单信息
        /// </summary>
        /// <param name="IdCollection"></param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryTransferToSeaBigParcelDetail(List<string> IdCollection)
        {
            var list = new List<V_WayBillModel>();
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Returns summary rows for the given small-waybill Ids, in no guaranteed
                    // order, so a caller can review them before calling TransferToSeaBigParcel.
                    string sql = $@"select Id,Number,CustomerNumber,CustomerName,QTY,Weight,PackedDate,FeeId
                                                                ,Volume,GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,GoodsNatureName,Status,Remarks
                                                                ,GoodsNatureId,IsCombine,Postcode,Address,Tel,Marks,Consignees,PackedDate
                                                                from V_SAL_WayBill
                                                                where Id in @Ids;";

                    list = conn.Query<V_WayBillModel>(sql, new { Ids = IdCollection }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }

        /// <summary>
        /// 小包合并为大包
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool TransferToSeaBigParcel(WayBillModel wayBillModel, UserSession userSession)
        {
            // Stays false unless the big-waybill insert yields a positive Id.
            bool isSuccess = false;
            IDbTransaction trans = null;
            try
            {
                // Checked before anything touches the database, so an empty model fails without
                // opening a connection.
                var formate = CommonFunctionHelper.GetSearchFormate(wayBillModel);
                if (formate == null)
                {
                    throw new Exception("插入内容不能为空！");
                }

                // The Ids in ExpressCollection are the small waybills to merge, and they are
                // compared against T_SAL_WAYBILL.FID below.
                if (wayBillModel.ExpressCollection == null || wayBillModel.ExpressCollection.Count == 0)
                {
                    throw new Exception("没有小包数据，不允许合并！");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Every write below, up to the Commit, shares this transaction. An exception
                    // before Commit leaves it uncommitted, and disposing the connection discards
                    // it.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();
                    wayBillModel.IsCombine = "1";
                    wayBillModel.OrderType = "传统运单";

                    // Duplicate small-waybill Ids are removed, and a null Id becomes 0, which
                    // never matches a row and so fails the check below.
                    var expressIdCollection = wayBillModel.ExpressCollection.Select(i => i.Id.GetValueOrDefault()).Distinct().ToList();
                    string sql = $@"select a.FID as Id,a.FNumber as Number,b.FNUMBER as ShippingMethodNumber,a.FSTOCKID STOCKID,a.FGOODSNAME as GoodsName 
                                        ,c.FPaymentStatus PaymentStatus
                                        from T_SAL_WAYBILL a 
                                        left join T_BD_SUPPORTINFO b on  a.FShippingMethodId=b.FId 
                                        left join T_SAL_WAYBILL_FEE c on a.FID=c.FWAYBILLID
                                        where a.FID in @Ids and a.FSTATUS=@Status";
                    // Only small waybills in the WaitCabinet status are loaded. The fee join
                    // supplies their payment status.
                    var wayBillList = conn.Query<V_WayBillModel>(sql, new { Ids = expressIdCollection, Status = WayBillStatus.WaitCabinet }, transaction: trans).ToList();
                    var existWaybillIdList = wayBillList.Select(i => i.Id.GetValueOrDefault()).ToList();

                    // Any requested Id missing from the loaded list is either absent or in another
                    // status, and the merge stops with its Id. Because the list is non-empty, this
                    // guarantees wayBillList has rows, so wayBillList[0] below can be read.
                    var exceptIdCollection = expressIdCollection.Except(existWaybillIdList).ToList();
                    if (exceptIdCollection != null && exceptIdCollection.Count > 0)
                    {
                        throw new Exception($"小包运单{string.Join(",", exceptIdCollection)}不属于待转大包！");
                    }

                    sql = $@"select FID as Id from T_BD_SUPPORTINFO where FNUMBER =@Number";
                    List<dynamic> shippingMethodIdList = null;
                    // The first small waybill decides the big-parcel type: shipping method "LYXB"
                    // maps to LandBigParcel and any other method to SeaBigParcel. Its support-info
                    // FID becomes the new waybill's shipping method.
                    if (wayBillList[0].ShippingMethodNumber == "LYXB")
                    {
                        shippingMethodIdList = CommonDALHelper.QueryData(sql, new { Number = WaybillType.LandBigParcel }).ToList();
                    }
                    else
                    {
                        shippingMethodIdList = CommonDALHelper.QueryData(sql, new { Number = WaybillType.SeaBigParcel }).ToList();
                    }

                    // The goods name joins the distinct small-waybill goods names with commas and
                    // is cut to 200 characters, or 500 for one LoginCompany value. Example: a
                    // 230-character list keeps its first 200 characters.
                    var goodsNameList = wayBillList.Select(s => s.GoodsName).Distinct().ToList();
                    string goodsName = "";
                    if (goodsNameList.Count>0)
                    {
                         goodsName = string.Join(",", goodsNameList.ToArray());
                        int len = 200;
                        switch (userSession.LoginCompany)
                        {
                            case "乙公司":
                                len = 500;
                                break;
                            default:
                                break;
                        }
                        if (goodsName.Length >= len)
                        {
                            goodsName = goodsName.Substring(0, len);
                        }
                    }

                    // The big-parcel method code must exist in T_BD_SUPPORTINFO, and only the
                    // first matching row is used.
                    if (shippingMethodIdList == null || shippingMethodIdList.Count == 0)
                        throw new Exception("系统没有预设大包编码，请联系系统管理员！");

                    wayBillModel.ShippingMethodId = shippingMethodIdList[0].Id;
                    // The big parcel takes its stock from the first small waybill.
                    wayBillModel.STOCKID = wayBillList[0].STOCKID;

                    // The new big waybill starts in the WaitSip status.
                    wayBillModel.Status = WayBillStatus.WaitSip;
                    wayBillModel.GoodsName = goodsName;

                    // CheckedWaybill may change the model, so the insert fields and values are
                    // rebuilt from the model it returns.
                    wayBillModel = CheckedWaybill(wayBillModel, userSession);
                    formate = CommonFunctionHelper.GetSearchFormate(wayBillModel);

                    long id = getWaybillId();
                    // The pre-allocated Id is put in front of the column and value lists. Example:
                    // "(FA,FB)" becomes "(FID,FA,FB)", and "(@A,@B)" becomes "(123,@A,@B)" when
                    // the Id is 123.
                    formate.InsertField = formate.InsertField.Replace("(", "(FID,");
                    formate.InsertValue = formate.InsertValue.Replace("(", "(" + id.ToString() + ",");
                    string sqlInsert = $@"insert T_SAL_WAYBILL {formate.InsertField}
                                                                values {formate.InsertValue};SELECT SCOPE_IDENTITY();";

                    int waybillID = conn.Execute(sqlInsert, wayBillModel, trans);
                    // The Id used from here on is the one from getWaybillId, not the value Execute
                    // returned.
                    waybillID = Convert.ToInt32(id);

                    isSuccess = waybillID > 0;
                    if (isSuccess)
                    {
                        wayBillModel.Id = waybillID;
                        #region 更新设置运单状态为未确认
                        // The fee row is created with the updatedFreight payment status, inside
                        // the same transaction.
                        wayBillModel.PaymentStatus = PaymentStatus.updatedFreight;
                        //插入运单-费用数据
                        AddWaybillFee(wayBillModel, trans, conn);
                        #endregion

                        #region 拷贝体积数据到大包
                        // Copies every volume row of the small waybills to the big waybill.
                        // FWAYBILLNUMBER stores the source small-waybill Id, which keeps where
                        // each carton came from.
                        sql = $@"insert T_SAL_WAYBILL_V(FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FWAYBILLNUMBER,FEXPRESSNUMBER)
                                                       select @WayBillId, FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FWAYBILLID,FEXPRESSNUMBER from T_SAL_WAYBILL_V where FWAYBILLID in @Ids;";
                        conn.Execute(sql, new { WayBillId = waybillID, Ids = expressIdCollection }, transaction: trans);
                        #endregion

                        #region 拷贝申报品名数据到大包
                        // Declaration lines are copied unchanged, so the big parcel's declared
                        // items are the union of the small waybills' lines.
                        sql = $@"insert T_SAL_WAYBILL_D(FWAYBILLID,FDECLARENAME,FQTY,FPRICE,FAMOUNT)
                                                        select @WayBillId,FDECLARENAME,FQTY,FPRICE,FAMOUNT from T_SAL_WAYBILL_D where FWAYBILLID in @Ids;";
                        conn.Execute(sql, new { WayBillId = waybillID, Ids = expressIdCollection }, transaction: trans);
                        #endregion

                        #region 关联小包对应运单
                        // Express links are duplicated onto the big waybill, and FXBWAYBILLID
                        // records the small waybill each express belonged to. The original links
                        // stay in place.
                        sql = $@"insert T_SAL_WAYBILL_E(FWAYBILLID,FEXPRESSID,FXBWAYBILLID)
                                                       select @WayBillId,FEXPRESSID,FWAYBILLID from T_SAL_WAYBILL_E where FWAYBILLID in @Ids;";
                        conn.Execute(sql, new { WayBillId = waybillID, Ids = expressIdCollection }, transaction: trans);
                        #endregion

                        #region 更新大包运单号
                        // The helper builds the number-update SQL for the new Id using the same
                        // connection and transaction, so it can see the uncommitted row.
                        sql = UpdateWaybillNumberSql(waybillID,userSession, conn, trans);
                        conn.Execute(sql, null, trans);
                        #endregion

                        #region 更新大包运单汇总数据
                        // For three LoginCompany values, a full-volume row counts as one piece
                        // whatever its FQTY. Example: a full row with FQTY 5 plus a normal row
                        // with FQTY 3 gives 4 pieces instead of 8. Weight and volume are plain
                        // sums, and no rows give 0.
                        if (userSession.LoginCompany == "丙公司" || userSession.LoginCompany == "丁公司" || userSession.LoginCompany=="戊公司")
                        {
                            sql = $@"update t1 set FQTY=ISNULL((select SUM(case when e.FISFULLVOLUME=1 then 1 else e.FQTY end ) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select SUM(e.FWEIGHT) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id";
                        }
                        else
                        {
                            sql = $@"update t1 set FQTY=ISNULL((select SUM(e.FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select SUM(e.FWEIGHT) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id";
                        }
                        
                        conn.Execute(sql, new { Id = waybillID }, trans);
                        #endregion

                        if (wayBillModel.ExpressCollection != null && wayBillModel.ExpressCollection.Count > 0)
                        {
                            sql = $@"update T_SAL_WAYBILL set FSTATUS=@Status,FCOMBINENO=@CombineNO where FID in @Ids;";
                            // Small waybills move to the Combine status and store the big
                            // waybill's Id as CombineNO. This is what later keeps them out of the
                            // WaitCabinet check.
                            conn.Execute(sql, new { Status = WayBillStatus.Combine, Ids = expressIdCollection, CombineNO = waybillID }, trans);
                        }

                        //新增运单操作日志
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = wayBillModel.CreaterId,
                            BillId = waybillID,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Combine,
                            Contents = $"小包单号{string.Join(",", expressIdCollection.ToArray())}合并为大包运单{waybillID}",
                            JsonData = ""
                        }, conn, trans);

                        // The merge is durable from here on. The log line and the marks and
                        // statistics calls run after the commit, so if they fail the exception
                        // reaches the caller but the merged data stays.
                        trans.Commit();

                        logger.Info("TransferToSeaBigParcel小包合并大包新增运单参数" + JsonConvert.SerializeObject(wayBillModel));

                        // 添加运单标记：大包标记
                        wayBillModel.Marks = appendWaybillNO2Mark(wayBillModel.Marks, waybillID, true);
                        // 添加录入记录
                        InsertWayBillStatistics(waybillID);
                        // 更新大包重量、体积、件数
                        UpdateWayBillStatistics(waybillID);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows any validation or database error to the caller.
                throw ex;
            }
            return isSuccess;
        }
        
        #endregion
 }
}
