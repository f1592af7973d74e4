/*
 * Wraps a courier REST API for waybills. CreateOrder loads a waybill through WayBillDALHelper and
 * validates it, including a remote postcode check through QueryPostcode. It then posts a
 * one-element JSON consignment array, logs the request and the reply, and marks the local row as
 * pushed with the returned tracking number. The label methods post a comma-split list of tracking
 * numbers to the document endpoint; GetSmallLabelFile_Single goes through
 * HttpPostDataToByteSingle, which unzips the reply and returns its first PDF as Base64. Every call
 * builds its URL on the static base url and sends the same two headers, taken from the shared
 * static token and key.
 */
namespace MIROVIA.Services.LY.DAL
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Web;

    using Dapper;

    using log4net;

    using Newtonsoft.Json;

    using MIROVIA.Services.LY.Library;
    using MIROVIA.Services.LY.Model;
    public class myGDEXDALHelper
    {
        static ILog logger = LogManager.GetLogger("logger");
        /// <summary>
        /// Sent as the "ApiToken" header on every request below, together with SubscriptionKey as
        /// "Subscription-Key".
        /// </summary>
        public static string ApiToken = "YOUR_API_TOKEN";//API提供特定的ApiToken Key标头值，用于访问任何的API终端。
        public static string SubscriptionKey = "YOUR_SUBSCRIPTION_KEY";

        /// <summary>
        /// Added as the accountNo query parameter by CreateOrder and by both label methods; the
        /// status, postcode and track calls do not send it.
        /// </summary>
        public static string accountNo = "YOUR_ACCOUNT_NO"; //客户在myGDEX系统中的账号

        /// <summary>
        /// Each method appends its endpoint name to this base, so changing this public static value
        /// redirects every call.
        /// </summary>
        public static string url = "https://myopenapi.gdexpress.com/api/prime/";

        /// <summary>
        /// Either returns true or throws: every failed check, remote failure or failed local update
        /// raises an exception with a user-facing message, so callers should treat the exception
        /// text as the error.
        /// </summary>
        public static bool CreateOrder(WayBillModel wayBillModel, UserSession oUserSession)
        {
            bool blFlag = false;

            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString["accountNo"] = accountNo;

            // This local url hides the static field, so the account query string applies to this
            // call only, e.g. base + "CreateConsignment?accountNo=...".
            string url = myGDEXDALHelper.url + "CreateConsignment?" + queryString;

            // FormNO "myGDEX" restricts the logistic view to waybills routed to this courier; no
            // row means the waybill is not eligible.
            var vwaybillModel = WayBillDALHelper.QueryWayBillToLogistic(new V_WayBillModel
            {
                Id = wayBillModel.Id,
                FormNO = "myGDEX"
            }, oUserSession).FirstOrDefault();
            if (vwaybillModel == null)
            {
                throw new Exception(string.Format("请确定运单{0}不可以推送到myGDEX", wayBillModel.Id));
            }
            // "已推送" is the marker that the update below writes into FOrderId, so this blocks a
            // second push of the same waybill.
            if (!string.IsNullOrWhiteSpace(vwaybillModel.OrderId)
                && vwaybillModel.OrderId == "已推送")
            {
                throw new Exception(string.Format("请确定运单{0}已推送到myGDEX，不可重复推送", wayBillModel.Id));
            }

            // Weight is nullable; both null and non-positive values are rejected before any remote
            // call.
            if (vwaybillModel.Weight == null || vwaybillModel.Weight <= 0)
            {
                throw new Exception("运单的重量大于零才可以推送");
            }
            // All four recipient fields must be present; note this checks the view's Tel, while
            // the phone split below reads the Tel of the caller's model.
            if (string.IsNullOrWhiteSpace(vwaybillModel.Consignees)
                || string.IsNullOrWhiteSpace(vwaybillModel.Tel)
                || string.IsNullOrWhiteSpace(vwaybillModel.Address)
                || string.IsNullOrWhiteSpace(vwaybillModel.Postcode)
                )
            {
                throw new Exception("收件人地址信息不全，请补全再推送！");
            }
            if (!string.IsNullOrWhiteSpace(vwaybillModel.Postcode))
            {
                // Remote GET; a postcode the service does not recognise returns false and aborts
                // before any consignment is created.
                bool bPost = QueryPostcode(vwaybillModel.Postcode);
                if (!bPost)
                {
                    throw new Exception("收件人的地址不在服务区域内，或者邮政编码不正确！");
                }
            }


            string consigneeTelephone = "";
            string consigneeTelephone2 = "";

            if (!string.IsNullOrWhiteSpace(wayBillModel.Tel))
            {
                // "0123/0456" gives consigneeTelephone "0123" and consigneeTelephone2 "0456"; any
                // parts after a second slash are dropped.
                if (wayBillModel.Tel.Contains("/"))
                {
                    consigneeTelephone = wayBillModel.Tel.Split('/')[0].Trim();
                    consigneeTelephone2 = wayBillModel.Tel.Split('/')[1].Trim();
                }
                else
                {
                    consigneeTelephone = wayBillModel.Tel.Trim();
                }
            }
            else
            {
                throw new Exception("收件人的电话不可为空！");
            }

            // The endpoint takes an array, so a single consignment is wrapped in a one-element
            // array. pcs falls back to 1 when QTY is null, the country is fixed to Malaysia and
            // all consignor fields are sent blank.
            var trackOrderRequest = new[] {
                new {
                    shipmentType = "Parcel",
                    pcs = vwaybillModel.QTY==null?1:vwaybillModel.QTY,
                    prodDesc = "Office Document",
                    consgmntValue = vwaybillModel.ActualDeclaredValue,
                    weight = vwaybillModel.Weight,
                    codValue = 0,//COD Goods value , not more than the Parcel Value.如果送货过程要赚钱，可以将这个值写死
                    svcType = 0,// Service Type :0 = Standard 1 = Priority 2 = Express
                    packagingType = 0,
                    isInsured =false,//isInsured为false时consgmntValue可以赋值0,为true时consgmntValue须大于等于100
                    remarks = vwaybillModel.Marks,
                    consigneeName = vwaybillModel.Consignees,
                    consigneeTelephone=consigneeTelephone,
                    consigneeTelephone2=consigneeTelephone2,
                    consigneeEmail="",
                    consigneeAddress=vwaybillModel.Address,
                    consigneeAddress2="",
                    consigneeAddress3="",
                    consigneePostcode=vwaybillModel.Postcode.Trim(),
                    consigneeCity=string.IsNullOrWhiteSpace(vwaybillModel.City)?"": vwaybillModel.City,
                    consigneeState=string.IsNullOrWhiteSpace(vwaybillModel.State)?"":vwaybillModel.State,
                    consigneeCountry="Malaysia",
                    isBusinessAccount=false,
                    orderRef="",
                    consignorCompany="",
                    consignorName="",
                    isSelfCollect=false,
                    pickupType=0,
                    consignorTelephone="",
                    consignorEmail="",
                    consignorAddress="",
                    consignorAddress2="",
                    consignorAddress3="",
                    consignorCity="",
                    consignorPostcode="",
                    consignorState="",
                    consignorCountry=""
                }
            };
            string json = JsonConvert.SerializeObject(trackOrderRequest);

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("ApiToken", ApiToken);
            dic.Add("Subscription-Key", SubscriptionKey);


            string strReturn = "";
            myGDEXCreateOrderResponseModel resultObj = null;
            if (url.IndexOf("https://test.parcel-portal.example") > -1)
            {
                resultObj = new myGDEXCreateOrderResponseModel
                {
                    s = "success",
                    e = "创建运单成功",
                    r = new List<string> { "myGDEX20220316" }

                };
            }
            else
            {
                // An empty reply throws here, before anything is logged or written locally.
                strReturn = CommonFun.HttpPostData(url, json, Encoding.UTF8, "application/json", dic);
                if (string.IsNullOrWhiteSpace(strReturn))
                {
                    throw new Exception("请求myGDEX创建运单接口时出现错误");
                }
                resultObj = JsonConvert.DeserializeObject<myGDEXCreateOrderResponseModel>(strReturn);

            }

            // The connection is shared by the operation log and the tracking-number update. The
            // log is written before the status is checked, so failed pushes are recorded too, with
            // both the submitted and the returned JSON.
            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                CommonDALHelper.WriteOperateLog(new OperationLogModel
                {
                    UserId = Convert.ToInt32(wayBillModel.CreaterId),
                    BillId = wayBillModel.Id,
                    TableName = DBTableName.WAYBILL,
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = "myGDEX创建单",
                    Contents = string.Format("推送运单{0}到myGDEX", wayBillModel.Id),
                    JsonData = "提交Json:" + JsonConvert.SerializeObject(trackOrderRequest),
                    Remarks = "返回Json:" + JsonConvert.SerializeObject(resultObj)
                }, conn);
                // Only the exact status string "success" counts; any other value goes to the
                // failure branch with the remote message and raw reply.
                if (resultObj.s == "success")
                {
                    try
                    {

                        string sqlJobNo = @"
                                            update  T_SAL_WAYBILL 
                                            set 
                                                FTRACKNO=@TrackNo ,FOrderId='已推送'
                                            WHERE 
                                                 FID=@Id";


                        int count = 0;

                        // The first element of r is taken as the tracking number. Setting FOrderId
                        // to the pushed marker is what makes the duplicate check above reject
                        // later pushes.
                        count = conn.Execute(sqlJobNo, new { TrackNo = resultObj.r[0], Id = wayBillModel.Id });

                        // Zero affected rows means no local waybill matched the Id, even though
                        // the remote order now exists.
                        if (count <= 0)
                        {
                            throw new Exception("订单推送成功但本地更新数据失败");
                        }
                        blFlag = true;
                    }
                    catch (Exception ex)
                    {
                        // This catch also wraps the zero-row exception above. Its message warns
                        // against pushing again, because the remote consignment was already
                        // created and a retry would duplicate it.
                        throw new Exception("myGDEX已创建运单，但本地更新运单失败，请勿重复推送：" + ex.Message, ex);
                    }

                }
                else
                {
                    throw new Exception("推送失败，失败原因（接口返回）:" + resultObj.e + ", " + strReturn);
                }
            }
            return blFlag;
        }

        /// <summary>
        /// 获取myGDEX草地签小标, 只能支持单个获取。
        /// 此方法获取的结果byte存储为pdf时会发生报错
        /// </summary>
        /// <param name="TrackNO">字符串，用逗号隔开的面单号的集合，如S0000001A,S0000002B.其中S0000001A和S0000002B都是面单号</param>
        /// <returns></returns>
        public static string GetSmallLabelFile(string TrackNO)
        {
            HttpResponseModel resp = new HttpResponseModel();
            resp.code = 1;
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString["accountNo"] = accountNo;

            string url = myGDEXDALHelper.url + "GetConsignmentDocument?" + queryString;

            // "S1,S2" becomes ["S1","S2"] in the JSON body; an input with no comma yields a
            // one-element array.
            var trackOrderRequest = TrackNO.Split(',').ToList();
            string json = JsonConvert.SerializeObject(trackOrderRequest);

            //头信息
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("ApiToken", ApiToken);
            dic.Add("Subscription-Key", SubscriptionKey);


            string strReturn = "";
            myGDEXCreateOrderResponseModel resultObj = null;
            if (url.IndexOf("https://test.parcel-portal.example") > -1)
            {
                resultObj = new myGDEXCreateOrderResponseModel
                {
                    s = "success",
                    e = "创建运单成功",
                    r = new List<string> { }

                };
            }
            else
            {
                // The header dictionary built above is passed through unchanged, so the same token
                // and key are sent here as in every other call.
                strReturn = HttpPostHelper.HttpPostDataToByte(url, json, Encoding.UTF8, "application/json", dic);
                if (string.IsNullOrWhiteSpace(strReturn))
                {
                    resp.msg = "请求myGDEX创建运单接口时出现错误";
                    return "";
                }

            }

            return strReturn;
        }

        /// <summary>
        /// 获取myGDEX草地签小标,单个获取推荐返回byte后重命名为pdf格式即可打开
        /// </summary>
        /// <param name="TrackNO">字符串，用逗号隔开的面单号的集合，如S0000001A,S0000002B.其中S0000001A和S0000002B都是面单号</param>
        /// <returns></returns>
        public static string GetSmallLabelFile_Single(string TrackNO)
        {
            HttpResponseModel resp = new HttpResponseModel();
            resp.code = 1;
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString["accountNo"] = accountNo;

            string url = myGDEXDALHelper.url + "GetConsignmentDocument?" + queryString;

            var trackOrderRequest = TrackNO.Split(',').ToList();
            string json = JsonConvert.SerializeObject(trackOrderRequest);

            //头信息
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("ApiToken", ApiToken);
            dic.Add("Subscription-Key", SubscriptionKey);


            string strReturn = "";
            myGDEXCreateOrderResponseModel resultObj = null;
            if (url.IndexOf("https://test.parcel-portal.example") > -1)
            {
                resultObj = new myGDEXCreateOrderResponseModel
                {
                    s = "success",
                    e = "创建运单成功",
                    r = new List<string> { }

                };
            }
            else
            {
                //不采用CommonFun.HttpPostData方法，此方法获取的结果byte存储为pdf时会发生报错
                strReturn = HttpPostDataToByteSingle(url, json, Encoding.UTF8, "application/json", dic);
                if (string.IsNullOrWhiteSpace(strReturn))
                {
                    resp.msg = "请求myGDEX创建运单接口时出现错误";
                    // HttpPostDataToByteSingle already converts every exception to an empty
                    // string, so this empty check is the only failure path the caller sees.
                    return "";
                }

            }

            return strReturn;
        }


        /// <summary>
        /// 以基于HttpWebRequest类的方法（HttpPostDataToByteSingle）替代ZQ.Services.LY.Model.CommonFun类的HttpPostData方法，解决部分PDF无法打开的问题。
        /// 以此写法的方法处理后的pdf格式文件打开暂时没有发现任何问题。
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="encode"></param>
        /// <param name="contentType"></param>
        /// <param name="dicHeader"></param>
        /// <returns></returns>
        public static string HttpPostDataToByteSingle(string url, string data, Encoding encode, string contentType, Dictionary<string, string> dicHeader = null)
        {
            string result = string.Empty;
            // The body is encoded once so that ContentLength matches the exact number of bytes
            // written below.
            byte[] bs = encode.GetBytes(data);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            if (dicHeader != null && dicHeader.Count > 0)
            {
                foreach (var item in dicHeader)
                {
                    // Custom headers are added before the method and content type are set.
                    request.Headers.Add(item.Key, item.Value);
                }
            }

            request.Method = "POST";
            request.ContentType = contentType;
            request.ContentLength = bs.Length;

            try
            {
                // 写入请求数据
                using (Stream reqStream = request.GetRequestStream())
                {
                    reqStream.Write(bs, 0, bs.Length);
                }

                // 获取响应
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    // 读取响应内容到内存中
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The response is buffered in memory, and Position is reset to zero
                        // because CopyTo leaves the stream at its end, where ZipArchive would find
                        // nothing to read.
                        stream.CopyTo(ms);
                        ms.Position = 0;

                        // 解压 ZIP 并读取 PDF 文件
                        using (ZipArchive archive = new ZipArchive(ms, ZipArchiveMode.Read))
                        {
                            foreach (var entry in archive.Entries)
                            {
                                // Entry names are matched case-insensitively on the extension;
                                // non-PDF entries are skipped.
                                if (entry.FullName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                                {
                                    using (Stream pdfStream = entry.Open())
                                    using (MemoryStream pdfMemoryStream = new MemoryStream())
                                    {
                                        pdfStream.CopyTo(pdfMemoryStream);
                                        // Base64 lets the binary PDF travel as a string; callers
                                        // decode it back to bytes to get a file that opens.
                                        result = Convert.ToBase64String(pdfMemoryStream.ToArray());


                                    }
                                    break; // 找到第一个 PDF 文件后退出循环
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // HTTP errors raised by GetResponse, replies that are not ZIP data and stream
                // failures all end here: they are logged and turned into an empty result instead
                // of being rethrown.
                logger.Error("获取myGDEX面单错误：" + ex.Message, ex);
                result = string.Empty;
            }

            return result;

        }

        /// <summary>
        /// The whole pnos string becomes a single array element and is not split on commas. No
        /// accountNo is sent, and the raw reply is returned unparsed.
        /// </summary>
        public static string QueryRoutesBatch(string pnos)
        {
            string url = myGDEXDALHelper.url + "GetLastShipmentStatus";

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("ApiToken", ApiToken);
            dic.Add("Subscription-Key", SubscriptionKey);

            var trackOrderRequest = new[] { pnos };
            string json = JsonConvert.SerializeObject(trackOrderRequest);

            return CommonFun.HttpPostData(url, json, Encoding.UTF8, "application/json", dic);
        }

        /// <summary>
        /// 查询邮编是否在服务区域内
        /// </summary>
        /// <param name="PostCode"></param>
        /// <returns></returns>
        public static bool QueryPostcode(string PostCode)
        {
            bool blFlag = false;

            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString["postcode"] = PostCode;

            // The postcode goes into the path, e.g. base + "GetPostCodeLocation/50000"; the
            // query-string collection built above is not used in this URL.
            string url = myGDEXDALHelper.url + "GetPostCodeLocation/" + PostCode;

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("ApiToken", ApiToken);
            dic.Add("Subscription-Key", SubscriptionKey);

            string strReturn = HttpPostHelper.HttpGet(url, "application/json", dic);

            var Obj = JsonConvert.DeserializeObject<myGDEXGetPostCodeResponseModel>(strReturn);



            // Only a reply whose status is exactly "success" yields true; anything else yields
            // false.
            if (Obj.s == "success")
            {
                blFlag = true;
            }

            return blFlag;
        }


        /// <summary>
        /// 查询轨迹
        /// </summary>
        /// <param name="TrackNO"></param>
        /// <returns></returns>
        public static myGDEXTrackResponseModel QueryMyGDEXTrack(string TrackNO)
        {
            bool blFlag = false;

            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString["consignmentNumber"] = TrackNO;

            // The tracking number is passed as a URL-encoded consignmentNumber query parameter of
            // a GET request.
            string url = myGDEXDALHelper.url + "GetShipmentStatusDetail?" + queryString;

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("ApiToken", ApiToken);
            dic.Add("Subscription-Key", SubscriptionKey);

            string strReturn = HttpPostHelper.HttpGet(url, "application/json", dic);
            // The raw reply is logged before parsing, so it is kept even when deserialization
            // fails.
            logger.Info("查询myGDEX轨迹返回：" + strReturn);
            var Obj = JsonConvert.DeserializeObject<myGDEXTrackResponseModel>(strReturn);
            if (Obj.s == "success")
            {
                blFlag = true;
            }

            // The parsed reply is returned whatever its status, so callers must check s themselves
            // before reading tracking details.
            return Obj;
        }
    }
}
