/*
 * Removes one delivery order from one delivery line inside a single SQL transaction. It first
 * checks both ids, then loads the line and the order, and refuses orders whose status is blank,
 * Delivery or SignFor. It then deletes the line link, resets the order to Uninstalled, and
 * recomputes the line's address count, volume and total expenses from the links that remain. Next
 * it deletes the order's YAPLX and YAPSJ track rows and commits, and only after that writes the
 * operation log. For YH orders it then pushes track deletions through PushNumberDelWaybillTrack;
 * every failure is logged with the input and rethrown.
 */
using Dapper;
using Newtonsoft.Json.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Security.Policy;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 派送订单DAL操作辅助类
    /// </summary>
    public partial class DeliveryOrderDALHelper
    {
        /// <summary>
        /// 从路线中删除派送订单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_DeliveryLineModel"></param>
        /// <returns></returns>
        public static bool DeleteDeliveryLineOrder(UserSession userSession, V_DeliveryLineModel v_DeliveryLineModel)
        {
            // Becomes true only after commit and logging succeed; every failure path throws
            // instead of returning false.
            bool boolValue = false;
            IDbTransaction trans = null;

            try
            {
                // Both the line id (Id) and the order id (DeliveryId) must be set and at least 1,
                // so Id = 0 fails here before any database access.
                if (v_DeliveryLineModel == null || v_DeliveryLineModel.Id == null || v_DeliveryLineModel.Id < 1
                    || v_DeliveryLineModel.DeliveryId == null || v_DeliveryLineModel.DeliveryId < 1)
                {
                    throw new Exception("传入的参数不对，订单Id不允许为空！");
                }

                string sql = "";
                string number = "";
                // Looked up before the connection opens; the Ids of these two entries select which
                // track rows are deleted later, and that cleanup is skipped if either entry is
                // missing.
                SupportInfoModel itemYAPLX = CommonCache.GetSupportInfoBySupportInfoNumber("YAPLX");
                SupportInfoModel itemYAPSJ = CommonCache.GetSupportInfoBySupportInfoNumber("YAPSJ");
                DeliveryOrderModel deliveryOrderModel = new DeliveryOrderModel();
                logger.Info("删除路线运单,参数：" + StringUtils.JsonToString(v_DeliveryLineModel));
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();

                    // Every query below passes trans, so the reads see the pending changes and all
                    // writes commit together; if an exception leaves the using block before
                    // Commit, disposing the connection ends the transaction without keeping them.
                    trans = conn.BeginTransaction();
                    //查询路线订单是否存在
                    sql = string.Format(@"select t1.FID Id,t1.FStatus as Status,t1.FNUMBER Number,
                                          t1.FUNITPRICE UnitPrice,t1.FOTHEREXPENSES OtherExpenses
                                   from T_SAL_DELIVERLINE t1 
                                   where t1.FID = @Id");
                    // QueryFirstOrDefault yields null when no line has this FID, which becomes the
                    // "not found" error.
                    DeliveryLineModel deliveryLineModel = conn.QueryFirstOrDefault<DeliveryLineModel>(sql, new { Id = v_DeliveryLineModel.Id }, trans);
                    if (deliveryLineModel == null)
                    {
                        throw new Exception("路线未找到。");
                    }
                    logger.Info("删除路线运单,查询到的路线信息：" + StringUtils.JsonToString(deliveryLineModel));
                    //查询派送订单是否存在
                    sql = string.Format(@"select t1.FID Id,
                                          t1.FStatus as Status,
                                          t1.FNUMBER Number,
                                          t1.FORDERTYPE OrderType,
                                          t2.FID WaybillId
                                   from T_SAL_Deliver t1 
                                   left join T_SAL_WAYBILL t2 on t2.FNUMBER=t1.FNUMBER
                                   where t1.FID = @Id");
                    // The left join on FNUMBER leaves WaybillId empty when no waybill shares the
                    // order number, which later sends track cleanup to T_SAL_DELIVER_T instead.
                    deliveryOrderModel = conn.QueryFirstOrDefault<DeliveryOrderModel>(sql, new { Id = v_DeliveryLineModel.DeliveryId }, trans);
                    if (deliveryOrderModel == null)
                    {
                        throw new Exception("派送订单未找到。");
                    }
                    logger.Info("删除路线运单,查询到的运单信息：" + StringUtils.JsonToString(deliveryOrderModel));
                    var Status = deliveryOrderModel.Status;
                    // Orders already out for delivery or signed for cannot be removed; a blank
                    // status is reported as "未找到", so the message reads order number followed by
                    // either the status or that text.
                    if (string.IsNullOrWhiteSpace(Status) || (Status == DeliveryStatus.Delivery || Status == DeliveryStatus.SignFor))
                    {
                        string msgStatus = "未找到";
                        if (!string.IsNullOrWhiteSpace(Status))
                        {
                            msgStatus = Status;
                        }
                        throw new Exception(string.Format("派送订单{0}{1}。", deliveryOrderModel.Number, msgStatus));
                    }

                    sql = string.Format(@"
                delete T_SAL_DELIVER_LINE 
                where FWAYBILLID = @DeliveryId and FLINEID=@LineId;

                update T_SAL_Deliver 
                set FSTATUS=@Status,
                    FMODIFIERID=@ModifierId,
                    FMODIFYDATE=GETDATE()
                where FID=@DeliveryId;");
                    // Deletes only the link matching both this order and this line, then marks the
                    // order Uninstalled and records the session user as modifier.
                    conn.Execute(sql, new { LineId = v_DeliveryLineModel.Id, DeliveryId = v_DeliveryLineModel.DeliveryId, Status = DeliveryStatus.Uninstalled, ModifierId = userSession.UserId }, trans);

                    // Runs after the delete, so the totals cover only the orders still on the
                    // line; each order's volume is its own FVOLUME, falling back to the
                    // container-waybill FDELIVERVOLUME, and the outer isnull turns an empty line
                    // into 0.
                    sql = string.Format(@"
                select 
                    count(1) as AddressCount,
                    isnull(sum(isnull(sd.FVOLUME, scw.FDELIVERVOLUME)),0) as Volume
                from T_SAL_DELIVER_LINE dl
                inner join T_SAL_DELIVER sd on sd.FID = dl.FWAYBILLID
                left join T_SAL_WAYBILL sw on sw.FNUMBER = sd.FNUMBER
                left join T_SAL_CONTAINER sc on sc.FINSIDENO = sd.FCONTAINERNO
                left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID = sw.FID and scw.FCONTAINERID = sc.FID
                where dl.FLINEID = @LineId");
                    // An aggregate without GROUP BY returns one row even when the line has no
                    // orders left, giving AddressCount 0 and Volume 0.
                    var lineOrder = conn.QueryFirstOrDefault(sql, new { LineId = v_DeliveryLineModel.Id }, trans);//被派送订单数，和体积
                    decimal addressCount = 0;
                    decimal volume = 0;
                    //路线的单价+其他费用
                    decimal unitPrice = deliveryLineModel.UnitPrice == null ? 0 : System.Convert.ToDecimal(deliveryLineModel.UnitPrice);
                    decimal otherExpenses = deliveryLineModel.OtherExpenses == null ? 0 : System.Convert.ToDecimal(deliveryLineModel.OtherExpenses);
                    decimal priceVolume = 0;//路线的总费用
                    if (lineOrder!=null)
                    {
                        addressCount = lineOrder.AddressCount == null ? 0 : System.Convert.ToDecimal(lineOrder.AddressCount);
                        //体积保留三位小数
                        volume = lineOrder.Volume == null ? 0 : Math.Round(System.Convert.ToDecimal(lineOrder.Volume), 3);
                    }
                    // Other expenses are charged once per line, even with no orders left. Example:
                    // unit price 10, summed volume 1.2346 rounded to 1.235, other expenses 5 gives
                    // 10 × 1.235 + 5 = 17.35.
                    priceVolume = Math.Round(unitPrice * volume + otherExpenses, 2);
                    sql = string.Format(@"
update T_SAL_DELIVERLINE
set FADDRESSCOUNT=@AddressCount,
    FVOLUME=@Volume,
    FTOTALEXPENSES=@TotalExpenses,
    FMODIFIERID=@ModifierId,
    FMODIFYDATE=GETDATE()
where FID=@Id");
                    // Writes the recomputed figures back to the line header that was loaded at the
                    // start, keeping it consistent with the remaining links.
                    conn.Execute(sql, new { AddressCount = addressCount, Volume = volume, TotalExpenses = priceVolume, ModifierId = userSession.UserId, Id = deliveryLineModel.Id }, trans);


                    // An Id counts only when the support entry exists and its Id is above zero;
                    // both Ids must count for any track rows to be deleted.
                    long supportInfoId7 = itemYAPLX != null && itemYAPLX.Id > 0 ? Convert.ToInt64(itemYAPLX.Id) : 0;
                    long supportInfoId8 = itemYAPSJ != null && itemYAPSJ.Id > 0 ? Convert.ToInt64(itemYAPSJ.Id) : 0;
                    if (supportInfoId7 > 0 && supportInfoId8 > 0)
                    {
                        //删除运单动态表和订单动态表
                        long[] trackIds = new long[] { supportInfoId7, supportInfoId8 };
                        // Waybill track rows take precedence; the order's own track table is used
                        // only when no waybill with the same number was found.
                        if (deliveryOrderModel.WaybillId > 0)
                        {
                            sql = @"delete T_SAL_WAYBILL_T where FTRACKID in @TrackIds and FWAYBILLID=@WaybillId";
                            conn.Execute(sql, new { TrackIds = trackIds, WaybillId = deliveryOrderModel.WaybillId }, trans);
                        }
                        else if (deliveryOrderModel.Id > 0)
                        {
                            sql = @"delete T_SAL_DELIVER_T where FTRACKID in @TrackIds and FDELIVERID=@DeliverId";
                            conn.Execute(sql, new { TrackIds = trackIds, DeliverId = deliveryOrderModel.Id }, trans);
                        }

                    }

                    // Commits before logging, so everything after this point cannot undo the
                    // removal.
                    trans.Commit();
                    //添加日志
                    List<OperationLogModel> logs = new List<OperationLogModel>();
                    logs.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = Convert.ToInt64(v_DeliveryLineModel.DeliveryId),
                        TableName = DBTableName.Deliver,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "路线删除运单信息",//添加，删除，修改
                        Contents = string.Format("路线{0}删除运单{1}信息", deliveryLineModel.Number, deliveryOrderModel.Number),
                        JsonData = "",
                        Remarks = ""
                    });
                    logger.Info("路线删除运单成功,参数：" + StringUtils.JsonToString(v_DeliveryLineModel) + "路线信息" + StringUtils.JsonToString(deliveryLineModel)+ "运单信息" + StringUtils.JsonToString(deliveryOrderModel));
                    // The log is written on the same connection but with no transaction, after
                    // commit; if it throws, the removal stays committed while the caller still
                    // receives the exception.
                    CommonDALHelper.WriteOperateLog_D(logs, conn, null);
                    boolValue = true;


                }


                //更改订单状态
                if (!string.IsNullOrWhiteSpace(deliveryOrderModel.OrderType) && deliveryOrderModel.OrderType == "YH"
                    && !string.IsNullOrWhiteSpace(deliveryOrderModel.Number))
                {
                    //运单号
                    string _number = BaseDataDALHelper.ReplaceFirstOccurrence(deliveryOrderModel.Number, "YH", "");
                    // Track pushes happen only after the database work, and only for YH orders;
                    // the number comes from the order number with "YH" passed to
                    // ReplaceFirstOccurrence, and nothing is pushed when the result is blank.
                    if (!string.IsNullOrWhiteSpace(_number))
                    {
                        number = _number;
                        //赋值轨迹的结构体
                        BatchDeliveryOrder deliweITrackringOne = new BatchDeliveryOrder()
                        {
                            Number = number,
                            OperationType = "YAPLX",
                            OperationTime = System.DateTime.Now.ToString(),
                            Token = v_DeliveryLineModel.Token
                        };
                        // The YAPLX track deletion is pushed for every qualifying YH order,
                        // carrying the caller's token.
                        PushNumberDelWaybillTrack(deliweITrackringOne, userSession);
                        BatchDeliveryOrder deliweITrackringTwo = new BatchDeliveryOrder()
                        {
                            Number = number,
                            OperationType = "YAPSJ",
                            OperationTime = System.DateTime.Now.ToString(),
                            Token = v_DeliveryLineModel.Token
                        };
                        // Status here is the value read before the update to Uninstalled, so the
                        // YAPSJ track deletion is pushed only when the order had a driver arranged
                        // before removal.
                        if (DeliveryStatus.DriverArranged == deliveryOrderModel.Status)
                        {
                            PushNumberDelWaybillTrack(deliweITrackringTwo, userSession);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Validation errors and database errors alike are logged with the input parameters
                // and then rethrown to the caller.
                logger.Info("地派运单删除材积信息失败,参数：" + StringUtils.JsonToString(v_DeliveryLineModel) + "错误：" + ex.Message);
                throw ex;
            }
            // Reached only when no exception occurred, so in practice this returns true.
            return boolValue;
        }
    }
}
