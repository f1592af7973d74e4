/*
 * Reads waybills for one logistics supplier from SQL Server through Dapper and exchanges order and
 * label data with a remote HTTP API. QueryWayBillFromBadatong turns a filter model into a
 * parameterized WHERE clause and returns the matching rows. CheckWaybill calls it for a single
 * waybill id under supplier code "Badatong", validates status and recipient fields, then loads the
 * box and declared-goods rows. BatchCreateOrder and BatchGetOrderLabel both start with Get_Token,
 * which reads a process-wide MemoryCache or falls back to a fixed value. They then post JSON or
 * form data to paths under OrderUrl and inspect the JSON reply.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Runtime.Caching;
using System.Text;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Every member is static, so the only state shared between calls is OrderUrl and the token
    /// cache.
    /// </summary>
    public class BadatongDALHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");
        /// <summary>
        /// Base address for the order and label requests; it is public and writable, so changing it
        /// redirects every later request.
        /// </summary>
        public static string OrderUrl = "http://api.8dt.com";
        /// <summary>
        /// Returns matching waybills, newest Id first. Status, SalerId, Company and FormNO are
        /// pulled out of the model and become hand-built clauses, while GetSearchFormate and the
        /// DynamicParameters see the rest of the model. The model is changed in place: SalerId and
        /// Company are cleared and a push suffix is stripped from FormNO. An empty FormNO throws
        /// before any connection is opened.
        /// </summary>
        public static List<BadatongWayBillModel> QueryWayBillFromBadatong(BadatongWayBillModel BadatongWayBill)
        {
            List<BadatongWayBillModel> WayBillData = new List<BadatongWayBillModel>();
            try
            {
                // Status and customer name are copied before the model is handed to
                // GetSearchFormate, and each gets its own IN or LIKE clause below.
                string Status = BadatongWayBill.Status;
                string SalerId = "";
                string customerName = BadatongWayBill.CustomerName;
                // Only values above zero are used, so a null or 0 SalerId means no saler filter.
                // Clearing it means GetSearchFormate and the parameter bag no longer see it.
                if (BadatongWayBill != null && BadatongWayBill.SalerId != null && BadatongWayBill.SalerId > 0)
                {
                    SalerId = BadatongWayBill.SalerId.ToString();
                    BadatongWayBill.SalerId = null;
                }
                string CompanyId = "";
                // Company can hold a comma-separated list of ids and is moved out of the model in
                // the same way as SalerId.
                if (BadatongWayBill != null && !string.IsNullOrWhiteSpace(BadatongWayBill.Company))
                {
                    CompanyId = BadatongWayBill.Company;
                    BadatongWayBill.Company = null;
                }

                // A non-empty PKField takes precedence over QueryField. With PKField the filter is
                // a.Id=@Id; otherwise QueryField is appended as raw SQL after the a. alias.
                SearchFormateModel sqlFormateModel = CommonFunctionHelper.GetSearchFormate<BadatongWayBillModel>(model: BadatongWayBill);
                // Starting from 1=1 lets every later condition be appended the same way, with a
                // leading and.
                string whereSql = " 1=1 ";
                // The parameters are seeded from the model's properties, so @Id and any names used
                // inside QueryField are resolved from the model itself.
                DynamicParameters parameters = new DynamicParameters(BadatongWayBill);
                if (!string.IsNullOrWhiteSpace(sqlFormateModel.PKField))
                {
                    whereSql += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(sqlFormateModel.QueryField))
                    whereSql += " and a." + sqlFormateModel.QueryField;
                // BegEndDate must read "start - end" with spaces around the dash. A value without
                // that separator splits into one element, and reading dates[1] then throws.
                if (!string.IsNullOrWhiteSpace(BadatongWayBill.BegEndDate))
                {
                    string[] dates = BadatongWayBill.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // DATEDIFF counts whole days, so the range is inclusive. A row created at any
                    // time on the start date or the end date gives a difference of 0 and matches.
                    whereSql += " and DATEDIFF(dd,a.CreateDate,@QueryBegDate)<=0 and DATEDIFF(dd,a.CreateDate,@QueryEndDate)>=0 ";
                    parameters.Add("QueryBegDate", dates[0]);
                    parameters.Add("QueryEndDate", dates[1]);
                }
                if (!string.IsNullOrWhiteSpace(BadatongWayBill.Keywords))
                {
                    string queryField = BadatongWayBill.Keywords;
                    // The trailing comma is dropped so that "A1,B2," becomes ["A1","B2"] rather
                    // than adding an empty key. Dapper expands the array into an IN list that is
                    // checked against both Number and Marks.
                    if (queryField.EndsWith(","))
                    {
                        queryField = queryField.Substring(0, queryField.Length - 1);
                    }
                    whereSql += " and (a.Number in @QueryKeywords or a.Marks in @QueryKeywords)";
                    parameters.Add("QueryKeywords", queryField.Split(','));
                }
                if (!string.IsNullOrWhiteSpace(customerName))
                {
                    // The name is bound as a parameter and wrapped in % on the SQL side, which
                    // gives a contains match.
                    whereSql += " and a.CustomerName like '%' + @QueryCustomerName + '%' ";
                    parameters.Add("QueryCustomerName", customerName);
                }
                if (!string.IsNullOrWhiteSpace(Status))
                {
                    // Status parts are not trimmed, so "1, 2" looks for " 2" with its leading
                    // space.
                    whereSql += " and a.Status in @QueryStatus ";
                    parameters.Add("QueryStatus", Status.Split(','));
                }
                if (!string.IsNullOrWhiteSpace(SalerId))
                {
                    // Waybills with no saler, whether SalerId is null or 0, are returned along
                    // with the given saler's waybills.
                    whereSql += " and (a.SalerId =@QuerySalerId or isnull(a.SalerId,0)=0)";
                    parameters.Add("QuerySalerId", SalerId);
                }
                if (!string.IsNullOrWhiteSpace(CompanyId))
                {
                    whereSql += " and a.CompanyId in @QueryCompanyIds ";
                    // Company ids are trimmed, so "a, b" matches both "a" and "b".
                    parameters.Add("QueryCompanyIds", CompanyId.Split(',').Select(x => x.Trim()).ToArray());
                }

                // FormNO holds the supplier code plus an optional suffix. "X_WAIT_PUSH" keeps only
                // rows with an empty OrderId and "X_DONE_PUSH" keeps only rows with one. In both
                // cases "X" is compared with b.SupplierCode.
                if (!string.IsNullOrWhiteSpace(BadatongWayBill.FormNO))
                {
                    if (BadatongWayBill.FormNO.EndsWith("_WAIT_PUSH"))
                    {
                        whereSql += " and isnull(a.OrderId,'') = '' ";
                        int position = BadatongWayBill.FormNO.IndexOf("_WAIT_PUSH");
                        BadatongWayBill.FormNO = BadatongWayBill.FormNO.Substring(0, position);
                    }
                    else if (BadatongWayBill.FormNO.EndsWith("_DONE_PUSH"))
                    {
                        whereSql += " and isnull(a.OrderId,'') <> '' ";
                        int position = BadatongWayBill.FormNO.IndexOf("_DONE_PUSH");
                        BadatongWayBill.FormNO = BadatongWayBill.FormNO.Substring(0, position);
                    }
                    whereSql += " and b.SupplierCode =@QuerySupplierCode ";
                    parameters.Add("QuerySupplierCode", BadatongWayBill.FormNO);
                }
                else
                {
                    throw new Exception("数据异常，必须传入物流商代码！");
                }

                // The connection string is read from configuration on every call, and the
                // connection is disposed when the block ends.
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // Only whereSql is inserted by string.Format; the caller's values travel as
                    // parameters. The two joins on T_SAL_WayBill_V pick the box row with the
                    // smallest FId per waybill, so Length, Width and Height describe that box
                    // alone. Waybills without boxes still appear, with those columns null.
                    string sql = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName,c.Number as PortNumber
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark,b.ChannelName ChannelSupplierName                                                      
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                                ,SupplierCode ,Account,OrderId ,a.CompanyId ,a.CompanyName
                                                ,FLength as Length,FWidth as Width,FHeight as Height ,PaymentStatus,PaymentMethod,State,City,Area,h.FSYSMBOL as SysmBOL
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                left join (select min(FId) as Vid,FWAYBILLID from T_SAL_WayBill_V group by FWAYBILLID) f on f.FWAYBILLID=a.Id
                                                left join (select FID,FLength,FWidth,FHeight from  T_SAL_WayBill_V ) e on e.FID=f.VId
                                                left join T_BD_CUStomer g on g.FId=a.CustomerId left join T_BD_CURRENCY h on h.FId=g.FCURRENCYID
                                                where  {0}    order by a.Id desc;", whereSql);

                    // Dapper maps columns to properties by name, which is why the box dimensions
                    // are aliased as Length, Width and Height.
                    WayBillData = con.Query<BadatongWayBillModel>(sql, parameters).ToList();

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return WayBillData;
        }

        /// <summary>
        /// Loads one waybill and checks it can be pushed. It must exist under supplier code
        /// "Badatong" and be in WaitSip status unless OrderType is "old". Consignee, address, port,
        /// city, state and postcode must all be filled. It then attaches all box rows, throwing if
        /// there are none, and the declared goods, which may be empty.
        /// </summary>
        public static BadatongWayBillModel CheckWaybill(WayBillModel wayBillModel)
        {
            if (wayBillModel == null || wayBillModel.Id == null || wayBillModel.Id <= 0)
            {
                throw new Exception("请传入需要推送的运单号");
            }
            // Only FormNO and Id are set, so the filter is the supplier code plus whatever
            // GetSearchFormate derives from Id. If several rows match, FirstOrDefault takes the
            // one with the highest Id.
            BadatongWayBillModel WayBillData = QueryWayBillFromBadatong(new BadatongWayBillModel { FormNO = "Badatong", Id = wayBillModel.Id }).FirstOrDefault();

            if (WayBillData == null)
            {
                throw new Exception(string.Format("未找到运单{0},请确认运单是否需要对接骏川", wayBillModel.Id));
            }
            // OrderType is normalised on the caller's object: null becomes "" and "OLD" becomes
            // "old".
            if (wayBillModel.OrderType == null)
            {
                wayBillModel.OrderType = "";
            }
            wayBillModel.OrderType = wayBillModel.OrderType.ToLower();
            // An "old" order skips only the status check; the recipient-field check below still
            // applies to it.
            if (WayBillData.Status != WayBillStatus.WaitSip && wayBillModel.OrderType != "old")
            {
                throw new Exception(string.Format("待出货运单才可以推送，运单号{0}不是待出货状态", wayBillModel.Id));
            }
            else if (string.IsNullOrWhiteSpace(WayBillData.Consignees) || string.IsNullOrWhiteSpace(WayBillData.Address) || string.IsNullOrWhiteSpace(WayBillData.PortNumber)
                || string.IsNullOrWhiteSpace(WayBillData.City) || string.IsNullOrWhiteSpace(WayBillData.State) || string.IsNullOrWhiteSpace(WayBillData.Postcode))
            {
                throw new Exception(string.Format("运单号{0}收件人信息不全不可推送，收件人的名称，国家，省州，城市，邮编和地址都为必填", wayBillModel.Id));
            }
            else
            {
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //箱子信息
                    string strSql = string.Format(@"select a.FID as Id,a.FWAYBILLID as WayBillId, (a.FId+1-e.Vid) as Seq, a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FUNITWEIGHT UnitWeight
                                       ,a.FGOODSNAME as GoodsName,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,FPICTURE as Picture 
                                        from T_SAL_WAYBILL_V a 
										left join (select Min(FID) Vid,FWAYBILLID from T_SAL_WAYBILL_V group by FWAYBILLID ) e on e.FWAYBILLID=a.FWAYBILLID
										where a.FWAYBILLID=@Id");
                    // Seq numbers boxes from 1 by subtracting the waybill's smallest FId. For
                    // example, FIds 40, 41 and 43 give Seq 1, 2 and 4, so gaps in FId carry over
                    // into Seq. CreateDate is converted with style 20 into yyyy-mm-dd hh:mi:ss
                    // text.
                    WayBillData.VolumeCollection = con.Query<WayBillVolumeModel>(strSql, new { Id = WayBillData.Id }).ToList();
                    if (WayBillData.VolumeCollection == null || WayBillData.VolumeCollection.Count <= 0)
                    {
                        throw new Exception(string.Format("，运单号{0}没有体积信息不可推送", wayBillModel.Id));
                    }
                    //申报信息
                    strSql = string.Format(@"select t3.FGOODSNAME GoodsName,t3.FPCS as PCS from T_SAL_WAYBILL t1 
                                                        inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                                                        inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                                                        where t1.FID=@Id order by t3.FID desc;");
                    // Declared goods are reached through the waybill's entry rows to the delivery
                    // express records and are ordered newest record first.
                    WayBillData.ExpressCollection = con.Query<WayBillExpressModel>(strSql, new { Id = WayBillData.Id }).ToList();
                }
            }
            return WayBillData;
        }

        /// <summary>
        /// Returns the order body as JSON from a StasticsModel. customerNo comes from the waybill's
        /// Number, the other properties are assigned in the lines below, and there is a single
        /// parcel holding a single declared product.
        /// </summary>
        private static string BadatongCreateOrderData(BadatongWayBillModel JunChuanWayBill, UserSession userSession)
        {
            string Result = "";
            string Error = "";
            StasticsModel model = new StasticsModel();
            model.businessSite = "";
            model.buyerId = "";
            model.consigneeAddress = new ConsigneeAddress() { address1 = "123456", province = "1", city = "1", country = "US", name = "11", zipCode = "123456", phone = "10000000000" };
            model.consignorAddress = new ConsignorAddress();
            model.customerCode = "YOUR_CUSTOMER_CODE";
            model.customerNo = JunChuanWayBill.Number;
            model.customerToken = "YOUR_CUSTOMER_TOKEN";
            model.dataSource = "";
            model.deliverInfo = new DeliverInfo();
            model.electricAttribute = "";
            model.goodsType = "普货";
            model.logisticsServiceInfo = new LogisticsServiceInfo() { logisticsProductCode = "FEDI" };
            model.needBattery = 0;
            model.parcelLabel = "";
            ParcelList parcel = new ParcelList();
            DeclareProductInfo dInfo = new DeclareProductInfo();
            dInfo.nameCn = "1";
            dInfo.nameEn = "1";
            parcel.declareProductInfo = new List<DeclareProductInfo>() { dInfo };
            model.parcelList = new List<ParcelList>() { parcel };
            model.parcelPieces = 0;
            model.remark = "";
            model.sumWeight = 1;
            model.supplyChainBizId = "";
            model.trackingNo = "";

            return JsonConvert.SerializeObject(model);

        }

        /// <summary>
        /// Posts one waybill's order body with the token as the raw Authorization value. Unlike the
        /// label call, there is no Bearer prefix. Throws with the reply's message when success is
        /// not true.
        /// </summary>
        public static bool BatchCreateOrder(BadatongWayBillModel BadatongWayBill, UserSession userSession)
        {
            bool Result = false;
            string url = "/wb_lc/apiCenter/apiPlaceOrder";
            Dictionary<string, string> ParamStr = new Dictionary<string, string>();
            string url1 = OrderUrl + url;
            string msg = "", token = "";
            Get_Token(ref token, ref msg);
            string strParam = BadatongCreateOrderData(BadatongWayBill, userSession);
            string type = "application/json";
            ParamStr = new Dictionary<string, string>();
            ParamStr.Add("Authorization", token);
            var ret = CommonFun.HttpPostData(url1, strParam, System.Text.Encoding.UTF8, type, ParamStr);
            JObject json = JsonConvert.DeserializeObject<JObject>(ret);
            // The success value is lower-cased, so both a JSON true and the string "True" pass. A
            // reply without success makes the indexer return null, and this line then throws a
            // NullReferenceException.
            if (!json["success"].ToString().ToLower().Equals("true"))
            {
                throw new Exception(json.Value<string>("message"));
            }
            return Result;
        }

        public static void GetUserInfo()
        {
        }

        /// <summary>
        /// Posts the waybill's TrackNo as keHuDanHaoList with file type "1". If the top-level
        /// statusCode is not 200 it throws with the domain field. Otherwise it returns the first
        /// file url when data[0].code is from 200 to 399, and an empty string when it is not.
        /// </summary>
        public static string BatchGetOrderLabel(BadatongWayBillModel BadatongWayBill, UserSession userSession)
        {
            string Result = "";
            string url = OrderUrl + "/files";
            BadatongPrintModel model = new BadatongPrintModel();
            string msg = "", token = "";
            Get_Token(ref token, ref msg);
            string strParam = JsonConvert.SerializeObject(model);
            string type = "application/x-www-form-urlencoded";
            Dictionary<string, string> ParamHead = new Dictionary<string, string>();
            // Here the token is sent with a Bearer prefix.
            ParamHead.Add("Authorization", "Bearer " + token);
            Dictionary<string, string> ParamStr = new Dictionary<string, string>();
            ParamStr.Add("keHuDanHaoList", BadatongWayBill.TrackNo);
            ParamStr.Add("wenJianLeiXingList", "1");
            ParamStr.Add("returnType", "");
            var ret = CommonFun.HttpPostFormData(url, ParamStr, ParamHead);
            JObject json = JsonConvert.DeserializeObject<JObject>(ret);

            if (json["statusCode"].ToString().ToLower().Equals("200"))
            {
                // Only the first data entry and its first file are read, so a reply with several
                // entries or files yields just the first url.
                JArray jarry = json["data"].Value<JArray>();
                // The code is parsed as an int, so a non-numeric code throws a FormatException.
                if (int.Parse(jarry[0]["code"].ToString()) >= 200 && int.Parse(jarry[0]["code"].ToString()) < 400)
                {
                    JArray fileList = JArray.Parse(jarry[0]["fileList"].ToString());
                    Result = fileList[0]["url"].ToString();

                }

            }
            else
            {
                throw new Exception(json.Value<string>("domain"));
            }
            return Result;
        }
        #region 获取Token

        /// <summary>
        /// A cache shared by the whole process. Get_Token looks up the entry under "tokenKey" and
        /// returns it when it is non-empty.
        /// </summary>
        static MemoryCache _cache = new MemoryCache("tokenKey");
        static CacheItemPolicy policy = null;
        /// <summary>
        /// Returns true on both paths and leaves msg unchanged. The token is the cached value when
        /// one exists and a fixed value otherwise.
        /// </summary>
        private static bool Get_Token(ref string token, ref string msg)
        {
            string url_TOkon = OrderUrl + "login";
            token = (string)_cache.Get("tokenKey");
            if (token != null && token != "")
            {
                return true;
            }
            token = "YOUR_CUSTOMER_TOKEN";
            return true;

        }
        #endregion
    }


}
