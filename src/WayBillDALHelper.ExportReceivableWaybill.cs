/*
 * Builds a receivable account statement workbook for a batch of waybills and returns the name of
 * the generated file. It loads waybill profit rows, may load a second company-specific row set,
 * and copies fee, currency, unit price, remark and charge-volume values from receivable queries
 * onto each waybill. It then picks an Excel template by the session's login company, and a
 * separate chain on the same value picks the export routine that fills the template under the
 * configured export folder. After a successful export, the exported waybills are passed to
 * ExportAccountStatementState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Model;
using System.Data;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {

        #region 导出应收账单
        /// <summary>
        /// 导出应收账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="batchWaybillModel">参数</param>
        /// <param name="rankModels">银行账户</param>
        /// <returns></returns>
        public static string ExportReceivableWaybill(UserSession userSession, BatchWaybillModel batchWaybillModel, List<BankAccountModel> rankModels)
        {
            // Stays empty until the output name is built near the end; this name, not a full path,
            // is what the method returns.
            string fileName = "";
            try
            {
                AccountStatementModel accountStatementModel = new AccountStatementModel();
                List<V_WayBillModel> v_WayBillModels = new List<V_WayBillModel>();
                List<V_WayBillModel_WQ> v_WayBillModels_WQ = new List<V_WayBillModel_WQ>();

                // Profit rows for the requested ids form the base list; later steps read its first
                // element for the customer name, the waybill number and the company id.
                v_WayBillModels = QueryWayBillProfitByIds(userSession, batchWaybillModel);
                // For these two companies a second, company-specific row set is loaded for their
                // own exporters, keyed by the ids the profit query actually returned rather than
                // by the requested ids.
                if (userSession.LoginCompany == "WQ" || userSession.LoginCompany == "泛亚")
                {
                    var ids = v_WayBillModels.Select(x => x.Id.ToString()).ToList();

                    BatchWaybillModel batchWaybillModel1 = new BatchWaybillModel()
                    {
                        WaybillIds = ids
                    };
                    switch (userSession.LoginCompany)
                    {
                        case "泛亚":
                            v_WayBillModels_WQ = WayBillDALHelper.QueryWayBillProfitByIds_FANYA(userSession, batchWaybillModel1);
                            break;
                        default:
                            v_WayBillModels_WQ = WayBillDALHelper.QueryWayBillProfitByIds_WQ(userSession, batchWaybillModel1);
                            break;
                    }

                }
                // Both receivable queries use the originally requested ids: the first feeds
                // SetWayBillFee for per-waybill fee columns, the second holds every receivable
                // line with its fee type and is reused by several exporters below.
                List<dynamic> receivableObjs = QueryWayBillReceivableByIdsForExport(batchWaybillModel.WaybillIds);
                List<dynamic> receivableAllObjs = QueryWayBillALLReceivableByIdsForExport(batchWaybillModel.WaybillIds);

                // Enrichment runs only when profit rows exist; a null or empty receivable result
                // leaves those waybill fields as the profit query set them.
                if (v_WayBillModels != null && v_WayBillModels.Count > 0)
                {
                    if (receivableObjs != null && receivableObjs.Count > 0)
                    {
                        foreach (V_WayBillModel item in v_WayBillModels)
                        {
                            SetWayBillFee(receivableObjs, item);
                        }
                    }

                    if (receivableAllObjs != null && receivableAllObjs.Count > 0)
                    {
                        foreach (V_WayBillModel orignObject in v_WayBillModels)
                        {
                            // Only the first receivable line with this waybill's Id and fee type
                            // YDYF is used; any later matching lines are ignored for these fields.
                            dynamic receivableObj = receivableAllObjs.FirstOrDefault(r=>r.Id == orignObject.Id && (bool)(r.typeName == "YDYF"));
                            if (receivableObj != null)
                            {
                                // A line flagged R takes its currency from CurrencyStaNumber; any
                                // other flag value uses CurrencyNumber.
                                if (receivableObj.IsOriginal == "R")
                                {
                                    orignObject.CurrencyNumber = receivableObj.CurrencyStaNumber;
                                }
                                else
                                {
                                    orignObject.CurrencyNumber = receivableObj.CurrencyNumber;
                                }
                                orignObject.UnitPrice = StringHelper.ToStr(receivableObj.UnitPrice);
                                orignObject.ReciveRemarks = StringHelper.ToStr(receivableObj.ReciveRemarks);
                                // For this company the charge volume is the waybill's own VVolume
                                // as text; all others format the receivable's ChargeQuantity as a
                                // decimal using the shared digit format string.
                                if (userSession.LoginCompany == "骐盛")
                                {
                                    orignObject.ChargeVolume = orignObject.VVolume.ToString();
                                }
                                else
                                {
                                    orignObject.ChargeVolume = StringHelper.ToDecimal(receivableObj.ChargeQuantity).ToString(CommonDALHelper.GetDecimalDigitString());
                                }
                            }


                        }

                    }


                }

                // Templates are resolved under this configured root, and output goes to the export
                // subfolder of the same root.
                string templatePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string fileNameServerPath = string.Format(@"{0}\{1}", templatePath, ExportFilePath.ExportPath);
                string fileModelPath = "";
                // Listed companies start with the default template, but the checks below run in
                // order and overwrite it, so two of them end up with their own template; a company
                // matched by no check keeps an empty relative path.
                string[] splitFeetCompany = { "志通", "松树", "ENT", "正奇", "诚邦", "WQ", "银合", "飞鸟", "泛亚" };
                if (splitFeetCompany.Contains(userSession.LoginCompany))
                {
                    fileModelPath = ExportFilePath.AccountStatementTemplate;
                }
                if (userSession.LoginCompany == "骐盛")
                {
                    fileModelPath = @"Template\AccountStatementTemplate_QS.xlsx";
                }
                if (userSession.LoginCompany == "三达")
                {
                    fileModelPath = @"Template\AccountStatementTemplate_Sanda.xlsx";
                }
                if (userSession.LoginCompany == "威达")
                {
                    fileModelPath = @"Template\AccountStatementTemplate_WD.xlsx";
                }
                if (userSession.LoginCompany == "银合" || userSession.LoginCompany == "飞鸟")
                {
                    fileModelPath = @"Template\AccountStatementTemplate_YH.xlsx";
                }
                if (userSession.LoginCompany == "扬城" || userSession.LoginCompany == "菲立扬" || userSession.LoginCompany == "顺意达")
                {
                    fileModelPath = @"Template\AccountStatementTemplate_YC.xlsx";
                }
                if (userSession.LoginCompany == "六象")
                {
                    fileModelPath = @"Template\AccountStatementTemplate_LiuXiang.xlsx";
                }
                if (userSession.LoginCompany == "旭晨")
                {
                    fileModelPath = @"Template\AccountStatementTemplate_XC.xlsx";
                }
                if (userSession.LoginCompany == "嘉迦")
                {
                    // LanguageNumber chooses the English, monthly or default Chinese template
                    // here, and the same value later chooses the exporter and the language of fee
                    // names.
                    if (batchWaybillModel.LanguageNumber == "EN")
                    {
                        fileModelPath = @"Template\拼柜票结账单英文版.xlsx";
                    }
                    else if (batchWaybillModel.LanguageNumber == "YueJie")
                    {
                        fileModelPath = @"Template\拼柜月结账单.xlsx";
                    }
                    else
                    {
                        fileModelPath = @"Template\拼柜票结账单中文版.xlsx";
                    }
                }
                if (userSession.LoginCompany == "东马" || userSession.LoginCompany == "菲律宾测试")
                {
                    fileModelPath = @"Template\东马_账单.xlsx";
                }



                // Absolute template path used by most exporters; some branches below replace it
                // with a template chosen from data.
                string accountStatementPath = string.Format(@"{0}\{1}", templatePath, fileModelPath);
                // Older contents of the export folder are cleared before the new file is written,
                // with 5 passed as the second argument.
                FileHelper.DeleteSpecialDirectoryData(fileNameServerPath, 5);
                // The file name is taken from the first waybill's customer, so the batch is
                // treated as belonging to one customer.
                string customerName = v_WayBillModels[0].CustomerName;
                string fileNamePrefix = ExcelHeper.RemoveSpecialCharacter(customerName, "-");
                // A hyphen is appended unless one is already last, so the timestamp is always
                // separated; for a prefix ACME the result is ACME- followed by a 14-digit local
                // timestamp and .xlsx.
                if (fileNamePrefix.LastOrDefault() != '-')
                {
                    fileNamePrefix += "-";
                }

                // Slashes are replaced after the hyphen check so they cannot create subfolders in
                // the output path.
                fileNamePrefix = fileNamePrefix.Replace("/", "_");
                fileName = fileNamePrefix + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));

                // The exporters read the enriched list through this model rather than through the
                // local variable.
                accountStatementModel.v_WayBillModels = v_WayBillModels;

                if (userSession.LoginCompany == "扬城" || userSession.LoginCompany == "菲立扬" || userSession.LoginCompany == "顺意达")
                {
                    if (userSession.LoginCompany == "顺意达")
                    {
                        // Only this company's rows are sorted by CreateDate, parsed with
                        // Convert.ToDateTime; the other two companies keep query order.
                        accountStatementModel.v_WayBillModels = accountStatementModel.v_WayBillModels.OrderBy(x => Convert.ToDateTime(x.CreateDate)).ToList();
                    }
                    ExcelHeper.ExportAccountStatement_YC(userSession, accountStatementPath, string.Format(@"{0}\{1}", fileNameServerPath, fileName), accountStatementModel, rankModels);
                }
                else if (userSession.LoginCompany == "六象")
                {
                    ExcelHeper.ExportAccountStatement_LiuXiang(userSession, accountStatementPath, string.Format(@"{0}\{1}", fileNameServerPath, fileName), accountStatementModel);
                }
                else if (userSession.LoginCompany == "东马" || userSession.LoginCompany == "菲律宾测试")
                {
                    ExcelHeper.ExportAccountStatement_DM(userSession, accountStatementPath, string.Format(@"{0}\{1}", fileNameServerPath, fileName), accountStatementModel);
                }
                else if (userSession.LoginCompany == "嘉迦")
                {
                    // Every receivable line becomes a fee row for this exporter; the displayed fee
                    // name is the English FENAME only when the language is EN, otherwise FNAME.
                    accountStatementModel.v_ReceivableModels = new List<WaybillReceivableModel>();
                    if (receivableAllObjs != null && receivableAllObjs.Count > 0)
                    {
                        foreach (dynamic item in receivableAllObjs)
                        {
                            accountStatementModel.v_ReceivableModels.Add(new WaybillReceivableModel()
                            {
                                Number = item.FNUMBER,
                                ExpenseTypeName = batchWaybillModel.LanguageNumber != "EN" ? item.FNAME : item.FENAME,
                                ExpenseTypeEnName = item.FENAME,
                                CurrencyNumber = item.CurrencyNumber,
                                UnitPrice = item.UnitPrice,
                                Amount = item.Amount
                            });
                        }
                    }
                    // The monthly value selects the monthly exporter; any other value uses the
                    // per-ticket exporter, with isEng controlling the English layout.
                    if (batchWaybillModel.LanguageNumber == "YueJie")
                    {
                        ExcelHeper.ExportMonthAccountStatement_MitaZa(userSession, accountStatementPath, string.Format(@"{0}\{1}", fileNameServerPath, fileName), accountStatementModel, rankModels);
                    }
                    else
                    {
                        bool isEng = batchWaybillModel.LanguageNumber == "EN";
                        ExcelHeper.ExportAccountStatement_MitaZa(userSession, accountStatementPath, string.Format(@"{0}\{1}", fileNameServerPath, fileName), accountStatementModel, rankModels, isEng);
                    }
                }
                else if (userSession.LoginCompany == "旭晨")
                {
                    List<BankAccountModel> bankAccountModels = new List<BankAccountModel>();
                    // Bank accounts are looked up by the first waybill's Number; if any account's
                    // company name contains the given city name, the alternate template is used.
                    bankAccountModels = QueryWayBillBank_XC(userSession, accountStatementModel.v_WayBillModels[0].Number);
                    var isSGGZ = bankAccountModels.Any(x => !string.IsNullOrEmpty(x.NCompanyName) && x.NCompanyName.Contains("广州"));

                    // The rate between the two named currencies is fetched once and handed to the
                    // exporter for conversion in the sheet.
                    var rate = QueryRate(userSession, "人民币", "新币");

                    if (isSGGZ)
                    {
                        // This overrides the template chosen earlier for this company, so the
                        // earlier assignment only matters if this branch changes.
                        accountStatementPath = string.Format(@"{0}\{1}", templatePath, "Template\\XC广州_账单.xlsx");
                    }
                    else
                    {
                        accountStatementPath = string.Format(@"{0}\{1}", templatePath, "Template\\XC义乌_账单.xlsx");
                    }

                    ExcelHeper.ExportAccountStatement_XC(userSession, accountStatementPath, string.Format(@"{0}\{1}", fileNameServerPath, fileName), accountStatementModel, rate);
                }
                else if (userSession.LoginCompany == "WQ")
                {
                    // This exporter also receives the company-specific rows loaded at the top,
                    // alongside the enriched model and bank accounts.
                    ExcelHeper.ExportAccountStatement_WQ(userSession, accountStatementPath, string.Format(@"{0}\{1}", fileNameServerPath, fileName), accountStatementModel, v_WayBillModels_WQ, rankModels);
                }
                else if (userSession.LoginCompany == "泛亚")
                {
                    // The template for this company is set only here, replacing the default path
                    // from the list above.
                    accountStatementPath = string.Format(@"{0}\{1}", templatePath, "Template\\泛亚账单模板.xlsx");
                    ExcelHeper.ExportAccountStatement_TALNEFEN(userSession, accountStatementPath, string.Format(@"{0}\{1}", fileNameServerPath, fileName), accountStatementModel, v_WayBillModels_WQ, rankModels);
                }
                else if (userSession.LoginCompany == "威达")
                {
                    //账单模板判断
                    var companyname = CommonCache.GetCompanyInfo("极亚");
                    // companyid stays 0 when the company lookup fails or returns no positive Id,
                    // so the alternate template is used only when the first waybill's CompanyId
                    // matches a found company.
                    long companyid = 0;
                    if (companyname != null && companyname.Id > 0)
                    {

                        companyid = MIROVIA.Services.LY.DAL.ToolClass.Transformation.ToInt(companyname.Id);
                        if (accountStatementModel.v_WayBillModels[0].CompanyId == companyid)
                        {
                            accountStatementPath = string.Format(@"{0}\{1}", templatePath, "Template\\威达极亚国际对账单模板.xlsx");
                        }


                    }



                    ExcelHeper.ExportAccountStatementNew_WD(userSession, accountStatementPath, string.Format(@"{0}\{1}", fileNameServerPath, fileName), accountStatementModel);
                }
                else if (userSession.LoginCompany == "三达")
                {
                    // This exporter gets the raw receivable lines as well, not just the fields
                    // already copied onto the waybills.
                    ExcelHeper.ExportAccountStatement_Midedor(userSession, accountStatementPath, string.Format(@"{0}\{1}", fileNameServerPath, fileName), accountStatementModel, receivableAllObjs);
                }
                else
                {
                    // Every company not matched above lands here, including ones whose template
                    // path was left empty by the chain.
                    ExcelHeper.ExportAccountStatement_ZT(userSession, accountStatementPath, string.Format(@"{0}\{1}", fileNameServerPath, fileName), accountStatementModel, rankModels);
                }

                // Ids come from the profit rows, not the request, and a null Id becomes 0; the
                // state update runs only after the workbook was written without an exception.
                var waybillIds = v_WayBillModels.Select(i => i.Id.GetValueOrDefault()).ToList();
                ExportAccountStatementState(waybillIds);
            }
            catch (Exception ex)
            {

                // Any failure in querying or exporting is rethrown to the caller, so no file name
                // is returned and no state is updated.
                throw ex;
            }
            // Callers get only the bare file name and must combine it with the export subfolder to
            // locate the file.
            return fileName;
        }
        #endregion
    }
}
