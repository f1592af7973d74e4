/*
 * Records tracking events for waybills and containers in SQL Server and passes each event on to
 * follow-up notifications. BatchAddWayBillTrack filters the id list and skips waybills that
 * already carry the same track with the same remark. It collects the inserts and status updates
 * into one SQL batch, then hands the ids to Addpush, which queues applet messages for three track
 * names. AddContainerTrack resolves the container, rejects duplicate remarks, inserts the track
 * and refreshes the container's latest-track text on one connection, then writes an operation log
 * and runs several company-specific pushes. EscapeSqlValue and FilterNumericIds prepare values
 * that are pasted into SQL text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.DAL.ToolClass;
using log4net;
using Dapper;

namespace MIROVIA.Services.LY.DAL
{
    public partial class TrackDALHelper
    {

        /// <summary>
        /// 添加运单轨迹
        /// </summary>
        /// <returns></returns>
        public static bool BatchAddWayBillTrack(SupportTrackModel supportTrackModel, UserSession userSession = null)
        {
            bool resultBool = false;

            try
            {
                // A session must be supplied: its UserId is stamped as the creator of each
                // inserted track row, and its LoginCompany is read further down.
                supportTrackModel.CreaterId = userSession.UserId;
                // Statements for all waybills are appended here and sent as one batch at the end,
                // so nothing is written until the loop finishes.
                string SQlStr = "";
                // Non-numeric entries are dropped before the ids reach the IN list; for "12,ab,0"
                // this yields "12,0".
                var numericIds = FilterNumericIds(supportTrackModel.ids);
                // One query loads the existing rows of this track for all requested waybills, so
                // the duplicate check below filters this table in memory instead of querying once
                // per waybill.
                var dt = SqlHelper.Query(string.Format("select * from  T_SAL_WAYBILL_T where  FWAYBILLID in ({0}) and FTrackId='{1}' ", numericIds, supportTrackModel.TrackId)).Tables[0];
                // The filtered string is split again; an id of "0" survives filtering but is
                // skipped by the loop condition.
                var arry = numericIds.Split(',');
                //备注内容重复的，不再插入
                foreach (var id in arry.Where(s => s != "0"))
                {
                    // DataTable.Select narrows the preloaded rows to this waybill; an empty result
                    // means the waybill has no row for this track yet, and it goes to the else
                    // branch.
                    var rowArry = dt.Select(" FWAYBILLID=" + id);
                    if (rowArry.Length > 0)
                    {
                        // Remarks are compared after trimming, and both a database NULL and a null
                        // model remark count as empty. So " a " matches "a", and NULL matches an
                        // empty remark.
                        var item = rowArry.Where(s => (s["FREMARKS"] == DBNull.Value ? "" : s["FREMARKS"].ToString().Trim()) == (supportTrackModel.Remarks ?? "").Trim()).FirstOrDefault();
                        if (item == null)//重复备注的不再执行插入轨迹操作
                        {
                            // The track is inserted only when no existing row for this waybill and
                            // track has the same remark. The date, remark, stage and location are
                            // quote-escaped, so a remark like it's is stored as written.
                            SQlStr += string.Format(@"insert into T_SAL_WAYBILL_T(FWAYBILLID,FTRACKID,FCREATEDATE,FREMARKS,FSTAGE,FLOCATION,FCREATERID) values
                 ( '{0}','{1}','{2}','{3}','{4}','{5}','{6}');",
                                    id, supportTrackModel.TrackId, EscapeSqlValue(supportTrackModel.CreateDate),
                                    EscapeSqlValue(supportTrackModel.Remarks), EscapeSqlValue(supportTrackModel.Stage), EscapeSqlValue(supportTrackModel.Location), supportTrackModel.CreaterId);
                            // A blank stage leaves the waybill's status untouched; otherwise the
                            // stage text becomes FSTATUS.
                            if (!string.IsNullOrWhiteSpace(supportTrackModel.Stage))
                            {
                                // The CASE sets FDELIVERYDATE to the track's CreateDate only when
                                // the stage equals '已出货'; for any other stage it writes back the
                                // current value, so the date stays as it was.
                                SQlStr += "update T_SAL_WAYBILL set FSTATUS='" + EscapeSqlValue(supportTrackModel.Stage) + "',FDELIVERYDATE=case when '" + EscapeSqlValue(supportTrackModel.Stage) + "'='已出货'  then '" + EscapeSqlValue(supportTrackModel.CreateDate) + "' else FDELIVERYDATE end  where FID in(" + id + ")  ;";
                            }
                            // For one specific login company, track id 1366 also marks the waybill
                            // '已签收'. Because this statement follows the stage update in the batch,
                            // it decides the final status.
                            if (userSession.LoginCompany == "WQ" && supportTrackModel.TrackId == 1366)
                            {
                                SQlStr += "update T_SAL_WAYBILL set FSTATUS='已签收' where FID in(" + id + ")  ;";
                            }
                        }
                    }
                    else
                    {
                        // Waybills with no existing row for this track get the same insert and the
                        // same status updates, with no remark comparison.
                        SQlStr += string.Format(@"insert into T_SAL_WAYBILL_T(FWAYBILLID,FTRACKID,FCREATEDATE,FREMARKS,FSTAGE,FLOCATION,FCREATERID)
                         values ( '{0}','{1}','{2}','{3}','{4}','{5}','{6}');",
                          id, supportTrackModel.TrackId, EscapeSqlValue(supportTrackModel.CreateDate),
                          EscapeSqlValue(supportTrackModel.Remarks), EscapeSqlValue(supportTrackModel.Stage), EscapeSqlValue(supportTrackModel.Location), supportTrackModel.CreaterId);
                        if (!string.IsNullOrWhiteSpace(supportTrackModel.Stage))
                        {
                            SQlStr += "update T_SAL_WAYBILL set FSTATUS='" + EscapeSqlValue(supportTrackModel.Stage) + "',FDELIVERYDATE=case when '" + EscapeSqlValue(supportTrackModel.Stage) + "'='已出货'  then '" + EscapeSqlValue(supportTrackModel.CreateDate) + "' else FDELIVERYDATE end  where FID in(" + id + ")  ;";
                        }
                        if (userSession.LoginCompany == "WQ" && supportTrackModel.TrackId == 1366)
                        {
                            SQlStr += "update T_SAL_WAYBILL set FSTATUS='已签收' where FID in(" + id + ")  ;";
                        }
                    }

                }

                // The whole batch runs in a single call, and success is reported when the returned
                // count is positive.
                var result = SqlHelper.ExecuteSQL(SQlStr);

                //推送轨迹备注给客户

                Addpush(supportTrackModel.TrackEnName, supportTrackModel.ids, supportTrackModel.CreateDate, userSession, supportTrackModel.Token);
                // The notification call above runs whatever the batch returned. It receives the
                // unfiltered ids because Addpush filters them itself.
                resultBool = result > 0 ? true : false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return resultBool;
        }

        /// <summary>
        /// Queues applet messages for the waybills in ids when the track's English name is one of
        /// three values, two of which fire only for one specific login company. Each branch joins
        /// the waybills to their customers to get the recipient open id and the customer's company.
        /// It then looks the company up in CommonCache and sends one AddPushMessage per waybill
        /// row. TrackNumber can match at most one branch, and any other value sends nothing.
        /// </summary>
        public static void Addpush(string TrackNumber, string ids, string OperationDate, UserSession userSession, string Token)
        {
            if (TrackNumber == "YDDT")
            {
                // The left join keeps waybills whose customer row is missing; their open id and
                // company then come back as DBNull, which ToString turns into empty strings.
                string sql = "select a.FGOODSNAME,a.FADDRESS,b.FOPENID,b.FCOMPANY,a.FNUMBER from T_SAL_WAYBILL a left join T_BD_CUSTOMER b on a.FCUSTOMERID=b.FID where a.FID in(" + FilterNumericIds(ids) + ")";
                var sqldr = SqlHelper.Query(sql).Tables[0];
                foreach (DataRow dr in sqldr.Rows)
                {
                    AppletMessageModel appletMessageModel = new AppletMessageModel();
                    appletMessageModel.Token = Token;
                    appletMessageModel.OrderId = dr["FNUMBER"].ToString();
                    // A blank goods name or address is replaced with "无" so these fields are never
                    // empty. The goods name travels in ExpressNO and the address in Remarks.
                    appletMessageModel.ExpressNO = string.IsNullOrWhiteSpace(dr["FGOODSNAME"].ToString()) ? "无" : dr["FGOODSNAME"].ToString();
                    appletMessageModel.Remarks = string.IsNullOrWhiteSpace(dr["FADDRESS"].ToString()) ? "无" : dr["FADDRESS"].ToString();
                    appletMessageModel.openid = dr["FOPENID"].ToString();
                    appletMessageModel.templateId = "YOUR_TEMPLATE_ID_YDDT";
                    appletMessageModel.Status = "YDDT";
                    var companyInfo = CommonCache.GetCompanyInfo(dr["FCOMPANY"].ToString());
                    // This branch sends the company's short name, while the other two branches
                    // send the full CompanyName.
                    appletMessageModel.CompanyName = companyInfo.ShortName;
                    AppletMessageDALHelper.AddPushMessage(appletMessageModel, userSession);
                }
            }
            // Fires only for one specific login company. The remark is fixed text and
            // OperationDate is sent empty, unlike the completion branch, which passes the caller's
            // date.
            if (TrackNumber == "YJPS" && userSession.LoginCompany == "蓝鲸灵")
            {
                string sql = "select a.FGOODSNAME,a.FADDRESS,b.FOPENID,b.FCOMPANY,a.FNUMBER,a.FDELIVERYDATE from T_SAL_WAYBILL a left join T_BD_CUSTOMER b on a.FCUSTOMERID=b.FID where a.FID in(" + FilterNumericIds(ids) + ")";
                var sqldr = SqlHelper.Query(sql).Tables[0];
                foreach (DataRow dr in sqldr.Rows)
                {
                    AppletMessageModel appletMessageModel = new AppletMessageModel();
                    appletMessageModel.Token = Token;
                    appletMessageModel.OrderId = dr["FNUMBER"].ToString();
                    appletMessageModel.Remarks = "您的包裹将通过第三方配送公司派送";
                    appletMessageModel.openid = dr["FOPENID"].ToString();
                    appletMessageModel.OperationDate = "";
                    appletMessageModel.templateId = "YOUR_TEMPLATE_ID_YJPS";
                    appletMessageModel.Status = "YJPS";
                    var companyInfo = CommonCache.GetCompanyInfo(dr["FCOMPANY"].ToString());
                    appletMessageModel.CompanyName = companyInfo.CompanyName;
                    AppletMessageDALHelper.AddPushMessage(appletMessageModel, userSession);
                }
            }
            // Completion messages carry the caller's OperationDate and no remark, again only for
            // that one login company.
            if (TrackNumber == "PSWC" && userSession.LoginCompany == "蓝鲸灵")
            {
                string sql = "select a.FGOODSNAME,a.FADDRESS,b.FOPENID,b.FCOMPANY,a.FNUMBER from T_SAL_WAYBILL a left join T_BD_CUSTOMER b on a.FCUSTOMERID=b.FID where a.FID in(" + FilterNumericIds(ids) + ")";
                var sqldr = SqlHelper.Query(sql).Tables[0];
                foreach (DataRow dr in sqldr.Rows)
                {
                    AppletMessageModel appletMessageModel = new AppletMessageModel();
                    appletMessageModel.Token = Token;
                    appletMessageModel.OrderId = dr["FNUMBER"].ToString();
                    appletMessageModel.openid = dr["FOPENID"].ToString();
                    appletMessageModel.templateId = "YOUR_TEMPLATE_ID_PSWC";
                    appletMessageModel.OperationDate = OperationDate.ToString();
                    appletMessageModel.Status = "PSWC";
                    var companyInfo = CommonCache.GetCompanyInfo(dr["FCOMPANY"].ToString());
                    appletMessageModel.CompanyName = companyInfo.CompanyName;
                    AppletMessageDALHelper.AddPushMessage(appletMessageModel, userSession);
                }
            }
        }

        /// <summary>
        /// 添加柜子轨迹 
        /// </summary>
        /// <returns></returns>
        public static bool AddContainerTrack(SupportTrackModel supportTrackModel, UserSession userSession)
        {
            // The container comes from ContainerId or, when that is missing or not positive, from
            // a lookup by InsideNO. The call fails if a row with the same container, track and
            // remark exists, or if track id 47 is added while the container's status is '装柜中'.
            // After the insert, FNEWTRACK is recomputed, an operation log is written and
            // company-specific pushes run. Only the group push at the end catches its own errors.
            bool resultBool = false;
            int result = 0;
            try
            {
                var container = new ContainerModel();
                // A missing or non-positive ContainerId switches to a lookup by the inside number.
                if (null == supportTrackModel.ContainerId || supportTrackModel.ContainerId <= 0)
                {
                    if (null == supportTrackModel || string.IsNullOrWhiteSpace(supportTrackModel.InsideNO.Trim()))
                    {
                        throw new Exception("柜号必须输入！");
                    }

                    int count = 0;
                    // When several containers match the trimmed InsideNO, the first one returned
                    // is used.
                    var containerModels = ContainerDALHelper.QueryContainer(new ContainerModel() { InsideNO = supportTrackModel.InsideNO.Trim() }, ref count);

                    if (containerModels == null || containerModels.Count < 1)
                    {
                        throw new Exception("传入的柜号不存在！");
                    }

                    supportTrackModel.ContainerId = containerModels[0].Id;
                    container = containerModels[0];
                    // Once the id is resolved, InsideNO is cleared so the model identifies the
                    // container only by ContainerId from here on.
                    supportTrackModel.InsideNO = null;
                }
                // This duplicate check matches remarks exactly, with no trimming, unlike the
                // waybill version. A match aborts the whole call before anything is written.
                var dt = SqlHelper.Query(string.Format("select * from  T_SAL_CONTAINER_T where  FCONTAINERID in ({0}) and FTrackId='{1}' and FREMARKS='{2}'  ", supportTrackModel.ContainerId, supportTrackModel.TrackId, EscapeSqlValue(supportTrackModel.Remarks))).Tables[0];

                //备注内容重复的，不再插入
                if (dt.Rows.Count > 0) { throw new Exception("已有重复备注内容的轨迹存在！"); }


                //插入柜轨迹
                var addSearch = CommonFunctionHelper.GetSearchFormate(supportTrackModel);
                // GetSearchFormate supplies the column and value lists for the insert built from
                // the model, and a null result aborts the call.
                if (null == addSearch) throw new Exception("插入内容不能为空！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // SCOPE_IDENTITY returns the new row's id as the first result set, which the
                    // query further down reads as the success value.
                    var addSql = $@"insert T_SAL_CONTAINER_T {addSearch.InsertField}
                                                                values {addSearch.InsertValue};SELECT SCOPE_IDENTITY();";
                    string update = "";
                    // Track id 47 is refused while the container's status is '装柜中'. For one
                    // specific login company, it also sets the container status to '已到港' as part
                    // of the FNEWTRACK update.
                    if (supportTrackModel.TrackId == 47)
                    {
                        string qs = $@"select FSTATUS FROM T_SAL_CONTAINER WHERE FID = {supportTrackModel.ContainerId}";
                        string Fstatus = conn.ExecuteScalar<string>(qs);
                        if (Fstatus == "装柜中")
                        {
                            throw new Exception("装柜中，不允许添加已到港轨迹");
                        }
                        if (userSession.LoginCompany == "威达")
                            update = "t1.FSTATUS = '已到港',";
                    }
                    // Sets FNEWTRACK to the name of the container's latest track (greatest
                    // FCREATEDATE, null dates ignored) plus that date in style 23, giving
                    // "name,yyyy-mm-dd". Which rows already exist when it runs depends on where it
                    // is appended below.
                    var updateSql = $@"update t1 set {update} t1.FNEWTRACK = t2.track from T_SAL_CONTAINER t1
                                    inner join (
                                    select a.FCONTAINERID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 23) as track from T_SAL_CONTAINER_T a inner join
                                    (
                                    select FCONTAINERID,max(FCREATEDATE) as FCREATEDATE from T_SAL_CONTAINER_T group by FCONTAINERID
                                    )  as b on a.FCONTAINERID = b.FCONTAINERID and a.FCREATEDATE = b.FCREATEDATE
                                    inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                    where a.FCREATEDATE is not null
                                    ) as t2 on t1.FID = t2.FCONTAINERID where t1.FID ={supportTrackModel.ContainerId};";
                    //柜轨迹
                    var supportTrack = CommonCache.GetSupportInfoById(Convert.ToInt64(supportTrackModel.TrackId));
                    //    推送
                    List<string> list = new List<string> { "YDG" };
                    // For the YDG track and one specific login company, the "GZTYGJ" entry
                    // numbered QGZ is written as well. Any existing QGZ row for this container is
                    // deleted, and one is inserted dated two hours after the new track, so 10:00
                    // gives 12:00.
                    if (list.Contains(supportTrack.Number) && userSession.LoginCompany == "蓝翼")
                    {
                        var containerList = CommonCache.GetSupportInfoByNumber("GZTYGJ");
                        var time = Convert.ToDateTime(supportTrackModel.CreateDate);//+2小时
                        time = time.AddHours(2);
                        string CreateDate = time.ToString("yyyy-MM-dd HH:mm:ss");
                        switch (supportTrack.Number)
                        {
                            case "YDG"://已到港
                                var qgz = containerList.Where(w => w.Number == "QGZ").FirstOrDefault();
                                string sql2 = $@"delete T_SAL_CONTAINER_T where FTRACKID=@TrackId and FCONTAINERID=@ContainerId;
                                                insert T_SAL_CONTAINER_T (FCONTAINERID,FTRACKID,FCREATERID,FCREATEDATE)
                                           values(@ContainerId,@TrackId,@UserId,@CreateDate);";
                                // In this branch the FNEWTRACK update rides with the QGZ
                                // statements, which execute before the main insert below.
                                sql2 += updateSql;
                                conn.Execute(sql2, new
                                {
                                    ContainerId = supportTrackModel.ContainerId,
                                    TrackId = qgz.Id,
                                    UserId = userSession.UserId,
                                    CreateDate = CreateDate
                                });
                                break;
                        }
                    }
                    else
                    {
                        // In every other case the update runs in the same batch right after the
                        // insert, so the new row can become the latest track.
                        addSql += updateSql;
                    }
                    // Dapper binds the model's properties to the insert's parameters and reads the
                    // scalar from SCOPE_IDENTITY; a positive id counts as success.
                    result = conn.QueryFirstOrDefault<int>(addSql, supportTrackModel);
                    resultBool = result > 0 ? true : false;
                    logger.Info("添加柜子轨迹" + (resultBool == true ? "成功" : "失败") + ",参数：" + StringUtils.JsonToString(supportTrackModel));

                    var mjm = new OperationLogModel
                    {
                        UserId = supportTrackModel.CreaterId,
                        BillId = supportTrackModel.ContainerId,
                        TableName = "T_SAL_CONTAINER"
                    };
                    mjm.OperateDate = DateTime.Now.ToString();
                    mjm.OperateType = "添加柜子轨迹";
                    mjm.Contents = $"添加柜子{supportTrackModel.ContainerId}的轨迹：{supportTrackModel.TrackId}";
                    mjm.JsonData = resultBool == true ? "成功" : "失败";
                    mjm.Remarks = "";
                    // The log row is written through the same connection without a transaction,
                    // for success and failure alike.
                    CommonDALHelper.WriteOperateLog(mjm, conn, null);

                    //推送
                    if (userSession.LoginCompany == "ENT" && resultBool)
                    {
                        // Runs only for one specific login company and only after a successful
                        // insert, and returns rows only when the container's status equals
                        // ContainerStatus.Finish. For each customer, STUFF with FOR XML PATH joins
                        // the waybill numbers and marks with commas and drops the leading comma,
                        // so ",A1,A2" becomes "A1,A2".
                        string sql_msg = $@"select distinct FOPENID as OpenId,FCLIENTID as ClientId,FCOMPANY as CompanyName,OrderId,a.FId,Marks from T_BD_CUSTOMER a 
                                        left join (select t3.FID,  STUFF((select ',' +  t1.FNUMBER from T_SAL_WAYBILL t1
                                        where t1.FCUstomerId = t3.FID and  FId in(select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID={supportTrackModel.ContainerId} )  
                                         for xml path('')),1,1,'') as OrderId
                                        from T_BD_CUSTOMER t3 group by t3.FID ) t9 on a.FID = t9.FID  
                                        left join (select t3.FID,  STUFF((select ',' + t1.FMARKS from T_SAL_WAYBILL t1
                                        where t1.FCUstomerId = t3.FID and  FId in( select FWAYBILLID from T_SAL_CONTAINER_W 
                                        where FCONTAINERID={supportTrackModel.ContainerId})  group by FMARKS for xml path('')),1,1,'') as Marks
                                        from T_BD_CUSTOMER t3 group by t3.FID ) t10 on a.FID = t10.FID  
                                        where a.FId in (select FCUstomerId from T_SAL_WAYBILL where 
                                    FId in( select FWAYBILLID from T_SAL_CONTAINER_W a left join T_SAL_CONTAINER b 
                            on a.FCONTAINERID=b.FId where a.FCONTAINERID={supportTrackModel.ContainerId} and b.FSTATUS='{ContainerStatus.Finish}'));  ";

                        var pushList = conn.Query<AppletMessageModel>(sql_msg).ToList();
                        logger.Info("添加轨迹成功" + DateTime.Now);
                        if (pushList != null && pushList.Count > 0)
                        {
                            foreach (AppletMessageModel item in pushList)
                            {
                                // Lists longer than 200 characters are cut to 200 and then back to
                                // the last comma. If the cut falls inside an entry, that entry and
                                // its comma are dropped, so no partial number remains.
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
                                // Only customers with an open id receive a message, and its status
                                // and remark are replaced by the track's name and English name.
                                if (!string.IsNullOrWhiteSpace(item.openid))
                                {
                                    item.Token = supportTrackModel.Token;
                                    item.OperationDate = DateTime.Now.ToString();
                                    if (null != supportTrack)
                                    {
                                        item.Status = "轨迹";
                                        item.Remarks = supportTrack.Name + "  " + supportTrack.EName;
                                    }
                                    var companyInfo = CommonCache.GetCompanyInfo(item.CompanyName);
                                    // The company value from the query serves as the cache key and
                                    // is then replaced by the company's short name.
                                    item.CompanyName = companyInfo.ShortName;
                                    logger.Info("轨迹成功" + DateTime.Now + "添加轨迹：" + StringUtils.JsonToString(item));
                                    AppletMessageDALHelper.AddPushMessage(item, userSession);
                                }

                                logger.Info("轨迹成功" + DateTime.Now);
                            }
                        }
                    }

                    //推送轨迹记录
                    long[] list1 = new long[] { 1297, 11575, 1309,11574, 44, 45, 47, 50, 1306, 1307, 1308 };
                    // For one specific login company and the listed track ids, each waybill in the
                    // container whose company has a specific short name gets a queued push row. A
                    // null TrackId becomes 0 and never matches the list.
                    if (null != userSession && userSession.LoginCompany == "扬城" && list1.Contains(supportTrackModel.TrackId.GetValueOrDefault()))
                    {
                        string HflWaybillSql = @"SELECT a.FID as WaybillId,e.FSHORTNAME as CompanyShortName,
                                                     a.FNumber as WaybillNumber
                                            FROM T_SAL_WAYBILL a
                                            LEFT JOIN T_SAL_CONTAINER_W b ON b.FWAYBILLID = a.FID
                                            LEFT JOIN T_SAL_CONTAINER c ON b.FCONTAINERID = C.FID
                                            LEFT JOIN T_BD_CUSTOMER d ON d.FID = a.FCUSTOMERID
                                            LEFT JOIN T_BD_COMPANY e ON e.FID = d.FCOMPANY
                                        WHERE c.FID = @Id and e.FSHORTNAME ='HFL'";

                        var HflList = conn.Query<SyviZoPushStatusModel>(HflWaybillSql, new { Id = supportTrackModel.ContainerId }).ToList();
                        if (HflList.Count > 0)
                        {
                            //获取轨迹名称
                            var StDataSql = @"SELECT FENAME
                                            FROM T_BD_SUPPORTINFO
                                            WHERE FID = @Id";
                            var StData = conn.QueryFirstOrDefault<string>(StDataSql, new { Id = supportTrackModel.TrackId });
                            foreach (var wb in HflList)
                            {
                                var pushSql = $@"insert into T_BD_WAYBILLPUSH (FWaybillNumber,FPUSHTYPE,ISPUSH,FFORMNO,FPUSHCOUNT)  values('{EscapeSqlValue(wb.WaybillNumber)}','推送轨迹','未推送','{EscapeSqlValue(StData)}',0) ";
                                // Each row is stored unpushed with a push count of 0 and the
                                // track's English name in FFORMNO. The inserts go through
                                // SqlHelper rather than conn, one statement per waybill.
                                SqlHelper.ExecuteSQL(pushSql);
                                logger.Info("HFL添加柜子状态时推送轨迹，SQL语句：" + pushSql);
                            }
                        }
                    }

                    //轨迹添加微信推送
                    List<string> list3 = new List<string> { "YDTG" };
                    // For one specific login company, the YDTG track triggers the container
                    // message routine, with the container id converted through ToInt.
                    if (userSession.LoginCompany == "WQ" && list3.Contains(supportTrack.Number))
                    {
                        var all = ContainerDALHelper.AddMessageByContainerTrack(supportTrackModel.ContainerId.ToInt(), userSession, supportTrackModel.Token);
                    }

                    // Errors in the group push below are logged and swallowed, so they never
                    // change the returned result; by this point the insert, update, log and other
                    // pushes have already been written.
                    try
                    {
                        //通用推送(企业微信外部群)//获取柜子下绑定群的运单
                        var OrderSelect = "";
                        var OrderInnerJoin = "";
                        // For one specific login company, the waybill query also gets per
                        // container the creation dates of the tracks numbered YJKCRQ and YJDGRQ,
                        // formatted yyyy/M/d.
                        if (userSession.LoginCompany == "骐盛")
                        {
                            OrderSelect += @",
                                        t.YJKCRQ as TrackStartDate,
                                        t.YJDGRQ as TrackEstimatedArrivalDate";
                            OrderInnerJoin += @"
                                        left join(SELECT ct.FCONTAINERID,
                                               MAX(CASE WHEN track.FNUMBER = 'YJKCRQ' THEN FORMAT(ct.FCREATEDATE, 'yyyy/M/d') END) AS YJKCRQ,
                                               MAX(CASE WHEN track.FNUMBER = 'YJDGRQ' THEN FORMAT(ct.FCREATEDATE, 'yyyy/M/d') END) AS YJDGRQ
                                        FROM T_SAL_CONTAINER_T ct
                                                 INNER JOIN T_BD_SUPPORTINFO track
                                                            ON track.FID = ct.FTRACKID
                                        GROUP BY ct.FCONTAINERID) t ON t.FCONTAINERID = c.FID ";
                        }
                        // Lists every waybill in the container together with its customer's group.
                        // Because of the left joins, a waybill without a group still appears and
                        // is filtered out next.
                        var OrderListSql = $@"select wb.FID AS Id,
                                                   wb.FMARKS AS Marks,
                                                   wb.FNUMBER AS Number,
                                                   cw.FQTY AS QTY,
                                                   c.FINSIDENO AS InsideNO,
                                                   FORMAT(c.FSTARTDATE, 'yyyy/M/d') AS StartDate,
                                                   FORMAT(c.FESTIMATEDARRIVALDATE, 'yyyy/M/d') AS EstimatedArrivalDate,
                                                   c.FCMHC AS CMHC,
                                                   wb.FCUSTOMERID AS CustomerId,
                                                   port.FNAME as PortName,
                                                   cus.FWXGROUPID as WxGroupId,
                                                   wxgroup.FNAME as WxGroupName {OrderSelect}
                                            from T_SAL_WAYBILL wb
                                            left join T_SAL_CONTAINER_W cw on cw.FWAYBILLID = wb.FID 
                                            left join T_SAL_CONTAINER c on c.FID = cw.FCONTAINERID
                                            left join T_BD_SUPPORTINFO port on port.FID = c.FEndPortId
                                            left join T_BD_CUSTOMER cus on cus.FID = wb.FCUSTOMERID 
                                            left join T_BD_SUPPORTINFO wxgroup on wxgroup.FID = cus.FWXGROUPID {OrderInnerJoin}
                                            where c.FID = @ContainerId ";
                        var OrderList = conn.Query<V_WayBillModel>(OrderListSql, new { ContainerId = supportTrackModel.ContainerId }).ToList();
                        // Only waybills with both a group name and a customer id are pushed. They
                        // are grouped by customer so each customer gets one task.
                        var result4 = OrderList.Where(item => !string.IsNullOrWhiteSpace(item.WxGroupName) && !string.IsNullOrWhiteSpace(item.CustomerId)).ToList();
                        if (result4 != null && result4.Count() > 0)
                        {
                            var trackInfo = CommonCache.GetSupportInfoById(StringHelper.ToLong(supportTrackModel.TrackId));
                            var result5 = result4.GroupBy(e => e.CustomerId).ToList();
                            foreach (var item2 in result5)
                            {
                                var CustomerId = StringHelper.ToLong(item2.Key);
                                //模板
                                var WxPushBusiness = $"OrderContainerTrack_{trackInfo.Number}";
                                // The business key starts as OrderContainerTrack_ plus the track
                                // number. It and the isContainer flag are passed by ref, so the
                                // template call may change both before CreateTask uses them.
                                var isContainer = true;
                                var Context = WxPushRpaTemplate.ContainerTrackTemplatePush(item2.ToList(), supportTrackModel, ref WxPushBusiness, ref isContainer);
                                // The task carries that customer's waybill numbers joined by
                                // commas, so waybills A1 and A2 give "A1,A2".
                                WxPushRpaHelper.CreateTask(Context, string.Join(",", item2.Select(e => e.Number)), WxPushBusiness, CustomerId, "WX_SEND", isContainer);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error($"RPA创建任务异常,mes:[{ex.Message}]", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return resultBool;
        }

        /// <summary>
        /// 转义SQL字符串值中的单引号
        /// </summary>
        private static string EscapeSqlValue(object value)
        {
            // Doubles each single quote so a value fits between quotes in SQL text: it's becomes
            // it''s. A null stays null, and string.Format or string concatenation then writes it
            // as an empty string, giving ''.
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 只保留逗号分隔的数字ID
        /// </summary>
        private static string FilterNumericIds(string ids)
        {
            // Keeps only the pieces long.TryParse accepts, in their original text, and turns null
            // or empty input into an empty string. For "5,x, 7,0" the result is "5, 7,0", because
            // TryParse allows surrounding spaces; the "0" is skipped later by the waybill loop.
            return string.Join(",", (ids ?? "").Split(',').Where(s => long.TryParse(s, out long parsed)));
        }
    }
}
