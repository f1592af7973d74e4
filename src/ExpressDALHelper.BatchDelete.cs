/*
 * Deletes a batch of arrival express records inside one SQL transaction, after a four-result
 * pre-query checks that none of them is tied to a purchase order, assigned to a waybill, or
 * outside the waiting-for-stock and in-stock states. Both public methods take a comma-separated id
 * string and validate it with CheckIds before splicing it into SQL. Each then builds one
 * multi-statement write batch and runs it on the transaction. After that, it restores split
 * expresses for certain login companies, writes an operation log and commits. The second method
 * copies each selected row into a deletion archive table as XML instead of deleting the related P
 * and V rows.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.DAL.ToolClass;
using System.Reflection;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 到货快递的数据访问层
    /// </summary>
    public partial class ExpressDALHelper
    {

        
        /// <summary>
        /// 批量删除到货快递
        /// 批量删除到货快递
        /// </summary>
        public static bool BachDeleteExpress(UserSession userSession, MIROVIA.Services.LY.DAL.ToolClass.Conditions c)
        {
            // Stays false until the commit succeeds; because every failure is rethrown, the method
            // in practice either returns true or throws.
            bool returnValue = false;
            IDbTransaction transaction = null;
            try
            {
                // Runs before any SQL is built, so an id list such as "12,x" is rejected before
                // the connection is even opened.
                CheckIds(c.ids);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // Every write below, including RestoreSplitExpress and the operation log,
                    // shares this transaction. If anything throws before Commit, disposing the
                    // connection ends the uncommitted work.
                    transaction = conn.BeginTransaction();
                    // Result set 1 holds the order numbers of purchase orders linked through the
                    // order GUID, for selected expresses whose GUID is neither null nor empty.
                    string sql = $" select b.订单号 from T_SAL_DELIVERYEXPRESS a left join 订单表 b on " +
                        $"a.订单表GUID=b.FGUID where a.FID in(" + c.ids + ") and a.订单表GUID is not null and a.订单表GUID!='';";


                    // Result set 2 holds selected expresses that already appear on a waybill line
                    // or whose status is neither waiting-for-stock nor in-stock; any row here
                    // blocks the whole batch.
                    sql += $"select FID as Id,FEXPRESSNO as ExpressNO from T_SAL_DELIVERYEXPRESS where (FID  in (select FEXPRESSID from " +
                        $"T_SAL_WAYBILL_E where FEXPRESSID in({c.ids})) or FSTATUS not in('{ExpressStatus.Waitstock}','{ExpressStatus.Instock}') ) and " +
                        $" FID in({c.ids});";

                    // Result set 3 covers every waybill holding a selected express. It returns the
                    // distinct status and waybill pairs of that waybill's other, unselected
                    // expresses, so a waybill appears once per distinct remaining status.
                    sql += $"select " +
                        $" FSTATUS , FWAYBILLID from T_SAL_DELIVERYEXPRESS a left join T_SAL_WAYBILL_E b on a.FId=b.FEXPRESSID where FWAYBILLID in " +
                        $" (select FWAYBILLID from  T_SAL_WAYBILL_E  where FEXPRESSID in({c.ids})) and a.FId not in({c.ids}) group by " +
                        $" FStatus , FWAYBILLID ;";

                    // Result set 4 holds the express numbers of the selected records, used only
                    // for the log text.
                    sql += $" select a.FEXPRESSNO ExpressNO from T_SAL_DELIVERYEXPRESS a  where a.FID in({c.ids})  ;";

                    // Tables come back in statement order, so the indexes 0 to 3 below depend on
                    // the four statements keeping this order.
                    DataSet ds =SqlHelper.Query(sql);

                    DataTable dt1 = ds.Tables[0];
                    DataTable dt2 = ds.Tables[1];
                    DataTable dt3 = ds.Tables[2];
                    DataTable dt4 = ds.Tables[3];

                    string OrderNoList = "";
                    string PackIds = "";
                    string ExpressNoList = "";

                    for (int i = 0; i < dt1.Rows.Count; i++)
                    {
                        // A DBNull order number from the left join turns into an empty item, so
                        // the list can read like "SO1,,".
                        OrderNoList = OrderNoList + dt1.Rows[i][0].ToString() + ",";
                    }

                    // Every row's order number is tested. Any linked order with a non-blank number
                    // raises this error.
                    if(dt1.Rows.Cast<DataRow>().Any(r => !string.IsNullOrWhiteSpace(r["订单号"].ToString())))
                    {
                        throw new Exception("选中的快递已关联代购订单" + OrderNoList + "（代购订单号），请先在代购订单中删除！");
                    }

                    for (int i = 0; i < dt2.Rows.Count; i++)
                    {
                        ExpressNoList = ExpressNoList + dt2.Rows[i]["ExpressNO"].ToString() + ",";
                    }
                    // Any blocked express makes the list non-empty; the message names all of them,
                    // each followed by a comma, and nothing has been written yet.
                    if (ExpressNoList != "")
                    {
                        throw new Exception("快递单号："+ ExpressNoList+" 不能删除，只有待入库和已入库状态，并且未下单的快递可以删除，请检查！");
                    }

                    for (int i = 0; i < dt4.Rows.Count; i++)
                    {
                        // Collects express numbers rather than ids, each with a trailing comma,
                        // for the log contents.
                        PackIds = PackIds + dt4.Rows[i][0].ToString() + ",";
                    }

                    // sql is reused from here for the write statements, while sql2 collects
                    // statistic updates that are appended after them.
                    sql = "";
                    string sql2 = "";
                    for (int i = 0; i < dt3.Rows.Count; i++)
                    {                        
                        string FWayBillID = dt3.Rows[i]["FWAYBILLID"].ToString();
                        // Finds how many distinct statuses the remaining expresses of this waybill
                        // have; a waybill with two statuses yields two rows, is visited twice and
                        // is skipped each time.
                        DataRow[] dr = dt3.Select(" FWAYBILLID =" + FWayBillID);
                        // Fires only when every remaining express shares one status and it is
                        // in-stock. For example, a lone row (Instock, 7) marks waybill 7 arrived,
                        // while (Instock, 8) plus (Waitstock, 8) leaves waybill 8 untouched.
                        if (dr.Length == 1 && dr[0]["FSTATUS"].ToString() == ExpressStatus.Instock)
                        {
                            sql = sql + $"update T_SAL_WAYBILL set " +
                            $"FSTATUS='{WayBillStatus.Arrived}' where " +
                            $" FSTATUS='{WayBillStatus.NotArrived}' and fid={FWayBillID}; ";

                            // Recounts the waybill's statistics as the number of expresses and
                            // their summed quantity, where an express with a null quantity counts
                            // as 1.
                            sql2 = sql2 + $"update  t1 set t1.FEXPRESSBILL=t2.ExpressBill,t1.FEXPRESSQTY=isnull(t2.ExpressQTY,0) from T_SAL_WAYBILL_STATISTICS t1 left join " +
                                $@"(select count(FEXPRESSID) as ExpressBill,FWAYBILLID as BillId,sum(isnull(b.FQTY,1)) as ExpressQTY from T_SAL_WayBill_E a 
                                                left join T_SAL_DeliveryExpress b  on a.FEXPRESSID=b.FId group by FWAYBILLID) t2
                    on t1.FWAYBILLID=t2.BillId  where t1.FWAYBILLID={FWayBillID};";
                        }
                    } 
                    // Removes the selected records together with their P and V child rows, matched
                    // by FEXPRESSID.
                    sql = sql + "delete T_SAL_DELIVERYEXPRESS  where FID "
                    + $" in({c.ids});"
                    + $"delete T_SAL_DELIVERYEXPRESS_P where FEXPRESSID in({c.ids}); "
                    + $"delete T_SAL_DELIVERYEXPRESS_V where FEXPRESSID in({c.ids});";

                    // Splits the same string that CheckIds accepted, so each piece parses as a
                    // long, which Convert.ToInt64 below relies on.
                    string[] idsList = c.ids.Split(',');
                    for (int i = 0; i < idsList.Length; i++)
                    {
                        // For each selected id, recalculates FQTY, FVOLUME and FWEIGHT from its V
                        // rows; because sql2 follows sql, this runs after the deletes in the same
                        // batch.
                        sql2 = sql2 + $"update  t1 set t1.FQTY=t2.QTY,t1.FVOLUME=isnull(t2.VOLUME,0),t1.FWEIGHT=t2.Weight from T_SAL_DELIVERYEXPRESS t1 left join " +
                            $@"(select a.FEXPRESSID ,sum(isnull(a.FQTY,0)) QTY ,sum(isnull(a.FVOLUME,0)) Volume,sum(isnull(a.FWEIGHT,0)) Weight from T_SAL_DELIVERYEXPRESS_V a where FEXPRESSID={idsList[i]}  group by FEXPRESSID) t2
                    on t1.FID=t2.FEXPRESSID  where t1.FID={idsList[i]};";
                    }

                    // Sends everything in one round trip: waybill status updates, deletes, then
                    // statistic updates, all under the transaction.
                    conn.Execute(sql + sql2, transaction: transaction);
                    // Extra restoration runs only for three specific login companies, one call per
                    // id, after the batch and on the same transaction.
                    if (userSession.LoginCompany == "远航" || userSession.LoginCompany == "恒达"||userSession.LoginCompany== "北辰")
                    {
                        for (int i = 0; i < idsList.Length; i++)
                        {
                            RestoreSplitExpress(Convert.ToInt64(idsList[i]), conn, transaction);
                        }
                    }
                    // Writes the log entry on the same connection and transaction, so it is
                    // committed or discarded together with the deletes.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = 0,
                        TableName = DBTableName.DeliveryExpress,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.DelExpress,
                        Contents = $"删除到货快递{PackIds}",
                        JsonData = StringUtils.JsonToString(c),
                    }, conn, transaction);
                    logger.Info("删除到货快递：" + StringUtils.JsonToString(c));

                    // Commit comes last, after the log write, so a failure in logging leaves
                    // nothing deleted.
                    transaction.Commit();
                    returnValue = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnValue;
        }



        /// <summary>
        /// 批量删除到货快递
        /// 批量删除到货快递
        /// </summary>
        public static bool BachDeleteExpress_New(UserSession userSession, MIROVIA.Services.LY.DAL.ToolClass.Conditions c)
        {
            // Follows the same flow as BachDeleteExpress and likewise either returns true or
            // throws.
            bool returnValue = false;
            IDbTransaction transaction = null;
            try
            {
                CheckIds(c.ids);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    // Builds the same four pre-query result sets as BachDeleteExpress, consumed
                    // below by index 0 to 3.
                    string sql = $" select b.订单号 from T_SAL_DELIVERYEXPRESS a left join 订单表 b on " +
                        $"a.订单表GUID=b.FGUID where a.FID in(" + c.ids + ") and a.订单表GUID is not null and a.订单表GUID!='';";


                    sql += $"select FID as Id,FEXPRESSNO as ExpressNO from T_SAL_DELIVERYEXPRESS where (FID  in (select FEXPRESSID from " +
                        $"T_SAL_WAYBILL_E where FEXPRESSID in({c.ids})) or FSTATUS not in('{ExpressStatus.Waitstock}','{ExpressStatus.Instock}') ) and " +
                        $" FID in({c.ids});";

                    sql += $"select " +
                        $" FSTATUS , FWAYBILLID from T_SAL_DELIVERYEXPRESS a left join T_SAL_WAYBILL_E b on a.FId=b.FEXPRESSID where FWAYBILLID in " +
                        $" (select FWAYBILLID from  T_SAL_WAYBILL_E  where FEXPRESSID in({c.ids})) and a.FId not in({c.ids}) group by " +
                        $" FStatus , FWAYBILLID ;";

                    sql += $" select a.FEXPRESSNO ExpressNO from T_SAL_DELIVERYEXPRESS a  where a.FID in({c.ids})  ;";

                    DataSet ds = SqlHelper.Query(sql);

                    DataTable dt1 = ds.Tables[0];
                    DataTable dt2 = ds.Tables[1];
                    DataTable dt3 = ds.Tables[2];
                    DataTable dt4 = ds.Tables[3];

                    string OrderNoList = "";
                    string PackIds = "";
                    string ExpressNoList = "";

                    //代购订单检查
                    for (int i = 0; i < dt1.Rows.Count; i++)
                    {
                        OrderNoList += dt1.Rows[i][0].ToString() + ",";
                    }
                    // Blocks the batch if any linked purchase order number is non-blank, listing
                    // every collected number, blanks included.
                    if (dt1.Rows.Cast<DataRow>().Any(r => !string.IsNullOrWhiteSpace(r["订单号"].ToString())))
                    {
                        throw new Exception("选中的快递已关联代购订单" + OrderNoList + "（代购订单号），请先在代购订单中删除！");
                    }

                    //快递状态检查
                    for (int i = 0; i < dt2.Rows.Count; i++)
                    {
                        ExpressNoList = ExpressNoList + dt2.Rows[i]["ExpressNO"].ToString() + ",";
                    }
                    if (ExpressNoList != "")
                    {
                        throw new Exception("快递单号：" + ExpressNoList + " 不能删除，只有待入库和已入库状态，并且未下单的快递可以删除，请检查！");
                    }

                    for (int i = 0; i < dt4.Rows.Count; i++)
                    {
                        PackIds = PackIds + dt4.Rows[i][0].ToString() + ",";
                    }

                    sql = "";
                    string sql2 = "";
                    for (int i = 0; i < dt3.Rows.Count; i++)
                    {
                        string FWayBillID = dt3.Rows[i]["FWAYBILLID"].ToString();
                        DataRow[] dr = dt3.Select(" FWAYBILLID =" + FWayBillID);
                        // A waybill is marked arrived only if all of its remaining expresses are
                        // in-stock, which shows as a single row for it in result set 3.
                        if (dr.Length == 1 && dr[0]["FSTATUS"].ToString() == ExpressStatus.Instock)
                        {
                            sql = sql + $"update T_SAL_WAYBILL set " +
                            $"FSTATUS='{WayBillStatus.Arrived}' where " +
                            $" FSTATUS='{WayBillStatus.NotArrived}' and fid={FWayBillID}; ";

                            sql2 = sql2 + $"update  t1 set t1.FEXPRESSBILL=t2.ExpressBill,t1.FEXPRESSQTY=isnull(t2.ExpressQTY,0) from T_SAL_WAYBILL_STATISTICS t1 left join " +
                                $@"(select count(FEXPRESSID) as ExpressBill,FWAYBILLID as BillId,sum(isnull(b.FQTY,1)) as ExpressQTY from T_SAL_WayBill_E a 
                                                left join T_SAL_DeliveryExpress b  on a.FEXPRESSID=b.FId group by FWAYBILLID) t2
                    on t1.FWAYBILLID=t2.BillId  where t1.FWAYBILLID={FWayBillID};";
                        }
                    }
                    // Archives each selected record before deletion. Each copy stores the deleting
                    // user id, the current server time, a retention value of 180, and the full row
                    // as an XML fragment with one row element, built by a correlated FOR XML query
                    // on the same FID.
                    sql += $@"INSERT INTO T_SAL_DELIVERYEXPRESS_DELETE
                                (
                                    FEXPRESSID, FCUSTOMERID,FEXPRESSNO, FDELETEUSERID,
                                    FDELETEDATE,FRETENTIONDAYS,FBACKUPDATA
                                )
                                SELECT
                                    FID AS FEXPRESSID,FCUSTOMERID,FEXPRESSNO,
                                    {userSession.UserId} AS FDELETEUSERID,GETDATE() AS FDELETEDATE,
                                    180 AS FRETENTIONDAYS,
                                    (SELECT * 
                                     FROM T_SAL_DELIVERYEXPRESS t2 
                                     WHERE t2.FID = t1.FID 
                                     FOR XML PATH('row'), TYPE) AS FBACKUPDATA
                                FROM T_SAL_DELIVERYEXPRESS t1
                                WHERE FID IN ({c.ids}); ";

                    // Only the main record is deleted here, and P and V rows stay. The archive
                    // insert precedes this delete in the batch, so the rows still exist when they
                    // are copied.
                    sql += $"delete T_SAL_DELIVERYEXPRESS where FID in ({c.ids});";
                    string[] idsList = c.ids.Split(',');
                    for (int i = 0; i < idsList.Length; i++)
                    {
                        // Recalculates the quantity, volume and weight totals for each id from V
                        // rows, running after the delete because sql2 is appended last.
                        sql2 = sql2 + $"update  t1 set t1.FQTY=t2.QTY,t1.FVOLUME=isnull(t2.VOLUME,0),t1.FWEIGHT=t2.Weight from T_SAL_DELIVERYEXPRESS t1 left join " +
                            $@"(select a.FEXPRESSID ,sum(isnull(a.FQTY,0)) QTY ,sum(isnull(a.FVOLUME,0)) Volume,sum(isnull(a.FWEIGHT,0)) Weight from T_SAL_DELIVERYEXPRESS_V a where FEXPRESSID={idsList[i]}  group by FEXPRESSID) t2
                    on t1.FID=t2.FEXPRESSID  where t1.FID={idsList[i]};";
                    }

                    // Executes the waybill updates, archive insert, delete and statistic updates
                    // as one batch inside the transaction.
                    conn.Execute(sql + sql2, transaction: transaction);
                    if (userSession.LoginCompany == "远航" || userSession.LoginCompany == "恒达" || userSession.LoginCompany == "北辰")
                    {
                        for (int i = 0; i < idsList.Length; i++)
                        {
                            RestoreSplitExpress(Convert.ToInt64(idsList[i]), conn, transaction);
                        }
                    }
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = 0,
                        TableName = DBTableName.DeliveryExpress,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.DelExpress,
                        Contents = $"删除到货快递{PackIds}",
                        JsonData = StringUtils.JsonToString(c),
                    }, conn, transaction);
                    logger.Info("删除到货快递：" + StringUtils.JsonToString(c));

                    // Commits only after the log write has succeeded, so archive and delete are
                    // kept or dropped together with it.
                    transaction.Commit();
                    returnValue = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnValue;
        }

        /// <summary>
        /// 校验快递ID列表只包含数字
        /// </summary>
        private static void CheckIds(string ids)
        {
            // Null or empty input passes without raising an error.
            if (string.IsNullOrEmpty(ids)) return;
            // Each comma-separated piece must parse as a long: "12,34" passes, "12,a" throws
            // naming "a", and "12,,34" throws on the empty piece.
            foreach (string id in ids.Split(','))
            {
                long value;
                // TryParse uses integer style here, so surrounding spaces and a leading sign are
                // accepted, such as " 5" or "-5".
                if (!long.TryParse(id, out value))
                {
                    throw new ArgumentException("快递ID格式不正确：" + id);
                }
            }
        }

    }
}
