/*
 * Queries waybills for logistics screens, pushes one waybill to a carrier's create-order endpoint,
 * and saves a POST response body to a PDF file. The two query methods move SalerId and OrderId out
 * of the search model into locals and then build a WHERE clause. The clause combines the filters
 * from CommonFunctionHelper.GetSearchFormate with the date range, keyword list, salesperson and
 * menu/supplier code, and runs through Dapper with the same model as the parameter object.
 * PushWayBill_LY reloads the waybill through GetWayBillModel and checks its required fields. It
 * then sends form-encoded JSON through HttpPostData and, on success, writes the carrier's tracking
 * number, order id and channel code back to T_SAL_WAYBILL. Both query methods change the caller's
 * model, clearing SalerId and OrderId and trimming FormNO.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using Dapper;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>  
        /// 发 Post 请求，将返回内容保存为 PDF 文件  
        /// </summary>  
        /// <param name="url">url地址</param>  
        /// <param name="data">数据</param>  
        /// <param name="encode">编码</param>  
        /// <param name="contentType">"application/json; charset=utf-8"</param>  
        /// <returns>保存的文件名</returns>  
        public static string HttpPostDataToByte(string url, string data, Encoding encode, string contentType, string pno, Dictionary<string, string> dicHeader = null)
        {
            // On success this holds the saved file name; the catch replaces it with the marker 错误,
            // the same text PushWayBill_LY checks for in a POST result.
            string result = string.Empty;

            //声明一个HttpWebRequest请求  
            byte[] byteRequest = encode.GetBytes(data);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // Headers are added before the try block, so an exception from Headers.Add reaches the
            // caller instead of turning into the 错误 marker. HttpWebRequest throws this for
            // restricted headers such as Content-Type, which must be set through its property.
            if (dicHeader != null && dicHeader.Count > 0)
            {
                foreach (var item in dicHeader)
                {
                    request.Headers.Add(item.Key, item.Value);
                }
            }
            request.Method = "POST";
            request.ContentType = contentType;
            // ContentLength must be the encoded byte count, not data.Length; in UTF-8 a
            // three-character Chinese string is nine bytes.
            request.ContentLength = byteRequest.Length;
            try
            {
                // The request body must be fully written and its stream closed before GetResponse
                // sends the request; an error status from the server surfaces from GetResponse as
                // a WebException and ends in the catch.
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(byteRequest, 0, byteRequest.Length);
                };
                using (WebResponse res = request.GetResponse())
                {
                    Stream responseStream = res.GetResponseStream();
                    // The file lands in the configured export path plus the
                    // ExportFilePath.ExportPath subfolder. FileMode.Create does not create
                    // directories, so a missing folder raises DirectoryNotFoundException and the
                    // method returns 错误.
                    string path = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string exportPath = string.Format(@"{0}\{1}", path, ExportFilePath.ExportPath);
                    // The name is pno, an underscore and a 14-digit yyyyMMddHHmmss timestamp. Two
                    // calls for the same pno within one second get the same name, and
                    // FileMode.Create overwrites the earlier file.
                    result = pno + "_" + string.Format("{0}.pdf", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    string downloadPath = string.Format(@"{0}\{1}", exportPath, result);

                    using (FileStream fs = new FileStream(downloadPath, FileMode.Create, FileAccess.Write))
                    {
                        // bufferSize starts as the buffer length and is then reused as the count
                        // from each Read. Read returns 0 only at the end of the stream, which ends
                        // the loop. The body is copied whatever its content type, so any response
                        // is saved under the .pdf name.
                        int bufferSize = 2048;
                        byte[] btBufferWritefile = new byte[bufferSize];
                        while (true)
                        {
                            bufferSize = responseStream.Read(btBufferWritefile, 0, btBufferWritefile.Length);
                            if (bufferSize > 0)
                                fs.Write(btBufferWritefile, 0, bufferSize);
                            else
                                break;
                        }
                    }
                };

            }
            catch (Exception e)
            {
                // The exception is serialized to JSON for the log before the marker result is set.
                logger.Error(MIROVIA.Services.LY.Library.StringUtils.JsonToString(e));
                result = "错误";
            }

            return result;
        }

        /// <summary>
        /// Returns the first row the given SQL produces, or null. QueryFirst throws when there are
        /// no rows, and the catch returns null, so null covers both "no row" and any connection or
        /// SQL error. PushWayBill_LY relies on this null.
        /// </summary>
        public static V_WayBillModel GetWayBillModel(string sql)
        {
            V_WayBillModel model = null;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    model = conn.QueryFirst<V_WayBillModel>(sql);
                }
                return model;
            }
            catch (Exception ex)
            {
                return model;
            }
        }

        /// <summary>
        /// Builds and runs the waybill search for a logistics menu. FormNO is required and ends up
        /// as a supplier-code filter; a missing FormNO throws. Rows come back newest Id first.
        /// </summary>
        public static List<V_WayBillModel> QueryWayBillToLogistic(V_WayBillModel v_WayBillModel, UserSession oUserSession)
        {
            List<V_WayBillModel> query = new List<V_WayBillModel>();
            try
            {
                string statusString = WayBillStatus.Shipped; //发运状态的运单
                statusString = "";
                string saler = "";
                // The salesperson id is taken off the model before GetSearchFormate and the Dapper
                // binding see it. It is applied later as its own clause that also admits
                // unassigned waybills.
                if (v_WayBillModel != null && v_WayBillModel.SalerId != null && v_WayBillModel.SalerId > 0)
                {
                    saler = v_WayBillModel.SalerId.ToString();
                    v_WayBillModel.SalerId = null;
                }
                string pushStatus = "";
                // OrderId carries a push-status text here rather than an order id. It is moved
                // into pushStatus and cleared so it does not become an OrderId condition.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.OrderId))
                {
                    pushStatus = v_WayBillModel.OrderId;
                    v_WayBillModel.OrderId = null;
                }
                // PKField takes precedence over QueryField. When it is set, only a.Id=@Id is
                // added, and @Id binds from the model's Id property at query time.
                var Formate = CommonFunctionHelper.GetSearchFormate<V_WayBillModel>(v_WayBillModel);
                string strWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(Formate.PKField)) //多条记录id查询
                {
                    strWhere += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(Formate.QueryField))
                {
                    // QueryField is appended right after the view alias "a.", so it must begin
                    // with a column of V_SAL_WayBill.
                    strWhere += " and a." + Formate.QueryField;
                }
                // BegEndDate is expected as "start - end". The two DATEDIFF tests keep rows whose
                // CreateDate day is on or after start and on or before end, both days included.
                // Text without " - " splits into one element, and the index 1 access throws.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate)) //日期查询
                {
                    var dateString = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    strWhere += string.Format(" and DATEDIFF(dd,a.CreateDate,'{0}')<=0 and DATEDIFF(dd,a.CreateDate,'{1}')>=0 ",
                        dateString[0].Replace("'", "''"), dateString[1].Replace("'", "''"));
                }
                // Keywords is a comma list of waybill numbers, and one trailing comma is dropped.
                // For example, A1,B2, becomes A1,B2, then A1','B2, and finally 'A1','B2' inside
                // a.Number in(...).
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    string _strKeywords = v_WayBillModel.Keywords;
                    if (_strKeywords.EndsWith(","))
                    {
                        _strKeywords = _strKeywords.Substring(0, _strKeywords.Length - 1);
                    }
                    _strKeywords = _strKeywords.Replace("'", "''").Replace(",", "','");
                    _strKeywords = "'" + _strKeywords + "'";

                    strWhere += string.Format(" and a.Number in({0})", _strKeywords);
                }
                if (!string.IsNullOrWhiteSpace(statusString)) //运单状态查询
                {
                    strWhere += string.Format(" and a.Status in ('{0}') ", statusString.Replace(",", "','"));
                }
                // The condition matches the given salesperson or any waybill whose SalerId is null
                // or 0.
                if (!string.IsNullOrWhiteSpace(saler)) //业务员查询
                {
                    strWhere += string.Format(" and (a.SalerId ='{0}' or isnull(a.SalerId,0)=0)", saler);
                }
                if (!string.IsNullOrWhiteSpace(saler)) //业务员查询
                {
                    strWhere += string.Format(" and (a.SalerId ='{0}' or isnull(a.SalerId,0)=0)", saler);
                }
                // For one specific login company, results are limited to the shipping method
                // number KY; oUserSession must not be null.
                if (oUserSession.LoginCompany == "Exteam")
                {
                    strWhere += $" and a.ShippingMethodNumber = 'KY' ";
                }
                // FormNO drives the supplier filter below, and the value may first lose a
                // push-status suffix.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO)) //菜单代码,用来权限控制
                {
                    // For this one menu code, the push status moved out of OrderId selects pushed
                    // waybills (non-empty OrderId) or unpushed ones. Any other status text adds no
                    // condition.
                    if (v_WayBillModel.FormNO == "myGDEX")
                    {
                        if (!string.IsNullOrWhiteSpace(pushStatus))
                        {
                            if (pushStatus == "已推送")
                                strWhere += " and isnull(a.OrderId,'') <> '' ";
                            else if (pushStatus == "未推送")
                                strWhere += string.Format(" and isnull(a.OrderId,'')=''");
                        }
                    }
                    else if (v_WayBillModel.FormNO.EndsWith("_WAIT_PUSH"))
                    {
                        // The _WAIT_PUSH suffix keeps only waybills with no OrderId and is then
                        // cut off, so ABC_WAIT_PUSH leaves ABC as the supplier code. This trimmed
                        // value stays on the caller's model.
                        strWhere += " and isnull(a.OrderId,'') = '' ";
                        var index = v_WayBillModel.FormNO.IndexOf("_WAIT_PUSH");
                        v_WayBillModel.FormNO = v_WayBillModel.FormNO.Substring(0, index);
                    }
                    else if(v_WayBillModel.FormNO.EndsWith("_DONE_PUSH"))
                    {
                        // _DONE_PUSH works the same way for waybills that already have an OrderId.
                        strWhere += " and isnull(a.OrderId,'') <> '' ";
                        var index = v_WayBillModel.FormNO.IndexOf("_DONE_PUSH");
                        v_WayBillModel.FormNO = v_WayBillModel.FormNO.Substring(0, index);
                    }
                    // The supplier code is compared on the left-joined supplier view b. Because of
                    // this, waybills without a matching supplier drop out even though the join is
                    // a left join.
                    strWhere += $" and b.SupplierCode ='{v_WayBillModel.FormNO.Replace("'", "''")}' ";
                }
                else
                {
                    throw new Exception("数据异常，必须传入物流商代码！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Supplier and port are left-joined, so a waybill with no port still appears,
                    // with PortName null.
                    string sql = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.Email
                                                ,a.PackedDate,a.DeliveryDate,CustNumer,SupplierCode,OrderId
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                where  {0}  order by a.Id desc;", strWhere);
                    // The model itself is the Dapper parameter object, so @Id and any parameters
                    // in QueryField resolve from its properties.
                    query = conn.Query<V_WayBillModel>(sql, v_WayBillModel).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return query;
        }


        /// <summary>
        /// Same search as QueryWayBillToLogistic, except FormNO is optional, there is no
        /// login-company restriction, and ActualDeclaredValue is also selected.
        /// </summary>
        public static List<V_WayBillModel> QueryWayBillToLogistic_NoFormNO(V_WayBillModel v_WayBillModel)
        {
            List<V_WayBillModel> query = new List<V_WayBillModel>();
            try
            {
                string statusString = WayBillStatus.Shipped; //发运状态的运单
                statusString = "";
                string saler = "";
                if (v_WayBillModel != null && v_WayBillModel.SalerId != null && v_WayBillModel.SalerId > 0)
                {
                    saler = v_WayBillModel.SalerId.ToString();
                    v_WayBillModel.SalerId = null;
                }
                string pushStatus = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.OrderId))
                {
                    pushStatus = v_WayBillModel.OrderId;
                    v_WayBillModel.OrderId = null;
                }
                var Formate = CommonFunctionHelper.GetSearchFormate<V_WayBillModel>(v_WayBillModel);
                string strWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(Formate.PKField)) //多条记录id查询
                {
                    strWhere += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(Formate.QueryField))
                {
                    strWhere += " and a." + Formate.QueryField;
                }
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate)) //日期查询
                {
                    var dateString = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    strWhere += string.Format(" and DATEDIFF(dd,a.CreateDate,'{0}')<=0 and DATEDIFF(dd,a.CreateDate,'{1}')>=0 ",
                        dateString[0].Replace("'", "''"), dateString[1].Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    string _strKeywords = v_WayBillModel.Keywords;
                    if (_strKeywords.EndsWith(","))
                    {
                        _strKeywords = _strKeywords.Substring(0, _strKeywords.Length - 1);
                    }
                    _strKeywords = _strKeywords.Replace("'", "''").Replace(",", "','");
                    _strKeywords = "'" + _strKeywords + "'";

                    strWhere += string.Format(" and a.Number in({0})", _strKeywords);
                }
                if (!string.IsNullOrWhiteSpace(statusString)) //运单状态查询
                {
                    strWhere += string.Format(" and a.Status in ('{0}') ", statusString.Replace(",", "','"));
                }
                if (!string.IsNullOrWhiteSpace(saler)) //业务员查询
                {
                    strWhere += string.Format(" and (a.SalerId ='{0}' or isnull(a.SalerId,0)=0)", saler);
                }
                if (!string.IsNullOrWhiteSpace(saler)) //业务员查询
                {
                    strWhere += string.Format(" and (a.SalerId ='{0}' or isnull(a.SalerId,0)=0)", saler);
                }
                // When FormNO is empty, no supplier filter is added, so the results span every
                // supplier; there is no exception branch here.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO)) //菜单代码,用来权限控制
                {
                    if (v_WayBillModel.FormNO == "myGDEX")
                    {
                        if (!string.IsNullOrWhiteSpace(pushStatus))
                        {
                            if (pushStatus == "已推送")
                                strWhere += " and isnull(a.OrderId,'') <> '' ";
                            else if (pushStatus == "未推送")
                                strWhere += string.Format(" and isnull(a.OrderId,'')=''");
                        }
                    }
                    else if (v_WayBillModel.FormNO.EndsWith("_WAIT_PUSH"))
                    {
                        strWhere += " and isnull(a.OrderId,'') = '' ";
                        var index = v_WayBillModel.FormNO.IndexOf("_WAIT_PUSH");
                        v_WayBillModel.FormNO = v_WayBillModel.FormNO.Substring(0, index);
                    }
                    else if (v_WayBillModel.FormNO.EndsWith("_DONE_PUSH"))
                    {
                        strWhere += " and isnull(a.OrderId,'') <> '' ";
                        var index = v_WayBillModel.FormNO.IndexOf("_DONE_PUSH");
                        v_WayBillModel.FormNO = v_WayBillModel.FormNO.Substring(0, index);
                    }
                    strWhere += $" and b.SupplierCode ='{v_WayBillModel.FormNO.Replace("'", "''")}' ";
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // a.ActualDeclaredValue is selected in this method's column list.
                    string sql = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks,a.ActualDeclaredValue
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.Email
                                                ,a.PackedDate,a.DeliveryDate,CustNumer,SupplierCode,OrderId
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                where  {0}  order by a.Id desc;", strWhere);
                    query = conn.Query<V_WayBillModel>(sql, v_WayBillModel).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return query;
        }

        /// <summary>
        /// 推送THE 运单信息
        /// </summary>
        /// <param name="wb"></param>
        /// <returns></returns>
        public static bool PushWayBill_LY(V_WayBillModel wb)
        {
            bool flag = false;
            // response is not returned; it only carries the message text put into each exception
            // and the success code.
            HttpResponseModel response = new HttpResponseModel();
            response.code = 1;

            // This reads the base tables with inner joins on port and channel supplier, so a
            // waybill missing either one yields no row and the method stops with the not-found
            // message. Marks combines the mark and the waybill number as mark-number.
            string pushSql = $@"
            SELECT  V.FRemarks AS PortName,C.FNUMBER AS ChannelSupplierNumber,W.FActualDeclaredValue ActualDeclaredValue,
		            W.FMARKS+'-'+W.FNUMBER AS Marks,W.FQTY AS QTY,
		            W.FCONSIGNEES AS Consignees,W.FADDRESS AS [Address],
		            W.FTEL AS Tel,W.FPostcode AS Postcode,W.FGoodsName as GoodsName,
		            W.FWEIGHT AS Weight,W.FID AS Id
            FROM 
                    T_SAL_WAYBILL W,T_BD_SupportInfo V,T_BD_CHANNEL_SUPPLIER C 
            WHERE   
                    W.FID={wb.Id} AND W.FPORTID=V.FID  AND W.FCHANNELSUPPLIERID=C.FID";

            // A null here means no matching row or a swallowed database error, since
            // GetWayBillModel catches both.
            V_WayBillModel pushedWaybill = GetWayBillModel(pushSql);

            if (pushedWaybill == null)
            {
                response.msg = "未查询到该运单信息";
                throw new Exception(response.msg);
            }

            // All missing fields are collected before one exception is thrown. If weight and phone
            // are both missing, the message reads 重量,收件人电话,为空或者不正确.
            string errmsg = "";
            if (string.IsNullOrEmpty(pushedWaybill.Marks))
            {
                errmsg += "唛头号,";
            }
            if (string.IsNullOrEmpty(pushedWaybill.ChannelSupplierNumber))
            {
                errmsg += "运输编号,";
            }
            if (pushedWaybill.Weight == 0)
            {
                errmsg += "重量,";
            }
            if (pushedWaybill.QTY == 0)
            {
                errmsg += "件数,";
            }
            if (string.IsNullOrEmpty(pushedWaybill.Consignees))
            {
                errmsg += "收货人姓名,";
            }
            if (string.IsNullOrEmpty(pushedWaybill.PortName))
            {
                errmsg += "收件人国家代码,";
            }
            if (string.IsNullOrEmpty(pushedWaybill.Address))
            {
                errmsg += "收件人地址,";
            }
            if (string.IsNullOrEmpty(pushedWaybill.Postcode))
            {
                errmsg += "收件人邮编,";
            }
            if (string.IsNullOrEmpty(pushedWaybill.Tel))
            {
                errmsg += "收件人电话,";
            }
            if (errmsg != "")
            {
                response.msg = errmsg + "为空或者不正确";
                throw new Exception(response.msg);
            }
            // The endpoint and credentials depend on wb.SupplierCode, and both stay empty for any
            // other code. The token ends in paramsJson= so that the encoded JSON becomes that form
            // field's value.
            var Url = "";
            var token = "";
            if (wb.SupplierCode == "YAMEI")
            {
                Url = WebApiUrl;
                token = $"appToken={YAMEIappToken}&appKey={YAMEIappKey}&serviceMethod={"createorder"}&paramsJson=";
            }
            else if (wb.SupplierCode == "YUNDAO")
            {
                Url = YundaoWebApiUrl;
                token = $"appToken={YundaoAppToken}&appKey={YundaoAppKey}&serviceMethod={"createorder"}&paramsJson=";
            }
            //发货人
            var sender = new 
            {
                sender = "赵先生",
                camp = "示例贸易",
                country_code = "CN",
                province = "广东省",
                city = "广州市",
                county = "",
                address = "示例区示例路1号",
                postalcode = "",
                place = "",
                email = "",
                phone = "13800000000",
                mobile = "",
                identitycardno = ""
            };

            // This alternate shipper block replaces sender when wb.CompanyName equals one specific
            // company name.
            var sender1 = new
            {
                sender = "示例物流",
                camp = "示例物流",
                country_code = "CN",
                province = "广东省",
                city = "广州市",
                county = "",
                address = "示例区示例路2号示例大厦",
                postalcode = "510000",
                place = "",
                email = "",
                phone = "13900000000",
                mobile = "",
                identitycardno = ""
            };
            //货物信息
            var items = new[]
            {
                new
                {
                    // All pieces go out as a single item line. The unit price is the declared
                    // value divided by QTY, for example 100 over 4 pieces gives 25. QTY was
                    // already checked to be nonzero, so the division only runs with a count above
                    // or below zero.
                    sku = "",
                    cnGoodsName = "enGoodsName",
                    enGoodsName = pushedWaybill.GoodsName??"", //品名英文
                    amount = pushedWaybill.QTY, // 商品数量
                    unit = "PCE",
                    unitPriceTax = pushedWaybill.ActualDeclaredValue / pushedWaybill.QTY, //单价
                    currency = "",
                    barcode = "",
                    itemNumber = "",
                    brandName = "",
                    usagePeriod = "",
                    flavor = "",
                    composition = "",
                    usage = "",
                    originAddress = ""
                }
            };

            //物流信息
            var obj = new
            {

                sendingID = pushedWaybill.Marks, //唛头
                customNumber = pushedWaybill.ChannelSupplierNumber,//运输编号
                is_event_notify = "",
                order_weight = pushedWaybill.Weight,
                order_pieces = pushedWaybill.QTY,
                transportation_method = "W",
                payment_method = "4",
                transit_id = "",
                remark = pushedWaybill.Remarks,
                hawbcode = "",
                channel_hawbcode = "",
                sender = wb.CompanyName=="志通"?sender1:sender,
                receiver = new 
                {
                    sender = pushedWaybill.Consignees,
                    camp = "",
                    country_code = pushedWaybill.PortName,
                    province = "",
                    city = "",
                    county = "",
                    address =pushedWaybill.Address,
                    postalcode = pushedWaybill.Postcode,
                    place = "",
                    email = "",
                    phone = pushedWaybill.Tel,
                    mobile = "",
                    identitycardno = "",
                    street = "",
                    doorplate = "",
                    certificate_type = "",
                    certificate_code = "",
                    tax_no = ""
                },
                order_items = items
            };

                    // The anonymous object serializes to the carrier's JSON field names as
                    // written, including the nested sender, receiver and order_items.
                    string body = JsonConvert.SerializeObject(obj);
                    // The body is URL-encoded, so characters such as & or + inside waybill
                    // text stay within the form value.
                    string json = token + HttpUtility.UrlEncode(body, Encoding.UTF8);
                    // The body is posted as application/x-www-form-urlencoded with no extra
                    // headers.
                    string resInfo = HttpPostData(Url, json, Encoding.UTF8, "application/x-www-form-urlencoded", null);
                    // Both the unencoded JSON and the raw reply are logged, whether the call
                    // succeeded or not.
                    logger.Info("PushWayBill_LY推送参数：" + body + ",返回结果" + resInfo);
                    // 错误 is the failure marker from the POST helper, so it is checked before the
                    // reply is parsed as JSON.
                    if (resInfo == "错误")
                    {
                        response.msg = "请求接口时出现错误";
                        throw new Exception(response.msg);
                    }
                    // The order counts as created only when success is 1. data then holds the
                    // tracking number, the carrier order id and the channel hawb code.
                    CreateorderResult res = JsonConvert.DeserializeObject<CreateorderResult>(resInfo);
                    if (res.success == 1)
                    {
                        try
                        {
                            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                            {
                            string sql = @"
                                        update  T_SAL_WAYBILL 
                                        set 
                                            FTRACKNO=@TrackNo,FORDERID=@OrderId,FCHANNELHAWBCODE=@ChannelHawbcode 
                                        WHERE 
                                             FID=@Id";
                            // Filling FORDERID is what later marks this waybill as pushed for the
                            // OrderId push-status filters in the query methods.
                            int upRtn = conn.Execute(sql, new
                            {
                                TrackNo = res.data.shipping_method_no,
                                OrderId = res.data.order_id,
                                ChannelHawbcode = res.data.channel_hawbcode,
                                Id = pushedWaybill.Id
                            });
                            // A zero row count throws inside the try, so it goes through the catch
                            // below and is rethrown with its message appended.
                            if (upRtn <= 0)
                            {
                                response.msg = "订单推送成功但本地更新数据失败";
                                throw new Exception(response.msg);
                            }
                            response.msg = "订单推送成功";
                            response.code = 0;
                            flag = true;
                        }
                        }
                        catch (Exception ex)
                        {
                            // Every failure in the write-back ends here, the zero-row case
                            // included, and becomes a new exception carrying the original message.
                            response.msg = "获取运单信息失败";
                            throw new Exception(response.msg + ",错误信息：" + ex.Message);
                        }
                    }
                    else
                    {
                        // Any success value other than 1 turns the carrier's Chinese message into
                        // the exception text.
                        response.code = 1;
                        response.msg = res.cnmessage;
                        throw new Exception(response.msg);
                    }

                    // The method only returns true after a successful write-back, because every
                    // failure path throws instead of returning false.
                    return flag;
        }
    }
}
