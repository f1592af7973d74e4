/*
 * Deletes one arrived-parcel record after a series of checks and logs the deletion. If no Id is
 * given, it is looked up by parcel number. Before any transaction starts, the parcel is rejected
 * if it is tied to a purchase order or has been split. Inside one transaction, status and waybill
 * links are checked, a related waybill's status may change, the parcel and its child rows are
 * deleted, and an operation log is written. Waybill and volume statistics are refreshed only after
 * the commit.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using Dapper;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json;
using System.Web;
using System.Data;
using MIROVIA.Services.LY.Library;
using System.Linq;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// Returns true only when every step succeeds. Any failed check throws an exception, so
        /// callers never get false back.
        /// </summary>
        public static bool MoveExpressToRecycleBin(UserSession userSession, ExpressModel expressModel)
        {
            bool result = false;

            IDbTransaction tran = null;
            try
            {
                if (expressModel == null)
                    throw new Exception("传入的参数不允许为空！");
                if (expressModel.Id == null || expressModel.Id < 1)
                {
                    // The Id is filled from the parcel number only when exactly one parcel
                    // matches. Zero or several matches leave it unset, and the check below then
                    // throws.
                    if (!string.IsNullOrWhiteSpace(expressModel.ExpressNO))
                    {
                        List<ExpressModel> lists = QueryExpress(new ExpressModel { ExpressNO = expressModel.ExpressNO }, null);
                        if (lists.Count == 1)
                        {
                            expressModel.Id = lists[0].Id;
                        }
                    }
                }
                if (expressModel.Id == null || expressModel.Id < 1)
                {
                    throw new Exception("传入的参数必须包含Id！");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The purchase-order and split checks run on the open connection before the
                    // transaction exists, so they do not take part in it.
                    if (conn.State == ConnectionState.Closed) conn.Open();

                    var FTXORDERNO = conn.QueryFirstOrDefault<string>(" select b.订单号 from T_SAL_DELIVERYEXPRESS a left join 订单表 b on a.订单表GUID=b.FGUID where a.FID = @Id"
                         + " and a.订单表GUID is not null and a.订单表GUID!=''", new { Id = expressModel.Id });
                    if (!string.IsNullOrWhiteSpace(FTXORDERNO))
                    {
                        throw new Exception("此快递已关联代购订单" + FTXORDERNO + "（代购订单号），请先在代购订单中删除！");
                    }

                    var FSPLITEXPRESSID = conn.QueryFirstOrDefault<int?>(" select FSPLITEXPRESSID from T_SAL_DELIVERYEXPRESS a where a.FID = @Id", new { Id = expressModel.Id });
                    // With a nullable int, null > 0 is false. A missing row or a null split Id
                    // therefore lets the deletion go on.
                    if (FSPLITEXPRESSID > 0)
                    {
                        throw new Exception("这个包裹已经拆分过了，不能删除。");
                    }

                    // Every statement from here to the commit passes this transaction. That way
                    // the delete, the waybill status change, the split restore and the log entry
                    // are committed together or not at all.
                    tran = conn.BeginTransaction();

                    // The format arguments have no placeholders in the text. Any row returned
                    // means the parcel is already on a waybill or is in a status that may not be deleted.
                    string sql = string.Format(@"select FID as Id,FEXPRESSNO as ExpressNO from T_SAL_DELIVERYEXPRESS where (FID  in (select FEXPRESSID from T_SAL_WAYBILL_E where FEXPRESSID=@Id ) or FSTATUS not in (@Waitstock,@Instock)) and  FID = @Id;", ExpressStatus.Waitstock, ExpressStatus.Instock);
                    List<ExpressModel> expressList = conn
                                .Query<ExpressModel>(sql, new { Id = expressModel.Id, Waitstock = ExpressStatus.Waitstock, Instock = ExpressStatus.Instock }, tran, true)
                                .ToList<ExpressModel>();
                    if (expressList != null && expressList.Count > 0)
                    {
                        throw new Exception(string.Format("快递单号：{0} 不能删除，只有待入库和已入库状态，并且未下单的快递可以删除，请检查！", expressModel.ExpressNO));
                    }
                    //若存在多个包裹对应了同一个运单- T_SAL_WAYBILL_E,则删除时需要判断被删除快递编号对应的运单的状态
                    sql = string.Format(@"select Distinct FStatus as Status, FWAYBILLID as WayBillId from T_SAL_DELIVERYEXPRESS a left join T_SAL_WAYBILL_E b on a.FId=b.FEXPRESSID where FWAYBILLID in 
                                    (select FWAYBILLID from  T_SAL_WAYBILL_E  where FEXPRESSID=@ExpressId) and a.FId<>@ExpressId ");
                    List<dynamic> expresses = conn.Query<dynamic>(sql, new { ExpressId = expressModel.Id }, tran, true).ToList();
                    // The update runs only when the query gives exactly one distinct (status,
                    // waybill) row and that status is Instock.
                    if (expresses != null && expresses.Count > 0 && expresses.Count == 1 && expresses[0].Status == ExpressStatus.Instock)
                    {
                        sql = string.Format("update T_SAL_WAYBILL set FSTATUS=@Status where FId=@WayBillId and FSTATUS=@NotArrived");
                        // The FSTATUS=@NotArrived condition limits the change to waybills still in
                        // the not-arrived state. Waybills in other states keep their status.
                        conn.Execute(sql, new { Status = WayBillStatus.Arrived, WayBillId = expresses[0].WayBillId, NotArrived = WayBillStatus.NotArrived }, tran);
                    }

                    // This removes the parcel row and its rows in the _P and _V child tables, all
                    // keyed by the same parcel Id.
                    conn.Execute(@"delete T_SAL_DELIVERYEXPRESS  where FID=@Id;delete T_SAL_DELIVERYEXPRESS_P where FEXPRESSID=@Id;
                        delete T_SAL_DELIVERYEXPRESS_V where FEXPRESSID=@Id;", new { Id = expressModel.Id }, tran);
                    // For the three listed login companies, the split restore gets the same
                    // connection and transaction, so it commits or rolls back with the delete.
                    if (userSession.LoginCompany == "志通" || userSession.LoginCompany == "中运" || userSession.LoginCompany == "六象")
                    {
                        long FWAYBILLID = RestoreSplitExpress(Convert.ToInt64(expressModel.Id), conn, tran);
                    }


                    //写操作记录
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = userSession.UserId,
                        BillId = expressModel.Id,
                        TableName = DBTableName.DeliveryExpress,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.DelExpress,
                        Contents = string.Format("删除到货快递{0}", expressModel.ExpressNO),
                        JsonData = JsonConvert.SerializeObject(expressModel),

                    }, conn, tran);

                    // If anything above throws, the commit is never reached and the transaction is
                    // discarded along with the connection.
                    tran.Commit();

                    if (expresses != null && expresses.Count > 0)
                    {
                        // Only the waybill of the first row is refreshed. This helper gets no
                        // connection or transaction, so it runs after the deletion is already
                        // committed.
                        if (expresses != null && expresses.Count > 0 && expresses[0].WayBillId != null && Convert.ToInt64(expresses[0].WayBillId) > 0)
                        {
                            WayBillDALHelper.UpdateWayBillStatistics(Convert.ToInt64(expresses[0].WayBillId));
                        }
                    }
                    result = true;
                    //一个包裹对应了多运单时，删除快递也需要更新对应的快递材积重量
                    UpdateExpressVolumeStatistics(Convert.ToInt64(expressModel.Id));
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return result;
        }
    }
}
