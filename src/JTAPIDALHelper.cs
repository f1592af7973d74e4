/*
 * Sends waybill data to a carrier's HTTP API and records what comes back. CreateOrder loads one
 * waybill through a stored procedure, posts it as signed JSON and writes the returned tracking
 * number back to T_SAL_WAYBILL. GetLabel posts a tracking number and saves the response bytes as a
 * PDF file in the configured label folder, and GetTrackingInfo posts a tracking query and returns
 * its event list as JSON text. All three read credentials, keys and URLs from JTAPIIdentityConfig
 * and send form fields with WebClient, and CreateOrder turns carrier error codes into readable
 * text through GetErrorMessage when it builds its exceptions.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public class JTAPIDALHelper
    {
        /// <summary>
        /// Looks up the text for a carrier error code by reading the JTErrorMessage field whose
        /// name equals the code, so the code must match a field name exactly, case included; a code
        /// matching no field yields the fixed fallback text, and a null code makes Type.GetField
        /// throw ArgumentNullException.
        /// </summary>
        private static String GetErrorMessage(String ErrorCode)
        {
            string errorMessage = string.Empty;
            MIROVIA.Services.LY.Model.JTErrorMessage jtErrorMessage = new MIROVIA.Services.LY.Model.JTErrorMessage();
            Type type = jtErrorMessage.GetType();
            FieldInfo fieldInfo = type.GetField(ErrorCode);
            if (fieldInfo != null)
            {
                // GetValue is given the instance, so both instance and static fields resolve; a
                // null field value converts to an empty string.
                errorMessage = Convert.ToString(fieldInfo.GetValue(jtErrorMessage));
            }
            else
            {
                errorMessage = "没有解析到极兔返回的信息。";
            }
            return errorMessage;
        }
        /// <summary>
        /// 极兔创建订单接口
        /// </summary>
        /// <param name="WayBillNO">运单号</param>
        /// <returns>是否成功</returns>
        public static bool CreateOrder(UserSession userSession, string WayBillNO)
        {
            // Stays false unless at least one response item reports success; a null response, an
            // unsuccessful response without responseitems, or an empty details list all return
            // false instead of throwing.
            bool Flag = false;
            try
            {
                if (string.IsNullOrWhiteSpace(WayBillNO)) throw new Exception("运单号不允许为空！");
                //读取新标准运单数据
                using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string _sql = "exec P_API_WayBillToJT @WayBillNO; ";
                    // The procedure's result is read as dynamic rows; only the first row is used,
                    // and its column names must match the properties read below.
                    List<dynamic> datalist = cn.Query(_sql, new { WayBillNO = WayBillNO }).ToList();
                    if (datalist != null && datalist.Count > 0)
                    {
                        // Each column is turned into text with ToString, so a NULL column makes
                        // the call on a null dynamic throw; Weight is parsed with
                        // Convert.ToDecimal under the current culture.
                        dynamic data = datalist[0];
                        //调用极兔建单接口
                        JTOrderModel jtOrderModel = new JTOrderModel()
                        {
                            username = JTAPIIdentityConfig.username,
                            api_key = JTAPIIdentityConfig.api_key,
                            cuscode = JTAPIIdentityConfig.cuscode,
                            orderid = data.WayBillNO.ToString(),
                            shipper_contact = data.SenderContact.ToString(),
                            shipper_name = data.SenderContact.ToString(),
                            shipper_phone = data.SenderPhone.ToString(),
                            shipper_addr = data.SenderAddr.ToString(),
                            sender_zip = data.SenderPostCode.ToString(),
                            receiver_name = data.ReceiverName.ToString(),
                            receiver_phone = data.ReceiverPhone.ToString(),
                            receiver_zip = data.ReceiverPostCode.ToString(),
                            receiver_addr = data.ReceiverAddr.ToString(),
                            qty = data.QTY.ToString(),
                            weight = Convert.ToDecimal(data.Weight.ToString()),
                            Item_name = data.GoodsName.ToString(),
                            goodsdesc = data.Remarks.ToString(),
                            goodsType = data.GoodsType.ToString(),
                            payType = data.PayType.ToString(),
                            servicetype = data.ServiceType.ToString()
                        };
                        //推送数据
                        string key = JTAPIIdentityConfig.createorder_key;
                        // The single order is wrapped in a detail list together with the
                        // create-order key, and the same key is appended again when signing.
                        JTCreateOrderModel jtCreateOrderModel = new JTCreateOrderModel();
                        jtCreateOrderModel.detail = new List<JTOrderModel>();
                        jtCreateOrderModel.detail.Add(jtOrderModel);
                        jtCreateOrderModel.key = key;
                        string jsonData = JsonConvert.SerializeObject(jtCreateOrderModel);
                        string url = JTAPIIdentityConfig.createorder_url;
                        // The signature is the helper's MD5 result of the JSON text followed by
                        // the key, then Base64 of that string's bytes; the signed JSON must be
                        // exactly the text posted as data_param, so the two cannot be changed
                        // independently.
                        string Sign = EncryDecryHelper.MD5ToLowerString(string.Format("{0}{1}", jsonData, key));
                        string stringforsign = Convert.ToBase64String(Encoding.Default.GetBytes(Sign));
                        WebClient client = new WebClient();
                        NameValueCollection postValues = new NameValueCollection();
                        postValues.Add("data_param", jsonData);
                        postValues.Add("data_sign", stringforsign);
                        // UploadValues sends the fields as a form-encoded POST and throws
                        // WebException on transport or HTTP errors.
                        byte[] byRemoteInfo = client.UploadValues(url, "POST", postValues);
                        string strRemoteInfo = Encoding.UTF8.GetString(byRemoteInfo);
                        JTCreateOrderResponseModel jtCreateOrderResponseModel = JsonConvert.DeserializeObject<JTCreateOrderResponseModel>(strRemoteInfo);
                        if (jtCreateOrderResponseModel != null)
                        {
                            // The comparison ignores case, so "True" and "TRUE" also count as
                            // success.
                            if (string.Compare(jtCreateOrderResponseModel.success, "true", true) == 0)
                            {
                                // Items are handled in order: each successful item writes its
                                // awb_no into FTRACKNO for the requested waybill, and the first
                                // failing item throws, leaving updates made by earlier items in
                                // place.
                                foreach (JTCreateOrderDetailResponseModel item in jtCreateOrderResponseModel.details)
                                {
                                    if (string.Compare(item.status, "success", true) == 0)
                                    {
                                        string TrackNO = item.awb_no;
                                        //更新新标准运单[T_SAL_WAYBILL]的物流单号[FTrackNO]字段
                                        _sql = String.Format("update T_SAL_WAYBILL set FTRACKNO=@TrackNO where FNUMBER=@WayBillNO;");
                                        cn.Execute(_sql, new { TrackNO = TrackNO, WayBillNO = WayBillNO });
                                        Flag = true;
                                    }
                                    else
                                    {
                                        throw new Exception(string.Format("运单号：{0}对接不成功，原因为：{1}.", WayBillNO, GetErrorMessage(item.reason)));
                                    }
                                }
                            }
                            else
                            {
                                JObject jo = JObject.Parse(strRemoteInfo);
                                if (jo != null)
                                {
                                    // Only the reason of the first responseitems entry is
                                    // reported; an empty array makes details[0] throw.
                                    JArray details = (JArray)jo["responseitems"];
                                    if (details != null)
                                    {
                                        string ResultMsg = "";
                                        string reason = Convert.ToString(details[0]["reason"]);
                                        ResultMsg = GetErrorMessage(reason);
                                        string _msg = string.Format("运单：{0}推送失败，失败信息为：{1}.", WayBillNO, ResultMsg);
                                        throw new Exception(_msg);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The procedure returned no rows for this waybill number.
                        throw new Exception(string.Format("运单号：{0}不存在，请核查！", WayBillNO));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Flag;
        }
        /// <summary>
        /// 极兔获取电子面单接口
        /// </summary>
        /// <param name="TrackingNO"></param>
        /// <returns></returns>
        public static string GetLabel(UserSession userSession, string TrackingNO)
        {
            string strResponseData = "";
            try
            {
                // The tracking number becomes part of a file name below, so characters a file name
                // cannot hold are refused up front, which also keeps path separators out of the
                // saved path.
                if (string.IsNullOrWhiteSpace(TrackingNO)) throw new Exception("物流单号不允许为空！");
                if (TrackingNO.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) throw new Exception(string.Format("物流单号：{0}包含非法字符，请核查！", TrackingNO));
                using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var parameter = new
                    {
                        username = JTAPIIdentityConfig.username,       // 需要打印面单的来宾账号
                        api_key = JTAPIIdentityConfig.api_key,         // 客户唯一编码（用于调用API使用）,
                        cuscode = JTAPIIdentityConfig.cuscode,         // 客户编码
                       billCodes = TrackingNO   // 运单号（一次请求不可超过30票）
                    };
                    string logisticInterface = JsonConvert.SerializeObject(parameter);
                    string url = JTAPIIdentityConfig.getlabel_url;
                    // The digest here is the helper's MD5 result of the tracking number alone,
                    // with no key and no Base64 step, unlike the other two requests.
                    string digest = EncryDecryHelper.MD5ToLowerString(TrackingNO);
                    WebClient client = new WebClient();
                    NameValueCollection postValues = new NameValueCollection();
                    postValues.Add("logistics_interface", logisticInterface);
                    postValues.Add("data_digest", digest);
                    postValues.Add("msg_type", "1");
                    // The whole response body is what gets saved as the PDF file.
                    byte[] byRemoteInfo = client.UploadValues(url, "POST", postValues);
                    string strRemoteInfo = Encoding.UTF8.GetString(byRemoteInfo);
                    // The name is the tracking number plus month, day, hour and second; for
                    // example ABC123 with MM=03, dd=03, HH=14, ss=09 gives ABC12303031409.pdf. Two
                    // requests for the same number in the same hour with the same seconds value
                    // get the same name, and File.Create then replaces the earlier file.
                    strResponseData = String.Format("{0}{1}.pdf", TrackingNO, DateTime.Now.ToString("MMddHHss"));
                    // The caller receives only the file name; the folder is always
                    // JTAPIIdentityConfig.labelpath.
                    string filepath = String.Format("{0}\\{1}", JTAPIIdentityConfig.labelpath, strResponseData);
                    using (FileStream fs = System.IO.File.Create(filepath))
                    {
                        fs.Write(byRemoteInfo, 0, byRemoteInfo.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return strResponseData;
        }
        /// <summary>
        /// 获取物流轨迹
        /// </summary>
        /// <param name="TrackingNo"></param>
        /// <returns></returns>
        public static string GetTrackingInfo(UserSession userSession, string TrackingNo)
        {
            string response = string.Empty;
            try
            {
                if (string.IsNullOrWhiteSpace(TrackingNo)) throw new Exception("物流单号不允许为空！");
                var parameter = new
                {
                    businessType = "1", // 业务类型:1:寄件 2:派件
                    lang = "2",        // 语言:1english 2中文
                    billCode = TrackingNo   //单号
                };
                string logisticInterface = JsonConvert.SerializeObject(parameter);
                string key = JTAPIIdentityConfig.gettrackinginfo_key;
                string url = JTAPIIdentityConfig.gettrackinf_url;
                // Signed the same way as CreateOrder: the helper's MD5 result of the JSON followed
                // by the tracking key, then Base64 of that string.
                string Sign = EncryDecryHelper.MD5ToLowerString(string.Format("{0}{1}", logisticInterface, key));
                string stringforsign = Convert.ToBase64String(Encoding.Default.GetBytes(Sign));
                WebClient client = new WebClient();
                NameValueCollection postValues = new NameValueCollection();
                postValues.Add("logistics_interface", logisticInterface);
                postValues.Add("data_digest", stringforsign);
                postValues.Add("msg_type", "TRACK");
                postValues.Add("eccompanyid", JTAPIIdentityConfig.eccompanyid);
                byte[] byRemoteInfo = client.UploadValues(url, "POST", postValues);
                string strRemoteInfo = Encoding.UTF8.GetString(byRemoteInfo);
                // A non-JSON body makes JObject.Parse throw; a missing responseitems or data node
                // leaves the result as an empty string.
                var jsonResult = JObject.Parse(strRemoteInfo);
                var responseitems = (JObject)jsonResult["responseitems"];
                if (responseitems != null)
                {
                    var data = (JArray)responseitems["data"];
                    if (data != null)
                    {
                        // Only the first data entry's details are returned; an empty data array
                        // makes data[0] throw, and a missing details node serializes to the text
                        // null.
                        JArray details = (JArray)data[0]["details"];
                        response = JsonConvert.SerializeObject(details);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return response;
        }
    }
}
