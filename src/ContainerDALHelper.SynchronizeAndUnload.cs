/*
 * Two static data-access operations move containers through delivery states, each inside one SQL
 * Server transaction. Synchronizing checks that no row found for the given container numbers
 * already has a T_SAL_Deliver record. It then inserts one T_SAL_Deliver row per result of a
 * container/waybill query, writes an operation log and commits. Unloading marks the given
 * containers' T_SAL_Deliver rows in warehouse status as unloaded and adds a tracking node to each
 * container. It then logs, commits and pushes numbers derived from YH-type rows. Both methods log
 * failures and rethrow, so they return true or throw.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using Dapper;
using System.Linq;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {

        #region 柜子同步

        /// <summary>
        ///  柜子同步业务
        /// </summary>
        /// <param name="userSession">登陆用户信息</param>
        /// <param name="insideNOCollectionModel">待同步的柜子信息</param>
        /// <returns></returns>
        public static bool SynchronizingContainerData(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            // flag only becomes true after the commit, and every other path ends in an exception,
            // so callers never receive false.
            bool flag = false;
            IDbTransaction tran = null;

            // Declared outside the try so the catch block can log whatever containers were read
            // before a failure; it stays empty if the failure happened earlier.
            List<NewContainerModel>查询到的柜子 = new List<NewContainerModel>();
            List<DeliveryOrderModel> deliveryOrderModels = new List<DeliveryOrderModel>();

            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception(string.Format($"传入的参数不对，请选择需要同步的柜子! "));
                }

                // A blank time is replaced by the current local time as culture-formatted text,
                // written back into the request object; it becomes the StorageDate of every
                // inserted row.
                if (string.IsNullOrWhiteSpace(insideNOCollectionModel.time))
                    insideNOCollectionModel.time = DateTime.Now.ToString();
                //获取时效邮编匹配（目前只有ENT需要）
                List<PostcodeStateModel> postcodeLists = new List<PostcodeStateModel>();
                // Postcode data is loaded only for one LoginCompany value; for every other company
                // postcodeLists stays empty, and that empty list is what PostCodeArea receives
                // below.
                if (userSession.LoginCompany == "ENT")
                {
                    postcodeLists = WayBillDALHelper.QueryPostcodeState(new PostcodeStateModel());
                }

                // Dapper expands the collection behind @InsideNOs into one parameter per element,
                // so both queries below filter on exactly the requested container numbers.
                var insideNOParam = new { InsideNOs = insideNOCollectionModel.InsideNOCollection };

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    // No explicit rollback exists: if anything throws before Commit, disposing the
                    // connection at the end of the using ends the uncommitted transaction and its
                    // inserts are discarded.
                    tran = conn.BeginTransaction();
                    // The left joins go container, container/waybill link, waybill, then delivery
                    // record matched on both container number and waybill number. A link without a
                    // delivery record yields Status 未同步, otherwise FSTATUS. A container yields one
                    // row per linked waybill, so one InsideNO can appear several times.
                    var sql = $@"select sc.FInsideNO InsideNO,sc.FId Id,CASE  WHEN sd.FCONTAINERNO IS NOT NULL THEN sd.FSTATUS  ELSE '未同步' end as Status
                        from T_SAL_Container sc left join T_SAL_CONTAINER_W scw on scw.FCONTAINERID=sc.FID
						left join  T_SAL_WAYBILL sw on sw.FID=scw.FWAYBILLID
						left join  T_SAL_Deliver sd on sd.FCONTAINERNO=sc.FInsideNO and sd.FNUMBER=sw.FNUMBER
                        where sc.FInsideNO in @InsideNOs;";


                    查询到的柜子 = conn.Query<NewContainerModel>(sql, insideNOParam, tran).ToList();

                    if (查询到的柜子 != null && 查询到的柜子.Count > 0)
                    {
                        // Every row whose Status is not 未同步 adds its InsideNO, duplicates
                        // included; e.g. container A with two already synchronized waybills
                        // appears twice in the message. One such row blocks the whole batch.
                        List<string> 状态不符柜子 = new List<string>();
                        foreach (var item in 查询到的柜子)
                        {
                            if (item.Status != "未同步")
                                状态不符柜子.Add(item.InsideNO);
                        }
                        if (状态不符柜子 != null && 状态不符柜子.Count > 0)
                            throw new Exception(string.Format($"柜子{string.Join(",", 状态不符柜子.ToArray())}不是未同步，不可同步。"));

                    }
                    else if (查询到的柜子 == null || 查询到的柜子.Count <= 0)
                    {
                        // Reached only when none of the requested numbers exist in
                        // T_SAL_Container; if some exist and others do not, the missing ones are
                        // silently skipped.
                        throw new Exception(string.Format($"传入的柜子未找到"));
                    }

                    // One LoginCompany value gets the ungrouped query: one delivery row per
                    // container/waybill link with that link's own quantity, volume and weight.
                    // Volume uses FDELIVERVOLUME and falls back to FVOLUME when it is null.
                    if (userSession.LoginCompany == "东马")
                    {
                        sql = $@"select Address as ShipToADDR,Tel as ShipToTel,Postcode ShipToPostCode,Consignees as ShipToContact,State as ShipToState,vsw.City ShipToCity
                        ,vsw.PortId ShipToCountry,sc.FInsideNO ContainerNo,scw.FQTY QTY,isnull(scw.FDELIVERVOLUME,scw.FVOLUME)Volume,scw.FWEIGHT Weight
                        ,sc.FID ContainerId,vsw.Number Number,vsw.PsRemarks Remarks,vsw.Marks,vsw.CustomerId,vsw.CompanyId  --,vsw.EndDeliveryId DeliveryMethodId
                        ,vsw.GoodsName,sc.FExternalNO ExternalNO,sc.FEstimatedArrivalDate ETADate
                        from T_SAL_Container sc 
					    left join T_SAL_Container_W scw on scw.FCONTAINERID=sc.FId 
                        left join V_SAL_WayBill vsw on scw.FWAYBILLID = vsw.Id
                        where sc.FInsideNO in @InsideNOs
                        order by vsw.Marks  ;";
                    }
                    else
                    {
                        // For every other company, link rows are grouped by consignee, waybill and
                        // container columns, and quantity, volume and weight are summed; e.g. two
                        // links of one waybill in one container with QTY 3 and 5 give a single row
                        // with QTY 8.
                        sql = $@"select Address as ShipToADDR,Tel as ShipToTel,Postcode ShipToPostCode,Consignees as ShipToContact,State as ShipToState,vsw.City ShipToCity
                        ,vsw.PortId ShipToCountry,sc.FInsideNO ContainerNo,sum(scw.FQTY) QTY,sum(isnull(scw.FDELIVERVOLUME,scw.FVOLUME)) Volume,sum(scw.FWEIGHT) Weight
                        ,sc.FID ContainerId,vsw.Number Number,vsw.PsRemarks Remarks,vsw.Marks,vsw.CustomerId,vsw.CompanyId  --,max(vsw.EndDeliveryId) DeliveryMethodId
                        ,vsw.GoodsName,sc.FExternalNO ExternalNO,sc.FEstimatedArrivalDate ETADate
                        from T_SAL_Container sc 
					    left join T_SAL_Container_W scw on scw.FCONTAINERID=sc.FId 
                        left join V_SAL_WayBill vsw on scw.FWAYBILLID = vsw.Id
                        where sc.FInsideNO in @InsideNOs
                        group by Address,Tel,Postcode,Consignees,vsw.Marks,vsw.CompanyId,vsw.State,vsw.PsRemarks,vsw.GoodsName,sc.FEstimatedArrivalDate
                        ,sc.FInsideNO,sc.FID,vsw.City,vsw.PortId,vsw.Id,vsw.Number,vsw.Marks,vsw.CustomerId,vsw.CompanyId ,sc.FExternalNO
                        order by vsw.Marks  ;";
                    }
                    deliveryOrderModels = conn.Query<DeliveryOrderModel>(sql, insideNOParam, tran).ToList();
                    sql = string.Empty;
                    foreach (var item in deliveryOrderModels)
                    {
                        // New delivery records start as 待入仓, which the status check above then
                        // reports as not 未同步, so synchronizing the same container again is
                        // refused.
                        item.Status = "待入仓";
                        long containerId = Convert.ToInt32(item.ContainerId);
                        item.ContainerId = null;
                        item.StorageDate = insideNOCollectionModel.time;
                        // OrderType is assigned only for one LoginCompany value; otherwise it
                        // keeps whatever the query mapping left in it.
                        if (userSession.LoginCompany == "蓝翼")
                        {
                            item.OrderType = "LY";
                        }
                        //转换时效
                        item.ShipToState = BaseDataDALHelper.PostCodeArea(item.ShipToPostCode, item.ShipToState, postcodeLists);
                        //在插入的时候根据实体model的属性自动转换成插入的字符串
                        SearchFormateModel formateModel = CommonFunctionHelper.GetSearchFormate(item);
                        // GetSearchFormate builds the column list and values clause from the
                        // model. A null result aborts the whole batch, and because nothing is
                        // committed yet, earlier inserts are not kept.
                        if (formateModel == null)
                            throw new Exception("插入内容不能为空！");
                        sql = $@"insert T_SAL_Deliver {formateModel.InsertField}
                                                                values {formateModel.InsertValue};SELECT SCOPE_IDENTITY();";
                        // item is the parameter object, so Dapper binds its properties by name;
                        // SCOPE_IDENTITY returns the identity this insert created in the current
                        // scope.
                        int id = conn.QueryFirstOrDefault<int>(sql, item, tran);
                    }

                    // A single log entry covers the whole batch and lists every requested
                    // container number, including any that were not found.
                    List<OperationLogModel> operationLogs = new List<OperationLogModel>();
                    operationLogs.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = deliveryOrderModels[0].ContainerId,
                        TableName = "T_SAL_Deliver",
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "柜子同步",
                        Contents = string.Format($"柜子{string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray())}同步数据成功"),
                        JsonData = "",
                        Remarks = ""
                    });

                    //日志
                    CommonDALHelper.WriteOperateLog(operationLogs, conn, tran);

                    // The success message is logged before the commit, so a failing commit leaves
                    // this message followed by the failure message from the catch block.
                    logger.Info("柜子同步数据成功,参数：" + StringUtils.JsonToString(insideNOCollectionModel.InsideNOCollection) + "查询到的运单" + StringUtils.JsonToString(deliveryOrderModels));
                    // Commit makes all inserted delivery records and the log entry permanent
                    // together.
                    tran.Commit();
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                // The null-conditional access keeps the logging line from throwing when the
                // request object is null; the original exception is then rethrown to the caller.
                logger.Info("柜子同步失败,参数：" + StringUtils.JsonToString(insideNOCollectionModel?.InsideNOCollection) + "查询到的柜子" + StringUtils.JsonToString(查询到的柜子) + "错误：" + ex.Message);
                throw ex;
            }

            return flag;
        }
        #endregion

        #region 柜子卸载
        /// <summary>
        /// 柜子卸载
        /// </summary>
        /// <param name="userSession">登陆用户信息</param>
        /// <param name="insideNOCollectionModel">待卸载的柜子信息</param>
        /// <returns></returns>
        public static bool CabinetUnloading(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            // As in synchronization, true is the only value returned. Failures before the commit
            // surface as exceptions, and a failed push after the commit does not change the
            // result.
            bool flag = false;
            IDbTransaction tran = null;

            List<NewContainerModel> 查询到的柜子 = new List<NewContainerModel>();
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception(string.Format($"传入的参数不对，请选择需要同步的柜子! "));
                }

                if (string.IsNullOrWhiteSpace(insideNOCollectionModel.time))
                    insideNOCollectionModel.time = DateTime.Now.ToString();

                // Filled from the query rows: numbers to push after the commit, delivery records
                // to update, and distinct container ids for tracking.
                List<string> 预配单号 = new List<string>();
                List<long> DeliverIds = new List<long>();
                List<long> ContainerIds = new List<long>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    tran = conn.BeginTransaction();
                    // Only delivery rows in DeliveryStatus.Warehouse are picked, joined to their
                    // container by InsideNO. A container without such rows contributes nothing;
                    // e.g. passing A and B where only A has such rows updates only A's records.
                    var sql = $@"select sd.FCONTAINERNO InsideNO,sc.FId Id,sd.FID DeliverId,sd.FORDERTYPE OrderType
                        from T_SAL_Deliver sd  left join  T_SAL_Container sc on sd.FCONTAINERNO=sc.FInsideNO
                        where sd.FCONTAINERNO in @InsideNOs and sd.FSTATUS='{DeliveryStatus.Warehouse}' ;";


                    查询到的柜子 = conn.Query<NewContainerModel>(sql, new { InsideNOs = insideNOCollectionModel.InsideNOCollection }, tran).ToList();

                    if (查询到的柜子 != null && 查询到的柜子.Count > 0)
                    {

                        foreach (var item in 查询到的柜子)
                        {
                            // Container ids are de-duplicated because a container contributes one
                            // row per delivery record. The left join leaves Id null when no
                            // T_SAL_Container has the number, and such rows are skipped.
                            if (item.Id != null && item.Id > 0)
                            {
                                long idl = Convert.ToInt32(item.Id);
                                if (!ContainerIds.Contains(idl))
                                {
                                    ContainerIds.Add(idl);
                                }
                            }
                            // Only rows with OrderType YH produce a number for the later push; it
                            // comes from ReplaceFirstOccurrence called on InsideNO with YH and an
                            // empty replacement, and each result is kept once.
                            if (!string.IsNullOrWhiteSpace(item.OrderType) && item.OrderType == "YH" && !string.IsNullOrWhiteSpace(item.InsideNO))
                            {
                                string preAllocatedNo = BaseDataDALHelper.ReplaceFirstOccurrence(item.InsideNO, "YH", "");
                                if (!预配单号.Contains(preAllocatedNo))
                                {
                                    预配单号.Add(preAllocatedNo);
                                }
                            }
                            if (item.DeliverId != null && item.DeliverId > 0)
                            {
                                // Each row is one delivery record, so these ids identify exactly
                                // the records that were in warehouse status.
                                DeliverIds.Add(Convert.ToInt32(item.DeliverId));
                            }
                        }
                    }
                    else if (查询到的柜子 == null || 查询到的柜子.Count <= 0)
                    {
                        throw new Exception(string.Format($"传入的柜子未找到"));
                    }
                    // The ids are joined into a quoted IN list, e.g. ids 5 and 9 give ('5','9').
                    // Every record gets the same unloading date from @Time and moves to
                    // DeliveryStatus.Uninstalled.
                    sql = $@"update T_SAL_Deliver set FUNLOADINGDATE=@Time,FStatus='{DeliveryStatus.Uninstalled}'
                                                                where FID in ('{string.Join("','", DeliverIds.ToArray())}');";
                    var aa = conn.QueryFirstOrDefault<int>(sql, new { Time = insideNOCollectionModel.time }, tran);
                    //添加追踪节点
                    var supportInfo = CommonCache.GetSupportInfoBySupportInfoNumber("YWCXZ");//一单多柜卸载（父柜推送）
                    var SupportInfoSql = "";
                    // Tracking SQL is built only when at least one container id was found and the
                    // support-info entry exists with a positive Id; otherwise SupportInfoSql stays
                    // empty and the Execute below is skipped.
                    if (ContainerIds != null && ContainerIds.Count > 0 && supportInfo != null && supportInfo.Id > 0)
                    {
                        foreach (var iccid in ContainerIds)
                        {
                            // One T_SAL_CONTAINER_T row per distinct container, all sharing the
                            // same track id, user and @Time.
                            SupportInfoSql += $@"insert T_SAL_CONTAINER_T(FCONTAINERID,FTRACKID,FCREATERID,FCREATEDATE)
                                    values({iccid} ,{supportInfo.Id},{userSession.UserId},@Time);";
                        }
                        string containerIdsstrt = string.Join(@",", ContainerIds.ToArray());
                        // For each container, the inner query takes the T_SAL_CONTAINER_T row with
                        // the latest FCREATEDATE and joins its track to T_BD_SUPPORTINFO. It
                        // builds FNAME, a comma and the date in style 23 (yyyy-mm-dd), and stores
                        // that text in FNEWTRACK. The rows inserted above run first in the same
                        // batch, so they take part in that comparison.
                        SupportInfoSql += $@"update t1 set t1.FNEWTRACK = t2.track from T_SAL_CONTAINER t1
                                    inner join (
                                    select a.FCONTAINERID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 23) as track from T_SAL_CONTAINER_T a inner join
                                    (
                                    select FCONTAINERID,max(FCREATEDATE) as FCREATEDATE from T_SAL_CONTAINER_T group by FCONTAINERID
                                    )  as b on a.FCONTAINERID = b.FCONTAINERID and a.FCREATEDATE = b.FCREATEDATE
                                    inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                    where a.FCREATEDATE is not null
                                    ) as t2 on t1.FID = t2.FCONTAINERID where t1.FID in ({containerIdsstrt});";
                    }
                    if (!string.IsNullOrWhiteSpace(SupportInfoSql))
                        conn.Execute(SupportInfoSql, new { Time = insideNOCollectionModel.time }, tran);

                    List<OperationLogModel> operationLogs = new List<OperationLogModel>();
                    // BillId is taken from the first row the warehouse-status query returned.
                    operationLogs.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = 查询到的柜子[0].DeliverId,
                        TableName = "T_SAL_Deliver",
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "柜子卸载",
                        Contents = string.Format($"柜子{string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray())}卸载成功"),
                        JsonData = "",
                        Remarks = ""
                    });

                    logger.Info("柜子卸载成功,参数：" + StringUtils.JsonToString(insideNOCollectionModel.InsideNOCollection) + "查询到的运单" + StringUtils.JsonToString(查询到的柜子));
                    //日志
                    CommonDALHelper.WriteOperateLog(operationLogs, conn, tran);


                    // Commit happens before the pre-allocation push. If the push fails, the unload
                    // stays committed, and the push error is only logged.
                    tran.Commit();
                    flag = true;

                    // The push runs only when YH-type rows were found. It sends the derived
                    // numbers with type YWCXZ and reuses the request's time and Token.
                    if (预配单号 != null && 预配单号.Count > 0)
                    {
                        InsideNOCollectionModel inside = new InsideNOCollectionModel()
                        {
                            InsideNOCollection = 预配单号,
                            type = "YWCXZ",
                            time = insideNOCollectionModel.time,
                            Token = insideNOCollectionModel.Token
                        };

                        try
                        {
                            PushInsideNOAddContainerTrack(inside, userSession);
                        }
                        catch (Exception pushEx)
                        {
                            // A push failure is only logged, so the committed unload stands and
                            // the method still returns true.
                            logger.Info("柜子卸载预配推送失败,参数：" + StringUtils.JsonToString(预配单号) + "错误：" + pushEx.Message);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Catches every failure before the commit and any failure building the push
                // request; it logs the requested numbers and rows read so far, then rethrows.
                logger.Info("柜子卸载失败,参数：" + StringUtils.JsonToString(insideNOCollectionModel?.InsideNOCollection) + "查询到的柜子" + StringUtils.JsonToString(查询到的柜子) + "错误：" + ex.Message);
                throw ex;
            }

            return flag;
        }
        #endregion

    }
}
