/*
 * Provides the customer data-access operations: a paged customer report, bulk enable/disable,
 * adding, changing, deleting and listing delivery addresses, and two ways of removing a customer.
 * Each method opens its own SqlConnection from ConfigHelper, builds SQL text, and lets Dapper bind
 * the named parameters from the model it was given. The report and address query first adjust some
 * model properties, then ask CommonFunctionHelper.GetSearchFormate to turn the model into WHERE
 * fragments. Address writes are mapped onto a ShippingMarksModel and passed to WayBillDALHelper.
 * Deletion and logout refuse customers that still have dependent records, then write an operation
 * log entry.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Policy;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Dapper;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 客户操作类
    /// </summary>
    public partial class CustomerDALHelper
    {
        /// <summary>
        /// 客户报表
        /// </summary>
        /// <param name="customerModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<CustomerReportModel> QueryCustomerReport(CustomerModel customerModel, UserSession userSession, ref int iCount)
        {
            // Starts empty and is replaced by the query result on success; any exception is
            // rethrown, so an empty list means no rows matched.
            List<CustomerReportModel> customerReportList = new List<CustomerReportModel>();
            try
            {
                // IsTax is used here as a switch, not a filter: "是" selects the full column set
                // with amounts, and any other non-blank value or blank selects the reduced set
                // with '-' placeholders.
                var isAgent = false;
                if (!string.IsNullOrWhiteSpace(customerModel.IsTax))
                {
                    isAgent = customerModel.IsTax == "是";
                    // Cleared so GetSearchFormate does not turn IsTax into a WHERE condition on a
                    // column the view is queried by.
                    customerModel.IsTax = null;
                }
                #region 查询条件
                //客户ID
                if (customerModel.CustomerId != null)
                {
                    // The string CustomerId is moved into the numeric Id, which the query binds as
                    // @Id, and cleared so it does not also become a search field of its own.
                    customerModel.Id = StringHelper.ToLong(customerModel.CustomerId);
                    customerModel.CustomerId = null;
                }

                // A neutral first condition, so every later condition can be appended as " and
                // ..." without checking whether it is the first.
                string strWhere = " 1=1 ";

                // Must run after the IsTax and CustomerId changes above, because it reads the
                // model's properties as they are at this point.
                SearchFormateModel search = CommonFunctionHelper.GetSearchFormate(customerModel); //获取查询条件
                if (!string.IsNullOrWhiteSpace(search.PKField))
                {
                    // Only the text "Id=@Id" is added; the value is bound later from
                    // customerModel.Id when the model is passed to Dapper. Unlike
                    // QueryCustomerAddress, this does not stop QueryField from being added as
                    // well.
                    strWhere += string.Format(" and Id=@Id");
                }
                // QueryField is appended as it is; any parameters it names must match
                // customerModel properties, because the same model is the parameter object at
                // execution.
                if (!string.IsNullOrWhiteSpace(search.QueryField))
                    strWhere = strWhere + " and " + search.QueryField;
                
                // Limits rows to the session's companies: AllCompany "A,B" becomes " and Company
                // in ('A','B') ". With no session, no company restriction is applied.
                if (userSession != null)
                {
                    strWhere += string.Format(" and Company in ('{0}') ", userSession.AllCompany.Replace(",","','"));
                }
                #endregion
                using (SqlConnection ctx = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Full column list, used when isAgent is true. Each customer row runs
                    // correlated subqueries: first and last waybill dates, days since each
                    // (FirstOrderDuration counts from the earliest, LastOrderDuration from the
                    // latest), total fee amount over waybills in the shipped status only, summed
                    // volume, waybill count, and parcels whose status is the in-warehouse literal
                    // and which have no row in T_SAL_WAYBILL_E (the LEFT JOIN with FWAYBILLID IS
                    // NULL), as well as referral, rebate and balance figures.
                    var sql = $@"Id,
                                                        Name,
                                                        Code,
                                                        CountryName,
                                                        CreateDate,
                                                        FSTAR,
                                                        Remarks,
                                                        ( SELECT TOP 1 FCREATEDATE FROM T_SAL_WAYBILL WHERE FCUSTOMERID = a.Id ORDER BY FCREATEDATE ) AS FirstOrderDate,
                                                        ( SELECT TOP 1 FCREATEDATE FROM T_SAL_WAYBILL WHERE FCUSTOMERID = a.Id ORDER BY FCREATEDATE DESC ) AS LastOrderDate,
                                                        ( SELECT TOP 1 DATEDIFF( DAY, FCREATEDATE, GETDATE( ) ) FROM T_SAL_WAYBILL WHERE FCUSTOMERID = a.Id ORDER BY FCREATEDATE ) AS FirstOrderDuration,--合作时长
                                                        ( SELECT TOP 1 DATEDIFF( DAY, FCREATEDATE, GETDATE( ) ) FROM T_SAL_WAYBILL WHERE FCUSTOMERID = a.Id ORDER BY FCREATEDATE DESC ) AS LastOrderDuration,--多久没寄
                                                        (
                                                        SELECT SUM
                                                          ( swf.FTOTALAMOUNT ) 
                                                        FROM
                                                          T_SAL_WAYBILL_FEE swf
                                                          INNER JOIN T_SAL_WAYBILL sw ON sw.fid= swf.FWAYBILLID 
                                                        WHERE
                                                          sw.FCUSTOMERID = a.Id 
                                                          AND sw.FSTATUS= '已出货' 
                                                        ) AS TotalConsume,--消费总额
                                                         (
                                                        SELECT SUM(sw.FVOLUME) 
                                                        FROM
                                                          T_SAL_WAYBILL sw 
                                                        WHERE
                                                          sw.FCUSTOMERID = a.Id 
                                                        ) AS TotalVolume,--总方数(下单)
                                                        
                                                        ( SELECT COUNT ( 1 ) FROM T_SAL_WAYBILL WHERE FCUSTOMERID = a.Id ) AS OrderCount,--寄件次数,
                                                        (
                                                        SELECT COUNT
                                                          ( 1 ) 
                                                        FROM
                                                          T_SAL_DELIVERYEXPRESS sde
                                                          LEFT JOIN T_SAL_WAYBILL_E swe ON swe.FEXPRESSID = sde.fid 
                                                        WHERE
                                                          sde.fcustomerid= a.Id 
                                                          AND swe.FWAYBILLID IS NULL 
                                                          AND sde.fstatus = '已入库' 
                                                        ) AS ExpressInWarehouse,--在仓包裹
                                                        ( '(' + CAST ( CustomerId AS VARCHAR ) + ')' + Referrer ) AS ReferrerName,--推荐人
                                                        ( SELECT COUNT ( 1 ) FROM V_BD_Customer WHERE customerid = a.Id ) AS ReferrCount,--推荐客户数
                                                        (
                                                        SELECT CAST
                                                          ( SUM ( Amount ) AS DECIMAL ( 18, 2 ) ) 
                                                        FROM
                                                          V_AR_Receipt tb1
                                                          LEFT JOIN T_BD_CUSTOMER tb2 ON tb1.CustomerId= tb2.FId 
                                                        WHERE
                                                          1 = 1 
                                                          AND CancelStatus = '0' 
                                                          AND AuditStatus = '1' 
                                                          AND isnull( tb2.FISAGENT, '否' ) = '否' 
                                                          AND ( RechargeMethodNumber = 'FLCZ' ) 
                                                          AND NOT ( isnull( SerialNumber, '' ) <> '' AND isnull( auditStatus, 0 ) = 0 ) 
                                                          AND CustomerId = a.Id 
                                                        ) AS FLAmount,--返利金额
                                                        (
                                                        SELECT
                                                          ISNULL(
                                                            (
                                                            SELECT SUM
                                                              ( re.FAMOUNT ) 
                                                            FROM
                                                              T_AR_RECEIPT re 
                                                            WHERE
                                                              re.FCUSTOMERID= t2.ID 
                                                              AND re.FCURRENCYID= t2.CURRENCYID 
                                                              AND re.FCANCELSTATUS= 0 
                                                              AND re.FAUDITSTATUS= 1 
                                                            ),
                                                            0 
                                                            ) - ISNULL(
                                                            (
                                                            SELECT SUM
                                                              ( wc.FWRITEOFFAMOUNT ) 
                                                            FROM
                                                              T_AR_WRITEOFFRECORDS wc 
                                                            WHERE
                                                              wc.FCUSTOMERID= t2.ID 
                                                              AND wc.FCURRENCYID= t2.CURRENCYID 
                                                              AND isnull( wc.FDISABLESTATUS, 0 ) = 0 
                                                            ),
                                                            0 
                                                          ) 
                                                        FROM
                                                          V_BD_CUSTOMER t2 
                                                        WHERE
                                                          t2.ID= a.Id 
                                                        ) AS BalanceAmount,--账户余额
                                                        SaleerName ";
                    // Reduced column list for the non-agent case. The aliases are the same as in
                    // the full list, so the outer SELECT in baseSql works with either; consume,
                    // volume, in-warehouse parcels, rebate and balance come back as the literal
                    // '-', while dates, durations, order count and referral data are still
                    // computed.
                    if (!isAgent)
                    {
                        sql = $@"Id,
                                                    Name,
                                                    Code,
                                                    CountryName,
                                                    CreateDate,
                                                    FSTAR,  Remarks,
                                                    ( SELECT TOP 1 FCREATEDATE FROM T_SAL_WAYBILL WHERE FCUSTOMERID = a.Id ORDER BY FCREATEDATE ) AS FirstOrderDate,
                                                    ( SELECT TOP 1 FCREATEDATE FROM T_SAL_WAYBILL WHERE FCUSTOMERID = a.Id ORDER BY FCREATEDATE DESC ) AS LastOrderDate,
                                                    ( SELECT TOP 1 DATEDIFF( DAY, FCREATEDATE, GETDATE( ) ) FROM T_SAL_WAYBILL WHERE FCUSTOMERID = a.Id ORDER BY FCREATEDATE ) AS FirstOrderDuration,--合作时长
                                                    ( SELECT TOP 1 DATEDIFF( DAY, FCREATEDATE, GETDATE( ) ) FROM T_SAL_WAYBILL WHERE FCUSTOMERID = a.Id ORDER BY FCREATEDATE DESC ) AS LastOrderDuration,--多久没寄
                                                    (
                                                    '-'
                                                    ) AS TotalConsume,--消费总额
(
                                                    '-'
                                                    ) AS TotalVolume,--下单总体积
                                                    ( SELECT COUNT ( 1 ) FROM T_SAL_WAYBILL WHERE FCUSTOMERID = a.Id ) AS OrderCount,--寄件次数,
                                                    (
                                                    '-'
                                                    ) AS ExpressInWarehouse,--在仓包裹
                                                    ( '(' + CAST ( CustomerId AS VARCHAR ) + ')' + Referrer ) AS ReferrerName,--推荐人
                                                    ( SELECT COUNT ( 1 ) FROM V_BD_Customer WHERE customerid = a.Id ) AS ReferrCount,--推荐客户数
                                                    (
                                                    '-'
                                                    ) AS FLAmount,--返利金额
                                                    (
                                                    '-'
                                                    ) AS BalanceAmount,--账户余额
                                                    SaleerName  ";
                    }
                    // Wraps the chosen column list in an outer SELECT that adds SendingFrequency =
                    // OrderCount / (months from first to last order + 1), rounded to one decimal.
                    // Example: 12 orders with the first in January and the last in June gives
                    // DATEDIFF 5, plus 1 is 6, so 2.0. With no orders both dates fall back to
                    // GETDATE(), giving 0/1 = 0. The +1 keeps the divisor at least 1. Rows are
                    // ordered by Id descending.
                    var baseSql = $@"SELECT
                                                      Id,
                                                      Name,
                                                      Code,
                                                      CountryName,
                                                      CreateDate,
                                                      FSTAR,Remarks,
                                                      FirstOrderDuration,
                                                      LastOrderDuration,
                                                      TotalConsume,
                                                        TotalVolume,
                                                      OrderCount,
                                                       ROUND(
                                                       CAST(OrderCount AS float) / 
                                                       CAST((DATEDIFF( MONTH, ISNULL( FirstOrderDate, GETDATE( ) ), ISNULL( LastOrderDate, GETDATE( ) ) ) + 1) AS float),
                                                       1
                                                      ) AS SendingFrequency,--寄件频率
                                                      ExpressInWarehouse,
                                                      ReferrerName,
                                                      ReferrCount,
                                                      FLAmount,
                                                      BalanceAmount,
                                                      SaleerName 
                                                    FROM 
                                                      (
                                                      SELECT
                                                        {sql}
                                                      FROM
                                                        V_BD_Customer a 
                                                      WHERE
                                                        {strWhere} 
                                                      ) AS a 
                                                    ORDER BY
                                                      Id DESC;";
                    // MakeSqlPage rewrites the SQL for paging, using customerModel and the open
                    // connection, and sets iCount through the ref parameter; the returned text is
                    // what actually runs.
                    baseSql = SqlHelper.MakeSqlPage(baseSql, customerModel, ctx, ref iCount, "", "");
                    // customerModel is the parameter object, so @Id and any parameters inside
                    // QueryField are bound from its properties.
                    customerReportList = ctx.Query<CustomerReportModel>(baseSql, customerModel).ToList();
                }
            }
            catch (Exception ex)
            {

                // Exceptions are not handled here; the caller receives them.
                throw ex;
            }
            return customerReportList;

        }

        /// <summary>
        /// 禁用启用客户
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenCustomer(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool flag = false;
            try
            {
                // Refuses a null model or an empty Id list before any database work, so an update
                // never runs without a FID filter.
                if (forbiddenModel == null || forbiddenModel.IdCollection.Count == 0)
                    throw new Exception("Id不允许为空！");
                using (SqlConnection ctx = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The requested status is written to both FFORBIDSTATUS and FISLOCK, so
                    // disabling also locks the customer. The session user is recorded as both
                    // forbidder and modifier. Dapper expands "in @Ids" into one parameter per
                    // element of IdCollection.
                    var sql = $@"Update T_BD_CUSTOMER set FFORBIDSTATUS=@ForbidStatus ,FISLOCK=@ForbidStatus
                                                                ,FFORBIDDERID=@ForbidderId,FFORBIDDATE=getdate()
                                                                ,FMODIFIERID=@ForbidderId,FMODIFYDATE=getdate()
                                                                where  FID in @Ids;";


                    // userSession is dereferenced here, so callers must pass a non-null session.
                    var iResult = ctx.Execute(sql, new { ForbidderId = userSession.UserId, ForbidStatus = forbiddenModel.Status, Ids = forbiddenModel.IdCollection });
                    // True when at least one row was updated, so ids that match nothing are
                    // ignored as long as one does match.
                    flag = iResult > 0 ? true : false;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }

        /// <summary>
        /// 新增客户地址
        /// </summary>
        /// <param name="customerAddressModel"></param>
        /// <returns></returns>
        public static bool AddCustomerAddress(MIROVIA.Services.LY.Model.CustomerAddressModel customerAddressModel)
        {
            bool flag = false;
            try
            {
                // The result is used only to reject a null result; the insert itself is carried
                // out by WayBillDALHelper.AddShippingMarks.
                SearchFormateModel search = CommonFunctionHelper.GetSearchFormate(customerAddressModel); //获取更新条件 
                if (search == null)
                    throw new Exception("插入内容不能为空！");

                var shipping = new ShippingMarksModel();
                // With no Number of its own, the address takes the customer's number. This writes
                // back into the caller's model.
                if (String.IsNullOrEmpty(customerAddressModel.Number))
                {
                    customerAddressModel.Number = customerAddressModel.CustomerNumber;
                }
                // Copies the address fields onto the shipping-marks model under their ShipTo
                // names. Unlike the modify path, this one also carries CustomerId, Tag and
                // SELFPICKUPPOINTID.
                shipping.Number = customerAddressModel.Number;
                shipping.CustomerId = customerAddressModel.CustomerId;
                shipping.ShipToAddr = customerAddressModel.Address;
                shipping.ShipToState = customerAddressModel.State;
                shipping.ShipToCity = customerAddressModel.City;
                shipping.ShipToArea = customerAddressModel.Area;
                shipping.ShipToContact = customerAddressModel.Contact;
                shipping.ShipToCountry = customerAddressModel.CountryId;
                shipping.ShipToEmail = customerAddressModel.Email;
                shipping.ShipToPostCode = customerAddressModel.PostCode;
                shipping.ShipToTel = customerAddressModel.Phone;
                shipping.IsDefault = customerAddressModel.IsDefault;
                shipping.Ticket = customerAddressModel.Ticket;
                shipping.ReceveCompany = customerAddressModel.ReceveCompany;
                shipping.type = customerAddressModel.type;
                shipping.Street = customerAddressModel.Street;
                shipping.Tag = customerAddressModel.Tag;
                shipping.SELFPICKUPPOINTID = customerAddressModel.SELFPICKUPPOINTID;
                using (SqlConnection ct = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The return value is whatever AddShippingMarks reports; this method adds no
                    // check of its own.
                    flag = WayBillDALHelper.AddShippingMarks(shipping);
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return flag;
        }
        /// <summary>
        /// 修改客户地址
        /// </summary>
        /// <param name="customerAddressModel"></param>
        /// <returns></returns>
        public static bool ModifyCustomerAddress(CustomerAddressModel customerAddressModel)
        {
            bool flag = false;
            try
            {
                // As in the add path, the result is used to reject a null search result and,
                // below, to require a primary key.
                SearchFormateModel search = CommonFunctionHelper.GetSearchFormate(customerAddressModel); //获取更新条件 
                if (search == null)
                    throw new Exception("更新内容不能为空！");
                // An update without a key is rejected here, so ModifyShippingMarks always gets an
                // Id to target.
                if (string.IsNullOrWhiteSpace(search.PKField))
                    throw new Exception("更新时不能没有主键！");

                    ShippingMarksModel shipping = new ShippingMarksModel();
                    // Id selects the shipping-marks row to change. CustomerId, Tag and
                    // SELFPICKUPPOINTID are not copied on this path.
                    shipping.Id = customerAddressModel.Id;
                // Same fallback as when adding: a blank Number is replaced by CustomerNumber on
                // the caller's model.
                if (string.IsNullOrWhiteSpace(customerAddressModel.Number))
                {
                    customerAddressModel.Number = customerAddressModel.CustomerNumber;
                }
                    shipping.Number = customerAddressModel.Number;
                    shipping.ShipToAddr = customerAddressModel.Address;
                    shipping.ShipToState = customerAddressModel.State;
                    shipping.ShipToCity = customerAddressModel.City;
                    shipping.ShipToArea = customerAddressModel.Area;
                    shipping.ShipToContact = customerAddressModel.Contact;
                    shipping.ShipToCountry = customerAddressModel.CountryId;
                    shipping.ShipToEmail = customerAddressModel.Email;
                    shipping.ShipToPostCode = customerAddressModel.PostCode;
                    shipping.ShipToTel = customerAddressModel.Phone;
                    shipping.IsDefault = customerAddressModel.IsDefault;
                    shipping.Ticket = customerAddressModel.Ticket;
                    shipping.ReceveCompany = customerAddressModel.ReceveCompany;
                    shipping.type = customerAddressModel.type;
                    shipping.Street = customerAddressModel.Street;
                    using (SqlConnection ct = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // The return value is whatever ModifyShippingMarks reports.
                        flag = WayBillDALHelper.ModifyShippingMarks(shipping);
                    }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return flag;
        }

        /// <summary>
        /// 删除收件地址
        /// </summary>
        /// <param name="customerAddressModel"></param>
        /// <returns></returns>
        public static bool DeleteCustomerAddress(UserSession userSession, CustomerAddressModel customerAddressModel)
        {
            bool flag = false;
            try
            {
                // A null or zero Id is rejected, so the DELETE below never runs without a key.
                if (!customerAddressModel.Id.HasValue || customerAddressModel.Id.Value == 0)
                    throw new Exception("删除不能没有主键！");
                using (SqlConnection ctx = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Both FID and FCUSTOMERID must match, so an address Id that belongs to
                    // another customer deletes nothing and the method returns false.
                    var sql = $@"delete T_BD_SHIPPINGMARKS 
                                                                where  FID=@Id and FCUSTOMERID=@CustomerId;";

                    // The model is the parameter object; @Id and @CustomerId come from its Id and
                    // CustomerId.
                    int iResult = ctx.Execute(sql, customerAddressModel);
                    flag = iResult > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return flag;
        }

        /// <summary>
        /// 删除客户
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static bool DeleteCustomer(UserSession userSession, MIROVIA.Services.LY.Model.CustomerModel customerModel)
        {
            bool flag = false;
            try
            {
                // Same key check as DeleteCustomerAddress; a null or zero Id stops the method
                // before any query.
                if (!customerModel.Id.HasValue || customerModel.Id.Value == 0)
                    throw new Exception("删除不能没有主键！");
                using (SqlConnection ctx = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Looks for dependent records in three places: express parcels, waybills and
                    // receipts that are not cancelled. Each branch labels its rows in Name. UNION
                    // removes duplicates, so there is at most one row per kind.
                    var sql = $@"select FCUSTOMERID,'快递' as Name from T_SAL_DELIVERYEXPRESS where FCUSTOMERID = @Id 
                                            union  select FCUSTOMERID,'运单' as Name from T_SAL_WAYBILL where  FCUSTOMERID = @Id
                                            union  select FCUSTOMERID,'充值' as Name from T_AR_RECEIPT where  FCUSTOMERID = @Id and FCANCELSTATUS=0  ;";
                   // Rows are mapped onto CustomerModel only so that the label can be read from
                   // its Name property.
                   var list= ctx.Query<CustomerModel>(sql, customerModel).ToList();
                    if (list.Count > 0)
                    {
                        // The message names the kind in the first returned row. UNION has no ORDER
                        // BY here, so which kind appears first is not fixed when several exist.
                        throw new Exception($"该客户已经有{list[0].Name}数据，不能删除");
                    }
                    // Runs only when none of the three checks found rows.
                    sql = $@"delete T_BD_CUSTOMER  where  FID=@Id ;";

                    int iResult = ctx.Execute(sql, customerModel);
                    flag = iResult > 0 ? true : false;
                    // Builds the log text from Id, Number and Name, skipping blank parts. Example:
                    // Id 15, Number "C001", Name "X" gives "15,C001,X". With no Name it ends in a
                    // trailing comma, "15,C001,".
                    var comments = customerModel.Id.ToString() + ",";
                    if (!string.IsNullOrWhiteSpace(customerModel.Number))
                    {
                        comments += customerModel.Number + ",";
                    }
                    if (!string.IsNullOrWhiteSpace(customerModel.Name))
                    {
                        comments += customerModel.Name;
                    }
                    // When the session exists but has no positive UserId, the customer's Id is
                    // written into the caller's session object, so the log entry below carries it
                    // as the user.
                    if (userSession != null && !(userSession.UserId > 0))
                    {
                        userSession.UserId = Convert.ToInt64(customerModel.Id);
                    }
                    // The log is written after the DELETE whatever its row count, so a DELETE that
                    // matched no row is still logged. With no session, the customer's Id is used
                    // as UserId.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession?.UserId ?? Convert.ToInt64(customerModel.Id),
                        BillId = customerModel.Id,
                        TableName = DBTableName.Customer,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.DelCustomer,
                        Contents = $@"删除客户{comments}",
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(customerModel),
                        Remarks = ""
                    });
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return flag;
        }

        /// <summary>
        /// 注销删除客户
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static bool LogoutCustomer(UserSession userSession, MIROVIA.Services.LY.Model.CustomerModel customerModel)
        {
            bool flag = false;
            try
            {
                // Same key check as DeleteCustomer before any query runs.
                if (!customerModel.Id.HasValue || customerModel.Id.Value == 0)
                    throw new Exception("删除不能没有主键！");
                using (SqlConnection ctx = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Counts waybills whose status is anything other than Shipped. QTY is read
                    // through WayBillModel, and a positive count blocks logout.
                    var sql = $@"select count(FId) QTY from T_SAL_WAYBILL where  FCUSTOMERID = @Id and FSTATUS<>@Status ;";
                    var wayBill = ctx.QueryFirstOrDefault<WayBillModel>(sql, new { Id = customerModel.Id,Status= WayBillStatus.Shipped });
                    if (wayBill!=null && wayBill.QTY != null && wayBill.QTY > 0)
                    {
                        throw new Exception($"您还有{wayBill.QTY}个运单没有完结,请联系客服处理");
                    }
                    sql = $@"select count(FId) QTY from T_SAL_DELIVERYEXPRESS where FCUSTOMERID = @Id and FSTATUS<>@Status;";
                    // Counts express parcels whose status is not FinishPacking; a positive count
                    // likewise blocks logout.
                    var express = ctx.QueryFirstOrDefault<ExpressModel>(sql, new { Id = customerModel.Id ,Status = ExpressStatus.FinishPacking });
                    if (express != null && express.QTY != null && express.QTY > 0)
                    {
                        throw new Exception($"您还有{express.QTY}个快递包裹没有完结,请联系客服处理");
                    }
                    // One batch: copy the customer row into T_BD_CUSTOMER_LOGOUT, delete it from
                    // T_BD_CUSTOMER, then stamp FMODIFYDATE on the archived copy. The insert must
                    // come before the delete, or there would be no row to copy. The SELECT *
                    // insert depends on both tables having matching column lists.
                    sql = $@"insert T_BD_CUSTOMER_LOGOUT select * from T_BD_CUSTOMER where  FID = @Id;delete T_BD_CUSTOMER  where  FID=@Id;
                                                  update T_BD_CUSTOMER_LOGOUT set FMODIFYDATE=getdate() where FID = @Id;";

                    int iResult = ctx.Execute(sql, customerModel);
                    // Based on the affected-row count Execute reports for the whole batch, so it
                    // is true if any of the three statements affected a row.
                    flag = iResult > 0 ? true : false;
                    var comments = customerModel.Id.ToString() + ",";
                    if (!string.IsNullOrWhiteSpace(customerModel.Number))
                    {
                        comments += customerModel.Number + ",";
                    }
                    if (!string.IsNullOrWhiteSpace(customerModel.Name))
                    {
                        comments += customerModel.Name;
                    }
                    // Same session fallback as DeleteCustomer: a session without a positive UserId
                    // takes the customer's Id.
                    if (userSession != null && !(userSession.UserId > 0))
                    {
                        userSession.UserId = Convert.ToInt64(customerModel.Id);
                    }
                    // Logged with the same OperateType as deletion; only the Contents text tells
                    // logout apart from deletion.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession?.UserId ?? Convert.ToInt64(customerModel.Id),
                        BillId = customerModel.Id,
                        TableName = DBTableName.Customer,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.DelCustomer,
                        Contents = $@"注销客户{comments}",
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(customerModel),
                        Remarks = ""
                    });
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return flag;
        }

        /// <summary>
        /// 获取客户地址
        /// </summary>
        /// <param name="customerAddressModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<V_CustomerAddressModel> QueryCustomerAddress(V_CustomerAddressModel customerAddressModel, UserSession userSession)
        {
            List<V_CustomerAddressModel> customerAddressList = new List<V_CustomerAddressModel>();
            try
            {
                // Contact is taken out before GetSearchFormate so it does not become an
                // exact-match condition; it is added back below as a LIKE pattern.
                string strContact = "";
                if (!string.IsNullOrWhiteSpace(customerAddressModel.Contact))
                {
                    strContact = customerAddressModel.Contact;
                    customerAddressModel.Contact = null;
                }
                // For self-pickup ("自提") addresses under one particular LoginCompany, CustomerId
                // is cleared so the results are not limited to a single customer's addresses.
                if (!string.IsNullOrWhiteSpace(customerAddressModel.Tag) && customerAddressModel.Tag == "自提" && userSession.LoginCompany =="dravovia")
                {
                    customerAddressModel.CustomerId = null;
                }
                // Reads the model after Contact and possibly CustomerId have been cleared, so
                // neither becomes part of QueryField.
                SearchFormateModel search = CommonFunctionHelper.GetSearchFormate(customerAddressModel);

                #region 构造查询条件
                string strWhere = " 1=1 ";
                // When a primary key is present, only Id=@Id is used and QueryField is skipped,
                // because of the else-if.
                if (!string.IsNullOrWhiteSpace(search.PKField))
                {
                    strWhere += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(search.QueryField))
                    strWhere = strWhere + " and " + search.QueryField;
                // Keywords are wrapped in % for a contains match, e.g. "ab" becomes "%ab%".
                // GetKeywordsSearchCondition takes FormNO and appends its condition to strWhere
                // through the ref parameter.
                if (!string.IsNullOrWhiteSpace(customerAddressModel.Keywords))
                {
                    customerAddressModel.Keywords = string.Format("%{0}%", customerAddressModel.Keywords);
                    var strWhere1 = CommonDALHelper.GetKeywordsSearchCondition(customerAddressModel.FormNO, ref strWhere);
                }
                if (!string.IsNullOrWhiteSpace(strContact))
                {
                    // Contact is rebound as a contains pattern, "ab" becoming "%ab%", and matched
                    // with LIKE.
                    customerAddressModel.Contact = $"%{strContact}%";
                    strWhere += $@" and Contact like @Contact ";
                }
                #endregion
                using (SqlConnection ctx = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var Num = "";
                    var left = "";
                    // userSession is dereferenced here, so it must not be null. For three
                    // LoginCompany values an extra join to T_BD_SHIPPINGMARKS on the address Id
                    // adds FNUMBER as Number; for all others Number is not selected.
                    if (userSession.LoginCompany == "Quasadex"  || userSession.LoginCompany == "ENT" || userSession.LoginCompany== "symelia")
                    {
                        Num = @"c.FNUMBER as Number,";
                        left = @"left join T_BD_SHIPPINGMARKS c ON a.Id = c.FID";
                    }
                    // The self-pickup point is always LEFT JOINed to supply FSHIPPINGIDS;
                    // addresses without a pickup point still appear, with that column null.
                    var sql = $@"select  {Num}a.SELFPICKUPPOINTID,a.Tag,b.FSHIPPINGIDS ,a.ShipToArea,a.STREET,a.TYPE,a.Id,a.CustomerId,a.CustomerName,a.CustomerNumber,a.CountryId,a.CountryName,a.CountryNumber,a.Email,a.IsDefault
                                                                    ,a.State,a.City,a.Area, a.PostCode,a.Phone,a.Contact,a.Address,a.CreateDate,a.CountryNameEn,a.ReceveCompany
                                                                    from V_BD_CustomerAddress a left join T_BD_SELFPICKUPPOINT b on a.SELFPICKUPPOINTID=b.FID  {left}
                                                                where  {strWhere} order by Id desc,IsDefault desc;";


                    // The model supplies @Id, @Contact, @Keywords and any parameters named in
                    // QueryField.
                    customerAddressList = ctx.Query<V_CustomerAddressModel>(sql, customerAddressModel).ToList();
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return customerAddressList;
        }

    }
}
