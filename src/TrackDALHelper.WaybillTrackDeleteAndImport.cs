/*
 * Deletes a single waybill track record and bulk-imports waybill tracks from an uploaded Excel
 * sheet into T_SAL_WAYBILL_T. Deletion removes a row by its FID. When a row was removed, it writes
 * an operation log on the same connection. The import builds the file path under the configured
 * import folder and checks it with IsInImportFolder. It then reads the sheet and checks for three
 * required headings. For each row it validates the values, resolves the track and waybill ids, and
 * appends a delete-then-insert pair to one SQL batch. The batch runs in a single transaction only
 * after every row passes, so any bad row throws before anything is written.
 */
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace MIROVIA.Services.LY.DAL
{
    public partial class TrackDALHelper
    {
        /// <summary>
        /// 删除轨迹
        /// </summary>
        public static bool DelWayBillTrack(SupportTrackModel supportTrackModel)
        {
            // Stays false when no row matched the Id, so callers can tell that nothing was
            // deleted.
            bool result = false;
            try
            {
                // A null model, a null Id or an Id below 1 is rejected before any connection is
                // opened.
                if (supportTrackModel == null || supportTrackModel.Id == null || supportTrackModel.Id < 1)
                {
                    throw new Exception("传入的参数不对，轨迹Id不允许为空！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Dapper binds @Id from the model's Id property.
                    string sql = string.Format(@"delete T_SAL_WAYBILL_T  where FID = @Id;");
                    int recordCount = conn.Execute(sql, supportTrackModel);
                    result = recordCount > 0;
                    // The log entry is written on the same open connection with no transaction,
                    // and only when at least one row was removed.
                    if(result)
                    {
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = supportTrackModel.CreaterId,
                            BillId = recordCount,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "删除运单轨迹",
                            Contents = string.Format("删除运单{0}的轨迹：{1}", supportTrackModel.WayBillId, supportTrackModel.TrackName),
                            JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(supportTrackModel),
                        }, conn, null);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the validation message above, reaches the caller as an
                // exception rather than as a false result.
                throw ex;
            }
            return result;
        }


        /// <summary>
        /// 批量轨迹
        /// </summary>
        public static bool BatchAddTrack(UserSession userSession, ImportWayBillModel importWayBill)
        {
            bool result = false;
            try
            {
                if (string.IsNullOrWhiteSpace(importWayBill.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }
                string importFolder = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                // Plain concatenation with no separator added, so folder "D:\Import\" and FilePath
                // "a.xlsx" give "D:\Import\a.xlsx".
                string destinationPath = string.Format("{0}{1}", importFolder, 
                    importWayBill.FilePath);

                // Rejects any path that resolves outside the import folder, for example through
                // ".." segments.
                if (!IsInImportFolder(importFolder, destinationPath))
                {
                    throw new Exception("文件路径不对!");
                }

                if (!System.IO.File.Exists(destinationPath))
                {
                    throw new Exception("找不到上传文件!");
                }

                //导入文件
                DataTable dt = new DataTable();
                ExcelHeper.ReadExcelFileFromRow(destinationPath, ref dt, 0, 0);
                // The column names produced here are what the heading check below matches against.
                if (dt == null || dt.Rows.Count == 0) throw new Exception("文件内容为空!");
                
                // Every sheet must contain these three headings: waybill number, track name and
                // track date.
                List<string> listExcelTitle = new List<string>();
                listExcelTitle.Add("单号");               
                listExcelTitle.Add("轨迹名称");
                listExcelTitle.Add("轨迹日期");
                List<string> listErrorMsg = new List<string>();//--保存错误消息
                foreach (var item in listExcelTitle)//--检查标题是否匹配
                {
                    bool findTitle = false;

                    foreach (System.Data.DataColumn column in dt.Columns)
                    {
                        // The comparison ignores case, and extra columns in the sheet are ignored.
                        if (string.Compare(column.ColumnName.ToUpper(), item, true)==0)
                        {
                            findTitle = true;
                            break;
                        }
                    }

                    if (!findTitle)
                    {
                        listErrorMsg.Add(item);
                    }
                }

                // All missing headings are reported together in one message, joined by ";".
                if (listErrorMsg.Count > 0)
                {
                    throw new Exception(String.Format("列{0} 没有找到! ",string.Join(";",listErrorMsg)));
                }
                IDbTransaction transaction = null;
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The connection must be open before BeginTransaction further down.
                    if (sqlConnection.State == System.Data.ConnectionState.Closed) sqlConnection.Open();

                    // Collects the whole batch; nothing is sent to the database until every row
                    // has been validated.
                    string sqlCmd = "";
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {

                        DataRow dr = dt.Rows[i];

                        string InvoiceNumber = Convert.ToString(dr["单号"]).Trim();
                        string TrackName = Convert.ToString(dr["轨迹名称"]).Trim();
                        string strTrackDate = Convert.ToString(dr["轨迹日期"]).Trim();

                        // Spaces and line breaks are removed anywhere in the number and the name.
                        // The date only loses line breaks, so the space in "2024-01-05 10:30"
                        // survives.
                        InvoiceNumber = InvoiceNumber.Replace("\r", "").Replace("\n", "").Replace(" ", "");
                        TrackName = TrackName.Replace("\r", "").Replace("\n", "").Replace(" ", "");
                        strTrackDate = strTrackDate.Replace("\r", "").Replace("\n", "").Trim();

                        if (string.IsNullOrWhiteSpace(InvoiceNumber))
                        {
                            // The reported row number is i+1, counting data rows from 1.
                            throw new Exception(String.Format("第{0}行[单号]没有值! ", (i + 1)));
                        }

                        if (string.IsNullOrWhiteSpace(TrackName))
                        {
                            throw new Exception(String.Format("第{0}行[轨迹名称]没有值! ", (i + 1)));
                        }

                        if (string.IsNullOrWhiteSpace(strTrackDate))
                        {
                            throw new Exception(String.Format("第{0}行[轨迹日期]没有值! ", (i + 1)));
                        }
                        string sql = "";

                        // The name must match a support-info entry of type 11.
                        // QueryFirstOrDefault<int> returns 0 when there is no match, hence the > 0
                        // test.
                        sql = "select FID from T_BD_SUPPORTINFO   where FSUPPORTINFOTYPEID=11 and FNAME=@Name;";
                        int trackId = sqlConnection.QueryFirstOrDefault<int>(sql, new { Name = TrackName });
                        if (!(trackId > 0))
                        {
                            throw new Exception(string.Format("第{0}行[轨迹名称]不对，请录入基础资料里的轨迹名称! ", (i + 1)));
                        }

                        // A waybill number with no match also yields 0 and is rejected.
                        sql = "select FID from T_SAL_WAYBILL   where FNUMBER=@Number;";
                        int waybillId = sqlConnection.QueryFirstOrDefault<int>(sql, new { Number = InvoiceNumber });
                        if (!(waybillId > 0))
                        {
                            throw new Exception(string.Format("第{0}行[单号]在系统中找不到，请检查单号! ", (i + 1)));
                        }
                        DateTime dtTrackDate = new DateTime();
                        // Parsing uses the current culture. Dates more than five years before now
                        // get the same message as unparseable text.
                        if (DateTime.TryParse(strTrackDate, out dtTrackDate))
                        {
                            if (dtTrackDate < DateTime.Now.AddYears(-5))
                            {
                                throw new Exception(string.Format("第{0}行[轨迹日期]格式不对，请检查! ", (i + 1)));
                            }
                        }
                        else
                        {
                            throw new Exception(string.Format("第{0}行[轨迹日期]格式不对，请检查! ", (i + 1)));
                        }

                        // Deleting first means re-importing the same waybill and track pair
                        // replaces the existing row instead of adding a second one.
                        sqlCmd += string.Format("delete from T_SAL_WAYBILL_T where FWAYBILLID={0} and FTRACKID={1};", waybillId,trackId);
                        // The parsed track date is stored as FCREATEDATE, formatted by
                        // DateTime.ToString in the current culture.
                        sqlCmd += string.Format(@"insert T_SAL_WAYBILL_T(FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE) select '{0}',{1},{2},'{3}'; ", waybillId, trackId, userSession.UserId, dtTrackDate);

                    }
                    if (sqlCmd.Length < 1) return false;
                    // The transaction starts only after every row is validated, so all pairs
                    // commit together or none do.
                    transaction = sqlConnection.BeginTransaction();
                    var recordCount = sqlConnection.QueryFirstOrDefault<int>(sqlCmd, null, transaction);
                    transaction.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // If the batch fails before Commit, disposing the connection discards the
                // uncommitted transaction.
                throw ex;
            }
            return result;
        }

        private static bool IsInImportFolder(string folder, string path)
        {
            // An empty folder setting falls back to the current directory. Both paths are
            // normalized with GetFullPath before comparing.
            string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            // The trailing separator stops a sibling such as "Import2" from matching a root of
            // "Import".
            if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                root += System.IO.Path.DirectorySeparatorChar;
            }
            // The prefix test ignores case and uses ordinal comparison.
            return System.IO.Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }


    }
}
