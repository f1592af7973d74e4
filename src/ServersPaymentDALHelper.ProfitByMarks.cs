/*
 * Lists waybills whose containers' comma-joined inside numbers begin with CT or ZT, optionally
 * filtered by container number, loading-date range and marks, and works out a profit figure for
 * each row. Filters are gathered into a WHERE fragment that is formatted into one SQL Server
 * query. That query is handed to SqlHelper.MakeSqlPage, which returns the SQL to run and sets
 * iCount. Dapper then runs the result, using receiptModel as the parameter source, and profit is
 * filled in afterwards in memory.
 */
using MIROVIA.Services.LY.DAL.ToolClass;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ServersPaymentDALHelper
    {

        /// <summary>
        /// 利润表_按标记计算
        /// </summary>
        public static List<ReportProfitByMarksModel> ProfitReportByMarks(UserSession userSession, ProfitAnalysisCondition receiptModel, ref int iCount)
        {
            List<ReportProfitByMarksModel> returnValue = new List<ReportProfitByMarksModel>();
            try
            {
                // The 1=1 seed lets every later filter start with "and". tg1.InsideNO is the
                // comma-joined list of the waybill's container numbers, so the LIKE tests only the
                // start of that list.
                var Sql_Where = @" 1=1 and (tg1.InsideNO like 'CT%' or tg1.InsideNO like 'ZT%') ";

                if (!string.IsNullOrWhiteSpace(receiptModel.InsideNo))
                {
                    // The trimmed value is written back because receiptModel itself supplies
                    // @InsideNo to Dapper; the comparison is against the whole joined InsideNO or
                    // ExternalNo string.
                    receiptModel.InsideNo = receiptModel.InsideNo.Trim();
                    Sql_Where += "  and  (tg1.InsideNO = @InsideNo or tg1.ExternalNo = @InsideNo)";
                }
                if (!string.IsNullOrWhiteSpace(receiptModel.BegEndDate))
                {
                    // The range must contain " - ", as in "start - end"; without it,
                    // BegEndDates[1] throws and the catch rethrows.
                    var BegEndDates = receiptModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);

                    // The first DATEDIFF being <=0 means the loading date is on or after the start
                    // day, and the second being >=0 means it is on or before the end day, so both
                    // ends are inclusive by day. Single quotes are doubled because the dates are
                    // embedded as literals, not parameters.
                    Sql_Where += @" and DATEDIFF(dd,tg1.LoadingDate,'" + BegEndDates[0].Replace("'", "''") + "')<=0 and DATEDIFF(dd,tg1.LoadingDate,'" + BegEndDates[1].Replace("'", "''") + "')>=0 ";
                }

                if (!string.IsNullOrWhiteSpace(receiptModel.Marks))
                {
                    receiptModel.Marks = receiptModel.Marks.Trim();
                    // An exact match on the waybill's own FMARKS, bound from the trimmed
                    // receiptModel.Marks.
                    Sql_Where += "  and  t1.FMARKS = @Marks ";
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // {0} is the rounding precision and {1} is the WHERE fragment. A null or zero
                    // volume becomes 1, so the division cannot fail. VolumeUnitPrice uses the RM
                    // total when it is non-zero and otherwise the RMB/CNY total. For example,
                    // RM_SUM null, RMB_SUM 300 and Volume 2 give 150. c.FID > 0 drops waybills
                    // with no container, and a waybill with several containers yields one row per
                    // container.
                    var strSql = string.Format(@"
  SELECT
    w.*,
    Round(
      ( CASE WHEN isnull( w.RM_SUM, 0 ) = 0 THEN w.RMB_SUM / w.Volume ELSE w.RM_SUM / w.Volume END ),
      {0} 
    ) AS VolumeUnitPrice 
  FROM 
    (
    SELECT
      'waybill' AS TableType,
      t1.FID AS WaybillId,
      c.FID AS ContainerId,
      tg1.InsideNO,
      tg1.LoadingDate,
      t1.FMARKS AS Marks,
      t1.FQTY AS QTY,
      t1.FGoodsName AS GoodsName,
    ROUND( CASE WHEN isnull( t1.FVolume, 0 ) = 0 THEN 1 ELSE t1.FVolume END, {0} ) AS Volume,
  t1.FWEIGHT AS Weight,
  t1.FREMARKS AS Remarks,
  (
  SELECT TOP
    1 inn_rece.FUNITPRICE 
  FROM
    T_AR_RECEIVABLE inn_rece
    INNER JOIN T_BD_SUPPORTINFO inn_sup ON inn_sup.fid= inn_rece.FEXPENSETYPEID 
    AND inn_sup.FNUMBER= 'YDYF' 
  WHERE
    FWAYBILLID = t1.fid 
  ) Rece_UnitPrice,
  (
  SELECT SUM
    ( inn_rece.FAMOUNT ) 
  FROM
    T_AR_RECEIVABLE inn_rece
    INNER JOIN T_BD_SUPPORTINFO inn_sup ON inn_sup.fid= inn_rece.FEXPENSETYPEID 
    AND inn_sup.FNUMBER= 'YDYF'
    INNER JOIN T_BD_CURRENCY cur ON cur.fid= inn_rece.FCURRENCYID 
    AND cur.FNUMBER= 'RM' 
  WHERE
    FWAYBILLID = t1.fid 
  ) RM_SUM,
  (
  SELECT SUM
    ( inn_rece.FAMOUNT ) 
  FROM
    T_AR_RECEIVABLE inn_rece
    INNER JOIN T_BD_SUPPORTINFO inn_sup ON inn_sup.fid= inn_rece.FEXPENSETYPEID 
    AND inn_sup.FNUMBER= 'YDYF'
    INNER JOIN T_BD_CURRENCY cur ON cur.fid= inn_rece.FCURRENCYID 
    AND ( cur.FNUMBER= 'RMB' OR cur.FNUMBER= 'CNY' ) 
  WHERE
    FWAYBILLID = t1.fid 
  ) RMB_SUM,
  (
  SELECT TOP
    1 inn_pay.FUNITPRICE 
  FROM
    T_AR_PAYMENT inn_pay
    INNER JOIN T_BD_SUPPORTINFO inn_sup ON inn_sup.fid= inn_pay.FEXPENSETYPEID 
    AND inn_sup.FNUMBER= 'YDYF' 
  WHERE
    FWAYBILLID = t1.fid 
  ) Pay_UnitPrice,
  t1.FCREATEDATE 
FROM T_SAL_WAYBILL t1
  LEFT JOIN T_SAL_CONTAINER_W cw ON cw.FWAYBILLID = t1.FID
  LEFT JOIN T_SAL_CONTAINER c ON c.fid = cw.FCONTAINERID
  LEFT JOIN (
  SELECT
    FWAYBILLID,
    STUFF(
      (
      SELECT
        ',' + CONVERT ( VARCHAR, sc.FINSIDENO ) 
      FROM
        T_SAL_CONTAINER_W scw
        LEFT JOIN T_SAL_CONTAINER sc ON sc.FID= scw.FCONTAINERID 
      WHERE
        a.FWAYBILLID = scw.FWAYBILLID 
      GROUP BY
        sc.FINSIDENO FOR xml path ( '' ) 
      ),
      1,
      1,
      '' 
    ) AS InsideNO,
    STUFF(
      (
      SELECT
        ',' + CONVERT ( VARCHAR, sc.FEXTERNALNO ) 
      FROM
        T_SAL_CONTAINER_W scw
        LEFT JOIN T_SAL_CONTAINER sc ON sc.FID= scw.FCONTAINERID 
      WHERE
        a.FWAYBILLID = scw.FWAYBILLID 
      GROUP BY
        sc.FEXTERNALNO FOR xml path ( '' ) 
      ),
      1,
      1,
      '' 
    ) AS ExternalNo,
    STUFF(
      (
      SELECT
        ',' + CONVERT ( VARCHAR, sc.FLADINGNO ) 
      FROM
        T_SAL_CONTAINER_W scw
        LEFT JOIN T_SAL_CONTAINER sc ON sc.FID= scw.FCONTAINERID 
      WHERE
        a.FWAYBILLID = scw.FWAYBILLID 
      GROUP BY
        sc.FLADINGNO FOR xml path ( '' ) 
      ),
      1,
      1,
      '' 
    ) AS LadingNo,
    STUFF(
      (
      SELECT
        ',' + CONVERT ( VARCHAR ( 100 ), sc.FLoadingDate, 23 ) 
      FROM
        T_SAL_CONTAINER_W scw
        LEFT JOIN T_SAL_CONTAINER sc ON sc.FID= scw.FCONTAINERID 
      WHERE
        a.FWAYBILLID = scw.FWAYBILLID 
      GROUP BY
        sc.FLoadingDate FOR xml path ( '' ) 
      ),
      1,
      1,
      '' 
    ) AS LoadingDate 
  FROM
    T_SAL_CONTAINER_W a 
  GROUP BY
    a.FWAYBILLID 
  ) tg1 ON t1.Fid= tg1.FWAYBILLID 
WHERE
  {1}
  AND c.FID> 0 
  ) AS w 
ORDER BY
  FCREATEDATE DESC", CommonDALHelper.DecimalDigitLength, Sql_Where);

                    // The paging condition and connection go in, and the SQL that is actually
                    // executed comes back, with the total count reported through ref iCount.
                    strSql = SqlHelper.MakeSqlPage(strSql, receiptModel, conn, ref iCount);

                    // Dapper binds @InsideNo and @Marks from receiptModel's properties.
                    returnValue = conn.Query<ReportProfitByMarksModel>(strSql, receiptModel).ToList();

                    if (returnValue != null && returnValue.Count > 0)
                    {
                        // For example, a VolumeUnitPrice of 150 and a Pay_UnitPrice of 120 give a
                        // ProfitTotal of 30.
                        returnValue.ForEach(x =>
                        {
                            // Profit is the volume unit price less the payable (YDYF) unit price.
                            x.ProfitTotal = x.VolumeUnitPrice - x.Pay_UnitPrice;
                        });
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // When no rows match, the list is empty rather than null.
            return returnValue;
        }
    }
}
