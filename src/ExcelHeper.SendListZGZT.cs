/*
 * Fills an Excel template with one worksheet per shipping record and saves the result as an .xlsx
 * file. The template workbook's first sheet is first copied until there is one sheet per record,
 * then each sheet is renamed and its fixed cells are filled from the matching record's fields. The
 * saved path is the export path with its extension swapped for .xlsx, and that path is returned.
 */
using Aspose.Cells;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        public static string ExportSendList_ZG_ZT(UserSession userSession, string TemplatePath, string ExportPath, List<dynamic> containerSendWayBills)
        {
            string gotoPath = "";
            try
            {
                string xjlx = "";
                //创建Excel对象
                Aspose.Cells.Workbook book = new Aspose.Cells.Workbook(TemplatePath);
                //修改填充每一个sheet
                for (int i = 1; i < containerSendWayBills.Count; i++)
                {
                    // Copies the still-empty template sheet, so this loop must run before the fill
                    // loop; with N records this adds N-1 copies, and with zero or one record it
                    // adds none.
                    var sheet = book.Worksheets.AddCopy(0);
                }

                //创建文件夹
                string svrPath = Library.ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string svrDirPath = string.Format(@"{0}\{1}", svrPath, ExportFilePath.PeersPath);
                for (int i = 0; i < containerSendWayBills.Count; i++)
                {
                    Aspose.Cells.Worksheet sheet = book.Worksheets[i];
                    // The suffix is the one-based record position, so the first sheet gets "-1".
                    sheet.Name = CutSheetName(RemoveSpecialCharacter(containerSendWayBills[i].FMARKS), "-" + (i + 1));
                    //托运人信息
                    sheet.Cells["C4"].PutValue(containerSendWayBills[i].FCONSIGNEES);
                    //收货人信息
                    sheet.Cells["C5"].PutValue(containerSendWayBills[i].FCONSIGNEEADDRESS);
                    //收货人同左
                    sheet.Cells["C7"].PutValue(containerSendWayBills[i].FCONSIGNEESPHONE);
                    //签发日期
                    sheet.Cells["O4"].PutValue(containerSendWayBills[i].FLOADINGDATE);
                    //货物信息运单号
                    sheet.Cells["A12"].PutValue(containerSendWayBills[i].FMARKS);
                    //箱号封号
                    sheet.Cells["E12"].PutValue("箱号:" + containerSendWayBills[i].FEXTERNALNO + "\n" + "封号:" + containerSendWayBills[i].FTITLENO);
                    //箱型箱量
                    string num = "0";
                    // Takes the first digit run of the cabinet type; "40HQ" gives "40" and writes
                    // "1*40", while a blank name or one with no digits leaves "1*0".
                    if (!string.IsNullOrWhiteSpace(StringHelper.ToStr(containerSendWayBills[i].CabinetTypeName)))
                    {
                        var match = System.Text.RegularExpressions.Regex.Match(containerSendWayBills[i].CabinetTypeName, "\\d+");
                        if (match.Success)
                        {
                            num = match.Value;
                        }
                    }
                    sheet.Cells["O12"].PutValue("1*" + num);
                }
                var name = System.IO.Path.GetFileName(ExportPath);
                var extension = System.IO.Path.GetExtension(ExportPath);
                // Replace swaps every occurrence of the extension text, so "D:\exp\list.xls"
                // becomes "D:\exp\list.xlsx".
                gotoPath = ExportPath.Replace(extension, ".xlsx");
                // Makes the first sheet the one shown when the file is opened.
                book.Worksheets.ActiveSheetIndex = 0;
                book.Worksheets[0].IsSelected = true;
                book.Settings.AutoCompressPictures = false;
                book.Save(gotoPath);
            }
            catch (Exception ee)
            {
                throw ee;
            }
            return gotoPath;
        }
    }
}
