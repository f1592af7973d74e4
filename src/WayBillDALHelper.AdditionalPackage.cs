/*
 * Attaches express packages to an existing waybill and recomputes its totals, all inside one SQL
 * Server transaction run through Dapper. After checking that the waybill is not priced, shipped or
 * closed, it inserts new express rows, sets the listed batch expresses to in-stock, and links the
 * unlinked ones to the waybill. It then copies their size rows into the waybill's volume table and
 * marks the batch expresses packed. Finally it re-sums quantity, weight and volume onto the
 * waybill and writes an operation log. Sub-orders and carton statistics are rebuilt only after the
 * commit.
 */
using Dapper;
using MIROVIA.Services.LY.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 在现有运单上新增快递
        /// </summary>
        /// <param name="userSession">用户信息</param>
        /// <param name="additionalPackageModel">追加包裹信息</param>
        /// <returns></returns>
        public static bool AdditionalPackage(UserSession userSession,
            AdditionalPackageModel additionalPackageModel)
        {
            // Stays false until the last step; every failure path throws, so callers get true or
            // an exception, never false.
            bool result = false;
            IDbTransaction transaction = null;
            try
            {
                //参数检验
                if (additionalPackageModel.WayBillId == null || additionalPackageModel.WayBillId < 1)
                {
                    // Thrown before any connection is opened, so nothing is written for a missing
                    // or non-positive id.
                    throw new Exception($"Id 不允许为空！");
                }

                // Both lists come from newline-separated text. A '\r' left by CRLF input stays on
                // each wait-in-stock entry; batch entries are trimmed and upper-cased. Split on an
                // empty string yields one empty entry, so the Count checks below never skip on their own.
                List<string> strBatchExpressNO = additionalPackageModel.BatchExpressNO.Split('\n').Select(s => s.Trim().ToUpper()).ToList();
                List<string> strWaitInstockExpresses = additionalPackageModel.WaitInstockExpresses.Split('\n').ToList();

                // If an exception leaves the block before Commit, the connection is disposed with
                // the transaction still open, so SQL Server rolls back every write made here.
                using (SqlConnection conn = new SqlConnection(MIROVIA.Services.LY.Library.ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // Every query below passes this transaction, so the status checks, inserts,
                    // updates and log commit or vanish together.
                    transaction = conn.BeginTransaction();

                    #region 检测运单状态相关
                    string sql = "";
                    // The query starts from the fee table, so a waybill with no fee row returns
                    // nothing and all three checks are skipped.
                    sql = $@"select b.FId Id,b.FIsComplete IsComplete,a.FPAYMENTSTATUS PaymentStatus,a.FStatus Status from T_SAL_WAYBILL_FEE a 
                                            left join T_SAL_WAYBILL b on b.FID=a.FWAYBILLID where a.FWAYBILLID=@Id;";
                    var wayBillModel = conn.Query<WayBillModel>(sql, new { Id = additionalPackageModel.WayBillId }, transaction).FirstOrDefault();
                    if (wayBillModel != null)
                    {
                        // Only a blank payment status or the updated-freight status lets the
                        // append go ahead; any other set status means freight must be reset first.
                        if (!string.IsNullOrWhiteSpace(wayBillModel.PaymentStatus) && wayBillModel.PaymentStatus != PaymentStatus.updatedFreight) throw new Exception($"运单{additionalPackageModel.WayBillId}已设置运费，请重置运费后再追加快递！");
                        if (!string.IsNullOrWhiteSpace(wayBillModel.Status) && wayBillModel.Status == WayBillStatus.Shipped) throw new Exception($"运单{additionalPackageModel.WayBillId}已出货，不可追加快递！");
                        if (!string.IsNullOrWhiteSpace(wayBillModel.IsComplete) && wayBillModel.IsComplete == "1") throw new Exception($"运单{additionalPackageModel.WayBillId}已截单，不可追加快递！");
                    }

                    #endregion

                    #region 新入库快递逻辑【合并入库包裹逻辑包含其中】

                    #region 生成新快递
                    if (strWaitInstockExpresses != null && strWaitInstockExpresses.Count > 0)
                    {
                        string finishStatus = ExpressStatus.Instock;
                        // With no fee row (null model) new expresses start as in-stock; a waybill
                        // waiting to ship gets them as finished packing instead.
                        if (wayBillModel != null && wayBillModel.Status == WayBillStatus.WaitSip)
                        {
                            finishStatus = ExpressStatus.FinishPacking;
                        }
                        List<WayBillExpressModel> newWayBillExpressModels = new List<WayBillExpressModel>();

                        foreach (var item in strWaitInstockExpresses)
                        {
                            WayBillExpressModel model = new WayBillExpressModel();
                            // Blank lines, including the single empty entry from empty input, are
                            // skipped; Trim also removes a trailing carriage return.
                            if (!string.IsNullOrWhiteSpace(item))
                            {
                                model.Status = finishStatus; ;
                                model.ExpressNO = item.Trim().ToUpper();
                                newWayBillExpressModels.Add(model);
                            }
                        }
                        // Dapper runs the insert once per list element, so an empty list inserts
                        // nothing. The new numbers are not added to the batch list, so they are
                        // linked below only if they also appear there.
                        conn.Execute(" insert T_SAL_DELIVERYEXPRESS(FEXPRESSNO,FSTATUS) values(@ExpressNO,@Status)", newWayBillExpressModels, transaction);
                    }
                    #endregion

                    #region 修改入库快递
                    if (strBatchExpressNO != null && strBatchExpressNO.Count > 0)
                    {
                        // Entries were trimmed and upper-cased when the list was built, matching
                        // the form in which numbers are stored.
                        var updateWayBillExpressModels = strBatchExpressNO.Select(item => new WayBillExpressModel()
                        {
                            Status = ExpressStatus.Instock,
                            ExpressNO = item
                        }).ToList();

                        // Matches by number only; a number with no stored row updates nothing and
                        // raises no error.
                        conn.Execute("update T_SAL_DELIVERYEXPRESS set  FSTATUS=@Status where FEXPRESSNO = @ExpressNO ", updateWayBillExpressModels, transaction);
                    }
                    #endregion

                    #region 将快递挂到运单上
                    // Keeps only in-stock expresses from the batch list that have no row in the
                    // waybill link table. Example: batch "A1\nB2" where B2 already belongs to
                    // another waybill returns only A1's id.
                    sql = $@"select a.FID as Id from T_SAL_DELIVERYEXPRESS a left join T_SAL_WAYBILL_E b on a.FID=b.FEXPRESSID
                                                where FEXPRESSNO in @ExpressNo and FSTATUS=@Status and isnull(b.FEXPRESSID,'')='' ; ";
                    var ids = conn.Query<long?>(sql, new { Status = ExpressStatus.Instock, ExpressNo = strBatchExpressNO }, transaction).ToList();

                    var wayBillExpressModels = ids.Select(item => new WayBillExpressModel()
                    {
                        WayBillId = Convert.ToInt32(additionalPackageModel.WayBillId),
                        ExpressId = item
                    }).ToList();
                    // One link row per id found above; expresses already linked to any waybill are
                    // never linked twice.
                    conn.Execute(@"insert T_SAL_WAYBILL_E(FWAYBILLID,FEXPRESSID)
                                                            values(@WayBillId,@ExpressId)", wayBillExpressModels, transaction);

                    #endregion
                    #endregion

                    #region 按快递类型区分

                    #region 将新快递关联上运单
                    // By default only expresses of type '大件货' get volume rows; the listed
                    // companies get every type. Only these constant fragments are formatted into
                    // the SQL, and all values are passed as parameters.
                    var orderByExpressType = "and t1.FEXPRESSTYPE='大件货'";
                    if (userSession.LoginCompany == "示例甲" || userSession.LoginCompany == "示例乙" || userSession.LoginCompany == "示例丙" || userSession.LoginCompany == "603")
                    {
                        orderByExpressType = "";
                    }
                    // The size, weight and piece data come from each express's volume rows via the
                    // inner join, so an express without such rows adds nothing to the waybill
                    // totals.
                    sql = string.Format(@"insert T_SAL_WAYBILL_V(FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FEXPRESSNUMBER,FWAYBILLNUMBER)
                                            select @WaybillId as FWAYBILLID, t2.FLENGTH as Length,t2.FWIDTH as Width,t2.FHEIGHT as Height
                                                    ,t2.FVOLUME as Volume,t2.FWeight as Weight,t2.FQTY as QTY,t2.FISFULLVOLUME as IsFullVolume 
                                                    ,FExpressNo as ExpressNumber,' ' as WayBillNumber
                                                    from T_SAL_DELIVERYEXPRESS t1 
                                                    inner join T_SAL_DELIVERYEXPRESS_V t2 on t1.FID=t2.FEXPRESSID  
                                                    where t1.FID in @Ids {0}", orderByExpressType);
                    // The rows are written by the INSERT ... SELECT statement itself; the same ids
                    // drive this step, so only newly linked expresses are copied.
                    var wayBillVolumeModels = conn.Query<WayBillVolumeModel>(sql, new { Ids = ids, WaybillId = additionalPackageModel.WayBillId }, transaction);

                    #endregion

                    #region 同步快递信息到运单上
                    // Hits every batch number, including ones skipped by the link step because
                    // they already belonged to another waybill. Rows already finished packing keep
                    // their original packer and date.
                    conn.Execute($@"update T_SAL_DELIVERYEXPRESS set FSTATUS=@Status,FPACKINGUSERID=@UserId,FPACKINGDATE=GETDATE()
                                                , FMODIFIERID =@UserId, FMODIFYDATE = GETDATE()
                                                where FEXPRESSNO in @ExpressNos and FSTATUS<>@Status;", new { Status = ExpressStatus.FinishPacking, UserId = userSession.UserId, ExpressNos = strBatchExpressNO }, transaction);

                    // These companies count a full-volume row as one piece. Example: rows (full,
                    // qty 3) and (not full, qty 2) give quantity 3 here and 5 in the other branch.
                    if (userSession.LoginCompany == "示例丁" || userSession.LoginCompany == "示例戊" || userSession.LoginCompany == "示例己")
                    {
                        // Each total is re-summed over all of the waybill's volume rows, not added
                        // incrementally. ISNULL makes a waybill with no rows get 0 rather than
                        // NULL. Customer volume is set to the same volume sum.
                        conn.Execute($@"update t1 set FQTY=ISNULL((select sum(case when e.FISFULLVOLUME=1 then 1 else e.FQTY end ) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select SUM(e.FWEIGHT) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0),
                                                        FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new { Id = additionalPackageModel.WayBillId }, transaction);
                    }
                    else
                    {
                        // Plain sum of piece counts; weight, volume and customer volume are
                        // computed the same way as in the other branch.
                        conn.Execute($@"update t1 set FQTY=ISNULL((select sum(FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select SUM(e.FWEIGHT) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0),
                                                        FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new { Id = additionalPackageModel.WayBillId }, transaction);

                    }
                    #endregion

                    #endregion

                    #region 日志写入
                    // Written on the same connection and transaction, so the log entry exists only
                    // if the data changes commit.
                    MIROVIA.Services.LY.DAL.CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = additionalPackageModel.WayBillId,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "追加快递完成",
                        Contents = $"运单{additionalPackageModel.WayBillId}追加包裹{string.Join(",", strBatchExpressNO.ToArray())}",
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(additionalPackageModel),
                        Remarks = ""
                    }, conn, transaction);
                    #endregion

                    // The two calls after this run outside the transaction; if either throws, the
                    // committed changes stay and the exception still reaches the caller.
                    transaction.Commit();

                    //生成子单
                    UpdateSubOrder(Convert.ToInt64(additionalPackageModel.WayBillId), userSession);

                    //重新统计运单纸箱统计
                    UpdateWayBillStatistics(Convert.ToInt64(additionalPackageModel.WayBillId));

                    result = true;
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the validation and status checks, is passed on to the
                // caller rather than turned into a false result.
                throw ex;
            }

            return result;
        }
    }
}
