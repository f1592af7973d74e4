/*
 * Wraps calls to the WanLiFu order service and the waybill tables they touch. Each of the four
 * request methods follows the same sequence: build a ZmRequest, fetch a token, set it, set form
 * data, post, then deserialize the JSON reply. WanLiFuPush reads one waybill row, maps it into an
 * order and, on success, writes the returned numbers into T_SAL_WAYBILL. Print sends a model's
 * FTRACKNO as orderId and counts a print on the waybill whose FTRACKNO matches, the column the
 * push fills. QueryWayBillInfo builds a filtered, paged waybill list for one supplier code; shared
 * state is only the static logger and three settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using log4net;
using System.Data.SqlClient;
using MIROVIA.Services.LY.DAL.ToolClass;
using System.Configuration;
using Quartz.Impl.Triggers;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json.Converters;
using MIROVIA.Services.LY.DAL.ToolDAL;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// All members are static, so every call shares the same logger and configured endpoint and
    /// credentials.
    /// </summary>
    public class WanLiFuDALHelper
    {
        public static log4net.ILog logger = log4net.LogManager.GetLogger("logger");
        /// <summary>
        /// Each setting falls back only when its key is absent, because only null is tested; an
        /// empty value is kept as is. The three values are read once, when the class is first used.
        /// </summary>
        public static string WanLiFuPostUrl = ConfigurationManager.AppSettings["WanLiFuPostUrl"] == null ? "https://ois.intelink.net.cn/" : ConfigurationManager.AppSettings["WanLiFuPostUrl"];
        public static string WanLiFuAPIZH = ConfigurationManager.AppSettings["WanLiFuAPIZH"] == null ? "YOUR_API_ACCOUNT" : ConfigurationManager.AppSettings["WanLiFuAPIZH"];
        public static string WanLiFuAPIMM = ConfigurationManager.AppSettings["WanLiFuAPIMM"] == null ? "YOUR_API_SECRET" : ConfigurationManager.AppSettings["WanLiFuAPIMM"];
/// <summary>
/// 查询物流产品
/// </summary>
/// <param name="WanLiFuModel"></param>
/// <returns></returns>
public static object GetProductList(WanLiFuModel WanLiFuModel)
{
    //首先创建ZmRequest类的实例
    MIROVIA.Services.LY.DAL.ZmRequest req = new MIROVIA.Services.LY.DAL.ZmRequest(WanLiFuAPIZH, WanLiFuAPIMM, "slnkda", "1.0");
    //调用获取token方法
    var conToken = req.getToken(WanLiFuPostUrl+ "/auth/access/token");
    //调用setToken()方法
    req.setToken(conToken);
    // No filter data is sent, so the product list request carries only the token.
    Dictionary<string, string> datas = new Dictionary<string, string>();
    req.setDatas(datas);
    //调用request 方法，第二个参数为请求的类型，POST or GET

    var result = req.request(WanLiFuPostUrl + "ois/order/getProductList",
         "POST");
    // The reply is returned as a Root typed as object; a malformed reply fails in deserialization
    // rather than returning null.
    return JsonConvert.DeserializeObject<Root>(result); //返回JSON结果
}

#region 推送万里富
/// <summary>
/// 推送万里富
/// </summary>
/// <param name="WanLiFuModel"></param>
/// <returns></returns>
public static Root WanLiFuPush(WanLiFuModel WanLiFuModel)
{
    // Filled only on the single-id path; the several-id branch returns before it is used.
    var model = new WanLiFuPush();
    // For example " 12, 12,x,15" becomes "12,12,15", and Distinct below pushes 12 once and then
    // 15.
    var ids = SafeIds(WanLiFuModel.ids);
    // The order below carries one waybill, so several ids are pushed one at a time; the first
    // refused answer is returned, else the last one.
    if (ids.Contains(","))
    {
        Root answer = null;
        foreach (string id in ids.Split(',').Distinct())
        {
            // Each recursive call runs the whole single-id path, including its own token request.
            answer = WanLiFuPush(new WanLiFuModel { ids = id });
            if (answer.result_code != 0) break;
        }
        return answer;
    }
    // The two SELECT statements run as one batch, so the DataSet returns them as Tables[0] and
    // Tables[1].
    string queryPostSql = $@" select b.FACCOUNT,a.id,a.Number, a.PortNumber ,a.WEIGHT ,a.QTY ,GoodsName,ActualDeclaredValue ";
    // hs_code is selected as an empty literal, not read from any table.
    queryPostSql += ",'' hs_code";
    queryPostSql += $@",Address,Consignees,Tel,Postcode,City,Area,State,b.FACCOUNT,b.FFULLNAME,a.CHANNELSUPPLIERID";

    queryPostSql += $@"  from V_SAL_WayBill a 
 left join T_BD_CHANNEL_SUPPLIER b on a.CHANNELSUPPLIERID=b.fid  
 left join V_BD_SupportInfo c  on  c.SupportInfoTypeId=3 and c.id=a.PortId  where a.id in({ids})";
    queryPostSql += $@" select  FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT ,FWEIGHT  from T_SAL_WayBill_V where FWAYBILLID in({ids})";
    // ids reaches this point as one numeric id, because SafeIds keeps only parts that parse as
    // long.
    DataSet ds = SqlHelper.Query(queryPostSql);
    // ids holds one id here; the second result set (package dimensions) is read but not used. An
    // id list with no valid numbers yields "in()" and the query fails before any request is sent.
    if (ds.Tables[0].Rows.Count == 0)
        throw new Exception("推送失败：找不到需要推送的运单");
    DataRow dr = ds.Tables[0].Rows[0];
    //首先创建ZmRequest类的实例
    MIROVIA.Services.LY.DAL.ZmRequest req = new MIROVIA.Services.LY.DAL.ZmRequest(WanLiFuAPIZH, WanLiFuAPIMM, "slnkda", "1.0");

    //调用获取token方法
    var conToken = req.getToken(WanLiFuPostUrl+"/auth/access/token");
    //调用setToken()方法
    req.setToken(conToken);
    // FACCOUNT decides the remark below and is also sent as hubInCode.
    var FACCOUNT = dr["FACCOUNT"].ToString();
    model.ccPayment = "PP";//或CC冲税
    model.cctaxPayment = "CC";
    model.codCharge = 0;
    model.codChargeCur = "CNY";

    // This is a substring test, not a list lookup: any FACCOUNT that appears inside "116,117",
    // such as "116", "117" or "16", sets the remark.
    if ("116,117".LastIndexOf(FACCOUNT) > -1)
    {
        // FFULLNAME comes from the channel supplier in the select list.
        model.remark = dr["FFULLNAME"].ToString();
    }
    model.decValueCur = "CNY";
    // The waybill Number is the order's reference and is the key the success update matches on.
    model.referenceno = dr["Number"].ToString();
    model.hubInCode = dr["FACCOUNT"].ToString();

    model.pcs = Transformation.ToInt(dr["QTY"]);
    model.weig = Transformation.ToDecimal(dr["WEIGHT"]);
    // The consignee value fills both company and recipient name.
    model.reCompany = dr["Consignees"].ToString();
    model.reName = dr["Consignees"].ToString();
    model.reTel = dr["Tel"].ToString();
    model.reZip = dr["Postcode"].ToString();
    model.reAddr = dr["Address"].ToString();
    // The country code is the number of the port joined through PortId.
    model.reCountryCode = dr["PortNumber"].ToString();
    model.reState = dr["State"].ToString();
    model.reCity = dr["City"].ToString();
    model.reDistrict = dr["Area"].ToString();

    // Exactly one invoice line is sent: the goods name fills both descriptions, the waybill
    // quantity is the line quantity and the declared value is the price.
    List<oisInvoices> invoices = new List<oisInvoices>();
    var invoice = new oisInvoices();
    invoice.descrName = dr["GoodsName"].ToString();
    invoice.eDescrNamee = dr["GoodsName"].ToString();
    invoice.qty = Transformation.ToInt(dr["QTY"]);
    invoice.price = Transformation.ToDecimal(dr["ActualDeclaredValue"]);
    invoices.Add(invoice);
    model.oisInvoices = invoices;
    var body = JsonConvert.SerializeObject(model);

    Dictionary<string, string> datas = new Dictionary<string, string>();
    // The serialized order is posted as a single form field named body1.
    datas.Add("body1", body);
    req.setDatas(datas);
    // The full order JSON, including recipient details, is written to the info log before sending.
    logger.Info("推送万里富的值日志:" + body);

    //调用request 方法，第二个参数为请求的类型，POST or GET

    var result = req.request(WanLiFuPostUrl + "ois/order/createOrder",
         "POST");
    Root root = JsonConvert.DeserializeObject<Root>(result);

    // Only a zero result_code writes back; the update matches an empty or NULL fTrackNo so a
    // waybill that already has a tracking number is never overwritten, and a repeated push leaves
    // the first number in place.
    if (root.result_code == 0)
    {
        // The reply fields are stored crosswise: orderId becomes fTrackNo, refno becomes forderid
        // and oddNo becomes fCustNumer. The update also marks the waybill complete and stamps the
        // modify and delivery dates.
        queryPostSql = " update T_SAL_WAYBILL set fTrackNo = @TrackNo" +
            ",forderid=@OrderId,fCustNumer=@CustNumer" +
            " ,FISCOMPLETE=1,FMODIFYDATE=GETDATE(),FDELIVERYDATE=GETDATE() where fnumber=@Number and isnull(fTrackNo,'') =''";
        SqlHelper.Query(queryPostSql, new SqlParameter[]
        {
            new SqlParameter("@TrackNo", Convert.ToString(root.body.orderId)),
            new SqlParameter("@OrderId", Convert.ToString(root.body.refno)),
            new SqlParameter("@CustNumer", Convert.ToString(root.body.oddNo)),
            new SqlParameter("@Number", dr["Number"].ToString())
        });
    }
    // Returned whatever result_code is; a non-zero code leaves the table unchanged and is left to
    // the caller.
    return root; //返回JSON结果
}
#endregion

/// <summary>
/// 万里富 打印面单
/// </summary>
/// <param name="WanLiFuModel"></param>
/// <returns></returns>
public static string Print(WanLiFuModel WanLiFuModel)
{
    //首先创建ZmRequest类的实例
    MIROVIA.Services.LY.DAL.ZmRequest req = new MIROVIA.Services.LY.DAL.ZmRequest(WanLiFuAPIZH, WanLiFuAPIMM, "slnkda", "1.0");
    //调用获取token方法
    var conToken = req.getToken(WanLiFuPostUrl + "/auth/access/token");
    //调用setToken()方法
    req.setToken(conToken);
    Dictionary<string, string> datas = new Dictionary<string, string>();
    // LABEL asks for a shipping label; orderId is sent the tracking number the push stored.
    datas.Add("printType", "LABEL");
    datas.Add("orderId", WanLiFuModel.FTRACKNO);
    req.setDatas(datas);
    var result = req.request(WanLiFuPostUrl + "ois/order/getLabel","POST");
    Root root = JsonConvert.DeserializeObject<Root>(result);
    // The count rises only after a successful reply, so a failed label request is not counted.
    if(root.result_code==0)
    {
        // A NULL count becomes 1, otherwise it is incremented; every waybill row with this
        // FTRACKNO is updated.
        var sql = " update T_SAL_WAYBILL set fprintcount=case when fprintcount is null then 1 else fprintcount+1 end where FTRACKNO=@TrackNo";
        SqlHelper.Query(sql, new SqlParameter[] { new SqlParameter("@TrackNo", WanLiFuModel.FTRACKNO) });
        // Only the label URL is returned, not the label itself.
        return root.body.labelUrl;
    }
    else
        throw new Exception(root.message);
}

/// <summary>
/// 万里富轨迹
/// </summary>
/// <param name="TrackNO"></param>
/// <returns></returns>
public static List<V_SupportTrackModel> WanLiFuTrack(string TrackNO, DockingConfigurationModel model = null)
{
    // The default request uses the configured credentials; a supplied DockingConfigurationModel
    // replaces both the credentials and the base URL for the token and trace calls.
    MIROVIA.Services.LY.DAL.ZmRequest req = new MIROVIA.Services.LY.DAL.ZmRequest(WanLiFuAPIZH, WanLiFuAPIMM, "slnkda", "1.0");
    var conToken = "";
    if (model != null)
    {
        req = new MIROVIA.Services.LY.DAL.ZmRequest(model.AppKey, model.AppSecret, "slnkda", "1.0");
        conToken = req.getToken(model.QueryTrackUrl + "/auth/access/token");
    }
    else
        conToken = req.getToken(WanLiFuPostUrl + "/auth/access/token");

    req.setToken(conToken);
    Dictionary<string, string> datas = new Dictionary<string, string>();
    // TrackNO is inserted into the JSON text by concatenation, so noList receives it exactly as
    // passed.
    string body1 = "{\"queryType\":\"99\",\"noList\":\"" + TrackNO + "\"}";
    datas.Add("body1", body1);
    req.setDatas(datas);
    string result = "";
    if (model != null)
    {
        result = req.request(model.QueryTrackUrl + "tms/expose/queryTraceoutList",
            "POST");
    }
    else
        result = req.request(WanLiFuPostUrl + "tms/expose/queryTraceoutList",
            "POST");
        
    List<V_SupportTrackModel> list1 = new List<V_SupportTrackModel>();
    //TrackBody 物流跟踪对象模型
    if (result != "")
    {
        TrackBody trackbody = JsonConvert.DeserializeObject<TrackBody>(result);
        // Only the first entry of body is read, so the events come from the first result.
        for (int i = 0; i < trackbody.body[0].podInfoDTOList.Count; i++)
        {
            PodInfoDTOListItem lis = trackbody.body[0].podInfoDTOList[i];
            var m = new V_SupportTrackModel();
            // For example scanStation "HUB" and remark "Arrived" give "【HUB】 Arrived ", with a
            // trailing space.
            m.TrackName = $"【{lis.scanStation}】 {lis.remark} ";
            m.CreateDate = lis.scanTime;
            list1.Add(m);
        }
    }
    return list1;
}
/// <summary>
/// Builds a WHERE clause for V_SAL_WayBill, requires a supplier code, and returns one page of rows
/// with the total through count.
/// </summary>
public static DataTable QueryWayBillInfo(WanLiFuModel WanLiFuModel, out int count)
{
    var wheresql = " 1=1 ";
    var sellSql = "";
    // The saler id filters by that saler (waybills with no saler stay visible) and is then
    // cleared on the caller's model.
    if (WanLiFuModel != null && WanLiFuModel.SalerId > 0)
    {
        sellSql = WanLiFuModel.SalerId.ToString();
        wheresql += " and (a.SalerId=" + sellSql + " or isnull(a.SalerId,0)=0)";
        // The caller's model is changed here, so its SalerId is null after the call.
        WanLiFuModel.SalerId = null;
    }
    if (WanLiFuModel.Id != null)
        wheresql += " and a.Id=" + WanLiFuModel.Id;
    if (!string.IsNullOrWhiteSpace(WanLiFuModel.BegEndDate))
    {
        // BegEndDate is split on " - " into a start and an end day. The two DATEDIFF tests keep
        // CreateDate on or after the start day and on or before the end day, both inclusive.
        var d = WanLiFuModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
        wheresql += string.Format(" and DATEDIFF(dd,a.CreateDate,'{0}')<=0 and DATEDIFF(dd,a.CreateDate,'{1}')>=0 ", SqlText(d[0]), SqlText(d[1]));
    }
    if (!string.IsNullOrWhiteSpace(WanLiFuModel.Keywords))
    {
        wheresql += string.Format(" and (a.Number like '%{0}%' or a.Marks like '%{0}%'  or a.TrackNo like '%{0}%' or a.CustomerName like '%{0}%') ", SqlText(WanLiFuModel.Keywords));
    }
    // "-1" means no print filter, "1" means printed at least once, and any other value, null
    // included, means never printed.
    if (WanLiFuModel.HavePrint != "-1")
    {
        if (WanLiFuModel.HavePrint == "1")
        {
            wheresql += string.Format(" and  PrintCount>0");
        }
        else
            wheresql += string.Format(" and  PrintCount=0");
    }
    //未推送 常规推送 必须有渠道和配置两个条件，而且两个条件所对应的物流商等必须一直
    if (!string.IsNullOrWhiteSpace(WanLiFuModel.FormNO))
    {
        // For example "ABC_WAIT_PUSH" keeps waybills with no TrackNo and filters on SupplierCode
        // 'ABC'. The suffix is removed from the caller's FormNO.
        if (WanLiFuModel.FormNO.EndsWith("_WAIT_PUSH"))
        {
            wheresql += " and isnull(a.TrackNo,'') = '' ";
            int stepindex = WanLiFuModel.FormNO.IndexOf("_WAIT_PUSH");
            WanLiFuModel.FormNO = WanLiFuModel.FormNO.Substring(0, stepindex);
        }
        else if (WanLiFuModel.FormNO.EndsWith("_DONE_PUSH"))
        {
            wheresql += " and isnull(a.TrackNo,'') <> '' ";
            int step = WanLiFuModel.FormNO.IndexOf("_DONE_PUSH");
            WanLiFuModel.FormNO = WanLiFuModel.FormNO.Substring(0, step);
        }
        wheresql += $@" and b.SupplierCode ='{SqlText(WanLiFuModel.FormNO)}' ";
    }
    else
    {
        throw new Exception("数据异常，必须传入物流商代码！");
    }
    if (WanLiFuModel.limit == 0)
    {
        // A limit of 0 means one page of up to 1,000,000 rows, which the model also keeps after
        // the call.
        WanLiFuModel.limit = 1000000;
        WanLiFuModel.page = 1;
    }
    var sql = @"a.orderid, a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId,ActualDeclaredValue
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,b.ChannelName ChannelSupplierName  
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                                ,SupplierCode ,Account,PrintCount,PortName";
    var table = " V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id ";
    // GetPageList receives the column list, joined source, filter, paging values and newest-first
    // id order, and fills count.
    return CurrencyDALHelper.GetPageList(sql, table, wheresql, out count, WanLiFuModel.page, WanLiFuModel.limit, "  a.id desc");

}

/// <summary>
/// 只保留数字形式的编号，防止拼接SQL注入
/// </summary>
private static string SafeIds(object ids)
{
    // Convert.ToString maps a null object to an empty string. Each part is trimmed and kept only
    // if it parses as long, so " 5, a,7 " yields "5,7" and all-invalid input yields "".
    var parts = (Convert.ToString(ids) ?? "").Split(',');
    return string.Join(",", parts.Select(s => s.Trim()).Where(s => long.TryParse(s, out long n)));
}

/// <summary>
/// 转义SQL字符串中的单引号
/// </summary>
private static string SqlText(string value)
{
    // Doubling single quotes keeps a value such as O'Neil inside its quoted SQL literal; null is
    // returned unchanged.
    return value == null ? value : value.Replace("'", "''");
}

    }
}
