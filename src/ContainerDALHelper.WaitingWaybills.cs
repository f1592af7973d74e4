/*
 * Finds waybills that still have quantity, weight or volume not yet put into containers, by
 * building a SQL WHERE fragment through string concatenation and running it with Dapper on the
 * configured connection. QueryWaitShipWayBill takes some filter fields off the incoming model,
 * clears them, and turns them into custom IN clauses. It then adds conditions from the user
 * session and the login company, and either returns the count SQL wrapped in a model or runs the
 * full list query. QueryWaitLoadingWayBill loads remaining amounts for an explicit id list. Both
 * get the remaining amounts by subtracting per-waybill sums from T_SAL_CONTAINER_W.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.Data.SqlClient;
using Dapper;



namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        public static List<V_WayBillModel> QueryWaitShipWayBill(V_WayBillModel v_WayBillModel, UserSession userSession)
        {
            List<V_WayBillModel> wayBillModels = new List<V_WayBillModel>();
            try
            {
                // Each of these four fields is copied to a local and nulled on the model before
                // GetSearchFormate sees it. The locals are turned into hand-built IN conditions
                // further down.
                var companyIds = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.CompanyIds))
                {
                    companyIds = v_WayBillModel.CompanyIds;
                    v_WayBillModel.CompanyIds = null;
                }
                var ShippingMethodNumber = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.ShippingMethodNumber))
                {
                    ShippingMethodNumber = v_WayBillModel.ShippingMethodNumber;
                    v_WayBillModel.ShippingMethodNumber = null;
                }
                var batchMarks = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BatchMarks))
                {
                    // Newline-separated marks become a comma list, e.g. "A1\nB2" becomes "A1,B2",
                    // which later expands to in ('A1','B2').
                    batchMarks = v_WayBillModel.BatchMarks.Replace('\n', ',');
                    v_WayBillModel.BatchMarks = null;
                }
                var formStatus = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Status))
                {
                    formStatus = v_WayBillModel.Status;
                    v_WayBillModel.Status = null;
                }
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(v_WayBillModel);
                string queryParams = "1=1 ";
                // A primary-key field narrows the query to one waybill bound from the model's Id.
                // Otherwise the formatter's generic conditions are used, qualified with the view
                // alias a.
                if (!string.IsNullOrWhiteSpace(searchFormate.PKField))
                {
                    queryParams += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormate.QueryField))
                {
                    // Every "and " gets the alias, e.g. "X=@X and Y=@Y" becomes "X=@X and a.Y=@Y".
                    // The next line adds "a." before the first column.
                    searchFormate.QueryField = searchFormate.QueryField.Replace("and ", "and a.");
                    queryParams += " and a." + searchFormate.QueryField;
                }
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    // BegEndDate is expected as "start - end". The first DATEDIFF keeps rows whose
                    // CreateDate day is on or after start, and the second keeps rows on or before
                    // end. A value without the separator splits into one element, so date[1]
                    // throws, and the catch block rethrows it.
                    var date = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    queryParams += string.Format(" and DATEDIFF(dd,a.CreateDate,'{0}')<=0 and DATEDIFF(dd,a.CreateDate,'{1}')>=0 ", date[0].Replace("'", "''"), date[1].Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // The trimmed keywords are wrapped in % for a LIKE pattern and bound later
                    // from the model's Keywords property. GetKeywordsSearchCondition, chosen by
                    // FormNO, receives queryParams by ref and can extend it.
                    v_WayBillModel.Keywords = string.Format("%{0}%", v_WayBillModel.Keywords.Trim());
                    var searchParams = CommonFunctionDALHelper.GetKeywordsSearchCondition(v_WayBillModel.FormNO, ref queryParams);
                }
                if (!string.IsNullOrWhiteSpace(formStatus))
                {
                    // Quotes are doubled, then commas become quoted separators, e.g. "A,B" gives
                    // in ('A','B'). Status is left unqualified and resolves against the joined
                    // sources.
                    queryParams += string.Format(" and Status in ('{0}') ", formStatus.Replace("'", "''").Replace(",", "','"));
                }
                // For these two login companies, waybills with this status value are left out.
                if (userSession.LoginCompany == "诚邦" || userSession.LoginCompany == "扬城")
                {
                    queryParams += @" AND Status <> '待测量' ";
                }

                // 不显示未付款的订单，未付款不能发货
                if (userSession.LoginCompany == "诚邦")
                    queryParams += @"and (
                                    (a.PaymentStatus = '已付款' AND (a.IsCombine IS NULL OR a.IsCombine = 0))
                                    OR a.IsCombine = 1 or a.Id in(select FWAYBILLID from T_BD_CUSTOMERCREDIT_W)
                                )";

                // Each batch token may match the waybill's Marks, Number, TrackNo or TEL, so one
                // pasted list can mix these identifiers.
                if (!string.IsNullOrWhiteSpace(batchMarks))
                {
                    queryParams += string.Format(" and (Marks in ('{0}') or a.Number in ('{0}') or a.TrackNo in ('{0}') or a.TEL in ('{0}'))", batchMarks.Replace("'", "''").Replace(",", "','"));
                }
                // Session scope strings are inserted as they are into IN lists, so they have to be
                // comma-separated numeric ids to form valid SQL.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    queryParams += string.Format(" and a.PortId in ({0}) ", userSession.AllCountry);
                }
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    // Waybills listed in T_SAL_GROUPBUYING pass whatever their CompanyId is.
                    queryParams += string.Format(" and (a.CompanyId in ({0}) or a.Id in(select FWAYBILLID from T_SAL_GROUPBUYING))", userSession.AllCompany);
                }
                // Default shipping methods from the YSFS support-info cache narrow the results,
                // except when FormNO is "hkys". Entries without an Id become 0 through
                // GetValueOrDefault. If no entry is marked default, no shipping-method filter is
                // added.
                var supportInfos = CommonCache.GetSupportInfoByNumber("YSFS");
                var shippingMethodIDs = supportInfos.Where(i => i.IsDefault == "1").Select(i => i.Id.GetValueOrDefault()).ToList();
                if (shippingMethodIDs.Count > 0 && v_WayBillModel.FormNO != "hkys")
                {
                    queryParams += string.Format(" and a.ShippingMethodId in ({0}) ", string.Join<long>(",", shippingMethodIDs.ToArray()));
                }
                if (!string.IsNullOrWhiteSpace(companyIds))
                {
                    // Empty entries are dropped and each token is parsed as long, e.g. "3, 5,,"
                    // gives "3,5". A non-numeric token throws FormatException.
                    var companyIdList = companyIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(i => long.Parse(i.Trim()));
                    queryParams += string.Format(" and a.CompanyId in ({0}) ", string.Join<long>(",", companyIdList));
                }
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.Stock))
                {
                    queryParams += string.Format(" and a.STOCKID in ({0}) ", userSession.Stock);
                }

                if (!string.IsNullOrWhiteSpace(ShippingMethodNumber))
                {
                    // The shipping method number is used as a single quoted value. Commas in it
                    // are not split into separate values.
                    queryParams += string.Format(" and ShippingMethodNumber in ('{0}') ", ShippingMethodNumber.Replace("'", "''"));
                }

                // For this one login company, rows are filtered on the fee payment status from
                // alias e, which is joined only in the SQL text below. Every other company instead
                // excludes waybills that carry a COMBINENO.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "集豹")
                {
                    queryParams += string.Format(" and not (isnull(a.PaymentMethod,0)=0 and e.PaymentStatus<>'{0}' and ShippingMethodNumber in('TXB','LX')) and e.PaymentStatus<>'{1}' ", PaymentStatus.Paid, PaymentStatus.updatedFreight);
                }
                else
                {
                    queryParams += " and(a.COMBINENO is null or a.COMBINENO = '') ";
                }

                // For "hkys", waybills that already have a row in T_SAL_SHIPPING_W (joined as g)
                // are excluded.
                if (v_WayBillModel.FormNO == "hkys")
                {
                    queryParams += " and g.fid is null ";
                }

                // In count mode nothing is executed. A new model carries the count SQL in its
                // platform property, labelled with FormNO as FormNumber, and is returned as the
                // only list element for the caller to run.
                if (v_WayBillModel.platform == "count")
                {
                    V_WayBillModel dt = new V_WayBillModel();
                    dt.platform = string.Format(@"select '{1}' as FormNumber, count(1) as CountStatus from V_SAL_WayBill a  
                                                    left join (select FPAYMENTSTATUS as PaymentStatus,FWAYBILLID,FCUstomerId from  T_SAL_WAYBILL_FEE) e on e.FWAYBILLID=a.Id and e.FCUstomerId<1000000 
                                                    left join (select FWAYBILLID,sum(FQTY) as cQty,sum(FWeight)as cWeight,sum(FVOLUME) AS cVolume,
                                                    case FWAYBILLID when null then '' else '已预装柜' end as IsEstimated from T_SAL_CONTAINER_W  group by FWAYBILLID) as d
                                                    on a.Id=d.FWAYBILLID  
                                                    left join T_SAL_SHIPPING_W g on g.FWAYBILLID= a.Id 
                                                    where  ((a.QTY - (isnull(d.cQty, 0)) > 0 or a.Volume - (isnull(d.cVolume, 0)) > 0) or 
                                                    (isnull(d.IsEstimated,'')='' and (a.QTY - (isnull(d.cQty, 0)) <= 0 or a.Volume - (isnull(d.cVolume, 0)) <= 0) ))
                                                    
                                                    and  {0} ", queryParams, v_WayBillModel.FormNO);
                    wayBillModels.Add(dt);
                }
                else
                {
                    // The connection is opened by Dapper's Query and disposed when the using block
                    // ends.
                    using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        string orderStr = "";
                        if (userSession.LoginCompany == "顺意达" || userSession.LoginCompany == "ENT" || userSession.LoginCompany == "ETA")
                        {
                            orderStr = " a.Id ASC;";
                        }
                        else
                        {
                            orderStr = " a.Id ASC;";
                        }
                        // QTY, Weight and Volume are what remains after container allocations. For
                        // example, a waybill with QTY 10 and 4 already in containers returns QTY
                        // 6, while TotalQty stays 10, and weight and volume are rounded to three
                        // decimals. The WHERE keeps rows with remaining quantity or volume above
                        // zero, plus rows where IsEstimated is empty. Size joins each volume row
                        // as L*W*H with commas, and STUFF drops the leading comma. SW is joined
                        // for its precise create time.
                        var strSql = string.Format(@"select a.PsRemarks, a.DELIVERYEXPRESSNO, a.StorageDate, a.Id,a.Number,CustomerNumber,CustomerName,a.Volume as TotalVolume,a.Qty as TotalQty,
                                                    (a.QTY-(isnull(d.cQty,0))) as QTY,Convert(decimal(23,3),(a.Weight-(isnull(d.cWeight,0)))) as Weight,Convert(decimal(23,3),(a.Volume-(isnull(d.cVolume,0)))) as Volume
                                                    ,CombineNO,CustomerId,GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,Status,a.Remarks,a.CustRemarks,a.ClearanceWay
                                                    ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName,b.ChannelName ChannelSupplierName  
                                                    ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                    ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark,ChannelSupplierId,a.CompanyName,a.IsSeparateCustomsClearance                                                           
                                                    ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.OrderType,PackedDate,ModifyName,a.ShelfNO
                                                    ,a.Postcode,a.Address,Tel,Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,d.IsEstimated,a.FeeId,e.PaymentStatus,isnull(a.STOCKID,0) STOCKID,a.STOCKNAME,f.Name as ClearanceWayName,
                                                -- 获取所有的长宽高体积尺寸，使用逗号串联(东马要)
                                                   STUFF(
                                                            (SELECT ',' + 
                                                                    CAST(TRY_CAST(wv.FLENGTH AS FLOAT) AS VARCHAR(20)) + '*' +
                                                                    CAST(TRY_CAST(wv.FWIDTH AS FLOAT) AS VARCHAR(20)) + '*' +
                                                                    CAST(TRY_CAST(wv.FHEIGHT AS FLOAT) AS VARCHAR(20))
                                                             FROM T_SAL_WAYBILL_V wv
                                                             WHERE wv.FWAYBILLID = a.Id
                                                             FOR XML PATH(''), TYPE
                                                            ).value('.', 'NVARCHAR(MAX)')
                                                        ,1,1,'') AS Size

                                                    from V_SAL_WayBill a 
                                                    -- 这里关联主运单表的原因是：视图里面的cratedate只有年月日，没有时分秒，导致排序总是排不对，所以这里join一个为了排序
                                                    left join T_SAL_WAYBILL SW on a.Id = sw.FID
                                                    left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id 
                                                    left join V_BD_SupportInfo c on a.PortId=c.Id             
                                                    left join V_BD_SupportInfo f on f.Id=a.ClearanceWay             
                                                    left join (select FPAYMENTSTATUS as PaymentStatus,FWAYBILLID,FCUstomerId from  T_SAL_WAYBILL_FEE) e on e.FWAYBILLID=a.Id and e.FCUstomerId<1000000  
                                                    left join (select FWAYBILLID,sum(FQTY) as cQty,sum(FWeight)as cWeight,sum(FVOLUME) AS cVolume,
                                                    case FWAYBILLID when null then '' else '已预装柜' end as IsEstimated from T_SAL_CONTAINER_W  group by FWAYBILLID) as d
                                                    on a.Id=d.FWAYBILLID  
                            left join T_SAL_SHIPPING_W g on g.FWAYBILLID= a.Id 
                            where  ((a.QTY - (isnull(d.cQty, 0)) > 0 or a.Volume - (isnull(d.cVolume, 0)) > 0) or 
                                                    (isnull(IsEstimated,'')='' and (a.QTY - (isnull(d.cQty, 0)) <= 0 or a.Volume - (isnull(d.cVolume, 0)) <= 0) )) 
                                                    and {0}  order by {1}", queryParams, orderStr);
                        // Dapper maps the result columns to V_WayBillModel properties by name. The
                        // model supplies values for every @parameter in the text.
                        wayBillModels = connection.Query<V_WayBillModel>(strSql, v_WayBillModel).ToList();
                        // The SQL is logged only after the query succeeds. A failing query goes
                        // straight to the catch block.
                        logger.Info(strSql);
                    }
                }

            }
            catch (Exception e)
            {
                throw e;
            }
            return wayBillModels;
        }



        /// <summary>
        /// Loads the current remaining amounts for the given waybill ids, with no filter on
        /// remaining amounts. Fully containerised waybills are still returned, with QTY 0 or less.
        /// GoodsName_V is the largest goods name among the waybill's container volume rows, and
        /// ExpressNo is the largest express number among its delivery-express links.
        /// </summary>
        public static List<V_WayBillModel> QueryWaitLoadingWayBill(List<string> IdCollection)
        {
            List<V_WayBillModel> wayBillModels = new List<V_WayBillModel>();
            try
            {
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Each derived table is grouped by FWAYBILLID, so every waybill joins to at
                    // most one container-sum row and at most one express row. Waybills with no
                    // container rows keep their full totals through isnull(...,0).
                    var strSql = string.Format(@"select a.DELIVERYEXPRESSNO,Id,Number,CustomerNumber,CustomerName,PortId,isnull(GoodsName_V,'') GoodsName_V,a.STOCKID,a.CompanyId,
                                                     (a.QTY-(isnull(d.cQty,0))) as QTY,Convert(decimal(23,3),(a.Weight-(isnull(d.cWeight,0)))) as Weight,Convert(decimal(23,3),(a.Volume-(isnull(d.cVolume,0)))) as Volume
                                                    ,GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,GoodsNatureName,Status,Remarks
                                                    ,GoodsNatureId,IsCombine,Postcode,Address,Tel,Marks,Consignees,PackedDate,a.TrackNo,ExpressNo, IsComplete,CustomerId
                                                    from V_SAL_WayBill a left join (select t1.FWAYBILLID,isnull(max(t2.FGoodsName),'') GoodsName_V, sum(t1.FQTY) as cQty,sum(t1.FWeight)as cWeight,sum(t1.FVOLUME) AS cVolume,
                                                    case t1.FWAYBILLID when null then '' else '已预装柜' end as IsEstimated from T_SAL_CONTAINER_W t1 left join T_SAL_WAYBILL_V t2 on t1.FVOLUMEID=t2.FId

													 group by t1.FWAYBILLID) as d
                                                    on a.Id=d.FWAYBILLID
left join (select t0.FWAYBILLID, max(t1.FEXPRESSNO) ExpressNo from T_SAL_WAYBILL_E t0 left join T_SAL_DELIVERYEXPRESS t1 on t0.FEXPRESSID=t1.fid  group by FWAYBILLID) e on e.FWAYBILLID=a.id
                                                                where Id in @Ids ;");
                    // Dapper expands "in @Ids" into one parameter per list element, so the ids are
                    // bound as parameters rather than concatenated into the text.
                    wayBillModels = connection.Query<V_WayBillModel>(strSql, new
                    {
                        Ids = IdCollection,
                        CustomerType = CustomerType.customer,
                    }).ToList();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return wayBillModels;
        }

    }
}
