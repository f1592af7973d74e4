/*
 * Turns logistics push records into WeChat notifications and, for one company code, into queued
 * emails. AddPushMessage and AddAllPushMessage store a push record in T_BD_PUSHMESSAGE, or forward
 * it over HTTP to a tracking service. QueryAppletMessage reads up to 500 stored rows, each joined
 * with its company's push settings: template ids, app id and secret, and base URL.
 * PushWeChatSubscriptionMessage and NewPushWeChatSubscriptionMessage pick a template and a page
 * link from Status and CompanyName, post to WeChat, and write the outcome back into Status,
 * PushCount and sometimes Remarks. RemovePushMessage and UpdatePushMessage then archive, delete or
 * count rows inside transactions. The two template senders expect access_token to be set on the
 * model already, and GetGzhAccessToken can supply one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Configuration;
using System.Net.Mail;
using Dapper;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;


namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Every member is static and nothing is held per instance. The static configuration values and
    /// company-name arrays are shared by all calls, and no shown method writes to them after
    /// initialisation.
    /// </summary>
    public class AppletMessageDALHelper
    {
        /// <summary>
        /// A single log4net logger named "logger" serves every method here. It records request
        /// payloads, WeChat replies and the operator session.
        /// </summary>
        private static log4net.ILog logger = log4net.LogManager.GetLogger("logger");
        /// <summary>
        /// Read once, when the type is first used, so a later change to the config file is not seen
        /// until the process restarts. A missing key becomes "". Only PushAppletMessage uses it.
        /// </summary>
        private static string WxAppID = ConfigurationManager.AppSettings["WxAppID"] == null ? "" : ConfigurationManager.AppSettings["WxAppID"].ToString();
        /// <summary>
        /// Read the same way as WxAppID, once per process, with "" when the key is absent. It is
        /// passed only to WxCode.GetAccessToken in PushAppletMessage.
        /// </summary>
        private static string WxSecret = ConfigurationManager.AppSettings["WxSecret"] == null ? "" : ConfigurationManager.AppSettings["WxSecret"].ToString();


        #region 推送订阅消息
        /// <summary>
        /// 推送微信消息
        /// </summary>
        /// <param name="appletMessageModel"></param>
        public static void PushAppletMessage(AppletMessageModel appletMessageModel)
        {

            // A fresh token is fetched from the configured app credentials on every call, and it
            // overwrites whatever access_token the caller set. The send URL and the request body
            // below both carry this token.
            appletMessageModel.access_token = WxCode.GetAccessToken(WxAppID, WxSecret);
            // Slashes are turned into dashes before parsing, so both separator styles are
            // accepted. The parsed value is written back in the current culture's default DateTime
            // format, and an unparsable value throws FormatException out of this method.
            appletMessageModel.OperationDate = Convert.ToDateTime(appletMessageModel.OperationDate.Replace('/', '-')).ToString();
            // The token travels in the query string of the WeChat subscribe-message send endpoint.
            // The body goes separately as JSON.
            string url = "https://api.weixin.qq.com/cgi-bin/message/subscribe/send?access_token=" + appletMessageModel.access_token;
            string contentType = "application/json";
            var data = default(dynamic);
            // The four templateId strings are compared exactly, including case. Any other value
            // leaves data null, so nothing is sent.
            if (appletMessageModel.templateId == "PAYMENT_TEMPLATE_ID")
            {
                data = Paymentdata(appletMessageModel);
            }
            else if (appletMessageModel.templateId == "WAREHOUSING_TEMPLATE_ID")
            {
                data = Warehousingdata(appletMessageModel);
            }
            else if (appletMessageModel.templateId == "SHIPMENT_TEMPLATE_ID")
            {
                data = Shipmentdata(appletMessageModel);
            }
            else if (appletMessageModel.templateId == "SIGN_TEMPLATE_ID")
            {
                data = Signdata(appletMessageModel);
            }
            // With no matching template, the method returns quietly. Nothing is posted, the row is
            // not archived, and no exception is raised.
            if (data == null)
            {
            }
            else
            {
                // AppletMessagedata wraps the template fields with touser, template_id and a fixed
                // jump link before serialisation.
                string api2RequestData = JsonConvert.SerializeObject(AppletMessagedata(appletMessageModel, data));//使用第三部分的JsonConvert方法序列化你的数据成标准的json数据格式 

                // Posts the JSON as UTF-8. If the HTTP helper throws, the exception leaves the
                // method before the row is archived.
                string returnMessageJSON = CommonFun.HttpPostData(url, api2RequestData, Encoding.UTF8, contentType);

                JObject o = JsonConvert.DeserializeObject<JObject>(returnMessageJSON);

                // WeChat replies with an errcode, and 0 means success. It is kept as a string, so
                // a reply without errcode leaves Status null.
                appletMessageModel.Status = o.Value<string>("errcode");

                // The row is archived and deleted whatever errcode came back. The archived row's
                // FSTATUS receives this errcode through the @Status parameter.
                RemovePushMessage(appletMessageModel);
            }
        }

        /// <summary>
        /// Builds the outer request object. Json.NET serialises the anonymous type's property names
        /// as the JSON keys, so the names must match what the WeChat endpoint expects.
        /// </summary>
        private static dynamic AppletMessagedata(AppletMessageModel appletMessageModel, dynamic TypeData)
        {
            var data = new
            {
                access_token = appletMessageModel.access_token,
                touser = appletMessageModel.openid,
                template_id = appletMessageModel.templateId,
                url = "https://m.portal.example/#/",
                data = TypeData
            };
            return data;
        }

        /// <summary>
        /// Builds the data block for the payment template from OrderId, Freight and OperationDate.
        /// </summary>
        private static dynamic Paymentdata(AppletMessageModel appletMessageModel)
        {

            // OperationDate was already normalised by PushAppletMessage, so this second slash
            // replacement and parse repeats work on a value in culture format.
            DateTime dtOperationDate = Convert.ToDateTime(appletMessageModel.OperationDate.Replace('/', '-'));
            // Freight goes through Convert.ToDecimal and the current culture, then gets the 元
            // suffix. For example, 12.5 gives "12.5元", and a null value converts to 0, giving
            // "0元".
            var data = new
            {
                character_string10 = new { value = appletMessageModel.OrderId },
                amount15 = new { value = Convert.ToDecimal(appletMessageModel.Freight).ToString() + "元" },
                date14 = new { value = (dtOperationDate).ToString() }
            };
            return data;
        }

        /// <summary>
        /// Builds the stored-parcel template block. The tracking number, time and Remarks fill its
        /// three keys.
        /// </summary>
        private static dynamic Warehousingdata(AppletMessageModel appletMessageModel)
        {
            // The local variable is named character_string4 but holds ExpressNO. The value is sent
            // under the key character_string2.
            string character_string4 = appletMessageModel.ExpressNO;
            DateTime dtOperationDate = Convert.ToDateTime(appletMessageModel.OperationDate.Replace('/', '-'));
            var data = new
            {
                character_string2 = new { value = character_string4 },
                date6 = new { value = (dtOperationDate).ToString() },
                thing8 = new { value = appletMessageModel.Remarks },
            };
            return data;
        }
        /// <summary>
        /// Builds the shipment template block. Here the time value is a DateTime rather than a
        /// string.
        /// </summary>
        private static dynamic Shipmentdata(AppletMessageModel appletMessageModel)
        {
            var data = new
            {
                time4 = new { value = Convert.ToDateTime(appletMessageModel.OperationDate) },
                character_string6 = new { value = appletMessageModel.OrderId },
                thing5 = new { value = appletMessageModel.Remarks }
            };

            return data;
        }
        /// <summary>
        /// Builds the signed-for template block. Like Shipmentdata, it sends the time as a
        /// DateTime, so it serialises in ISO 8601 form.
        /// </summary>
        private static dynamic Signdata(AppletMessageModel appletMessageModel)
        {
            var data = new
            {
                time2 = new { value = Convert.ToDateTime(appletMessageModel.OperationDate) },
                character_string3 = new { value = appletMessageModel.OrderId },
                thing5 = new { value = appletMessageModel.Remarks },
            };
            return data;
        }
        #endregion

        #region 发送邮件
        #region SendMail
        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="sendEmailInfo"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool SendMail(SendEmailInfo sendEmailInfo, ref string msg)
        {
            // The method either returns true or throws. Every failure passes through the catch,
            // which sets msg and rethrows, so false is never returned.
            try
            {
                string host = System.Configuration.ConfigurationManager.AppSettings["GMailHost"];
                // int.Parse throws if the port setting is missing or not a whole number. The catch
                // below records that message in msg.
                int port = int.Parse(System.Configuration.ConfigurationManager.AppSettings["GMailPort"]);
                var username = System.Configuration.ConfigurationManager.AppSettings["GMailUser"];
                var password = System.Configuration.ConfigurationManager.AppSettings["GMailPassword"];

                // This is the default display name for the sender. The switch replaces it for one
                // company code, and that name appears beside the configured account address in
                // From.
                string replyName = "物流通知 Express message";
                switch (sendEmailInfo.ComapnyName)
                {
                    case "ST":
                        replyName = "Bluebay Logistics";
                        break;
                }

                // Both checks run after the SMTP settings are read and before any message object
                // is built. Missing settings are therefore reported before a missing recipient or
                // body.
                if (string.IsNullOrEmpty(sendEmailInfo.Email))
                {
                    throw new Exception("请传入接收者邮箱");
                }
                if (string.IsNullOrEmpty(sendEmailInfo.Content))
                {
                    throw new Exception("请传入邮件内容");
                }

                // The body is sent as HTML. Subject and body are both encoded as UTF-8 so the
                // Chinese text survives.
                System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage();
                message.From = new System.Net.Mail.MailAddress(username, replyName);
                // Only one recipient is added. An address that MailAddress cannot parse throws
                // FormatException here and ends up in msg.
                message.To.Add(sendEmailInfo.Email);
                message.Subject = sendEmailInfo.Subject;
                message.Body = sendEmailInfo.Content;
                message.IsBodyHtml = true;
                message.BodyEncoding = System.Text.Encoding.UTF8;
                message.SubjectEncoding = System.Text.Encoding.UTF8;

                // The connection uses SSL and the configured account instead of the process
                // identity. Send blocks until the server accepts the message or throws.
                System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient(host, port);
                smtp.EnableSsl = true;
                smtp.UseDefaultCredentials = false;
                smtp.Credentials = new System.Net.NetworkCredential(username, password);
                smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtp.Send(message);

                msg = "成功";
                return true;
            }
            catch (Exception ex)
            {
                // If there is no inner exception, the ?. yields null, which concatenation treats
                // as empty. The message then ends with the full-width comma, for example "Failure
                // sending mail.，".
                msg = ex.Message + "，" + ex.InnerException?.Message;
                throw ex;
            }
        }
        #endregion
        #endregion

        #region 添加微信推送消息
        /// <summary>
        /// 添加推送消息
        /// </summary>
        /// <param name="appletMessageModel"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool AddPushMessage(AppletMessageModel appletMessageModel, UserSession userSession)
        {
            // This stays false unless an insert completes or the tracking service answers with
            // code "0".
            bool result = false;

            // LoginCompany is normalised to "" before the company tests below; a null session
            // (a caller without a login) is left as it is.
            if (userSession != null && string.IsNullOrWhiteSpace(userSession.LoginCompany))
            {
                userSession.LoginCompany = "";
            }
            // The operator session and the full model are logged as JSON before any branch runs. A
            // null session is logged as whatever StringUtils.JsonToString produces for null.
            logger.Info($"推送消息{DateTime.Now.ToString()}操作人信息{StringUtils.JsonToString(userSession)}添加推送消息参数：{StringUtils.JsonToString(appletMessageModel)}");
            // jalvera writes directly into the local T_BD_PUSHMESSAGE. The next branch writes the
            // same row shape into DATACENTER.dbo.T_BD_PUSHMESSAGE. Every other company is
            // forwarded over HTTP to the tracking service.
            if (userSession != null && userSession.LoginCompany == "jalvera")
            {
                try
                {
                    // ClientId and Email are cleared on the caller's own object before the insert,
                    // so they never reach the row. The caller also sees them null afterwards.
                    appletMessageModel.ClientId = null;
                    if (!string.IsNullOrWhiteSpace(appletMessageModel.Email))
                    {
                        appletMessageModel.Email = null;
                    }

                    // GetSearchFormate supplies the column list and values clause spliced into the
                    // SQL. A null result stops the insert with an exception.
                    var data = CommonFunctionHelper.GetSearchFormate(appletMessageModel);
                    if (data == null) throw new Exception("插入内容不能为空！");

                    // No explicit Open is needed. Dapper opens a closed connection for the command
                    // and closes it again, and this insert runs without a transaction.
                    using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // The field and value fragments are interpolated into the statement text.
                        // The model itself is the Dapper parameter object, so any @names in the
                        // values clause bind to its properties.
                        string sql = $@"insert T_BD_PUSHMESSAGE {data.InsertField}
                                                                 values {data.InsertValue};SELECT SCOPE_IDENTITY();";
                        var identity = conn.Execute(sql, appletMessageModel);
                        logger.Info("插入推送消息成功");
                        result = true;
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the HTTP branch, both database branches let failures escape to the
                    // caller instead of returning false.
                    throw ex;
                }
            }
            else if (userSession != null && new[] { "obmedor", "dalsalix", "ELROREL" }.Contains(userSession.LoginCompany))
            {
                try
                {
                    // The preparation matches the first branch step for step. Only the target
                    // table differs.
                    appletMessageModel.ClientId = null;
                    if (!string.IsNullOrWhiteSpace(appletMessageModel.Email))
                    {
                        appletMessageModel.Email = null;
                    }

                    var data = CommonFunctionHelper.GetSearchFormate(appletMessageModel);
                    if (data == null) throw new Exception("插入内容不能为空！");

                    using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // The three-part name targets the dbo schema of the DATACENTER database
                        // through the same connection string. That database must be reachable on
                        // the same server.
                        string sql = $@"insert DATACENTER.dbo.T_BD_PUSHMESSAGE {data.InsertField}
                                                                 values {data.InsertValue};SELECT SCOPE_IDENTITY();";
                        var identity = conn.Execute(sql, appletMessageModel);
                        logger.Info("插入推送消息成功");
                        result = true;
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                try
                {
                    // A null session also lands here. Its LoginCompany reads as null, neither
                    // company test matches, and the model keeps its own CompanyName.
                    logger.Info($@"轨迹成功{DateTime.Now.ToString()}添加轨迹22：{StringUtils.JsonToString(appletMessageModel)}");
                    // The tracking service receives the addPushMessagedata subset of the model,
                    // not the full object.
                    string url = "https://api.tracking.example/api/Track/AddAllPushMessage";
                    string contentType = "application/json;charset=utf-8";
                    // Only norrevo and 飞鸟 take the login company as the company name.
                    if (new[] { "norrevo", "飞鸟" }.Contains(userSession?.LoginCompany))
                    {
                        appletMessageModel.CompanyName = userSession.LoginCompany;
                    }
                    else if (userSession?.LoginCompany == "东马")
                    {
                        // For this login company, CompanyName is replaced unless it already equals
                        // the code the email step checks. Messages carrying that code therefore
                        // still reach the email step.
                        if (appletMessageModel.CompanyName != "ST")
                        {
                            appletMessageModel.CompanyName = userSession.LoginCompany;
                        }
                    }
                    logger.Info("推送日志的公司信息" + appletMessageModel.CompanyName);
                    // The request is built only after the CompanyName adjustments above, so the
                    // service sees the adjusted name.
                    var data = addPushMessagedata(appletMessageModel);
                    string api2RequestData = JsonConvert.SerializeObject(data);//使用第三部分的JsonConvert方法序列化你的数据成标准的json数据格式 
                    // If the post or the JSON parse throws, the bare catch at the end swallows it.
                    // The method then returns false and the email step is skipped.
                    string returnMessageJSON = CommonFun.HttpPostData(url, api2RequestData, Encoding.UTF8, contentType);
                    // The reply is parsed here, but its code is examined only after the email
                    // step. An email can therefore be queued even when the service reports
                    // failure.
                    JObject o = JsonConvert.DeserializeObject<JObject>(returnMessageJSON);
                    logger.Info($@"推送成功{DateTime.Now.ToString()}参数返回：{returnMessageJSON}");

                    // 当公司为ST时，额外生成邮件通知包裹状态
                    if (appletMessageModel.CompanyName == "ST")
                    {
                        // The email step opens its own connection and runs only for the company
                        // code in the condition above, whether or not the tracking service
                        // accepted the message.
                        using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                        {
                            string Emailbody = "";
                            string EmailSubject = "";

                            // 从数据库查询openid对应的email
                            string email = conn.QueryFirstOrDefault<string>(@"
                            SELECT TOP 1 FEMAIL
                            FROM T_BD_CUSTOMER
                            WHERE FOPENID = @OpenId", new { appletMessageModel.openid });
                            // The email comes from one customer row whose FOPENID matches. No
                            // match gives null, which overwrites any Email the model carried and
                            // skips the email entirely.
                            appletMessageModel.Email = email;


                            // IsValidEmail rejects anything MailAddress cannot parse exactly. A
                            // malformed stored address therefore produces no email row rather than
                            // an error.
                            if (!string.IsNullOrEmpty(appletMessageModel.Email) && IsValidEmail(appletMessageModel.Email))
                            {
                                // ExpressNO, OrderId, Remarks, Volume and Weight are HTML-encoded
                                // before being placed in the HTML body. Characters such as < and &
                                // then display as text instead of markup.
                                string htmlExpressNO = WebUtility.HtmlEncode(appletMessageModel.ExpressNO);
                                string htmlOrderId = WebUtility.HtmlEncode(appletMessageModel.OrderId);
                                string htmlRemarks = WebUtility.HtmlEncode(appletMessageModel.Remarks);
                                string htmlVolume = WebUtility.HtmlEncode(appletMessageModel.Volume);
                                string htmlWeight = WebUtility.HtmlEncode(appletMessageModel.Weight);
                                // Only the four statuses below build a body. Any other Status
                                // leaves Emailbody empty, and nothing is inserted.
                                switch (appletMessageModel.Status)
                                {
                                    case "已入库":
                                        // The bilingual body stamps the current server time, not
                                        // OperationDate. Volume and Weight get unit suffixes
                                        // appended in the text.
                                        Emailbody = $@"
                                              <div style='font-family:Arial,Microsoft YaHei;font-size:14px;line-height:1.8;'>
                                                  <p>
                                                      PackageNO: {htmlExpressNO}.<br/>
                                                      Status: Has been stored<br/>
                                                      Time: {DateTime.Now:yyyy-MM-dd HH:mm:ss}<br/>
                                                      Volume: {htmlVolume}m³<br/>
                                                      Weight: {htmlWeight}kg<br/>
                                                      Remarks: {htmlRemarks}<br/>
                                                      Thank you for using Bluebay Logistics.
                                                  </p>

                                                  <hr style='border:none;border-top:1px solid #ddd;margin:15px 0;' />

                                                  <p>
                                                      包裹：{htmlExpressNO} <br/>
                                                      状态：已入库 <br/>
                                                      时间：{DateTime.Now:yyyy-MM-dd HH:mm:ss}<br/>
                                                      体积：{htmlVolume}m³<br/>
                                                      重量：{htmlWeight}kg<br/>
                                                      备注：{htmlRemarks}<br/>
                                                      感谢使用 Bluebay Logistics
                                                  </p>
                                              </div>";
                                        EmailSubject= $"包裹已入库 Package Stored";
                                        break;

                                    // For pending payment, the order number shown is ExpressNO,
                                    // not OrderId. Freight is written with its default ToString,
                                    // so a null freight appears blank.
                                    case "待付款":
                                        Emailbody = $@"
                                                  <div style='font-family:Arial,Microsoft YaHei;font-size:14px;line-height:1.8;'>
                                                      <p>
                                                          OrderNo: {htmlExpressNO}.<br/>
                                                          Status: Pending payment.<br/>
                                                          Time: {DateTime.Now:yyyy-MM-dd HH:mm:ss}<br/>
                                                          Freight: {appletMessageModel.Freight}<br/>
                                                          Remarks: {htmlRemarks}<br/>
                                                          Thank you for using Bluebay Logistics.
                                                      </p>

                                                      <hr style='border:none;border-top:1px solid #ddd;margin:15px 0;' />

                                                      <p>
                                                          订单：{htmlExpressNO} <br/>
                                                          状态：待付款.<br/>
                                                          时间：{DateTime.Now:yyyy-MM-dd HH:mm:ss}<br/>
                                                          费用：{appletMessageModel.Freight}<br/>
                                                          备注：{htmlRemarks}<br/>
                                                          感谢使用 Bluebay Logistics
                                                      </p>
                                                  </div>";
                                        EmailSubject= $"待付款  Pending payment";
                                    break;

                                    case "待自提":
                                        // The pickup email shows ExpressNO followed by "···",
                                        // Remarks under the address label and Weight under the
                                        // piece-count label. Callers must fill those fields
                                        // accordingly.
                                        Emailbody = $@"
                                                  <div style='font-family:Arial,Microsoft YaHei;font-size:14px;line-height:1.8;'>
                                                      <p>
                                                          OrderNo: {htmlExpressNO + "···"}.<br/>
                                                          Status: {"待自提 Ready for self-pickup "}.<br/>
                                                          Time: {DateTime.Now:yyyy-MM-dd HH:mm:ss}<br/>
                                                          Address: {htmlRemarks}<br/>
                                                          QTY: {htmlWeight}<br/>
                                                          Thank you for using Bluebay Logistics.
                                                      </p>

                                                      <hr style='border:none;border-top:1px solid #ddd;margin:15px 0;' />

                                                      <p>
                                                          订单：{htmlExpressNO + "···"} <br/>
                                                          状态：{"待自提 Ready for self-pickup " }.<br/>
                                                          时间：{DateTime.Now:yyyy-MM-dd HH:mm:ss}<br/>
                                                          地点：{htmlRemarks}<br/>
                                                          件数：{htmlWeight}<br/>
                                                          感谢使用 Bluebay Logistics
                                                      </p>
                                                  </div>";
                                        EmailSubject= $"待自提 Ready for self-pickup ";
                                    break;

                                    // 已审核情况处理
                                    case "已审核":
                                        // The approved-bill email shows OrderId as the bill
                                        // number, with Freight and Remarks below it.
                                        Emailbody = $@"
                                                  <div style='font-family:Arial,Microsoft YaHei;font-size:14px;line-height:1.8;'>
                                                      <p>
                                                          BillNo: {htmlOrderId}.<br/>
                                                          Status: Payment approved.<br/>
                                                          Time: {DateTime.Now:yyyy-MM-dd HH:mm:ss}<br/>
                                                          Freight: {appletMessageModel.Freight}<br/>
                                                          Remarks: {htmlRemarks}<br/>
                                                          Thank you for using Bluebay Logistics.
                                                      </p>

                                                      <hr style='border:none;border-top:1px solid #ddd;margin:15px 0;' />

                                                      <p>
                                                          账单号：{htmlOrderId} <br/>
                                                          状态：已审核.<br/>
                                                          时间：{DateTime.Now:yyyy-MM-dd HH:mm:ss}<br/>
                                                          费用：{appletMessageModel.Freight}<br/>
                                                          备注：{htmlRemarks}<br/>
                                                          感谢使用 Bluebay Logistics
                                                      </p>
                                                  </div>";
                                        EmailSubject= $"账单已审核 Payment approved ";
                                    break;
                                }

                                // The guard is needed because Emailbody stays "" for statuses with
                                // no case. No row is written for them.
                                if (!string.IsNullOrWhiteSpace(Emailbody))
                                {
                                    // The queued row starts with both counters at 0, and
                                    // FCREATEDATA takes the database server's clock via GETDATE().
                                    string sql = @"
                                        INSERT INTO dbo.T_SAL_EMAIL_PUSH
                                        (
                                            FCONTENT,  FCREATEDATA, FSUBJECT, FPUSHCOUNT, FSUCCESSCOUNT, FEMAIL,FCOMPANY
                                        )
                                        VALUES
                                        (
                                            @FCONTENT, GETDATE(), @FSUBJECT, 0, 0, @FEMAIL,@CompanyName
                                        )";
                                    // FEMAIL uses the address looked up above. FCOMPANY uses the
                                    // model's CompanyName after any replacement made earlier in
                                    // this branch.
                                    conn.Execute(sql, new { FCONTENT = Emailbody,FSUBJECT= EmailSubject, FEMAIL= email, CompanyName= appletMessageModel.CompanyName});
                                }
                            }
                        }
                    }

                    // Value<string> turns a JSON number 0 into "0", so numeric and string codes
                    // both count. A missing or non-zero code leaves result false.
                    if (!string.IsNullOrWhiteSpace(o.Value<string>("code")) && o.Value<string>("code") == "0")
                    {
                        result = true;
                    }
                }
                catch (Exception)
                {
                }
            }

            // In the HTTP branch, any exception from the post, the parse or the email insert ends
            // here as false. The two database branches throw instead.
            return result;
        }
        /// <summary>
        /// 校验邮箱格式是否正确
        /// </summary>
        /// <param name="email">邮箱格式</param>
        /// <returns></returns>
        private static bool IsValidEmail(string email)
        {

            // Validation is done by letting MailAddress parse the input. A parse failure of any
            // kind, including null or empty input, is caught and reported as false.
            try
            {
                // 使用 .NET 内置的 MailAddress 类来验证邮箱格式
                MailAddress mailAddress = new MailAddress(email);

                // An input with a display name before an angle-bracketed address parses
                // successfully. Its Address part is not the whole input, though, so it is still
                // rejected. Only a bare address passes.
                return mailAddress.Address == email;
            }
            catch
            {
                return false;
            }
        }

        private static dynamic addPushMessagedata(AppletMessageModel appletMessageModel)
        {
            // Copies thirteen fields into the request for the tracking service. Email, ClientId,
            // Id and access_token are not among them.
            var data = new
            {
                Token = appletMessageModel.Token,
                CompanyName = appletMessageModel.CompanyName,
                ExpressNO = appletMessageModel.ExpressNO,
                Freight = appletMessageModel.Freight,
                Status = appletMessageModel.Status,
                openid = appletMessageModel.openid,
                OrderId = appletMessageModel.OrderId,
                OperationDate = appletMessageModel.OperationDate,
                Remarks = appletMessageModel.Remarks,
                Marks = appletMessageModel.Marks,
                Weight = appletMessageModel.Weight,
                Volume = appletMessageModel.Volume,
                templateId = appletMessageModel.templateId
            };
            return data;
        }
        /// <summary>
        /// 添加全部推送新消息
        /// </summary>
        /// <param name="appletMessageModel"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool AddAllPushMessage(AppletMessageModel appletMessageModel)
        {
            bool result = false;
            IDbTransaction trans = null;

            try
            {
                // This makes the same preparation as AddPushMessage's first branch. It always
                // targets the local T_BD_PUSHMESSAGE and ignores the session.
                appletMessageModel.ClientId = null;
                if (!string.IsNullOrWhiteSpace(appletMessageModel.Email))
                {
                    appletMessageModel.Email = null;
                }

                var data = CommonFunctionHelper.GetSearchFormate(appletMessageModel);
                if (data == null) throw new Exception("插入内容不能为空！");

                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // BeginTransaction needs an open connection, and Dapper does not open one on
                    // its behalf here, so the explicit Open is required.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // If Execute throws before Commit, disposing the connection at the end of the
                    // using block rolls back the uncommitted transaction.
                    trans = conn.BeginTransaction();
                    string sql = $@"insert T_BD_PUSHMESSAGE {data.InsertField}
                                                                values {data.InsertValue};SELECT SCOPE_IDENTITY();";
                    var identity = conn.Execute(sql, appletMessageModel, trans);
                    trans.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }
        #endregion



        #region 查询推送消息
        public static List<AppletMessageModel> QueryAppletMessage(AppletMessageModel appletMessageModel)
        {
            List<AppletMessageModel> appletMessageModels = new List<AppletMessageModel>();
            try
            {
                // The same model serves as both the filter source and the Dapper parameter object
                // for the query.
                var data = CommonFunctionHelper.GetSearchFormate(appletMessageModel);
                string strWhere = " 1=1 ";
                // When a primary key is present, only the Id filter applies and QueryField is
                // ignored, so a lookup by Id returns at most that row.
                if (!string.IsNullOrWhiteSpace(data.PKField))
                {
                    strWhere += $" and a.FId=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(data.QueryField))
                {
                    // Each "and " gains the a.F prefix, and the first condition gets it from the
                    // concatenation on the next line. For example, "X=@X and Y=@Y" becomes " and
                    // a.FX=@X and a.FY=@Y".
                    data.QueryField = data.QueryField.Replace("and ", "and a.F");
                    strWhere += " and a.F" + data.QueryField;
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The left join supplies each company's template ids, app id, secret and base
                    // URL. Their aliases are the properties that the push methods read for
                    // templates and links. Rows with no settings row get nulls there. Results are
                    // the 500 newest by FOPERATIONDATE.
                    string sql = $@"select top 500 a.FID as Id, FACCESSTOKEN AS access_token, FOPENID as openid ,FTEMPLATEID templateId,FORDERID OrderId,
                                                FEXPRESSNO ExpressNO,FFREIGHT Freight,FOPERATIONDATE AS OperationDate,FREMARKS Remarks, 
                                                FMARKS Marks,FWEIGHT Weight,FVOLUME Volume,FPUSHCOUNT PushCount,FSTATUS as Status
                                                ,b.FCOMPANYNAME CompanyName,b.FSTATUSTEMPLATEID as StatusTemplateId,b.FINSTOCKTEMPLATEID as InStockTemplateId,b.FReminderTemplate ReminderTemplate,
                                                b.FAUDITTEMPLATEID as AuditTemplateId,b.FOFFLINETEMPLATEID as OfflineTemplateId,b.FAPPID as Appid,b.FAPPSECRET as AppSecret,b.FUrl as Url
                                                from T_BD_PUSHMESSAGE a left join T_BD_MESSAGEPUSHINFO b on a.FCOMPANYNAME=b.FCOMPANYNAME
                                                                where   {strWhere} order by a.FOPERATIONDATE desc,a.FCOMPANYNAME  ;";

                    // Dapper maps columns to properties by alias name. @Id and any names inside
                    // QueryField bind to the model's properties of the same name.
                    appletMessageModels = conn.Query<AppletMessageModel>(sql, appletMessageModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return appletMessageModels;
        }
        #endregion




        #region  删除推送消息
        public static bool RemovePushMessage(AppletMessageModel appletMessageModel)
        {
            bool result = false;
            IDbTransaction trans = null;
            try
            {
                // Fails fast before any connection is opened.
                if (appletMessageModel == null)
                    throw new Exception("传入的参数不允许为空！");
                // The row is copied into T_BD_PUSHCOMPLETE with this push's status and then
                // removed from T_BD_PUSHMESSAGE, both inside one transaction.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();
                    // Unlike the list overload, FSTATUS in the archive comes from @Status. The
                    // archived row therefore records this push's outcome instead of the stored
                    // status.
                    string sql = @"insert T_BD_PUSHCOMPLETE (FID,FACCESSTOKEN,FOPENID,FTEMPLATEID,FORDERID,FEXPRESSNO,FOPERATIONDATE,FFREIGHT,FREMARKS,FSTATUS,FMARKS,FWEIGHT,FVOLUME,FPUSHCOUNT,FCOMPANYNAME)
            select FID,FACCESSTOKEN,FOPENID,FTEMPLATEID,FORDERID,FEXPRESSNO,FOPERATIONDATE,FFREIGHT,FREMARKS,@Status,FMARKS,FWEIGHT,FVOLUME,FPUSHCOUNT,FCOMPANYNAME from T_BD_PUSHMESSAGE where FID=@Id;";
                    // If no row has that Id, the insert copies nothing and the delete removes
                    // nothing. The method still returns true.
                    conn.Execute(sql, appletMessageModel, trans);
                    var identity = conn.Execute(@"delete T_BD_PUSHMESSAGE  where FID=@Id;", new
                    {
                        Id = appletMessageModel.Id
                    }, trans);
                    // The copy and the delete commit together. If either throws, the connection's
                    // disposal rolls both back, so a row is never both archived and kept or lost
                    // from both tables.
                    trans.Commit();
                    result = true;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }


            return result;
        }



        /// <summary>
        /// 删除推送消息
        /// </summary>
        /// <param name="appletMessageModel"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool RemovePushMessage(List<AppletMessageModel> appletMessageModel)
        {
            bool result = false;
            IDbTransaction trans = null;
            try
            {
                // An empty list passes this check. Dapper then runs each statement zero times, and
                // the method returns true.
                if (appletMessageModel == null)
                    throw new Exception("传入的参数不允许为空！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();
                    // Passing a list makes Dapper execute the statement once per element, binding
                    // each element's Id. This overload keeps the stored FSTATUS.
                    var identity = conn.Execute(@"insert T_BD_PUSHCOMPLETE (FID,FACCESSTOKEN,FOPENID,FTEMPLATEID,FORDERID,FEXPRESSNO,FOPERATIONDATE,FFREIGHT,FREMARKS,FSTATUS,FMARKS,FWEIGHT,FVOLUME,FPUSHCOUNT,FCOMPANYNAME)
            select FID,FACCESSTOKEN,FOPENID,FTEMPLATEID,FORDERID,FEXPRESSNO,FOPERATIONDATE,FFREIGHT,FREMARKS,FSTATUS,FMARKS,FWEIGHT,FVOLUME,FPUSHCOUNT,FCOMPANYNAME from T_BD_PUSHMESSAGE where FID=@Id;", appletMessageModel, trans);

                    // The delete also runs once per element inside the same transaction, so every
                    // archived row is removed in the same commit.
                    var identity2 = conn.Execute(@"delete T_BD_PUSHMESSAGE  where FID=@Id;", appletMessageModel, trans);

                    List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
                    CommonDALHelper.WriteOperateLog(operationLogModels, conn, trans);

                    trans.Commit();
                    result = true;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }


            return result;
        }
        #endregion

        #region  更新推送消息
        public static bool UpdatePushMessage(List<AppletMessageModel> appletMessageModel)
        {
            bool result = false;
            IDbTransaction trans = null;
            try
            {
                if (appletMessageModel == null)
                    throw new Exception("传入的参数不允许为空！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();

                    // Dapper runs this once per list element. isnull makes the first increment
                    // start from zero: a null FPUSHCOUNT plus PushCount 1 gives 1, and a stored 2
                    // plus 3 gives 5.
                    string sql = "update T_BD_PUSHMESSAGE set FPUSHCOUNT=isnull(FPUSHCOUNT,0)+@PushCount,FTEMPLATEID=@Status  where FID=@Id;";
                    var identity = conn.Execute(sql, appletMessageModel, trans);
                    List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
                    foreach (var item in appletMessageModel)
                    {
                        long orderId = 0;
                        // Only the first of several comma-separated order ids is parsed. A value
                        // that is missing or not a whole number leaves orderId at 0.
                        if (item.OrderId != null && item.OrderId.Contains(","))
                        {
                            long.TryParse(item.OrderId.Split(',')[0], out orderId);
                        }
                        else
                        {
                            long.TryParse(item.OrderId, out orderId);
                        }

                    }
                    CommonDALHelper.WriteOperateLog(operationLogModels, conn, trans);
                    // The count updates and the operation-log write commit together, or none of
                    // them do.
                    trans.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion


        #region 微信公众号推送的接口   01
        /// <summary>
        /// 推送微信公众号
        /// </summary>
        /// <param name="appletMessageModel"></param>
        /// <returns></returns>
        public static AppletMessageModel PushWeChatSubscriptionMessage(AppletMessageModel appletMessageModel)
        {

            // A blank token stops the push before any HTTP call. The model is marked as failed,
            // logged, and recorded in the operation log.
            if (string.IsNullOrWhiteSpace(appletMessageModel.access_token))
            {
                appletMessageModel.Status = "access_token获取失败";
                appletMessageModel.PushCount = 1;
                logger.Info(string.Format("推送失败：{0}", JsonConvert.SerializeObject(appletMessageModel)));
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A blank CustomerId gives UserId 0. Otherwise it must parse as an Int32, so
                    // "15" gives 15 and a non-numeric value throws FormatException out of the
                    // method.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = Convert.ToInt64(string.IsNullOrWhiteSpace(appletMessageModel.CustomerId) ? 0 : Convert.ToInt32(appletMessageModel.CustomerId)),
                        BillId = appletMessageModel.Id,
                        TableName = DBTableName.PushMessage,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.AddPushMessage,
                        Contents = $"{appletMessageModel.CompanyName}推送失败",
                        JsonData = JsonConvert.SerializeObject(appletMessageModel),
                        Remarks = "",
                    }, conn);
                }
                return appletMessageModel;
            }
            // This is the WeChat template-message endpoint. The token goes in the query string.
            string url = "https://api.weixin.qq.com/cgi-bin/message/template/send?access_token=" + appletMessageModel.access_token;//接口地址 
            string contentType = "application/json";

            var data = default(dynamic);
            // The link starts as the company's base Url, from the FUrl alias in
            // QueryAppletMessage. Most branches then append a page path to it.
            string url_w = appletMessageModel.Url;

            // These five statuses share StatusTemplateId and Statusdata. 运单轨迹 gets no page suffix,
            // so its link stays the bare base Url.
            if (appletMessageModel.Status == "待付款" || appletMessageModel.Status == "已出货" || appletMessageModel.Status == "运单轨迹" || appletMessageModel.Status == "轨迹" || appletMessageModel.Status == "补差价")
            {
                appletMessageModel.templateId = appletMessageModel.StatusTemplateId;
                data = Statusdata(appletMessageModel);
                if (appletMessageModel.Status == "待付款")
                {
                    url_w = url_w + "/pages/orders/index?activeType=3";
                }
                else if (appletMessageModel.Status == "已出货")
                {
                    url_w = url_w + "/pages/orders/index?activeType=4";
                }
                else if (appletMessageModel.Status == "轨迹")
                {
                    url_w = url_w + "/pages/orders/index?activeType=0";
                }
                else if (appletMessageModel.Status == "补差价")
                {
                    url_w = url_w + "/pages/createOrer/createOrer";
                }
            }
            else if (appletMessageModel.Status == "已入库")
            {
                // A stored parcel uses the company's InStockTemplateId and links to the parcel
                // list page.
                appletMessageModel.templateId = appletMessageModel.InStockTemplateId;
                data = WeChatWarehousingdata(appletMessageModel);
                url_w = url_w + "/pages/MyExpress/MyExpress";
            }
            else if (appletMessageModel.Status == "已审核")
            {
                // An approved payment uses AuditTemplateId and links to the recharge-records page.
                appletMessageModel.templateId = appletMessageModel.AuditTemplateId;
                data = Paydata(appletMessageModel);
                url_w = url_w + "/pages/Finance/RechargeRecords";
            }
            else if (appletMessageModel.Status == "手动")
            {
                // For a manual push, ExpressNO is appended to the base Url as the page path, so
                // callers put a path in ExpressNO.
                appletMessageModel.templateId = appletMessageModel.ReminderTemplate;
                data = ReminderPushdata(appletMessageModel);
                url_w = url_w + appletMessageModel.ExpressNO;
            }
            else if (appletMessageModel.Status == "超时未取")
            {
                // This branch and the next three keep the templateId already on the model. The
                // caller must therefore set it for these statuses.
                appletMessageModel.templateId = appletMessageModel.templateId;
                data = DeliveryOverTimeNotice(appletMessageModel);
                url_w = url_w + "/pages/Delivery/NotCollected";
            }
            else if (appletMessageModel.Status == "未付款")
            {
                appletMessageModel.templateId = appletMessageModel.templateId;
                data = needPaydata(appletMessageModel);
                url_w = url_w + "/pages/orders/invoice_payment_list";
            }
            else if (appletMessageModel.Status == "中转通知")
            {
                appletMessageModel.templateId = appletMessageModel.templateId;
                data = ArrivePortdata(appletMessageModel);
                url_w = url_w + "/pages/orders/index?activeType=4";
            }
            else if (appletMessageModel.Status == "运费过高")
            {
                appletMessageModel.templateId = appletMessageModel.templateId;
                data = AbnormalNotice(appletMessageModel);
                url_w = url_w + "/pages/package/list?key=unpaid";
            }
            else if (appletMessageModel.Status == "离线")
            {
                // The offline reply uses OfflineTemplateId and adds no page suffix, so the link is
                // the bare base Url.
                appletMessageModel.templateId = appletMessageModel.OfflineTemplateId;
                data = OfflinePushdata(appletMessageModel);
            }
            else if (appletMessageModel.Status == "待自提")
            {
                // Pickup notices log the whole model before sending. A page path is appended only
                // for the company code tested below, and other companies keep the base Url.
                logger.Info("推送待自提信息，json：" + JsonConvert.SerializeObject(appletMessageModel));
                appletMessageModel.templateId = appletMessageModel.templateId;
                data = DZTPushdata(appletMessageModel);
                if (appletMessageModel.CompanyName == "ST")
                {
                    url_w = url_w + "/pages/Delivery/NotCollected";
                }
            }
            // data is null only when Status matched no branch. Every builder used above returns an
            // object, so a recognised status always reaches the send.
            if (data == null)
            {
                appletMessageModel.Status = "templateId不正确";
                appletMessageModel.PushCount = 3;
                return appletMessageModel;
            }
            else
            {
                // The request carries the link in the page field, built by WeChatSubscriptiondata.
                string api2RequestData = JsonConvert.SerializeObject(WeChatSubscriptiondata(appletMessageModel, data, url_w));//使用第三部分的JsonConvert方法序列化你的数据成标准的json数据格式 

                string returnMessageJSON = CommonFun.HttpPostData(url, api2RequestData, Encoding.UTF8, contentType);
                JObject o = JsonConvert.DeserializeObject<JObject>(returnMessageJSON);
                logger.Info("微信推送结果：" + returnMessageJSON);
                // On success, Status becomes "0". On failure, PushCount is set to 1 and Status
                // holds WeChat's errcode. The logging line below runs in both cases.
                if (o.Value<string>("errcode") == "0")
                {
                    appletMessageModel.Status = "0";
                }
                else
                {
                    appletMessageModel.PushCount = 1;
                    appletMessageModel.Status = o.Value<string>("errcode");
                }
                logger.Info(string.Format("推送成功：{0}推送测试", api2RequestData));
                return appletMessageModel;
            }
        }
        /// <summary>
        /// Builds the template-message body for companies whose link goes in the page field.
        /// NewPushWeChatSubscriptionMessage also uses it for companies listed in pCompanyName.
        /// </summary>
        private static dynamic WeChatSubscriptiondata(AppletMessageModel appletMessageModel, dynamic TypeData, string url_w)
        {
            var data = new
            {
                access_token = appletMessageModel.access_token,
                touser = appletMessageModel.openid,
                template_id = appletMessageModel.templateId,
                page = url_w,
                data = TypeData
            };
            return data;
        }
        #endregion
        /// <summary>
        /// 微信小程序接口通知
        /// </summary>
        /// <param name="appletMessageModel"></param>
        /// <returns></returns>
        public static AppletMessageModel NewPushWeChatSubscriptionMessage(AppletMessageModel appletMessageModel)
        {


            #region 微信小程序推送的接口   全部支持JSON传递

            // The client list is rebuilt on every call. Each entry pairs a company name with its
            // AppID and, optionally, its own page URLs.
            List<Applet> applets = new List<Applet>();
            Applet applet;

            applet = new Applet();
            applet.Name = "dravovia";
            applet.AppID = "WX_APPID_01";
            applets.Add(applet);
            applet = new Applet();
            applet.Name = "jaldetec";
            applet.AppID = "WX_APPID_02";
            applets.Add(applet);

            applet = new Applet();
            applet.Name = "elvaren";
            applet.AppID = "WX_APPID_03";
            applets.Add(applet);

            applet = new Applet();
            applet.Name = "calvitro";
            applet.AppID = "WX_APPID_04";
            applets.Add(applet);

            applet = new Applet();
            applet.Name = "dallanor";
            applet.AppID = "WX_APPID_05";
            applets.Add(applet);

            applet = new Applet();
            applet.Name = "tormelix";
            applet.AppID = "WX_APPID_06";
            applets.Add(applet);
            applet = new Applet();
            applet.Name = "正奇欧美";
            applet.AppID = "WX_APPID_07";
            applets.Add(applet);

            // This entry overrides YRKUrl only. Its other links take the defaults applied after
            // the match below.
            applet = new Applet();
            applet.Name = "garlelia";
            applet.AppID = "WX_APPID_08";
            applet.YRKUrl = "pages/Order/Order";
            applets.Add(applet);

            applet = new Applet();
            applet.Name = "大管家";
            applet.AppID = "WX_APPID_09";
            applets.Add(applet);
            applet = new Applet();
            applet.Name = "tortario";
            applet.AppID = "WX_APPID_10";
            applets.Add(applet);
            applet = new Applet();
            applet.Name = "evladex";
            applet.AppID = "WX_APPID_10";
            applets.Add(applet);
            applet = new Applet();
            applet.Name = "jalveria";
            applet.AppID = "WX_APPID_11";
            applets.Add(applet);
            applet = new Applet();
            applet.Name = "symelia";
            applet.AppID = "WX_APPID_12";
            applets.Add(applet);
            applet = new Applet();
            applet.Name = "ellania";
            applet.AppID = "WX_APPID_13";
            applets.Add(applet);
            applet = new Applet();
            applet.Name = "CYVIMEX";
            applet.AppID = "WX_APPID_14";
            applets.Add(applet);
            applet = new Applet();
            applet.Name = "norrevo";
            applet.AppID = "WX_APPID_15";
            applets.Add(applet);
            applet = new Applet();
            applet.Name = "elnelor";
            applet.AppID = "WX_APPID_16";
            // This entry supplies its own DFKUrl, YSHUrl and YCHUrl. DTHUrl and YRKUrl fall back
            // to the defaults.
            applet.DFKUrl = "pages/Order/Order?TabType=2";
            applet.YSHUrl = "pages/Order/Order?TabType=0";
            applet.YCHUrl = "pages/Order/Order?TabType=3";
            applets.Add(applet);

            applet = new Applet();
            applet.Name = "melrolin";
            applet.AppID = "WX_APPID_17";
            applets.Add(applet);

            applet = new Applet();
            applet.Name = "talbetor";
            applet.AppID = "WX_APPID_18";
            applets.Add(applet);

            applet = new Applet();
            applet.Name = "飞鸟";
            applet.AppID = "WX_APPID_19";
            applets.Add(applet);





            applet = new Applet();
            applet.Name = "lannenia";
            applet.AppID = "WX_APPID_20";
            // This entry sets all four of YRKUrl, DTHUrl, YCHUrl and YFYUrl. It is the only entry
            // that fills YFYUrl, which has no default.
            applet.YRKUrl = "pages/MyExpress/MyExpress?activeType=2";
            applet.DTHUrl = "pages/MyExpress/MyExpress?activeType=4";
            applet.YCHUrl = "pages/MyExpress/MyExpress?activeType=5";
            applet.YFYUrl = "pages/MyExpress/MyExpress?activeType=3";
            applets.Add(applet);

            applet = new Applet();
            applet.Name = "zennetec";
            applet.AppID = "WX_APPID_21";
            applet.DFKUrl = "pages/Order/Order?TabType=2";
            applet.YSHUrl = "pages/Order/Order?TabType=0";
            applet.YCHUrl = "pages/Order/Order?TabType=3";
            applets.Add(applet);

            applet = new Applet();
            applet.Name = "gartemex";
            applet.AppID = "WX_APPID_22";
            // These links are absolute URLs rather than page paths. They are used as given in
            // pagepath or page, so they are passed through unchanged.
            applet.DFKUrl = "https://tenant1.h5.example/pages/orders/index?activeType=3";
            applet.YRKUrl = "https://tenant1.h5.example/pages/MyExpress/MyExpress?activeType=2";
            applet.YSHUrl = "https://tenant1.h5.example/pages/Finance/RechargeRecords";
            applet.YCHUrl = "https://tenant1.h5.example/pages/orders/index?activeType=4";
            applets.Add(applet);

            applet = new Applet();
            applet.Name = "obrevex";
            applet.AppID = "WX_APPID_23";
            applet.DFKUrl = "https://tenant2.h5.example/pages/orders/index?activeType=3";
            applet.YRKUrl = "https://tenant2.h5.example/pages/MyExpress/MyExpress?activeType=2";
            applet.YSHUrl = "https://tenant2.h5.example/pages/Finance/RechargeRecords";
            applet.YCHUrl = "https://tenant2.h5.example/pages/orders/index?activeType=4";
            applets.Add(applet);
            applet = new Applet();
            applet.Name = "ELROREL";
            applet.AppID = "WX_APPID_24";
            applet.DFKUrl = "https://tenant3.h5.example/pages/orders/index?activeType=3";
            applet.YRKUrl = "https://tenant3.h5.example/pages/orders/index?activeType=2";
            applet.YSHUrl = "https://tenant3.h5.example/pages/Finance/RechargeRecords";
            applet.YCHUrl = "https://tenant3.h5.example/pages/orders/index?activeType=4";
            applets.Add(applet);
            applet = new Applet();
            applet.Name = "welmetia";
            applet.AppID = "WX_APPID_25";
            applet.DFKUrl = "https://tenant4.h5.example/pages/orders/index?activeType=3";
            applet.YRKUrl = "https://tenant4.h5.example/pages/MyExpress/MyExpress?activeType=2";
            applet.YSHUrl = "https://tenant4.h5.example/pages/Finance/RechargeRecords";
            applet.YCHUrl = "https://tenant4.h5.example/pages/orders/index?activeType=4";
            applets.Add(applet);
            applet = new Applet();
            applet.Name = "elnovel";
            applet.AppID = "WX_APPID_26";
            applet.DFKUrl = "https://tenant5.h5.example/pages/orders/index?activeType=3";
            applet.YRKUrl = "https://tenant5.h5.example/pages/MyExpress/MyExpress?activeType=2";
            applet.YSHUrl = "https://tenant5.h5.example/pages/Finance/RechargeRecords";
            applet.YCHUrl = "https://tenant5.h5.example/pages/orders/index?activeType=4";
            applets.Add(applet);
            applet = new Applet();
            applet.Name = "jalvitec";
            applet.AppID = "WX_APPID_27";
            applet.DFKUrl = "https://tenant6.h5.example/pages/orders/index?activeType=3";
            applet.YRKUrl = "https://tenant6.h5.example/pages/MyExpress/MyExpress?activeType=2";
            applet.YSHUrl = "https://tenant6.h5.example/pages/Finance/RechargeRecords";
            applet.YCHUrl = "https://tenant6.h5.example/pages/orders/index?activeType=4";
            applets.Add(applet);

            applet = new Applet();
            applet.Name = "telrarix";
            applet.AppID = "WX_APPID_28";
            // This entry supplies all five URL fields, so no defaults apply to it.
            applet.DFKUrl = "pages/package/list?key=unpaid";
            applet.YRKUrl = "pages/package/list?key=in_stock";
            applet.YSHUrl = "pages/package/list?key=signed";
            applet.YCHUrl = "pages/package/list?key=shipped";
            applet.DTHUrl = "pages/package/list?key=delivery";
            applets.Add(applet);
            // Only the first entry whose Name equals CompanyName is used. When no entry matches,
            // selectApplet and applet stay empty for this call.
            Applet selectApplet = new Applet();
            // The fresh object is separate from the list entries, so the defaults filled in below
            // never modify the entries themselves.
            applet = new Applet();
            for (int i = 0; i < applets.Count; i++)
            {
                if (applets[i].Name == appletMessageModel.CompanyName)
                {
                    // applet is a fresh object for this call. Its URL fields take the matched
                    // client's URLs, or the defaults where the client left one blank. Every branch
                    // below reads its page link from applet, not from selectApplet.
                    selectApplet = applets[i];
                    // Each default applies only when the matched client left that URL blank. For
                    // example, elnelor sets DFKUrl to "pages/Order/Order?TabType=2", so its
                    // pending-payment link stays TabType=2. A client with no DFKUrl gets
                    // TabType=4.
                    applet.DFKUrl = string.IsNullOrWhiteSpace(selectApplet.DFKUrl) ? "pages/Order/Order?TabType=4" : selectApplet.DFKUrl;
                    applet.YRKUrl = string.IsNullOrWhiteSpace(selectApplet.YRKUrl) ? "pages/index/MyPackage?TabType=2" : selectApplet.YRKUrl;
                    applet.YSHUrl = string.IsNullOrWhiteSpace(selectApplet.YSHUrl) ? "pages/Order/Order?TabType=3" : selectApplet.YSHUrl;
                    applet.YCHUrl = string.IsNullOrWhiteSpace(selectApplet.YCHUrl) ? "pages/Order/Order?TabType=0" : selectApplet.YCHUrl;
                    applet.DTHUrl = string.IsNullOrWhiteSpace(selectApplet.DTHUrl) ? "pages/Order/Order?TabType=0" : selectApplet.DTHUrl;
                    // YFYUrl is copied without a default, so it stays blank for any matched client
                    // that did not set it.
                    applet.YFYUrl = selectApplet.YFYUrl;

                    break;
                }
            }
            #endregion

            // Unlike PushWeChatSubscriptionMessage, a missing token here is only logged. No
            // operation-log row is written.
            if (string.IsNullOrWhiteSpace(appletMessageModel.access_token))
            {
                appletMessageModel.Status = "access_token获取失败";
                appletMessageModel.PushCount = 1;
                logger.Info(string.Format("推送失败：{0}", JsonConvert.SerializeObject(appletMessageModel)));
                return appletMessageModel;
            }
            string url = "https://api.weixin.qq.com/cgi-bin/message/template/send?access_token=" + appletMessageModel.access_token;
            // Any semicolon in the URL, such as one trailing the token value, is stripped before
            // posting.
            url = url.Replace(";", "");
            string url允许log = url;//接口地址 
            string contentType = "application/json";

            var data = default(dynamic);
            // Most branches below replace this with a URL field from applet. The branches that use
            // += append a path to the model's base Url instead.
            string url_w = appletMessageModel.Url;
            #region 统一后台的推送设置
            if (appletMessageModel.Status == "待付款")
            {
                // StatusTemplateId must be non-null, because Trim is called on it below. A null id
                // throws NullReferenceException, which this method does not catch.
                var template_id = appletMessageModel.StatusTemplateId;
                // telrarix pushes its pending-payment notice keyed by tracking number, using the
                // model's own templateId.
                if (appletMessageModel.CompanyName == "telrarix")
                {
                    appletMessageModel.OrderId = appletMessageModel.ExpressNO;
                    template_id = appletMessageModel.templateId;
                }
                appletMessageModel.templateId = template_id.Trim();
                data = WaitPaidData(appletMessageModel);
                // The pending-payment link comes from DFKUrl. An unmatched company leaves it null.
                url_w = applet.DFKUrl;
                if (appletMessageModel.CompanyName == "大管家")
                {
                    // For the company named in this test, the link points to the order-detail page
                    // for this OrderId instead of the list page.
                    url_w = "pages/Order/OrderDetail?FID=" + appletMessageModel.OrderId;
                }

            }
            else if (appletMessageModel.Status == "已入库")
            {
                var template_id = appletMessageModel.InStockTemplateId;
                appletMessageModel.templateId = template_id.Trim();
                data = NewWarehousingdata(appletMessageModel);
                url_w = applet.YRKUrl;
                if (appletMessageModel.CompanyName == "大管家")
                {
                    // With the default YRKUrl "pages/index/MyPackage?TabType=2" and ExpressNO
                    // "X1", the link becomes "pages/index/MyPackage?TabType=2&ExpressNO=X1".
                    url_w += "&ExpressNO=" + appletMessageModel.ExpressNO;
                }

            }
            else if (appletMessageModel.Status == "入国内仓库" && appletMessageModel.CompanyName == "telrarix")
            {
                // This branch and the company-specific ones that follow take the id from the
                // model's own templateId. Each also tests CompanyName, so the same Status from
                // another company matches nothing and fails as NewTemplateId不正确.
                var template_id = appletMessageModel.templateId;
                appletMessageModel.templateId = template_id.Trim();
                data = NewWarehousingdata(appletMessageModel);
                url_w = applet.YRKUrl;
            }
            else if (appletMessageModel.Status == "发运" && appletMessageModel.CompanyName == "telrarix")
            {
                var template_id = appletMessageModel.templateId;
                appletMessageModel.templateId = template_id.Trim();
                data = NewStatusPushdata_IVY(appletMessageModel);
                url_w = applet.YCHUrl;

            }
            else if (appletMessageModel.Status == "站点已收货" && appletMessageModel.CompanyName == "telrarix")
            {
                var template_id = appletMessageModel.templateId;
                appletMessageModel.templateId = template_id.Trim();
                data = HaiWaiWarehousing_IVY(appletMessageModel);
                url_w = applet.DTHUrl;

            }
            else if (appletMessageModel.Status == "派送中" && appletMessageModel.CompanyName == "telrarix")
            {
                var template_id = appletMessageModel.templateId;
                appletMessageModel.templateId = template_id.Trim();
                data = ToDeliveryStatusUp_IVY(appletMessageModel);
                url_w = applet.DTHUrl;

            }
            else if (appletMessageModel.Status == "已签收" && appletMessageModel.CompanyName == "telrarix")
            {
                var template_id = appletMessageModel.templateId;
                appletMessageModel.templateId = template_id.Trim();
                data = ToSignFor_IVY(appletMessageModel);
                url_w = applet.YSHUrl;
            }
            else if (appletMessageModel.Status == "运费过高" && appletMessageModel.CompanyName == "telrarix")
            {
                appletMessageModel.templateId = appletMessageModel.templateId;
                data = AbnormalNotice(appletMessageModel);
                // This appends to the base Url, so "B" becomes "B/pages/package/list?key=unpaid".
                // The model's templateId is used unchanged and not trimmed.
                url_w += "/pages/package/list?key=unpaid";
            }
            else if (appletMessageModel.Status == "体积重超标" && appletMessageModel.CompanyName == "telrarix")
            {
                appletMessageModel.templateId = appletMessageModel.templateId;
                data = AbnormalNotice(appletMessageModel);
                url_w += "/pages/package/list?key=in_stock";
            }
            else if (appletMessageModel.Status == "已审核")
            {
                var template_id = appletMessageModel.AuditTemplateId;
                appletMessageModel.templateId = template_id.Trim();
                // PaidDataNew picks its field keys from the wCompanyName and cCompanyName lists.
                // It returns an empty object for companies in neither list.
                data = PaidDataNew(appletMessageModel);
                url_w = applet.YSHUrl;
            }
            else if (appletMessageModel.Status == "手动")
            {
                appletMessageModel.templateId = appletMessageModel.ReminderTemplate;
                data = ReminderPushdata(appletMessageModel);
                // For manual pushes, the whole page path is taken from ExpressNO, rather than
                // appended to the base Url as the older method does.
                url_w = appletMessageModel.ExpressNO;
            }
            else if (appletMessageModel.Status == "已出货")
            {
                // In this flow a shipped notice uses OfflineTemplateId, not StatusTemplateId.
                var template_id = appletMessageModel.OfflineTemplateId;
                appletMessageModel.templateId = template_id.Trim();
                data = NewStatusPushdata(appletMessageModel);
                url_w = applet.YCHUrl;
                if (appletMessageModel.CompanyName == "大管家")
                {
                    url_w = "pages/Order/OrderDetail?FID=" + appletMessageModel.OrderId;
                }
            }
            else if (appletMessageModel.Status == "YDDT")
            {
                // YDDT applies to every company, uses ReminderTemplate, and links to DTHUrl.
                var template_id = appletMessageModel.ReminderTemplate;
                appletMessageModel.templateId = template_id.Trim();
                data = ToBePickedUp(appletMessageModel);
                url_w = applet.DTHUrl;
            }
            else if (appletMessageModel.Status == "YJPS" && appletMessageModel.CompanyName == "elnelor")
            {
                var template_id = appletMessageModel.templateId;
                appletMessageModel.templateId = template_id.Trim();
                data = ToDeliveryStatusUp(appletMessageModel);
                url_w = applet.YCHUrl;

            }
            else if (appletMessageModel.Status == "PSWC" && appletMessageModel.CompanyName == "elnelor")
            {
                var template_id = appletMessageModel.templateId;
                appletMessageModel.templateId = template_id.Trim();
                data = ToDeliveryOKUp(appletMessageModel);
                url_w = applet.YCHUrl;
            }
            else if (appletMessageModel.Status == "入仓" && appletMessageModel.CompanyName == "lannenia")
            {
                var template_id = appletMessageModel.templateId;
                appletMessageModel.templateId = template_id.Trim();
                data = ToWarehousing_Sly(appletMessageModel);
                // Remarks chooses the link. One exact text sends it to DTHUrl, and anything else
                // goes to YRKUrl.
                if (appletMessageModel.Remarks == "思莱远国外仓库")
                {
                    url_w = applet.DTHUrl;
                }
                else
                {
                    url_w = applet.YRKUrl;
                }
            }
            else if ((appletMessageModel.Status == "签收" || appletMessageModel.Status == WayBillStatus.SignFor) && (appletMessageModel.CompanyName == "lannenia" || appletMessageModel.CompanyName == "ELROREL"))
            {
                // Either the literal status or WayBillStatus.SignFor matches, but only for the two
                // companies named in the condition.
                var template_id = appletMessageModel.templateId;
                appletMessageModel.templateId = template_id.Trim();
                data = ToSignFor_Sly(appletMessageModel);
                url_w = applet.YCHUrl;
            }
            else if (appletMessageModel.Status == "发运" && appletMessageModel.CompanyName == "lannenia")
            {
                var template_id = appletMessageModel.templateId;
                appletMessageModel.templateId = template_id.Trim();
                data = ToScanShipping_Sly(appletMessageModel);
                // YFYUrl has no default, so this branch relies on the matched entry having set it.
                url_w = applet.YFYUrl;
            }
            else if (appletMessageModel.Status == "天之城问题件")
            {
                var template_id = appletMessageModel.templateId;
                appletMessageModel.templateId = template_id.Trim();
                // No link is chosen here, so the link stays the model's base Url.
                data = ToErrorOrder(appletMessageModel);
            }

            #endregion

            // data is null when no branch matched, or when an openid-gated builder found no
            // openid. The list-based builders return an empty object instead, so their pushes are
            // still sent.
            if (data == null)
            {
                appletMessageModel.Status = "NewTemplateId不正确";
                appletMessageModel.Remarks = "NewTemplateId不正确";
                appletMessageModel.PushCount = 3;
                return appletMessageModel;
            }

            // The mini-program block takes the AppID of the matched client. When CompanyName
            // matched no client, selectApplet is the empty object from the search, and its AppID
            // goes out as is.
            var appletData = new
            {
                appid = selectApplet.AppID,
                pagepath = url_w
            };
            logger.Info("微信推送结果：" + JsonConvert.SerializeObject(appletMessageModel));
            string api2RequestData = "";
            // Companies in pCompanyName get the page-field body. All others get the miniprogram
            // body that carries appid and pagepath.
            if (pCompanyName.Contains(appletMessageModel.CompanyName))
            {
                api2RequestData = JsonConvert.SerializeObject(WeChatSubscriptiondata(appletMessageModel, data, url_w));//使用第三部分的JsonConvert方法序列化你的数据成标准的json数据格式
            }
            else
            {
                api2RequestData = JsonConvert.SerializeObject(WeChatAppletSubscriptiondata(appletMessageModel, data, appletData));//使用第三部分的JsonConvert方法序列化你的数据成标准的json数据格式
            }

            string returnMessageJSON = CommonFun.HttpPostData(url, api2RequestData, Encoding.UTF8, contentType);
            JObject o = JsonConvert.DeserializeObject<JObject>(returnMessageJSON);
            logger.Info("微信推送结果：" + returnMessageJSON);
            // Success is marked by Status "0", and PushCount and Remarks are left as they were.
            if (o.Value<string>("errcode") == "0")
            {
                appletMessageModel.Status = "0";
            }
            else
            {
                // Failures are recorded in the operation log, together with the request, the model
                // and WeChat's raw reply.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = Convert.ToInt64(string.IsNullOrWhiteSpace(appletMessageModel.CustomerId) ? 0 : Convert.ToInt32(appletMessageModel.CustomerId)),
                        BillId = appletMessageModel.Id,
                        TableName = DBTableName.PushMessage,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.AddPushMessage,
                        Contents = $"{appletMessageModel.CompanyName}推送消息1后",
                        JsonData = JsonConvert.SerializeObject(api2RequestData),
                        Remarks = JsonConvert.SerializeObject(appletMessageModel) + "结果" + returnMessageJSON,
                    }, conn);
                }


                appletMessageModel.PushCount = 1;
                // errcode and errmsg are joined with nothing between them. An errcode of 1 with
                // errmsg "x" gives "1x".
                appletMessageModel.Status = o.Value<string>("errcode") + o.Value<string>("errmsg");
                // Remarks is overwritten with the request JSON, so the failed payload travels back
                // to the caller on the model.
                appletMessageModel.Remarks = api2RequestData;

            }
            return appletMessageModel;
        }
        #region 微信小程序推模板数据
        /// <summary>
        /// Builds the body for mini-program delivery. appletData supplies the appid and pagepath
        /// that WeChat uses to open the mini-program.
        /// </summary>
        private static dynamic WeChatAppletSubscriptiondata(AppletMessageModel appletMessageModel, dynamic TypeData, dynamic appletData)
        {
            var data = new
            {
                access_token = appletMessageModel.access_token,
                touser = appletMessageModel.openid,
                template_id = appletMessageModel.templateId,
                miniprogram = appletData,
                data = TypeData
            };
            return data;
        }
        #endregion

        /// <summary>
        /// Every builder of this style returns null when openid is blank. The caller then stops
        /// with NewTemplateId不正确 and PushCount 3 instead of posting.
        /// </summary>
        private static dynamic ToErrorOrder(AppletMessageModel appletMessageModel)
        {
            if (!string.IsNullOrWhiteSpace(appletMessageModel.openid))
            {
                // OperationDate is passed through as the raw string, under the key data4.
                var data = new
                {
                    character_string2 = new { value = appletMessageModel.OrderId },
                    thing3 = new { value = appletMessageModel.Marks },
                    data4 = new { value = appletMessageModel.OperationDate }
                };
                return data;
            }
            return null;
        }

        /// <summary>
        /// Fills the awaiting-pickup template from OrderId, ExpressNO and Remarks. A blank openid
        /// returns null.
        /// </summary>
        private static dynamic ToBePickedUp(AppletMessageModel appletMessageModel)
        {

            if (!string.IsNullOrWhiteSpace(appletMessageModel.openid))
            {
                var data = new
                {
                    character_string1 = new { value = appletMessageModel.OrderId },
                    character_string2 = new { value = appletMessageModel.ExpressNO },
                    thing3 = new { value = appletMessageModel.Remarks }
                };

                return data;
            }
            return null;
        }
        /// <summary>
        /// Sends the tracking number and raw OperationDate for the site-received notice. A blank
        /// openid returns null.
        /// </summary>
        private static dynamic HaiWaiWarehousing_IVY(AppletMessageModel appletMessageModel)
        {
            if (!string.IsNullOrWhiteSpace(appletMessageModel.openid))
            {
                var data = new
                {
                    character_string1 = new { value = appletMessageModel.ExpressNO },
                    time3 = new { value = appletMessageModel.OperationDate },
                };

                return data;
            }
            return null;
        }
        /// <summary>
        /// Fills the out-for-delivery template from OrderId, Remarks and OperationDate. A blank
        /// openid returns null.
        /// </summary>
        private static dynamic ToDeliveryStatusUp(AppletMessageModel appletMessageModel)
        {

            if (!string.IsNullOrWhiteSpace(appletMessageModel.openid))
            {
                var data = new
                {
                    character_string2 = new { value = appletMessageModel.OrderId },
                    thing4 = new { value = appletMessageModel.Remarks },
                    time5 = new { value = appletMessageModel.OperationDate },
                };

                return data;
            }
            return null;
        }
        private static dynamic ToDeliveryStatusUp_IVY(AppletMessageModel appletMessageModel)
        {

            if (!string.IsNullOrWhiteSpace(appletMessageModel.openid))
            {
                // A null Remarks becomes "Not Find". Otherwise all spaces are removed, so "A B C"
                // is sent as "ABC".
                var data = new
                {
                    character_string1 = new { value = appletMessageModel.ExpressNO },
                    thing3 = new { value = appletMessageModel.Remarks == null ? "Not Find" : appletMessageModel.Remarks.Replace(" ", "") },
                    time4 = new { value = appletMessageModel.OperationDate },
                };

                return data;
            }
            return null;
        }

        /// <summary>
        /// Fills the delivery-complete template from OrderId and OperationDate only. A blank openid
        /// returns null.
        /// </summary>
        private static dynamic ToDeliveryOKUp(AppletMessageModel appletMessageModel)
        {
            if (!string.IsNullOrWhiteSpace(appletMessageModel.openid))
            {
                var data = new
                {
                    character_string2 = new { value = appletMessageModel.OrderId },
                    time5 = new { value = appletMessageModel.OperationDate },
                };

                return data;
            }
            return null;
        }

        /// <summary>
        /// Fills the warehouse-entry template. Weight is sent raw, without a unit, under a
        /// character_string key.
        /// </summary>
        private static dynamic ToWarehousing_Sly(AppletMessageModel appletMessageModel)
        {

            if (!string.IsNullOrWhiteSpace(appletMessageModel.openid))
            {
                var data = new
                {
                    character_string1 = new { value = appletMessageModel.OrderId },
                    character_string2 = new { value = appletMessageModel.ExpressNO },
                    character_string3 = new { value = appletMessageModel.Weight },
                    time4 = new { value = appletMessageModel.OperationDate },
                    words5 = new { value = appletMessageModel.Remarks },
                };

                return data;
            }
            return null;
        }

        /// <summary>
        /// Fills the signed-for template from OrderId, OperationDate and Remarks. A blank openid
        /// returns null.
        /// </summary>
        private static dynamic ToSignFor_Sly(AppletMessageModel appletMessageModel)
        {

            if (!string.IsNullOrWhiteSpace(appletMessageModel.openid))
            {
                var data = new
                {
                    character_string1 = new { value = appletMessageModel.OrderId },
                    time2 = new { value = appletMessageModel.OperationDate },
                    words4 = new { value = appletMessageModel.Remarks },
                };

                return data;
            }
            return null;
        }
        /// <summary>
        /// Sends ExpressNO and OperationDate for the signed-for notice. Unlike ToSignFor_Sly, it
        /// carries no Remarks.
        /// </summary>
        private static dynamic ToSignFor_IVY(AppletMessageModel appletMessageModel)
        {

            if (!string.IsNullOrWhiteSpace(appletMessageModel.openid))
            {
                var data = new
                {
                    character_string3 = new { value = appletMessageModel.ExpressNO },
                    time2 = new { value = appletMessageModel.OperationDate },
                };

                return data;
            }
            return null;
        }

        /// <summary>
        /// Fills the shipping-scan template from ExpressNO, OperationDate and Remarks. A blank
        /// openid returns null.
        /// </summary>
        private static dynamic ToScanShipping_Sly(AppletMessageModel appletMessageModel)
        {
            if (!string.IsNullOrWhiteSpace(appletMessageModel.openid))
            {
                var data = new
                {
                    character_string1 = new { value = appletMessageModel.ExpressNO },
                    time2 = new { value = appletMessageModel.OperationDate },
                    thing3 = new { value = appletMessageModel.Remarks },
                };

                return data;
            }
            return null;
        }

        /// <summary>
        /// Builds the stored-parcel block for PushWeChatSubscriptionMessage. The warehouse label
        /// depends on CompanyName and Marks.
        /// </summary>
        private static dynamic WeChatWarehousingdata(AppletMessageModel appletMessageModel)
        {
            string character_string3 = appletMessageModel.ExpressNO;
            string character_string4 = "集运仓库";
            // Only these three company codes get a specific warehouse label. All others keep the
            // generic 集运仓库.
            string[] strList = { "东马", "XL", "ST" };
            if (!string.IsNullOrWhiteSpace(appletMessageModel.CompanyName) && strList.Contains(appletMessageModel.CompanyName) && !string.IsNullOrWhiteSpace(appletMessageModel.Marks))
            {
                // The first character of Marks selects the label. "Z12" gives the air-freight
                // warehouse, and any other non-blank Marks gives the sea-freight one.
                if (appletMessageModel.Marks[0] == 'Z')
                {
                    character_string4 = "中国9号仓（空运）";
                }
                else
                {
                    character_string4 = "中国9号仓（海运）";
                }
            }
            // A weight of "3.2" becomes "3.2KG" and a blank one becomes "". Volume follows the
            // same rule with m³.
            string character_string5 = string.IsNullOrWhiteSpace(appletMessageModel.Weight) ? "" : appletMessageModel.Weight + "KG";
            string character_string6 = string.IsNullOrWhiteSpace(appletMessageModel.Volume) ? "" : appletMessageModel.Volume + "m³";
            string date8 = appletMessageModel.OperationDate;
            string thing7 = "感谢你的使用。" + appletMessageModel.Remarks;
            // The keys do not match the local variable names. For example, the character_string4
            // key carries the weight text held in character_string5.
            var data = new
            {
                thing1 = new { value = "快递包裹已入库，请认领包裹和申报资料！\n The express package has been put into storage. Please claim the package and declaration information!" },
                character_string2 = new { value = character_string4 },
                character_string3 = new { value = character_string3 },
                character_string4 = new { value = character_string5 },
                character_string5 = new { value = character_string6 },
                date6 = new { value = date8 }
            };
            return data;
        }

        /// <summary>
        /// Builds the status block shared by five statuses. The greeting, marks, message and date
        /// are spread over keys whose names differ from the variables.
        /// </summary>
        private static dynamic Statusdata(AppletMessageModel appletMessageModel)
        {
            string thing1 = "";
            string character_string4 = appletMessageModel.Marks;
            if (!string.IsNullOrWhiteSpace(character_string4))
            {
                character_string4 = "唛头：" + character_string4;
            }
            string character_string5 = appletMessageModel.OrderId; ;
            if (appletMessageModel.Status == "待付款")
            {
                thing1 = "您的订单费用已更新，请及时付款。\n Your order fee has been updated. Please pay in time.";
            }
            else if (appletMessageModel.Status == "已出货")
            {
                thing1 = "您的订单已发货，请注意签收。\n Your order has been shipped. Please sign for it.";
            }
            else if (appletMessageModel.Status == "轨迹")
            {
                thing1 = appletMessageModel.Remarks;
            }
            else if (appletMessageModel.Status == "补差价")
            {
                thing1 = "您的订单需要补差价，请及时付款。\n Your Order Fee has been updated. Please pay in time.";
                // The price-difference notice drops the 唛头： prefix again, so only the raw Marks
                // follow the greeting.
                character_string4 = character_string4?.Replace("唛头：", "");
            }

            // A null OperationDate throws here, because ToString is called on it directly.
            string date2 = appletMessageModel.OperationDate.ToString();
            string thing3 = "感谢您的使用。\n Thank you for your use.";
            // The greeting always comes first. With Marks "AB1" and status 待付款, the thing1 key
            // gets "尊敬的客户，您好!唛头：AB1".
            character_string4 = "尊敬的客户，您好!" + character_string4;
            thing3 = date2 + "," + thing3;
            // The thing3 key joins the status message with the date and thanks, and date2 gets the
            // date and thanks alone. For 运单轨迹 the message is empty, so thing3 starts with the
            // date.
            var data = new
            {
                thing1 = new { value = character_string4 },
                character_string5 = new { value = character_string5 },
                thing3 = new { value = thing1 + thing3 },
                date2 = new { value = thing3 },


            };
            return data;
        }

        private static dynamic Paydata(AppletMessageModel appletMessageModel)
        {

            string character_string5 = appletMessageModel.OrderId;
            // Freight is a nullable value, so a null freight becomes "" rather than "0".
            string amount3 = appletMessageModel.Freight.ToString();
            string thing7 = "感谢您的使用。" + appletMessageModel.Remarks;

            var data = new
            {
                thing1 = new { value = "尊敬的客户，您好!您的本次充值已经审核成功 \n Dear customer, Hello! Your recharge has been approved successfully" },
                character_string5 = new { value = string.IsNullOrWhiteSpace(character_string5) ? "余额充值" : character_string5 },
                amount3 = new { value = amount3 },
                thing7 = new { value = thing7 },
            };
            return data;
        }

        /// <summary>
        /// Puts the reply content from Marks after a fixed prefix. Remarks goes under thing12.
        /// </summary>
        private static dynamic OfflinePushdata(AppletMessageModel appletMessageModel)
        {
            string thing12 = appletMessageModel.Remarks;

            var data = new
            {
                thing1 = new { value = "你收到新的客服回复，内容：" + appletMessageModel.Marks },
                character_string2 = new { value = appletMessageModel.OrderId },
                thing3 = new { value = "Customer Service" },
                time4 = new { value = appletMessageModel.OperationDate },
                thing12 = new { value = thing12 },
            };
            return data;
        }
        /// <summary>
        /// Fills the pickup template from ExpressNO, Remarks, Weight, Volume and OperationDate. The
        /// Weight and Volume values are sent without units.
        /// </summary>
        private static dynamic DZTPushdata(AppletMessageModel appletMessageModel)
        {
            string thing十 = appletMessageModel.Remarks;

            var data = new
            {
                character_string1 = new { value = appletMessageModel.ExpressNO },
                thing2 = new { value = appletMessageModel.Remarks },
                character_string3 = new { value = appletMessageModel.Weight },
                character_string4 = new { value = appletMessageModel.Volume },
                time5 = new { value = appletMessageModel.OperationDate }
            };
            return data;
        }

        private static dynamic DeliveryOverTimeNotice(AppletMessageModel appletMessageModel)
        {
            // Weight is used as the package count, so "3" gives "您有3个包裹未取出，超时未取出将收取存储费。".
            string thing1 = string.Format("您有{0}个包裹未取出，超时未取出将收取存储费。", appletMessageModel.Weight);
            string thing2 = "包裹超时未取出";
            // The notice carries the current server time, not OperationDate.
            string time3 = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            var data = new
            {
                thing1 = new { value = thing1 },
                thing2 = new { value = thing2 },
                time3 = new { value = time3 },

            };
            return data;
        }

        private static dynamic needPaydata(AppletMessageModel appletMessageModel)
        {
            string character_string1 = appletMessageModel.OrderId;
            // A null freight becomes "", because Nullable.ToString returns an empty string when
            // there is no value.
            string amount2 = appletMessageModel.Freight.ToString();
            var data = new
            {
                character_string1 = new { value = string.IsNullOrWhiteSpace(character_string1) ? "" : character_string1 },
                amount2 = new { value = amount2 },
            };
            return data;
        }

        /// <summary>
        /// Fills the transit notice with OrderId, blank when missing, and the current server time.
        /// </summary>
        private static dynamic ArrivePortdata(AppletMessageModel appletMessageModel)
        {
            string character_string1 = appletMessageModel.OrderId;
            var data = new
            {
                character_string1 = new { value = string.IsNullOrWhiteSpace(character_string1) ? "" : character_string1 },
                time2 = new { value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
            };
            return data;
        }

        /// <summary>
        /// Blank ExpressNO and Remarks become "", and the time is the current server time, not
        /// OperationDate.
        /// </summary>
        private static dynamic AbnormalNotice(AppletMessageModel appletMessageModel)
        {
            string character_string1 = appletMessageModel.ExpressNO;
            string thing2 = appletMessageModel.Remarks;
            var data = new
            {
                character_string1 = new { value = string.IsNullOrWhiteSpace(character_string1) ? "" : character_string1 },
                thing2 = new { value = string.IsNullOrWhiteSpace(thing2) ? "" : thing2 },
                time3 = new { value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
            };
            return data;
        }

        /// <summary>
        /// Marks fills the title key. OperationDate, OrderId and Remarks fill the others unchanged.
        /// </summary>
        private static dynamic ReminderPushdata(AppletMessageModel appletMessageModel)
        {
            string thing4 = appletMessageModel.Remarks;
            var data = new
            {
                thing1 = new { value = appletMessageModel.Marks },
                time2 = new { value = appletMessageModel.OperationDate },
                character_string3 = new { value = appletMessageModel.OrderId },
                thing4 = new { value = thing4 },
            };
            return data;
        }

        /// <summary>
        /// Fills the registration template. A blank CustomerId falls back to the current time
        /// string, and a blank CustomerNumber or Pwd becomes "".
        /// </summary>
        private static dynamic Registerdata(AppletMessageModel appletMessageModel)
        {
            var data = new
            {
                character_string1 = new { value = !string.IsNullOrWhiteSpace(appletMessageModel.CustomerNumber) ? appletMessageModel.CustomerNumber : "" },
                thing2 = new { value = !string.IsNullOrWhiteSpace(appletMessageModel.CustomerId) ? appletMessageModel.CustomerId : DateTime.Now.ToString() },
                thing3 = new { value = !string.IsNullOrWhiteSpace(appletMessageModel.Pwd) ? appletMessageModel.Pwd : "" },
                thing4 = new { value = " " },
            };
            return data;
        }
        #region 待付款模板转换
        /// <summary>
        /// 待付款模板转换
        /// </summary>
        /// <returns></returns>
        private static dynamic WaitPaidData(AppletMessageModel appletMessageModel)
        {
            string character_string1 = appletMessageModel.OrderId;

            // A null freight gives 0.00. Otherwise Math.Round uses banker's rounding, so 12.345
            // becomes 12.34 and "#0.00" prints it as "12.34", while 0.5 prints as "0.50".
            decimal Freight = !appletMessageModel.Freight.HasValue ? 0.00M : Math.Round(Convert.ToDecimal(appletMessageModel.Freight), 2);

            // wCompanyName is checked first, so a name in both lists would get the first key set.
            if (wCompanyName.Contains(appletMessageModel.CompanyName))
            {
                var data = new
                {
                    character_string1 = new { value = character_string1 },
                    thing21 = new { value = appletMessageModel.OperationDate },
                    amount5 = new { value = Freight.ToString("#0.00"), }
                };
                return data;
            }
            else if (cCompanyName.Contains(appletMessageModel.CompanyName))
            {
                var data = new
                {
                    character_string14 = new { value = character_string1 },
                    amount23 = new { value = Freight.ToString("#0.00"), },
                    thing10 = new { value = appletMessageModel.OperationDate }
                };
                return data;
            }
            // A company in neither list gets an empty object. It is not null, so the caller still
            // posts a template with no fields.
            return new { };
        }
        #endregion
        #region 已审核模板转换
        /// <summary>
        /// 已审核模板转换
        /// </summary>
        /// <returns></returns>

        private static dynamic PaidDataNew(AppletMessageModel appletMessageModel)
        {

            // Uses the same freight rounding as WaitPaidData and the same list-based key choice,
            // without the order number.
            decimal Freight = !appletMessageModel.Freight.HasValue ? 0.00M : Math.Round(Convert.ToDecimal(appletMessageModel.Freight), 2);

            if (wCompanyName.Contains(appletMessageModel.CompanyName))
            {
                var data = new
                {
                    thing21 = new { value = appletMessageModel.OperationDate },
                    amount5 = new { value = Freight.ToString("#0.00"), }
                };
                return data;
            }
            else if (cCompanyName.Contains(appletMessageModel.CompanyName))
            {
                var data = new
                {
                    amount23 = new { value = Freight.ToString("#0.00"), },
                    thing10 = new { value = appletMessageModel.OperationDate }
                };
                return data;
            }
            return new { };
        }
        #endregion 

        #region 已出货模板转换
        /// <summary>
        /// 已出货模板转换
        /// </summary>
        /// <param name="appletMessageModel"></param>
        /// <returns></returns>
        private static dynamic NewStatusPushdata(AppletMessageModel appletMessageModel)
        {
            string thing1 = "您的订单已发货，请注意签收。";
            // The first list gets a fixed 已发货 text. The second gets OrderId with OperationDate,
            // and any other company gets an empty object.
            if (wCompanyName.Contains(appletMessageModel.CompanyName))
            {
                var data = new
                {
                    character_string2 = new { value = appletMessageModel.OrderId },
                    thing5 = new { value = "已发货" },
                };
                return data;
            }
            else if (cCompanyName.Contains(appletMessageModel.CompanyName))
            {
                var data = new
                {
                    character_string4 = new { value = appletMessageModel.OrderId },
                    thing7 = new { value = appletMessageModel.OperationDate },
                };
                return data;
            }
            return new { };

        }
        /// <summary>
        /// Sends ExpressNO and raw OperationDate for the shipped notice. The result does not depend
        /// on any company list.
        /// </summary>
        private static dynamic NewStatusPushdata_IVY(AppletMessageModel appletMessageModel)
        {
            string thing1 = "您的订单已发货，请注意签收。";

            var data = new
            {
                character_string1 = new { value = appletMessageModel.ExpressNO },
                time3 = new { value = appletMessageModel.OperationDate },
            };
            return data;


        }
        #endregion
        #region 已入库模板转换
        /// <summary>
        /// 已入库模板转换
        /// </summary>
        private static dynamic NewWarehousingdata(AppletMessageModel appletMessageModel)
        {
            string character_string1 = appletMessageModel.ExpressNO;
            // Unless overridden for ELROREL, the warehouse label is CompanyName plus 仓库.
            string character_string2 = appletMessageModel.CompanyName + "仓库";
            // For ELROREL the warehouse label comes from Remarks instead of the company name.
            if (appletMessageModel.CompanyName == "ELROREL")
            {
                character_string2 = appletMessageModel.Remarks + "仓库";
            }
            // A weight of "12.5" becomes "12.5KG", and a blank volume becomes "". The same five
            // values are sent under different keys for each company list.
            string character_string3 = string.IsNullOrWhiteSpace(appletMessageModel.Weight) ? "" : appletMessageModel.Weight + "KG";
            string character_string4 = string.IsNullOrWhiteSpace(appletMessageModel.Volume) ? "" : appletMessageModel.Volume + "m³";
            string date5 = appletMessageModel.OperationDate;
            // The two lists receive different keys for weight, volume and time. A company in
            // neither list gets an empty object.
            if (wCompanyName.Contains(appletMessageModel.CompanyName))
            {

                var data = new
                {

                    thing15 = new { value = character_string2 },
                    character_string17 = new { value = character_string1 },
                    character_string11 = new { value = character_string3 },
                    character_string10 = new { value = character_string4 },
                    date6 = new { value = date5 }
                };
                return data;
            }
            else if (cCompanyName.Contains(appletMessageModel.CompanyName))
            {
                var data = new
                {
                    thing15 = new { value = character_string2 },
                    character_string17 = new { value = character_string1 },
                    character_string19 = new { value = character_string3 },
                    character_string28 = new { value = character_string4 },
                    time12 = new { value = date5 }
                };
                return data;
            }
            return new { };

        }

        #endregion
        #region 获取accesstoken

        public static string GetGzhAccessToken(string appid = null, string appSecret = null)
        {
            AccessToken accessToken = new AccessToken();
            // The head company's settings are used only when both arguments are null. Passing only
            // one leaves the other null, so the check below throws.
            if (null == appid && null == appSecret)
            {
                var wHRCompany = BaseDataDALHelper.QueryCompany(new V_CompanyInfoModel { Id = CommonCache.GetHeadCompanyId() }, null).FirstOrDefault();
                if (null != wHRCompany)
                {
                    appid = wHRCompany.GzhAppid;
                    appSecret = wHRCompany.GzhAppKey;
                }
            }

            // Both values must be non-blank, or no request is made and an exception is thrown.
            if (!string.IsNullOrWhiteSpace(appid) && !string.IsNullOrWhiteSpace(appSecret))
            {
                accessToken = WxCode.GetGzhAccessToken(appid, appSecret);
                // Only success or failure is logged, never the token itself.
                logger.Info(DateTime.Now.ToString() + " 获取Token结果:" + (string.IsNullOrWhiteSpace(accessToken?.Access_token) ? "失败" : "成功"));
            }
            else
            {
                throw new Exception("appid或appSecret有误，请传入正确的appId和秘钥");
            }
            // A failed fetch can return a blank token. Callers such as the push methods then stop
            // with access_token获取失败.
            return accessToken.Access_token;

        }

        #endregion

        #region /传入的参数



        /// <summary>
        /// 需要提取的用户
        /// </summary>
        private static string[] wCompanyName = { "lanvivia" };
        /// <summary>
        /// 小程序
        /// </summary>
        private static string[] cCompanyName = { "garlelia", "远方", "galvotor", "norrevo", "603", "garnonia", "jalvitec", "dravovia", "tormelix",
            "elnelor", "welmetia", "大管家","zennetec","jaldetec","calvitro","obrivex","obrevex","CYVIMEX","dallanor","gartemex",
            "talbetor","飞鸟","tortario","elnovel","evladex","jalveria","symelia","ellania","CYVIMEX","lannenia","ELROREL","telrarix", "elvaren"
        };
        /// <summary>
        /// Companies in this list get the page-field body from WeChatSubscriptiondata, and all
        /// others get the miniprogram body. wCompanyName and cCompanyName separately choose field
        /// keys in the list-based builders.
        /// </summary>
        private static string[] pCompanyName = { "welmetia", "obrevex", "gartemex", "elnovel", "jalvitec", "东马", "ELROREL", "ST" };
        /// <summary>
        /// This static instance is shared across all calls. NewPushWeChatSubscriptionMessage
        /// uses its own per-call selection from the client list when building the mini-program
        /// block.
        /// </summary>
        private static Applet SelectApplet = new Applet();
        #endregion
    }
}
