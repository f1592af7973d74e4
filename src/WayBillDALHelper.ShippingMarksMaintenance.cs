/*
 * Reads and writes shipping-mark rows in T_BD_SHIPPINGMARKS through Dapper, and each method opens
 * its own SqlConnection from the configured connection string. Updates take their SET list and key
 * predicate from CommonFunctionHelper.GetSearchFormate, and some Ticket values first require a
 * postcode check. Disabling sets a forbid status on a batch of Ids. Deleting runs in a transaction
 * that snapshots the row as JSON, removes it and writes an operation log before committing.
 * Queries build a WHERE string from model fields, keywords and the session's company list, and can
 * then append self-pickup marks from a second, looser query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Dapper;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 编辑唛头信息
        /// </summary>
        public static bool ModifyShippingMarks(ShippingMarksModel shippingMarksModel)
        {
            // Stays false when the UPDATE matches no row, so a missing key is reported as false
            // rather than as an exception.
            bool isSuccess = false;
            try
            {
                if (!string.IsNullOrWhiteSpace(shippingMarksModel.Number))
                {
                    // Uppercased before GetSearchFormate and Execute, so the stored Number and any
                    // Number parameter are bound in upper case.
                    shippingMarksModel.Number = shippingMarksModel.Number.ToUpper();
                }
              
                // UpdateField and PKField from the returned model are spliced verbatim into the
                // UPDATE text below, so both are checked before a connection is opened.
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate(shippingMarksModel);
                if (searchModel == null)
                    throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(searchModel.PKField))
                    throw new Exception("更新时不能没有主键！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string querySql = "";
                    // This branch runs only when a postcode is given and Ticket equals this first
                    // value. The postcode row supplies three spellings of its city, and the given
                    // city must equal one of them.
                    if (!string.IsNullOrWhiteSpace(shippingMarksModel.ShipToPostCode) && !string.IsNullOrWhiteSpace(shippingMarksModel.Ticket) && shippingMarksModel.Ticket== "伦凯")
                    {
                         querySql = string.Format(@"select FCityName as  CityName,FCityThName CityThName,FCityEnName CityEnName from T_BD_POSTCODE where FPOSTCODE=@PostCode ");
                        PostCodeModel postCode = conn.QueryFirstOrDefault<PostCodeModel>(querySql, new { PostCode = shippingMarksModel.ShipToPostCode });
                        var cityName = "";
                        // With no city in the request, the city already stored on the record with
                        // this Id is compared instead.
                        if (!string.IsNullOrWhiteSpace(shippingMarksModel.ShipToCity))
                        {
                            cityName = shippingMarksModel.ShipToCity;
                        }
                        else
                        {
                            querySql = string.Format(@"select FSHIPTOCITY from T_BD_SHIPPINGMARKS where FId=@Id ");
                            cityName = conn.QueryFirstOrDefault<string>(querySql, new { Id = shippingMarksModel.Id });
                        }
                        // Example: a postcode row with names A, B and C passes for city B and
                        // throws for D. An unknown postcode (null row) raises no error here.
                        if (postCode != null && postCode.CityName != cityName && postCode.CityThName != cityName && postCode.CityEnName != cityName)
                        {
                            throw new Exception("传入的邮编和城市不匹配，请检查");
                        }
                    }else if(!string.IsNullOrWhiteSpace(shippingMarksModel.ShipToPostCode)&& !string.IsNullOrWhiteSpace(shippingMarksModel.Ticket) && shippingMarksModel.Ticket == "KEC")//邮编国内匹配
                    {
                        querySql = $@"select FPOSTCODE PostCode from T_BD_POSTCODE where FPOSTCODE=@PostCode ";
                        var shipToPostCode = conn.QueryFirstOrDefault<PostCodeModel>(querySql, new { PostCode = shippingMarksModel.ShipToPostCode});
                        if (shipToPostCode == null || string.IsNullOrWhiteSpace(shipToPostCode.PostCode))
                        {
                            throw new Exception("传入的邮编不匹配，请检查");
                        }
                    }
                    // Dapper resolves the @ parameters inside the generated SET and WHERE
                    // fragments from same-named properties of shippingMarksModel.
                    string sql = $@"Update T_BD_SHIPPINGMARKS set {searchModel.UpdateField}
                                                                where  {searchModel.PKField};";
                    var result = conn.Execute(sql, shippingMarksModel);
                    isSuccess = result > 0 ? true : false;
                }                                                        
                 
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }


        /// <summary>
        /// 禁用唛头
        /// </summary>
        public static bool ForbiddenShippingMarks(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool isSuccess = false;
            try
            {
                // Rejects a null model or an empty Id list before touching the database.
                if (forbiddenModel == null || forbiddenModel.IdCollection.Count == 0)
                    throw new Exception("Id不允许为空！");
               
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Dapper expands "in @Ids" into one parameter per element of IdCollection. The
                    // caller's Status value is written as given, and the user id is recorded as
                    // both forbidder and modifier, with server-side timestamps.
                    string sql = $@"Update T_BD_SHIPPINGMARKS set FFORBIDSTATUS=@ForbidStatus
                                                                ,FFORBIDDERID=@ForbidderId,FFORBIDDATE=getdate()
                                                                ,FMODIFIERID=@ForbidderId,FMODIFYDATE=getdate()
                                                                where  FID in @Ids;";
                    var result = conn.Execute(sql, new { ForbidderId = userSession.UserId, ForbidStatus = forbiddenModel.Status, Ids = forbiddenModel.IdCollection });
                    // True if at least one Id matched. For example, three Ids with only one
                    // existing row still return true.
                    isSuccess = result > 0 ? true : false;
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }

        /// <summary>
        /// 查找销售员
        /// </summary>
        public static List<ShippingMarksModel> QueryCustomerSales(ShippingMarksModel shippingMarksModel,UserSession userSession=null)
        {
            List<ShippingMarksModel> list = new List<ShippingMarksModel>();
            try
            {
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate(shippingMarksModel);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Looks up Number both as a customer number and as a shipping-mark number,
                    // keeping only non-forbidden rows. The second SELECT takes its column names
                    // from the first, so FCUSTOMERID arrives as CustomerId. UNION drops a row that
                    // both lookups produce identically.
                    string sql = @"
                    select a.FNUMBER,a.FID as CustomerId ,a.FSALEERID as SaleerId ,b.FSHORTNAME as ShortCompanyName
                    from T_BD_CUSTOMER a
                    inner JOIN T_BD_COMPANY b on b.FID = a.FCOMPANY
                    where  FNUMBER=@Number and a.FFORBIDSTATUS=0   

                    union
                    select a.FNUMBER,a.FCUSTOMERID,b.FSALEERID,c.FSHORTNAME as ShortCompanyName 
                    from T_BD_SHIPPINGMARKS a 
                    inner join T_BD_CUSTOMER b on a.FCUSTOMERID=b.FID  
                    inner join  T_BD_COMPANY c on c.FID = b.FCOMPANY   
                    where  a.FNUMBER=@Number and a.FFORBIDSTATUS=0;";

                    // @Number is bound from the model's Number property.
                    list = conn.Query<ShippingMarksModel>(sql, shippingMarksModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }

        /// <summary>
        /// 删除唛头
        /// </summary>
        /// <exception cref="Exception"></exception>
        public static bool DeleteShippingMarks(ShippingMarksModel marksModel, UserSession userSession)
        {
            bool isSuccess = false;
            IDbTransaction transaction = null;
            string sql = "";
            // Ids below 1 are rejected before any connection or transaction exists.
            if (marksModel.Id < 1)
            {
                throw new Exception("ID不能为空！");
            }
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Opened explicitly because BeginTransaction needs an open connection. Every
                    // statement after this passes the transaction, as SqlClient requires once one
                    // is pending.
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    sql = @"
SELECT *
FROM T_BD_SHIPPINGMARKS
WHERE FID=@Id";
                    // Confirms the row exists. The dynamic row is kept so its FMARKS value can
                    // appear in the log text.
                    dynamic shippingMark = conn.QueryFirstOrDefault<dynamic>(sql, new { marksModel.Id }, transaction);
                    if (shippingMark == null) {
                        throw new Exception("数据不存在或已删除！");
                    }
                    sql = @"
SELECT *
FROM T_BD_SHIPPINGMARKS
WHERE FID=@Id";
                    var jsonData = "";
                    dynamic deleteData;
                    // Reads the same row again as a list wrapped in a ShippingMarks property, then
                    // serializes it to indented JSON without null columns. This snapshot of the
                    // deleted data is stored in the operation log.
                    using (var data = conn.QueryMultiple(sql, new { marksModel.Id }, transaction))
                    {
                        deleteData = new { ShippingMarks = data.Read().ToList() };
                        jsonData = JsonConvert.SerializeObject(deleteData, Formatting.Indented, new JsonSerializerSettings
                        {
                            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                            NullValueHandling = NullValueHandling.Ignore
                        });
                    }

                    // top(1) limits the delete to a single row for this FID.
                    sql = @"
DELETE top(1) FROM T_BD_SHIPPINGMARKS
WHERE FID=@Id
";
                    int result = conn.Execute(sql, new { marksModel.Id }, transaction);
                    // Zero affected rows throws, which sends control to the catch block and its
                    // rollback.
                    if (result <= 0)
                    {
                        throw new Exception("删除失败！");
                    }

                    OperationLogModel operationLog = new OperationLogModel();
                    operationLog.UserId = userSession.UserId;
                    operationLog.BillId = marksModel.Id;
                    operationLog.TableName = "T_BD_SHIPPINGMARKS";
                    // Local server time is stored as a formatted string, not as a DateTime.
                    operationLog.OperateDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    operationLog.OperateType = "删除唛头";
                    operationLog.Contents = string.Format("唛头[{0}]已删除", shippingMark.FMARKS);
                    operationLog.JsonData = jsonData;
                    // The log is written on the same connection before Commit, so a failure here
                    // also lands in the rollback path.
                    CommonDALHelper.WriteOperateLog(operationLog, conn);

                    logger.Info(string.Format("删除{0}唛头,数据记录：{1}", shippingMark.FMARKS, jsonData));

                    // Commit is reached only after the existence check, the delete and the log
                    // write have all succeeded.
                    transaction.Commit();
                    isSuccess = true;

                }
            }
            catch (Exception)
            {

                // transaction is still null if opening the connection or BeginTransaction failed.
                // In that case nothing is rolled back and the error is simply rethrown.
                if (transaction != null)
                {
                    transaction.Rollback();
                }

                throw;
            }
            return isSuccess;
        }
        /// <summary>
        /// 查询唛头
        /// </summary>
        /// <param name="searchByDropDownList">是否是下拉菜单搜索，是则强化查询，排除自由查询</param>
        public static List<ShippingMarksModel> QueryShippingMarks(ShippingMarksModel shippingMarksModel
            , UserSession userSession=null,bool searchByDropDownList= false,bool searchPickUp=true)
        {
            List<ShippingMarksModel> list = new List<ShippingMarksModel>();
            try
            {
                string option = "";
                // "GetFirst" is turned into a TOP 1 on the main query, and the property is cleared
                // before the model goes to GetSearchFormate.
                if (shippingMarksModel.MethodTypeName == "GetFirst")
                {
                    shippingMarksModel.MethodTypeName = null;
                    option += "TOP 1 ";
                }

                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate(shippingMarksModel);

                // Starting with " 1=1 " lets every later clause be appended with a leading " and
                // ".
                string condition = " 1=1 ";
                // A populated key field narrows the search to Id alone. Otherwise the formatter's
                // QueryField conditions are used.
                if (!string.IsNullOrWhiteSpace(searchModel.PKField))
                {
                    condition += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchModel.QueryField))
                    condition += " and " + searchModel.QueryField;
                
                if (searchByDropDownList)
                {                   
                    var keywords= shippingMarksModel.Keywords;
                    // True only for a non-empty, all-digit keyword. "1234" is true, while "12a"
                    // and "" are false.
                    var customerIdIsNumber = keywords.All(char.IsDigit) && keywords.Length > 0;//是否是数字（针对客户编码）
                    shippingMarksModel.Keywords = string.Format("%{0}%", shippingMarksModel.Keywords);
                    // For this login company code with a numeric keyword, either a partial Number
                    // match or an exact CustomerId match qualifies. For example, "1234" gives
                    // Number like '%1234%' or CustomerId = 1234.
                    if (userSession.LoginCompany == "WQ"&& customerIdIsNumber)//日本需求：唛头编码、客户编码模糊
                    {
                        condition += string.Format(" and (Number like @Keywords or CustomerId = {0})",keywords);
                    }
                    else
                    {
                        condition += " and (Number like @Keywords  )";
                    }
                       
                   
                }
                else if (!string.IsNullOrWhiteSpace(shippingMarksModel.Keywords))
                {
                    // Keywords are wrapped in % for LIKE, and GetKeywordsSearchCondition extends
                    // condition through the ref parameter.
                    shippingMarksModel.Keywords = string.Format("%{0}%", shippingMarksModel.Keywords);
                    var keywordsCondition = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryShippingMarks, ref condition);
                }
                
                // AllCompany is inserted as list text. For example, "3,7" yields CompanyId in
                // (3,7). This is skipped for the excluded login company.
                if (userSession != null &&!string.IsNullOrWhiteSpace(userSession.AllCompany)&& userSession.LoginCompany!="顺途")
                {
                    //权限查询,除指定公司外都先按自己公司所属查询
                    condition += string.Format(" and CompanyId in ({0}) ", userSession.AllCompany);
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Placeholder {1} puts the optional "TOP 1 " directly after select, and {0} is
                    // the built condition. The left join supplies IsLOCK, which is null when no
                    // customer row matches.
                    string sql = string.Format(@"select  {1} SalesMan,Id,Number,CustomerId,CustomerName,CustomerNumber,ShipToCountry,ShipToCountryName,SalesMan,ShipToState,SaleerId,KOL
                                                                ,ShipToCity,ShipToArea,ShipToAddr,ShipToContact,ShipToEmail,ShipToTel,ForbidStatus,Remarks,Tag,MnemonicCode
                                                                ,ShipToPostCode,ReceveCompany,CompanyId,b.FIsLOCK as IsLOCK
                                                                from V_BD_ShippingMarks a
                                                                left JOIN T_BD_CUSTOMER b ON a.CustomerId =b.FID
                                                                where  ForbidStatus=0 and CompanyId>0 and {0}", condition,option);
                    // Drop-down results list shorter Numbers first, so "AB" precedes "AB12". Other
                    // searches list the newest Id first.
                    if (searchByDropDownList)
                    {
                        sql += " order by Len(Number);";
                    }else
                        sql += " order by Id desc;";
                    list = conn.Query<ShippingMarksModel>(sql, shippingMarksModel).ToList();
                    // Pickup marks are appended after the main results without removing rows
                    // already in the list. This second query applies neither TOP 1 nor
                    // CompanyId>0.
                    if (searchPickUp) {
                        if (condition.Contains("and CustomerId=@CustomerId"))
                        {
                            // Drops the customer filter so pickup marks of any customer are
                            // included. The match only works when the condition contains exactly
                            // this text.
                            condition = condition.Replace("and CustomerId=@CustomerId", " ");
                        }
                        if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                        {
                            // The company clause is rebuilt with the same format string so the
                            // text match succeeds, and it is replaced with a space so other
                            // clauses stay intact.
                            if (condition.Contains(string.Format(" and CompanyId in ({0}) ", userSession.AllCompany)))
                            {
                                condition = condition.Replace(string.Format(" and CompanyId in ({0}) ", userSession.AllCompany), " ");
                            }
                        }
                        sql = string.Format(@"select SalesMan,Id,Number,CustomerId,CustomerName,CustomerNumber,ShipToCountry,ShipToCountryName,SalesMan,ShipToState
                                        ,SaleerId,KOL,ReceveCompany,CompanyId,b.FIsLOCK as IsLOCK
                                        ,ShipToCity,ShipToArea,ShipToAddr,ShipToContact,ShipToEmail,ShipToTel,ForbidStatus,Remarks,Tag,MnemonicCode,ShipToPostCode
                                        from V_BD_ShippingMarks  a
                                        left JOIN T_BD_CUSTOMER b ON a.CustomerId =b.FID
                                        where  Tag='自提' and  ForbidStatus=0  and {0} order by Id desc,IsDefault desc ;", condition);
                        var pickupList = conn.Query<ShippingMarksModel>(sql, shippingMarksModel).ToList();
                        if (pickupList != null)
                            list.AddRange(pickupList);
                    }
                   
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }
        /// <summary>
        /// Returns the next number from the WaybillSequence database sequence. Each call consumes a
        /// value whether or not the caller uses it.
        /// </summary>
        public static long getWaybillId()
        {
            long nextVal;
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                string querySql = $@"select NEXT VALUE FOR WaybillSequence;";
                nextVal = conn.QueryFirstOrDefault<long>(querySql, null);
            }
            return nextVal;
        }
    }
}
