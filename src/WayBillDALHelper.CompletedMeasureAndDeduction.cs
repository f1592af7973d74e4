/*
 * Moves waybills through measurement and hold (deduction) states in the waybill table, using
 * Dapper queries on short-lived SQL connections. Completing measurement first checks that volume
 * rows exist and that the status is WaitMeasured, then picks the next status from the login
 * company and shipping method. For one login company it also queues a tracking push. Manual holds
 * put a marker into FREMARKS, and the batch deduction check skips any waybill whose remarks carry
 * that marker; a manual release renames the marker so later batch runs act on the waybill again.
 */
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MIROVIA.Services.LY.DAL.ToolClass;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 完成测量
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool WayBillCompletedMeasure(WayBillModel wayBillModel,UserSession userSession)
        {
            bool result = false;
            try
            {
                if (wayBillModel.Id == null || wayBillModel.Id < 1)
                {
                    throw new Exception($"请传入运单的Id");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The grouped subquery keeps one T_SAL_WAYBILL_V row per waybill, and the
                    // isnull(VId,0)>0 filter drops waybills that have none. A waybill without
                    // volume rows therefore returns no row, the same as an unknown Id.
                    string sql = $@"select t1.FID as Id , tbs1.FNAME AS SHIPPINGMETHODNAME  ,t1.FSTATUS as Status 
                        from T_SAL_WAYBILL t1 
                        left join (select Min(FID) VId,FWAYBILLID from T_SAL_WAYBILL_V group by FWAYBILLID) t2 on t1.FId=t2.FWAYBILLID 
                        left join  T_BD_SUPPORTINFO tbs1 ON tbs1.FID = t1.FSHIPPINGMETHODID
                        where t1.FID=@Id and isnull(t2.VId,0)>0;";

                    WaybillStatusModel model = conn.QueryFirstOrDefault<WaybillStatusModel>(sql, new
                    {
                        Id = wayBillModel.Id
                    });
                    // Both "no row" and "row with Id 0" count as missing volume information, so an
                    // unknown Id gets this message too.
                    if (model == null || model.Id == 0)
                    {
                        throw new Exception($"运单{wayBillModel.Id}没有体积信息，不可完成测量！");
                    }

                    // The status check runs only after the volume check, so a waybill lacking
                    // volume rows reports that fault whatever its status.
                    if (model.Status != WayBillStatus.WaitMeasured)
                    {
                        throw new Exception($"{WayBillStatus.WaitMeasured}的运单才可以完成测量");
                    }
                    // WaitSip is the default next status; only the branch below replaces it.
                    string FStatus = WayBillStatus.WaitSip;
                    // Only the "obredex" login company sends "海运小包" (sea small-parcel) waybills to
                    // WaitCabinet; every other waybill, and every other company, goes to WaitSip.
                    if(userSession.LoginCompany== "obredex")
                    {
                        if (model.ShippingMethodName=="海运小包")
                        {
                            FStatus = WayBillStatus.WaitCabinet;
                        }
                    }
                    sql = $@"update  T_SAL_WAYBILL set FStatus=@Status where FID=@Id;";
                    // The update is not conditioned on the old status, so a status change made
                    // between the read and this write is overwritten.
                    int i = conn.Execute(sql, new
                    {
                        Status = FStatus,
                        Id = wayBillModel.Id
                    });

                    // The returned value reflects only this update; the push branch below never
                    // changes it.
                    result = i > 0;
                    // The operation log is written on the same open connection whether or not the
                    // update touched a row.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel { UserId = wayBillModel.CreaterId, BillId = wayBillModel.Id, TableName = DBTableName.WAYBILL, OperateDate = DateTime.Now.ToString(), OperateType = $"完成测量", Contents = $"运单{wayBillModel.Id}完成测量成功", JsonData = "" }, conn);
                    logger.Info($"完成测量，参数：" + JsonConvert.SerializeObject(wayBillModel));
                }
                // The tracking push for "melbenia" runs on a second connection after the status
                // update has been saved. An exception here reaches the caller even though the
                // waybill has already moved on.
                if (userSession.LoginCompany == "melbenia")
                {
                    using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        WayBillModel models = new WayBillModel();
                        // Only waybills whose customer belongs to the company with short name
                        // 'SOLRORIX' return a row here. For every other waybill the push is
                        // skipped silently.
                        string sql = @"
                           SELECT a.FID  as Id,a.FCreateDate as CreateDate, a.FNumber as Number, a.FCustomerId as CustomerId, a.FVolume AS Volume,a.FWeight AS Weight,a.FGoodsName as GoodsName,FQTY as QTY,d.FENAME as ShippingChannelEName
                              FROM T_SAL_Waybill a
                              LEFT JOIN T_BD_CUSTOMER b ON a.FCustomerId = b.FID
                              left JOIN T_BD_COMPANY c ON b.FCompany = c.FID
                              LEFT JOIN T_BD_SUPPORTINFO d on d.FID = a.fShippingMethodId
                              where a.fId = @Id and c.FShortName = 'SOLRORIX'";
                        // When the SQL filter excludes the waybill, QueryFirstOrDefault returns
                        // null, which is why the whole push block is guarded.
                        WayBillModel waybill = conn.QueryFirstOrDefault<WayBillModel>(sql, new
                        {
                            Id = wayBillModel.Id
                        });
                        if (waybill != null)
                        {
                            // Express rows are reached through T_SAL_WAYBILL_E; the @ExpressId
                            // parameter actually carries the waybill Id.
                            sql = @"
                            SELECT a.FID as Id,a.FEXPRESSNO as ExpressNO,a.FGOODSNAME GoodsName,a.FQTY as QTY
                            FROM T_SAL_DELIVERYEXPRESS a
                            LEFT JOIN T_SAL_WAYBILL_E b ON a.FID = b.FEXPRESSID
                            LEFT JOIN T_SAL_WAYBILL c ON c.FID = b.FWAYBILLID
                            WHERE c.FID = @ExpressId
                        ";
                            List<WayBillExpressModel> collection = new List<WayBillExpressModel>();
                            collection = conn.Query<WayBillExpressModel>(sql, new
                            {
                                ExpressId = wayBillModel.Id
                            }).ToList();
                            // ExpressCollection is set only when at least one express row exists;
                            // otherwise it keeps the model's default value.
                            if (collection.Count > 0)
                            {
                                waybill.ExpressCollection = collection;
                            }
                            if (waybill != null)
                            {
                                // The push helper receives the waybill; then a queue row is added
                                // with push type "推送轨迹", state "未推送" and push count 0.
                                SyviZoPushDALHelper.Pust_YC(waybill);
                                // Single quotes are doubled because the number is concatenated
                                // into the SQL literal below rather than bound as a parameter; a
                                // null number yields an empty literal ''.
                                string safeNumber = waybill.Number?.Replace("'", "''");
                                string sql_updata = $"insert into T_BD_WAYBILLPUSH (FWaybillNumber,FPUSHTYPE,ISPUSH,FFORMNO,FPUSHCOUNT) values('{safeNumber}','推送轨迹','未推送','Received at china warehouse',0) ";
                                // The insert runs through SqlHelper, not through the connection
                                // opened above.
                                SqlHelper.ExecuteSQL(sql_updata, null);
                                logger.Info($"HFL下单后推送轨迹，SQL语句：" + sql_updata);
                            }
                        }

                    }

                }
            }
            catch (Exception ex) { throw ex; }
            // The result is false when the status update touched no row, even if no exception was
            // thrown.
            return result;
        }
        /// <summary>
        /// This auto-holds waybills for customers whose payment term has expired, and
        /// releases holds for every other customer. Both updates skip waybills whose remarks
        /// contain "手动扣货原因" (manual hold reason), so manual holds are never touched.
        /// </summary>
        public static bool BatchCheckDeductionState(UserSession userSession)
        {
            bool result = false;
            // The transaction is declared outside try so both updates below share it; nothing is
            // committed unless the code reaches Commit.
            IDbTransaction transaction = null;
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // BeginTransaction needs an open connection, so the connection is opened
                // explicitly here.
                if (conn.State == ConnectionState.Closed) conn.Open();
                transaction = conn.BeginTransaction();

                try
                {
                    #region 
                    // The term length in days is read from the supporting-info FNUMBER and
                    // defaults to 9999 when no term is set. Because the match uses ">=", a
                    // waybill is selected from that day on. For example, a 30-day term matches
                    // from 30 days after delivery or after the latest loading date, and on
                    // every day after that.
                    string sql = $@"select t1.FCUSTOMERID CustomerId,t2.FNUMBER CustomerNumber,t2.FNAME CustomerName
                                        from T_SAL_WAYBILL t1 inner join T_BD_CUSTOMER t2 on t1.FCUSTOMERID = t2.FId
                                        inner join T_SAL_WAYBILL_FEE t3 on t3.FWAYBILLID = t1.FID left join T_BD_SUPPORTINFO t4 on t2.F账期 = t4.FID
                                        left join (select max(FLOADINGDATE) LoadingDate, b.FWAYBILLID from T_SAL_CONTAINER a left join T_SAL_CONTAINER_W b 
                                        on a.FID = b.FCONTAINERID group by b.FWAYBILLID) t5 on t5.FWAYBILLID = t1.FID
                                        where t3.FPAYMENTSTATUS <> '{PaymentStatus.Paid}'
                                        and (datediff(d, t1.FDELIVERYDATE, getdate()) >= CONVERT(int, isnull(t4.FNUMBER, 9999)) or
                                                datediff(d, t5.LoadingDate, getdate()) >= CONVERT(int, isnull(t4.FNUMBER, 9999))) ; ";
                    // Rows come one per matching fee row, so a customer can appear several times;
                    // duplicate Ids in the list do not change the IN filters below.
                    var customs = conn.Query<V_WayBillModel>(sql, transaction: transaction)?.ToList();
                    if (customs !=null && customs.Count > 0)
                    {
                        //符合条件的客户id
                        var customsIds = customs.Select(w => Convert.ToInt64(w.CustomerId)).ToList();
                        //非符合条件客户扣货修改为已发布
                        sql = $@"Update T_SAL_WAYBILL set FDEDUCTIONSTATUS=@Status
                                                        where FCUSTOMERID not in @Ids  and isnull(FREMARKS,'') not like '%手动扣货原因%';";

                        // Dapper expands the Ids list into one parameter per element, so "not in
                        // @Ids" becomes a parameter list. Every waybill of every other customer is
                        // released, paid or not.
                        int releaseNum = conn.Execute(sql, new
                        {
                            Status = WayBillStatus.Released,
                            Ids = customsIds
                        }, transaction);

                        //附合条件客户修改扣货状态及备注，并扣货
                        sql = $@"Update t1  set t1.FDEDUCTIONSTATUS=@Status,t1.FMODIFIERID=@ModifierId,t1.FMODIFYDATE=GETDATE()
                                               from  T_SAL_WAYBILL t1 inner join T_SAL_WAYBILL_FEE t3 on t3.FWAYBILLID = t1.FID
                                               -- ,FREMARKS+=@Remarks
                                        where t1.FCUSTOMERID in @Ids and t3.FPAYMENTSTATUS <> '{PaymentStatus.Paid}' and isnull(t1.FREMARKS,'') not like '%手动扣货原因%';";

                        // Only unpaid waybills of the overdue customers are held. For example, a
                        // customer with one paid and one unpaid waybill gets only the unpaid one
                        // withheld, while the paid one was already left out of the release above
                        // because its customer is in the list.
                        int i = conn.Execute(sql, new
                        {
                            Status = WayBillStatus.Withholded,
                            ModifierId = userSession.UserId,
                            Ids = customsIds,
                            Remarks = $"账期过期自动扣货"
                        }, transaction);
                        // The result tracks only the hold update; releases alone leave it false.
                        result = i > 0;
                        var customsNumbers = customs.Select(w => w.CustomerNumber).ToList();
                        // The commit happens whether or not any waybill was held, so the release
                        // update is kept even when the hold update affects zero rows.
                        transaction.Commit();
                        // The log line lists customer numbers as returned, so repeated numbers
                        // appear more than once.
                        if (result)
                        {
                            logger.Info($"客户{string.Join(",", customsNumbers.ToArray())} 账期过期,客户未付款运单自动扣货");
                        }
                    }
                    else
                    {
                        // When no customer is overdue, neither update runs, nothing is committed,
                        // and the caller receives an exception rather than false.
                        throw new Exception("未找到可更新扣货状态的运单");
                    }
                    #endregion

                }
                catch (Exception ex) { throw ex; }
            }
            // The transaction is never rolled back explicitly; when an exception leaves the using
            // block, disposing the connection discards the uncommitted work.
            return result;
        }

        /// <summary>
        /// 手动扣货
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool WayBillWithholding_A(WayBillModel wayBillModel)
        {
            bool result = false;
            try
            {
                if (wayBillModel.Id == null || wayBillModel.Id < 1)
                {
                    throw new Exception($"请传入运单的Id");
                }


                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // For an unknown Id this returns null, which passes the check below; the
                    // update then touches no row and the method returns false.
                    string sql = $@"select FDEDUCTIONSTATUS from T_SAL_WAYBILL where FID=@Id;";

                    string status = conn.QueryFirstOrDefault<string>(sql, new
                    {
                        Id = wayBillModel.Id
                    });

                    //已扣货的运单是否可以扣货？
                    if (status == WayBillStatus.Withholded)
                    {
                        throw new Exception($"{WayBillStatus.Withholded}的运单不可以扣货");
                    }

                    // With blank remarks, no manual-hold marker is appended. Such a hold looks
                    // like an automatic one, so the batch deduction check may release it.
                    string remark = "";
                    if (!string.IsNullOrWhiteSpace(wayBillModel.Remarks))
                    {
                        // For example, the remark "damaged" becomes "手动扣货原因:damaged;" and is
                        // appended after any existing text.
                        remark = $"手动扣货原因:{wayBillModel.Remarks};";
                    }

                    // A NULL FREMARKS is treated as an empty string, so the appended reason is
                    // kept.
                    sql = $@"update  T_SAL_WAYBILL set FDEDUCTIONSTATUS=@Status,FREMARKS=isnull(FREMARKS,'')+@Remarks where FID=@Id;";

                    int i = conn.Execute(sql, new
                    {
                        Status = WayBillStatus.Withholded,
                        Id = wayBillModel.Id,
                        Remarks = remark
                    });

                    // The log entry is written even when no row changed, carrying the whole input
                    // model as JSON.
                    result = i > 0;
                    CommonDALHelper.WriteOperateLog(new OperationLogModel { UserId = wayBillModel.CreaterId, BillId = wayBillModel.Id, TableName = DBTableName.WAYBILL, OperateDate = DateTime.Now.ToString(), OperateType = $"手动扣货", Contents = $"运单{wayBillModel.Id}手动扣货成功", JsonData = JsonConvert.SerializeObject(wayBillModel) }, conn);
                }

            }
            catch (Exception ex) { throw ex; }
            // Exceptions from the Id check, the status check or the database all reach the caller.
            return result;
        }
        /// <summary>
        /// 手动放货
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool WayBillRelease_A(WayBillModel wayBillModel)
        {
            bool result = false;
            try
            {
                if (wayBillModel.Id == null || wayBillModel.Id < 1)
                {
                    throw new Exception($"请传入运单的Id");
                }


                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = $@"select FDEDUCTIONSTATUS Status,FRemarks Remarks from T_SAL_WAYBILL where FID=@Id;";
                    
                    // The dynamic row exposes the aliased columns Status and Remarks as
                    // properties.
                    dynamic returnValue = conn.QueryFirstOrDefault<dynamic>(sql, new
                    {
                        Id = wayBillModel.Id
                    });

                    // A waybill that exists but is not withheld fails here; an unknown Id passes
                    // this check and is caught by the null check that follows.
                    if (returnValue != null && returnValue.Status != WayBillStatus.Withholded)
                    {
                        throw new Exception($"{WayBillStatus.Withholded}的运单才可以放货");
                    }

                    if (returnValue == null)
                    {
                        throw new Exception($"运单{wayBillModel.Id}不存在");
                    }
 
                    // A NULL FREMARKS gives a null string here; the appended release reason then
                    // starts from empty.
                    string remark = returnValue.Remarks;

                    // Renaming the marker to "扣货原因" keeps the reason text but stops the batch
                    // deduction check from skipping this waybill later.
                    if (!string.IsNullOrWhiteSpace(remark) && remark.Contains("手动扣货原因"))
                    {
                        var manual = "手动扣货原因";
                        // This branch runs whenever the marker is found, because the marker text
                        // is a fixed non-blank string.
                        if (!string.IsNullOrWhiteSpace(manual))
                        {
                            remark = remark.Replace(manual, "扣货原因");
                        }
                            
                    }

                    // For example, "手动扣货原因:damaged;" with release reason "ok" becomes
                    // "扣货原因:damaged; 放货原因:ok".
                    if (!string.IsNullOrWhiteSpace(wayBillModel.Remarks))
                    {
                        remark += $" 放货原因:{ wayBillModel.Remarks}";
                    }

                    // FREMARKS is replaced with the rebuilt text rather than appended to, so any
                    // change to the remarks made since the read above is lost.
                    sql = $@"update  T_SAL_WAYBILL set FDEDUCTIONSTATUS=@Status,FREMARKS=@Remarks where FID=@Id;";

                    // A release always sets Released in FDEDUCTIONSTATUS.
                    int i = conn.Execute(sql, new
                    {
                        Status = WayBillStatus.Released,
                        Id = wayBillModel.Id,
                        Remarks = remark
                    });

                    // The result is true only when the update changed at least one row.
                    result = i > 0;
                    // The log is written on the same connection after the update, as in the manual
                    // hold.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel { UserId = wayBillModel.CreaterId, BillId = wayBillModel.Id, TableName = DBTableName.WAYBILL, OperateDate = DateTime.Now.ToString(), OperateType = $"手动放货", Contents = $"运单{wayBillModel.Id}手动放货成功", JsonData = JsonConvert.SerializeObject(wayBillModel) }, conn);
                }

            }
            catch (Exception ex) { throw ex; }
            return result;
        }
    }
}
