/*
 * Reads and writes delivery spending records in T_AR_DELIVERYSPENDING and their photo rows in
 * T_BD_FILE, using Dapper over SqlConnection. Each static method creates its own connection from
 * ConfigHelper.GetDBConnectionValue, so calls share no state and need no set order. A photo
 * belongs to a record when its TABLEDATAID equals the record id, FORTABLE is
 * 'T_AR_DELIVERYSPENDING' and TYPE is 'DeliverySpending'; add, modify, query-by-id and delete all
 * use this key. Add, modify and delete run the record and photo statements in one transaction,
 * while disabling runs a single update. Errors reach callers as exceptions, with the add, modify
 * and query methods rewrapping them under a Chinese prefix.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public class DeliverySpendingDALHelper
    {
        #region 派送支出
        #region 添加
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="DeliverySpending">实体</param>
        /// <returns></returns>
        public static bool AddDeliverySpending(DeliverySpendingModel DeliverySpending)
        {
            try
            {
                // The connection is disposed at the end of this block. Disposing it with the
                // transaction still uncommitted rolls back the insert, which is what happens on
                // the return-false and exception paths.
                using (var dbcon = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    IDbTransaction transaction = null;
                    //获取传入的对象的字段信息
                    SearchFormateModel commonSearchFormate = CommonFunctionHelper.GetSearchFormate(DeliverySpending);
                    // GetSearchFormate supplies the InsertField and InsertValue fragments used
                    // below. A null result aborts before the connection is opened.
                    if (commonSearchFormate == null)
                    {
                        throw new Exception("数据不能为空");
                    }

                    if (dbcon.State == System.Data.ConnectionState.Closed) dbcon.Open();
                    transaction = dbcon.BeginTransaction();
                    // SCOPE_IDENTITY() in the same batch returns the identity created by this
                    // insert, so QueryFirstOrDefault<int> reads the new record id. The model
                    // itself is the parameter source for the value placeholders.
                    var sqlAdd = string.Format(@"insert T_AR_DELIVERYSPENDING {0} values {1};SELECT SCOPE_IDENTITY()"
                        , commonSearchFormate.InsertField, commonSearchFormate.InsertValue);
                    #region 添加支出文件信息
                    int Id = dbcon.QueryFirstOrDefault<int>(sqlAdd, DeliverySpending, transaction: transaction);
                    // A non-positive id means no record id came back, so the method returns false
                    // without committing.
                    if (Id > 0)
                    {
                        if (DeliverySpending.SpendingPhotoCollection != null && DeliverySpending.SpendingPhotoCollection.Count > 0)
                        {
                            var insertDeliverySpendingPhotoList = new List<object>();
                            foreach (var photoModel in DeliverySpending.SpendingPhotoCollection)
                            {
                                // The TYPE and FORTABLE constants must match those used by the
                                // query, modify and delete methods, or those methods will not find
                                // these photos.
                                var _photo = new
                                {
                                    UsageRecordId = Id,
                                    photoModel.ImageUri,
                                    TYPE = "DeliverySpending",
                                    FORTABLE = "T_AR_DELIVERYSPENDING"
                                };
                                insertDeliverySpendingPhotoList.Add(_photo);
                            }
                            var sqlAdd1 = string.Format(@"insert T_BD_FILE(TABLEDATAID,FILEURL,TYPE,FORTABLE) values(@UsageRecordId,@ImageUri,@TYPE,@FORTABLE);");
                            // Passing a list to Execute makes Dapper run the insert once per
                            // element, all inside the same transaction as the record insert.
                            int insertDeliverySpendingPhotoResult = dbcon.Execute(sqlAdd1, insertDeliverySpendingPhotoList, transaction: transaction);
                        }
                        // Commit happens only after the record and every photo are written. If any
                        // photo insert throws, the catch rewraps the error and the uncommitted
                        // work is discarded with the connection.
                        transaction.Commit();
                        return true;
                    }
                    #endregion
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Only the inner message survives, behind the prefix. This also wraps the 数据不能为空
                // check above.
                throw new Exception(@"添加失败,错误：" + ex.Message);
            }
        }
        #endregion
        #region 修改
        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="DeliverySpending">实体</param>
        /// <returns></returns>
        public static bool ModifyDeliverySpending(DeliverySpendingModel DeliverySpending)
        {
            try
            {

                // The fragments are built before any connection exists, so a null result or an
                // empty primary-key condition fails without touching the database.
                SearchFormateModel commonSearchFormate = CommonFunctionHelper.GetSearchFormate(DeliverySpending);
                if (commonSearchFormate == null)
                {
                    throw new Exception("数据不能为空");
                }
                IDbTransaction transaction = null;
                if (string.IsNullOrWhiteSpace(commonSearchFormate.PKField)) throw new Exception("更新时不能没有主键！");
                using (var dbcon = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (dbcon.State == System.Data.ConnectionState.Closed) dbcon.Open();
                    transaction = dbcon.BeginTransaction();
                    // UpdateField gives the SET list and PKField the WHERE condition. Both resolve
                    // their parameters from DeliverySpending when executed.
                    string sqlModify = string.Format(@"Update T_AR_DELIVERYSPENDING set {0}
                                                            where  {1};", commonSearchFormate.UpdateField, commonSearchFormate.PKField);

                    int result = dbcon.Execute(sqlModify, DeliverySpending, transaction: transaction);
                    // Zero affected rows means no record matched the key. The method then returns
                    // false and commits nothing, so the photos stay as they were.
                    if (result > 0)
                    {
                        // Photos are replaced as a whole rather than merged. Example: a record
                        // with three stored photos, updated with a list of two, ends with exactly
                        // those two.
                        if (DeliverySpending.SpendingPhotoCollection != null && DeliverySpending.SpendingPhotoCollection.Count > 0)
                        {
                            var insertList = new List<object>();
                            foreach (var photoModel in DeliverySpending.SpendingPhotoCollection)
                            {
                                var _photo = new
                                {
                                    DeliverySpendingId = DeliverySpending.Id,
                                    photoModel.ImageUri,
                                    TYPE = "DeliverySpending",
                                    FORTABLE = "T_AR_DELIVERYSPENDING"
                                };
                                insertList.Add(_photo);
                            }
                            var sqlDeletePhoto = string.Format(@"delete T_BD_FILE where TABLEDATAID=@Number and FORTABLE ='T_AR_DELIVERYSPENDING' and TYPE = 'DeliverySpending'  ;");
                            // The old photos are deleted by DeliverySpending.Id, and each new row
                            // is linked to the same record key.
                            int deleteDeliverySpendingPhotoResult = dbcon.Execute(sqlDeletePhoto, new { Number = DeliverySpending.Id }, transaction: transaction);
                            var sqlInsertPhoto = string.Format(@"insert T_BD_FILE(TABLEDATAID,FILEURL,TYPE,FORTABLE) values(@DeliverySpendingId,@ImageUri,@TYPE,@FORTABLE);");
                            int insertDeliverySpendingPhotoResult = dbcon.Execute(sqlInsertPhoto, insertList, transaction: transaction);
                        }
                        else
                        {
                            // A null or empty collection still deletes the stored photos, so the
                            // record is left with none.
                            var sqlDeletePhoto = string.Format(@"delete T_BD_FILE where TABLEDATAID=@Number and FORTABLE ='T_AR_DELIVERYSPENDING' and TYPE = 'DeliverySpending'  ;");
                            int deleteDeliverySpendingPhotoResult = dbcon.Execute(sqlDeletePhoto, new { Number = DeliverySpending.Id }, transaction: transaction);
                        }
                        // One commit covers the update, the photo delete and the photo insert
                        // together.
                        transaction.Commit();
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(@"修改失败,错误：" + ex.Message);
            }
        }
        #endregion
        #region 查询一条数据
        /// <summary>
        /// 查询一条数据
        /// </summary>
        /// <param name="userSession">UserSession</param>
        /// <param name="Id">Id</param>
        /// <returns></returns>
        public static V_DeliverySpendingModel QueryDeliverySpendingById(UserSession userSession, string Id)
        {
            try
            {
                string whereStr = " 1=1 ";

                using (var dbcon = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Style 23 renders the dates as yyyy-mm-dd strings with no time part. The
                    // column aliases map onto V_DeliverySpendingModel properties by name.
                    var sql = string.Format(@"select ads.FID Id, ads.FSUBJECTS Subjects,ads.FAMOUNT Amount,FPAYER Payer
                        ,Convert(nvarchar,ads.FPAYMENTDATE,23) PaymentDate,ads.FREMARKS Remarks ,ads.FFORBIDSTATUS ForbidStatus
                        --,bs.FNAME PayerName,bss.FNAME SubjectsName,bss.FENAME SubjectsEnName
                        ,Convert(nvarchar,ads.FCREATEDATE,23) as CreateDate from T_AR_DELIVERYSPENDING ads 
                        --left join T_BD_STAFF bs on bs.FID=ads.FPAYERID
                        --left join T_BD_SUPPORTINFO bss on bss.FID=ads.FSUBJECTSID
                        where ads.FId=@Id ");
                    // Returns null when no row has this id. Photos are loaded only when the record
                    // exists.
                    var DeliverySpendingModel = dbcon.QueryFirstOrDefault<V_DeliverySpendingModel>(sql, new { Id });
                    if (DeliverySpendingModel != null)
                    {
                        //支出照片列表
                        var imagesql = string.Format(@"select TABLEDATAID as DriverId,FILEURL as ImageUri,TYPE AnnexTypeNumber,TYPE Type  from T_BD_FILE  
                                             where TABLEDATAID=@Id and FORTABLE ='T_AR_DELIVERYSPENDING' and TYPE='DeliverySpending' ;");
                        // TYPE is read into both AnnexTypeNumber and Type, and TABLEDATAID into
                        // DriverId. Buffering loads every row before the connection is disposed.
                        DeliverySpendingModel.SpendingPhotoCollection = dbcon.Query<DeliverySpendingPhotoModel>(imagesql, new { Id }, buffered: true).ToList();
                    }
                    return DeliverySpendingModel;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(@"查询失败,错误：" + ex.Message);
            }
        }
        #endregion
        #region 查询列表
        /// <summary>
        /// 查询列表
        /// </summary>
        /// <param name="userSession">UserSession</param>
        /// <param name="v_DeliverySpending">deliverySpending实体</param>
        /// <returns></returns>
        public static List<V_DeliverySpendingModel> QueryDeliverySpendingInfoList(UserSession userSession, V_DeliverySpendingModel v_DeliverySpending)
        {
            try
            {
                string whereStr = " 1=1 ";
                var parms = new DynamicParameters();
                // BegEndDate is split on " - ", so "A - B" gives BegDate A and EndDate B. A value
                // without that separator yields one element, strDate[1] then throws, and the catch
                // rewraps the error.
                if (!string.IsNullOrWhiteSpace(v_DeliverySpending.BegEndDate))
                {
                    string[] strDate = v_DeliverySpending.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    parms.Add("BegDate", strDate[0]);
                    parms.Add("EndDate", strDate[1]);
                    // DATEDIFF counts day boundaries and ignores time of day, so both ends of the
                    // range are inclusive. A record created on day D passes when BegDate is D or
                    // earlier (result ≤ 0) and EndDate is D or later (result ≥ 0).
                    whereStr += " and DATEDIFF(dd,ads.FCreateDate,@BegDate)<=0 and DATEDIFF(dd,ads.FCreateDate,@EndDate)>=0 ";
                }
                if (!string.IsNullOrWhiteSpace(v_DeliverySpending.Keywords))
                {
                    // The keyword is wrapped for a contains match and written back into the
                    // caller's model. For example, "ab" becomes "%ab%".
                    v_DeliverySpending.Keywords = string.Format(@"%{0}%", v_DeliverySpending.Keywords);
                    parms.Add("Keywords", v_DeliverySpending.Keywords);
                    // Either the subject or the payer may match.
                    whereStr += @" and (ads.FSUBJECTS like @Keywords or ads.FPAYER like @Keywords)";
                }
                using (var dbcon = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // With no filters, whereStr stays " 1=1 " and every record is returned. Rows
                    // come back by FID descending, so the highest ids come first.
                    var sql = string.Format(@"select ads.FID Id, ads.FSUBJECTS Subjects,ads.FAMOUNT Amount,FPAYER Payer
                        ,Convert(nvarchar,ads.FPAYMENTDATE,23) PaymentDate,ads.FREMARKS Remarks 
                        --,bs.FNAME PayerName,bss.FNAME SubjectsName,bss.FENAME SubjectsEnName
                        ,ads.FFORBIDSTATUS ForbidStatus
                        ,Convert(nvarchar,ads.FCREATEDATE,23) as CreateDate from T_AR_DELIVERYSPENDING ads 
                        --left join T_BD_STAFF bs on bs.FID=ads.FPAYERID
                        --left join T_BD_SUPPORTINFO bss on bss.FID=ads.FSUBJECTSID
                        where {0} order by ads.FID desc", whereStr);
                    return dbcon.Query<V_DeliverySpendingModel>(sql, parms).ToList();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(@"查询失败,错误：" + ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// 禁用派送支出
        /// </summary>
        /// <param name="userSession">会话</param>
        /// <param name="forbiddenModel">要禁用的id</param>
        /// <returns>成功/失败</returns>
        public static bool ForbiddenDeliverySpending(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            var result = false;
            try
            {
                // A null model or an empty id list is rejected before any connection is made.
                if (forbiddenModel == null || forbiddenModel.IdCollection.Count == 0) throw new Exception("Id不允许为空！");
                using (var dbcon = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Dapper expands "in @Ids" into one parameter per element of IdCollection. The
                    // session user is recorded as both forbidder and modifier, and both dates come
                    // from the database server clock via getdate().
                    var sqlModify = string.Format(@"Update T_AR_DELIVERYSPENDING set FFORBIDSTATUS=@ForbidStatus
                                                                ,FFORBIDDERID=@ForbidderId,FFORBIDDATE=getdate()
                                                                ,FMODIFIERID=@ForbidderId,FMODIFYDATE=getdate()
                                                                where  FID in @Ids;");

                    // No transaction is used, and Dapper opens the closed connection for this
                    // single statement. Status is written as given, so the same call can set any
                    // forbid status value.
                    int deleteOrderPlanResult = dbcon.Execute(sqlModify, new { ForbidderId = userSession.UserId, Ids = forbiddenModel.IdCollection, ForbidStatus = forbiddenModel.Status });
                    // Returns true when at least one id matched. For example, three ids of which
                    // only one exists still return true.
                    result = deleteOrderPlanResult > 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #region 删除
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="v_DeliverySpending"></param>
        /// <returns></returns>
        public static bool DeleteDeliverySpending(V_DeliverySpendingModel v_DeliverySpending)
        {
            var result = false;
            IDbTransaction transaction = null;
            try
            {
                // Id is nullable here. Null, zero and negative ids are rejected before connecting.
                if (v_DeliverySpending == null || v_DeliverySpending.Id == null || v_DeliverySpending.Id < 1) throw new Exception("删除内容不能为空！");
                using (var dbcon = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (dbcon.State == System.Data.ConnectionState.Closed) dbcon.Open();
                    transaction = dbcon.BeginTransaction();
                    //要删除的派送支出是否存在
                    var sqlQuery = "select FId as Id from T_AR_DELIVERYSPENDING where FID=@Id ";
                    // The existence check runs on the same connection inside the transaction. A
                    // missing record throws before the delete, so callers get either true or an
                    // exception, never false.
                    var deliverySpendingModels = dbcon.Query<ContainerModel>(sqlQuery, new { Id = v_DeliverySpending.Id }, transaction: transaction, buffered: true).ToList();
                    if (deliverySpendingModels != null && deliverySpendingModels.Count > 0)
                    {
                        //存在删除,不存在返回异常
                    }
                    else
                    {
                        throw new Exception("派送支出不存在!");
                    }
                    // One batch removes the record and its photo rows, matched by the same
                    // TABLEDATAID, FORTABLE and TYPE values used when the photos were inserted.
                    var sqlDelete = string.Format(@"delete T_AR_DELIVERYSPENDING  where FID = @Id;
                    delete T_BD_FILE where TABLEDATAID=@Id and FORTABLE ='T_AR_DELIVERYSPENDING' and TYPE = 'DeliverySpending' ");
                    int result1 = dbcon.Execute(sqlDelete, new { Id = v_DeliverySpending.Id }, transaction: transaction);

                    // The commit does not look at the affected row count, because the record's
                    // existence was already confirmed above.
                    transaction.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion
        #endregion
    }
}
