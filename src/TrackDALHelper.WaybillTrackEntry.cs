/*
 * Records shipment tracking events in SQL Server through Dapper, each method opening its own
 * connection. AddWayBillTrack checks the waybill id and finds the waybill by id or number. It
 * rejects a track that repeats the same track id and remarks, then inserts the row built by
 * CommonFunctionHelper.GetSearchFormate, sometimes adding two follow-up rows. It then sends pushes
 * and runs customer-specific follow-ups. AddLineclearTrack, inside one transaction, drops incoming
 * line-clear tracks that already exist, deletes stored rows for the remaining dock numbers and
 * inserts the remaining tracks.
 */
using System;
using System.Collections.Generic;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.Data.SqlClient;
using Dapper;
using System.Data;
using System.Linq;
using log4net;

namespace MIROVIA.Services.LY.DAL
{
    public partial class TrackDALHelper
    {
        /// <summary>
        /// Returns true when the main insert yields a positive identity; any failure, including
        /// validation, is thrown to the caller.
        /// </summary>
        public static bool AddWayBillTrack(SupportTrackModel supportTrackModel, UserSession userSession = null)
        {
            var isOk = false;
            supportTrackModel.EnRemarks = null;//多语言参数转化后，已经不需要再插入这个数据了
            try
            {
                // A null or non-positive waybill id is rejected before any database work.
                if (supportTrackModel.WayBillId == null || supportTrackModel.WayBillId < 1) throw new Exception("运单号必须输入！");
                var formateModel = CommonFunctionHelper.GetSearchFormate(supportTrackModel);
                if (formateModel == null) throw new Exception("插入内容不能为空！");
                // The session user, when given, overrides any creator id already on the model.
                if (userSession != null) supportTrackModel.CreaterId = userSession.UserId;
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //获取该运单是否存在
                    var sql = string.Format($@"select * from V_SAL_Waybill where Convert(varchar, Id)=@Number or Number=@Number");
                    // The id is matched as text against both the view's Id and its Number, so id
                    // 1005 finds Id 1005 or Number "1005"; several rows may match and later steps
                    // use the first.
                    var waybillList = conn.Query<V_WayBillModel>(sql, new { Number = supportTrackModel.WayBillId.ToString() }).ToList();
                    if (waybillList == null || waybillList.Count < 1)
                    {
                        throw new Exception("传入运单号不存在！");
                    }
                    //轨迹查重--重复备注内容
                    var existRemarks = conn.Query("select * from  T_SAL_WAYBILL_T where  FWAYBILLID = @WayBillId and FTrackId=@TrackId and FREMARKS=@Remarks  ", new { WayBillId = supportTrackModel.WayBillId, TrackId = supportTrackModel.TrackId ?? 0, Remarks = supportTrackModel.Remarks ?? "" }).ToList();
                    if (existRemarks.Count > 0)
                    {
                        throw new Exception("已有重复备注内容的轨迹存在！");
                    }
                    // SCOPE_IDENTITY returns the id of this insert as the batch's first result
                    // set.
                    sql = $@"insert T_SAL_WAYBILL_T {formateModel.InsertField}
                                                                values {formateModel.InsertValue};SELECT SCOPE_IDENTITY();";
                    // Needs a session; applies only to that login company together with track id
                    // 42.
                    if (userSession != null && userSession.LoginCompany == "大管家" && supportTrackModel.TrackId == 42)
                    {
                        //预报入库时，自动补充后续两条轨迹（约2小时、4小时后）
                        var ran = new Random();
                        var trackId = CommonCache.GetSupportInfoBySupportInfoNumber("YFH").Id;
                        // Times take the model's CreateDate plus 2 or 4 hours and 1 to 58 random
                        // minutes, since Next's upper bound is exclusive; from 10:00 this gives
                        // 12:01–12:58 and 14:01–14:58.
                        sql += "insert T_SAL_WAYBILL_T(FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE) values(" + supportTrackModel.WayBillId + "," + trackId + "," + userSession.UserId + ",'" + (supportTrackModel.CreateDate.ToDate().AddHours(2).AddMinutes(ran.Next(1, 59))) + "');";
                        trackId = CommonCache.GetSupportInfoBySupportInfoNumber("LKFBZX").Id; //离开福保
                        sql += "insert T_SAL_WAYBILL_T(FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE) values(" + supportTrackModel.WayBillId + "," + trackId + "," + userSession.UserId + ",'" + (supportTrackModel.CreateDate.ToDate().AddHours(4).AddMinutes(ran.Next(1, 59))) + "');";
                    }
                    // Only the first result set is read, so i is the main row's identity and the
                    // appended inserts do not change it.
                    var i = conn.QueryFirstOrDefault<int>(sql, supportTrackModel);
                    // Addpush is called whatever the insert returned, before isOk is computed.
                    Addpush(supportTrackModel.TrackEnName, supportTrackModel.WayBillId.ToString(), supportTrackModel.CreateDate, userSession, supportTrackModel.Token);
                    isOk = i>0?true:false;
                    // Customer follow-ups run only after a successful insert and only when the
                    // first matched waybill has a customer id.
                    if (isOk && !string.IsNullOrWhiteSpace(waybillList[0].CustomerId))
                    {
                        var customerSql = string.Format($@"select FOPENID as OpenId,FCLIENTID as ClientId,FCOMPANY as Company,FWXGROUPID as WxGroupId from T_BD_CUSTOMER where FID=@Id");
                        var wxInfo = conn.Query<dynamic>(customerSql, new { Id = waybillList[0].CustomerId }).FirstOrDefault();
                        if (wxInfo != null)
                        {
                            // The applet message needs an OpenId; the group push below is checked
                            // separately.
                            if (!String.IsNullOrWhiteSpace(wxInfo.OpenId))
                            {
                                var appletMessage = new AppletMessageModel() { Token = supportTrackModel.Token };
                                appletMessage.openid = wxInfo.OpenId;
                                appletMessage.OrderId = "" + waybillList[0].Id;
                                appletMessage.Freight = waybillList[0].TotalAmount;

                                // The operation date is the server's current time as text, not the
                                // track's CreateDate.
                                appletMessage.OperationDate = DateTime.Now + "";
                                appletMessage.Marks = waybillList[0].Marks;
                                var trackInfo = CommonCache.GetSupportInfoById(System.Convert.ToInt64(supportTrackModel.TrackId));
                                // Remarks joins the track's Chinese and English names with a
                                // space.
                                appletMessage.Remarks = trackInfo.Name + " " + trackInfo.EName;
                                appletMessage.Status = "轨迹";
                                V_CompanyInfoModel company = CommonCache.GetCompanyInfo(wxInfo.Company);
                                appletMessage.CompanyName = company.ShortName;
                                // The message is stored only when the trimmed company short name
                                // equals one of the two listed values.
                                if (company.ShortName.Trim() == "ENT" || company.ShortName.Trim() == "正奇")
                                {
                                    AppletMessageDALHelper.AddPushMessage(appletMessage, userSession);
                                }
                            }
                            //发送微信推送
                            string wxGroupId = wxInfo?.WxGroupId?.ToString();
                            if (!string.IsNullOrWhiteSpace(wxGroupId) && supportTrackModel.TrackId.HasValue)
                            {
                                try
                                {
                                    var trackId = supportTrackModel.TrackId.Value;
                                    var track = CommonCache.GetSupportInfoById(trackId);
                                    // Only a track whose support number is "YDRK" creates a
                                    // "WaybillImport" task, keyed by waybill id and customer id.
                                    if (track != null && track.Number == "YDRK")
                                    {
                                        var waybillModel = waybillList.First();
                                        var info = WxPushRpaTemplate.WaybillImportTemplatePush(waybillModel);
                                        WxPushRpaHelper.CreateTask(info, waybillModel.Id.ToString(), "WaybillImport", StringHelper.ToLong(waybillModel.CustomerId));
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Task errors are logged and swallowed, so the track insert
                                    // still counts as successful.
                                    logger.Error($"运单入库创建任务失败,{e.Message}",e);
                                }
                            }
                        }
                        // Because it is nested in the customer branch, this status update happens
                        // only when the waybill has a customer id; the WayBillId is used as FID.
                        if (userSession != null && userSession.LoginCompany == "WQ" && supportTrackModel.TrackId == 1366)
                        {
                            string wqsql = string.Format(@"update top(1) T_SAL_WAYBILL SET FSTATUS=@Status WHERE FID = @Id");
                            var w = conn.Execute(wqsql, new { Status = "已签收", Id = supportTrackModel.WayBillId });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw (e);
            }
            return isOk;
        }
        /// <summary>
        /// Returns true after the transaction commits; a null or empty list is rejected.
        /// </summary>
        public static bool AddLineclearTrack(List<ConsignmentTrack> consignmentTracks)
        {
            var isOk = false;
            IDbTransaction trans = null;
            try
            {
                if (consignmentTracks == null || consignmentTracks.Count < 1)
                {
                    throw new Exception("插入的数据不可为空");
                }
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();

                    // Dock numbers from the incoming list limit the lookup to stored rows for
                    // those consignments.
                    var currentDockNos = consignmentTracks.Select(i => i.DOCKNO).ToList();
                    if (currentDockNos != null && currentDockNos.Count > 0)
                    {
                        string sql1 = $@"select FDOCKNO as DOCKNO,FACTIVITY as ACTIVITY,FEVENTDATE as EVENTDATE,FEVENTTIME as EVENTTIME,
                                                FNEXT_LOCATION as NEXT_LOCATION,FTRACKING_CODE as TRACKING_CODE,FTRANSIT_LOCATION as TRANSIT_LOCATION 
                                                from T_BD_LINECLEARTRACK where  FDOCKNO in @DockNos ";
                        // The read joins the transaction so it sees the same state the delete and
                        // insert will change.
                        var existTracks = conn.Query<ConsignmentTrack>(sql1, new { DockNos = currentDockNos }, trans).ToList();
                        //筛选出没有的轨迹数据
                        consignmentTracks = consignmentTracks.Except(existTracks).ToList();
                    }

                    //删除新插入的轨迹单号的轨迹信息
                    var dockNos = consignmentTracks.Select(i => i.DOCKNO).ToList();
                    string sql2 = $@"delete T_BD_LINECLEARTRACK where FDOCKNO in @DOCKNOs";

                    var count = conn.Execute(sql2, new { DOCKNOs = dockNos }, trans);
                    //插入新的数据记录
                    var sql = @"insert T_BD_LINECLEARTRACK (FDOCKNO,FACTIVITY,FEVENTDATE,FEVENTTIME,FNEXT_LOCATION,FTRACKING_CODE,FTRANSIT_LOCATION)
                                                               values (@DOCKNO,@ACTIVITY,@EVENTDATE,@EVENTTIME,@NEXT_LOCATION,@TRACKING_CODE,@TRANSIT_LOCATION);";
                    // Passing a list makes Dapper run the insert once per element, and result is
                    // the total rows affected.
                    var result = conn.Execute(sql, consignmentTracks, trans);
                    isOk = result > 0 ? true : false;
                    trans.Commit();
                    // After a commit the method reports true even when the filtered list held
                    // nothing to insert.
                    isOk = true;
                }
            }
            catch (Exception e)
            {
                throw (e);
            }
            return isOk;
        }
    }
}
