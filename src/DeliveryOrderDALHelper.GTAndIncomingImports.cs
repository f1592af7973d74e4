/*
 * Imports delivery orders into T_SAL_Deliver from two spreadsheet layouts, exports selected
 * containers' deliveries through an Excel template, and queries delivery lines with a per-line
 * summary of their deliveries. Both imports follow the same steps. They resolve the upload path
 * with GetImportFileName, read the sheet and check the required headers. They then insert every
 * row inside one transaction on one connection, checking for duplicates before each insert.
 * Operation log entries are gathered during the loop and written only after commit. The query
 * method moves several filter fields off the caller's model before building its SQL, so those
 * fields are null on that object afterwards.
 */
using System;
using System.IO;
using System.Web;
using System.Data;
using System.Linq;
using System.Security;
using System.Data.SqlClient;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;


namespace MIROVIA.Services.LY.DAL
{
    public partial class DeliveryOrderDALHelper
    {
        /// <summary>
        /// 拼接导入文件路径，路径必须位于导入目录之内，否则返回null
        /// </summary>
        private static string GetImportFileName(string filePath)
        {
            // When the setting is missing, the base becomes empty and the file path is resolved
            // against the process's current directory.
            string basePath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath) ?? "";
            // Plain concatenation with no separator added: base "D:\imp\" plus "a.xlsx" gives
            // "D:\imp\a.xlsx". This unnormalized string is what callers receive.
            string fileName = string.Format("{0}{1}", basePath, filePath);
            try
            {
                // Both sides are normalized with GetFullPath before comparing, so ".." segments
                // are judged by where the path really lands. For example, base "C:\imp\" plus
                // "..\x.xlsx" resolves to "C:\x.xlsx" and is rejected.
                string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
                bool isFolder = string.IsNullOrEmpty(basePath)
                    || basePath.EndsWith(Path.DirectorySeparatorChar.ToString())
                    || basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString());
                // Gives a folder base a trailing separator so that a sibling such as
                // "C:\imp2\a.xlsx" cannot match the prefix "C:\imp". GetFullPath(".") returns the
                // current directory without one.
                if (isFolder && !baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseFull += Path.DirectorySeparatorChar;
                }
                string fileFull = Path.GetFullPath(fileName);
                // The resolved file must be strictly longer than the base and start with it,
                // compared case-insensitively. A path that resolves to the base itself fails the
                // length test.
                if (fileFull.Length <= baseFull.Length || !fileFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }
            catch (Exception)
            {
                // GetFullPath throws on malformed or illegal paths; such failures are reported as
                // null, the same as a path outside the base.
                return null;
            }
            return fileName;
        }
        /// <summary>
        /// 导入派送运单GT柜
        /// </summary>
        /// <param name="channelNo">交接单模型</param>
        /// <param name="userSession">登录信息</param>
        /// <returns>判断是否插入成功</returns>
        public static bool ImportDeliveryOrder_GT(ChannelNo channelNo, UserSession userSession)
        {
            // Becomes true only after commit; every failure path throws rather than returning
            // false.
            bool isImport = false;
            try
            {
                if (string.IsNullOrWhiteSpace(channelNo.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }
                // Null here means the path escaped the import folder or could not be resolved.
                // Both cases are reported as a missing file.
                string fileName = GetImportFileName(channelNo.FilePath);

                if (fileName == null || !File.Exists(fileName))
                {
                    throw new Exception("找不到上传文件!");
                }
                DataTable dt = new DataTable();
                ExcelHeper.ReadExcelFileFromRow(fileName, ref dt, 0, 0);
                if (dt == null ||dt.Rows.Count == 0) throw new Exception("文件内容为空!");

                // Lists every header the row loop indexes. The check runs before any database
                // work, so a file with several missing columns fails with one message naming them
                // all instead of failing partway through inserts.
                List<string> excelColumnList = new List<string>();
                excelColumnList.Add("顾客简称");
                excelColumnList.Add("唛头");
                excelColumnList.Add("内部柜号");
                excelColumnList.Add("船公司柜号");
                excelColumnList.Add("件数");
                excelColumnList.Add("重量");
                excelColumnList.Add("立方");
                excelColumnList.Add("尺寸");
                excelColumnList.Add("品名");
                excelColumnList.Add("姓名");
                excelColumnList.Add("电话");
                excelColumnList.Add("地址");
                excelColumnList.Add("邮编");
                excelColumnList.Add("价值");
                excelColumnList.Add("备注");
                excelColumnList.Add("所属订单");
                excelColumnList.Add("状态");

                List<string> notExistColumnNameList = new List<string>();

                foreach (string item in excelColumnList)
                {
                    bool isExist = false;
                    foreach (DataColumn column in dt.Columns)
                    {
                        // Case-insensitive comparison, so headers differing only in letter case
                        // pass; spaces are not trimmed.
                        if (string.Compare(column.ColumnName, item, true) == 0)
                        {
                            isExist = true;
                            break;
                        }
                    }
                    if (!isExist)
                    {
                        notExistColumnNameList.Add(item);
                    }
                }
                if (notExistColumnNameList.Count > 0)
                {
                    // For example, a sheet lacking 邮编 and 状态 produces a message listing "邮编;状态".
                    throw new Exception(string.Format("列{0} 没有找到! ", string.Join(";", notExistColumnNameList)));
                }

                IDbTransaction transaction = null;
                List<OperationLogModel> operationLogList = new List<OperationLogModel>();

                List<PostcodeStateModel> postcodeStateList = new List<PostcodeStateModel>();
                // The postcode-to-state table is loaded only for one login company code; for any
                // other company an empty list reaches PostCodeArea.
                if (userSession.LoginCompany == "ENT")
                {
                    postcodeStateList = WayBillDALHelper.QueryPostcodeState(new PostcodeStateModel());
                }

                // One connection and one transaction cover the whole file. Any exception leaves
                // the loop before Commit, and disposing the connection rolls back the uncommitted
                // work, so a file imports all of its rows or none.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();

                    string sql_in = "";

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow row = dt.Rows[i];
                        // Convert.ToString turns DBNull cells into empty strings, so blank cells
                        // become "" rather than null. Only some fields are trimmed.
                        string customerName = Convert.ToString(row["顾客简称"]).Trim();//顾客简称
                        string marks = Convert.ToString(row["唛头"]).Trim();//唛头
                        string containerNo = Convert.ToString(row["内部柜号"]).Trim();//内部柜号
                        string externalNO = Convert.ToString(row["船公司柜号"]).Trim(); ;//船公司柜号
                        string qty = Convert.ToString(row["件数"]).Trim(); ;//件数  
                        string weight = Convert.ToString(row["重量"]).Trim(); ;//重量
                        string volume = Convert.ToString(row["立方"]).Trim(); ;//立方
                        string size = Convert.ToString(row["尺寸"]).Trim(); ;//尺寸
                        string goodsName = Convert.ToString(row["品名"]).Trim(); ;//品名
                        string shipToContact = Convert.ToString(row["姓名"]);//姓名  
                        string shipToADDR = Convert.ToString(row["地址"]);//地址
                        string shipToPostCode = Convert.ToString(row["邮编"]);//邮编  
                        string shipToTel = Convert.ToString(row["电话"]).Trim();//电话
                        string goodsValue = Convert.ToString(row["价值"]);//价值
                        string remarks = Convert.ToString(row["备注"]);//备注
                        string orderNo = Convert.ToString(row["所属订单"]);//所属订单
                        string status = Convert.ToString(row["状态"]);//状态

                        DeliveryOrderModel dominationModel = new DeliveryOrderModel();

                        dominationModel.CreaterId = channelNo.CreaterId;
                        // A blank recipient in any row aborts the whole file, including rows
                        // already inserted in this transaction.
                        if (string.IsNullOrWhiteSpace(shipToContact))
                        {
                            throw new Exception("导入的数据收件人不可以为空！");
                        }
                        dominationModel.Status = DeliveryStatus.Prediction;
                        dominationModel.CustomerName = customerName;
                        dominationModel.Marks = marks;
                        dominationModel.Number = marks;//单号柜子和唛头一样
                        dominationModel.Weight = WayBillDALHelper.stringToDecimal(weight);
                        dominationModel.Volume = WayBillDALHelper.stringToDecimal(volume);
                        dominationModel.QTY = WayBillDALHelper.stringToLong(qty);
                        dominationModel.ContainerNo = containerNo;
                        dominationModel.ExternalNO = externalNO;
                        dominationModel.ShipToContact = shipToContact;
                        dominationModel.ShipToTel = shipToTel;
                        dominationModel.ShipToPostCode = shipToPostCode;
                        // The state is derived from the postcode alone (empty hint) using the
                        // lookup list loaded above.
                        dominationModel.ShipToState = BaseDataDALHelper.PostCodeArea(shipToPostCode, "", postcodeStateList);
                        dominationModel.ShipToADDR = shipToADDR;
                        dominationModel.Remarks = remarks;
                        dominationModel.GoodsName = goodsName;
                        dominationModel.GoodsValue = WayBillDALHelper.stringToDecimal(goodsValue);
                        // Size, order number and status have no fields of their own on the model,
                        // so they are folded into Note as labelled text.
                        dominationModel.Note = " 尺寸:" + size + " 所属单号：" + orderNo + " 状态：" + status;
                        dominationModel.OrderType = "导入GT";

                        // The duplicate key is the marks plus container pair. The query runs on
                        // the same transaction, so rows inserted earlier from this file are seen
                        // too; a repeated pair within one file aborts the import.
                        var sql = string.Format($"select FID from  T_SAL_DELIVER where FMarks=@Marks and FContainerNo=@ContainerNo;");
                        var customer = conn.Query(sql, new { Marks = dominationModel.Marks, ContainerNo = dominationModel.ContainerNo }, transaction).ToList();
                        if (customer != null && customer.Count > 0)
                        {
                            throw new Exception(string.Format("柜号:{0}内重复唛头{1}，请核查！", dominationModel.ContainerNo, dominationModel.Marks));
                        }

                        // Builds the insert column list and parameter placeholders from the model;
                        // a null result is treated as nothing to insert.
                        SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate<DeliveryOrderModel>(dominationModel);
                        if (searchFormate == null) throw new Exception("插入内容不能为空！");
                        sql_in = string.Format(@"insert T_SAL_Deliver {0}
                                                            values {1};SELECT SCOPE_IDENTITY();", searchFormate.InsertField, searchFormate.InsertValue);
                        // Dapper binds the model's properties to the placeholders; SCOPE_IDENTITY
                        // returns the new row's identity, which is used as the log's BillId.
                        int id = conn.QueryFirstOrDefault<int>(sql_in, dominationModel, transaction);
                        // Log entries are held in memory and not written inside the transaction.
                        operationLogList.Add(new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = id,
                            TableName = DBTableName.Deliver,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "导入插入派送订单",
                            Contents = string.Format("导入插入派送订单{0}的信息", orderNo),
                            JsonData = "",
                            Remarks = ""
                        });
                        // The full model and the user session are serialized into the text log for
                        // each row.
                        logger.Info("导入插入派送订单," + $"插入的信息：{StringUtils.JsonToString(dominationModel) }" + $"操作人信息{StringUtils.JsonToString(userSession)}");
                    }
                    transaction.Commit();
                    isImport = true;
                }
                // Runs after commit and outside the connection. If writing the operation log
                // fails, the rows stay committed but the method still throws.
                CommonDALHelper.WriteOperateLog_D(operationLogList);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isImport;
        }
        
