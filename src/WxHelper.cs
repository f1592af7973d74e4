/*
 * Handles messages and events that WeChat pushes to an official account, builds per-company custom
 * menus, and computes SHA1 hex digests. ResponseMsg parses the pushed XML and branches on MsgType.
 * Text messages go to TextMessageDeal, and its reply is written to the HTTP response. Subscribe
 * and unsubscribe events look up the company's account credentials in T_BD_COMPANY, get an access
 * token and the follower's info through WxCode, then link or unlink that follower's OpenId in the
 * customer tables. CreateWxMenu shares the same credential lookup through GetWxAppIdByCompany.
 * Every database step opens its own short-lived SqlConnection from ConfigHelper.
 */
using Dapper;
using log4net;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Xml;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public class WxHelper
    {
        /// <summary>
        /// One static log4net logger named "logger" is shared by all calls, so log lines from
        /// concurrent requests interleave in the same appender.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("logger");
        /// <summary>
        /// The caller passes the raw request body, the response to write to, and the session. The
        /// session must be non-null on the subscribe and unsubscribe paths because LoginCompany is
        /// read there with no null check. A reply is written only on the two text branches.
        /// </summary>
        public static void ResponseMsg(string weixinXML, System.Web.HttpResponse httpResp, UserSession userSession)
        {
            logger.Info("ResponseMsg接收的值：" + weixinXML);

            XmlDocument weixinXmlDoc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities referenced by the
            // pushed body.
            weixinXmlDoc.XmlResolver = null;
            weixinXmlDoc.LoadXml(weixinXML);
            // Only the first element named "xml" is used. Its JSON form is logged next.
            XmlNodeList nodeList = weixinXmlDoc.GetElementsByTagName("xml");
            XmlNode xn = nodeList[0];
            logger.Info("xn接收的值：" + xn.JsonToString());
            // The "//" paths search the whole document, not just under xn. If FromUserName or
            // MsgType is missing, SelectSingleNode returns null and reading InnerText throws
            // NullReferenceException. The sender's FromUserName is kept in toUserName and used
            // later as the user id for GetUserInfo_F.
            string toUserName = xn.SelectSingleNode("//FromUserName").InnerText;
            string MsgType = xn.SelectSingleNode("//MsgType").InnerText;
            logger.Info("，操作信息：" + userSession.JsonToString());
            // Only this branch can write a reply body. Every other MsgType either returns or falls
            // through, leaving the response empty.
            if (MsgType == "text")//文本消息
            {
                // LastIndexOf does a substring search in the literal list, not a name comparison.
                // Any company whose name occurs inside "ETA,obmedor" takes this branch, so "pri"
                // or "A,p" would match as well as "ETA" and "obmedor". The same applies to the
                // "meltenix" check below. The null check has to stay first because LoginCompany is
                // read from the session.
                if (userSession != null && "ETA,obmedor".LastIndexOf(userSession.LoginCompany) > -1)
                {
                    // DealResult receives the raw XML string rather than the parsed node, so
                    // TextMessageDeal parses it again itself.
                    TextMessageDeal messageDeal = new TextMessageDeal();
                    logger.Info("接收的值：" + weixinXML);
                    httpResp.Write(messageDeal.DealResult(weixinXML, userSession));
                }
                else if (userSession != null && "meltenix".LastIndexOf(userSession.LoginCompany) > -1)
                {
                    TextMessageDeal messageDeal = new TextMessageDeal();
                    // Companies matching neither list get no reply, because neither branch runs
                    // and nothing is written.
                    httpResp.Write(messageDeal.DealPicTextResult(weixinXML, userSession));
                }

            }
            else if (MsgType == "image")//图片消息
            {
                // The media, location and link types below all return at once, with no log entry,
                // no database access and no response body.
                return;
            }
            else if (MsgType == "voice")//音频消息
            {
                return;
            }
            else if (MsgType == "video")//视频消息
            {
                return;
            }
            else if (MsgType == "shortvideo")//短视频消息
            {
                return;
            }
            else if (MsgType == "location")//坐标消息
            {
                return;
            }
            else if (MsgType == "link")//链接消息
            {
                return;
            }
            else if (MsgType == "event")
            {
                // Event is read only for MsgType "event". A missing Event node throws here, like
                // the other lookups.
                string eventType = xn.SelectSingleNode("//Event").InnerText;
                if (eventType == "subscribe")
                {
                    // These start empty and are filled inside the using block, so the token call
                    // after the block sees the looked-up values.
                    string appId = "", appKey = "";
                    using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // One operation-log row with fixed values is written on every subscribe,
                        // before the company lookup. It is written even if the lookup that follows
                        // throws.
                        CommonDALHelper.WriteOperateLog_D(new List<OperationLogModel>()
                        {
                            new OperationLogModel()
                            {
                                UserId = 99999,
                                BillId = 123,//修改或删除的Id
                                TableName = DBTableName.Deliver,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = "关注成功",
                                Contents = "关注成功",
                                JsonData = "123",
                                Remarks = "123"
                            }
                        }, sqlConnection);

                        // The session is changed in place, so later code in this request sees
                        // "obmedor" instead of the display name.
                        if (userSession.LoginCompany == "正奇欧美")
                        {
                            userSession.LoginCompany = "obmedor";
                        }
                        string shortName = userSession.LoginCompany;
                        // Only the table lookup uses the alias; userSession.LoginCompany keeps
                        // "quamerix".
                        if (userSession.LoginCompany == "quamerix")
                        {
                            shortName = "CYVARIO";
                        }
                        // Dapper's QueryFirst throws InvalidOperationException when no
                        // T_BD_COMPANY row has this short name, which aborts the whole subscribe
                        // handling.
                        var model = sqlConnection.QueryFirst<V_CompanyInfoModel>("select FGZHAPPID as GzhAppid, FGZHAPPKEY as GzhAppKey from T_BD_COMPANY where FSHORTNAME = @ShortName", new { ShortName = shortName });
                        appId = model.GzhAppid;
                        appKey = model.GzhAppKey;

                        (string, string) appInfo = GetWxAppIdByCompany(shortName);
                        // GetWxAppIdByCompany runs the same query with the same shortName on its
                        // own connection, and its pair is what reaches GetAccessToken.
                        appId = appInfo.Item1;
                        appKey = appInfo.Item2;

                    }

                    // The token is obtained outside the first connection's scope, so no connection
                    // is held open during the WeChat calls.
                    string accessToken = WxCode.GetAccessToken(appId, appKey);
                    var wxInfo = WxCode.GetUserInfo_F(accessToken, toUserName);
                    using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // QueryFirstOrDefault<long> yields 0 when no row matches, so 0 here means
                        // "not found" in both lookups.
                        long customerId = sqlConnection.QueryFirstOrDefault<long>("select FID from T_BD_CUSTOMER where FUNIONID = @UnionId", new { UnionId = wxInfo.unionid });
                        long notMatch = sqlConnection.QueryFirstOrDefault<long>("select FID from T_WX_U_O where FUNIONID = @UnionId", new { UnionId = wxInfo.unionid });
                        // There are three cases. If neither table knows the UnionId, a pending row
                        // is inserted. If a customer matches, its OpenId is refreshed. If only
                        // T_WX_U_O already holds it (customerId 0, notMatch for example 42),
                        // nothing is written, so repeated subscribes add no duplicate rows.
                        if (customerId == 0 && notMatch == 0)
                        {
                            // The new row starts with FISGET 0 and stores both ids, which allows a
                            // customer created later with this UnionId to be matched.
                            sqlConnection.Execute("INSERT INTO T_WX_U_O(FUNIONID, FOPENID, FISGET) VALUES(@UnionId, @OpenId, 0)", new { UnionId = wxInfo.unionid, OpenId = wxInfo.openid });
                        }
                        else if (customerId != 0)
                        {
                            // Every customer row with this UnionId receives the current OpenId,
                            // not just the first one found.
                            sqlConnection.Execute("update T_BD_CUSTOMER set FOPENID = @OpenId where FUNIONID = @UnionId", new { OpenId = wxInfo.openid, UnionId = wxInfo.unionid });
                        }
                    }
                }
                else if (eventType == "unsubscribe")
                {
                    string appId = "", appKey = "";
                    using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // As on subscribe, the lookup maps "正奇欧美" to "obmedor" and "quamerix"
                        // to "CYVARIO".
                        string shortName = userSession.LoginCompany == "正奇欧美" ? "obmedor" : userSession.LoginCompany;
                        if (shortName == "quamerix")
                        {
                            shortName = "CYVARIO";
                        }
                        // Unlike subscribe, this path leaves userSession.LoginCompany unchanged
                        // and takes the credentials from this single query only.
                        var model = sqlConnection.QueryFirst<V_CompanyInfoModel>("select FGZHAPPID as GzhAppid, FGZHAPPKEY as GzhAppKey from T_BD_COMPANY where FSHORTNAME = @ShortName", new { ShortName = shortName });
                        appId = model.GzhAppid;
                        appKey = model.GzhAppKey;
                    }

                    string accessToken = WxCode.GetAccessToken(appId, appKey);
                    var wxInfo = WxCode.GetUserInfo_F(accessToken, toUserName);
                    using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // The OpenId is blanked to an empty string, not set to NULL, on every
                        // customer row holding it. T_WX_U_O rows are left as they are.
                        var sql = "update T_BD_CUSTOMER set FOPENID = '' where FOPENID = @OpenId";
                        sqlConnection.Execute(sql, new { OpenId = wxInfo.openid });
                    }
                }
                else if (eventType == "SCAN")
                {
                }
                else if (eventType == "LOCATION")
                {
                }
                else if (eventType == "CLICK")
                {

                }
                else if (eventType == "VIEW")
                {

                }

            }
        }

        /// <summary>
        /// This builds the menu JSON for the session's company and posts it to WeChat's menu-create
        /// endpoint. It returns whatever CommonFun.HttpPostData gives back for that call.
        /// </summary>
        public static string CreateWxMenu(UserSession userSession)
        {
            (string appId, string appKey) = GetWxAppIdByCompany(userSession.LoginCompany);

            // The credential lookup and token request happen before the company is checked, so an
            // unsupported company still triggers both calls before the exception.
            var accessToken = WxCode.GetAccessToken(appId, appKey);
            string jsonbody = "";

            // Matching is exact and case-sensitive string equality on LoginCompany, with none of
            // the alias mapping used in ResponseMsg. In these verbatim strings each doubled quote
            // stands for one quote character in the posted JSON.
            if (userSession.LoginCompany == "elnelor")
            {
                jsonbody = @"{
     ""button"":[
      {
         ""name"":""我要寄件"",
         ""sub_button"":[
            {	
               ""type"":""miniprogram"",
               ""name"":""立即寄件"",
               ""appid"":""YOUR_MINIPROGRAM_APPID_1"",
               ""pagepath"":""pages/index/index"",
               ""url"": """"
            },
            {	
               ""type"":""miniprogram"",
               ""name"":""运费试算"",
               ""appid"":""YOUR_MINIPROGRAM_APPID_1"",
               ""pagepath"":""pages/FreightInquiry/Index"",
               ""url"": """"
            },
            {	
               ""type"":""article_id"",
               ""name"":""如何寄件"",
               ""article_id"": ""YOUR_ARTICLE_ID""
            }
         ]
      },
	   {
	      ""name"":""常用功能"",
         ""sub_button"":[
            {	
               ""type"":""miniprogram"",
               ""name"":""仓库地址"",
               ""appid"":""YOUR_MINIPROGRAM_APPID_1"",
               ""pagepath"":""pages/index/ShippingProcess"",
               ""url"": """"
            },
            {	
               ""type"":""miniprogram"",
               ""name"":""添加包裹"",
               ""appid"":""YOUR_MINIPROGRAM_APPID_1"",
               ""pagepath"":""pages/index/PackageForecast"",
               ""url"": """"
            },
            {	
               ""type"":""miniprogram"",
               ""name"":""包裹进度"",
               ""appid"":""YOUR_MINIPROGRAM_APPID_1"",
               ""pagepath"":""pages/Order/Order"",
               ""url"": """"
            },
            {	
               ""type"":""miniprogram"",
               ""name"":""会员中心"",
               ""appid"":""YOUR_MINIPROGRAM_APPID_1"",
               ""pagepath"":""pages/My/My"",
               ""url"": """"
            }
         ]
	   },
      {
         ""name"":""联系客服"",
         ""sub_button"":[
         {	
            ""type"":""media_id"",
            ""name"":""添加专属客服"",
            ""media_id"":""YOUR_MEDIA_ID""
         },
         {
            ""type"":""view"",
            ""name"":""人工客服"",
            ""url"":""https://work.weixin.qq.com/kfid/YOUR_KFID_1""
         }]
      }
	]
 }";
            }

            else if (userSession.LoginCompany == "大管家")
            {
                // This is a flat menu of three top-level buttons, two opening miniprogram pages
                // and one opening a web view.
                jsonbody = @"{
    ""button"":[
    {
       ""name"":""我要集运"",
       ""type"":""miniprogram"",
       ""appid"":""YOUR_MINIPROGRAM_APPID_2"",
       ""pagepath"":""pages/index/index"",
       ""url"":""""
    },
    {
       ""name"":""物流查询"",
       ""type"":""miniprogram"",
       ""appid"":""YOUR_MINIPROGRAM_APPID_2"",
       ""pagepath"":""pages/Order/InternationalTrack"",
       ""url"":""""
    },
    {
       ""name"":""联系客服"",
       ""type"":""view"",
       ""url"":""https://work.weixin.qq.com/kfid/YOUR_KFID_2""
    }
   ]
}";
            }


            else if (userSession.LoginCompany == "jalveria")
            {
                // The first top-level entry holds four sub_buttons, and the other two are direct
                // buttons.
                jsonbody = @"{
    ""button"":[
     {
        ""name"":""开始集运"",
        ""sub_button"":[
            {	
               ""type"":""miniprogram"",
               ""name"":""我的订单"",
               ""appid"":""YOUR_MINIPROGRAM_APPID_3"",
               ""pagepath"":""pages/Order/Order"",
               ""url"": """"
            },
            {	
               ""type"":""miniprogram"",
               ""name"":""申请发货"",
               ""appid"":""YOUR_MINIPROGRAM_APPID_3"",
               ""pagepath"":""pages/index/MyPackage"",
               ""url"": """"
            },
            {	
               ""type"":""miniprogram"",
               ""name"":""添加包裹"",
               ""appid"":""YOUR_MINIPROGRAM_APPID_3"",
               ""pagepath"":""pages/index/PackageForecast"",
               ""url"": """"
            },
            {
     ""type"":""view"",
     ""name"":""会员中心"",
     ""url"":""https://member.example""
      }
        ]
     },
     {	
        ""type"":""miniprogram"",
        ""name"":""查询轨迹"",
        ""appid"":""YOUR_MINIPROGRAM_APPID_3"",
        ""pagepath"":""pages/Order/InternationalTrack"",
        ""url"": """"
     },
     {
        ""name"":""联系客服"",
        ""type"":""view"",
        ""url"":""https://work.weixin.qq.com/kfid/YOUR_KFID_3""
     }
   ]
}
";
            }


            else if (userSession.LoginCompany == "tormelix")
            {
                jsonbody = @"{
    ""button"":[
    {
       ""name"":""我要集运"",
       ""type"":""miniprogram"",
       ""appid"":""YOUR_MINIPROGRAM_APPID_4"",
       ""pagepath"":""pages/index/index"",
       ""url"":""""
    },
    {
       ""name"":""物流查询"",
       ""type"":""miniprogram"",
       ""appid"":""YOUR_MINIPROGRAM_APPID_4"",
       ""pagepath"":""pages/Order/InternationalTrack"",
       ""url"":""""
    },
    {
       ""name"":""联系客服"",
       ""type"":""view"",
       ""url"":""https://work.weixin.qq.com/kfid/YOUR_KFID_4""
    }
   ]
}
";
            }

            else if (userSession.LoginCompany == "ellania")
            {
                // This body is identical to the one in the ralnezo branch, and both reuse the
                // miniprogram appid also used for tormelix.
                jsonbody = @"{
    ""button"":[
    {
       ""name"":""我要集运"",
       ""type"":""miniprogram"",
       ""appid"":""YOUR_MINIPROGRAM_APPID_4"",
       ""pagepath"":""pages/index/index"",
       ""url"":""""
    },
    {
       ""name"":""物流查询"",
       ""type"":""miniprogram"",
       ""appid"":""YOUR_MINIPROGRAM_APPID_4"",
       ""pagepath"":""pages/Order/InternationalTrack"",
       ""url"":""""
    },
    {
       ""name"":""联系客服"",
       ""type"":""view"",
       ""url"":""""
    }
   ]
}
";
            }

            else if (userSession.LoginCompany == "ralnezo")
            {
                jsonbody = @"{
    ""button"":[
    {
       ""name"":""我要集运"",
       ""type"":""miniprogram"",
       ""appid"":""YOUR_MINIPROGRAM_APPID_4"",
       ""pagepath"":""pages/index/index"",
       ""url"":""""
    },
    {
       ""name"":""物流查询"",
       ""type"":""miniprogram"",
       ""appid"":""YOUR_MINIPROGRAM_APPID_4"",
       ""pagepath"":""pages/Order/InternationalTrack"",
       ""url"":""""
    },
    {
       ""name"":""联系客服"",
       ""type"":""view"",
       ""url"":""""
    }
   ]
}
";
            }

            else if (userSession.LoginCompany == "obrivex")
            {
                jsonbody = @"{
    ""button"":[
    {
       ""name"":""我要集运"",
       ""type"":""miniprogram"",
       ""appid"":""YOUR_MINIPROGRAM_APPID_5"",
       ""pagepath"":""pages/index/index"",
       ""url"":""""
    },
    {
       ""name"":""物流查询"",
       ""type"":""miniprogram"",
       ""appid"":""YOUR_MINIPROGRAM_APPID_5"",
       ""pagepath"":""pages/Order/InternationalTrack"",
       ""url"":""""
    },
    {
       ""name"":""联系客服"",
       ""type"":""view"",
       ""url"":""""
    }
   ]
}
";
            }

            else if (userSession.LoginCompany == "symelia")
            {
                jsonbody = @"{
    ""button"":[
    {
       ""name"":""我要集运"",
       ""type"":""miniprogram"",
       ""appid"":""YOUR_MINIPROGRAM_APPID_6"",
       ""pagepath"":""pages/index/index"",
       ""url"":""""
    },
    {
       ""name"":""物流查询"",
       ""type"":""miniprogram"",
       ""appid"":""YOUR_MINIPROGRAM_APPID_6"",
       ""pagepath"":""pages/Order/InternationalTrack"",
       ""url"":""""
    },
    {
       ""name"":""联系客服"",
       ""type"":""view"",
       ""url"":""https://work.weixin.qq.com/kfid/YOUR_KFID_5""
    }
   ]
}
";
            }

            else if (userSession.LoginCompany == "obmedor")
            {
                // The indentation inside this literal is sent as-is. JSON ignores the whitespace,
                // so the menu structure is unaffected.
                jsonbody = @"{
					        ""button"": [
					            {
					                ""name"": ""关于正奇"",
					                ""sub_button"":[
					                        {
					                            ""type"": ""view"",
					                            ""name"": ""正奇介绍"",
					                            ""url"": ""http://mp.weixin.qq.com/s/YOUR_INTRO_ARTICLE""
					                        } ]   },
					            {
					                ""name"": ""产品体验"",
					                ""sub_button"":[
					                        { 
					                            ""type"": ""miniprogram"",             ""name"": ""集运体验1"",       ""url"": """",
					                            ""appid"": ""YOUR_MINIPROGRAM_APPID_7"",    ""pagepath"": ""pages/index/index""
					                        },
					                        {
					                            ""type"": ""view"",   ""name"": ""集运体验2"",    ""url"": ""https://h5.example/""
					                        },
					                        {
					                            ""type"": ""miniprogram"",           ""name"": ""东南亚专线系统"",    ""url"": """",
					                            ""appid"": ""YOUR_MINIPROGRAM_APPID_7"",   ""pagepath"": ""pages/index/index""
					                        },
					                        {
					                            ""type"": ""view"",    ""name"": ""后台仓库小程序"",
					                            ""url"": ""https://mp.weixin.qq.com/s/YOUR_WAREHOUSE_ARTICLE""
					                        }  ]  } ] }";
            }

            else if (userSession.LoginCompany == "ixlero")
            {
                // All three buttons open pages of the same miniprogram, and none uses sub_button.
                jsonbody = @"{
                      ""button"": [
                           {
                          ""name"": ""包裹预报"",
                          ""type"": ""miniprogram"",
                          ""appid"": ""YOUR_MINIPROGRAM_APPID_8"",
                          ""pagepath"": ""pages/index/PackageForecast"",
                          ""url"": """"
                        },
                        {
                          ""name"": ""仓库地址"",
                          ""type"": ""miniprogram"",
                          ""appid"": ""YOUR_MINIPROGRAM_APPID_8"",
                          ""pagepath"": ""pages/index/ShippingProcess"",
                          ""url"": """"
                        },
                        {
                          ""name"": ""运费试算"",
                          ""type"": ""miniprogram"",
                          ""appid"": ""YOUR_MINIPROGRAM_APPID_8"",
                          ""pagepath"": ""pages/FreightInquiry/Index"",
                          ""url"": """"
                        }
                      ]
                    }
                    ";
            }
            else
            {
                // Any company not listed above ends here, and the message carries the unmatched
                // LoginCompany value.
                throw new Exception("不支持的公司" + userSession.LoginCompany);
            }


            // The access token is appended to the query string unencoded, and the JSON body is
            // sent as built.
            return CommonFun.HttpPostData("https://api.weixin.qq.com/cgi-bin/menu/create?access_token=" + accessToken, jsonbody);
        }

        /// <summary>
        /// This reads the official-account app id and key for a company short name from
        /// T_BD_COMPANY on a new connection each call. The name is used exactly as given, with no
        /// aliasing.
        /// </summary>
        public static (string appId, string appKey) GetWxAppIdByCompany(string companyName)
        {
            string appId = "", appKey = "";
            using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // QueryFirst throws when no row matches. When several match, the first returned
                // row wins.
                var model = sqlConnection.QueryFirst<V_CompanyInfoModel>("select FGZHAPPID as GzhAppid, FGZHAPPKEY as GzhAppKey from T_BD_COMPANY where FSHORTNAME = @ShortName", new { ShortName = companyName });
                appId = model.GzhAppid;
                appKey = model.GzhAppKey;
            }

            return (appId, appKey);
        }

        /// <summary>
        /// This serializes a document to an indented XML string. Unlike the rest of the class, it
        /// is an instance method.
        /// </summary>
        public string ConvertXmlToString(XmlDocument xmlDoc)
        {
            MemoryStream stream = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(stream, null);
            writer.Formatting = Formatting.Indented;
            xmlDoc.Save(writer);
            // The reader decodes as UTF-8, which matches the encoding XmlTextWriter uses when
            // passed null.
            StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8);
            // Save leaves the stream positioned at its end. Without rewinding, ReadToEnd would
            // return an empty string.
            stream.Position = 0;
            string xmlString = sr.ReadToEnd();
            sr.Close();
            stream.Close();
            return xmlString;


        }

        /// <summary>
        /// 返回指定字符的SHA1
        /// </summary>
        /// <param name="content">传入要加密的字符串</param>
        /// <returns></returns>
        public static string SHA1(string content)
        {
            // UTF-8 is the default, so for example each Chinese character contributes three bytes
            // to the hashed input.
            return SHA1(content, Encoding.UTF8);
        }

        /// <summary>
        /// SHA1 加密，返回大写字符串
        /// </summary>
        /// <param name="content">需要加密字符串</param>
        /// <param name="encode">指定加密编码</param>
        /// <returns>返回40位大写字符串</returns>
        public static string SHA1(string content, Encoding encode)
        {
            try
            {
                // A new provider is created for each call and disposed right after hashing.
                System.Security.Cryptography.SHA1 sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                byte[] bytes_in = encode.GetBytes(content);
                byte[] bytes_out = sha1.ComputeHash(bytes_in);
                sha1.Dispose();
                // BitConverter.ToString produces uppercase pairs joined by dashes, such as bytes
                // 0x0A,0xFF giving "0A-FF" and then "0AFF". A 20-byte SHA1 digest becomes 40 hex
                // characters.
                string result = BitConverter.ToString(bytes_out);
                result = result.Replace("-", "");
                return result;
            }
            catch (Exception ex)
            {

                // Callers always see a plain Exception carrying only the original message, for
                // example when content or encode is null.
                throw new Exception(ex.Message);
            }
        }
    }
}
