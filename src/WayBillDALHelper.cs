/*
 * Builds a receivable account statement workbook for a batch of container waybills and returns the
 * generated file name. It loads the batch's waybill rows and throws when none come back. It then
 * overlays fee data from two more queries keyed by the same waybill ids: the base list goes
 * through SetWayBillFee, and the full list supplies currency, unit price and charge quantity from
 * "YDYF" rows. The template is chosen by the session's login company, and the file name comes from
 * the first waybill's customer name plus a timestamp. One of two exporters then writes the
 * workbook into the configured export folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 提单服务方法
    /// </summary>
    public partial class WayBillDALHelper
    {

        /// <summary>
        /// 导出整柜应收账单
        /// </summary>
        public static string ExportContainerReceivable(UserSession userSession, BatchWaybillModel batchWaybillModel, List<BankAccountModel> rankModels)
        {
            try
            {
                string id = "";
                AccountStatementModel accountStatementModel = new AccountStatementModel();
                List<V_WayBillModel> v_WayBillModels = new List<V_WayBillModel>();
                // These rows are changed in place by the fee overlays below and are later attached
                // to the statement model; the first row's customer name also names the output
                // file.
                v_WayBillModels = WayBillDALHelper.QueryContainerProfitByIdsForExport(userSession, batchWaybillModel);

                if (v_WayBillModels.Count == 0)
                {
                    throw new Exception("未找到整柜信息");
                }

                //查询整柜是否已经维护
                List<dynamic> fclBaseList = WayBillDALHelper.QueryContainerReceivableByIdsForExport(batchWaybillModel.WaybillIds);

                List<dynamic> fclAllList = WayBillDALHelper.QueryContainerALLReceivableByIdsForExport(batchWaybillModel.WaybillIds);
                if (v_WayBillModels != null && v_WayBillModels.Count() > 0)
                {

                    if (fclBaseList != null && fclBaseList.Count() > 0)
                    {
                        foreach (var item in v_WayBillModels)
                        {
                            // SetWayBillFee fills each waybill from the base list in place; the
                            // loop is skipped when that list is null or empty.
                            WayBillDALHelper.SetWayBillFee(fclBaseList, item);
                        }
                    }

                    if (fclAllList != null && fclAllList.Count() > 0)
                    {
                        foreach (var orignObject in v_WayBillModels)
                        {
                            // Rows are matched by waybill Id, and only the first "YDYF" row per
                            // waybill is used; waybills without such a row keep their queried
                            // currency, price and volume.
                            var orign = fclAllList.FirstOrDefault(r => r.Id == orignObject.Id && r.typeName == "YDYF");

                            if (orign != null)
                            {
                                orignObject.CurrencyNumber = orign.CurrencyName;
                                // Unit price is converted to a decimal and back to text, while
                                // charge quantity is formatted with the digit pattern from
                                // CommonDALHelper, so its precision follows that setting.
                                orignObject.UnitPrice = StringHelper.ToStr(StringHelper.ToDecimal(orign.UnitPrice));
                                orignObject.ChargeVolume = StringHelper.ToDecimal(orign.ChargeQuantity).ToString(CommonDALHelper.GetDecimalDigitString());

                            }

                        }
                    }


                }
                string excelTemplateFileDirectoryPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                // Output files go to the ExportPath subfolder of the configured root, joined with
                // a backslash, and template paths below are relative to the same root.
                string excelSaveDirectoryPath = string.Format("{0}\\{1}", excelTemplateFileDirectoryPath, ExportFilePath.ExportPath);
                string excelTemplateFilePath = "";

                // Companies in this list use the shared statement template; a company that matches
                // no branch leaves the relative template path empty.
                string[] compList = new String[] { "志通", "松树", "六象", "ENT", "正奇", "诚邦", "WQ", "银合", "飞鸟", "顺意达", "泛亚" };
                if (compList.Contains(userSession.LoginCompany))
                    excelTemplateFilePath = ExportFilePath.AccountStatementTemplate;
                else if (userSession.LoginCompany == "扬城" || userSession.LoginCompany == "菲立扬")
                {
                    string treeName = "";
                    switch (userSession.LoginCompany)
                    {
                        case "扬城":
                            treeName = "YCZG";
                            break;
                        case "菲立扬":
                            treeName = "FLYZG";
                            break;
                        default:
                            throw new Exception("找不到对应的模板代码");
                    }
                    // The branch code picked above is formatted into the
                    // AccountStatementTemplate_zg pattern to get that company's template.
                    excelTemplateFilePath = string.Format(ExportFilePath.AccountStatementTemplate_zg, treeName);

                }
                else if (userSession.LoginCompany == "骐盛")
                {
                    excelTemplateFilePath = "Template\\AccountStatementTemplate_QS.xlsx";
                }

                else if (userSession.LoginCompany == "旭晨")
                {
                    excelTemplateFilePath = "Template\\AccountStatementTemplate_XC.xlsx";
                }
                else if (userSession.LoginCompany == "顺意达")
                {
                    switch (accountStatementModel.v_WayBillModels[0].PortName)
                    {
                        case "泰国":
                            excelTemplateFilePath = "Template\\顺意达对账单(泰国).xlsx";
                            break;
                        default:
                            excelTemplateFilePath = "Template\\顺意达对账单(马来).xlsx";
                            break;
                    }
                }
                string excelTemplateFilePath_ = string.Format("{0}\\{1}", excelTemplateFileDirectoryPath, excelTemplateFilePath);

                FileHelper.DeleteSpecialDirectoryData(excelSaveDirectoryPath, 5);


                var CustomerName = ExcelHeper.RemoveSpecialCharacter(v_WayBillModels[0].CustomerName, "-");
                // An empty name also gets the dash, since LastOrDefault then returns the default
                // char. For example, "A/B" becomes "A/B-" and then "A_B-", and a 14-digit
                // yyyyMMddHHmmss stamp plus ".xlsx" is appended.
                if (CustomerName.LastOrDefault() != '-')
                {
                    CustomerName = CustomerName + "-";
                }
                CustomerName = CustomerName.Replace("/", "_");
                id = CustomerName + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                // The statement model receives the enriched waybill list only here, just before
                // export.
                accountStatementModel.v_WayBillModels = v_WayBillModels;
                // These two companies go through the _ZG exporter and all others through _ZT. Both
                // get the full save path, but only the bare file name is returned, so callers must
                // resolve it against the export folder.
                if (userSession.LoginCompany == "扬城" || userSession.LoginCompany == "菲立扬")
                {
                    ExcelHeper.ExportAccountStatement_ZG(userSession, excelTemplateFilePath_, string.Format("{0}\\{1}", excelSaveDirectoryPath, id), accountStatementModel, rankModels, true);
                }
                else
                {
                    ExcelHeper.ExportAccountStatement_ZT(userSession, excelTemplateFilePath_, string.Format("{0}\\{1}", excelSaveDirectoryPath, id), accountStatementModel, rankModels, true, false);
                }
                return id;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
