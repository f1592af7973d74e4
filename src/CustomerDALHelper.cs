/*
 * Reads and registers customer records in SQL Server through Dapper, and each method opens its own
 * SqlConnection from ConfigHelper.GetDBConnectionValue. QueryCustomer_StaffLogin checks that a
 * customer is not forbidden before it loads the customer's full view row. QueryCustomerCountry
 * builds a filter string from a CustomerModel and returns the country and area of the first
 * matching customer. AddCustomer_JBPC fills in defaults, checks for duplicates and inserts the
 * customer, then writes attachments, company-specific number changes, a free member card and an
 * operation log. Several filter fields are copied out of the model and nulled before it reaches
 * CommonFunctionHelper.GetSearchFormate or DynamicParameters, so only hand-written SQL applies
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;


using log4net;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Data.SqlClient;
using Dapper;
using MIROVIA.Services.LY.DAL.ToolClass;

namespace MIROVIA.Services.LY.DAL
{
    public partial class CustomerDALHelper
    {


        /// <summary>
        /// Returns the full customer row only when the Id exists in T_BD_CUSTOMER with
        /// FFORBIDSTATUS 0. A forbidden or unknown Id gives null, and the userSession argument is
        /// not read.
        /// </summary>
        public static CustomerModel QueryCustomer_StaffLogin(CustomerModel customerModel, UserSession userSession = null)
        {
            CustomerModel cModel = null;

            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // This first query only checks that the customer exists and is not forbidden; the
                // detail columns come from the view below.
                string innerSql = @"select FID AS Id from T_BD_CUSTOMER where FFORBIDSTATUS=0 and  (FID=@CustomerId)";

                var customers = conn.Query<CustomerModel>(innerSql, new { customerModel.CustomerId }).ToList();

                if (customers.Count > 0)
                {
                    // The Id formatted into the SQL comes from the database row just read, not
                    // from the caller. The left join on T_BD_Company supplies DomainName and
                    // Website.
                    innerSql = string.Format(
                        @"select ShortCompanyName,Country,Id,Number,Name,Tel,Address,WeiXinNO,CurrencyId,CurrencyName,SaleerId,SaleerName,Remarks,AdditionCoefficient,Company
                                                                    ,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,IsLock,Consignees
                                                                    ,ImageUrl,b.FDOMAINNAME as DomainName,FWEBSITE as Website,IsUpdate,Email
                                                                    from V_BD_Customer a left join T_BD_Company b on a.Company=b.FId
                                                                    where Id={0} order by Id desc;", customers.FirstOrDefault().Id);
                    // Indexing [0] throws if the view has no row for an Id that the table
                    // returned.
                    cModel = conn.Query<CustomerModel>(innerSql).ToList()[0];
                }

            }
            return cModel;
        }
        /// <summary>
        /// 查询根据单位查询国家
        /// </summary>
        /// <param name="customerModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>

        public static object QueryCustomerCountry(CustomerModel customerModel, UserSession userSession = null)
        {
            try
            {
                // Name, CreateDate, KOL, Number and CompanyId are copied into locals and cleared
                // on the model. The model passed to GetSearchFormate and DynamicParameters then no
                // longer carries them, so each is applied only by the filters built below.
                string name = "";
                if (!string.IsNullOrWhiteSpace(customerModel.Name))
                {
                    name = customerModel.Name;
                    customerModel.Name = null;
                }

                string createDate = "";
                if (customerModel.CreateDate != null)
                {
                    // The date is kept as a yyyy-MM-dd string, which drops the time of day, and is
                    // later bound as @CreateDateFilter.
                    createDate = customerModel.CreateDate.Value.ToString("yyyy-MM-dd");
                    customerModel.CreateDate = null;
                }

                string kol = "";
                if (customerModel.KOL != null)
                {
                    // Any non-null KOL value, whatever it is, later adds the fixed condition
                    // KOL='1'.
                    kol = customerModel.KOL.ToString();
                    customerModel.KOL = null;
                }

                string Number = "";
                if (!string.IsNullOrWhiteSpace(customerModel.Number))
                {
                    Number = customerModel.Number;
                    customerModel.Number = null;
                }

                string companyId = "";
                if (!string.IsNullOrWhiteSpace(customerModel.CompanyId))
                {
                    companyId = customerModel.CompanyId;
                    customerModel.CompanyId = null;
                }




                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(customerModel);
                // Starting from 1=1 lets every later filter be appended the same way, with a
                // leading and.
                string searchCondition = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(Number))
                {
                    // Number may hold several codes. Each is matched against either the customer
                    // number or the corporate name from T_BD_Customer, and the list is bound as
                    // @NumberList below.
                    searchCondition += " and ( number in @NumberList or  c.FCORPORATENAME in @NumberList ) ";
                }
                if (!string.IsNullOrWhiteSpace(kol))
                {
                    searchCondition += " and KOL='1' ";
                }

                // When a primary-key field is present, the query filters on Id alone and the
                // general QueryField conditions are not added.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {

                    searchCondition += string.Format(@" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    searchCondition += " and " + searchFormateModel.QueryField;


                if (!string.IsNullOrWhiteSpace(customerModel.Keywords))
                {
                    // Wrapping the keyword in percent signs makes it a contains match for LIKE;
                    // for example, abc becomes %abc%. The wrapped value reaches the SQL through
                    // the DynamicParameters built from the model, and GetKeywordsSearchCondition
                    // appends the keyword condition through the ref argument.
                    customerModel.Keywords = string.Format("%{0}%", customerModel.Keywords);
                    //客户公司代码或名字搜索匹配

                    string merge = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryCustomer, ref searchCondition);
                }

                if (!string.IsNullOrWhiteSpace(createDate))
                {
                    // Together the two DATEDIFF checks keep only rows whose CreateDate falls on
                    // the same calendar day as the filter date, whatever the time part.
                    searchCondition += " and DATEDIFF(dd,CreateDate,@CreateDateFilter)<=0 and DATEDIFF(dd,CreateDate,@CreateDateFilter)>=0 ";
                }
                if (!string.IsNullOrWhiteSpace(name))
                {
                    // NameFilter is bound with percent signs on both sides, so this is a contains
                    // match on Name.
                    searchCondition += " and Name like @NameFilter";
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string innerSql = string.Format(@"select 
                                                 Number Marks,CountryName,b.FNUMBER CoutryNumber,d.FAREA as Area
                                                 from V_BD_Customer a
                                                 left join T_BD_SUPPORTINFO b on a.COUNTRY=b.FID
                                                 left join T_BD_Customer c on c.FID=a.Id
                                                 left join T_SAL_MARKAREA d on d.FMARK = a.Number
                                                 where {0};", searchCondition, CustomerType.CustFile);
                    // The model's remaining properties, including Id and Keywords, become named
                    // parameters. Each extra filter is added only when its condition was appended,
                    // so every parameter in the SQL has a value.
                    var parameters = new DynamicParameters(customerModel);
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        // The split accepts both the ASCII comma and the full-width comma. For
                        // example, A01,B02，C03 gives three codes, which Dapper expands into the IN
                        // list.
                        parameters.Add("NumberList", Number.Split(new[] { ',', '，' }));
                    }
                    if (!string.IsNullOrWhiteSpace(createDate))
                    {
                        parameters.Add("CreateDateFilter", createDate);
                    }
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        parameters.Add("NameFilter", "%" + name + "%");
                    }
                    // Only the first matching row is returned, as a dynamic object with Marks,
                    // CountryName, CoutryNumber and Area, or null when nothing matches.
                    return conn.Query<dynamic>(innerSql, parameters).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 集豹平台注册客户或协同帐号
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static bool AddCustomer_JBPC(CustomerModel customerModel, out CustomerModel model)
        {
            // model is set before any work, so the out parameter has a value even when an
            // exception is thrown.
            model = new CustomerModel();
            bool result = false;
            try
            {
                if (string.IsNullOrWhiteSpace(customerModel.Pwd))
                {
                    // A blank password is replaced with the MD5 string of a fixed default
                    // password.
                    customerModel.Pwd = EncryDecryHelper.MD5ToString("888888");
                }

                // Without a salesperson, the defaults come from the customer's company info. If
                // the company is blank or unknown, or has no salesperson, the head company is used
                // instead and also becomes the customer's company.
                if (customerModel.SaleerId == null || customerModel.SaleerId <= 0)
                {
                    V_CompanyInfoModel queryModel = new V_CompanyInfoModel();
                    if (!string.IsNullOrWhiteSpace(customerModel.Company))
                    {
                        queryModel = CommonCache.GetCompanyInfo(customerModel.Company);

                    }
                    if (queryModel == null || queryModel.SalerId == null)
                    {
                        var id = CommonCache.GetHeadCompanyId();
                        customerModel.Company = id.ToString();
                        queryModel = CommonCache.GetCompanyInfo(id.ToString());
                    }

                    if (queryModel != null)
                    {
                        customerModel.SaleerId = queryModel.SalerId;
                        // Currency and pricing scheme are filled in only when the caller left them
                        // unset, while the salesperson and IsSHOWVLOUNM always come from the
                        // company info.
                        if (!customerModel.CurrencyId.HasValue)
                        {
                            customerModel.CurrencyId = queryModel.CurrencyId;

                        }
                        if (string.IsNullOrWhiteSpace(customerModel.SchemeId) || customerModel.SchemeId == "0")
                        {
                            customerModel.SchemeId = queryModel.SchemeId;
                        }
                        customerModel.IsSHOWVLOUNM = queryModel.ISSHOWVLOUNM;
                    }
                    else
                    {
                        // Reached only when even the head company's info is missing from the
                        // cache.
                        throw new Exception("请设置公司的默认业务员");
                    }
                }
                else//有员工ID但是没有公司
                {
                    if (string.IsNullOrWhiteSpace(customerModel.Company))
                    {
                        // With a salesperson but no company, the company comes from the first
                        // T_BD_STAFFCOMPANY row for that staff member. If there is no such row,
                        // indexing Rows[0] throws.
                        customerModel.Company = SqlHelper.Query("select top 1 FCOMPANYID from T_BD_STAFFCOMPANY where FSTAFFID=" + customerModel.SaleerId).Tables[0].Rows[0]["FCOMPANYID"].ToString();
                    }
                }

                if (string.IsNullOrWhiteSpace(customerModel.Number))//编码为空，后台自动生成
                {
                    // CheckCustomerNumber may fill in the number, which is why the next check
                    // tests Number again instead of using an else.
                    customerModel = CheckCustomerNumber(customerModel);

                }

                if (!string.IsNullOrWhiteSpace(customerModel.Number))
                {
                    // A number that already exists in the old customer system is rejected.
                    List<OldCustomerModel> csts = QueryOldCustomer(new OldCustomerModel() { Number = customerModel.Number});
                    if (csts.Count > 0)
                    {
                        throw new Exception(string.Format("不允许使用老系统客户编码注册", customerModel.Number));
                    }
                }

                string picUrl = "";
                if (!string.IsNullOrWhiteSpace(customerModel.PicUrl))
                {
                    // PicUrl is taken off the model so it is not part of the customer insert; its
                    // URLs go to T_BD_FILE once the customer row exists.
                    picUrl = customerModel.PicUrl;
                    customerModel.PicUrl = null;
                }

                if (string.IsNullOrWhiteSpace(customerModel.SchemeId) || customerModel.SchemeId == "0")
                {

                    // As a fallback scheme, the company's default support-info entry is used, only
                    // when neither the caller nor the company info supplied one.
                    var supportInfoModel = CommonDALHelper.QuerySupportInfo(new SupportInfoModel() { CompanyId = customerModel.Company, IsDefault = "是" }).FirstOrDefault();
                    if (supportInfoModel != null)
                    {
                        customerModel.SchemeId = supportInfoModel.Id?.ToString();
                    }
                }



                if (string.IsNullOrWhiteSpace(customerModel.Name))
                {
                    customerModel.Name = customerModel.Number;
                }
                Random rd = new Random();
                // Next(9) yields 0 to 8, so Code is always a single digit.
                customerModel.Code = rd.Next(9).ToString();

                var searchFormate = CommonFunctionHelper.GetSearchFormate(customerModel);
                // A null format result means there is nothing to insert, so the method stops
                // before it touches the database.
                if (searchFormate == null)
                    throw new Exception("插入内容不能为空！！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string innerSql = "";
                    if (!string.IsNullOrWhiteSpace(customerModel.Number))
                    {
                        customerModel.Number = customerModel.Number.Trim();
                        // After trimming, the number must be unique across all customers. The
                        // email check below is limited to the company when one is set.
                        innerSql = "select * from T_BD_CUSTOMER where FNUMBER=@Number ";
                        var customer = conn.QueryFirstOrDefault<CustomerModel>(innerSql, new { customerModel.Number });
                        if (customer != null)
                        {
                            throw new Exception(string.Format("客户编码【{0}】重复", customerModel.Number));
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(customerModel.Email))
                    {
                        customerModel.Email = customerModel.Email.Trim();
                        string sqlCompany = "";
                        if (!string.IsNullOrWhiteSpace(customerModel.Company))
                        {
                            sqlCompany = " and FCOMPANY=@Company";
                        }
                        innerSql = string.Format("select * from T_BD_CUSTOMER where FEMAIL=@Email {0} ", sqlCompany);
                        var customer = conn.QueryFirstOrDefault<CustomerModel>(innerSql, new { customerModel.Email, customerModel.Company });
                        if (customer != null)
                        {
                            throw new Exception(string.Format("邮箱【{0}】重复", customerModel.Email));
                        }
                    }

                    // getCustomerId supplies the new FID before the insert, so the Id is known for
                    // the attachments and the log.
                    customerModel.Id = getCustomerId();

                    if (customerModel.Id > 0)
                    {
                        // Replace adds FID and @Id right after the opening parenthesis; for
                        // example, (FNAME,FNUMBER) becomes (FID,FNAME,FNUMBER) and (@Name,@Number)
                        // becomes (@Id,@Name,@Number). When the Id is not positive, the column is
                        // left out.
                        searchFormate.InsertField = searchFormate.InsertField.Replace("(", "(FID,");
                        searchFormate.InsertValue = searchFormate.InsertValue.Replace("(", "(@Id,");
                    }
                    // model points to the same object as customerModel, so later changes such as
                    // the Id show through the out parameter.
                    model = customerModel;

                    innerSql = string.Format(@"insert T_BD_CUSTOMER {0}
                                                                values {1};", searchFormate.InsertField, searchFormate.InsertValue);
                    // The password is nulled only while the model is serialized for the log. It is
                    // restored before Execute, so it is still inserted.
                    string pwd = customerModel.Pwd;
                    customerModel.Pwd = null;
                    logger.Info("AddCustomer_JBPC插入客户Sql=" + innerSql + ",参数：" + StringUtils.JsonToString(customerModel));
                    customerModel.Pwd = pwd;
                    // Execute returns the number of affected rows, not an Id. A count of zero
                    // returns false before attachments, number changes or logging.
                    int customerId = conn.Execute(innerSql, customerModel);

                    result = customerId > 0;
                    if (!result) return result;
                    customerId = Convert.ToInt32(customerModel.Id);
                    model.Id = customerId;

                    //图片入库
                    if (!string.IsNullOrWhiteSpace(picUrl))
                    {
                        innerSql = "";
                        List<string> imgUrls = new List<string>();
                        // A comma-separated value is split into one URL per row; for example,
                        // a.jpg,b.jpg gives two T_BD_FILE rows.
                        if (picUrl.LastIndexOf(",") > -1)
                        {
                            imgUrls = picUrl.Split(',').ToList();
                        }
                        else
                        {
                            imgUrls.Add(picUrl);
                        }
                        innerSql = "insert T_BD_FILE(TABLEDATAID,FILEURL,TYPE,FORTABLE) values(@TableDataId,@FileUrl,'客户附件','T_BD_CUSTOMER');";

                        // Passing a list makes Dapper run the insert once per element, each row
                        // tied to the new customer Id.
                        int result2 = conn.Execute(innerSql, imgUrls.Select(imgUrl => new { TableDataId = customerModel.Id, FileUrl = imgUrl }).ToList());
                    }

                    //针对不同抱团单独处理
                    var serverComp = CommonCache.GetSessionCompanyServer();
                    if (result && serverComp.CompanyName.Contains("大猫"))
                    {
                        // For this server company the number becomes the company's FCOMPANYCODE
                        // followed by the FID; for example, code AB and FID 1005 give AB1005.
                        innerSql = string.Format(@"update a set a.FNUMBER = b.FCOMPANYCODE + Convert(nvarchar(20), a.FID) from T_BD_CUSTOMER a left
                                join T_BD_COMPANY b on a.FCOMPANY = b.FID   where a.FID = {0};", customerId);
                        int result2 = conn.QueryFirstOrDefault<int>(innerSql);

                    }
                    string newsss = @"启跑线,泰祺,环贸,123集运,环贸,浚臣,艺达,蓝鲸灵，远方，大管家，豪亿,派达兴";
                    // LastIndexOf is a substring test, so a server company name found anywhere in
                    // the list string qualifies. Matching companies get the bare FID as the
                    // customer number.
                    if (result
                        && !string.IsNullOrWhiteSpace(serverComp.CompanyName)
                        && newsss.LastIndexOf(serverComp.CompanyName) > -1)
                    {
                        innerSql = string.Format(@"update a set a.FNUMBER = Convert(nvarchar(20), a.FID) from T_BD_CUSTOMER a where a.FID = {0};", customerId);
                        int result2 = conn.QueryFirstOrDefault<int>(innerSql);
                    }


                    string mdyd = @"正奇欧美";
                    if (result
                        && !string.IsNullOrWhiteSpace(serverComp.CompanyName)
                        && mdyd.LastIndexOf(serverComp.CompanyName) > -1)
                    {
                        // For this group the number is the salesperson's FCode from t_bd_staff
                        // followed by the FID.
                        innerSql = string.Format(@"update a set a.FNUMBER =b.FCode+ Convert(nvarchar(20), a.FID) from T_BD_CUSTOMER a left join t_bd_staff b on a.FSALEERID=b.FID where a.FID = {0};", customerId);
                        int result2 = conn.QueryFirstOrDefault<int>(innerSql);
                    }

                    #region 赠送集豹免费会员卡
                    string logMess = "";
                    try//赠送会员卡异常不阻断注册主流程
                    {
                        // Looks up enabled free cards for the customer's company and gives the
                        // first one. If Company is not numeric, Convert throws, and the catch only
                        // changes the log text.
                        MemberCardInfoModel memberCardInfoModel = new MemberCardInfoModel()
                        {
                            Forfree = 1,
                            ForbidStatus = "0",
                            CompanyId = Convert.ToInt32(customerModel.Company)
                        };
                        var list = MemberCardInfoDALHelper.QueryMemberCard(memberCardInfoModel);
                        if (list != null && list.Count > 0)
                        {
                            MemberCardInfoModel member = list[0];
                            CustomerMemberCardModel customerMemberCardModel = new CustomerMemberCardModel()
                            {
                                CustomerId = customerId,
                                MemberCardId = member.Id,
                            };
                            bool re = MemberCardInfoDALHelper.GiveMemberCard(customerMemberCardModel);
                            if (!re)
                            {
                                logMess = "赠送会员卡:执行赠送免费会员卡失败，返回值false";
                            }
                            else
                            {
                                logMess = "赠送会员卡：成功，客户ID：" + customerId + ",可赠送卡类型数量：" + list.Count + "，卡片ID：" + member.Id + "，名称：" + member.Name;
                            }
                        }
                        else
                        {
                            logMess = "赠送会员卡:未找到符合要求的免费会员卡";
                        }
                    }
                    catch (Exception ex)
                    {
                        logMess = "赠送会员卡失败," + ex.Message;
                    }
                    // The log JSON is serialized without the password, which is restored
                    // afterwards.
                    customerModel.Pwd = null;
                    string jsonData = JsonConvert.SerializeObject(customerModel);
                    customerModel.Pwd = pwd;
                    OperationLogModel operationLogModel = new OperationLogModel()
                    {
                        UserId = customerModel.CreaterId,
                        BillId = customerId,
                        TableName = DBTableName.Customer,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "新增客户集豹pc",
                        Contents = string.Format("增加客户{0}；赠送会员卡结果：{1}", customerModel.Name, logMess),
                        JsonData = jsonData,
                    };
                    // The log is written on the same open connection, and its Contents record how
                    // the card gift turned out.
                    CommonDALHelper.WriteOperateLog(operationLogModel, conn);
                    #endregion


                }

            }
            catch (Exception ex)
            {

                throw ex;
            }
            return result;
        }

    }
}
