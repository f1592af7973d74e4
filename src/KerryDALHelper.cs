/*
 * Connects waybills to a Kerry shipping web API. It reads waybill, package and declaration rows
 * from SQL Server through Dapper, builds a JSON shipment request and posts it with a bearer token.
 * The tracking number, package number, sort code and label URL that come back are written to the
 * database. Every API call (create, label, status) first calls GetKerryToken for a new token, and
 * no token is kept between calls. For creation, CheckWaybill must pass first: it loads the row
 * through QueryWayBillFromKerry and attaches the declaration lines that KerryCreateOrderData turns
 * into invoice items. API failures are stored in T_BD_KERRY's error column through
 * InsertErrorMessage and then thrown, and track events are translated with the static KerryStatus
 * map.
 */
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using log4net;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Collections.Specialized;
using LitJson;
using BarcodeLib;

namespace MIROVIA.Services.LY.DAL
{
    public class KerryDALHelper
    {

        /// <summary>
        /// These are read from configuration once, when the class is first initialised.
        /// CheckWaybill refuses to go on if any of the three is empty, so a push never runs with a
        /// missing base URL or missing credentials.
        /// </summary>
        public static string WebApiUrl = ConfigHelper.GetConfigValue(ConfigKey.KerryWebApiUrl);
        public static string KerryUser = ConfigHelper.GetConfigValue(ConfigKey.KerryUser);
        public static string KerryPWD = ConfigHelper.GetConfigValue(ConfigKey.KerryPWD);

        /// <summary>
        /// 日志记录
        /// </summary>
        public static  log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// 状态对照翻译字典
        /// </summary>
        public static Dictionary<string, string[]> KerryStatus = GetKerryStatus();

