/*
 * Imports waybills from an uploaded spreadsheet inside one database transaction. It reads the file
 * into a DataTable and loads customers, support info, existing waybills and warehouses in one
 * batched query. Any waybill number that already exists aborts the import. Each distinct waybill
 * number then becomes one T_SAL_WAYBILL row, with its cartons, a tracking record, a number update
 * and default fees on the same connection and transaction. The transaction is committed only after
 * every row has been processed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.DAL.ToolClass;
using System.IO;
using System.Data.SqlClient;
using Dapper;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        #region 运单导入

        public static bool ImportWayBill_WD(UserSession userSession, ImportWayBillModel importWayBill)
        {
            bool result = false;
            try
            {
                // Fails early if no relative path was sent, before any file or database access.
                if (string.IsNullOrWhiteSpace(importWayBill.FilePath))
                    throw new Exception("文件路径不能为空!");
                string importFolder = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                // The stored path is appended directly to the configured folder, so it must
                // already carry any separator it needs.
                string file = $"{importFolder}{importWayBill.FilePath}";
                // The file is accepted only if it resolves inside the import folder and exists on
                // disk.
                if (!IsInsideImportFolder(importFolder, file) || !File.Exists(file))
                    throw new Exception("找不到上传文件!");
                DataTable dt = new DataTable();
                List<BatchWaybillImage> imgList = new List<BatchWaybillImage>();
                // The Chinese column headers read here become the DataTable column names that
                // every later lookup indexes by.
                ExcelHeper.ReadExcelFile(file, ref dt);
                if (dt == null || (dt.Rows.Count == 0))
                    throw new Exception("文件内容为空!");

                IDbTransaction dbTran = null;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    dbTran = conn.BeginTransaction();
                    string sql = "";
                    // Distinct customer codes across all rows, collected so customers are fetched
                    // with one IN query.
                    var groundList = dt.AsEnumerable().GroupBy(t => new { t1 = t.Field<string>("客户代号") }).Select(m => new { name = m.Key.t1 }).ToList();
                    // Starting with '0' keeps the IN list non-empty; with codes C1 and C2 it
                    // becomes '0','C1','C2'.
                    string code = "'0'";
                    for (int i = 0; i < groundList.Count(); i++)
                    {
                        code += ",'" + groundList[i].name?.Replace("'", "''") + "'";
                    }

                    string express = "";
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        express += dt.Rows[i]["运单号"]?.ToString()?.Replace("'", "''") + ",";
                    }
                    // Turns "A1,B2," into "'A1','B2'": the commas become "','", giving A1','B2','
                    // which is wrapped as 'A1','B2','' before the empty ,'' tail is removed.
                    express = ("'" + express.Replace(",", "','") + "'").Replace(",''", "");
                    // The four SELECTs return result sets in order, and Tables[0] to Tables[3]
                    // below depend on that order.
                    string sqlC = " select * from T_BD_CUSTOMER where FNUMBER in(" + code + ")";
                    sqlC += " select * from T_BD_SUPPORTINFO ";
                    sqlC += " select * from T_SAL_WAYBILL where FDELIVERYEXPRESSNO in(" + express + ")";
                    sqlC += " select * from T_BD_WAREHOUSE ";

                    DataSet setC = SqlHelper.Query(sqlC);
                    var dtC = setC.Tables[0];
                    var dtS = setC.Tables[1];
                    var dtW = setC.Tables[2];
                    var dtWa = setC.Tables[3];

                    string duplicateExpressNos = "";
                    // Any waybill already in the database with an imported express number stops
                    // the whole import, and the message lists every such number.
                    for (int j = 0; j < dtW.Rows.Count; j++)
                    {
                        duplicateExpressNos += dtW.Rows[j]["FDELIVERYEXPRESSNO"]?.ToString() + "、";
                    }
                    if (duplicateExpressNos != "")
                    {
                        // Removes the trailing "、" separator.
                        duplicateExpressNos = duplicateExpressNos.Substring(0, duplicateExpressNos.Length - 1);
                        throw new Exception(String.Format("已重复的单号：{0}，请检查！！！", duplicateExpressNos));
                    }
                    string seenWaybillNos = "";
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        var dr = dt.Rows[i];
                        string waybillNo = dr["运单号"].ToString().Trim();
                        // seenWaybillNos is comma-terminated and checked with a leading comma, so
                        // only whole entries match. With "A1,B2," the test for B2 finds ",B2," and
                        // skips the row. Blank numbers are skipped too, and repeated rows are
                        // merged later through dt.Select.
                        if (waybillNo.Length == 0 || ("," + seenWaybillNos).IndexOf("," + waybillNo + ",", StringComparison.Ordinal) > -1)
                        {
                            continue;
                        }
                        seenWaybillNos += waybillNo + ",";
                        WayBillModel wayBill = new WayBillModel();
                        // The destination, type, material and packaging are all looked up by name
                        // in the support info table, and the first match is used.
                        var rowP = dtS.Select(" FNAME='" + dr["目的地"]?.ToString() + "'");
                        if (rowP.Length == 0)
                        {
                            throw new Exception(String.Format("没有找到目的地{0}，请检查！！！", dr["目的地"]));
                        }
                        // The shipping method is a fixed value for every imported waybill.
                        wayBill.ShippingMethodId = 14;
                        wayBill.PortId = rowP[0]["FID"].ToInt();


                        var rowW = dtWa.Select(" FNAME='" + dr["仓库"]?.ToString() + "'");
                        if (rowW.Length == 0)
                        {
                            throw new Exception(String.Format("没有找到仓库：{0}，请检查！！！", dr["仓库"]));
                        }
                        wayBill.STOCKID = rowW[0]["FID"].ToInt();


                        var rowC = dtC.Select(" FNUMBER='" + dr["客户代号"]?.ToString() + "'");
                        wayBill.Marks = dr["唛头"].ToString();
                        wayBill.CreaterId = importWayBill.CreaterId;
                        // An unknown customer code is not an error; the customer, saler and
                        // company are simply left unset.
                        if (rowC.Length > 0)
                        {
                            var row = rowC[0];
                            wayBill.CustomerId = row["FID"].ToLong();
                            if (row["FSALEERID"].ToLong() > 0)
                                wayBill.SalerId = row["FSALEERID"].ToLong();
                            if (row["FCOMPANY"].ToInt() > 0)
                                wayBill.CompanyId = row["FCOMPANY"].ToInt();
                        }
                        // When the customer gives no company, the importing user's company is
                        // used.
                        if (wayBill.CompanyId == null || wayBill.CompanyId == 0)
                        {
                            wayBill.CompanyId = userSession.Company;
                        }


                        wayBill.GoodsName = dr["品名"].ToString();
                        // Goods names are cut to 200 characters, and the same value is later
                        // written to the carton rows.
                        if (!string.IsNullOrWhiteSpace(wayBill.GoodsName) && wayBill.GoodsName.Length > 200)
                            wayBill.GoodsName = wayBill.GoodsName.Substring(0, 200);
                        wayBill.OrderType = "传统运单";

                        wayBill.DELIVERYEXPRESSNO = dr["运单号"].ToString();
                        wayBill.DELIVERYEXPRESSCOMPANY = dr["供应商/快递公司"].ToString();



                        //运输服务
                        rowP = dtS.Select(" FNAME='" + dr["类型"].ToString() + "'");
                        if (rowP.Length == 0)
                        {
                            throw new Exception(String.Format("没有找到类型:{0}，请检查！！！", dr["类型"].ToString()));
                        }
                        wayBill.GoodsNatureId = rowP[0]["FID"].ToLong();
                        wayBill.Status = WayBillStatus.WaitSip;


                        rowP = dtS.Select(" FNAME='" + dr["材质"].ToString() + "'");
                        if (rowP.Length == 0)
                        {
                            throw new Exception(String.Format("没有找到材质:{0}，请检查！！！", dr["材质"].ToString()));
                        }
                        wayBill.MATERIALQUALITYID = rowP[0]["FID"].ToInt();

                        rowP = dtS.Select(" FNAME='" + dr["包装"].ToString() + "'");
                        if (rowP.Length == 0)
                        {
                            throw new Exception(String.Format("没有找到包装:{0}，请检查！！！", dr["包装"].ToString()));
                        }
                        wayBill.PACKAGINGTYPEID = rowP[0]["FID"].ToInt();
                        // Gathers every spreadsheet row with this waybill number. Weight sums unit
                        // weight × cartons, and volume sums L×W×H/1,000,000 × cartons. For
                        // example, 50×40×30 with 2 cartons gives 0.06 × 2 = 0.12.
                        var rows = dt.Select(" 运单号='" + waybillNo + "' ");
                        decimal weight = 0;
                        decimal Volum = 0;
                        int qty = 0;
                        for (int k = 0; k < rows.Length; k++)
                        {
                            weight += rows[k]["重量"].ToDecimal() * rows[k]["箱数"].ToInt();
                            Volum += (rows[k]["长"].ToDecimal() * rows[k]["宽"].ToDecimal() * rows[k]["高"].ToDecimal() / 1000000) * rows[k]["箱数"].ToInt();
                            qty += rows[k]["箱数"].ToInt();
                        }
                        wayBill.Weight = weight;
                        wayBill.Volume = Volum;
                        wayBill.QTY = qty;
                        wayBill.ShelfNO = dr["库位"].ToString();
                        var sqlParam = CommonFunctionHelper.GetSearchFormate(wayBill);
                        // The id comes from getWaybillId rather than from the insert. It is
                        // spliced in as the first column by replacing the first "(" in both the
                        // field list and the value list.
                        var wayBillId = getWaybillId();
                        sqlParam.InsertField = sqlParam.InsertField.Replace("(", "(FID,");
                        sqlParam.InsertValue = sqlParam.InsertValue.Replace("(", "(" + wayBillId.ToString() + ",");

                        sql = string.Format(@"insert T_SAL_WAYBILL {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", sqlParam.InsertField, sqlParam.InsertValue);
                        // The row is inserted with wayBill as parameters. iResult is then set to
                        // the pre-generated id, which the log, carton rows, tracking record and
                        // fees all reference.
                        var iResult = conn.Execute(sql, wayBill, dbTran);
                        iResult = Convert.ToInt32(wayBillId);
                        #region 操作日志
                        // The creation log is written on the same connection and transaction, so
                        // it is committed only together with the waybill.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = importWayBill.CreaterId,
                            BillId = iResult,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Create,
                            Contents = string.Format("导入新增运单{0}", iResult),
                            JsonData = JsonConvert.SerializeObject(wayBill)
                        }, conn, dbTran);
                        #endregion



                        #region//传统产品

                        // The block inside this check runs only for a positive id.
                        if (iResult > 0)
                        {
                            //增加多货物
                            string strV = "";
                            // Builds one INSERT per spreadsheet row into a single batch. Each
                            // carton row stores its own dimensions, volume, unit weight and row
                            // weight, with the carton count written to both FQTY and FPCS. String
                            // values are escaped by doubling single quotes.
                            for (int j = 0; j < rows.Length; j++)
                            {
                                weight = rows[j]["重量"].ToDecimal() * rows[j]["箱数"].ToInt();
                                Volum = (rows[j]["长"].ToDecimal() * rows[j]["宽"].ToDecimal() * rows[j]["高"].ToDecimal() / 1000000) * rows[j]["箱数"].ToInt();
                                strV += $@"INSERT INTO[dbo].[T_SAL_WAYBILL_V]([FWAYBILLID],[FLENGTH],[FWIDTH],[FHEIGHT],[FVOLUME],[FUnitWeight],[FWEIGHT],[FQTY],[FEXPRESSNUMBER],[FEXPRESSCOMPANY],[FCREATERID],[FGOODSNAME],[FPCS])VALUES({iResult},
{rows[j]["长"].ToDecimal()},
{rows[j]["宽"].ToDecimal()},
{rows[j]["高"].ToDecimal()},
{Volum},
{rows[j]["重量"].ToDecimal()},
{weight},
{rows[j]["箱数"].ToDecimal()},'{wayBill.DELIVERYEXPRESSNO?.Replace("'", "''")}','{wayBill.DELIVERYEXPRESSCOMPANY?.Replace("'", "''")}',{importWayBill.CreaterId},'{wayBill.GoodsName?.Replace("'", "''")}',{rows[j]["箱数"].ToDecimal()});";
                            }
                            conn.Execute(strV, null, dbTran);

                            //计算体积重以及运费
                            InsertWayBillStatistics(iResult);

                            #region//插入货物领取信息
                            // The tracking step is the support info numbered "YDRK", read from the
                            // cache.
                            var dic = CommonCache.GetSupportInfoBySupportInfoNumber("YDRK").Id;
                            sql = string.Format($@"insert T_SAL_WAYBILL_T (FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE)
                                                                values (@WayBillId,@TrackId,@CreaterID,getdate());SELECT SCOPE_IDENTITY();");
                            var trackId = conn.QueryFirstOrDefault<int>(sql, new { WayBillId = iResult, TrackId = dic, CreaterID = importWayBill.CreaterId }, dbTran);//记录ID
                            #endregion

                            #region
                            // UpdateWaybillNumberSql returns SQL text, which is then executed on
                            // the same transaction.
                            string updateWaybillNumber = UpdateWaybillNumberSql(iResult, userSession, conn, dbTran);
                            conn.Execute(updateWaybillNumber, null, dbTran);
                            #endregion
                        }

                        #endregion

                        #region 默认生成其它费用
                        wayBill.Id = iResult;
                        // The fees use wayBill with its Id now set. A false result throws, which
                        // leaves the transaction uncommitted.
                        bool flag = AddWaybillFee(wayBill, dbTran, conn);
                        if (!flag)
                        {
                            throw new Exception("添加运单运费信息失败");
                        }
                        #endregion
                    }
                    // Reached only when every row has succeeded, so the inserts made through
                    // dbTran are committed together for the whole file.
                    dbTran.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure is passed on to the caller, so the false result is never returned
                // from this path.
                throw ex;
            }
            return result;
        }

        #endregion
    }
}
