/*
 * Read-only customer lookups run as Dapper queries against a SQL Server connection built from
 * ConfigHelper.GetDBConnectionValue(). Most methods start a WHERE text at " 1=1 " and append one
 * condition per filter. Several first copy some filter properties off the passed model and null
 * them, then call CommonFunctionHelper.GetSearchFormate; its PKField and QueryField give the base
 * condition, and the copied values get their own clauses. The model then serves as the Dapper
 * parameter object, so its properties bind to @names and any changes made here stay on the
 * caller's object. Balances come from receipts minus write-offs per currency, or from the newest
 * capital-flow row. Every method catches and rethrows exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using Dapper;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{
    public partial class CustomerDALHelper
    {

        #region 根据客户根据名称获取公告信息
        /// <summary>
        /// 根据客户根据名称获取公告信息
        /// </summary>
        /// <param name="_WayBillModelGroup"></param>
        /// <returns></returns>
        public static List<V_WayBillModelGroup> QueryKOLAddress(V_WayBillModelGroup _WayBillModelGroup)
        {
            // Only filled by the query below; an exception propagates instead of returning this
            // empty list.
            List<V_WayBillModelGroup> returnValue = new List<V_WayBillModelGroup>();
            try
            {
                // City is moved into a local and nulled on the model before GetSearchFormate reads
                // it, so it is matched only by the LIKE clause added later. The caller's model
                // keeps City as null.
                string city_str = "";
                if (!string.IsNullOrWhiteSpace(_WayBillModelGroup.City))
                {
                    city_str = _WayBillModelGroup.City;
                    _WayBillModelGroup.City = null;
                }
                //零担中的是否截关判断
                string EndDate = "";
                // Handled like City: held locally and nulled so that only the DATEDIFF clause
                // below filters on it.
                if (!string.IsNullOrWhiteSpace(_WayBillModelGroup.EndDate))
                {
                    EndDate = _WayBillModelGroup.EndDate;
                    _WayBillModelGroup.EndDate = null;
                }

                //货物性质
                string goodsNatureId_str = "";
                // GoodsNatureIds is nulled even when blank or whitespace-only, whereas City and
                // EndDate are nulled only when they hold text.
                if (!string.IsNullOrWhiteSpace(_WayBillModelGroup.GoodsNatureIds))
                {
                    goodsNatureId_str = _WayBillModelGroup.GoodsNatureIds;
                }
                _WayBillModelGroup.GoodsNatureIds = null;

                //查询条件
                SearchFormateModel model = CommonFunctionHelper.GetSearchFormate<V_WayBillModelGroup>(_WayBillModelGroup);
                string Where = " 1=1 ";
                // The untruncated-status value is formatted into the SQL text itself, not bound as
                // a parameter.
                Where += string.Format(" and Status='{0}' ", GroupStatus.Untruncated);
                // A non-empty PKField adds only Id=@Id and QueryField is ignored; @Id binds from
                // the model's Id once AddDynamicParams runs.
                if (!string.IsNullOrWhiteSpace(model.PKField))
                {
                    Where += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(model.QueryField))
                    Where += " and " + model.QueryField;
                // Extra values use names with a Filter prefix so they stay apart from the model
                // property names merged in later.
                var filterParams = new DynamicParameters();
                if (!string.IsNullOrWhiteSpace(city_str))
                {
                    // The wildcards are added to the value, so "Shen" binds as "%Shen%" and
                    // matches any city containing it.
                    Where += " and City like @FilterCityLike ";
                    filterParams.Add("FilterCityLike", "%" + city_str + "%");
                }
                //零担中的是否截关判断
                if (!string.IsNullOrWhiteSpace(EndDate))
                {
                    // DATEDIFF(dd, EndDate, filter) counts whole days from EndDate to the filter
                    // date, so <=0 keeps rows ending on or after that day: an EndDate one day
                    // later gives -1 and is kept, one day earlier gives 1 and is dropped.
                    Where += " and DATEDIFF(dd,EndDate,@FilterEndDate)<=0 ";
                    filterParams.Add("FilterEndDate", EndDate);
                }
                //货物性质
                if (!string.IsNullOrWhiteSpace(goodsNatureId_str))
                {
                    // The counter gives each id its own parameter name. Input "3,7" yields
                    // FilterGoodsNatureId0="3" and FilterGoodsNatureId1="7".
                    int goodsNatureIndex = 0;
                    foreach (string s in goodsNatureId_str.Split(','))
                    {
                        string paramName = "FilterGoodsNatureId" + goodsNatureIndex++;
                        // The subquery conditions are joined with AND, so a channel has to be
                        // linked to every listed goods nature, not just one of them.
                        Where += string.Format(" and ShippingChannelId in (select FSHIPPINGCHANNELID  from T_BD_SHIPPINGCHANNELENTRY_G where FGOODSNATUREID=@{0}) ", paramName);
                        filterParams.Add(paramName, s);
                    }
                }



                // Keywords is rewritten on the model to "%text%" so it binds as a contains
                // pattern; a second call with the same object would wrap it again.
                if (!string.IsNullOrWhiteSpace(_WayBillModelGroup.Keywords))
                {
                    _WayBillModelGroup.Keywords = string.Format("%{0}%", _WayBillModelGroup.Keywords);
                    // FormNO and the WHERE text are passed by ref, so this call can extend Where
                    // in place.
                    CommonDALHelper.GetKeywordsSearchCondition(_WayBillModelGroup.FormNO, ref Where);
                }
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var sql = string.Format(@"select Id,PortId,CountryName,CountryNumber,EndDate,CustomerId,KOLName,ShippingChannelId,
                                                  ShippingChannelName,Name,LineFeature,TimeLiness
                                                ,State,City,Area, PostCode,Tel,Contact,Addr,CreateDate,CountryNameEn,Address,Phone,CountryId
                                                                    from V_SAL_GROUP
                                                                where  {0} order by Id desc;", Where);
                    // Merging the model last binds @Id, @Keywords and any names QueryField uses;
                    // the fields nulled above bind as null.
                    filterParams.AddDynamicParams(_WayBillModelGroup);
                    // Rows come back newest Id first.
                    returnValue = conn.Query<V_WayBillModelGroup>(sql, filterParams).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnValue;
        }
        #endregion
        #region 根据客户获取城市
        /// <summary>
        /// 根据客户获取城市
        /// </summary>
        /// <param name="_WayBillModelGroup"></param>
        /// <returns></returns>
        public static List<V_WayBillModelGroup> QueryKOLCity(V_WayBillModelGroup _WayBillModelGroup)
        {
            // Stays empty when the guard below returns early.
            List<V_WayBillModelGroup> returnValue = new List<V_WayBillModelGroup>();
            try
            {

                // A null model, or a CustomerId that is null, zero or negative, returns an empty
                // list without opening a connection.
                if (_WayBillModelGroup==null|| _WayBillModelGroup.CustomerId==null|| _WayBillModelGroup.CustomerId <= 0)
                {
                    return returnValue;
                }
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    
                    // Only CustomerId is sent; other properties of the model play no part in this
                    // query.
                    var paramList = new
                    {
                        CustomerId = _WayBillModelGroup.CustomerId
                    };
                    // CustomerId here is a T_BD_CUstomer FId and is mapped to FCustomerId by the
                    // subquery. Rows are kept when BegDate (null counts as today) is on or before
                    // today, EndDate is today or later, and City is non-blank. Only City is
                    // populated on the returned objects.
                    var sql = string.Format($@"select distinct City from V_SAL_GROUP
                                                where DATEDIFF(dd,isnull(BegDate,getdate()),getdate())>=0 and DATEDIFF(dd,EndDate,getdate())<=0 and isnull(City,'')<>''
                                                and CustomerId =(select FCustomerId from T_BD_CUstomer where FId=@CustomerId);");
                    returnValue = conn.Query<V_WayBillModelGroup>(sql, paramList).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnValue;
        }
        #endregion
        #region 查询所有城市
        /// <summary>
        /// 查询所有城市
        /// </summary>
        /// <param name="_WayBillModelGroup"></param>
        /// <returns></returns>
        public static List<V_WayBillModelGroup> QueryGroupCity(V_WayBillModelGroup _WayBillModelGroup)
        {
            // Stays empty only if the query itself returns no rows.
            List<V_WayBillModelGroup> returnValue = new List<V_WayBillModelGroup>();
            try
            {
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // Empty parameter object: the SQL below has no @names, so the passed model
                    // does not change the result.
                    var paramList = new
                    {
                    };
                    // Same date window and non-blank City test as QueryKOLCity, across all
                    // customers, with duplicates removed by distinct.
                    var sql = string.Format($@"select distinct City from V_SAL_GROUP
                                                where DATEDIFF(dd,isnull(BegDate,getdate()),getdate())>=0 and DATEDIFF(dd,EndDate,getdate())<=0 and isnull(City,'')<>'';");
                    returnValue = conn.Query<V_WayBillModelGroup>(sql, paramList).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnValue;
        }
        #endregion
        #region 获取所有客户余额
        /// <summary>
        /// 获取所有客户余额
        /// </summary>
        /// <param name="v_CustomerBalanceModel"></param>
        /// <returns></returns>
        public static List<V_CustomerBalanceModel> QueryCustomerBalance_ALL(V_CustomerBalanceModel v_CustomerBalanceModel, UserSession userSession)
        {
            // One row comes back per customer and currency pair that passes the filters below.
            List<V_CustomerBalanceModel> returnValue = new List<V_CustomerBalanceModel>();
            try
            {
                string Where = " 1=1 ";
                // Zero or negative SaleerId means no salesperson filter; the value is formatted
                // into the SQL text.
                if (v_CustomerBalanceModel.SaleerId > 0)
                {
                    Where += string.Format(" and a.SaleerId={0} ", v_CustomerBalanceModel.SaleerId);
                }
                // @kws binds from the model's kws property and matches anywhere in name, number or
                // Id.
                if (!string.IsNullOrEmpty(v_CustomerBalanceModel.kws))
                {
                    Where += " and (a.Name like '%'+@kws+'%' or a.Number like '%'+@kws+'%' or a.Id like '%'+@kws+'%') ";
                }
                // @Company binds from the model's Company property as an exact match.
                if (!string.IsNullOrEmpty(v_CustomerBalanceModel.Company))
                {
                    Where += " and a.Company= @Company ";
                }
                // AllCompany is placed verbatim inside IN ( ), so it already has to be valid
                // comma-separated SQL list text. Its leading "and" has no space of its own, and it
                // relies on every earlier piece ending in a space.
                if (userSession != null)
                {
                    Where += $"and  a.Company in ({userSession.AllCompany}) ";
                }
                // The currency table is cross-joined to every customer, and this EXISTS keeps only
                // pairs with at least one receipt of any status in that currency.
                Where += " and EXISTS (select * from T_AR_RECEIPT where FCUSTOMERID = a.Id and FCURRENCYID = t3.fid)";
            
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // BalanceAmount is audited, uncancelled receipts minus write-offs not flagged
                    // 1: receipts 500 and 300 with a write-off of 200 give 600. NotPayment and
                    // WriteOffAmount come from waybill fees joined on customer only, so a
                    // customer's totals repeat on each currency row. Integral sums all of the
                    // customer's point records. Rows are sorted by NotPayment, largest first.
                    var sql = string.Format(@"SELECT
                                                      a.Id,
                                                      a.Name,
                                                      a.SaleerId,
                                                      a.SaleerName,
                                                      t3.FID CurrencyId,
                                                      ISNULL(
                                                        (
                                                        SELECT SUM
                                                          ( FAMOUNT ) AS Expr1 
                                                        FROM
                                                          dbo.T_AR_RECEIPT AS re 
                                                        WHERE
                                                          ( FCUSTOMERID = a.ID ) 
                                                          AND ( FCURRENCYID = t3.FID ) 
                                                          AND ( FCANCELSTATUS = 0 ) 
                                                          AND ( FAUDITSTATUS = 1 ) 
                                                        ),
                                                        0 
                                                        ) - ISNULL(
                                                        (
                                                        SELECT SUM
                                                          ( FWRITEOFFAMOUNT ) AS Expr1 
                                                        FROM
                                                          dbo.T_AR_WRITEOFFRECORDS AS wc 
                                                        WHERE
                                                          isnull( wc.FDISABLESTATUS, 0 ) <> 1 
                                                          AND ( FCUSTOMERID = a.ID ) 
                                                          AND ( FCURRENCYID = t3.FID ) 
                                                        ),
                                                        0 
                                                      ) AS BalanceAmount,
                                                      t3.FNAME as CurrencyName,
                                                      SUM ( isnull( c.ActualPayment, 0 ) - isnull( c.WriteOffAmount, 0 ) ) AS NotPayment,
                                                      SUM ( isnull( c.WriteOffAmount, 0 ) ) AS WriteOffAmount,
                                                      isnull((select sum(isnull(po.FINTEGRAL,0)) from T_BD_POINTSRECORD po where po.FCUSTOMERID=a.Id),0) Integral
                                                    FROM
                                                      V_BD_CUSTOMER a
                                                      INNER JOIN dbo.T_BD_CURRENCY AS t3 ON 1 = 1
                                                      LEFT JOIN V_SAL_WayBill_Fee c ON a.id= c.CustomerId 
                                                    WHERE {0} 
                                                    GROUP BY
                                                      a.Id,
                                                      a.Name,
                                                      a.SaleerId,
                                                      a.SaleerName,
                                                      t3.FID,
                                                      t3.FNAME 
                                                    ORDER BY
                                                      SUM ( isnull( c.ActualPayment, 0 ) - isnull( c.WriteOffAmount, 0 ) ) DESC;", Where);
                    // The model is the parameter object, supplying @kws and @Company.
                    returnValue = conn.Query<V_CustomerBalanceModel>(sql, v_CustomerBalanceModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnValue;
        }
        #endregion

        #region 获取客户余额（新版）
        /// <summary>
        /// 获取客户余额（新版）
        /// </summary>
        /// <param name="v_CustomerBalanceModel"></param>
        /// <returns></returns>
        public static List<V_CustomerBalanceModel> QueryCustomerBalanceV2(V_CustomerBalanceModel v_CustomerBalanceModel, System.Data.IDbTransaction oDbTransaction = null)
        {
            // Holds at most one row, and the step after the query makes sure it holds exactly one.
            List<V_CustomerBalanceModel> returnValue = new List<V_CustomerBalanceModel>();
            try
            {
                // A null model throws before any SQL runs.
                if (v_CustomerBalanceModel == null)
                {
                    throw new Exception("查询余额必须传入客户Id");
                }
                string Where = " 1=1 ";

                // A non-blank Id limits capital-flow rows to that customer.
                if (!string.IsNullOrWhiteSpace(v_CustomerBalanceModel.Id))
                {
                    Where += string.Format(" and FCUSTOMERID=@Id");
                }
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A positive CurrencyId is used as given; otherwise the customer's own
                    // currency is looked up.
                    if (StringHelper.ToLong(v_CustomerBalanceModel.CurrencyId) > 0)
                    {
                        Where += string.Format(" and FCURRENCYID=@CurrencyId");
                    }
                    else
                    {
                        // The transaction's connection is used when one is passed, so the lookup
                        // runs inside that transaction. QueryFirstOrDefault<long> yields 0 for no
                        // row, which the >0 test then treats as no currency.
                        long? FCURRENCYID = (oDbTransaction?.Connection ?? conn).QueryFirstOrDefault<long>("select FCURRENCYID from T_BD_CUSTOMER where fid =@Id", new { Id = v_CustomerBalanceModel.Id }, oDbTransaction);
                        if (FCURRENCYID > 0)
                        {
                            // The found currency is written back onto the model so @CurrencyId
                            // binds; the caller sees the new value.
                            v_CustomerBalanceModel.CurrencyId = FCURRENCYID;
                            Where += string.Format(" and FCURRENCYID=@CurrencyId");
                        }
                    }
                  
                  
                    // FBALANCE on the newest flow row (highest FID) is taken as the current
                    // balance.
                    var sql = string.Format(@"SELECT
                                                  top 1 FBALANCE as BalanceAmount
                                                FROM
                                                  T_AR_CAPITALFLOW 
                                    where  {0} order by FID desc", Where);

                    // Same connection choice as the currency lookup, so both reads see the same
                    // transaction.
                    returnValue = (oDbTransaction?.Connection ?? conn).Query<V_CustomerBalanceModel>(sql, v_CustomerBalanceModel, oDbTransaction).ToList();
                    // With no flow row, a single entry with BalanceAmount 0 is added, so callers
                    // can always read the first item.
                    if (returnValue == null || returnValue.Count == 0)
                    {
                        returnValue.Add(new V_CustomerBalanceModel() { BalanceAmount = 0 });
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnValue;
        }
        #endregion


        #region 获取客户余额
        /// <summary>
        /// 获取客户余额
        /// </summary>
        /// <param name="v_CustomerBalanceModel"></param>
        /// <returns></returns>
        public static List<V_CustomerBalanceModel> QueryCustomerBalance(V_CustomerBalanceModel v_CustomerBalanceModel, System.Data.IDbTransaction oDbTransaction = null)
        {
            // Empty when no customer and currency pair passes the filters.
            List<V_CustomerBalanceModel> returnValue = new List<V_CustomerBalanceModel>();
            try
            {
                // Only a null model is rejected here.
                if (v_CustomerBalanceModel == null)
                {
                    throw new Exception("查询余额必须传入客户Id");
                }
                string Where = " 1=1 ";

                if (!string.IsNullOrWhiteSpace(v_CustomerBalanceModel.Id))
                {
                    // A blank Id adds no customer filter.
                    Where += string.Format(" and t2.ID=@Id");
                }
                if (StringHelper.ToLong(v_CustomerBalanceModel.CurrencyId) > 0)
                {
                    // Non-positive or unparseable CurrencyId values add no currency filter.
                    Where += string.Format(" and t3.FID=@CurrencyId");
                }
                // Limits the cross join to each customer's own currency. If @CurrencyId names a
                // different currency, no row is returned.
                Where += " and t3.FID=t2.CurrencyId";
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The balance is audited, uncancelled receipts minus write-offs whose disable
                    // status is null or 0. QueryCustomerBalance_ALL instead subtracts every
                    // write-off whose status is not 1.
                    var sql = string.Format(@"SELECT
                                                  t2.Code,
                                                  t2.ID AS Id,
                                                  t2.NAME AS CustomerName,
                                                  t2.NUMBER AS CustomerNumber,
                                                  t3.FID AS CurrencyId,
                                                  t3.FNAME AS CurrencyName,
                                                  t3.FNUMBER AS CurrencyNumber,
                                                  t3.FSYSMBOL AS SysmBOL,
                                                  ISNULL(
                                                    (
                                                    SELECT SUM
                                                      ( re.FAMOUNT ) 
                                                    FROM
                                                      T_AR_RECEIPT re 
                                                    WHERE
                                                      re.FCUSTOMERID= t2.ID 
                                                      AND re.FCURRENCYID= t3.FID  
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
                                                      AND wc.FCURRENCYID= t3.FID 
                                                      AND isnull( wc.FDISABLESTATUS, 0 ) = 0 
                                                    ),
                                                    0 
                                                  ) AS BalanceAmount 
                                                FROM
                                                  V_BD_CUSTOMER t2
                                                  INNER JOIN T_BD_CURRENCY t3 ON 1=1
                                    where  {0} order by Id desc;", Where);
                    
                    // Runs on the transaction's connection when one is passed, otherwise on the
                    // new connection.
                    returnValue = (oDbTransaction?.Connection ?? conn).Query<V_CustomerBalanceModel>(sql, v_CustomerBalanceModel,oDbTransaction).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnValue;
        }
        #endregion

        #region  获取客户操作日志
        /// <summary>
        /// 获取客户操作日志
        /// </summary>
        /// <param name="v_OperationLogModel"></param>
        /// <returns></returns>
        public static List<V_OperationLogModel> QueryCustomerOperateLog(V_OperationLogModel v_OperationLogModel)
        {
            // Filled by the query below, newest operation first.
            List<V_OperationLogModel> returnValue = new List<V_OperationLogModel>();
            try
            {
                // Only Id 0 is rejected; the message text is shown to the caller as the exception
                // message.
                if (v_OperationLogModel.Id == 0)
                {
                    throw new Exception("传入的参数不对，Id不需要为空！");
                }
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Entries for the customer Id come back newest first by OperateDate.
                    var sql = string.Format(@"select Id,OperaterName,OperateType,Contents,OperateDate
                                                                    from V_BD_CustomerOperationLog
                                                                    where Id=@Id
                                                                    order by OperateDate desc;");
                    returnValue = conn.Query<V_OperationLogModel>(sql, v_OperationLogModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnValue;
        }
        #endregion
        #region 获取客户邀请记录
        /// <summary>
        /// 获取客户邀请记录
        /// </summary>
        /// <param name="v_InvitedCustomersModel"></param>
        /// <returns></returns>
        public static List<V_InvitedCustomersModel> QueryInvitedCustomers(V_InvitedCustomersModel v_InvitedCustomersModel)
        {
            // Filled by the query below, newest CreateDate first.
            List<V_InvitedCustomersModel> returnValue = new List<V_InvitedCustomersModel>();
            try
            {
                // ids is kept locally and nulled on the model so GetSearchFormate does not read
                // it; it is applied below as a list filter.
                string ids = v_InvitedCustomersModel.ids;
                if (!string.IsNullOrWhiteSpace(v_InvitedCustomersModel.ids))
                {
                    v_InvitedCustomersModel.ids = null;
                }
                // Sees the model without ids, so only the remaining properties shape PKField and
                // QueryField.
                SearchFormateModel model = CommonFunctionHelper.GetSearchFormate<V_InvitedCustomersModel>(v_InvitedCustomersModel);

                string Where = " 1=1 ";
                // With a PKField only a.FCUSTOMERID=@Id is added and QueryField is ignored.
                if (!string.IsNullOrWhiteSpace(model.PKField))
                {
                    Where += string.Format(" and a.FCUSTOMERID=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(model.QueryField))
                    Where += " and " + model.QueryField;
                //查询关键字
                if (!string.IsNullOrWhiteSpace(v_InvitedCustomersModel.Keywords))
                {
                    // The caller's Keywords becomes "%text%" so the LIKE below matches anywhere in
                    // Name.
                    v_InvitedCustomersModel.Keywords = string.Format("%{0}%", v_InvitedCustomersModel.Keywords);
                    // This is appended with a leading space. It follows either " 1=1 " or a
                    // condition that ends in a parameter name.
                    Where += " and Name like @Keywords";
                }
                // Holds only the customer-id list; the model's properties are merged in later.
                var filterParams = new DynamicParameters();
                if (!string.IsNullOrWhiteSpace(ids))
                {
                    // Dapper expands a list bound after IN into one parameter per item, so "5,9"
                    // becomes two values and needs no parentheses in the SQL.
                    Where = Where + "  and  a.fcustomerid in @FilterCustomerIds ";
                    filterParams.Add("FilterCustomerIds", ids.Split(','));
                }

                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The left join keeps T_BD_Customer rows with no matching view row; their
                    // CustomerId, name, number and CreateDate come back null.
                    var sql = string.Format(@"select a.FId as Id,b.Id as CustomerId,b.Name as CustomerName,b.Number as CustomerNumber
                                                        ,b.CreateDate, a.FImageUrl
                                                from T_BD_Customer a left join V_BD_Customer b on a.FID=b.Id
                                                        where  {0} order by CreateDate desc;", Where);
                    // Adds @Id and @Keywords from the model next to the id list.
                    filterParams.AddDynamicParams(v_InvitedCustomersModel);
                    returnValue = conn.Query<V_InvitedCustomersModel>(sql, filterParams).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnValue;
        }
        #endregion
        #region  获取客户返佣记录
        /// <summary>
        /// 获取客户返佣记录
        /// </summary>
        /// <param name="returnCommissionWaybillModel"></param>
        /// <returns></returns>
        public static List<ReturnCommissionWaybillModel> QueryReturnCommissionWaybillInfo(ReturnCommissionWaybillModel returnCommissionWaybillModel)
        {
            // Filled by the query below.
            List<ReturnCommissionWaybillModel> returnValue = new List<ReturnCommissionWaybillModel>();
            try
            {
                // The status text is moved off the model before GetSearchFormate so it is matched
                // only by the audit-status mapping below.
                string returnStatus = "";
                if (!string.IsNullOrWhiteSpace(returnCommissionWaybillModel.ReturnCommissionStatus))
                {
                    returnStatus = returnCommissionWaybillModel.ReturnCommissionStatus;
                    returnCommissionWaybillModel.ReturnCommissionStatus = null;
                }
                // Reads the model after ReturnCommissionStatus was nulled.
                SearchFormateModel model = CommonFunctionHelper.GetSearchFormate<ReturnCommissionWaybillModel>(returnCommissionWaybillModel);

                string Where = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(model.PKField))
                {
                    Where += string.Format(" and a.FCUSTOMERID=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(model.QueryField))
                    Where += " and " + model.QueryField;
                //查询关键字
                if (!string.IsNullOrWhiteSpace(returnCommissionWaybillModel.Keywords))
                {
                    // Wraps the caller's Keywords in % for a contains match on Name.
                    returnCommissionWaybillModel.Keywords = string.Format("%{0}%", returnCommissionWaybillModel.Keywords);
                    Where += " and Name like @Keywords";
                }
                if (!string.IsNullOrWhiteSpace(returnStatus))
                {
                    // Only these two exact labels add a filter; any other text returns both
                    // states.
                    if (returnStatus == "已返佣")
                    {
                        Where += " and a.FAUDITSTATUS=1 ";
                    }
                    else if (returnStatus == "待返佣")
                    {
                        Where += " and a.FAUDITSTATUS=0 ";
                    }
                }
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // FAUDITSTATUS 1 is labelled as paid out and every other value as pending, so
                    // filtering on 0 can leave out rows that still show as pending. The
                    // isnull(b.Id,0)>0 test drops receipts with no matching waybill. There is no
                    // ORDER BY, so row order is not fixed.
                    var sql = string.Format(@"select FAMOUNT as ReturnCommissionAmount,case when FAUDITSTATUS=1 then '已返佣' else '待返佣' end as ReturnCommissionStatus,a.FREBATEPRICE as RebatePrice,
                                                   a.FCREATEDATE as CreateDate, c.FSysMBOL as SysMBOL, b.*
                                                  from T_AR_RECEIPT a   left join V_SAL_WayBill b on a.FWAYBILLID=b.Id 
                                                  left join T_BD_CURRENCY c on a.FCURRENCYID=c.FID 
                                                 where isnull(b.Id,0)>0 and {0} ", Where);
                    // The model supplies @Id, @Keywords and any names used by QueryField.
                    returnValue = conn.Query<ReturnCommissionWaybillModel>(sql, returnCommissionWaybillModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnValue;
        }
        #endregion
        #region  邮箱修改密码查询
        /// <summary>
        /// 邮箱修改密码查询
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static List<CustomerModel> QueryCustomerForEmailPwd(string key,string value)
        {
            // One entry per customer row whose chosen column equals the value.
            List<CustomerModel> returnValue = new List<Model.CustomerModel>();
            try
            {
                
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // key names the column: it is put in square brackets with each ] doubled, so
                    // "FEmail" becomes [FEmail]. A null key throws here before the query runs.
                    // value is bound as @Value.
                    var sql = string.Format(@"select FID as Id,FCompany Company, FFORBIDSTATUS ForbidStatus from T_BD_Customer where   {0}=@Value", "[" + key.Replace("]", "]]") + "]");
                    returnValue = conn.Query<CustomerModel>(sql, new { Value = value }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnValue;
        }

        /// <summary>
        /// 旧客户查询
        /// </summary>
        /// <param name="oldCustomerModel"></param>
        /// <returns></returns>
        public static List<OldCustomerModel> QueryOldCustomer(OldCustomerModel oldCustomerModel)
        {
            // Filled by the query below, highest Id first.
            List<OldCustomerModel> returnValue = new List<Model.OldCustomerModel>();
            try
            {
                // Every property of the model is passed to GetSearchFormate, as there are no
                // special filters here.
                SearchFormateModel model = CommonFunctionHelper.GetSearchFormate<OldCustomerModel>(oldCustomerModel);

                string Where = "  1=1 ";
                if (!string.IsNullOrWhiteSpace(model.PKField))
                {
                    Where += string.Format(" and FId=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(model.QueryField))
                    Where += " and " + model.QueryField;
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The inner select drops rows whose FStatus is '已修改' (a null status counts as
                    // '' and is kept) and renames columns. The outer condition therefore sees the
                    // aliased names such as Id and Number.
                    var sql = string.Format(@"select * from (select Fid as  Id,FNumber as Number,FBalance as Balance,FUserType UserType,FReferences Reference,FCREATEDATE CreatDate,FEmail Email
                                                                    ,FStatus Status
                                                                    from T_BD_OldCustomer
                                                                where isnull(FStatus,'')<>'已修改') a where {0} order by Id desc;", Where);
                    // The model is the parameter object for @Id and for any names QueryField uses.
                    returnValue = conn.Query<OldCustomerModel>(sql, oldCustomerModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnValue;
        }
        #endregion
    }
}
