/*
 * Reads and updates customer data in SQL Server through Dapper: a paged report of outstanding
 * receivables per customer by month and currency, an xlsx export of chosen customers, a bulk
 * update of their WxGroupId, and a paged, filtered customer listing. Both paged queries build
 * WHERE fragments first and then format one SQL template twice. The first pass uses a count
 * projection and no ordering or paging, and fills the ref iCount. Only when that count is above
 * zero does a second pass run with the full columns, ordering and OFFSET/FETCH. The request model
 * is passed as the Dapper parameter object, so each @Name binds to the model property of that
 * name.
 */
using System;
using System.Collections.Generic;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using log4net;
using System.Data.SqlClient;
using Dapper;
using System.Text;
using System.Linq;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 客户帮助类
    /// </summary>
    public partial class CustomerDALHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 查询客户月未销账情况
        /// </summary>
        /// <param name="customerModel"></param>
        /// <param name="userSession"></param>
        /// <param name="iCount"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static List<CustomerUnpaidModel> QueryCustomerUnpaid(CustomerUnpaidModel customerModel, UserSession userSession, ref int iCount)
        {
            // Stays empty and is returned as is when the count query finds no customers.
            List<CustomerUnpaidModel> dataList = new List<CustomerUnpaidModel>();
            // MonthRange must look like "yyyy/MM - yyyy/MM". MonthDateRangeCheck throws on any
            // other shape.
            if (string.IsNullOrWhiteSpace(customerModel.MonthRange))
            {
                throw new Exception("请填入月份区间");
            }
            // Item1 is the first day of the start month and is inclusive. Item2 is the first day
            // of the month after the end month and is exclusive, so a range from month 1 to month
            // 2 of one year gives January 1 up to, but not including, March 1.
            var twoDate = MonthDateRangeCheck(customerModel.MonthRange);
            StringBuilder CustomerSearch = new StringBuilder();
            // The bounds are written into the SQL text with the current culture's DateTime format
            // rather than bound as parameters. Waybills are filtered on their own create date and
            // containers on theirs.
            StringBuilder WaybillSearch = new StringBuilder($@" and sw.FCREATEDATE >= '{twoDate.Item1}' and sw.FCREATEDATE < '{twoDate.Item2}' ");
            StringBuilder ContainerSearch = new StringBuilder($@" and c.FCREATEDATE >= '{twoDate.Item1}' and c.FCREATEDATE < '{twoDate.Item2}' ");
            // A zero or negative id means no filter. @ShippingMethodId and @PortId bind from
            // customerModel at query time.
            if (customerModel.ShippingMethodId > 0)
            {
                WaybillSearch.Append(" and sw.FSHIPPINGMETHODID = @ShippingMethodId ");
                ContainerSearch.Append(" and c.FSHIPPINGMETHODID = @ShippingMethodId ");
            }
            if (customerModel.PortId > 0)
            {
                // The port maps to the waybill's FPORTID but to the container's FENDPORTID.
                WaybillSearch.Append(" and sw.FPORTID = @PortId ");
                ContainerSearch.Append(" and c.FENDPORTID = @PortId ");
            }
            if (customerModel.CustomerId > 0)
            {
                // This fragment lands in the outer WHERE, where alias c is T_BD_CUSTOMER. The CTEs
                // reuse c for T_SAL_CONTAINER.
                CustomerSearch.Append(" and c.FID = @CustomerId ");
            }
            if (customerModel.SalerId > 0)
            {
                CustomerSearch.Append(" and c.FSALEERID = @SalerId ");
            }
            if (userSession != null)
            {
                // AllCompany is inserted verbatim inside IN (...), so it must already be a
                // comma-separated list that SQL accepts as is.
                CustomerSearch.Append($@" and c.FCOMPANY in ({userSession.AllCompany}) ");
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Gives one row per customer with 24 month-by-currency sums plus two totals. Only
                // the month number is kept, so a 13-month range adds the start and end months into
                // the same column. A customer with no outstanding rows still appears: the LEFT
                // JOIN yields NULL columns, every CASE falls to 0, and every sum is 0.
                var selData = @" c.FID    AS CustomerId,
                                   c.FNAME  AS CustomerName,
                                   c.FNUMBER AS CustomerNumber,
                                   SUM(CASE WHEN fw.CreateMonth = 1  AND fw.Currency = 'RM'  THEN fw.UnWriteOffAmount ELSE 0 END) AS JanuaryRMUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 1  AND fw.Currency = 'RMB' THEN fw.UnWriteOffAmount ELSE 0 END) AS JanuaryRMBUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 2  AND fw.Currency = 'RM'  THEN fw.UnWriteOffAmount ELSE 0 END) AS FebruaryRMUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 2  AND fw.Currency = 'RMB' THEN fw.UnWriteOffAmount ELSE 0 END) AS FebruaryRMBUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 3  AND fw.Currency = 'RM'  THEN fw.UnWriteOffAmount ELSE 0 END) AS MarchRMUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 3  AND fw.Currency = 'RMB' THEN fw.UnWriteOffAmount ELSE 0 END) AS MarchRMBUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 4  AND fw.Currency = 'RM'  THEN fw.UnWriteOffAmount ELSE 0 END) AS AprilRMUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 4  AND fw.Currency = 'RMB' THEN fw.UnWriteOffAmount ELSE 0 END) AS AprilRMBUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 5  AND fw.Currency = 'RM'  THEN fw.UnWriteOffAmount ELSE 0 END) AS MayRMUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 5  AND fw.Currency = 'RMB' THEN fw.UnWriteOffAmount ELSE 0 END) AS MayRMBUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 6  AND fw.Currency = 'RM'  THEN fw.UnWriteOffAmount ELSE 0 END) AS JuneRMUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 6  AND fw.Currency = 'RMB' THEN fw.UnWriteOffAmount ELSE 0 END) AS JuneRMBUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 7  AND fw.Currency = 'RM'  THEN fw.UnWriteOffAmount ELSE 0 END) AS JulyRMUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 7  AND fw.Currency = 'RMB' THEN fw.UnWriteOffAmount ELSE 0 END) AS JulyRMBUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 8  AND fw.Currency = 'RM'  THEN fw.UnWriteOffAmount ELSE 0 END) AS AugustRMUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 8  AND fw.Currency = 'RMB' THEN fw.UnWriteOffAmount ELSE 0 END) AS AugustRMBUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 9  AND fw.Currency = 'RM'  THEN fw.UnWriteOffAmount ELSE 0 END) AS SeptemberRMUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 9  AND fw.Currency = 'RMB' THEN fw.UnWriteOffAmount ELSE 0 END) AS SeptemberRMBUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 10 AND fw.Currency = 'RM'  THEN fw.UnWriteOffAmount ELSE 0 END) AS OctoberRMUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 10 AND fw.Currency = 'RMB' THEN fw.UnWriteOffAmount ELSE 0 END) AS OctoberRMBUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 11 AND fw.Currency = 'RM'  THEN fw.UnWriteOffAmount ELSE 0 END) AS NovemberRMUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 11 AND fw.Currency = 'RMB' THEN fw.UnWriteOffAmount ELSE 0 END) AS NovemberRMBUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 12 AND fw.Currency = 'RM'  THEN fw.UnWriteOffAmount ELSE 0 END) AS DecemberRMUnWriteOffAmount,
                                   SUM(CASE WHEN fw.CreateMonth = 12 AND fw.Currency = 'RMB' THEN fw.UnWriteOffAmount ELSE 0 END) AS DecemberRMBUnWriteOffAmount,
                                   SUM(CASE WHEN fw.Currency = 'RM'  THEN fw.UnWriteOffAmount ELSE 0 END) AS TotalRMUnWriteOffAmount,
                                   SUM(CASE WHEN fw.Currency = 'RMB' THEN fw.UnWriteOffAmount ELSE 0 END) AS TotalRMBUnWriteOffAmount ";
                // Placeholders: {0} select list, {1} customer filters, {2} waybill filters, {3}
                // container filters, {4} GROUP BY, {5} ORDER BY, {6} paging. FilteredWaybill takes
                // receivables tied to waybills with a positive outstanding amount. Its month comes
                // from the container's create date when the waybill is in a container, and from
                // the waybill's own date otherwise. FilteredContainer takes receivables tied
                // directly to containers. UNION ALL keeps both sets without removing duplicates.
                var sql = @"
                                WITH FilteredWaybill AS (
                                    SELECT sw.FCUSTOMERID,
                                           currency.FNUMBER                             AS Currency,
                                           SUM(r.FAMOUNT - r.FWRITEOFFAMOUNT)           AS UnWriteOffAmount,
                                           MONTH(ISNULL(c.FCREATEDATE, sw.FCREATEDATE)) AS CreateMonth
                                    FROM T_SAL_WAYBILL sw
                                             LEFT JOIN T_SAL_CONTAINER_W cw ON cw.FWAYBILLID = sw.FID
                                             LEFT JOIN T_SAL_CONTAINER c ON c.FID = cw.FCONTAINERID
                                             INNER JOIN T_AR_RECEIVABLE r ON r.FWAYBILLID = sw.FID AND (r.FAMOUNT - r.FWRITEOFFAMOUNT) > 0
                                             INNER JOIN T_BD_CURRENCY currency ON currency.FID = r.FCURRENCYID
                                    WHERE currency.FNUMBER IN ('RM', 'RMB') {2}
                                    GROUP BY sw.FCUSTOMERID, c.FCREATEDATE, sw.FCREATEDATE, currency.FNUMBER),
                                FilteredContainer AS (
                                    SELECT c.FCUSTOMERID,
                                           currency.FNUMBER                   AS Currency,
                                           SUM(r.FAMOUNT - r.FWRITEOFFAMOUNT) AS UnWriteOffAmount,
                                           MONTH(c.FCREATEDATE)               AS CreateMonth
                                    FROM T_SAL_CONTAINER c
                                             INNER JOIN T_AR_RECEIVABLE r ON r.FCONTAINERID = c.FID AND (r.FAMOUNT - r.FWRITEOFFAMOUNT) > 0
                                             INNER JOIN T_BD_CURRENCY currency ON currency.FID = r.FCURRENCYID
                                    WHERE currency.FNUMBER IN ('RM', 'RMB') {3}
                                    GROUP BY c.FCUSTOMERID, c.FCREATEDATE, currency.FNUMBER),
                                Combined AS (
                                    SELECT FCUSTOMERID, Currency, UnWriteOffAmount, CreateMonth FROM FilteredWaybill
                                    UNION ALL
                                    SELECT FCUSTOMERID, Currency, UnWriteOffAmount, CreateMonth FROM FilteredContainer)
                                SELECT {0}
                                FROM T_BD_CUSTOMER c
                                LEFT JOIN Combined fw ON fw.FCUSTOMERID = c.FID
                                WHERE 1=1
                                {1}
                                {4}
                                {5}
                                {6} ";
                // Grouping on the customer key and its name and number collapses the CTE rows into
                // one row per customer.
                var selGroup = @"GROUP BY c.FID, c.FNUMBER, c.FNAME";
                var selOrder = @"ORDER BY TotalRMUnWriteOffAmount DESC, TotalRMBUnWriteOffAmount DESC";
                // The page is 1-based: page 3 with limit 20 gives OFFSET 40 ROWS FETCH NEXT 20.
                var selLimit = $@" OFFSET {customerModel.limit * (customerModel.page - 1)} ROWS FETCH NEXT {customerModel.limit} ROWS ONLY ";
                // With group, order and paging left empty, COUNT(DISTINCT c.FID) returns one row
                // with the number of matching customers, including those with nothing outstanding.
                var countSql = string.Format(sql, " COUNT(DISTINCT c.FID) ", CustomerSearch, WaybillSearch, ContainerSearch, "", "", "");
                iCount = conn.QueryFirst<int>(countSql, customerModel);
                if (iCount > 0)
                {
                    // Uses the same filter fragments as the count, so iCount and the paged rows
                    // describe the same set.
                    var dataSql = string.Format(sql, selData, CustomerSearch, WaybillSearch, ContainerSearch, selGroup, selOrder, selLimit);
                    dataList = conn.Query<CustomerUnpaidModel>(dataSql, customerModel).ToList();
                }
            }
            return dataList;
        }

        /// <summary>
        /// 校验月份日期
        /// </summary>
        /// <param name="dateRange">2019/01 - 2020/01</param>
        /// <param name="isAdjustDate">是否调整日期</param>
        /// <returns>
        /// 调整dateRange范围
        /// 开始日期 ：开始月份的 1号 到月底最后一天
        /// 结束日期 ：将结束月份的日期增加一个月, 落在那个月亦是到月底最后一天
        /// 示例：2019/01 - 2019/02 开始日期：1月1日, 结束日期3月1日(代表落点在2月的1日到月底最后一日)
        /// </returns>
        private static Tuple<DateTime, DateTime> MonthDateRangeCheck(string dateRange, bool isAdjustDate = true)
        {
            // The separator must be exactly space-hyphen-space. "2019/01-2019/02" splits into one
            // part and throws.
            string[] parts = dateRange.Split(new[] { " - " }, StringSplitOptions.None);
            // Any number of parts other than two is rejected, including the three parts from a
            // value with two separators.
            if (parts.Length != 2)
            {
                throw new Exception("日期格式不正确");
            }
            // 尝试解析第一个日期
            if (!DateTime.TryParseExact(parts[0], "yyyy/MM", null, System.Globalization.DateTimeStyles.None, out var startDate))
            {
                // The format is "yyyy/MM" with a null provider, so the current culture is used. In
                // a .NET custom format, "/" matches that culture's date separator. The parsed
                // value is day 1 at midnight.
                throw new Exception("第一个日期解析失败");
            }
            // 尝试解析第二个日期
            if (!DateTime.TryParseExact(parts[1], "yyyy/MM", null, System.Globalization.DateTimeStyles.None, out var endDate))
            {
                throw new Exception("第二个日期解析失败");
            }
            // 检查开始日期是否比结束日期晚
            if (startDate > endDate)
            {
                // Equal start and end months pass and cover one whole month.
                throw new Exception("日期区间不正确");
            }
            // 计算两个日期之间的月份差值
            var monthsDifference = Math.Abs((endDate.Year - startDate.Year) * 12 + endDate.Month - startDate.Month);
            // 检查月份差值是否超过12个月
            if (monthsDifference > 12)
            {
                // Month 1 of one year to month 1 of the next gives a difference of 12, which
                // passes and spans 13 calendar months. Month 1 to month 2 of the next year gives
                // 13, which throws.
                throw new Exception($"月份区间不得大于12个月，差值{monthsDifference}");
            }
            // With isAdjustDate false, the parsed first-of-month values are returned, so the end
            // stays at the start of the end month instead of moving past it.
            if (isAdjustDate)
            {
                // 调整开始日期为当月的开始
                startDate = new DateTime(startDate.Year, startDate.Month, 1);
                // 将结束日期的月份增加1，并设置为下个月的1号
                endDate = endDate.AddMonths(1);
                // December rolls to January of the next year through AddMonths. Resetting the day
                // keeps the bound on the 1st.
                endDate = new DateTime(endDate.Year, endDate.Month, 1);
            }
            return new Tuple<DateTime, DateTime>(startDate, endDate);
        }

        /// <summary>
        /// 客户导出
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static string CustomerExport(UserSession userSession, V_CustomerModel model)
        {
            string result = "";
            try
            {
                // At least one id is required. An empty selection throws before any database work.
                if (model.Ids == null || model.Ids.Count == 0)
                {
                    throw new Exception("请选择要导出的客户信息");
                }
                List<V_CustomerModel> list = new List<V_CustomerModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Dapper expands the Ids list in "IN @Ids" into one parameter per element.
                    // Unlike the listing query, CountryName comes from a join on T_BD_SUPPORTINFO.
                    var sql = @"select CorporateName,CustServiceId,CustServiceName,IsShowImg,Code,CustomerId,Country,Id,Number,Name,Tel,Address,WeiXinNO
                    ,ImageUrl,CurrencyId,CurrencyName,SysMBOL,SaleerId,SaleerName,Remarks,AdditionCoefficient,Email,SchemeId,SchemeName,SupplierRemarks
                    ,CompanyName,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,IsLock,Consignees
                    ,Company,WeightRebate,VolumeRebate,Token ,AcquisitionChannels,IsDirectShip
                    ,OnlineCustomer ,Referrer,ReturnId ,ReturnName,AREACODE ,LineOpenId,TikTokOpenId,ThirdpartySsoType,MemberNumber,KOL
                    ,ShortCompanyName,身份证号,公司营业执照,账期
                    ,IsAgent ,OtherExchangeRMBRate,RMBExchangeOtherRate,ISSHOWVLOUNM,REFERENCEPROGRAMME,FORREFERRERDISCOUNT,IsTax,CompanyInfo
                    , FSTAR as Star, TotalVolPrice, VolUnitPrice, WeightPrice,MgVolUnitPrice
                    ,CustomerTag,DecimalPlace,IsHandleInvoice,IsHandleDO,WxGroupId,Country.FNAME as CountryName
                    from V_BD_Customer a
                    left join T_BD_SUPPORTINFO country on country.FID = a.Country
                    where  a.Id IN @Ids  order by Id desc;";
                    list = conn.Query<V_CustomerModel>(sql, model).ToList();
                }
                // Ids that match no row in V_BD_Customer are dropped without notice, and if none
                // match at all the export stops here.
                if (list.Count < 1)
                {
                    throw new Exception("没有客户可以导出！");
                }
                // The name carries a timestamp down to the second, so two exports in the same
                // second get the same file name.
                result = "Customer" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                var filePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                // The output folder and the template file both sit under the configured root and
                // are joined with backslashes.
                var exportPath = $@"{filePath}\{ExportFilePath.ExportPath}";
                string msg = "";
                var sourceXlsPath = $@"{filePath}\{ExportFilePath.ExportCustomer}";
                // ExcelHeper fills the template at sourceXlsPath with the rows and writes the
                // result to the export folder under the generated name.
                msg = ExcelHeper.CustomerExport(userSession, sourceXlsPath, $@"{exportPath}\{result}", list);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Only the file name is returned. The caller has to pair it with the export folder to
            // locate the file.
            return result;
        }

        /// <summary>
        /// 客户修改群推送人
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static bool ModifyCustomerWxGroup(V_CustomerModel model)
        {
            // Ids names the customers to update. An empty or null list throws.
            if (model.Ids == null || model.Ids.Count == 0)
            {
                throw new Exception("请选择要修改的客户");
            }
            // WxGroupId is nullable and has to be a positive id.
            if (model.WxGroupId == null || model.WxGroupId <= 0)
            {
                throw new Exception("请选择要推送的联系人");
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Dapper expands @Ids into a parameter list, so every selected customer gets the
                // same FWXGROUPID in one statement.
                var sql = $@"update T_BD_CUSTOMER set FWXGROUPID = @WxGroupId where FID IN @Ids";
                int result = conn.Execute(sql, model);
                // True when at least one row changed. Ids with no matching customer do not cause a
                // failure.
                return result > 0;
            }
        }

        /// <summary>
        /// Returns one page of rows from V_BD_Customer and sets iCount to the total matching rows.
        /// It clears Name, CreateDate, Number, CompanyId and IsBindWxGroup on the caller's model,
        /// so that object comes back changed.
        /// </summary>
        public static List<V_CustomerModel> QueryCustomerV2(V_CustomerModel customerModel, UserSession userSession, ref int iCount)
        {
            List<V_CustomerModel> list = new List<V_CustomerModel>();
            try
            {
                // These four values move into locals and are nulled on the model, so they are
                // applied only through the hand-built conditions below and not through the model.
                string name = "";
                if (!string.IsNullOrWhiteSpace(customerModel.Name))
                {
                    name = customerModel.Name;
                    customerModel.Name = null;
                }
                string createDate = "";
                if (!string.IsNullOrWhiteSpace(customerModel.CreateDate))
                {
                    createDate = customerModel.CreateDate;
                    customerModel.CreateDate = null;
                }
                string number = "";
                if (!string.IsNullOrWhiteSpace(customerModel.Number))
                {
                    number = customerModel.Number;
                    customerModel.Number = null;
                }
                string companyId = "";
                if (!string.IsNullOrWhiteSpace(customerModel.CompanyId))
                {
                    companyId = customerModel.CompanyId;
                    customerModel.CompanyId = null;
                }

                // Starts from a condition that always holds, so each later filter can simply
                // append " and ...".
                string sql_where = " 1=1 ";
                // 客户微信群绑定筛选条件
                if (customerModel.IsBindWxGroup != null)
                {
                    // 0 asks for customers without a bound group. Any other non-null value asks
                    // for customers with one.
                    if (customerModel.IsBindWxGroup == 0)
                    {
                        sql_where += $" and WxGroupId is null ";
                    }
                    else
                    {
                        sql_where += $" and WxGroupId is not null ";
                    }
                    // 置空 防止后边命中关键词
                    customerModel.IsBindWxGroup = null;
                }

                // The returned PKField and QueryField decide the generic filter applied just
                // below.
                var search = CommonFunctionHelper.GetSearchFormate(customerModel);
                if (!string.IsNullOrWhiteSpace(number))
                {
                    // Numbers can be split by an ASCII or a full-width comma, and quotes are
                    // doubled. For example, "A01,B02，C03" becomes number in('A01','B02','C03').
                    number = number.Replace("'", "''").Replace(",", "','").Replace("，", "','");
                    sql_where = sql_where + " and number in('" + number + "') ";
                }
                // When PKField is set, only the @Id match is applied, bound from the model's Id,
                // and QueryField is ignored.
                if (!string.IsNullOrWhiteSpace(search.PKField))
                {
                    sql_where = sql_where + " and Id=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(search.QueryField))
                {
                    sql_where = sql_where + $" and {search.QueryField}";
                }
                //供应商/客户设置增加关键词筛选
                if (!string.IsNullOrWhiteSpace(customerModel.Keywords))
                {
                    // The model is the parameter object for both queries, so the %-wrapped value
                    // is what a @Keywords in the appended condition receives. The condition itself
                    // is added to sql_where through the ref argument.
                    customerModel.Keywords = $"%{customerModel.Keywords}%";
                    string keywordsSearch = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryCustomer, ref sql_where);
                }
                if (!string.IsNullOrWhiteSpace(createDate))
                {
                    var safeCreateDate = createDate.Replace("'", "''");
                    // Both DATEDIFF checks together require a day difference of exactly 0, so this
                    // matches rows created on that calendar day at any time.
                    sql_where = sql_where + $" and DATEDIFF(dd,CreateDate,'{safeCreateDate}')<=0 and DATEDIFF(dd,CreateDate,'{safeCreateDate}')>=0 ";
                }
                if (!string.IsNullOrWhiteSpace(name))
                {
                    // A substring match: the name may appear anywhere, and quotes in it are
                    // doubled.
                    sql_where = sql_where + $" and Name like '%{name.Replace("'", "''")}%'";
                }
                if (userSession != null)
                {
                    // Here each AllCompany item is quoted, so "1,2" becomes ('1','2').
                    // QueryCustomerUnpaid inserts the same value without quotes.
                    sql_where = sql_where + $" and Company in ('{userSession.AllCompany.Replace(",", "','")}') ";
                }
                if (!string.IsNullOrWhiteSpace(companyId))
                {
                    // This is ANDed with the session's company list, so only companies in both
                    // lists remain.
                    sql_where = sql_where + $" and Company in ('{companyId.Replace("'", "''").Replace(",", "','")}')";
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // CustomerType.CustFile fills the Type filter of the image subquery. That
                    // subquery takes the first matching file row, with no ordering to choose among
                    // several. IsIntegral is read from T_Bd_Customer by the view's Id.
                    var selField = string.Format(@"CorporateName,CustServiceId,CustServiceName,IsShowImg,Code,CustomerId,Country,Id,Number,Name,Tel,Address,WeiXinNO
                    ,ImageUrl,CurrencyId,CurrencyName,SysMBOL,SaleerId,SaleerName,Remarks,AdditionCoefficient,Email,SchemeId,SchemeName,SupplierRemarks
                    ,CompanyName,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,IsLock,Consignees
                    ,Company,WeightRebate,VolumeRebate,Token ,AcquisitionChannels,IsDirectShip
                    ,OnlineCustomer ,Referrer,ReturnId ,ReturnName,AREACODE ,LineOpenId,TikTokOpenId,ThirdpartySsoType,MemberNumber,KOL
                    ,ShortCompanyName,身份证号,公司营业执照,账期
                    ,IsAgent ,OtherExchangeRMBRate,RMBExchangeOtherRate,ISSHOWVLOUNM,REFERENCEPROGRAMME,FORREFERRERDISCOUNT,IsTax,CompanyInfo
                    , FSTAR as Star, TotalVolPrice, VolUnitPrice, WeightPrice,MgVolUnitPrice
                    ,(select top 1 b.FILEURL as ImageUri from T_BD_FILE b where  FORTABLE='T_BD_Customer' and Type = '{0}' and a.Id=b.TABLEDATAID ) as PicUrl
                    ,CustomerTag,DecimalPlace,IsHandleInvoice,IsHandleDO,WxGroupId,wxgroup.FNAME as WxGroupName
                    ,(select FIsIntegral  from T_Bd_Customer where FID=Id) IsIntegral ", CustomerType.CustFile);
                    // Newest Id first, with 1-based pages: page 2 with limit 50 skips 50 rows.
                    var selOrder = $"order by Id desc OFFSET {customerModel.limit * (customerModel.page - 1)} ROWS FETCH NEXT {customerModel.limit} ROWS ONLY ";
                    var sql = @"select {0}
                    from V_BD_Customer a
                    LEFT JOIN dbo.T_BD_SUPPORTINFO wxgroup on wxgroup.FID =a.WxGroupId 
                    where  {1} {2} ";
                    // {2} is left empty, so the count has no ORDER BY or OFFSET.
                    // QueryFirstOrDefault gives 0 if no row comes back.
                    var countsql = string.Format(sql, "count(1)", sql_where, "");
                    iCount = conn.QueryFirstOrDefault<int>(countsql, customerModel);
                    if (iCount > 0)
                    {
                        // Uses the same sql_where and parameter model as the count, so the page
                        // lies inside the counted set.
                        var selsql = string.Format(sql, selField, sql_where, selOrder);
                        list = conn.Query<V_CustomerModel>(selsql, customerModel).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // An empty list is returned when the count is zero.
            return list;
        }
    }
}
