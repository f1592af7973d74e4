/*
 * Prices a waybill against every shipping channel that matches its filters and returns one result
 * per channel. A single WHERE clause is built from the waybill's goods nature, method, feature,
 * channel, id list, sequence and destination, plus the user's company restriction. That clause is
 * applied to both the marine and air price-list halves of one union query, and the customer's
 * currency is read on the same connection. Each channel row is then priced by CalFreight_JC for
 * partition companies, using the zone ids found earlier, or by CalWaybillBillingValue otherwise.
 * The priced row is mapped to a TryFreightResultModel with rounded amounts and a display formula.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using static MIROVIA.Services.LY.DAL.WayBillDALHelper;
using Dapper;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 试算运费，按渠道序号返回各渠道的运费明细
        /// </summary>
        public static List<TryFreightResultModel> TryFreight(WayBillModel wayBillModel, int Accuracy, UserSession oUserSession)
        {
            string sql = "";
            string sCoin = "";
            // The " 1=1 " seed lets every later filter append itself with a leading "and",
            // whichever of them apply.
            string strWhere = " 1=1 ";
            decimal decExchangeRate = 1.0M;
            decimal TaxRate = 0;
            // These defaults are what each result carries when no customer currency row is found:
            // an empty coin, a rate of 1 and the symbol "RM".
            string Sysmbol = "RM";
            List<V_AllShippingChannelModel> vshipping;
            CompanyServerModel oCompanyServer = CommonCache.GetSessionCompanyServer();
            List<ZoneInfoModel> lsZone = new List<ZoneInfoModel>();
            // One parameter bag collects every named parameter, and the union query receives it
            // whole, so both halves bind the same values.
            DynamicParameters parameters = new DynamicParameters();
            #region 查询条件拼接
            // Each id filter applies only for a value above zero; zero or null adds no condition.
            if (wayBillModel.GoodsNatureId > 0 && wayBillModel.GoodsNatureId != null)
            {
                // The goods nature is matched through the channel entry table against the price
                // list's channel id (t1).
                strWhere += string.Format(" and t1.FSHIPPINGCHANNELID in (select FSHIPPINGCHANNELID from T_BD_SHIPPINGCHANNELENTRY_G where  FGOODSNATUREID in({0}))", wayBillModel.GoodsNatureId);
            }
            if (wayBillModel.ShippingMethodId > 0 && wayBillModel.ShippingMethodId != null)
            {
                strWhere += string.Format(" and t2.ShippingMethodId = '{0}'", wayBillModel.ShippingMethodId);
            }
            if (wayBillModel.FeatureId > 0 && wayBillModel.FeatureId != null)
            {
                strWhere += string.Format(" and t2.FeatureId = '{0}'", wayBillModel.FeatureId);
            }
            if (wayBillModel.ShippingChannelId > 0 && wayBillModel.ShippingChannelId != null)
            {
                strWhere += string.Format(" and t2.ShippingChannelId = '{0}'", wayBillModel.ShippingChannelId);
            }
            //渠道ids
            if (!string.IsNullOrWhiteSpace(wayBillModel.SHIPPINGIDS))
            {
                strWhere += " and  t2.Id in @ShippingIds";
                // Dapper expands the list into an IN clause; for example "3, 5,,7" becomes the
                // three values 3, 5 and 7, since pieces are trimmed and empty ones dropped.
                parameters.Add("ShippingIds", wayBillModel.SHIPPINGIDS.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList());
            }
            //渠道序号
            if (!string.IsNullOrWhiteSpace(wayBillModel.SEQ))
            {
                // The sequence is matched exactly as a bound parameter.
                strWhere += " and t2.SEQ = @Seq";
                parameters.Add("Seq", wayBillModel.SEQ);
            }
            // Zone ids stay empty unless the partition branch below fills them, and the loop hands
            // them to CalFreight_JC.
            List<long> zones = new List<long>();
            if (wayBillModel.PortId > 0 && wayBillModel.PortId != null)
            {
                // Partition companies price by zone, so the destination is first resolved to zone
                // ids through QueryZoneInfo.
                if (PartitionCompany.LastIndexOf(oCompanyServer.CompanyName) > -1)
                {
                    ZoneInfoModel zoneinfo = new ZoneInfoModel();
                    // A postcode takes priority over ZoneId. With neither, the call throws unless
                    // FormNO is WAYBILLDETAIL, in which case the zone lookup runs on the port
                    // alone.
                    if (!string.IsNullOrWhiteSpace(wayBillModel.Postcode))
                    {
                        zoneinfo.PostCode = wayBillModel.Postcode;
                    }
                    else if (wayBillModel.ZoneId != null && wayBillModel.ZoneId > 0)
                    { zoneinfo.ZoneId = wayBillModel.ZoneId; }
                    else
                    {
                        if (wayBillModel.FormNO != "WAYBILLDETAIL")
                        {
                            throw new Exception("请填写邮编");
                        }                       
                    }
                    zoneinfo.PortId = wayBillModel.PortId;
                    lsZone = QueryZoneInfo(zoneinfo);
                    if (lsZone != null && lsZone.Count > 0)
                    {
                        // A zone row with a null ZoneId contributes 0 to the IN list.
                        zones = lsZone.Select(s => s.ZoneId.GetValueOrDefault()).ToList();
                        strWhere += string.Format(" and t3.FZONEID in ({0}) ", string.Join(",", zones));
                    }
                    else{
                        // If no zone is found for the destination the whole trial stops here, so
                        // no channel is priced without a zone price.
                        throw new Exception("请配置目的地的分区价格");
                    }
                }
                else if (oCompanyServer.CompanyName != "ENT")
                {
                    strWhere += string.Format(" and t3.FCountryId='{0}' ", wayBillModel.PortId);
                }
            }
            #region 限制渠道
            if (!string.IsNullOrWhiteSpace(oUserSession.AllCompany))
            {
                // A channel stays visible if it is linked to one of the user's companies, or if it
                // is linked to no company at all.
                strWhere += @" and (t1.FSHIPPINGCHANNELID in ( select FSHIPPINGCHANNELID from T_BD_SHIPPINGCHANNELENTRY_COMPANY where FCOMPANYID in @AllCompany)
                                                or t1.FSHIPPINGCHANNELID not in ( select FSHIPPINGCHANNELID from T_BD_SHIPPINGCHANNELENTRY_COMPANY))";
                parameters.Add("AllCompany", oUserSession.AllCompany.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList());
            }                                            
            #endregion
            #endregion


            #region SQl语句
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // The same clause is substituted into both halves. DISTINCT and UNION collapse the
                // many price-entry rows into one row per channel, and the result is ordered by
                // Seq.
                sql = string.Format(@"select * from  (select distinct t2.ShippingMethodId as ShippingMethodId,t2.ChannelType,t2.ShippingChannelId as ShippingChannelId,t2.Name,t2.EName,t2.IsOnLine,
                                    t2.Timeliness,t2.GoodsType,t2.MailLimit,t2.LineFeature,t2.ShippingChannelLogo,t2.ShippingMethodName,t2.Number,t2.Seq,t2.Remark,t2.LimitWeight
                                    from T_SAL_MARINEPRICELIST t1 
                                    inner join V_BD_AllShippingChannel t2 on t1.FSHIPPINGCHANNELID=t2.ShippingChannelId 
                                    left join  T_SAL_MARINEPRICELISTENTRY t3 on t3.FMARINEPRICELISTID=t1.Fid
                                    where {0}   
                                    union  
                                    select distinct t2.ShippingMethodId,t2.ChannelType,t2.ShippingChannelId ,t2.Name,t2.EName,t2.IsOnLine,t2.Timeliness,
                                    t2.GoodsType,t2.MailLimit,t2.LineFeature,t2.ShippingChannelLogo,t2.ShippingMethodName,t2.Number,t2.Seq,t2.Remark,t2.LimitWeight from T_SAL_AIRPRICELIST t1 
                                    inner join V_BD_AllShippingChannel t2 on t1.FSHIPPINGCHANNELID=t2.ShippingChannelId
                                    left join  T_SAL_AIRPRICELISTENTRY t3 on t3.FAIRPRICELISTID=t1.Fid
                                    where  {0}) a order by a.Seq;", strWhere);
                vshipping = conn.Query<V_AllShippingChannelModel>(sql, parameters).ToList();
                #region 获取汇率
                sql = @" select t2.FNAME as Name,t3.FEXCHANGERATE as ExchangeRate,t2.FSYSMBOL as Sysmbol,t4.FDECLAREDVALUETAXRATE DeclaredValueTaxRate from T_BD_CUSTOMER t1
                left join T_BD_CURRENCY t2 on t1.FCURRENCYID = t2.FID
                left join T_BD_Rate t3 on t3.FCurrencyId=t2.FId
                left join T_BD_COMPANY t4 on t4.fid =t1.FCOMPANY 
                where t1.FID = @CustomerId
               ;";
                // Reads the customer's currency name, exchange rate and symbol, and the company's
                // declared-value tax rate. A missing customer row leaves the defaults set above.
                var objCurrency = conn.QueryFirstOrDefault<dynamic>(sql, new { CustomerId = wayBillModel.CustomerId });
                if (objCurrency != null)
                {
                    sCoin = objCurrency.Name;
                    decExchangeRate = Convert.ToDecimal(objCurrency.ExchangeRate);
                    Sysmbol = objCurrency.Sysmbol;
                    TaxRate = Convert.ToDecimal((object)objCurrency.DeclaredValueTaxRate);
                }
                #endregion
            }
            #endregion

            logger.Info("查渠道sql" + sql);
            // An empty channel list raises an error rather than returning an empty list.
            if (vshipping == null || vshipping.Count < 1)
            {
                throw new Exception("该国家还没有价目表！");
            }
            List<FeeTrailDetails> feeDetails = new List<FeeTrailDetails>();
            List<TryFreightResultModel> resultModels = new List<TryFreightResultModel>();
            for (int i = 0; i < vshipping.Count; i++)
            {
                #region 按渠道价表计算费率
                WayBillModel feeModel = new WayBillModel();
                feeModel.ShippingMethodId = vshipping[i].ShippingMethodId;
                feeModel.ShippingChannelId = vshipping[i].ShippingChannelId;
                feeModel.ShippingChannelNumber = vshipping[i].Number;
                feeModel.CustomerId = wayBillModel.CustomerId;
                feeModel.PortId = wayBillModel.PortId;
                feeModel.Postcode = wayBillModel.Postcode;
                feeModel.Volume = wayBillModel.Volume;
                feeModel.type = wayBillModel.type;
                // A weight that is not above zero is replaced by 0.1, so the calculators always
                // receive a positive weight; for example 0 becomes 0.1.
                feeModel.Weight = wayBillModel.Weight > 0 ? wayBillModel.Weight : 0.1m;
                feeModel.ExpressCollection = wayBillModel.ExpressCollection;
                // Any exception while pricing or mapping one channel is caught below, and that
                // channel is left out while the loop goes on to the next.
                try
                {
                    WayBillFeeModel oWayBillFeeModel = new WayBillFeeModel();
                    // For type 仅查渠道 no calculator runs, and the fee model stays freshly
                    // constructed.
                    if (feeModel.type != "仅查渠道")
                    {
                        if (PartitionCompany.LastIndexOf(oCompanyServer.CompanyName) > -1)
                        {
                            oWayBillFeeModel = CalFreight_JC(feeModel, Accuracy, oUserSession, zones);
                        }
                        else
                        {
                             oWayBillFeeModel = CalWaybillBillingValue(feeModel, Accuracy, oUserSession);
                        }
                       
                    }

                    // Setting Freight to 0 here keeps the later Freight.Value read from failing
                    // when a calculator returned no freight.
                    if (oWayBillFeeModel.Freight == null)
                    {
                        oWayBillFeeModel.Freight = 0;
                    }
                    TryFreightResultModel oTryFreightResultModel = new TryFreightResultModel();
                    oTryFreightResultModel.ChannelType = vshipping[i].ChannelType;
                    oTryFreightResultModel.ChannelName = vshipping[i].Name;
                    oTryFreightResultModel.ChannelEName = vshipping[i].EName;
                    oTryFreightResultModel.ChannelId = vshipping[i].ShippingChannelId.Value;
                    oTryFreightResultModel.IsOnLine = vshipping[i].IsOnLine;
                    oTryFreightResultModel.PortId = vshipping[i].CountryId;
                    oTryFreightResultModel.Timeliness = vshipping[i].Timeliness;
                    oTryFreightResultModel.GoodsType = vshipping[i].GoodsType;
                    oTryFreightResultModel.LineFeature = vshipping[i].LineFeature;
                    oTryFreightResultModel.ShippingChannelLogo = vshipping[i].ShippingChannelLogo;
                    oTryFreightResultModel.MailLimit = vshipping[i].MailLimit;
                    oTryFreightResultModel.ShippingMethodName = vshipping[i].ShippingMethodName;
                    oTryFreightResultModel.Remark = vshipping[i].Remark;
                    oTryFreightResultModel.LimitWeight = vshipping[i].LimitWeight;
                    oTryFreightResultModel.SEQ = vshipping[i].Seq.ToString();

                    // Channel-only results carry just the descriptive channel fields, with no
                    // amounts, currency or formula.
                    if (feeModel.type == "仅查渠道")
                    {
                        resultModels.Add(oTryFreightResultModel);
                        continue;
                    }

                    //底层四舍五入为3位小数，展示的时候保留两位小数
                    oTryFreightResultModel.Freight = oWayBillFeeModel.Freight.Value;
                    // Math.Round on a decimal rounds midpoints to even, so 12.3455 becomes 12.346
                    // and 12.3445 becomes 12.344.
                    oTryFreightResultModel.Freight = Math.Round(oTryFreightResultModel.Freight, 3);
                    oTryFreightResultModel.UnitPrice = oWayBillFeeModel.UnitPrice.Value;
                    // The unit price is round-tripped through its string form as a double, rounded
                    // to three places, then cast back to decimal.
                    oTryFreightResultModel.UnitPrice = (decimal)Math.Round(double.Parse((oTryFreightResultModel.UnitPrice.ToString())), 3);
                    oTryFreightResultModel.OtherFee = oWayBillFeeModel.OtherFee;
                    oTryFreightResultModel.TotalAmount = oWayBillFeeModel.TotalAmount;
                    oTryFreightResultModel.CalculationFormula = oWayBillFeeModel.CalculationFormula;
                    oTryFreightResultModel.BillingMethod = oWayBillFeeModel.BillingMethod;

                    decimal firstWeight = 0;
                    // An empty first weight is reported as "0".
                    if (!string.IsNullOrWhiteSpace(oWayBillFeeModel.FirstWeight))
                    {
                        firstWeight = Convert.ToDecimal(oWayBillFeeModel.FirstWeight);
                    }
                    oTryFreightResultModel.FirstUnitWeight = oWayBillFeeModel.FirstUnitWeight.ToString();
                    oTryFreightResultModel.FirstWeight = firstWeight.ToString();
                    // Continuation fields are filled only when a continuation weight exists. The
                    // value is formatted to two decimals, so 1.5 becomes "1.50".
                    if (!string.IsNullOrWhiteSpace(oWayBillFeeModel.ContinuationWeight))
                    {
                        oTryFreightResultModel.UnitWeight = oWayBillFeeModel.UnitWeight.ToString();
                        oTryFreightResultModel.ContinuationWeight = Convert.ToDecimal(oWayBillFeeModel.ContinuationWeight).ToString("#0.00");
                    }
                    oTryFreightResultModel.Discount = oWayBillFeeModel.Discount;
                    // Coin and symbol come from the single customer query, so every channel's
                    // result carries the same currency.
                    oTryFreightResultModel.Coin = sCoin;

                    oTryFreightResultModel.Sysmbol = Sysmbol;
                    oTryFreightResultModel.ChargeVolume = oWayBillFeeModel.ChargeVolume;
                    oTryFreightResultModel.VolumeWeight = oWayBillFeeModel.VolumeWeight;
                    oTryFreightResultModel.SURCHARGE = oWayBillFeeModel.SURCHARGE;
                    oTryFreightResultModel.EXTRALONGFEE = oWayBillFeeModel.EXTRALONGFEE;
                    oTryFreightResultModel.OVERWEIGHTFEE = oWayBillFeeModel.OVERWEIGHTFEE;
                    oTryFreightResultModel.PROCESSINGFEE = oWayBillFeeModel.处理费;
                    oTryFreightResultModel.Tax = oWayBillFeeModel.Tax;
                    #region 计费公式返回（布线末端）
                    // Only the expression before the first "=" is recomputed. When there is a
                    // processing fee it is appended and the total is evaluated by
                    // DataTable.Compute; for example "10*2+3=23" with a fee of 1.5 shows as
                    // "10*2+3+1.5=24.50".
                    if (!string.IsNullOrWhiteSpace(oTryFreightResultModel.CalculationFormula) && oTryFreightResultModel.CalculationFormula.IndexOf("=") != -1)
                    {
                        try
                        {
                            string computeExpression = oTryFreightResultModel.CalculationFormula.Substring(0, oTryFreightResultModel.CalculationFormula.IndexOf("="));
                            if (oTryFreightResultModel.PROCESSINGFEE > 0)
                            {
                                computeExpression += "+" + oTryFreightResultModel.PROCESSINGFEE;
                            }
                            DataTable dt = new DataTable();
                            oTryFreightResultModel.CalculationFormulaToShow = computeExpression + "=" + Transformation.ToDecimal(dt.Compute(computeExpression, string.Empty)).ToString("0.00");
                        }
                        catch (Exception)
                        {
                            // If the expression cannot be evaluated, the stored formula is shown
                            // unchanged.
                            oTryFreightResultModel.CalculationFormulaToShow = oTryFreightResultModel.CalculationFormula;
                        }
                    }
                    #endregion
                    resultModels.Add(oTryFreightResultModel);
                }
                catch (Exception ex)
                {
                    // The message is kept only in a local variable, so a channel that failed
                    // leaves no entry or marker in the returned list.
                    var msg = ex.Message;
                }
                #endregion
            }
            // Results follow the Seq order of the query. The list can be empty if every channel
            // failed, unlike the no-channel case, which throws.
            return resultModels;
        }
    }
}
