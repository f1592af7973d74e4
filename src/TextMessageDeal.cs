/*
 * Answers an incoming text message with waybill details looked up in the database. DealText and
 * DealPicText parse the incoming XML and take the trimmed Content as a lookup key. They pass it to
 * GetWaybillInfo and wrap the returned text with ReturnMsg.ReturnText. GetWaybillInfo turns the
 * key into a waybill ID by trying up to three queries in turn, can also load image URIs and the
 * company domain, and then formats company, number, tracking and volume lines. DealPicText also
 * appends a link to an image page when the waybill has images.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Xml;
using Dapper;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 文本消息类
    /// </summary>
    public class TextMessageDeal : System.Web.UI.Page
    {
        /// <summary>
        /// A single static logger shared by all instances and used to record each generated reply.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// 处理文本消息
        /// </summary>
        /// <param name="weixinXML"></param>
        /// <returns></returns>
        public string DealResult(string weixinXML, UserSession userSession)
        {
            // Passes both arguments straight to DealText and returns its reply XML.
            return DealText(weixinXML, userSession);
        }

        public string DealText(string weixinXML, UserSession userSession)
        {

            //步骤1：初始化XML
            XmlDocument xmlDoc = new XmlDocument();
            // A null XmlResolver means external resources such as DTDs or entities referenced in
            // the incoming XML are not fetched while loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(weixinXML);

            //步骤2：获得XML的根节点
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName("xml");
            // If the input has no element named xml, rootNode is null and the SelectSingleNode
            // calls below throw. The "//" paths search the whole document, so each one returns the
            // first matching element anywhere in it.
            XmlNode rootNode = nodeList[0];

            //步骤3：获取从微信服务器中传过来的各参数
            //消息接收方微信
            string toUser = rootNode.SelectSingleNode("//FromUserName").InnerText;
            //消息发送方微信
            string fromUser = rootNode.SelectSingleNode("//ToUserName").InnerText;
            //消息类型: text
            string MsgType = rootNode.SelectSingleNode("//MsgType").InnerText;
            //收到的文本
            string con = rootNode.SelectSingleNode("//Content").InnerText.ToString().Trim();

            // Filled by exactly one branch of the switch below.
            string resultXml = "";
            //步骤4：作出响应

            ReturnMsg msg = new ReturnMsg();

            string response = "";

            //获取当前登录公司
            string loginCompany = userSession.LoginCompany;

            #region 默认返回公司名
            // con has already been trimmed, so whitespace-only content arrives as "" and gets the
            // welcome reply. For example, a message of "  " trims to "" and the reply is the
            // welcome text with the login company name.
            switch (con)
            {
                //当收到空信息的时候，返回当前登录公司名
                case "":
                    response = "欢迎光临" + loginCompany + "。";
                    resultXml = msg.ReturnText(toUser, fromUser, response);
                    break;

                case null:
                    response = "欢迎光临" + loginCompany + "。";
                    resultXml = msg.ReturnText(toUser, fromUser, response);
                    break;

                default:
                    // Any non-empty text is used as a waybill lookup key. When nothing matches,
                    // GetWaybillInfo returns its fixed no-information text, so a reply is still
                    // produced.
                    response = GetWaybillInfo(con, userSession).Content;
                    resultXml = msg.ReturnText(toUser, fromUser, response);
                    break;
            }

            #endregion
            // The reply is logged after conversion by StringUtils.JsonToString. The value returned
            // is the unconverted resultXml.
            logger.Info("获取到的值：" + StringUtils.JsonToString(resultXml));
            return resultXml;
        }

        /// <summary>
        /// 处理图文消息
        /// </summary>
        /// <param name="weixinXML"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public string DealPicTextResult(string weixinXML, UserSession userSession)
        {
            // Passes both arguments to DealPicText and returns its reply XML.
            return DealPicText(weixinXML, userSession);

        }

        /// <summary>
        /// 处理图文消息
        /// </summary>
        /// <param name="weixinXML"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public string DealPicText(string weixinXML, UserSession userSession)
        {

            //步骤1：初始化XML
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(weixinXML);

            //步骤2：获得XML的根节点
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName("xml");
            XmlNode rootNode = nodeList[0];

            //步骤3：获取从微信服务器中传过来的各参数
            //消息接收方微信
            string toUser = rootNode.SelectSingleNode("//FromUserName").InnerText;
            //消息发送方微信
            string fromUser = rootNode.SelectSingleNode("//ToUserName").InnerText;
            //消息类型: text
            string MsgType = rootNode.SelectSingleNode("//MsgType").InnerText;
            //收到的文本
            string con = rootNode.SelectSingleNode("//Content").InnerText.ToString().Trim();
         
            string resultXml = "";
            //步骤4：作出响应

            ReturnMsg msg = new ReturnMsg();

            // This instance is replaced by the result of GetWaybillInfo below.
            WxResponseModel wxResponse = new WxResponseModel();

            //获取当前登录公司
            string loginCompany = userSession.LoginCompany;

            string response = "";

            string picUrl = "";

            string msgTitle = con;

            // Both flag strings must match exactly the literals GetWaybillInfo compares against,
            // "GetImage" and "GetDomainName". Otherwise the image list stays empty and no domain
            // is loaded.
            wxResponse = GetWaybillInfo(con, userSession, "GetImage", "GetDomainName");

            // Images are loaded only when a waybill was found, so the link is added only for a
            // found waybill with at least one image record.
            if (wxResponse.ImageList != null && wxResponse.ImageList.Count > 0)
            {
                // When the company has no domain configured, or the lookup returns null or blanks,
                // a fixed fallback domain is used.
                if (string.IsNullOrWhiteSpace(wxResponse.DomainName))
                {
                    wxResponse.DomainName = " https://waybill-h5.example/";
                }

                // Any "/#/" in the domain becomes "/", so a domain like "x/#/" gives
                // "x/pages/index/seeImage?...". Number is the raw trimmed key, and Sign is
                // computed from that same key by WayBillTwoDALHelper.CreateSeeImageSign.
                picUrl = wxResponse.DomainName.Replace("/#/", "/") + "pages/index/seeImage?Number=" + con + "&Sign=" + WayBillTwoDALHelper.CreateSeeImageSign(con);

                // The link goes after the waybill text, separated by a line of equals signs.
                response = wxResponse.Content + "==================\n" 
                    + "  查看图片请点击： " + picUrl;
            }
            else
            {
                response = wxResponse.Content;
            }

            // The reply is always a text message; the image link is part of the text rather than a
            // news article.
            resultXml = msg.ReturnText(toUser, fromUser, response);

            logger.Info("获取到的值：" + StringUtils.JsonToString(resultXml));
            return resultXml;
        }

        /// <summary>
        /// 获取运单信息
        /// </summary>
        /// <param name="contentrec">货号</param>
        /// <param name="userSession"></param>
        /// <param name="GetFirstImage"></param>
        /// <param name="GetDomainName"></param>
        /// <returns></returns>
        public WxResponseModel GetWaybillInfo(string contentrec, UserSession userSession, string GetFirstImage = null, string GetDomainName = null)
        {
            WxResponseModel wxResponse = new WxResponseModel();

            string response = "";//返回结果

           //运单ID
            long? WayBillId = 0;

            // Starts as an empty list, so the ImageList returned to callers is never null even
            // when no images are queried.
            List<String> ImageList = new List<string>();//图片内容

            #region 获取运单信息
            // A null, empty or whitespace key skips the database entirely. WayBillId stays 0, and
            // the result is the no-information text.
            if (!string.IsNullOrWhiteSpace(contentrec))
            {
                //判断是否使用的是运单ID
                using (SqlConnection SqlConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The first lookup matches the key against the waybill ID written as text or
                    // against FNUMBER. QueryFirstOrDefault<long> gives 0 when no row matches, so
                    // the == 0 tests below are the ones that decide whether to try further.
                    string Query = "select isnull(FID,0) FID from T_SAL_WAYBILL where CONVERT(varchar,FID)= @Content or FNUMBER= @Content ";
                    WayBillId = SqlConn.QueryFirstOrDefault<long>(Query, new { Content = contentrec });

                    //判断是否存在运单ID，不存在时，判断是否是运单号
                    if (WayBillId == null || WayBillId == 0)
                    {
                        // The second lookup runs only after the first gives 0 and matches the key
                        // against FEXPRESSNUMBER in the waybill view. The first query that returns
                        // a non-zero ID wins.
                        Query = "select isnull(a.FID,0) FID from T_SAL_WAYBILL a left join T_SAL_WAYBILL_V b on b.FWAYBILLID=a.FID  where b.FEXPRESSNUMBER= @Content ";
                        WayBillId = SqlConn.QueryFirstOrDefault<long>(Query, new { Content = contentrec });

                        if (WayBillId == null || WayBillId == 0)
                        {
                            // The third lookup runs only after both earlier ones give 0. It
                            // matches the key as a delivery express number and maps it back to the
                            // waybill through T_SAL_WAYBILL_E.
                            Query = "select isnull(FID,0) FID from T_SAL_WAYBILL where FID in (select a.FWAYBILLID from T_SAL_WAYBILL_E a left join T_SAL_DELIVERYEXPRESS b on b.FID=a.FEXPRESSID where FEXPRESSNO=@Content) ";
                            WayBillId = SqlConn.QueryFirstOrDefault<long>(Query, new { Content = contentrec });
                        }
                    }

                    // Image URIs are fetched only when the flag is exactly "GetImage" and an ID
                    // was found. Every image row of the waybill is returned in query order.
                    if (GetFirstImage == "GetImage" && WayBillId > 0)//获取图片信息
                    {

                        var sql = @"
                            select FIMAGEURI as ImageUri from T_SAL_WAYBILL_I where FWAYBILLID=@WaybillId ;";


                        ImageList = SqlConn.Query<string>(sql, new { WaybillId = WayBillId }, null, true).ToList();

                    }

                    // The domain comes through left joins from the waybill to its customer to the
                    // company, so it can be null when a link is missing. DealPicText handles that
                    // case with its fallback.
                    if (GetDomainName == "GetDomainName" && WayBillId > 0)//获取域名信息
                    {

                        var SQL = @"
                            SELECT TOP(1) c.FDomainName
                             FROM  T_SAL_WAYBILL a 
                            LEFT JOIN T_BD_CUSTOMER b on a.FCUSTOMERID = b.FID
                            left join T_BD_COMPANY c on b.FCOMPANY = c.FID
                             where a.fid=@WaybillId ";


                        // Only DomainName is set here; Content and ImageList are assigned at the
                        // end of the method.
                        wxResponse.DomainName = SqlConn.QueryFirstOrDefault<string>(SQL, new { WaybillId = WayBillId });
                    }
                }

                



            }

            #endregion

            // WayBillId is nullable, and a null ID compares as not greater than 0, so it also ends
            // in the no-information branch.
            if (WayBillId > 0)
            {
                //获取运单信息
                V_WayBillModel waybill = WayBillDALHelper.QueryWayBillDetailById(WayBillId.ToString(), userSession);//单子不大，现有数据库句柄即可

                // response starts empty, so the text opens with the company name line and then the
                // waybill number line.
                response = response + "公司名称：" + waybill.CompanyName + "\n";

                response = response + "运单号：" + waybill.Number + "\n";

                //运单追踪信息
                if (waybill.SupportTrackCollection != null && waybill.SupportTrackCollection.Count > 0)
                {
                    /****** 为了排序显示追踪信息 ******/
                    waybill.SupportTrackCollection = waybill.SupportTrackCollection.OrderBy(i => i.CreateDate).ToList();

                    // Counts tracking entries so that the stock name is added only to the first
                    // entry after sorting by CreateDate, which is the earliest one.
                    int i = 0;

                    using (SqlConnection SqlConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        foreach (var item in waybill.SupportTrackCollection)
                        {

                            // Each tracking entry adds a date line followed by a line with its
                            // track name.
                            response = response + item.CreateDate + "\n";

                            // Only the first entry gets the stock name, followed by a comma and
                            // placed before its track name, and only when the stock name is not
                            // empty.
                            if (i == 0 && !ToolClass.Transformation.IsEmpty(waybill.STOCKNAME))//获取第一条追踪信息的货区
                            {
                                response = response + StringHelper.ToStr(waybill.STOCKNAME, "") +","; 
                            }
                            response = response + item.TrackName + "\n";

                            i++;
                        }
                    }

                }

                // A dashed line separates the tracking section from the volume lines and is
                // written even when there is no tracking data.
                response += "------------------\n";

                //运单明细信息
                if (waybill.VolumeCollection != null && waybill.VolumeCollection.Count > 0)
                {
                    foreach (var item in waybill.VolumeCollection)
                    {
                        // Goods name and express number are hidden for two specific login company
                        // names; volume and quantity still show for every company.
                        if(!string.IsNullOrWhiteSpace(item.GoodsName) && userSession.LoginCompany != "东马" && userSession.LoginCompany != "菲律宾测试")
                            response = response + (item.GoodsName + "  ");
                        if (!string.IsNullOrWhiteSpace(item.ExpressNumber) && userSession.LoginCompany != "东马" && userSession.LoginCompany != "菲律宾测试")
                            response = response + (item.ExpressNumber + " ");
                        // Zero or negative volume and quantity are left out. A Volume of 1.5 with
                        // QTY 3 gives "1.5立方  3件".
                        if (item.Volume > 0)
                            response = response + (item.Volume + "立方  ");
                        if (item.QTY > 0)
                            response = response + (item.QTY + "件");

                        // Each volume item ends its own line, even when every field of the item
                        // was left out.
                        response += "\n";
                        
                    }
                }
            }
            else
            {
                // This text is the whole reply content when the key is blank or no lookup found a
                // waybill.
                response = "无信息";
            }

            wxResponse.Content = response;
            // ImageList is empty unless images were requested and the waybill ID was found.
            wxResponse.ImageList = ImageList;

            return wxResponse;

        }

    }
}
