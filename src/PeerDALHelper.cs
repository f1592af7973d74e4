/*
 * Data-access helpers that run SQL Server queries through Dapper for customer login, waybill
 * lists, waybill profit reports and the customer home-page statistics. Each method opens its own
 * connection from ConfigHelper.GetDBConnectionValue, disposes it before returning, and rethrows
 * any exception to the caller. Login and waybill methods pass the incoming model to
 * CommonFunctionHelper.GetSearchFormate and splice the returned UpdateField, PKField or QueryField
 * text into the SQL, while the model's properties are bound as Dapper parameters. The waybill
 * methods first copy some model properties into locals and null them on the model, then add their
 * own filters with separately named parameters. The home-page methods take only a customer id and
 * run fixed statements.
 */
using Dapper;
using log4net;
using NPOI.SS.Formula.Functions;
using NPOI.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public class PeerDALHelper
    {
        /// <summary>
        /// Static auto-property whose value can only be assigned from inside this class.
        /// </summary>
        public static string MD5ToString { get; private set; }

        /// <summary>
        /// 更新登录信息
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static bool ModifyCustomerForLogin(CustomerModel customerModel)
        {
            bool flag = false;
            try
            {

                // A blank Number is turned into null before the model is passed to
                // GetSearchFormate.
                if (string.IsNullOrWhiteSpace(customerModel.Number)) { customerModel.Number = null; }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<CustomerModel>(customerModel);
                // A null result or an empty PKField stops the update with an exception, so the
                // statement is never run without a SET list or a WHERE key.
                if (searchFormateModel == null) { throw new Exception("更新内容不能为空！"); }
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) { throw new Exception("更新时不能没有主键！"); }

                using (SqlConnection connJF = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // UpdateField becomes the SET list and PKField the WHERE condition; their
                    // placeholders are filled from customerModel's properties of the same names
                    // when Execute runs.
                    string strSql = string.Format(@"Update T_BD_CUSTOMER set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);

                    int val = connJF.Execute(strSql, customerModel);
                    // Execute returns the affected row count, so the result is true when at least
                    // one customer row was updated and false when the key matched nothing.
                    flag = val > 0 ? true : false;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }

        /// <summary>
        /// 查询登录信息
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static CustomerModel QueryCustomerForLogin(CustomerModel customerModel)
        {
            // This default instance is replaced by the query result, which is null when no row
            // matches.
            CustomerModel customerModelResult = new CustomerModel();
            try
            {
              

                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<CustomerModel>(customerModel);
                // The extra "and 1=1" lets QueryField be appended with a leading "and"; the final
                // text reads "where 1=1 and 1=1 and <QueryField>".
                string strWhere = " and 1=1 ";
                if (!string.IsNullOrEmpty(searchFormateModel.QueryField))
                {
                    strWhere += string.Format(" and {0}", searchFormateModel.QueryField);
                }
                using (SqlConnection connJF = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format(@"select Id,Name,Pwd,WeiXinNo,Tel,LastLoginDate,IsLock,ErrorCount,NCompany
                                                                from V_BD_CustomerLOGIN
                                                                where 1=1  {0};", strWhere);

                    // Only the first matching row of the login view is returned; further matches
                    // are ignored.
                    customerModelResult = connJF.Query<CustomerModel>(strSql, customerModel).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return customerModelResult;
        }





        /// <summary>
        /// 查询运单数据
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryWayBill(V_WayBillModel v_WayBillModel)
        {
            List<V_WayBillModel> list = new List<V_WayBillModel>();
            try
            {
                // Status is used as a filter only when FormNO contains "SY" in any letter case;
                // otherwise it is dropped entirely. In both cases it is cleared on the model
                // before GetSearchFormate runs.
                string strStatus = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Status))
                {
                    if (v_WayBillModel.FormNO != null && v_WayBillModel.FormNO.ToUpper().Contains("SY"))
                    {
                        strStatus = v_WayBillModel.Status;
                    }
                    v_WayBillModel.Status = null;
                }
                // InsideNO lives on the aggregated container join (alias e), not on the waybill,
                // so it is taken out here and matched with LIKE below.
                string strInsideNO = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
                {
                    strInsideNO = v_WayBillModel.InsideNO;
                    v_WayBillModel.InsideNO = null;
                }
              
                string strSalerId = "";
                // Only a positive SalerId is kept as a filter; it is cleared on the model in that
                // case.
                if (v_WayBillModel != null && v_WayBillModel.SalerId != null && v_WayBillModel.SalerId>0)
                {
                    strSalerId = v_WayBillModel.SalerId.ToString();
                    v_WayBillModel.SalerId = null;
                }

                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<V_WayBillModel>(v_WayBillModel);
                // RemoveUnused tells Dapper to drop model properties that the final SQL does not
                // reference, so only the placeholders actually present are sent.
                DynamicParameters parameters = new DynamicParameters(v_WayBillModel) { RemoveUnused = true };
                string strWhere = " 1=1 ";
                // A non-empty PKField filters by a.Id=@Id alone and skips QueryField; otherwise
                // QueryField is prefixed with the alias "a.".
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    strWhere += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    strWhere += " and a." + searchFormateModel.QueryField;
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    // BegEndDate is expected as "start - end"; text without " - " yields a single
                    // element, and reading temp[1] then throws an IndexOutOfRangeException.
                    var temp = v_WayBillModel.BegEndDate.Split(new[] { " - " }, StringSplitOptions.None);
                    // Day-level DATEDIFF makes both ends inclusive: a waybill created on the start
                    // day or the end day gives 0 and passes.
                    strWhere += " and DATEDIFF(dd,a.CreateDate,@FilterBegDate)<=0 and DATEDIFF(dd,a.CreateDate,@FilterEndDate)>=0 ";
                    parameters.Add("FilterBegDate", temp[0]);
                    parameters.Add("FilterEndDate", temp[1]);
                }
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // Keywords is wrapped as "%value%" for LIKE matching;
                    // GetKeywordsSearchCondition receives strWhere by ref and may append the
                    // keyword condition to it.
                    v_WayBillModel.Keywords = string.Format("%{0}%", v_WayBillModel.Keywords);
                    string keywordsSearchCondition = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryWayBill, ref strWhere);
                }
                if (!string.IsNullOrWhiteSpace(strStatus))
                {
                    strWhere += " and a.Status in @FilterStatus ";
                    // Dapper expands the string array into a list, so Status "待出货,已出货" becomes
                    // "a.Status in (@FilterStatus1,@FilterStatus2)".
                    parameters.Add("FilterStatus", strStatus.Split(','));
                }
                if (!string.IsNullOrWhiteSpace(strInsideNO))
                {
                    strWhere += " and e.InsideNO like @FilterInsideNO";
                    parameters.Add("FilterInsideNO", string.Format("%{0}%", strInsideNO));
                }
                if (!string.IsNullOrWhiteSpace(strSalerId))
                {
                    // Rows belonging to this saler, and rows with no saler (null or 0), are both
                    // returned.
                    strWhere += string.Format(" and (a.SalerId ='{0}' or isnull(a.SalerId,0)=0)", strSalerId);
                }
                // Called after all other filters, with strWhere passed by ref so it can add
                // conditions based on FormNO.
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref strWhere);

                using (SqlConnection connJF = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Join e builds a comma-joined list of container inside numbers per bill with
                    // STUFF and FOR XML PATH, where STUFF strips the leading comma, plus the
                    // highest ContainerId, which join d uses for EstimatedArrivalDate. Join f
                    // counts express records per waybill (0 when none), and join g keeps only the
                    // newest track row per waybill number; LatestTrack shows the English track
                    // name when TrackType is 'l'.
                    string strSql = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId ,b.ChannelName ChannelSupplierName  
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,e.InsideNO,PaymentStatus
                                                ,isnull(f.ExpressBill,0) as ExpressBill,a.PackedDate,a.DeliveryDate,d.EstimatedArrivalDate,case when TrackType='l' then TrackEnName  else TrackName end as LatestTrack 
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                 left join (select t3.BillId,max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from V_SAL_ContrainerEntry t1 
                                                left join V_SAL_Container  t2 on t1.ContainerId=t2.Id where t1.BillId=t3.BillId for xml path('')),1,1,'') as InsideNO
																				 from  V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id=e.BillId
																				 left join(select Id,EstimatedArrivalDate from  V_SAL_Container) d on d.id=e.ContainerId  
                                                left join (select count(FEXPRESSID) as ExpressBill,FWAYBILLID as BillId from T_SAL_WayBill_E group by FWAYBILLID) f on f.BillId=a.Id
                                                left join (select * from (select ROW_NUMBER() over(partition by Number order by CreateDate desc) RowNum,V_BD_AllWayBillTrack.* from V_BD_AllWayBillTrack) as t1  where RowNum = 1) g on g.Number=a.Number
                                                where  {0}  order by a.Id desc;", strWhere);
                    // The results are ordered newest Id first.
                    list = connJF.Query<V_WayBillModel>(strSql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }

        


        /// <summary>
        /// 查询运单数据【利润统计】
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryWayBillProfit(V_WayBillModel v_WayBillModel)
        {
            // SortField is taken off the model before anything else, so it never reaches
            // GetSearchFormate or the parameters, and is used only in the ORDER BY.
            string order = v_WayBillModel.SortField;
            v_WayBillModel.SortField = null;
            List<V_WayBillModel> list = new List<V_WayBillModel>();
            try
            {
                // CurrencyId, InsideNO and Marks are moved into locals and cleared on the model,
                // then re-added below as filters with their own parameter names.
                string strCurrencyId = "";
                if (v_WayBillModel.CurrencyId != null && !string.IsNullOrWhiteSpace(v_WayBillModel.CurrencyId))
                {
                    strCurrencyId = v_WayBillModel.CurrencyId;
                    v_WayBillModel.CurrencyId = null;
                }
                string strInsideNO = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
                {
                    strInsideNO = v_WayBillModel.InsideNO;
                    v_WayBillModel.InsideNO = null;
                }
                string strMarks = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Marks))
                {
                    strMarks = v_WayBillModel.Marks;
                    v_WayBillModel.Marks = null;
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<V_WayBillModel>(v_WayBillModel);
                DynamicParameters parameters = new DynamicParameters(v_WayBillModel) { RemoveUnused = true };
                string strWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    strWhere += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    strWhere += " and " + searchFormateModel.QueryField;




                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    var temp = v_WayBillModel.BegEndDate.Split(new[] { " - " }, StringSplitOptions.None);
                    // The date range here is checked against DeliveryDate rather than CreateDate,
                    // with the same inclusive day-level bounds.
                    strWhere += " and DATEDIFF(dd,DeliveryDate,@FilterBegDate)<=0 and DATEDIFF(dd,DeliveryDate,@FilterEndDate)>=0 ";
                    parameters.Add("FilterBegDate", temp[0]);
                    parameters.Add("FilterEndDate", temp[1]);
                }
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    v_WayBillModel.Keywords = string.Format("%{0}%", v_WayBillModel.Keywords);
                    string keywordsSearchCondition = CommonFunctionDALHelper.GetKeywordsSearchCondition(v_WayBillModel.FormNO, ref strWhere);
                }
                string strProcessStatus = "待出货,已出货,待转打包,已转大包";


                // Replace turns the list into quoted items, giving "a.Status in
                // ('待出货','已出货','待转打包','已转大包')", so only waybills in these four statuses are
                // counted.
                strWhere += string.Format(" and a.Status in ('{0}') ", strProcessStatus.Replace(",", "','"));

                if (!string.IsNullOrWhiteSpace(strCurrencyId))
                {
                    // The currency filter refers to FCURRENCYID from the customer table joined as
                    // f.
                    strWhere += "and FCurrencyId=@FilterCurrencyId";
                    parameters.Add("FilterCurrencyId", strCurrencyId);
                }
                if (!string.IsNullOrWhiteSpace(strInsideNO))
                {
                    strWhere += " and e.InsideNO like @FilterInsideNO";
                    parameters.Add("FilterInsideNO", string.Format("%{0}%", strInsideNO));
                }
                if (!string.IsNullOrWhiteSpace(strMarks))
                {
                    strWhere += " and a.Marks like @FilterMarks";
                    parameters.Add("FilterMarks", string.Format("%{0}%", strMarks));
                }
                // The sort text may only hold word characters, whitespace, commas and dots;
                // "Profit desc, Id" passes, while text with quotes, parentheses or semicolons is
                // replaced by " Id desc ".
                if (string.IsNullOrWhiteSpace(order) || !Regex.IsMatch(order, @"^[\w\s,\.]+$"))
                {
                    order = " Id desc ";
                }

                // Runs after the fixed status filter, so any conditions it appends are combined
                // with it.
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref strWhere);

                using (SqlConnection connJF = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The inner query is wrapped in "select * ... lastData" so the ORDER BY can
                    // use computed aliases such as Profit. Profit = TotalAmount - CostFreight and
                    // Arrears = TotalAmount - WriteOffAmount, so 500 and 320 with 200 written off
                    // give Profit 180 and Arrears 300. OtherTotalCost adds the extra fees and
                    // subtracts PreferentialAmount.
                    string strSql = string.Format(@" select * from ( select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId,f.FCURRENCYID,g.FNAME as CurrencyName
                                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark,ChannelSupplierId                                                             
                                                                ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,b.ChannelName ChannelSupplierName  
                                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,(TotalAmount-CostFreight) as Profit
                                                                ,(TotalAmount-WriteOffAmount) as Arrears,d.LoadingDate,e.InsideNO,PackedDate,a.DeliveryDate
                                                                ,(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge-a.PreferentialAmount) as OtherTotalCost
                                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                                 left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                                  left join (select t3.BillId,max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from V_SAL_ContrainerEntry t1 
                                                                left join V_SAL_Container  t2 on t1.ContainerId=t2.Id where t1.BillId=t3.BillId for xml path('')),1,1,'') as InsideNO
																				                 from  V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id=e.BillId
																				                 left join(select Id,EstimatedArrivalDate,LoadingDate from  V_SAL_Container) d on d.id=e.ContainerId 
                                                                    left join T_BD_CUSTOMER f on f.FID=a.CustomerId
                                                                 left Join T_BD_CURRENCY g on f.FCURRENCYID=g.FID  
                                                                where  {0}) lastData  order by {1};", strWhere,order);
                    list = connJF.Query<V_WayBillModel>(strSql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }






        #region 客户端首页


        /// <summary>
        /// 查询今日统计信息
        /// </summary>
        /// <param name="CustomerId"></param>
        /// <returns></returns>
        public static List<HomePageModel> QueryStatisticsToday(string CustomerId)
        {
            List<HomePageModel> homePageModelList = new List<HomePageModel>();
            try
            {
                using (SqlConnection connJF = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Six counts are joined with UNION ALL, each tagged with a number and a label
                    // and limited to today by datediff(d,...,getdate())=0 and to the given
                    // customer. The customer count checks the customer's own FID, so it is 0 or 1.
                    // The express count uses FSTORAGEDATE and excludes '待入库', and the last count
                    // also requires FSHIPPINGMETHODID=14.
                    string strSql = string.Format(@" SELECT  '3' AS number, '新客户' AS status, count(1) AS count FROM  T_BD_CUSTOMER 
                                                where   datediff(d,FCREATEDATE,getdate())=0 and FID=@CustomerId UNION ALL
                                                SELECT    '1' AS number, '新预报' AS status, count(1) AS count FROM T_SAL_DELIVERYEXPRESS
                                                WHERE FISFORECAST='1' and datediff(d,FCREATEDATE,getdate())=0  and FCustomerId=@CustomerId UNION ALL
                                                SELECT '2' AS number, '新快递' AS status, count(1) AS count FROM  T_SAL_DELIVERYEXPRESS
                                                WHERE   FSTATUS <> '待入库'  and datediff(d,FSTORAGEDATE,getdate())=0 and FCustomerId=@CustomerId UNION ALL                                                
                                                SELECT   '4' AS number, '新集运运单' AS status, count(1) AS count FROM T_SAL_WAYBILL
                                                WHERE  FORDERTYPE='集运运单'  and datediff(d,FCREATEDATE,getdate())=0 and FCustomerId=@CustomerId UNION ALL
                                                SELECT    '5' AS number, '新传统运单' AS status, count(1) AS count FROM  T_SAL_WAYBILL
                                                WHERE  FORDERTYPE='传统运单'  and datediff(d,FCREATEDATE,getdate())=0 and FCustomerId=@CustomerId UNION ALL
                                                SELECT   '6' AS number, '大包待出货' AS status, count(1) AS count  FROM  T_SAL_WAYBILL
                                                WHERE   FSTATUS in ('待出货','部分出货') and FSHIPPINGMETHODID=14  and FCustomerId=@CustomerId
                                                and datediff(d,FCREATEDATE,getdate())=0");
                    // Columns number, status and count map by name onto HomePageModel; since every
                    // branch is an aggregate, six rows come back even when all counts are zero.
                    homePageModelList = connJF.Query<HomePageModel>(strSql, new { CustomerId=CustomerId }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return homePageModelList;
        }

        /// <summary>
        /// 近一个周下单总量统计查询
        /// </summary>
        /// <param name="CustomerId"></param>
        /// <returns></returns>
        public static List<DataStatisticsModel> QueryDataStatistics(string CustomerId)
        {
            List<DataStatisticsModel> homePageModelList = new List<DataStatisticsModel>();
            try
            {
                using (SqlConnection connJF = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The CTE takes the numbers 0 to 6 from MASTER..spt_values (type 'P') to build
                    // the last seven days including today. daynum is the first 11 characters of
                    // style 120, the date plus a trailing space, and the subqueries compare
                    // against the same prefix of FCREATEDATE. weeknum is the weekday name in the
                    // session language.
                    string strSql = string.Format(@"with t as ( select datename(weekday,getdate()- t1.number) weeknum
                                    ,substring(convert(varchar,getdate()- t1.number,120),1,11) daynum
                                    from (select number  from MASTER..spt_values WHERE TYPE='P' AND number >=0 and 6 >= number  ) t1 )
                                    select weeknum,daynum,
                                    (select count(*) from T_SAL_DELIVERYEXPRESS where substring(convert(varchar,FCREATEDATE,120),1,11)=daynum and FSTATUS<>'待入库' and FCustomerId=@CustomerId) as ExpressCreateNumber,   
                                    (select count(*) from T_SAL_WAYBILL where substring(convert(varchar,FCREATEDATE,120),1,11)=daynum and FCustomerId=@CustomerId) as WaybillCreateNumber       
                                    from t ORDER BY daynum asc");
                    // Seven rows are always returned, oldest day first; days without records get
                    // count 0 from the correlated subqueries.
                    homePageModelList = connJF.Query<DataStatisticsModel>(strSql, new { CustomerId = CustomerId }).ToList();

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return homePageModelList;
        }



        #endregion

    }
}
