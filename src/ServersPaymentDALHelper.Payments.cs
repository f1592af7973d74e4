/*
 * Compares incoming payables with the stored values of payables that are already on a statement,
 * inserts a container's extension row, and builds per-container profit reports.
 * QueryStatementPaymentSnapshots loads stored rows keyed by id, HasPaymentChanged checks one
 * incoming payable against its snapshot, and CreatePaymentBlockedFee builds the entry reported
 * when an edit is not applied. The query and insert helpers use the caller's connection and
 * transaction. Both report entry points share one query builder and differ only in the ZGHY
 * filter; the builder returns either a full export list or one page plus a total count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Dapper;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Model.Payment;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 应付与对账单的检查（BatchModifyContainerPaymentInfo 用），整柜扩展信息的添加，散柜/整柜利润报表
    /// </summary>
    public partial class ServersPaymentDALHelper
    {
        /// <summary>
        /// 查询已生成对账单的应付当前值，按应付ID返回
        /// </summary>
        private static Dictionary<long, PaymentStatementSnapshot> QueryStatementPaymentSnapshots(SqlConnection connection, IEnumerable<long?> paymentIds, IDbTransaction transaction)
        {
            // Nulls, non-positive ids and duplicates are dropped before querying. For example, {5,
            // null, 0, 5, 7} becomes [5, 7].
            List<long> ids = paymentIds.Where(i => i != null && i > 0).Select(i => i.Value).Distinct().ToList();
            // When no ids are left, an empty dictionary is returned without a database call, so
            // callers can always do lookups on the result.
            if (ids.Count == 0)
            {
                return new Dictionary<long, PaymentStatementSnapshot>();
            }
            // Only payables with at least one row in T_AR_STATEMENT_PAYMENT come back. An id
            // missing from the dictionary therefore means the payable is not on a statement or
            // does not exist.
            string sql = @"select p.FID Id, p.FEXPENSETYPEID ExpenseTypeId, p.FCHARGEUNIT ChargeUnit, p.FCURRENCYID CurrencyId,
                p.FSERVERSID ServersId, p.FUNITPRICE UnitPrice, p.FCHARGEQUANTITY ChargeQuantity, p.FAMOUNT Amount,
                p.FEXCHANGERATE ExchangeRate, p.FCALCULATETYPE CalculateType, p.FHAPPENDATE HappenDate, p.FREMARKS Remarks
                from T_AR_PAYMENT p
                where p.FID in @Ids and exists (select 1 from T_AR_STATEMENT_PAYMENT s where s.FPAYMENTID = p.FID)";
            // GroupBy and First keep one snapshot per id, because ToDictionary alone would throw
            // on a repeated key.
            return connection.Query<PaymentStatementSnapshot>(sql, new { Ids = ids }, transaction)
                .GroupBy(s => s.Id).ToDictionary(g => g.Key, g => g.First());
        }

        /// <summary>
        /// 传入的应付与已对账的值是否不同（只比较传入了值的字段）
        /// </summary>
        private static bool HasPaymentChanged(PaymentInfoModel payment, PaymentStatementSnapshot stored)
        {
            // A missing snapshot, such as a null from a failed dictionary lookup, counts as
            // changed.
            if (stored == null)
            {
                return true;
            }
            // The checks stop at the first field that differs. HappenDate is compared by DateOf
            // only when supplied. Remarks are compared only when not null, and a stored null
            // remark is read as an empty string, so sending "" against a stored null is not a
            // change.
            return WayBillDALHelper.Differs(payment.ExpenseTypeId, stored.ExpenseTypeId)
                || WayBillDALHelper.Differs(payment.ChargeUnit, stored.ChargeUnit)
                || WayBillDALHelper.Differs(payment.CurrencyId, stored.CurrencyId)
                || WayBillDALHelper.Differs(payment.ServersId, stored.ServersId)
                || WayBillDALHelper.Differs(payment.UnitPrice, stored.UnitPrice)
                || WayBillDALHelper.Differs(payment.ChargeQuantity, stored.ChargeQuantity)
                || WayBillDALHelper.Differs(payment.Amount, stored.Amount)
                || WayBillDALHelper.Differs(payment.ExchangeRate, stored.ExchangeRate)
                || WayBillDALHelper.Differs(payment.CalculateType, stored.CalculateType)
                || (payment.HappenDate != null && WayBillDALHelper.DateOf(payment.HappenDate) != WayBillDALHelper.DateOf(stored.HappenDate))
                || (payment.Remarks != null && payment.Remarks != (stored.Remarks ?? ""));
        }

        /// <summary>
        /// 已生成对账单而未生效的应付
        /// </summary>
        private static StatementBlockedFeeModel CreatePaymentBlockedFee(PaymentInfoModel payment)
        {
            // Id, expense type, currency and amount are copied from the incoming payment, not from
            // the stored snapshot. A fixed remark tells the user the edit did not take effect.
            return new StatementBlockedFeeModel
            {
                Id = payment.Id,
                ExpenseTypeId = payment.ExpenseTypeId,
                CurrencyId = payment.CurrencyId,
                Amount = payment.Amount,
                Remarks = "该应付已生成对账单，修改未生效"
            };
        }

        /// <summary>
        /// 添加整柜扩展信息（T_SAL_CONTAINER_ZG_EXTEND，柜子还没有扩展记录时）
        /// </summary>
        private static void AddContainerExtend(long containerId, ContainerExtendModel extendInfo, SqlConnection con, IDbTransaction tran)
        {
            // The column list and the value list must stay in the same order. Each @name is filled
            // from the property with the same name on the anonymous object below.
            string sql = @"insert T_SAL_CONTAINER_ZG_EXTEND(FCONTAINERID,FBOOKINGCOMPANY,FSONUMBER,FGOODSVOLUME,FCONSIGNEES,FCONSIGNEESPHONE,FBUSINESSCOST,FCONTAINERLOADINGADDRESS,FGOODSNAME,FGOODSWEIGHT,FGOODSQTY,FTRAILER,FDECLARE,FFT,FCONSIGNEEADDRESS,FCLEARANCENOTE,FDELIVERYNOTE,FDELIVERYMETHOD,FDELIVERYDATE,FDISMANTLINGCOMPANY,FCLEARANCECOMPANY,FFECOMPANYANDEXPENSES,FINSURANCECOMPANIESANDFEES,FFILESNOTE,FShipments,FPlant)
                values(@FCONTAINERID,@FBOOKINGCOMPANY,@FSONUMBER,@FGOODSVOLUME,@FCONSIGNEES,@FCONSIGNEESPHONE,@FBUSINESSCOST,@FCONTAINERLOADINGADDRESS,@FGOODSNAME,@FGOODSWEIGHT,@FGOODSQTY,@FTRAILER,@FDECLARE,@FFT,@FCONSIGNEEADDRESS,@FCLEARANCENOTE,@FDELIVERYNOTE,@FDELIVERYMETHOD,@FDELIVERYDATE,@FDISMANTLINGCOMPANY,@FCLEARANCECOMPANY,@FFECOMPANYANDEXPENSES,@FINSURANCECOMPANIESANDFEES,@FFILESNOTE,@FShipments,@FPlant)";
            // The insert runs on the caller's connection and transaction, so it commits or rolls
            // back together with the caller's other work.
            con.Execute(sql, new
            {
                FCONTAINERID = containerId,
                FBOOKINGCOMPANY = extendInfo.BookingCompany,
                FSONUMBER = extendInfo.SONumber,
                FGOODSVOLUME = extendInfo.GoodsVolume,
                FCONSIGNEES = extendInfo.Consignees,
                FCONSIGNEESPHONE = extendInfo.ConsigneesPhone,
                FBUSINESSCOST = extendInfo.BusinessCost,
                FCONTAINERLOADINGADDRESS = extendInfo.ContainerLoadingAddress,
                FGOODSNAME = extendInfo.GoodsName,
                FGOODSWEIGHT = extendInfo.GoodsWeight,
                FGOODSQTY = extendInfo.GoodsQty,
                FTRAILER = extendInfo.Trailer,
                FDECLARE = extendInfo.DeclareInfo,
                FFT = extendInfo.FT,
                FCONSIGNEEADDRESS = extendInfo.ConsigneeAddress,
                FCLEARANCENOTE = extendInfo.ClearanceNote,
                FDELIVERYNOTE = extendInfo.DeliveryNote,
                FDELIVERYMETHOD = extendInfo.DeliveryMethod,
                FDELIVERYDATE = extendInfo.DeliveryDate,
                FDISMANTLINGCOMPANY = extendInfo.DismantlingCompany,
                FCLEARANCECOMPANY = extendInfo.ClearanceCompany,
                FFECOMPANYANDEXPENSES = extendInfo.FeCompanyAndExpenses,
                FINSURANCECOMPANIESANDFEES = extendInfo.InsuranceCompaniesAndFees,
                FFILESNOTE = extendInfo.FilesNote,
                FShipments = extendInfo.Shipments,
                FPlant = extendInfo.Plant
            }, tran);
        }

        /// <summary>
        /// 散柜利润报表：每个柜子一行（不含整柜海运 ZGHY 的柜子）
        /// </summary>
        public static List<ProfitAnalysisReportModel> CabinetProfitAnalysisReport_SG(UserSession userSession, ProfitAnalysisReportModel model, ref int count, bool isExport = false)
        {
            // False selects the not-exists branch. This keeps containers that hold no ZGHY
            // waybill, including containers with no waybills at all.
            return CabinetProfitAnalysisReport(model, false, ref count, isExport);
        }

        /// <summary>
        /// 整柜利润报表：每个柜子一行（装有整柜海运 ZGHY 运单的柜子）
        /// </summary>
        public static List<ProfitAnalysisReportModel> CabinetProfitAnalysisReport_ZG(UserSession userSession, ProfitAnalysisReportModel model, ref int count, bool isExport = false)
        {
            // True keeps only containers holding at least one waybill whose shipping method number
            // is ZGHY.
            return CabinetProfitAnalysisReport(model, true, ref count, isExport);
        }

        /// <summary>
        /// 柜子利润：柜内运单的应收合计（CNY）减去柜子及柜内运单的应付合计（CNY）
        /// </summary>
        private static List<ProfitAnalysisReportModel> CabinetProfitAnalysisReport(ProfitAnalysisReportModel model, bool isZG, ref int count, bool isExport)
        {
            // Parameters built from the model expose its properties by name, for example
            // @LadingNo, @FromPortId and @EndPortId. Extra names are added below for the like
            // filters and the date filters.
            DynamicParameters parameters = new DynamicParameters(model);
            // The filter starts with the ZGHY exists or not-exists clause and gains one and-clause
            // for each search field that is supplied.
            StringBuilder sb = new StringBuilder(isZG ? " and exists " : " and not exists ");
            sb.Append(@"(select 1 from T_SAL_CONTAINER_W scw join T_SAL_WAYBILL w on w.FID = scw.FWAYBILLID
                join T_BD_SUPPORTINFO t7 on t7.FID = w.FSHIPPINGMETHODID where scw.FCONTAINERID = tg1.FID and t7.FNUMBER = 'ZGHY') ");
            if (!string.IsNullOrWhiteSpace(model.InsideNo))
            {
                // The wildcards go into the parameter value, so InsideNo 'A1' matches any inside
                // number that contains A1.
                parameters.Add("InsideNoLike", "%" + model.InsideNo + "%");
                sb.Append(" and tg1.FINSIDENO like @InsideNoLike ");
            }
            if (!string.IsNullOrWhiteSpace(model.ExternalNo))
            {
                parameters.Add("ExternalNoLike", "%" + model.ExternalNo + "%");
                sb.Append(" and tg1.FEXTERNALNO like @ExternalNoLike ");
            }
            if (!string.IsNullOrWhiteSpace(model.LadingNo))
            {
                // LadingNo is bound as given with no added wildcards, so this like matches only
                // the pattern characters the caller includes.
                sb.Append(" and tg1.FLADINGNO like @LadingNo ");
            }
            // A port filter applies only when its id is above 0.
            if (model.FromPortId.HasValue && model.FromPortId.Value > 0)
            {
                sb.Append(" and tg1.FFROMPORTID = @FromPortId ");
            }
            if (model.EndPortId.HasValue && model.EndPortId.Value > 0)
            {
                sb.Append(" and tg1.FENDPORTID = @EndPortId ");
            }
            if (!string.IsNullOrWhiteSpace(model.LoadingDate))
            {
                // The value is expected as two dates joined by ' - '. If it does not split into
                // two parsable dates, the date filter is skipped without an error.
                string[] dateArry = model.LoadingDate.Split(new string[] { " - " }, StringSplitOptions.None);
                DateTime sTime, eTime;
                if (dateArry.Length > 1 && DateTime.TryParse(dateArry[0], out sTime) && DateTime.TryParse(dateArry[1], out eTime))
                {
                    parameters.Add("LoadingStart", sTime.Date);
                    // The end bound is the day after the end date, compared with <, so the whole
                    // last day is included whatever its time part.
                    parameters.Add("LoadingEnd", eTime.Date.AddDays(1));
                    sb.Append(" and tg1.FLOADINGDATE >= @LoadingStart and tg1.FLOADINGDATE < @LoadingEnd ");
                }
            }
            // OUTER APPLY keeps one row per container even when it has no receivables or payables,
            // in which case the totals are NULL. Calculate type 2 divides by the rate: 700 at rate
            // 7 gives 100, and a zero rate gives 0. Other types multiply: 100 at rate 7 gives 700,
            // and a null rate gives 0. A payable counts if it belongs to the container or to any
            // waybill in it, and since it is a single row under the OR it is counted once.
            string from = @" FROM T_SAL_CONTAINER tg1
                OUTER APPLY (SELECT ROUND(SUM(CASE WHEN r.FCALCULATETYPE = 2 THEN ISNULL(r.FAMOUNT / NULLIF(r.FEXCHANGERATE, 0), 0)
                                                   ELSE ISNULL(r.FEXCHANGERATE, 0) * r.FAMOUNT END), 2) AS TotalReceAmount
                             FROM T_SAL_CONTAINER_W scw JOIN T_AR_RECEIVABLE r ON r.FWAYBILLID = scw.FWAYBILLID
                             WHERE scw.FCONTAINERID = tg1.FID) rece
                OUTER APPLY (SELECT ROUND(SUM(CASE WHEN p.FCALCULATETYPE = 2 THEN ISNULL(p.FAMOUNT / NULLIF(p.FEXCHANGERATE, 0), 0)
                                                   ELSE ISNULL(p.FEXCHANGERATE, 0) * p.FAMOUNT END), 2) AS TotalPayAmount
                             FROM T_AR_PAYMENT p
                             WHERE p.FCONTAINERID = tg1.FID
                                OR p.FWAYBILLID IN (SELECT FWAYBILLID FROM T_SAL_CONTAINER_W WHERE FCONTAINERID = tg1.FID)) pay
                WHERE 1 = 1 " + sb;
            // Profit treats a missing total as 0, but the two total columns stay NULL when there
            // is nothing to sum. A missing external number or loading date is shown as '_'.
            string sqlT = @"SELECT tg1.FID AS ContainerId, tg1.FINSIDENO AS InsideNo, ISNULL(tg1.FEXTERNALNO, '_') AS ExternalNo,
                tg1.FLADINGNO AS LadingNo, ISNULL(CONVERT(VARCHAR(10), tg1.FLOADINGDATE, 120), '_') AS LoadingDate,
                rece.TotalReceAmount, pay.TotalPayAmount, ISNULL(rece.TotalReceAmount, 0) - ISNULL(pay.TotalPayAmount, 0) AS TotalProfit"
                + from + " ORDER BY tg1.FLOADINGDATE, tg1.FINSIDENO";
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                if (isExport)
                {
                    // Export returns every matching row, with no paging and no count, so count
                    // keeps the value passed in.
                    return conn.Query<ProfitAnalysisReportModel>(sqlT, parameters, commandTimeout: 600).ToList();
                }
                // A page or limit of 0 falls back to the first 999 rows.
                if (model.page == 0 || model.limit == 0)
                {
                    model.page = 1;
                    model.limit = 999;
                }
                // The offset is limit × (page − 1). For example, page 3 with limit 20 skips 40
                // rows and takes 20.
                string limi = $" OFFSET {model.limit * (model.page - 1)} ROWS FETCH NEXT {model.limit} ROWS ONLY ";
                // The count and the page come back in one round trip. The count uses the same FROM
                // and filters without ORDER BY, and it must be read first because QueryMultiple
                // results are read in order.
                using (var reader = conn.QueryMultiple("SELECT COUNT(1)" + from + ";" + sqlT + limi, parameters, commandTimeout: 600))
                {
                    count = reader.Read<int>().FirstOrDefault();
                    return reader.Read<ProfitAnalysisReportModel>().ToList();
                }
            }
        }
    }
}
