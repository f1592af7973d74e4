/*
 * Builds SQL text by joining strings and runs it against the connection string returned by
 * ConfigHelper. Entities pass through TurnSingleEntitySQL and TurnEntityLsitSQL into a DataTable.
 * TurnBatchInserOrUpdateSql then writes one INSERT or UPDATE per row: SearchTableField supplies
 * the target table's columns and TurnSingleInsertOrUpdateSQL shapes each statement, so the joined
 * result can be run in one ExecuteSQL call. Column lists are cached in the static
 * ALLDataBaseTables, which every caller shares. Query and ParmaQuery fill a DataSet whose table is
 * named "ds", and MakeSqlPage adds a total count and OFFSET paging for Dapper queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Library;
using System.Web;

using System.Reflection;
using MIROVIA.Services.LY.Model;
using Dapper;
using System.Text.RegularExpressions;
using System.Linq;

namespace MIROVIA.Services.LY.DAL.ToolClass
{
    /// <summary>
    /// SQL语句生成工具类
    /// </summary>
    public abstract class SqlHelper
    {
        /// <summary>
        /// 方便做缓存
        /// </summary>
        public static DataSet ALLDataBaseTables { get; set; }

        /// <summary>
        /// 将一个实体生成符合当前表格式的SQL
        /// </summary>
        /// <typeparam name="T">实体类型</typeparam>
        /// <param name="NodeData">实体数据</param>
        /// <param name="TableName">表名</param>
        /// <returns></returns>
        public static string TurnSingleEntitySQL<T>(T NodeData, string TableName)
        {
            // Wraps the entity in a one-item list so that single and batch saves share one path; a
            // blank FID still means insert.
            List<T> NodeDatalist = new List<T>();
            NodeDatalist.Add(NodeData);
            return TurnEntityLsitSQL(NodeDatalist, TableName);
        }
        /// <summary>
        /// 将实体列表生成符合当前表格式的SQL
        /// </summary>
        /// <typeparam name="T">实体类型</typeparam>
        /// <param name="NodeDataList">实体列表</param>
        /// <param name="TableName">表名</param>
        /// <returns>可执行的SQL</returns>
        public static string TurnEntityLsitSQL<T>(List<T> NodeDataList, string TableName)
        {
            DataTable dt = Transformation.EntityToDataTable(NodeDataList);
            // The name matters because TurnBatchInserOrUpdateSql uses it both to look up the
            // column list and as the table in the generated SQL.
            dt.TableName = TableName;
            string ids = "";
            // The generated IDs are discarded here. Passing "Y" makes every insert also write the
            // new GUID into FGUID.
            return TurnBatchInserOrUpdateSql(dt, out ids, "Y");
        }
        #region  通用SQL方法
        /// <summary>
        /// 搜索数据
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="Where">查询条件</param>
        /// <param name="SearchField">需要显示的字段（默认全部）</param>
        /// <param name="OrderBy">排序字段</param>
        /// <param name="Groupby">分组字段</param>
        /// <param name="withTable">WITH查询字段</param>
        /// <returns></returns>
        public static DataTable SimpleSearch(string TableName, string Where = "", string SearchField = "*", string OrderBy = " FID desc", string Groupby = "", string withTable = "")
        {
            SearchField = Transformation.TrimLastComma(SearchField);
            // Keywords are added only for non-blank parts. The default OrderBy " FID desc" becomes
            // " order by  FID desc".
            if (!string.IsNullOrWhiteSpace(Groupby))
            {
                Groupby = " group by " + Groupby;
            }
            if (!string.IsNullOrWhiteSpace(OrderBy))
            {
                OrderBy = " order by " + OrderBy;
            }
            // Where is appended right after "where  1=1 ", so it must start with its own
            // connector, e.g. " and x=1". withTable is prepended as given, so it needs its own
            // separator before "select".
            string sql = withTable + "select " + SearchField + " from " + TableName + " where  1=1 " + Where + Groupby + OrderBy;
            // Returns only the first result set, which Query fills into the table named "ds".
            return Query(sql).Tables[0];
        }

        /// <summary>
        /// 执行参数化SQL
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static DataSet ParmaQuery<T>(string sql, T parameters)
        {
            // Each call opens and disposes its own connection.
            using (var connection = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                using (var command = new System.Data.SqlClient.SqlCommand(sql, connection))
                {
                    var ds = new DataSet();
                    connection.Open();

                    // 1. 匹配SQL中的参数 (@CaseType, @CaseCode, @CaseName)
                    var sqlParams = Regex.Matches(sql, @"@\w+");
                    if (parameters != null)
                    {
                        // 获取对象类型和属性
                        var properties = typeof(T).GetProperties();

                        foreach (Match match in sqlParams)
                        {
                            string paramName = match.Value.TrimStart('@');
                            if (command.Parameters.Contains("@" + paramName))
                                continue;

                            // 匹配对象属性 (忽略大小写)
                            var prop = properties.FirstOrDefault(p =>
                                p.Name.Equals(paramName, StringComparison.OrdinalIgnoreCase));

                            if (prop != null)
                            {
                                // A null property value is sent as DBNull, so the parameter still
                                // counts as supplied.
                                object value = prop.GetValue(parameters) ?? DBNull.Value;
                                command.Parameters.AddWithValue("@" + paramName, value);
                            }
                            else
                            {
                                // 参数在对象中不存在时，设为NULL
                                command.Parameters.AddWithValue("@" + paramName, DBNull.Value);
                            }
                        }
                    }
                    else
                    {
                        // With no parameter object, every placeholder is bound to NULL so the
                        // command can still run.
                        foreach (Match match in sqlParams)
                        {
                            string paramName = match.Value.TrimStart('@');
                            if (command.Parameters.Contains("@" + paramName))
                                continue;
                            command.Parameters.AddWithValue("@" + paramName, DBNull.Value);
                        }
                    }

                    // 2. 执行查询
                    var sqlDataAdapter = new System.Data.SqlClient.SqlDataAdapter(command);
                    sqlDataAdapter.Fill(ds, "ds");
                    return ds;
                }
            }
        }

        /// <summary>
        /// 生成批量插入或者更新SQL，ID为空时插入，反之更新
        /// </summary>
        /// <param name="dt">数据</param>
        /// <param name="ids">ID集合</param>
        /// <param name="IsHaveGUID">是否有和ID相同值的GUID字段</param>
        /// <param name="type">0默认生成插入SQL时没有值还是会插入默认值,1时没有值则不插入</param>
        /// <returns></returns>
        public static string TurnBatchInserOrUpdateSql(DataTable dt, out string ids, string IsHaveGUID = "Y", int type = 0)
        {
            // Writes one statement per row of dt. A row with a blank FID becomes an INSERT; any
            // other row becomes an UPDATE keyed by its FID. The type argument decides whether
            // blank values are written.
            string sqlString = "";//最终的SQL
            string tempKey = "";//用于拼接需要处理的字段
            string tempValue = "";//用于拼接需要处理的字段值
            string pxh = "0";//排序
            object value;
            bool HaveKey = true;
            ids = "";
            // Only columns that exist both in the database table and in dt are written, and any
            // other column in dt is ignored. If the table name is unknown, this list is empty.
            DataTable ColumnTable = SearchTableField(dt.TableName);
            // Adds FID when it is missing, so every row reads a blank FID and is inserted.
            if (!dt.Columns.Contains("FID"))
            {
                dt.Columns.Add(new DataColumn("FID", typeof(string)));
            }
            foreach (DataRow dr in dt.Rows)
            {
                if (dt.Columns.Contains("pxh排序号"))
                {
                    pxh = dr["pxh排序号"].ToString();
                }

                tempKey = tempValue = "";
                // True when FID is blank (DBNull also gives ""), which selects the INSERT form
                // below.
                HaveKey = string.IsNullOrWhiteSpace(dr["FID"].ToString());
                foreach (DataRow dw in ColumnTable.Rows)
                {
                    var ColumnName = dw[0].ToString();
                    if (dt.Columns.Contains(ColumnName) && ColumnName != "FID")
                    {
                        // DBNull turns into "", so nulls are written as ''. Single quotes are
                        // doubled, so O'Brien becomes 'O''Brien'. After ToString the value is
                        // never null, so with type 0 every matched column is written.
                        value = dr[ColumnName].ToString().Replace("'", "''");
                        bool HandleValue = value != null;
                        if (type == 1)
                        {
                            // With type 1, blank values are skipped: an insert leaves the column
                            // to its default and an update keeps the stored value.
                            HandleValue = !string.IsNullOrWhiteSpace(value.ToString());
                        }
                        if (HandleValue)
                        {
                            if (HaveKey)
                            {
                                // Insert builds "A,B," and "'1','2',"; update builds
                                // "A='1',B='2',". The trailing commas are handled by
                                // TurnSingleInsertOrUpdateSQL.
                                tempKey = tempKey + ColumnName + ",";
                                tempValue = tempValue + "'" + value + "',";
                            }
                            else
                            {
                                tempKey = tempKey + ColumnName + "='" + value + "',";
                            }
                        }
                    }
                }
                string tempId = "";
                ///dataID 存放的值可以是单个数据或者多个数据
                var DataIDs = Transformation.TrimLastComma(dr["FID"].ToString());
                // Each statement ends in ";", so the joined text runs as one batch.
                sqlString = sqlString + TurnSingleInsertOrUpdateSQL(dt.TableName, DataIDs, tempKey, out tempId, IsHaveGUID, tempValue);
                // Collects each row's FID or new GUID into a comma-joined list that is returned
                // through ids.
                ids = ids + tempId+",";
            }
            ids = Transformation.TrimLastComma(ids);
            return sqlString;
        }


        /// <summary>
        /// 拼装单条插入或者修改的SQL语句
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="DataID">为空时插入，反之为更新数据ID</param>
        /// <param name="OperateField">需要操作的字段</param>
        /// <param name="OperateFieldValue">需要插入的字段值只有插入时用到</param>
        /// IsHaveGUID是否有相同ID的GUID值的列
        /// <param name="id">插入或者修改的ID</param>
        /// <returns></returns>
        public static string TurnSingleInsertOrUpdateSQL(string TableName, string DataID, string OperateField, out string id, string IsHaveGUID, string OperateFieldValue = "")
        {
            string str;
            // A non-blank DataID produces an UPDATE; otherwise an INSERT is built. For an UPDATE,
            // OperateField must hold at least one assignment.
            if(!string.IsNullOrWhiteSpace(DataID))
            {
                OperateField = Transformation.TrimLastComma(OperateField);
                long iid = 0;
                string iidsql = "";
                string fidsql;
                // DataID "42" parses and gives "where FID=42". Text that does not parse, or "0",
                // is quoted and also tried against FGUID: "a1b2" gives "where FID='a1b2' or
                // FGUID='a1b2' ".
                long.TryParse(DataID, out iid);
                if(iid == 0)
                {
                    string quotedId = "'" + DataID.Replace("'", "''") + "'";
                    fidsql = quotedId;
                    iidsql = iidsql + " or FGUID=" + quotedId + " ";
                }
                else
                {
                    fidsql = iid.ToString();
                }
               
                str = "update  " + TableName + " set " + OperateField + " where FID=" + fidsql + iidsql + ";";
                TableName = "";
            }
            else
            {
                // A new GUID in "N" format (32 hex digits, no hyphens). It is returned through id
                // even when IsHaveGUID is not "Y", in which case it is not stored.
                DataID = Guid.NewGuid().ToString("N");
                if (IsHaveGUID == "Y")
                {
                    // Depends on the caller's trailing commas: "A,B," plus "FGUID" gives
                    // "A,B,FGUID", and the values end with the quoted GUID.
                    OperateFieldValue = OperateFieldValue + "'" + DataID + "'";
                    OperateField = OperateField + "FGUID";
                }
                else
                {
                    // Without the GUID column, only the trailing commas are trimmed.
                    OperateFieldValue = OperateFieldValue.TrimEnd(',');
                    OperateField = OperateField.TrimEnd(',');
                }

                str = "INSERT INTO " + TableName + " (" + OperateField + ") VALUES (" + OperateFieldValue + ");";
            }
            DataID = Transformation.TrimLastComma(DataID);
            id = DataID;
            return str;
        }
        /// <summary>
        /// 单条删除或者批量删除SQL生成
        /// </summary>
        /// <param name="ids">多个逗号隔开</param>
        /// <param name="TableName">表名</param>
        /// <returns></returns>
        public static string TurnDeleteData(string ids, string TableName = "")
        {
            string Sql = "";
            // Turns a comma list into a quoted IN list: "1,2" gives "in('1','2')". Spaces are
            // kept, so "1, 2" gives '1',' 2'.
            ids = ids.Replace("'", "''").Replace(",", "','");
            // A blank TableName returns "", which ExecuteSQL treats as nothing to run and answers
            // with 0.
            if (string.IsNullOrWhiteSpace(TableName))
            {
            }
            else
            {
                Sql = "delete from " + TableName + " where FID in('" + ids + "');";
            }
            return Sql;
        }
        /// <summary>
        /// 查询数据库中表的字段
        /// </summary>
        /// <param name="TableName"></param>
        /// <returns></returns>
        public static DataTable SearchTableField(string TableName)
        {
            DataTable dt = null;
            // A cache hit returns the stored column list without querying the database.
            if (ALLDataBaseTables != null && ALLDataBaseTables.Tables.Contains(TableName))
            {
                foreach (DataTable dr in ALLDataBaseTables.Tables)
                {
                    if (dr.TableName == TableName)
                    {
                        dt = dr;
                    }
                }
            }
            else
            {
                // The table name is sent as a parameter. An unknown table returns no rows, and
                // that empty list is cached as well.
                string sql = "select b.name from   sys.tables a left join sys.columns b on b.object_id = a.object_id where a.name= @TableName  ";
                // The result is copied because a DataTable can belong to only one DataSet, and the
                // original belongs to the one that Query returned.
                var ColumnTable = Query(sql, new System.Data.SqlClient.SqlParameter("@TableName", TableName ?? "")).Tables[0].Copy();
                // Renames the copy from "ds" to the table name so the Contains lookup above finds
                // it next time.
                ColumnTable.TableName = TableName;
                if (ALLDataBaseTables == null)
                {
                    ALLDataBaseTables = new DataSet();
                }
                ALLDataBaseTables.Tables.Add(ColumnTable);
                dt = ColumnTable;
            }
            return dt;
        }
        #endregion

        #region  数据库操作

        /// <summary>
        /// 执行一条 SQL语句,最好能重载这个方法以参数传入，避免SQL注入
        /// </summary>
        /// <param name="SQL">要执行的SQL</param>
        /// <param name="_byte">二进制存入数据库</param>
        /// <returns></returns>
        public static int ExecuteSQL(string SQL,byte[] _byte = null)
        {
            // Blank SQL returns 0 without opening a connection.
            if (string.IsNullOrWhiteSpace(SQL))
            {
                return 0;
            }
            else
            {
                // Generated SQL wraps every value in quotes, so a column value of @File arrives as
                // '@File'. Unquoting it lets the value bind to the byte parameter. If no bytes are
                // given, SQL that still uses @File fails because the variable is undeclared.
                SQL = SQL.Replace("'@File'", "@File");
                using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(SQL, conn))
                    {
                        try
                        {
                            if (_byte != null)
                            {
                                cmd.Parameters.AddRange(new System.Data.SqlClient.SqlParameter[] { new System.Data.SqlClient.SqlParameter("@File", _byte) });
                            }
                            conn.Open();
                            return cmd.ExecuteNonQuery();
                        }
                        catch (System.Data.SqlClient.SqlException E)
                        {
                            conn.Close();
                            throw E;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 执行一条 SQL语句
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static System.Data.DataSet Query(string SQL)
        {
            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                System.Data.DataSet ds = new System.Data.DataSet();
                try
                {
                    conn.Open();
                    // A SqlException is rethrown as a plain Exception carrying only its message,
                    // so callers cannot catch SqlException or read its error number.
                    System.Data.SqlClient.SqlDataAdapter sqlDataAdapter = new System.Data.SqlClient.SqlDataAdapter(SQL, conn);
                    sqlDataAdapter.Fill(ds, "ds");
                    return ds;
                }
                catch (System.Data.SqlClient.SqlException E)
                {
                    throw new Exception(E.Message);
                }
            }
        }


        /// <summary>
        /// 执行带参数的SQL语句
        /// </summary>
        /// <param name="SQLString">语句</param>
        /// <param name="parameters">参数</param>
        /// <returns></returns>
        public static System.Data.DataSet Query(string SQLString, params System.Data.SqlClient.SqlParameter[] parameters)
        {
            using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                System.Data.DataSet ds = new System.Data.DataSet();
                try
                {
                    conn.Open();
                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(SQLString, conn))
                    {
                        // Calling Query(sql, null) passes a null array, and this check skips
                        // binding in that case.
                        if (parameters != null)
                        {
                            // The command keeps these SqlParameter objects, so the same instances
                            // cannot be passed to another command.
                            cmd.Parameters.AddRange(parameters);
                        }
                        System.Data.SqlClient.SqlDataAdapter sqlDataAdapter = new System.Data.SqlClient.SqlDataAdapter(cmd);
                        sqlDataAdapter.Fill(ds, "ds");
                        return ds;
                    }
                }
                catch (System.Data.SqlClient.SqlException E)
                {
                    throw new Exception(E.Message);
                }
            }
        }


        /// <summary>
        /// 生成可以用于分页的分页语句
        /// </summary>
        /// <param name="orignSql">原始SQL</param>
        /// <param name="condition">查询条件实体</param>
        /// <param name="sql">当前数据库连接</param>
        /// <param name="count">当前条件下有多少条数据</param>
        /// <param name="mainTable">当前查询的主表</param>
        /// <param name="withSql">with查询语句</param>
        /// <returns></returns>
        public static string MakeSqlPage(string orignSql, object condition, System.Data.SqlClient.SqlConnection sql, ref int count, string mainTable = "", string withSql = "")
        {
            try
            {
                // Only BaseModel conditions are paged. Any other condition returns the SQL
                // unchanged and leaves count as it was.
                BaseModel baseModel = condition as BaseModel;
                if (baseModel == null)
                    return orignSql;
                // The count query keeps everything from "from mainTable" onward. For "select x
                // from T where y=@y order by x" with mainTable "T", it becomes "select count(1) as
                // Id from T where y=@y". If that text is not found, Substring throws and the outer
                // catch returns the SQL unpaged.
                string countSql = String.Format("select count(1) as Id " + orignSql.Substring(orignSql.ToLower().IndexOf("from " + mainTable.ToLower())));
                if (countSql.ToLower().LastIndexOf("order by") != -1)
                {
                    countSql = countSql.Substring(0, countSql.ToLower().LastIndexOf("order by"));
                }
                try
                {
                    // Dapper binds the condition's properties as parameters and reads the first
                    // column.
                    count = sql.QueryFirstOrDefault<int>(withSql + countSql, condition); //获取数据总量
                }
                catch (Exception)
                {
                    // The second attempt looks for "from" followed directly by mainTable with no
                    // space. If it fails too, count keeps its incoming value.
                    countSql = String.Format("select count(1) as Id " + orignSql.Substring(orignSql.ToLower().IndexOf("from" + mainTable.ToLower())));
                    if (countSql.ToLower().LastIndexOf("order by") != -1)
                    {
                        countSql = countSql.Substring(0, countSql.ToLower().LastIndexOf("order by"));
                    }
                    try
                    {
                        count = sql.QueryFirstOrDefault<int>(withSql + countSql, condition); //获取数据总量
                    }
                    catch (Exception)
                    {
                    }
                }
                // Cuts at the last ";", dropping it and anything after it, so the OFFSET clause
                // can be appended.
                if (orignSql.LastIndexOf(";") != -1)
                {
                    orignSql = orignSql.Substring(0, orignSql.LastIndexOf(";"));//有;的话先去掉
                }
                // Writes the defaults back into the condition object, so the caller sees page 1
                // and limit 999.
                if (baseModel.page <= 0)
                    baseModel.page = 1;
                if (baseModel.limit <= 0)
                    baseModel.limit = 999;
                orignSql = withSql + orignSql;
                // Page 3 with limit 20 gives "OFFSET 40 ROWS FETCH NEXT 20 ROWS ONLY". SQL Server
                // accepts OFFSET only after an ORDER BY, so orignSql must end with one.
                orignSql += String.Format(" OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY ", baseModel.limit * (baseModel.page - 1), baseModel.limit);
                return orignSql;
            }
            catch (Exception)
            {
                // Any other failure returns the SQL unpaged.
                return orignSql;
            }
        }
        #endregion
    }

}
