/*
 * Attaches a batch of delivery orders to an existing delivery line found by its number, then
 * refreshes that line's summary totals. Within one transaction it loads the line, selects only the
 * requested orders that are eligible, rejects the batch if any of them is already linked to a
 * line, inserts the link rows, marks the orders as route arranged and recalculates the address
 * count, volume and total expenses. After the commit it writes a waybill track entry and operation
 * logs, and pushes the numbers of YH-type orders. Any exception is rethrown to the caller.
 */
using Dapper;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Net.Http;

namespace MIROVIA.Services.LY.DAL
{
    public partial class DeliveryOrderDALHelper
    {
        #region 线路补入运单
        /// <summary>
        /// Requires a non-blank line number and a non-blank comma-separated id list. Every path
        /// either throws or sets result to true, so callers see true or an exception, never false.
        /// </summary>
        public static bool DeliverySupplementLine(UserSession userSession, V_DeliveryLineModel V_deliveryLineModel)
        {
            bool result = false;
            // Filled while scanning YH-type orders and used only by the push step after the
            // commit.
            List<string> waybillNumbers = new List<string>();
            try
            {
                if (string.IsNullOrWhiteSpace(V_deliveryLineModel.Number))
                {
                    throw new Exception("请输入总单号");
                }
                if (string.IsNullOrWhiteSpace(V_deliveryLineModel.DeliveryIds))
                {
                    throw new Exception("请选择要补入线路的可派送订单");
                }
                logger.Info("线路补入运单，参数：" + Newtonsoft.Json.JsonConvert.SerializeObject(new { V_deliveryLineModel.Number, V_deliveryLineModel.DeliveryIds }));
                List<long> deliveryIdValues = new List<long>();
                // Tokens that do not parse as long are skipped without error, and duplicates are
                // kept here. For example, "12, 7,abc,7" yields [12, 7, 7].
                foreach (var idText in V_deliveryLineModel.DeliveryIds.Split(','))
                {
                    long idValue;
                    if (long.TryParse(idText.Trim(), out idValue))
                    {
                        deliveryIdValues.Add(idValue);
                    }
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    // This transaction is passed to every query and command up to the commit, so a
                    // throw before the commit leaves none of the inserts or updates committed.
                    IDbTransaction idbTran = conn.BeginTransaction();
                    string sql = "";
                    sql = $@"
                select t1.FID Id,
                       t1.FNUMBER Number,
                       t1.FUNITPRICE UnitPrice,
                       t1.FOTHEREXPENSES OtherExpenses
                from T_SAL_DELIVERLINE t1
                where t1.FNUMBER=@Number";
                    // The line must already exist. Its Id, UnitPrice and OtherExpenses feed the
                    // link rows and the totals calculation further down.
                    var deliverLine = conn.QueryFirstOrDefault<DeliveryLineModel>(sql, new { Number = V_deliveryLineModel.Number }, idbTran);
                    if (deliverLine == null)
                    {
                        throw new Exception($"总单号{V_deliveryLineModel.Number}未找到，请先安排线路！");
                    }
                    // An order qualifies only if its status equals the literal below, it is not
                    // self-pickup, neither the order nor its container-waybill row has the
                    // show-address flag set, and it has no problem-waybill record whose progress
                    // equals the excluded literal. The join on T_SAL_DELIVER_LINE fills LineId
                    // when the order is already linked to any line.
                    sql = $@"
                    select sd.FSTATUS as Status,
                           sd.FNUMBER Number,
                           sd.FID Id,
                           sdl.FLINEID LineId,
                           sw.FID WaybillId,
                           sd.FORDERTYPE OrderType
                    from T_SAL_DELIVER sd
                    left join T_SAL_DELIVER_LINE sdl on sdl.FWAYBILLID = sd.FID
                    left join T_SAL_WAYBILL sw on sw.FNUMBER = sd.FNUMBER
                    left join T_SAL_CONTAINER sc on sc.FINSIDENO = sd.FCONTAINERNO
                    left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID = sw.FID and scw.FCONTAINERID = sc.FID
                    left join T_BD_PROBLEMWAYBILL bp on bp.FDELIVERID = sd.FID
                    where sd.FID in @DeliveryIds
                      and isnull(scw.FIsShowAddress,'0') = '0'
                      and isnull(sd.FIsShowAddress,'0') = '0'
                      and isnull(sd.FISSELFPICKUP,'0') = '0'
                      and sd.FSTATUS = '已卸载'
                      and isnull(bp.FPROCESSINGPROGRESS,'') <> '处理中'
                    ";
                    var deliveryOrderList = conn.Query<V_DeliveryOrderModel>(sql, new { DeliveryIds = deliveryIdValues }, idbTran, true)?.ToList();
                    if (deliveryOrderList == null || !(deliveryOrderList.Count > 0))
                    {
                        throw new Exception("没有符合条件的可派送订单！只有可派送的才能补入！");
                    }
                    // Collecting every already-linked number before the check lets the error
                    // message list all of them instead of only the first.
                    List<string> yPlxWaybillIds = new List<string>();
                    foreach (var item in deliveryOrderList)
                    {
                        if (item.LineId > 0)
                        {
                            yPlxWaybillIds.Add(item.Number);
                        }

                        // Only YH-type orders with a number are pushed later. Their numbers go
                        // through ReplaceFirstOccurrence with "YH" and an empty string and are
                        // de-duplicated.
                        if (!string.IsNullOrWhiteSpace(item.OrderType) && item.OrderType == "YH" && !string.IsNullOrWhiteSpace(item.Number))
                        {

                            var add1Number = BaseDataDALHelper.ReplaceFirstOccurrence(item.Number, "YH", "");
                            if (!waybillNumbers.Contains(add1Number))
                            {
                                waybillNumbers.Add(add1Number);
                            }
                        }
                    }
                    if (yPlxWaybillIds != null && yPlxWaybillIds.Count > 0)
                    {
                        throw new Exception($"派送订单{string.Join(",", yPlxWaybillIds.ToArray())}已安排路线，不能重复补入！");
                    }
                    // A null WaybillId becomes "0" in this array.
                    string[] waybillIdsArr = deliveryOrderList.Select(s => s.WaybillId.GetValueOrDefault().ToString()).ToArray();
                    // Rows are inserted once for each distinct parsed id that passed the eligibility
                    // query.
                    List<long> deliveryIdList = deliveryIdValues.Distinct().Where(id => deliveryOrderList.Any(s => s.Id == id)).ToList();
                    if (deliveryIdList != null && deliveryIdList.Count > 0)
                    {
                        sql = $@"insert T_SAL_DELIVER_LINE(FLINEID,FWAYBILLID) values ";
                        string deliveryIds = "";
                        foreach (var item in deliveryIdList)
                        {
                            deliveryIds += $"({deliverLine.Id},{item}),";
                        }
                        int index = deliveryIds.LastIndexOf(',');
                        if (index != -1)
                        {
                            deliveryIds = deliveryIds.Remove(index, 1);
                            deliveryIds = deliveryIds.Insert(index, ";");
                            sql += deliveryIds;
                            conn.Execute(sql, null, idbTran);
                        }

                        // Status is set only on the ids that were actually linked, so ineligible
                        // ids in the input keep their status.
                        sql = $@"
                            update T_SAL_Deliver 
                            set FSTATUS='{DeliveryStatus.RouteArranged}',
                                FMODIFIERID=@ModifierId,
                                FMODIFYDATE=GETDATE()
                            where FId in @DeliveryIds";
                        conn.Execute(sql, new { ModifierId = userSession.UserId, DeliveryIds = deliveryIdList }, idbTran);
                    }
                    #region 更新线路汇总单
                    // The totals are recomputed over every order linked to the line, including
                    // orders added by earlier calls, not just this batch. Each order's volume
                    // falls back to the container-waybill deliver volume when FVOLUME is null.
                    sql = $@"
                        select 
                            count(1) as AddressCount,
                            isnull(sum(isnull(sd.FVOLUME, scw.FDELIVERVOLUME)),0) as Volume
                        from T_SAL_DELIVER_LINE dl
                        inner join T_SAL_DELIVER sd on sd.FID = dl.FWAYBILLID
                        left join T_SAL_WAYBILL sw on sw.FNUMBER = sd.FNUMBER
                        left join T_SAL_CONTAINER sc on sc.FINSIDENO = sd.FCONTAINERNO
                        left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID = sw.FID and scw.FCONTAINERID = sc.FID
                        where dl.FLINEID = @LineId";
                    // Returns a dynamic row, so its fields are checked for null before conversion.
                    var lineOrder = conn.QueryFirstOrDefault(sql, new { LineId = deliverLine.Id }, idbTran);

                    decimal addressCount = 0;
                    decimal volume = 0;
                    decimal unitPrice = deliverLine.UnitPrice == null ? 0 : Convert.ToDecimal(deliverLine.UnitPrice);
                    decimal otherExpenses = deliverLine.OtherExpenses == null ? 0 : Convert.ToDecimal(deliverLine.OtherExpenses);
                    if (lineOrder != null)
                    { 
                        addressCount = lineOrder.AddressCount != null ? Convert.ToDecimal(lineOrder.AddressCount) : 0;
                        // Volume is rounded to 3 places before pricing, and the total is then
                        // rounded to 2. For example, price 120, raw volume 2.3456 and other
                        // expenses 50 give a volume of 2.346 and a total of 120 × 2.346 + 50 =
                        // 331.52.
                        volume = lineOrder.Volume == null ? 0 : Math.Round(Convert.ToDecimal(lineOrder.Volume), 3);
                    }
                    decimal totalExpenses = Math.Round(unitPrice * volume + otherExpenses, 2);//总费用=单价*体积+其他杂费

                    sql = $@"
                        update T_SAL_DELIVERLINE
                        set FADDRESSCOUNT=@AddressCount,
                            FVOLUME=@Volume,
                            FTOTALEXPENSES=@TotalExpenses,
                            FMODIFIERID=@ModifierId,
                            FMODIFYDATE=GETDATE()
                        where FID=@Id";
                    conn.Execute(sql, new { AddressCount = addressCount, Volume = volume, TotalExpenses= totalExpenses, ModifierId = userSession.UserId, Id = deliverLine.Id }, idbTran);
                    #endregion

                    // Everything after this point runs outside the transaction. A failure in
                    // tracking, logging or pushing still throws to the caller even though the link
                    // rows, statuses and totals are already saved.
                    idbTran.Commit();
                    #region 填写跟踪
                    // Tracking is skipped without error when the support info is missing or its Id
                    // is not positive.
                    SupportInfoModel supportInfo = CommonCache.GetSupportInfoBySupportInfoNumber("YAPLX");//已安排路线 默认填写跟踪id 根据要求叫已安排路线
                    if (supportInfo != null && supportInfo.Id != null && supportInfo.Id > 0)
                    {
                        if (waybillIdsArr != null && waybillIdsArr.Length > 0)
                        {
                            SupportTrackModel track = new SupportTrackModel();
                            track.TrackId = supportInfo.Id; 
                            track.ids = string.Join(",", waybillIdsArr);
                            track.CreateDate = System.DateTime.Now.ToString();
                            TrackDALHelper.BatchAddWayBillTrack(track, userSession);
                        }
                    }
                    #endregion

                    // One log entry is written per eligible order, using the line number from the
                    // request in its contents.
                    List<OperationLogModel> operationLogList = new List<OperationLogModel>();
                    foreach (var item in deliveryOrderList)
                    {
                        operationLogList.Add(new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = item.Id,
                            TableName = DBTableName.Deliver,
                            OperateDate = System.DateTime.Now.ToString(),
                            OperateType = "线路补入运单",
                            Contents = $"派送订单{item.Number}补入线路成功，线路单号：{V_deliveryLineModel.Number}",
                            JsonData = "",
                            Remarks = ""
                        });
                    }
                    // Passes the open connection with a null transaction, because the transaction
                    // has already been committed.
                    CommonDALHelper.WriteOperateLog_D(operationLogList, conn, null);
                    logger.Info("线路补入运单成功，参数：" + Newtonsoft.Json.JsonConvert.SerializeObject(new { V_deliveryLineModel.Number, V_deliveryLineModel.DeliveryIds }) + "，查询得到派送订单信息：" + Newtonsoft.Json.JsonConvert.SerializeObject(deliveryOrderList));
               
                    result = true;
                    #region 推送跃单信息
                    // The push uses the caller's token from the request model and the joined,
                    // de-duplicated numbers gathered in the loop above.
                    if (waybillNumbers != null && waybillNumbers.Count > 0)
                    {
                        BatchDeliveryOrder batchDeliveryOrder = new BatchDeliveryOrder();

                        batchDeliveryOrder.Number = string.Join(",", waybillNumbers);

                        batchDeliveryOrder.OperationType = "YAPLX";//已安排路线

                        batchDeliveryOrder.OperationTime = System.DateTime.Now.ToString();

                        batchDeliveryOrder.Token = V_deliveryLineModel.Token;

                        PushNumberAddWaybillTrack(batchDeliveryOrder, userSession);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Rethrows every exception, including the validation messages raised above, so
                // callers receive them as the failure reason.
                throw ex;
            }            
            return result;
        }
        #endregion


    }
}
