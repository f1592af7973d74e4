/*
 * Reads waybill report rows, bank details and exchange rates from SQL Server through Dapper. Each
 * method opens its own connection from ConfigHelper and maps the rows to models. The two profit
 * queries take a batch of waybill ids and normalise the caller's sort expression. They then build
 * one large SELECT that joins the waybill fee view with container, customer, currency, cost and
 * statistics tables, and run it once with the id list bound as a parameter. Branches keyed on
 * UserSession.LoginCompany choose the default order, add columns and joins, or swap in a whole
 * alternative query, while a form number containing "DL_" redirects the main view to its _A
 * variant.
 */
using Dapper;
using Quartz.Util;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Text.RegularExpressions;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {


        #region 查表
        /// <summary>
        /// 报表查询
        /// </summary>
        /// <param name="userSession">当前用户信息</param>
        /// <param name="batchWaybillModel">批量运单号查询</param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryWayBillProfitByIds(UserSession userSession, BatchWaybillModel batchWaybillModel)
        {
            // Starts empty and is only replaced by the query result, so a call whose ids match no
            // rows returns an empty list rather than null.
            List<V_WayBillModel> WaybillModels = new List<V_WayBillModel>();
            try
            {
                var sqlBase = " 1=1 ";

                // When no sort is given, a default is chosen per LoginCompany and written back
                // into batchWaybillModel, so the caller's object still carries that sort after the
                // call returns.
                if (string.IsNullOrWhiteSpace(batchWaybillModel.SortField))
                {
                    // Latest container loading date first, then latest delivery date, then highest
                    // id as tie-breaker; alias d is the container subquery joined in the SQL
                    // below, and every query variant in this method joins it.
                    batchWaybillModel.SortField = " d.LoadingDate desc,a.DeliveryDate desc,a.Id desc";

                    // Two LoginCompany values sort oldest-created waybills first instead.
                    if (userSession.LoginCompany == "北辰" || userSession.LoginCompany == "东岳")
                    {
                        batchWaybillModel.SortField = " a.CreateDate asc";
                    }
                    else if (userSession.LoginCompany == "南屏")
                    {
                        // One more LoginCompany sorts by ascending container loading date.
                        batchWaybillModel.SortField = " d.LoadingDate asc";
                    }
                }
                else if (!Regex.IsMatch(batchWaybillModel.SortField, @"^[\w\s.,]+$"))
                {
                    // Reached when a supplied sort has any character other than letters, digits,
                    // underscore, whitespace, dot or comma; "a.Id desc" passes, while "(a.Id)" or
                    // "a.Id;" is replaced by the default. SortField is pasted straight into ORDER
                    // BY, so this pattern decides what text can reach the SQL there.
                    batchWaybillModel.SortField = " d.LoadingDate desc,a.DeliveryDate desc,a.Id desc";
                }

                var commonFrom = "";
                // Only for three LoginCompany values is t15.FSST put at the front of the select
                // list; the trailing comma in the fragment is needed because the fixed column list
                // after it starts with a.Id.
                if (userSession.LoginCompany == "西岭" || userSession.LoginCompany == "Nordwind" || userSession.LoginCompany == "中庭")
                {
                    commonFrom = " t15.FSST SST,";
                }

                // An empty or missing id list throws here before any connection is opened; the ids
                // are then converted to long, and an entry Convert.ToInt64 cannot parse also
                // throws before database work.
                if (batchWaybillModel == null || batchWaybillModel.WaybillIds == null || batchWaybillModel.WaybillIds.Count <= 0)
                {
                    throw new Exception(string.Format("请传入运单Id"));
                }

                //不能循环，会拖垮服务器，必须集合执行
                List<long> ids = batchWaybillModel.WaybillIds.Select(item => Convert.ToInt64(item)).ToList();

                //个性化数据
                var commonfield = "";
                // commonfield fills the select list ({3}) and personalitiesfrom the join list
                // ({4}); for any LoginCompany not matched below both stay empty and the common
                // query runs unchanged.
                var personalitiesfrom = "";
                switch (userSession.LoginCompany)
                {
                    case "青柳":
                        // These columns refer to aliases PSWC and x, which exist only because
                        // personalitiesfrom adds the matching joins, so the two strings must be
                        // changed together.
                        commonfield = "ISNULL(PSWC.FCREATEDATE, '') AS PSWCDate,a.StorageDate,x.FNAME as CustomerServiceName,";
                        // The FNUMBER='PSWC' filter sits in the ON clause, so waybills without
                        // such a track row are still returned with a NULL there rather than
                        // dropped.
                        personalitiesfrom = " LEFT JOIN V_SAL_DeliveryTrack_GZ PSWC on dx.FID=PSWC.FID and PSWC.FNUMBER='PSWC'  left join T_BD_STAFF x on a.CustServiceId = x.FID";
                        break;
                    case "恒联":
                        // Each receivable row joined to a waybill produces its own result row
                        // carrying that row's charge quantity.
                        commonfield = "re.FChargeQuantity as ChargeQuantity,";
                        personalitiesfrom = " LEFT JOIN T_AR_RECEIVABLE re on a.Id = re.FWAYBILLID";
                        break;
                }

                // The using block disposes the connection even when the query throws.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // {1} gets the sort, {2} the optional FSST column, {3} and {4} the company
                    // columns and joins. Subquery h sums container-line quantity, weight and
                    // volume per waybill and wins over the waybill's own values via isnull, e.g.
                    // lines of 3 and 5 pieces give QTY 8, while WWeight and VVolume keep the
                    // waybill figures. Subquery e joins container external and lading numbers into
                    // comma lists with STUFF and FOR XML PATH, so ',A,B' loses its first comma and
                    // becomes 'A,B'; its highest container id picks the d row that the default
                    // sort uses.
                    string sql = string.Format(@" select {2}{3} a.Id,a.ReceveCompany, a.PaymentDate, t15.fTotalAmount FeeTotal,(t15.FTotalAmount-a.TOTALAMOUNT) Difference,a.TotalDeclaredValue ,a.ActualDeclaredValue,a.COMPANYADDRESS,a.COMPANYWEBSITE,a.Id,a.Number,CustomerNumber,a.CustomerName,isnull(h.QTY,a.QTY) as QTY,isnull(h.Weight,a.Weight) as Weight,a.Weight WWeight,a.Volume VVolume,a.CompanyId,
                                                    CombineNO,CustomerId,f.FCURRENCYID,g.FNAME as CurrencyName,a.GoodsNatureName,a.Status,a.Remarks,a.CustRemarks,a.STOCKNAME,
isnull( stuff((
select ',' +t1.FEXPRESSNO  from T_SAL_WAYBILL_E t0 left join T_SAL_DELIVERYEXPRESS t1 on t0.FEXPRESSID=t1.FID   where t0.FWAYBILLID = a.ID for xml path('')),1,1,''),'') 'ExpressNo'
                                                    ,isnull(h.Volume,a.Volume) as Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId
                                                    ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                    ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName,nx.FNAME CabinetTypeName
                                                    ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                             
                                                    ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId,a.ActualPayment
                                                    ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,(ActualPayment-j.FTOTALAMOUNT) as Profit,CustomsClearanceFee,FumigationCost ,(ActualPayment-WriteOffAmount) as Arrears
                                                ,case when dx.FLoadingDate is null then a.DeliveryDate else CONVERT(varchar(20), dx.FLoadingDate,23)  end as LoadingDate,e.ExternalNO,k.FINSIDENO InsideNO,PackedDate,a.DeliveryDate,a.BillRemarks,PaymentStatus,InsuranceCost
                                                    ,(Tax+SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost+CustomsClearanceFee+a.PayCharge-a.PreferentialAmount) as OtherTotalCost,CustNumer
                                                    ,j.FTOTALAMOUNT as TotalCost,a.CompanyName,a.FeeId,g.FNumber as CurrencyNumber,g.fSysmBOL SysmBOL,a.StorageDate,a.PsRemarks --,d.STARTDATE,d.ESTIMATEDARRIVALDATE
                                                    ,BillingMethod,l.FTEL as SalesTal,n.FADDRESS as CompanyAddress,a.SalerId
                                                    ,dx.FEstimatedArrivalDate EstimatedArrivalDate,Convert(varchar, dx.FSTARTDATE,20) STARTDATE
                                                    ,h.InvoiceNo,h.ExportIoDate,e.LadingNo
                                                    from V_SAL_WayBill_FEE a 
                                                    left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                    left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                      left join (select FWAYBILLID, max(FContainerId) as ContainerId
                                                    , STUFF((select ',' + t2.FExternalNO from 
                                                     T_SAL_CONTAINER_W t1 
                                                    left join T_SAL_Container  t2 on t1.FContainerId=t2.FId where t1.FWAYBILLID=t3.FWAYBILLID for xml path('')),1,1,'') as ExternalNO
                                                    , STUFF((select ',' + t2.FLadingNo from 
                                                     T_SAL_CONTAINER_W t1 
                                                    left join T_SAL_Container  t2 on t1.FContainerId=t2.FId where t1.FWAYBILLID=t3.FWAYBILLID for xml path('')),1,1,'') as LadingNo
	                                                from  T_SAL_CONTAINER_W t3 group by t3.FWAYBILLID ) e on a.Id=e.FWAYBILLID
	                                                left join(select Id,LoadingDate,STARTDATE,ESTIMATEDARRIVALDATE from  V_SAL_Container) d on d.Id=e.ContainerId 
                                                    left join T_BD_CUSTOMER f on f.FID=a.CustomerId
                                                    left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                     ,max(FINVOICENO) InvoiceNo,Convert(varchar, max(FExportIoDate) ,20) ExportIoDate
                                                    from T_SAL_CONTAINER_W  group by FWAYBILLID) as h on h.FWAYBILLID=a.Id  
                                                    left Join T_BD_CURRENCY g on f.FCURRENCYID=g.FID left join T_SAL_WayBill_C j on j.FWAYBILLID=a.Id
                                                    left join T_SAL_WAYBILL_STATISTICS k on a.Id=k.FWAYBILLID 
                                                    left join T_SAL_Container dx on dx.fId=k.FCONTAINERID_MAX
                                                    left join T_BD_SUPPORTINFO nx on nx.FID=dx.FCabinetType
                                                    left join T_BD_STAFF l on a.SalerId = l.FID
											left join T_BD_CUSTOMER m on m.FID = a.CustomerId
											left join T_BD_COMPANY n on n.fid = m.FCOMPANY
                                                    {4}
                                                    left join t_sal_waybill_fee t15 on a.ID=t15.FWAYBILLID --故意小写，避免下面置换掉
                                                    where a.Id in @Ids  order by {1};", sqlBase, batchWaybillModel.SortField, commonFrom, commonfield, personalitiesfrom);

                    //解决锁表
                    if (!string.IsNullOrWhiteSpace(batchWaybillModel.FormNO) && batchWaybillModel.FormNO.ToUpper().Contains("DL_"))
                    {
                        // string.Replace is case-sensitive, so only the mixed-case
                        // V_SAL_WayBill_FEE view name turns into V_SAL_WayBill_FEE_A and the
                        // lowercase t_sal_waybill_fee join is left as is; FormNO is uppercased
                        // first, so "dl_" matches too.
                        sql = sql.Replace("_SAL_WayBill_FEE", "_SAL_WayBill_FEE_A");
                    }


                    // For this LoginCompany the text built above, including the DL_ view swap and
                    // the FSST and company-specific fragments, is thrown away and replaced by the
                    // query below.
                    if (userSession.LoginCompany == "远航")
                    {
                        // Container numbers come from V_SAL_ContrainerEntry and V_SAL_Container,
                        // LoadingDate comes from d unformatted, and t16 adds an expense type name
                        // and amount per receivable, so a waybill with several receivables appears
                        // once per receivable. There are no CabinetTypeName, STOCKNAME, InvoiceNo,
                        // ExportIoDate or LadingNo columns, so Dapper leaves those model
                        // properties at their defaults.
                        sql = string.Format(@" select  a.Id,a.ReceveCompany, a.PaymentDate, t15.fTotalAmount FeeTotal,(t15.FTotalAmount-a.TOTALAMOUNT) Difference,a.TotalDeclaredValue ,a.ActualDeclaredValue,a.COMPANYADDRESS,a.COMPANYWEBSITE,a.Id,a.Number,CustomerNumber,a.CustomerName,isnull(h.QTY,a.QTY) as QTY,isnull(h.Weight,a.Weight) as Weight,a.Weight WWeight,a.Volume VVolume,
                                                    CombineNO,CustomerId,f.FCURRENCYID,g.FNAME as CurrencyName,a.GoodsNatureName,a.Status,a.Remarks,a.CustRemarks,
isnull( stuff((
select ',' +t1.FEXPRESSNO  from T_SAL_WAYBILL_E t0 left join T_SAL_DELIVERYEXPRESS t1 on t0.FEXPRESSID=t1.FID   where t0.FWAYBILLID = a.ID for xml path('')),1,1,''),'') 'ExpressNo'
                                                    ,isnull(h.Volume,a.Volume) as Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId
                                                    ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                    ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                    ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                             
                                                    ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId,a.ActualPayment
                                                    ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,(ActualPayment-j.FTOTALAMOUNT) as Profit,CustomsClearanceFee,FumigationCost
                                                    ,(ActualPayment-WriteOffAmount) as Arrears,case when d.LoadingDate is null then a.DeliveryDate else d.LoadingDate end as LoadingDate,e.ExternalNO,k.FINSIDENO InsideNO,PackedDate,a.DeliveryDate,a.BillRemarks,PaymentStatus,InsuranceCost
                                                    ,(Tax+SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost+CustomsClearanceFee+a.PayCharge-a.PreferentialAmount) as OtherTotalCost,CustNumer
                                                    ,j.FTOTALAMOUNT as TotalCost,a.CompanyName,a.FeeId,g.FNumber as CurrencyNumber,g.fSysmBOL SysmBOL,a.StorageDate,a.PsRemarks,d.STARTDATE,d.ESTIMATEDARRIVALDATE
                                                    ,BillingMethod,l.FTEL as SalesTal,n.FADDRESS as CompanyAddress,a.SalerId ,t16.FNAME ExpenseTypeName, t16.FAMOUNT ExpenseAmount
                                                    from V_SAL_WayBill_FEE a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                    left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                     left join (select t3.BillId,max(ContainerId) as ContainerId, STUFF((select ',' + t2.ExternalNO from 
                                                     V_SAL_ContrainerEntry t1 
                                                    left join V_SAL_Container  t2 on t1.ContainerId=t2.Id where t1.BillId=t3.BillId for xml path('')),1,1,'') as ExternalNO
	                                                from  V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id=e.BillId
	                                                left join(select Id,LoadingDate,STARTDATE,ESTIMATEDARRIVALDATE from  V_SAL_Container) d on d.Id=e.ContainerId 
                                                    left join T_BD_CUSTOMER f on f.FID=a.CustomerId
                                                    left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                    from T_SAL_CONTAINER_W  group by FWAYBILLID) as h on h.FWAYBILLID=a.Id 
                                                    left Join T_BD_CURRENCY g on f.FCURRENCYID=g.FID left join T_SAL_WayBill_C j on j.FWAYBILLID=a.Id
                                                    left join T_SAL_WAYBILL_STATISTICS k on a.Id=k.FWAYBILLID 
                                                    left join T_BD_STAFF l on a.SalerId = l.FID
											left join T_BD_CUSTOMER m on m.FID = a.CustomerId
											left join T_BD_COMPANY n on n.fid = m.FCOMPANY
                                                    left join t_sal_waybill_fee t15 on a.ID=t15.FWAYBILLID --故意小写，避免下面置换掉
											        left join (
												     select  c.FAMOUNT,e.FNAME,d.FID from T_AR_RECEIVABLE c 
												     left join T_SAL_WAYBILL d on c.FWAYBILLID=d.FID
												     left join T_BD_SUPPORTINFO e on c.FEXPENSETYPEID=e.FID) t16 on t16.FID=t15.FWAYBILLID
                                                    where a.Id in @Ids  order by {1};", sqlBase, batchWaybillModel.SortField);
                    }

                    // Dapper expands "in @Ids" into one parameter per id and maps columns to
                    // V_WayBillModel properties by name. Profit is ActualPayment minus j's total
                    // cost (1000 paid, 700 cost gives 300), Arrears is ActualPayment minus
                    // WriteOffAmount, and OtherTotalCost adds the fee columns less
                    // PreferentialAmount; in SQL Server a NULL in any operand makes that whole
                    // column NULL.
                    WaybillModels = conn.Query<V_WayBillModel>(sql, new { Ids = ids }).ToList();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return WaybillModels;

        }


        /// <summary>
        /// Same batch profit report without LoginCompany branching, plus a LatestTrack column from
        /// the TrackInfo CTE. ExternalNO here lists only containers whose IsZG is '1', while the
        /// container chosen for LoadingDate and sorting is still the highest id among all linked
        /// containers.
        /// </summary>
        public static List<V_WayBillModel> QueryWayBillProfitByIds_LY(UserSession userSession, BatchWaybillModel batchWaybillModel)
        {
            List<V_WayBillModel> WaybillModels = new List<V_WayBillModel>();
            try
            {
                var sqlBase = " 1=1 ";

                // An empty sort and a sort failing the character check get the same default
                // whatever the LoginCompany, and the default is written back into the caller's
                // model.
                if (string.IsNullOrWhiteSpace(batchWaybillModel.SortField) || !Regex.IsMatch(batchWaybillModel.SortField, @"^[\w\s.,]+$"))
                {
                    batchWaybillModel.SortField = " d.LoadingDate desc,a.DeliveryDate desc,a.Id desc";
                }

                // An empty or missing id list throws before connecting; ids are then converted to
                // long as in the method above.
                if (batchWaybillModel == null || batchWaybillModel.WaybillIds == null || batchWaybillModel.WaybillIds.Count <= 0)
                {
                    throw new Exception(string.Format("请传入运单Id"));
                }

                //不能循环，会拖垮服务器，必须集合执行
                List<long> ids = batchWaybillModel.WaybillIds.Select(item => Convert.ToInt64(item)).ToList();

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // For each T_SAL_WAYBILL row, picks the name of its newest track event from
                    // the union of the waybill's own track rows and the track rows of every
                    // container carrying it, ordered by creation date. A waybill event at 09:00
                    // and a container event at 11:00 yield the container event's name; rows
                    // without a creation date are skipped, and a waybill with no events gets NULL,
                    // shown as an empty LatestTrack.
                    string with = @"WITH TrackInfo AS (
                                        SELECT t1.FID,
                                               (SELECT TOP 1 FNAME
                                                FROM (
                                                    SELECT b.FNAME, a.FCREATEDATE
                                                    FROM T_SAL_WAYBILL_T a 
                                                    LEFT JOIN T_BD_SUPPORTINFO b ON a.FTRACKID = b.FID
                                                    WHERE a.FWAYBILLID = t1.FID AND a.FCREATEDATE IS NOT NULL
                
                                                    UNION ALL
                
                                                    SELECT b.FNAME, d.FCREATEDATE
                                                    FROM T_SAL_CONTAINER_W c 
                                                    LEFT JOIN T_SAL_CONTAINER_T d ON d.FCONTAINERID = c.FCONTAINERID
                                                    LEFT JOIN T_BD_SUPPORTINFO b ON d.FTRACKID = b.FID
                                                    WHERE c.FWAYBILLID = t1.FID AND d.FCREATEDATE IS NOT NULL
                                                ) combined
                                                ORDER BY FCREATEDATE DESC
                                               ) AS newTrack
                                        FROM T_SAL_WAYBILL t1
                                    )
                                    ";

                    // Only {1} is filled in. The ti join at the end names the TrackInfo CTE, so
                    // this text cannot run by itself until with is put in front of it below.
                    string sql = string.Format(@" select a.Id,a.ReceveCompany, a.PaymentDate, t15.fTotalAmount FeeTotal,(t15.FTotalAmount-a.TOTALAMOUNT) Difference,a.TotalDeclaredValue ,a.ActualDeclaredValue,a.COMPANYADDRESS,a.COMPANYWEBSITE,a.Id,a.Number,CustomerNumber,a.CustomerName,isnull(h.QTY,a.QTY) as QTY,isnull(h.Weight,a.Weight) as Weight,a.Weight WWeight,a.Volume VVolume,
                                                    CombineNO,CustomerId,f.FCURRENCYID,g.FNAME as CurrencyName,a.GoodsNatureName,a.Status,a.Remarks,a.CustRemarks,a.STOCKNAME,
isnull( stuff((
select ',' +t1.FEXPRESSNO  from T_SAL_WAYBILL_E t0 left join T_SAL_DELIVERYEXPRESS t1 on t0.FEXPRESSID=t1.FID   where t0.FWAYBILLID = a.ID for xml path('')),1,1,''),'') 'ExpressNo'
                                                    ,isnull(h.Volume,a.Volume) as Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId
                                                    ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                    ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName,nx.FNAME CabinetTypeName
                                                    ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                             
                                                    ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId,a.ActualPayment
                                                    ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,(ActualPayment-j.FTOTALAMOUNT) as Profit,CustomsClearanceFee,FumigationCost
                                                    ,(ActualPayment-WriteOffAmount) as Arrears,case when d.LoadingDate is null then a.DeliveryDate else d.LoadingDate end as LoadingDate,e.ExternalNO,k.FINSIDENO InsideNO,PackedDate,a.DeliveryDate,a.BillRemarks,PaymentStatus,InsuranceCost
                                                    ,(Tax+SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost+CustomsClearanceFee+a.PayCharge-a.PreferentialAmount) as OtherTotalCost,CustNumer
                                                    ,j.FTOTALAMOUNT as TotalCost,a.CompanyName,a.FeeId,g.FNumber as CurrencyNumber,g.fSysmBOL SysmBOL,a.StorageDate,a.PsRemarks,d.STARTDATE,d.ESTIMATEDARRIVALDATE
                                                    ,BillingMethod,l.FTEL as SalesTal,n.FADDRESS as CompanyAddress,a.SalerId
                                                    ,dx.FEstimatedArrivalDate EstimatedArrivalDate,ISNULL(ti.newTrack, '') AS LatestTrack
                                                    from V_SAL_WayBill_FEE a 
                                                    left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                    left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                     left join (select t3.BillId,max(ContainerId) as ContainerId, STUFF((select ',' + t2.ExternalNO from 
                                                     V_SAL_ContrainerEntry t1 
                                                    left join V_SAL_Container  t2 on t1.ContainerId=t2.Id 
                                                    where t1.BillId=t3.BillId and t2.IsZG='1' for xml path('')),1,1,'') as ExternalNO
	                                                from  V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id=e.BillId
	                                                left join(select Id,LoadingDate,STARTDATE,ESTIMATEDARRIVALDATE from  V_SAL_Container) d on d.Id=e.ContainerId 
                                                    left join T_BD_CUSTOMER f on f.FID=a.CustomerId
                                                    left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                    from T_SAL_CONTAINER_W  group by FWAYBILLID) as h on h.FWAYBILLID=a.Id  
                                                    left Join T_BD_CURRENCY g on f.FCURRENCYID=g.FID left join T_SAL_WayBill_C j on j.FWAYBILLID=a.Id
                                                    left join T_SAL_WAYBILL_STATISTICS k on a.Id=k.FWAYBILLID 
                                                    left join T_SAL_Container dx on dx.fId=k.FCONTAINERID_MAX

                                                    left join T_BD_SUPPORTINFO nx on nx.FID=dx.FCabinetType
                                                    left join T_BD_STAFF l on a.SalerId = l.FID
											left join T_BD_CUSTOMER m on m.FID = a.CustomerId
											left join T_BD_COMPANY n on n.fid = m.FCOMPANY
                                                    
                                                    left join t_sal_waybill_fee t15 on a.ID=t15.FWAYBILLID --故意小写，避免下面置换掉
                                                    LEFT JOIN TrackInfo ti ON a.Id = ti.FID
                                                    where a.Id in @Ids  order by {1};", sqlBase, batchWaybillModel.SortField);

                    //解决锁表
                    if (!string.IsNullOrWhiteSpace(batchWaybillModel.FormNO) && batchWaybillModel.FormNO.ToUpper().Contains("DL_"))
                    {
                        // Runs before the CTE is prepended, and the CTE text does not contain the
                        // replaced view name, so only the main FROM view is switched.
                        sql = sql.Replace("_SAL_WayBill_FEE", "_SAL_WayBill_FEE_A");
                    }

                    // A WITH clause has to open the statement, so the CTE text goes in front of
                    // the select rather than after it.
                    sql = with + sql;


                    // The CTE is evaluated as part of this single statement, so one round trip
                    // returns the rows together with their latest track.
                    WaybillModels = conn.Query<V_WayBillModel>(sql, new { Ids = ids }).ToList();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return WaybillModels;

        }


        /// <summary>
        /// 查询银行
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="WaybillNumber"></param>
        /// <returns></returns>
        public static List<BankAccountModel> QueryWayBillBank_XC(UserSession userSession, string WaybillNumber)
        {
            // Stays empty when no statement row carries the given waybill number.
            List<BankAccountModel> BankAccountModels = new List<BankAccountModel>();

            try
            {

                // IsNullOrEmpty does not reject whitespace, so a blank-looking number passes and
                // is sent to the query as it is.
                if (string.IsNullOrEmpty(WaybillNumber))
                {
                    throw new Exception(string.Format("请传入运单号"));
                }



                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Follows statements carrying the waybill number to their bank links, the
                    // account-to-company mapping and the company, giving one company name per
                    // link. All joins are left joins, so a statement without bank links still
                    // yields one row, with a NULL name.
                    string sql = string.Format(@"SELECT FCOMPANYNAME as NCompanyName
                                from T_AR_STATEMENT a
                                left join T_AR_STATEMENT_BANK b on a.FID = b.FStatementId
                              LEFT JOIN T_BD_ACCOUNTCOMPANY c on b.FACCOUNTID=c.FACCOUNTID
                              LEFT JOIN T_BD_COMPANY d ON d.FID = c.FCOMPANYID
                                 where a.FWAYBILLNUMBER  =@WaybillNumber");
                    // The number is bound as a parameter rather than pasted into the SQL text.
                    BankAccountModels = conn.Query<BankAccountModel>(sql, new { WaybillNumber = WaybillNumber }).ToList();
                }

            }
            catch (Exception e)
            {
                throw e;
            }

            return BankAccountModels;
        }

        /// <summary>
        /// 查询银行信息
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="WaybillNumber"></param>
        /// <returns></returns>
        public static List<BankAccountModel> QueryWayBillBank(UserSession userSession, string WaybillNumber)
        {
            List<BankAccountModel> BankAccountModels = new List<BankAccountModel>();

            try
            {

                if (string.IsNullOrEmpty(WaybillNumber))
                {
                    throw new Exception(string.Format("请传入运单号"));
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The string argument is bound as @Id and compared with
                    // T_AR_STATEMENT_BANK.FID. The WHERE on the left-joined asb drops accounts
                    // without such a link, so the join behaves like an inner join and only
                    // accounts tied to that bank-link row are returned.
                    string sql = string.Format(@" select Id,BankName,CreateDate,BankDescribe,BankImage,Seq,CustomerShow
                                                   ,CurrencyName,CurrencyId,Balance,a.CompanyName
                                                   from V_BD_BankAccount a
                                                   left join T_AR_STATEMENT_BANK asb on asb.FACCOUNTID=a.Id
                                                   WHERE asb.FID=@Id");
                    BankAccountModels = conn.Query<BankAccountModel>(sql, new { Id = WaybillNumber }).ToList();
                }

            }
            catch (Exception e)
            {
                throw e;
            }

            return BankAccountModels;
        }
        /// <summary>
        /// 查询汇率表信息
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="FromCurrency"></param>
        /// <param name="ToCurrency"></param>
        /// <returns></returns>
        public static List<decimal> QueryRate(UserSession userSession, string FromCurrency, string ToCurrency)
        {

            // May hold zero, one or several rates, because every T_BD_RATE row for the currency
            // pair is returned with no ordering or date filter; choosing among them is left to the
            // caller.
            List<decimal> Rates = new List<decimal>();

            try
            {

                // Both currency names are required; either one missing throws before a connection
                // is opened.
                if (string.IsNullOrEmpty(FromCurrency))
                {
                    throw new Exception(string.Format("请传入原币别"));
                }
                if (string.IsNullOrEmpty(ToCurrency))
                {
                    throw new Exception(string.Format("请传入转换币别"));
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Currencies are matched by name (fname), not by id, so both arguments must
                    // equal the names stored in T_BD_CURRENCY. Only the stated direction is
                    // searched: asking for B to A does not find a row stored as A to B.
                    string sql = string.Format(@" 
                     SELECT a.FEXCHANGERATE
                     FROM T_BD_RATE a
                     LEFT JOIN T_BD_CURRENCY b on a.FCURRENCYID = b.FID                     
                     LEFT JOIN T_BD_CURRENCY c on a.FEXCHANGECURRENCYID = c.FID
                     WHERE b.fname = @FromCurrency and c.fname=@ToCurrency ");
                    // The single FEXCHANGERATE column is mapped straight to decimal, one value per
                    // matching rate row.
                    Rates = conn.Query<decimal>(sql, new { FromCurrency = FromCurrency, ToCurrency = ToCurrency }).ToList();
                }

            }
            catch (Exception e)
            {
                throw e;
            }

            return Rates;
        }
        #endregion



    }
}
