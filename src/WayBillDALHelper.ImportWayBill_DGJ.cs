/*
 * Imports waybills from an uploaded spreadsheet in two passes over its rows. The first pass joins
 * the file path to a configured base folder, reads the sheet into a DataTable, confirms every
 * required header exists and checks each row's values. It also collects the customer IDs so one
 * batched query can load the countries, goods natures, shipping channels and customers that each
 * row's names are matched against. The second pass runs inside one transaction on one connection.
 * For each row it builds a WayBillModel, inserts it with a pre-fetched ID, logs it, adds a
 * tracking row, sets its number and adds its fee, then commits once at the end.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Returns true only after the commit. Every other path throws, so callers see either true
        /// or an exception. FilePath must be non-blank and relative to the configured
        /// ImportFilePath, and CreaterId is stamped on the waybill, its log and its tracking row.
        /// </summary>
        public static bool ImportWayBill_DGJ(UserSession userSession, ImportWayBillModel importWayBill)
        {
            bool isSuccess = false;
            try
            {
                if (string.IsNullOrWhiteSpace(importWayBill.FilePath))
                    throw new Exception("文件路径不能为空!");
                // The two parts are concatenated with no separator added: base "D:\Import\" plus
                // "a.xlsx" gives "D:\Import\a.xlsx". So either the configured base must end with a
                // separator or FilePath must start with one.
                string Path = string.Format("{0}{1}", Library.ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath), importWayBill.FilePath);
                if (!File.Exists(Path))
                    throw new Exception("找不到上传文件!");
                DataTable dateTable = new DataTable();
                // The helper fills the table through ref. The null test also covers the helper
                // replacing the table with null, and an empty sheet stops the import before any
                // database work.
                ExcelHeper.ReadExcelFile(Path, ref dateTable, null);
                if (dateTable == null || dateTable.Rows.Count == 0)
                    throw new Exception("文件内容为空!");
                //唛头	客户ID	货物性质	出货渠道	国家	收货人	电话	地址	邮编	货物品名	申报价值	备注
                List<string> listNeedColumn = new List<string>(); //必须列
                // Both row loops read each of these headers by exact name through row[...]. A
                // header added to those reads must also be added here, or the indexer throws
                // instead of producing the collected "not found" message.
                listNeedColumn.Add("唛头");
                listNeedColumn.Add("客户ID");
                listNeedColumn.Add("货物性质");
                listNeedColumn.Add("出货渠道");
                listNeedColumn.Add("国家");
                listNeedColumn.Add("收货人");
                listNeedColumn.Add("电话");
                listNeedColumn.Add("地址");
                listNeedColumn.Add("邮编");
                listNeedColumn.Add("货物品名");
                listNeedColumn.Add("申报价值");
                listNeedColumn.Add("备注");
                List<string> listNotFound = new List<string>();//没有的列
                #region 存在性检验
                // Headers match regardless of case because string.Compare is called with
                // ignoreCase true. Every missing header is collected first, so one exception lists
                // them all, joined with ";".
                foreach (string col in listNeedColumn)
                {
                    bool isExist = false;
                    foreach (DataColumn dataCol in dateTable.Columns)
                    {
                        if (string.Compare(dataCol.ColumnName, col, true) == 0)
                        {
                            isExist = true;
                            break;
                        }
                    }
                    if (!isExist)
                    {
                        listNotFound.Add(col);
                    }
                }
                if (listNotFound.Count > 0)
                {
                    throw new Exception(string.Format("列{0} 没有找到! ", string.Join(";", listNotFound)));
                }
                #endregion
                #region 数据检验
                // Holds a comma-separated list of customer IDs for the IN clause below. The list
                // is never empty, because the table has at least one row by this point.
                string ids = "";
                for (int i = 0; i < dateTable.Rows.Count; i++)
                {
                    var row = dateTable.Rows[i];
                    // Only the first five values are trimmed, and those five are later matched
                    // against reference names. The rest keep any surrounding spaces as read,
                    // though whitespace-only values are still rejected below.
                    string Marks = Convert.ToString(row["唛头"]).Trim();
                    string customerId = Convert.ToString(row["客户ID"]).Trim();
                    string goodsnature = Convert.ToString(row["货物性质"]).Trim();
                    string ShippingChannel = Convert.ToString(row["出货渠道"]).Trim();
                    string country = Convert.ToString(row["国家"]).Trim();
                    string Consignees = Convert.ToString(row["收货人"]);
                    string Tel = Convert.ToString(row["电话"]);
                    string Postcode = Convert.ToString(row["邮编"]);
                    string Address = Convert.ToString(row["地址"]);
                    string GoodsName = Convert.ToString(row["货物品名"]);
                    string ActualDeclaredValue = Convert.ToString(row["申报价值"]);
                    string Remarks = Convert.ToString(row["备注"]);
                    if (string.IsNullOrWhiteSpace(Marks))
                    {
                        // The index i is zero-based, so i + 1 reports the first data row as row 1.
                        throw new Exception(string.Format("第{0}行的[唛头]不可为空", i + 1));
                    }
                    customerId = customerId.Trim();
                    if (string.IsNullOrWhiteSpace(customerId))
                    {
                        throw new Exception(string.Format("第{0}行的[客户ID]不可为空", i + 1));
                    }
                    long customerid2 = 0;
                    // The ID must parse as a long: "1024" passes, while "1024a" or "10.5" throws
                    // with the row number. Only numbers reach the ids list.
                    if (!long.TryParse(customerId, out customerid2))
                    {
                        throw new Exception(string.Format("第{0}行的[客户ID]必须输入数字", i + 1));
                    }
                    // The last row gets no trailing comma. For customer IDs 101, 205 and 101 the
                    // result is "101,205,101", and the IN clause returns customer 101 once.
                    if (i == dateTable.Rows.Count - 1)
                    { ids += customerId; }
                    else
                    {
                        ids = ids + customerId + ",";
                    }
                    if (string.IsNullOrWhiteSpace(goodsnature))
                    {
                        throw new Exception(string.Format("第{0}行的[货物性质]不可为空", i + 1));
                    }
                    if (string.IsNullOrWhiteSpace(ShippingChannel))
                    {
                        throw new Exception(string.Format("第{0}行的[出货渠道]不可为空", i + 1));
                    }
                    if (string.IsNullOrWhiteSpace(country))
                    {
                        throw new Exception(string.Format("第{0}行的[国家]不可为空", i + 1));
                    }
                    if (string.IsNullOrWhiteSpace(Consignees))
                    {
                        throw new Exception(string.Format("第{0}行的[收货人]不可为空", i + 1));
                    }
                    if (string.IsNullOrWhiteSpace(Tel))
                    {
                        throw new Exception(string.Format("第{0}行的[电话]不可为空", i + 1));
                    }
                    if (string.IsNullOrWhiteSpace(Postcode))
                    {
                        throw new Exception(string.Format("第{0}行的[邮编]不可为空", i + 1));
                    }
                    if (string.IsNullOrWhiteSpace(Address))
                    {
                        throw new Exception(string.Format("第{0}行的[地址]不可为空", i + 1));
                    }

                    if (string.IsNullOrWhiteSpace(GoodsName))
                    {
                        throw new Exception(string.Format("第{0}行的[货物品名]不可为空", i + 1));
                    }
                    if (string.IsNullOrWhiteSpace(ActualDeclaredValue))
                    {
                        throw new Exception(string.Format("第{0}行的[申报价值]不可为空", i + 1));
                    }
                    decimal decActualDeclaredValue = 0;
                    // The parse uses the current culture, so the accepted decimal separator
                    // follows the server's culture settings.
                    if (!decimal.TryParse(ActualDeclaredValue, out decActualDeclaredValue))
                    {
                        throw new Exception(string.Format("第{0}行的[申报价值]必须输入数字", i + 1));
                    }
                }
                // The batch holds four SELECT statements, and dataSet.Tables[0] to [3] follow
                // their order. Reordering the statements means reordering the indices below. Only
                // rows with FFORBIDSTATUS=0 are loaded, so a name that matches only other rows
                // fails the lookup later.
                string sqlData = "select FID,FNAME from T_BD_SUPPORTINFO where FFORBIDSTATUS=0 and FSUPPORTINFOTYPEID=(select FID from T_BD_SUPPORTINFOTYPE where FNUMBER='ZCGJ') ; ";
                sqlData += " select FID,FNAME from T_BD_SUPPORTINFO where FFORBIDSTATUS=0 and FSUPPORTINFOTYPEID=(select FID from T_BD_SUPPORTINFOTYPE where FNUMBER='HWXZ') ; ";
                sqlData += " select FID,FNAME,FSHIPPINGMETHODID from T_BD_SHIPPINGCHANNELENTRY where FFORBIDSTATUS=0 ";
                sqlData += " select FID,FCOMPANY from T_BD_CUSTOMER where FID in(" + ids + ")";
                DataSet dataSet = ToolClass.SqlHelper.Query(sqlData);
                DataTable dtCountry = dataSet.Tables[0];
                DataTable dtGoodsNature = dataSet.Tables[1];
                DataTable dtShippingChannel = dataSet.Tables[2];
                DataTable dtCustomerDID = dataSet.Tables[3];
                #endregion
                #region 插入数据
                // Every insert, log and update for all rows goes through this single transaction.
                IDbTransaction tran = null;
                using (SqlConnection connection = new SqlConnection(Library.ConfigHelper.GetDBConnectionValue()))
                {
                    // A newly constructed SqlConnection starts Closed, so this opens it before
                    // BeginTransaction, which requires an open connection.
                    if (connection.State == ConnectionState.Closed)
                        connection.Open();
                    tran = connection.BeginTransaction();
                    string sql = "";
                    // The rows are read again here to build the models. Because the first pass
                    // already checked them all, a bad row stops the import before the reference
                    // query runs and before the transaction opens.
                    for (int i = 0; i < dateTable.Rows.Count; i++)
                    {
                        var row = dateTable.Rows[i];
                        string Marks = Convert.ToString(row["唛头"]).Trim();
                        string customerId = Convert.ToString(row["客户ID"]).Trim();
                        string goodsnature = Convert.ToString(row["货物性质"]).Trim();
                        string ShippingChannel = Convert.ToString(row["出货渠道"]).Trim();
                        string country = Convert.ToString(row["国家"]).Trim();
                        string Consignees = Convert.ToString(row["收货人"]);
                        string Tel = Convert.ToString(row["电话"]);
                        string Postcode = Convert.ToString(row["邮编"]);
                        string Address = Convert.ToString(row["地址"]);
                        string GoodsName = Convert.ToString(row["货物品名"]);
                        string ActualDeclaredValue = Convert.ToString(row["申报价值"]);
                        string Remarks = Convert.ToString(row["备注"]);
                        if (string.IsNullOrWhiteSpace(Marks))
                        {
                            throw new Exception(string.Format("第{0}行的[唛头]不可为空", i + 1));
                        }
                        if (string.IsNullOrWhiteSpace(customerId))
                        {
                            throw new Exception(string.Format("第{0}行的[客户ID]不可为空", i + 1));
                        }
                        long customerid = 0;
                        if (!long.TryParse(customerId, out customerid))
                        {
                            throw new Exception(string.Format("第{0}行的[客户ID]必须输入数字", i + 1));
                        }
                        if (string.IsNullOrWhiteSpace(goodsnature))
                        {
                            throw new Exception(string.Format("第{0}行的[货物性质]不可为空", i + 1));
                        }
                        if (string.IsNullOrWhiteSpace(ShippingChannel))
                        {
                            throw new Exception(string.Format("第{0}行的[出货渠道]不可为空", i + 1));
                        }
                        if (string.IsNullOrWhiteSpace(country))
                        {
                            throw new Exception(string.Format("第{0}行的[国家]不可为空", i + 1));
                        }
                        if (string.IsNullOrWhiteSpace(Consignees))
                        {
                            throw new Exception(string.Format("第{0}行的[收货人]不可为空", i + 1));
                        }
                        if (string.IsNullOrWhiteSpace(Tel))
                        {
                            throw new Exception(string.Format("第{0}行的[电话]不可为空", i + 1));
                        }
                        if (string.IsNullOrWhiteSpace(Postcode))
                        {
                            throw new Exception(string.Format("第{0}行的[邮编]不可为空", i + 1));
                        }
                        if (string.IsNullOrWhiteSpace(Address))
                        {
                            throw new Exception(string.Format("第{0}行的[地址]不可为空", i + 1));
                        }
                        if (string.IsNullOrWhiteSpace(GoodsName))
                        {
                            throw new Exception(string.Format("第{0}行的[货物品名]不可为空", i + 1));
                        }
                        if (string.IsNullOrWhiteSpace(ActualDeclaredValue))
                        {
                            throw new Exception(string.Format("第{0}行的[申报价值]不可为空", i + 1));
                        }
                        decimal decActualDeclaredValue = 0;
                        if (!decimal.TryParse(ActualDeclaredValue, out decActualDeclaredValue))
                        {
                            throw new Exception(string.Format("第{0}行的[申报价值]必须输入数字", i + 1));
                        }
                        WayBillModel waybill = new WayBillModel();
                        // In a DataTable filter a single quote is escaped by doubling it, so "Cote
                        // d'Ivoire" becomes FNAME='Cote d''Ivoire'. When several rows match, the
                        // first one supplies the FID.
                        var countryRow = dtCountry.Select(" FNAME='" + country.Replace("'", "''") + "'");
                        if(countryRow.Length == 0)
                        {
                            throw new Exception(string.Format("没有找到国家:{0}，请检查", country));
                        }
                        waybill.PortId = ToolClass.Transformation.ToInt(countryRow[0]["FID"]);
                        var nature = dtGoodsNature.Select(" FNAME='" + goodsnature.Replace("'", "''") + "'");
                        if (nature.Length == 0)
                        {
                            throw new Exception(string.Format("没有找到货物性质:{0}，请检查", goodsnature));
                        }
                        waybill.GoodsNatureId = ToolClass.Transformation.ToInt(nature[0]["FID"]);
                        // Both the channel FID and its FSHIPPINGMETHODID come from the same
                        // matched row.
                        var channel = dtShippingChannel.Select(" FNAME='" + ShippingChannel.Replace("'", "''") + "'");
                        if (channel.Length == 0)
                        {
                            throw new Exception(string.Format("没有找到销售渠道:{0}，请检查", ShippingChannel));
                        }
                        waybill.ShippingChannelId = ToolClass.Transformation.ToInt(channel[0]["FID"]);
                        waybill.ShippingMethodId = ToolClass.Transformation.ToInt(channel[0]["FSHIPPINGMETHODID"]);
                        // The filter compares FID numerically. customerId already parsed as a long
                        // in the first pass, so the expression is a plain number, and an ID
                        // missing from the batch query throws below.
                        var customer = dtCustomerDID.Select(" FID=" + customerId);
                        if (customer.Length == 0)
                        {
                            throw new Exception(string.Format("没有找到客户:{0}，请检查", customerId));
                        }
                        waybill.CustomerId = ToolClass.Transformation.ToInt(customer[0]["FID"]);
                        waybill.CompanyId = ToolClass.Transformation.ToInt(customer[0]["FCOMPANY"]);
                        waybill.Marks = Marks;
                        waybill.CreaterId = importWayBill.CreaterId;
                        waybill.Consignees = Consignees;
                        waybill.Tel = Tel;
                        waybill.Address = Address;
                        waybill.Postcode = Postcode;
                        waybill.GoodsName = GoodsName;
                        waybill.ActualDeclaredValue = Convert.ToDecimal(ActualDeclaredValue);
                        waybill.Remarks = Remarks;
                        waybill.CustomerId = Convert.ToInt64(customerId);
                        waybill.OrderType = "传统运单";
                        waybill.Status = WayBillStatus.WaitSip;
                        waybill.STOCKID = 1;

                        // The returned instance replaces the local model, so the parameters and
                        // fee below use whatever CheckedWaybill returns.
                        waybill = CheckedWaybill(waybill, userSession);

                        var search = Library.CommonFunctionHelper.GetSearchFormate<WayBillModel>(waybill);

                        if (search == null) throw new Exception("插入内容不能为空！");

                        // The row key is taken before the insert rather than generated by the
                        // table.
                        long fid = getWaybillId();
                        // This puts FID first in the column list and the fetched ID first in the
                        // value list: "(FNAME,FTEL)" becomes "(FID,FNAME,FTEL)". The two lists
                        // stay aligned only if both are changed together.
                        search.InsertField = search.InsertField.Replace("(", "(FID,");

                        search.InsertValue = search.InsertValue.Replace("(", "(" + fid.ToString() + ",");

                        // Dapper's Execute returns the affected-row count and ignores the
                        // SCOPE_IDENTITY result. The ID used from here on is fid.
                        sql = string.Format(@"insert T_SAL_WAYBILL {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", search.InsertField, search.InsertValue);

                        // The waybill is the parameter object, so Dapper fills the statement's
                        // parameters from its properties by name.
                        int num = connection.Execute(sql, waybill, tran);
                        // The row count is replaced by the new ID. Convert.ToInt32 throws
                        // OverflowException if fid exceeds the int range.
                        num = Convert.ToInt32(fid);
                        // The log shares the connection and transaction, so it is rolled back
                        // together with the waybill if any later row fails.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = importWayBill.CreaterId,
                            BillId = num,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Create,
                            Contents = string.Format("导入新增运单{0}", num),
                            JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(waybill)
                        }, connection, tran);
                        logger.Info("ImportWayBill新增运单" + JsonConvert.SerializeObject(waybill));
                        // This holds whenever getWaybillId returned a positive ID.
                        if (num > 0)
                        {
                            InsertWayBillStatistics(num);
                            // The tracking state is the cached support-info entry for number
                            // "YFH". Its Id is read directly from the lookup result.
                            long? trackingstate = CommonCache.GetSupportInfoBySupportInfoNumber("YFH").Id;
                            sql = string.Format(@"insert T_SAL_WAYBILL_T (FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE)
                                                                values (@WayBillId,@TrackId,@CreaterID,getdate());SELECT SCOPE_IDENTITY();");
                            var tNum = connection.QueryFirstOrDefault<int>(sql, new
                            {
                                WayBillId = num,
                                TrackId = trackingstate,
                                CreaterID = importWayBill.CreaterId
                            }, tran);
                        }

                        // The number is the literal prefix followed by the ID: FID 5001 gets
                        // FNUMBER 'DGJ5001'.
                        sql = string.Format("update T_SAL_WAYBILL set FNUMBER='DGJ'+Convert(varchar(50),FID) where FID=" + num);
                        // Id is set before AddWaybillFee so the fee is recorded against the new
                        // waybill.
                        waybill.Id = num;
                        connection.Execute(sql, null, tran);
                        // A false result throws, which leaves the transaction uncommitted.
                        // Disposing the SqlConnection then rolls back every row inserted so far.
                        var isAddSuccess = AddWaybillFee(waybill, tran, connection, null);
                        if (!isAddSuccess)
                        { throw new Exception("添加运单运费信息失败"); }
                    }
                    // One commit covers all rows, so the rows written on this transaction are kept
                    // either all together or not at all.
                    tran.Commit();
                    isSuccess = true;
                }
                #endregion
            }
            catch (Exception ex)
            { throw ex; }
            // Reached only after a successful commit, so the value returned here is always true.
            return isSuccess;
        }
    }
}
