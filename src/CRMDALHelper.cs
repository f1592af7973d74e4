/*
 * Static data-access methods for a CRM workflow on SQL Server through Dapper, covering potential
 * customers in T_BD_POTENTIALLIST, service records in T_BD_SERVICELIST, and dated follow-up rows
 * in T_BD_POTENTIALSTATUS that both share. Status rows for a potential are found by FPOTENTIALID,
 * while rows written for a service carry FSERVICEID and set FPOTENTIALID to 0. Every method opens
 * its own connection from ConfigHelper.GetDBConnectionValue and disposes it before returning, so
 * no connection or transaction spans two calls. A potential starts as ToBeSubmitted.
 * UpdatePotentialInfoStatus writes the status the caller supplies unless the stored one is
 * Approved, and ToExaminePotentialInfo accepts only ToBeReviewed records, turning each one in a
 * single transaction into a customer, a service record and copied status rows. Methods with an out
 * msg report failure through their return value, and the rest rethrow exceptions to the caller.
 */
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using System.Data;
using System.Data.SqlClient;
using System;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Holds only static methods and a static logger, so it keeps no per-instance state and callers
    /// never need to construct it.
    /// </summary>
    public class CRMDALHelper
    {
        /// <summary>
        /// Shared by every method; successes, failures and caught exceptions are all written at
        /// Info level with the input model serialized by JsonToString, so the log holds the full
        /// input of each call.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// 添加潜在客户
        /// </summary>
        /// <param name="potentialModel"></param>
        /// <param name="userSession"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool AddPotentialInfo(PotentialModel potentialModel, UserSession userSession, out string msg)
        {
            // Normalizes the model, rejects a duplicate through IsHave, then inserts the row and
            // reads back its new identity. An exception anywhere, including from a null
            // userSession, is caught, and false is returned with the error text appended to msg.
            try
            {
                if (potentialModel == null)
                {
                    msg = "Please pass in Potential data";
                    return false;
                }
                // A blank appointment is turned into null, so the column is written as NULL rather
                // than as an empty or whitespace string.
                if (string.IsNullOrWhiteSpace(potentialModel.Appoinment))
                {
                    potentialModel.Appoinment = null;
                }

                // A new record with no status starts as ToBeSubmitted. UpdatePotentialInfoStatus
                // and ToExaminePotentialInfo later move it through the review states.
                if (string.IsNullOrWhiteSpace(potentialModel.ExamineStatus))
                {
                    potentialModel.ExamineStatus = PotentialExamineStatus.ToBeSubmitted;
                
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // On insert the model normally has no Id, so IsHave compares it against every
                    // stored row that has the same CustomerName and Marks.
                    if (IsHave(potentialModel, oDapper))
                    {
                        msg = "Do not add the same data";
                        return false;
                    }

                    potentialModel.CreaterId = userSession.UserId;
                    // GetSearchFormate supplies the column list and the matching parameter list.
                    // Because the same model is passed to Dapper as the parameter object, every
                    // parameter named in InsertValue must be a property of potentialModel.
                    SearchFormateModel sfm = CommonFunctionHelper.GetSearchFormate(potentialModel);
                    // The batch inserts the row and then selects SCOPE_IDENTITY(), the identity
                    // generated in this scope. QueryFirstOrDefault<int> reads that value as the
                    // new FID, and a positive number means the insert happened.
                    string insertSql = string.Format("insert T_BD_POTENTIALLIST {0} Values {1}; SELECT SCOPE_IDENTITY()"
                        , sfm.InsertField, sfm.InsertValue);

                    int result = oDapper.QueryFirstOrDefault<int>(insertSql, potentialModel);
                    if (result > 0)
                    {
                        msg = "Data added successfully";
                        logger.Info("添加成功，参数：" + potentialModel.JsonToString());
                    }
                    else
                    {
                        msg = "Failed to add data";
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Info("添加PotentialInfo失败，参数：" + potentialModel.JsonToString() + "错误：" + ex.Message);
                msg = "Failed to add data." + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 判断潜在客户是否已存在
        /// </summary>
        /// <param name="potentialModel"></param>
        /// <param name="oDapper"></param>
        /// <returns></returns>
        private static bool IsHave(PotentialModel potentialModel, SqlConnection oDapper)
        {
            // A row counts as a duplicate only when both the customer name and the marks match
            // exactly. Under SQL equality a NULL never matches, so a record whose Marks is null is
            // never reported as a duplicate.
            string filterSql = @"select FID Id,FCUSTOMERNAME CustomerName,FMARKS Marks from T_BD_POTENTIALLIST 
                            where FCUSTOMERNAME=@CustomerName AND FMARKS=@Marks";
            // When the model has an Id, that row is excluded so that saving a record does not
            // collide with itself. For example, Id 42 with unchanged name and marks only searches
            // rows other than 42.
            if (potentialModel.Id != null && potentialModel.Id >0)
            {
                filterSql += " and FID <>@Id"; 
            }
            // Only existence matters here: the first matching row, if there is one, decides the
            // result.
            var entity = oDapper.Query<PotentialModel>(filterSql, potentialModel).FirstOrDefault();
            if (entity == null) return false;
            return true;
        }


        /// <summary>
        /// 查询潜在客户
        /// </summary>
        /// <param name="potentialModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<PotentialModel> QueryPotentialInfo(PotentialModel potentialModel, UserSession userSession)
        {
            // " 1=1 " is always true, so each optional filter below can be appended in the same
            // way, starting with " and ".
            string filterSql = " 1=1 ";
            DynamicParameters parameters = new DynamicParameters();
            // BegEndDate is expected in the form "start - end" with a space-hyphen-space
            // separator. The first part binds to @BegDate and the second to @EndDate.
            if (!string.IsNullOrWhiteSpace(potentialModel.BegEndDate))
            {
                var times = potentialModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                // DATEDIFF(dd, ...) counts calendar-day boundaries. The first test keeps rows
                // created on or after the start day, and the second keeps rows created on or
                // before the end day. A row created late on the end day gives a difference of 0
                // and is still included.
                filterSql += " and DATEDIFF(dd,t1.FCreateDate,@BegDate)<=0 and DATEDIFF(dd,t1.FCreateDate,@EndDate)>=0 ";
                parameters.Add("BegDate", times[0]);
                parameters.Add("EndDate", times[1]);
            }
            if (!string.IsNullOrWhiteSpace(potentialModel.Keywords))
            {
                // Wraps the term in % wildcards for a contains-match on customer name or marks, so
                // "ABC" becomes "%ABC%". The wrapped value is written back into the caller's
                // model.
                potentialModel.Keywords = string.Format("%{0}%", potentialModel.Keywords);
                filterSql += " and (t1.FCUSTOMERNAME like @Keywords or t1.FMARKS like @Keywords )";
                parameters.Add("Keywords", potentialModel.Keywords);
            }
            if (potentialModel!=null&&!string.IsNullOrWhiteSpace(potentialModel.ExamineStatus))
            {
                // ExamineStatus may hold several comma-separated values. The split array is bound
                // to @ExamineStatusList, which Dapper expands into an IN list, so "A,B" becomes
                // two bound parameters inside the parentheses.
                filterSql += " and t1.FExamineStatus in @ExamineStatusList";
                parameters.Add("ExamineStatusList", potentialModel.ExamineStatus.Split(','));
                // The status is cleared on the caller's model once it has been turned into the
                // list parameter.
                potentialModel.ExamineStatus = null;
            }
            // Only a positive caller id filters the results; zero or a negative value returns rows
            // for every caller.
            if (potentialModel.CallerId > 0)
            {
                filterSql += string.Format(" and t1.FCallerId={0}", potentialModel.CallerId);
            }
            using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Each potential is joined with its transport name, its caller name and one status
                // row. Subquery t4 picks the highest FId per FPOTENTIALID, so StatusRemark and
                // StatusDate come from the most recently inserted status row, which is not
                // necessarily the one with the latest StatusDate. Convert style 20 renders dates
                // as yyyy-mm-dd hh:mi:ss text, and the newest potentials come first by FID.
                string sqlText = string.Format(@"select t1.FID as Id, t1.FCUSTOMERNAME as CustomerName,t1.FTel as Tel,
                    isnull(t1.FIsYunDa,0) as IsYunDa,t1.FCompanyName as CompanyName,t1.FREMARK as Remark, 
                    t1.FCREATERID as CreaterId,t2.FNAME TransportName,t2.FENAME TransportEName,t1.FTransportId TransportId,
                    t1.FMARKS Marks,t1.FGoodsName GoodsName,t1.FCallerId CallerId,t3.FNAME CallerName,
                    t1.FESTVOLUME ESTVolume,t1.FAddress Address,Convert(nvarchar,t1.FCreateDate,20) AS CreateDate,
                    Convert(nvarchar,t1.FAPPOINMENT,20) AS Appoinment,FIC IC,FSSM SSM,FTERM Term,FEXCHANGESERVICE ExchangeService,
                    t5.FREMARK as StatusRemark,Convert(nvarchar,t5.FStatusDate,20) AS StatusDate,FSHIPPINGSERVICE ShippingService,
                    FExamineStatus ExamineStatus
                    from T_BD_POTENTIALLIST t1 
                    left join T_BD_SUPPORTINFO t2 on t2.FId=t1.FTRANSPORTID 
                    left join T_BD_STAFF t3 on t3.FId=t1.FCallerId 
                     left join (select MAX(FId) Fid, FPOTENTIALID from  T_BD_POTENTIALSTATUS group by FPOTENTIALID )t4 on t4.FPOTENTIALID=t1.FId
					 left join T_BD_POTENTIALSTATUS t5 on t5.FID=t4.Fid
                    where  {0} order by t1.FID desc ", filterSql);
                // The DynamicParameters built above are bound instead of the model, so only the
                // filters that were actually added have parameters.
                return oDapper.Query<PotentialModel>(sqlText, parameters).ToList();
            }
        }

        /// <summary>
        /// 查询潜在客户详细信息
        /// </summary>
        /// <param name="PotentialId"></param>
        /// <returns></returns>
        public static PotentialModel QueryPotentialInfodetails(long PotentialId)
        {
            // Loads one potential by Id and attaches its status history. It returns null when no
            // row has that Id, and in that case the second query is skipped.
            using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string sqlText = string.Format(@"select t1.FID as Id, t1.FCUSTOMERNAME as CustomerName,t1.FTel as Tel,
                    isnull(t1.FIsYunDa,0) as IsYunDa,t1.FCompanyName as CompanyName,t1.FREMARK as Remark, 
                    t1.FCREATERID as CreaterId,t2.FNAME TransportName,t1.FTransportId TransportId,
                    t1.FMARKS Marks,t1.FGoodsName GoodsName,t1.FCallerId CallerId,t3.FNAME CallerName,
                    t1.FESTVOLUME ESTVolume,t1.FAddress Address,Convert(nvarchar,t1.FCreateDate,20) AS CreateDate,
                    Convert(nvarchar,t1.FAPPOINMENT,20) AS Appoinment,FIC IC,FSSM SSM,FTERM Term,
                    FSHIPPINGSERVICE ShippingService,FEXCHANGESERVICE ExchangeService,FExamineStatus ExamineStatus
                    from T_BD_POTENTIALLIST t1 
                    left join T_BD_SUPPORTINFO t2 on t2.FId=t1.FTRANSPORTID 
                    left join T_BD_STAFF t3 on t3.FId=t1.FCallerId 
                   
                    where t1.FId=@Id order by t1.FID desc");

                var robj = oDapper.QueryFirstOrDefault<PotentialModel>(sqlText, new { Id = PotentialId });
                if (robj != null)
                {
                    // Status rows are fetched by FPotentialId and ordered by status date, newest
                    // first. The list query, by contrast, picks its single status row by highest
                    // FId.
                    sqlText = string.Format(@"select t1.FId Id, FPotentialId PotentialId,t1.FREMARK as Remark,Convert(nvarchar,t1.FSTATUSDATE,20) AS StatusDate
                                    ,Convert(nvarchar,t1.FCreateDate,20) AS CreateDate from T_BD_POTENTIALSTATUS t1 where FPotentialId=@PotentialId
                                    order by t1.FSTATUSDATE desc ");
                    var dateStatusCollection = oDapper.Query<DateStatusModel>(sqlText, new { PotentialId = PotentialId }).ToList();
                    // When the potential has no status rows, dateStatusCollection is left at the
                    // model's own default rather than set to an empty list.
                    if (dateStatusCollection != null && dateStatusCollection.Count > 0)
                    {
                        robj.dateStatusCollection = dateStatusCollection;
                    }
                }
               
                return robj;
            }
        }


        /// <summary>
        /// 编辑潜在客户基础
        /// </summary>
        /// <param name="potentialModel"></param>
        /// <param name="userSession"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool UpDatePotentialInfo(PotentialModel potentialModel, UserSession userSession, out string msg)
        {
            // Follows the same flow as AddPotentialInfo but issues an UPDATE keyed by the
            // primary-key clause from GetSearchFormate. Zero affected rows returns false, and a
            // caught exception returns a fixed message without the error text.
            try
            {
                if (potentialModel == null)
                {
                    msg = "Please pass in Potential data";
                    return false;
                }
                if (string.IsNullOrWhiteSpace(potentialModel.Appoinment))
                {
                    potentialModel.Appoinment = null;
                }

                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Since potentialModel.Id is set on update, IsHave excludes this row and
                    // rejects only a change that would duplicate another record's name and marks.
                    if (IsHave(potentialModel, oDapper))
                    {
                        msg = "Do not add the same data";
                        return false;
                    }

                    potentialModel.ModifierID = userSession.UserId;
                    SearchFormateModel sfm = CommonFunctionHelper.GetSearchFormate(potentialModel);
                    // GetSearchFormate must produce both a SET list and a key clause. If either is
                    // missing, the method throws, and the catch below turns that into a false
                    // result.
                    if (sfm == null) throw new Exception("更新内容不能为空！");
                    if (string.IsNullOrWhiteSpace(sfm.PKField)) throw new Exception("更新时不能没有主键！");

                    // UpdateField and PKField are spliced into the statement, and their parameters
                    // are bound from potentialModel, including the ModifierID set just above.
                    string sql = String.Format("update T_BD_POTENTIALLIST set {0} where {1}", sfm.UpdateField, sfm.PKField);
                    int result = oDapper.Execute(sql, potentialModel);
                   
                    if (result > 0)
                    {
                        msg = "Data updated successfully";
                        logger.Info("修改成功，参数：" + potentialModel.JsonToString());
                    }
                    else
                    {
                        logger.Info("修改失败，参数：" + potentialModel.JsonToString());
                        msg = "Data update failed";
                        return false;
                    }
                    
                    return true;
                   
                }
            }
            catch (Exception ex)
            {
                logger.Info("修改PotentialInfo失败，参数：" + potentialModel.JsonToString() + "错误：" + ex.Message);
                msg = "Data update failed.The server is abnormal. Please contact the administrator。";
                return false;
            }
        }


        /// <summary>
        /// 删除潜在客户基础信息
        /// </summary>
        /// <param name="us"></param>
        /// <param name="potentialModel"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool DeletePotentialInfo(UserSession us, PotentialModel potentialModel, out string msg)
        {
            try
            {
                // Only the Id is needed. A null or non-positive id is refused before any
                // connection is opened.
                if (potentialModel.Id == null || potentialModel.Id <= 0)
                {
                    msg = "Failed to delete.Id must be passed in";
                    return false;
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Deletes the potential and its status rows in one batch. Execute returns the
                    // affected-row total across both statements, so row is positive whenever
                    // either statement removed something.
                    string sqlText = string.Format(@"delete T_BD_POTENTIALLIST where FId=@Id;delete T_BD_POTENTIALSTATUS where FPotentialId=@Id ");

                    int row = oDapper.Execute(sqlText, potentialModel);
                    if (row > 0)
                    {
                        msg = "Delete succeeded";
                        logger.Info("删除成功，参数：" + potentialModel.JsonToString() + "操作人：" + us.JsonToString());
                        return true;
                    }
                    else
                    {
                        logger.Info("删除失败，参数：" + potentialModel.JsonToString() + "操作人：" + us.JsonToString());
                        msg = "Deletion failed, server error, please contact the administrator";
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                msg = "Deletion failed, server error, please contact the administrator";
                logger.Info("删除PotentialInfo失败，参数：" + potentialModel.JsonToString() + "操作人：" + us.JsonToString() + "错误：" + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// 修改潜在客户状态记录
        /// </summary>
        /// <param name="potentialModel"></param>
        /// <param name="userSession"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool UpdatePotentialDetails(PotentialModel potentialModel, UserSession userSession, out string msg)
        {
            // Replaces a potential's status history with the submitted collection inside one
            // transaction: stored rows missing from the collection are deleted, rows with an Id
            // are updated, and rows without one are inserted. If an exception occurs before
            // Commit, the uncommitted transaction is rolled back when the connection is disposed,
            // and false is returned with the error text.
            try
            {
                IDbTransaction trans = null;
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A new SqlConnection starts closed, and it must be open before
                    // BeginTransaction can be called.
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    trans = oDapper.BeginTransaction();
                    if (potentialModel.Id == null || potentialModel.Id <= 0)
                    {
                        msg = "Failed to delete.Potential Id must be passed in";
                        return false;
                    }

                    string sqlText = "";
                    if (potentialModel.dateStatusCollection.Count > 0)
                    {
                        // Collects the ids of rows that already exist. Rows with a null or zero Id
                        // are new and are left out of this list.
                        var ids = potentialModel.dateStatusCollection.Where(i => i.Id > 0).Select(i => i.Id.Value).ToList();
                        

                        // Removes every stored status row of this potential whose FId is not in
                        // the list. For example, stored ids 5, 6 and 7 with submitted ids 5 and 7
                        // plus one new row delete row 6. If every submitted row is new, Dapper
                        // expands the empty list to a set that matches nothing, so NOT IN is true
                        // for all rows and every existing row is deleted.
                        sqlText = string.Format("delete T_BD_POTENTIALSTATUS where FPOTENTIALID=@Id and FId not in @Ids");
                        oDapper.Execute(sqlText, new { Id = potentialModel.Id, Ids = ids }, trans);
                        foreach (var item in potentialModel.dateStatusCollection)
                        {
                            // Each row is tied to the potential and stamped with the current user
                            // before it is bound as the parameter object.
                            item.PotentialId = potentialModel.Id;
                            item.CreaterId = userSession.UserId;
                            if (item.Id > 0)
                            {
                                // The update changes a row only if it belongs to this potential,
                                // because both FPOTENTIALID and FId must match.
                                sqlText = string.Format(@"update T_BD_POTENTIALSTATUS  set FREMARK=@Remark,FSTATUSDATE=@StatusDate 
                                                    where FPOTENTIALID=@PotentialId and FId=@Id; ");
                                int row = oDapper.QueryFirstOrDefault<int>(sqlText, item, trans);
                            }
                            else
                            {
                                // New rows are linked only to the potential, with FSERVICEID 0,
                                // and take the server time as their creation date.
                                sqlText = string.Format(@"insert T_BD_POTENTIALSTATUS (FPOTENTIALID,FSERVICEID,FREMARK,FSTATUSDATE,FCREATERID,FCREATEDATE) 
                                                    Values (@PotentialId,0,@Remark,@StatusDate,@CreaterId,getdate()); ");
                                int row = oDapper.QueryFirstOrDefault<int>(sqlText, item, trans);
                            }
                        }
                    }
                    else
                    {
                        // An empty collection clears the potential's entire status history.
                        sqlText = string.Format("delete T_BD_POTENTIALSTATUS where FPOTENTIALID=@Id");
                        var count=oDapper.Execute(sqlText, potentialModel, trans);
                    }
                    // Commit runs only after all the deletes, updates and inserts above have
                    // succeeded.
                    trans.Commit();
                    msg = "Update date status succeeded";
                    return true;
                   
                }
            }
            catch (Exception ex)
            {
                
                msg = "Update date status failed," + ex.Message;
                return false;
            }
        }


        /// <summary>
        /// 修改潜在客户信息审核状态
        /// </summary>
        /// <param name="potentialModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool UpdatePotentialInfoStatus(PotentialModel potentialModel, UserSession userSession)
        {
            bool bo = false;
            // Requires a model with a positive Id and throws before opening a connection if it is
            // missing.
            if (potentialModel == null || potentialModel.Id == null || potentialModel.Id <= 0)
            {
                throw new Exception(string.Format("Please pass in potential information！"));
            }
          
            try
            {
                potentialModel.ModifierID = userSession.UserId;
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sqlText = "";
                    // isnull maps a NULL stored status to an empty string. If no row has that Id,
                    // QueryFirstOrDefault returns null, the update below changes nothing, and
                    // false is returned.
                    sqlText = string.Format("select isnull(FEXAMINESTATUS,'') ExamineStatus from T_BD_POTENTIALLIST where FID =@Id;");
                    string examineStatus = oDapper.QueryFirstOrDefault<string>(sqlText, new { Id = potentialModel.Id });
                    // Once a record is stored as Approved, its status is frozen, and this method
                    // throws instead of updating.
                    if (examineStatus==PotentialExamineStatus.Approved)
                    {
                        throw new Exception("Approved potential Info cannot be modified");
                    }
                    // A blank requested status is written as an empty string, not as NULL.
                    if (string.IsNullOrWhiteSpace(potentialModel.ExamineStatus))
                    {
                        potentialModel.ExamineStatus = "";
                    }
                    sqlText = string.Format(@"update  T_BD_POTENTIALLIST set FEXAMINESTATUS=@ExamineStatus ,FMODIFIERID=@ModifierID
                                                ,FMODIFYDATE=getdate()
                                                where FID =@Id; ");

                    // Writes the requested status, the modifier and the server time. The result is
                    // true only when a row was changed.
                    int result = oDapper.Execute(sqlText, potentialModel);
                    if (result > 0)
                    {
                        bo = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including the Approved refusal, reach the caller.
                throw ex;
            }
            return bo;
        }

        /// <summary>
        /// 潜在客户信息通过审核节点完成
        /// </summary>
        /// <param name="potentialModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool ToExaminePotentialInfo(PotentialModel potentialModel, UserSession userSession)
        {
            bool bo = false;
            // Creates, in one transaction, a customer whose company and currency come from the
            // caller's staff record, plus a service record copying the potential's fields, copies
            // of its status rows, and the potential's new status. After the commit, it assigns a
            // generated customer number and the company's default scheme on a separate connection.
            // A missing model or Id is rejected before any database work.
            if (potentialModel == null || potentialModel.Id==null || potentialModel.Id <= 0)
            {
                throw new Exception(string.Format("Please pass in potential information！"));
            }
           
            try
            {
                IDbTransaction trans = null;
                // ModifierID is read by the final UPDATE, which is bound from this same model.
                potentialModel.ModifierID = userSession.UserId;
                CustomerModel customerModel = new CustomerModel();
                //潜在客户对应的客服对象
                ServiceModel serviceModel=null;
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    trans = oDapper.BeginTransaction();
                   
                    string sqlText = "";
                   
                    // Reads the stored potential inside the transaction. isnull turns missing
                    // service flags into 0 and a missing status into an empty string, so the check
                    // below always compares text.
                    sqlText = string.Format(@"select t1.FID as Id, t1.FCUSTOMERNAME as CustomerName,t1.FTel as Tel,
                    isnull(t1.FIsYunDa,0) as IsYunDa,t1.FCompanyName as CompanyName,t1.FREMARK as Remark, 
                    t1.FCREATERID as CreaterId,t1.FTransportId TransportId,t3.FNAME CallerName,
                    t1.FMARKS Marks,t1.FGoodsName GoodsName,t1.FCallerId CallerId,
                    t1.FESTVOLUME ESTVolume,t1.FAddress Address,Convert(nvarchar,t1.FCreateDate,20) AS CreateDate,
                    Convert(nvarchar,t1.FAPPOINMENT,20) AS Appoinment,FIC IC,FSSM SSM,FTERM Term,
                    isnull(FSHIPPINGSERVICE,0) ShippingService,isnull(FEXCHANGESERVICE,0) ExchangeService,isnull(FExamineStatus,'') ExamineStatus
                    from T_BD_POTENTIALLIST t1 
                    --left join T_BD_SUPPORTINFO t2 on t2.FId=t1.FTRANSPORTID 
                    left join T_BD_STAFF t3 on t3.FId=t1.FCallerId 
                    where t1.FId=@Id order by t1.FID ");
                    var model = oDapper.QueryFirstOrDefault<PotentialModel>(sqlText, new { Id = potentialModel.Id }, trans);
                    if (model==null)
                    {
                        throw new Exception("Potential Info not found");
                    }
                    // Only ToBeReviewed records may pass. Any other stored status, including an
                    // empty one, throws, and the transaction is never committed.
                    if (model.ExamineStatus!=PotentialExamineStatus.ToBeReviewed)
                    {
                        throw new Exception("Only To Be Reviewed potential Info can to bo Reviewed!");
                    }
                    //新建客服数据
                    serviceModel = new ServiceModel()
                    {
                        CustomerName = model.CustomerName,
                        Tel = model.Tel,
                        CompanyName = model.CompanyName,
                        IsYunDa = model.IsYunDa,
                        Remark = model.Remark,
                        Marks = model.Marks,
                        CreaterId = userSession.UserId,
                        TransportId = model.TransportId,
                        GoodsName = model.GoodsName,
                        CallerId = model.CallerId,
                        ESTVolume = model.ESTVolume,
                        Address = model.Address,
                        Appoinment = model.Appoinment,
                        Term = model.Term,
                        ShippingService=model.ShippingService,
                        ExchangeService=model.ExchangeService,
                    };
                    // The FNCOMPANY column of the caller's staff row may list several company ids
                    // separated by commas.
                    sqlText = string.Format("select FNCOMPANY from T_BD_STAFF where FId =@Id");
                    string FNCOMPANY = oDapper.QueryFirstOrDefault<string>(sqlText, new { Id = model.CallerId }, trans);
                    string companyId = "";
                    ///赋值客户对象
                    V_CompanyInfoModel companyInfo = new V_CompanyInfoModel();
                    if (!string.IsNullOrWhiteSpace(FNCOMPANY))
                    {
                        // Only the first listed company is used, so "12,15" gives "12". Its cached
                        // company info supplies the new customer's currency.
                        companyId = FNCOMPANY.Split(',')[0];
                        companyInfo = CommonCache.GetCompanyInfo(companyId);
                    }
                    else
                    {
                        // A caller with no company cannot produce a customer, so the whole review
                        // is aborted.
                        throw new Exception(string.Format("Caller {0} did not select a company", model.CallerName));
                    }
                    customerModel = new CustomerModel()
                    {
                        Name = model.CustomerName,
                        Pwd = EncryDecryHelper.MD5ToString("888888"),
                        Consignees = model.CustomerName,
                        Tel = model.Tel,
                        Address = model.Address,
                        Company = companyId,
                        SaleerId = model.CallerId,
                        CurrencyId = companyInfo.CurrencyId,
                        Number = model.CustomerName,
                        公司营业执照 = string.IsNullOrWhiteSpace(model.SSM) ? null : model.SSM,
                        身份证号 = string.IsNullOrWhiteSpace(model.IC) ? null : model.IC,
                        CreaterId = userSession.UserId,
                    };
                    //如果有客户单号判断是否重复
                    if (!string.IsNullOrWhiteSpace(customerModel.Number))
                    {
                        // Number was set to the customer name, so this check rejects the review
                        // when T_BD_CUSTOMER already has a row with that FNAME.
                        string cusSql = "select FID Id,FNAME Name from T_BD_CUSTOMER where FNAME=@Name ";
                        var cus = oDapper.QueryFirstOrDefault<CustomerModel>(cusSql, new { Name = customerModel.Number }, trans);
                        if (cus != null)
                        {
                            throw new Exception(string.Format("Customer name [{0}] is duplicate", customerModel.Number));
                        }
                    }
                    //新建客户数据
                    SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(customerModel);
                    // Inserts the customer and reads its new FID from SCOPE_IDENTITY(). That id
                    // becomes the CustomerId of the service record inserted next.
                    sqlText = string.Format("insert T_BD_CUSTOMER {0} Values {1}; SELECT SCOPE_IDENTITY()"
                        , searchFormateModel.InsertField, searchFormateModel.InsertValue);
                    customerModel.Id = oDapper.QueryFirstOrDefault<int>(sqlText, customerModel, trans);
                    serviceModel.CustomerId = customerModel.Id;

                    SearchFormateModel sfm = CommonFunctionHelper.GetSearchFormate(serviceModel);
                    // Inserts the service record for the new customer. resultInt holds the new
                    // service FID, which is used to relink the copied status rows.
                    sqlText = string.Format("insert T_BD_SERVICELIST {0} Values {1}; SELECT SCOPE_IDENTITY()"
                        , sfm.InsertField, sfm.InsertValue);
                    int resultInt = oDapper.QueryFirstOrDefault<int>(sqlText, serviceModel, trans);
                    if (serviceModel != null)
                    {
                        //复制潜在客客户状态记录
                        sqlText = string.Format(@"select @ServiceId ServiceId ,t1.FREMARK as Remark,Convert(nvarchar,t1.FSTATUSDATE,20) AS StatusDate,@UserId CreaterId
                                    ,Convert(nvarchar,t1.FCreateDate,20) AS CreateDate,'0' as DateType from T_BD_POTENTIALSTATUS t1 where FPotentialId=@PotentialId");
                        var statusList = oDapper.Query<DateStatusModel>(sqlText, new { PotentialId = potentialModel.Id, ServiceId = resultInt, UserId = userSession.UserId }, trans).ToList();
                        if (statusList!=null&& statusList.Count>0)
                        {
                            // Given a list, Dapper's Execute runs this insert once per element.
                            // Each copy becomes a service status row with FPOTENTIALID 0, while
                            // the original rows stay linked to the potential.
                            sqlText = string.Format("insert T_BD_POTENTIALSTATUS (FPOTENTIALID,FSERVICEID,FREMARK,FSTATUSDATE,FCREATERID,FCREATEDATE,FDateType) \r\n                                                    Values (0,@ServiceId,@Remark,@StatusDate,@CreaterId,getdate(),'0'); "); 
                            int rows = oDapper.Execute(sqlText, statusList, trans); 
                        }

                    }
                    //修改潜在客户为已通过审核状态
                    sqlText = string.Format(@"update  T_BD_POTENTIALLIST set FEXAMINESTATUS=@ExamineStatus ,FMODIFIERID=@ModifierID
                                                ,FMODIFYDATE=getdate()
                                                where FID =@Id; ");

                    // The status written here is the ExamineStatus the caller supplied, bound from
                    // potentialModel together with ModifierID.
                    int result = oDapper.Execute(sqlText, potentialModel, trans);
                    if (result > 0)
                    {
                        // Commit happens only if the status update changed a row. Otherwise the
                        // transaction ends uncommitted and is rolled back when the connection is
                        // disposed, which undoes the customer, the service record and the copied
                        // status rows.
                        trans.Commit();
                        bo = true;
                    }
                   
                }
                //生成客户编号并设置默认方案
                var supportInfo = CommonDALHelper.QuerySupportInfo(
               new SupportInfoModel { CompanyId = customerModel.Company, IsDefault = "是" }, null).FirstOrDefault();
                // The default support scheme of the customer's company is looked up after the
                // transaction's connection has closed. A failure from this point on is thrown to
                // the caller, while the rows committed above remain.
                if (supportInfo != null)
                {
                    using (SqlConnection oDapperSql = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // GetCustomerNumber receives the caller id stored as SaleerId. Its result
                        // replaces the customer name that was used as Number at insert time.
                        customerModel.Number = CommonDALHelper.GetCustomerNumber(Convert.ToInt64(customerModel.SaleerId));
                        customerModel.SchemeId = supportInfo.Id?.ToString();
                        // Updates only the customer row created above, keyed by the identity read
                        // back from its insert.
                        var sqlSql = String.Format("update a set a.FNUMBER = @Number,FSchemeId=@SchemeId from T_BD_CUSTOMER a where a.FID = @Id;");
                        oDapperSql.QueryFirstOrDefault<int>(sqlSql, customerModel);
                    }
                }

            }
            catch (Exception ex)
            {

                throw ex;
            }
            return bo;
        }

        /// <summary>
        /// 新增潜在客户状态记录
        /// </summary>
        /// <param name="dateStatusModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool AddPotentialDetails(DateStatusModel dateStatusModel, UserSession userSession)
        {
            bool bo = false;
            try
            {

                // Adds one status row for the potential named by PotentialId, stamped with the
                // current user and the server time. The result is true when the row was inserted;
                // otherwise exceptions reach the caller.
                dateStatusModel.CreaterId = userSession.UserId;

                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                   
                    string sqlText = string.Format(@"insert T_BD_POTENTIALSTATUS(FPOTENTIALID,FREMARK,FSTATUSDATE,FCREATERID,FCREATEDATE) 
                                                    Values (@PotentialId,@Remark,@StatusDate,@CreaterId,getdate()); ");

                    int result = oDapper.Execute(sqlText, dateStatusModel);
                    if (result > 0)
                    {
                        bo = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bo;
        }

        //服务部数据库交互层

        /// <summary>
        /// 添加客服信息
        /// </summary>
        /// <param name="serviceModel"></param>
        /// <param name="userSession"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool AddServiceInfo(ServiceModel serviceModel, UserSession userSession, out string msg)
        {
            // Follows the same insert flow as AddPotentialInfo, but for T_BD_SERVICELIST and
            // without a duplicate check. An exception returns false with the error text in msg.
            try
            {
                if (serviceModel == null)
                {
                    msg = "Please pass in Service data";
                    return false;
                }
                // Blank dates become null, so they are stored as NULL rather than as text.
                if (string.IsNullOrWhiteSpace(serviceModel.WalkInDate))
                {
                    serviceModel.WalkInDate = null;
                }
                if (string.IsNullOrWhiteSpace(serviceModel.Appoinment))
                {
                    serviceModel.Appoinment = null;
                }
                if (!string.IsNullOrWhiteSpace(serviceModel.OpenAccount))
                {
                    serviceModel.OpenAccount = null;
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                   
                    serviceModel.CreaterId = userSession.UserId;
                    SearchFormateModel sfm = CommonFunctionHelper.GetSearchFormate(serviceModel);
                    string insertSql = string.Format("insert T_BD_SERVICELIST {0} Values {1}; SELECT SCOPE_IDENTITY()"
                        , sfm.InsertField, sfm.InsertValue);

                    // Reads the new service FID through SCOPE_IDENTITY(); a positive value means
                    // the row was inserted.
                    int result = oDapper.QueryFirstOrDefault<int>(insertSql, serviceModel);
                    if (result > 0)
                    {
                        msg = "Data added successfully";
                        logger.Info("添加成功，参数：" + serviceModel.JsonToString());
                    }
                    else
                    {
                        msg = "Failed to add data";
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Info("添加PotentialInfo失败，参数：" + serviceModel.JsonToString() + "错误：" + ex.Message);
                msg = "Failed to add data." + ex.Message;
                return false;
            }
        }


        /// <summary>
        /// 编辑客服信息
        /// </summary>
        /// <param name="serviceModel"></param>
        /// <param name="userSession"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool UpDateServiceInfo(ServiceModel serviceModel, UserSession userSession, out string msg)
        {
            // Updates a service record using the SET list and key clause from GetSearchFormate,
            // with no duplicate check. Zero affected rows or an exception returns false with a
            // message.
            try
            {
                if (serviceModel == null)
                {
                    msg = "Please pass in Service data";
                    return false;
                }
                if (string.IsNullOrWhiteSpace(serviceModel.WalkInDate))
                {
                    serviceModel.WalkInDate = null;
                }

                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    serviceModel.ModifierID = userSession.UserId;
                    SearchFormateModel sfm = CommonFunctionHelper.GetSearchFormate(serviceModel);
                    // A missing SET list or key clause throws into the catch, which returns false.
                    if (sfm == null) throw new Exception("更新内容不能为空！");
                    if (string.IsNullOrWhiteSpace(sfm.PKField)) throw new Exception("更新时不能没有主键！");

                    string sql = String.Format("update T_BD_SERVICELIST set {0} where {1}", sfm.UpdateField, sfm.PKField);
                    int result = oDapper.Execute(sql, serviceModel);
                    
                    if (result > 0)
                    {
                        msg = "Data updated successfully";
                        logger.Info("修改成功，参数：" + serviceModel.JsonToString());
                    }
                    else
                    {
                        logger.Info("修改失败，参数：" + serviceModel.JsonToString());
                        msg = "Data update failed";
                        return false;
                    }

                    return true;

                }
            }
            catch (Exception ex)
            {
                logger.Info("修改PotentialInfo失败，参数：" + serviceModel.JsonToString() + "错误：" + ex.Message);
                msg = "Data update failed.The server is abnormal. Please contact the administrator。";
                return false;
            }
        }


        /// <summary>
        /// 查询客服信息
        /// </summary>
        /// <param name="serviceModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<ServiceModel> QueryServiceInfo(ServiceModel serviceModel, UserSession userSession)
        {
            // The filters mirror QueryPotentialInfo: a "start - end" creation-day range, a
            // contains keyword, and a caller id, each appended to an always-true base.
            string filterSql = " 1=1 ";
            DynamicParameters parameters = new DynamicParameters();
            if (!string.IsNullOrWhiteSpace(serviceModel.BegEndDate))
            {
                var times = serviceModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                // Here t1 is T_BD_Customer, so the range is tested on the customer's creation day
                // and includes both end days.
                filterSql += " and DATEDIFF(dd,t1.FCreateDate,@BegDate)<=0 and DATEDIFF(dd,t1.FCreateDate,@EndDate)>=0 ";
                parameters.Add("BegDate", times[0]);
                parameters.Add("EndDate", times[1]);
            }
            if (!string.IsNullOrWhiteSpace(serviceModel.Keywords))
            {
                serviceModel.Keywords = string.Format("%{0}%", serviceModel.Keywords);
                // Keywords match the customer's FNAME or the service's FMARKS. The
                // wildcard-wrapped value is written back into the caller's model.
                filterSql += " and (t1.FNAME like @Keywords or t2.FMARKS like @Keywords )";
                parameters.Add("Keywords", serviceModel.Keywords);
            }
            if (serviceModel.CallerId >0)
            {
                // Filters on the customer's sales owner FSALEERID, which the result exposes as
                // CallerId.
                filterSql += string.Format(" and t1.FSALEERID={0}", serviceModel.CallerId);
            }
            using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Customers are the base table, so a customer with no service record still
                // appears, with null service fields. A customer with several service records
                // appears once per record. Subquery t5 picks the highest status FId per service,
                // so StatusRemark, WalkInDate and Reason come from the most recently inserted
                // status row. OpenAccount is the customer's creation time.
                string sqlText = string.Format(@"select t2.FID as Id,t1.FTel as Tel, --t1.FCUSTOMERNAME as CustomerName,
                    isnull(t2.FShippingService,0) as ShippingService,t2.FCompanyName as CompanyName,t2.FREMARK as Remark, 
                    t1.FCREATERID as CreateId,isnull(t2.FEXCHANGESERVICE,0) as ExchangeService,
                    t2.FMARKS Marks,t2.FTERM Term,t2.FGOODSNAME as GoodsName,isnull(t2.FISYUNDA,0) IsYunDa,
                    t2.FESTVOLUME ESTVolume,t1.FAddress Address,Convert(nvarchar,t2.FCreateDate,20) AS CreateDate,
                    t7.FNAME as Reason,t6.FREMARK as StatusRemark,Convert(nvarchar,t6.FStatusDate,20) AS WalkInDate,
                    t3.FENAME TransportEName, t3.FNAME TransportName,t1.FCONSIGNEES Consignees,
                    t2.FTransportId TransportId,t1.FSALEERID CallerId,t4.FNAME CallerName,
                    t1.FId CustomerId,t1.FNAME CustomerName,
                    Convert(nvarchar,t2.FAPPOINMENT,20) AS Appoinment,Convert(nvarchar,t1.FCreateDate,20) OpenAccount
                    from T_BD_Customer t1 
                    left join T_BD_SERVICELIST t2 on t1.FId=t2.FCUSTOMERID 
					left join T_BD_SUPPORTINFO t3 on t3.FId=t2.FTRANSPORTID 
                    left join T_BD_STAFF t4 on t4.FId=t1.FSALEERID 
                    left join (select MAX(FId) Fid, FSERVICEID from  T_BD_POTENTIALSTATUS group by FSERVICEID )t5 on t5.FSERVICEID=t2.FId
					left join T_BD_POTENTIALSTATUS t6 on t6.FID=t5.Fid left join T_BD_SUPPORTINFO t7 on t7.FId=t6.FReasonId
                    where {0} order by t1.FID desc ", filterSql);
                return oDapper.Query<ServiceModel>(sqlText, parameters).ToList();
            }
        }

        /// <summary>
        /// 删除客户服务信息
        /// </summary>
        /// <param name="us"></param>
        /// <param name="serviceModel"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool DeleteServiceInfo(UserSession us, ServiceModel serviceModel, out string msg)
        {
            try
            {
                // Requires a positive service Id. The delete below removes only the matching
                // T_BD_SERVICELIST row.
                if (serviceModel.Id == null || serviceModel.Id <= 0)
                {
                    msg = "Failed to delete.Id must be passed in";
                    return false;
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sqlText = string.Format(@"delete T_BD_SERVICELIST where FId=@Id; ");

                    int row = oDapper.Execute(sqlText, serviceModel);
                    if (row > 0)
                    {
                        msg = "Delete succeeded";
                        logger.Info("删除成功，参数：" + serviceModel.JsonToString() + "操作人：" + us.JsonToString());
                        return true;
                    }
                    else
                    {
                        logger.Info("删除失败，参数：" + serviceModel.JsonToString() + "操作人：" + us.JsonToString());
                        msg = "Deletion failed, server error, please contact the administrator";
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                msg = "Deletion failed, server error, please contact the administrator";
                logger.Info("删除PotentialInfo失败，参数：" + serviceModel.JsonToString() + "操作人：" + us.JsonToString() + "错误：" + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// 添加客服状态记录
        /// </summary>
        /// <param name="dateStatusModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool AddServiceDetails(DateStatusModel dateStatusModel, UserSession userSession)
        {
            bool bo = false;
            try
            {
                // Adds a status row for a service record. When no ServiceId is given, the
                // customer's service record is found, or created from defaults, so the new row has
                // something to link to. Exceptions reach the caller.
                dateStatusModel.CreaterId = userSession.UserId;
                // Rows added here carry DateType "1", while status rows copied during review carry
                // '0'.
                dateStatusModel.DateType = "1";

                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A positive ServiceId is used as is. Otherwise a positive CustomerId is
                    // required so that a service record can be resolved.
                    if (dateStatusModel.ServiceId == null || dateStatusModel.ServiceId <= 0)
                    {
                        if (dateStatusModel.CustomerId == null || dateStatusModel.CustomerId <= 0)
                        {
                            throw new Exception(string.Format("Service Id must be passed in"));
                        }
                        else
                        {
                            // Left-joins the customer to its service records. isnull fills empty
                            // service fields with defaults (a fixed remark, empty text and zeros),
                            // so the row can be inserted as a new service record when the customer
                            // has none.
                            string sqlText2 = string.Format(@"select t2.FID as Id,t1.FTel as Tel, --t1.FCUSTOMERNAME as CustomerName,
                            isnull(t2.FShippingService,0) as ShippingService,isnull(t2.FCompanyName,'') as CompanyName,isnull(t2.FREMARK,'老客户自动添加') as Remark, 
                            t1.FCREATERID as CreateId,isnull(t2.FEXCHANGESERVICE,0) as ExchangeService,
                            isnull(t2.FMARKS,'') Marks,isnull(t2.FTERM,'') Term,isnull(t2.FGOODSNAME,'') as GoodsName,isnull(t2.FISYUNDA,0) IsYunDa,
                            isnull(t2.FESTVOLUME,0) ESTVolume,t1.FAddress Address,
                            isnull(t2.FTransportId,0) TransportId,t1.FSALEERID CallerId,
                            t1.FId CustomerId,t1.FNAME CustomerName,
                            Convert(nvarchar,t2.FAPPOINMENT,20) AS Appoinment
                            from T_BD_Customer t1 
                            left join T_BD_SERVICELIST t2 on t1.FId=t2.FCUSTOMERID 
                             where t1.FId=@CustomerId  order by t1.FCreateDate desc ");
                           var service=oDapper.QueryFirstOrDefault<ServiceModel>(sqlText2, new { CustomerId = dateStatusModel.CustomerId });
                            // A customer with no service record yields a null service Id. That
                            // fails this test and leads to the insert branch.
                            if (service.Id>0)
                            {
                                dateStatusModel.ServiceId=service.Id;
                            }
                            else
                            {
                                // The defaulted row read above is inserted as it stands, and its
                                // new identity becomes the ServiceId.
                                SearchFormateModel sfm = CommonFunctionHelper.GetSearchFormate(service);
                                string insertSql = string.Format("insert T_BD_SERVICELIST {0} Values {1}; SELECT SCOPE_IDENTITY()"
                        , sfm.InsertField, sfm.InsertValue);

                                int result = oDapper.QueryFirstOrDefault<int>(insertSql, service);
                                if (result > 0)
                                {
                                    
                                    dateStatusModel.ServiceId = result;
                                }
                                else
                                {
                                   throw new Exception("Failed to add service information. Please contact the administrator");
                                }
                            }

                        }
                    }
                    // Links the status row to the service, with FPOTENTIALID 0, and stores its
                    // reason id and the DateType set above.
                    string sqlText = string.Format(@"insert T_BD_POTENTIALSTATUS(FPOTENTIALID,FSERVICEID,FREMARK,FSTATUSDATE,FCREATERID,FCREATEDATE,FReasonId,FDATETYPE) 
                                                    Values (0,@ServiceId,@Remark,@StatusDate,@CreaterId,getdate(),@ReasonId,@DateType); ");

                    int row = oDapper.Execute(sqlText, dateStatusModel);
                    if (row > 0)
                    {
                        bo = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bo;
        }

        /// <summary>
        /// 删除客户维护记录信息
        /// </summary>
        /// <param name="us"></param>
        /// <param name="dateStatusModel"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool DeleteDateStatusInfo(UserSession us, DateStatusModel dateStatusModel, out string msg)
        {
            try
            {
                // Deletes a single status row by its own FId, whether that row belongs to a
                // potential or to a service.
                if (dateStatusModel.Id == null || dateStatusModel.Id <= 0)
                {
                    msg = "Failed to delete.Id must be passed in";
                    return false;
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sqlText = string.Format(@"delete T_BD_POTENTIALSTATUS where FId=@Id; ");

                    int row = oDapper.Execute(sqlText, dateStatusModel);
                    if (row > 0)
                    {
                        msg = "Delete succeeded";
                        logger.Info("删除成功，参数：" + dateStatusModel.JsonToString() + "操作人：" + us.JsonToString());
                        return true;
                    }
                    else
                    {
                        logger.Info("删除失败，参数：" + dateStatusModel.JsonToString() + "操作人：" + us.JsonToString());
                        msg = "Deletion failed, server error, please contact the administrator";
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                msg = "Deletion failed, server error, please contact the administrator";
                logger.Info("删除PotentialInfo失败，参数：" + dateStatusModel.JsonToString() + "操作人：" + us.JsonToString() + "错误：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 查询客服详细信息
        /// </summary>
        /// <param name="serviceModel"></param>
        /// <returns></returns>
        public static ServiceModel QueryServiceInfodetails(ServiceModel serviceModel)
        {
            try
            {
                string filterSql = "";
                // CustomerId is mandatory, and the method throws without it.
                if (serviceModel.CustomerId == null || serviceModel.CustomerId <= 0)
                {
                    string msg = "Query failed. Customer Id must be passed in"; throw new Exception(msg);
                }
                filterSql = "  ";
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A positive service Id restricts the join to that one record. Otherwise the
                    // first joined row for the customer is returned.
                    if (serviceModel.Id > 0)
                    {
                        filterSql += " and t2.FId=@Id ";
                    }
                    // Uses the same column mapping as QueryServiceInfo, but for one customer and
                    // without the latest-status columns.
                    string sqlText = string.Format(@"select t2.FID as Id,t1.FTel as Tel, --t1.FCUSTOMERNAME as CustomerName,
                    isnull(t2.FShippingService,0) as ShippingService,t2.FCompanyName as CompanyName,t2.FREMARK as Remark, 
                    t1.FCREATERID as CreateId,isnull(t2.FEXCHANGESERVICE,0) as ExchangeService,
                    t2.FMARKS Marks,t2.FTERM Term,t2.FGOODSNAME as GoodsName,isnull(t2.FISYUNDA,0) IsYunDa,
                    t2.FESTVOLUME ESTVolume,t1.FAddress Address,Convert(nvarchar,t2.FCreateDate,20) AS CreateDate,
                    --t7.FNAME as Reason,t5.FREMARK as StatusRemark,Convert(nvarchar,t5.FStatusDate,20) AS WalkInDate,
                    t3.FENAME TransportEName, t3.FNAME TransportName,t1.FCONSIGNEES Consignees,
                    t2.FTransportId TransportId,t1.FSALEERID CallerId,t4.FNAME CallerName,
                    t1.FId CustomerId,t1.FNAME CustomerName,
                    Convert(nvarchar,t2.FAPPOINMENT,20) AS Appoinment,Convert(nvarchar,t1.FCreateDate,20) OpenAccount
                    from T_BD_Customer t1 
                    left join T_BD_SERVICELIST t2 on t1.FId=t2.FCUSTOMERID 
					left join T_BD_SUPPORTINFO t3 on t3.FId=t2.FTRANSPORTID 
                    left join T_BD_STAFF t4 on t4.FId=t1.FSALEERID 
                  
                    where t1.FId=@CustomerId {0} order by t1.FCreateDate desc ", filterSql);
                    var servicemodel = oDapper.QueryFirstOrDefault<ServiceModel>(sqlText, new { Id = serviceModel.Id, CustomerId = serviceModel.CustomerId });
                    // History is loaded only when a service record exists. A customer with no
                    // service row comes back with a null Id and no history.
                    if (servicemodel!=null&&servicemodel.Id>0)
                    {
                        // Each status row is returned with its reason name from T_BD_SUPPORTINFO,
                        // ordered with the newest status date first.
                        sqlText = string.Format(@"select t1.FId Id,  FSERVICEID ServiceId,t1.FREMARK as Remark,Convert(nvarchar,t1.FSTATUSDATE,20) AS StatusDate
                                    ,Convert(nvarchar,t1.FCreateDate,20) AS CreateDate,t1.FReasonId ReasonId, t2.FNAME as Reason from T_BD_POTENTIALSTATUS t1 
                                    left join T_BD_SUPPORTINFO t2 on t2.FId=t1.FReasonId 
                                    where FSERVICEID=@ServiceId order by t1.FSTATUSDATE desc");

                        var dateStatusCollection = oDapper.Query<DateStatusModel>(sqlText, new { ServiceId = servicemodel.Id }).ToList();
                        if (dateStatusCollection != null && dateStatusCollection.Count > 0)
                        {
                            servicemodel.dateStatusCollection = dateStatusCollection;
                        }
                    }
                    

                    return servicemodel;
                }
            }
            catch (Exception ex)
            {
                // Errors, including the missing-CustomerId check, propagate to the caller.
                throw ex;
            }
        }




    }
}
