/*
 * Builds delivery-list Excel exports for one container from waybill and receivable data. Two
 * static methods check the container model and build a WHERE clause from selected waybill ids, or
 * else marks, plus inside container numbers. They query waybill rows with Dapper, then run a
 * second query per row to load its detail lines with goods, quantities and receivable amounts.
 * Those lines are folded back onto each row, a template is picked from the login company and port
 * name, old exports are purged, and an ExcelHeper writer fills the template. The first method
 * groups rows by mark and address, the second keeps one row per waybill entry, and both return
 * only the generated file name.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Dapper;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.Linq;


namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 容器数据访问层助手类
    /// </summary>
    public partial class ContainerDALHelper
    {



        /// <summary>
        /// 导出派送单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportSendListToMarks_YC(UserSession userSession, ContainerModel containerModel)
        {
            // Returns only the generated file name, not its directory; the workbook itself is
            // written under the configured export path by the selected ExcelHeper writer.
            string outFileName = "";

            //获取运单信息
            try
            {
                // The null-conditional makes a null model and an Id of 0 take the same exception
                // path, so no NullReferenceException is raised before the message.
                if (containerModel?.Id == null || containerModel?.Id == 0)
                {
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }

                // 获取查询参数
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                {
                    // Whitespace-only values are rejected here, so the IsNullOrEmpty check on
                    // InsideNO further down always passes and the inside-number filter is always
                    // appended.
                    throw new Exception("查询内部柜号不能为空！");
                }

                // The " 1=1 " seed lets every later condition be appended with a leading "and"
                // without tracking whether it is the first; its trailing space separates it from
                // "and".
                string sWhere = " 1=1 ";//where条件定义
                string sFileName = "";
                string marks = null;
                // These lists start empty so they can always be bound as parameters, even when
                // their filter is not added to the WHERE clause.
                List<string> insideNoList = new List<string>();
                List<long?> ids = new List<long?>();

                //如果运单ID不为空，则只获取运单ID数据
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    // Dapper expands a list bound to "in @Ids" into one parameter per element.
                    // Selected waybills take priority, so marks are ignored whenever any waybills
                    // are passed.
                    sWhere += $"and t1.Id in @Ids";
                    ids = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                    if (ids.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                else if (!string.IsNullOrEmpty(containerModel.Marks))
                {
                    // Only trailing commas are removed, e.g. "M1,M2," becomes "M1,M2". The value
                    // is split on commas and bound as a list, so each mark is matched on its own.
                    marks = containerModel.Marks.TrimEnd(',');
                    // Reached only when no waybills were passed; with neither waybills nor marks,
                    // only the inside-number filter narrows the query.
                    sWhere += "and t1.Marks in @Marks ";
                }

                if (!string.IsNullOrEmpty(containerModel.InsideNO))//内部柜号
                {
                    sFileName = containerModel.InsideNO;//直接赋值
                    // Only one leading comma is stripped, e.g. ",C1,C2" becomes "C1,C2";
                    // Substring(0, 1) cannot fail here because InsideNO was checked to be
                    // non-blank.
                    if (containerModel.InsideNO.Substring(0, 1) == ",")
                    {
                        sFileName = sFileName.Substring(1);
                    }

                    //格式化字符
                    containerModel.InsideNO = "(" + sFileName + ")";
                    // Wraps the list in brackets and quotes each entry, e.g. "C1,C2" becomes
                    // "('C1','C2')", and stores that back on the model; the query's filter uses
                    // the list bound as @InsideNos.
                    containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");

                    // Entries are not trimmed, so any spaces around commas stay part of each value
                    // matched against t3.InsideNO.
                    insideNoList = sFileName.Split(',').ToList();
                    sWhere += " and t3.InsideNO in @InsideNos   ";
                }


                List<ContainerSendWayBillModel> oReturn = new List<ContainerSendWayBillModel>();
                // Dapper opens the closed connection for each query it runs; the using block
                // disposes it after the detail queries and the export.
                using (SqlConnection oConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Waybills are grouped by address, phone, postcode, consignee, customer name,
                    // mark, customer id and company, so several waybills for the same receiver
                    // become one row with summed QTY and the highest Id. Container fields come
                    // from MAX over the joined containers, and rows are ordered by mark.
                    string sSql = $@" select Max(t1.Id) as Id,t1.CustomerId, t1.Address as ShipAddress,Tel as ShipToTel,t1.Postcode,Consignees as ShipToContact,
                        t1.CustomerName,t1.Marks,sum(t1.QTY) as QTY ,max(t3.InsideNO) as InsideNO,t1.CompanyId,max(t3.EndPortName) PortName
                        ,max(t3.LoadingDate) LoadingDate,max(t3.ShippingMethodName) ShippingMethodName
                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                        where  {sWhere}  group by t1.Address,Tel,t1.Postcode,Consignees,t1.CustomerName,t1.Marks,t1.CustomerId,t1.CompanyId
                             order by t1.Marks";

                    // Splits the bracketed string on commas, drops empty pieces, trims each piece
                    // and joins them again, e.g. "('C1',' C2')" becomes "('C1','C2')"; the result
                    // is bound as @InsideNO.
                    string inStr = containerModel.InsideNO ?? string.Empty;
                    string[] parts = inStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < parts.Length; i++) parts[i] = parts[i].Trim();
                    containerModel.InsideNO = String.Join(",", parts);

                    // Marks are bound as an array from splitting on commas, or as null when no
                    // mark filter was added.
                    oReturn = oConnection.Query<ContainerSendWayBillModel>(sSql, new { InsideNO = containerModel.InsideNO, Ids = ids, Marks = marks?.Split(','), InsideNos = insideNoList }).ToList();

                    // An empty result goes to the else branch, which throws, so no file name is
                    // produced for a container with no delivery data.
                    if (oReturn != null && oReturn.Count > 0)
                    {
                        PeersInfoModel peers = new PeersInfoModel();


                        // For every login company except "jalvera" the peer lookup is narrowed to
                        // entries whose remark is the default-address text; for "jalvera" no
                        // remark filter is set.
                        if (userSession.LoginCompany != "jalvera")
                        {
                            peers.Remarks = "默认地址";
                        }
                        List<PeersInfoModel> peersName = CommonDALHelper.QueryPeersInfo(peers);

                        //批量添加物品信息
                        for (int i = 0; i < oReturn.Count; i++)
                        {
                            // Loads one line per waybill and container entry. The d subquery sums
                            // quantity, volume and weight per waybill and container. The r
                            // subquery sums receivables per waybill: cash_amount covers pay types
                            // that are null or not 2, transfer_amount covers type 2, and the
                            // currency comes from lines whose expense type number is 'YDYF'.
                            // COALESCE gives '' and 0 for waybills without receivables, and the Id
                            // filter is added only when waybills were selected.
                            sSql = $@"SELECT 
                                                    b.InsideNO,
                                                    a.FGoodsName AS GoodsName,
                                                    a.FPsRemarks AS PsRemarks,
                                                    a.FID AS Id,
                                                    a.FNUMBER AS Number,
                                                    a.FMARKS AS Marks,
                                                    a.FADDRESS AS Address,
                                                    a.FTEL AS Tel,
                                                    a.FPostcode AS Postcode,
                                                    a.FConsignees AS Consignees,
                                                    a.FREMARKS AS Remarks,
                                                    d.QTY,d.Weight,d.Volume,
                                                    e.FNAME AS CustNumer,
                                                    COALESCE(r.CurrencyNumber, '') AS CurrencyName,
                                                    COALESCE(r.total_amount, 0) AS TotalAmount,
                                                    COALESCE(r.cash_amount, 0) AS PayCharge,       --到付
                                                    COALESCE(r.transfer_amount, 0) AS ExtrasAmount --预付
                                                FROM T_SAL_WayBill a
                                                left join V_SAL_ContrainerEntry b on b.BillId=a.FID
                                                LEFT JOIN (
                                                    SELECT 
                                                        FWAYBILLID,
                                                        SUM(FQTY) AS QTY,
                                                         SUM(FVolume) AS Volume,
                                                         SUM(FWeight) AS Weight,
                                                        FCONTAINERId
                                                    FROM T_SAL_CONTAINER_W 
                                                    GROUP BY FWAYBILLID,FCONTAINERId  -- 移除多余分组字段
                                                ) d ON d.FWAYBILLID = a.FID and d.FCONTAINERId=b.ContainerId
                                                LEFT JOIN T_BD_CUSTOMER e ON e.fid = a.FCustomerId
                                                LEFT JOIN T_BD_CURRENCY f ON e.FCURRENCYID = f.FID
                                                LEFT JOIN (
                                                    SELECT 
                                                        ar.FWAYBILLID,
                                                        SUM(ar.FAMOUNT) AS total_amount,
                                                        SUM(CASE WHEN ISNULL(ar.FPAYTYPE, 1) <> 2 THEN ar.FAMOUNT ELSE 0 END) AS cash_amount,
                                                        SUM(CASE WHEN ar.FPAYTYPE = 2 THEN ar.FAMOUNT ELSE 0 END) AS  transfer_amount,
                                                        MAX(CASE WHEN sup.FNUMBER = 'YDYF' THEN curr.FNUMBER END) AS CurrencyNumber
                                                    FROM T_AR_RECEIVABLE ar
                                                    LEFT JOIN T_BD_SUPPORTINFO sup ON sup.FID = ar.FEXPENSETYPEID
                                                    LEFT JOIN T_BD_CURRENCY curr ON curr.FID = ar.FCURRENCYID
                                                    GROUP BY ar.FWAYBILLID
                                                ) r ON r.FWAYBILLID = a.FID
                                            where b.InsideNO in @InsideNos and a.FMarks=@Marks and a.FAddress=@Address " + (ids.Count > 0 ? " and a.FID in @Ids " : "");
                            // Each grouped row is matched back to its waybills by mark and
                            // address, restricted to the selected inside numbers and, when
                            // waybills were passed, to those waybills. Any matching waybill
                            // therefore contributes its goods and charges lines here.
                            oReturn[i].WayBillCollection = oConnection.Query<WayBillModel>(sSql, new { Marks = oReturn[i].Marks, Ids = ids, Address = oReturn[i].ShipAddress, InsideNos = insideNoList }).ToList();


                            // Rows with no detail lines keep the values from the grouped query,
                            // including its own InsideNO.
                            if (oReturn[i].WayBillCollection.Count > 0)
                            {
                                var PsRemarks = "";
                                var GoodsName = "";
                                for (int j = 0; j < oReturn[i].WayBillCollection.Count; j++)
                                {
                                    // Remarks are joined with no separator, while goods names get
                                    // a trailing comma each; null values add nothing, so names
                                    // "Shoes" and "Bags" build "Shoes,Bags,".
                                    PsRemarks += oReturn[i].WayBillCollection[j].PsRemarks;
                                    GoodsName += oReturn[i].WayBillCollection[j].GoodsName + ",";
                                }
                                oReturn[i].PsRemarks = PsRemarks;

                                // Every row gets the whole cleaned inside-number list, e.g.
                                // "C1,C2", rather than the single container its waybills came
                                // from.
                                oReturn[i].InsideNO = sFileName;
                                // Drops the final comma, turning "Shoes,Bags," into "Shoes,Bags";
                                // the string always has at least one comma because Count is above
                                // zero.
                                oReturn[i].GoodsName = GoodsName.Substring(0, GoodsName.Length - 1);
                                // Currency is taken from the first detail line only; later lines
                                // with a different currency are not reflected.
                                oReturn[i].CurrencyName = oReturn[i].WayBillCollection[0].CurrencyName;
                                // Keeps the first line for each non-null consignee and drops lines
                                // whose consignee is null, since FindIndex never matches them and
                                // returns -1. Consignees [A, null, A, B] keep indices 0 and 3.
                                List<WayBillModel> filteredList = oReturn[i].WayBillCollection
                                                            .Where((x, index) =>
                                                                oReturn[i].WayBillCollection.FindIndex(z => z.Consignees == x.Consignees && z.Consignees != null) == index)
                                                            .ToList();
                                if (filteredList.Count > 0)
                                {
                                    for (int k = 0; k < filteredList.Count; k++)
                                    {
                                        // The grouped address wins when present. When it is blank,
                                        // the first distinct-consignee line fills address, contact
                                        // and phone; later lines are tried only if that address is
                                        // still blank.
                                        if (oReturn[i].ShipAddress == null || string.IsNullOrWhiteSpace(oReturn[i].ShipAddress))
                                        {
                                            oReturn[i].ShipAddress = filteredList[k].Address;
                                            oReturn[i].ShipToContact = filteredList[k].Consignees;
                                            oReturn[i].ShipToTel = filteredList[k].Tel;
                                        }
                                    }
                                }
                            }
                        }

                        //获取派送单模板
                        string sBaseDirectory = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        // Both the export directory and the default template sit under the
                        // configured base directory, joined with backslashes.
                        string sDirectory = $"{sBaseDirectory}\\{ExportFilePath.ExportPath}";

                        string sSendListTemplate = $"{sBaseDirectory}\\{ExportFilePath.SendListTemplate}";


                        // For "syterex" the first row's port name picks the template: a name
                        // containing 泰国 selects the TH template, anything else, including null,
                        // selects ML. The first row is the lowest mark because of the query's
                        // ordering.
                        if (userSession.LoginCompany == "syterex")
                        {
                            if (oReturn[0].PortName?.Contains("泰国") == true)
                            {
                                sSendListTemplate = $"{sBaseDirectory}\\{ExportFilePath.SendListTemplate_GALDEVEL_TH}";
                            }
                            else
                            {
                                sSendListTemplate = $"{sBaseDirectory}\\{ExportFilePath.SendListTemplate_GALDEVEL_ML}";
                            }
                        }

                        //删除历史数据文件
                        FileHelper.DeleteSpecialDirectoryData(sDirectory, 5);

                        //写入文件名
                        var sMarks = "";
                        // The mark in the file name comes from the first row only, cleaned by
                        // RemoveSpecialCharacter with "-" as its second argument.
                        if (!string.IsNullOrWhiteSpace(oReturn[0].Marks))
                        {
                            sMarks = ExcelHeper.RemoveSpecialCharacter(oReturn[0].Marks, "-");
                        }
                        // A non-null waybill collection, even an empty one, gives "<inside
                        // numbers>_<mark>.xlsx"; otherwise the row count is put before the mark,
                        // e.g. 3 rows and mark M1 give "<inside numbers>_3M1.xlsx".
                        if (containerModel.WayBillCollection != null)
                        {
                            outFileName = ExcelHeper.RemoveSpecialCharacter(sFileName, "-") + "_" + $"{sMarks}.xlsx";
                        }
                        else outFileName = ExcelHeper.RemoveSpecialCharacter(sFileName, "-") + "_" + $"{oReturn.Count.ToString()+sMarks}.xlsx";

                        string sReturn = "";

                        //写入数据
                        if (userSession.LoginCompany == "syterex")
                        {
                            // The writer choice mirrors the template choice above, so the TH
                            // template is always filled by the Thailand writer and ML by the Malay
                            // writer.
                            if (oReturn[0].PortName?.Contains("泰国") == true)
                                sReturn = ExcelHeper.ExportSendList_GALDEVEL_Thailand(userSession, sSendListTemplate, $"{sDirectory}\\{outFileName}", oReturn);
                            else
                                sReturn = ExcelHeper.ExportSendList_GALDEVEL_Malay(userSession, sSendListTemplate, $"{sDirectory}\\{outFileName}", oReturn);
                        }
                        else
                        {
                            // Every company other than "syterex" uses the default template and the
                            // YC writer.
                            sReturn = ExcelHeper.ExportSendList_YC(userSession, sSendListTemplate, $"{sDirectory}\\{outFileName}", oReturn);
                        }
                    }
                    else
                    {
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }

            }
            catch (Exception e)
            {
                throw e;
            }


            return outFileName;
        }




        /// <summary>
        /// 导出派送单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportSendListToMarks_GALDEVEL(UserSession userSession, ContainerModel containerModel)
        {
            // Follows the same steps as ExportSendListToMarks_YC but keeps one row per waybill
            // entry and writes only for "syterex" and "ralvevan". It returns the file name, not
            // its directory.
            string outFileName = "";

            //获取运单信息
            try
            {
                // A null model and an Id of 0 are both rejected, as in the grouped export.
                if (containerModel?.Id == null || containerModel?.Id == 0)
                {
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }

                // 获取查询参数
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                {
                    throw new Exception("查询内部柜号不能为空！");
                }

                string sWhere = " 1=1 ";//where条件定义
                string marks = null;
                List<long?> ids = new List<long?>();

                //如果运单ID不为空，则只获取运单ID数据
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    // Selected waybills take priority over marks; Dapper expands the list into one
                    // parameter per id.
                    sWhere += $"and t1.Id in @Ids";
                    ids = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                    if (ids.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                else if (!string.IsNullOrEmpty(containerModel.Marks))
                {
                    // Trailing commas are trimmed, and the rest is split on commas and bound as a list.
                    marks = containerModel.Marks.TrimEnd(',');
                    sWhere += "and t1.Marks in @Marks ";
                }

                List<string> strList = new List<string>();
                string sFileName = "";
                if (!string.IsNullOrEmpty(containerModel.InsideNO))//内部柜号
                {

                    // One leading comma is stripped and written back to the model, so the caller's
                    // InsideNO changes.
                    if (containerModel.InsideNO.Substring(0, 1) == ",")
                    {
                        containerModel.InsideNO = containerModel.InsideNO.Substring(1);
                    }
                    //格式化字符
                    strList = containerModel.InsideNO.Split(',').ToList();
                    strList = strList.Select(e => e.Trim()).ToList();

                    // The trimmed list is joined again for the file name and the row InsideNO,
                    // e.g. "C1,C2".
                    sFileName = string.Join(",", strList);


                    // Here @InsideNO is bound to the trimmed list, not to a formatted string.
                    sWhere += $" and t3.InsideNO in @InsideNO  ";
                }


                List<ContainerSendWayBillModel> oReturn = new List<ContainerSendWayBillModel>();
                using (SqlConnection oConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // No grouping, so each waybill and container entry that matches gives one row,
                    // ordered by waybill number; a waybill in two selected containers appears
                    // twice.
                    string sSql = $@" select t1.Id as Id,t1.CustomerId, t1.Address as ShipAddress,Tel as ShipToTel,t1.Postcode,Consignees as ShipToContact,t1.Number,
                        t1.CustomerName,t1.Marks,t1.QTY as QTY ,t3.InsideNO as InsideNO,t1.CompanyId,t3.EndPortName PortName
                        ,t3.LoadingDate LoadingDate,t3.ShippingMethodName ShippingMethodName
                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                        where  {sWhere}  order by t1.Number ASC";


                    oReturn = oConnection.Query<ContainerSendWayBillModel>(sSql, new { InsideNO = strList, Ids = ids, Marks = marks?.Split(',') }).ToList();

                    if (oReturn != null && oReturn.Count > 0)
                    {
                        PeersInfoModel peers = new PeersInfoModel();


                        if (userSession.LoginCompany != "jalvera")
                        {
                            peers.Remarks = "默认地址";
                        }
                        List<PeersInfoModel> peersName = CommonDALHelper.QueryPeersInfo(peers);

                        //批量添加物品信息
                        for (int i = 0; i < oReturn.Count; i++)
                        {
                            sSql = $@"SELECT 
                                                    b.InsideNO,
                                                    a.FGoodsName AS GoodsName,
                                                    a.FPsRemarks AS PsRemarks,
                                                    a.FID AS Id,
                                                    a.FNUMBER AS Number,
                                                    a.FMARKS AS Marks,
                                                    a.FADDRESS AS Address,
                                                    a.FTEL AS Tel,
                                                    a.FPostcode AS Postcode,
                                                    a.FConsignees AS Consignees,
                                                    a.FREMARKS AS Remarks,
                                                    d.QTY,d.Weight,d.Volume,
                                                    e.FNAME AS CustNumer,
                                                    COALESCE(r.CurrencyNumber, '') AS CurrencyName,
                                                    COALESCE(r.total_amount, 0) AS TotalAmount,
                                                    COALESCE(r.cash_amount, 0) AS PayCharge,       --到付
                                                    COALESCE(r.transfer_amount, 0) AS ExtrasAmount --预付
                                                FROM T_SAL_WayBill a
                                                left join V_SAL_ContrainerEntry b on b.BillId=a.FID
                                                LEFT JOIN (
                                                    SELECT 
                                                        FWAYBILLID,
                                                        SUM(FQTY) AS QTY,
                                                         SUM(FVolume) AS Volume,
                                                         SUM(FWeight) AS Weight,
                                                        FCONTAINERId
                                                    FROM T_SAL_CONTAINER_W 
                                                    GROUP BY FWAYBILLID,FCONTAINERId  -- 移除多余分组字段
                                                ) d ON d.FWAYBILLID = a.FID and d.FCONTAINERId=b.ContainerId
                                                LEFT JOIN T_BD_CUSTOMER e ON e.fid = a.FCustomerId
                                                LEFT JOIN T_BD_CURRENCY f ON e.FCURRENCYID = f.FID
                                                LEFT JOIN (
                                                    SELECT 
                                                        ar.FWAYBILLID,
                                                        SUM(ar.FAMOUNT) AS total_amount,
                                                        SUM(CASE WHEN ISNULL(ar.FPAYTYPE, 1) <> 2 THEN ar.FAMOUNT ELSE 0 END) AS cash_amount,
                                                        SUM(CASE WHEN ar.FPAYTYPE = 2 THEN ar.FAMOUNT ELSE 0 END) AS  transfer_amount,
                                                        MAX(CASE WHEN sup.FNUMBER = 'YDYF' THEN curr.FNUMBER END) AS CurrencyNumber
                                                    FROM T_AR_RECEIVABLE ar
                                                    LEFT JOIN T_BD_SUPPORTINFO sup ON sup.FID = ar.FEXPENSETYPEID
                                                    LEFT JOIN T_BD_CURRENCY curr ON curr.FID = ar.FCURRENCYID
                                                    GROUP BY ar.FWAYBILLID
                                                ) r ON r.FWAYBILLID = a.FID
                                            where b.InsideNO in @InsideNos   and a.FId = @Id ";
                            // Each row loads detail lines for its own waybill id only, restricted
                            // to the selected inside numbers, so one waybill's goods and charges
                            // never merge with another's.
                            oReturn[i].WayBillCollection = oConnection.Query<WayBillModel>(sSql, new { InsideNos = strList, Id = oReturn[i].Id }).ToList();


                            if (oReturn[i].WayBillCollection.Count > 0)
                            {
                                var PsRemarks = "";
                                var GoodsName = "";
                                for (int j = 0; j < oReturn[i].WayBillCollection.Count; j++)
                                {
                                    PsRemarks += oReturn[i].WayBillCollection[j].PsRemarks;
                                    GoodsName += oReturn[i].WayBillCollection[j].GoodsName + ",";
                                }
                                oReturn[i].PsRemarks = PsRemarks;

                                // Every row gets the full trimmed inside-number list rather than
                                // the container of its own entry.
                                oReturn[i].InsideNO = sFileName;
                                oReturn[i].GoodsName = GoodsName.Substring(0, GoodsName.Length - 1);
                                oReturn[i].CurrencyName = oReturn[i].WayBillCollection[0].CurrencyName;
                                // Keeps the first line per non-null consignee; lines with a null
                                // consignee never match FindIndex and are dropped.
                                List<WayBillModel> filteredList = oReturn[i].WayBillCollection
                                                            .Where((x, index) =>
                                                                oReturn[i].WayBillCollection.FindIndex(z => z.Consignees == x.Consignees && z.Consignees != null) == index)
                                                            .ToList();
                                if (filteredList.Count > 0)
                                {
                                    for (int k = 0; k < filteredList.Count; k++)
                                    {
                                        // Contact data from the detail lines is used only when the
                                        // row's own address is blank.
                                        if (oReturn[i].ShipAddress == null || string.IsNullOrWhiteSpace(oReturn[i].ShipAddress))
                                        {
                                            oReturn[i].ShipAddress = filteredList[k].Address;
                                            oReturn[i].ShipToContact = filteredList[k].Consignees;
                                            oReturn[i].ShipToTel = filteredList[k].Tel;
                                        }
                                    }
                                }
                            }
                        }

                        //获取派送单模板
                        string sBaseDirectory = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string sDirectory = $"{sBaseDirectory}\\{ExportFilePath.ExportPath}";

                        string sSendListTemplate = $"{sBaseDirectory}\\{ExportFilePath.SendListTemplate}";


                        // "syterex" chooses the TH or ML template from the first row's port name,
                        // which here belongs to the lowest waybill number.
                        if (userSession.LoginCompany == "syterex")
                        {
                            if (oReturn[0].PortName?.Contains("泰国") == true)
                            {
                                sSendListTemplate = $"{sBaseDirectory}\\{ExportFilePath.SendListTemplate_GALDEVEL_TH}";
                            }
                            else
                            {
                                sSendListTemplate = $"{sBaseDirectory}\\{ExportFilePath.SendListTemplate_GALDEVEL_ML}";
                            }
                        }
                        else if (userSession.LoginCompany == "ralvevan")
                        {
                            // This logs the default template path before it is replaced for
                            // "ralvevan".
                            logger.Info($"亚泽打印==={sSendListTemplate}");
                            // "ralvevan" always uses the YZ Thai template, whatever the port name.
                            sSendListTemplate = $"{sBaseDirectory}\\{ExportFilePath.SendListTemplate_YZ_TH}";
                        }

                        logger.Info($"sSendListTemplate==={sSendListTemplate}");



                        //删除历史数据文件
                        FileHelper.DeleteSpecialDirectoryData(sDirectory, 5);

                        //写入文件名
                        var sMarks = "";
                        if (!string.IsNullOrWhiteSpace(oReturn[0].Marks))
                        {
                            sMarks = ExcelHeper.RemoveSpecialCharacter(oReturn[0].Marks, "-");
                        }
                        // A non-null waybill collection, even an empty one, drops the row-count
                        // prefix from the name; otherwise the count comes before the first row's
                        // cleaned mark.
                        if (containerModel.WayBillCollection != null)
                        {
                            outFileName = ExcelHeper.RemoveSpecialCharacter(sFileName, "-") + "_" + $"{sMarks}.xlsx";
                        }
                        else outFileName = ExcelHeper.RemoveSpecialCharacter(sFileName, "-") + "_" + $"{oReturn.Count.ToString() + sMarks}.xlsx";

                        string sReturn = "";

                        //写入数据
                        logger.Info($"userSession.LoginCompany==={userSession.LoginCompany}");
                        if (userSession.LoginCompany == "syterex")
                        {
                            if (oReturn[0].PortName?.Contains("泰国") == true)
                                sReturn = ExcelHeper.ExportSendList_GALDEVEL_Thailand(userSession, sSendListTemplate, $"{sDirectory}\\{outFileName}", oReturn);
                            else
                                sReturn = ExcelHeper.ExportSendList_GALDEVEL_Malay(userSession, sSendListTemplate, $"{sDirectory}\\{outFileName}", oReturn);
                        }
                        else if (userSession.LoginCompany == "ralvevan")
                        {
                            logger.Info($"亚泽打印==={sSendListTemplate}");

                            // "ralvevan" fills its YZ template with the Thailand writer.
                            sReturn = ExcelHeper.ExportSendList_GALDEVEL_Thailand(userSession, sSendListTemplate, $"{sDirectory}\\{outFileName}", oReturn);
                        }
                        else throw new Exception("当前公司没有此派送单模板！");
                    }
                    else
                    {
                        // Raised when no waybill rows match the filters, before any template is
                        // chosen or any files are purged.
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }


            }
            catch (Exception e)
            {
                throw e;
            }


            return outFileName;
        }
    }
}
