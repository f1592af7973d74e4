/*
 * Pushes waybills to a remote logistics and insurance API and reads them back from SQL Server.
 * BatchCreateOrder calls CheckWaybill, which reloads the waybill through QueryWayBillFrom,
 * validates it and attaches its volume and express rows, then maps it to the create-order payload.
 * Every remote call follows the same sequence: serialize the payload to JSON, take one timestamp,
 * sign with GenerateSignature and post the signed form through TdbPost_HttpResponse.
 * QueryWayBillFromTdboms builds a filtered waybill list keyed on a logistics-provider code plus
 * push state, and BatchGetOrderLabel fetches the insurance proof for an order number that was
 * saved earlier.
 */
using Newtonsoft.Json;
using Dapper;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Security.Cryptography;  

using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Data;

 
using log4net;
using MIROVIA.Services.LY.DAL.ToolClass;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Static helper with no instance state, so its methods can be called in any order, except that
    /// BatchCreateOrder needs CheckWaybill and its two queries to succeed first.
    /// </summary>
    public class TdbomsDALHelper
    {
        /// <summary>
        /// Single endpoint for every call; the operation is chosen by the serviceMethod form field,
        /// not by the URL path.
        /// </summary>
        private const string BaseUrl = "http://logistics-api.uat.example/api/service/entrance";

        /// <summary>
        /// Sent in plain form as the appKey field and also mixed into each signature.
        /// </summary>
        private const string AppKey = "YOUR_APP_KEY";

        /// <summary>
        /// Never sent over the wire; it only enters the MD5 input in GenerateSignature, so the
        /// server must know it to verify a request.
        /// </summary>
        private const string AppSecret = "YOUR_APP_SECRET";

        private static readonly ILog logger = LogManager.GetLogger("logger");
        #region 推送单证信息
        /// <summary>
        /// 推送数据
        /// </summary>
        /// <returns></returns>
        public static bool BatchCreateOrder(TdbomsWayBillModel model)
        {
            // The method returns true or throws, because the only path that reaches the return
            // sets this to true.
            bool result = false;

            // Only Id and Number are passed on, and the parameter is reassigned, so every later
            // field comes from the freshly loaded database record and not from what the caller
            // supplied.
            model = CheckWaybill(new WayBillModel()
            {
                Id = model.Id,
                Number = model.Number
            });



            // 转换成指定格式

            TdbCreateOrder_Model paramObject = new TdbCreateOrder_Model()
            {
                reference_number = model.ExpressCollection[0].ExpressNO,
                platform_number = model.Number,
                product_code = "TDB00002",
                source = "示例科技",
                logistics_info = new Logistics_info()
                {
                    transportation_type = "AIR_EXPRESS",
                    logistics_number = model.ExpressCollection[0].ExpressNO,
                    shipment_id = "",
                    departure_date = DateTime.Parse(model.CreateDate).ToString("yyyy-MM-dd"),
                    currency = "CNY",
                    bl_no = model.ExpressCollection[0].ExpressNO,
                    total_box = model.QTY,
                    package_type = "CARTON",
                    express_company = "易仓",
                    tracking_number = model.ExpressCollection[0].ExpressNO,
                    fragile_attribute = "20",
                    origin_country = "CN", // 产地国
                    origin_address = "广东省东莞市",
                    transit_country = "",
                    transit_address = "",
                    destination_country = model.PortNumber,
                    destination_address = $"{ model.State},{model.City},{model.Area},{model.Address}",
                    price = model.ActualDeclaredValue,
                    weight = model.Weight,
                    address_type = "",
                },
                goods_info = new List<Goods_infoItem>()
                {
                    new Goods_infoItem()
                    {
                        // One goods line is built from the waybill's overall GoodsName and QTY,
                        // even when VolumeCollection holds several box rows.
                        goods_name = model.GoodsName,
                        qty = model.QTY
                    }
                },
                insured_info = new Insured_info()
                {
                    addtion_ratio = 100,
                    insured_name = "示例供应链管理有限公司"
                },
                file_info = null,
            };

            // 序列化为 JSON 字符串
            string paramJson = JsonConvert.SerializeObject(paramObject);

            // The same timestamp string must go into both the signature and the posted form,
            // otherwise the server-side hash will not match.
            var timestamp = GenerateTimestamp();
            // 生成动态签名
            var signature = GenerateSignature(AppKey, AppSecret, "CREATE_ORDER", paramJson, timestamp);



            // The signature does not include serviceMethod, so the method name only reaches the
            // server as its own form field.
            string post_result = TdbPost_HttpResponse("CREATE_ORDER", paramJson, signature, timestamp);
            JObject json = JsonConvert.DeserializeObject<JObject>(post_result);


           
            // 获取返回的数据 JObject
            if (json["code"].ToString() == "1" && json["data"].ToString().Length > 3)
            {
                // data arrives as a nested JSON value, so its text is parsed again to read
                // order_number.
                var dataJson = JsonConvert.DeserializeObject<JObject>(json["data"].ToString());
                // 获取返回的数据 JObject
                //保存tbd单号到运单
                string keyUpdateSql = "update T_SAL_WAYBILL set FCUSTNUMER = '" + dataJson["order_number"]?.ToString()?.Replace("'", "''") +
                               "' where FID=" + model.Id.ToString();
                // Writes the remote order number into FCUSTNUMER of this waybill's row, with
                // single quotes doubled so the value sits inside the SQL string literal; the
                // affected-row count is not checked.
                int execcount = SqlHelper.ExecuteSQL(keyUpdateSql, null);



                result = true;
            }
            else
            {
                // Failure surfaces as an exception carrying the server's msg text, which leaves
                // the waybill's FCUSTNUMER untouched.
                throw new Exception(json["msg"].ToString());
            }

            return result;
        }
        #endregion


        #region 取运单信息
        /// <summary>
        /// 取运单信息
        /// </summary>
        /// <param name="WayBill"></param>
        /// <returns></returns>
        public static List<TdbomsWayBillModel> QueryWayBillFrom(WayBillModel WayBill)
        {
            // Returns an empty list when nothing matches; any failure is rethrown rather than
            // swallowed.
            List<TdbomsWayBillModel> result = new List<TdbomsWayBillModel>();
            try
            {


                string state = WayBill.Status;
                // The helper's PKField and QueryField decide the filter: a non-empty PKField wins
                // and filters by Id, otherwise QueryField is appended as raw text after "a.".
                var x = CommonFunctionHelper.GetSearchFormate(WayBill);
                // Starting with "1=1" lets every optional clause be appended with a leading "and".
                string sql = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(x.PKField))
                {
                    sql += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(x.QueryField))
                    sql += " and a." + x.QueryField;



                // Dapper binds @Id from the WayBill object's Id property, because that object
                // itself is passed as the parameter source.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Joins f and e pick the volume row with the smallest FId per waybill, so
                    // Length, Width and Height come from the first box only; SysmBOL is the
                    // currency symbol of the customer's currency.
                    string sqlstr = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName,c.Number as PortNumber
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId ,b.ChannelName ChannelSupplierName  
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                                ,SupplierCode ,Account,OrderId ,a.CompanyId ,a.CompanyName,a.ActualDeclaredValue
                                                ,FLength as Length,FWidth as Width,FHeight as Height ,PaymentStatus,PaymentMethod,State,City,Area,h.FSYSMBOL as SysmBOL
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                left join (select min(FId) as Vid,FWAYBILLID from T_SAL_WayBill_V group by FWAYBILLID) f on f.FWAYBILLID=a.Id
                                                left join (select FID,FLength,FWidth,FHeight from  T_SAL_WayBill_V ) e on e.FID=f.VId
                                                left join T_BD_CUStomer g on g.FId=a.CustomerId left join T_BD_CURRENCY h on h.FId=g.FCURRENCYID
                                                where  {0}    order by a.Id desc;", sql);
                    // Rows are newest first, so callers using FirstOrDefault get the highest Id.
                    result = conn.Query<TdbomsWayBillModel>(sqlstr, WayBill).ToList(); // 执行SQL并将结果转换为列表 
                }

            }
            catch (Exception ex)
            {

                throw ex;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// 检验运单信息
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static TdbomsWayBillModel CheckWaybill(WayBillModel wayBillModel)
        {
            // Rejects a null model or a missing, zero or negative Id before any database access.
            if (null == wayBillModel || wayBillModel.Id == null || wayBillModel.Id <= 0)
            {
                throw new Exception($"请传入需要推送的运单号");
            }

            // 获取运单详细数据
            TdbomsWayBillModel queryWayBillInfo ;

            // Only Id and FormNO are carried into the query; FormNO takes the caller's
            // SupplierCode, which BatchCreateOrder leaves unset.
            queryWayBillInfo = QueryWayBillFrom(new WayBillModel()
            {
                FormNO = wayBillModel.SupplierCode,
                Id = wayBillModel.Id,
            }).FirstOrDefault();





            if (null == queryWayBillInfo)
            {
                // Thrown when no row matches the Id, so callers never receive null from this
                // method.
                throw new Exception($"未找到运单{wayBillModel.Id},请确认运单是否需要对接");
            }
            if (wayBillModel.OrderType == null)
            {
                wayBillModel.OrderType = "";
            }
            // Normalizes OrderType on the input model only, so the returned record keeps its own
            // OrderType unchanged.
            wayBillModel.OrderType = wayBillModel.OrderType.ToLower();
            if (queryWayBillInfo.Weight == 0)
            {
                // A zero weight blocks the push because Weight is sent unchanged as the shipment
                // weight.
                throw new Exception($"运单号{wayBillModel.Id}重量为0，不可推送");
            }
            // Address, PortNumber (sent as destination country), City and State must all be
            // non-blank; Area and Postcode are not checked here.
            if (string.IsNullOrWhiteSpace(queryWayBillInfo.Address)
                || string.IsNullOrWhiteSpace(queryWayBillInfo.PortNumber)
                || string.IsNullOrWhiteSpace(queryWayBillInfo.City)
                 || string.IsNullOrWhiteSpace(queryWayBillInfo.State)
                )
            {
                throw new Exception($"运单号{wayBillModel.Id}收件人信息不全不可推送，收件人的名称，国家，省州，城市，邮编和地址都为必填");
            }

            // 取体积重
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Seq numbers box rows from 1 relative to the waybill's smallest FID; for example,
                // FIDs 120, 121 and 122 give Seq 1, 2 and 3.
                string sqlstr = $@"select a.FID as Id,a.FWAYBILLID as WayBillId, (a.FId+1-e.Vid) as Seq, a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FUNITWEIGHT UnitWeight
                                        ,a.FGOODSNAME as GoodsName,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,FPICTURE as Picture
                                        
                                        from T_SAL_WAYBILL_V a 
										left join (select Min(FID) Vid,FWAYBILLID from T_SAL_WAYBILL_V group by FWAYBILLID ) e on e.FWAYBILLID=a.FWAYBILLID
										where a.FWAYBILLID=@Id";
                // Uses the Id of the loaded record, which equals the requested Id.
                queryWayBillInfo.VolumeCollection = conn.Query<WayBillVolumeModel>(sqlstr, new { queryWayBillInfo.Id }).ToList();

                // Express numbers are reached through the T_SAL_WAYBILL_E link table and sorted by
                // descending express FID, so index 0 is the most recent entry.
                sqlstr = $@"select t3.FEXPRESSNO as ExpressNO,t3.FGOODSNAME GoodsName,t3.FPCS as PCS
                                      from T_SAL_WAYBILL t1 
                                      inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                                      inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                                      where t1.FID=@Id order by t3.FID desc;";

                // BatchCreateOrder reads ExpressCollection[0], so a waybill with no linked express
                // row makes it throw ArgumentOutOfRangeException there.
                queryWayBillInfo.ExpressCollection = conn.Query<WayBillExpressModel>(sqlstr, new { queryWayBillInfo.Id }).ToList();

            }
            return queryWayBillInfo;


        }
        #region 
        /// <summary>
        /// 取运单信息
        /// </summary>
        /// <param name="WayBill"></param>
        /// <returns></returns>
        public static List<WayBillModel> QueryWayBillFromTdboms(V_WayBillModel wayBill)
        {
            // An empty list means no match; a missing FormNO or any query failure is rethrown as
            // an exception.
            List<WayBillModel> result = new List<WayBillModel>();
            try
            {


                // Status and CustomerName are captured before the model reaches GetSearchFormate,
                // because they are applied later by dedicated clauses.
                string state = wayBill.Status;
                string salerId = "";
                var effectU = wayBill.CustomerName;
                if (wayBill != null && wayBill.SalerId > 0)
                {
                    // SalerId is moved into a local and cleared on the model, so it is matched
                    // only by the explicit clause further down.
                    salerId = wayBill.SalerId.ToString();
                    wayBill.SalerId = null;
                }

                string perms = "";
                if (wayBill != null && !string.IsNullOrWhiteSpace(wayBill.Company))//公司权限ID
                {
                    // The company-permission list is taken off the model in the same way and later
                    // becomes an IN filter on CompanyId.
                    perms = wayBill.Company;
                    wayBill.Company = null;
                }
                SearchFormateModel x = CommonFunctionHelper.GetSearchFormate(wayBill);
                // Seeds Dapper parameters from the model's properties; the Query* parameters added
                // below hold the values that the model's own fields cannot express.
                DynamicParameters parameters = new DynamicParameters(wayBill);
                string sql = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(x.PKField))
                {
                    sql += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(x.QueryField))
                    sql += " and a." + x.QueryField;


                if (!string.IsNullOrWhiteSpace(wayBill.BegEndDate))
                {
                    // Expects "start - end" with spaces around the dash; input without that
                    // separator has no second element, and dateli[1] throws.
                    string[] dateli = wayBill.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // DATEDIFF in days makes both bounds inclusive by calendar day, whatever the
                    // time part of CreateDate.
                    sql += " and DATEDIFF(dd,a.CreateDate,@QueryBegDate)<=0 and DATEDIFF(dd,a.CreateDate,@QueryEndDate)>=0 ";
                    parameters.Add("QueryBegDate", dateli[0]);
                    parameters.Add("QueryEndDate", dateli[1]);
                }

                if (!string.IsNullOrWhiteSpace(wayBill.Keywords))
                {
                    string Keywords = wayBill.Keywords;
                    // Only one trailing comma is removed; for example, "N1,N2," becomes the array
                    // ["N1","N2"], which Dapper expands into the IN list.
                    if (Keywords.EndsWith(","))
                    {
                        Keywords = Keywords.Substring(0, Keywords.Length - 1);
                    }
                    // A keyword matches if it equals either the waybill Number or its Marks.
                    sql += " and (a.Number in @QueryKeywords or a.Marks in @QueryKeywords)";
                    parameters.Add("QueryKeywords", Keywords.Split(','));
                }

                if (!string.IsNullOrWhiteSpace(effectU))
                {
                    // Substring match on customer name, with the value bound as a parameter and
                    // the wildcards added in SQL.
                    sql += " and a.CustomerName like '%' + @QueryCustomerName + '%' ";
                    parameters.Add("QueryCustomerName", effectU);
                }

                if (!string.IsNullOrWhiteSpace(state))
                {
                    sql += " and a.Status in @QueryStatus ";
                    // A comma-separated status string becomes an IN list; for example, "A,B"
                    // matches either status.
                    parameters.Add("QueryStatus", state.Split(','));
                }

                if (!string.IsNullOrWhiteSpace(salerId))
                {
                    // Also admits rows with no saler, where SalerId is null or 0, alongside the
                    // given saler's rows.
                    sql += " and (a.SalerId =@QuerySalerId or isnull(a.SalerId,0)=0)";
                    parameters.Add("QuerySalerId", salerId);
                }

                if (!string.IsNullOrWhiteSpace(perms))
                {
                    sql += " and a.CompanyId in @QueryCompanyIds ";
                    // Company IDs are trimmed, so "1, 2" yields "1" and "2".
                    parameters.Add("QueryCompanyIds", perms.Split(',').Select(p => p.Trim()).ToArray());
                }

                // FormNO is mandatory; an optional suffix selects push state and is then stripped,
                // so "ABC_WAIT_PUSH" becomes "ABC".
                if (!string.IsNullOrWhiteSpace(wayBill.FormNO))
                {
                    if (wayBill.FormNO.EndsWith("_WAIT_PUSH"))
                    {
                        // Waiting rows are those whose CustNumer is null or empty.
                        sql += " and isnull(a.CustNumer,'') = '' ";
                        int i = wayBill.FormNO.IndexOf("_WAIT_PUSH");
                        wayBill.FormNO = wayBill.FormNO.Substring(0, i);
                    }
                    else if (wayBill.FormNO.EndsWith("_DONE_PUSH"))
                    {
                        // Done rows are those whose CustNumer holds a value.
                        sql += " and isnull(a.CustNumer,'') <> '' ";
                        int i = wayBill.FormNO.IndexOf("_DONE_PUSH");
                        wayBill.FormNO = wayBill.FormNO.Substring(0, i);
                    }
                    // Whenever FormNO is given, only waybills with a positive total declared value
                    // are returned.
                    sql += " and a.TotalDeclaredValue > 0 ";
                }
                else
                {
                    // Without a provider code the method refuses to query at all.
                    throw new Exception("数据异常，必须传入物流商代码！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Same query shape as QueryWayBillFrom, but without ActualDeclaredValue in the
                    // column list.
                    string sqlstr = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName,c.Number as PortNumber
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId ,b.ChannelName ChannelSupplierName  
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                                ,SupplierCode ,Account,OrderId ,a.CompanyId ,a.CompanyName
                                                ,FLength as Length,FWidth as Width,FHeight as Height ,PaymentStatus,PaymentMethod,State,City,Area,h.FSYSMBOL as SysmBOL
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                left join (select min(FId) as Vid,FWAYBILLID from T_SAL_WayBill_V group by FWAYBILLID) f on f.FWAYBILLID=a.Id
                                                left join (select FID,FLength,FWidth,FHeight from  T_SAL_WayBill_V ) e on e.FID=f.VId
                                                left join T_BD_CUStomer g on g.FId=a.CustomerId left join T_BD_CURRENCY h on h.FId=g.FCURRENCYID
                                                where  {0}    order by a.Id desc;", sql);
                    // Uses the merged DynamicParameters, so both the model's properties and the
                    // added Query* values are bound.
                    result = conn.Query<WayBillModel>(sqlstr, parameters).ToList(); // 执行SQL并将结果转换为列表 
                }

            }
            catch (Exception ex)
            {

                throw ex;
            }
            return result;
        }
        #endregion

        #region  查询下单的保险单
        /// <summary>
        /// 查询保险单
        /// </summary>
        /// <param name="order_number"></param>
        /// <returns></returns>
        public static string BatchGetOrderLabel( string order_number)
        {
            // Returns the insurance_prove string from the first data element, or throws.
            string pdf = "";


            // 转换成指定格式

            TdbQueryOrder_Model paramObject = new TdbQueryOrder_Model()
            {
                order_number = order_number
            };

            // 序列化为 JSON 字符串
            string paramJson = JsonConvert.SerializeObject(paramObject);

            var timestamp = GenerateTimestamp();
            // 生成动态签名
            var signature = GenerateSignature(AppKey, AppSecret, "QUERY_ORDER", paramJson, timestamp);



            // Signed and posted with the same single timestamp, following the same sequence as
            // order creation.
            string post_result = TdbPost_HttpResponse("QUERY_ORDER", paramJson, signature, timestamp);
            JObject json = JsonConvert.DeserializeObject<JObject>(post_result);


           
            // Only code "1" reads data; any other code throws with the server's msg.
            if (json["code"].ToString() == "1" )
            {
                // 获取返回的数据 JObject
              
                JArray jData = json.Value<JArray>("data");

                // Only the first element of data is read; an empty array makes this index throw.
                pdf = jData[0]["insurance_prove"].ToString();
                // An empty proof means the policy is not ready yet, so the server's status_text is
                // passed to the caller in the exception.
                if (pdf == "")
                {
                    throw new Exception("当前保险单状态："+jData[0]["status_text"].ToString());
                }

            }
            else
            {
                throw new Exception(json["msg"].ToString());
            }

            return pdf;

        }
        #endregion



        /// <summary>
        /// Sends the five fields as a URL-encoded form and returns the raw response body; a non-2xx
        /// status throws HttpRequestException from EnsureSuccessStatusCode. A new HttpClient is
        /// created and disposed on every call, and .Result blocks the calling thread until the
        /// response has been read.
        /// </summary>
        public static string TdbPost_HttpResponse(string serviceMethod, string paramsJson, string signature, string timestamp)
        {
            using (var client = new HttpClient())
            {
                // 创建表单数据
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("appKey", AppKey),
                    new KeyValuePair<string, string>("serviceMethod", serviceMethod),
                    new KeyValuePair<string, string>("paramsJson", paramsJson),
                    new KeyValuePair<string, string>("signature", signature),
                    new KeyValuePair<string, string>("timestamp", timestamp)
                });
                // 清除现有的 Content-Type 头部
                content.Headers.Clear();
                // 设置 Content-Type 为 application/x-www-form-urlencoded
                content.Headers.Add("Content-Type", "application/x-www-form-urlencoded");

                // 发送 POST 请求
                var response = client.PostAsync(BaseUrl, content).Result;

                // 确保 HTTP 响应码是成功的
                response.EnsureSuccessStatusCode();

                // 读取响应内容
                return response.Content.ReadAsStringAsync().Result;
            }
        }







        /// <summary>
        /// 生成签名
        /// </summary>
        /// <param name="appKey"></param>
        /// <param name="appSecret"></param>
        /// <param name="serviceMethod"></param>
        /// <param name="paramsJson"></param>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        private static string GenerateSignature(string appKey, string appSecret, string serviceMethod, string paramsJson, string timestamp)
        {
            // 将 appKey、appSecret、paramsJson 和 timestamp 按序数顺序排序后拼接起来
            string[] signatureParts = new string[] { appKey, appSecret, paramsJson, timestamp };
            // Ordinal sort compares raw character codes, so digits come before uppercase and
            // uppercase before lowercase; for example, "b", "A", "c" and "1" are joined as "1Abc".
            Array.Sort(signatureParts, StringComparer.Ordinal);
            var signatureBase = string.Join("", signatureParts);

            // 生成 MD5 签名
            using (MD5 md5 = MD5.Create())
            {
                // The sorted parts are joined with no separator and encoded as UTF-8 before
                // hashing.
                byte[] inputBytes = Encoding.UTF8.GetBytes(signatureBase);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                StringBuilder sb = new StringBuilder();
                foreach (var hashByte in hashBytes)
                {
                    // "x2" writes each byte as two lowercase hex digits, giving a 32-character
                    // signature.
                    sb.Append(hashByte.ToString("x2"));
                }

                // The same four inputs always give the same signature, so changing the timestamp
                // or a single byte of paramsJson changes it.
                return sb.ToString();
            }
        }


        /// <summary>
        /// 生成时间戳
        /// </summary>
        /// <returns></returns>
        public static string GenerateTimestamp()
        {
            // The epoch is built with DateTimeKind.Utc so that the subtraction from UtcNow does
            // not pick up the local time-zone offset.
            DateTime utcNow = DateTime.UtcNow;
            DateTime adjustedTime = utcNow;
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0,DateTimeKind.Utc); //这里注意需要使用UTC时间来取
            // The cast truncates to whole seconds; for example, 90.7 seconds after the epoch
            // becomes "90".
            long timestamp = (long)(adjustedTime - epoch).TotalSeconds;
            return timestamp.ToString();
        }




    }






}
