/*
 * Builds cabinet-list Excel workbooks for a set of container inside numbers. Each method opens one
 * SqlConnection, uses Dapper to load rows, and hands them to an ExcelHeper writer along with the
 * cabinet-list template and a target path in the configured export directory. ZX, XC and YC first
 * load one header row per selected container, then run a second query per container for its
 * waybill lines and write one workbook per container. HS loads volume-level rows for the whole
 * selection in one query and writes a single workbook. Each method clears the export directory
 * through FileHelper before writing and returns the file name it built last.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Dapper;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// DC打印柜子清单
        /// </summary>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        public static string PrintCabinetList_ZX(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            // The loop overwrites this with each container's file name, so the caller gets only
            // the last one. Each loop pass either sets it or throws, and the loop runs at least
            // once, so a normal return never yields the empty string.
            string CabinetListNo = "";
            // " 1=1 " lets the next line append a condition that starts with "and". The trailing
            // space is what separates "1=1" from "and", because the appended text has no leading
            // space.
            string sqlWhere = " 1=1 ";
            try
            {
                // A null model or an empty selection is rejected before any connection is opened.
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }

                // Used only in the error text when nothing matches; for example, ["A1","B2"]
                // becomes "A1,B2".
                string sInsideNO = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());//把一个数组转换为一个以逗号分隔的字符串
                // Dapper expands the array bound to @InsideNOCollection into a parameter list such
                // as (@p1,@p2), so the inside numbers are never spliced into the SQL text.
                sqlWhere += "and d.InsideNO in @InsideNOCollection";
                List<ContainerSendModel> cslist = new List<ContainerSendModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The left joins run from waybill to entry to container, and the IN filter on
                    // d.InsideNO drops rows that have no container. GROUP BY collapses a
                    // container's many waybill rows into one header row. Remarks gains 'JOB NO:'
                    // plus JobNo only when JobNo is non-empty; for example, remarks 'X' with JobNo
                    // 'J1' become 'XJOB NO:J1'.
                    string sql = $@"select d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,
                                       d.CreateDate ,d.LoadingDate,d.Remarks+case when isnull(d.JobNo,'')='' then '' else 'JOB NO:'+d.JobNo end as   Remarks
                                         from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                         where {sqlWhere}  group by d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,d.Remarks  
                                        ,d.InsideNO ,d.CreateDate,d.LoadingDate,d.JobNo ;";
                    // Dapper maps the selected columns by name onto ContainerSendModel; ToList
                    // never returns null, so only the count matters below.
                    cslist = conn.Query<ContainerSendModel>(sql, new { InsideNOCollection = insideNOCollectionModel.InsideNOCollection.ToArray() }).ToList();
                    // A count of zero means none of the selected inside numbers matched a
                    // container linked to a waybill.
                    if (cslist != null && cslist.Count > 0)
                    {
                        // The template file and the export folder both sit under the one
                        // configured root.
                        string templateDir = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string ExportPath = $@"{templateDir}\{ExportFilePath.ExportPath}";//导出目录
                        string filePath = $@"{templateDir}\{@ExportFilePath.CabinetListTemplate}";//模板路径
                        // 删除5天之前的旧文件
                        FileHelper.DeleteSpecialDirectoryData(ExportPath, 5);

                        // The detail query runs once per header row on the same SqlConnection
                        // object, filling that container's SendWayBillCollection before its
                        // workbook is written.
                        for (int i = 0; i < cslist.Count; i++)
                        {
                            cslist[i].SendWayBillCollection = new List<SendWaybillModel>();
                            // Subquery b sums T_SAL_CONTAINER_W by waybill and container, so QTY,
                            // Weight and Volume cover only this container's share; for example,
                            // rows of 3 and 2 pieces give QTY 5. Subquery e sums T_BD_EXPENSE
                            // amounts whose payment method is '到付' for each waybill. Consignees
                            // fills both ShipToContact and CustomerName. Rows are ordered by entry
                            // serial number, then waybill number.
                            sql = $@"select d.InsideNO  ,a.Marks as ShippingMarksNumber,a.Address as Address,a.Tel as Tel,a.Postcode,a.Consignees as ShipToContact,a.Consignees as CustomerName,
                                        a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.CreateDate,a.StorageDate,c.SerialNumber,a.PayCharge,a.Freight,a.CustomsClearanceFee,a.Tax,c.SerialNumber,
                                        e.Amount,a.IsSeparateCustomsClearance,a.ConfirmVolume
                                        from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                        left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                                        from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as b on b.FWAYBILLID=a.Id and b.FCONTAINERID=d.Id
                                        left join (select sum(FAMOUNT) as Amount,FWAYBILLID from T_BD_EXPENSE where FPAYMENTMETHOD='到付' group by FWAYBILLID) e on e.FWAYBILLID=a.Id
                                        
                                         where d.InsideNO=@InsideNO group by a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.Freight,a.CustomsClearanceFee,a.Tax,StorageDate,
										 d.InsideNO,a.PayCharge,a.Marks ,a.Address,a.Tel,a.Postcode,a.Consignees,a.CustomerName,a.CreateDate,c.SerialNumber, e.Amount,a.IsSeparateCustomsClearance,a.ConfirmVolume order by c.SerialNumber,a.Number";
                            // This replaces the empty list assigned just above with the rows for
                            // this container only.
                            cslist[i].SendWayBillCollection = conn.Query<SendWaybillModel>(sql, new { InsideNO = cslist[i].InsideNO }).ToList();

                            // A container with no waybill rows aborts the whole call, but
                            // workbooks already written for earlier containers stay on disk.
                            if (cslist[i].SendWayBillCollection.Count > 0)
                            {
                                // The name is the InsideNO after RemoveSpecialCharacter with "-",
                                // then "_ZQD_", then a 14-digit yyyyMMddHHmmss timestamp and
                                // ".xlsx".
                                CabinetListNo = ExcelHeper.RemoveSpecialCharacter(cslist[i].InsideNO, "-") + "_ZQD_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                                // The full target path is the export folder joined to the name
                                // built above, and the whole container model, with its waybill
                                // lines, goes to the writer.
                                string fileName = ExcelHeper.PrintCabinetList_ZX(userSession, filePath, $@"{ExportPath}\{CabinetListNo}", cslist[i]);
                            }
                            else
                            {
                                throw new Exception($"{cslist[i].InsideNO}柜未选择任何运单，不能打印清单！！");
                            }
                        }
                    }
                    else
                    {
                        throw new Exception($"{sInsideNO}等柜未选择任何运单，不能打印清单！！");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return CabinetListNo;
        }
        /// <summary>
        /// XC打印柜子清单
        /// </summary>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        public static string PrintCabinetList_XC(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string CabinetListNo = "";
            string sqlWhere = " 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }

                string sInsideNO = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());//把一个数组转换为一个以逗号分隔的字符串
                sqlWhere += "and d.InsideNO in @InsideNOCollection";
                List<ContainerSendModel> cslist = new List<ContainerSendModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The header query matches the ZX header query, except that it selects no
                    // Remarks or JobNo and groups without them.
                    string sql = $@"select d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,
                                       d.CreateDate ,d.LoadingDate
                                         from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                         where {sqlWhere}  group by d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate
                                        ,d.InsideNO ,d.CreateDate,d.LoadingDate ;";
                    cslist = conn.Query<ContainerSendModel>(sql, new { InsideNOCollection = insideNOCollectionModel.InsideNOCollection.ToArray() }).ToList();
                    if (cslist != null && cslist.Count > 0)
                    {
                        string templateDir = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string ExportPath = $@"{templateDir}\{ExportFilePath.ExportPath}";//导出目录
                        string filePath = $@"{templateDir}\{ExportFilePath.CabinetListTemplate}";//模板路径
                        // 删除5天之前的旧文件
                        FileHelper.DeleteSpecialDirectoryData(ExportPath, 5);

                        for (int i = 0; i < cslist.Count; i++)
                        {
                            cslist[i].SendWayBillCollection = new List<SendWaybillModel>();
                            // This differs from the ZX detail query in three ways. Address has
                            // PsRemarks appended after a comma, and Consignees and CustomerName
                            // come from their own columns. There is also no freight-collect
                            // expense join, so no Amount is loaded.
                            sql = $@"select d.InsideNO  ,a.Marks as ShippingMarksNumber,a.Address+','+a.PsRemarks as Address,a.Tel as Tel,a.Postcode,a.Consignees as Consignees,a.CustomerName,
                                        a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.CreateDate,c.SerialNumber,a.PayCharge,a.Freight,a.CustomsClearanceFee,a.Tax
                                        from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                        left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                                        from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as b on b.FWAYBILLID=a.Id and b.FCONTAINERID=d.Id
                                         where d.InsideNO=@InsideNO group by a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.Freight,a.CustomsClearanceFee,a.Tax,a.PsRemarks,
						 d.InsideNO,a.PayCharge,a.Marks ,a.Address,a.Tel,a.Postcode,a.Consignees,a.CustomerName,a.CreateDate,c.SerialNumber order by c.SerialNumber,a.Number";
                            cslist[i].SendWayBillCollection = conn.Query<SendWaybillModel>(sql, new { InsideNO = cslist[i].InsideNO }).ToList();

                            if (cslist[i].SendWayBillCollection.Count > 0)
                            {
                                // This name carries no timestamp: it is just the cleaned InsideNO
                                // followed by "_总清单.xlsx". Printing the same container twice
                                // therefore targets the same path.
                                CabinetListNo = $"{ExcelHeper.RemoveSpecialCharacter(cslist[i].InsideNO, "-") + "_总清单"}.xlsx";
                                // The XC writer gets the same template and export folder as the
                                // other writers.
                                string fileName = ExcelHeper.PrintCabinetList_XC(userSession, filePath, $@"{ExportPath}\{CabinetListNo}", cslist[i]);
                            }
                            else
                            {
                                throw new Exception($"{cslist[i].InsideNO}柜未选择任何运单，不能打印清单！！");
                            }
                        }
                    }
                    else
                    {
                        throw new Exception($"{sInsideNO}等柜未选择任何运单，不能打印清单！！");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return CabinetListNo;
        }
        /// <summary>
        /// 打印柜子清单
        /// </summary>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        public static string PrintCabinetList_HS(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string CabinetListNo = "";
            string sqlWhere = " 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }

                string sInsideNO = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());//把一个数组转换为一个以逗号分隔的字符串
                sqlWhere += "and d.InsideNO in @InsideNOCollection";
                // HS works on flat volume-level rows rather than container headers with nested
                // waybill lists.
                List<ContainerWaybillVolumeInfo> cslist = new List<ContainerWaybillVolumeInfo>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // This single query returns one row per waybill volume line (T_SAL_WAYBILL_V)
                    // in each selected container, with no grouping. Container rows are joined on
                    // both waybill id and volume id, and c.FQTY fills both PCS and QTY. Rows are
                    // ordered by container serial number, then waybill id, across all selected
                    // containers together.
                    string sql = $@"select d.InsideNO,d.ExternalNO,d.TitleNO,d.LoadingDate,b.FREMARKS as Remarks, a.CustomerNumber,b.FGOODSNAME GoodsName,b.FGOODSENNAME GoodsEnName,
                                        c.FQTY PCS,b.FLength Length,b.FHeight Height,b.FWIDTH Width,c.FVOLUME Volume,a.UnitPrice,c.FQTY QTY,c.FWEIGHT Weight,a.Marks,
											a.StorageDate,b.FPICTURE Picture,b.FIsFullVolume IsFullVolume,a.Id as WayBillId,a.Number
                                         from V_SAL_WayBill a  left join T_SAL_WAYBILL_V b on b.FWAYBILLId=a.Id
                                          left join T_SAL_CONTAINER_W c on a.Id =c.FWAYBILLID  and b.FID=c.FVOLUMEID
                                         left join V_SAL_Container d on c.FContainerId=d.Id 
                                         where {sqlWhere}  order by c.FSerialNumber, a.Id ;";
                    cslist = conn.Query<ContainerWaybillVolumeInfo>(sql, new { InsideNOCollection = insideNOCollectionModel.InsideNOCollection.ToArray() }).ToList();
                    if (cslist != null && cslist.Count > 0)
                    {
                        string templateDir = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string ExportPath = $@"{templateDir}\{ExportFilePath.ExportPath}";//导出目录
                        string filePath = $@"{templateDir}\{ExportFilePath.CabinetListTemplate}";//模板路径
                        // 删除5天之前的旧文件
                        FileHelper.DeleteSpecialDirectoryData(ExportPath, 5);
                        // Only one workbook is produced for the whole selection, and it is named
                        // after the container of the first row in query order.
                        CabinetListNo = ExcelHeper.RemoveSpecialCharacter(cslist[0].InsideNO, "-") + "_ZQD_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                        // The full row list is passed in one call, so the HS writer receives every
                        // selected container's volume lines together.
                        string fileName = ExcelHeper.PrintCabinetList_HS(userSession, filePath, $@"{ExportPath}\{CabinetListNo}", cslist);
                    }
                    else
                    {
                        throw new Exception($"{sInsideNO}等柜未选择任何运单，不能打印清单！！");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return CabinetListNo;
        }
        /// <summary>
        /// DC打印柜子清单
        /// </summary>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        public static string PrintCabinetList_YC(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string CabinetListNo = "";
            string sqlWhere = " 1=1 ";
            try
            {
                if (insideNOCollectionModel == null || insideNOCollectionModel.InsideNOCollection.Count <= 0)
                {
                    throw new Exception("请至少选择一个柜子！");
                }

                string sInsideNO = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());//把一个数组转换为一个以逗号分隔的字符串
                sqlWhere += "and d.InsideNO in @InsideNOCollection";
                List<ContainerSendModel> cslist = new List<ContainerSendModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = $@"select d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,
                                       d.CreateDate ,d.LoadingDate,d.Remarks+case when isnull(d.JobNo,'')='' then '' else 'JOB NO:'+d.JobNo end as   Remarks
                                         from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                         where {sqlWhere}  group by d.InsideNO,d.ExternalNO,d.TitleNO,d.EstimatedArrivalDate, d.ExpectedDeliveryDate,d.Remarks  
                                        ,d.InsideNO ,d.CreateDate,d.LoadingDate,d.JobNo ;";
                    cslist = conn.Query<ContainerSendModel>(sql, new { InsideNOCollection = insideNOCollectionModel.InsideNOCollection.ToArray() }).ToList();
                    if (cslist != null && cslist.Count > 0)
                    {
                        string templateDir = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string ExportPath = $@"{templateDir}\{ExportFilePath.ExportPath}";//导出目录
                        string filePath = $@"{templateDir}\{ExportFilePath.CabinetListTemplate}";//模板路径
                        // 删除5天之前的旧文件
                        FileHelper.DeleteSpecialDirectoryData(ExportPath, 5);

                        for (int i = 0; i < cslist.Count; i++)
                        {
                            cslist[i].SendWayBillCollection = new List<SendWaybillModel>();
                            // This is the ZX detail query without the expense join, plus ExpressNo
                            // and Size.
                            sql = $@"select d.InsideNO  ,a.Marks as ShippingMarksNumber,a.Address as Address,a.Tel as Tel,a.Postcode,a.Consignees as ShipToContact,a.Consignees as CustomerName,
                                        a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.CreateDate,a.StorageDate,c.SerialNumber,a.PayCharge,a.Freight,a.CustomsClearanceFee,a.Tax,c.SerialNumber,
                                        tbexp.ExpressNo,f.Size,a.CustomerName
                                        from V_SAL_WayBill a  
                                         left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                         left join V_SAL_Container d on c.ContainerId=d.Id 
                                        left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                                        from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as b on b.FWAYBILLID=a.Id and b.FCONTAINERID=d.Id
                                         left join 
                                        (
                                        select FWAYBILLID,val as ExpressNo from (
                                        select a.FWAYBILLID,val=
                                            stuff((select ','+b.FEXPRESSNO from (select a.FWAYBILLID,b.FEXPRESSNO from T_SAL_WAYBILL_E a inner join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID=b.FID) b where a.FWAYBILLID=b.FWAYBILLID for xml path('')),1,1,'')
                                            from (select a.FWAYBILLID from T_SAL_WAYBILL_E a   ) a
                                        ) t
                                            group by FWAYBILLID ,val

                                        ) as tbexp on a.ID=tbexp.FWAYBILLID 
                                         left join (select t3.FWAYBILLID,  STUFF((select  ',' + Convert(varchar, Convert(float, t2.FLENGTH))+'*'+Convert(varchar, Convert(float, t2.FWidth))+'*'+Convert(varchar, Convert(float, t2.FHEIGHT))+'*'+ Convert(varchar, Convert(float, t2.FQTY))
                                                    from  T_SAL_WAYBILL_V t2  where t2.FWAYBILLID=t3.FWAYBILLID for xml path('')),1,1,'') as Size
                                                            from T_SAL_WAYBILL_V t3 group by t3.FWAYBILLID ) f on a.Id = f.FWAYBILLID 
                                         where d.InsideNO=@InsideNO group by a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.Freight,a.CustomsClearanceFee,a.Tax,StorageDate,f.Size,
						 d.InsideNO,a.PayCharge,a.Marks ,a.Address,a.Tel,a.Postcode,a.Consignees,a.CustomerName,a.CreateDate,c.SerialNumber,tbexp.ExpressNo order by c.SerialNumber,a.Number";
                            cslist[i].SendWayBillCollection = conn.Query<SendWaybillModel>(sql, new { InsideNO = cslist[i].InsideNO }).ToList();

                            if (cslist[i].SendWayBillCollection.Count > 0)
                            {
                                // The file name follows the same pattern as ZX: cleaned InsideNO,
                                // "_ZQD_", timestamp.
                                CabinetListNo = ExcelHeper.RemoveSpecialCharacter(cslist[i].InsideNO, "-") + "_ZQD_" + string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                                bool IsPrintExpress = false;
                                // Only an explicit 0 turns express printing off; a null value or
                                // any other number leaves it on.
                                if (insideNOCollectionModel.IsPrintExpress != null&& insideNOCollectionModel.IsPrintExpress==0)
                                {
                                    IsPrintExpress = false;
                                }
                                else
                                {
                                    IsPrintExpress = true;
                                }

                                string fileName = "";
                                // The express flag is decided per request, so every container in
                                // this call is written with the same setting.
                                fileName = ExcelHeper.PrintCabinetList_YC(userSession, filePath, $@"{ExportPath}\{CabinetListNo}", cslist[i], IsPrintExpress);
                            }
                            else
                            {
                                throw new Exception($"{cslist[i].InsideNO}柜未选择任何运单，不能打印清单！！");
                            }
                        }
                    }
                    else
                    {
                        throw new Exception($"{sInsideNO}等柜未选择任何运单，不能打印清单！！");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return CabinetListNo;
        }
    
    }
}
