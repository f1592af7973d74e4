/*
 * Queries, pushes, prints and tracks waybills handled by the DPE channel supplier, linking the
 * local waybill tables to that carrier's HTTP API. QueryWayBillInfo turns a DPEModel into a SQL
 * filter and returns one page of matching waybills. DPEPush reads one waybill with its volume and
 * declaration rows and checks them. It posts them as JSON with a token from GetToken, then writes
 * the returned tracking number back. Print asks the API for a label URL and raises the print
 * count, and DPETrack posts an XML query to a separate tracking address and maps the reply into
 * track models.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Model;
namespace MIROVIA.Services.LY.DAL
{
    public class DPEDALHelper
    {
        /// <summary>
        /// Base address for the JSON services; each call appends a script name such as
        /// LoginService.php to it, so a configured value must end with a slash. The built-in value
        /// is used only when the AppSettings key is absent.
        /// </summary>
        public static string DPEPostUrl = ConfigurationManager.AppSettings["DPEPostUrl"] == null ? "http://www.dpe.net.cn/API/" : ConfigurationManager.AppSettings["DPEPostUrl"];
        /// <summary>
        /// Account number sent to the login service and also sent as UserNo in every push and print
        /// request.
        /// </summary>
        public static string DPEAPIZH = ConfigurationManager.AppSettings["DPEAPIZH"] == null ? "YOUR_DPE_ACCOUNT" : ConfigurationManager.AppSettings["DPEAPIZH"];
        public static string DPEAPIMM = ConfigurationManager.AppSettings["DPEAPIMM"] == null ? "YOUR_DPE_PASSWORD" : ConfigurationManager.AppSettings["DPEAPIMM"];
        public static string DPETrackUrl = ConfigurationManager.AppSettings["DPETrackUrl"] == null ? "http://www.dpe.net.cn/POD/PODQueryServices.php" : ConfigurationManager.AppSettings["DPETrackUrl"];
        public static log4net.ILog logger = log4net.LogManager.GetLogger("logger");
        /// <summary>
        /// Builds the WHERE text by appending " and ..." clauses to " 1=1 ", so each optional
        /// filter can be added on its own. The passed model is changed along the way: SalerId,
        /// FormNO, limit and page may be rewritten. The total row count comes back through count
        /// from GetPageList.
        /// </summary>
        public static DataTable QueryWayBillInfo(DPEModel DPEModel, out int count)
        {
            string where = " 1=1 ";
            string Salerstr = "";
            // The saler filter also keeps waybills with no saler (null or 0). SalerId is then set
            // to null on the model, so later code reading the model no longer sees it.
            if (DPEModel != null && DPEModel.SalerId > 0)
            {
                Salerstr = DPEModel.SalerId.ToString();
                where += " and (a.SalerId=" + Salerstr + " or isnull(a.SalerId,0)=0)";
                DPEModel.SalerId = null;
            }
            if (DPEModel.Id != null)
            {
                where += " and a.Id=" + DPEModel.Id;
            }
            // BegEndDate is expected as "start - end", split on " - "; both days are inclusive
            // through DATEDIFF by day. Input without that separator leaves no strData[1] and the
            // Format call throws. Single quotes are doubled so each value stays inside its SQL
            // literal.
            if (!string.IsNullOrWhiteSpace(DPEModel.BegEndDate))
            {
                string[] strData = DPEModel.BegEndDate.Split(new[] { " - " }, StringSplitOptions.None);
                where += string.Format(" and DATEDIFF(dd,a.CreateDate,'{0}')<=0 and DATEDIFF(dd,a.CreateDate,'{1}')>=0 ", strData[0].Replace("'", "''"), strData[1].Replace("'", "''"));
            }
            // Keywords are matched as a substring of number, marks, tracking number or customer
            // name; any one match keeps the row.
            if (!string.IsNullOrWhiteSpace(DPEModel.Keywords))
            {
                where += string.Format(" and (a.Number like '%{0}%' or a.Marks like '%{0}%'  or a.TrackNo like '%{0}%' or a.CustomerName like '%{0}%') ", DPEModel.Keywords.Replace("'", "''"));
            }
            // "-1" turns the print filter off, "1" keeps waybills printed at least once, and any
            // other value keeps only unprinted ones.
            if (DPEModel.HavePrint != "-1")
            {
                if (DPEModel.HavePrint == "1")
                {
                    where += string.Format(" and  PrintCount>0");
                }
                else
                {
                    where += string.Format(" and  PrintCount=0");
                }
            }
            // FormNO is required; without it the method throws. A "_WAIT_PUSH" suffix keeps
            // waybills that have no tracking number yet, and "_DONE_PUSH" keeps those that have
            // one. The suffix is then cut off the model, so "X_WAIT_PUSH" becomes "X".
            if (!string.IsNullOrWhiteSpace(DPEModel.FormNO))
            {
                if (DPEModel.FormNO.EndsWith("_WAIT_PUSH"))
                {
                    where += " and isnull(a.TrackNo,'') = '' ";
                    int ShippingMethodid = DPEModel.FormNO.IndexOf("_WAIT_PUSH");
                    DPEModel.FormNO = DPEModel.FormNO.Substring(0, ShippingMethodid);
                }
                else if (DPEModel.FormNO.EndsWith("_DONE_PUSH"))
                {
                    where += " and isnull(a.TrackNo,'') <> '' ";
                    int ShippingMethodid = DPEModel.FormNO.IndexOf("_DONE_PUSH");
                    DPEModel.FormNO = DPEModel.FormNO.Substring(0, ShippingMethodid);
                }
            }
            else
            {
                throw new Exception("数据异常，必须传入物流商代码！");
            }
            // A limit of 0 means "all rows": page 1 with up to 1,000,000 rows.
            if (DPEModel.limit == 0)
            {
                DPEModel.limit = 1000000;
                DPEModel.page = 1;
            }
            string strField = @"a.orderid, a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId,ActualDeclaredValue
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark ,b.ChannelName ChannelSupplierName                                                             
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                                ,SupplierCode ,Account,PrintCount,PortName";
            // Although b is left-joined, the supplierCode='DPE' condition added next drops every
            // row without a matching DPE supplier.
            string strTable = @" V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id ";
            where += "   and b.supplierCode='DPE'";
            // Newest waybills first, by id descending.
            return ToolDAL.CurrencyDALHelper.GetPageList(strField, strTable, where, out count, DPEModel.page, DPEModel.limit, "  a.id desc");
        }
        /// <summary>
        /// 获取tokens
        /// </summary>
        /// <returns></returns>
        public static string GetToken()
        {
            // Logs in with the configured account and password as a JSON body and returns the
            // "token" field of the reply. Every push and print calls this again, so no token is
            // cached between calls.
            var data = new { UserNo = DPEAPIZH, Password = DPEAPIMM };
            string jdata = JsonConvert.SerializeObject(data);
            string str = WayBillDALHelper.HttpPostData(DPEPostUrl + "LoginService.php", jdata, Encoding.UTF8, "application/json", null);
            JObject jo = Transformation.ToJObject(str);
            return jo["token"].ToString();
        }
        /// <summary>
        /// Returns true only when the API result array is non-empty and its first entry has code 1.
        /// An empty result ("[]") returns false, and any other code throws with the API's message.
        /// </summary>
        public static bool DPEPush(DPEModel DPEModel)
        {
            DPEPush DPEPush = new DPEPush();
            bool result = false;
            // The ids text is reduced to numeric entries before being placed into the three IN
            // lists below.
            string ids = SafeIdList(DPEModel.ids);
            // One batch returns three result sets: waybill header with supplier account (table 0),
            // box dimensions (table 1) and declared goods (table 2).
            string sql = @" select b.FACCOUNT,a.id,a.Number, a.Marks,a.GoodsNatureId,a.PortNumber,a.PortName ,a.WEIGHT ,a.QTY ,GoodsName,ActualDeclaredValue ";
            sql += @",'' hs_code,Address,Consignees,Tel,Postcode,City,Area,State,b.FACCOUNT,a.CHANNELSUPPLIERID";
            sql += $@"  from V_SAL_WayBill a
 left join T_BD_CHANNEL_SUPPLIER b on a.CHANNELSUPPLIERID=b.fid  
 left join V_BD_SupportInfo c  on  c.SupportInfoTypeId=3 and c.id=a.PortId  where a.id in({ids})";
            sql += $@" select  FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT ,FWEIGHT,FQTY  from T_SAL_WayBill_V where FWAYBILLID in({ids});";
            sql += $@"select* from T_SAL_WAYBILL_D where FWAYBILLID in({ids});";
            DataSet ds = SqlHelper.Query(sql);
            // Only the first selected waybill is pushed even when several ids are passed; rows of
            // the other two tables that belong to other waybills are skipped below.
            DataRow dr = ds.Tables[0].Rows[0];
            DataTable vDT = ds.Tables[1];
            DataTable goodsDT = ds.Tables[2];
            // The token is fetched only after the database read, just before the request is
            // assembled.
            DPEPush.Token = GetToken();
            DPEPush.UserNo = DPEAPIZH;
            List<WayBillData> datalist = new List<WayBillData>();
            WayBillData wbddata = new WayBillData();
            wbddata.SNo = dr["Number"].ToString();
            wbddata.Consignee = dr["Consignees"].ToString();
            wbddata.ConsigneeAdd1 = dr["Address"].ToString();
            wbddata.ConsigneeCountry = dr["PortNumber"].ToString();
            wbddata.ConsigneeZIP = dr["Postcode"].ToString();
            // PortNumber fills both the country and the ISO code fields.
            wbddata.ConsigneeISOCode = dr["PortNumber"].ToString();
            wbddata.ConsigneeTel = dr["Tel"].ToString();
            wbddata.PCS = Transformation.ToInt(dr["QTY"]);
            wbddata.GPCS = Transformation.ToInt(dr["QTY"]);
            // Weight is multiplied by 1000 before conversion to an integer, e.g. 1.5 becomes 1500.
            wbddata.Weight = Transformation.ToInt(Transformation.ToDecimal(dr["Weight"]) * 1000);
            wbddata.Channel = dr["FACCOUNT"].ToString();
            // GoodsNatureId 4 is sent as attr 0; every other value, including an empty one, is
            // sent as 1.
            wbddata.attr = Transformation.ToInt(dr["GoodsNatureId"]) == 4 ? 0 : 1;
            wbddata.orderno = dr["Marks"].ToString();
            string vols = "";
            // Each dimension row adds one "L*W*H," entry per unit of FQTY, e.g. 40,30,20 with FQTY
            // 2 gives "40*30*20,40*30*20,". A row with FQTY 0 adds nothing.
            for (int i = 0; i < vDT.Rows.Count; i++)
            {
                DataRow drs = vDT.Rows[i];
                if (drs["FWAYBILLID"].ToString() != dr["id"].ToString()) continue;
                for (int j = 0; j < Transformation.ToInt(drs["FQTY"]); j++)
                {
                    vols = vols + Transformation.ToInt(drs["FLENGTH"]) + "*" + Transformation.ToInt(drs["FWIDTH"]) + "*" + Transformation.ToInt(drs["FHEIGHT"]) + ",";
                }
            }
            // Removes the trailing comma left by the loop.
            if (vols != "")
            {
                vols = vols.Substring(0, vols.Length - 1);
            }
            decimal? amount = 0;
            string cnent = "", engnet = "";

            // Sums FAMOUNT over this waybill's declaration rows and joins the Chinese and English
            // declared names with commas.
            for (int i = 0; i < goodsDT.Rows.Count; i++)
            {
                DataRow drs = goodsDT.Rows[i];
                if (drs["FWAYBILLID"].ToString() != dr["id"].ToString()) continue;
                amount = amount + Transformation.ToDecimal(drs["FAMOUNT"]);
                cnent = cnent + drs["FDECLARENAME"].ToString() + ",";
                engnet = engnet + drs["FDECLAREENNAME"].ToString() + ",";
            }
            if (cnent != "")
            {
                cnent = cnent.Substring(0, cnent.Length - 1);
            }
            if (engnet != "")
            {
                engnet = engnet.Substring(0, engnet.Length - 1);
            }
            wbddata.DeclValue = amount;
            wbddata.GoodsChn = cnent;
            wbddata.GoodsEng = engnet;
            // These checks run after the token call but before the waybill post. Missing marks, a
            // zero total, no dimensions or no declared names throw, and nothing is sent to the
            // waybill service.
            if (string.IsNullOrWhiteSpace(wbddata.orderno))
            {
                throw new Exception("请输入唛头");
            }
            if (amount == 0)
            {
                throw new Exception("请输入申报金额");
            }
            //申报 品名/英文品名
            //体积
            if (vols == "")
            {
                throw new Exception("请录入体积信息");
            }
            if (string.IsNullOrWhiteSpace(cnent))
            {
                throw new Exception("请在申报信息那填入品名");
            }
            if (string.IsNullOrWhiteSpace(engnet))
            {
                throw new Exception("请在申报信息那填入英文品名");
            }
            wbddata.vols = vols;
            datalist.Add(wbddata);
            DPEPush.WayBillData = datalist;
            string data = JsonConvert.SerializeObject(DPEPush);
            string str = WayBillDALHelper.HttpPostData(DPEPostUrl + "WaybillInputService.php", data, Encoding.UTF8, "application/json", null);
            JObject jo = Transformation.ToJObject(str);
            // "[]" means the API returned no entries, so result stays false and nothing is
            // written.
            if (jo["result"].ToString() != "[]")
            {
                JArray logArray = JArray.Parse(jo["result"].ToString());
                JObject objChildren = (JObject)logArray[0];
                if (Transformation.ToInt(objChildren["code"]) == 1)
                {
                    // Stores the returned waybill number, marks the waybill complete and stamps
                    // the modify and delivery dates. The fTrackNo-empty condition leaves an
                    // already tracked waybill unchanged.
                    sql = "update T_SAL_WAYBILL set fTrackNo = '" + objChildren["waybillno"]?.ToString()?.Replace("'", "''") + "' ,FISCOMPLETE=1,FMODIFYDATE=GETDATE(),FDELIVERYDATE=GETDATE() where fnumber='" + dr["Number"].ToString().Replace("'", "''") + "' and isnull(fTrackNo,'') =''";
                    SqlHelper.ExecuteSQL(sql);
                    result = true;
                }
                else
                {
                    throw new Exception("推送失败：" + objChildren["msg"]);
                }
            }
            return result;
        }
        /// <summary>
        /// Splits on commas, trims each piece and keeps only pieces that parse as a long, e.g. "
        /// 12, x,34" becomes "12,34". Null or empty input returns an empty string.
        /// </summary>
        private static string SafeIdList(string ids)
        {
            if (string.IsNullOrEmpty(ids))
            {
                return "";
            }
            long id;
            return string.Join(",", ids.Split(',').Select(s => s.Trim()).Where(s => long.TryParse(s, out id)));
        }
        /// <summary>
        /// Requests a label for DPEModel.TrackNo with Logo off. On code 1 it raises the print count
        /// and returns the "url" field; any other code throws with the API's msg.
        /// </summary>
        public static string Print(DPEModel DPEModel)
        {
            DPEPush DPEPush = new DPEPush();
            bool result = false;
            DPEPush.Token = GetToken();
            DPEPush.UserNo = DPEAPIZH;
            DPEPush.Logo = false;
            List<WayBillData> datalist = new List<WayBillData>();
            WayBillData wbddata = new WayBillData();
            wbddata.WayBillNo = DPEModel.TrackNo;
            datalist.Add(wbddata);
            DPEPush.WayBillData = datalist;
            string data = JsonConvert.SerializeObject(DPEPush);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            string str = WayBillDALHelper.HttpPostData(DPEPostUrl + "getWaybillPdfService.php", data, Encoding.UTF8, "application/text", null);
            JObject jo = Transformation.ToJObject(str);
            JArray logArray = JArray.Parse(jo["result"].ToString());
            JObject objChildren = (JObject)logArray[0];
            if (Transformation.ToInt(objChildren["code"]) == 1)
            {
                // The update matches on DPEModel.FTRACKNO; prefixing "" turns a null value into an
                // empty string before the quotes are doubled. A null print count becomes 1,
                // otherwise it goes up by one.
                SqlHelper.ExecuteSQL("update T_SAL_WAYBILL set fprintcount=case when fprintcount is null then 1 else fprintcount+1 end where FTRACKNO='" + ("" + DPEModel.FTRACKNO).Replace("'", "''") + "'");
                return objChildren["url"].ToString();
            }
            else
            {
                throw new Exception(objChildren["msg"].ToString());
            }
        }
        public static List<Model.V_SupportTrackModel> DPETrack(string TrackNO)
        {
            bool result = false;
            // The tracking number is XML-escaped so characters such as < or & cannot break the
            // request body.
            string sendStr = @"<PODQueryRequest>
<CN>" + System.Security.SecurityElement.Escape(TrackNO) + @"</CN>
</PODQueryRequest>";
            // The tracking query posts to its own address (DPETrackUrl), separate from DPEPostUrl.
            string str = WayBillDALHelper.HttpPostData(DPETrackUrl, sendStr, Encoding.UTF8, "application/xml", null);
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, the parser does not fetch external DTDs or entities named in the
            // reply.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(str);
            List<Model.V_SupportTrackModel> lists = new List<Model.V_SupportTrackModel>();
            // A reply whose root is not TRACKS yields an empty list rather than an error.
            XmlNode select = xmlDoc.SelectSingleNode("/TRACKS");
            if (select != null)
            {
                //后面拿列表需要用到
                XmlNodeList nodeList = xmlDoc.SelectNodes("/TRACKS/TRACK");
                //遍历列表取值
                foreach (XmlNode xn in nodeList)
                {
                    // 运单号
                    string AWB = xn.SelectSingleNode("AWB").InnerText;
                    //检录事务所
                    string Location = xn.SelectSingleNode("Location").InnerText;
                    //轨迹时间
                    string TrackDateTime = xn.SelectSingleNode("TrackDateTime").InnerText;
                    ////讯息内容
                    string TrackStatus = xn.SelectSingleNode("TrackStatus").InnerText;
                    // Each TRACK node becomes one entry holding its status text and time string as
                    // given by the service, in document order.
                    Model.V_SupportTrackModel trackdata = new Model.V_SupportTrackModel();
                    trackdata.TrackName = TrackStatus;
                    trackdata.CreateDate = TrackDateTime;
                    lists.Add(trackdata);

                }
            }
            return lists;
        }
    }

}
