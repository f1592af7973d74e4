/*
 * Builds signed-receipt spreadsheets for chosen waybills and returns paged rows of receivable
 * statements. Both export methods follow the same path: they check the id list, open a SQL
 * connection, prune the output folder, query waybill rows through their containers, and pass the
 * list to ExcelHeper with a template folder; they return only the new file name. The _HB export
 * also loads customer columns and per-waybill volume rows, and refuses to export if any waybill
 * has none. QueryWayBillStatement builds two filter strings, one inside a CTE and one on the outer
 * union, and runs a count query and a page query on the same text.
 */
using Dapper;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Returns only the generated file name, not the full path; the workbook itself is written
        /// under the configured export data folder, so the caller must rebuild the location from
        /// the same configuration.
        /// </summary>
        public static string ExportReceiptForm(UserSession userSession,BatchWaybillModel batchWaybill)
        {
            string path = "";
            // A null model, a null list or an empty list is rejected before any database or file
            // work happens.
            if (batchWaybill == null || batchWaybill.WaybillIds == null || batchWaybill.WaybillIds.Count <=0)
            {
                throw new Exception("请至少选择一个运单！");
            }

            // Every exception raised inside this block, including the empty-result check, reaches
            // the caller through the catch below.
            try
            { 
                List<ContainerSendWayBillModel> contiainerWaybillList = new List<ContainerSendWayBillModel>();
                
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var dbData = new List<ContainerSendModel>();

                    string ExportObjPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    // The data folder receives the generated workbook, while the model folder is
                    // passed to ExcelHeper as the template location; both sit under the same
                    // configured root.
                    string dataFolderPath = $"{ExportObjPath}\\{ExportFilePath.ExportPath}";
                    string modelFolderPath = $"{ExportObjPath}\\{ExportFilePath.ExportReceiptForm}";
                    // Older content in the output folder is pruned through FileHelper before the
                    // new workbook is added to it.
                    FileHelper.DeleteSpecialDirectoryData(dataFolderPath, 5);

                    string sqlStr = "";
                    // Rows start from containers and left-join the per-waybill, per-container sums
                    // from T_SAL_CONTAINER_W. The where clause on sw.FID keeps only rows that
                    // reached a waybill, so there is one row per waybill and container pair: a
                    // waybill split over two containers gives two rows, each with its own QTY,
                    // InsideNO and LoadingDate. The ids are joined into the IN list, so [12, 15]
                    // becomes "in (12,15)". Style 23 renders LoadingDate as yyyy-mm-dd text.
                    sqlStr = $@"select sw.FID Id,sw.FMARKS Marks,sw.FNUMBER Number,sw.FADDRESS as ShipAddress,sw.FTel as ShipToTel,sw.FPostcode ShipToPostCode
                                    ,sw.FCONTACTS as ShipToContact,b.QTY,sw.FREMARKS Remarks,sc.FInsideNO InsideNO,Convert(nvarchar, sc.FLoadingDate,23) LoadingDate
									,bp.FCompanyName CompanyName,bp.FCompanyLogo CompanyLogo,bp.FShipToAddr as CompanyAddr,bp.FShipToTel as CompanyTel,bp.FCOMPANYENNAME CompanyEnName
                                    ,bp.FISSHOW IsShow
                                      from T_SAL_CONTAINER sc left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                                        from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as b on b.FCONTAINERID=sc.FID
                                        left join   T_SAL_WayBill sw  on b.FWAYBILLID=sw.FId 
										left join T_BD_PEERSINFO bp on bp.FCOMPANYID=sw.FCOMPANYID
                                      where sw.FID in ({string.Join(",", batchWaybill.WaybillIds)})  order by sw.FID desc, sw.FMARKS";
                    // Dapper maps each column alias onto the ContainerSendWayBillModel property of
                    // the same name.
                    contiainerWaybillList = conn.Query<ContainerSendWayBillModel>(sqlStr).ToList();

                    // An empty result means none of the chosen waybills is loaded in any
                    // container, so no workbook is written.
                    if (contiainerWaybillList == null || contiainerWaybillList.Count <= 0)
                    {
                        throw new Exception("没有查到相关柜子！");
                    }

                    // The name carries local time to the second, so two exports in the same second
                    // get the same name.
                    path = $"签收单_{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                    #region 写入到Excel中
                    bool response = NotStandardRequirementHelper.isListDataIncludeExpressNO();
                    // The workbook is written to dataFolderPath plus the file name, while the
                    // method returns the name alone.
                    string result = ExcelHeper.ExportReceiptForm(userSession, modelFolderPath, $"{dataFolderPath}\\{path}",
                          contiainerWaybillList
                    );
                    #endregion
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return path;
        }

        /// <summary>
        /// Same flow as ExportReceiptForm, plus customer number and name and the per-waybill volume
        /// detail rows. The export is all or nothing: one waybill without detail rows stops the
        /// whole file.
        /// </summary>
        public static string ExportReceiptForm_HB(UserSession userSession, BatchWaybillModel batchWaybill)
        {
            string path = "";
            if (batchWaybill == null || batchWaybill.WaybillIds == null || batchWaybill.WaybillIds.Count <= 0)
            {
                throw new Exception("请至少选择一个运单！");
            }

            try
            {
                List<ContainerSendWayBillModel> contiainerWaybillList = new List<ContainerSendWayBillModel>();

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var dbData = new List<ContainerSendModel>();

                    string ExportObjPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string dataFolderPath = $"{ExportObjPath}\\{ExportFilePath.ExportPath}";
                    string modelFolderPath = $"{ExportObjPath}\\{ExportFilePath.ExportReceiptForm}";
                    FileHelper.DeleteSpecialDirectoryData(dataFolderPath, 5);

                    string sqlStr = "";

                    // Differs from the plain export only by the T_BD_CUSTOMER join, which adds
                    // CustomerNumer (spelled as the model expects) and CustomerName; rows still
                    // come one per waybill and container pair.
                    sqlStr = $@"select sw.FID Id,sw.FMARKS Marks,sw.FNUMBER Number,sw.FADDRESS as ShipAddress,sw.FTel as ShipToTel,sw.FPostcode ShipToPostCode
                                    ,sw.FCONTACTS as ShipToContact,b.QTY,sw.FREMARKS Remarks,sc.FInsideNO InsideNO,Convert(nvarchar, sc.FLoadingDate,23) LoadingDate
									,bp.FCompanyName CompanyName,bp.FCompanyLogo CompanyLogo,bp.FShipToAddr as CompanyAddr,bp.FShipToTel as CompanyTel,bp.FCOMPANYENNAME CompanyEnName
                                    ,bp.FISSHOW IsShow,bc.FNUMBER CustomerNumer,bc.FNAME CustomerName
                                      from T_SAL_CONTAINER sc left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                                        from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as b on b.FCONTAINERID=sc.FID
                                        left join   T_SAL_WayBill sw  on b.FWAYBILLID=sw.FId 
										left join T_BD_PEERSINFO bp on bp.FCOMPANYID=sw.FCOMPANYID
										left join T_BD_CUSTOMER bc on bc.FID=sw.FCUSTOMERID
                                      where sw.FId in ({string.Join(",", batchWaybill.WaybillIds)}) order by sw.FID desc, sw.FMARKS";
                    contiainerWaybillList = conn.Query<ContainerSendWayBillModel>(sqlStr).ToList();

                    if (contiainerWaybillList == null || contiainerWaybillList.Count <= 0)
                    {
                        throw new Exception("没有查到相关收货单信息！");
                    }

                    // Collects the number of every waybill without detail rows, so the error can
                    // list all of them at once instead of stopping at the first.
                    List<string> lackMaterialList = new List<string>();
                    // One extra query runs per row. A waybill that appears in two container rows
                    // is queried twice, and each row gets its own copy of the list.
                    foreach (var item in contiainerWaybillList)
                    {
                        // The isnull(t5.FID,0)>0 condition drops the empty left-join row, so a
                        // waybill without T_SAL_WAYBILL_V rows returns nothing here. The TQTY,
                        // TVolume and TWeight totals come from the waybill itself and repeat on
                        // each detail row.
                        sqlStr = $@"select t5.FLENGTH as Length,t5.FWIDTH as Width,t5.FHEIGHT as Height,t5.FVOLUME as Volume,t3.FSTORAGELOCATION StorageLocation
                                 ,t5.FWEIGHT as Weight,t5.FQTY as QTY,t5.FGOODSNAME as GoodsName,t3.FRemarks Remarks ,t3.FID as WaybillId
                                ,t3.FQTY as TQTY,t3.FVOLUME as TVolume,t3.FWEIGHT as TWeight
									        from  T_SAL_WayBill t3 
									        left join T_SAL_WAYBILL_V t5 on t5.FWAYBILLID=t3.FId 
                                                where t3.FID={item.Id} and isnull(t5.FID,0)>0";
                        var wayBillVolumeCollection = conn.Query<ContainerWayBillVolumeModel>(sqlStr).ToList();
                        if (wayBillVolumeCollection != null && wayBillVolumeCollection.Count > 0)
                        {
                            // The detail list is attached to the row object so ExcelHeper receives
                            // it together with the header data.
                            item.WayBillVolumeCollection = wayBillVolumeCollection;
                        }
                        else
                        {
                            // A waybill that lacks detail and appears in two container rows is
                            // listed twice in the message.
                            lackMaterialList.Add(item.Number);
                        }
                    }
                    if (lackMaterialList != null && lackMaterialList.Count > 0)
                    {
                        // Thrown only after every row has been checked; no workbook is written in
                        // this case.
                        throw new Exception(string.Format("收货单没有材质信息，不可导出签收单！{0}", string.Join(",", lackMaterialList)));
                    }

                    path = $"签收单_{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                    #region 写入到Excel中
                    bool response = NotStandardRequirementHelper.isListDataIncludeExpressNO();
                    // Uses the _HB writer, which receives rows already carrying their
                    // WayBillVolumeCollection.
                    string result = ExcelHeper.ExportReceiptForm_HB(userSession, modelFolderPath, $"{dataFolderPath}\\{path}",
                                          contiainerWaybillList
                    );
                    #endregion
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return path;
        }


        /// <summary>
        /// The caller's model doubles as the Dapper parameter object and is changed in place:
        /// ListKeywords, Keywords and InsideNO are rewritten, and page is turned from one-based to
        /// zero-based. count receives the total row count after all filters, and the return value
        /// holds one page.
        /// </summary>
        public static List<WaybillReceivableModel> QueryWayBillStatement(
UserSession userSession, WaybillReceivableModel waybillReceivable, ref int count)
        {
            var resData = new List<WaybillReceivableModel>();

            try
            {
                // filter is applied inside the BaseStatement CTE and uses the t1, t4 and t6
                // aliases. statementFilter is applied to the outer query and uses the column
                // aliases of the union. Both start as 1=1 so that every later condition can simply
                // begin with "and".
                var filter = " 1=1 ";
                var statementFilter = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(waybillReceivable.BegEndDate))
                {
                    // Expects the range as "start - end" with spaces around the hyphen; a value
                    // without that separator gives one element, and reading index 1 then throws.
                    var begEndDateArr = waybillReceivable.BegEndDate.Split(new[] { " - " }, StringSplitOptions.None);
                    // The date range is skipped whenever keywords are given, so a keyword search
                    // covers all loading dates.
                    if (string.IsNullOrWhiteSpace(waybillReceivable.Keywords))
                    {
                        // The first DATEDIFF is <=0 when LoadingDate is on or after the start day,
                        // the second is >=0 when it is on or before the end day, so both ends are
                        // inclusive by day. A row with a null LoadingDate gives NULL and is
                        // excluded.
                        statementFilter += $" and DATEDIFF(dd,LoadingDate,'{begEndDateArr[0].Replace("'", "''")}')<=0 and DATEDIFF(dd,LoadingDate,'{begEndDateArr[1].Replace("'", "''")}')>=0 ";
                    }
                }
                if (!string.IsNullOrWhiteSpace(waybillReceivable.rowType))
                {
                    // rowType is one of the two literal labels produced by the union below, and
                    // its value is bound from the model property.
                    statementFilter += $" and rowType=@rowType ";
                }
                if (!string.IsNullOrWhiteSpace(waybillReceivable.Keywords))
                {
                    // One keyword per line. Blank lines are dropped, and Trim also strips the
                    // carriage return left over from CRLF input.
                    var keywordsArr = waybillReceivable.Keywords.Split('\n');
                    List<string> lstKeywords = new List<string>();
                    foreach (var item in keywordsArr)
                    {
                        if (!string.IsNullOrWhiteSpace(item))
                        {
                            lstKeywords.Add(item.Trim());
                        }
                    }
                    // Replaces any ListKeywords the caller set; when Keywords is empty, a list
                    // supplied directly by the caller is used as it stands.
                    waybillReceivable.ListKeywords = lstKeywords;
                }
                if (waybillReceivable.ListKeywords != null && waybillReceivable.ListKeywords.Count > 0)
                {
                    // A single keyword becomes a substring LIKE match on the outer columns, while
                    // several keywords become exact matches.
                    if (waybillReceivable.ListKeywords.Count == 1)
                    {
                        statementFilter += $"and (StatementNumber like @Keywords or Number like @Keywords or Marks like @Keywords or InsideNO like @Keywords or TrackNO like @Keywords )";
                        // The % wrapping happens after the filter text is built. Only the bound
                        // value changes, when Dapper reads the property at query time. This branch
                        // matches on the trimmed single list entry.
                        waybillReceivable.Keywords = $"%{waybillReceivable.ListKeywords[0]?.Trim()}%";
                    }
                    else
                    {
                        // Dapper expands @ListKeywords into one parameter per item. A row matches
                        // if its statement number is listed, or if any receivable of its statement
                        // links to a waybill or container whose number, track number, marks,
                        // inside number or external number is listed. The second EXISTS reaches
                        // containers through T_SAL_CONTAINER_W for receivables that carry only a
                        // waybill id. Because the match is per statement, all rows of a matching
                        // statement are kept.
                        statementFilter += $@" and (
                            StatementNumber in @ListKeywords
                            or exists (
                                select 1
                                from T_AR_STATEMENTRECEIVABLE keywordSr
                                inner join T_AR_RECEIVABLE keywordReceivable on keywordReceivable.FID = keywordSr.FRECEIVABLEID
                                left join T_SAL_WAYBILL keywordWaybill on keywordWaybill.FID = keywordReceivable.FWAYBILLID
                                left join T_SAL_CONTAINER keywordContainer on keywordContainer.FID = keywordReceivable.FCONTAINERID
                                where keywordSr.FSTATEMENTID = query.StatementId
                                  and (
                                      keywordWaybill.FNUMBER in @ListKeywords
                                      or keywordWaybill.FTrackNo in @ListKeywords
                                      or keywordWaybill.FMARKS in @ListKeywords
                                      or keywordContainer.FINSIDENO in @ListKeywords
                                      or keywordContainer.FEXTERNALNO in @ListKeywords
                                      or keywordContainer.FMARKS in @ListKeywords
                                  )
                            )
                            or exists (
                                select 1
                                from T_AR_STATEMENTRECEIVABLE keywordSr
                                inner join T_AR_RECEIVABLE keywordReceivable on keywordReceivable.FID = keywordSr.FRECEIVABLEID
                                inner join T_SAL_CONTAINER_W keywordContainerWaybill on keywordContainerWaybill.FWAYBILLID = keywordReceivable.FWAYBILLID
                                inner join T_SAL_CONTAINER keywordContainer on keywordContainer.FID = keywordContainerWaybill.FCONTAINERID
                                where keywordSr.FSTATEMENTID = query.StatementId
                                  and (
                                      keywordContainer.FINSIDENO in @ListKeywords
                                      or keywordContainer.FEXTERNALNO in @ListKeywords
                                      or keywordContainer.FMARKS in @ListKeywords
                                  )
                            )
                        )";
                    }
                }
                // Limits results to customers whose salesperson is the given staff id; the id is
                // converted with ToLong only for this check.
                if (waybillReceivable.SalerId.ToLong() > 0L)
                {
                    filter += $"  and t4.FSALEERID = {waybillReceivable.SalerId}";
                }
                if (waybillReceivable.CurrencyId.ToLong() > 0L)
                {
                    filter += $"  and t1.FCurrencyId = {waybillReceivable.CurrencyId}";
                }
                // AllCompany is inserted as it stands into the IN list, so it must already be a
                // comma-separated list of ids.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    filter += $" and t4.FCompany in ({userSession.AllCompany}) ";
                }

                // Each comma-separated entry is trimmed and converted with ToLong, so "3, 7"
                // becomes "in (3,7)". This condition and the session condition above are both
                // applied, so only companies that are in both lists are kept.
                if (userSession != null && !string.IsNullOrWhiteSpace(waybillReceivable.Company))
                {
                    filter += $" and t4.FCompany in ({string.Join(",", waybillReceivable.Company.Split(',').Select(x => x.Trim().ToLong()))}) ";
                }
                // Applied on top of the two lists above, which narrows the result to a single
                // company.
                if (waybillReceivable.CompanyId > 0)
                {
                    filter += $" and t4.FCompany = {waybillReceivable.CompanyId} ";
                }
                if (waybillReceivable.CustomerId > 0)
                {
                    filter += $" and t1.FCUSTOMERID = {waybillReceivable.CustomerId} ";

                }
                // PayType 1 keeps statements with at least one linked receivable whose FPAYTYPE is
                // 1; any other positive value keeps statements with none; zero or less applies no
                // condition.
                if (waybillReceivable.PayType > 0)
                {
                    if (waybillReceivable.PayType == 1)
                    {
                        filter += $@" AND EXISTS (
                                                SELECT 1 
                                                FROM T_AR_STATEMENTRECEIVABLE a 
                                                INNER JOIN T_AR_RECEIVABLE b 
                                                    ON a.FRECEIVABLEID = b.FID 
                                                    AND b.FPAYTYPE = 1  -- 提前过滤条件
                                                WHERE a.FSTATEMENTID = t1.FID
                                            ) ";
                    }
                    else
                    {
                        filter += $@" AND not EXISTS (
                                                SELECT 1 
                                                FROM T_AR_STATEMENTRECEIVABLE a 
                                                INNER JOIN T_AR_RECEIVABLE b 
                                                    ON a.FRECEIVABLEID = b.FID 
                                                    AND b.FPAYTYPE = 1  -- 提前过滤条件
                                                WHERE a.FSTATEMENTID = t1.FID
                                            ) ";
                    }
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sqlStr = "";
                    // One special status label selects the overdue test; any other value is
                    // treated as a comma-separated list of statuses.
                    if (!string.IsNullOrWhiteSpace(waybillReceivable.WriteoffStatus))
                    {
                        if (waybillReceivable.WriteoffStatus == "已逾期")
                        {
                            // Overdue means the days since the account period start exceed the
                            // customer's t6.FCODE value (0 when missing), and the status is not
                            // Complete. A seven-character period like yyyy-mm gets "-01" appended;
                            // otherwise dots and hyphens are turned into hyphens, so yyyy.mm.dd
                            // becomes yyyy-mm-dd. When TRY_CONVERT cannot parse the period it
                            // returns NULL, and the row drops out.
                            filter += $" and DATEDIFF(\r\n                                                                dd,\r\n                                                              CASE\r\n      \r\n                                                                  WHEN LEN( t1.FAccountPeriod ) = 7 THEN\r\n                                                                  TRY_CONVERT ( DATE, t1.FAccountPeriod + '-01' ) ELSE TRY_CONVERT ( DATE, REPLACE( REPLACE( t1.FAccountPeriod, '-', '.' ), '.', '-' ) ) \r\n                                                                END,\r\n                                                                GETDATE( ) \r\n                                                              ) >isnull(t6.FCODE,0) and t1.FSTATUS<> '{WriteOffStatus.Complete}'";
                        }
                        else
                        {
                            // Quotes are doubled first and commas then become "','", so A,B turns
                            // into ('A','B').
                            filter += $" and t1.FSTATUS in ('{waybillReceivable.WriteoffStatus.Replace("'", "''").Replace(",", "','")}')";
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(waybillReceivable.InsideNO))
                    {
                        // One value searches both the inside and the external container numbers as
                        // a substring.
                        statementFilter += $"and (InsideNO like @InsideNO or ExternalNO like @InsideNO)";
                        // The wildcards are added after the filter text is built; Dapper reads the
                        // changed property when the query runs.
                        waybillReceivable.InsideNO = $"%{waybillReceivable.InsideNO}%";
                    }

                    // BaseStatement applies filter once for both union branches. ReceiptAgg sums,
                    // per statement, the write-off amounts of receipts that are neither audited
                    // nor cancelled. ContainerAgg yields each distinct statement and container
                    // pair through GROUP BY. The leading semicolon ends any earlier statement,
                    // which WITH requires.
                    var baseStatementCte = $@";WITH BaseStatement AS
