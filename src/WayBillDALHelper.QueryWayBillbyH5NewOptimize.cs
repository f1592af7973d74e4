/*
 * Runs the paged waybill list query. Some filter fields are copied out of the incoming model and
 * cleared, so that only the remaining fields reach the generic search formatter and the Dapper
 * parameters; the caller's model is changed as a result. A WHERE clause is built from both sources
 * and its column names are rewritten to table aliases. Three queries then run in order: a count, a
 * page of waybill IDs, and the full rows for those IDs. For one login company, the VolumeWeight of
 * matching rows is then recalculated from price-list rules.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using System.Data;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 获取WayBill方法集合
    /// </summary>
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 运单查询
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryWayBillbyH5NewOptimize(V_WayBillModel v_WayBillModel, ref int iCount,
            UserSession oUserSession)
        {
            // Every early exit returns this empty list, so callers never receive null.
            var res = new List<V_WayBillModel>();

            try
            {
                // With no model there is nothing to filter, so the count is reported as zero.
                if (v_WayBillModel == null)
                {
                    iCount = 0;
                    return res;
                }
                string sStatusListStr = "";
                // Status is used as a comma-separated filter only when FormNO contains "SY" in any
                // letter case; otherwise it is dropped. It is cleared in both cases. Example:
                // FormNO "sy01" with Status "1,2" keeps "1,2".
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Status))
                {
                    if (v_WayBillModel.FormNO != null && v_WayBillModel.FormNO.ToUpper().Contains("SY"))
                    {
                        sStatusListStr = v_WayBillModel.Status;
                    }

                    v_WayBillModel.Status = null;
                }

                string sShippingMethodName = "";
                // The shipping method name is matched with LIKE further down instead of by the
                // formatter, so it is taken off the model here.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.ShippingMethodName))
                {
                    sShippingMethodName = v_WayBillModel.ShippingMethodName;
                    v_WayBillModel.ShippingMethodName = null;
                }

                string sIds = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Ids))
                {
                    // Only plain comma-separated digits pass, e.g. "12,34"; "12, 34" fails because
                    // of the space, and the filter is then dropped.
                    if (System.Text.RegularExpressions.Regex.IsMatch(v_WayBillModel.Ids, @"^\d+(,\d+)*$"))
                    {
                        sIds = v_WayBillModel.Ids;
                    }

                    v_WayBillModel.Ids = null;
                }

                string sCustomerId = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId))
                {
                    // The digit check runs on the trimmed value, but the untrimmed value is what
                    // gets stored.
                    if (System.Text.RegularExpressions.Regex.IsMatch((v_WayBillModel.CustomerId ?? "").Trim(), @"^\d+$"))
                    {
                        sCustomerId = v_WayBillModel.CustomerId;
                    }

                    v_WayBillModel.Ids = null;
                }

                List<string> markList = null;
                if (v_WayBillModel.MarkList != null && v_WayBillModel.MarkList.Count > 0)
                {
                    // Blank entries are removed and the rest are trimmed. If only blanks were
                    // sent, the list ends up empty and no mark filter is added below.
                    markList = v_WayBillModel.MarkList
                        .Where(m => !string.IsNullOrWhiteSpace(m))
                        .Select(m => m.Trim())
                        .ToList();

                    v_WayBillModel.MarkList = null;
                }

                string keywordsStr = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // The keyword is trimmed once here and is then used both exactly and as a
                    // substring pattern.
                    keywordsStr = v_WayBillModel.Keywords.Trim();
                    v_WayBillModel.Keywords = null;
                }

                // Runs after the special fields have been cleared, so they are no longer set on
                // the model it reads.
                SearchFormateModel model = CommonFunctionHelper.GetSearchFormate<V_WayBillModel>(v_WayBillModel);

                // The always-true " 1=1 " lets every later condition be appended starting with "
                // and ".
                string sWhere = " 1=1 ";
                // A primary-key filter takes precedence: when it is present, QueryField is ignored
                // and the row is matched by @Id, which comes from the model's parameters.
                if (!string.IsNullOrWhiteSpace(model.PKField))
                {
                    sWhere += " and t1.FID=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(model.QueryField))
                {
                    // The "a." prefix is a placeholder that the alias rewrite further down turns
                    // into "t1.F".
                    sWhere += " and a." + model.QueryField;
                }

                if (!string.IsNullOrWhiteSpace(sShippingMethodName))
                {
                    // Only these two exact values add a condition; any other name is silently
                    // ignored.
                    if (sShippingMethodName == "空运")
                    {
                        sWhere += string.Format(" and t4.FNAME LIKE '%空运%' ");
                    }
                    else if (sShippingMethodName == "海运")
                    {
                        sWhere += string.Format(" and t4.FNAME LIKE '%海运%' ");
                    }
                }

                if (!string.IsNullOrWhiteSpace(sIds))
                {
                    // The ID list is inlined into the SQL text rather than parameterised, so it
                    // must be only digits and commas when it gets here.
                    if (System.Text.RegularExpressions.Regex.IsMatch(sIds, @"^\d+(,\d+)*$"))
                    {
                        sWhere += string.Format(" and a.Id in ({0}) ", sIds);
                    }
                }

                // Built from the model after the special fields were nulled, so its remaining
                // properties (such as Id) supply the @-parameters used by the formatter's clause.
                DynamicParameters parameters = new DynamicParameters(v_WayBillModel);

                if (!string.IsNullOrWhiteSpace(sStatusListStr))
                {
                    // Example: "1, 2,,3" becomes ["1","2","3"]. Dapper expands the list parameter
                    // into "in (@StatusList1,...)" when the query runs.
                    var statusList = sStatusListStr
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(s => s.Trim())
                        .Where(s => !string.IsNullOrWhiteSpace(s))
                        .ToList();

                    if (statusList.Count > 0)
                    {
                        sWhere += " and a.Status in @StatusList ";
                        parameters.Add("StatusList", statusList);
                    }
                }

                if (!string.IsNullOrWhiteSpace(keywordsStr))
                {
                    // Two parameters: the exact value matches express numbers, and the wrapped
                    // value matches substrings. Example: "ABC" gives KeywordsLike "%ABC%".
                    parameters.Add("Keywords", keywordsStr);
                    parameters.Add("KeywordsLike", "%" + keywordsStr + "%");

                    // A waybill matches if any linked delivery-express record has exactly this
                    // number, or if any listed waybill column contains the keyword.
                    sWhere += @" and (
                        exists (
                            select 1
                            from T_SAL_WAYBILL_E a1
                            inner join T_SAL_DELIVERYEXPRESS a2 on a1.FEXPRESSID=a2.FID
                            where a1.FWAYBILLID=t1.FID and a2.FEXPRESSNO=@Keywords
                        )
                        or convert(varchar(30),t1.FId) like @KeywordsLike
                        or t1.FConsignees like @KeywordsLike
                        or t1.FMarks like @KeywordsLike
                        or t1.FCustNumer like @KeywordsLike
                        or t1.FNUMBER like @KeywordsLike
                        or t1.FDELIVERYEXPRESSNO like @KeywordsLike
                    ) ";
                }

                if (markList != null && markList.Count > 0)
                {
                    List<string> markParamNames = new List<string>();
                    // Each mark gets its own parameter, sent as AnsiString (varchar). Example:
                    // ["A","B"] produces "t1.FMARKS in (@Mark0,@Mark1)".
                    for (int i = 0; i < markList.Count; i++)
                    {
                        string paramName = string.Format("Mark{0}", i);
                        markParamNames.Add("@" + paramName);
                        parameters.Add(paramName, markList[i].Trim(), DbType.AnsiString);
                    }

                    sWhere += " and t1.FMARKS in (" + string.Join(",", markParamNames) + ")";
                }
                // sWhere is passed by ref so this helper can extend the clause according to FormNO
                // before the alias rewrite.
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref sWhere);

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Specific field names must be mapped before the generic "a." rewrite below.
                    // Otherwise "a.CustomerName" would become "t1.FCustomerName" instead of
                    // "t2.FName".
                    sWhere = sWhere.Replace("ShippingMethodName", "t4.FNAME");
                    sWhere = sWhere.Replace("ShippingMethodNumber", "t4.FNUMBER");
                    sWhere = sWhere.Replace("a.CustomerName", "t2.FName");
                    sWhere = sWhere.Replace("and Status", "and t1.FStatus");
                    sWhere = sWhere.Replace("and (Status", "and (t1.FStatus");
                    sWhere = sWhere.Replace("FPortId", "t1.FPortId");
                    sWhere = sWhere.Replace("PostStationName", "t23.FNAME");

                    // Turns every remaining "a.X" into the column t1.FX. For example, "a.Id in
                    // (...)" becomes "t1.FId in (...)" and "a.Status in @StatusList" becomes
                    // "t1.FStatus in @StatusList".
                    sWhere = sWhere.Replace("a.", "t1.F");

                    // This pattern has no "a." prefix, so it is not touched by the generic rewrite
                    // and is mapped to the fee table separately.
                    sWhere = sWhere.Replace("and PaymentStatus", "and t16.FPAYMENTSTATUS");

                    // Non-positive values fall back to page 1 and size 20. Example: page 3 with
                    // limit 50 gives Offset 100 and PageSize 50.
                    int pageNo = v_WayBillModel.page <= 0 ? 1 : v_WayBillModel.page;
                    int pageSize = v_WayBillModel.limit <= 0 ? 20 : v_WayBillModel.limit;
                    parameters.Add("Offset", pageSize * (pageNo - 1));
                    parameters.Add("PageSize", pageSize);

                    // The same FROM/WHERE text feeds both the count query and the page-ID query,
                    // so the total and the page are computed over identical rows. Only waybills
                    // with FGROUPID 0 are included.
                    string fromSql = string.Format(@"
                    from T_SAL_WAYBILL t1
                    left join T_BD_SUPPORTINFO t4 on t1.FSHIPPINGMETHODID=t4.FID
                    left join T_BD_SHIPPINGCHANNELENTRY t6 on t1.FSHIPPINGCHANNELID=t6.FID
                    left join T_BD_SUPPORTINFO t5 on t1.FGOODSNATUREID=t5.FID
                    left join T_BD_STAFF t8 on t1.FSALERID=t8.FID
                    left join T_BD_SUPPORTINFO t10 on t1.FPORTID=t10.FID
                    left join T_BD_CUSTOMER t2 on t1.FCUSTOMERID=t2.FId
                    left join T_SAL_WAYBILL_FEE t16 on t1.FID=t16.FWAYBILLID
                    left join T_SAL_WAYBILL_STATISTICS e on t1.FId=e.FWAYBILLID
	                left join T_SAL_GROUP t23 on t23.FID=t1.FGROUPID
                    where {0} and t1.FGROUPID=0 ", sWhere);

                    string countSql = "select count(1) " + fromSql;

                    // A zero count skips the page and detail queries entirely.
                    iCount = conn.QueryFirstOrDefault<int>(countSql, parameters);
                    if (iCount <= 0)
                    {
                        return res;
                    }

                    // OFFSET/FETCH needs an ORDER BY. Ordering by FID descending puts the newest
                    // IDs first and keeps pages stable between requests.
                    string pageSql = @"select t1.FID " + fromSql + @"
                    order by t1.FID desc
                    OFFSET @Offset ROWS FETCH NEXT @PageSize ROWS ONLY";

                    List<long> pageIds = conn.Query<long>(pageSql, parameters).ToList();
                    // An empty page can occur when the requested page lies beyond the total count.
                    if (pageIds.Count == 0)
                    {
                        return res;
                    }

                    // PageIds is used twice in the detail query: to limit the image subquery and
                    // to limit the main rows to this page.
                    parameters.Add("PageIds", pageIds);

                    // The detail query repeats the joins and adds more lookups. t24 counts each
                    // waybill's images, excluding .mp4 files, and returns the largest URI. The
                    // order matches the ID page.
                    string selectSql = string.Format(@"select t2.FISSHOWVLOUNM ISSHOWVLOUNM,t1.FID as Id,t1.FNUMBER as Number,t2.FNumber as CustomerNumber,t2.FName as CustomerName
                    ,t1.FQTY as QTY,t1.FWEIGHT as Weight,FCOMBINENO as CombineNO,t1.FCUSTOMERID as CustomerId,t1.FGroupId as GroupId,t1.FVOLUME as Volume,  t1.FGOODSNAME as GoodsName
                    ,t4.FNUMBER as ShippingMethodNumber,t4.FNAME as ShippingMethodName,t1.FSHIPPINGMETHODID as ShippingMethodId,t5.FNAME as GoodsNatureName
					 ,t1.FSTATUS as Status ,t1.FREMARKS as Remarks,t5.FENAME as GoodsNatureEName
                    ,t1.FGOODSNATUREID as GoodsNatureId,t1.FISCOMBINE as IsCombine
                    ,CONVERT(nvarchar,t1.FCREATEDATE,20) as CreateDate
                    ,t1.FSHIPPINGCHANNELID as ShippingChannelId,t6.FNUMBER as ShippingChannelNumber,t6.FNAME as ShippingChannelName,t6.FENAME as  ShippingChannelEName,t6.FBillingMethod BillingMethod
                    ,t16.FWRITEOFFSTATUS as WriteOffStatus,t16.FWRITEOFFAMOUNT as WriteOffAmount
                    ,t16.FFREIGHT as Freight,t16.FTAX as Tax,t16.FEXTRASAMOUNT as ExtrasAmount
					,t16.FPAYMENTSTATUS AS PaymentStatus,t16.FTOTALAMOUNT as TotalAmount,t16.FDELIVERYCHARGE as DeliveryCharge
					 ,t16.FPACKINGCHARGE as PackingCharge,t16.FSPECIALOPERATIONFEE as SpecialOperationFee,t16.FPAYCHARGE as PayChargeStockName
					 ,t1.FCUSTOMERVOLUME as CustomerVolume,t16.FUNITPRICE as UnitPrice,t16.FChargeVolume as ChargeVolume
					 ,t1.FTRACKNO as TrackNo,t16.FCOSTFREIGHT as CostFreight
                    ,t16.FPREFERENTIALAMOUNT as  PreferentialAmount,t1.FPostcode as Postcode, t1.FAddress as Address
                    ,t1.FTEL as Tel,t1.FMARKS as Marks,t1.FConsignees as Consignees,t1.FPORTID as PortId 
					,t1.FSALERID as SalerId,t8.FName as SalerName,t1.FORDERTYPE AS OrderType,t16.FVOLUMEWEIGHT as VolumeWeight
					,e.FInsideNO as InsideNO,t16.FCUSTOMSCLEARANCEFEE as CustomsClearanceFee,isnull(e.FExpressBill,0) as ExpressBill
					,CONVERT(nvarchar,t1.FPACKEDDATE,20) as PackedDate ,CONVERT(nvarchar,t1.FDELIVERYDATE,20) as DeliveryDate
					,CONVERT(varchar(10),CAST(e.FEstimatedArrivalDate AS date),23) AS EstimatedArrivalDate,t1.FCUSTNUMER as CustNumer
					, e.FExpressQTY as ExpressQTY,t1.FSHIPMENTID as ShipmentId,t16.FINSURANCECOST as InsuranceCost ,t16.FFUMIGATIONCOST as FumigationCost,FISCOMPLETE as IsComplete,t16.FID as FeeId
					,t1.FPAYMENTMETHOD PaymentMethod,t10.FNAME AS PortName, t1.FCUSTREMARKS as CUSTREMARKS
					,t1.FCONFIRMWEIGHT AS ConfirmWeight ,t1.FCONFIRMVOLUME AS ConfirmVolume,FISUNPACK as IsUnpack
					,t16.FActualPayment ActualPayment,t24.ImageCount,t24.FIMAGEURI,t25.FNUMBER as SupplierCode
                    ,t1.FDELIVERYEXPRESSNO as DELIVERYEXPRESSNO,t1.FSTOCKID as StockId,t26.FNAME as STOCKNAME,t1.FCITY as City
                    ,FEstimatedVolume as EstimatedVolume ,FEstimatedStorageDate as EstimatedStorageDate,FEstimatedPCS as EstimatedPCS,tscw.FINVOICENO as InvoiceNo
                    from T_SAL_WAYBILL t1
                    left join T_BD_SUPPORTINFO t4 on t1.FSHIPPINGMETHODID=t4.FID
                    left join T_BD_SHIPPINGCHANNELENTRY t6 on t1.FSHIPPINGCHANNELID=t6.FID
                    left join T_BD_SUPPORTINFO t5 on t1.FGOODSNATUREID=t5.FID
                    left join T_BD_STAFF t8 on t1.FSALERID=t8.FID
                    left join T_BD_SUPPORTINFO t10 on t1.FPORTID=t10.FID
                    left join T_BD_CUSTOMER t2 on t1.FCUSTOMERID=t2.FId
                    left join T_BD_COMPANY t14 on t1.FCOMPANYID=t14.FID
                    left join T_BD_STAFF t15 on t1.FPICKERID=t15.FID
                    left join T_SAL_WAYBILL_FEE t16 on t1.FID=t16.FWAYBILLID
                    left join T_BD_COMPANY t18 on t16.FCOMPANYID=t18.FID
                    left join T_SAL_WAYBILL_STATISTICS e on t1.FId=e.FWAYBILLID 
                    left join T_SAL_CONTAINER_W tscw on tscw.FWAYBILLID = e.FWAYBILLID and tscw.FCONTAINERID = e.FCONTAINERID_MAX
	                left join T_SAL_GROUP t23 on t23.FID=t1.FGROUPID
					left join  (
                        select FWAYBILLID, count(*) as ImageCount, max(FIMAGEURI) FIMAGEURI
                        from T_SAL_WAYBILL_I
                        where FWAYBILLID in @PageIds and FIMAGEURI not like '%.mp4'
                        group by FWAYBILLID
                    ) t24 on t1.FID=t24.FWAYBILLID 
                    left join T_BD_CHANNEL_SUPPLIER bcs on t1.FCHANNELSUPPLIERID=bcs.FId
                    left join dbo.T_BD_SUPPORTINFO AS t25 ON bcs.FSUPPLIERID = t25.FID  
                    left join T_BD_WAREHOUSE as t26 on t26.FID = t1.FSTOCKID
                    where t1.FID in @PageIds
                    order by t1.FID desc");

                    // Rows are mapped to the model by the column aliases in the select list.
                    res = conn.Query<V_WayBillModel>(selectSql, parameters).ToList();

                    // The volume-weight recalculation runs only for one specific login company.
                    if (oUserSession.LoginCompany == "Quasadex")
                    {
                        // Unlike the LIKE filter above, this requires an exact shipping-method
                        // name, and it also requires customer, channel and port to be set.
                        var d = res.Where(x => x != null && x.ShippingMethodName == "空运" && x.CustomerId != null && x.ShippingChannelId != null && x.PortId != null).ToList();
                        if (d.Count > 0)
                        {
                            //找到n条运费单据对应的客户集合；
                            List<long> nCustomerIdList = d.Select(x => Convert.ToInt64(x.CustomerId)).Distinct().ToList();
                            //找到n条运费单据对应的渠道集合；
                            List<long> nShippingChannelIdList = d.Select(x => Convert.ToInt64(x.ShippingChannelId)).Distinct().ToList();
                            //找到n条运费单据对应的国家集合；
                            List<long> nPortIdList = d.Select(x => Convert.ToInt64(x.PortId)).Distinct().ToList();
                            //查询资源库这些客户，对应的这些渠道，对应的这些国家的比重，换算重，计费方式。
                            string sql = @"
              select
                  c.ID as CustomerId,
                  a.FSHIPPINGCHANNELID as ShippingChannelId,
                  b.FCOUNTRYID as PortId,
                  a.FCALRADIO as CalRadio,
                  a.FCHARGINGMODE as ChargingMode,
                  a.FFREEWEIGHT as FreeWeight
              from T_SAL_AIRPRICELIST a
              inner join T_SAL_AIRPRICELISTENTRY b on a.FID = b.FAIRPRICELISTID
              inner join V_BD_CUSTOMER c on a.FSCHEMEID = c.SCHEMEID
              where c.ID in @CustomerIds
                and a.FSHIPPINGCHANNELID in @ChannelIds
                and b.FCOUNTRYID in @PortIds";
                            // A single query loads the rules for every combination of the
                            // collected customers, channels and ports. This can include
                            // combinations that no row needs; each row then looks up its own
                            // combination by key.
                            var v = conn.Query<AirVolumeRule>(sql, new
                            {
                                CustomerIds = nCustomerIdList,
                                ChannelIds = nShippingChannelIdList,
                                PortIds = nPortIdList
                            }).ToList();
                            //词典化
                            var v_dic = v.GroupBy(x => string.Format("{0}_{1}_{2}", x.CustomerId, x.ShippingChannelId, x.PortId)).ToDictionary(x => x.Key, x => x.First());
                            foreach (var waybill in d)
                            {
                                // The key uses the same customer_channel_port layout as the
                                // dictionary, e.g. "12_5_7".
                                string key = string.Format("{0}_{1}_{2}", Convert.ToInt64(waybill.CustomerId), Convert.ToInt64(waybill.ShippingChannelId), Convert.ToInt64(waybill.PortId));
                                if (!v_dic.ContainsKey(key))
                                {
                                    // With no matching rule, the VolumeWeight loaded from the fee
                                    // table is overwritten with 0.
                                    waybill.VolumeWeight = 0;
                                }
                                else
                                {
                                    var rule = v_dic[key];
                                    var weight = waybill.Weight ?? 0;
                                    var waybillmodel = new WayBillModel
                                    {
                                        Volume = waybill.Volume,
                                        Weight = waybill.Weight
                                    };
                                    decimal volumetricWeight = 0;
                                    // A CalRadio of zero or less leaves the volumetric weight at
                                    // 0. Otherwise the waybill's volume entries are loaded, one
                                    // query per waybill, and passed to the calculation along with
                                    // the ratio.
                                    if (rule.CalRadio > 0)
                                    {
                                        waybillmodel.VolumeCollection = QueryWayBillVolumeById(StringHelper.ToStr(waybill.Id, ""), oUserSession);
                                        volumetricWeight = CalculateVolumetricWeight(waybillmodel, rule.CalRadio);
                                    }

                                    // Rounded to three decimals, e.g. 12.34567 becomes 12.346.
                                    waybill.VolumeWeight = Math.Round(volumetricWeight, 3);
                                }

                            }
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return res;
        }
    }
}
