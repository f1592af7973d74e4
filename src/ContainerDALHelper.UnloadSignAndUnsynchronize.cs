/*
 * Two transactional operations on delivery records tied to container numbers: marking one
 * waybill's delivery as unloaded with an unload count, and cancelling the sync of containers by
 * deleting their deliveries, sign-off files and one kind of tracking entry. Each method opens its
 * own connection and transaction. Each validates input and reads the matching rows, and throws on
 * any rule it breaks. It then runs its writes and an operation log entry through the same
 * transaction before committing. Neither method shares state with the other, and neither depends
 * on being called in any order.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 柜子DAL层辅助操作类
    /// </summary>
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 统一对订单进行卸柜
        /// </summary>
        /// <param name="userSession">用户信息</param>
        /// <param name="insideNOCollectionModel">运单实体</param>
        /// <returns>成功失败</returns>
        public static bool YDCabinetUnloadingSige(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            // flag only turns true after the commit, and every failure is rethrown, so the method
            // either returns true or throws.
            bool flag = false;
            IDbTransaction tran = null;
            try
            {
                string insideNoListString = "";
                // A waybill number is required, and InsideNOCollection is read right after this
                // check without a null test of its own.
                if (insideNOCollectionModel == null || string.IsNullOrWhiteSpace(insideNOCollectionModel.WayBillNumber))
                {
                    throw new Exception(string.Format("传入的参数不对，请传入运单号 "));
                }
                else
                {
                    insideNoListString = string.Join("','", insideNOCollectionModel.InsideNOCollection.ToArray());
                }

                // With a nullable count, a null UnloadQty makes this comparison false, so a
                // missing count passes here and is caught by the next check; values such as 0 or
                // -3 are rejected here.
                if (insideNOCollectionModel.UnloadQty <= 0)
                {
                    throw new Exception("卸载件数不可以小于等于0");
                }
                if (insideNOCollectionModel.UnloadQty == null)
                {
                    throw new Exception("请输入卸载件数");
                }
                if (string.IsNullOrWhiteSpace(insideNOCollectionModel.time))
                {
                    // A blank time becomes the current local time as text, and that text is stored
                    // as the unloading date.
                    insideNOCollectionModel.time = DateTime.Now.ToString();
                }

                List<string> insideNOList = new List<string>();//用来管理查询到的柜子id
                List<long> deliverIds = new List<long>();//用来管理查询到的派送单id
                List<long> containerIdList = new List<long>();//用来管理查询到的柜子id


                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // The select, the update and the log write all share this transaction; if
                    // anything throws before Commit, disposing the connection rolls the pending
                    // transaction back, so no partial update is kept.
                    tran = conn.BeginTransaction();

                    string sql = @"select sd.FCONTAINERNO InsideNO,sd.FQTY as QTY,sd.FID DeliverId,sd.FORDERTYPE OrderType,sd.FSTATUS as Status
                        from T_SAL_Deliver sd 
                        where sd.FCONTAINERNO in @insideNos and sd.FNUMBER = @wayBillNumber ;";

                    // Dapper expands the list parameter into an IN list; a row must match one of
                    // the given container numbers and also the waybill number.
                    List<dynamic> list = conn.Query(sql, new
                    {
                        insideNos = insideNOCollectionModel.InsideNOCollection,
                        wayBillNumber = insideNOCollectionModel.WayBillNumber
                    }, transaction: tran).ToList();
                    // Exactly one delivery row must match, e.g. a waybill found on two of the
                    // listed containers returns two rows and is rejected.
                    if (list.Count == 0)
                    {
                        throw new Exception("查无数据，有单号有误");
                    }
                    else if (list.Count > 1)
                    {
                        throw new Exception("查询异常，运单" + insideNOCollectionModel.WayBillNumber + "查询结果重复");
                    }
                    if (list[0].Status == "已卸载")
                    {
                        throw new Exception("运单" + insideNOCollectionModel.WayBillNumber + "已卸载，不可重复卸载");
                    }
                    // Example: with QTY 10, an UnloadQty of 12 throws, while 10 or 3 passes, so a
                    // partial unload is allowed.
                    if (list[0].QTY < insideNOCollectionModel.UnloadQty)
                    {
                        throw new Exception("卸载件数应小于等于原有件数" + list[0].QTY + "件");
                    }

                    // The update targets only the single delivery found above, by its FID, and
                    // FUNLOADQTY stores the requested count rather than the original quantity.
                    sql = $@" update T_SAL_Deliver  set FUNLOADINGDATE = @t0, FUNLOADQTY = @t3, FStatus = @t1 where FID in (@t2);";

                    //修改派送单的卸载状态
                    int r = conn.QueryFirstOrDefault<int>(sql, new
                    {
                        t0 = insideNOCollectionModel.time,
                        t1 = MIROVIA.Services.LY.Model.DeliveryStatus.Uninstalled,
                        t2 = list[0].DeliverId,
                        t3 = insideNOCollectionModel.UnloadQty
                    }, tran);
                    SupportInfoModel supportInfo = CommonCache.GetSupportInfoBySupportInfoNumber("YWCXZ");
                    string sqlInsertContainerTrack = $@"";
                    if (!string.IsNullOrWhiteSpace(sqlInsertContainerTrack))
                    {
                        conn.Execute(sqlInsertContainerTrack, null, tran);
                    }
                    //开始写入操作日志
                    List<OperationLogModel> operationLogList = new List<OperationLogModel>();
                    // One log entry is keyed to the delivery id, but its text lists every
                    // container number passed in, not only the one that matched.
                    operationLogList.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = list[0].DeliverId,
                        TableName = "T_SAL_Deliver",
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "柜子卸载",
                        Contents = string.Format("柜子{0}卸载成功", string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray())),
                        JsonData = "",
                        Remarks = ""
                    });
                    logger.Info("运单卸载成功,参数：" + StringUtils.JsonToString(insideNOCollectionModel) + "查询到的运单" + StringUtils.JsonToString(list));

                    // The log is written on the same connection and transaction before the commit,
                    // so it is kept or dropped together with the status update.
                    CommonDALHelper.WriteOperateLog(operationLogList, conn, tran);
                    tran.Commit();
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                // The logged text is the same for every failure whatever its cause; the exception
                // is rethrown so the caller sees the real message.
                logger.Info("柜子卸载失败,此运单已卸柜");
                throw ex;
            }

            return flag;
        }




        /// <summary>
        /// 取消同步柜子数据到派送订单
        /// </summary>
        /// <param name="userSession">用户信息</param>
        /// <param name="insideNOCollectionModel">柜号实体</param>
        /// <returns>成功失败</returns>
        public static bool UnsynchronizingContainerData(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            // As in the unload method, the result is either true or an exception.
            bool flag = false;         
            IDbTransaction tran = null;
            List<ContainerModel> ContList = new List<ContainerModel>();
            List<DeliveryOrderModel> deliveryOrderList = new List<DeliveryOrderModel>();
            try
            {
                string insideNoListString = "";
                // At least one container number is required; an empty or missing list is rejected
                // before any database work.
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception(string.Format("传入的参数不对，请选择需要同步的柜子! "));
                }
                else
                {
                    insideNoListString = string.Join("','", insideNOCollectionModel.InsideNOCollection.ToArray());
                }


                List<string> insideNOList = new List<string>();//用来管理查询到的柜子id
                List<long> deliverIds = new List<long>();//用来管理查询到的派送单id
                List<long> containerIdList = new List<long>();//用来管理查询到的柜子id


                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();

                    // Filtering on sd.FCONTAINERNO is not null keeps only containers that have
                    // deliveries, and yields one row per delivery, so a container with three
                    // deliveries appears three times with the same Id; SynchronizedStatus
                    // therefore always takes its first branch.
                    string sql = @"select sc.FInsideNO InsideNO,sc.FId Id,CASE WHEN sd.FCONTAINERNO IS NOT NULL THEN '待入仓' ELSE '未同步' end as SynchronizedStatus
                         ,sd.FSTATUS Status
                        from T_SAL_Container sc left join  T_SAL_Deliver sd on sd.FCONTAINERNO=sc.FInsideNO
                        where sc.FInsideNO in @insideNos and sd.FCONTAINERNO is not null;";

                    ContList = conn.Query<ContainerModel>(sql, new { insideNos = insideNOCollectionModel.InsideNOCollection }, transaction: tran).ToList<ContainerModel>(); ;
                    // A listed container with no delivery simply drops out here when other
                    // containers are found, without an error.
                    if (ContList != null && ContList.Count > 0)
                    {

                        List<string> XList = new List<string>();
                        List<string> cons = new List<string>();
                        // The check inside the loop throws on the first offending row, so the
                        // message names one container. Getting through the loop means every
                        // delivery of the found containers is in one of the three allowed
                        // statuses. The deletes below filter on those same statuses, so they
                        // remove all of those deliveries.
                        foreach (var item in ContList)
                        {
                            // A delivery in any status other than these three means the
                            // container has started dispatching and cannot be cancelled.
                            if (item.Status != "待入仓" && item.Status != "已入仓" && item.Status != "已卸载")
                            {
                                if (!cons.Contains(item.InsideNO)) cons.Add(item.InsideNO);
                            }

                            if (cons != null && cons.Count > 0)
                            {
                                throw new Exception(string.Format("柜子{0}运单已开始派送，不可取消同步。", string.Join(",", cons.ToArray())));

                            }
                        }
                        if (XList != null && XList.Count > 0)
                        {
                            throw new Exception(string.Format("柜子{0}未同步，不可操作。", string.Join(",", XList.ToArray())));
                        }
                    }
                    else if (ContList == null || ContList.Count <= 0)
                    {
                        // This one message covers both a container number that does not exist and
                        // a container that has no deliveries.
                        throw new Exception(string.Format("传入的柜子未找到，或已开始派送"));
                    }

                    // A null Id becomes 0, and an Id repeats once per delivery of its container;
                    // repeats are harmless inside the IN lists built below.
                    containerIdList = ContList.Select(s => s.Id.GetValueOrDefault()).ToList();


                    // The sign-off images are deleted first, because the subquery needs the
                    // delivery rows that the next statement removes. Both deletes filter by the
                    // same statuses.
                    sql = $@" delete T_BD_FILE where FORTABLE='T_SAL_Deliver' and TABLEDATAID in (select FId from T_SAL_Deliver where FCONTAINERNO in @insideNos and FSTATUS in ('待入仓','已入仓','已卸载')) ;--删除派送签收图片
                           delete T_SAL_Deliver where FCONTAINERNO in @insideNos and FSTATUS in ('待入仓','已入仓','已卸载');
                         ";

                    //清空柜子轨迹
                    SupportInfoModel supportInfo = CommonCache.GetSupportInfoBySupportInfoNumber("ZJPSC");
                    // Tracking cleanup runs only when the "ZJPSC" support record exists with a
                    // positive Id; otherwise the batch deletes only files and deliveries. The ids
                    // interpolated below are numeric values, while the container numbers stay a
                    // Dapper parameter.
                    if (supportInfo != null && supportInfo.Id != null && supportInfo.Id > 0)
                    {

                        if (!(containerIdList == null || containerIdList.Count <= 0))
                        {
                            var idSearchString = string.Join(",", containerIdList.ToArray()); //柜子id

                            // Only tracking entries of this one track type are removed; the
                            // remaining entries of each container feed the FNEWTRACK rebuild that
                            // follows.
                            sql += $"delete T_SAL_Container_T where FTRACKID={supportInfo.Id} and FCONTAINERID in ({idSearchString});";

                            // FNEWTRACK is rebuilt from the latest remaining tracking entry, in
                            // the form track name plus ',' plus the yyyy-mm-dd date. A container
                            // that has no remaining entry gets an empty value.
                            sql += $@"update t1 set t1.FNEWTRACK = isnull(t2.track,'') from T_SAL_CONTAINER t1
                                    left join (
                                    select a.FCONTAINERID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 23) as track from T_SAL_CONTAINER_T a inner join
                                    (
                                    select FCONTAINERID,max(FCREATEDATE) as FCREATEDATE from T_SAL_CONTAINER_T group by FCONTAINERID
                                    )  as b on a.FCONTAINERID = b.FCONTAINERID and a.FCREATEDATE = b.FCREATEDATE
                                    inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                    where a.FCREATEDATE is not null
                                    ) as t2 on t1.FID = t2.FCONTAINERID where t1.FID in ({idSearchString});";
                        }

                    }

                    //删除派送数据
                    int r = conn.Execute(sql, new { insideNos = insideNOCollectionModel.InsideNOCollection }, transaction: tran);
                    //开始写入操作日志
                    if (r > 0)
                    {
                        // r is the row count reported for the whole batch, so the log is written
                        // only when something was deleted, while the commit below happens either
                        // way.
                        List<OperationLogModel> operationLogList = new List<OperationLogModel>();
                        operationLogList.Add(new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = ContList[0].Id == null? 0:ContList[0].Id,
                            TableName = "T_SAL_Deliver",
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "取消同步柜子数据到派送订单",
                            Contents = string.Format("同步柜子{0}数据成功", string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray())),
                            JsonData = "",
                            Remarks = ""
                        });
                        logger.Info("取消同步柜子成功,参数：" + StringUtils.JsonToString(insideNOCollectionModel) + "查询到的运单" + StringUtils.JsonToString(deliveryOrderList));

                        CommonDALHelper.WriteOperateLog(operationLogList, conn, tran);
                    }
                    // Committing here keeps the deletes, the track rebuild and the log together; a
                    // throw before this point leaves the transaction uncommitted, and disposing
                    // the connection rolls it back.
                    tran.Commit();
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                // The failure log records the input, the container rows read so far and the
                // message, then the exception is rethrown to the caller.
                logger.Info("取消同步柜子失败,参数：" + StringUtils.JsonToString(insideNOCollectionModel) + "查询到的柜子" + StringUtils.JsonToString(ContList) + "错误："+ex.Message);
                throw ex;
            }

            return flag;
        }
    }
}
