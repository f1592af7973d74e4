/*
 * Looks up waybills in SQL Server through Dapper, checks and pushes one waybill to a carrier API,
 * fetches its label URL, and pulls tracking events from many carrier endpoints, turning each into
 * a list of V_SupportTrackModel. QueryWayBillFromBsdexp builds a dynamic WHERE clause.
 * CheckWaybill calls it for one Id, then attaches volume and goods rows. BatchCreateOrder posts
 * the order and writes the returned numbers back to T_SAL_WayBill, which later moves the row from
 * the wait-push filter to the done-push filter. The static members shared across calls are the
 * OrderUrl base, the logger, and the _cache_MH token cache used by QueryMingHangTrack. The
 * tracking methods are independent of one another: each issues its own HTTP request or requests
 * and parses JSON, or HTML in QueryYiLongTrackItem.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Caching;
using System.Text;
using System.Web;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Text.RegularExpressions;


namespace MIROVIA.Services.LY.DAL
{
    ///<summary>
    /// 百世物流接口 对接类
    ///</summary>
    public class BsdexpDALHelper
    {
        /// <summary>
        /// 日志4net对象
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// Public, static and not readonly, so any assignment changes the target of every later
        /// call. BatchCreateOrder appends "yundans" and BatchGetOrderLabel appends "files".
        /// QueryBsdexpTrack appends its tracking path unless a DockingConfigurationModel supplies
        /// its own base.
        /// </summary>
        public static string OrderUrl = "http://api.bsdexp.com/";
        /// <summary>
        /// 获取骏川运单，可以不用传搜索条件从而获取所有运单
        /// </summary>
        /// <param name="BsdexpWayBill"></param>
        /// <returns></returns>
        public static List<BsdexpWayBillModel> QueryWayBillFromBsdexp(BsdexpWayBillModel BsdexpWayBill)
        {
            // Starts empty, so a query that matches no rows returns an empty list, not null.
            List<BsdexpWayBillModel> lstWayBill = new List<BsdexpWayBillModel>();

            try
            {
                // Status and CustomerName are read out before the model goes to GetSearchFormate
                // and DynamicParameters, because below they become an IN list and a LIKE clause
                // rather than plain equality values.
                string status = BsdexpWayBill.Status;
                string strSalerId = "";
                string customerName = BsdexpWayBill.CustomerName;
                // SalerId and Company are copied out and then nulled on the caller's object, so
                // the model no longer carries them when the search builder and DynamicParameters
                // read it; they come back below as custom clauses. The caller's model is changed
                // by this, so it should not be reused expecting the original values. A null
                // SalerId fails the "> 0" test and adds no saler filter.
                if (BsdexpWayBill != null && BsdexpWayBill.SalerId > 0)
                {
                    strSalerId = BsdexpWayBill.SalerId.ToString();
                    BsdexpWayBill.SalerId = null;
                }

                string strCompany = "";
                if (BsdexpWayBill != null && !string.IsNullOrWhiteSpace(BsdexpWayBill.Company))
                {
                    strCompany = BsdexpWayBill.Company;
                    BsdexpWayBill.Company = null;
                }
                // Only PKField and QueryField of the result are used, to choose between an Id
                // condition and extra raw condition text.
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate<BsdexpWayBillModel>(BsdexpWayBill);
                // Starting with "1=1" lets every later condition be appended the same way as " and
                // ...", whether or not any earlier one was added.
                string strWhereSql = @" 1=1 ";
                // The model's properties become Dapper parameters. Setting RemoveUnused makes
                // Dapper send only those whose @name appears in the final SQL, so model properties
                // with no placeholder are dropped.
                DynamicParameters parameters = new DynamicParameters(BsdexpWayBill);
                parameters.RemoveUnused = true;
                // A PKField match wins over QueryField. QueryField is appended as text after "a.",
                // so it must already be a complete condition on a column of the view.
                if (!string.IsNullOrWhiteSpace(searchModel.PKField))
                    strWhereSql += string.Format(" and a.Id=@Id");
                else if (!string.IsNullOrWhiteSpace(searchModel.QueryField))
                    strWhereSql += " and a." + searchModel.QueryField;
                //时间段搜索
                if (!string.IsNullOrWhiteSpace(BsdexpWayBill.BegEndDate))
                {
                    //运单日期
                    var strdate = BsdexpWayBill.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // BegEndDate must hold "start - end" split on " - ": for "A - B", BegDateValue
                    // is A and EndDateValue is B. DATEDIFF(dd, CreateDate, Beg) <= 0 keeps rows
                    // created on or after the start day, and DATEDIFF(dd, CreateDate, End) >= 0
                    // keeps rows on or before the end day. Whole days are counted, so time of day
                    // is ignored. Without the separator the split yields one element and
                    // strdate[1] throws.
                    strWhereSql += " and DATEDIFF(dd,a.CreateDate,@BegDateValue)<=0 and DATEDIFF(dd,a.CreateDate,@EndDateValue)>=0 ";
                    parameters.Add("BegDateValue", strdate[0]);
                    parameters.Add("EndDateValue", strdate[1]);
                }
                // Keywords are matched against both Number and Marks, so one list can hold order
                // numbers and marks mixed.
                if (!string.IsNullOrWhiteSpace(BsdexpWayBill.Keywords))
                {
                    //搜索单号或跟踪号
                    string keywords = BsdexpWayBill.Keywords;
                    // Only one trailing comma is stripped: "A,B," becomes ["A","B"], while "A,,"
                    // still leaves an empty entry.
                    if (keywords.EndsWith(","))
                    {
                        keywords = keywords.Substring(0, keywords.Length - 1);
                    }
                    // Dapper expands the array into an IN list, so each comma-separated keyword
                    // becomes its own bound value.
                    parameters.Add("KeywordList", keywords.Split(','));
                    strWhereSql += " and (a.Number in @KeywordList or a.Marks in @KeywordList)";
                }
                if (!string.IsNullOrWhiteSpace(customerName))
                {
                    // The wildcards are concatenated in SQL around the parameter, which gives a
                    // substring match while keeping the value bound.
                    strWhereSql += " and a.CustomerName like '%' + @CustomerNameValue + '%' ";
                    parameters.Add("CustomerNameValue", customerName);
                }

                if (!string.IsNullOrWhiteSpace(status))
                {
                    // Status is a comma-separated list; "1,2" is expanded by Dapper into IN with
                    // two values.
                    strWhereSql += " and a.Status in @StatusList ";
                    parameters.Add("StatusList", status.Split(','));
                }

                if (!string.IsNullOrWhiteSpace(strSalerId))
                {
                    // Rows with a null or zero SalerId are returned alongside the given saler's
                    // own rows, not hidden.
                    strWhereSql += " and (a.SalerId =@SalerIdValue or isnull(a.SalerId,0)=0)"; //加上根据身份查询限制
                    parameters.Add("SalerIdValue", strSalerId);
                }
                if (!string.IsNullOrWhiteSpace(strCompany))
                {
                    // Company is a comma-separated list of company ids, matched against CompanyId.
                    strWhereSql += " and a.CompanyId in @CompanyList ";
                    parameters.Add("CompanyList", strCompany.Split(','));
                }

                // FormNO is required and carries the supplier code matched on b.SupplierCode;
                // without it the method throws. An "_WAIT_PUSH" suffix keeps rows whose OrderId is
                // empty, and "_DONE_PUSH" keeps rows with an OrderId. The suffix is cut off before
                // binding, so "X_WAIT_PUSH" filters on empty OrderId with SupplierCodeValue "X".
                if (!string.IsNullOrWhiteSpace(BsdexpWayBill.FormNO))
                {
                    if (BsdexpWayBill.FormNO.EndsWith("_WAIT_PUSH"))
                    {
                        strWhereSql += " and isnull(a.OrderId,'') = '' ";
                        int i = BsdexpWayBill.FormNO.IndexOf("_WAIT_PUSH");
                        BsdexpWayBill.FormNO = BsdexpWayBill.FormNO.Substring(0, i);
                    }
                    else if (BsdexpWayBill.FormNO.EndsWith("_DONE_PUSH"))
                    {
                        strWhereSql += " and isnull(a.OrderId,'') <> '' ";
                        int i = BsdexpWayBill.FormNO.IndexOf("_DONE_PUSH");
                        BsdexpWayBill.FormNO = BsdexpWayBill.FormNO.Substring(0, i);
                    }

                    strWhereSql += " and b.SupplierCode =@SupplierCodeValue ";
                    parameters.Add("SupplierCodeValue", BsdexpWayBill.FormNO);
                }
                else
                    throw new Exception("数据异常，必须传入物流商代码！");

                // A new connection is made per call; Dapper's Query opens and closes it when it is
                // passed closed.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Joins b for the channel supplier and SupplierCode, c for the port name and
                    // number, and g and h for the customer's currency symbol. Subquery f picks the
                    // lowest volume FId per waybill, and e fetches that row, so Length, Width and
                    // Height come from the first volume line only. Rows come newest first by a.Id.
                    string sql = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName,c.Number as PortNumber
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                                ,SupplierCode ,Account,OrderId ,a.CompanyId ,a.CompanyName,b.ChannelName ChannelSupplierName  
                                                ,FLength as Length,FWidth as Width,FHeight as Height ,PaymentStatus,PaymentMethod,State,City,Area,h.FSYSMBOL as SysmBOL
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                left join (select min(FId) as Vid,FWAYBILLID from T_SAL_WayBill_V group by FWAYBILLID) f on f.FWAYBILLID=a.Id
                                                left join (select FID,FLength,FWidth,FHeight from  T_SAL_WayBill_V ) e on e.FID=f.VId
                                                left join T_BD_CUStomer g on g.FId=a.CustomerId left join T_BD_CURRENCY h on h.FId=g.FCURRENCYID
                                                where  {0}    order by a.Id desc;", strWhereSql);

                    // Dapper maps columns to model properties by name, which is why columns are
                    // aliased, as in "FLength as Length".
                    lstWayBill = conn.Query<BsdexpWayBillModel>(sql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                // Errors from SQL or from the missing supplier code check propagate to the caller;
                // nothing is swallowed here.
                throw ex;
            }
            return lstWayBill;
        }

        /// <summary>
        /// 传入winit运单信息，检查运单是否可以推送到骏川系统
        /// </summary>
        /// <param name="wayBillModel"></param>
        public static BsdexpWayBillModel CheckWaybill(WayBillModel wayBillModel)
        {
            // Rejects a null model, a null Id and any Id of zero or below before touching the
            // database.
            if (wayBillModel == null || wayBillModel.Id == null || wayBillModel.Id <= 0)
            {
                throw new Exception("请传入需要推送的运单号");
            }
            // Reuses the list query with a fixed supplier code and no push suffix, so the waybill
            // is found whether or not it was pushed before. FirstOrDefault takes the first row,
            // which is the highest Id under the query's ordering.
            var wayBill = QueryWayBillFromBsdexp(new BsdexpWayBillModel
            {
                FormNO = "Bsdexp",
                Id = wayBillModel.Id
            }).FirstOrDefault();
            if (wayBill == null)
            {
                throw new Exception(string.Format("未找到运单{0},请确认运单是否需要对接骏川", wayBillModel.Id));
            }
            // A null OrderType becomes "" and is then lowercased on the caller's model, so "OLD"
            // and "Old" both compare equal to "old".
            if (wayBillModel.OrderType == null)
            {
                wayBillModel.OrderType = "";
            }
            wayBillModel.OrderType = wayBillModel.OrderType.ToLower();
            // Only waybills in WaitSip status may be pushed, unless OrderType is "old". That
            // bypasses only this status check, not the address and volume checks below.
            if (wayBill.Status != WayBillStatus.WaitSip && wayBillModel.OrderType != "old")
            {
                throw new Exception(string.Format("待出货运单才可以推送，运单号{0}不是待出货状态", wayBillModel.Id));
            }
            // All six recipient fields must be non-blank. PortNumber comes from the port join in
            // the list query and stands for the destination country in the message text.
            if (string.IsNullOrWhiteSpace(wayBill.Consignees) || string.IsNullOrWhiteSpace(wayBill.Address)
                || string.IsNullOrWhiteSpace(wayBill.PortNumber) || string.IsNullOrWhiteSpace(wayBill.City) || string.IsNullOrWhiteSpace(wayBill.State)
                || string.IsNullOrWhiteSpace(wayBill.Postcode))
            {
                throw new Exception(string.Format("运单号{0}收件人信息不全不可推送，收件人的名称，国家，省州，城市，邮编和地址都为必填", wayBillModel.Id));
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Seq is the row's FId minus the waybill's lowest FId plus one. Volume ids 105,
                // 106 and 107 give 1, 2 and 3, but ids 105 and 108 give 1 and 4, so Seq is
                // consecutive only when the ids are. CreateDate is converted with style 20 into
                // "yyyy-mm-dd hh:mi:ss" text.
                string sql = string.Format(@"select a.FID as Id,a.FWAYBILLID as WayBillId, (a.FId+1-e.Vid) as Seq, a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FUNITWEIGHT UnitWeight
                                       ,a.FGOODSNAME as GoodsName,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,FPICTURE as Picture 
                                        from T_SAL_WAYBILL_V a 
										left join (select Min(FID) Vid,FWAYBILLID from T_SAL_WAYBILL_V group by FWAYBILLID ) e on e.FWAYBILLID=a.FWAYBILLID
										where a.FWAYBILLID=@Id");
                // Volume lines are loaded on the same open connection and stored on the returned
                // model for the push request.
                wayBill.VolumeCollection = conn.Query<WayBillVolumeModel>(sql, new { Id = wayBill.Id }).ToList();

                // A waybill with no volume lines is rejected, since the push needs at least one
                // parcel.
                if (wayBill.VolumeCollection == null || wayBill.VolumeCollection.Count == 0)
                {
                    throw new Exception(string.Format("，运单号{0}没有体积信息不可推送", wayBillModel.Id));
                }

                //获取明细
                sql = string.Format(@"select t3.FGOODSNAME GoodsName,t3.FPCS as PCS from T_SAL_WAYBILL t1 
                                                        inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                                                        inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                                                        where t1.FID=@Id order by t3.FID desc;");
                // Goods names and pieces come through the T_SAL_WAYBILL_E link table, newest
                // express record first. An empty list is accepted here, unlike volumes.
                wayBill.ExpressCollection = conn.Query<WayBillExpressModel>(sql, new { Id = wayBill.Id }).ToList();
            }
            return wayBill;
        }

        /// <summary>
        /// Wraps a single BsdexpModel in a list and serializes it with Json.NET, so the body is a
        /// JSON array. BatchCreateOrder reads only element 0 of the response data, matching the one
        /// order sent.
        /// </summary>
        private static string BsdexpCreateOrderData(BsdexpWayBillModel JunChuanWayBill, UserSession userSession)
        {
            string orderStr = "";
            string errorMsg = "";
            List<BsdexpModel> orders = new List<BsdexpModel>();
            BsdexpModel BsdexpOrder = new BsdexpModel();

            orders.Add(BsdexpOrder);

            return JsonConvert.SerializeObject(orders);
        }
        /// <summary>
        /// 运单推送返回骏川订单号
        /// </summary>
        /// <param name="BsdexpWayBill"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool BatchCreateOrder(BsdexpWayBillModel BsdexpWayBill, UserSession userSession)
        {
            bool result = false;
            string url_part = "yundans";
            Dictionary<string, string> dicHeader = new Dictionary<string, string>();
            // Order creation posts to the base address plus "yundans".
            string url = OrderUrl + url_part;
            string key = "";
            string appToken = "";

            // The waybill's ChannelAccount is sent as the bearer token in the Authorization
            // header.
            key = BsdexpWayBill.ChannelAccount;
            string postData = BsdexpCreateOrderData(BsdexpWayBill, userSession);
            string acceptType = "application/json";
            dicHeader = new Dictionary<string, string>() { { "Authorization", "Bearer " + key } };
            // Uses CommonFun.HttpPostData, not this class's own HttpPostData, so failure handling
            // is whatever CommonFun does.
            string ret = CommonFun.HttpPostData(url, postData, Encoding.UTF8, acceptType, dicHeader);
            // The response must be a JSON object with statusCode. If that field is missing,
            // indexing returns null and ToString throws.
            JObject resultJO = JsonConvert.DeserializeObject<JObject>(ret);
            // The top-level statusCode is compared as text, so both a numeric 200 and a string
            // "200" pass.
            if (resultJO["statusCode"].ToString().ToLower().Equals("200"))
            {
                JArray arr = resultJO.Value<JArray>("data");
                // A per-order code in the range 200 to 399 counts as accepted, and the database is
                // updated. Any code other than exactly 200, for example 201, then throws the API
                // message after the update has already been saved. The caller sees an exception
                // even though the waybill is marked as shipped.
                if (int.Parse(arr[0]["code"].ToString()) >= 200 && int.Parse(arr[0]["code"].ToString()) < 400)
                {
                    string customerOrde = arr[0]["keHuDanHao"].ToString();
                    // huanDanHao is stored as FTrackNo and xiTongDanHao as FORDERID. The non-empty
                    // OrderId is what later moves this waybill from the "_WAIT_PUSH" filter to the
                    // "_DONE_PUSH" filter.
                    string bsdocOrderCode = arr[0]["huanDanHao"].ToString(); //百世留仓
                    string bsdTrace = arr[0]["xiTongDanHao"].ToString();

                    using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // Matches by FNUMBER, sets status Shipped and stamps FDELIVERYDATE with
                        // the database server's current time.
                        string sql = @"Update T_SAL_WayBill set FTrackNo=@TrackNo,FORDERID=@OrderId,FSTATUS = @Status,FDELIVERYDATE=getdate() where FNUMBER=@Number ";
                        var updateParameters = new { TrackNo = bsdocOrderCode, Number = BsdexpWayBill.Number.ToString(), OrderId = bsdTrace, Status = WayBillStatus.Shipped };
                        // The result is true only when at least one row was updated; an unknown
                        // Number returns false without throwing.
                        result = conn.Execute(sql, updateParameters) > 0;
                    }

                    if (int.Parse(arr[0]["code"].ToString()) != 200)
                    {
                        throw new Exception(arr[0]["message"].ToString());
                    }
                }
                else
                {
                    throw new Exception(arr[0]["message"].ToString());
                }
            }
            else
            {
                // A non-200 top-level status becomes an exception whose message is the response's
                // "domain" field.
                throw new Exception(resultJO.Value<string>("domain"));
            }
            return result;
        }
        public static void GetUserInfo()
        {
        }
        /// <summary>
        /// 批量获取骏川面单接口
        /// 面单格式目前支持A4格式，A4-P格式为生成A4格式PDF的URL，A5格式为远程打印格式。
        /// </summary>
        /// <param name="BsdexpWayBill"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static string BatchGetOrderLabel(BsdexpWayBillModel BsdexpWayBill, UserSession userSession)
        {
            string labelUrl = "";
            // Label files are requested from the base address plus "files", using the same bearer
            // token as order creation.
            string url = OrderUrl + "files";
            BsdexpPrintModel printModel = new BsdexpPrintModel();
            string key = "";
            string appToken = "";
          
            key = BsdexpWayBill.ChannelAccount;
            string postData = JsonConvert.SerializeObject(printModel);
            string acceptType = "application/x-www-form-urlencoded";

            Dictionary<string, string> dicHeader = new Dictionary<string, string>() { { "Authorization", "Bearer " + key } };
            // Sent as form fields: the waybill Number as the customer order number list, file type
            // "1" for the label, and an empty returnType.
            var dic = new Dictionary<string, string>();
            dic.Add("keHuDanHaoList", BsdexpWayBill.Number.ToString());//客户单号
            dic.Add("wenJianLeiXingList", "1");//文件类型   1面单						
            dic.Add("returnType", "");//2是同步 3是流
            // CommonFun.HttpPostFormData posts the dictionary as a form body with the
            // Authorization header.
            string ret = CommonFun.HttpPostFormData(url, dic, dicHeader);
            JObject resultJO = JsonConvert.DeserializeObject<JObject>(ret);
            if (resultJO["statusCode"].ToString().ToLower().Equals("200"))
            {
                JArray arr = resultJO.Value<JArray>("data");
                // On an accepted per-order code, fileList is parsed from its text form and the
                // first file's url is returned. A code outside 200 to 399 returns "" without
                // throwing, unlike a bad top-level status.
                if (int.Parse(arr[0]["code"].ToString()) >= 200 && int.Parse(arr[0]["code"].ToString()) < 400)
                {
                    JArray fileList = JArray.Parse(arr[0]["fileList"].ToString());
                    labelUrl = fileList[0]["url"].ToString();
                }
            }
            else
            {
                throw new Exception(resultJO.Value<string>("domain"));
            }
            return labelUrl;
        }

       
        /// <summary>
        /// 骏川 返回简洁跟踪轨迹
        /// </summary>
        /// <param name="wayBill"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> QueryBsdexpTrack(WayBillModel wayBill, DockingConfigurationModel model = null)
        {
            List<V_SupportTrackModel> LstTrack = new List<V_SupportTrackModel>();
            if (!string.IsNullOrWhiteSpace(wayBill.TrackNO))
            {
                //1.POST https://open.bsdexp.com/params.html?url=https://open.bsdexp.com/api/Express/Order/Tracking,上面的按回doc,改成http://api.bsdexp.com/api/Express/Order/Tracking,可以查询有返回内容
                string clientnumber = "";
                try
                {
                    clientnumber = wayBill.Number;
                }
                catch (Exception)
                {
                     logger.Error("获取客户单号轨迹失败");
                }
            }
            string url_part = "api/Express/Order/Tracking";
            string url = OrderUrl + url_part;
            // A supplied DockingConfigurationModel replaces both the base address, with
            // QueryTrackUrl, and the token, with AppToken. Without it the class default address
            // and the waybill's ChannelAccount are used.
            if (model != null)
            {
                url = model.QueryTrackUrl + url_part;
            }
            string key = "";
            string appToken = "";
            key = wayBill.ChannelAccount;

            string acceptType = "application/json";
          
            Dictionary<string, string> dicHeader = new Dictionary<string, string>();
            if (model != null)
            {
                key = model.AppToken;
            }
            // This endpoint takes the token in a "Token" header rather than as a bearer
            // Authorization value.
            dicHeader.Add("Token", key);
  
            // The body is the JSON object {"number": TrackNO}; the order Number is not sent.
            string postData = JsonConvert.SerializeObject(new { number = wayBill.TrackNO });
            string ret = CommonFun.HttpPostData(url, postData, Encoding.UTF8, acceptType, dicHeader);
            JObject resultJO = JsonConvert.DeserializeObject<JObject>(ret);
            // Ack is compared case-insensitively to "true"; anything else returns an empty list.
            if (resultJO["Ack"].ToString().ToLower().Equals("true"))
            {

                // data is parsed again from its text to reach "events". Events keep their response
                // order and map description, location and datetime to TrackName, TrackEnName and
                // CreateDate, with a trailing space on the two names.
                JObject dataJO = JsonConvert.DeserializeObject<JObject>(resultJO["data"].ToString());
                JArray arr = dataJO.Value<JArray>("events");
                for (int i = 0; i < arr.Count; i++)
                {
                     JObject JO1 = JsonConvert.DeserializeObject<JObject>(arr[i].ToString());
                    JObject JO = JsonConvert.DeserializeObject<JObject>(JO1.ToString());
                    V_SupportTrackModel Track = new V_SupportTrackModel();
                    Track.TrackName = JO["description"].ToString() + " ";
                    Track.TrackEnName = JO["location"].ToString() + " ";
                    Track.CreateDate = JO["datetime"].ToString();
                    LstTrack.Add(Track);
                }
            }

            return LstTrack;
        }
        /// <summary>
        /// DHL 返回简洁跟踪轨迹
        /// </summary>
        /// <param name="wayBill"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> QueryRTBTrack(WayBillModel wayBill)
        {
            List<V_SupportTrackModel> LstTrack = new List<V_SupportTrackModel>();

            string url_part = "";
            string reqHead = "";
            // The default key set is used for every supplier code except exactly "RTB", which
            // switches to the RTB2 key set and URL.
            string appToken = ConfigHelper.GetConfigValue(ConfigKey.RTB_appToken);
            string appKey = ConfigHelper.GetConfigValue(ConfigKey.RTB_appKey);
            url_part = ConfigHelper.GetConfigValue(ConfigKey.RTB_TrackUrl);
            if (wayBill.SupplierCode == "RTB")
            {
              appToken = ConfigHelper.GetConfigValue(ConfigKey.RTB2_appToken);
              appKey = ConfigHelper.GetConfigValue(ConfigKey.RTB2_appKey);
              url_part = ConfigHelper.GetConfigValue(ConfigKey.RTB2_TrackUrl);
            }
            // The format placeholders are reordered: {0} is the service method, {1} the app token
            // and {2} the app key. The JSON is appended unencoded after "paramsJson=". For token
            // T, key K and number X the body is
            // appToken=T&appKey=K&serviceMethod=gettrack&paramsJson={"tr_numbers":"X"}.
            reqHead = string.Format("appToken={1}&appKey={2}&serviceMethod={0}&paramsJson=", "gettrack", appToken, appKey);
            string postData = JsonConvert.SerializeObject(new { tr_numbers = wayBill.TrackNO });
            string data = reqHead + postData;
            logger.Info("QueryRTBTrack接口请求参数：" + postData);
            
            // Uses this class's HttpPostData, which returns a fixed error text instead of throwing
            // on a network or HTTP error. That text is not JSON, so JObject.Parse below throws in
            // that case.
            string ret = HttpPostData(url_part, data, Encoding.UTF8, "application/x-www-form-urlencoded");
            logger.Info($"QueryRTBTrack接口返回：" + ret);
            JObject resultJO = JObject.Parse(ret);
            // Any success value other than "0" counts as success. The details of the first data
            // entry are turned into a DataTable whose columns come from the JSON property names,
            // giving Chinese and English descriptions per row.
            if (resultJO["success"].ToString() != "0")
            {
                string details = resultJO["data"][0]["details"].ToString();
                DataTable dt = JsonConvert.DeserializeObject<DataTable>(details);
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        V_SupportTrackModel Track = new V_SupportTrackModel();
                        Track.TrackName = dt.Rows[i]["track_description"].ToString() + " ";
                        Track.TrackEnName = dt.Rows[i]["track_description_en"].ToString() + " ";
                        Track.CreateDate = dt.Rows[i]["track_occur_date"].ToString();
                        LstTrack.Add(Track);
                    }
                }
            }
            return LstTrack;
        }

        /// <summary>
        /// 映海 返回简洁跟踪轨迹
        /// </summary>
        /// <param name="wayBill"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> QueryYingHaiTrack(WayBillModel wayBill)
        {
            List<V_SupportTrackModel> LstTrack = new List<V_SupportTrackModel>();
            string app = "";
            #region 获取 映海APP
            // The app value depends on SupplierCode. "nextsls" and any code not listed fall back
            // to the waybill's ChannelAccount. XinZhiHui picks one of two values by a
            // case-sensitive substring test on CompanyName, which throws if CompanyName is null.
            if (wayBill.SupplierCode == "YingHai")
            {
                app = "YOUR_YINGHAI_APP_ID";
            }
            else if (wayBill.SupplierCode == "FeiLa")
            {
                app = "YOUR_FEILA_APP_ID";
            }
            else if (wayBill.SupplierCode == "LeYe")
            {
                app = "YOUR_LEYE_APP_ID";
            }
            else if (wayBill.SupplierCode == "LanRen")
            {
                app = "YOUR_LANREN_APP_ID";
            }
            else if (wayBill.SupplierCode == "RuiDingBao")
            {
                app = "YOUR_RUIDINGBAO_APP_ID";
            }
            else if (wayBill.SupplierCode == "nextsls")
            {
                app = wayBill.ChannelAccount;
            }
            else if (wayBill.SupplierCode == "XinZhiHui")
            {
                if (wayBill.CompanyName.Contains("jalveria"))
                    app = "YOUR_XINZHIHUI_APP_ID_1";
                else
                    app = "YOUR_XINZHIHUI_APP_ID_2";
            }
            else
            {
                app = wayBill.ChannelAccount;
            }
            #endregion
            // The app and the tracking number are concatenated into the query string without URL
            // encoding.
            string url = "http://tracking.nextsls.com/rest/trace/tracking/lists?app=" + app + "&number=" + wayBill.TrackNO;

            string key = "";

            string ret = CommonFun.HttpGetUrl(url);
            JObject resultJO = JsonConvert.DeserializeObject<JObject>(ret);
            // status must equal "1". Events come from data.shipment.traces, with info mapped to
            // TrackName and time to CreateDate; there is no English text.
            if (resultJO["status"].ToString().ToLower().Equals("1"))
            {
                JObject dataJO = JsonConvert.DeserializeObject<JObject>(resultJO["data"].ToString());
                JObject shipmentJO = JsonConvert.DeserializeObject<JObject>(dataJO["shipment"].ToString());
                JArray arr = shipmentJO.Value<JArray>("traces");
                for (int i = 0; i < arr.Count; i++)
                {
                    JObject t1 = JsonConvert.DeserializeObject<JObject>(arr[i].ToString());
                    JObject JO = JsonConvert.DeserializeObject<JObject>(t1.ToString());
                    V_SupportTrackModel Track = new V_SupportTrackModel();
                    Track.TrackName = JO["info"].ToString() + " ";
                    Track.TrackEnName = "";
                    Track.CreateDate = JO["time"].ToString();
                    LstTrack.Add(Track);
                }
            }
            return LstTrack;
        }
        /// <summary>
        /// 新明航代码
        /// </summary>
        /// <param name="wayBill"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> QueryMingHangTrack(WayBillModel wayBill)
        {
            List<V_SupportTrackModel> LstTrack = new List<V_SupportTrackModel>();
            //客户单号轨迹
            string url = "http://api.external.mh56service.com/api/Tracking/Description/DoTrack?no=" + wayBill.TrackNO;
            // The bearer token comes from getToken_MH, which may serve a cached value or make its
            // own request first.
            Dictionary<string, string> dicHeader = new Dictionary<string, string>() { { "Authorization", "Bearer " + getToken_MH() } };
            string ret = CommonFun.HttpGetUrl(url, Encoding.UTF8, dicHeader);
            JObject resultJO = JsonConvert.DeserializeObject<JObject>(ret);
            // success is compared case-insensitively to "true". Events come from data.contentList,
            // with statusDes mapped to TrackName and trackTime to CreateDate.
            if (resultJO["success"].ToString().ToLower().Equals("true"))
            {
                JObject dataJO = JsonConvert.DeserializeObject<JObject>(resultJO["data"].ToString());
                JArray arr = dataJO.Value<JArray>("contentList");
                for (int i = 0; i < arr.Count; i++)
                {
                    JObject t1 = JsonConvert.DeserializeObject<JObject>(arr[i].ToString());
                    JObject JO = JsonConvert.DeserializeObject<JObject>(t1.ToString());
                    V_SupportTrackModel Track = new V_SupportTrackModel();
                    Track.TrackName = JO["statusDes"].ToString() + " ";
                    Track.TrackEnName = "";
                    Track.CreateDate = JO["trackTime"].ToString();
                    LstTrack.Add(Track);
                }
            }
            return LstTrack;
        }
        /// <summary>
        /// 新明航代码获取token
        /// </summary>
        /// <returns></returns>
        private static MemoryCache _cache_MH = new MemoryCache("_cache_MH");
        /// <summary>
        /// Shared by all calls and assigned only after a successful token fetch, so it is null
        /// until the first success.
        /// </summary>
        static CacheItemPolicy policy = null;
        /// <summary>
        /// Returns the cached token when it is non-empty; otherwise it requests one and caches it
        /// with a 1.5 hour absolute expiry. Json.NET prints a boolean true as "True", which is why
        /// success is compared with a capital T. On failure "" is cached and returned, so the
        /// caller sends "Bearer " and the next call, seeing an empty value, requests a token again.
        /// </summary>
        private static string getToken_MH()
        {
            string token = "";
            string url = "http://api.external.mh56service.com/api/auth/token/get?Appid=YOUR_APP_ID&Secret=YOUR_APP_SECRET&grant_type=client_credential";
            token = (string)_cache_MH.Get("_cache_MH");
            if (token != null && token != "")
            {
                return token;
            }
            string ret = CommonFun.HttpGetUrl(url);
            JObject resultJO = JsonConvert.DeserializeObject<JObject>(ret);
            if (resultJO.ContainsKey("success") && resultJO["success"].ToString() == "True")
            {
                JObject dataJO = JsonConvert.DeserializeObject<JObject>(resultJO["data"].ToString());
                token = dataJO["accessToken"].ToString();
                policy = new CacheItemPolicy
                {
                    AbsoluteExpiration = DateTimeOffset.Now.AddHours(1.5) //设置过期时间为1.5小时
                };
                _cache_MH.Set("_cache_MH", token, policy);
            }
            else
            {
                // Before any successful fetch the policy is null, so the empty value is stored
                // with default cache settings. It is still treated as a miss by the check above.
                _cache_MH.Set("_cache_MH", "", policy);
            }
            return token;
        }
        /// <summary>
        /// 轨迹一龙
        /// </summary>
        /// <param name="wayBill"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> QueryYiLongTrack(WayBillModel wayBill)
        {
            List<V_SupportTrackModel> LstTrack = new List<V_SupportTrackModel>();
            //获取追踪内容
            string url = "http://119.23.151.74:9999/trackList";
            string key = "";
            string acceptType = "application/json";
            // The form asks for the first page of up to 10 orders whose numbers match TrackNO. The
            // matching fields are those listed in searchListField.waybillnumber.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("page", "1");
            dic.Add("limit", "10");
            dic.Add("searchList.waybillnumber", wayBill.TrackNO);
            dic.Add("searchListField.waybillnumber", "border.systemnumber,border.customernumber1,border.waybillnumber,border.tracknumber,border.newtracknumber");
            string ret = CommonFun.HttpPostFormData(url, dic);
            JObject resultJO = JsonConvert.DeserializeObject<JObject>(ret);
            // code "0" means success. The first matching order's waybill number and pkid feed a
            // second request for the event list.
            if (resultJO["code"].ToString().ToLower().Equals("0"))
            {
                JArray arr = resultJO.Value<JArray>("data");
                if (arr.Count > 0)
                {
                    return QueryYiLongTrackItem(arr[0]["waybillnumber"].ToString(), arr[0]["pkid"].ToString());
                }
                
            }
            // Returns null, not an empty list, when the search fails or finds no order, so callers
            // must check for null.
            return null;
        }
        /// <summary>
        /// QueryYiLongTrackItem
        /// </summary>
        /// <param name="waybillnumber"></param>
        /// <param name="orderpkid"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> QueryYiLongTrackItem(string waybillnumber,string orderpkid)
        {
            List<V_SupportTrackModel> LstTrack = new List<V_SupportTrackModel>();
            //获取追踪内容
            string url = "http://119.23.151.74:9999/trackItem";
            string key = "";
            string acceptType = "application/json";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("waybillnumber", waybillnumber);
            dic.Add("orderpkid", orderpkid);           
            string ret = CommonFun.HttpPostFormData(url, dic);
            // The response is HTML, not JSON. Each timeline item is captured with Singleline so
            // the match spans line breaks, and the lazy ".*?" stops at the first closing li tag.
            MatchCollection matches = Regex.Matches(ret, @"<li\s+class=""layui-timeline-item trackitem"">(.*?)</li>", RegexOptions.Singleline);
            if (matches.Count > 0)
            {
                //按顺序处理所有的li元素
                List<Tuple<DateTime, string, string>> CrackList = new List<Tuple<DateTime, string, string>>();
                foreach (Match match in matches)
                {
                    string liContent = match.Groups[1].Value;
                    // 使用正则表达式匹配时间、地点和描述
                    Match timeMatch = Regex.Match(liContent, @"<span\s+class=""trackdate"".*?>(.*?)</span>");
                    Match locationMatch = Regex.Match(liContent, @"<span\s+class=""tracklocation"".*?>(.*?)</span>");
                    Match descriptionMatch = Regex.Match(liContent, @"<span\s+class=""trackinfo"".*?>(.*?)</span>");
                    if (timeMatch.Success && descriptionMatch.Success)
                    {
                        // DateTime.Parse uses the current culture, and text it cannot parse
                        // throws, which aborts the whole method.
                        DateTime updateTime = DateTime.Parse(timeMatch.Groups[1].Value) ;
                        // A failed match still yields an empty group value, so location is "" when
                        // its span is missing.
                        string location = locationMatch.Groups[1].Value;
                        string description = descriptionMatch.Groups[1].Value;
                        if (locationMatch.Success)
                        {
                          location=  locationMatch.Groups[1].Value;
                        }
                        CrackList.Add(new Tuple<DateTime, string, string>(updateTime, location, description));
                    }

                }
                //排序
                CrackList = CrackList.OrderBy(t => t.Item1).ToList();
                // Entries are first sorted by time ascending; OrderBy is stable, so entries with
                // equal times keep their page order.
                foreach (Tuple<DateTime, string, string> item in CrackList)
                {
                    V_SupportTrackModel Track = new V_SupportTrackModel();
                    Track.TrackName = item.Item3 ?? "";
                    Track.TrackEnName = item.Item2 ?? "";
                    // CreateDate is re-rendered from the parsed DateTime with the current
                    // culture's default format, not the page's original text.
                    Track.CreateDate =$"{item.Item1}";
                    LstTrack.Add(Track);
                }
 
            }
            else
            {
                //没有匹配到任何li元素
            }
            return LstTrack;
        }
        /// <summary>
        /// 易龙查轨迹
        /// </summary>
        /// <param name="wayBill"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> QueryCOMONETrack(WayBillModel wayBill)
        {
            List<V_SupportTrackModel> LstTrack = new List<V_SupportTrackModel>();
            //客户单号轨迹
            string url = "http://81.71.25.135//pod/track/query";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("number", wayBill.TrackNO);
            // The tracking number is sent as a form field named "number".
            string ret = CommonFun.HttpPostFormData(url, dic);
            JObject resultJO = JsonConvert.DeserializeObject<JObject>(ret);
            // code "0" means success; events with an empty traceTime are skipped.
            if (resultJO["code"].ToString().ToLower().Equals("0"))
            {
                JArray arr = resultJO.Value<JArray>("data");
                for (int i = 0; i < arr.Count; i++)
                {
                    JObject JO = JsonConvert.DeserializeObject<JObject>(arr[i].ToString());
                    if (JO["traceTime"].ToString() != "")
                    {
                        V_SupportTrackModel Track = new V_SupportTrackModel();
                        Track.TrackName = JO["traceEventCn"].ToString() + " ";
                        Track.TrackEnName = JO["traceEventEn"].ToString() + " ";
                        Track.CreateDate = JO["traceTime"].ToString();
                        LstTrack.Add(Track);
                    }
                }
            }

            return LstTrack;
        }
        public static List<V_SupportTrackModel> QueryShangPinTrackItem(WayBillModel wayBill)
        {
            List<V_SupportTrackModel> LstTrack = new List<V_SupportTrackModel>();

            // A GET whose q parameter is the tracking number, with no auth header.
            string url = "https://www.uniment.net/itdida-api/portal/waybill/list?q=" + wayBill.TrackNO;
            string ret = CommonFun.HttpGetUrl(url);
            string centerId = "";
            JObject resultJO = JsonConvert.DeserializeObject<JObject>(ret);
            // Text longer than 10 characters is taken to mean data has entries; "[]" is 2
            // characters and falls through to return null.
            if (resultJO["data"].ToString().Length > 10)
            {
                JArray arr = resultJO.Value<JArray>("data");
                for (int i = 0; i < arr.Count; i++)
                {
                    JObject JO = JsonConvert.DeserializeObject<JObject>(arr[i].ToString());
                    V_SupportTrackModel Track = new V_SupportTrackModel();
                    // The first entry's centerId becomes the filter, and only entries with the
                    // same centerId are kept. Entries with centerIds A, A, B keep the first two.
                    if (i == 0)
                    {
                        centerId = arr[0]["centerId"].ToString();
                    }
                    if (centerId == JO["centerId"].ToString())
                    {
                        // Location and detail are joined with a space into TrackName; TrackEnName
                        // is a single space.
                        Track.TrackName = JO["location"].ToString() + " " + JO["detail"].ToString();
                        Track.TrackEnName = " ";
                        Track.CreateDate = JO["createTime"].ToString();
                        LstTrack.Add(Track);
                    }
                }
                return LstTrack;
            }
            return null;
        }
        /// <summary>
        /// 获取轨迹
        /// </summary>
        /// <param name="wayBill"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> QueryBsdexpTrack_hy(WayBillModel wayBill)
        {
            List<V_SupportTrackModel> LstTrack = new List<V_SupportTrackModel>();
            //客户单号轨迹
            string url = "http://121.201.110.31:8080/api/TrackInfo/LineTrack";
            // Posts the tracking number as pieCon in a JSON body with no auth header.
            string postData = JsonConvert.SerializeObject(new { pieCon = wayBill.TrackNO });
            string acceptType = "application/json";
            string ret = CommonFun.HttpPostData(url, postData, Encoding.UTF8, acceptType);
            JObject resultJO = JsonConvert.DeserializeObject<JObject>(ret);
            // As in QueryShangPinTrackItem, an events value of 10 characters or fewer returns null
            // instead of a list.
            if (resultJO["events"].ToString().Length > 10)
            {
                JArray arr = resultJO.Value<JArray>("events");
                for (int i = 0; i < arr.Count; i++)
                {
                    JObject JO = JsonConvert.DeserializeObject<JObject>(arr[i].ToString());
                    V_SupportTrackModel Track = new V_SupportTrackModel();
                    // Events with an empty irid are skipped; cinfo and ddate become the name and
                    // date.
                    if (JO["irid"].ToString() != "")
                    {
                        Track.TrackName = JO["cinfo"].ToString() + " ";
                        Track.TrackEnName = " ";
                        Track.CreateDate = JO["ddate"].ToString();
                        LstTrack.Add(Track);
                    }
                }
                return LstTrack;
            }
            return null;
        }

        /// <summary>
        /// 竹妈妈轨迹
        /// </summary>
        /// <param name="wayBill"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> QueryZmbgjTrack(WayBillModel wayBill)
        {
            List<V_SupportTrackModel> LstTrack = new List<V_SupportTrackModel>();
            //客户单号轨迹
            string url = "https://www.zmbgj.com/mall-home/queryTracking?documentCodes=" + wayBill.TrackNO;
            string centerId = "";
            string ret = CommonFun.HttpGetUrl(url);
            JObject resultJO = JsonConvert.DeserializeObject<JObject>(ret);
            // Only the first data entry's trackingList is read, mapping outerOpDesc and opTime.
            if (resultJO["success"].ToString().ToLower().Equals("true"))
            {
                JArray arr = resultJO.Value<JArray>("data");
               if (arr.Count > 0)
               {
                    JObject JO = JsonConvert.DeserializeObject<JObject>(arr[0].ToString());
                    JArray arr1 = JO.Value<JArray>("trackingList");
                    for (int i = 0; i < arr1.Count; i++)
                    {
                        JObject JO1 = JsonConvert.DeserializeObject<JObject>(arr1[i].ToString());
                        V_SupportTrackModel Track = new V_SupportTrackModel();
                        Track.TrackName = JO1["outerOpDesc"].ToString() + " ";
                        Track.TrackEnName = "";
                        Track.CreateDate = JO1["opTime"].ToString();
                        LstTrack.Add(Track);
                    }
                }
            }

            return LstTrack;
        }
        /// <summary>
        /// 德威
        /// </summary>
        /// <param name="wayBill"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> QueryDeWeiTrack(WayBillModel wayBill)
        {
            List<V_SupportTrackModel> LstTrack = new List<V_SupportTrackModel>();

            //客户单号轨迹
            string url = "http://jiyun.flycloudstorage.com:8620/api/AppDataService/getOrderData?orderNumber=" + wayBill.TrackNO;
            string centerId = "";
            string ret = CommonFun.HttpGetUrl(url);
            JObject resultJO = JsonConvert.DeserializeObject<JObject>(ret);
            // No success flag is checked here; only the first returnDatas entry's items are read.
            JArray arr = resultJO.Value<JArray>("returnDatas");
            if (arr.Count > 0) {
                JArray arr1 = arr[0].Value<JArray>("items");
                for (int i = 0; i < arr1.Count; i++)
                {
                    JObject JO1 = JsonConvert.DeserializeObject<JObject>(arr1[i].ToString());
                    V_SupportTrackModel Track = new V_SupportTrackModel();
                    // Location and info are joined into TrackName, and dateTime becomes
                    // CreateDate.
                    Track.TrackName = JO1["location"].ToString() +" "+ JO1["info"].ToString() + " ";
                    Track.TrackEnName = "";
                    Track.CreateDate = JO1["dateTime"].ToString();
                    LstTrack.Add(Track);
                }
            }

            return LstTrack;
        }
        /// <summary>
        /// 傲农
        /// </summary>
        /// <param name="wayBill"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> QueryScExpressTrack(WayBillModel wayBill)
        {
            List<V_SupportTrackModel> LstTrack = new List<V_SupportTrackModel>();
            //客户单号轨迹
            string url = "http://120.79.98.64:8888/prod-api/order/track/html/getTrackByWaybillNumberList?waybillStr=" + wayBill.TrackNO;
            string centerId = "";
            string ret = CommonFun.HttpGetUrl(url);
            JObject resultJO = JsonConvert.DeserializeObject<JObject>(ret);
            // Both msg, which must equal the exact success text in the literal, and code "200"
            // must match.
            if (resultJO["msg"].ToString().ToLower().Equals("操作成功")&& resultJO["code"].ToString().ToLower().Equals("200"))
            {
                JArray arr = resultJO.Value<JArray>("data");
                if (arr.Count > 0)
                {
                    JArray arr1 = arr[0].Value<JArray>("trackInfoList");
                    // A first entry without trackInfoList yields an empty list rather than an
                    // error.
                    if(arr1 != null)
                    {
                        for (int i = 0; i < arr1.Count; i++)
                        {
                            JObject JO1 = JsonConvert.DeserializeObject<JObject>(arr1[i].ToString());
                            V_SupportTrackModel Track = new V_SupportTrackModel();
                            Track.TrackName = JO1["info"].ToString() + " ";
                            Track.TrackEnName = "";
                            // CreateDate is taken from trackDateUtc8 text as sent.
                            Track.CreateDate = JO1["trackDateUtc8"].ToString();
                            LstTrack.Add(Track);
                        }
                    }                   
                }
            }

            return LstTrack;
        }

        /// <summary>
        /// K5国际
        /// </summary>
        /// <param name="wayBill"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> QueryK5LOGISTICSTrack(WayBillModel wayBill, UserSession userSession)
        {
            List<V_SupportTrackModel> LstTrack = new List<V_SupportTrackModel>();
            // Each setting falls back to a built-in value when its config entry is blank.
            string url = ConfigHelper.GetConfigValue("K5LOGISTICSTrackApiUrl");
            if (string.IsNullOrWhiteSpace(url))
            {
                url = "http://shyyd.kingtrans.net";
            }
            url = url + "/PostInterfaceService?method=searchTrack";
            string key = ConfigHelper.GetConfigValue("K5LOGISTICSToken");
            if (string.IsNullOrWhiteSpace(key))
            {
                key = "YOUR_K5_TOKEN";
            }
            string clientId = ConfigHelper.GetConfigValue("K5LOGISTICSUser");
            if (string.IsNullOrWhiteSpace(clientId))
            {
                clientId = "YOUR_K5_CLIENT_ID";
            }
            else
            {
                // When a client id is configured and the session's LoginCompany equals one
                // specific value, a second built-in client id replaces it. With no configured id,
                // the first built-in value is used whatever the company.
                if (userSession.LoginCompany == "ixlero") { clientId = "YOUR_K5_CLIENT_ID_2"; }
            }
            // An empty TrackNO falls back to Number, written back to the caller's model.
            if(string.IsNullOrWhiteSpace(wayBill.TrackNO)&& !string.IsNullOrWhiteSpace(wayBill.Number))
              wayBill.TrackNO = wayBill.Number;
            // The JSON {"Verify":{"Clientid":..,"Token":..},"Datas":[{"TrackNumber":..}]} is built
            // by string concatenation, so the values are inserted verbatim.
            string postData = "{\"Verify\":{\"Clientid\":\"" + clientId + "\",\"Token\":\"" + key + "\"},\"Datas\":[{\"TrackNumber\":\"" + wayBill.TrackNO + "\"}]}";
            string acceptType = "application/json";
            string ret = CommonFun.HttpPostData(url, postData, Encoding.UTF8, acceptType);
            JObject resultJO = JsonConvert.DeserializeObject<JObject>(ret);
            // statusCode must be "success", compared case-insensitively. The first returnDatas
            // entry's items map info and dateTime, and a missing items array gives an empty list.
            if (resultJO["statusCode"].ToString().ToLower().Equals("success"))
            {
                JArray arr = resultJO.Value<JArray>("returnDatas");
                JArray itemsArr = arr[0].Value<JArray>("items");
                if (itemsArr != null)
                {
                    for (int i = 0; i < itemsArr.Count; i++)
                    {
                        JObject itemsArrJO = JsonConvert.DeserializeObject<JObject>(itemsArr[i].ToString());
                        JObject JO = JsonConvert.DeserializeObject<JObject>(itemsArrJO.ToString());
                        V_SupportTrackModel Track = new V_SupportTrackModel();
                        Track.TrackName = JO["info"].ToString() + " ";
                        Track.TrackEnName = " ";
                        Track.CreateDate = JO["dateTime"].ToString();
                        LstTrack.Add(Track);
                    }
                }
            }
            return LstTrack;
        }
        /// <summary>
        /// 空运追踪
        /// </summary>
        /// <param name="wayBill"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> QueryK5FT(WayBillModel wayBill, UserSession userSession)
        {
            List<V_SupportTrackModel> LstTrack = new List<V_SupportTrackModel>();
            // Same request shape as QueryK5LOGISTICSTrack but with its own config keys and
            // defaults, and no company-based client override.
            string url = ConfigHelper.GetConfigValue("FTK5URL");
            if (string.IsNullOrWhiteSpace(url))
            {
                url = "http://fto.kingtrans.cn";
            }
            url = url + "/PostInterfaceService?method=searchTrack";
            string key = ConfigHelper.GetConfigValue("FTK5Token");
            if (string.IsNullOrWhiteSpace(key))
            {
                key = "YOUR_FTK5_TOKEN";
            }
            string clientId = ConfigHelper.GetConfigValue("FTK5ID");
            if (string.IsNullOrWhiteSpace(clientId))
            {
                clientId = "YOUR_FTK5_CLIENT_ID";
            }
            if (string.IsNullOrWhiteSpace(wayBill.TrackNO) && !string.IsNullOrWhiteSpace(wayBill.Number))
                wayBill.TrackNO = wayBill.Number;
            string postData = "{\"Verify\":{\"Clientid\":\"" + clientId + "\",\"Token\":\"" + key + "\"},\"Datas\":[{\"TrackNumber\":\"" + wayBill.TrackNO + "\"}]}";
            string acceptType = "application/json";
            string ret = CommonFun.HttpPostData(url, postData, Encoding.UTF8, acceptType);
            // An empty or whitespace response returns the empty list before any parsing.
            if (string.IsNullOrWhiteSpace(ret))
            {
                return LstTrack;
            }
            JObject resultJO = JsonConvert.DeserializeObject<JObject>(ret);
            if (resultJO["statusCode"].ToString().ToLower().Equals("success"))
            {
                JArray arr = resultJO.Value<JArray>("returnDatas");
                JArray itemsArr = arr[0].Value<JArray>("items");
                if (itemsArr != null)
                {
                    for (int i = 0; i < itemsArr.Count; i++)
                    {
                        JObject itemsArrJO = JsonConvert.DeserializeObject<JObject>(itemsArr[i].ToString());
                        JObject JO = JsonConvert.DeserializeObject<JObject>(itemsArrJO.ToString());
                        V_SupportTrackModel Track = new V_SupportTrackModel();
                        Track.TrackName = JO["info"].ToString() + " ";
                        Track.TrackEnName = " ";
                        Track.CreateDate = JO["dateTime"].ToString();
                        LstTrack.Add(Track);
                    }
                }
            }
            return LstTrack;
        }
        /// <summary>
        /// 获取轨迹17feia
        /// </summary>
        /// <param name="wayBill"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> Query17FEIATrack(WayBillModel wayBill)
        {
            List<V_SupportTrackModel> LstTrack = new List<V_SupportTrackModel>();
            string url = "https://api.17feia.com/eship-api/v1/apiSearch/requestTrackInfo";
            // The URL actually used comes from the TrackUrl_17FEIA config entry, which replaces
            // the initial value.
            url = ConfigHelper.GetConfigValue("TrackUrl_17FEIA");
            string apiName = ConfigHelper.GetConfigValue("apiName_17FEIA");
            string apiToken = ConfigHelper.GetConfigValue("apiToken_17FEIA");
            // The API name and token travel in the JSON body together with mailNos rather than in
            // headers.
            string postData = JsonConvert.SerializeObject(new { mailNos = wayBill.TrackNO, apiName = apiName, apiToken = apiToken });
            string acceptType = "application/json";
            string ret = CommonFun.HttpPostData(url, postData, Encoding.UTF8, acceptType);
            JObject resultJO = JsonConvert.DeserializeObject<JObject>(ret);
            // flag must be "true". Only the first trackingInformations entry's details are mapped,
            // using description and createTime.
            if (resultJO["flag"].ToString().ToLower().Equals("true"))
            {
                JArray arr = resultJO.Value<JArray>("trackingInformations");
                JArray items = arr[0].Value<JArray>("trackingInfoDetails");
                for (int i = 0; i < items.Count; i++)
                {
                    JObject JO1 = JsonConvert.DeserializeObject<JObject>(items[i].ToString());
                    JObject JO = JsonConvert.DeserializeObject<JObject>(JO1.ToString());
                    V_SupportTrackModel Track = new V_SupportTrackModel();
                    Track.TrackName = JO["description"].ToString() + " ";
                    Track.TrackEnName = "";
                    Track.CreateDate = JO["createTime"].ToString();
                    LstTrack.Add(Track);
                }
            }

            return LstTrack;
        }
        /// <summary>
        /// Posts data encoded with encode, sets ContentLength to the byte count, and reads the
        /// reply with the same encoding rather than the response's declared charset. Any exception
        /// from writing or reading returns a fixed error text instead of throwing. HTTP error
        /// statuses are included, since GetResponse throws WebException for them.
        /// </summary>
        public static string HttpPostData(string url, string data, Encoding encode, string contentType, Dictionary<string, string> dicHeader = null)
        {
            string responseContent = string.Empty;
            byte[] bs = encode.GetBytes(data);
            HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(url);
            // Headers are added outside the try block. A restricted name such as Content-Type
            // makes Headers.Add throw ArgumentException to the caller.
            if (dicHeader != null && dicHeader.Count > 0)
            {
                foreach (KeyValuePair<string, string> header in dicHeader)
                {
                    webReq.Headers.Add(header.Key, header.Value);
                }
            }
            webReq.Method = "POST";
            webReq.ContentType = contentType;
            // ContentLength must be set before GetRequestStream and counts bytes, not characters:
            // three Chinese characters are 9 bytes in UTF-8.
            webReq.ContentLength = bs.Length;

            try
            {
                using (Stream reqStream = webReq.GetRequestStream())
                {
                    reqStream.Write(bs, 0, bs.Length);
                }
                using (WebResponse wr = webReq.GetResponse())
                {
                    // The reader is closed explicitly, and disposing the WebResponse also releases
                    // the underlying stream.
                    StreamReader sr = new StreamReader(wr.GetResponseStream(), encode);
                    responseContent = sr.ReadToEnd();
                    sr.Close();
                    sr.Dispose();
                }
            }
            catch (Exception)
            {
                // Callers must test for this text, since it is returned in place of a response
                // body.
                responseContent = "错误";
            }
            return responseContent;
        }

        /// <summary>
        /// 获取轨迹
        /// </summary>
        /// <param name="wayBill"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> QueryHYK56Track(WayBillModel wayBill)
        {
            List<V_SupportTrackModel> LstTrack = new List<V_SupportTrackModel>();
            //客户单号轨迹
            if (string.IsNullOrWhiteSpace(wayBill.TrackNO) && !string.IsNullOrWhiteSpace(wayBill.Number))
                wayBill.TrackNO = wayBill.Number;
            // TrackNO has already fallen back to Number when blank. functiontype=3 in the query
            // string selects this lookup, and the number goes in orderNOColl.
            string url = "https://une.hyk56.net:9099/mobile_testPost1.aspx?functiontype=3&orderNOColl=" + wayBill.TrackNO;
            string acceptType = "application/json";
            string path = "";
            string ret = CommonFun.HttpGetUrl(url);


            JObject resultJO = JsonConvert.DeserializeObject<JObject>(ret);
            // A ds value of 10 characters or fewer returns the empty list without parsing entries.
            if (resultJO["ds"].ToString().Length > 10)
            {
                JArray arr = resultJO.Value<JArray>("ds");

                for (int i = 0; i < arr.Count; i++)
                {
                    JObject t1 = JsonConvert.DeserializeObject<JObject>(arr[i].ToString());
                    JObject JO = JsonConvert.DeserializeObject<JObject>(t1.ToString());
                    // An entry is kept when addtime has more than 5 characters or a photo path
                    // exists. An empty addtime is replaced by the current local time as
                    // "yyyy-MM-dd HH:mm".
                    if (JO["addtime"].ToString().Length > 5 || JO["bdg_zhaopianFilePath"].ToString() != "")
                    {
                        V_SupportTrackModel Track = new V_SupportTrackModel();
                        Track.TrackName = JO["content"].ToString() + " ";
                        Track.TrackEnName = " ";
                        Track.CreateDate = JO["addtime"].ToString() == "" ? DateTime.Now.ToString("yyyy-MM-dd HH:mm") : JO["addtime"].ToString();
                        if (JO["bdg_zhaopianFilePath"].ToString() != "")
                        {
                            List<WaybillPhotoModel> signForPhoto = new List<WaybillPhotoModel>();
                            WaybillPhotoModel WPhoto = new WaybillPhotoModel();
                            if (JO["bdg_zhaopianFilePath"].ToString().ToLower().IndexOf("http://") == -1)
                            {
                               WPhoto.ImageUri = "https://une.hyk56.net:9099" + JO["bdg_zhaopianFilePath"].ToString();
                            }
                            else
                            {
                               WPhoto.ImageUri = JO["bdg_zhaopianFilePath"].ToString();
                            }
                            // The photo is attached to the second-to-last entry already collected
                            // when there are at least two, otherwise to the current entry. With 3
                            // entries collected, it goes to index 1.
                            signForPhoto.Add(WPhoto);
                            (LstTrack.Count > 1 ? LstTrack[LstTrack.Count - 2] : Track).SignForPhoto = signForPhoto;
                        }
                        Track.TrackName = Track.TrackName.Replace("��", "期");
                        LstTrack.Add(Track);

                    }
                }
                // Every TrackName ends with an added space, so an empty content gives " ".
                // IsNullOrWhiteSpace removes such entries after the loop.
                LstTrack = LstTrack.Where(x => !string.IsNullOrWhiteSpace(x.TrackName.ToString())).ToList();
            }
            return LstTrack;
        }

    }

}
