/*
 * Updates one container and its waybill links, and rejects the save when the container is
 * finished, has changed since the client loaded it, or would over-allocate a waybill. The status
 * and timestamp checks run on a plain connection. The photo replacement, container update, link
 * removal, link quantity updates, over-allocation check and operation log then share one
 * transaction. After commit, statistics are refreshed for every waybill linked before or after the
 * edit. Any exception is logged with the model and session and rethrown to the caller.
 */
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        #region 柜子管理
        /// <summary>
        /// 修改柜子信息
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static bool ModifyNewContainer(NewContainerModel containerModel, UserSession userSession)
        {
            // Failures rethrow instead of returning false, so a normal return only happens after
            // commit and gives true.
            bool result = false;
            IDbTransaction transaction = null;
            try
            {
                //获取查询条件

                containerModel.ModifierId = userSession.UserId;
                // This keeps the timestamp the client loaded before it is overwritten with the
                // current time, so it can be compared with the stored value further down.
                var modifyDate = containerModel.ModifyDate;
                containerModel.ModifyDate = DateTime.Now.ToString();
                // Blank date strings are turned into null so they are sent as nulls rather than as
                // empty text.
                if (string.IsNullOrWhiteSpace(containerModel.EstimatedArrivalDate)) { containerModel.EstimatedArrivalDate = null; }
                if (string.IsNullOrWhiteSpace(containerModel.ExpectedDeliveryDate)) { containerModel.ExpectedDeliveryDate = null; }
                if (string.IsNullOrWhiteSpace(containerModel.StartDate)) { containerModel.StartDate = null; }
                // The UpdateField and PKField values built here are spliced as SQL text into the
                // UPDATE statement, so a missing key has to be rejected before anything runs.
                SearchFormateModel SearchForamte = CommonFunctionHelper.GetSearchFormate(containerModel);
                if (SearchForamte == null) throw new Exception($"更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(SearchForamte.PKField)) throw new Exception($"更新时不能没有主键！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //查询编辑前的柜子状态
                    string CheckContainerSql = @"select FId as Id,FINSIDENO AS InsideNO,FShippingMethodId as ShippingMethodId
                                                                        ,FSTATUS Status,Convert(nvarchar, FMODIFYDATE,20) as ModifyDate from T_SAL_CONTAINER where FID=@Id ";
                    // The stored modify date is converted with style 20, which gives text in the
                    // form yyyy-mm-dd hh:mi:ss, so it can be compared as a string with the
                    // client's value.
                    var containerList = conn.Query<ContainerModel>(CheckContainerSql, new { Id = containerModel.Id, Status = ContainerStatus.Finish }).ToList();
                    if (containerList != null && containerList.Count > 0)
                    {
                        // A finished container is locked for every login company but one.
                        if (containerList[0].Status == ContainerStatus.Finish && userSession.LoginCompany != "示例甲")
                        {
                            throw new Exception("柜子已完成装柜!不可修改");
                        }
                        // This is an optimistic concurrency check. A client that sends no
                        // timestamp skips it, and a stamp that no longer matches FMODIFYDATE means
                        // another save happened in between.
                        if (modifyDate != null && modifyDate != containerList[0].ModifyDate)
                        {
                            throw new Exception("当前数据已经被其他用户修改，请重新打开页面再修改保存!");
                        }
                    }
                    else
                    {
                        throw new Exception("柜子不存在!不可修改");
                    }
                    // For this one login company, a non-blank lading number must not already be
                    // used on any other container.
                    if (userSession.LoginCompany == "示例乙")
                    {
                        if (!string.IsNullOrWhiteSpace(containerModel.LadingNo))
                        {
                            string ladingCntSql = "select 1 from T_SAL_CONTAINER where FLADINGNO = @LadingNo and FID <> @Id";
                            // QueryFirstOrDefault gives 0 when no row matches and 1 when a
                            // duplicate exists.
                            var cnt = conn.QueryFirstOrDefault<int>(ladingCntSql, new { LadingNo = containerModel.LadingNo, Id = containerModel.Id });
                            if (cnt > 0)
                            {
                                throw new Exception($"提单号{containerModel.LadingNo}已存在！");
                            }
                        }
                    }

                    // Dapper opens and closes a closed connection itself for the queries above,
                    // but BeginTransaction needs the connection open.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    #region 照片
                    List<object> waybillImageArgs = new List<object>();
                    if (containerModel.PhotoCollection != null && containerModel.PhotoCollection.Count > 0)
                    {
                        waybillImageArgs = new List<object>();
                        // Only the first group's ImageList is stored.
                        foreach (string s in containerModel.PhotoCollection[0].ImageList)
                        {
                            var args = new
                            {
                                WaybillId = containerModel.Id,
                                ImageUri = s,
                                TYPE = WayBillStatus.ContainerLoading,
                                FORTABLE = "T_SAL_CONTAINER",
                            };
                            waybillImageArgs.Add(args);
                        }
                        // These statements run in the transaction, so the photo replacement is
                        // rolled back with the rest if a later step throws.
                        string delsql = @"delete T_BD_FILE where TABLEDATAID=@Number and FORTABLE ='T_SAL_CONTAINER' and TYPE = @Type  ;";
                        // The container's existing loading photos are deleted first, so the stored
                        // set ends up equal to the submitted list.
                        conn.Execute(delsql, new { Number = containerModel.Id, Type = WayBillStatus.ContainerLoading }, transaction);
                        string sql = string.Format(@"insert T_BD_FILE(TABLEDATAID,FILEURL,TYPE,FORTABLE) values(@WaybillId,@ImageUri,@TYPE,@FORTABLE);");
                        // Given a list, Dapper runs the INSERT once for each element.
                        int cnt = conn.Execute(sql, waybillImageArgs, transaction);
                    }

                    #endregion

                    // Parameter values come from containerModel properties that match the names
                    // used in the generated clauses.
                    string sqlStr = $@"Update T_SAL_CONTAINER set {SearchForamte.UpdateField}
                                                                where  {SearchForamte.PKField};";
                    conn.Execute(sqlStr, containerModel, transaction);

                    //获取修改之前的柜子运单
                    List<long> containerBillIdsBeforeEdit = null;
                    string sqlbeforeEditWaybill = $@"select FWAYBILLID as Id  from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId ";
                    // Reading the links inside the transaction and buffering them fixes the
                    // pre-edit set before any links are deleted.
                    containerBillIdsBeforeEdit = conn.Query<long>(sqlbeforeEditWaybill, new { ContainerId = containerModel.Id, Ids = containerModel.WayBillCollection?.Select(i => i.Id) }, transaction, true).ToList();

                    //删除原先柜子关联运单
                    if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                    {
                        // A null BillId becomes 0.
                        List<long> containerBillIds = containerModel.WayBillCollection.Select(s => s.BillId.GetValueOrDefault()).ToList();
                        // For example, with links before {1,2,3} and submitted {2,3,4}, link 1 is
                        // deleted and the union {1,2,3,4} is kept for the statistics refresh after
                        // commit.
                        List<long> delContainerBills = containerBillIdsBeforeEdit.Except(containerBillIds).ToList();
                        containerBillIdsBeforeEdit = containerBillIdsBeforeEdit.Union(containerBillIds).ToList();
                        // Dapper expands the IN list into one parameter per id, so chunks of 1000
                        // keep each statement under SQL Server's 2100-parameter limit.
                        for (int i = 0; i < delContainerBills.Count; i += 1000)
                        {
                            List<long> tempWIds = delContainerBills.Skip(i).Take(1000).ToList();
                            // Statistics are cleared only for rows that record this container as
                            // FCONTAINERID_MAX.
                            conn.Execute(@"delete T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId and FWAYBILLID  in @Ids", new { ContainerId = containerModel.Id, Ids = tempWIds }, transaction);
                            //删除多余的运单和柜子相关统计
                            conn.Execute(@" UPDATE T_SAL_WAYBILL_STATISTICS SET FINSIDENO =NULL,FCONTAINERID_MAX = NULL,FESTIMATEDARRIVALDATE = NULL WHERE FCONTAINERID_MAX=@ContainerId and FWAYBILLID  in @Ids", new { ContainerId = containerModel.Id, Ids = tempWIds }, transaction);
                        }
                    }
                    else if ((containerModel.FormNO != null && containerModel.FormNO.ToUpper() == "CONTAINERADD"))
                    {
                        // An empty waybill collection only clears all links for the CONTAINERADD
                        // form. Either way, the pre-edit ids still reach the statistics refresh.
                        conn.Execute(@"delete T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId ", new { ContainerId = containerModel.Id }, transaction);
                        conn.Execute(@" UPDATE T_SAL_WAYBILL_STATISTICS SET FINSIDENO =NULL,FCONTAINERID_MAX = NULL,FESTIMATEDARRIVALDATE = NULL WHERE FCONTAINERID_MAX=@ContainerId", new { ContainerId = containerModel.Id }, transaction);
                    }
                    //对运单件数/体积进行验证
                    var autoShippingMethodIds = "示例丙,示例丁,示例戊,示例戊，示例己,示例庚,示例辛,示例壬";
                    //验证预装柜的柜号运输方式和传入运单的运输方式是否相同
                    if (containerModel.WayBillCollection != null && containerModel.ShippingMethodId > 0 && !autoShippingMethodIds.Contains(userSession.LoginCompany))
                    {
                        // This check runs unless the login company appears within the
                        // comma-separated text above.
                        var errorwayModels = containerModel.WayBillCollection.Where(i => i.ShippingMethodId != containerModel.ShippingMethodId).ToList();
                        if (errorwayModels.Count > 0)
                        {
                            var Numbers = errorwayModels.Select(i => i.Number).ToList();
                            throw new Exception($"传入运单{string.Join(",", Numbers)}的运输方式和柜子运输方式不同，不可预装柜！");
                        }
                    }
                    if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                    {
                        foreach (ContainerWaybillModel containerBill in containerModel.WayBillCollection)
                        {
                            // A missing or non-positive quantity is rejected for every login
                            // company except one.
                            if (containerBill.QTY == null || containerBill.QTY <= 0)
                            {
                                if (userSession.LoginCompany != "示例甲")
                                {
                                    throw new Exception("装柜件数不可小于零。");
                                }
                            }
                            #region 修改关联运单
                            // This updates an existing link row matched by its FID. A submitted
                            // waybill without a matching link row changes nothing here.
                            string sqlupdateWaybill = "Update T_SAL_CONTAINER_W set FQTY=@QTY,FVOLUME=@Volume,FWEIGHT=@Weight,FSERIALNUMBER=@SerialNumber where FID=@Id;";
                            conn.Execute(sqlupdateWaybill, containerBill, transaction);
                        }
                    }
                    // Link quantities and volumes are summed per waybill across all containers and
                    // compared with the waybill's own totals. For example, a waybill with FQTY 10
                    // linked as 6 and 7 gives sQTY -3, and the message reports 3. Volume overruns
                    // of up to 0.001 are tolerated.
                    string sqlquery = string.Format(@"select a.FNUMBER as Number,a.FQTY-b.QTY as sQTY, a.FVOLUME-b.Volume as sVolume from T_SAL_WAYBILL a left join  
                                                (select FWAYBILLID, sum(FQTY) as QTY ,sum(FVOLUME) as Volume from T_SAL_CONTAINER_W group by FWAYBILLID) b on a.FID = b.FWAYBILLID
                                                    where ( (b.QTY-a.FQTY) >0 or (b.Volume-a.FVOLUME) > 0.001 )
                                                    and  a.FID in (select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId) ");
                    // Passing the transaction lets this query see the uncommitted link updates
                    // made above.
                    var waybillvalidList = conn.Query<dynamic>(sqlquery, new { ContainerId = containerModel.Id }, transaction, true).ToList();
                    if (waybillvalidList.Count > 0)
                    {
                        // Throwing here rolls back the uncommitted photo, link and container changes;
                        // only the first offending waybill is reported.
                        throw new Exception($"运单{waybillvalidList[0].Number},件数超出{-waybillvalidList[0].sQTY}件，体积超出{-waybillvalidList[0].sVolume}m³");
                    }
                    #endregion region

                    #region 记录操作日志
                    // The log row goes through the same connection and transaction, so it is
                    // stored only if the edit commits.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = containerModel.ModifierId,
                        BillId = containerModel.Id,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "修改柜子",
                        Contents = $"修改柜子{containerModel.InsideNO}",
                        JsonData = JsonConvert.SerializeObject(containerModel),

                    }, conn, transaction);
                    #endregion
                    transaction.Commit();
                    logger.Info("修改柜子成功，参数：" + StringUtils.JsonToString(containerModel) + "操作人：" + StringUtils.JsonToString(userSession));
                    if (containerBillIdsBeforeEdit != null && containerBillIdsBeforeEdit.Count > 0)
                    {
                        // This refresh runs after commit and outside the transaction. If it
                        // throws, the edit stays saved but the caller still receives an exception.
                        UpdateContainerStatistics(containerBillIdsBeforeEdit);
                    }
                    result = true;
                }
            }
            catch (Exception exc)
            {
                // The failure is logged at Info level with the message and the serialized inputs.
                // Rethrowing leaves the open transaction uncommitted, and it is rolled back when
                // the connection is disposed.
                logger.Info("修改柜子失败，错误信息：" + exc.Message + "，参数：" + StringUtils.JsonToString(containerModel) + "，操作人：" + StringUtils.JsonToString(userSession));
                throw exc;
            }

            return result;
        }
        #endregion
    }
}
