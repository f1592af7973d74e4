/*
 * Imports waybills from an uploaded Excel file into the database. It resolves the file under the
 * configured import folder and checks that it stays inside that folder. It reads the sheet into a
 * DataTable and checks the required headers. For each row it turns text values into ids through
 * lookups, inserts the waybill under an id from getWaybillId, and writes the log, tracking,
 * numbering and fee records. Every row shares one connection and one transaction, and Commit runs
 * only after the last row succeeds. Any failing row throws, so nothing from the file is committed
 * by this method.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Quartz.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using static Dapper.SqlMapper;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        #region 文件导入运单
        /// <summary>
        /// 文件导入运单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="importWayBill"></param>
        /// <returns></returns>
        public static bool ImportWayBill(UserSession userSession, ImportWayBillModel importWayBill)
        {
            // Every failure path below throws and the catch rethrows, so callers get either true
            // or an exception.
            bool result = false;
            try
            {
                // The relative path is checked before it is joined, so a blank value fails fast
                // with its own message.
                if (string.IsNullOrWhiteSpace(importWayBill.FilePath)) throw new Exception("文件路径不能为空!");
                string importFolder = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                // The parts are joined with no separator added, so the configured folder must end
                // with one or the relative path must start with one: "D:\imp\" plus "a.xlsx" gives
                // "D:\imp\a.xlsx", but "D:\imp" plus "a.xlsx" gives "D:\impa.xlsx".
                string filePath = string.Format("{0}{1}", importFolder, importWayBill.FilePath);
                // Containment is checked before existence, so a path that climbs out of the folder
                // with ".." gets the same message as a missing file.
                if (!IsImportFileInBaseFolder(importFolder, filePath)) throw new Exception("找不到上传文件!");
                if (!System.IO.File.Exists(filePath)) throw new Exception("找不到上传文件!");
                DataTable dtSource = new DataTable();
                //读取excel文件到数据源dtSource中
                ExcelHeper.ReadExcelFile(filePath, ref dtSource);
                // dtSource is passed by ref and may be replaced by the reader, hence the null
                // check; an empty sheet is rejected before any connection is opened.
                if (dtSource == null || dtSource.Rows.Count == 0) throw new Exception("文件内容为空!");
                // Each row below is read by these exact header names, so every one must exist even
                // when its value may be blank.
                List<string> needColumns = new List<string>();
                needColumns.Add("唛头");
                needColumns.Add("客户名字");
                needColumns.Add("货物性质");
                needColumns.Add("货物品名");
                needColumns.Add("客户单号");
                needColumns.Add("国家");
                needColumns.Add("运输方式");
                needColumns.Add("出货渠道");
                needColumns.Add("收货人");
                needColumns.Add("电话");
                needColumns.Add("地址");
                needColumns.Add("邮编");
                needColumns.Add("备注");
                List<string> lstNoColumns = new List<string>();
                foreach (var item in needColumns)
                {
                    bool isin = false;
                    foreach (DataColumn dc in dtSource.Columns)
                    {
                        // Headers match ignoring case, so "备注" and a differently cased Latin
                        // header would both pass.
                        if (string.Compare(dc.ColumnName, item, true) == 0)
                        {
                            isin = true;
                            break;
                        }
                    }
                    if (!isin)
                    {
                        lstNoColumns.Add(item);
                    }
                }
                // All missing headers are collected and reported together, joined with ";", rather
                // than failing on the first one.
                if (lstNoColumns.Count > 0) throw new Exception(string.Format("列{0} 没有找到! ", string.Join(";", lstNoColumns)));
                #region 导入仓库
                bool isHasStock = false;
                // The warehouse column is optional; without it stockName stays empty and the
                // warehouse comes from company bindings or the default.
                if (dtSource.Columns.Contains("仓库"))
                {
                    isHasStock = true;
                }
                #endregion

                IDbTransaction tran = null;
                long stockId = 0L;
                // A default warehouse id is looked up only for three specific login company
                // values; for any other company stockId stays 0 and is still used as the final
                // fallback at the STOCKID step.
                if (userSession.LoginCompany == "蓝翼" || userSession.LoginCompany == "正奇" || userSession.LoginCompany == "亚泽")
                {
                    stockId = QueryStockId(userSession, stockId);
                }
                // The lookups, inserts, log and fee writes for all rows pass the same connection
                // and transaction, so they see each other's uncommitted rows.
                using (SqlConnection ordersContext = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (ordersContext.State == ConnectionState.Closed) ordersContext.Open();
                    tran = ordersContext.BeginTransaction();
                    // i is zero-based; messages report i + 1 as the row number, so the first data
                    // row is reported as row 1.
                    for (int i = 0; i < dtSource.Rows.Count; i++)
                    {
                        var row = dtSource.Rows[i];
                        #region 读取关键数据检查
                        string customerName = Convert.ToString(row["客户名字"]).Trim();
                        string marks = Convert.ToString(row["唛头"]).Trim();
                        string goodsNature = Convert.ToString(row["货物性质"]).Trim();
                        string countryName = Convert.ToString(row["国家"]).Trim();
                        // Consignee, phone, postcode, address, goods name, customer number and
                        // remarks are neither trimmed nor required.
                        string consignees = Convert.ToString(row["收货人"]);
                        string tel = Convert.ToString(row["电话"]);
                        string postcode = Convert.ToString(row["邮编"]);
                        string address = Convert.ToString(row["地址"]);
                        //检查发货方式
                        string shippingMethod = Convert.ToString(row["运输方式"]).Trim();
                        string goodsName = Convert.ToString(row["货物品名"]);
                        string custNumer = Convert.ToString(row["客户单号"]);
                        string outShippingChannelName = Convert.ToString(row["出货渠道"]).Trim();
                        string remarks = Convert.ToString(row["备注"]);
                        string stockName = "";
                        // One blank required field fails the whole import, not just this row.
                        if (string.IsNullOrWhiteSpace(customerName) || string.IsNullOrWhiteSpace(marks)
                            || string.IsNullOrWhiteSpace(goodsNature)
                            || string.IsNullOrWhiteSpace(countryName)
                            || string.IsNullOrWhiteSpace(outShippingChannelName)
                            || string.IsNullOrWhiteSpace(shippingMethod))
                        {
                            throw new Exception("唛头，客户名字，货物性质，国家，运输方式和出货渠道是必输值！！！都不可为空！");
                        }
                        #endregion
                        WayBillModel model = new WayBillModel();
                        #region 赋值运单
                        // The match is exact after trimming, and each method sets a fixed method,
                        // channel and supplier id. The channel id set here is replaced by the 出货渠道
                        // lookup further down.
                        if (shippingMethod == "海运大包")
                        {
                            model.ShippingMethodId = 14L;
                            model.ShippingChannelId = 38L;
                            model.ChannelSupplierId = 27L;
                        }
                        else if (shippingMethod == "海运小包")
                        {
                            model.ShippingMethodId = 15L;
                            model.ShippingChannelId = 37L;
                            model.ChannelSupplierId = 26L;
                        }
                        else if (shippingMethod == "空运")
                        {
                            model.ShippingMethodId = 16L;
                            model.ShippingChannelId = 33L;
                            model.ChannelSupplierId = 16L;
                        }
                        else
                            throw new Exception("运输方式只有海运大包，空运和海运小包");
                        model.Marks = marks;
                        model.CreaterId = importWayBill.CreaterId;
                        // Goods nature also needs an exact match; any other text throws.
                        if (goodsNature == "敏感货物") model.GoodsNatureId = 5L;
                        else if (goodsNature == "普通货物") model.GoodsNatureId = 4L;
                        else throw new Exception("货物性质只有敏感货物和普通货物");
                        //客户名称
                        string sqlCustomer = string.Format("SELECT FID Id,FSALEERID SaleerId,FCOMPANY Company,FCUSTSERVICEID as CustServiceId from T_BD_CUSTOMER where FNAME=@Name");
                        // The customer is found by exact name inside the transaction; if names
                        // repeat, only the first returned row is used.
                        var customer = SqlMapper.QueryFirstOrDefault<CustomerModel>(ordersContext, sqlCustomer, new { Name = customerName }, tran);
                        if (customer != null && customer.Id != null && customer.Id > 0)
                        {
                            model.CustomerId = customer.Id;
                            if (customer.SaleerId != null && customer.SaleerId > 0)
                            {
                                model.SalerId = customer.SaleerId;
                            }
                            if (customer.CustServiceId != null && customer.CustServiceId > 0)
                            {
                                model.CustServiceId = customer.CustServiceId;
                            }
                            if (!string.IsNullOrWhiteSpace(customer.Company))
                            {
                                // Company is stored as text, so a non-numeric value makes
                                // Convert.ToInt32 throw and aborts the import.
                                model.CompanyId = Convert.ToInt32(customer.Company);
                            }
                        }
                        else
                        {
                            throw new Exception(string.Format("没有找到客户名称为{0}的客户，请检查！！！", customerName));
                        }
                        sqlCustomer = string.Format("select FID from T_BD_SHIPPINGCHANNELENTRY  where FNAME=@Name");
                        // A found channel id overrides the one picked from the shipping method; a
                        // missing or non-positive id throws.
                        var outShippingChannelId = SqlMapper.QueryFirstOrDefault<long?>(ordersContext, sqlCustomer, new { Name = outShippingChannelName }, tran);
                        if (outShippingChannelId != null && outShippingChannelId > 0)
                        {
                            model.ShippingChannelId = outShippingChannelId;
                        }
                        else
                        {
                            throw new Exception(string.Format("没有找到出货渠道名称为{0}的出货渠道，请检查！！！", outShippingChannelName));
                        }
                        //目的国家
                        sqlCustomer = string.Format("select FID from T_BD_SUPPORTINFO where FSUPPORTINFOTYPEID=3 and FNAME=@Name");

                        // The country is matched by name only among support-info rows with
                        // FSUPPORTINFOTYPEID=3, and its id is stored as PortId.
                        var portId = SqlMapper.QueryFirstOrDefault<long?>(ordersContext, sqlCustomer, new { Name = countryName }, tran);
                        if (portId != null && portId > 0)
                        {
                            model.PortId = portId;
                        }
                        else
                        {
                            throw new Exception(string.Format("没有找到国家名称为{0}的国家，请检查！！！", countryName));
                        }
                        model.GoodsName = goodsName;
                        model.Consignees = consignees;
                        model.OrderType = "传统运单";
                        model.Tel = tel;
                        model.Postcode = postcode;
                        model.Address = address;
                        model.Remarks = remarks;
                        model.Status = WayBillStatus.WaitSip;
                        model.CustNumer = custNumer;
                        #endregion
                        #region 自动识别运输方式 为 根据渠道赋值运输方式和供应商
                        // When the channel is still unset but a method id is present, the channel
                        // and supplier are filled from the method, using the same pairs as the
                        // shipping-method branch above.
                        if ((model.ShippingChannelId is null || model.ShippingChannelId < 1) && (model.ShippingMethodId != null && model.ShippingMethodId > 0))
                        {
                            if (model.ShippingMethodId == 14)
                            {
                                model.ShippingChannelId = 38;
                                model.ChannelSupplierId = 27;
                            }
                            else if (model.ShippingMethodId == 15)
                            {
                                model.ShippingChannelId = 37;
                                model.ChannelSupplierId = 26;
                            }
                            else if (model.ShippingMethodId == 16)
                            {
                                model.ShippingChannelId = 33;
                                model.ChannelSupplierId = 16;
                            }
                        }

                        #endregion
                        //判断运单仓库 
                        #region 运单仓库默认 
                        if (model.CompanyId is null || model.CompanyId <= 0) model.CompanyId = userSession.Company;
                        //从导入excel取 
                        if (isHasStock)
                            stockName = Convert.ToString(row["仓库"]);
                        //根据运单公司与仓库绑定关系取仓库
                        if (model.CompanyId != null && model.CompanyId > 0)
                        {
                            //公司仓库，和公司绑定关系
                            sqlCustomer = string.Format("select FWAREHOUSEID from T_BD_WAREHOUSECOMPANY where FCOMPANYID={0}", model.CompanyId);
                            // These are the warehouses bound to the waybill's company. With two or
                            // more bindings the row must name a warehouse. With exactly one it is
                            // used directly. With none, STOCKID is left for the name lookup or the
                            // default.
                            var ids = SqlMapper.Query<long>(ordersContext, sqlCustomer, null, tran, true).ToList();
                            if (ids != null && ids.Count > 1 && string.IsNullOrWhiteSpace(stockName))
                            {
                                throw new Exception(string.Format("第{0}行请导入仓库信息{1}", i + 1, stockName));
                            }
                            else if (ids != null && ids.Count == 1)
                            {
                                model.STOCKID = Convert.ToInt32(ids[0]);
                            }
                        }
                        // A warehouse named in the file overrides the bound one. For example, a
                        // company bound to two warehouses with the row naming one of them resolves
                        // that name here; an unknown name throws with its row number.
                        if (!string.IsNullOrWhiteSpace(stockName))
                        {
                            sqlCustomer = string.Format("select  FId Id From T_BD_WAREHOUSE where FNAME=@Name");
                            var stock = SqlMapper.QueryFirstOrDefault<WarehouseModel>(ordersContext, sqlCustomer, new { Name = stockName }, tran);
                            if (stock == null)
                            {
                                throw new Exception(string.Format("第{0}行的仓库信息{1}未在系统内找到，请确认仓库名是否正确！", i + 1, stockName));
                            }
                            else
                            {
                                model.STOCKID = Convert.ToInt32(stock.Id);
                            }
                        }
                        #endregion
                        // CheckedWaybill may return a different instance, and everything after
                        // this works on the returned model.
                        model = CheckedWaybill(model, userSession);//运单赋值 校验
                        // GetSearchFormate builds the column and value lists for the insert from
                        // the model.
                        var formate = CommonFunctionHelper.GetSearchFormate(model); ;
                        if (formate == null) throw new Exception("插入内容不能为空！");
                        // This falls back to the session default from QueryStockId, which may be 0
                        // when the company was not one of the three values.
                        if (model.STOCKID is null || model.STOCKID <= 0)
                        {
                            model.STOCKID = stockId;
                        }
                        // The id is taken before the insert and written explicitly into FID, so
                        // the later steps use waybillId rather than a value read back from the
                        // database.
                        long waybillId = getWaybillId();
                        // FID and its value are added just inside the opening parenthesis: a list
                        // "(A,B)" becomes "(FID,A,B)" and "(@A,@B)" becomes "(123,@A,@B)". Replace
                        // acts on every "(" in the string.
                        formate.InsertField = formate.InsertField.Replace("(", "(FID,");
                        formate.InsertValue = formate.InsertValue.Replace("(", "(" + waybillId.ToString() + ",");
                        var sql = string.Format(@"insert T_SAL_WAYBILL {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", formate.InsertField, formate.InsertValue);
                        // Dapper fills the value list's parameters from the model's properties by
                        // name.
                        SqlMapper.Execute(ordersContext, sql, model, tran);
                        // Convert.ToInt32 throws OverflowException if the id is above
                        // int.MaxValue, which aborts the import.
                        var result1 = Convert.ToInt32(waybillId);
                        // The operation log is written on the same connection and transaction, so
                        // it is committed or dropped together with the waybill.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel { UserId = importWayBill.CreaterId, BillId = result1, TableName = DBTableName.WAYBILL, OperateDate = DateTime.Now.ToString(), OperateType = OperationLogType.Create, Contents = string.Format("导入新增运单{0}", result1), JsonData = "" }, ordersContext, tran);

                        logger.Info("ImportWayBill新增运单" + JsonConvert.SerializeObject(model));

                        // The tracking row and waybill number are written only for a positive id.
                        if (result1 > 0)
                        {
                            //写入运单统计表
                            InsertWayBillStatistics(result1);
                            // The tracking type id comes from the cached support info with number
                            // "YDRK".
                            long? trackId = CommonCache.GetSupportInfoBySupportInfoNumber("YDRK").Id;
                            sql = string.Format(@"insert T_SAL_WAYBILL_T (FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE)
                                                                values (@WayBillId,@TrackId,@CreaterID,getdate());SELECT SCOPE_IDENTITY();");
                            // This records the initial tracking entry for the new waybill, with
                            // the importer as creator and the database time as date.
                            var trackRecordId = SqlMapper.QueryFirstOrDefault<int>(ordersContext, sql, new { WayBillId = result1, TrackId = trackId, CreaterID = importWayBill.CreaterId }, tran);
                            // UpdateWaybillNumberSql builds the numbering statement, which is then
                            // run in the same transaction.
                            sql = UpdateWaybillNumberSql(result1, userSession, ordersContext, tran);
                            SqlMapper.Execute(ordersContext, sql, null, tran);

                        }
                        // AddWaybillFee needs the new waybill's id on the model.
                        model.Id = result1;

                        //添加费用
                        bool saveresult = AddWaybillFee(model, tran, ordersContext);
                        // A fee save that returns false is turned into an exception, so it fails
                        // the whole file.
                        if (!saveresult)
                        {
                            throw new Exception("添加运单运费信息失败");
                        }

                    }
                    // Commit runs only after every row has been inserted, logged and charged.
                    tran.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // The exception goes back to the caller, and the transaction stays uncommitted.
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// This returns true only when path resolves to a location under baseFolder.
        /// </summary>
        private static bool IsImportFileInBaseFolder(string baseFolder, string path)
        {
            // An empty base folder means the current directory. Trailing separators are trimmed
            // and exactly one is added, so root "C:\imp\" does not match "C:\import\x.xlsx".
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves "." and ".." segments, so "C:\imp\..\x.xlsx" becomes
            // "C:\x.xlsx" and fails the prefix test.
            string fullPath = Path.GetFullPath(path);
            // The prefix test ignores case, as Windows paths do.
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
