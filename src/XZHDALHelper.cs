/*
 * Builds a filtered waybill query against SQL Server and runs it through Dapper, and calls an
 * external shipment API over HTTP for tracking events and label links. QueryWayBillFromXZH pulls
 * several filter values off the incoming model and clears some of them. It then assembles a WHERE
 * clause from the rest and passes the same model to Dapper as the parameter object. NewWisdomTrack
 * and PrintLabel share the static bearer token, base URL and logger. Both walk the JSON reply
 * along the data.shipment path.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Dapper;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public class XZHDALHelper
    {
        /// <summary>
        /// Returns waybills for one logistics supplier, newest first. FormNO must be set; it
        /// selects the supplier and may carry a push-state suffix. The other filters are optional
        /// and are combined with AND.
        /// </summary>
        public static List<XZHWayBillModel> QueryWayBillFromXZH(XZHWayBillModel xzhWayBill)
        {
            List<XZHWayBillModel> waybillCollection = new List<XZHWayBillModel>();
            try
            {
                // Status and CustomerName are read here, before the model is altered below; each
                // gets its own clause further down.
                string status = xzhWayBill.Status;
                string salerId = "";
                string companyName = xzhWayBill.CustomerName;
                // SalerId and Company are copied out and then nulled on the model, so the model
                // passed to GetSearchFormate and Dapper no longer carries them. Their own clauses
                // below handle them instead.
                if (xzhWayBill != null && xzhWayBill.SalerId > 0)
                {
                    salerId = xzhWayBill.SalerId.ToString();
                    xzhWayBill.SalerId = null;
                }
                
                string company = "";
                if (xzhWayBill != null && !string.IsNullOrWhiteSpace(xzhWayBill.Company))
                {
                    company = xzhWayBill.Company;
                    xzhWayBill.Company = null;
                }

                SearchFormateModel sf = Library.CommonFunctionHelper.GetSearchFormate<XZHWayBillModel>(xzhWayBill);
                string strWhere = " 1=1 ";
                // A primary key takes precedence over the general query field; @Id is bound from
                // the model's Id when Dapper runs the query.
                if (!string.IsNullOrWhiteSpace(sf.PKField))
                {
                    strWhere += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(sf.QueryField))
                {
                    strWhere += " and a." + sf.QueryField;
                }

                // BegEndDate is expected as "start - end", split on " - ". The two DATEDIFF tests
                // keep rows whose CreateDate day lies between start and end, both days included.
                // Without the separator there is only one element, so reading arrDate[1] throws.
                if (!string.IsNullOrWhiteSpace(xzhWayBill.BegEndDate))
                {
                    string[] arrDate = xzhWayBill.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    strWhere += string.Format(" and DATEDIFF(dd,a.CreateDate,'{0}')<=0 and DATEDIFF(dd,a.CreateDate,'{1}')>=0 ", EscapeSql(arrDate[0]), EscapeSql(arrDate[1]));
                }
                // Keywords is a comma list matched exactly against either Number or Marks. For
                // example, "A1,B2," loses its trailing comma, becomes "A1','B2", and is wrapped as
                // 'A1','B2' for the IN list.
                if (!string.IsNullOrWhiteSpace(xzhWayBill.Keywords))
                {
                    string str = EscapeSql(xzhWayBill.Keywords);
                    // Only one trailing comma is removed; an empty entry elsewhere in the list
                    // becomes an empty string in the IN list.
                    if (str.EndsWith(","))
                    {
                        str = str.Substring(0, str.Length - 1);
                    }
                    str = str.Replace(",", "','");
                    str = "'" + str + "'";
                    strWhere += string.Format(" and (a.Number in({0}) or a.Marks in({0}))", str);
                }
                // Customer name is a substring match, not an exact one.
                if (!string.IsNullOrWhiteSpace(companyName))
                {
                    strWhere += " and a.CustomerName like '%" + EscapeSql(companyName) + "%' ";
                }
                // A comma-separated status list becomes a quoted IN list, for example "1,2" gives
                // ('1','2').
                if (!string.IsNullOrWhiteSpace(status))
                {
                    strWhere += string.Format(" and a.Status in ('{0}') ", EscapeSql(status).Replace(",", "','"));
                }
                // Rows with no saler (null or 0) are included alongside rows for the given saler.
                if (!string.IsNullOrWhiteSpace(salerId))
                {
                    strWhere += string.Format(" and (a.SalerId ='{0}' or isnull(a.SalerId,0)=0)", salerId);
                }
                if (!string.IsNullOrWhiteSpace(company))
                {
                    strWhere += string.Format(" and a.CompanyId in ('{0}') ", EscapeSql(company).Replace(",", "','"));
                }
                // A "_WAIT_PUSH" suffix keeps only rows without an OrderId, and "_DONE_PUSH" keeps
                // only rows that have one. For example, "ABC_WAIT_PUSH" filters on unpushed rows
                // and leaves "ABC" as the supplier code. The suffix is cut at its first
                // occurrence, and the model's FormNO is overwritten with the shortened code.
                if (!string.IsNullOrWhiteSpace(xzhWayBill.FormNO))
                {
                    if (xzhWayBill.FormNO.EndsWith("_WAIT_PUSH"))
                    {
                        strWhere += " and isnull(a.OrderId,'') = '' ";
                        int index = xzhWayBill.FormNO.IndexOf("_WAIT_PUSH");
                        xzhWayBill.FormNO = xzhWayBill.FormNO.Substring(0, index);
                    }
                    else if (xzhWayBill.FormNO.EndsWith("_DONE_PUSH"))
                    {
                        strWhere += " and isnull(a.OrderId,'') <> '' ";
                        int index = xzhWayBill.FormNO.IndexOf("_DONE_PUSH");
                        xzhWayBill.FormNO = xzhWayBill.FormNO.Substring(0, index);
                    }

                    // The remaining code is compared with the supplier's SupplierCode from the
                    // joined channel-supplier view.
                    strWhere += string.Format(" and b.SupplierCode ='{0}' ", EscapeSql(xzhWayBill.FormNO)); //用于区分物流商
                }
                else
                {
                    // A missing supplier code stops the query. The message says the logistics
                    // supplier code must be passed in.
                    throw new Exception("数据异常，必须传入物流商代码！");
                }
                using (SqlConnection conn = new SqlConnection(Library.ConfigHelper.GetDBConnectionValue()))
                {
                    // Columns are mapped to XZHWayBillModel properties by name, which is why
                    // FLength, FWidth and FHeight are aliased. The f and e joins pick each
                    // waybill's dimension row with the smallest FId, so multiple dimension rows do
                    // not duplicate a waybill. Customer currency comes through the customer join.
                    string mysql = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName,c.Number as PortNumber
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                                ,SupplierCode ,Account,OrderId ,a.CompanyId ,a.CompanyName,a.ActualDeclaredValue
                                                ,FLength as Length,FWidth as Width,FHeight as Height ,PaymentStatus,PaymentMethod,State,City,Area,h.FSYSMBOL as SysmBOL
                                                ,b.ChannelName as ChannelSupplierName,b.Number as  ChannelSupplierNumber
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                left join (select min(FId) as Vid,FWAYBILLID from T_SAL_WayBill_V group by FWAYBILLID) f on f.FWAYBILLID=a.Id
                                                left join (select FID,FLength,FWidth,FHeight from  T_SAL_WayBill_V ) e on e.FID=f.VId
                                                left join T_BD_CUStomer g on g.FId=a.CustomerId left join T_BD_CURRENCY h on h.FId=g.FCURRENCYID
                                                where  {0}    order by a.Id desc;", strWhere);
                    // The altered model is the parameter object; besides @Id, any parameters in
                    // the QueryField fragment are bound from its properties.
                    waybillCollection = conn.Query<XZHWayBillModel>(mysql, xzhWayBill).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return waybillCollection;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal; null is returned
        /// unchanged. Numeric salerId is inserted without it.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Logger shared by both HTTP calls for request and response logging.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");
        /// <summary>
        /// Token and base URL come from appSettings once, when the type is first used. A missing
        /// key gives an empty string. The base URL is joined directly with "api/v5/...", so it
        /// needs its trailing slash.
        /// </summary>
        public static string Token_YY = System.Configuration.ConfigurationManager.AppSettings["NewWisdomToken_YY"] == null ? "" : System.Configuration.ConfigurationManager.AppSettings["NewWisdomToken_YY"].ToString();
        public static string Url_YY = System.Configuration.ConfigurationManager.AppSettings["NewWisdomUrl_YY"] == null ? "" : System.Configuration.ConfigurationManager.AppSettings["NewWisdomUrl_YY"].ToString();

        /// <summary>
        /// 智慧运轨迹追踪
        /// </summary>
        /// <param name="Url">A3的账户Url，一般为空</param>
        /// <param name="Token">A3的账户Token，一般为空</param>
        /// <param name="TrackNO">物流快递单号</param>
        /// <param name="marks">客户单号</param>
        public static List<V_SupportTrackModel> NewWisdomTrack(string TrackNO, string marks, string Url = "", string Token = "")
        {
            List<V_SupportTrackModel> TrackList = new List<V_SupportTrackModel>();
            try
            {
                // The request body wraps the tracking number in a shipment object and asks for
                // Chinese text.
                NewWisdomModel.Data dataItem = new NewWisdomModel.Data();
                NewWisdomModel.Shipment shipment = new NewWisdomModel.Shipment
                {
                    shipment_id = TrackNO,
                    language = "zh"
                };
                dataItem.shipment = shipment;

                string data = Newtonsoft.Json.JsonConvert.SerializeObject(dataItem);
                string httpMethod = "application/json";
                Dictionary<string, string> headerList = new Dictionary<string, string>();
                string mediaType = "application/json";
                logger.Info("请求前" + TrackNO);
                string result = "";
                // An empty Url means the default configured account, with Token_YY and Url_YY.
                // Otherwise the caller's Url and Token are used together.
                if (string.IsNullOrEmpty(Url))
                {
                    headerList.Add("Authorization", "Bearer " + Token_YY);
                    result = Model.CommonFun.HttpPostData(Url_YY + "api/v5/shipment/get_tracking", data, Encoding.UTF8, httpMethod, headerList, mediaType);
                }
                else
                {
                    headerList.Add("Authorization", "Bearer " + Token);
                    result = Model.CommonFun.HttpPostData(Url + "api/v5/shipment/get_tracking", data, Encoding.UTF8, httpMethod, headerList, mediaType);
                }
                logger.Info("请求后" + result);
                // The reply is read along data.shipment.traces. Each level is re-parsed from its
                // string form, and a missing key makes ToString throw into the catch below.
                Newtonsoft.Json.Linq.JObject jsonTotal = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(result);
                Newtonsoft.Json.Linq.JObject json_Dataitem = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(jsonTotal["data"].ToString());
                Newtonsoft.Json.Linq.JObject json_shipment = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(json_Dataitem["shipment"].ToString());
                Newtonsoft.Json.Linq.JArray jsonArray_traces = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JArray>(json_shipment["traces"].ToString());
                // Each trace becomes one track entry: info is the text, and time is reformatted to
                // "yyyy-MM-dd HH:mm:ss". Every entry is tagged with the caller's customer number.
                foreach (Newtonsoft.Json.Linq.JObject item in jsonArray_traces)
                {
                    V_SupportTrackModel trackModel = new V_SupportTrackModel();
                    trackModel.TrackName = item["info"].ToString();
                    trackModel.CreateDate = Transformation.ConvertStringToDateTime(item["time"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");
                    trackModel.Marks = marks;
                    TrackList.Add(trackModel);
                }
            }
            catch (Exception e)
            {
                // Failures are logged with the tracking number and not rethrown. The caller gets
                // whatever entries were added before the failure, possibly none.
                logger.Error("轨迹获取异常" + TrackNO, e);
            }
            return TrackList;
        }

        /// <summary>
        /// Fetches label links for a tracking number, always through the default configured
        /// account.
        /// </summary>
        public static string PrintLabel(string TrackNO)
        {
            string response = "";
            try
            {
                NewWisdomModel.Data dataItem = new NewWisdomModel.Data();
                NewWisdomModel.Shipment shipment = new NewWisdomModel.Shipment
                {
                    shipment_id = TrackNO
                };
                dataItem.shipment = shipment;

                string data = Newtonsoft.Json.JsonConvert.SerializeObject(dataItem);
                string httpMethod = "application/json";
                Dictionary<string, string> headerList = new Dictionary<string, string>();
                headerList.Add("Authorization", "Bearer " + Token_YY);
                string mediaType = "application/json";
                logger.Info("请求前" + TrackNO);
                string result = Model.CommonFun.HttpPostData(Url_YY + "api/v5/shipment/get_labels", data, Encoding.UTF8, httpMethod, headerList, mediaType);
                logger.Info("请求后" + result);

                Newtonsoft.Json.Linq.JObject jsonTotal = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(result);
                Newtonsoft.Json.Linq.JObject json_Dataitem = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(jsonTotal["data"].ToString());
                Newtonsoft.Json.Linq.JObject json_shipment= Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(json_Dataitem["shipment"].ToString());
                Newtonsoft.Json.Linq.JArray jsonArray_parcels= Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JArray>(json_shipment["parcels"].ToString());
                // The label_url of every parcel is appended with no separator. Two parcels yield
                // both URLs run together in one string.
                foreach (Newtonsoft.Json.Linq.JObject item in jsonArray_parcels)
                {
                    response = response + item["label_url"].ToString();
                }
            }
            catch (Exception)
            {
            }
            // Any failure in the request or parsing is swallowed, so the result is the links
            // gathered so far, or an empty string.
            return response;
        }
    }
}
