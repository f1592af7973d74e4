/*
 * Fills an invoice template from a dynamic item and returns a file path. ExportInvoice_LY opens
 * the template workbook and writes the company name, waybill id, goods, charges and consignee
 * fields into fixed cells of the first sheet. It then tries to place a company logo downloaded
 * over HTTP. Finally it saves the workbook as .xlsx and hands that path to TranferExcelToPDF,
 * whose result is returned. Item is dynamic, so every member access is resolved at runtime.
 */
using Aspose.Cells;
using Aspose.Cells.Drawing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {

        /// <summary>
        /// 导出发票
        /// </summary>
        public static string ExportInvoice_LY(UserSession userSession, string TemplatePath, string ExportPath, dynamic Item)
        {
            string savePath = "";
            try
            {
                // 发票模板
                Workbook workbook = new Workbook(TemplatePath);

                Worksheet worksheet = workbook.Worksheets[0];
                #region 公司名称

                // A null, empty or whitespace CompanyName falls back to DefaultCompanyName; the
                // logo file name below follows the same rule.
                var CompanyName = string.IsNullOrWhiteSpace(StringHelper.ToStr(Item.CompanyName)) ? Item.DefaultCompanyName : Item.CompanyName;

                worksheet.Cells["E1"].Value = CompanyName;
                #endregion

                #region 号码
                worksheet.Cells["A4"].Value = Item.Id;
                #endregion

                #region 物品名称
                worksheet.Cells["A13"].Value = Item.GoodsName;
                #endregion

                #region 表格
                // 运单号
                worksheet.Cells["A16"].Value = Item.Id;
                // 运输路线
                worksheet.Cells["B16"].Value = Item.ShippingChannelName;
                // 件数
                worksheet.Cells["C16"].Value = Item.Qty;
                worksheet.Cells["D16"].Value = Item.Weight;
                // 体积(m3）
                worksheet.Cells["E16"].Value = Item.Volume;
                // 运费
                worksheet.Cells["G16"].Value = Item.Freight;
                // 增值服务费 货款总金额-运费
                worksheet.Cells["H16"].Value = Item.TotalAmount - Item.Freight;
                // 合计金额 = 货款总金额（包含运费+物流编号+商品金额 = 申报金额
                worksheet.Cells["I16"].Value = Item.TotalAmount;
                #endregion

                #region  发货人信息
                worksheet.Cells["G7"].Value = Item.Consignees;
                worksheet.Cells["F8"].Value = Item.Address;
                worksheet.Cells["F9"].Value = string.Format("TEL:                 手机：" + Item.Tel);
                worksheet.Cells["H10"].Value = Item.PostCode;
                worksheet.Cells["H11"].Value = Item.ToPortName;
                worksheet.Cells["F13"].Value = Item.ExpressPiece;
                worksheet.Cells["H13"].Value = Item.ActualDeclaredValue;
                #endregion

                // 图片云URL地址
                string imageUrl = "https://portal.example/UploadFile/PeersImg/" + (string.IsNullOrWhiteSpace(StringHelper.ToStr(Item.CompanyLogo)) ? Item.DefaultCompanyLogo : Item.CompanyLogo);

                // A failed download or insert is only written to the console, and the invoice is
                // still saved without the logo.
                try
                {
                    using (WebClient wc = new WebClient())
                    {
                        // 下载图片数据流
                        using (var imageStream = wc.OpenRead(imageUrl))
                        {
                            // 将流数据复制到内存流中
                            using (var memoryStream = new MemoryStream())
                            {
                                // Copying into a MemoryStream gives a seekable stream. The
                                // position reset then lets Pictures.Add read from the first byte
                                // rather than the end that CopyTo leaves.
                                imageStream.CopyTo(memoryStream);
                                memoryStream.Position = 0;

                                // 插入图片
                                int imageIndex = worksheet.Pictures.Add(0, 0, memoryStream);

                                // 获取插入的图片对象
                                Picture picture = worksheet.Pictures[imageIndex];

                                // 设置图片的位置属性
                                picture.Placement = Aspose.Cells.Drawing.PlacementType.MoveAndSize; // 随单元格移动和调整大小

                                picture.BorderLineColor = System.Drawing.Color.White; // 设置边框颜色为白色
                                picture.BorderWeight = 0; // 设置边框宽度为0

                                // 设置图片位置相对于单元格的偏移量，单位为厘米
                                picture.LeftCM = 2; // 相对左侧的偏移量为2厘米
                                // These offsets apply to a picture inserted at the upper-left
                                // cell, row 0 and column 0.
                                picture.TopCM = 0.2;  // 相对顶部的偏移量为0.2厘米

                                // 调整图片大小
                                picture.Height = 150; // 设置高度
                                picture.Width = 150;  // 设置宽度
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("插入图片时出错: " + ex.Message);
                }

                // 获取文件名
                string fileNameWithoutExtension = System.IO.Path.GetFileName(ExportPath);
                // 获取原文件名的扩展名
                string originalExtension = System.IO.Path.GetExtension(ExportPath);
                // 修改文件名的扩展名为 .xlsx
                savePath = System.IO.Path.ChangeExtension(ExportPath, ".xlsx");
                // The first sheet is made active and selected so the saved file opens on the
                // invoice.
                workbook.Worksheets.ActiveSheetIndex = 0;
                workbook.Worksheets[0].IsSelected = true;
                // 保存 Excel 文件
                workbook.Save(savePath);

                // savePath came from ChangeExtension, so "out/inv.xls" became "out/inv.xlsx". The
                // returned value replaces it, so the caller receives whatever TranferExcelToPDF
                // returns.
                savePath = TranferExcelToPDF(savePath);

            }

            catch (Exception ex)
            {
                // Any failure from template loading to conversion reaches the caller, so the
                // return below is reached only on success.
                throw ex;
            }
            return savePath;
        }
    }
}
