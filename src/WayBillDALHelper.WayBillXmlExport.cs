/*
 * Builds export files for waybills. GenerateXml reloads the selected waybill rows and merges them
 * per customer and delivery number. It renders each merged row into an XML delivery-order data
 * packet through GetXml_WayBill, zips the files and then removes the loose copies.
 * WaybillExportbyCreateDate queries waybills by a creation-time range and hands them to an Excel
 * writer. Both methods write under the configured export folder and return only the file name, not
 * its full path.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.DAL.ToolClass;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 生成xml文件
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillModels"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static string GenerateXml(UserSession userSession, List<V_WayBillModel> wayBillModels, out string msg)
        {
            string file = "";
            // zipFileName is assigned before most of the work and is returned even when an
            // exception is caught, so a caller may get a name although no archive exists; msg is
            // the failure signal.
            string zipFileName = "";
            string res = "";
            msg = "";  // 初始化 msg 为空字符串
            // Every exception below, including the missing delivery number check, is caught and
            // turned into msg instead of propagating to the caller.
            try
            {
                // 获取配置文件
                string ExportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                // Files go into a subfolder of the configured export root; the folder is created
                // on first use because WriteAllText into a missing folder would throw.
                string exportPath = Path.Combine(ExportPath, ExportFilePath.ExportPath);
                if (!Directory.Exists(exportPath))
                {
                    Directory.CreateDirectory(exportPath);
                }
                List<string> filePaths = new List<string>();
                var currentdata = DateTime.Now;
                // Two-digit year plus month is taken once, so every XML file in one export shares
                // the same middle part of its name.
                string YearToMonth = currentdata.ToString("yyMM");
                // A millisecond timestamp keeps zip names apart between exports that run within
                // the same second.
                zipFileName = string.Format("Export_Xml_{0}_Files.zip", DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                // i numbers the grouped delivery orders from 1 and serves both as the file name
                // sequence and as the sequence passed to GetXml_WayBill.
                int i = 1;
                // Selected bills are reduced to a comma-separated id list, e.g. ids 11, 12 and 13
                // give "11,12,13", which is carried in BillId of a condition model.
                string ids = string.Join(",", wayBillModels.Select(s => s.BillId.ToLong()));

                var con = new V_WayBillModel()
                {
                    BillId = ids
                };
                // Rows are reloaded through QueryWayBill_XML instead of using the passed models,
                // and the call passes null as its first argument.
                var list = QueryWayBill_XML(null, con);

                // Check if any entries in list have a DeliveryNo that is null or empty
                var list1 = list.Where(x => string.IsNullOrEmpty(x.DeliveryNo)).ToList();
                // The whole export is refused when any reloaded row lacks a delivery number, so
                // the grouping below works only with non-empty DeliveryNo keys.
                if (list1.Any())
                {
                    throw new Exception("请导出有DO号的数据");
                }



                // 对数据进行分组和汇总
                list = list.GroupBy(m => new { m.CustomerId, m.DeliveryNo })
                                       .Select(g => new ContainerSendWayBillModel
                                       {
                                           CustomerId = Convert.ToInt32(g.Key.CustomerId),
                                           CustomerName = g.First().CustomerName,
                                           Marks = g.First().Marks,
                                           DeliveryNo = g.First().DeliveryNo,
                                           ShipToTel = g.First().ShipToTel,
                                           InsideNO = g.First().InsideNO,
                                           ShipAddress = g.First().ShipAddress,
                                           ReceveCompany = g.First().ReceveCompany,
                                           WaybillDate = g.First().WaybillDate,
                                           ShipToContact = g.First().ShipToContact,
                                           CustomerContact = g.First().CustomerContact,
                                           CustomerTel = g.First().CustomerTel,
                                           CorporateName = g.First().CorporateName,
                                           CustomerAddress = g.First().CustomerAddress,
                                           ExportDoDate = g.First().ExportDoDate,
                                           Volume = g.Sum(m => m.Volume), //汇总
                                           TotalAmount = g.Sum(m => m.TotalAmount),
                                           QTY = g.Sum(m => m.QTY),  //汇总
                                           ContainerId = g.First().ContainerId, //从出货清单传过来的托盘id串用逗号分割
                                           Ids = string.Join(",", g.Select(x => x.Id.ToString()))
                                       })
                                       .ToList();

                // Each element now stands for one customer and delivery number pair. Descriptive
                // fields come from the group's first row, Volume, TotalAmount and QTY are summed,
                // and Ids joins every row id. For example, three rows with volumes 1.2, 0.8 and
                // 2.0 become one order with volume 4.0 and Ids "11,12,13", which yields one XML
                // file.
                foreach (var item in list)
                {
                    // The name is SL_DO.<yyMM>-<sequence padded to three digits>.<marks>.xml, so i
                    // = 7 gives "007". Characters in the marks that are not allowed in file names
                    // are replaced, and a null mark leaves the last part empty.
                    file = Path.Combine(exportPath, string.Format("SL_DO.{0}-{1}.{2}.xml", YearToMonth, i.ToString().PadLeft(3, '0'), ToFileNamePart(item.Marks)));
                    // The same i feeds the document number inside GetXml_WayBill, which can also
                    // change item's DeliveryNo, ExportDoDate and Marks in place.
                    string content = GetXml_WayBill(item, i);
                    // WriteAllText replaces any existing file of the same name; the sequence
                    // number keeps names within one export distinct even when marks repeat.
                    System.IO.File.WriteAllText(file, content);
                    //编写文件
                    filePaths.Add(file);
                    i++;
                }

                // The archive is written beside the XML files, in the same export folder.
                res = Path.Combine(exportPath, zipFileName);
                // 创建压缩文件并添加文件
                logger.Info("GenerateXml,测试一下" + StringUtils.JsonToString(filePaths));
                // FileMode.Create replaces an existing archive. Both using blocks must close
                // before the loose files are deleted, so the archive is fully written first.
                using (FileStream zipStream = new FileStream(res, FileMode.Create))
                using (ZipArchive archive = new ZipArchive(zipStream, ZipArchiveMode.Create))
                {
                    // Entries use only the file name, so the archive has no folder structure.
                    foreach (var filePath in filePaths)
                    {
                        // 将文件添加到压缩文件中
                        archive.CreateEntryFromFile(filePath, Path.GetFileName(filePath));
                    }
                }

                // Deletion runs only after the archive is closed; an exception earlier leaves the
                // already written XML files in the folder.
                foreach (var filePath in filePaths)
                {
                    File.Delete(filePath); // 删除文件
                }

            }
            catch (Exception ex)
            {
                // 捕获异常并设置错误信息
                msg = ex.Message;
            }
            return zipFileName;
        }

        /// <summary>
        /// Replaces every character reported by Path.GetInvalidFileNameChars with an underscore,
        /// e.g. "A/B" becomes "A_B"; null is handed back unchanged.
        /// </summary>
        private static string ToFileNamePart(string value)
        {
            if (value == null)
            {
                return value;
            }
            char[] invalid = Path.GetInvalidFileNameChars();
            return new string(value.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// Strings are escaped with SecurityElement.Escape for use inside double-quoted XML
        /// attributes, so "A&amp;B" becomes "A&amp;amp;B" and quotes become entities. Non-string
        /// values such as numbers pass through unchanged and are formatted by string.Format using
        /// the current culture. Null stays null and renders as empty text.
        /// </summary>
        private static object ToXmlAttributeValue(object value)
        {
            string text = value as string;
            return text == null ? value : System.Security.SecurityElement.Escape(text);
        }

        /// <summary>
        /// Fills a fixed delivery-order packet template. METADATA declares the header and nested
        /// detail fields, and ROWDATA carries one header ROW with a single detail line whose
        /// quantities come from the summed volume. The model is changed in place: a missing
        /// DeliveryNo is generated, a missing ExportDoDate becomes the current time, and Marks
        /// gains a "CO-" prefix.
        /// </summary>
        public static string GetXml_WayBill(ContainerSendWayBillModel model, int i)
        {
            string docno = "DO-";

            var date = DateTime.Now;
            var doday = date.Year.ToString().Substring(2);
            var dodate = date.Month.ToString("D2");
            var yearMonth = doday + dodate;
            // Built as DO-<yyMM>-<i in three digits>, e.g. i = 12 gives the suffix "-012"; the
            // packet's DOCNO attribute is filled from DeliveryNo through args.
            docno = docno + yearMonth + "-" + i.ToString("D3");

            // Blank addresses become "----" before splitting, the same filler the template uses
            // elsewhere. Parts 0 to 3 fill the four address slots in order.
            string ShipAddress = string.IsNullOrWhiteSpace(model.ShipAddress) ? "----" : model.ShipAddress;
            var shipAddressParts = ExcelHeper.SplitAddress(ShipAddress);
            string B_ADDRESS = string.IsNullOrWhiteSpace(model.CustomerAddress) ? "----" : model.CustomerAddress;
            var customerAddressParts = ExcelHeper.SplitAddress(B_ADDRESS);
            // A delivery number is created only when missing, from the current time, the grouped
            // row ids and the container id converted to int.
            if (string.IsNullOrWhiteSpace(model.DeliveryNo))
            {
                //生成收货单
                model.DeliveryNo = ContainerDALHelper.GenerateDeliveryNumber(DateTime.Now, model.Ids, Transformation.ToInt(model.ContainerId), null);
            }
            // ExportDoDate is kept as text and placed unchanged into DOCDATE, POSTDATE and
            // TAXDATE.
            if (string.IsNullOrEmpty(model.ExportDoDate))
            {
                model.ExportDoDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            // The prefix check keeps the step repeatable without stacking prefixes: "X1" becomes
            // "CO-X1", while "CO-X1" stays as it is.
            if (!model.Marks.StartsWith("CO-"))
            {
                model.Marks = "CO-" + model.Marks;
            }
           // Position n here fills placeholder {n} in the template. {0} fills DOCNO, {1} the three
           // dates, {2} BRANCHNAME, {3} ATTENTION, {4} to {7} ADDRESS1 to ADDRESS4, {8} PHONE1 and
           // {9} DOCREF1 and DOCNOEX. {10} fills RECEIVEQTY, QTY and SQTY, {12} and {13} fill
           // DESCRIPTION3, {14} to {17} DADDRESS1 to DADDRESS4, {18} DATTENTION, {19} DPHONE1,
           // {21} COMPANYNAME and {22} CODE. Inserting an entry shifts every later placeholder.
           List<object> args = new List<object>()
            {
                model.DeliveryNo, //DO订单编号
                model.ExportDoDate, //订单配货时间
                model.Marks, //订单唛头
                model.ShipToContact,//菲律宾联系人
                customerAddressParts[0], //B方国家
                customerAddressParts[1], //B州
                customerAddressParts[2], //B城市
                customerAddressParts[3], //B地区,
                model.CustomerTel,//菲律宾电话
                model.InsideNO,//小包单号,
                model.Volume,//体积
                model.TotalAmount,//金额
                model.Marks,//唛头
                model.QTY,//件数
                shipAddressParts[0], //S方国家
                shipAddressParts[1], //S州
                shipAddressParts[2], //S城市
                shipAddressParts[3], //S地区
                model.ShipToContact,//发件人
                model.ShipToTel,//菲律宾电话
                model.ReceveCompany,//菲律宾公司
                model.CorporateName,//公司名称
                model.CustomerName
            };

            // This is a composite format string, so any literal brace added to the template must
            // be doubled. Every argument passes through ToXmlAttributeValue first, so quotes or
            // ampersands in the data arrive as entities. DESCRIPTION3 spans the source line break,
            // so its value holds the marks, a newline and then "* <QTY> CTNS".
            string str = string.Format(@"<?xml version=""1.0"" standalone=""yes""?><DATAPACKET Version=""2.0""><METADATA><FIELDS><FIELD attrname=""DOCKEY"" fieldtype=""i4"" required=""true""/><FIELD attrname=""DOCNO"" fieldtype=""string.uni"" required=""true"" WIDTH=""40""/><FIELD attrname=""DOCNOEX"" fieldtype=""string.uni"" WIDTH=""40""/><FIELD attrname=""DOCDATE"" fieldtype=""date""/><FIELD attrname=""POSTDATE"" fieldtype=""date""/><FIELD attrname=""TAXDATE"" fieldtype=""date""/><FIELD attrname=""CODE"" fieldtype=""string.uni"" WIDTH=""20""/><FIELD attrname=""COMPANYNAME"" fieldtype=""string.uni"" WIDTH=""200""/><FIELD attrname=""ADDRESS1"" fieldtype=""string.uni"" WIDTH=""120""/><FIELD attrname=""ADDRESS2"" fieldtype=""string.uni"" WIDTH=""120""/><FIELD attrname=""ADDRESS3"" fieldtype=""string.uni"" WIDTH=""120""/><FIELD attrname=""ADDRESS4"" fieldtype=""string.uni"" WIDTH=""120""/><FIELD attrname=""PHONE1"" fieldtype=""string.uni"" WIDTH=""400""/><FIELD attrname=""MOBILE"" fieldtype=""string.uni"" WIDTH=""400""/><FIELD attrname=""FAX1"" fieldtype=""string.uni"" WIDTH=""400""/><FIELD attrname=""ATTENTION"" fieldtype=""string.uni"" WIDTH=""140""/><FIELD attrname=""AREA"" fieldtype=""string.uni"" WIDTH=""20""/><FIELD attrname=""AGENT"" fieldtype=""string.uni"" WIDTH=""20""/><FIELD attrname=""PROJECT"" fieldtype=""string.uni"" WIDTH=""40""/><FIELD attrname=""TERMS"" fieldtype=""string.uni"" WIDTH=""20""/><FIELD attrname=""CURRENCYCODE"" fieldtype=""string.uni"" WIDTH=""12""/><FIELD attrname=""CURRENCYRATE"" fieldtype=""fixedFMT"" DECIMALS=""8"" WIDTH=""19""/><FIELD attrname=""SHIPPER"" fieldtype=""string.uni"" required=""true"" WIDTH=""60""/><FIELD attrname=""DESCRIPTION"" fieldtype=""string.uni"" WIDTH=""400""/><FIELD attrname=""COUNTRY"" fieldtype=""string.uni"" WIDTH=""100""/><FIELD attrname=""CANCELLED"" fieldtype=""string.uni"" WIDTH=""2""/><FIELD attrname=""DOCAMT"" fieldtype=""fixedFMT"" DECIMALS=""2"" WIDTH=""19""/><FIELD attrname=""LOCALDOCAMT"" fieldtype=""fixedFMT"" DECIMALS=""2"" WIDTH=""19""/><FIELD attrname=""D_AMOUNT"" fieldtype=""fixedFMT"" DECIMALS=""2"" WIDTH=""19""/><FIELD attrname=""VALIDITY"" fieldtype=""string.uni"" WIDTH=""400""/><FIELD attrname=""DELIVERYTERM"" fieldtype=""string.uni"" WIDTH=""400""/><FIELD attrname=""CC"" fieldtype=""string.uni"" WIDTH=""400""/><FIELD attrname=""DOCREF1"" fieldtype=""string.uni"" WIDTH=""50""/><FIELD attrname=""DOCREF2"" fieldtype=""string.uni"" WIDTH=""50""/><FIELD attrname=""DOCREF3"" fieldtype=""string.uni"" WIDTH=""50""/><FIELD attrname=""DOCREF4"" fieldtype=""string.uni"" WIDTH=""50""/><FIELD attrname=""BRANCHNAME"" fieldtype=""string.uni"" WIDTH=""200""/><FIELD attrname=""DADDRESS1"" fieldtype=""string.uni"" WIDTH=""120""/><FIELD attrname=""DADDRESS2"" fieldtype=""string.uni"" WIDTH=""120""/><FIELD attrname=""DADDRESS3"" fieldtype=""string.uni"" WIDTH=""120""/><FIELD attrname=""DADDRESS4"" fieldtype=""string.uni"" WIDTH=""120""/><FIELD attrname=""DATTENTION"" fieldtype=""string.uni"" WIDTH=""140""/><FIELD attrname=""DPHONE1"" fieldtype=""string.uni"" WIDTH=""400""/><FIELD attrname=""DMOBILE"" fieldtype=""string.uni"" WIDTH=""400""/><FIELD attrname=""DFAX1"" fieldtype=""string.uni"" WIDTH=""400""/><FIELD attrname=""TAXEXEMPTNO"" fieldtype=""string.uni"" WIDTH=""100""/><FIELD attrname=""ATTACHMENTS"" fieldtype=""bin.hex"" SUBTYPE=""Binary"" WIDTH=""8""/><FIELD attrname=""NOTE"" fieldtype=""bin.hex"" SUBTYPE=""Binary"" WIDTH=""8""/><FIELD attrname=""TRANSFERABLE"" fieldtype=""string.uni"" WIDTH=""2""/><FIELD attrname=""UPDATECOUNT"" fieldtype=""i4""/><FIELD attrname=""PRINTCOUNT"" fieldtype=""i4""/><FIELD attrname=""DOCNOSETKEY"" fieldtype=""i8"" required=""true""/><FIELD attrname=""NEXTDOCNO"" fieldtype=""string.uni"" WIDTH=""40""/><FIELD attrname=""CHANGED"" fieldtype=""string.uni"" required=""true"" WIDTH=""2""/><FIELD attrname=""sdsDocDetail"" fieldtype=""nested""><FIELDS><FIELD attrname=""DTLKEY"" fieldtype=""i4"" required=""true""/><FIELD attrname=""DOCKEY"" fieldtype=""i4"" required=""true""/><FIELD attrname=""SEQ"" fieldtype=""i4""/><FIELD attrname=""STYLEID"" fieldtype=""string.uni"" WIDTH=""10""/><FIELD attrname=""NUMBER"" fieldtype=""string.uni"" WIDTH=""10""/><FIELD attrname=""ITEMCODE"" fieldtype=""string.uni"" WIDTH=""60""/><FIELD attrname=""LOCATION"" fieldtype=""string.uni"" WIDTH=""40""/><FIELD attrname=""BATCH"" fieldtype=""string.uni"" WIDTH=""60""/><FIELD attrname=""PROJECT"" fieldtype=""string.uni"" WIDTH=""40""/><FIELD attrname=""DESCRIPTION"" fieldtype=""string.uni"" WIDTH=""400""/><FIELD attrname=""DESCRIPTION2"" fieldtype=""string.uni"" WIDTH=""400""/><FIELD attrname=""DESCRIPTION3"" fieldtype=""string.uni""  WIDTH=""100""/><FIELD attrname=""PERMITNO"" fieldtype=""string.uni"" WIDTH=""40""/><FIELD attrname=""RECEIVEQTY"" fieldtype=""fixedFMT"" DECIMALS=""4"" WIDTH=""19""/><FIELD attrname=""RETURNQTY"" fieldtype=""fixedFMT"" DECIMALS=""4"" WIDTH=""19""/><FIELD attrname=""QTY"" fieldtype=""fixedFMT"" DECIMALS=""4"" WIDTH=""19""/><FIELD attrname=""UOM"" fieldtype=""string.uni"" WIDTH=""20""/><FIELD attrname=""RATE"" fieldtype=""fixedFMT"" DECIMALS=""4"" WIDTH=""19""/><FIELD attrname=""SQTY"" fieldtype=""fixedFMT"" DECIMALS=""4"" WIDTH=""19""/><FIELD attrname=""SUOMQTY"" fieldtype=""fixedFMT"" DECIMALS=""4"" WIDTH=""19""/><FIELD attrname=""UNITPRICE"" fieldtype=""fixedFMT"" DECIMALS=""8"" WIDTH=""19""/><FIELD attrname=""DISC"" fieldtype=""string.uni"" WIDTH=""40""/><FIELD attrname=""TAX"" fieldtype=""string.uni"" WIDTH=""20""/><FIELD attrname=""TARIFF"" fieldtype=""string.uni"" WIDTH=""40""/><FIELD attrname=""TAXRATE"" fieldtype=""string.uni"" WIDTH=""40""/><FIELD attrname=""TAXAMT"" fieldtype=""fixedFMT"" DECIMALS=""2"" WIDTH=""19""/><FIELD attrname=""LOCALTAXAMT"" fieldtype=""fixedFMT"" DECIMALS=""2"" WIDTH=""19""/><FIELD attrname=""TAXINCLUSIVE"" fieldtype=""i2""/><FIELD attrname=""AMOUNT"" fieldtype=""fixedFMT"" DECIMALS=""2"" WIDTH=""19""/><FIELD attrname=""LOCALAMOUNT"" fieldtype=""fixedFMT"" DECIMALS=""2"" WIDTH=""19""/><FIELD attrname=""PRINTABLE"" fieldtype=""string.uni"" WIDTH=""2""/><FIELD attrname=""FROMDOCTYPE"" fieldtype=""string.uni"" WIDTH=""4""/><FIELD attrname=""FROMDOCKEY"" fieldtype=""i4""/><FIELD attrname=""FROMDTLKEY"" fieldtype=""i4""/><FIELD attrname=""TRANSFERABLE"" fieldtype=""string.uni"" WIDTH=""2""/><FIELD attrname=""REMARK1"" fieldtype=""string.uni"" WIDTH=""400""/><FIELD attrname=""REMARK2"" fieldtype=""string.uni"" WIDTH=""400""/><FIELD attrname=""INITIALPURCHASECOST"" fieldtype=""fixedFMT"" DECIMALS=""2"" WIDTH=""19""/><FIELD attrname=""CHANGED"" fieldtype=""string.uni"" required=""true"" WIDTH=""2""/><FIELD attrname=""sdsSerialNumber"" fieldtype=""nested""><FIELDS><FIELD attrname=""SERIALNUMBER"" fieldtype=""string.uni"" required=""true"" WIDTH=""60""/></FIELDS><PARAMS MD_SEMANTICS=""2"" LCID=""0""/></FIELD></FIELDS><PARAMS MD_SEMANTICS=""2"" LCID=""0""/></FIELD></FIELDS><PARAMS  MD_SEMANTICS=""2""  LCID=""0""><PARAM Name=""MD_FIELDLINKS"" Value=""55 1 2"" Type=""IntArray""/></PARAMS></METADATA><ROWDATA><ROW DOCKEY=""-1"" DOCNO=""{0}"" DOCDATE=""{1}"" POSTDATE=""{1}"" TAXDATE=""{1}"" CODE=""{22}"" COMPANYNAME=""{21}"" ADDRESS1=""{4}"" ADDRESS2=""{5}"" ADDRESS3=""{6}"" ADDRESS4=""{7}"" PHONE1=""{8}"" FAX1="""" ATTENTION=""{3}"" AREA=""----"" AGENT=""----"" PROJECT=""----"" TERMS=""C.B.D"" CURRENCYCODE=""----"" CURRENCYRATE=""1.0000000000"" SHIPPER=""----"" DESCRIPTION=""Delivery Order"" CANCELLED=""F"" DOCAMT="""" LOCALDOCAMT="""" D_AMOUNT=""0.00"" BRANCHNAME=""{2}"" DADDRESS1=""{14}"" DADDRESS2=""{15}"" DADDRESS3=""{16}"" DADDRESS4=""{17}"" DATTENTION=""{18}"" DPHONE1=""{19}"" DFAX1="""" TRANSFERABLE=""T"" PRINTCOUNT=""0"" DOCNOSETKEY=""0"" CHANGED=""F"" DOCREF1=""{9}"" DOCNOEX=""{9}"" MOBILE="""" DMOBILE="""" ><sdsDocDetail><ROWsdsDocDetail DTLKEY=""-1"" DOCKEY=""-1"" SEQ=""1"" ITEMCODE=""CO"" LOCATION=""----"" BATCH="""" PROJECT=""----"" DESCRIPTION=""TRANSPORT FEE"" RECEIVEQTY=""{10}"" RETURNQTY=""0.0000"" QTY=""{10}"" UOM=""CBM"" RATE=""1.0000"" SQTY=""{10}"" SUOMQTY=""0.0000"" UNITPRICE=""0"" TAX="""" TAXAMT=""0.00"" LOCALTAXAMT=""0.00"" TAXINCLUSIVE=""0"" AMOUNT=""0.00"" LOCALAMOUNT=""0"" PRINTABLE=""T"" FROMDOCTYPE="""" FROMDOCKEY="""" FROMDTLKEY="""" TRANSFERABLE=""T"" INITIALPURCHASECOST=""0.00"" CHANGED=""F"" DESCRIPTION3="" {12} 
 * {13} CTNS""><sdsSerialNumber/></ROWsdsDocDetail></sdsDocDetail></ROW></ROWDATA></DATAPACKET>",
 args.Select(ToXmlAttributeValue).ToArray());

            return str;
        }



        /// <summary>
        /// 运单导出(根据运单创建时间导出运单) -- 在之前的基础上新增运单重量
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        public static string WaybillExportbyCreateDate(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            string fileName = "";
            // A missing range is rejected before any parsing.
            if (string.IsNullOrEmpty(v_WayBillModel.BegEndDate))
            {
                throw new Exception("请选择时间");
            }

            // Expects "start - end" with spaces around the hyphen. The one-year limit is checked
            // only when both halves parse as dates, so an unparsable range skips the check.
            string[] dateRange = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.RemoveEmptyEntries);
            if (dateRange.Length == 2)
            {
                DateTime startDate, endDate;
                bool isStartDateValid = DateTime.TryParse(dateRange[0], out startDate);
                bool isEndDateValid = DateTime.TryParse(dateRange[1], out endDate);

                if (isStartDateValid && isEndDateValid)
                {
                    // The span is measured on the parsed values before the end-of-day time is
                    // added, so dates 366 days apart throw while exactly 365 days pass.
                    if ((endDate - startDate).TotalDays > 365)
                    {
                        throw new Exception("时间跨度超过一年！");
                    }
                }
            }
            // 将时间范围分割为开始时间和结束时间
            string[] parts = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.RemoveEmptyEntries);
            string startTime = "";
            string endTime = "";
            // With anything other than two parts, both bounds stay empty strings and are still
            // sent as query parameters.
            if (parts.Length == 2)
            {
                startTime = parts[0];
                // Appending 23:59:59 lets the inclusive end bound cover the whole last day when it
                // is given as a bare date, e.g. D becomes "D 23:59:59".
                endTime = parts[1] + " 23:59:59";
            }

            List<V_WayBillModel> v_WayBillModels = new List<V_WayBillModel>();
            // Dapper opens the connection on demand, and the using block disposes it before the
            // Excel work starts.
            using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string sql = @"
                        SELECT CustomerName,CustomerNumber,CreateDate,Weight,Volume,ChargeVolume,UnitPrice,TotalAmount,Freight,ShippingMethodName,Number

                        FROM V_SAL_WayBill  where CreateDate >= @StartTime AND CreateDate <= @EndTime";

                // Columns map to V_WayBillModel properties by name, so only these eleven are
                // filled, Weight among them. Both bounds are inclusive.
                v_WayBillModels = con.Query<V_WayBillModel>(sql, new { StartTime = startTime, EndTime = endTime }).ToList();
            }

            // An empty result is treated as an error rather than producing an empty workbook.
            if (v_WayBillModels.Count < 1)
            {
                throw new Exception("没有运单可以导出！");
            }
            // The workbook name uses a timestamp to the second, so two exports within the same
            // second would share a name.
            fileName = "WayBill" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
            string ExportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
            // Paths are joined with a literal backslash. The template and the output both sit
            // under the same configured export root.
            string DownloadPath = string.Format("{0}\\{1}", ExportPath, ExportFilePath.ExportPath);
            string filePath = "";
            string tempFilePath = string.Format("{0}\\{1}", ExportPath, ExportFilePath.ExportWaybillByCreateDate);
            // The helper receives the template path, the full output path and the rows. Callers
            // get only fileName back and must rebuild the location from the export folder.
            filePath = ExcelHeper.WaybillExportbyCreateDate(userSession, tempFilePath, string.Format("{0}\\{1}", DownloadPath, fileName), v_WayBillModels);

            return fileName;
        }

    }




}
