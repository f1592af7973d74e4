/*
 * Builds invoice exports and issues invoice and delivery-order numbers for waybills loaded in
 * containers. Both export methods read waybill, customer, company, fee and container-link rows
 * through one joined SQL query, which Dapper maps into ShippingInvoice objects. They then decide
 * per row whether the charge unit shown is CBM or KG, and pass the list, a template path and an
 * output folder to ExcelHeper, returning the path it produces. The per-waybill export keeps the
 * caller's selection order and applies company-specific rounding; the total export can cover a
 * whole container and prefers summed volume-table figures. GenerateIVDONumber runs in one SQL
 * transaction and either reuses numbers already stored on the container-waybill link rows or takes
 * the next value from a per-company, per-year-month serial tracker row and writes it back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        public static string ExportInvoice_Pelvolin(UserSession userSession, List<V_WayBillModel> wayBillModelList, bool IsDiscount = false)
        {
            string path = "";
            // Divisor applied to UnitPrice when a row switches to KG and its price equals the
            // customer's weight price; for example, 1500 becomes 1.5.
            int flb = 1000;
            // Threshold for the minimum-charge test below: a row can switch to KG only when the
            // recomputed freight exceeds the stored Freight by less than 1, or is below it.
            int end = 1; //转换KG 小数则为1


            try
            {
                // Every element of the list supplies a BillId. Only the first element also
                // supplies the optional container filter (BillRemarks) and the export format.
                // IsDiscount is passed through to the Excel writer unchanged.
                if (wayBillModelList == null || wayBillModelList.Count == 0)
                {
                    throw new Exception("请先选择数据！");
                }

                // Captured before the query so the result rows, which SQL returns in FID order,
                // can be put back into the order the caller selected.
                List<string> numberOrder = wayBillModelList.Select(x => x.Number).ToList();

                string cmdText = " 1=1 ";
                string InsideNo = "";
                List<long> ids = new List<long>();
                // Dapper expands a list parameter used with IN into one parameter per element, so
                // @Ids is bound to the ids list at query time rather than written into the SQL
                // text.
                cmdText += $" and sw.FId in @Ids";
                ids = wayBillModelList.Select(i => StringHelper.ToLong(i.BillId) ).ToList() ;

                if (ids.Count < 1)
                {
                    throw new Exception("导出运单数据不能为空！");
                }


                // The first model's BillRemarks is used as a container id. When it is non-blank
                // and converts to a positive number, only link rows for that container are
                // returned; otherwise a waybill linked to several containers yields one row per
                // container.
                if (!string.IsNullOrWhiteSpace(wayBillModelList[0].BillRemarks) && StringHelper.ToLong(wayBillModelList[0].BillRemarks) >0)
                {
                    cmdText += $" and sc.FId =" + StringHelper.ToLong(wayBillModelList[0].BillRemarks);
                }

                List<ShippingInvoice> invoiceList = new List<ShippingInvoice>();
                #region 本地数据库
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The WHERE clause is inserted through {0}. The LEFT JOINs keep a waybill even
                    // when it has no customer, company, fee or container link, and the missing
                    // columns then come back as null.
                    string sql = string.Format(@" SELECT
                                                      sw.FID AS Id,
                                                      cpn.FID as CompanyId,
                                                      cpn.FCOMPANYNAME AS CompanyName,
                                                      cus.FID AS CustomerId,
                                                      cus.FNUMBER CustomerName,
                                                      cus.FADDRESS AS CustomerAddress,
                                                      cus.FCONSIGNEES AS CustomerContact,
                                                      cus.FTEL AS CustomerTel,
                                                      cus.FCorporateName AS CorporateName,
                                                      sc.FInsideNO InsideNO,
                                                      sw.FNUMBER Number,
                                                      sw.FMARKS Marks,
                                                      sw.FQTY QTY,
                                                      sw.FVOLUME Volume,
                                                      sw.FREMARKS AS Remarks,
                                                      sw.FBillRemarks AS BillRemarks,
                                                      fee.FCHARGEVOLUME ChargeVolume,
                                                      fee.FUNITPRICE UnitPrice,
                                                      fee.FPayCharge PayCharge,
                                                      fee.FSST AS SST,
                                                      fee.FFREIGHT Freight,
                                                      fee.FACTUALPAYMENT TotalAmount,
                                                      fee.FPackingCharge PackingCharge,
                                                      fee.FSPECIALOPERATIONPRICE SpecialOperationPrice,
                                                      fee.FSPECIALOPERATIONUNIT SpecialOperationUnit,
                                                      fee.FSpecialOperationFee SpecialOperationFee,
                                                      fee.FEXTRASAMOUNT ExtrasAmount,
                                                      fee.FINSURANCECOST InsuranceCost,
                                                      fee.FDELIVERYCHARGE DeliveryCharge,
                                                      scw.FINVOICENO InvoiceNo,
                                                      scw.FDELIVERYNO DeliveryNo,
                                                      sw.FReceveCompany ReceveCompany, 
                                                      sc.FID ContainerId,
                                                      sc.FLoadingDate as LoadingDate
                                                     ,fee.FExtraLongFee AS ExtraLongFee
                                                     ,FORMAT(scw.FExportIoDate, 'yyyy-MM-dd') as ExportIoDate
                                                    ,sw.FWEIGHT as Weight
                                                    ,isnull(cus.FWEIGHTPRICE,0) WeightPrice
                                                 
                                                    FROM
                                                      T_SAL_WayBill sw
                                                      LEFT JOIN T_BD_CUSTOMER cus ON cus.FID= sw.FCUSTOMERID
                                                      LEFT JOIN T_BD_COMPANY cpn ON cpn.FID= cus.FCOMPANY
                                                      LEFT JOIN T_SAL_WayBill_FEE fee ON fee.FWAYBILLID= sw.FID
                                                      LEFT JOIN T_SAL_Container_W scw ON sw.FID= scw.FWAYBILLID
                                                      LEFT JOIN T_SAL_Container sc ON scw.FContainerId= sc.FId 
                                                      
                                                    WHERE
                                                      {0}
                                                    ORDER BY
                                                      sw.FID", cmdText);
                    invoiceList = conn.Query<ShippingInvoice>(sql,new { Ids = ids}).ToList();
                    string strJson = JsonConvert.SerializeObject(invoiceList);
                    // IndexOf gives each row the position of its Number in the caller's list.
                    // OrderBy is stable, so rows with equal positions keep their FID order; this
                    // covers a repeated Number, and also a Number missing from the list, which
                    // gets -1 and sorts first.
                    invoiceList = invoiceList.OrderBy(x => numberOrder.IndexOf(x.Number)).ToList();
                    #endregion
                    if (invoiceList != null && invoiceList.Count > 0)
                    {
                        for (int i = 0; i < invoiceList.Count; i++)
                        {
                            var item = invoiceList[i];
                            #region 多物流公司计算规则不同
                            // Every row starts as CBM; only the minimum-charge test below switches
                            // it to KG.
                            item.Unit = " CBM";
                            decimal weightPrice = Convert.ToDecimal(item.WeightPrice);
                            string companyId = item.CompanyId.ToString();
                            decimal weight = Transformation.ToDecimal(item.Weight,3);
                            decimal ChargeVolume = Transformation.ToDecimal(item.ChargeVolume,3);

                            // Company id "2": weight and ChargeVolume are rounded up to two
                            // decimals (1.231 becomes 1.24), and the rounded ChargeVolume is
                            // written back to the row. Company id "1": weight is rounded up to a
                            // whole number (12.3 becomes 13), while the row's ChargeVolume keeps
                            // its queried value. Any other company keeps the converted weight as
                            // it is.
                            if (companyId == "2") //物流公司2 重量和计费数量向上进位到2位小数
                            {
                                weight = Math.Ceiling(weight * 100) / 100;
                                item.ChargeVolume = Math.Ceiling(ChargeVolume * 100) / 100;
                            }
                            else if (companyId == "1")//物流公司 东马KG 向上取整
                            {

                                //东马先向上取整为整数，算出总价后再按规则处理
                                weight = Math.Ceiling(weight / 1000 * 1000) / 1000 * 1000;
                                ChargeVolume = weight;
                            }
                            //东马总价 向上进位
                            decimal unitPrice = item.UnitPrice ?? 0;
                            // Freight is recomputed as weight times unit price, rounded to two
                            // decimals and then passed through RoundToNearestCash. A null
                            // UnitPrice counts as 0, which gives 0.
                            decimal totalPrice = Math.Round((weight * unitPrice), 2);
                            totalPrice = totalPrice.RoundToNearestCash();
                            decimal freight = totalPrice;

                            // Difference between the recomputed and the stored freight. If
                            // item.Freight is null the difference is null, the lifted < comparison
                            // below is false, and the row stays CBM.
                            decimal? transportFees = freight - item.Freight;
                            //最低计费
                            if (transportFees < end && item.ChargeVolume == weight)//客户要求加东马最低计费规则
                            {
                                item.Unit = " KG";
                                // Only a price equal to the customer's weight price is divided.
                                // Other prices, and a null UnitPrice, stay as they are even when
                                // the unit switches to KG.
                                if (item.UnitPrice == weightPrice)//设置了以KG单位收费的价格
                                {
                                    item.UnitPrice = item.UnitPrice / flb;
                                }
                            }

                            #endregion
                        }

                        List<string> otherInvoice = new List<string>();
                        // The output folder and the template both sit under the same configured
                        // export root; the template is read from its Template subfolder.
                        string downLoadPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string downLoadFilePath = string.Format("{0}\\{1}", downLoadPath, ExportFilePath.ExportPath);
                        string templetPath = string.Format("{0}\\{1}", downLoadPath, "Template\\东马_发票.xlsx");
                        FileHelper.DeleteSpecialDirectoryData(downLoadFilePath, 5);

                        // The file name comes from the first row's InsideNO after reordering,
                        // trimmed. A null InsideNO gives "Invoice()", because the null-conditional
                        // Trim yields null and concatenation treats it as empty.
                        InsideNo = invoiceList[0].InsideNO;
                        string deliveryFileName = "Invoice(" + InsideNo?.Trim() + ")";
                        ExportType exportType = ExportType.Excel;
                        // The format is taken from the first model only. ToLower makes the match
                        // case-insensitive, and a null or unrecognised value falls to Excel.
                        switch (wayBillModelList[0].ExportType?.ToLower())
                        {
                            case "pdf":
                                exportType = ExportType.Pdf;
                                break;
                            case "jpg":
                                exportType = ExportType.JPG;
                                break;
                            default:
                                exportType = ExportType.Excel;
                                break;
                        }
                        path = ExcelHeper.ExportInvoice_Pelvolin(userSession, templetPath, downLoadFilePath, deliveryFileName, invoiceList, exportType, IsDiscount);

                    }
                    else
                    {
                        // Reached when no waybill row matched the ids and the optional container
                        // filter.
                        throw new Exception("未找到运单派送单信息！");
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return path;
        }

        /// <summary>
        /// 导出总发票
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel">柜子及选中的运单</param>
        /// <returns></returns>
        public static string ExportTotalInvoice_Pelvolin(UserSession userSession, ContainerModel containerModel)
        {
            // Exports a combined invoice for the waybills in containerModel.WayBillCollection or,
            // when that collection is null or empty, for every waybill linked to
            // containerModel.Id. Unlike the per-waybill export, rows keep the query's FID order,
            // ChargeVolume is not rounded per company, and only rows whose FIsHandleInvoice is '1'
            // are returned.
            string path = "";
            int flb = 1000;

            try
            {
                // A non-empty waybill collection takes precedence over the container id. The
                // method throws only when neither a collection nor an Id is available.
                bool isSelected = containerModel != null && containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0;

                if (containerModel == null || (!containerModel.Id.HasValue && !isSelected))
                {
                    throw new Exception("请先选择数据！");
                }

                string cmdText = " 1=1 ";
                string InsideNo = "";
                List<long?> ids = new List<long?>();
                // Selected waybills are filtered by an FID list; otherwise the whole container is
                // filtered by @Id. Both Id and Ids are passed to Dapper below, but only the one
                // named in the SQL affects the query.
                if (isSelected)
                {
                    cmdText += $" and sw.FID in @Ids ";
                    ids = containerModel.WayBillCollection.Select(i => i.BillId ).ToList() ;

                    if (ids.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                else
                {
                    cmdText += $" and sc.FID = @Id ";
                }

                List<ShippingInvoice> invoiceList = new List<ShippingInvoice>();
                #region 本地数据库
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // For each waybill and unit price, the swv subquery sums quantity times
                    // chargeable value, weight and volume from the volume table. Where such rows
                    // exist, isnull makes them replace the fee table's ChargeVolume, UnitPrice and
                    // Freight and the waybill's Weight and Volume. A waybill whose volume rows
                    // carry two different unit prices therefore appears once per price.
                    string sql = string.Format(@" SELECT
                                                      sw.FID AS Id,
                                                      cpn.FID as CompanyId,
                                                      cpn.FCOMPANYNAME AS CompanyName,
                                                      cus.FID AS CustomerId,
                                                      cus.FNUMBER CustomerName,
                                                      cus.FADDRESS AS CustomerAddress,
                                                      cus.FCONSIGNEES AS CustomerContact,
                                                      cus.FTEL AS CustomerTel,
                                                      cus.FCorporateName AS CorporateName,
                                                      sc.FInsideNO InsideNO,
                                                      sw.FNUMBER Number,
                                                      sw.FMARKS Marks,
                                                      sw.FQTY QTY,
                                                      --sw.FVOLUME Volume,
                                                     isnull(swv.Volume, sw.FVOLUME) Volume,
                                                     isnull(swv.Weight, sw.FWEIGHT ) as Weight,
                                                      sw.FREMARKS AS Remarks,
                                                      sw.FBillRemarks AS BillRemarks,
                                                      --fee.FCHARGEVOLUME ChargeVolume,
                                                     --fee.FUNITPRICE UnitPrice,
                                                     --fee.FFREIGHT Freight,
                                                      isnull(swv.ChargeableValue,fee.FCHARGEVOLUME) ChargeVolume,
                                                      isnull(swv.UnitPrice,fee.FUNITPRICE) UnitPrice,
                                                      isnull(swv.ChargeableValue*UnitPrice,fee.FFREIGHT) Freight,
                                                      fee.FPayCharge PayCharge,
                                                      fee.FSST AS SST,
                                                     
                                                      fee.FACTUALPAYMENT TotalAmount,
                                                      fee.FPackingCharge PackingCharge,
                                                      fee.FSPECIALOPERATIONPRICE SpecialOperationPrice,
                                                      fee.FSPECIALOPERATIONUNIT SpecialOperationUnit,
                                                      fee.FSpecialOperationFee SpecialOperationFee,
                                                      fee.FEXTRASAMOUNT ExtrasAmount,
                                                      fee.FINSURANCECOST InsuranceCost,
                                                      fee.FDELIVERYCHARGE DeliveryCharge,
                                                      scw.FINVOICENO InvoiceNo,
                                                      scw.FDELIVERYNO DeliveryNo,
                                                      sw.FReceveCompany ReceveCompany, 
                                                      sc.FID ContainerId,
                                                      sc.FLoadingDate as LoadingDate
                                                     ,fee.FExtraLongFee AS ExtraLongFee
                                                     ,FORMAT(scw.FExportIoDate, 'yyyy-MM-dd') as ExportIoDate
                                                    --,sw.FWEIGHT as Weight
                                                    ,isnull(cus.FWEIGHTPRICE,0) WeightPrice
                                                    FROM
                                                      T_SAL_WayBill sw
                                                      LEFT JOIN T_BD_CUSTOMER cus ON cus.FID= sw.FCUSTOMERID
                                                      LEFT JOIN T_BD_COMPANY cpn ON cpn.FID= cus.FCOMPANY
 --查询体积表相同体积的单价和计费数量
left join (select sum(FQTY* FChargeableValue) ChargeableValue,FUNITPRICE UnitPrice,FWAYBILLID,sum(FWEIGHT) Weight,sum(FVOLUME) Volume  from  T_SAL_WAYBILL_V group by FUNITPRICE,FWAYBILLID) as swv on swv.FWAYBILLID=sw.FID
                                                      LEFT JOIN T_SAL_WayBill_FEE fee ON fee.FWAYBILLID= sw.FID
                                                      LEFT JOIN T_SAL_Container_W scw ON sw.FID= scw.FWAYBILLID
                                                      LEFT JOIN T_SAL_Container sc ON scw.FContainerId= sc.FId
                                                    WHERE
                                                      {0} AND FIsHandleInvoice = '1'
                                                    ORDER BY
                                                      sw.FID", cmdText);
                    invoiceList = conn.Query<ShippingInvoice>(sql, new { Id = containerModel.Id , Ids = ids}).ToList();
                    string strJson = JsonConvert.SerializeObject(invoiceList);
                    #endregion
                    if (invoiceList != null && invoiceList.Count > 0)
                    {
                        for (int i = 0; i < invoiceList.Count; i++)
                        {
                            var item = invoiceList[i];
                            #region 多物流公司计算规则不同
                            item.Unit = " CBM";
                            decimal weightPrice = Convert.ToDecimal(item.WeightPrice);
                            string companyId = item.CompanyId.ToString();
                            decimal weight = Transformation.ToDecimal(item.Weight,3);
                            // Only company id "2" is rounded here, up to two decimals on weight.
                            // ChargeVolume is left as queried, so for that company the KG test
                            // below needs a stored ChargeVolume that already equals the rounded
                            // weight.
                            if (companyId == "2") //物流公司2 重量向上进位到2位小数
                            {
                                weight = Math.Ceiling(weight * 100) / 100;
                            }

                            //东马总价 向上进位
                            decimal unitPrice = item.UnitPrice ?? 0;
                            decimal totalPrice = Math.Round((weight * unitPrice), 2);
                            totalPrice = totalPrice.RoundToNearestCash();

                            // KG is chosen only when the recomputed, cash-rounded freight equals
                            // the stored Freight exactly and ChargeVolume equals weight. For
                            // example, a weight of 2.5 with UnitPrice 4 gives 10.00 before cash
                            // rounding, and the stored Freight must match the cash-rounded amount.
                            if (totalPrice == item.Freight && item.ChargeVolume == weight)
                            {
                                item.Unit = " KG";
                                // As in the per-waybill export, only a price equal to the
                                // customer's weight price is divided by 1000.
                                if (item.UnitPrice == weightPrice)//设置了以KG单位收费的价格
                                {
                                    item.UnitPrice = item.UnitPrice / flb;
                                }
                            }

                            #endregion
                        }

                        List<string> otherInvoice = new List<string>();
                        string downLoadPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string downLoadFilePath = string.Format("{0}\\{1}", downLoadPath, ExportFilePath.ExportPath);
                        string templetPath = string.Format("{0}\\{1}", downLoadPath, "Template\\东马总发票.xlsx");
                        FileHelper.DeleteSpecialDirectoryData(downLoadFilePath, 5);

                        // In this export the file name comes from the first row in FID order.
                        InsideNo = invoiceList[0].InsideNO;
                        string deliveryFileName = "Invoice(" + InsideNo?.Trim() + ")";
                        path = ExcelHeper.ExportTotalInvoice_Pelvolin(userSession, templetPath, downLoadFilePath, deliveryFileName, invoiceList);

                    }
                    else
                    {
                        throw new Exception("未找到运单派送单信息！");
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;

            }
            return path;
        }

        //生成IV DO编号
        //编号=IV+公司简称+YYMM+流水号
        public static Tuple<string, string> GenerateIVDONumber(DateTime currentDate, string WaybillIds, long ContainerId, UserSession userSession, long? customerId = null)
        {
            //2027年之前固定使用2602作为年月，之后使用yy01
            string CurrentYearMonth;
            // Returns (invoice number, delivery-order number) for the waybills in WaybillIds
            // within ContainerId. The year-month string chosen here is the key of the serial
            // tracker row, so once the year-based form applies, numbering restarts only once per
            // year.
            if (currentDate.Year < 2027)
            {
                CurrentYearMonth = "2602";
            }
            else
            {
                CurrentYearMonth = currentDate.ToString("yy") + "01";
            }


            // Starting value used when no tracker row exists yet for this year-month and company.
            int NewNumber = 1;

            string ivPrefix = "IV-";
            string doPrefix = "DO-";
            V_CustomerModel cusModel = null;
            // Prefixes default to "IV-" and "DO-". A positive customerId whose customer is found,
            // and whose company has an extension row, replaces both with that company's IVPrefix
            // and DOPrefix.
            if (customerId.HasValue && customerId.Value > 0)
            {
                cusModel = CustomerDALHelper.QueryCustomer(new CustomerModel() { Id = customerId.Value, ForbidStatus = "0" }).FirstOrDefault();
                if (cusModel != null)
                {
                    //查客户对应的公司前缀
                    V_CompanyExtendModel cExModel = BaseDataDALHelper.QueryCompanyExtend(new V_CompanyExtendModel() { CompanyId = StringHelper.ToLong(cusModel.Company) });
                    if (cExModel != null)
                    {
                        ivPrefix = cExModel.IVPrefix;
                        doPrefix = cExModel.DOPrefix;
                    }
                }
            }

            // The comma-separated ids are trimmed and converted one by one; a null or blank string
            // gives an empty list.
            List<long> waybillIdList = string.IsNullOrWhiteSpace(WaybillIds) ? new List<long>() : WaybillIds.Split(',').Select(x => StringHelper.ToLong(x.Trim())).ToList();

            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // The connection is opened explicitly because a transaction is started on it, and
                // each query on it below passes trans so all of them run in that transaction.
                conn.Open();

                using (SqlTransaction trans = conn.BeginTransaction())
                {
                    #region  优先用原IV DO编号
                    string queryExistsSql = "select FDELIVERYNO DeliveryNo,FINVOICENO InvoiceNo,FIVDOSERIALNUMBER as IvDoSerialNumber from  T_SAL_Container_W where FWAYBILLID in @WaybillIdList and FCONTAINERID=@ContainerId; ";

                    // Only the first matching link row is read, and it decides for all the
                    // waybills passed whether numbers are returned, reused or newly drawn.
                    var containerWaybillModel = conn.QueryFirstOrDefault<ContainerWaybillModel>(queryExistsSql, new { ContainerId = ContainerId, WaybillIdList = waybillIdList }, trans);
                    // When no link row exists for these waybills in this container, empty strings
                    // are returned and nothing is written. Leaving the using block disposes the
                    // uncommitted transaction.
                    if (containerWaybillModel == null)
                    {
                         return new Tuple<string, string>("", "");
                    }

                    // When both numbers are already stored, they are returned unchanged, so
                    // repeated exports keep the same numbers.
                    if (!string.IsNullOrWhiteSpace(containerWaybillModel.InvoiceNo) && !string.IsNullOrWhiteSpace(containerWaybillModel.DeliveryNo))
                    {
                        return new Tuple<string, string>(containerWaybillModel.InvoiceNo, containerWaybillModel.DeliveryNo);
                    }

                    //如果以前有单号 使用
                    else if (!string.IsNullOrWhiteSpace(containerWaybillModel.IvDoSerailNumber))
                    {

                        
                        // A serial stored earlier is reused with the current prefixes, so the
                        // numbers are rebuilt rather than drawn again. A customer flag other than
                        // 1, or a null flag, stores and returns null for that number.
                        ivPrefix = (cusModel.IsHandleInvoice ?? 0) == 1 ? ivPrefix + containerWaybillModel.IvDoSerailNumber : null;
                        doPrefix = (cusModel.IsHandleDO ?? 0) == 1 ? doPrefix + containerWaybillModel.IvDoSerailNumber : null;
                        DateTime exportDate = DateTime.Now;
                        string sql = "update  T_SAL_Container_W set FINVOICENO=@InvoiceNo,FDELIVERYNO = @DeliveryNo,FExportIoDate = @ExportIoDate where FWAYBILLID in @WaybillIdList and FCONTAINERID=@ContainerId; ";
                       // Writes the rebuilt numbers to every link row of the listed waybills in
                       // this container and stamps the export date with the current time.
                       var effectRow = conn.Execute(sql, new { InvoiceNo = ivPrefix, ContainerId = ContainerId , ExportIoDate=exportDate,DeliveryNo=doPrefix, WaybillIdList = waybillIdList}, trans);
                        trans.Commit();

                        return new Tuple<string, string>(ivPrefix, doPrefix);
                    }

                    #endregion

                    #region 优先使用公司编号
                    //当前年月已经新增的最大序号
                    string companyLastNumberSql = "SELECT FYearMonth YearMonth,FLastNumber LastNumber,FLastUpdateTime LastUpdateTime\r\n                        FROM T_BD_INVOICE_SERIALNUMBERTRACKER WITH (UPDLOCK) WHERE FYearMonth = @YearMonth and FCompanyId = 0 ";
                    // UPDLOCK keeps the selected tracker row locked until the transaction ends, so
                    // a concurrent call for the same year-month and company waits here rather than
                    // reading the same LastNumber. Without a customer the row with FCompanyId 0 is
                    // used; with one, the row for the customer's company is used.
                    if (cusModel != null)
                    {
                        companyLastNumberSql = "SELECT FYearMonth YearMonth,FLastNumber LastNumber,FLastUpdateTime LastUpdateTime,FCompanyId as CompanyId\r\n                        FROM T_BD_INVOICE_SERIALNUMBERTRACKER WITH (UPDLOCK) WHERE FYearMonth = @YearMonth and FCompanyId = @CompanyId";
                    }
                                
                    var companySerialNumberTracker = conn.QueryFirstOrDefault<SerialNumberTracker>(companyLastNumberSql, new { YearMonth = CurrentYearMonth, CompanyId = cusModel?.Company == null ? (long?)null : StringHelper.ToLong( cusModel.Company) }, trans);

                    if (companySerialNumberTracker != null)
                    {
                        // The next number is the stored LastNumber plus one; for example,
                        // LastNumber 41 gives 42, which is written back before the commit.
                        NewNumber = Transformation.ToInt(companySerialNumberTracker.LastNumber) + 1;

                        string updateSql = " UPDATE T_BD_INVOICE_SERIALNUMBERTRACKER SET FLastNumber = @NewNumber,FLastUpdateTime = GETDATE() WHERE FYearMonth = @YearMonth and FCompanyId = 0 ";
                        if(cusModel!=null)
                        {
                            updateSql = " UPDATE T_BD_INVOICE_SERIALNUMBERTRACKER SET FLastNumber = @NewNumber,FLastUpdateTime = GETDATE() WHERE FYearMonth = @YearMonth and FCompanyId = @CompanyId";
                        }
                        conn.Execute(updateSql, new { NewNumber = NewNumber, YearMonth = CurrentYearMonth, CompanyId = StringHelper.ToLong(cusModel.Company) }, trans);
                    }
                    else
                    {
                        // When no row exists for this key yet, one is inserted with LastNumber 1,
                        // and that first number is the one issued.
                        string insertSql = "INSERT INTO T_BD_INVOICE_SERIALNUMBERTRACKER (FYearMonth, FCompanyId,FLastNumber, FLastUpdateTime) VALUES (@YearMonth,@CompanyId, @NewNumber, GETDATE())";
                        conn.Execute(insertSql, new { YearMonth = CurrentYearMonth, NewNumber = NewNumber , CompanyId=StringHelper.ToLong( cusModel.Company) }, trans);
                    }

                    // Year-month followed by the number padded to four digits with zeros. For
                    // example, key "2602" and number 42 give "26020042", so the default invoice
                    // number is "IV-26020042"; numbers above 9999 simply get longer.
                    string newNumber = string.Format("{0}{1:D4}", CurrentYearMonth, NewNumber);
                    // Each number is issued only when its customer flag equals 1; otherwise it
                    // becomes null, although the serial has still been consumed.
                    ivPrefix = (cusModel.IsHandleInvoice ?? 0) == 1 ? ivPrefix + newNumber : null;
                    doPrefix = (cusModel.IsHandleDO ?? 0) == 1 ? doPrefix + newNumber : null;

                    // Link rows are updated only when ids were given. They also store the bare
                    // serial in FIVDOSERIALNUMBER, so a later call can rebuild both numbers from
                    // it.
                    if (!string.IsNullOrWhiteSpace(WaybillIds))
                    {
                        DateTime exportDate = DateTime.Now;
                        string sql = "update  T_SAL_Container_W set FINVOICENO=@InvoiceNo,FDELIVERYNO = @DeliveryNo,FExportIoDate = @ExportIoDate ,FIVDOSERIALNUMBER =@SerialNumber where FWAYBILLID in @WaybillIdList and FCONTAINERID=@ContainerId;";
                        var effectRow = conn.Execute(sql, new { InvoiceNo = ivPrefix, ContainerId = ContainerId, ExportIoDate = exportDate,DeliveryNo=doPrefix, SerialNumber=newNumber, WaybillIdList = waybillIdList }, trans);
                    }
                    #endregion

                    // The commit releases the tracker lock and makes the new LastNumber and the
                    // link-row values visible together.
                    trans.Commit();
                }

            }


            // Despite the variable names, the returned values are the full numbers (prefix plus
            // serial) or null.
            return new Tuple<string, string>(ivPrefix, doPrefix);
        }
    }
}
