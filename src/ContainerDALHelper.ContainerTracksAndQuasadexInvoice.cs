/*
 * Records and removes tracking events for containers identified by their inside numbers, asks a
 * remote service to remove tracks, and exports an invoice workbook for selected waybills. The add
 * and delete methods follow the same steps: validate the request, resolve the track type through
 * CommonCache, and look up the containers with Dapper. They then run one SQL batch in a single
 * transaction that changes the event table T_SAL_CONTAINER_T and recomputes each container's
 * FNEWTRACK summary from its newest event. The operation log is written on that same transaction
 * before commit. The remote call does not touch the database, and the export queries waybill,
 * customer, fee and container data, restores the caller's order and hands the rows to ExcelHeper.
 */
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 根据柜号批量添加相应的轨迹
        /// </summary>
        /// <param name="userSession">登入用户信息</param>
        /// <param name="insideNOCollectionModel">柜号</param>
        /// <returns></returns>
        public static bool BatchAddContainerTrackByInsideNO(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            // Set to true only after Commit; every earlier failure throws, so the caller gets true
            // or an exception.
            bool isSuccess = false;
            // Declared before the try so one transaction spans the whole using block; it is never
            // rolled back explicitly.
            IDbTransaction dbTransaction = null;
            // Declared before the try so the catch block can log whatever containers had been
            // found when a failure happened.
            List<ContainerModel> containerModels = new List<ContainerModel>();
            List<DeliveryOrderModel> deliveryOrderModelList = new List<DeliveryOrderModel>();
            try
            {
                //1.检查参数
                if (insideNOCollectionModel is null || insideNOCollectionModel.InsideNOCollection is null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    // Rejects a null request, a null list or an empty list before any cache or
                    // database access.
                    throw new Exception(string.Format("传入的参数不对，柜号不可为空! "));
                }

                //2.基础数据判断
                SupportInfoModel supportInfoModel = null;
                // When type is blank, supportInfoModel stays null and fails the null check below.
                // A null is also returned by the cache for a type code that is given but not found.
                if (!string.IsNullOrWhiteSpace(insideNOCollectionModel.type))
                {
                    // Resolves the type code to the support-info record whose Id is stored as
                    // FTRACKID and whose FNAME later forms the FNEWTRACK text.
                    supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber(insideNOCollectionModel.type);
                }
                if (supportInfoModel is null)
                {
                    logger.Info("添加柜子轨迹失败,未找到轨迹信息 参数：" + StringUtils.JsonToString(insideNOCollectionModel));
                    throw new Exception(string.Format("传入的轨迹编码{0}未找到，请配置相应轨迹 ", insideNOCollectionModel.type));
                }
                // A missing time defaults to the server's local time, formatted by
                // DateTime.ToString in the current culture; the string is sent as the @CreateDate
                // parameter of every insert.
                if (string.IsNullOrWhiteSpace(insideNOCollectionModel.time))
                {
                    insideNOCollectionModel.time = DateTime.Now.ToString();
                }

                //3.获取相应的信息
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // One transaction covers the lookup, the insert and update batch, and the
                    // operation log, so they commit together or not at all.
                    dbTransaction = conn.BeginTransaction();
                    //3.1.通过柜号判断是否存在相应的柜号信息，保存柜子信息
                    var CheckNumberSql = @"select sc.FInsideNO InsideNO,sc.FId Id,sc.FSTATUS Status
                        from  T_SAL_Container sc 
                        where sc.FInsideNO in @InsideNOs ;";
                    // Dapper expands the list into one parameter per inside number for the IN
                    // clause. Numbers with no matching container are skipped silently; only a list
                    // where none match is rejected below.
                    containerModels = conn.Query<ContainerModel>(CheckNumberSql, new { InsideNOs = insideNOCollectionModel.InsideNOCollection }, dbTransaction).ToList();
                    if (containerModels is null || !(containerModels.Count > 0))
                    {
                        logger.Info("添加柜子轨迹失败,未找到柜子信息 参数：" + StringUtils.JsonToString(insideNOCollectionModel));
                        throw new Exception(string.Format("传入的柜子未找到"));
                    }
                    // A container with a null Id maps to 0 here.
                    List<long> idCollection = containerModels.Select(s => s.Id.GetValueOrDefault()).ToList();
                    var stsql = "";
                    if (idCollection != null && idCollection.Count > 0)
                    {
                        // Builds one INSERT per container, all sharing the track Id, user Id and
                        // @CreateDate; containers 12 and 15 give (12, track, user, @CreateDate)
                        // and (15, track, user, @CreateDate).
                        foreach (long id in idCollection)
                        {
                            stsql += string.Format(@"insert T_SAL_CONTAINER_T(FCONTAINERID,FTRACKID,FCREATERID,FCREATEDATE)
                                    values({0} ,{1},{2},@CreateDate);", id, supportInfoModel.Id, userSession.UserId);
                        }
                        // Joins the Ids into a comma list such as "12,15" that is written straight
                        // into the IN clause of the summary update.
                        string strId = string.Join(",", idCollection.ToArray());
                        // Runs after the inserts in the same batch, so the new events are visible
                        // to it. For each listed container it takes the event row with the latest
                        // FCREATEDATE, joins its track type, and stores FNAME + ',' + the date as
                        // yyyy-mm-dd (CONVERT style 23) in FNEWTRACK. If the new event's time is
                        // earlier than an existing event, the summary keeps showing that later
                        // event.
                        stsql += string.Format(@"update t1 set t1.FNEWTRACK = t2.track from T_SAL_CONTAINER t1
                                    inner join (
                                    select a.FCONTAINERID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 23) as track from T_SAL_CONTAINER_T a inner join
                                    (
                                    select FCONTAINERID,max(FCREATEDATE) as FCREATEDATE from T_SAL_CONTAINER_T group by FCONTAINERID
                                    )  as b on a.FCONTAINERID = b.FCONTAINERID and a.FCREATEDATE = b.FCREATEDATE
                                    inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                    where a.FCREATEDATE is not null
                                    ) as t2 on t1.FID = t2.FCONTAINERID where t1.FID in ({0});", strId);
                        // Sends the whole batch in one round trip; the returned count sums the
                        // rows affected by every insert and the update.
                        int result = conn.Execute(stsql, new { CreateDate = insideNOCollectionModel.time }, dbTransaction);
                        if (result > 0)
                        {
                            #region 操作记录
                            // One log entry covers the whole batch: BillId takes the first found
                            // container's Id (0 when null), and Contents lists every requested
                            // inside number, including ones that matched no container.
                            List<OperationLogModel> operationLogModelLists = new List<OperationLogModel>()
                                {
                                    new OperationLogModel()
                                    {
                                        UserId=userSession.UserId,
                                         BillId = (containerModels[0].Id == null)?0:containerModels[0].Id,
                                        TableName = "T_SAL_Deliver",
                                        OperateDate = DateTime.Now.ToString(),
                                        OperateType = "添加柜子轨迹",
                                        Contents = string.Format("添加柜子{0}轨迹成功",string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray())),
                                        JsonData = "BatchAddContainerTrackByInsideNO",
                                        Remarks = ""
                                    }
                                };
                            logger.Info("添加柜子轨迹成功,参数：" + StringUtils.JsonToString(insideNOCollectionModel) + "查询到的柜子" + StringUtils.JsonToString(containerModels));
                            // Written on the same connection and transaction, so the log entry
                            // commits or is discarded together with the track changes.
                            CommonDALHelper.WriteOperateLog(operationLogModelLists, conn, dbTransaction);
                            #endregion
                        }
                    }
                    // Reached only when every statement succeeded; an exception before this leaves
                    // the using block, and disposing the connection rolls back the uncommitted
                    // transaction.
                    dbTransaction.Commit();
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                // Logs the request and the containers found so far, then rethrows, so callers
                // receive the exception rather than a false result.
                logger.Info("添加柜子轨迹失败,参数：" + StringUtils.JsonToString(insideNOCollectionModel) + "查询到的柜子" + StringUtils.JsonToString(containerModels) + "错误：" + ex.Message);

                throw ex;
            }
            return isSuccess;
        }


        /// <summary>
        /// 通知对接方移除相应的轨迹
        /// </summary>
        /// <param name="insideNOCollectionModel">柜号</param>
        /// <param name="userSession">当前用户</param>
        /// <returns></returns>
        public static bool PushInsideNODelContainerTrack(InsideNOCollectionModel insideNOCollectionModel, UserSession userSession)
        {
            bool isSuccess = false;
            try
            {
                // Fixed endpoint; the body is this same request model, so the remote side gets the
                // inside numbers, type and time exactly as passed in.
                string url = "https://api.xingqiao.example/api/Container/BatchDelContainerTrackByInsideNO";
                string contentType = "application/json;charset=utf-8";

                // Serialized with Newtonsoft's default settings, so JSON property names match the
                // model's property names.
                string Data = Newtonsoft.Json.JsonConvert.SerializeObject(insideNOCollectionModel);
                string result = CommonFun.HttpPostData(url, Data, System.Text.Encoding.UTF8, contentType);
                Newtonsoft.Json.Linq.JObject jsonResult = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(result);
                logger.Info("推送柜号到星桥删除相应柜子轨迹，参数" + Data + "返回Json：" + result);
                // The response's code field decides the outcome: "0" returns true, "1" throws with
                // the msg field as the message, and any other or missing code falls through and
                // returns false.
                if (!string.IsNullOrWhiteSpace(jsonResult.Value<string>("code")) && jsonResult.Value<string>("code") == "0")
                {
                    isSuccess = true;
                }
                else if (!string.IsNullOrWhiteSpace(jsonResult.Value<string>("code")) && jsonResult.Value<string>("code") == "1")
                {
                    throw new Exception(jsonResult.Value<string>("msg"));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }

        /// <summary>
        /// 根据柜号批量删除相应的轨迹
        /// </summary>
        /// <param name="userSession">登入用户信息</param>
        /// <param name="insideNOCollectionModel">柜号</param>
        /// <returns></returns>
        public static bool BatchDelContainerTrackByInsideNO(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            // As in the add method, the result is true after commit, otherwise an exception is
            // thrown.
            bool isSuccess = false;
            IDbTransaction dbTransaction = null;
            List<ContainerModel> containerModels = new List<ContainerModel>();
            logger.Info("1删除柜子轨迹失败,未找到轨迹信息 参数：" + StringUtils.JsonToString(insideNOCollectionModel));
            try
            {
                //1.检查参数
                if (insideNOCollectionModel is null || insideNOCollectionModel.InsideNOCollection is null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception(string.Format("传入的参数不对，柜号不可为空! "));
                }

                //2.基础数据判断
                SupportInfoModel supportInfoModel = null;
                if (!string.IsNullOrWhiteSpace(insideNOCollectionModel.type))
                {
                    // The resolved Id selects which event rows are deleted; the type code itself
                    // also decides whether the FISPUSH_PS reset below runs.
                    supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber(insideNOCollectionModel.type);
                }
                if (supportInfoModel is null)
                {
                    logger.Info("删除柜子轨迹失败,未找到轨迹信息 参数：" + StringUtils.JsonToString(insideNOCollectionModel));
                    throw new Exception(string.Format("传入的轨迹编码{0}未找到，请配置相应轨迹 ", insideNOCollectionModel.type));
                }
                if (string.IsNullOrWhiteSpace(insideNOCollectionModel.time))
                {
                    insideNOCollectionModel.time = DateTime.Now.ToString();
                }

                //3.获取相应的信息
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // The lookup, optional reset, delete, summary update and log all share this
                    // one transaction.
                    dbTransaction = conn.BeginTransaction();
                    //3.1.通过柜号判断是否存在相应的柜号信息，保存柜子信息
                    var CheckNumberSql = @"select sc.FInsideNO InsideNO,sc.FId Id,sc.FSTATUS Status
                        from  T_SAL_Container sc 
                        where sc.FInsideNO in @InsideNOs ;";
                    // Same lookup as when adding: unmatched numbers are ignored, and only a list
                    // where none match throws.
                    containerModels = conn.Query<ContainerModel>(CheckNumberSql, new { InsideNOs = insideNOCollectionModel.InsideNOCollection }, dbTransaction).ToList();
                    if (containerModels is null || !(containerModels.Count > 0))
                    {
                        logger.Info("删除柜子轨迹失败,未找到柜子信息 参数：" + StringUtils.JsonToString(insideNOCollectionModel));
                        throw new Exception(string.Format("传入的柜子未找到"));
                    }
                    List<long> idCollection = containerModels.Select(s => s.Id.GetValueOrDefault()).ToList();
                    var stsql = "";
                    if (idCollection != null && idCollection.Count > 0)
                    {
                        // Comma-joined Ids, such as "12,15", shared by every statement in this
                        // batch.
                        string strId = string.Join(",", idCollection.ToArray());
                        // Only the "ZJPSC" type also sets FISPUSH_PS to '0' on the matched
                        // containers, placed in the batch before the delete.
                        if (insideNOCollectionModel.type == "ZJPSC")
                        {
                            stsql += string.Format(@"update T_SAL_Container set FISPUSH_PS='0' where FID in ({0});", strId);
                        }
                        // Removes every event of this track type for the listed containers,
                        // whatever its date, so a container holding two events of the type loses
                        // both.
                        stsql += string.Format(@"delete T_SAL_Container_T where FTRACKID={0} and FCONTAINERID in ({1});", supportInfoModel.Id, strId);
                        // The update runs after the delete, so the summary falls back to the
                        // newest remaining event. A container whose last event was deleted gets
                        // an empty FNEWTRACK.
                        stsql += string.Format(@"update t1 set t1.FNEWTRACK = isnull(t2.track,'') from T_SAL_CONTAINER t1
                                    left join (
                                    select a.FCONTAINERID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 23) as track from T_SAL_CONTAINER_T a inner join
                                    (
                                    select FCONTAINERID,max(FCREATEDATE) as FCREATEDATE from T_SAL_CONTAINER_T group by FCONTAINERID
                                    )  as b on a.FCONTAINERID = b.FCONTAINERID and a.FCREATEDATE = b.FCREATEDATE
                                    inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                    where a.FCREATEDATE is not null
                                    ) as t2 on t1.FID = t2.FCONTAINERID where t1.FID in ({0});", strId);
                        // No parameters are passed because every value is formatted into the SQL
                        // text.
                        int result = conn.Execute(stsql, null, dbTransaction);
                        // The count includes the summary update's rows for every matched
                        // container, so it is positive and the log is written even when no event
                        // row was deleted.
                        if (result > 0)
                        {
                            #region 操作记录
                            // Same single-entry log as when adding, with BillId from the first
                            // container and Contents listing every requested number.
                            List<OperationLogModel> operationLogModelLists = new List<OperationLogModel>()
                                {
                                    new OperationLogModel()
                                    {
                                        UserId=userSession.UserId,
                                         BillId = (containerModels[0].Id == null)?0:containerModels[0].Id,
                                        TableName = "T_SAL_Deliver",
                                        OperateDate = DateTime.Now.ToString(),
                                        OperateType = "删除柜子轨迹",
                                        Contents = string.Format("删除柜子{0}轨迹成功",string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray())),
                                        JsonData = "BatchDelContainerTrackByInsideNO",
                                        Remarks = ""
                                    }
                                };
                            logger.Info("删除柜子轨迹成功,参数：" + StringUtils.JsonToString(insideNOCollectionModel) + "查询到的柜子" + StringUtils.JsonToString(containerModels));
                            CommonDALHelper.WriteOperateLog(operationLogModelLists, conn, dbTransaction);
                            #endregion
                        }
                    }
                    dbTransaction.Commit();
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                // Logs the request and the containers found so far, then rethrows to the caller.
                logger.Info("删除柜子轨迹失败,参数：" + StringUtils.JsonToString(insideNOCollectionModel) + "查询到的柜子" + StringUtils.JsonToString(containerModels) + "错误：" + ex.Message);

                throw ex;
            }
            return isSuccess;
        }

        #region 导出发票清单

        /// <summary>
        /// 导出发票清单(模板Template\QuasadexInvoiceList.xlsx)
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillModelList"></param>
        /// <returns></returns>

        public static string ExportInvoice_Quasadex(UserSession userSession, List<V_WayBillModel> wayBillModelList)
        {
            // Captures the caller's waybill order by Number so the query results can be put back
            // in that order.
            var numberOrder = wayBillModelList.Select(x => x.Number).ToList();
            string result = "";
            try
            {
                #region 验证基础数据
                if (wayBillModelList == null || wayBillModelList.Count == 0)
                {
                    throw new Exception("请先选择数据！");
                }
                // Starts with 1=1 so each later condition can be appended with a leading and.
                string searchSql = " 1=1 ";
                string insideNO = "";
                List<long> idList = new List<long>();
                searchSql += string.Format(@" and sw.FId in @Ids");
                // Waybill Ids come from each item's BillId via StringHelper.ToLong and are bound
                // through Dapper's list expansion of @Ids.
                idList = wayBillModelList.Select(i => StringHelper.ToLong(i.BillId)).ToList();
                if (idList.Count < 1)
                {
                    throw new Exception("导出运单数据不能为空！");
                }
                // When the first item's BillRemarks is non-blank and converts to a positive
                // number, it is used as a container Id. Because the filter is on the left-joined
                // sc table, waybills not linked to that container drop out of the result.
                if (!string.IsNullOrWhiteSpace(wayBillModelList[0].BillRemarks) && StringHelper.ToLong(wayBillModelList[0].BillRemarks) > 0)
                {
                    searchSql += string.Format(" and sc.FId =" + StringHelper.ToLong(wayBillModelList[0].BillRemarks));
                }
                #endregion
                List<dynamic> wayBillDynamic = new List<dynamic>();
                using (SqlConnection VmiConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Left joins keep a waybill even without customer, company, fee or container
                    // rows, leaving those columns null. A waybill linked to several containers
                    // through T_SAL_Container_W comes back once per link, and rows arrive as
                    // dynamic objects named by the column aliases.
                    var sql = string.Format(" SELECT\r\n                                                      sw.FID AS Id,\r\n                                                      cpn.FCOMPANYNAME AS CompanyName,\r\n                                                      cus.FNUMBER CustomerName,\r\n                                                      cus.FADDRESS AS CustomerAddress,\r\n                                                      cus.FCONSIGNEES AS CustomerContact,\r\n                                                      cus.FTEL AS CustomerTel,\r\n                                                      cus.FCorporateName AS CorporateName,\r\n                                                      sc.FInsideNO InsideNO,\r\n                                                      sw.FNUMBER Number,\r\n                                                      sw.FMARKS Marks,\r\n                                                      sw.FQTY QTY,\r\n                                                      sw.FVOLUME Volume,\r\n                                                      fee.FCHARGEVOLUME ChargeVolume,\r\n                                                      fee.FDeliveryCharge AS DeliveryCharge,\r\n                                                      fee.FUNITPRICE UnitPrice,\r\n                                                      fee.FSST AS SST,\r\n                                                      fee.FFREIGHT Freight,\r\n                                                      fee.FACTUALPAYMENT TotalAmount,\r\n                                                      fee.FPackingCharge PackingCharge,\r\n                                                      fee.FSPECIALOPERATIONPRICE SpecialOperationPrice,\r\n                                                      fee.FSPECIALOPERATIONUNIT SpecialOperationUnit,\r\n                                                      fee.FSpecialOperationFee SpecialOperationFee,\r\n                                                      fee.FExtrasAmount as ExtrasAmount,\r\n                                                      fee.FCustomsClearanceFee as CustomsClearanceFee,\r\n                                                      fee.FPayCharge           as PayCharge,\r\n                                                      fee.FOVERWEIGHTFEE       AS OVERWEIGHTFEE,\r\n                                                      fee.FPreferentialAmount  as PreferentialAmount,\r\n                                                      scw.FINVOICENO InvoiceNo,\r\n                                                      scw.FDELIVERYNO DeliveryNo,\r\n                                                      sw.FReceveCompany ReceveCompany, \r\n                                                      sc.FID ContainerId,\r\n                                                      sc.FLoadingDate as LoadingDate\r\n                                                     ,fee.FExtraLongFee AS ExtraLongFee\r\n                                                     ,fee.FTax as Tax\r\n                                                     ,scw.FExportIoDate as ExportIoDate\r\n                                                     ,sw.FShippingMethodId as ShippingMethodId\r\n                                                     ,fee.FForkliftFee AS ForkliftFee\r\n                                                     ,fee.FOverweightCount AS OverweightCount\r\n                                                     ,fee.FOverweightPrice AS OverweightPrice\r\n                                                     ,sw.FTRACKNO AS TrackNo\r\n\r\n                                                    FROM\r\n                                                      T_SAL_WayBill sw\r\n                                                      LEFT JOIN T_BD_CUSTOMER cus ON cus.FID= sw.FCUSTOMERID\r\n                                                      LEFT JOIN T_BD_COMPANY cpn ON cpn.FID= cus.FCOMPANY\r\n                                                      LEFT JOIN T_SAL_WayBill_FEE fee ON fee.FWAYBILLID= sw.FID\r\n                                                      LEFT JOIN T_SAL_Container_W scw ON sw.FID= scw.FWAYBILLID\r\n                                                      LEFT JOIN T_SAL_Container sc ON scw.FContainerId= sc.FId \r\n                                                    WHERE\r\n                                                      {0}\r\n                                                    ORDER BY\r\n                                                      sw.FID", searchSql);
                    wayBillDynamic = VmiConn.Query<dynamic>(sql, new { Ids = idList }).ToList();
                    // Reorders rows by their position in the caller's list: input numbers [B, A]
                    // with SQL rows A, B give B, A. OrderBy is stable, so repeated rows for one
                    // waybill keep their FID order, and a number absent from the list gets -1 and
                    // sorts first.
                    wayBillDynamic = wayBillDynamic.OrderBy(x => { return numberOrder.IndexOf(x.Number); }).ToList();
                    if (wayBillDynamic != null && wayBillDynamic.Count > 0)
                    {
                        List<string> wayBillList = new List<string>();
                        var file_Path = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        var strpath = string.Format(@"{0}\{1}", file_Path, ExportFilePath.ExportPath);//生成出来的目标文件路径
                        var modelFile = string.Format(@"{0}\{1}", file_Path, "Template\\QuasadexInvoiceList.xlsx");
                        FileHelper.DeleteSpecialDirectoryData(strpath, 5);
                        // The file name uses the first row after reordering, trimmed: inside
                        // number ABC1 gives Invoice(ABC1), and a null number gives Invoice().
                        insideNO = wayBillDynamic[0].InsideNO;
                        string time = "Invoice" + "(" + insideNO?.Trim() + ")";
                        // Whatever string ExcelHeper returns becomes this method's result; the
                        // rows reach it in the caller's order.
                        result = ExcelHeper.ExportInvoice_Quasadex(userSession, modelFile, strpath, time, wayBillDynamic);
                    }
                    else
                    {
                        // Reached when none of the Ids matched a waybill, or when the container
                        // filter excluded every row.
                        throw new Exception("未找到运单派送单信息！");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion
    }
}
