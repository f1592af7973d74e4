/*
 * Imports waybills for the logged-in customer from an uploaded spreadsheet. The file path is
 * resolved under the configured import folder and checked. The sheet and its embedded pictures are
 * then read, and the required headers are verified. Each row is validated against lookup data:
 * transport methods, warehouses, countries, goods natures and shipping channels. All row errors
 * are gathered into one exception, which stops the import before anything is inserted. Valid rows
 * are then inserted in a single transaction, each with an operation log, a tracking row, uploaded
 * images, a generated number when none was given, and fee rows, and the commit happens only after
 * every row succeeds.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 客户端导入运单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="importWayBill"></param>
        /// <returns></returns>
        public static bool ImportWayBill_YZCust(UserSession userSession, ImportWayBillModel importWayBill)
        {
            // Set to true only after the commit, so the method either returns true or throws; it
            // never returns false.
            bool result = false;

            try
            {
                if (string.IsNullOrWhiteSpace(importWayBill.FilePath)) { throw new Exception("文件路径不能为空!"); }
                string importBasePath = Library.ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                // The relative path is appended to the base without a separator being added, so
                // the base setting itself must end with one for the parts to join correctly.
                string filepath = importBasePath + importWayBill.FilePath;
                // Both paths are resolved to full paths before comparing. For example, with base
                // D:\imp\ and FilePath ..\x.xlsx, the full path is D:\x.xlsx, which lies outside
                // the base and is rejected.
                if (!IsUnderImportBase(importBasePath, filepath)) { throw new Exception("文件路径不合法!"); }

                if (!File.Exists(filepath)) { throw new Exception("找不到上传文件!"); }
                System.Data.DataTable dtData = new System.Data.DataTable();
				List<BatchWaybillImage> batchWaybillImages = new List<BatchWaybillImage>();
				
				// Fills the table with the sheet rows and the list with the pictures found in the
				// workbook; both are passed by ref.
				ExcelHeper.ReadExcelAndImg(filepath, ref dtData, ref batchWaybillImages);
                if (dtData == null || dtData.Rows.Count == 0) throw new Exception("文件内容为空!");


                List<string> requiredColumns = new List<string> { "国家", "送货单号","出货渠道", "订单号", "中文品名", "英文品名",  "图片", "材质", "件数", "重量", "体积", "货物性质", "运输方式", "收件公司", "收件人", "收件电话", "收件地址" };

                List<string> missingColumns = new List<string>();
                // Header names are matched case-insensitively. Every missing column is collected
                // first, so a single message lists them all.
                foreach (var column in requiredColumns)
                {
                    bool b = false;
                    foreach (DataColumn col in dtData.Columns)
                    {
                        if (string.Compare(col.ColumnName, column, true) == 0)
                        {
                            b = true;
                            break;
                        }
                    }
                    if (!b)
                    {
                        missingColumns.Add(column);
                    }
                }
                if (missingColumns.Count > 0)
                {
                    throw new Exception($"列{string.Join(";", missingColumns)} 没有找到! ");
                }
                IDbTransaction trans = null;
                using (SqlConnection sqlCon = new SqlConnection(Library.ConfigHelper.GetDBConnectionValue()))
                {
                    // The transaction is started before any lookup. With SqlClient, each later
                    // command on this connection must carry trans while the transaction is open.
                    if (sqlCon.State == ConnectionState.Closed) sqlCon.Open();
                    trans = sqlCon.BeginTransaction();


                    //加载资源信息
                    var sqlTypeInfo1 = "SELECT FID, FNAME FROM T_BD_SUPPORTINFO WHERE FSUPPORTINFOTYPEID=6 AND FFORBIDSTATUS=0";
                    // Maps transport method name to id. ToDictionary throws if two enabled rows
                    // share a name, which ends the whole import.
                    var supportInfoDict1 = (sqlCon.Query(sqlTypeInfo1, null, trans)).ToDictionary(row => (string)row.FNAME, row => (long)row.FID);

                    //加载仓库
                    var sqlTypeInfo2 = @"SELECT w.FId,w.FNAME 
                             FROM T_BD_WAREHOUSE w ";
                    // Maps warehouse name to id for all warehouses, with no status filter. As
                    // above, a duplicate name throws.
                    var supportInfoDict2= (sqlCon.Query(sqlTypeInfo2, null, trans)).ToDictionary(row => (string)row.FNAME, row => (long)row.FID);


                    List<SupportInfoModel> zcgjSupportInfos = CommonDALHelper.QuerySupportInfo(new SupportInfoModel {  ForbidStatus = "0", SupporInfoTypeNumber = "ZCGJ" });
                    List<SupportInfoModel> hwgwSupportInfos =
                        CommonDALHelper.QuerySupportInfo(new SupportInfoModel {  ForbidStatus = "0", SupporInfoTypeNumber = "HWXZ" });

                    List<V_ShippingChannelModel> shippingChannels = CommonDALHelper.QueryShippingChannel(new V_ShippingChannelModel { ForbidStatus = "0" });

                    // The customer is looked up by the session's user id. Its number, id and
                    // salesperson are stamped onto every imported waybill.
                    List<Model.V_CustomerModel> customers = CustomerDALHelper.QueryCustomer(new Model.CustomerModel { Id = userSession.UserId });
                    var customer = customers?.FirstOrDefault();
                    if (customer == null)
                    {
                        throw new Exception("登录异常,客户端导出失败");
                    }
                    List<WayBillModel> allWaybills = new List<WayBillModel>();
                    // Links each accepted model back to its spreadsheet row, so the duplicate
                    // checks below can report row numbers.
                    Dictionary<WayBillModel,int> waybillsAndRowIndex = new Dictionary<WayBillModel,int>();
                    List<string> exceptionInfos = new List<string>();
               
                    for (int i = 0; i < dtData.Rows.Count; i++)
                    {



                        DataRow row = dtData.Rows[i];
                        // The header is spreadsheet row 1, so data row i=0 is reported as 第2行.
                        int rowIndex = i + 2;
                        List<string> errorsInfo = new List<string>();
                        // 仓库 is read here, although it is not in the required column list checked
                        // above.
                        string shippingWarehouseName = Convert.ToString(row["仓库"]).Trim();
                       
                        string country = Convert.ToString(row["国家"]).Trim();
                        string waybillNumber = Convert.ToString(row["送货单号"]).Trim();
                        string customerOrderNumber = Convert.ToString(row["订单号"]).Trim();
                        string chineseName = Convert.ToString(row["中文品名"]).Trim();
                        string englishName = Convert.ToString(row["英文品名"]).Trim();
                        string imageName = Convert.ToString(row["图片"]).Trim();
                        string materialQuality = Convert.ToString(row["材质"]).Trim();
                        int qty = 0;
                        decimal weight = 0;
                        decimal volume = 0;
                        string sQty = Convert.ToString(row["件数"]).Trim();
                        string sWeight = Convert.ToString(row["重量"]).Trim();
                        string sVolume = Convert.ToString(row["体积"]).Trim();
                        string goodsNatureName = Convert.ToString(row["货物性质"]).Trim();
                        string shippingChannelName = Convert.ToString(row["出货渠道"]).Trim();
                        string shippingMethod = Convert.ToString(row["运输方式"]).Trim();
                        string receiveCompanyName = Convert.ToString(row["收件公司"]).Trim();
                        string consigneeName = Convert.ToString(row["收件人"]).Trim();
                        string receiveTel = Convert.ToString(row["收件电话"]).Trim();
                        string receiveAddress = Convert.ToString(row["收件地址"]).Trim(); 
                        if (string.IsNullOrWhiteSpace(shippingWarehouseName)) errorsInfo.Add("仓库不能为空");
                        if (string.IsNullOrWhiteSpace(country)) errorsInfo.Add("国家不能为空");
                        if (string.IsNullOrWhiteSpace(chineseName)) errorsInfo.Add("中文品名不能为空");
                        if (string.IsNullOrWhiteSpace(englishName)) errorsInfo.Add("英文品名不能为空");
                        if (string.IsNullOrWhiteSpace(materialQuality)) errorsInfo.Add("材质不能为空");
                        // Qty must parse as an integer and be positive. For example, "3.5" fails
                        // the parse and "0" fails the range check.
                        if (!int.TryParse(sQty,  out qty)) errorsInfo.Add("件数必须是整数");
                        else
                        {
                            if (!(qty > 0)) errorsInfo.Add("件数必须大于0");
                        }
                        // Weight and volume are only parsed, so zero or negative values pass.
                        if (!decimal.TryParse(sWeight, out weight)) errorsInfo.Add("重量必须是数字");
                        if (!decimal.TryParse(sVolume, out volume)) errorsInfo.Add("体积必须是数字");
                        if (string.IsNullOrWhiteSpace(goodsNatureName)) errorsInfo.Add("货物性质不能为空");
                        if (string.IsNullOrWhiteSpace(shippingMethod)) errorsInfo.Add("运输方式不能为空");
                        if (string.IsNullOrWhiteSpace(receiveTel)) errorsInfo.Add("收件电话不能为空");
                        if (string.IsNullOrWhiteSpace(receiveAddress)) errorsInfo.Add("收件地址不能为空");
                        if (receiveCompanyName.Length > 200) errorsInfo.Add("收件公司长度不能超过200个字符");
                        if (receiveTel.Length > 100) errorsInfo.Add("收件电话长度不能超过100个字符");
                        if (receiveAddress.Length > 500) errorsInfo.Add("收件地址长度不能超过500个字符");
                 
                        //校验运输方式
                        long shippingMethodId = 0;
                        // The lookup is skipped when the method is blank, since that case was
                        // already reported. On a miss, shippingMethodId stays 0.
                        if (!string.IsNullOrWhiteSpace(shippingMethod) && !supportInfoDict1.TryGetValue(shippingMethod, out shippingMethodId))
                        {
                            errorsInfo.Add($"运输方式【{shippingMethod}】不存在");
                        }

                        //校验国家
                        long? countryId = null;
                        if (!string.IsNullOrWhiteSpace(country))
                        {

                            // Matches the exact country name against the enabled support info of
                            // type ZCGJ. A null or non-positive id counts as not found.
                            countryId = zcgjSupportInfos.FirstOrDefault(x => x.SupportInfoName == country)?.Id;
                            if (countryId == null || countryId <= 0)
                            {
                                errorsInfo.Add($"目的站点【{country}】不存在");
                            }

                        }
                        //校验发货仓库
                        long shippingWarehouseId = 0;
                        if (!string.IsNullOrWhiteSpace(shippingWarehouseName) && !supportInfoDict2.TryGetValue(shippingWarehouseName, out shippingWarehouseId))
                        {
                            errorsInfo.Add($"仓库【{shippingWarehouseName}】不存在");
                        }

                        //校验货物性质
                        long? goodsNatureId = null;
                        if (!string.IsNullOrWhiteSpace(goodsNatureName))
                        {
                            // Matches the exact nature name against the enabled type HWXZ entries.
                            goodsNatureId = hwgwSupportInfos.FirstOrDefault(x => x.SupportInfoName == goodsNatureName)?.Id;
                            if (goodsNatureId == null || goodsNatureId <= 0)
                            {
                                errorsInfo.Add($"货物性质【{goodsNatureName}】不存在");
                            }
                        }

                        //校验出货渠道
                        long? shippingChannelId = null;
                        // The channel is optional. When it is blank, the channel id stays null and
                        // no goods-nature compatibility check is made.
                        if (!string.IsNullOrWhiteSpace(shippingChannelName))
                        {
                            var channel = shippingChannels.FirstOrDefault(x => x.ShippingChannelName == shippingChannelName);
                            shippingChannelId = channel?.Id;
                            if (shippingChannelId == null || shippingChannelId <= 0)
                            {
                                errorsInfo.Add($"出货渠道【{shippingChannelName}】不存在");
                            }
                            else
                            {
                                // GoodsNatureIds is a comma list of allowed nature ids. For
                                // example, with "3,7" and goodsNatureId 5, every entry differs
                                // from "5", so the row is rejected. A null list yields a single
                                // empty entry, which rejects any nature.
                                var acceptGoodNatureIds = (channel.GoodsNatureIds ?? "").Split(',').ToList();
                                if (goodsNatureId != null && acceptGoodNatureIds.All(p => p != goodsNatureId.ToString()))
                                {
                                    errorsInfo.Add($"出货渠道【{shippingChannelName}】不可用于货物性质【{goodsNatureName}】的运输");
                                }
                            }

                        }
                        // All of a row's errors are joined with 、 into one message. The row is
                        // skipped, but the loop continues so every bad row is reported together.
                        if (errorsInfo.Count > 0)
                        {
                            exceptionInfos.Add($"第{rowIndex}行：{string.Join("、", errorsInfo)}");
                            continue;
                        }

                        // Pictures are attached when their AlternativeWaybillImagePath equals the
                        // row's 图片 cell exactly. The status starts as Forecast.
                        var wayBillModel = new WayBillModel
                        {

                            Number = customerOrderNumber,
                            Marks = customer.Number,
                            ShippingMethodId = shippingMethodId,
                            TrackNO = waybillNumber,
                            PortId = countryId,
                            MaterialQuality = materialQuality,
                            STOCKID = shippingWarehouseId,
                            CompanyId = userSession.Company,
                            CustomerId = customer.Id,
                            SalerId = customer.SaleerId,
                            Status = WayBillStatus.Forecast,
                            QTY = qty,
                            Volume = volume,
                            Weight = weight,
                            CreaterId = userSession.UserId,
                            Consignees = consigneeName,
                            ReceveCompany = receiveCompanyName,
                            GoodsNatureId = goodsNatureId,
                            ShippingChannelId = shippingChannelId,
                            Tel = receiveTel,
                            Address = receiveAddress,

                            BatchWaybillImageCollection = batchWaybillImages.Where(p => p.AlternativeWaybillImagePath == imageName).ToList(),
                        };
                        try
                        {

                            // CheckedWaybill may return a different model instance. Any exception
                            // it throws becomes an error for this row instead of stopping the
                            // loop.
                            wayBillModel = CheckedWaybill(wayBillModel, userSession);
                          allWaybills.Add(wayBillModel);
                            waybillsAndRowIndex.Add(wayBillModel, rowIndex);
                            

                        }
                        catch (Exception ex)
                        {
                            exceptionInfos.Add($"第{rowIndex}行：{ex.Message}");
                            continue;
                        }
                    }


                  // Only rows with a customer order number take part in the duplicate checks. Rows
                  // without one get a generated number after insert.
                  var successWaybills = allWaybills.Where(x => !string.IsNullOrWhiteSpace(x.Number)).ToList();
                    if (successWaybills != null && successWaybills.Count > 0)
                    {

                        //检查导入文件重复
                        var repeatGroups = successWaybills.GroupBy(x => x.Number).Where(xx => xx.Count() > 1).ToList();
                        if (repeatGroups != null && repeatGroups.Count > 0)
                        {
                            foreach (var item in repeatGroups)
                            {
                                foreach (var item2 in item)
                                {
                                    exceptionInfos.Add($"第{waybillsAndRowIndex[item2]}行：运单号【{item.Key}】在导入文件中重复");
                                }

                            }
                        }

                        //检查数据库重复
                        string hasNumberFormat = "SELECT FNUMBER FROM T_SAL_WAYBILL WHERE FNUMBER IN @Numbers";

                        // Dapper expands the list into one IN parameter per number. The query runs
                        // inside the open transaction.
                        var existingNumbers = sqlCon.Query<string>(hasNumberFormat, new { Numbers = successWaybills.Select(x => x.Number).ToList() }, trans).ToList();
                        if (existingNumbers != null && existingNumbers.Count > 0)
                        {
                            var hashset = new HashSet<string>(existingNumbers);
                            foreach (var item in successWaybills.Where(x => hashset.Contains(x.Number)))
                            {
                                exceptionInfos.Add($"第{waybillsAndRowIndex[item]}行：运单号【{item.Number}】已存在");
                            }

                        }




                    }
                    // Any collected error aborts the import here, joined with ；. Nothing has been
                    // inserted yet, and the uncommitted transaction is discarded when the
                    // connection is disposed.
                    if (exceptionInfos.Count > 0)
                    {
                        throw new Exception(string.Join("；", exceptionInfos));
                    }

                    foreach (var wayBill in allWaybills)
                    {
                      
                            var sql = "";

                            // Builds the column list and value list from the model. A null result
                            // stops the whole import.
                            var searchFormate = Library.CommonFunctionHelper.GetSearchFormate(wayBill);

                            if (searchFormate == null) throw new Exception("插入内容不能为空！");

                            long iD = getWaybillId();
                            // The id from getWaybillId is placed as the first column. For example,
                            // "(A,B)" becomes "(FID,A,B)" and the values gain the literal id
                            // first. String.Replace changes every "(" it finds.
                            searchFormate.InsertField = searchFormate.InsertField.Replace("(", "(FID,");
                            searchFormate.InsertValue = searchFormate.InsertValue.Replace("(", "(" + iD + ",");

                            sql =
                                $@"insert T_SAL_WAYBILL {searchFormate.InsertField}
                                                                values {searchFormate.InsertValue};SELECT SCOPE_IDENTITY();";

                            // Dapper binds the model's properties to the parameters named in
                            // InsertValue.
                            int iResult = sqlCon.Execute(sql, wayBill,trans);
                            // The affected-row count is replaced by the generated id, so from here
                            // on iResult means the new waybill's FID.
                            iResult = Convert.ToInt32(iD);
                            CommonDALHelper.WriteOperateLog(new OperationLogModel()
                            {
                                
                                UserId = importWayBill.CreaterId,
                                BillId = iResult,
                                TableName = DBTableName.WAYBILL,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = OperationLogType.Create,
                                Contents = $"导入新增运单{iResult}",
                                JsonData = "",


                            }, sqlCon, trans);
                            
                            logger.Info($"ImportWayBill样例客户端新增运单{Newtonsoft.Json.JsonConvert.SerializeObject(wayBill)}");

                            // Since iResult now holds the id, this branch runs for any positive
                            // id.
                            if (iResult > 0)
                            {
                                InsertWayBillStatistics(iResult);
                                var yndrk = CommonCache.GetSupportInfoBySupportInfoNumber("YDRK");
                                long? processNodeId = yndrk.Id;
                                sql =
                                    $@"insert T_SAL_WAYBILL_T (FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE)
                                                                values (@WayBillId,@TrackId,@CreaterID,getdate());SELECT SCOPE_IDENTITY();";

                                // Adds the first tracking row, using the process node from support
                                // info number YDRK, and links it to the new waybill.
                                int wayBillTId = sqlCon.QueryFirstOrDefault<int>(sql, new { WayBillId = iResult, TrackId = processNodeId, CreaterID = importWayBill.CreaterId }, trans);


                                if (wayBill.BatchWaybillImageCollection != null && wayBill.BatchWaybillImageCollection.Count() > 0)
                                {

                                    List<string> files = new List<string>();

                                    foreach (var image in wayBill.BatchWaybillImageCollection)
                                    {
                                        if (image.WaybillImage != null)
                                        {
                                            using (MemoryStream ms = new MemoryStream())
                                            {
                                                // The file name is the id plus 95, followed by a
                                                // 16-digit timestamp. For example, id 1001 gives
                                                // 1096 followed by the timestamp, then .png.
                                                int imageSeed = iResult + 95;
                                                string fileName = $"{imageSeed}{DateTime.Now.ToString("yyyyMMddHHmmssff")}.png";
                                                // The picture is saved in its own raw format into
                                                // memory, and the stream is rewound before upload.
                                                image.WaybillImage.Save(ms, image.WaybillImage.RawFormat);
                                                ms.Position = 0;
                                                string dirFilename = System.Web.HttpContext.Current.Server.MapPath("~/Image/");
                                                // If the upload returns false, that picture is
                                                // skipped without error and gets no database row.
                                                var putResult = MIROVIA.Services.LY.DAL.ToolDAL.CustomsOssHelper.PutObject(fileName, ms);

                                                if (putResult)
                                                {
                                                    files.Add(fileName);
                                                }
                                            }
                                        }
                                    }
                              
                                    sql = @"insert T_sal_waybill_I (FWAYBILLID, FWAYBILLNUMBER, FIMAGEURI, FCREATERID, FCREATEDATE, FMODIFYDATE) 
                                values (@FWAYBILLID, @FWAYBILLNUMBER, @FIMAGEURI, @FCREATERID, getdate(), getdate())";


                                    // Image rows are written in one Execute call, which Dapper
                                    // runs once per list item.
                                    if (files.Count > 0)
                                    {
                                        var listAdd = files.Select(fileName => new
                                        {
                                            FWAYBILLID = iResult,
                                                      FWAYBILLNUMBER = wayBill.Number,  
                                                      FIMAGEURI = fileName,  
                                                      FCREATERID = importWayBill.CreaterId
                                        }).ToList();

                                        sqlCon.Execute(sql, listAdd, trans);
                                    }

                                }

                                //单号自动生成
                                if (string.IsNullOrWhiteSpace(wayBill.Number))
                                {
                                    // Rows without a customer order number get their number from
                                    // SQL built by UpdateWaybillNumberSql, run in the same
                                    // transaction.
                                    sql=UpdateWaybillNumberSql(iResult, userSession,sqlCon,trans, wayBill);
                                    sqlCon.Execute(sql,null, trans);
                                }

                                // The id must be set before fees are written, because
                                // AddWaybillFee receives the model.
                                wayBill.Id = iResult;
                                //写运费信息
                                var insertFeeSuc = AddWaybillFee(wayBill,trans, sqlCon, null);
                            // A fee failure throws, so the transaction is never committed and none
                            // of the waybills from this file are kept.
                            if (!insertFeeSuc)
                            {
                                throw new Exception("添加运单运费信息失败");
                            }
                                
                            }
                        
                    }


                    // Committed only after every waybill, with its log, tracking, image, number
                    // and fee steps, has gone through.
                    trans.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                 throw ex;
            }
            return result;
        }

        private static bool IsUnderImportBase(string basePath, string filePath)
        {
            // With no base path configured, any file path is accepted.
            if (string.IsNullOrEmpty(basePath)) return true;
            string baseFull = Path.GetFullPath(basePath);
            // A trailing separator is ensured so that a sibling folder sharing the prefix does not
            // match. For example, C:\imp becomes C:\imp\, so C:\import2\a.xls fails.
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseFull.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            string fileFull = Path.GetFullPath(filePath);
            // Both paths are full paths at this point, so any .. segments are already resolved.
            // The comparison ignores case.
            return fileFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }


    }
}
