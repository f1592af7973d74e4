/*
 * Marks a shipping container as finished and carries the effects through to its waybills, track
 * history, logs, notifications and follow-up tasks. After a guard on the container id, it loads
 * the container summary; the first element of that list drives track dates, the log text and the
 * outbound push. Waybill quantities, statuses and track rows are written on one connection inside
 * a single transaction, ending with the operation log and the commit. Pushes, delivery notices,
 * applet messages and RPA tasks follow, and several steps run only for particular LoginCompany
 * values.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.DAL.ToolClass;
using Newtonsoft.Json;
using System.Data.SqlClient;
#endregion
namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        #region Define

        #region 装柜完成
        /// <summary>
        /// Returns true only once the post-commit delivery-notice step has been reached. A failing
        /// outbound push or any other exception is rethrown instead of returning false. Token is
        /// passed on to the outbound push and the applet messages.
        /// </summary>
        public static bool FinishContainer(UserSession userSession, String ContainerId, String Token)
        {
            // Stays false until the delivery-notice section has run; every failure before that
            // point throws rather than returning it.
            bool bl = false;

            // Declared outside the using block so it is in scope for the whole try; it is assigned
            // only after the connection opens.
            IDbTransaction transaction = null;
            try
            {
                // Checked before any lookup or database work, so a blank id never reaches the
                // container queries or the later Convert.ToInt64 call.
                if (String.IsNullOrWhiteSpace(ContainerId))
                    throw new Exception("Id不允许为空！");



                //验证柜子是否装完
                List<ContainerModel> clist = new List<ContainerModel>();
                // One LoginType value selects the volume-based check and every other value the
                // plain check. Either way, later code reads clist[0] for dates, InsideNO and the
                // push model.
                if (userSession.LoginType == "gzgl_v")
                {
                    clist = CheckContainerWaybillVolume(ContainerId, userSession);
                }
                else
                {
                    clist = CheckContainerWaybill(ContainerId, userSession);
                }





                // All writes up to the commit share this connection and transaction, so a failure
                // before the commit discards the status change, the waybill updates and the track
                // rows together.
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (con.State == ConnectionState.Closed)
                        con.Open();
                    // The transaction is passed to each Execute and Query call below so those
                    // statements are committed or discarded as one unit.
                    transaction = con.BeginTransaction();
                    string strSql = "";

                    //更新柜子状态
                    con.Execute(@"Update T_SAL_CONTAINER set FSTATUS=@Status, FFINISHOPERATOR=@UserID,FFINISHDATE=getdate() where FID=@Id", new { Status = ContainerStatus.Finish, Id = ContainerId, UserID = userSession.UserId }, transaction);

                    //更新柜子派件件数为0
                    if (userSession.LoginCompany == "银合" || userSession.LoginCompany == "飞鸟")
                    {
                        #region 派件


                        // Only for two specific LoginCompany values. First the weight on every
                        // waybill_v row for waybills in this container is cleared. The next
                        // statement then puts the recalculated total on one row per waybill (the
                        // lowest FId), so the sum over a waybill's rows equals its total loaded
                        // weight across all containers. The same total is written to the waybill
                        // itself.
                        con.Execute(@"update T_SAL_WAYBILL_V set FWEIGHT= 0 where FWAYBILLID in (select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId)
                                        and FWEIGHT>0 ", new { ContainerId }, transaction);

                        //更新柜子派件件数
                        con.Execute(@"update t1 set FWEIGHT= isnull((select sum(FWeight) as Weight from T_SAL_CONTAINER_W a  where a.FWAYBILLID= t1.FWAYBILLID),0) 
                                                    from T_SAL_WAYBILL_V t1 where FID in (select min(FId) from T_SAL_WAYBILL_V  where 
                                                      FWAYBILLID in (select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId) group by FWAYBILLID) ;
                                                  update  t1 set  FWEIGHT=ISNULL((select SUM(e.FWEIGHT) from T_SAL_CONTAINER_W e where e.FWAYBILLID = t1.FID),0) from T_SAL_WAYBILL t1
                                                    where  FID in (select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId); ", new { ContainerId }, transaction);
                        

                        #endregion
                    }


                    //更改运单信息
                    strSql = string.Format(@"Update t1 set  FMODIFIERID={0},FMODIFYDATE=getdate(),FDELIVERYDATE=getdate(),
                                    FSTATUS= (select case  when a.cQty>=t1.FQTY and a.cVolume>=t1.FVOLUME  then '已出货' else '部分出货' end as Status 
                                    from  (select FWAYBILLID, sum(FQTY) as cQty,Convert(decimal(23,3),sum(FWeight)) as cWeight,Convert(decimal(23,3),sum(FVOLUME)) AS cVolume
                                    from T_SAL_CONTAINER_W w inner join T_SAL_CONTAINER c on c.FID=w.FCONTAINERID where c.FStatus='已完成'  group by FWAYBILLID) as a where a.FWAYBILLID = t1.FID)

                                    from T_SAL_WAYBILL t1
                                    where  FID in (select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId);
                                    update T_SAL_WAYBILL set FDELIVERYDATE=getdate(),FStatus='{1}', FMODIFIERID={0},FMODIFYDATE=getdate() where 
                                      isnull(FCOMBINENO,'')<>'' and FCOMBINENO in (select FNUMBER FROM T_SAL_WAYBILL WHERE 
                                    FID in (select FWAYBILLID  from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId));
                                        ", userSession.UserId, WayBillStatus.Shipped);
                    // The first statement recomputes status for each waybill in this container
                    // from its lines in finished containers only. Loaded quantity and volume both
                    // at or above the waybill's values give the full-shipment status; anything
                    // less gives partial. Example: 10 of 12 pieces loaded gives partial even if
                    // the volume is covered. When ContainerStatus.Finish equals the literal in
                    // that query, this container's lines count only because its status was updated
                    // earlier in the same transaction. The second statement sets
                    // WayBillStatus.Shipped on waybills whose non-empty combine number matches a
                    // waybill number in this container.
                    con.Execute(strSql, new { ContainerId }, transaction);
                    logger.Info("更新运单成功");

                    //多个轨迹

                   SupportInfoModel supportinfo =CommonCache.GetSupportInfoBySupportInfoNumber("WCZG");
                    // These lookups feed the extra track rows added below. Each row is written
                    // only if its lookup returned a record whose Id is positive, because every use
                    // is guarded by an (Id ?? 0) > 0 check.
                    SupportInfoModel By = new SupportInfoModel();
                    SupportInfoModel YJKCSJ = new SupportInfoModel();
                    SupportInfoModel YJDGSJ = new SupportInfoModel();
                    // One LoginCompany value adds a next-day track and two estimated-date tracks,
                    // taken from the container's start and arrival dates.
                    if (userSession.LoginCompany == "蓝翼")
                    {
                        By = CommonCache.GetSupportInfoBySupportInfoNumber("BGZ");
                        YJKCSJ = CommonCache.GetSupportInfoBySupportInfoNumber("YJKCSJ");
                        YJDGSJ = CommonCache.GetSupportInfoBySupportInfoNumber("YJDGSJ");
                    }

                    SupportInfoModel YDG = new SupportInfoModel();
                    SupportInfoModel YKC = new SupportInfoModel();
                    // Another LoginCompany value adds two fixed-offset estimate tracks, seven and
                    // forty-five days after the loading time.
                    if (userSession.LoginCompany == "陆特")
                    {
                        YDG = CommonCache.GetSupportInfoBySupportInfoNumber("YDG");
                        YKC = CommonCache.GetSupportInfoBySupportInfoNumber("YKC");
                    }



                    //更改状态为已完成,加入最新轨迹
                    long id = 0;
                    // The main completion track id comes from the support-info record looked up
                    // above. If that record is missing or its Id is not positive, the whole track
                    // section is skipped, including the latest-track update and the per-waybill
                    // push queue.
                    if (supportinfo != null)
                    {
                        id = Convert.ToInt64(supportinfo.Id);
                    }
                    if (id > 0)
                    {
                        #region 轨迹
                        // The default track row is stamped with the server's current time.
                        // @TrackId, @ContainerId and @UserID are bound in the single query issued
                        // after all inserts are appended.
                        string insert = @"insert T_SAL_CONTAINER_T(FCONTAINERID,FTRACKID,FCREATERID,FCREATEDATE)
                                    values(@ContainerId,@TrackId,@UserID,getdate());";

                        string strExSql = "";

                        // The extra track is stamped one day after the server time, so it sorts
                        // after the completion track.
                        if (By != null && (By.Id ?? 0) > 0)
                        {
                            insert += string.Format(@"insert T_SAL_CONTAINER_T(FCONTAINERID,FTRACKID,FCREATERID,FCREATEDATE)
                                values(@ContainerId,{0},@UserID,DATEADD(day, 1, GETDATE())); ", By.Id);
                        }

                        #region 装柜轨迹

                        //转时间格式
                        DateTime time = DateTime.Now;
                        // This first value is never read: loadingTime is always reassigned below,
                        // before any insert uses it.
                        string loadingTime = time.ToString("yyyy-MM-dd") + " 18:00:01";
                        string custime = DateTime.Now.ToString("HH:mm:ss");
                        // With a loading date, the statement built so far is replaced, not
                        // extended. The completion track moves to the loading date, and the extra
                        // track moves to midnight of the next day. Example: loading date on day D
                        // with clock time 14:32:10 gives D 14:32:10 for most companies, D 18:00:00
                        // for one company, and D+1 00:00:00 for the extra track.
                        if (!string.IsNullOrWhiteSpace(clist[0].LoadingDate))
                        {
                            time = Convert.ToDateTime(clist[0].LoadingDate);
                            time = time.AddDays(1);
                            // Taken from the loading date plus one day, before LoadingDate is
                            // rewritten with a time of day.
                            string By_loadingTime = time.ToString("yyyy-MM-dd") + " 00:00:00";
                            if (userSession.LoginCompany == "蓝翼")
                            {
                                time = Convert.ToDateTime(clist[0].LoadingDate);
                                // LoadingDate on the shared clist[0] object is overwritten here.
                                // The later time calculation, the operation log's JsonData and the
                                // outbound push all see this rewritten value.
                                clist[0].LoadingDate = time.ToString("yyyy-MM-dd") + " 18:00:00";
                            }
                            else
                            {
                                time = Convert.ToDateTime(clist[0].LoadingDate);
                                // The format string ends with a space, so the date and the current
                                // clock time captured in custime join into a single timestamp.
                                clist[0].LoadingDate = time.ToString("yyyy-MM-dd ") + custime;
                            }
                            // The rewritten LoadingDate is inlined as a quoted literal rather than
                            // bound as a parameter.
                            insert = string.Format(@"insert T_SAL_CONTAINER_T(FCONTAINERID,FTRACKID,FCREATERID,FCREATEDATE)
                                    values(@ContainerId,@TrackId,@UserID,'{0}'); ", clist[0].LoadingDate);
                            if (By != null && (By.Id ?? 0) > 0)
                            {
                                insert += string.Format(@"insert T_SAL_CONTAINER_T(FCONTAINERID,FTRACKID,FCREATERID,FCREATEDATE)
                                values(@ContainerId,{0},@UserID,'{1}'); ", By.Id, By_loadingTime);
                            }
                            ////修改数据库新标踪
                            strExSql = @"update t1 set t1.FNEWTRACK = t2.track from T_SAL_CONTAINER t1
                                    inner join (
                                    select a.FCONTAINERID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 120) as track from T_SAL_CONTAINER_T a inner join
                                    (
                                    select FCONTAINERID,max(FCREATEDATE) as FCREATEDATE from T_SAL_CONTAINER_T group by FCONTAINERID
                                    )  as b on a.FCONTAINERID = b.FCONTAINERID and a.FCREATEDATE = b.FCREATEDATE
                                    inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                    where a.FCREATEDATE is not null and a.FCONTAINERID=@ContainerId
                                    ) as t2 on t1.FID = t2.FCONTAINERID where t1.FID =@ContainerId;";


                        }

                        // A blank loading date keeps the current time here.
                        time = string.IsNullOrWhiteSpace(clist[0].LoadingDate) ? time : Convert.ToDateTime(clist[0].LoadingDate);
                        // The estimated-date tracks are stamped a second after midnight of the
                        // loading day, or 18:00:01 for one company. Without a loading date, time
                        // is still the current moment, so today's date is used.
                        loadingTime = time.ToString("yyyy-MM-dd") + " 00:00:01";
                        if (userSession.LoginCompany == "蓝翼")
                        {
                            time = string.IsNullOrWhiteSpace(clist[0].LoadingDate) ? time : Convert.ToDateTime(clist[0].LoadingDate);
                            loadingTime = time.ToString("yyyy-MM-dd") + " 18:00:01";
                        }


                        //出港时间
                        if (!string.IsNullOrWhiteSpace(clist[0].StartDate) && YJKCSJ != null && (YJKCSJ.Id ?? 0) > 0)
                        {
                            // The track's create time is the loading-day stamp. FREMARKS holds the
                            // container's start date as yyyy-MM-dd, so the estimate itself is kept
                            // in the remarks column.
                            insert += string.Format(@"insert T_SAL_CONTAINER_T(FCONTAINERID,FTRACKID,FCREATERID,FCREATEDATE,FREMARKS)
                            values(@ContainerId,{0},@UserID, '{1}','{2}'); ", YJKCSJ.Id, loadingTime, Convert.ToDateTime(clist[0].StartDate).ToString("yyyy-MM-dd"));
                        }
                        //到港时间
                        if (!string.IsNullOrWhiteSpace(clist[0].EstimatedArrivalDate) && YJDGSJ != null && (YJDGSJ.Id ?? 0) > 0)
                        {
                            // Same pattern as the departure row, with the estimated arrival date
                            // in FREMARKS.
                            insert += string.Format(@"insert T_SAL_CONTAINER_T(FCONTAINERID,FTRACKID,FCREATERID,FCREATEDATE,FREMARKS)
                            values(@ContainerId,{0},@UserID,'{1}','{2}'); ", YJDGSJ.Id, loadingTime, Convert.ToDateTime(clist[0].EstimatedArrivalDate).ToString("yyyy-MM-dd"));
                        }
                        //加入 预计到港
                        if (YKC != null && (YKC.Id ?? 0) > 0)
                        {
                            // Stamped seven days after the loading time. string.Format renders the
                            // null remark as an empty string, so FREMARKS receives ''.
                            insert += string.Format(@"insert T_SAL_CONTAINER_T(FCONTAINERID,FTRACKID,FCREATERID,FCREATEDATE,FREMARKS)
                            values(@ContainerId,{0},@UserID, '{1}','{2}'); ", YKC.Id, time.AddDays(7).ToString("yyyy-MM-dd"), null);
                        }
                        //加入 预计到港
                        if (YDG != null && (YDG.Id ?? 0) > 0)
                        {
                            // Stamped forty-five days after the loading time, with an empty remark
                            // as above.
                            insert += string.Format(@"insert T_SAL_CONTAINER_T(FCONTAINERID,FTRACKID,FCREATERID,FCREATEDATE,FREMARKS)
                            values(@ContainerId,{0},@UserID,'{1}','{2}'); ", YDG.Id, time.AddDays(45).ToString("yyyy-MM-dd"), null);
                        }





                        // Appended so that the batched inserts run as one round trip, and the
                        // identity of the last inserted row comes back as the query's first
                        // column.
                        insert += "SELECT SCOPE_IDENTITY();";

                        // The query runs inside the transaction, so all the track rows are
                        // discarded if a later step before the commit throws.
                        int iResult = con.QueryFirstOrDefault<int>(insert,
                             new
                             {
                                 ContainerId = ContainerId,
                                 TrackId = id,
                                 UserID = userSession.UserId
                             }, transaction);

                        #endregion
                        // strExSql is empty when no loading date was given; in that case FNEWTRACK
                        // is left untouched.
                        if (!string.IsNullOrEmpty(strExSql))
                            con.Execute(strExSql, new { ContainerId }, transaction);

                        // Only for one LoginCompany. A row is queued in the waybill-push table for
                        // each waybill in this container whose customer belongs to the company
                        // with the short name in the query.
                        if (userSession.LoginCompany == "扬城")
                        {
                            string bhfl = $@"
                                                        SELECT a.FID as WaybillId , c.FShortName as CompanyShortName,
                                                             a.FNumber as WaybillNumber
                                                        FROM T_SAL_WAYBILL a
                                                        LEFT JOIN T_BD_CUSTOMER b ON a.FCUSTOMERID = b.FID
                                                        left JOIN T_BD_COMPANY c ON b.FCompany = c.FID 
                                                        left JOIN T_SAL_CONTAINER_W d ON a.FID = d.FWAYBILLID
                                                        LEFT JOIN T_SAL_CONTAINER e ON d.FCONTAINERID = e.FID
                                                        where e.FID = @Id AND c.FShortName = 'HFL'
                                                  ";
                            // Read through the open transaction, so the rows reflect the status
                            // and weight changes made above.
                            var hfllist = con.Query<SyviZoPushStatusModel>(bhfl, new { Id = ContainerId }, transaction).ToList();
                            foreach (var hfl in hfllist)
                            {
                                // Single quotes in the waybill number are doubled before it is
                                // inlined. Each row starts as not pushed, with a push count of 0.
                                string sql = string.Format(@"insert into T_BD_WAYBILLPUSH (FWaybillNumber,FPUSHTYPE,ISPUSH,FFORMNO,FPUSHCOUNT) values('{0}','推送轨迹','未推送','{1}',0)  "
                                    , hfl.WaybillNumber?.Replace("'", "''"), "The container finish");
                                // Issued through SqlHelper rather than through con and
                                // transaction.
                                SqlHelper.ExecuteSQL(sql);
                                logger.Info("HFL装柜完成后推送轨迹，SQL语句：" + sql);
                            }
                        }
                        #endregion
                    }


                    logger.Info("更新柜子轨迹成功");
                    //添加日志
                    long? BillId = Convert.ToInt64(ContainerId);
                    // BillId comes from Convert.ToInt64, so a non-numeric ContainerId throws a
                    // FormatException here, before the commit, and rolls the work back.
                    OperationLogModel operationLogModel = new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = BillId,
                        TableName = DBTableName.Container,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "完成装柜",
                        Contents = string.Format("柜子{0}完成装柜", clist[0].InsideNO),
                        JsonData = JsonConvert.SerializeObject(clist)
                    };
                    // Written with the same connection and transaction, so the log entry is
                    // committed only together with the container changes.
                    CommonDALHelper.WriteOperateLog(operationLogModel, con, transaction);

                    logger.Info("添加日志完成");
                    //提交事务
                    transaction.Commit();
                    #region 推送
                    // Only for one LoginCompany, and only when a Token was supplied. The container
                    // and its lines are pushed out after the commit.
                    if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "ENT")
                    {
                        if (!string.IsNullOrWhiteSpace(Token))
                        {

                            string sql = @" select a.FId as WaybillId,b.FVOLUME as Volume,b.FQTY QTY,b.FWEIGHT Weight,b.FSERIALNUMBER SerialNumber
                                               from T_SAL_CONTAINER c  
							                                              inner join T_SAL_CONTAINER_W b on c.FID=b.FCONTAINERID
                                            inner join T_SAL_WAYBILL a  on b.FWaybillId=a.FId where FSALERId = (select FId from T_BD_STAFF where FCODE='YH') and c.FId=@ContainerId";
                            // Passes null for the transaction and buffered = true. Only lines
                            // whose waybill salesperson has the staff code in the query are
                            // selected.
                            List<ContainerWaybillModel> wbs = con.Query<ContainerWaybillModel>(sql, new { ContainerId }, null, true).ToList();
                            logger.Info(sql);
                            // An empty result skips the push entirely, so a container with no
                            // matching waybills finishes without any outbound call.
                            if (wbs != null && wbs.Count > 0)
                            {
                                ContainerModel wb = clist[0];
                                wb.Status = ContainerStatus.Finish;
                                wb.Token = Token;
                                wb.WayBillCollection = wbs;

                                // The first container record is sent with the Finish status, the
                                // caller's token and the matching lines.
                                HttpResponseModel result = PushContainerToYH(wb);
                                // The container is already committed as finished at this point. On
                                // a failed response, CancelLoading is called for it and the
                                // response message is thrown to the caller.
                                if (result.code == HttpResponseCode.Fail)
                                {
                                    CancelLoading(userSession, ContainerId, null);
                                    bl = false;
                                    throw new Exception(result.msg);
                                }
                            }
                        }
                    }
                    #endregion

                    #region 发货通知
                    strSql = "";
                    // For the same LoginCompany, delivery-notice rows are inserted with
                    // DeliveryNoticeStatus.Incoming. There is one row per mark: the waybill with
                    // the highest Id under each mark supplies the header fields, and quantity,
                    // weight and volume are summed over this container's lines for that mark.
                    if (userSession.LoginCompany == "ENT")
                    {
                        strSql = string.Format(@"insert T_SAL_DELIVERYNOTICE(FDATE,FCUSTOMER,FCONTAINERNO,FMARKNO,FDONO,FJOBNO, FSTATE,FCITY,FADDRESS,FPOSTCODE,FCONSIGNEE,
                                                FPHONE,FWEIGHTA,FCTN,FSTATUS,FCBM,FREMARKS,FCREATERID,FCREATEDATE,FCOMPANY)
                                                select  CreateDate,  CustomerName,c.FINSIDENO,d.Marks,Number,c.FJOBNO,State,City,Address,Postcode,Consignees,Tel,d.Weight,d.QTY,'{0}',
                                                d.Volume,Remarks,{1},Getdate(),@Company
                                               from T_SAL_CONTAINER c  
							                                                inner join T_SAL_CONTAINER_W b on c.FID=b.FCONTAINERID
                                                inner join V_SAL_WAYBILL a  on b.FWaybillId=a.Id
                                                left join (select sum(t2.FQTY) QTY,sum(t2.FWeight) Weight,sum(t2.FVolume) Volume,Marks
                                                from V_SAL_WAYBILL t1 left join T_SAL_CONTAINER_W t2 on t1.ID=t2.FWAYBILLID  where t2.FCONTAINERID=@ContainerId  group by Marks)d on  d.Marks=a.Marks
                                                where  c.FID=@ContainerId 
                                        and a.Id in (select Max(Id) from V_SAL_WAYBILL t1 left join T_SAL_CONTAINER_W t2 on t1.ID=t2.FWAYBILLID where t2.FCONTAINERID=@ContainerId  group by Marks) "
                            , DeliveryNoticeStatus.Incoming
                            , userSession.UserId);

                        // Logs the SQL together with an anonymous object's ToString output, which
                        // lists each property name and value.
                        logger.Info("Ent,插入库存表Sql:" + strSql + "参数：" + new
                        {
                            containderId = ContainerId
                            ,
                            UserId = userSession.UserId
                            ,
                            status = DeliveryNoticeStatus.Incoming,
                            companyName = userSession.LoginCompany
                        }.ToString());

                        con.Execute(strSql, new { ContainerId, Company = userSession.LoginCompany }, transaction);
                    }
                    #endregion

                    // Success is recorded before the notification and RPA steps. Exceptions in the
                    // applet section still propagate, while exceptions in the RPA section are
                    // logged and swallowed.
                    bl = true;
                   

                    //小程序模板
                    strSql = string.Format(@";  
                    select distinct FOPENID as OpenId, FCLIENTID as ClientId, FCOMPANY as CompanyName, OrderId, a.FId as CustomerId, Marks,a.FWXGROUPID as WxGroupId,wxgroup.FNAME as WxGroupName
                    from T_BD_CUSTOMER a
                             left join T_BD_SUPPORTINFO wxgroup on wxgroup.FID = a.FWXGROUPID
                             left join (select t3.FID,
                                               STUFF((select ',' + t1.FNUMBER
                                                      from T_SAL_WAYBILL t1
                                                      where t1.FCUstomerId = t3.FID
                                                        and FId in (select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID =@ContainerId)
                                                        and t1.FSTATUS = '{0}'
                                                      for xml path('')), 1, 1, '') as OrderId,
                                               STUFF((select ',' + t1.FMARKS
                                                      from T_SAL_WAYBILL t1
                                                      where t1.FCUstomerId = t3.FID
                                                        and FId in (select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID =@ContainerId)
                                                        and t1.FSTATUS = '{0}'
                                                      group by FMARKS
                                                      for xml path('')), 1, 1, '') as Marks
                                        from T_BD_CUSTOMER t3
                                        group by t3.FID) t9 on a.FID = t9.FID
                    where a.FId in (select FCUstomerId from T_SAL_WAYBILL where FId in (select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID =@ContainerId));",
                        WayBillStatus.Shipped);

                    // Buffered query, so the results are fully materialized before the loop makes
                    // further calls.
                    List<AppletMessageModel> receiveinfo = con.Query<AppletMessageModel>(strSql, new { ContainerId }, transaction, true).ToList();

                    logger.Info("完成装柜成功" + DateTime.Now);


                    List<AppletMessageModel> FinishInfo = new List<AppletMessageModel>();

                    if (receiveinfo != null && receiveinfo.Count > 0)
                    {
                        foreach (var item in receiveinfo)
                        {
                            // Lists over 200 characters are cut back to the last whole entry.
                            // Example: a 230-character list is cut to 200 characters, and if the
                            // last comma in that prefix is at index 187, the result is the first
                            // 187 characters. This drops the partial number after the comma.
                            if (!string.IsNullOrWhiteSpace(item.OrderId) && item.OrderId.Length > 200)
                            {
                                item.OrderId = item.OrderId.Substring(0, 200);

                                item.OrderId = item.OrderId.Substring(0, item.OrderId.LastIndexOf(','));
                            }

                            if (!string.IsNullOrWhiteSpace(item.Marks) && item.Marks.Length > 200)
                            {
                                item.Marks = item.Marks.Substring(0, 200);

                                item.Marks = item.Marks.Substring(0, item.Marks.LastIndexOf(','));
                            }

                            if (!string.IsNullOrWhiteSpace(item.Remarks) && item.Remarks.Length > 200)
                            {
                                item.Remarks = item.Remarks.Substring(0, 200);

                                item.Remarks = item.Remarks.Substring(0, item.Remarks.LastIndexOf(','));
                            }

                            // A finish message is collected for each customer with a ClientId.
                            if (!string.IsNullOrWhiteSpace(item.ClientId))
                            {
                                AppletMessageModel finishMessage = new AppletMessageModel();
                                finishMessage.Title = "订单出货通知";
                                finishMessage.Boby = string.Format("您的订单{0}出货成功。", item.OrderId);
                                finishMessage.ClientId = item.ClientId;
                                FinishInfo.Add(finishMessage);
                            }

                            // Only for one LoginCompany. The "0," prefix becomes element 0 after
                            // the split, and the loop starts at 1, so exactly the order ids are
                            // pushed, each as a separate outbound record.
                            if (userSession.LoginCompany == "集豹")
                            {
                                item.OrderId = "0," + item.OrderId;
                                string[] orderIds = item.OrderId.Split(',');
                                for (int index = 1; index < orderIds.Length; index++)
                                {
                                    Outbound outbound = new Outbound();
                                    outbound.orderid = orderIds[index];
                                    outbound.status = "已出货";
                                    string pushData = JsonConvert.SerializeObject(outbound);
                                    WuKongDALHelper.InsertPushData(pushData, "出库", item.ExpressNO, item.CompanyName);
                                }
                            }

                            // Applet pushes require an openid and are not sent for one
                            // LoginCompany.
                            if (!string.IsNullOrWhiteSpace(item.openid) && userSession.LoginCompany != "蓝翼")
                            {
                                item.Token = Token;
                                item.OperationDate = DateTime.Now.ToString();
                                // The message carries the completion track name in Chinese and
                                // English when that track exists and the company is not the
                                // excluded one. One other company always takes this branch. Every
                                // remaining case sends the shipped status instead.
                                if ((supportinfo != null && userSession.LoginCompany != "WQ") || userSession.LoginCompany == "泛亚")
                                {
                                    item.Status = "轨迹";
                                    item.Remarks = supportinfo.Name + "  " + supportinfo.EName;
                                }
                                else
                                {
                                    item.Status = WayBillStatus.Shipped;
                                }
                                V_CompanyInfoModel companyModel = CommonCache.GetCompanyInfo(item.CompanyName);
                                // CompanyName is replaced with the company's short name before the
                                // push. One short name suppresses the push after that.
                                item.CompanyName = companyModel.ShortName;
                                if (companyModel.ShortName != "ST")
                                {
                                    AppletMessageDALHelper.AddPushMessage(item, userSession);
                                }
                            }
                            logger.Info("轨迹成功" + DateTime.Now);
                        }
                    }

                    //RPA推送的任务
                    try
                    {
                        //完成装柜 
                        string sumsql = "";
                        string sumgroup = "";

                        // Only for one LoginCompany, the query gains two columns. A grouped
                        // subquery turns the container's track rows for two support-info numbers
                        // into formatted dates, using the MAX of each.
                        if (userSession.LoginCompany == "骐盛")
                        {
                            sumsql +=
                                @",
                                                    t.YJKCRQ as TrackStartDate,
                                                    t.YJDGRQ as TrackEstimatedArrivalDate";
                            sumgroup +=
                                @"
                                        left join(SELECT ct.FCONTAINERID,
                                               MAX(CASE WHEN track.FNUMBER = 'YJKCRQ' THEN FORMAT(ct.FCREATEDATE, 'yyyy/M/d') END) AS YJKCRQ,
                                               MAX(CASE WHEN track.FNUMBER = 'YJDGRQ' THEN FORMAT(ct.FCREATEDATE, 'yyyy/M/d') END) AS YJDGRQ
                                        FROM T_SAL_CONTAINER_T ct
                                                 INNER JOIN T_BD_SUPPORTINFO track
                                                            ON track.FID = ct.FTRACKID
                                        GROUP BY ct.FCONTAINERID) t ON t.FCONTAINERID = c.FID ";
                        }
                        // One row per container line, with the waybill, customer and group details
                        // that the RPA template needs. This query is issued without the
                        // transaction.
                        string wxContainerInfo = $@"select wb.FID AS Id,
                                                   wb.FMARKS AS Marks,
                                                   wb.FNUMBER AS Number,
                                                   wb.FQTY AS QTY,
                                                   c.FINSIDENO AS InsideNO,
                                                   FORMAT(c.FSTARTDATE, 'yyyy/M/d') AS StartDate,
                                                   FORMAT(c.FESTIMATEDARRIVALDATE, 'yyyy/M/d') AS EstimatedArrivalDate,
                                                   c.FCMHC AS CMHC,
                                                   wb.FCUSTOMERID AS CustomerId,
                                                   cus.FWXGROUPID as WxGroupId,
                                                   wxgroup.FNAME as WxGroupName {sumsql}
                                            from T_SAL_CONTAINER c 
                                            left join T_SAL_CONTAINER_W cw on c.FID = cw.FCONTAINERID 
                                            left join T_SAL_WAYBILL wb on cw.FWAYBILLID = wb.FID 
                                            left join T_BD_CUSTOMER cus on cus.FID = wb.FCUSTOMERID 
                                            left join T_BD_SUPPORTINFO wxgroup on wxgroup.FID = cus.FWXGROUPID {sumgroup}
                                            where c.FID = @ContainerId ";

                        //当前集合.此集合与RPA推送集合并不是同一个
                        var wxContainerInfoList =
                            con.Query<V_WayBillModel>(wxContainerInfo, new { ContainerId }).ToList();

                        //发送RPA任务集合
                        var rpaList = wxContainerInfoList.Where(item => !String.IsNullOrWhiteSpace(item.WxGroupName) && !String.IsNullOrWhiteSpace(item.CustomerId)).ToList();
                            // Only rows with both a group name and a customer id qualify. They are
                            // grouped by customer, so each customer gets one task that lists all
                            // of its waybill numbers, comma-joined.
                            if (rpaList != null&&rpaList.Count()>0)
                            {
                                //按客户分组
                                var rpaCustomerIdGroups = rpaList.GroupBy(e => e.CustomerId).ToList();
                                foreach (var rpaGroup in rpaCustomerIdGroups)
                                {
                                    // ToLong converts the grouped CustomerId string for the
                                    // template and task calls.
                                    long customerId = rpaGroup.Key.ToLong();
                                    //整理RPA模板
                                    var rpaString = WxPushRpaTemplate.FinishContainerTemplatePush(rpaGroup.ToList(),customerId);
                                    WxPushRpaHelper.CreateTask(
                                        rpaString,
                                        String.Join(",", rpaGroup.Select(e => e.Number)), "FinishContainer", customerId, "WX_SEND", true, null);
                                }
                            }

                    }
                    catch (Exception e)
                    {
                        // RPA failures are logged with the exception and not rethrown, so they
                        // never change the method's result.
                        logger.Error("RPA创建任务异常,mes:[" + e.Message + "]", e);
                    }
                }
                logger.Info("更新装柜包裹状态成功" + DateTime.Now);


            }
            catch (Exception ex)
            {
                // Any failure is rethrown to the caller; the method does not convert exceptions
                // into a false result.
                throw ex;
            }
            // Reached only when nothing was thrown, in which case bl has already been set to true.
            return bl;
        }

        #endregion
        #endregion


    }
}
