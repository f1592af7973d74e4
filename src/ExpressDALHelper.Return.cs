/*
 * Undoes the packing of one express parcel into a waybill, inside a single SQL transaction.
 * ReturnExpress reads the other parcels that share the parcel's waybill through T_SAL_WAYBILL_E.
 * It refuses the return once freight is set, then removes the parcel's volume row and recomputes
 * the waybill totals. It moves the waybill status according to the other parcels' shared status,
 * then clears the parcel's order flag, reverts its status and drops its link rows. It writes a log
 * entry and commits, and only after the commit refreshes the waybill's sub-orders and statistics.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// 退回快递
        /// </summary>
        /// <param name="expressModel"></param>
        /// <returns></returns>
        public static bool ReturnExpress(UserSession userSession, ExpressModel expressModel)
        {
            // The catch block rethrows, so the method either returns true or throws; false is
            // never returned.
            bool returnFlag = false;
            IDbTransaction transaction = null;

            try
            {
                // Both checks run before any connection is opened, so bad input costs no database
                // work.
                if (expressModel == null) throw new Exception("传入的参数不允许为空！");
                if (expressModel.Id == null || expressModel.Id < 1) throw new Exception("传入的参数必须包含Id！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    string sql = "";
                    #region 获取该运单的输运单


                    // Returns the other parcels (a.FId <> @ExpressId) on every waybill this parcel
                    // is linked to, with their status and the waybill's payment and status.
                    // DISTINCT over the four columns means two parcels with the same status on one
                    // waybill give one row.
                    sql = $"select Distinct a.FStatus as Status, b.FWAYBILLID as WayBillId,c.FPAYMENTStatus PaymentStatus,d.FSTATUS WaybillStatus from T_SAL_DELIVERYEXPRESS a left join T_SAL_WAYBILL_E b on a.FId=b.FEXPRESSID\r\n" +
                           "                                             left join T_SAL_WAYBILL_FEE c on b.FWAYBILLID= c.FWAYBILLID \r\n                                             left join T_SAL_WAYBILL d on d.FId=b.FWAYBILLID\r\n" +
                           $"                            where b.FWAYBILLID in (select FWAYBILLID from  T_SAL_WAYBILL_E  where FEXPRESSID=@ExpressId) and a.FId<>@ExpressId "; ;

                    // The list is empty when the parcel is alone on its waybill or not linked. In
                    // that case no totals are recomputed, no waybill status changes and
                    // firstWayBillId stays 0.
                    List<dynamic> wayBillList = conn.Query<dynamic>(sql, new { ExpressId = expressModel.Id }, transaction).ToList();
                    long wayBillId = 0;
                    long firstWayBillId = 0;
                    if (wayBillList != null && wayBillList.Count > 0)
                    {
                        // Only the first row's payment status is checked. An empty value or
                        // updatedFreight lets the return continue; any other value aborts before
                        // anything is written.
                        string status = wayBillList[0].PaymentStatus;
                        if (!string.IsNullOrWhiteSpace(status) && status!=PaymentStatus.updatedFreight)
                        {
                            throw new Exception("已设置运费运单不可回退快递");
                        }
                        //获取该快递的输运单，快递的体积重量应等于（单个运单的重量=单个运单中快递的重量总计+输单的重量）
                        firstWayBillId = Convert.ToInt64(wayBillList[0].WayBillId);
                        if (firstWayBillId > 0)
                        {//重量计算过后，还剩余的重量也应该计入到输单的重量
                            // Volume is the product of the three dimensions divided by 1,000,000;
                            // for example, 50×40×30 gives 60000/1000000 = 0.06.
                            string sqlNew = "  select FWEIGHT Weight,FLENGTH*FWIDTH*FHEIGHT/1000000 Volume from T_SAL_DELIVERYEXPRESS_V  where FExpressId='" + expressModel.Id + "'";
                          

                            ExpressVModel model = conn.QueryFirstOrDefault<ExpressVModel>(sqlNew, null, transaction);
                       

                            // The row only gates the next step: when the parcel has no volume row,
                            // its waybill line is not deleted and the totals are not recomputed.
                            if (model != null)
                            {
                                // The delete must come first so the following sums exclude this
                                // parcel. ISNULL(SUM,0) writes 0 rather than NULL when no lines
                                // remain.
                                sqlNew = "delete T_SAL_WAYBILL_V where FEXPRESSNUMBER=(select FExpressNO from T_SAL_DELIVERYEXPRESS where FId=" + expressModel.Id + ") and FWAYBILLID=" + Convert.ToInt64(wayBillList[0].WayBillId) + ";";
                                sqlNew += " update T_SAL_WAYBILL set " +
                                                               " FWEIGHT=(select ISNULL(SUM(FWEIGHT),0) from T_SAL_WAYBILL_V where FWAYBILLID=" + Convert.ToInt64(wayBillList[0].WayBillId) + ")," +
                                                               " FVOLUME=(select ISNULL(SUM(FVOLUME),0) from T_SAL_WAYBILL_V where FWAYBILLID=" + Convert.ToInt64(wayBillList[0].WayBillId) + ")," +
                                                               " FQTY=(select ISNULL(SUM(FQTY),0) from T_SAL_WAYBILL_V where FWAYBILLID=" + Convert.ToInt64(wayBillList[0].WayBillId) + ")" +
                                                               " where fid=" + Convert.ToInt64(wayBillList[0].WayBillId) + ";";
                              
                                conn.Execute(sqlNew, null, transaction);
                            }
                        }
                    }
                    #endregion
                    #region 回退运单状态信息
                    // Count == 1 means every other parcel on the waybill shares one status. When
                    // that status is Instock, the waybill moves from NotArrived to Arrived.
                    if (wayBillList != null && wayBillList.Count == 1 && wayBillList[0].Status == ExpressStatus.Instock)
                    {
                        //实际上是站点处理才会出现将最小状态只有这一个快递的情况，运单状态一定是待到件的或者已到件
                        //可能存在是没有运输状态的快递回退的
                        wayBillId = Convert.ToInt64(wayBillList[0].WayBillId);
                        // The FSTATUS=@NotArrived filter makes this a no-op for a waybill in any
                        // other status.
                        sql = string.Format(@"update T_SAL_WAYBILL set FSTATUS=@Status where FId=@WayBillId and FSTATUS=@NotArrived");
                        conn.Execute(sql, new { Status = WayBillStatus.Arrived, WayBillId = wayBillList[0].WayBillId, NotArrived = WayBillStatus.NotArrived }, transaction);

                    }
                    else
                    {
                        // When the remaining parcels are all FinishPacking, the waybill is rolled
                        // back only from InProcess, NotArrived or Arrived.
                        if (wayBillList != null && wayBillList.Count == 1 && wayBillList[0].Status == ExpressStatus.FinishPacking)
                        {
                            string StatusExp = wayBillList[0].WaybillStatus;
                            if (!string.IsNullOrWhiteSpace(StatusExp) && (StatusExp == WayBillStatus.InProcess || StatusExp == WayBillStatus.NotArrived || StatusExp == WayBillStatus.Arrived))
                            {
                                wayBillId = Convert.ToInt64(wayBillList[0].WayBillId);
                                string sqlExSel = $"select ShippingMethodNumber,CompanyID from V_SAL_WAYBILL where Id={wayBillId.ToString()};";
                                // Reads the shipping method of the waybill from the view, inside
                                // the same transaction.
                                dynamic row = conn.Query<dynamic>(sqlExSel, null, transaction, true).FirstOrDefault();
                                string wayBillShipStatus = "";
                                string wayBillShipId = row.ShippingMethodNumber;
                                // For ship method "XB" the status written is WaitCabinet, except
                                // for three login companies where it is WaitSip; other methods
                                // get WaitSip, or WaitMeasured for three other companies.
                                if (wayBillShipId == "XB")
                                {
                                    wayBillShipStatus = WayBillStatus.WaitCabinet;
                                    if (userSession.LoginCompany == "symelia" || userSession.LoginCompany == "zentano" || userSession.LoginCompany == "eltalin")
                                    {
                                        wayBillShipStatus = WayBillStatus.WaitSip;
                                    }
                                }
                                else
                                {
                                    wayBillShipStatus = WayBillStatus.WaitSip;
                                    if (userSession.LoginCompany == "melbenia" || userSession.LoginCompany == "taltefen" || userSession.LoginCompany == "syterex")
                                    {
                                        wayBillShipStatus = WayBillStatus.WaitMeasured;
                                    }
                                }
                               
                                sql = string.Format(@"update T_SAL_WAYBILL set FSTATUS=@Status where FId=@WayBillId and FSTATUS<>@Shipped");
                                // The per-ship-method status computed above is written; a shipped
                                // waybill is left unchanged.
                                conn.Execute(sql, new { Status = wayBillShipStatus, WayBillId = wayBillList[0].WayBillId, Shipped = WayBillStatus.Shipped }, transaction);

                            }
                        }
                    }


                    #endregion
                    #region 更新快递状态
                    //快递状态至为已入库，清除FISORDER的信息，删除输运单关联表信息
                    sql = "update T_SAL_DELIVERYEXPRESS set FISORDER=''where FID=@Id;";
                    // FISORDER is cleared unconditionally, whatever the parcel's current status.
                    conn.Execute(sql, new { Id = expressModel.Id }, transaction);


                    // Only a FinishPacking parcel returns to Instock. The link rows are deleted in
                    // every case, which is why the query above had to run first.
                    sql = " update T_SAL_DELIVERYEXPRESS set FSTATUS=@Status where FID=@Id and FSTATUS=@FinishPacking; \r\n" +
                                                         "                                            delete T_SAL_WAYBILL_E where FEXPRESSID=@Id  ;";
                        conn.Execute(sql, new { Status = ExpressStatus.Instock, Id = expressModel.Id, FinishPacking = ExpressStatus.FinishPacking }, transaction);

                     

                    #endregion
                    // Re-reads the parcel through the view in the same transaction, so it sees the
                    // updates made above.
                    sql = string.Format(@"select  Id,ExpressNO,STATUS from V_SAL_DELIVERYEXPRESS where Id=@Id  ;");
                    ExpressModel  expressModel2 = conn.QueryFirstOrDefault<ExpressModel>(sql, new { Id = expressModel.Id }, transaction);
                    // Only these two login companies get the volume sync. It runs inside the
                    // transaction, so a failure there rolls back the whole return.
                    if (expressModel2 != null && (userSession.LoginCompany == "gartemex" || userSession.LoginCompany == "lorrevik") )
                    {
                        SyncExpressToWayvillVolume(expressModel2.ExpressNO.ToString(), conn, transaction, userSession);
                    }

                    //操作记录 
                    CommonDALHelper.WriteOperateLog(new MIROVIA.Services.LY.Model.OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = expressModel.Id,
                        TableName = DBTableName.DeliveryExpress,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.DelExpress,
                        Contents = string.Format("退回到货快递{0}", expressModel.ExpressNO),
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(expressModel)

                    }, conn, transaction);

                    // Everything above commits or fails together. The calls after this point run
                    // after the commit, so if they throw, the return stays saved while the
                    // exception still reaches the caller.
                    transaction.Commit();

                    // Logs both the input model and the other parcels found, after the commit has
                    // succeeded.
                    logger.Info("退回快递成功，参数：" + Newtonsoft.Json.JsonConvert.SerializeObject(expressModel) + "运单信息：" + Newtonsoft.Json.JsonConvert.SerializeObject(wayBillList));
                    if (firstWayBillId > 0)
                    {
                        // firstWayBillId was captured before the link rows were deleted, so the
                        // refresh still targets the waybill the parcel left.
                        WayBillDALHelper.UpdateSubOrder(Convert.ToInt64(firstWayBillId), userSession);
                        WayBillDALHelper.UpdateWayBillStatistics(Convert.ToInt64(firstWayBillId));
                    }
                    returnFlag = true;


                }
            }
            catch (Exception ex)
            {
                // Any failure before the commit leaves the transaction uncommitted, and the using
                // block disposes the connection.
                throw ex;
            }

            return returnFlag;
        }
    }
}
