/*
 * Queries waybills from the database by channel-supplier code and pushes single waybills to HTTP
 * order APIs, writing the returned tracking number and order id back to T_SAL_WayBill. Every push
 * method follows the same order: HuaLeiGetAuth fetches customer_id and customer_userid,
 * YellowDuckCreateOrderData turns the waybill model into the request payload, and the payload is
 * posted to createOrderApi.htm as a form field. On success the waybill row is updated and an
 * operation log is written. The variants differ only in which static URL and credential set they
 * use, plus a few extra steps in BatchCreateOrder. HuaLeiGetTrack and TongDaGetTrack read tracking
 * events from selectTrack.htm into V_SupportTrackModel lists.
 */
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Every member is static; the class keeps no per-call state apart from the fields below, which
    /// are read from configuration once, when the type is first used.
    /// </summary>
    public class YellowDuckDALHelper
    {
        /// <summary>
        /// Default endpoint set used by BatchCreateOrder. The order URL is the base that the auth,
        /// create and track paths are appended to.
        /// </summary>
        public static string OrderUrl = ConfigHelper.GetConfigValue(ConfigKey.YellowDuckOrderWebApiUrl);
        public static string username = ConfigHelper.GetConfigValue(ConfigKey.YellowDuckUser);
        public static string password = ConfigHelper.GetConfigValue(ConfigKey.YellowDuckPWD);
        public static string LabelUrl = ConfigHelper.GetConfigValue(ConfigKey.YellowDuckLableWebApiUrl);

        /// <summary>
        /// Endpoint and credential set used only by IxriRenBatchCreateOrder.
        /// </summary>
        public static string IxriRenOrderUrl = ConfigHelper.GetConfigValue(ConfigKey.IxriRenOrderWebApiUrl);
        public static string IxriRenUsername = ConfigHelper.GetConfigValue(ConfigKey.IxriRenUser);
        public static string IxriRenPassword = ConfigHelper.GetConfigValue(ConfigKey.IxriRenPWD);
        public static string IxriRenLabelUrl = ConfigHelper.GetConfigValue(ConfigKey.IxriRenLableWebApiUrl);

        /// <summary>
        /// Endpoint and credential set used only by ElnoLinBatchCreateOrder.
        /// </summary>
        public static string ElnoLinOrderUrl = ConfigHelper.GetConfigValue(ConfigKey.ElnoLinOrderWebApiUrl);
        public static string ElnoLinUsername = ConfigHelper.GetConfigValue(ConfigKey.ElnoLinUser);
        public static string ElnoLinPassword = ConfigHelper.GetConfigValue(ConfigKey.ElnoLinPWD);
        public static string ElnoLinLabelUrl = ConfigHelper.GetConfigValue(ConfigKey.ElnoLinLableWebApiUrl);

        /// <summary>
        /// Endpoint and credential set used only by BrivaVexBatchCreateOrder.
        /// </summary>
        public static string BrivaVexOrderUrl = ConfigHelper.GetConfigValue(ConfigKey.BrivaVexOrderWebApiUrl);
        public static string BrivaVexUsername = ConfigHelper.GetConfigValue(ConfigKey.BrivaVexUser);
        public static string BrivaVexPassword = ConfigHelper.GetConfigValue(ConfigKey.BrivaVexPWD);
        public static string BrivaVexLabelUrl = ConfigHelper.GetConfigValue(ConfigKey.BrivaVexLableWebApiUrl);

        /// <summary>
        /// Endpoint and credential set used only by SanSeBatchCreateOrder.
        /// </summary>
        public static string SanSeOrderUrl = ConfigHelper.GetConfigValue(ConfigKey.SanSeOrderWebApiUrl);
        public static string SanSeUsername = ConfigHelper.GetConfigValue(ConfigKey.SanSeUser);
        public static string SanSePassword = ConfigHelper.GetConfigValue(ConfigKey.SanSePWD);
        public static string SanSeLabelUrl = ConfigHelper.GetConfigValue(ConfigKey.SanSeLableWebApiUrl);

        /// <summary>
        /// Endpoint and credential set used only by YuanFengBatchCreateOrder.
        /// </summary>
        public static string YuanFengOrderUrl = ConfigHelper.GetConfigValue(ConfigKey.YuanFengOrderWebApiUrl);
        public static string YuanFengUsername = ConfigHelper.GetConfigValue(ConfigKey.YuanFengUser);
        public static string YuanFengPassword = ConfigHelper.GetConfigValue(ConfigKey.YuanFengPWD);
        public static string YuanFengLabelUrl = ConfigHelper.GetConfigValue(ConfigKey.YuanFengLableWebApiUrl);
        /// <summary>
        /// Shared log4net logger named "logger"; the push methods write request bodies and
        /// responses to it.
        /// </summary>
        public static log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// 查询打包单
        /// </summary>
        /// <param name="yellowDuckWayBill"></param>
        /// <returns></returns>
        public static List<YellowDuckWayBillModel> QueryWayBillFromYellowDuck(YellowDuckWayBillModel yellowDuckWayBill)
        {
            // Starts empty. Any failure below is rethrown rather than returned as an empty list,
            // so callers see an empty list only when no row matches.
            List<YellowDuckWayBillModel> result = new List<YellowDuckWayBillModel>();
            try
            {
                // WayBill is immediately reset to an empty string, so the status filter further
                // down is skipped and rows in every status are returned.
                string WayBill = WayBillStatus.Shipped;
                //可以操作的订单状态
                WayBill = "";
                string salerId = "";
                // The saler id is moved out of the model and SalerId is nulled before the model
                // goes to GetSearchFormate and AddDynamicParams. The saler therefore reaches the
                // SQL only through the clause built below. Later steps read yellowDuckWayBill
                // without a null check, so callers must pass a model.
                if (yellowDuckWayBill != null && yellowDuckWayBill.SalerId > 0)
                {
                    salerId = yellowDuckWayBill.SalerId.ToString();
                    yellowDuckWayBill.SalerId = null;
                }
                SearchFormateModel info = CommonFunctionHelper.GetSearchFormate(yellowDuckWayBill);
                var where = " 1=1 ";
                var parameters = new DynamicParameters();

                // A primary-key field wins: the filter becomes a.Id=@Id, and Dapper fills @Id from
                // the model's Id property at the AddDynamicParams call. Otherwise QueryField is
                // appended verbatim after "a.".
                if (!string.IsNullOrWhiteSpace(info.PKField))
                {
                    where += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(info.QueryField))
                    where += " and a." + info.QueryField;//自定义条件

                if (!string.IsNullOrWhiteSpace(yellowDuckWayBill.BegEndDate))
                {
                    // BegEndDate must hold two parts separated by " - ". For example, "X - Y"
                    // binds @BegDate to "X" and @EndDate to "Y", and a value without the separator
                    // makes date[1] throw. The two DATEDIFF day comparisons keep rows whose
                    // CreateDate day lies between the bounds, inclusive at both ends.
                    string[] date = yellowDuckWayBill.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    where += " and DATEDIFF(dd,a.CreateDate,@BegDate)<=0 and DATEDIFF(dd,a.CreateDate,@EndDate)>=0 ";
                    parameters.Add("BegDate", date[0]);
                    parameters.Add("EndDate", date[1]);
                }

                if (!string.IsNullOrWhiteSpace(yellowDuckWayBill.Keywords))
                {
                    // Each non-blank line of Keywords becomes one OR group that searches Number,
                    // Marks, TrackNo and CustomerName. For example, "AB\r\nC" produces two groups
                    // joined by or, wrapped in one AND clause.
                    List<string> keys = yellowDuckWayBill.Keywords
                                                .Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                                                    .Select(k => k.Trim()).Where(k => !string.IsNullOrEmpty(k)).ToList();
                    if (keys.Any())
                    {
                        List<String> qry = new List<string>();
                        foreach (string k in keys)
                        {
                            // Single quotes are doubled because the keyword is placed inside a SQL
                            // string literal rather than bound as a parameter.
                            qry.Add(string.Format("(a.Number like '%{0}%' or a.Marks like '%{0}%' or a.TrackNo like '%{0}%' or a.CustomerName like '%{0}%')",
                                k.Replace("'", "''")));
                        }
                        where += " and (" + string.Join(" or ", qry) + ")";
                    }
                }

                // A comma list becomes an IN list; for example, "A,B" yields a.Status in
                // ('A','B').
                if (!string.IsNullOrWhiteSpace(WayBill))
                {
                    where += string.Format(" and a.Status in ('{0}') ", WayBill.Replace(",", "','"));
                }
                // Matches the caller's saler and also rows with no saler (null or 0).
                if (!string.IsNullOrWhiteSpace(salerId))
                {
                    where += string.Format(" and (a.SalerId ='{0}' or isnull(a.SalerId,0)=0)", salerId);
                }
                if (!string.IsNullOrWhiteSpace(salerId))
                {
                    where += string.Format(" and (a.SalerId ='{0}' or isnull(a.SalerId,0)=0)", salerId);
                }
                // FormNO carries the supplier code, optionally with a suffix. _WAIT_PUSH keeps
                // only rows with no track number, and _DONE_PUSH keeps only rows that have one.
                if (!string.IsNullOrWhiteSpace(yellowDuckWayBill.FormNO))
                {
                    if (yellowDuckWayBill.FormNO.EndsWith("_WAIT_PUSH"))
                    {
                        where += " and isnull(a.TrackNo,'') = '' ";
                        // The suffix is stripped on the caller's model itself; for example,
                        // "ABC_WAIT_PUSH" becomes "ABC". The stripped value is what
                        // AddDynamicParams binds to @FormNO.
                        var iindex = yellowDuckWayBill.FormNO.IndexOf("_WAIT_PUSH");
                        yellowDuckWayBill.FormNO = yellowDuckWayBill.FormNO.Substring(0, iindex);
                    }
                    else if (yellowDuckWayBill.FormNO.EndsWith("_DONE_PUSH"))
                    {
                        where += " and isnull(a.TrackNo,'') <> '' ";
                        var iindex = yellowDuckWayBill.FormNO.IndexOf("_DONE_PUSH");
                        yellowDuckWayBill.FormNO = yellowDuckWayBill.FormNO.Substring(0, iindex);
                    }
                    where += " and b.SupplierCode =@FormNO ";
                }
                else
                {
                    // A supplier code is required. This exception is caught by the outer catch and
                    // rethrown to the caller.
                    throw new Exception("数据异常，必须传入物流商代码！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The f/e subqueries take the dimension row with the lowest FId per waybill,
                    // so the returned Length, Width and Height come from that one volume line
                    // only. The query also brings the customer's email and currency symbol, drops
                    // rows whose weight is null or 0, and returns newest Id first.
                    string sql = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId,ActualDeclaredValue
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName,c.Number as PortNumber
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId ,b.ChannelName ChannelSupplierName  
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                                ,SupplierCode ,Account,OrderId ,g.FEMAIL Email--/*PH-JNT 菲律宾空派，速鸟*/ 
                                               -- ,d.FCarrierOrderId, d.FBridgeOrderCode, d.FCarrierBillCode, d.FCarrierRemark
                                                ,FLength as Length,FWidth as Width,FHeight as Height ,PaymentStatus,PaymentMethod,State,City,Area,h.FSYSMBOL as SysmBOL
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                --left join T_BD_SuNiao d on d.FCarrierBillCode=a.TrackNo
                                                left join (select min(FId) as Vid,FWAYBILLID from T_SAL_WayBill_V group by FWAYBILLID) f on f.FWAYBILLID=a.Id
                                                left join (select FID,FLength,FWidth,FHeight from  T_SAL_WayBill_V ) e on e.FID=f.VId
                                                left join T_BD_CUStomer g on g.FId=a.CustomerId left join T_BD_CURRENCY h on h.FId=g.FCURRENCYID
                                                where  {0} and isnull(a.Weight,0)>0   order by a.Id desc;", where);
                    // Adds the model's properties as parameters, supplying @Id and @FormNO. The
                    // date parameters were already added above.
                    parameters.AddDynamicParams(yellowDuckWayBill);
                    //转换成列表
                    result = conn.Query<YellowDuckWayBillModel>(sql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the missing-supplier-code exception, propagates to the
                // caller.
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 物流商授权
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public static JObject HuaLeiGetAuth(string orderUrl, string userName, string pwd)
        {
            // The credentials travel as query-string values on a GET request. Callers check "ack"
            // == "true" on the parsed object and then read customer_id and customer_userid from
            // it.
            string POSTDATA = string.Format("/selectAuth.htm?username={0}&password={1}", userName, pwd);
            string url = orderUrl + POSTDATA;
            string getStr = CommonFun.HttpGetUrl(url, System.Text.Encoding.Default);
            // The response is parsed as a JSON object; a non-object or empty response throws here
            // or yields null.
            return JsonConvert.DeserializeObject<JObject>(getStr);
        }

        public static List<V_SupportTrackModel> HuaLeiGetTrack(string orderUrl, string TrackNo)
        {
            // Returned empty when the response is blank, has no elements, has no "true" ack, or
            // has no trackDetails.
            List<V_SupportTrackModel> supportTrackModels = new List<V_SupportTrackModel>();
            string POSTDATA = string.Format("/selectTrack.htm?documentCode={0}", TrackNo);
            string url = orderUrl + POSTDATA;
            string getStr = CommonFun.HttpGetUrl(url, System.Text.Encoding.Default);
            if (string.IsNullOrWhiteSpace(getStr))
                return supportTrackModels;
            // Rewrites one fixed response fragment whose track_content value lacks its closing
            // quote and separator into a well-formed one. Without this, JArray.Parse would fail on
            // responses containing that fragment.
            getStr = getStr.Replace("\"track_content\":\"邮件到达【上海市国际?セ痪帧?,\"track_createdate\"", "\"track_content\":\"邮件到达【上海市国际互换局】\",\"track_createdate\"");

            // The response is a JSON array; only its first element, and within it only data[0], is
            // read.
            var ja = JArray.Parse(getStr);
            if (ja == null || ja.Count <= 0)
                return supportTrackModels;
            var root = ja[0] as JObject;
            if (root == null)
                return supportTrackModels;
            var result = root["ack"]?.ToString();
            if (result == "true")
            {
                var data = root["data"] as JArray;
                if (data != null && data.Count > 0)
                {
                    JObject dataObj = data[0] as JObject;
                    var details = dataObj?["trackDetails"] as JArray;
                    if (details != null && details.Count > 0)
                    {
                        for (int i = 0; i < details.Count; i++)
                        {
                            // Non-object entries are skipped, and missing fields become null
                            // through the ?. guards instead of throwing.
                            JObject detailObj = details[i] as JObject;
                            if (detailObj == null)
                                continue;
                            V_SupportTrackModel model = new V_SupportTrackModel();
                            model.TrackNo = TrackNo;
                            // A single space is appended to every event text.
                            model.TrackName = ((detailObj["track_content"])?.ToString()) + " ";
                            model.Location = detailObj["track_location"]?.ToString();
                            model.CreateDate = detailObj["track_date"]?.ToString();
                            supportTrackModels.Add(model);
                        }
                    }
                }
            }
            return supportTrackModels;
        }

        /// <summary>
        /// Reads the same selectTrack.htm endpoint as HuaLeiGetTrack, but without the
        /// blank-response check or null guards. A blank body, or a missing ack, data, or track
        /// field, raises an exception instead of being skipped.
        /// </summary>
        public static List<V_SupportTrackModel> TongDaGetTrack(string orderUrl, string TrackNo)
        {
            List<V_SupportTrackModel> supportTrackModels = new List<V_SupportTrackModel>();
            string POSTDATA = string.Format("/selectTrack.htm?documentCode={0}", TrackNo);
            string url = orderUrl + POSTDATA;
            string getStr = CommonFun.HttpGetUrl(url, System.Text.Encoding.Default);
            JArray ja = JArray.Parse(getStr);
            if (ja == null || ja.Count <= 0)
                return supportTrackModels;
            JObject JrootObj = JObject.Parse(ja[0].ToString());
            var result = JrootObj["ack"].ToString();
            if (JrootObj["ack"].ToString() == "true")
            {
                JArray Data = JrootObj.Value<JArray>("data");

                // Each element is round-tripped through ToString and reparsed to get a JObject.
                JObject DataObj = JsonConvert.DeserializeObject<JObject>(Data[0].ToString());

                JArray trackDetails = DataObj.Value<JArray>("trackDetails");
                if (trackDetails != null && trackDetails.Count > 0)
                {
                    for (int i = 0; i < trackDetails.Count; i++)
                    {
                        JObject traObj = JsonConvert.DeserializeObject<JObject>(trackDetails[i].ToString());
                        V_SupportTrackModel model = new V_SupportTrackModel();
                        model.TrackNo = TrackNo;
                        // As in HuaLeiGetTrack, the event text gets a trailing space.
                        model.TrackName = traObj["track_content"].ToString() + " ";
                        model.Location = traObj["track_location"].ToString();
                        model.CreateDate = traObj["track_date"].ToString();
                        supportTrackModels.Add(model);
                    }
                }
            }
            return supportTrackModels;
        }

        /// <summary>
        /// 批量创建订面单
        /// </summary>
        /// <param name="yellowDuckWayBill"></param>
        /// <returns></returns>
        public static bool BatchCreateOrder(YellowDuckWayBillModel yellowDuckWayBill)
        {
            // Becomes true only when the waybill row is updated. Every other outcome either
            // returns false (a "true" or accepted ack but no row matched Number) or throws.
            bool result = false;
            //先进行身份鉴权
            JObject objAuth = YellowDuckDALHelper.HuaLeiGetAuth(OrderUrl, username, password);
            // The auth response and the full waybill model are logged before the ack check, so
            // failed logins are also recorded.
            logger.Info("华磊身份验证返回结果：" + objAuth + "sPostData的值：" + StringUtils.JsonToString(yellowDuckWayBill));

            string customer_id = "";
            string customer_userid = "";
            // Any ack other than "true" aborts with an exception. A missing "ack" key makes the
            // indexer return null and ToString throw.
            if (objAuth["ack"].ToString() == "true")
            {
                customer_id = objAuth["customer_id"].ToString();
                customer_userid = objAuth["customer_userid"].ToString();
            }
            else
            {
                throw new Exception("身份验证失败");
            }

            string POSTDATA = "/createOrderApi.htm";
            string url = OrderUrl + POSTDATA;
            SqlConnection sqlcon = new SqlConnection(ConfigHelper.GetDBConnectionValue());
            // Only this variant loads the waybill's volume lines (matched by waybill Id) into
            // VolumeCollection. YellowDuckCreateOrderData expands them into per-piece volume
            // entries. The other push methods send whatever VolumeCollection the caller already
            // set.
            yellowDuckWayBill.VolumeCollection = sqlcon.Query<WayBillVolumeModel>("select FLENGTH LENGTH,FWIDTH WIDTH,FHEIGHT HEIGHT,FWEIGHT WEIGHT,FQTY QTY from T_SAL_WAYBILL_V where FWAYBILLID='" + yellowDuckWayBill.Id + "'").ToList();
            var YellowDuckModel = YellowDuckCreateOrderData(customer_id, customer_userid, yellowDuckWayBill);

            // The JSON payload is sent as a single form field named param.
            string sPostData = "param=" + JsonConvert.SerializeObject(YellowDuckModel);
            string contentType = "application/x-www-form-urlencoded";
            logger.Info("华磊链接：" + url + "sPostData的值：" + sPostData);
            string sResult = CommonFun.HttpPostData(url, sPostData, Encoding.UTF8, contentType, null, "");
            logger.Info("华磊返回结果：" + sResult);
            var jo = JsonConvert.DeserializeObject<JObject>(sResult);
            if (jo["ack"].ToString() == "true")
            {
                // When the API returns an empty tracking number, reference_number is stored in
                // FTrackNo instead.
                string tracking_number = jo["tracking_number"].ToString();
                if (string.IsNullOrWhiteSpace(tracking_number))
                {
                    tracking_number = jo["reference_number"].ToString();
                }
                string order_id = jo["order_id"].ToString();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The row is matched by waybill Number, not Id. The operation log is written
                    // only when at least one row was updated.
                    string solUpdate = "Update T_SAL_WayBill set FTrackNo=@TrackNo,FORDERID=@OrderId where FNUMBER=@Number ";
                    var i = conn.Execute(solUpdate, new { TrackNo = tracking_number, OrderId = order_id, Number = yellowDuckWayBill.Number });
                    result = i > 0;
                    if (result)
                    {
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = yellowDuckWayBill.ModifierId,
                            BillId = yellowDuckWayBill.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Push,
                            Contents = string.Format("小黄鸭推送,打包单号为{0},国际运输单号为{1}", yellowDuckWayBill.Number, tracking_number),
                            JsonData = JsonConvert.SerializeObject(yellowDuckWayBill),
                        });
                    }
                }
            }
            else if (jo["ack"].ToString() == "false" && !string.IsNullOrWhiteSpace(jo["reference_number"].ToString()) &&
                string.IsNullOrWhiteSpace(jo["message"].ToString()) && !string.IsNullOrWhiteSpace(jo["order_id"].ToString()))
            {
                string tracking_number = jo["tracking_number"].ToString();
                if (string.IsNullOrWhiteSpace(tracking_number))
                {
                    tracking_number = jo["reference_number"].ToString();
                }
                string order_id = jo["order_id"].ToString();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string solUpdate = "Update T_SAL_WayBill set FTrackNo=@TrackNo,FORDERID=@OrderId where FNUMBER=@Number ";
                    var i = conn.Execute(solUpdate, new { TrackNo = tracking_number, OrderId = order_id, Number = yellowDuckWayBill.Number });
                    result = i > 0;
                    if (result)
                    {
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = yellowDuckWayBill.ModifierId,
                            BillId = yellowDuckWayBill.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Push,
                            Contents = string.Format("小黄鸭推送,打包单号为{0},国际运输单号为{1}", yellowDuckWayBill.Number, tracking_number),
                            JsonData = JsonConvert.SerializeObject(yellowDuckWayBill),
                        });
                    }
                }
            }
            else
            {
                // All other responses surface the API's message text as the exception message.
                throw new Exception(jo.Value<string>("message"));
            }
            return result;
        }

        /// <summary>
        /// Builds the create-order payload from the waybill model. It also changes the caller's
        /// model: PortNumber can be set to "MY", and an empty ChargeVolume can be set to "0".
        /// </summary>
        private static YellowDuckModel YellowDuckCreateOrderData(string CustomerId, string CustomerUserId, YellowDuckWayBillModel v_PackingListModel)
        {
            // The customer invoice code is the marks plus "-Number" unless the marks already
            // contain the number. For example, Marks "M1" and Number "P100" give "M1-P100", and
            // null Marks give "-P100".
            var marks = v_PackingListModel.Marks ?? "";
            if (!marks.Contains(v_PackingListModel.Number))
            {
                marks += "-" + v_PackingListModel.Number;
            }
            //赋值下面几个属性值
            var YellowDuckModel = new YellowDuckModel()
            {
                buyerid = "",
                consignee_address = v_PackingListModel.Address,
                order_piece = (v_PackingListModel.QTY.HasValue ? v_PackingListModel.QTY : 1)
            };
            YellowDuckModel.consignee_city = v_PackingListModel.City != null ? v_PackingListModel.City : "";
            YellowDuckModel.consignee_mobile = v_PackingListModel.Tel != null ? v_PackingListModel.Tel : "";
            YellowDuckModel.order_returnsign = "N";
            YellowDuckModel.consignee_name = v_PackingListModel.Consignees;
            YellowDuckModel.trade_type = "ZYXT";
            YellowDuckModel.consignee_postcode = v_PackingListModel.Postcode != null ? v_PackingListModel.Postcode : "";
            YellowDuckModel.consignee_state = v_PackingListModel.State != null ? v_PackingListModel.State : "";
            YellowDuckModel.consignee_telephone = v_PackingListModel.Tel != null ? v_PackingListModel.Tel : "";
            YellowDuckModel.consignee_email = v_PackingListModel.Email != null ? v_PackingListModel.Email : "";
            // A port name containing MALAYSIA (any case) forces the country code to "MY". PortName
            // must not be null here.
            if (v_PackingListModel.PortName.ToUpper().Contains("MALAYSIA"))
            {
                v_PackingListModel.PortNumber = "MY";
            }
            YellowDuckModel.country = v_PackingListModel.PortNumber;
            YellowDuckModel.customer_id = CustomerId;
            YellowDuckModel.customer_userid = CustomerUserId;
            YellowDuckModel.order_customerinvoicecode = marks;
            YellowDuckModel.product_id = v_PackingListModel.Account;
            // Company-specific rules below depend on the session's company name. That name must be
            // non-null, because Contains is called on it.
            CompanyServerModel companyServer = CommonCache.GetSessionCompanyServer();

            // The default weight is the waybill weight, or 0 when it is missing.
            YellowDuckModel.weight = v_PackingListModel.Weight == null ? 0 : v_PackingListModel.Weight;
            // For a fixed set of company-name substrings, or an empty company name, the chargeable
            // value ChargeVolume replaces the weight. An empty ChargeVolume becomes 0, and a
            // non-numeric one makes Convert.ToDecimal throw.
            if ((companyServer.CompanyName.Contains("evdadex") || companyServer.CompanyName.Contains("altetra") || companyServer.CompanyName.Contains("gardario") || companyServer.CompanyName.Contains("selroza") || companyServer.CompanyName.Contains("jalveria") || companyServer.CompanyName.Contains("galvotor")) || companyServer.CompanyName == "")
            {
                if (string.IsNullOrEmpty(v_PackingListModel.ChargeVolume))
                {
                    v_PackingListModel.ChargeVolume = "0";
                }
                YellowDuckModel.weight = Convert.ToDecimal(v_PackingListModel.ChargeVolume);
            }
            // Each volume line expands into QTY entries, and only the first entry carries the
            // line's weight. For example, QTY 3 with weight 5 gives three entries with weights
            // "5", "0", "0". A QTY of 0, 1 or null still gives one entry. A null collection leaves
            // orderVolumeParam unset.
            if (v_PackingListModel.VolumeCollection != null)
            {
                List<orderVolumeParam> orderVolumeParamList = new List<orderVolumeParam>();
                List<WayBillVolumeModel> WayBillVolumeModels = v_PackingListModel.VolumeCollection;
                for (int index = 0; index < WayBillVolumeModels.Count; index++)
                {
                    orderVolumeParam orderVolumeParam = new orderVolumeParam();
                    orderVolumeParam.volume_length = WayBillVolumeModels[index].Length.ToString();
                    orderVolumeParam.volume_height = WayBillVolumeModels[index].Height.ToString();
                    orderVolumeParam.volume_width = WayBillVolumeModels[index].Width.ToString();
                    orderVolumeParam.volume_weight = WayBillVolumeModels[index].Weight.ToString();
                    orderVolumeParamList.Add(orderVolumeParam);
                    if (WayBillVolumeModels[index].QTY > 1)
                    {
                        for (int i = 1; i < WayBillVolumeModels[index].QTY; i++)
                        {
                            orderVolumeParam = new orderVolumeParam();
                            orderVolumeParam.volume_length = WayBillVolumeModels[index].Length.ToString();
                            orderVolumeParam.volume_height = WayBillVolumeModels[index].Height.ToString();
                            orderVolumeParam.volume_width = WayBillVolumeModels[index].Width.ToString();
                            orderVolumeParam.volume_weight = "0";
                            orderVolumeParamList.Add(orderVolumeParam);
                        }
                    }
                }
                YellowDuckModel.orderVolumeParam = orderVolumeParamList;
            }
            YellowDuckModel.product_imagepath = "";
            YellowDuckModel.order_transactionurl = "";
            // This overwrites the empty-string default set earlier, so a null Email is sent as
            // null.
            YellowDuckModel.consignee_email = v_PackingListModel.Email;
            YellowDuckModel.consignee_companyname = "";
            // The cargo amount is the freight, or 0 when freight is missing.
            YellowDuckModel.order_cargoamount = v_PackingListModel.Freight.HasValue ? v_PackingListModel.Freight : 0;
            YellowDuckModel.order_insurance = 0;
            YellowDuckModel.consignee_taxno = "";
            YellowDuckModel.consignee_doorno = "";
            YellowDuckModel.cargo_type = "P";
            List<YellowDuckInvoiceModel> LisInvoiceModel = new List<YellowDuckInvoiceModel>();
            YellowDuckInvoiceModel InvoideModel = new YellowDuckInvoiceModel();
            // The declared value, or "0" when missing, is sent as the invoice amount. Companies
            // whose name contains the checked substring always send a fixed "15".
            if (!companyServer.CompanyName.Contains("tormelix"))
            {
                InvoideModel.invoice_amount = v_PackingListModel.ActualDeclaredValue.HasValue ? v_PackingListModel.ActualDeclaredValue.ToString() : "0";
            }
            else
            {
                InvoideModel.invoice_amount = "15";
            }

            // Unlike order_piece, a missing QTY is sent as null here rather than 1.
            InvoideModel.invoice_pcs = (v_PackingListModel.QTY.HasValue ? (long?)v_PackingListModel.QTY : null);
            InvoideModel.invoice_title = "Clothes";
            InvoideModel.item_id = "";
            InvoideModel.item_transactionid = "";
            InvoideModel.sku = "衣服";
            InvoideModel.sku_code = "";
            InvoideModel.hs_code = "";
            // The invoice currency is set only for CA; for other countries it stays unset.
            if (v_PackingListModel.PortNumber == "CA")
            {
                InvoideModel.invoice_currency = "USD";
            }
            InvoideModel.invoice_material = "无";
            // The invoice line is added only when GoodsName is present. Without it,
            // orderInvoiceParam is an empty list, and the defaults assigned above are never sent.
            if (!string.IsNullOrWhiteSpace(v_PackingListModel.GoodsName))
            {
                // The range covers the common CJK ideographs.
                string regStr = "[\\u4e00-\\u9fa5]+";
                var regCh = new System.Text.RegularExpressions.Regex(regStr);
                var regEn = new System.Text.RegularExpressions.Regex("[a-zA-Z]");
                InvoideModel.invoice_title = v_PackingListModel.GoodsName;
                InvoideModel.sku = v_PackingListModel.GoodsName;
                // A mixed name is split. The sku keeps the name with Latin letters removed, and
                // the title keeps it with CJK runs removed. For example, "衣服Shirt" gives sku "衣服"
                // and title "Shirt". A purely Latin or purely CJK name is used unchanged for both.
                if (regCh.IsMatch(v_PackingListModel.GoodsName))
                {
                    InvoideModel.sku = System.Text.RegularExpressions.Regex.Replace(v_PackingListModel.GoodsName, "[a-zA-Z]", "");
                }
                if (regEn.IsMatch(v_PackingListModel.GoodsName))
                {
                    InvoideModel.invoice_title = System.Text.RegularExpressions.Regex.Replace(v_PackingListModel.GoodsName, regStr, "");
                }
                // The invoice weight is the raw waybill weight, not the ChargeVolume substitute
                // used for the order weight.
                InvoideModel.invoice_weight = v_PackingListModel.Weight;
                LisInvoiceModel.Add(InvoideModel);
            }
            YellowDuckModel.orderInvoiceParam = LisInvoiceModel;
            return YellowDuckModel;

        }

        /// <summary>
        /// 批量创建订面单元丰豪亿
        /// </summary>
        /// <param name="yellowDuckWayBill"></param>
        /// <returns></returns>
        public static bool YuanFengBatchCreateOrder(YellowDuckWayBillModel yellowDuckWayBill)
        {
            bool result = false;
            //先进行身份鉴权
            JObject objAuth = YellowDuckDALHelper.HuaLeiGetAuth(YuanFengOrderUrl, YuanFengUsername, YuanFengPassword);

            string customer_id = "";
            string customer_userid = "";
            // A failed login throws before any payload is built or posted.
            if (objAuth["ack"].ToString() == "true")
            {
                customer_id = objAuth["customer_id"].ToString();
                customer_userid = objAuth["customer_userid"].ToString();
            }
            else
            {
                throw new Exception("身份验证失败");
            }

            string POSTDATA = "/createOrderApi.htm";
            string url = YuanFengOrderUrl + POSTDATA;
            // VolumeCollection is used as the caller left it; this method does not query it.
            var YellowDuckModel = YellowDuckCreateOrderData(customer_id, customer_userid, yellowDuckWayBill);

            string sPostData = "param=" + JsonConvert.SerializeObject(YellowDuckModel);
            string contentType = "application/x-www-form-urlencoded";
            string sResult = CommonFun.HttpPostData(url, sPostData, Encoding.UTF8, contentType, null, "");
            var jo = JsonConvert.DeserializeObject<JObject>(sResult);
            if (jo["ack"].ToString() == "true")
            {
                // An empty tracking number is stored as is.
                string tracking_number = jo["tracking_number"].ToString();
                string order_id = jo["order_id"].ToString();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The row is matched by Number. result is true only if a row was updated, and
                    // only then is the operation log written.
                    string solUpdate = "Update T_SAL_WayBill set FTrackNo=@TrackNo,FORDERID=@OrderId where FNUMBER=@Number ";
                    var i = conn.Execute(solUpdate, new { TrackNo = tracking_number, OrderId = order_id, Number = yellowDuckWayBill.Number });
                    result = i > 0;
                    if (result)
                    {
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = yellowDuckWayBill.ModifierId,
                            BillId = yellowDuckWayBill.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Push,
                            Contents = string.Format("豪亿华磊（元丰）推送,打包单号为{0},国际运输单号为{1}", yellowDuckWayBill.Number, tracking_number),
                            JsonData = JsonConvert.SerializeObject(yellowDuckWayBill),
                        });
                    }
                }
            }
            else
            {
                // Before the API message is thrown, the posted body is logged (serialized again as
                // a JSON string).
                logger.Info("豪亿华磊（元丰）推送失败 ，" + JsonConvert.SerializeObject(sPostData));
                throw new Exception(jo.Value<string>("message"));
            }
            return result;
        }

        /// <summary>
        /// 批量创建订面单天汇
        /// </summary>
        /// <param name="yellowDuckWayBill"></param>
        /// <returns></returns>
        public static bool IxriRenBatchCreateOrder(YellowDuckWayBillModel yellowDuckWayBill)
        {
            bool result = false;
            //先进行身份鉴权
            JObject objAuth = YellowDuckDALHelper.HuaLeiGetAuth(IxriRenOrderUrl, IxriRenUsername, IxriRenPassword);

            string customer_id = "";
            string customer_userid = "";
            // Authentication must succeed before the create request. Its customer_id and
            // customer_userid go into the payload.
            if (objAuth["ack"].ToString() == "true")
            {
                customer_id = objAuth["customer_id"].ToString();
                customer_userid = objAuth["customer_userid"].ToString();
            }
            else
            {
                throw new Exception("身份验证失败");
            }

            string POSTDATA = "/createOrderApi.htm";
            string url = IxriRenOrderUrl + POSTDATA;
            var YellowDuckModel = YellowDuckCreateOrderData(customer_id, customer_userid, yellowDuckWayBill);

            string sPostData = "param=" + JsonConvert.SerializeObject(YellowDuckModel);
            string contentType = "application/x-www-form-urlencoded";
            string sResult = CommonFun.HttpPostData(url, sPostData, Encoding.UTF8, contentType, null, "");
            var jo = JsonConvert.DeserializeObject<JObject>(sResult);
            if (jo["ack"].ToString() == "true")
            {
                // The tracking number and order id are stored exactly as returned, even when
                // empty.
                string tracking_number = jo["tracking_number"].ToString();
                string order_id = jo["order_id"].ToString();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string solUpdate = "Update T_SAL_WayBill set FTrackNo=@TrackNo,FORDERID=@OrderId where FNUMBER=@Number ";
                    // result is true only if a row with this Number was updated. The log entry
                    // depends on it.
                    var i = conn.Execute(solUpdate, new { TrackNo = tracking_number, OrderId = order_id, Number = yellowDuckWayBill.Number });
                    result = i > 0;
                    if (result)
                    {
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = yellowDuckWayBill.ModifierId,
                            BillId = yellowDuckWayBill.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Push,
                            Contents = string.Format("天汇推送,打包单号为{0},国际运输单号为{1}", yellowDuckWayBill.Number, tracking_number),
                            JsonData = JsonConvert.SerializeObject(yellowDuckWayBill),
                        });
                    }
                }
            }
            else
            {
                // The request body is logged so a failed push can be reproduced, and then the API
                // message is thrown.
                logger.Info("天汇推送失败 ，" + JsonConvert.SerializeObject(sPostData));
                throw new Exception(jo.Value<string>("message"));
            }
            return result;
        }


        /// <summary>
        /// 批量创建订面单泰祺
        /// </summary>
        /// <param name="yellowDuckWayBill"></param>
        /// <returns></returns>
        public static bool ElnoLinBatchCreateOrder(YellowDuckWayBillModel yellowDuckWayBill)
        {
            bool result = false;
            //先进行身份鉴权
            JObject objAuth = YellowDuckDALHelper.HuaLeiGetAuth(ElnoLinOrderUrl, ElnoLinUsername, ElnoLinPassword);

            string customer_id = "";
            string customer_userid = "";
            // A missing or non-"true" ack aborts before the order request is sent.
            if (objAuth["ack"].ToString() == "true")
            {
                customer_id = objAuth["customer_id"].ToString();
                customer_userid = objAuth["customer_userid"].ToString();
            }
            else
            {
                throw new Exception("身份验证失败");
            }

            string POSTDATA = "/createOrderApi.htm";
            string url = ElnoLinOrderUrl + POSTDATA;
            // The payload comes from the shared builder. Volume entries appear only if the caller
            // filled VolumeCollection.
            var YellowDuckModel = YellowDuckCreateOrderData(customer_id, customer_userid, yellowDuckWayBill);

            string sPostData = "param=" + JsonConvert.SerializeObject(YellowDuckModel);
            string contentType = "application/x-www-form-urlencoded";
            string sResult = CommonFun.HttpPostData(url, sPostData, Encoding.UTF8, contentType, null, "");
            var jo = JsonConvert.DeserializeObject<JObject>(sResult);
            if (jo["ack"].ToString() == "true")
            {
                string tracking_number = jo["tracking_number"].ToString();
                string order_id = jo["order_id"].ToString();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string solUpdate = "Update T_SAL_WayBill set FTrackNo=@TrackNo,FORDERID=@OrderId where FNUMBER=@Number ";
                    // The waybill row is matched by Number. A zero row count returns false without
                    // logging.
                    var i = conn.Execute(solUpdate, new { TrackNo = tracking_number, OrderId = order_id, Number = yellowDuckWayBill.Number });
                    result = i > 0;
                    if (result)
                    {
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = yellowDuckWayBill.ModifierId,
                            BillId = yellowDuckWayBill.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Push,
                            Contents = string.Format("泰祺推送,打包单号为{0},国际运输单号为{1}", yellowDuckWayBill.Number, tracking_number),
                            JsonData = JsonConvert.SerializeObject(yellowDuckWayBill),
                        });
                    }
                }
            }
            else
            {
                // Any non-"true" ack logs the posted body and throws the API message.
                logger.Info("泰祺推送失败 ，" + JsonConvert.SerializeObject(sPostData));
                throw new Exception(jo.Value<string>("message"));
            }
            return result;
        }

        /// <summary>
        /// 批量创建订面单福咔乐
        /// </summary>
        /// <param name="yellowDuckWayBill"></param>
        /// <returns></returns>
        public static bool BrivaVexBatchCreateOrder(YellowDuckWayBillModel yellowDuckWayBill)
        {
            bool result = false;
            //先进行身份鉴权
            JObject objAuth = YellowDuckDALHelper.HuaLeiGetAuth(BrivaVexOrderUrl, BrivaVexUsername, BrivaVexPassword);

            string customer_id = "";
            string customer_userid = "";
            // Only a "true" ack continues; a missing ack throws from ToString.
            if (objAuth["ack"].ToString() == "true")
            {
                customer_id = objAuth["customer_id"].ToString();
                customer_userid = objAuth["customer_userid"].ToString();
            }
            else
            {
                throw new Exception("身份验证失败");
            }

            string POSTDATA = "/createOrderApi.htm";
            string url = BrivaVexOrderUrl + POSTDATA;
            var YellowDuckModel = YellowDuckCreateOrderData(customer_id, customer_userid, yellowDuckWayBill);

            string sPostData = "param=" + JsonConvert.SerializeObject(YellowDuckModel);
            string contentType = "application/x-www-form-urlencoded";
            string sResult = CommonFun.HttpPostData(url, sPostData, Encoding.UTF8, contentType, null, "");
            JObject jo = JsonConvert.DeserializeObject<JObject>(sResult);
            // Unlike BatchCreateOrder, a "false" ack is never accepted here, even when an order id
            // is returned.
            if (jo["ack"].ToString() == "true")
            {
                string tracking_number = jo["tracking_number"].ToString();
                string order_id = jo["order_id"].ToString();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string solUpdate = "Update T_SAL_WayBill set FTrackNo=@TrackNo,FORDERID=@OrderId where FNUMBER=@Number ";
                    // FTrackNo and FORDERID are written for the row with this Number. The log
                    // follows only if that row exists.
                    var i = conn.Execute(solUpdate, new { TrackNo = tracking_number, OrderId = order_id, Number = yellowDuckWayBill.Number });
                    result = i > 0;
                    if (result)
                    {
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = yellowDuckWayBill.ModifierId,
                            BillId = yellowDuckWayBill.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Push,
                            Contents = string.Format("福咔乐华磊推送,打包单号为{0},国际运输单号为{1}", yellowDuckWayBill.Number, tracking_number),
                            JsonData = JsonConvert.SerializeObject(yellowDuckWayBill),
                        });
                    }
                }
            }
            else
            {
                // The failure path logs the request body before throwing the API message.
                logger.Info("福咔乐华磊推送失败 ，" + JsonConvert.SerializeObject(sPostData));
                throw new Exception(jo.Value<string>("message"));
            }
            return result;
        }

        /// <summary>
        /// 批量创建订面单三色国际
        /// </summary>
        /// <param name="yellowDuckWayBill"></param>
        /// <returns></returns>
        public static bool SanSeBatchCreateOrder(YellowDuckWayBillModel yellowDuckWayBill)
        {
            bool result = false;
            //先进行身份鉴权
            JObject objAuth = YellowDuckDALHelper.HuaLeiGetAuth(SanSeOrderUrl, SanSeUsername, SanSePassword);

            string customer_id = "";
            string customer_userid = "";
            // Authentication is checked first; its customer ids are required by the payload
            // builder.
            if (objAuth["ack"].ToString() == "true")
            {
                customer_id = objAuth["customer_id"].ToString();
                customer_userid = objAuth["customer_userid"].ToString();
            }
            else
            {
                throw new Exception("身份验证失败");
            }

            string POSTDATA = "/createOrderApi.htm";
            string url = SanSeOrderUrl + POSTDATA;
            var YellowDuckModel = YellowDuckCreateOrderData(customer_id, customer_userid, yellowDuckWayBill);

            string sPostData = "param=" + JsonConvert.SerializeObject(YellowDuckModel);
            string contentType = "application/x-www-form-urlencoded";
            string sResult = CommonFun.HttpPostData(url, sPostData, Encoding.UTF8, contentType, null, "");
            JObject jo = JsonConvert.DeserializeObject<JObject>(sResult);
            // Only an ack of "true" is treated as success.
            if (jo["ack"].ToString() == "true")
            {
                string tracking_number = jo["tracking_number"].ToString();
                string order_id = jo["order_id"].ToString();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string solUpdate = "Update T_SAL_WayBill set FTrackNo=@TrackNo,FORDERID=@OrderId where FNUMBER=@Number ";
                    // result reflects whether a row with this Number was updated. The operation
                    // log is written only in that case.
                    var i = conn.Execute(solUpdate, new { TrackNo = tracking_number, OrderId = order_id, Number = yellowDuckWayBill.Number });
                    result = i > 0;
                    if (result)
                    {
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = yellowDuckWayBill.ModifierId,
                            BillId = yellowDuckWayBill.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Push,
                            Contents = string.Format("启跑线华磊（三色国际）推送,打包单号为{0},国际运输单号为{1}", yellowDuckWayBill.Number, tracking_number),
                            JsonData = JsonConvert.SerializeObject(yellowDuckWayBill),
                        });
                    }
                }
            }
            else
            {
                // The posted body is logged, and the API's message is then thrown to the caller.
                logger.Info("启跑线华磊（三色国际）推送失败 ，" + JsonConvert.SerializeObject(sPostData));
                throw new Exception(jo.Value<string>("message"));
            }
            return result;
        }

    }
}
