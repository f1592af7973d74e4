/*
 * Reads waybill freight and profit rows from SQL Server through Dapper and maps each column by its
 * alias onto the result model. The two by-ids methods turn a batch of waybill ids into a list of
 * longs and pass it as a Dapper list parameter, so `in @Ids` expands to one parameter per id. The
 * two differ in which tables they start from and where the exchange rate and currency come from.
 * QueryWayBillProfit_MF takes filter values off the search model and nulls them there. It then
 * appends its own conditions to a growing where string, picks a query text by FormNO, and runs it
 * with the model as the parameter object. Each method opens its own connection from ConfigHelper
 * inside a using block, and the catch blocks rethrow.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.Model;
using System.Data.SqlClient;
using System.Data;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 查询运单运费汇总数据
        /// </summary>
        /// <param name="userSession">登陆用户</param>
        /// <param name="batchWaybillModel">运单Id集合</param>
        public static List<V_WayBillModel_WQ> QueryWayBillProfitByIds_WQ(UserSession userSession, BatchWaybillModel batchWaybillModel)
        {
            // Stays empty and is returned as is when no row matches; on any exception nothing is
            // returned.
            List<V_WayBillModel_WQ> lstV_WayBillModel = new List<V_WayBillModel_WQ>();
            try
            {
                // A null model, a null id list or an empty id list is rejected before any
                // connection is created.
                if (batchWaybillModel == null || batchWaybillModel.WaybillIds == null || batchWaybillModel.WaybillIds.Count <= 0)
                {
                    throw (new Exception(string.Format("请传入运单Id")));
                }
                // Each id goes through Convert.ToInt64. An id that cannot be converted throws
                // here, and the catch below passes that exception on.
                List<long> ids = batchWaybillModel.WaybillIds.Select(item => Convert.ToInt64(item)).ToList();
               
                // The using block disposes the connection even when the query throws. Dapper opens
                // a closed connection for the query and closes it again.
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Rows start from T_SAL_WAYBILL_V (alias a), so one waybill can give several
                    // rows. Joins to container links and receivables can multiply them further: a
                    // line packed into two containers comes back twice. The WHERE test on g.FNAME
                    // keeps only rows whose receivable has the expense type '运单运费', so a waybill
                    // without such a receivable returns nothing. otherFee adds up every receivable
                    // of any other expense type per waybill. OUTER APPLY takes one track row whose
                    // support-info number is 'PSWC', and its create date becomes DeliveryDate. The
                    // ExchangeRate subquery does not depend on the row, so every row carries the
                    // same value.
                    string sql = string.Format(@"select a.FQTY as QTY,a.FWEIGHT as Weight,c.FNUMBER AS CustomerNumber
                    , b.fNumber as WaybillNumber ,b.FGoodsName AS GoodsName ,a.FPCS as PCS , a.FLENGTH as Length,a.FWIDTH as Width ,a.FHEIGHT as Height 
                    ,a.FVOLUME as Volume ,f.FUNITPRICE as UnitPrice ,e.FInsideNO as InsideNO,CONVERT(varchar(10),swt.FCREATEDATE, 23) AS DeliveryDate -- b.FDeliveryDate
                    ,c.FNAME as CustomerName,g.FNAME as ExpenseTypeName,f.FAmount Freight,f.FCHARGEQUANTITY ChargeVolume, otherFee.Amount OtherTotalCost
                    ,( SELECT top(1) ExchangeRate  FROM V_BD_Rate WHERE ExchangeCurrencyName = '泰铢' and CurrencyName='人民币') as ExchangeRate
                                            from   T_SAL_WAYBILL_V a
                                            LEFT JOIN T_SAL_WayBill b on a.FWAYBILLID = b.fId
                                            LEFT JOIN T_BD_CUSTOMER c on c.FID = b.fCustomerId 
                                            left join T_SAL_CONTAINER_W d on d.FWAYBILLID = a.FWAYBILLID
                                            left join T_SAL_CONTAINER e on e.FID = d.FCONTAINERID 
                                            LEFT join T_AR_RECEIVABLE f on f.FWAYBILLID = a.FWAYBILLID 
                                            left join T_BD_SUPPORTINFO g on f.FEXPENSETYPEID=g.FID
                                            OUTER APPLY (
                                                SELECT TOP(1) swt.FTRACKID,swt.FCREATEDATE
                                                FROM T_SAL_WAYBILL_T swt
                                                INNER JOIN T_BD_SUPPORTINFO swt_s 
                                                    ON swt_s.FID = swt.FTRACKID 
                                                   AND swt_s.FNUMBER = 'PSWC'
                                                WHERE swt.FWAYBILLID = b.FId
                                            ) swt
                                            --查询运单其他费用汇总
                                            left join (select sum(FAmount) Amount,FWAYBILLID from T_AR_RECEIVABLE ar 
                                            left join T_BD_SUPPORTINFO E on ar.FEXPENSETYPEID=e.FID
                                            where e.FNAME<>'运单运费' group by ar.FWAYBILLID
                                            ) otherFee on otherFee.FWAYBILLID=a.FWAYBILLID

                                                    where b.fId in @Ids AND g.FNAME='运单运费'  order by b.fNumber,b.fDeliveryDate DESC,a.fId DESC;");

                    // Dapper expands the Ids list into a parenthesised parameter list for `in
                    // @Ids` and fills V_WayBillModel_WQ properties whose names match the column
                    // aliases.
                    lstV_WayBillModel = connection.Query<V_WayBillModel_WQ>(sql, new
                    {
                        Ids = ids
                    }).ToList();
                }
            }
            catch (Exception ex)
            {
                // Rethrows to the caller; the method adds no handling of its own.
                throw ex;
            }
            return lstV_WayBillModel;
        }

        /// <summary>
        /// 查询运单运费汇总数据
        /// </summary>
        /// <param name="userSession">登陆用户</param>
        /// <param name="batchWaybillModel">运单Id集合</param>
        public static List<V_WayBillModel_WQ> QueryWayBillProfitByIds_FANYA(UserSession userSession, BatchWaybillModel batchWaybillModel)
        {
            // Starts empty and is returned unchanged when no waybill matches the ids.
            List<V_WayBillModel_WQ> lstV_WayBillModel = new List<V_WayBillModel_WQ>();
            try
            {
                // Same guard as the method above: a null model, a null id list or an empty id list
                // fails before the query.
                if (batchWaybillModel == null || batchWaybillModel.WaybillIds == null || batchWaybillModel.WaybillIds.Count <= 0)
                {
                    throw (new Exception(string.Format("请传入运单Id")));
                }
                // Ids that cannot be converted to long throw here and reach the catch.
                List<long> ids = batchWaybillModel.WaybillIds.Select(item => Convert.ToInt64(item)).ToList();

                // The using block disposes the connection on both the normal and the exception
                // path.
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Starts from T_SAL_WayBill itself, so quantity, weight and volume are
                    // whole-waybill values. There is no expense-type filter, so every receivable
                    // row appears with its own ExpenseTypeName, exchange rate and currency name.
                    // For example, a waybill with a freight receivable, one other fee and one
                    // container link yields two rows. StorageDate falls back to the create date
                    // when FStorageDate is null, and both date columns are cut to their first ten
                    // characters with style 23.
                    string sql = string.Format(@"select b.FQTY as QTY,b.FWEIGHT as Weight,c.FNUMBER AS CustomerNumber,CONVERT(varchar(10),isnull( b.FStorageDate,b.FCREATEDATE), 23)  StorageDate
                    , b.fNumber as WaybillNumber ,b.FGoodsName AS GoodsName ,b.FMARKS Marks,h.FNAME PortName,b.FTRACKNO as TrackNo
                    ,b.FVOLUME as Volume ,f.FUNITPRICE as UnitPrice ,e.FInsideNO as InsideNO,CONVERT(varchar(10), b.FDeliveryDate, 23) AS DeliveryDate
                    ,c.FNAME as CustomerName,g.FNAME as ExpenseTypeName,f.FAmount Freight,f.FCHARGEQUANTITY ChargeVolume,f.FWriteOffStatus WriteOffStatus
                    ,f.FExchangeRate ExchangeRate,l.FNAME CurrencyNumber
                                            from   T_SAL_WayBill b 
                                            LEFT JOIN T_BD_CUSTOMER c on c.FID = b.fCustomerId 
                                            left join T_SAL_CONTAINER_W d on d.FWAYBILLID = b.FID
                                            left join T_SAL_CONTAINER e on e.FID = d.FCONTAINERID 
                                            LEFT join T_AR_RECEIVABLE f on f.FWAYBILLID = b.FID
                                            left join T_BD_SUPPORTINFO g on f.FEXPENSETYPEID=g.FID
                                            left join T_BD_SUPPORTINFO h on b.FPORTID=h.FID
                                        left join T_BD_Currency l on f.FCurrencyID=l.FID
                                            where b.fId in @Ids   order by b.fNumber,b.fDeliveryDate DESC,b.fId DESC;");

                    // Dapper binds the id list for `in @Ids` and maps the aliases onto
                    // V_WayBillModel_WQ.
                    lstV_WayBillModel = connection.Query<V_WayBillModel_WQ>(sql, new
                    {
                        Ids = ids
                    }).ToList();
                }
            }
            catch (Exception ex)
            {
                // Rethrows whatever the guard, conversion, connection or query raised.
                throw ex;
            }
            return lstV_WayBillModel;
        }
        /// <summary>
        /// Builds a filtered waybill fee and profit list. Filters the generic search cannot express
        /// are moved off v_WayBillModel into locals and appended to where as SQL text. FormNO then
        /// picks one of two SELECTs, and Dapper runs it with the model itself as the parameter
        /// source. The caller's model comes back changed: the moved filter properties are null, and
        /// Keywords is wrapped in %.
        /// </summary>
        public static List<V_WayBillModel> QueryWayBillProfit_MF(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            List<V_WayBillModel> lstV_CommentModel = new List<V_WayBillModel>();

            try
            {
                // The sort field is saved and cleared on the model before the model is handed to
                // GetSearchFormate.
                string SortField = v_WayBillModel.SortField;
                // Each filter copied below is nulled on the model in the same way, so
                // GetSearchFormate sees the model without it; the matching conditions are written
                // by hand further down.
                v_WayBillModel.SortField = null;
                //币种
                string CurrencyId = "";
                // Only a non-blank currency id is moved; otherwise the model keeps its value.
                if (v_WayBillModel.CurrencyId != null && !string.IsNullOrWhiteSpace(v_WayBillModel.CurrencyId))
                {
                    CurrencyId = v_WayBillModel.CurrencyId;
                    v_WayBillModel.CurrencyId = null;
                }
                //集装箱号
                string InsideNO = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
                {
                    InsideNO = v_WayBillModel.InsideNO;
                    v_WayBillModel.InsideNO = null;
                }
                //唛头
                string Marks = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Marks))
                {
                    Marks = v_WayBillModel.Marks;
                    v_WayBillModel.Marks = null;
                }
                string company = "";
                // Company is moved and cleared even when it is empty or null; a blank value later
                // adds no condition.
                if (v_WayBillModel != null)
                {
                    company = v_WayBillModel.Company;
                    v_WayBillModel.Company = null;
                }
                string storageDate = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.StorageDate))
                {
                    storageDate = v_WayBillModel.StorageDate;
                    v_WayBillModel.StorageDate = null;
                }
                //运单号
                string lstNumber = "";
                // The waybill-number list is moved only when it is not blank.
                if (v_WayBillModel.lstNumber != null && !string.IsNullOrWhiteSpace(v_WayBillModel.lstNumber))
                {
                    lstNumber = v_WayBillModel.lstNumber;
                    v_WayBillModel.lstNumber = null;
                }
                //拆柜日期
                string UnpackingDate = "";
                // Unpacking date is cleared in both branches, so a whitespace-only value also
                // never reaches GetSearchFormate.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.UnpackingDate))
                {
                    UnpackingDate = v_WayBillModel.UnpackingDate;
                    v_WayBillModel.UnpackingDate = null;
                }
                else
                {
                    v_WayBillModel.UnpackingDate = null;
                }


                // Its PKField and QueryField decide between an id lookup and the generic query
                // condition further down.
                SearchFormateModel srhFormateModel = CommonFunctionHelper.GetSearchFormate<V_WayBillModel>(v_WayBillModel);
                // The always-true seed lets every later clause start with " and " whatever
                // combination of filters is present.
                string where = string.Format(" 1=1 ");

                if (!string.IsNullOrWhiteSpace(lstNumber))
                {
                    // Newline-separated numbers become one comma list, and each comma then becomes
                    // "','". For example "A1\nB2" gives in ('A1','B2'). Any single quotes are
                    // doubled first. A row matches if the value equals its Number, TrackNo or
                    // Marks.
                    lstNumber = lstNumber.Replace("\n", ",");
                    where += string.Format(" and (a.Number in ('{0}') or a.TrackNo in('{0}') or a.Marks in('{0}') )  ", lstNumber.Replace("'", "''").Replace(",", "','"));
                }
                // With a primary-key field the query filters on a.Id=@Id. The value is bound from
                // the model's Id property, since the model is the parameter object. Without one,
                // the generic QueryField condition is appended instead.
                if (!string.IsNullOrWhiteSpace(srhFormateModel.PKField))
                {
                    where += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(srhFormateModel.QueryField))
                    where += " and " + srhFormateModel.QueryField;
                //装柜日期
                if (!string.IsNullOrWhiteSpace(storageDate))
                {
                    // The range text is split on " - " into a start and an end. DATEDIFF(dd, date,
                    // start)<=0 keeps dates on or after the start day, and DATEDIFF(dd, date,
                    // end)>=0 keeps dates on or before the end day, so both ends count whole days.
                    // A value without the separator leaves one element, and reading the second one
                    // throws IndexOutOfRangeException.
                    string[] storageDateS = storageDate.Split(new string[] { " - " }, StringSplitOptions.None);//转换成时间数组
                    where += string.Format(@" and (DATEDIFF(dd,a.StorageDate,'{0}')<=0 and DATEDIFF(dd,a.StorageDate,'{1}')>=0 )
                                                ", storageDateS[0].Replace("'", "''"), storageDateS[1].Replace("'", "''"));
                }
                //开船日期：如果柜子有开船日期，按柜子开船日期，柜子没有开船日期按制单日期
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    // AND binds tighter than OR in T-SQL. So a row matches when its container
                    // loading date is in range, or when it has no loading date and its delivery
                    // date is in range. isnull(d.LoadingDate,'')='' treats a null loading date as
                    // the empty case.
                    string[] BegEndDate = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);//转换成时间数组
                    where += string.Format(@" and (DATEDIFF(dd,d.LoadingDate,'{0}')<=0 and DATEDIFF(dd,d.LoadingDate,'{1}')>=0 
                                                  or (DATEDIFF(dd,a.DeliveryDate,'{0}')<=0 and DATEDIFF(dd,a.DeliveryDate,'{1}')>=0 
                                                   and isnull(d.LoadingDate,'')='' ))
                                                ", BegEndDate[0].Replace("'", "''"), BegEndDate[1].Replace("'", "''"));
                }
                //拆柜日期
                if (!string.IsNullOrWhiteSpace(UnpackingDate))
                {
                    // Compared against l.FCREATEDATE, the container track row that both SELECTs
                    // join with FTRACKID=50. Rows without that track row drop out whenever this
                    // filter is set.
                    string[] UnpackingDateRan = UnpackingDate.Split(new string[] { " - " }, StringSplitOptions.None);//转换成时间数组
                    where += string.Format(" and (DATEDIFF(dd,l.FCREATEDATE,'{0}')<=0 and DATEDIFF(dd,l.FCREATEDATE,'{1}')>=0 )", UnpackingDateRan[0].Replace("'", "''"), UnpackingDateRan[1].Replace("'", "''"));
                }
                //有在编辑页面上有多处关键字，拼凑关键字查询条件
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // Wrapping in % turns the model's Keywords into a contains pattern. It stays
                    // on the model, so Dapper can bind it. GetKeywordsSearchCondition gets FormNO
                    // and where by ref.
                    v_WayBillModel.Keywords = string.Format("%{0}%", v_WayBillModel.Keywords);
                    string keywordsSearch = CommonFunctionDALHelper.GetKeywordsSearchCondition(v_WayBillModel.FormNO, ref where);
                }
                //币种
                if (!string.IsNullOrWhiteSpace(CurrencyId))
                {
                    where += $" and FCurrencyId='{CurrencyId.Replace("'", "''")}'";
                }
                //集装箱号
                if (!string.IsNullOrWhiteSpace(InsideNO))
                {
                    where += $" and a.Id in(select FWAYBILLID from T_SAL_CONTAINER_W scw left join T_SAL_CONTAINER sc on sc.FID =scw.FContainerId where sc.FINSIDENO='{InsideNO.Replace("'", "''")}')";
                }
                // Marks matches as a substring of either Marks or Number; % and _ typed by the
                // user still act as LIKE wildcards.
                if (!string.IsNullOrWhiteSpace(Marks))
                {
                    where += $" and (a.Marks like '%{Marks.Replace("'", "''")}%' or a.Number like '%{Marks.Replace("'", "''")}%')";
                }
                //数据权限数据处理
                if (userSession != null)
                {
                     where += $" and a.CompanyId in ({userSession.AllCompany}) ";
                }

                //公司
                if (!string.IsNullOrWhiteSpace(company))
                {
                    // Each comma-separated company id is trimmed of spaces and single quotes, has
                    // any inner quotes doubled, and is quoted again. For example " 12,'13' "
                    // becomes '12','13'. Together with the session filter above, a row must be in
                    // both lists.
                    string companyIds = string.Join(",", company.Split(',').Select(c => "'" + c.Trim().Trim('\'').Replace("'", "''") + "'"));
                    where += $" and a.CompanyId in ({companyIds}) ";
                }
                #region 数据权限控制
                // Receives FormNO and the where string by ref, after all the hand-built
                // conditions.
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref where);
                #endregion
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //查询主表数据
                    string sqlinfo = "";
                    // FormNO is compared lower-cased, so "DZD" and "dl_dzd" both pick this query;
                    // a null FormNO throws NullReferenceException on ToLower.
                    if (v_WayBillModel.FormNO.ToLower() == "dzd" || v_WayBillModel.FormNO.ToLower() == "dl_dzd")
                    {
                        // Subquery e groups container entries per waybill. It keeps the largest
                        // ContainerId for the loading, start and arrival dates, and STUFF over FOR
                        // XML PATH('') joins all ExternalNO values with commas, minus the leading
                        // one. Subquery h sums container-line quantity, weight and volume per
                        // waybill, and those sums win over the waybill's own figures when present.
                        // Profit is TotalAmount minus the cost total from T_SAL_WayBill_C. Arrears
                        // is TotalAmount minus WriteOffAmount. LoadingDate falls back to
                        // DeliveryDate when the container has none.
                        sqlinfo = string.Format(@"select a.CompanyRemarks, a.COMPANYADDRESS,a.COMPANYWEBSITE, a.Id,a.Number,CustomerNumber,a.CustomerName,isnull(h.QTY,a.QTY) as QTY,isnull(h.Weight,a.Weight) as Weight,
                                                    CombineNO,CustomerId,f.FCURRENCYID,g.FNAME as CurrencyName,a.GoodsNatureName,a.Status,a.Remarks,a.CustRemarks
                                                    ,isnull(h.Volume,a.Volume) as Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId
                                                    ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                    ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                    ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                             
                                                    ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId,a.ActualPayment
                                                    ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,(TotalAmount-j.FTOTALAMOUNT) as Profit,CustomsClearanceFee,FumigationCost
                                                    ,(TotalAmount-WriteOffAmount) as Arrears,case when d.LoadingDate is null then a.DeliveryDate else d.LoadingDate end as LoadingDate,e.ExternalNO,k.FINSIDENO InsideNO,PackedDate,a.DeliveryDate,a.BillRemarks,PaymentStatus,InsuranceCost
                                                    ,(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost+CustomsClearanceFee-a.PreferentialAmount) as OtherTotalCost,CustNumer
                                                    ,j.FTOTALAMOUNT as TotalCost,a.CompanyName,a.FeeId,g.FNumber as CurrencyNumber,a.StorageDate,a.PsRemarks,d.STARTDATE,d.ESTIMATEDARRIVALDATE
                                                    ,l.FCREATEDATE UnpackingDate,BillingMethod
                                                    from V_SAL_WayBill_FEE a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                    left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                     left join (select t3.BillId,max(ContainerId) as ContainerId, STUFF((select ',' + t2.ExternalNO from 
                                                     V_SAL_ContrainerEntry t1 
                                                    left join V_SAL_Container  t2 on t1.ContainerId=t2.Id where t1.BillId=t3.BillId for xml path('')),1,1,'') as ExternalNO
	                                                    from  V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id=e.BillId
	                                                    left join(select Id,LoadingDate,STARTDATE,ESTIMATEDARRIVALDATE,INSIDENO from  V_SAL_Container) d on d.Id=e.ContainerId 
                                                    left join T_BD_CUSTOMER f on f.FID=a.CustomerId
                                                    left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                    from T_SAL_CONTAINER_W  group by FWAYBILLID) as h on h.FWAYBILLID=a.Id 
                                                    left Join T_BD_CURRENCY g on f.FCURRENCYID=g.FID left join T_SAL_WayBill_C j on j.FWAYBILLID=a.Id
                                                     left join T_SAL_WAYBILL_STATISTICS k on a.Id=k.FWAYBILLID 
                                                    left join T_SAL_Container_T l on l.FContainerId=e.ContainerId and FTRACKID=50
                                                    where  {0}  order by d.LoadingDate desc,a.DeliveryDate desc,Id desc;",
                                                        where); //主表信息
                    }
                    else if(v_WayBillModel.FormNO.ToLower() == "dzd_gz")
                    {
                        // Subquery h groups by waybill and container, so a waybill split across
                        // containers gives one row per container. Charge volume is scaled by that
                        // container's share of the waybill volume and rounded to three places.
                        // TotalAmount and Freight multiply the scaled volume by the unit price and
                        // round to two places. Example: waybill volume 10, container volume 4,
                        // ChargeVolume 12 gives 4.800, and at UnitPrice 100 gives 480.00.
                        // ActualPayment is that amount minus Coupon. When either volume is null or
                        // zero, the whole-waybill figures are used. Profit and Arrears read the
                        // view's TotalAmount, not the scaled alias, because a select-list alias
                        // cannot be referenced in the same SELECT.
                        sqlinfo = string.Format(@"select a.CompanyRemarks,a.COMPANYADDRESS,a.COMPANYWEBSITE,a.Id,a.Number,CustomerNumber,a.CustomerName,h.QTY,h.Weight,a.QTY TQTY,a.Volume TVolume,a.Weight TWeight
                                ,CombineNO,CustomerId,f.FCURRENCYID,g.FNAME as CurrencyName,a.GoodsNatureName,a.Status,a.Remarks,a.CustRemarks
                                ,h.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,a.ShippingMethodId
                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                ,WriteOffStatus,WriteOffAmount,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,ChannelRemark,ChannelSupplierRemark                                                             
                                ,a.CustomerVolume,a.UnitPrice,PreferentialAmount,a.TrackNo,a.CostFreight,ChannelSupplierId
                                ,case when (isnull(h.Volume,0)=0 or isnull(a.Volume,0)=0) then a.ChargeVolume else CONVERT(decimal(18,3),(h.Volume/a.Volume)*ChargeVolume,3) end as ChargeVolume
                                ,case when isnull(h.Volume,0)=0 or isnull(a.Volume,0)=0 then a.TotalAmount else CONVERT(decimal(18,2),CONVERT(decimal(18,3),(h.Volume/a.Volume)*ChargeVolume,3)*a.UnitPrice,2) end as TotalAmount
                                ,case when isnull(h.Volume,0)=0 or isnull(a.Volume,0)=0 then a.Freight else CONVERT(decimal(18,2),CONVERT(decimal(18,3),(h.Volume/a.Volume)*ChargeVolume,3)*UnitPrice,2) end as Freight
                                ,case when isnull(h.Volume,0)=0 or isnull(a.Volume,0)=0 then a.TotalAmount-Coupon else CONVERT(decimal(18,2),CONVERT(decimal(18,3),(h.Volume/a.Volume)*ChargeVolume,3)*a.UnitPrice,2)-Coupon end ActualPayment
                                ,(TotalAmount-j.FTOTALAMOUNT) as Profit
                                ,(TotalAmount-WriteOffAmount) as Arrears
                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,CustomsClearanceFee,FumigationCost
                                ,case when d.LoadingDate is null then a.DeliveryDate else d.LoadingDate end as LoadingDate,d.ExternalNO
                                ,d.InsideNO,PackedDate,a.DeliveryDate,a.BillRemarks,a.PaymentStatus,InsuranceCost,e.FBillingMethod BillingMethod
                                ,(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost+CustomsClearanceFee-a.PreferentialAmount) as OtherTotalCost
                                ,j.FTOTALAMOUNT as TotalCost,a.CompanyName,a.FeeId,g.FNumber as CurrencyNumber,a.StorageDate,a.PsRemarks,d.STARTDATE,d.ESTIMATEDARRIVALDATE
                                        from V_SAL_WayBill_FEE a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                        left join V_BD_SupportInfo c on a.PortId=c.Id 
                                        left join T_BD_SHIPPINGCHANNELENTRY e on e.FId=a.ShippingChannelId
                                           left join (select FWAYBILLID,FContainerId ContainerId, sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                        from T_SAL_CONTAINER_W  group by FWAYBILLID,FContainerId) as h on h.FWAYBILLID=a.Id 
	                                        left join(select Id,LoadingDate,STARTDATE,ESTIMATEDARRIVALDATE,InsideNO,ExternalNO from  V_SAL_Container) d on d.Id=h.ContainerId 
                                        left join T_BD_CUSTOMER f on f.FID=a.CustomerId
                                        left Join T_BD_CURRENCY g on f.FCURRENCYID=g.FID left join T_SAL_WayBill_C j on j.FWAYBILLID=a.Id
                                        left join T_SAL_Container_T l on l.FContainerId=d.Id and FTRACKID=50
                                        where  {0}  order by d.LoadingDate desc,a.DeliveryDate desc,Id desc",
                                                        where); //主表信息
                    }
                   
                    // The model is the parameter object, so @Id and any parameters placed by the
                    // helper calls are read from its properties, including the %-wrapped Keywords.
                    lstV_CommentModel = connection.Query<V_WayBillModel>(sqlinfo, v_WayBillModel).ToList();
                }
            }
            catch (Exception ex)
            {
                // Rethrows any failure from filter parsing, the helper calls or the query.
                throw ex;
            }
            // Holds one entry per row returned by whichever query FormNO selected.
            return lstV_CommentModel;
        }
    }
}
