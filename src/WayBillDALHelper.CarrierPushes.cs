/*
 * Each of the three methods sends one waybill to a carrier's order-creation web API and saves the
 * identifiers the carrier returns. Every method follows the same path. It loads the waybill
 * through GetWayBillModel with a three-table join, collects all missing required fields into one
 * exception, and picks the endpoint URL and a credential prefix from the supplier code. It then
 * serializes an anonymous payload to JSON, posts it as a form value through HttpPostData, and on a
 * success flag writes three carrier identifiers back to T_SAL_WAYBILL. Every failure throws, so a
 * normal return is always true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MIROVIA.Services.LY.Library; using MIROVIA.Services.LY.Model;
using System.Data.SqlClient;
using Dapper;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Security.Cryptography;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Builds the payload from the waybill's declaration lines rather than from the waybill's
        /// own goods fields. The port name comes from the support-info row's FRemarks, where the
        /// other methods use FNUMBER. The result object is local: only its msg is used, to build
        /// the thrown exceptions, and its code is never returned.
        /// </summary>
        public static bool PushWayBill_ZT(V_WayBillModel wb)
        {
            var ret = false;
            HttpResponseModel result = new HttpResponseModel();
            result.code = 1;
            // The waybill Id is formatted straight into the SQL text. The join requires matching
            // port and channel-supplier rows, so a waybill missing either one yields no row and
            // lands in the null branch below.
            var strSql = string.Format(@"
            SELECT  V.FRemarks AS PortName,C.FNUMBER AS ChannelSupplierNumber,W.FActualDeclaredValue ActualDeclaredValue,
		            W.FMARKS+'-'+W.FNUMBER AS Marks,W.FQTY AS QTY,
		            W.FCONSIGNEES AS Consignees,W.FADDRESS AS [Address],
		            W.FTEL AS Tel,W.FPostcode AS Postcode,W.FGoodsName as GoodsName,
		            W.FWEIGHT AS Weight,W.FID AS Id,w.FRemarks Remarks,W.FCITY City
            FROM 
                    T_SAL_WAYBILL W,T_BD_SupportInfo V,T_BD_CHANNEL_SUPPLIER C 
            WHERE   
                    W.FID={0} AND W.FPORTID=V.FID  AND W.FCHANNELSUPPLIERID=C.FID", wb.Id);
            // GetWayBillModel runs the query built above and maps the row onto the model. A null
            // result stops the push before any database or network work.
            var model = WayBillDALHelper.GetWayBillModel(strSql);
            if (model == null)
            {
                result.msg = "未查询到该运单信息";
                throw new Exception(result.msg);
            }
            // A separate connection loads the declaration lines, with a left join to currency, so
            // a line without a currency still appears with null currency fields.
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                var sql = string.Format(@"select a.FID as Id,FDECLARENAME as DeclareName,FQTY as QTY,FPRICE as Price,FAMOUNT as Amount,FDECLAREENNAME as DeclareEnName,
                                    FOUTQTY as OutQTY,b.fname as CurrencyName,b.FNUMBER CurrencyNumber from T_SAL_WAYBILL_D a left join T_BD_CURRENCY b on a.FCURRENCYID=b.fid  where FWAYBILLID=@Id;");
                List<WayBillDeclareModel> wayWayBillD = conn.Query<WayBillDeclareModel>(sql, new { Id = model.Id }).ToList();
                // DeclareCollection is assigned only when at least one line exists, so an empty
                // result leaves the property as GetWayBillModel left it; the later check treats
                // null and empty the same.
                if (wayWayBillD != null && wayWayBillD.Count > 0)
                    model.DeclareCollection = wayWayBillD;
            }
            //此处验证参数是否传递正确
            var strMsg = "";
            // Each failed check appends a name followed by a comma instead of throwing at once.
            // The user then sees every missing field in a single message. For example, an empty
            // Tel and a zero Weight give two comma-terminated entries followed by the fixed
            // suffix.
            if (string.IsNullOrEmpty(model.Marks))
                strMsg += "唛头号,";
            if (string.IsNullOrEmpty(model.ChannelSupplierNumber))
                strMsg += "运输编号,";
            // Weight and QTY count as missing only when they are exactly zero; a negative value
            // passes this check.
            if (model.Weight == 0)
                strMsg += "重量,";
            if (model.QTY == 0)
                strMsg += "件数,";
            if (string.IsNullOrEmpty(model.Consignees))
                strMsg += "收货人姓名,";
            if (string.IsNullOrEmpty(model.PortName))
                strMsg += "收件人国家代码,";
            if (string.IsNullOrEmpty(model.Address))
                strMsg += "收件人地址,";
            if (string.IsNullOrEmpty(model.Postcode))
                strMsg += "收件人邮编,";
            if (string.IsNullOrEmpty(model.Tel))
                strMsg += "收件人电话,";
            // An empty strMsg means every check passed.
            if (!string.IsNullOrEmpty(strMsg))
            {
                result.msg = strMsg + "为空或者不正确";
                throw new Exception(result.msg);
            }
            var url = "";
            var startParam = "";
            // Only two supplier codes are recognised here. For any other code, url and startParam
            // stay empty strings, and the request below is still attempted with them.
            if (wb.SupplierCode == "YAMEI")
            {
                url = WebApiUrl;
                startParam = string.Format("appToken={0}&appKey={1}&serviceMethod={2}&paramsJson=",
                YAMEIappToken, YAMEIappKey, "createorder");
            }
            else if (wb.SupplierCode == "YUNDAO")
            {
                url = YundaoWebApiUrl;
                startParam = string.Format("appToken={0}&appKey={1}&serviceMethod={2}&paramsJson=",
                YundaoAppToken, YundaoAppKey, "createorder");
            }

            //目前发件人信息是写死吗
            var senders = new { name = "李女士", company = "示例公司", country = "CN", province = "广东省", city = "广州市", county = "", address = "示例路1号", postcode = "", zip_code = "", business_address = "", phone = "13800000001", identity_type = "", identity_no = "" };
            // This object is passed as the sender when the waybill's company name matches the
            // literal in the param block below; otherwise the first anonymous object is used.
            var recipient = new { name = "gartemex", company = "gartemex", country = "CN", province = "广东省", city = "广州市", county = "", address = "示例路2号", postcode = "510120", zip_code = "", business_address = "", phone = "13800000002", identity_type = "", identity_no = "" };

            // data is re-created below before use, so this first list is discarded.
            var data = new List<Object>();
            //目前只考虑一个票
            string enGoodsName = "";

            // The check comes after the validation block and the URL selection. A waybill whose
            // required fields are all filled still fails here if it has no declaration lines.
            if (model.DeclareCollection == null || !(model.DeclareCollection.Count > 0))
            {
                result.msg = "请输入申报信息";
                throw new Exception(result.msg);
            }

            data = new List<object>();
            
            //是否都是一种币别
            enGoodsName = model.DeclareCollection[0].CurrencyNumber;

            // goods_pcs and goods_price come directly from each line's QTY and Price, with no
            // division by the waybill quantity as in the other two methods.
            foreach (var item in model.DeclareCollection)
            {

                // Each declaration line becomes one goods entry. Its goods_price is the line's
                // per-piece Price, taken as stored.
                data.Add(new
                {
                    goods_no = "",
                    goods_en_name = item.DeclareEnName != null ? item.DeclareEnName : "enGoodsName",
                    goods_name = item.DeclareName != null ? item.DeclareName : "",
                    goods_pcs = item.QTY,
                    unit = "PCE",
                    goods_price = item.Price,
                    goods_value = "",
                    hs_code = "",
                    goods_weight = "",
                    goods_material = "",
                    reserved_field1 = "",
                    reserved_field2 = "",
                    reserved_field3 = "",
                    reserved_field4 = "",
                    reserved_field5 = ""
                });
            }

            // Unlike the other methods, this payload carries the waybill city, sends Remarks as
            // both remark and note, and includes a top-level currency.
            var param = new
            {
                sender_reference = model.Marks,
                shipping_method = model.ChannelSupplierNumber,
                tracking_no = "",
                total_weight = model.Weight,
                parcel_qty = model.QTY,
                weight_unit = "W",
                length_unit = "4",
                total_volume_weight = "",
                remark = model.Remarks,
                note = model.Remarks,
                cargo_desc_cn = "",
                cargo_desc_en = "",
                currency = enGoodsName,
                sender = wb.CompanyName == "gartemex" ? recipient : senders,
                recipient = new
                {
                    name = model.Consignees,
                    company = "",
                    country = model.PortName,
                    province = "",
                    city = model.City,
                    county = "",
                    address = model.Address,
                    zip_code = model.Postcode,
                    zip_code1 = "",
                    company_id = "",
                    phone = model.Tel,
                    mobile = "",
                    airport_name = "",
                    flight_no = "",
                    doorplate = "",
                    email = "",
                    identity_type = "",
                    identity_no = "",
                },
                goods_list = data.ToArray()
            };

            // The form body is the prefix followed by the serialized JSON, URL-encoded as a
            // form value.
            var param1 = startParam + HttpUtility.UrlEncode(JsonConvert.SerializeObject(param));
            // HttpPostData is called with UTF-8 and a form content type; its last argument is
            // null.
            var msg1 = HttpPostData(url, param1, Encoding.UTF8, "application/x-www-form-urlencoded", null);

            // The log records the unencoded JSON together with the raw response, before any check
            // on that response.
            logger.Info("PushWayBill_LY推送参数：" + JsonConvert.SerializeObject(param) + ",返回结果" + msg1);

            // HttpPostData's error text is compared literally. Any other failure text would reach
            // the JSON parser below instead.
            if (msg1 == "错误")
            {
                result.msg = "请求接口时出现错误";
                throw new Exception(result.msg);
            }
            // The response is expected to be the CreateorderResult JSON shape; a success value
            // other than 1 is treated as rejection.
            var createorderResult = JsonConvert.DeserializeObject<CreateorderResult>(msg1);
            if (createorderResult.success == 1)
            {

                // The update and its result check share one try block. The zero-row exception
                // thrown inside is caught by the catch below and re-thrown with a different
                // leading message, and its own text is appended after the separator.
                try
                {
                    using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // Parameters are used here, unlike the select above. The three carrier
                        // values are written in one statement keyed on the waybill Id.
                        var sql = @"
                                        update  T_SAL_WAYBILL 
                                        set 
                                            FTRACKNO=@TrackNo,FORDERID=@OrderId,FCHANNELHAWBCODE=@ChannelHawbCode 
                                        WHERE 
                                             FID=@Id";
                        var m = conn.Execute(sql, new { TrackNo = createorderResult.data.shipping_method_no, OrderId = createorderResult.data.order_id, ChannelHawbCode = createorderResult.data.channel_hawbcode, Id = model.Id });
                        // Zero affected rows means no T_SAL_WAYBILL row matched the Id. The
                        // carrier order already exists at this point, so the exception reports
                        // success remotely but not locally.
                        if (m <= 0)
                        {
                            result.msg = "订单推送成功但本地更新数据失败";
                            throw new Exception(result.msg);
                        }
                        else
                        {
                            result.msg = "订单推送成功";
                            result.code = 0;
                            ret = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception raised in the try, including the zero-row case above, reaches
                    // here. Only its Message is kept in the new exception; the original exception
                    // object is not attached.
                    result.msg = "获取运单信息失败";
                    throw new Exception(result.msg + ",错误信息：" + ex.Message);
                }
            }
            else
            {
                // The carrier's cnmessage becomes the exception text, so the caller sees the
                // carrier's own reason for rejection.
                result.code = 1;
                result.msg = createorderResult.cnmessage;
                throw new Exception(result.msg);
            }

            // Reached only after a successful update, so the returned value is always true.
            return ret;
        }

        /// <summary>
        /// Sends a single goods entry built from the waybill's own goods name, quantity and
        /// declared value. The sender object is supplied by the caller. The query's port name is
        /// the support-info FNUMBER, and it selects no Remarks or City column.
        /// </summary>
        public static bool PushWayBill(V_WayBillModel wb, dynamic dic)
        {
            var ret = false;
            HttpResponseModel result = new HttpResponseModel();
            result.code = 1;
            var strSql = string.Format(@"
            SELECT  V.FNUMBER AS PortName,C.FNUMBER AS ChannelSupplierNumber,W.FActualDeclaredValue ActualDeclaredValue,
		            W.FMARKS+'-'+W.FNUMBER AS Marks,W.FQTY AS QTY,
		            W.FCONSIGNEES AS Consignees,W.FADDRESS AS [Address],
		            W.FTEL AS Tel,W.FPostcode AS Postcode,W.FGoodsName as GoodsName,
		            W.FWEIGHT AS Weight,W.FID AS Id
            FROM 
                    T_SAL_WAYBILL W,T_BD_SupportInfo V,T_BD_CHANNEL_SUPPLIER C 
            WHERE   
                    W.FID={0} AND W.FPORTID=V.FID  AND W.FCHANNELSUPPLIERID=C.FID", wb.Id);
            // A null model means the joined query returned no row for wb.Id; that is reported as
            // the waybill not being found.
            var model = WayBillDALHelper.GetWayBillModel(strSql);
            if (model == null)
            {
                result.msg = "未查询到该运单信息";
                throw new Exception(result.msg);
            }
            //此处验证参数是否传递正确
            var strMsg = "";
            // The same nine checks as the first method. Each missing field adds a comma-terminated
            // entry, and one exception reports them all together.
            if (string.IsNullOrEmpty(model.Marks))
                strMsg += "唛头号,";
            if (string.IsNullOrEmpty(model.ChannelSupplierNumber))
                strMsg += "运输编号,";
            if (model.Weight == 0)
                strMsg += "重量,";
            if (model.QTY == 0)
                strMsg += "件数,";
            if (string.IsNullOrEmpty(model.Consignees))
                strMsg += "收货人姓名,";
            if (string.IsNullOrEmpty(model.PortName))
                strMsg += "收件人国家代码,";
            if (string.IsNullOrEmpty(model.Address))
                strMsg += "收件人地址,";
            if (string.IsNullOrEmpty(model.Postcode))
                strMsg += "收件人邮编,";
            if (string.IsNullOrEmpty(model.Tel))
                strMsg += "收件人电话,";
            if (!string.IsNullOrEmpty(strMsg))
            {
                result.msg = strMsg + "为空或者不正确";
                throw new Exception(result.msg);
            }
            var url = "";
            var startParam = "";
            // This branch recognises three supplier codes. Any other code leaves url and
            // startParam empty, and the post is still made with them.
            if (wb.SupplierCode == "YAMEI")
            {
                url = WebApiUrl;
                startParam = string.Format("appToken={0}&appKey={1}&serviceMethod={2}&paramsJson=",
                YAMEIappToken, YAMEIappKey, "createorder");
            }
            else if (wb.SupplierCode == "YAMEI1")
            {
                // This code posts to the same WebApiUrl as the first branch but authenticates with
                // its own token and key.
                url = WebApiUrl;
                startParam = string.Format("appToken={0}&appKey={1}&serviceMethod={2}&paramsJson=",
                YAMEI1appToken, YAMEI1appKey, "createorder");
            }
            else if (wb.SupplierCode == "YUNDAO")
            {
                url = YundaoWebApiUrl;
                startParam = string.Format("appToken={0}&appKey={1}&serviceMethod={2}&paramsJson=",
                YundaoAppToken, YundaoAppKey, "createorder");
            }
            // A null caller value is replaced by a fixed sender object; a non-null dic is
            // serialized exactly as passed.
            if (dic == null)
            {
                dic = new { name = "李女士", company = "亚美", country = "CN", province = "广东省", city = "广州市", county = "", address = "示例路1号", postcode = "", zip_code = "", business_address = "", phone = "13800000001", identity_type = "", identity_no = "" };
            }

            // remark reads model.Remarks although the query above selects no Remarks column. The
            // recipient city is sent empty.
            var param = new
            {
                sender_reference = model.Marks,
                shipping_method = model.ChannelSupplierNumber,
                tracking_no = "",
                total_weight = model.Weight,
                parcel_qty = model.QTY,
                weight_unit = "W",
                length_unit = "4",
                total_volume_weight = "",
                remark = model.Remarks,
                note = "",
                cargo_desc_cn = "",
                sender = dic,
                recipient = new
                {
                    name = model.Consignees,
                    company = "",
                    country = model.PortName,
                    province = "",
                    city = "",
                    county = "",
                    address = model.Address,
                    zip_code = model.Postcode,
                    zip_code1 = "",
                    company_id = "",
                    phone = model.Tel,
                    mobile = "",
                    airport_name = "",
                    flight_no = "",
                    doorplate = "",
                    email = "",
                    identity_type = "",
                    identity_no = "",
                },
                goods_list = new[] {
                    new
                    {
                        // goods_price is the per-piece share of the declared value. For example,
                        // ActualDeclaredValue 100 with QTY 4 gives 25. QTY cannot be zero here,
                        // because the validation above already throws in that case.
                        goods_no = "",
                        goods_en_name = "enGoodsName",
                        goods_name = model.GoodsName != null ? model.GoodsName : "",
                        goods_pcs = model.QTY,
                        unit = "PCE",//测试环境使用PCE
                        goods_price = model.ActualDeclaredValue / model.QTY,
                        goods_value = "",
                        hs_code = "",
                        goods_weight = "",
                        goods_material = "",
                        reserved_field1 = "",
                        reserved_field2 = "",
                        reserved_field3 = "",
                        reserved_field4 = "",
                        reserved_field5 = ""
                    } }
            };

            // No request or response is logged in this method, unlike the other two.
            var param1 = startParam + HttpUtility.UrlEncode(JsonConvert.SerializeObject(param));
            var msg1 = HttpPostData(url, param1, Encoding.UTF8, "application/x-www-form-urlencoded", null);
            // Only the exact error literal returned by HttpPostData is caught here; other non-JSON
            // text fails inside DeserializeObject.
            if (msg1 == "错误")
            {
                result.msg = "请求接口时出现错误";
                throw new Exception(result.msg);
            }
            // On success the same three carrier fields are written back as in the first method.
            var createorderResult = JsonConvert.DeserializeObject<CreateorderResult>(msg1);
            if (createorderResult.success == 1)
            {

                try
                {
                    using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        var sql = @"
                                        update  T_SAL_WAYBILL 
                                        set 
                                            FTRACKNO=@TrackNo,FORDERID=@OrderId,FCHANNELHAWBCODE=@ChannelHawbCode 
                                        WHERE 
                                             FID=@Id";
                        var m = conn.Execute(sql, new { TrackNo = createorderResult.data.shipping_method_no, OrderId = createorderResult.data.order_id, ChannelHawbCode = createorderResult.data.channel_hawbcode, Id = model.Id });
                        // A zero row count throws inside the try and is re-wrapped by the catch,
                        // so the final message carries both texts.
                        if (m <= 0)
                        {
                            result.msg = "订单推送成功但本地更新数据失败";
                            throw new Exception(result.msg);
                        }
                        else
                        {
                            result.msg = "订单推送成功";
                            result.code = 0;
                            ret = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every failure inside the try, whether connection, SQL or zero rows, ends as
                    // a new exception whose text adds the inner Message.
                    result.msg = "获取运单信息失败";
                    throw new Exception(result.msg + ",错误信息：" + ex.Message);
                }
            }
            else
            {
                result.code = 1;
                result.msg = createorderResult.cnmessage;
                throw new Exception(result.msg);
            }

            // Every path that does not reach the successful update throws, so this always returns
            // true.
            return ret;
        }



        /// <summary>
        /// Variant for YAMEI only. An English goods name is required when the session's login
        /// company is "Quasadex", and both the request and the response are logged against the
        /// waybill Id.
        /// </summary>
        public static bool PushWayBill_Quasadex(V_WayBillModel wb, UserSession oUserSession)
        {
            var ret = false;
            HttpResponseModel result = new HttpResponseModel();
            result.code = 1;
            // This query adds the waybill's English goods name, which the validation and the goods
            // entry below both use.
            var strSql = string.Format(@"
            SELECT  V.FNUMBER AS PortName,C.FNUMBER AS ChannelSupplierNumber,W.FActualDeclaredValue ActualDeclaredValue,
		            W.FMARKS+'-'+W.FNUMBER AS Marks,W.FQTY AS QTY,
		            W.FCONSIGNEES AS Consignees,W.FADDRESS AS [Address],
		            W.FTEL AS Tel,W.FPostcode AS Postcode,W.FGoodsName as GoodsName,W.FGoodsEnName AS GoodsEnName,
		            W.FWEIGHT AS Weight,W.FID AS Id
            FROM 
                    T_SAL_WAYBILL W,T_BD_SupportInfo V,T_BD_CHANNEL_SUPPLIER C 
            WHERE   
                    W.FID={0} AND W.FPORTID=V.FID  AND W.FCHANNELSUPPLIERID=C.FID", wb.Id);
            var model = WayBillDALHelper.GetWayBillModel(strSql);
            if (model == null)
            {
                result.msg = "未查询到该运单信息";
                throw new Exception(result.msg);
            }
            //此处验证参数是否传递正确
            var strMsg = "";
            if (string.IsNullOrEmpty(model.Marks))
                strMsg += "唛头号,";
            if (string.IsNullOrEmpty(model.ChannelSupplierNumber))
                strMsg += "运输编号,";
            if (model.Weight == 0)
                strMsg += "重量,";
            if (model.QTY == 0)
                strMsg += "件数,";
            if (string.IsNullOrEmpty(model.Consignees))
                strMsg += "收货人姓名,";
            if (string.IsNullOrEmpty(model.PortName))
                strMsg += "收件人国家代码,";
            if (string.IsNullOrEmpty(model.Address))
                strMsg += "收件人地址,";
            if (string.IsNullOrEmpty(model.Postcode))
                strMsg += "收件人邮编,";
            if (string.IsNullOrEmpty(model.Tel))
                strMsg += "收件人电话,";
            // This check adds its entry only when the English name is empty and the session
            // company equals the literal. For other companies an empty English name passes and is
            // sent as is.
            if (string.IsNullOrEmpty(model.GoodsEnName) && oUserSession.LoginCompany == "Quasadex")
                strMsg += "请填写英文品名,";
            if (!string.IsNullOrEmpty(strMsg))
            {
                result.msg = strMsg + "为空或者不正确";
                throw new Exception(result.msg);
            }
            var url = "";
            var startParam = "";
            // Only one supplier code is accepted. Any other code throws here, before any payload
            // is built or request sent.
            if (wb.SupplierCode == "YAMEI")
            {
                url = WebApiUrl;
                startParam = string.Format("appToken={0}&appKey={1}&serviceMethod={2}&paramsJson=",
                YAMEIappToken, YAMEIappKey, "createorder");
            }
            else
            {
                // Because of this throw, this method never posts to the Yundao endpoint or with
                // the other credentials.
                throw new Exception("物流商不正确");
            }

            //目前发件人信息是写死吗
            var dic = new { name = "陈明", company = "亚美", country = "CN", province = "广东省", city = "广州市", county = "", address = "示例路3号", postcode = "", zip_code = "", business_address = "", phone = "13800000003", identity_type = "", identity_no = "" };

            // The payload matches PushWayBill's single-entry shape, but the sender is this fixed
            // object and goods_en_name comes from the waybill.
            var param = new
            {
                sender_reference = model.Marks,
                shipping_method = model.ChannelSupplierNumber,
                tracking_no = "",
                total_weight = model.Weight,
                parcel_qty = model.QTY,
                weight_unit = "W",
                length_unit = "4",
                total_volume_weight = "",
                remark = model.Remarks,
                note = "",
                cargo_desc_cn = "",
                sender = dic,
                recipient = new
                {
                    name = model.Consignees,
                    company = "",
                    country = model.PortName,
                    province = "",
                    city = "",
                    county = "",
                    address = model.Address,
                    zip_code = model.Postcode,
                    zip_code1 = "",
                    company_id = "",
                    phone = model.Tel,
                    mobile = "",
                    airport_name = "",
                    flight_no = "",
                    doorplate = "",
                    email = "",
                    identity_type = "",
                    identity_no = "",
                },
                goods_list = new[] {
                    new
                    {
                        // goods_price uses the same per-piece division as PushWayBill. The
                        // quantity check above rejects zero first, so the division is never by
                        // zero.
                        goods_no = "",
                        goods_en_name = model.GoodsEnName,
                        goods_name = model.GoodsName != null ? model.GoodsName : "",
                        goods_pcs = model.QTY,
                        unit = "PCE",//测试环境使用PCE
                        goods_price = model.ActualDeclaredValue / model.QTY,
                        goods_value = "",
                        hs_code = "",
                        goods_weight = "",
                        goods_material = "",
                        reserved_field1 = "",
                        reserved_field2 = "",
                        reserved_field3 = "",
                        reserved_field4 = "",
                        reserved_field5 = ""
                    } }
            };

            var param1 = startParam + HttpUtility.UrlEncode(JsonConvert.SerializeObject(param));
            // The request is logged before sending, with the waybill Id, supplier code and URL. A
            // request that then fails or hangs still leaves a log record.
            logger.Info(string.Format("waybill:{0} 推送{1} url: {2} 请求报文：{3} ", wb.Id, wb.SupplierCode, url, JsonConvert.SerializeObject(param)));
            var msg1 = HttpPostData(url, param1, Encoding.UTF8, "application/x-www-form-urlencoded", null);
            // The raw response is logged before any check, so the error literal and carrier
            // rejections also appear in the log.
            logger.Info(string.Format("waybill:{0} 推送{1} url: {2} 返回报文：{3} ", wb.Id, wb.SupplierCode, url, msg1));
            if (msg1 == "错误")
            {
                result.msg = "请求接口时出现错误";
                throw new Exception(result.msg);
            }
            var createorderResult = JsonConvert.DeserializeObject<CreateorderResult>(msg1);
            if (createorderResult.success == 1)
            {

                try
                {
                    using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        var sql = @"
                                        update  T_SAL_WAYBILL 
                                        set 
                                            FTRACKNO=@TrackNo,FORDERID=@OrderId,FCHANNELHAWBCODE=@ChannelHawbCode 
                                        WHERE 
                                             FID=@Id";
                        var m = conn.Execute(sql, new { TrackNo = createorderResult.data.shipping_method_no, OrderId = createorderResult.data.order_id, ChannelHawbCode = createorderResult.data.channel_hawbcode, Id = model.Id });
                        // Zero updated rows throws inside the try; the catch below then prefixes
                        // its own message and appends this text.
                        if (m <= 0)
                        {
                            result.msg = "订单推送成功但本地更新数据失败";
                            throw new Exception(result.msg);
                        }
                        else
                        {
                            result.msg = "订单推送成功";
                            result.code = 0;
                            ret = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The re-thrown exception keeps only the inner Message text, not the original
                    // exception.
                    result.msg = "获取运单信息失败";
                    throw new Exception(result.msg + ",错误信息：" + ex.Message);
                }
            }
            else
            {
                result.code = 1;
                result.msg = createorderResult.cnmessage;
                throw new Exception(result.msg);
            }

            // Only the successful update path reaches this line, so the method returns true or
            // throws.
            return ret;
        }
    }

}
