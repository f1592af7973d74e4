/*
 * Builds order, label and tracking requests for the BestInc logistics web API and writes the
 * results back to the waybill tables. CheckWaybill loads a waybill through
 * QueryWayBillFromBestInc, validates it and attaches its package rows. BatchCreateOrder and
 * BatchGetOrderLabel then serialize it with one of the two CreateOrderData builders, sign the JSON
 * with MakeMd5Sign and the partner key, and post it as a form body. Order creation stores the
 * returned track numbers, and label retrieval downloads and merges PDFs. The three
 * QueryBestIncTrack variants post trace queries and turn each returned trace entry into a
 * V_SupportTrackModel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Dapper;
using System.Security.Cryptography;
using System.Web;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.Data;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 百世高效物流服务
    /// </summary>
    public class BestIncDALHelper
    {
        /// <summary>
        /// 百世接口地址
        /// </summary>
        public static String WebApiUrl = ConfigHelper.GetConfigValue(ConfigKey.BestIncWebApiUrl);

        /// <summary>
        /// 百世创单接口地址
        /// </summary>
        public static String CreateApiUrl = ConfigHelper.GetConfigValue(ConfigKey.BestIncCreatWebApiUrl);

        /// <summary>
        /// 百世合作伙伴id
        /// </summary>
        public static String partnerID = ConfigHelper.GetConfigValue(ConfigKey.partnerID);

        /// <summary>
        /// 百世合作伙伴Key
        /// </summary>
        public static String partnerKey = ConfigHelper.GetConfigValue(ConfigKey.partnerKey);

        /// <summary>
        /// One shared log4net logger is used by every method here to record request parameters and
        /// raw API responses.
        /// </summary>
        public static log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// Computes the request signature: the lowercase hex MD5 of the UTF-8 bytes of bizData
        /// followed directly by the key. The signature covers the raw JSON, not its URL-encoded
        /// form.
        /// </summary>
        public static String MakeMd5Sign(String bizData, string keys)
        {
            // The key is appended to the payload with no separator, so the hash covers payload and
            // key together.
            bizData = bizData + keys;
            MD5 md5 = new MD5CryptoServiceProvider();
            // MD5 always yields 16 bytes, so the returned string is always 32 hex characters long.
            byte[] hashByte = md5.ComputeHash(Encoding.UTF8.GetBytes(bizData));
            StringBuilder sb = new StringBuilder("");
            foreach (byte b in hashByte)
            {
                // "x2" pads each byte to two lowercase digits, so byte 0x0A becomes "0a" rather
                // than "a".
                sb.AppendFormat("{0:x2}", b);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 【百世高效物流服务】将运单串到百世系统
        /// </summary>
        /// <returns></returns>
        public static List<Model.BestIncWayBillModel> QueryWayBillFromBestInc(Model.BestIncWayBillModel BestIncWayBill, Model.UserSession oUserSession = null)
        {
            // Builds a dynamic WHERE clause from the filter model and returns matching
            // V_SAL_WayBill rows, newest Id first. FormNO is required and is matched against the
            // channel supplier's SupplierCode.
            var list = new List<Model.BestIncWayBillModel>();
            try
            {

                string status = Model.WayBillStatus.Shipped;
                status = "";
                string salerId = "";
                // SalerId is copied out and set to null before the model is passed to
                // GetSearchFormate and later used as the query's parameter object. The saved value
                // is applied only by the explicit clause further down.
                if (BestIncWayBill != null && BestIncWayBill.SalerId > 0)
                {
                    salerId = BestIncWayBill.SalerId.ToString();
                    BestIncWayBill.SalerId = null;
                }
                SearchFormateModel oSearchModel = CommonFunctionHelper.GetSearchFormate<Model.BestIncWayBillModel>(BestIncWayBill);
                string whereSql = " 1=1 ";
                // AllCompany is placed straight into the IN list, so it must already be a
                // comma-separated list of company ids.
                if (oUserSession != null && !string.IsNullOrWhiteSpace(oUserSession.AllCompany))
                {
                    whereSql += string.Format(" and a.CompanyId in ({0}) ", oUserSession.AllCompany);
                }
                // A primary-key filter takes priority: when PKField is set, the query binds @Id
                // from the model, and QueryField is ignored.
                if (!string.IsNullOrWhiteSpace(oSearchModel.PKField))
                {
                    whereSql += string.Format(" and a.Id=@Id");

                }
                else if (!string.IsNullOrWhiteSpace(oSearchModel.QueryField)) whereSql += " and a." + oSearchModel.QueryField;

                // BegEndDate is expected as "start - end". DATEDIFF(dd, CreateDate, start) <= 0
                // keeps rows created on or after the start day, and DATEDIFF(dd, CreateDate, end)
                // >= 0 keeps rows on or before the end day, so both ends are inclusive by day.
                if (!string.IsNullOrWhiteSpace(BestIncWayBill.BegEndDate))
                {
                    // Both halves are indexed directly, so a value without the " - " separator
                    // leaves dayred[1] out of range and throws.
                    string[] dayred = BestIncWayBill.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    whereSql += string.Format(" and DATEDIFF(dd,a.CreateDate,'{0}')<=0 and DATEDIFF(dd,a.CreateDate,'{1}')>=0 ", dayred[0].Replace("'", "''"), dayred[1].Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(BestIncWayBill.Keywords))
                {
                    // Builds a quoted IN list that matches either the waybill number or the marks.
                    // For example, "A1,B2," loses its trailing comma, becomes "A1','B2", and is
                    // wrapped to 'A1','B2'.
                    string keywords = BestIncWayBill.Keywords;
                    if (keywords.EndsWith(","))
                    {
                        keywords = keywords.Substring(0, keywords.Length - 1);
                    }
                    // Single quotes are doubled before the commas are turned into
                    // quote-comma-quote, so the quotes that are added are not doubled again.
                    keywords = keywords.Replace("'", "''");
                    keywords = keywords.Replace(",", "','");
                    keywords = "'" + keywords + "'";
                    whereSql += string.Format(" and (a.Number in({0}) or a.Marks in({0}))", keywords);
                }
                if (!string.IsNullOrWhiteSpace(status))
                {
                    whereSql += string.Format(" and a.Status in ('{0}') ", status.Replace(",", "','"));
                }
                if (!string.IsNullOrWhiteSpace(salerId))
                {
                    // A waybill with a null or zero SalerId also matches, so unassigned waybills
                    // are visible to every saler.
                    whereSql += string.Format(" and (a.SalerId ='{0}' or isnull(a.SalerId,0)=0)", salerId);
                }
                if (!string.IsNullOrWhiteSpace(salerId))
                {
                    whereSql += string.Format(" and (a.SalerId ='{0}' or isnull(a.SalerId,0)=0)", salerId);
                }
                //未推送的运单
                if (!string.IsNullOrWhiteSpace(BestIncWayBill.FormNO))
                {
                    // A FormNO suffix selects push state: "_WAIT_PUSH" keeps waybills with no
                    // TrackNo, and "_DONE_PUSH" keeps those that have one. For example,
                    // "BestInc_WAIT_PUSH" adds the empty-TrackNo filter and leaves FormNO as
                    // "BestInc".
                    if (BestIncWayBill.FormNO.EndsWith("_WAIT_PUSH"))
                    {
                        whereSql += " and isnull(a.TrackNo,'') = '' ";
                        var timeIndex = BestIncWayBill.FormNO.IndexOf("_WAIT_PUSH");
                        // The suffix must be stripped before the query runs, because @FormNO is
                        // bound from this same model property.
                        BestIncWayBill.FormNO = BestIncWayBill.FormNO.Substring(0, timeIndex);
                    }
                    else if (BestIncWayBill.FormNO.EndsWith("_DONE_PUSH"))
                    {
                        whereSql += " and isnull(a.TrackNo,'') <> '' ";

                        var timeIndex = BestIncWayBill.FormNO.IndexOf("_DONE_PUSH");
                        BestIncWayBill.FormNO = BestIncWayBill.FormNO.Substring(0, timeIndex);
                    }
                    whereSql += " and b.SupplierCode =@FormNO ";
                }
                else
                {
                    // Without a supplier code the query is refused, so callers must always set
                    // FormNO.
                    throw new Exception("数据异常，必须传入物流商代码！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The outer apply on T_SAL_WayBill_V takes the row with the smallest FID per
                    // waybill, so Length, Width and Height come from the first package row only.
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
                                                where  {0} order by a.Id desc;", whereSql);
                    // Dapper binds @Id and @FormNO by name from the model's properties; any other
                    // parameter-less filters have already been inlined into whereSql.
                    list = conn.Query<Model.BestIncWayBillModel>(strSql, BestIncWayBill).ToList();
                }

            }
            catch (Exception ex)
            {
                // Every exception is rethrown unchanged to the caller; nothing is swallowed here.
                throw ex;
            }
            return list;
        }

        /// <summary>
        /// 检查运单是否符合推送
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static BestIncWayBillModel CheckWaybill(WayBillModel wayBillModel, bool IsPrint = false)
        {
            // Precondition check shared by the push and label paths: configuration must be
            // complete, and the waybill must exist, belong to the "BestInc" supplier, and have a
            // full recipient address and at least one package row.
            if (string.IsNullOrWhiteSpace(WebApiUrl) || string.IsNullOrWhiteSpace(partnerID) || string.IsNullOrWhiteSpace(partnerKey))
            {
                throw new Exception("请先配置百世调用参数");
            }
            if (wayBillModel == null || wayBillModel.Id == null || wayBillModel.Id <= 0)
            {
                throw new Exception("请传入需要推送的运单号");
            }
            // The lookup passes no user session, so no company restriction applies. Id triggers
            // the primary-key filter only if GetSearchFormate reports it as PKField;
            // FirstOrDefault then takes the newest match.
            var BestIncWayBill = QueryWayBillFromBestInc(new BestIncWayBillModel()
            {
                FormNO = "BestInc",
                Id = wayBillModel.Id
            }).FirstOrDefault();
            if (BestIncWayBill == null)
            {
                throw new Exception(string.Format("未找到运单{0},请确认运单是否需要对接百世", wayBillModel.Id));
            }
            // Printing skips the duplicate-push and status checks, so a label can be fetched again
            // after the waybill already has a track number.
            if (!IsPrint)
            {
                if (!string.IsNullOrWhiteSpace(BestIncWayBill.TrackNo))
                {
                    throw new Exception(string.Format("运单号{0}已经推送不可重复推送", wayBillModel.Id));
                }

                string canPushStatus = "已到齐,处理中,待出货，待转大包，已转大包，已出货";
                if (!canPushStatus.Contains(BestIncWayBill.Status))
                {
                    throw new Exception(string.Format("{1}运单才可以推送，运单号{0}不是待出货状态", wayBillModel.Id, canPushStatus));
                }
            }
            // Area is not required here, which is why the callers later default it when it is
            // blank.
            if (string.IsNullOrWhiteSpace(BestIncWayBill.Consignees) || string.IsNullOrWhiteSpace(BestIncWayBill.Address)
                || string.IsNullOrWhiteSpace(BestIncWayBill.PortNumber) || string.IsNullOrWhiteSpace(BestIncWayBill.City)
                || string.IsNullOrWhiteSpace(BestIncWayBill.State) || string.IsNullOrWhiteSpace(BestIncWayBill.Postcode))
            {
                throw new Exception(string.Format("运单号{0}收件人信息不全不可推送，收件人的名称，国家，省州，城市，邮编和地址都为必填", wayBillModel.Id));
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Seq is the row's FID offset from the waybill's smallest FID, plus one. For FIDs
                // 40, 41 and 43, Seq is 1, 2 and 4, so gaps in FID carry through.
                string strSql = string.Format(@"select a.FID as Id,a.FWAYBILLID as WayBillId, (a.FId+1-e.Vid) as Seq, a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FUNITWEIGHT UnitWeight
                                       ,a.FGOODSNAME as GoodsName,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,FPICTURE as Picture 
                                        from T_SAL_WAYBILL_V a 
										left join (select Min(FID) Vid,FWAYBILLID from T_SAL_WAYBILL_V group by FWAYBILLID ) e on e.FWAYBILLID=a.FWAYBILLID
										where a.FWAYBILLID=@Id order by a.FID");
                // The package rows are attached to the returned model, and both CreateOrderData
                // builders rely on VolumeCollection being filled.
                BestIncWayBill.VolumeCollection = conn.Query<Model.WayBillVolumeModel>(strSql, new { Id = BestIncWayBill.Id }).ToList();

                if (!(BestIncWayBill.VolumeCollection != null && BestIncWayBill.VolumeCollection.Count > 0))
                {
                    throw new Exception(string.Format("，运单号{0}没有体积信息不可推送", wayBillModel.Id));
                }
            }
            return BestIncWayBill;
        }

        /// <summary>
        /// 【百世高效物流服务】批量业务推单
        /// </summary>
        /// <param name="BestIncWayBill"></param>
        /// <returns></returns>
        public static Boolean BatchCreateOrder(Model.BestIncWayBillModel BestIncWayBill, Model.UserSession userSession)
        {
            // Pushes one waybill to BestInc and stores the returned main track number on
            // T_SAL_WayBill. It returns true only if that update changed a row, and throws when
            // the API reports failure.
            Boolean iResult = false;
            var url = CreateApiUrl;
            // Only the incoming Id is used; the model is replaced by the freshly checked and
            // loaded one.
            BestIncWayBill = CheckWaybill(new WayBillModel() { Id = BestIncWayBill.Id });
            string serviceType = "KD_CREATE_WAYBILL_ORDER_PDF_NOTIFY";
            // The login company decides both the payload builder and the multi-package flag. isBGJ
            // is true only for the login company compared against here.
            var isBGJ = userSession.LoginCompany == "大管家" ? true : false;
            string bizData = "";
            if (userSession.LoginCompany == "大管家")
            {
                // Blank State, City and Area are defaulted to "Singapore" before the payload is
                // built for this login company.
                BestIncWayBill.State = String.IsNullOrWhiteSpace(BestIncWayBill.State) ? "Singapore" : BestIncWayBill.State;
                BestIncWayBill.City = String.IsNullOrWhiteSpace(BestIncWayBill.City) ? "Singapore" : BestIncWayBill.City;
                BestIncWayBill.Area = String.IsNullOrWhiteSpace(BestIncWayBill.Area) ? "Singapore" : BestIncWayBill.Area;
                // "CreateOrder" makes the builder rewrite the T_BD_KERRY sub-order rows that the
                // child track numbers are matched against below.
                bizData = BestIncCreateOrderData_DGJ(BestIncWayBill, isBGJ, "CreateOrder");
            }
            else
            {
                bizData = BestIncCreateOrderData(BestIncWayBill, isBGJ);
            }
            // The signature is computed over the unencoded JSON, and only the form field is
            // URL-encoded afterwards, so the server must decode before verifying.
            var sign = MakeMd5Sign(bizData, partnerKey);

            var sentData = string.Format("serviceType={0}&bizData=", serviceType) + HttpUtility.UrlEncode(bizData, Encoding.UTF8) + string.Format("&sign={0}&partnerID={1}", sign, partnerID);
            String _contentType = "application/x-www-form-urlencoded";
            var result = CommonFun.HttpPostData(url, sentData, Encoding.UTF8, _contentType);
            // The response is assumed to be a JSON object. A non-object body makes the cast fail,
            // and a missing "result" key makes the next check throw.
            var trackobj = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(result);


            logger.Info("百世返回：" + result);

            // A JSON boolean true renders as "True" through JToken.ToString, which is why the
            // comparison uses that capitalisation.
            if (trackobj["result"].ToString() == "True")
            {
                var trackNo = trackobj["mailNo"].ToString();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (trackobj["childMailNo"] != null && !string.IsNullOrWhiteSpace(trackobj["childMailNo"].ToString()))
                    {
                        // childMailNo is parsed twice: its text is a JSON object whose mailNo
                        // property is itself a JSON array of child track numbers.
                        var obj = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(trackobj["childMailNo"].ToString());
                        var childMailNo = (Newtonsoft.Json.Linq.JArray)Newtonsoft.Json.JsonConvert.DeserializeObject(obj["mailNo"].ToString());
                        String kerryNo = "";
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "大管家")
                        {
                            var smsql = String.Format(@"select a.FID Id ,a.FREFERENCENUMBER ReferenceNumber,FTrackingNumber TrackingNumber
                                    ,FPACKAGENUMBER PackageNumber,FSORTCODE SortCode,FLABELURL LabelUrl,
                                    a.FPACKAGEID PackageId,a.FWAYBILLID WaybillId,a.FStatus Status
                                    from T_BD_KERRY a  where FWAYBILLID=@Id order by a.FREFERENCENUMBER;");
                            var waybillSub = conn.Query<WayBillSubOrderModel>(smsql, new { Id = BestIncWayBill.Id }).ToList();
                            // Child numbers are matched to T_BD_KERRY rows by position, ordered by
                            // FREFERENCENUMBER. Updates are written only when the counts are
                            // equal; otherwise no child number is stored, but the main track
                            // number still is.
                            if (waybillSub != null && waybillSub.Count == childMailNo.Count)
                            {
                                for (var i = 0; i < childMailNo.Count; i++)
                                {
                                    // The updates are concatenated into one batch with no
                                    // separator, and quotes in each child number are doubled.
                                    kerryNo += String.Format(@"update T_BD_KERRY set FTrackingNumber='{0}' where FId ={1} and FWAYBILLID={2}", childMailNo[i].ToString().Replace("'", "''"), waybillSub[i].Id, BestIncWayBill.Id);
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(kerryNo))
                            {
                                conn.Execute(kerryNo);
                            }
                        }
                    }

                    // The main track number is written even when no child numbers are stored, and
                    // this is what later makes CheckWaybill reject a second push.
                    string strSql = @"Update T_SAL_WayBill set FTrackNo=@TrackNo where FID=@Id ";
                    int iCount = conn.Execute(strSql, new { TrackNo = trackNo, Id = BestIncWayBill.Id });
                    iResult = (iCount > 0) ? true : false;

                    //log日志

                    if (iResult)
                    {
                        // The operate log records the full waybill model as JSON next to the
                        // packing number and the track number.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = BestIncWayBill.ModifierId,
                            BillId = BestIncWayBill.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Push,
                            Contents = string.Format("百世推送,打包单号为{0},国际运输单号为{1}", BestIncWayBill.Number, trackNo),
                            JsonData = JsonConvert.SerializeObject(BestIncWayBill),
                        });
                    }
                }
            }
            else
            {
                logger.Error("推单失败，返回Json：" + result);
                logger.Error("对接参数：" + sentData + "对接链接：" + url + "传入参数：" + JsonConvert.SerializeObject(BestIncWayBill));
                // The API's errorDescription becomes the exception message, after the raw response
                // and request are logged.
                throw new Exception(trackobj.Value<string>("errorDescription"));
            }


            return iResult;
        }

        /// <summary>
        /// 【百世高效物流服务】获取运单标签
        /// </summary>
        /// <param name="BestIncWayBill"></param>
        /// <returns></returns>
        public static String BatchGetOrderLabel(Model.BestIncWayBillModel BestIncWayBill, Model.UserSession userSession)
        {
            // Requests the label PDF for one waybill and returns a file name, or an empty string
            // when the response holds neither pdfStream nor pdfStreamList.
            String outputStr = "";
            // IsPrint true lets waybills that already have a track number through.
            BestIncWayBill = CheckWaybill(new WayBillModel() { Id = BestIncWayBill.Id }, true);
            string serviceType = "KD_CREATE_WAYBILL_ORDER_PDF_NOTIFY";
            var isBGJ = userSession.LoginCompany == "大管家" ? true : false;
            string bizData = "";
            if (userSession.LoginCompany == "大管家")
            {
                BestIncWayBill.State = String.IsNullOrWhiteSpace(BestIncWayBill.State) ? "Singapore" : BestIncWayBill.State;
                BestIncWayBill.City = String.IsNullOrWhiteSpace(BestIncWayBill.City) ? "Singapore" : BestIncWayBill.City;
                BestIncWayBill.Area = String.IsNullOrWhiteSpace(BestIncWayBill.Area) ? "Singapore" : BestIncWayBill.Area;
                // "GetLabel" keeps the builder from touching T_BD_KERRY, so the sub-order rows
                // written at push time stay intact.
                bizData = BestIncCreateOrderData_DGJ(BestIncWayBill, isBGJ, "GetLabel");
            }
            else
            {
                bizData = BestIncCreateOrderData(BestIncWayBill, isBGJ);
            }
            var sign = MakeMd5Sign(bizData, partnerKey);

            var sentData = string.Format("serviceType={0}&bizData=", serviceType) + HttpUtility.UrlEncode(bizData, Encoding.UTF8) + string.Format("&sign={0}&partnerID={1}", sign, partnerID);
            String _contentType = "application/x-www-form-urlencoded";
            // The same create service type is used as for the push; the label is read from the PDF
            // fields of its response.
            var result = CommonFun.HttpPostData(CreateApiUrl, sentData, Encoding.UTF8, _contentType);
            var trackobj = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(result);
            if (trackobj["result"].ToString() == "True")
            {
                logger.Info("打单成功，对接参数：" + sentData + "对接链接：" + WebApiUrl + "传入参数：" + JsonConvert.SerializeObject(BestIncWayBill));
                // A single pdfStream is saved under the waybill Id as its name, and whatever
                // DownloadPDF returns is passed back unchanged.
                if (trackobj["pdfStream"] != null && !string.IsNullOrWhiteSpace(trackobj["pdfStream"].ToString()))
                {
                    string input = trackobj["pdfStream"].ToString();
                    outputStr = itextPDFHelper.DownloadPDF(input, BestIncWayBill.Id.ToString());

                }
                else if (trackobj["pdfStreamList"] != null && !string.IsNullOrWhiteSpace(trackobj["pdfStreamList"].ToString()))
                {
                    var pdfstreamlist = (Newtonsoft.Json.Linq.JArray)Newtonsoft.Json.JsonConvert.DeserializeObject(trackobj["pdfStreamList"].ToString());
                    var ZQLabelPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    // Per-package labels are saved and merged under the ExportFilePath setting, in
                    // its ShippingLable subfolder.
                    var ZQLabelFindPath = string.Format("{0}\\{1}", ZQLabelPath, "ShippingLable");
                    int lableIndex = 0;
                    List<string> files = new List<string>();
                    foreach (var p in pdfstreamlist)
                    {
                        var labelUrl = (string)p;
                        lableIndex = lableIndex + 1;
                        // Each label is named after the packing number plus a 1-based index, so a
                        // waybill with three labels produces the names Number1, Number2 and
                        // Number3.
                        var outputorderPDF = itextPDFHelper.DownloadPDF(labelUrl, BestIncWayBill.Number + lableIndex.ToString());
                        // The file list keeps the response order, which becomes the page order of
                        // the merged PDF.
                        files.Add(string.Format("{0}\\{1}", ZQLabelFindPath, outputorderPDF));
                    }
                    var outfile = string.Format("{0}\\{1}", ZQLabelFindPath, BestIncWayBill.Number + ".pdf");
                    if (files != null && files.Count > 0) { iTextSharpPdfMerge(files, outfile); }

                    // Only the bare file name Number.pdf is returned, not the folder.
                    outputStr = BestIncWayBill.Number + ".pdf";
                    //更新运单状态为处理中
                    using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // The status moves to InProcess only when it is currently Arrived, so
                        // repeat calls or waybills in other states leave the status unchanged.
                        var strSql = string.Format(@"Update T_SAL_WayBill set FSTATUS='{0}' where FID='{1}'and FSTATUS='{2}' ",
                                      WayBillStatus.InProcess, BestIncWayBill.Id.ToString(), WayBillStatus.Arrived);
                        var count = conn.Execute(strSql);
                        bool result19 = (count > 0) ? true : false;
                        string logcontents = "";
                        // The operate log is written only when the status actually changed.
                        if (result19)
                        {
                            logcontents = BestIncWayBill.Id.ToString() + "状态从已到齐修改为处理中";
                            CommonDALHelper.WriteOperateLog(new OperationLogModel
                            {
                                UserId = userSession.UserId,
                                BillId = BestIncWayBill.Id,
                                TableName = DBTableName.WAYBILL,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = OperationLogType.Push,
                                Contents = string.Format("百世打单,单号为{0}。{1}", BestIncWayBill.Number, logcontents),
                                JsonData = JsonConvert.SerializeObject(BestIncWayBill),
                            });
                        }
                    }
                }

            }
            else
            {
                logger.Error("打单失败，对接参数：" + sentData + "对接链接：" + CreateApiUrl + "传入参数：" + JsonConvert.SerializeObject(BestIncWayBill));
                logger.Error("打单失败，返回Json：" + result);
                throw new Exception(trackobj.Value<string>("errorDescription"));
            }


            return outputStr;
        }

        /// <summary>
        /// itextSharp合并PDF
        /// </summary>
        /// <param name="inFiles"></param>
        /// <param name="outFile"></param>
        /// <returns></returns>
        public static Boolean iTextSharpPdfMerge(List<String> inFiles, string outFile)
        {
            // Concatenates every page of the input PDFs into outFile, in list order. The file is
            // created or overwritten, and true is returned once the copy has finished without an
            // exception.
            Boolean result = false;
            try
            {
                using (var ms = new FileStream(outFile, FileMode.Create))
                {
                    using (var document = new iTextSharp.text.Document())
                    {
                        using (var pdf = new iTextSharp.text.pdf.PdfCopy(document, ms))
                        {
                            // The document must be opened after PdfCopy is attached to the stream
                            // and before any page is added.
                            document.Open();
                            inFiles.ForEach(file =>
                            {
                                var reader = new iTextSharp.text.pdf.PdfReader(file);
                                // iTextSharp numbers pages from 1, hence i + 1. A file with 3
                                // pages imports pages 1, 2 and 3.
                                for (int i = 0; i < reader.NumberOfPages; i++)
                                {
                                    iTextSharp.text.pdf.PdfImportedPage page = pdf.GetImportedPage(reader, i + 1);
                                    pdf.AddPage(page);
                                }
                                // FreeReader flushes the imported pages of this reader into the
                                // output so it can be closed before the next file is read.
                                pdf.FreeReader(reader);
                                reader.Close();
                            });
                        }
                        // Reaching this point means every input file was copied; any failure above
                        // is rethrown to the caller.
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Serializes the order request with the head company's address as sender and the waybill's
        /// recipient. It returns a JSON string, even though the return type is declared as dynamic.
        /// </summary>
        private static dynamic BestIncCreateOrderData(Model.BestIncWayBillModel BestIncWayBill, Boolean IsMultiple)
        {
            var companyId = CommonCache.GetHeadCompanyId();
            var stock = CommonCache.GetCompanyInfo(companyId.ToString());
            if (stock == null)
            {
                throw new Exception("请配置总公司的地址信息");
            }
            // By default one goods item carries the waybill's GoodsName, and the piece count is
            // "1".
            string outGoodsVolume = "1";
            List<object> outGoods = new List<object>();
            outGoods.Add(new
            {
                goodsName = BestIncWayBill.GoodsName,
            });
            // In multi-package mode there is one goods item per package row, with its own size and
            // weight, and the piece count becomes the number of rows.
            if (IsMultiple)
            {
                outGoodsVolume = BestIncWayBill.VolumeCollection.Count.ToString();
                List<object> outMGoods = new List<object>();
                for (int i = 0; i < BestIncWayBill.VolumeCollection.Count; i++)
                {
                    var item = BestIncWayBill.VolumeCollection[i];
                    //如果未填写运单子单的产品描述则传入第一个子单的产品描述
                    var goodsName = (i == 0 && string.IsNullOrWhiteSpace(item.GoodsName) ? BestIncWayBill.GoodsName : item.GoodsName);
                    outMGoods.Add(new
                    {
                        goodsName = goodsName,
                        goodsVolume = item.QTY,
                        weight = item.Weight,
                        length = item.Length,
                        width = item.Width,
                        height = item.Height,

                    });
                }
                outGoods = outMGoods;
            }

            // Most fields are fixed placeholders, such as empty strings or "0". Only the order
            // number, sender, receiver, goods, piece count and remark carry data.
            var data = new
            {
                outCompanyCode = "", //订单扩展服务类型
                txLogisticID = BestIncWayBill.Number, //客户订单号 打包单号
                cpCode = "", //百世快递小件产品类型
                custKeyword = "", //中转信息
                orderFlag = "1", //下单方式 1:EDI起单, 其他数值:先揽件后起单
                sender = "",
                logisticServiceCode = "", //运输方式 1(陆地), 2(海运), 3(空运) sptCompName240  oceanAddFlag头程 
                takeWaybillCode = "", //指定运单号
                length = "", //包裹长度 需转换为厘米单位
                width = "", //包裹宽度 需转换为厘米单位
                height = "", //包裹高度 需转换为厘米单位
                weight = "0", //包裹重量(默认千克) 需转换为千克
                weightUnit = "0", //重量单位 0:千克, 1:磅
                declaredCurrCode = "0", //申报货币类型=人民币 目前仅支持人民币
                declaredValue = "0", //总申报价值 最后转换成人民币
                requestTime = "", //请求时间
                senderCode = "", //始发中转代码
                declaredIssueDate = "", //寄件日期
                sendStartTime = "", //预计发件时间
                sendEndTime = "", //预计发件时间
                baseSender = new
                {
                    contactName = stock.ContactName, //人名
                    postCode = stock.PostCode, //邮编
                    phone = stock.Phone, //手机
                    provinceName = stock.State,//省份
                    cityCode = stock.City, //城市code
                    address = stock.Street, //详细地址
                    districtName = "", //区
                    countryName = stock.CountryName, //国家名
                },
                //收件人信息
                receiver = new
                {
                    contactName = BestIncWayBill.Consignees, //人名
                    postCode = BestIncWayBill.Postcode, //邮编
                    phone = BestIncWayBill.Tel,//手机
                    provinceName = BestIncWayBill.State, //省份
                    cityCode = BestIncWayBill.City, //收件区
                    address = BestIncWayBill.Address, //详细地址
                    districtName = "", //区
                    countryName = "", //国家
                },
                goodsItems = new
                {
                    items = outGoods,
                },
                orderServiceDefaultValue = "0", //是否金额保价 (0:否,1:是) 目前一定传0
                goodsVolume = outGoodsVolume, //商品件数
                remark = BestIncWayBill.Remarks, //备注
            };

            return JsonConvert.SerializeObject(data);
        }

        /// <summary>
        /// Builds the same request shape for the other login company, using that company's own
        /// stock address. In multi-package mode, with "CreateOrder", it also rebuilds the
        /// T_BD_KERRY sub-order rows used to match child track numbers.
        /// </summary>
        private static dynamic BestIncCreateOrderData_DGJ(Model.BestIncWayBillModel BestIncWayBill, Boolean IsMultiple, String operationType)
        {
            StockModel stockModel = new StockModel();
            stockModel.ForbidStatus = "0";
            stockModel.CompanyId = BestIncWayBill.CompanyId;
            // Takes the first stock row that QueryStock returns for the waybill's company with
            // ForbidStatus "0"; an empty result throws here.
            stockModel = BaseDataDALHelper.QueryStock(stockModel)[0];

            string addr = stockModel.Address;
            string Pattern = "\\{.*?\\}";
            string newstr = "";
            // The lazy pattern removes each brace-delimited segment separately. For example, "Blk
            // 1 {a} St {b}" becomes "Blk 1  St ", and the text between the two segments is kept.
            stockModel.Address = Regex.Replace(addr, Pattern, newstr);
            string outGoodsVolume = "1";
            List<object> outGoods = new List<object>();
            outGoods.Add(new
            {
                goodsName = BestIncWayBill.GoodsName,
            });
            if (IsMultiple)
            {
                // Here the piece count is the waybill's own QTY, not the number of package rows.
                outGoodsVolume = BestIncWayBill.QTY.ToString();
                List<object> outMGoods = new List<object>();
                var WayBillSubOrderList = new List<WayBillSubOrderModel>();
                var addNumber = 0;
                for (int i = 0; i < BestIncWayBill.VolumeCollection.Count; i++)
                {
                    var item = BestIncWayBill.VolumeCollection[i];
                    //如果未填写运单子单的产品描述则传入第一个子单的产品描述
                    var goodsName = (i == 0 && string.IsNullOrWhiteSpace(item.GoodsName) ? BestIncWayBill.GoodsName : item.GoodsName);

                    //定制大管家
                    if (item.QTY > 1)
                    {
                        for (var qtyIndex = 0; qtyIndex < item.QTY; qtyIndex++)
                        {
                            addNumber++;
                            outMGoods.Add(new
                            {
                                goodsName = goodsName,
                                goodsVolume = 1,
                                weight = item.Weight,
                                length = item.Length,
                                width = item.Width,
                                height = item.Height
                            });
                            WayBillSubOrderList.Add(new WayBillSubOrderModel()
                            {
                                WaybillId = BestIncWayBill.Id,
                                ReferenceNumber = BestIncWayBill.Id.ToString() + "_" + addNumber.ToString(),
                                PackageId = item.Id,
                            });
                        }
                    }
                    else
                    {
                        outMGoods.Add(new
                        {
                            goodsName = goodsName,
                            goodsVolume = item.QTY,
                            weight = item.Weight,
                            length = item.Length,
                            width = item.Width,
                            height = item.Height
                        });
                        addNumber++;
                        WayBillSubOrderList.Add(new WayBillSubOrderModel()
                        {
                            WaybillId = BestIncWayBill.Id,
                            ReferenceNumber = BestIncWayBill.Id.ToString() + "_" + addNumber.ToString(),
                            PackageId = item.Id,
                        });
                    }

                }
                outGoods = outMGoods;
                // Sub-order rows are rewritten only when pushing, never for a label request.
                if (operationType == "CreateOrder")
                {

                    using (SqlConnection conn1 = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        IDbTransaction tran1 = null;
                        if (conn1.State == ConnectionState.Closed) conn1.Open();
                        // The check, delete and insert share one transaction, so a throw before
                        // Commit leaves the existing rows as they were once the connection is
                        // disposed.
                        tran1 = conn1.BeginTransaction();

                        var smsql = String.Format(@"select FWAYBILLID WaybillId,FTRACKINGNUMBER TrackingNumber from T_BD_KERRY 
                            where isnull( FTRACKINGNUMBER,'')<>'' and FWAYBILLID=@Id");
                        var result = conn1.Query<WayBillSubOrderModel>(smsql, new { Id = BestIncWayBill.Id }, tran1).ToList();
                        // Any row that already holds a tracking number means this waybill was
                        // pushed before, and the request is refused.
                        if (result != null && result.Count > 0)
                        {
                            throw new Exception(String.Format("运单{0}已推送，请勿重复推送", BestIncWayBill.Number));
                        }
                        smsql = String.Format(@"delete T_BD_KERRY where FWAYBILLID=@Id;");
                        conn1.Execute(smsql, new { Id = BestIncWayBill.Id }, tran1);
                        smsql = String.Format(@"insert T_BD_KERRY (FWAYBILLID,FREFERENCENUMBER,FPACKAGEID) values(@WaybillId,@ReferenceNumber,@PackageId);");
                        // Dapper runs the insert once for each element of WayBillSubOrderList,
                        // giving one row per goods item in item order.
                        conn1.Execute(smsql, WayBillSubOrderList, tran1);
                        tran1.Commit();
                    }
                }
            }
            var data = new
            {
                outCompanyCode = "", //订单扩展服务类型
                txLogisticID = BestIncWayBill.Number, //客户订单号 打包单号
                cpCode = "", //百世快递小件产品类型
                custKeyword = "", //中转信息
                orderFlag = "1", //下单方式 1:EDI起单, 其他数值:先揽件后起单
                sender = "",
                logisticServiceCode = "", //运输方式 1(陆地), 2(海运), 3(空运) sptCompName240  oceanAddFlag头程 
                takeWaybillCode = "", //指定运单号
                length = "", //包裹长度 需转换为厘米单位
                width = "", //包裹宽度 需转换为厘米单位
                height = "", //包裹高度 需转换为厘米单位
                weight = "0", //包裹重量(默认千克) 需转换为千克
                weightUnit = "0", //重量单位 0:千克, 1:磅
                declaredCurrCode = "0", //申报货币类型=人民币 目前仅支持人民币
                declaredValue = "0", //总申报价值 最后转换成人民币
                requestTime = "", //请求时间
                senderCode = "", //始发中转代码
                declaredIssueDate = "", //寄件日期
                sendStartTime = "", //预计发件时间
                sendEndTime = "", //预计发件时间
                baseSender = new
                {
                    contactName = stockModel.Contact, //人名
                    postCode = stockModel.PostCode, //邮编
                    phone = stockModel.Phone, //手机
                    provinceName = stockModel.State,//省份
                    cityCode = stockModel.City, //城市code
                    address = stockModel.Address.Replace("?", "").Replace("(", "").Replace(")", ""), //详细地址
                    districtName = "", //区
                    countryName = stockModel.CountryName, //国家名
                },
                //收件人信息
                receiver = new
                {
                    contactName = BestIncWayBill.Consignees, //人名
                    postCode = BestIncWayBill.Postcode, //邮编
                    phone = BestIncWayBill.Tel,//手机
                    provinceName = BestIncWayBill.State, //省份
                    cityCode = BestIncWayBill.City, //收件区
                    address = BestIncWayBill.Address, //详细地址
                    districtName = "", //区
                    countryName = "", //国家
                },
                goodsItems = new
                {
                    items = outGoods,
                },
                orderServiceDefaultValue = "0", //是否金额保价 (0:否,1:是) 目前一定传0
                goodsVolume = outGoodsVolume, //商品件数
                remark = BestIncWayBill.Remarks, //备注
            };

            return JsonConvert.SerializeObject(data);
        }


        /// <summary>
        /// 查询百世物流跟踪
        /// </summary>
        /// <param name="TrackNo"></param>
        /// <returns></returns>
        public static List<Model.V_SupportTrackModel> QueryBestIncTrack(string TrackNo)
        {
            // Posts a KD_TRACE_QUERY for one track number and maps each traceLogs entry to one
            // track record. A non-"True" result yields an empty list.
            String _contentType = "application/x-www-form-urlencoded";
            var serviceTypeKD = "KD_TRACE_QUERY";
            var trackList = new List<V_SupportTrackModel>();

            var bizDataKD = BestIncTrackOrderData(TrackNo);
            var signKD = MakeMd5Sign(bizDataKD, partnerKey);
            // Unlike the create calls, bizData is not URL-encoded here, so the JSON is sent as raw
            // form text.
            var sentDataKD = string.Format("serviceType={0}&bizData=", serviceTypeKD) + bizDataKD + string.Format("&sign={0}&partnerID={1}", signKD, partnerID);
            var resultKD = CommonFun.HttpPostData(WebApiUrl, sentDataKD, Encoding.UTF8, _contentType);
            var trackobjKD = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(resultKD);
            if (trackobjKD["result"].ToString() == "True")
            {
                var jArray = trackobjKD.Value<Newtonsoft.Json.Linq.JArray>("traceLogs");
                for (int i = 0; i < jArray.Count(); i++)
                {
                    // Each trace entry is serialized and parsed again into a JObject before its
                    // fields are read.
                    var jobj = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(jArray[i].ToString());
                    var track = new MIROVIA.Services.LY.Model.V_SupportTrackModel();
                    // A space is appended to the status code; a missing field makes ToString throw
                    // on null.
                    track.TrackName = jobj["packageStatusCode"].ToString() + " ";
                    track.TrackEnName = jobj["statusCodeDesc"].ToString();
                    track.Location = jobj["currentCity"].ToString();
                    track.CreateDate = jobj["operateTime"].ToString();
                    trackList.Add(track);
                }
            }
            return trackList;
        }

        /// <summary>
        /// Same request as QueryBestIncTrack, but reads a nested response in which each traceLogs
        /// entry holds a traces object with a trace array; every inner entry becomes one record.
        /// </summary>
        public static List<Model.V_SupportTrackModel> QueryBestIncTrack_XH(string TrackNo)
        {
            logger.Info("进入百世查询");
            String _contentType = "application/x-www-form-urlencoded";
            var serviceTypeKD = "KD_TRACE_QUERY";
            var trackList = new List<V_SupportTrackModel>();

            var bizDataKD = BestIncTrackOrderData(TrackNo);
            var signKD = MakeMd5Sign(bizDataKD, partnerKey);
            var sentDataKD = string.Format("serviceType={0}&bizData=", serviceTypeKD) + bizDataKD + string.Format("&sign={0}&partnerID={1}", signKD, partnerID);
            var resultKD = CommonFun.HttpPostData(WebApiUrl, sentDataKD, Encoding.UTF8, _contentType);
            // The raw response string is serialized again before logging, so it is logged as a
            // quoted JSON string.
            logger.Info("进入百世查询结果" + JsonConvert.SerializeObject(resultKD));
            var trackobjKD = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(resultKD);

            if (trackobjKD["result"].ToString() == "True")
            {
                var jArray = trackobjKD.Value<Newtonsoft.Json.Linq.JArray>("traceLogs");
                for (int i = 0; i < jArray.Count(); i++)
                {
                    var jobj = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(jArray[i].ToString());
                    var jobj1 = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(jobj["traces"].ToString());
                    var jArray1 = jobj1.Value<Newtonsoft.Json.Linq.JArray>("trace");
                    for (int j = 0; j < jArray1.Count(); j++)
                    {
                        var jobj2 = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(jArray1[j].ToString());
                        var track = new V_SupportTrackModel();
                        // The remark becomes TrackName, and currentCity fills both TrackEnName and
                        // Location.
                        track.TrackName = jobj2["remark"].ToString() + " ";
                        track.TrackEnName = jobj2["currentCity"].ToString();
                        track.Location = jobj2["currentCity"].ToString();
                        // operateTime is taken as milliseconds since the Unix epoch in UTC and
                        // shown in server local time. For example, a value of 1500 adds 1.5
                        // seconds to the epoch before the conversion.
                        var timestamp = StringHelper.ToLong(jobj2["operateTime"]);
                        var startTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        var dataTime = startTime.AddMilliseconds(timestamp);
                        var dataTimeLocal = dataTime.ToLocalTime();
                        track.CreateDate = dataTimeLocal.ToString("yyyy-MM-dd HH:mm:ss");
                        trackList.Add(track);
                    }
                }
            }
            return trackList;
        }


        /// <summary>
        /// Trace query for the other login company. It uses the KD_TRACE_QUERY_GW service and a
        /// configurable endpoint, and reads traceLogs[i].traces.trace[j], one record per inner
        /// entry.
        /// </summary>
        public static List<Model.V_SupportTrackModel> QueryBestIncTrack_DGJ(string TrackNo)
        {
            String _contentType = "application/x-www-form-urlencoded";
            var serviceTypeKD = "KD_TRACE_QUERY_GW";
            var trackList = new List<Model.V_SupportTrackModel>();

            var bizDataKD = BestIncTrackOrderData_DGJ(TrackNo);
            var signKD = MakeMd5Sign(bizDataKD, partnerKey);
            var sentDataKD = string.Format("serviceType={0}&bizData=", serviceTypeKD) + bizDataKD + string.Format("&sign={0}&partnerID={1}", signKD, partnerID);
            // The BestIncDGJApiUrl setting overrides the built-in endpoint when it is not blank.
            var dgjApiUrl = ConfigHelper.GetConfigValue("BestIncDGJApiUrl");
            if (string.IsNullOrWhiteSpace(dgjApiUrl)) dgjApiUrl = "http://sgp-seaedi.800best.com/query/api/process";
            var resultKD = CommonFun.HttpPostData(dgjApiUrl, sentDataKD, Encoding.UTF8, _contentType);
            var trackobjKD = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(resultKD);
            if (trackobjKD["result"].ToString() == "True")
            {
                var jArray = trackobjKD.Value<Newtonsoft.Json.Linq.JArray>("traceLogs");
                for (int i = 0; i < jArray.Count(); i++)
                {
                    var jobj = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(jArray[i]["traces"].ToString());
                    var jArray1 = jobj.Value<Newtonsoft.Json.Linq.JArray>("trace");
                    for (int j = 0; j < jArray1.Count(); j++)
                    {
                        var track = new MIROVIA.Services.LY.Model.V_SupportTrackModel();
                        var jobj1 = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(jArray1[j].ToString());
                        // Location is not set in this variant; only the Chinese and English status
                        // text and the time are filled.
                        track.TrackName = jobj1["cnName"].ToString() + " ";
                        track.TrackEnName = jobj1["statusCodeDesc"].ToString();
                        // Milliseconds are divided by 1000 and cast to int seconds before the
                        // conversion, so sub-second precision is dropped.
                        var time1 = (int)(Convert.ToInt64(jobj1["operateTime"].ToString()) / 1000);
                        track.CreateDate = TrackDALHelper.ConvertTimeStampToDateTime(time1).ToString("yyyy-MM-dd HH:mm:ss");
                        trackList.Add(track);
                    }
                }
            }
            return trackList;
        }
        /// <summary>
        /// Produces {"locale":"en-US","billCodes":{"code":[{"billCode":"&lt;TrackNo&gt;"}]}}, a
        /// single-element code array of objects.
        /// </summary>
        private static string BestIncTrackOrderData(string TrackNo)
        {
            var data = new
            {
                locale = "en-US",
                billCodes = new { code = new[] { new { billCode = TrackNo } } },
            };
            return JsonConvert.SerializeObject(data);
        }

        /// <summary>
        /// Produces the flatter form used by the _DGJ query,
        /// {"locale":"en-US","billCodes":{"code":["&lt;TrackNo&gt;"]}}, where code is an array of
        /// plain strings.
        /// </summary>
        private static string BestIncTrackOrderData_DGJ(string TrackNo)
        {
            var data = new
            {
                locale = "en-US",
                billCodes = new { code = new[] { TrackNo } },
            };
            return JsonConvert.SerializeObject(data);
        }


    }
}
