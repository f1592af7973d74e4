/*
 * Lists one supplier's waybills that are waiting to ship, pushes one waybill to the carrier's
 * label service as JSON, saves the returned base64 PDF label to disk, and fetches tracking events
 * with an XML request. Print calls InOneHourPush first and writes a file only when the returned
 * Error is "0". The push blanks the waybill's track number before calling out, then stores the
 * returned TrackingID and raises the print count. Endpoints, tracking credentials and the API key
 * are static fields read from app settings, and both HTTP calls send that key as an API-KEY
 * header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Configuration;
using System.IO;
using System.Web;
using System.Xml;
using System.Linq.Expressions;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using log4net;

namespace MIROVIA.Services.LY.DAL
{
    public class InOneHourDALHelper
    {
        /// <summary>
        /// Every static field is set from app settings before the class is first used; a missing
        /// key makes ToString throw, which surfaces as a TypeInitializationException on any later
        /// call into the class.
        /// </summary>
        public static string InOneHourPushUrl = System.Configuration.ConfigurationManager.AppSettings["InOneHourPushUrl"].ToString();//创建物流单地址
        public static string InOneHourTrajectoryUrl = System.Configuration.ConfigurationManager.AppSettings["InOneHourTrajectoryUrl"].ToString();//轨迹查询地址
        public static string user = System.Configuration.ConfigurationManager.AppSettings["user"].ToString();//轨迹查询用户
        public static string pwd = System.Configuration.ConfigurationManager.AppSettings["pwd"].ToString();//轨迹查询密码
        /// <summary>
        /// Push and tracking responses go to this logger at Error level whether the call succeeded
        /// or not.
        /// </summary>
        public static ILog logger = log4net.LogManager.GetLogger("logger");
        public static string APIKEY = System.Configuration.ConfigurationManager.AppSettings["APIKEY"].ToString();

        /// <summary>
        /// 查询物流单信息
        /// <returns></returns>
        /// </summary>
        public static List<InOneHourModel> QueryWayBillInfo(InOneHourModel inOneHourModel)
        {
            List<InOneHourModel> channelList = new List<InOneHourModel>();

            try
            {
                string filterWBstatus = WayBillStatus.Shipped;
                filterWBstatus = "";
                string salerID = "";
                // A positive SalerId is moved into salerID and cleared on the model before
                // GetSearchFormate and the Dapper query see it; the saler filter is then added to
                // the WHERE text as a literal further down.
                if (inOneHourModel != null && inOneHourModel.SalerId > 0)
                {
                    salerID = inOneHourModel.SalerId.ToString();
                    inOneHourModel.SalerId = null;
                }

                SearchFormateModel model = CommonFunctionHelper.GetSearchFormate(inOneHourModel);
                // Starting with "1=1" lets every optional filter below be appended as " and ..."
                // without checking whether a filter came before it.
                string condition = " 1=1 ";
                if (inOneHourModel.Id != null)
                {
                    condition += " and a.Id=" + inOneHourModel.Id.ToString();
                }
                if (!string.IsNullOrWhiteSpace(inOneHourModel.BegEndDate))
                {
                    // 直接用字符串中的日期判断，这样效率比较高，精确到秒无意义
                    string[] dateArray = inOneHourModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // BegEndDate is expected as "start - end". The two DATEDIFF tests keep rows
                    // whose CreateDate falls on or after the start day and on or before the end
                    // day, both days included. A value without " - " yields one element, and
                    // dateArray[1] throws IndexOutOfRangeException. Single quotes are doubled so
                    // they stay inside the SQL string literal.
                    condition += string.Format(" and DATEDIFF(dd,a.CreateDate,'{0}')<=0 and DATEDIFF(dd,a.CreateDate,'{1}')>=0 ", dateArray[0].Replace("'", "''"), dateArray[1].Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(inOneHourModel.Keywords))
                {
                    // The keyword matches as a substring in any of the number, marks, track number
                    // or customer name columns.
                    condition += string.Format(" and (a.Number like '%{0}%' or a.Marks like '%{0}%'  or a.TrackNo like '%{0}%' or a.CustomerName like '%{0}%') ", inOneHourModel.Keywords.Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(filterWBstatus))
                {
                    condition += string.Format(" and a.Status in ('{0}') ", filterWBstatus.Replace(",", "','"));
                }
                if (!string.IsNullOrWhiteSpace(salerID))
                {
                    // Rows with no saler (null or 0) are kept next to the given saler's own rows.
                    condition += string.Format(" and (a.SalerId ='{0}' or isnull(a.SalerId,0)=0)", salerID);
                }
                // "-1" turns off the print filter, "1" keeps printed rows, and any other value,
                // null included, keeps only rows with PrintCount=0.
                if (inOneHourModel.HavePrint != "-1")
                {
                    if (inOneHourModel.HavePrint == "1")
                    {
                        condition += string.Format(" and  PrintCount>0");
                    }
                    else
                    {
                        condition += string.Format(" and  PrintCount=0");
                    }
                }
                //用表单编号区分出各渠道物流单
                if (!string.IsNullOrWhiteSpace(inOneHourModel.FormNO))
                {
                    // FormNO carries a suffix that picks push state. "X_WAIT_PUSH" keeps rows with
                    // no track number, "X_DONE_PUSH" keeps rows that have one, and either way
                    // FormNO on the model is cut back to "X". A FormNO with neither suffix adds no
                    // track-number filter.
                    if (inOneHourModel.FormNO.EndsWith("_WAIT_PUSH"))
                    {
                        condition += " and isnull(a.TrackNo,'') = '' ";
                        int index = inOneHourModel.FormNO.IndexOf("_WAIT_PUSH");
                        inOneHourModel.FormNO = inOneHourModel.FormNO.Substring(0, index);
                    }
                    else if (inOneHourModel.FormNO.EndsWith("_DONE_PUSH"))
                    {
                        condition += " and isnull(a.TrackNo,'') <> '' ";
                        int index = inOneHourModel.FormNO.IndexOf("_DONE_PUSH");
                        inOneHourModel.FormNO = inOneHourModel.FormNO.Substring(0, index);
                    }
                }
                else
                {
                    // An empty FormNO stops the query before any connection is opened; the catch
                    // below rethrows the exception to the caller.
                    throw new Exception("数据异常，必须传入物流商代码！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {


                    // Besides the built filters, every result row has positive weight, a fixed
                    // waiting status and this supplier's code, and rows come newest Id first.
                    string sql = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId,ActualDeclaredValue
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,b.ChannelName ChannelSupplierName  
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                                ,SupplierCode ,Account,PrintCount,PortName
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                where  {0} and isnull(a.Weight,0)>0  and a.Status='待出货'  and supplierCode='InOneHour' order by a.Id desc;", condition);

                    // Dapper maps the selected columns by name onto InOneHourModel properties, and
                    // the ChannelName alias fills ChannelSupplierName.
                    channelList = conn.Query<InOneHourModel>(sql, inOneHourModel).ToList();

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return channelList;
        }

        /// <summary>
        /// Builds the label request for one waybill from a header query and a package query, posts
        /// it, and writes the returned tracking id back to the waybill.
        /// </summary>
        public static PrintEntity InOneHourPush(InOneHourModel inOneHourModel)
        {
            PushEntity pushEntity = new PushEntity();
            List<ParcelSizes> parcelSizesList = new List<ParcelSizes>();
            List<GoodsDescription> goodsDescriptionList = new List<GoodsDescription>();
            GoodsDescription goods = new GoodsDescription();
            // The path is appended directly, so the configured base URL needs its trailing
            // separator.
            string url = InOneHourPushUrl + "labels";
            // The column aliases match PushEntity property names, so Dapper fills the request
            // fields straight from the view.
            string sql = @"select a.id, a.Number RefNumber,Consignees CneName, Tel CneTel ,Consignees CneCTC, Address  CneAdd1,City CneCity, State CneState,Postcode CneZip, PortNumber  CneCouISO, QTY Pieces,GoodsName Description,ActualDeclaredValue DeclaredValue,WEIGHT DeadWeightKG,FACCOUNT Routing,c.Ename CneCountry from V_SAL_WayBill a left join T_BD_CHANNEL_SUPPLIER b on a.CHANNELSUPPLIERID=b.fid  left join V_BD_SupportInfo c  on  c.SupportInfoTypeId=3 and c.id=a.PortId where a.id=" + inOneHourModel.Id.ToString();
            // One row per package with quantity, dimensions and weight, keyed by the waybill id.
            string sqlPieces = @" select FQTY Qty, FLENGTH Lg,FWIDTH Wd,FHEIGHT Ht,FWEIGHT DeadWt from T_SAL_WayBill_V where FWAYBILLID=" + inOneHourModel.Id.ToString();
            decimal UnitPrice=0;
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // When the id matches no row, pushEntity is null, and the first property read
                // below throws NullReferenceException.
                pushEntity = conn.QueryFirstOrDefault<PushEntity>(sql);
                parcelSizesList = conn.Query<ParcelSizes>(sqlPieces).ToList();
                // The old track number is wiped before the outbound call. If the post or the
                // parsing throws, the waybill is left without one and appears again under the
                // _WAIT_PUSH filter.
                sql = "update T_SAL_WAYBILL set fTrackNo = '' where fid=" + inOneHourModel.Id.ToString();
                int opResult = conn.Execute(sql);
            }
            // The whole waybill is sent as a single goods line that carries its total quantity and
            // declared value.
            goods.Description = pushEntity.Description;
            goods.DescriptionCN = pushEntity.DescriptionCN;
            goods.Qty = pushEntity.Pieces;

            goods.TotalPrice = pushEntity.DeclaredValue;
            // Unit price is declared value over piece count, e.g. 100 over 4 pieces gives 25; a
            // Pieces of zero makes the division throw.
            UnitPrice = pushEntity.DeclaredValue / pushEntity.Pieces;
            goods.UnitPrice = UnitPrice;
            goodsDescriptionList.Add(goods);

            // Service type and currency are fixed here and override anything the query returned.
            pushEntity.ServiceType = "EX";
            pushEntity.DeclaredCur = "RMB";
            pushEntity.ParcelSizes = parcelSizesList;
            pushEntity.GoodsDescription = goodsDescriptionList;
           

            string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(pushEntity);

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("API-KEY", APIKEY);
            string contentType = "application/json";
            string pushResult = CommonFun.HttpPostData(url, jsonString, System.Text.Encoding.UTF8, contentType, dic);
            PrintEntity printEntity = Newtonsoft.Json.JsonConvert.DeserializeObject<PrintEntity>(pushResult);
            // GetError labels known field names in the carrier's message and returns "" when none
            // matches or the message is null; in that case the raw response body becomes the
            // message.
            printEntity.Message = GetError(printEntity.Message);
            if (printEntity.Message == "")
            {
                printEntity.Message = pushResult;
            }
            logger.Error("推送日志:" + pushResult);
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Runs whatever the response was. It stores TrackingID, or "" when it is null, and
                // treats a null print count as 0, so null becomes 1 and 2 becomes 3.
                sql = "update T_SAL_WAYBILL set fTrackNo = @TrackNo,fprintcount=case when fprintcount is null then 1 else fprintcount+1 end where fid=" + inOneHourModel.Id.ToString();
                int opResult = conn.Execute(sql, new { TrackNo = printEntity.TrackingID ?? "" });
            }

            return printEntity;

        }
        //打印
        public static PrintEntity Print(InOneHourModel inOneHourModel)
        {
            // Print depends on the push to fill TrackingID and PDFLabel; any Error other than "0",
            // null included, returns the push result without writing a file.
            PrintEntity printEntityPush = InOneHourPush(inOneHourModel);
            #region   获取文件流             
            if (printEntityPush.Error != "0")
            {
                return printEntityPush;

            }
            string filePath = "";
            string outputPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
            // Labels go under the export folder's shipping-label subfolder, which is created when
            // missing.
            string rootPath = string.Format(@"{0}\{1}", outputPath, ExportFilePath.ShippingLabelPath);//文件夹路径
            if (!System.IO.Directory.Exists(rootPath))
            { System.IO.Directory.CreateDirectory(rootPath); }
            if (rootPath.EndsWith("/"))
            { rootPath = rootPath.Substring(0, rootPath.Length - 1); }
            // The file is named after the tracking id, so a repeat push with the same id targets
            // the same path.
            filePath = rootPath + "/" + printEntityPush.TrackingID + ".pdf";
            // Restores '+' digits that arrived as spaces. Convert.FromBase64String skips
            // whitespace, so without this those digits would be dropped and the decoded bytes
            // shifted.
            string base64 = printEntityPush.PDFLabel.Replace(' ', '+');
            // 将base64字符串装换为Stream
            MemoryStream ms = new MemoryStream(Convert.FromBase64String(base64));

            //将Stream写入文件---注意文件的相对路径
            System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);

            //创建文件的二进制内容
            byte[] er = ms.ToArray();

            //写入文件
            fs.Write(er, 0, er.Length);
            fs.Close();
            // After saving, PDFLabel holds the file name rather than the base64 text, and the
            // caller builds its link from that.
            printEntityPush.PDFLabel = printEntityPush.TrackingID + ".pdf";
            return printEntityPush;
            #endregion
        }
        public static List<V_SupportTrackModel> InOneHourTrack(string TrackNO,string InsideNO)
        {
            string url = InOneHourTrajectoryUrl + "tracking";
            // The request carries the configured tracking credentials and a single AWB number.
            string xmlString = string.Format(@"<Tracks>
<Credentials>
<UserID>{0}</UserID>
<Password>{1}</Password>
</Credentials>
<AWBs>
<AWBNo>{2}</AWBNo>
</AWBs>
</Tracks>", user, pwd, TrackNO);
          

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("API-KEY", APIKEY);
            string contentType = "text/xml";
            string TrackResult = CommonFun.HttpPostData(url, xmlString, System.Text.Encoding.UTF8, contentType, dic);
            logger.Error("轨迹查询日志：" + TrackResult);
            // Parsing happens outside the try below, so malformed XML or a response with no
            // elements throws to the caller instead of returning null.
            DataTable dt = ConvertXMLToDt(TrackResult);          
            List<V_SupportTrackModel> trace = new List<V_SupportTrackModel> { };
            // Any failure while mapping rows, such as a missing column or an ActionDate shorter
            // than eight characters, returns null rather than a partial list.
            try
            {
                foreach (DataRow dr in dt.Rows)
                {
                    V_SupportTrackModel trackModel = new V_SupportTrackModel();
                    // Status and Location are joined with no separator.
                    trackModel.TrackName = dr["Status"].ToString() + dr["Location"].ToString();//轨迹信息
                    string date = dr["ActionDate"].ToString();
                    string year = date.Substring(0, 4);
                    string month = date.Substring(4, 2);
                    string day = date.Substring(6, 2);
                    // ActionDate is read as eight digits laid out year, month, day. They are
                    // rewritten as year-month-day with hyphens, followed by a space and ActionTime
                    // unchanged.
                    trackModel.CreateDate = date.Substring(0, 4) + "-" + date.Substring(4, 2) + "-" + date.Substring(6, 2) + " " + dr["ActionTime"].ToString();
                    trackModel.InsideNO = InsideNO;
                    trackModel.Number = TrackNO;
                    trace.Add(trackModel);
                }
            }
            catch (Exception)
            {
                return null;
            }
            return trace;
        }

        /// <summary>
        /// DataSet.ReadXml infers tables from the element nesting, and Tables[0] is the first table
        /// inferred, so which elements become rows depends on the shape of the response. A null
        /// XmlResolver keeps the reader from resolving external references. The reader is closed
        /// only when reading succeeds.
        /// </summary>
        public static DataTable ConvertXMLToDt(string xmlData)
        {
            StringReader stream = null;
            XmlTextReader reader = null;
            DataSet ds = new DataSet();
            stream = new StringReader(xmlData);
            reader = new XmlTextReader(stream);
            reader.XmlResolver = null;
            ds.ReadXml(reader); ;
            reader.Close();
            return ds.Tables[0];
        }

        //推送错误信息解析
        private static string GetError(string mes)
        {
            // The LastIndexOf tests act as contains checks, and only the first name found, in this
            // fixed order, is labelled. Replace labels every occurrence of that name, so a message
            // naming both CneName and CneTel gets only CneName labelled. The result is "" when no
            // listed name appears.
            mes = mes == null ? "" : mes;
            string Message = "";
            if (mes.LastIndexOf("RefNumber") > -1)
            {
                Message = mes.Replace("RefNumber", "RefNumber(客户参考号)");
            }
            else if (mes.LastIndexOf("Date") > -1)
            {
                Message = mes.Replace("Date", "Date(装运日期)");
            }
            else if (mes.LastIndexOf("CneName") > -1)
            {
                Message = mes.Replace("CneName", "CneName(收货人姓名)");
            }
            else if (mes.LastIndexOf("CneCTC") > -1)
            {
                Message = mes.Replace("CneCTC", "CneCTC(收货人联系人)");
            }
            else if (mes.LastIndexOf("CneTel") > -1)
            {
                Message = mes.Replace("CneTel", "CneTel(收货人电话)");
            }
            else if (mes.LastIndexOf("CneAdd1") > -1)
            {
                Message = mes.Replace("CneAdd1", "CneAdd1(抄送地址1)");
            }
            else if (mes.LastIndexOf("CneCity") > -1)
            {
                Message = mes.Replace("CneCity", "CneCity(中心城市)");
            }
            else if (mes.LastIndexOf("Description") > -1)
            {
                Message = mes.Replace("Description", "Description(货物描述)");
            }
            else if (mes.LastIndexOf("DescriptionCN") > -1)
            {
                Message = mes.Replace("DescriptionCN", "DescriptionCN(货物描述（中文）)");
            }
            else if (mes.LastIndexOf("CneState") > -1)
            {
                Message = mes.Replace("CneState", "CneState(收货人国家)");
            }
            else if (mes.LastIndexOf("CneZip") > -1)
            {
                Message = mes.Replace("CneZip", "CneZip(收货人邮编)");
            }
            else if (mes.LastIndexOf("CneCouISO") > -1)
            {
                Message = mes.Replace("CneCouISO", "CneCouISO(收货人国家ISO代码)");
            }
            else if (mes.LastIndexOf("CneCountry") > -1)
            {
                Message = mes.Replace("CneCountry", "CneCountry(收货人国家名称)");
            }
            else if (mes.LastIndexOf("ServiceType") > -1)
            {
                Message = mes.Replace("ServiceType", "ServiceType(服务类型)");
            }
            else if (mes.LastIndexOf("Pieces") > -1)
            {
                Message = mes.Replace("Pieces", "Pieces(件数)");
            }
            else if (mes.LastIndexOf("ParcelSizes") > -1)
            {
                Message = mes.Replace("ParcelSizes", "ParcelSizes(地块大小)");
            }
            return Message;
        }


    }
}
