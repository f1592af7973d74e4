/*
 * Imports waybills from an uploaded spreadsheet inside a single database transaction.
 * ImportWayBill_ZENTERO checks through IsPathInImportFolder that the file resolves inside the
 * configured import folder, reads its rows, fills blank marks from earlier rows, and rejects the
 * whole file if any of its marks already exists as a waybill. Rows are then grouped by trimmed
 * mark, and each group becomes one T_SAL_WAYBILL row built from the group's first row plus summed
 * weight, volume and piece count. Detail rows, chargeable-dimension rows, an operation log, a
 * status row and fee records follow for each group. Reference data is loaded up front and matched
 * by name, and the transaction is committed only after every group succeeds.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
	public partial class WayBillDALHelper
    {
        #region 客户导入运单
        /// <summary>
        /// 导入运单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="importWayBill"></param>
        /// <returns></returns>
        public static bool ImportWayBill_ZENTERO(UserSession userSession, ImportWayBillModel importWayBill)
        {
            #region 第一版
            var isSucceed = false;
            try
            {
                if (string.IsNullOrWhiteSpace(importWayBill.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }
                // The folder and relative path are joined with no separator added, so the
                // configured folder must end with one or FilePath must start with one.
                string importFolder = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string filePath = string.Format("{0}{1}", importFolder, importWayBill.FilePath);
                // This runs before the existence check, so a path that resolves outside the import
                // folder gets the same message as a missing file.
                if (!IsPathInImportFolder(importFolder, filePath))
                {
                    throw new Exception("找不到上传文件!");
                }
                if (!System.IO.File.Exists(filePath))
                {
                    throw new Exception("找不到上传文件!");
                }
                DataTable dtExcels = new DataTable();
                List<BatchWaybillImage> batchWaybillImageList = new List<BatchWaybillImage>();
                ExcelHeper.ReadExcelFileFromRow(filePath, ref dtExcels, 1, 0);

                if (dtExcels == null || dtExcels.Rows.Count == 0)
                    throw new Exception("文件内容为空!");
                // Channel suppliers and shipping channels are loaded once, before the connection
                // opens, and are later matched by exact trimmed name for each mark group.
                var channelList = BaseDataDALHelper.QueryChannelSupplier(new ChannelSupplier { ForbidStatus = "0" }, userSession);
                var shippingChannel = CommonDALHelper.QueryAllShippingChannel(new V_AllShippingChannelModel());
                IDbTransaction ts = null;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    #region
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // A single transaction covers every group, so an exception anywhere leaves
                    // nothing committed through this connection.
                    ts = conn.BeginTransaction();
                    string insertSql = "";
                    string Marks = "";
                    string fMarksUp = "";
                    // A blank 唛头 cell inherits the most recent mark that was new when it was seen,
                    // not merely the previous non-blank cell. For rows A, blank, B, blank, A,
                    // blank the blanks become A, B and B, because the repeated A is already in the
                    // list and leaves Marks unchanged.
                    for (int k = 0; k < dtExcels.Rows.Count; k++)
                    {
                        string fMarks = dtExcels.Rows[k]["唛头"].ToString();
                        if (string.IsNullOrWhiteSpace(fMarks))
                        {
                            dtExcels.Rows[k]["唛头"] = Marks;
                        }
                        else
                        {
                            // Membership test on a comma-terminated list. With fMarksUp = "A1,B2,"
                            // and fMarks = "B2", the search text ",A1,B2," contains ",B2,", so B2
                            // is not added twice.
                            if (("," + fMarksUp).IndexOf("," + fMarks + ",") == -1)
                            {
                                fMarksUp += fMarks + ",";
                                Marks = fMarks;
                            }
                        }
                        
                    }
                    if (fMarksUp != "")
                    {
                        // Drops the trailing comma, doubles single quotes and turns each comma
                        // into ',' so that "A1,B2," becomes A1','B2 and the IN lists below read
                        // in('A1','B2').
                        fMarksUp = fMarksUp.Substring(0, fMarksUp.Length - 1).Replace("'", "''").Replace(",", "','");
                    }
                    string sqlSelect = "select * from T_BD_CUSTOMER where FNUMBER in('" + fMarksUp + "');";
                    sqlSelect += " select a.*,b.FNUMBER TypeNumber from T_BD_SUPPORTINFO  a left join T_BD_SUPPORTINFOTYPE b on a.FSUPPORTINFOTYPEID=b.FID  where a.fForbidStatus=0 ; ";
                    sqlSelect += " select * from T_SAL_WAYBILL where fmarks in('" + fMarksUp + "') ;";
                    sqlSelect += " select * from T_BD_COMPANY where fForbidStatus=0; ";
                    // The batch returns four result sets in this order: customers whose number
                    // equals a mark, active support info with its type number, existing waybills
                    // carrying any of the marks, and active companies.
                    DataSet ds = MIROVIA.Services.LY.DAL.ToolClass.SqlHelper.Query(sqlSelect);
                    DataTable dtExcelsCustomers = ds.Tables[0];
                    DataTable dtServiceType = ds.Tables[1];
                    DataTable dtWayBill = ds.Tables[2];
                    DataTable dtCompany = ds.Tables[3];
                    CustomerModel customer = null;
                    // When IsInitSalerId is set, the customer is looked up by the CreaterId value
                    // itself; if found, it overrides the per-mark customer match for every waybill
                    // in this import.
                    if (importWayBill.IsInitSalerId == true && importWayBill.CreaterId != null)
                    {
                        try
                        {
                            string cSql = string.Format(@"select FID as Id,FSALEERID as SaleerId,FCompany Company,FNAME as Name from T_BD_CUSTOMER where FID=@CustomerId and FFORBIDSTATUS=0;");
                            customer = conn.QueryFirstOrDefault<CustomerModel>(cSql, new { CustomerId = importWayBill.CreaterId }, ts);
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }

                    // Any existing waybill with one of the file's marks aborts the import before
                    // anything is inserted, listing every duplicate joined by 、.
                    string _markStr = "";
                    string waybillNumberStr = "";
                    //验证
                    for (int i = 0; i < dtWayBill.Rows.Count; i++)
                    {
                        _markStr += dtWayBill.Rows[i]["FMARKS"]?.ToString() + "、";
                    }

                    if (_markStr != "")
                    {
                        _markStr = _markStr.Substring(0, _markStr.Length - 1);
                        throw new Exception($"已重复的唛头：{_markStr}，请检查！！！");
                    }

                    string sql = "";
                    string fNumberUp = "";
                    // Marks are trimmed in place up front so that the duplicate check and the
                    // grouping Select further down compare the same trimmed text.
                    for (int i = 0; i < dtExcels.Rows.Count; i++)
                    {
                        var _row = dtExcels.Rows[i];
                        _row["唛头"] = _row["唛头"].ToString().Trim();
                    }
                    //以唛头分组
                    for (int j = 0; j < dtExcels.Rows.Count; j++)
                    {
                        var row = dtExcels.Rows[j];
                        row["唛头"] = row["唛头"].ToString().Trim();
                        string nNumber = row["唛头"].ToString().Trim();
                        // Only the first row of each distinct non-empty mark creates a waybill;
                        // later rows with that mark are skipped here and are picked up again
                        // through the group Select.
                        if (nNumber == "" || ("," + fNumberUp).IndexOf("," + nNumber + ",") > -1)
                        {
                            continue;
                        }
                        else
                        {
                            fNumberUp += nNumber + ",";
                        }
                        WayBillModel Model = new WayBillModel();
                        //目的地
                        DataRow[] drCity;
                        // The destination name must match an active support-info FNAME under type
                        // number ZCGJ; the first match supplies PortId, and no match aborts the
                        // whole import.
                        drCity = dtServiceType.Select(" FNAME='" + row["目的地"]?.ToString() + "' and TypeNumber='ZCGJ'");
                        if (drCity.Length == 0)
                        {
                            throw new Exception($"没有找到目的地:{row["目的地"]}，请检查！！！");
                        }
                        Model.PortId = drCity[0]["FID"].ToInt();

                        //运输方式
                        DataRow[] dr;
                        // The transport method is resolved the same way under type number YSFS.
                        dr = dtServiceType.Select(" FNAME='" + row["运输方式"]?.ToString() + "' and TypeNumber='YSFS'");
                        if (dr.Length == 0)
                        {
                            throw new Exception($"没有找到运输方式:{row["运输方式"]}，请检查！！！");
                        }
                        Model.ShippingMethodId = dr[0]["FID"].ToInt();
                        //发货公司
                        DataRow[] drCompany = dtCompany.Select(" FCOMPANYNAME='obredex'  ");
                        Model.CompanyId = drCompany[0]["FID"].ToInt();
                        DataRow[] drs;
                        // Customer rows whose FNUMBER equals the mark; used only when no customer
                        // was loaded from CreaterId.
                        drs = dtExcelsCustomers.Select(" FNUMBER='" + row["唛头"]?.ToString() + "'");

                        // The trimmed mark is stored both as the waybill's marks and as its
                        // number.
                        Model.Marks = row["唛头"].ToString().Trim();
                        Model.Number = row["唛头"].ToString().Trim();
                        Model.CreaterId = importWayBill.CreaterId;
                        //这样写是考虑了有一些客户反馈过来的数据没有EXCELL格式那样会报错
                        if (dtExcels.Columns.Contains("国际单号"))
                        {
                            var vtn = row["国际单号"];
                            if (vtn != null && vtn != DBNull.Value)
                            {
                                Model.TrackNO = vtn.ToString().Trim();
                            }
                        }

                        if (dtExcels.Columns.Contains("成本渠道"))
                        {
                            // An unmatched channel name leaves ChannelSupplierId unset instead of
                            // failing.
                            var existModel = channelList.FirstOrDefault(c => c.ChannelName == row["成本渠道"].ToString().Trim());
                            if (existModel != null && existModel.Id > 0)
                            {
                                Model.ChannelSupplierId = existModel.Id;
                            }
                        }

                        if (dtExcels.Columns.Contains("出货渠道"))
                        {
                            var shipmodel = shippingChannel.FirstOrDefault(c => c.Name == row["出货渠道"].ToString().Trim());
                            if (shipmodel != null && shipmodel.Id > 0)
                            {
                                Model.ShippingChannelId = shipmodel.Id;
                            }
                        }

                        // The CreaterId customer takes precedence; otherwise the mark's customer
                        // supplies CustomerId, and its saler id is copied only when it is
                        // positive.
                        if (customer != null && importWayBill.IsInitSalerId == true)
                        {
                            Model.SalerId = customer.SaleerId;
                            Model.CustomerId = customer.Id;
                        }
                        else if (drs.Length > 0)
                        {
                            var sl = drs[0];
                            Model.CustomerId = StringHelper.ToLong(sl["FID"]);
                            if (StringHelper.ToLong(sl["FSALEERID"]) > 0)
                            {
                                Model.SalerId = StringHelper.ToLong(sl["FSALEERID"]);
                            }
                        }

                        // Fixed defaults for every imported waybill; the goods nature is looked up
                        // by a fixed name under type number HWXZ, and the code assumes that row
                        // exists.
                        Model.STOCKID = 1;
                        Model.GoodsName = row["品名"].ToString();
                        Model.OrderType = "传统运单";
                        //物品性质
                        DataRow[] drNature = dtServiceType.Select(" FNAME='NORMAL(普通货)' and TypeNumber='HWXZ'");
                        Model.GoodsNatureId = StringHelper.ToLong(drNature[0]["FID"]);
                        Model.Status = WayBillStatus.WaitMeasured;
                        Model.Remarks = row["备注"].ToString();
                        Model.ActualDeclaredValue = Transformation.ToDecimal(row["价值"]);
                        Model.Consignees = row["收件人"].ToString();
                        Model.Tel = row["电话"].ToString();
                        Model.Postcode = row["邮编"].ToString();
                        Model.Address = row["地址"].ToString();
                        //总重量和总尺寸和总件数
                        //明细表新增长宽高，导入之后也需要导入到明细表
                        System.Data.DataRow[] drVs;
                        // Collects every row of this mark group, including rows whose blank mark
                        // was filled in earlier, for the totals and detail rows.
                        drVs = dtExcels.Select(" 唛头='" + nNumber + "' ");
                        decimal Weight = 0;
                        decimal Volume = 0;
                        int QTY = 0;
                        decimal ConfirmVolume = 0;
                        // For each row, 总重量 is added to Weight; Volume uses 长/宽/高/件数 when all four
                        // columns exist and the 确认 columns otherwise. For example, 50×40×30 with 2
                        // pieces adds 60000/1000000×2 = 0.12.
                        for (int v = 0; v < drVs.Length; v++)
                        {
                            Weight = Weight + Transformation.ToDecimal(drVs[v]["总重量"], 2);
                            //文件内容未必要体积这列，容错
                            if (drVs[v].Table.Columns.Contains("长") && drVs[v].Table.Columns.Contains("宽") && drVs[v].Table.Columns.Contains("高") && drVs[v].Table.Columns.Contains("件数"))
                            {
                                //客户填写的尺寸/1000000=m3，乘件数=m3  
                                Volume = Volume + Transformation.ToDecimal(drVs[v]["长"]) * Transformation.ToDecimal(drVs[v]["宽"]) * Transformation.ToDecimal(drVs[v]["高"]) / 1000000 * Transformation.ToInt(drVs[v]["件数"]);
                            }
                            else
                            {
                                //客户填写的尺寸/1000000=m3，乘件数=m3
                                Volume = Volume + Transformation.ToDecimal(drVs[v]["确认长"]) * Transformation.ToDecimal(drVs[v]["确认宽"]) * Transformation.ToDecimal(drVs[v]["确认高"]) / 1000000 * Transformation.ToInt(drVs[v]["确认件数"]);
                            }

                            // ConfirmVolume always reads the 确认 columns, and the DataRow indexer
                            // throws for a missing column, so the sheet must contain them even
                            // when the plain dimension columns are present.
                            QTY = QTY + Transformation.ToInt(drVs[v]["总件数"]);
                            ConfirmVolume += Transformation.ToDecimal(drVs[v]["确认长"]) * Transformation.ToDecimal(drVs[v]["确认宽"]) * Transformation.ToDecimal(drVs[v]["确认高"]) / 1000000 * Transformation.ToInt(drVs[v]["确认件数"]);
                        }
                        Model.Weight = Weight;
                        Model.Volume = Volume;
                        Model.QTY = QTY;
                        Model.ConfirmVolume = ConfirmVolume;

                        //添加运单
                        var searchFormate = CommonFunctionHelper.GetSearchFormate<WayBillModel>(Model);
                        // The new id comes from getWaybillId rather than from the database, so the
                        // same value can be reused for the log, detail, status and fee rows.
                        long waybillId = getWaybillId();
                        // Replace acts on every "(" in the generated field and value lists,
                        // prepending FID and the pre-fetched id so that the insert stores that id
                        // explicitly.
                        searchFormate.InsertField = searchFormate.InsertField.Replace("(", "(FID,");
                        searchFormate.InsertValue = searchFormate.InsertValue.Replace("(", "(" + waybillId.ToString() + ",");
                        insertSql = string.Format("insert T_SAL_WAYBILL {0}\r\n                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormate.InsertField, searchFormate.InsertValue);
                        // Model serves as the parameter object for the generated insert, which
                        // runs inside transaction ts.
                        Dapper.SqlMapper.Execute(conn, insertSql, Model, ts);
                        int newWaybillId = Convert.ToInt32(waybillId);

                        //写操作日志
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = importWayBill.CreaterId,
                            BillId = newWaybillId,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Create,
                            Contents = $"导入新增运单{newWaybillId}",
                            JsonData = JsonConvert.SerializeObject(Model)
                        }, conn, ts);

                        // Detail, status and statistics rows are written only for a positive id;
                        // the fee step below runs in either case.
                        if (newWaybillId > 0)
                        {
                            //添加运单明细
                            insertSql = "";
                            // One T_SAL_WAYBILL_V row per group row, using the same column choice
                            // as the volume total; rows with zero weight and zero volume are
                            // skipped, and the piece count fills both FQTY and FPCS.
                            for (int m = 0; m < drVs.Length; m++)
                            {
                                decimal _WeightTmp = Transformation.ToDecimal(drVs[m]["总重量"], 2);
                                decimal _VolumeTmp = 0;
                                if (drVs[m].Table.Columns.Contains("长") && drVs[m].Table.Columns.Contains("宽") && drVs[m].Table.Columns.Contains("高") && drVs[m].Table.Columns.Contains("件数"))
                                {
                                    _VolumeTmp = ((Transformation.ToDecimal(drVs[m]["长"]) * Transformation.ToDecimal(drVs[m]["宽"]) * Transformation.ToDecimal(drVs[m]["高"])) / 1000000) * Transformation.ToInt(drVs[m]["件数"]);
                                    if (_WeightTmp == 0 && _VolumeTmp == 0)
                                    {
                                        continue;
                                    }
                                    insertSql += $"INSERT INTO[dbo].[T_SAL_WAYBILL_V]([FWAYBILLID],[FLENGTH],[FWIDTH],[FHEIGHT],[FVOLUME],[FUnitWeight],[FWEIGHT],[FQTY],[FCREATERID],[FPCS])" +
                                        $"VALUES({newWaybillId},{Transformation.ToDecimal(drVs[m]["长"])},{Transformation.ToDecimal(drVs[m]["宽"])},{Transformation.ToDecimal(drVs[m]["高"])},{_VolumeTmp},0,{_WeightTmp},{Transformation.ToDecimal(drVs[m]["件数"])},{importWayBill.CreaterId},{Transformation.ToInt(drVs[m]["件数"])});";
                                }
                                else
                                {
                                    _VolumeTmp = ((Transformation.ToDecimal(drVs[m]["确认长"]) * Transformation.ToDecimal(drVs[m]["确认宽"])) * Transformation.ToDecimal(drVs[m]["确认高"]) / 1000000) * Transformation.ToInt(drVs[m]["确认件数"]);
                                    if (_WeightTmp == 0 && _VolumeTmp == 0)
                                    {
                                        continue;
                                    }
                                    insertSql += $"INSERT INTO[dbo].[T_SAL_WAYBILL_V]([FWAYBILLID],[FLENGTH],[FWIDTH],[FHEIGHT],[FVOLUME],[FUnitWeight],[FWEIGHT],[FQTY],[FCREATERID],[FPCS])" +
                                        $"VALUES({newWaybillId},{Transformation.ToDecimal(drVs[m]["确认长"])},{Transformation.ToDecimal(drVs[m]["确认宽"])},{Transformation.ToDecimal(drVs[m]["确认高"])},{_VolumeTmp},0,{_WeightTmp},{Transformation.ToDecimal(drVs[m]["确认件数"])},{importWayBill.CreaterId},{Transformation.ToInt(drVs[m]["确认件数"])});";
                                }
                            }
                            //批量添加计费重
                            for (int m = 0; m < drVs.Length; m++)
                            {
                                decimal _UnitWeight = 0;
                                decimal _WeightTmp = _UnitWeight * Transformation.ToInt(drVs[m]["确认件数"]);
                                decimal _VolumeTmp = (Transformation.ToDecimal(drVs[m]["确认长"]) * Transformation.ToDecimal(drVs[m]["确认宽"]) * Transformation.ToDecimal(drVs[m]["确认高"])) / 1000000 * Transformation.ToInt(drVs[m]["确认件数"]);
                                if (_WeightTmp == 0 && _VolumeTmp == 0)
                                {
                                    continue;
                                }
                                insertSql += $"INSERT INTO[dbo].[T_SAL_WAYBILL_CV]([FWAYBILLID],[FLENGTH],[FWIDTH],[FHEIGHT],[FVOLUME],[FUnitWeight],[FWEIGHT],[FQTY],[FCREATERID])" +
                                    $"VALUES({newWaybillId},{Transformation.ToDecimal(drVs[m]["确认长"])},{Transformation.ToDecimal(drVs[m]["确认宽"])},{Transformation.ToDecimal(drVs[m]["确认高"])},{_VolumeTmp},0,{_WeightTmp},{Transformation.ToDecimal(drVs[m]["确认件数"])},{importWayBill.CreaterId});";
                            }
                            // Empty means every row in the group was skipped by both passes; j + 1
                            // is the 1-based position of the group's first row in the sheet.
                            if (insertSql == "")
                            {
                                throw new Exception("第" + (j + 1).ToString() + "条数据件数或重量体积均为0，计算异常，请检查");
                            }

                            // All detail and chargeable-dimension inserts for the group run as a
                            // single batch in the transaction.
                            Dapper.SqlMapper.Execute(conn, insertSql, transaction: ts, commandType: CommandType.Text);

                            //插入统计相关的信息
                            InsertWayBillStatistics(newWaybillId);

                            //添加状态
                            var ydrkId = CommonCache.GetSupportInfoBySupportInfoNumber("YDRK").Id;
                            // A status row with the YDRK track id is inserted; under the fixed
                            // login company name, the SQL returned by UpdateWaybillNumberSql is
                            // appended and runs in the same batch.
                            sql = string.Format("insert T_SAL_WAYBILL_T (FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE)\r\n                                                                values (@WayBillId,@TrackId,@CreaterID,getdate());SELECT SCOPE_IDENTITY();");
                            if (userSession.LoginCompany == "obredex")
                            {
                                sql += UpdateWaybillNumberSql(newWaybillId, userSession, conn, ts, null);
                            }

                            var rId = Dapper.SqlMapper.QueryFirstOrDefault<int>(conn, sql, new { WayBillId = newWaybillId, TrackId = ydrkId, CreaterID = importWayBill.CreaterId }, ts);
                        }
                        // The fee step needs the id, so Model.Id is set first; a false result
                        // throws, which leaves the transaction uncommitted.
                        Model.Id = newWaybillId;
                        bool isFeeAdded = AddWaybillFee(Model, ts, conn, null);
                        if (!isFeeAdded)
                        {
                            throw new Exception("添加运单运费信息失败");
                        }
                    }
                    // Commits only after every mark group has succeeded. If an exception escapes
                    // first, disposing the connection at the end of the using block rolls back the
                    // uncommitted transaction.
                    ts.Commit();
                    isSucceed = true;
                    #endregion
                }
            }

            catch (Exception)
            {
                throw;
            }
            // Because the catch rethrows, the method either returns true or throws; it never
            // returns false.
            return isSucceed;
            #endregion
        }

        /// <summary>
        /// Resolves both paths to absolute form, so segments such as .. are collapsed before the
        /// comparison, and an empty base means the current directory. A separator is appended to
        /// the root so that C:\imp does not accept C:\import2\a.xlsx, and C:\imp\..\a.xlsx resolves
        /// to C:\a.xlsx and fails. The comparison ignores case.
        /// </summary>
        private static bool IsPathInImportFolder(string baseFolder, string path)
        {
            string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()))
            {
                root += System.IO.Path.DirectorySeparatorChar;
            }
            return System.IO.Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
