/*
 * Three static methods move a delivery route (a T_SAL_DELIVERLINE row) and the delivery orders
 * linked to it through T_SAL_DELIVER_LINE through the driver states. Assigning moves RouteArranged
 * to DriverArranged, confirming pickup moves DriverArranged to Delivery, and cancelling moves
 * DriverArranged back to RouteArranged and clears the driver fields. Each method opens its own
 * connection and transaction, reads the route's status and number, and throws unless the status
 * matches. It then updates the route and its linked orders, reads those orders back and commits.
 * After the commit it writes track records and pushes order numbers through helpers keyed by a
 * CommonCache support-info entry, then writes an operation log row; each method either returns
 * true or throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class DeliveryOrderDALHelper
    {
        #region 路线安排司机
        /// <summary>
        /// Checks the input ids and requires the route to be in RouteArranged. It then writes
        /// driver, vehicle and cost fields with status DriverArranged and copies that status onto
        /// every linked order. After the commit it adds track records for those orders and pushes
        /// their numbers.
        /// </summary>
        public static bool LineArrangeDriver(UserSession userSession, V_DeliveryLineModel v_DeliveryLineModel)
        {
            bool isSuccess = false;

            IDbTransaction transaction = null;

            try
            {
                // Id, DriverId and VehicleId are nullable; null or anything below 1 is rejected
                // here, before a connection is opened, so bad input costs no database work.
                if (null == v_DeliveryLineModel || null == v_DeliveryLineModel.Id || v_DeliveryLineModel.Id < 1)
                {
                    throw new Exception(string.Format($"传入的参数不对，路线Id不允许为空！"));
                }
                if (null == v_DeliveryLineModel.DriverId || v_DeliveryLineModel.DriverId < 1)
                {
                    throw new Exception(string.Format($"传入的参数不对，司机必须选择！"));
                }
                if (null == v_DeliveryLineModel.VehicleId || v_DeliveryLineModel.VehicleId < 1)
                {
                    throw new Exception(string.Format($"传入的参数不对，车辆必须选择！"));
                }

                #region 信息验证



                StringBuilder strSql = new StringBuilder();

                strSql = new StringBuilder();
                // Only status and number are selected; the number is reused later in the operation
                // log's Contents text.
                strSql.Append($@"select t1.FStatus as Status,t1.FNUMBER Number from T_SAL_DELIVERLINE t1 where t1.FID = @Id  ");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();

                    // The transaction starts before the status read, so the check and both updates
                    // run as one unit and nothing is committed if any step before Commit throws.
                    transaction = conn.BeginTransaction();

                    //检查路线是否是正常状态
                    DeliveryLineModel deliveryLineModel = conn.QueryFirstOrDefault<DeliveryLineModel>(strSql.ToString(), new { Id = v_DeliveryLineModel.Id }, transaction);

                    // A missing route and a route in the wrong state are reported as separate
                    // errors; both leave the transaction uncommitted.
                    if (null == deliveryLineModel)
                    {
                        throw new Exception(string.Format($@"路线{v_DeliveryLineModel.Id}{@"未找到"}。"));
                    }
                    if (null != deliveryLineModel && deliveryLineModel.Status != DeliveryStatus.RouteArranged)
                    {
                        throw new Exception(string.Format($@"路线{deliveryLineModel.Id}不是{DeliveryStatus.RouteArranged},不可安排司机。"));
                    }
                    #endregion
                    // A fresh model carries only the values to write. GetSearchFormate turns it
                    // into the SET list and key condition used below, and Dapper binds this same
                    // object as the parameter source, so names in those fragments must match this
                    // model's properties.
                    DeliveryLineModel deliveryLineModelU = new DeliveryLineModel();

                    deliveryLineModelU.Id = v_DeliveryLineModel.Id;
                    deliveryLineModelU.DriverId = v_DeliveryLineModel.DriverId;

                    deliveryLineModelU.VehicleId = v_DeliveryLineModel.VehicleId;
                    deliveryLineModelU.UnitPrice = v_DeliveryLineModel.UnitPrice;

                    // The pickup time is the server's local time at assignment in default string
                    // format, not a value from the caller.
                    deliveryLineModelU.PickUpTime = DateTime.Now.ToString();
                    deliveryLineModelU.OtherExpenses = v_DeliveryLineModel.OtherExpenses;

                    deliveryLineModelU.TotalExpenses = v_DeliveryLineModel.TotalExpenses;
                    deliveryLineModelU.AdvanceCharge = v_DeliveryLineModel.AdvanceCharge;


                    // This status is written to the route and, at the next update, to each linked
                    // order, keeping the route and its orders in the same state.
                    deliveryLineModelU.Status = DeliveryStatus.DriverArranged;

                    SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<DeliveryLineModel>(deliveryLineModelU);

                    //然后更改实时数据

                    strSql = new StringBuilder();
                    strSql.Append($@"Update T_SAL_DELIVERLINE set {searchFormateModel.UpdateField}
                                                                where  {searchFormateModel.PKField};");

                    /*将司机、车辆、价格、取货时间（当前时间）、其他费用、总费用、预付款写入路线*/

                    conn.Execute(strSql.ToString(), deliveryLineModelU, transaction);

                    // Orders are chosen by matching T_SAL_Deliver.FId against FWAYBILLID in the
                    // link table for this line; the status goes in as the enum's text and the
                    // modifier comes from the session.
                    strSql = new StringBuilder();
                    //更改运输单的状态为司机已安排
                    strSql.Append($@"update T_SAL_Deliver set FSTATUS=@Status,FModifyDate=getdate(),FMODIFIERID=@UserId where FId in (select FWAYBILLID from T_SAL_DELIVER_LINE where FLINEID=@LineId)");

                    // No row count is checked, so a route with no linked orders still succeeds.
                    conn.Execute(strSql.ToString(), new { Status = deliveryLineModelU.Status.ToString(), UserId = userSession.UserId, LineId = v_DeliveryLineModel.Id }, transaction);

                    strSql = new StringBuilder();
                    // The read runs inside the transaction, so it sees the rows just updated. The
                    // left join to T_SAL_WAYBILL by number fills WaybillId, which stays null for
                    // an order with no waybill of the same number.
                    strSql.Append($@"select sw.FID WaybillId,sd.FID Id,sd.FNUMBER Number,sd.FORDERTYPE OrderType from T_SAL_DELIVER sd left join   T_SAL_WAYBILL sw on sd.FNUMBER=sw.FNUMBER
                        left join T_SAL_DELIVER_LINE sdl on sdl.FWAYBILLID=sd.FID where sdl.FLINEID=@LineId");

                    var lstDeliverys = conn.Query<DeliveryOrderModel>(strSql.ToString(), new { LineId = v_DeliveryLineModel.Id }, transaction).ToList();

                    // Commit comes before the tracking and logging steps, so an exception from
                    // them is rethrown after the state change is already saved.
                    transaction.Commit();

                    //运单跟踪
                    #region 异常跟踪
                    var sib = CommonCache.GetSupportInfoBySupportInfoNumber("YAPSJ");
                    // Tracking runs only when the cache returns the "YAPSJ" entry with a positive
                    // Id; otherwise all track writes and pushes are skipped silently.
                    if (null != sib && null != sib.Id && sib.Id > 0)
                    {
                        if (null != lstDeliverys && lstDeliverys.Count > 0)
                        {
                            // Every order contributes an id here, with GetValueOrDefault giving 0
                            // when there is no waybill; for WaybillIds 12, null and 15 the joined
                            // string is "12,0,15".
                            var planIds = lstDeliverys.Select(s => s.WaybillId.GetValueOrDefault()).ToList();
                            if (null != planIds && planIds.Count > 0)
                            {
                                SupportTrackModel trackModel = new SupportTrackModel();
                                trackModel.TrackId = sib.Id;
                                trackModel.ids = string.Join(",", planIds.ToArray());
                                trackModel.CreateDate = DateTime.Now.ToString();
                                TrackDALHelper.BatchAddWayBillTrack(trackModel, userSession);
                            }

                            // Orders without a waybill (null or not positive) get a track on the
                            // order itself, keyed by their own order Id and the same support-info
                            // Id.
                            var delIds = lstDeliverys.Where(w => w.WaybillId == null || w.WaybillId <= 0).Select(s => s.Id.GetValueOrDefault()).ToList();
                            if (null != delIds && delIds.Count > 0)
                            {
                                if (null != delIds && delIds.Count > 0)
                                {
                                    BatchAddDeliverTrack(delIds, Convert.ToInt64(sib.Id), userSession);
                                }
                            }
                            
                            // Numbers of orders whose OrderType is exactly "YH" pass through
                            // ReplaceFirstOccurrence with "YH" and an empty replacement. They are
                            // kept once each in first-seen order and joined with commas for the
                            // push below.
                            List<string> appNumber = new List<string>();
                            foreach (var d in lstDeliverys)
                            {
                                if (!string.IsNullOrWhiteSpace(d.OrderType) && d.OrderType == "YH" && !string.IsNullOrWhiteSpace(d.Number))
                                {
                                    var number = BaseDataDALHelper.ReplaceFirstOccurrence(d.Number, "YH", "");
                                    if (!appNumber.Contains(number))
                                    {
                                        appNumber.Add(number);
                                    }
                                }
                            }
                            if (null != appNumber && appNumber.Count > 0)
                            {
                                // The push carries the caller's Token and the "YAPSJ" operation
                                // type; it is skipped when no order qualifies.
                                var batchData = new BatchDeliveryOrder { Number = string.Join(",", appNumber), OperationType = "YAPSJ" ,OperationTime = DateTime.Now.ToString(), Token=v_DeliveryLineModel.Token };
                                PushNumberAddWaybillTrack(batchData, userSession);
                            }
                        }
                    }
                    #endregion

                    //添加到记录表
                    List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
                    // A single log row for the route, with BillId taken from the route Id and
                    // Contents built from the route number read at the start.
                    operationLogModels.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = Convert.ToInt64(v_DeliveryLineModel.Id),
                        TableName = DBTableName.Line,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "路线安排司机",
                        Contents = string.Format($"路线{deliveryLineModel.Number}安排司机"),
                        JsonData = "",
                        Remarks = ""
                    });
                    // Route input and stored route are serialized into the success message before
                    // the log row is written.
                    logger.Info($@"路线安排司机成功,参数：{StringUtils.JsonToString(v_DeliveryLineModel)}路线信息{StringUtils.JsonToString(deliveryLineModel)}");

                    // The log write is given this same connection and transaction object, so it
                    // runs while the connection is still open, inside the using block.
                    CommonDALHelper.WriteOperateLog_D(operationLogModels, conn, transaction);
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                // The message is logged at Info level and the exception rethrown, so the caller
                // always sees the failure rather than a false result.
                logger.Info($@"路线安排司机失败,参数：{StringUtils.JsonToString(v_DeliveryLineModel)}错误：{ex.Message}");
                throw ex;
            }

            return isSuccess;
        }

        #endregion

        #region 司机确认取货
        /// <summary>
        /// Requires the route to be in DriverArranged, then sets the route and all its linked
        /// orders to Delivery in one batch. After the commit it adds "PSZ" tracks and pushes the
        /// qualifying order numbers.
        /// </summary>
        public static bool DriverConfirmPickUp(UserSession userSession, V_DeliveryLineModel v_DeliveryLineModel)
        {
            bool isSuccess = false;

            IDbTransaction transaction = null;

            try
            {
                // Only the route Id is required here; driver and vehicle were already fixed when
                // the route was assigned.
                if (null == v_DeliveryLineModel || null == v_DeliveryLineModel.Id || v_DeliveryLineModel.Id < 1)
                {
                    throw new Exception(string.Format($"传入的参数不对，路线Id不允许为空！"));
                }
                #region 信息验证

                StringBuilder strSql = new StringBuilder();

                strSql = new StringBuilder();
                // Same status and number read as in LineArrangeDriver, run under this method's own
                // transaction.
                strSql.Append($@"select t1.FStatus as Status,t1.FNUMBER Number from T_SAL_DELIVERLINE t1 where t1.FID = @Id  ");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();

                    transaction = conn.BeginTransaction();

                    //检查路线是否是正常状态
                    DeliveryLineModel deliveryLineModel = conn.QueryFirstOrDefault<DeliveryLineModel>(strSql.ToString(), new { Id = v_DeliveryLineModel.Id }, transaction);

                    if (null == deliveryLineModel)
                    {
                        throw new Exception(string.Format($@"路线{v_DeliveryLineModel.Id}{@"未找到"}。"));
                    }
                    // Confirming pickup on a route that is still RouteArranged or already Delivery
                    // is rejected here.
                    if (null != deliveryLineModel && deliveryLineModel.Status != DeliveryStatus.DriverArranged)
                    {
                        throw new Exception(string.Format($@"路线{deliveryLineModel.Id}不是{DeliveryStatus.DriverArranged},不可取货。"));
                    }
                    #endregion



                    //更改状态    //更改运输单的状态为已司机取货

                    strSql = new StringBuilder();
                    // Both statements share one parameter set and run in one batch, so the route
                    // and its orders get the same status, modify date and modifier.
                    strSql.Append($@"Update T_SAL_DELIVERLINE  set FSTATUS=@Status,FModifyDate=getdate(),FMODIFIERID=@UserId where FID=@LineId; 
                        update T_SAL_Deliver set FSTATUS=@Status,FModifyDate=getdate(),FMODIFIERID=@UserId where FId in (select FWAYBILLID from T_SAL_DELIVER_LINE where FLINEID=@LineId)");

                    // Delivery is the target status for both rows; it is passed as the enum's
                    // text.
                    conn.Execute(strSql.ToString(), new { Status = DeliveryStatus.Delivery.ToString(), UserId = userSession.UserId, LineId = v_DeliveryLineModel.Id }, transaction);
                    strSql = new StringBuilder();
                    strSql.Append($@"select sw.FID WaybillId,sd.FID Id,sd.FNUMBER Number,sd.FORDERTYPE OrderType from T_SAL_DELIVER sd left join  T_SAL_WAYBILL sw on sd.FNUMBER=sw.FNUMBER
                        left join T_SAL_DELIVER_LINE sdl on sdl.FWAYBILLID=sd.FID where sdl.FLINEID=@LineId");

                    // The linked orders are read back before Commit, under the same transaction,
                    // exactly as in LineArrangeDriver.
                    var lstDeliverys = conn.Query<DeliveryOrderModel>(strSql.ToString(), new { LineId = v_DeliveryLineModel.Id }, transaction).ToList();

                    // As with assignment, everything after this commit can still throw while the
                    // status change stays saved.
                    transaction.Commit();
                    //运单跟踪
                    #region 异常跟踪
                    var sib = CommonCache.GetSupportInfoBySupportInfoNumber("PSZ");
                    // Tracks here use the "PSZ" support-info entry; if it is missing or has no
                    // positive Id, all tracking and pushes are skipped.
                    if (null != sib && null != sib.Id && sib.Id > 0)
                    {
                        if (null != lstDeliverys && lstDeliverys.Count > 0)
                        {
                            // Ids without a waybill become 0 here too, the same as in
                            // LineArrangeDriver.
                            var ids = lstDeliverys.Select(s => s.WaybillId.GetValueOrDefault()).ToList();
                            if (null != ids && ids.Count > 0)
                            {
                                SupportTrackModel trackModel = new SupportTrackModel();
                                trackModel.TrackId = sib.Id;
                                trackModel.ids = string.Join(",", ids.ToArray());
                                trackModel.CreateDate = DateTime.Now.ToString();
                                TrackDALHelper.BatchAddWayBillTrack(trackModel, userSession);
                            }
                            // The "YH" number list is built before the order-level tracks are
                            // written; the three track steps do not depend on one another.
                            List<string> appNumber = new List<string>();
                            foreach (var d in lstDeliverys)
                            {
                                if (!string.IsNullOrWhiteSpace(d.OrderType) && d.OrderType == "YH" && !string.IsNullOrWhiteSpace(d.Number))
                                {
                                    var number = BaseDataDALHelper.ReplaceFirstOccurrence(d.Number, "YH", "");
                                    if (!appNumber.Contains(number))
                                    {
                                        appNumber.Add(number);
                                    }
                                }
                            }
                            // Orders lacking a waybill are tracked on the order record instead,
                            // under the "PSZ" entry's Id.
                            var delIds = lstDeliverys.Where(w => w.WaybillId == null || w.WaybillId <= 0).Select(s => s.Id.GetValueOrDefault()).ToList();
                            if (null != delIds && delIds.Count > 0)
                            {
                                BatchAddDeliverTrack(delIds, Convert.ToInt64(sib.Id), userSession);
                            }
                            
                            if (null != appNumber && appNumber.Count > 0)
                            {
                                // The push uses operation type "PSZ" and the caller's Token.
                                var batchData = new BatchDeliveryOrder { Number = string.Join(",", appNumber), OperationType = "PSZ", OperationTime = DateTime.Now.ToString(), Token=v_DeliveryLineModel.Token };
                                PushNumberAddWaybillTrack(batchData, userSession);
                            }
                        }
                    }
                    #endregion

                    //添加到记录表
                    List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
                    // Log row mirrors the assignment log, with its own operation type and Contents
                    // text.
                    operationLogModels.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = Convert.ToInt64(v_DeliveryLineModel.Id),
                        TableName = DBTableName.Line,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "司机确认取货",
                        Contents = string.Format($"路线{deliveryLineModel.Number}司机确认取货"),
                        JsonData = "",
                        Remarks = ""
                    });
                    logger.Info($@"路线司机确认取货成功,参数：{StringUtils.JsonToString(v_DeliveryLineModel)}路线信息{StringUtils.JsonToString(deliveryLineModel)}");
                    // Written on the same connection inside the using block, after the success
                    // message.
                    CommonDALHelper.WriteOperateLog_D(operationLogModels, conn, transaction);
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown; the caller never receives false.
                logger.Info($@"路线安排司机失败,参数：{StringUtils.JsonToString(v_DeliveryLineModel)}错误：{ex.Message}");
                throw ex;
            }

            return isSuccess;
        }

        #endregion

        #region 路线取消安排司机
        /// <summary>
        /// Undoes LineArrangeDriver. It clears the route's driver and cost fields, returns the
        /// route and its orders to RouteArranged, and deletes the "YAPSJ" waybill tracks for this
        /// line. After the connection closes it pushes the qualifying numbers for removal.
        /// </summary>
        public static bool LineCancelArrangeDriver(UserSession userSession, V_DeliveryLineModel v_DeliveryLineModel)
        {
            bool isSuccess = false;

            IDbTransaction transaction = null;

            try
            {
                // Only the route Id is checked; the fields being cleared need no input.
                if (null == v_DeliveryLineModel || null == v_DeliveryLineModel.Id || v_DeliveryLineModel.Id < 1)
                {
                    throw new Exception(string.Format($"传入的参数不对，路线Id不允许为空！"));
                }


                #region 信息验证



                StringBuilder strSql = new StringBuilder();

                strSql = new StringBuilder();
                strSql.Append($@"select t1.FStatus as Status,t1.FNUMBER Number from T_SAL_DELIVERLINE t1 where t1.FID = @Id  ");
                // The track id is read before the connection opens. The null-conditional makes it
                // null when no entry exists, and a null or non-positive value skips the track
                // delete.
                var tid = CommonCache.GetSupportInfoBySupportInfoNumber("YAPSJ")?.Id;
                // Declared outside the using block so the number push after the connection is
                // closed can still read the orders.
                List<DeliveryOrderModel> lstDeliverys = new List<DeliveryOrderModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();

                    transaction = conn.BeginTransaction();

                    //检查路线是否是正常状态
                    V_DeliveryLineModel vdeliveryLineModel = conn.QueryFirstOrDefault<V_DeliveryLineModel>(strSql.ToString(), new { Id = v_DeliveryLineModel.Id }, transaction);

                    if (null == vdeliveryLineModel)
                    {
                        throw new Exception(string.Format($@"路线{v_DeliveryLineModel.Id}{@"未找到"}。"));
                    }
                    // Only a route in DriverArranged can be cancelled, so one already in Delivery
                    // keeps its driver.
                    if (null != vdeliveryLineModel && vdeliveryLineModel.Status != DeliveryStatus.DriverArranged)
                    {
                        throw new Exception(string.Format($@"路线{vdeliveryLineModel.Id}不是{DeliveryStatus.DriverArranged},不可取消安排司机。"));
                    }
                    #endregion
                    // Same shape as the assignment update, but the ids and amounts are zero and
                    // PickUpTime is empty, with status RouteArranged.
                    DeliveryLineModel deliveryLineModelU = new DeliveryLineModel();

                    deliveryLineModelU.Id = v_DeliveryLineModel.Id;
                    deliveryLineModelU.DriverId = 0;

                    deliveryLineModelU.VehicleId = 0;
                    deliveryLineModelU.UnitPrice = 0;

                    deliveryLineModelU.PickUpTime = "";
                    deliveryLineModelU.OtherExpenses = 0;

                    deliveryLineModelU.TotalExpenses = 0;
                    deliveryLineModelU.AdvanceCharge = 0;


                    deliveryLineModelU.Status = DeliveryStatus.RouteArranged;

                    // The SET list and key condition again come from GetSearchFormate, built from
                    // this cleared model.
                    SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<DeliveryLineModel>(deliveryLineModelU);

                    //然后更改实时数据

                    strSql = new StringBuilder();
                    strSql.Append($@"Update T_SAL_DELIVERLINE set {searchFormateModel.UpdateField}
                                                                where  {searchFormateModel.PKField};");

                    /*清空路线的司机、车辆、价格、取货时间、其他费用、总费用、预付款*/

                    conn.Execute(strSql.ToString(), deliveryLineModelU, transaction);

                    strSql = new StringBuilder();
                    //更改运输单的状态为路线已安排
                    strSql.Append($@"update T_SAL_Deliver set FSTATUS=@Status,FModifyDate=getdate(),FMODIFIERID=@UserId where FId in (select FWAYBILLID from T_SAL_DELIVER_LINE where FLINEID=@LineId)");

                    // Orders go back to RouteArranged through the same link-table subquery the
                    // assignment used.
                    conn.Execute(strSql.ToString(), new { Status = deliveryLineModelU.Status.ToString(), UserId = userSession.UserId, LineId = v_DeliveryLineModel.Id }, transaction);

                    //清一下异常跟踪记录表

                    if (null != tid && tid > 0)
                    {
                        // Deletes T_SAL_WAYBILL_T rows whose track id is the "YAPSJ" entry and
                        // whose waybill shares a number with an order on this line. It runs inside
                        // the transaction, so it rolls back together with the status changes.
                        strSql = new StringBuilder();
                        strSql.Append($@" delete T_SAL_WAYBILL_T where FWAYBILLID in ( 
                           select sw.FId from  T_SAL_WAYBILL sw  left join T_SAL_DELIVER sd on sd.FNUMBER=sw.FNUMBER
                        left join T_SAL_DELIVER_LINE sdl on sdl.FWAYBILLID=sd.FID where sdl.FLINEID=@LineId) and FTRACKID=@TrackId");

                        var aa = conn.Execute(strSql.ToString(), new { LineId = v_DeliveryLineModel.Id, TrackId = tid }, transaction);
                    }

                    strSql = new StringBuilder();
                    // Here the waybill id is selected as Id; only Number and OrderType are used
                    // afterwards.
                    strSql.Append($@"select sw.FID Id,sd.FNUMBER Number,sd.FORDERTYPE OrderType from T_SAL_DELIVER sd left join   T_SAL_WAYBILL sw on sd.FNUMBER=sw.FNUMBER
                        left join T_SAL_DELIVER_LINE sdl on sdl.FWAYBILLID=sd.FID where sdl.FLINEID=@LineId");

                    // Assigning to the outer list is what lets the push after the using block see
                    // these orders.
                    lstDeliverys = conn.Query<DeliveryOrderModel>(strSql.ToString(), new { LineId = v_DeliveryLineModel.Id }, transaction).ToList();

                    // Status changes and track deletion are saved together here; the log and push
                    // below run afterwards.
                    transaction.Commit();
                    //添加到记录表
                    List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
                    // One log row, with Contents built from the route number read in the status
                    // check.
                    operationLogModels.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = Convert.ToInt64(v_DeliveryLineModel.Id),
                        TableName = DBTableName.Line,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "路线取消安排司机",
                        Contents = string.Format($"路线{vdeliveryLineModel.Number}取消安排司机"),
                        JsonData = "",
                        Remarks = ""
                    });
                    // Route input and the row read at the start are serialized into the success
                    // message.
                    logger.Info($@"路线取消安排司机成功,参数：{StringUtils.JsonToString(v_DeliveryLineModel)}路线信息{StringUtils.JsonToString(vdeliveryLineModel)}");

                    // The log row is written before the connection is disposed at the end of the
                    // using block.
                    CommonDALHelper.WriteOperateLog_D(operationLogModels, conn, transaction);
                    isSuccess = true;
                }



                // Runs after the connection is disposed. It collects the "YH" numbers the same way
                // as the other methods and calls PushNumberDelWaybillTrack with the "YAPSJ"
                // operation type used by the assignment push.
                if (null != lstDeliverys && lstDeliverys.Count > 0)
                {
                    List<string> appNumber = new List<string>();
                    foreach (var d in lstDeliverys)
                    {
                        if (!string.IsNullOrWhiteSpace(d.OrderType) && d.OrderType == "YH" && !string.IsNullOrWhiteSpace(d.Number))
                        {
                            var number = BaseDataDALHelper.ReplaceFirstOccurrence(d.Number, "YH", "");
                            if (!appNumber.Contains(number))
                            {
                                appNumber.Add(number);
                            }
                        }
                    }
                    if (null != appNumber && appNumber.Count > 0)
                    {
                        var batchData = new BatchDeliveryOrder { Number = string.Join(",", appNumber), OperationType = "YAPSJ", OperationTime = DateTime.Now.ToString(), Token=v_DeliveryLineModel.Token };
                        PushNumberDelWaybillTrack(batchData, userSession);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged at Info level and rethrown, so a failure in the push also reaches the
                // caller after the commit.
                logger.Info($@"路线取消安排司机失败,参数：{StringUtils.JsonToString(v_DeliveryLineModel)}错误：{ex.Message}");
                throw ex;
            }

            return isSuccess;
        }

        #endregion
    }
}
