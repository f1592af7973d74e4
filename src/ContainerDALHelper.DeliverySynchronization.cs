/*
 * Deletes and pushes container delivery data between the local database and remote HTTP services,
 * and builds a customs clearance spreadsheet with machine-translated goods names. The delete,
 * modify and sync methods each open their own SqlConnection and begin a transaction. Each then
 * runs batched SQL through Dapper, writes an operation log through CommonDALHelper.WriteOperateLog
 * on the same connection and transaction, and commits before any remote call. Because the remote
 * calls come after the commit, a remote failure reaches the caller as an exception while the
 * database changes stay committed. PushWaybillInfoToDeliver and PushInsideNOAddContainerTrack read
 * replies the same way: code "0" means success, code "1" raises the reply's msg, and anything else
 * returns false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MIROVIA.Services.LY.DAL.ToolClass.youdao;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 按派送柜子同步数据,根据柜子号删除派送详情
        /// </summary>
        /// <param name="userSession">操作用户</param>
        /// <param name="insideNOCollectionModel">柜号集合</param>
        /// <returns></returns>
        public static bool DeleteContainerData(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            // Set to true only after the commit, so the method either returns true or throws.
            bool result = false;
            IDbTransaction trans = null;
            List<ContainerModel> listContainer = new List<ContainerModel>();
            List<DeliveryOrderModel> deliveryList = new List<DeliveryOrderModel>();
            // The numbers are logged before validation, so the null-conditional keeps a null model
            // from failing here.
            logger.Info("按柜子删除派送订单,Sql0语句" + StringUtils.JsonToString(insideNOCollectionModel?.InsideNOCollection));
            try
            {
                #region 参数校验
                // A null model, a null collection and an empty one are all rejected; the catch
                // below logs and rethrows, so the caller gets the exception.
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception(string.Format("传入的参数不对，请选择需要同步的柜子! "));
                }
                #endregion

                List<string> ynyInsideNOList;
                List<long> containerIdList;
                List<long> containerIdList2;
                List<string> listYHInsideNOCollection = new List<string>();
                // For type "YH" every number gets a "YH" prefix before the lookup, so ABC123 is
                // searched as YHABC123. Any other type, including null, uses the caller's list as
                // given.
                if (insideNOCollectionModel.type == "YH")
                {
                    foreach (var item in insideNOCollectionModel.InsideNOCollection)
                    {
                        listYHInsideNOCollection.Add("YH" + item);
                    }
                }
                else
                {
                    // The caller's list is shared, not copied; nothing below modifies it.
                    listYHInsideNOCollection = insideNOCollectionModel.InsideNOCollection;
                }
                // ynyInsideNOList gathers YH container numbers to push after the commit.
                // containerIdList gathers the T_SAL_Deliver ids to delete, and containerIdList2
                // the container ids whose track is removed.
                ynyInsideNOList = new List<string>();
                containerIdList = new List<long>();
                containerIdList2 = new List<long>();

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // BeginTransaction needs an open connection, and a new SqlConnection starts
                    // closed.
                    if (conn.State == ConnectionState.Closed) conn.Open();

                    trans = conn.BeginTransaction();
                    #region 获取派送订单基础数据
                    // Only deliveries in Prediction or Warehouse status are picked up; if none
                    // qualify, the method throws below. The left join keeps deliveries with no
                    // matching T_SAL_Container row, giving them a null Id. Dapper expands
                    // @ContainerNos into one parameter per number.
                    string sql = string.Format(@"select sd.FCONTAINERNO InsideNO,sc.FId Id,sd.FID DeliverId,sd.FORDERTYPE OrderType
                         ,sd.FSTATUS Status
                        from T_SAL_Deliver sd left join T_SAL_Container sc on sd.FCONTAINERNO=sc.FInsideNO
                        where sd.FCONTAINERNO in @ContainerNos and sd.FSTATUS in ('{0}','{1}');", DeliveryStatus.Prediction, DeliveryStatus.Warehouse);
                    logger.Info("按柜子删除派送订单,Sql1语句" + sql);
                    listContainer = conn.Query<ContainerModel>(sql, new { ContainerNos = listYHInsideNOCollection }, transaction: trans).ToList();
                    #endregion
                    if (listContainer != null && listContainer.Count > 0)
                    {
                        #region 基础数据校验，收集需要写日志和删除的id
                        foreach (var container in listContainer)
                        {
                            // Only Warehouse rows with a matched container add a container id,
                            // once each, and only those containers lose their track below.
                            if (container.Status == DeliveryStatus.Warehouse)
                            {
                                if (container.Id != null && container.Id > 0)
                                {
                                    long containerId = Convert.ToInt32(container.Id);
                                    if (!containerIdList2.Contains(containerId))
                                    {
                                        containerIdList2.Add(containerId);
                                    }
                                }
                            }
                            // YH deliveries add their container number once for the follow-up
                            // push. The number is passed through ReplaceFirstOccurrence with "YH"
                            // and an empty string.
                            if (!string.IsNullOrWhiteSpace(container.OrderType) && container.OrderType == "YH" && !string.IsNullOrWhiteSpace(container.InsideNO))
                            {
                                string nyInsideNO = BaseDataDALHelper.ReplaceFirstOccurrence(container.InsideNO, "YH", "");
                                if (!ynyInsideNOList.Contains(nyInsideNO))
                                {
                                    ynyInsideNOList.Add(nyInsideNO);
                                }
                            }
                            // Every delivery with a positive id is queued for deletion, whatever
                            // its status among the two selected.
                            if (container.DeliverId != null && container.DeliverId > 0)
                            {
                                containerIdList.Add(Convert.ToInt32(container.DeliverId));
                            }
                        }
                        #endregion
                    }
                    else if (listContainer == null || listContainer.Count <= 0)
                    {
                        throw new Exception(string.Format("传入的柜子未找到"));
                    }

                    #region 执行删除
                    // The statements are concatenated into one batch, so the delete, the track
                    // removal and the FNEWTRACK rebuild run in a single Execute inside the
                    // transaction. For example, deliver ids 5 and 9 give "delete T_SAL_Deliver
                    // where FId in (5,9);".
                    sql = string.Format(" delete T_SAL_Deliver where FId in ({0});",
                            string.Join(",", containerIdList.ToArray()));//删除派送单据
                    #endregion
                    #region 轨迹处理
                    // Track removal needs the cached support info numbered "ZJPSC" to have a
                    // positive Id; without it, only the deliveries are deleted.
                    SupportInfoModel track = CommonCache.GetSupportInfoBySupportInfoNumber("ZJPSC");
                    if (track != null && track.Id != null && track.Id > 0)
                    {
                        if (containerIdList2 != null && containerIdList2.Count > 0)
                        {
                            string idArrs = string.Join(",", containerIdList2.ToArray());
                            // The track row is deleted before the update that follows, so the
                            // rebuilt FNEWTRACK can only pick from the tracks that remain.
                            sql += string.Format(@"delete T_SAL_Container_T where FTRACKID={0} and FCONTAINERID in ({1});", track.Id, idArrs);//删除相应轨迹
                            // Rebuilds FNEWTRACK as "name,yyyy-mm-dd" from each container's latest
                            // remaining track. For example, a track named X created on 2020-01-02
                            // gives "X,2020-01-02". A container with no track left gets an empty
                            // FNEWTRACK.
                            sql += string.Format(@"update t1 set t1.FNEWTRACK = isnull(t2.track,'') from T_SAL_CONTAINER t1
                                    left join (
                                    select a.FCONTAINERID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 23) as track from T_SAL_CONTAINER_T a inner join
                                    (
                                    select FCONTAINERID,max(FCREATEDATE) as FCREATEDATE from T_SAL_CONTAINER_T group by FCONTAINERID
                                    )  as b on a.FCONTAINERID = b.FCONTAINERID and a.FCREATEDATE = b.FCREATEDATE
                                    inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                    where a.FCREATEDATE is not null
                                    ) as t2 on t1.FID = t2.FCONTAINERID where t1.FID in ({0});", idArrs);//重新赋值最新的轨迹
                        }
                    }
                    #endregion
                    // Execute reports the rows affected across the whole batch: deleted
                    // deliveries, deleted track rows and updated containers together.
                    int result2 = conn.Execute(sql, transaction: trans);
                    // The operation log is written only when something was affected. Its BillId is
                    // the first row's container Id, or 0 when that row matched no container.
                    if (result2 > 0)
                    {
                        #region 添加日志
                        List<OperationLogModel> operationLogModel = new List<OperationLogModel>()
                        {
                            new OperationLogModel(){ UserId=userSession.UserId,BillId=listContainer[0].Id==null?0:listContainer[0].Id,
                                TableName="T_SAL_Deliver",
                                OperateDate=DateTime.Now.ToString(),
                                OperateType="按柜子删除派送订单",
                                Contents=string.Format("按柜子{0}删除派送订单数据成功",string.Join(",",insideNOCollectionModel.InsideNOCollection.ToArray())),
                                JsonData="",
                                Remarks=""}
                        };
                        logger.Info("按柜子删除派送订单成功,参数：" + StringUtils.JsonToString(insideNOCollectionModel.InsideNOCollection) + "查询到的派送订单" + StringUtils.JsonToString(listContainer));
                        // The log shares conn and trans, so it commits or is discarded together
                        // with the deletions.
                        CommonDALHelper.WriteOperateLog(operationLogModel, conn, trans);
                        #endregion
                    }
                    trans.Commit();
                    result = true;
                    logger.Info("按柜子删除派送订单 " + StringUtils.JsonToString(ynyInsideNOList));
                    // The follow-up push runs after the commit and outside the transaction. It
                    // sends type "ZJPSC" with the caller's time and Token. If it throws, the catch
                    // logs and rethrows, but the deletions stay committed.
                    if (ynyInsideNOList != null && ynyInsideNOList.Count > 0)
                    {
                        InsideNOCollectionModel nyInsideModel = new InsideNOCollectionModel
                        {
                            InsideNOCollection = ynyInsideNOList,
                            type = "ZJPSC",
                            time = insideNOCollectionModel.time,
                            Token = insideNOCollectionModel.Token
                        };
                        PushInsideNODelContainerTrack(nyInsideModel, userSession);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from validation, the lookup, the batch or the push are all logged with
                // whatever rows were fetched, then rethrown.
                logger.Info("按柜子删除派送订单失败,参数：" + StringUtils.JsonToString(insideNOCollectionModel?.InsideNOCollection) + "查询到的柜子派送订单" + StringUtils.JsonToString(listContainer) + "错误：" + ex.Message);
                throw ex;
            }
            return result;
        }
        #region NJWMS相关方法
        /// <summary>
        /// 制单打印清关单
        /// </summary>
        /// <param name="userSession"></param>    
        /// <param name="insideNOCollectionModel"></param>
        public static string PrintCustomsDeclarationList_DM(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            // Stays empty unless a spreadsheet is produced; the method returns this name, not a
            // full path.
            string FileName = "";
            string whereCondition = " 1=1 ";
            try
            {
                // A null model or an empty collection is rejected; the collection itself must not
                // be null.
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }
                // The comma-joined numbers are used for the file name and the error text, not for
                // the query.
                string insideNoSN = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                // Dapper expands @InsideNOs into one parameter per container number.
                whereCondition += "and d.FInsideNO in @InsideNOs";
                var list = new List<DMCustomsClearanceWayBillModel>();
                // The connection is not opened here; Dapper opens a closed connection for each
                // Query or Execute and closes it again.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var sql = "";

                    // Returns one row per waybill loaded on the selected containers, ordered by
                    // waybill id. The left joins keep waybills whose shipping method or end port
                    // is missing.
                    sql = string.Format(@"select a.FNUMBER Number,a.FID as Id,a.FVOLUME as Volume,a.FWEIGHT as Weight,a.FQTY as QTY,
	                    a.FTEL Tel,a.FAddress Address,a.FPostcode PostCode,a.FConsignees Consignees,
	                    a.FMARKS Marks, e.FNAME EndPortName,b.FNUMBER ShippingMethodNumber,a.FGOODSNAME GoodsName,a.FGOODSENNAME  GoodsEnName,
                        d.FInsideNO InsideNO,convert(nvarchar,d.FLoadingDate,20) LoadingDate,d.FExternalNO ExternalNO,
                        a.FActualDeclaredValue ActualDeclaredValue
	                    from T_SAL_WAYBILL a 
						left join T_BD_SUPPORTINFO b on b.FID=a.FSHIPPINGMETHODID
	                    left join T_SAL_CONTAINER_W c on a.FID =c.FWAYBILLID  
	                    left join T_SAL_Container d on c.FContainerId=d.FId   
						left join T_BD_SUPPORTINFO e on e.FID=d.FENDPORTID
                        where {0}  ORDER BY a.FID;", whereCondition);
                    list = conn.Query<DMCustomsClearanceWayBillModel>(sql, new { InsideNOs = insideNOCollectionModel.InsideNOCollection }).ToList();
                    if (list != null && list.Count > 0)
                    {
                        #region 控制台—商品翻译-中英翻译
                        //控制台—商品翻译-中英翻译
                        int i = 0;
                        Random ran = new Random();
                        List<TranslateResult> translateResults = new List<TranslateResult>();
                        string resultItemModelStr = "";
                        // Only rows with a Chinese name but no English name are batched. Each name
                        // is appended as "&q=name", so names A then B give "&q=A&q=B". Removing
                        // the first character then sends "q=A&q=B".
                        foreach (var item in list)
                        {
                            i++;
                            if (string.IsNullOrWhiteSpace(item.GoodsEnName) && !string.IsNullOrWhiteSpace(item.GoodsName))
                            {
                                // The name is normalized in the row itself, so it later compares
                                // equal to the query text returned with each translation, which is
                                // normalized the same way.
                                item.GoodsName = item.GoodsName.Replace("\n", "").Trim();
                                // When the batch text is over 4500 characters, it is sent first.
                                // The current item that triggered the flush then starts the next
                                // batch.
                                if (resultItemModelStr.Length > 4500)
                                {
                                    // The length check runs before the current name is appended. A
                                    // sent batch can therefore exceed 4500 characters by up to one
                                    // name plus its "&q=" prefix.
                                    resultItemModelStr = resultItemModelStr.Substring(1, resultItemModelStr.Length - 1);
                                    var translateResultSon1 = CommonFunctionDALHelper.BatchTranslate(resultItemModelStr, "zh-CHS", "en");//批量译英，英文单词之间分号隔开
                                    translateResults.AddRange(translateResultSon1);
                                    resultItemModelStr = "&q=" + item.GoodsName;
                                }
                                else
                                {
                                    resultItemModelStr = resultItemModelStr + "&q=" + item.GoodsName;
                                }
                            }
                            // This runs on the last row whether or not that row needed
                            // translation, so a batch left from earlier rows is still sent. When
                            // the last row itself triggered a flush above, its own name is sent
                            // here as a second call.
                            if (!string.IsNullOrWhiteSpace(resultItemModelStr) && i == list.Count)
                            {
                                resultItemModelStr = resultItemModelStr.Substring(1, resultItemModelStr.Length - 1);
                                var translateResultSon1 = CommonFunctionDALHelper.BatchTranslate(resultItemModelStr, "zh-CHS", "en");//批量译英，英文单词之间分号隔开
                                translateResults.AddRange(translateResultSon1);
                                resultItemModelStr = "";
                            }
                        }
                        if (translateResults != null && translateResults.Count > 0)
                        {
                            for (int item = 0; item < translateResults.Count; item++)
                            {
                                // A result with an empty query or an empty translation is skipped,
                                // and those rows keep an empty English name.
                                string queryitem = translateResults[item].query?.ToString().Replace("\n", "").Trim() ?? "";
                                string translationitem = translateResults[item].translation?.ToString().Trim() ?? "";
                                if (!string.IsNullOrWhiteSpace(queryitem) && !string.IsNullOrWhiteSpace(translationitem))
                                {
                                    // Ids come only from rows still lacking an English name, so
                                    // waybills sharing one Chinese name are updated together in
                                    // one statement.
                                    var item_Ids = list.Where(w => !string.IsNullOrWhiteSpace(w.GoodsName) && w.GoodsName == queryitem && string.IsNullOrWhiteSpace(w.GoodsEnName)).Select(s => s.Id.GetValueOrDefault()).ToList();
                                    // Runs without a transaction, so translations already written
                                    // stay in the database even if the export below fails.
                                    conn.Execute(string.Format(@"update T_SAL_WAYBILL set FGOODSENNAME=@GoodsEnName where FID in @Ids "), new { Ids = item_Ids, GoodsEnName = translationitem });
                                    // Filling the in-memory rows keeps the spreadsheet in step
                                    // with the database. It also stops a repeated result for the
                                    // same query from matching these rows again, because the
                                    // filter requires an empty GoodsEnName.
                                    list.FindAll(all => !string.IsNullOrWhiteSpace(all.GoodsName) && all.GoodsName == queryitem && string.IsNullOrWhiteSpace(all.GoodsEnName)).ForEach(eItem => eItem.GoodsEnName = translationitem);
                                }
                            }
                        }
                        #endregion

                        #region 处理路径
                        string rootPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string exportFolder = $"{rootPath}\\{ExportFilePath.ExportPath}";
                        string fillPath = $"{rootPath}\\{ExportFilePath.CustomsDeclarationListTemplate_DM}";
                        // Old exports are cleared before the new file is written.
                        FileHelper.DeleteSpecialDirectoryData(exportFolder, 5);//只保留5天内的生成文件
                        // The external number comes from the first row only, so an export of
                        // several containers carries just that one. The name is the joined
                        // container numbers, "_清关资料_" and that external number, each passed
                        // through RemoveSpecialCharacter with "-".
                        string externalNO = ExcelHeper.RemoveSpecialCharacter(list[0].ExternalNO, "-");
                        FileName = ExcelHeper.RemoveSpecialCharacter(insideNoSN, "-") + "_清关资料_" + $"{ExcelHeper.RemoveSpecialCharacter(externalNO, "-")}.xlsx";
                        string URL = "";
                        URL = ExcelHeper.PrintCustomsDeclarationList_DM(userSession, fillPath, $"{exportFolder}\\{FileName}", list);
                        #endregion
                    }
                    else
                    {
                        // No rows means no waybill is loaded on any of the given containers, and
                        // no file is produced.
                        throw new Exception(string.Format("{0}等柜未选择任何运单，不能打印清单！！", insideNoSN));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return FileName;
        }
        /// <summary>
        /// 修改派送资料
        /// </summary>
        /// <param name="deliverContainer">派送信息</param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool ModifyDeliverInfo(DeliverContainerModel deliverContainer, UserSession userSession)
        {
            // Set only after the commit, so the method either returns true or throws.
            bool result = false;
            IDbTransaction trans = null;
            try
            {
                #region 参数校验
                // A null or zero container Id and a missing or empty waybill collection are both
                // rejected before any connection is opened.
                if (deliverContainer == null || deliverContainer.Id == null || deliverContainer.Id == 0)
                {
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }
                if (deliverContainer.WayBillCollection == null || deliverContainer.WayBillCollection.Count == 0)
                {
                    throw new Exception("运单信息不能为空！");
                }
                #endregion

                // The numbers are captured only for the log text.
                var numberList = deliverContainer.WayBillCollection.Select(i => i.Number).ToList();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();

                    trans = conn.BeginTransaction();

                    #region 执行修改
                    // Two statements are appended per waybill with index-suffixed parameters. Two
                    // waybills give @DeliverVolume0, @IsShowAddress0 and @Id0, then
                    // @DeliverVolume1, @IsShowAddress1 and @Id1, all sharing one @ContainerId.
                    string sql = "";
                    DynamicParameters parameters = new DynamicParameters();
                    int index = 0;
                    foreach (var item in deliverContainer.WayBillCollection)
                    {
                        // The same item Id is compared with T_SAL_CONTAINER_W.FID, restricted to
                        // this container, and with T_SAL_WAYBILL.FId to find the waybill number
                        // whose T_SAL_DELIVER rows are updated.
                        sql += string.Format(@"update T_SAL_CONTAINER_W set FDELIVERVOLUME=@DeliverVolume{0},FISSHOWADDRESS=@IsShowAddress{0}
                                                                where FID= @Id{0} and FCONTAINERID=@ContainerId;
                                                update T_SAL_DELIVER set FVOLUME=@DeliverVolume{0},FISSHOWADDRESS=@IsShowAddress{0} where FNUMBER=(select FNUMBER from T_SAL_WAYBILL where FId=@Id{0}) ",
                                                                index);
                        // Both values are sent as strings through string.Format, so a null value
                        // becomes an empty string.
                        parameters.Add("DeliverVolume" + index, string.Format("{0}", item.DeliverVolume));
                        parameters.Add("IsShowAddress" + index, string.Format("{0}", item.IsShowAddress));
                        parameters.Add("Id" + index, item.Id);
                        index++;
                    }
                    parameters.Add("ContainerId", deliverContainer.Id);
                    // All updates go out as one batch inside the transaction. Leaving the using
                    // block without reaching Commit discards both the updates and the log written
                    // after them.
                    conn.Execute(sql, parameters, transaction: trans);
                    #endregion

                    #region 添加装柜日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = deliverContainer.Id,
                        TableName = "T_SAL_CONTAINER_W",
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "修改派送信息",
                        Contents = string.Format("运单{0}的装柜派送体积", string.Join(",", numberList)),
                        JsonData = JsonConvert.SerializeObject(deliverContainer)
                    }, conn, trans);
                    #endregion


                    trans.Commit();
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
        /// 按派送柜子同步数据
        /// </summary>
        /// <param name="userSession">操作用户</param>
        /// <param name="insideNOCollectionModel">柜号集合</param>
        /// <returns></returns>
        public static bool SynchronizingContainerData_YH(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            // Ends up true only when the push succeeds; a push reply with an unrecognized code
            // leaves it false.
            bool result = false;
            IDbTransaction trans = null;
            List<NewContainerModel> listContainer = new List<NewContainerModel>();
            List<DeliveryOrderModel> deliveryList = new List<DeliveryOrderModel>();
            try
            {
                string strContainerNos = "";
                #region 参数校验
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception(string.Format("传入的参数不对，请选择需要同步的柜子! "));
                }
                #endregion


                // Joined with "','" for the payload's ContainerNo, so A and B become A','B with no
                // outer quotes.
                strContainerNos = string.Join("','", insideNOCollectionModel.InsideNOCollection.ToArray());
                // A blank time is set to now on the caller's own model, and the caller can see the
                // change after return.
                if (string.IsNullOrWhiteSpace(insideNOCollectionModel.time))
                {
                    insideNOCollectionModel.time = DateTime.Now.ToString();
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();

                    trans = conn.BeginTransaction();
                    string sql = "";

                    #region 获取派送订单以及运单基础数据
                    // Container lines are grouped per waybill and consignee details, summing
                    // quantity, weight and volume. Volume uses FDELIVERVOLUME where set and falls
                    // back to FVOLUME, so lines of 2 and null/3 add up to 5. Container and waybill
                    // numbers both get a "YH" prefix.
                    sql = string.Format(@"select Address as ShipToADDR,Tel as ShipToTel,Postcode ShipToPostCode,Consignees as ShipToContact,State as ShipToState,vsw.City ShipToCity
                    ,vsw.PortId ShipToCountry,'YH'+sc.FInsideNO ContainerNo,sum(scw.FQTY) QTY,sum(isnull(scw.FDELIVERVOLUME,scw.FVOLUME)) Volume,sum(scw.FWEIGHT) Weight
                    ,sc.FID ContainerId,'YH'+vsw.Number Number,vsw.PsRemarks Remarks,vsw.Marks,vsw.CustomerId,vsw.CompanyId YHCompanyId 
                    ,vsw.GoodsName,sc.FExternalNO ExternalNO
                    from T_SAL_Container sc 
					left join T_SAL_Container_W scw on scw.FCONTAINERID=sc.FId 
                    left join V_SAL_WayBill vsw on scw.FWAYBILLID = vsw.Id
                    where sc.FInsideNO in @InsideNOs
                    group by Address,Tel,Postcode,Consignees,vsw.Marks,vsw.CompanyId,vsw.State,vsw.PsRemarks,vsw.GoodsName
                    ,sc.FInsideNO,sc.FID,vsw.City,vsw.PortId,vsw.Id,vsw.Number,vsw.Marks,vsw.CustomerId,vsw.CompanyId ,sc.FExternalNO
                    order by vsw.Marks  ;");
                    deliveryList = conn.Query<DeliveryOrderModel>(sql, new { InsideNOs = insideNOCollectionModel.InsideNOCollection }, transaction: trans).ToList();
                    #endregion
                    // A container with no loaded lines still yields a row of nulls through the
                    // left joins, so this only fires when no container number matches.
                    if (deliveryList == null || deliveryList.Count <= 0)
                    {
                        throw new Exception("请检查传入的柜号是否已推送或有装柜");
                    }
                    else
                    {
                        #region 执行数据的处理
                        sql = string.Empty;
                        // Every row is marked as a YH delivery with status "待入仓" and CompanyId
                        // "1", and its ContainerId is nulled before the payload is serialized.
                        foreach (var delivery in deliveryList)
                        {
                            delivery.Status = "待入仓";
                            long containerId = Convert.ToInt32(delivery.ContainerId);
                            delivery.ContainerId = null;
                            delivery.CompanyId = "1";
                            delivery.OrderType = "YH";
                        }
                        #endregion

                        #region 添加派送同步的日志
                        List<OperationLogModel> operationLogModel = new List<OperationLogModel>()
                            {
                                new OperationLogModel(){ UserId=userSession.UserId,BillId=deliveryList[0].ContainerId,
                                    TableName="T_SAL_Deliver",
                                    OperateDate=DateTime.Now.ToString(),
                                    OperateType="柜子推送到星桥派送",
                                    Contents=string.Format("柜子{0}推送到星桥派送数据成功",string.Join(",",insideNOCollectionModel.InsideNOCollection.ToArray())),
                                    JsonData="",
                                    Remarks=""}
                            };
                        // The log is the only write inside this transaction.
                        CommonDALHelper.WriteOperateLog(operationLogModel, conn, trans);
                        #endregion

                        logger.Info("柜子推送到星桥派送成功,参数：" + StringUtils.JsonToString(insideNOCollectionModel.InsideNOCollection) + "查询到的运单" + StringUtils.JsonToString(deliveryList));
                        // The commit comes before the remote push, so the log stays even if the
                        // push fails.
                        trans.Commit();
                    }
                }

                #region 调用派送接口处理运单数据
                // The payload is built after the first connection has closed, from the rows
                // changed in the loop above.
                BatchReceiveDeliveryOrder batchReceiveDelivery = new BatchReceiveDeliveryOrder();
                batchReceiveDelivery.deliveryOrders = deliveryList;
                batchReceiveDelivery.ContainerNo = strContainerNos;
                batchReceiveDelivery.Token = insideNOCollectionModel.Token;
                #region 接口健壮性处理
                try
                {
                    // An exception from the push goes to the outer catch, which logs it.
                    result = PushWaybillInfoToDeliver(batchReceiveDelivery, userSession);
                    using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        if (result)
                        {
                            // FISPUSH_PS is set on a new connection, outside any transaction, and
                            // only after a successful push.
                            string update = "update T_SAL_Container set FISPUSH_PS='1' where FInsideNO in @InsideNOs";
                            conn.Execute(update, new { InsideNOs = insideNOCollectionModel.InsideNOCollection });
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                // Failures from validation, the query or the push are logged with the fetched rows
                // and rethrown.
                logger.Info("柜子推送到星桥派送失败,参数：" + StringUtils.JsonToString(insideNOCollectionModel?.InsideNOCollection) + "查询到的柜子" + StringUtils.JsonToString(deliveryList) + "错误：" + ex.Message);
                throw ex;
            }
            return result;
        }
        
        /// <summary>
        /// 推送运单数据到派送系统
        /// </summary>
        /// <param name="batchReceiveDelivery"></param>
        /// <returns></returns>
        public static bool PushWaybillInfoToDeliver(BatchReceiveDeliveryOrder batchReceiveDelivery, UserSession userSession)
        {
            // True only when the reply's code is "0". Code "1" throws the reply's msg, and any
            // other or missing code returns false.
            bool result = false;
            try
            {
                var url = $"https://delivery.example/api/DeliveryOrder/BatchReceiveDeliveryOrder";
                string contentType = "application/json;charset=utf-8";
                var paramjson = JsonConvert.SerializeObject(batchReceiveDelivery);
                string ResponseData = MIROVIA.Services.LY.Model.CommonFun.HttpPostData(url, paramjson, Encoding.UTF8, contentType, null, "");
                // A reply that is not a JSON object makes deserialization throw, and the catch
                // passes that on.
                JObject json = JsonConvert.DeserializeObject<JObject>(ResponseData);
                logger.Info("柜子推送到星桥派送" + DateTime.Now.ToString() + "参数返回：" + ResponseData);
                // The code is read as a string, so a numeric 0 in the reply also compares equal to
                // "0".
                if (!string.IsNullOrWhiteSpace(json.Value<string>("code")) && json.Value<string>("code") == "0")
                {
                    result = true;
                }
                else if (!string.IsNullOrWhiteSpace(json.Value<string>("code")) && json.Value<string>("code") == "1")
                {
                    throw new Exception(json.Value<string>("msg"));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 派送系统电子围栏匹配成功之后推送数据到NJWMS,添加相应柜子轨迹
        /// </summary>
        /// <param name="insideNOCollectionModel"></param>
        /// <param name="userSession"></param>
        public static bool PushInsideNOAddContainerTrack(InsideNOCollectionModel insideNOCollectionModel, UserSession userSession)
        {
            // Uses the same reply rule as PushWaybillInfoToDeliver: code "0" gives true, code "1"
            // throws msg, and anything else gives false.
            bool result = false;
            try
            {
                var url = $"https://partner.example/api/Container/BatchAddContainerTrackByInsideNO";
                string contentType = "application/json;charset=utf-8";
                // The whole model is sent, including type, time and Token, not just the container
                // numbers.
                var paramjson = JsonConvert.SerializeObject(insideNOCollectionModel);
                string ResponseData = MIROVIA.Services.LY.Model.CommonFun.HttpPostData(url, paramjson, Encoding.UTF8, contentType, null, "");
                JObject json = JsonConvert.DeserializeObject<JObject>(ResponseData);
                logger.Info($"推送柜号到云帆添加相应柜子轨迹，参数{StringUtils.JsonToString(insideNOCollectionModel?.InsideNOCollection)}返回Json：{ResponseData}");
                // Any reply other than code "0" or "1" returns false without an exception, so
                // callers must check the result.
                if (!string.IsNullOrWhiteSpace(json.Value<string>("code")) && json.Value<string>("code") == "0")
                {
                    result = true;
                }
                else if (!string.IsNullOrWhiteSpace(json.Value<string>("code")) && json.Value<string>("code") == "1")
                {
                    throw new Exception(json.Value<string>("msg"));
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
