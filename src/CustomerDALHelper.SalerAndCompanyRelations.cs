/*
 * Data-access routines for customers, run against SQL Server through Dapper. They build a
 * country/state/city destination tree from shipping marks, reassign a customer's salesperson or
 * company, look customers up by id or code, and produce a paged report of monthly shipped volume
 * per customer. Each method opens its own connection from ConfigHelper.GetDBConnectionValue, and
 * the methods share no state. The four reassignment methods run in the same order: validate the
 * input, begin a transaction, confirm the target record exists and is not forbidden, run the
 * update, log through CommonDALHelper.WriteOperateLog when rows changed, then commit. The variants
 * ending in Log also push the new value onto the customer's related records.
 */
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class CustomerDALHelper
    {
        /// <summary>
        /// Returns the destination tree as one flat list. Each row carries its own value and the
        /// value of its parent, so a caller can rebuild the hierarchy from parent links; country
        /// rows have a null parent.
        /// </summary>
        public static List<DestinationModel> QueryDestination(DestinationModel destinationModel)
        {
            List<DestinationModel> array = new List<DestinationModel>();
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The first part takes countries of support-info type 'ZCGJ' that appear as
                    // FSHIPTOCOUNTRY on '自提' marks. The second takes one row per (state, country),
                    // keyed by the smallest FId in that group and pointing at the country. The
                    // third takes cities, pointing at the smallest FId of their state name grouped
                    // across all countries. Example: marks 5 and 9 carry state S, so S gets value
                    // 5 and its cities get parent 5. UNION also drops exact duplicate rows.
                    string sql = $@"select Id as value,Name as name,null as parent from V_BD_SUPPORTINFO where SupporInfoTypeNumber='ZCGJ' and ForbidStatus=0
                                                    and Id in (select distinct FSHIPTOCOUNTRY from T_BD_SHIPPINGMARKS  where FTAG='自提')
                                                union 
                                                select min(FId) as value,FSHIPTOSTATE name ,FSHIPTOCOUNTRY as parent  from T_BD_SHIPPINGMARKS 
                                                where FTAG='自提' and isnull(FSHIPTOSTATE,'')<>'' and FForbidStatus=0 group by FSHIPTOSTATE,FSHIPTOCOUNTRY
                                                union 
                                                select min(FId) as value,FSHIPTOCITY name ,b.value as parent  from T_BD_SHIPPINGMARKS a
                                                left join (select min(FId) as value,FSHIPTOSTATE name   from T_BD_SHIPPINGMARKS 
                                                where FTAG='自提' and isnull(FSHIPTOSTATE,'')<>'' and FForbidStatus=0 group by FSHIPTOSTATE) b
                                                on a.FSHIPTOSTATE=b.name where FTAG='自提' and isnull(FSHIPTOSTATE,'')<>'' and isnull(FSHIPTOCITY,'')<>'' 
                                                and FForbidStatus=0 group by FSHIPTOCITY,b.value;";
                    // Dapper maps the value, name and parent aliases onto DestinationModel by
                    // column name.
                    array = conn.Query<DestinationModel>(sql).ToList();

                }
                return array;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reassigns one customer's salesperson on the customer row only and logs the change.
        /// Returns true after commit, including when no customer row matched the Id.
        /// </summary>
        public static bool CustomerRelateSaler(UserSession userSession, CustomerModel customerModel)
        {
            bool flag = false;
            IDbTransaction trans = null;
            try
            {
                // SaleerId must be non-null and Id non-zero. A null Id is not caught here, because
                // null compares unequal to 0; the update then matches no row.
                if (customerModel == null || customerModel.SaleerId == null || customerModel.Id == 0)
                {
                    throw new Exception(string.Format("传入的参数不对，客户Id号和销售员Id必填! "));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A freshly built SqlConnection is closed, so this opens it; BeginTransaction
                    // needs an open connection.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();
                    string sql = $@"select * from T_BD_STAFF a left join T_BD_STAFFPOST b on a.FID=b.FSTAFFID where b.FPOSTID=13 and a.FID=@SaleerId and FFORBIDSTATUS=0;";
                    // Dapper reads the first column of the first row as a long, and gives 0 when
                    // no staff row has post 13 and FFORBIDSTATUS 0. That value read back, not the
                    // caller's SaleerId, is what the update writes.
                    var SaleerId = conn.QueryFirstOrDefault<long>(sql, new { SaleerId = customerModel.SaleerId }, transaction: trans);
                    if (SaleerId == 0)
                    {
                        throw new Exception($"销售员：{customerModel.SaleerName}不存在，请检查！");
                    }
                    sql = $@"update T_BD_Customer set FSALEERID=@SaleerId,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FID = @Id ;";
                    int iCount = conn.Execute(sql, new { SaleerId = SaleerId, Id = customerModel.Id, ModifierId = userSession.UserId }, transaction: trans);
                    // The log entry is written only when the update touched a row. The commit and
                    // the true result follow either way.
                    if (iCount > 0)
                    {

                        List<OperationLogModel> operationLogList = new List<OperationLogModel>();
                        operationLogList.Add(new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = customerModel.Id,
                            TableName = DBTableName.Customer,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "修改销售员",
                            Contents = $"客户{customerModel.Id}修改销售员，销售员名称是{customerModel.SaleerName}",
                            JsonData = JsonConvert.SerializeObject(customerModel),
                            Remarks = "",
                        });

                        // The log uses the same connection and transaction, so it is committed or
                        // discarded together with the update.
                        CommonDALHelper.WriteOperateLog(operationLogList, conn, trans);
                    }
                    // If an exception skips this call, the open transaction is rolled back when
                    // the using block disposes the connection, and neither the update nor the log
                    // persists.
                    trans.Commit();
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }


        /// <summary>
        /// Same flow as CustomerRelateSaler, but it also sets FSALERID on every T_SAL_WAYBILL row
        /// of the customer.
        /// </summary>
        public static bool CustomerRelateSalerLog(UserSession userSession, CustomerModel customerModel)
        {
            bool flag = false;
            IDbTransaction trans = null;
            try
            {
                if (customerModel == null || customerModel.SaleerId == null || customerModel.Id == 0)
                {
                    throw new Exception(string.Format("传入的参数不对，客户Id号和销售员Id必填! "));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();
                    string sql = $@"select * from T_BD_STAFF a left join T_BD_STAFFPOST b on a.FID=b.FSTAFFID where b.FPOSTID=13 and a.FID=@SaleerId and FFORBIDSTATUS=0;";
                    var SaleerId = conn.QueryFirstOrDefault<long>(sql, new { SaleerId = customerModel.SaleerId }, transaction: trans);
                    if (SaleerId == 0)
                    {
                        throw new Exception($"销售员：{customerModel.SaleerName}不存在，请检查！");
                    }
                    // Both statements run as one batch. Execute returns the rows affected by the
                    // whole batch, so a customer with 1 row and 12 waybills yields 13. The log is
                    // then written when either table changed.
                    sql = $@"update T_BD_Customer set FSALEERID=@SaleerId,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FID = @Id ;
                                           update T_SAL_WAYBILL set FSALERID=@SaleerId,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FCUSTOMERID = @Id ;";
                    int iCount = conn.Execute(sql, new { SaleerId = SaleerId, Id = customerModel.Id, ModifierId = userSession.UserId }, transaction: trans);
                    if (iCount > 0)
                    {

                        List<OperationLogModel> operationLogList = new List<OperationLogModel>();
                        operationLogList.Add(new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = customerModel.Id,
                            TableName = DBTableName.Customer,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "修改销售员",
                            Contents = $"客户{customerModel.Id}修改销售员，销售员名称是{customerModel.SaleerName}",
                            JsonData = JsonConvert.SerializeObject(customerModel),
                            Remarks = "",
                        });

                        CommonDALHelper.WriteOperateLog(operationLogList, conn, trans);
                    }
                    trans.Commit();
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }

        /// <summary>
        /// Reassigns a customer's company on the customer row only, validating the company against
        /// T_BD_COMPANY first. Company is a string on the model, so only null is rejected here; an
        /// empty string reaches the lookup.
        /// </summary>
        public static bool CustomerRelateCompany(UserSession userSession, CustomerModel customerModel)
        {
            bool flag = false;
            IDbTransaction trans = null;
            try
            {
                if (customerModel == null || customerModel.Company == null || customerModel.Id == 0)
                {
                    throw new Exception(string.Format("传入的参数不对，客户Id号和公司Id必填! "));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();
                    string sql = $@"select * from T_BD_COMPANY a  where a.FID=@Company and FFORBIDSTATUS=0;";
                    // The first column of the first active company row, read as a long, or 0 when
                    // none matches; that value is what gets written to FCompany.
                    var Company = conn.QueryFirstOrDefault<long>(sql, new { Company = customerModel.Company }, transaction: trans);
                    if (Company == 0)
                    {
                        throw new Exception($"公司：{customerModel.CompanyName}不存在，请检查！");
                    }

                    sql = $@"update T_BD_Customer set FCompany=@Company,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE()
                                                        where FID = @Id ;";
                    int iCount = conn.Execute(sql, new { Company = Company, Id = customerModel.Id, ModifierId = userSession.UserId }, transaction: trans);
                    // As with the salesperson methods, logging depends on rows changed, but the
                    // commit does not.
                    if (iCount > 0)
                    {

                        List<OperationLogModel> operationLogList = new List<OperationLogModel>();
                        operationLogList.Add(new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = customerModel.Id,
                            TableName = DBTableName.Customer,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "修改所属公司",
                            Contents = $"客户{customerModel.Id}修改所属公司，所属公司名称是{customerModel.CompanyName}",
                            JsonData = JsonConvert.SerializeObject(customerModel),
                            Remarks = "",
                        });

                        CommonDALHelper.WriteOperateLog(operationLogList, conn, trans);
                    }
                    trans.Commit();
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }

        /// <summary>
        /// Like CustomerRelateCompany, but it also moves the customer's existing waybills, waybill
        /// fees, delivery express records and receipts to the new company, all in one transaction.
        /// </summary>
        public static bool CustomerRelateCompanyLog(UserSession userSession, CustomerModel customerModel)
        {
            bool flag = false;
            IDbTransaction trans = null;
            try
            {
                if (customerModel == null || customerModel.Company == null || customerModel.Id == 0)
                {
                    throw new Exception(string.Format("传入的参数不对，客户Id号和公司Id必填! "));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();
                    string sql = $@"select * from T_BD_COMPANY a  where a.FID=@Company and FFORBIDSTATUS=0;";
                    var Company = conn.QueryFirstOrDefault<long>(sql, new { Company = customerModel.Company }, transaction: trans);
                    if (Company == 0)
                    {
                        throw new Exception($"公司：{customerModel.CompanyName}不存在，请检查！");
                    }

                    // All five updates key on the customer: the customer table by FID, the other
                    // four by FCUSTOMERID. Each sets the same modifier and the server time.
                    sql = $@"update T_BD_Customer set FCompany=@Company,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FID = @Id ;
                                           update T_SAL_WAYBILL set FCOMpanyId=@Company,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FCUSTOMERID = @Id ;
                                           update T_SAL_WAYBILL_fee set FCOMpanyId=@Company,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FCUSTOMERID = @Id ;
                                           update T_SAL_DELIVERYEXPRESS set FCOMpanyId=@Company,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FCUSTOMERID = @Id ;
                                           update T_AR_RECEIPT set FCOMpanyId=@Company,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FCUSTOMERID = @Id ;";
                    // iCount is the sum over all five statements. For example, 1 customer, 4
                    // waybills, 4 fee rows, 0 express rows and 2 receipts give 11, and any total
                    // above zero triggers the log.
                    int iCount = conn.Execute(sql, new { Company = Company, Id = customerModel.Id, ModifierId = userSession.UserId }, transaction: trans);
                    if (iCount > 0)
                    {

                        List<OperationLogModel> operationLogList = new List<OperationLogModel>();
                        operationLogList.Add(new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = customerModel.Id,
                            TableName = DBTableName.Customer,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "修改客户所属公司",
                            Contents = $"客户{customerModel.Id}修改所属公司及相关历史数据所属公司，所属公司名称是{customerModel.CompanyName}",
                            JsonData = JsonConvert.SerializeObject(customerModel),
                            Remarks = "",
                        });

                        // Writing the log inside the transaction keeps the record of the cascade
                        // consistent with the data it describes.
                        CommonDALHelper.WriteOperateLog(operationLogList, conn, trans);
                    }
                    trans.Commit();
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }

        /// <summary>
        /// Finds customers whose Id text or Number equals a single search key, newest Id first. The
        /// list is empty when nothing matches.
        /// </summary>
        public static List<CustomerModel> QueryCustomerNumber(CustomerModel customerModel, UserSession userSession)
        {
            List<CustomerModel> array = new List<CustomerModel>();
            try
            {
                string sWhereSql = "";
                string searchKey = "";
                // A positive Id takes precedence over Number. For example, Id 1005 gives key
                // "1005", which matches customer 1005 and also any customer whose code is the text
                // "1005".
                if (customerModel.Id != null && customerModel.Id > 0)
                {
                    searchKey = customerModel.Id.ToString();
                    sWhereSql += " CONVERT(varchar, Id) = @SearchKey or Number = @SearchKey";
                }
                else if (!string.IsNullOrWhiteSpace(customerModel.Number))
                {
                    // Used only when no positive Id was given. The code is trimmed, so " A12 "
                    // searches for "A12".
                    searchKey = customerModel.Number.Trim();
                    sWhereSql += " CONVERT(varchar, Id) = @SearchKey or Number = @SearchKey";
                }
                // Reached when Id is null or not positive and Number is blank. No query runs
                // without a key.
                if (string.IsNullOrWhiteSpace(sWhereSql))
                {
                    throw new Exception("请客户Id或客户代码后，再查询");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The selected column names match CustomerModel properties, including the
                    // Chinese-named ones. Dapper maps case-insensitively, so ISSHOWVLOUNM fills
                    // IsSHOWVLOUNM.
                    string sql = $@"select Id,Number,Name,Tel,Address,WeiXinNO,ImageUrl,CurrencyId,CurrencyName,SysMBOL,SaleerId,SaleerName,Remarks,AdditionCoefficient,Email,SchemeId,SchemeName
                                                   ,CompanyName,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,IsLock,Consignees,Company,WeightRebate,VolumeRebate,Token 
                                                   ,OnlineCustomer ,Referrer,ReturnId ,ReturnName,AREACODE ,LineOpenId,TikTokOpenId,ThirdpartySsoType,MemberNumber,KOL,ShortCompanyName,身份证号,公司营业执照,账期
                                                    ,IsAgent ,OtherExchangeRMBRate,RMBExchangeOtherRate,ISSHOWVLOUNM,Code          
                                                            from V_BD_Customer  where  {sWhereSql}  order by Id desc;";
                    array = conn.Query<CustomerModel>(sql, new { SearchKey = searchKey }).ToList();
                }
                return array;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds one page of the volume report: shipped waybill volume per customer, pivoted into
        /// twelve month columns plus a total, sorted by total descending. iCount receives the
        /// number of matching customers before paging.
        /// </summary>
        public static List<CustomerCargoVolumeModel> QueryCustomerCargoVolume(CustomerCargoVolumeModel customerModel, UserSession userSession, ref int iCount)
        {
            List<CustomerCargoVolumeModel> rowsList = new List<CustomerCargoVolumeModel>();
            // The model defaults MonthRange to a non-blank text, so only an explicitly blank value
            // is rejected here.
            if (string.IsNullOrWhiteSpace(customerModel.MonthRange))
            {
                throw new Exception("请填入月份区间");
            }
            // Item1 and Item2 bound the waybill creation date as a half-open range. Item1 is
            // included and Item2 is excluded.
            Tuple<DateTime, DateTime> monthRange = MonthDateRangeCheck(customerModel.MonthRange, true);
            StringBuilder sbCustomerWhereSql = new StringBuilder();
            // The waybill filters are placed inside the FilteredWaybill CTE rather than the outer
            // WHERE. Customers with no matching waybills therefore stay in the LEFT JOIN result
            // and are still counted.
            StringBuilder sbWaybillWhereSql = new StringBuilder($" and sw.FCREATEDATE >= '{monthRange.Item1}' and sw.FCREATEDATE < '{monthRange.Item2}' ");
            if (customerModel.ShippingMethodId > 0)
            {
                sbWaybillWhereSql.Append(" and sw.FSHIPPINGMETHODID = @ShippingMethodId ");
            }
            if (customerModel.PortId > 0)
            {
                sbWaybillWhereSql.Append(" and sw.FPORTID = @PortId ");
            }
            // The customer filters go into the outer WHERE and remove customers outright. Zero or
            // null ids add no filter.
            if (customerModel.CustomerId > 0)
            {
                sbCustomerWhereSql.Append(" and c.FID = @CustomerId ");
            }
            if(customerModel.SalerId > 0)
            {
                sbCustomerWhereSql.Append(" and c.FSALEERID = @SalerId ");
            }
            if (userSession != null)
            {
                // The company restriction applies only when a session is supplied. With a null
                // session, customers of every company are included.
                sbCustomerWhereSql.Append($" and c.FCOMPANY in ({userSession.AllCompany}) ");
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Month columns are keyed by calendar month number alone. A range covering March
                // of two years adds both into MarchVolume, and the ELSE 0 keeps customers without
                // waybills at 0 in each month column.
                string select = " c.FID          AS CustomerId,\r\n                                   c.FNAME        AS CustomerName,\r\n                                   c.FNUMBER      AS CustomerNumber,\r\n                                   SUM(CASE WHEN fw.CreateMonth = 1  THEN fw.FVOLUME ELSE 0 END) AS JanuaryVolume,\r\n                                   SUM(CASE WHEN fw.CreateMonth = 2  THEN fw.FVOLUME ELSE 0 END) AS FebruaryVolume,\r\n                                   SUM(CASE WHEN fw.CreateMonth = 3  THEN fw.FVOLUME ELSE 0 END) AS MarchVolume,\r\n                                   SUM(CASE WHEN fw.CreateMonth = 4  THEN fw.FVOLUME ELSE 0 END) AS AprilVolume,\r\n                                   SUM(CASE WHEN fw.CreateMonth = 5  THEN fw.FVOLUME ELSE 0 END) AS MayVolume,\r\n                                   SUM(CASE WHEN fw.CreateMonth = 6  THEN fw.FVOLUME ELSE 0 END) AS JuneVolume,\r\n                                   SUM(CASE WHEN fw.CreateMonth = 7  THEN fw.FVOLUME ELSE 0 END) AS JulyVolume,\r\n                                   SUM(CASE WHEN fw.CreateMonth = 8  THEN fw.FVOLUME ELSE 0 END) AS AugustVolume,\r\n                                   SUM(CASE WHEN fw.CreateMonth = 9  THEN fw.FVOLUME ELSE 0 END) AS SeptemberVolume,\r\n                                   SUM(CASE WHEN fw.CreateMonth = 10 THEN fw.FVOLUME ELSE 0 END) AS OctoberVolume,\r\n                                   SUM(CASE WHEN fw.CreateMonth = 11 THEN fw.FVOLUME ELSE 0 END) AS NovemberVolume,\r\n                                   SUM(CASE WHEN fw.CreateMonth = 12 THEN fw.FVOLUME ELSE 0 END) AS DecemberVolume,\r\n                                   SUM(fw.FVOLUME)                                               AS TotalVolume ";
                // Format slots: {0} select list, {1} customer filters, {2} waybill filters, {3}
                // GROUP BY, {4} ORDER BY and {5} paging. Only FSTATUS '已出货' waybills enter the
                // CTE.
                string from = "\r\n                                WITH FilteredWaybill AS (\r\n                                    SELECT \r\n                                       sw.FCUSTOMERID,\r\n                                       sw.FVOLUME,\r\n                                       MONTH(FCREATEDATE) AS CreateMonth\r\n                                    FROM T_SAL_WAYBILL sw\r\n                                    WHERE FSTATUS    = '已出货'\r\n                                       {2}\r\n                                )\r\n                                SELECT {0}\r\n                                FROM T_BD_CUSTOMER c\r\n                                LEFT JOIN FilteredWaybill fw ON fw.FCUSTOMERID = c.FID\r\n                                WHERE 1=1\r\n                                {1}\r\n                                {3} \r\n                                {4} \r\n                                {5} ";
                string groupBy = @"GROUP BY c.FID,
                                            c.FNUMBER,
                                            c.FNAME";
                string orderBy = " ORDER BY TotalVolume desc ";
                // With limit 20 and page 3, the offset is 20 × (3 − 1) = 40, so rows 41 to 60 are
                // returned.
                string limit = $" OFFSET {customerModel.limit * (customerModel.page - 1)} ROWS FETCH NEXT {customerModel.limit} ROWS ONLY ";
                // The count query reuses the same template with COUNT(DISTINCT c.FID) and empty
                // grouping, ordering and paging slots. It counts the same customers the page query
                // groups.
                var countSql = string.Format(from, " COUNT(DISTINCT c.FID) ", sbCustomerWhereSql, sbWaybillWhereSql, "", "", "");
                // Dapper binds @ShippingMethodId, @PortId, @CustomerId and @SalerId from the
                // same-named properties of customerModel.
                iCount = conn.QueryFirst<int>(countSql, customerModel);
                // The page query runs only when some customer matches; otherwise an empty list is
                // returned with iCount 0.
                if (iCount > 0)
                {
                    var sql = string.Format(from, select, sbCustomerWhereSql, sbWaybillWhereSql, groupBy, orderBy, limit);
                    rowsList = conn.Query<CustomerCargoVolumeModel>(sql, customerModel).ToList();
                }
            }


            return rowsList;
        }
    }
}