(
    SELECT
        t1.FID,
        t1.FAccountPeriod,
        t1.FCUSTOMERID,
        t1.FAMOUNT,
        t1.FCREATEDATE,
        t1.FStatus,
        t1.FRemarks,
        t1.FCURRENCYID,
        t1.FWaybillNumber,
        t1.FNUMBER,
        t1.FWriteoffAmount,
        t1.FMARKS,
        t1.FINSIDENO,
        t1.FEXTERNALNO,
        t1.FLOADINGDATE,
        t1.FSTARTDATE,
        t1.FESTIMATEDARRIVALDATE,
        t4.FNUMBER AS CustomerNumber,
        t4.FNAME AS CustomerName,
        sale.FNAME AS SalerName,
        creater.FNAME AS CreaterName
    FROM T_AR_STATEMENT t1
    LEFT JOIN T_BD_CUSTOMER t4 ON t1.FCUSTOMERID = t4.FID
    LEFT JOIN T_BD_STAFF sale ON t4.FSALEERID = sale.FID
    LEFT JOIN T_BD_STAFF creater ON creater.FID = t1.FCREATERID
    LEFT JOIN T_BD_SUPPORTINFO t6 ON t4.F账期 = t6.FID
    WHERE {filter}
),
ReceiptAgg AS
(
    SELECT
        b.FSTATEMENTID,
        SUM(ISNULL(c.FWRITEOFFAMOUNT, 0)) AS UnAuditReceiptAmount
    FROM T_AR_STATEMENTRECEIVABLE b
    INNER JOIN T_AR_RECEIVABLE_R c ON c.FRECEIVABLEID = b.FRECEIVABLEID
    INNER JOIN T_AR_RECEIPT ar ON ar.FID = c.FRECEIPTID
    WHERE ar.FAUDITSTATUS = 0
      AND ar.FCANCELSTATUS = 0
    GROUP BY b.FSTATEMENTID
),
ContainerAgg AS
(
    SELECT
        a.FSTATEMENTID,
        b.FCONTAINERID
    FROM T_AR_STATEMENTRECEIVABLE a
    INNER JOIN T_AR_RECEIVABLE b ON a.FRECEIVABLEID = b.FID
    WHERE b.FCONTAINERID > 0
    GROUP BY a.FSTATEMENTID, b.FCONTAINERID
)";

                    // Bulk rows appear only for statements with a non-empty FWaybillNumber, one
                    // row each, with track numbers, bank names and paid dates each joined into a
                    // comma list by FOR XML PATH, and STUFF removes the leading comma. Container
                    // rows give one row per linked container and take the container's marks,
                    // numbers and dates. A statement with both yields several rows, each repeating
                    // the full Amount; one with neither yields none. UnverifiedAmount treats nulls
                    // as 0, so 1000 and 400 give 600.
                    var querySqlStr = $@"
