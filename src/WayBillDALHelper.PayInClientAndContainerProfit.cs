/*
 * Reads receivable, container and waybill data from SQL Server through Dapper for a customer's
 * payment list, a container profit export and a delivery invoice export. Each method opens its own
 * SqlConnection from ConfigHelper.GetDBConnectionValue. It builds SQL text in which the
 * interpolated pieces are fixed fragments and the input values are passed as Dapper parameters,
 * maps the rows to V_WayBillModel or dynamic objects, and rethrows whatever it catches. The
 * payment query unions per-waybill and per-container totals of statement amounts minus write-offs,
 * while the export methods take id strings and convert them to long before querying.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 运单数据访问层
    /// </summary>
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Lists one customer's outstanding or written-off amounts, one row per waybill or per
        /// container and currency, filtered by keyword or date range taken from the same model.
        /// </summary>
        public static List<V_WayBillModel> QueryWayBillToPayInClient(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            var list = new List<V_WayBillModel>();

            try
            {

                // Both filters start as 1=1 so each optional condition can be appended with "and"
                // whichever ones apply; sqlWhere belongs to the waybill half of the union and
                // sqlConWhere to the container half.
                string sqlWhere = " 1=1 ";
                string sqlConWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // Wraps the keyword for LIKE and writes it back onto the caller's model, so
                    // the caller sees the changed value and the wrapped form is what becomes
                    // @Keywords; for example ABC is matched as %ABC%.
                    v_WayBillModel.Keywords = string.Format("%{0}%", v_WayBillModel.Keywords);
                    // Waybills match on marks, waybill number or customer name.
                    sqlWhere += " and (t8.FMARKS like @Keywords or t8.FNUMBER like @Keywords or cus.FNAME like @Keywords)";
                    // Containers match on marks, inside number or customer name instead of waybill
                    // number.
                    sqlConWhere += " and (t8.FMARKS like @Keywords or t8.FINSIDENO like @Keywords or cus.FNAME like @Keywords)";
                }

                // DynamicParameters built from the model turns its public properties into
                // parameters, which is where @Keywords and @CustomerId come from, so this line has
                // to run after the keyword is wrapped.
                var parameters = new DynamicParameters(v_WayBillModel);
                // Keywords is tested again here, so the date range is applied only when no keyword
                // was given; a keyword search covers all dates.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate) && string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // BegEndDate must hold two dates separated by " - "; without that separator
                    // Split yields one element and dates[1] throws, which reaches the caller
                    // through the rethrow.
                    var dates = v_WayBillModel.BegEndDate.Split(new[] { " - " }, StringSplitOptions.None);
                    // DATEDIFF in days from the row's date to each bound gives an inclusive
                    // whole-day range, so anything on the begin or end day passes. Waybills are
                    // filtered by creation date and containers by loading date.
                    sqlWhere += " and DATEDIFF(dd,t8.FCreateDate,@QueryBegDate)<=0 and DATEDIFF(dd,t8.FCreateDate,@QueryEndDate)>=0 ";
                    sqlConWhere += " and DATEDIFF(dd,t8.FLOADINGDATE,@QueryBegDate)<=0 and DATEDIFF(dd,t8.FLOADINGDATE,@QueryEndDate)>=0 ";
                    parameters.Add("QueryBegDate", dates[0]);
                    parameters.Add("QueryEndDate", dates[1]);
                }

                // Keeps groups whose summed outstanding amount, statement line amount minus
                // receivable write-off, is positive; lines of 100 and 50 with write-offs of 100
                // and 20 sum to 30, so that group is listed as not fully written off.
                var amountSql = "HAVING SUM ( staD.FAMOUNT - t1.FWRITEOFFAMOUNT ) > 0";     //核销未完毕
                // Only this exact status string switches to the written-off filter; any other
                // value, including empty, keeps the outstanding filter. A group summing to exactly
                // 0 counts as written off.
                if (v_WayBillModel.WriteOffStatus == "已核销")
                {
                    amountSql = "HAVING SUM ( staD.FAMOUNT - t1.FWRITEOFFAMOUNT ) <= 0";    //核销完毕
                }

                // The inner main query groups the customer's statement lines by waybill and by
                // effective currency, which is the statement currency when FISORIGINAL is R and
                // the receivable currency otherwise, so a waybill billed in two currencies yields
                // two rows. ReceiveId, the highest receivable id in the group, supplies
                // WriteOffStatus. InsideNO joins the linked container numbers with FOR XML PATH
                // and strips the leading comma with STUFF, so A and B give "A,B". The second half
                // repeats this per container with empty waybill-only columns and QTY 1, and UNION
                // drops rows that are identical across both halves.
                var strSql = $@"SELECT
                                                      main.WaybillId AS Id,
                                                      t8.FNUMBER Number,
                                                      t8.FMARKS Marks,
                                                      t8.FSTATUS Status,
                                                      (
                                                      SELECT TOP
                                                        1 c1.FCHARGEQUANTITY 
                                                      FROM
                                                        T_AR_RECEIVABLE c1
                                                        INNER JOIN T_BD_SUPPORTINFO c2 ON c2.fid = c1.FEXPENSETYPEID 
                                                      WHERE
                                                        c1.FWAYBILLID = main.WaybillId 
                                                        AND c2.FNUMBER= 'YDYF' 
                                                      ) AS ChargeVolume,
                                                      tr.FWriteoffStatus WriteOffStatus,
                                                      STUFF(
                                                        (
                                                        SELECT
                                                          ',' + sc.FINSIDENO 
                                                        FROM
                                                          T_SAL_CONTAINER_W scw
                                                          LEFT JOIN T_SAL_CONTAINER sc ON sc.FID = scw.FCONTAINERID 
                                                        WHERE
                                                          scw.FWAYBILLID = t8.FID FOR XML PATH ( '' ) 
                                                        ),
                                                        1,
                                                        1,
                                                        '' 
                                                      ) AS InsideNO,
                                                      t8.FTRACKNO AS TrackNo,
                                                      t8.FGOODSNAME AS GoodsName,
                                                      t8.FQTY AS QTY,
                                                      main.CurrencyId,
                                                      t2.FNAME CurrencyName,
                                                      main.Amount AS ActualPayment,
                                                      main.BillAmount AS TotalAmount,
                                                      tsm.FNAME AS ShippingMethodName,
                                                      Convert(nvarchar,t8.FCREATEDATE,23) as CreateDate,
                                                      t8.FREMARKS as Remarks 
                                                    FROM
                                                      (
                                                      SELECT
                                                        t1.FWAYBILLID AS WaybillId,
                                                        MAX ( t1.fid ) AS ReceiveId,
                                                      ( CASE WHEN sta.FISORIGINAL= 'R' THEN sta.FCURRENCYID ELSE t1.FCURRENCYID END ) CurrencyId,
                                                      SUM ( staD.FAMOUNT ) AS BillAmount,
                                                      SUM ( staD.FAMOUNT - t1.FWRITEOFFAMOUNT ) AS Amount 
                                                    FROM
                                                      T_AR_RECEIVABLE t1
                                                      INNER JOIN T_AR_STATEMENTRECEIVABLE staD ON staD.FRECEIVABLEID = t1.FID
                                                      INNER JOIN T_AR_STATEMENT sta ON sta.fid = stad.FSTATEMENTID 
                                                    WHERE
                                                      sta.FCUSTOMERID = @CustomerId 
                                                      and t1.FWAYBILLID > 0
                                                    GROUP BY
                                                      t1.FWAYBILLID,
                                                      ( CASE WHEN sta.FISORIGINAL= 'R' THEN sta.FCURRENCYID ELSE t1.FCURRENCYID END ) 
                                                        {amountSql}
                                                      ) AS main
                                                      LEFT JOIN T_BD_CURRENCY t2 ON main.CurrencyId = t2.FID
                                                      LEFT JOIN T_SAL_WAYBILL t8 ON t8.FId= main.WaybillId
                                                      LEFT JOIN T_BD_SUPPORTINFO tsm ON t8.FSHIPPINGMETHODID= tsm.FID
                                                      LEFT JOIN T_AR_RECEIVABLE tr ON tr.fid = main.ReceiveId
                                                      LEFT JOIN T_BD_CUSTOMER cus ON cus.fid = t8.FCUSTOMERID 
                                                    WHERE
                                                      {sqlWhere} 
                                                      union 
                                                      SELECT
                                                      main.ConotainerId AS Id,
                                                      '' as Number,
                                                      t8.FMARKS Marks,
                                                      t8.FSTATUS Status,
                                                      (
                                                      SELECT TOP
                                                        1 c1.FCHARGEQUANTITY 
                                                      FROM
                                                        T_AR_RECEIVABLE c1
                                                        INNER JOIN T_BD_SUPPORTINFO c2 ON c2.fid = c1.FEXPENSETYPEID 
                                                      WHERE
                                                        c1.FCONTAINERID = main.ConotainerId 
                                                        AND c2.FNUMBER= 'YDYF' 
                                                      ) AS ChargeVolume,
                                                      tr.FWriteoffStatus WriteOffStatus,
                                                      t8.FINSIDENO AS InsideNO,
                                                      '' AS TrackNo,
                                                      '' AS GoodsName,
                                                      '1' AS QTY,
                                                      main.CurrencyId,
                                                      t2.FNAME CurrencyName,
                                                      main.Amount AS ActualPayment,
                                                      main.BillAmount AS TotalAmount,
                                                      '' AS ShippingMethodName,
                                                      Convert(nvarchar,t8.FCREATEDATE,23) as CreateDate,
                                                      t8.FREMARKS as Remarks 
                                                    FROM
                                                      (
                                                      SELECT
                                                        t1.FCONTAINERID AS ConotainerId,
                                                        MAX ( t1.fid ) AS ReceiveId,
                                                      ( CASE WHEN sta.FISORIGINAL= 'R' THEN sta.FCURRENCYID ELSE t1.FCURRENCYID END ) CurrencyId,
                                                      SUM ( staD.FAMOUNT ) AS BillAmount,
                                                      SUM ( staD.FAMOUNT - t1.FWRITEOFFAMOUNT ) AS Amount 
                                                    FROM
                                                      T_AR_RECEIVABLE t1
                                                      INNER JOIN T_AR_STATEMENTRECEIVABLE staD ON staD.FRECEIVABLEID = t1.FID
                                                      INNER JOIN T_AR_STATEMENT sta ON sta.fid = stad.FSTATEMENTID 
                                                    WHERE
                                                      sta.FCUSTOMERID = @CustomerId 
                                                      and t1.FCONTAINERID > 0
                                                    GROUP BY
                                                      t1.FCONTAINERID,
                                                      ( CASE WHEN sta.FISORIGINAL= 'R' THEN sta.FCURRENCYID ELSE t1.FCURRENCYID END ) 
                                                        {amountSql}
                                                      ) AS main
                                                      LEFT JOIN T_BD_CURRENCY t2 ON main.CurrencyId = t2.FID
                                                      LEFT JOIN T_SAL_CONTAINER t8 ON t8.FId= main.ConotainerId
                                                      LEFT JOIN T_AR_RECEIVABLE tr ON tr.fid = main.ReceiveId
                                                      LEFT JOIN T_BD_CUSTOMER cus ON cus.fid = t8.FCUSTOMERID 
                                                    WHERE
                                                      {sqlConWhere}";
                // The connection is disposed when the using block ends, after ToList has read
                // every row.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Query maps columns to V_WayBillModel properties by the aliases in the SQL,
                    // such as Id, ActualPayment and TotalAmount.
                    list = conn.Query<V_WayBillModel>(strSql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the date split or the database call, propagates to the
                // caller; no partial list is returned.
                throw ex;
            }
            // With no matching groups the result is an empty list, not null.
            return list;
        }



        /// <summary>
        /// 根据运单Ids查询对应的集装箱海运利润
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="batchWaybillModel"></param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryContainerProfitByIdsForExport(UserSession userSession, BatchWaybillModel batchWaybillModel)
        {
            // Starts empty so a query that matches nothing returns an empty list.
            var list = new List<V_WayBillModel>();
            try
            {
                // A null model, a null id list or an empty id list are all rejected before any
                // connection is opened.
                if (batchWaybillModel == null || batchWaybillModel.WaybillIds == null || !(batchWaybillModel.WaybillIds.Count > 0))
                {
                    throw new Exception(string.Format("请传入应收Id"));
                }
                // Each id string is converted to long; a non-numeric entry makes Convert.ToInt64
                // throw FormatException, which is rethrown.
                var lstWaybillId = batchWaybillModel.WaybillIds.Select(item => Convert.ToInt64(item)).ToList();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The ids are matched against T_AR_RECEIVABLE.fid, and the containers those
                    // receivables point to are selected. Because of the left joins through
                    // T_SAL_CONTAINER_W, a container linked to three waybills comes back as three
                    // rows with the same Id, each carrying that waybill's number and volume, while
                    // a container with no waybill still appears with null waybill columns. Goods
                    // name, quantity and weight come from the container extension row when present
                    // and fall back to the waybill. The fee columns are constant zeros.
                    string sql = $@"SELECT
                                      ct.FID as Id,
                                      cus.FNAME AS CustomerName,
                                      cus.FNAME AS Consignees,
                                      CONVERT ( VARCHAR ( 100 ), ct.FLOADINGDATE, 23 ) AS LoadingDate,
                                      ct.FINSIDENO AS InsideNO,
                                      ct.FEXTERNALNO AS ExternalNO,
                                      ct.FMarks AS Marks,
                                        0 as ActualDeclaredValue,
                                     isnull( extend.FGoodsName,sw.FGoodsName) AS GoodsName,
                                     isnull( extend.FGoodsQty,sw.FQTY) AS QTY,
                                     isnull( extend.FGoodsWeight,sw.FWEIGHT) AS WWeight,
                                      sw.FNUMBER Number,
                                    sw.FVOLUME Volume,
                                      ct.FRemarks AS Remarks,
                                        0 as Freight,
                                        0 as InsuranceCost,
                                        0 as CustomsClearanceFee,
                                        0 as SpecialOperationFee,
                                        0 as PackingCharge,
                                        0 as FumigationCost,
                                        0 as PayCharge,
                                        0 as SST,
                                        0 as UnitPrice,
                                        '' as CurrencyNumber,
                                        0 as ChargeVolume,
                                      g.fSysmBOL SysmBOL ,sp.FNAME as PortName
                                    FROM
                                      T_SAL_CONTAINER ct
                                      LEFT JOIN T_BD_CUSTOMER cus ON cus.fid = ct.FCUSTOMERID
                                      LEFT JOIN T_SAL_CONTAINER_ZG_EXTEND extend ON extend.FCONTAINERID = ct.FID
                                      LEFT JOIN T_BD_CURRENCY g ON cus.FCURRENCYID= g.FID
                                      left join T_SAL_CONTAINER_W scw on scw.FCONTAINERID=ct.FID
                                      left join T_SAL_WAYBILL sw on sw.FID=scw.FWAYBILLID
                                      Left join T_BD_SUPPORTINFO sp on sp.FID = ct.FENDPORTID
                                    where ct.FID in (select FCONTAINERID from T_AR_RECEIVABLE where fid in @Ids)
                                    order by ct.FLOADINGDATE ";
                    // Dapper expands the @Ids list into an IN list with one parameter per id.
                    list = conn.Query<V_WayBillModel>(sql, new { Ids = lstWaybillId }).ToList();
                }

            }
            catch (Exception ex)
            {
                // Exceptions from validation, conversion or the query reach the caller unchanged
                // in type.
                throw ex;
            }
            return list;
        }


        /// <summary>
        /// 查询运单对应的应收类型信息
        /// </summary>
        /// <param name="lstWaybillId"></param>
        /// <returns></returns>
        private static List<object> QueryContainerReceivableByIdsForExport(List<string> lstWaybillId)
        {
            // The rows are Dapper dynamic rows typed as object, so callers must read the columns
            // Id, typeName, FNAME and Amount by name.
            var list = new List<object>();
            try
            {
                // Rejects a null or empty id list before any database work.
                if (lstWaybillId == null || !(lstWaybillId.Count > 0))
                {
                    throw new Exception(string.Format("请传入运单Id"));
                }
                // Non-numeric id strings throw during conversion, before the connection is opened.
                var listFid = lstWaybillId.Select(item => Convert.ToInt64(item)).ToList();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Totals statement amounts per container and expense type for the given
                    // receivable ids. The left join means a receivable with no statement line
                    // still produces a group, and its Amount is NULL when none of its receivables
                    // have statement lines. The inner join to T_BD_SUPPORTINFO drops receivables
                    // whose expense type is not found.
                    string sqlReceive = $@" SELECT
                                                      receive.FCONTAINERID as Id,
                                                      receiveType.FNUMBER as typeName,
                                                      receiveType.FNAME,
                                                      sum(stament.FAMOUNT) as Amount
                                                    FROM
                                                    T_AR_RECEIVABLE receive
                                                     inner join T_BD_SUPPORTINFO receiveType on receiveType.FID=receive.FEXPENSETYPEID
                                                      left join T_AR_STATEMENTRECEIVABLE stament on stament.FRECEIVABLEID=receive.FID
                                                    WHERE
                                                      receive.fid IN @Ids
                                                    GROUP BY
                                                      receive.FCONTAINERID,
                                                      receiveType.FNUMBER,
                                                      receiveType.FNAME";
                    // Dapper expands @Ids into a parameter list for the IN clause.
                    list = conn.Query<object>(sqlReceive, new { Ids = listFid }).ToList();
                }
            }
            catch (Exception ex)
            {
                // Failures are rethrown to the caller.
                throw ex;
            }
            return list;
        }



        /// <summary>
        /// 查询运单对应的应收类型信息(所有应收信息)
        /// </summary>
        /// <param name="lstWaybillId"></param>
        /// <returns></returns>
        private static List<object> QueryContainerALLReceivableByIdsForExport(List<string> lstWaybillId)
        {
            // Returns one dynamic row per receivable with unit price, currency name and charge
            // quantity, with no grouping or summing.
            var list = new List<object>();
            try
            {
                // Same guard as the grouped variant: a null or empty list throws before querying.
                if (lstWaybillId == null || !(lstWaybillId.Count > 0))
                {
                    throw new Exception(string.Format("请传入运单Id"));
                }
                // Each string id must parse as a long, or Convert.ToInt64 throws.
                var listFid = lstWaybillId.Select(item => Convert.ToInt64(item)).ToList();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Rows are ordered by receivable id so the output order is stable across
                    // calls. The left join to T_BD_CURRENCY keeps receivables whose currency is
                    // missing, leaving CurrencyName null.
                    string sqlReceive = $@" SELECT
                                                      receive.FCONTAINERID as Id,
                                                      receiveType.FNUMBER as typeName,
                                                      receiveType.FNAME,
                                                        receive.FUNITPRICE as UnitPrice,
                                                      cuy.FNAME CurrencyName,
                                                        receive.FCHARGEQUANTITY as ChargeQuantity
                                                    FROM
                                                    T_AR_RECEIVABLE receive
                                                     inner join T_BD_SUPPORTINFO receiveType on receiveType.FID=receive.FEXPENSETYPEID
                                                      LEFT JOIN T_BD_CURRENCY cuy ON receive.FCURRENCYID = cuy.FID
                                                    WHERE
                                                      receive.fid IN @Ids
                                                    order by receive.FID";
                    // Each returned object is a dynamic row whose property names follow the SQL
                    // aliases.
                    list = conn.Query<object>(sqlReceive, new { Ids = listFid }).ToList();
                }
            }
            catch (Exception ex)
            {
                // Failures are rethrown to the caller.
                throw ex;
            }
            return list;
        }




        /// <summary>
        /// 批量导出派送单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillModelList"></param>
        /// <returns></returns>
        public static string ExportInvoice_LY(UserSession userSession, List<V_WayBillModel> wayBillModelList)
        {
            // Holds the generated file name, which is returned only when the export branch runs.
            var exportUrl = "";
            try
            {
                // A null or empty selection is rejected before any database access.
                if (wayBillModelList == null || wayBillModelList.Count == 0)
                {
                    throw new Exception("请先选择数据！");
                }

                // The filter is bound to one waybill id through @Id.
                string sqlWhere = " 1=1 and sw.FId = @Id";


                List<dynamic> lstWayBillModel = new List<dynamic>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Loads delivery and fee details for one waybill, together with the peer
                    // company logo and name for its customer and the logo and name of the peer row
                    // marked as the default address. ExpressPiece sums the piece counts of the
                    // express records linked to the waybill. The left joins keep the waybill even
                    // when the customer, fee, port or channel rows are missing, and several peer
                    // rows for one customer would give several rows.
                    string sql = $@" SELECT
                                                      sw.FID AS Id,
                                                      pee.FCOMPANYLOGO AS CompanyLogo,
                                                      pee.FCOMPANYNAME AS CompanyName,
                                                      ( SELECT TOP 1 FCOMPANYLOGO FROM T_BD_PEERSINFO WHERE FREMARKS = '默认地址' ) AS DefaultCompanyLogo,
                                                      ( SELECT TOP 1 FCOMPANYNAME FROM T_BD_PEERSINFO WHERE FREMARKS = '默认地址' ) AS DefaultCompanyName,
                                                      sw.FGOODSNAME AS GoodsName,
                                                      sw.FQTY AS Qty,
                                                      sw.FWEIGHT AS Weight,
                                                      sw.FVOLUME AS Volume,
                                                      sw.FConsignees AS Consignees,
                                                      sw.FTEL AS Tel,
                                                      sw.FPostcode AS PostCode,
                                                      sw.FAddress AS Address,
                                                      sw.FACTUALDECLAREDVALUE AS ActualDeclaredValue,
                                                      t12.FName AS ToPortName,
                                                      fee.FFREIGHT Freight,
                                                      fee.FACTUALPAYMENT TotalAmount,
                                                      t6.FNAME AS ShippingChannelName,
                                                      ( SELECT SUM ( FPCS ) FROM T_SAL_DELIVERYEXPRESS WHERE fid IN ( SELECT FEXPRESSID FROM T_SAL_WAYBILL_E WHERE FWAYBILLID = sw.FID ) ) AS ExpressPiece 
                                                    FROM
                                                      T_SAL_WayBill sw
                                                      LEFT JOIN T_BD_CUSTOMER cus ON cus.FID= sw.FCUSTOMERID
                                                      LEFT JOIN T_BD_PEERSINFO pee ON pee.FCUSTOMERID = cus.FID
                                                      LEFT JOIN T_SAL_WayBill_FEE fee ON fee.FWAYBILLID= sw.FID
                                                      LEFT JOIN T_BD_SUPPORTINFO t12 ON sw.FPortId= t12.FID
                                                      LEFT JOIN T_BD_SHIPPINGCHANNELENTRY t6 ON sw.FSHIPPINGCHANNELID= t6.FID 
                                                    WHERE
                                                      {sqlWhere}
                                                    ORDER BY
                                                      sw.FID";
                    // Only the first entry's BillId is queried; other entries in the list are not
                    // read.
                    lstWayBillModel = conn.Query<dynamic>(sql, new { Id = wayBillModelList[0].BillId }).ToList();
                    if (lstWayBillModel != null && lstWayBillModel.Count > 0)
                    {
                        // The export folder and the template path are both built under the
                        // configured export root, joined with backslashes.
                        var exportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        //导出文件目录
                        var folderExportUrl = string.Format("{0}\\{1}", exportPath, ExportFilePath.ExportPath);
                        //excel模板目录
                        var folderTemplateUrl = string.Format("{0}\\{1}", exportPath, "Template\\LYInvoiceList.xlsx");

                        // Runs before the new file is written, so the helper's clean-up of the
                        // export folder cannot affect the file created below.
                        FileHelper.DeleteSpecialDirectoryData(folderExportUrl, 5);

                        //构建导出文件名
                        var fileName = "LY" + DateTime.Now.ToString("yyMMddHHmm") + "Invoice";
                        // The returned value is only the file name with a .pdf extension, not the
                        // full path; callers combine it with the export folder themselves.
                        exportUrl = string.Format("{0}.pdf", fileName);

                        // The template is an xlsx workbook, and only the first returned row is
                        // passed to ExcelHeper, which receives the full output path.
                        string result = ExcelHeper.ExportInvoice_LY(userSession, folderTemplateUrl, string.Format("{0}\\{1}", folderExportUrl, exportUrl), lstWayBillModel[0]);
                    }
                    else
                    {
                        // Reached when the id matches no waybill, so no file is produced.
                        throw new Exception("未找到运单派送单信息！");
                    }


                }
            }
            catch (Exception ex)
            {
                // Errors from validation, the query or the Excel step are rethrown and exportUrl
                // is not returned.
                throw ex;
            }
            return exportUrl;
        }
    }
}
