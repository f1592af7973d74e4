/*
 * Data-access helpers for staff accounts, customer membership levels and customer password reset.
 * Each call opens its own SqlConnection from ConfigHelper.GetDBConnectionValue and runs Dapper
 * queries. The staff create and update methods turn a StaffModel into SQL fragments through
 * CommonFunctionHelper.GetSearchFormate, then write the staff row and its post and company link
 * rows in one transaction. The query methods build a WHERE clause that starts with "1=1" and add
 * conditions from the model, from keywords and from the session's companies, with SplitIdList
 * turning comma-separated ids into lists for IN clauses. ForgotPassword looks up a customer's
 * phone and passes it to Send, which calls the Alibaba Cloud SMS API through its core SDK.
 */
using Aliyun.Acs.Core;
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Core.Http;
using Aliyun.Acs.Core.Profile;
using Dapper;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 用户
    /// </summary>
    public class UserDALHelper
    {
        public static string MD5ToString {get; private set;}

        /// <summary>
        /// 新增员工
        /// </summary>
        /// <param name="staffModel"></param>
        /// <returns></returns>
        public static bool AddStaff(StaffModel staffModel)
        {
            // Stays false unless the insert returns a positive identity, and that same value gates
            // the link-table writes and the commit.
            bool blReturnValue = false;
            // Begun once the connection below is open. If any step throws before Commit,
            // SqlConnection rolls back the pending transaction when it is closed, so none of the
            // inserts persist.
            IDbTransaction transaction = null;
            try
            {
                //先检查密码是否为MD5加密后的字符串
                if (!(!string.IsNullOrWhiteSpace(staffModel.Pwd) && staffModel.Pwd.Length == 32 && staffModel.Pwd.All(Uri.IsHexDigit)))
                {
                    // Pwd must be exactly 32 hexadecimal characters in either case, such as an MD5
                    // digest. Null, whitespace, 31 or 33 characters, or any non-hex character such
                    // as 'g' rejects the call before any database work.
                    throw new Exception("登录密码格式错误");
                }

                // Trimming comes before both the duplicate-name check and the insert, so ' Li '
                // and 'Li' count as the same name.
                if (!string.IsNullOrWhiteSpace(staffModel.Name)) staffModel.Name = staffModel.Name.Trim();
                if (!string.IsNullOrWhiteSpace(staffModel.WeiXinNo)) staffModel.WeiXinNo = staffModel.WeiXinNo.Trim();
                // GetSearchFormate derives the insert column list and value list from the model. A
                // null result is treated as having nothing to insert.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<StaffModel>(staffModel);
                if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
              

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // BeginTransaction needs an open connection, and a newly created SqlConnection
                    // is always Closed, so this opens it here.
                    if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
                    transaction = sqlConnection.BeginTransaction();
                    string strSQL = "";
                    //判断名字是否已存在
                    strSQL = string.Format(@"select *  from V_BD_STAFF where  Name=@Name");
                    // Every command passes the transaction, because SqlClient refuses commands
                    // without it while the connection has a pending local transaction. Any
                    // existing staff row with exactly this name aborts the create.
                    var result = sqlConnection.Query<StaffModel>(strSQL, new { Name = staffModel.Name }, transaction).ToList();
                    if (result != null && result.Count > 0)
                    {
                        throw new Exception(string.Format("已经存在员工名字为{0}的员工，员工名字不可重复", staffModel.Name));
                    }

                    //插入T_BD_STAFF员工表
                    strSQL = string.Format(@"insert T_BD_STAFF {0}
                                                                values {1}; SELECT SCOPE_IDENTITY()", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                    // SCOPE_IDENTITY returns the identity generated by this insert in this scope.
                    // The values for the @ names in InsertValue are read from staffModel's
                    // properties.
                    int iStaffId = sqlConnection.QueryFirstOrDefault<int>(strSQL, staffModel, transaction);
                    blReturnValue = iStaffId > 0 ? true : false;

                    // If no identity came back, nothing is committed and false is returned.
                    if (blReturnValue)
                    {
                        //更新岗位信息到员工岗位关联表
                        if (staffModel.Post != null && staffModel.Post.Count > 0)
                        {
                            // Entries with a positive Id re-point an existing link row to the new
                            // staff member; the others insert a new link row. After the loop, FSEQ
                            // for this staff member is renumbered by ascending FID: link rows with
                            // FID 40, 12 and 55 get sequence numbers 2, 1 and 3.
                            foreach (var post in staffModel.Post)
                            {
                                if (post.Id > 0)
                                {
                                    sqlConnection.Execute("Update T_BD_STAFFPOST set FSTAFFID=@StaffId,FPOSTID=@PostId where FID=@Id", new { Id = post.Id, StaffId = iStaffId, PostId = post.PostId }, transaction);
                                }
                                else
                                {
                                    sqlConnection.Execute("Insert T_BD_STAFFPOST(FSTAFFID,FPOSTID) values(@StaffId,@PostId)", new { StaffId = iStaffId, PostId = post.PostId }, transaction);
                                }
                            }

                            //更新员工岗位序号
                            sqlConnection.Execute(@"update t1 set t1.FSEQ=t2.FSEQ from T_BD_STAFFPOST t1
                                                        inner join
                                                        (select FID, ROW_NUMBER() over(Order by FID  ASC) as FSEQ from T_BD_STAFFPOST where FSTAFFID =@StaffId
                                                        ) t2 on t1.FID = t2.FID", new { StaffId = iStaffId }, transaction);


                        }



                        //员工所属公司处理
                        List<string> ncompany = new List<string>(staffModel.NCompany.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries));
                        // NCompany is a comma-separated id list and empty entries are dropped, so
                        // '3,,5,' yields ['3','5']. Split never returns null, so only the count
                        // matters here.
                        if (ncompany != null && ncompany.Count > 0)
                        {
                            List<StaffCompanyModel> companylist = new List<StaffCompanyModel>();
                            foreach (string item in ncompany)
                            {
                                // Convert.ToInt32 throws on text such as 'abc' and on values
                                // beyond Int32, and that aborts the whole create. Ids of 0 or
                                // below are skipped.
                                if (Convert.ToInt32(item) > 0)
                                {
                                    StaffCompanyModel staffCompanyModel = new StaffCompanyModel
                                    {
                                        StaffId = iStaffId,
                                        CompanyId = Convert.ToInt32(item)
                                    };
                                    companylist.Add(staffCompanyModel);
                                }

                            }

                            if (companylist != null && companylist.Count > 0)
                            {
                                // One insert runs per collected entry and nothing collapses
                                // repeats, so '3,3' inserts the same staff–company pair twice.
                                foreach (StaffCompanyModel staffCompanyModel in companylist)
                                {
                                    sqlConnection.Execute("Insert T_BD_STAFFCOMPANY(FSTAFFID,FCOMPANYID) values(@StaffId,@CompanyId)", new { StaffId = staffCompanyModel.StaffId, CompanyId = staffCompanyModel.CompanyId }, transaction);
                                }
                            }
                        }




                        // The commit runs only on the success path, after the staff row, the post
                        // links and the company links are all written, so they persist together or
                        // not at all.
                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // Validation messages and database errors both reach the caller as exceptions.
                // False is returned only when the insert yields no identity.
                throw ex;
            }

            return blReturnValue;
        }

        /// <summary>
        /// 查询会员等级
        /// </summary>
        /// <param name="CustomerId"></param>
        /// <returns></returns>
        public static CustomerModel QueryMembership(long CustomerId)
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A zero id is rejected before any query runs. Dapper opens and closes the
                    // still-closed connection by itself for the query below.
                    if(CustomerId == 0)
                    {
                        throw new Exception("请传入有效的会员ID");
                    }


                    // The first OUTER APPLY picks the highest enabled level whose threshold
                    // FAMOUNT the customer's spend FCOSTAMOUNT reaches. It only considers levels
                    // whose FCOMPANYIDS list contains the customer's company, and padding both
                    // sides with commas stops '1' from matching inside '11'. The second APPLY
                    // picks the smallest enabled threshold above the current one, or -1 through
                    // ISNULL when none exists. With thresholds 0, 500 and 2000 and a spend of 800,
                    // the current level is 500 and the next is 2000.
                    string strSQL = string.Format(@"
                      select  d.FNAME AS LevelName,c.FCUSTOMERID as CustomerId
                        ,c.FCOSTAMOUNT AS CostAmount,ISNULL(nextLevel.FAMOUNT, -1) AS NextLevelAmount,d.FSMALLCARDIMAGE as MemberImage,d.FDISCOUNT as  MemberDiscount,d.FAMOUNT As CurrentLevelAmount 
                        from V_BD_Customer a left join T_BD_Company b on a.Company=b.FId
                        left join T_BD_CUSTOMER_CARD c on a.Id = c.FCUSTOMERID
                        --获取用户的会员等级
                                            OUTER APPLY (
                                                     SELECT TOP 1 *
                                                     FROM T_BD_MEMBERCARDINFO d
                                                     WHERE c.FCOSTAMOUNT IS NOT NULL
                                                     AND c.FCOSTAMOUNT >= d.FAMOUNT
                                                     AND (',' + d.FCOMPANYIDS + ',' LIKE '%,' + CAST(a.Company AS VARCHAR) + ',%')
                                                     AND FFORBIDSTATUS !=1
                                                     ORDER BY d.FAMOUNT DESC
                                                    ) d 
                                -- 获取用户下一等级的消费金额，用于绘制进度条
                                             OUTER APPLY (
                                                SELECT TOP 1 FAMOUNT
                                                FROM T_BD_MEMBERCARDINFO d2
                                                WHERE  c.FCOSTAMOUNT IS NOT NULL
                                                AND d.FAMOUNT < d2.FAMOUNT
                                                    AND (',' + d2.FCOMPANYIDS + ',' LIKE '%,' + CAST(a.Company AS VARCHAR) + ',%')
                                                AND FFORBIDSTATUS !=1
                                                ORDER BY d2.FAMOUNT ASC
                                            ) nextLevel
                        where a.Id={0}", CustomerId);
                    // The customer id is formatted into the SQL text, so no parameter object is
                    // passed. A customer without a card row still returns a row, with nulls in the
                    // card-based columns.
                    CustomerModel customerModel = sqlConnection.QueryFirstOrDefault<CustomerModel>(strSQL);

                    // A null CustomerId means the left join found no card row. Both APPLY blocks
                    // then find nothing, so LevelName stays null, NextLevelAmount is -1 and the
                    // discount is set to 100.
                    if (customerModel.CustomerId == null)
                    {
                        customerModel.MemberDiscount = 100;
                    }

                    return customerModel;
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// 限定员工修改字段，离职，账号锁定标志，锁定人，锁定时间，离职人，离职时间，登录次数
        /// </summary>
        /// <param name="staffModel"></param>
        /// <returns></returns>
        public static bool ModifyStaffForLogin(StaffModel staffModel)
        {
            bool blReturnValue = false;
            try
            {
                // Trimming mutates the caller's model before the fragments are built, so the
                // trimmed name is the value bound at execution.
                if (!string.IsNullOrWhiteSpace(staffModel.Name)) staffModel.Name = staffModel.Name.Trim();
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<StaffModel>(staffModel);
                if (searchFormateModel == null) throw new Exception("更新内容不能为空！");
                // Both the SET list and the key predicate come from GetSearchFormate. An empty
                // PKField is refused, so this update never runs without a WHERE condition.
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) throw new Exception("更新时不能没有主键！");

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSQL = string.Format(@"Update T_BD_STAFF set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    // No transaction is used, and the model supplies the values for the @ names in
                    // the generated fragments. True means at least one row changed.
                    int iResult = sqlConnection.Execute(strSQL, staffModel);
                    blReturnValue = iResult > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return blReturnValue;
        }

        /// <summary>
        /// 根据员工编码，密码查询员工基本信息
        /// </summary>
        /// <param name="staffModel"></param>
        /// <returns></returns>
        public static StaffModel QueryStaffForLogin(StaffModel staffModel)
        {
            // The query result replaces this object, so the caller gets null, not an empty model,
            // when no row matches.
            StaffModel arryReturnValue = new StaffModel();
            try
            {
                // QueryField carries the predicates built from the model's filled fields. It is
                // appended after the leading 'and 1=1', which keeps the string valid when
                // QueryField is empty.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<StaffModel>(staffModel);
                string strCondition = " and 1=1 ";
                if (!string.IsNullOrEmpty(searchFormateModel.QueryField))
                {
                    strCondition += string.Format(" and {0}", searchFormateModel.QueryField);
                }

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The first matching row from the login view is returned. There is no ORDER
                    // BY, so a filter that matches several rows returns whichever one the server
                    // yields first.
                    string strSQL = string.Format(@"select Id,Name,Pwd,WeiXinNo,Tel,LastLoginDate,IsLock,ErrorCount,NCompany,PostName,CompanyName,Country,Stock
                                                                from V_BD_STAFFLOGIN   
                                                                where 1=1   {0};", strCondition);
                    arryReturnValue = sqlConnection.Query<StaffModel>(strSQL, staffModel).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return arryReturnValue;
        }

        /// <summary>
        /// 验证公司月费
        /// </summary>
        /// <param name="oUserSession"></param>
        /// <returns></returns>
        public static int CheckCompanyPay(UserSession oUserSession)
        {
            // 365 is returned when no renewal row exists for this database name.
            int Days = 365;
            try
            {
                string connectString = ConfigurationManager.AppSettings["ConnectString"];
                // The database name is the text between 'Initial Catalog=' and ';User Id=' in the
                // ConnectString app setting, matched without regard to case. It is read from a
                // different setting than the connection used below. If the keys are not in that
                // order the match fails and the lookup uses an empty name.
                string dbName = Regex.Match(connectString, "Initial Catalog=(.*?);User Id=", RegexOptions.IgnoreCase).Groups[1].Value.Trim();
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The renewal table is read from the DATACENTER database through a three-part
                    // name, on the server of the configured connection.
                    string strSQL = @"SELECT FRENEWALDATE FROM DATACENTER.dbo.T_BD_COMPANYRENEWAL WHERE FDBNAME = @DBName;";
                    DateTime date = sqlConnection.Query<DateTime>(strSQL, new { DBName = dbName }).FirstOrDefault();
                    // FirstOrDefault on DateTime yields DateTime.MinValue when no row exists, and
                    // that value is treated as no record.
                    if (date != default(DateTime))
                    {
                        DateTime renewalDate = date;
                        DateTime nowDate = DateTime.Now;
                        var timeSpan = renewalDate - nowDate;
                        // A renewal time at or before now returns -1. Otherwise the whole days
                        // remaining are returned, truncated: 3.9 days left gives 3 and 0.5 days
                        // gives 0, so 0 still means not yet expired.
                        if (timeSpan.TotalDays <= 0)
                        {
                            Days = -1;
                        }
                        else
                        {
                            Days = (int)timeSpan.TotalDays;
                        }
                    }

                }

            }
            catch (Exception ex) { throw ex; }
            return Days;
        }


        /// <summary>
        /// 修改员工
        /// </summary>
        /// <param name="staffModel"></param>
        /// <returns></returns>
        public static bool ModifyStaff(StaffModel staffModel)
        {
            IDbTransaction transaction = null;
            bool blReturnValue = false;
            try
            {
                // The caller's password value is discarded before the SQL fragments are built.
                // Password changes go through ModifyStaffPassword.
                staffModel.Pwd = null;
                if (!string.IsNullOrWhiteSpace(staffModel.Name)) staffModel.Name = staffModel.Name.Trim();
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<StaffModel>(staffModel);
                if (searchFormateModel == null) throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(searchFormateModel.PKField)) throw new Exception("更新时不能没有主键！");

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
                    // The same open-then-begin order as AddStaff applies, and every command below
                    // passes this transaction.
                    transaction = sqlConnection.BeginTransaction();

                    string strSQL = "";
                    //判断名字是否已存在
                    strSQL = string.Format(@"select *  from V_BD_STAFF where  Name=@Name and Id <>@Id");
                    // The staff member's own row is excluded by Id, so keeping an unchanged name
                    // passes while taking another staff member's name fails.
                    var result = sqlConnection.Query<StaffModel>(strSQL, new { Name = staffModel.Name, Id = staffModel.Id }, transaction).ToList();
                    if (result != null && result.Count > 0)
                    {
                        throw new Exception(string.Format("已经存在员工名字为{0}的员工，员工名字不可重复", staffModel.Name));
                    }

                    //更新T_BD_STAFF员工表
                    strSQL = string.Format(@"Update T_BD_STAFF set {0}
                                                                where  {1};", searchFormateModel.UpdateField, searchFormateModel.PKField);
                    // Execute returns the affected row count, not an id. Any positive count
                    // continues with the link updates.
                    int iStaffId = sqlConnection.Execute(strSQL, staffModel, transaction);
                    blReturnValue = iStaffId > 0 ? true : false;

                    if (blReturnValue)
                    {
                        //更新岗位信息到员工岗位关联表
                        if (staffModel.Post != null && staffModel.Post.Count > 0)
                        {//步骤：移除不在新增集合的岗位，新增岗位;
                            // Post sync: Dapper expands the list into the NOT IN list and deletes
                            // links whose post was not requested. The remaining post ids are then
                            // read back and only missing ones are inserted. With stored 1, 2, 3
                            // and requested 2, 4, the code deletes 1 and 3, keeps 2 and inserts 4.
                            // Post.Id values play no part here, unlike in AddStaff.
                            sqlConnection.Execute("delete T_BD_STAFFPOST where FSTAFFID=@StaffId and FPOSTID not in @PostId;", new { StaffId = staffModel.Id, PostId = staffModel.Post.Select(i => i.PostId).ToList() }, transaction);

                            List<long> dbPostId = sqlConnection.Query<long>("select FPOSTID from T_BD_STAFFPOST where FSTAFFID=@StaffId;", new { StaffId = staffModel.Id }, transaction).ToList();
                            List<long> insetPostId = staffModel.Post.Select(i => i.PostId.GetValueOrDefault()).ToList();
                            // Except is set-based, so it also removes repeats: a post requested
                            // twice is inserted once.
                            List<long> differentValue = insetPostId.Except(dbPostId).ToList();

                            // After the inserts, FSEQ for this staff member is renumbered 1..n by
                            // ascending FID, the same as in AddStaff.
                            foreach (long item in differentValue)
                            {
                                sqlConnection.Execute("Insert T_BD_STAFFPOST(FSTAFFID,FPOSTID) values(@StaffId,@PostId)", new { StaffId = staffModel.Id, PostId = item }, transaction);
                            }


                            //更新员工岗位序号
                            sqlConnection.Execute(@"update t1 set t1.FSEQ=t2.FSEQ from T_BD_STAFFPOST t1
                                                        inner join
                                                        (select FID, ROW_NUMBER() over(Order by FID  ASC) as FSEQ from T_BD_STAFFPOST where FSTAFFID =@StaffId
                                                        ) t2 on t1.FID = t2.FID", new { StaffId = staffModel.Id }, transaction);


                        }

                        // Company links are touched only when NCompany is given. A null or
                        // whitespace value leaves the existing links as they are.
                        if (!string.IsNullOrWhiteSpace(staffModel.NCompany))
                        {
                            //员工所属公司处理
                            List<string> ncompany = new List<string>(staffModel.NCompany.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries));
                            if (ncompany != null && ncompany.Count > 0)
                            {
                                // Only CompanyId of these entries is read below, and the link rows
                                // are keyed by staffModel.Id.
                                List<StaffCompanyModel> companylist = new List<StaffCompanyModel>();
                                foreach (string item in ncompany)
                                {
                                    // Same parsing rule as AddStaff: non-numeric or overflowing
                                    // entries throw, and ids of 0 or below are skipped.
                                    if (Convert.ToInt32(item) > 0)
                                    {
                                        StaffCompanyModel staffCompanyModel = new StaffCompanyModel
                                        {
                                            StaffId = iStaffId,
                                            CompanyId = Convert.ToInt32(item)
                                        };
                                        companylist.Add(staffCompanyModel);
                                    }

                                }

                                if (companylist != null && companylist.Count > 0)
                                {
                                    // Same delete-then-insert sync as for posts. Stored 3, 5 with
                                    // NCompany '5,7' deletes 3, keeps 5 and inserts 7. Repeated
                                    // ids are inserted once because of Except.
                                    sqlConnection.Execute("delete T_BD_STAFFCOMPANY where FSTAFFID=@StaffId and FCOMPANYID not in @CompanyId;", new { StaffId = staffModel.Id, CompanyId = companylist.Select(i => i.CompanyId).ToList() }, transaction);
                                    List<long> dbCompanyId = sqlConnection.Query<long>("select FCOMPANYID from T_BD_STAFFCOMPANY where FSTAFFID=@StaffId;", new { StaffId = staffModel.Id }, transaction).ToList();
                                    List<long> insetCompanyId = companylist.Select(i => i.CompanyId.GetValueOrDefault()).ToList();
                                    List<long> differentValue = insetCompanyId.Except(dbCompanyId).ToList();
                                    foreach (long item in differentValue)
                                    {
                                        sqlConnection.Execute("Insert T_BD_STAFFCOMPANY(FSTAFFID,FCOMPANYID) values(@StaffId,@CompanyId)", new { StaffId = staffModel.Id, CompanyId = item }, transaction);
                                    }
                                }
                            }
                        }

                        //插入图片并保存到附件表
                        List<object> newList = new List<object>();
                        // Driver images are replaced as a whole. All Driver-type file rows for
                        // this staff member are deleted, then one row per image is inserted, and
                        // Dapper runs the insert once per element of newList.
                        if (staffModel.DriverImages != null && staffModel.DriverImages.Count > 0)
                        {
                            newList = new List<object>();
                            foreach (DriverImage item in staffModel.DriverImages)
                            {
                                var newAnnex = new { DriverId = staffModel.Id, ImageUri = item.ImageUri, Type = "Driver", FORTABLE = "T_BD_STAFF" };
                                newList.Add(newAnnex);
                            }

                            strSQL = string.Format($"delete T_BD_FILE where TABLEDATAID=@Number and FORTABLE ='T_BD_STAFF' and TYPE = 'Driver'  ;");
                            sqlConnection.Execute(strSQL, new { Number = staffModel.Id }, transaction);

                            strSQL = string.Format("insert T_BD_FILE(TABLEDATAID,FILEURL,TYPE,FORTABLE) values(@DriverId,@ImageUri,@TYPE,@FORTABLE);");
                            int iResultValue = sqlConnection.Execute(strSQL, newList, transaction);
                        }
                        else
                        {
                            //是否包含文件删除
                            string strDelete = string.Format($"delete T_BD_FILE where TABLEDATAID=@Number and FORTABLE ='T_BD_STAFF' and TYPE = 'Driver'  ;");
                            // With a null or empty image list, every existing Driver file row for
                            // this staff member is removed.
                            sqlConnection.Execute(strDelete, new { Number = staffModel.Id }, transaction);
                        }
                        // This single commit covers the staff update, the post and company sync
                        // and the file rows.
                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex) { throw ex; }
            return blReturnValue;
        }

        /// <summary>
        /// 修改员工登录密码
        /// </summary>
        /// <param name="staffModel"></param>
        /// <returns></returns>
        public static bool ModifyStaffPassword(StaffModel staffModel)
        {
            // The Id must be positive. A null model or a null Id is rejected before the password
            // check.
            if (staffModel == null || staffModel.Id == null || staffModel.Id <= 0)
            {
                throw new Exception("员工Id不能为空");
            }
            //先检查密码是否为MD5加密后的字符串
            if (!(!string.IsNullOrWhiteSpace(staffModel.Pwd) && staffModel.Pwd.Length == 32 && staffModel.Pwd.All(Uri.IsHexDigit)))
            {
                // The same 32-hex-character rule as AddStaff applies.
                throw new Exception("密码必须经过MD5加密后提交");
            }

            using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // No transaction is used. The update takes ModifierId from the model and the
                // modify time from the server clock.
                var iResultValue = sqlConnection.Execute(@"update T_BD_STAFF
                      set FPWD=@Pwd, FMODIFIERID=@ModifierId, FMODIFYDATE=getdate()
                      where FID=@Id", staffModel);
                if (!(iResultValue > 0))
                {
                    // Zero affected rows means no staff row has that Id, and this is reported as
                    // an exception rather than false.
                    throw new Exception("员工不存在或登录密码修改失败");
                }

                // The password update has already taken effect when the log is written, so a
                // logging failure raises an exception without undoing the change.
                CommonDALHelper.WriteOperateLog(new OperationLogModel
                {
                    UserId = staffModel.ModifierId,
                    BillId = staffModel.Id,
                    TableName = DBTableName.Staff,
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = "修改员工登录密码",
                    Contents = $"修改员工{staffModel.Id}的登录密码",
                    JsonData = null
                }, sqlConnection, null);
                // On every path that returns, true is returned; all failures throw.
                return true;
            }

        }

        /// <summary>
        /// 根据员工编码查询员工信息
        /// </summary>
        /// <param name="staffModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<StaffModel> QueryStaffInfo(StaffModel staffModel, UserSession userSession = null)
        {
            List<StaffModel> arryReturnValue = new List<StaffModel>();
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<StaffModel>(staffModel);
                    string strCondition = " and 1=1 ";
                    // A filled primary key takes priority, applying only Id=@Id and ignoring
                    // QueryField. Otherwise the model's QueryField predicates are applied.
                    if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                    {
                        strCondition += string.Format(" and Id=@Id");
                    }
                    else if (!string.IsNullOrEmpty(searchFormateModel.QueryField))
                    {
                        strCondition += string.Format(" and {0}", searchFormateModel.QueryField);
                    }
                    // The parameters are built from the model so that the @ names in the
                    // conditions resolve to its properties. Session ids are added beside them.
                    DynamicParameters parameters = new DynamicParameters(staffModel);
                    if (userSession != null)
                    {
                        // This keeps staff linked to any of the session's companies. SplitIdList
                        // turns '3, 5,' into ['3','5'] for Dapper's IN expansion, and an empty
                        // AllCompany gives an empty list that matches no staff.
                        strCondition += " and  a.Id in (select FSTAFFID from T_BD_STAFFCOMPANY where FCOMPANYID  in @SessionCompanyIds) ";
                        parameters.Add("SessionCompanyIds", SplitIdList(userSession.AllCompany));
                    }
                    if (!string.IsNullOrWhiteSpace(staffModel.Keywords))
                    {
                        // The keyword is wrapped for LIKE, so 'Li' becomes '%Li%'.
                        // GetKeywordsSearchCondition appends its predicate to strCondition through
                        // the ref parameter.
                        staffModel.Keywords = string.Format("%{0}%", staffModel.Keywords);
                        string strKeywordsSearch = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryStaff, ref strCondition);

                    }

                    string strSQL = "";

                    // For two specific LoginCompany values, the query also joins T_BD_STAFF to
                    // return FMefaultCarId as MefaultCarId. The other columns match the else
                    // branch.
                    if (userSession != null && (userSession.LoginCompany == "ENT" || userSession.LoginCompany == "鑫宏"))
                    {
                        strSQL = string.Format(@"select Code,Id,Name,Remarks,ErrorCount,b.FMefaultCarId as MefaultCarId,Tel,IsLock,WeiXinNo,LastLoginDate,LoginType,NCompany,CompanyName,Stock
                                                                ,Address,Region,Age,ComplaintMatters,ErrorMatters
                                                                ,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,Country
                                                                ,StaffPostId as Id,PostId,Seq,PostNumber,PostName 
                                                               ,(select FImage  from T_BD_Staff b where b.FID=a.ID) Image
                                                                from V_BD_STAFF a   
                                                                Left join T_BD_STAFF b on a.Id = b.FID
                                                                where 1=1 {0} order by Name", strCondition);


                    }
                    else
                    {
                        strSQL = string.Format(@"select Code,Id,Name,Remarks,ErrorCount,Tel,IsLock,WeiXinNo,LastLoginDate,LoginType,NCompany,CompanyName,Stock
                                                                ,Address,Region,Age,ComplaintMatters,ErrorMatters
                                                                ,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,Country
                                                                ,StaffPostId as Id,PostId,Seq,PostNumber,PostName
                                                               ,(select FImage  from T_BD_Staff b where b.FID=a.ID) Image
                                                                from V_BD_STAFF a   
                                                                where 1=1 {0} order by Name", strCondition);


                    }

                    // Multi-mapping with splitOn "Id" starts StaffPostModel at the second Id
                    // column, which is StaffPostId aliased to Id, so each row yields a staff
                    // member plus one post. Rows with the same staff Id merge into one entry:
                    // three rows for staff 7 with posts A, B and C give one StaffModel whose Post
                    // list is [A,B,C]. A null post adds nothing.
                    sqlConnection.Query<StaffModel, StaffPostModel, StaffModel>(strSQL,
                         (staff, staffpost) =>
                         {
                             // The lookup searches staff already collected by Id, so rows for one
                             // staff member need not be adjacent in the result.
                             StaffModel returnValue = arryReturnValue.Find(i => i.Id == staff.Id);
                             if (returnValue == null)
                             {
                                 staff.Post = new List<StaffPostModel>();
                                 if (staffpost != null) staff.Post.Add(staffpost);
                                 arryReturnValue.Add(staff);
                                 return staff;
                             }
                             else
                             {
                                 if (returnValue.Post == null)
                                 {
                                     returnValue.Post = new List<StaffPostModel>();
                                 }

                                 if (staffpost != null) returnValue.Post.Add(staffpost);
                                 return returnValue;
                             }
                         }, parameters, null, true, "Id");

                    // Driver images are loaded only for a primary-key lookup. They are attached to
                    // the first entry, which is the staff member matched by Id=@Id.
                    if (arryReturnValue != null && arryReturnValue.Count > 0 && !string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                    {
                        strSQL = string.Format(@"select TABLEDATAID as DriverId,FILEURL as ImageUri,TYPE AnnexTypeNumber,TYPE Type  from T_BD_FILE  
                                             where TABLEDATAID=@Id and FORTABLE ='T_BD_STAFF' and TYPE='Driver' ;");
                        arryReturnValue[0].DriverImages = sqlConnection.Query<DriverImage>(strSQL, new { Id = staffModel.Id }).ToList();
                    }
                }
            }
            catch (Exception ex) { throw ex; }
            return arryReturnValue;
        }

        /// <summary>
        /// 查询员工基本信息列表
        /// </summary>
        /// <param name="staffModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<StaffModel> QueryStaffList(StaffModel staffModel, UserSession userSession = null)
        {
            List<StaffModel> arryReturnValue = new List<StaffModel>();
            try
            {
                string strEname = "";
                if (!string.IsNullOrWhiteSpace(staffModel.CompanyName))
                {
                    strEname = staffModel.CompanyName;
                    // CompanyName is copied to strEname and set to null on the caller's own object
                    // before the search fragments are built.
                    staffModel.CompanyName = null;
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<StaffModel>(staffModel);
                    string strCondition = " and 1=1 ";
                    // As in QueryStaffInfo, a primary key wins over the QueryField predicates.
                    if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                    {
                        strCondition += string.Format(" and Id=@Id");
                    }
                    else if (!string.IsNullOrEmpty(searchFormateModel.QueryField))
                    {
                        strCondition += string.Format(" and {0}", searchFormateModel.QueryField);
                    }

                    if (!string.IsNullOrWhiteSpace(staffModel.Keywords))
                    {
                        staffModel.Keywords = string.Format("%{0}%", staffModel.Keywords);
                        string strKeywordsSearch = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryStaff, ref strCondition);
                    }

                    DynamicParameters parameters = new DynamicParameters(staffModel);
                    // For one specific LoginCompany value, NCompany must equal the whole
                    // AllCompany string: '3,5' matches only staff whose NCompany is exactly '3,5'.
                    // Other sessions go through the link table with the split id list.
                    if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                    {
                        if (userSession.LoginCompany == "艾文娜")
                        {
                            strCondition += " and  NCompany = @SessionCompany  ";
                            parameters.Add("SessionCompany", userSession.AllCompany);
                        }
                        else
                        {
                            strCondition += " and  Id in (select FSTAFFID from T_BD_STAFFCOMPANY  where FCOMPANYID in @SessionCompanyIds)  ";
                            parameters.Add("SessionCompanyIds", SplitIdList(userSession.AllCompany));
                        }
                    }

                    // This applies to any post name other than the compared one, including null.
                    // The added condition keeps staff linked to a company the session user is also
                    // linked to, and not linked to any company outside that set. A user in
                    // companies 3 and 5 sees staff in 3 only, but not staff in 3 and 9.
                    if (userSession != null && userSession.PostName != "管理员")
                    {
                        strCondition += " and  Id in (select FSTAFFID from T_BD_STAFFCOMPANY  where FCOMPANYID in " +
                            " (select FCOMPANYID from T_BD_STAFFCOMPANY where FSTAFFID = @SessionUserId)" +
                            "  and Id not in(select FSTAFFID from T_BD_STAFFCOMPANY  where FCOMPANYID not in " +
                            "  (select FCOMPANYID from T_BD_STAFFCOMPANY where FSTAFFID = @SessionUserId)) ) ";
                        parameters.Add("SessionUserId", userSession.UserId);
                    }

                    string strSQL = string.Format(@"select Id,Name,Remarks,ErrorCount,Tel,IsLock,WeiXinNo,LastLoginDate,LoginType,CompanyName,NCompany
                                                                ,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate
                                                                ,PostId,Seq,PostNumber,PostName,Code ,Country,Stock
                                                                ,Address,Region,Age,ComplaintMatters,ErrorMatters
                                                                from V_BD_STAFF
                                                                where 1=1 {0}", strCondition);

                    // A plain mapping with no merging, so each view row becomes its own
                    // StaffModel.
                    arryReturnValue = sqlConnection.Query<StaffModel>(strSQL, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return arryReturnValue;
        }

        /// <summary>
        /// 查询当前公司的员工列表，供自动完成仿FORM松耦合用
        /// </summary>
        /// <param name="staffModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<ConditonModel> QueryStaffList_Conditon(StaffModel staffModel, UserSession userSession = null)
        {
            List<ConditonModel> arryReturnValue = new List<ConditonModel>();
            try
            {
                string strEname = "";
                if (!string.IsNullOrWhiteSpace(staffModel.CompanyName))
                {
                    strEname = staffModel.CompanyName;
                    // Same as QueryStaffList: the caller's CompanyName is cleared and kept in
                    // strEname.
                    staffModel.CompanyName = null;
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Only PostNumber filters this query. The other model fields and the session
                    // are not used in the SQL.
                    string strCondition = "";

                    if (!string.IsNullOrEmpty(staffModel.PostNumber))
                    {
                        strCondition += string.Format(" and c.fnumber =@PostNumber");
                    }

                    // Only staff with FForbidStatus 0 are listed. The left join to posts gives one
                    // row per post, so a staff member with two posts appears twice when no
                    // PostNumber is given.
                    string strSQL = string.Format(@"select a.FId as Id,a.FName as Name
                                                                from  T_BD_STAFF a left join T_BD_STAFFPOST b on a.FID=b.FSTAFFID  left join T_BD_SUPPORTINFO c on b.FPOSTID=c.fid 
                                                                where a.FForbidStatus=0  {0}", strCondition);

                    arryReturnValue = sqlConnection.Query<ConditonModel>(strSQL, staffModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return arryReturnValue;
        }

        /// <summary>
        /// 员工审核，反审核
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenStaff(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool blReturnValue = false;
            try
            {
                // An empty id list is rejected before any SQL, and Dapper expands IdCollection
                // into the IN list.
                if (forbiddenModel == null || forbiddenModel.IdCollection.Count == 0) throw new Exception("Id不允许为空！");

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //更新禁止过滤状态
                    string strSQL = string.Format(@"Update T_BD_STAFF set FFORBIDSTATUS=@ForbidStatus
                                                                ,FISLOCK=@ForbidStatus
                                                                ,FFORBIDDERID=@ForbidderId,FFORBIDDATE=getdate()
                                                                ,FMODIFIERID=@ForbidderId,FMODIFYDATE=getdate()
                                                                where  FID in @Ids;");
                    // The same status value is written to both FFORBIDSTATUS and FISLOCK. The
                    // session user is recorded as both forbidder and modifier.
                    int iResultValue = sqlConnection.Execute(strSQL, new { ForbidderId = userSession.UserId, ForbidStatus = forbiddenModel.Status, Ids = forbiddenModel.IdCollection });

                    // True if any listed row changed: three ids of which two exist still give
                    // true.
                    blReturnValue = iResultValue > 0 ? true : false;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return blReturnValue;
        }

        /// <summary>
        /// Finds staff by exact name and pairs each with the company whose id text equals the whole
        /// NCompany string. A staff member in '3,5' therefore matches no company and keeps null
        /// company fields. When the first row lacks a domain and its post is the salesperson post,
        /// a fallback company fills in DomainName and Website.
        /// </summary>
        public static List<StaffCompanyInfoModel> QueryStaffCompany(StaffCompanyInfoModel staffCompanyInfo, UserSession userSession = null)
        {
            List<StaffCompanyInfoModel> arryReturnValue = new List<StaffCompanyInfoModel>();
            try
            {
                if (staffCompanyInfo == null || string.IsNullOrWhiteSpace(staffCompanyInfo.SalerName))
                {
                    throw new Exception("请传入员工名字");
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strCondition = string.Format(" and a.Name=@SalerName");
                    string strSQL = string.Format(@"select a.Id as SalerId, a.Name as SalerName,PostName,Code ,b.Website,b.Id as Id,b.DomainName,a.NCompany
                                                                from V_BD_STAFF a left join V_BD_Company b on Convert(nvarchar,b.Id)=a.NCompany
                                                                where 1=1 {0}", strCondition);

                    arryReturnValue = sqlConnection.Query<StaffCompanyInfoModel>(strSQL, staffCompanyInfo).ToList();


                    //如果未获取到网址信息，且岗位是销售员，则获取总公司的网址信息
                    if (arryReturnValue.Count > 0 && string.IsNullOrWhiteSpace(arryReturnValue[0].DomainName) && !string.IsNullOrWhiteSpace(arryReturnValue[0].PostName) && arryReturnValue[0].PostName == "销售员")
                    {
                        // The fallback is the cached head company, unless NCompany is non-empty
                        // and does not list it. In that case the first listed id is used: head 1
                        // with NCompany '4,6' picks 4, while '4,1' keeps 1.
                        Int64 CompanyId = CommonCache.GetHeadCompanyId();
                        //获取总公司ID, 如果都是分公司，则获取第一个
                        if (!string.IsNullOrWhiteSpace(arryReturnValue[0].NCompany))
                        {
                            string[] array = arryReturnValue[0].NCompany.Split(',');
                            if (array.Count() > 0 && !array.Contains(CompanyId.ToString()))
                            {
                                CompanyId = Convert.ToInt64(array[0]);
                            }
                        }

                        // DomainName and Website are copied onto the first result only.
                        V_CompanyInfoModel headCompany = CommonCache.GetCompanyInfo(CompanyId.ToString());
                        if (headCompany != null)
                        {
                            arryReturnValue[0].DomainName = headCompany.DomainName;
                            arryReturnValue[0].Website = headCompany.Website;
                        }
                    }


                }
            }
            catch (Exception ex) { throw ex; }
            return arryReturnValue;
        }


        /// <summary>
        /// 根据员工名称 查询企业配置的网址信息列表
        /// </summary>
        /// <param name="staffCompanyInfo"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<StaffCompanyInfoModel> QueryStaffCompanyList(StaffCompanyInfoModel staffCompanyInfo, UserSession userSession = null)
        {
            List<StaffCompanyInfoModel> arryReturnValue = new List<StaffCompanyInfoModel>();
            try
            {
                if (staffCompanyInfo == null || string.IsNullOrWhiteSpace(staffCompanyInfo.SalerName))
                {
                    throw new Exception("请传入员工名字");
                }

                // The staff member is resolved by name through QueryStaffInfo with no session, and
                // the first match's Id and NCompany drive the query below.
                List<StaffModel> arrNACompanyID = QueryStaffInfo(new StaffModel() { Name = staffCompanyInfo.SalerName }, null);
                if (arrNACompanyID.Count > 0)
                {
                    using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        string strCondition = " and b.Id=@QueryStaffId ";
                        // The join pairs each company whose id text is in the staff member's split
                        // NCompany list with staff rows, and the WHERE keeps only this staff
                        // member. The result is one row per listed company: NCompany '3,5' yields
                        // rows for companies 3 and 5, and an empty NCompany yields none.
                        string strSQL = string.Format(@"
                    select b.Id as SalerId, b.Name as SalerName,PostName,Code ,a.Website,a.Id as Id,a.DomainName,b.NCompany,a.CompanyName FROM V_BD_Company a 
                    left join V_BD_STAFF b on Convert(nvarchar,a.Id) in @QueryCompanyIds
                    where 1=1 {0}", strCondition);

                        DynamicParameters parameters = new DynamicParameters(staffCompanyInfo);
                        parameters.Add("QueryStaffId", arrNACompanyID[0].Id);
                        parameters.Add("QueryCompanyIds", SplitIdList(arrNACompanyID[0].NCompany));
                        arryReturnValue = sqlConnection.Query<StaffCompanyInfoModel>(strSQL, parameters).ToList();
                    }
                }

            }
            catch (Exception ex) { throw ex; }
            return arryReturnValue;
        }

        /// <summary>
        /// Turns '3, 5,,7 ' into ['3','5','7'], and null or whitespace into an empty list. The
        /// values stay strings and are not checked as numbers.
        /// </summary>
        private static List<string> SplitIdList(string ids)
        {
            if (string.IsNullOrWhiteSpace(ids)) return new List<string>();
            return ids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim())
                .Where(s => s.Length > 0)
                .ToList();
        }

        /// <summary>
        /// 获取会话中指定账套ID及子账套信息
        /// </summary>
        /// <param name="oUserSession"></param>
        public static void GetAllCompanyId(ref UserSession oUserSession)
        {
            //获取主账套信息
            V_CompanyInfoModel companyModel = CommonCache.GetCompanyInfo("艾文娜");
            // The main company is read from the cache by a fixed key. When it is missing, the
            // session is left unchanged.
            if (companyModel != null)
            {

                // Only three specific LoginCompany values are adjusted; every other session is
                // left as is.
                if (oUserSession.LoginCompany == "集豹" || oUserSession.LoginCompany == "正奇" || oUserSession.LoginCompany == "艾文娜" )
                {
                    if (!string.IsNullOrWhiteSpace(oUserSession.AllCompany))
                    {
                        //如果不是只属于主账套的人
                        if (oUserSession.AllCompany != companyModel.Id.ToString())
                        {  //将公司表达式中的主账套删除
                            // Removes the first occurrence of the main company id, so with main id
                            // 1, '1,4,6' becomes '4,6'. The break is required because changing a
                            // List while a foreach enumerates it makes the next step throw.
                            List<string> StrList = oUserSession.AllCompany.Split(',').ToList();
                            foreach (string s in StrList)
                            {
                                if (s == companyModel.Id.ToString())
                                {
                                    StrList.Remove(s);
                                    break;
                                }
                            }
                            oUserSession.AllCompany = string.Join(",", StrList.ToArray());
                        }
                        else if (oUserSession.AllCompany == companyModel.Id.ToString())
                        {
                            // A session whose only company is the main company keeps AllCompany,
                            // and its LoginCompany becomes that company's ShortName.
                            oUserSession.LoginCompany = companyModel.ShortName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 忘记密码
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static string ForgotPassword(CustomerModel customerModel)
        {
            string connString = "";
            using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string strSQL1 = string.Format(@"select FTEL TEL from T_BD_CUSTOMER where FNumber=@Number ");
                // The customer is looked up by FNumber. "-1" means no such customer and "-2" means
                // no phone is stored.
                var staffTel = sqlConnection.QueryFirstOrDefault<CustomerModel>(strSQL1, new { Number = customerModel.Number });
                if(staffTel == null)
                {
                    return "-1";//证明该客户在系统内不存在
                }
                if(string.IsNullOrWhiteSpace(staffTel.Tel))
                {
                    return "-2";//证明该客户没有预留手机号
                }
                // Otherwise the string returned by Send is passed back: the SMS response body, or
                // the exception text on failure.
                connString = Send("", staffTel.Tel, "");
            }
                return connString;
        }
        /// <summary>
        /// 提交密码
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static int UpdatePWD(CustomerModel customerModel)
        {
            using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string UpdateSQL = string.Format(@"update T_BD_CUSTOMER set fpwd=@Pwd where FNumber=@Number ");
                // Returns the number of customer rows updated, 0 when no FNumber matches. The
                // password is written as given, with no format check, unlike the staff methods.
                return sqlConnection.Execute(UpdateSQL, new { Pwd = customerModel.Pwd, Number = customerModel.Number });
            }
        }

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="orderIDs"></param>
        /// <returns></returns>
        public static string Send(string orderIDs,string phone,string productName)
        {
            // <accessKeyId>替换为您的AccessKey Id；
            // <accessSecret>替换为您的AccessKey Secret；
            IClientProfile profile = DefaultProfile.GetProfile("ap-northeast-1", "<accessKeyId>", "<accessSecret>");
            // The client is built from a profile with a region and an access key pair, and sends
            // the request below.
            DefaultAcsClient client = new DefaultAcsClient(profile);
            // 创建API请求并设置参数。更多信息请参见OpenAPI参考连接：https://next.api.aliyun.com/api/Dysmsapi/2017-05-25/SendSmsUsMessage?sdkStyle=old&RegionId=ap-southeast-1
            var request = new CommonRequest();
            // The request targets the SendSms action of API version 2017-05-25 on
            // dysmsapi.aliyuncs.com. The phone is passed as PhoneNumbers, with a fixed sign name,
            // template code and template parameters.
            request.Method = MethodType.POST;
            request.Domain = "dysmsapi.aliyuncs.com";
            request.Version = "2017-05-25";
            request.Action = "SendSms";
            request.AddQueryParameters("PhoneNumbers", phone);
            request.AddQueryParameters("SignName", "阿里云测试专用");
            request.AddQueryParameters("TemplateCode", "SMS_20933****");
            request.AddQueryParameters("TemplateParam", "{\"code\":\"1111\"}");
            try
            {
                // The response body is returned as text. ServerException and ClientException
                // become their ToString text, so the caller receives a string either way and must
                // tell success from failure by its content. Other exception types propagate.
                var response = client.GetCommonResponse(request);
                return response.Data;
            }
            catch (ServerException e)
            {
                return e.ToString();
            }
            catch (ClientException e)
            {
                return e.ToString();
            }
        }
    }
}
