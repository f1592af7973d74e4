/*
 * Imports waybills from an uploaded Excel workbook into the database inside one transaction. The
 * method first checks the file location and the required column headings. It then walks the rows:
 * each row with a customer code or shipping mark starts a waybill, and the following rows where
 * both are blank add extra volume lines to it. For each waybill it resolves the customer, channel,
 * country and warehouse on the same connection and transaction, then inserts the waybill, its
 * volume lines, an operation log, a tracking row and fees. Commit happens once, after the last
 * row, so any thrown error leaves the transaction uncommitted.
 */
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using log4net;
using log4net.Util;
using Newtonsoft.Json;
using Quartz.Impl.AdoJobStore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Web.Caching;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Returns true whenever it returns at all, because every failure path throws instead of
        /// returning false. The caller must supply a session whose LoginCompany and Company are
        /// set, and a model whose FilePath is relative to the configured import folder.
        /// </summary>
        public static bool ImportWayBill_XH(UserSession userSession, ImportWayBillModel importWayBill)
        {
            bool b = false;
            try
            {
                if (string.IsNullOrWhiteSpace(importWayBill.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }
                // The path is built by plain concatenation, so FilePath is appended directly to
                // the configured folder string with no separator added.
                string importFolder = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                string filePath = string.Format("{0}{1}", importFolder, importWayBill.FilePath);
                // The file is rejected unless the helper confirms that the combined path stays
                // inside the import folder and the file exists on disk.
                if (!IsPathInImportFolder(importFolder, filePath) || !File.Exists(filePath))
                {
                    throw new Exception("找不到上传文件!");
                }
                DataTable dt1 = new DataTable();
                // The reader fills dt1 through the ref parameter. A null result or a table with
                // zero rows is treated as an empty file.
                ExcelHeper.ReadExcelFile(filePath, ref dt1, null);
                if (dt1 == null || dt1.Rows.Count == 0) throw new Exception("文件内容为空!");
                // These seventeen headings must all be present, because the row loop below reads
                // each of them by name.
                List<string> headers = new List<string>();
                headers.Add("唛头");
                headers.Add("客户代码");
                headers.Add("货物性质");
                headers.Add("货物品名");
                headers.Add("客户单号");
                headers.Add("国家");
                headers.Add("仓库");
                headers.Add("运输方式");
                headers.Add("出货渠道");
                headers.Add("收货人");
                headers.Add("电话");
                headers.Add("地址");
                headers.Add("邮编");
                headers.Add("备注");
                headers.Add("件数");
                headers.Add("总体积");
                headers.Add("总重量");
                // Missing headings are collected rather than failing on the first one, so a single
                // exception names every absent column, joined by semicolons.
                List<string> lackHeaders = new List<string>();
                foreach (string header in headers)
                {
                    bool b1 = false;
                    foreach (DataColumn column in dt1.Columns)
                    {
                        // The third argument makes the match case-insensitive.
                        if (string.Compare(column.ColumnName, header, true) == 0)
                        {
                            b1 = true;
                            break;
                        }
                    }
                    if (!b1)
                    {
                        lackHeaders.Add(header);
                    }
                }
                if (lackHeaders.Count > 0)
                {
                    throw new Exception(string.Format("列{0} 没有找到! ", string.Join(";", lackHeaders)));
                }
                b = true;
                IDbTransaction transaction = null;
                long stockId = 0;
                // Only these three login company values look up a default warehouse id. For every
                // other login, stockId stays 0, and it is used only as a fallback near the end.
                if (userSession.LoginCompany == "jalvera" || userSession.LoginCompany == "obmedor" || userSession.LoginCompany == "ralvevan")
                {
                    stockId = QueryStockId(userSession, stockId);
                }
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (con.State == ConnectionState.Closed)
                        con.Open();
                    // All lookups and inserts for every row share this transaction. If anything
                    // throws before Commit, the using block disposes the connection with the
                    // transaction still pending, and SqlClient rolls it back.
                    transaction = con.BeginTransaction();
                    string sql = "";
                    for (int i = 0; i < dt1.Rows.Count; i++)
                    {
                        DataRow r1 = dt1.Rows[i];
                        string cusNO = Convert.ToString(r1["客户代码"]).Trim();
                        string cusMark = Convert.ToString(r1["唛头"]).Trim();
                        // A row where both key cells are blank does not start a waybill. Such rows
                        // are normally consumed by the grouping loop of the waybill above them, so
                        // the outer loop only reaches them if they come before any keyed row.
                        if (cusNO == "" && cusMark == "")
                        {

                        }
                        else
                        {
                            string goodNature = Convert.ToString(r1["货物性质"]).Trim();
                            string country = Convert.ToString(r1["国家"]).Trim();
                            string consignee = Convert.ToString(r1["收货人"]);
                            string tel = Convert.ToString(r1["电话"]);
                            string postCode = Convert.ToString(r1["邮编"]);
                            string address = Convert.ToString(r1["地址"]);
                            string shipType = Convert.ToString(r1["运输方式"]).Trim();
                            string goodName = Convert.ToString(r1["货物品名"]);
                            string custNumber = Convert.ToString(r1["客户单号"]);
                            string shipChannel = Convert.ToString(r1["出货渠道"]).Trim();
                            string remark = Convert.ToString(r1["备注"]);
                            string stockName = Convert.ToString(r1["仓库"]);
                            // Only the group's first row is checked for these six fields. The
                            // reported number is i + 1, the 1-based position of the row in the
                            // table.
                            if (cusNO == "" || cusMark == "" || goodNature == "" || country == "" || shipChannel == "" || shipType == "")
                            {
                                throw new Exception(string.Format("第{0}行：唛头，客户名字，货物性质，国家，运输方式和出货渠道必填！", i + 1));
                            }
                            WayBillModel w1 = new WayBillModel();
                            w1.VolumeCollection = new List<WayBillVolumeModel>();
                            w1.Volume = 0;
                            w1.QTY = 0;
                            w1.Weight = 0;
                            #region 收集子运单体积

                            // The scan starts at the current row, so the header row's own
                            // quantity, volume and weight count too. It stops at the next row that
                            // has a customer code or mark, or at the end of the table.
                            int m = i;
                            for (; m < dt1.Rows.Count; m++)
                            {
                                DataRow r2 = dt1.Rows[m];
                                if (m != i)
                                {
                                    string cusNO_ = Convert.ToString(r2["客户代码"]).Trim();
                                    string cusMark_ = Convert.ToString(r2["唛头"]).Trim();
                                    if (cusNO_ != "" || cusMark_ != "")
                                    {
                                        break;
                                    }
                                }
                                int QTY;
                                // A cell that fails to parse leaves its value at 0, so text or
                                // blank cells do not throw here.
                                int.TryParse(Convert.ToString(r2["件数"]), out QTY);
                                decimal Volume;
                                decimal.TryParse(Convert.ToString(r2["总体积"]), out Volume);//CBM
                                decimal Weight;
                                decimal.TryParse(Convert.ToString(r2["总重量"]), out Weight);
                                decimal Length = 0, Width = 0, Height = 0;
                                // The code derives cube-like package dimensions from total volume
                                // per piece, scaling by one million (the cell is marked CBM).
                                // Example: a volume of 0.5 with 4 pieces gives d1 = 125000 and a
                                // cube root of 50, so Length = Width = 50 and Height = 125000 /
                                // 2500 = 50.
                                if (Volume > 0 && QTY > 0)
                                {
                                    var d1 = (Volume * 1000000) / QTY;
                                    var d2 = (decimal)Math.Pow((double)d1, 1 / 3.0);
                                    // Length and width are at least 2. Math.Round on a decimal
                                    // uses banker's rounding by default.
                                    Length = Math.Max(2, Math.Round(d2, 0));
                                    Width = Math.Max(2, Math.Round(d2, 0));
                                    Height = Math.Round(d1 / (Length * Width), 3);
                                    // For very small volumes the height can come out at 1 or less,
                                    // so the width is reduced and the height recomputed. Example:
                                    // d1 = 2 gives a cube root of about 1.26, which rounds to 1
                                    // and is raised to 2. Height = 2 / 4 = 0.5, so Width drops to
                                    // 1, is reset to 2, and Height stays 0.5.
                                    if (Height <= 1)
                                    {
                                        Width = Width - 1;
                                        if (Width <= 1) Width = 2;
                                        Height = Math.Round(d1 / (Length * Width), 3);
                                    }
                                }
                                // A row is dropped only if all five values are zero or less. A row
                                // that has volume but no quantity and no weight gets zero
                                // dimensions, so its volume is not added to the waybill totals.
                                if (Length > 0 || Width > 0 || Height > 0 || QTY > 0|| Weight>0)
                                {
                                    decimal? UnitWeight = null;
                                    if (QTY > 0)
                                    {
                                        // Unit weight is rounded to 3 decimals. It stays null when
                                        // the quantity is 0, which avoids dividing by zero.
                                        UnitWeight = Math.Round(Weight / QTY, 3);
                                    }
                                    w1.Volume += Volume;
                                    w1.QTY += QTY;
                                    w1.Weight += Weight;
                                    w1.VolumeCollection.Add(new WayBillVolumeModel
                                    {
                                        Length = Length,
                                        Width = Width,
                                        Height = Height,
                                        QTY = QTY,
                                        Weight = Weight,
                                        Volume = Volume,
                                        UnitWeight = UnitWeight,
                                    });
                                }
                            }
                            // Moves i to the group's last row, so the outer loop's i++ lands on
                            // the next row that starts a waybill. From here on, i refers to that
                            // last row, not the header row.
                            i = m - 1;
                            #endregion

                            // The transport type sets fixed method, channel and supplier ids.
                            // ShippingChannelId is overwritten below by the lookup on the channel
                            // name. Any other text throws.
                            if (shipType == "海运大包")
                            {
                                w1.ShippingMethodId = 14;
                                w1.ShippingChannelId = 38;
                                w1.ChannelSupplierId = 27;
                            }
                            else if (shipType == "海运小包")
                            {
                                w1.ShippingMethodId = 15;
                                w1.ShippingChannelId = 37;
                                w1.ChannelSupplierId = 26;
                            }
                            else if (shipType == "空运")
                            {
                                w1.ShippingMethodId = 16;
                                w1.ShippingChannelId = 33;
                                w1.ChannelSupplierId = 16;
                            }
                            else
                                throw new Exception("运输方式只有海运大包，空运和海运小包");
                            w1.Marks = cusMark;
                            w1.CreaterId = importWayBill.CreaterId;
                            // Only these two exact goods-nature texts are accepted. Anything else
                            // aborts the whole import.
                            if (goodNature == "敏感货")
                                w1.GoodsNatureId = 5;
                            else if (goodNature == "普通货")
                                w1.GoodsNatureId = 4;
                            else
                                throw new Exception("货物性质只有敏感货物和普通货物");
                            sql = "SELECT FID Id,FSALEERID SaleerId,FCOMPANY Company,FCUSTSERVICEID as CustServiceId from T_BD_CUSTOMER where FNumber=@Number";
                            // The customer is found by its code. Its salesperson and
                            // customer-service ids are copied only when they are positive.
                            CustomerModel customer = SqlMapper.QueryFirstOrDefault<CustomerModel>(con, sql, new { Number = cusNO }, transaction);
                            if (customer != null && customer.Id > 0)
                            {
                                w1.CustomerId = customer.Id;
                                if (customer.SaleerId > 0)
                                    w1.SalerId = customer.SaleerId;
                                if (customer.CustServiceId > 0)
                                    w1.CustServiceId = customer.CustServiceId;
                                if (!string.IsNullOrWhiteSpace(customer.Company))
                                    w1.CompanyId = Convert.ToInt32(customer.Company);
                            }
                            else
                            {
                                throw new Exception("没有找到客户代码为" + cusNO + "的客户，请检查！！！");
                            }
                            sql = "select FID from T_BD_SHIPPINGCHANNELENTRY where FNAME=@Name";
                            long? id = SqlMapper.QueryFirstOrDefault<long?>(con, sql, new { Name = shipChannel }, transaction);
                            // A lifted comparison on a null long? is false, so a missing channel
                            // falls through to the exception, just like a zero id.
                            if (id > 0)
                                w1.ShippingChannelId = id;
                            else
                                throw new Exception("没有找到出货渠道名称为" + shipChannel + "的出货渠道，请检查！！！");
                            sql = "select FID from T_BD_SUPPORTINFO where FSUPPORTINFOTYPEID=3 and FNAME=@Name";
                            long? pId = SqlMapper.QueryFirstOrDefault<long?>(con, sql, new { Name = country }, transaction);
                            // The country is looked up by name among support-info records of type
                            // 3. The matching id is stored as PortId.
                            if (pId > 0)
                                w1.PortId = pId;
                            else
                                throw new Exception("没有找到国家名称为" + country + "的国家，请检查！！！");
                            w1.GoodsName = goodName;
                            w1.Consignees = consignee;
                            w1.OrderType = "传统运单";
                            w1.Tel = tel;
                            w1.Postcode = postCode;
                            w1.Address = address;
                            w1.Remarks = remark;
                            w1.Status = WayBillStatus.WaitSip;
                            w1.CustNumer = custNumber;
                            // If the customer has no positive company id, the company of the
                            // logged-in session is used instead.
                            if (w1.CompanyId == null || w1.CompanyId <= 0)
                            {
                                w1.CompanyId = userSession.Company;
                            }
                            stockName = Convert.ToString(r1["仓库"]);
                            sql = "select FId Id From T_BD_WAREHOUSE where FNAME=@Name";
                            WarehouseModel stockModel = SqlMapper.QueryFirstOrDefault<WarehouseModel>(con, sql, new { Name = stockName }, transaction);
                            // The reported row number uses i after it was moved to the group's
                            // last row, so for multi-row groups it points at that last row.
                            if (stockModel == null)
                                throw new Exception(string.Format("第{0}行仓库{1}不存在", i + 1, stockName));
                            w1.STOCKID = Convert.ToInt32(stockModel.Id);
                            // CheckedWaybill runs before the insert-field generation, so whatever
                            // it changes on w1 is what gets inserted.
                            w1 = CheckedWaybill(w1, userSession);
                            SearchFormateModel sfm = CommonFunctionHelper.GetSearchFormate<WayBillModel>(w1);
                            if (sfm == null)
                                throw new Exception("插入内容不能为空！");
                            // The default warehouse found earlier is used only when the waybill
                            // still has no positive warehouse id at this point.
                            if (w1.STOCKID == null || w1.STOCKID <= 0)
                                w1.STOCKID = stockId;
                            long wid = getWaybillId();
                            // The generated id is placed first by replacing the opening
                            // parenthesis in both the generated column list and the value list. w1
                            // is then passed as the parameter object for the remaining values.
                            sfm.InsertField = sfm.InsertField.Replace("(", "(FID,");
                            sfm.InsertValue = sfm.InsertValue.Replace("(", "(" + wid.ToString() + ",");
                            sql = "insert T_SAL_WAYBILL " + sfm.InsertField +
                                "\r\n              values " + sfm.InsertValue;
                            SqlMapper.Execute(con, sql, w1, transaction);
                            // The id is narrowed to int here, so a generated id larger than
                            // Int32.MaxValue throws an OverflowException.
                            int sid = Convert.ToInt32(wid);
                            w1.Id = sid;
                            if (w1.VolumeCollection != null && w1.VolumeCollection.Count > 0)
                            {
                                foreach (WayBillVolumeModel v in w1.VolumeCollection)
                                {
                                    // One child row is written per collected volume line, each
                                    // linked by the new waybill id.
                                    sql = @"INSERT INTO T_SAL_WAYBILL_V
                (FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FWEIGHT,FVOLUME,FUNITWEIGHT,FQTY)
                VALUES
                (@WayBillId,@Length,@Width,@Height,@Weight,@Volume,@UnitWeight,@QTY)";
                                    SqlMapper.Execute(con, sql, new
                                    {
                                        WayBillId = sid,
                                        v.Length,
                                        v.Width,
                                        v.Height,
                                        v.Weight,
                                        v.Volume,
                                        v.UnitWeight,
                                        v.QTY
                                    }, transaction);
                                }
                            }
                            // The creation log is written on the same connection and transaction,
                            // so it is rolled back together with the waybill.
                            CommonDALHelper.WriteOperateLog(new OperationLogModel
                            {
                                UserId = importWayBill.CreaterId,
                                BillId = sid,
                                TableName = DBTableName.WAYBILL,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = OperationLogType.Create,
                                Contents = string.Format("导入新增运单{0}", sid),
                                JsonData = ""
                            }, con, transaction);
                            logger.Info("ImportWayBill新增运单" + JsonConvert.SerializeObject(w1));
                            // The statistics call receives only the id, not the connection or
                            // transaction.
                            if (sid > 0)
                            {
                                InsertWayBillStatistics(sid);
                                // The tracking row uses the id of the support-info record with
                                // number YDRK, taken from the cache.
                                long? CodeID = CommonCache.GetSupportInfoBySupportInfoNumber("YDRK").Id;
                                sql = "insert T_SAL_WAYBILL_T\r\n" +
                                    "(FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE)\r\n" +
                                    " values\r\n" +
                                    "(@WayBillId,@TrackId,@CreaterID,getdate())";
                                SqlMapper.Execute(con, sql, new
                                {
                                    WayBillId = sid,
                                    TrackId = CodeID,
                                    CreaterID = importWayBill.CreaterId
                                }, transaction);

                                // The helper returns SQL that sets the waybill number. That SQL is
                                // then executed inside the transaction.
                                sql = UpdateWaybillNumberSql(sid, userSession, con, transaction);
                                SqlMapper.Execute(con, sql, null, transaction);
                            }
                            // A false result from fee creation is turned into an exception, so a
                            // waybill without fees is never committed.
                            bool bl = AddWaybillFee(w1, transaction, con);
                            if (!bl)
                                throw new Exception("添加运单运费信息失败");
                        }
                    }
                    // Commit runs only after every row group has been processed, so the import is
                    // all or nothing for the rows inside the transaction.
                    transaction.Commit();
                    b = true;
                };
            }
            catch (Exception ex)
            {
                // Every error, including the validation messages above, is passed on to the
                // caller.
                throw ex;
            }
            return b;
        }

    }
}
