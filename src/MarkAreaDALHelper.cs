/*
 * Maintains the rows of T_SAL_MARKAREA, each of which pairs a mark with a storage area. It offers
 * single and batch insert, update and delete plus a filtered query, and every call runs Dapper on
 * a new SqlConnection from ConfigHelper. The single insert, the batch insert and the single update
 * first look for another row with the same FMARK and refuse to write when they find one. Batch
 * methods take newline-separated mark text or a list of ids and pass them to Dapper as list
 * parameters inside one transaction. Failures are logged through the shared logger and thrown
 * again, most of them as a new Exception that carries the original message.
 */
using Dapper;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 标记区域数据访问助手对象
    /// </summary>
    public class MarkAreaDALHelper
    {
        /// <summary>
        /// Shared by every method of the class; it is resolved once from the log4net logger named
        /// "logger".
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 添加标记区域
        /// </summary>
        /// <param name="markAreaModel"></param>
        /// <returns></returns>
        public static bool AddMarkArea(MarkAreaModel markAreaModel)
        {
            // Inserts one mark-to-area row after requiring both Mark and Area and confirming that
            // no row already uses this FMARK. It returns true, or logs the error and throws with
            // the original message wrapped.
            try
            {
                var searchModel = CommonFunctionHelper.GetSearchFormate(markAreaModel);
                if (searchModel == null)
                {
                    throw (new Exception("数据不能为空"));
                }

                if (!markAreaModel.Mark.HasText())
                {
                    throw (new Exception("唛头不能为空"));
                }

                if (!markAreaModel.Area.HasText())
                {
                    throw (new Exception("库区不能为空"));
                }

                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string querySql = $@"Select 1 From T_SAL_MARKAREA
                                                  Where FMARK = @Mark;";
                    // Any returned row means the mark is already linked to an area, which stops
                    // the insert before it is sent.
                    var oldActivityList = conn.Query<MarkAreaModel>(querySql, markAreaModel).ToList();

                    //增加业务验证
                    if (oldActivityList != null && oldActivityList.Count > 0)
                    {
                        throw (new Exception("唛头" + markAreaModel.Mark + "已关联库区，新增失败!"));
                    }

                    // SCOPE_IDENTITY gives the identity created by this insert.
                    // QueryFirstOrDefault returns 0 when no value comes back, and the check below
                    // treats that as failure.
                    string insertSQL = $"insert T_SAL_MARKAREA {searchModel.InsertField} values {searchModel.InsertValue};SELECT SCOPE_IDENTITY()";
                    var id = conn.QueryFirstOrDefault<int>(insertSQL, markAreaModel);
                    if (id == 0)
                    {
                        logger.Error("Insert MarkArea result 0 , SQL: " + insertSQL);
                        throw (new Exception("Insert MarkArea not succes, result 0"));
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                MarkAreaDALHelper.logger.Error("Catch error: ", ex);
                throw (new Exception("添加失败,Error:" + ex.Message));
            }
        }

        /// <summary>
        /// 更新标记区域
        /// </summary>
        /// <param name="markAreaModel"></param>
        /// <returns></returns>
        public static bool ModifyMarkArea(MarkAreaModel markAreaModel)
        {
            // Updates one row selected by its key fragment, but refuses when a different row
            // already has the same mark. The duplicate check and the update run in the same
            // transaction.
            IDbTransaction trans = null;
            try
            {
                var searchModel = CommonFunctionHelper.GetSearchFormate(markAreaModel);
                if (searchModel == null) throw (new Exception("数据不能为空"));

                if (string.IsNullOrWhiteSpace(searchModel.PKField)) throw (new Exception("更新时不能没有主键！"));

                if (!markAreaModel.Mark.HasText())
                {
                    throw (new Exception("唛头不能为空"));
                }

                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();
                    
                    // Excluding the row's own FID lets a record be saved with its unchanged mark,
                    // so only another row holding the mark blocks the update. For example, with
                    // rows 5 and 7, saving row 5 with row 7's mark finds row 7 and throws. The
                    // transaction is then left uncommitted and is rolled back when the connection
                    // is disposed.
                    string querySql = $@"Select 1 From T_SAL_MARKAREA
                                                  Where FMARK = @Mark and FID<> @Id;";
                    var oldActivityList = conn.Query<MarkAreaModel>(querySql, markAreaModel,trans).ToList();

                    //增加业务验证
                    if (oldActivityList != null && oldActivityList.Count > 0)
                    {
                        throw (new Exception("唛头" + markAreaModel.Mark + "已关联库区，修改失败!"));
                    }

                    string updateSQL = $@"Update T_SAL_MARKAREA set {searchModel.UpdateField}
                                                            where  {searchModel.PKField};";
                    var row = conn.Execute(updateSQL, markAreaModel, trans);
                    trans.Commit();
                    // A zero count means no row matched the key fragment; the exception thrown
                    // here is rewrapped by the catch block below.
                    if (row > 0)
                    {
                        return true;
                    }
                    else
                    {
                        logger.Error("Update record error,SQL: " + updateSQL);
                        throw (new Exception("更新失败,SQL:" + updateSQL));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Catch an error ", ex);
                throw (new Exception("更新失败,error:" + ex.Message));
            }
        }

        /// <summary>
        /// 删除标记区域
        /// </summary>
        /// <param name="markAreaModel"></param>
        /// <returns></returns>
        public static bool DeleteMarkArea(MarkAreaModel markAreaModel)
        {
            // Deletes one row by FID in a transaction and returns true only when a row was
            // removed.
            IDbTransaction trans = null;
            try
            {
                if (markAreaModel == null)
                {
                    throw (new Exception("数据不能为空"));
                }

                // Null and negative ids are rejected, but an Id of 0 passes and ends as a zero-row
                // failure unless a row with FID 0 exists.
                if (markAreaModel.Id == null || markAreaModel.Id < 0)
                {
                    throw (new Exception("删除时不能没有主键！"));
                }

                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();
                    // The numeric Id is placed directly in the statement text, so no @ placeholder
                    // is bound from the model.
                    var deletSQL = $@"Delete T_SAL_MARKAREA where FID = {markAreaModel.Id};";
                    var row = conn.Execute(deletSQL, markAreaModel, trans);
                    trans.Commit();
                    if (row > 0)
                    {
                        return true;
                    }
                    else
                    {
                        logger.Error("Delete record error,SQL: " + deletSQL);
                        throw (new Exception("删除失败,SQL:" + deletSQL));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Catch an error ", ex);
                throw (new Exception("删除失败,error:" + ex.Message));
            }
        }

        /// <summary>
        /// 查询标记区域
        /// </summary>
        /// <param name="markAreaModel"></param>
        /// <returns></returns>
        public static List<MarkAreaModel> QueryMarkArea(MarkAreaModel markAreaModel)
        {
            // Filters by key or by the model's query fragment, adds an optional list of marks
            // taken from Keywords, and returns the Mark, Area and Id of each row.
            List<MarkAreaModel> markAreaModels = new List<MarkAreaModel>();
            try
            {
                //因为有了markAreaQueryCondition实体对象的KeyWords表示 唛头的多行查询 。而Model中的keyWords，标识全字段搜索。因此在此需要特殊对待。
                var markStr = "";
                if (!string.IsNullOrWhiteSpace(markAreaModel.Keywords))
                {
                    // Keywords is split on line breaks, empty pieces are dropped, and each piece
                    // is trimmed and quoted, so "M1\r\nM2" becomes 'M1','M2'. It is then set to
                    // null before GetSearchFormate runs, so only the IN filter below uses it; the
                    // caller's model is changed as a side effect.
                    markStr = string.Join(",", markAreaModel.Keywords.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Select(k => "'" + k.Trim().Replace("'", "''") + "'"));
                    markAreaModel.Keywords = null;
                }
                var searchModel = CommonFunctionHelper.GetSearchFormate(markAreaModel);
                string andWhere = " 1=1 ";
                //针对按照ID查询的场瑞，添加特殊的处理
                if (!string.IsNullOrWhiteSpace(searchModel.PKField))
                {
                    // The key case binds @Id from the model and skips the other model-derived
                    // filters, but the mark list below still applies.
                    andWhere += string.Format(" and FId=@Id");
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(searchModel.QueryField))
                    {
                        andWhere += " and " + searchModel.QueryField;
                    }
                }
                if (!string.IsNullOrWhiteSpace(markStr))
                {
                    andWhere += string.Format(" and FMARK in({0})", markStr);
                }

                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string querySql = $@"Select 
                                                     FMARK as Mark,FAREA as Area,FID as Id
                                                   From T_SAL_MARKAREA
                                                  Where {andWhere} order by ID desc;";
                    // The columns are aliased to the model's property names so that Dapper maps
                    // FMARK, FAREA and FID onto Mark, Area and Id.
                    markAreaModels = conn.Query<MarkAreaModel>(querySql, markAreaModel).ToList();
                }
            }
            catch (Exception ex)
            {
                MarkAreaDALHelper.logger.Error("Catch error: ", ex);
                throw ex;
            }
            return markAreaModels;
        }

        /// <summary>
        /// 批量添加标记区域
        /// </summary>
        /// <param name="markAreaModel"></param>
        /// <returns></returns>
        public static bool BatchAddMarkArea(MarkAreaModel markAreaModel)
        {
            // Inserts one row per mark from the newline-separated Marks text, all with the same
            // Area, in a single transaction. Nothing is inserted if any of the marks already has a
            // row.
            IDbTransaction trans = null;
            List<string> marks = new List<string>();
            try
            {
                if (markAreaModel == null)
                {
                    throw (new Exception("数据不能为空"));
                }

                if (!markAreaModel.Marks.HasText())
                {
                    throw (new Exception("唛头不能为空"));
                }
                
                // Splitting on both \n and \r with RemoveEmptyEntries handles either line ending,
                // so "A\r\n\r\nB " gives [A, B]. A line that holds only spaces survives the split
                // but trims to empty, and the loop below rejects it.
                marks = markAreaModel.Marks.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Select(k => k.Trim()).ToList();
                if (marks == null || !(marks.Count > 0))
                {
                    throw (new Exception("至少传入一个唛头！"));
                }
                foreach (var item in marks)
                {
                    if (!item.HasText())
                    {
                        throw (new Exception("唛头不能为空"));
                    }
                }

                if (!markAreaModel.Area.HasText())
                {
                    throw (new Exception("库区不能为空"));
                }

                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();

                    //查询唛头是否已经添加库区
                    string querySql = $@"Select FMARK as Mark From T_SAL_MARKAREA
                                                  Where FMARK in  @Marks;";
                    // Dapper expands the list parameter into one parameter per element, so "in
                    // @Marks" becomes in (@Marks1, @Marks2, ...). Every mark that is found is
                    // named in the error message.
                    var oldActivityList = conn.Query<MarkAreaModel>(querySql, new { Marks = marks }, trans).ToList();

                    //增加业务验证
                    if (oldActivityList != null && oldActivityList.Count > 0)
                    {
                        List<string> markResultList = oldActivityList.Select(i => i.Mark).ToList();
                        throw (new Exception("唛头" + string.Join(",", markResultList.ToArray()) + "已关联库区，新增失败!"));
                    }
                    List<MarkAreaModel> markAreaModelList = new List<MarkAreaModel>();
                    foreach (var item in marks)
                    {
                        // Each copy carries only Area and one mark, which are exactly the two
                        // parameters the insert statement uses.
                        markAreaModelList.Add(new MarkAreaModel() { Area = markAreaModel.Area, Mark = item });
                    }
                    string insertSQL = $"insert T_SAL_MARKAREA(FMARK,FAREA) values(@Mark,@Area);";
                    // Because a list is passed, Dapper runs the insert once per element and
                    // returns the summed affected rows, so three marks give id 3.
                    var id = conn.Execute(insertSQL, markAreaModelList, trans);
                    trans.Commit();
                    if (id == 0)
                    {
                        logger.Error("Batch Insert MarkArea result 0 , SQL: " + insertSQL);
                        throw (new Exception("Batch Insert MarkArea not succes, result 0"));
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                MarkAreaDALHelper.logger.Error("Catch error: ", ex);
                throw (new Exception("批量添加失败,Error:" + ex.Message));
            }
        }

        /// <summary>
        /// 删除标记区域(多条）
        /// </summary>
        /// <param name="markAreaQueryCondition"></param>
        /// <returns></returns>
        public static bool BatchDeleteMarkArea(MarkAreaQueryCondition markAreaQueryCondition)
        {
            // Deletes every row whose FID is in Ids with one statement. It returns true when at
            // least one row was deleted, so ids that match nothing do not cause a failure as long
            // as some do.
            IDbTransaction trans = null;
            try
            {
                if (markAreaQueryCondition == null)
                {
                    throw (new Exception("数据不能为空"));
                }

                if (markAreaQueryCondition.Ids == null || markAreaQueryCondition.Ids.Count <= 0)
                {
                    throw (new Exception("删除时不能没有主键！"));
                }

                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();
                    string deleteSQL = $@"Delete T_SAL_MARKAREA where FID in @Ids;";
                    // Dapper expands the Ids list on the condition object into an IN list.
                    var row = conn.Execute(deleteSQL, markAreaQueryCondition, trans);
                    trans.Commit();
                    if (row > 0)
                    {
                        return true;
                    }
                    else
                    {
                        logger.Error("Delete record error,SQL: " + deleteSQL);
                        throw (new Exception("删除失败,SQL:" + deleteSQL));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Catch an error ", ex);
                throw (new Exception("删除失败,error:" + ex.Message));
            }
        }     

        /// <summary>
        /// 更新标记区域(多条）
        /// </summary>
        /// <param name="markAreaQueryCondition"></param>
        /// <returns></returns>
        public static bool BatchModifyMarkArea(MarkAreaQueryCondition markAreaQueryCondition)
        {
            // Sets the same Area on every row whose FID is in Ids, leaving the mark values
            // unchanged. Both Ids and Area are required.
            IDbTransaction trans = null;

            try
            {
                if (markAreaQueryCondition.Ids == null || markAreaQueryCondition.Ids.Count <= 0)
                {
                    throw (new Exception("删除时不能没有主键！"));
                }

                if (string.IsNullOrWhiteSpace(markAreaQueryCondition.Area))
                {
                    throw (new Exception("库区不能为空"));
                }

                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();

                    string updateSQL = $@"Update T_SAL_MARKAREA set FAREA=@Area
                                                            where  FID in @Ids ;";
                    // The condition object supplies @Area as a single value and @Ids as an
                    // expanded list. The result is the number of rows actually changed.
                    var row = conn.Execute(updateSQL, markAreaQueryCondition, trans);
                    trans.Commit();
                    if (row > 0)
                    {
                        return true;
                    }
                    else
                    {
                        logger.Error("Update record error,SQL: " + updateSQL);
                        throw (new Exception("更新失败,SQL:" + updateSQL));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Catch an error ", ex);
                // As in the other write methods, only the original exception's message reaches the
                // caller.
                throw (new Exception("更新失败,error:" + ex.Message));
            }
        }
    }
}
