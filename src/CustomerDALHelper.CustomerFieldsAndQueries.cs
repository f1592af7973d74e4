/*
 * Reads and updates customer records in T_BD_CUSTOMER and its view V_BD_Customer through Dapper,
 * and each method opens and disposes its own SqlConnection. The Modify methods take a
 * comma-separated list of customer IDs in Number, update those rows, then write an operation log
 * on the same connection. UpdateOldCustomer replaces a customer row with one imported from
 * T_BD_OLDCUSTOMER inside one transaction, and moves waybill and delivery records to the imported
 * ID. QueryCustomer builds a WHERE clause from a filter model and is also used by the other
 * methods to check that a customer exists. Errors are rethrown to the caller.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class CustomerDALHelper
    {


        /// <summary>
        /// 修改客户返利方案
        /// </summary>
        /// <param name="customerModel"></param>
        /// <param name="oUserSession"></param>
        /// <returns></returns>
        public static bool ModifyCustomerReturn(CustomerModel customerModel, UserSession oUserSession)
        {
            // Stays false unless the UPDATE reports at least one affected row. Failures surface as
            // exceptions, not as false.
            bool bReturn = false;
            try
            {
                // Number here is the list of target customer FIDs separated by commas, and
                // ReturnId must be zero or more. Bad input is rejected before any connection is
                // opened.
                if (customerModel == null || customerModel.Number == "" || customerModel.ReturnId == null || customerModel.ReturnId < 0)
                    throw new Exception("更新参数不对，请检查！");
                using (SqlConnection oConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A freshly created connection is closed, so this always opens it.
                    if (oConn.State == System.Data.ConnectionState.Closed)
                        oConn.Open();
                    // Null or negative rebates are written as 0. The caller's model is changed in
                    // place, so the JSON in the log also shows the clamped values.
                    if (customerModel.VolumeRebate < 0 || customerModel.VolumeRebate == null)
                    {
                        customerModel.VolumeRebate = 0;
                    }
                    if (customerModel.WeightRebate < 0 || customerModel.WeightRebate == null)
                    {
                        customerModel.WeightRebate = 0;
                    }
                    // The Ids array goes through Dapper list expansion, which turns "in @Ids" into
                    // one parameter per element. For example, Number "12,15" updates FID 12 and
                    // 15.
                    string strTemp = string.Format("Update T_BD_CUSTOMER set FRETURNID={0},FWeightRebate={1},FVolumeRebate={2} where FID in @Ids; ", customerModel.ReturnId, customerModel.WeightRebate, customerModel.VolumeRebate);
                    int iReturn = oConn.Execute(strTemp, new { Ids = customerModel.Number.Split(',') });
                    // With "12,15" and both rows present, Execute returns 2, giving true. IDs that
                    // match nothing give 0 and false, but the log below is still written.
                    bReturn = (iReturn > 0) ? true : false;
                    //操作日志
                    string[] arrCustomer = customerModel.Number.Split(',');
                    // The log is filed under the first ID only, while Contents records the whole
                    // list. Convert.ToInt64 throws if that element is not numeric, and by then the
                    // UPDATE has already run because no transaction wraps the two steps.
                    string customerId = arrCustomer[0];
                    OperationLogModel logModel = new OperationLogModel
                    {
                        UserId = oUserSession.UserId,
                        BillId = Convert.ToInt64(customerId),
                        TableName = DBTableName.Customer,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "修改客户返利方案",
                        Contents = $"修改客户ID{customerModel.Number} {"返利方案ID" + customerModel.ReturnId}",
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(customerModel),
                    };
                    // The log is written on the same open connection, before it is disposed.
                    CommonDALHelper.WriteOperateLog(logModel, oConn);
                }
            }
            catch (Exception ex)
            {
                // Any error from validation, the update or the log reaches the caller as an
                // exception.
                throw ex;
            }
            return bReturn;
        }

        /// <summary>
        /// 修改客户推荐人
        /// </summary>
        /// <param name="customerModel"></param>
        /// <param name="oUserSession"></param>
        /// <returns></returns>
        public static bool ModifyCustomerReferrer(CustomerModel customerModel, UserSession oUserSession)
        {
            bool bReturn = false;
            try
            {
                // CustomerId here is the referrer's ID, and Number is the comma-separated list of
                // customers being changed.
                if (customerModel == null || customerModel.Number == "" || customerModel.CustomerId == null || customerModel.CustomerId < 0)
                    throw new Exception("更新参数不对，请检查！");
                // The referrer must be an enabled customer, found through QueryCustomer with
                // ForbidStatus "0". No session is passed, so no company restriction applies to
                // this lookup.
                V_CustomerModel targetCustomer = QueryCustomer(new CustomerModel() { Id = customerModel.CustomerId, ForbidStatus = "0" }).FirstOrDefault();
                if (targetCustomer != null && targetCustomer.Id > 0)
                {
                    customerModel.CustomerId = targetCustomer.Id;
                }
                else
                {
                    // An unknown or disabled referrer stops the method before any write.
                    throw new Exception("选择的推荐人不存在或已被禁用！The selected recommender does not exist or has been disabled！");
                }
                using (SqlConnection oConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oConn.State == System.Data.ConnectionState.Closed)
                        oConn.Open();
                    // The referrer is stored in the FCUSTOMERID column of every listed customer.
                    string strTemp = string.Format("Update T_BD_CUSTOMER set FCUSTOMERID={0} where FID in @Ids; ", customerModel.CustomerId);
                    int iReturn = oConn.Execute(strTemp, new { Ids = customerModel.Number.Split(',') });
                    // True when at least one listed customer row was updated. The log is written
                    // either way.
                    bReturn = (iReturn > 0) ? true : false;
                    //操作日志
                    string[] arrCustomer = customerModel.Number.Split(',');
                    // Only the first listed ID becomes the log's BillId.
                    string customerId = arrCustomer[0];
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = oUserSession.UserId,
                        BillId = Convert.ToInt64(customerId),
                        TableName = DBTableName.Customer,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "修改客户推荐人",
                        Contents = $"修改客户ID{customerModel.Number} {"推荐人" + customerModel.CustomerId}",
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(customerModel),
                    }, oConn);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bReturn;
        }
        /// <summary>
        /// 修改客户最终归属公司
        /// </summary>
        /// <param name="customerModel"></param>
        /// <param name="oUserSession"></param>
        /// <returns></returns>
        public static bool ModifyCustomerCompany(CustomerModel customerModel, UserSession oUserSession)
        {
            bool bReturn = false;
            try
            {
                // Same checks as ModifyCustomerReferrer: CustomerId must be present and not
                // negative, and Number holds the target IDs.
                if (customerModel == null || customerModel.Number == "" || customerModel.CustomerId == null || customerModel.CustomerId < 0)
                    throw new Exception("更新参数不对，请检查！");
                // The chosen customer is validated the same way, as an enabled customer found
                // through QueryCustomer.
                V_CustomerModel targetCustomer = QueryCustomer(new CustomerModel() { Id = customerModel.CustomerId, ForbidStatus = "0" }).FirstOrDefault();
                if (targetCustomer != null && targetCustomer.Id > 0)
                {
                    customerModel.CustomerId = targetCustomer.Id;
                }
                else
                {
                    throw new Exception("选择的推荐人不存在或已被禁用！The selected recommender does not exist or has been disabled！");
                }
                using (SqlConnection oConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oConn.State == System.Data.ConnectionState.Closed)
                        oConn.Open();
                    // The statement sets FCUSTOMERID, the same column ModifyCustomerReferrer
                    // writes. The log entry below also uses the same operation type text.
                    string strTemp = string.Format("Update T_BD_CUSTOMER set FCUSTOMERID={0} where FID in @Ids; ", customerModel.CustomerId);
                    int iReturn = oConn.Execute(strTemp, new { Ids = customerModel.Number.Split(',') });
                    bReturn = (iReturn > 0) ? true : false;
                    //操作日志
                    string[] arrCustomer = customerModel.Number.Split(',');
                    string customerId = arrCustomer[0];
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = oUserSession.UserId,
                        BillId = Convert.ToInt64(customerId),
                        TableName = DBTableName.Customer,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "修改客户推荐人",
                        Contents = $"修改客户ID{customerModel.Number} {"推荐人" + customerModel.CustomerId}",
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(customerModel),
                    }, oConn);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bReturn;
        }



        public static bool UpdateOldCustomer(CustomerModel customerModel, UserSession userSession = null)
        {
            bool bReturn = false;
            // Declared outside the using block so the whole sequence shares one transaction. If an
            // exception occurs before Commit, disposing the connection rolls it back.
            IDbTransaction idbTransaction = null;
            try
            {
                string oldNumber = "";
                // Number here is a legacy customer code, not a list of IDs. Id identifies the
                // current customer row that will be replaced.
                if (string.IsNullOrWhiteSpace(customerModel.Number))
                {
                    throw new Exception("请输入老客户编码");
                }
                // If no legacy record has this code, the method stops before opening a connection.
                List<OldCustomerModel> oldCustomerModelList = QueryOldCustomer(new OldCustomerModel { Number = customerModel.Number });
                if (oldCustomerModelList.Count <= 0)
                {
                    throw new Exception("老客户编码不存在");
                }
                else
                {
                    using (SqlConnection oConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        string strDsSql = "";
                        string strLog = "";
                        if (oConn.State == System.Data.ConnectionState.Closed)
                            oConn.Open();
                        idbTransaction = oConn.BeginTransaction();
                        // The current FNUMBER is read before the row is replaced, so waybills
                        // tagged with that number can be found afterwards.
                        oldNumber = oConn.ExecuteScalar<string>("select FNUMBER from T_BD_CUSTOMER where FID=@CustomerId", new { CustomerId = customerModel.Id }, idbTransaction);
                        // The swap runs only when exactly one legacy record matches. With two or
                        // more, nothing is moved, yet the log is still written, the transaction
                        // commits and the method returns true.
                        if (oldCustomerModelList.Count == 1)
                        {
                            // IDENTITY_INSERT lets the insert keep the legacy FID. Columns
                            // prefixed with b. come from the legacy row, FREMARKS gets the legacy
                            // FUSERTYPE appended, and FISUPDATE is set to 1. The insert only
                            // happens if the legacy row's status is not already the "modified"
                            // marker. Only when it inserted does the script delete the old row and
                            // set that marker on the legacy record.
                            strDsSql =
                            $@"SET IDENTITY_INSERT T_BD_CUSTOMER ON  
                        Insert T_BD_CUSTOMER (FID,FNUMBER,FNAME,FPWD,FREMARKS,FERRORCOUNT,FTEL,FADDRESS,FCURRENCYID,FSALEERID,FISLOCK,FWEIXINNO,FLASTLOGINDATE,FLOGINTYPE,FFORBIDDERID,
                        FFORBIDSTATUS,FFORBIDDATE,FCREATERID,FCREATEDATE,FMODIFIERID,FMODIFYDATE,FOPENID,FSESSIONKEY,FADDITIONCOEFFICIENT,FCONSIGNEES,FCUSTOMERID,FIMAGEURL,FEMAIL,
                        FCOUNTRY,FCOMPANY,FCUSTOMERTOKEN,FSCHEMEID,FWEIGHTREBATE,FVOLUMEREBATE,FUNIONID,FPCOPENID,FCLIENTID,FISUPDATE)
                        select b.FID,b.FNUMBER,FNAME,FPWD,FREMARKS+FUSERTYPE as FREMARKS,FERRORCOUNT,FTEL,FADDRESS,FCURRENCYID,FSALEERID,FISLOCK,FWEIXINNO,FLASTLOGINDATE,FLOGINTYPE,FFORBIDDERID,
                        FFORBIDSTATUS,FFORBIDDATE,FCREATERID,b.FCREATEDATE,FMODIFIERID,FMODIFYDATE,FOPENID,FSESSIONKEY,FADDITIONCOEFFICIENT,FCONSIGNEES,FCUSTOMERID,FIMAGEURL,
                        b.FEMAIL,FCOUNTRY,FCOMPANY,FCUSTOMERTOKEN,FSCHEMEID,FWEIGHTREBATE,FVOLUMEREBATE,FUNIONID,FPCOPENID,FCLIENTID,1 from T_BD_CUSTOMER a
                        left join T_BD_OLDCUSTOMER b on b.FNUMBER=@Number  where a.FID=@CustomerId and b.FSTATUS<>'已修改' and b.FNumber=@Number;
                        if @@ROWCOUNT>0
                        begin
                        delete T_BD_CUSTOMER  where FID=@CustomerId;
                        Update T_BD_OLDCUSTOMER set FSTATUS='已修改' where FId=@Id;
                        end
                        SET IDENTITY_INSERT T_BD_CUSTOMER  OFF ;";

                            // Execute returns the total rows affected by the script. If the insert
                            // was skipped, nothing else ran, so the total is 0.
                            int iReturn = oConn.Execute(strDsSql, new
                            {
                                Id = oldCustomerModelList[0].Id,
                                Number = oldCustomerModelList[0].Number,
                                Email = oldCustomerModelList[0].Email,
                                CustomerId = customerModel.Id
                            }, idbTransaction);
                            // Throwing here leaves the transaction uncommitted, so nothing is
                            // kept.
                            if (iReturn <= 0)
                                throw new Exception("老客户资料已导入或当前客户不存在");
                            // Moves waybills and delivery records to the new identity when they
                            // match both the old ID and the old number. For example, customer 500
                            // numbered "A1" becoming legacy ID 120 numbered "B7" turns rows with
                            // FCUSTOMERID=500 and FMARKS='A1' into 120 and 'B7'.
                            oConn.Execute(@"update T_SAL_WAYBILL set FCUSTOMERID=@Id,FMARKS=@Number where FMARKS=@OldNumber and FCUSTOMERID=@CustomerId;
                                                        update T_SAL_DELIVERYEXPRESS set FCUSTOMERID=@Id,FMARKS=@Number where FMARKS=@OldNumber and FCUSTOMERID=@CustomerId;", new
                            {
                                Id = oldCustomerModelList[0].Id,
                                Number = oldCustomerModelList[0].Number,
                                OldNumber = oldNumber,
                                CustomerId = customerModel.Id
                            }, idbTransaction);
                            // Adds the old and new code and ID to the log text. When the swap was
                            // skipped this stays empty.
                            strLog = $",导入老系统客户资料将编码由{oldNumber}改为了{oldCustomerModelList[0].Number}，Id由{customerModel.Id}改为了{oldCustomerModelList[0].Id}";
                        }
                        // The log uses the model's ModifierId rather than the session, and its
                        // BillId is the pre-import ID. It is written inside the transaction, so it
                        // commits or rolls back with the data.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = customerModel.ModifierId,
                            BillId = customerModel.Id,
                            TableName = DBTableName.Customer,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "修改客户",
                            Contents = $"修改客户{customerModel.Name + strLog}",
                            JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(customerModel),
                        }, oConn, idbTransaction);

                        idbTransaction.Commit();
                        bReturn = true;

                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return bReturn;
        }
        /// <summary>
        ///  查询客户营销活动
        /// </summary>
        /// <param name="customerModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<CustomerModel> QueryCustomer_CheckIn(CustomerModel customerModel, UserSession userSession = null)
        {
            List<CustomerModel> customerModelList = new List<CustomerModel>();
            try
            {
                string name = "";
                if (!string.IsNullOrWhiteSpace(customerModel.Name))
                {
                    name = customerModel.Name;
                    customerModel.Name = null;

                }
                using (SqlConnection oConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strDsSql = "";
                    // A Keywords value of exactly "0" skips the customer tables and returns one
                    // placeholder row with ID 0, Number '0' and Name '0'.
                    if (customerModel.Keywords == "0")
                    {
                        strDsSql = string.Format(@"select ID,Number,Name from 
                        (
						select 0 as ID,'0' as Number,'0' as Name,0 as SaleerId  
                        ) as tb where 1=1 ", customerModel.Keywords);
                    }
                    else
                    {
                        // The union lets a search match either a customer number or a shipping
                        // mark. A mark row carries the mark as Number together with its owner's ID
                        // and name. UNION removes identical rows, and disabled customers are
                        // excluded from both parts.
                        strDsSql = string.Format(@"select ID,Number,Name from 
                        (
                        select ID,Number,Name,SaleerId  from V_BD_Customer where isnull(ForbidStatus,0)=0 
                        union 
                        select distinct b.ID,a.FNUMBER as MARK,b.Name,b.SaleerId from T_BD_SHIPPINGMARKS a inner join V_BD_Customer b on a.FCUSTOMERID=b.ID  where isnull(ForbidStatus,0)=0  
                        ) as tb  where 1=1 ");
                        // "Exteam" logins match on customer number only. All other logins, and
                        // calls without a session, also match on ID.
                        if (userSession != null && userSession.LoginCompany == "Exteam")
                        {
                            strDsSql += " and Number like '%'+@Keywords+'%' ";
                        }
                        else
                        {
                            // The keyword is wrapped in % inside SQL. A null Keywords makes the
                            // pattern NULL, and then no rows match.
                            strDsSql += " and (Number like '%'+@Keywords+'%'  or ID like '%'+@Keywords+'%') ";
                        }

                        // The salesperson filter is added only for a positive SaleerId.
                        if (customerModel.SaleerId > 0)
                        {
                            strDsSql += string.Format(" and SaleerId={0} ", customerModel.SaleerId);
                        }
                    }
                    strDsSql += " order by Id desc; ";
                    // The model itself is the parameter object, so @Keywords is bound from its
                    // Keywords property.
                    customerModelList = oConn.Query<CustomerModel>(strDsSql, customerModel, buffered: true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return customerModelList;
        }

        /// <summary>
        /// 查询客户是否开启排除积分
        /// </summary>
        /// <param name="customerModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<CustomerModel> QueryCustomerIsShowIntegral(CustomerModel customerModel, UserSession userSession = null)
        {
            List<CustomerModel> customerModelList = new List<CustomerModel>();
            // The result always has exactly one element. Its IsIntegral starts at 0 and is the
            // only value callers get back.
            customerModelList.Add(new CustomerModel { IsIntegral = 0 });
            try
            {
                using (SqlConnection oConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    //id 40积分限制客户，若不在则进行判断
                    if (userSession != null && userSession.LoginCompany == "蓝翼")
                    {
                        // Loads the enabled support-info entries of this type, ordered by Seq.
                        // Each entry's CompanyId lists the companies on the list.
                        var sqlq = $@"select TYPE,Id,Number,Name,Remarks,Seq,SupportInfoTypeId,SupporInfoTypeNumber,SupportInfoTypeName,ForbidStatus,ForbidderName,EName,
                         Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,CompanyId,CompanyName,IsDefault,Code from V_BD_SupportInfo
                                     where  SupportInfoTypeId=40 and ForbidStatus=0 order by Seq;";
                        List<SupportInfoModel> supportInfoModelList = oConn.Query<SupportInfoModel>(sqlq).ToList();

                        //判断客户公司是否存在积分白名单中
                        var ShortName = "";
                        // The customer is looked up without a session, so company restrictions do
                        // not hide it.
                        var customer = QueryCustomer(new CustomerModel() { Id = StringHelper.ToLong(customerModel.Id) }).FirstOrDefault();
                        bool isShow = false;
                        // Only a found customer whose own IsIntegral is 0 is compared against the
                        // list. If the customer is missing or has another IsIntegral value, isShow
                        // stays false and the result becomes 1.
                        if (customer != null && customer.IsIntegral == 0)
                        {
                            ShortName = customer.Company;
                            //判断客户可用公司
                            if (!string.IsNullOrEmpty(userSession.AllCompany))
                            { 

                                foreach(var supportInfoModel in supportInfoModelList)
                                 {
                                  // Both values are split on commas and any shared element counts
                                  // as a match. For example, an entry CompanyId "A,B" and a
                                  // customer Company "B" match, so the result stays 0.
                                  string[] Company = supportInfoModel.CompanyId.Split(',');
                                  string[] allCompany = ShortName.Split(',');
                                  var isExist = Company.Any(c => allCompany.Contains(c));
                                    if (isExist)
                                    {
                                        isShow = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // No matching entry means the result is flagged 1.
                        if (isShow == false)
                        {
                            customerModelList[0].IsIntegral = 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return customerModelList;
        }

        /// <summary>
        /// 查询客户信息
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static List<V_CustomerModel> QueryCustomer(CustomerModel customerModel, UserSession userSession = null)
        {
            List<V_CustomerModel> customerModelList = new List<V_CustomerModel>();
            try
            {
                // Logs the session and the filter to "QueryLogger" before any filter fields are
                // cleared.
                log4net.LogManager.GetLogger("QueryLogger").Info("QueryCustomer查询人信息: " + Newtonsoft.Json.JsonConvert.SerializeObject(new { userSession = userSession, customerModel = customerModel }));
                string name = "";
                // Name, CreateDate, KOL, Number, CompanyId and IsPush are copied out and set to
                // null so GetSearchFormate does not turn them into conditions, because each gets
                // its own SQL below. This changes the caller's model: afterwards those properties
                // are null and Keywords carries the % wrapping.
                if (!string.IsNullOrWhiteSpace(customerModel.Name))
                {
                    name = customerModel.Name;
                    customerModel.Name = null;

                }
                string createDate = "";
                if (customerModel.CreateDate != null)
                {
                    createDate = customerModel.CreateDate.Value.ToString("yyyy-MM-dd");
                    customerModel.CreateDate = null;

                }
                string kol = "";
                if (customerModel.KOL != null)
                {
                    kol = customerModel.KOL.ToString();
                    customerModel.KOL = null;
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
                bool? isPush = null;
                if (customerModel.IsPush != null)
                {
                    isPush = customerModel.IsPush;
                    customerModel.IsPush = null;
                }
                // Any remaining set properties go to GetSearchFormate. When it reports a PKField,
                // only Id=@Id is added, bound from the model's Id. Otherwise its QueryField text
                // is appended.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<CustomerModel>(customerModel);
                string sWhere = " 1=1 ";

                if (!string.IsNullOrWhiteSpace(number))
                {
                    //支持多个查询，以逗号隔开
                    number = number.Replace("'", "''").Replace(",", "','").Replace("，", "','");
                    sWhere += " and number in('" + number + "') ";

                }
                if (!string.IsNullOrWhiteSpace(kol))
                {
                    // Any non-null KOL whose string form is not blank adds KOL='1', whatever its
                    // actual value.
                    sWhere += " and KOL='1' ";
                }
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    sWhere += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    sWhere += " and " + searchFormateModel.QueryField;
                if (!string.IsNullOrWhiteSpace(customerModel.Keywords))
                {
                    // The keyword becomes a %…% pattern on the model. The helper appends its own
                    // keyword condition to sWhere through the ref parameter, and that condition is
                    // bound from the model when the query runs.
                    customerModel.Keywords = string.Format("%{0}%", customerModel.Keywords);
                    string keywordsSql = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryCustomer, ref sWhere);
                }
                if (!string.IsNullOrWhiteSpace(createDate))
                {
                    // Both DATEDIFF day-level bounds use the same date, so only customers created
                    // on that calendar day are kept.
                    sWhere += string.Format(" and DATEDIFF(dd,CreateDate,'{0}')<=0 and DATEDIFF(dd,CreateDate,'{1}')>=0 ", createDate.Replace("'", "''"), createDate.Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(name))
                {
                    // Name is matched as a substring, with quotes doubled.
                    sWhere += string.Format(" and Name like '%{0}%'", name.Replace("'", "''"));
                }
                if (userSession != null)
                {
                    // With a session, results are limited to the companies in its comma-separated
                    // AllCompany.
                    sWhere += string.Format(" and Company in ('{0}') ", userSession.AllCompany.Replace("'", "''").Replace(",", "','"));
                }
                if (!string.IsNullOrWhiteSpace(companyId))
                {
                    // A CompanyId filter is ANDed with the session's list, so only companies in
                    // both lists remain.
                    sWhere += string.Format(" and Company in ('{0}')", companyId.Replace("'", "''").Replace(",", "','"));
                }
                if (isPush != null)
                {
                    // true keeps only IsPush = 1. false keeps rows where IsPush is 0 or NULL.
                    if (isPush == true)
                    {
                        sWhere += " and IsPush = 1 ";
                    }
                    else
                    {
                        sWhere += " and (IsPush is null or IsPush = 0)  ";
                    }
                }

                using (SqlConnection oConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string columns = "";
                    if (isPush != null)
                    {
                        // The IsPush column is added to the select list only when the caller
                        // filters on it.
                        columns = ",IsPush";
                    }

                    // PicUrl takes one file row of type CustomerType.CustFile for the customer.
                    // IsIntegral is read from the base customer table, and WxGroupName comes from
                    // a left join, so customers without a group still appear. Newest IDs come
                    // first.
                    string strDsSql = string.Format(@"select CorporateName,CustServiceId,CustServiceName,IsShowImg,Code,CustomerId,Country,Id,Number,Name,Tel,Address,WeiXinNO
                    ,ImageUrl,CurrencyId,CurrencyName,SysMBOL,SaleerId,SaleerName,Remarks,AdditionCoefficient,Email,SchemeId,SchemeName,SupplierRemarks
                    ,CompanyName,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,IsLock,Consignees
                    ,Company,WeightRebate,VolumeRebate,Token ,AcquisitionChannels,IsDirectShip,IsShowFee
                    ,OnlineCustomer ,Referrer,ReturnId ,ReturnName,AREACODE ,LineOpenId,TikTokOpenId,ThirdpartySsoType,MemberNumber,KOL
                    ,ShortCompanyName,身份证号,公司营业执照,账期
                    ,IsAgent ,OtherExchangeRMBRate,RMBExchangeOtherRate,ISSHOWVLOUNM,REFERENCEPROGRAMME,FORREFERRERDISCOUNT,IsTax,CompanyInfo
                    , FSTAR as Star, TotalVolPrice, VolUnitPrice, WeightPrice,MgVolUnitPrice
                    ,(select top 1 b.FILEURL as ImageUri from T_BD_FILE b where  FORTABLE='T_BD_Customer' and Type = '{1}' and a.Id=b.TABLEDATAID ) as PicUrl
                    ,CustomerTag,DecimalPlace,IsHandleInvoice,IsHandleDO,WxGroupId,wxgroup.FNAME as WxGroupName
                    ,(select FIsIntegral  from T_Bd_Customer where FID=Id) IsIntegral {2}
                    from V_BD_Customer a
                    LEFT JOIN dbo.T_BD_SUPPORTINFO wxgroup on wxgroup.FID =a.WxGroupId 
                    where  {0}  order by Id desc;", sWhere, CustomerType.CustFile, columns);
                    // The modified model is the parameter object, supplying @Id, @Keywords and any
                    // parameters used by QueryField.
                    customerModelList = oConn.Query<V_CustomerModel>(strDsSql, customerModel, buffered: true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return customerModelList;
        }
    }
}
