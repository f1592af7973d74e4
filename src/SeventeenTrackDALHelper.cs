/*
 * Registers waybill tracking numbers with the 17TRACK service and stores the tracking events that
 * 17TRACK pushes back. QueryToBeTrackWaybill reads waybills that are not yet registered and passes
 * them to RegisterSeventeenTrack. RegisterSeventeenTrack posts them in batches and hands the
 * waybill ids it gets back to ModifyWaybill, which flags those waybills as registered.
 * ReceiveTrack checks the signature of an incoming push, turns each provider event into a
 * SupportTrackModel and calls AddWayBillTrack, which replaces the waybill's stored track rows in
 * one transaction. The static Key serves both as the outgoing request token and as the secret in
 * the incoming signature check.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Every member is static, and the only shared state is the logger and the two configuration
    /// values, which are read once when the type is first used.
    /// </summary>
    public class SeventeenTrackDALHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// Sent as the 17token header on register calls, and appended after "/" to the request body
        /// when ReceiveTrack computes the expected sign.
        /// </summary>
        private static string Key= ConfigHelper.GetConfigValue(ConfigKey.SeventeenKey);
        /// <summary>
        /// Joined directly to "register" with no separator, so the configured value must already
        /// end with the path separator the endpoint needs.
        /// </summary>
        private static string Url= ConfigHelper.GetConfigValue(ConfigKey.SeventeenUrl);
        /// <summary>
        /// 查询待推送的单
        /// </summary>
        /// <returns></returns>
        public static List<ToBeTrackWaybill> QueryToBeTrackWaybill()
        {
            List<ToBeTrackWaybill> lst = new List<ToBeTrackWaybill>();
            try
            {
                string whereclause = " 1=1 ";
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // A waybill is picked only if IsRegisterTracks is 'N', TrackNo is non-empty
                    // and TransporterId is positive. The transporter's FNUMBER is returned as
                    // TransporterNumber, which later becomes the numeric carrier code.
                    string strsql = string.Format(@"select TrackNo,t2.FNUMBER TransporterNumber,t1.Id WaybillId
                                                                from V_SAL_WayBill t1 left join T_BD_SUPPORTINFO t2 on t1.TransporterId=t2.FID
                                                                where IsRegisterTracks='N' and isnull(TrackNo,'')<>'' and isnull(TransporterId,0)>0;",whereclause);
                     lst = conn.Query<ToBeTrackWaybill>(strsql).ToList();
                    // Registration runs only when rows were found. The list is returned either
                    // way, whatever the outcome of registration.
                    if (lst.Count>0)
                    {
                        logger.Info("开始推送轨迹："+StringUtils.JsonToString(lst));
                        RegisterSeventeenTrack(lst);
                    }
                }
            }
            catch (Exception ex)
            {                
                throw ex;
            }
            return lst;
        }


        /// <summary>
        /// Deserializes with JavaScriptSerializer and no length limit. Any exception is swallowed
        /// and default(T) is returned, so for list types the caller receives null and must check
        /// for it.
        /// </summary>
        public static T ToObj<T>(string Value)
        {
            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
                js.MaxJsonLength = Int32.MaxValue;
                return js.Deserialize<T>(Value);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
        /// <summary>
        /// 推送17track请求
        /// </summary>
        /// <returns></returns>
        public static bool RegisterSeventeenTrack(List<ToBeTrackWaybill> toBeTrackWaybills)
        {
            bool isSucceed = false;
            string reqURL = Url+"register";
            string postdata = "";
            if (toBeTrackWaybills != null && toBeTrackWaybills.Count > 0)
            {
                int pageSize = 20;//每次推送20量单，超过20日签会丢失
                // This is ceiling division. For example, 45 waybills gives 45/20 = 2 plus 1 for
                // the remainder of 5, so 3 batches.
                int pageCount = toBeTrackWaybills.Count / pageSize + (toBeTrackWaybills.Count % pageSize > 0 ? 1 : 0);
                for (int i = 0; i < pageCount; i++)
                {
                    // The batch starts at i*20 and takes 20 items, except the last batch, which
                    // takes what is left. With 45 items and i = 2, it starts at 40 and 60 > 45
                    // gives a count of 45 - 40 = 5.
                    List<ToBeTrackWaybill> wayBills = toBeTrackWaybills.GetRange(i * pageSize, ((i + 1) * pageSize > toBeTrackWaybills.Count ? toBeTrackWaybills.Count - i * pageSize : pageSize));
                    List<RegisterData> registers = new List<RegisterData>();
                    for (int j = 0; j < wayBills.Count; j++)
                    {
                        // Convert.ToInt32 throws if the transporter FNUMBER is not numeric. The
                        // tag carries the waybill Id so that the ids in the response can be mapped
                        // back to database rows.
                        RegisterData register = new RegisterData
                        {
                            number = wayBills[j].TrackNo,
                            carrier = Convert.ToInt32(wayBills[j].TransporterNumber),
                            tag = wayBills[j].WaybillId.ToString()
                        };
                        registers.Add(register);
                    }
                    postdata = JsonConvert.SerializeObject(registers);

                    Dictionary<string, string> headers = new Dictionary<string, string>();
                    headers.Add("17token", Key);
                    // The batch is posted as a UTF-8 JSON array. The reply must be JSON with a
                    // code field, otherwise the indexing below throws.
                    string ret = WayBillDALHelper.HttpPostData(reqURL, postdata, Encoding.UTF8, "application/json", headers);

                    Newtonsoft.Json.Linq.JObject retjsonObj = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(ret);

                    // A code of "0" means the request as a whole was handled. Per-item results are
                    // then read from the accepted and rejected arrays under data.
                    if (retjsonObj["code"].ToString() == "0")
                    {
                        List<string> ids = new List<string>();
                        Newtonsoft.Json.Linq.JObject jsonObj = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(retjsonObj["data"].ToString());
                        List<RegisterData> retRegisterData = ToObj<List<RegisterData>>(jsonObj["accepted"].ToString());
                        if (retRegisterData != null && retRegisterData.Count > 0)
                        {
                            // The tags of accepted entries are the waybill ids sent in this batch.
                            ids = retRegisterData.Select(r => r.tag).ToList();
                        }
                        List<RegisterErrorData> retRegisterErrorData = ToObj<List<RegisterErrorData>>(jsonObj["rejected"].ToString());
                        if (retRegisterErrorData != null && retRegisterErrorData.Count > 0)
                        {
                            for (int k = 0; k < retRegisterErrorData.Count; k++)
                            {
                                // Rejections that carry this exact error code are collected
                                // together with the accepted ones and marked as registered. Other
                                // rejections keep 'N' and are picked up again by the next query
                                // run.
                                if (retRegisterErrorData[k].error.code== "-18019901")
                                {
                                    ids.Add(retRegisterErrorData[k].tag);
                                }
                            }
                        }
                        logger.Info("开始推送成功：" + StringUtils.JsonToString(retjsonObj));
                        // The ids are joined with commas, and ModifyWaybill splits them again. If
                        // nothing was accepted, an empty string is passed on.
                        ModifyWaybill(string.Join(",", ids.ToArray()));
                    }
                    else
                    {
                        // No rows are updated on this path, so the whole batch stays unregistered
                        // and is retried on a later run.
                        logger.Info("开始推送失败：" + StringUtils.JsonToString(retjsonObj));
                    }
                    Random rnd = new Random();
                    var sleep = rnd.Next(1, 500);
                    // Random.Next(1, 500) yields 1 to 499, so each batch, including the last one,
                    // is followed by a pause of 301 to 799 ms.
                    Thread.Sleep(300+sleep);
                }
            }
            return isSucceed;
        }
        /// <summary>
        /// 修改单据状态
        /// </summary>
        /// <param name="Ids"></param>
        public static void ModifyWaybill(string Ids)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Dapper expands the array bound to @Ids into a parameter list for the IN
                    // clause. The ids are compared as the strings produced by Split.
                    string strSql = "update T_SAL_WayBill set FIsRegisterTracks='Y' where FId in @Ids;";

                    int resCount = conn.Execute(strSql, new { Ids = Ids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) });
                }
            }
            catch (Exception ex)
            {                
                throw ex;
            }
        }
        /// <summary>
        /// 接收17Track消息
        /// </summary>
        /// <param name="sReceive"></param>
        /// <param name="httpHeader"></param>
        public static void ReceiveTrack(string sReceive,string httpHeader)
        {
            try
            {                
                //计算sign，摘要值格式为：请求 body + '/' + 17TRACK API key
                string sign = CommonFun.GetSHA256HashFromString(sReceive + "/" + Key);
                // httpHeader must be a JSON array of objects with Key and Value fields, where
                // Value is itself an array. For the entry keyed "sign" the first value is taken,
                // and if several such entries exist the last one wins. If none exists, the
                // computed hash is compared with an empty string.
                JArray headJarr = JArray.Parse(httpHeader);
                string strSeventeenSign = "";
                for(int i=0;i< headJarr.Count; i++)
                {
                    JObject headJobj = JsonConvert.DeserializeObject<JObject>(headJarr[i].ToString());
                    if (headJobj["Key"].ToString()== "sign")
                    {
                        strSeventeenSign= headJobj["Value"][0].ToString();
                    }
                }              
                // On a mismatch the push is logged and dropped without throwing, so the caller
                // cannot tell it apart from success.
                if (sign != strSeventeenSign)
                {
                    logger.Error("签名不正确!sign:" + sign + "SeventeenSign：" + strSeventeenSign + "签名内容：" + sReceive);
                    return;
                }
                logger.Error("签名验证成功");
                // This parse lies outside the inner try, so a malformed body reaches the outer
                // catch and is rethrown.
                JObject jsonObj = JsonConvert.DeserializeObject<JObject>(sReceive);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    try
                    {
                        // Only TRACKING_UPDATED events are stored, and any other event is ignored
                        // without logging.
                        if (jsonObj["event"].ToString() == "TRACKING_UPDATED")
                        {
                            List<SupportTrackModel> supportTracks = new List<SupportTrackModel>();
                            JArray providerTracks = jsonObj["data"]["track_info"]["tracking"].Value<JArray>("providers");
                            string TrackNo = jsonObj["data"]["number"].ToString();//运单号
                            // The carrier code sent by 17TRACK is later stored in WayBillId, and
                            // AddWayBillTrack uses it to find the transporter by FNUMBER.
                            string Carrier = jsonObj["data"]["carrier"].ToString();//运输商
                            if (providerTracks.Count > 0)
                            {
                                for (int i = 0; i < providerTracks.Count; i++)
                                {                                    
                                    JObject jsonProviderTrack = JsonConvert.DeserializeObject<JObject>(providerTracks[i].ToString());
                                    if (jsonProviderTrack != null)
                                    {
                                        var ProviderName = jsonProviderTrack["provider"]["name"].ToString();
                                        JArray provideTrackEvents = jsonProviderTrack.Value<JArray>("events");
                                        for (int j = 0; j < provideTrackEvents.Count; j++)
                                        {
                                            SupportTrackModel model = new SupportTrackModel();
                                            JObject trackDetail = JsonConvert.DeserializeObject<JObject>(provideTrackEvents[j].ToString());
                                            model.Description = trackDetail["description"].ToString();
                                            model.Location= trackDetail["location"].ToString();
                                            model.Stage= trackDetail["stage"].ToString();
                                            // TrackName joins location and description with one
                                            // space, even when the location is empty.
                                            model.TrackName = model.Location+" "+ model.Description;                                        
                                            IsoDateTimeConverter dateConverter = new IsoDateTimeConverter
                                            {
                                                DateTimeFormat = "yyyy-MM-dd HH:mm:ss"
                                            };
                                            // Serializing the time_utc text yields a quoted JSON
                                            // string. The next steps remove the quotes and turn
                                            // '/' into '-', leaving a date part and a time part
                                            // separated by a space, as in "y-M-d H:m:s".
                                            string strCreateDate = Newtonsoft.Json.JsonConvert.SerializeObject(trackDetail["time_utc"].ToString(), Newtonsoft.Json.Formatting.Indented, dateConverter);
                                            strCreateDate = strCreateDate.Replace('/','-');
                                            strCreateDate = strCreateDate.Replace("\"","");
                                            // If the cleaned string has no space, reading
                                            // arrDate[1] throws. The inner catch logs that, and
                                            // the whole push is skipped.
                                            string[] arrDate = strCreateDate.Split(' ');
                                            string datePart = arrDate[0];
                                            string timePart = arrDate[1];
                                            if (datePart.Length <10)
                                        {
                                                for(int k=0;k< datePart.Split('-').Length; k++)
                                                {
                                                    if(datePart.Split('-')[k].Length < 2)
                                                    {
                                                        datePart.Split('-')[k] = "0"+ datePart.Split('-')[k];
                                                    }
                                                }
                                        }
                                            if (timePart.Length < 8)
                                            {
                                                for (int k = 0; k < timePart.Split(':').Length; k++)
                                                {
                                                    if (timePart.Split(':')[k].Length < 2)
                                                    {
                                                        timePart.Split(':')[k] = "0" + timePart.Split(':')[k];
                                                    }
                                                }
                                            }
                                            // The parse uses the cleaned full string and the
                                            // current culture, not the datePart and timePart pieces.
                                            DateTime utcTime = Convert.ToDateTime((strCreateDate.Trim()));  //得到的是 UTC 时间
                                                                                                            //转换为北京时间
                                            logger.Info("转换后时间：" + utcTime.ToString() + "插入时间" + utcTime.AddHours(8.0).ToString("yyyy-MM-dd HH:mm:ss"));
                                            // The parsed value is treated as UTC and shifted by a
                                            // fixed 8 hours, with no daylight adjustment, before
                                            // being formatted as yyyy-MM-dd HH:mm:ss.
                                            model.CreateDate = utcTime.AddHours(8.0).ToString("yyyy-MM-dd HH:mm:ss");
                                            // The raw time_utc and time_iso texts are kept next to
                                            // the converted CreateDate.
                                            model.UTCDate = trackDetail["time_utc"].ToString();
                                            model.ISODate = trackDetail["time_iso"].ToString();
                                            model.Remarks = "17Track";
                                            model.Keywords = TrackNo;
                                            // WayBillId holds the carrier code here, not a waybill
                                            // id. AddWayBillTrack reads it as the transporter
                                            // number and then overwrites it with the matched
                                            // waybill's real Id.
                                            model.WayBillId=(Convert.ToInt32(Carrier));
                                            supportTracks.Add(model);
                                        }
                                    }
                                }
                            }
                            // This call is made even when no events were collected. In that case
                            // AddWayBillTrack searches with an empty track number and carrier, and
                            // if no waybill matches it throws, which the inner catch logs.
                            bool backOK = AddWayBillTrack(supportTracks);
                            if (backOK)
                            {
                                logger.Info("轨迹信息添加成功：参数：" + StringUtils.JsonToString(supportTracks));
                            }                            
                        }
                    }
                    catch (Exception ex)
                    {
                        // Database and event-parsing errors are logged here and not rethrown. Only
                        // errors from signature checking or body parsing reach the outer catch and
                        // propagate.
                        logger.Error("错误：" + StringUtils.JsonToString(ex));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("错误：" + StringUtils.JsonToString(ex));
                throw ex;
            }
        }


        #region 保存轨迹

        /// <summary>
        /// 运单抓取轨迹入库
        /// </summary>
        /// <param name="supportTrackModels"></param>
        /// <returns></returns>
        public static bool AddWayBillTrack(List<SupportTrackModel> supportTrackModels, UserSession userSession = null)
        {
            bool isSuccess = false;
            IDbTransaction tran = null;
            try
            {
                string keyword = "";
                // The track number and carrier are taken from the first model only, so every model
                // in the list is expected to belong to the same shipment.
                if (supportTrackModels.Count > 0 && !string.IsNullOrWhiteSpace(supportTrackModels[0].Keywords))
                {
                    keyword = supportTrackModels[0].Keywords;
                }
                string TransporterId = "";
                if (supportTrackModels.Count > 0 && supportTrackModels[0].WayBillId > 0)
                {
                    TransporterId = supportTrackModels[0].WayBillId.ToString();
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The connection has to be open before BeginTransaction, and every later
                    // command passes tran so that it joins that transaction.
                    if (conn.State==ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    string strsql = string.Format(@"select * from V_SAL_Waybill a " +
                          "left join T_BD_SUPPORTINFO b on b.FID=a.TransporterId " +
                          "where a.TrackNo=@TrackNo and b.FNUMBER=@Carrier");
                    // The waybill is matched on TrackNo and on the transporter FNUMBER, compared
                    // against the string form of the carrier code.
                    var waybills = conn.Query<V_WayBillModel>(strsql, new { TrackNo = keyword, Carrier= TransporterId }, tran).ToList();
                    if (waybills == null || waybills.Count < 1)
                    {
                        throw new Exception(string.Format("传入运单号不存在！"));
                    }
                    // Exactly one matching waybill is required. No match throws above, and more
                    // than one match, or a non-positive Id, throws below.
                    if (waybills.Count ==1 && waybills[0].Id>0)
                    {
                        // All existing track rows for the waybill are deleted first, so each push
                        // replaces the full history rather than adding to it.
                        strsql = string.Format(@"delete T_SAL_WAYBILL_T " +
                     " where FWAYBILLID=@Id ;");
                        int resDelCount = conn.Execute(strsql, new { Id = waybills[0].Id },tran);
                    }
                    else
                    {
                        throw new Exception(string.Format("传入国际单号{0}不存在或运输商Id{1}不正确！",keyword,TransporterId));
                    }

                    foreach (var item in supportTrackModels)
                    {
                        item.WayBillId = waybills[0].Id;
                        // GetSearchFormate builds the insert column and value lists from the
                        // model. Dapper then binds the item's properties as the parameters.
                        SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<SupportTrackModel>(item);
                        if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                        string sql = string.Format(@"insert T_SAL_WAYBILL_T {0}
                                                                values {1};;",
                                        searchFormateModel.InsertField, searchFormateModel.InsertValue);
                        var detailInfo = conn.QueryFirstOrDefault<int>(sql, item, tran);
                    }
                    // The commit comes only after the delete and every insert have succeeded. If
                    // any step throws, the connection is disposed without a commit and the
                    // transaction does not take effect.
                    tran.Commit();
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                logger.Info("轨迹信息添加失败，参数：" + StringUtils.JsonToString(supportTrackModels)+"错误："+ex);
                // After logging, the exception is rethrown, so the method either returns true or
                // throws, and never returns false.
                throw ex;
            }
            return isSuccess;
        }
        #endregion
    }
}
