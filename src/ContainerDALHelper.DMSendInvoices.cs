/*
 * Builds delivery-invoice exports and two lookup lists for containers and their waybills, using
 * Dapper queries against SQL Server. ExportSendInvoice_DM builds a WHERE clause from selected
 * waybill ids, marks, a container id or inside numbers. It loads joined waybill, container and
 * customer rows and recomputes weight and chargeable volume per company to choose KG or CBM
 * pricing for each row. It then passes the rows and a template workbook to ExcelHeper for Excel or
 * PDF output. Each method opens its own connection from ConfigHelper.
 */
using Dapper;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 导出东马沙坦发票
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportSendInvoice_DM(UserSession userSession, ContainerModel containerModel)
        {
            string fileName = "";

            try
            {
                // Uses ?. so that a null containerModel yields false here and is then rejected by
                // the check below.
                bool hasSelectedBill = containerModel?.WayBillCollection != null && containerModel.WayBillCollection.Count > 0;
                // At least one of Id, InsideNO or a non-empty waybill selection must be present to
                // scope the export.
                if (containerModel == null || (!containerModel.Id.HasValue && string.IsNullOrWhiteSpace(containerModel.InsideNO) && !hasSelectedBill))
                {
                    throw new Exception("请先选择数据！");
                }

                // Starting with " 1=1 " lets every later condition be appended with "and",
                // whichever branches run.
                string where = " 1=1 ";
                string insideNO = "";
                List<string> marks = null;
                List<string> insideNOList = new List<string>();
                List<long?> wayBillId = new List<long?>();
                // A waybill selection takes precedence, so Marks is ignored whenever bills are
                // selected.
                if (hasSelectedBill)
                {
                    where += $"and t1.Id in @Ids";
                    wayBillId = containerModel.WayBillCollection.Select(i => i.BillId).ToList();
                    if (wayBillId.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                else if (!string.IsNullOrEmpty(containerModel.Marks))
                {
                    // Trailing commas are dropped and the rest is split on commas, so each mark
                    // is bound as its own value in the IN clause.
                    marks = containerModel.Marks.TrimEnd(',').Split(',').ToList();
                    where += "and t1.Marks in @Marks ";
                }

                // The container filter is added on top of the bill or marks filter, and Id wins
                // over InsideNO when both are set.
                if (containerModel.Id.HasValue)
                {
                    where += $" and t3.FID = {containerModel.Id.Value} ";
                }
                else if (!string.IsNullOrEmpty(containerModel.InsideNO))
                {
                    // Example: InsideNO ",A1,B2" loses its leading comma to give "A1,B2". The list
                    // becomes ["A1","B2"] for @InsideNOList, and the caller's
                    // containerModel.InsideNO is rewritten to "('A1','B2')". Substring(0,1) cannot
                    // fail here because the branch requires a non-empty string.
                    insideNO = containerModel.InsideNO;
                    if (containerModel.InsideNO.Substring(0, 1) == ",")
                    {
                        insideNO = insideNO.Substring(1);
                    }

                    containerModel.InsideNO = "(" + insideNO + ")";
                    containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                    insideNOList = insideNO.Split(',').ToList();
                    where += " and t3.FInsideNO in @InsideNOList   ";
                }

                var result = new List<SendWaybillModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Volume and ChargeVolume are the per-unit chargeable value times quantity.
                    // Freight and UnitPrice fall back to the waybill's own amounts when the
                    // T_SAL_WAYBILL_V row is missing.
                    string sql = string.Format(@" select  t1.CustomerName,t1.Marks,t1.Number, ii.FQTY as QTY ,t5.FTEL Tel,t5.FADDRESS Address,t3.FInsideNO InsideNO,t1.GoodsName,
					    ii.FLength Length,ii.FWidth Width,ii.FHeight Height,ii.FChargeableValue*ii.fQTY Volume , t5.FCORPORATENAME CompanyName,t2.FDELIVERYNO DeliveryNo,t2.FINVOICENO InvoiceNo,
                        t2.FContainerId ContainerId,Convert(varchar,t3.FLoadingDate,23) LoadingDate,t5.FCONSIGNEES Consignees,t5.FCOMPANY AS CompanyId,
                        t1.Id WaybillId,t5.FID AS CustomerId,t5.FWeightPrice Price,--重量单价
                        ii.FChargeableValue*ii.fQTY ChargeVolume,isnull(ii.FTotalFreight,t1.TotalAmount) Freight,isnull(ii.FUnitPrice,t1.UnitPrice) UnitPrice,ii.FWeight Weight,t1.TotalAmount
                        from V_SAL_WayBill t1 
						left join T_SAL_WAYBILL_V  ii on ii.FWAYBILLID=t1.Id
						left join T_SAL_Container_W t2 on t1.Id =t2.FWAYBILLID  
                        left join T_SAL_Container t3 on t2.FContainerId=t3.FId                                                    
                        left join T_BD_Customer t5 on t5.FID=t1.CustomerId
                       
                        where  {0} order by t1.Number ", where);

                    // Dapper expands the Ids, Marks and InsideNOList lists into the IN clauses.
                    // Parameters that the built WHERE does not mention are passed as null or empty
                    // lists.
                    result = conn.Query<SendWaybillModel>(sql, new { InsideNO = containerModel.InsideNO, Ids = wayBillId, Marks = marks, InsideNOList = insideNOList }).ToList();
                    if (result != null && result.Count > 0)
                    {
                        for (int i = 0; i < result.Count; i++)
                        {
                            var item = result[i];
                            // Every row starts as CBM and switches to KG only when the freight
                            // check below matches.
                            item.Unit = " CBM";
                            decimal unitPrice = Convert.ToDecimal(item.UnitPrice);
                            string companyId = item.CompanyId.ToString();
                            decimal weight = MIROVIA.Services.LY.DAL.ToolClass.Transformation.ToDecimal(item.Weight, 3);
                            // The default volume is passed to Transformation.ToDecimal with 0.005
                            // added, and a null ChargeVolume counts as 0.
                            decimal chargeVolume = MIROVIA.Services.LY.DAL.ToolClass.Transformation.ToDecimal((item?.ChargeVolume ?? 0) + 0.005m, 2);
                            if (companyId == "2")
                            {
                                // For company "2", weight and volume are rounded up to two
                                // decimals: weight 12.341 becomes 12.35, and volume 1.231 becomes
                                // 1.24.
                                weight = Math.Ceiling(weight * 100) / 100;
                                chargeVolume = Math.Ceiling((item?.ChargeVolume ?? 0) * 100) / 100;
                            }
                            else if (companyId == "1")
                            {
                                // For company "1", dividing by 1000 and multiplying back is exact
                                // for decimals, so weight is simply rounded up to a whole number
                                // (12.3 becomes 13), and volume is set equal to it.
                                weight = Math.Ceiling(weight / 1000 * 1000) / 1000 * 1000;
                                chargeVolume = weight;
                            }

                            // Freight is recomputed as weight times unit price, rounded to 2
                            // decimals and then passed through RoundToNearestCash. Example: 13 × 2
                            // = 26.00.
                            decimal freight = Math.Round(weight * unitPrice, 2);
                            freight = MIROVIA.Services.LY.DAL.ToolClass.Transformation.RoundToNearestCash(freight);
                            // A row is shown per KG only when the recomputed freight equals the
                            // stored Freight and volume equals weight. That holds by construction
                            // for company "1" and otherwise only by coincidence. The unit price is
                            // then divided by 1000, so 2 becomes 0.002.
                            if (freight == item.Freight && chargeVolume == weight)
                            {
                                item.Unit = " KG";
                                item.UnitPrice = item.UnitPrice / 1000;
                            }
                        }

                        // The output folder and the template path both sit under the configured
                        // export root.
                        string exportfilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);

                        string WaybillModelpath = string.Format(@"{0}\{1}", exportfilePath, ExportFilePath.ExportPath);

                        string TemPath = @"Template\东马_发票2.xlsx";
                        string filesPath = string.Format(@"{0}\{1}", exportfilePath, TemPath);

                        FileHelper.DeleteSpecialDirectoryData(WaybillModelpath, 5);
                        string filecurrentType = "";
                        // Rows are ordered by Number, so the file-name suffix comes from the
                        // lowest-numbered row's Marks. It stays empty when that row has no Marks.
                        if (!string.IsNullOrWhiteSpace(result[0].Marks))
                        {
                            filecurrentType = ExcelHeper.RemoveSpecialCharacter(result[0].Marks, "-");
                        }

                        // The check is for a non-null collection, not a non-empty one. Example:
                        // insideNO "A1", Marks "M-01" and 3 rows give "IO_A1_M-01.xlsx" with a
                        // collection and "IO_A1_3M-01.xlsx" without one. When only Id was given,
                        // insideNO is empty and the name starts with "IO__".
                        if (containerModel.WayBillCollection != null)
                        {
                            fileName = "IO_" + ExcelHeper.RemoveSpecialCharacter(insideNO, "-") + "_" + $"{filecurrentType}.xlsx";
                        }
                        else
                        {
                            fileName = "IO_" + ExcelHeper.RemoveSpecialCharacter(insideNO, "-") + "_" + $"{result.Count.ToString() + filecurrentType}.xlsx";
                        }

                        ToolClass.ExportType exportType = ExportType.Excel;
                        // Only "pdf", in any letter case, selects PDF; null or any other value
                        // falls back to Excel.
                        switch (containerModel.ExportType?.ToLower())
                        {
                            case "pdf":
                                exportType = ExportType.Pdf;
                                break;
                            default:
                                exportType = ExportType.Excel;
                                break;
                        }

                        // The name returned by ExcelHeper replaces the composed one and is what
                        // this method returns.
                        fileName = ExcelHeper.ExportSendInvoice_DM(userSession, filesPath, string.Format(@"{0}\{1}", WaybillModelpath, fileName), result, exportType);
                    }
                    else
                    {
                        // An export with no matching rows throws instead of producing an empty
                        // file.
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return fileName;
        }

        /// <summary>
        /// 按客户查询派送发票运单明细
        /// </summary>
        public static List<ContainerWaybillModel> QuerySendInvoiceWaybillByContainer(ContainerModel containerModel)
        {
            // Both an inside number and a customer are required; if either is missing, no query
            // runs and an empty list comes back.
            if (containerModel == null || string.IsNullOrWhiteSpace(containerModel.InsideNO) || !containerModel.CustomerId.HasValue)
            {
                return new List<ContainerWaybillModel>();
            }

            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Id and BillId are both filled with the waybill FID. The WHERE on C turns the
                // left joins into a match that needs a waybill of this customer, and the inside
                // number must match exactly.
                string sql = @"
                SELECT C.FID as Id,
                       C.FID as BillId
                FROM T_SAL_CONTAINER A
                LEFT JOIN T_SAL_CONTAINER_W B ON A.FID = B.FCONTAINERID
                LEFT JOIN T_SAL_WAYBILL C ON C.FID = B.FWAYBILLID
                WHERE A.FINSIDENO = @InsideNO AND C.FCUSTOMERID = @CustomerId";

                return conn.Query<ContainerWaybillModel>(sql, new
                {
                    InsideNO = containerModel.InsideNO,
                    CustomerId = containerModel.CustomerId
                }).ToList();
            }
        }

        /// <summary>
        /// 按客户查询派送发票柜子列表
        /// </summary>
        public static List<ContainerModel> QueryInvoiceContainerByCustomer(ContainerModel containerModel)
        {
            // Without a customer no query runs and an empty list is returned.
            if (containerModel == null || !containerModel.CustomerId.HasValue)
            {
                return new List<ContainerModel>();
            }

            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string FormNOCondition = "";
                // A recognised FormNO (trimmed, lower-cased) adds a fixed shipping-method filter.
                // An unrecognised FormNO adds none and also suppresses the ShippingMethodId
                // branch.
                if (!string.IsNullOrWhiteSpace(containerModel.FormNO))
                {
                    string formNO = containerModel.FormNO.Trim().ToLower();
                    if (formNO == "海运" || formNO == "all_sea")
                    {
                        FormNOCondition = " AND B.FShippingMethodId IN (14,15) ";
                    }
                    else if (formNO == "空运" || formNO == "all_air")
                    {
                        FormNOCondition = " AND B.FShippingMethodId = 16 ";
                    }
                }
                else if (containerModel.ShippingMethodId.HasValue)
                {
                    FormNOCondition = " AND B.FShippingMethodId = @ShippingMethodId ";
                }

                // Only this customer's waybill rows survive the WHERE. The HAVING clause keeps
                // containers with at least one such waybill, all of which carry a non-empty
                // invoice number. The inside-number test matches anywhere in the value, and blank
                // input disables it.
                string sql = @"
SELECT B.FID AS Id,
       B.FINSIDENO AS InsideNO,
       CONVERT(VARCHAR(10), B.FLOADINGDATE, 120) AS LoadingDate,
       S.FNAME AS CabinetTypeName
FROM T_SAL_CONTAINER B
LEFT JOIN T_SAL_CONTAINER_W C ON B.FID = C.FCONTAINERID
LEFT JOIN T_SAL_WAYBILL D ON D.FID = C.FWAYBILLID
LEFT JOIN T_BD_SUPPORTINFO S ON S.FID = B.FShippingMethodId
WHERE D.FCUSTOMERID = @CustomerId
  AND (@InsideNO IS NULL OR @InsideNO = '' OR B.FINSIDENO LIKE @InsideNO)
  " + FormNOCondition + @"
GROUP BY B.FID, B.FINSIDENO, B.FLOADINGDATE, S.FNAME
HAVING COUNT(D.FID) > 0
   AND SUM(CASE WHEN ISNULL(C.FINVOICENO, '') = '' THEN 1 ELSE 0 END) = 0
ORDER BY B.FLOADINGDATE DESC";

                // Example: InsideNO " A1 " is sent as "%A1%", while blank input is sent as "" so
                // the SQL skips the filter. ShippingMethodId is always supplied but only used when
                // the condition references it.
                return conn.Query<ContainerModel>(sql, new
                {
                    CustomerId = containerModel.CustomerId,
                    ShippingMethodId = containerModel.ShippingMethodId,
                    InsideNO = string.IsNullOrWhiteSpace(containerModel.InsideNO) ? "" : "%" + containerModel.InsideNO.Trim() + "%"
                }).ToList();
            }
        }
    }
}
