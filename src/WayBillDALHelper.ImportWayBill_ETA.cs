using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Dapper;
using Microsoft.CSharp.RuntimeBinder;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.DAL.ToolClass;
namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
          #region 导入ETA excel
        /// <summary>
        /// Imports ETA waybills from an uploaded Excel file: it reads every row, groups consecutive
        /// rows into waybills with one volume line per row, fills and checks each waybill against
        /// shipping marks, channels and warehouses, and then adds them all. Every check runs before
        /// the first AddWayBill call, so a bad row stops the import before anything is added. The
        /// method either returns true or throws.
        /// </summary>
        public static bool ImportWayBill_ETA(UserSession userSession, ImportWayBillModel importWayBill)
        {
            bool result = false;

            try
            {
                // FilePath is relative to the configured import folder. A blank path is rejected
                // before any disk access.
                if (string.IsNullOrWhiteSpace(importWayBill.FilePath))
                {
                    throw new Exception("文件路径不能为空!");

                }
                var importBasePath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                // The base path and FilePath are joined with no separator added, so any separator
                // must already be on one side.
                var realFile = string.Format("{0}{1}", importBasePath, importWayBill.FilePath);

                // The joined path must resolve inside the import folder and point at an existing
                // file. Otherwise the import stops.
                if (!IsInsideImportFolder(importBasePath, realFile) || !File.Exists(realFile))
                {
                    throw new Exception("找不到上传文件!");
                }

                DataTable dataTable = new DataTable();

                ExcelHeper.ReadExcelFile(realFile, ref dataTable);

                // A missing table and a table with no rows both count as an empty file.
                if (dataTable == null || dataTable.Rows.Count == 0) throw new Exception("文件内容为空!");
                // Columns are matched by fixed position, not by header text. For example, the
                // serial is always column 0 and the express number is always column 14, so a sheet
                // with reordered columns is read wrongly without any error.
                var ColumnIndex = new Dictionary<string, int>();
                ColumnIndex.Add("流水号", 0);
                ColumnIndex.Add("唛头", 1);
                ColumnIndex.Add("备注", 2);
                ColumnIndex.Add("品名", 3);
                ColumnIndex.Add("总件数", 4);
                ColumnIndex.Add("件数", 5);
                ColumnIndex.Add("装箱数", 6);
                ColumnIndex.Add("长", 7);
                ColumnIndex.Add("寬", 8);
                ColumnIndex.Add("高", 9);
                ColumnIndex.Add("仓库立方", 10);
                ColumnIndex.Add("重量", 11);
                ColumnIndex.Add("总重量", 12);
                ColumnIndex.Add("进仓日期", 13);
                ColumnIndex.Add("快递单号", 14);
                // Stays 0 unless the login company is one of the two listed. It is used below only
                // when a waybill gets no warehouse of its own.
                Int64 defStockId = 0;
                if (userSession.LoginCompany == "jalvera" || userSession.LoginCompany == "obmedor")
                {
                    defStockId = QueryStockId(userSession, defStockId);
                }
                // This connection is used for the channel, duplicate and warehouse queries inside
                // the loop. AddWayBill is called without it.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();

                    string errorMsg = "";
                    List<WayBillModel> WayBills = new List<WayBillModel>(); //批量导入的运单集合

                    WayBillModel waybill = null;


                    //Excel第3行开始是运单主要信息
                    for (var rindex = 0; rindex < dataTable.Rows.Count; rindex++)
                    {
                        // Rows at index 0 and 1 are headers, so data starts at index 2, which is
                        // the third sheet row.
                        if (rindex < 2) { continue; }
                        var rowData = dataTable.Rows[rindex];

                        var custNumer = Convert.ToString(rowData[ColumnIndex["流水号"]]);

                        // A blank serial continues the current waybill with another volume line.
                        // It is an error only on the first data row, when there is no waybill yet.
                        if (string.IsNullOrWhiteSpace(custNumer))
                        {
                            if (waybill == null)
                            {
                                throw new Exception("首行流水号不能为空");
                            }
                        }
                        else
                        {
                            // A different serial closes the previous waybill. Its volume QTY,
                            // Weight and Volume are summed into it and it is queued. The
                            // comparison ignores case, so "a1" continues "A1".
                            if (waybill != null && !waybill.CustNumer.Equals(custNumer, StringComparison.OrdinalIgnoreCase))
                            {
                                //新运单开始
                                //上一单需要更新一下总重量相关信息
                                foreach (var volume in waybill.VolumeCollection)
                                {
                                    waybill.QTY = waybill.QTY + volume.QTY;
                                    waybill.Weight = waybill.Weight + volume.Weight;
                                    waybill.Volume = waybill.Volume + volume.Volume;
                                }
                                //货描信息
                                waybill.GoodsName = string.Join(",", waybill.VolumeCollection.Where(r => !string.IsNullOrWhiteSpace(r.GoodsName)).Select(r => r.GoodsName.ToStr()).ToList().Distinct());
                                //加入到运单集合中
                                WayBills.Add(waybill);
                            }
                            //创建新运单
                            waybill = new WayBillModel();
                            waybill.VolumeCollection = new List<WayBillVolumeModel>();
                            waybill.CustNumer = custNumer;
                            waybill.Marks = Convert.ToString(rowData[ColumnIndex["唛头"]]).Trim();
                            waybill.Remarks = Convert.ToString(rowData[ColumnIndex["备注"]]);
                            //进仓日期
                            waybill.StorageDate = (Transformation.ToDate(Convert.ToString(rowData[ColumnIndex["进仓日期"]]))).ToStr();

                        }

                        // Gets the previous volume of the same waybill, or an empty model on the
                        // waybill's first row. A blank goods name or express number then inherits
                        // the value of the line above.
                        var lastvolume = waybill.VolumeCollection.Count == 0 ? new WayBillVolumeModel() : waybill.VolumeCollection[waybill.VolumeCollection.Count - 1];
                        var volume_1 = new WayBillVolumeModel
                        {

                            GoodsName = string.IsNullOrWhiteSpace(Convert.ToString(rowData[ColumnIndex["品名"]])) ? lastvolume.GoodsName : Convert.ToString(rowData[ColumnIndex["品名"]]),
                            //箱子数量(*)
                            QTY = Transformation.ToInt(rowData[ColumnIndex["件数"]]),
                            //长&宽&高(*)
                            Length = Transformation.ToDecimal(rowData[ColumnIndex["长"]]),
                            Width = Transformation.ToDecimal(rowData[ColumnIndex["寬"]]),
                            Height = Transformation.ToDecimal(rowData[ColumnIndex["高"]]),
                            //体积(*)
                            Weight = Transformation.ToDecimal(rowData[ColumnIndex["重量"]]),
                            Volume = Transformation.ToDecimal(rowData[ColumnIndex["仓库立方"]]),
                            //快递单号
                            ExpressNumber = string.IsNullOrWhiteSpace(Convert.ToString(rowData[ColumnIndex["快递单号"]])) ? lastvolume.ExpressNumber : Convert.ToString(rowData[ColumnIndex["快递单号"]]),
                            IsFullVolume = "0"

                        };
                        // Checked after the carry-forward, so only a first volume line with a
                        // blank goods name or express number can fail here on those two fields.
                        if (string.IsNullOrWhiteSpace(waybill.Marks)||string.IsNullOrWhiteSpace(waybill.StorageDate)||string.IsNullOrWhiteSpace(volume_1.ExpressNumber)||string.IsNullOrWhiteSpace(volume_1.GoodsName))
                            throw new Exception(String.Format("流水号[{0}]的唛头，进仓日期，快递单号，品名都不可为空！", waybill.CustNumer));
                        waybill.VolumeCollection.Add(volume_1);
                        //根据唛头获取唛头信息
                        var Shippingmarkslist = QueryShippingMarks(new ShippingMarksModel() { Keywords = waybill.Marks }, userSession, true, true);
                        if (Shippingmarkslist.Count == 0)
                            throw new Exception("通过唛头找不到对应的地址信息");
                        waybill.CustomerId = Shippingmarkslist[0].CustomerId;
                        waybill.PortId = Shippingmarkslist[0].ShipToCountry;
                        if (Shippingmarkslist[0].SaleerId > 0)
                        {
                            waybill.SalerId = Shippingmarkslist[0].SaleerId;
                        }
                        if (Shippingmarkslist[0].CompanyId > 0)
                        {
                            waybill.CompanyId = Shippingmarkslist[0].CompanyId;
                        }
                        waybill.ShippingMethodId = 14;
                        waybill.GoodsNatureId = 4;
                        waybill.CreaterId = importWayBill.CreaterId;
                        #region 出运渠道

                        // Only channels with FFORBIDSTATUS 0 are read. XMHY is preferred;
                        // otherwise the first returned row is used. No active channel aborts the
                        // whole import.
                        string cmd = $" SELECT FID,FNUMBER FROM T_BD_SHIPPINGCHANNELENTRY WHERE  FFORBIDSTATUS=0 ";
						var channelList=SqlMapper.Query<dynamic>(conn, cmd).AsList();

                        if (channelList != null && channelList.Count > 0)
                        {
                            if (channelList.Any(r => r.FNUMBER == "XMHY"))
                            {
                                waybill.ShippingChannelId = channelList.FirstOrDefault(r => r.FNUMBER == "XMHY").FID;
                            }
                            else
                            {

                                waybill.ShippingChannelId = channelList[0].FID;
                            }
                            
                        }
                        else
                        {
                           throw new Exception("没有找到有效的出货渠道，请检查！！！");
                        }
                        #endregion
                        #region 是否已经导入   (需跟进是否有了流水号 才能关联到WMS
                        // The serial is parameterised and checked against waybills already stored.
                        // Any existing FID above 0 rejects the import before anything is inserted.
                        var cmd1 = string.Format($"select FID from T_SAL_WAYBILL  where FCustNumer=@Name");
                        DynamicParameters parameters = new DynamicParameters();
                        parameters.Add("Name", waybill.CustNumer);
                        var FID = conn.QueryFirstOrDefault<Int64?>(cmd1, parameters);
                        if (FID != null && FID > 0)
                        {
                            throw new Exception(string.Format("流水号{0}已存在，请检查！！！", waybill.CustNumer));
                        }

                        #endregion


                        waybill.OrderType = "传统运单";
                        waybill.Status = WayBillStatus.WaitSip;


                        #region 仓库信息
                        // With no positive company from the shipping marks, the session company is
                        // used. The first warehouse linked to that company becomes the stock. A
                        // company with no linked warehouse aborts the import.
                        if (waybill.CompanyId is null || waybill.CompanyId <= 0) waybill.CompanyId = userSession.Company;
                        if (waybill.CompanyId > 0)
                        {

                            var strsql = "select FWAREHOUSEID from T_BD_WAREHOUSECOMPANY where FCOMPANYID=" + waybill.CompanyId;
                            var warehouseIds = conn.Query<Int64>(strsql).ToList();
                            if (warehouseIds != null && warehouseIds.Count > 0)
                            {
                                waybill.STOCKID = Convert.ToInt32(warehouseIds[0]);
                            }
                            else
                            {
                                throw new Exception(String.Format("请导入仓库信息", rindex + 1, errorMsg));
                            }
                        }
                        #endregion

                        // The waybill returned by CheckedWaybill replaces the current one. Later
                        // continuation rows of the same serial add their volumes to the returned
                        // object.
                        waybill =CheckedWaybill(waybill, userSession);
                        // The search format is used here only as a non-null check.
                        SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(waybill);
                        if (searchFormate == null) throw new Exception("插入内容不能为空！");
                        // Falls back to defStockId, which is 0 unless the special-company lookup
                        // above ran.
                        if (waybill.STOCKID == null || waybill.STOCKID <= 0)
                        {
                            waybill.STOCKID = defStockId;
                        }
                    }
                    // The last waybill has no following serial to close it, so its totals, goods
                    // names and queuing are done here.
                    if (waybill != null)
                    {
                        //计算总重量 体积等
                        foreach (var volume in waybill.VolumeCollection)
                        {
                            waybill.QTY = waybill.QTY + volume.QTY;
                            waybill.Weight = waybill.Weight + volume.Weight;
                            waybill.Volume = waybill.Volume + volume.Volume;
                        }
                        //货描信息
                        waybill.GoodsName = string.Join(",", waybill.VolumeCollection.Where(r => !string.IsNullOrWhiteSpace(r.GoodsName)).Select(r => r.GoodsName.ToStr()).ToList().Distinct());
                        //加入到运单集合中
                        WayBills.Add(waybill);
                    }


                    // Waybills are added in sheet order. A failure is rethrown with the serial in
                    // the message. Waybills added before the failing one are not undone in this
                    // method.
                    WayBills.ForEach(r =>
                        {
                            try
                            {
                                AddWayBill(userSession, r);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception(String.Format("流水号:[{0}]导入失败:{1}", r.CustNumer, ex.Message));
                            }

                        });
                    // Reached only when every queued waybill was added without an exception.
                    result = true;
                }


            }

            #region 异常
            catch (Exception ex)
            {
                // Every failure, validation or insert, leaves the method as an exception. False is
                // never returned.
                throw ex;
            }
            #endregion

            return result;
        }



        #endregion
    }

 
}
