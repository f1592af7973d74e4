/*
 * Keeps a waybill's derived database rows in step with its parcels and volume lines.
 * CheckedWaybill and CheckExpressStatus validate a waybill, take its warehouse from the linked
 * parcels and pick its status. UpdateFreight overwrites the fee row with the system-computed
 * freight for one login company. DeleteWayBillIneffectiveVolume, UpdateWayBillVolume and
 * UpdateWayBillGoodsName roll the volume lines up into the waybill row. InsertWayBillStatistics
 * creates the statistics row that UpdateWayBillStatistics then fills. Each method opens its own
 * connection, so none of these writes share a transaction.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 订单修改总金额以系统计算为准
        /// </summary>
        private static void UpdateFreight(UserSession userSession, WayBillModel wayBillModel)
        {
            // Only one login company gets the recalculated amounts; a null session or any other
            // company returns without touching the fee row.
            if (userSession != null && userSession.LoginCompany == "客户甲")
            {
                // The freight from CalWaybillBillingValue replaces the amounts on the existing fee row; a
                // missing, zero or negative result stops the save.
                var freightVM = CalWaybillBillingValue(wayBillModel, 3, userSession);
                if (freightVM == null || freightVM.Freight == null || freightVM.Freight <= 0) throw new Exception("运费计算失败");

                // The model only carries parameters for the update below, and payment status is
                // reset to to-be-paid along with the amounts.
                WayBillFeeDetailsModel waybillFeeModel = new WayBillFeeDetailsModel();
                waybillFeeModel.WayBillId = wayBillModel.Id;
                waybillFeeModel.ActualPayment = freightVM.Freight;
                waybillFeeModel.TotalAmount = freightVM.Freight;
                waybillFeeModel.Freight = freightVM.Freight;
                waybillFeeModel.UnitPrice = freightVM.UnitPrice;
                waybillFeeModel.ChargeVolume = freightVM.ChargeVolume;
                waybillFeeModel.PaymentStatus = PaymentStatus.TobePaid;
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (con.State == ConnectionState.Closed)
                        con.Open();
                    // Updates every fee row of the waybill and inserts none, so a waybill without
                    // a fee row is left as it was.
                    string sql = string.Format(@"update T_SAL_WAYBILL_FEE set FPAYMENTSTATUS=@PaymentStatus,FActualPayment=@ActualPayment,FTotalAmount=@TotalAmount,
                            FUnitPrice=@UnitPrice,fChargeVolume=@ChargeVolume,FFreight=@Freight
                                                    where FWAYBILLID=@WayBillId ");
                    int count = con.Execute(sql, waybillFeeModel);
                }
            }
        }
        /// <summary>
        /// 检查快递状态，设置运单仓库及运单状态
        /// </summary>
        public static void CheckExpressStatus(List<WayBillExpressModel> ExpressCollection, UserSession userSession, ref WayBillModel wayBillModel)
        {
            // Stays null when no parcels are given, in which case the waybill status is not
            // changed.
            string waybillStatus = null;
            //从数据库获取快递信息
            if (ExpressCollection != null && ExpressCollection.Count > 0)
            {
                List<long?> ExpressIds = ExpressCollection.Select(a => a.ExpressId).ToList();
                if (ExpressIds != null && ExpressIds.Count > 0)
                {
                    using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        if (con.State == ConnectionState.Closed)
                            con.Open();
                        string sql = string.Format(@"select FExpressNO ExpressNO ,FSTATUS Status,isnull(FISORDER,'') IsOrder ,isnull(FStockId,0) StockId from T_SAL_DELIVERYEXPRESS where FID in @Ids");
                        // Dapper expands the list into the IN clause; ids with no matching row
                        // simply produce fewer results.
                        var expressList = con.Query<ExpressModel>(sql, new { Ids = ExpressIds }).ToList();
                        List<string> status = expressList.Select(item => item.Status).ToList();
                        List<string> isOrders = expressList.Select(item => item.IsOrder).ToList();
                        List<string> stockIds = expressList.Select(item => item.StockId.ToString()).ToList();
                        // The warehouse check runs before the duplicate and in-stock checks, so a
                        // mixed-warehouse error wins. A missing warehouse reads as 0. If no parcel
                        // row is found, the distinct list is empty and the mixed-warehouse
                        // exception is thrown as well.
                        if (stockIds != null)
                        {
                            stockIds = stockIds.Distinct().ToList();
                            if (stockIds.Count == 1)
                            {
                                wayBillModel.STOCKID = Convert.ToInt32(stockIds[0]);
                            }
                            else
                            {
                                throw new Exception(string.Format("不同仓库的快递包裹不能申请打包！"));
                            }
                        }
                        List<string> appliedExpressNos = new List<string>();
                        List<string> notInStockExpressNos = new List<string>();

                        foreach (var item in expressList)
                        {

                            // A parcel whose order flag already marks it as applied for shipment
                            // cannot be packed into another waybill.
                            if (item.IsOrder == ExpressStatus.ApplyforShipment)
                            {
                                appliedExpressNos.Add(item.ExpressNO);
                            }
                            // The in-stock requirement applies only to two login companies; for
                            // others, parcels still waiting may be packed.
                            if (item.Status != ExpressStatus.Instock && (userSession.LoginCompany == "客户乙" || userSession.LoginCompany == "客户丙"))
                            {
                                notInStockExpressNos.Add(item.ExpressNO);
                            }
                        }
                        // All offending parcel numbers are collected first, so one exception names
                        // all of them, e.g. "A1,A2".
                        if (appliedExpressNos != null && appliedExpressNos.Count > 0)
                        {
                            throw new Exception(string.Format("单号{0}已申请打包，不能重复申请打包！", string.Join(",", appliedExpressNos.ToArray())));
                        }
                        if (notInStockExpressNos != null && notInStockExpressNos.Count > 0)
                        {
                            throw new Exception(string.Format("单号{0}未入库，不能申请打包！", string.Join(",", notInStockExpressNos.ToArray())));
                        }
                        //根据快递信息判断是否需要改变运单信息
                        if (!status.Contains(ExpressStatus.Waitstock))
                        {
                            waybillStatus = WayBillStatus.Arrived;

                            if (userSession.LoginCompany == "客户乙" || userSession.LoginCompany == "客户丙")
                            {
                                waybillStatus = WayBillStatus.WaitSip;
                            }
                        }
                        else if (status.Contains(ExpressStatus.Waitstock))
                        {
                            waybillStatus = WayBillStatus.NotArrived;
                        }
                    }
                    //赋值运单状态
                    if (!string.IsNullOrWhiteSpace(waybillStatus))
                    {
                        wayBillModel.Status = waybillStatus;
                    }
                }
            }
        }

        ///默认插入运单统计表，避免统计表中没有时前台查询报错
        public static void InsertWayBillStatistics(long FID)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (con.State == ConnectionState.Closed)
                        con.Open();
                    // The insert runs only when no row exists for the id, so repeated calls leave
                    // a single row.
                    con.Execute(
@"insert T_SAL_WAYBILL_STATISTICS(FWAYBILLID) select @ID where not exists(select FWAYBILLID from T_SAL_WAYBILL_STATISTICS where FWAYBILLID=@ID)", new { ID = FID });
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public static void BatchInsertWayBillStatistics(List<long> WaybillIds)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (con.State == ConnectionState.Closed)
                        con.Open();
                    string InsertSql = "";
                    foreach (var item in WaybillIds)
                    {
                        // Builds one batch with a guarded insert per id; a duplicate id in the
                        // list sees the row inserted earlier in the same batch and adds nothing.
                        InsertSql += string.Format(@"insert T_SAL_WAYBILL_STATISTICS(FWAYBILLID) select {0} 
                                    where not exists(select FWAYBILLID from T_SAL_WAYBILL_STATISTICS where FWAYBILLID = {0});", item);
                    }
                    con.Execute(InsertSql);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 检查保存的运单的必要条件是否为空
        /// </summary>
        private static WayBillModel CheckedWaybill(WayBillModel wayBillModel, UserSession userSession)
        {
            // A null or non-positive id counts as not selected.
            if (wayBillModel.CompanyId == null || wayBillModel.CompanyId <= 0)
            {
                throw new Exception("请选择运单所属公司");
            }
            if (wayBillModel.PortId == null || wayBillModel.PortId <= 0)
            {
                throw new Exception("请选择目的地");
            }

            //运单标识区分
            if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany)
               && userSession.LoginCompany == "客户丁" && !string.IsNullOrWhiteSpace(wayBillModel.Marks))
            {
                SupportInfoModel port = CommonCache.GetSupportInfoById(Convert.ToInt64(wayBillModel.PortId));

                if (port != null && port.Number != "MY")
                {
                    wayBillModel.Marks = port.Number + "-" + wayBillModel.Marks;
                }
            }
            return wayBillModel;
        }

        public static void UpdateWayBillStatistics(long FID)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (con.State == ConnectionState.Closed)
                        con.Open();
                    // Counts a waybill's parcels and sums their quantities, with a null or zero
                    // quantity counted as 1. For example, quantities 0, 2 and null give a count of
                    // 3 and a quantity of 4. A waybill with no parcels gets a null count and
                    // quantity 0. Only an existing statistics row is updated.
                    con.Execute(
@"update  t1 set t1.FEXPRESSBILL=t2.ExpressBill,t1.FEXPRESSQTY=isnull(t2.ExpressQTY,0) from T_SAL_WAYBILL_STATISTICS t1 left join 
                    (select count(FEXPRESSID) as ExpressBill,FWAYBILLID as BillId,sum(case when isnull(b.FQTY,0)=0 then 1 else b.FQTY end) as ExpressQTY from T_SAL_WayBill_E a 
                                                left join T_SAL_DeliveryExpress b  on a.FEXPRESSID=b.FId group by FWAYBILLID) t2
                    on t1.FWAYBILLID=t2.BillId  where t1.FWAYBILLID=@ID", new { ID = FID });
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static void UpdateWayBillGoodsName(long FID)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (con.State == ConnectionState.Closed)
                        con.Open();
                    string sql = "";
                    // When no volume line has a goods name, the waybill's goods name is left
                    // untouched rather than cleared.
                    sql = string.Format(@"select FGOODSNAME from T_SAL_WAYBILL_V where FWAYBILLID={0} and Isnull(FGOODSNAME,'')<>''", FID);
                    var Goodlist = con.Query<string>(sql).ToList();
                    if (Goodlist != null && Goodlist.Count > 0)
                    {
                        // Each distinct non-empty goods name appears once, joined with commas by
                        // FOR XML PATH. STUFF drops the leading comma. The result is cut to 2000
                        // characters, e.g. lines shoes, bags, shoes give bags and shoes once each.
                        sql = string.Format(@"update t1 set t1.FGOODSNAME= LEFT(isnull( GoodsName,''), 2000) from T_SAL_WAYBILL t1 left join 
                                                    (select t3.FWAYBILLID,  STUFF((select ',' + t1.FGOODSNAME from T_SAL_WAYBILL_V t1
                                                 where t1.FWAYBILLID = t3.FWAYBILLID and  isnull(FGOODSNAME,'')<>'' group by t1.FGOODSNAME for xml path('')),1,1,'') as GoodsName
                                                from T_SAL_WAYBILL_V t3  group by t3.FWAYBILLID )  t2 on t1.FID =t2.FWAYBILLID  where t1.FID=@Id  ");
                        con.Execute(sql, new { Id = FID });
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        public static void DeleteWayBillIneffectiveVolume(long WaybillId, long FID)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (con.State == ConnectionState.Closed)
                        con.Open();
                    string sql = "";
                    // Removes the waybill's other volume lines only when length, width and height
                    // are all null or not positive. A line with length 10 and zero width and
                    // height is kept, and the line FID is never deleted.
                    sql = string.Format(@"delete  T_SAL_WAYBILL_V where FWAYBILLID={0} and FID<>{1} and isnull(FLENGTH,0)<=0 and isnull(FWIDTH,0)<=0 and isnull(FHEIGHT,0)<=0", WaybillId, FID);
                    con.Execute(sql);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 更新运单体积
        /// </summary>
        public static void UpdateWayBillVolume(long FID, UserSession userSession)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {


                    // For three login companies, a line flagged as full volume counts as one piece
                    // whatever its quantity. For example, quantities 5 flagged and 2 unflagged
                    // give FQTY 3, where the other branch gives 7.
                    if (userSession.LoginCompany == "客户戊" || userSession.LoginCompany == "客户己" ||
                        userSession.LoginCompany == "客户庚")
                    {
                        //如果选中的是满立方进行计算
                        con.Execute(@"update t1 set FQTY=ISNULL((select SUM(case when e.FISFULLVOLUME=1 then 1 else e.FQTY end) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select Convert(decimal(23,3), SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new { Id = FID });
                    }
                    else
                    {
                        //快递资料中分泡重货计算体积
                        con.Execute(@"update t1 set FQTY=ISNULL((select SUM(e.FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select Convert(decimal(23,3), SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new { Id = FID });

                    }

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
