/*
 * Finds waybill volume rows that still have unloaded quantity, pre-loads them into a container,
 * edits a container and its loaded rows, and pushes finished containers for customer 'T2' to an
 * external HTTP service. Pre-loading and editing both check their input first, then write inside
 * one SQL transaction. After the commit they refresh container statistics for the affected waybill
 * ids. The push path reads finished, unpushed containers with their loaded rows, posts them as
 * JSON, and sets FISPUSH=1 only when the reply code is "0". The bool-returning methods either
 * return true or throw, so callers learn of failure through exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dapper;
using System.Data;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 查询待装柜的运单体积信息
        /// </summary>
        /// <param name="IdCollection">运单ID集合</param>
        /// <param name="VolumeIdCollection">运单体积ID集合</param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryWaitLoadingWayBillVolume(List<string> IdCollection, List<string> VolumeIdCollection)
        {
            List<V_WayBillModel> lstWayBillVolume = new List<V_WayBillModel>();
            try
            {
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Remaining amounts are the volume row's FQTY, FWeight and FVolume minus the
                    // sums already in T_SAL_CONTAINER_W for the same waybill and volume id, across
                    // all containers. For example, FQTY 10 with 4 already loaded gives QTY 6. Rows
                    // whose remaining QTY is 0 or less are dropped, so a fully loaded volume row
                    // is left out of the result. Weight and volume are cast to three decimals.
                    string sql = string.Format(@"select Id,Number,CustomerNumber,CustomerName,PortId,v.FID as VolumeId,
                                                     (v.FQTY-(isnull(d.cQty,0))) as QTY,Convert(decimal(23,3),(v.FWeight-(isnull(d.cWeight,0)))) as Weight,Convert(decimal(23,3),(v.FVolume-(isnull(d.cVolume,0)))) as Volume
                                                    ,isnull(v.FGoodsName,'') GoodsName_V,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,GoodsNatureName,Status,Remarks
                                                    ,GoodsNatureId,IsCombine,Postcode,Address,Tel,Marks,Consignees,PackedDate,a.TrackNo
                                                    from V_SAL_WayBill a  left join T_SAL_WAYBILL_V v on v.FWAYBILLId=a.Id 
                                                    left join (select FWAYBILLID,FVOLUMEID,sum(FQTY) as cQty,sum(FWeight)as cWeight,sum(FVOLUME) AS cVolume,
                                                    case FWAYBILLID when null then '' else '已预装柜' end as IsEstimated from T_SAL_CONTAINER_W  group by FWAYBILLID,FVOLUMEID) as d
                                                    on a.Id=d.FWAYBILLID and d.FVOLUMEID=v.FID
                                                                where Id in @Ids and v.FID in @VolumeIds and (v.FQTY-(isnull(d.cQty,0)))>0 ;");

                    // Dapper expands each list into an IN list. Because the two filters are
                    // independent and the join ties each volume to its waybill, any requested
                    // volume id that belongs to any requested waybill id matches.
                    lstWayBillVolume = conn.Query<V_WayBillModel>(sql,
                        new
                        {
                            Ids = IdCollection,
                            VolumeIds = VolumeIdCollection,
                        }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstWayBillVolume;
        }
        /// <summary>
        /// 运单体积预装柜
        /// </summary>
        /// <param name="containerModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool EstimatedContainerToVolume(ContainerModel containerModel, UserSession userSession)
        {
            bool result = false;
            IDbTransaction transaction = null;
            try
            {
                // An Id of 0 is treated the same as no container being chosen.
                if (containerModel == null || containerModel.Id == 0)
                {
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }
                if (containerModel.WayBillCollection == null || containerModel.WayBillCollection.Count == 0)
                {
                    throw new Exception("运单信息不能为空！");
                }
                // Nullable ids fall back to 0 and are compared as strings, so an item with no Id
                // becomes "0" here rather than failing.
                List<string> IdCollection = containerModel.WayBillCollection.Select(i => i.Id.GetValueOrDefault().ToString()).ToList();
                List<string> VolumeIdCollection = containerModel.WayBillCollection.Select(i => i.VolumeId.GetValueOrDefault().ToString()).ToList();

                #region 判断传入运单体积信息的合法性

                if (VolumeIdCollection == null || !(VolumeIdCollection.Count > 0))
                {
                    throw new Exception("运单体积Id不能为空！");
                }
                if (VolumeIdCollection.Count < IdCollection.Count)
                {
                    throw new Exception("运单体积！");
                }

                // Only waybills that still have at least one matching volume row with quantity
                // left come back.
                List<V_WayBillModel> lstWayBillVolume = QueryWaitLoadingWayBillVolume(IdCollection, VolumeIdCollection);
                // Except compares the string ids and removes duplicates. If waybills 5 and 7 are
                // requested and 7 has nothing left to load, the message below lists 7.
                List<string> WayBillIdCollection = IdCollection.Except(lstWayBillVolume.Select(i => i.Id.GetValueOrDefault().ToString()).ToList()).ToList();
                if (WayBillIdCollection != null && WayBillIdCollection.Count > 0)
                {
                    throw new Exception(string.Format("运单{0}不可预装柜，请检查运单体积是否已装柜", string.Join(",", WayBillIdCollection)));
                }
                #endregion
                long? ContainerId = containerModel.Id;
                // The container's EndPortId and ShippingMethodId come from this detail record and
                // drive the two consistency checks that follow.
                V_ContainerModel v_Container = QueryContainerDetail(ContainerId.ToString(), "");

                //判断客户传入的柜子目的港和运单目的港是否一致
                List<V_WayBillModel> lstWayBill_Port = lstWayBillVolume.Where(i => i.PortId != v_Container.EndPortId).ToList();
                // The port check is skipped when the login company string is contained in a fixed
                // literal. Otherwise the ids of all waybills whose port differs from the
                // container's end port are reported together.
                if (lstWayBill_Port.Count > 0 && "德羽".Contains(userSession.LoginCompany) == false)
                {
                    List<string> PortIdMismatch_List = lstWayBill_Port.Select(i => i.Id.GetValueOrDefault().ToString()).ToList();
                    throw new Exception(string.Format("传入运单{0}的目的港信息和柜子目的港信息不同，不可预装柜！", string.Join(",", PortIdMismatch_List)));
                }
                //判断客户传入的柜子运输方式和运单运输方式是否一致
                if (v_Container.ShippingMethodId > 0 && userSession.LoginCompany != "扬城" && userSession.LoginCompany != "志通"
                    && userSession.LoginCompany != "六象" && userSession.LoginCompany != "东马" && userSession.LoginCompany != "菲律宾测试")
                {
                    // This runs only when the container has a shipping method (> 0) and the login
                    // company is not one of a fixed list of exempt names. Every waybill whose
                    // method differs is reported.
                    List<V_WayBillModel> lstWayBill_ShippingMethod = lstWayBillVolume.Where(i => i.ShippingMethodId != v_Container.ShippingMethodId).ToList();
                    if (lstWayBill_ShippingMethod.Count > 0)
                    {
                        List<string> ShippingMethodMismatch_List = lstWayBill_ShippingMethod.Select(i => i.Id.GetValueOrDefault().ToString()).ToList();
                        throw new Exception(string.Format("传入运单{0}的运输方式和柜子运输方式不同，不可预装柜！", string.Join(",", ShippingMethodMismatch_List)));
                    }
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // The duplicate check, the row inserts and the container status update all
                    // share this transaction. An exception before Commit leaves none of them
                    // committed.
                    transaction = conn.BeginTransaction();

                    //柜子已预装柜运单体积ID
                    string strSQL = string.Format(@"select FVOLUMEID as VolumeId from T_SAL_CONTAINER_W where FContainerId=@ContainerId");
                    // These are the volume ids already loaded into this container. Intersecting
                    // them with the requested ones stops the same volume row from being added to
                    // the same container twice.
                    List<long> lstVolumeId_c = conn.Query<long>(strSQL, new
                    {
                        ContainerId = containerModel.Id,
                    }, transaction).ToList();
                    List<long> lstVolumeId_w = containerModel.WayBillCollection.Select(i => i.VolumeId.GetValueOrDefault()).ToList();
                    List<long> lstWaybill_c = lstVolumeId_c.Intersect(lstVolumeId_w).ToList();
                    if (lstWaybill_c != null && lstWaybill_c.Count > 0)
                    {
                        List<ContainerWaybillModel> lstContainerWaybill = containerModel.WayBillCollection.Where(i => lstWaybill_c.Contains(i.VolumeId.GetValueOrDefault())).ToList();
                        // The message uses WayBillId as the caller sent it, because WayBillId is
                        // copied from Id only in the insert loop below.
                        List<long> UsedItems = lstContainerWaybill.Select(i=>i.WayBillId.GetValueOrDefault()).ToList();
                        throw new Exception(string.Format("运单{0}已在所选柜子。如需继续装柜，请到柜子详情刷新运单体积信息！", string.Join(",", UsedItems)));
                    }
                    foreach (var item in containerModel.WayBillCollection)
                    {
                        // These changes are made on the caller's own item objects, so
                        // containerModel.WayBillCollection shows them after the call returns.
                        // ShippingMethodId and Number are cleared before the column and value
                        // lists are built from the item.
                        item.ContainerId = containerModel.Id;
                        item.WayBillId = item.Id;
                        item.ShippingMethodId = null;
                        item.Number = null;
                        SearchFormateModel search = CommonFunctionHelper.GetSearchFormate(item);
                        // GetSearchFormate supplies the column and value lists. Dapper then binds
                        // the item's properties by name for each insert.
                        string strSQLInsert = string.Format(@"insert T_SAL_CONTAINER_W {0}
                                                                values {1};", search.InsertField, search.InsertValue);

                        conn.Execute(strSQLInsert, item, transaction);

                        #region 记录操作日志
                        // One log entry is written per inserted row. It stores the item as
                        // serialized after the changes above, with the local time formatted by the
                        // current culture.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = containerModel.CreaterId,
                            BillId = item.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "预装柜",
                            Contents = string.Format("运单{0}预装柜", item.Id),
                            JsonData = JsonConvert.SerializeObject(item),
                        }, conn);
                        #endregion
                    }
                    //更新柜子状态为装柜中
                    conn.Execute(@"Update T_SAL_CONTAINER set FESTIMATEDOPERATOR=@EstimatedOperator,
                                                    FESTIMATEDDATE=getdate(),FSTATUS=@Status where FID=@Id", new
                    {
                        EstimatedOperator = containerModel.CreaterId,
                        Status = ContainerStatus.Containing,
                        Id = containerModel.Id
                    }, transaction);
                    // The commit comes only after the container status has been set to Containing,
                    // so the new rows and the status change are committed together.
                    transaction.Commit();

                    // Statistics are refreshed after the commit and outside the transaction, so
                    // they read the committed rows. They are keyed by the waybill ids that were
                    // just loaded.
                    UpdateContainerStatistics(containerModel.WayBillCollection.Select(i => i.Id.GetValueOrDefault()).ToList());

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
        /// 修改柜子体积信息
        /// </summary>
        /// <param name="containerModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool ModifyContainerVolume(ContainerModel containerModel, UserSession userSession)
        {
            // Logs the deliver value and InsideNO before any checks run, so even rejected edits
            // are recorded.
            logger.Info("派送商记录 ModifyContainerVolume:" + containerModel.Deliver+",Id:"+containerModel.InsideNO);
            bool result = false;
            IDbTransaction transaction = null;
            try
            {
                // Blank date strings are set to null, so they are not passed to the update as
                // empty text.
                if (string.IsNullOrWhiteSpace(containerModel.EstimatedArrivalDate))
                {
                    containerModel.EstimatedArrivalDate = null;
                }
                if (string.IsNullOrWhiteSpace(containerModel.ExpectedDeliveryDate))
                {
                    containerModel.ExpectedDeliveryDate = null;
                }
                if (string.IsNullOrWhiteSpace(containerModel.StartDate))
                {
                    containerModel.StartDate = null;
                }

                // The SET list and the WHERE clause (PKField) are both built from containerModel.
                // A missing key stops the update before anything touches the database.
                SearchFormateModel search = CommonFunctionHelper.GetSearchFormate(containerModel);
                if (search == null) throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(search.PKField)) throw new Exception("更新时不能没有主键！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //过滤未装柜的柜子，以防装柜后柜子到港信息被替换掉
                    List<ContainerModel> lstContainer = conn.Query<ContainerModel>(@"select FId as Id,FINSIDENO AS InsideNO,FShippingMethodId as ShippingMethodId from T_SAL_CONTAINER where FID=@Id and FSTATUS<>@Status",
                        new
                        {
                            Id = containerModel.Id,
                            Status = ContainerStatus.Finish,
                        }, transaction).ToList();
                    // Editing needs a container that exists and is not Finish. This lookup runs
                    // before the transaction begins, while transaction is still null.
                    if (lstContainer == null || lstContainer.Count < 1)
                    {
                        throw new Exception("柜子不存在或已完成装柜!不可修改");
                    }
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    string strSQLUpdate = string.Format(@"Update T_SAL_CONTAINER set {0}
                                                                where  {1};", search.UpdateField, search.PKField);
                    // Dapper binds containerModel's properties to the parameters in the generated
                    // SET and WHERE text.
                    conn.Execute(strSQLUpdate, containerModel, transaction);

                    //修改之前运单主Id
                    List<long> lstWayBillId = conn.Query<long>(@"select FWAYBILLID as Id  from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId ", new
                    {
                        ContainerId = containerModel.Id,
                        Ids = containerModel.WayBillCollection.Select(i => i.Id),
                    }, transaction).ToList();
                    //删除修改之后被删除的运单
                    if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                    {
                        // The sent items carry T_SAL_CONTAINER_W row ids (FID) in Id, not waybill
                        // ids. This query maps the rows that still exist to their waybill ids.
                        List<long> lstWayBillId_Container = conn.Query<long>(@"select FWAYBILLID as Id from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId and FID in @Ids ", new
                        {
                            ContainerId = containerModel.Id,
                            Ids = containerModel.WayBillCollection.Select(i => i.Id).ToList(),
                        }, transaction).ToList();
                        // The statistics refresh covers both the ids previously in the container
                        // and the waybill ids of the rows now sent, so rows that are removed are recalculated as well.
                        lstWayBillId = lstWayBillId.Union(lstWayBillId_Container).ToList();
                        // Every row of this container whose FID was not sent is deleted. For rows
                        // 11, 12 and 13 with 11 and 13 sent, row 12 is removed.
                        conn.Execute(@"delete T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId and FID not in @Ids ", new
                        {
                            ContainerId = containerModel.Id,
                            Ids = containerModel.WayBillCollection.Select(i => i.Id).ToList(),
                        }, transaction);
                    }
                    else if(containerModel.FormNO != null &&  containerModel.FormNO.ToUpper()== "CONTAINERADD")
                    {
                        // With no rows sent, the container's rows are all cleared only when FormNO
                        // equals CONTAINERADD, ignoring case. Otherwise nothing is deleted.
                        conn.Execute(@"delete T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId ", new
                        {
                            ContainerId = containerModel.Id                           
                        }, transaction);
                    }
                    //判断客户传入的柜子运输方式和运单运输方式是否一致
                    if (containerModel.ShippingMethodId > 0 && userSession.LoginCompany != "扬城" && userSession.LoginCompany != "志通"
                        && userSession.LoginCompany != "六象" && userSession.LoginCompany != "东马" && userSession.LoginCompany != "菲律宾测试")
                    {
                        // Compares against the ShippingMethodId sent in the model, not the stored
                        // one, and reports mismatches by Number. This throw comes after the update
                        // and deletes have run but before Commit, so none of them are committed.
                        List<ContainerWaybillModel> lstWayBill_ShippingMethod = containerModel.WayBillCollection.Where(i => i.ShippingMethodId != containerModel.ShippingMethodId).ToList();
                        if (lstWayBill_ShippingMethod.Count > 0)
                        {
                            List<string> ShippingMethodMismatch_List = lstWayBill_ShippingMethod.Select(i => i.Number).ToList();
                            throw new Exception(string.Format("传入运单{0}的运输方式和柜子运输方式不同，不可预装柜！", string.Join(",", ShippingMethodMismatch_List)));
                        }
                    }
                    foreach (var item in containerModel.WayBillCollection)
                    {
                        // Each sent row's quantity, volume, weight and serial number are
                        // overwritten by its FID, and the row keeps its container and waybill
                        // links.
                        conn.Execute(@"Update T_SAL_CONTAINER_W set FQTY=@QTY,FVOLUME=@Volume,FWEIGHT=@Weight,FSERIALNUMBER=@SerialNumber where FID=@Id;", item, transaction);
                    }
                    transaction.Commit();

                    // Runs after the commit, using the union of the waybill ids that were in the
                    // container before and the ids behind the rows sent.
                    UpdateContainerStatistics(lstWayBillId);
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
        /// 拉取柜子信息
        /// </summary>
        /// <param name="batchWaybillDeclare"></param>
        /// <returns></returns>
        public static bool BatchPushContainer_YH(BatchWaybillDeclare batchWaybillDeclare)
        {
            bool result = false;
            List<ContainerModel> containerModels = new List<ContainerModel>();
            try
            {
                #region 获取装柜完成的T2的柜子信息
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Selects finished containers not yet pushed (FISPUSH null or not 1) that hold
                    // at least one row whose waybill customer number is 'T2'. DISTINCT collapses
                    // the duplicates that the join to container rows creates.
                    containerModels = conn.Query<ContainerModel>(string.Format(@"select distinct a.FId as Id,FINSIDENO AS InsideNO,FLOADINGDATE as  LoadingDate,  
                                                            FEXTERNALNO	ExternalNO,FTITLENO	TitleNO,FESTIMATEDARRIVALDATE EstimatedArrivalDate,	a.FREMARKS Remarks,	
                                                            FEXPECTEDDELIVERYDATE ExpectedDeliveryDate,a.FSTATUS Status,FENDPORTID EndPortId ,b.FNumber EndPortNumber
                                                                from T_SAL_CONTAINER a left join T_BD_SUPPORTINFO b on b.FId=a.FENDPORTID
                                                            left join T_SAL_CONTAINER_W e on a.FId =e.FCONTAINERID
                                                            left join T_SAL_WAYBILL c on c.FID=e.FWAYBILLID
                                                            left join T_BD_CUSTOMER d on d.FID=c.FCUSTOMERID 
                                                            where a.FSTATUS=@Status and isnull(a.FISPUSH,0)<>1 and d.FNUMBER='T2' "), new
                    {
                        Status = ContainerStatus.Finish,
                    }).ToList();
                    if (containerModels != null && containerModels.Count > 0)
                    {
                        foreach (var item in containerModels)
                        {
                            // One query runs per container, and only that container's rows for
                            // customer 'T2' are attached to it. Rows of other customers in a mixed
                            // container are not sent.
                            string strSQL = string.Format(@"select a.FCONTAINERID ContainerId,a.FWAYBILLID WayBillId,a.FQTY QTY,a.FWEIGHT Weight,	a.FVOLUME Volume,	
                                                    a.FSERIALNUMBER SerialNumber from T_SAL_Container_W a
                                                    left join T_SAL_WAYBILL c on c.FID=a.FWAYBILLID
                                                    left join T_BD_CUSTOMER d on d.FID=c.FCUSTOMERID 
                                                        where FCONTAINERID=@ContainerId and d.FNUMBER='T2'"
                                        );
                            item.WayBillCollection = conn.Query<ContainerWaybillModel>(strSQL, new
                            {
                                ContainerId = item.Id,
                            }).ToList();
                        }
                    }
                }
                #endregion
                logger.Info("查询到的示例客户柜子信息" + StringUtils.JsonToString(containerModels));
                #region 推送数据TT
                if (containerModels != null && containerModels.Count > 0)
                {
                    // The whole batch goes in one request with the caller's token, and success
                    // depends only on the parsed reply code.
                    HttpResponseModel httpResponse = BatchPushContainer_TT(containerModels, batchWaybillDeclare.Token);
                    result = httpResponse.code == HttpResponseCode.Success;
                    if (result)
                    {
                        using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                        {
                            //修改已推送数据
                            string strSQL = string.Format(@"update T_SAL_CONTAINER set FISPUSH=1 where FID in @Ids");
                            // All fetched containers are marked pushed in one statement with no
                            // transaction. If this update throws, the remote side has already
                            // received the batch, and the same containers are selected again next
                            // time.
                            conn.Execute(strSQL, new { Ids = containerModels.Select(i => i.Id).ToList() });
                            logger.Info(string.Format("示例客户柜子{0}拉取成功,参数：{1}", string.Join(",", containerModels.Select(i => i.InsideNO).ToArray()), JsonConvert.SerializeObject(containerModels)));
                        }
                    }
                    else
                    {
                        // A failed reply is raised as an exception carrying the remote message, so
                        // this method never returns false.
                        throw new Exception(httpResponse.msg);
                    }
                }
                else
                {
                    // An empty selection is also reported as an exception rather than as false.
                    throw new Exception("暂无TT的柜子需要拉取");
                }
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// TT系统拉取柜子
        /// </summary>
        /// <param name="containerModels"></param>
        /// <param name="Token"></param>
        /// <returns></returns>
        public static HttpResponseModel BatchPushContainer_TT(List<ContainerModel> containerModels, string Token)
        {
            // The endpoint is fixed in code, and the body is always sent as UTF-8 JSON.
            string url = "https://ttserver.example/api/Container/ReceiveAddContainer_YH";
            string ContentType = "application/json";

            // The payload wraps the containers, with their attached rows, under Outdata next to
            // the token and a fixed customer code.
            var obj = new
            {
                Token = Token,
                custmerCode = "_Y",
                Outdata = containerModels,
            };
            string data = JsonConvert.SerializeObject(obj);
            string strData = CommonFun.HttpPostData(url, data, Encoding.UTF8, ContentType);
            // The reply must be a JSON object. Value<string> turns a numeric code 0 into "0", so
            // either form counts as success.
            JObject jo = JsonConvert.DeserializeObject<JObject>(strData);
            HttpResponseModel httpResponse = new HttpResponseModel();
            if (!string.IsNullOrWhiteSpace(jo.Value<string>("code")) && jo.Value<string>("code") == "0")
            {
                httpResponse.code = HttpResponseCode.Success;
            }
            else
            {
                // A missing, blank or non-zero code is a failure, and the reply's msg is passed on
                // as the error text.
                httpResponse.code = HttpResponseCode.Fail;
                httpResponse.msg = jo.Value<string>("msg");
            }
            // The raw reply, its parsed form and the full payload are logged at error level
            // whatever the outcome.
            logger.Error(string.Format("TT返回数据{0}",strData+",解析后"+ JsonConvert.SerializeObject(jo)+ ",参数：" + JsonConvert.SerializeObject(containerModels)));
            return httpResponse;
        }
    }
}
