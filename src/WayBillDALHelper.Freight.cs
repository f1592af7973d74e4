/*
 * Computes a waybill's weight-based freight from the price list entries of the customer's price
 * scheme for the waybill's sales channel, choosing entries by zone id. It checks the customer,
 * channel and zone list, then loads the entries in order of start weight. It derives a chargeable
 * weight from the actual and volumetric weights. It then walks the weight bands, adding
 * first-weight and per-unit charges until it reaches the band that holds the weight, where it
 * fills the fee model and returns. If no band holds the weight, the model comes back without a
 * freight set here.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 按分区价目表计算运费（分区公司用，TryFreight 调用）：与 CalWaybillBillingValue 的按重计费相同，
        /// 只是价目表明细按分区 FZONEID 取，而不按国家取
        /// </summary>
        public static WayBillFeeModel CalFreight_JC(WayBillModel wayBillModel, int Accuracy, UserSession oUserSession, List<long> zones)
        {
            int amt = 100;//折扣按百分比计算
            WayBillFeeModel wayBillFeeModel = new WayBillFeeModel { BillingMethod = "0", CustomerId = wayBillModel.CustomerId, Discount = decimal.One };
            if (wayBillModel.CustomerId == null || wayBillModel.CustomerId <= 0)
            {
                throw new Exception(string.Format("运单{0}客户为空,不可设置运费", wayBillModel.Number));
            }
            if (wayBillModel.ShippingChannelId == null || wayBillModel.ShippingChannelId <= 0)
            {
                throw new Exception(string.Format("运单{0}销售渠道为空,不可设置运费", wayBillModel.Number));
            }
            if (zones == null || zones.Count == 0)
            {
                throw new Exception("请配置目的地的分区价格");
            }
            // Entries link to the customer through the shared price scheme (FSCHEMEID), and Dapper
            // expands "in @Zones" into one parameter per zone id. The loop below depends on the
            // ascending FFROMWEIGHT order.
            string sSqlFee = @"select t5.FCHARGINGMODE as ChargingMode,t5.FFREEWEIGHT as FreeWeight,t5.FCALRADIO as CalRadio,
                            t1.FFROMWEIGHT as FromWeight,t1.FENDWEIGHT as EndWeight,t4.FNAME as FeeModelName,t1.FPRICE as Price,t1.FUNITWEIGHT as UnitWeight,
                            case when isnull(t1.FISFIRSTWEIGHT,0)= 1 then '是' else '否' end as IsFirstWeightName
                            from T_SAL_AIRPRICELISTENTRY t1
                            inner join T_BD_SUPPORTINFO t4 on t1.FFEEMODELID = t4.FID
                            inner join T_SAL_AIRPRICELIST t5 on t1.FAIRPRICELISTID = t5.FID
                            inner join T_BD_CUSTOMER t6 on t5.FSCHEMEID=t6.FSCHEMEID
                            where t5.FSHIPPINGCHANNELID = @ShippingChannelId and t6.FID=@CustomerId and t1.FZONEID in @Zones Order by t1.FFROMWEIGHT;";
            List<TryFreight> list;
            using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                list = con.Query<TryFreight>(sSqlFee, new { wayBillModel.ShippingChannelId, wayBillModel.CustomerId, Zones = zones }).ToList();
            }
            if (list.Count < 1)
            {
                throw new Exception("找不到分区价目表，请先设置渠道的分区价目表！");
            }
            decimal weight = wayBillModel.Weight ?? 0;//实际重量
            // The second row's price and unit weight, for example "5元/0.5KG"; with only one row
            // this text stays empty.
            string UnitPrice = list.Count > 1 ? list[1].Price + "元/" + list[1].UnitWeight + "KG" : "";
            string FirstWeight = "";
            // The list-level settings (CalRadio, FreeWeight, ChargingMode) are read from the first
            // row only.
            if (list[0].CalRadio > 0)
            {
                // Example: Volume 0.02 and CalRadio 5000 give 0.02 × 1,000,000 / 5000 = 4.
                // CustomerVolume keeps this value before the free weight is taken off.
                decimal cWeight = (wayBillModel.Volume ?? 0) * 100 * 100 * 100 / list[0].CalRadio;//体积重
                wayBillFeeModel.CustomerVolume = cWeight;
                if (list[0].FreeWeight > 0)
                {
                    cWeight = cWeight - list[0].FreeWeight;
                }
                if (list[0].ChargingMode == "半抛")
                {
                    // Averages volumetric and actual weight: 4 and 2 give 3, which then replaces
                    // the actual weight only because it is larger.
                    cWeight = (cWeight + weight) / 2;
                }
                if (cWeight > weight)
                {
                    weight = cWeight;
                }
            }
            decimal freight = 0;
            for (int i = 0; i < list.Count; i++)
            {
                decimal dFromWeight = list[i].FromWeight;
                decimal dEndWeight = list[i].EndWeight;
                decimal dUnitWeight = list[i].UnitWeight <= decimal.Zero ? weight : list[i].UnitWeight;
                // Rounds the weight up to a whole unit of this row: 2.3 with unit 0.5 leaves 0.3,
                // so the weight becomes 2.5. The weight variable itself changes, so later rows see
                // the rounded value.
                decimal dycChg = weight % dUnitWeight;
                if (dycChg > decimal.Zero)
                {
                    weight = weight - dycChg + dUnitWeight;
                }
                // Clipping the band's end to the weight makes the charge stop at the weight rather
                // than at the band's end.
                if (dFromWeight < weight && weight <= dEndWeight)
                {
                    dEndWeight = weight;
                }
                // When the first band already starts at or above the weight, the loop stops and no
                // freight is set.
                if (i == 0 && dFromWeight >= weight)
                {
                    break;
                }
                bool isFirstWeight = list[i].IsFirstWeightName == "是";
                // Padding (feeAdd) tops up a band length that is not a whole number of units. For
                // the first row, the band counts from 0 with no padding.
                if (list[i].FeeModelName.Contains("单价") || list[i].FeeModelName == "续重")
                {
                    dycChg = (dEndWeight - dFromWeight) % dUnitWeight;
                    decimal feeAdd = dycChg > decimal.Zero ? dUnitWeight - dycChg : decimal.Zero;
                    if (i == 0)
                    {
                        feeAdd = 0;
                        dFromWeight = 0;
                    }
                    if (isFirstWeight)
                    {
                        UnitPrice = list[i].Price.ToString();
                        freight += (dEndWeight + feeAdd - dFromWeight) / dUnitWeight * Math.Round(list[i].Price, 2);
                    }
                    else
                    {
                        // Without the first-weight flag, the freight is replaced: the whole weight
                        // from 0 is priced at this row's rate.
                        freight = (dEndWeight + feeAdd) / dUnitWeight * Math.Round(list[i].Price, 2);
                    }
                }
                else if (list[i].FeeModelName == "首重")
                {
                    FirstWeight = list[i].Price.ToString();
                    wayBillFeeModel.FirstUnitWeight = list[i].EndWeight;
                    // A first-weight row adds a fixed price regardless of weight, or replaces the
                    // freight when the row is not flagged.
                    freight = isFirstWeight ? freight + Math.Round(list[i].Price, 2) : Math.Round(list[i].Price, 2);
                }
                // Example: weight 2.3 is rounded to 2.5. The flagged first-weight row (0–1, price
                // 20) gives 20. The flagged continuation row (1–3, unit 0.5, price 5) is clipped
                // to 2.5 and adds (2.5 − 1) / 0.5 × 5 = 15. That gives Freight 35, ChargeVolume
                // 2.5 and UnitPrice 14.
                if (dFromWeight < weight && weight <= dEndWeight)
                {
                    if (isFirstWeight && weight > wayBillFeeModel.FirstUnitWeight)
                    {
                        wayBillFeeModel.FirstWeight = FirstWeight;
                        wayBillFeeModel.ContinuationWeight = UnitPrice;
                    }
                    // Only the first row's Discount is read, as a percentage; a null Discount
                    // compares false and is skipped.
                    if (list[0].Discount > 0)
                    {
                        freight = freight * list[0].Discount.Value / amt;
                    }
                    wayBillFeeModel.Freight = Math.Round(freight, 2);
                    wayBillFeeModel.ChargeVolume = dEndWeight;
                    // The weight here is the rounded chargeable weight, not the actual one.
                    wayBillFeeModel.UnitPrice = Math.Round(freight / weight, 2);
                    wayBillFeeModel.UnitWeight = dUnitWeight;
                    return wayBillFeeModel;
                }
            }
            return wayBillFeeModel;
        }
    }
}
