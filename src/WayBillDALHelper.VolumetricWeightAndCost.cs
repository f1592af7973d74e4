/*
 * Computes billing weights and charges for a waybill. It derives a volumetric weight from the
 * total volume or from per-line dimensions. It looks up over-length, over-weight and surcharge
 * amounts from band tables. It prices a cost freight either per cubic volume with a minimum, or by
 * walking the stepped weight bands of an air price list. Data comes from the database through
 * SqlHelper.Query or Dapper on a fresh SqlConnection and is keyed by the waybill's channel,
 * country and id. CalCost returns only the freight amount. CalCostFreight first reloads the stored
 * country, cost channel, declared value and customer tax flag, then runs the same two pricing
 * branches while filling a WayBillFeeModel and an optional duty.
 */
using Dapper;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using static Dapper.SqlMapper;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 计算体积重
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <param name="CalRadio"></param>
        /// <returns></returns>
        public static decimal CalculateVolumetricWeight( WayBillModel wayBillModel, decimal CalRadio)
        {
            // A missing Volume counts as zero. The volume is scaled by 100*100*100 and divided by
            // CalRadio, so 0.05 with CalRadio 5000 gives 50000 / 5000 = 10. A CalRadio of zero
            // throws DivideByZeroException here, before any per-line logic runs.
            decimal PTVolume = (!wayBillModel.Volume.HasValue ? decimal.Zero : Convert.ToDecimal(wayBillModel.Volume));
            //总体积(单位:立方厘米)
            decimal T_Volume = PTVolume * 100 * 100 * 100 / CalRadio;

            // The per-line rule is considered only when volume lines exist; otherwise the
            // whole-volume figure above is returned unchanged.
            if (wayBillModel.VolumeCollection != null && wayBillModel.VolumeCollection.Count > 0)
            {

                // The connection is opened only on this path, so waybills without volume lines
                // make no database call here.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //===FPARAMETERKEY=JFTJZ FPARAMETERVALUE !=按行===计费体积重否，则体积重计算方法 和之前一样
                    string Sql = string.Format(" select FPARAMETERVALUE  from T_BD_ALLOCATION  where FPARAMETERKEY ='JFTJZ';");
                    // A missing JFTJZ row yields null, which keeps the whole-volume result.
                    string FPARAMETERVALUE = conn.QueryFirstOrDefault<string>(Sql);
                    // Only the exact value 按行 switches to per-line billing; any other value leaves
                    // T_Volume as computed from the total volume.
                    if (!string.IsNullOrWhiteSpace(FPARAMETERVALUE) && FPARAMETERVALUE == "按行")
                    {
                        // The total is reset so that the per-line sum replaces the whole-volume
                        // figure instead of adding to it.
                        T_Volume = decimal.Zero;
                        //循环计算每行计费体积重
                        foreach (WayBillVolumeModel volumeLine in wayBillModel.VolumeCollection)
                        {
                            //每行计费长宽高 / 材积比
                            decimal CCFeeVOL = StringHelper.ToDecimall(volumeLine.Length) * StringHelper.ToDecimall(volumeLine.Width) * StringHelper.ToDecimall(volumeLine.Height) / CalRadio;

                            //非整体积 且 件数大于1 时，计费体积重 = 每行长宽高 * 件数 / 材积比
                            if (volumeLine.IsFullVolume != "1" && Transformation.ToInt(volumeLine.QTY) > 1)
                            {
                                // Lines whose IsFullVolume is not "1" and whose QTY is above one
                                // are multiplied by quantity: 50x40x30 with QTY 3 and CalRadio
                                // 6000 gives 60000 * 3 / 6000 = 30. Lines marked "1" are priced on
                                // one set of dimensions whatever their QTY.
                                CCFeeVOL = StringHelper.ToDecimall(volumeLine.Length) * StringHelper.ToDecimall(volumeLine.Width) * StringHelper.ToDecimall(volumeLine.Height) * Transformation.ToInt(volumeLine.QTY) / CalRadio;
                            }

                            //比较每行体积重和每行重量大小 循环累加                        
                            decimal BZVOL = (!volumeLine.Weight.HasValue ? decimal.Zero : Convert.ToDecimal(volumeLine.Weight));
                            // Each line contributes the larger of its volumetric figure and its
                            // own Weight, with a missing Weight counting as zero. For example, 30
                            // against 25 adds 30.
                            if (CCFeeVOL > BZVOL)
                            {
                                T_Volume += CCFeeVOL;
                            }
                            else
                            {
                                T_Volume += BZVOL;
                            }

                        }
                    }
                }

            }

            // The result is either the scaled whole volume or the per-line sum of the larger
            // values.
            return T_Volume;
        }

        /// <summary>
        /// 根据重量返回超重的费用
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <param name="weight">重量</param>
        /// <returns></returns>
        public static decimal GetExtraLongFee_ljl(WayBillModel wayBillModel, decimal weight)
        {
            // Loads every extra-fee band for the waybill's channel and country; both ids are
            // inserted into the SQL text in their string form.
            string strSql = "select * from T_BD_EXTRALONGFEES where FCHANNELID=" + wayBillModel.ShippingChannelId + " and FCOUNTRYID=" + wayBillModel.PortId + ";";
            // Only the first result table is read; an empty table simply yields no matching band.
            DataSet dataSet = SqlHelper.Query(strSql);
            DataTable dataTable = dataSet.Tables[0];
            decimal ELFee;
            ELFee = decimal.Zero;//超重费
            // A band matches when FSTARTLENGTH <= weight < FENDLENGTH and its type is 超重. A weight
            // of 12 with bands [10,20) and [20,30) matches only the first, and a weight of exactly
            // 20 matches the second.
            DataRow[] rows = dataTable.Select(" FSTARTLENGTH<=" + weight + " and " + weight + "< FENDLENGTH and FTYPE='超重' ");
            if (rows.Count() > 0)
            {
                // Only the first matching row counts, so overlapping bands do not stack.
                ELFee += Transformation.ToDecimal(rows[0]["FCOST"]);//超重费
            }
            // Zero is returned when no over-weight band matches.
            return ELFee;
        }
        /// <summary>
        /// 计算超长加收和超重加收的金额(根据不同的渠道Id，和国家Id返回费用)
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <param name="ZoneIds"></param>
        /// <returns></returns>
        public static WayBillModel GetExtraLongFee(WayBillModel wayBillModel, List<long> ZoneIds)
        {
            // Four statements are batched into one round trip: fee bands for channel and country,
            // the stored dimension lines, the previously saved fees, and the channel surcharge
            // within ZoneIds. Results are read back by table position, so the statement order must
            // stay as written.
            string strSql = "select * from T_BD_EXTRALONGFEES where FCHANNELID=" + wayBillModel.ShippingChannelId + " and FCOUNTRYID=" + wayBillModel.PortId + ";";
            strSql += "select FLENGTH,FWIDTH,FHEIGHT,FWEIGHT from T_SAL_WAYBILL_V where FWAYBILLID='" + wayBillModel.Id + "';";
            strSql += " select b.FOVERWEIGHTFEE,b.FSURCHARGE,b.FEXTRALONGFEE from T_SAL_WAYBILL a left join T_SAL_WAYBILL_FEE b on a.FID=b.FWAYBILLID  where a.FID='" + wayBillModel.Id + "';";
            strSql += " select FSURCHARGE from T_BD_SURCHARGE where FCHANNELID=" + wayBillModel.ShippingChannelId + " and FSUPPORTINFOID in (" + string.Join(",", ZoneIds.ToArray()) + ")";
            DataSet dataSet = SqlHelper.Query(strSql);
            DataTable dataTable = dataSet.Tables[0];
            DataTable dataTable_Goods = dataSet.Tables[1];
            DataTable dataTable_old = dataSet.Tables[2];
            // Only the first row of the surcharge table is used later.
            DataTable dataTable_new = dataSet.Tables[3];//此时收取的随身费就是第一个包裹收取的随身费

            // Fees start at zero, so a new waybill with no parcels ends with zero fees.
            wayBillModel.SURCHARGE = 0m;
            wayBillModel.OVERWEIGHTFEE = 0m;//超重费
            wayBillModel.EXTRALONGFEE = 0m;//超长费

            // An unsaved waybill has no stored lines. Its ExpressCollection parcels are appended
            // to the goods table so they are priced exactly like stored rows, with null dimensions
            // and weights becoming 0.
            if (!wayBillModel.Id.HasValue || wayBillModel.Id == 0)
            {
                if (wayBillModel.ExpressCollection == null)
                {
                    wayBillModel.ExpressCollection = new List<WayBillExpressModel>();
                }

                foreach (var e in wayBillModel.ExpressCollection)
                {
                    DataRow row = dataTable_Goods.NewRow();
                    row["FLENGTH"] = e.Length ?? 0;
                    row["FWIDTH"] = e.Width ?? 0;
                    row["FHEIGHT"] = e.Height ?? 0;
                    row["FWEIGHT"] = e.Weight ?? 0;
                    dataTable_Goods.Rows.Add(row);
                }
            }
            else
            {
                // For a saved waybill the stored fees are loaded first and remain if no dimension
                // rows exist. Rows[0] requires the waybill to exist in T_SAL_WAYBILL.
                wayBillModel.SURCHARGE = Transformation.ToDecimal(dataTable_old.Rows[0]["FSURCHARGE"]);
                wayBillModel.OVERWEIGHTFEE = Transformation.ToDecimal(dataTable_old.Rows[0]["FOVERWEIGHTFEE"]);
                wayBillModel.EXTRALONGFEE = Transformation.ToDecimal(dataTable_old.Rows[0]["FEXTRALONGFEE"]);
            }

            // Whenever any goods row exists, the stored or zero fees are replaced by recomputed
            // sums.
            if (dataTable_Goods.Rows.Count > 0)
            {
                decimal sumELFee;//超长费
                sumELFee = decimal.Zero;//计算每个商品的超长费
                decimal sumOWFee;//超重费
                sumOWFee = decimal.Zero;//计算每个商品的超重费

                List<decimal> girth_list = new List<decimal> { };
                for (int i = 0; i < dataTable_Goods.Rows.Count; i++)
                {
                    List<decimal> _list = new List<decimal> { };
                    DataRow row = dataTable_Goods.Rows[i];
                    _list.Add(Transformation.ToDecimal(row["FLENGTH"]));
                    _list.Add(Transformation.ToDecimal(row["FWIDTH"]));
                    _list.Add(Transformation.ToDecimal(row["FHEIGHT"]));
                    decimal weight = Transformation.ToDecimal(row["FWEIGHT"]);
                    // Sorting ascending puts the shortest side at index 0 and the longest at index
                    // 2, whichever column held each value.
                    _list.Sort();//排序
                    decimal first_length = _list[0];//第一长
                    decimal second_length = _list[1];//第二长
                    decimal longest_length = _list[2];//第三长

                    // The over-length band is matched on the longest side only. Sides 30, 50 and
                    // 120 match a 超长 band of [100,150).
                    DataRow[] rows = dataTable.Select(" FSTARTLENGTH<=" + longest_length + " and " + longest_length + "< FENDLENGTH and FTYPE='超长' ");
                    if (rows.Count() > 0)
                    {
                        sumELFee += Transformation.ToDecimal(rows[0]["FCOST"]);//超长费
                    }
                    // The over-weight band is matched on each row's own weight against the same
                    // fee table. Both fee kinds sum across all goods rows.
                    DataRow[] rows2 = dataTable.Select(" FSTARTLENGTH<=" + weight + " and " + weight + "< FENDLENGTH and FTYPE='超重' ");
                    if (rows2.Count() > 0)
                    {
                        sumOWFee += Transformation.ToDecimal(rows2[0]["FCOST"]);//超重费
                    }

                    // Girth is twice the two shorter sides plus the longest: sides 30, 50 and 120
                    // give (30+50)*2+120 = 280.
                    girth_list.Add((first_length + second_length) * 2 + longest_length);//每个商品围长
                }
                wayBillModel.EXTRALONGFEE = sumELFee;
                wayBillModel.OVERWEIGHTFEE = sumOWFee;
                // Girth keeps only the largest parcel value, not a sum. Max has at least one
                // element because this block runs only when rows exist.
                wayBillModel.Girth = girth_list.Max();//获取最大围长
            }

            //随身费
            if (dataTable_new.Rows.Count > 0)
            {
                // A matching surcharge overrides both the zero default and the stored value; with
                // several matching zones, only the first returned row is used.
                wayBillModel.SURCHARGE = Transformation.ToDecimal(dataTable_new.Rows[0]["FSURCHARGE"]);
            }
            // The same instance passed in is returned, with its fee and girth fields updated.
            return wayBillModel;
        }

        /// <summary>
        /// 根据运输方式和渠道id 获取对应的成本
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static decimal CalCost(WayBillModel wayBillModel, UserSession oUserSession)
        {
            // In the air branch, cost accumulates across price bands and stays zero if no band
            // applies.
            decimal cost = default(decimal);
            try
            {
                if (wayBillModel.PortId == 0) { throw new Exception("传入的参数不对，国家Id不能为空！"); }
                if (wayBillModel.ChannelSupplierId <= 0) { throw new Exception("传入的参数不对，成本渠道Id不能为空！"); }

                #region  海运 
                // ShippingMethodId 14 selects the branch marked for sea freight, which is priced
                // by volume. Every other id falls through to the air/parcel branch.
                if (wayBillModel.ShippingMethodId == 14)
                {
                    using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // Picks the price entry whose volume band holds the waybill volume,
                        // FStartVolume < Volume <= FENDVOLUME; the channel id and volume are
                        // formatted straight into the SQL text.
                        string strsql = string.Format(@"select  FFROMVOLUME as FromVolume,FVOLUMEWEIGHT as VolumeWeight,FPRICE as Price ,a.FREMARKS
                         from T_BD_MARINECOSTPRICELIST a left join  T_BD_MARINECOSTPRICELISTENTRY b 
                        on a.FID=b.FMARINEPRICELISTID 
                        where a.FCHANNELID ={0}  and  FStartVolume<{1} and FENDVOLUME >={1}  ;", wayBillModel.ChannelSupplierId, wayBillModel.Volume);
                        MIROVIA.Services.LY.Model.MarineCostPriceListEntryModel modelPrice = conn.QueryFirstOrDefault<MarineCostPriceListEntryModel>(strsql);
                        // A missing entry or a non-positive price stops the calculation. The
                        // .Value reads below also need VolumeWeight, FromVolume, Weight and Volume
                        // to be non-null.
                        if (modelPrice == null || modelPrice.Price <= 0) { throw new Exception("找不到价目表，请先设置渠道的价目表！"); }

                        // 计泡比 判断是否按体积重计算
                        int VolumeWeight = modelPrice.VolumeWeight.Value;

                        // 客户体积                    
                        decimal CostFromVolume = modelPrice.FromVolume.Value;
                        // 商品重量
                        decimal Weight = wayBillModel.Weight.Value;

                        decimal Volume = wayBillModel.Volume.Value;

                        decimal UnitPrice = modelPrice.Price.Value;


                        // 如果开启泡比，且体积重大于重量，则用体积重作为计费重，若体积重小于重量，则以重量作为计费重
                        if (VolumeWeight > 0 && Weight / VolumeWeight > Volume)
                        {
                            // With a positive VolumeWeight, Weight / VolumeWeight expresses the
                            // weight as a volume and replaces the volume when larger. For example,
                            // Weight 600 with VolumeWeight 500 and Volume 1.0 gives 1.2.
                            Volume = Weight / VolumeWeight;
                        }

                        // 如果比最低材积小，则使用最低材积
                        if (CostFromVolume > Volume)
                        {
                            // The band's FromVolume is a floor: with FromVolume 2, the 1.2 above
                            // is billed as 2.
                            Volume = CostFromVolume;
                        }

                        // 计算运费
                        cost = Volume * UnitPrice;

                        // Sea cost is chargeable volume times unit price, e.g. 2 * 300 = 600, and
                        // it returns without reading the air price list.
                        return cost;
                    }
                }
                #endregion

                #region 空运小包
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Loads every entry of the channel's air price list with its fee-model name.
                    // List-level settings repeat on each row, so the first row supplies them.
                    string Sql = string.Format(@" select a.FCHARGINGMODE as ChargingMode,a.FFREEWEIGHT as FreeWeight,a.FCALRADIO as CalRadio,c.FNAME as FeeModelName ,b.FPrice as Price,
                        b.FFROMWEIGHT as FromWeight,b.FENDWEIGHT as EndWeight,b.FFEEMODELID,b.FUNITWEIGHT as UnitWeight,case when b.FISFIRSTWEIGHT=1 then '是' else '否' end as IsFirstWeightName ,a.FREMARKS Remarks
                         from T_BD_AIRCOSTPRICELIST a  inner join T_BD_AIRCOSTPRICELISTENTITY  b on a.FID=b.FAIRPRICELISTID 
						 inner join T_BD_SUPPORTINFO c on b.FFEEMODELID=c.FID   where FCHANNELID={0} ;", wayBillModel.ChannelSupplierId);

                    List<TryFreight> list = conn.Query<TryFreight>(Sql).ToList();

                    // An empty price list is treated as missing configuration.
                    if (list.Count < 1) { throw new Exception("找不到价目表，请先设置渠道的价目表！"); }

                    // 计泡比
                    decimal CalRadio = list[0].CalRadio;

                    //计泡方式 半泡，全泡
                    string ChargingMode = list[0].ChargingMode;

                    //免去抛重
                    decimal FreeWeight = list[0].FreeWeight;

                    decimal Volume = wayBillModel.Volume.Value;

                    decimal CalVolume;
                    CalVolume = decimal.Zero;
                    decimal Weight = wayBillModel.Weight.Value;
                    // A CalRadio of zero or less disables volumetric weight, leaving CalVolume at
                    // zero so that the actual weight is used.
                    if (CalRadio > decimal.Zero)
                    {
                        // Volume is scaled to cubic centimetres and divided by the ratio: 0.06
                        // with CalRadio 6000 gives 60000 / 6000 = 10.
                        CalVolume = Volume * 100 * 100 * 100 / CalRadio;//材积=体积换算成厘米/材积比；
                        if (ChargingMode == "半抛")
                        {
                            // In 半抛 mode the figure is averaged with the actual weight: volumetric
                            // 10 and weight 4 give 7.
                            CalVolume = (CalVolume + Weight) / 2;//计泡比，半泡计重=（实际体积重+实际重量）/2
                        }
                        if (FreeWeight > decimal.Zero)//免抛重
                        {
                            // Here FreeWeight is subtracted after the averaging, so 7 with
                            // FreeWeight 1 becomes 6. CalCostFreight applies these two steps in
                            // the opposite order.
                            CalVolume = CalVolume - FreeWeight;
                        }
                    }
                    if (CalVolume > Weight)
                    {
                        // The chargeable weight is the larger of actual and volumetric weight,
                        // e.g. 6 over 4.
                        Weight = CalVolume;
                    }
                    // Bands are walked in the order the query returned them, and each band can add
                    // to or replace the running cost.
                    for (int i = 0; i < list.Count; i++)
                    {
                        decimal FromWeight = list[i].FromWeight;
                        decimal EndWeight = list[i].EndWeight;
                        decimal UnitWeight = list[i].UnitWeight;
                        decimal Price = list[i].Price;
                        string FeeModelName = list[i].FeeModelName;//计费方式
                        string IsFirstWeightName = list[i].IsFirstWeightName;//加首重

                        // When the chargeable weight falls inside this band, the band end is cut
                        // down to it, so only the used part of the band is priced.
                        if (FromWeight < Weight && Weight <= EndWeight)
                        {
                            EndWeight = Weight;
                        }

                        // Unit-price bands charge per UnitWeight step, with a partial step rounded
                        // up to a whole one.
                        if (FeeModelName.Contains("单价"))
                        {
                            //收重-阶梯开始 
                            decimal sz = (EndWeight - FromWeight) % UnitWeight;
                            if (sz > decimal.Zero)
                            {
                                // sz is what is needed to reach the next step. A band from 0 to
                                // 2.3 with UnitWeight 0.5 leaves a remainder of 0.3, so sz is 0.2
                                // and 2.5 is charged.
                                sz = UnitWeight - sz;
                            }
                            else
                            {
                                sz = decimal.Zero;
                            }

                            if (IsFirstWeightName == "是")
                            {
                                // First-weight bands add only their own span: (2.5 - 0) / 0.5 = 5
                                // steps times Price.
                                cost += (EndWeight + sz - FromWeight) / UnitWeight * Price;
                            }
                            else
                            {
                                // Other unit-price bands set cost to a price for the whole weight
                                // up to the band end, so amounts from earlier bands do not carry
                                // over.
                                cost = (EndWeight + sz) / UnitWeight * Price;
                            }
                        }
                        else if ("总价" == FeeModelName)
                        {
                            // A 总价 band adds its fixed price. A fee-model name that matches
                            // neither rule adds nothing.
                            cost += Price;
                        }
                        if (FromWeight < Weight && Weight <= EndWeight)//如果计费这个区间就跳出
                        {
                            // The walk stops at the band that holds the chargeable weight; every
                            // band before it contributed over its full span.
                            return cost;
                        }
                    }
                }

                #endregion
            }
            catch (Exception ex) { throw ex; }
            // Reached when no band holds the chargeable weight, returning whatever the walked
            // bands accumulated.
            return cost;
        }


        /// <summary>
        /// 计算运费
        /// </summary>
        public static WayBillFeeModel CalCostFreight(WayBillModel wayBillModel, UserSession oUserSession)
        {
            // Fields not set by the branch taken keep their defaults in the returned fee model.
            WayBillFeeModel wayBillFeeModel = new WayBillFeeModel();
            decimal cost = default(decimal);
            decimal tax = default(decimal);//关税
            bool isTaxExempt = false;
            // The cached ZCGJ entries are matched by Id against the country id, and their Code is
            // read as a percentage below.
            List<MIROVIA.Services.LY.Model.SupportInfoModel> supportInfoDal = CommonCache.GetSupportInfoByNumber("ZCGJ");

            try
            {
                // A saved waybill is required because its stored fields are reloaded from
                // T_SAL_WAYBILL.
                if (wayBillModel == null || wayBillModel.Id == null || wayBillModel.Id <= 0)
                {
                    throw new Exception("请选择要设置成本运费的运单！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    WayBillModel wayBillModel_1 = new WayBillModel();
                    string Sql = string.Format(@" select t2.FISTAX IsTax,t1.FPORTID PortId,t1.FChannelSupplierId ChannelSupplierId ,t1.FTotalDeclaredValue TotalDeclaredValue
                            from T_SAL_WAYBILL t1 left join  T_BD_CUSTOMER t2 on t2.FID=t1.FCUSTOMERID
                            
                        where t1.FID = '{0}'
                         ;", wayBillModel.Id, wayBillModel.Volume);
                    // The row must exist, because the result is read below without a null check.
                    wayBillModel_1 = conn.QueryFirstOrDefault<WayBillModel>(Sql);

                    // A null tax flag counts as 否, which marks the waybill duty-free.
                    var IsTax = wayBillModel_1.IsTax ?? "否";
                    if (IsTax == "否")
                    {
                        tax = decimal.Zero;
                        isTaxExempt = true;
                    }
                    // Stored values override the caller's only when they are positive, so caller
                    // values survive where the row holds null or zero.
                    if (wayBillModel_1.PortId != null && wayBillModel_1.PortId > 0)
                    {
                        wayBillModel.PortId = wayBillModel_1.PortId;
                    }
                    if (wayBillModel_1.ChannelSupplierId != null && wayBillModel_1.ChannelSupplierId > 0)
                    {
                        wayBillModel.ChannelSupplierId = wayBillModel_1.ChannelSupplierId;
                    }
                    if (wayBillModel_1.TotalDeclaredValue != null && wayBillModel_1.TotalDeclaredValue > 0)
                    {
                        wayBillModel.TotalDeclaredValue = wayBillModel_1.TotalDeclaredValue;
                    }

                }
                SupportInfoModel supportInfoModel = null;
                if (wayBillModel.PortId == 0) { throw new Exception("传入的参数不对，国家Id不能为空！"); }
                // SingleOrDefault throws if several cached entries share the country id. No entry
                // gives null, which raises the same message as a zero id.
                supportInfoModel = supportInfoDal.Where(a => a.Id == wayBillModel.PortId).SingleOrDefault();
                if (supportInfoModel == null) { throw new Exception("传入的参数不对，国家Id不能为空！"); }
                // Code is parsed as a percentage, so 15 becomes 0.15; duty-free waybills keep a
                // rate of zero.
                tax = isTaxExempt ? decimal.Zero : Transformation.ToDecimal(supportInfoModel.Code) / 100;

                if (wayBillModel.ChannelSupplierId <= 0) { throw new Exception("传入的参数不对，成本渠道Id不能为空！"); }

                #region  海运 
                // This is the same sea branch as in CalCost, and it also records the volumes, unit
                // price and remarks.
                if (wayBillModel.ShippingMethodId == 14)
                {
                    using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        string strsql = string.Format(@"select  FFROMVOLUME as FromVolume,FVOLUMEWEIGHT as VolumeWeight,FPRICE as Price ,a.FREMARKS Remarks
                         from T_BD_MARINECOSTPRICELIST a left join  T_BD_MARINECOSTPRICELISTENTRY b 
                        on a.FID=b.FMARINEPRICELISTID 
                        where a.FCHANNELID ={0}  and  FStartVolume<{1} and FENDVOLUME >={1}  ;", wayBillModel.ChannelSupplierId, wayBillModel.Volume);
                        MIROVIA.Services.LY.Model.MarineCostPriceListEntryModel modelPrice = conn.QueryFirstOrDefault<MarineCostPriceListEntryModel>(strsql);
                        if (modelPrice == null || modelPrice.Price <= 0) { throw new Exception("找不到价目表，请先设置海运成本价目表！"); }

                        // 计泡比 判断是否按体积重计算
                        int VolumeWeight = modelPrice.VolumeWeight.Value;

                        // 客户体积                    
                        decimal CustomerVolume = wayBillModel.Volume.Value;
                        // 商品重量
                        decimal Weight = wayBillModel.Weight.Value;

                        //最低体积
                        decimal CostFromVolume = modelPrice.FromVolume.Value;

                        decimal UnitPrice = modelPrice.Price.Value;


                        // 如果开启泡比，且体积重大于重量，则用体积重作为计费重，若体积重小于重量，则以重量作为计费重
                        if (VolumeWeight > 0 && Weight / VolumeWeight > CustomerVolume)
                        {
                            // Worked the same way as in CalCost: Weight 600 with VolumeWeight 500
                            // lifts a volume of 1.0 to 1.2.
                            CustomerVolume = Weight / VolumeWeight;
                        }

                        // 如果比最低材积小，则使用最低材积
                        if (CostFromVolume > CustomerVolume)
                        {
                            // A FromVolume of 2 lifts 1.2 to 2, so 2 is billed.
                            CustomerVolume = CostFromVolume;
                        }

                        // 计算运费
                        cost = CustomerVolume * UnitPrice;
                        // CustomerVolume keeps the raw waybill volume, while CostChargeVolume
                        // keeps the adjusted billable volume.
                        wayBillFeeModel.CustomerVolume = wayBillModel.Volume.Value;
                        wayBillFeeModel.CostUnitPrice = UnitPrice;
                        wayBillFeeModel.CostChargeVolume = CustomerVolume;
                        wayBillFeeModel.CostFreight = cost;
                        wayBillFeeModel.Remarks = modelPrice.Remarks;
                        //计算關稅
                        if (oUserSession.LoginCompany == "elnovel" && wayBillModel.TotalDeclaredValue != null && wayBillModel.TotalDeclaredValue > 0)
                        {
                            // Duty is declared value times the rate, e.g. 200 * 0.15 = 30. It is
                            // set only for one login company and only with a positive declared
                            // value; otherwise Tax keeps its default.
                            wayBillFeeModel.Tax = wayBillModel.TotalDeclaredValue.Value * tax;
                        }

                        return wayBillFeeModel;
                    }
                }
                #endregion

                #region  空运/小包 
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string Sql = string.Format(@" select a.FCHARGINGMODE as ChargingMode,a.FFREEWEIGHT as FreeWeight ,a.FCALRADIO as CalRadio,c.FNAME as FeeModelName ,b.FPrice as Price,
                        b.FFROMWEIGHT as FromWeight,b.FENDWEIGHT as EndWeight,b.FFEEMODELID ,b.FUNITWEIGHT as UnitWeight
                        ,case when b.FISFIRSTWEIGHT=1 then '是' else '否' end as IsFirstWeightName,a.FREMARKS Remarks
                         from T_BD_AIRCOSTPRICELIST a  inner join T_BD_AIRCOSTPRICELISTENTITY  b on a.FID=b.FAIRPRICELISTID 
						 inner join T_BD_SUPPORTINFO c on b.FFEEMODELID=c.FID   where FCHANNELID={0} ;", wayBillModel.ChannelSupplierId);

                    List<TryFreight> list = conn.Query<TryFreight>(Sql).ToList();

                    if (list.Count < 1) { throw new Exception("找不到价目表，请先设置空运/小包成本价目表！"); }
                    // Remarks come from the first price-list row, like the other list-level
                    // settings.
                    wayBillFeeModel.Remarks = list[0].Remarks;
                    // 计泡比
                    decimal CalRadio = list[0].CalRadio;
                    //计泡方式 半泡，全泡
                    string ChargingMode = list[0].ChargingMode;
                    //免去抛重
                    decimal FreeWeight = list[0].FreeWeight;
                    //提取单位 10斤/10KG/0.5K
                    decimal UnitWeight = list[0].UnitWeight;

                    // 计算体积重
                    decimal Volume = wayBillModel.Volume.Value;
                    decimal CalVolume;
                    CalVolume = decimal.Zero;
                    decimal Weight = wayBillModel.Weight.Value;
                    if (CalRadio > decimal.Zero)
                    {
                        CalVolume = Volume * 100 * 100 * 100 / CalRadio;//材积=体积换算成厘米/材积比；
                        // In this branch CustomerVolume records the volumetric weight before
                        // FreeWeight and averaging, not the raw volume stored by the sea branch.
                        wayBillFeeModel.CustomerVolume = CalVolume;
                        if (FreeWeight > decimal.Zero)//免抛重
                        {
                            // FreeWeight is subtracted before the 半抛 averaging, the reverse of
                            // CalCost: volumetric 10, FreeWeight 1 and weight 4 give (9+4)/2 =
                            // 6.5.
                            CalVolume = CalVolume - FreeWeight;
                        }
                        if (ChargingMode == "半抛")
                        {
                            CalVolume = (CalVolume + Weight) / 2;//计泡比，半泡计重=（实际体积重+实际重量）/2
                        }
                    }
                    if (CalVolume > Weight)
                    {
                        Weight = CalVolume;
                    }
                    // The chargeable weight is rounded up to a multiple of the first row's
                    // UnitWeight, so 6.6 with UnitWeight 0.5 leaves a remainder of 0.1 and becomes
                    // 7.0. A UnitWeight of zero throws DivideByZeroException.
                    decimal Mod = Weight % UnitWeight;
                    if (Mod > decimal.Zero)
                    {
                        Weight = Weight - Mod + UnitWeight;
                    }

                    // Every band in this walk uses the first row's UnitWeight for its step size,
                    // not its own entry.
                    for (int i = 0; i < list.Count; i++)
                    {
                        decimal FromWeight = list[i].FromWeight;
                        decimal EndWeight = list[i].EndWeight;
                        decimal Price = list[i].Price;
                        string FeeModelName = list[i].FeeModelName;//计费方式
                        string IsFirstWeightName = list[i].IsFirstWeightName;//加首重

                        // Because Weight is already rounded to whole steps, a band end cut to it
                        // usually needs no further rounding.
                        if (FromWeight < Weight && Weight <= EndWeight)
                        {
                            EndWeight = Weight;
                        }
                        if (FeeModelName.Contains("单价"))
                        {
                            //收重-阶梯开始 
                            Mod = (EndWeight - FromWeight) % UnitWeight;
                            // The same round-up as in CalCost: a remainder of 0.3 on step 0.5
                            // gives sz 0.2.
                            decimal sz = Mod > decimal.Zero ? UnitWeight - Mod : decimal.Zero;

                            if (IsFirstWeightName == "是")
                            {
                                cost += (EndWeight + sz - FromWeight) / UnitWeight * Price;
                            }
                            else
                            {
                                // As in CalCost, a band without first weight replaces the running
                                // cost with a price for the whole weight up to its end.
                                cost = (EndWeight + sz) / UnitWeight * Price;
                            }
                        }
                        else if ("总价" == FeeModelName)
                        {
                            cost += Price;
                        }
                        if (FromWeight < Weight && Weight <= EndWeight)//如果计费这个区间就跳出
                        {
                            wayBillFeeModel.CostChargeVolume = Weight;
                            // The unit price is total cost per unit of chargeable weight, rounded
                            // to two places: 91 / 6.5 = 14.
                            wayBillFeeModel.CostUnitPrice = decimal.Round(cost * 1 / Weight, 2);
                            wayBillFeeModel.CostFreight = cost;
                            //计算關稅
                            if (oUserSession.LoginCompany == "elnovel" && wayBillModel.TotalDeclaredValue != null && wayBillModel.TotalDeclaredValue > 0)
                            {
                                wayBillFeeModel.Tax = wayBillModel.TotalDeclaredValue.Value * tax;
                            }
                            return wayBillFeeModel;
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex) { throw ex; }
            // Reached when no band holds the chargeable weight, with CostFreight still unset on
            // the fee model.
            return wayBillFeeModel;
        }
    }
}