SELECT *
FROM
(
    SELECT
        main.rowType,
        main.StatementId,
        main.AccountPeriod,
        main.CustomerId,
        main.CustomerNumber,
        main.CustomerName,
        main.SalerName,
        main.Amount,
        main.StorageDate,
        main.Status,
        main.Remarks,
        main.CurrencyId,
        main.Number,
        main.TrackNo,
        main.PaidDate,
        main.AccountName,
        main.StatementNumber,
        main.WriteoffAmount,
        main.UnverifiedAmount,
        main.UnAuditReceiptAmount,
        main.Marks,
        main.InsideNo,
        main.ExternalNO,
        main.LoadingDate,
        main.StartDate,
        main.EstimatedArrivalDate,
        main.CreaterName,
        t5.FNAME AS CurrencyName,
        t5.FNUMBER AS CurrencyNumber,
        t5.FSysmBOL AS SysmBOL
    FROM
    (
        SELECT
            '散货' AS rowType,
            t1.FID AS StatementId,
            t1.FAccountPeriod AS AccountPeriod,
            t1.FCUSTOMERID AS CustomerId,
            t1.CustomerNumber,
            t1.CustomerName,
            t1.SalerName,
            t1.FAMOUNT AS Amount,
            CONVERT(nvarchar(10), t1.FCREATEDATE, 23) AS StorageDate,
            t1.FStatus AS Status,
            t1.FRemarks AS Remarks,
            t1.FCURRENCYID AS CurrencyId,
            t1.FWaybillNumber AS Number,
            ISNULL(track.TrackNo, '') AS TrackNo,
            ISNULL(receiptInfo.PaidDate, '') AS PaidDate,
            ISNULL(receiptInfo.AccountName, '') AS AccountName,
            t1.FNUMBER AS StatementNumber,
            t1.FWriteoffAmount AS WriteoffAmount,
            ISNULL(t1.FAMOUNT, 0) - ISNULL(t1.FWriteoffAmount, 0) AS UnverifiedAmount,
            ISNULL(ra.UnAuditReceiptAmount, 0) AS UnAuditReceiptAmount,
            t1.FMARKS AS Marks,
            t1.FINSIDENO AS InsideNo,
            t1.FEXTERNALNO AS ExternalNO,
            CONVERT(nvarchar(10), t1.FLOADINGDATE, 23) AS LoadingDate,
            CONVERT(nvarchar(10), t1.FSTARTDATE, 23) AS StartDate,
            CONVERT(nvarchar(10), t1.FESTIMATEDARRIVALDATE, 23) AS EstimatedArrivalDate,
            t1.CreaterName
        FROM BaseStatement t1
        LEFT JOIN ReceiptAgg ra ON ra.FSTATEMENTID = t1.FID
        OUTER APPLY
        (
            SELECT
                STUFF(
                (
                    SELECT DISTINCT ',' + CONVERT(varchar(100), d.FTrackNo)
                    FROM T_AR_STATEMENTRECEIVABLE b
                    INNER JOIN T_AR_RECEIVABLE c ON c.FID = b.FRECEIVABLEID
                    INNER JOIN T_SAL_WAYBILL d ON d.FID = c.FWAYBILLID
                    WHERE b.FSTATEMENTID = t1.FID
                      AND ISNULL(d.FTrackNo, '') <> ''
                    FOR XML PATH(''), TYPE
                ).value('.', 'varchar(max)'), 1, 1, '') AS TrackNo
        ) track
        OUTER APPLY
        (
            SELECT
                STUFF(
                (
                    SELECT DISTINCT ',' + CONVERT(varchar(100), ar1.FBANKNAME)
                    FROM T_AR_STATEMENTRECEIVABLE b
                    INNER JOIN T_AR_RECEIVABLE_R c ON c.FRECEIVABLEID = b.FRECEIVABLEID
                    INNER JOIN T_AR_RECEIPT d ON d.FID = c.FRECEIPTID
                    INNER JOIN T_BD_BANKACCOUNT ar1 ON d.FACCOUNTID = ar1.FID
                    WHERE b.FSTATEMENTID = t1.FID
                      AND ISNULL(ar1.FBANKNAME, '') <> ''
                    FOR XML PATH(''), TYPE
                ).value('.', 'varchar(max)'), 1, 1, '') AS AccountName,

                STUFF(
                (
                    SELECT DISTINCT ',' + CONVERT(varchar(10), ar.FPAIDDATE, 23)
                    FROM T_AR_STATEMENTRECEIVABLE b
                    INNER JOIN T_AR_RECEIVABLE_R c ON c.FRECEIVABLEID = b.FRECEIVABLEID
                    INNER JOIN T_AR_RECEIPT ar ON ar.FID = c.FRECEIPTID
                    WHERE b.FSTATEMENTID = t1.FID
                      AND ar.FPAIDDATE IS NOT NULL
                    FOR XML PATH(''), TYPE
                ).value('.', 'varchar(max)'), 1, 1, '') AS PaidDate
        ) receiptInfo
        WHERE ISNULL(t1.FWaybillNumber, '') <> ''

        UNION ALL

        SELECT
            '整柜' AS rowType,
            t1.FID AS StatementId,
            t1.FAccountPeriod AS AccountPeriod,
            t1.FCUSTOMERID AS CustomerId,
            t1.CustomerNumber,
            t1.CustomerName,
            t1.SalerName,
            t1.FAMOUNT AS Amount,
            CONVERT(nvarchar(10), t1.FCREATEDATE, 23) AS StorageDate,
            t1.FStatus AS Status,
            t1.FRemarks AS Remarks,
            t1.FCURRENCYID AS CurrencyId,
            '' AS Number,
            '' AS TrackNo,
            '' AS PaidDate,
            '' AS AccountName,
            t1.FNUMBER AS StatementNumber,
            t1.FWriteoffAmount AS WriteoffAmount,
            ISNULL(t1.FAMOUNT, 0) - ISNULL(t1.FWriteoffAmount, 0) AS UnverifiedAmount,
            ISNULL(ra.UnAuditReceiptAmount, 0) AS UnAuditReceiptAmount,
            t11.FMARKS AS Marks,
            t11.FINSIDENO AS InsideNo,
            t11.FEXTERNALNO AS ExternalNO,
            CONVERT(nvarchar(10), t11.FLOADINGDATE, 23) AS LoadingDate,
            CONVERT(nvarchar(10), t11.FSTARTDATE, 23) AS StartDate,
            CONVERT(nvarchar(10), t11.FESTIMATEDARRIVALDATE, 23) AS EstimatedArrivalDate,
            t1.CreaterName
        FROM BaseStatement t1
        INNER JOIN ContainerAgg t14 ON t14.FSTATEMENTID = t1.FID
        LEFT JOIN T_SAL_CONTAINER t11 ON t11.FID = t14.FCONTAINERID
        LEFT JOIN ReceiptAgg ra ON ra.FSTATEMENTID = t1.FID
    ) AS main
    LEFT JOIN T_BD_CURRENCY t5 ON main.CurrencyId = t5.FID
) query
WHERE {statementFilter}
";
                    // Wraps the same query text, so the total counts rows after both filters and
                    // after the union split, not distinct statements.
                    var countSql = $@"{baseStatementCte}
SELECT COUNT(1)
FROM
(
{querySqlStr}
) t;
";
                    // OFFSET uses the page after the zero-based conversion below: page 3 with
                    // limit 20 becomes 2, skips 40 rows and returns rows 41 to 60.
                    var pageSql = $@"{baseStatementCte}{querySqlStr}
ORDER BY StatementId DESC
OFFSET @page * @limit ROWS FETCH NEXT @limit ROWS ONLY;
";
                    // Dapper binds @rowType, @Keywords, @ListKeywords and @InsideNO from the
                    // model's properties by name; the count runs before page is changed and does
                    // not use it.
                    count = conn.QueryFirstOrDefault<int>(countSql, waybillReceivable);
                    // A page of zero or below is treated as the first page.
                    waybillReceivable.page = waybillReceivable.page > 0 ? waybillReceivable.page - 1 : 0;

                    // Rows map onto WaybillReceivableModel by column alias, so the aliases above
                    // must match its property names.
                    resData = conn.Query<WaybillReceivableModel>(pageSql, waybillReceivable).ToList();

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return resData;
        }
    }
}
