/*
 * Records and removes tracking events for waybills and delivery orders, and updates the courier,
 * pickup-site and expected-delivery fields of delivery orders, in SQL Server through Dapper. The
 * waybill methods split a comma-separated number list and resolve a track definition from
 * CommonCache by its code. They then look up the matching waybills and insert or delete rows in
 * T_SAL_WAYBILL_T inside one transaction, writing an operation log in that same transaction when
 * rows changed. SavePickUpSite updates T_SAL_DELIVER and commits, then can call
 * AddDeliverTrack_YJPS, which replaces the "YJPS" track rows in T_SAL_DELIVER_T with remarks built
 * from the committed site, courier and date columns. IsIdList checks the id lists that are spliced
 * into SQL text, and PushNumberDelWaybillTrack forwards a delete request over HTTP.
 */
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class DeliveryOrderDALHelper
    {
        #region 添加轨迹
        /// <summary>
        /// 推送多个运单轨迹
        /// </summary>
        public static bool BatchAddWaybillTrackByNumber(UserSession userSession, BatchDeliveryOrder batchDeliveryOrder)
        {
            bool bResult = false;
            IDbTransaction transaction = null;
            string[] sqlFindWayBillIds = null;
            // Starts as an empty list rather than null so the catch block can always serialize it
            // into the failure log, even when the failure happens before the waybill query runs.
            List<WayBillModel> lstWayBills = new List<WayBillModel>();
            try
            {
                if (string.IsNullOrWhiteSpace(batchDeliveryOrder.Number))
                {
                    throw new Exception($"传入的参数不对，单号不可为空! ");
                }

                // Split keeps any spaces around the entries, so "A1, A2" searches for "A1" and "
                // A2"; each piece is matched exactly against FNUMBER.
                sqlFindWayBillIds = batchDeliveryOrder.Number.Split(',');

                SupportInfoModel si = null;
                if (!string.IsNullOrWhiteSpace(batchDeliveryOrder.OperationType))
                {
                    si = CommonCache.GetSupportInfoBySupportInfoNumber(batchDeliveryOrder.OperationType);
                }
                // si stays null when OperationType is blank, so this null check catches a blank
                // code as well as a code that is not found in the cache.
                if(si==null)
                {
                    logger.Info("添加运单轨迹失败,未找到轨迹信息 参数：" + StringUtils.JsonToString(batchDeliveryOrder));
                    throw new Exception($"传入的轨迹编码{batchDeliveryOrder.OperationType}未找到，请配置相应轨迹 ");
                }
                if(string.IsNullOrWhiteSpace(batchDeliveryOrder.OperationTime))
                {
                    // A missing operation time defaults to the current local time, formatted by
                    // the current culture; it is then sent as the @OperationTime parameter rather
                    // than inlined.
                    batchDeliveryOrder.OperationTime = DateTime.Now.ToString();
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // The lookup, every insert and the operation log all run on this one
                    // transaction, so they commit together or not at all.
                    transaction = conn.BeginTransaction();
                    string sqlExistWayBill = @"select sw.FNUMBER Number,sw.FId Id,sw.FSTATUS Status
                                                        from  T_SAL_WAYBILL sw 
                                                        where sw.FNUMBER in @Numbers ;";

                    // Dapper expands "in @Numbers" with an array into one parameter per element,
                    // e.g. ["A1","A2"] becomes in (@Numbers1,@Numbers2). Numbers with no matching
                    // waybill are silently skipped; an error is raised only when none match.
                    lstWayBills = conn.Query<WayBillModel>(sqlExistWayBill, new { Numbers = sqlFindWayBillIds }, transaction, true).ToList();
                    if (lstWayBills == null || lstWayBills.Count <= 0)
                    {
                        logger.Info("添加运单轨迹失败,未找到运单信息 参数：" + StringUtils.JsonToString(batchDeliveryOrder));
                        throw new Exception($"传入的运单未找到");
                    }
                    // A waybill with a null Id maps to 0 through GetValueOrDefault.
                    var sqlWaybillIds = lstWayBills.Select(s => s.Id.GetValueOrDefault()).ToList();
                    string sqlIn = "";
                    // Builds one insert per found waybill and sends them as a single batch;
                    // waybill id, track id and user id are numeric values written into the text,
                    // while the time stays a parameter. With two waybills found, two rows are
                    // inserted and Execute returns 2.
                    foreach (var wayBillId in sqlWaybillIds)
                    {
                        sqlIn += $@"insert T_SAL_WAYBILL_T(FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE)
                                    values({wayBillId} ,{si.Id},{userSession.UserId},@OperationTime);";
                    }
                    int updateNum = conn.Execute(sqlIn, new { OperationTime = batchDeliveryOrder.OperationTime }, transaction);
                    // The log is written only when rows changed; BillId holds only the first
                    // waybill id, while Contents carries the full number list as passed in.
                    if (updateNum > 0)
                    {
                        List<OperationLogModel> lstOperationLog = new List<OperationLogModel>();
                        lstOperationLog.Add(new OperationLogModel
                        {
                            UserId = userSession.UserId
                                    ,
                            BillId = sqlWaybillIds[0]
                                    ,
                            TableName = "T_SAL_WAYBILL_T"
                                    ,
                            OperateDate = DateTime.Now.ToString()
                                    ,
                            OperateType = "添加派送运单轨迹"
                                    ,
                            Contents = $"添加运单{batchDeliveryOrder.Number}轨迹成功"
                                    ,
                            JsonData = "BatchAddWaybillTrackByNumber"
                                    ,
                            Remarks = ""
                        });
                        logger.Info("添加运单轨迹成功,参数：" + StringUtils.JsonToString(batchDeliveryOrder) + "查询到的运单" + StringUtils.JsonToString(lstWayBills));
                        CommonDALHelper.WriteOperateLog(lstOperationLog, conn, transaction);

                    }
                    // The commit also runs when nothing was inserted, so the method still returns
                    // true in that case.
                    transaction.Commit();
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                // On any failure the uncommitted transaction is discarded when the connection is
                // disposed, and the exception is logged with the input and the waybills found,
                // then rethrown.
                logger.Info("添加运单轨迹失败,参数：" + StringUtils.JsonToString(batchDeliveryOrder) + "查询到的运单" + StringUtils.JsonToString(lstWayBills) + "错误：" + ex.Message);
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// Sends the request as JSON to a remote delete-track endpoint and reads the reply as a
        /// JSON object. A "code" of "0" returns true, "1" throws with the reply's "msg", and any
        /// other or missing code returns false.
        /// </summary>
        public static bool PushNumberDelWaybillTrack(BatchDeliveryOrder batchDeliveryOrder,UserSession userSession)
        {
            bool bResult = false;
            try
            {
                var url = "https://partner.example/api/DeliveryOrder/BatchDelWaybillTrackByNumber";
                var contentType = "application/json;charset=utf-8";
                var strOut = JsonConvert.SerializeObject(batchDeliveryOrder);
                var postResult = CommonFun.HttpPostData(url, strOut, Encoding.UTF8, contentType, null);
                var data = JsonConvert.DeserializeObject<JObject>(postResult);
                logger.Info("推送运单号到远通删除相应运单轨迹，参数" + strOut + "返回Json：" + postResult);
                if (!string.IsNullOrWhiteSpace(data.Value<string>("code")) && data.Value<string>("code") == "0")
                {
                    bResult = true;
                }
                else if (!string.IsNullOrWhiteSpace(data.Value<string>("code")) && data.Value<string>("code") == "1")
                {
                    throw new Exception(data.Value<string>("msg"));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        #region 删除运单轨迹
        /// <summary>
        /// 批量删除运单轨迹
        /// </summary>
        public static bool BatchDelWaybillTrackByNumber(UserSession userSession, BatchDeliveryOrder batchDeliveryOrder)
        {
            bool bResult = false;
            IDbTransaction transaction = null;
            string[] sqlFindWayBillIds = null;
            List<WayBillModel> lstWayBills = new List<WayBillModel>();
            try
            {
                if (string.IsNullOrWhiteSpace(batchDeliveryOrder.Number))
                {
                    throw new Exception($"传入的参数不对，运单号不可为空! ");
                }
                // Same parsing and track lookup as the add path: a blank or unknown OperationType
                // ends in the "track code not found" exception.
                sqlFindWayBillIds = batchDeliveryOrder.Number.Split(',');
                SupportInfoModel si = null;
                if (!string.IsNullOrWhiteSpace(batchDeliveryOrder.OperationType))
                {
                    si = CommonCache.GetSupportInfoBySupportInfoNumber(batchDeliveryOrder.OperationType);
                }
                if (si == null)
                {
                    logger.Info("删除运单轨迹失败,未找到轨迹信息 参数：" + StringUtils.JsonToString(batchDeliveryOrder));
                    throw new Exception($"传入的轨迹编码{batchDeliveryOrder.OperationType}未找到，请配置相应轨迹 ");
                }
                if (string.IsNullOrWhiteSpace(batchDeliveryOrder.OperationTime))
                {
                    batchDeliveryOrder.OperationTime = DateTime.Now.ToString();
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    string sqlExistWayBill = @"select sw.FNumber Number,sw.FId Id,sw.FSTATUS Status
                                                        from  T_SAL_WAYBILL sw 
                                                        where sw.FNumber in @Numbers ;";

                    lstWayBills = conn.Query<WayBillModel>(sqlExistWayBill, new { Numbers = sqlFindWayBillIds }, transaction, true).ToList();
                    if (lstWayBills == null || lstWayBills.Count <= 0)
                    {
                        logger.Info("删除运单轨迹失败,未找到运单信息 参数：" + StringUtils.JsonToString(batchDeliveryOrder));
                        throw new Exception($"传入的运单未找到");
                    }
                    var sqlWaybillIds = lstWayBills.Select(s => s.Id.GetValueOrDefault()).ToList();
                    string sqlIn = "";
                    // Ids are joined into a literal in-list, e.g. [5,9] gives "FWAYBILLID in
                    // (5,9)"; they come from the database as numbers, so only digits reach the SQL
                    // text.
                    string wayBillIds = string.Join(",", sqlWaybillIds.ToArray());
                    // Deletes every row of this track for each listed waybill, not just one, so
                    // duplicates added earlier are all removed.
                    sqlIn = $"delete T_SAL_WAYBILL_T where FTRACKID={si.Id} and FWAYBILLID in ({wayBillIds});";
                    int updateNum = conn.Execute(sqlIn, null, transaction);
                    // When no matching track rows existed, updateNum is 0: no log is written, yet
                    // the transaction still commits and the method returns true.
                    if (updateNum > 0)
                    {
                        List<OperationLogModel> lstOperationLog = new List<OperationLogModel>();
                        lstOperationLog.Add(new OperationLogModel
                        {
                            UserId = userSession.UserId
                                    ,
                            BillId = sqlWaybillIds[0]
                                    ,
                            TableName = "T_SAL_WAYBILL_T"
                                    ,
                            OperateDate = DateTime.Now.ToString()
                                    ,
                            OperateType = "删除运单轨迹"
                                    ,
                            Contents = $"删除运单{batchDeliveryOrder.Number}轨迹成功"
                                    ,
                            JsonData = "BatchDelWaybillTrackByNumber"
                                    ,
                            Remarks = ""
                        });
                        logger.Info("删除运单轨迹成功,参数：" + StringUtils.JsonToString(batchDeliveryOrder) + "查询到的运单" + StringUtils.JsonToString(lstWayBills));
                        CommonDALHelper.WriteOperateLog(lstOperationLog, conn, transaction);

                    }
                    transaction.Commit();
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                logger.Info("删除运单轨迹失败,参数：" + StringUtils.JsonToString(batchDeliveryOrder) + "查询到的运单" + StringUtils.JsonToString(lstWayBills) + "错误：" + ex.Message);
                throw ex;
            }
            return bResult;
        }
        #endregion
        #endregion

        #region 派送订单操作
        /// <summary>
        /// 派送订单操作
        /// </summary>
        public static bool SavePickUpSite(UserSession userSession, V_DeliveryOrderModel v_DeliveryOrderModel)
        {
            bool bResult = false;
            try
            {
                // DeliveryIds is interpolated straight into the select and update below, so it
                // must pass IsIdList first. The null-conditional in the message keeps a null model
                // from throwing a NullReferenceException before this message is built.
                if (v_DeliveryOrderModel == null || string.IsNullOrWhiteSpace(v_DeliveryOrderModel.DeliveryIds) || !IsIdList(v_DeliveryOrderModel.DeliveryIds))
                {
                    throw new Exception($"请选择{v_DeliveryOrderModel?.OperationType}的派送订单");
                }

                // Only the two pickup-site operations demand a positive site id and only the
                // courier change demands a positive courier id; other operation types pass with no
                // field checks.
                if (v_DeliveryOrderModel.OperationType == "自提派送" || v_DeliveryOrderModel.OperationType == "修改自提站点")
                {
                    if (v_DeliveryOrderModel.PickUpSiteId == null || v_DeliveryOrderModel.PickUpSiteId <= 0)
                    {
                        throw new Exception($"请选择自提站点");
                    }
                }
                else if (v_DeliveryOrderModel.OperationType == "修改快递公司")
                {
                    if (v_DeliveryOrderModel.ExpressCompanyId == null || v_DeliveryOrderModel.ExpressCompanyId <= 0)
                    {
                        throw new Exception($"请选择快递公司");
                    }
                }
                // The model itself is the Dapper parameter object of the update, so the modifier
                // has to be set on it.
                v_DeliveryOrderModel.ModifierId = userSession.UserId;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    var transaction = conn.BeginTransaction();
                    string sql = "";
                    // The left joins give one row per delivery-line link, so a delivery linked to
                    // two lines returns two rows. This list is used only to check existence and to
                    // build the log's number list and BillId.
                    sql = $@"select t1.FStatus as Status,t1.FNUMBER Number,t1.FID Id,t2.FLINEID LineId,t3.FID WaybillId
                                    ,t1.FORDERTYPE OrderType
                                    from T_SAL_Deliver t1 
                                    left join T_SAL_DELIVER_LINE t2 on t2.FWAYBILLID=t1.FID
                                    left join T_SAL_WAYBILL t3 on t3.FNUMBER=t1.FNUMBER
                                    where t1.FID in ({v_DeliveryOrderModel.DeliveryIds})  ";
                    var lstDelivery = conn.Query<V_DeliveryOrderModel>(sql, null, transaction, true).ToList();
                    if (lstDelivery == null || lstDelivery.Count <= 0)
                    {
                        throw new Exception($"派送订单未找到！");
                    }
                    string sqlIn = "";
                    // Nulls and negatives become 0 and blanks become "", so the parameters bound
                    // in the SET clause are never null. Cancelling a courier delivery therefore
                    // writes FEXPRESSNO='' and FEXPRESSCOMPANYID=0, which is how the fields get
                    // cleared.
                    if(v_DeliveryOrderModel.ExpressCompanyId==null||v_DeliveryOrderModel.ExpressCompanyId<0)
                    {
                        v_DeliveryOrderModel.ExpressCompanyId = 0;
                    }
                    if (v_DeliveryOrderModel.PickUpSiteId == null || v_DeliveryOrderModel.PickUpSiteId < 0)
                    {
                        v_DeliveryOrderModel.PickUpSiteId = 0;
                    }
                    if (string.IsNullOrWhiteSpace(v_DeliveryOrderModel.ExpressNo)) v_DeliveryOrderModel.ExpressNo = "";
                    if (string.IsNullOrWhiteSpace(v_DeliveryOrderModel.PickUpTime)) v_DeliveryOrderModel.PickUpTime = "";
                    if (string.IsNullOrWhiteSpace(v_DeliveryOrderModel.DeliveryDateInfo)) v_DeliveryOrderModel.DeliveryDateInfo = "";
                    // Picks the extra SET columns by operation type; an operation type not listed
                    // here updates only the modify date and modifier.
                    if (v_DeliveryOrderModel.OperationType=="取消快递派送"||v_DeliveryOrderModel.OperationType=="修改快递公司")
                    {
                        sqlIn =" ,FEXPRESSNO=@ExpressNo,FEXPRESSCOMPANYID=@ExpressCompanyId";
                    }
                    else if(v_DeliveryOrderModel.OperationType=="取消站点派送"||v_DeliveryOrderModel.OperationType=="自提派送"||v_DeliveryOrderModel.OperationType == "修改自提站点")
                    {
                        sqlIn = ",FPICKUPSITEID=@PickUpSiteId";
                    }
                    else if (v_DeliveryOrderModel.OperationType == "修改预计派送信息" || v_DeliveryOrderModel.OperationType == "修改预计派送信息并添加轨迹")
                    {
                        sqlIn = " ,FEXPRESSNO=@ExpressNo ,FPICKUPSITEID=@PickUpSiteId ,FEXPRESSCOMPANYID=@ExpressCompanyId  \r\n                                        ,FPickUpTime = @PickUpTime,FDeliveryDateInfo = @DeliveryDateInfo";
                    }
                    sql = $@"update T_SAL_DELIVER set FModifyDate=getdate(),FMODIFIERID=@ModifierId {sqlIn}
                                                                where FID in ({v_DeliveryOrderModel.DeliveryIds});";
                    int result = conn.QueryFirstOrDefault<int>(sql, v_DeliveryOrderModel, transaction, null);
                    // The two ifs nest without braces: the line table is updated only when LineId
                    // is positive and the operation is one of the two expected-delivery changes.
                    // LineId is a number, so interpolating it keeps the SQL numeric.
                    if (v_DeliveryOrderModel.LineId!=null&&v_DeliveryOrderModel.LineId>0)
                       if (v_DeliveryOrderModel.OperationType == "修改预计派送信息" || v_DeliveryOrderModel.OperationType == "修改预计派送信息并添加轨迹")
                    {
                        sql = $@"update T_SAL_DELIVERLINE set FModifyDate=getdate(),FMODIFIERID=@ModifierId ,FPickUpTime=@PickUpTime,FDeliveryDateInfo=@DeliveryDateInfo
                                                                where FID in ({v_DeliveryOrderModel.LineId});";
                        conn.QueryFirstOrDefault<int>(sql, v_DeliveryOrderModel, transaction, null);
                    }
                    // Commits before the track step because AddDeliverTrack_YJPS opens its own
                    // connection and reads the updated courier, site and date columns to build its
                    // remarks. An error there leaves these updates saved.
                    transaction.Commit();
                    // Only the exact string "1" triggers the track; when LineId is positive,
                    // AddDeliverTrack_YJPS uses it and ignores DeliveryIds.
                    if (!string.IsNullOrWhiteSpace(v_DeliveryOrderModel.IsSaveTrack) && v_DeliveryOrderModel.IsSaveTrack == "1")
                    {
                        DeliverTrackModel deliverTrackModel = new DeliverTrackModel();
                        deliverTrackModel.LineId = v_DeliveryOrderModel.LineId;
                        deliverTrackModel.DeliverIds = v_DeliveryOrderModel.DeliveryIds;
                        AddDeliverTrack_YJPS(deliverTrackModel, userSession);
                    }
                    List<OperationLogModel> lstOperationLog = new List<OperationLogModel>();
                    string sNumbers = string.Join(",", lstDelivery.Select(s=>s.Number).ToArray());
                    //插入操作日志
                    lstOperationLog.Add(new OperationLogModel
                    {
                        UserId = userSession.UserId
                                ,
                        BillId = lstDelivery[0].Id
                                ,
                        TableName = DBTableName.Deliver
                                ,
                        OperateDate = DateTime.Now.ToString()
                                ,
                        OperateType = "派送订单" + v_DeliveryOrderModel.OperationType
                                ,
                        Contents = $"派送订单{sNumbers}{v_DeliveryOrderModel.OperationType}成功"
                                ,
                        JsonData = ""
                                ,
                        Remarks = ""
                    });
                    logger.Info("派送订单" + v_DeliveryOrderModel.OperationType + "成功，参数：" + JsonConvert.SerializeObject(v_DeliveryOrderModel) + ",查询得到派送订单信息：" + JsonConvert.SerializeObject(lstDelivery));
                    // The log runs after the commit on the still-open connection with no
                    // transaction, so it is not rolled back with the updates.
                    CommonDALHelper.WriteOperateLog_D(lstOperationLog, conn, null);
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        private static bool IsIdList(string ids)
        {
            // Accepts comma-separated integers with an optional minus sign and surrounding
            // whitespace: "12, -3 ,7" matches, while "", "12,,7", "12;7" and "12,a" do not. Null
            // is treated as "" and fails.
            return Regex.IsMatch(ids ?? "", @"^\s*-?\d+\s*(,\s*-?\d+\s*)*$");
        }

        #region 添加派送轨迹

        /// <summary>
        /// Looks up the "YJPS" track, selects delivery rows by line id or by delivery ids, deletes
        /// that track's existing rows for those deliveries and inserts fresh ones in one
        /// transaction, so repeated calls replace rows rather than add more. bResult is never set
        /// to true, so the method returns false on success; failures show only as exceptions.
        /// </summary>
        public static bool AddDeliverTrack_YJPS(DeliverTrackModel deliverTrack, UserSession userSession)
        {
            bool bResult = false;
            try
            {
                if(deliverTrack==null)
                {
                    throw new Exception($"轨迹信息不可为空");
                }
                string whereSearch = " 1=1 ";
                string sql = "";
                var si = CommonCache.GetSupportInfoBySupportInfoNumber("YJPS");
                if(si==null)
                {
                    throw new Exception($"预计派送的轨迹信息未配置");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    var transaction = conn.BeginTransaction();
                    // A positive LineId takes precedence over DeliverIds; when neither is usable,
                    // the method throws before querying.
                    if (deliverTrack.LineId!=null && deliverTrack.LineId > 0)
                    {
                        whereSearch += $" and sdl.FID={deliverTrack.LineId}";
                    }
                    else if (!string.IsNullOrWhiteSpace(deliverTrack.DeliverIds) && IsIdList(deliverTrack.DeliverIds))
                    {
                        whereSearch += $" and sd.FID in ({deliverTrack.DeliverIds})";
                    }
                    else
                    {
                        throw new Exception($"运单信息不可为空");
                    }

                    // Site and courier names come from T_BD_SUPPORTINFO by id, and CONVERT style
                    // 23 formats the delivery's pickup time as yyyy-mm-dd for the remark text.
                    sql = $@"select sdl.FStatus as LineStatus,sd.FNUMBER Number,sdl.FID LineId,sd.FORDERTYPE OrderType,sdl.FNUMBER lineNumber
                            ,sd.FID DeliverId,sd.FDELIVERYDATEINFO DeliveryDateInfo
                            ,ztzd.FNUMBER SiteName,ztzd.FREMARKS SiteTel,kdgs.FNAME ExpressCompanyName,sd.FEXPRESSNO ExpressNo
                            ,CONVERT(varchar,sd.FPICKUPTIME, 23) PickUpTime,sdl.FDELIVERYDATEINFO LineDeliveryDateInfo,sdl.FPICKUPTIME LinePickUpTime
									from T_SAL_Deliver sd 
									left join T_SAL_DELIVER_LINE sd_l on sd_l.FWAYBILLID=sd.FID 
									left join T_SAL_DELIVERLINE sdl on sd_l.FLINEID=sdl.FID
									left join T_BD_SUPPORTINFO ztzd on sd.FPICKUPSITEID=ztzd.FId
									left join T_BD_SUPPORTINFO kdgs on sd.FEXPRESSCOMPANYID=kdgs.FID     
                                    where {whereSearch} ";
                    var lstDelivery = conn.Query<DeliveryOrderLine>(sql, conn, transaction, true).ToList();
                    if (lstDelivery != null && lstDelivery.Count > 0)
                    {
                        // Distinct ids keep the delete list short: a delivery returned for two
                        // lines, e.g. deliver 7 twice, becomes [7].
                        long[] delverIds = lstDelivery.Select(s => s.DeliverId.GetValueOrDefault()).Distinct().ToArray();
                        sql = $"delete T_SAL_DELIVER_T where FTRACKID={si.Id} and FDELIVERID in ({string.Join(",", delverIds)})";
                        conn.Execute(sql, conn, transaction);
                        string sqlInsert = "";
                        // Inserts one track row per selected row, not per distinct delivery, so a
                        // delivery that appears on two lines gets two new rows.
                        foreach (var item in lstDelivery)
                        {
                            string remarks = "";
                            
                            // Remark parts are joined in a fixed order: courier, site with pickup
                            // time, site phone, new express number, expected date. For example,
                            // courier "X", express number "123" and delivery date info "D" give
                            // "X新快递单号:123预计派送时间D".
                            if (!string.IsNullOrWhiteSpace(item.ExpressCompanyName))
                            {
                                 
                                remarks += item.ExpressCompanyName ;
                            }
                            if (!string.IsNullOrWhiteSpace(item.SiteName))
                            {
                                remarks += $"站点{item.SiteName}" + item.PickUpTime+ "已提货,";
                            }
                            if (!string.IsNullOrWhiteSpace(item.SiteTel) )
                            {
                                remarks += $"站点电话为{item.SiteTel}";
                            }
                            if (!string.IsNullOrWhiteSpace(item.ExpressNo))
                            {
                                remarks += $"新快递单号:" + item.ExpressNo ;
                            }
                            // When called with a line id, the line's own expected date is
                            // preferred; the delivery's date is used otherwise, or when the line
                            // date is blank.
                            if (deliverTrack.LineId!=null&&deliverTrack.LineId>0
                                && !string.IsNullOrWhiteSpace(item.LineDeliveryDateInfo))
                            {
                                remarks += $"预计派送时间{item.LineDeliveryDateInfo}" ;
                            }
                            else if  (!string.IsNullOrWhiteSpace(item.DeliveryDateInfo) )
                            {
                                remarks += $"预计派送时间{item.DeliveryDateInfo}" ;
                            }
                            // The remark is written into a SQL literal, so single quotes are
                            // doubled; the creation time is the current local time as a
                            // culture-formatted string.
                            sqlInsert += $@"
                                            insert T_SAL_DELIVER_T(FDELIVERID,FTRACKID,FCREATERID,FCREATEDATE,FREMARKS)
                                         values({item.DeliverId} ,{si.Id},{userSession.UserId},'{DateTime.Now.ToString()}','{remarks.Replace("'", "''")}');";
                        }
                        conn.Execute(sqlInsert, conn, transaction);
                        transaction.Commit();
                    }
                    else
                    {
                        // When nothing matches, an exception is always raised: the line message
                        // when a line id was given, otherwise the delivery message, since one of
                        // the two was required earlier.
                        if (deliverTrack.LineId > 0)
                        {
                            throw new Exception($"所传入的线路未找到");
                        }
                        if(!string.IsNullOrWhiteSpace(deliverTrack.DeliverIds))
                        {
                            throw new Exception($"所传入的派送订单未找到");
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }
        #endregion

        /// <summary>
        /// 批量添加派送轨迹
        /// </summary>
        public static bool BatchAddDeliverTrack(List<long> lstDeliver, long TrackId, UserSession userSession)
        {
            bool bResult = false;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    
                    //插入派送轨迹
                    foreach (var delverId in lstDeliver)
                    {
                        sql += $@"insert T_SAL_DELIVER_T(FDELIVERID,FTRACKID,FCREATERID,FCREATEDATE)
                                             values({delverId} ,{TrackId},{userSession.UserId},'{DateTime.Now.ToString()}');";
                    }
                    if (!string.IsNullOrWhiteSpace(sql))
                        conn.Execute(sql, null, null);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }
        #endregion

        #region 过滤无效的数据
        public static void RemoveInvalidRows(DataTable table, Func<DataRow, bool> isValid)
        {
            // Walks backwards so RemoveAt does not shift rows not yet visited; with rows 0 to 3
            // and rows 1 and 2 invalid, row 2 is removed, then row 1, and no row is skipped.
            for (int i = table.Rows.Count - 1; i >= 0; i--)
            {
                if (!isValid(table.Rows[i]))
                {
                    table.Rows.RemoveAt(i);
                }
            }
            // Commits all pending row states, so remaining rows are marked Unchanged as well, not
            // only the ones affected by the removals.
            table.AcceptChanges();
        }
        #endregion
    }
}
