/*
 * Moves a batch of deliveries to the recycle bin by deleting them and their detail rows in one
 * transaction. The comma-separated ids are first cleaned by ToSafeIdList. One batched query then
 * returns four result sets, which decide whether the request is refused, which waybills to update
 * and which express numbers to log. Refusals throw before any write. Otherwise the deletes and
 * recounts run in one Execute, split deliveries may be restored, and the log is written on the
 * same transaction before commit.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using MIROVIA.Services.LY.DAL.ToolClass;

using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using log4net;
using Newtonsoft.Json;
using System.Dynamic;
using System.Data.Common;
using System.Web;

namespace MIROVIA.Services.LY.DAL
{
   public partial class ExpressDALHelper
   {
        #region t=18 快递->移动到回收站
        /// <summary>
        /// 快递->移动到回收站
        /// </summary>
        public static bool BachMoveExpressToRecycleBin(UserSession userSession, ToolClass.Conditions c)
        {
            bool result = false;
            IDbTransaction trans = null;
            try
            {
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (con.State == ConnectionState.Closed)
                        con.Open();
                    //开启事物
                    trans = con.BeginTransaction();

                    // Only entries that parse as long remain, which is what lets the ids be placed
                    // directly into the IN lists below.
                    string ids = ToSafeIdList(c.ids);

                    //快递关联国际代购订单的时候不能删除
                    string exists = " select b.订单号 from T_SAL_DELIVERYEXPRESS a left join 订单表 b on a.订单表GUID=b.FGUID where a.FID in(" + ids + ") and a.订单表GUID is not null and a.订单表GUID!='';";
                    // Second set: selected deliveries already on a waybill, or whose status is
                    // neither Waitstock nor Instock.
                    exists += "select FID as Id,FEXPRESSNO as ExpressNO from T_SAL_DELIVERYEXPRESS where (FID  in (select FEXPRESSID from T_SAL_WAYBILL_E where FEXPRESSID in(" + ids + ")) or FSTATUS not in('" + ExpressStatus.Waitstock + "','" + ExpressStatus.Instock + "') ) and  FID in(" + ids + ");";
                    // Third set: distinct status and waybill pairs of the other deliveries that
                    // share a waybill with the selected ones.
                    exists += "select  FSTATUS , FWAYBILLID from T_SAL_DELIVERYEXPRESS a left join T_SAL_WAYBILL_E b on a.FId=b.FEXPRESSID where FWAYBILLID in  (select FWAYBILLID from  T_SAL_WAYBILL_E  where FEXPRESSID in(" + ids + ")) and a.FId not in(" + ids + ") group by  FStatus , FWAYBILLID ;";
                    // Fourth set: the selected express numbers, read before deletion so the log
                    // can still name them.
                    exists += " select a.FEXPRESSNO ExpressNO from T_SAL_DELIVERYEXPRESS a  where a.FID in(" + ids + ")  ;";


                    // Tables are read by position, so the order of the four statements must stay
                    // as built.
                    DataSet ds = SqlHelper.Query(exists);
                    DataTable tableHasOrder = ds.Tables[0];
                    DataTable tableNotDelete = ds.Tables[1];
                    DataTable table3 = ds.Tables[2];
                    DataTable tableExpressDLL = ds.Tables[3];

                    string hasOrder = "";
                    string notDelete = "";
                    string haveDL = "";
                    string sql = "";
                    string sqlsb = "";
                    for (int i = 0; i < tableHasOrder.Rows.Count; i++)
                    {
                        hasOrder += tableHasOrder.Rows[i][0].ToString() + ",";
                    }
                    // Any row with an order number decides the refusal. The message lists
                    // every row's order number.
                    if(tableHasOrder.Rows.Cast<DataRow>().Any(r => !string.IsNullOrWhiteSpace(r["订单号"].ToString())))
                    {
                        throw new Exception("选中的快递已关联代购订单" + hasOrder + "（代购订单号），请先在代购订单中删除！");
                    }
                    for (int i = 0; i < tableNotDelete.Rows.Count; i++)
                    {
                        notDelete += tableNotDelete.Rows[i]["ExpressNO"].ToString() + ",";
                    }
                    // A single blocking row refuses the whole batch, and the message lists every
                    // express number from the second set.
                    if (notDelete != "")
                    {
                        throw new Exception("快递单号：" + notDelete + " 不能删除，只有待入库和已入库状态，并且未下单的快递可以删除，请检查！");
                    }
                    for (int i = 0; i < tableExpressDLL.Rows.Count; i++)
                    {
                        haveDL += tableExpressDLL.Rows[i][0].ToString() + ",";
                    }

                    //更新分运单快递件数和快递票数
                    sql = "";
                    for (int i = 0; i < table3.Rows.Count; i++)
                    {      
                        string waybilldID = table3.Rows[i]["FWAYBILLID"].ToString();
                        DataRow[] drsb = table3.Select(" FWAYBILLID ="+ waybilldID);
             

                        // The third set is grouped by status and waybill, so a single match means
                        // all remaining deliveries on that waybill share one status. Rows
                        // (Instock,5) alone move waybill 5 from NotArrived to Arrived, while
                        // (Instock,5) with (Waitstock,5) give two matches and change nothing.
                        if (drsb.Length==1 &&  drsb[0]["FSTATUS"].ToString() == ExpressStatus.Instock)
                        {
                            sql = sql + "update T_SAL_WAYBILL set FSTATUS='" + WayBillStatus.Arrived + "' where  FSTATUS='" + WayBillStatus.NotArrived + "' and fid=" + waybilldID + "; ";
                            // The recount treats a delivery with a null FQTY as one piece.
                            sqlsb = sqlsb + @"update  t1 set t1.FEXPRESSBILL=t2.ExpressBill,t1.FEXPRESSQTY=isnull(t2.ExpressQTY,0) from T_SAL_WAYBILL_STATISTICS t1 left join 
                    (select count(FEXPRESSID) as ExpressBill,FWAYBILLID as BillId,sum(isnull(b.FQTY,1)) as ExpressQTY from T_SAL_WayBill_E a 
                                                left join T_SAL_DeliveryExpress b  on a.FEXPRESSID=b.FId group by FWAYBILLID) t2
                    on t1.FWAYBILLID=t2.BillId  where t1.FWAYBILLID=" + waybilldID + ";";

                        }

                      
                    }
                    // Deletes go into sql and recounts into sqlsb, and sql runs first in the
                    // combined Execute, so the recounts see the data after deletion.
                    sql = sql + "delete T_SAL_DELIVERYEXPRESS  where FID  in(" + ids + ");";
                    sql += "delete T_SAL_DELIVERYEXPRESS_P where FEXPRESSID in(" + ids + ");"; 
                    sql += " delete T_SAL_DELIVERYEXPRESS_V where FEXPRESSID in(" + ids + ");";

                    string[] expressids = ids.Split(',');
                    for (int i = 0; i < expressids.Length; i++)
                    { 
                        // Recomputes quantity, volume and weight for each id from its volume
                        // detail rows. For example, detail FQTY values 2 and 3 give FQTY 5.
                        sqlsb = sqlsb + @"update  t1 set t1.FQTY=t2.QTY,t1.FVOLUME=isnull(t2.VOLUME,0),t1.FWEIGHT=t2.Weight from T_SAL_DELIVERYEXPRESS t1 left join 
                    (select a.FEXPRESSID ,sum(isnull(a.FQTY,0)) QTY ,sum(isnull(a.FVOLUME,0)) Volume,sum(isnull(a.FWEIGHT,0)) Weight from T_SAL_DELIVERYEXPRESS_V a where FEXPRESSID=" + expressids[i] + @"  group by FEXPRESSID) t2
                    on t1.FID=t2.FEXPRESSID  where t1.FID=" + expressids[i] + ";";

                    }

                    con.Execute(sql+sqlsb,null,trans);

                    //有移动仓的情况
                    if (userSession.LoginCompany== "志通" || userSession.LoginCompany == "中运" || userSession.LoginCompany == "六象")
                    {
                        for (int i=0;i< expressids.Length;i++)
                        {
                            long ReturnValue = RestoreSplitExpress(Convert.ToInt64(expressids[i]),con,trans);
                        }
                      
                    }

                    // The log shares the commit, and haveDL holds the express numbers that were
                    // read before the delete.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = userSession.UserId,
                        BillId = 0,
                        TableName = DBTableName.DeliveryExpress,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.DelExpress,
                        Contents = string.Format("删除到货快递{0}", haveDL),
                        JsonData = StringUtils.JsonToString(c)
                    }, con, trans);
                    logger.Info("删除到货快递：" + StringUtils.JsonToString(c));
                    //当所有操作都执行成功，则执行commit()方法提交事务
                    trans.Commit();
                    // result is set only after a successful commit. Failures leave through the
                    // rethrown exception.
                    result = true;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Keeps only the comma-separated entries that parse as long, after trimming, and writes
        /// each back in canonical form. A null input gives an empty string. For example, " 12,abc,
        /// 007" becomes "12,7".
        /// </summary>
        private static string ToSafeIdList(string ids)
        {
            List<string> safeIds = new List<string>();
            foreach (string id in (ids ?? "").Split(','))
            {
                long value;
                if (long.TryParse(id.Trim(), out value))
                {
                    safeIds.Add(value.ToString());
                }
            }
            return string.Join(",", safeIds);
        }


        #endregion
    }
}
