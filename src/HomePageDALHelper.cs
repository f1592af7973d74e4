/*
 * Reads home-page and report figures from SQL Server through Dapper. Each query method opens its
 * own connection from ConfigHelper, builds one SQL string, runs it once and maps the rows into
 * model lists. Most queries are unions of one-row aggregates, each tagged with a number and a
 * status label, so callers pick a figure by row rather than by column. Customer, company, saler
 * and date filters are either formatted into the SQL text or bound as Dapper parameters.
 * QueryConponCount gathers per-status SQL fragments from CouponInfoDALHelper, and
 * QueryStatisticsSaleData builds its text through DatePeriodSql.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Holds no state: every member is static and each query call opens and disposes its own
    /// connection, so calls are independent of each other.
    /// </summary>
    public class HomePageDALHelper
    {
        /// <summary>
        /// 查询优惠券数量
        /// </summary>
        public static List<HomePageModel> QueryConponCount(CustomerModel customerModel, UserSession userSession)
        {
            List<HomePageModel> result = new List<HomePageModel>();
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The order of this array sets where the separators go: the CanReceive
                    // fragment is appended bare after the opening parenthesis, and every later
                    // fragment is prefixed with " union ".
                    string[] status = new string[] { CouponStatus.CanReceive, CouponStatus.Usable, CouponStatus.Used, CouponStatus.Expired };
                    string v_union_start = " select Status,CouponCount Count from  ( ";
                    foreach (string s in status)
                    {
                        CustomerCouponDetailsModel condition = new CustomerCouponDetailsModel();

                        condition.Status = s;
                        // This condition goes to CouponInfoDALHelper.QueryCouponbyCustomer. The
                        // platform field of the single model it returns is then used here as a SQL
                        // fragment, not as data.
                        condition.platform = "count";
                        condition.CustomerId = customerModel.Id;

                        var v_model = CouponInfoDALHelper.QueryCouponbyCustomer(condition, userSession);

                        // A status is used only when exactly one model comes back. Zero or several
                        // models skip that status, so it gets no row in the result.
                        if (v_model != null && v_model.Count == 1)
                        {
                            if (s == CouponStatus.CanReceive)
                            {
                                v_union_start += v_model[0].platform;
                            }
                            else
                            {
                                // Plain union, not union all, so two identical Status/Count rows
                                // would collapse into one.
                                v_union_start = v_union_start + " union " + v_model[0].platform;
                            }

                        }
                    }

                    // The derived table needs an alias, and the outer select renames CouponCount
                    // to Count for HomePageModel. With fragments F1 and F2 the text becomes "
                    // select Status,CouponCount Count from ( F1 union F2 ) a ".
                    v_union_start += " ) a ";

                    // Supplies @CustomerId for any fragment that refers to it. The assembled text
                    // is only known at run time.
                    result = sqlConnection.Query<HomePageModel>(v_union_start, new { CustomerId = customerModel.Id }).ToList();
                }
            }
            catch (Exception ex)
            {
                // Rethrows to the caller, so result is returned only when the query succeeds.
                throw ex;
            }

            return result;
        }

        /// <summary>
        ///  查询首页数字
        /// </summary>
        public static List<HomePageModel> QueryHomepageCount(CustomerModel customerModel)
        {
            List<HomePageModel> result = new List<HomePageModel>();
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Rejects a null or negative Id before any SQL is built. An Id of 0 passes
                    // this check and is queried as customer 0.
                    if (customerModel.Id == null || customerModel.Id < 0)
                    {
                        throw new Exception("请传入客户ID");
                    }

                    // Two copies of the shipping-method filter are needed because most waybill
                    // branches alias T_SAL_WAYBILL as c, while the fee-joined branches alias it as
                    // a. Both stay empty when no name is given, so {1} and {2} insert nothing.
                    string strCondition = "";
                    string strCondition_waybill = "";

                    if (!string.IsNullOrWhiteSpace(customerModel.ShippingMethodName))
                    {
                        // Substring match on the support-info name, with the name bound as
                        // @ShippingMethodName. A value of "abc" matches any FNAME containing
                        // "abc".
                        strCondition = @" and exists (
                            select 1
                            from T_BD_SUPPORTINFO b
                            where b.FID = c.FSHIPPINGMETHODID
                            and b.FNAME like '%' + @ShippingMethodName + '%'
                        )";

                        strCondition_waybill = @" and exists (
                            select 1
                            from T_BD_SUPPORTINFO b
                            where b.FID = a.FSHIPPINGMETHODID
                            and b.FNAME like '%' + @ShippingMethodName + '%'
                        )";
                    }

                    // Each branch returns exactly one count row, tagged by number. The customer id
                    // goes into the text as {0}, {1} carries the c-alias shipping filter and {2}
                    // the a-alias one. In a UNION the column names come from the first SELECT, so
                    // branches aliased cnt still arrive as count. The parcel rows and rows 12, 16,
                    // 17 and 18 ignore the shipping-method filter. Rows 7 and 9 count joined fee
                    // rows, so a waybill matching several fee rows adds more than one.
                    string v_sql = string.Format(@"SELECT    '2' AS number, '所有包裹' AS status, count(1) AS count
                                FROM      T_SAL_DELIVERYEXPRESS
                                WHERE   FCUSTOMERID={0} and  ISNULL(FEXPRESSCOMPANY,'')<>'自送' and isnull(FIsOrder,'')='' and FStatus in('待入库','已入库') and isnull(FGROUPID,0)=0

                                UNION ALL
                                SELECT   '3' AS number, '待入库' AS status, count(1) AS count
                                FROM      T_SAL_DELIVERYEXPRESS
                                WHERE FCUSTOMERID={0} and  FSTATUS = '待入库' and ISNULL(FISORDER,'')='' and isnull(FGROUPID,0)=0
 
                                UNION ALL
                                SELECT    '4' AS number, '已入库' AS status, count(1) AS count
                                FROM      T_SAL_DELIVERYEXPRESS
                                WHERE  FCUSTOMERID={0} and FSTATUS = '已入库' and ISNULL(FISORDER,'')='' and isnull(FGROUPID,0)=0
                    
                                UNION ALL
                                SELECT   '1' AS number, '未出货运单' AS status, count(1) AS cnt
                                FROM      T_SAL_WAYBILL c
                                WHERE  FCUSTOMERID={0} and   c.FSTATUS <>'已出货'  and isnull(FGROUPID,0)=0 {1}

                                UNION ALL
                                SELECT  '5' AS number, '未到齐' AS status, count(1) AS cnt
                                FROM      T_SAL_WAYBILL c
                                WHERE   FCUSTOMERID={0} and   c.FSTATUS ='未到齐' and isnull(FGROUPID,0)=0 {1}
 
                                UNION ALL
                                SELECT   '6' AS number, '待处理' AS status, count(1) AS cnt
                                FROM      T_SAL_WAYBILL c
                                WHERE  FCUSTOMERID={0} and   c.FSTATUS in ( '已到齐','处理中','待更新运费')  and isnull(FGROUPID,0)=0 {1}
                    
                                 UNION ALL
                                SELECT   '10' AS number, '待测量' AS status, count(1) AS cnt
                                FROM      T_SAL_WAYBILL c
                                WHERE  FCUSTOMERID={0} and   c.FSTATUS ='待测量'  and isnull(FGROUPID,0)=0 {1}

                                UNION ALL
                                SELECT   '7' AS number, '待付款' AS status, count(1) AS cnt
                                FROM    T_SAL_WAYBILL a left join T_SAL_WAYBILL_FEE b on a.FID=b.FWAYBILLID 
                                WHERE  a.FCUSTOMERID={0} and   b.FPaymentStatus ='待付款' and isnull(a.FGROUPID,0)=0 {2}

                                UNION ALL
                                SELECT    '8' AS number, '待出货' AS status, count(1) AS cnt
                                FROM      T_SAL_WAYBILL c
                                WHERE   FCUSTOMERID={0} and  FSTATUS in ('待出货','已扣货','部分出货','待转大包','已转大包') and isnull(FGROUPID,0)=0 {1}

                                UNION ALL
                                SELECT   '9' AS number, '待签收' AS status, count(1) AS cnt
                                FROM      T_SAL_WAYBILL a left join T_SAL_WAYBILL_FEE b on a.FID=b.FWAYBILLID 
                                WHERE   a.FCUSTOMERID={0} and  a.FSTATUS = '已出货' and b.FPAYMENTSTATUS ='已付款' and isnull(a.FGROUPID,0)=0 {2}

                                 UNION ALL
                                SELECT    '10' AS number, '待打包' AS status, count(1) AS cnt
                                FROM      T_SAL_WAYBILL c
                                WHERE   FCUSTOMERID={0} and  FSTATUS in ('未到齐','已到齐','处理中','待出货') and isnull(FGROUPID,0)=0 {1}

                                UNION ALL
                                SELECT    '11' AS number, '已出货' AS status, count(1) AS cnt
                                FROM      T_SAL_WAYBILL c
                                WHERE   FCUSTOMERID={0} and  FSTATUS in ('已出货') and isnull(FGROUPID,0)=0 {1}

                                UNION ALL
                                SELECT   '12' AS number, '已下单' AS status, count(1) AS count
                                FROM      T_SAL_DELIVERYEXPRESS
                                WHERE FCUSTOMERID={0} and  FISORDER='已下单'

                                UNION ALL
                                SELECT    '13' AS number, '所有订单' AS status, count(1) AS cnt
                                FROM      T_SAL_WAYBILL c
                                WHERE   FCUSTOMERID={0} {1}
                                
                                UNION ALL
                                SELECT    '17' AS number, '海运订单' AS status, count(1) AS cnt
                                FROM      T_SAL_WAYBILL c
                                WHERE   FCUSTOMERID={0}
                                and exists (
                                    select 1
                                    from T_BD_SUPPORTINFO b
                                    where b.FID = c.FSHIPPINGMETHODID
                                    and b.FNAME like '%海运%'
                                )

                                UNION ALL
                                SELECT    '18' AS number, '空运订单' AS status, count(1) AS cnt
                                FROM      T_SAL_WAYBILL c
                                WHERE   FCUSTOMERID={0}
                                and exists (
                                    select 1
                                    from T_BD_SUPPORTINFO b
                                    where b.FID = c.FSHIPPINGMETHODID
                                    and b.FNAME like '%空运%'
                                )


                                UNION ALL
                                SELECT    '14' AS number, '已签收' AS status, count(1) AS cnt
                                FROM      T_SAL_WAYBILL c
                                WHERE   FCUSTOMERID={0} and  FSTATUS in ('已签收') {1}

                                UNION ALL
                                SELECT    '15' AS number, '不包括未到齐的待打包' AS status, count(1) AS cnt
                                FROM      T_SAL_WAYBILL c
                                WHERE   FCUSTOMERID={0} and  FSTATUS in ('已到齐','处理中') and isnull(FGROUPID,0)=0 {1}

                                UNION ALL
                                SELECT   '16' AS number, '无品名' AS status, count(1) AS count
                                FROM      T_SAL_DELIVERYEXPRESS
                                WHERE FCUSTOMERID={0} and  FGOODSNAME = '' and ISNULL(FISORDER,'')='' and isnull(FGROUPID,0)=0
                      ", customerModel.Id, strCondition, strCondition_waybill);
                    // Only the shipping-method name is a parameter. When it is blank the parameter
                    // is still passed but no branch refers to it.
                    result = sqlConnection.Query<HomePageModel>(v_sql, new { ShippingMethodName = customerModel.ShippingMethodName }).ToList();

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        ///  查询首页待打包数字
        /// </summary>
        public static List<HomePageModel> QueryHomepageToBePackCount(CustomerModel customerModel)
        {
            List<HomePageModel> result = new List<HomePageModel>();
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The SQL has no customer condition, so both counts cover every matching
                    // waybill. The two rows differ in number, so the plain union keeps both.
                    string v_sql = string.Format(" SELECT   '1' AS number, '待处理' AS status, count(1) AS Count\r\n                    FROM      T_SAL_WAYBILL c\r\n                    WHERE  c.FSTATUS in ( '已到齐','处理中','待更新运费')  and isnull(FGROUPID,0)=0\r\n                     union\r\n                    SELECT   '2' AS number, '待测量' AS status, count(1) AS Count\r\n                    FROM      T_SAL_WAYBILL c\r\n                    WHERE  c.FSTATUS ='待测量'  and isnull(FGROUPID,0)=0            ");
                    result = sqlConnection.Query<HomePageModel>(v_sql).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }


        /// <summary>
        ///  查询首页组件数字
        /// </summary>
        public static List<HomePageModel> QueryHomepageGroupCount(CustomerModel customerModel)
        {
            List<HomePageModel> result = new List<HomePageModel>();
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Reads pre-aggregated rows from a view.
                    string v_sql = string.Format(@"select number,status,count from V_HomePage_GROUPCount");
                    // Unlike QueryHomepageCount, a missing or non-positive Id does not throw. It
                    // drops the filter, so every customer's rows in the view are returned.
                    if (customerModel.Id != null && customerModel.Id > 0)
                    {
                        v_sql += string.Format(" where customerid={0} ",customerModel.Id);
                    }
                    result = sqlConnection.Query<HomePageModel>(v_sql).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// 查询今日统计
        /// </summary>
        public static List<HomePageModel> QueryStatisticsToday(UserSession userSession, long SalerId = 0)
        {
            List<HomePageModel> result = new List<HomePageModel>();
            try
            {
                // Each condition starts from "and 1=1 " so the appended " and ..." pieces always
                // follow a valid predicate. With no filters the text is still valid SQL.
                string sCondition = "and 1=1 ";
                string sCompanyCondition = "and 1=1 ";
                string sWayBillCompanyCondition = "and 1=1 ";

                // AllCompany is placed inside IN (...), so it must already be a SQL list of
                // company values. The customer table's column is FCompany and the other two tables
                // use FCompanyId, hence three variants.
                if (!string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    sCondition += string.Format(" and FCompany in ({0}) ", userSession.AllCompany);
                    sCompanyCondition += string.Format(" and FCompanyId in ({0}) ", userSession.AllCompany);
                    sWayBillCompanyCondition += string.Format(" and FCompanyId in ({0}) ", userSession.AllCompany);
                }

                // The default SalerId of 0 means no saler filter. Customers are matched on their
                // own saler. Parcels match when their customer belongs to that saler or they have
                // no customer. Waybills match on FSalerId or when FSalerId is unset.
                if (SalerId > 0)
                {
                    sCondition += string.Format(" and FSALEERID={0} ", SalerId);
                    sCompanyCondition += string.Format(" and (FCUSTOMERID in (select FId from T_BD_CUSTOMER where FSALEERID={0}) or Isnull(FCUSTOMERID,0)=0) ", SalerId);
                    sWayBillCompanyCondition += string.Format(" and (FSalerId ='{0}' or isnull(FSalerId,0)=0)", SalerId);
                }

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // {0} filters customers, {1} parcels and {2} waybills. datediff(d, x,
                    // getdate())=0 keeps rows dated on the server's current calendar day. In row
                    // 7, convert to int truncates the summed volume: volumes 1.6 and 2.3 sum to
                    // 3.9 and give 3. The outer isnull turns a sum over no rows into 0.
                    string v_sql = string.Format(@" SELECT  '3' AS number, '新客户' AS status,'New customers' AS enStatus, count(1) AS count FROM  T_BD_CUSTOMER 
                                                where   datediff(d,FCREATEDATE,getdate())=0 {0} UNION ALL
                                                SELECT    '1' AS number, '新预报' AS status,'New forecast' AS enStatus, count(1) AS count FROM T_SAL_DELIVERYEXPRESS
                                                WHERE FISFORECAST='1' and datediff(d,FCREATEDATE,getdate())=0 {1} UNION ALL
                                                SELECT '2' AS number, '新入库快递' AS status,'New  express' AS enStatus, count(1) AS count FROM  T_SAL_DELIVERYEXPRESS
                                                WHERE   FSTATUS <> '待入库'  and datediff(d,FSTORAGEDATE,getdate())=0 {1} UNION ALL                                                
                                                SELECT   '4' AS number, '新集运运单' AS status,'New  waybill' AS enStatus, count(1) AS count FROM T_SAL_WAYBILL
                                                WHERE  FORDERTYPE='集运运单'  and datediff(d,FCREATEDATE,getdate())=0 {2} UNION ALL
                                                SELECT    '5' AS number, '新传统运单' AS status,'New Traditional Waybill' AS enStatus, count(1) AS count FROM  T_SAL_WAYBILL
                                                WHERE  FORDERTYPE='传统运单'  and datediff(d,FCREATEDATE,getdate())=0 {2} UNION ALL
                                                SELECT   '6' AS number, '大包待出货' AS status,'Large package to be shipped' AS enStatus, count(1) AS count  FROM  T_SAL_WAYBILL
                                                WHERE   FSTATUS in ('待出货','部分出货') and FSHIPPINGMETHODID=14  and datediff(d,FCREATEDATE,getdate())=0 {2}
                                                UNION ALL
                                                SELECT   '7' AS number, '新海运单方数' AS status,'Number of new sea waybills' AS enStatus, isnull(convert(int,sum(isnull(FVOLUME,0))),0) AS count  FROM  T_SAL_WAYBILL
                                                WHERE    datediff(d,FCREATEDATE,getdate())=0 and exists (select 1 from T_BD_SUPPORTINFO b where b.FID = T_SAL_WAYBILL.FSHIPPINGMETHODID and b.FNAME like '%海运%') {2}", sCondition, sCompanyCondition, sWayBillCompanyCondition);

                    result = sqlConnection.Query<HomePageModel>(v_sql).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        ///  查询数据统计
        /// </summary>
        public static List<DataStatisticsModel> QueryDataStatistics(UserSession userSession)
        {
            List<DataStatisticsModel> result = new List<DataStatisticsModel>();
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Stays empty without a company list, so every {0} in the query inserts
                    // nothing.
                    string sCondition = "";
                    if (!string.IsNullOrWhiteSpace(userSession.AllCompany))
                    {
                        sCondition += string.Format(" and FCOMPANYID in ({0}) ", userSession.AllCompany);
                    }
                    // t1 holds seven one-row parcel counts and t2 seven waybill counts, one per
                    // day from today back six days. They are joined on the date text, style 120
                    // cut to 10 characters (yyyy-mm-dd). Both datediff forms count calendar-day
                    // boundaries, so comparing against getdate() or its date-only text selects the
                    // same day. Sorting the yyyy-mm-dd text orders rows oldest first, ending with
                    // today. datename(weekday) follows the session language set below.
                    string v_sql = string.Format(@"select datename(weekday,t1.fd) as weeknum, t1.fd as daynum,t1.fcnt as ExpressCreateNumber,t2.fcnt as WaybillCreateNumber from 
                        (
                        select CONVERT(varchar(10), getdate(), 120) as fd, count(1) as fcnt from T_SAL_DELIVERYEXPRESS where datediff(d, FCREATEDATE, getdate()) = 0 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -1, getdate()), 120), count(1) from T_SAL_DELIVERYEXPRESS where datediff(d, FCREATEDATE, getdate()) = 1 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -2, getdate()), 120), count(1) from T_SAL_DELIVERYEXPRESS where datediff(d, FCREATEDATE, getdate()) = 2 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -3, getdate()), 120), count(1) from T_SAL_DELIVERYEXPRESS where datediff(d, FCREATEDATE, getdate()) = 3 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -4, getdate()), 120), count(1) from T_SAL_DELIVERYEXPRESS where datediff(d, FCREATEDATE, getdate()) = 4 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -5, getdate()), 120), count(1) from T_SAL_DELIVERYEXPRESS where datediff(d, FCREATEDATE, CONVERT(varchar(10), getdate(), 120)) = 5 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -6, getdate()), 120), count(1) from T_SAL_DELIVERYEXPRESS where datediff(d, FCREATEDATE, CONVERT(varchar(10), getdate(), 120)) = 6 {0} 
                        ) as t1
                        left join
                        (
                        select CONVERT(varchar(10), getdate(), 120) as fd, count(1) as fcnt from T_SAL_WAYBILL where datediff(d, FCREATEDATE, CONVERT(varchar(10), getdate(), 120)) = 0 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -1, getdate()), 120), count(1) from T_SAL_WAYBILL where datediff(d, FCREATEDATE, CONVERT(varchar(10), getdate(), 120)) = 1 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -2, getdate()), 120), count(1) from T_SAL_WAYBILL where datediff(d, FCREATEDATE, CONVERT(varchar(10), getdate(), 120)) = 2 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -3, getdate()), 120), count(1) from T_SAL_WAYBILL where datediff(d, FCREATEDATE, CONVERT(varchar(10), getdate(), 120)) = 3 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -4, getdate()), 120), count(1) from T_SAL_WAYBILL where datediff(d, FCREATEDATE, CONVERT(varchar(10), getdate(), 120)) = 4 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -5, getdate()), 120), count(1) from T_SAL_WAYBILL where datediff(d, FCREATEDATE, CONVERT(varchar(10), getdate(), 120)) = 5 {0} 
                        union all
                        select CONVERT(varchar(10), dateadd(dd, -6, getdate()), 120), count(1) from T_SAL_WAYBILL where datediff(d, FCREATEDATE, CONVERT(varchar(10), getdate(), 120)) = 6 {0} 
                        ) as t2
                        on t1.fd = t2.fd order by t1.fd  ",
                        sCondition);
                    // Only an exact "en" gives English weekday names. Null, blank or any other
                    // value gives Simplified Chinese names.
                    if (!string.IsNullOrWhiteSpace(userSession.LanguageNumber) && userSession.LanguageNumber == "en")
                    {
                        // The set language statement runs in the same batch ahead of the select,
                        // so datename already uses the chosen language.
                        v_sql = "set language N'English';" + v_sql;
                    }
                    else
                    {
                        v_sql = "set language N'简体中文';" + v_sql;
                    }

                    result = sqlConnection.Query<DataStatisticsModel>(v_sql).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        ///  查询统计报表
        /// </summary>
        public static List<StatisticalReportModel> QueryStatisticalReport(UserSession userSession, BaseModel baseModel)
        {
            List<StatisticalReportModel> result = new List<StatisticalReportModel>();
            try
            {
                string[] sBegEndTime;
                // A blank range returns an empty list without opening a connection.
                if (!string.IsNullOrWhiteSpace(baseModel.BegEndDate))
                {
                    // Expects "start - end". If the text lacks " - ", the read of sBegEndTime[1]
                    // below throws inside the try and the exception is rethrown.
                    sBegEndTime = baseModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                }
                else
                {
                    return result;
                }

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // master..spt_values with type 'p' supplies the numbers 0 to 2047, which t1
                    // turns into one row per day from @BegDate through @EndDate. A begin day B and
                    // an end of B+2 gives three rows, and ranges longer than 2048 days are cut.
                    // Each left-joined subquery counts rows per style-23 date text (yyyy-mm-dd).
                    // isnull turns days with no activity into 0. datediff(...,@EndDate)>=0 keeps
                    // the whole end day.
                    string v_sql = @"select Convert(varchar,DT,23) CreateDate,isnull( NewCustomer,0) NewCustomer,isnull( NewForecast,0) NewForecast
                        ,isnull( NewWaybill,0) NewWaybill,isnull(DeliveryWaybill,0) DeliveryWaybill,isnull( NewWarehousingExpress,0) NewWarehousingExpress from 
                        (select DAteadd(d,NUMBER,@BegDate)DT from master..spt_values where type='p' and DAteadd(d,NUMBER,@BegDate)<=@EndDate) t1
                        left join 
                        (SELECT count(1) AS NewCustomer,Convert(varchar,FCreateDate,23) as CreateDate FROM T_BD_CUSTOMER 
                        where datediff(d,FCreateDate,@EndDate)>=0 and FCreateDate >=@BegDate group by Convert(varchar, FCreateDate,23)) t2 on t2.CreateDate=t1.DT 
                        left join 
                        (SELECT count(1) AS NewForecast,Convert(varchar,FCreateDate,23) as CreateDate FROM T_SAL_DELIVERYEXPRESS
                        WHERE FISFORECAST='1'and datediff(d,FCreateDate,@EndDate)>=0 and FCreateDate >=@BegDate group by Convert(varchar,FCreateDate,23) )t3 on t3.CreateDate=t1.DT 
                        left join 
                        (SELECT count(1) AS NewWarehousingExpress ,Convert(varchar, FSTORAGEDATE,23) StorageDate FROM T_SAL_DELIVERYEXPRESS
                        WHERE FSTATUS <> '待入库'and datediff(d,FSTORAGEDATE,@EndDate)>=0 and FSTORAGEDATE >=@BegDate group by Convert(varchar,FSTORAGEDATE,23) ) t4 on t4.StorageDate=t1.DT 
                        left join                                                
                        (SELECT count(1) AS NewWaybill,Convert(varchar, FCreateDate,23) as CreateDate FROM T_SAL_WAYBILL
                        WHERE datediff(d,FCreateDate,@EndDate)>=0 and FCreateDate >=@BegDate group by Convert(varchar,FCreateDate,23)) t5 on t5.CreateDate=t1.DT 
                        left join 
                        (SELECT count(1) AS DeliveryWaybill,Convert(varchar, FDeliveryDate,23) CreateDate FROM  T_SAL_WAYBILL
                        WHERE datediff(d,FDeliveryDate,@EndDate)>=0 and FDeliveryDate >=@BegDate group by Convert(varchar,FDeliveryDate,23)) t6 on t6.CreateDate=t1.DT  ";

                    // Both dates are bound as strings and converted by SQL Server where they are
                    // compared with dates.
                    result = sqlConnection.Query<StatisticalReportModel>(v_sql, new { BegDate = sBegEndTime[0], EndDate = sBegEndTime[1] }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Builds the four-row statistics from DatePeriodSql for each of two "start - end" periods
        /// and unions them. Each row carries its period's text in DatePeriod1 or DatePeriod2, so
        /// callers can tell the two sets apart.
        /// </summary>
        public static List<StatisticsSaleDataModel> QueryStatisticsSaleData(UserSession userSession, StatisticsSaleDataModel statisticsSaleDataModel)
        {
            List<StatisticsSaleDataModel> result = new List<StatisticsSaleDataModel>();

            try
            {
                string sCustomerCondition = "  ";
                string sContainerCondition = " ";
                string sWaybillCondition = " ";

                // Both periods are required. A blank one throws before any connection is opened.
                if (string.IsNullOrWhiteSpace(statisticsSaleDataModel.DatePeriod1) || string.IsNullOrWhiteSpace(statisticsSaleDataModel.DatePeriod2))
                {
                    throw new Exception("请选择日期段");
                }

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    string v_sql = "";
                    DynamicParameters parameters = new DynamicParameters();
                    if (!string.IsNullOrWhiteSpace(statisticsSaleDataModel.DatePeriod1))
                    {
                        // Conditions are reset for each period so that period 2 does not inherit
                        // period 1's date predicates.
                        sCustomerCondition = "  ";
                        sContainerCondition = " ";
                        sWaybillCondition = " ";

                        string[] sDatePeriod1 = statisticsSaleDataModel.DatePeriod1.Split(new string[] { " - " }, StringSplitOptions.None);
                        parameters.Add("BegDate1", sDatePeriod1[0]);
                        parameters.Add("EndDate1", sDatePeriod1[1]);
                        parameters.Add("DatePeriod1", statisticsSaleDataModel.DatePeriod1);
                        // DATEDIFF(dd, x, Beg) <= 0 keeps x on or after the begin day, and
                        // DATEDIFF(dd, x, End) >= 0 keeps x on or before the end day, so both ends
                        // are whole and inclusive. A record on the end day gives 0 and is kept.
                        sCustomerCondition = " and DATEDIFF(dd, a.FCreateDate, @BegDate1) <= 0 and DATEDIFF(dd, a.FCreateDate, @EndDate1) >= 0 ";
                        sContainerCondition = " and DATEDIFF(dd, a.FLOADINGDATE, @BegDate1) <= 0 and DATEDIFF(dd, a.FLOADINGDATE, @EndDate1) >= 0 ";
                        sWaybillCondition = " and DATEDIFF(dd, a.FCreateDate, @BegDate1) <= 0 and DATEDIFF(dd, a.FCreateDate, @EndDate1) >= 0 ";
                        // Becomes the trailing select columns ({3}) of every branch: period-1 rows
                        // carry the raw range text in DatePeriod1 and an empty DatePeriod2.
                        string sDatePeriod = "@DatePeriod1 DatePeriod1, '' DatePeriod2";

                        v_sql += DatePeriodSql(statisticsSaleDataModel.SaleId, sCustomerCondition, sContainerCondition, sWaybillCondition, sDatePeriod);
                    }

                    if (!string.IsNullOrWhiteSpace(statisticsSaleDataModel.DatePeriod2))
                    {
                        sCustomerCondition = "  ";
                        sContainerCondition = " ";
                        sWaybillCondition = " ";

                        string[] sDatePeriod2 = statisticsSaleDataModel.DatePeriod2.Split(new string[] { " - " }, StringSplitOptions.None);
                        parameters.Add("BegDate2", sDatePeriod2[0]);
                        parameters.Add("EndDate2", sDatePeriod2[1]);
                        parameters.Add("DatePeriod2", statisticsSaleDataModel.DatePeriod2);
                        // Appending to the freshly reset " " yields the same predicates as period
                        // 1, bound to the period-2 parameters instead.
                        sCustomerCondition += " and DATEDIFF(dd, a.FCreateDate, @BegDate2) <= 0 and DATEDIFF(dd, a.FCreateDate, @EndDate2) >= 0 ";
                        sContainerCondition += " and DATEDIFF(dd, a.FLOADINGDATE, @BegDate2) <= 0 and DATEDIFF(dd, a.FLOADINGDATE, @EndDate2) >= 0 ";
                        sWaybillCondition += " and DATEDIFF(dd, a.FCreateDate, @BegDate2) <= 0 and DATEDIFF(dd, a.FCreateDate, @EndDate2) >= 0 ";
                        string sDatePeriod = "'' DatePeriod1,  @DatePeriod2 DatePeriod2 ";

                        string v_sql2 = DatePeriodSql(statisticsSaleDataModel.SaleId, sCustomerCondition, sContainerCondition, sWaybillCondition, sDatePeriod);

                        // The plain union keeps rows from both periods, because each side has a
                        // different empty DatePeriod column.
                        if (!string.IsNullOrWhiteSpace(v_sql) && !string.IsNullOrWhiteSpace(v_sql2))
                        {
                            v_sql += " union " + v_sql2;
                        }
                    }



                    // parameters holds all six names, BegDate1/2, EndDate1/2 and DatePeriod1/2,
                    // used by the combined text.
                    result = sqlConnection.Query<StatisticsSaleDataModel>(v_sql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Returns SQL for four one-row statistics: the weight sum of waybills whose shipping
        /// method FNUMBER is 'KY', the container volume sums for cabinet types with FISDEFAULT '1'
        /// and '0', and a count of customers. It only builds text; the caller binds the parameters
        /// the conditions name.
        /// </summary>
        public static string DatePeriodSql(
            long? SaleId,
            string sCustomerCondition,
            string sContainerCondition,
            string sWaybillCondition,
            string sDatePeriod
            )
        {
            string v_sql;

            // The conditions are local string copies, so appending here leaves the caller's
            // variables unchanged. A null or non-positive SaleId adds no saler filter.
            if (SaleId != null && SaleId > 0)
            {
                sCustomerCondition += string.Format(" and a.FSALEERID={0} ", SaleId);
                // Containers have no saler column in this query, so they are filtered through the
                // waybill d joined via T_SAL_CONTAINER_W.
                sContainerCondition += string.Format(" and d.FSALERID={0} ", SaleId);
                sWaybillCondition += string.Format(" and a.FSALERID={0} ", SaleId);
            }


            // {0} holds the waybill conditions, {1} the container ones, {2} the customer ones and
            // {3} the period columns. Each branch aggregates without GROUP BY, so it returns one
            // row even with no matches, and ISNULL turns an empty sum into 0. A container linked
            // to several waybills adds each link row's FVOLUME.
            v_sql = string.Format(@"select '空运' StatisticName,ISNULL( Convert(FLOAT, sum(isnull(FWEIGHT,0))),0) StatisticValue,{3}  From T_SAL_WAYBILL a 
                                                left join T_BD_SUPPORTINFO b on b.FID=a.FSHIPPINGMETHODID where b.FNUMBER='KY' {0}
                                                union 
                                                select '整柜' StatisticName,ISNULL( Convert(FLOAT,sum(isnull(c.FVOLUME,0))),0) StatisticValue,{3}  from T_SAL_CONTAINER a 
                                                left join T_BD_SUPPORTINFO b on b.FID=a.FCABINETTYPE
                                                left join T_SAL_CONTAINER_W c on c.FCONTAINERID=a.FID left join T_SAL_WAYBILL d on d.FID=c.FWAYBILLID
                                                where b.FISDEFAULT='1' {1} 
                                                union 
                                                select '散柜' StatisticName, ISNULL(Convert(FLOAT,sum(isnull(c.FVOLUME,0))),0) StatisticValue ,{3} from T_SAL_CONTAINER a 
                                                left join T_BD_SUPPORTINFO b on b.FID=a.FCABINETTYPE
                                                left join T_SAL_CONTAINER_W c on c.FCONTAINERID=a.FID left join T_SAL_WAYBILL d on d.FID=c.FWAYBILLID
                                                where b.FISDEFAULT='0' {1}
                                                union 
                                                select '新顾客' StatisticName,ISNULL( Convert(FLOAT,count(FID)),0) StatisticValue,{3} from T_BD_CUSTOMER a
                                                where 1=1 {2}", sWaybillCondition, sContainerCondition, sCustomerCondition, sDatePeriod);
            return v_sql;
        }

    }
}
