/*
 * Runs two kinds of lookup: a waybill search against SQL Server through Dapper, and a tracking
 * lookup against a carrier's HTTP JSON API. The search builds a WHERE clause from the filter
 * model's fields. It first moves SalerId and Company out of the model, so those values feed only
 * its own explicit clauses. FormNO is required: it supplies the supplier code, and an optional
 * suffix on it filters on whether OrderId is set. The two tracking overloads build the same
 * request and parse the reply the same way; the second takes its URL and credentials from a
 * docking configuration, falling back to the static fields for each null value.
 */
using Dapper;
using log4net;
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
    /// 郁腾对接
    /// </summary>
    public class YuTengDALHelper
    {

       private static readonly ILog logger = LogManager.GetLogger("logger");

       /// <summary>
       /// Base address for the tracking API; the endpoint path is appended by plain concatenation,
       /// so the value must end with a slash.
       /// </summary>
       public static string OrderUrl = "http://203.0.113.10:8000/";

        /// <summary>
        /// This and the next three fields are sent as factno, supno, suppass and appkey in every
        /// tracking request; the configured overload uses each only when its configuration value is
        /// null.
        /// </summary>
        private static string FACTNO = "003";

        private static string SUPNO = "YOUR_SUPPLIER_NO";

        private static string SUPPASS = "YOUR_SUPPLIER_PASSWORD";

        private static string APPKEY = "YOUR_APP_KEY";

        /// <summary>
        /// 郁腾运单查询
        /// </summary>
        public static List<V_WayBillModel> QueryWayBillFromYuTeng(V_WayBillModel YuTengWayBill)
        {
            List<V_WayBillModel> lstRelData = new List<V_WayBillModel>();
            try
            {
                string Status = YuTengWayBill.Status;
                string salerId = "";
                string customerName = YuTengWayBill.CustomerName;
                // SalerId is copied out and cleared on the model, so the model passed to
                // GetSearchFormate and DynamicParameters no longer carries it; the copy feeds the
                // seller clause further down.
                if (YuTengWayBill != null && YuTengWayBill.SalerId != null && YuTengWayBill.SalerId > 0)
                {
                    salerId = YuTengWayBill.SalerId.ToString();
                    YuTengWayBill.SalerId = null;
                }

                string CompanyId = "";
                if (YuTengWayBill != null && !string.IsNullOrWhiteSpace(YuTengWayBill.Company))
                {
                    CompanyId = YuTengWayBill.Company;
                    YuTengWayBill.Company = null;
                }
                // A non-empty PKField filters on a.Id=@Id, with @Id supplied from the model's
                // properties by DynamicParameters; otherwise QueryField is appended with an "a."
                // prefix.
                SearchFormateModel dbWhere = CommonFunctionHelper.GetSearchFormate(YuTengWayBill);
                DynamicParameters param = new DynamicParameters(YuTengWayBill);
                string where = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(dbWhere.PKField))
                { where += string.Format(" and a.Id=@Id"); }
                else if (!string.IsNullOrWhiteSpace(dbWhere.QueryField))
                    where += " and a." + dbWhere.QueryField;

                if (!string.IsNullOrWhiteSpace(YuTengWayBill.BegEndDate))
                {
                    // The range must be written as "start - end" with spaces around the dash;
                    // DATEDIFF by day makes both ends inclusive whatever the time of day.
                    string[] begenddate = YuTengWayBill.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    where += " and DATEDIFF(dd,a.CreateDate,@p_BegDate)<=0 and DATEDIFF(dd,a.CreateDate,@p_EndDate)>=0 ";
                    param.Add("p_BegDate", begenddate[0]);
                    param.Add("p_EndDate", begenddate[1]);
                }
                if (!string.IsNullOrWhiteSpace(YuTengWayBill.Keywords))
                {
                    string keyword = YuTengWayBill.Keywords;
                    // A trailing comma is dropped so the split yields no empty element, e.g.
                    // "A1,B2," becomes ["A1","B2"], which Dapper expands into the IN list matched
                    // against Number or Marks.
                    if (keyword.EndsWith(","))
                    {
                        keyword = keyword.Substring(0, keyword.Length - 1);
                    }
                    param.Add("p_Keywords", keyword.Split(','));
                    where += " and (a.Number in @p_Keywords or a.Marks in @p_Keywords)";
                }
                if (!string.IsNullOrWhiteSpace(customerName))
                {
                    where += " and a.CustomerName like @p_CustomerName ";
                    param.Add("p_CustomerName", "%" + customerName + "%");
                }
                if (!string.IsNullOrWhiteSpace(Status))
                {
                    where += " and a.Status in @p_Status ";
                    // Status is split on commas without trimming, so "1, 2" yields "1" and " 2".
                    param.Add("p_Status", Status.Split(','));
                }

                //用于对接平台获取未推送订单 （直接用SalerId去查）
                if (!string.IsNullOrWhiteSpace(salerId))
                {
                    where += " and (a.SalerId =@p_SalerId or isnull(a.SalerId,0)=0)";
                    // Rows with no seller (null or 0) match as well as rows belonging to this
                    // seller.
                    param.Add("p_SalerId", salerId);
                }
                
                if (!string.IsNullOrWhiteSpace(CompanyId))
                {
                    where += " and a.CompanyId in @p_CompanyId ";
                    // Company ids are trimmed after splitting, so "1, 2" yields ["1","2"].
                    param.Add("p_CompanyId", CompanyId.Split(',').Select(x => x.Trim()).ToArray());
                }
                //必须保证有该赋值，否则推送时会搞混亲们
                if (!string.IsNullOrWhiteSpace(YuTengWayBill.FormNO))
                {
                    // A "_WAIT_PUSH" suffix keeps only rows whose OrderId is null or empty and is
                    // then stripped, e.g. "ABC_WAIT_PUSH" filters by supplier code "ABC".
                    if (YuTengWayBill.FormNO.EndsWith("_WAIT_PUSH"))
                    {
                        where += " and isnull(a.OrderId,'') = '' ";
                        var index = YuTengWayBill.FormNO.IndexOf("_WAIT_PUSH");
                        YuTengWayBill.FormNO = YuTengWayBill.FormNO.Substring(0, index);
                    }
                    else if (YuTengWayBill.FormNO.EndsWith("_DONE_PUSH"))
                    {
                        where += " and isnull(a.OrderId,'') <> '' ";
                        // A "_DONE_PUSH" suffix does the opposite, keeping rows whose OrderId is
                        // set, and is stripped the same way.
                        var index = YuTengWayBill.FormNO.IndexOf("_DONE_PUSH");
                        YuTengWayBill.FormNO = YuTengWayBill.FormNO.Substring(0, index);
                    }

                    where += " and b.SupplierCode =@p_SupplierCode ";
                    // Matching on b.SupplierCode also drops waybills whose channel supplier has no
                    // row in the left-joined view, because a null never equals the parameter.
                    param.Add("p_SupplierCode", YuTengWayBill.FormNO);
                }
                else
                {
                    // Without a supplier code the search is refused; the exception goes to the
                    // caller through the catch below.
                    throw new Exception("数据异常，必须传入物流商代码！");
                }

                using (SqlConnection oconn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The f subquery picks the smallest FId per waybill in T_SAL_WayBill_V, and e
                    // joins that one row to supply a single set of dimensions; customer joins to
                    // currency to give the symbol. Results are ordered newest Id first.
                    string strSQL = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName,c.Number as PortNumber
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId  
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                                ,SupplierCode ,Account,OrderId ,a.CompanyId ,a.CompanyName,b.ChannelName ChannelSupplierName  
                                                ,FLength as Length,FWidth as Width,FHeight as Height ,PaymentStatus,PaymentMethod,State,City,Area,h.FSYSMBOL as SysmBOL
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                left join (select min(FId) as Vid,FWAYBILLID from T_SAL_WayBill_V group by FWAYBILLID) f on f.FWAYBILLID=a.Id
                                                left join (select FID,FLength,FWidth,FHeight from  T_SAL_WayBill_V ) e on e.FID=f.VId
                                                left join T_BD_CUStomer g on g.FId=a.CustomerId left join T_BD_CURRENCY h on h.FId=g.FCURRENCYID
                                                where  {0}    order by a.Id desc;", where);


                    // Dapper maps columns to model properties by name, which is why FLength,
                    // FWidth, FHeight and FSYSMBOL are aliased.
                    lstRelData = oconn.Query<V_WayBillModel>(strSQL, param).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return lstRelData;
        }

        /// <summary>
        /// 查询郁腾运单轨迹
        /// </summary>
        public static List<V_SupportTrackModel> QueryYuTengTrack(string TrackNO)
        {
            List<V_SupportTrackModel> lstRelData = new List<V_SupportTrackModel>();
            // A blank number is only logged; the request is still built and sent.
            if (string.IsNullOrWhiteSpace(TrackNO))
            {
                logger.Error("获取客户单号轨迹失败");
            }
            string Url = "api/v1/common/tracking";
            string key = OrderUrl + Url;
            var type = "";
            string result = "";
            string Datatype = "application/json";

            List<string> list = new List<string>();
            list.Add(TrackNO);
            // The body carries the four credentials and a one-element mailno_list holding the
            // tracking number.
            string postData = JsonConvert.SerializeObject(new
            {
                factno = FACTNO,
                supno = SUPNO,
                suppass = SUPPASS,
                appkey = APPKEY,
                mailno_list = list
            });
            string jsonStr = CommonFun.HttpPostData(key, postData, Encoding.UTF8, Datatype, null, "");

            JObject jsonTmall = JsonConvert.DeserializeObject<JObject>(jsonStr);
            // Only a code of "1" is read as success; any other code returns an empty list.
            if (jsonTmall["code"].ToString().ToLower().Equals("1"))
            {
                // The data object holds a details array; each entry's guiji becomes the event text
                // and zztm its time.
                JObject TmallResult = JsonConvert.DeserializeObject<JObject>(jsonTmall["data"].ToString());
                var results2 = TmallResult.Value<JArray>("details");
                for (int i = 0; i < results2.Count; i++)
                {

                    JObject alibabaresultspecified = JsonConvert.DeserializeObject<JObject>(results2[i].ToString());
                    JObject orderResponse = JsonConvert.DeserializeObject<JObject>(alibabaresultspecified.ToString());
                    V_SupportTrackModel track = new V_SupportTrackModel();
                    // The same event text, with a trailing space, fills both the local-language
                    // and English names.
                    track.TrackName = orderResponse["guiji"].ToString() + " ";
                    track.TrackEnName = orderResponse["guiji"].ToString() + " ";
                    track.CreateDate = orderResponse["zztm"].ToString();
                    lstRelData.Add(track);
                }
            }

            return lstRelData;
        }

        /// <summary>
        /// 查询郁腾运单轨迹
        /// </summary>
        public static List<V_SupportTrackModel> QueryYuTengTrack(string TrackNO, DockingConfigurationModel dockingConfigurationModel)
        {
            List<V_SupportTrackModel> lstRelData = new List<V_SupportTrackModel>();
            if (string.IsNullOrWhiteSpace(TrackNO))
            {
                logger.Error("获取客户单号轨迹失败");
            }

            // Each setting falls back to its static default only when null; an empty string from
            // the configuration is used as it is.
            string GetOrderStatusUrl = dockingConfigurationModel.QueryTrackUrl ?? OrderUrl;
            string Url = "api/v1/common/tracking";
            string key = GetOrderStatusUrl + Url;
            var type = "";
            string result = "";
            string Datatype = "application/json";


            // OtherKey maps to factno, AppKey to supno, AppSecret to suppass and AppToken to
            // appkey.
            string factNo = dockingConfigurationModel.OtherKey ?? FACTNO;
            string supNo = dockingConfigurationModel.AppKey ?? SUPNO;
            string supPass = dockingConfigurationModel.AppSecret ?? SUPPASS;
            string appKey = dockingConfigurationModel.AppToken ?? APPKEY;


            List<string> list = new List<string>();
            list.Add(TrackNO);
            string postData = JsonConvert.SerializeObject(new
            {
                factno = factNo,
                supno = supNo,
                suppass = supPass,
                appkey = appKey,
                mailno_list = list
            });
            string jsonStr = CommonFun.HttpPostData(key, postData, Encoding.UTF8, Datatype, null, "");

            JObject jsonTmall = JsonConvert.DeserializeObject<JObject>(jsonStr);
            // Parsing matches the overload above: only code "1" yields events, taken from
            // data.details.
            if (jsonTmall["code"].ToString().ToLower().Equals("1"))
            {
                JObject TmallResult = JsonConvert.DeserializeObject<JObject>(jsonTmall["data"].ToString());
                var results2 = TmallResult.Value<JArray>("details");
                for (int i = 0; i < results2.Count; i++)
                {

                    JObject alibabaresultspecified = JsonConvert.DeserializeObject<JObject>(results2[i].ToString());
                    JObject orderResponse = JsonConvert.DeserializeObject<JObject>(alibabaresultspecified.ToString());
                    V_SupportTrackModel track = new V_SupportTrackModel();
                    track.TrackName = orderResponse["guiji"].ToString() + " ";
                    track.TrackEnName = orderResponse["guiji"].ToString() + " ";
                    track.CreateDate = orderResponse["zztm"].ToString();
                    lstRelData.Add(track);
                }
            }

            return lstRelData;
        }
    }
}
