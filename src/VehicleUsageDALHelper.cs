/*
 * Stores, edits, reads, disables and deletes vehicle-usage records in SQL Server through Dapper.
 * Each record's photos are kept as rows in a shared file table, keyed by the record's id and
 * tagged with fixed table and type names. Every public static method opens its own connection from
 * the configured connection string. Add, modify and delete run their writes in one transaction, so
 * the usage row and its photo rows change together. Insert and update column fragments come from
 * CommonFunctionHelper.GetSearchFormate, and the model itself is passed as the Dapper parameter
 * object, so its property names must match the placeholders those fragments use.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using static Dapper.SqlMapper;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Holds only static methods and no fields, so callers need no instance and no state carries
    /// from one call to the next.
    /// </summary>
    public class VehicleUsageDALHelper
    {
        #region 添加用车记录
        /// <summary>
        /// 添加用车记录
        /// </summary>
        /// <param name="VehicleUsage"></param>
        /// <returns></returns>
        public static bool AddVehicleUsage(VehicleUsageModel VehicleUsage)
        {

            // Any exception, including the empty-data check below, is rethrown as a new exception
            // whose message ends with the original message.
            try
            {
                // If an exception skips Commit, the transaction is never committed, and disposing
                // the connection discards the inserted row and any photo rows.
                IDbTransaction transaction = null;
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The insert column list and value placeholders are built from the model; a
                    // null result means there is nothing to write, so the method fails before
                    // opening a connection.
                    var searchModel = CommonFunctionHelper.GetSearchFormate(VehicleUsage);
                    if (searchModel == null)
                    {
                        throw new Exception("数据不能为空");
                    }
                    // A new SqlConnection starts closed, and BeginTransaction needs an open
                    // connection.
                    if (connection.State == ConnectionState.Closed) connection.Open();
                    transaction = connection.BeginTransaction();

                    // SCOPE_IDENTITY returns the identity value made by this insert in the current
                    // scope, so the batch's single result is the new record's FID.
                    var insertsql = string.Format("insert T_BD_VehicleUsageInfo {0} values {1};SELECT SCOPE_IDENTITY()"
                                        , searchModel.InsertField, searchModel.InsertValue);
                    // The model supplies the values for the placeholders in InsertValue, and the
                    // result is 0 when no row comes back.
                    int VehicleUsageInfo = connection.QueryFirstOrDefault<int>(insertsql, VehicleUsage, transaction);
                    // When the id is not positive, the method returns false without committing.
                    if (VehicleUsageInfo > 0)
                    {
                        // Photos are optional: with a null or empty collection, only the usage row
                        // is inserted and committed.
                        if (VehicleUsage.VehiclePhotoCollection != null && VehicleUsage.VehiclePhotoCollection.Count > 0) {
                            List<object> VehiclePhotoList = new List<object>();
                            foreach (VehiclePhotoModel VehiclePhoto in VehicleUsage.VehiclePhotoCollection)
                            {
                                // Each photo becomes one file row that points at the new id; for
                                // example, three photos and a new id of 57 give three rows with
                                // TABLEDATAID 57. The fixed TYPE and FORTABLE values are what the
                                // read and delete filters later match on.
                                var VehicleAnnex = new
                                {
                                    UsageRecordId = VehicleUsageInfo,
                                    ImageUri = VehiclePhoto.ImageUri,
                                    TYPE = "VehicleUsage",
                                    FORTABLE = "T_BD_VEHICLEUSAGEINFO"
                                };
                                VehiclePhotoList.Add(VehicleAnnex);
                            }
                            string AccessorySql = string.Format(@"insert T_BD_FILE(TABLEDATAID,FILEURL,TYPE,FORTABLE) values(@UsageRecordId,@ImageUri,@TYPE,@FORTABLE);");
                            // Given a list, Dapper runs the insert once per element, all inside
                            // the same transaction.
                            var Accessorycheck = connection.Execute(AccessorySql, VehiclePhotoList, transaction);
                        }
                        // Commit comes only after both the record insert and the photo inserts
                        // succeed, so a failed photo insert leaves neither behind.
                        transaction.Commit();
                        return true;
                    }
                    return false;
                }

            }
            catch (Exception ex)
            {
                throw new Exception("添加失败,错误：" + ex.Message);
            }

        }
        #endregion
        #region  修改
        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="VehicleUsage"></param>
        /// <returns></returns>
        public static bool ModifyVehicleUsage(VehicleUsageModel VehicleUsage)
        {
            try
            {
                // The update's SET fragment and key condition are built from the model before any
                // connection is opened.
                var searchModel = CommonFunctionHelper.GetSearchFormate(VehicleUsage);
                if (searchModel == null)
                {
                    throw new Exception("数据不能为空");
                }
                IDbTransaction transaction = null;
                // Without a key condition the UPDATE would have no WHERE clause, so it is refused.
                if (string.IsNullOrWhiteSpace(searchModel.PKField))
                    throw new Exception("更新时不能没有主键！");
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (connection.State == ConnectionState.Closed) connection.Open();
                    transaction = connection.BeginTransaction();
                    // The column fragments are spliced into the SQL text, while the values
                    // themselves are bound from the model's properties.
                    var exist = string.Format(@"Update T_BD_VehicleUsageInfo set {0}
                                                            where  {1};", searchModel.UpdateField, searchModel.PKField);


                    var check = connection.Execute(exist, VehicleUsage, transaction);
                    // A count of zero means no row matched the key, and false is returned without
                    // touching the photos.
                    if (check > 0)
                    {
                        // The photo set is replaced, not merged, so the collection must hold every
                        // photo the record should keep; a record with two photos updated with one
                        // photo ends with one.
                        if (VehicleUsage.VehiclePhotoCollection != null && VehicleUsage.VehiclePhotoCollection.Count > 0)
                        {
                            List<object> VehiclePhotoList = new List<object>();
                            foreach (VehiclePhotoModel VehiclePhoto in VehicleUsage.VehiclePhotoCollection)
                            {
                                var VehicleAnnex = new
                                {
                                    UsageRecordId = VehicleUsage.Id,
                                    ImageUri = VehiclePhoto.ImageUri,
                                    TYPE = "VehicleUsage",
                                    FORTABLE = "T_BD_VEHICLEUSAGEINFO"
                                };
                                VehiclePhotoList.Add(VehicleAnnex);
                            }
                            // The old photos are deleted by VehicleUsage.Id, and each photo is
                            // reinserted under the same key.
                            var deleteData = new
                            {
                                Number = VehicleUsage.Id
                            };
                            string AccessorySql = string.Format(@"delete T_BD_FILE where TABLEDATAID=@Number and FORTABLE ='T_BD_VEHICLEUSAGEINFO' and TYPE = 'VehicleUsage'  ;");
                            connection.Execute(AccessorySql, deleteData, transaction);
                            AccessorySql = string.Format(@"insert T_BD_FILE(TABLEDATAID,FILEURL,TYPE,FORTABLE) values(@UsageRecordId,@ImageUri,@TYPE,@FORTABLE);");
                            var Accessorycheck = connection.Execute(AccessorySql, VehiclePhotoList, transaction);
                        }
                        else
                        {
                            // An empty or null collection still clears every photo row of the
                            // record.
                            var deleteData = new
                            {
                                Number = VehicleUsage.Id
                            };
                            var deleteSql = string.Format(@"delete T_BD_FILE where TABLEDATAID=@Number and FORTABLE ='T_BD_VEHICLEUSAGEINFO' and TYPE = 'VehicleUsage'  ;");
                            connection.Execute(deleteSql, deleteData, transaction);
                        }
                        transaction.Commit();
                        return true;
                    }
                    return false;
                }

            }
            catch (Exception ex)
            {
                throw new Exception("修改失败,错误：" + ex.Message);
            }
        }
        #endregion

        #region 根据id查询
        /// <summary>
        /// 根据id查询
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static V_VehicleUsageModel QueryVehicleUsageById(UserSession userSession, string Id)
        {
            try
            {

                string _conditionSql = @" 1=1 ";
                
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Column aliases match V_VehicleUsageModel property names, and CONVERT style
                    // 23 renders dates as yyyy-mm-dd text. The left join keeps records whose staff
                    // row is missing, leaving UserName null.
                    string _Sql = string.Format(@"select bvu.FVEHICLENO VehicleNO, bvu.FID Id,bvu.FUSERID UserId,bvu.FSTARTKILOMETRES StartKilometres
                        , Convert(nvarchar, bvu.FDEPARTURETIME, 23) DepartureTime, Convert(nvarchar, bvu.FRETURNTIME, 23) ReturnTime, bvu.FRETURNKILOMETRES ReturnKilometres
                        , bvu.FFARTHESTPOINT FarthestPoint, bvu.FREFUELINGAMOUNT RefuelingAmount, bvu.FREMARKS Remarks, bs.FNAME UserName
                        , Convert(nvarchar, bvu.FCREATEDATE, 23) as CreateDate from T_BD_VehicleUsageInfo bvu
                        left join T_BD_STAFF bs on bs.FID = bvu.FUSERID
                        where bvu.FId=@Id
                    order by bvu.FID desc");

                    // When no row matches, the result is null, the photo list is not loaded, and
                    // null is returned.
                    V_VehicleUsageModel List = connection.QueryFirstOrDefault<V_VehicleUsageModel>(_Sql, new { Id });
                    if (List != null)
                    {
                        //字表
                        var sqlFiles = string.Format(@"select TABLEDATAID as DriverId,FILEURL as ImageUri,TYPE AnnexTypeNumber,TYPE Type  from T_BD_FILE  
                                             where TABLEDATAID=@Id and FORTABLE ='T_BD_VEHICLEUSAGEINFO' and TYPE='VehicleUsage' ;");
                        List.VehiclePhotoCollection = connection.Query<VehiclePhotoModel>(sqlFiles, new { Id }).ToList();
                    }
                    return List;
                }

            }
            catch (Exception ex)
            {
                throw new Exception("查询失败,错误：" + ex.Message);
            }

        }
        #endregion

        #region 查询方法
        /// <summary>
        /// 用车记录查询
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_VehicleUsage"></param>
        /// <returns></returns>
        public static List<V_VehicleUsageModel> QueryVehicleUsageInfoList(UserSession userSession, V_VehicleUsageModel v_VehicleUsage)
        {
            try
            {

                // Starting the condition with 1=1 lets each optional filter append its own "and"
                // clause.
                string _conditionSql = @" 1=1 ";
                var parameters = new DynamicParameters();
                if (!string.IsNullOrWhiteSpace(v_VehicleUsage.BegEndDate))
                {
                    // The range string is split on " - " into a start and an end; a value without
                    // that separator leaves one element, so reading array[1] throws, and the query
                    // then fails.
                    string[] array = v_VehicleUsage.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // DATEDIFF in days makes both bounds inclusive whatever the time of day: a
                    // record created late on the end day still has a difference of 0 and matches.
                    _conditionSql += @" and DATEDIFF(dd,bvu.FCREATEDATE,@BegDate)<=0 and DATEDIFF(dd,bvu.FCREATEDATE,@EndDate)>=0 ";
                    parameters.Add("BegDate", array[0]);
                    parameters.Add("EndDate", array[1]);
                }
                if (!string.IsNullOrWhiteSpace(v_VehicleUsage.Keywords))
                {
                    // The keyword is wrapped for a contains match, for example abc becomes %abc%,
                    // and this overwrites the caller's Keywords property.
                    v_VehicleUsage.Keywords = string.Format("%{0}%", v_VehicleUsage.Keywords);
                    _conditionSql += @" and (bvu.FVEHICLENO like @Keywords or bs.FNAME like @Keywords)";
                    parameters.Add("Keywords", v_VehicleUsage.Keywords);
                }
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Only the condition text is spliced in, and it holds parameter placeholders
                    // only; results are ordered newest id first.
                    string _Sql = string.Format(@"select bvu.FVEHICLENO VehicleNO, bvu.FID Id,bvu.FUSERID UserId,bvu.FSTARTKILOMETRES StartKilometres
                        ,Convert(nvarchar,bvu.FDEPARTURETIME,23) DepartureTime,Convert(nvarchar,bvu.FRETURNTIME,23) ReturnTime,bvu.FRETURNKILOMETRES ReturnKilometres
                        ,bvu.FFARTHESTPOINT FarthestPoint,bvu.FREFUELINGAMOUNT RefuelingAmount,bvu.FREMARKS Remarks,bs.FNAME UserName
                        ,Convert(nvarchar,bvu.FCREATEDATE,23) as CreateDate from T_BD_VehicleUsageInfo bvu 
                        left join T_BD_STAFF bs on bs.FID=bvu.FUSERID
                        where {0} order by bvu.FID desc", _conditionSql);
                    return connection.Query<V_VehicleUsageModel>(_Sql, parameters).ToList();

                }

            }
            catch (Exception ex)
            {
                throw new Exception("查询失败,错误：" + ex.Message);
            }
        }

        /// <summary>
        /// 禁用
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenVehicleUsage(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool result = false;
            try
            {
                // A null model or an empty id list is rejected before any database work.
                if (forbiddenModel == null || forbiddenModel.IdCollection.Count == 0)
                    throw new Exception("Id不允许为空！");
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Dapper expands the id list bound to @Ids into one parameter per id for the
                    // IN clause. The forbidding user is also recorded as the modifier, with both
                    // times taken from the server clock.
                    var exist = string.Format(@"Update T_BD_VehicleUsageInfo set FFORBIDSTATUS=@ForbidStatus
                                                                ,FFORBIDDERID=@ForbidderId,FFORBIDDATE=getdate()
                                                                ,FMODIFIERID=@ForbidderId,FMODIFYDATE=getdate()
                                                                where  FID in @Ids;");


                    var data = new
                    {
                        ForbidderId = userSession.UserId,
                        ForbidStatus = forbiddenModel.Status,
                        Ids = forbiddenModel.IdCollection
                    };


                    // A single UPDATE statement with no transaction; the result is true when at
                    // least one row changed.
                    var check = connection.Execute(exist, data);
                    result = check > 0 ? true : false;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;


        }

        /// <summary>
        /// 根据id删除用车记录
        /// </summary>
        /// <param name="_VehicleUsage"></param>
        /// <returns></returns>
        public static bool DeleteVehicleUsage(V_VehicleUsageModel _VehicleUsage)
        {
            bool isSuccess = false;
            IDbTransaction _Trans = null;
            try
            {

                // Id is checked for null and for values below 1 before any connection is opened.
                if (_VehicleUsage == null || _VehicleUsage.Id == null || _VehicleUsage.Id < 1)
                    throw new Exception("删除内容不能为空！");
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (connection.State == ConnectionState.Closed) connection.Open();
                    _Trans = connection.BeginTransaction();
                    // The existence check runs inside the transaction, so a missing record throws
                    // before anything is deleted.
                    var slq = "select FId as Id from T_BD_VEHICLEUSAGEINFO where FID=@Id ";
                    var check = connection.Query<ContainerModel>(slq, new { _VehicleUsage.Id }, _Trans).ToList();
                    if (check != null && check.Count > 0)
                    { }
                    else
                    {
                        throw new Exception("用车记录不存在!");
                    }
                    // Both statements run in one batch and share @Id, removing the record and its
                    // tagged photo rows together.
                    var deletesql = string.Format(@"delete T_BD_VEHICLEUSAGEINFO  where FID = @Id;
delete T_BD_FILE where TABLEDATAID=@Id and FORTABLE ='T_BD_VEHICLEUSAGEINFO' and TYPE = 'VehicleUsage' ");
                    var check1 = connection.Execute(deletesql, new { _VehicleUsage.Id }, _Trans);
                    // Commit makes both deletes take effect at once; an exception before this
                    // point leaves the transaction uncommitted.
                    _Trans.Commit();
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

            return isSuccess;


        }
        #endregion
    }
}