        /// <summary>
        /// 导入派送运单incoming
        /// </summary>
        /// <param name="channelNo">交接单模型</param>
        /// <param name="userSession">登录信息</param>
        /// <returns>判断是否插入成功</returns>
        public static bool ImportDeliveryOrder_Incoming(ChannelNo channelNo, UserSession userSession)
        {
            // Follows the same flow as the GT import, but with a different column layout, field
            // mapping and duplicate key.
            bool isImport = false;
            try
            {
                if (string.IsNullOrWhiteSpace(channelNo.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }
                string fileName = GetImportFileName(channelNo.FilePath);

                if (fileName == null || !File.Exists(fileName))
                {
                    throw new Exception("找不到上传文件!");
                }
                DataTable dt = new DataTable();
                ExcelHeper.ReadExcelFileFromRow(fileName, ref dt, 0, 0);
                if (dt == null || dt.Rows.Count == 0) throw new Exception("文件内容为空!");

                // Required headers are checked case-insensitively before the transaction opens,
                // exactly as in the GT import.
                List<string> excelColumnList = new List<string>();
                excelColumnList.Add("Cust");//客户名称
                excelColumnList.Add("Container");//柜号
                excelColumnList.Add("ETA");
                excelColumnList.Add("ORDER");//单号
                excelColumnList.Add("Reference");//大柜号
                excelColumnList.Add("Marking");//唛头
                excelColumnList.Add("Qty");//件数
                excelColumnList.Add("M3");//体积
                excelColumnList.Add("KGS");//重量
                excelColumnList.Add("Address");//地址
                excelColumnList.Add("State");//州省
                excelColumnList.Add("PC");//邮编
                excelColumnList.Add("Remark");//备注

                List<string> notExistColumnNameList = new List<string>();

                foreach (string item in excelColumnList)
                {
                    bool isExist = false;
                    foreach (DataColumn column in dt.Columns)
                    {
                        if (string.Compare(column.ColumnName, item, true) == 0)
                        {
                            isExist = true;
                            break;
                        }
                    }
                    if (!isExist)
                    {
                        notExistColumnNameList.Add(item);
                    }
                }
                if (notExistColumnNameList.Count > 0)
                {
                    throw new Exception(string.Format("列{0} 没有找到! ", string.Join(";", notExistColumnNameList)));
                }
                // The postcode table is loaded only for the same login company code as in the GT
                // import.
                List<PostcodeStateModel> postcodeStateList = new List<PostcodeStateModel>();
                if (userSession.LoginCompany == "ENT")
                {
                    postcodeStateList = WayBillDALHelper.QueryPostcodeState(new PostcodeStateModel());
                }
                IDbTransaction transaction = null;

                List<OperationLogModel> operationLogList = new List<OperationLogModel>();

                // Single connection and transaction: a failing row rolls back the whole file.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();

                    string sql_in = "";

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow row = dt.Rows[i];
                        string customerName = Convert.ToString(row["Cust"]).Trim();//Cust
                        // Local names cross over from their targets. Reference is stored in
                        // ContainerNo, Container in ExternalNO, and Marking in Marks.
                        string marks = Convert.ToString(row["Reference"]).Trim();//Reference
                        // ORDER is not trimmed, so surrounding spaces are kept in Number and take
                        // part in the duplicate check.
                        string order = Convert.ToString(row["ORDER"]);//order
                        string containerNo = Convert.ToString(row["Container"]).Trim();//Container
                        string remark = Convert.ToString(row["Marking"]).Trim();//Marking
                        string qty = Convert.ToString(row["Qty"]).Trim(); ;//件数  
                        string weight = Convert.ToString(row["KGS"]).Trim(); ;//KGS
                        string volume = Convert.ToString(row["M3"]).Trim(); ;//M3
                        string shipToADDR = Convert.ToString(row["Address"]);//Address
                        string shipToPostCode = Convert.ToString(row["PC"]);//PC  
                        string state = Convert.ToString(row["State"]).Trim();//State
                        string hold = Convert.ToString(row["Hold/Released"]).Trim();//Hold/Released
                        string remarks = Convert.ToString(row["Remark"]);
                        DeliveryOrderModel dominationModel = new DeliveryOrderModel();

                        dominationModel.CreaterId = channelNo.CreaterId;
                        dominationModel.Status = DeliveryStatus.Prediction;
                        dominationModel.Marks = remark;//Marking唛头
                        dominationModel.Number = order;//order单号
                        dominationModel.Weight = WayBillDALHelper.stringToDecimal(weight);
                        dominationModel.Volume = WayBillDALHelper.stringToDecimal(volume);
                        dominationModel.QTY = WayBillDALHelper.stringToLong(qty);
                        dominationModel.ContainerNo = marks;//Reference大柜号
                        dominationModel.ExternalNO = containerNo;//Container柜号
                        dominationModel.CustomerName = customerName;//Cust
                        dominationModel.ShipToPostCode = shipToPostCode;
                        // Unlike the GT import, the file's State column is passed as the hint
                        // alongside the postcode.
                        dominationModel.ShipToState = BaseDataDALHelper.PostCodeArea(shipToPostCode, state, postcodeStateList);
                        dominationModel.ShipToADDR = shipToADDR;
                        // Exact, case-sensitive match after trimming: "Hold" gives "1" and
                        // "Released" gives "0". Any other text leaves IsShowAddress at the model's
                        // default.
                        if (hold.Trim() == "Hold")
                        {
                            dominationModel.IsShowAddress = "1";//等于1就是不可以显示
                        }
                        else if (hold.Trim() == "Released")
                        {
                            dominationModel.IsShowAddress = "0";//等于0就是可以显示
                        }
                        dominationModel.Remarks = remarks;
                        dominationModel.OrderType = "导入Incoming";

                        // Duplicates are keyed on the order number alone. A blank ORDER cell
                        // becomes an empty number, so a second blank row in the same file matches
                        // the first and aborts the import.
                        var sql = string.Format($"select FID from  T_SAL_DELIVER where FNUMBER=@Number ;");
                        var existingDeliveries = conn.Query(sql, new { Number = dominationModel.Number }, transaction).ToList();
                        if (existingDeliveries != null && existingDeliveries.Count > 0)
                        {
                            throw new Exception(string.Format("单号:{0}重复，请核查！", dominationModel.Number));
                        }

                        SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate<DeliveryOrderModel>(dominationModel);
                        if (searchFormate == null) throw new Exception("插入内容不能为空！");
                        sql_in = string.Format(@"insert T_SAL_Deliver {0}
                                                            values {1};SELECT SCOPE_IDENTITY();", searchFormate.InsertField, searchFormate.InsertValue);
                        // The new identity feeds the log entry's BillId; Dapper binds the
                        // parameters from the model.
                        int id = conn.QueryFirstOrDefault<int>(sql_in, dominationModel, transaction);
                        operationLogList.Add(new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = id,
                            TableName = DBTableName.Deliver,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "导入插入派送订单",
                            Contents = string.Format("导入插入派送订单{0}的信息", order),
                            JsonData = "",
                            Remarks = ""
                        });
                        logger.Info("导入插入派送订单," + $"插入的信息：{StringUtils.JsonToString(dominationModel) }" + $"操作人信息{StringUtils.JsonToString(userSession)}");
                    }
                    transaction.Commit();
                    isImport = true;
                }
                // The operation log is written only after a successful commit, outside the
                // connection.
                CommonDALHelper.WriteOperateLog_D(operationLogList);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isImport;
        }

