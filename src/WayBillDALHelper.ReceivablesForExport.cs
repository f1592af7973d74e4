/*
 * Builds receivable exports from the SQL Server ledger through Dapper, each method opening its own
 * connection from the configured connection string and closing it before returning.
 * ExportReceivableWaybill_Pelvolin loads waybill header rows and fee totals, loads the other
 * receivable lines in a second query, attaches them to each waybill, and hands the list to
 * ExcelHeper to write a zip from an xlsx template. The four query methods take ids as strings,
 * convert them to long, and return raw dynamic rows. They differ in whether the ids are receivable
 * or waybill ids, whether rows are grouped, and how statement links are joined.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Transactions;
using Dapper;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.Caching;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {

        /// <summary>
        /// 导出应收账单电子档--东马
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportReceivableWaybill_Pelvolin(UserSession userSession, BatchWaybillModel containerModel)
        {
            // Holds the zip file name that is returned; it stays empty until the export rows are
            // found.
            string zipPath = "";
            try
            {
                // Input is checked before any connection is opened, so a null model, a null id
                // list or an empty list fails at once.
                if (containerModel == null || containerModel.WaybillIds == null || containerModel.WaybillIds.Count <= 0)
                    throw new Exception("导出信息不允许为空，请选择账单信息！");

                // Filled by the header query and later enriched in place with each waybill's
                // receivable lines.
                List<SendWaybillModel> waybills = new List<SendWaybillModel>();
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // The query returns one header row per waybill, with dimensions summed from
                    // T_SAL_WAYBILL_V, customer contact and company data, container, loading date
                    // and fee totals. Fees are pivoted per waybill: YDAmount sums YDYF amounts,
                    // SSTAmount sums YDXFS amounts, and UnitPrice is the largest YDYF unit price.
                    // Because the container link is a left join on waybill id, a waybill with
                    // several rows in T_SAL_Container_W comes back once per link. TaxRate carries
                    // the FCODE of the support-info row matched on FENDPORTID.
                    string sqlwaybill = $@" select  t1.CustomerName,t1.Marks,t1.Number, t1.QTY as QTY ,t5.FTEL Tel,t5.FADDRESS Address,t3.FInsideNO InsideNO,t1.GoodsName,
					    ii.Length,ii.Width,ii.Height,ii.Volume,t5.FCORPORATENAME CompanyName,t2.FDELIVERYNO DeliveryNo,t2.FINVOICENO InvoiceNo,t1.DELIVERYEXPRESSNO,
                        t2.FContainerId ContainerId,Convert(varchar,t3.FLoadingDate,23) LoadingDate,t5.FCONSIGNEES Consignees,t1.CompanyId,fee.YDAmount,
                        t1.Id WaybillId,fee.UnitPrice,SSTAmount,
                        t5.FNUMBER AS CustomerNumber,port.FCODE  AS TaxRate
                        from V_SAL_WayBill t1 
						left join (select i.FWAYBILLID,
						sum(i.FLENGTH) Length,sum(i.FWIDTH) Width,sum(i.FHEIGHT) Height,sum(i.FVOLUME)Volume
						 from T_SAL_WAYBILL_V i group by i.FWAYBILLID) ii on ii.FWAYBILLID=t1.Id
						left join T_SAL_Container_W t2 on t1.Id =t2.FWAYBILLID  
                        left join T_SAL_Container t3 on t2.FContainerId=t3.FId                                                    
                        left join T_BD_Customer t5 on t5.FID=t1.CustomerId
                       LEFT JOIN (
                                SELECT 
                                    a.FWAYBILLID,
                                    MAX(CASE WHEN e.FNUMBER = 'YDYF' THEN a.FUNITPRICE END) AS UnitPrice,
                                    SUM(CASE WHEN e.FNUMBER = 'YDYF' THEN a.FAMOUNT ELSE 0 END) AS YDAmount,
                                    SUM(CASE WHEN e.FNUMBER = 'YDXFS' THEN a.FAMOUNT ELSE 0 END) AS SSTAmount
                                FROM T_AR_RECEIVABLE a
                                LEFT JOIN T_BD_SUPPORTINFO e ON e.FID = a.FEXPENSETYPEID
                                WHERE e.FNUMBER IN ('YDYF', 'YDXFS')  -- 过滤条件提前
                                GROUP BY a.FWAYBILLID
                            ) fee ON fee.FWAYBILLID = t1.Id

                        LEFT JOIN T_BD_SUPPORTINFO port on port.FID =  FENDPORTID
                        where  t1.Id in @Ids   ";

                    // Dapper expands @Ids into one parameter per element and maps each column by
                    // its alias onto a SendWaybillModel property.
                    waybills = conn.Query<SendWaybillModel>(sqlwaybill, new { Ids = containerModel.WaybillIds }).ToList();

                    // No matching rows means none of the ids resolved to a waybill, and the else
                    // branch throws instead of writing an empty file.
                    if (waybills != null && waybills.Count > 0)
                    {
                        //筛选除YDXFS外的账单明细
                        string ReceivableInfosSqlstr = "SELECT a.FWAYBILLID as WaybillId,\r\n                                             e.FNUMBER         as ExpenseTypeNumber,\r\n                                             e.FNAME           as ExpenseTypeName,\r\n                                             a.FCHARGEQUANTITY as ChargeQuantity,\r\n                                             a.FEXCHANGERATE   as ExchangeRate,\r\n                                             a.FUNITPRICE      as UnitPrice,\r\n                                             a.FAMOUNT         as Amount\r\n                                      FROM T_AR_RECEIVABLE a\r\n                                               LEFT JOIN T_BD_SUPPORTINFO e ON e.FID = a.FEXPENSETYPEID\r\n                                      where a.FWAYBILLID IN @WaybillIds and e.FNUMBER<>'YDXFS';";

                        // Header rows can repeat a waybill id through the container join, so ids
                        // are made distinct before the detail query, and rows without an id are
                        // skipped so the cast to long cannot fail.
                        var waybillIds = waybills.Where(e => e.WaybillId != null).Select(e => (long)e.WaybillId).Distinct().ToList();//提取所有WaybillId
                        // The WHERE filter drops YDXFS lines. It also drops lines whose expense
                        // type has no match, because a comparison with NULL is never true. YDXFS
                        // amounts therefore reach the export only as SSTAmount in the header.
                        var ReceivableInfos = conn.Query<V_ReceivableInfoModel>(ReceivableInfosSqlstr, new { WaybillIds = waybillIds }).ToList();

                        foreach (var item in waybills)
                        {
                            // Each waybill gets its own list of lines matched by id. A waybill
                            // with no lines gets an empty list, not null, and repeated header rows
                            // each receive the same lines.
                            item.ReceivableInfos = ReceivableInfos.Where(e => e.WayBillId == item.WaybillId).ToList();
                        }

                        // The template and the output folder both sit under the configured export
                        // root, joined with backslashes.
                        var outPutPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        var distPath = $@"{outPutPath}\{ExportFilePath.ExportPath}";
                        string templateName = $@"Template\东马_发票.xlsx";
                        string templatePath = $@"{outPutPath}\{templateName}";

                        // Run before the new zip is created in the same folder.
                        FileHelper.DeleteSpecialDirectoryData(distPath, 5);
                        string fileName = "";
                        if (!String.IsNullOrWhiteSpace(waybills[0].Marks))
                        {
                            fileName = ExcelHeper.RemoveSpecialCharacter(waybills[0].Marks, "-");
                        }
                        // The name is "Inv_" plus the local time as 14 digits from year down to
                        // seconds. Two exports in the same second therefore get the same name.
                        zipPath = "Inv_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip";
                        string resultPath = "";
                        //账单导出压缩成zip
                        resultPath = ExcelHeper.ExportStatement_Pelvolin(userSession, templatePath, distPath + $@"\{zipPath}", waybills);
                    }
                    else
                    {
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the input checks, reaches the caller, so a value is
                // returned only after the export call completes.
                throw ex;
            }
            // Only the file name is returned. The zip itself is written under distPath, so the
            // caller must combine the two to locate it.
            return zipPath;
        }

        /// <summary>
        /// Each string is converted with Convert.ToInt64, so a non-numeric id throws
        /// FormatException and a null entry becomes 0. The query returns one row per receivable and
        /// statement link, ordered by receivable id.
        /// </summary>
        public static List<dynamic> QueryReceivableByIdsForExport(List<string> lstReceivableId)
        {
            List<dynamic> result = new List<dynamic>();
            try
            {
                // An empty list is rejected here because Dapper would otherwise expand IN @Ids
                // into an empty list.
                if (lstReceivableId == null || lstReceivableId.Count <= 0)
                    throw new Exception(String.Format("请传入应收Id"));
                var lstIds = lstReceivableId.Select(item => Convert.ToInt64(item)).ToList();
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // BaseCurrencyAmount converts the statement amount using the calculate type,
                    // which defaults to 1 when null. Type 1 multiplies by the rate and type 2
                    // divides by it, with a null rate (and, for type 2, a zero rate) treated as 1.
                    // For example, 100 at a rate of 4 gives 400 under type 1 and 25 under type 2.
                    // Any other type gives 0. A receivable that sits on several statements returns
                    // one row per statement.
                    string sql = $@" SELECT
                                                      tsw.fid AS Id,
                                                      tsw.FNUMBER ,
                                                      receiveType.FNUMBER AS typeName,
                                                      receiveType.FNAME,
                                                      receive.FUNITPRICE AS UnitPrice,
                                                      stament.FAMOUNT AS Amount,
                                                      receive.FEXCHANGERATE AS ExchangeRate,
                                                      receive.FREMARKS AS Remark,
                                                      cur.FSYSMBOL SysmBol,
                                                      FISORIGINAL AS IsOriginal,
                                                      receive.FCHARGEQUANTITY AS ChargeQuantity,
                                                      ISNULL(receive.FCalculateType, 1) AS CalculateType,
                                                      CASE 
                                                        WHEN ISNULL(receive.FCalculateType, 1) = 1 THEN stament.FAMOUNT * ISNULL(receive.FEXCHANGERATE, 1)
                                                        WHEN ISNULL(receive.FCalculateType, 1) = 2 THEN stament.FAMOUNT / ISNULL(NULLIF(receive.FEXCHANGERATE, 0), 1)
                                                        ELSE 0 
                                                      END AS BaseCurrencyAmount
                                                           
                                                    FROM
                                                      T_AR_RECEIVABLE receive
                                                      LEFT JOIN T_SAL_WAYBILL tsw ON tsw.fid= receive.FWAYBILLID
                                                      INNER JOIN T_BD_SUPPORTINFO receiveType ON receiveType.FID= receive.FEXPENSETYPEID
                                                      LEFT JOIN T_AR_STATEMENTRECEIVABLE stament ON stament.FRECEIVABLEID= receive.FID
                                                      LEFT JOIN T_AR_STATEMENT sta ON sta.FID = stament.FSTATEMENTID
                                                      left join T_BD_CURRENCY cur on cur.FID = receive.FCURRENCYID
                                                    WHERE
                                                      receive.fid IN @Ids order by receive.fid";
                    // Id is the waybill id, not the receivable id, and is null when the receivable
                    // has no waybill. Receivables without an expense type are dropped by the inner
                    // join. A receivable on no statement has a null Amount, which makes
                    // BaseCurrencyAmount null as well.
                    result = conn.Query<dynamic>(sql, new { Ids = lstIds }).ToList();

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// Returns totals per waybill, expense type and statement account period, so one expense
        /// type can yield several rows when its receivables sit in different periods.
        /// </summary>
        private static List<dynamic> QueryWayBillReceivableByIdsForExport(List<string> lstWaybillId)
        {
            List<dynamic> result = new List<dynamic>();
            try
            {
                // Guards the id list before conversion. Each entry then goes through
                // Convert.ToInt64 with the same rules as in QueryReceivableByIdsForExport.
                if (lstWaybillId == null || lstWaybillId.Count <= 0)
                    throw new Exception(String.Format("请传入运单Id"));
                var lstIds = lstWaybillId.Select(item => Convert.ToInt64(item)).ToList();
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // BaseAmount and BaseWriteOffAmount always multiply by the rate and do not
                    // consult the calculate type. A rate of 0 counts as 1, so amounts 10 at rate 0
                    // and 20 at rate 4 give 1×10 + 4×20 = 90. A null rate makes that product null,
                    // and SUM skips it. Receivables on no statement fall into a group with a null
                    // AccountPeriod and a null Amount.
                    string sql = $@" SELECT
                                                      tsw.fid as Id,
                                                      tsw.FNUMBER ,
                                                      receiveType.FNUMBER as typeName,
                                                      receiveType.FNAME,
                                                      sum(stament.FAMOUNT) as Amount,
                                                      sum(receive.FWRITEOFFAMOUNT) AS WriteOffAmount,
                                                      sta.FAccountPeriod as AccountPeriod,
                                                      sum(iif(receive.FEXCHANGERATE = 0,1,receive.FEXCHANGERATE) * stament.FAMOUNT) AS BaseAmount,
                                                      sum(iif(receive.FEXCHANGERATE = 0,1,receive.FEXCHANGERATE) * receive.FWRITEOFFAMOUNT) AS BaseWriteOffAmount
                                                    FROM
                                                    T_AR_RECEIVABLE receive
                                                     inner join T_SAL_WAYBILL tsw on tsw.fid=receive.FWAYBILLID
                                                     inner join T_BD_SUPPORTINFO receiveType on receiveType.FID=receive.FEXPENSETYPEID
                                                     left join T_AR_STATEMENTRECEIVABLE stament on stament.FRECEIVABLEID=receive.FID
                                                     left join T_AR_STATEMENT sta on sta.FID = stament.FSTATEMENTID
                                                    WHERE
                                                      tsw.fid IN @Ids
                                                    GROUP BY
                                                      tsw.fid,
                                                      tsw.FNUMBER,
                                                      receiveType.FNUMBER,
                                                      receiveType.FNAME,
                                                      sta.FAccountPeriod";
                    // The grouping columns plus the sums come back as the dynamic row's members.
                    result = conn.Query<dynamic>(sql, new { Ids = lstIds }).ToList();

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// Takes receivable ids, not waybill ids. It returns one flat row per receivable and
        /// statement link, with customer, channel, port, goods and currency details for a detail
        /// sheet.
        /// </summary>
        private static List<dynamic> QueryWayBillALLReceivableByIdsForExport_XYX(List<string> lstReceivableIds)
        {
            List<dynamic> result = new List<dynamic>();
            try
            {
                if (lstReceivableIds == null || lstReceivableIds.Count <= 0)
                    throw new Exception(String.Format("请传入运单Id"));
                var lstIds = lstReceivableIds.Select(item => Convert.ToInt64(item)).ToList();
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The inner join to T_AR_STATEMENTRECEIVABLE keeps only receivables already
                    // placed on a statement. Amount is the receivable's own amount, not the
                    // statement amount. Both dates use style 23, giving yyyy-mm-dd text.
                    // ToPortName comes from FPortId and FromPortName from FSHIPMENTID.
                    string sql = $@" SELECT
                                                      tsw.fid AS Id,
                                                      cus.FNAME as CustomerName,
                                                      CONVERT ( VARCHAR, stm.FCREATEDATE, 23 ) AS StatementDate,
                                                      CONVERT ( VARCHAR, receive.FCREATEDATE, 23 ) AS CreateDate,
                                                      tsw.FNUMBER as WaybillNumber,
                                                      tsw.FMARKS as Marks,
                                                      t6.FNAME AS ShippingChannelName,
                                                      t13.FName AS FromPortName,
                                                      t12.FName AS ToPortName,
                                                      tsw.FGOODSNAME as GoodsName,
                                                      tsw.FQTY as Qty,
                                                      tsw.FWEIGHT as Weight,
                                                      tsw.FVOLUME as Volume,
                                                      receive.FCHARGEQUANTITY AS ChargeQuantity,
                                                      receiveType.FNAME as ReceiveName,
                                                      receive.FUNITPRICE AS UnitPrice,
                                                      receive.FAMOUNT as Amount,
                                                      cuy.FNUMBER CurrencyNumber,
                                                      receive.FREMARKS as Remark
                                                    FROM
                                                      T_AR_RECEIVABLE receive
                                                      INNER JOIN T_SAL_WAYBILL tsw ON tsw.fid= receive.FWAYBILLID
                                                      INNER JOIN T_BD_SUPPORTINFO receiveType ON receiveType.FID= receive.FEXPENSETYPEID
                                                      inner join T_AR_STATEMENTRECEIVABLE stmR on stmR.FRECEIVABLEID = receive.FID
                                                      left join T_AR_STATEMENT stm on stm.FID = stmR.FSTATEMENTID
                                                      left join T_BD_CUSTOMER cus on cus.FID=tsw.FCUSTOMERID
                                                      LEFT JOIN T_BD_SHIPPINGCHANNELENTRY t6 ON tsw.FSHIPPINGCHANNELID= t6.FID
                                                      LEFT JOIN T_BD_SUPPORTINFO t12 ON tsw.FPortId= t12.FID
                                                      LEFT JOIN T_BD_SUPPORTINFO t13 ON tsw.FSHIPMENTID= t13.FID
                                                      LEFT JOIN T_BD_CURRENCY cuy ON receive.FCURRENCYID = cuy.FID
                                                    WHERE
                                                      receive.fid IN @Ids";
                    // Rows are not ordered, so callers that need a stable order must sort them.
                    result = conn.Query<dynamic>(sql, new { Ids = lstIds }).ToList();

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        /// <summary>
        /// Takes waybill ids and returns every statemented receivable line on those waybills, one
        /// row per statement link, with both the receivable currency and the statement currency.
        /// </summary>
        private static List<dynamic> QueryWayBillALLReceivableByIdsForExport(List<string> lstWaybillId)
        {
            List<dynamic> result = new List<dynamic>();
            try
            {
                if (lstWaybillId == null || lstWaybillId.Count <= 0)
                    throw new Exception(String.Format("请传入运单Id"));
                var lstIds = lstWaybillId.Select(item => Convert.ToInt64(item)).ToList();
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Both statement joins are inner joins, so receivables not yet on a statement
                    // are left out. TotalAmount is the stored FBASECURRENCYAMOUNT and is not
                    // recomputed. CalculateType is returned raw and may be null, unlike
                    // QueryReceivableByIdsForExport, which defaults it to 1.
                    string sql = $@" SELECT
                                                      tsw.fid as Id,
                                                      tsw.FNUMBER ,
                                                      cuy.FNUMBER as CurrencyNumber,
                                                      cuySta.FNUMBER as CurrencyStaNumber,
                                                      receiveType.FNUMBER as typeName,
                                                      receiveType.FNAME, receiveType.FENAME,
                                                        receive.FUNITPRICE as UnitPrice,
                                                        receive.FAMOUNT as Amount,
                                                        FISORIGINAL as IsOriginal,
                                                        receive.FCHARGEQUANTITY as ChargeQuantity,
                                                        receive.FREMARKS as ReciveRemarks,
                                                        receive.FEXCHANGERATE ExchangeRate,
                                                        receive.FBASECURRENCYAMOUNT TotalAmount,
                                                        receive.FCALCULATETYPE CalculateType
                                                    FROM
                                                    T_AR_RECEIVABLE receive
                                                     inner join T_SAL_WAYBILL tsw on tsw.fid=receive.FWAYBILLID
                                                     inner join T_BD_SUPPORTINFO receiveType on receiveType.FID=receive.FEXPENSETYPEID
                                                    inner join T_AR_STATEMENTRECEIVABLE tasr on tasr.FRECEIVABLEID = receive.FID
                                                    inner join T_AR_STATEMENT sta on sta.FID = tasr.FSTATEMENTID
                                                      LEFT JOIN T_BD_CURRENCY cuy ON receive.FCURRENCYID = cuy.FID
                                                      LEFT JOIN T_BD_CURRENCY cuySta ON sta.FCURRENCYID = cuySta.FID
                                                    WHERE
                                                      tsw.fid IN @Ids";
                    // No ORDER BY is applied, so the row order follows whatever plan SQL Server
                    // picks.
                    result = conn.Query<dynamic>(sql, new { Ids = lstIds }).ToList();

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
    }
}
