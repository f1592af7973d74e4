/*
 * Creates, edits and reprices customer records in T_BD_CUSTOMER through Dapper on a fresh
 * SqlConnection per call. AddCustomer fills in defaults from company settings, rejects numbers
 * already used in the old customer system, and checks number and email duplicates. It then takes a
 * key from a database sequence, inserts the row, stores attachments and may rewrite the number by
 * the session company's rule, then grants a member card and writes an operation log.
 * ModifyCustomer updates the row, carries a number change over to waybill and delivery rows, and
 * replaces attachments. The two price methods update price fields for customers picked either by
 * an ID list or by number.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using static MIROVIA.Services.LY.Model.DBTableName;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 关于客户档案的操作帮助类
    /// </summary>
    public partial class CustomerDALHelper
    {
        /// <summary>
        /// 新增客户
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static bool AddCustomer(CustomerModel customerModel)
        {
            bool blnResult = false;
            try
            {
                logger.Info("新增客户,参数：" + StringUtils.JsonToString(customerModel));

                // Only an empty or whitespace password is replaced, by the MD5 hash of a fixed
                // default value, so a supplied password is kept as given.
                if (string.IsNullOrWhiteSpace(customerModel.Pwd))
                {
                    customerModel.Pwd = EncryDecryHelper.MD5ToString("888888");
                }

                //新加的客户没有上级公司的情况下为公司的默认业务员
                if (customerModel.SaleerId == null || customerModel.SaleerId <= 0)
                {
                    // Starting from an empty object means a blank Company skips the cache lookup;
                    // the check below then sends it to the head company like a company with no
                    // salesperson.
                    V_CompanyInfoModel oCompany = new V_CompanyInfoModel();
                    if (!string.IsNullOrWhiteSpace(customerModel.Company))
                        oCompany = CommonCache.GetCompanyInfo(customerModel.Company);
                    // Any company without a default salesperson is swapped for the head company,
                    // and Company itself is overwritten with the head company's Id.
                    if (oCompany == null || oCompany.SalerId == null)
                    {
                        //优先取公司总部
                        long iHeadCompanyId = CommonCache.GetHeadCompanyId();
                        customerModel.Company = iHeadCompanyId.ToString();
                        oCompany = CommonCache.GetCompanyInfo(iHeadCompanyId.ToString());
                    }
                    // Currency and price list are copied only when the caller left them unset ("0"
                    // counts as unset for SchemeId), while the salesperson and IsSHOWVLOUNM are
                    // always taken from the company.
                    if (oCompany != null)
                    {
                        customerModel.SaleerId = oCompany.SalerId;
                        //默认跟公司币制
                        if (customerModel.CurrencyId == null)
                            customerModel.CurrencyId = oCompany.CurrencyId;
                        //默认跟公司价目表
                        if (string.IsNullOrWhiteSpace(customerModel.SchemeId) || customerModel.SchemeId == "0")
                            customerModel.SchemeId = oCompany.SchemeId;
                        customerModel.IsSHOWVLOUNM = oCompany.ISSHOWVLOUNM;
                    }
                    else
                    {
                        throw new Exception("请设置公司的默认业务员");
                    }

                }
                else
                {
                    // With a salesperson given but no company, the company comes from the first
                    // T_BD_STAFFCOMPANY row for that staff Id.
                    if (string.IsNullOrWhiteSpace(customerModel.Company))
                    {
                        customerModel.Company = SqlHelper.Query("select top 1 FCOMPANYID from T_BD_STAFFCOMPANY where FSTAFFID=" + customerModel.SaleerId.ToString()).Tables[0].Rows[0]["FCOMPANYID"].ToString();
                    }
                }

                //客户编码如果为空 按起止编码规则生成
                if (string.IsNullOrWhiteSpace(customerModel.Number))
                {
                    // CheckCustomerNumber sets Number on the same model object it returns.
                    customerModel = CheckCustomerNumber(customerModel);
                }

                //老系统客户编码，不允许新客户使用老系统客户编码
                if (!string.IsNullOrWhiteSpace(customerModel.Number))
                {
                    // The check also applies to numbers the caller supplied, so generated and
                    // manual numbers alike are refused if the old customer table holds them.
                    var oldList = QueryOldCustomer(new OldCustomerModel { Number = customerModel.Number });
                    if (oldList.Count > 0)
                    {
                        throw new Exception(string.Format("不允许使用老系统客户编码注册", customerModel.Number));
                    }
                }

                // The attachment list is moved out of the model and PicUrl is nulled before the
                // model becomes the insert statement at 118. The saved URLs are written to
                // T_BD_FILE once the customer Id exists.
                string sPicUrl = "";
                if (!string.IsNullOrWhiteSpace(customerModel.PicUrl))
                {
                    sPicUrl = customerModel.PicUrl;
                    customerModel.PicUrl = null;
                }
                // This second lookup only matters when the company defaults above left SchemeId
                // unset. It then takes the first price list flagged as the default for the
                // customer's company.
                if (string.IsNullOrWhiteSpace(customerModel.SchemeId) || customerModel.SchemeId == "0")
                {
                    //设置客户价目表为默认价目表
                    SupportInfoModel defaultScheme = CommonDALHelper.QuerySupportInfo(new SupportInfoModel() { CompanyId = customerModel.Company, IsDefault = "是" }).FirstOrDefault();
                    if (defaultScheme != null)
                    {
                        customerModel.SchemeId = defaultScheme.Id?.ToString();
                    }
                }

                // The name falls back to the number as it stands here; a number changed later by
                // LoginType or by the company rules is not copied into Name.
                if (string.IsNullOrWhiteSpace(customerModel.Name))
                {
                    customerModel.Name = customerModel.Number;
                }

                Random random = new Random();
                // Random.Next(9) returns 0 to 8, so Code is always a single digit.
                customerModel.Code = random.Next(9).ToString();

                // Dapper reads parameter values from customerModel when Execute runs, so values
                // set after this line, such as Id and the prefixed Number, still reach the insert
                // through their @ parameters wherever the field list names them.
                SearchFormateModel entity = CommonFunctionHelper.GetSearchFormate(customerModel);
                if (entity == null) throw new Exception("插入内容不能为空！！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //检查重复
                    string sql = "";
                    // Both duplicate checks run before the key is taken and the row is written. A
                    // clash throws, and nothing has been inserted at that point.
                    if (!string.IsNullOrWhiteSpace(customerModel.Number))
                    {
                        customerModel.Number = customerModel.Number.Trim();
                        sql = "select * from T_BD_CUSTOMER where FNUMBER=@Number ";
                        CustomerModel oldmodel = conn.QueryFirstOrDefault<CustomerModel>(sql, new { customerModel.Number });
                        if (oldmodel != null)
                        {
                            throw new Exception($"客户编码【{customerModel.Number}】重复");
                        }
                    }
                    // Email is unique per company when Company is set and across all customers
                    // when it is blank; Dapper still receives Company but the SQL uses it only in
                    // the first case.
                    if (!string.IsNullOrWhiteSpace(customerModel.Email))
                    {
                        customerModel.Email = customerModel.Email.Trim();
                        string sAdd = "";
                        if (!string.IsNullOrWhiteSpace(customerModel.Company))
                        {
                            sAdd = " and FCOMPANY=@Company";
                        }
                        sql = $"select * from T_BD_CUSTOMER where FEMAIL=@Email {sAdd} ";
                        CustomerModel oldmodel = conn.QueryFirstOrDefault<CustomerModel>(sql, new { customerModel.Email, customerModel.Company });
                        if (oldmodel != null)
                        {
                            throw new Exception($"邮箱【{customerModel.Email}】重复" );
                        }
                    }


                    //直接按照主键生成客户编码，不做其他编码规则
                    customerModel.Id = getCustomerId();
                    // Three LoginType values replace the number with a two-letter prefix plus the
                    // new key, e.g. Id 300125 becomes prefix+"300125"; this runs after the
                    // duplicate-number check, so the new value is not checked.
                    if (customerModel.LoginType == "鑫宏") customerModel.Number = "XH" + customerModel.Id;
                    else if (customerModel.LoginType == "Exteam") customerModel.Number = "BG" + customerModel.Id;
                    else if (customerModel.LoginType == "鑫成") customerModel.Number = "XC" + customerModel.Id;

                    // Replace touches every "(" in the strings, giving "(FNAME,FNUMBER)" →
                    // "(FID,FNAME,FNUMBER)" and "(@Name,@Number)" → "(@Id,@Name,@Number)". The
                    // sequence value is thus stored as FID.
                    if (customerModel.Id > 0)
                    {
                        entity.InsertField = entity.InsertField.Replace("(", "(FID,");
                        entity.InsertValue = entity.InsertValue.Replace("(", "(@Id,");
                    }

                    sql = $@"insert T_BD_CUSTOMER {entity.InsertField}
                                                                values {entity.InsertValue};";
                    logger.Info($"AddCustomer插入客户Sql=" + sql + ",参数：" + StringUtils.JsonToString(customerModel));
                    int iResult = conn.Execute(sql, customerModel);          // insert with auto property mapping
                    blnResult = iResult > 0;
                    // A zero row count returns false at once, before the coupon, attachment,
                    // renumbering, member-card and log steps run.
                    if (!blnResult) return blnResult;
                    // iResult changes meaning here from affected-row count to the new customer Id,
                    // which the renumbering SQL and the log's BillId use.
                    iResult = Convert.ToInt32(customerModel.Id);

                    #region 优惠码
                    // When the model carries a CustomerId, the coupon helper receives it along
                    // with the new Id for its newcomer-invitation handling.
                    if (customerModel.CustomerId != null)
                    {
                        CouponInfoDALHelper.NewcomerInvitation(customerModel.CustomerId.ToString(), customerModel.Id);
                    }
                    #endregion

                    #region 新增完成，附件有则再插入
                    if (!string.IsNullOrWhiteSpace(sPicUrl))
                    {
                        sql = "";
                        List<string> picList = new List<string>();
                        // A comma-separated value is split into one row per URL, e.g.
                        // "a.jpg,b.jpg" gives FileUrl0 = "a.jpg" and FileUrl1 = "b.jpg". Both
                        // INSERTs run as one batch.
                        if (sPicUrl.LastIndexOf(",") > -1)
                        {
                            picList = sPicUrl.Split(',').ToList();
                        }
                        else
                        {
                            picList.Add(sPicUrl);
                        }
                        DynamicParameters fileParams = new DynamicParameters();
                        int fileIndex = 0;
                        foreach (string sPickModel in picList)
                        {
                            sql = sql + $"insert T_BD_FILE(TABLEDATAID,FILEURL,TYPE,FORTABLE) values({customerModel.Id},@FileUrl{fileIndex},'客户附件','T_BD_CUSTOMER');";
                            fileParams.Add("FileUrl" + fileIndex, sPickModel);
                            fileIndex++;
                        }
                        int resFile = Dapper.SqlMapper.Execute(conn, sql, fileParams);
                    }
                    #endregion

                    //按公司设置客户编码规则
                    CompanyServerModel serverModel = CommonCache.GetSessionCompanyServer();
                    // When the session company name contains a given text, the number becomes the
                    // company's FCOMPANYCODE followed by the Id. This overwrites any number set
                    // above.
                    if (blnResult && serverModel.CompanyName.Contains("大猫"))
                    {
                        //客户编号=公司编码+ID
                        sql = $@"update a set a.FNUMBER = b.FCOMPANYCODE + Convert(nvarchar(20), a.FID) from T_BD_CUSTOMER a left
                                join T_BD_COMPANY b on a.FCOMPANY = b.FID   where a.FID = {iResult};";
                        // The UPDATE is sent through QueryFirstOrDefault and the returned value is
                        // discarded, so only the side effect counts.
                        Dapper.SqlMapper.QueryFirstOrDefault<int>(conn, sql, null);
                    }
                    // The list is one string and the test is a substring search, so a company name
                    // matches if it appears anywhere in the text. That includes names separated by
                    // full-width commas and names that are only part of a listed entry.
                    string arrCompanyName = "启跑线,泰祺,环贸,123集运,环贸,浚臣,艺达,蓝鲸灵，远方，大管家，豪亿,派达兴,瑞速达";
                    if (blnResult && !string.IsNullOrWhiteSpace(serverModel.CompanyName) && arrCompanyName.LastIndexOf(serverModel.CompanyName) > -1)
                    {
                        //编码=ID
                        sql = $@"update a set a.FNUMBER = Convert(nvarchar(20), a.FID) from T_BD_CUSTOMER a where a.FID = {iResult};";
                        Dapper.SqlMapper.QueryFirstOrDefault<int>(conn, sql, null);
                    }
                    string arrCompanyName2 = "正奇欧美";
                    // Same substring test against a single name; on a match the number becomes the
                    // salesperson's FCode followed by the Id via T_BD_STAFF.
                    if (blnResult && !string.IsNullOrWhiteSpace(serverModel.CompanyName) && arrCompanyName2.LastIndexOf(serverModel.CompanyName) > -1)
                    {
                        //客户编号=新增客户的业务员编号+ID
                        sql = $@"update a set a.FNUMBER =b.FCode+ Convert(nvarchar(20), a.FID) from T_BD_CUSTOMER a left join t_bd_staff b on a.FSALEERID=b.FID where a.FID = {iResult};";
                        Dapper.SqlMapper.QueryFirstOrDefault<int>(conn, sql, null);
                    }
                    #region 派发会员卡

                    // Member-card errors are caught and recorded in the log text rather than
                    // thrown. The customer insert therefore stands and the method still returns
                    // true.
                    if (blnResult)
                    {
                        string sr = "";
                        try
                        {
                            List<MemberCardInfoModel> ls;
                            // One company only hands out enabled free registration cards. All
                            // others get enabled cards with discount 100 through the _YDAPI query,
                            // which can include paid cards.
                            if (serverModel.CompanyName == "集豹")
                            {
                                //只领取启用的免费注册会员卡
                                MemberCardInfoModel sw = new MemberCardInfoModel
                                {
                                    Forfree=1,
                                    ForbidStatus = "0",
                                    CompanyId = Convert.ToInt32(customerModel.Company),
                                };
                                ls = MemberCardInfoDALHelper.QueryMemberCard(sw);
                            }
                            else
                            {
                                //派发注册体验卡(折扣为100的，收费的也包括)
                                MemberCardInfoModel sw = new MemberCardInfoModel
                                {
                                    Discount = 100,
                                    ForbidStatus = "0",
                                    CompanyId = Convert.ToInt32(customerModel.Company),
                                };
                                ls = MemberCardInfoDALHelper.QueryMemberCard_YDAPI(sw);
                            }

                            // Only the first matching card is given; the count of all matches goes
                            // into the success message.
                            if (ls != null && ls.Count > 0)
                            {
                                var memberCardInfo = ls[0];
                                //赠送会员卡给客户
                                CustomerMemberCardModel modelcm = new CustomerMemberCardModel
                                {
                                    CustomerId = customerModel.Id,
                                    MemberCardId = memberCardInfo.Id,
                                };
                                var rs = MemberCardInfoDALHelper.GiveMemberCard(modelcm);
                                if (!rs)
                                {
                                    sr = "赠送会员卡:执行赠送免费会员卡失败，返回值false";
                                }
                                else
                                {
                                    sr = "赠送会员卡：成功，客户ID：" + customerModel.Id + ",可赠送卡类型数量：" + ls.Count + "，卡片ID："
                                        + memberCardInfo.Id + "，名称：" + memberCardInfo.Name;
                                }
                            }
                            else
                            {
                                sr = "赠送会员卡:未找到符合要求的免费会员卡";
                            }

                        }
                        catch (Exception exf)
                        {
                            sr = "赠送会员卡失败," + exf.Message;
                        }

                        // The log is written on the same connection and records the creator, the
                        // new Id, the card result and the full model as JSON.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = customerModel.CreaterId,
                            BillId = iResult,
                            TableName = DBTableName.Customer,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "新增客户",
                            Contents = string.Format("增加客户{0}；赠送会员卡结果：{1}", customerModel.Name, sr),
                            JsonData = JsonConvert.SerializeObject(customerModel)
                        }, conn);
                    }
                    #endregion

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return blnResult;
        }

        /// <summary>
        /// The number is generated from the salesperson's Id, or 0 when it is null. While the old
        /// customer table already holds it, the method calls itself to generate another. Each call
        /// assigns into the same model, so the caller gets the last generated number.
        /// </summary>
        private static CustomerModel CheckCustomerNumber( CustomerModel customerModel)
        {
            customerModel.Number = CommonDALHelper.GetCustomerNumber(customerModel.SaleerId.GetValueOrDefault());
            var oldList = QueryOldCustomer(new OldCustomerModel { Number = customerModel.Number });
            if (oldList.Count > 0)//编码重复，递归
            {
                CheckCustomerNumber( customerModel);
            }
            return customerModel;
        }

        /// <summary>
        /// 新增客户，获取客户主键ID
        /// </summary>
        /// <returns></returns>
        public static long getCustomerId()
        {
            //            SQLServer2016 Sequence 创建和使用方法
            //参考地址：https://docs.microsoft.com/zh-cn/sql/relational-databases/sequence-transact-sql?view=sql-server-ver15
            //1.创建Sequence：（CACHE 50，50是指50条数据）
            //    CREATE SEQUENCE CustomerSequence START WITH 300001 INCREMENT BY 1 CACHE 50;
            //2.调用Sequence：
            //    select NEXT VALUE FOR CustomerSequence;
            long Id;
            // Each call opens its own connection and draws one value from CustomerSequence. Ids
            // therefore come from the sequence, never from the insert itself.
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                if (conn.State == ConnectionState.Closed) conn.Open();

                if (conn.State == ConnectionState.Closed)
                    conn.Open();
                string sql = string.Format(@"select NEXT VALUE FOR CustomerSequence;");
                Id = Dapper.SqlMapper.QueryFirstOrDefault<long>(conn, sql, null);
            }
            return Id;
        }

        /// <summary>
        /// 修改客户
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static bool ModifyCustomer(CustomerModel customerModel, UserSession oUserSession = null)
        {
            bool blnResult = false;
            try
            {
                logger.Info("登录授权，查询修改客户开始" + StringUtils.JsonToString(customerModel));
                // The comparison ignores case, so "Default" or "DEFAULT" is refused too, before
                // any database work.
                if (customerModel.Number != null && customerModel.Number.ToLower() == "default") {
                    throw new Exception("你没有修改该客户的权限！请联系管理员修改！");
                }
                
                // Blank Number, PicUrl and a non-positive SaleerId are normalised before
                // GetSearchFormate reads the model at 387. The Number checks below then treat a
                // blank number as absent.
                if (string.IsNullOrWhiteSpace(customerModel.Number))
                {
                    customerModel.Number = null;
                }
                //更改生成的图片路径
                string sPicUrl = "";
                if (!string.IsNullOrWhiteSpace(customerModel.PicUrl))
                {
                    sPicUrl = customerModel.PicUrl;
                    customerModel.PicUrl = null;
                }
                //业务员无效时不更新业务员
                if (customerModel.SaleerId != null && customerModel.SaleerId <= 0)
                {
                    customerModel.SaleerId = null;
                }


                string oldCustomerNumber = "";

                // For client-side edits a missing ReturnId is set to 0 rather than left null.
                if (customerModel.ReturnId == null && ((BaseModel)customerModel).FormNO == "ModifyByClient")
                {
                    customerModel.ReturnId = 0;
                }

                SearchFormateModel entity = CommonFunctionHelper.GetSearchFormate(customerModel);
                if (entity == null) throw new Exception("更新内容不能为空！");
                // Without a primary-key condition the UPDATE would have no WHERE target, so such a
                // model is refused.
                if (string.IsNullOrWhiteSpace(entity.PKField)) throw new Exception("更新时不能没有主键！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    if (!string.IsNullOrWhiteSpace(customerModel.Number))
                    {
                        customerModel.Number = customerModel.Number.Trim();
                        // FID<>@Id excludes the customer's own row, so keeping its current number
                        // is not reported as a duplicate.
                        sql = "select * from T_BD_CUSTOMER where FNUMBER=@Number AND FID<>@Id";

                        CustomerModel oldmodel = conn.QueryFirstOrDefault<CustomerModel>(sql, new { customerModel.Number, customerModel.Id });
                        if (oldmodel != null)
                        {
                            throw new Exception($"客户编码【{customerModel.Number}】重复");
                        }
                        //根据主键id 查出修改前客户编码，用于修改运单的发件人编码
                        sql = string.Format("select FNUMBER from T_BD_CUSTOMER where  FID={0}", customerModel.Id);
                        // The old number is read before the UPDATE at 410 runs; afterwards the row
                        // already holds the new value.
                        oldCustomerNumber = Dapper.SqlMapper.QueryFirstOrDefault<string>(conn, sql, null);
                    }

                    sql = string.Format(@"Update T_BD_CUSTOMER set {0}
                                                                where  {1};", entity.UpdateField, entity.PKField);
                    int res = Dapper.SqlMapper.Execute(conn, sql, customerModel);
                    string sres = "";
                    //修改客户编码后，自动更新客户对应发件人编码
                    if (!string.IsNullOrWhiteSpace(customerModel.Number) && oldCustomerNumber != customerModel.Number && oUserSession?.LoginCompany != "志通")
                    {
                        //运单表、提货单表的FMARKS都是发件人客户编码，两个表一起更新
                        sql = @"update T_SAL_WAYBILL set FMARKS=@Number where FMARKS=@OldNumber and FCUSTOMERID=@Id;
                                                        update T_SAL_DELIVERYEXPRESS set FMARKS=@Number where FMARKS=@OldNumber and FCUSTOMERID=@Id;";
                        // Only rows whose FMARKS still equals the old number and which belong to
                        // this customer are changed. A null old number is passed as "".
                        Dapper.SqlMapper.Execute(conn, sql, new { customerModel.Number, OldNumber = oldCustomerNumber ?? "", customerModel.Id });

                        sres = $",修改客户资料将编码由{oldCustomerNumber}改为了{customerModel.Number}";
                    }
                    #region 修改客户-修改附件
                    //先删除，再新增
                    if (!string.IsNullOrWhiteSpace(sPicUrl))
                    {

                        List<string> picList = new List<string>();
                        if (sPicUrl.LastIndexOf(",") > -1)
                        {
                            picList = sPicUrl.Split(',').ToList();
                        }
                        else
                        {
                            picList.Add(sPicUrl);
                        }
                        sql = "delete T_BD_FILE where TABLEDATAID=" + customerModel.Id +
                            " and FORTABLE ='T_BD_CUSTOMER' and TYPE = '客户附件';";

                        DynamicParameters fileParams = new DynamicParameters();
                        int fileIndex = 0;
                        foreach (string sPickModel in picList)
                        {
                            sql = sql + $"insert T_BD_FILE(TABLEDATAID,FILEURL,TYPE,FORTABLE) values({customerModel.Id},@FileUrl{fileIndex},'客户附件','T_BD_CUSTOMER');";
                            fileParams.Add("FileUrl" + fileIndex, sPickModel);
                            fileIndex++;
                        }
                        int resFile = Dapper.SqlMapper.Execute(conn, sql, fileParams);
                    }
                    #endregion
                    // The result reflects only the customer UPDATE; the reference and attachment
                    // statements do not affect it.
                    blnResult = res > 0;

                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = customerModel.ModifierId,
                        BillId = customerModel.Id,
                        TableName = DBTableName.Customer,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "修改客户",
                        Contents = string.Format("修改客户{0}", customerModel.Name + sres),
                        JsonData = JsonConvert.SerializeObject(customerModel)
                    }, conn);

                }
            }
            catch (Exception ex)
            {
                logger.Info("登录授权，查询修改客户报错" + StringUtils.JsonToString(ex));
                throw ex;
            }
            return blnResult;
        }


        /// <summary>
        /// 修改客户价目表
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static bool ModifyCustomerPrice(CustomerModel customerModel, UserSession oUserSession)
        {
            bool blnResult = false;
            try
            {
                // A null Number passes this check, since only "" is tested. SchemeId "0" counts as
                // missing, as in AddCustomer.
                if (customerModel == null || customerModel.Number == "" || string.IsNullOrWhiteSpace(customerModel.SchemeId) || customerModel.SchemeId == "0") throw new Exception("更新参数不对，请检查！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();

                    // Here Number carries a comma-separated list of customer Ids, e.g. "12, 15" →
                    // [12, 15]. Dapper expands IN @Ids into one parameter per element. A
                    // non-numeric entry makes Convert.ToInt64 throw before any update.
                    List<long> arrIds = customerModel.Number.Split(',').Select(s => Convert.ToInt64(s.Trim())).ToList();
                    string sql = "Update T_BD_CUSTOMER set FSchemeId=@SchemeId where FID in @Ids; ";

                    // True means at least one listed customer was updated, not all of them.
                    int res = conn.Execute(sql, new { customerModel.SchemeId, Ids = arrIds });
                    blnResult = res > 0;
                    List<string> arrCustomerId = customerModel.Number.Split(',').ToList();
                    // oUserSession is dereferenced without a null check, so callers must pass one.
                    // Only the first listed Id becomes BillId, while Contents keeps the whole
                    // list.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = oUserSession.UserId,
                        BillId = Convert.ToInt64(arrCustomerId[0]),
                        TableName = DBTableName.Customer,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "修改客户价目表",
                        Contents = string.Format("修改客户ID{0} {1}", customerModel.Number, "价目表ID" + customerModel.SchemeId),
                        JsonData = JsonConvert.SerializeObject(customerModel)
                    }, conn);

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return blnResult;
        }

        /// <summary>
        /// 导入更新客户价目表
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static bool ImportCustomerPriceByNumber(CustomerModel customerModel, UserSession oUserSession, string remark = "")
        {
            bool blnResult = false;
            try
            {
                if (customerModel == null || string.IsNullOrWhiteSpace(customerModel.Number)) throw new Exception("客户编码不能为空，请检查导入数据。");
                // The trimmed number is used for both the lookup and the UPDATE, so surrounding
                // spaces in imported data still match.
                customerModel.Number = customerModel.Number.Trim();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = $"select FID from T_BD_CUSTOMER where FNUMBER = @Number";
                    // Reading long? lets a missing customer come back as null, which is rejected
                    // below along with non-positive Ids.
                    var iId=conn.QueryFirstOrDefault<long?>(sql, new { Number = customerModel.Number });
                    if (iId==null||iId <= 0) throw new Exception($"未找到客户代码：{customerModel.Number}");
                    sql = "update T_BD_CUSTOMER set FTOTALVOLPRICE = @TotalVolPrice,\r\n" +
                        "                                                            FVOLUNITPRICE = @VolUnitPrice,\r\n" +
                        "                                                            FMGVOLUNITPRICE = @MgVolUnitPrice,\r\n" +
                        "                                                            FWEIGHTPRICE = @WeightPrice\r\n" +
                        "                                                where FNUMBER = @Number";
                    // All four price fields are written from the model, so a null value in the
                    // import sets that column to NULL rather than keeping the old price.
                    int res = conn.Execute(sql, new { customerModel.TotalVolPrice, customerModel.VolUnitPrice, customerModel.MgVolUnitPrice, customerModel.WeightPrice, customerModel.Number});
                    // A customer that existed at the lookup but updates no rows is also reported
                    // as an error, so true always means the row was changed.
                    if (res<=0) throw new Exception($"客户{customerModel.Number}更新失败，请检查数据。");
                    blnResult = true;
                    // Unlike ModifyCustomerPrice, a missing session is allowed here and logged as
                    // user 0. The remark argument is appended to the log text.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = oUserSession?.UserId??0,
                        BillId = iId ?? 0,
                        TableName = DBTableName.Customer,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "导入更新客户运价",
                        Contents = $"导入更新客户{customerModel.Number}的运价信息；{remark}",
                        JsonData = JsonConvert.SerializeObject(customerModel)
                    }, conn);

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return blnResult;
        }
    }
}
