/*
 * Computes freight for a waybill from the price list tied to its customer, destination and sales
 * channel, and links waybills to a sales channel inside one transaction. Both pricing methods
 * first require a destination, a customer and a channel on the waybill. They then look the channel
 * up among the session's companies: a BillingMethod of 1 selects the marine table, priced by
 * volume bands, and any other value selects the air table, priced by weight bands.
 * CalWaybillBillingCalRadio stops after the lookup and returns one factor from the first price
 * row, while CalWaybillBillingValue walks the bands to fill a WayBillFeeModel. RelateSalesChannel
 * checks that the channel exists, updates the waybills' channel and writes one operation log per
 * waybill under the same transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.DAL.ToolClass;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 收货单数据库帮助类
    /// </summary>
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 计算运单费用方法（获取体积重)
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <param name="oUserSession"></param>
        /// <returns></returns>
        public static decimal CalWaybillBillingCalRadio(WayBillModel wayBillModel, UserSession oUserSession)
        {
            // Only the air branch assigns this value; the marine branch returns from inside its
            // using block.
            decimal calradio = 0;//计泡系数返回值
            WayBillFeeModel wayBillFeeModel = new WayBillFeeModel();
            var serverLocal = CommonCache.GetSessionCompanyServer();
            try
            {
                // All three ids filter the price-list query, so each must be present and positive;
                // a null or non-positive value stops the calculation, with the waybill number in
                // the message.
                if (wayBillModel.PortId == null || wayBillModel.PortId <= 0)
                {
                    throw new Exception(string.Format("运单{0}目的地为空,不可设置运费", wayBillModel.Number));
                }
                if (wayBillModel.CustomerId == null || wayBillModel.CustomerId <= 0)
                {
                    throw new Exception(string.Format("运单{0}客户为空,不可设置运费", wayBillModel.Number));
                }
                if (wayBillModel.ShippingChannelId == null || wayBillModel.ShippingChannelId <= 0)
                {
                    throw new Exception(string.Format("运单{0}销售渠道为空,不可设置运费", wayBillModel.Number));
                }
                Decimal Discount = Decimal.One;
                string sSqlFee = string.Empty;
                var channelModel = new V_AllShippingChannelModel();
                channelModel.ShippingChannelId = wayBillModel.ShippingChannelId;
                channelModel.CompanyIds = oUserSession.AllCompany;
                // The channel is searched only among the companies in the session, so a channel of
                // another company counts as missing and is rejected below.
                var dbShippingChannellist = CommonDALHelper.QueryAllShippingChannel(channelModel);
                if (dbShippingChannellist.Count > 0)
                {

                }
                else if (dbShippingChannellist.Count <= 0)
                {
                    throw new Exception("请选择渠道");
                }
                // Only the first channel row decides the table: 1 means the marine price list, any
                // other value the air price list.
                if (dbShippingChannellist[0].BillingMethod == 1)
                {

                    wayBillFeeModel.BillingMethod = "1";
                    using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // Rows come from the customer's price scheme, joined through FSCHEMEID,
                        // for this channel and destination country, sorted by start volume so that
                        // index 0 is the lowest band.
                        sSqlFee = @"select --t7.FRemarks Discount,
                            FSTARTVOLUME as StartVolume ,FENDVOLUME as EndVolume,FFROMVOLUME as FromVolume,FPRICE as Price,
                            FVOLUMEWEIGHT as VolumeWeight,isnull(d.FNAME,'') FeeModelName from T_SAL_MARINEPRICELIST a 
                            inner join T_SAL_MARINEPRICELISTENTRY b on a.FID=b.FMARINEPRICELISTID 
                            inner join T_BD_CUSTOMER c on  c.FSCHEMEID=a.FSCHEMEID 
                            left join T_BD_SUPPORTINFO d on b.FFEEMODELID = d.FID
                                --left join T_BD_SUPPORTINFO t7 on t7.FID=c.REFERENCEPROGRAMME 
                            where c.FID=@CustomerId  and a.FSHIPPINGCHANNELID=@ShippingChannelId and b.FCOUNTRYID=@PortId  order by b.FSTARTVOLUME  asc ";
                        List<MarinePriceListEntryModel> list =
                       con.Query<MarinePriceListEntryModel>(
                          sSqlFee
                           , new { CustomerId = wayBillModel.CustomerId, ShippingChannelId = wayBillModel.ShippingChannelId, PortId = wayBillModel.PortId }
                           , commandType: CommandType.Text).ToList();
                        if (list.Count < 1)
                        {
                            throw new Exception("找不到价目表，请先设置渠道价目表！");
                        }
                        // A positive unit price on the waybill replaces the first band's price.
                        if (wayBillModel.UnitPrice > 0)
                        {
                            list[0].Price = wayBillModel.UnitPrice;
                        }
                        wayBillFeeModel.UnitPrice = list[0].Price;
                        wayBillFeeModel.CustomerId = wayBillModel.CustomerId;
                        // The marine branch returns the first band's VolumeWeight rather than a
                        // CalRadio, so the meaning of the result depends on the channel's billing
                        // method.
                        return (decimal)list[0].VolumeWeight;
                    }
                }
                else
                {
                    wayBillFeeModel.BillingMethod = "0";
                    decimal freight = 0;
                    using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // Air rows use the same customer scheme, channel and country filters,
                        // sorted by FromWeight; CalRadio, charging mode and free weight are
                        // columns of the header t5, repeated on each entry row.
                        sSqlFee = @"select --t7.FRemarks Discount,
                            t5.FSHIPPINGCHANNELID as ShippingChannelId,t5.FCHARGINGMODE as ChargingMode,t5.FFREEWEIGHT as FreeWeight,t5.FCALRADIO as CalRadio,  
                            t1.FFROMWEIGHT as FromWeight,t1.FENDWEIGHT as EndWeight
                            ,t4.FNAME as FeeModelName,t1.FPRICE as Price,t1.FUNITWEIGHT as UnitWeight,
                            case when isnull(t1.FISFIRSTWEIGHT,0)= 1 then  '是' else '否' end as IsFirstWeightName--,isnull( t1.F处理费,0) clf
                            from T_SAL_AIRPRICELISTENTRY t1
                            inner join T_BD_SUPPORTINFO t4 on t1.FFEEMODELID = t4.FID
                            inner join T_SAL_AIRPRICELIST t5 on t1.FAIRPRICELISTID = t5.FID
                            inner join T_BD_CUSTOMER t6 on t5.FSCHEMEID=t6.FSCHEMEID 
                            --left join T_BD_SUPPORTINFO t7 on t7.FID=t6.REFERENCEPROGRAMME 
                            where t5.FSHIPPINGCHANNELID = @ShippingChannelId and t6.FID=@CustomerId and t1.FCOUNTRYID=@PortId  Order by t1.FFROMWEIGHT;";
                        List<TryFreight> list =
                       con.Query<TryFreight>(
                          sSqlFee
                           , new { ShippingChannelId = wayBillModel.ShippingChannelId, CustomerId = wayBillModel.CustomerId, PortId = wayBillModel.PortId }
                           , commandType: CommandType.Text).ToList();
                        if (list.Count < 1)
                        {
                            throw new Exception("找不到价目表，请先设置渠道的价目表！");
                        }
                        wayBillFeeModel.CustomerId = wayBillModel.CustomerId;
                        // The air branch returns the first row's CalRadio, the divisor later used
                        // to turn volume into weight.
                        calradio = list[0].CalRadio;//计泡系数
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return calradio;
        }
        /// <summary>
        /// 计算运单费用方法（计算运费)
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <param name="Accuracy"></param>
        /// <param name="oUserSession"></param>
        /// <returns></returns>
        public static WayBillFeeModel CalWaybillBillingValue(WayBillModel wayBillModel, int Accuracy, UserSession oUserSession)
        {
            // Row discounts are stored as percentages, so dividing by this turns 90 into a factor
            // of 0.9.
            int amt = 100;//折扣按百分比计算
            WayBillFeeModel wayBillFeeModel = new WayBillFeeModel();
            var serverLocal = CommonCache.GetSessionCompanyServer();
            try {

                if (wayBillModel.PortId == null || wayBillModel.PortId <= 0)
                {
                    throw new Exception(string.Format("运单{0}目的地为空,不可设置运费", wayBillModel.Number));
                }
                if (wayBillModel.CustomerId == null || wayBillModel.CustomerId <= 0)
                {
                    throw new Exception(string.Format("运单{0}客户为空,不可设置运费", wayBillModel.Number));
                }
                if (wayBillModel.ShippingChannelId == null || wayBillModel.ShippingChannelId <= 0)
                {
                    throw new Exception(string.Format("运单{0}销售渠道为空,不可设置运费", wayBillModel.Number));
                }
                // Discount is never reassigned in this method, so multiplying prices by it leaves
                // them unchanged, and every result reports a discount of 1.
                Decimal Discount = Decimal.One;
                string sSqlFee = string.Empty;
                var channelModel = new V_AllShippingChannelModel();
                channelModel.ShippingChannelId = wayBillModel.ShippingChannelId;
                channelModel.CompanyIds = oUserSession.AllCompany;
                var dbShippingChannellist = CommonDALHelper.QueryAllShippingChannel(channelModel);
                if (dbShippingChannellist.Count > 0)
                {

                }
                else if (dbShippingChannellist.Count <= 0)
                {
                    throw new Exception("请选择渠道");
                }
                // Same switch as in CalWaybillBillingCalRadio: 1 prices by volume bands, anything
                // else by weight bands.
                if (dbShippingChannellist[0].BillingMethod == 1)
                {

                    wayBillFeeModel.BillingMethod = "1";
                    using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // Same marine query as in CalWaybillBillingCalRadio, lowest StartVolume
                        // first.
                        sSqlFee = @"select --t7.FRemarks Discount,
                            FSTARTVOLUME as StartVolume ,FENDVOLUME as EndVolume,FFROMVOLUME as FromVolume,FPRICE as Price,
                            FVOLUMEWEIGHT as VolumeWeight,isnull(d.FNAME,'') FeeModelName from T_SAL_MARINEPRICELIST a 
                            inner join T_SAL_MARINEPRICELISTENTRY b on a.FID=b.FMARINEPRICELISTID 
                            inner join T_BD_CUSTOMER c on  c.FSCHEMEID=a.FSCHEMEID 
                            left join T_BD_SUPPORTINFO d on b.FFEEMODELID = d.FID
                                --left join T_BD_SUPPORTINFO t7 on t7.FID=c.REFERENCEPROGRAMME 
                            where c.FID=@CustomerId  and a.FSHIPPINGCHANNELID=@ShippingChannelId and b.FCOUNTRYID=@PortId  order by b.FSTARTVOLUME  asc ";
                        List<MarinePriceListEntryModel> list =
                       con.Query<MarinePriceListEntryModel>(
                          sSqlFee
                           , new { CustomerId = wayBillModel.CustomerId, ShippingChannelId = wayBillModel.ShippingChannelId, PortId = wayBillModel.PortId }
                           , commandType: CommandType.Text).ToList();
                        if (list.Count < 1)
                        {
                            throw new Exception("找不到价目表，请先设置渠道价目表！");
                        }
                        // The override touches only the first band, so it reaches the freight only
                        // when the volume falls in that band.
                        if (wayBillModel.UnitPrice > 0)
                        {
                            list[0].Price = wayBillModel.UnitPrice;
                        }
                        wayBillFeeModel.UnitPrice = list[0].Price;
                        wayBillFeeModel.CustomerId = wayBillModel.CustomerId;
                        // The divisor is truncated to an integer, so a VolumeWeight of 166.7
                        // divides by 166.
                        int eVolumeWeight = (int)list[0].VolumeWeight;
                        // Volume.Value throws when the waybill has no volume, so marine pricing
                        // needs a volume even when weight would decide.
                        decimal? vweight = wayBillModel.Volume.Value;
                        // The charged volume is the larger of the real volume and weight divided
                        // by the divisor: weight 500 with divisor 250 gives 2, which beats a
                        // volume of 1.5. A divisor of 0 skips the division and keeps the volume.
                        if (eVolumeWeight > 0 && wayBillModel.Weight / eVolumeWeight > wayBillModel.Volume)
                        {
                            vweight = wayBillModel.Weight / eVolumeWeight;
                        }
                        else
                        {
                            vweight = wayBillModel.Volume;
                        }
                        // The lowest band's FromVolume acts as a minimum chargeable volume.
                        if (vweight < list[0].FromVolume)
                        {
                            vweight = list[0].FromVolume;
                        }
                        // The first band with StartVolume < vweight <= EndVolume is used, so band
                        // starts are exclusive and ends inclusive.
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (vweight > list[i].StartVolume && vweight <= list[i].EndVolume)
                            {
                                // Each band may raise the volume to its own minimum before
                                // pricing.
                                if (vweight < list[i].FromVolume)
                                {
                                    vweight = list[i].FromVolume;
                                }
                                list[i].Price = list[i].Price * Discount;
                                // An empty fee model name, a name containing 单价, or 续方 means a
                                // price per unit of volume: 2.5 at 40 gives 100.00.
                                if (string.IsNullOrWhiteSpace(list[i].FeeModelName) || (!string.IsNullOrWhiteSpace(list[i].FeeModelName) && (list[i].FeeModelName.Contains("单价") || list[i].FeeModelName == "续方")))
                                {
                                    wayBillFeeModel.Freight = Math.Round(((decimal)vweight * list[i].Price).Value, 2);
                                }
                                else if (!string.IsNullOrWhiteSpace(list[i].FeeModelName) && list[i].FeeModelName == "首方")
                                {
                                    // A 首方 band charges its price as a flat amount, then zeroes
                                    // the price so the reported unit price is 0. Any other name
                                    // leaves Freight unset by this band.
                                    wayBillFeeModel.Freight = Math.Round(list[i].Price.Value, 2);
                                    list[i].Price = 0;
                                }
                                // The band's own percentage discount scales the base freight: 100
                                // at 90 becomes 90.
                                if (list[i].Discount > 0)
                                {
                                    wayBillFeeModel.Freight = wayBillFeeModel.Freight * list[i].Discount / amt;
                                }
                                wayBillFeeModel.ChargeVolume = vweight;
                                wayBillFeeModel.Discount = Discount;
                                wayBillFeeModel.UnitPrice = Math.Round(list[i].Price.Value, 2);
                                return wayBillFeeModel;
                            }
                        }
                        // Reached when no band contains the volume. The model keeps the first
                        // band's unit price but gets no freight or charge volume.
                        wayBillFeeModel.Discount = Discount;
                        return wayBillFeeModel;
                    }
                }
                else
                {
                    wayBillFeeModel.BillingMethod = "0";
                    decimal freight = 0;
                    using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // Same air query as in CalWaybillBillingCalRadio, lightest band first.
                        sSqlFee = @"select --t7.FRemarks Discount,
                            t5.FSHIPPINGCHANNELID as ShippingChannelId,t5.FCHARGINGMODE as ChargingMode,t5.FFREEWEIGHT as FreeWeight,t5.FCALRADIO as CalRadio,  
                            t1.FFROMWEIGHT as FromWeight,t1.FENDWEIGHT as EndWeight
                            ,t4.FNAME as FeeModelName,t1.FPRICE as Price,t1.FUNITWEIGHT as UnitWeight,
                            case when isnull(t1.FISFIRSTWEIGHT,0)= 1 then  '是' else '否' end as IsFirstWeightName--,isnull( t1.F处理费,0) clf
                            from T_SAL_AIRPRICELISTENTRY t1
                            inner join T_BD_SUPPORTINFO t4 on t1.FFEEMODELID = t4.FID
                            inner join T_SAL_AIRPRICELIST t5 on t1.FAIRPRICELISTID = t5.FID
                            inner join T_BD_CUSTOMER t6 on t5.FSCHEMEID=t6.FSCHEMEID 
                            --left join T_BD_SUPPORTINFO t7 on t7.FID=t6.REFERENCEPROGRAMME 
                            where t5.FSHIPPINGCHANNELID = @ShippingChannelId and t6.FID=@CustomerId and t1.FCOUNTRYID=@PortId  Order by t1.FFROMWEIGHT;";
                        List<TryFreight> list =
                       con.Query<TryFreight>(
                          sSqlFee
                           , new { ShippingChannelId = wayBillModel.ShippingChannelId, CustomerId = wayBillModel.CustomerId, PortId = wayBillModel.PortId }
                           , commandType: CommandType.Text).ToList();
                        if (list.Count < 1)
                        {
                            throw new Exception("找不到价目表，请先设置渠道的价目表！");
                        }
                        wayBillFeeModel.CustomerId = wayBillModel.CustomerId;
                        // The divisor, the charging mode and the free weight are read once from
                        // the first row and apply to all bands.
                        decimal CalRadio = list[0].CalRadio;
                        string ChargingMode = list[0].ChargingMode;
                        decimal FreeWeight = list[0].FreeWeight;
                        // A missing volume counts as zero, so the volumetric weight is zero and
                        // the actual weight decides; a missing weight, by contrast, throws on
                        // .Value.
                        decimal Volume = ((wayBillModel.Volume == null) ? decimal.Zero : Convert.ToDecimal(wayBillModel.Volume));//实际体积                        
                        decimal cWeight = 0;//客户体积重
                        decimal weight = wayBillModel.Weight.Value;//实际重量重
                        // UnitPrice and FirstWeight are display text for the result, not amounts;
                        // UnitPrice starts as the second row's rate in the form price元/unitKG.
                        string UnitPrice = "";
                        string FirstWeight = "";
                        if (list.Count > 1)
                        {
                            UnitPrice = list[1].Price + "元/" + list[1].UnitWeight + "KG";
                        }
                        if (CalRadio > 0)
                        {
                            // Volume is scaled by 100×100×100 before dividing: 0.1 with CalRadio
                            // 5000 gives 20.
                            cWeight = (Volume * 100 * 100 * 100 / CalRadio);
                            // CustomerVolume records the volumetric weight before the free weight
                            // is deducted and before 半抛 averaging.
                            wayBillFeeModel.CustomerVolume = cWeight;
                            if (FreeWeight > 0)
                            {
                                // Free weight is deducted from the volumetric weight only, so the
                                // result can drop below the actual weight and lose to it.
                                cWeight = cWeight - FreeWeight;
                            }
                            // In 半抛 mode the volumetric figure becomes the average of itself and
                            // the actual weight: 20 and 10 give 15.
                            if (ChargingMode == "半抛")
                            {
                                cWeight = (cWeight + weight) / 2;
                            }
                        }
                        // The chargeable weight is the larger of actual and adjusted volumetric
                        // weight; with a CalRadio of 0, cWeight stays 0 and the actual weight is
                        // used.
                        if (cWeight > weight)
                        {
                            weight = cWeight;
                        }
                        // For login companies whose name contains this marker, the chargeable
                        // weight is rounded to one decimal, midpoint away from zero, before
                        // banding.
                        if (oUserSession.LoginCompany != null && oUserSession.LoginCompany.Contains("集豹"))
                        {
                            weight = Math.Round(weight, 1, MidpointRounding.AwayFromZero);
                        }
                        // Logs the input waybill and all price rows as JSON before banding.
                        logger.Info(StringUtils.JsonToString(wayBillModel) + "计算体积重成功" + StringUtils.JsonToString(list));
                        // The loop adds to or replaces the freight row by row and returns at the
                        // row whose band holds the chargeable weight.
                        for (int i = 0; i < list.Count; i++)
                        {
                            decimal dFromWeight = list[i].FromWeight;
                            decimal dEndWeight = list[i].EndWeight;
                            decimal dUnitWeight = list[i].UnitWeight;
                            // A row without a unit weight prices the whole weight as one unit; the
                            // modulus below is then 0 and nothing is rounded.
                            if (dUnitWeight <= decimal.Zero)
                            {
                                dUnitWeight = weight;
                            }
                            // The weight is rounded up to a whole number of this row's units and
                            // stays rounded for later rows: 12.3 with unit 0.5 becomes 12.5.
                            decimal dycChg = weight % dUnitWeight;
                            if (dycChg > decimal.Zero)
                            {
                                weight = weight - dycChg + dUnitWeight;
                            }
                            // The row price is rounded to two decimals; the discount factor is one
                            // here.
                            decimal dPrice = Math.Round(list[i].Price * Discount, 2);
                            string FeeModelCode = list[i].FeeModelName;
                            string IsFirstWeight = list[i].IsFirstWeightName;
                            // In the band that holds the weight, the band's end is cut down to the
                            // weight, so only the used part of the band is priced.
                            if (dFromWeight < weight && weight <= dEndWeight)
                            {
                                dEndWeight = weight;
                            }
                            // If the lowest band starts at or above the weight, the loop exits and
                            // the method returns a model with only BillingMethod and CustomerId
                            // set.
                            if (i == 0 && dFromWeight >= weight)//如果第一条计费符合直接退出
                            {
                                break;
                            }
                            logger.Info(i.ToString() + "获取单价前成功" + StringUtils.JsonToString(wayBillFeeModel));

                            // A 单价 or 续重 row is a per-unit rate. feeAdd pads the band length up to
                            // a whole number of units, while the first row counts from zero
                            // without padding.
                            if (FeeModelCode.Contains("单价") || FeeModelCode == "续重")
                            {
                                dycChg = (dEndWeight - dFromWeight) % dUnitWeight;
                                decimal feeAdd = (dycChg > decimal.Zero ? (dUnitWeight - dycChg) : decimal.Zero);
                                if (i == 0)
                                {
                                    feeAdd = 0;
                                    dFromWeight = 0;
                                }
                                // A 是 row adds its band's units to the running total: after a 20
                                // first-weight charge, a 0.5–12.5 band at 3 per 0.5 adds 24 units
                                // × 3 = 72, for 92 in all.
                                if (IsFirstWeight == "是")
                                {
                                    // This row's raw price becomes the text later reported as
                                    // ContinuationWeight.
                                    UnitPrice = list[i].Price.ToString();
                                    freight += ((dEndWeight + feeAdd - dFromWeight) / dUnitWeight) * dPrice;

                                }
                                else
                                {
                                    // A 否 row drops earlier charges and prices the whole weight
                                    // from zero at this row's rate: 12.5 at 3 per 0.5 gives 75.
                                    freight = ((dEndWeight + feeAdd) / dUnitWeight) * dPrice;
                                }
                            }
                            else if (FeeModelCode == "首重")
                            {
                                // A 首重 row supplies the flat first-weight price and the
                                // first-weight limit (its EndWeight). FirstWeight is kept as text.
                                FirstWeight = list[i].Price.ToString();
                                wayBillFeeModel.FirstUnitWeight = list[i].EndWeight;
                                // As with per-unit rows, 是 adds the flat price to the running
                                // freight and 否 replaces it.
                                if (IsFirstWeight == "是")
                                {
                                    freight += dPrice;
                                }
                                else
                                {
                                    freight = dPrice;
                                }
                            }
                            // A row whose fee model matches neither kind leaves the freight
                            // unchanged and only moves the loop on.
                            logger.Info(i.ToString() + "获取单价成功" + StringUtils.JsonToString(wayBillFeeModel) + "weight:" + weight.ToString() + "dFromWeight:" + dFromWeight.ToString() + "dEndWeight:" + dEndWeight.ToString());
                            // Only the band containing the chargeable weight completes the result;
                            // if the weight lies above every band, the loop ends and the model is
                            // returned without freight.
                            if (dFromWeight < weight && weight <= dEndWeight)
                            {
                                // The first-weight and continuation prices are reported only past
                                // the first-weight limit, where a 是 continuation row set UnitPrice.
                                if (IsFirstWeight == "是" && weight > wayBillFeeModel.FirstUnitWeight)
                                {
                                    wayBillFeeModel.FirstWeight = FirstWeight;
                                    wayBillFeeModel.ContinuationWeight = UnitPrice;
                                }
                                // The first row's discount percentage scales the whole accumulated
                                // freight, not only this band's share.
                                if (list[0].Discount > 0)
                                {
                                    freight = freight * Transformation.ToDecimal(list[0].Discount / amt);
                                }
                                wayBillFeeModel.Freight = Math.Round(freight, 2);
                                // dEndWeight equals the chargeable weight here, because the same
                                // band condition cut it down above.
                                wayBillFeeModel.ChargeVolume = dEndWeight;
                                // The reported unit price is an average, freight divided by
                                // chargeable weight: 92 over 12.5 gives 7.36.
                                wayBillFeeModel.UnitPrice = Math.Round((freight / weight), 2);
                                wayBillFeeModel.UnitWeight = dUnitWeight;
                                wayBillFeeModel.CustomerId = wayBillModel.CustomerId;
                                wayBillFeeModel.Discount = Discount;
                                logger.Info("获取价格成功" + StringUtils.JsonToString(wayBillFeeModel));
                                wayBillFeeModel.CustomerId = wayBillModel.CustomerId;
                                return wayBillFeeModel;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return wayBillFeeModel;
        }
        
        #region 关联销售渠道
        /// <summary>
        /// 关联销售渠道
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillModels"></param>
        /// <returns></returns>
        public static bool RelateSalesChannel(UserSession userSession,WayBillModels wayBillModels)
        {
            bool bResult = false;
            IDbTransaction trans = null;
            try
            {
                // A non-empty waybill list and a positive channel id are required before any
                // database work.
                if (wayBillModels == null || wayBillModels.wayBills.Count == 0)
                {
                    throw new Exception(string.Format("传入的参数不对，请选择需要关联的收货单! "));
                }
                if (wayBillModels == null || wayBillModels.SalesChannelId == null || wayBillModels.SalesChannelId <= 0)
                {
                    throw new Exception(string.Format("传入的参数不对，请选择需要关联的销售渠道! "));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // The existence check, the update and every operation-log insert share this
                    // transaction, so a failure before Commit leaves nothing committed.
                    trans = conn.BeginTransaction();
                    //判断销售渠道是否存在
                    string sSql = string.Format(@"select FID from T_BD_SHIPPINGCHANNELENTRY a where FId=@Id;");
                    // QueryFirstOrDefault<long> yields 0 when no entry row has this id, which is
                    // how a missing channel is detected; the message shows the name supplied by
                    // the caller.
                    long SalesChannelIdTemp = conn.QueryFirstOrDefault<long>(
                        sSql, new { Id = wayBillModels.SalesChannelId }, trans);
                    if (SalesChannelIdTemp == 0)
                    {
                        throw new Exception(string.Format("出货渠道：{0}不存在，请检查！", wayBillModels.SalesChannelName));
                    }
                    // Dapper expands this list into one parameter per element for the IN @Ids
                    // clause.
                    List<long?> waybillIdList = wayBillModels.wayBills.Select(i => i.Id).ToList(); ;
                    sSql = string.Format(
                        @"update T_SAL_WAYBILL set FShippingChannelId=@SalesChannelId,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE()
                                                        where FID in @Ids ;");
                    // iResult counts the waybill rows updated; ids that match no row are passed
                    // over without error.
                    int iResult = conn.Execute(sSql, new
                    {
                        SalesChannelId = wayBillModels.SalesChannelId,
                        Ids = waybillIdList,
                        ModifierId = userSession.UserId
                    }, trans);
                    // Logs are written only if some row changed, but then one entry is added for
                    // every waybill passed in, including ids that matched nothing.
                    if (iResult > 0)
                    {
                        logger.Info(DateTime.Now.ToString() + "关联销售渠道成功,参数：" + Newtonsoft.Json.JsonConvert.SerializeObject(wayBillModels));
                        foreach (WayBillModel item in wayBillModels.wayBills)
                        {
                            // Each waybill gets its own single-entry list and its own
                            // WriteOperateLog call on the shared connection and transaction.
                            List<OperationLogModel> logList = new List<OperationLogModel>();
                            logList.Add(new OperationLogModel
                            {
                                UserId = userSession.UserId,
                                BillId = item.Id,
                                TableName = DBTableName.WAYBILL,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = "关联销售渠道",
                                Contents = string.Format("收货单{0}关联销售渠道，销售渠道名称是{1}",
                                                       item.Number,
                                                       wayBillModels.SalesChannelName),
                                JsonData = "",
                                Remarks = ""
                            });
                            CommonDALHelper.WriteOperateLog(logList, conn, trans);
                        }
                    }                    
                    trans.Commit();
                    // Reached whenever no exception occurs, even if the update changed no rows, so
                    // the method either returns true or throws.
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                // The failure log records the full input before the exception goes on to the
                // caller.
                logger.Info(DateTime.Now.ToString() + "关联销售渠道失败,参数：" + Newtonsoft.Json.JsonConvert.SerializeObject(wayBillModels));
                throw ex;
            }
            return bResult;
        }
        #endregion
    }
}
