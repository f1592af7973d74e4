/*
 * Links waybills in the local SQL Server database with an external logistics HTTP API.
 * QueryWayBillFromJygjexp builds a parameterised WHERE clause from a filter model and loads
 * waybill rows through Dapper. CheckWaybill uses that query to load one waybill, checks its status
 * and recipient fields, and attaches volume, express and declaration rows. BatchCreateOrder takes
 * the checked waybill, turns it into an order JSON body with JygjexpCreateOrderData, posts it, and
 * on success writes the tracking number, order id and shipped status back to the database. The
 * label, track and proof-of-delivery methods post tracking numbers to other endpoints, and each
 * request carries the same four headers built from the credential object's code and key plus
 * GenerateSign.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Static helper with no per-call state; the only shared values are the logger and the
    /// assignable OrderUrl, which every remote method joins with its own endpoint path.
    /// </summary>
    public class JygjexpDALHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");
        /// <summary>
        /// Base address ending in a slash; the endpoint paths added below have no leading slash, so
        /// plain concatenation gives a single separator, and assigning this field redirects every
        /// call except a tracking query given a configuration URL.
        /// </summary>
        public static String OrderUrl = "https://api.jygjexp.com/v1/";

        /// <summary>
        /// 从系统查询运单数据
        /// </summary>
        /// <param name="JygjexpWayBill"></param>
        /// <returns></returns>
        public static List<JygjexpWayBillModel> QueryWayBillFromJygjexp(JygjexpWayBillModel JygjexpWayBill)
        {
            // Structural SQL is concatenated as text, while user values travel as @ parameters,
            // and list filters pass string arrays so Dapper expands "in @X" into one parameter per
            // element. The filter model itself is changed along the way (SalerId, Company,
            // FormNO), so callers get it back altered. A supplier code in FormNO is required; no
            // matching rows gives an empty list.
            List<JygjexpWayBillModel> list = new List<JygjexpWayBillModel>();
            try
            {
                //状态
                String Status = JygjexpWayBill.Status;
                // SalerId and Company are copied aside and cleared on the model before
                // GetSearchFormate and DynamicParameters read it, so those two values reach the
                // SQL only through the clauses added further down.
                String SalerId = "";
                
                //创建人名称
                String SalerName = JygjexpWayBill.CustomerName;
                
                // SalerId is compared with "> 0", which is false for null as well as for 0, so a
                // missing or zero id leaves SalerId empty and adds no saler filter.
                if (JygjexpWayBill != null && JygjexpWayBill.SalerId > 0)
                {
                    SalerId = JygjexpWayBill.SalerId.ToString();
                    JygjexpWayBill.SalerId = null;
                }

                String CompanyId = "";
                //企业ID
                if (JygjexpWayBill != null && !String.IsNullOrWhiteSpace(JygjexpWayBill.Company))
                {
                    CompanyId = JygjexpWayBill.Company;
                    JygjexpWayBill.Company = null;
                }

                // When GetSearchFormate reports a PKField the query narrows to a.Id=@Id, with @Id
                // taken from the model; otherwise its QueryField text is appended after "a." as a
                // raw SQL fragment.
                SearchFormateModel SearchFormate = CommonFunctionHelper.GetSearchFormate(JygjexpWayBill);
                // Building DynamicParameters from the model exposes its properties as parameters
                // such as @Id and @FormNO; the extra named values are added with Add as each
                // filter is appended.
                DynamicParameters parameters = new DynamicParameters(JygjexpWayBill);
                // " 1=1 " lets every later filter be appended the same way, always starting with "
                // and ".
                String where = " 1=1 ";
                if (!String.IsNullOrWhiteSpace(SearchFormate.PKField))
                {
                    where += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(SearchFormate.QueryField))
                    where += " and a." + SearchFormate.QueryField;

                if (!string.IsNullOrWhiteSpace(JygjexpWayBill.BegEndDate))
                {
                    // BegEndDate must hold two dates joined by a spaced hyphen, e.g. "A - B"
                    // splits into "A" and "B"; text without " - " yields one element, and reading
                    // arr[1] then throws.
                    String[] arr = JygjexpWayBill.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    where += " and DATEDIFF(dd,a.CreateDate,@QueryBegDate)<=0 and DATEDIFF(dd,a.CreateDate,@QueryEndDate)>=0 ";
                    // DATEDIFF(dd, CreateDate, start) <= 0 means the creation day is on or after
                    // the start day, and DATEDIFF(dd, CreateDate, end) >= 0 means on or before the
                    // end day, so both ends are inclusive by calendar day whatever the time of
                    // day.
                    parameters.Add("QueryBegDate", arr[0]);
                    parameters.Add("QueryEndDate", arr[1]);
                }
                //和查数据
                if (!string.IsNullOrWhiteSpace(JygjexpWayBill.Keywords))
                {
                    // One trailing comma is dropped, so "A,B," becomes ["A","B"] instead of ending
                    // with an empty element; inner blanks as in "A,,B" remain. Each item must
                    // equal a waybill Number or Marks exactly.
                    String key = JygjexpWayBill.Keywords;
                    if (key.EndsWith(","))
                    {
                        key = key.Substring(0, key.Length - 1);
                    }
                    //处理转义问题，改为查询数组
                    parameters.Add("QueryKeywords", key.Split(','));
                    where += " and (a.Number in @QueryKeywords or a.Marks in @QueryKeywords)";
                }


                // Substring match on customer name; the wildcards are joined in SQL so the typed
                // value itself stays a parameter.
                if (!String.IsNullOrWhiteSpace(SalerName))
                {
                    where += " and a.CustomerName like '%'+@QueryCustomerName+'%' ";
                    parameters.Add("QueryCustomerName", SalerName);
                }
               
                // Status is a comma-separated list, e.g. "S1,S2" becomes in ('S1','S2').
                if (!string.IsNullOrWhiteSpace(Status))
                {
                    where += " and a.Status in @QueryStatus ";
                    parameters.Add("QueryStatus", Status.Split(','));
                }

                // With a saler id given, rows owned by that saler and rows with no saler (null or
                // 0) both match.
                if (!string.IsNullOrWhiteSpace(SalerId))
                {
                    where += " and (a.SalerId =@QuerySalerId or isnull(a.SalerId,0)=0)";// 客户经理
                    parameters.Add("QuerySalerId", SalerId);
                }

                // Company may name several ids separated by commas; each becomes one element of
                // the in list.
                if (!string.IsNullOrWhiteSpace(CompanyId))
                {
                    where += " and a.CompanyId in @QueryCompanyIds ";// 企业ID
                    parameters.Add("QueryCompanyIds", CompanyId.Split(','));
                }


                // FormNO carries the supplier code, optionally followed by a marker: "_WAIT_PUSH"
                // keeps rows with no OrderId yet, "_DONE_PUSH" keeps rows that already have one.
                // For "XYZ_WAIT_PUSH" the empty-OrderId filter is added and "XYZ" is what @FormNO
                // is compared with, since FormNO is shortened before the query runs.
                if (!String.IsNullOrWhiteSpace(JygjexpWayBill.FormNO))
                {
                    //根据关键词过滤
                    if (JygjexpWayBill.FormNO.EndsWith("_WAIT_PUSH"))
                    {
                        where += " and isnull(a.OrderId,'') = '' ";
                        // IndexOf finds the first occurrence of the marker, which is the suffix
                        // unless the same text also appears earlier in the code.
                        var lastIndex = JygjexpWayBill.FormNO.IndexOf("_WAIT_PUSH");
                        JygjexpWayBill.FormNO = JygjexpWayBill.FormNO.Substring(0, lastIndex);
                    }
                    else if (JygjexpWayBill.FormNO.EndsWith("_DONE_PUSH"))
                    {
                        where += " and isnull(a.OrderId,'') <> '' ";
                        var lastIndex = JygjexpWayBill.FormNO.IndexOf("_DONE_PUSH");
                        JygjexpWayBill.FormNO = JygjexpWayBill.FormNO.Substring(0, lastIndex);
                    }

                    where += " and b.SupplierCode =@FormNO ";
                }
                else
                {
                    // Without a supplier code the query is refused instead of returning waybills
                    // of every supplier.
                    throw new Exception("数据异常，必须传入物流商代码！");
                }

                // The SQL joins the waybill view to the channel supplier (b), the port (c, whose
                // Number becomes PortNumber and later the destination country code), the first
                // volume row of each waybill (f picks the lowest FId, e fetches its dimensions)
                // and the customer's currency symbol (g, h).
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName,c.Number as PortNumber
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId ,b.ChannelName ChannelSupplierName  
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                                ,b.Account ChannelSupplierNumber,SupplierCode ,Account,OrderId ,a.CompanyId ,a.CompanyName,a.TotalDeclaredValue,a.ActualDeclaredValue
                                                ,FLength as Length,FWidth as Width,FHeight as Height ,PaymentStatus,PaymentMethod,State,City,Area,h.FSYSMBOL as SysmBOL
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                left join (select min(FId) as Vid,FWAYBILLID from T_SAL_WayBill_V group by FWAYBILLID) f on f.FWAYBILLID=a.Id
                                                left join (select FID,FLength,FWidth,FHeight from  T_SAL_WayBill_V ) e on e.FID=f.VId
                                                left join T_BD_CUStomer g on g.FId=a.CustomerId left join T_BD_CURRENCY h on h.FId=g.FCURRENCYID
                                                where  {0}    order by a.Id desc;", where);

                    // Dapper fills model properties by column name, so aliases such as FLength as
                    // Length or b.ChannelName ChannelSupplierName decide which properties are set;
                    // rows come back newest first by Id.
                    list = conn.Query<JygjexpWayBillModel>(sql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return list;
        }

        /// <summary>
        /// 检查运单信息是否可以创建
        /// </summary>
        /// <param name="wayBillModel"></param>
        public static JygjexpWayBillModel CheckWaybill(WayBillModel wayBillModel)
        {
            // Loads one waybill by positive Id and supplier code, enforces the conditions for
            // pushing it, then fills the three child collections that JygjexpCreateOrderData
            // reads; every failed check throws with a message naming the waybill Id.
            if (wayBillModel == null || !(wayBillModel.Id > 0)) throw new Exception("请传入需要推送的运单号");

            // A fresh filter carries only Id and the supplier code as FormNO; the first row is
            // taken, and null means no waybill matched both.
            JygjexpWayBillModel JygjexpWayBill = JygjexpDALHelper.QueryWayBillFromJygjexp(new JygjexpWayBillModel { FormNO = wayBillModel.SupplierCode, Id = wayBillModel.Id }).FirstOrDefault();

            if (JygjexpWayBill == null) throw new Exception($"未找到运单{wayBillModel.Id},请确认运单是否需要对接骏川");
            // OrderType is lower-cased on the caller's model (null becomes empty); only "old",
            // e.g. from "OLD", lets a waybill outside the WaitSip status pass the next check.
            if (wayBillModel.OrderType == null) wayBillModel.OrderType = "";
            wayBillModel.OrderType = wayBillModel.OrderType.ToLower();
            if (JygjexpWayBill.Status != WayBillStatus.WaitSip && wayBillModel.OrderType != "old") throw new Exception($"待出货运单才可以推送，运单号{wayBillModel.Id}不是待出货状态");
            // All six recipient fields must be non-blank; PortNumber acts as the destination
            // country code, while Tel and Area are not required.
            if (string.IsNullOrWhiteSpace(JygjexpWayBill.Consignees)
               || string.IsNullOrWhiteSpace(JygjexpWayBill.Address)
               || string.IsNullOrWhiteSpace(JygjexpWayBill.PortNumber)
               || string.IsNullOrWhiteSpace(JygjexpWayBill.City)
               || string.IsNullOrWhiteSpace(JygjexpWayBill.State)
               || string.IsNullOrWhiteSpace(JygjexpWayBill.Postcode)
              ) throw new Exception($"运单号{wayBillModel.Id}收件人信息不全不可推送，收件人的名称，国家，省州，城市，邮编和地址都为必填");


            // One connection serves the three child queries below, run in sequence.
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                //查询体积信息
                string sql = $@"select a.FID as Id,a.FWAYBILLID as WayBillId, (a.FId+1-e.Vid) as Seq, a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FUNITWEIGHT UnitWeight
                                       ,a.FGOODSNAME as GoodsName,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,FPICTURE as Picture 
                                        from T_SAL_WAYBILL_V a 
										left join (select Min(FID) Vid,FWAYBILLID from T_SAL_WAYBILL_V group by FWAYBILLID ) e on e.FWAYBILLID=a.FWAYBILLID
										where a.FWAYBILLID=@Id";
                // Seq numbers each volume row from 1 by subtracting the waybill's lowest FID: FIDs
                // 101, 102 and 103 with minimum 101 give Seq 1, 2 and 3, and any gap in FID
                // carries into Seq. At least one volume row is required, since each becomes one
                // package entry of the order.
                JygjexpWayBill.VolumeCollection = conn.Query<WayBillVolumeModel>(sql, new { JygjexpWayBill.Id }).ToList();
                if (JygjexpWayBill.VolumeCollection == null || JygjexpWayBill.VolumeCollection.Count <= 0)
                    throw new Exception($"，运单号{wayBillModel.Id}没有体积信息不可推送");



                //查询申报信息
                sql = $@"select t3.FGOODSNAME GoodsName,t3.FPCS as PCS from T_SAL_WAYBILL t1 
                                                        inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                                                        inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                                                        where t1.FID=@Id order by t3.FID desc;";
                // Express goods lines reached through the T_SAL_WAYBILL_E link table, newest first
                // by express FID; an empty list is accepted.
                JygjexpWayBill.ExpressCollection = conn.Query<WayBillExpressModel>(sql, new { JygjexpWayBill.Id }).ToList();

                //查询报关信息
                sql = $@"select FDECLARENAME as DeclareName,FDECLAREENNAME as DeclareEnName,FPRICE as Price,FQTY as QTY
                                from T_SAL_WAYBILL_D where FWAYBILLID=@Id;";
                // Each declaration line becomes one goods item of the order.
                JygjexpWayBill.DeclareCollection = conn.Query<WayBillDeclareModel>(sql, new { JygjexpWayBill.Id }).ToList();
            }

            // The waybill comes back with its volume list non-empty and its express and
            // declaration lists possibly empty.
            return JygjexpWayBill;
        }


        /// <summary>
        /// 创建订单数据
        /// </summary>
        /// <param name="JygjexpWayBillModel"></param>
        /// <returns></returns>
        private static string JygjexpCreateOrderData(JygjexpWayBillModel JygjexpWayBillModel, UserSession userSession)
        {
            // Header fields come from the checked waybill, sender fields are all blank, duties are
            // DDU, and Tel fills both mobile and phone. Weight and QTY go through Convert, so a
            // fractional numeric QTY rounds to the nearest even integer, e.g. 2.5 becomes 2 and
            // 3.5 becomes 4.
            JygjexpModel jygjexpModel = new JygjexpModel
            {
                channelCode = JygjexpWayBillModel.ChannelSupplierNumber,    //渠道
                referenceNo = JygjexpWayBillModel.Number,                   //客户单号  订单系统-运单OW编号
                trackingNo = JygjexpWayBillModel.TrackNo,
                productType = 1,                                            //产品类型
                pweight = Convert.ToDouble(JygjexpWayBillModel.Weight),     //重量 
                pieces = Convert.ToInt32(JygjexpWayBillModel.QTY),          //件数
                insured = 0,                                                //投保 跳过
                batteryType = "1",                                          //带电类型
                shipMode = "DDU",                                           //关税付款方式
                consigneeName = JygjexpWayBillModel.Consignees,             //收件人姓名
                consigneeCompany = "",                                      //收件人公司
                consigneeCountryCode = JygjexpWayBillModel.PortNumber,      //目的地国家二字代码
                consigneeProvince = JygjexpWayBillModel.State,              //收件人州省 
                consigneeCity = JygjexpWayBillModel.City,                   //收件人城市
                consigneeDistrict = JygjexpWayBillModel.Area,               //收件人区 
                consigneeStreet = "",                                       //收件人街道
                consigneeHouseNumber = "",                                  //收件人门牌号
                consigneeAddress = JygjexpWayBillModel.Address,             //收件人地址
                consigneePostcode = JygjexpWayBillModel.Postcode,           //收件人邮编
                consigneeMobile = JygjexpWayBillModel.Tel,                  //收件人手机
                consigneePhone = JygjexpWayBillModel.Tel,                   //收件人电话
                consigneeEmail = JygjexpWayBillModel.Email,                 //收件人邮箱
                consigneePassport = "",                                     //收件人护照号码
                consigneeWarehouse = "",                                    //收件人仓库代码
                consigneeTariff = "",                                       //收件人税号
                shipperName = "",                                           //发件人姓名
                shipperCompany = "",                                        //发件人公司
                shipperCountryCode = "",                                    //发件人的国家代码
                shipperProvince = "",                                       //发件人州省
                shipperCity = "",                                           //发件人城市
                shipperDistrict = "",                                       //发件人地区
                shipperStreet = "",                                         //发件人街道
                shipperHouseNumber = "",                                    //发件人门牌号
                shipperAddress = "",                                        //发件人地址
                shipperPostcode = "",                                       //发件人邮编
                shipperMobile = "",                                         //发件人手机
                shipperPhone = "",                                          //发件人电话
                shipperEmail = "",                                          //发件人邮箱                                            
                arrivePortName = "",                                        //目的地局
                overseasReturnStrategy = "",                                //境外退件处理策略 默认退回舍弃
                codSum = "",                                                //代收货款金额
                codCurrencyCode = "",                                       //代收货款币种 人民币RMB 
                currencyCode = "",                                          //申报币种代码
                memo = "",                                                  //备注
                returnLabel = "0",                                          //回传面单 1
                fromAddressId = "",                                         //发件人地址Id
                dgMeasure = 1,                                              //大货件体积重算法
            };

            // Goods items are collected here and attached to the order after the volumes are
            // built.
            var apiOrderItems = new List<ApiOrderItem>();
            // CheckWaybill fills DeclareCollection from the waybill's declaration lines; a waybill
            // with none takes the else branch and sends the three fixed items below.
            if (JygjexpWayBillModel.DeclareCollection != null && JygjexpWayBillModel.DeclareCollection.Count > 0)
            {
                // Each declaration supplies its Chinese and English names, unit price and
                // quantity, with unit code PCE for every item.
                foreach (WayBillDeclareModel obj in JygjexpWayBillModel.DeclareCollection)
                {
                    ApiOrderItem apiOrderItem = new ApiOrderItem
                    {
                        brand = "",                             //品牌
                        caseNo = "",                            //发货批次
                        cname = obj.DeclareName,                //申报中文品名
                        ename = obj.DeclareEnName,              //申报英文品名
                        hsCode = "",                            //海关编码
                        imageUrl = "",                          //产品图片
                        material = "",                          //材质
                        price = Convert.ToDouble(obj.Price),    //申报单价
                        productUrl = "",                        //产品网址
                        quantity = Convert.ToInt32(obj.QTY),    //申报数量
                        sku = "",                               //SKU
                        specifications = "",                    //规格
                        unitCode = "PCE",                       //计量单位
                        used = "",                              //用途
                        weight = Convert.ToDouble(JygjexpWayBillModel.Weight),     //重量
                    };
                    apiOrderItems.Add(apiOrderItem);
                }
            }
            else
            {
                // The three fixed items total 4 pieces (2+1+1) and a declared value of 6 (2×2 +
                // 1×1 + 1×1), each item stating a weight of 0.5.
                ApiOrderItem apiOrderItem = new ApiOrderItem
                {
                    brand = "",             //品牌
                    caseNo = "",            //发货批次
                    cname = "男士上衣",     //申报中文品名
                    ename = "Men's shirts",     //申报英文品名
                    hsCode = "6203310090",     //海关编码
                    imageUrl = "",     //产品图片
                    material = "",     //材质
                    price = 2,     //申报单价
                    productUrl = "",     //产品网址
                    quantity = 2,     //申报数量
                    sku = "",     //SKU
                    specifications = "",     //规格型号
                    unitCode = "PCE",     //计量单位
                    used = "",     //用途
                    weight = 0.5f     //重量
                };
                apiOrderItems.Add(apiOrderItem);
                apiOrderItem = new ApiOrderItem
                {
                    brand = "",             //品牌
                    caseNo = "",            //发货批次
                    cname = "女士上衣",     //申报中文品名
                    ename = "Ladies Blouse",     //申报英文品名
                    hsCode = "6204330000",     //海关编码
                    imageUrl = "",     //产品图片
                    material = "",     //材质
                    price = 1,     //申报单价
                    productUrl = "",     //产品网址
                    quantity = 1,     //申报数量
                    sku = "",     //SKU
                    specifications = "",     //规格型号
                    unitCode = "PCE",     //计量单位
                    used = "",     //用途
                    weight = 0.5f     //重量
                };
                apiOrderItems.Add(apiOrderItem);
                apiOrderItem = new ApiOrderItem
                {
                    brand = "",             //品牌
                    caseNo = "",            //发货批次
                    cname = "男士衬衫",     //申报中文品名
                    ename = "Men's shirts",     //申报英文品名
                    hsCode = "6205300099",     //海关编码
                    imageUrl = "",     //产品图片
                    material = "",     //材质
                    price = 1,     //申报单价
                    productUrl = "",     //产品网址
                    quantity = 1,     //申报数量
                    sku = "",     //SKU
                    specifications = "",     //规格型号
                    unitCode = "PCE",     //计量单位
                    used = "",     //用途
                    weight = 0.5f     //重量
                };
                apiOrderItems.Add(apiOrderItem);
            }

            // One package entry per volume row with quantity fixed at 1, carrying that row's
            // length, width, height and actual weight; a null collection gives an empty list,
            // though CheckWaybill already rejects a waybill with no volume rows.
            var apiOrderVolumes = new List<ApiOrderVolume>();
            if (JygjexpWayBillModel.VolumeCollection != null)
            {
                foreach (WayBillVolumeModel obj in JygjexpWayBillModel.VolumeCollection)
                {
                    ApiOrderVolume apiOrderVolume = new ApiOrderVolume
                    {
                        bagNum = "",                                //袋号
                        height = Convert.ToDouble(obj.Height),      //高
                        length = Convert.ToDouble(obj.Length),      //长
                        width = Convert.ToDouble(obj.Width),        //宽
                        quantity = 1,                               //件数
                        rweight = Convert.ToDouble(obj.Weight),     //实重
                    };
                    apiOrderVolumes.Add(apiOrderVolume);
                }
            }

            // Both lists are set only after they are complete, so the serialised order holds every
            // item and package built above.
            jygjexpModel.apiOrderItemList = apiOrderItems;
            jygjexpModel.apiOrderVolumeList = apiOrderVolumes;


            // Newtonsoft's default settings keep property names as declared on JygjexpModel, which
            // are the JSON field names the API receives.
            return JsonConvert.SerializeObject(jygjexpModel);
        }


        /// <summary>
        /// 生成sign参数
        /// </summary>
        /// <param name="code"></param>
        /// <param name="apiKey"></param>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static string GenerateSign(string code, string apiKey, string timestamp)
        {
            // 将 code 和 ApiKey 拼接起来
            string combinedString = code + apiKey;

            // 计算 MD5 哈希值  
            string signResult = GenerateMD5(combinedString);

            //转换为小写
            return signResult.ToLower();
        }



        /// <summary>
        /// MD5签名生成
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static string GenerateMD5(string input)
        {
            // GenerateSign passes code followed by apiKey here, so its timestamp argument does not
            // enter the hash and the same credentials always give the same sign; the result is MD5
            // over the UTF-8 bytes.
            using (MD5 md5 = MD5.Create())
            {
                // 将输入字符串转换为字节数组（使用UTF-8编码）
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);

                // 计算MD5哈希值
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                // 将字节数组转换为32位16进制字符串
                StringBuilder stringBuilder = new StringBuilder();
                // "x2" writes each byte as two lowercase hex digits, e.g. byte 10 becomes "0a", so
                // the 16-byte hash always yields 32 characters.
                foreach (byte b in hashBytes)
                {
                    stringBuilder.Append(b.ToString("x2"));   // 小写 显示为9cc0e7802cd2c53290e360f166681dfb
                }                           

                return stringBuilder.ToString();
            }
        }


        /// <summary>
        /// 创建订单
        /// </summary>
        /// <returns></returns>
        public static bool BatchCreateOrder(JygjexpWayBillModel JygjexpWayBill, UserSession userSession, JygjexpWayBill jygjexpWayBill)
        {
            // Returns true only when the remote create succeeds and the local update changes at
            // least one row; a remote rejection throws with the API's message. Note the two
            // parameters differing only in case: JygjexpWayBill is the waybill, jygjexpWayBill
            // holds the code and key.
            bool istrue = false;
            string result = "";

            //生成时间截
            String timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // 生成 MD5 签名
            String signResult = GenerateSign(jygjexpWayBill.code, jygjexpWayBill.key, timestamp);

            //推单接口
            String method = "api/orderNew/createOrder";

            Dictionary<string, string> heads = new Dictionary<string, string>();

            //请求网址
            string url = OrderUrl + method;

            //请求体 发送订单
            JygjexpWayBill = CheckWaybill(new WayBillModel { Id = JygjexpWayBill.Id, OrderType = JygjexpWayBill.OrderType, SupplierCode = JygjexpWayBill.SupplierCode });
            // The incoming waybill is reloaded and validated by CheckWaybill from only its Id,
            // OrderType and SupplierCode, so a failed check throws before any request is sent and
            // other fields set by the caller are ignored.
            string body = JygjexpCreateOrderData(JygjexpWayBill, userSession);

            //q请求头
            string contentType = "application/json";
            heads = new Dictionary<string, string>();
            // Every remote method sends these four headers; code and apiKey go as plain values
            // beside the sign, and the timestamp is local time in "yyyy-MM-dd HH:mm:ss".
            heads.Add("code", jygjexpWayBill.code);
            heads.Add("apiKey", jygjexpWayBill.key);
            heads.Add("sign", signResult);                  //签名
            heads.Add("timestamp", timestamp);              //时间截

            // The response body is expected to be a JSON object with code, message and data keys.
            result = CommonFun.HttpPostData(url, body, Encoding.UTF8, contentType, heads);

            JObject pushResultObj = JsonConvert.DeserializeObject<JObject>(result);
            // Success needs code "1" and message "success", both compared after ToLower, so
            // "Success" also passes; anything else goes to the else branch.
            if (pushResultObj["code"].ToString().ToLower().Equals("1") && pushResultObj["message"].ToString().ToLower().Equals("success"))
            {
                // data is parsed again from its string form; trackingNo and orderId from it are
                // what get written back locally.
                JObject dataObj = JsonConvert.DeserializeObject<JObject>(pushResultObj["data"].ToString());
                String referenceNo = dataObj["referenceNo"].ToString();
                String trackingNo = dataObj["trackingNo"].ToString();
                String orderId = dataObj["orderId"].ToString();

                //更新本系统内运单的追踪信息
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The local row is matched by waybill Number rather than Id and gets the
                    // remote tracking number and order id, the Shipped status and a delivery date
                    // from the database server's clock.
                    string sql = @"Update T_SAL_WayBill set FTrackNo=@TrackNo,FORDERID=@OrderId,FSTATUS = @Status,FDELIVERYDATE=getdate() where FNUMBER=@Number ";
                    int i = conn.Execute(sql, new { TrackNo = trackingNo, OrderId = orderId, Status = WayBillStatus.Shipped, Number = JygjexpWayBill.Number.ToString() });
                    // Zero updated rows, e.g. when no row has that Number, returns false even
                    // though the remote order was created.
                    istrue = i > 0 ? true : false;
                }



            }
            else
            {
                // The API's own message becomes the exception text, so callers can show the remote
                // reason.
                throw new Exception(pushResultObj.Value<String>("message"));
            }


            return istrue;
        }


        /// <summary>
        /// 获取订单标签
        /// </summary>
        /// <param name="JygjexpWayBill"></param>
        /// <param name="userSession"></param>
        /// <param name="jygjexpWayBill"></param>
        /// <returns></returns>
        public static string BatchGetOrderLabel(JygjexpWayBillModel JygjexpWayBill, UserSession userSession, JygjexpWayBill jygjexpWayBill)
        {
            // Posts a one-element JSON array with the waybill's tracking number and returns the
            // label path from the response; a failed or empty response throws.
            string result = "";
            string eonClabelUrl = "";


            //生成时间截
            String timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // 生成 MD5 签名
            String signResult = GenerateSign(jygjexpWayBill.code, jygjexpWayBill.key, timestamp);

            //打印面单标签
            String method = "api/orderNew/printOrder";

            Dictionary<string, string> heads = new Dictionary<string, string>();

            //请求网址
            string url = OrderUrl + method;

            //请求体
            string[] waybill = new string[] { JygjexpWayBill.TrackNo };
            // A tracking number X1 gives the body ["X1"].
            String body = JsonConvert.SerializeObject(waybill);

            //请求头
            string contentType = "application/json";
            heads = new Dictionary<string, string>();
            heads.Add("code", jygjexpWayBill.code);
            heads.Add("apiKey", jygjexpWayBill.key);
            heads.Add("sign", signResult);                  //签名
            heads.Add("timestamp", timestamp);              //时间截

            result = CommonFun.HttpPostData(url, body, Encoding.UTF8, contentType, heads);


            JObject pushResultObj = JsonConvert.DeserializeObject<JObject>(result);
            if (pushResultObj["code"].ToString().ToLower().Equals("1") && pushResultObj["message"].ToString().ToLower().Equals("success"))
            {
                // When several label entries come back, each one overwrites eonClabelUrl, so the
                // labelPath of the last entry is returned; an empty data array throws.
                JArray dataObjs = pushResultObj.Value<JArray>("data");
                if (dataObjs.Count > 0)
                {
                    foreach (JToken labelPdfObj in dataObjs)
                    {
                        eonClabelUrl = labelPdfObj["labelPath"].ToString();
                    }
                }
                else
                {
                    throw new Exception("未获取到面单");
                }
            }
            else
            {
                throw new Exception(pushResultObj.Value<String>("message"));
            }


            return eonClabelUrl;


        }


        /// <summary>
        /// 获取轨迹
        /// </summary>
        /// <param name="wayBill"></param>
        /// <param name="jygjexpWayBill"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> QueryJygjexpTrack(JygjexpWayBillModel wayBill, JygjexpWayBill jygjexpWayBill, DockingConfigurationModel model = null)
        {
            // Every fromDetail entry under each data element becomes one track model, in response
            // order, with pathInfo as the text and pathTime as the date; a failed response or an
            // empty data array throws.
            List<V_SupportTrackModel> myTrackCollection = new List<V_SupportTrackModel>();

            string result = "";

            //生成时间截
            String timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // 生成 MD5 签名
            String signResult = GenerateSign(jygjexpWayBill.code, jygjexpWayBill.key, timestamp);

            //轨迹接口
            String method = "api/tracking/query/trackInfo";

            Dictionary<string, string> heads = new Dictionary<string, string>();

            //请求网址
            string url = OrderUrl + method;

            //请求体
            string[] mm = new string[] { wayBill.TrackNo?.Replace(" ","") };
            // Spaces are removed from the tracking number first; a null TrackNo is sent as [null].
            String body = JsonConvert.SerializeObject(mm);

            //q请求头
            string contentType = "application/json";
            heads = new Dictionary<string, string>();
            heads.Add("code", jygjexpWayBill.code);
            heads.Add("apiKey", jygjexpWayBill.key);
            heads.Add("sign", signResult);                  //签名
            heads.Add("timestamp", timestamp);              //时间截
            // A docking configuration replaces the whole URL, not only the base address; body and
            // headers stay the same.
            if (model != null)
            {
                url=model.QueryTrackUrl;
            }
            result = CommonFun.HttpPostData(url, body, Encoding.UTF8, contentType, heads);


            JObject json = JsonConvert.DeserializeObject<JObject>(result);  //这一步需要导入Newtonsoft.Json;
            // Only after a successful track response is the second, signed proof-of-delivery
            // request made; its non-success responses give null, and the track list is then built
            // without photos.
            if (json["code"].ToString().ToLower().Equals("1") && json["message"].ToString().ToLower().Equals("success"))
            {
                //获取pod等信息
                JygjexpFindPod pod = GetOrderfindPod(wayBill, jygjexpWayBill);
                JArray dataObjs = json.Value<JArray>("data");
                if (dataObjs.Count > 0)
                {
                    foreach (JToken dataObj in dataObjs)
                    {
                        var fromDetails = dataObj.Value<JArray>("fromDetail");
                        for (int i = 0; i < fromDetails.Count; i++)
                        {
                            JObject fromDetail = JsonConvert.DeserializeObject<JObject>(fromDetails[i].ToString());
                            V_SupportTrackModel myTrack = new V_SupportTrackModel();
                            myTrack.TrackName = fromDetail["pathInfo"].ToString();
                            myTrack.TrackEnName = "";
                            myTrack.CreateDate = fromDetail["pathTime"].ToString();
                            // Photos go only on the last detail of each data element, e.g. with 3
                            // details they attach at i == 2, and every data element gets its own
                            // list built from the same image URLs.
                            if (i == fromDetails.Count - 1 && pod != null)
                            {
                                List<WaybillPhotoModel> photos = new List<WaybillPhotoModel>();
                                foreach (string imgUrl in pod.images)
                                {
                                    WaybillPhotoModel photo = new WaybillPhotoModel();
                                    photo.ImageUri = imgUrl;
                                    photos.Add(photo);
                                }

                                myTrack.SignForPhoto = photos;
                            }

                            myTrackCollection.Add(myTrack);

                        }



                    }
                }
                else
                {
                    throw new Exception("未获取到面单");
                }
            }
            else
            {
                throw new Exception(json.Value<String>("message"));
            }

            return myTrackCollection;
        }



        /// <summary>
        /// 获取轨迹pod
        /// </summary>
        /// <returns></returns>
        public static JygjexpFindPod GetOrderfindPod(JygjexpWayBillModel JygjexpWayBill, JygjexpWayBill jygjexpWayBill)
        {

            // Unlike the other calls, the body is a JSON object {"trackingNo": ...} and the path
            // has no api/ prefix; a successful response returns the data node as JygjexpFindPod.
            string result = "";


            //生成时间截
            String timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // 生成 MD5 签名
            String signResult = GenerateSign(jygjexpWayBill.code, jygjexpWayBill.key, timestamp);

            //获取签收证明
            String method = "outerApi/findPod";

            Dictionary<string, string> heads = new Dictionary<string, string>();

            //请求网址
            string url = OrderUrl + method;

            //请求体
            object waybill = new { trackingNo = JygjexpWayBill.TrackNo };
            String body = JsonConvert.SerializeObject(waybill);

            //请求头
            string contentType = "application/json";
            heads = new Dictionary<string, string>();
            heads.Add("code", jygjexpWayBill.code);
            heads.Add("apiKey", jygjexpWayBill.key);
            heads.Add("sign", signResult);                  //签名
            heads.Add("timestamp", timestamp);              //时间截

            result = CommonFun.HttpPostData(url, body, Encoding.UTF8, contentType, heads);


            JObject pushResultObj = JsonConvert.DeserializeObject<JObject>(result);
            if (pushResultObj["code"].ToString().ToLower().Equals("1") && pushResultObj["message"].ToString().ToLower().Equals("success"))
            {
                // data is turned back into text and then into the typed model; Newtonsoft matches
                // JSON keys to property names without regard to case.
                return JsonConvert.DeserializeObject<JygjexpFindPod>(pushResultObj["data"].ToString());

            }
            else
            {
                //签收证明为非必需信息，获取失败时返回null
                return null;
            }


        }



    }
}
