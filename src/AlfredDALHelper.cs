/*
 * Loads waybills tied to one logistics channel supplier from the local SQL Server database,
 * validates a waybill for pushing, and calls a remote shipment web API to create orders, fetch
 * label PDFs and read tracking events. QueryWayBillFromAlfred builds a dynamic WHERE clause and
 * runs it through Dapper. CheckWaybill calls it with a fixed supplier code and then loads the
 * waybill's volume lines. AlfredBatchCreateOrder calls CheckWaybill, builds the body with
 * AlfredCreateOrderData, gets a bearer token from AlfredUserAuthorization and writes the returned
 * tracking number and order id back to T_SAL_WayBill, while AlfredGetOrderLabel resends the same
 * request and hands the returned link to DownloadPDF. The endpoint URL and credentials are read
 * from configuration into static fields shared by all methods.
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
using System.Net;
using System.Text;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Alfred对应的DAL
    /// </summary>
    public class AlfredDALHelper
    {
        /// <summary>
        /// Alfred连接地址
        /// </summary>
        public static string WebApiUrl = ConfigHelper.GetConfigValue(ConfigKey.AlfredWebApiUrl);
        /// <summary>
        /// Alfred登录帐号
        /// </summary>
        public static string AlfredUser = ConfigHelper.GetConfigValue(ConfigKey.AlfredUser);
        /// <summary>
        /// 密码
        /// </summary>
        public static string AlfredPWD = ConfigHelper.GetConfigValue(ConfigKey.AlfredPWD);
        /// <summary>
        /// 公共log
        /// </summary>
        public static ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 从Alfred一个预配置的物流商从Alfred 查询运单
        /// </summary>
        /// <param name="AlfredWayBill"></param>
        /// <returns></returns>
        public static List<AlfredWayBillModel> QueryWayBillFromAlfred(AlfredWayBillModel AlfredWayBill)
        {
            // Stays empty only when the query matches no rows; every failure below ends in an
            // exception rather than an empty list.
            List<AlfredWayBillModel> result = new List<AlfredWayBillModel>();
            try
            {
                string waybillstatus = WayBillStatus.Shipped;
                // With the status string empty, the status filter further down is not added, so
                // waybills of every status are returned.
                waybillstatus = "";
                string saleId = "";

                // A positive SalerId is moved into saleId and cleared on the passed model before
                // GetSearchFormate and the Dapper parameter template read it, so the sales
                // restriction comes only from the literal clause added further down. The caller's
                // object is changed by this.
                if (AlfredWayBill != null && AlfredWayBill.SalerId > 0)
                {
                    saleId = AlfredWayBill.SalerId.ToString();
                    AlfredWayBill.SalerId = null;
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(AlfredWayBill);
                // The constant true condition lets each optional filter start with "and",
                // whichever of them are added.
                string strWhere = " 1=1 ";
                // Dapper takes the model's properties as parameters; with RemoveUnused set,
                // properties not referenced in the final SQL are dropped, so @Id or @Keywords are
                // only sent when their clause was added.
                DynamicParameters parameters = new DynamicParameters(AlfredWayBill);
                parameters.RemoveUnused = true;
                // A non-empty PKField selects a lookup by Id; otherwise a non-empty QueryField is
                // appended as is after the "a." alias.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    strWhere += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    strWhere += " and a." + searchFormateModel.QueryField;

                if (!string.IsNullOrWhiteSpace(AlfredWayBill.BegEndDate))
                {
                    // The range text must hold " - " between its two bounds; without it the split
                    // yields one element and reading datetimes[1] throws IndexOutOfRangeException,
                    // which the catch rethrows.
                    string[] datetimes = AlfredWayBill.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // DATEDIFF counts whole days, so both bounds are inclusive: a row created at
                    // any time on the end day gives a difference of zero and passes.
                    strWhere += " and DATEDIFF(dd,a.CreateDate,@BegDate)<=0 and DATEDIFF(dd,a.CreateDate,@EndDate)>=0 ";
                    parameters.Add("BegDate", datetimes[0]);
                    parameters.Add("EndDate", datetimes[1]);
                }
                if (!string.IsNullOrWhiteSpace(AlfredWayBill.Keywords))
                {
                    // The same @Keywords value is matched as a substring against number, marks,
                    // tracking number and customer name; a hit in any one column keeps the row.
                    strWhere += " and (a.Number like '%'+@Keywords+'%' or a.Marks like '%'+@Keywords+'%'  or a.TrackNo like '%'+@Keywords+'%' or a.CustomerName like '%'+@Keywords+'%') ";
                }
                if (!string.IsNullOrWhiteSpace(waybillstatus))
                {
                    strWhere += string.Format(" and a.Status in ('{0}') ", waybillstatus.Replace(",", "','"));
                }
                /* 只有业务看自已的 */
                if (!string.IsNullOrWhiteSpace(saleId))
                {
                    // Rows with no salesperson, null or 0, stay visible next to the salesperson's
                    // own rows.
                    strWhere += string.Format(" and (a.SalerId ='{0}' or isnull(a.SalerId,0)=0)", saleId);
                }
                /* 只有业务看自已的 */
                if (!string.IsNullOrWhiteSpace(saleId))
                {
                    strWhere += string.Format(" and (a.SalerId ='{0}' or isnull(a.SalerId,0)=0)", saleId);
                }
                //业务数据格式：SearchFormateModel对象中FormNO属性串为传入进来的supplierCode+"_"+是否查待推送或打包
                if (!string.IsNullOrWhiteSpace(AlfredWayBill.FormNO))
                {
                    // The suffix is cut off FormNO before use: for example "XYZ_WAIT_PUSH" keeps
                    // only rows without a tracking number and leaves "XYZ" as the supplier code,
                    // "_DONE_PUSH" keeps only rows with one, and a value without a suffix adds no
                    // tracking-number filter.
                    if (AlfredWayBill.FormNO.EndsWith("_WAIT_PUSH"))
                    {
                        strWhere += " and isnull(a.TrackNo,'') = '' ";
                        int endIndex = AlfredWayBill.FormNO.IndexOf("_WAIT_PUSH");
                        AlfredWayBill.FormNO = AlfredWayBill.FormNO.Substring(0, endIndex);
                    }
                    else if (AlfredWayBill.FormNO.EndsWith("_DONE_PUSH"))
                    {
                        strWhere += " and isnull(a.TrackNo,'') <> '' ";
                        int endIndex = AlfredWayBill.FormNO.IndexOf("_DONE_PUSH");
                        AlfredWayBill.FormNO = AlfredWayBill.FormNO.Substring(0, endIndex);
                    }

                    // The supplier code condition is added on every path that reaches the query,
                    // so each result is limited to one channel supplier.
                    strWhere += " and b.SupplierCode =@SupplierCode ";
                    parameters.Add("SupplierCode", AlfredWayBill.FormNO);
                }
                else
                {
                    // A missing supplier code aborts before any database work; the exception
                    // passes through the catch below.
                    throw new Exception("数据异常，必须传入物流商代码！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // Derived table f picks the smallest volume-line FId of each waybill and e
                    // returns that line's dimensions as Length, Width and Height; the customer's
                    // currency symbol comes through g and h. Rows are ordered newest Id first.
                    string strSql = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName,c.Number as PortNumber
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                                ,SupplierCode ,Account,OrderId ,b.ChannelName ChannelSupplierName  
                                           
                                                ,FLength as Length,FWidth as Width,FHeight as Height ,PaymentStatus,PaymentMethod,State,City,Area,h.FSYSMBOL as SysmBOL
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                --left join T_BD_SuNiao d on d.FCarrierBillCode=a.TrackNo
                                                left join (select min(FId) as Vid,FWAYBILLID from T_SAL_WayBill_V group by FWAYBILLID) f on f.FWAYBILLID=a.Id
                                                left join (select FID,FLength,FWidth,FHeight from  T_SAL_WayBill_V ) e on e.FID=f.VId
                                                left join T_BD_CUStomer g on g.FId=a.CustomerId left join T_BD_CURRENCY h on h.FId=g.FCURRENCYID
                                                where  {0} order by a.Id desc;", strWhere);
                    // Columns map onto AlfredWayBillModel by name, so the aliases in the select
                    // list must match the model's property names.
                    result = conn.Query<AlfredWayBillModel>(strSql, parameters).ToList();

                }
            }
            catch (Exception ex)
            {
                // Every exception raised above, including the validation ones, reaches the caller
                // through this rethrow.
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// 检查运单是否异常，否则报错
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <param name="IsPrint">是否推送打单</param>
        public static AlfredWayBillModel CheckWaybill(WayBillModel wayBillModel, bool IsPrint = false)
        {
            // Configuration is checked first, so nothing is queried when the remote API could not
            // be called anyway.
            if (string.IsNullOrWhiteSpace(WebApiUrl) || string.IsNullOrWhiteSpace(AlfredUser) || string.IsNullOrWhiteSpace(AlfredPWD))
            {
                throw new Exception("请先配置Alfred调用参数");
            }
            // The Id is nullable: null, zero and negative values are all rejected before any
            // query.
            if (wayBillModel == null || wayBillModel.Id == null || wayBillModel.Id <= 0)
            {
                throw new Exception("请传入需要推送的运单号");
            }
            // The fixed FormNO has no push suffix, so no tracking-number filter is added and
            // already pushed waybills are still found; a waybill outside that supplier code yields
            // null and the error below.
            AlfredWayBillModel Alfredmodel = QueryWayBillFromAlfred(new AlfredWayBillModel() { FormNO = "Alfred", Id = wayBillModel.Id }).FirstOrDefault();
            if (Alfredmodel == null)
            {
                throw new Exception(string.Format("未找到运单{0},请确认运单是否需要对接Alfred", wayBillModel.Id));
            }
            // With IsPrint set, the tracking-number and status checks are skipped, so an already
            // pushed waybill can be sent again to fetch its label; the recipient, weight and
            // volume checks still apply.
            if (!IsPrint)
            {
                if (!string.IsNullOrWhiteSpace(Alfredmodel.TrackNo))
                {
                    throw new Exception(string.Format("运单号{0}已经推送不可重复推送", wayBillModel.Id));
                }
                if (Alfredmodel.Status != WayBillStatus.WaitSip)
                {
                    throw new Exception(string.Format("待出货运单才可以推送，运单号{0}不是待出货状态", wayBillModel.Id));
                }
            }
            // Phone, consignee and address are required in both modes because
            // AlfredCreateOrderData sends them as the customer fields.
            if (string.IsNullOrWhiteSpace(Alfredmodel.Tel) || string.IsNullOrWhiteSpace(Alfredmodel.Consignees) || string.IsNullOrWhiteSpace(Alfredmodel.Address))
            {
                throw new Exception(string.Format("运单号{0}收件人信息不全，收件人名称，电话和地址不可空", wayBillModel.Id));
            }
            // Weight is sent as kg in the request body, so null and non-positive values are
            // rejected.
            if (Alfredmodel.Weight == null || Alfredmodel.Weight <= 0)
            {
                throw new Exception(string.Format("运单号{0}的重量不可空", wayBillModel.Id));
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Seq numbers the volume lines from the waybill's smallest FID: lines with FIDs
                // 40, 41 and 42 give Vid 40 and Seq 1, 2 and 3.
                string strSql = string.Format(@"select a.FID as Id,a.FWAYBILLID as WayBillId, (a.FId+1-e.Vid) as Seq, a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FUNITWEIGHT UnitWeight
                                       ,a.FGOODSNAME as GoodsName,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,FPICTURE as Picture 
                                        from T_SAL_WAYBILL_V a 
										left join (select Min(FID) Vid,FWAYBILLID from T_SAL_WAYBILL_V group by FWAYBILLID ) e on e.FWAYBILLID=a.FWAYBILLID
										where a.FWAYBILLID=@Id");
                // The volume lines are attached to the model that is returned, and a waybill
                // without any is rejected.
                Alfredmodel.VolumeCollection = conn.Query<WayBillVolumeModel>(strSql, new { Id = Alfredmodel.Id }).ToList();
                if (Alfredmodel.VolumeCollection == null || Alfredmodel.VolumeCollection.Count <= 0)
                {
                    throw new Exception(string.Format("，运单号{0}没有体积信息不可推送", wayBillModel.Id));
                }

            }
            return Alfredmodel;
        }
        /// <summary>
        /// 获取授权登录
        /// </summary>
        /// <returns></returns>
        public static string AlfredUserAuthorization()
        {
            string token = "";
            // The relative path is appended straight to WebApiUrl, so the configured URL must end
            // with a slash.
            string url = "account/user/auth";
            var data = new { username = AlfredUser, password = AlfredPWD };
            string strData;
            strData = JsonConvert.SerializeObject(data);
            string ContentType = "application/json";
            // Credentials go in a JSON body without extra headers; a new token is requested on
            // every call, as nothing here caches it.
            string str01 = CommonFun.HttpPostData(WebApiUrl + url, strData, Encoding.UTF8, ContentType, null);
            JObject result = JsonConvert.DeserializeObject<JObject>(str01);
            // The response must hold a role value that parses as a JSON array and a token value; a
            // missing key makes ToString throw NullReferenceException.
            JArray jarr = JArray.Parse(result["role"].ToString());
            token = result["token"].ToString();
            return token;

        }
        /// <summary>
        /// 批量创建订单
        /// </summary>
        /// <param name="AlfredWayBill"></param>
        public static bool AlfredBatchCreateOrder(AlfredWayBillModel AlfredWayBill)
        {
            bool result = false;

            string url = WebApiUrl + "order/shipment";
            // Only the Id of the argument is used: the model is replaced by the one reloaded and
            // validated by CheckWaybill, and any failed check throws before the remote call.
            AlfredWayBill = CheckWaybill(new WayBillModel() { Id = AlfredWayBill.Id });

            string strData = AlfredCreateOrderData(AlfredWayBill);
            string token = AlfredUserAuthorization();
            Dictionary<string, string> tokens = new Dictionary<string, string>();
            tokens.Add("Authorization", "Bearer " + token);
            string ContentType = "application/json";

            // The response is expected to hold SUCCEED, ALREADY_EXIST and BAD_PARAMETER arrays; a
            // missing key throws NullReferenceException at its ToString.
            string str01 = CommonFun.HttpPostData(url, strData, Encoding.UTF8, ContentType, tokens);
            JObject returnJson = JsonConvert.DeserializeObject<JObject>(str01);
            JArray jrarsucc = JArray.Parse(returnJson["SUCCEED"].ToString());
            JArray alreadyExist = JArray.Parse(returnJson["ALREADY_EXIST"].ToString());
            JArray jrarerr = JArray.Parse(returnJson["BAD_PARAMETER"].ToString());
            // An order the remote side already knows is handled like a fresh success, so a
            // repeated push still stores the tracking number and order id.
            if (alreadyExist != null && alreadyExist.Count > 0)
            {
                jrarsucc = alreadyExist;
            }
            if (jrarsucc != null && jrarsucc.Count > 0)
            {
                // Only the first entry is read, matching the single order that
                // AlfredCreateOrderData sends.
                JObject one = JObject.Parse(jrarsucc[0].ToString());
                string number = one["trackingNumber"].ToString();
                string orderId = one["orderId"].ToString();
                string labelUrl = one["waybillLink"].ToString();

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = "Update T_SAL_WayBill set FTrackNo=@TrackNo,FOrderId=@OrderId where FNUMBER=@Number ";
                    // The update matches FNUMBER against the waybill number. If no row
                    // matches, the method returns false without logging and without an error.
                    int i = conn.Execute(strSql, new { TrackNo = number, OrderId = orderId, Number = AlfredWayBill.Number });
                    result = i > 0;
                    if (result)
                    {
                        // The log entry stores the reloaded model, volume lines included, as
                        // serialized JSON.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = AlfredWayBill.ModifierId,
                            BillId = AlfredWayBill.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Push,
                            Contents = string.Format("Alfred推送,打包单号为{0},国际运输单号为{1}", AlfredWayBill.Number, number),
                            JsonData = JsonConvert.SerializeObject(AlfredWayBill)
                        });
                    }
                }
            }
            else
            {
                string msg = "推送失败";
                // Only the first BAD_PARAMETER entry's errorMessage is added to the exception
                // text; the request body and URL are logged before throwing.
                if (jrarerr != null && jrarerr.Count > 0)
                {
                    JObject one = JObject.Parse(jrarerr[0].ToString());
                    msg = msg + "," + one["errorMessage"].ToString();
                }
                logger.Error("对接参数：" + strData + "对接链接：" + url + "传入参数：" + JsonConvert.SerializeObject(AlfredWayBill));
                throw new Exception(msg);

            }

            // True only when the local update changed a row; remote failures surface as
            // exceptions, not as false.
            return result;
        }
        /// <summary>
        /// 获取已创建面单订单路径
        /// </summary>
        /// <param name="AlfredWayBill"></param>
        public static string AlfredGetOrderLabel(AlfredWayBillModel AlfredWayBill)
        {
            string pdfPath = "";

            string url = WebApiUrl + "order/shipment";

            // The model is used as given, without CheckWaybill, so the caller must supply Id,
            // recipient fields, weight and TrackNo, which DownloadPDF uses as a fallback file
            // name.
            string strData = AlfredCreateOrderData(AlfredWayBill);
            string token = AlfredUserAuthorization();
            Dictionary<string, string> tokens = new Dictionary<string, string>();
            tokens.Add("Authorization", "Bearer " + token);
            string ContentType = "application/json";


            // The label comes from resending the create request: only an ALREADY_EXIST answer
            // carries the link read here, so the order must have been pushed before; any other
            // answer is logged and turned into an exception.
            string str01 = CommonFun.HttpPostData(url, strData, Encoding.UTF8, ContentType, tokens);
            JObject returnJson = JsonConvert.DeserializeObject<JObject>(str01);
            JArray alreadyExist = JArray.Parse(returnJson["ALREADY_EXIST"].ToString());
            if (alreadyExist != null && alreadyExist.Count > 0)
            {
                JObject one = JObject.Parse(alreadyExist[0].ToString());
                string labelUrl = one["waybillLink"].ToString();
                pdfPath = DownloadPDF(labelUrl, AlfredWayBill);
            }
            else
            {
                logger.Error("打单失败，对接参数：" + strData + "对接链接：" + WebApiUrl + "传入参数：" + JsonConvert.SerializeObject(AlfredWayBill));
                // The message is the top-level errorDescription value; when that key is absent the
                // exception is created with a null message.
                throw new Exception(returnJson.Value<string>("errorDescription"));
            }
            return pdfPath;
        }

        /// <summary>
        /// 生成创建订单的请求数据
        /// </summary>
        /// <returns>返回订单数据JSON</returns>
        private static dynamic AlfredCreateOrderData(AlfredWayBillModel AlfredWayBill)
        {
            // Sender details come from the head company's cached record; without it no request
            // body is built.
            long HeadCompanyId = CommonCache.GetHeadCompanyId();
            V_CompanyInfoModel companyinfo = CommonCache.GetCompanyInfo(HeadCompanyId.ToString());//公司地址
            if (companyinfo == null)
            {
                throw new Exception("请配置总公司的地址信息");
            }
            // The body is a one-element array whose referenceOrderId is a fixed prefix plus the
            // waybill Id, so Id 1234 gives ALFREDTQ1234.
            var data = new[] { new {
                transportNetwork = "DELIVERY",
                referenceOrderId = "ALFREDTQ"+AlfredWayBill.Id.ToString(),
                courierType = "HOMED",
                customerPhone = AlfredWayBill.Tel,
                customerAddress = AlfredWayBill.Address,
                customerName = AlfredWayBill.Consignees,
                customerRemarks = AlfredWayBill.Remarks,
                kg = AlfredWayBill.Weight,
                senderPhone = companyinfo.Phone,
                customerPostCode = "",
                senderAddress = companyinfo.Street,
                senderName = companyinfo.ContactName
            } };
            // The result is a JSON string even though the return type is dynamic; callers pass it
            // straight to HttpPostData.
            return JsonConvert.SerializeObject(data);
        }
        /// <summary>
        /// 下载pdf标签到本机
        /// </summary>
        /// <param name="Url"></param>
        /// <returns></returns>
        public static string DownloadPDF(string Url, AlfredWayBillModel AlfredWayBill)
        {
            //存放文件的跟目录
            string sReturnFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
            //生成文件的存放路径
            string shippingLabelfilePath = string.Format(@"{0}\{1}", sReturnFilePath, ExportFilePath.ShippingLabelPath);
            logger.Info("Alfred打单地址：" + shippingLabelfilePath);
            // The label folder is created on first use.
            if (!Directory.Exists(shippingLabelfilePath))
            {
                Directory.CreateDirectory(shippingLabelfilePath);
            }
            string[] arrUrl = Url.Split("/".ToCharArray());
            string sSaveFileName = "";
            string sSaveFilePath = "";
            // The first path segment ending in .pdf, in any letter case, becomes the file name; a
            // link like .../label.pdf?x=1 has no such segment because the query string follows the
            // extension, so the tracking number is used instead.
            foreach (String item in arrUrl)
            {
                if (item.ToLower().EndsWith(".pdf"))
                {
                    sSaveFileName = item;
                    break;
                }
            }
            if (!StringUtils.HasText(sSaveFileName))
            {
                logger.Error("sSaveFileName is empty, please check return data ! Use default fileName [ " + AlfredWayBill.TrackNo + "]" + ", return JSON:" + StringUtils.JsonToString(AlfredWayBill));
                sSaveFileName = AlfredWayBill.TrackNo;
            }
            // A trailing slash is removed so the folder and file name are joined with a single
            // separator.
            if (shippingLabelfilePath.EndsWith("/"))
            {
                shippingLabelfilePath = shippingLabelfilePath.Substring(0, shippingLabelfilePath.Length - 1);
            }
            sSaveFilePath = shippingLabelfilePath + "/" + sSaveFileName + ".pdf"; //获得保存文件的路径
            try
            {
                WebClient client = new WebClient();
                client.Encoding = Encoding.UTF8;
                client.DownloadFile(Url, sSaveFilePath);
            }
            catch (Exception)
            {
                // A download failure is logged with the target path and rethrown unchanged.
                logger.Error("Save file error, sSaveFilePath:" + sSaveFilePath);
                throw;
            }

            // Only the file name is returned, relative to the label folder, not the full path.
            return sSaveFileName + ".pdf";
        }
        /// <summary>
        /// 同步国际物流Alfred轨迹
        /// </summary>
        /// <param name="TrackNo"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> QueryAlfredTrack(string TrackNo)
        {
            List<V_SupportTrackModel> result = new List<V_SupportTrackModel>();

            string url = WebApiUrl + "order/shipment";
            string token = AlfredUserAuthorization();
            Dictionary<string, string> tokens = new Dictionary<string, string>();
            tokens.Add("Authorization", "Bearer " + token);
            string ContentType = "application/json";

            // Tracking is read by a plain GET on the public tracking address, with the number in
            // the query string.
            string str01 = "https://www.alfred24.com.hk/en/tracking?trackingNumber=" + TrackNo;//物流商Webapi追踪地址
            str01 = CommonFun.HttpGetUrl(str01, Encoding.Default);
            JObject rss = JsonConvert.DeserializeObject<JObject>(str01);
            // A JSON boolean true renders as "True" through ToString, so false or any other value
            // returns an empty list.
            if (rss["result"].ToString() == "True")
            {
                // Each trace log becomes one track row; a missing field in any entry throws
                // NullReferenceException, and no list is returned.
                JArray arr = rss.Value<JArray>("traceLogs");
                for (int i = 0; i < arr.Count; i++)
                {
                    //转义处理
                    JObject jj = JsonConvert.DeserializeObject<JObject>(arr[i].ToString());//其中jsonString为json格式，可以格式化对象为子对象时
                    V_SupportTrackModel model = new V_SupportTrackModel();
                    // The status code is stored as the track name with a trailing space.
                    model.TrackName = jj["packageStatusCode"].ToString() + " ";
                    model.TrackEnName = jj["statusCodeDesc"].ToString();
                    model.Location = jj["currentCity"].ToString();
                    model.CreateDate = jj["operateTime"].ToString();
                    result.Add(model);
                }
            }
            return result;
        }
        /// <summary>
        /// Serializes a request with the locale fixed to en-US and a one-element list holding the
        /// given tracking number.
        /// </summary>
        private static string AlfredTrackOrderData(string TrackNo, string serviceType)
        {

            var data = new
            {
                //locale参数可接收值：zh-CN(中国简体),ja-JP（日文）,en-US（英文）,zh-TW（中国繁体）
                locale = "en-US",
                usertaglist = new[] { new { TrackingNo = TrackNo } }
            };
            return JsonConvert.SerializeObject(data);
        }

    }
}
