/*
 * Copies fee rows from a shared result list onto one waybill model, matching rows by Id and
 * choosing the target field by each row's typeName code. Specific fee fields take the first
 * matching row's Amount, while the totals add up every row for that Id, so the rows should already
 * be loaded for the waybill before the call.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.Data.SqlClient;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Mutates orignObject in place and returns nothing; rows whose Id differs are ignored.
        /// </summary>
        private static void SetWayBillFee(List<dynamic> lstResult, V_WayBillModel orignObject)
        {
            // For each code, only the first row with that Id and code is used; if none exists, the
            // field keeps whatever value it already had.
            var migrationFee = lstResult.FirstOrDefault(r => (r.Id == orignObject.Id) && r.typeName == "YDYF");
            if (migrationFee != null)
            {
                orignObject.Freight = StringHelper.ToDecimal(migrationFee.Amount);
            }
            var insuranceCost = lstResult.FirstOrDefault(r => (r.Id == orignObject.Id) && r.typeName == "YDBGF");
            if (insuranceCost != null)
            {
                orignObject.InsuranceCost = StringHelper.ToDecimal(insuranceCost.Amount);
            }
            var refundCost = lstResult.FirstOrDefault(r => (r.Id == orignObject.Id) && r.typeName == "YDTHF");
            if (refundCost != null)
            {
                orignObject.CustomsClearanceFee = StringHelper.ToDecimal(refundCost.Amount);
            }
            var specialOperationFee = lstResult.FirstOrDefault(r => (r.Id == orignObject.Id) && r.typeName == "YDCCF");
            if (specialOperationFee != null)
            {
                orignObject.SpecialOperationFee = StringHelper.ToDecimal(specialOperationFee.Amount);
            }
            var packingCharge = lstResult.FirstOrDefault(r => (r.Id == orignObject.Id) && r.typeName == "YDDBF");
            if (packingCharge != null)
            {
                orignObject.PackingCharge = StringHelper.ToDecimal(packingCharge.Amount);
            }
            var fumigationCost = lstResult.FirstOrDefault(r => (r.Id == orignObject.Id) && r.typeName == "YDXHF");
            if (fumigationCost != null)
            {
                orignObject.FumigationCost = StringHelper.ToDecimal(fumigationCost.Amount);
            }
            var changeCost = lstResult.FirstOrDefault(r => (r.Id == orignObject.Id) && r.typeName == "YDDFF");
            if (changeCost != null)
            {
                orignObject.PayCharge = StringHelper.ToDecimal(changeCost.Amount);
            }
            var termCost = lstResult.FirstOrDefault(r => (r.Id == orignObject.Id) && r.typeName == "YDXFS");
            if (termCost != null)
            {
                orignObject.SST = StringHelper.ToDecimal(termCost.Amount);
            }
            var deliveryCharge = lstResult.FirstOrDefault(r => (r.Id == orignObject.Id) && r.typeName == "YDPSF");
            if (deliveryCharge != null)
            {
                orignObject.DeliveryCharge = StringHelper.ToDecimal(deliveryCharge.Amount);
            }
            var hkgcafCost = lstResult.FirstOrDefault(r => (r.Id == orignObject.Id) && r.typeName == "YDMJF");
            // Unlike the other fee fields, this one is reset to zero first, so it ends as zero
            // when no matching row exists.
            orignObject.BeatingFrameCharge = 0;
            if (hkgcafCost != null)
            {
                orignObject.BeatingFrameCharge = StringHelper.ToDecimal(hkgcafCost.Amount);
            }
            // Totals and the account period are touched only when at least one row matches;
            // otherwise their previous values stay.
            if (lstResult.Any(r => (r.Id == orignObject.Id)))
            {
                orignObject.TotalAmount = 0;
                orignObject.UnReceiveAmount = 0;
                foreach (var fee in lstResult.Where(r => (r.Id == orignObject.Id)))
                {
                    orignObject.TotalAmount += StringHelper.ToDecimal(fee.Amount);
                    // For two matching rows with Amount 100 and WriteOffAmount 40, and Amount 50
                    // and WriteOffAmount 0, TotalAmount becomes 150 and UnReceiveAmount becomes
                    // 110.
                    orignObject.UnReceiveAmount += StringHelper.ToDecimal(fee.Amount) - StringHelper.ToDecimal(fee.WriteOffAmount);
                }
                orignObject.OtherTotalCost = 0;
                // Sums every matching row except the YDYF code, so duplicates and codes without
                // their own field are included here.
                var otherTotalCost = lstResult.Where(r => (r.Id == orignObject.Id && r.typeName != "YDYF"));
                foreach (var otherCostStr in otherTotalCost)
                {
                    orignObject.OtherTotalCost += StringHelper.ToDecimal(otherCostStr.Amount);
                }
                // The period comes from the first matching row; a null AccountPeriod yields null.
                var accountPeriod = lstResult.FirstOrDefault(r => (r.Id == orignObject.Id))?.AccountPeriod?.ToString();
                orignObject.AccountPeriod = accountPeriod;

            }
        }
    }
}
