/*
 * Imports waybills from an uploaded Excel sheet into the database inside one SQL transaction. The
 * file path is checked to lie inside the configured import folder, the sheet is read into a
 * DataTable, and the required headers are renamed to model property names. Blank express item
 * numbers are filled from the row above, and rows are grouped so that each express item number
 * becomes one waybill with one volume line per row. Lookups for shipping method, warehouse,
 * customer and packing type are loaded before the group loop, goods names are batch-translated to
 * English, and the inserts for each new waybill run before a single commit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 运单DAL
    /// </summary>
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 货运接口——导入运单
        /// </summary>
        /// <param name="userSession">user对象</param>
        /// <param name="importWayBill">导入运单对象</param>
        /// <returns>导入响应</returns>
        public static bool ImportWayBill_IxmeVia(UserSession userSession, ImportWayBillModel importWayBill)
        {
            // Stays false until the commit succeeds; every failure is rethrown, so a caller sees
            // either true or an exception.
            bool result = false;

            try
            {
                // A blank relative path is rejected before any disk access.
                if (string.IsNullOrWhiteSpace(importWayBill.FilePath)) throw new Exception("文件路径不能为空!");
                var importFolder = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                // The folder and the relative path are joined by plain concatenation, so any
                // separator between them has to come from one of the two values.
                var filePath = $"{importFolder}{importWayBill.FilePath}";
                // Runs before the existence test, so a path that resolves outside the import
                // folder, for example through "..", gets the same not-found error as a missing
                // file.
                if (!IsInsideImportFolder(importFolder, filePath)) throw new Exception("找不到上传文件!");
                if (!System.IO.File.Exists(filePath)) throw new Exception("找不到上传文件!");

                System.Data.DataTable dt = new System.Data.DataTable();

                // 使用兼容该Excel格式的读取方法
                ExcelHeper.ReadExcelFile(filePath, ref dt);

                // Covers both a reader that leaves no table and a sheet with headers but no data
                // rows.
                if (dt == null || dt.Rows.Count == 0) throw new Exception("文件内容为空!");

                #region 列映射和验证

                // 定义必需的列映射（支持中英文列名，去除空格匹配）
                var requiredColumns = new Dictionary<string, string>
                {
                    { "运输方式shipmethod", "ShippingMethod" },
                    { "入仓日期warehousetime", "StorageDate" },
                    { "板号(堆放区)", "ShelfNO" },
                    { "快递件序号expressitemnumber", "ExpressItemNumber" },
                    { "唛头code", "Marks" },
                    { "客人信息guestinformation", "CustomerName" },
                    { "客户电话contactnumber", "Tel" },
                    { "产品信息productinformation", "GoodsName" },
                    { "品牌brand", "Quality" },
                    { "件数packages", "Qty" },
                    { "单票重量(kgs)", "Weight" },
                    { "长(l)", "Length" },
                    { "宽(w)", "Width" },
                    { "高(h)", "Height" },
                    { "体积(cbm)", "Volume" },
                    { "总体积(cbm)", "TotalVolume" },
                    { "包装方式", "PackingType" },
                    { "备注", "Remark" }
                };

                // 移除前后的空格对进行列名的匹配
                var missingColumns = new List<string>();

                // 匹配标准化后的列名
                foreach (var requiredColumn in requiredColumns)
                {
                    // For each required header, the first file column whose normalized name equals
                    // the key is renamed to the English property name, so later code reads cells
                    // by names such as "ExpressItemNumber" whatever language the sheet uses.
                    bool found = false;
                    foreach (System.Data.DataColumn column in dt.Columns)
                    {
                        var fileColumn = ExcelHeper.NormalizeColumn(column.ColumnName);
                        if (fileColumn == requiredColumn.Key)
                        {
                            // Once a column is renamed it no longer normalizes to any Chinese key,
                            // so a second file column with the same header stays under its own
                            // name and is ignored.
                            column.ColumnName = requiredColumn.Value;
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        // Every absent header is collected first, so the error names all of them
                        // at once instead of stopping at the first.
                        missingColumns.Add(requiredColumn.Key);
                    }
                }

                if (missingColumns.Count > 0)
                {
                    // Any missing column stops the import before a database connection is opened.
                    throw new Exception($"缺少必要列：{string.Join("，", missingColumns)}");
                }

                // The optional warehouse column is looked up by its exact raw header; it is not
                // part of the renaming loop above.
                var hasWarehouseColumn = dt.Columns.Contains("仓库");

                // 对带批次快递件序号的，相同批次无需填入快递件序号
                string previousNo = "";
                // Forward-fills blank express item numbers from the nearest non-blank row above.
                // Example: A1, blank, blank, B2, blank becomes A1, A1, A1, B2, B2. Blank rows
                // before the first number stay blank, form a group with an empty key, and later
                // fail the required-field check.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var row = dt.Rows[i];
                    var expressItemNumber = Convert.ToString(row["ExpressItemNumber"]).Trim();

                    if (!string.IsNullOrWhiteSpace(expressItemNumber))
                    {
                        previousNo = expressItemNumber;
                    }
                    else if (!string.IsNullOrWhiteSpace(previousNo))
                    {
                        row["ExpressItemNumber"] = previousNo;
                    }
                }

                #endregion

                // Every query and insert below passes this transaction, so lookups and existence
                // checks see the rows already inserted by earlier groups, and leaving the using
                // block without reaching Commit discards all of the import's inserts.
                IDbTransaction tran = null;

                // Fallback warehouse, used only when the company has no warehouse link row.
                var stockId = QueryStockId(userSession);

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();

                    #region 批量查询和初始化数据

                    // 1. 批量查询运输方式
                    var sql = "SELECT FID, FNAME FROM T_BD_SUPPORTINFO WHERE FSUPPORTINFOTYPEID=6 AND FFORBIDSTATUS=0";
                    // Keys are trimmed names; two active shipping methods whose trimmed names
                    // match make ToDictionary throw, which aborts the import.
                    var shippingMethodDict = conn.Query(sql, null, tran, true).ToDictionary(x => ((string)x.FNAME).Trim(), x => (long)x.FID);

                    // 2. 批量查询仓库
                    sql = "SELECT FId, FNAME FROM T_BD_WAREHOUSE";
                    // Same rule as above: duplicate trimmed warehouse names throw.
                    var warehouseDict = conn.Query(sql, null, tran, true).ToDictionary(x => ((string)x.FNAME).Trim(), x => (long)x.FId);

                    // 3. 批量查询客户信息
                    sql = "SELECT FID as Id,FNAME as Name,FSALEERID as SaleerId,FTEL as Tel FROM T_BD_CUSTOMER WHERE FNAME IN @CustomerNames";
                    // Distinct trimmed customer names from all rows, including an empty one, are
                    // sent in one query; Dapper expands the list parameter into an IN list.
                    var customerNames = dt.AsEnumerable().Select(row => Convert.ToString(row["CustomerName"]).Trim()).Distinct().ToList();
                    var customerList = conn.Query<CustomerModel>(sql, new { CustomerNames = customerNames }, tran, true).ToList();

                    // 4. 获取默认仓库ID
                    sql = "SELECT FWAREHOUSEID FROM T_BD_WAREHOUSECOMPANY WHERE FCOMPANYID=@CompanyId";
                    var warehouseIdList = conn.Query<long>(sql, new { CompanyId = userSession.Company }, tran, true).ToList();
                    // The first warehouse linked to the user's company wins; rows with a filled
                    // warehouse column override this later.
                    var defaultStockId = warehouseIdList.Count > 0 ? warehouseIdList[0] : stockId;

                    // 5. 获取支持信息ID
                    var trackId = CommonCache.GetSupportInfoBySupportInfoNumber("YDRK").Id;
                    // Null when no active support info of this type is found, in which case
                    // waybills are created with no port.
                    var FZCGJ = CommonDALHelper.QuerySupportInfo(new SupportInfoModel() { ForbidStatus = "0", SupporInfoTypeNumber = "ZCGJ" })?.FirstOrDefault()?.Id;
                    var portId = FZCGJ;

                    // 6. 查询包装方式支持信息
                    var supportInfoBZ = CommonDALHelper.QuerySupportInfo(new SupportInfoModel() { ForbidStatus = "0", SupporInfoTypeNumber = "BZ" })?.ToList();

                    #endregion

                    #region 数据分组和验证

                    // 按快递件序号分组
                    var groupedRows = dt.AsEnumerable().GroupBy(row => Convert.ToString(row["ExpressItemNumber"]).Trim()).ToList();

                    // Holds only waybills that do not yet exist, together with their volume lines
                    // and pre-generated id, for the translation and insert phases.
                    var waybills = new List<(WayBillModel waybill, List<WayBillVolumeModel> volumes, long waybillId)>();

                    foreach (var group in groupedRows)
                    {
                        var firstRow = group.First();
                        var expressItemNumber = group.Key;
                        var shippingMethod = Convert.ToString(firstRow["ShippingMethod"]).Trim();
                        var storageDate = Convert.ToString(firstRow["StorageDate"]).Trim();
                        var shelfNO = Convert.ToString(firstRow["ShelfNO"]).Trim();
                        var marks = Convert.ToString(firstRow["Marks"]).Trim();
                        var sCustomerName = Convert.ToString(firstRow["CustomerName"]).Trim();
                        var tel = Convert.ToString(firstRow["Tel"]).Trim();
                        var quality = Convert.ToString(firstRow["Quality"]).Trim();
                        var totalVolumeStr = Convert.ToString(firstRow["TotalVolume"]).Trim();
                        // The first row's total volume, converted with precision 3; a non-positive
                        // result later makes the waybill volume fall back to the sum of the line
                        // volumes.
                        var totalVolume = stringToDecimal(totalVolumeStr, 3);
                        var sPackingType = Convert.ToString(firstRow["PackingType"]).Trim();
                        var remark = Convert.ToString(firstRow["Remark"]).Trim();

                        // 验证必填字段
                        if (string.IsNullOrWhiteSpace(marks) || string.IsNullOrWhiteSpace(expressItemNumber) || string.IsNullOrWhiteSpace(shippingMethod))
                        {
                            // The first group that fails this check aborts the whole import,
                            // including groups already processed.
                            throw new Exception("唛头,快递件序号,运输方式不可为空！");
                        }

                        // 查找运输方式
                        if (!shippingMethodDict.TryGetValue(shippingMethod, out long shippingMethodId))
                            throw new Exception("没有找到运输方式: " + shippingMethod);

                        // 确定仓库ID
                        var stockidItem = defaultStockId;
                        // A blank warehouse cell keeps the default; a filled one must match a
                        // trimmed warehouse name exactly or the import fails.
                        if (hasWarehouseColumn)
                        {
                            var warehouseName = Convert.ToString(firstRow["仓库"]).Trim();
                            if (!string.IsNullOrWhiteSpace(warehouseName))
                            {
                                if (!warehouseDict.TryGetValue(warehouseName, out stockidItem))
                                    throw new Exception($"仓库信息{warehouseName}未在系统内找到");
                            }
                        }

                        // 查找包装方式
                        long? packagingType = null;
                        // A blank packing type leaves it null; a filled one must equal an active
                        // packing-type name exactly.
                        if (!string.IsNullOrWhiteSpace(sPackingType))
                        {
                            packagingType = supportInfoBZ?.FirstOrDefault(e => e.Name == sPackingType)?.Id;
                            if (packagingType == null || packagingType <= 0)
                            {
                                throw new Exception("没有找到包装方式: " + sPackingType);
                            }
                        }

                        // 查找客户信息
                        long? saleId = null;
                        long? saleerId = null;
                        // A blank customer leaves customer and salesperson null; a filled name
                        // must equal a fetched customer name under == comparison.
                        if (!string.IsNullOrWhiteSpace(sCustomerName))
                        {
                            var customerItem = customerList.FirstOrDefault(e => e.Name == sCustomerName);
                            if (customerItem == null)
                            {
                                throw new Exception("没有找到客户: " + sCustomerName);
                            }
                            saleId = customerItem.Id;

                            // The customer's stored phone is used only when the sheet leaves the
                            // phone blank.
                            if (string.IsNullOrWhiteSpace(tel))
                            {
                                tel = customerItem.Tel;
                            }

                            saleerId = customerItem.SaleerId;
                        }

                        // 生成运单ID和编号
                        var waybillId = getWaybillId();
                        var waybillNumber = "LX" + GenerateWaybillNumber();

                        // 创建运单对象
                        var waybill = new WayBillModel
                        {
                            ShippingMethodId = shippingMethodId,
                            Marks = marks,
                            CreaterId = importWayBill.CreaterId,
                            StorageDate = storageDate,
                            ShelfNO = shelfNO,
                            Quality = quality,
                            Remarks = remark,
                            OrderType = "传统运单",
                            Status = WayBillStatus.WaitSip,
                            CompanyId = userSession.Company,
                            STOCKID = (int)stockidItem,
                            Number = waybillNumber,
                            ExpressItemNumber = expressItemNumber,
                            PACKAGINGTYPEID = (int?)packagingType,
                            Tel = tel,
                            CustomerId = saleId,
                            SalerId = saleerId,
                            PortId = portId
                        };

                        #region 检查运单是否已存在
                        sql = "SELECT FID, FNUMBER, FSTATUS FROM T_SAL_WAYBILL WHERE FEXPRESSITEMNUMBER=@ExpressItemNumber";
                        dynamic queryWayBill = conn.QueryFirstOrDefault(sql, new { ExpressItemNumber = waybill.ExpressItemNumber }, tran);

                        // If a waybill with this express item number already exists, an
                        // export-status waybill stops the whole import. Any other existing one
                        // adds nothing to the list, so it is not inserted again.
                        if (queryWayBill != null)
                        {
                            // Status is compared as a literal string; any other status of an
                            // existing waybill lets the import continue without touching it.
                            if (queryWayBill.FSTATUS == "已出库")
                                throw new Exception("运单" + queryWayBill.FNUMBER + "已出库，不可再导入数据");
                        }
                        else
                        {
                            // The object returned by CheckedWaybill replaces the built one, so
                            // everything below works on that instance.
                            waybill = CheckedWaybill(waybill, userSession);
                        #endregion

                            #region 处理运单明细
                            var waybillDetails = new List<WayBillVolumeModel>();
                            var goodsNames = new HashSet<string>();

                            foreach (var row in group)
                            {
                                var goodsName = Convert.ToString(row["GoodsName"]).Trim();
                                if (!string.IsNullOrWhiteSpace(goodsName))
                                {
                                    // Each goods name is cut to 100 characters for its volume
                                    // line, and the HashSet keeps one copy of each distinct name
                                    // for the waybill summary.
                                    if (goodsName.Length > 100) goodsName = goodsName.Substring(0, 100);
                                    goodsNames.Add(goodsName);
                                }

                                var qtyStr = Convert.ToString(row["Qty"]).Trim();
                                var volumeStr = Convert.ToString(row["Volume"]).Trim();
                                var weightStr = Convert.ToString(row["Weight"]).Trim();
                                var lengthStr = Convert.ToString(row["Length"]).Trim();
                                var widthStr = Convert.ToString(row["Width"]).Trim();
                                var heightStr = Convert.ToString(row["Height"]).Trim();

                                // Blank numeric cells count as zero rather than failing
                                // conversion.
                                var qty = string.IsNullOrWhiteSpace(qtyStr) ? 0 : stringToLong(qtyStr);
                                var weight = string.IsNullOrWhiteSpace(weightStr) ? 0.00M : stringToDecimal(weightStr, 2);
                                var length = string.IsNullOrWhiteSpace(lengthStr) ? 0.00M : stringToDecimal(lengthStr, 2);
                                var width = string.IsNullOrWhiteSpace(widthStr) ? 0.00M : stringToDecimal(widthStr, 2);
                                var height = string.IsNullOrWhiteSpace(heightStr) ? 0.00M : stringToDecimal(heightStr, 2);

                                // 体积计算：优先使用Volume字段，否则用长宽高计算
                                var volume = string.IsNullOrWhiteSpace(volumeStr)
                                    ? stringToDecimal((length * width * height).ToString(), 3)
                                    : stringToDecimal(volumeStr, 3);

                                // The sheet's weight is per piece, so the line weight is weight
                                // times quantity, for example 2.5 kg times 4 pieces gives 10; the
                                // per-piece value is kept as UnitWeight.
                                var totalWeight = weight * qty;

                                waybillDetails.Add(new WayBillVolumeModel
                                {
                                    WayBillId = waybillId,
                                    Length = length,
                                    Width = width,
                                    Height = height,
                                    Volume = volume,
                                    Weight = totalWeight,
                                    QTY = (int)qty,
                                    IsFullVolume = "0",
                                    GoodsName = goodsName,
                                    GoodsEnName = "",
                                    UnitWeight = weight,
                                    Remarks = ""
                                });
                            }

                            // 生成运单摘要
                            waybill.GoodsName = string.Join(",", goodsNames.Take(10));
                            // At most ten distinct goods names are joined, then the summary is cut
                            // to 300 characters.
                            if (waybill.GoodsName.Length > 300) waybill.GoodsName = waybill.GoodsName.Substring(0, 300);

                            // 按文件中的总体积计算
                            waybill.QTY = waybillDetails.Sum(v => v.QTY == null ? 0 : v.QTY.Value);
                            waybill.Weight = waybillDetails.Sum(v => v.Weight);
                            // Example: a file total of 1.2 is used as is; a total of 0 with line
                            // volumes 0.06 and 0.1 gives 0.16.
                            waybill.Volume = totalVolume <= 0 ? waybillDetails.Sum(v => v.Volume) : totalVolume;

                            waybills.Add((waybill, waybillDetails, waybillId));
                            #endregion
                        }
                    }

                    #region 批量翻译优化

                    // Counts waybills visited so the remaining batch is sent on the last one.
                    int curCount = 0;
                    string toTransStr = "";
                    List<MIROVIA.Services.LY.DAL.ToolClass.youdao.TranslateResult> allTranslations = new List<MIROVIA.Services.LY.DAL.ToolClass.youdao.TranslateResult>();

                    foreach (var item in waybills)
                    {
                        var currentWaybill = item.waybill;

                        curCount++;

                        // 翻译商品名称
                        if (string.IsNullOrWhiteSpace(currentWaybill.GoodsEnName) &&
                            !string.IsNullOrWhiteSpace(currentWaybill.GoodsName))
                            currentWaybill.GoodsName = currentWaybill.GoodsName.Replace("\n", "").Trim();
                        {

                            // 批量翻译优化：积累多个商品名称，减少API调用次数
                            // 收集到的字符串长度超过限制时，立即执行批量翻译，然后重置缓存开始新的批次
                            if (toTransStr.Length > 4500)
                            {
                                // Each name is appended as "&q=name", so the buffer always starts
                                // with "&"; Substring(1) drops it, giving "q=A&q=B". A batch is
                                // sent once the buffer exceeds 4500 characters, and the current
                                // name starts the next buffer.
                                toTransStr = toTransStr.Substring(1, toTransStr.Length - 1);
                                var batchTranslations = CommonFunctionDALHelper.BatchTranslate(toTransStr, "zh-CHS", "en");
                                allTranslations.AddRange(batchTranslations);
                                toTransStr = "&q=" + currentWaybill.GoodsName;
                            }
                            else
                            {
                                toTransStr = toTransStr + "&q=" + currentWaybill.GoodsName;
                            }

                            // 最后一个运单时，翻译剩余的内容
                            if (!string.IsNullOrWhiteSpace(toTransStr) && curCount == waybills.Count)
                            {
                                // Runs on the last waybill so whatever is left in the buffer is
                                // translated too.
                                toTransStr = toTransStr.Substring(1, toTransStr.Length - 1);

                                var batchTranslations = CommonFunctionDALHelper.BatchTranslate(toTransStr, "zh-CHS", "en");
                                allTranslations.AddRange(batchTranslations);
                                toTransStr = "";
                            }
                        }
                    }

                    // 将翻译结果应用到运单中
                    if (allTranslations != null && allTranslations.Count > 0)
                    {
                        foreach (var translation in allTranslations)
                        {
                            // Translations are matched back by comparing the returned query text
                            // to each waybill's GoodsName, after the same newline removal and
                            // trim.
                            string queryitem = translation.query?.ToString().Replace("\n", "").Trim() ?? "";
                            string translationitem = translation.translation?.ToString().Trim() ?? "";

                            if (!string.IsNullOrWhiteSpace(queryitem) && !string.IsNullOrWhiteSpace(translationitem))
                            {
                                // 根据翻译结果匹配对应的运单并自动填充GoodsEnName参数
                                var waybillGoodsNameList = waybills.Where(w => !string.IsNullOrWhiteSpace(w.waybill.GoodsName) &&
                                    w.waybill.GoodsName == queryitem &&
                                    string.IsNullOrWhiteSpace(w.waybill.GoodsEnName)).ToList();

                                waybillGoodsNameList.ForEach(w => w.waybill.GoodsEnName = translationitem);
                            }
                        }
                    }
                    #endregion

                    #region 执行批量插入
                    foreach (var item in waybills)
                    {
                        var waybill = item.waybill;
                        var volumes = item.volumes;
                        var waybillId = item.waybillId;

                        #region 插入运单
                        // Builds the column and value lists from the waybill model; the id
                        // generated earlier is prepended to both so the row and its detail lines
                        // share a known FID.
                        var sbSQLParams = CommonFunctionHelper.GetSearchFormate(waybill);
                        if (sbSQLParams == null) throw new Exception("插入内容不能为空！");

                        sbSQLParams.InsertField = sbSQLParams.InsertField.Replace("(", "(FID,");
                        sbSQLParams.InsertValue = sbSQLParams.InsertValue.Replace("(", "(" + waybillId + ",");

                        var sqlwaybill = "INSERT T_SAL_WAYBILL " + sbSQLParams.InsertField + " VALUES " + sbSQLParams.InsertValue;
                        // Dapper binds the waybill's properties to the parameters named in the
                        // generated value list.
                        conn.Execute(sqlwaybill, waybill, tran);
                        // The id is set on the model after the insert so that the fee and log
                        // steps that follow can use it.
                        waybill.Id = (int)waybillId;

                        // 记录日志
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = importWayBill.CreaterId,
                            BillId = waybillId,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Create,
                            Contents = $"导入新增运单{waybillId}",
                            JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(waybill)
                        }, conn, tran);

                        InsertWayBillStatistics(waybillId);

                        #endregion

                        // 跟踪记录
                        sql = "INSERT T_SAL_WAYBILL_T (FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE) VALUES (@WayBillId,@TrackId,@CreaterID,GETDATE())";
                        conn.Execute(sql, new
                        {
                            WayBillId = waybillId,
                            TrackId = trackId,
                            CreaterID = importWayBill.CreaterId
                        }, tran);

                        #region 运费
                        // 运单运费信息
                        var ret_add_waybill_fee = AddWaybillFee(waybill, tran, conn);
                        // A false result aborts the whole import, so no waybill from this file is
                        // committed.
                        if (!ret_add_waybill_fee) throw new Exception("添加运单运费信息失败");
                        #endregion

                        #region 插入运单明细
                        if (volumes.Count > 0)
                        {
                            var sql2 = @"INSERT T_SAL_WAYBILL_V(FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FGoodsName,FUnitWeight,FRemarks)
                                    VALUES(@WayBillId,@Length,@Width,@Height,@Volume,@Weight,@QTY,@IsFullVolume,@GoodsName,@UnitWeight,@Remarks)";
                            // Dapper runs the insert once for each volume line in the list, all
                            // under the same transaction.
                            conn.Execute(sql2, volumes, tran);
                        }
                        #endregion
                    }

                    // Reached only after every group has been inserted; the import is all or
                    // nothing.
                    tran.Commit();
                    result = true;
                    #endregion

                    #endregion
                }
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// 判断文件路径是否位于导入目录之内
        /// </summary>
        private static bool IsInsideImportFolder(string importFolder, string filePath)
        {
            // An empty folder setting resolves to the current directory.
            var root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(importFolder) ? "." : importFolder);
            // A trailing separator is added so a sibling such as "imports2" does not pass as
            // inside "imports".
            if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()))
                root += System.IO.Path.DirectorySeparatorChar;
            var fullPath = System.IO.Path.GetFullPath(filePath);
            // Both paths are fully resolved first, so "imports\..\other\a.xlsx" becomes
            // "other\a.xlsx" and fails; the comparison ignores case.
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

    }
}
