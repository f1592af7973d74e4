/*
 * Reads and writes sign-for and delivery records for waybills in SQL Server through Dapper. Each
 * method opens its own connection. Each HttpResponseModel method starts with code 1 and sets code
 * 0 only on its success path. The two query methods find waybills by number and attach image URIs
 * from one of two image tables. The insert methods resolve a set of waybills, refuse the batch if
 * a tracking row with the same looked-up track id already exists, then write images, remarks and
 * tracking rows. InsertWaybillSignForMsg also checks statuses against a company-dependent allow
 * list and, on a first sign, calls SignForPushMessage to queue per-customer push messages. Each
 * method catches Exception and turns it into a fixed failure message or a log entry.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL

{
    /// <summary>
    /// 订单签收单数据库操作
    /// </summary>
    public class SigForDALHelpr
    {
        /// <summary>
        /// Shared log4net logger used for SQL text, sign-for request payloads, push lists and push
        /// errors.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// 查询订单签收单信息
        /// </summary>
        /// <param name="vwb"></param>
        /// <returns></returns>
        public static HttpResponseModel SelectSignForMsg(V_WayBillModel_SignFor vwb,UserSession us)
        {
            // Code 1 marks failure by default, so every early return and the catch block report
            // failure unless a success path sets code 0.
            HttpResponseModel oHttpResponseModel = new HttpResponseModel();
            oHttpResponseModel.code = 1;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    object param = null;
                    // For the listed login companies, a comma-separated Number becomes an IN list.
                    // Replacing "," with "','" and then splitting on "','" amounts to splitting on
                    // commas: "A,B" becomes "A','B" and then ["A","B"]. Dapper expands @Numbers
                    // into one parameter per element. A null Number throws here and ends in the
                    // catch.
                    if ((us.LoginCompany == "WQ" || us.LoginCompany == "泛亚") && vwb.Number.Contains(","))
                    {
                        // The replaced text is written back into vwb.Number, so the caller's model
                        // holds the quoted form after this call.
                        vwb.Number = vwb.Number.Replace(",", "','");
                    sql = "select FID AS Id ,FSIGNREMARKS as SignRemarks,FCUSTOMERID as CustomerId,FSTATUS Status from  [dbo].[T_SAL_WAYBILL] where FNUMBER in @Numbers";
                    param = new { Numbers = vwb.Number.Split(new[] { "','" }, StringSplitOptions.None) };
                }
                    else
                    {
                    sql="select FID AS Id ,FSIGNREMARKS as SignRemarks,FCUSTOMERID as CustomerId,FSTATUS Status from  [dbo].[T_SAL_WAYBILL] where FNUMBER = @Number ";
                    param = new { vwb.Number };
                       
                    }
                    #region 获取数据库签收单信息内容
                    // QueryFirstOrDefault keeps only the first matching row, so with several
                    // numbers only one waybill and its images are returned.
                    V_WayBillModel_SignFor vW= conn.QueryFirstOrDefault<V_WayBillModel_SignFor>(sql, param);
                    if (vW == null) { oHttpResponseModel.msg = "数据库中没有该订单"; return oHttpResponseModel; }
                   // Image rows are matched by the waybill id found above. That id comes from the
                   // database as a numeric value, not from the caller's text.
                   var sql1 =string.Format( "select FIMAGEURI as Imageuri  from T_SAL_WAYBILL_I where FWAYBILLID={0} " ,vW.Id);
                    List<SignForModel> vms = conn.Query<SignForModel>(sql1).ToList();
                    vW.ImageUri = vms.Select(x => x.Imageuri).ToList();
                    #endregion
                    // Success is reported even when the waybill has no images; ImageUri is then an
                    // empty list.
                    oHttpResponseModel.code = 0;
                    oHttpResponseModel.data = vW;
                    return oHttpResponseModel;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a null session, Number or connection failure, yields
                // this generic message with code 1.
                oHttpResponseModel.msg = "服务器错误请联系管理员";
            }
            return oHttpResponseModel;
        }
        /// <summary>
        /// 插入订单签收单信息
        /// </summary>
        /// <param name="_WayBillModel_SignFor"></param>
        /// <param name="oUserSession"></param>
        /// <returns></returns>
        public static HttpResponseModel InsertSignForMsg(V_WayBillModel_SignFor _WayBillModel_SignFor, UserSession oUserSession)
        {
            HttpResponseModel oHttpResponseModel = new HttpResponseModel();
            oHttpResponseModel.code = 1;
            try
            {
                // An Ids value containing "_" is read as InsideNO and Marks instead of an id list.
                // "C1_M1" gives InsideNO "C1" and Marks "M1", and with "a_b_c" Marks is "b". Ids
                // is then cleared so the id-list branch below is skipped.
                if (!string.IsNullOrWhiteSpace(_WayBillModel_SignFor.Ids))
                {
                    if (_WayBillModel_SignFor.Ids.Contains("_"))
                    {
                        _WayBillModel_SignFor.InsideNO = _WayBillModel_SignFor.Ids.Split('_')[0];
                        _WayBillModel_SignFor.Marks = _WayBillModel_SignFor.Ids.Split('_')[1];
                        _WayBillModel_SignFor.Ids = null;
                    }
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    List<V_WayBillModel_SignFor> list = new List<V_WayBillModel_SignFor>();
                    // Three lookups run in order, and each one that applies replaces list. If
                    // several are filled, Number wins over Ids, and Ids wins over the
                    // InsideNO/Marks container lookup.
                    if (!string.IsNullOrWhiteSpace(_WayBillModel_SignFor.InsideNO) && !string.IsNullOrWhiteSpace(_WayBillModel_SignFor.Marks))
                    {
                        // The container lookup matches waybills by mark that are linked to any
                        // container whose InsideNO matches.
                        sql = @"select FID AS Id ,FSIGNREMARKS as SignRemarks,FCUSTOMERID as CustomerId from  [dbo].[T_SAL_WAYBILL] where FMARKS=@Marks 
                                                 AND FID IN (SELECT FWaybillId from  T_SAL_CONTAINER_W a left join V_SAL_Container b on b.Id=a.FCONTAINERID where b.InsideNO=@InsideNO)
                                                
                                                ";
                        list = conn.Query<V_WayBillModel_SignFor>(sql, new { _WayBillModel_SignFor.Marks, _WayBillModel_SignFor.InsideNO }).ToList();
                    }
                    if (!string.IsNullOrWhiteSpace(_WayBillModel_SignFor.Ids))
                    {
                         sql = "select FID AS Id ,FSIGNREMARKS as SignRemarks,FCUSTOMERID as CustomerId from  [dbo].[T_SAL_WAYBILL] where FId in @Ids ";
                        // Ids is a comma-separated list of numeric waybill ids. A non-numeric or
                        // empty element makes long.Parse throw, which ends in the catch with the
                        // failure message.
                        list = conn.Query<V_WayBillModel_SignFor>(sql, new { Ids = _WayBillModel_SignFor.Ids.Split(',').Select(s => long.Parse(s)).ToList() }).ToList();
                    }
                    if (!string.IsNullOrWhiteSpace(_WayBillModel_SignFor.Number))
                    {
                        sql = "select FID AS Id ,FSIGNREMARKS as SignRemarks,FCUSTOMERID as CustomerId from  [dbo].[T_SAL_WAYBILL] where FNUMBER = @Number ";
                        list = conn.Query<V_WayBillModel_SignFor>(sql, new { _WayBillModel_SignFor.Number }).ToList();

                    }
                    // With no waybill found, nothing is written and the user is asked to check the
                    // input.
                    if (!(list != null && list.Count > 0))
                    {
                        oHttpResponseModel.msg = "没查到该派送单，请检查是否输入错误";
                        return oHttpResponseModel;
                    }
                    sql = string.Format("select FId from T_BD_SUPPORTINFO where FNUMBER='PSWC'");
                    // QueryFirstOrDefault<long> returns 0 when no support-info row has this
                    // number, so tracking rows would then carry track id 0.
                    long trackId = conn.QueryFirstOrDefault<long>(sql);
                    List<SignForModel> ss = new List<SignForModel>();
                    List<long?> arr = new List<long?>();
                    List<SupportTrackModel> supportTracks = new List<SupportTrackModel>();
                    // One image row is built for each waybill and image: 2 waybills and 3 images
                    // give 6 rows. Each waybill also gets one tracking row with the shared track
                    // id. A null ImageUri throws in the inner loop.
                    for (int i = 0; i < list.Count; i++)
                    {
                        foreach (var d in _WayBillModel_SignFor.ImageUri)
                        {
                            ss.Add(new SignForModel { WayBillId = list[i].Id, Imageuri = d, CreaterId = oUserSession.UserId, ModifierId = oUserSession.UserId });
                        }
                        arr.Add(list[i].Id);
                        //添加跟踪
                        SupportTrackModel model = new SupportTrackModel { WayBillId = list[i].Id, TrackId = trackId, CreaterId = oUserSession.UserId };
                        supportTracks.Add(model);

                    }
                    if (arr.Count >0)
                    {
                        // If any selected waybill already has a tracking row with this track id,
                        // the whole batch is refused before anything is written.
                        sql = string.Format("select FID from T_SAL_WAYBILL_T where FWAYBILLID in @ids and FTRACKID=@TrackId");
                        List<long> ii = conn.Query<long>(sql, new { ids = arr, TrackId = trackId }).ToList();
                        if (ii.Count > 0)
                        {
                            oHttpResponseModel.msg = "派送单已签收，请检查是否输入错误";
                            return oHttpResponseModel;
                        }
                        // Existing images of all selected waybills are deleted first, so the new
                        // set replaces the old one rather than adding to it.
                        sql = string.Format(@"delete T_SAL_WAYBILL_I where FWAYBILLID In @Ids ");

                        int c5 = conn.Execute(sql, new { Ids = arr });
                        // Passing a list to Execute makes Dapper run the insert once per element.
                        // FCREATERID is filled from CreaterId, and ModifierId is not stored.
                        sql = string.Format(@"insert  T_SAL_WAYBILL_I(FWAYBILLID,FIMAGEURI,FCREATERID) VALUES(@WayBillId,@Imageuri,@CreaterId);");

                        c5 = conn.Execute(sql, ss);
                        // All selected waybills receive the same SignRemarks text.
                        sql = "update T_SAL_WAYBILL set FSIGNREMARKS=@SignRemarks where FID in @Ids;";
                        c5 = conn.Execute(sql, new { Ids = arr, _WayBillModel_SignFor.SignRemarks });
                        // The tracking rows are written last. These are the rows the duplicate
                        // check above looks for on a later call.
                        sql = string.Format(@"insert  T_SAL_WAYBILL_T(FWAYBILLID,FTRACKID,FCREATERID) VALUES(@WayBillId,@TrackId,@CreaterId);");

                        c5 = conn.Execute(sql, supportTracks);
                        oHttpResponseModel.msg = "签收信息添加成功";
                        oHttpResponseModel.code = 0;
                        return oHttpResponseModel;

                    }
                    else
                    {
                        oHttpResponseModel.msg = "签收信息添加失败,未找到相应派送单";
                    }
                }
            }
            catch (Exception ex)
            {
                oHttpResponseModel.msg = "签收信息添加失败";
            }
            return oHttpResponseModel;
        }
        /// <summary>
        /// 查询运单签收单信息
        /// </summary>
        /// <param name="vwb"></param>
        /// <param name="us"></param>
        /// <returns></returns>
        public static HttpResponseModel QuerySignForMsg(V_WayBillModel_SignFor vwb, UserSession us)
        {
            HttpResponseModel oHttpResponseModel = new HttpResponseModel();
            oHttpResponseModel.code = 1;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    object param = null;
                    // Same flow as SelectSignForMsg, but a third login company is also allowed the
                    // comma-separated IN lookup.
                    if ((us.LoginCompany == "WQ" || us.LoginCompany == "泛亚" || us.LoginCompany== "鑫宏") && vwb.Number.Contains(","))
                    {
                        vwb.Number = vwb.Number.Replace(",", "','");
                        sql = "select FID AS Id ,FSIGNREMARKS as SignRemarks,FCUSTOMERID as CustomerId,FSTATUS Status from  [dbo].[T_SAL_WAYBILL] where FNUMBER in @Numbers";
                        param = new { Numbers = vwb.Number.Split(new[] { "','" }, StringSplitOptions.None) };
                    }
                    else
                    {
                        sql = "select FID AS Id ,FSIGNREMARKS as SignRemarks,FCUSTOMERID as CustomerId,FSTATUS Status from  [dbo].[T_SAL_WAYBILL] where FNUMBER = @Number ";
                        param = new { vwb.Number };

                    }
                    #region 获取数据库签收单信息内容
                    // Only the first matching waybill is returned, as in SelectSignForMsg.
                    V_WayBillModel_SignFor vW = conn.QueryFirstOrDefault<V_WayBillModel_SignFor>(sql, param);
                    if (vW == null) { oHttpResponseModel.msg = "数据库中没有该订单"; return oHttpResponseModel; }
                    // Images here come from the generic file table, filtered to this table name
                    // and the SignFor type. @Id is bound from the Id property of vW, passed as the
                    // parameter object below.
                    var sql1 = string.Format("select FILEURL as Imageuri  from T_BD_FILE where TABLEDATAID = @Id and FORTABLE='T_SAL_WAYBILL' and TYPE='SignFor'  "  , vwb.Id);
                    List<SignForModel> vms = conn.Query<SignForModel>(sql1, vW).ToList();
                    vW.ImageUri = vms.Select(x => x.Imageuri).ToList();
                    #endregion
                    oHttpResponseModel.code = 0;
                    oHttpResponseModel.data = vW;
                    return oHttpResponseModel;
                }
            }
            catch (Exception ex)
            {
                oHttpResponseModel.msg = "服务器错误请联系管理员";
            }
            return oHttpResponseModel;
        }
        /// <summary>
        /// 插入订单签收单信息
        /// </summary>
        /// <param name="_WayBillModel_SignFor"></param>
        /// <param name="oUserSession"></param>
        /// <returns></returns>
        public static HttpResponseModel InsertWaybillSignForMsg(V_WayBillModel_SignFor _WayBillModel_SignFor, UserSession oUserSession)
        {
            HttpResponseModel oHttpResponseModel = new HttpResponseModel();
            oHttpResponseModel.code = 1;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    
                    List<V_WayBillModel_SignFor> list = new List<V_WayBillModel_SignFor>();
                    // Lookup here is by Number only. A blank Number leaves list empty, and the
                    // not-found message below is returned.
                    if (!string.IsNullOrWhiteSpace(_WayBillModel_SignFor.Number))
                    {
                        // The listed companies may send several comma-separated numbers, split
                        // exactly as in SelectSignForMsg; every matching waybill is kept, not just
                        // the first.
                        if ((oUserSession.LoginCompany == "WQ" || oUserSession.LoginCompany == "泛亚" || oUserSession.LoginCompany == "鑫宏") && _WayBillModel_SignFor.Number.Contains(","))
                        {
                            _WayBillModel_SignFor.Number = _WayBillModel_SignFor.Number.Replace(",", "','");
                            sql = "select FID AS Id ,FSIGNREMARKS as SignRemarks,FCUSTOMERID as CustomerId,FSTATUS Status from  [dbo].[T_SAL_WAYBILL] where FNUMBER in @Numbers";
                            list = conn.Query<V_WayBillModel_SignFor>(sql, new { Numbers = _WayBillModel_SignFor.Number.Split(new[] { "','" }, StringSplitOptions.None) }).ToList();
                        }
                        else
                        {
                            sql = "select FID AS Id ,FSIGNREMARKS as SignRemarks,FCUSTOMERID as CustomerId,FSTATUS Status from  [dbo].[T_SAL_WAYBILL] where FNUMBER = @Number ";
                            logger.Info("查询运单Sql:" + sql);
                            list = conn.Query<V_WayBillModel_SignFor>(sql, new { _WayBillModel_SignFor.Number }).ToList();

                        }
                    }
                    // Companies in this list may sign again a waybill that is already signed. The
                    // same list decides whether a repeated sign is accepted below.
                    var whiteList = new List<string>() { "威达", "扬城", "菲立扬","中运", "鑫宏" };
                    List<string> afterFilterStatus = new List<string>() {
                        WayBillStatus.Shipped,
                    };
                    // Allowed statuses are built per company: always Shipped, plus SignFor for
                    // whitelisted companies, plus PartShipped for the two named here.
                    if (whiteList.Contains(oUserSession.LoginCompany))
                    {
                        afterFilterStatus.Add(WayBillStatus.SignFor);
                    }
                    if (new List<string>() { "扬城", "菲立扬" }.Contains(oUserSession.LoginCompany))
                    {
                        afterFilterStatus.Add(WayBillStatus.PartShipped);
                    }
                    List<long> hasOutList = new List<long>();
                    // The error message echoes the Number text, which for multi-number input is
                    // the quoted form produced above.
                    if (!(list != null && list.Count > 0))
                    {
                        oHttpResponseModel.msg =$"没查到运单{_WayBillModel_SignFor.Number}，请检查是否输入错误";
                        return oHttpResponseModel;
                    }
                    if (list != null && list.Count > 0)
                    {
                        // Except yields every status of the selected waybills that is not in the
                        // allowed list. A single waybill outside it rejects the whole batch.
                        List<string> vStatus = list.Select(s => s.Status).ToList();
                        var notExistStatusList = vStatus.Except(afterFilterStatus).ToList();
                        // Ids of partly shipped waybills are collected here. They still get
                        // images, but their status and remarks are not updated below.
                        hasOutList = list.Where( w => w.Status == WayBillStatus.PartShipped).Select(s => s.Id.GetValueOrDefault()).ToList();
                        if (notExistStatusList!=null && notExistStatusList.Count>0)
                        {
                            oHttpResponseModel.msg = $"运单{_WayBillModel_SignFor.Number}未出货，不可签收";
                            return oHttpResponseModel;
                        }
                    }
                    sql = string.Format("select FId from T_BD_SUPPORTINFO where FNUMBER='PSWC'");
                    // Same fixed support-info lookup as InsertSignForMsg; 0 if the row is missing.
                    long trackId = conn.QueryFirstOrDefault<long>(sql);
                    List<SignForModel> _SignForModels = new List<SignForModel>();
                    List<long> arr = new List<long>();
                    List<SupportTrackModel> supportTracks = new List<SupportTrackModel>();
                    // Builds one image row for each waybill and image, the id list and one
                    // tracking row per waybill. Ids are added through ToInt32 and stored in a
                    // List<long>.
                    for (int i = 0; i < list.Count; i++)
                    {
                        foreach (var d in _WayBillModel_SignFor.ImageUri)
                        {
                            _SignForModels.Add(new SignForModel { WayBillId = list[i].Id, Imageuri = d, CreaterId = oUserSession.UserId, ModifierId = oUserSession.UserId });
                        }
                        arr.Add(list[i].Id.ToInt32());
                        //添加跟踪
                        SupportTrackModel model = new SupportTrackModel { WayBillId = list[i].Id, TrackId = trackId, CreaterId = oUserSession.UserId };
                        supportTracks.Add(model);

                    }
                    if (arr.Count > 0)
                    {
                        // The duplicate check counts waybills that already have the signed
                        // tracking row.
                        sql = string.Format("select FID from T_SAL_WAYBILL_T where FWAYBILLID in @ids and FTRACKID=@TrackId");
                        List<long> idList = conn.Query<long>(sql, new { ids = arr, TrackId = trackId }).ToList();
                        bool IsFirstSign = true;
                        // For whitelisted companies a repeat is accepted and only images, remarks
                        // and status are refreshed, with no new tracking row and no push. Other
                        // companies get a refusal and nothing is written.
                        if (idList.Count > 0)
                        {
                            if (whiteList.Contains(oUserSession.LoginCompany))
                            {
                                IsFirstSign = false;
                            }
                            else
                            {
                                oHttpResponseModel.msg = "运单已签收，请检查是否输入错误";
                                return oHttpResponseModel;
                            }
                            
                        }
                        // Old sign-for files of all selected waybills are removed before the new
                        // ones are inserted, so each call replaces the image set.
                        sql = string.Format(@"delete T_BD_FILE where TABLEDATAID In @Ids and FORTABLE='T_SAL_WAYBILL' and TYPE='SignFor' ");

                        int c5 = conn.Execute(sql, new { Ids = arr });
                        sql = string.Format(@"insert  T_BD_FILE(TABLEDATAID,FILEURL,FORTABLE,TYPE) VALUES(@WayBillId,@Imageuri,'T_SAL_WAYBILL','SignFor');");

                        c5 = conn.Execute(sql, _SignForModels);
                        // Status and remarks are updated only for ids not in hasOutList. With
                        // waybills 1 (Shipped) and 2 (PartShipped), only 1 is set to SignFor while
                        // both get images.
                        var allowUpdateIds = new List<long>();
                        if (hasOutList!=null &&  hasOutList.Count > 0)
                        {
                            allowUpdateIds= arr.Except(hasOutList).ToList();
                        }
                        else
                        {
                            allowUpdateIds = arr;
                        }
                        logger.Info("运单上传签收图片参数"+JsonConvert.SerializeObject(_WayBillModel_SignFor));
                        // The update sets FSTATUS to SignFor together with the remarks for the
                        // allowed ids.
                        sql = "update T_SAL_WAYBILL set FSIGNREMARKS=@SignRemarks,FSTATUS=@Status where FID in @Ids;";
                        c5 = conn.Execute(sql, new { Ids = allowUpdateIds, _WayBillModel_SignFor.SignRemarks, Status = WayBillStatus.SignFor });
                        // Only a first sign writes tracking rows and sends the push. The push uses
                        // arr, so partly shipped waybills are included.
                        if (IsFirstSign)
                        {
                            sql = string.Format(@"insert  T_SAL_WAYBILL_T(FWAYBILLID,FTRACKID,FCREATERID) VALUES(@WayBillId,@TrackId,@CreaterId);");
                            c5 = conn.Execute(sql, supportTracks);
                            oHttpResponseModel.msg = "签收信息添加成功";
                            // SignForPushMessage catches and logs its own exceptions, so a push
                            // failure does not change the success response.
                            SignForPushMessage(arr, oUserSession);
                        }
                        else
                        {
                            // A repeated sign by a whitelisted company still returns code 0, but
                            // with a different message.
                            oHttpResponseModel.msg = "签收信息重复添加成功";
                        }
                        oHttpResponseModel.code = 0;
                        return oHttpResponseModel;

                    }
                    else
                    {
                        oHttpResponseModel.msg = "签收信息添加失败,未找到相应派送单";
                    }
                }
            }
            catch (Exception ex)
            {
                oHttpResponseModel.msg = "签收信息添加失败";
            }
            return oHttpResponseModel;
        }

        /// <summary>
        /// Loads customer, order and port data for the given waybills in one query, then queues one
        /// push message per result row that has an openid. Exceptions are logged and not rethrown.
        /// </summary>
        public static void SignForPushMessage(List<long> lstWaybill, UserSession userSession) {

            try
            {
                logger.Info("签收推送："+ JsonConvert.SerializeObject(lstWaybill));
                List<AppletMessageModel> models = new List<AppletMessageModel>();

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {// 获取相应客户和关系的微信推送

                    // A null or empty list skips the query, models stays empty and nothing is
                    // pushed.
                    if (lstWaybill != null && lstWaybill.Count > 0)
                    {
                        // Dapper expands @Ids into a parenthesised list with one parameter per
                        // id. STUFF(... FOR XML PATH('')) joins the values with commas
                        // and removes the leading comma. Marks are de-duplicated by GROUP BY, but
                        // order numbers are not.
                        var sql = $@" With CustomerWaybills AS (
                                SELECT DISTINCT FCUstomerId
                                FROM T_SAL_WAYBILL 
                                WHERE FId IN @Ids
                            ),
                            CustomerOrderInfo AS (
                                SELECT 
                                    w.FCUstomerId,w.FPORTID,bs.FNAME PortName,
                                    OrderNumbers = STUFF((
                                        SELECT ',' + w2.FNUMBER 
                                        FROM T_SAL_WAYBILL w2
                                        WHERE w2.FCUstomerId = w.FCUstomerId 
                                            AND w2.FId IN @Ids
                                        FOR XML PATH('')
                                    ), 1, 1, ''),
                                    Marks = STUFF((
                                        SELECT ',' + w3.FMARKS 
                                        FROM T_SAL_WAYBILL w3
                                        WHERE w3.FCUstomerId = w.FCUstomerId 
                                            AND w3.FId IN @Ids
                                        GROUP BY w3.FMARKS  -- 去重
                                        FOR XML PATH('')
                                    ), 1, 1, '')
                                FROM T_SAL_WAYBILL w
                                left join T_BD_SUPPORTINFO bs on bs.FID=w.FPORTID
                                WHERE w.FId IN @Ids
                                GROUP BY w.FCUstomerId,w.FPORTID,bs.FNAME 
                            )
                            SELECT DISTINCT 
                                c.FOPENID as openid,
                                c.FCLIENTID as ClientId,
                                c.FCOMPANY as CompanyName,
                                coi.OrderNumbers as OrderId,
                                coi.PortName as Remarks,
                                c.FId,
                                coi.Marks
                            FROM T_BD_CUSTOMER c
                            INNER JOIN CustomerOrderInfo coi ON c.FID = coi.FCUstomerId
                            WHERE c.FID IN (SELECT FCUstomerId FROM CustomerWaybills);";

                        // Rows are grouped by customer and port, so a customer whose waybills span
                        // two ports yields two rows and two messages. The order-number and mark
                        // lists are built per customer, so both rows carry the same lists.
                        models = conn.Query<AppletMessageModel>(sql, new { Ids = lstWaybill }).ToList();
                    }
                    if (models != null && models.Count > 0)
                    {
                       
                        foreach (var m in models)
                        {
                            // Long order lists are cut to 200 characters and then back to the last
                            // comma, so no partial number is sent. For example, a 250-character
                            // list keeps the text before the last comma among its first 200
                            // characters. If those 200 characters hold no comma, LastIndexOf gives
                            // -1 and Substring throws; the catch logs it and the remaining rows
                            // are not pushed.
                            if (!string.IsNullOrWhiteSpace(m.OrderId) && m.OrderId.Length > 200)
                            {
                                m.OrderId= m.OrderId.Substring(0, 200);
                                m.OrderId = m.OrderId.Substring(0, m.OrderId.LastIndexOf(","));
                            }
                            // Marks are shortened with the same 200-character, last-comma rule as
                            // order numbers.
                            if (!string.IsNullOrWhiteSpace(m.Marks) && m.Marks.Length > 200)
                            {
                                m.Marks= m.Marks.Substring(0, 200);
                                m.Marks = m.Marks.Substring(0, m.Marks.LastIndexOf(","));
                            }
                            // The port name in Remarks is cut at 200 characters with no comma
                            // handling.
                            if (!string.IsNullOrWhiteSpace(m.Remarks) && m.Remarks.Length > 200) {
                                m.Remarks = m.Remarks.Substring(0, 200);
                            }
                            // Rows without an openid are skipped, so customers without a linked
                            // WeChat identity get no message.
                            if (!string.IsNullOrWhiteSpace(m.openid))
                            {
                                m.templateId = "WECHAT_TEMPLATE_ID";

                                // The operation time is the server's local time in the current
                                // culture's default format.
                                m.OperationDate=DateTime.Now.ToString();
                                m.Status = WayBillStatus.SignFor;
                                //获取公司的AppName简称
                                var companyModel = CommonCache.GetCompanyInfo(m.CompanyName);
                                //重置这次推送的对象公司
                                m.CompanyName = companyModel.ShortName;
                                // Messages are queued one at a time; rows already queued stay
                                // queued if a later row throws.
                                AppletMessageDALHelper.AddPushMessage(m, userSession);
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the caller receives no signal of the
                // failure.
                logger.Error(ex.Message);
            }


        }

        /// <summary>
        /// 派送扫描
        /// </summary>
        /// <param name="_WayBillModel_SignFor"></param>
        /// <param name="oUserSession"></param>
        /// <returns></returns>
        public static HttpResponseModel DeliveryScan(V_WayBillModel_SignFor _WayBillModel_SignFor, UserSession oUserSession)
        {
            HttpResponseModel oHttpResponseModel = new HttpResponseModel();
            oHttpResponseModel.code = 1;
            try
            {
                // Same Ids convention as InsertSignForMsg: "InsideNO_Marks" switches to the
                // container lookup, and a plain value is a comma-separated id list.
                if (!string.IsNullOrWhiteSpace(_WayBillModel_SignFor.Ids))
                {
                    if (_WayBillModel_SignFor.Ids.Contains("_"))
                    {
                        _WayBillModel_SignFor.InsideNO = _WayBillModel_SignFor.Ids.Split('_')[0];
                        _WayBillModel_SignFor.Marks = _WayBillModel_SignFor.Ids.Split('_')[1];
                        _WayBillModel_SignFor.Ids = null;
                    }
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    List<V_WayBillModel_SignFor> list = new List<V_WayBillModel_SignFor>();
                    // Only the container lookup and the id-list lookup exist here. If both apply,
                    // the id list replaces the container result.
                    if (!string.IsNullOrWhiteSpace(_WayBillModel_SignFor.InsideNO) && !string.IsNullOrWhiteSpace(_WayBillModel_SignFor.Marks))
                    {
                        sql = @"select FID AS Id ,FSIGNREMARKS as SignRemarks,FCUSTOMERID as CustomerId from  [dbo].[T_SAL_WAYBILL] where FMARKS=@Marks 
                                                 AND FID IN (SELECT FWaybillId from  T_SAL_CONTAINER_W a left join V_SAL_Container b on b.Id=a.FCONTAINERID where b.InsideNO=@InsideNO)
                                                
                                                ";
                        list = conn.Query<V_WayBillModel_SignFor>(sql, new { _WayBillModel_SignFor.Marks, _WayBillModel_SignFor.InsideNO }).ToList();
                    }
                    if (!string.IsNullOrWhiteSpace(_WayBillModel_SignFor.Ids))
                    {
                        sql = "select FID AS Id ,FSIGNREMARKS as SignRemarks,FCUSTOMERID as CustomerId from  [dbo].[T_SAL_WAYBILL] where FId in @Ids ";
                        // Non-numeric ids make long.Parse throw, and the catch reports the
                        // start-of-delivery failure.
                        list = conn.Query<V_WayBillModel_SignFor>(sql, new { Ids = _WayBillModel_SignFor.Ids.Split(',').Select(s => long.Parse(s)).ToList() }).ToList();
                    }
                    if (!(list != null && list.Count > 0))
                    {
                        oHttpResponseModel.msg = "没查到该派送单，请检查是否输入错误";
                        return oHttpResponseModel;
                    }
                    // The delivery track id comes from a different support-info number than the
                    // sign-for methods. It is 0 when the row is missing.
                    sql = string.Format("select FId from T_BD_SUPPORTINFO where FNUMBER='PSZ'");
                    long trackId = conn.QueryFirstOrDefault<long>(sql);
                    List<long?> arr = new List<long?>();
                    List<SupportTrackModel> supportTracks = new List<SupportTrackModel>();
                    for (int i = 0; i < list.Count; i++)
                    {
                        arr.Add(list[i].Id);
                        //添加跟踪
                        SupportTrackModel model = new SupportTrackModel { WayBillId = list[i].Id, TrackId = trackId, CreaterId = oUserSession.UserId };
                        supportTracks.Add(model);

                    }
                    // No images are handled here; only remarks and tracking rows are written.
                    if (arr.Count > 0)
                    {
                        // A waybill that already has this delivery tracking row blocks the whole
                        // batch, so a delivery scan is recorded at most once per waybill.
                        sql = string.Format("select FID from T_SAL_WAYBILL_T where FWAYBILLID in @ids and FTRACKID=@TrackId");
                        List<long> ii = conn.Query<long>(sql, new { ids = arr, TrackId = trackId }).ToList();
                        if (ii.Count > 0)
                        {
                            oHttpResponseModel.msg = "派送单已在派送，请检查是否输入错误";
                            return oHttpResponseModel;
                        }
                        // The SignRemarks value from the request is stored in the delivery remarks
                        // column, not the sign-for remarks column.
                        sql = "update T_SAL_WAYBILL set FPSREMARKS=@SignRemarks where FID in @Ids;";
                        int c5 = conn.Execute(sql, new { Ids = arr, _WayBillModel_SignFor.SignRemarks });
                        sql = string.Format(@"insert  T_SAL_WAYBILL_T(FWAYBILLID,FTRACKID,FCREATERID) VALUES(@WayBillId,@TrackId,@CreaterId);");

                        // One tracking row per waybill is inserted last. These are the rows the
                        // duplicate check reads on the next scan.
                        c5 = conn.Execute(sql, supportTracks);
                        oHttpResponseModel.msg = "派送开始成功";
                        oHttpResponseModel.code = 0;
                        return oHttpResponseModel;

                    }
                    else
                    {
                        oHttpResponseModel.msg = "派送开始失败,未找到相应派送单";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including parse errors and database failures, yields this message
                // with code 1.
                oHttpResponseModel.msg = "派送开始失败";
            }
            return oHttpResponseModel;
        }
    }
}
