/*
 * Deletes one arrived-parcel record and its dependent rows, but only after several guard checks
 * pass, and does the writes in one database transaction. Checks for a linked order, a split
 * reference, a waybill link and a disallowed status each throw to stop the delete. If all pass, a
 * waybill status update, the three deletes, an optional split restore and the operation log share
 * the transaction. After commit, waybill and volume statistics are refreshed separately.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.SqlClient;


using System.Linq.Expressions;
using Dapper;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;


namespace MIROVIA.Services.LY.DAL
{
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// Returns true on success; every rejection is raised as an exception rather than returned
        /// as false.
        /// </summary>
        public static bool DeleteExpress(UserSession userSession, ExpressModel expressModel)
        {
            bool flag;

            IDbTransaction dbTransaction = null;
            try
            {
                if (expressModel == null) throw new Exception("传入的参数不允许为空！");
                // When Id is missing or below 1, it is looked up by express number and set only if
                // exactly one record matches; zero or several matches leave it unset, so the check
                // below throws.
                if ((expressModel.Id == null || expressModel.Id < 1) && !string.IsNullOrWhiteSpace(expressModel.ExpressNO))
                {
                    var tempExpresses = QueryExpress(new ExpressModel() { ExpressNO = expressModel.ExpressNO });
                    if (tempExpresses.Count == 1)
                    {
                        expressModel.Id = tempExpresses[0].Id;
                    }
                }
                if (expressModel.Id == null || expressModel.Id < 1)
                {
                    throw new Exception("传入的参数必须包含Id！");
                }
                using (SqlConnection sqlCn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlCn.State == ConnectionState.Closed) sqlCn.Open();
                    // Blocks deletion when the parcel's order GUID points to an order, and puts
                    // that order's number in the message; null or empty GUIDs are excluded.
                    string sqlStr = " select b.订单号 from T_SAL_DELIVERYEXPRESS a left join 订单表 b on a.订单表GUID=b.FGUID where a.FID =@Id and a.订单表GUID is not null and a.订单表GUID!=''";
                    var purchaseSheetStr = sqlCn.QueryFirstOrDefault<string>(sqlStr, new { expressModel.Id });
                    if (!string.IsNullOrWhiteSpace(purchaseSheetStr))
                    {
                        throw new Exception($"此快递已关联代购订单{purchaseSheetStr}（代购订单号），请先在代购订单中删除！");
                    }
                    sqlStr = " select FSPLITEXPRESSID from T_SAL_DELIVERYEXPRESS a where a.FID = @Id";
                    // A null or zero FSPLITEXPRESSID passes, since a lifted comparison with null
                    // is false; any positive value rejects the parcel.
                    var isParent = sqlCn.QueryFirstOrDefault<int?>(sqlStr, new { expressModel.Id });
                    if (isParent > 0)
                    {
                        throw new Exception("这个包裹已经拆分过了，不能删除。");
                    }


                    // The checks above run outside the transaction; every later statement passes
                    // dbTransaction, so nothing after this point is committed if a step throws
                    // before Commit.
                    dbTransaction = sqlCn.BeginTransaction();
                    // Any parcel already listed on a waybill line, or in a status other than
                    // Waitstock or Instock, is rejected.
                    var querySql = string.Format(@"select FID as Id,FEXPRESSNO as ExpressNO from T_SAL_DELIVERYEXPRESS where (FID  in (select FEXPRESSID from T_SAL_WAYBILL_E where FEXPRESSID=@Id ) or FSTATUS not in (@Waitstock,@Instock)) and  FID = @Id;", ExpressStatus.Waitstock, ExpressStatus.Instock);
                    var exprreslist = sqlCn.Query<ExpressModel>(querySql, new { expressModel.Id, Waitstock = ExpressStatus.Waitstock, Instock = ExpressStatus.Instock }, dbTransaction).ToList();
                    if (exprreslist != null && exprreslist.Count > 0)
                    {
                        throw new Exception(string.Format("快递单号：{0} 不能删除，只有待入库和已入库状态，并且未下单的快递可以删除，请检查！", expressModel.ExpressNO));
                    }

                    // Collects distinct (status, waybill) pairs for the other parcels sharing a
                    // waybill with this one.
                    var waybillSql = string.Format(@"select Distinct FStatus as Status, FWAYBILLID as WayBillId from T_SAL_DELIVERYEXPRESS a left join T_SAL_WAYBILL_E b on a.FId=b.FEXPRESSID where FWAYBILLID in 
                                    (select FWAYBILLID from  T_SAL_WAYBILL_E  where FEXPRESSID=@ExpressId) and a.FId<>@ExpressId ");
                    var otherExpressList = sqlCn.Query<dynamic>(waybillSql, new { ExpressId = expressModel.Id }, dbTransaction).ToList();
                    // The update runs only when exactly one distinct pair remains and its status
                    // is Instock. For example, two remaining Instock parcels on one waybill
                    // collapse to a single row. The waybill then moves from NotArrived to Arrived;
                    // otherwise it is left unchanged.
                    if (otherExpressList != null && otherExpressList.Count > 0 && otherExpressList.Count == 1 && otherExpressList[0].Status == ExpressStatus.Instock)
                    {
                        waybillSql = string.Format(@"update T_SAL_WAYBILL set FSTATUS=@Status where FId=@WayBillId and FSTATUS=@NotArrived");
                        sqlCn.Execute(waybillSql, new { Status = WayBillStatus.Arrived, WayBillId = otherExpressList[0].WayBillId, NotArrived = WayBillStatus.NotArrived }, dbTransaction);
                    }

                    // Removes the parcel row and its rows in the _P and _V tables keyed by
                    // FEXPRESSID.
                    sqlCn.Execute(@"delete T_SAL_DELIVERYEXPRESS  where FID=@Id;delete T_SAL_DELIVERYEXPRESS_P where FEXPRESSID=@Id;
                        delete T_SAL_DELIVERYEXPRESS_V where FEXPRESSID=@Id;", new { expressModel.Id }, dbTransaction);

                    // Split restoration runs only for three specific login company values; its
                    // result is not used.
                    if (userSession.LoginCompany == "甲公司" || userSession.LoginCompany == "乙公司" || userSession.LoginCompany=="丙公司")
                    {
                        long res = RestoreSplitExpress(Convert.ToInt64(expressModel.Id), sqlCn, dbTransaction);
                    }

                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = expressModel.Id,
                        TableName = DBTableName.DeliveryExpress,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.DelExpress,
                        Contents = string.Format("删除到货快递{0}", expressModel.ExpressNO),
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(expressModel)
                    }, sqlCn, dbTransaction);
                    // Statistics below are refreshed after the commit, so they run outside the
                    // transaction, and a failure there does not undo the delete.
                    dbTransaction.Commit();

                    // Uses the first sibling row's waybill id, even when the status update above
                    // did not run.
                    if (otherExpressList != null && otherExpressList.Count > 0 && otherExpressList[0].WayBillId!=null && otherExpressList[0].WayBillId > 0)
                    {
                        WayBillDALHelper.UpdateWayBillStatistics(Convert.ToInt64(otherExpressList[0].WayBillId));
                    }

                    flag = true;
                    //刷新一下体积单号
                    UpdateExpressVolumeStatistics(Convert.ToInt64(expressModel.Id));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }
    }
}
