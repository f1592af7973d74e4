/*
 * Keeps a waybill's sub-order rows in T_BD_KERRY in step with its package quantities, and sets the
 * tracking number on a single sub-order row. UpdateSubOrder reads the waybill's package rows
 * together with a count of existing sub-orders. It rebuilds one sub-order per package unit unless
 * any sub-order already has a tracking number. ChangeSubOrderTrackNO checks that a new tracking
 * number is unique, then updates it and writes an operation log inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Dapper;
using Newtonsoft.Json;
using System.Data;
namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        public static void UpdateSubOrder(long WaybillID, UserSession userSession)
        {
            try
            {
                // Only sessions from the three listed login companies get sub-orders; every other
                // session returns without touching the database.
                if (userSession.LoginCompany != "KEC" && userSession.LoginCompany != "天齐" && userSession.LoginCompany != "润峯")
                {
                    return;
                }
                using (SqlConnection tmpConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //更新订单子单数量
                    string sql = string.Format(@"select t1.FId Id, FQTY QTY,isnull(sCount,0) sCount,t1.FWAYBILLID WaybillID,isnull(FTRACKINGNUMBER,'') TrackingNumber from T_SAL_WAYBILL_V t1 
                                left join (select count(FId) sCount,FWAYBILLID,MAX(FTRACKINGNUMBER) FTRACKINGNUMBER from T_BD_KERRY group by FWAYBILLID) 
                                t2 on t2.FWAYBILLID=t1.FWAYBILLID  where t1.FQTY >0 and t1.FWAYBILLID=@Id");
                    // The left join aggregates T_BD_KERRY per waybill, so sCount and
                    // TrackingNumber are the same on every returned package row. sCount is the
                    // existing sub-order count, and TrackingNumber is the largest tracking number
                    // among them.
                    var WayBillDataList = tmpConn.Query<dynamic>(sql,new { Id = WaybillID }).ToList();
                    // This delete statement is reused both in the empty case below and in the
                    // rebuild further down.
                    sql = string.Format(@"delete T_BD_KERRY where FWAYBILLID=@Id;");
                    // When no package row has a positive quantity, any existing sub-orders for the
                    // waybill are removed.
                    if (WayBillDataList == null || WayBillDataList.Count <= 0)
                    {
                        tmpConn.Execute(sql,new { Id = WaybillID });
                        return;
                    }

                    //添加子单数据
                    List<WayBillSubOrderModel> WaySubList = new List<WayBillSubOrderModel>();
                    // Because TrackingNumber is a waybill-wide MAX, this list is non-empty as soon
                    // as any one sub-order has a tracking number.
                    var existSubList = WayBillDataList.Where(i => !string.IsNullOrWhiteSpace(i.TrackingNumber)).ToList();

                    if (existSubList != null && existSubList.Count > 0)
                    {
                        ///如果存在记录已经产生了服务商单号，就不重新更换waybillid 对应的子单明细了
                        return;
                    }
                    bool isNoneTrackingNumber = false;
                    int cnt = 0;
                    for (int i = 0; i < WayBillDataList.Count; i++)
                    {
                        cnt += Convert.ToInt32(WayBillDataList[i].QTY);
                    }


                    // Rows are rebuilt only when the quantity total differs from the existing
                    // sub-order count. For example, packages with QTY 2 and 1 give cnt 3, and
                    // existing sCount 3 leaves the table unchanged.
                    if (cnt != Convert.ToInt32(WayBillDataList[0].sCount))
                    {
                        isNoneTrackingNumber = true;
                    }
                    foreach (var item in WayBillDataList)
                    {
                        int i = 0;
                        while (i < Convert.ToInt32(item.QTY))
                        {
                            WayBillSubOrderModel model = new WayBillSubOrderModel();
                            // The sequence number runs across all packages. For waybill 500 with
                            // QTY 2 and 1, this gives 500-1 and 500-2 for the first package and
                            // 500-3 for the second.
                            int sn = WaySubList.Count + 1;
                            model.PackageId = item.Id;
                            model.WaybillId = WaybillID;
                            model.ReferenceNumber = WaybillID.ToString() + "-" + sn.ToString();
                            WaySubList.Add(model);

                            i++;
                        }
                    }
                    if (isNoneTrackingNumber)
                    {
                        // Old rows are deleted before the new ones are inserted. Dapper runs the
                        // insert once per list element.
                        tmpConn.Execute(sql, new { Id = WaybillID });
                        sql = string.Format(@"insert T_BD_KERRY (FWAYBILLID,FREFERENCENUMBER,FPACKAGEID) values(@WaybillId,@ReferenceNumber,@PackageId);");
                        tmpConn.Execute(sql, WaySubList);

                    }

                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public static bool ChangeSubOrderTrackNO(UserSession userSession, WayBillModel wayBillModel)
        {
            bool flag = false;
            IDbTransaction tran = null;
            try
            {
                // Id here is the FID of a single sub-order row, not of the waybill.
                if (wayBillModel == null || wayBillModel.Id == null || wayBillModel.Id < 1)
                {
                    throw new Exception("传入的参数不对，订单Id不允许为空！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();

                    string sql = "";
                    //判断是否有重复的单号
                    if (!string.IsNullOrWhiteSpace(wayBillModel.TrackNO))
                    {
                        // Blank tracking numbers are not counted, and the row being edited is
                        // excluded, so saving its own current number again passes.
                        sql = string.Format(@"select count(1) as cnt from T_BD_KERRY where isnull(FTRACKINGNUMBER,'')<>'' and FTRACKINGNUMBER=@TrackNO and FID<>@Id");
                        int validateCnt = conn.QueryFirstOrDefault<int>(sql, new { TrackNO = wayBillModel.TrackNO, Id = wayBillModel.Id }, tran);
                        if (validateCnt > 0)
                        {
                            throw new Exception("服务商单号已经被使用，请重新录入！");
                        }
                    }

                    // An empty TrackNO skips the duplicate check and is written as given, clearing
                    // the number.
                    sql = string.Format(@"update T_BD_KERRY set FTRACKINGNUMBER=@TrackNO where FID = @Id;");
                    int cnt = conn.Execute(sql,
                        new { TrackNO = wayBillModel.TrackNO, ModifierID = userSession.UserId, Id = wayBillModel.Id }, tran);
                    flag = cnt > 0;
                    if (flag)
                    {
                        // The log uses the same connection and transaction, so it is committed
                        // together with the update.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = wayBillModel.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "修改子单服务单号",
                            Contents = $"运单子单{wayBillModel.Id}服务单号更改",
                            JsonData = JsonConvert.SerializeObject(wayBillModel)
                        }, conn, tran);
                    }

                    tran.Commit();
                    flag = true;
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
