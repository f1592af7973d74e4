/*
 * Deletes a waybill and backs it up, restores a waybill that was split from the deleted one, reads
 * a waybill's operation log, changes a tracking number and sets a quality value on several
 * waybills. Each write method opens its own SqlConnection, begins one transaction, checks its
 * input, runs its SQL through Dapper on that transaction, writes an operation log through
 * CommonDALHelper.WriteOperateLog and commits last. DeleteWayBill_New calls RestoreSplitWaybill
 * inside its own transaction before it deletes anything, so the restore and the delete commit or
 * fail together. Failures surface as exceptions, not as a false result.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {

        /// <summary>
        /// 删除运单
        /// </summary>
        public static bool DeleteWayBill_New(UserSession userSession, WayBillModel wayBillModel)
        {

            bool bResult = false;
            IDbTransaction dbTransaction = null;
            long newWaybillId = 0;
            try
            {

                #region 处理逻辑

                // The null-conditional checks reject a null model, a null Id and any Id below 1
                // before a connection is opened.
                if (wayBillModel == null || wayBillModel?.Id == null || wayBillModel?.Id < 1)
                {
                    throw new Exception("传入的参数不对，订单Id不允许为空！");
                }

                // Nothing is committed until the end of this block, so an exception at any step
                // leaves the transaction uncommitted when the connection is disposed.
                using (SqlConnection oConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oConn.State == ConnectionState.Closed) oConn.Open();
                    dbTransaction = oConn.BeginTransaction();

                    #region 删除前先获取运单状态
                    //删除运单需要过滤应收、核销单、费用审批单
                    var strsql = string.Format(@"select t1.FId Id,t1.FStatus Status,t1.FSPLITWAYBILLID SplitWaybillId from T_SAL_WAYBILL t1 
                                                left join T_SAL_CONTAINER_W t3 on t3.FWAYBILLID = t1.FID
                                                left join T_BD_CUSTOMERCREDIT_W t4 on t4.FWAYBILLID = t1.FID
                                                left join T_AR_RECEIVABLE t6  on t6.FWAYBILLID=t1.FID
                                                left join (select * from  T_AR_WRITEOFFRECORDS where isnull(FDISABLESTATUS,0)=0 and FSRCTYPE='运单') t5 on  t5.FSRCID = t1.FID
                                               -- left join (select * from  T_AR_WRITEOFFRECORDS where isnull(FDISABLESTATUS,0)=0 and FSRCTYPE='应收单') t7 on  t7.FSRCID = t6.FID
                                                where  ISNULL(t3.FWAYBILLID, '') = ''and
                                                ISNULL(t6.FWAYBILLID, '') = ''
                                                and ISNULL(t4.FWAYBILLID, '') = '' and ISNULL(t5.FSRCID, '') = ''  and t1.FID = @Id ");
                    // Each left join keeps a row only when nothing matches, so a waybill with a
                    // container row, customer credit row, receivable or active waybill write-off
                    // record returns no row at all and falls into the next exception.
                    var wayBillInfo = oConn.QueryFirstOrDefault<WayBillModel>(strsql, new { wayBillModel.Id }, dbTransaction);
                    if (wayBillInfo is null || string.IsNullOrWhiteSpace(wayBillInfo.Status))
                    {
                        throw new Exception("删除运单前请先反审核运费，取消预装柜和装柜");
                    }

                    // A waybill that passed the previous check but has the Shipped status must
                    // have its shipment undone before deletion.
                    if (wayBillInfo is WayBillModel && !string.IsNullOrWhiteSpace(wayBillInfo.Status) && wayBillInfo.Status == WayBillStatus.Shipped)
                    {
                        throw new Exception("删除运单前请先撤销出货");
                    }

                    // A positive SplitWaybillId means this waybill was itself split from waybill
                    // SplitWaybillId. Example: a value of 42 refuses the delete.
                    if (wayBillInfo.SplitWaybillId.HasValue && wayBillInfo.SplitWaybillId > 0) {
                        throw new Exception("这个运单已经拆分过了，不能删除。");
                    }

                    var splitSql = string.Format(@"SELECT FID FROM T_SAL_WAYBILL WHERE FSPLITWAYBILLID = @WaybillId");
                    // Looks for a waybill whose FSPLITWAYBILLID points to this one; null means
                    // none exists, and that result later decides whether a backup is written.
                    long? splitWaybillId = oConn.QueryFirstOrDefault<long?>(splitSql, new { WaybillId = wayBillModel.Id }, dbTransaction);



                    #endregion
                    // Runs before the express links are read below, so when RestoreSplitWaybill
                    // moves this waybill's T_SAL_WAYBILL_E rows to another waybill, the later
                    // steps no longer find them under @Id.
                    newWaybillId = RestoreSplitWaybill(Convert.ToInt64(wayBillModel.Id), oConn, dbTransaction);

                    #region 处理关联验货单

                    // Waybills combined into this one, matched by this waybill's FID or FNUMBER in
                    // FCOMBINENO and still in the Combine status, get FCOMBINENO cleared and a new
                    // status.
                    strsql = string.Format(@"Update T_SAL_WAYBILL set FCOMBINENO='',FSTATUS=@Status where isnull(FCOMBINENO,'')<>'' and FCOMBINENO<>0 
                                          and  (FCOMBINENO in (select FID FROM T_SAL_WAYBILL where FID=@Id) or  FCOMBINENO in (select FNUMBER FROM T_SAL_WAYBILL where FID=@Id) ) and FSTATUS=@Combine");
                    // The three listed login companies reset combined waybills to WaitSip; every
                    // other company resets them to WaitCabinet.
                    if (userSession.LoginCompany == "symelia" || userSession.LoginCompany == "zentano" || userSession.LoginCompany == "eltalin")
                    {
                        oConn.Execute(strsql, new { wayBillModel.Id, Status = WayBillStatus.WaitSip, Combine = WayBillStatus.Combine }, dbTransaction);
                    }
                    else
                    {
                        oConn.Execute(strsql, new { wayBillModel.Id, Status = WayBillStatus.WaitCabinet, Combine = WayBillStatus.Combine }, dbTransaction);
                    }

                    //还原重复提示
                    strsql = string.Format(@"Update T_SAL_WAYBILL set FISCOPY='0' where FISCOPY=1 
                                          and  FNumber in (select FCUSTNUMER FROM T_SAL_WAYBILL where FID=@Id) ");
                    oConn.Execute(strsql, new { wayBillModel.Id }, dbTransaction);

                    #endregion

                    #region 处理删除运单信息，同时备份
                    strsql = string.Empty;


                    // A backup is written only when no other waybill points to this one through
                    // FSPLITWAYBILLID.
                    if (!splitWaybillId.HasValue)
                    {
                        // Stores key columns, the deleting user, the current time, a retention of
                        // 180 days and the whole waybill row serialized by FOR XML PATH('row')
                        // into one XML value.
                        strsql = $@"
                        INSERT INTO T_SAL_WAYBILL_DELETE
                                (
                                    FWAYBILLID,FDELETEUSERID,FCUSTOMERID,FNUMBER,
                                    FMARKS,FDELETEDATE,FRETENTIONDAYS,FBACKUPDATA
                                )
                                SELECT
                                   t1.FID  AS FWAYBILLID,{userSession.UserId}AS FDELETEUSERID,t1.FCUSTOMERID,
                                   t1.FNUMBER,t1.FMARKS, GETDATE() AS FDELETEDATE,180 AS FRETENTIONDAYS,
                                    (SELECT * 
                                     FROM T_SAL_WAYBILL t2 
                                     WHERE t2.FID = t1.FID 
                                     FOR XML PATH('row'), TYPE) AS FBACKUPDATA
                                FROM T_SAL_WAYBILL t1
                                WHERE FID =@Id;
                    ";
                        // Copies the express links into their own backup table before they are
                        // deleted below.
                        strsql += $@"
                        INSERT INTO T_SAL_WAYBILL_E_DELETE(
                                    FWAYBILLID,FEXPRESSID,FXBWAYBILLID
                                )
                                 SELECT
                                   FWAYBILLID,FEXPRESSID,FXBWAYBILLID
                                FROM T_SAL_WAYBILL_E
                                WHERE FWAYBILLID =@Id;
                                ";
                    }
                    // Order matters: the two T_SAL_DELIVERYEXPRESS updates find their rows through
                    // T_SAL_WAYBILL_E, so they run after the waybill row is deleted but before its
                    // express links are deleted.
                    strsql += $@"
                       -- delete T_SAL_WAYBILL_V  where FWAYBILLID = @Id;
                       -- delete T_SAL_WAYBILL_T  where FWAYBILLID = @Id;
                       -- delete T_SAL_WAYBILL_FEE  where FWAYBILLID = @Id;
                        delete T_SAL_WAYBILL  where FID = @Id; 
                        update T_SAL_DELIVERYEXPRESS set Fstatus=@Status where Fstatus=@FinishPacking and fid in(select fexpressid from T_SAL_WAYBILL_E  where FWAYBILLID=@Id );
                        update T_SAL_DELIVERYEXPRESS set FIsOrder='' where FISOrder=@ApplyforShipment and fid in(select fexpressid from T_SAL_WAYBILL_E  where FWAYBILLID=@Id );
                        delete from T_SAL_WAYBILL_E  where FWAYBILLID=@Id ; ";
                    #endregion

                    #region 查询未入库的快递

                    string delModelIds = "";
                    int delModelCount = 0;
                    // Only waybills in one of these four statuses have their linked express
                    // records collected for the status update below.
                    var statusArraySql = new string[] { "处理中", "已到齐", "待出货", "已出货" };
                    var sql = string.Format(@"select t3.FID as Id 
                            from T_SAL_WAYBILL t1 
                            inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                            inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                            where t1.FID=@Id AND t1.FSTATUS IN @Status order by t3.FID desc;");
                    // Runs immediately, before the batch built above executes, so it sees the
                    // express links as they stand after RestoreSplitWaybill.
                    List<string> listPlateId = oConn.Query<string>(sql, new { wayBillModel.Id, Status = statusArraySql }, dbTransaction, true).ToList();
                    delModelCount = listPlateId.Count<string>();
                    delModelIds = string.Join(",", listPlateId);
                    string sUpdateSql = "";
                    if (delModelCount > 0)
                    {
                        // Builds one update over every collected express FID. Example: ids 7 and 5
                        // give "WHERE FID IN (7,5)".
                        sUpdateSql = string.Format("update T_SAL_DELIVERYEXPRESS set FSTATUS = {0}  WHERE FID IN ({1});", "'已入库'", delModelIds);
                    }
                    #endregion

                    // Joins the backup, delete and express updates into one command sent on the
                    // outer transaction; an empty sUpdateSql leaves only an extra semicolon.
                    strsql = $"BEGIN TRANSACTION;{strsql};{sUpdateSql};COMMIT;";
                    // Binds @Status to ExpressStatus.Instock and supplies @FinishPacking and
                    // @ApplyforShipment for the two express updates in the batch.
                    int iResult = oConn.Execute(strsql, new { wayBillModel.Id, Status = ExpressStatus.Instock, ExpressStatus.FinishPacking, ExpressStatus.ApplyforShipment }, dbTransaction);
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = userSession.UserId,
                        BillId = wayBillModel.Id,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "删除运单",
                        Contents = $"运单{wayBillModel.Id}已删除",
                        JsonData = JsonConvert.SerializeObject(wayBillModel)
                    }, oConn, null);
                    // The outer commit comes after the log write, so bResult is set to true only
                    // when every step above succeeded.
                    dbTransaction.Commit();
                    bResult = true;
                }
                #endregion

            }
            catch (Exception ex)
            {
                // Rethrows so callers see every failure as an exception; the method never returns
                // false.
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// Moves a split-off waybill's data back into the waybill whose FSPLITWAYBILLID equals
        /// WaybillId and returns that waybill's FID, or 0 when it has no T_SAL_WAYBILL_VB rows. It
        /// runs only on the caller's connection and transaction.
        /// </summary>
        public static long RestoreSplitWaybill(long WaybillId, SqlConnection oDapper, IDbTransaction oDbTransaction)
        {
            long result = 0;
            try
            {
                // Example: if waybill 25 has FSPLITWAYBILLID 10, every express link of waybill 10
                // is re-pointed to 25; without such a waybill, nothing changes.
                string sql = string.Format(@"	IF EXISTS (SELECT FID FROM T_SAL_WAYBILL WHERE FSPLITWAYBILLID = @WaybillId)
                BEGIN   
                    update T_SAL_WAYBILL_E set FWAYBILLID = ISNULL((SELECT FID FROM T_SAL_WAYBILL WHERE FSPLITWAYBILLID = @WaybillId), 0)   where FWAYBILLID = @WaybillId 
                END");
                oDapper.Execute(sql, new { WaybillId }, oDbTransaction);

                // Drops WaybillId's statistics row, then recounts the referencing waybill's
                // express links and quantities, counting an express with a null FQTY as 1.
                // Example: two linked express records with FQTY 3 and null give FEXPRESSBILL 2 and
                // FEXPRESSQTY 4.
                oDapper.Execute(@" delete T_SAL_WAYBILL_STATISTICS where FWAYBILLID = @WaybillId;
                update  t1 set t1.FEXPRESSBILL=t2.ExpressBill,t1.FEXPRESSQTY=isnull(t2.ExpressQTY,0) from T_SAL_WAYBILL_STATISTICS t1 left join 
                (select count(FEXPRESSID) as ExpressBill,FWAYBILLID as BillId,sum(isnull(b.FQTY,1)) as ExpressQTY from T_SAL_WayBill_E a 
                left join T_SAL_DeliveryExpress b  on a.FEXPRESSID=b.FId group by FWAYBILLID) t2
                on t1.FWAYBILLID=t2.BillId  where t1.FWAYBILLID=(select FID from T_SAL_WAYBILL where FSPLITWAYBILLID=@WaybillId)", new { WaybillId }, oDbTransaction);

                // Reads the referencing waybill's rows from T_SAL_WAYBILL_VB, aliasing each column
                // to its WayBillVolumeModel property.
                sql = string.Format(@"select  FPACKAGINGID PackagingId,FWAYBILLID WayBillId,FLENGTH Length,FWIDTH Width,FHEIGHT Height
                                            ,FVOLUME Volume,FWEIGHT Weight,FQTY QTY,FGOODSNAME GoodsName,FGOODSENNAME GoodsEnName
                                            ,FPCS PCS,FPICTURE Picture,FUNITWEIGHT UnitWeight,FISFULLVOLUME as IsFullVolume,FREMARKS Remarks
                                            --,FPRICE Price,FAMOUNT Amount,FCNGOODSNATUREID CNGoodsNatureId,FIDNGOODSNATUREID IDNGoodsNatureId ,FTOTALQTY TotalQTY,FGOODSMODEL GoodsModel,FBOXNO BoxNo 
                                            from T_SAL_WAYBILL_VB
                                                where FWAYBILLID=(select FID from T_SAL_WAYBILL where FSPLITWAYBILLID=@WaybillId)");

                List<WayBillVolumeModel> oWayBillModel = oDapper.Query<WayBillVolumeModel>(sql, new { WaybillId }, oDbTransaction, true).ToList();
                if (oWayBillModel != null && oWayBillModel.Count > 0)
                {
                    // Every row comes from the same FWAYBILLID filter, so the first row's
                    // WayBillId is the referencing waybill's FID.
                    result = Convert.ToInt64(oWayBillModel[0].WayBillId);
                    for (int i = 0; i < oWayBillModel.Count; i++)
                    {
                        WayBillVolumeModel info = oWayBillModel[i];
                        // PackagingId is used as an FID in T_SAL_WAYBILL_V.
                        // QueryFirstOrDefault<long> returns 0 when no row matches, which selects
                        // the insert branch.
                        sql = string.Format("select FId Id from T_SAL_WAYBILL_V where FID={0}", info.PackagingId);
                        long Id = oDapper.QueryFirstOrDefault<long>(sql, null, oDbTransaction);
                        if (Id > 0)
                        {
                            // The clause texts come from CommonFunctionHelper.GetSearchFormate
                            // applied to info, and Dapper then binds info's properties as
                            // parameters, so PackagingId is cleared and Id set to the found row
                            // before the clauses are built.
                            info.PackagingId = null;
                            info.Id = Id;

                            SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(info);
                            sql = string.Format(@"Update T_SAL_WAYBILL_V set {0}
                                                                        where  {1};"
                             , searchFormateModel.UpdateField, searchFormateModel.PKField);

                            var iResult = oDapper.Execute(sql, info, oDbTransaction);
                        }
                        else
                        {
                            // No T_SAL_WAYBILL_V row carries this PackagingId, so the backup row
                            // is inserted as a new volume row with PackagingId cleared.
                            long PackagingId = Convert.ToInt64(info.PackagingId);
                            info.PackagingId = null;
                            SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(info);
                            sql = string.Format(@"insert T_SAL_WAYBILL_V {0}
                                                                        values {1};",
                     searchFormateModel.InsertField, searchFormateModel.InsertValue);
                            var iResult = oDapper.Execute(sql, info, oDbTransaction);
                        }

                    }


                    // Clears the split marker and recomputes totals from the volume rows. Example:
                    // FQTY 2 and 3 give FQTY 5, and null values count as 0. Deleting the VB rows
                    // means a second call finds nothing to restore.
                    sql = string.Format(@"update t1 set FSPLITWAYBILLID=''
                                        ,FQTY=ISNULL((select sum(isnull(FQTY,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                        ,FWEIGHT=ISNULL((select SUM(isnull(e.FWEIGHT,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                        ,FVOLUME=ISNULL((select SUM(isnull(e.FVOLUME,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                        --,FAMOUNT=ISNULL((select SUM(isnull(e.FAMOUNT,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                        from T_SAL_WAYBILL t1 where t1.FID=@SplitWaybillId;
                                        delete T_SAL_WAYBILL_VB where FWAYBILLID=@SplitWaybillId; ");
                    oDapper.Execute(sql, new { SplitWaybillId = result }, oDbTransaction);
                }

            }
            catch (System.Exception ex)
            {
                // Rethrows to the caller, whose transaction then stays uncommitted.
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 查询订单操作记录
        /// </summary>
        public static List<V_OperationLogModel> QueryOrderOperateLog(V_OperationLogModel v_OperationLogModel)
        {
            List<V_OperationLogModel> resultList = new List<V_OperationLogModel>();
            try
            {

                // An Id of 0 is refused. A null argument fails here with a NullReferenceException
                // before any query runs.
                if (v_OperationLogModel.Id == 0)
                {
                    throw new Exception("传入的参数不对，Id不需要为空！");
                }

                using (SqlConnection oConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format(@"select Id,OperaterName,OperateType,Contents,OperateDate
                                                                    from V_BD_OrderOperationLog
                                                                    where Id=@Id
                                                                    order by OperateDate desc;");
                    // The whole model is passed as the parameter object, so only its Id feeds @Id;
                    // rows come back newest first by OperateDate.
                    resultList = oConn.Query<V_OperationLogModel>(strSql, v_OperationLogModel, null, true, null, null).ToList<V_OperationLogModel>();

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return resultList;
        }

        /// <summary>
        /// 修改服务商单号
        /// </summary>
        public static bool ChangeTrackNO(UserSession userSession, WayBillModel wayBillModel)
        {

            bool bResult = false;
            IDbTransaction dbTransaction = null;
            try
            {

                // Requires both a positive waybill Id and a non-blank TrackNO before touching the
                // database.
                if (wayBillModel == null || wayBillModel?.Id == null || wayBillModel?.Id < 1)
                {
                    throw new Exception("传入的参数不对，订单Id不允许为空！");
                }
                if (string.IsNullOrWhiteSpace(wayBillModel.TrackNO))
                {
                    throw new Exception("传入的参数不对，服务商单号不可为空！");
                }
                using (SqlConnection oConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oConn.State == ConnectionState.Closed) oConn.Open();
                    dbTransaction = oConn.BeginTransaction();

                    // Counts other waybills that already hold this non-empty tracking number; the
                    // current waybill is excluded so saving its own number again is allowed.
                    var sql = "select count(1) as cnt from T_SAL_WAYBILL where isnull(FTRACKNO,'')<>'' and FTRACKNO=@TrackNO and FID<>@Id";
                    int iret= oConn.QueryFirstOrDefault<int>(sql, new { wayBillModel.TrackNO, wayBillModel.Id }, dbTransaction);
                    if (iret > 0) {
                        throw new Exception("服务商单号已经被使用，请重新录入！");
                    }
                    sql = string.Format(@"update T_SAL_WAYBILL set FTRACKNO=@TrackNO,FMODIFIERID=@UserId,FMODIFYDATE=GETDATE() where FID = @Id;");
                    // Also stamps the modifying user and the server time on the waybill.
                    int iResult = oConn.Execute(sql, new { wayBillModel.TrackNO, UserId = userSession.UserId, wayBillModel.Id }, dbTransaction);

                    bResult = iResult > 0 ? true : false;
                    // A log entry is written only when the update matched a row.
                    if (bResult)
                    {
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = wayBillModel.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "修改服务单号",
                            Contents = $"运单{wayBillModel.Id}服务单号更改",
                            JsonData = JsonConvert.SerializeObject(wayBillModel)
                        }, oConn, dbTransaction);
                    }


                    dbTransaction.Commit();
                    // Set to true after the commit whatever the update count, so a missing Id
                    // still returns true.
                    bResult = true;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        public static bool RelateQuality(UserSession userSession, WayBillModels wayBillModels)
        {

            bool bResult = false;
            IDbTransaction dbTransaction = null;
            try
            {

                // Requires a non-blank Quality and at least one waybill; a null wayBills list
                // fails with a NullReferenceException at the Count check.
                if (wayBillModels == null || string.IsNullOrWhiteSpace(wayBillModels.Quality) || wayBillModels.wayBills.Count == 0)
                {
                    throw new Exception($"传入的参数不对，运单号和提货地必填! ");
                }
                using (SqlConnection oConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oConn.State == ConnectionState.Closed) oConn.Open();
                    dbTransaction = oConn.BeginTransaction();
                    var strids = wayBillModels.wayBills.Select(i => i.Id).ToList();

                    int iResult = 0;
                    // Dapper expands @Ids from the list into one IN list, so every listed waybill
                    // is updated in a single statement.
                    var sql = string.Format(@"update T_SAL_WAYBILL set FQUALITY = @Quality where FID in @Ids;");

                    iResult = oConn.Execute(sql, new { wayBillModels.Quality, Ids = strids }, dbTransaction);
                    //记录日志
                    if (iResult > 0)
                    {
                        List<OperationLogModel> logs = new List<OperationLogModel>();
                        // When any row was updated, one log entry is built for each input item,
                        // including items whose Id matched no row.
                        foreach (var item in wayBillModels.wayBills)
                        {
                            logs.Add(new OperationLogModel
                            {
                                UserId = userSession.UserId,
                                BillId = item.Id,
                                TableName = DBTableName.WAYBILL,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = "Quality修改",
                                Contents = $"运单{item.Number}关联修改Quality是{wayBillModels.Quality}",
                                JsonData = JsonConvert.SerializeObject(item.Id),
                                Remarks = ""
                            });
                        }
                        // All entries are written in one call on the same transaction, so the
                        // quality change and its logs commit together.
                        CommonDALHelper.WriteOperateLog(logs, oConn, dbTransaction);
                    }
                    dbTransaction.Commit();
                    bResult = true;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

    }
}
