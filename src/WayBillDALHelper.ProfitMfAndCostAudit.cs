/*
 * Reads waybill profit and cost figures from SQL Server through Dapper, and hands cost audits to a
 * shared helper. The first profit query takes an explicit id list, and a form code picks one of
 * two SQL shapes: one row per waybill, or one row per waybill per container with charges split by
 * volume. The container-profit and cost queries build their WHERE clause from the input model.
 * Filter fields are copied out and nulled on that model before it goes to GetSearchFormate and
 * DynamicParameters, so the caller's object is changed. Each query opens its own connection from
 * the configured connection string and maps rows onto the model by column alias.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 运单
    /// </summary>
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 查询运单利润
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="batchWaybillModel"></param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryWayBillProfitByIds_MF(UserSession userSession, BatchWaybillModel batchWaybillModel)
        {
            List<V_WayBillModel> list = new List<V_WayBillModel>();
            try
            {
                String condition = " 1=1 ";
                // A null model, a null id list or an empty list all raise an exception before any
                // SQL is built. The catch below rethrows it, so the caller gets it instead of an
                // empty list.
                if (!(batchWaybillModel != null && batchWaybillModel.WaybillIds != null && batchWaybillModel.WaybillIds.Count > 0))
                {
                    throw new Exception (string.Format("请传入运单Id"));
                }
                // Each id becomes an Int64. A value that Convert.ToInt64 cannot convert throws
                // here, before a connection is created. Dapper expands the list bound to @Ids into
                // a parenthesised parameter list for the IN clause.
                var Ids = batchWaybillModel.WaybillIds.Select(e => Convert.ToInt64(e)).ToList();
                // A new connection is made per call and disposed by the using block. Dapper opens
                // and closes it around the query.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    String sql = "";
                    // FormNO is lowercased, so the match ignores case. The codes "dzd" and
                    // "dl_dzd" share this per-waybill query.
                    if (batchWaybillModel.FormNO.ToLower() == "dzd"|| batchWaybillModel.FormNO.ToLower() == "dl_dzd")//单证
                    {

                        // One row per waybill. QTY, Weight and Volume prefer the totals summed
                        // over every container load row h, falling back to the waybill's own
                        // figures; for example, rows of 3 and 5 give QTY 8. The waybill's own
                        // figures are still returned as TQTY, TVolume and TWeight. ExternalNO
                        // joins every container number with commas, and STUFF drops the leading
                        // comma. Dates come from the container with the highest ContainerId, and
                        // LoadingDate falls back to DeliveryDate. Profit is TotalAmount minus the
                        // cost total in T_SAL_WayBill_C.
                        sql = string.Format(@" select a.CompanyRemarks,a.COMPANYADDRESS,a.COMPANYWEBSITE, a.Id,a.Number,CustomerNumber,a.CustomerName,Isnull(h.QTY,a.QTY) as QTY,Isnull(h.Weight,a.Weight) as Weight,
                                                CombineNO,CustomerId,f.FCURRENCYID,g.FNAME as CurrencyName,a.GoodsNatureName,a.Status,a.Remarks,a.CustRemarks
                                                ,Isnull(h.Volume,a.Volume) as Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                             
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId,a.ActualPayment
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,(TotalAmount-j.FTOTALAMOUNT) as Profit,CustomsClearanceFee,FumigationCost
                                                ,(TotalAmount-WriteOffAmount) as Arrears,case when d.LoadingDate is null then a.DeliveryDate else d.LoadingDate end as LoadingDate,e.ExternalNO,k.FINSIDENO InsideNO,PackedDate,a.DeliveryDate,a.BillRemarks,PaymentStatus,InsuranceCost
                                                ,(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost+CustomsClearanceFee-a.PreferentialAmount) as OtherTotalCost,CustNumer
                                                ,j.FTOTALAMOUNT as TotalCost,a.CompanyName,a.FeeId,g.FNumber as CurrencyNumber,a.StorageDate,a.PsRemarks,d.STARTDATE,d.ESTIMATEDARRIVALDATE
                                                ,l.FCREATEDATE UnpackingDate,a.QTY TQTY,a.Volume TVolume,a.Weight TWeight,m.FBillingMethod BillingMethod
                                                from V_SAL_WayBill_FEE a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                    left join (select t3.BillId,MAX(ContainerId) as ContainerId, STUFF((select ',' + t2.ExternalNO from 
                                                    V_SAL_ContrainerEntry t1 
                                                left join V_SAL_Container  t2 on t1.ContainerId=t2.Id where t1.BillId=t3.BillId for xml path('')),1,1,'') as ExternalNO
	                                                from  V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id=e.BillId
	                                                left join(select Id,LoadingDate,STARTDATE,ESTIMATEDARRIVALDATE from  V_SAL_Container) d on d.Id=e.ContainerId 
                                                left join T_BD_SHIPPINGCHANNELENTRY m on m.FId=a.ShippingChannelId
                                                left join T_BD_CUSTOMER f on f.FID=a.CustomerId
                                                left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                from T_SAL_CONTAINER_W  group by FWAYBILLID) as h on h.FWAYBILLID=a.Id 
                                                left Join T_BD_CURRENCY g on f.FCURRENCYID=g.FID left join T_SAL_WayBill_C j on j.FWAYBILLID=a.Id
                                                    left join T_SAL_WAYBILL_STATISTICS k on a.Id=k.FWAYBILLID 
                                                left join T_SAL_Container_T l on l.FContainerId=e.ContainerId and FTRACKID=50
                                                where  a.Id in @Ids  order by d.LoadingDate desc,a.DeliveryDate desc,Id desc;");
                    }
                    else if (batchWaybillModel.FormNO.ToLower() == "dzd_gz")//单证(柜子)
                    {
                        // One row per waybill per container, because h groups by both waybill and
                        // container. ChargeVolume is scaled by the container's share of the
                        // waybill volume and rounded to two places, then multiplied by UnitPrice
                        // for TotalAmount and Freight. ActualPayment also subtracts Coupon.
                        // Example: waybill volume 10, container volume 4, ChargeVolume 12 and
                        // UnitPrice 100 give 4.80 and 480.00. A null or zero volume on either side
                        // keeps the whole-waybill values and avoids dividing by zero. Profit and
                        // Arrears name the TotalAmount column, not the prorated alias, because SQL
                        // Server cannot reuse a select-list alias within the same select list.
                        sql = string.Format(@"select a.COMPANYADDRESS,a.COMPANYWEBSITE, a.Id,a.Number,CustomerNumber,a.CustomerName,h.QTY,h.Weight,a.QTY TQTY,a.Volume TVolume,a.Weight TWeight
                                    ,CombineNO,CustomerId,f.FCURRENCYID,g.FNAME as CurrencyName,a.GoodsNatureName,a.Status,a.Remarks,a.CustRemarks
                                    ,h.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,a.ShippingMethodId
                                    ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                    ,WriteOffStatus,WriteOffAmount,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                    ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,ChannelRemark,ChannelSupplierRemark                                                             
                                    ,a.CustomerVolume,a.UnitPrice,PreferentialAmount,a.TrackNo,a.CostFreight,ChannelSupplierId
                                    ,case when (isnull(h.Volume,0)=0 or Isnull(a.Volume,0)=0) then a.ChargeVolume else CONVERT(decimal(18,2),(h.Volume/a.Volume)*ChargeVolume,3) end as ChargeVolume
                                ,case when isnull(h.Volume,0)=0 or Isnull(a.Volume,0)=0 then a.TotalAmount else CONVERT(decimal(18,2),CONVERT(decimal(18,2),(h.Volume/a.Volume)*ChargeVolume,3)*a.UnitPrice,2) end as TotalAmount
                                ,case when isnull(h.Volume,0)=0 or isnull(a.Volume,0)=0 then a.Freight else CONVERT(decimal(18,2),CONVERT(decimal(18,2),(h.Volume/a.Volume)*ChargeVolume,3)*UnitPrice,2) end as Freight
                                ,case when isnull(h.Volume,0)=0 or Isnull(a.Volume,0)=0 then a.TotalAmount-Coupon else CONVERT(decimal(18,2),CONVERT(decimal(18,2),(h.Volume/a.Volume)*ChargeVolume,3)*a.UnitPrice,2)-Coupon end ActualPayment
                                ,(TotalAmount-j.FTOTALAMOUNT) as Profit
                                    ,(TotalAmount-WriteOffAmount) as Arrears
                                    ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,CustomsClearanceFee,FumigationCost
                                    ,case when d.LoadingDate is null then a.DeliveryDate else d.LoadingDate end as LoadingDate,d.ExternalNO
                                    ,d.InsideNO,PackedDate,a.DeliveryDate,a.BillRemarks,a.PaymentStatus,InsuranceCost,e.FBillingMethod BillingMethod
                                    ,(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost+CustomsClearanceFee-a.PreferentialAmount) as OtherTotalCost
                                    ,j.FTOTALAMOUNT as TotalCost,a.CompanyName,a.FeeId,g.FNumber as CurrencyNumber,a.StorageDate,a.PsRemarks,d.STARTDATE,d.ESTIMATEDARRIVALDATE
                                        from V_SAL_WayBill_FEE a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                        left join T_BD_SHIPPINGCHANNELENTRY e on e.FId=a.ShippingChannelId
                                        left join V_BD_SupportInfo c on a.PortId=c.Id 
                                           left join (select FWAYBILLID,FContainerId ContainerId, sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                        from T_SAL_CONTAINER_W  group by FWAYBILLID,FContainerId) as h on h.FWAYBILLID=a.Id 
	                                        left join (select Id,LoadingDate,STARTDATE,ESTIMATEDARRIVALDATE,InsideNO,ExternalNO from  V_SAL_Container) d on d.Id=h.ContainerId 
                                        left join T_BD_CUSTOMER f on f.FID=a.CustomerId
                                        left Join T_BD_CURRENCY g on f.FCURRENCYID=g.FID left join T_SAL_WayBill_C j on j.FWAYBILLID=a.Id
                                        left join T_SAL_Container_T l on l.FContainerId=d.Id and FTRACKID=50
                                                    where a.Id in @Ids  order by d.LoadingDate desc,a.DeliveryDate desc,Id desc;");
                    }


                    // Dapper maps each result column onto the V_WayBillModel property of the same
                    // name. The aliases in both queries exist to make those names line up.
                    list = conn.Query<V_WayBillModel>(sql, new { Ids = Ids }).ToList();
                }

            }
            catch (Exception ex)
            {
                // Any failure, including the missing-id exception above, leaves this method by
                // this rethrow. The list is returned only when the query succeeds.
                throw ex;
            }
            return list;
        }

        /// <summary>
        /// 查询柜子关联运单利润
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryWayBillProfitByContainer_MF(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            List<V_WayBillModel> list = new List<V_WayBillModel>();
            try
            {
                // Each filter below is lifted out of the model and then set to null. This keeps it
                // out of the generic condition that GetSearchFormate builds and lets it be applied
                // with its own SQL and parameter name further down.
                string currencyId = "";
                if (v_WayBillModel.CurrencyId != null && !string.IsNullOrWhiteSpace(v_WayBillModel.CurrencyId))
                {
                    currencyId = v_WayBillModel.CurrencyId;
                    v_WayBillModel.CurrencyId = null;
                }
                string insideNO = "";
                // InsideNO belongs to the container alias d, so it is applied later as a LIKE on
                // d.InsideNO.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
                {
                    insideNO = v_WayBillModel.InsideNO;
                    v_WayBillModel.InsideNO = null;
                }
                string Marks = "";
                // Marks is applied later against both a.Marks and a.Number, so one text box
                // searches either field.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Marks))
                {
                    Marks = v_WayBillModel.Marks;
                    v_WayBillModel.Marks = null;
                }
                string company = "";
                // Company is copied and nulled even when it is null or blank. Only a non-blank
                // value adds a filter later.
                if (v_WayBillModel != null)
                {
                    company = v_WayBillModel.Company;
                    v_WayBillModel.Company = null;
                }

                string storageDate = "";
                // The storage date is kept as a "begin - end" text range and turned into two bound
                // parameters below.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.StorageDate))
                {
                    storageDate = v_WayBillModel.StorageDate;
                    v_WayBillModel.StorageDate = null;
                }
                string unpackingDate = "";
                // Both branches leave UnpackingDate null, so the model passed on never carries it.
                // Only a non-blank value is kept for the range filter on the track row's create
                // date.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.UnpackingDate))
                {
                    unpackingDate = v_WayBillModel.UnpackingDate;
                    v_WayBillModel.UnpackingDate = null;
                }
                else
                {
                    v_WayBillModel.UnpackingDate = null;
                }
                string paymentStatus = "";
                // The payment status is applied later through its own parameter,
                // PaymentStatusFilter.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.PaymentStatus))
                {
                    paymentStatus = v_WayBillModel.PaymentStatus;
                    v_WayBillModel.PaymentStatus = null;
                }

                // This runs only after the lifted fields are cleared. Its PKField and QueryField
                // decide the base condition next.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(v_WayBillModel);
                // The parameter set starts from the model's remaining properties, so names such as
                // @Id resolve from the model. Every later Add places another named value alongside
                // them.
                DynamicParameters parameters = new DynamicParameters(v_WayBillModel);
                String condition1 = " 1=1 ";
                // A non-blank PKField narrows the query to the single waybill a.Id=@Id, and
                // QueryField is then ignored. Otherwise QueryField, if any, is appended as
                // generated SQL text.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    condition1 += string.Format(" and a.Id=@Id");
                }
                else if (!String.IsNullOrWhiteSpace(searchFormateModel.QueryField)) condition1 += " and " + searchFormateModel.QueryField;
                if (!string.IsNullOrWhiteSpace(storageDate))
                {
                    // The range must read "begin - end", split on " - ". Text without that
                    // separator yields one element, and reading index 1 then throws. DATEDIFF in
                    // days makes both ends inclusive whatever the time of day.
                    string[] beginEndDate = storageDate.Split((new string[] { " - " }), StringSplitOptions.None);
                    condition1 += @" and (DATEDIFF(dd,a.StorageDate,@StorageDateBegin)<=0 and DATEDIFF(dd,a.StorageDate,@StorageDateEnd)>=0 )
                                                ";
                    parameters.Add("StorageDateBegin", beginEndDate[0]);
                    parameters.Add("StorageDateEnd", beginEndDate[1]);
                }
                // BegEndDate is read straight from the model, not lifted. A waybill matches if its
                // container loading date is in range, or if it has no loading date and its
                // delivery date is in range. AND binds tighter than OR, so the first DATEDIFF pair
                // forms one alternative and the delivery-date triple the other.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    string[] beginEndDate = v_WayBillModel.BegEndDate.Split((new string[] { " - " }), StringSplitOptions.None);
                    condition1 += @" and (DATEDIFF(dd,d.LoadingDate,@LoadingDateBegin)<=0 and DATEDIFF(dd,d.LoadingDate,@LoadingDateEnd)>=0 
                                                  or (DATEDIFF(dd,a.DeliveryDate,@LoadingDateBegin)<=0 and DATEDIFF(dd,a.DeliveryDate,@LoadingDateEnd)>=0 
                                                   and isnull(d.LoadingDate,'')='' ))
                                                ";
                    parameters.Add("LoadingDateBegin", beginEndDate[0]);
                    parameters.Add("LoadingDateEnd", beginEndDate[1]);
                }
                // Unpacking dates come from l.FCREATEDATE, the container track row joined with
                // FTRACKID=50 in the SQL below.
                if (!string.IsNullOrWhiteSpace(unpackingDate))
                {
                    string[] beginEndDate = unpackingDate.Split((new string[] { " - " }), StringSplitOptions.None);
                    condition1 += " and (DATEDIFF(dd,l.FCREATEDATE,@UnpackingDateBegin)<=0 and DATEDIFF(dd,l.FCREATEDATE,@UnpackingDateEnd)>=0 )";
                    parameters.Add("UnpackingDateBegin", beginEndDate[0]);
                    parameters.Add("UnpackingDateEnd", beginEndDate[1]);
                }
                // The keywords are wrapped in % for a LIKE match. The search condition itself
                // comes from GetKeywordsSearchCondition, which appends to condition1 by ref
                // according to FormNO.
                if (!String.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    v_WayBillModel.Keywords = string.Format("%{0}%", v_WayBillModel.Keywords);
                    string keywordsQueryField = CommonFunctionDALHelper.GetKeywordsSearchCondition(v_WayBillModel.FormNO, ref condition1);
                }

                // Filters on the customer's currency from T_BD_CUSTOMER. The separate name
                // CurrencyIdFilter keeps the value apart from the model's own CurrencyId
                // parameter.
                if (!string.IsNullOrWhiteSpace(currencyId))
                {
                    condition1 += " and FCurrencyId=@CurrencyIdFilter";
                    parameters.Add("CurrencyIdFilter", currencyId);
                }
                if (!string.IsNullOrWhiteSpace(insideNO))
                {
                    // The value is bound as a parameter, and the % wildcards are joined on in SQL,
                    // making this a substring match.
                    condition1 += " and d.InsideNO like '%' + @InsideNOFilter + '%'";
                    parameters.Add("InsideNOFilter", insideNO);
                }
                if (!string.IsNullOrWhiteSpace(Marks))
                {
                    condition1 += " and (a.Marks like '%' + @MarksFilter + '%' or a.Number like '%' + @MarksFilter + '%')";
                    parameters.Add("MarksFilter", Marks);
                }
                // AllCompany is written into the SQL text as a comma-separated IN list rather than
                // bound as a parameter. This applies whenever a session is supplied.
                if (userSession != null)
                {
                    condition1 += string.Format(" and a.CompanyId in ({0}) ", userSession.AllCompany);
                }
                // The company text is split on commas with empty entries dropped, for example
                // "3,,7" becomes ["3","7"]. Dapper expands the array into an IN list.
                if (!string.IsNullOrWhiteSpace(company))
                {
                    condition1 += " and a.CompanyId in @CompanyIds ";
                    parameters.Add("CompanyIds", company.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                }
                if (!string.IsNullOrWhiteSpace(company))
                {
                    condition1 += " and a.CompanyId in @CompanyIds ";
                    parameters.Add("CompanyIds", company.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                }
                if (!string.IsNullOrWhiteSpace(paymentStatus))
                {
                    // The whole status text is bound as one parameter, so the IN list holds a
                    // single value.
                    condition1 += " and a.PaymentStatus in (@PaymentStatusFilter) ";
                    parameters.Add("PaymentStatusFilter", paymentStatus);
                }
                // The helper appends its default status condition for this FormNO to condition1 by
                // ref, after all the filters above.
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref condition1);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Rewrites each "and ShippingMethodId" from the generated condition to
                    // a.ShippingMethodId, tying the reference to the waybill view a. Only that
                    // exact spelling and spacing is rewritten.
                    condition1=condition1.Replace("and ShippingMethodId", " and a.ShippingMethodId");
                    // Container entries e are joined on the waybill Number, so a waybill in
                    // several containers returns one row per entry. QTY, Weight, Volume and
                    // BillingMethod come from that entry. The container's InsideNO, ExternalNO and
                    // dates come from d, and UnpackingDate from the track row l. condition1 is
                    // placed into {0} as SQL text, and its values travel in parameters.
                    String sql = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,e.QTY,e.Weight,TQTY,TVolume,TWeight
                                                ,CombineNO,CustomerId,f.FCURRENCYID,g.FNAME as CurrencyName,a.GoodsNatureName,a.Status,a.Remarks,a.CustRemarks
                                                ,e. Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,a.ShippingMethodId
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                             
                                                ,a.CustomerVolume,a.UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId,a.ActualPayment
                                                ,a.Postcode,a.Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,(TotalAmount-j.FTOTALAMOUNT) as Profit,CustomsClearanceFee,FumigationCost
                                                ,(TotalAmount-WriteOffAmount) as Arrears,case when d.LoadingDate is null then a.DeliveryDate else d.LoadingDate end as LoadingDate,d.ExternalNO
                                                ,d.InsideNO,PackedDate,a.DeliveryDate,a.BillRemarks,a.PaymentStatus,InsuranceCost
                                                ,(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost+CustomsClearanceFee-a.PreferentialAmount) as OtherTotalCost
                                                ,j.FTOTALAMOUNT as TotalCost,a.CompanyName,a.FeeId,g.FNumber as CurrencyNumber,a.StorageDate,a.PsRemarks,d.STARTDATE,d.ESTIMATEDARRIVALDATE
                                                ,l.FCREATEDATE UnpackingDate,e.BillingMethod
                                                from V_SAL_WayBill_FEE a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                 left join V_SAL_ContrainerEntry  e on a.Number=e.Number
                                                left join(select Id,LoadingDate,STARTDATE,ESTIMATEDARRIVALDATE,ExternalNO,InsideNO from  V_SAL_Container) d on d.Id=e.ContainerId 
                                                left join T_BD_CUSTOMER f on f.FID=a.CustomerId
                                                left Join T_BD_CURRENCY g on f.FCURRENCYID=g.FID left join T_SAL_WayBill_C j on j.FWAYBILLID=a.Id
                                                left join T_SAL_Container_T l on l.FContainerId=e.ContainerId and FTRACKID=50
                                                    where  {0}  order by d.LoadingDate desc,a.DeliveryDate desc,Id desc;", condition1);

                    // The same DynamicParameters object supplies both the model-derived values and
                    // every filter value added above.
                    list = conn.Query<V_WayBillModel>(sql, parameters).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }
        /// <summary>
        /// 查询运单费用
        /// </summary>
        /// <param name="v_WayBillModelCost"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<V_WayBillModelCost> QueryWayBillCost(V_WayBillModelCost v_WayBillModelCost, UserSession userSession)
        {
            List<V_WayBillModelCost> list = new List<V_WayBillModelCost>();
            try
            {
                // " 1=1 " gives every later filter a valid WHERE clause to append " and ..." to.
                String condition = " 1=1 ";
                string isSetFreight = "";
                string company = "";
                // IsSetFreight and AuditStatus are lifted and nulled so they are handled only by
                // the explicit conditions below, not by GetSearchFormate.
                if (!String.IsNullOrWhiteSpace(v_WayBillModelCost.IsSetFreight))
                {
                    isSetFreight = v_WayBillModelCost.IsSetFreight;
                    v_WayBillModelCost.IsSetFreight = null;
                }
                string auditStatus = "";
                if (!String.IsNullOrWhiteSpace(v_WayBillModelCost.AuditStatus))
                {
                    auditStatus = v_WayBillModelCost.AuditStatus;
                    v_WayBillModelCost.AuditStatus = null;
                }
                // Company is copied and nulled even when blank. Only a non-blank value adds the IN
                // filter below.
                if (v_WayBillModelCost != null)
                {
                    company = v_WayBillModelCost.Company;
                    v_WayBillModelCost.Company = null;
                }
                // Builds the base condition from the model's remaining fields. The PKField and
                // QueryField handling matches the container profit query.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(v_WayBillModelCost);
                DynamicParameters parameters = new DynamicParameters(v_WayBillModelCost);

                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    condition += string.Format(" and a.Id=@Id");
                }
                else if (!String.IsNullOrWhiteSpace(searchFormateModel.QueryField)) condition += " and " + searchFormateModel.QueryField;
                // Filters on the waybill creation date, both ends inclusive by day. The text must
                // read "begin - end", or reading index 1 throws.
                if (!string.IsNullOrWhiteSpace(v_WayBillModelCost.BegEndDate))
                {
                    string[] beginEndDate = v_WayBillModelCost.BegEndDate.Split((new string[] { " - " }), StringSplitOptions.None);
                    condition += " and DATEDIFF(dd,a.CreateDate,@CreateDateBegin)<=0 and DATEDIFF(dd,a.CreateDate,@CreateDateEnd)>=0 ";
                    parameters.Add("CreateDateBegin", beginEndDate[0]);
                    parameters.Add("CreateDateEnd", beginEndDate[1]);
                }
                // The keywords gain % wildcards, and the condition text comes from
                // GetKeywordsSearchCondition by ref for this FormNO.
                if (!String.IsNullOrWhiteSpace(v_WayBillModelCost.Keywords))
                {
                    v_WayBillModelCost.Keywords = string.Format("%{0}%", v_WayBillModelCost.Keywords);
                    string keywordsQueryField = CommonFunctionDALHelper.GetKeywordsSearchCondition(v_WayBillModelCost.FormNO, ref condition);
                }
                // "1" keeps waybills whose cost total is above zero. "0" keeps those with no cost
                // row or a total of zero or less, since the left join leaves FTOTALAMOUNT null
                // when no cost row exists. Any other value adds no filter.
                if (!string.IsNullOrWhiteSpace(isSetFreight))
                {
                    if (isSetFreight == "1")//1表示已设置运费
                        condition += string.Format(" and j.FTOTALAMOUNT>0");
                    else if (isSetFreight == "0")//表示未设置运费
                        condition += string.Format(" and isnull(j.FTOTALAMOUNT,0)<=0 ");

                }
                // "1" keeps cost rows with FAUDITSTATUS 1. "0" keeps rows with status 0 and
                // waybills with no cost row, whose status is null. Other values add no filter.
                if (!string.IsNullOrWhiteSpace(auditStatus))
                {
                    if (auditStatus == "1")//1表示已审核
                        condition += string.Format(" and j.FAUDITSTATUS=1");
                    else if (auditStatus == "0")//表示未审核
                        condition += string.Format(" and isnull(j.FAUDITSTATUS,0)=0 ");
                }

                // The session's company list is written into the SQL text, and only when it is
                // non-blank.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    condition += string.Format(" and a.CompanyId in ({0}) ", userSession.AllCompany);
                }
                if (!string.IsNullOrWhiteSpace(company))
                {
                    condition += " and a.CompanyId in @CompanyIds ";
                    parameters.Add("CompanyIds", company.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                }
                // The session's country list restricts a.PortId in the same text-inserted way, and
                // again only when non-blank.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    condition += string.Format(" and a.PortId in ({0}) ", userSession.AllCountry);
                }
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModelCost.FormNO, ref condition);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Cost fields from T_SAL_WayBill_C (j) fill the model's main names, such as
                    // TotalAmount, Tax and UnitPrice. The waybill's sale figures are renamed with
                    // a Sale prefix, so one row carries both sides. CostFreight is the cost unit
                    // price times the cost charge volume, rounded to two places; for example, 12.5
                    // × 3.333 = 41.6625 becomes 41.66. OtherTotalCost here covers only special
                    // operation, delivery, extras and packing, less the preferential amount.
                    // InsideNO joins every container's inside number with commas. The condition is
                    // interpolated into the text.
                    String sql = $@" select j.FAbroadCollection AbroadCollection,a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY as QTY,a.Weight as Weight
                                                ,CombineNO,CustomerId,f.FCURRENCYID,g.FNAME as CurrencyName,a.GoodsNatureName,a.Status
                                                ,a.Volume as Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,PrintFormatId,PrintFormatName,c.Name as PortName,ChannelName AS ChannelSupplierName
                                                ,ChannelRemark,ChannelSupplierRemark,a.CompanyName,a.FeeId 
                                                ,CustomerVolume,PreferentialAmount,a.TrackNo,ChannelSupplierId
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,d.LoadingDate,e.InsideNO,PackedDate,a.DeliveryDate,a.BillRemarks
                                                ,(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge-a.PreferentialAmount) as OtherTotalCost,CustNumer
                                                ,j.FAUDITSTATUS as AuditStatus,j.FTOTALAMOUNT as TotalAmount,j.FTAX as Tax,j.FEXTRASAMOUNT as ExtrasAmount,j.FDELIVERYCHARGE as DeliveryCharge
                                                ,j.FPACKINGCHARGE as PackingCharge,j.FSPECIALOPERATIONFEE as SpecialOperationFee,j.FPAYCHARGE as PayCharge,j.FRemarks as Remarks,a.Remarks as OrderRemarks
                                                ,j.FSUBMITSTATUS as SubmitStatus ,j.FUNITPRICE AS UnitPrice,j.FCHARGEVOLUME as ChargeVolume,Round((FUNITPRICE*FCHARGEVOLUME),2) as CostFreight
                                                ,a.TotalAmount as TotalSaleAmount,a.Tax as SaleTax,a.ExtrasAmount as SaleExtrasAmount,a.DeliveryCharge as SaleDeliveryCharge
                                                ,a.PackingCharge as SalePackingCharge,a.SpecialOperationFee as SaleSpecialOperationFee,a.PayCharge as SalePayCharge
                                                ,a.UnitPrice AS SaleUnitPrice,a.ChargeVolume as SaleChargeVolume
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                left join (select t3.BillId,MAX(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from  V_SAL_ContrainerEntry t1 
                                                left join V_SAL_Container  t2 on t1.ContainerId=t2.Id where t1.BillId=t3.BillId for xml path('')),1,1,'') as InsideNO
                                                from  V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id=e.BillId  left join(select Id,LoadingDate from  V_SAL_Container) d on d.Id=e.ContainerId 
                                                left join T_BD_CUSTOMER f on f.FID=a.CustomerId left Join T_BD_CURRENCY g on f.FCURRENCYID=g.FID

                                                left join T_SAL_WayBill_C j on j.FWAYBILLID=a.Id
                                                    where  {condition}  order by LoadingDate desc,DeliveryDate desc,Id desc;";

                    // Dapper maps each column to the V_WayBillModelCost property of the same name.
                    // The j aliases are what place cost values in the main properties.
                    list = conn.Query<V_WayBillModelCost>(sql, parameters).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }
        /// <summary>
        /// 审核费用
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool AuditWaybillCost(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            // The result is only what the shared Audit helper returns for the WaybillCost table. A
            // thrown exception reaches the caller rather than producing false.
            bool bflag = false;
            try
            {
                // The audit itself is done by CommonFunctionDALHelper.Audit, which receives the
                // session, the table name and the request model unchanged.
                bflag = CommonFunctionDALHelper.Audit(userSession, DBTableName.WaybillCost, forbiddenModel);
            }
            catch (Exception ex)
            {

                throw ex;
            }

            return bflag;
        }
    }
}
