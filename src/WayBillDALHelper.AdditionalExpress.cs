/*
 * Appends parcels to an existing waybill and looks up the address a waybill ships to.
 * AdditionalExpress checks the waybill and the parcel numbers, creates any unknown parcels, and
 * links them to the waybill. It then moves the waybill status, copies parcel volume rows, and
 * recomputes totals, all inside one SQL transaction. After the commit it runs follow-up work that
 * does not share that transaction: sub-order binding, statistics, and tracking entries.
 * GetSendToAddress finds the waybill's customer and reads peers info, falling back to the customer
 * numbered DEFAULT.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 运单业务类
    /// </summary>
    public partial class WayBillDALHelper
    {

        /// <summary>
        /// 追加快递
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="additionalPackageModel"></param>
        /// <returns></returns>
        public static bool AdditionalExpress(UserSession userSession, Model.AdditionalPackageModel additionalPackageModel)
        {
            // The method either returns true or throws. Every failed check and every database
            // error leaves through the catch, so false is never returned.
            var result = false;
            try
            {
                // A missing id or any value below 1 is rejected before any connection is opened.
                if (!additionalPackageModel.WayBillId.HasValue || additionalPackageModel.WayBillId < 1)
                {
                    throw new Exception("Id 不允许为空！");
                }

                if (string.IsNullOrWhiteSpace(additionalPackageModel.BatchExpressNO))
                {
                    throw new Exception("快递包裹单号不允许为空！");
                }

                // Parcel numbers arrive as one text block with one number per line. For "ab1\n
                // \nCd2\r\n", splitting on '\n' gives "ab1", " ", "Cd2\r" and "". Dropping blank
                // entries, then trimming and upper-casing, leaves ["AB1","CD2"]. Duplicates are
                // not removed, and the later IN clauses compare against these normalized values.
                List<string> packageExpressNoList = //包裹列表
                    additionalPackageModel.BatchExpressNO.Split('\n').ToList()
                    .Where(i => !string.IsNullOrWhiteSpace(i))
                    .Select(i => i.Trim().ToUpper()).ToList();

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    // Every query below passes tran, so all changes up to the Commit are saved
                    // together. If an exception escapes before the Commit, none of them are
                    // committed.
                    var tran = conn.BeginTransaction();
                    ///验证运单
                    string strSql = string.Format($@"select a.FStatus as Status,a.FCUSTOMerID as CUstomerId,a.FISCOMPLETE IsComplete,b.FPAYMENTSTATUS PaymentStatus
                                        from T_SAL_WAYBILL a left join T_SAL_WAYBILL_FEE b on a.FId= b.FWaybillId where a.FID=@Id ");
                    // The left join keeps the waybill row even when it has no fee row. In that
                    // case PaymentStatus comes back null.
                    var waybillModel = conn.QueryFirstOrDefault<WayBillModel>(strSql, new { Id = additionalPackageModel.WayBillId }, tran);

                    if (waybillModel != null && (waybillModel.Status == WayBillStatus.Shipped || waybillModel.IsComplete == "1"))
                    {
                        throw new Exception($"运单{additionalPackageModel.WayBillId}不可追加快递，已截单和已出货运单不可追加");
                    }
                    // Unless the fee row's payment status equals PaymentStatus.updatedFreight, the
                    // waybill is rejected. This includes a null status from a missing fee row.
                    if (waybillModel != null && waybillModel.PaymentStatus != PaymentStatus.updatedFreight)
                    {
                        throw new Exception($"运单{additionalPackageModel.WayBillId}已设置运费不可追加快递！");
                    }

                    // The earlier checks guard against null themselves, so an unknown id only
                    // fails here. A row with a blank status is treated the same as a missing one.
                    if (waybillModel == null || string.IsNullOrWhiteSpace(waybillModel.Status))
                    {
                        throw new Exception($"运单{additionalPackageModel.WayBillId}未找到！");
                    }

                    // This extra restriction applies only when the logged-in user is the waybill's
                    // own customer. Such a user may append only while the waybill is Arrived or
                    // NotArrived.
                    if (waybillModel.CustomerId == userSession.UserId)
                    {
                        if (waybillModel.Status != WayBillStatus.Arrived && waybillModel.Status != WayBillStatus.NotArrived)
                        {
                            //如果已经是理货完成，或者是出货 则不允许再追加
                            throw new Exception($"运单{additionalPackageModel.WayBillId}已在处理中，不可再追加快递！");
                        }
                    }


                    strSql = $@"select t3.FEXPRESSNO as ExpressNO
                                        from T_SAL_WAYBILL t1 
                                        inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                                        inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                                        where t1.FID=@Id AND t3.FEXPRESSNO = @ExpressNO ";
                    ///验证在同个运单有
                    var existsNowWaybillExpress = conn.Query<string>(strSql, new { Id = additionalPackageModel.WayBillId, ExpressNO = additionalPackageModel.BatchExpressNO }, tran).ToList();

                    if (existsNowWaybillExpress.Count > 0)
                    {
                        throw new Exception($"快递单号{additionalPackageModel.BatchExpressNO}已经存在在当前运单里面了，不可再追加快递！");
                    }

                    //验证运单是否已装柜
                    strSql = $@"select count(1) from T_sal_container c
                                            left join T_sal_container_w b on c.fID =b.fcontainerid
                                            left join T_SAL_WAYBILL a on a.fid=b.FWAYBILLID
                                            where a.fid=@Id ";
                    // The where clause on a.fid keeps only container link rows for this waybill.
                    // The count is therefore the number of containers this waybill is loaded into.
                    var isExistsSalContainer = conn.QueryFirstOrDefault<int>(string.Format(strSql), new { Id = additionalPackageModel.WayBillId }, tran);
                    var UpdateContainerWSql = "";
                    if (isExistsSalContainer > 0)
                    {
                        // For these two LoginCompany values, a waybill in exactly one container
                        // may still take parcels. The SQL that later copies the new totals onto
                        // its container row is prepared here. Two or more containers, or any other
                        // company, ends the call.
                        if (userSession.LoginCompany == "鑫宏" || userSession.LoginCompany == "鑫成")
                        {
                            if (isExistsSalContainer == 1)
                            {
                                UpdateContainerWSql = $@"Update scw set scw.FQTY=sw.FQTY,scw.FVOLUME=sw.FVOLUME,scw.FWEIGHT=sw.FWeight 
                                from  T_sal_container_w scw left join T_SAL_WAYBILL sw on sw.FID=scw.FWAYBILLID where scw.FWAYBILLID=@Id";
                            }
                            else
                            {
                                throw new Exception($"运单{additionalPackageModel.WayBillId}已装柜，不可再追加快递！");
                            }
                        }
                        else
                            throw new Exception($"运单{additionalPackageModel.WayBillId}已装柜，不可再追加快递！");
                    }

                    // The status is captured before any update, so the status transition below is
                    // decided from the waybill's state on entry.
                    string SrcWayBillStatus = waybillModel.Status;

                    //查询快递明细
                    strSql = $@"select FEXPRESSNO as ExpressNo,FID as Id from T_SAL_DELIVERYEXPRESS where FEXPRESSNO in @ExpressNo 
                                            and  FId not in (select FExpressId from  T_SAL_WAYBILL_E where FWAYBILLID=@WaybillId) and FISORDER=@Status ";
                    // These are parcels already marked ApplyforShipment but not linked to this
                    // waybill, which means they belong to another waybill. Any match aborts the
                    // whole append.
                    List<WayBillExpressModel> exists_WayBillExpressList = //已经存在于运单中的快递
                       conn.Query<WayBillExpressModel>(strSql,
                          new { ExpressNo = packageExpressNoList, WaybillId = additionalPackageModel.WayBillId, Status = ExpressStatus.ApplyforShipment },
                          tran).ToList();
                    if (exists_WayBillExpressList != null && exists_WayBillExpressList.Count > 0)
                    {
                        string existsExpressNO = "";
                        // The loop builds a comma-separated list of the conflicting numbers. For
                        // "A" and "B" it yields "A,B".
                        for (int i = 0; i < exists_WayBillExpressList.Count; i++)
                        {
                            if (i == 0)
                            {
                                existsExpressNO += exists_WayBillExpressList[i].ExpressNO;
                            }
                            else if (i > 0)
                            {
                                existsExpressNO = existsExpressNO + "," + exists_WayBillExpressList[i].ExpressNO;
                            }
                        }
                        throw new Exception($"快递单{existsExpressNO}已关联其他订单，不可重复关联运单！");
                    }
                    //查询已存在的快递
                    List<string> NotExists_WayBillExpressNOList = new List<string>();
                    strSql = $@"select FEXPRESSNO as ExpressNo from T_SAL_DELIVERYEXPRESS where FEXPRESSNO in @ExpressNo ";
                    // Despite its name, this list holds the numbers that already have a row in
                    // T_SAL_DELIVERYEXPRESS.
                    NotExists_WayBillExpressNOList = conn.Query<string>(strSql, new { ExpressNo = packageExpressNoList }, tran).ToList();

                    ///快递不存在的 先增加
                    var Express_Not_Exists_List = packageExpressNoList.Except(NotExists_WayBillExpressNOList).ToList();
                    foreach (var ItemCode in Express_Not_Exists_List)
                    {
                        // Each unknown parcel is created with status Waitstock under the request's
                        // CustomerID. This is why the status step below can find waiting parcels.
                        var ExpressId = conn.QueryFirstOrDefault<int>(@"insert T_SAL_DELIVERYEXPRESS
                        (FEXPRESSNO,FSTATUS,FCREATERID,FSHELFNO,FCUSTOMERID,FEXPRESSCOMPANY,FISOPEN,FREMARKS)
                         values(@ExpressNO,@Status,@CreaterId,@ShelfNo,@CustomerId,@ExpressCompany,@IsOpen,@Remarks);SELECT SCOPE_IDENTITY();",
                            new
                            {
                                ExpressNO = ItemCode.Trim().ToUpper(),
                                Status = ExpressStatus.Waitstock,
                                CreaterId = userSession.UserId,
                                ShelfNo = "",
                                CustomerId = additionalPackageModel.CustomerID,
                                ExpressCompany = "",
                                IsOpen = 0,
                                Remarks = ""
                            }, tran);
                        // For these three LoginCompany values, each newly created parcel is also
                        // synced through ExpressDALHelper, using the same connection and
                        // transaction.
                        if (userSession.LoginCompany == "志通" || userSession.LoginCompany == "中运" || userSession.LoginCompany == "六象")
                        {
                            ExpressDALHelper.SyncExpressToWayvillVolume(ItemCode.Trim().ToUpper(), conn, tran, userSession);
                        }
                    }

                    //查询快递明细
                    strSql = $@"select a.FID as Id,FStatus as Status,FEXPRESSTYPE ExpressType from T_SAL_DELIVERYEXPRESS a left join T_SAL_WAYBILL_E b on a.FID=b.FEXPRESSID
                                                where FEXPRESSNO in @ExpressNo  and isnull(b.FEXPRESSID,'')='' ; ";
                    // This picks the requested parcels not yet linked to any waybill. That covers
                    // the newly inserted ones and existing unlinked ones. Parcels already on this
                    // waybill are excluded, so they are not linked twice.
                    var exists_ExpressList = conn.Query<ExpressModel>(strSql, new { ExpressNo = packageExpressNoList }, tran).ToList();
                    //保存包裹关系
                    List<WayBillExpressModel> wayBillExpressList = exists_ExpressList.Select(item => new WayBillExpressModel
                    {
                        WayBillId = Convert.ToInt32(additionalPackageModel.WayBillId),
                        ExpressId = item.Id
                    }).ToList();

                    // Dapper runs the insert once per list element, creating one link row per
                    // parcel. An empty list executes nothing.
                    conn.Execute(@"insert T_SAL_WAYBILL_E(FWAYBILLID,FEXPRESSID)
                                                            values(@WayBillId,@ExpressId)", wayBillExpressList, tran);

                    ///修改包裹状态
                    conn.Execute(@"update T_SAL_DELIVERYEXPRESS set FISORDER=@Status
                                                , FMODIFIERID =@UserId, FMODIFYDATE = GETDATE()
                                                where FEXPRESSNO in @ExpressNo;",
                           new
                           {
                               Status = ExpressStatus.ApplyforShipment,
                               UserId = userSession.UserId,
                               ExpressNo = packageExpressNoList
                           }, tran);


                    //查询包裹绑定对应的状态
                    strSql = $@"select FStatus as Status from T_SAL_DELIVERYEXPRESS a left join T_SAL_WAYBILL_E b on a.FID=b.FEXPRESSID
                                                where b.FWAYBILLID =@WayBillId  and isnull(b.FEXPRESSID,0)>0 ; ";
                    // This reads the statuses of every parcel now linked to the waybill, including
                    // the ones just linked. The status decision therefore sees the whole waybill.
                    var sExpressStatusList = conn.Query<string>(strSql, new { WayBillId = Convert.ToInt32(additionalPackageModel.WayBillId) }, tran).ToList();

                    // Three transitions are possible. Arrived with any Waitstock parcel becomes
                    // NotArrived. NotArrived with no Waitstock parcel becomes Arrived. WaitSip or
                    // WaitMeasured becomes InProcess. NotArrived that still has a Waitstock parcel
                    // keeps its status, and an Arrived waybill with no Waitstock parcel skips the
                    // block.
                    if ((SrcWayBillStatus == WayBillStatus.Arrived && sExpressStatusList.Contains(ExpressStatus.Waitstock)) ||
                        SrcWayBillStatus == WayBillStatus.WaitMeasured || SrcWayBillStatus == WayBillStatus.WaitSip || SrcWayBillStatus == WayBillStatus.NotArrived)
                    {
                        // Despite its name, updatestrSql holds the target status value, not SQL.
                        string updatestrSql = SrcWayBillStatus;

                        if (sExpressStatusList.Contains(ExpressStatus.Waitstock) && SrcWayBillStatus == WayBillStatus.Arrived)
                        {
                            updatestrSql = WayBillStatus.NotArrived;
                        }
                        if (SrcWayBillStatus == WayBillStatus.NotArrived && !sExpressStatusList.Contains(ExpressStatus.Waitstock))
                        {
                            updatestrSql = WayBillStatus.Arrived;
                        }
                        if (SrcWayBillStatus == WayBillStatus.WaitSip || SrcWayBillStatus == WayBillStatus.WaitMeasured)
                        {
                            updatestrSql = WayBillStatus.InProcess;
                        }
                        // When a container copy was prepared, the status update is skipped and the
                        // waybill keeps its status.
                        if (string.IsNullOrWhiteSpace(UpdateContainerWSql))
                        {
                            // The FSTATUS<>@Shipped guard stops a shipped waybill from being
                            // overwritten, even if its status changed since it was read.
                            var updatesSql = @"update T_SAL_WAYBILL set FStatus=@Status
                                                , FMODIFIERID =@UserId, FMODIFYDATE = GETDATE()
                                                where FId = @Id and FSTATUS<>@Shipped;";
                            // This second statement is not limited to @Id. It resets FARRIVALTIME
                            // on every waybill whose status equals the hard-coded literal, using
                            // the latest storage date among that waybill's linked parcels.
                            updatesSql += $@"update t1 set t1.FARRIVALTIME=t2.STORAGEDATE   from t_sal_waybill t1 
                                left join (select a.FWAYBILLID,MAX(FSTORAGEDATE) STORAGEDATE from T_SAL_WAYBILL_E a left join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID=b.FID group by a.FWAYBILLID)  t2 on t1.FID=t2.FWAYBILLID 
                                where t1.FSTATUS='已到齐'";
                            conn.Execute(updatesSql,
                            new
                            {
                                Status = updatestrSql,
                                Shipped = WayBillStatus.Shipped,
                                UserId = userSession.UserId,
                                Id = additionalPackageModel.WayBillId
                            }, tran);
                        }
                    }
                    var ExpressVolumeList = new List<long>();
                    //记录运单体积 
                    if (userSession.LoginCompany == "鑫宏" || userSession.LoginCompany == "鑫成" || userSession.LoginCompany == "集豹"
                        || userSession.LoginCompany == "众易航" || userSession.LoginCompany == "大管家" || userSession.LoginCompany == "志通" || userSession.LoginCompany == "六象")
                    {
                        // For these LoginCompany values, every newly linked parcel contributes
                        // volume rows. Otherwise only parcels whose ExpressType equals the literal
                        // type value do.
                        ExpressVolumeList = exists_ExpressList.Select(item => Convert.ToInt64(item.Id)).ToList();
                    }
                    else
                        ExpressVolumeList = exists_ExpressList.Where(x => x.ExpressType == "大件货").Select(item => Convert.ToInt64(item.Id)).ToList();

                    strSql = $@"insert T_SAL_WAYBILL_V(FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FEXPRESSNUMBER,FWAYBILLNUMBER)
                                            select @WaybillId as FWAYBILLID, t2.FLENGTH as Length,t2.FWIDTH as Width,t2.FHEIGHT as Height
                                                    ,t2.FVOLUME as Volume,t2.FWeight as Weight,t2.FQTY as QTY,t2.FISFULLVOLUME as IsFullVolume 
                                                    ,FExpressNo as ExpressNumber,' ' as WayBillNumber
                                                    from T_SAL_DELIVERYEXPRESS t1 
                                                    inner join T_SAL_DELIVERYEXPRESS_V t2 on t1.FID=t2.FEXPRESSID  
                                                    where t1.FID in @Ids ";
                    if (ExpressVolumeList != null && ExpressVolumeList.Count > 0)
                    {
                        // Executing the INSERT … SELECT copies each chosen parcel's
                        // T_SAL_DELIVERYEXPRESS_V rows into T_SAL_WAYBILL_V under this waybill.
                        // Parcels without volume rows add nothing.
                        var volumes = conn.Query<WayBillVolumeModel>(strSql,
                            new
                            {
                                Ids = ExpressVolumeList,
                                WaybillId = additionalPackageModel.WayBillId
                            }, tran).ToList();
                    }

                    // For these LoginCompany values, each full-volume row counts as one piece
                    // whatever its FQTY. Rows (full, qty 5) and (not full, qty 3) give FQTY 4 here
                    // and 8 in the else branch.
                    if (userSession.LoginCompany == "骐盛" || userSession.LoginCompany == "正奇" || userSession.LoginCompany == "迦德利")
                    {
                        conn.Execute(@"update t1 set FQTY=ISNULL((select sum(case when e.FISFULLVOLUME=1 then 1 else e.FQTY end ) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select SUM(e.FWEIGHT) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0),
                                                        FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id",
                                                        new
                                                        {
                                                            Id = additionalPackageModel.WayBillId
                                                        }, tran);
                    }
                    else
                    {
                        // All totals are recomputed from every T_SAL_WAYBILL_V row of the waybill,
                        // not just added to. ISNULL turns a waybill with no rows into zeros.
                        conn.Execute(@"update t1 set FQTY=ISNULL((select sum(FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select SUM(e.FWEIGHT) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0),
                                                        FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id",
                                                        new
                                                        {
                                                            Id = additionalPackageModel.WayBillId
                                                        }, tran);
                    }

                    // This runs after the totals are recomputed, because the prepared SQL copies
                    // FQTY, FVOLUME and FWEIGHT from the waybill onto its single container row.
                    if (userSession.LoginCompany == "鑫宏" || userSession.LoginCompany == "鑫成")
                    {
                        if (!string.IsNullOrWhiteSpace(UpdateContainerWSql))
                        {
                            conn.Execute(UpdateContainerWSql,
                            new
                            {
                                Id = additionalPackageModel.WayBillId
                            }, tran);
                        }
                    }

                    //写日志记录
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = additionalPackageModel.WayBillId,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "追加快递完成",
                        Contents = string.Format("运单{0}追加快递{1}", additionalPackageModel.WayBillId, string.Join(",", packageExpressNoList.ToArray())),
                        JsonData = JsonConvert.SerializeObject(additionalPackageModel)
                    }, conn, tran);
                    // The log line is written before the Commit. It is therefore recorded even if
                    // the Commit fails.
                    logger.Info(" 追加快递完成!  " + string.Format("运单{0}追加快递{1}", additionalPackageModel.WayBillId, string.Join(",", packageExpressNoList.ToArray())));
                    // Everything after this point runs after the changes are saved. A failure
                    // there still throws, even though the append itself is already committed.
                    tran.Commit();
                    //绑定子单
                    UpdateSubOrder(Convert.ToInt64(additionalPackageModel.WayBillId), userSession);
                    UpdateWayBillStatistics(Convert.ToInt64(additionalPackageModel.WayBillId));
                    //货态跟踪更新
                    DataSet dsWayBillExpress = ToolClass.SqlHelper.Query("select a.FID from T_SAL_WAYBILL a left join T_SAL_WAYBILL_T b on a.fid=b.FWAYBILLID  where a.fstatus='已到齐' and b.fid is null");
                    DataTable dtWayBillExpress = dsWayBillExpress.Tables[0];
                    // A single support info entry, fetched by its number through CommonCache,
                    // supplies the track id for all the track rows added below.
                    SupportInfoModel supportInfoModel2 = CommonCache.GetSupportInfoBySupportInfoNumber("YDRK");
                    for (int i = 0; i < dtWayBillExpress.Rows.Count; i++)
                    {
                        // Each matching waybill gets one track entry, passing the request's Token
                        // and the current session.
                        TrackDALHelper.AddWayBillTrack(new SupportTrackModel
                        {
                            WayBillId = StringHelper.ToLong(dtWayBillExpress.Rows[i]["FID"]),
                            TrackId = supportInfoModel2.Id,
                            Token = additionalPackageModel.Token
                        }, userSession);
                    }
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
        /// 获取寄送地址
        /// </summary>
        /// <param name="WayBillId"></param>
        /// <returns></returns>
        public static string GetSendToAddress(string WayBillId)
        {
            // The empty string is returned when no peers info is found, even after the fallback.
            string Address = "";
            try
            {
                string CustomerId = "";
                PeersInfoModel model = new PeersInfoModel();
                string strSql = string.Format($"select FCustomerId from T_SAL_WAYBILL where FID=@Id;");
                // The connection is not opened explicitly. Dapper opens a closed connection for
                // the duration of each query.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    List<string> CustomerIdList = conn.Query<string>(strSql, new { Id = WayBillId }).ToList();
                    // An unknown waybill id is an error rather than an empty address.
                    if (CustomerIdList == null || CustomerIdList.Count == 0)
                    {
                        throw new Exception($"对应的运单不存在，请核查！传入的Id:{WayBillId}");
                    }
                    CustomerId = CustomerIdList[0].ToString();
                    model.CustomerId = CustomerId;
                    // Peers info is looked up for the waybill's own customer first.
                    var list = CommonDALHelper.QueryPeersInfo(model);

                    // Anything other than exactly one match, whether none or several, switches to
                    // the customer whose FNUmber is DEFAULT in any letter case. If no such
                    // customer exists, CustomerId becomes null before the second lookup.
                    if (list == null || list.Count != 1)
                    {
                        var customerid = conn.QueryFirstOrDefault<string>("select FID from T_BD_CUstomer where Upper(FNUmber)='DEFAULT'");
                        model.CustomerId = customerid;
                        list = CommonDALHelper.QueryPeersInfo(model);
                    }

                    // The first entry wins even if the fallback returned several. The address and
                    // phone are joined by a newline, as in "Addr\nTel".
                    if (list != null && list.Count > 0)
                        Address = list[0].ShipToAddr + "\n" + list[0].ShipToTel;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Address;
        }

    }
}
