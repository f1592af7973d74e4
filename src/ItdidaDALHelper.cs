/*
 * Builds and sends shipment orders for waybills to a remote logistics HTTP API, and reads back
 * labels and tracking events. QueryWayBillFromItdida builds a SQL filter from a model and reads
 * waybill rows through Dapper. CheckWaybill uses that query to load and validate one waybill
 * together with its volume and express lines. BatchCreateOrder gets a bearer token through
 * Get_Token, reloads the waybill with CheckWaybill, serializes it with ItdidaCreateOrderData,
 * posts it and writes the returned numbers back to T_SAL_WayBill. Get_Token keeps one token per
 * supplier code in a static in-memory cache for a day, and every API call here runs through it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using Dapper;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using Newtonsoft.Json;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using System.Runtime.Caching;
using Org.BouncyCastle.Bcpg.OpenPgp;
using System.Net;
using log4net;

namespace MIROVIA.Services.LY.DAL
{
    public class ItdidaDALHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");
        /// <summary>
        /// The methods below declare their own local OrderUrl, which hides this field, so the base
        /// URL that Get_Token fills in lands in those locals and not here.
        /// </summary>
        public static string OrderUrl = "";
        /// <summary>
        /// Process-wide cache of bearer tokens, keyed by supplier code, shared by every call to
        /// Get_Token; an empty string stored under a key counts as "no token".
        /// </summary>
        private static ObjectCache _cache = new MemoryCache("tokenKey");
        /// <summary>
        /// Holds the expiry policy from the most recent successful login; the failed-login branch
        /// of Get_Token passes this same instance when it stores its empty entry.
        /// </summary>
        private static CacheItemPolicy policy = null;
        public static List<ItdidaWayBillModel> QueryWayBillFromItdida( ItdidaWayBillModel ItdidaWayBill)
        {

            // Any exception is rethrown to the caller, so the list comes back either complete or
            // not at all.
            var retList = new List<ItdidaWayBillModel>();
            try
            {
                // Status and CustomerName are copied to locals and handled below by hand-written
                // conditions. SalerId and Company are moved out of the model as well, so the
                // generic search helper does not see them.
                var status = ItdidaWayBill.Status; var saler = "";
                var customerName = ItdidaWayBill.CustomerName;
                // Because the model's SalerId is cleared here, a caller that passes the same
                // object again no longer has the filter; for example SalerId 7 becomes saler "7"
                // and the model's SalerId becomes null.
                if (ItdidaWayBill != null && ItdidaWayBill.SalerId > 0)
                {
                    saler = ItdidaWayBill.SalerId.ToString();
                    ItdidaWayBill.SalerId = null;

                }

                string companys = "";
                // Company holds a comma list of company ids. It is taken out of the model and
                // cleared, then applied as an IN clause further down.
                if (ItdidaWayBill != null && !string.IsNullOrWhiteSpace(ItdidaWayBill.Company))
                {
                    companys = ItdidaWayBill.Company;
                    ItdidaWayBill.Company = null;
                }
                // The helper's result picks between an exact Id filter and a generic QueryField
                // clause; at most one of the two is appended.
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate<ItdidaWayBillModel>(ItdidaWayBill);
                string sqlWhere = @" 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchModel.PKField))
                {
                    // @Id is not formatted into the string; Dapper binds it from the model's Id
                    // when the model is passed as the parameter object at the Query call.
                    sqlWhere += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchModel.QueryField))
                    sqlWhere += " and a." + searchModel.QueryField;
                if (!string.IsNullOrWhiteSpace(ItdidaWayBill.BegEndDate))
                {

                    // BegEndDate is expected as "start - end" with spaces around the dash. Text
                    // without that separator splits into a single element, and reading dts[1] then
                    // throws.
                    string[] dts = ItdidaWayBill.BegEndDate.Split(new[] { " - " }, StringSplitOptions.None);
                    // DATEDIFF(dd, CreateDate, start) <= 0 keeps rows created on or after the
                    // start day, and DATEDIFF(dd, CreateDate, end) >= 0 keeps rows created on or
                    // before the end day, so both bounds are inclusive and compared in whole days.
                    sqlWhere += string.Format(" and DATEDIFF(dd,a.CreateDate,'{0}')<=0 and DATEDIFF(dd,a.CreateDate,'{1}')>=0 ", dts[0].Replace("'", "''"), dts[1].Replace("'", "''"));

                }
                if (!string.IsNullOrWhiteSpace(ItdidaWayBill.Keywords))
                {
                    string keywords = ItdidaWayBill.Keywords;
                    // A trailing comma is dropped first so the IN list has no empty last item.
                    if (keywords.EndsWith(","))
                    {
                        keywords = keywords.Substring(0, keywords.Length - 1);
                    }
                    keywords = keywords.Replace("'", "''");
                    // Quotes are doubled before commas become quote-comma-quote separators; for
                    // example "A1,B2," turns into 'A1','B2', which is then matched against both
                    // Number and Marks.
                    keywords = keywords.Replace(",", "','");
                    keywords = "'" + keywords + "'";
                    sqlWhere += string.Format(@" and (a.Number in({0}) or a.Marks in({0}))", keywords);
                }
                if (!string.IsNullOrWhiteSpace(customerName))
                {
                    // Substring match: the customer name can appear anywhere in a.CustomerName.
                    sqlWhere += " and a.CustomerName like '%" + customerName.Replace("'", "''") + "%' ";
                }
                if (!string.IsNullOrWhiteSpace(status))
                {
                    // A comma list of statuses becomes a quoted IN list; for example "1,2" gives
                    // a.Status in ('1','2').
                    sqlWhere += string.Format(" and a.Status in ('{0}') ", status.Replace("'", "''").Replace(",", "','"));
                }
                if (!string.IsNullOrWhiteSpace(saler))
                {
                    // Rows with no salesperson (null or 0) are kept next to the requested
                    // salesperson's rows. Saler comes from an integer, so it holds only digits.
                    sqlWhere += string.Format(" and (a.SalerId ='{0}' or isnull(a.SalerId,0)=0)", saler);
                }
                if (!string.IsNullOrWhiteSpace(companys))
                {
                    // Every character except digits and commas is removed so the ids can be put
                    // into the SQL unquoted; for example "3, 5x" becomes "3,5".
                    companys = Regex.Replace(companys, "[^0-9,]", "");
                    sqlWhere += string.Format(" and a.CompanyId in ({0}) ", companys);
                }
                // FormNO carries the supplier code. A _WAIT_PUSH suffix limits the results to
                // waybills with no OrderId yet, and a _DONE_PUSH suffix to waybills that already
                // have one. For example "X_WAIT_PUSH" filters on SupplierCode 'X' plus an empty
                // OrderId.
                if (!string.IsNullOrWhiteSpace(ItdidaWayBill.FormNO)  )
                {
                    if (ItdidaWayBill.FormNO.EndsWith("_WAIT_PUSH"))
                    {
                        sqlWhere += " and isnull(a.OrderId,'') = '' ";
                        var index = ItdidaWayBill.FormNO.IndexOf("_WAIT_PUSH");
                        // The suffix is cut off the caller's model, so after this call FormNO
                        // holds only the bare supplier code.
                        ItdidaWayBill.FormNO = ItdidaWayBill.FormNO.Substring(0, index);

                    }
                    else if (ItdidaWayBill.FormNO.EndsWith("_DONE_PUSH"))
                    {
                        sqlWhere += " and isnull(a.OrderId,'') <> '' ";
                        var index = ItdidaWayBill.FormNO.IndexOf("_DONE_PUSH");
                        ItdidaWayBill.FormNO = ItdidaWayBill.FormNO.Substring(0, index);

                    }
                    sqlWhere += string.Format(" and b.SupplierCode ='{0}' ", ItdidaWayBill.FormNO.Replace("'", "''"));
                }
                else
                {
                    // A supplier code is mandatory. Without it the query would return waybills
                    // across all suppliers.
                    throw new Exception("数据异常，必须传入物流商代码！");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Alias b supplies the supplier code and channel name, and c supplies the port
                    // name and number. Subqueries f and e take the dimensions from the waybill's
                    // lowest-FId volume row, and g and h supply the customer currency symbol. Rows
                    // come back newest Id first.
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
                                                where  {0}    order by a.Id desc;", sqlWhere);
                    // The whole filter model is passed as Dapper parameters, so any @Name in the
                    // SQL is bound from the property with the same name.
                    retList =
                        conn.Query<ItdidaWayBillModel>(sql,ItdidaWayBill).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retList;
        }
        /// <summary>
        /// 推送单号驿大跨,访问的方法
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static ItdidaWayBillModel CheckWaybill(WayBillModel wayBillModel)
        {
            // A positive Id is required because the lookup below filters on it together with the
            // supplier code.
            if (wayBillModel == null || wayBillModel.Id <= 0)
            {
                throw new Exception("请传入需要推送的运单号");
            }
            // SupplierCode is passed in as FormNO, which QueryWayBillFromItdida requires. An empty
            // SupplierCode therefore makes that query throw before any lookup happens.
            var ItdidaWayBill = QueryWayBillFromItdida(new ItdidaWayBillModel {  FormNO = wayBillModel.SupplierCode, Id = wayBillModel.Id }).FirstOrDefault();
            if (ItdidaWayBill == null)
            {
                throw new Exception($"未找到运单{wayBillModel.Id},请确认运单是否需要对接骏川");
            }
            //为非必填 
            if (wayBillModel.OrderType == null)
            {
                // OrderType is optional. A null value is normalized to "" so the ToLower call
                // below cannot fail.
                wayBillModel.OrderType = "";
            }
            wayBillModel.OrderType = wayBillModel.OrderType.ToLower();

            // Only a waybill in the WaitSip status can be pushed. The exception is OrderType "old"
            // in any letter case, which skips this status check.
            if ((ItdidaWayBill.Status != WayBillStatus.WaitSip) && wayBillModel.OrderType != "old")
            {
                throw new Exception($"待出货运单才可以推送，运单号{wayBillModel.Id}不是待出货状态");
            }
            // Consignee, address, port number (used as the country), city, state and postcode must
            // all be non-blank, because the order payload copies them into the recipient fields.
            if ((string.IsNullOrWhiteSpace(ItdidaWayBill.Consignees) ||
                string.IsNullOrWhiteSpace(ItdidaWayBill.Address) ||
                string.IsNullOrWhiteSpace(ItdidaWayBill.PortNumber) ||
                string.IsNullOrWhiteSpace(ItdidaWayBill.City) ||
                string.IsNullOrWhiteSpace(ItdidaWayBill.State) ||
                string.IsNullOrWhiteSpace(ItdidaWayBill.Postcode)))
            {
                throw new Exception($"运单号{wayBillModel.Id}收件人信息不全不可推送，收件人的名称，国家，省州，城市，邮编和地址都为必填");
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Seq numbers the volume lines from 1 by subtracting the waybill's smallest FID.
                // For example FIDs 40, 41 and 42 give Seq 1, 2 and 3, while FIDs 40 and 43 give 1
                // and 4, so gaps in the ids carry through.
                string sql = string.Format(@"select a.FID as Id,a.FWAYBILLID as WayBillId, (a.FId+1-e.Vid) as Seq, a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FUNITWEIGHT UnitWeight
                                       ,a.FGOODSNAME as GoodsName,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,FPICTURE as Picture 
                                        from T_SAL_WAYBILL_V a 
										left join (select Min(FID) Vid,FWAYBILLID from T_SAL_WAYBILL_V group by FWAYBILLID ) e on e.FWAYBILLID=a.FWAYBILLID
										where a.FWAYBILLID=@Id");
                ItdidaWayBill.VolumeCollection =
                    conn.Query<WayBillVolumeModel>(sql, new { @Id = ItdidaWayBill.Id }).ToList();
                // At least one volume line is required, because each line becomes one package
                // (DanJian) in the pushed order.
                if (ItdidaWayBill.VolumeCollection == null || !(ItdidaWayBill.VolumeCollection.Count > 0))
                {
                    throw new Exception($"，运单号{wayBillModel.Id}没有体积信息不可推送");

                }
                // Loads the declared goods names and piece counts from the delivery express rows
                // linked through T_SAL_WAYBILL_E, newest express first.
                sql = string.Format(@"select t3.FGOODSNAME GoodsName,t3.FPCS as PCS from T_SAL_WAYBILL t1 
                                                        inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                                                        inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                                                        where t1.FID=@Id order by t3.FID desc;");
                //获取自定义报关名称
                ItdidaWayBill.ExpressCollection =
                conn.Query<WayBillExpressModel>(sql, new { @Id = ItdidaWayBill.Id }).ToList();

            }
            return ItdidaWayBill;

        }
        /// <summary>
        ///通过接口推单
        /// </summary>
        /// <param name="itdidaWayBillModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        private static string ItdidaCreateOrderData(ItdidaWayBillModel itdidaWayBillModel, UserSession userSession)
        {  
            string createOrderData = "";
            #region 订单参数
            // The API takes an array of orders, so the single order is wrapped in a one-element
            // list. Fields this system has no data for are sent as explicit empty strings, zeros,
            // false or empty lists rather than left out.
            List<ItdidaModel> list = new List<ItdidaModel>();
            ItdidaModel model = new ItdidaModel();
            model.arriveTime = itdidaWayBillModel.EstimatedArrivalDate;
            model.authorId = "";
            model.baoGuanFangShi = 0;
            model.baoGuanFangShiText = 0;
            model.baoGuoLeiXing = 1;
            model.cardNo = "";
            model.cardType = 0;
            model.clientCode = "";
            model.companyTaxNo = "";
            model.containerType = "";
            model.daiShouHuoKuan = 0;
            model.daiShouHuoKuanBiZhong = "RMB";
            model.deliveryDate = "";
            model.deliveryTime = "";
            model.destinationPort = "";
            model.destinationSuburb = "";
            model.dispatchOperateNote = "";
            model.eori = "";
            model.estimatedDepartureTime = "";
            List<DanJian> danJianList = new List<DanJian>();
            // One package entry per volume line: length, width, height, quantity and actual weight
            // come from the line, and every other package field is a fixed default.
            foreach (WayBillVolumeModel ele in itdidaWayBillModel.VolumeCollection)
            {
                DanJian danJian = new DanJian();
                danJian.batteryTypeCode = "";
                danJian.boxNo = "";
                danJian.chang = ele.Length;
                danJian.classification = "0";
                danJian.gao = ele.Height;
                danJian.innerQty = ele.QTY;
                danJian.innerType = "";
                danJian.kuan = ele.Width;
                danJian.origAddress = "";
                danJian.origBoardNum = 0;
                danJian.origCarrierName = "";
                danJian.origCarrierNo = "";
                danJian.origChargeWeight = 0;
                danJian.origClientName = "";
                danJian.origClientNo = "";
                danJian.origFbaId = "";
                danJian.origFbaWarehouseCode = "";
                danJian.origGoodsName = "";
                danJian.origNewReferenceNo = "";
                danJian.origNote = "";
                danJian.origOtherNo1 = "";
                danJian.origRecipientName = "";
                danJian.origRecipientTel = "";
                danJian.origReferenceId = "";
                danJian.origSendChannelName = "";
                danJian.origSquareWeight = 0;
                danJian.origVolumeWeight = 0;
                danJian.origWeight = 0;
                danJian.palletCount = 0;
                danJian.shiZhong = ele.Weight;
                danJian.stackable = false;
                danJian.warehouseNo = ele.ExpressNumber;
                danJianList.Add(danJian);
            }
            model.danJianList = danJianList;
            model.extraFreight = 0;
            model.fbaReferenceNo = "";
            model.fbaWarehouseNo = "";
            model.fenDanHao = "";
            model.extraParams = new ExtraParams();
            model.freightPaymentWay = 1;
            model.fuShuiJin = 0;
            // The port number read through the V_BD_SupportInfo join is sent as the destination
            // country.
            model.guoJia = itdidaWayBillModel.PortNumber;
            model.haiYunDanHao = "";
            model.huoWuTeXing = "";
            model.insurance = 0;
            model.insuranceCharges = 0;
            model.ioss = "";
            model.jiJianGongSiMingCheng = "";
            model.jiJianRenChengShi = "";
            model.jiJianRenDiZhi1 = "";
            model.jiJianRenDiZhi2 = "";
            model.jiJianRenDiZhi3 = "";
            model.jiJianRenDianHua = "";
            model.jiJianRenGuoJia = "";
            model.jiJianRenMingCheng = "";
            model.jiJianRenShouJi = "";
            model.jiJianRenState = "";
            model.jiJianRenYouBian = "";
            // keHuDanHao is the waybill Number. The response echoes it back and BatchCreateOrder
            // stores it as the tracking number, and BatchGetOrderLabel uses it to request the
            // label.
            model.jianShu = itdidaWayBillModel.QTY;
            model.keHuDanHao = itdidaWayBillModel.Number;
            model.kongYunDanHao = "";
            model.maiJiaId = "";
            model.needDispatch = false;
            model.needValidateAddress = false;
            model.originPort = itdidaWayBillModel.ShipmentPortName;
            model.otherCharges = 0;
            model.parcelTypeCode = "";
            model.peiHuoXinXi = "";
            model.pickupDate = "";
            model.predictNote = "";
            model.qiTaDanHao1 = "";
            model.qiTaDanHao2 = "";
            model.reasonForExport = "";
            // Volume and the recipient fields come from the waybill header, not from the
            // individual volume lines.
            model.receiveSquares = itdidaWayBillModel.Volume;
            model.receiverAddress = itdidaWayBillModel.Address;
            model.receiverPerson = itdidaWayBillModel.Consignees;
            model.receiverPersonTel = itdidaWayBillModel.Tel;
            model.recipientAddressType = "";
            model.recipientArea = itdidaWayBillModel.Area;
            model.recipientDoorplate = "";
            model.recipientEmail = itdidaWayBillModel.Email;
            model.recipientExtraService = new List<string>();
            model.recipientIdentifier = "";
            model.recipientResidential = 0;
            model.recipientVat = "";
            model.referenceNo = "";
            model.requiredChangeNo = false;
            model.requiredTrackNo = false;
            model.requiredZhuanDanFaPiao = false;
            model.sealNo = "";
            model.senderExtraService = new List<string>();
            model.senderIoss = "";
            model.senderResidential = 0;
            // A single declaration line covers the whole waybill. It carries the total QTY, and
            // the total Weight is used as both the unit gross and the unit net weight.
            List<ShenBaoXinXiList> shenBaoXinXiList = new List<ShenBaoXinXiList>();
            ShenBaoXinXiList shenBaoXinXi = new ShenBaoXinXiList();
            shenBaoXinXi.zhongWenPinMing = itdidaWayBillModel.GoodsName;
            shenBaoXinXi.shenBaoPinMing = itdidaWayBillModel.GoodsEnName;
            shenBaoXinXi.shenBaoShuLiang = itdidaWayBillModel.QTY;
            shenBaoXinXi.asin = "";
            shenBaoXinXi.boxNo = "";
            shenBaoXinXi.brandType = "";
            shenBaoXinXi.caiZhiCn = "";
            shenBaoXinXi.caiZhiEn = "";
            shenBaoXinXi.cargoModel = "";
            shenBaoXinXi.characteristic = "";
            shenBaoXinXi.distribution = "";
            shenBaoXinXi.fnsku = "";
            shenBaoXinXi.imageUrl = "";
            shenBaoXinXi.innerContext = "";
            shenBaoXinXi.originName = "";
            shenBaoXinXi.purchaseOrderNumber = "";
            shenBaoXinXi.remark = "";
            shenBaoXinXi.salesAddress = "";
            shenBaoXinXi.salesUrl = "";
            shenBaoXinXi.secUnitCode = "";
            shenBaoXinXi.shenBaoBiZhong = "";
            shenBaoXinXi.shenBaoDanJia = 0;
            shenBaoXinXi.shenBaoHaiGuanBianMa ="";
            shenBaoXinXi.shenBaoInHaiGuanBianMa ="";
            shenBaoXinXi.shenBaoJinE = 0;
            shenBaoXinXi.sku ="";
            shenBaoXinXi.taxCode ="";
            shenBaoXinXi.tradeMark = "";
            shenBaoXinXi.unit = "PCS";
            shenBaoXinXi.unitGrossWeight = itdidaWayBillModel.Weight;
            shenBaoXinXi.unitNetWeight = itdidaWayBillModel.Weight;
            shenBaoXinXi.yongTuCn = "";
            shenBaoXinXi.yongTuEn = "";
            shenBaoXinXiList.Add(shenBaoXinXi);
            model.shenBaoXinXiList = shenBaoXinXiList;
            model.shipperTaxNo = "";
            model.shop = "";
            // The waybill Weight fills both received weight fields.
            model.shouHuoCaiJi = itdidaWayBillModel.Weight;
            // The channel supplier remark is sent as the receiving channel.
            model.shouHuoQuDao = itdidaWayBillModel.ChannelSupplierRemark;
            model.shouHuoShiJian = "";
            model.shouHuoShiZhong = itdidaWayBillModel.Weight;
            model.shouJianRenChengShi = itdidaWayBillModel.City;
            model.shouJianRenDiZhi1 = itdidaWayBillModel.Address;
            model.shouJianRenDiZhi2 = "";
            model.shouJianRenDiZhi3 = "";
            model.shouJianRenDianHua = itdidaWayBillModel.Tel;
            // Consignees fills both the recipient company and the recipient person fields.
            model.shouJianRenGongSi = itdidaWayBillModel.Consignees;
            model.shouJianRenShouJi = 0;
            model.shouJianRenXingMing = itdidaWayBillModel.Consignees;
            model.shouJianRenYouBian = itdidaWayBillModel.Postcode;
            model.signatureOptionByFed = "";
            model.signatureOptionByHKUPS = "";
            model.soldAddress1 = "";
            model.soldAddress2 = "";
            model.soldAddress3 = "";
            model.soldCity = "";
            model.soldCompanyName = "";
            model.soldCountryCode = "";
            model.soldPersonName = "";
            model.soldPostalCode = "";
            model.soldProvinceCode = "";
            model.soldTaxNo = "";
            model.soldTelNo = "";
            model.soldToAccountNumber = "";
            model.soldToEmail = "";
            model.sourceContentId = "";
            model.specialServiceTypeListByFed = new List<string>();
            model.synPushBill = true;
            TaxPersonInfo taxPersonInfo = new TaxPersonInfo();
            model.taxPersonInfo = taxPersonInfo;
            taxPersonInfo.address1 = "";
            taxPersonInfo.address2 = "";
            taxPersonInfo.address3 = "";
            taxPersonInfo.city ="";
            taxPersonInfo.companyName = "";
            taxPersonInfo.countryCode = "";
            taxPersonInfo.fullName = "";
            taxPersonInfo.mobileNo = "";
            taxPersonInfo.postcode = "";
            taxPersonInfo.stateCode = "";
            taxPersonInfo.telNo = "";
            model.termsOfSale = "";
            model.thirdPartyTaxPaymentAccount = "";
            model.tradeTerms = "";
            model.trailerContactName = "";
            model.trailerContactTelNo = "";
            model.trailerTime = "";
            model.transportCompany = "";
            model.transportNo = "";
            model.uparcelSignature = "";
            model.warehouse = "";
            model.warehouseAddress = "";
            model.wuLiuFangShi = 2;
            model.ywyAddedServices = "";
            model.zhongWenPinMing = itdidaWayBillModel.GoodsName;
            //省/州
            model.zhouMing = itdidaWayBillModel.State;
            model.zhuanDanHao = "";
            list.Add(model);
            #endregion
            // Serialized with Newtonsoft's default settings, so the JSON keys are the model's
            // property names exactly as declared.
            createOrderData = JsonConvert.SerializeObject(list);
            return createOrderData;
        }
        /// <summary>
        /// 推送单号
        /// </summary>
        /// <param name="ItdidaWayBill">运单详情</param>
        /// <param name="userSession">用户SESSION</param>
        /// <returns></returns>
        public static bool BatchCreateOrder(ItdidaWayBillModel ItdidaWayBill, UserSession userSession)
        {
            // Get_Token fills the token and the base URL for the waybill's supplier code, then the
            // order is sent to base + "yundans".
            var bool_ret = false;
            //token
            string message = "";
            string token = "";
            string enName = "";
            string OrderUrl = "";
            Get_Token(ref token, ref message, ref OrderUrl, ItdidaWayBill);
            // The English goods name from the caller is saved here because CheckWaybill replaces
            // the model with a freshly queried one. That query does not select GoodsEnName, so the
            // value is put back after the reload.
            enName = ItdidaWayBill.GoodsEnName;
            //推送单号
            string updateUrl = "yundans";
            Dictionary<string, string> dict = new Dictionary<string, string>();
            string url = OrderUrl + updateUrl;
            //获取运费单数据
            ItdidaWayBill = CheckWaybill(new WayBillModel()
            {
                Id = ItdidaWayBill.Id,
                OrderType = ItdidaWayBill.OrderType,
                SupplierCode = ItdidaWayBill.SupplierCode
            });
            ItdidaWayBill.GoodsEnName = enName;
            var createOrderData = ItdidaCreateOrderData(ItdidaWayBill, userSession);
            string contentType = "application/json";
             dict = new Dictionary<string, string>();
            // The token is sent as a Bearer Authorization header next to the JSON body.
            dict.Add("Authorization", "Bearer " + token);
            var resp = CommonFun.HttpPostData(url, createOrderData, Encoding.UTF8, contentType, dict);
            JObject results = JsonConvert.DeserializeObject<JObject>(resp);
            // The outer statusCode must be "200". Otherwise the response's domain text becomes the
            // exception message.
            if (results["statusCode"].ToString().ToLower().Equals("200"))
            {
                var arrList = results.Value<JArray>("data");
                // Only the first result entry is read. Code 200 leads to the database update; any
                // other code, whether in 201–399 or outside that range, throws with the entry's
                // message, so exactly 200 counts as success.
                if (Int32.Parse(arrList[0]["code"].ToString()) >= 200 && Int32.Parse(arrList[0]["code"].ToString()) < 400)
                {
                    if (Int32.Parse(arrList[0]["code"].ToString()) == 200)
                    {
                        string TrackNo =
                             arrList[0]["keHuDanHao"].ToString();
                        string OrderId =
                             arrList[0]["xiTongDanHao"].ToString();
                        //sql
                        using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                        {
                            // The row is matched by waybill number. The tracking number gets the
                            // echoed client number (keHuDanHao), the order id gets the remote
                            // system number (xiTongDanHao), the status becomes Shipped and the
                            // delivery date is set to the database server's current time.
                            string sql = @"Update T_SAL_WayBill set FTrackNo=@TrackNo,FORDERID=@OrderId,FSTATUS = @Status,FDELIVERYDATE=getdate() where FNUMBER=@Number ";
                            var number = conn.Execute(sql, new { TrackNo = TrackNo, OrderId = OrderId, Status = WayBillStatus.Shipped, Number = ItdidaWayBill.Number.ToString() });
                            // True when at least one row was updated. If no row matches the
                            // number, the order still exists remotely but this method returns
                            // false.
                            bool_ret = number > 0 ? true : false;
                        }
                    }
                    else
                    {
                        throw new Exception(arrList[0]["message"].ToString());
                       
                    }
                }
                else
                {
                    throw new Exception(arrList[0]["message"].ToString());
                }
            }
            else
            {
                throw new Exception(results.Value<string>("domain"));
            }
            return bool_ret;
        }
        public static void GetUserInfo()
        {
        }
        /// <summary>
        /// 获取标签
        /// </summary>
        /// <param name="ItdidaWayBill"></param>
        /// <param name="userSession"></param>
        public static string BatchGetOrderLabel(ItdidaWayBillModel ItdidaWayBill, UserSession userSession)
        {
            //token
            string message = "";
            string token = "";
            string OrderUrl = "";

            // Token and base URL are resolved exactly as in BatchCreateOrder, from the waybill's
            // supplier code.
            Get_Token(ref token, ref message, ref OrderUrl, ItdidaWayBill);
            string url = "";

            string updateUrl = "files";
            url = OrderUrl + updateUrl;
             Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("Authorization", "Bearer " + token);
            Dictionary<string, string> param = new Dictionary<string, string>();
            // Sent as form fields: the waybill number as the client number list and file type "1".
            // The base URL + "files" endpoint returns the matching files.
            param.Add("keHuDanHaoList", ItdidaWayBill.Number);
            param.Add("wenJianLeiXingList", "1");
            param.Add("returnType", "");
            var resp = CommonFun.HttpPostFormData(url, param, dict);
            JObject results = JsonConvert.DeserializeObject<JObject>(resp);
         
            string printUrl = "";
            if (results["statusCode"].ToString().ToLower().Equals("200"))
            {
                var arrList = results.Value<JArray>("data");
                // For a first-entry code between 200 and 399, the URL of the first file is
                // returned. Any other code returns an empty string without throwing.
                if (Int32.Parse(arrList[0]["code"].ToString()) >= 200 && Int32.Parse(arrList[0]["code"].ToString()) < 400)
                {
                    var fileList = JArray.Parse(arrList[0]["fileList"].ToString());
                    printUrl = fileList[0]["url"].ToString();
                } 
            }
            else
            {
                // A non-200 outer status throws with the response's domain text, matching
                // BatchCreateOrder.
                throw new Exception(results.Value<string>("domain"));
            }
            return printUrl;


        }
        /// <summary>
        /// 获取Token令牌
        /// </summary>
        /// <param name="token"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private static bool Get_Token(ref string token, ref string msg, ref string OrderUrl, ItdidaWayBillModel itdida, DockingConfigurationModel model = null)
        {
            // The base URL and the login form come from one of two sources. With a
            // DockingConfigurationModel they are GetTokenUrl plus AppKey/AppSecret; without it
            // they are chosen by supplier code. In both cases the cache key is the waybill's
            // SupplierCode.
            string supplierCode = "";
            Dictionary<string, string> dict_Type = new Dictionary<string, string>();
            Dictionary<string, string> param = null;
            if (model != null)
            {
                OrderUrl = model.GetTokenUrl;
                supplierCode = itdida.SupplierCode;
                param = new Dictionary<string, string>();

                param.Add("username", model.AppKey);
                param.Add("password", model.AppSecret);
                param.Add("ssoFlag", "");
            }
            else
            {
                // Four supplier codes have a fixed API base and fixed account credentials. Any
                // other code falls through to the channel-based branch below.
                if (itdida.SupplierCode == "ItdidaHxu")
                {
                    OrderUrl = "https://hxu.itdida.com/itdida-api/";
                    supplierCode = itdida.SupplierCode;
                    param = new Dictionary<string, string>();

                    param.Add("username", "<HXU_USERNAME>");
                    param.Add("password", "<HXU_PASSWORD>");
                    param.Add("ssoFlag", "");
                }
                else if (itdida.SupplierCode == "ItdidaDxhy")
                {
                    OrderUrl = "https://dxhy.itdida.com/itdida-api/";
                    supplierCode = itdida.SupplierCode;
                    param = new Dictionary<string, string>();

                    param.Add("username", "<DXHY_USERNAME>");
                    param.Add("password", "<DXHY_PASSWORD>");
                    param.Add("ssoFlag", "");
                }
                else if (itdida.SupplierCode == "ItdidaYfa")
                {
                    OrderUrl = "https://yfa.itdida.com/itdida-api/";
                    supplierCode = itdida.SupplierCode;
                    param = new Dictionary<string, string>();

                    param.Add("username", "<YFA_USERNAME>");
                    param.Add("password", "<YFA_PASSWORD>");
                    param.Add("ssoFlag", "");
                }
                else if (itdida.SupplierCode == "ShangPin")
                {
                    OrderUrl = "https://spst.itdida.com/itdida-api/";
                    supplierCode = itdida.SupplierCode;
                    param = new Dictionary<string, string>();

                    param.Add("username", "<SPST_USERNAME>");
                    param.Add("password", "<SPST_PASSWORD>");
                    param.Add("ssoFlag", "");
                }
                else
                {
                    // For any other supplier, the host name is built from ChannelNumber,
                    // ChannelAccount is the username and ChannelRemark is the password, so these
                    // fields must be filled in on the waybill.
                    OrderUrl = "https://" + itdida.ChannelNumber + ".itdida.com/itdida-api/";
                    supplierCode = itdida.SupplierCode;
                    param = new Dictionary<string, string>();
                    param.Add("username", itdida.ChannelAccount);
                    param.Add("password", itdida.ChannelRemark);
                    param.Add("ssoFlag", "");
                }
            }
            // Without a configuration model the login endpoint is base + "login". With one,
            // GetTokenUrl is used as given and is also handed back as OrderUrl for the callers to
            // build on.
            string tokenurl = OrderUrl + "login";
            if (model != null)
                tokenurl = OrderUrl;
            // A cached non-empty token is returned without any network call. The login form built
            // above is used only on a cache miss.
            token = _cache.Get(supplierCode) as string;
            if (token != null && token != "")
            {
                return true;
            }
            else
            {
                var response = CommonFun.HttpPostFormData(tokenurl, param, dict_Type);
                JObject resultsFrom = JsonConvert.DeserializeObject<JObject>(response);
                // Newtonsoft renders a JSON true as "True", so this test passes only when success
                // is a boolean true. Its token is then read from data.
                if (resultsFrom.ContainsKey("success") && resultsFrom["success"].ToString() == "True")
                {
                    token = resultsFrom["data"].ToString();
                    policy = new CacheItemPolicy();
                    // Absolute expiry one day after login. Once it passes, the next call logs in
                    // again.
                    policy.AbsoluteExpiration = DateTime.Now.AddDays(1); //设置缓存时间1天
                    _cache.Set(supplierCode, token, policy);

                }
                else
                {
                    // The empty entry counts as a miss at the cache check above, so the next call
                    // tries to log in again; this call reports false.
                    _cache.Set(supplierCode, "", policy);
                    return false;
                }
                return true;
            }

        }
        /// <summary>
        ///查询物流踪迹ItdidaTrack 
        /// </summary>
        /// <param name="wayBill"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> QueryItdidaTrack(ItdidaWayBillModel wayBill, DockingConfigurationModel model = null)
        {

            var retList = new List<V_SupportTrackModel>();
           //token
            string message = "";
            string token = "";
            string OrderUrl = "";

            // With a configuration model, both the login URL and the track URL come from that
            // model instead of from the supplier-code table.
            Get_Token(ref token, ref message, ref OrderUrl, wayBill, model);
            string queryOrder = "queryTracks";
            string queryOrderUrl = OrderUrl + queryOrder;
            if (model != null) queryOrderUrl = model.QueryTrackUrl;
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("Authorization", "Bearer " + token);
            // The track number is appended as the "no" query parameter, and the request carries
            // the same Bearer header as the order calls.
            var resp = CommonFun.HttpGetUrl(queryOrderUrl + "?no="+wayBill.TrackNo, Encoding.UTF8,dict);
            JObject json = JsonConvert.DeserializeObject<JObject>(resp);
            // A non-200 statusCode returns an empty list instead of throwing.
            if (json["statusCode"].ToString().ToLower().Equals("200"))
            {
                var arrList = json.Value<JArray>("data");
                // Every trackList entry of every data item is flattened into one list in response
                // order. Each entry maps desc to TrackName, localtion plus a trailing space to
                // TrackEnName, and time to CreateDate as raw text.
                for (int i = 0; i < arrList.Count; i++)
                {
                    var ele = JsonConvert.DeserializeObject<JObject>(arrList[i].ToString());
                    var eleArr = ele.Value<JArray>("trackList");
                    if (eleArr != null && eleArr.Count > 0)
                    {
                        for (int j = 0; j < eleArr.Count; j++)
                        {
                            var ele2 = JsonConvert.DeserializeObject<JObject>(eleArr[j].ToString());
                            V_SupportTrackModel model1 = new V_SupportTrackModel();
                            model1.TrackName = ele2["desc"].ToString();
                            model1.TrackEnName = ele2["localtion"].ToString() + " ";
                            model1.CreateDate = ele2["time"].ToString(); retList.Add(model1);

                        }
                    }

                }
            }
            return retList;
        }


        public static List<V_SupportTrackModel> Query9321Track(ItdidaWayBillModel wayBill, DockingConfigurationModel model = null)
        {

            var retList = new List<V_SupportTrackModel>();

            // No Marks means nothing to look up, so an empty list is returned without a request.
            if (string.IsNullOrEmpty(wayBill.Marks))
            {
                return new List<V_SupportTrackModel>();
            }

            // This tracking source is queried by the waybill's Marks value and sends no auth
            // header, unlike the token-based calls above.
            var url = "http://www.9321online.com/api/post.php?card=" + wayBill.Marks;
            var Customers = new Dictionary<string, string>();
            var resp = CommonFun.HttpGetUrl(url, Encoding.UTF8,Customers);
            JObject results = JsonConvert.DeserializeObject<JObject>(resp);
                // A status of "1" means success. Any other value yields an empty list.
                if (results["status"].ToString().ToLower().Equals("1"))
                {
                    var arrList = results.Value<JArray>("data");


                    // Each data entry maps context to TrackName and time to CreateDate. The
                    // waybill's Marks and InsideNO are copied onto every row so each event can be
                    // tied back to its waybill.
                    for (int i = 0; i < arrList.Count; i++)
                    {
                        var ele = JsonConvert.DeserializeObject<JObject>(arrList[i].ToString());
                        V_SupportTrackModel model1 = new V_SupportTrackModel();
                        model1.TrackName = ele["context"].ToString();
                        model1.CreateDate = ele["time"].ToString();
                        model1.Marks = wayBill.Marks;
                        model1.InsideNO = wayBill.InsideNO;
                        model1.CreateDate = ele["time"].ToString();
                    retList.Add(model1);
                }
                }
            
            return retList;
        }

    }
}
