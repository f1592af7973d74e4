/*
 * Finds the track events of one or more waybills for the logged-in company and returns them as
 * V_SupportTrackModel items. The waybill ids come either from the caller or from a keyword lookup
 * on T_SAL_WAYBILL. One UNION ALL query then loads the stored waybill, shipping and container
 * events, and per-company steps adjust, filter or extend them. After that, a long chain of regions
 * keyed on the login company checks which carrier channel the waybill uses and fetches live
 * events, which are merged with the stored ones or replace them. Many of these regions return at
 * once, so their order decides the result. The ids in lstOrder and the growing lstTrackModel are
 * the state every region shares, all SQL in the method runs on the one connection opened at the
 * start, and many exits pass through SortlstReturn while a good number return their list directly.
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
using MIROVIA.Services.LY.DAL.SF;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class TrackDALHelper
    {

        /// <param name="v_SupportTrackModel">搜索类型 1 按照自定义查询条件查询，2 运单查询，3 柜子查询，4 出库单查询，5 装箱明细查询</param>
        public static List<V_SupportTrackModel> QueryWayBillTrack(V_SupportTrackModel v_SupportTrackModel, UserSession userSession, List<String> lstOrder = null, string traceId = null)
        {
            // Two log formats: with an HTTP context the method, URL and trace id are logged as
            // well; background callers without a request get the short form.
            var httpContext = System.Web.HttpContext.Current;
            if (httpContext != null)
            {
                // The long form records the HTTP method, the raw URL and the trace id. It also
                // logs the serialised model, the caller's id list and the whole session object.
                // traceId is written only in this form, so background calls leave no trace id in
                // the log.
                logger.Info($@"
TraceId: {traceId}
Request: {httpContext.Request.HttpMethod} {httpContext.Request.RawUrl};
查询轨迹传入的值：
    v_SupportTrackModel:[{StringUtils.JsonToString(v_SupportTrackModel)}] ;
    lstOrder:[{StringUtils.JsonToString(lstOrder)}];
查询人：{StringUtils.JsonToString(userSession)}");

            }
            else
            {
                // Without a request context only the model and the session are logged. lstOrder is
                // not written in this form, so a background call that passes ids instead of a
                // keyword leaves no record of which ids were asked for.
                logger.Info($"查询轨迹传入的值：{StringUtils.JsonToString(v_SupportTrackModel)} ;查询人：{StringUtils.JsonToString(userSession)}");
            }
            //>>20240523 临时用 start
            string which_test_condition = " where CreateDate<=getdate() ";
            // The same guard for the first waybill-track select of the non-Roma query, applied to
            // the track row's creation date (alias a).
            string which_test_condition_datetime = " and a.FCREATEDATE <= getdate()";
            // Contains is a substring test, so any company name holding one of these fragments
            // also loses both date guards. Search type 5 always loses them.
            if (userSession.LoginCompany.Contains("ENT") || userSession.LoginCompany.Contains("lanrerio") || userSession.LoginCompany.Contains("obmedor") || userSession.LoginCompany.Contains("dalsalix") || userSession.LoginCompany.Contains("teltevio") || userSession.LoginCompany.Contains("大猫") || userSession.LoginCompany.Contains("Quasadex") || v_SupportTrackModel.SearchType == 5)
            {
                // which_test_condition is spliced in after the container subquery alias tb, so it
                // acts as the WHERE of the last UNION ALL branch only. With the text emptied,
                // container ('g') events dated after the current time come back as well. The ORDER
                // BY that follows it still sorts the whole union.
                which_test_condition = "";
                // which_test_condition_datetime is appended to the first branch of the normal
                // query form only. Emptying it lets waybill-track rows with a future FCREATEDATE
                // through. The other branches, and the form chosen by MethodTypeName, never carry
                // this guard.
                which_test_condition_datetime = "";
            }
            //<<20240523 临时用 end
            List<V_SupportTrackModel> lstTrackModel = new List<V_SupportTrackModel>();
            #region 快巢标签特殊处理
            // Companies containing this fragment get their tracks only from QueryWayBillTrack_KEC.
            // None of the SQL or carrier lookups below run for them, and the result is returned
            // unsorted at the final return.
            if (userSession.LoginCompany.Contains("evdadex"))
            {
                // Only the model and the session are passed on. Any lstOrder or traceId from the
                // caller is unused on this path, and the waybill lookup, the carrier regions and
                // the final backfill are all skipped.
                lstTrackModel = QueryWayBillTrack_KEC(v_SupportTrackModel, userSession);
            }
            #endregion

            else if (userSession.UserId == 191843 && userSession.LoginCompany == "大猫")
            {
                // Returns an empty list rather than null, so callers can still enumerate it.
                return lstTrackModel;
            }
            else
            {
                // Filled only on the obredex branch. Its rows (FID, FMARKS, FNUMBER, WaybillId)
                // are used after the try block to backfill Marks, Number and InsideNO on every
                // event.
                List<dynamic> lstPalletNumbers = new List<dynamic>();
                // Everything that reads the database or calls a carrier helper sits inside this
                // try. The catch rethrows whatever is raised, so callers still receive each
                // exception, including the blank-keyword error raised just below.
                try
                {
                    // With caller-supplied waybill ids the keyword is not needed. Without them the
                    // keyword is the only search input, so it must be present.
                    if (lstOrder == null || lstOrder.Count <= 0)
                    {
                        // This test runs only when no ids were supplied. IsNullOrWhiteSpace makes
                        // a keyword made only of spaces count as missing, and a null model is
                        // rejected with the same message as an empty keyword.
                        if (v_SupportTrackModel == null || string.IsNullOrWhiteSpace(v_SupportTrackModel.TrackKeywords))
                        {
                            // This is thrown inside the try and passes through the catch with its
                            // type and message unchanged, so the caller receives it as the search
                            // failure.
                            throw new Exception("运单号不可为空！");
                        }
                        // The keyword may arrive URL-encoded. It is decoded before trimming, so
                        // encoded spaces are trimmed too.
                        v_SupportTrackModel.TrackKeywords = ToolClass.Transformation.ToUrlDecode(v_SupportTrackModel.TrackKeywords).Trim();
                    }
                    // The connection is created once and shared by every query in the method,
                    // including those inside the carrier regions. Dapper opens a closed connection
                    // for each call and closes it again. The using block disposes the connection
                    // on each return inside it.
                    using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // queryWaybillSql is reused throughout. Each later region assigns its own
                        // SQL to it before running a query, so no region depends on the text a
                        // previous one left behind.
                        string queryWaybillSql = "";
                        // Waybill ids are resolved from the keyword only when the caller did not
                        // pass them. A caller-supplied list is used exactly as given.
                        if (lstOrder == null || lstOrder.Count <= 0)
                        {
                            // The lookup query is chosen by exact equality with the login company,
                            // tested in order. The first matching branch supplies the SQL, and
                            // every unmatched company falls to the default at the end. All
                            // variants bind @TrackKeywords from the model's TrackKeywords
                            // property.
                            if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "calvitro")
                            {
                                // Every variant maps a merged waybill to its combine number
                                // (FCOMBINENO) instead of its own FID, so merged waybills report
                                // the tracks of the combined record. This variant looks back 183
                                // days and does not match on FMARKS.
                                queryWaybillSql = @"select case when isnull(FCOMBINENO,'')<>'' then  FCOMBINENO else FID end as FID from T_SAL_WAYBILL where  DateDiff(dd,FCREATEDATE,getdate())<=183 and (FNUMBER =@TrackKeywords or FCUSTNUMER=@TrackKeywords or  FTRACKNO=@TrackKeywords or CONVERT(varchar,FId)=@TrackKeywords )";
                            }
                            else if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && (userSession.LoginCompany == "symelia" || userSession.LoginCompany == "eltalin"))
                            {
                                // No age limit for these two companies. Newest first, so the 20/30
                                // cap below keeps the most recent waybills.
                                queryWaybillSql = @"select case when isnull(FCOMBINENO,'')<>'' then  FCOMBINENO else FID end as FID from T_SAL_WAYBILL where    (FNUMBER =@TrackKeywords or FCUSTNUMER=@TrackKeywords or  FTRACKNO=@TrackKeywords or FMARKS =@TrackKeywords  or CONVERT(varchar,FId)=@TrackKeywords ) order by FCREATEDATE desc";
                            }
                            else if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && (userSession.LoginCompany == "tormelix" || userSession.LoginCompany == "ETA" || userSession.LoginCompany == "lanrerio" || userSession.LoginCompany == "elnelor"))
                            {
                                // Looks back 365 days instead of the default 183 and also matches
                                // on the mark field.
                                queryWaybillSql = @"select case when isnull(FCOMBINENO,'')<>'' then  FCOMBINENO else FID end as FID from T_SAL_WAYBILL where  DateDiff(dd,FCREATEDATE,getdate())<=365 and (FNUMBER =@TrackKeywords or FCUSTNUMER=@TrackKeywords or  FTRACKNO=@TrackKeywords or FMARKS =@TrackKeywords  or CONVERT(varchar,FId)=@TrackKeywords )";
                            }
                            else if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "中运")
                            {
                                // This branch uses the same SQL text as the 365-day branch above,
                                // so this company also gets the one-year window and the match on
                                // marks.
                                queryWaybillSql = @"select case when isnull(FCOMBINENO,'')<>'' then  FCOMBINENO else FID end as FID from T_SAL_WAYBILL where  DateDiff(dd,FCREATEDATE,getdate())<=365 and (FNUMBER =@TrackKeywords or FCUSTNUMER=@TrackKeywords or  FTRACKNO=@TrackKeywords or FMARKS =@TrackKeywords  or CONVERT(varchar,FId)=@TrackKeywords )";
                            }
                            else if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "obredex")
                            {
                                // Also selects the raw FID as WaybillId, plus marks and number.
                                // Both ids go into lstOrder, so a merged waybill is searched under
                                // its combine id and its own id.
                                queryWaybillSql = @"select case when isnull(FCOMBINENO,'')<>'' then  FCOMBINENO else FID end as FID,FMARKS,FNUMBER,FID WaybillId from T_SAL_WAYBILL where  DateDiff(dd,FCREATEDATE,getdate())<=183 and (FNUMBER =@TrackKeywords or FCUSTNUMER=@TrackKeywords or  FTRACKNO=@TrackKeywords or FMARKS =@TrackKeywords  or CONVERT(varchar,FId)=@TrackKeywords )";
                                // Rows are read as dynamic so that the FID, WaybillId, FMARKS and
                                // FNUMBER columns can be read by name here and again after the try
                                // block.
                                lstPalletNumbers = conn.Query<object>(queryWaybillSql, v_SupportTrackModel).ToList();
                                // Dapper's Query returns a list, not null, so this check comes
                                // down to the row count. When no row matches, lstOrder stays null.
                                // The plain query further down then runs the same SQL, finds no
                                // ids again and leads into the express fallback.
                                if (lstPalletNumbers != null && lstPalletNumbers.Count > 0)
                                {
                                    lstOrder = new List<string>();
                                    // Example: a merged waybill with FID 1001 and combine number
                                    // 900 adds '900' and then '1001'. An unmerged waybill with FID
                                    // 1002 adds '1002' twice, because both columns carry the same
                                    // id. Duplicates do no harm in the later IN clauses, but they
                                    // count toward the 20/30 cap below.
                                    foreach (dynamic row in lstPalletNumbers)
                                    {
                                        // A row whose combine/FID value is empty is skipped
                                        // entirely, including its WaybillId.
                                        string id1 = row.FID != null ? Convert.ToString(row.FID) : "";
                                        if (!string.IsNullOrEmpty(id1))
                                        {
                                            lstOrder.Add(id1);
                                            // Convert.ToString on the dynamic column turns the id
                                            // into decimal text, the same form the string id lists
                                            // use everywhere else in the method.
                                            string waybillId = row.WaybillId != null ? Convert.ToString(row.WaybillId) : "";
                                            if (!string.IsNullOrEmpty(waybillId))
                                            {
                                                lstOrder.Add(waybillId);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Default for every other company: 183-day window, matching on
                                // number, customer number, track number, marks or the id as text.
                                queryWaybillSql = @"select case when isnull(FCOMBINENO,'')<>'' then  FCOMBINENO else FID end as FID from T_SAL_WAYBILL where  DateDiff(dd,FCREATEDATE,getdate())<=183 and (FNUMBER =@TrackKeywords or FCUSTNUMER=@TrackKeywords or  FTRACKNO=@TrackKeywords or FMARKS =@TrackKeywords  or CONVERT(varchar,FId)=@TrackKeywords )";
                            }
                            // Only the obredex branch assigns lstOrder before this point. If that
                            // branch found no rows, lstOrder is still null and the plain query
                            // runs here, and then the express fallback below can run.
                            if (lstOrder == null)
                            {
                                // Query<string> takes the first column of each row as text, and
                                // the model object supplies the @TrackKeywords parameter. For the
                                // branch that selects several columns, only the combine-or-FID
                                // column ends up in the list.
                                lstOrder = conn.Query<string>(queryWaybillSql, v_SupportTrackModel).ToList();
                            }
                            // Fallback when nothing matched directly: the keyword is treated as a
                            // delivery express number and mapped back to waybills created within
                            // the last 93 days.
                            if (lstOrder == null || lstOrder.Count < 1)
                            {
                                // Unlike the main lookups, this query returns the raw FID and does
                                // not map merged waybills to their combine number. The WHERE on
                                // b.FEXPRESSNO makes the left join act like an inner join, so only
                                // express rows linked to a delivery-express record can match the
                                // keyword.
                                queryWaybillSql = @"select FID  from T_SAL_WAYBILL where  DateDiff(dd,FCREATEDATE,getdate())<=93 " +
                                " and FID in (select FWAYBILLID from T_SAL_WAYBILL_E a left join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID=b.FID " +
                                "   where b.FEXPRESSNO=@TrackKeywords)";
                                lstOrder = conn.Query<string>(queryWaybillSql, v_SupportTrackModel).ToList();
                            }

                            // Once more than 20 ids are found, the list is cut to its first 30.
                            // Lists of 21 to 30 ids therefore stay whole.
                            if (lstOrder != null && lstOrder.Count > 20)
                            {
                                // Only one of the lookup queries orders its rows, newest first.
                                // For the others, which ids survive the cut depends on the row
                                // order the database returns.
                                lstOrder = lstOrder.Take(30).ToList();
                            }
                        }
                        // Labels spliced into the English container text for the sailing and
                        // arrival dates. One company gets short ETD/ETA labels instead.
                        string StartdateAndEstimatedArrivalDateTitle = "Estimated sailing date:";
                        // Both label variables are interpolated into TrackContent_kcrq below, so
                        // they end up inside the SQL text. The Chinese labels next to them in the
                        // same expressions are fixed and this switch does not change them.
                        string EstimatedArrivalDateTitle = "ESTIMATED ARRIVAL DATE:";
                        // The switch compares the login company exactly. Unlike the substring
                        // tests elsewhere in the method, only an identical value picks the short
                        // labels.
                        switch (userSession.LoginCompany)
                        {
                            case "Quasadex":
                                StartdateAndEstimatedArrivalDateTitle = "ETD ";
                                EstimatedArrivalDateTitle = "ETA ";
                                break;
                            default:
                                break;
                        }
                        // Adds the estimated sailing and arrival dates only for the support code
                        // WCZG. Dates on or before 1990-01-01 are treated as unset and give an
                        // empty string. Style 23 renders yyyy-mm-dd. Example: ',ETD 2024-05-01'.
                        string TrackContent_kcrq = $@" case when d.FNUMBER='WCZG' and b.FSTARTDATE>'1990-01-01' then ',预计开船日期:'+Convert(varchar(50),b.FSTARTDATE,23) else '' end   kcrq,
	                     case when d.FNUMBER='WCZG' and b.FSTARTDATE>'1990-01-01' then ',{StartdateAndEstimatedArrivalDateTitle}'+Convert(varchar(50),b.FSTARTDATE,23) else '' end   kcrq_en,
	                     case when d.FNUMBER='WCZG' and b.FESTIMATEDARRIVALDATE>'1990-01-01' then ',预计到港日期:'+Convert(varchar(50),b.FESTIMATEDARRIVALDATE,23) else '' end   yjdgrq ,
                         case when d.FNUMBER='WCZG' and b.FESTIMATEDARRIVALDATE>'1990-01-01' then ',{EstimatedArrivalDateTitle}'+Convert(varchar(50),b.FESTIMATEDARRIVALDATE,23) else '' end   yjdgrq_en";
                        // GH and GH_EN are SQL fragments, not values. They stay empty unless the
                        // substring test below matches. They are then spliced after the Location
                        // part of the container Name and Ename expressions in both query forms.
                        string GH = "";
                        string GH_EN = "";
                        // This company gets the four date columns as empty literals, so the outer
                        // select still finds every column it concatenates.
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "jalvera")
                        {
                            TrackContent_kcrq = "'' kcrq, '' kcrq_en,'' yjdgrq ,'' yjdgrq_en";
                        }
                        // LastIndexOf here is a substring search: any company name that is a
                        // substring of this list gets the container number appended to both the
                        // Chinese and English container track texts.
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && ",jalvera,vellazo,大马物流,symelia,eltalin,obredex".LastIndexOf(userSession.LoginCompany) > -1)
                        {
                            // isnull stops a container without an inside number from making the
                            // whole expression null, and the fragment then appends just a comma.
                            // Example: Ename 'Departed ', no date labels and Location 'Port' give
                            // 'Departed ,Port,Container No.C1' for inside number C1, or 'Departed
                            // ,Port,' when it is null.
                            GH = "+','+isnull(GH,'') ";
                            GH_EN = "+','+isnull(GH_EN,'') ";
                        }
                        // Roma variant: English names come from FCODE instead of FENAME,
                        // containers are joined through T_SAL_CONTAINER_W instead of the
                        // statistics table, and ThTrackName is returned instead of ExpressNO.
                        if (v_SupportTrackModel.MethodTypeName == "Roma")
                        {
                            // This form, chosen by MethodTypeName, keeps the same column aliases
                            // as the normal form so Dapper maps both alike. It builds English
                            // names from FCODE, returns ThTrackName instead of ExpressNO, and
                            // gives an empty WaybillId in every branch but the first. Its first
                            // branch has no which_test_condition_datetime guard, so only the
                            // container-branch guard applies.
                            queryWaybillSql = $@"select b.FNUMBER TrackCode,a.FId as Id, c.FNUMBER as Number,c.FMARKS as Marks,f.FInsideNO as InsideNO,'' FAVIATIONMAINNO
                    ,a.FCREATEDATE as CreateDate,b.FCODE +' '+a.FREMARKS+' '+' '+b.FREMARKS as TrackEnName,
                     b.FNAME+(case when a.FREMARKS='' then '' else ' '+a.FREMARKS end)+','+b.FREMARKS as TrackName,
                     b.FREMARKS as Location,'y' as TrackType,a.FTRackId TrackId ,a.FWAYBILLID WaybillId,c.FQTY as QTY,w.FNAME CreaterName,c.FGOODSNAME as GoodsName
                      ,b.FCODE Code,
                        b.FTYPE as ThTrackName
                      from T_SAL_WAYBILL_T a
                      inner join T_BD_SUPPORTINFO b on a.FTRACKID=b.FID 
                      inner join T_SAL_WAYBILL c on a.FWAYBILLID=c.FID 
		              left join T_SAL_CONTAINER_W d on d.FWAYBILLID=c.FID
					  left join T_SAL_CONTAINER f on f.FID=d.FCONTAINERID
                      left join T_BD_STAFF w on w.FID=a.FCREATERID
                      where   a.FWAYBILLID in @lstOrder 
                      union all 
                      select a.FREMARKS TrackCode, a.FId as Id, c.FNUMBER as Number,c.FMARKS as Marks,f.FInsideNO as InsideNO,'' FAVIATIONMAINNO,a.FCREATEDATE as CreateDate,isnull(h.FCODE,a.FTrackName) TrackEnName,a.FTrackName TrackName,
                      a.FLocation as Location,'y' as TrackType  ,a.FTRackId TrackId ,'' WaybillId,c.FQTY as QTY,w.FNAME CreaterName,c.FGOODSNAME as GoodsName
                        ,'' Code,h.FTYPE as ThTrackName
                      from T_SAL_WAYBILL_T a  inner join T_SAL_WAYBILL c on a.FWAYBILLID=c.FID 
                      left join T_SAL_CONTAINER_W d on d.FWAYBILLID=c.FID
					  left join T_SAL_CONTAINER f on f.FID=d.FCONTAINERID        
                      left join T_BD_STAFF w on w.FID=a.FCREATERID
                      left join T_BD_SUPPORTINFO h on  a.FTRACKID=h.FID
                      where a.FWAYBILLID in @lstOrder and (a.FREMARKS='17Track' or a.FREMARKS='DGJLX')
                      union all 
                      select ''TrackCode, a.FId as Id, c.FNUMBER as Number,c.FMARKS as Marks,f.FInsideNO as InsideNO,'' FAVIATIONMAINNO,a.FCREATEDATE as CreateDate,isnull(h.FCODE,a.FTrackName) TrackEnName,a.FTrackName TrackName,
                      a.FLocation as Location,'y' as TrackType  ,a.FTRackId TrackId ,'' WaybillId,c.FQTY as QTY,w.FNAME CreaterName,c.FGOODSNAME as GoodsName
                        ,'' Code,h.FTYPE as ThTrackName
                      from T_SAL_WAYBILL_T a  inner join T_SAL_WAYBILL c on a.FWAYBILLID=c.FID 
                      left join T_SAL_CONTAINER_W d on d.FWAYBILLID=c.FID
					  left join T_SAL_CONTAINER f on f.FID=d.FCONTAINERID      
                      left join T_BD_STAFF w on w.FID=a.FCREATERID
                      left join T_BD_SUPPORTINFO h on a.FTRACKID=h.FID
                      where a.FWAYBILLID in @lstOrder and a.FREMARKS='Ninjavan'
                      union all
                      select d.FNUMBER TrackCode, c.FID Id, e.FNUMBER as Number,e.FMARKS as Marks,null as InsideNo,b.FAVIATIONMAINNO,c.FCREATEDATE Createdate,
                      d.FCODE Ename,
                      d.FNAME Name,d.FREMARKS Location,'h' TrackType,'' TrackId ,'' WaybillId,e.FQTY as QTY,'' CreaterName,e.FGOODSNAME as GoodsName  
                        ,d.FCODE Code,d.FTYPE as ThTrackName
                        from T_SAL_SHIPPING_W  a left join T_SAL_SHIPPING  b on a.FSHIPPINGID=b.FID
	                  inner join T_SAL_SHIPPING_T c on b.FID=c.FSHIPPINGID
	                  inner join T_BD_SUPPORTINFO d on c.FTRACKID=d.FID 
                      left join T_SAL_WAYBILL e on e.FID=a.FWAYBILLID
                      where a.FWAYBILLID in @lstOrder
                      union all
                      select tb.Number TrackCode, Id as Id, Number as Number,Marks as Marks,FINSIDENO as InsideNo,'' FAVIATIONMAINNO,Createdate,
                      isnull(EName,'')+isnull(kcrq_en,'')+isnull(yjdgrq_en,'')+','+isnull(Location,''){GH_EN} as Ename,
                      isnull(Name,'')+isnull(kcrq,'')+isnull(yjdgrq,'')+','+isnull(Location,''){GH} as Name,
                      Location,'g' TrackType, TrackId ,'' WaybillId,QTY , CreaterName, GoodsName , Code, 
                        ThTrackName from 
                      (
	                     select c.FId as Id, e.FNumber as Number, c.FCREATEDATE as Createdate,e.FMARKS Marks,
	                     d.FCODE+' '+ISNULL(FEnREMARKS, '')  as Ename,
	                     d.FNAME+' '+c.FREMARKS  as Name,
	                     d.FREMARKS as Location,
	                     b.FINSIDENO,
                         e.FQTY as QTY,e.FGOODSNAME as GoodsName,
	                     '柜号'+b.FINSIDENO as GH,
                         d.FCODE Code,f.FNAME CreaterName,
                         'Container No.'+b.FINSIDENO as GH_EN,
	                     {TrackContent_kcrq}
                         ,c.FTRackId TrackId ,d.FTYPE+' '+ISNULL(FEnREMARKS, '')  as ThTrackName
	                     from T_SAL_CONTAINER_W  a 
                         left join T_SAL_CONTAINER  b on a.FCONTAINERID=b.FID
	                     inner join T_SAL_CONTAINER_T c on b.FID=c.FCONTAINERID
	                     inner join T_BD_SUPPORTINFO d on c.FTRACKID=d.FID 
                         left join T_SAL_WAYBILL e on e.FID=a.FWAYBILLID
		                 left join T_BD_STAFF f on f.FID=c.FCREATERID
	                     where a.FWAYBILLID in @lstOrder 
                     ) as tb  {which_test_condition}  order by  Number desc ,InsideNo,Createdate desc";
                        }
                        else
                        {
                            // Five sources joined with UNION ALL. Track types: 'y' = waybill
                            // tracks (support-info based, 17Track/DGJLX, Ninjavan), 'h' =
                            // shipping/flight tracks, 'g' = container tracks. Column order must
                            // stay aligned across all branches.
                            queryWaybillSql = $@"select b.FNUMBER TrackCode,a.FId as Id, c.FNUMBER as Number,c.FMARKS as Marks,f.FInsideNO as InsideNO,'' FAVIATIONMAINNO
                    ,a.FCREATEDATE as CreateDate,b.FENAME +' '+a.FREMARKS+' '+' '+b.FREMARKS as TrackEnName,
                     b.FNAME+(case when a.FREMARKS='' then '' else ' '+a.FREMARKS end)+','+b.FREMARKS as TrackName,
                     b.FREMARKS as Location,'y' as TrackType,a.FTRackId TrackId ,a.FWAYBILLID WaybillId,c.FQTY as QTY,w.FNAME CreaterName,c.FGOODSNAME as GoodsName
                      ,b.FCODE Code,c.FDELIVERYEXPRESSNO ExpressNO
                      from T_SAL_WAYBILL_T a
                      inner join T_BD_SUPPORTINFO b on a.FTRACKID=b.FID 
                      inner join T_SAL_WAYBILL c on a.FWAYBILLID=c.FID 
		             -- left join T_SAL_CONTAINER_W d on d.FWAYBILLID=c.FID
					 -- left join T_SAL_CONTAINER f on f.FID=d.FCONTAINERID
                    left join T_SAL_WAYBILL_STATISTICS d on d.FWAYBILLID=c.FID
					  left join T_SAL_CONTAINER f on f.FID=d.FCONTAINERID_MAX
                      left join T_BD_STAFF w on w.FID=a.FCREATERID
                      where   a.FWAYBILLID in @lstOrder {which_test_condition_datetime}
                      union all 
                      select a.FREMARKS TrackCode, a.FId as Id, c.FNUMBER as Number,c.FMARKS as Marks,f.FInsideNO as InsideNO,'' FAVIATIONMAINNO,a.FCREATEDATE as CreateDate,isnull(a.FTrackEnName,a.FTrackName) TrackEnName,a.FTrackName TrackName,
                      a.FLocation as Location,'y' as TrackType  ,a.FTRackId TrackId ,c.FID WaybillId,c.FQTY as QTY,w.FNAME CreaterName,c.FGOODSNAME as GoodsName
                        ,'' Code,c.FDELIVERYEXPRESSNO ExpressNO
                      from T_SAL_WAYBILL_T a  inner join T_SAL_WAYBILL c on a.FWAYBILLID=c.FID 
                      --left join T_SAL_CONTAINER_W d on d.FWAYBILLID=c.FID
					  --left join T_SAL_CONTAINER f on f.FID=d.FCONTAINERID 
 left join T_SAL_WAYBILL_STATISTICS d on d.FWAYBILLID=c.FID
					  left join T_SAL_CONTAINER f on f.FID=d.FCONTAINERID_MAX
                      left join T_BD_STAFF w on w.FID=a.FCREATERID
                      left join T_BD_SUPPORTINFO h on  a.FTRACKID=h.FID
                      where a.FWAYBILLID in @lstOrder and (a.FREMARKS='17Track' or a.FREMARKS='DGJLX')
                      union all 
                      select ''TrackCode, a.FId as Id, c.FNUMBER as Number,c.FMARKS as Marks,f.FInsideNO as InsideNO,'' FAVIATIONMAINNO,a.FCREATEDATE as CreateDate,isnull(a.FTrackEnName,a.FTrackName) TrackEnName,a.FTrackName TrackName,
                      a.FLocation as Location,'y' as TrackType  ,a.FTRackId TrackId ,c.FID WaybillId,c.FQTY as QTY,w.FNAME CreaterName,c.FGOODSNAME as GoodsName
                        ,'' Code,c.FDELIVERYEXPRESSNO ExpressNO
                      from T_SAL_WAYBILL_T a  inner join T_SAL_WAYBILL c on a.FWAYBILLID=c.FID 
                      --left join T_SAL_CONTAINER_W d on d.FWAYBILLID=c.FID
					  --left join T_SAL_CONTAINER f on f.FID=d.FCONTAINERID   
                      left join T_SAL_WAYBILL_STATISTICS d on d.FWAYBILLID=c.FID
					  left join T_SAL_CONTAINER f on f.FID=d.FCONTAINERID_MAX
                      left join T_BD_STAFF w on w.FID=a.FCREATERID
                      left join T_BD_SUPPORTINFO h on a.FTRACKID=h.FID
                      where a.FWAYBILLID in @lstOrder and a.FREMARKS='Ninjavan'
                      union all
                      select d.FNUMBER TrackCode, c.FID Id, e.FNUMBER as Number,e.FMARKS as Marks,null as InsideNo,b.FAVIATIONMAINNO,c.FCREATEDATE Createdate,
                      d.FENAME Ename,
                      d.FNAME Name,d.FREMARKS Location,'h' TrackType,'' TrackId ,e.FID WaybillId,e.FQTY as QTY,'' CreaterName,e.FGOODSNAME as GoodsName  
                        ,d.FCODE Code,e.FDELIVERYEXPRESSNO ExpressNO
                        from T_SAL_SHIPPING_W  a left join T_SAL_SHIPPING  b on a.FSHIPPINGID=b.FID
	                  inner join T_SAL_SHIPPING_T c on b.FID=c.FSHIPPINGID
	                  inner join T_BD_SUPPORTINFO d on c.FTRACKID=d.FID 
                      left join T_SAL_WAYBILL e on e.FID=a.FWAYBILLID
                      where a.FWAYBILLID in @lstOrder
                      union all
                      select tb.Number TrackCode, Id as Id, Number as Number,Marks as Marks,FINSIDENO as InsideNo,'' FAVIATIONMAINNO,Createdate,
                      isnull(EName,'')+isnull(kcrq_en,'')+isnull(yjdgrq_en,'')+','+isnull(Location,''){GH_EN} as Ename,
                      isnull(Name,'')+isnull(kcrq,'')+isnull(yjdgrq,'')+','+isnull(Location,''){GH} as Name,
                      Location,'g' TrackType, TrackId , WaybillId,QTY , CreaterName, GoodsName , Code, ExpressNO from 
                      (
	                     select c.FId as Id, e.FNumber as Number, c.FCREATEDATE as Createdate,e.FMARKS Marks,
	                     d.FENAME+' '+ISNULL(c.FEnREMARKS, '')  as Ename,
	                     d.FNAME+' '+c.FREMARKS  as Name,
	                     d.FREMARKS as Location,
	                     b.FINSIDENO,e.FID WaybillId,
                         e.FQTY as QTY,e.FGOODSNAME as GoodsName,
	                     '柜号'+b.FINSIDENO as GH,
                         d.FCODE Code,f.FNAME CreaterName,
                         'Container No.'+b.FINSIDENO as GH_EN,
	                     {TrackContent_kcrq}
                         ,c.FTRackId TrackId ,d.FTYPE,e.FDELIVERYEXPRESSNO ExpressNO
	                     from T_SAL_CONTAINER_W  a left join T_SAL_CONTAINER  b on a.FCONTAINERID=b.FID
	                     inner join T_SAL_CONTAINER_T c on b.FID=c.FCONTAINERID
	                     inner join T_BD_SUPPORTINFO d on c.FTRACKID=d.FID 
                         left join T_SAL_WAYBILL e on e.FID=a.FWAYBILLID
		                 left join T_BD_STAFF f on f.FID=c.FCREATERID
	                     where a.FWAYBILLID in @lstOrder 
                     ) as tb  {which_test_condition}  order by  Number desc ,InsideNo,Createdate desc";
                        }

                        // Dapper expands @lstOrder into an IN list. The ORDER BY gives waybill
                        // number descending, then container number, then newest event first,
                        // before SortlstReturn re-sorts at the end.
                        lstTrackModel = conn.Query<V_SupportTrackModel>(queryWaybillSql, new { lstOrder }).ToList();

                        #region 订单轨迹隐藏Onetouch

                        // The shipping method is looked up by the raw keyword as FNUMBER. When the
                        // caller passed waybill ids without a matching keyword, no row is found.
                        if (userSession.LoginCompany.Contains("syterex"))
                        {
                            // 查询运输方式
                            string shippingMethodSql = @"SELECT FShippingMethodId FROM T_SAL_WAYBILL WHERE FNUMBER = @TrackKeywords";
                            // QueryFirstOrDefault<long> returns 0 rather than null when there is
                            // no row, so the check below only passes for an actual method id of
                            // 16.
                            long? shippingMethodId = conn.QueryFirstOrDefault<long>(shippingMethodSql, new { v_SupportTrackModel.TrackKeywords });

                            // 只有当运输方式为16时才进行过滤
                            if (shippingMethodId.HasValue && shippingMethodId == 16)
                            {
                                // 过滤Onetouch的轨迹
                                lstTrackModel.RemoveAll(x => x.TrackId == 42);
                            }
                        }

                        #endregion

                        // The post-processing below needs stored events. When the query returned
                        // none, the else-if after this block may fetch the whole list from an
                        // external service instead. In either case the carrier regions further
                        // down still run.
                        if (lstTrackModel != null && lstTrackModel.Count > 0)
                        {
                            // Removes events dated later than now in memory. An empty date keeps
                            // the event, and DateTime.Parse throws on any text it cannot read.
                            if (which_test_condition.Contains("CreateDate <=getdate()"))
                            {
                                // 过滤掉轨迹时间大于当前时间的轨迹
                                lstTrackModel = lstTrackModel.Where(s =>
                                {
                                    if (string.IsNullOrEmpty(s.CreateDate)) return true;
                                    DateTime eventDate = DateTime.Parse(s.CreateDate);
                                    if (eventDate > DateTime.Now)
                                    {
                                        return false;
                                    }
                                    return true;
                                }).ToList();
                            }
                            //商壹单号特殊处理
                            if (userSession.LoginCompany.Equals("ETA", StringComparison.OrdinalIgnoreCase))
                            {
                                // One extra query runs for each container event. Events of the
                                // other types keep their names unchanged.
                                foreach (V_SupportTrackModel trackModel in lstTrackModel)
                                {
                                    //商壹单号特殊处理
                                    if (trackModel.TrackType.Equals("g", StringComparison.OrdinalIgnoreCase))
                                    {
                                        #region 获取商一单号

                                        // c.Fid is the container track row id, which the container
                                        // branch of the main query exposes as Id. That is why each
                                        // event's Id is bound to @Id.
                                        string queryJObKyWaybillSql = @"select fjobno from T_SAL_CONTAINER b
                                    inner join T_SAL_CONTAINER_T c on b.FID = c.FCONTAINERID where c.Fid = @Id ";
                                        string jobno = conn.QueryFirstOrDefault<string>(queryJObKyWaybillSql, new { trackModel.Id });
                                        // When no job number is found, the track name is left
                                        // unchanged.
                                        if (!jobno.IsEmpty())
                                        {
                                            // Example: job number J7 and track name 'Loaded,Port'
                                            // give 'J7,Loaded,Port'. Only TrackName changes, and
                                            // TrackEnName keeps its text.
                                            trackModel.TrackName = jobno + "," + trackModel.TrackName;
                                        }

                                        #endregion
                                    }

                                }
                            }
                            #region 快递件数
                            // Attaches the express piece count per waybill. The comparison of the
                            // dynamic FWAYBILLID with WayBillId is done at runtime, and events
                            // with no statistics row keep their ExpressQTY unchanged.
                            if (userSession.LoginCompany.Contains("lanrerio"))
                            {
                                // One statistics row is read for each waybill in lstOrder, with
                                // Dapper expanding the list into the IN clause. The ids are the
                                // searched ids, so a merged waybill is looked up under its combine
                                // number.
                                string Estimated_admission_date_sql = $@"
                                select 
                                    FWAYBILLID, 
                                    FExpressQTY  as ExpressQTY
                                from 
                                    T_SAL_WAYBILL_STATISTICS
                                where 
                                    FWAYBILLID in @lstOrder";
                                // The rows are kept as dynamic objects so that FWAYBILLID and
                                // ExpressQTY can be read by name in the loop below.
                                List<dynamic> Estimated_admission_info = conn.Query<object>(Estimated_admission_date_sql, new { lstOrder }).ToList();
                                foreach (V_SupportTrackModel track in lstTrackModel)
                                {
                                    // FirstOrDefault takes the first statistics row for the
                                    // waybill, so any further rows for the same id are ignored.
                                    dynamic era = Estimated_admission_info.FirstOrDefault(q => q.FWAYBILLID == track.WayBillId);
                                    if (era != null)
                                    {
                                        // ExpressQTY is stored as text. A present count becomes
                                        // its ToString form, and a null count stays null rather
                                        // than becoming an empty string.
                                        track.ExpressQTY = era?.ExpressQTY == null ? null : era?.ExpressQTY.ToString();
                                    }

                                }
                            }
                            #endregion

                            #region 轨迹查询只保留186天内记录
                            // For customer-side queries (IsCustomerSelect == 0) only, events older
                            // than 186 days are dropped. Undated events are kept.
                            if (userSession.LoginCompany.Contains("prineza") && v_SupportTrackModel.IsCustomerSelect != null && v_SupportTrackModel.IsCustomerSelect == 0)
                            {
                                lstTrackModel = lstTrackModel.Where(s =>
                                {
                                    if (string.IsNullOrEmpty(s.CreateDate)) return true;
                                    // DateTime.Parse reads CreateDate with the current culture, so
                                    // the text form of the date coming from the database must be
                                    // one that culture accepts.
                                    DateTime eventDate = DateTime.Parse(s.CreateDate);
                                    DateTime nowDate = DateTime.Now;
                                    // Example: an event 186.5 days old gives TotalDays 186.5 and
                                    // is dropped. One exactly 186 days old gives 186.0 and is
                                    // kept, because the bound is inclusive.
                                    if ((nowDate - eventDate).TotalDays <= 186)
                                    {
                                        return true;
                                    }
                                    return false;
                                }).ToList();
                            }
                            #endregion

                            // For requests from the tracking platform, this company is shown only
                            // DGJLX and last-mile events, plus synthetic "created" and
                            // "restocking" events built from the waybill dates.
                            if (!string.IsNullOrWhiteSpace(v_SupportTrackModel.platform) && v_SupportTrackModel.platform.Contains("https://tracking.example") && userSession.LoginCompany == "大管家")
                            {
                                // Takes the number of the first event that has one. If no event
                                // has a number, FirstOrDefault returns null and .Number throws.
                                string Number = lstTrackModel.Where(w => !string.IsNullOrWhiteSpace(w.Number)).FirstOrDefault().Number;
                                if (!string.IsNullOrWhiteSpace(Number))
                                {
                                    #region
                                    // Style 20 gives 'yyyy-mm-dd hh:mi:ss', the same text form the
                                    // other CreateDate values take.
                                    string getWayBillTimeSql = " select Convert(nvarchar,FCREATEDATE,20) CreateDate,Convert(nvarchar,FPACKEDDATE,20) PackedDate from T_SAL_WAYBILL where FNUMBER=@Number;";
                                    // The waybill is looked up by its number. When several
                                    // waybills share that number, the first row returned supplies
                                    // both dates.
                                    WayBillModel create_order_time = conn.QueryFirstOrDefault<WayBillModel>(getWayBillTimeSql, new { Number });
                                    string create_order_time_str = create_order_time != null && !string.IsNullOrWhiteSpace(create_order_time.CreateDate) ? create_order_time.CreateDate : "";
                                    if (!string.IsNullOrWhiteSpace(create_order_time_str))
                                    {
                                        V_SupportTrackModel createTrackModel = new V_SupportTrackModel();
                                        createTrackModel.TrackEnName = "Order created".ToUpper();
                                        createTrackModel.TrackName = "Order created".ToUpper();
                                        createTrackModel.Remarks = "";
                                        createTrackModel.CreateDate = create_order_time_str;
                                        // Number, Marks and QTY come from lstTrackModel[0], the
                                        // first event in query order. That need not be the event
                                        // the Number variable was taken from.
                                        createTrackModel.Number = lstTrackModel[0].Number;
                                        createTrackModel.Marks = lstTrackModel[0].Marks;
                                        createTrackModel.QTY = lstTrackModel[0].QTY;
                                        // The code '尾程' marks the synthetic event, so the filter
                                        // below keeps it.
                                        createTrackModel.Code = "尾程";
                                        // The synthetic event has no TrackCode, so it survives the
                                        // filter below only through its Code. It is appended after
                                        // the stored events.
                                        lstTrackModel.Add(createTrackModel);
                                    }

                                    // Reads PackedDate from the same row. This assumes the waybill
                                    // query above returned a row.
                                    string restock_time_str = create_order_time.PackedDate != null && !string.IsNullOrWhiteSpace(create_order_time.PackedDate) ? create_order_time.PackedDate : "";
                                    if (!string.IsNullOrWhiteSpace(restock_time_str))
                                    {
                                        V_SupportTrackModel restockTrackModel = new V_SupportTrackModel();
                                        restockTrackModel.TrackEnName = "Restocking in progress".ToUpper();
                                        restockTrackModel.TrackName = "Restocking in progress".ToUpper();
                                        restockTrackModel.Remarks = "";
                                        // The packed date comes from the same query row as the
                                        // creation date, so both synthetic events describe the
                                        // same waybill.
                                        restockTrackModel.CreateDate = restock_time_str;
                                        restockTrackModel.Code = "尾程";
                                        restockTrackModel.Number = lstTrackModel[0].Number;
                                        restockTrackModel.Marks = lstTrackModel[0].Marks;
                                        restockTrackModel.QTY = lstTrackModel[0].QTY;
                                        lstTrackModel.Add(restockTrackModel);
                                    }
                                    #endregion
                                }

                                // The kept events go into a new list instead of being removed in
                                // place, so the loop can read lstTrackModel while the result is
                                // built.
                                List<V_SupportTrackModel> lstModel = new List<V_SupportTrackModel>();
                                foreach (var let in lstTrackModel)
                                {
                                    // && binds tighter than ||, so an event is kept if it is a
                                    // DGJLX track or has the last-mile code.
                                    if (!string.IsNullOrWhiteSpace(let.TrackCode) && let.TrackCode == "DGJLX" || !string.IsNullOrWhiteSpace(let.Code) && let.Code == "尾程")
                                    {
                                        lstModel.Add(let);
                                    }
                                }
                                // lstModel is created just above and is never null, so only the
                                // count matters here.
                                if (lstModel != null && lstModel.Count > 0)
                                {
                                    lstTrackModel = lstModel;
                                }
                                else
                                {
                                    // When nothing qualifies the result is emptied, not left
                                    // unfiltered.
                                    lstTrackModel = new List<V_SupportTrackModel>();
                                }
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(userSession.LoginCompany) && "Quasadex".LastIndexOf(userSession.LoginCompany) > -1)
                        {
                            //查询伟迪智高轨迹
                            string res = QueryWDWayBillTrack(v_SupportTrackModel.TrackKeywords);
                            // The external result replaces the (empty) list only when its "data"
                            // node is non-empty.
                            JObject jobject = JsonConvert.DeserializeObject<JObject>(res);
                            // The data node is turned back into JSON text and deserialised as a
                            // list of V_SupportTrackModel. The service's property names must line
                            // up with the model's for the fields to be filled.
                            if (jobject != null && !string.IsNullOrWhiteSpace(jobject["data"].ToString()))
                                lstTrackModel = JsonConvert.DeserializeObject<List<V_SupportTrackModel>>(jobject["data"].ToString());
                        }

                        #region 代打轨迹
                        // From here on, each region that finds a matching carrier channel returns
                        // early. Region order therefore decides which carrier wins when several
                        // match, and later regions never run.
                        if (userSession.LoginCompany == "tormelix")
                        {
                            // This company's stored events are discarded. Only the live tracks of
                            // the configured docking service are returned.
                            lstTrackModel = new List<V_SupportTrackModel>();
                            if (lstOrder == null || lstOrder.Count <= 0)
                            {
                                // Without resolved waybill ids this returns null rather than an
                                // empty list.
                                return null;
                            }
                            // This reads the number and carrier track number of one waybill. With
                            // several ids in lstOrder, the row used is whichever the database
                            // returns first.
                            queryWaybillSql = string.Format(@"select FNumber as Number,FTrackNO as TrackNO from T_SAL_WAYBILL WHERE FID in @lstOrder;"
                             );
                            // Only the first waybill of the list is used for the live lookup. The
                            // docking service is chosen by the first id.
                            WayBillModel wayBillModel = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            V_WayBillModel v_WayBillModel = new V_WayBillModel();
                            // The first id, as text, is parsed to long to build the model that
                            // GetService uses. Ids from the keyword lookups are numeric text, so a
                            // caller-supplied id must also be numeric or this throws.
                            v_WayBillModel.Id = long.Parse(lstOrder.FirstOrDefault()); ;
                            // The returned configuration decides the live source. Its Service name
                            // drives the switch, and its keys, token and URL feed the helpers.
                            DockingConfigurationModel dtc = DockingConfigurationDALHelper.GetService(v_WayBillModel, userSession);
                            // When no docking configuration exists, execution continues into the
                            // regions below with an empty list.
                            if (dtc != null)
                            {
                                List<string> lst = new List<string>();
                                List<V_SupportTrackModel> lstreturn = new List<V_SupportTrackModel>();
                                // Service names are compared exactly. A name with no case lands in
                                // default, lstreturn stays empty, and the region returns the empty
                                // list.
                                switch (dtc.Service)
                                {
                                    case "迈森":
                                        // Each service expects a different key: this one the
                                        // waybill number, most others the carrier track number.
                                        lst = new List<string> { wayBillModel.Number };
                                        lstreturn = MaiSenDALHelper.QueryTrack_MaiSen(dtc, lst, userSession);
                                        break;
                                    case "顺仓":
                                        lst = new List<string> { wayBillModel.TrackNO };
                                        lstreturn = DockingConfigurationPrintPushDALHelper.QueryJunChuanTrack_Docking(dtc, lst, userSession);
                                        break;
                                    case "佳邮":
                                        if (!string.IsNullOrWhiteSpace(wayBillModel.TrackNO))
                                        {
                                            // The track number goes into a new
                                            // JygjexpWayBillModel. The configuration supplies the
                                            // credentials, AppKey as code and AppToken as key.
                                            JygjexpWayBillModel jygjexpWayBillModel = new JygjexpWayBillModel() { TrackNo = wayBillModel.TrackNO };
                                            Model.JygjexpWayBill jygjexpWayBill = new Model.JygjexpWayBill()
                                            {
                                                code = dtc.AppKey,
                                                key = dtc.AppToken
                                            };
                                            lstreturn = JygjexpDALHelper.QueryJygjexpTrack(jygjexpWayBillModel, jygjexpWayBill, dtc);
                                        }
                                        break;
                                    case "易抵达":
                                        // This case reads the waybill again with channel-supplier
                                        // fields. Only a waybill on one of the four listed
                                        // supplier-code variants returns a row.
                                        queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo,b.SupplierCode,d.FCOMPANYNAME CompanyName,c.FNUMBER Number,
                                                               b.Account as ChannelAccount,b.Remark as ChannelRemark,b.Number as ChannelNumber
                                                               from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id  left join T_BD_COMPANY d on c.FCOMPANYID=d.FID
                                                               where  (b.SupplierCode ='Itdida' or b.SupplierCode ='ItdidaHxu' or b.SupplierCode ='ItdidaDxhy'or b.SupplierCode ='ItdidaYfa' )  and c.FID in @lstOrder  ");
                                        // The query filters on the supplier codes, so no row means
                                        // a null model here.
                                        ItdidaWayBillModel itdidaWayBillModel = conn.QueryFirstOrDefault<ItdidaWayBillModel>(queryWaybillSql, new { lstOrder });
                                        if (!string.IsNullOrWhiteSpace(itdidaWayBillModel.TrackNo))
                                        {
                                            lstreturn = ItdidaDALHelper.QueryItdidaTrack(itdidaWayBillModel, dtc);
                                        }
                                        break;
                                    case "华磊":
                                        // The query endpoint comes from the configuration's
                                        // QueryTrackUrl, not from the application settings.
                                        string Huale_url = dtc.QueryTrackUrl;
                                        if (!string.IsNullOrWhiteSpace(wayBillModel.TrackNO))
                                        {
                                            lstreturn = YellowDuckDALHelper.HuaLeiGetTrack(Huale_url, wayBillModel.TrackNO);
                                        }
                                        break;
                                    case "万里富":
                                        if (!string.IsNullOrWhiteSpace(wayBillModel.TrackNO))
                                        {
                                            lstreturn = WanLiFuDALHelper.WanLiFuTrack(wayBillModel.TrackNO, dtc);
                                        }
                                        break;
                                    case "百顺达":
                                        if (!string.IsNullOrWhiteSpace(wayBillModel.TrackNO))
                                        {
                                            // This case and the next one call the same helper with
                                            // the whole waybill model and the configuration.
                                            lstreturn = BsdexpDALHelper.QueryBsdexpTrack(wayBillModel, dtc);
                                        }
                                        break;
                                    case "德威":
                                        if (!string.IsNullOrWhiteSpace(wayBillModel.TrackNO))
                                        {
                                            lstreturn = BsdexpDALHelper.QueryBsdexpTrack(wayBillModel, dtc);
                                        }
                                        break;
                                    case "越个境":
                                        if (!string.IsNullOrWhiteSpace(wayBillModel.TrackNO))
                                        {
                                            // This case uses the helper of the earlier case, again
                                            // with the configured query URL.
                                            lstreturn = YellowDuckDALHelper.HuaLeiGetTrack(dtc.QueryTrackUrl, wayBillModel.TrackNO);
                                        }
                                        break;
                                    case "宇腾":
                                        if (!string.IsNullOrWhiteSpace(wayBillModel.TrackNO))
                                        {
                                            lstreturn = YuTengDALHelper.QueryYuTengTrack(wayBillModel.TrackNO, dtc);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                // A null or empty carrier result still returns the (empty) list.
                                if (lstreturn != null && lstreturn.Count > 0)
                                    lstTrackModel.AddRange(lstreturn);
                                // The live events are returned unsorted, without the SortlstReturn
                                // step that many later regions use.
                                return lstTrackModel;
                            }

                        }
                        #endregion

                        #region 对接轨迹
                        // Same pattern as the region above with a smaller set of services. Stored
                        // events are discarded in favour of the live tracks.
                        if (userSession.LoginCompany == "ellania")
                        {
                            // This region has the same shape as the one above. The stored events
                            // are dropped first, so only live events can be returned from here.
                            lstTrackModel = new List<V_SupportTrackModel>();
                            if (lstOrder == null || lstOrder.Count <= 0)
                            {
                                // As in the region above, a missing id list gives null rather than
                                // an empty list.
                                return null;
                            }
                            queryWaybillSql = string.Format(@"select FNumber as Number,FTrackNO as TrackNO from T_SAL_WAYBILL WHERE FID in @lstOrder;"
                             );
                            WayBillModel wayBillModel = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            V_WayBillModel v_WayBillModel = new V_WayBillModel();
                            // The same first-id rule applies as above: the first id is parsed to
                            // long to pick the docking configuration.
                            v_WayBillModel.Id = long.Parse(lstOrder.FirstOrDefault()); ;
                            DockingConfigurationModel dtc = DockingConfigurationDALHelper.GetService(v_WayBillModel, userSession);
                            if (dtc != null)
                            {
                                List<string> lst = new List<string>();
                                List<V_SupportTrackModel> lstreturn = new List<V_SupportTrackModel>();
                                // Only three service names are handled here. Any other name
                                // returns the empty list.
                                switch (dtc.Service)
                                {
                                    case "顺仓":
                                        lst = new List<string> { wayBillModel.TrackNO };
                                        lstreturn = DockingConfigurationPrintPushDALHelper.QueryJunChuanTrack_Docking(dtc, lst, userSession);
                                        break;
                                    case "佳邮":
                                        if (!string.IsNullOrWhiteSpace(wayBillModel.TrackNO))
                                        {
                                            JygjexpWayBillModel jygjexpWayBillModel = new JygjexpWayBillModel() { TrackNo = wayBillModel.TrackNO };
                                            Model.JygjexpWayBill jygjexpWayBill = new Model.JygjexpWayBill()
                                            {
                                                code = dtc.AppKey,
                                                key = dtc.AppToken
                                            };
                                            lstreturn = JygjexpDALHelper.QueryJygjexpTrack(jygjexpWayBillModel, jygjexpWayBill, dtc);
                                        }
                                        break;
                                    case "易抵达":
                                        queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo,b.SupplierCode,d.FCOMPANYNAME CompanyName,c.FNUMBER Number,
                                                               b.Account as ChannelAccount,b.Remark as ChannelRemark,b.Number as ChannelNumber
                                                               from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id  left join T_BD_COMPANY d on c.FCOMPANYID=d.FID
                                                               where  (b.SupplierCode ='Itdida' or b.SupplierCode ='ItdidaHxu' or b.SupplierCode ='ItdidaDxhy'or b.SupplierCode ='ItdidaYfa' )  and c.FID in @lstOrder  ");
                                        ItdidaWayBillModel itdidaWayBillModel = conn.QueryFirstOrDefault<ItdidaWayBillModel>(queryWaybillSql, new { lstOrder });
                                        if (!string.IsNullOrWhiteSpace(itdidaWayBillModel.TrackNo))
                                        {
                                            lstreturn = ItdidaDALHelper.QueryItdidaTrack(itdidaWayBillModel, dtc);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                if (lstreturn != null && lstreturn.Count > 0)
                                    lstTrackModel.AddRange(lstreturn);
                                // The live events are returned unsorted. With no configuration,
                                // control moves on to the regions below, because the else-if
                                // attached to this if is skipped once its company test has
                                // matched.
                                return lstTrackModel;
                            }

                        }
                        #endregion

                        #region 亚翔轨迹
                        else if (userSession.LoginCompany == "启跑线")
                        {
                            // This test is the else branch of the previous region's company check,
                            // so it runs only when that check failed. The WHERE on b.SupplierCode
                            // turns the left join into an inner one, so only a waybill on that
                            // supplier returns a row. The carrier regions below share this
                            // pattern.
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo,FNumber as Number from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id 
                                           where  b.SupplierCode='YaXiang'   and c.FID in @lstOrder  ");
                            WayBillModel wayBill = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            // A channel-supplier id above zero shows that the waybill uses this
                            // carrier channel. The same test guards every carrier region below.
                            if (wayBill != null && wayBill.ChannelSupplierId != null && wayBill.ChannelSupplierId > 0)
                            {
                                string combineNo = "";
                                if (lstTrackModel.Count > 0)
                                {
                                    // The first stored event's container number is passed along so
                                    // the carrier events can carry it.
                                    combineNo = lstTrackModel[0].InsideNO;
                                    // CombineNO carries the container number into the carrier
                                    // helper. It stays unset when there are no stored events.
                                    wayBill.CombineNO = combineNo;
                                }
                                // The helper receives the whole row, with the channel-supplier id,
                                // the track number, the waybill number and the container number
                                // set above.
                                List<V_SupportTrackModel> lst = YaXiangTrackDALHelper.GetTrack_YaXiang(wayBill);
                                if (lst != null && lst.Count > 0)
                                {
                                    lstTrackModel.AddRange(lst);
                                }
                                // Stored events and carrier events are returned together,
                                // unsorted.
                                return lstTrackModel;
                            }
                        }
                        #endregion

                        #region DHL轨迹

                        // DHL lookup. When the waybill uses DHL the method returns here, even if
                        // it has no track number.
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && (userSession.LoginCompany == "dalsalix" || userSession.LoginCompany == "obredex"))
                        {
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FNUMBER Number, FTrackNo as TrackNo,FCOMPANYID CompanyId from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id 
                                           where  b.SupplierCode='DHL'   and c.FID in @lstOrder  ");
                            // Company id is selected as well as number and track number, and the
                            // first matching row is used.
                            WayBillModel wayBill = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (wayBill != null && wayBill.ChannelSupplierId != null && wayBill.ChannelSupplierId > 0)
                            {
                                if (!string.IsNullOrWhiteSpace(wayBill.TrackNO))
                                {
                                    if (userSession.LoginCompany == "obredex" || userSession.LoginCompany == "dalsalix")
                                    {
                                        List<V_SupportTrackModel> TrackLst = new List<V_SupportTrackModel>();
                                        TrackLst = DHLDALHelper.QueryTrack(wayBill);
                                        // Before merging, the stored events are stripped of
                                        // container, marks, quantity and number and tagged with
                                        // the DHL track number.
                                        lstTrackModel.ForEach(e =>
                                        {
                                            e.InsideNO = null;
                                            e.TrackNo = wayBill.TrackNO;
                                            e.Marks = null;
                                            e.QTY = null;
                                            e.Number = null;
                                        });
                                        // The carrier events are appended after the stripped
                                        // stored events. Every stored event now carries the
                                        // carrier track number in place of its own number, marks,
                                        // quantity and container.
                                        lstTrackModel.AddRange(TrackLst);
                                    }
                                    else
                                    {
                                        lstTrackModel = DHLDALHelper.QueryTrack(wayBill);
                                    }
                                }
                                // Without a track number the stored events come back unchanged.
                                // The result is unsorted either way.
                                return lstTrackModel;
                            }

                        }
                        #endregion

                        #region 小时达轨迹
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && (userSession.LoginCompany == "lanrerio" || userSession.LoginCompany == "大管家"))
                        {
                            // Only ChannelSupplierId and TrackNo are read for this supplier.
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id 
                                           where  b.SupplierCode='InOneHour'   and c.FID in @lstOrder  ");
                            WayBillModel wayBill = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (wayBill != null && wayBill.ChannelSupplierId != null && wayBill.ChannelSupplierId > 0)
                            {
                                // Stored events are replaced. Without a track number the result is
                                // null.
                                lstTrackModel = null;
                                ///小时达轨迹
                                if (!string.IsNullOrWhiteSpace(wayBill.TrackNO))
                                {
                                    // The helper is given an empty second argument, where a later
                                    // region that uses the same helper passes a container number.
                                    lstTrackModel = InOneHourDALHelper.InOneHourTrack(wayBill.TrackNO, "");
                                }
                                // Returns the helper's list unsorted, or null when the track
                                // number was missing.
                                return lstTrackModel;
                            }
                        }
                        #endregion

                        #region NEX轨迹
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "大马物流")
                        {
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FNUMBER Number, FTrackNo as TrackNo,FCOMPANYID CompanyId,d.FCOMPANYNAME CompanyName,c.FMarks as Marks  from T_SAL_WAYBILL c 
                            left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id left join T_BD_COMPANY d on c.FCOMPANYID=d.FID
                                           where  b.SupplierCode='NEX'   and c.FID in @lstOrder  ");
                            // Marks is selected because carrier events are fetched only when it is
                            // present.
                            WayBillModel wayBill = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (wayBill != null && wayBill.ChannelSupplierId != null && wayBill.ChannelSupplierId > 0)
                            {
                                // Carrier events are added only when the waybill has a mark. The
                                // early return happens either way.
                                if (!string.IsNullOrWhiteSpace(wayBill.Marks))
                                {

                                    string combineNo = "";
                                    if (lstTrackModel != null && lstTrackModel.Count > 0)
                                    {
                                        // The container number of the first stored event is passed
                                        // to the helper as combineNo.
                                        combineNo = lstTrackModel[0].InsideNO;
                                    }
                                    List<V_SupportTrackModel> TrackLst = new List<V_SupportTrackModel>();
                                    // Appends to lstTrackModel directly, so a null list from the
                                    // SQL step is not expected here.
                                    TrackLst = JunChuanDALHelper.NEXTrack(wayBill, combineNo);
                                    // lstTrackModel is still the stored list here, so the carrier
                                    // events are appended to it and the method returns them
                                    // together, unsorted.
                                    lstTrackModel.AddRange(TrackLst);

                                }
                                return lstTrackModel;
                            }

                        }
                        #endregion

                        #region XINHONG等自有轨迹
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && (userSession.LoginCompany == "eltalin" || userSession.LoginCompany == "syterex"))
                        {
                            // Supplier code and channel account are selected too, so the helper
                            // can tell the four qualifying suppliers apart.
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FNUMBER Number, FTrackNo as TrackNo,FCOMPANYID CompanyId,d.FCOMPANYNAME CompanyName,c.FMarks as Marks,b.SupplierCode,b.Account as ChannelAccount from T_SAL_WAYBILL c 
                            left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id left join T_BD_COMPANY d on c.FCOMPANYID=d.FID
                                           where  (b.SupplierCode='XINHONG' OR b.SupplierCode='LEIXIN'OR b.SupplierCode='YC'OR b.SupplierCode='YAZE')  and c.FID in @lstOrder  ");
                            WayBillModel wayBill = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (wayBill != null && wayBill.ChannelSupplierId != null && wayBill.ChannelSupplierId > 0)
                            {
                                if (!string.IsNullOrWhiteSpace(wayBill.Marks))
                                {

                                    string combineNo = "";
                                    if (lstTrackModel != null && lstTrackModel.Count > 0)
                                    {
                                        combineNo = lstTrackModel[0].InsideNO;
                                    }

                                    // The caller's token is passed through to the self-hosted
                                    // carrier lookup.
                                    wayBill.Token = v_SupportTrackModel.Token;
                                    // The helper receives the waybill row with the token attached,
                                    // and its events are appended to the stored list.
                                    List<V_SupportTrackModel> TrackLst = JunChuanDALHelper.QuerySelfTrack(wayBill);
                                    lstTrackModel.AddRange(TrackLst);
                                }
                                // Returned unsorted. A waybill without marks returns the stored
                                // events unchanged.
                                return lstTrackModel;
                            }

                        }
                        #endregion

                        #region JunChuan轨迹
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "大猫")
                        {
                            // This region uses the same supplier-channel test as the others, for a
                            // single supplier code.
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FNUMBER Number, FTrackNo as TrackNo,FCOMPANYID CompanyId,d.FCOMPANYNAME CompanyName from T_SAL_WAYBILL c 
                            left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id left join T_BD_COMPANY d on c.FCOMPANYID=d.FID
                                           where  b.SupplierCode='JunChuan'   and c.FID in @lstOrder  ");
                            WayBillModel wayBill = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (wayBill != null && wayBill.ChannelSupplierId != null && wayBill.ChannelSupplierId > 0)
                            {
                                // Stored events are discarded for this company's JunChuan
                                // waybills. A missing track number yields null.
                                lstTrackModel = null;
                                if (!string.IsNullOrWhiteSpace(wayBill.TrackNO))
                                {
                                    // The helper is called with no docking configuration, and its
                                    // result becomes the whole answer.
                                    lstTrackModel = BsdexpDALHelper.QueryBsdexpTrack(wayBill, null);
                                }
                                return lstTrackModel;
                            }

                        }
                        #endregion

                        #region BestInc轨迹

                        // BestInc channel. Each company is handled differently: ENT is replaced by
                        // the carrier tracks; symelia/eltalin get carrier events carrying the
                        // waybill number, marks, container and quantity; 大管家 looks up by track
                        // number, falling back to the waybill number.
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && (userSession.LoginCompany == "ENT" || userSession.LoginCompany == "大管家" || userSession.LoginCompany == "symelia" || userSession.LoginCompany == "eltalin"))
                        {
                            // The container joins can give several rows for one waybill.
                            // QueryFirstOrDefault keeps the first, and its FInsideNO becomes
                            // CombineNO.
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo,c.FNUMBER Number,c.FMARKS Marks
                                    ,c.FQTY QTY,f.FInsideNO CombineNO
                                    from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id 
                                    left join T_SAL_CONTAINER_W d on d.FWAYBILLID=c.FID
					                left join T_SAL_CONTAINER f on f.FID=d.FCONTAINERID
                                     where  b.SupplierCode='BestInc'   and c.FID in @lstOrder  ");
                            WayBillModel wayBill = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (wayBill != null && wayBill.ChannelSupplierId != null && wayBill.ChannelSupplierId > 0)
                            {
                                // IsNullOrEmpty is used here, so a track number made of spaces
                                // still counts as present and is sent to the helpers.
                                if (!string.IsNullOrEmpty(wayBill.TrackNO))
                                {
                                    if (userSession.LoginCompany == "ENT")
                                    {
                                        // The stored events are fully replaced by the carrier
                                        // result for ENT.
                                        lstTrackModel = null;
                                        // For this company the helper's list becomes the whole
                                        // result, which the region's closing return sends back
                                        // unsorted.
                                        lstTrackModel = BestIncDALHelper.QueryBestIncTrack(wayBill.TrackNO);
                                    }
                                    if (userSession.LoginCompany == "symelia" || userSession.LoginCompany == "eltalin")
                                    {
                                        List<V_SupportTrackModel> liTracksModels = BestIncDALHelper.QueryBestIncTrack_XH(wayBill.TrackNO);
                                        if (liTracksModels != null && liTracksModels.Count > 0)
                                        {
                                            foreach (V_SupportTrackModel Model in liTracksModels)
                                            {
                                                Model.Number = wayBill.Number;
                                                Model.Marks = wayBill.Marks;
                                                Model.InsideNO = wayBill.CombineNO;
                                                // QTY is copied as text, and a null waybill quantity
                                                // stays null.
                                                Model.QTY = wayBill.QTY == null ? null : wayBill.QTY.ToString();
                                            }
                                            lstTrackModel.AddRange(liTracksModels);
                                        }
                                        // These companies return here, unsorted, whether or not
                                        // the helper found events.
                                        return lstTrackModel;
                                    }
                                    if (userSession.LoginCompany == "大管家")
                                    {
                                        // This company looks up by track number here and by
                                        // waybill number in the fallback branch below. A null
                                        // helper result adds nothing.
                                        List<V_SupportTrackModel> liTracksModels = BestIncDALHelper.QueryBestIncTrack_DGJ(wayBill.TrackNO);
                                        if (liTracksModels != null)
                                        {
                                            foreach (V_SupportTrackModel Model in liTracksModels)
                                            {
                                                Model.Number = wayBill.Number;
                                                Model.Marks = wayBill.Marks;
                                                Model.QTY = wayBill.QTY == null ? null : wayBill.QTY.ToString();
                                            }
                                            lstTrackModel.AddRange(liTracksModels);
                                        }
                                    }
                                }
                                else if (!string.IsNullOrWhiteSpace(wayBill.Number))
                                {
                                    if (userSession.LoginCompany == "大管家")
                                    {
                                        List<V_SupportTrackModel> liTracksModels = BestIncDALHelper.QueryBestIncTrack_DGJ(wayBill.Number);
                                        if (liTracksModels != null)
                                        {
                                            foreach (V_SupportTrackModel Model in liTracksModels)
                                            {
                                                Model.Number = wayBill.Number;
                                                Model.Marks = wayBill.Marks;
                                                Model.QTY = wayBill.QTY == null ? null : wayBill.QTY.ToString();
                                            }
                                            lstTrackModel.AddRange(liTracksModels);
                                        }
                                    }
                                }
                                // Returned unsorted for all four companies once the supplier
                                // channel has matched.
                                return lstTrackModel;
                            }

                        }
                        #endregion



                        // waybill is declared here so that the interface regions further down can
                        // assign it from V_SAL_WAYBILL. One of those regions fills it twice, with
                        // two different supplier codes.
                        V_WayBillModel waybill = new V_WayBillModel();


                        #region 商壹轨迹
                        // Contains on "jalvera,obredex" is a substring test, so any name
                        // contained in that text enters this block.
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && "jalvera,obredex".Contains(userSession.LoginCompany))
                        {
                            // This region matches the supplier by name or by number instead of by
                            // supplier code.
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo,c.FNUMBER AS Number from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id 
                                           where ( b.SupplierName='商壹'or  b.Number='商壹')  and c.FID in @lstOrder  ");
                            WayBillModel wayBill = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (wayBill != null && wayBill.ChannelSupplierId != null && wayBill.ChannelSupplierId > 0)
                            {
                                // lstSYTrack stays null when no branch below fills it, and then
                                // nothing is appended.
                                List<V_SupportTrackModel> lstSYTrack = null;
                                // jalvera queries by track number. obredex falls back to the
                                // waybill number and also passes the first stored event's
                                // container and number.
                                if (!string.IsNullOrWhiteSpace(wayBill.TrackNO) && userSession.LoginCompany != "obredex")
                                {
                                    //商壹
                                    if (userSession.LoginCompany == "jalvera")
                                    {
                                        // Only this company's branch calls the helper. For any
                                        // other company that reaches this test, lstSYTrack stays
                                        // null.
                                        lstSYTrack = ComoneDALHelper.QueryComoneTrack(wayBill.TrackNO);
                                    }
                                }
                                else if (userSession.LoginCompany == "obredex")
                                {
                                    if (string.IsNullOrEmpty(wayBill.TrackNO))
                                    {
                                        // Example: a waybill with no track number and with number
                                        // W1 is sent to the helper as W1.
                                        wayBill.TrackNO = wayBill.Number;
                                    }
                                    //商壹
                                    lstSYTrack = QuerySYTrack_CB(wayBill.TrackNO, lstTrackModel[0].InsideNO, lstTrackModel[0].Number);
                                    // 过滤 lstSYTrack，移除不需要展示的轨迹记录
                                    if (lstSYTrack != null && lstSYTrack.Count > 0)
                                    {
                                        // 要排除的 TrackName 值
                                        var excludeTrackNames = new[] { "出境预报", "货物装袋", "收到货物" };

                                        // 移除不需要展示的轨迹记录
                                        lstSYTrack.RemoveAll(item => excludeTrackNames.Contains(item.TrackName));
                                    }
                                }
                                // The carrier events are appended and the method carries on, so
                                // later regions can still add to the list or replace it.
                                if (lstSYTrack != null)
                                {
                                    lstTrackModel.AddRange(lstSYTrack);
                                }
                            }
                        }
                        #endregion

                        #region 渠道实时轨迹
                        // LastIndexOf on the list makes this a substring test on the company name.
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && "ralnezo,calvitro,tormelix,启跑线,CYVIMEX,dallanor,ixlero,elnovel,syterex,lanrerio".LastIndexOf(userSession.LoginCompany) > -1)
                        {
                            // Fifteen supplier codes qualify. The chain below picks the helper
                            // from the supplier code of the first matching row.
                            queryWaybillSql = string.Format(@"select c.FID as Id,b.Id as ChannelSupplierId,FTrackNo as TrackNO,b.SupplierCode,d.FCOMPANYNAME CompanyName,c.FNUMBER Number 
                        ,b.Account as ChannelAccount,b.Remark as ChannelRemark,b.Number as ChannelNumber from T_SAL_WAYBILL c 
                        left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id  left join T_BD_COMPANY d on c.FCOMPANYID=d.FID
                        where b.SupplierCode In ('YingHai','FeiLa','LeYe','MingLong' ,'LanRen' ,'nextsls','17FEIA' ,'FT','K5LOGISTICS','XinZhiHui','RBT','RTB','HYK56','RuiDingBao','sc-express')   and c.FID in @lstOrder  ");
                            WayBillModel wayBill = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (wayBill != null && wayBill.ChannelSupplierId != null && wayBill.ChannelSupplierId > 0)
                            {
                                // lstBesdexpInfoResults stays null when no branch below matches
                                // the supplier code or the track number is blank.
                                List<V_SupportTrackModel> lstBesdexpInfoResults = null;
                                // LastIndexOf here is a substring test on SupplierCode, so a short
                                // code such as "FT" also matches any code that is a substring of a
                                // listed name.
                                if (!string.IsNullOrWhiteSpace(wayBill.TrackNO) && "RBT,RTB".LastIndexOf(wayBill.SupplierCode) > -1)
                                {
                                    // These two codes use one helper that takes the whole waybill
                                    // row.
                                    lstBesdexpInfoResults = BsdexpDALHelper.QueryRTBTrack(wayBill);
                                }
                                // This is not an else-if, so a code matching both lists is
                                // overwritten by the second lookup.
                                if (!string.IsNullOrWhiteSpace(wayBill.TrackNO) && "YingHai,FeiLa,LeYe,LanRen,RuiDingBao,nextsls,XinZhiHui,MingLong".LastIndexOf(wayBill.SupplierCode) > -1)
                                {
                                    if (userSession.LoginCompany == "lanrerio" || userSession.LoginCompany == "ixlero")
                                    {
                                        // These companies pass empty strings where the next branch
                                        // passes the channel account and the remark.
                                        lstBesdexpInfoResults = XZHDALHelper.NewWisdomTrack(wayBill.TrackNO, wayBill.Marks, "", "");
                                    }
                                    else if (userSession.LoginCompany == "ralnezo")
                                    {
                                        //新智惠轨迹
                                        lstBesdexpInfoResults = XZHDALHelper.NewWisdomTrack(wayBill.TrackNO, wayBill.Marks, wayBill.ChannelAccount, wayBill.ChannelRemark);
                                    }
                                    else
                                    {
                                        // Every other company on these codes uses this helper with
                                        // the whole waybill row.
                                        lstBesdexpInfoResults = BsdexpDALHelper.QueryYingHaiTrack(wayBill);
                                    }
                                }
                                else if (!string.IsNullOrWhiteSpace(wayBill.TrackNO) && "17FEIA".LastIndexOf(wayBill.SupplierCode) > -1)
                                {
                                    lstBesdexpInfoResults = BsdexpDALHelper.Query17FEIATrack(wayBill);
                                }
                                else if ("HYK56".LastIndexOf(wayBill.SupplierCode) > -1)
                                {
                                    // This code is looked up without a track-number check, and the
                                    // helper gets the waybill row as it is.
                                    lstBesdexpInfoResults = BsdexpDALHelper.QueryHYK56Track(wayBill);
                                }
                                else if (!string.IsNullOrWhiteSpace(wayBill.TrackNO) && "K5LOGISTICS".LastIndexOf(wayBill.SupplierCode) > -1)
                                {
                                    // This helper also receives the session.
                                    lstBesdexpInfoResults = BsdexpDALHelper.QueryK5LOGISTICSTrack(wayBill, userSession);
                                }
                                else if ("FT".LastIndexOf(wayBill.SupplierCode) > -1)
                                {
                                    // FT falls back to the waybill number when no track number
                                    // exists.
                                    if (string.IsNullOrWhiteSpace(wayBill.TrackNO) && !string.IsNullOrWhiteSpace(wayBill.Number))
                                    {
                                        wayBill.TrackNO = wayBill.Number;
                                    }
                                    // After the fallback, the lookup runs only if a track number
                                    // is now present. The helper gets the session as well.
                                    if (!string.IsNullOrWhiteSpace(wayBill.TrackNO)) lstBesdexpInfoResults = BsdexpDALHelper.QueryK5FT(wayBill, userSession);
                                }
                                else if (!string.IsNullOrWhiteSpace(wayBill.TrackNO) && "sc-express".LastIndexOf(wayBill.SupplierCode) > -1)
                                {
                                    lstBesdexpInfoResults = BsdexpDALHelper.QueryScExpressTrack(wayBill);
                                }
                                // This runs when the carrier returned fewer than one event. With a
                                // null result, .Count throws.
                                if (userSession.LoginCompany == "syterex" && lstBesdexpInfoResults.Count < 1)
                                {
                                    lstTrackModel.AddRange(lstBesdexpInfoResults);
                                    // For this company an empty carrier result returns the stored
                                    // events sorted and ends the method here.
                                    return SortlstReturn(lstTrackModel);
                                }
                                // Only results with at least two events replace the stored list.
                                // Otherwise execution falls through to later regions.
                                if (lstBesdexpInfoResults != null && lstBesdexpInfoResults.Count > 1)
                                {
                                    // Example: a carrier list of two or more events is returned
                                    // alone, sorted. A list of exactly one event is ignored, and
                                    // the stored events go on to the later regions.
                                    return SortlstReturn(lstBesdexpInfoResults);
                                }

                            }
                        }
                        #endregion

                        #region Detrack轨迹
                        // Detrack lookup. The token comes from config key detrackToken, and the
                        // job is found by delivery-order number.
                        if (userSession.LoginCompany == "大管家")
                        {
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo,FNumber as Number from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id 
                                           where  b.SupplierCode='detrack'   and c.FID in @lstOrder  ",
                                                   v_SupportTrackModel.TrackKeywords);
                            // The waybill number and track number of the first row on this
                            // supplier are read, and the number becomes the job lookup key.
                            WayBillModel wayBill = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (wayBill != null && wayBill.ChannelSupplierId != null && wayBill.ChannelSupplierId > 0)
                            {
                                string DONumber = wayBill.Number;
                                // The API token is read from the application configuration on
                                // every call.
                                string detrackToken = ConfigHelper.GetConfigValue("detrackToken");
                                // The waybill number is sent as both do_number and query.
                                string getOrderTrackUrl = string.Format("https://app.detrack.com/api/v2/dn/jobs?assign_to=Driver%20A&status=completed%2Ccompleted_partial%2Cfailed&do_number={0}&query={1}", DONumber, DONumber);
                                Dictionary<string, string> hd = new Dictionary<string, string>();
                                // The token is sent in the X-API-KEY request header.
                                hd.Add("X-API-KEY", detrackToken);
                                //获取运单detrack状态
                                string resData = CommonFun.HttpGetUrl_NoUrlDecode(getOrderTrackUrl, Encoding.UTF8, hd);
                                // The response text is parsed into a JObject, whose data array
                                // holds the matching jobs.
                                JObject resParam = Transformation.ToJObject(resData);
                                // An empty data array means no job, so the stored events are
                                // returned unchanged.
                                if (resParam["data"].ToString() != "[]")
                                {
                                    // Only the first job's milestones are read. They are turned
                                    // into a DataTable, so each milestone is a row whose columns
                                    // follow the JSON property names.
                                    string status_and_pod = resParam["data"][0]["milestones"].ToString();
                                    DataTable status_and_pod_lst = JsonConvert.DeserializeObject<DataTable>(status_and_pod);
                                    // A job with no milestones adds nothing and skips the photo
                                    // step.
                                    if (status_and_pod_lst.Rows.Count > 0)
                                    {
                                        // The number and track number for the new events come from
                                        // the first waybill in lstOrder.
                                        string sql = @"select a.FMarks Marks,a.fNumber Number,a.fTrackNO TrackNO,a.fShippingMethodId ShippingMethodId from T_SAL_WAYBILL a   where  1=1  and a.FID in @lstOrder  ";
                                        WayBillModel order = conn.QueryFirstOrDefault<WayBillModel>(sql, new { lstOrder });
                                        string combineNo = "";
                                        if (lstTrackModel.Count > 0)
                                        {
                                            // Every new event takes the container number of the
                                            // first stored event.
                                            combineNo = lstTrackModel[0].InsideNO;
                                        }
                                        foreach (DataRow dr in status_and_pod_lst.Rows)
                                        {
                                            V_SupportTrackModel trackModel = new V_SupportTrackModel();
                                            trackModel.InsideNO = combineNo;
                                            trackModel.Number = order.Number;
                                            trackModel.TrackNo = order.TrackNO;
                                            // The ISO timestamp is turned into 'yyyy-mm-dd
                                            // hh:mm:ss' by replacing T and dropping the fraction.
                                            // Example: "2024-01-02T03:04:05.678Z" becomes
                                            // "2024-01-02 03:04:05".
                                            string[] CreateDateStrs = dr["created_at"].ToString().Replace("T", " ").Split('.');
                                            // Keeping the part before the first dot drops the
                                            // fractional seconds. A timestamp without a fraction
                                            // is kept whole once its T has been replaced.
                                            string CreateDate = CreateDateStrs[0];
                                            trackModel.CreateDate = CreateDate;
                                            // The milestone status text fills both TrackName and
                                            // Location.
                                            trackModel.TrackName = dr["status"].ToString();
                                            trackModel.Location = dr["status"].ToString();
                                            lstTrackModel.Add(trackModel);
                                        }
                                        if (status_and_pod_lst.Rows.Count > 0)
                                        {
                                            // Signature and up to 10 proof photos from the first
                                            // job are attached to the last event in the list.
                                            V_SupportTrackModel lastModel = lstTrackModel.LastOrDefault();
                                            // The last event in the list is the last milestone
                                            // just appended, so the signature and photos are
                                            // attached to that event.
                                            if (lastModel.SignForPhoto == null)
                                            {
                                                lastModel.SignForPhoto = new List<WaybillPhotoModel>();
                                            }
                                            // The signature URL is read from the first job, and an
                                            // empty value is skipped.
                                            JToken url = resParam["data"][0]["signature_file_url"];
                                            if (url != null && url.ToString() != "")
                                            {
                                                lastModel.SignForPhoto.Add(new WaybillPhotoModel { ImageUri = url.ToString() });
                                            }
                                            // The photo fields are named photo_1_file_url through
                                            // photo_10_file_url. Empty ones are skipped.
                                            for (int i = 1; i <= 10; i++)
                                            {
                                                // Example: i = 3 reads the field photo_3_file_url.
                                                JToken photourl = resParam["data"][0]["photo_" + i + "_file_url"];
                                                if (photourl != null && photourl.ToString() != "")
                                                {
                                                    lastModel.SignForPhoto.Add(new WaybillPhotoModel { ImageUri = photourl.ToString() });
                                                }
                                            }
                                        }
                                    }
                                }
                                // Returns the stored events plus any milestones, unsorted. An
                                // empty job list leaves the list as it was.
                                return lstTrackModel;
                            }
                        }
                        #endregion

                        #region 顺丰国际轨迹特殊处理
                        // SF international lookup needs both the phone number and the carrier
                        // track number.
                        if (userSession.LoginCompany == "大管家")
                        {

                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo,FTel Tel,FNumber as Number from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id 
                                           where  b.SupplierCode='SF_SG'   and c.FID in @lstOrder  ",
                                                   v_SupportTrackModel.TrackKeywords);
                            // The phone number is selected along with the track number, because
                            // the lookup needs both.
                            WayBillModel waybillOrder = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (waybillOrder != null && waybillOrder.ChannelSupplierId != null && waybillOrder.ChannelSupplierId > 0)
                            {
                                string insideNO = "";
                                if (lstTrackModel.Count > 0)
                                {
                                    // The container number of the first stored event is copied to
                                    // every new event.
                                    insideNO = lstTrackModel[0].InsideNO;
                                }
                                List<object> track_lst = new List<object>();
                                // One request item is built, with telNumber and waybillNo as the
                                // property names the lookup sends.
                                track_lst.Add(new
                                {
                                    telNumber = waybillOrder.Tel,
                                    waybillNo = waybillOrder.TrackNO
                                });
                                // The list of request items goes to the lookup, whose result
                                // reports success and carries the data payload.
                                DecryptMsgResult msgResult = SF_DALHelper.GetTrackList(track_lst);
                                // Only entries whose msg is "success" contribute route events. The
                                // method returns either way.
                                if (msgResult.success)
                                {
                                    // The data payload is parsed into dynamic items, one for each
                                    // requested waybill.
                                    List<dynamic> infoitems = JsonConvert.DeserializeObject<List<dynamic>>(msgResult.data.ToString());
                                    if (infoitems.Count > 0)
                                    {
                                        for (int i = 0; i < infoitems.Count; i++)
                                        {
                                            // msg is a dynamic JSON value, so its comparison with
                                            // the text is bound at runtime.
                                            if (infoitems[i].msg == "success")
                                            {
                                                // trackDetailItems is turned back into text and
                                                // parsed again as a dynamic list of route entries.
                                                List<dynamic> routeitems = JsonConvert.DeserializeObject<List<dynamic>>(infoitems[i].trackDetailItems.ToString());
                                                foreach (dynamic item in routeitems)
                                                {
                                                    V_SupportTrackModel trackModel = new V_SupportTrackModel();
                                                    trackModel.InsideNO = insideNO;
                                                    trackModel.Number = waybillOrder.Number;
                                                    trackModel.TrackNo = waybillOrder.TrackNO;
                                                    // localTm and trackOutRemark supply the time and the
                                                    // name of each route event.
                                                    trackModel.CreateDate = item.localTm;
                                                    trackModel.TrackName = item.trackOutRemark;
                                                    lstTrackModel.Add(trackModel);
                                                }
                                            }
                                        }
                                    }
                                }
                                // Returns unsorted, whether or not the lookup succeeded.
                                return lstTrackModel;
                            }
                        }

                        #endregion

                        #region 商壹分拣轨迹
                        // Carrier tracks replace the stored events only when the lookup returns a
                        // non-null list.
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "dallanor")
                        {
                            // This query matches on supplier name only, not also on supplier
                            // number as the earlier region with the same name test does.
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id 
                                           where  b.SupplierName='商壹'  and c.FID in @lstOrder  ");
                            WayBillModel wayBill = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (wayBill != null && wayBill.ChannelSupplierId != null && wayBill.ChannelSupplierId > 0)
                            {
                                List<V_SupportTrackModel> lstSYTrack = null;
                                if (!string.IsNullOrWhiteSpace(wayBill.TrackNO))
                                {
                                    // The helper is called only when the waybill has a track
                                    // number.
                                    lstSYTrack = ComoneDALHelper.QueryComoneTrack(wayBill.TrackNO);
                                }
                                if (lstSYTrack != null)
                                {
                                    // The carrier list is returned alone and unsorted. A null
                                    // result falls through to the regions below with the stored
                                    // events.
                                    return lstSYTrack;
                                }
                            }
                        }
                        #endregion

                        #region DTC OMD
                        // This does not return. Its events are merged, and later regions still
                        // run.
                        if (userSession.LoginCompany == "大马物流")
                        {
                            // Reads the marks, number, track number and shipping method of the
                            // first waybill in lstOrder.
                            queryWaybillSql = "select a.FMarks Marks,a.fNumber Number,a.fTrackNO TrackNO,a.fShippingMethodId ShippingMethodId from T_SAL_WAYBILL a   where  1=1  and a.FID in @lstOrder  ";
                            WayBillModel order = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            string combineNo = "";
                            if (lstTrackModel.Count > 0)
                            {
                                combineNo = lstTrackModel[0].InsideNO;
                            }
                            // Falls back to the waybill number when there is no track number. The
                            // query is assumed to return a row.
                            if (string.IsNullOrWhiteSpace(order.TrackNO))
                            {
                                order.TrackNO = order.Number;
                            }
                            if (!string.IsNullOrWhiteSpace(order.TrackNO))
                            {
                                // The helper gets the track number and the container number of the
                                // first stored event.
                                List<V_SupportTrackModel> lstbestResult = InOneHourDALHelper.InOneHourTrack(order.TrackNO, combineNo);
                                if (lstbestResult != null)
                                {
                                    // The events are appended, and later regions still run and may
                                    // return or add more.
                                    lstTrackModel.AddRange(lstbestResult);
                                }
                            }
                        }
                        #endregion


                        #region RENXIN,ONETOUCH,MBA,Fkuaid
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "jalvera")
                        {
                            // Ids are re-resolved with a 93-day window and unioned with lstOrder,
                            // so the carrier channel is found even among waybills the earlier
                            // search dropped.
                            queryWaybillSql = @"select FID from T_SAL_WAYBILL where  DateDiff(dd,FCREATEDATE,getdate())<=93 and (FNUMBER =@TrackKeywords or FCUSTNUMER=@TrackKeywords or  FTRACKNO=@TrackKeywords or  FMARKS =@TrackKeywords or CONVERT(varchar,FId)=@TrackKeywords )";
                            // The model object binds @TrackKeywords. This lookup returns raw FIDs
                            // without the combine mapping.
                            var ids = conn.Query<string>(queryWaybillSql, v_SupportTrackModel).ToList();
                            // Union also drops duplicates. Example: lstOrder ['5','7'] and ids
                            // ['7','9'] give ['5','7','9'].
                            var idsIn = lstOrder.Union(ids).ToList();
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id 
                                           where  b.SupplierCode='myGDEX'  and c.FID in @lstOrder  ",
        v_SupportTrackModel.TrackKeywords);
                            // The anonymous member is named lstOrder, so @lstOrder binds to the
                            // unioned list instead of the original one.
                            WayBillModel waybill_mygdex = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { @lstOrder = idsIn });
                            if (waybill_mygdex != null && waybill_mygdex.ChannelSupplierId != null && waybill_mygdex.ChannelSupplierId > 0)
                            {
                                List<V_SupportTrackModel> lstTrack = new List<V_SupportTrackModel>();
                                if (!string.IsNullOrWhiteSpace(waybill_mygdex.TrackNO))
                                {
                                    // The helper is queried by the carrier track number.
                                    myGDEXTrackResponseModel bestResult = myGDEXDALHelper.QueryMyGDEXTrack(waybill_mygdex.TrackNO);
                                    // bestResult, r and the status list are assumed non-null here.
                                    for (int i = 0; i < bestResult.r.cnDetailStatusList.Count; i++)
                                    {
                                        var track17Model = bestResult.r.cnDetailStatusList[i];
                                        V_SupportTrackModel trackModel = new V_SupportTrackModel();
                                        trackModel.Marks = waybill_mygdex.Marks;
                                        trackModel.Number = waybill_mygdex.Id.ToString();
                                        trackModel.TrackNo = waybill_mygdex.TrackNO;
                                        trackModel.CreateDate = track17Model.dateScan;
                                        // When the location is blank, both the Chinese and the
                                        // English name fall back to the status text.
                                        trackModel.TrackName = string.IsNullOrWhiteSpace(track17Model.location) ? track17Model.statusDetail : track17Model.location + "," + track17Model.statusDetail;
                                        trackModel.TrackEnName = string.IsNullOrWhiteSpace(track17Model.location) ? track17Model.statusDetail : track17Model.location + "," + track17Model.statusDetail;
                                        lstTrack.Add(trackModel);
                                    }
                                }
                                // Carrier events are merged only when stored events exist.
                                // Otherwise they are discarded.
                                if (lstTrackModel != null && lstTrackModel.Count > 0)
                                {
                                    lstTrackModel.AddRange(lstTrack);
                                }
                            }
                        }
                        #endregion


                        #region YellowDuck轨迹
                        // Entered for calvitro, or for evdadex, vellazo, 飞鸟, jalvera, galvotor,
                        // and also for 远方, tormelix, elnelor and ralnezo through the negated
                        // second clause.
                        if (!((userSession == null || string.IsNullOrWhiteSpace(userSession.LoginCompany)
                        || !((userSession.LoginCompany == "evdadex") || (userSession.LoginCompany == "vellazo")
                        || (userSession.LoginCompany == "飞鸟") || (userSession.LoginCompany == "jalvera")
                        || (userSession.LoginCompany == "galvotor")))
                        && !(userSession.LoginCompany == "远方" || userSession.LoginCompany == "tormelix" || userSession.LoginCompany == "elnelor" || userSession.LoginCompany == "ralnezo"))
                        || userSession.LoginCompany == "calvitro"
                        )
                        {
                            // Four supplier codes share this region, and the code picks the
                            // endpoint below.
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo,b.SupplierCode,b.Account as ChannelAccount from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id 
                                           where  (b.SupplierCode in('YellowDuck','SanSeLianHua','HuaLei','YuanFeng') )  and c.FID in @lstOrder  ");
                            WayBillModel wayBill = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (wayBill != null && wayBill.ChannelSupplierId != null && wayBill.ChannelSupplierId > 0)
                            {
                                string chuanqu_yigeyi_webApi_body = "";
                                List<V_SupportTrackModel> lstYellowDuckTrack = null;
                                if (!string.IsNullOrWhiteSpace(wayBill.TrackNO))
                                {
                                    // The endpoint depends on the supplier. For HuaLei, two
                                    // companies use the channel account as the URL instead of the
                                    // config value.
                                    if (wayBill.SupplierCode == "YellowDuck" || wayBill.SupplierCode == "SanSeLianHua")
                                    {
                                        // These two codes share the endpoint read from the
                                        // application configuration.
                                        chuanqu_yigeyi_webApi_body = ConfigHelper.GetConfigValue(ConfigKey.YellowDuckOrderWebApiUrl);

                                    }
                                    else if (wayBill.SupplierCode == "YuanFeng")
                                    {
                                        chuanqu_yigeyi_webApi_body = ConfigHelper.GetConfigValue(ConfigKey.YuanFengOrderWebApiUrl);
                                    }
                                    else if (wayBill.SupplierCode == "HuaLei")
                                    {
                                        chuanqu_yigeyi_webApi_body = ConfigHelper.GetConfigValue(ConfigKey.HuaLeiOrderWebApiUrl);
                                        if (userSession.LoginCompany == "elnelor" || userSession.LoginCompany == "ralnezo")
                                        {
                                            // For these two companies the channel account field
                                            // holds the endpoint passed to the helper.
                                            chuanqu_yigeyi_webApi_body = wayBill.ChannelAccount;
                                        }
                                    }



                                    // All four suppliers use the same helper, given the chosen
                                    // endpoint and the track number.
                                    lstYellowDuckTrack = YellowDuckDALHelper.HuaLeiGetTrack(chuanqu_yigeyi_webApi_body, wayBill.TrackNO);

                                    // When the lookup returns no list, AddRange throws.
                                    lstTrackModel.AddRange(lstYellowDuckTrack);
                                }


                                // Returns sorted. With no track number this is the stored list
                                // alone.
                                return SortlstReturn(lstTrackModel);
                            }

                        }
                        #endregion

                        #region 易抵达实时轨迹
                        // For these companies the Itdida tracks replace the stored events. A
                        // missing track number returns SortlstReturn(null).
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && ",tormelix,远方,calvitro".LastIndexOf(userSession.LoginCompany) > -1)
                        {
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo,b.SupplierCode,d.FCOMPANYNAME CompanyName,c.FNUMBER Number,
                        b.Account as ChannelAccount,b.Remark as ChannelRemark,b.Number as ChannelNumber
                        from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id  left join T_BD_COMPANY d on c.FCOMPANYID=d.FID
                                           where  (b.SupplierCode ='Itdida' or b.SupplierCode ='ItdidaHxu' or b.SupplierCode ='ItdidaDxhy'or b.SupplierCode ='ItdidaYfa' )  and c.FID in @lstOrder  ");
                            // The model is filled with the channel account, remark and number as
                            // well as the track number.
                            ItdidaWayBillModel itdidaWayBillModel = conn.QueryFirstOrDefault<ItdidaWayBillModel>(queryWaybillSql, new { lstOrder });
                            if (itdidaWayBillModel != null && itdidaWayBillModel.ChannelSupplierId != null && itdidaWayBillModel.ChannelSupplierId > 0)
                            {
                                List<V_SupportTrackModel> liBestResult = null;
                                if (!string.IsNullOrWhiteSpace(itdidaWayBillModel.TrackNo))
                                {
                                    // No docking configuration is passed, so the helper gets the
                                    // waybill row only.
                                    liBestResult = ItdidaDALHelper.QueryItdidaTrack(itdidaWayBillModel, null);
                                }
                                // The carrier events replace the stored ones in the result.
                                return SortlstReturn(liBestResult);
                            }

                        }
                        #endregion


                        #region 9321实时轨迹

                        // Runs only when stored events exist. The 9321 channel is found by the
                        // first event's waybill number, not by lstOrder.
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "大马物流" && lstTrackModel.Count > 0)
                        {
                            // This query matches on the waybill number, bound as @number, instead
                            // of on the id list.
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo,b.SupplierCode,d.FCOMPANYNAME CompanyName,c.FNUMBER Number,
                        b.Account as ChannelAccount,b.Remark as ChannelRemark,b.Number as ChannelNumber,c.FMARKS as Marks
                        from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id  left join T_BD_COMPANY d on c.FCOMPANYID=d.FID
                                           where  (b.SupplierCode ='9321')  and c.FNUMBER = @number  ");
                            ItdidaWayBillModel itdidaWayBillModel = conn.QueryFirstOrDefault<ItdidaWayBillModel>(queryWaybillSql, new { @number = lstTrackModel[0].Number });
                            if (itdidaWayBillModel != null && itdidaWayBillModel.ChannelSupplierId != null && itdidaWayBillModel.ChannelSupplierId > 0)
                            {
                                List<V_SupportTrackModel> liBestResult = null;
                                if (!string.IsNullOrWhiteSpace(itdidaWayBillModel.Marks))
                                {
                                    ((V_WayBillModel)itdidaWayBillModel).InsideNO = lstTrackModel[0].InsideNO;
                                    // The helper gets the waybill row, now carrying the first
                                    // stored event's container number, and no docking
                                    // configuration.
                                    liBestResult = ItdidaDALHelper.Query9321Track(itdidaWayBillModel, null);
                                }
                                // When the waybill has no mark, liBestResult is still null here.
                                lstTrackModel.AddRange(liBestResult);
                                // The carrier events are appended to the stored ones, and the
                                // combined list is returned sorted.
                                return SortlstReturn(lstTrackModel);
                            }

                        }
                        #endregion

                        #region 佳邮快递实时轨迹
                        //佳邮轨迹特殊处理
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && ",calvitro".LastIndexOf(userSession.LoginCompany) > -1)
                        {
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo,b.SupplierCode,d.FCOMPANYNAME CompanyName,c.FNUMBER Number,
                        b.Account as ChannelAccount,b.Remark as ChannelRemark,b.Number as ChannelNumber
                        from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id  left join T_BD_COMPANY d on c.FCOMPANYID=d.FID
                                           where  (b.SupplierCode ='Jygjexp' )  and c.FID in @lstOrder  ");
                            // A separate model type holds this supplier's row. Its columns are the
                            // same set the other channel queries select.
                            JygjexpWayBillModel jygjexpWayBillModel = conn.QueryFirstOrDefault<JygjexpWayBillModel>(queryWaybillSql, new { lstOrder });
                            if (jygjexpWayBillModel != null && jygjexpWayBillModel.ChannelSupplierId != null && jygjexpWayBillModel.ChannelSupplierId > 0)
                            {
                                List<V_SupportTrackModel> tracklst = null;
                                if (!string.IsNullOrWhiteSpace(jygjexpWayBillModel.TrackNo))
                                {
                                    // Fixed credentials are used instead of a docking
                                    // configuration.
                                    JygjexpWayBill jygjexpWayBill = new JygjexpWayBill()
                                    {
                                        code = "<JYGJEXP_CODE>",
                                        key = "<JYGJEXP_KEY>"
                                    };
                                    // No docking configuration is passed, and the fixed code and
                                    // key above are used instead.
                                    tracklst = JygjexpDALHelper.QueryJygjexpTrack(jygjexpWayBillModel, jygjexpWayBill, null);
                                }
                                // The carrier list, or null when the track number was blank, goes
                                // to SortlstReturn in place of the stored events.
                                return SortlstReturn(tracklst);
                            }

                        }
                        #endregion

                        #region 名航轨迹
                        // LastIndexOf on the fixed text makes this a substring test on the login
                        // company.
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && "dallanor".LastIndexOf(userSession.LoginCompany) > -1)
                        {
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo,b.SupplierCode,d.FCOMPANYNAME CompanyName,c.FNUMBER Number from T_SAL_WAYBILL c 
                        left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id  left join T_BD_COMPANY d on c.FCOMPANYID=d.FID
                                           where  (b.SupplierCode ='MingHang')   and c.FID in @lstOrder  ");
                            WayBillModel itdidaWayBillModel = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (itdidaWayBillModel != null && itdidaWayBillModel.ChannelSupplierId != null && itdidaWayBillModel.ChannelSupplierId > 0)
                            {
                                List<V_SupportTrackModel> tracklst = null;
                                if (!string.IsNullOrWhiteSpace(itdidaWayBillModel.TrackNO))
                                {
                                    // The helper takes the whole waybill row.
                                    tracklst = BsdexpDALHelper.QueryMingHangTrack(itdidaWayBillModel);
                                }
                                // As in the other single-supplier regions, the carrier list
                                // replaces the stored events.
                                return SortlstReturn(tracklst);
                            }

                        }
                        #endregion

                        #region 部落格格式
                        // This region follows the pattern of the one above, with another supplier
                        // code.
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && ",tormelix".LastIndexOf(userSession.LoginCompany) > -1)
                        {
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo,b.SupplierCode,d.FCOMPANYNAME CompanyName,c.FNUMBER Number from T_SAL_WAYBILL c 
                        left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id  left join T_BD_COMPANY d on c.FCOMPANYID=d.FID
                                           where  (b.SupplierCode ='zmbgj' )   and c.FID in @lstOrder  ");
                            WayBillModel itdidaWayBillModel = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (itdidaWayBillModel != null && itdidaWayBillModel.ChannelSupplierId != null && itdidaWayBillModel.ChannelSupplierId > 0)
                            {
                                List<V_SupportTrackModel> tracklst = null;
                                if (!string.IsNullOrWhiteSpace(itdidaWayBillModel.TrackNO))
                                {
                                    tracklst = BsdexpDALHelper.QueryZmbgjTrack(itdidaWayBillModel);
                                }
                                // The carrier result replaces the stored events in what is
                                // returned.
                                return SortlstReturn(tracklst);
                            }

                        }

                        #endregion

                        #region 易龙卡车港口轨迹
                        // This company is tested by several regions in a row that differ only in
                        // supplier code. The first one whose channel matches returns, so the later
                        // ones never run for that waybill.
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && ",calvitro,".LastIndexOf(userSession.LoginCompany) > -1)
                        {
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo,b.SupplierCode,d.FCOMPANYNAME CompanyName,c.FNUMBER Number from T_SAL_WAYBILL c 
                        left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id  left join T_BD_COMPANY d on c.FCOMPANYID=d.FID
                                           where  b.SupplierCode ='YiLong'   and c.FID in @lstOrder  ");
                            WayBillModel itdidaWayBillModel = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (itdidaWayBillModel != null && itdidaWayBillModel.ChannelSupplierId != null && itdidaWayBillModel.ChannelSupplierId > 0)
                            {
                                List<V_SupportTrackModel> tracklst = null;
                                if (!string.IsNullOrWhiteSpace(itdidaWayBillModel.TrackNO))
                                {
                                    // The helper takes the whole waybill row, as in the regions
                                    // around it.
                                    tracklst = BsdexpDALHelper.QueryYiLongTrack(itdidaWayBillModel);
                                }
                                return SortlstReturn(tracklst);
                            }

                        }
                        #endregion

                        #region CoMoneExGlobal海派轨迹
                        // This region repeats the company test of the region before, with a
                        // different supplier code.
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && ",calvitro".LastIndexOf(userSession.LoginCompany) > -1)
                        {
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo,b.SupplierCode,d.FCOMPANYNAME CompanyName,c.FNUMBER Number from T_SAL_WAYBILL c 
                        left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id  left join T_BD_COMPANY d on c.FCOMPANYID=d.FID
                                           where  b.SupplierCode ='COMONE'   and c.FID in @lstOrder  ");
                            WayBillModel itdidaWayBillModel = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (itdidaWayBillModel != null && itdidaWayBillModel.ChannelSupplierId != null && itdidaWayBillModel.ChannelSupplierId > 0)
                            {
                                List<V_SupportTrackModel> tracklst = null;
                                if (!string.IsNullOrWhiteSpace(itdidaWayBillModel.TrackNO))
                                {
                                    // The helper is called only when the waybill has a track
                                    // number.
                                    tracklst = BsdexpDALHelper.QueryCOMONETrack(itdidaWayBillModel);
                                }
                                return SortlstReturn(tracklst);
                            }

                        }
                        #endregion

                        #region 易抵达尚品轨迹
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && ",calvitro,".LastIndexOf(userSession.LoginCompany) > -1)
                        {
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo,b.SupplierCode,d.FCOMPANYNAME CompanyName,c.FNUMBER Number,
                                                               b.Account as ChannelAccount,b.Remark as ChannelRemark,b.Number as ChannelNumber
                                                               from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id  left join T_BD_COMPANY d on c.FCOMPANYID=d.FID
                                                               where  (b.SupplierCode ='Itdida' or b.SupplierCode ='ShangPin' or b.SupplierCode ='ItdidaDxhy'or b.SupplierCode ='ShangPin' )  and c.FID in @lstOrder  ");
                            ItdidaWayBillModel itdidaWayBillModel = conn.QueryFirstOrDefault<ItdidaWayBillModel>(queryWaybillSql, new { lstOrder });
                            // No channel-supplier check here: any waybill on these supplier codes
                            // with a track number returns the carrier tracks directly.
                            if (itdidaWayBillModel != null && !string.IsNullOrWhiteSpace(itdidaWayBillModel.TrackNo))
                            {
                                // The carrier list is returned as the helper gives it, without
                                // SortlstReturn.
                                return ItdidaDALHelper.QueryItdidaTrack(itdidaWayBillModel, null);
                            }
                        }
                        #endregion

                        #region 百顺达实时轨迹
                        // This substring test covers two companies, and one of them gets a
                        // separate helper below.
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && ",tormelix,calvitro".LastIndexOf(userSession.LoginCompany) > -1)
                        {
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo,b.SupplierCode,d.FCOMPANYNAME CompanyName,c.FNUMBER Number,
                        b.Account as ChannelAccount,b.Remark as ChannelRemark,b.Number as ChannelNumber
                        from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id  left join T_BD_COMPANY d on c.FCOMPANYID=d.FID
                                           where  (b.SupplierCode ='Bsdexp' )  and c.FID in @lstOrder  ");
                            WayBillModel itdidaWayBillModel = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (itdidaWayBillModel != null && itdidaWayBillModel.ChannelSupplierId != null && itdidaWayBillModel.ChannelSupplierId > 0)
                            {
                                List<V_SupportTrackModel> lstbestResult = null;
                                if (!string.IsNullOrWhiteSpace(itdidaWayBillModel.TrackNO))
                                {
                                    // calvitro uses a separate helper variant.
                                    if ("calvitro".LastIndexOf(userSession.LoginCompany) > -1)
                                    {
                                        lstbestResult = BsdexpDALHelper.QueryBsdexpTrack_hy(itdidaWayBillModel);
                                    }
                                    else
                                    {
                                        // The other company uses the general helper with no
                                        // docking configuration.
                                        lstbestResult = BsdexpDALHelper.QueryBsdexpTrack(itdidaWayBillModel, null);
                                    }
                                }
                                // The carrier list alone is returned, sorted.
                                return SortlstReturn(lstbestResult);
                            }

                        }
                        #endregion

                        #region 铃铛国际轨迹
                        // Even with commas on both sides, the fixed text still gives a substring
                        // test.
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && ",tormelix,".LastIndexOf(userSession.LoginCompany) > -1)
                        {
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo,b.SupplierCode,d.FCOMPANYNAME CompanyName,c.FNUMBER Number from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id  left join T_BD_COMPANY d on c.FCOMPANYID=d.FID
                                           where  (b.SupplierCode ='LMTHV' )  and c.FID in @lstOrder  ");
                            WayBillModel itdidaWayBillModel = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (itdidaWayBillModel != null && itdidaWayBillModel.ChannelSupplierId != null && itdidaWayBillModel.ChannelSupplierId > 0)
                            {
                                List<V_SupportTrackModel> lstbestResult = null;
                                if (!string.IsNullOrWhiteSpace(itdidaWayBillModel.TrackNO))
                                {
                                    // This supplier uses a helper that also serves another
                                    // carrier, called with the track number and a null
                                    // configuration.
                                    lstbestResult = WanLiFuDALHelper.WanLiFuTrack(itdidaWayBillModel.TrackNO, null);
                                }
                                return SortlstReturn(lstbestResult);
                            }

                        }
                        #endregion

                        #region JunChuan等实时轨迹
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && ",galvotor,tormelix,calvitro,ralnezo,启跑线".LastIndexOf(userSession.LoginCompany) > -1)
                        {
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo,b.SupplierCode,d.FCOMPANYNAME CompanyName,c.FNUMBER Number from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id  left join T_BD_COMPANY d on c.FCOMPANYID=d.FID
                         where b.SupplierCode in ('JunChuan','dewei','XHDW','LT208')  and c.FID in @lstOrder  ");
                            WayBillModel itdidaWayBillModel = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (itdidaWayBillModel != null && itdidaWayBillModel.ChannelSupplierId != null && itdidaWayBillModel.ChannelSupplierId > 0)
                            {
                                List<V_SupportTrackModel> tracklst = null;
                                if (!string.IsNullOrWhiteSpace(itdidaWayBillModel.TrackNO))
                                {
                                    // The general helper runs with no docking configuration.
                                    tracklst = BsdexpDALHelper.QueryBsdexpTrack(itdidaWayBillModel, null);
                                    // The comparison string contains a full-width comma.
                                    // LastIndexOf is a substring test on it.
                                    if (",galvotor，".LastIndexOf(userSession.LoginCompany) > -1)
                                    {
                                        lstTrackModel.AddRange(tracklst);
                                    }
                                }
                                // The carrier list alone is returned, sorted.
                                return SortlstReturn(tracklst);
                            }

                        }
                        #endregion

                        #region FLASH,ASIA等接口轨迹
                        // FLASH is tried first and ASIA second. Either one returns when the
                        // waybill uses that channel.
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && (userSession.LoginCompany == "dalsalix" || userSession.LoginCompany == "teltevio"))
                        {
                            // This query reads V_SAL_WAYBILL, whose columns have no F prefix, and
                            // maps into V_WayBillModel rather than WayBillModel.
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,b.SupplierCode,c.TrackNo,c.Id,c.Marks from V_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.CHANNELSUPPLIERID=b.Id 
                                           where  b.SupplierCode='FLASH'  and c.Id in @lstOrder  ");
                            // This assigns the shared waybill variable, and the second supplier
                            // query below overwrites it.
                            waybill = conn.QueryFirstOrDefault<V_WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (waybill != null && waybill.ChannelSupplierId != null && waybill.ChannelSupplierId > 0)
                            {
                                if (!string.IsNullOrWhiteSpace(waybill.TrackNo))
                                {
                                    // The helper takes the track number, and only the routes of
                                    // the first response are used.
                                    var routeResponses = FlashExpressDALHelper.QueryRoutesBatch(waybill.TrackNo);
                                    if (routeResponses != null && routeResponses.Count > 0)
                                    {
                                        var routes = routeResponses[0].routes;
                                        if (routes != null && routes.Count > 0)
                                        {
                                            for (int i = 0; i < routes.Count; i++)
                                            {
                                                V_SupportTrackModel trackModel = new V_SupportTrackModel();
                                                trackModel.Marks = waybill.Marks;
                                                // Number holds the waybill id as text, not the
                                                // waybill number.
                                                trackModel.Number = waybill.Id.ToString();
                                                string routedAction = "";
                                                if (!string.IsNullOrWhiteSpace(routes[i].routedAction))
                                                {
                                                    routedAction = routes[i].routedAction.ToString();
                                                }
                                                string message = "";
                                                if (!string.IsNullOrWhiteSpace(routes[i].message))
                                                {
                                                    message = routes[i].message.ToString();
                                                }
                                                // Example: action PICKED and message Collected give
                                                // 'PICKED,Collected'. A blank action gives
                                                // ',Collected'.
                                                trackModel.TrackName = routedAction + "," + message;
                                                trackModel.TrackNo = waybill.TrackNo;
                                                string createDate = "";
                                                // The timestamp is converted only when the message
                                                // is non-blank. routes[i].message.ToString() throws
                                                // when message is null.
                                                if (!string.IsNullOrWhiteSpace(routes[i].message.ToString()))
                                                {
                                                    // routedAt is converted by
                                                    // ConvertTimeStampToDateTime, and ToString then
                                                    // formats the DateTime with the current culture.
                                                    createDate = ConvertTimeStampToDateTime(routes[i].routedAt).ToString();
                                                }
                                                trackModel.CreateDate = createDate;
                                                lstTrackModel.Add(trackModel);
                                            }
                                        }
                                    }
                                }
                                // Returns sorted once the channel has matched, even when the
                                // carrier gave no routes.
                                return SortlstReturn(lstTrackModel);
                            }
                            // This query is reached only when the first supplier channel did not
                            // match.
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,b.SupplierCode,c.TrackNo,c.Id,c.Marks from V_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.CHANNELSUPPLIERID=b.Id 
                                           where  b.SupplierCode = 'ASIA'  and c.Id in @lstOrder  ");
                            waybill = conn.QueryFirstOrDefault<V_WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (waybill != null && waybill.ChannelSupplierId != null && waybill.ChannelSupplierId > 0)
                            {
                                if (!string.IsNullOrWhiteSpace(waybill.TrackNo))
                                {
                                    WayBillModel asiaWayBill = new WayBillModel();
                                    asiaWayBill.Id = waybill.Id;
                                    // Only the waybill id is filled on the request model.
                                    var tracking = ASIAExpressDALHelper.QueryOrderTracking(asiaWayBill);
                                    if (tracking != null && tracking.TrackItems != null)
                                    {
                                        var trackItems = tracking.TrackItems;
                                        for (int i = 0; i < trackItems.Count; i++)
                                        {
                                            var tracks = trackItems[i].Tracks;
                                            // Each track item holds its own list of tracks, and
                                            // all of them are flattened into events.
                                            for (int j = 0; j < tracks.Count; j++)
                                            {
                                                var asiaTrack = tracks[j];
                                                V_SupportTrackModel trackModel = new V_SupportTrackModel();
                                                trackModel.Marks = waybill.Marks;
                                                trackModel.Number = waybill.Id.ToString();
                                                trackModel.TrackNo = waybill.TrackNo;
                                                // The event time is the carrier's Time text as
                                                // given.
                                                trackModel.CreateDate = asiaTrack.Time;
                                                string state = "";
                                                // Numeric states 0–6 map to fixed status labels. Any
                                                // other value leaves the label empty.
                                                if (asiaTrack.State == 0)
                                                {
                                                    state = "在途";
                                                }
                                                else if (asiaTrack.State == 1)
                                                {
                                                    state = "揽件";
                                                }
                                                else if (asiaTrack.State == 2)
                                                {
                                                    state = "问题件";
                                                }
                                                else if (asiaTrack.State == 3)
                                                {
                                                    state = "签收";
                                                }
                                                else if (asiaTrack.State == 4)
                                                {
                                                    state = "退签";
                                                }
                                                else if (asiaTrack.State == 5)
                                                {
                                                    state = "派件";
                                                }
                                                else if (asiaTrack.State == 6)
                                                {
                                                    state = "退件";
                                                }
                                                // Example: Rem 'Hub' with state 1 gives 'Hub,'
                                                // followed by that state's label. A state outside
                                                // the mapping gives just 'Hub,'.
                                                trackModel.TrackName = asiaTrack.Rem + "," + state;
                                                trackModel.TrackEnName = asiaTrack.Rem + "," + state;
                                                lstTrackModel.Add(trackModel);
                                            }
                                        }
                                    }
                                }
                                // Returns sorted once this channel has matched.
                                return SortlstReturn(lstTrackModel);
                            }
                        }
                        else if (userSession.LoginCompany == "jalvera" || userSession.LoginCompany == "gartemex" || userSession.LoginCompany == "lorrevik" || userSession.LoginCompany == "callano" || userSession.LoginCompany == "syterex" || userSession.LoginCompany == "eltalin" || userSession.LoginCompany == "Quasadex" || userSession.LoginCompany == "东马" || userSession.LoginCompany == "elnovel")
                        {
                            // GoodsName, QTY and Number are also selected for the event mapping
                            // below.
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,b.SupplierCode,c.TrackNo,c.Id,c.Marks,c.GoodsName,c.QTY,c.Number from V_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.CHANNELSUPPLIERID=b.Id 
                                           where  b.SupplierCode in ('SuNiao','YUNDAO','YAMEI','YAMEI1')  and c.Id in @lstOrder  ");
                            waybill = conn.QueryFirstOrDefault<V_WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (waybill != null && waybill.ChannelSupplierId != null && waybill.ChannelSupplierId > 0)
                            {
                                if (!string.IsNullOrWhiteSpace(waybill.TrackNo))
                                {
                                    // SuNiao returns only when it produced orders. Otherwise the
                                    // general return below still applies.
                                    if (waybill.SupplierCode?.ToUpper() == "SUNIAO")
                                    {
                                        WayBillModel suNiaoWayBill = new WayBillModel();
                                        suNiaoWayBill.Id = waybill.Id;
                                        suNiaoWayBill.TrackNO = waybill.TrackNo;
                                        // The request carries the waybill id and the carrier track
                                        // number.
                                        var suNiaoOrders = SuNiaoDALHelper.QueryOrderTracking(suNiaoWayBill);
                                        if (suNiaoOrders != null && suNiaoOrders.Count > 0)
                                        {
                                            for (int i = 0; i < suNiaoOrders.Count; i++)
                                            {
                                                // Each order's detailDtoList holds its events, and
                                                // all of them are flattened into the list.
                                                var detailList = suNiaoOrders[i].detailDtoList;
                                                for (int j = 0; j < detailList.Count; j++)
                                                {
                                                    var suNiaoTrack = detailList[j];
                                                    V_SupportTrackModel trackModel = new V_SupportTrackModel();
                                                    trackModel.Marks = waybill.Marks;
                                                    if (userSession.LoginCompany == "syterex")
                                                    {
                                                        // syterex shows the waybill number, the others show
                                                        // the id.
                                                        trackModel.Number = waybill.Number.ToString();
                                                    }
                                                    else
                                                    {
                                                        trackModel.Number = waybill.Id.ToString();
                                                    }
                                                    trackModel.TrackNo = waybill.TrackNo;
                                                    // occurDate is used as the event time as given.
                                                    trackModel.CreateDate = suNiaoTrack.occurDate;
                                                    trackModel.TrackName = suNiaoTrack.trackArea + "," + suNiaoTrack.comment;
                                                    trackModel.TrackEnName = suNiaoTrack.trackArea + "," + suNiaoTrack.comment;
                                                    lstTrackModel.Add(trackModel);
                                                }
                                            }
                                            // Returns only when orders came back. An empty result
                                            // goes on to the shared return below.
                                            return SortlstReturn(lstTrackModel);
                                        }
                                    }
                                    else if (waybill.SupplierCode == "YUNDAO" || waybill.SupplierCode == "YAMEI" || waybill.SupplierCode == "YAMEI1")
                                    {
                                        // The three remaining codes share one lookup that takes
                                        // the whole waybill row.
                                        HttpResponseModel response = WayBillDALHelper.GetWayBillTrack(waybill);
                                        // The full response is logged before it is checked.
                                        logger.Info("运道查询返回的信息：" + StringUtils.JsonToString(response));
                                        // The text "获取失败" marks a failed lookup. Any other message
                                        // is treated as success.
                                        if (response.msg != null && response.msg.ToString() != "获取失败")
                                        {
                                            // response.data is cast to OrderTrackResult, and only
                                            // the details of its first data entry are read.
                                            OrderTrackResult orderTrackResult = (OrderTrackResult)response.data;
                                            if (orderTrackResult != null)
                                            {
                                                // All carrier events take the container number of
                                                // the first stored event.
                                                string yunDaoInsideNo = lstTrackModel.Count <= 0 ? "" : lstTrackModel.FirstOrDefault().InsideNO;
                                                for (int i = 0; i < orderTrackResult.data[0].details.Count; i++)
                                                {
                                                    var detail = orderTrackResult.data[0].details[i];
                                                    V_SupportTrackModel trackModel = new V_SupportTrackModel();
                                                    trackModel.GoodsName = waybill.GoodsName;
                                                    // A null quantity becomes an empty string here,
                                                    // whereas an earlier region keeps it null.
                                                    trackModel.QTY = waybill.QTY == null ? "" : waybill.QTY.ToString();
                                                    trackModel.InsideNO = yunDaoInsideNo;
                                                    trackModel.Marks = waybill.Marks;
                                                    trackModel.Number = waybill.Id.ToString();
                                                    trackModel.TrackNo = waybill.TrackNo;
                                                    trackModel.CreateDate = detail.track_occur_date;
                                                    // Example: location LA and description Arrived give
                                                    // 'LA,Arrived'. With a blank location the text is
                                                    // just 'Arrived'.
                                                    trackModel.TrackName = string.IsNullOrWhiteSpace(detail.track_location) ? detail.track_description : detail.track_location + "," + detail.track_description;
                                                    // The English name follows the same rule, using the
                                                    // English description.
                                                    trackModel.TrackEnName = string.IsNullOrWhiteSpace(detail.track_location) ? detail.track_description_en : detail.track_location + "," + detail.track_description_en;
                                                    lstTrackModel.Add(trackModel);
                                                }
                                            }
                                        }
                                    }
                                    // Reached for every matched supplier with a track number,
                                    // unless the branch above returned. It returns even when
                                    // nothing was added.
                                    return SortlstReturn(lstTrackModel);
                                }
                            }
                        }
                        else if (userSession.LoginCompany == "启跑线" || userSession.LoginCompany == "calvitro" || userSession.LoginCompany == "tormelix")
                        {
                            // Seven supplier codes qualify, and the chain below chooses the helper
                            // by code.
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,b.SupplierCode,c.TrackNo,c.Id,c.Marks from V_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.CHANNELSUPPLIERID=b.Id 
                                           where  b.SupplierCode in('YDH','CNE','SanSe','XinZhiHui','YuTeng','TongDaYunTong','yyd')  and c.Id in @lstOrder  ");
                            waybill = conn.QueryFirstOrDefault<V_WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (waybill != null && waybill.ChannelSupplierId != null && waybill.ChannelSupplierId > 0)
                            {
                                List<V_SupportTrackModel> lstInterfaceTrack = new List<V_SupportTrackModel>();
                                // The waybill row is logged before the lookup.
                                logger.Info("查询CNE等轨迹：" + StringUtils.JsonToString(waybill));
                                if (!string.IsNullOrWhiteSpace(waybill.TrackNo))
                                {
                                    if (waybill.SupplierCode == "YDH")
                                    {
                                        // This helper and the next one receive the stored events
                                        // along with the waybill.
                                        lstInterfaceTrack = InterfaceDockingDALHelper.YDKTrack(waybill, lstTrackModel);
                                    }
                                    else if (waybill.SupplierCode == "CNE")
                                    {
                                        lstInterfaceTrack = InterfaceDockingDALHelper.CNETrack(waybill, lstTrackModel);
                                    }
                                    else if (waybill.SupplierCode == "SanSe")
                                    {
                                        string sanSeWebApiUrl = ConfigHelper.GetConfigValue(ConfigKey.SanSeOrderWebApiUrl);
                                        // The endpoint comes from the application configuration,
                                        // and the carrier events are appended to the stored ones.
                                        lstInterfaceTrack = YellowDuckDALHelper.HuaLeiGetTrack(sanSeWebApiUrl, waybill.TrackNo);
                                        lstTrackModel.AddRange(lstInterfaceTrack);
                                    }
                                    else if (waybill.SupplierCode == "TongDaYunTong")
                                    {
                                        // This supplier's endpoint is fixed in the code rather
                                        // than read from configuration.
                                        string tongDaUrl = "http://www.tdyt888.com:8082";
                                        lstInterfaceTrack = YellowDuckDALHelper.TongDaGetTrack(tongDaUrl, waybill.TrackNo);
                                        // Returns the carrier events alone, sorted.
                                        return SortlstReturn(lstInterfaceTrack);
                                    }
                                    else if (waybill.SupplierCode == "XinZhiHui")
                                    {
                                        // Looked up by track number and marks, and the events are
                                        // appended.
                                        lstInterfaceTrack = NewWisdomDALHelper.NewWisdomTrack(waybill.TrackNo, waybill.Marks);
                                        lstTrackModel.AddRange(lstInterfaceTrack);
                                    }
                                    else if (waybill.SupplierCode == "yyd")
                                    {
                                        lstInterfaceTrack = NewWisdomDALHelper.NewWisdomTrack_YYD(waybill.TrackNo, waybill.Marks);
                                        lstTrackModel.AddRange(lstInterfaceTrack);
                                    }
                                    else if (waybill.SupplierCode == "YuTeng")
                                    {
                                        // Trim removes surrounding spaces from the track number
                                        // before the lookup, and the carrier list is returned
                                        // alone.
                                        lstInterfaceTrack = YuTengDALHelper.QueryYuTengTrack(waybill.TrackNo.Trim());
                                        return SortlstReturn(lstInterfaceTrack);
                                    }
                                }
                                // Returns the stored list sorted, together with whatever the
                                // chosen branch added.
                                return SortlstReturn(lstTrackModel);
                            }
                        }
                        else if (userSession.LoginCompany == "EMS")
                        {
                            // No supplier filter is applied, so the first waybill in lstOrder is
                            // used whatever its channel.
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,b.SupplierCode,c.TrackNo,c.Id,c.Marks from V_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.CHANNELSUPPLIERID=b.Id 
                                           where  c.Id in @lstOrder  ");
                            waybill = conn.QueryFirstOrDefault<V_WayBillModel>(queryWaybillSql, new { lstOrder });
                            // No channel check. waybill is assumed non-null because the query
                            // matches any id in the list.
                            if (!string.IsNullOrWhiteSpace(waybill.TrackNo))
                            {
                                // The helper receives the stored events, and its result becomes
                                // the list.
                                lstTrackModel = GouZoonDALHelper.QueryLogisticTracking(waybill, lstTrackModel);
                                return SortlstReturn(lstTrackModel);
                            }
                        }
                        else if (userSession.LoginCompany == "norrevo")
                        {
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,b.SupplierCode,c.TrackNo,c.Id,c.Marks from V_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.CHANNELSUPPLIERID=b.Id 
                                           where  c.Id in @lstOrder  ");
                            waybill = conn.QueryFirstOrDefault<V_WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (!string.IsNullOrWhiteSpace(waybill.TrackNo))
                            {
                                // The carrier result replaces the stored events.
                                lstTrackModel = YiCangDALHelper.YiCangTrack(waybill.TrackNo);
                                return SortlstReturn(lstTrackModel);
                            }
                        }
                        else if (userSession != null && userSession.LoginCompany == "lanvivia")
                        {
                            // Only one supplier code qualifies here.
                            queryWaybillSql = string.Format(@"select b.Id as ChannelSupplierId,FTrackNo as TrackNo,b.SupplierCode from T_SAL_WAYBILL c left join v_BD_CHANNEL_SUPPLIER b on c.FCHANNELSUPPLIERID=b.Id 
                                           where  (b.SupplierCode='YellowDuck' )  and c.FID in @lstOrder  ");
                            WayBillModel yellowDuckWayBill = conn.QueryFirstOrDefault<WayBillModel>(queryWaybillSql, new { lstOrder });
                            if (yellowDuckWayBill != null && yellowDuckWayBill.ChannelSupplierId != null && yellowDuckWayBill.ChannelSupplierId > 0)
                            {
                                List<V_SupportTrackModel> lstYellowDuckTrack = new List<V_SupportTrackModel>();
                                string webApiUrl = "";
                                if (!string.IsNullOrWhiteSpace(yellowDuckWayBill.TrackNO))
                                {
                                    if (yellowDuckWayBill.SupplierCode == "YellowDuck")
                                    {
                                        webApiUrl = ConfigHelper.GetConfigValue(ConfigKey.YellowDuckOrderWebApiUrl);
                                    }
                                    // Without a configured endpoint, the stored events are
                                    // returned unsorted.
                                    if (string.IsNullOrWhiteSpace(webApiUrl))
                                    {
                                        return lstTrackModel;
                                    }
                                    // The configured endpoint and the track number go to the same
                                    // helper the other regions use.
                                    lstYellowDuckTrack = YellowDuckDALHelper.HuaLeiGetTrack(webApiUrl, yellowDuckWayBill.TrackNO);
                                }
                                // With no track number the new empty list is appended, which
                                // leaves the stored events as they are.
                                lstTrackModel.AddRange(lstYellowDuckTrack);
                                return SortlstReturn(lstTrackModel);
                            }
                        }
                        else if (userSession != null && userSession.LoginCompany == "飞越")
                        {
                            // Bag tracks are read from the bag tables and merged with the stored
                            // events.
                            queryWaybillSql = string.Format(@"select a.FId as Id, a.FNumber as Number,a.FMarks as Marks,a.FCREATEDATE as CreateDate,
												d.FName TrackName,isnull(d.FENAME,d.FName) TrackEnName,
												 d.FENAME as Location,'y' as TrackType  
												from T_SAL_WAYBILL a
												left join t_sal_bag_w b on a.FID = b.FWAYBILLID
												left join T_SAL_BAG_T c on c.FBAGID = b.FBAGID
												left join T_BD_SUPPORTINFO d on c.FTRACKID = d.fID
                                                where  a.FID in @lstOrder ");
                            // Because of the left joins, a waybill without bag tracks still yields
                            // rows, with empty name fields. All rows are added as they come.
                            List<V_SupportTrackModel> lstBagTrack = conn.Query<V_SupportTrackModel>(queryWaybillSql, new { lstOrder }).ToList();
                            if (lstBagTrack != null)
                            {
                                lstTrackModel.AddRange(lstBagTrack);
                            }
                            // Returns sorted for this company whether or not bag events were
                            // found.
                            return SortlstReturn(lstTrackModel);
                        }
                        #endregion

                        #region 派送单轨迹
                        // Delivery-order tracks are matched by the delivery number equal to the
                        // keyword, and typed 'd'.
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && ",ENT,".LastIndexOf(userSession.LoginCompany) > -1)
                        {
                            // Events are read from the delivery track tables. WaybillId is the
                            // constant 0, and InsideNO comes from the delivery's container number.
                            queryWaybillSql = @"select b.FNUMBER TrackCode,a.FId as Id, c.FNUMBER as Number,c.FMARKS as Marks,c.FCONTAINERNO as InsideNO,'' FAVIATIONMAINNO,
                            a.FCREATEDATE as CreateDate,b.FENAME  +' '+a.FREMARKS+' '+' '+b.FREMARKS as TrackEnName,
                              b.FNAME+' '+(case when a.FREMARKS='' then '' else ' '+a.FREMARKS end)+' '+b.FREMARKS as TrackName,
                            b.FREMARKS as Location,'d' as TrackType  ,a.FTRackId TrackId ,0 WaybillId,c.FQTY as QTY,w.FNAME CreaterName,c.FGOODSNAME as GoodsName
                            ,b.FCODE Code
                            from T_SAL_DELIVER_T a
						    left join T_SAL_DELIVER c on c.FID=a.FDELIVERID
                            inner join T_BD_SUPPORTINFO b on a.FTRACKID=b.FID 
                            left join T_SAL_DELIVER_Line sd_l on sd_l.FWAYBILLID=c.FID
							left join T_SAL_DELIVERLINE sdl on sdl.FID=sd_l.FLINEID
                            left join T_BD_STAFF w on w.FID=a.FCREATERID where c.FNUMBER=@TrackKeywords   ";
                            // Only the keyword is bound, and lstOrder plays no part in this query.
                            List<V_SupportTrackModel> lstDeliverTrack = conn.Query<V_SupportTrackModel>(queryWaybillSql, new { v_SupportTrackModel.TrackKeywords }).ToList();
                            if (lstDeliverTrack != null && lstDeliverTrack.Count > 0)
                            {
                                // Rows without a track name come from the left joins and are
                                // dropped.
                                lstDeliverTrack = lstDeliverTrack.Where(w => !string.IsNullOrWhiteSpace(w.TrackName)).ToList();
                                if (lstTrackModel != null && lstTrackModel.Count > 0)
                                {
                                    lstTrackModel.AddRange(lstDeliverTrack);
                                    // The delivery events are appended to the stored ones and
                                    // returned sorted.
                                    return SortlstReturn(lstTrackModel);
                                }
                                // Without stored events, the delivery events are returned alone.
                                return SortlstReturn(lstDeliverTrack);
                            }
                        }
                        #endregion
                    }
                }
                catch (Exception ex)
                {
                    // Rethrowing with "throw ex" resets the stack trace to this line.
                    throw ex;
                }

                // Applies only on the obredex path, where lstPalletNumbers was filled.
                if (lstTrackModel != null && lstTrackModel.Count > 0 && lstPalletNumbers != null && lstPalletNumbers.Count > 0)
                {
                    //补充柜号
                    string insideNo = lstTrackModel.Where(w => !string.IsNullOrWhiteSpace(w.InsideNO))?.Select(s => s.InsideNO)?.FirstOrDefault();
                    // Example: events with InsideNO null, C1 and null give insideNo C1, and both
                    // empty events receive C1.
                    foreach (V_SupportTrackModel item in lstTrackModel)
                    {
                        // Matched by WaybillId against the combine/FID column. Number is
                        // overwritten only when marks are found.
                        string marks = lstPalletNumbers.Where(w => w.FID == item.WayBillId).Select(s => s.FMARKS as string).FirstOrDefault();
                        // Number is read with the same key as marks, so both come from the same
                        // pallet row.
                        string number = lstPalletNumbers.Where(w => w.FID == item.WayBillId).Select(s => s.FNUMBER as string).FirstOrDefault();
                        if (!string.IsNullOrWhiteSpace(marks))
                        {
                            item.Marks = marks;
                            // Number is overwritten together with marks, even when the pallet
                            // row's number is empty.
                            item.Number = number;

                        }
                        if (string.IsNullOrWhiteSpace(item.InsideNO))
                        {
                            // Only blank container numbers are filled, and existing ones are kept.
                            item.InsideNO = insideNo;
                        }
                    }
                }
                // Every path through the main branch ends in SortlstReturn, unless it returned
                // early above.
                return SortlstReturn(lstTrackModel);
            }
            // Reached by the evdadex branch. Its list is returned unsorted.
            return lstTrackModel;
        }
    }
}
