/*
 * Exports invoice rows as XML files in a zip, imports waybill fee rows from an Excel sheet, and
 * builds a receipt-order printout for one waybill. The XML export re-queries the given waybills,
 * writes one UTF-8 file for each distinct Marks value, zips them into a fixed-name archive and
 * deletes the loose files; any error is reported through msg rather than thrown. The fee import
 * checks the path and headers, cuts the sheet at its first total row, then updates each matched
 * waybill's fee row inside one transaction that is committed only after every row passes. The
 * receipt print calls GetReceiptOrderPrint, which treats Number as the waybill id, loads the
 * header and its volume lines, and then returns either the PDF's base64 or its file name.
 */
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Dapper;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.CSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.Record;
using NPOI.POIFS.Storage;
using NPOI.SS.Formula.Functions;
using NPOI.SS.Formula.PTG;
using NPOI.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Text;
using System.Timers;
using System.Web.UI.WebControls;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Comma-separated company names kept as a single string, so a reader has to split it on
        /// ',' to test membership.
        /// </summary>
        private static string PartitionCompany = "公司甲,公司乙,公司丙,公司丁,公司戊,公司己,公司庚";
        /// <summary>
        /// These static fields are read from configuration once, when the type is first
        /// initialized, so later configuration edits are not seen until the process restarts.
        /// </summary>
        public static string WebApiUrl = ConfigHelper.GetConfigValue(ConfigKey.YAMEIWebApiUrl);
        public static string YAMEIappKey = ConfigHelper.GetConfigValue(ConfigKey.YAMEIappKey);
        public static string YAMEIappToken = ConfigHelper.GetConfigValue(ConfigKey.YAMEIappToken);
        public static string YAMEI1appKey = ConfigHelper.GetConfigValue(ConfigKey.YAMEI1appKey);
        public static string YAMEI1appToken = ConfigHelper.GetConfigValue(ConfigKey.YAMEI1appToken);
        public static string YundaoWebApiUrl = ConfigHelper.GetConfigValue(ConfigKey.YunDaoWebApiUrl);
        public static string YundaoAppKey = ConfigHelper.GetConfigValue(ConfigKey.YunDaoAppKey);
        public static string YundaoAppToken = ConfigHelper.GetConfigValue(ConfigKey.YunDaoAppToken);

        /// <summary>
        ///发票导出XML
        /// </summary>
        /// <returns></returns>
        public static string GenerateXml_WayBillInvoice(UserSession userSession, List<V_WayBillModel> wayBillModels, out string msg)
        {

            // Reused for each group in the loop; after the loop it holds only the last file
            // written.
            string filePath = "";

            // Only a file name is returned to the caller, who must combine it with the export
            // folder; the same name is reused by every export.
            string zipPath = "ExportInvoice_Xml_Files.zip";
            // Full path of the zip; used only for writing it, never returned.
            string fullZipPath = "";
            // Stays empty on success; on failure it carries the exception message while the zip
            // name is still returned.
            msg = "";
            try
            {
                // 导出文件存放位置
                string exportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                // Files go under the configured export root plus the fixed export subfolder.
                string folderPath = Path.Combine(exportPath, ExportFilePath.ExportPath);
             
                // 确保ExportsFiles文件夹存在
                if (!Directory.Exists(folderPath))
                {
                    // Creating the folder first keeps the later file writes and the zip FileStream
                    // from failing on a missing directory.
                    Directory.CreateDirectory(folderPath);
                }

                 // 用来跟踪已创建的XML文件的列表
                var createdFiles = new List<string>();
                 //格式 YYMM-001
                var date = DateTime.Now;
                // Four digits, the two-digit year then the two-digit month, forming the date part
                // of each XML file name.
                var dateStr = date.ToString("yyMM");
                // 序列号从1开始
                var serialNumber = 1;

                //重新创建
                var wayBillModels2 = QueryWaybillInvoice_Exteam(null, wayBillModels).Cast<dynamic>().ToList();



                // Rows with a null Marks are dropped, so they get no XML, and Distinct compares
                // the anonymous objects by value; for example Marks A, A, B and null give two
                // groups, A and B, in the order they first appear.
                var list = wayBillModels2.Where(item => item.Marks != null? true:false).Select(item => new { Marks = item.Marks ?? string.Empty })
                                .Distinct()
                                .ToList();
                // 通过相同的订单分组  一个phi相同 生成一个xml
                foreach (var item in list)
                {
                   // 获取所有相关的发票信息
                    var ewayBills = wayBillModels2.Where(x => x.Marks == item.Marks).ToList();

                    // 创建XML文件的完整路径
                    filePath = Path.Combine(folderPath, $"SL_IV.{dateStr + "-" + serialNumber.ToString().PadLeft(3, '0')}.{ewayBills[0].Marks}.xml");


                    // 生成XML内容
                    string xmlContent = ExcelHeper.GetXml_WayBillInvoice(ewayBills, serialNumber, userSession);
                    // 使用UTF8编码写入XML文件
                    Encoding gb2312Encoding = new UTF8Encoding(false); // 这里的false表示不生成BOM
                    // Each file is named SL_IV.{yyMM}-{serial}.{Marks}.xml, with the serial padded
                    // to three digits, so the second group with Marks M1 becomes
                    // SL_IV.yyMM-002.M1.xml; a serial above 999 simply grows to four digits. The
                    // same serial is passed into the XML content, and an existing file of that
                    // name is overwritten.
                    File.WriteAllText(filePath, xmlContent, gb2312Encoding);

                    // 添加文件路径到列表
                    createdFiles.Add(filePath);
                    // 序列号递增
                    serialNumber += 1;
                }

                // 创建zip文件的路径
                fullZipPath = Path.Combine(folderPath, zipPath);

                // 创建zip文件
                using (var zipStream = new FileStream(fullZipPath, FileMode.Create))
                {
                    // The archive sits in a nested using so it is disposed, and its directory
                    // written, before the underlying stream closes; FileMode.Create truncates any
                    // earlier zip of the same name.
                    using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Create))
                    {
                        // Entry names keep only the file name; they cannot collide because each
                        // name carries its own serial.
                        foreach (var file in createdFiles)
                        {
                            // 添加文件到存档，只保留文件名作为条目名
                            archive.CreateEntryFromFile(file, Path.GetFileName(file));
                        }
                    }
                }

                //  删除之前创建的XML文件
                foreach (var file in createdFiles)
                {
                    // Cleanup runs only after the zip is closed; if anything throws earlier,
                    // control jumps to the catch and the XML files written so far stay on disk.
                    File.Delete(file);
                }

            }
            catch (Exception ex)
            {
                // The exception is swallowed here, so callers must check msg, because the zip name
                // is returned either way.
                msg = ex.Message;
            }

          
            // The name is returned even when no group had Marks, in which case the zip has no
            // entries.
            return zipPath;



        }
        /// <summary>
        /// 从excel文件中导入运单费用数据，并保结果存到数据库
        /// </summary>
        /// <param name="channelNo">包含导入文件路径的参数</param>
        public static bool ImportWaybillFee(ChannelNo channelNo)
        {
            // Set only after the commit; every failure is rethrown, so the method either returns
            // true or throws.
            bool success = false;
            string mainTable = "T_SAL_WAYBILL_FEE";

            try
            {
                // A blank path fails before any file or database access.
                if (string.IsNullOrWhiteSpace(channelNo.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }
                var importFolder = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                // The relative path is appended with no separator, so a separator is needed
                // between the folder and the relative path if the folder does not end with one.
                var filePath = $"{importFolder}{channelNo.FilePath}";

                // Both checks must pass before the workbook is opened.
                if (!IsInsideImportFolder(importFolder, filePath) || !File.Exists(filePath))
                {
                    throw new Exception("找不到上传文件!");
                }

                DataTable dt = new DataTable();

                // Fills dt through its ref parameter; the numeric arguments are passed as they
                // stand.
                ExcelHeper.ReadExcelFileFromRow(filePath, ref dt, 5, 0);

                // A null table or one with no rows stops the import before any header check.
                if (dt == null || dt.Rows.Count == 0) throw new Exception("文件内容为空!");

                //验证数据列是否有正确.
                var requiredColumns = new List<string>();
                // Header names must match these texts, ignoring case, including the full-width
                // brackets and the superscript in the volume column.
                requiredColumns.Add("运单/唛头");
                requiredColumns.Add("收费重量kg/体积（m³）");
                requiredColumns.Add("单价");
                requiredColumns.Add("其他费用");
                requiredColumns.Add("应收金额CNY");
                requiredColumns.Add("应收金额(MYR)");
                requiredColumns.Add("备注");

                var missingColumns = new List<string>();
                foreach (var columnName in requiredColumns)
                {
                    bool found = false;
                    foreach (DataColumn col in dt.Columns)
                    {
                        // The comparison ignores case, and every missing column is collected so
                        // that the error lists them all, joined by ';'.
                        if (string.Compare(col.ColumnName, columnName, true) == 0)
                        {
                            found = true;
                            break; // 列已找到，跳出内层循环
                        }
                    }
                    if (!found)
                    {
                        missingColumns.Add(columnName); // 记录未找到的列
                    }
                }

                if (missingColumns.Count > 0)
                {
                    throw new Exception($"列{string.Join(";", missingColumns)} 没有找到! ");
                }
               
                // The transaction is opened on the connection below and committed once at the end.
                IDbTransaction tran = null;

                #region 导入数据库操作


                // If anything throws before Commit, disposing the connection discards the
                // uncommitted transaction, so no row of the sheet is saved.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();

                    tran = conn.BeginTransaction();



                    #region 插入数据
                    string sql = "";
                            

                    // ① 找到第一处合计行的索引
                    DataRow[] Findrows = dt.Select("[日期] = '合计'"); // 使用方括号转义列名
                    // Removes the first row whose 日期 is '合计' and every row after it. For example,
                    // with 10 rows and the first total at index 7, rows 9, 8 and 7 are removed and
                    // 7 remain; removing from the end keeps the lower indices valid.
                    if (Findrows.Length > 0)
                    {
                        int firstIndex = dt.Rows.IndexOf(Findrows[0]);
                        // ② 从末尾往第一个合计行索引删除
                        for (int i = dt.Rows.Count - 1; i >= firstIndex; i--)
                        {
                            dt.Rows.RemoveAt(i);
                        }
                    }


                    // Each remaining row is validated, matched to a waybill and used to update its
                    // fee row within the shared transaction.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow drItem = dt.Rows[i];
                        // The cell holds either a waybill number or "number/marks".
                        var Mask =Convert.ToString(drItem["运单/唛头"]).Trim();
                        var chargeVolume = Convert.ToString(drItem["收费重量kg/体积（m³）"]);
                        var UnitPrice = Convert.ToString(drItem["单价"]).Trim();
                        var ExtrasAmount = Convert.ToString(drItem["其他费用"]);
                        var AmountCny= Convert.ToString(drItem["应收金额CNY"]);
                        var AmountMyr = Convert.ToString(drItem["应收金额(MYR)"]);
                        var Remarks = Convert.ToString(drItem["备注"]);
                        //跳过 单号空的
                        if (string.IsNullOrWhiteSpace(Mask))
                        {
                            // Rows with no waybill reference are skipped silently rather than
                            // failing the import.
                            continue;
                        }
                        //验证数据格式
                        if (string.IsNullOrWhiteSpace(UnitPrice) || StringHelper.ToDecimall(UnitPrice) <= 0)
                        {
                            // A missing or non-positive unit price aborts the whole import,
                            // including rows already updated in this run.
                            throw new Exception("导入的值单价必须大于零");
                        }
                        if (string.IsNullOrWhiteSpace(chargeVolume) || StringHelper.ToDecimall(chargeVolume) <= 0)
                        {
                            // The charge weight or volume follows the same rule as the unit price.
                            throw new Exception("导入的收费值必须大于零");
                        }

                        // "W123/M1" gives number W123 and marks M1, adding an FMARKS filter;
                        // "W123" alone matches on number only; any part after a second '/' is
                        // ignored.
                        var maskParts = Mask.Split('/');
                        var marks = "";
                        var marksWhere = "";
                        var number = maskParts[0];
                        if (maskParts.Length > 1)
                        {
                            marks = maskParts[1];
                            marksWhere = " and a.FMARKS =@Marks";
                        }

                        // The left join brings in the fee row's payment status; if several rows
                        // match, QueryFirstOrDefault takes the first.
                        sql = $"select a.FID Id,b.FPaymentStatus PaymentStatus from T_SAL_WAYBILL a left join T_SAL_WAYBILL_FEE b on a.FID=b.FWAYBILLID where a.FNUMBER =@Number {marksWhere}";

                        // Runs on the same connection and transaction as the updates.
                        V_WayBillModel wayBill = conn.QueryFirstOrDefault<V_WayBillModel>(sql, new { Number = number, Marks = marks }, tran);

                        if (wayBill == null)
                        {
                            // An unknown reference aborts the import and names the cell's value.
                            throw new Exception($"运单/唛头{Mask}未找到");
                        }
                        //更新了运费的运单才可以更新费用信息
                        if (wayBill.PaymentStatus != PaymentStatus.updatedFreight)
                        {
                            // Only waybills whose status is updatedFreight pass; since that status
                            // comes from the joined fee row, that row must exist, so the update
                            // below has a row to change.
                            throw new Exception($"运单/唛头{Mask}付款状态是{wayBill.PaymentStatus}");

                        }

                        
                        WayBillFeeDetailsModel  wayBillFee = new WayBillFeeDetailsModel();
                        wayBillFee.WayBillId = wayBill.Id;
                        // Passing the import moves the fee to TobePaid.
                        wayBillFee.PaymentStatus = PaymentStatus.TobePaid;//修改状态为代付款
                        wayBillFee.ExtrasAmount = StringHelper.ToDecimall(ExtrasAmount);
                        wayBillFee.UnitPrice =StringHelper.ToDecimall( UnitPrice);
                        wayBillFee.ChargeVolume = StringHelper.ToDecimall(chargeVolume);
                        // For example, volume 12.5 × price 3.333 = 41.6625, which Math.Round
                        // rounds to 41.66.
                        wayBillFee.Freight = Math.Round( wayBillFee.ChargeVolume.Value * wayBillFee.UnitPrice.Value,2);
                        var totalAmount = default(decimal);
                        // The CNY amount wins, then MYR, then a computed amount. Math.Round with
                        // no digits rounds to a whole number using banker's rounding, so 100.5
                        // becomes 100 and 101.5 becomes 102.
                        if (StringHelper.ToDecimall(AmountCny) > 0)
                        {
                            totalAmount = Math.Round(StringHelper.ToDecimall(AmountCny));
                        }
                        else if (StringHelper.ToDecimall(AmountMyr) > 0)
                        {
                            totalAmount = Math.Round(StringHelper.ToDecimall(AmountMyr));
                        }
                        else 
                        {
                            // ?? binds more loosely than +, so a null sum becomes 0; for example
                            // extras 10 plus freight 41.66 gives 51.66.
                            totalAmount =  wayBillFee.ExtrasAmount + wayBillFee.Freight ?? 0;//自行计算的必须计算 收费信息-运费+其他费用
                        }
                        // ActualPayment and TotalAmount always receive the same value.
                        wayBillFee.ActualPayment= Math.Round(totalAmount, 2);
                        wayBillFee.TotalAmount =   Math.Round(totalAmount, 2);


                        // Only existing fee rows are updated, matched by waybill id; nothing is
                        // inserted.
                        sql = $"update {mainTable} set FPAYMENTSTATUS=@PaymentStatus,FActualPayment=@ActualPayment,FTotalAmount=@TotalAmount,\r\n                            FUnitPrice=@UnitPrice,fChargeVolume=@ChargeVolume,FFreight=@Freight,FExtrasAmount=@ExtrasAmount\r\n                                                    where FWAYBILLID=@WayBillId ";
                        var ret = conn.Execute(sql, wayBillFee, tran);
                    }
                    // One commit covers every row, so the import is all or nothing.
                    tran.Commit();//提交
                    #endregion

                    success = true;
                }

                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }


            // Reached only after a successful commit.
            return success;


        }

        /// <summary>
        /// 打印收货单  运单海运信息UpdateSeaInfo_V2方法生成
        /// </summary>
        /// <returns></returns>
        public static string PrintReceiptOrder_WQ(UserSession userSession, V_WayBillModel model, bool isReturnBase64 = true)
        {
            // Never assigned; the path is only returned through the branches below.
            string printPath = "";
            string printPath_Base64 = "";
            
            try
            {
                // The number must be present; GetReceiptOrderPrint later also requires it to parse
                // as an id.
                if (string.IsNullOrWhiteSpace(model.Number))
                {
                    throw new Exception("请传入运单号");
                }
                //获取运单打印数据
                var data = GetReceiptOrderPrint(userSession, model);




                string exportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                // Paths are joined with a literal backslash, which assumes Windows-style paths.
                string folderPath = $@"{exportPath}\{MIROVIA.Services.LY.Model.ExportFilePath.ExportPath}";
                string AbsolutePath = $@"{exportPath}\{ExportFilePath.PrintReceiptOrderWQTemplate}";
                FileHelper.DeleteSpecialDirectoryData(folderPath, 5);
                // The Excel and PDF names share the waybill number plus a second-resolution
                // timestamp, each taken from its own DateTime.Now call.
                string newFileName =
                    data.Number +"_"+
                    $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";

                string newFileName_pdf =
                data.Number + "_" +
                $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.pdf";

                // Fills the template at AbsolutePath with the waybill data and writes the .xlsx
                // into the export folder; the PDF read below is expected under the PDF name in
                // that same folder.
                ExcelHeper.PrintReceiptOrder_WQ(userSession, AbsolutePath, $@"{folderPath}\{newFileName}", data);

                if (isReturnBase64)
                {
                    string pdfPath = Path.Combine(folderPath, newFileName_pdf);
                    // A missing PDF makes ReadAllBytes throw, and that exception is rethrown to
                    // the caller.
                    byte[] bytes_true = File.ReadAllBytes(pdfPath);
                    printPath_Base64 = Convert.ToBase64String(bytes_true);
                    return printPath_Base64;
                }
                else
                {
                    // Returns only the file name, not the path.
                    return newFileName_pdf;
                }



            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 获取收据打印信息  来自运单海运信息UpdateSeaInfo_V2方法生成
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static V_WayBillModel GetReceiptOrderPrint(UserSession userSession, V_WayBillModel wayBillModel)
        {
            try
            {
                // Number carries the waybill's FID here, not its FNUMBER.
                if (string.IsNullOrWhiteSpace(wayBillModel.Number))
                {
                    throw new Exception("请传入运单Id");
                }

                // "1001" gives id 1001, while "W1001" fails the parse and throws.
                if (!long.TryParse(wayBillModel.Number, out long id))
                {
                    throw new Exception("请传入正确的运单Id");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Left joins keep the waybill even when the customer, shipping method, creator
                    // or stock row is missing; those names then come back null.
                    string sql = $@"SELECT a.FID         AS Id,
                                  a.FNUMBER     as Number,
                                  a.FCREATEDATE as CreateDate,
                                  c.FNAME       as CustomerName,
                                  c.FNUMBER     as CustomerNumber,
                                  a.FGOODSNAME  as GoodsName,
                                  si.FNAME      as ShippingMethodName,
                                  a.FREMARKS    as Remarks,
                                  s.FNAME       as StorageName,
                                  a.FQTY        as QTY,
                                  st.FNAME      as STOCKNAME
                           FROM T_SAL_WAYBILL a
                                    left join T_BD_CUSTOMER c on c.FID = a.FCUSTOMERID
                                    left join T_BD_SUPPORTINFO si on a.FSHIPPINGMETHODID = si.FID
                                    left join T_BD_STAFF s on s.FID = a.FCREATERID
                                    left join T_BD_STOCK st on st.FID = a.FSTOCKID
                        where a.FID = @Id";


                    var dataInfoM = conn.QueryFirstOrDefault<V_WayBillModel>(sql, new { Id = id });
                    // An id with no waybill is an error rather than a null result.
                    if (dataInfoM == null)
                    {
                        throw new Exception($"没有找到对应运单");
                    }

                    sql = $@"
                          select v.FWAYBILLID     as WayBillId,
                                 v.FLENGTH        as Length,
                                 v.FWIDTH         as Width,
                                 v.FHEIGHT        as Height,
                                 v.FVOLUME        as Volume,
                                 v.FQTY           as QTY,
                                 v.FWEIGHT        as Weight,
                                 v.FUNITWEIGHT    as UNITWEIGHT,
                                 v.FREMARKS   as Remarks
                          from T_SAL_WAYBILL_V v
                          where v.FWAYBILLID = @WayBillId";

                    // The volume lines may be an empty list; they are attached to the returned
                    // model.
                    var data1 = conn.Query<WayBillVolumeModel>(sql, new { WayBillId = dataInfoM.Id }).ToList();

                    // 赋值给VolumeCollection属性
                    dataInfoM.VolumeCollection = data1;
                    return dataInfoM;
                }
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Property bag for one receivable statement line. Id is the only non-nullable key; the
        /// nullable numeric fields keep "not set" separate from zero, and HappenDate is held as
        /// text.
        /// </summary>
        internal sealed class ReceivableStatementSnapshot
        {
            public long Id { get; set; }
            public long? ExpenseTypeId { get; set; }
            public long? ChargeUnit { get; set; }
            public long? CurrencyId { get; set; }
            public long? CustomerId { get; set; }
            public decimal? UnitPrice { get; set; }
            public decimal? ChargeQuantity { get; set; }
            public decimal? Amount { get; set; }
            public long? PayType { get; set; }
            public decimal? ExchangeRate { get; set; }
            public string HappenDate { get; set; }
            public string Remarks { get; set; }
            public decimal? BaseCurrencyAmount { get; set; }
            public int? CalculateType { get; set; }
        }

    }
}
