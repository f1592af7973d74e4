/*
 * Fills Aspose.Cells spreadsheet templates with waybill and container data and saves each result
 * as an .xlsx beside the requested export path. Each method opens its template, writes values at
 * fixed positions and returns the saved path, which is the export path with its extension text
 * swapped for .xlsx. The list methods build an untyped DataTable whose column order matches the
 * template's columns and import it without headers at a fixed start cell, and most of them then
 * write totals into fixed cells. The methods share no state; each works only on its own workbook.
 * The bill-of-lading method also downloads an optional logo over HTTP and places it on a sheet per
 * waybill.
 */
using Aspose.Cells;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        #region 入库清单模板
        /// <summary>
        /// Writes one stock-list row per waybill starting at A2 and ends with a totals row. A
        /// waybill with several volume entries spreads over several rows: with three entries, the
        /// first entry's dimensions go on the waybill's own row, and the other two each get a row
        /// with only the number, marks and dimensions, so that waybill takes three rows.
        /// </summary>
        public static string PrintStockList_HFML(UserSession userSession, string TemplatePath, string ExportPath, List<V_WayBillModel> lstWaybill)
        {
            string OutFilePath = "";
            // Holds the index of the last waybill fully processed, so after a failure the failing
            // waybill is the next one; it stays empty if the first one fails.
            string RowNumber = "";
            try
            {
                // The template at TemplatePath must exist; only its first worksheet receives
                // output.
                Workbook designer = new Workbook(TemplatePath);
                Worksheet worksheet = designer.Worksheets[0];
                DataTable ds = new DataTable();

                // Column order here is the column order on the sheet, because ImportDataTable
                // places columns left to right from A; moving a column here shifts it in the
                // output.
                ds.Columns.Add("do", typeof(string));
                ds.Columns.Add("Marks", typeof(string));
                ds.Columns.Add("GoodsName", typeof(string));
                ds.Columns.Add("QTY", typeof(string));
                ds.Columns.Add("Volume", typeof(string));
                ds.Columns.Add("Weight", typeof(string));

                ds.Columns.Add("StorageDate", typeof(string));
                ds.Columns.Add("ExpressNo", typeof(string));
                ds.Columns.Add("Remarks", typeof(string));
                ds.Columns.Add("Length_V", typeof(string));
                ds.Columns.Add("Width_V", typeof(string));
                ds.Columns.Add("Height_V", typeof(string));
                ds.Columns.Add("QTY_V", typeof(string));
                ds.Columns.Add("Volume_V", typeof(string));
                ds.Columns.Add("Weight_V", typeof(string));

                int TolQTY = 0;
                decimal TolWeight = 0;
                decimal TolVolume = 0;

                int RowIndex = 0;
                for (int i = 0; i < lstWaybill.Count; i++)
                {
                    V_WayBillModel item = lstWaybill[i];

                    DataRow dr = ds.NewRow();
                    RowIndex++;
                    dr["do"] = item.Number;
                    dr["Marks"] = item.Marks;
                    // StorageDate must have at least 10 characters, or Substring throws and the
                    // whole export fails; only the first 10 are kept.
                    dr["StorageDate"] = item.StorageDate.Substring(0, 10);
                    dr["GoodsName"] = item.GoodsName;
                    dr["QTY"] = item.QTY;
                    // The "0.#" format keeps at most one decimal and rounds the rest: 12.34
                    // becomes "12.3", 5 becomes "5", and null becomes "0".
                    dr["Volume"] = item.Volume == null ? "0" : Convert.ToDecimal(item.Volume).ToString("0.#");
                    dr["Weight"] = item.Weight == null ? "0" : Convert.ToDecimal(item.Weight).ToString("0.#");
                    dr["Remarks"] = item.Remarks;
                    dr["ExpressNo"] = item.DELIVERYEXPRESSNO;
                    // In both branches the main row is added exactly once and before any detail
                    // rows, so detail rows always follow their waybill's row.
                    if (item.VolumeCollection != null && item.VolumeCollection.Count > 0)
                    {
                        for (int j = 0; j < item.VolumeCollection.Count; j++)
                        {
                            WayBillVolumeModel volume = item.VolumeCollection[j];
                            if (j == 0)
                            {
                                dr["Length_V"] = volume.Length == null ? "0" : Convert.ToDecimal(volume.Length).ToString("0.#");
                                dr["Width_V"] = volume.Width == null ? "0" : Convert.ToDecimal(volume.Width).ToString("0.#");
                                dr["Height_V"] = volume.Height == null ? "0" : Convert.ToDecimal(volume.Height).ToString("0.#");
                                dr["QTY_V"] = volume.QTY == null ? "0" : Convert.ToDecimal(volume.QTY).ToString("0.#");
                                dr["Volume_V"] = volume.Volume == null ? "0" : Convert.ToDecimal(volume.Volume).ToString("0.#");
                                dr["Weight_V"] = volume.Weight == null ? "0" : Convert.ToDecimal(volume.Weight).ToString("0.#");
                                ds.Rows.Add(dr);
                            }
                            else
                            {
                                // Detail rows repeat only the number and marks, leaving goods,
                                // quantity, weight, date and remarks empty, so those values are
                                // not listed twice.
                                DataRow drDetail = ds.NewRow();
                                RowIndex++;
                                drDetail["do"] = item.Number;
                                drDetail["Marks"] = item.Marks;
                                drDetail["Length_V"] = volume.Length == null ? "0" : Convert.ToDecimal(volume.Length).ToString("0.#");
                                drDetail["Width_V"] = volume.Width == null ? "0" : Convert.ToDecimal(volume.Width).ToString("0.#");
                                drDetail["Height_V"] = volume.Height == null ? "0" : Convert.ToDecimal(volume.Height).ToString("0.#");
                                drDetail["QTY_V"] = volume.QTY == null ? "0" : Convert.ToDecimal(volume.QTY).ToString("0.#");
                                drDetail["Volume_V"] = volume.Volume == null ? "0" : Convert.ToDecimal(volume.Volume).ToString("0.#");
                                drDetail["Weight_V"] = volume.Weight == null ? "0" : Convert.ToDecimal(volume.Weight).ToString("0.#");
                                ds.Rows.Add(drDetail);
                            }
                        }
                    }
                    else
                    {
                        ds.Rows.Add(dr);
                    }

                    // Totals use the raw waybill values, not the one-decimal strings written to
                    // the rows, and volume entries add nothing to them, so a total can differ from
                    // the sum of the displayed figures.
                    TolQTY += Convert.ToInt32(item.QTY);
                    TolVolume += Convert.ToDecimal(item.Volume);
                    TolWeight += Convert.ToDecimal(item.Weight);
                    RowNumber = i.ToString();
                }

                // The totals row fills only QTY, Volume and Weight; the decimals are stored with
                // default string conversion, not in the "0.#" form used above.
                DataRow drTol = ds.NewRow();
                drTol["QTY"] = TolQTY;
                drTol["Volume"] = TolVolume;
                drTol["Weight"] = TolWeight;
                ds.Rows.Add(drTol);

                // false writes no header row, so the template's own first row stays and data
                // begins on row 2.
                worksheet.Cells.ImportDataTable(ds, false, "A2");
                string fileName = Path.GetFileName(ExportPath);
                string FileEx = Path.GetExtension(ExportPath);
                // For example, out/list.xls becomes out/list.xlsx; Save chooses the file format
                // from that extension.
                OutFilePath = ExportPath.Replace(FileEx, ".xlsx");
                designer.Save(OutFilePath);
            }
            catch (Exception ex)
            {
                string _RowNumber = RowNumber;
                throw ex;
            }

            return OutFilePath;
        }
        #endregion

        #region 入库清单模板

        /// <summary>
        /// Writes one row per waybill from A3 with marks, figures, goods name and remarks, then
        /// puts the totals in the row just below the data. Null quantity, volume or weight count as
        /// zero in the totals, while the row cells take the raw values.
        /// </summary>
        public static string PrintStockList_XH(UserSession userSession, string TemplatePath, string ExportPath, List<V_WayBillModel> lstWaybill)
        {
            string OutFilePath = "";
            string RowNumber = "";
            try
            {

                Workbook designer = new Workbook(TemplatePath);
                Worksheet worksheet = designer.Worksheets[0];
                DataTable ds = new DataTable();


                // This order puts QTY, Volume and Weight in column indices 1 to 3, which the
                // totals below write to.
                ds.Columns.Add("Marks", typeof(string));
                ds.Columns.Add("QTY", typeof(string));
                ds.Columns.Add("Volume", typeof(string));
                ds.Columns.Add("Weight", typeof(string));
                ds.Columns.Add("GoodsName", typeof(string));
                ds.Columns.Add("Remarks", typeof(string));


                int TolQTY = 0;
                decimal TolWeight = 0;
                decimal TolVolume = 0;

                for (int i = 0; i < lstWaybill.Count; i++)
                {
                    V_WayBillModel item = lstWaybill[i];

                    DataRow dr = ds.NewRow();
                    dr["Marks"] = item.Marks;
                    dr["GoodsName"] = item.GoodsName;
                    dr["QTY"] = item.QTY;
                    dr["Volume"] = item.Volume;
                    dr["Weight"] = item.Weight;
                    dr["Remarks"] = item.Remarks;
                    TolQTY += item.QTY == null ? 0 : Convert.ToInt32(item.QTY);
                    TolVolume += item.Volume == null ? 0 : Convert.ToDecimal(item.Volume);
                    TolWeight += item.Weight == null ? 0 : Convert.ToDecimal(item.Weight);
                    ds.Rows.Add(dr);
                }
                int count = lstWaybill.Count;
                worksheet.Cells.ImportDataTable(ds, false, "A3");
                // Data occupies zero-based rows 2 to count+1, so row 2+count is the first row
                // after it. With 3 waybills the totals go to row index 5, which is Excel row 6.
                worksheet.Cells[2 + count, 1].PutValue(TolQTY);
                worksheet.Cells[2 + count, 3].PutValue(TolWeight);
                worksheet.Cells[2 + count, 2].PutValue(TolVolume);

                string fileName = Path.GetFileName(ExportPath);
                string FileEx = Path.GetExtension(ExportPath);
                OutFilePath = ExportPath.Replace(FileEx, ".xlsx");
                designer.Save(OutFilePath);
            }
            catch (Exception ex)
            {
                string _RowNumber = RowNumber;
                throw ex;
            }

            return OutFilePath;
        }
        #endregion

        #region 入库清单模板
        /// <summary>
        /// Writes one numbered row per waybill from A2, with its number, inside number, marks,
        /// goods, figures, phone, remarks and full storage date, then writes the quantity, volume
        /// and weight totals below.
        /// </summary>
        public static string PrintStockList_LT(UserSession userSession, string TemplatePath, string ExportPath, List<V_WayBillModel> lstWaybill)
        {
            string OutFilePath = "";
            string RowNumber = "";
            try
            {

                Workbook designer = new Workbook(TemplatePath);
                Worksheet worksheet = designer.Worksheets[0];
                DataTable ds = new DataTable();
                ds.Columns.Add("No", typeof(string));
                ds.Columns.Add("Number", typeof(string));
                ds.Columns.Add("InsideNO", typeof(string));
                ds.Columns.Add("Marks", typeof(string));
                ds.Columns.Add("GoodsName", typeof(string));
                ds.Columns.Add("QTY", typeof(string));
                ds.Columns.Add("Volume", typeof(string));
                ds.Columns.Add("Weight", typeof(string));
                ds.Columns.Add("Tel", typeof(string));
                ds.Columns.Add("Remarks", typeof(string));
                ds.Columns.Add("StorageDate", typeof(string));

                int TolQTY = 0;
                decimal TolWeight = 0;
                decimal TolVolume = 0;

                for (int i = 0; i < lstWaybill.Count; i++)
                {
                    V_WayBillModel item = lstWaybill[i];

                    DataRow dr = ds.NewRow();
                    // Sequence numbers start at 1 and follow list order, independent of the
                    // waybill's own number.
                    dr["No"] = (i + 1);
                    dr["Number"] = item.Number;
                    dr["InsideNO"] = item.InsideNO;
                    dr["Marks"] = item.Marks;
                    dr["GoodsName"] = item.GoodsName;
                    dr["QTY"] = item.QTY;
                    dr["Volume"] = item.Volume;
                    dr["Weight"] = item.Weight;
                    dr["Tel"] = item.Tel;
                    dr["Remarks"] = item.Remarks;
                    dr["StorageDate"] = item.StorageDate;
                    TolQTY += item.QTY == null ? 0 : Convert.ToInt32(item.QTY);
                    TolVolume += item.Volume == null ? 0 : Convert.ToDecimal(item.Volume);
                    TolWeight += item.Weight == null ? 0 : Convert.ToDecimal(item.Weight);
                    ds.Rows.Add(dr);
                }
                int count = lstWaybill.Count;
                worksheet.Cells.ImportDataTable(ds, false, "A2");
                // Data fills row indices 1 to count, and the totals go to index count+2, one row
                // below the row after the data. With 3 waybills the data fills indices 1 to 3 and
                // the totals land on index 5. Columns 5, 6 and 7 are QTY, Volume and Weight in the
                // table order.
                worksheet.Cells[2 + count, 5].PutValue(TolQTY);
                worksheet.Cells[2 + count, 6].PutValue(TolVolume);
                worksheet.Cells[2 + count, 7].PutValue(TolWeight);
                string fileName = Path.GetFileName(ExportPath);
                string FileEx = Path.GetExtension(ExportPath);
                OutFilePath = ExportPath.Replace(FileEx, ".xlsx");
                designer.Save(OutFilePath);
            }
            catch (Exception ex)
            {
                string _RowNumber = RowNumber;
                throw ex;
            }

            return OutFilePath;
        }
        #endregion

        #region 装柜清单
        /// <summary>
        /// Builds a loading list with one row per detail entry of every waybill, numbered
        /// continuously across waybills, and writes totals below it. When the list is null or
        /// empty, nothing is imported and the template is saved as it is.
        /// </summary>
        public static string PrintCountingCabinetList_HeSheng(UserSession userSession, string TemplatePath, string ExportPath, List<JCWayBillModel> wayBillModel)
        {
            string OutFilePath = "";
            try
            {
                Workbook designer = new Workbook(TemplatePath);
                Worksheet worksheet = designer.Worksheets[0];
                DataTable ds = new DataTable();
                ds.Columns.Add("RowNumber", typeof(string));
                ds.Columns.Add("GoodsName", typeof(string));
                ds.Columns.Add("QTY_V", typeof(string));
                ds.Columns.Add("Length_V", typeof(string));
                ds.Columns.Add("Width_V", typeof(string));
                ds.Columns.Add("Height_V", typeof(string));
                ds.Columns.Add("Volume_V", typeof(string));
                ds.Columns.Add("Weight", typeof(string));
                ds.Columns.Add("Marks", typeof(string));
                ds.Columns.Add("Supplier", typeof(string));
                ds.Columns.Add("Number", typeof(string));
                ds.Columns.Add("ForkliftFee", typeof(string));
                ds.Columns.Add("Remarks_V", typeof(string));
                // Starts at 1 and grows with each detail row, so after n rows it is n+1; only the
                // totals position depends on it.
                int rowNumber = 1;
                int tolQTY_V = 0;
                decimal tolMeasurement = 0;
                decimal tolWeight = 0;
                int itemNumber= 1;
                if (wayBillModel != null&&wayBillModel.Count>0)
                {
                    int totalQty = 0;
                    decimal totalVolume = 0, totalWeight = 0, totalForkliftFee = 0;
                    for (int i = 0; i < wayBillModel.Count; i++)
                    {

                        // A waybill with no detail entries adds no rows, but its forklift fee
                        // still counts in the fee total below.
                        foreach (JCWayBillDetailModel item in wayBillModel[i].wayBillDetailModel)
                        {
                            DataRow dr = ds.NewRow();
                            dr["RowNumber"] = itemNumber;
                            dr["GoodsName"] = wayBillModel[i].GoodsName;
                            dr["QTY_V"] = item.QTY_V;
                            dr["Length_V"] = item.Length_V != null ? Convert.ToDecimal(item.Length_V) : 0;
                            dr["Width_V"] = item.Width_V != null ? Convert.ToDecimal(item.Width_V) : 0;
                            dr["Height_V"] = item.Height_V != null ? Convert.ToDecimal(item.Height_V) : 0;
                            // Volume and weight are rounded to two decimals both for display and
                            // before summing, so the totals equal the sum of the shown values.
                            dr["Volume_V"] = item.Volume_V != null ? Math.Round(Convert.ToDecimal(item.Volume_V), 2) : 0;
                            dr["Weight"] = item.Weight != null ? Math.Round( Convert.ToDecimal(item.Weight),2): 0;
                            dr["Marks"] = wayBillModel[i].Marks;
                            dr["Supplier"] = wayBillModel[i].Supplier;
                            dr["Number"] = wayBillModel[i].Number;
                            // The fee belongs to the waybill: it is repeated on each of that
                            // waybill's detail rows but is summed only once per waybill, after the
                            // inner loop.
                            dr["ForkliftFee"] = wayBillModel[i].ForkliftFee != null ? Math.Round(Convert.ToDecimal(wayBillModel[i].ForkliftFee),2):0;
                            dr["Remarks_V"] = item.Remarks_V;
                            totalQty += item.QTY_V != null ? Convert.ToInt32(item.QTY_V) : 0;
                            totalVolume += item.Volume_V != null ? Math.Round(Convert.ToDecimal(item.Volume_V), 2) : 0;
                            totalWeight += item.Weight != null ? Math.Round(Convert.ToDecimal(item.Weight), 2) : 0;
                            ds.Rows.Add(dr);
                            itemNumber++;
                            rowNumber++;
                        }
                        totalForkliftFee += wayBillModel[i].ForkliftFee != null ? Math.Round(Convert.ToDecimal(wayBillModel[i].ForkliftFee), 2) : 0;
                    }
                    worksheet.Cells.ImportDataTable(ds, false, "A2");
                    // Data fills row indices 1 to n and the totals go to index n+2, so with 4
                    // detail rows the totals land on index 6. Columns 2, 6, 7 and 11 are QTY_V,
                    // Volume_V, Weight and ForkliftFee in the table order, and the totals are
                    // written as text.
                    worksheet.Cells[1 + rowNumber, 2].PutValue(!string.IsNullOrEmpty(totalQty.ToString()) ? totalQty.ToString() : "");
                    worksheet.Cells[1 + rowNumber, 6].PutValue(!string.IsNullOrEmpty(totalVolume.ToString()) ? totalVolume.ToString() : "");
                    worksheet.Cells[1 + rowNumber, 7].PutValue(!string.IsNullOrEmpty(totalWeight.ToString()) ? totalWeight.ToString() : "");
                    worksheet.Cells[1 + rowNumber, 11].PutValue(!string.IsNullOrEmpty(totalForkliftFee.ToString()) ? totalForkliftFee.ToString() : "");
                }
                string fileName = Path.GetFileName(ExportPath);
                string FileEx = Path.GetExtension(ExportPath);
                OutFilePath = ExportPath.Replace(FileEx, ".xlsx");
                designer.Save(OutFilePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return OutFilePath;
        }
        #endregion

        #region 提单打印
        /// <summary>
        /// Produces one bill-of-lading sheet per waybill, each a copy of the template's first
        /// sheet. Each sheet is filled at fixed cells and, when IsShow is 1, gets a downloaded
        /// company logo plus the company's name, phone and address.
        /// </summary>
        public static string BillOfLading(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            string OutFilePath = "";
            try
            {
                Workbook designer = new Workbook(TemplatePath);
                // Starting at 1 works because the original sheet serves the first waybill. All
                // copies are made before any sheet is filled, so each copy is a blank template,
                // and AddCopy appends at the end, so sheet i matches waybill i. With no waybills
                // nothing is filled.
                for (int i = 1; i < containerSendModels.SendWayBillCollection.Count; i++)
                {
                    int index0 = designer.Worksheets.AddCopy(0);
                }
                for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                {
                    Worksheet worksheet = designer.Worksheets[i];
                    SendWaybillModel item = containerSendModels.SendWayBillCollection[i];
                    worksheet.Name = item.Number;
                    worksheet.Cells[2, 5].PutValue("BILL OF LOADING NO." + item.ShippingMarksNumber);
                    //收货人
                    worksheet.Cells[10, 1].PutValue(item.Consignees);
                    // These are zero-based row and column positions that follow the template
                    // layout; any change to the template must be mirrored here.
                    worksheet.Cells[26, 1].PutValue(item.DparturePort);
                    worksheet.Cells[28, 1].PutValue(item.CMHC);
                    worksheet.Cells[28, 2].PutValue(item.PortOfLoading);
                    worksheet.Cells[30, 1].PutValue(item.DestinationPort);
                    worksheet.Cells[30, 2].PutValue(item.DischargePort);
                    worksheet.Cells[34, 1].PutValue(item.ShippingMarksNumber);
                    // Quantity, weight and volume are written as text with a unit suffix and no
                    // space, e.g. a quantity of 12 becomes "12PACKAGES".
                    worksheet.Cells[34, 2].PutValue(item.QTY.ToString() + "PACKAGES");
                    worksheet.Cells[34, 3].PutValue(item.GoodsName);
                    worksheet.Cells[34, 7].PutValue(item.Weight.ToString() + "KGS");
                    worksheet.Cells[34, 8].PutValue(item.Volume.ToString() + "CBM");
                    // The same start date goes into two cells of the template.
                    worksheet.Cells[43, 4].PutValue(item.StartDate);
                    worksheet.Cells[41, 7].PutValue(item.StartDate);
                    worksheet.Cells[41, 3].PutValue("Place of Issue of B/L " + item.FromPortEName + ", CHINA");
                    var PicturePath = "";
                    // Any IsShow other than 1 hides the sheet's first picture, so the template
                    // sheet must contain at least one picture or that lookup throws.
                    if (item.IsShow == 1)
                    {
                        string loadPicUrl = "https://files.example/UploadFile/PeersImg/" + item.CompanyLogo;
                        WebRequest myReq = WebRequest.Create(loadPicUrl);
                        // GetResponse throws a WebException for error status codes, so a failed
                        // download reaches the outer catch and stops the whole export instead of
                        // skipping the logo.
                        using (HttpWebResponse myResp = (HttpWebResponse)myReq.GetResponse())
                        if (myResp.StatusCode.ToString() == "OK")
                        {
                            string fileName = Path.GetFileName(ExportPath);
                            string FileEx = Path.GetExtension(ExportPath);
                            // The download is saved under the export name with "_s.jpg", and
                            // CompressImage writes the image that gets placed under the ".jpg"
                            // name. OutFilePath holds that image path for now and is set to the
                            // .xlsx path after the loop.
                            string OutFilePath_Logo = ExportPath.Replace(FileEx, "_s.jpg");
                              OutFilePath = ExportPath.Replace(FileEx, ".jpg");
                            Image image = Image.FromStream(myResp.GetResponseStream());
                            image.Save(OutFilePath_Logo);
                            CompressImage(OutFilePath_Logo, OutFilePath, 90, 300, true);
                            // The picture is anchored at row 4, column 7, then made free-floating
                            // and moved by the centimetre offsets, so its position does not follow
                            // cell resizing.
                            int picidx = worksheet.Pictures.Add(4, 7, OutFilePath);
                            Aspose.Cells.Drawing.Picture pic = worksheet.Pictures[picidx];

                            pic.Placement = Aspose.Cells.Drawing.PlacementType.FreeFloating;
                            pic.BorderLineColor = System.Drawing.Color.White;
                            pic.BorderWeight = 3;
                            pic.LeftCM = -0.5;
                            pic.TopCM = 1.5;
                            pic.Height = 60;
                            pic.Width = 80;

                            // The compressed .jpg is removed as soon as it has been placed, before
                            // the workbook is saved.
                            if (File.Exists(OutFilePath))
                            {
                                JYWMS.fileoperate.DeleteFile(OutFilePath);
                            }
                        }
                        // The text starts with a newline, so it begins on the cell's second line.
                        // It is written whenever IsShow is 1, whether or not the logo was placed.
                        PicturePath += "\n"+item.ShipCompanyName+"\n"+item.ShipToTel+"\n"+item.ShipToAddr;
                    }
                    else
                    {
                        worksheet.Pictures[0].IsHidden = true;
                    }
                    // Sheets without a logo get an empty string here, which replaces whatever the
                    // template had in that cell.
                    worksheet.Cells[4, 5].PutValue(PicturePath);
                }
               

                string fileName1 = Path.GetFileName(ExportPath);
                string FileEx1 = Path.GetExtension(ExportPath);
                OutFilePath = ExportPath.Replace(FileEx1, ".xlsx");
                designer.Save(OutFilePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return OutFilePath;
        }
        #endregion

        #region 装柜清单
        /// <summary>
        /// Builds a container loading list: a title line in A1 from the container's inside number,
        /// loading date, external number and title number, one numbered row per waybill from A3,
        /// and a red highlight on goods-name cells that contain the marker text.
        /// </summary>
        public static string PrintCountingCabinetList_LuTe(UserSession userSession, string TemplatePath, string ExportPath, ContainerSendModel containerSendModels)
        {
            string OutFilePath = "";
            try
            {
                Workbook designer = new Workbook(TemplatePath);
                Worksheet worksheet = designer.Worksheets[0];
                string SVTitle = string.Format("No:{0}    {1}装柜   柜号:{2}    封号:{3}", containerSendModels.InsideNO, containerSendModels.LoadingDate, containerSendModels.ExternalNO, containerSendModels.TitleNO);
                worksheet.Cells[0, 0].PutValue(SVTitle);
                DataTable ds = new DataTable();
                ds.Columns.Add("No", typeof(string));
                ds.Columns.Add("Number", typeof(string));
                ds.Columns.Add("ShippingMarksNumber", typeof(string));
                // Volume, QTY and Weight are typed as numbers here, unlike the other lists, so the
                // sheet receives numeric cells; null values are replaced by 0 below.
                ds.Columns.Add("Volume", typeof(decimal));
                ds.Columns.Add("QTY", typeof(int));
                ds.Columns.Add("RealityQTY", typeof(string));
                ds.Columns.Add("GoodsName", typeof(string));
                ds.Columns.Add("Weight", typeof(decimal));
                ds.Columns.Add("Remarks", typeof(string));
                ds.Columns.Add("Tel", typeof(string));
                ds.Columns.Add("StorageDate", typeof(string));

                int RowIndex = 1;
                int TolQTY = 0;
                decimal TolWeight = 0;
                decimal TolVolume = 0;
                if (containerSendModels.SendWayBillCollection.Count > 0)
                {
                    for (int i = 0; i < containerSendModels.SendWayBillCollection.Count; i++)
                    {

                        DataRow dr = ds.NewRow();
                        // "NO" still finds the "No" column because DataRow lookup by name falls
                        // back to a case-insensitive match; rows are numbered from 1.
                        dr["NO"] = i + RowIndex;
                        dr["Number"] = containerSendModels.SendWayBillCollection[i].Number;
                        dr["ShippingMarksNumber"] = containerSendModels.SendWayBillCollection[i].ShippingMarksNumber;
                        // StorageDate must have at least 10 characters, or Substring throws and
                        // the export fails.
                        dr["StorageDate"] = containerSendModels.SendWayBillCollection[i].StorageDate.Substring(0, 10);
                        dr["GoodsName"] = containerSendModels.SendWayBillCollection[i].GoodsName;
                        dr["QTY"] = containerSendModels.SendWayBillCollection[i].QTY == null ? 0 : containerSendModels.SendWayBillCollection[i].QTY;
                        dr["RealityQTY"] = "";
                        dr["Volume"] = containerSendModels.SendWayBillCollection[i].Volume == null ? 0 : containerSendModels.SendWayBillCollection[i].Volume;
                        dr["Weight"] = containerSendModels.SendWayBillCollection[i].Weight == null ? 0 : containerSendModels.SendWayBillCollection[i].Weight;
                        dr["Remarks"] = containerSendModels.SendWayBillCollection[i].Remarks;
                        dr["Tel"] = containerSendModels.SendWayBillCollection[i].ShipToTel;
                        TolQTY += Convert.ToInt32(containerSendModels.SendWayBillCollection[i].QTY);
                        TolVolume += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Volume);
                        TolWeight += Convert.ToDecimal(containerSendModels.SendWayBillCollection[i].Weight);

                        ds.Rows.Add(dr);
                    }
                }
                RowIndex = containerSendModels.SendWayBillCollection.Count;
                // With no header row, the data fills row indices 2 to count+1, and column index 6
                // is GoodsName in the table order, so [2, 6] is the first goods-name cell.
                worksheet.Cells.ImportDataTable(ds, false, "A3");
                // The highlight style is copied from the first data cell of column 6. The red font
                // and centring are then added, so each cell keeps the template's other formatting.
                Style styleA4 = worksheet.Cells[2, 6].GetStyle();
                styleA4.Font.Color = Color.Red;                    //设置为Color.Red
                styleA4.VerticalAlignment = TextAlignmentType.Center;//上下居中
                styleA4.HorizontalAlignment = TextAlignmentType.Center;//左右居中
                // Scans from the first data row (index 2) and marks column 6 wherever its text
                // contains "敏感".
                for (int i = 2; i < worksheet.Cells.MaxDataRow; i++)
                {
                    // Convert.ToString turns an empty cell's null value into an empty string, so
                    // blank cells are skipped without throwing.
                    if (Convert.ToString(worksheet.Cells[i, 6].Value).Contains("敏感"))
                    {
                        // Every matching cell gets the same red, centred style. With no waybills,
                        // that style comes from the template's own cell at [2, 6].
                        worksheet.Cells[i, 6].SetStyle(styleA4);
                    }
                }

                string fileName = Path.GetFileName(ExportPath);
                string FileEx = Path.GetExtension(ExportPath);
                OutFilePath = ExportPath.Replace(FileEx, ".xlsx");
                designer.Save(OutFilePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return OutFilePath;
        }
        #endregion
    }
}
