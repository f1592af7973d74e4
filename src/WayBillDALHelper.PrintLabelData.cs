/*
 * Builds the data for shipping labels by reading waybill, box and sub-order rows from SQL Server
 * through Dapper. Each method opens its own connection from ConfigHelper, reads one label row or a
 * list of them, adds child lists in some methods, and then writes an operation-log entry through
 * CommonDALHelper.WriteOperateLog with the result serialized to JSON. Two methods also change
 * status: printing a single waybill or a batch by id moves any waybill still in Arrived to
 * InProcess, before the log is written. The methods share no state beyond the connection string
 * and the log helper, and each one passes any exception on to its caller.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        #region 普通空运/小包打印标签 根据单据ID

        /// <summary>
        /// 普通空运/小包打印标签 根据单据ID
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="WayBillId"></param>
        /// <returns></returns>
        public static HySmallLABELModel GetPrintDataCOMONE(UserSession userSession, string WayBillId)
        {
            // Stays null when no waybill row matches, and that null is what the caller gets back.
            HySmallLABELModel model = null;
            try
            {
                // The two STUFF(... FOR XML PATH('')) subqueries turn the child rows into comma
                // lists, and STUFF drops the leading comma. For example, references A1 and A2 give
                // ',A1,A2', which becomes 'A1,A2', and a weight of 1.5 is cast to NUMERIC(10,2)
                // and shows as '1.50'. ISNULL returns '' when there are no child rows. Every join
                // is a LEFT JOIN, so a missing lookup leaves nulls in the row instead of dropping
                // the waybill. A payment method of 1 gives the COD text and anything else,
                // including null, gives the prepaid text.
                string SQLSTR = string.Format(@"select 
                isnull( stuff((
                select  ',' +vv.FREFERENCENUMBER  from T_SAL_WAYBILL_V  vv where  vv.FWAYBILLID=t1.FId for xml path('')),1,1,''),'') 'ChildSfNos',
                isnull( stuff((
                select ',' + CONCAT(CONVERT(NUMERIC(10, 2),tb0.FWeight),'') from T_SAL_WAYBILL_V tb0  where tb0.FWAYBILLID = t1.FID for xml path('')),1,1,''),'') WeightArr,
                t1.FTRACKNO as TrackNo,t1.FNUMBER as WayBillNumber, 
                t1.FConsignees as ShipToContact,t2.FNAME AS PortName,t1.FACTUALDECLAREDVALUE as ActualDeclaredValue,
                t1.FAddress as ShipToAddress,t1.FWEIGHT as Weight,t8.FSHORTNAME CompanyName,
                '' as ShipToCity,'' as ShipToState,t3.FNAME as CustomerName,t3.FNUMBER as CustomerNumber,t1.FCustomerId CustomerId,
                t1.FPostcode as ShipToPostCode,t1.FTEL as ShipToTel,t1.FSTATUS AS Status,
                t6.FACCOUNT as AccountSupplier,t6.FCHANNELNAME as NameSupplier,t5.FNAME NameChannel,t5.FNUMBER as NumberChannel,
                t1.FTOTALDECLAREDVALUE as DeclareValue ,t1.FQTY as Qty,t1.FRemarks as Remarks,
                t6.FNUMBER as NumberSupplier,e.CompanyLogo,t7.FPayCharge as PayCharge,
                t1.FMARKS as ShippingMarks,t1.FGOODSNAME as GoodsName  ,case isnull(FPAYMENTMETHOD,0) when 1 then 'COD到付' else '预付' end as PayMentMethod,
                isnull(t7.FACTUALPAYMENT,0) ActualPayment,t1.FORDERID OrderId,t10.FCODE Supplier,
                t9.FExpressQTY as ExpressQTY,t11.FNUMBER as StockNumber,t3.FNAME AS CustomerName, t1.FEXPRESSITEMNUMBER as ExpressItemNumber,t1.FState as State,t1.FArea as Area,t1.Fcity as City
                from T_SAL_WAYBILL t1
                left join T_SAL_WAYBILL_FEE t7 on t1.FId=t7.FWAYBILLID
                left join T_BD_CUSTOMER t3 on t1.FCUSTOMERID=t3.FID
                 left join T_BD_SUPPORTINFO t2 on t1.FPORTID=t2.FID
                left join T_BD_SUPPORTINFO t4 on t1.FSHIPPINGMETHODID=t4.FID
                left join T_BD_SHIPPINGCHANNELENTRY t5 on t1.FSHIPPINGCHANNELID=t5.FID
                left join T_BD_CHANNEL_SUPPLIER t6 on t1.FCHANNELSUPPLIERID=t6.FID
                left join V_BD_PeersInfo e on e.CustomerId=t1.FCustomerId
                left join T_BD_COMPANY t8 on t1.FCompanyId=t8.FId
                left join T_SAL_WAYBILL_STATISTICS t9 on t1.FId=t9.FWAYBILLID 
                left join dbo.T_BD_SUPPORTINFO AS t10 ON t6.FSUPPLIERID = t10.FID
                left join dbo.T_BD_SUPPORTINFO AS t11 ON t1.FSTOCKID = t11.FID
                    where t1.FID=@WayBillId;");
                // A new SqlConnection starts closed, so the State check always leads to Open here.
                // The using block disposes the connection on both normal exit and exceptions.
                using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (cn.State == ConnectionState.Closed)
                        cn.Open();
                    //小包打印
                    model = cn.Query<HySmallLABELModel>(SQLSTR, new { WayBillId }).FirstOrDefault();
                    // An unknown id returns at once, so no status update, no child queries and no
                    // log entry take place.
                    if (model == null) return null;
                    // Labels need a tracking number, so when it is null or empty the waybill
                    // number is printed in its place.
                    if (String.IsNullOrEmpty(model.TrackNo))
                    {
                        model.TrackNo = model.WayBillNumber;
                    }
                    // This is called with the raw id string and not through the open connection,
                    // and it runs before the status check.
                    model.SendToAddress = WayBillDALHelper.GetSendToAddress(WayBillId);
                    // Printing moves an Arrived waybill to InProcess and records the printing user
                    // and the server time. The model was read before this update, so the object
                    // returned and logged still shows Arrived.
                    if (model != null && model.Status == WayBillStatus.Arrived)
                    {
                        cn.Execute("update T_SAL_WAYBILL set FSTATUS=@Status,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FID=@Id;",
                                    new
                                    {
                                        Status = WayBillStatus.InProcess,
                                        ModifierId = userSession.UserId,
                                        Id = WayBillId
                                    });
                    }

                    //申报信息
                    var SQLSTR1 = @"select  FDECLARENAME GoodsName,FDECLAREENNAME GoodsEName,FQTY QTY,FAMOUNT Amount from T_SAL_WAYBILL_D where FWAYBILLID=@WayBillId;";
                    // Declaration lines come from T_SAL_WAYBILL_D. If there are none the list is
                    // empty, not null.
                    model.DeclarationInformation = cn.Query<DeclarationInformation>(SQLSTR1, new { WayBillId }).ToList();
                    SQLSTR1 = @" select   FGoodsName GoodsName, FGoodsEnName GoodsENName from T_SAL_WAYBILL_V  b  where b.FWayBillId=@WayBillId;";
                    // This second list holds the Chinese and English goods names of each child row
                    // of the waybill.
                    model.WayBill_V_S = cn.Query<WAYBILL_V>(SQLSTR1, new { WayBillId }).ToList();
                    //箱子信息
                    SQLSTR1 = @"	select top 4   a.FShelfNO  ShelfNO, a.FExpressNo ExpressNo, c.FHEIGHT Height,c.FLENGTH Length,c.FWIDTH Width ,c.FWeight Weight  from T_SAL_DELIVERYEXPRESS  a
			                  	left join T_SAL_WAYBILL_E b on b.FEXPRESSID=a.FID
				                left join T_SAL_DELIVERYEXPRESS_V c on a.FID=c.FEXPRESSID    where b.FWayBillId=@WayBillId;";
                    // TOP 4 caps the box list at four rows. The LEFT JOIN to the dimension table
                    // leaves Height, Length, Width and Weight null for a box that has no dimension
                    // row.
                    model.ExpressModels = cn.Query<ExpressModel>(SQLSTR1, new { WayBillId }).ToList();

                    // SQLSTR is reused for the sub-order query. The query also reads Status, and
                    // its parameter is named Id instead of WayBillId.
                    SQLSTR = string.Format(@"select a.FID Id ,a.FREFERENCENUMBER ReferenceNumber,FTrackingNumber TrackingNumber,FPACKAGENUMBER PackageNumber,FSORTCODE SortCode,FLABELURL LabelUrl,
                     a.FPACKAGEID PackageId,a.FWAYBILLID WaybillId,a.FStatus Status
                      from T_BD_KERRY a  where FWAYBILLID=@Id;");
                    List<WayBillSubOrderModel> wayBillSubOrders = cn.Query<WayBillSubOrderModel>(SQLSTR, new { Id = WayBillId }).ToList();
                    // The property is assigned only when at least one sub-order exists, so with
                    // none it keeps whatever value the model already had.
                    if (wayBillSubOrders != null && wayBillSubOrders.Count > 0)
                    {
                        model.wayBillSubOrders = wayBillSubOrders;
                    }

                    //写入操作日志
                    OperationLogModel operationLog = new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = Convert.ToInt32(WayBillId),
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "打印标签",
                        Contents = string.Format("运单{0}打印标签", WayBillId),
                        JsonData = JsonConvert.SerializeObject(model)
                    };
                    // The log is written last and on the same connection, so it is written only
                    // after all the earlier reads and the status update have succeeded.
                    CommonDALHelper.WriteOperateLog(operationLog, cn);
                }
            }
            catch (Exception ex)
            {
                // The exception goes up to the caller after the using block has disposed the
                // connection.
                throw ex;
            }
            // This is the populated model, or null if the waybill was not found.
            return model;
        }
        #endregion

        #region 普通空运/小包打印标签 根据单据IDs
        /// <summary>
        /// 普通空运/小包打印标签 根据单据IDs
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="WayBillId"></param>
        /// <returns></returns>
        public static List<HySmallLABELModel> GetPrintDataCOMONE_FY(UserSession userSession, string WayBillId)
        {
            // This null comes back only if an exception is thrown, and that never happens without
            // the exception being rethrown, so a successful call always returns a list.
            List<HySmallLABELModel> model = null;
            try
            {
                // This lighter query has no child concatenations, sub-orders, boxes or status
                // update. It reads ShipToCity from FCITY and matches many ids at once through
                // Dapper's expansion of the IN @Ids list.
                string SQLSTR = string.Format(@"select t1.FTRACKNO as TrackNo,t1.FNUMBER as WayBillNumber, 
                t1.FConsignees as ShipToContact,t2.FNAME AS PortName,t1.FACTUALDECLAREDVALUE as ActualDeclaredValue,
                t1.FAddress as ShipToAddress,t1.FWEIGHT as Weight,t8.FSHORTNAME CompanyName,
                t1.FCITY as ShipToCity,'' as ShipToState,t3.FNAME as CustomerName,t3.FNUMBER as CustomerNumber,t1.FCustomerId CustomerId,
                t1.FPostcode as ShipToPostCode,t1.FTEL as ShipToTel,t1.FSTATUS AS Status,
                t6.FACCOUNT as AccountSupplier,t6.FCHANNELNAME as NameSupplier,t5.FNAME NameChannel,t5.FNUMBER as NumberChannel,
                t1.FTOTALDECLAREDVALUE as DeclareValue ,t1.FQTY as Qty,t1.FRemarks as Remarks,
                t6.FNUMBER as NumberSupplier,e.CompanyLogo,t7.FPayCharge as PayCharge,
                t1.FMARKS as ShippingMarks,t1.FGOODSNAME as GoodsName  ,case isnull(FPAYMENTMETHOD,0) when 1 then 'COD到付' else '预付' end as PayMentMethod,
                isnull(t7.FACTUALPAYMENT,0) ActualPayment,
                t9.FExpressQTY as ExpressQTY
                from T_SAL_WAYBILL t1
                left join T_SAL_WAYBILL_FEE t7 on t1.FId=t7.FWAYBILLID
                left join T_BD_CUSTOMER t3 on t1.FCUSTOMERID=t3.FID
                 left join T_BD_SUPPORTINFO t2 on t1.FPORTID=t2.FID
                left join T_BD_SUPPORTINFO t4 on t1.FSHIPPINGMETHODID=t4.FID
                left join T_BD_SHIPPINGCHANNELENTRY t5 on t1.FSHIPPINGCHANNELID=t5.FID
                left join T_BD_CHANNEL_SUPPLIER t6 on t1.FCHANNELSUPPLIERID=t6.FID
                left join V_BD_PeersInfo e on e.CustomerId=t1.FCustomerId
                left join T_BD_COMPANY t8 on t1.FCompanyId=t8.FId
                left join T_SAL_WAYBILL_STATISTICS t9 on t1.FId=t9.FWAYBILLID 
                
                    where t1.FID in @Ids;");
                // This is the same pattern as the single-id method: a new, closed connection that
                // is opened and then disposed.
                using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (cn.State == ConnectionState.Closed)
                        cn.Open();
                    // The comma-separated id string becomes numeric ids. Empty pieces are skipped,
                    // and spaces and both kinds of quote are trimmed, so "12, '34',\"56\"" gives
                    // [12, 34, 56]. A null or empty input gives an empty list. A piece that is not
                    // numeric makes Convert.ToInt64 throw.
                    List<long> ids = (WayBillId ?? string.Empty)
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => Convert.ToInt64(x.Trim(' ', '\'', '"')))
                        .ToList();
                    // Rows come back in the order SQL Server returns them, not in the order of the
                    // input ids. Ids that match no waybill are simply missing from the result.
                    var data= cn.Query<HySmallLABELModel>(SQLSTR, new { Ids = ids }).ToList();
                    model = data;
                    //写入操作日志
                    OperationLogModel operationLog = new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = 0,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "打印标签",
                        Contents = string.Format("运单{0}打印标签", WayBillId),
                        JsonData = JsonConvert.SerializeObject(model)
                    };
                    // The log entry is written even when the query returned no rows, and then
                    // JsonData holds an empty array.
                    CommonDALHelper.WriteOperateLog(operationLog, cn);

                }
            }
            catch (Exception ex)
            {
                // The exception goes up to the caller after the connection has been disposed.
                throw ex;
            }
            return model;
        }
        #endregion

        #region 可瑞打印标签小包打印 根据单据ID
        /// <summary>
        /// 打印标签可瑞小包打印 根据单据ID
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="WayBillId"></param>
        /// <returns></returns>
        public static KECHySmallLABELModel GetPrintDataKEC(UserSession userSession, string WayBillId)
        {
            // This stays null when the waybill id matches no row, and then the method returns
            // early.
            KECHySmallLABELModel model = null;
            try
            {
                // The query has the same joins as the general single-waybill query but leaves out
                // the child lists, the stock, the sub-order status and the statistics. Printing
                // this label type changes no status.
                string SQLSTR = string.Format(@"select t1.FTRACKNO as TrackNo,t1.FNUMBER as WayBillNumber, 
                t1.FConsignees as ShipToContact,t2.FNAME AS PortName,t1.FACTUALDECLAREDVALUE as ActualDeclaredValue,
                t1.FAddress as ShipToAddress,t1.FWEIGHT as Weight,t8.FSHORTNAME CompanyName,
                '' as ShipToCity,'' as ShipToState,t3.FNAME as CustomerName,t3.FNUMBER as CustomerNumber,t1.FCustomerId CustomerId,
                t1.FPostcode as ShipToPostCode,t1.FTEL as ShipToTel,t1.FSTATUS AS Status,
                t6.FACCOUNT as AccountSupplier,t6.FCHANNELNAME as NameSupplier,t5.FNAME NameChannel,t5.FNUMBER as NumberChannel,
                t1.FTOTALDECLAREDVALUE as DeclareValue ,t1.FQTY as Qty,t1.FRemarks as Remarks,
                t6.FNUMBER as NumberSupplier,e.CompanyLogo,t7.FPayCharge as PayCharge,
                t1.FMARKS as ShippingMarks,t1.FGOODSNAME as GoodsName  ,case isnull(FPAYMENTMETHOD,0) when 1 then 'COD到付' else '预付' end as PayMentMethod,
                isnull(t7.FACTUALPAYMENT,0) ActualPayment
                from T_SAL_WAYBILL t1
                left join T_SAL_WAYBILL_FEE t7 on t1.FId=t7.FWAYBILLID
                left join T_BD_CUSTOMER t3 on t1.FCUSTOMERID=t3.FID
                 left join T_BD_SUPPORTINFO t2 on t1.FPORTID=t2.FID
                left join T_BD_SUPPORTINFO t4 on t1.FSHIPPINGMETHODID=t4.FID
                left join T_BD_SHIPPINGCHANNELENTRY t5 on t1.FSHIPPINGCHANNELID=t5.FID
                left join T_BD_CHANNEL_SUPPLIER t6 on t1.FCHANNELSUPPLIERID=t6.FID
                left join V_BD_PeersInfo e on e.CustomerId=t1.FCustomerId
                left join T_BD_COMPANY t8 on t1.FCompanyId=t8.FId
                    where t1.FID=@WayBillId;");
                // Each call opens its own connection, which is disposed when the using block ends.
                using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (cn.State == ConnectionState.Closed)
                        cn.Open();
                    //可瑞小包打印
                    model = cn.Query<KECHySmallLABELModel>(SQLSTR, new { WayBillId }).FirstOrDefault();
                    // An unknown id returns null before the sub-order query and the log entry.
                    if (model == null) return null;
                    // When there is no tracking number the waybill number is used in its place, as
                    // in the general label.
                    if (String.IsNullOrEmpty(model.TrackNo))
                    {
                        model.TrackNo = model.WayBillNumber;
                    }
                    //可瑞子单
                    SQLSTR = string.Format(@"select a.FID Id ,a.FREFERENCENUMBER ReferenceNumber,FTrackingNumber TrackingNumber,FPACKAGENUMBER PackageNumber,FSORTCODE SortCode,FLABELURL LabelUrl,
                                            a.FPACKAGEID PackageId,a.FWAYBILLID WaybillId
                                        from T_BD_KERRY a  where FWAYBILLID=@Id;");
                    // The sub-order query reuses SQLSTR. It reads the same table as the general
                    // label but without the Status column, and the rows go into
                    // SubOrderCollection.
                    List<WayBillSubOrderModel> subOrders = cn.Query<WayBillSubOrderModel>(SQLSTR, new { Id =WayBillId }).ToList();
                    // The collection is assigned only when the query returned rows, so an empty
                    // result leaves the model's own value in place.
                    if (subOrders != null && subOrders.Count > 0)
                    {
                        model.SubOrderCollection = subOrders;
                    }
                

                    //写入操作日志
                    OperationLogModel operationLog = new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = Convert.ToInt32(WayBillId),
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "KEC打印标签",
                        Contents = string.Format("运单{0}打印标签", WayBillId),
                        JsonData = JsonConvert.SerializeObject(model)
                    };
                    // The log entry is marked with its own operation type so these prints can be
                    // told apart from general label prints. As before, BillId needs an id that
                    // fits in Int32.
                    CommonDALHelper.WriteOperateLog(operationLog, cn);
                }
            }
            catch (Exception ex)
            {
                // The exception goes up to the caller after the connection has been disposed.
                throw ex;
            }
            return model;
        }
        #endregion


        #region  批量打印普通空运/小包空运/小包  可一次最多返回10条
        /// <summary>
        /// 批量打印普通空运/小包空运/小包
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="batchWaybillModel"></param>
        /// <returns></returns>
        public static List<HySmallLABELModel> BatchGetPrintDataCOMONE(UserSession userSession, BatchWaybillModel batchWaybillModel)
        {
            // This is assigned only inside the try block, and the catch block always rethrows, so
            // the return at the end is reached only once the list has been set.
            List<HySmallLABELModel> hySmallLABELModels;
            string SQLSTR;
            try
            {

                // FID is selected as WayBillId so that the rows still in Arrived can be picked out
                // for the status update below. Dapper expands the WaybillIds collection into the
                // IN list. This query also reads Volume and the goods nature name, and it leaves
                // out the company, payment and statistics columns.
                SQLSTR = string.Format(@"select t1.FID as WayBillId,t1.FTRACKNO as TrackNo,t1.FNUMBER as WayBillNumber, 
                t1.FConsignees as ShipToContact,t2.FNAME AS PortName,t1.FACTUALDECLAREDVALUE as ActualDeclaredValue,
                t1.FAddress as ShipToAddress,t1.FWEIGHT as Weight,t1.FVolume as Volume,
                '' as ShipToCity,'' as ShipToState,t3.FNAME as CustomerName,t3.FNUMBER as CustomerNumber,
                t1.FPostcode as ShipToPostCode,t1.FTEL as ShipToTel,t1.FSTATUS AS Status,
                t6.FACCOUNT as AccountSupplier,t6.FCHANNELNAME as NameSupplier,t7.FNAME NameChannel,t7.FNUMBER as NumberChannel,
                t1.FTOTALDECLAREDVALUE as DeclareValue ,t1.FQTY as Qty,t1.FRemarks as Remarks,
                t6.FNUMBER as NumberSupplier,e.CompanyLogo,t8.FPayCharge as PayCharge,
                t1.FMARKS as ShippingMarks,t1.FGOODSNAME as GoodsName,t5.FName as GoodsNatureName
                from T_SAL_WAYBILL t1
                left join T_SAL_WAYBILL_FEE t8 on t1.FId=t8.FWAYBILLID
                left join T_BD_CUSTOMER t3 on t1.FCUSTOMERID=t3.FID
                 left join T_BD_SUPPORTINFO t2 on t1.FPORTID=t2.FID
                left join T_BD_SUPPORTINFO t4 on t1.FSHIPPINGMETHODID=t4.FID
                left join T_BD_SUPPORTINFO t5 on t1.FGOODSNATUREID=t5.FID
                left join T_BD_CHANNEL_SUPPLIER t6 on t1.FCHANNELSUPPLIERID=t6.FID
                left join T_BD_SHIPPINGCHANNELENTRY t7 on t1.FSHIPPINGCHANNELID=t7.FID
                left join V_BD_PeersInfo e on e.CustomerId=t1.FCustomerId
                    where t1.FID in @WayBillId;");

                // One connection serves the read, the status update and the log.
                using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (cn.State == ConnectionState.Closed)
                        cn.Open();
                    //小包打印
                    hySmallLABELModels = cn.Query<HySmallLABELModel>(SQLSTR, new { WayBillId = batchWaybillModel.WaybillIds }).ToList();


                    // Only waybills still in Arrived status are collected here, so a reprint of a
                    // waybill that has already moved on leaves its status unchanged.
                    List<long> wayBillIds = (from s in hySmallLABELModels where s.Status == WayBillStatus.Arrived select s.WayBillId.GetValueOrDefault()).ToList();

                    // The update runs even when no row was in Arrived. Dapper then expands the
                    // empty id list into an IN clause that matches nothing, so no rows change.
                    cn.Execute("update T_SAL_WAYBILL set FSTATUS=@Status,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FID in @Ids;",
                            new
                            {
                                Status = WayBillStatus.InProcess,
                                ModifierId = userSession.UserId,
                                Ids = wayBillIds
                            });

                    //写入操作日志
                    OperationLogModel operationLog = new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = userSession.UserId,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "空运/小包批量打印标签",
                        Contents = string.Format("运单{0}打印标签", batchWaybillModel.WaybillIds == null ? string.Empty : string.Join(",", batchWaybillModel.WaybillIds)),
                        JsonData = JsonConvert.SerializeObject(hySmallLABELModels)
                    };
                    // JsonData holds the label rows as read, so any waybill just moved to
                    // InProcess still shows Arrived in the log.
                    CommonDALHelper.WriteOperateLog(operationLog, cn);
                }
            }
            catch (Exception ex)
            {
                // The exception goes up to the caller after the connection has been disposed.
                throw ex;
            }
            // The list holds one entry per matching waybill and can be empty.
            return hySmallLABELModels;
        }
        #endregion 

        #region 大包打印标签 根据包裹ID
       
        /// <summary>
        ///大包打印标签 根据包裹ID
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static HY_LABELModel DownloadHYPackageLabel(UserSession userSession, WayBillModel wayBillModel)
        {
            // Stays null when neither the id nor the number matches a row in the view.
            HY_LABELModel hY_LABEL = null;
            try
            {

                // The query is put together from three pieces: this select list, a FROM clause and
                // a WHERE clause. The column names are read from the V_SAL_WayBillPackageLabelData
                // view without table prefixes, and StockEnName is aliased to StockNumber.
                string SQLSTR = @"select Id,WayBillNumber,ShippingMarks,ShippingMethodName,ShippingMethodNumber,Status,Remarks
                                                                ,ShipToContact,ShipToAddress,ShipToTel,IsDefault,StockEnName StockNumber,ExpressItemNumber
                                                                ,Volume,GoodsName,Qty,Mark,CountryCode,ShortNumber,DELIVERYEXPRESSNO,StorageDate, CustomerNumber,CustomerName
                                                                ,--(select a.FSHORTNAME from T_BD_COMPANY a left join T_SAL_WAYBILL b on a.FID=b.FCOMPANYID where b.FID= Id )
                                                                CompanyName ";

                // This FROM piece can get an alias and a join added by the switch below, so it
                // ends with a space before anything is appended.
                string SQLSTR1 = $@" from V_SAL_WayBillPackageLabelData ";

                // A row matches on either the id or the waybill number, so callers can fill in
                // just one of them. If several rows match, FirstOrDefault keeps the first one
                // returned.
                string SQLSTR2 = $@" where Id=@WayBillId or WayBillNumber = @WayBillNumber;";

                // One specific LoginCompany value makes the label carry a fixed shipping stock.
                // For that value the view gets alias a and is left-joined to T_BD_SUPPORTINFO b,
                // which adds b.FNUMBER as StockNumber and a.StockName. Any other company uses the
                // plain view.
                switch (userSession.LoginCompany)
                {
                    //标签需要固定发货仓库
                    case "六象":
                        // Both appended fragments start with the text they need to follow the
                        // existing pieces, a leading comma here and alias a in the FROM piece. The
                        // order of concatenation therefore matters.
                        SQLSTR += " ,b.FNUMBER as StockNumber,a.StockName";

                        SQLSTR1 += "a  left join T_BD_SUPPORTINFO b on a.FSTOCKID = b.FID";
                        break;
                    default:
                        break;
                }
                // In the default case this gives "select ... CompanyName  from
                // V_SAL_WayBillPackageLabelData  where Id=@WayBillId or WayBillNumber =
                // @WayBillNumber;".
                string SQLSTR_TOTAL = SQLSTR + SQLSTR1 + SQLSTR2;

                using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (cn.State == ConnectionState.Closed)
                        cn.Open();
                    // Both parameters are always sent. If the model's Id or Number is unset, that
                    // condition is passed to SQL as null or a default value.
                    hY_LABEL = cn.Query<HY_LABELModel>(SQLSTR_TOTAL, new { WayBillId = wayBillModel.Id, WayBillNumber = wayBillModel.Number }).FirstOrDefault();
                    // The log is written only when a label was found, so a lookup with no match
                    // leaves no log entry.
                    if (hY_LABEL != null)
                    {
                        OperationLogModel operationLog = new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = Convert.ToInt32(wayBillModel.Id),
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "打印标签",
                            Contents = string.Format("运单{0}打印标签", wayBillModel.Id),
                            JsonData = JsonConvert.SerializeObject(hY_LABEL)
                        };
                        //写入操作日志
                        CommonDALHelper.WriteOperateLog(operationLog, cn);
                    }

                }
            }
            catch (Exception ex)
            {
                // The exception goes up to the caller after the connection has been disposed.
                throw ex;
            }
            // This is the label model, or null if nothing matched.
            return hY_LABEL;
        }
        #endregion

        #region 大包打印标签 根据包裹ID
        /// <summary>
        ///ASTB发货大包打印标签 根据包裹ID
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="WayBillId"></param>
        /// <returns></returns>
        public static HY_LABELModel DownloadHYPackageLabel_wd(UserSession userSession, string WayBillId)
        {
            // Stays null when the box id matches no row, but the log entry below is still written.
            HY_LABELModel hY_LABEL = null;
            try
            {

                // The id is matched against a delivery box (T_SAL_DELIVERYEXPRESS.FID), not a
                // waybill. The box's express number becomes WayBillNumber, and the linked
                // waybill's number becomes DELIVERYEXPRESSNO. ShortNumber is a fixed literal.
                // Remarks is set to the current server time, formatted with CONVERT styles 101 and
                // 108 as mm/dd/yyyy hh:mi:ss. If a box is linked to several waybills, several rows
                // come back.
                string SQLSTR = @"	select a.FEXPRESSNO WayBillNumber , a.FREMARKS Mark,'MY' ShortNumber ,a.FQty Qty ,CONVERT(VARCHAR, GETDATE(), 101) + ' ' + CONVERT(VARCHAR, GETDATE(), 108) Remarks
                                            ,c.FNUMBER DELIVERYEXPRESSNO from T_SAL_DELIVERYEXPRESS  a
                                            left join T_SAL_WAYBILL_E b on b.FEXPRESSID=a.FID
                                             left join T_SAL_WAYBILL c on c.FID=b.FWAYBILLID
								where a.FID  = @WayBillId";


                // This connection is used for both the query and the log entry.
                using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (cn.State == ConnectionState.Closed)
                        cn.Open();
                    // FirstOrDefault keeps only the first row when the box is linked to several
                    // waybills, and gives null when there is no match.
                    hY_LABEL = cn.Query<HY_LABELModel>(SQLSTR, new { WayBillId }).FirstOrDefault();

                    //写入操作日志
                    OperationLogModel operationLog = new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = Convert.ToInt32(WayBillId),
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "打印标签",
                        Contents = string.Format("运单{0}打印标签", WayBillId),
                        JsonData = JsonConvert.SerializeObject(hY_LABEL)
                    };
                    // The log is written whether or not a row was found. With no match, JsonData
                    // is the JSON text null, and Convert.ToInt32 still needs the id to fit in
                    // Int32.
                    CommonDALHelper.WriteOperateLog(operationLog, cn);
                }
            }
            catch (Exception ex)
            {
                // The exception goes up to the caller after the connection has been disposed.
                throw ex;
            }
            // Null is returned when the box id matched nothing.
            return hY_LABEL;
        }
        #endregion
    }
}