        /// <summary>
        /// Runs from the static initialiser of KerryStatus. At that moment the field is still null,
        /// so the guard falls through and the map is built. Each key is a Kerry status code. Each
        /// value is a two-element array: Chinese text at index 0 and English text at index 1, which
        /// QueryKerryTrack reads by position. Adding the same key twice makes Dictionary.Add throw,
        /// which would fail the type's static initialisation.
        /// </summary>
        private static Dictionary<string, string[]> GetKerryStatus()
        {
            // If the map is already filled, it is returned unchanged. Building it again would call
            // Add on keys that already exist, and that throws.
            if (KerryStatus != null && KerryStatus.Count > 0)
                return KerryStatus;

            KerryStatus = new Dictionary<string, string[]>();

            KerryStatus.Add("origin_sc_inbound_success", new string[] { "来源国分拣中心入库成功", "Processed at origin sorting facility" });
            KerryStatus.Add("origin_sc_outbound_success", new string[] { "来源国分拣中心关包成功", "Departed from origin sorting facility" });
            KerryStatus.Add("origin_sc_handover_success", new string[] { "成功交货给干线", "Parcel handed over to carrier" });
            KerryStatus.Add("linehaul_pickup", new string[] { "干线收到货物", "Linehaul pickup" });
            KerryStatus.Add("export_customs_clearance_start", new string[] { "出口开始清关", " Export customs clearance in progress" });
            KerryStatus.Add("export_customs_clearance_on_hold", new string[] { "出口清关扣查", "Parcel is on hold by origin Customs" });
            KerryStatus.Add("export_customs_clearance_not_release", new string[] { "出口扣件不放行", "Parcel is not released by origin Customs, please contact customer services" });
            KerryStatus.Add("export_customs_clearance_success", new string[] { "出口清关成功", "Export customs clearance completed" });
            KerryStatus.Add("air_freight_uplift", new string[] { "离开起运地", "Parcel departed from origin country" });
            KerryStatus.Add("lh_in_transit", new string[] { "干线转运中", "In transit from origin to destination" });
            KerryStatus.Add("air_freight_arrived", new string[] { "到达目的国", "Parcel arrived at destination country" });
            KerryStatus.Add("import_customs_received", new string[] { "交货到入口清关", "Import customs received" });
            KerryStatus.Add("import_customs_clearance_start", new string[] { " 入口清关开始清关", "Import customs clearance in progress" });
            KerryStatus.Add("import_customs_clearance_on_hold", new string[] { "入口清关扣查", "Parcel is on hold by destination Customs" });
            KerryStatus.Add("import_customs_clearance_not_release", new string[] { "入口清关扣件不放行", "Parcel is not released by origin Customs, please contact customer services" });
            KerryStatus.Add("import_customs_clearance_released", new string[] { "入口清关解除扣查", "Import customs clearance completed" });
            KerryStatus.Add("import_customs_repacking", new string[] { " 入口清关重新装箱", "Parcel repacked by destination Customs" });
            KerryStatus.Add("import_customs_clearance_success", new string[] { "入口清关成功", "Import customs clearance completed" });
            KerryStatus.Add("import_customs_prepare_for_handover", new string[] { "入口清关准备移交", "Import customs prepare for handover" });
            KerryStatus.Add("import_customs_handover_to_truck", new string[] { "入口清关移交卡车", "Import customs handover to truck" });
            KerryStatus.Add("import_customs_handover_to_lastmile", new string[] { "交货到末公里", "Parcel handed over to last-mile carrier" });
            KerryStatus.Add("lastmile_received", new string[] { " 到达分拣仓库", "Processed at destination sorting facility" });
            KerryStatus.Add("lastmile_depart_sorting_center", new string[] { " 离开分拣仓库", "Lastmile depart sorting center" });
            KerryStatus.Add("lastmile_in_transit", new string[] { "正在转运", "Lastmile in transit" });
            KerryStatus.Add("lastmile_arrive_destination_hub", new string[] { " 到达末公里最终派送站点", "Parcel arrived at delivery facility" });
            KerryStatus.Add("lastmile_first_delivery_attempt", new string[] { " 首次外出派送(投递)", "Lastmile first delivery attempt" });
            KerryStatus.Add("lastmile_first_delivery_attempt_failed", new string[] { " 首次外出派送(投递)失败", "Lastmile first delivery attempt failed" });
            KerryStatus.Add("lastmile_second_delivery_attempt", new string[] { "二次外出派送(投递)", "Lastmile second delivery attempt" });
            KerryStatus.Add("lastmile_second_delivery_attempt_failed", new string[] { "二次外出派送(投递)失败", "Lastmile second delivery attempt failed" });
            KerryStatus.Add("lastmile_out_for_delivery", new string[] { "再次外出派送(投递)", "Lastmile delivery attempt again" });
            KerryStatus.Add("lastmile_out_for_delivery_failed", new string[] { "再次外出派送(投递)失败", "Lastmile out for delivery failed" });
            KerryStatus.Add("lastmile_rejected", new string[] { "拒收", "Rejected" });
            KerryStatus.Add("lastmile_delivered", new string[] { "已交付", "Delivered" });
            KerryStatus.Add("lastmile_in_self_pickup_point", new string[] { "货物已在自提点(自提柜)", "Parcel available for pick-up" });
            KerryStatus.Add("lastmile_return", new string[] { "末端派送货物退回仓库中", "Return - in transit to destination facility" });
            KerryStatus.Add("lastmile_returned_from_hub", new string[] { "末端派送货物到达末端退货分拣仓", "lastmile returned from hub" });
            KerryStatus.Add("lastmile_return_handover_wh", new string[] { "末端退货移交给海外仓", "Return - received at destination facility" });
            KerryStatus.Add("lastmile_return_inbound_scan", new string[] { "末端派送货物到达退回仓库", "Return - processed at destination facility" });
            KerryStatus.Add("return_warehouse_putaway", new string[] { "海外仓上架成功", "Return - put away at destination facility" });
            KerryStatus.Add("lastmile_return_outbound_scan", new string[] { "末端派送货物二次销售出库", "Return - departed from destination facility" });
            KerryStatus.Add("lost", new string[] { "货物丢失", "Lost" });
            KerryStatus.Add("damage", new string[] { "货物损坏", "Damaged" });
            KerryStatus.Add("scrapped", new string[] { "货物销毁", "Scrapped" });
            // The array is empty strings but still has two elements, so GetStatus returns it and
            // the event is not skipped. QueryKerryTrack then shows an empty Chinese name and uses
            // the API's remark as the English text.
            KerryStatus.Add("exception", new string[] { "", "" });
            KerryStatus.Add("package_canceled", new string[] { "订单取消", "Order cancelled" });
            KerryStatus.Add("return_collecting", new string[] { "退件派送服务-揽收中", "The package collecting (Only when the country of origin is consistent with the country of destination will it be used)" });
            KerryStatus.Add("return_collected", new string[] { "退件本地派送服务 - 已揽收", "The package returned by the customer has been collected (Only when the country of origin is consistent with the country of destination will it be used)" });
            KerryStatus.Add("return_warehouse_inbound", new string[] { "退件本地派送服务-分拣仓入库", "The returned package has been inbound in the warehouse of the logistics provider (Only when the country of origin is consistent with the country of destination will it be used)" });
            KerryStatus.Add("return_warehouse_outbound", new string[] { "退件本地派送服务-分拣仓出库", "The returned package has been outbound from the warehouse of the logistics provider (Only when the country of origin is consistent with the country of destination will it be used)" });
            KerryStatus.Add("return_handover_success", new string[] { "退件本地派送服务-成功移交到目的地", "The returned package has been successfully handed over to the destination (Only when the country of origin is consistent with the country of destination will it be used)" });


            return KerryStatus;
        }
        /// <summary>
        /// Returns the two-element text array for a status code. It returns null when the code is
        /// not in the map or its array is null or empty. QueryKerryTrack uses that null to drop
        /// events it cannot translate.
        /// </summary>
        private static string[] GetStatus(string Key)
        {
            if (KerryStatus.Keys.Contains(Key))
            {
                if (KerryStatus[Key] == null || KerryStatus[Key].Length == 0)
                {
                    return null;
                }
                else
                {
                    return KerryStatus[Key];
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Posts the configured username and password as JSON to /token/get. When the response code
        /// is "200" it reads the token from the "body" object, which is parsed again from its
        /// string form. For any other code it returns an empty string, and callers then send a bare
        /// "Bearer " header.
        /// </summary>
        public static string GetKerryToken()
        {
            var result = "";

            //拼接Url
            string url = WebApiUrl + "/token/get";
            var params1 = new { username = KerryUser, password = KerryPWD };
            var postData1 = JsonConvert.SerializeObject(params1);

            string ContentType = "application/json";

            string returnData = CommonFun.HttpPostData(url, postData1, Encoding.UTF8, ContentType, null, "");
            var jObject = JsonConvert.DeserializeObject<JObject>(returnData);
            if (jObject["code"].ToString() == "200")
            {
                var body = JsonConvert.DeserializeObject<JObject>(jObject["body"].ToString());
                result = body["token"].ToString();
            }
            return result;
        }


        /// <summary>
        /// Builds a SQL WHERE clause piece by piece from the filter model and runs one joined
        /// query. It returns one row per package: because of the join to T_SAL_WayBill_V, a waybill
        /// with three package rows gives three models. The filter model is changed in place: its
        /// ReferenceNumber is cleared and a push-state suffix is cut off FormNO.
        /// </summary>
        public static List<KerryWayBillModel> QueryWayBillFromKerry(KerryWayBillModel KerryWayBill)
        {
            List<KerryWayBillModel> result = new List<KerryWayBillModel>();

            try
            {
                string StatusList = WayBillStatus.Shipped;
                StatusList = "";
                string RFNumber = "";

                // The reference number is moved into a local variable and cleared on the model
                // before parameters and the search format are taken from the model. It is then
                // applied only through the explicit d.FREFERENCENUMBER filter added further down.
                if (KerryWayBill != null && !string.IsNullOrWhiteSpace(KerryWayBill.ReferenceNumber))
                {
                    RFNumber = KerryWayBill.ReferenceNumber;
                    KerryWayBill.ReferenceNumber = null;
                }

                // Dapper takes parameters from the model's properties. With RemoveUnused set,
                // properties the SQL text never mentions are not sent.
                DynamicParameters parameters = new DynamicParameters(KerryWayBill);
                parameters.RemoveUnused = true;

                // A non-empty primary-key field from the search format restricts the query to a.Id
                // through the @Id parameter. Otherwise the returned QueryField text is appended
                // after "a." as it stands.
                SearchFormateModel SFormate = CommonFunctionHelper.GetSearchFormate(KerryWayBill);
                string sqlWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(SFormate.PKField))//主键不为空
                    sqlWhere += string.Format(" and a.Id=@Id");
                else if (!string.IsNullOrWhiteSpace(SFormate.QueryField))
                    sqlWhere += " and a." + SFormate.QueryField;

                if (!string.IsNullOrWhiteSpace(KerryWayBill.BegEndDate))
                {
                    // BegEndDate must hold two values joined by " - " (space, hyphen, space). A
                    // value without that separator splits into a single element, and reading
                    // dateArr[1] then throws.
                    string[] dateArr = KerryWayBill.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // DATEDIFF in days keeps rows whose CreateDate day falls on or after the begin
                    // day and on or before the end day. Both ends are included and the time of day
                    // is ignored.
                    sqlWhere += " and DATEDIFF(dd,a.CreateDate,@QueryBegDate)<=0 and DATEDIFF(dd,a.CreateDate,@QueryEndDate)>=0 ";
                    parameters.Add("QueryBegDate", dateArr[0]);
                    parameters.Add("QueryEndDate", dateArr[1]);
                }
                if (!string.IsNullOrWhiteSpace(KerryWayBill.Keywords))
                {
                    string Keywords = KerryWayBill.Keywords;
                    // A trailing comma is removed so Split does not produce an empty entry. For
                    // example, "A1,B2," becomes ["A1","B2"]. Dapper expands the array into an IN
                    // list, and a row matches on either the waybill number or the Kerry reference
                    // number.
                    if (Keywords.EndsWith(","))
                    {
                        Keywords = Keywords.Substring(0, Keywords.Length - 1);
                    }
                    parameters.Add("QueryKeywords", Keywords.Split(','));
                    sqlWhere += " and( a.Number in @QueryKeywords or d.FREFERENCENUMBER in @QueryKeywords )";
                }
                if (!string.IsNullOrWhiteSpace(StatusList))
                {
                    sqlWhere += " and a.Status in @QueryStatus ";
                    parameters.Add("QueryStatus", StatusList.Split(','));
                }
                if (!string.IsNullOrWhiteSpace(RFNumber))
                {
                    sqlWhere += " and d.FREFERENCENUMBER = @QueryReferenceNumber ";
                    parameters.Add("QueryReferenceNumber", RFNumber);
                }
                if (!string.IsNullOrWhiteSpace(KerryWayBill.FormNO))
                {
                    // A "_WAIT_PUSH" suffix keeps only rows with no Kerry tracking number, and
                    // "_DONE_PUSH" keeps only rows that already have one. The suffix is then cut
                    // off, so "KEC_WAIT_PUSH" leaves "KEC" in FormNO to be compared with
                    // b.SupplierCode.
                    if (KerryWayBill.FormNO.EndsWith("_WAIT_PUSH"))
                    {
                        sqlWhere += " and isnull(d.FTrackingNumber,'') = '' ";
                        int idx = KerryWayBill.FormNO.IndexOf("_WAIT_PUSH");
                        KerryWayBill.FormNO = KerryWayBill.FormNO.Substring(0, idx);
                    }
                    else if (KerryWayBill.FormNO.EndsWith("_DONE_PUSH"))
                    {
                        sqlWhere += " and isnull(d.FTrackingNumber,'') <> '' ";
                        int idx = KerryWayBill.FormNO.IndexOf("_DONE_PUSH");
                        KerryWayBill.FormNO = KerryWayBill.FormNO.Substring(0, idx);
                    }

                    sqlWhere += " and b.SupplierCode =@FormNO ";
                }
                else
                {
                    // A supplier code is required. Without it the query would return waybills for
                    // every logistics supplier.
                    throw new Exception("数据异常，必须传入物流商代码！");
                }


                // Only waybills whose PaymentStatus is '已付款' and whose Weight is above zero (a
                // null weight counts as zero) are returned, newest Id first. The Kerry columns
                // come from T_BD_KERRY, matched on both waybill id and package id. They are null
                // for packages that have no Kerry row.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"select a.Id,a.Number,c.Name as PortName,c.Number as PortNumber,a.Status,a.ShippingChannelName,a.QTY WQTY,a.GoodsName
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,State,City,e.FQTY QTY,e.FVOLUME Volume,e.FWeight Weight,CustomerNumber,CustomerName
                                                ,SupplierCode ,Account,OrderId ,ActualDeclaredValue,a.TrackNO,a.OrderId,a.ShippingMethodName,a.Remarks,h.FSYSMBOL as SysmBOL
                                                ,d.FREFERENCENUMBER ReferenceNumber,FTrackingNumber TrackingNumber,FPACKAGENUMBER PackageNumber,FSORTCODE SortCode,FLABELURL LabelUrl
                                               , e.FID as VId,FERRORMESSAGE ErrorMessage,b.ChannelName ChannelSupplierName  
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                left join (select FID,FLength,FWidth,FHeight,FWeight,FVOLUME,FWAYBILLID,FQTY from  T_SAL_WayBill_V ) e on e.FWAYBILLID=a.Id
                                                left join T_BD_KERRY d on d.FWAYBILLID=a.Id and FPackageId=e.FID
                                                left join T_BD_CUStomer g on g.FId=a.CustomerId left join T_BD_CURRENCY h on h.FId=g.FCURRENCYID
                                                where {0} and a.PaymentStatus ='已付款' and isnull(a.Weight,0)>0  order by a.Id desc;", sqlWhere);
                    // Dapper maps each result column to the model property of the same name, so
                    // the aliases in the select list decide which property receives each value.
                    result = conn.Query<KerryWayBillModel>(sql, parameters).ToList();

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// 检查运单的合法性
        /// </summary>
        /// <param name="wayBillModel">运单</param>
        /// <param name="IsPrint">是否为打印，打印时不校验推送状态</param>
        /// <returns></returns>
        public static KerryWayBillModel CheckWaybill(WayBillModel wayBillModel, bool IsPrint = false)
        {
            // Checks the three configuration values first, so nothing is queried or pushed when
            // the API cannot be called.
            if(string.IsNullOrWhiteSpace(WebApiUrl) || string.IsNullOrWhiteSpace(KerryUser) || string.IsNullOrWhiteSpace(KerryPWD))
            {
                throw new Exception("请先配置Kerry调用参数");
            }

            // A missing, zero or negative waybill Id is rejected before any database work.
            if (wayBillModel == null || wayBillModel.Id == null || wayBillModel.Id <= 0)
            {
                throw new Exception("请传入需要推送的运单号");
            }
            // Loads the waybill limited to supplier code "KEC" and, if one was given, to the
            // package with that reference number. When several package rows still match, only the
            // first row returned is checked and used.
            var KerryWayBill = QueryWayBillFromKerry(new KerryWayBillModel() { FormNO = "KEC", Id = wayBillModel.Id ,ReferenceNumber =wayBillModel.ReferenceNumber}).FirstOrDefault();
            if (KerryWayBill == null)
            {
                throw new Exception(string.Format("未找到运单{0},请确认运单是否需要对接Kerry", wayBillModel.Id));
            }
            // In print mode the push-state checks are skipped. That way a waybill that already has
            // a tracking number can still be loaded and checked for label printing.
            if (!IsPrint)
            {
                if (!string.IsNullOrWhiteSpace(KerryWayBill.TrackingNumber))
                {
                    throw new Exception(string.Format("运单号{0}已经推送不可重复推送", wayBillModel.Id));
                }

                // Only waybills in the WaitSip status may be pushed. Any other status, including
                // already shipped ones, is rejected here.
                if (KerryWayBill.Status != WayBillStatus.WaitSip)
                {
                    throw new Exception(string.Format("待出货运单才可以推送，运单号{0}不是待出货状态", wayBillModel.Id));
                }
            }
            // All six consignee fields are required because KerryCreateOrderData copies them into
            // the receiver. PortNumber is sent as the receiver's country code.
            if (string.IsNullOrWhiteSpace(KerryWayBill.Consignees) || string.IsNullOrWhiteSpace(KerryWayBill.Address) || string.IsNullOrWhiteSpace(KerryWayBill.PortNumber) || string.IsNullOrWhiteSpace(KerryWayBill.City) || string.IsNullOrWhiteSpace(KerryWayBill.Tel) || string.IsNullOrWhiteSpace(KerryWayBill.Postcode))
            {
                throw new Exception(string.Format("运单号{0}收件人信息不全不可推送，收件人的名称，国家，城市,地址,邮编和电话都为必填", wayBillModel.Id));
            }

            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Declaration lines are the product rows of every express record linked to this
                // waybill through T_SAL_WAYBILL_E. The original and English description both come
                // from FPRODUCTNAME, and the express id is returned as Id.
                string sql = string.Format(@"select  a.FQTY as QTY,a.FUNITPRICE Price,a.FEXPRESSID as Id
                                                ,a.FPRODUCTNAME as DeclareName,a.FPRODUCTNAME as DeclareEnName
                                                from T_SAL_DELIVERYEXPRESS_P a 
                                                where FEXPRESSID in  (select FEXPRESSID from T_SAL_WAYBILL_E where FWAYBILLID= @Id);");

                // The anonymous object passes the waybill Id as the @Id parameter. The resulting
                // list may be empty, and KerryCreateOrderData then falls back to the waybill's own
                // goods name and value.
                KerryWayBill.DeclareCollection = conn.Query<WayBillDeclareModel>(sql, new { KerryWayBill.Id }).ToList();
            }

            return KerryWayBill;
        }
        /// <summary>
        /// 多个订单推送
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool BatchCreateOrder(WayBillModel v_WayBillModel, UserSession userSession)
        {
            bool result = false;
            KerryWayBillModel KerryWayBill = new KerryWayBillModel();

            // Validation and loading happen before the token is requested. Any failed check
            // throws, so no API call or database write takes place.
            KerryWayBill = CheckWaybill(new WayBillModel { Id = v_WayBillModel.Id, ReferenceNumber = v_WayBillModel.ReferenceNumber });

            string MethodName = WebApiUrl + "/shipment/create";
            string Token = GetKerryToken();
            string params1 = KerryCreateOrderData(KerryWayBill);
            var headers = new Dictionary<string, string>();
            headers.Add("Authorization", "Bearer " + Token);
            string postData = params1;
            string ContentType = "application/json;charset=UTF-8";

            // The shipment JSON is sent with the bearer token header. The create endpoint reports
            // success as "201", while the token, label and status calls in this class check for
            // "200".
            string returnData = CommonFun.NewHttpPostData(MethodName, postData, System.Text.Encoding.UTF8, ContentType, headers);
            var jObject = JsonConvert.DeserializeObject<JObject>(returnData);
            string code = jObject["code"].ToString();
            if (jObject["code"].ToString() == "201")
            {
                var data = JsonConvert.DeserializeObject<JObject>(jObject["data"].ToString());
                string package_number = data["package_number"].ToString();
                string tracking_number = data["tracking_number"].ToString();
                // Adds the new tracking number to any existing comma-separated list on the
                // waybill. For example, a TrackNO of "T1" and a returned "K9" give "T1,K9"; an
                // empty TrackNO gives just "K9".
                string AllTrackNo = string.IsNullOrWhiteSpace(KerryWayBill.TrackNO) ? tracking_number : KerryWayBill.TrackNO + "," + tracking_number;
                string reference_number = data["reference_number"].ToString();
                string sort_code = data["sort_code"].ToString();
                string label_url = data["label_url"].ToString();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Both UPDATE statements run as one batch. The T_BD_KERRY row is found by the
                    // reference number the API echoes back together with the waybill id, and its
                    // stored error message is cleared. The affected-row count Dapper returns
                    // covers the whole batch, so the result is true if either statement changed a
                    // row.
                    string sql = @"Update T_SAL_WayBill set FTrackNo=@AllTrackNo  where FID=@Id
                                                Update T_BD_KERRY set FTrackingNumber=@TrackingNumber,FPACKAGENUMBER=@PackageNumber,FSORTCODE=@SortCode,FLABELURL=@LabelUrl,FERRORMESSAGE='' where FREFERENCENUMBER=@ReferenceNumber  and FWaybillId=@Id;
                                                ";
                    int i = conn.Execute(sql, new { AllTrackNo, KerryWayBill.Id, TrackingNumber = tracking_number, PackageNumber = package_number, SortCode = sort_code, LabelUrl = label_url, ReferenceNumber = reference_number });
                    result = i > 0 ? true : false;
                    if (result)
                    {
                        // An operation log entry is written only when the database update changed
                        // at least one row. It records the waybill number and the new tracking
                        // number.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = KerryWayBill.ModifierId,
                            BillId = KerryWayBill.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Push,
                            Contents = string.Format("Kerry推送,打包单号为{0},国际运输单号为{1}", KerryWayBill.Number, tracking_number),
                            JsonData = JsonConvert.SerializeObject(KerryWayBill)
                        });
                    }
                }

            }
            else
            {
                // On any code other than "201", the API message is saved to T_BD_KERRY and the
                // request body, URL and model are logged. The same message is then thrown, so a
                // failed push reaches the caller as an exception rather than a false result.
                string msg = InsertErrorMessage(KerryWayBill, jObject.Value<string>("message"));
                logger.Error("对接参数：" + postData + "对接链接：" + MethodName + "传入参数：" + JsonConvert.SerializeObject(KerryWayBill) + "回写错误" + msg);
                throw new Exception(jObject.Value<string>("message"));
            }
            return result;
        }

        /// <summary>
        /// 发生错误的时候将错误的消息更新到T_BD_KERRY表中
        /// </summary>
        /// <param name="KerryWayBill"></param>
        /// <param name="errorMessage"></param>
        private static string InsertErrorMessage(KerryWayBillModel KerryWayBill, string errorMessage)
        {
            // Returns a status text instead of throwing. It needs a reference number and a
            // positive Id to find the T_BD_KERRY row. A null message is stored as an empty string,
            // and passing "" clears a previous error. A zero-row update is logged and reported as
            // failed.
            string result = "";
            if (KerryWayBill == null || string.IsNullOrWhiteSpace(KerryWayBill.ReferenceNumber) || KerryWayBill.Id == null || KerryWayBill.Id <= 0)
            {
                return "无Id和单号";
            }
            else
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = @" Update T_BD_KERRY set " +
                        "FERRORMESSAGE=@ErrorMessage where FREFERENCENUMBER=@ReferenceNumber  and FWaybillId=@Id;" +
                                                "";

                    int i = conn.Execute(sql, new { ErrorMessage = errorMessage ?? "", KerryWayBill.ReferenceNumber, KerryWayBill.Id });
                    if (i > 0)
                    {
                        result = "回写错误成功";
                    }
                    else
                    {
                        result = "回写错误失败";
                        logger.Error(result + sql);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// 打印面单
        /// </summary>
        /// <param name="KerryWayBill"></param>
        /// <returns></returns>
        public static string BatchGetOrderLabel(KerryWayBillModel KerryWayBill)
        {
            // Requests the label for the model's TrackingNumber with a GET to /shipment/label. On
            // "200" it clears the stored error and hands the base64 label to
            // itextPDFHelper.DownloadPDF under the name trackingNumber_Id, returning what that
            // call returns. Any other code stores the API message and throws it.
            string result = "";
            string MethodName = WebApiUrl + "/shipment/label?";
            string Token = GetKerryToken();
            var headers = new Dictionary<string, string>();
            headers.Add("Authorization", "Bearer " + Token);
            // ParseQueryString(string.Empty) gives a collection whose ToString URL-encodes its
            // entries. This builds a query such as "tracking_number=ABC123" that is appended after
            // the "?".
            NameValueCollection nvc = System.Web.HttpUtility.ParseQueryString(string.Empty);
            nvc["tracking_number"] = KerryWayBill.TrackingNumber;
            

            string url = MethodName + nvc?.ToString();
            string ContentType = "application/json";

            string returnData = HttpPostHelper.HttpGet(url, ContentType, headers);
            var jObject = JsonConvert.DeserializeObject<JObject>(returnData);
            if (jObject["code"].ToString() == "200")
            {
                var data = JsonConvert.DeserializeObject<JObject>(jObject["data"].ToString());
                // A successful label call clears any error message left on the T_BD_KERRY row by
                // an earlier failed push or print.
                InsertErrorMessage(KerryWayBill, "");
                logger.Info("打单成功，对接参数：" + KerryWayBill.TrackingNumber + "对接链接：" + WebApiUrl + "传入参数：" + JsonConvert.SerializeObject(KerryWayBill));
                // The label arrives as base64 text in data.base64 and is written out as a PDF file
                // named after the tracking number and waybill Id.
                string base64 = data["base64"].ToString();
                //生成面单PDF文件
                result = itextPDFHelper.DownloadPDF(base64, KerryWayBill.TrackingNumber + "_" + KerryWayBill.Id.ToString());

            }
            else
            {
                InsertErrorMessage(KerryWayBill, jObject.Value<string>("message"));
                logger.Error("打单失败，对接参数：" + KerryWayBill.TrackNO + "对接链接：" + WebApiUrl + "传入参数：" + JsonConvert.SerializeObject(KerryWayBill));
                throw new Exception(jObject.Value<string>("message"));
            }
            return result;
        }


        /// <summary>
        /// Builds the Kerry create-shipment request and returns it as a JSON string;
        /// BatchCreateOrder assigns it to a string. The sender is the head company's stored
        /// address, and the receiver is the waybill's consignee data.
        /// </summary>
        private static dynamic KerryCreateOrderData(KerryWayBillModel KerryWayBill)
        {
            // The waybill weight in kilograms is multiplied by 1000 and sent as an integer: 0.5 kg
            // becomes 500 and 2 kg becomes 2000.
            int KgRate = 1000;//KGRate传0.5的时候乘以1000，2KG则传2000
            // The sender's details come from the cached company info of the head company. With no
            // configured address, the push stops before any request is built.
            var HeadCompany = CommonCache.GetHeadCompanyId();
            var sender = CommonCache.GetCompanyInfo(HeadCompany.ToString());
            if (sender == null)
            {
                throw new Exception("请配置总公司的地址信息");
            }

            decimal DeclaredValue = 0;
            List<KerryWayBillInvoices> Invoices = new List<KerryWayBillInvoices>();
            // One invoice item is made per declaration line, with the express id as sku.
            // DeclaredValue adds up quantity × price for each line; for example, 2 × 3.5 plus 1 ×
            // 10 gives 17. Every line needs a Price value, and quantities are converted to int.
            if (KerryWayBill.DeclareCollection != null && KerryWayBill.DeclareCollection.Count > 0)
            {
                foreach (var declare in KerryWayBill.DeclareCollection)
                { 
                    KerryWayBillInvoices invoice1 = new KerryWayBillInvoices();

                    invoice1.description_origin_language = declare.DeclareName;
                    invoice1.description = declare.DeclareEnName;//已经申报商品名称转换为英文，可以直接使用字段
                    invoice1.sku = declare.Id.ToString();//SKU使用数量的明细进行传递
                    invoice1.quantity = Convert.ToInt32(declare.QTY);
                    invoice1.unit_price = declare.Price.Value;//申报值必须传递

                    Invoices.Add(invoice1);
                    DeclaredValue = DeclaredValue + (Convert.ToInt32(declare.QTY) * declare.Price.Value);
                }
            }
            else
            {
                // With no declaration lines, a single item is built from GoodsName and
                // ActualDeclaredValue, and both are required. The unit price is the declared value
                // divided by the waybill quantity WQTY, or by 1 when WQTY is null. The item
                // quantity is the package quantity QTY.
                if (string.IsNullOrWhiteSpace(KerryWayBill.GoodsName))
                {
                    throw new Exception("推送品名必须输入，请输入品名");
                }
                if (KerryWayBill.ActualDeclaredValue == null || KerryWayBill.ActualDeclaredValue <= 0)
                {
                    throw new Exception("推送货值必须输入，请输入客户货值");
                }
                KerryWayBillInvoices invoice1 = new KerryWayBillInvoices();

                invoice1.description_origin_language = KerryWayBill.GoodsName;
                invoice1.description = KerryWayBill.GoodsName;//已经申报商品名称转换为英文，可以直接使用字段
                invoice1.quantity = Convert.ToInt32(KerryWayBill.QTY);
                int TotQTY = KerryWayBill.WQTY.HasValue ? Convert.ToInt32(KerryWayBill.WQTY) : 1;
                // Example: a declared value of 30 with WQTY 3 gives a unit price of 10. A package
                // QTY of 2 then makes the package's DeclaredValue 20. A WQTY of 0 makes the
                // decimal division throw DivideByZeroException.
                decimal UnitPrice = KerryWayBill.ActualDeclaredValue.Value / TotQTY;
                invoice1.unit_price = UnitPrice;//申报值必须传递

                Invoices.Add(invoice1);
                DeclaredValue = Convert.ToInt32(invoice1.quantity) * UnitPrice;
            }


            // channel_code comes from the supplier Account, the currency from the customer's
            // currency symbol, and payment_method is fixed to "PP". The receiver's company is
            // filled with the consignee name, and its country code with PortNumber.
            KerryOrderModel order = new KerryOrderModel()
            {
                items = Invoices,
                service = new KerryService()
                {
                    channel_code = KerryWayBill.Account
                },
                package = new KerryPackage() { reference_number = KerryWayBill.ReferenceNumber, declared_value = DeclaredValue, declared_value_currency = KerryWayBill.SysmBOL, actual_weight = Convert.ToInt32(KerryWayBill.Weight * KgRate), payment_method = "PP" },
                sender = new KerryWayBillSender() { name = sender.ContactName, company = sender.ShortName, country_code = sender.CountryNumber, province = sender.State, city = sender.City, address = sender.Street, post_code = sender.PostCode, phone = sender.Phone },
                receiver = new KerryWayBillSender() { name = KerryWayBill.Consignees, company = KerryWayBill.Consignees, country_code =KerryWayBill.PortNumber, province = KerryWayBill.State, city = KerryWayBill.City, address = KerryWayBill.Address, post_code = KerryWayBill.Postcode, phone = KerryWayBill.Tel }
            };

            return JsonConvert.SerializeObject(order);
        }

        /// <summary>
        /// 查询物流轨迹，并整理轨迹状态信息
        /// </summary>
        /// <param name="TrackNo"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> QueryKerryTrack(string TrackNo)
        {
            // Fetches the event list for one tracking number from /shipment/status and turns each
            // known event into a V_SupportTrackModel. A response code other than "200" returns an
            // empty list without throwing. Events whose status_code is not in KerryStatus are left
            // out.
            List<V_SupportTrackModel> result = new List<V_SupportTrackModel>();

            string MethodName = WebApiUrl + "/shipment/status?";
            string Token = GetKerryToken();
            var headers = new Dictionary<string, string>();
            headers.Add("Authorization", "Bearer " + Token);
            NameValueCollection nvc = System.Web.HttpUtility.ParseQueryString(string.Empty);
            nvc["tracking_number"] = TrackNo;

            string url = MethodName + nvc?.ToString();
            string ContentType = "application/json";

            string returnData = HttpPostHelper.HttpGet(url, ContentType, headers);
            var jObject = JsonConvert.DeserializeObject<JObject>(returnData);
            if (jObject["code"].ToString() == "200")
            {
                // The events are read from data.status. Each element is parsed again from its
                // string form so its fields can be read by name.
                JArray status = jObject["data"].Value<JArray>("status");
                for (int i = 0; i < status.Count; i++)
                {
                    var trackJObject = JsonConvert.DeserializeObject<JObject>(status[i].ToString());
                    V_SupportTrackModel track = new V_SupportTrackModel();

                    // The Kerry status code is swapped for the map's Chinese and English texts. A
                    // null result means the code is unknown, and the event is skipped.
                    string[] status_code = GetStatus(trackJObject["status_code"].ToString());//换成中文已经跟踪的状态即可
                    if (status_code == null || status_code.Length == 0)
                    {
                        continue;
                    }
                    string remark = trackJObject["remark"].ToString();
                    // The location field may be missing from an event; it is then treated as an
                    // empty string.
                    string location = trackJObject["location"] ==null? "":trackJObject["location"].ToString();
                    // The Chinese track name is the mapped text, plus ",location" when a location
                    // exists. For example, "到达目的国" with location "X" becomes "到达目的国,X".
                    track.TrackName = status_code[0] + string.Format(string.IsNullOrWhiteSpace(location)?"":","+ location);
                    // The mapped English text is used when it is non-empty. Otherwise the API's
                    // remark is used, or an empty string when the remark is empty too; this
                    // happens for the "exception" code, whose texts are blank.
                    track.TrackEnName = string.IsNullOrWhiteSpace(status_code[1])?string.IsNullOrEmpty(remark)?"":remark: status_code[1];//如果英文不存在，再获取接口返回的英文内容就好了。
                    track.Location = location;
                    // The event date is kept as the raw string from the API, without parsing or
                    // time zone conversion.
                    track.CreateDate = trackJObject["event_date"].ToString();
                    result.Add(track);
                }
            }
            return result;
        }

        

    }
}
