/*
 * Pushes waybills to an external carrier API (速鸟) and writes the outcome back to the local
 * database. CheckWaybill loads one waybill with supplier code "SuNiao" through
 * QueryWayBillFromSuNiao, refuses it if it already has a TrackNo, and attaches its volume rows.
 * BatchCreateOrder takes a list of such models, builds request orders with AssemblePushOrder and
 * posts them with pushAddOrders. It then matches each returned order back by Number, writes an
 * operation log and stores the carrier's waybill number in FTRACKNO. The tracking and print calls
 * later send that stored number. Every request carries the customer ID and an MD5 digest of the
 * key followed by the JSON payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using log4net;
using Dapper;
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace MIROVIA.Services.LY.DAL
{

    /****************************速鸟对接************Beg**************************/
    public class SuNiaoDALHelper
    {
        //为了兼容可变汇率使用，使用新增的速鸟接口地址
        public static string SuNiaoWebApiUrl = ConfigHelper.GetConfigValue(ConfigKey.SuNiaoWebApiUrl);
        /// <summary>
        /// Read once when the class is first used; CheckWaybill refuses to run if the URL, this ID
        /// or the key below is blank.
        /// </summary>
        public static string SuNiaoCusID = ConfigHelper.GetConfigValue(ConfigKey.SuNiaoCusID);
        public static string SuNiaoKey = ConfigHelper.GetConfigValue(ConfigKey.SuNiaoKey);
        
        public static string SuNiaoWebApiUrl_CS = ConfigHelper.GetConfigValue(ConfigKey.SuNiaoWebApiUrl_CS);  
        public static string SuNiaoKey_CS = ConfigHelper.GetConfigValue(ConfigKey.SuNiaoKey_CS);

        /// <summary>
        /// Used by Post to log every request and response, and by BatchCreateOrder to log per-order
        /// save exceptions.
        /// </summary>
        private static readonly ILog logger = log4net.LogManager.GetLogger("logger");


        /// <summary>
        /// 校验运单并获取速鸟运单消息体
        /// </summary>
        public static SuNiaoWayBillModel CheckWaybill(WayBillModel wayBillModel)
        {
            // Configuration is checked before any database or HTTP work, so a missing setting
            // fails fast with no side effects.
            if (string.IsNullOrWhiteSpace(SuNiaoWebApiUrl) || string.IsNullOrWhiteSpace(SuNiaoCusID) || string.IsNullOrWhiteSpace(SuNiaoKey)) { throw new Exception("请先配置速鸟调用参数"); }
            // Id is nullable, so both null and non-positive values are rejected here.
            if (wayBillModel == null || wayBillModel.Id == null || wayBillModel.Id <= 0) { throw new Exception("请传入需要推送的运单号"); }
            // FormNO "SuNiao" is required by QueryWayBillFromSuNiao, where it becomes the
            // SupplierCode filter; only the first matching row is used.
            var SuNiaoWayBillModel = SuNiaoDALHelper.QueryWayBillFromSuNiao(new SuNiaoWayBillModel() { FormNO = "SuNiao", Id = wayBillModel.Id }).FirstOrDefault();
            if (SuNiaoWayBillModel == null) { throw new Exception(string.Format("未找到运单{0},请确认运单是否需要对接速鸟", wayBillModel.Id)); }
            // A non-empty TrackNo means BatchCreateOrder already stored a carrier waybill number
            // for this record, so a second push is refused.
            if (!string.IsNullOrWhiteSpace(SuNiaoWayBillModel.TrackNo)) { throw new Exception(string.Format("运单号{0}已经推送不可重复推送", wayBillModel.Id)); }
            using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                try
                {
                    //通过T_SAL_WAYBILL_V拿到数据，保证体积，重量，运单和计重方式都是同一次编辑时间的
                     string sql = string.Format(@"select a.FID as Id,a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FBATCHNO as BatchNo,a.FEXPRESSNUMBER as ExpressNumber,a.FWAYBILLNUMBER as WayBillNumber
                                        ,a.FEXPRESSCOMPANY as ExpressCompany,b.FMARKS AS Marks,Convert(nvarchar,b.FCREATEDATE,20) as WaybillCreateDate,a.FGOODSNAME as GoodsName
                                        ,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,isnull(FPICTURE,'') as Picture
                                        from T_SAL_WAYBILL_V a 
                                        left join T_SAL_WAYBILL b on a.FWAYBILLNUMBER = CONVERT(varchar(20), b.FId)
                                        where FWAYBILLID=@Id;");
          
                    // Each row of T_SAL_WAYBILL_V for this waybill later becomes one package entry
                    // in AssemblePushOrder.
                    List<WayBillVolumeModel> wayBillVolume = con.Query<WayBillVolumeModel>(sql, new { Id = wayBillModel.Id }).ToList();
                    // Without volume rows the order would be sent with no packages, so the waybill
                    // is rejected here instead.
                    if (wayBillVolume == null || wayBillVolume.Count <= 0) { throw new Exception(string.Format("运单号{0}无体积信息，请设置完体积信息再推送", wayBillModel.Id)); }
                    SuNiaoWayBillModel.VolumeCollection = wayBillVolume;
                    
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            // The returned model carries both the waybill view columns and VolumeCollection, ready
            // to be one element of the list passed to BatchCreateOrder.
            return SuNiaoWayBillModel;
        }
        /// <summary>
        /// 批量创建运单
        /// </summary>
        /// <param name="SuNiaoWayBills"></param>
        /// <param name="sessionUserId"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static HttpResponseModel BatchCreateOrder(List<SuNiaoWayBillModel> SuNiaoWayBills, long sessionUserId)
        {
            
            HttpResponseModel response = new HttpResponseModel();
            // The response stays Fail unless every order the carrier returned is saved locally
            // (checked after the loop).
            response.code = HttpResponseCode.Fail;
            // A non-positive package weight makes AssemblePushOrder throw, so the whole batch is
            // abandoned before any HTTP call.
            List<SuNiaoOrderInfo> suNiao_AddOrders = AssemblePushOrder(SuNiaoWayBills);
            // pushAddOrders throws when the carrier reports overall failure, so reaching the next
            // line means the call itself succeeded.
            List<SuniaoOrder> requestResult = pushAddOrders(suNiao_AddOrders);
            if (requestResult == null || requestResult.Count == 0) { throw new Exception("服务商返回的数据有误，返回的订单数量为0"); }
            long op_id = sessionUserId;
            string errorMsg = "";
            int total = SuNiaoWayBills.Count();
            int suNiaoOrderCount = requestResult.Count();
            int successorderCount = 0;
            int errororderCount = 0;
            //遍历 速鸟返回
            for (int i = 0; i < requestResult.Count; i++)
            {
                SuniaoOrder orderResult = requestResult[i];
                //获取UniqueCode
                string uniqueCode = orderResult.uniqueCodeReq;
                //比对参数 速鸟运单号是否是下单请求里的参数
                bool isRequestOrderContainID = false;
                int sysOrderId = 0;
                foreach (SuNiaoWayBillModel wayBillModel in SuNiaoWayBills) {
                    if(wayBillModel.Number == uniqueCode) {
                        //确认速鸟运单号存在
                        isRequestOrderContainID = true;
                        // Convert.ToInt32 throws OverflowException for an Id above Int32.MaxValue;
                        // this runs outside the try below, so it ends the whole call rather than
                        // one order.
                        sysOrderId = Convert.ToInt32(wayBillModel.Id);
                        break;
                    }
                }
                // A result whose code matches no request is counted as an error and nothing is
                // written to the database.
                if (!isRequestOrderContainID) {
                    errorMsg = errorMsg + string.Format("{0}订单推送成功,但校验返回的运单号时不匹配，无法更新数据库，服务商单号{1}；",uniqueCode,orderResult.wayBillNo);
                    errororderCount++;
                    continue;
                }
                // A per-order failure flag is counted as an error with the carrier's orderDesc;
                // the other orders still go on.
                if (orderResult.successFlag == false) {
                    errorMsg = errorMsg + String.Format("运单号{0}推送失败，描述：{1}；",orderResult.uniqueCodeReq, orderResult.orderDesc);
                    errororderCount++;
                    continue;
                }
                // Each order gets its own connection; the log write and the update share it but
                // run without a transaction, so a log row stays even when the update changes
                // nothing.
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    try
                    {
                        #region 运单日志保存

                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = sessionUserId,
                            BillId = sysOrderId,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.SuNiao,
                            Contents = string.Format("推送运单{0}到速鸟", uniqueCode),
                            JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(orderResult) //需要记录数据库状态，及数据信息
                        }, con);
                        #endregion
                            // FNUMBER is matched against the code sent as uniqueCodeReq; the
                            // stored wayBillNo is what CheckWaybill sees as "already pushed" and
                            // what the tracking and print calls send as TrackNO.
                            string sql = @"
                                            update  T_SAL_WAYBILL 
                                               set  FTRACKNO=@TrackNo
                                             WHERE  FNUMBER=@Number";
                            int auditResult = con.Execute(sql, new { TrackNo = orderResult.wayBillNo, Number = uniqueCode });
                            // Zero affected rows means no local waybill had that Number, so the
                            // push counts as failed locally even though the carrier accepted it.
                            if (auditResult <= 0)
                            {
                                errorMsg = errorMsg + string.Format("{0}订单推送成功但本地更新数据失败；", uniqueCode);
                                errororderCount++;
                                continue;
                            }
                            else
                            {
                                successorderCount++;
                                continue;
                            }

                    }
                    catch (Exception ex) {
                        // Save exceptions are recorded per order and logged, and the loop goes on
                        // to the next result.
                        errorMsg = errorMsg + string.Format("{0}保存数据发生异常 {1}；",uniqueCode,ex.Message);
                        errororderCount++;
                        //CS 模块保存暂时不使用事物
                        logger.Warn("保存数据发生异常,处理：忽略；运单号：" + uniqueCode, ex);
                        continue;
                    }
                }
            }
            // total counts submitted waybills, while success and error count returned orders.
            // Example: 3 sent, 2 returned and both saved gives total 3, success 2, error 0.
            var returnResult = new { 
                total = total,
                success = successorderCount,
                error = errororderCount,
            }; 
            // Compared with the returned count, not total, so the 3-sent, 2-returned case above
            // still reports Success.
            if (successorderCount == suNiaoOrderCount)
            {
                response.code = HttpResponseCode.Success;
            }
            response.data = returnResult;
            response.msg = string.Format("处理结果：成功{0}条，失败{1}条,{2}", successorderCount, errororderCount, errorMsg);
            // msg ends up holding only the joined error text (empty when all succeed); the counts
            // go out through data.
            response.msg = errorMsg;
            return response;
        }
        /// <summary>
        /// 速鸟查询运单轨迹接口
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static List<SuniaoOrder> QueryOrderTracking(WayBillModel wayBillModel) {
            // TrackOrders returns an empty list rather than null when the carrier reports failure,
            // so this check fires only when a successful reply has null data.
            if (wayBillModel == null || wayBillModel.Id == null || wayBillModel.Id <= 0) { throw new Exception("请传入需要查询的运单号"); }
            List<SuniaoOrder> SuniaoOrders = TrackOrders(wayBillModel);
            if (SuniaoOrders == null) { throw new Exception("服务商返回的数据有误，返回的轨迹记录为空"); }
            return SuniaoOrders;
        }

        /// <summary>
        /// 速鸟打单接口
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static List<SuniaoOrder> PackingPrint(WayBillModel wayBillModel)
        {
            // SendPackingPrint already throws on a carrier failure; this catches a successful
            // reply whose data is null.
            if (wayBillModel == null || wayBillModel.Id == null || wayBillModel.Id <= 0) { throw new Exception("请传入需要打单的运单号"); }
            List<SuniaoOrder> SuniaoOrders = SendPackingPrint(wayBillModel);
            if (SuniaoOrders == null) { throw new Exception("服务商返回的数据有误，返回的轨迹记录为空"); }
            return SuniaoOrders;
        }




        /// <summary>
        /// Maps each waybill to one carrier order: oldShipNo is the local Id, cpCode is Account,
        /// destinationCountry is the port Number and uniqueCodeReq is the waybill Number.
        /// </summary>
        private static List<SuNiaoOrderInfo> AssemblePushOrder(List<SuNiaoWayBillModel> SuNiaoWayBillModels)
        {
            List<SuNiaoOrderInfo> addorders = new List<SuNiaoOrderInfo>();
            for (int i = 0; i < SuNiaoWayBillModels.Count(); i++)
            {
                SuNiaoWayBillModel SuNiaoWayBill = SuNiaoWayBillModels[i];
                SuNiaoOrderInfo addorder = new SuNiaoOrderInfo();
                //这里用市辖区会有问题
                addorder.receiverCity = string.IsNullOrWhiteSpace(SuNiaoWayBill.City) ? "" : SuNiaoWayBill.City;
                addorder.postCode = SuNiaoWayBill.Postcode;
                //sql要取到运单的id
                addorder.oldShipNo = SuNiaoWayBill.Id.ToString();
                addorder.cpCode = SuNiaoWayBill.Account;
                addorder.destinationCountry = SuNiaoWayBill.PortNumber;
                addorder.fullAddress = SuNiaoWayBill.Address;
                addorder.contactTel = SuNiaoWayBill.Tel;
                addorder.consigneeName = SuNiaoWayBill.Consignees;
                addorder.orderGoodsList = new List<orderGoodsList>();
                // Every order gets exactly one goods line with price unit CNY, a fixed English
                // name and the waybill's GoodsName as the Chinese name.
                orderGoodsList orderGoodsList = new orderGoodsList();
                orderGoodsList.priceUnit = "CNY";
                orderGoodsList.goodsNameEn = "Daily Necessities";
                orderGoodsList.goodsNameCn = SuNiaoWayBill.GoodsName;
                orderGoodsList.goodsSku = "";
                addorder.orderGoodsList.Add(orderGoodsList);

                addorder.uniqueCodeReq = SuNiaoWayBill.Number;
                addorder.poaNumber = "";
                addorder.orderPackList = new List<orderPackList>();
                // One package per volume row; VolumeCollection must be set, as CheckWaybill does.
                foreach (WayBillVolumeModel wayBillVolumeModel in SuNiaoWayBill.VolumeCollection) {
                    orderPackList orderPackList = new orderPackList();
                    // Weight must be positive; one bad row throws and stops the whole batch.
                    if (wayBillVolumeModel.Weight == null || Convert.ToDecimal(wayBillVolumeModel.Weight) <= 0) {
                        throw new Exception("运单体积信息重量必须大于零才可以推送");
                    }
                    // decimal Math.Round uses banker's rounding, so 2.345 becomes 2.34 and 2.355
                    // becomes 2.36.
                    orderPackList.forecastWeight = Math.Round((decimal)wayBillVolumeModel.Weight,2);
                    // Missing dimensions are sent as 0, while a missing weight is rejected above.
                    orderPackList.forecastHeight = wayBillVolumeModel.Height == null ? 0 : Math.Round((decimal)wayBillVolumeModel.Height,2);
                    orderPackList.forecastLength = wayBillVolumeModel.Length == null ? 0 : Math.Round((decimal)wayBillVolumeModel.Length, 2);
                    orderPackList.forecastWidth = wayBillVolumeModel.Width == null ? 0 : Math.Round((decimal)wayBillVolumeModel.Width, 2);
                    addorder.orderPackList.Add(orderPackList);
                }


                addorders.Add(addorder);
            }
            return addorders;
        }
        private static List<SuniaoOrder> pushAddOrders(List<SuNiaoOrderInfo> SuNiao_AddOrders)
        {
            // The path is appended directly, so the configured base URL must end with a slash.
            var url = SuNiaoWebApiUrl + "order/create";
            //这里构造 json 体
            var postData = GetJson(SuNiao_AddOrders,getCusInfo());
            //返回值
            var result = Post(url, Encoding.UTF8, postData);
            string errorMsg = "";
            SuNiaoReturnModel resReturnModel = Newtonsoft.Json.JsonConvert.DeserializeObject<SuNiaoReturnModel>(result);
            List<SuniaoOrder> SuniaoOrders = new List<SuniaoOrder>();
            // A failed call throws with the carrier's retMsg, or with no detail when retMsg is
            // null.
            if (!resReturnModel.success)
            {
                if (resReturnModel.retMsg != null)
                {
                    errorMsg = resReturnModel.retMsg;
                }
                throw new Exception("请求对接发送异常：" + errorMsg);
            }
            SuniaoOrders = resReturnModel.data;
            return SuniaoOrders;
        }
        /// <summary>
        /// 速鸟轨迹接口
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        private static List<SuniaoOrder> TrackOrders(WayBillModel wayBillModel)
        {
            // Sends the carrier waybill number stored as TrackNO, not the local Id, as a
            // one-element ID list.
            List<string> orderIDs = new List<string>() { wayBillModel.TrackNO };
            // The digest is computed over the JSON of the ID list, e.g. a one-item array of the
            // track number, prefixed with the key.
            string Contents = ToJson(orderIDs);
            SuNiaoCustInfo cusInfo = getCusInfo();
            var Req = new
            {
                cusId = cusInfo.CusID,
                orderIds = orderIDs,
                dataDigest = ToMd5(cusInfo.Key + Contents),
            };
            var postData = Newtonsoft.Json.JsonConvert.SerializeObject(Req);
            var url = SuNiaoWebApiUrl + "order/track";
            var result = Post(url, Encoding.UTF8, postData);
            SuNiaoReturnModel resReturnModel = Newtonsoft.Json.JsonConvert.DeserializeObject<SuNiaoReturnModel>(result);
            string errorMsg = "";
            List<SuniaoOrder> SuniaoOrders = new List<SuniaoOrder>();
            // On failure an empty list is returned with no exception, unlike SendPackingPrint and
            // pushAddOrders.
            if (!resReturnModel.success)
            {
                if (resReturnModel.retMsg != null)
                {
                    errorMsg = resReturnModel.retMsg;
                }
            }
            else {
                SuniaoOrders = resReturnModel.data;
            }
            
            return SuniaoOrders;
        }
        /// <summary>
        /// Same request shape as TrackOrders but posted to order/print, and a carrier failure
        /// throws.
        /// </summary>
        private static List<SuniaoOrder> SendPackingPrint(WayBillModel wayBillModel)
        {
            List<string> orderIDs = new List<string>() { wayBillModel.TrackNO };
            string Contents = ToJson(orderIDs);
            SuNiaoCustInfo cusInfo = getCusInfo();
            var Req = new
            {
                cusId = cusInfo.CusID,
                orderIds = orderIDs,
                dataDigest = ToMd5(cusInfo.Key + Contents),
            };
            var postData = Newtonsoft.Json.JsonConvert.SerializeObject(Req);
            var url = SuNiaoWebApiUrl + "order/print";
            var result = Post(url, Encoding.UTF8, postData);
            SuNiaoReturnModel resReturnModel = Newtonsoft.Json.JsonConvert.DeserializeObject<SuNiaoReturnModel>(result);
            string errorMsg = "";
            List<SuniaoOrder> SuniaoOrders = new List<SuniaoOrder>();
            if (!resReturnModel.success)
            {
                if (resReturnModel.retMsg != null)
                {
                    errorMsg = resReturnModel.retMsg;
                }
                throw new Exception("请求对接发送异常：" + errorMsg);
            }
            else
            {
                SuniaoOrders = resReturnModel.data;
            }

            return SuniaoOrders;
        }
        /// <summary>
        /// R is serialized once for the digest and again inside the request body, both times with
        /// default Json.NET settings.
        /// </summary>
        private static string GetJson(object R, SuNiaoCustInfo cusInfo)
        {
            string Contents = ToJson(R);            
            var Req = new
            {
                cusId = cusInfo.CusID,
                order = R,
                dataDigest = ToMd5(cusInfo.Key + Contents),
            };            
            return Newtonsoft.Json.JsonConvert.SerializeObject(Req);
        }

        /// <summary>
        /// Copies the static customer ID and key into the object that the request builders read.
        /// </summary>
        private static SuNiaoCustInfo getCusInfo()
        {
            SuNiaoCustInfo cusInfo = new SuNiaoCustInfo();
            cusInfo.CusID = SuNiaoCusID;
            cusInfo.Key = SuNiaoKey;
            return cusInfo;
        }
        /// <summary>
        /// 通过HTTP方式POST数据
        /// </summary>
        /// <param name="Url">接口地址</param>
        /// <param name="Code">传入文本编码</param>
        /// <param name="postData">传入数据,POST数据格式 json格式</param>
        /// <returns>string 返回字符串</returns>
        private static string Post(string Url, Encoding Code, string postData)
        {
            // Returns the raw response body; on any exception the exception message is returned in
            // its place, and callers pass either one to JSON deserialization.
            string result = "";
            try
            {
                string ss = WayBillDALHelper.HttpPostData(Url, postData, Code, "application/json", null);
                result = ss;
                
            }
            catch (Exception Exp)
            {
                result = Exp.Message;
            }
            // Every call logs the response, the full request body and the URL at Info level.
            logger.Info("速鸟对接，响应结果：" + result + "参数：" + postData + "URL:" + Url);
            return result;

        }
        private static string ToMd5(string Value)
        {
            // Null or empty input gives an empty string instead of a hash.
            if (string.IsNullOrEmpty(Value)) { return string.Empty; }
            var Md5 = new MD5CryptoServiceProvider();
            var md5Buffer = Md5.ComputeHash(Encoding.UTF8.GetBytes(Value));
            string Md5Content = string.Empty;
            // Each of the 16 hash bytes becomes two uppercase hex digits (0xAB gives "AB"), and
            // the result is lowercased, giving 32 lowercase characters.
            for (int i = 0; i < md5Buffer.Length; i++)
            {
                Md5Content += md5Buffer[i].ToString("X2");
            }
            return Md5Content.ToLower();
        }
        private static string ToJson(object obj)
        {
            // Default Json.NET settings; the digest only matches if the receiver serializes the
            // same payload the same way.
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }
        /// <summary>
        /// 获取指定条件的速鸟运单
        /// </summary>
        /// <param name="SuNiaoWayBill"></param>
        /// <returns></returns>
        public static List<SuNiaoWayBillModel> QueryWayBillFromSuNiao(SuNiaoWayBillModel SuNiaoWayBill)
        {

            // Builds a WHERE clause from the filter model and queries V_SAL_WayBill; FormNO is
            // required and scopes every call to one supplier code.
            List<SuNiaoWayBillModel> lst = new List<SuNiaoWayBillModel>();
            try
            {
                string wayBillStates = WayBillStatus.Shipped;  //默认已打印
                                                               //添加仓库后，跳过这里的判断
                wayBillStates = "";
                string saler = "";
                // SalerId is copied into saler and then cleared on the caller's model, so the
                // saler is filtered only through the explicit SalerId clause below.
                if (SuNiaoWayBill != null && SuNiaoWayBill.SalerId > 0)
                {
                    saler = SuNiaoWayBill.SalerId.ToString();
                    SuNiaoWayBill.SalerId = null;
                }
                var sf = CommonFunctionHelper.GetSearchFormate<V_WayBillModel>(SuNiaoWayBill);
                var param = new DynamicParameters(SuNiaoWayBill);
                string strWhere = " 1=1 ";
                // When a primary-key field is reported, only the Id filter is used; otherwise the
                // reported query field is appended as-is.
                if (!string.IsNullOrWhiteSpace(sf.PKField))
                    strWhere += string.Format(" and a.Id=@Id");
                else if (!string.IsNullOrWhiteSpace(sf.QueryField)) strWhere += " and a." + sf.QueryField;
                if (!string.IsNullOrWhiteSpace(SuNiaoWayBill.BegEndDate))
                {
                    // Expects "<begin> - <end>"; a value without " - " yields one element and
                    // arrDate[1] throws. Both bounds are inclusive by whole days via DATEDIFF.
                    string[] arrDate = SuNiaoWayBill.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    strWhere += @" and DATEDIFF(dd,a.CreateDate,@BegDate)<=0 and DATEDIFF(dd,a.CreateDate,@EndDate)>=0 ";
                    param.Add("BegDate", arrDate[0]);
                    param.Add("EndDate", arrDate[1]);
                }
                if (!string.IsNullOrWhiteSpace(SuNiaoWayBill.Keywords))
                {
                    // Keywords match as a substring against Number, Marks, TrackNo and
                    // CustomerName.
                    strWhere += @" and (a.Number like @KeywordsLike or a.Marks like @KeywordsLike  or a.TrackNo like @KeywordsLike or a.CustomerName like @KeywordsLike) ";
                    param.Add("KeywordsLike", "%" + SuNiaoWayBill.Keywords + "%");
                }
                if (!string.IsNullOrWhiteSpace(wayBillStates))
                {
                    strWhere += string.Format(@" and a.Status in ('{0}') ", wayBillStates.Replace(",","','"));
                }
                if (!string.IsNullOrWhiteSpace(saler))
                {
                    // Rows with no saler (null or 0) are kept alongside the given saler's rows.
                    strWhere += string.Format(@" and (a.SalerId ='{0}' or isnull(a.SalerId,0)=0)", saler);
                }
                if (!string.IsNullOrWhiteSpace(saler))
                {
                    strWhere += string.Format(@" and (a.SalerId ='{0}' or isnull(a.SalerId,0)=0)", saler);
                }
                if (!string.IsNullOrWhiteSpace(SuNiaoWayBill.FormNO))
                {
                    //渠道商特殊处理：_WAIT_PUSH 待推送，_DONE_PUSH已推送
                    if (SuNiaoWayBill.FormNO.EndsWith("_WAIT_PUSH"))
                    {
                        strWhere += " and isnull(a.TrackNo,'') = '' ";
                        int sub = SuNiaoWayBill.FormNO.IndexOf("_WAIT_PUSH");
                        SuNiaoWayBill.FormNO = SuNiaoWayBill.FormNO.Substring(0, sub);
                    }
                    else if (SuNiaoWayBill.FormNO.EndsWith("_DONE_PUSH"))
                    {
                        strWhere += " and isnull(a.TrackNo,'') <> '' ";
                        int sub = SuNiaoWayBill.FormNO.IndexOf("_DONE_PUSH");
                        SuNiaoWayBill.FormNO = SuNiaoWayBill.FormNO.Substring(0, sub);
                    }

                    // The stripped FormNO is matched against the channel supplier's SupplierCode.
                    strWhere += @" and b.SupplierCode =@SupplierCodeFilter ";
                    param.Add("SupplierCodeFilter", SuNiaoWayBill.FormNO);
                }
                else
                {
                    throw new Exception("数据异常，必须传入物流商代码！");
                }

                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The joins add the port Number (sent as destinationCountry), the dimensions
                    // of the lowest-FId volume row per waybill and the customer's currency symbol;
                    // rows with zero or null weight are always excluded and results come newest Id
                    // first.
                    string sql = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId
												,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
												,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
												,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName, c.Number as PortNumber
												,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
												,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId ,b.ChannelName ChannelSupplierName  
												,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
												,SupplierCode,Account --/*PH-JNT 菲律宾空派，速鸟*/ 
                                               -- ,d.FCarrierOrderId, d.FBridgeOrderCode, d.FCarrierBillCode, d.FCarrierRemark
                                                ,FLength as Length,FWidth as Width,FHeight as Height ,PaymentStatus,PaymentMethod,State,City,Area,h.FSYSMBOL as SysmBOL
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                --left join T_BD_SuNiao d on d.FCarrierBillCode=a.TrackNo
                                                left join (select min(FId) as Vid,FWAYBILLID from T_SAL_WayBill_V group by FWAYBILLID) f on f.FWAYBILLID=a.Id
                                                left join (select FID,FLength,FWidth,FHeight from  T_SAL_WayBill_V ) e on e.FID=f.VId
                                                left join T_BD_CUStomer g on g.FId=a.CustomerId left join T_BD_CURRENCY h on h.FId=g.FCURRENCYID
                                                where  {0} and isnull(a.Weight,0)>0  order by a.Id desc;", strWhere);
                    lst = con.Query<SuNiaoWayBillModel>(sql, param).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lst;

        }

    }
    /****************************速鸟对接************End**************************/
}
