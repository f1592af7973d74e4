/*
 * Lists paid waybills for one supplier code and exchanges them with a remote order service through
 * one SOAP endpoint. QueryWayBillInfo turns the model into a SQL filter for a paging helper.
 * YiCangPush loads waybills with their parcel dimensions, sends them as one batchCreateOrder call
 * and writes tracking numbers back for accepted orders. Print fetches a label URL and bumps the
 * print counter, and YiCangTrack maps a tracking reply to track rows. These three remote calls go
 * through turnOBJ, which carries the token and key read from app settings when the type first
 * loads.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Model;
using System.Net.Http.Headers;
using Font = iTextSharp.text.Font;
using Encoding = System.Text.Encoding;
using System.Drawing.Printing;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace MIROVIA.Services.LY.DAL
{
    public class YiCangDALHelper
    {
        /// <summary>
        /// Endpoint for every service call; a missing app setting makes ToString throw while the
        /// type initializes, so no member of the class can be used.
        /// </summary>
        public static string YCTrackUrl = ConfigurationManager.AppSettings["YCTrackUrl"].ToString();
        /// <summary>
        /// APIZH and APIMM are sent as appToken and appKey in every envelope built by turnOBJ.
        /// </summary>
        public static string APIZH = ConfigurationManager.AppSettings["APIZH"].ToString();
        public static string APIMM = ConfigurationManager.AppSettings["APIMM"].ToString();
        public static ILog logger = LogManager.GetLogger("logger");
        /// <summary>
        /// Returns one page of paid waybills with supplierCode 'YiCang', with the total row count
        /// in count. It also changes the caller's model: SalerId is cleared, a push suffix is cut
        /// from FormNO, and limit 0 becomes page 1 of 1000000 rows.
        /// </summary>
        public static DataTable QueryWayBillInfo(YiCangModel YiCangModel, out int count)
        { 
            string where = " 1=1 ";
            string ChannelTypeNumbers = "";
            // A positive SalerId filters by that saler (waybills with no saler stay visible) and is
            // then cleared on the model.
            if (YiCangModel != null && YiCangModel.SalerId != null && YiCangModel.SalerId > 0)
            {
                ChannelTypeNumbers = YiCangModel.SalerId.ToString();
                where += " and (a.SalerId=" + ChannelTypeNumbers + " or isnull(a.SalerId,0)=0)";
                YiCangModel.SalerId = null;
            }
            // Id is a nullable number, so it is appended unquoted as an exact match.
            if (YiCangModel.Id != null)
            {
                //匹配对应的数据
                where += " and a.Id=" + YiCangModel.Id + "";
            }

            if (!string.IsNullOrWhiteSpace(YiCangModel.BegEndDate))
            {
                // BegEndDate must read "start - end"; without the " - " separator strDateArr[1]
                // throws. The two DATEDIFF tests keep rows whose CreateDate falls on or between
                // both days, inclusive by day.
                string[] strDateArr = YiCangModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                where += string.Format(" and DATEDIFF(dd,a.CreateDate,'{0}')<=0 and DATEDIFF(dd,a.CreateDate,'{1}')>=0 ", SqlSafe(strDateArr[0]), SqlSafe(strDateArr[1]));
            }

            // The keyword is escaped and matched as a substring of number, marks, tracking number
            // or customer name.
            if (!string.IsNullOrWhiteSpace(YiCangModel.Keywords))
            {
                where += string.Format(" and (a.Number like '%{0}%' or a.Marks like '%{0}%'  or a.TrackNo like '%{0}%' or a.CustomerName like '%{0}%') ", SqlSafe(YiCangModel.Keywords));
            }

            // "-1" means no print filter and "1" means printed at least once; any other value,
            // null included, keeps only waybills never printed.
            if (YiCangModel.HavePrint != "-1")
            {
                if (YiCangModel.HavePrint == "1")
                {
                    where += string.Format(" and  PrintCount>0");
                }
                else
                {
                    where += string.Format(" and  PrintCount=0");
                }
            }
            // FormNO is required. A "_WAIT_PUSH" ending keeps waybills without a tracking number
            // and "_DONE_PUSH" keeps those with one; the ending is then cut off, so
            // "ABC_WAIT_PUSH" leaves FormNO as "ABC".
            if (!string.IsNullOrWhiteSpace(YiCangModel.FormNO))
            {
                if (YiCangModel.FormNO.EndsWith("_WAIT_PUSH"))
                {
                    where += " and isnull(a.TrackNo,'') = '' ";
                    var WAIT_PUSHIndex = YiCangModel.FormNO.IndexOf("_WAIT_PUSH");
                    YiCangModel.FormNO = YiCangModel.FormNO.Substring(0, WAIT_PUSHIndex);
                }
                else if (YiCangModel.FormNO.EndsWith("_DONE_PUSH"))
                {
                    where += " and isnull(a.TrackNo,'') <> '' ";
                    var WAIT_PUSHIndex = YiCangModel.FormNO.IndexOf("_DONE_PUSH");
                    YiCangModel.FormNO = YiCangModel.FormNO.Substring(0, WAIT_PUSHIndex);
                }
            }
            else
            {
                throw new Exception("数据异常，必须传入物流商代码！");
            }

            // A limit of 0 means every row: one page large enough to hold the whole result.
            if (YiCangModel.limit == 0)
            {
                YiCangModel.limit = 1000000;
                YiCangModel.page = 1;
            }

            string fields =
                    @"a.orderid, a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId,ActualDeclaredValue
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId ,b.ChannelName ChannelSupplierName  
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                                ,SupplierCode ,Account,PrintCount,PortName";
            string tables = " V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id ";
            where += @"   and supplierCode='YiCang' and a.PaymentStatus='已付款' ";
            // Newest waybills first, by descending id.
            DataTable table = ToolDAL.CurrencyDALHelper.GetPageList(fields, tables, where, out count, page: YiCangModel.page, limit: YiCangModel.limit,
                sidx: "  a.id desc");
            return table;
        }

        /// <summary>
        /// Builds one order per waybill id in YiCangModel.ids, pushes them all in a single request
        /// and returns the service's parsed reply unchanged.
        /// </summary>
        public static JObject YiCangPush(YiCangModel YiCangModel, UserSession oUserSession)
        {
            List<YiCangPush> list = new List<YiCangPush>();
            bool isBatch = false;
            // Only entries that parse as long reach the IN lists, which lets ids be concatenated
            // into the SQL below.
            string ids = SafeIdList(YiCangModel.ids);
            string sql = @" select a.id,a.Number,' 'shipping_method, PortNumber ,WEIGHT ,QTY ";
            sql += ",GoodsName,ActualDeclaredValue,'' hs_code,Address,Consignees,Tel,Postcode,City,State,b.FACCOUNT";
            sql += (" from V_SAL_WayBill a left join T_BD_CHANNEL_SUPPLIER b on a.CHANNELSUPPLIERID=b.fid  left join V_BD_SupportInfo c " +
                    " " +
                    " on  c.SupportInfoTypeId=3 and c.id=a.PortId where a.id in(" + ids + ");");
            sql += " select  FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT ,FWEIGHT  from T_SAL_WayBill_V where FWAYBILLID in("+ ids + ");";
            // Both statements run as one batch: Tables[0] holds waybill rows and Tables[1] their
            // parcel dimension rows.
            DataSet ds = SqlHelper.Query(sql);
            DataTable table = ds.Tables[0];
            DataTable Voltable = ds.Tables[1];
            foreach (DataRow rows in table.Rows)
            {
                
                YiCangPush group = new YiCangPush();
                List<ItemArr> itemlist = new List<ItemArr>();
                ItemArr item = new ItemArr();

                List<Volume> VolumeList = new List<Volume>();
                // Dimension rows are matched in memory by waybill id; a waybill with none is sent
                // with an empty Volume list.
                DataRow[] row = Voltable.Select(" FWAYBILLID='" + rows["id"].ToString() + "' ");
                foreach (DataRow row1 in row) {
                    Volume _item1 = new Volume();
                    _item1.length = row1["FLENGTH"].ToString();
                    _item1.width = row1["FWIDTH"].ToString();
                    _item1.height = row1["FHEIGHT"].ToString();
                    _item1.weight = row1["FWEIGHT"].ToString();
                    VolumeList.Add(_item1);
                }

                group.Volume =VolumeList;
                group.reference_no = rows["Number"].ToString();  //单据单号
                group.country_code = rows["PortNumber"].ToString();  //国际代码
                group.order_weight = rows["WEIGHT"].ToDecimal(); //重量
                // Shipping method is read from each waybill's own row, so every waybill is sent
                // with its own channel supplier's FACCOUNT.
                group.shipping_method = rows["FACCOUNT"].ToString();
                group.order_pieces = rows["QTY"].ToInt();
                string goodsName = rows["GoodsName"].ToString();
                // The invoice names come from goodsName. If patt matches, cnname is the name with
                // Latin letters removed; if a Latin letter appears, enname is the name with patt
                // runs removed. A purely Latin name keeps cnname "无" and sends itself as enname.
                string patt = "[\\u4e00-\\u9fa5]+";
                Regex re = new Regex(patt);

                item.invoice_enname = "nothing";//英文品名
                item.invoice_cnname = "无";//中文品名

                Regex re1 = new Regex("[a-zA-Z]");

                if (re.IsMatch(goodsName))
                {
                        item.invoice_cnname = Regex.Replace(goodsName, "[a-zA-Z]", "");
                }
                if (re1.IsMatch(goodsName))
                {
                        item.invoice_enname = Regex.Replace(goodsName, patt, "");
                }
                // Each order carries one item whose sku is the waybill id.
                item.sku = rows["id"].ToString();
                item.invoice_weight = rows["WEIGHT"].ToString();//重量
                item.invoice_quantity = rows["QTY"].ToString();//数量
                // Unit price is total declared value over quantity: 30 declared over 3 pieces
                // gives 10. A quantity that converts to 0 makes the decimal division throw.
                decimal price = rows["ActualDeclaredValue"].ToDecimal() / rows["QTY"].ToDecimal();
                item.invoice_unitcharge = price.ToString();//申报价格   部分渠道如果上传金额，风险较大，可以是用服务传，或者不传海关会看拆件申报
                itemlist.Add(item);
                group.ItemArr = itemlist;

                // The consignee comes from the waybill row; the email is a fixed value.
                group.Consignee = new Consignee();
                group.Consignee.consignee_street = rows["Address"].ToString();//地址
                group.Consignee.consignee_name = rows["Consignees"].ToString();//收件人姓名
                group.Consignee.consignee_telephone = rows["Tel"].ToString();//电话
                group.Consignee.consignee_postcode = rows["Postcode"].ToString();//邮编可传
                group.Consignee.consignee_province = rows["State"].ToString();//省
                group.Consignee.consignee_city = rows["City"].ToString();//城市
                group.Consignee.consignee_email = "orders@shipper.example";//邮箱可传
                list.Add(group);
            }
            // The full order list is logged as JSON before the single batchCreateOrder call.
            string jsonString = JsonConvert.SerializeObject(list);
            logger.Info(jsonString);
            JObject jsonO = turnOBJ(jsonString, "batchCreateOrder");
            // Result holds one entry per submitted order, matched back to waybills through
            // reference_no.
            JArray ja = jsonO["Result"].Value<JArray>();
            logger.Info("易仓推送日志："+ja);
            // Each entry whose ask is not "Failure" adds an update that stores the tracking number
            // and order code and marks the waybill complete and shipped. The empty-TrackNo
            // condition stops a waybill that already has a tracking number from being overwritten.
            if (ja != null && ja.Count > 0)
            {
                sql = "";
                int result;
                foreach (var obj in ja)
                {
                    if (obj["ask"].ToString() == "Failure")//检查ASK状态
                    {
                    }
                    else
                    sql += "update T_SAL_WAYBILL set fTrackNo = '" + SqlSafe(obj["shipping_method_no"]?.ToString()) + "',forderid='" + SqlSafe(obj["order_code"]?.ToString())+ "',FISCOMPLETE=1"
                                + ",FMODIFYDATE=GETDATE(),fstatus='已出货',FDELIVERYDATE=GETDATE() where fnumber='" + SqlSafe(obj["reference_no"]?.ToString()) + "' and isnull(fTrackNo,'') =''";

                }
                // All updates are concatenated and run as one batch after the loop.
                result = SqlHelper.ExecuteSQL(sql);
            }
            return jsonO;
        }
        //打印
        public static string Print(YiCangModel YiCangModel)
        {

            // The label is requested with FTRACKNO as reference_no. The print counter is only
            // updated after url has been read, so a reply without url throws before any count
            // changes.
            JObject ob = turnOBJ("{\"reference_no\":\"" + YiCangModel.FTRACKNO + "\",\"label_type\":\"1\"}", "getLabelUrl");
            string url = ob["url"].ToString();
            // A null print count becomes 1, and any other count goes up by one.
            SqlHelper.ExecuteSQL("update T_SAL_WAYBILL set fprintcount=case when fprintcount is null then 1 else fprintcount+1 end where FTRACKNO='" +
                SqlSafe(YiCangModel.FTRACKNO) + "'");
            return url;
        }

        //轨迹查询

        public static List<V_SupportTrackModel> YiCangTrack(string TrackNO)
        {
            // One code is queried; only Data[0].Detail is read, and each detail entry becomes one
            // track row.
            JObject a = turnOBJ("{\"codes\":[\"" + TrackNO + "\"],\"lang\":\"CN\"}", "getCargoTrack");
            JToken b = a["Data"];
            JToken c = b[0];
            JArray aa = c.Value<JArray>("Detail");
            JArray ja = aa;
            List<V_SupportTrackModel> list = new List<V_SupportTrackModel>();
            foreach (JObject alist in ja) {
                V_SupportTrackModel list1 = new V_SupportTrackModel();
                // Comment and area are joined with a space; a missing track_area leaves a trailing
                // space.
                list1.TrackName = alist["Comment"].ToString() + " " + alist["track_area"]?.ToString();
                list1.CreateDate = alist["Occur_date"].ToString();
                list.Add(list1);
            }
            return list;
        }

        /// <summary>
        /// Wraps postContent as paramsJson in a SOAP callService envelope with the service name,
        /// posts it, and parses the JSON found inside the reply's response element.
        /// </summary>
        private static JObject turnOBJ(string postContent, string batchCreateOrder)
        {
            // Every service call uses this one SOAP envelope; postContent is XML-escaped into
            // paramsJson, and the service name goes in the service element.
            postContent = "<?xml version=\"1.0\" encoding=\"utf-8\"?><SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ns1=\"http://www.example.org/Ec/\">" +
                    "    <SOAP-ENV:Body>     <ns1:callService>       <paramsJson>" + System.Security.SecurityElement.Escape(postContent) + "</paramsJson>        <appToken>" + APIZH + "</appToken>        <appKey>" + APIMM + "</appKey>        <service>" + batchCreateOrder + "</service>     </ns1:callService>   </SOAP-ENV:Body> </SOAP-ENV:Envelope>";
            string postType = "application/xml";
            string orderResData = CommonFun.HttpPostData(YCTrackUrl, postContent, Encoding.UTF8, postType);

            // The JSON is the text between the first "<response>" and the next "</response>"; a
            // reply without "<response>" makes rString[1] throw.
            var rString = orderResData.Split(new string[] { "<response>" }, StringSplitOptions.None);
            var responseTail = rString[1];
            var result = responseTail.Split(new string[] { "</response>" }, StringSplitOptions.None);
            var responseString = result[0];
            return JsonConvert.DeserializeObject<JObject>(responseString);
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal: a'b becomes
        /// a''b. Null stays null and formats as an empty string.
        /// </summary>
        private static string SqlSafe(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Rebuilds a comma list from the entries that parse as long, normalized by long.ToString.
        /// " 007,x,12" gives "7,12", and null or empty input gives "".
        /// </summary>
        private static string SafeIdList(string ids)
        {
            List<string> idList = new List<string>();
            foreach (string id in (ids ?? "").Split(','))
            {
                long value;
                if (long.TryParse(id.Trim(), out value))
                {
                    idList.Add(value.ToString());
                }
            }
            return string.Join(",", idList);
        }
    }
}
