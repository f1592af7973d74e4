/*
 * Builds and runs the waybill list query for one courier, pushes selected waybills to the
 * courier's HTTP order API, fetches and merges its label PDFs, and records tracking events sent
 * back by the courier. Every outbound call first gets a bearer token from Ninjavan_Token, which
 * keeps it in a static MemoryCache shared by all callers. Order creation reads waybill rows by id,
 * posts one order per row or per piece, and writes the returned tracking numbers back into
 * T_SAL_WAYBILL. Printing downloads one PDF per tracking number, merges them with
 * iTextSharpPdfMerge and deletes the pieces. Incoming track events are resolved to a waybill and
 * stored through AddWayBillTrack.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Security.Authentication;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Caching;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.DAL.ToolDAL;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public class NinjavanDALHelper
    {
        /// <summary>
        /// AppSettings returns null for a missing key, and Convert.ToString of a null string stays
        /// null, so only a missing setting falls back to the built-in URL; an empty setting is used
        /// as is.
        /// </summary>
        private static string NinjavanBaseUrl = Convert.ToString(ConfigurationManager.AppSettings["NinjavanBaseUrl"]) == null ? "https://api.ninjavan.co/vn" : ConfigurationManager.AppSettings["NinjavanBaseUrl"].ToString();

        /// <summary>
        /// Both credentials are read once, when the type is initialized; calling ToString on a
        /// missing key throws there, and every member of the class then fails with a type
        /// initialization error.
        /// </summary>
        private static string ClientID = ConfigurationManager.AppSettings["ClientID"].ToString();
        private static string ClientKey = ConfigurationManager.AppSettings["ClientKey"].ToString();

        public static log4net.ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// Holds the access token under the single key "tokenKey"; Ninjavan_Token fills it and
        /// Ninjavan_Print removes it after a failure, so the next call requests a new token.
        /// </summary>
        static MemoryCache _cache = new MemoryCache("tokenKey");
        static string tokenStr = string.Empty;

        /// <summary>
        /// Shared expiration policy, replaced each time a new token is stored and reused when an
        /// empty entry is written.
        /// </summary>
        static CacheItemPolicy policy = null;
        static int indexRow = 0;

        /// <summary>
        /// SQL字符串转义单引号
        /// </summary>
        private static string SqlSafe(string value)
        {
            // Doubles each single quote so a value can sit inside a quoted SQL literal, e.g.
            // O'Neil becomes O''Neil; null is returned as null.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// 判断文件路径是否位于指定目录内
        /// </summary>
        private static bool IsPathInFolder(string folder, string path)
        {
            // Both paths are made absolute first, and the folder gets exactly one trailing
            // separator, so a folder ending in "labels" does not match a file under a sibling
            // folder "labels2"; the comparison ignores case.
            string folderFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string pathFull = Path.GetFullPath(path);
            return pathFull.StartsWith(folderFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 只保留数字ID
        /// </summary>
        private static string SafeIdList(string ids)
        {
            // Null, empty or blank input is returned unchanged rather than filtered.
            if (string.IsNullOrWhiteSpace(ids))
            {
                return ids;
            }
            // Each comma-separated item is trimmed of spaces and single quotes and kept only if it
            // parses as a long, e.g. "12, '34',abc" gives "12,34"; if no item parses, the result
            // is an empty string.
            return string.Join(",", ids.Split(',').Select(s => s.Trim().Trim('\'')).Where(s => long.TryParse(s, out long _)));
        }

        /// <summary>
        /// 查询运单列表数据
        /// </summary>
        /// <param name="ninjavanModel"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static DataTable QueryWayBillInfo(NinjavanModel ninjavanModel,out int count)
        {
            string StrFilter =" 1=1 ";
            string channelSupplierCodeListStrs = "";

            // A positive SalerId matches rows for that saler or rows with no saler (null or 0).
            // The model's SalerId is then cleared, so the caller's object is changed by this
            // query.
            if (ninjavanModel!=null&&ninjavanModel.SalerId!=null&&ninjavanModel.SalerId>0)
            {
                channelSupplierCodeListStrs = ninjavanModel.SalerId.ToString();
                StrFilter += " and (a.SalerId=" + channelSupplierCodeListStrs + " or isnull(a.SalerId,0)=0)";
                ninjavanModel.SalerId = null;
            }
            if (ninjavanModel.Id!=null)
            {
                StrFilter += " and a.Id="+ninjavanModel.Id;

            }
            #region  GroupWhere
            //创建时间
            if (!string.IsNullOrWhiteSpace(ninjavanModel.BegEndDate))
            {
                // The range text is split on " - ": "A - B" gives A as the first day and B as the
                // last, and the two DATEDIFF day checks keep CreateDate on or after A and on or
                // before B, inclusive. Text without the separator yields one element, and reading
                // the second one throws.
                string[] arrTemp = ninjavanModel.BegEndDate.Split(new string[]{" - "},StringSplitOptions.None);
                StrFilter += $" and DATEDIFF(dd,a.CreateDate,'{SqlSafe(arrTemp[0])}')<=0 and DATEDIFF(dd,a.CreateDate,'{SqlSafe(arrTemp[1])}')>=0 ";
            }

            //关键字搜索【运单号/ 唛头/ 跟踪号/客户名称】
            if (!string.IsNullOrWhiteSpace(ninjavanModel.Keywords))
            {
                // Quotes are doubled once, and the same text is then matched as a substring of the
                // number, marks, tracking number and customer name.
                string keywords = SqlSafe(ninjavanModel.Keywords);
                StrFilter += $" and (a.Number like '%{keywords}%' or a.Marks like '%{keywords}%'  or a.TrackNo like '%{keywords}%' or a.CustomerName like '%{keywords}%') ";
            }

            // "-1" applies no print filter, "1" keeps printed rows, and any other value, including
            // null, keeps rows with PrintCount 0.
            if (ninjavanModel.HavePrint!= "-1")
			{
				if (ninjavanModel.HavePrint== "1")
				{
					StrFilter += $" and  PrintCount>0";//已打印
				}
				else
				{
					StrFilter += $" and  PrintCount=0";//未打印
                }
            }
            #region 状态转换
            //FormNO@（_WAIT_PUSH：代表待推送，_DONE_PUSH：代表已推送）
            if (!string.IsNullOrWhiteSpace(ninjavanModel.FormNO))
            {
                // A "_WAIT_PUSH" suffix keeps rows without a tracking number, and "_DONE_PUSH"
                // keeps rows that have one. Either suffix is cut from the model's FormNO, e.g.
                // "X_WAIT_PUSH" becomes "X". Other values add no push filter.
                if (ninjavanModel.FormNO.EndsWith("_WAIT_PUSH"))
                {
                    //待推送
                    StrFilter += " and isnull(a.TrackNo,'') = '' ";

                    int i = ninjavanModel.FormNO.IndexOf("_WAIT_PUSH");
                    ninjavanModel.FormNO = ninjavanModel.FormNO.Substring(0, i);


                }
                else if (ninjavanModel.FormNO.EndsWith("_DONE_PUSH"))
                {
                    //已推送
                    StrFilter += " and isnull(a.TrackNo,'') <> '' ";
                    int i = ninjavanModel.FormNO.IndexOf("_DONE_PUSH");
                    ninjavanModel.FormNO = ninjavanModel.FormNO.Substring(0, i);

                }
            }
            else
            {
                // FormNO is required; a null or blank value stops the query with an exception
                // before any SQL runs.
                throw new Exception("数据异常，必须传入物流商代码！");
            }
            #endregion

            #endregion

			// A limit of 0 is turned into one page of 1,000,000 rows starting at page 1, so the
			// caller gets every matching row in a single page.
			if (ninjavanModel.limit == 0)
			{
                ninjavanModel.limit = 1000000;
                ninjavanModel.page = 1;
            }
            string Field = @"a.orderid, a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId,ActualDeclaredValue,TailMileNo
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,b.ChannelName ChannelSupplierName  
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                                ,SupplierCode ,Account,PrintCount,PortName";

            string FromTableAndWhere = " V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id ";

            //指定物流商方式
            StrFilter += @"   and supplierCode='Ninjavan' ";

            // The supplierCode filter added just above is always part of the WHERE text. Paging
            // values and the "a.id desc" order are passed to the shared paging helper, which also
            // sets the total count.
            return CurrencyDALHelper.GetPageList(Field, FromTableAndWhere, StrFilter, out count, ninjavanModel.page, ninjavanModel.limit, "  a.id desc");
        }

        public static JObject Ninjavan_CreateOrder(NinjavanModel ninjavanModel)
        {
            JObject result = new JObject();
            JArray MesArray = new JArray();
            result["SuccessCount"] = 0;
            result["FailureCount"] = 0;
            result["ErrorMessages"] = "";

            NinjavanPush pushEntity;
            // Only ids that survive SafeIdList reach the IN list. The currency join supplies the
            // collection currency symbol that is sent with a cash-on-delivery amount.
            string strSQL = $@" select a.id,a.Number,' 'shipping_method, PortNumber ,WEIGHT ,QTY,a.CustomerName,a.StorageDate 
                        ,GoodsName,ActualDeclaredValue,'' hs_code,Address,Consignees,Tel,Postcode,Area,City,State,b.FACCOUNT 
                        ,a.ProxyCollectionAmount ,d.FSYSMBOL ProxyCollectionCurrencyNumber --币别符号
                        from V_SAL_WayBill a left join T_BD_CHANNEL_SUPPLIER b on a.CHANNELSUPPLIERID=b.fid  
                        left join V_BD_SupportInfo c  on  c.SupportInfoTypeId=3 and c.id=a.PortId 
                        left join T_BD_CURRENCY d on a.ProxyCollectionCurrencyId=d.FID
                        where a.id in({SafeIdList(ninjavanModel.ids)}) ";

            DataSet ds = SqlHelper.Query(strSQL);
            DataTable dt = ds.Tables[0];

            // Each selected waybill row becomes one order request. Counts and messages build up in
            // result, and the first token failure returns whatever has been counted up to that
            // point.
            foreach (DataRow dr in dt.Rows)
            {

                pushEntity = new NinjavanPush();

                pushEntity.service_type = "Parcel";
                pushEntity.service_level = "Standard";
                pushEntity.requested_tracking_number = dr["Number"].ToString();
                pushEntity.reference = new Reference() { merchant_order_number = dr["Number"].ToString() };
                //发件地址服务，自带地址
                pushEntity.from = new From() { name = "Công ty TNHH Example Logistics (Việt Nam) ", phone_number = "0900000000", email = "shipping@sender.example", address = new Address() { address1 = @"Số 1 Example Street, Example Ward, Example City, Việt Nam", address2 = "", area = "", city = "", state = "", address_type = "home", country = "VN", postcode = "47820" } };


                pushEntity.to = new To() { name = dr["Consignees"].ToString(), phone_number = dr["Tel"].ToString(), email = "", address = new Address() { address1 = dr["Address"].ToString(), address2 = "", area = dr["Area"] != null ? dr["Area"].ToString() : "", city = dr["City"] != null ? dr["City"].ToString() : "", state = dr["State"] != null ? dr["State"].ToString() : "", address_type = "home", country = "VN", postcode = dr["Postcode"].ToString() } };


                // StorageDate must be present and parseable, otherwise DateTime.Parse throws and
                // ends the whole batch.
                DateTime StorageDate = DateTime.Parse(dr["StorageDate"].ToString());
                //提货（揽件）时的日期
                DateTime date = DateTime.Parse(StorageDate.ToString("yyyy-MM-dd"));

                // Both dates are taken from the current date, not from the row: the time is
                // dropped by formatting and parsing, so the pickup date is midnight two days from
                // today and the delivery start is midnight twelve days from today.
                pushEntity.parcel_job = new Parcel_job()
                {
                    pickup_date = DateTime.Parse(DateTime.Now.AddDays(2).ToString("yyyy-MM-dd")),
                    insured_value = 0,
                    cash_on_delivery = 0,
                    is_pickup_required = false,
                    pickup_service_type = "Scheduled",
                    pickup_service_level = "Standard",
                    pickup_address_id = "98989012",
                    pickup_timeslot = new Pickup_timeslot() { start_time = "09:00", end_time = "22:00", timezone = "Asia/Ho_Chi_Minh" },
                    pickup_instructions = "Pickup with care!",
                    delivery_instructions = "If recipient is not around, leave parcel in power riser.",
                    delivery_start_date = DateTime.Parse(DateTime.Now.AddDays(12).ToString("yyyy-MM-dd")),
                    delivery_timeslot = new Delivery_timeslot() { start_time = "09:00", end_time = "22:00", timezone = "Asia/Ho_Chi_Minh" },
                    dimensions = new Dimensions() { weight = 0 },
                    items = new List<Items>()
                };

                //COD的金额
                object ProxyCollectionAmount = dr["ProxyCollectionAmount"];
                decimal ProxyCollectionAmountDecimal = 0;
                // A DBNull or unparseable amount stays 0, and a cash-on-delivery amount and
                // currency are set only when the amount is above 0.
                if (ProxyCollectionAmount != DBNull.Value&&ProxyCollectionAmount!=null)
                {
                    decimal.TryParse(ProxyCollectionAmount.ToString(), out ProxyCollectionAmountDecimal);

                }
                //代收金额必须大于0
                if (ProxyCollectionAmountDecimal>0)
                {
                    pushEntity.parcel_job.cash_on_delivery = Transformation.ToDouble(ProxyCollectionAmountDecimal);
                    pushEntity.parcel_job.cash_on_delivery_currency = dr["ProxyCollectionCurrencyNumber"].ToString();
                }

                Items itemsEntity = new Items()
                {
                    item_description = "Sample description",
                    quantity = 1,
                    is_dangerous_good = false
                };



                pushEntity.parcel_job.items.Add(itemsEntity);

                logger.Info("能者推送JsonpushEntity:" + JsonConvert.SerializeObject(pushEntity));

                //将订单推送给能者接口
                //构造能者典型订单格式：https://apidocs.ninjavan.co/reference
                string postContent = JsonConvert.SerializeObject(pushEntity);
                string token = "";
                string msg = "";
                // The token is asked for on every row, but after the first success it comes from
                // the cache. A failure adds a message, counts one failure and returns at once, so
                // rows that follow are not sent.
                if (!Ninjavan_Token(ref token, ref msg))
                {
                    MesArray.Add($"{dr["Number"].ToString()}推送失败:{msg}");
                    result["FailureCount"] = int.Parse(result["FailureCount"].ToString()) + 1;
                    result["ErrorMessages"] = MesArray;
                    return result;
                }
                string htmlData = string.Empty;
                string _contentType = "application/json";
                Dictionary<string, string> header = new Dictionary<string, string>();
                header.Add("Authorization", "Bearer " + token);

                // The order is posted as JSON to the version 4.1 orders path with the bearer
                // header, and the raw response text is kept for the rewrites below.
                htmlData = CommonFun.NewHttpPostData($"{NinjavanBaseUrl}/4.1/orders", postContent, Encoding.UTF8, _contentType, header);
                // 处理JSON中可能的科学记数法表示（如1E 1）
                string pattern = @"""insured_value""\s*:\s*1E\s*1";
                // The response text is rewritten before it is parsed. A match such as
                // "insured_value" : 1E 1 splits at the colon into two parts, the second loses its
                // spaces to give "1E1", which parses as 10, and the match becomes "insured_value":
                // 10. If anything does not parse, the matched text is left unchanged. The next
                // rewrite does the same for cash_on_delivery.
                htmlData = Regex.Replace(htmlData, pattern, match =>
                {
                    string matchedValue = match.Value;
                    // 从匹配的科学记数法中提取后面的数字
                    string[] parts = matchedValue.Split(':');
                    if (parts.Length == 2)
                    {
                        string numberPart = parts[1].Trim().Replace(" ", ""); // 去除可能的空格
                        if (double.TryParse(numberPart, out double num))
                        {
                            // 转换为整数表示（如1E1=10）
                            int intValue = (int)num;
                            return $"\"insured_value\": {intValue}"; // 替换为转换后的整数
                        }
                    }
                    return matchedValue; // 保持原有逻辑兜底
                });
                string pattern2 = @"""cash_on_delivery""\s*:\s*1E\s*1";
                htmlData = Regex.Replace(htmlData, pattern2, match =>
                {
                    string matchedValue = match.Value;
                    // 从匹配的科学记数法中提取后面的数字
                    string[] parts = matchedValue.Split(':');
                    if (parts.Length == 2)
                    {
                        string numberPart = parts[1].Trim().Replace(" ", ""); // 去除可能的空格
                        if (double.TryParse(numberPart, out double num))
                        {
                            // 转换为整数表示（如1E1=10）
                            int intValue = (int)num;
                            return $"\"cash_on_delivery\": {intValue}"; // 替换为转换后的整数
                        }
                    }
                    return matchedValue; // 保持原有逻辑兜底
                });
                // An "error" key marks a rejected order; any other response is treated as success
                // and must carry tracking_number and requested_tracking_number.
                JObject OBJ = JsonConvert.DeserializeObject<JObject>(htmlData);
                if (!OBJ.ContainsKey("error"))
                {
                    //保存跟踪号
                    strSQL = $"update T_SAL_WAYBILL set fTrackNo = '{SqlSafe(OBJ["tracking_number"].ToString())}',FISCOMPLETE=1,FMODIFYDATE=GETDATE(),FDELIVERYDATE=GETDATE() where fnumber='{SqlSafe(OBJ["requested_tracking_number"].ToString())}' and isnull(fTrackNo,'') =''";
                    // The row is matched on the waybill number that was sent as the requested
                    // tracking number, and only while it has no tracking number yet, so a second
                    // push does not overwrite an existing one. The row is also marked complete and
                    // given a delivery date.
                    int res = SqlHelper.ExecuteSQL(strSQL, null);
                    result["SuccessCount"] = int.Parse(result["SuccessCount"].ToString()) + 1;
                }
                else
                {
                    result["FailureCount"] = int.Parse(result["FailureCount"].ToString()) + 1;
                    // The failure message joins the waybill number with the API's error message;
                    // the result's ErrorMessages is then set to the message array after every row.
                    MesArray.Add($"{dr["Number"].ToString()}推送失败:{OBJ["error"]["message"].ToString()}{"\r\n"}");
                }
                result["ErrorMessages"] = MesArray;



            }


            return result;
        }



        #region 创建订单2 SG------ 

        /// <summary>
        ///  WEIGHT 将直接发给对方；  Proxy Collection Amount：将发给对方（cash_on_delivery）；Proxy Collection Currency：将发给对方（cash_on_delivery_currency）。
        ///  1：收件人中添加了代收货款币种、代收货款金额，并通过API已传至外部物流商。
        ///  按件数拆分为多个包裹推送
        /// </summary>
        /// <param name="ninjavanModel"></param>
        /// <returns></returns>
        public static JObject Ninjavan_CreateOrder_SG(NinjavanModel ninjavanModel)
        {
            JObject result = new JObject();
            JArray MesArray = new JArray();
            result["SuccessCount"] = 0;
            result["FailureCount"] = 0;
            result["ErrorMessages"] = "";

            NinjavanPush pushEntity;
            // Same row query as Ninjavan_CreateOrder, plus Marks, which is used as the delivery
            // instructions for each piece.
            string strSQL = $@" select a.Id Id,a.Number Number,' 'shipping_method, PortNumber ,WEIGHT ,QTY,a.CustomerName,a.StorageDate,a.Marks
                        ,GoodsName,ActualDeclaredValue,'' hs_code,Address,Consignees,Tel,Postcode,Area,City,State,b.FACCOUNT 
                        ,a.ProxyCollectionAmount ,d.FSYSMBOL ProxyCollectionCurrencyNumber --币别符号
                        from V_SAL_WayBill a left join T_BD_CHANNEL_SUPPLIER b on a.CHANNELSUPPLIERID=b.fid  
                        left join V_BD_SupportInfo c  on  c.SupportInfoTypeId=3 and c.id=a.PortId 
                        left join T_BD_CURRENCY d on a.ProxyCollectionCurrencyId=d.FID
                        where a.id in({SafeIdList(ninjavanModel.ids)}) ";

            DataSet ds = SqlHelper.Query(strSQL);
            DataTable dt = ds.Tables[0];
            // Each waybill is expanded into one row per piece in a clone of the table schema, so
            // every piece is pushed as its own parcel.
            DataTable dt_clone = dt.Clone();
            int qtyOrdinal = dt.Columns["QTY"].Ordinal;
            int numberOrdinal = dt.Columns.Contains("Number") ? dt.Columns["Number"].Ordinal : (dt.Columns.Contains("NUMBER") ? dt.Columns["NUMBER"].Ordinal : -1);
            foreach (DataRow sourceRow in dt.Rows)
            {
                int qtyVal = 1;
                // A missing, unparseable, zero or negative QTY produces a single piece.
                if (sourceRow["QTY"] != DBNull.Value && int.TryParse(sourceRow["QTY"].ToString(), out int q)) qtyVal = q;
                string baseNumber = sourceRow["Number"]?.ToString() ?? "";
                if (qtyVal <= 0) qtyVal = 1;
                for (int i = 0; i < qtyVal; i++)
                {
                    DataRow newRow = dt_clone.NewRow();
                    for (int col = 0; col < dt.Columns.Count; col++)
                    {
                        // Each copy gets QTY 1 and a numbered copy of the waybill number, e.g. QTY
                        // 3 on "W1" gives W1-1, W1-2 and W1-3; all other columns, WEIGHT included,
                        // are copied unchanged onto every piece.
                        if (col == qtyOrdinal) newRow[col] = 1;
                        else if (col == numberOrdinal) newRow[col] = $"{baseNumber}-{i + 1}";
                        else newRow[col] = sourceRow[col];
                    }
                    dt_clone.Rows.Add(newRow);
                }
            }
            dt = dt_clone;

            // last holds the Id of the previous piece's waybill, and listTrackNo holds the
            // tracking numbers collected for that waybill so far.
            long last = 0;
            //运单号列表
            List<string> listTrackNo = new List<string>();
            foreach (DataRow dr in dt.Rows)
            {
                // When the Id changes, the tracking numbers gathered for the previous waybill are
                // joined with commas into its fTailMileNo, provided it already has a tracking
                // number, and the list starts again. This relies on the pieces of one waybill
                // being next to each other, which the expansion above ensures.
                if (last != 0 && last != StringHelper.ToLong(dr["Id"]))
                {
                    string strTailMileNo = string.Join(",", listTrackNo);
                    strSQL = $"update T_SAL_WAYBILL set fTailMileNo = '{SqlSafe(strTailMileNo)}',FMODIFYDATE=GETDATE() where FID='{last.ToString()}' and fTrackNo !=''";
                    int res = SqlHelper.ExecuteSQL(strSQL, null);
                    listTrackNo = new List<string>();

                }
                last = StringHelper.ToLong(dr["Id"]);
                #region 组合
                pushEntity = new NinjavanPush();
                pushEntity.service_type = "Parcel";
                pushEntity.service_level = "Standard";

                pushEntity.requested_tracking_number = dr["Number"].ToString();
                pushEntity.reference = new Reference() { merchant_order_number = dr["Number"].ToString() };

                //发件地址服务，自带地址
                pushEntity.from = new From() { name = "name Cross Border RTS Fulfilment", phone_number = "00000000", email = "", address = new Address() { address1 = "address 1 Example Avenue #01-01  609388", address2 = "", area = "", city = "", state = "", address_type = "home", country = "SG", postcode = "609388" } };
                // The recipient is always set in SG, with area, city and state left empty, unlike
                // the other create method.
                pushEntity.to = new To() { name = dr["Consignees"].ToString(), phone_number = dr["Tel"].ToString(), email = "", address = new Address() { address1 = dr["Address"].ToString(), address2 = "", area = "", city = "", state = "", address_type = "home", country = "SG", postcode = dr["Postcode"].ToString() } };

                //提货（揽件）时的时区
                string timezone = "Asia/Singapore";


                DateTime StorageDate = DateTime.Parse(dr["StorageDate"].ToString());
                //提货（揽件）时的日期
                DateTime date = DateTime.Parse(StorageDate.ToString("yyyy-MM-dd"));
                // The pickup fields are not set here. Delivery starts at midnight twelve days from
                // today in the Singapore timeslot, and the piece weight comes from the row's
                // WEIGHT.
                pushEntity.parcel_job = new Parcel_job()
                {
                    is_pickup_required = false,
                    delivery_instructions = dr["Marks"].ToString(),
                    delivery_start_date = DateTime.Parse(DateTime.Now.AddDays(12).ToString("yyyy-MM-dd")),

                    delivery_timeslot = new Delivery_timeslot() { start_time = "09:00", end_time = "22:00", timezone = timezone },

                    dimensions = new Dimensions() { weight = Transformation.ToDouble(dr["WEIGHT"]) },
                    items = new List<Items>()
                };

                //COD的金额
                object ProxyCollectionAmount = dr["ProxyCollectionAmount"];
                decimal ProxyCollectionAmountDecimal = 0;
                // The amount is parsed as in Ninjavan_CreateOrder, but cash on delivery is sent
                // only on the piece whose number ends in "-1", so a multi-piece waybill collects
                // the amount once.
                if (ProxyCollectionAmount != DBNull.Value && ProxyCollectionAmount != null)
                {
                    decimal.TryParse(ProxyCollectionAmount.ToString(), out ProxyCollectionAmountDecimal);

                }
                //代收金额必须大于0，仅第一件包裹代收
                if (ProxyCollectionAmountDecimal > 0 && dr["Number"].ToString().EndsWith("-1"))
                {
                    pushEntity.parcel_job.cash_on_delivery = Transformation.ToDouble(ProxyCollectionAmountDecimal);
                    pushEntity.parcel_job.cash_on_delivery_currency = dr["ProxyCollectionCurrencyNumber"].ToString();
                }
                pushEntity.parcel_job.items.Add(new Items() { item_description = dr["GoodsName"].ToString(), quantity = 1, is_dangerous_good = false });
                #region 调用外部API创建运单

                //将订单推送给外部物流商接口
                //构造典型订单格式：https://apidocs.ninjavan.co/reference


                logger.Info("能者推送JsonpushEntity:" + JsonConvert.SerializeObject(pushEntity));


                string postContent = JsonConvert.SerializeObject(pushEntity);
                logger.Info($"能者推送结果:{postContent}");
                string token = "";
                string msg = "";
                // A token failure returns right away. The tracking numbers gathered for the
                // current waybill are then not written to fTailMileNo, and pieces not yet sent are
                // left for a later run.
                if (!Ninjavan_Token(ref token, ref msg))
                {
                    MesArray.Add($"{dr["Number"].ToString()}推送失败:{msg}");
                    result["FailureCount"] = int.Parse(result["FailureCount"].ToString()) + 1;
                    result["ErrorMessages"] = MesArray;
                    return result;
                }
                string htmlData = string.Empty;
                string _contentType = "application/json";
                Dictionary<string, string> header = new Dictionary<string, string>();
                header.Add("Authorization", "Bearer " + token);
                logger.Info($"postContent:{postContent}");
                htmlData = CommonFun.NewHttpPostData($"{NinjavanBaseUrl}/4.1/orders", postContent, Encoding.UTF8, _contentType, header);
                logger.Info($"能者返回结果:{htmlData}");
                // 处理JSON中可能的科学记数法表示（如1E 1）
                string pattern = @"""insured_value""\s*:\s*1E\s*1";
                htmlData = Regex.Replace(htmlData, pattern, match =>
                {
                    string matchedValue = match.Value;
                    // 从匹配的科学记数法中提取后面的数字
                    string[] parts = matchedValue.Split(':');
                    if (parts.Length == 2)
                    {
                        string numberPart = parts[1].Trim().Replace(" ", ""); // 去除可能的空格
                        if (double.TryParse(numberPart, out double num))
                        {
                            // 转换为整数表示（如1E1=10）
                            int intValue = (int)num;
                            return $"\"insured_value\": {intValue}"; // 替换为转换后的整数
                        }
                    }
                    return matchedValue; // 保持原有逻辑兜底
                });
                string pattern2 = @"""cash_on_delivery""\s*:\s*1E\s*1";
                htmlData = Regex.Replace(htmlData, pattern2, match =>
                {
                    string matchedValue = match.Value;
                    // 从匹配的科学记数法中提取后面的数字
                    string[] parts = matchedValue.Split(':');
                    if (parts.Length == 2)
                    {
                        string numberPart = parts[1].Trim().Replace(" ", ""); // 去除可能的空格
                        if (double.TryParse(numberPart, out double num))
                        {
                            // 转换为整数表示（如1E1=10）
                            int intValue = (int)num;
                            return $"\"cash_on_delivery\": {intValue}"; // 替换为转换后的整数
                        }
                    }
                    return matchedValue; // 保持原有逻辑兜底
                });
                JObject OBJ = JsonConvert.DeserializeObject<JObject>(htmlData);

                if (!OBJ.ContainsKey("error"))
                {
                    //保存跟踪号
                    listTrackNo.Add(OBJ["tracking_number"].ToString());

                    // This holds only when the expanded table has exactly one row, i.e. one
                    // waybill with one piece; its tracking number goes into both fTrackNo and
                    // fTailMileNo.
                    if (dt.Rows.IndexOf(dr) == 0 && dt.Rows.IndexOf(dr) == dt.Rows.Count - 1)
                    {
                        //分件情况，只有1件
                        strSQL = $"update T_SAL_WAYBILL set fTrackNo = '{SqlSafe(OBJ["tracking_number"].ToString())}',fTailMileNo = '{SqlSafe(OBJ["tracking_number"].ToString())}',FISCOMPLETE=1,FMODIFYDATE=GETDATE()  where FID='{dr["Id"].ToString()}' and isnull(fTrackNo,'') =''";
                        int res = SqlHelper.ExecuteSQL(strSQL, null);
                    }
                    else
                    {
                        #region  处理tailMileNo
                        // The last row of the whole batch writes the list of its own waybill at
                        // once, since no later change of Id will write it.
                        if (dt.Rows.IndexOf(dr) == dt.Rows.Count - 1)
                        {
                            strSQL = $"update T_SAL_WAYBILL set fTrackNo = '{SqlSafe(OBJ["tracking_number"].ToString())}',FISCOMPLETE=1,FMODIFYDATE=GETDATE()  where FID='{dr["Id"].ToString()}' and isnull(fTrackNo,'') =''";
                            SqlHelper.ExecuteSQL(strSQL, null);

                            //保存所有运单到订单TailMileNo上
                            string strTailMileNo = string.Join(",", listTrackNo);
                            strSQL = $"update T_SAL_WAYBILL set fTailMileNo = '{SqlSafe(strTailMileNo)}',FMODIFYDATE=GETDATE() where FID='{dr["Id"].ToString()}' and fTrackNo !=''";
                            int res = SqlHelper.ExecuteSQL(strSQL, null);
                            listTrackNo = new List<string>();

                        }
                        else
                        {
                            //如果是分件不是最后一件则保存跟踪号
                            strSQL = $"update T_SAL_WAYBILL set fTrackNo = '{SqlSafe(OBJ["tracking_number"].ToString())}',FISCOMPLETE=1,FMODIFYDATE=GETDATE()  where FID='{dr["Id"].ToString()}' and isnull(fTrackNo,'') =''";
                            // Other pieces set fTrackNo only while it is empty, so the first
                            // successful piece of a waybill fixes the tracking number and later
                            // pieces just add to the list.
                            int res = SqlHelper.ExecuteSQL(strSQL, null);
                        }
                        #endregion
                    }
                    result["SuccessCount"] = int.Parse(result["SuccessCount"].ToString()) + 1;
                }
                else
                {
                    result["FailureCount"] = int.Parse(result["FailureCount"].ToString()) + 1;
                    // The failed piece's number comes first, then the API's error message and its
                    // details; the piece adds nothing to the tracking-number list.
                    MesArray.Add($"{dr["Number"].ToString()}推送失败:{OBJ["error"]["message"].ToString()}{"\r\n"}{OBJ["error"]["details"].ToString()}");
                }
                result["ErrorMessages"] = MesArray;
                #endregion
                #endregion
            }

            return result;

        }

        #endregion



        #region 物流商轨迹推送-WebAPI
        /// <summary>
        /// 物流商轨迹推送
        /// </summary>
        /// <returns></returns>
        public static bool Ninjavan_TrackReceive(Track_ReceiveModel reack, UserSession userSession = null)
        {
            bool result = false;
            logger.Info("Ninjavan_TrackReceive,参数：" + JsonConvert.SerializeObject(reack));
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                try
                {
                    // A reference such as "W1-2" is split at the first hyphen into the waybill
                    // "W1" and the suffix "2"; a reference without a hyphen is used whole with no
                    // suffix.
                    string orderid = (reack.shipper_order_ref_no).ToString();
                    string suffix = "";
                    if (!string.IsNullOrWhiteSpace(orderid) && orderid.Contains("-"))
                    {
                        suffix = orderid.Substring(orderid.IndexOf("-") + 1);
                        orderid = orderid.Substring(0, orderid.IndexOf("-"));
                    }
                    // The waybill is matched either by its Id as text or by its number, so both
                    // forms of reference resolve to a row.
                    string sql = string.Format($@"select * from V_SAL_Waybill where Convert(varchar, Id)=@Number or Number=@Number");
                    var list = conn.Query<V_WayBillModel>(sql, new { Number = orderid }).ToList();
                    if (list == null || list.Count < 1)
                    {
                        throw new Exception("传入运单号不存在！");
                    }
                    SupportTrackModel supportTrackModel = new SupportTrackModel();
                    supportTrackModel.Description = reack.status;
                    supportTrackModel.Location = reack.status;
                    supportTrackModel.Stage = reack.status;
                    supportTrackModel.TrackName = reack.status;
                    // The courier timestamp must parse, or the catch below swallows the event.
                    // CreateDate and ISODate get the same text, and UTCDate is the same moment
                    // eight hours earlier, e.g. 10:00 becomes 02:00.
                    DateTime createDate = DateTime.Parse(reack.timestamp);
                    supportTrackModel.CreateDate = createDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    supportTrackModel.UTCDate = createDate.AddHours(-8).ToString("yyyy-MM-dd HH:mm:ss.fff");
                    supportTrackModel.ISODate = createDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    string remarks = "Ninjavan";
                    // The first piece and unsplit waybills share the base remark; any other piece
                    // gets its suffix appended, e.g. suffix 2 gives "Ninjavan2".
                    if (!string.IsNullOrWhiteSpace(suffix) && suffix != "1")
                    {
                        remarks = "Ninjavan" + suffix;
                    }
                    supportTrackModel.Remarks = remarks;
                    supportTrackModel.Keywords = reack.shipper_order_ref_no;
                    supportTrackModel.WayBillId = Convert.ToInt32(list[0].Id);
                    supportTrackModel.TrackId = reack.shipper_id;


                    // The status text fills all four text fields, the full reference is kept as
                    // Keywords, and the courier's shipper id becomes TrackId, which
                    // AddWayBillTrack checks for duplicates.
                    result = NinjavanDALHelper.AddWayBillTrack(supportTrackModel, userSession);

                }
                catch (Exception ex)
                {
                    // Any failure, including a missing waybill or a duplicate track, is logged and
                    // reported as false rather than thrown to the caller.
                    logger.Error("错误：" + JsonConvert.SerializeObject(ex));
                }
                return result;
            }
        }
        #endregion

        #region 合并PDF

        private static bool iTextSharpPdfMerge(List<string> inFiles, string outFile)
        {
            bool result = false;
            try
            {
                logger.Info("iTextSharpPdfMerge合并开始");
                // Empty lists, a blank output path, blank entries and missing files raise
                // exceptions, which the outer catch logs and rethrows.
                if (inFiles == null || inFiles.Count == 0)
                {
                    throw new ArgumentException("待合并PDF文件列表不能为空", nameof(inFiles));
                }

                if (string.IsNullOrWhiteSpace(outFile))
                {
                    throw new ArgumentException("合并PDF输出路径不能为空", nameof(outFile));
                }
                // Every input is checked before the output stream is opened, so a missing input
                // never truncates an existing output file, which FileMode.Create below would do.
                foreach (var file in inFiles)
                {
                    if (string.IsNullOrWhiteSpace(file))
                    {
                        throw new ArgumentException("待合并PDF文件路径不能为空", nameof(inFiles));
                    }

                    if (!File.Exists(file))
                    {
                        throw new FileNotFoundException("待合并PDF文件不存在", file);
                    }


                }

                // 创建输出文件
                using (FileStream stream = new FileStream(outFile, FileMode.Create))
                {
                    logger.Info("正在创建输出文件流...");
                    // 创建PDF文档
                    using (iTextSharp.text.Document document = new iTextSharp.text.Document())
                    {
                        logger.Info("正在创建PDF文档...");
                        // 创建PDF写入器
                        using (iTextSharp.text.pdf.PdfCopy pdf = new iTextSharp.text.pdf.PdfCopy(document, stream))
                        {
                            logger.Info("开始合并PDF文件...");
                            document.Open();

                            // 遍历所有输入文件
                            inFiles.ForEach(@file =>
                            {
                                logger.Info("正在合并文件：" + file);
                                iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(@file);
                                try
                                {
                                    // 将每一页添加到输出文件
                                    for (int i = 0; i < reader.NumberOfPages; i++)
                                    {
                                        // PdfReader pages are numbered from 1, so the loop index
                                        // is shifted by one; pages are copied in the order of the
                                        // list and then in page order.
                                        iTextSharp.text.pdf.PdfImportedPage importPage = pdf.GetImportedPage(reader, i + 1);
                                        pdf.AddPage(importPage);
                                    }
                                    logger.Info("完成文件：" + file);
                                    // FreeReader releases the copied reader's data from the
                                    // writer, and the finally block closes the reader even when a
                                    // copy fails.
                                    pdf.FreeReader(reader);
                                }
                                finally
                                {
                                    reader.Close();
                                }
                            });
                        }
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("iTextSharpPdfMerge合并失败：" + ex);
                // Errors are rethrown after logging, so the method either returns true or throws;
                // it never returns false.
                throw;
            }
            return result;
        }
        #endregion

        #region 运单打印
        /// <summary>
        /// 运单打印
        /// </summary>
        /// <param name="ninjavanModel"></param>
        /// <returns></returns>
        public static string Ninjavan_Print(NinjavanModel ninjavanModel)
        {
            string result = string.Empty;
            Dictionary<string, string> header;
            string token = "";
            string msg = "";
            // Without a token no label is fetched and the empty string is returned, the same
            // result as any later failure.
            if (!Ninjavan_Token(ref token, ref msg))
            {
                return "";
            }
            else
            {


                try
                {

                    //获取文件存储位置
                    string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    //全路径
                    string CommonDirectoryFullPath = $@"{exportFilePath}\{ExportFilePath.ShippingLabelPath}";

                    // The label folder is built from the configured export root and is created if
                    // missing; CreateDirectory does nothing if it already exists.
                    Directory.CreateDirectory(CommonDirectoryFullPath);
                    List<string> inFiles = new List<string>();

                    List<string> base64FileFullPath = new List<string>();
                    if (!string.IsNullOrWhiteSpace(ninjavanModel.FTRACKNO))
                    {
                        // Tracking numbers are split on commas only, with no trimming. With a
                        // blank FTRACKNO the list stays empty, the merge rejects it, and the catch
                        // returns an empty string.
                        var TrackNo = ninjavanModel.FTRACKNO.Split(',').ToList();
                        string fileName = "";
                        foreach (var item in TrackNo)
                        {
                            header = new Dictionary<string, string>();
                            header.Add("Authorization", "Bearer " + token);
                            logger.Info("reports:" + item);

                            // One PDF is fetched per tracking number from the version 2.0 waybill
                            // report path, and an empty or null body stops the whole print.
                            var req = CommonFun.HttpGetPdf($"{NinjavanBaseUrl}/2.0/reports/waybill?tids={item}&h=1", header);
                            //流转换为字节
                            if (req == null || req.Length == 0)
                            {
                                throw new System.Exception("Ninjavan返回的PDF内容为空，TrackNo：" + item);
                            }
                            fileName = $"{item}.pdf";
                            string filePath = Path.Combine(CommonDirectoryFullPath, fileName);
                            // A tracking number that would put the file outside the label folder,
                            // such as one containing "..\", is rejected before anything is
                            // written.
                            if (!IsPathInFolder(CommonDirectoryFullPath, filePath))
                            {
                                throw new System.Exception("TrackNo不合法：" + item);
                            }
                            // 写入文件
                            File.WriteAllBytes(filePath, req);

                            // 添加到文件列表
                            inFiles.Add(fileName);
                            base64FileFullPath.Add(filePath);
                        }
                    }

                    //唯一必须参数
                    var outFileName = ninjavanModel.Id + ".pdf";
                    // The merged file is named after the model's Id, so printing the same Id again
                    // replaces the earlier merged file.
                    var outFilePath = Path.Combine(CommonDirectoryFullPath, outFileName);

                    logger.Info($"[DEBUG] base64FileFullPath is null? {base64FileFullPath == null}");
                    logger.Info($"[DEBUG] outFilePath is null? {string.IsNullOrEmpty(outFilePath)}");

                    logger.Info($"base64FileFullPath:{JsonConvert.SerializeObject(base64FileFullPath)},outFilePath:{outFilePath}");
                    // The pieces are merged in the order of the tracking numbers given; a failure
                    // here throws to the catch, so the pieces are then not deleted.
                    bool mergeResult = iTextSharpPdfMerge(base64FileFullPath, outFilePath);
                    logger.Info($"[DEBUG] outFilePath is null? {string.IsNullOrEmpty(outFilePath)}");
                    // 删除临时PDF文件（已完成合并）
                    foreach (var file in base64FileFullPath)
                    {
                        // Only the per-tracking-number pieces are removed; the merged file stays,
                        // and its name alone, not its path, is returned.
                        if (File.Exists(file))
                        {
                            File.Delete(file);
                        }
                    }
                    result = outFileName;

                }
                catch (Exception ex)
                {
                    logger.Error("Ninjavan_Print获取或合并PDF失败：" + ex);
                    // Any fetch, write or merge failure also drops the cached token, so the next
                    // call asks the API for a new one.
                    tokenStr = null;
                    _cache.Remove("tokenKey");

                    result = "";
                }
            }
            return result;
        }

        #endregion

        #region Token(Ninjavan)
        /// <summary>
        /// Ninjavan外部派单Token认证access_token
        /// </summary>
        private static bool Ninjavan_Token(ref string token, ref string msg)
        {
            // A cached empty string counts as a miss, the same as no entry at all.
            token = (string)_cache.Get("tokenKey");
            if (!string.IsNullOrEmpty(token))
            {
                return true;
            }
            // Credentials are sent with the client_credentials grant as a JSON body; the values
            // are inserted into the text without any escaping.
            string postContent = "{\"client_id\":\"" + ClientID + "\",\"client_secret\":\"" + ClientKey + "\",\"grant_type\":\"client_credentials\"}";
            string _contentType = "application/json";
            string htmlData = CommonFun.NewHttpPostData(NinjavanBaseUrl + "/2.0/oauth/access_token", postContent, Encoding.UTF8, _contentType);
            JObject OBJ = JsonConvert.DeserializeObject<JObject>(htmlData);
            // An "error" key in the response is returned to the caller through msg as raw JSON
            // text.
            if (OBJ.ContainsKey("error"))
            {
                msg = OBJ["error"].ToString();
                logger.Info("Token获取报错" + msg);
                return false;
            }
            if (OBJ.ContainsKey("access_token"))
            {
                token = OBJ["access_token"].ToString();
                // A new token is kept for five days from now, whatever lifetime the response
                // itself states.
                policy = new CacheItemPolicy()
                {
                    AbsoluteExpiration = DateTimeOffset.Now.AddDays(5),
                };
                _cache.Set("tokenKey", token, policy);
            }
            else
            {
                // A response with neither an error nor a token stores an empty entry, which the
                // next call treats as a miss, and reports failure with msg left unchanged.
                _cache.Set("tokenKey", "", policy);
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// 将PDF字节数组转为Base64字符串（核心函数）
        /// </summary>
        /// <param name="pdfBytes">从外部API获取的PDF字节数组</param>
        /// <returns>Base64字符串（可直接用于多数系统的PDF展示/打印）</returns>
        public static string ConvertPdfBytesToBase64(byte[] pdfBytes)
        {
            // A null array makes Convert.ToBase64String throw; the catch writes the message to the
            // console and returns null instead.
            try
            {
                // 核心转换：字节数组 → Base64字符串
                return Convert.ToBase64String(pdfBytes);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 运单轨迹保存
        /// </summary>
        public static bool AddWayBillTrack(SupportTrackModel supportTrackModel, UserSession userSession = null)
        {
            bool result = false;
            try
            {
                // WayBillId must be present and at least 1 before anything else is built or
                // queried.
                if (supportTrackModel.WayBillId == null || supportTrackModel.WayBillId < 1)
                {

                    throw new Exception("运单号必须输入！");
                }

                // The helper turns the model into the field list and the values text used by the
                // insert below; a null result stops the save.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(supportTrackModel);
                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format($@"select * from V_SAL_Waybill where Convert(varchar, Id)=@Number or Number=@Number");
                    // The waybill is looked up by its id as text using the same query as
                    // Ninjavan_TrackReceive, and a missing row stops the save.
                    var list = Dapper.SqlMapper.Query<V_WayBillModel>(conn, sql, new { Number = supportTrackModel.WayBillId.ToString() }).ToList();
                    if (list == null || list.Count < 1)
                    {
                        throw new Exception("传入运单号不存在！");
                    }
                    // TrackId is checked against the cached support info, and a record found for
                    // it throws instead of inserting.
                    var supportInfoModel = CommonCache.GetSupportInfoById(Convert.ToInt64(supportTrackModel.TrackId));
                    if (supportInfoModel != null)
                    {
                        throw new Exception("轨迹id已存在！");
                    }

                    // SCOPE_IDENTITY returns the new track row's id in the same batch, and Dapper
                    // binds the placeholders in InsertValue from the model's properties.
                    sql = string.Format($@"insert T_SAL_WAYBILL_T {searchFormateModel.InsertField}
                                                                values {searchFormateModel.InsertValue};SELECT SCOPE_IDENTITY();");
                    // For these two track ids, the same batch also copies the event's CreateDate
                    // into the waybill's FFHSJ column.
                    if (supportTrackModel.TrackId == 1476 || supportTrackModel.TrackId == 11584)
                    {
                        //同步运单时效时间
                        sql += $"update T_SAL_WAYBILL set FFHSJ='{supportTrackModel.CreateDate}' where fid={supportTrackModel.WayBillId};";
                    }
                    // The first value read is the new identity, so any id above 0 means the insert
                    // succeeded.
                    int res = Dapper.SqlMapper.QueryFirstOrDefault<int>(conn, sql, supportTrackModel);
                    result = res > 0 ? true : false;
                }

            }
            catch (Exception ex)
            {
                // Errors are passed on to the caller; Ninjavan_TrackReceive catches them and
                // returns false.
                throw ex;
            }
            return result;
        }
    }
}
