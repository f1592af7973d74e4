/*
 * Signs customers in through WeChat and finds or creates their rows in T_BD_CUSTOMER. Each login
 * method turns a WeChat authorization code, or identifiers the caller supplies, into an openid. It
 * then looks up the customer by openid, app openid, unionid or customer number. When no row
 * matches it inserts a new customer under a pre-allocated id. The official-account, binding and PC
 * methods then reread the row from V_BD_Customer, and every login method returns the model with a
 * DES-encrypted UserSession token. BindWxGzhLogin attaches WeChat identifiers to an account found
 * by email or number and password, merging away an auto-registered duplicate;
 * AppletDetectionfollowers1 backfills missing openids in bulk, and ToLogJson removes credential
 * fields from models before most log writes.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using static MIROVIA.Services.LY.Library.IdentityList;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 微信访问
    /// </summary>
    public class WxLoginDALHelper
    {
        /// <summary>
        /// 微信日志
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// 日志用序列化，去掉密钥、密码和令牌
        /// </summary>
        private static string ToLogJson(object obj)
        {
            // A null input yields the literal text "null", so callers can concatenate the result
            // into log messages without checking first.
            if (obj == null) return "null";
            // Serializing into a JToken tree with default Newtonsoft settings lets properties be
            // removed before the text is produced, without changing the caller's object.
            var json = Newtonsoft.Json.Linq.JToken.FromObject(obj);
            // Only a top-level object has fields removed. Arrays, primitives and objects nested
            // inside the top-level one are written out unchanged.
            if (json is Newtonsoft.Json.Linq.JObject jObject)
            {
                // JObject property names match case-sensitively, which is why both spellings of
                // the access-token property are listed. A property spelled any other way is not
                // removed.
                foreach (var name in new[] { "Secret", "GzhAppKey", "Pwd", "access_token", "Access_token", "SessionKey" })
                {
                    // Remove returns false for a property the object doesn't have, so names
                    // missing from a given model are simply skipped.
                    jObject.Remove(name);
                }
            }
            // Formatting.None produces compact JSON, so each log entry stays on a single line.
            return json.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// 获取客户相关关注信息
        /// </summary>
        /// <param name="wxAccessTokenModel"></param>
        /// <returns></returns>
        public static void AppletDetectionfollowers1(WeiXinAccessTokenModel wxAccessTokenModel)
        {
            // Any exception from the queries, the WeChat calls or the final update is logged and
            // swallowed here. The method returns nothing, so callers cannot tell success from
            // failure.
            try
            {
                // The batch holds two statements. The first lists the unionids of customers that
                // have a unionid but no openid, and the second lists every openid already stored.
                // NULL and empty string both count as missing.
                string Sql = "select FUNIONID from T_BD_CUSTOMER where FUNIONID is not null and FUNIONID<>'' and (FOPENID is null or FOPENID='');";
                Sql += " select FOPENID from T_BD_CUSTOMER where FOPENID is not null and FOPENID<>'';";
                // The tables come back in statement order, so index 0 is the unionid list and
                // index 1 is the stored-openid list.
                DataTableCollection DTc = SqlHelper.Query(Sql).Tables;
                DataTable Dt = DTc[0];//UNIONID
                DataTable DtF = DTc[1];//FOPENID
                // A single official-account access token, fetched with the request's appid and
                // secret, serves the follower list and every per-user lookup below.
                AccessToken accessToken = WxCode.GetGzhAccessToken(wxAccessTokenModel.Appid, wxAccessTokenModel.Secret);
                // The token object goes through ToLogJson, so its access_token field is removed
                // before logging.
                logger.Info("获取关注者" + ToLogJson(accessToken));
                // Only followUser.data.openid is read from the follower list; no other part of the
                // response is used.
                FollowUser followUser = WxCode.FollowUserList(accessToken.Access_token);
                // Sql is reused as the accumulator for update statements. It is reset here so the
                // two select statements are not sent again with the updates.
                Sql = "";
                // The outer loop runs over unionid-only customers and the inner loop over
                // followers, and user info is fetched again for each customer. With 3 such
                // customers and 100 followers, 40 of them already stored, GetUserInfo_F is called
                // 3 × 60 = 180 times.
                for (int i = 0; i < Dt.Rows.Count; i++)
                {
                    List<string> openId = followUser.data.openid;
                    for (int a = 0; a < openId.Count; a++)
                    {
                        // A follower whose openid already belongs to some customer is skipped. The
                        // filter text is built by concatenating the openid into a DataTable
                        // expression.
                        if (DtF.Select(" FOPENID='" + openId[a] + "' ").Count() > 0)
                        {
                            continue;
                        }
                        // Per-follower user info is the only source of the unionid that links a
                        // follower to a customer row.
                        var user = WxCode.GetUserInfo_F(accessToken.Access_token, openId[a]);//查询用户对应得到unID
                        // When this customer's unionid equals the follower's unionid, the
                        // follower's openid is written to that customer.
                        if (Dt.Rows[i]["FUNIONID"].ToString() == user.unionid)
                        {
                            // Single quotes are doubled so each value can sit inside a SQL string
                            // literal, and a null value becomes an empty string. Statements are
                            // appended one after another, so every match goes out in one batch.
                            Sql += "update T_BD_CUSTOMER set FOPENID='" + (user.openid ?? "").Replace("'", "''") + "' where FUNIONID='" + (user.unionid ?? "").Replace("'", "''") + "';";
                        }
                    }
                }
                // The whole batch is sent in one call after all lookups finish, and the returned
                // value is only logged.
                var k = SqlHelper.ExecuteSQL(Sql);
                logger.Info("执行结果" + k.ToString());
            }
            catch (Exception ex)
            {
                logger.Info("异常结果" + ex.ToString());
            }
        }

        /// <summary>
        /// 微信登录登录
        /// </summary>
        /// <param name="wxAccessTokenModel"></param>
        /// <returns></returns>
        public static CustomerModel WxLogin(WeiXinAccessTokenModel wxAccessTokenModel)
        {
            // This model is either replaced by the single matching row or filled with the data for
            // a new registration.
            CustomerModel customerModel = new CustomerModel();
            // The code, appid, secret and access token from the request are passed to
            // WeiXinAuthorize; afterwards only its openId and SessionKey are read.
            WeiXinAuthorize wei = new WeiXinAuthorize(wxAccessTokenModel.Code, "", wxAccessTokenModel.Appid, wxAccessTokenModel.Secret, wxAccessTokenModel.access_token);
            // A blank openId means authorization failed. An operation log holding the code and the
            // request, with credentials stripped by ToLogJson, is written before the exception is
            // thrown.
            if (string.IsNullOrWhiteSpace(wei.openId))
            {
                OperationLogModel opLogModel = new OperationLogModel();
                opLogModel.OperateDate = DateTime.Now.ToString();
                opLogModel.OperateType = "微信登录";
                opLogModel.Contents = "微信登陆失败";
                opLogModel.Remarks = "登录Code为:" + wxAccessTokenModel.Code;
                opLogModel.JsonData = ToLogJson(wxAccessTokenModel);
                CommonDALHelper.WriteOperateLog(opLogModel);

                throw new Exception("微信授权登录失败！请重新授权！");
            }
            // The connection is disposed when the using block ends. The Dapper calls inside it
            // need no explicit Open.
            using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                List<CustomerModel> customers = new List<CustomerModel>();
                // string.Format has no arguments here and returns the text unchanged. The openid
                // is bound as a parameter.
                var sqlCustomerId = string.Format(@"SELECT FID as Id,FOPENID as OpenId,FNAME as Name,FFORBIDSTATUS ForbidStatus,FNUMBER as Number,FSALEERID as SaleerId from T_BD_CUSTOMER where FOPENID=@OpenId ;");
                customers = con.Query<CustomerModel>(sqlCustomerId, new
                {
                    OpenId = wei.openId
                }).ToList();
                // Exactly one match logs in as that customer, but a ForbidStatus of "1" rejects
                // the login. Zero matches register a new customer, and two or more matches are
                // rejected further down.
                if (customers.Count == 1)
                {
                    customerModel = customers[0];
                    if (customers[0].ForbidStatus == "1")
                    {
                        throw new Exception("系统已经禁用你的微信！");
                    }
                }
                else if (customers.Count < 1)
                {
                    // A new customer starts from the WeChat openid, the nickname the client sent
                    // and the session key returned by WeiXinAuthorize.
                    customerModel.OpenId = wei.openId;
                    customerModel.Name = wxAccessTokenModel.nickName;
                    customerModel.SessionKey = wei.SessionKey;
                    // CreaterId is fixed at 1 for every self-registered customer on this path.
                    customerModel.CreaterId = 1;
                    // Convert.ToInt32 turns a null SaleerId into 0, which sends control to the
                    // company fallback below. A non-numeric string throws FormatException.
                    customerModel.SaleerId = Convert.ToInt32(wxAccessTokenModel.SaleerId);

                    //部门找销售员
                    if (customerModel.SaleerId <= 0)
                    {
                        // When no positive salesperson was passed, the first SalerId returned for
                        // the company with id customerModel.Company is used. Convert.ToInt32 maps
                        // a null Company to 0.
                        var v= BaseDataDALHelper.QueryCompany(new V_CompanyInfoModel() { Id = Convert.ToInt32(customerModel.Company) }, null);
                        if (v.Count > 0)
                        {
                            customerModel.SaleerId = v[0].SalerId;
                        }
                    }
                    // bIsSuccess becomes true when the insert reports affected rows, and only then
                    // is customerModel.Id replaced below.
                    bool bIsSuccess = false;
                    if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.CustomerId))
                    {
                        // An inviting customer id from the request is stored on the new row.
                        // Convert.ToInt64 throws on a non-numeric value.
                        customerModel.CustomerId = Convert.ToInt64(wxAccessTokenModel.CustomerId);
                    }
                    // The catch only rethrows, so any failure during registration leaves WxLogin
                    // without a token.
                    try
                    {
                        // New accounts get the MD5 digest of a fixed default password, in the
                        // 32-character form that BindWxGzhLogin treats as already hashed.
                        customerModel.Pwd = EncryDecryHelper.MD5ToString("888888");

                        // The customer number is derived from the salesperson id; 0 is passed when
                        // there is none.
                        customerModel.Number = CommonDALHelper.GetCustomerNumber(customerModel.SaleerId ?? 0);

                        // GetSearchFormate turns the model into a column list and a matching
                        // parameter list for the INSERT. A null result means there is nothing to
                        // insert.
                        SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(customerModel);
                        if (searchFormate == null) throw new Exception("插入内容不能为空！");
                        // getCustomerId pre-allocates the key. When it is positive, FID is written
                        // explicitly instead of being left to the database.
                        customerModel.Id = CustomerDALHelper.getCustomerId();
                        if (customerModel.Id != null && customerModel.Id > 0)
                        {
                            // Replace adds the prefix after every "(" in both strings. For
                            // example, "(FNAME,FOPENID)" becomes "(FID,FNAME,FOPENID)" and
                            // "(@Name,@OpenId)" becomes "(@Id,@Name,@OpenId)", keeping the columns
                            // and values aligned.
                            searchFormate.InsertField = searchFormate.InsertField.Replace("(", "(FID,");
                            searchFormate.InsertValue = searchFormate.InsertValue.Replace("(", "(@Id,");
                        }
                        var sqlstr = "";
                        // T-SQL accepts INSERT without INTO. Execute returns an affected-row count
                        // rather than result rows, so the SCOPE_IDENTITY value selected here is
                        // not read.
                        sqlstr = string.Format(@"insert T_BD_CUSTOMER {0}
                                                            values {1};SELECT SCOPE_IDENTITY();", searchFormate.InsertField, searchFormate.InsertValue);
                        // The SQL text is logged with the model after ToLogJson removes Pwd and
                        // SessionKey.
                        logger.Info("WxLogin插入客户Sql=" + sqlstr + ",参数：" + ToLogJson(customerModel));
                        // Dapper binds each @name in the statement to the customerModel property
                        // of the same name, and iResult receives the number of rows the batch
                        // affected.
                        var iResult = con.Execute(sqlstr, customerModel);
                        bIsSuccess = iResult > 0 ? true : false;
                        // A pre-allocated id replaces the row count. For example, if getCustomerId
                        // returned 5012 and the insert affected 1 row, iResult becomes 5012 and so
                        // does customerModel.Id.
                        if (customerModel.Id != null && customerModel.Id > 0)
                        {
                            iResult = Convert.ToInt32(customerModel.Id);
                        }
                        if (bIsSuccess)
                        {
                            customerModel.Id = iResult;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    // The WeChat session key is blanked before the model is returned to the
                    // caller.
                    customerModel.SessionKey = "";
                }
                else
                {
                    // Two or more customers sharing one openid is treated as an authorization
                    // failure.
                    throw new Exception("微信授权登录失败！");
                }
            }
            // The token is the UserSession, carrying the user id, name, login time and login type,
            // serialized to JSON and DES-encrypted with the external key. No company is set in
            // this session.
            var session = new UserSession();
            session.UserId = Convert.ToInt32(customerModel.Id);
            session.UserName = customerModel.Name;
            // Convert.ToDateTime of a DateTime returns the same value, so this is simply the
            // current local time.
            session.LoginDate = Convert.ToDateTime(DateTime.Now);
            session.LoginType = "小程序";
            customerModel.Token = EncryDecryHelper.DESEncrypt(Newtonsoft.Json.JsonConvert.SerializeObject(session), LoginContextEncryKey.ExternalKey);
            return customerModel;
        }

        /// <summary>
        /// 公众号登录
        /// </summary>
        /// <returns></returns>
        public static CustomerModel WxGzhLogin(WeiXinAccessTokenModel wxAccessTokenModel, UserSession userSession)
        {
            // This model ends up either as the new registration or replaced by the row reread from
            // V_BD_Customer.
            CustomerModel customerModel = new CustomerModel();
            //判断公司，根据授权了的公司信息，获取对应公司的公众号Appid与密钥
            var company = new V_CompanyInfoModel();
            // The cached company record for the request's Company supplies the official-account
            // appid and key, overwriting whatever the client sent. The lines below read the
            // record, so it must be found.
            company = CommonCache.GetCompanyInfo(wxAccessTokenModel.Company);
            wxAccessTokenModel.Appid = company.GzhAppid;
            wxAccessTokenModel.Secret = company.GzhAppKey;
            // The model is logged after the secret is assigned; ToLogJson removes Secret and
            // access_token from it.
            logger.Info("公众号登录对象" + ToLogJson(wxAccessTokenModel));
            // The code is exchanged only when code, appid and secret are all present. Otherwise
            // the openid and access token already in the request are used as they are.
            if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.Code)
               && !string.IsNullOrWhiteSpace(wxAccessTokenModel.Appid)
               && !string.IsNullOrWhiteSpace(wxAccessTokenModel.Secret))
            {
                AccessToken at = WxCode.GetGzhAccessToken(wxAccessTokenModel.Appid, wxAccessTokenModel.Secret, wxAccessTokenModel.Code);
                wxAccessTokenModel.access_token = at.Access_token;
                wxAccessTokenModel.openid = at.openid;
            }
            logger.Info("登录授权，获取Token成功" + ToLogJson(company));

            // A request whose type is the mini-program marker may arrive without an
            // official-account openid. Such requests continue and are matched on app openid,
            // unionid or customer number instead.
            if (string.IsNullOrWhiteSpace(wxAccessTokenModel.openid) && wxAccessTokenModel.type != "小程序")
            {
                throw new Exception("微信授权登录失败！请重新授权！");
            }
            using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                List<CustomerModel> customers = new List<CustomerModel>();
                var sqlCustomerId = "";
                string str = "";
                // Extra OR conditions widen the lookup. A mini-program request with a unionid and
                // no customer number produces "where a.FOPENID=@OpenId or FAPPOPENID=@AppOpenId or
                // FUNIONID=@UnionId".
                if (wxAccessTokenModel.type == "小程序")
                {
                    str = " or FAPPOPENID=@AppOpenId  ";
                }
                if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.unionid))
                {
                    str += " or FUNIONID=@UnionId";
                }
                if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.CustomerNumber))
                {
                    str += " or FNUMBER=@CustomerNumber";
                }
                // When openid is null, FOPENID=@OpenId compares with NULL and matches nothing, so
                // only the appended conditions can find rows.
                sqlCustomerId = string.Format(@"SELECT a.FID as Id,a.FREMARKS Remarks from T_BD_CUSTOMER a where a.FOPENID=@OpenId " + str + " ;");
                customers = con.Query<CustomerModel>(sqlCustomerId, new
                {
                    OpenId = wxAccessTokenModel.openid,
                    AppOpenId = wxAccessTokenModel.APPOPENID ?? "",
                    UnionId = wxAccessTokenModel.unionid,
                    CustomerNumber = wxAccessTokenModel.CustomerNumber
                }).ToList();
                // A customer number that matches no row, by itself or by any of the other
                // identifiers, is reported as an incorrect customer code.
                if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.CustomerNumber) && customers.Count == 0)
                {
                    throw new Exception("客户代码不正确");
                }
                // 删除小程序之前绑定的意向客户信息
                if (customers.Count() == 2 && userSession.LoginCompany == "603")
                {
                    // Exactly two matches under one login-company value mean an earlier
                    // mini-program registration exists. The last row remarked as a mini-program
                    // user is the one considered for removal.
                    var modelKeep = customers.Where(a => a.Remarks == "微信小程序").LastOrDefault();
                    // The candidate is deleted only when T_SAL_DELIVERYEXPRESS has no row for it;
                    // otherwise binding is refused. After removal a single customer remains as
                    // customers[0].
                    var iLx= SqlHelper.SimpleSearch("T_SAL_DELIVERYEXPRESS", " and  FCUSTOMERID='" + modelKeep.Id + "' ", "*", " FID desc", "", "").Rows.Count;
                    if (iLx == 0)
                    {
                        SqlHelper.ExecuteSQL("delete from T_BD_CUSTOMER where fid=" + modelKeep.Id);
                        customers.Remove(modelKeep);
                    }
                    else
                    {
                        throw new Exception("该客户不允许绑定，请联系客服");
                    }
                }
                // iResult will hold the new customer id. k becomes "1" only when a customer is
                // inserted in this call and is returned as IsFirst.
                int iResult = 0;
                string k = "";
                // JsonToString logs the matched rows, which hold only Id and Remarks.
                logger.Info("登录授权，查询客户Id成功" + StringUtils.JsonToString(customers));
                if (customers.Count < 1)
                {
                    
                    // WeChat user info is fetched with the access token and openid. Its unionid is
                    // used for every request type, while the nickname and avatar are taken only
                    // for non-mini-program requests.
                    var user = WxCode.GetUserInfo(wxAccessTokenModel.access_token, wxAccessTokenModel.openid);
                    if (wxAccessTokenModel.type != "小程序")
                    {
                        wxAccessTokenModel.nickName = user.nickName;
                        wxAccessTokenModel.avatarUrl = user.headimgurl;
                        // WeChat avatar URLs end with a size value. An address ending in "132" has
                        // those three characters replaced by "0", so ".../abc/132" becomes
                        // ".../abc/0", asking for the larger image.
                        if (wxAccessTokenModel.avatarUrl != null && wxAccessTokenModel.avatarUrl.EndsWith("132"))
                        {
                            wxAccessTokenModel.avatarUrl = wxAccessTokenModel.avatarUrl.Substring(0, wxAccessTokenModel.avatarUrl.Length - 3) + "0";
                        }
                    }
                    //基础数据ID带入
                    customerModel.Country = wxAccessTokenModel.CountryId;
                    // The scheme and currency are first taken from the request's company. The
                    // registration branch below may replace them with values from the resolved
                    // company.
                    customerModel.SchemeId = company.SchemeId;
                    customerModel.CurrencyId = company.CurrencyId;
                    customerModel.OpenId = wxAccessTokenModel.openid;
                    customerModel.APPOPENID = wxAccessTokenModel.APPOPENID;
                    customerModel.Name = wxAccessTokenModel.nickName;
                    customerModel.CreaterId = 1;
                    //客户头像
                    customerModel.ImageUrl = wxAccessTokenModel.avatarUrl;
                    // The salesperson is set only from a non-blank value. ToIntOrNull leaves it
                    // null when the text cannot be converted.
                    if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.SaleerId))
                    {
                        customerModel.SaleerId = Transformation.ToIntOrNull(wxAccessTokenModel.SaleerId);
                    }
                    customerModel.UnionId = user.unionid;
                    //获取客户信息
                    if (userSession.LoginCompany != "大猫" && wxAccessTokenModel.type != "小程序")
                    {
                        // For official-account requests under any login company except one, a
                        // customer with the same unionid, for example one registered through
                        // another channel, is looked up and replaces the empty result list.
                        sqlCustomerId = string.Format(@"SELECT FID as Id from T_BD_CUSTOMER where FUNIONID=@UnionId ;");
                        customers = con.Query<CustomerModel>(sqlCustomerId, new
                        {
                            UnionId = user.unionid,
                        }).ToList();
                    }

                    // A unionid match binds the new openid to that existing customer through
                    // ModifyCustomer with IsUpdate "1". customers[0] then points at it for the
                    // profile update and reread below.
                    if (customers.Count > 0 && wxAccessTokenModel.type != "小程序")
                    {
                        //是否开启允许用户信息覆盖
                        var model = new CustomerModel();
                        model.Id = customers[0].Id;
                        model.OpenId = wxAccessTokenModel.openid;
                        //绑定老客户将对象
                        customerModel.Id = customers[0].Id;
                        model.IsUpdate = "1";
                        logger.Info("登录授权，查询修改客户信息 " + StringUtils.JsonToString(customers));
                        var b = CustomerDALHelper.ModifyCustomer(model, userSession);
                    }
                    else
                    {
                        // No existing customer was found by any identifier, so a new one is
                        // registered. The catch only rethrows, so any failure in here ends the
                        // login.
                        var IsSuccess = false;
                        try
                        {
                            logger.Info("登录授权添加新客户开始，查询客户Id成功" + StringUtils.JsonToString(customers));
                            // The new account gets the MD5 of the fixed default password, the same
                            // as in the other registration paths.
                            customerModel.Pwd = EncryDecryHelper.MD5ToString("888888");
                            //生成代码
                            Random ran = new Random();
                            // LastIndexOf searches the comma-joined list for the login company as
                            // a substring, so part of an entry also matches. Matching companies
                            // get a random single-digit code from 0 to 8.
                            if ("艺达,大管家,派达兴,瑞速达".LastIndexOf(userSession.LoginCompany) > -1)
                            {
                                customerModel.Code = ran.Next(9).ToString();
                            }
                            // BindWxGzhLogin treats rows with IsUpdate "1" as auto-registered
                            // duplicates that may be deleted and merged into a password account.
                            customerModel.IsUpdate = "1";
                            customerModel.Company = wxAccessTokenModel.Company;
                            // Mini-program registrations store the app openid, the unionid the
                            // client sent and the company's ReturnId. They are remarked as
                            // mini-program users, the marker the two-match cleanup above searches
                            // for.
                            if (wxAccessTokenModel.type == "小程序")
                            {
                                customerModel.APPOPENID = wxAccessTokenModel.APPOPENID;
                                customerModel.Remarks = "微信小程序";
                                customerModel.UnionId = wxAccessTokenModel.unionid;
                                customerModel.ReturnId = company.ReturnId;
                            }
                            else
                            {
                                customerModel.Remarks = "微信公众号用户";
                            }
                            // SaleerModel starts as an empty model. It is replaced by the inviting
                            // customer's data when CustomerId is given, and becomes null if that
                            // id has no row.
                            var SaleerModel = new CustomerModel();
                            if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.CustomerId))
                            {
                                customerModel.CustomerId = Convert.ToInt64(wxAccessTokenModel.CustomerId);
                                // One query reads the inviter's salesperson, company, reference
                                // programme and referrer discount, plus the ReturnId of the
                                // inviter's company.
                                sqlCustomerId = string.Format(@"select a.FSALEERID as SaleerId,a.FCOMPANY as Company,a.FREFERENCEPROGRAMME REFERENCEPROGRAMME,a.FFORREFERRERDISCOUNT FORREFERRERDISCOUNT,b.fReturnId ReturnId from T_BD_CUSTOMER a left join T_BD_COMPANY b on a.FCOMPANY=b.FID where a.FID=@CustomerId");
                                SaleerModel = con.Query<CustomerModel>(sqlCustomerId, new
                                {
                                    CustomerId = wxAccessTokenModel.CustomerId,
                                }).FirstOrDefault();
                                // The inviter's ReturnId is copied only for login companies found,
                                // by substring, in one fixed name.
                                if (SaleerModel != null && "好线鹿".LastIndexOf(userSession.LoginCompany) > -1)
                                {
                                    customerModel.ReturnId = SaleerModel.ReturnId;
                                }
                            }
                            // When no positive salesperson was passed, the inviter's salesperson
                            // and company are used if there is an inviter. Otherwise the first
                            // SalerId of the request company is used, and the local SaleerId is
                            // applied only when it is positive.
                            if (customerModel.SaleerId == null || customerModel.SaleerId <= 0)
                            {
                                long SaleerId = 0;
                                //根据参数搜寻业务员
                                if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.CustomerId) && SaleerModel != null)
                                {
                                    customerModel.SaleerId = SaleerModel.SaleerId;
                                    customerModel.Company = SaleerModel.Company;
                                }
                                else
                                {
                                    // Convert.ToInt32 maps a null Company to 0 and throws on
                                    // non-numeric text.
                                    var v = BaseDataDALHelper.QueryCompany(new V_CompanyInfoModel() { Id = Convert.ToInt32(customerModel.Company) }, null);
                                    if (v.Count > 0)
                                    {
                                        SaleerId = Convert.ToInt32(v[0].SalerId); 
                                    }
                                }
                                if (SaleerId > 0)
                                {
                                    customerModel.SaleerId = SaleerId;
                                }
                            }
                            else
                            {
                                if (string.IsNullOrWhiteSpace(customerModel.Company))//判断公司是否有数据，无数据的情况下根据业务员所属公司添加业务员所属公司
                                {
                                    // NCompany from V_BD_Staff is a comma-separated list, and the
                                    // first entry becomes the default. For example, "7,12" yields
                                    // "7".
                                    customerModel.Company = con.Query<string>(string.Format(@"select NCompany from V_BD_Staff where Id={0}", customerModel.SaleerId)).FirstOrDefault();
                                    customerModel.Company = customerModel.Company.Split(',')[0];//取列表第一个为默认公司
                                }
                                else
                                {
                                    // A company already on the model is overwritten with the
                                    // salesperson's first row in T_BD_STAFFCOMPANY. At least one
                                    // row must exist for the salesperson, or Rows[0] throws and
                                    // the registration stops.
                                    customerModel.Company = SqlHelper.Query("select top 1 FCOMPANYID from T_BD_STAFFCOMPANY where FSTAFFID=" + customerModel.SaleerId).Tables[0].Rows[0]["FCOMPANYID"].ToString();
                                }
                            }
                            //根据选择公司ID获取方案ID
                            if (!string.IsNullOrWhiteSpace(customerModel.Company))
                            {
                                var companyInfoModel = CommonCache.GetCompanyInfo(customerModel.Company);
                                customerModel.SchemeId = companyInfoModel.SchemeId;
                                customerModel.CurrencyId = companyInfoModel.CurrencyId;
                                customerModel.IsSHOWVLOUNM = companyInfoModel.ISSHOWVLOUNM;
                                customerModel.ReturnId = companyInfoModel.ReturnId;
                            }
                            else
                            {
                                customerModel.SchemeId = company.SchemeId;
                                customerModel.CurrencyId = company.CurrencyId;
                                customerModel.ReturnId = company.ReturnId;
                            }
                            logger.Info(Newtonsoft.Json.JsonConvert.SerializeObject("打印实体：" + SaleerModel));
                            // A positive referrer discount on the inviter becomes the new
                            // customer's reference programme.
                            if (SaleerModel != null && SaleerModel.FORREFERRERDISCOUNT > 0)
                            {
                                customerModel.REFERENCEPROGRAMME = SaleerModel.FORREFERRERDISCOUNT;
                            }
                            #region 按照客户规则编码
                            // The server company cached in the session decides numbering. Names
                            // containing none of the listed fragments get a number derived from
                            // the salesperson now; the others keep the model's number until the
                            // update after the insert.
                            var serverModel = CommonCache.GetSessionCompanyServer();
                            if (!serverModel.CompanyName.Contains("大猫") && !serverModel.CompanyName.Contains("启跑线") && !serverModel.CompanyName.Contains("泰祺") && !serverModel.CompanyName.Contains("艺达")
                                && !serverModel.CompanyName.Contains("豪亿")
                                && !serverModel.CompanyName.Contains("蓝鲸灵")
                                && !serverModel.CompanyName.Contains("派达兴")
                                && !serverModel.CompanyName.Contains("瑞速达"))
                            {
                                //按照业务员编码来
                                customerModel.Number = CommonDALHelper.GetCustomerNumber(customerModel.SaleerId ?? 0);
                            }
                            #endregion
                            #region 获取公众号OpenId 并更新过来
                            // T_WX_U_O maps unionids to openids with FISGET as a claimed flag. An
                            // unclaimed openid, where FISGET is 0, becomes this customer's OpenId.
                            string sqlOP = @"select FOPENID from T_WX_U_O where FUNIONID = @UnionId and FISGET = 0";
                            var OpenId = con.QueryFirstOrDefault<string>(sqlOP, new { UnionId = customerModel.UnionId ?? "" });
                            // This diagnostic entry uses fixed placeholder ids and text. Contents
                            // holds the lookup SQL followed by the openid between asterisks, and
                            // it is written before the transaction begins.
                            CommonDALHelper.WriteOperateLog_D(new List<OperationLogModel> { new OperationLogModel()
                                {
                                    UserId=99999,
                                    BillId= 123,
                                    TableName= DBTableName.Deliver,
                                    OperateDate =DateTime.Now.ToString(),
                                    OperateType ="注册用户获得openidSql-结果",
                                    Contents = sqlOP+"_*"+OpenId+"*",
                                    JsonData = "123",
                                    Remarks ="123"
                                } }, con, null);
                            // BeginTransaction needs an open connection, and the Dapper calls
                            // above may have left it closed.
                            if (con.State == ConnectionState.Closed) con.Open();
                            // The transaction makes the FISGET claim and the customer insert
                            // commit together. It covers only those two statements.
                            SqlTransaction tran = con.BeginTransaction();
                            if (!string.IsNullOrWhiteSpace(OpenId))
                            {
                                customerModel.OpenId = OpenId;
                                string sqlDP= "update T_WX_U_O set FISGET = 1 where FUNIONID = @UnionId";
                                con.Execute(sqlDP, new { UnionId = customerModel.UnionId ?? "" }, transaction: tran);
                            }
                            #endregion
                            // The column and value lists are built only after the openid claim, so
                            // a claimed OpenId is part of the insert.
                            SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(customerModel);
                            if (searchFormate == null) throw new Exception("插入内容不能为空！");
                            // The key is pre-allocated and inserted explicitly, as in WxLogin. The
                            // "(FID," and "(@Id," prefixes keep the column and parameter lists
                            // aligned.
                            customerModel.Id = CustomerDALHelper.getCustomerId();
                            if (customerModel.Id != null && customerModel.Id > 0)
                            {
                                searchFormate.InsertField = searchFormate.InsertField.Replace("(", "(FID,");
                                searchFormate.InsertValue = searchFormate.InsertValue.Replace("(", "(@Id,");
                            }

                            string sqlstr = "";
                            sqlstr = string.Format(@"insert T_BD_CUSTOMER {0}
                                                            values {1};SELECT SCOPE_IDENTITY();", searchFormate.InsertField, searchFormate.InsertValue);
                            logger.Info("WxGzhLogin插入客户Sql=" + sqlstr + ",参数：" + ToLogJson(customerModel));
                            // The insert joins the open transaction, which is committed
                            // immediately after. Later statements run outside it.
                            iResult = con.Execute(sqlstr, customerModel,transaction: tran);
                            tran.Commit();
                            
                            IsSuccess = iResult > 0 ? true : false;
                            // An inviter's id, with the new customer id, is handed to
                            // NewcomerInvitation once the insert has committed.
                            if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.CustomerId))
                            {
                                //客户邀请过来，新客户获客户潜力值，优惠券信息加到新客户
                                CouponInfoDALHelper.NewcomerInvitation(wxAccessTokenModel.CustomerId, customerModel.Id);
                            }
                            if (IsSuccess)
                            {
                                logger.Info("微信公众号注册，添加参数" + ToLogJson(customerModel) + "传入参数：" + ToLogJson(wxAccessTokenModel));
                            }
                            // iResult switches from the affected-row count to the pre-allocated
                            // customer id, which the numbering and card steps below use.
                            if (customerModel.Id != null && customerModel.Id > 0)
                            {
                                iResult = Convert.ToInt32(customerModel.Id);
                            }
                            #region 编码 exec P_CURRENTNUMBERLIST 现在为客户自定义编码
                            // Two name lists pick the number format after the insert, and
                            // LastIndexOf makes membership a substring test.
                            string strFours = "正奇欧美,集豹,银合,飞鸟,顺途";
                            string strFive = "鑫宏,鑫成";
                            string uSql = "";
                            // With new id 1234 and staff code "S01", the formats are: company code
                            // plus id in the first branch, "S01-1234" for the first list,
                            // "S011234" for the second list, and "1234" otherwise.
                            if (IsSuccess && serverModel.CompanyName.Contains("大猫"))
                            {
                                uSql = string.Format(@"update a set a.FNUMBER = b.FCOMPANYCODE + Convert(nvarchar(20), a.FID) from T_BD_CUSTOMER a left
                                join T_BD_COMPANY b on a.FCOMPANY = b.FID   where a.FID = {0};", iResult);
                            }
                            else if (IsSuccess && !string.IsNullOrWhiteSpace(serverModel.CompanyName) && strFours.LastIndexOf(serverModel.CompanyName) > -1)
                            {
                                logger.Info("查询出来的iResult====" + StringUtils.JsonToString(iResult));
                                uSql = string.Format(@"update a set a.FNUMBER =b.FCode+'-'+Convert(nvarchar(20), a.FID) from T_BD_CUSTOMER a left join t_bd_staff b on a.FSALEERID=b.FID where a.FID = {0};", iResult);
                                logger.Info("更新语句uSqlNumber====" + StringUtils.JsonToString(uSql));
                            }
                            else if (IsSuccess && !string.IsNullOrWhiteSpace(serverModel.CompanyName) && strFive.LastIndexOf(serverModel.CompanyName) > -1)
                            {
                                uSql = string.Format(@"update a set a.FNUMBER =b.FCode+Convert(nvarchar(20), a.FID) from T_BD_CUSTOMER a left join t_bd_staff b on a.FSALEERID=b.FID where a.FID = {0};", iResult);
                            }
                            else
                            {
                                uSql = string.Format(@"update a set a.FNUMBER = Convert(nvarchar(20), a.FID) from T_BD_CUSTOMER a where a.FID = {0};", iResult);
                            }

                            // A customer whose FNAME has zero length takes its number as its name.
                            // A NULL FNAME has a NULL length and is left unchanged.
                            uSql += string.Format(@"update a set a.FNAME= FNUMBER from T_BD_CUSTOMER a where a.FID = {0} and len(FNAME)=0;", iResult);
                            // QueryFirstOrDefault is used only to run the update batch. The
                            // updates return no rows, so the result is the default value and is
                            // discarded.
                            con.QueryFirstOrDefault<int>(uSql);
                            #endregion
                            #region 赠送会员卡
                            // For one server company, the first enabled free card of the
                            // customer's company is given to the new customer. Any exception is
                            // caught and recorded as text, so registration continues.
                            if (serverModel.CompanyName == "集豹")
                            {
                                string giftCardResult = "";
                                try
                                {
                                    if (serverModel.CompanyName == "集豹")
                                    {
                                        //赠送免费会员卡
                                        var cardModel = new MemberCardInfoModel()
                                        {
                                            Forfree = 1,
                                            ForbidStatus = "0",
                                            CompanyId = Convert.ToInt32(customerModel.Company)
                                        };
                                        // QueryMemberCard filters on the free flag, enabled status
                                        // and company, and cardList[0] is the card that gets
                                        // given.
                                        var cardList = MemberCardInfoDALHelper.QueryMemberCard(cardModel);
                                        if (cardList != null && cardList.Count > 0)
                                        {
                                            var card = cardList[0];
                                            //赠送会员卡
                                            var cusCard = new CustomerMemberCardModel()
                                            {
                                                CustomerId = iResult,
                                                MemberCardId = card.Id
                                            };
                                            // GiveMemberCard's boolean result only chooses the
                                            // message that goes into the log.
                                            bool res = MemberCardInfoDALHelper.GiveMemberCard(cusCard);
                                            if (!res)
                                            {
                                                giftCardResult = "赠送会员卡:执行赠送免费会员卡失败，返回值false";
                                            }
                                            else
                                            {
                                                giftCardResult = "赠送会员卡：成功，客户ID：" + iResult
                                                   + ",可赠送卡类型数量：" + cardList.Count
                                                   + "，卡片ID：" + card.Id + "，名称：" + card.Name;
                                            }
                                        }
                                        else
                                        {
                                            giftCardResult = "赠送会员卡:未找到符合要求的免费会员卡";
                                        }
                                    }
                                    else
                                    {
                                        //其他公司赠送会员卡
                                        var cardModel = new MemberCardInfoModel()
                                        {
                                            Discount = 100,
                                            ForbidStatus = "0",
                                            CompanyId = Convert.ToInt32(customerModel.Company)
                                        };
                                        var cardList = MemberCardInfoDALHelper.QueryMemberCard_YDAPI(cardModel);
                                        if (cardList != null && cardList.Count > 0)
                                        {
                                            var card = cardList[0];
                                            //赠送会员卡
                                            var cusCard = new CustomerMemberCardModel()
                                            {
                                                CustomerId = iResult,
                                                MemberCardId = card.Id
                                            };
                                            bool res = MemberCardInfoDALHelper.GiveMemberCard(cusCard);
                                            if (!res)
                                            {
                                                giftCardResult = "赠送会员卡:执行赠送免费会员卡失败，返回值false";
                                            }
                                            else
                                            {
                                                giftCardResult = "赠送会员卡：成功，客户ID：" + iResult
                                                   + ",可赠送卡类型数量：" + cardList.Count
                                                   + "，卡片ID：" + card.Id + "，名称：" + card.Name;
                                            }
                                        }
                                        else
                                        {
                                            giftCardResult = "赠送会员卡:未找到符合要求的免费会员卡";
                                        }
                                    }
                                }
                                catch (Exception gcex)
                                {
                                    // Only the exception message is kept in the log text.
                                    giftCardResult = "赠送会员卡失败," + gcex.Message;
                                }
                                // The card log entry is written only after a successful insert.
                                // Its JsonData joins the full serialized customer with the request
                                // after ToLogJson has stripped it.
                                if (IsSuccess)//写操作日志
                                {
                                    //写操作日志
                                    var olModel = new OperationLogModel()
                                    {
                                        UserId = customerModel.CreaterId,
                                        BillId = iResult,
                                        TableName = DBTableName.Customer,
                                        OperateDate = DateTime.Now.ToString(),
                                        OperateType = OperationLogType.membershipCard,
                                        Contents = $"增加客户{iResult}；赠送会员卡结果：{giftCardResult}",
                                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(customerModel) + ToLogJson(wxAccessTokenModel)
                                    };
                                    CommonDALHelper.WriteOperateLog(olModel, con, null);
                                }
                            }
                            #endregion
                            // Adding the new model to the empty list makes customers[0] the new
                            // row for the profile update and the reread below.
                            customerModel.Id = iResult;
                            k = "1";
                            customers.Add(customerModel);
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }
                    // The session key is blanked for both new and rebound customers before
                    // continuing.
                    customerModel.SessionKey = "";
                }

                //读取客户信息,还没登陆的客户
                logger.Info("小程序更新头像入口");
                string sqlStr = "";
                // Mini-program logins update the customer's profile from request fields that are
                // not blank. An avatar and phone alone give "update T_BD_CUSTOMER set
                // fImageUrl=@AvatarUrl, FTEL=@Tel where fid=123;".
                if (wxAccessTokenModel.type == "小程序")
                {
                    logger.Info("进入更新入口，json" + ToLogJson(wxAccessTokenModel));
                    string setSql = "";
                    if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.avatarUrl))
                    {
                        setSql += " fImageUrl=@AvatarUrl,";
                    }
                    if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.nickName))
                    {
                        setSql += " FNAME=@NickName,";
                    }
                    if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.unionid))
                    {
                        setSql += " FUNIONID=@UnionId,";
                    }
                    if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.Tel))
                    {
                        setSql += " FTEL=@Tel,";
                    }
                    if (wxAccessTokenModel.CountryId != null)
                    {
                        setSql += " FCountry=@CountryId,";
                    }
                    if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.CustomerNumber))
                    {
                        // The app openid is written only when a customer number was supplied.
                        setSql += " FAPPOPENID =@AppOpenId,";
                    }
                    if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.Email))
                    {
                        setSql += " FEmail =@Email,";
                    }
                    // The customer number overwrites FNumber only for one login-company value.
                    if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.CustomerNumber) && userSession.LoginCompany == "GXD")
                    {
                        setSql += " FNumber =@CustomerNumber,";
                    }
                    // Trim(',') removes the trailing comma left by the last appended assignment.
                    // An empty result means there is nothing to update.
                    setSql = setSql.Trim(',');
                    if (setSql != "")
                    {
                        // customers[0] exists at this point because every earlier path either
                        // found a customer or added the new one.
                        sqlStr += "update T_BD_CUSTOMER set " + setSql + " where fid=" + customers[0].Id + ";";
                    }
                }
                if (sqlStr != "")
                {
                    // All parameters are supplied, but only those named in the SET list are used.
                    // A null APPOPENID is sent as an empty string.
                    con.Execute(sqlStr, new
                    {
                        AvatarUrl = wxAccessTokenModel.avatarUrl,
                        NickName = wxAccessTokenModel.nickName,
                        UnionId = wxAccessTokenModel.unionid,
                        Tel = wxAccessTokenModel.Tel,
                        CountryId = wxAccessTokenModel.CountryId,
                        AppOpenId = wxAccessTokenModel.APPOPENID ?? "",
                        Email = wxAccessTokenModel.Email,
                        CustomerNumber = wxAccessTokenModel.CustomerNumber
                    });
                }
                logger.Info("登录成功，查询客户信息开始" + StringUtils.JsonToString(customers));
                // The full customer record is reread from V_BD_Customer by id. ToList()[0]
                // requires the view to return the row.
                sqlStr = string.Format(@"select ShortCompanyName,CustomerId, CountryName, Country,Email,Code,APPOPENID,Id,Number,Name,Tel,Address,WeiXinNO,CurrencyId,CurrencyName,SaleerId,SaleerName,Remarks,AdditionCoefficient,Company
                                                                    ,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,IsLock,Consignees
                                                                    ,ImageUrl,IsUpdate
                                                                    from V_BD_Customer
                                                                    where Id={0} order by Id desc;", customers[0].Id);
                customerModel = con.Query<CustomerModel>(sqlStr).ToList()[0];
                logger.Info("登录成功，查询客户信息成功" + StringUtils.JsonToString(customerModel));
                // The forbidden check runs after any insert or profile update, so those writes
                // stay in place when the login is rejected.
                if (customerModel.ForbidStatus == "1")
                {
                    throw new Exception("登录的微信已被系统禁用！");
                }
                // IsFirst is "1" when this call registered the customer and empty otherwise.
                customerModel.IsFirst = k;
                var session = new UserSession();
                session.UserId = Convert.ToInt32(customerModel.Id);
                session.UserName = customerModel.Name;
                session.LoginDate = Convert.ToDateTime(DateTime.Now);
                // Company may hold several ids. For "12,15", session.Company becomes 12 and
                // AllCompany stays "12,15"; a blank value gives 0 and "-1". Convert.ToInt64 throws
                // if the first entry is not numeric.
                string allCompanyTemp = customerModel.Company;//公司字符串
                long? companyTemp = 0;
                if (!string.IsNullOrWhiteSpace(allCompanyTemp))
                {
                    companyTemp = Convert.ToInt64(allCompanyTemp.Split(',').ToList().FirstOrDefault());
                }
                session.Company = companyTemp;
                session.AllCompany = string.IsNullOrWhiteSpace(allCompanyTemp) ? "-1" : allCompanyTemp;
                // The token is the JSON session, DES-encrypted with the external key, as in the
                // other login methods.
                customerModel.Token = EncryDecryHelper.DESEncrypt(Newtonsoft.Json.JsonConvert.SerializeObject(session), LoginContextEncryKey.ExternalKey);
            }
            return customerModel;
        }

        /// <summary>
        /// 微信绑定
        /// </summary>
        /// <param name="wxAccessTokenModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static CustomerModel BindWxGzhLogin(WeiXinAccessTokenModel wxAccessTokenModel, UserSession userSession = null)
        {
            CustomerModel customerModel = new CustomerModel();
            // A 32-character password is taken to be an MD5 hex digest already. Any other
            // non-blank value is hashed, so the stored and supplied forms compare alike.
            if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.Pwd) && wxAccessTokenModel.Pwd.Length != 32)
            {
                wxAccessTokenModel.Pwd = EncryDecryHelper.MD5ToString(wxAccessTokenModel.Pwd);
            }
            using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                List<CustomerModel> customers = new List<CustomerModel>();
                var sqlCustomerStr = "";
                // Three lookup variants depend on the login company. The first also matches the
                // upper-cased name. The second requires a non-forbidden row, also matches FID as
                // text and reads no OpenId, so its accounts always go through binding.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && (userSession.LoginCompany == "银合" || userSession.LoginCompany == "骐盛" || userSession.LoginCompany == "飞鸟"))
                {
                    sqlCustomerStr = @"select FID AS Id,FOPENID as OpenId from T_BD_CUSTOMER where (FEMAIL=@Email or UPPER(FNUMBER)=@Email or UPPER(FNAME)=@Email ) and UPPER(FPWD)=@Pwd";
                }
                else if (userSession != null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && (userSession.LoginCompany == "旭晨" || userSession.LoginCompany == "利昇"))
                {
                    sqlCustomerStr = @"select FID AS Id from T_BD_CUSTOMER where FFORBIDSTATUS=0 and (FEMAIL=@Email or FNUMBER=@Email or FNAME=@Email or convert(varchar, FID)=@Email ) and UPPER(FPWD)=@Pwd ";
                }
                else
                {
                    sqlCustomerStr = @"select FID AS Id,FOPENID as OpenId from T_BD_CUSTOMER where (FEMAIL=@Email or UPPER(FNUMBER)=@Email ) and UPPER(FPWD)=@Pwd ";
                }
                logger.Info("传入进来的信息" + ToLogJson(wxAccessTokenModel));
                // Email and Pwd are both upper-cased and must be non-null, or ToUpper throws. The
                // query compares against UPPER(FNUMBER), UPPER(FNAME) and UPPER(FPWD).
                customers = con.Query<CustomerModel>(sqlCustomerStr, new
                {
                    Email = wxAccessTokenModel.Email.ToUpper(),
                    Pwd = wxAccessTokenModel.Pwd.ToUpper()
                }).ToList();
                logger.Info("查询出来的信息" + StringUtils.JsonToString(customers));
                string k = "";
                // Any match logs in as the first returned account; no match throws the
                // wrong-credentials error.
                if (customers.Count > 0)
                {
                    // Binding happens only when the account has no openid yet. An already bound
                    // account goes straight to the reread and token.
                    if (string.IsNullOrWhiteSpace(customers[0].OpenId))
                    {
                        //确保公司有值
                        if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.Company))
                        {
                            //判断公司，根据授权了的公司信息，获取对应公司的公众号Appid与密钥
                            var company = new V_CompanyInfoModel();
                            // As in WxGzhLogin, the company's official-account appid and key
                            // replace the request's values before the code exchange.
                            company = CommonCache.GetCompanyInfo(wxAccessTokenModel.Company);
                            wxAccessTokenModel.Appid = company.GzhAppid;
                            wxAccessTokenModel.Secret = company.GzhAppKey;

                            //重新获取openid,得到
                            if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.Code)
                               && !string.IsNullOrWhiteSpace(wxAccessTokenModel.Appid)
                               && !string.IsNullOrWhiteSpace(wxAccessTokenModel.Secret))
                            {
                                // The exchanged token supplies the openid used for the duplicate
                                // search and the access token used for the profile fetch.
                                AccessToken at = WxCode.GetGzhAccessToken(wxAccessTokenModel.Appid, wxAccessTokenModel.Secret, wxAccessTokenModel.Code);
                                wxAccessTokenModel.access_token = at.Access_token;
                                wxAccessTokenModel.openid = at.openid;
                            }
                            if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.openid))
                            {
                                List<CustomerModel> customerList = new List<CustomerModel>();
                                // An existing row holding this openid, such as one registered
                                // automatically by WxGzhLogin, decides which merge branch runs.
                                var sqlCustomerOpenId = string.Format(@"SELECT FID as Id,FOPENID AS OpenId,FPCOPENID AS PcOpenId,FUNIONID as UnionId,FImageUrl ImageUrl,FName as Name,FISUpdate as IsUpdate from T_BD_CUSTOMER where FOPENID=@OpenId;");
                                customerList = con.Query<CustomerModel>(sqlCustomerOpenId, new
                                {
                                    OpenId = wxAccessTokenModel.openid
                                }).ToList();
                                // No row holds the openid, so the WeChat profile is fetched and
                                // any row with the same unionid is looked for.
                                if (customerList.Count < 1)
                                {
                                    var user = WxCode.GetUserInfo(wxAccessTokenModel.access_token, wxAccessTokenModel.openid);
                                    wxAccessTokenModel.nickName = user.nickName;
                                    wxAccessTokenModel.avatarUrl = user.headimgurl;
                                    //业务员
                                    wxAccessTokenModel.SaleerId = (wxAccessTokenModel.SaleerId != null && int.TryParse(wxAccessTokenModel.SaleerId, out _)) == true ? wxAccessTokenModel.SaleerId : "0";
                                    customerModel.OpenId = wxAccessTokenModel.openid;
                                    customerModel.Name = wxAccessTokenModel.nickName;
                                    customerModel.CreaterId = 1;
                                    customerModel.ImageUrl = wxAccessTokenModel.avatarUrl;
                                    // customerModel now carries the openid, nickname, avatar,
                                    // salesperson and unionid that ModifyCustomer writes to the
                                    // password account.
                                    customerModel.SaleerId = Convert.ToInt32(wxAccessTokenModel.SaleerId);
                                    customerModel.UnionId = user.unionid;
                                    var sqlCustomerId = string.Format(@"SELECT FID as Id,FPCOPENID AS PcOpenId,FUNIONID as UnionId,FImageUrl ImageUrl,FName as Name,FISUpdate as IsUpdate from T_BD_CUSTOMER where FUNIONID=@UnionId ;");
                                    var customersTmp = con.Query<CustomerModel>(sqlCustomerId, new
                                    {
                                        UnionId = user.unionid,
                                    }).ToList();
                                    // Under one login company the unionid merge is disabled by
                                    // nulling the list, which sends control to the direct-bind
                                    // branch.
                                    if (userSession != null && userSession.LoginCompany == "大猫")
                                    {
                                        customersTmp = null;//需求屏蔽合并
                                    }
                                    // A unionid row with IsUpdate "1" is an auto-registered
                                    // duplicate. It is deleted and the WeChat data moves onto the
                                    // password account.
                                    if (customers[0].Id > 0 && customersTmp != null && customersTmp.Count > 0 && customersTmp[0].IsUpdate == "1")//通过unionid找到之前注册的信息，户信息调整
                                    {
                                        var IsSuccess = false;//是否删除成功
                                        CustomerModel model = new CustomerModel()
                                        {
                                            Id = customersTmp[0].Id,
                                            OpenId = wxAccessTokenModel.openid,
                                            PcOpenId = customersTmp[0].PcOpenId,
                                            Name = customersTmp[0].Name,
                                            ImageUrl = customersTmp[0].ImageUrl,
                                            UnionId = customersTmp[0].UnionId,
                                            IsUpdate = "0",
                                            Remarks = "微信公众号用户"
                                        };
                                        // Deletion is attempted only when the duplicate is a
                                        // different row. If the ids are equal, or the delete
                                        // throws, IsSuccess stays false and no modification
                                        // follows.
                                        if (customers[0].Id != customersTmp[0].Id)
                                        {
                                            try
                                            {
                                                IsSuccess = CustomerDALHelper.DeleteCustomer(userSession, new CustomerModel() { Id = customersTmp[0].Id });
                                            }
                                            catch (Exception ex1)
                                            {
                                                customerModel.Id = customers[0].Id;
                                                logger.Info("微信公众号绑定老客户，删除客户失败" + StringUtils.JsonToString(ex1));
                                            }
                                        }
                                        if (IsSuccess)
                                        {

                                            //成功外面的相关信息迁移到Id里面去
                                            if (IsSuccess)
                                            {
                                                logger.Info("微信公众号绑定老客户，删除参数" + StringUtils.JsonToString(customersTmp[0]));
                                            }
                                            // After the duplicate is deleted, the password
                                            // account's id is placed on the model so
                                            // ModifyCustomer writes the WeChat fields to that
                                            // account.
                                            customerModel.Id = customers[0].Id;
                                            var IsSuccess1 = CustomerDALHelper.ModifyCustomer(customerModel, userSession);
                                            if (IsSuccess1)
                                            {
                                                logger.Info("微信公众号绑定老客户，修改参数" + StringUtils.JsonToString(customerModel) + "传入参数：" + ToLogJson(wxAccessTokenModel));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without a usable unionid row, the WeChat data is written
                                        // straight to the password account with IsUpdate "0".
                                        if (customers[0].Id > 0 && (customersTmp == null || !(customersTmp.Count > 0)))
                                        {
                                            customerModel.Id = customers[0].Id;
                                            customerModel.IsUpdate = "0";
                                            var IsSuccess = CustomerDALHelper.ModifyCustomer(customerModel, userSession);

                                        }
                                    }

                                }
                                else//通过openid找到，该国内微信已经存在该信息，后注册的信息调整，参考上面
                                {
                                    // When the openid already sits on an auto-registered row
                                    // (IsUpdate "1") different from the account, that row is
                                    // deleted. Its openid, PC openid, name, avatar and unionid are
                                    // then copied onto the account. A row with any other IsUpdate
                                    // value blocks the bind.
                                    if (customerList.Count > 0 && customers.Count > 0 && customerList[0].IsUpdate == "1")
                                    {
                                        var IsSuccess = false;//是否删除成功
                                        if (customers[0].Id > 0 && customers[0].Id != customerList[0].Id)
                                        {
                                            try
                                            {
                                                IsSuccess = CustomerDALHelper.DeleteCustomer(userSession, new CustomerModel() { Id = customerList[0].Id });
                                            }
                                            catch (Exception ex1)
                                            {
                                                customerModel.Id = customers[0].Id;
                                                logger.Info("微信公众号绑定老客户，删除客户失败" + StringUtils.JsonToString(ex1));
                                            }
                                        }
                                        if (IsSuccess)
                                        {

                                            if (IsSuccess)
                                            {
                                                logger.Info("微信公众号绑定老客户，删除客户参数" + StringUtils.JsonToString(customerList[0]));
                                            }
                                            //成功外面的相关信息迁移到Id里面去
                                            customerModel.Id = customers[0].Id;
                                            customerModel.OpenId = customerList[0].OpenId;
                                            customerModel.PcOpenId = customerList[0].PcOpenId;
                                            customerModel.Name = customerList[0].Name;
                                            customerModel.ImageUrl = customerList[0].ImageUrl;
                                            customerModel.UnionId = customerList[0].UnionId;
                                            customerModel.IsUpdate = "0";
                                            var IsSuccess1 = CustomerDALHelper.ModifyCustomer(customerModel, userSession);
                                            if (IsSuccess1)
                                            {
                                                logger.Info("微信公众号绑定老客户，修改参数" + StringUtils.JsonToString(customerModel) + "传入参数：" + ToLogJson(wxAccessTokenModel));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    //获取客户信息
                    var sqlStr = string.Format(@"select Id,Number,Name,Tel,Address,WeiXinNO,CurrencyId,CurrencyName,SaleerId,SaleerName,Remarks,AdditionCoefficient,Company
                                                                        ,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,IsLock,Consignees
                                                                        ,ImageUrl,IsUpdate
                                                                        from V_BD_Customer
                                                                        where Id={0} order by Id desc;", customers[0].Id);
                    // The account is reread from V_BD_Customer for the token. ToList()[0] requires
                    // the row to exist.
                    customerModel = con.Query<CustomerModel>(sqlStr).ToList()[0];
                    if (customerModel.ForbidStatus == "1")
                    {
                        throw new Exception("登录的微信已被系统禁用！");
                    }
                    //登录成功后，用于判断是否注册登陆
                    customerModel.IsFirst = k;
                    //生成token
                    var session = new UserSession();
                    // The session and token are built exactly as in WxGzhLogin, including the
                    // first-company and all-company split.
                    session.UserId = Convert.ToInt32(customerModel.Id);
                    session.UserName = customerModel.Name;
                    session.LoginDate = Convert.ToDateTime(DateTime.Now);
                    string allCompanyTemp = customerModel.Company;//公司字符串
                    long? companyTemp = 0;
                    if (!string.IsNullOrWhiteSpace(allCompanyTemp))
                    {
                        companyTemp = Convert.ToInt64(allCompanyTemp.Split(',').ToList().FirstOrDefault());
                    }
                    session.Company = companyTemp;
                    session.AllCompany = string.IsNullOrWhiteSpace(allCompanyTemp) ? "-1" : allCompanyTemp;
                    customerModel.Token = EncryDecryHelper.DESEncrypt(Newtonsoft.Json.JsonConvert.SerializeObject(session), LoginContextEncryKey.ExternalKey);
                }
                else
                {
                    // No account matched the email or number and password, so the bind is refused.
                    throw new Exception("账号密码不正确");
                }
            }
            return customerModel;
        }



        /// <summary>
        /// 微信登录登录
        /// </summary>
        /// <param name="wxAccessTokenModel"></param>
        /// <returns></returns>
        public static CustomerModel WxPcLogin(WeiXinAccessTokenModel wxAccessTokenModel)
        {
            CustomerModel customerModel = new CustomerModel();

            //临时获取pc相关的
            wxAccessTokenModel.Appid = WxPayConfig.GetConfig().GetAppID_PC();
            // PC website credentials from WxPayConfig replace any appid and secret in the request.
            wxAccessTokenModel.Secret = WxPayConfig.GetConfig().GetAppSecret_PC();
            // A code is exchanged with the PC credentials. A unionid in the response replaces the
            // request's unionid only when it is non-blank.
            if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.Code))
            {
                AccessToken at = WxCode.GetGzhAccessToken(wxAccessTokenModel.Appid, wxAccessTokenModel.Secret, wxAccessTokenModel.Code);
                wxAccessTokenModel.access_token = at.Access_token;
                wxAccessTokenModel.openid = at.openid;
                if (!string.IsNullOrWhiteSpace(at.unionid))
                {
                    wxAccessTokenModel.unionid = at.unionid;
                }
            }

            // Without an openid from the exchange or the request, the PC login fails.
            if (string.IsNullOrWhiteSpace(wxAccessTokenModel.openid))
            {
                throw new Exception("微信授权登录失败！请重新授权！");
            }

            using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                List<CustomerModel> customers = new List<CustomerModel>();
                // PC logins are matched on FPCOPENID, a column separate from the official-account
                // FOPENID.
                var sqlCustomerId = string.Format(@"SELECT FID as Id from T_BD_CUSTOMER where FPCOPENID=@OpenId ;");
                customers = con.Query<CustomerModel>(sqlCustomerId, new
                {
                    OpenId = wxAccessTokenModel.openid
                }).ToList();

                if (customers.Count < 1)
                {
                    // The WeChat profile supplies the nickname and avatar for a new or rebound
                    // customer.
                    var user = WxCode.GetUserInfo(wxAccessTokenModel.access_token, wxAccessTokenModel.openid);
                    wxAccessTokenModel.nickName = user.nickName;
                    wxAccessTokenModel.avatarUrl = user.headimgurl;

                    customerModel.PcOpenId = wxAccessTokenModel.openid;
                    customerModel.Name = wxAccessTokenModel.nickName;
                    customerModel.CreaterId = 1;
                    customerModel.ImageUrl = wxAccessTokenModel.avatarUrl;
                    // Convert.ToInt32 turns a null SaleerId into 0, so the salesperson search
                    // below runs. Non-numeric text throws.
                    customerModel.SaleerId = Convert.ToInt32(wxAccessTokenModel.SaleerId);
                    customerModel.UnionId = user.unionid;
                    customerModel.Remarks = "微信公众号用户";



                    //获取客户信息
                    sqlCustomerId = string.Format(@"SELECT FID as Id,FOpenId OpenId from T_BD_CUSTOMER where FUNIONID=@UnionId ;");
                    // The unionid lookup uses the value kept from the token exchange or request,
                    // not user.unionid.
                    customers = con.Query<CustomerModel>(sqlCustomerId, new
                    {
                        UnionId = wxAccessTokenModel.unionid,
                    }).ToList();

                    // A unionid match receives the new PC openid and profile through
                    // ModifyCustomer, using customerModel with the found Id. customers[0] is then
                    // that row for the reread.
                    if (customers.Count > 0)//通过unionid找到之前注册的信息，户信息调整（设置成系统用户）
                    {
                        var model = new CustomerModel();
                        model.Id = customers[0].Id;
                        model.PcOpenId = customers[0].PcOpenId;
                        customerModel.Id = customers[0].Id;
                        model.IsUpdate = "1";
                        bool IsSuccess1 = CustomerDALHelper.ModifyCustomer(customerModel, null);
                    }
                    else
                    {

                        bool IsSuccess = false;
                        if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.CustomerId))
                        {
                            customerModel.CustomerId = Convert.ToInt64(wxAccessTokenModel.CustomerId);
                        }
                        try
                        {
                            customerModel.Pwd = EncryDecryHelper.MD5ToString("888888");
                            customerModel.IsUpdate = "1";
                            //公司
                            customerModel.Company = wxAccessTokenModel.Company;
                            customerModel.Remarks = "微信扫码用户";
                            if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.CustomerId)) customerModel.CustomerId = Convert.ToInt64(wxAccessTokenModel.CustomerId);
                            #region 案例处理
                            //1、判断是否传入了业务员，如果没有，根据系统指定信息，注册进去。
                            if ((customerModel.SaleerId == null || customerModel.SaleerId <= 0))
                            {
                                long SaleerId = 0;
                                //根据参数搜寻业务员
                                if (!string.IsNullOrWhiteSpace(wxAccessTokenModel.CustomerId))
                                {
                                    //通过代码参数查出业务员
                                    SaleerId = con.Query<long>("select Id as SaleerId, Name as SaleerName,Tel from V_BD_Staff where Id in (select FSALEERID from T_BD_CUSTOMER where FID=@CustomerId )", new { CustomerId = wxAccessTokenModel.CustomerId }).FirstOrDefault();
                                }
                                else
                                {
                                    //增加默认取值
                                    SaleerId = con.Query<long>("select Id as SaleerId, Name as SaleerName,Tel from V_BD_Staff where PostName = '销售员' and IsDefault=1").FirstOrDefault();
                                }
                                if (SaleerId > 0)
                                {
                                    customerModel.SaleerId = SaleerId;
                                }
                            }

                            //根据选择公司ID获取方案ID
                            if (!string.IsNullOrWhiteSpace(customerModel.Company))
                            {
                                // The chosen company supplies the scheme and currency ids.
                                var companyInfoModel = CommonCache.GetCompanyInfo(customerModel.Company);
                                customerModel.SchemeId = companyInfoModel.SchemeId;
                                customerModel.CurrencyId = companyInfoModel.CurrencyId;
                            }

                            // A missing or "0" scheme falls back to the id of the first
                            // support-info record numbered "VIP1".
                            if (string.IsNullOrWhiteSpace(customerModel.SchemeId) || customerModel.SchemeId == "0")
                            {
                                var support = CommonDALHelper.QuerySupportInfo(new SupportInfoModel() { Number = "VIP1" }).FirstOrDefault(); ;
                                customerModel.SchemeId = support.Id?.ToString();
                            }
                            #region 按照客户规则编码
                            var serverModel = CommonCache.GetSessionCompanyServer();
                            // Let A mean the name contains any of the first three listed names, B
                            // the fourth and C the fifth. Salesperson numbering runs when !(A &&
                            // !B) || C; a name holding only the first listed name skips it, while
                            // a name holding none runs it.
                            if (!((serverModel.CompanyName.Contains("大猫") || serverModel.CompanyName.Contains("启跑线") || serverModel.CompanyName.Contains("泰祺")) && !serverModel.CompanyName.Contains("环贸")) || serverModel.CompanyName.Contains("浚臣"))
                            {
                                //按照业务员编码来
                                customerModel.Number = CommonDALHelper.GetCustomerNumber(customerModel.SaleerId ?? 0);
                            }
                            #endregion
                            #endregion
                            var searchFormate = CommonFunctionHelper.GetSearchFormate(customerModel);
                            if (searchFormate == null) throw new Exception("插入内容不能为空！");
                            customerModel.Id = CustomerDALHelper.getCustomerId();
                            if (customerModel.Id != null && customerModel.Id > 0)
                            {
                                searchFormate.InsertField = searchFormate.InsertField.Replace("(", "(FID,");
                                searchFormate.InsertValue = searchFormate.InsertValue.Replace("(", "(@Id,");
                            }
                            var sqlstr = string.Format(@"insert T_BD_CUSTOMER {0}
                                                            values {1};SELECT SCOPE_IDENTITY();", searchFormate.InsertField, searchFormate.InsertValue);
                            logger.Info("WxPcLogin插入客户Sql=" + sqlstr + ",参数：" + ToLogJson(customerModel));
                            // Unlike WxGzhLogin, this insert runs outside a transaction.
                            var iResult = con.Execute(sqlstr, customerModel);
                            IsSuccess = iResult > 0 ? true : false;
                            if (customerModel.Id != null && customerModel.Id > 0)
                            {
                                iResult = Convert.ToInt32(customerModel.Id);
                            }
                            // Only a successful insert adds the new row to customers, and the
                            // reread below indexes customers[0].
                            if (IsSuccess)
                            {
                                customerModel.Id = iResult;
                                customers.Add(customerModel);
                            }


                            #region 编码 exec P_CURRENTNUMBERLIST 现在为客户自定义编码
                            // Number formats after the insert: company code plus id for one name,
                            // or the bare id for the names in the next check.
                            if (IsSuccess && serverModel.CompanyName.Contains("大猫"))
                            {
                                var uSqlNumber = string.Format(@"update a set a.FNUMBER = b.FCOMPANYCODE + Convert(nvarchar(20), a.FID) from T_BD_CUSTOMER a left
                                join T_BD_COMPANY b on a.FCOMPANY = b.FID   where a.FID = {0};", iResult);

                                con.QueryFirstOrDefault<int>(uSqlNumber);
                            }
                            if (serverModel.CompanyName.Contains("启跑线") || serverModel.CompanyName.Contains("泰祺") || serverModel.CompanyName.Contains("环贸") || serverModel.CompanyName.Contains("浚臣"))
                            {
                                var uSqlNumber = string.Format(@"update a set a.FNUMBER = Convert(nvarchar(20), a.FID) from T_BD_CUSTOMER a where a.FID = {0};", iResult);
                                con.QueryFirstOrDefault<int>(uSqlNumber);
                            }
                            #endregion
                            #region 赠送会员卡
                            {
                                // Every PC registration attempts to give the first enabled free
                                // card of its company. Errors are caught into giftCardResult.
                                string giftCardResult = "";
                                try
                                {

                                    //赠送免费会员卡
                                    var cardModel = new MemberCardInfoModel()
                                    {
                                        Forfree = 1,
                                        ForbidStatus = "0",
                                        CompanyId = Convert.ToInt32(customerModel.Company)
                                    };
                                    var cardList = MemberCardInfoDALHelper.QueryMemberCard(cardModel);
                                    if (cardList != null && cardList.Count > 0)
                                    {
                                        var card = cardList[0];
                                        //赠送会员卡
                                        var cusCard = new CustomerMemberCardModel()
                                        {
                                            CustomerId = iResult,
                                            MemberCardId = card.Id
                                        };
                                        bool res = MemberCardInfoDALHelper.GiveMemberCard(cusCard);
                                        if (!res)
                                        {
                                            giftCardResult = "赠送会员卡:执行赠送免费会员卡失败，返回值false";
                                        }
                                        else
                                        {
                                            giftCardResult = "赠送会员卡：成功，客户ID：" + iResult
                                               + ",可赠送卡类型数量：" + cardList.Count
                                               + "，卡片ID：" + card.Id + "，名称：" + card.Name;
                                        }
                                    }
                                    else
                                    {
                                        giftCardResult = "赠送会员卡:未找到符合要求的免费会员卡";
                                    }

                                }
                                catch (Exception gcex)
                                {
                                    giftCardResult = "赠送会员卡失败," + gcex.Message;
                                }
                                //写操作日志
                                var olModel = new OperationLogModel()
                                {
                                    UserId = customerModel.CreaterId,
                                    BillId = iResult,
                                    TableName = DBTableName.Customer,
                                    OperateDate = DateTime.Now.ToString(),
                                    OperateType = "新增客户",
                                    Contents = $"增加客户{customerModel.Name}；赠送会员卡结果：{giftCardResult}",
                                    JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(customerModel)
                                };
                                CommonDALHelper.WriteOperateLog(olModel, con, null);
                            }
                            #endregion
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }
                    // The session key is blanked for both new and rebound PC customers.
                    customerModel.SessionKey = "";
                }

                //读取客户信息
                var sqlStr = string.Format(@"select Id,Number,Name,Tel,Address,WeiXinNO,CurrencyId,CurrencyName,SaleerId,SaleerName,Remarks,AdditionCoefficient,Company
                                                                    ,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,IsLock,Consignees
                                                                    ,ImageUrl,IsUpdate
                                                                    from V_BD_Customer
                                                                    where Id={0} order by Id desc;", customers[0].Id);
                customerModel = con.Query<CustomerModel>(sqlStr).ToList()[0];
                if (customerModel.ForbidStatus == "1")
                {
                    throw new Exception("登录的微信已被系统禁用！");
                }

                //生成token
                var session = new UserSession();
                session.UserId = Convert.ToInt32(customerModel.Id);
                session.UserName = customerModel.Name;
                session.LoginDate = Convert.ToDateTime(DateTime.Now);
                string allCompanyTemp = customerModel.Company;//公司字符串
                long? companyTemp = 0;
                if (!string.IsNullOrWhiteSpace(allCompanyTemp))
                {
                    // The first comma-separated company becomes session.Company; "12,15" gives 12.
                    companyTemp = Convert.ToInt64(allCompanyTemp.Split(',').ToList().FirstOrDefault());
                }
                session.Company = companyTemp;
                session.AllCompany = string.IsNullOrWhiteSpace(allCompanyTemp) ? "-1" : allCompanyTemp;

                customerModel.Token = EncryDecryHelper.DESEncrypt(Newtonsoft.Json.JsonConvert.SerializeObject(session), LoginContextEncryKey.ExternalKey);
            }
            return customerModel;
        }

        /// <summary>
        /// 根据客户Id查看小程序设置图
        /// </summary>
        /// <param name="wxAccessTokenModel"></param>
        /// <returns></returns>
        public static CustomerModel QueryCustomerbyId(WeiXinAccessTokenModel wxAccessTokenModel)
        {
            // This result is replaced by the customer row and then given the latest QR image
            // address.
            CustomerModel customerModel = new CustomerModel();

            using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                List<CustomerModel> customers = new List<CustomerModel>();
                // The customer's openid, id and company are read by the request's CustomerId.
                // FirstOrDefault gives null when no row matches.
                var sqlCustomerId = string.Format(@"SELECT FOPENID as OpenId, FID as Id,FCOMPANY Company from T_BD_CUSTOMER where FID=@Id ;");
                //查出客户数据，获取客户相关的公司
                customerModel = con.Query<CustomerModel>(sqlCustomerId, new
                {
                    Id = wxAccessTokenModel.CustomerId
                }).FirstOrDefault();
                // The latest activity, by highest ID, whose BizType marks the homepage
                // official-account QR code is selected, regardless of the customer's company.
                sqlCustomerId = string.Format(@"Select 
                                                     Id, Title,	Summary, Content,PicUrl, PicThumb,BizType,Remarks
                                                    ,ModifierId, ModifyDate,CreaterId ,CreateDate, OriginalLink,
                                                    CompanyId,CompanyName
                                                   From V_BD_ACTIVITY
                                                  Where BizType='首页公众号二维码' order by ID desc;");
                var ad = con.QueryFirstOrDefault<ActivityModel>(sqlCustomerId);
                // The image address is copied only when an activity exists, and doing so requires
                // the customer lookup to have found a row.
                if (ad != null) customerModel.publicImg = ad.PicUrl;
            }
            // The model is logged unfiltered, but it holds only the openid, id, company and image
            // address.
            logger.Info("查出客户json" + Newtonsoft.Json.JsonConvert.SerializeObject(customerModel));
            return customerModel;
        }

        /// <summary>
        /// Returns the FSALEERID of one fixed customer id as a long, or 0 when that customer has no
        /// row.
        /// </summary>
        public static long TestSaleerId()
        {
            long type = 0;
            using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {

                //测试取值
                type = con.Query<long>("select FSALEERID from T_BD_CUSTOMER where FID=@CustomerId", new { CustomerId = 11755 }).FirstOrDefault();
            }
            return type;
        }
    }
}
