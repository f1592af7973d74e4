/*
 * Imports consignee and address details from an uploaded Excel sheet onto existing waybills, all
 * inside one SQL transaction. ImportWayBill_Address resolves the upload under the configured
 * import folder, uses IsInsideFolder to reject paths that resolve outside it, reads the sheet into
 * a DataTable, and then updates each waybill and logs the change. Any failure throws before
 * Commit, so the transaction is rolled back when the connection is disposed, and no row of the
 * sheet is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.IO;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using Dapper;
using System.Data;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 导入地址
    /// </summary>
    public class ImportTool
    {
        /// <summary>
        /// 导入运单地址表数据
        /// </summary>
        public static bool ImportWayBill_Address(UserSession userSession, ImportWayBillModel importWayBill)
        {
            // Only ever returned as true; every failure is reported by throwing, not by returning
            // false.
            bool isSuccess = false;
            try
            {
                if (string.IsNullOrWhiteSpace(importWayBill.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }
                string basePath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                // The relative FilePath is appended directly to the base path, so the base value
                // must end with a separator for the two to join correctly.
                string filePath = string.Format("{0}{1}", basePath, importWayBill.FilePath);
                // A relative path containing ".." can point outside the base folder once resolved;
                // the check runs before any file access.
                if (!IsInsideFolder(basePath, filePath))
                {
                    throw new Exception("文件路径不正确!");
                }
                if (!File.Exists(filePath))
                {
                    throw new Exception("找不到上传文件!");
                }
                DataTable dataTable = new DataTable();
                List<BatchWaybillImage> list = new List<BatchWaybillImage>();
                int col;
                // One specific LoginCompany value reads eight columns, the extra one being the
                // remarks column; every other company reads seven.
                if (userSession.LoginCompany == "示例公司")
                {
                    col = 8;
                    ExcelHeper.ReadExcel_Address(filePath, ref dataTable, 0, col);
                }
                else
                {
                    col = 7;
                    ExcelHeper.ReadExcel_Address(filePath, ref dataTable, 0, col);
                }

                //判断数据是否为空
                if (dataTable == null || dataTable.Rows.Count == 0)
                    throw new Exception("文件内容为空!");
                List<string> title_model = new List<string>
                {
                    "收货单号","收货人","电话","省","市","邮编","地址"
                };
                if (userSession.LoginCompany == "示例公司")
                {
                    title_model.Add("备注");
                }
                // Declared outside the using block but only committed inside it; if an exception
                // escapes before Commit, disposing the connection rolls the uncommitted work back.
                IDbTransaction trans = null;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();

                    trans = conn.BeginTransaction();

                    #region 导入运单地址
                    // Seeded from the first row so the loop can tell when the bill number changes
                    // between consecutive rows.
                    string billNumber = dataTable.Rows[0]["收货单号"].ToString().Trim();
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        string strSql = "";
                        DataRow dataRow = dataTable.Rows[i];
                        // Only the first row of each run of equal bill numbers is imported. For
                        // rows A, A, B, A the loop handles rows 1, 3 and 4; row 2 is skipped, but
                        // the second run of A is handled again.
                        if (i == 0 || (dataRow["收货单号"].ToString().Trim() != billNumber))
                        {
                            billNumber = dataRow["收货单号"].ToString().Trim();

                            #region 组建运单model
                            WayBillModel tempWaybill = new WayBillModel();
                            tempWaybill.Number = billNumber;
                            if (!string.IsNullOrWhiteSpace(dataRow["收货人"].ToString().Trim()))
                            {
                                tempWaybill.Consignees = dataRow["收货人"].ToString().Trim();
                            }
                            if (!string.IsNullOrWhiteSpace(dataRow["电话"].ToString().Trim()))
                            {
                                tempWaybill.Tel = dataRow["电话"].ToString().Trim();
                            }
                            if (!string.IsNullOrWhiteSpace(dataRow["省"].ToString().Trim()))
                            {
                                tempWaybill.State = dataRow["省"].ToString().Trim();
                            }
                            if (!string.IsNullOrWhiteSpace(dataRow["市"].ToString().Trim()))
                            {
                                tempWaybill.City = dataRow["市"].ToString().Trim();
                            }
                            if (!string.IsNullOrWhiteSpace(dataRow["邮编"].ToString().Trim()))
                            {
                                tempWaybill.Postcode = dataRow["邮编"].ToString().Trim();
                            }
                            if (!string.IsNullOrWhiteSpace(dataRow["地址"].ToString().Trim()))
                            {
                                tempWaybill.Address = dataRow["地址"].ToString().Trim();
                            }
                            // Remarks are read only for that same company and only if the sheet
                            // actually has the column, so a seven-column sheet does not fail here.
                            if (userSession.LoginCompany == "示例公司" && dataTable.Columns.Contains("备注"))
                            {
                                if(!string.IsNullOrWhiteSpace(dataRow["备注"].ToString().Trim()))
                                    tempWaybill.Remarks = dataRow["备注"].ToString().Trim();
                            }
                            #endregion

                            strSql = @"select FID Id,FNUMBER as Number,FConsignees as Contacts,FTEL as Tel,
                            FSTATE as State,FCITY as City,FPOSTCODE as Postcode,FADDRESS as Address, FSTATUS Status 
                            from T_SAL_WAYBILL where FNUMBER = @Number";
                            //查询运单是否已经有地址信息，已有则提示无法导入
                            WayBillModel waybill = conn.QueryFirstOrDefault<WayBillModel>(strSql, new { Number = billNumber }, trans);
                            // For companies other than that one, any non-blank address field
                            // already stored blocks the whole import; that company may overwrite
                            // existing addresses.
                            if (waybill != null && userSession.LoginCompany != "示例公司" && 
                                (!string.IsNullOrWhiteSpace(waybill.Consignees) || !string.IsNullOrWhiteSpace(waybill.Tel)
                                || !string.IsNullOrWhiteSpace(waybill.State) || !string.IsNullOrWhiteSpace(waybill.City)
                                || !string.IsNullOrWhiteSpace(waybill.Postcode) || !string.IsNullOrWhiteSpace(waybill.Address)))
                            {
                                throw new Exception(string.Format("运单{0}已有地址信息，不可再导入数据", billNumber));
                            }
                            // A missing waybill or a null Id both give 0, which the next check
                            // turns into an error naming the bill number.
                            int waybillId = (waybill != null && waybill.Id != null) ? System.Convert.ToInt32(waybill.Id) : 0;
                            if (waybillId <= 0)
                            {
                                throw new Exception(string.Format("运单{0}不存在，不可导入地址信息", billNumber));
                            }

                            tempWaybill.Id = waybillId;
                            tempWaybill.ModifierId = userSession.UserId;
                            tempWaybill.ModifyDate = DateTime.Now.ToString();
                            // The update's SET and WHERE clauses come from this helper based on
                            // the populated model; a null result aborts the import.
                            SearchFormateModel model = CommonFunctionHelper.GetSearchFormate<WayBillModel>(tempWaybill);
                            if (model == null) throw new Exception("修改内容不能为空！");
                            strSql = string.Format(@"Update T_SAL_WAYBILL set {0}
                                                                where  {1};", model.UpdateField, model.PKField);
                            // tempWaybill supplies the query parameters, so its Id is what the
                            // generated key condition binds to.
                            int rst = conn.Execute(strSql, tempWaybill, trans);
                            // The operation log is written only when at least one row was updated,
                            // inside the same transaction as the update.
                            if (rst > 0)
                            {
                                #region 插入操作记录表
                                OperationLogModel operationLog = new OperationLogModel
                                {
                                    UserId = importWayBill.CreaterId,
                                    BillId = waybillId,
                                    TableName = DBTableName.WAYBILL,
                                    OperateDate = DateTime.Now.ToString(),
                                    OperateType = OperationLogType.Modify,
                                    Contents = string.Format("导入运单地址{0}", waybillId),
                                    JsonData = JsonConvert.SerializeObject(tempWaybill)
                                };
                                CommonDALHelper.WriteOperateLog(operationLog, conn, trans);
                                #endregion
                            }
                        }
                    }
                    #endregion

                    // Reached only when every distinct bill in the sheet passed its checks, so the
                    // import succeeds or fails as a whole.
                    trans.Commit();
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return isSuccess;
        }

        private static bool IsInsideFolder(string basePath, string filePath)
        {
            // An empty base path falls back to the current directory. Trailing separators are
            // removed and exactly one is added back, so a base of C:\import does not match a file
            // under C:\import2.
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullFile = Path.GetFullPath(filePath);
            // The comparison ignores case, so two paths that differ only in letter case count as
            // inside the folder.
            return fullFile.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }
    }
}
