/*
 * Builds delivery-list Excel exports for a container and issues delivery numbers for waybills. The
 * three export methods follow the same path. Each checks the model, then builds a WHERE clause
 * that starts at " 1=1 " and grows by appending filters that Dapper binds as list parameters. It
 * queries the rows, clears the export folder, and hands the rows to an ExcelHeper routine with a
 * template picked for that variant. Each export also rewrites containerModel.InsideNO in place
 * into a quoted, parenthesised list, so the caller's model comes back changed.
 * GenerateDeliveryNumber takes the next per-month serial under an update lock inside one
 * transaction and stamps it with the export date on the container-waybill rows, while
 * UpdateExportDoDate stamps only the date.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 导出派送单清单（马标）
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportSendListToMarks_QS(UserSession userSession, ContainerModel containerModel)
        {
            string newFilePath = "";
            // insideNO1 keeps InsideNO exactly as passed in, before the rewrite further down turns
            // it into a quoted list; only the Philippine branch uses it, for the cabinet-list
            // export.
            string insideNO1 = containerModel.InsideNO;
            try
            {
                // A model with Id 0 is rejected even when InsideNO is set; the Id itself is not
                // used in this method's query.
                if (containerModel == null || containerModel.Id == 0)
                {
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                {
                    throw new Exception("查询内部柜号不能为空！");
                }

                //查询目的港        
                var endPortInfo = ToolClass.SqlHelper.Query($"select b.FNAME  from T_SAL_Container a left join T_BD_SUPPORTINFO b on a.FENDPORTID=b.FID where a.FInsideNO='{containerModel.InsideNO.TrimStart(',').Replace("'", "''")}'").Tables[0];
                // The lookup strips leading commas and doubles single quotes before putting
                // InsideNO into the SQL text; if no row comes back, EndPortName keeps whatever
                // value the caller set.
                if (endPortInfo.Rows.Count > 0)
                {
                    containerModel.EndPortName = endPortInfo.Rows[0]["FNAME"].ToString();
                }

                // Starting from " 1=1 " lets every later filter be appended with a plain "and"
                // whether or not an earlier filter was added.
                var where = " 1=1 ";
                var Ids = new List<long?>();
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    where += $"and t1.Id in @Ids";
                    // These are the waybill Id values of the selected items, matched against t1.Id
                    // in the grouped query.
                    Ids = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                    if (Ids.Count < 1) { throw new Exception("导出运单数据不能为空！"); }
                }

                var insideNO = "";
                if (!string.IsNullOrEmpty(containerModel.InsideNO))
                {
                    insideNO = containerModel.InsideNO;
                    // Only one leading comma is dropped. For ",A1,A2" insideNO becomes "A1,A2",
                    // and the replaces below turn InsideNO into "('A1','A2')": "(A1,A2)" gets "('"
                    // then "')" then "','" substituted.
                    if (containerModel.InsideNO.Substring(0, 1) == ",")
                    {
                        insideNO = insideNO.Substring(1);
                    }
                    containerModel.InsideNO = "(" + insideNO + ")";
                    containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                    where += $" and t3.InsideNO in @InsideNOs   ";
                }

                // The query joins waybills to containers through V_SAL_ContrainerEntry. Because of
                // that, the t3.InsideNO filter drops any waybill that has no container entry.
                List<ContainerSendWayBillModel> lstData = new List<ContainerSendWayBillModel>();
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Rows are grouped per consignee, address, marks, customer, container, port
                    // and serial number, so several waybills to one recipient collapse into one
                    // line. QTY, Volume, Weight and TotalAmount are summed, and Id is the largest
                    // Id in the group.
                    string sqlSendWayBill = $@" select Max(t1.Id) as Id,t1.CustomerId, t1.Address as ShipAddress,Tel as ShipToTel,t1.Postcode,Consignees as ShipToContact,t1.Tax,
                                                        t1.CustomerName,t1.Remarks,t1.Marks,sum(t1.QTY) as QTY ,t3.InsideNO,t3.LoadingDate,sum(t1.Volume) as Volume,sum(t1.Weight) as Weight,
                                                        t4.CompanyName,t4.CompanyLogo,t4.ShipToAddr as CompanyAddr,t4.ShipToTel as CompanyTel,sum(t1.TotalAmount) as TotalAmount,
                                                        t3.EstimatedArrivalDate,t1.CustomsClearanceFee,max(t1.GoodsName) as GoodsName,t5.FNUMBER as PortNumber,t2.SerialNumber 
                                                        
                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                        left join T_BD_SUPPORTINFO t5 on t1.PortId=t5.FID 
                                                        left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId where  {where} 
                                                        group by t1.Address,Tel,t1.Postcode,Consignees,t1.Remarks,t1.CustomerName,t1.Marks,t1.CustomerId,t3.InsideNO,t3.LoadingDate,t3.EstimatedArrivalDate,
                                                        t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel,t1.Tax,t1.CustomsClearanceFee,t5.FNUMBER,t2.SerialNumber  order by t2.SerialNumber";

                    // Dapper expands @Ids and @InsideNOs into IN lists, so "A1,A2" is bound as two
                    // values; @Ids only appears in the SQL when waybills were selected.
                    lstData = conn.Query<ContainerSendWayBillModel>(sqlSendWayBill, new { InsideNO = containerModel.InsideNO, Ids = Ids, InsideNOs = insideNO.Split(',') }).ToList();
                    if (lstData != null && lstData.Count > 0)
                    {
                        List<string> path = new List<string>();
                        var path1 = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        // All paths are joined with a backslash under the configured export root;
                        // the output folder and the three templates sit side by side beneath it.
                        string newpath = string.Format("{0}\\{1}", path1, ExportFilePath.ExportPath);
                        string filePath = string.Format("{0}\\{1}", path1, ExportFilePath.SendListTemplate);
                        string filePath_SG = string.Format("{0}\\{1}", path1, ExportFilePath.SendListTemplate_SG);
                        string filePath_FLB = string.Format("{0}\\{1}", path1, ExportFilePath.SendListTemplate_FLB);
                        // The export folder is cleared through FileHelper before the new workbook
                        // is written; the second argument is passed through unchanged.
                        FileHelper.DeleteSpecialDirectoryData(newpath, 5);
                        var marksStr = "";
                        // The file name uses only the first row's Marks, which is the row with the
                        // lowest SerialNumber because of the query's ordering.
                        if (!string.IsNullOrWhiteSpace(lstData[0].Marks))
                        {
                            marksStr = ExcelHeper.RemoveSpecialCharacter(lstData[0].Marks, "-");
                        }

                        if (!string.IsNullOrWhiteSpace(where))
                        {
                            // The name is built from the rewritten InsideNO, the text "_PSD_" and
                            // the marks, ending in ".xlsx"; an empty Marks gives a name ending in
                            // "_PSD_.xlsx".
                            newFilePath = ExcelHeper.RemoveSpecialCharacter(containerModel.InsideNO, "-") + "_PSD_" + string.Format("{0}.xlsx", marksStr);
                        }
                        else
                        {
                            newFilePath = ExcelHeper.RemoveSpecialCharacter(containerModel.InsideNO, "-") + "_" + containerModel.ExternalNO + "_PSD_" + string.Format("{0}.xlsx", lstData.Count);
                        }

                        string newFilePathOne = "";
                        // Philippine destinations get the cabinet list and the delivery list
                        // merged into one workbook; a null EndPortName counts as no match.
                        if (containerModel.EndPortName?.Contains("菲律宾") == true)
                        {
                            // PrintCabinetList_Marge gets the untouched InsideNO, and the value it
                            // returns is opened as a workbook file and deleted after the merge.
                            var cabinetListCopy = ContainerDALHelper.PrintCabinetList_Marge(userSession, new InsideNOCollectionModel() { InsideNOCollection = new List<string>() { insideNO1 } });
                            // The FLB template writes the delivery list first, and its returned
                            // path becomes the target that the combined workbook is saved over.
                            newFilePathOne = ExcelHeper.ExportSendList_FLB(userSession, filePath_FLB, string.Format("{0}\\{1}", newpath, newFilePath), lstData);
                            {
                                // 创建第一个工作簿
                                Aspose.Cells.Workbook workbookOne = new Aspose.Cells.Workbook();
                                workbookOne.Open(cabinetListCopy);
                                // 创建第二个工作簿
                                Aspose.Cells.Workbook workbookTwo = new Aspose.Cells.Workbook();
                                workbookTwo.Open(newFilePathOne);
                                //转化工作簿到一个更大的工作簿
                                workbookOne.Combine(workbookTwo);
                                //存储
                                // 遍历合并后工作簿中的所有工作表并设置为未选中
                                Aspose.Cells.WorksheetCollection worksheets = workbookOne.Worksheets;
                                // Every sheet is unselected before saving, so the merged file does
                                // not open with several sheets grouped together.
                                foreach (Aspose.Cells.Worksheet sheet in worksheets)
                                {
                                    sheet.IsSelected = false;
                                }
                                workbookOne.Save(newFilePathOne);
                                workbookOne.Worksheets[0].IsSelected = true;
                                System.IO.File.Delete(cabinetListCopy);

                                // newFilePath is replaced by the bare file name of the path the
                                // FLB export returned, so the caller gets the name of the file
                                // actually saved; the other branches keep the name built above.
                                var dirSubscript = newFilePathOne.LastIndexOf('\\');
                                if (dirSubscript != -1) newFilePath = newFilePathOne.Substring(dirSubscript + 1);
                            }
                        }
                        else if (lstData[0].PortNumber == "SG")
                        {
                            // The SG template is chosen from the first row's PortNumber alone,
                            // which comes from T_BD_SUPPORTINFO.FNUMBER via the waybill's PortId.
                            newFilePathOne = ExcelHeper.ExportSendList_QS(userSession, filePath_SG, string.Format("{0}\\{1}", newpath, newFilePath), lstData);
                        }
                        else
                        {
                            newFilePathOne = ExcelHeper.ExportSendList_QS(userSession, filePath, string.Format("{0}\\{1}", newpath, newFilePath), lstData);
                        }
                    }
                    else
                    {
                        // An empty result, such as a container with no waybills matching the
                        // filters, ends the export with this error instead of an empty file.
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }
            }
            catch (Exception ex)
            {
                // Every error, including the checks above, leaves the method through this rethrow,
                // so a return value always means a file was written.
                if (ex != null)
                {
                    throw ex;
                }
            }

            // Only the file name is returned, not the folder; the caller has to combine it with
            // the export path.
            return newFilePath;
        }

        /// <summary>
        /// 导出派送单清单（马标）
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportSendListToMarks_Midedor(UserSession userSession, ContainerModel containerModel)
        {
            string newFilePath = "";
            // As in the QS export, the raw InsideNO is copied before rewriting, though nothing
            // below reads this copy.
            var insideNO1 = containerModel.InsideNO;
            try
            {
                if (containerModel == null || containerModel.Id == 0)
                {
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                {
                    throw new Exception("查询内部柜号不能为空！");
                }

                //查询目的港        
                var endPortInfo = ToolClass.SqlHelper.Query($"select b.FNAME  from T_SAL_Container a left join T_BD_SUPPORTINFO b on a.FENDPORTID=b.FID where a.FInsideNO='{containerModel.InsideNO.TrimStart(',').Replace("'", "''")}'").Tables[0];
                if (endPortInfo.Rows.Count > 0)
                {
                    containerModel.EndPortName = endPortInfo.Rows[0]["FNAME"].ToString();
                }

                // The filter building below matches the QS export step for step, including the
                // in-place rewrite of containerModel.InsideNO.
                var where = " 1=1 ";
                var Ids = new List<long?>();
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    where += $"and t1.Id in @Ids";
                    Ids = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                    if (Ids.Count < 1) { throw new Exception("导出运单数据不能为空！"); }
                }

                var insideNO = "";
                if (!string.IsNullOrEmpty(containerModel.InsideNO))
                {
                    insideNO = containerModel.InsideNO;
                    if (containerModel.InsideNO.Substring(0, 1) == ",")
                    {
                        insideNO = insideNO.Substring(1);
                    }
                    containerModel.InsideNO = "(" + insideNO + ")";
                    containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                    where += $" and t3.InsideNO in @InsideNOs   ";
                }

                List<ContainerSendWayBillModel> lstData = new List<ContainerSendWayBillModel>();
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sqlSendWayBill = $@" select Max(t1.Id) as Id,t1.CustomerId, t1.Address as ShipAddress,Tel as ShipToTel,t1.Postcode,Consignees as ShipToContact,t1.Tax,
                                                        t1.CustomerName,t1.Remarks,t1.Marks,sum(t1.QTY) as QTY ,t3.InsideNO,t3.LoadingDate,sum(t1.Volume) as Volume,sum(t1.Weight) as Weight,
                                                        t4.CompanyName,t4.CompanyLogo,t4.ShipToAddr as CompanyAddr,t4.ShipToTel as CompanyTel,sum(t1.TotalAmount) as TotalAmount,
                                                        t3.EstimatedArrivalDate,t1.CustomsClearanceFee,max(t1.GoodsName) as GoodsName,t5.FNUMBER as PortNumber,t2.SerialNumber 
                                                        
                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                        left join T_BD_SUPPORTINFO t5 on t1.PortId=t5.FID 
                                                        left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId where  {where} 
                                                        group by t1.Address,Tel,t1.Postcode,Consignees,t1.Remarks,t1.CustomerName,t1.Marks,t1.CustomerId,t3.InsideNO,t3.LoadingDate,t3.EstimatedArrivalDate,
                                                        t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel,t1.Tax,t1.CustomsClearanceFee,t5.FNUMBER,t2.SerialNumber  order by t2.SerialNumber";

                    // The same grouped query and bindings as the QS export are used, so the rows
                    // and their SerialNumber order are identical for the same input.
                    lstData = conn.Query<ContainerSendWayBillModel>(sqlSendWayBill, new { InsideNO = containerModel.InsideNO, Ids = Ids, InsideNOs = insideNO.Split(',') }).ToList();
                    if (lstData != null && lstData.Count > 0)
                    {
                        List<string> path = new List<string>();
                        var path1 = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string newpath = string.Format("{0}\\{1}", path1, ExportFilePath.ExportPath);
                        // Only the Midedor template path is built here; no SG or FLB template is
                        // looked up.
                        string filePath = string.Format("{0}\\{1}", path1, ExportFilePath.SendListTemplate_Midedor);

                        FileHelper.DeleteSpecialDirectoryData(newpath, 5);
                        var marksStr = "";
                        if (!string.IsNullOrWhiteSpace(lstData[0].Marks))
                        {
                            marksStr = ExcelHeper.RemoveSpecialCharacter(lstData[0].Marks, "-");
                        }

                        if (!string.IsNullOrWhiteSpace(where))
                        {
                            // The file name follows the same rule as the QS export: rewritten
                            // InsideNO, "_PSD_", first row's marks, ".xlsx".
                            newFilePath = ExcelHeper.RemoveSpecialCharacter(containerModel.InsideNO, "-") + "_PSD_" + string.Format("{0}.xlsx", marksStr);
                        }
                        else
                        {
                            newFilePath = ExcelHeper.RemoveSpecialCharacter(containerModel.InsideNO, "-") + "_" + containerModel.ExternalNO + "_PSD_" + string.Format("{0}.xlsx", lstData.Count);
                        }

                        // This variant always uses the single Midedor template and never looks at
                        // the destination port.
                        string newFilePathOne = ExcelHeper.ExportSendList_Midedor(userSession, filePath, string.Format("{0}\\{1}", newpath, newFilePath), lstData);
                    }
                    else
                    {
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }
            }
            catch (Exception ex)
            {
                // Validation and query errors are rethrown the same way, so callers see the
                // messages thrown above.
                if (ex != null)
                {
                    throw ex;
                }
            }

            return newFilePath;
        }


        public static string ExportSendListToMarks_Quasadex(UserSession userSession, ContainerModel containerModel)
        {
            //保存导出Id顺序
            var waybillList = containerModel.WayBillCollection;
            // The waybill Numbers are captured in the caller's order before the query so the
            // results can be sorted back into that order; this is null when no collection is
            // given.
            var numberOrder = waybillList?.Select(x => x.Number).ToList();

            string fileUrl = "";
            try
            {
                var condition = " 1=1 ";
                var insideNo = "";
                //集装箱派送数据用集装箱分批导出
                var ids = new List<long?>();
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    condition += $" and sw.FId in @Ids ";

                    // This filter matches BillId values against sw.FId, not the item Id used by
                    // the other two exports.
                    ids = containerModel.WayBillCollection.Select(i => i.BillId).ToList();
                    if (ids.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                else if (!string.IsNullOrEmpty(containerModel.Marks))
                {
                    // This filter applies only when no waybills are given; Marks is bound with its
                    // trailing comma trimmed, one value per comma-separated mark.
                    condition += $" and sw.FMarks in @Marks ";
                }

                // The container Id is a number and is written directly into the SQL, narrowing
                // rows to that one container.
                if (containerModel.Id != null && containerModel.Id > 0)
                {
                    condition += $" and sc.FID ={containerModel.Id} ";
                }
                // Unlike the other exports, InsideNO is optional here; it is turned into the same
                // list form and bound as @InsideNOs against sc.FInsideNO.
                if (!string.IsNullOrEmpty(containerModel.InsideNO))
                {
                    insideNo = containerModel.InsideNO;
                    if (containerModel.InsideNO.Substring(0, 1) == ",")
                    {
                        insideNo = insideNo.Substring(1);
                    }
                    containerModel.InsideNO = "(" + insideNo + ")";
                    containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                   
                    condition += $" and sc.FInsideNO in @InsideNOs ";
                }
                
                // At least one filter has to be present; with no waybills, marks, container Id or
                // InsideNO, the export is refused rather than reading every waybill.
                if (condition == " 1=1 ")
                {
                    throw new Exception("请选择要导出单");
                }

                // Each row here is one waybill, not a grouped line. Customer, fee and
                // delivery-number columns come from left joins, so missing related rows give nulls
                // instead of dropping the waybill.
                List<ContainerSendWayBillModel> lstData = new List<ContainerSendWayBillModel>();
                using (var conn = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //订单主表
                    string sqlSendWayBill = $@" select sw.FID Id,sw.FNUMBER Number,sw.FMARKS Marks,sw.FConsignees ShipToContact,sw.FTEL ShipToTel,sw.FADDRESS ShipAddress,sc.FLoadingDate as LoadingDate
                        ,sc.FInsideNO InsideNO,bc.FNUMBER CustomerName,bc.FCONSIGNEES CustomerContact,bc.FTEL CustomerTel,bc.FADDRESS CustomerAddress
                        ,sw.FQTY QTY,fee.FACTUALPAYMENT TotalAmount,scw.FDELIVERYNO DeliveryNo,sc.FID ContainerId,bc.FCorporateName AS CorporateName,ma.Remarks,CONVERT(varchar(10), scw.FExportDoDate, 103) AS ExportDoDate

                        from T_SAL_WayBill sw
                        left join T_SAL_WayBill_FEE fee on fee.FWAYBILLID=sw.FID
                         left join T_SAL_Container_W scw on sw.FID= scw.FWAYBILLID                    
                        left join T_SAL_Container sc on scw.FContainerId=sc.FId 
                          OUTER APPLY (
                                SELECT TOP 1 *
                                FROM V_BD_ShippingMarks ma
                                WHERE sw.FMARKS = ma.Number
                                ORDER BY ma.[Id] --只匹配其中一条，当多条唛头匹配上时按照Id在前的优先匹配 可以指定排序规则
                            ) ma
                        left join T_BD_Customer bc on sw.FCustomerId=bc.FID
                      
                        where  {condition}  order by sc.FInsideNO,sw.FCustomerId,sw.FMarks";
                    //设置查询面单导出的数据
                    lstData = conn.Query<ContainerSendWayBillModel>(sqlSendWayBill, new { InsideNO = containerModel.InsideNO, Ids = ids, Marks = containerModel.Marks?.TrimEnd(',').Split(','), InsideNOs = insideNo.Split(',') }).ToList();

                    // IndexOf gives -1 for Numbers not in the caller's list, so those rows sort
                    // first. With order [B, A] and rows A, B, C the keys are 1, 0, -1, giving C,
                    // B, A. When numberOrder is null every key is -1 and the stable OrderBy keeps
                    // the SQL order.
                    lstData = lstData.OrderBy(x => numberOrder?.IndexOf(x.Number) ?? -1).ToList();

                    if (lstData != null && lstData.Count > 0)
                    {
                        List<string> path = new List<string>();
                        var path1 = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string encodePath = string.Format("{0}\\{1}", path1, ExportFilePath.ExportPath);
                        // This template path is fixed in code instead of coming from
                        // ExportFilePath like the other exports.
                        string sourceFilePath = string.Format("{0}\\{1}", path1, "Template\\QuasadexDeliveryList.xlsx");
                        FileHelper.DeleteSpecialDirectoryData(encodePath, 5);

                        // The workbook name uses the first row's InsideNO, trimmed, so a
                        // multi-container export is named after the container that sorts first; a
                        // null InsideNO gives "DO()".
                        var allFileName= "DO("+lstData[0]?.InsideNO?.Trim()+")";

                        // Unlike the other exports, this one passes the folder and base name
                        // separately and returns whatever value ExcelHeper.ExportSendList_Quasadex
                        // produces.
                        fileUrl = ExcelHeper.ExportSendList_Quasadex(userSession, sourceFilePath, encodePath, allFileName, lstData);



                    }
                    else
                    {
                        // No matching waybills ends the export with this error.
                        throw new Exception("未找到运单派送单信息！");
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    throw ex;
                }
            }

            return fileUrl;
        }



        /// <summary>
        /// 生成派送单号
        /// </summary>
        /// <param name="currentDate"></param>
        /// <param name="WaybillIds"></param>
        /// <param name="ContainerId"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static string GenerateDeliveryNumber(DateTime currentDate, string WaybillIds, long ContainerId, UserSession userSession = null)
        {
            // 格式yyyyMM
            var monthStr = currentDate.ToString("yyyyMM");

            // 1 is the serial used when the month has no tracker row yet; otherwise it is replaced
            // by the stored value plus one.
            int nextSerial = 1;

            // The prefix is "GDO-" by default and switches to "DO-" only for one specific
            // LoginCompany value.
            var prefix = "GDO-";
            if (userSession != null && userSession.LoginCompany == "东马") {
                prefix = "DO-";
            }



            using (var dapper = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {

                // The connection is opened explicitly because the transaction below needs an open
                // connection.
                dapper.Open();
                // The read, the counter write and the waybill update share this transaction, so
                // the delivery number is only stored if every step succeeds; disposing without
                // Commit rolls them all back.
                using (var trans = dapper.BeginTransaction())
                {
                    // 1. 先查最后一个
                    var lastVal = dapper.QueryFirstOrDefault<SerialNumberTracker>(@"SELECT FYearMonth YearMonth,FLastNumber LastNumber,FLastUpdateTime LastUpdateTime
                        FROM T_BD_SERIALNUMBERTRACKER WITH (UPDLOCK) WHERE FYearMonth = @YearMonth", new { YearMonth = monthStr }, transaction: trans);

                    // 2. 生成下一个
                    if (lastVal != null)
                    {
                        // LastNumber goes through the ToInt extension before the increment, and
                        // the incremented value is written back in the same transaction that holds
                        // the UPDLOCK.
                        nextSerial = ((lastVal.LastNumber).ToInt()) + 1;
                        dapper.Execute(@"UPDATE T_BD_SERIALNUMBERTRACKER SET FLastNumber = @NewNumber, FLastUpdateTime = GETDATE() WHERE FYearMonth = @YearMonth", new { NewNumber = nextSerial, YearMonth = monthStr }, transaction: trans);
                    }
                    else
                    {
                        // The first number of a month inserts a tracker row with LastNumber 1, so
                        // the next call that month gets 2.
                        dapper.Execute(@"INSERT INTO T_BD_SERIALNUMBERTRACKER (FYearMonth, FLastNumber, FLastUpdateTime) VALUES (@YearMonth, @NewNumber, GETDATE())", new { YearMonth = monthStr, NewNumber = nextSerial }, transaction: trans);

                    }


                    // The counter is keyed by currentDate's yyyyMM, so numbering restarts each
                    // month. Serial 7 gives "GDO-" plus yyMM plus "-007", and serials above 999
                    // print all their digits.
                    prefix += string.Format("{0:yyMM}-{1:D3}", currentDate, nextSerial);
                    logger.Info($"生成DO号码：{prefix}，运单ID：{WaybillIds}");

                    DateTime exportDoDate = DateTime.Now; // 新增一个变量
                    // Blank WaybillIds still uses up a serial and returns a number, but stamps no
                    // rows.
                    if (!string.IsNullOrWhiteSpace(WaybillIds))
                    {
                        // The ids are split on commas, trimmed, and stripped of empty entries, so
                        // "5, 6,,7" becomes three values bound as an IN list.
                        var waybillIdList = WaybillIds.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
                        // 加上集装箱条件
                        string updateSql = $@"update  T_SAL_Container_W set FDELIVERYNO=@DeliveryNo,FExportDoDate = @ExportDoDate where FWAYBILLID in @WaybillIdList and FCONTAINERID=@ContainerId;";
                        // Only rows for this container are updated, so the same waybill in another
                        // container keeps its own delivery number.
                        var result = dapper.Execute(updateSql, new { DeliveryNo = prefix, ContainerId, ExportDoDate = exportDoDate, WaybillIdList = waybillIdList }, transaction: trans);

                    }

                    // 4. 提交
                    trans.Commit();

                }
            }
            // The full delivery number is returned, the same value written to FDELIVERYNO.
            return prefix;
        }

        /// <summary>
        /// Stamps the current time as the export date on the given waybills in one container
        /// without taking a new serial, and returns that date as text.
        /// </summary>
        public static string UpdateExportDoDate(string WaybillIds, long ContainerId, UserSession userSession = null)
        {
            // This stays empty only if formatting never runs; otherwise it holds the formatted
            // current date whether or not any rows were updated.
            var exportDate = "";
            using (var dapper = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {

                dapper.Open();
                using (var trans = dapper.BeginTransaction())
                {

                    DateTime exportDoDate = DateTime.Now; // 新增一个变量
                    // The returned date uses the "dd/M/yyyy" format, e.g. 05/3/2024. This differs
                    // from the style-103 dd/mm/yyyy that the Quasadex query reads back.
                    exportDate = exportDoDate.ToString("dd/M/yyyy");
                    // As in GenerateDeliveryNumber, blank input skips the update, but the
                    // formatted date is still returned.
                    if (!string.IsNullOrWhiteSpace(WaybillIds))
                    {
                        // Ids are parsed the same way as in GenerateDeliveryNumber, and only rows
                        // of the given container are touched.
                        var waybillIdList = WaybillIds.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
                        // 加上集装箱条件
                        string updateSql = $@"update  T_SAL_Container_W set FExportDoDate = @ExportDoDate where FWAYBILLID in @WaybillIdList and FCONTAINERID=@ContainerId;";
                        var result = dapper.Execute(updateSql, new { ContainerId, ExportDoDate = exportDoDate, WaybillIdList = waybillIdList }, transaction: trans);

                    }

                    // 4. 提交
                    trans.Commit();

                }
            }
            // The returned text is the formatted date only; FDELIVERYNO is left unchanged.
            return exportDate;
        }
    }
}
