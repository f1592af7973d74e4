/*
 * Provides two transactional waybill operations that run through Dapper on a fresh SqlConnection.
 * The first rebuilds one waybill's confirmed-volume rows from its volume rows and then refreshes
 * the waybill's confirmed volume and weight totals. The second marks a batch of waybills as
 * processed. It checks that the batch shares one in-process status and one shipping method, and
 * picks the next status from the login company and the shipping method. It rejects the batch while
 * any linked express still waits for stock-in, then updates the waybills and their expresses and
 * writes an operation log. In each method every write shares one transaction, and the transaction
 * is committed only after the last step.
 */
using Dapper;
using System;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Runtime.Remoting.Contexts;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 复制 运单体积
        /// 2023-07-24 运单明细 复制 同体积
        /// </summary>
        /// <returns>执行状态</returns>
        public static bool CopyWayBillVolume(UserSession userSession, WayBillVolumeModel wayBillVolumeModel)
        {
            bool result = false;
            IDbTransaction transaction = null;
            try
            {
                // A missing or non-positive id is rejected before any connection is opened.
                if (wayBillVolumeModel.WayBillId == null || wayBillVolumeModel.WayBillId < 1)
                {
                    throw new Exception("传入的参数不对，运单Id不允许为空！");
                }

                string sql = "";
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // The existence check, delete, insert and total update all pass this
                    // transaction, so a failure at any step leaves nothing committed.
                    transaction = conn.BeginTransaction();

                    sql = string.Format(@"select t1.FID from T_SAL_WAYBILL t1 
                                                where t1.FID = @Id  ");
                    var wayBillId = conn.QueryFirstOrDefault<string>(sql, new
                    {
                        Id = wayBillVolumeModel.WayBillId
                    }, transaction);
                    // QueryFirstOrDefault returns null when no row matches, so an unknown id fails
                    // here before any row is deleted.
                    if (string.IsNullOrWhiteSpace(wayBillId))
                    {
                        throw new Exception("运单不存在。");
                    }
                    //删除运单体积
                    sql = string.Format(@"delete T_SAL_WAYBILL_CV  where FWAYBILLID = @Id;");
                    // Clearing existing confirmed-volume rows first makes the copy a replacement,
                    // so repeated calls never duplicate rows.
                    int status = conn.Execute(sql, new
                    {
                        Id = wayBillVolumeModel.WayBillId
                    }, transaction);

                    //复制运单体积
                    sql = string.Format(@"insert T_SAL_WAYBILL_CV (FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FEXPRESSNUMBER,FWAYBILLNUMBER) 
                            select FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FEXPRESSNUMBER,FWAYBILLNUMBER from T_SAL_WAYBILL_V  where FWAYBILLID = @Id;");
                    // After the copy, the next statement sums the copied rows into the waybill's
                    // confirmed volume and weight, using zero when no rows exist. For example,
                    // volumes 0.1234 and 0.2 sum to 0.3234, which the conversion to decimal(23,3)
                    // stores as 0.323.
                    conn.Execute(sql, new
                    {
                        Id = wayBillVolumeModel.WayBillId
                    }, transaction);
                    //修改运单中的体积
                    conn.Execute(@"update t1 set FCONFIRMVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_CV e where e.FWAYBILLID=t1.FID),0),
                                        FCONFIRMWEIGHT=ISNULL((select Convert(decimal(23,3),SUM(e.FWEIGHT)) from T_SAL_WAYBILL_CV e where e.FWAYBILLID=t1.FID),0)
                                                     from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new
                    {
                        Id = wayBillVolumeModel.WayBillId
                    }, transaction);

                    // The result becomes true only after a successful commit, so the method either
                    // returns true or throws.
                    transaction.Commit();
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
        /// 包裹快递处理完成
        /// 2023-11-27
        /// </summary>
        /// <returns>操作结果</returns>
        public static bool WayBillProcessed(UserSession userSession, BatchWaybillModel batchWaybillModel)
        {
            bool result = false;
            IDbTransaction transaction = null;

            try
            {
                // An empty or null id list is rejected because the later "in @Ids" queries need at
                // least one id.
                if (batchWaybillModel.WaybillIds == null || batchWaybillModel.WaybillIds.Count < 1)
                {
                    throw new Exception(string.Format("请传入运单的Id"));
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();

                    string sql = "";
                    // The default target status is WaitSip, and three specific login companies use
                    // WaitMeasured instead. The shipping-method check below can override both.
                    string waybillStatus = WayBillStatus.WaitSip;
                    if (userSession.LoginCompany == "扬城" || userSession.LoginCompany == "菲立扬" || userSession.LoginCompany == "顺意达")
                    {
                        waybillStatus = WayBillStatus.WaitMeasured;
                    }
                    // Dapper expands the id list into an IN list. DISTINCT collapses the batch to
                    // its distinct (status, shipping method) pairs.
                    sql = string.Format("select Distinct Status,ShippingMethodNumber from V_SAL_WAYBILL where Id in @Ids;");
                    // This only passes when exactly one pair comes back and its status is
                    // InProcess. Two waybills that are both InProcess but use different shipping
                    // methods give two rows and are rejected.
                    var waybillList = conn.Query<dynamic>(sql, new
                    {
                        Ids = batchWaybillModel.WaybillIds
                    }, transaction, true).ToList();
                    //新增判断：包裹下无任何快递或包裹状态为待发货，则不允许“处理完成”为代提货，且必须全部扫描入库后可以操作状态
                    if (waybillList.Count != 1 || waybillList[0].Status != WayBillStatus.InProcess)
                    {
                        throw new Exception(string.Format("{0}的运单才可以做处理完成操作", WayBillStatus.InProcess));
                    }
                    //快递西宝的 处理完成 的 包裹保险的  待入柜
                    if (waybillList[0].ShippingMethodNumber == "XB" || (waybillList[0].ShippingMethodNumber == "TXB" && userSession.LoginCompany == "诚邦"))
                    {
                        // Shipping method XB, or TXB for one specific company, sends the waybills
                        // to WaitCabinet. Three other companies revert to WaitSip even for these
                        // methods.
                        waybillStatus = WayBillStatus.WaitCabinet;
                        //指定公司的 处理完成 包裹 为 待扫描
                        if (userSession.LoginCompany == "鑫宏" || userSession.LoginCompany == "顺途" || userSession.LoginCompany == "鑫成")
                        {
                            waybillStatus = WayBillStatus.WaitSip;
                        }
                    }

                    // This finds any express linked to the batch whose status is still Waitstock.
                    // If any are found, the whole batch is refused and their numbers are listed in
                    // the message.
                    sql = string.Format("select FEXPRESSNO from T_SAL_DELIVERYEXPRESS where FID in (select FEXPRESSID from T_SAL_WAYBILL_E where FWAYBILLID  in @Ids) and FStatus=@Status;");
                    var expressNos = conn.Query<string>(sql, new
                    {
                        Ids = batchWaybillModel.WaybillIds,
                        Status = ExpressStatus.Waitstock
                    }, transaction, true).ToList();

                    if (expressNos != null && expressNos.Count > 0)
                    {
                        throw new Exception(string.Format("运单有快递{0}未入库，请将快递入库后再操作", string.Join(",", expressNos)));
                    }
                    //2024-06-17  完成包裹的时候 更新完成时间

                    int status = conn.Execute("update T_SAL_WAYBILL set FSTATUS=@Status,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE(),FPACKEDDATE=GETDATE(),FPICKERID=@ModifierId where FID in @Ids;", new
                    {
                        Status = waybillStatus,
                        ModifierId = userSession.UserId,
                        Ids = batchWaybillModel.WaybillIds
                    }, transaction);


                    //修改快递状态、并记录操作人及日期
                    conn.Execute(@"update T_SAL_DELIVERYEXPRESS set FSTATUS=@Status,FPACKINGUSERID=@UserId,FPACKINGDATE=GETDATE()
                                                , FMODIFIERID =@UserId, FMODIFYDATE = GETDATE()
                                                where FID in (select FEXPRESSID from T_SAL_WAYBILL_E where FWAYBILLID in @Ids);", new
                    {
                        Status = ExpressStatus.FinishPacking,
                        UserId = userSession.UserId,
                        Ids = batchWaybillModel.WaybillIds
                    }, transaction);

                    //写入操作记录 
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = userSession.UserId,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "处理完成",
                        Contents = string.Format("运单{0}处理完成", string.Join(",", batchWaybillModel.WaybillIds)),
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(batchWaybillModel)
                    }, conn, transaction);

                    // The waybill status update, the express status update to FinishPacking and
                    // the log entry all share this transaction, so they become visible together on
                    // commit.
                    transaction.Commit();

                    result = true;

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
