/*
 * Builds delivery-list Excel exports for a selected container and returns the generated file name.
 * Both methods check the container model, build a WHERE clause from the selected waybill ids (or,
 * failing that, the marks) plus the container's inside numbers, and run a grouped Dapper query.
 * For each grouped row they run a second query to attach detail rows, then pass the list to an
 * ExcelHeper export together with a template path and an output path. The ZY method groups by mark
 * and destination, merges waybill details and fills in missing company data. The WQ method accepts
 * only one container, groups by customer and attaches package dimensions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using Dapper;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 派送导出唛头出货清单派送单
        /// </summary>
        public static string ExportSendListToMarks_ZY(UserSession userSession, ContainerModel containerModel)
        {
            // Stays empty until the export has run; only the built name is returned, because every
            // failure is rethrown.
            string fileName = "";
            try
            {
                //柜号验证
                if (containerModel == null || containerModel.Id == 0)
                {
                    // Id 0 counts as no container chosen; the null test comes first so the Id read
                    // cannot fault on a null model.
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }
                // A whitespace-only inside number is rejected here, so the later parsing always
                // has some text to work on.
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                {
                    throw new Exception("查询内部柜号不能为空！");
                }
                //多个柜型查询
                string strWhere = " 1=1 ";
                // Holds the inside number with one leading comma removed; it is later used for the
                // file name and stamped on every group.
                string InsideNO = "";
                // Stays empty when no waybills were picked; the detail query adds its Id filter
                // only when this list has entries.
                List<long?> ids = new List<long?>();
                // Picked waybills take priority: when any are given, the Marks filter is not added
                // even if Marks is filled.
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    // No leading space is needed because " 1=1 " already ends with one; Dapper
                    // expands @Ids into one parameter per list entry.
                    strWhere += string.Format("and t1.Id in @Ids");
                    ids = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                    if (ids.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                else
                {
                    // With neither waybills nor marks given, only the container filter below
                    // narrows the rows.
                    if (!string.IsNullOrEmpty(containerModel.Marks))
                    {
                        // Marks is split on commas and bound as a list, so each mark in a
                        // comma-separated list is matched separately.
                        strWhere += "and t1.Marks in @Marks ";
                    }
                }
                List<string> insideList = new List<string>();
                if (!string.IsNullOrEmpty(containerModel.InsideNO))
                {
                    InsideNO = containerModel.InsideNO;
                    // Only one leading comma is dropped, e.g. ",A1,B2" becomes "A1,B2" for the
                    // file name.
                    if (containerModel.InsideNO.Substring(0, 1) == ",")
                    {
                        InsideNO = InsideNO.Substring(1);
                    }
                    // 🧩 将逗号分隔参数转换为 IN 列表（自动参数化）
                    insideList = containerModel.InsideNO
                        .TrimStart(',')
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(s => s.Trim())
                        .Where(s => !string.IsNullOrEmpty(s))
                        .ToList();
                    // If every piece was blank, e.g. ",,,", no container filter is added and the
                    // query is not limited by container.
                    if (insideList.Count > 0)
                    {
                        // The caller's model is changed here, e.g. to "('A1','B2')", and the
                        // rebuilt value is what gets bound as @InsideNO.
                        containerModel.InsideNO = "('" + string.Join("','", insideList) + "')";
                        strWhere += " and t3.InsideNO in @InsideNOs ";
                    }
                }
                var oReturn = new List<ContainerSendWayBillModel>();
                // One connection serves the grouped query and every per-group query; the using
                // block disposes it when the export is finished or fails.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Each result row is one destination within one mark: waybills sharing
                    // address, tel, postcode, contact, customer, mark, company and customer
                    // remarks are merged, QTY is summed and the dates are maxed; rows are ordered
                    // by Marks.
                    string sql = string.Format(@" select Max(t1.Id) as Id,t1.CustomerId, t1.Address as ShipAddress,Tel as ShipToTel,t1.Postcode,Consignees as ShipToContact,
                t1.CustomerName,t1.Marks,sum(t1.QTY) as QTY ,max(t3.LoadingDate) as LoadingDate,t1.CompanyId,t4.IsShow
                ,t4.CompanyName,t4.CompanyLogo,t4.ShipToAddr as CompanyAddr,t4.ShipToTel as CompanyTel,max(t3.EstimatedArrivalDate) EstimatedArrivalDate,max(t5.FNumber) CustomerNumber,t1.CUSTREMARKS as CustRemarks
                ,max(t6.FPdf) Pdf
                from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId                                                     
                left join T_BD_Customer t5 on t5.FID=t1.CustomerId
                left join T_sal_waybill t6 on t6.FID=t1.Id
                where  {0}  group by t1.Address,Tel,t1.Postcode,Consignees,t1.CustomerName,t1.Marks,t1.CustomerId,t1.CompanyId
                    ,t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel,t4.IsShow,t1.CUSTREMARKS   order by t1.Marks", strWhere);

                    // Splits the rebuilt value on commas, trims each piece and joins the pieces
                    // again, so the bound @InsideNO has no spaces around its commas.
                    containerModel.InsideNO = containerModel.InsideNO ?? string.Empty;
                    string[] insideArray = containerModel.InsideNO.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < insideArray.Length; i++)
                    {
                        insideArray[i] = insideArray[i].Trim();
                    }
                    containerModel.InsideNO = string.Join(",", insideArray);

                    // Marks is bound as an empty list when null, so the parameter object always
                    // has an entry for @Marks.
                    oReturn = conn.Query<ContainerSendWayBillModel>(sql, new { InsideNO = containerModel.InsideNO, Ids = ids, Marks = containerModel.Marks == null ? new List<string>() : containerModel.Marks.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList(), InsideNOs = insideList }).ToList();
                    // A container with no matching waybills falls through to the exception in the
                    // else branch.
                    if (oReturn != null && oReturn.Count > 0)
                    {
                        //获取公司信息
                        PeersInfoModel bd = new PeersInfoModel();
                        // Peer company data is loaded once and used only as a fallback for groups
                        // that have no company name.
                        var itemP = CommonDALHelper.QueryPeersInfo(bd);
                        // Gathers the Ids of groups that still have no address after the fallback,
                        // each followed by a comma.
                        string ids2 = "";
                        // The set of "Number|ActualPayment" keys is shared by all groups with the
                        // same mark, so a waybill already listed under one destination of a mark
                        // is dropped from later groups of that mark.
                        Dictionary<string, HashSet<string>> seenByMarks = new Dictionary<string, HashSet<string>>();
                        for (int i = 0; i < oReturn.Count; i++)
                        {
                            // The detail rows bring the container's job number, and quantity,
                            // weight and volume summed per waybill and container from the
                            // container-waybill table; the currency name comes from the customer's
                            // currency.
                            sql = @"select isnull(b.JobNo,'') as JobNo,a.GoodsName, a.PsRemarks,a.Id,a.Number,a.Marks,a.Address,Tel,
                                                     a.Postcode,Consignees,a.Remarks,d.Weight,d.QTY,a.CustomerId,d.Volume,a.PortName,a.Freight,a.Tax,a.CustomerId,a.PayCharge,f.FNAME CurrencyName,a.ActualPayment,c.SerialNumber
                                                     ,a.UnitPrice,a.TotalAmount,a.SalerId,e.FNAME CustNumer
 
                                                    from V_SAL_WayBill a left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                                    left join V_SAL_Container b on c.ContainerId=b.Id 
                                                    left join (select FWAYBILLID,FContainerId,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                    from T_SAL_CONTAINER_W  group by FWAYBILLID,FContainerId) as d  on d.FWAYBILLID=a.Id AND FContainerId =c.ContainerId
                                                    left join T_BD_CUSTOMER e on e.fid=a.CustomerId
													left join T_BD_CURRENCY f on e.FCURRENCYID=f.FID
                                                     where b.InsideNO in @InsideNOs and a.Marks=@Marks and a.Address=@Address ";


                            // Rows are matched on this group's mark and address and on any
                            // selected container; the Id filter is added only when waybills were
                            // picked. Under SQL rules a null address compares as unknown, so such
                            // a group gets no rows.
                            oReturn[i].WayBillCollection = conn.Query<WayBillModel>(ids.Count > 0 ? sql + " and a.Id in @Ids " : sql, new { Marks = oReturn[i].Marks, InsideNO = containerModel.InsideNO, Address = oReturn[i].ShipAddress, InsideNOs = insideList, Ids = ids }).ToList();

                            // A null mark shares the "" key with empty marks.
                            string currentMark = oReturn[i].Marks ?? "";
                            if (!seenByMarks.TryGetValue(currentMark, out HashSet<string> seenSet))
                            {
                                seenSet = new HashSet<string>();
                                seenByMarks[currentMark] = seenSet;
                            }
                            // HashSet.Add returns false for a key it already holds, so only the
                            // first row per key is kept. Example: two rows for waybill W1 with
                            // payment 100 keep just the first one.
                            oReturn[i].WayBillCollection = oReturn[i].WayBillCollection.Where(b => seenSet.Add($"{b.Number}|{b.ActualPayment}")).ToList();


                            // Groups left with no detail rows skip the merge and keep the values
                            // from the grouped query.
                            if (oReturn[i].WayBillCollection.Count > 0)
                            {
                                string strPsRemarks = "";
                                string strJobNo = "";
                                string strGoodsName = "";
                                string strQTY = "";
                                long SalerId = 0;
                                string Weight = "0";

                                for (int k = 0; k < oReturn[i].WayBillCollection.Count; k++)
                                {
                                    // Remarks are joined with no separator.
                                    strPsRemarks += oReturn[i].WayBillCollection[k].PsRemarks;
                                    // A job number is added only if it is not already a substring
                                    // of the text built so far. JobNo is never null because of
                                    // isnull in the SQL, and Contains("") is true, so empty job
                                    // numbers add nothing. Example: "AB" then "A" gives "AB".
                                    if (!strJobNo.Contains(oReturn[i].WayBillCollection[k].JobNo))
                                    {
                                        strJobNo += oReturn[i].WayBillCollection[k].JobNo;
                                    }
                                    // Every name ends with a comma, e.g. "Shoes,Bags,", and the
                                    // last comma is cut off below; there is at least one row, so
                                    // the string is never empty.
                                    strGoodsName += (oReturn[i].WayBillCollection[k].GoodsName) + ",";
                                    // The saler of the last row wins; a null saler becomes 0.
                                    SalerId = oReturn[i].WayBillCollection[k].SalerId ?? 0;
                                }
                                oReturn[i].SalerId = SalerId;
                                oReturn[i].PsRemarks = strPsRemarks;
                                oReturn[i].InsideNO = InsideNO;
                                oReturn[i].JobNo = strJobNo;
                                oReturn[i].GoodsName = strGoodsName.Substring(0, strGoodsName.Length - 1);

                                // Only the first waybill is taken, and its contact data is used
                                // only when the group's own address is blank.
                                var mainWaybills = oReturn[i].WayBillCollection.Where((x, index) => index == 0).ToList();
                                if (mainWaybills.Count > 0)
                                {
                                    for (int j = 0; j < mainWaybills.Count; j++)
                                    {
                                        if (oReturn[i].ShipAddress == null || string.IsNullOrWhiteSpace(oReturn[i].ShipAddress))
                                        {
                                            oReturn[i].ShipAddress = mainWaybills[j].Address;
                                            oReturn[i].ShipToContact = mainWaybills[j].Consignees;
                                            oReturn[i].ShipToTel = mainWaybills[j].Tel;
                                        }
                                    }
                                }
                            }
                            // Checked after the fallback, so only groups whose address is still
                            // blank are listed.
                            if (oReturn[i].ShipAddress == null || string.IsNullOrWhiteSpace(oReturn[i].ShipAddress))
                            {
                                ids2 += oReturn[i].Id.ToString() + ",";
                            }
                            // A missing company name is filled from the first peer record; if
                            // there are no peer records, the whole export stops with an exception.
                            if (oReturn[i].CompanyName == null || string.IsNullOrWhiteSpace(oReturn[i].CompanyName))
                            {
                                if (itemP.Count > 0)
                                {
                                    var first = itemP[0];

                                    oReturn[i].CompanyId = first.Id;
                                    oReturn[i].CompanyName = first.CompanyName;
                                    oReturn[i].CompanyLogo = first.CompanyLogo;
                                    oReturn[i].CompanyAddr = first.ShipToAddr;
                                    oReturn[i].CompanyTel = first.ShipToTel;
                                    oReturn[i].IsShow = first.IsShow;
                                }
                                else
                                {
                                    throw new Exception("没有找到公司信息！！！");
                                }
                            }
                        }
                        var fileNames = new List<string>();
                        var basePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);

                        // The paths are built with backslash separators under the configured base
                        // folder.
                        var exportPath = string.Format("{0}\\{1}", basePath, ExportFilePath.ExportPath);
                        var templatePath = string.Format("{0}\\{1}", basePath, ExportFilePath.SendListTemplate);
                        // Called on the export folder before the new file is written.
                        FileHelper.DeleteSpecialDirectoryData(exportPath, 5);

                        string sMarks = "";
                        string sendJson = JsonConvert.SerializeObject(oReturn);
                        // The file name uses the first group's mark; since rows are ordered by
                        // Marks, this is the lowest mark.
                        if (!string.IsNullOrWhiteSpace(oReturn[0].Marks))
                        {
                            sMarks = ExcelHeper.RemoveSpecialCharacter(oReturn[0].Marks, "-");
                        }
                        // Any non-null collection, even an empty one, gives "Inside_Mark.xlsx".
                        // Otherwise the group count is put in front of the mark; e.g. inside "A1",
                        // 3 groups and mark "M1" give "A1_3M1.xlsx" when no characters are
                        // replaced.
                        if (containerModel.WayBillCollection != null)
                        {
                            fileName = $"{ExcelHeper.RemoveSpecialCharacter(InsideNO, "-")}_{string.Format("{0}.xlsx", sMarks)}";
                        }
                        else
                        {
                            fileName = $"{ExcelHeper.RemoveSpecialCharacter(InsideNO, "-")}_{string.Format("{0}.xlsx", oReturn.Count.ToString() + sMarks)}";
                        }
                        string id = "";
                        // The rows are written from the template to exportPath\fileName; the
                        // method's return value is kept in id but is not what this method returns.
                        id = ExcelHeper.ExportSendList_ZY(userSession, templatePath, string.Format("{0}\\{1}", exportPath, fileName), oReturn);

                    }
                    else
                    {
                        // Raised when the grouped query returns no rows for the chosen container.
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the validation messages above, goes on to the caller.
                throw ex;
            }
            return fileName;
        }

        /// <summary>
        /// 派送导出唛头出货清单派送单
        /// </summary>
        public static string ExportSendListToMarks_WQ(UserSession userSession, ContainerModel containerModel)
        {
            // This runs before the null checks below. Example: "A1,B2" has two entries and is
            // rejected, while ",A1" has one and is allowed.
            string[] insideNos = containerModel.InsideNO.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            bool multipleContainers = insideNos.Length > 1;
            if (multipleContainers)
            {
                throw new Exception("不需导出多个柜子嗷");
            }
            string fileName = "";
            try
            {
                //柜号验证
                if (containerModel == null || containerModel.Id == 0)
                {
                    // Id 0 is treated as no container chosen.
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                {
                    throw new Exception("查询内部柜号不能为空！");
                }
                //多个柜型查询
                string strWhere = " 1=1 ";
                string InsideNO = "";
                List<long?> ids = new List<long?>();
                // As in the ZY method, picked waybills take priority over the mark filter.
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    strWhere += string.Format("and t1.Id in @Ids");
                    ids = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                    if (ids.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(containerModel.Marks))
                    {
                        // Each comma-separated mark is bound as its own list entry.
                        strWhere += "and t1.Marks in @Marks ";
                    }
                }
                List<string> insideList = new List<string>();
                if (!string.IsNullOrEmpty(containerModel.InsideNO))
                {
                    InsideNO = containerModel.InsideNO;
                    if (containerModel.InsideNO.Substring(0, 1) == ",")
                    {
                        InsideNO = InsideNO.Substring(1);
                    }

                    // Example: "A1" becomes "('A1')". Since only one container gets past the check
                    // above, the comma replacement normally has nothing to change.
                    containerModel.InsideNO = "(" + InsideNO + ")";
                    containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                    // Unlike the ZY method, the pieces are neither trimmed nor filtered for blanks
                    // before they are bound as @InsideNOs.
                    insideList = InsideNO.Split(',').ToList();
                    strWhere += " and t3.InsideNO in @InsideNOs   ";
                }
                var oReturn = new List<ContainerSendWayBillModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Rows are grouped per customer and container. The address and tel come from
                    // the customer master record, and the channel name comes from the container's
                    // shipping method. Marks is not selected.
                    string sql = string.Format(@"    select Max(t1.Id) as Id,t1.CustomerId, max(t5.FNumber) CustomerNumbe,t3.InsideNO,MAX(t7.FENAME) AS ShippingChannelEName,t5.FNUMBER as CustomerNumber,MAX(t5.FADDRESS) as ShipAddress,Max(t5.FTEL) as ShipToTel
                            from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                            left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                            left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId   
                            left join T_BD_Customer t5 on t5.FID=t1.CustomerId
                            left join T_sal_waybill t6 on t6.FID=t1.Id
                            left join T_BD_SUPPORTINFO t7 on t7.FID = t3.ShippingMethodId
                            where  {0}  group by t1.CustomerId,t3.InsideNO,t5.FNUMBER order by t1.CustomerId
                        ", strWhere);

                    // Same normalisation as in the ZY method; the result is bound as @InsideNO.
                    containerModel.InsideNO = containerModel.InsideNO ?? string.Empty;
                    string[] insideArray = containerModel.InsideNO.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < insideArray.Length; i++)
                    {
                        insideArray[i] = insideArray[i].Trim();
                    }
                    containerModel.InsideNO = string.Join(",", insideArray);
                    // The Marks list is bound only when the Marks filter was added to strWhere;
                    // otherwise the query ignores it.
                    oReturn = conn.Query<ContainerSendWayBillModel>(sql, new { InsideNO = containerModel.InsideNO, Ids = ids, Marks = containerModel.Marks == null ? new List<string>() : containerModel.Marks.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList(), InsideNOs = insideList }).ToList();
                    if (oReturn != null && oReturn.Count > 0)
                    {
                        //获取公司信息
                        PeersInfoModel bd = new PeersInfoModel();
                        // Peer data is loaded here but is not used later in this method.
                        var itemP = CommonDALHelper.QueryPeersInfo(bd);

                        string ids2 = "";
                        // ids2 is declared but stays empty in this method.
                        for (int i = 0; i < oReturn.Count; i++)
                        {
                            // Package rows come from the waybill volume table and are joined
                            // through the waybill and the container-waybill link to the
                            // container's inside number.
                            sql = $@"
                                     SELECT a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FWEIGHT as Weight ,a.FQTY as Qty ,a.FVOLUME as Volume,b.FNumber as Number,b.FGOODSNAME as GoodsName,b.FREMARKS as Remarks,b.FAddress AS Address,b.FTEL as Phone,a.FPCS as PCS
                                    from T_SAL_Waybill_V a
                                    left join T_SAL_WAYBILL b on b.FId = a.FWAYBILLID
                                    left join T_SAL_CONTAINER_W c on c.FWAYBILLID = b.FID
                                    left join T_SAL_CONTAINER d on d.FID = c.FCONTAINERID
                                    WHERE d.FINSIDENO =@InsideNo AND b.FCUSTOMERID = @CustomerId";
                            // Package dimensions are loaded per group. They are matched by the
                            // group's own container number and customer, and by the selected
                            // waybill ids when any are given.
                            oReturn[i].WayBillVolumeCollection = conn.Query<ContainerWayBillVolumeModel>(ids.Count > 0 ? sql + " AND b.FID in @Ids" : sql, new { CustomerId = oReturn[i].CustomerId, InsideNo = oReturn[i].InsideNO, Ids = ids }).ToList();

                        }
                        var fileNames = new List<string>();
                        var basePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        var exportPath = string.Format("{0}\\{1}", basePath, ExportFilePath.ExportPath);
                        var templatePath = string.Format("{0}\\{1}", basePath, ExportFilePath.SendListTemplate);
                        // Runs on the export folder before the new file is written, as in the ZY
                        // method.
                        FileHelper.DeleteSpecialDirectoryData(exportPath, 5);

                        string sMarks = "";
                        // Marks is not among the selected columns, so sMarks is usually empty and
                        // the file name depends on the inside number and the group count.
                        if (!string.IsNullOrWhiteSpace(oReturn[0].Marks))
                        {
                            sMarks = ExcelHeper.RemoveSpecialCharacter(oReturn[0].Marks, "-");
                        }
                        // Example: inside "A1" and 2 customer groups with no picked waybills give
                        // "A1_2.xlsx".
                        if (containerModel.WayBillCollection != null)
                        {
                            fileName = $"{ExcelHeper.RemoveSpecialCharacter(InsideNO, "-")}_{string.Format("{0}.xlsx", sMarks)}";
                        }
                        else
                        {
                            fileName = $"{ExcelHeper.RemoveSpecialCharacter(InsideNO, "-")}_{string.Format("{0}.xlsx", oReturn.Count.ToString() + sMarks)}";
                        }

                        string id = "";
                        string sJson = JsonConvert.SerializeObject(oReturn);
                        // The WQ export writes the customer groups and their package rows from the
                        // same template setting to the export folder.
                        id = ExcelHeper.ExportSendList_WQ(userSession, templatePath, $"{exportPath}\\{fileName}", oReturn);
                    }
                    else
                    {
                        // Raised when no waybill of the chosen container matches the filters.
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }
            }
            catch (Exception ex0)
            {
                // All errors, including the single-container check above, go on to the caller.
                throw ex0;
            }
            return fileName;
        }
    }
}