        /// <summary>
        /// 派送导出PackingIncoming
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        public static string ExportPackingIncoming(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            // Returns only the generated file name; on success it is never empty, because an empty
            // result throws.
            string filePath = "";
            string whereStr = " 1=1 ";
            try
            {
                // A null model or an empty container list is rejected before any query runs.
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }

                string InsideNONo = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                // This quoted list is used only in the error message below; the query itself binds
                // the containers as a parameter.
                string InsideNO = InsideNONo.Replace(",", "','");
                // Dapper expands the array bound to @InsideNOList into one parameter per element
                // inside the IN list.
                whereStr += " and a.FCONTAINERNO in @InsideNOList ";
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string path = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    // The output folder and the template both sit under the configured export
                    // root, joined with backslashes.
                    string outputPath = string.Format("{0}\\{1}", path, ExportFilePath.ExportPath);
                    string templetName = string.Format("{0}\\{1}", path, ExportFilePath.ExportPackingIncomingTemplate);
                    FileHelper.DeleteSpecialDirectoryData(outputPath, 5);//清除所有五天之前的数据、
                    List<PackingIncoming> packingIncomingList = new List<PackingIncoming>();
                    // Column aliases match PackingIncoming property names so Dapper maps them by
                    // name. FEXTERNALNO comes out as ContainerNo and FCONTAINERNO as ReferenceNo,
                    // mirroring how the Incoming import stored them.
                    string sql = string.Format(@"select a.FNUMBER StickerNo,a.FCUSTOMERNAME Cust,a.FEXTERNALNO ContainerNo,a.FCONTAINERNO ReferenceNo,a.FSTATUS Status
                        ,FMARKS Marking,a.FQTY Qty,a.FVOLUME M3,a.FWEIGHT KGS,a.FSHIPTOADDR Area,a.FSHIPTOSTATE State,a.FSHIPTOPOSTCODE PC ,a.FREMARKS Remark
                        from T_SAL_DELIVER a where  {0}", whereStr);
                    packingIncomingList = conn.Query<PackingIncoming>(sql, new { InsideNOList = insideNOCollectionModel.InsideNOCollection.ToArray() }).ToList();
                    if (packingIncomingList.Count > 0)
                    {
                        // The name is stamped to the second, for example
                        // "Incoming_20240101093000.xlsx"; the written file lives under outputPath.
                        filePath = "Incoming_" + $"{ DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                        string FileMessage = ExcelHeper.ExportPackingIncoming(userSession, templetName, $"{outputPath}\\{filePath}", packingIncomingList);
                    }
                    else
                    {
                        // When no deliveries match, the error names the selected containers,
                        // quoted and comma-joined.
                        throw new Exception(string.Format("{0}等未选择任何运单，不能打印清单！！", InsideNO));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return filePath;
        }
        
        /// <summary>
        ///根据条件查询运单路单基础信息及统计数据
        /// </summary>
        /// <param name="v_DeliveryLineModel">查询条件运单路单基础信息对象</param>
        /// <param name="userSession">当前登录人对象</param>
        /// <returns>返回运单路单基础信息及统计数据对象集合</returns>
        public static List<V_DeliveryLineModel> QueryDeliveryLine(V_DeliveryLineModel v_DeliveryLineModel, UserSession userSession = null)
        {
            // Status, LineNumber, Number, OrderType and SalerId are copied to locals and nulled
            // before GetSearchFormate runs. This keeps them out of the generic equality filter and
            // applies them through the custom clauses below instead. The caller's model is
            // modified.
            List<V_DeliveryLineModel> V_DeliveryLineModel_Item = new List<V_DeliveryLineModel>();
            try
            {
                string statusItem = "";
                if (!string.IsNullOrWhiteSpace(v_DeliveryLineModel.Status))
                {
                    statusItem = v_DeliveryLineModel.Status;
                    v_DeliveryLineModel.Status = null;
                }
                string lineNumberItem = "";
                if (!string.IsNullOrWhiteSpace(v_DeliveryLineModel.LineNumber))
                {
                    lineNumberItem = v_DeliveryLineModel.LineNumber;
                    v_DeliveryLineModel.LineNumber = null;
                }
                else
                {
                    // Whitespace-only values are nulled as well, so they reach neither the generic
                    // filter nor the custom clause.
                    v_DeliveryLineModel.LineNumber = null;
                }

                string numberItem = "";
                if (!string.IsNullOrWhiteSpace(v_DeliveryLineModel.Number))
                {
                    numberItem = v_DeliveryLineModel.Number;
                    v_DeliveryLineModel.Number = null;
                }
                else
                {
                    v_DeliveryLineModel.Number = null;
                }

                string orderType = "";
                if (!string.IsNullOrWhiteSpace(v_DeliveryLineModel.OrderType))
                {
                    orderType = v_DeliveryLineModel.OrderType;
                    v_DeliveryLineModel.OrderType = null;
                }
                else
                {
                    v_DeliveryLineModel.OrderType = null;
                }


                long? salerId = null;

                // SalerId is moved out only when positive. The later check on salerId is false for
                // null, so no saler clause is added in that case.
                if (v_DeliveryLineModel.SalerId > 0)
                {
                    salerId = v_DeliveryLineModel.SalerId;
                    v_DeliveryLineModel.SalerId = null;
                }

                string WhereStr = " 1=1 ";

                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate<V_DeliveryLineModel>(v_DeliveryLineModel);
                if (v_DeliveryLineModel.Id > 0)
                {
                    // The numeric Id is appended as a literal rather than a parameter.
                    WhereStr += " and sdl.FId=" + v_DeliveryLineModel.Id.ToString();
                }
                // The rewrite assumes QueryField starts with a property name and joins further
                // conditions with "and ". Each property name gets the "sdl.F" prefix to address
                // the F-prefixed columns of T_SAL_DELIVERLINE.
                if (!string.IsNullOrWhiteSpace(searchFormate.QueryField)) WhereStr = WhereStr + " and sdl.F" + searchFormate.QueryField.Replace("and ", "and sdl.F");
                if (!string.IsNullOrWhiteSpace(v_DeliveryLineModel.Keywords))
                {
                    // Keywords is rewritten in place to "%text%" so that the parameter bound from
                    // the model carries the wildcards into the LIKE.
                    v_DeliveryLineModel.Keywords = string.Format("%{0}%", v_DeliveryLineModel.Keywords.Trim());
                    WhereStr += " and sdl.FNUMBER like @Keywords ";
                }

                if (!string.IsNullOrWhiteSpace(v_DeliveryLineModel.BegEndDate))
                {
                    string[] begEnd = v_DeliveryLineModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // Expects "start - end" text. DATEDIFF(dd, storage, start) <= 0 means stored
                    // on or after start, and DATEDIFF(dd, storage, end) >= 0 means on or before
                    // end, so both days are inclusive. Quotes are doubled before embedding.
                    WhereStr += string.Format(" and DATEDIFF(dd,sdl.FSTORAGEDATE,'{0}')<=0 and DATEDIFF(dd,sdl.FSTORAGEDATE,'{1}')>=0 ", begEnd[0].Replace("'", "''"), begEnd[1].Replace("'", "''"));
                }

                if (!string.IsNullOrWhiteSpace(statusItem))
                {
                    // A comma list becomes an IN list: "A,B" turns into ('A','B') after quotes are
                    // doubled.
                    WhereStr += string.Format(" and sdl.FSTATUS in ('{0}') ", statusItem.Replace("'", "''").Replace(",", "','"));
                }
                if (!string.IsNullOrWhiteSpace(lineNumberItem))
                {
                    WhereStr += string.Format(" and sdl.FNUMBER like '%{0}%' ", lineNumberItem.Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(numberItem))
                {
                    // Keeps lines that have at least one linked delivery whose number contains the
                    // text.
                    WhereStr += string.Format(" and sdl.FID in(select FLINEID from  T_SAL_DELIVER_LINE sdl\r\n                    left join T_SAL_DELIVER sd on sdl.FWAYBILLID=sd.FID where sd.FNUMBER like '%{0}%' ) ", numberItem.Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(orderType))
                {
                    // Keeps lines with a linked delivery of the given order type, and also lines
                    // that have no linked deliveries at all.
                    WhereStr += string.Format(" and (sdl.FID in (select FLINEID from  T_SAL_DELIVER_LINE sdl\r\n                    left join T_SAL_DELIVER sd on sdl.FWAYBILLID=sd.FID where sd.FORDERTYPE = '{0}') \r\n                    or sdl.FID not in (select FLINEID from  T_SAL_DELIVER_LINE ) )  ", orderType.Replace("'", "''"));
                }
                if (salerId > 0)
                {
                    // Matches lines whose deliveries share a number with a waybill owned by the
                    // saler, through T_SAL_DELIVER_LINE links.
                    WhereStr += string.Format(" and sdl.FID in (select d.FID from T_SAL_DELIVER a\r\n                                                 left join T_SAL_WAYBILL b on  a.FNUMBER=b.FNUMBER\r\n                                                 left join T_SAL_DELIVER_LINE c on c.FWAYBILLID=a.FID\r\n                                                 left join T_SAL_DELIVERLINE d on c.FLINEID=d.FID\r\n                                                 where b.FSALERID ={0})  ", salerId);
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // For each line, the CTE counts the distinct statuses of its linked deliveries
                    // and takes the maximum status and marks. A line whose deliveries all share
                    // one status gets StatusCount 1; a line without deliveries gets 0 and null
                    // status.
                    string withSql = @"With Delivery as(
                            select  a.FNUMBER,a.FID,Count(distinct c.FSTATUS) StatusCount,MAX(c.FSTATUS) Status,MAX(c.FMARKS) Marks 
                            from  T_SAL_DELIVERLINE a left join T_SAL_DELIVER_LINE b  on b.FLINEID=a.FID
                            left join T_SAL_DELIVER c on c.FID=b.FWAYBILLID group by a.FNUMBER,a.FID)";

                    string sql = string.Format(@"select sdl.FID Id, sdl.FNUMBER Number,sdl.FAREA Area,sdl.FSTATUS Status,sdl.FADDRESSCOUNT AddressCount,sdl.FVOLUME Volume,sdl.FREMARKS Remarks
                        ,Convert(nvarchar,sdl.FModifyDate,20) ModifyDate ,Convert(nvarchar,sdl.FPICKUPTIME,20) PickUpTime 
                        ,sdl.FUNITPRICE UnitPrice,sdl.FOTHEREXPENSES OtherExpenses,sdl.FTOTALEXPENSES TotalExpenses,sdl.FADVANCECHARGE AdvanceCharge
                        ,sdl.FDRIVERID DriverId,sbs.FNAME DriverName,sbs.FTEL DriverTel,sbs.FADDRESS DriverAddress,sbs.FREGION Region,sbs.FAGE DriverAge,sdl.FStartDeliveryDateInfo StartDeliveryDateInfo
                        ,sdl.FVEHICLEID VehicleId,vbs.FNUMBER VehicleNo ,Delivery.StatusCount,Delivery.Status DeliveryStatus
                        ,sdl.FDELIVERYDATEINFO DeliveryDateInfo,sdl.FWeight as Weight ,sdl.FQTY as QTY ,CONVERT(varchar(10), sdl.FPickGoodsTime, 23) as PickGoodsTime
                        from T_SAL_DELIVERLINE sdl 
                        left join T_BD_STAFF sbs on sbs.FID=sdl.FDRIVERID
                        left join T_BD_SUPPORTINFO vbs on sdl.FVEHICLEID=vbs.FID --车辆信息
                        left join Delivery on Delivery.FID=sdl.FID
                        where {0} order by sdl.FID desc ;", WhereStr);

                    // The CTE text is prepended to the select. The model, with Keywords and any
                    // remaining filter fields, is the parameter object.
                    V_DeliveryLineModel_Item = conn.Query<V_DeliveryLineModel>(withSql + sql, v_DeliveryLineModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return V_DeliveryLineModel_Item;
        }
    }
}
