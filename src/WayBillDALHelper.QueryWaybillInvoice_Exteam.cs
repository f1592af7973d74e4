/*
 * Loads invoice data for a set of waybills chosen by the caller, for export. It checks the
 * selection, turns each waybill's BillId into a numeric key and, if the first item's BillRemarks
 * holds a container id, limits results to that container. It then runs one joined query across the
 * waybill, customer, company, fee and container tables. Rows come back untyped and ordered by
 * waybill id, and an empty selection or an empty result throws instead of returning an empty list.
 */
using System.Collections.Generic;
using System;
using MIROVIA.Services.LY.Library;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Model;
using System.Data;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Returns one row per waybill and container-link pair, so a waybill linked to two
        /// container rows appears twice. A waybill with no fee row still appears, with null fee
        /// columns.
        /// </summary>
        public static List<object> QueryWaybillInvoice_Exteam(UserSession userSession, List<V_WayBillModel> wayBillModelList)
        {
            string TableCode = "";
            var resultData = new List<object>();
            try
            {
                // A null or empty list is rejected up front, so the query never runs with an empty
                // IN list.
                if (wayBillModelList == null || wayBillModelList.Count == 0)
                {
                    throw new Exception("请先选择数据！");
                }
                // The filter starts as an always-true condition so each further restriction can
                // simply be appended as " and ...".
                string strWhere = " 1=1 ";
                string strWhereFee = "";
                List<long> Ids = new List<long>();

                // Dapper expands @Ids from the list bound at query time into one parameter per id.
                // For example, Ids [5, 9] becomes sw.FId in (@Ids1, @Ids2).
                strWhere += string.Format(" and sw.FId in @Ids");

                // Ids keeps the list's length, duplicates included. Output order is set by the
                // ORDER BY in the query, not by the order of this list.
                Ids = wayBillModelList.Select(i => StringHelper.ToLong(i.BillId)).ToList();
                if (Ids.Count < 1)
                {
                    throw new Exception("导出运单数据不能为空！");
                }
                // Only the first item's BillRemarks is read, and it is treated as a container id.
                // The filter is added only when that value converts to a positive number: "57"
                // appends " and sc.FId =57", while a blank or zero value keeps all containers.
                if (!string.IsNullOrWhiteSpace(wayBillModelList[0].BillRemarks) && StringHelper.ToLong(wayBillModelList[0].BillRemarks) > 0)
                {
                    // This condition is on the left-joined container table, so adding it drops
                    // waybills with no container link, because their sc.FId is null.
                    strWhere += string.Format(" and sc.FId =" + StringHelper.ToLong(wayBillModelList[0].BillRemarks));
                }
                // Dapper opens the connection on demand, and the using block disposes it when the
                // block ends, including when an exception is thrown.
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = $@" SELECT
                                                      sw.FID AS Id,
                                                      sw.FRECEVECOMPANY AS ReceveCompany,
                                                      cpn.FCOMPANYNAME AS CompanyName,
                                                      cus.FNUMBER CustomerName,
                                                      cus.FADDRESS AS CustomerAddress,
                                                      cus.FCONSIGNEES AS CustomerContact,
                                                      cus.FTEL AS CustomerTel,
                                                      sc.FInsideNO InsideNO,
                                                      sw.FNUMBER Number,
                                                      sw.FMARKS Marks,
                                                      sw.FQTY QTY,
                                                      sw.FVOLUME Volume,
                                                      fee.FCHARGEVOLUME ChargeVolume,
                                                      fee.FUNITPRICE UnitPrice,
                                                      fee.FSST AS SST,
                                                      fee.FFREIGHT Freight,
                                                      fee.FACTUALPAYMENT TotalAmount,
                                                      fee.FPackingCharge PackingCharge,
                                                      fee.FSPECIALOPERATIONPRICE SpecialOperationPrice,
                                                      fee.FSPECIALOPERATIONUNIT SpecialOperationUnit,
                                                      fee.FSpecialOperationFee SpecialOperationFee,
                                                      fee.FExtrasAmount AS ExtrasAmount,
                                                      fee.FCustomsClearanceFee as CustomsClearanceFee,
                                                      fee.FPayCharge           as PayCharge,
                                                      fee.FOVERWEIGHTFEE       AS OVERWEIGHTFEE,
                                                      fee.FDeliveryCharge      as DeliveryCharge,
                                                      fee.FPreferentialAmount  as PreferentialAmount,
                                                      scw.FINVOICENO InvoiceNo,
                                                      scw.FDELIVERYNO DeliveryNo,
                                                      sc.FID ContainerId,
                                                     fee.FEXTRALONGFEE AS ExtraLongFee,
                                                      scw.FExportIoDate as ExportIoDate
                                                    ,fee.FTax  as Tax
                                                    ,sw.fShippingMethodId as ShippingMethodId
                                                    ,fee.FForkliftFee as ForkliftFee
                                                    ,fee.FOverweightCount as OverweightCount
                                                    ,fee.FOverweightPrice as OverweightPrice
                                                    ,sw.FTrackNO as TrackNO
                                                    FROM
                                                      T_SAL_WayBill sw
                                                      LEFT JOIN T_BD_CUSTOMER cus ON cus.FID= sw.FCUSTOMERID
                                                      LEFT JOIN T_BD_COMPANY cpn ON cpn.FID= cus.FCOMPANY
                                                      LEFT JOIN T_SAL_WayBill_FEE fee ON fee.FWAYBILLID= sw.FID
                                                      LEFT JOIN T_SAL_Container_W scw ON sw.FID= scw.FWAYBILLID
                                                      LEFT JOIN T_SAL_Container sc ON scw.FContainerId= sc.FId 
                                                    WHERE
                                                      {strWhere}
                                                    ORDER BY
                                                      sw.FID";
                    // Query<object> makes Dapper return its dynamic row objects. Their properties
                    // are the column aliases in the SELECT, such as Id, InvoiceNo and TotalAmount.
                    resultData = conn.Query<object>(sql, new { Ids = Ids }).ToList();
                    if (resultData != null && resultData.Count > 0)
                    {
                        return resultData;
                    }
                    else
                    {
                        // No match is reported as an exception, so callers never receive an empty
                        // list.
                        throw new Exception("未找到运单发票信息！");
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, including the validation messages thrown above, is passed on to
                // the caller and not handled here.
                throw ex;
            }
        }
    }
}
