/*
 * Looks up waybills in SQL Server through Dapper and exchanges order data with a remote logistics
 * HTTP API. QueryWayBillFromComone builds a filtered query over the waybill views. CheckWaybill
 * uses it to load one waybill and then fills its volume, delivery-goods and declaration lists.
 * BatchCreateOrder turns that loaded waybill into a JSON order, posts it, and writes the returned
 * tracking and order numbers back to T_SAL_WayBill. The create, label and track calls all hash the
 * JSON body with the key from ComoneAPIComfig into a dataDigest header and send a msgType header
 * that picks the operation on the one shared endpoint.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Net.Http;
using System.Net.Http.Headers;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
namespace MIROVIA.Services.LY.DAL
{
   /// <summary>
   /// All members are static, so the cache, the logger and the config fields are shared by every
   /// caller in the process.
   /// </summary>
   public class ComoneDALHelper
   {
        /// <summary>
        /// Receives the raw response text of every remote call, whether it succeeds or not.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("logger");
        /// <summary>
        /// Public and writable by anyone. The ref parameter of the same name in Get_Token hides
        /// this field inside that method.
        /// </summary>
        public static string OrderUrl = "";//订单状态推送地址
        /// <summary>
        /// A named in-memory cache with default settings (null configuration), created once per
        /// process.
        /// </summary>
        private static System.Runtime.Caching.MemoryCache _cache = new System.Runtime.Caching.MemoryCache("tokenKey", null);
        private static System.Runtime.Caching.CacheItemPolicy policy = null;
        // Caching 2.0 对象

       /// <summary>
       /// 查询商壹的运单
       /// </summary>
       /// <param name="ComoneWayBill"></param>
       /// <returns></returns>
        public static List<ComoneWayBillModel> QueryWayBillFromComone(ComoneWayBillModel ComoneWayBill)
        {
            // Stays empty if the query returns no rows.
            List<ComoneWayBillModel> lstWayBill = new List<ComoneWayBillModel>();
            try
            {
                #region 拼接where
                // Collects a value for each @Query placeholder added below, so filter values reach
                // SQL as parameters rather than as literal text.
                DynamicParameters queryParams = new DynamicParameters();
                // Status and CustomerName are read before the model goes to GetSearchFormate, and
                // the explicit clauses below apply them.
                string Status = ComoneWayBill.Status;//排除状态
                string Operator = "";
                string CustomerName = ComoneWayBill.CustomerName;//客户模糊查询
                // The saler id is copied into Operator and cleared on the model before the model
                // reaches GetSearchFormate and AddDynamicParams. The saler clause further down
                // applies it instead.
                if (ComoneWayBill != null && ComoneWayBill.SalerId > 0)
                {
                    Operator = ComoneWayBill.SalerId.ToString(); ;//查询客服
                    ComoneWayBill.SalerId = null;
                }
                string Company = "";
                if (ComoneWayBill != null && !string.IsNullOrWhiteSpace(ComoneWayBill.Company))
                {
                    // The value is later split on commas and each part is trimmed of spaces and
                    // single quotes. For example "'1', '2','3'" becomes ["1","2","3"] for the IN
                    // list.
                    Company = ComoneWayBill.Company;//公司ID格式'1','2','3'
                    ComoneWayBill.Company = null;
                }
                // A primary-key field takes precedence: when PKField is set, QueryField is
                // ignored.
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(ComoneWayBill);
                // Starting with " 1=1 " lets every later condition be appended with " and "
                // whatever came before.
                string where = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchFormate.PKField))
                {//按主键查询 
                    where += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormate.QueryField))
                    where += " and a." + searchFormate.QueryField;
                // BegEndDate must be "start - end", with a spaced hyphen. Without that separator
                // the split gives one element and reading index 1 throws. DATEDIFF in days keeps
                // rows created from the start day through the end day, inclusive, ignoring time of
                // day.
                if (!string.IsNullOrWhiteSpace(ComoneWayBill.BegEndDate))//按日期范围查询
                {
                    var begenddate = ComoneWayBill.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    where += " and DATEDIFF(dd,a.CreateDate,@QueryBegDate)<=0 and DATEDIFF(dd,a.CreateDate,@QueryEndDate)>=0 ";
                    queryParams.Add("QueryBegDate", begenddate[0]);
                    queryParams.Add("QueryEndDate", begenddate[1]);
                }
                // Keywords is a comma list matched against either Number or Marks. For example
                // "A1,B2," loses its final comma and becomes ["A1","B2"], which Dapper expands
                // into the IN list. Only one trailing comma is removed.
                if (!string.IsNullOrWhiteSpace(ComoneWayBill.Keywords))//多单号查询
                {
                    var trackNos = ComoneWayBill.Keywords;
                    if (trackNos.EndsWith(","))//前端参数 如果最后面带，截取
                    {
                        trackNos = trackNos.Substring(0, trackNos.Length - 1);
                    }
                    where += " and (a.Number in @QueryTrackNos or a.Marks in @QueryTrackNos)";
                    queryParams.Add("QueryTrackNos", trackNos.Split(','));
                }
                // The wildcards are joined inside SQL, so the parameter holds the bare name and
                // matches it anywhere in CustomerName.
                if (!string.IsNullOrWhiteSpace(CustomerName))
                {
                    where += @" and a.CustomerName like '%' + @QueryCustomerName + '%' ";
                    queryParams.Add("QueryCustomerName", CustomerName);
                }
                // A comma list such as "A,B" becomes an IN filter over those status values.
                if (!string.IsNullOrWhiteSpace(Status))
                {
                    where += @" and a.Status in @QueryStatus ";
                    queryParams.Add("QueryStatus", Status.Split(','));
                }
                // Keeps waybills of this saler plus waybills with no saler, whether SalerId is
                // null or 0.
                if (!string.IsNullOrWhiteSpace(Operator))//客户与业务员关系
                {
                    where += " and (a.SalerId =@QuerySalerId or isnull(a.SalerId,0)=0)";
                    queryParams.Add("QuerySalerId", Operator);
                }
                if (!string.IsNullOrWhiteSpace(Company))//当前用户所属公司过滤
                {
                    where += " and a.CompanyId in @QueryCompanyIds ";
                    queryParams.Add("QueryCompanyIds", Company.Split(',').Select(x => x.Trim().Trim('\'')).ToArray());
                }
                #region 判断格式
                // FormNO carries the supplier code, optionally followed by a push-state suffix.
                // "_WAIT_PUSH" keeps rows without an OrderId and "_DONE_PUSH" keeps rows with one.
                // The suffix is cut at its first occurrence, so "ABC_WAIT_PUSH" is compared as
                // "ABC".
                if (!string.IsNullOrWhiteSpace(ComoneWayBill.FormNO))
                {
                    if (ComoneWayBill.FormNO.EndsWith("_WAIT_PUSH"))
                    {
                        //标记需要加条件筛选
                        where += " and isnull(a.OrderId,'') = '' ";
                        var flagindex = ComoneWayBill.FormNO.IndexOf("_WAIT_PUSH");
                        ComoneWayBill.FormNO = ComoneWayBill.FormNO.Substring(0, flagindex);
                    }
                    else if (ComoneWayBill.FormNO.EndsWith("_DONE_PUSH"))
                    {
                        where += " and isnull(a.OrderId,'') <> '' ";
                        var flagindex = ComoneWayBill.FormNO.IndexOf("_DONE_PUSH");
                        ComoneWayBill.FormNO = ComoneWayBill.FormNO.Substring(0, flagindex);
                    }
                    where += " and b.SupplierCode =@QuerySupplierCode ";
                    queryParams.Add("QuerySupplierCode", ComoneWayBill.FormNO);
                }
                else
                {
                    throw new Exception("数据异常，必须传入物流商代码！");   //商壹必须只能查商壹数据，否则这里会查到其他供应商数据回去操作可能导致自动化工具崩溃
                }
                #endregion


                #endregion
                // The connection is opened per call and disposed by the using block.
                string connectionString = ConfigHelper.GetDBConnectionValue();
                using (var conn = new SqlConnection(connectionString))
                {
                    #region 运单
                    // Subquery f finds the lowest volume-row FId per waybill, and e joins that
                    // row. Length, Width and Height therefore come from the first volume line
                    // only. Rows come newest Id first.
                    string strSql = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName,c.Number as PortNumber
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                                ,SupplierCode ,Account,OrderId ,a.CompanyId ,a.CompanyName
                                                ,FLength as Length,FWidth as Width,FHeight as Height ,PaymentStatus,PaymentMethod,State,City,Area,h.FSYSMBOL as SysmBOL
                                                ,b.Number as ChannelSupplierNumber,a.ActualDeclaredValue,b.ChannelName ChannelSupplierName  
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                left join (select min(FId) as Vid,FWAYBILLID from T_SAL_WayBill_V group by FWAYBILLID) f on f.FWAYBILLID=a.Id
                                                left join (select FID,FLength,FWidth,FHeight from  T_SAL_WayBill_V ) e on e.FID=f.VId
                                                left join T_BD_CUStomer g on g.FId=a.CustomerId left join T_BD_CURRENCY h on h.FId=g.FCURRENCYID
                                                where  {0}    order by a.Id desc;", where);
                    // Adds every property of the model as a parameter, which supplies @Id for the
                    // key filter alongside the @Query values gathered above.
                    queryParams.AddDynamicParams(ComoneWayBill);
                    lstWayBill = conn.Query<ComoneWayBillModel>(strSql, queryParams).ToList();
                    #endregion
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstWayBill;
        }

        /// <summary>
        /// Requires a positive Id. The lookup goes through QueryWayBillFromComone with SupplierCode
        /// as FormNO, so the supplier check and any push suffix apply. The three child lists are
        /// then loaded on one connection. Throws when no waybill matches or when it has no volume
        /// rows.
        /// </summary>
        public static ComoneWayBillModel CheckWaybill(WayBillModel wayBillModel)
        {
            if (wayBillModel == null || wayBillModel.Id == null || wayBillModel.Id <= 0)
            {
                throw new Exception("请传入需要推送的运单号");
            }
            //查询派送商对接要求的物流商
            var ComoneWayBill = QueryWayBillFromComone(new ComoneWayBillModel()
            {
                FormNO = wayBillModel.SupplierCode,
                Id = wayBillModel.Id
            }).FirstOrDefault();

            // No row means the id does not exist or belongs to another supplier code.
            if (ComoneWayBill == null)
            {
                throw new Exception(string.Format("未找到运单{0},请确认运单是否需要对接", wayBillModel.Id));
            }

            if (wayBillModel.OrderType == null)
            {
                wayBillModel.OrderType = "";
            }
            // Only the caller's model is changed here, and a null OrderType becomes "".
            wayBillModel.OrderType = wayBillModel.OrderType.ToLower();


            string connectionString = ConfigHelper.GetDBConnectionValue();
            using (var conn = new SqlConnection(connectionString))
            {
                #region 体积
                // Seq is FId+1 minus the smallest FId of the waybill. For example, FIds 40, 41, 42
                // give Seq 1, 2, 3, and gaps in FId carry into Seq. Style 20 formats CreateDate as
                // yyyy-mm-dd hh:mi:ss.
                string strSql = @"select a.FID as Id,a.FWAYBILLID as WayBillId, (a.FId+1-e.Vid) as Seq, a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FUNITWEIGHT UnitWeight
                                       ,a.FGOODSNAME as GoodsName,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,FPICTURE as Picture 
                                        from T_SAL_WAYBILL_V a 
										left join (select Min(FID) Vid,FWAYBILLID from T_SAL_WAYBILL_V group by FWAYBILLID ) e on e.FWAYBILLID=a.FWAYBILLID
										where a.FWAYBILLID=@Id";
                ComoneWayBill.VolumeCollection = conn.Query<WayBillVolumeModel>(strSql, new { Id = ComoneWayBill.Id }).ToList();//运输体积           
                // The size list of the order request is built from these rows, so a waybill
                // without them is rejected here before any remote call.
                if (ComoneWayBill.VolumeCollection == null || !(ComoneWayBill.VolumeCollection.Count > 0))
                {
                    throw new Exception(string.Format("，运单号{0}没有体积信息不可推送", wayBillModel.Id));
                }
                #endregion

                #region 申报货物
                // Delivery goods are reached through T_SAL_WAYBILL_E, newest express row first.
                strSql = @"select t3.FGOODSNAME GoodsName,t3.FPCS as PCS from T_SAL_WAYBILL t1 
                                                        inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                                                        inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                                                        where t1.FID=@Id order by t3.FID desc;";
                ComoneWayBill.ExpressCollection = conn.Query<WayBillExpressModel>(strSql, new { Id = ComoneWayBill.Id }).ToList();//派送大货 
                #endregion

                #region 报关
                // The left join keeps declaration lines that have no matching currency, with a
                // null CurrencyName.
                strSql = @"select a.FID as Id,FDECLARENAME as DeclareName,FQTY as QTY,FPRICE as Price,FAMOUNT as Amount, FCURRENCYID as CurrencyId,
                                b.FNAME as CurrencyName,FEXCHANGERATE as ExchangeRate,FDECLAREENNAME as DeclareEnName,FOUTQTY as OutQTY
                                from T_SAL_WAYBILL_D a left join T_BD_CURRENCY b on a.FCURRENCYID=b.FID
                                where FWAYBILLID=@Id;";
                // ToList never yields null, so the serializer below gets an empty list rather than
                // null when there are no lines.
                ComoneWayBill.DeclareCollection = conn.Query<WayBillDeclareModel>(strSql, new { Id = ComoneWayBill.Id }).ToList();//报关

                #endregion
            }



            // Carries the header fields from the view plus the volume, express and declaration
            // lists.
            return ComoneWayBill;
        }

        /// <summary>
        /// 创建单号
        /// </summary>
        /// <param name="comoneWayBillModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        private static string ComoneCreateOrderData(ComoneWayBillModel comoneWayBillModel,UserSession userSession)
        {
            #region APIkey idea创建
            // Maps the loaded waybill into the request object: header fields, the consignee, one
            // goods item per declaration line and one size item per volume line.
            ComoneModel comoneModel = new ComoneModel();
            comoneModel.userid = ComoneAPIComfig.APIId;
            comoneModel.customerNumber = comoneWayBillModel.CustNumer;
            comoneModel.desCountryCode = comoneWayBillModel.PortNumber;
            comoneModel.channelCode = comoneWayBillModel.ChannelSupplierNumber;
            comoneModel.customerCount = comoneWayBillModel.QTY;
            comoneModel.customerWeight = comoneWayBillModel.Weight;
            //收件人
            ConsigneeDto consigneObj = new ConsigneeDto();
            // Only the consignee name is defaulted. Other consignee fields pass through and
            // serialize as JSON null when missing, under default Json.NET settings.
            consigneObj.name = comoneWayBillModel.Consignees == null? "" : comoneWayBillModel.Consignees;
            consigneObj.company = "";
            consigneObj.postcode = comoneWayBillModel.Postcode;
            consigneObj.phone = comoneWayBillModel.Tel;
            consigneObj.address = comoneWayBillModel.Address;
            comoneModel.consigneeDto = consigneObj;

            //goodsDtoList
            List<GoodsDtoListItem> goodsDtoList = new List<GoodsDtoListItem>();
           
            GoodsDtoListItem goodsdto = null;
            //申报
            foreach (var item in comoneWayBillModel.DeclareCollection)
            {
                goodsdto = new GoodsDtoListItem();
                goodsdto.name = item.DeclareEnName;
                goodsdto.nameCh = item.DeclareName;
                goodsdto.quantity = item.QTY;
                // A missing price is sent as 0.
                goodsdto.goodsValue = item.Price == null? 0 :  item.Price;
                goodsDtoList.Add(goodsdto);
            }
            comoneModel.goodsDtoList = goodsDtoList;

            //sizeDtoList
            List<SizeDtoListItem> sizeDtoList = new List<SizeDtoListItem>();
            foreach (var item in comoneWayBillModel.VolumeCollection)
            {
                SizeDtoListItem sizeDto = new SizeDtoListItem();
                sizeDto.length = item.Length;
                sizeDto.width = item.Width;
                sizeDto.height = item.Height;
                // number carries the volume line's QTY, so one line can stand for several
                // identical boxes.
                sizeDto.number = item.QTY;
                sizeDto.weight = item.Weight;
                sizeDtoList.Add(sizeDto);
            }
            comoneModel.sizeDtoList = sizeDtoList;

            // This exact string is both the HTTP body and the input to the digest. Serializing it
            // again between the two steps could produce a different hash.
            string requestParma = JsonConvert.SerializeObject(comoneModel);
            #endregion
            return requestParma;
        }
        /// <summary>
        /// Reloads the waybill through CheckWaybill using only Id, OrderType and SupplierCode, so
        /// the request is built from database values. Returns true only when the local update
        /// touched at least one row.
        /// </summary>
        public static bool BatchCreateOrder(ComoneWayBillModel ComoneWayBill, UserSession userSession)
        {
            bool createResult = false;
            string Url = ComoneAPIComfig.Url;
            string reqContentType = "application/json;charset=utf-8";

                #region 获取运单、体积、商品信息
                ComoneWayBill = CheckWaybill(new WayBillModel()
                {
                    Id = ComoneWayBill.Id,
                    OrderType = ComoneWayBill.OrderType,
                    SupplierCode = ComoneWayBill.SupplierCode
                });

            #endregion

            string requestParma = ComoneCreateOrderData(ComoneWayBill, userSession);
            // The digest is the lowercase MD5 hex of the body followed by the API key.
            string dataDigest = EncryDecryHelper.MD5ToLowerString(requestParma + ComoneAPIComfig.api_key);
            #region 加密后拼接请求头数据
            Dictionary<string, string> headerDic = new Dictionary<string, string>();
            // msgId is always "1". msgType selects the operation on the shared URL.
            headerDic.Add("msgId", "1");
            headerDic.Add("msgType", "CreateOrder");
            headerDic.Add("partnerCode", ComoneAPIComfig.APIId);
            headerDic.Add("dataDigest", dataDigest);
            #endregion
            #region 返回值
            var responseJson = CommonFun.HttpPostData(Url, requestParma, Encoding.UTF8, reqContentType, headerDic, "");
            // Parsing as JObject throws if the response is not a JSON object.
            var responseobj = JsonConvert.DeserializeObject<JObject>(responseJson);
            logger.Info("商壹返回结果："+responseJson);
            // Value<string> converts a numeric 200 to "200", so the code matches whether it is
            // sent as a number or as text.
            if (!string.IsNullOrWhiteSpace(responseobj.Value<string>("code")) && responseobj.Value<string>("code") == "200")
            {
                // The data node is re-parsed from its text. A missing expressNumber or
                // customerNumber gives null, and the following ToString throws.
                var dataObject = JsonConvert.DeserializeObject<JObject>(responseobj["data"].ToString());

                string TrackNo = dataObject.Value<string>("expressNumber").ToString();
                string OrderId = dataObject.Value<string>("customerNumber").ToString();

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //更新状态
                    var strsql = @"Update T_SAL_WayBill set FTrackNo=@TrackNo,FORDERID=@OrderId,FSTATUS = @Status,FDELIVERYDATE=getdate() where FNUMBER=@Number ";
                    // The update is keyed on the waybill number. Setting FORDERID means later
                    // "_WAIT_PUSH" queries no longer return this waybill. The delivery date uses
                    // the database server clock.
                    var rows = conn.Execute(strsql, new { TrackNo = TrackNo, OrderId = OrderId, Status = WayBillStatus.Shipped.ToString(), Number = ComoneWayBill.Number.ToString() });
                    createResult = rows > 0 ? true : false;
                }
            }
            else//错误处理
            {
                // On a failure code nothing is written locally, and the remote msg becomes the
                // exception text.
                throw new Exception(responseobj.Value<string>("msg"));
            }
            #endregion
            return createResult;
        }

        public static void GetUserInfo()
        {
            //暂时无用
        }


        /// <summary>
        /// 获取面单
        /// </summary>
        /// <param name="ComoneWayBill"></param>
        /// <param name="userSession"></param>
        public static string BatchGetOrderLabel(ComoneWayBillModel ComoneWayBill, UserSession userSession)
        {
            // Stays empty when the code is not 200, unlike order creation, which throws in that
            // case.
            string returnUrl = "";

            if (string.IsNullOrWhiteSpace(ComoneWayBill.TrackNo))
            {
                throw new Exception("请传国际单号");
            }
            string Url = ComoneAPIComfig.Url;
            string reqContentType = "application/json;charset=utf-8";
            List<string> lstTracks = new List<string>();
            // One tracking number is wrapped in a list, so the body is {"data":["number"]}.
            lstTracks.Add(ComoneWayBill.TrackNo);
            string requestParma = JsonConvert.SerializeObject(new { data = lstTracks });
            //加密
            string dataDigest = EncryDecryHelper.MD5ToLowerString(requestParma + ComoneAPIComfig.api_key);
            #region 加密后拼接请求头数据
            Dictionary<string, string> headerDic = new Dictionary<string, string>();
            headerDic.Add("msgId", "1");
            headerDic.Add("msgType", "GetOrderLabel");
            headerDic.Add("partnerCode", ComoneAPIComfig.APIId);
            headerDic.Add("dataDigest", dataDigest);
            #endregion
            #region 返回值
            var responseJson = CommonFun.HttpPostData(Url, requestParma, Encoding.UTF8, reqContentType, headerDic, "");
            var responseobj = JsonConvert.DeserializeObject<JObject>(responseJson);
            logger.Info("商壹返回结果："+responseJson);
            if (!string.IsNullOrWhiteSpace(responseobj.Value<string>("code")) && responseobj.Value<string>("code") == "200")
            {

                // The data value is returned as text without further parsing.
                returnUrl = responseobj.Value<string>("data").ToString();
             
            }

            #endregion
            return returnUrl;
        }

        private static bool Get_Token(ref string token, ref string msg, ref string OrderUrl,
            ComoneWayBillModel comone)
        {
          

            return true;
        }
        /// <summary>
        /// Unlike the label call, data here is a plain string, {"data":"number"}, not a list.
        /// Returns an empty list when the code is not 200.
        /// </summary>
        public static List<V_SupportTrackModel> QueryComoneTrack(string TrackNo)
        {
            List<V_SupportTrackModel> lstSupTrack = new List<V_SupportTrackModel>();

             if (string.IsNullOrWhiteSpace(TrackNo))
            {
                throw new Exception("请传国际单号");
            }
            string Url = ComoneAPIComfig.Url;
            string reqContentType = "application/json;charset=utf-8";
            string requestParma = JsonConvert.SerializeObject(new { data = TrackNo });
            //加密
            string dataDigest = EncryDecryHelper.MD5ToLowerString(requestParma + ComoneAPIComfig.api_key);
            #region 加密后拼接请求头数据
            Dictionary<string, string> headerDic = new Dictionary<string, string>();
            headerDic.Add("msgId", "1");
            headerDic.Add("msgType", "QueryTrack");
            headerDic.Add("partnerCode", ComoneAPIComfig.APIId);
            headerDic.Add("dataDigest", dataDigest);
            #endregion
            #region 返回值
            var responseJson = CommonFun.HttpPostData(Url, requestParma, Encoding.UTF8, reqContentType, headerDic, "");
            var responseobj = JsonConvert.DeserializeObject<JObject>(responseJson);
            logger.Info("商壹返回结果："+responseJson);
            if (!string.IsNullOrWhiteSpace(responseobj.Value<string>("code")) && responseobj.Value<string>("code") == "200")
            {
                // data must be an array of events. Each event maps datetime, podName, podNameCh
                // and remark onto a track row, in response order.
                JArray journrys = responseobj.Value<JArray>("data");
                foreach (JToken item in journrys)
                {
                    // A missing datetime gives null, and the following ToString throws.
                    JObject jj = JObject.Parse(item.ToString());
                    V_SupportTrackModel trackmodel = new V_SupportTrackModel();
                    trackmodel.CreateDate = jj.Value<string>("datetime").ToString();
                    trackmodel.TrackEnName = jj.Value<string>("podName");
                    trackmodel.TrackName = jj.Value<string>("podNameCh");
                    trackmodel.Remarks = jj.Value<string>("remark");
                    lstSupTrack.Add(trackmodel);
                }
            }

                #endregion

            return lstSupTrack;
        }

      /// <summary>
      /// Holds the endpoint, partner id and key as static fields shared process-wide. The struct is
      /// never instantiated; the members are read through the type name.
      /// </summary>
      public struct  ComoneAPIComfig
        {
            public  static string Url = "http://3api.com1logistics.com/customer/v2/link";
            public  static string APIId = "YOUR_API_ID";
            public  static string api_key = "YOUR_API_KEY";
        }
    }
}
