/*
 * Sends waybills to a courier's open API, stores the tracking number it returns, and also queries
 * parcel routes and fetches label files. CreateOrder loads the waybill through
 * QueryWayBillToFlashExpress and checks it. MockCreateOrderData then gathers the order parameters,
 * and it looks up the warehouse number through GetAllWarehouses. BuildRequestContent URL-encodes
 * those parameters and appends a SHA-256 signature from Sign, and WayBillDALHelper posts the form.
 * After a successful push, the returned tracking data is written to T_SAL_WAYBILL and
 * T_BD_FLASHEXPRESS. Every request shares the static configuration values, and every parameter set
 * must be a SortedDictionary with an ordinal comparer before it is signed.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Web;
using Dapper;

namespace MIROVIA.Services.LY.DAL
{
    public class FlashExpressDALHelper
    {
        /// <summary>
        /// These values are read from configuration once, when the class is first used. MerchantID
        /// is sent as mchId, while MerchantPW is never sent: it is only the key appended to the
        /// signing string.
        /// </summary>
        public static string MerchantID { get; } = ConfigHelper.GetConfigValue(ConfigKey.FlashMerchantID);

        public static string SubMchId { get; } = ConfigHelper.GetConfigValue(ConfigKey.FlashSubMchId);

        public static string MerchantPW { get; } = ConfigHelper.GetConfigValue(ConfigKey.FlashMerchantPW);

        /// <summary>
        /// This is the base URL prefixed to every endpoint path. CreateOrder also checks it to
        /// decide whether to skip the real order call.
        /// </summary>
        public static string webUrl { get; } = ConfigHelper.GetConfigValue(ConfigKey.FlashWebApiUrl);

        /// <summary>
        /// 获取当前用户所有仓库
        /// </summary>
        /// <returns></returns>
        private static string GetAllWarehouses()
        {
            // Returns the warehouseNo of the warehouse named exactly "Warehouse1" (case-sensitive,
            // first match), or null if there is none. When the API code is not 1, it returns the
            // API's message in the same string. The empty pnos value is still sent in the body but
            // is left out of the signature, because BuildRequestContent skips blank values when
            // signing.
            SortedDictionary<string, string> dic = FlashExpressDALHelper.MockCommonData();

            string url = webUrl + "/open/v1/warehouses";
            string request_data = FlashExpressDALHelper.BuildRequestContent(FlashExpressDALHelper.MerchantPW, dic);
            string responBody = WayBillDALHelper.HttpPostData(url, request_data, Encoding.UTF8, "application/x-www-form-urlencoded", null);

            var result = JsonConvert.DeserializeObject<ApiResponse<List<WarehouserResponse>>>(responBody);
            // A code of 1 is this API's success value; any other code carries an error in message.
            if (result.code == 1)//请求成功
            {
                if (result.data != null && result.data.Count > 0)
                {
                    var warehouse = result.data.Where(w => w.name== "Warehouse1").FirstOrDefault();
                    if (warehouse != null && !string.IsNullOrWhiteSpace(warehouse.warehouseNo))
                    {
                        return warehouse.warehouseNo;
                    }
                }
                return null;
            }
            else
            {
                return result.message;
            }
        }

        /// <summary>
        /// Pushes one waybill as a new courier order. response.code starts at 1 (failure) and is
        /// set to 0 only when the local update succeeds. Validation failures throw, while API and
        /// database failures come back as a response with a message.
        /// </summary>
        public static HttpResponseModel CreateOrder(WayBillModel wayBillModel)
        {
            HttpResponseModel response = new HttpResponseModel();
            response.code = 1;
            if (wayBillModel == null || wayBillModel.Id == null || wayBillModel.Id <= 0)
            {
                throw new Exception("请传入需要推送的运单号");
            }
            // FormNO acts as the supplier code, which the query requires. Without a "_LK" marker,
            // the query also limits results to waybills whose PaymentStatus is one of the two
            // payment values.
            var flashExpressWayBill = FlashExpressDALHelper.QueryWayBillToFlashExpress(new FlashExpressWayBillModel
            {
                FormNO = wayBillModel.FormNO,
                Id = wayBillModel.Id
            }).FirstOrDefault();
            if (flashExpressWayBill == null)
            {
                throw new Exception($"未找到运单{wayBillModel.Id},请确认运单是否需要对接闪电达");
            }
            // A non-blank TrackNo means an earlier push already succeeded, so a second order is
            // refused.
            if (!string.IsNullOrWhiteSpace(flashExpressWayBill.TrackNo))
            {
                throw new Exception($"运单号{wayBillModel.Id}已经推送不可重复推送");
            }
            // Only for the "FLASH" supplier code must the freight be set first: a blank status or
            // updatedFreight blocks the push.
            if (wayBillModel.FormNO == "FLASH")
            {
                if (string.IsNullOrWhiteSpace(flashExpressWayBill.PaymentStatus) || flashExpressWayBill.PaymentStatus == PaymentStatus.updatedFreight )
                {
                    throw new Exception($"运单号{wayBillModel.Id}未设置运费，请设置完运费再推送");
                }
            }
            //创建订单
            string url = webUrl + "/open/v3/orders";
            var responRequest = "";
            var responBody = "";
            ApiResponse<MerchantResponse> createResult = null;
            // When the base URL points at the test sandbox host, no HTTP call is made. pno and
            // outTradeNo are both set to the same 14-digit local timestamp, and responRequest and
            // responBody stay empty.
            if (url.IndexOf("https://test.flash-sandbox.example") > -1)
            {
                createResult = new ApiResponse<MerchantResponse>();
                createResult.code = 1;
                var time = DateTime.Now.ToString("yyyyMMddHHmmss");
                MerchantResponse data = new MerchantResponse() { pno = time, outTradeNo = time };
                createResult.data = data;
            }
            else
            {
                SortedDictionary<string, string> dic = MockCreateOrderData(flashExpressWayBill);
                responRequest = BuildRequestContent(MerchantPW, dic);
                responBody = WayBillDALHelper.HttpPostData(url, responRequest, Encoding.UTF8, "application/x-www-form-urlencoded", null);
                // An empty body returns here, before any operation log is written.
                if (string.IsNullOrWhiteSpace(responBody))
                {
                    response.msg = "请求闪电达创建运单接口时出现错误";
                    return response;
                }
                createResult = JsonConvert.DeserializeObject<ApiResponse<MerchantResponse>>(responBody);
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // The log is written before the result is checked, so failed pushes are logged
                // too. JsonData holds the serialized form body that was sent, which is an empty
                // JSON string in the sandbox branch.
                CommonDALHelper.WriteOperateLog(new OperationLogModel()
                {
                    UserId = wayBillModel.CreaterId,
                    BillId = wayBillModel.Id,
                    TableName = DBTableName.WAYBILL,
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = OperationLogType.FlashExpress,
                    Contents = $"推送运单{wayBillModel.Id}到闪电达",
                    JsonData = JsonConvert.SerializeObject(responRequest)
                }, conn, null);
                if (createResult.code == 1)//请求成功
                {
                    try
                    {
                        string checkSql = $@"
                                            update  T_SAL_WAYBILL 
                                            set 
                                                FTRACKNO=@pno,FORDERID=@outTradeNo 
                                            WHERE 
                                                 FID=@Id";
                        // Dapper binds the anonymous object's pno, outTradeNo and Id to the
                        // matching @ parameters.
                        int a = conn.Execute(checkSql, new { createResult.data.pno, createResult.data.outTradeNo, wayBillModel.Id });
                        checkSql = $@" insert  T_BD_FLASHEXPRESS (FPNO,FMCHID,FOUTTRADENO,FSORTCODE,FDSTSTORENAME,FSORTINGLINECODE,FEARLYFLIGHTENABLED,FPACKENABLED,FUPCOUNTRYCHARGE	)
                                                        values(@pno,@mchid,@outTradeNo,@sortCode,@dstStoreName,@sortingLineCode,@earlyFlightEnabled,@packEnabled,@upcountryCharge)";
                        // Each @ name in the insert must match a property of the returned
                        // MerchantResponse, such as mchid or sortCode. The insert's row count b is
                        // not used in the result.
                        int b = conn.Execute(checkSql, createResult.data);
                        // Success depends only on the waybill update touching at least one row.
                        if (a > 0)
                        {
                            response.msg = "订单推送成功";
                            response.code = 0;
                            return response;
                        }
                        else
                        {
                            response.msg = "订单推送成功但本地更新数据失败";
                            return response;
                        }
                    }
                    catch (Exception)
                    {
                        // Any database error, or a missing data object in a code-1 response, ends
                        // here with code 1. By this point the remote order may already exist.
                        response.msg = "获取运单信息失败";
                        return response;
                    }
                }
                else
                {
                    response.code = 1;
                    // The raw body is appended so the caller sees the API's full reply, which is
                    // empty in the sandbox branch.
                    response.msg = "推送失败，失败原因（接口返回）:" + createResult.message + ", " + responBody;
                }
            }
            return response;
        }

        /// <summary>
        /// Builds the unsigned parameter set for the order endpoint. The warehouse lookup is a
        /// separate HTTP call made on every use.
        /// </summary>
        public static SortedDictionary<string, string> MockCreateOrderData(FlashExpressWayBillModel flashExpressWayBill)
        {
            // Scale factors: money ×100 and weight ×1000. For example, TotalAmount 12.34 gives
            // codAmount "1234", and Weight 1.5 gives weight "1500". Convert.ToInt32 rounds to the
            // nearest integer, with halves going to the even number.
            var express = 100;
            var packageWeight = 1000;
            var random = new Random();
            var warehouse = GetAllWarehouses();
            // Blank is treated as "no Warehouse1 configured".
            if (string.IsNullOrWhiteSpace(warehouse))
            {
                throw new Exception("请设置闪电达的一个仓库名字为Warehouse1");
            }

            var info = "";
            var codAmount = "0";
            // A PaymentMethod of "1" marks cash on delivery. The same value also feeds codEnabled
            // below, and the remark shows the amount followed by the customer's currency symbol.
            if (flashExpressWayBill.PaymentMethod == "1")
            {
                codAmount = Convert.ToInt32((flashExpressWayBill.TotalAmount * express)).ToString();
                info = $"COD:{flashExpressWayBill.TotalAmount}{flashExpressWayBill.SysmBOL}";
            }
            // The ordinal comparer fixes the key order used by BuildRequestContent for both the
            // body and the signing string. nonceStr is the current time plus a random number from
            // 1 to 9999.
            SortedDictionary<string, string> dic = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "mchId", MerchantID},
                { "subMchId", string.IsNullOrWhiteSpace(SubMchId)?"": SubMchId},
                { "nonceStr", System.DateTime.Now.ToString("yyyyMMddHHmmss")+random.Next(1,10000).ToString()},
                { "outTradeNo", flashExpressWayBill.Id.ToString()},
                { "expressCategory", "1"},
                { "warehouseNo", warehouse},
                { "dstName", string.IsNullOrWhiteSpace(flashExpressWayBill.Consignees)?"": flashExpressWayBill.Consignees},
                { "dstPhone", string.IsNullOrWhiteSpace(flashExpressWayBill.Tel)?"": flashExpressWayBill.Tel},
                { "dstProvinceName", string.IsNullOrWhiteSpace(flashExpressWayBill.State)?"": flashExpressWayBill.State},
                { "dstCityName", string.IsNullOrWhiteSpace(flashExpressWayBill.City)?"": flashExpressWayBill.City},
                { "dstPostalCode", string.IsNullOrWhiteSpace(flashExpressWayBill.Postcode)?"": flashExpressWayBill.Postcode},
                { "dstDetailAddress", string.IsNullOrWhiteSpace(flashExpressWayBill.Address)?"": flashExpressWayBill.Address},
                { "articleCategory", "2"},
                { "width", (flashExpressWayBill.Width==null)?"0":Convert.ToInt32(flashExpressWayBill.Width).ToString()},
                { "length", (flashExpressWayBill.Length==null)?"0":Convert.ToInt32(flashExpressWayBill.Length).ToString()},
                { "height", (flashExpressWayBill.Height==null)?"0":Convert.ToInt32(flashExpressWayBill.Height).ToString()},
                { "weight", (flashExpressWayBill.Weight==null)?"0":Convert.ToInt32((flashExpressWayBill.Weight*packageWeight)).ToString()},
                { "insured", "0"},
                { "codEnabled", string.IsNullOrWhiteSpace(flashExpressWayBill.PaymentMethod)?"0": flashExpressWayBill.PaymentMethod},
                { "codAmount", codAmount},
                { "insureDeclareValue", "0"},
                { "remark", info}
            };
            return dic;
        }

        /// <summary>
        /// 查询轨迹返回
        /// </summary>
        /// <param name="pnos"></param>
        /// <returns></returns>
        public static List<RouteResponse> QueryRoutesBatch(string pnos)
        {
            // Sends pnos as given in one request and returns the API's route list on code 1, or
            // null otherwise. Callers must handle null, as well as a null data list.
            string url = webUrl + "/open/v1/orders/routesBatch";
            SortedDictionary<string, string> dic = FlashExpressDALHelper.MockCommonData(pnos);

            List<RouteResponse> routeResponse = new List<RouteResponse>();
            string request_data = FlashExpressDALHelper.BuildRequestContent(FlashExpressDALHelper.MerchantPW, dic);
            string responBody = WayBillDALHelper.HttpPostData(url, request_data, Encoding.UTF8, "application/x-www-form-urlencoded", null);

            var result = JsonConvert.DeserializeObject<ApiResponse<List<RouteResponse>>>(responBody);
            if (result.code == 1)//请求成功
            {
                routeResponse = result.data;
            }
            else
            {
                routeResponse = null;
            }
            return routeResponse;
        }

        /// <summary>
        /// 通用参数
        /// </summary>
        /// <returns></returns>
        public static SortedDictionary<string, string> MockCommonData(string pnos = "")
        {
            // Base parameters shared by the read-only calls. Callers add nothing further, so pnos
            // is always present in the body even when it is empty.
            var random = new Random();
            SortedDictionary<string, string> dic = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "mchId", MerchantID},
                { "nonceStr", System.DateTime.Now.ToString("yyyyMMddHHmmss")+random.Next(1,10000).ToString()},
                { "pnos", pnos}
            };
            return dic;
        }

        /// <summary>
        /// 获取封装后的标签（A6小面单PDF）或者是A4面单
        /// </summary>
        /// <param name="pno"></param>
        /// <returns></returns>
        public static string GetSmallLabelFile(string pno, bool IsSmall)
        {
            // pno is used as a path segment. IsSmall picks the small-label pre_print endpoint over
            // the regular one. Any exception during the download gives an empty string instead of
            // a file name.
            string fileName = string.Empty;
            SortedDictionary<string, string> dic = FlashExpressDALHelper.MockCommonData();

            string url = "";
            if (IsSmall)
            {
                url = webUrl + "/open/v1/orders/" + pno + "/small/pre_print";
            }
            else
            {
                url = webUrl + "/open/v1/orders/" + pno + "/pre_print";
            }
            string request_data = FlashExpressDALHelper.BuildRequestContent(FlashExpressDALHelper.MerchantPW, dic);
            try
            {
                fileName = WayBillDALHelper.HttpPostDataToByte(url, request_data, Encoding.UTF8, "application/x-www-form-urlencoded",pno,null);
            }
            catch
            {
                fileName = string.Empty;
            }
            return fileName;
        }

        //SHA256加签
        public static string Sign(string prestr, string _input_charset)
        {
            // Hashes prestr in the named charset and writes each byte as two hex digits; PadLeft
            // turns byte 0x0A into "0a". The digits are then uppercased, giving 64 characters.
            StringBuilder sb = new StringBuilder(32);
            var sha = new System.Security.Cryptography.SHA256Managed();
            var result = sha.ComputeHash(System.Text.Encoding.GetEncoding(_input_charset).GetBytes(prestr));
            foreach (var t in result)
                sb.Append(t.ToString("x").PadLeft(2, '0'));

            return sb.ToString().ToUpper();
        }

        //构建带签名的请求内容
        public static string BuildRequestContent(string key, SortedDictionary<string, string> dicParam)
        {
            // os becomes the request body, with every pair URL-encoded. sPara becomes the signing
            // string, with raw values and blank values skipped.
            StringBuilder sPara = new StringBuilder();
            StringBuilder os = new StringBuilder();
            // The order here matches the dictionary's ordinal comparer, so the body and the
            // signing string list keys the same way.
            foreach (var item in dicParam.OrderBy(o => o.Key, StringComparer.Ordinal))
            {
                // HttpUtility.UrlEncode writes spaces as "+", which are turned into %20 here. A
                // literal "+" in a value is already %2B, so it is not affected.
                os.Append(item.Key + "=" + HttpUtility.UrlEncode(item.Value, Encoding.UTF8).Replace("+", "%20") + "&");
                if (item.Value.Trim() == string.Empty)
                {
                    continue;
                }
                // For example, {a:"x y", b:""} gives sPara "a=x y&" while os is "a=x%20y&b=&".
                sPara.Append(item.Key + "=" + item.Value + "&");
            }
            // Drops the trailing "&" before appending "&key=" plus the merchant password.
            sPara.Remove(sPara.Length - 1, 1);
            var data_sign = sPara.ToString() + "&key=" + key;
            var sign = Sign(data_sign, "utf-8").ToUpper();

            var others = os.ToString();
            // Continuing the example: the body becomes "a=x%20y&b=&sign=" followed by the hash of
            // "a=x y&key=K", where K is the key.
            return others.Remove(others.Length - 1, 1) + "&sign=" + sign;
        }

        public static List<FlashExpressWayBillModel> QueryWayBillToFlashExpress(FlashExpressWayBillModel flashExpressWayBill)
        {
            List<FlashExpressWayBillModel> listEntity = new List<FlashExpressWayBillModel>();
            try
            {
                string Status = WayBillStatus.Shipped;
                 Status = "";

                string salerId = "";
                // The saler id is moved out and cleared on the caller's object before
                // GetSearchFormate reads it. It is then applied as its own filter that also lets
                // through rows with no saler.
                if (flashExpressWayBill != null && flashExpressWayBill.SalerId > 0)
                {
                    salerId = flashExpressWayBill.SalerId.ToString();
                    flashExpressWayBill.SalerId = null;
                }
                var searchFormate = CommonFunctionHelper.GetSearchFormate<V_WayBillModel>(flashExpressWayBill);
                var sqlWhere = " 1=1 ";
                // A primary-key match filters by Id alone; otherwise the generic query field is
                // appended.
                if (!string.IsNullOrWhiteSpace(searchFormate.PKField))
                {
                    sqlWhere += $@" and a.Id=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(searchFormate.QueryField))
                    sqlWhere += " and a." + searchFormate.QueryField;

                // Expects "start - end". CreateDate's day must fall within both dates, inclusive,
                // and a value without " - " makes dates[1] throw.
                if (!string.IsNullOrWhiteSpace(flashExpressWayBill.BegEndDate))
                {
                    string[] dates = flashExpressWayBill.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    sqlWhere += $@" and DATEDIFF(dd,a.CreateDate,'{dates[0].Replace("'", "''")}')<=0 and DATEDIFF(dd,a.CreateDate,'{dates[1].Replace("'", "''")}')>=0 ";
                }
                // Example: "A1,B2," loses its trailing comma and becomes "'A1','B2'", matched
                // against Number.
                if (!string.IsNullOrWhiteSpace(flashExpressWayBill.Keywords))
                {
                    string keywords = flashExpressWayBill.Keywords;
                    if (keywords.EndsWith(","))
                    {
                        keywords = keywords.Substring(0, keywords.Length - 1);
                    }
                    keywords = keywords.Replace("'", "''");
                    keywords = keywords.Replace(",", "','");
                    keywords = "'" + keywords + "'";
                    sqlWhere += $@" and a.Number in({keywords})";
                }

                if (!string.IsNullOrWhiteSpace(Status))
                {
                    sqlWhere += $@" and a.Status in ('{Status.Replace(",", "','")}') ";
                }
                if (!string.IsNullOrWhiteSpace(salerId))
                {
                    //没有权限的数据，不需要判断
                    sqlWhere += $@" and (a.SalerId ='{salerId}' or isnull(a.SalerId,0)=0)";
                }
                if (!string.IsNullOrWhiteSpace(salerId))
                {
                    //没有权限的数据，不需要判断
                    sqlWhere += $@" and (a.SalerId ='{salerId}' or isnull(a.SalerId,0)=0)";
                }
                //处理物流商模块
                if (!string.IsNullOrWhiteSpace(flashExpressWayBill.FormNO))
                {
                    //待推送的
                    if (flashExpressWayBill.FormNO.EndsWith("_WAIT_PUSH"))
                    {
                        sqlWhere += $@" and isnull(a.TrackNo,'') = '' ";
                        var index = flashExpressWayBill.FormNO.IndexOf("_WAIT_PUSH");
                        flashExpressWayBill.FormNO = flashExpressWayBill.FormNO.Substring(0, index);
                    }
                    else if (flashExpressWayBill.FormNO.EndsWith("_DONE_PUSH"))//已推送的
                    {
                        sqlWhere += $@" and isnull(a.TrackNo,'') <> '' ";
                        var index = flashExpressWayBill.FormNO.IndexOf("_DONE_PUSH");
                        flashExpressWayBill.FormNO = flashExpressWayBill.FormNO.Substring(0, index);
                    }
                    // "_LK" removes the payment-status restriction and is stripped before the
                    // supplier code is compared.
                    if (!flashExpressWayBill.FormNO.Contains("_LK"))
                    {
                        sqlWhere += $@" and a.PaymentStatus in('待付款','已付款')";
                    }
                    else
                    {
                        var index = flashExpressWayBill.FormNO.IndexOf("_LK");
                        flashExpressWayBill.FormNO = flashExpressWayBill.FormNO.Substring(0, index);
                    }
                    sqlWhere += $@" and b.SupplierCode ='{flashExpressWayBill.FormNO.Replace("'", "''")}' ";
                }
                else
                {
                    // Every query must name a supplier code; this exception is rethrown below.
                    throw new Exception("数据异常，必须传入物流商代码！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Join e brings in the dimensions from each waybill's lowest-FId row in
                    // T_SAL_WayBill_V. The d.* and other aliases match property names of
                    // FlashExpressWayBillModel so that Dapper can map them.
                    var sql = $@"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId ,b.ChannelName ChannelSupplierName  
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                                ,SupplierCode,d.FSORTCODE as sortCode,d.FDSTSTORENAME as dstStoreName,d.FSORTINGLINECODE as sortingLineCode
                                                ,d.FEARLYFLIGHTENABLED as earlyFlightEnabled,d.FPACKENABLED as packEnabled,d.FUPCOUNTRYCHARGE as upcountryCharge
                                                ,FLength as Length,FWidth as Width,FHeight as Height ,PaymentStatus,PaymentMethod,State,City,h.FSYSMBOL as SysmBOL
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                left join T_BD_FLASHEXPRESS d on d.FPNO=a.TrackNo
                                                left join (select min(FId) as Vid,FWAYBILLID from T_SAL_WayBill_V group by FWAYBILLID) f on f.FWAYBILLID=a.Id
                                                left join (select FID,FLength,FWidth,FHeight from  T_SAL_WayBill_V ) e on e.FID=f.VId
                                                left join T_BD_CUStomer g on g.FId=a.CustomerId left join T_BD_CURRENCY h on h.FId=g.FCURRENCYID
                                                where  {sqlWhere}   order by a.Id desc;";
                    listEntity = conn.Query<FlashExpressWayBillModel>(sql, param: flashExpressWayBill).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return listEntity;
        }
    }
}
