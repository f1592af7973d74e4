/*
 * Two routines that export a delivery-list workbook for one or more containers. Each checks the
 * container model and splits its comma-separated InsideNO into a parameter list. A grouped query
 * then returns one row per mark and destination. For each row, a second query loads the matching
 * waybills, whose remarks, goods names, express numbers and job number are merged back into that
 * row. The finished list goes to an ExcelHeper export method with a template path, and the method
 * returns only the file name. Both rewrite the caller's containerModel.InsideNO into a quoted
 * list, and that list also forms the start of the file name.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 导出派送单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportSendListToMarks_ETA(UserSession userSession, ContainerModel containerModel)
        {
            // Holds the generated file name, which is returned to the caller.
            string fileName = "";
            // WHERE body for the grouped query. It is spliced in through string.Format, while the
            // values themselves stay in Dapper parameters.
            string selectSql = "";
            try
            {
                // Id 0 counts as no container chosen. InsideNO must be non-blank, which also makes
                // the Substring(0, 1) below safe.
                if (containerModel == null || containerModel.Id == 0)
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                    throw new Exception("查询内部柜号不能为空！");

                // " 1=1 " lets every later filter start with "and" and makes the clause valid even
                // when nothing else is added.
                selectSql = " 1=1 ";
                List<long?> Ids = new List<long?>();
                // When specific waybills were passed in, both queries are limited to their Ids.
                // Otherwise Ids stays empty and every waybill in the containers qualifies.
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    // selectSql ends in a space, so "and" joins it correctly. Dapper expands @Ids
                    // from the list into one parameter per element.
                    selectSql += String.Format("and t1.Id in @Ids");
                    Ids = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                    if (Ids.Count < 1)
                        throw new Exception("导出运单数据不能为空！");
                }

                // Drops one leading comma. Example: ",A1,B2" becomes "A1,B2", which splits into
                // ["A1","B2"] for @InsideNOs.
                var insideNO = containerModel.InsideNO;
                if (containerModel.InsideNO.Substring(0, 1) == ",")
                {
                    insideNO = insideNO.Substring(1);
                }
                List<string> insideNOs = insideNO.Split(',').ToList();
                // Rewrites the caller's model: "A1,B2" becomes "(A1,B2)" and then "('A1','B2')".
                // This quoted form is used only to build the file name below.
                containerModel.InsideNO = "(" + insideNO + ")";
                containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                // The container filter is always applied, on top of the optional Id filter.
                selectSql += " and t3.InsideNO in @InsideNOs   ";
                List<ContainerSendWayBillModel> retObj = new List<ContainerSendWayBillModel>();

                string connectionString = ConfigHelper.GetDBConnectionValue();
                using (SqlConnection cnn = new SqlConnection(connectionString))
                {
                    // Left-joins waybills to their container entries, containers, port info, peer
                    // company info, and per-waybill-per-container totals (t6). It groups by
                    // customer, mark, address and contact, container, dates, company, tax, customs
                    // fee, port and PsRemarks. QTY and Weight are summed from t6 for that
                    // container, Volume from the waybill, and OtherTotalCost is the listed fees
                    // minus PreferentialAmount. Id is the highest waybill Id in the group. Rows
                    // are ordered by Marks.
                    string sql = string.Format(@" select Max(t1.Id) as Id,t1.CustomerId, t1.Address as ShipAddress,Tel as ShipToTel,t1.Postcode,Consignees as ShipToContact,t1.Tax,
                                                        t1.CustomerName,t1.Marks,sum(t6.QTY) as QTY ,t3.InsideNO,t3.LoadingDate,sum(t1.Volume) as Volume,sum(t6.Weight) as Weight,
                                                        t4.CompanyName,t4.CompanyLogo,t4.ShipToAddr as CompanyAddr,t4.ShipToTel as CompanyTel,sum(t1.TotalAmount) as TotalAmount,
                                                        t3.EstimatedArrivalDate,sum(t1.CustomsClearanceFee) as CustomsClearanceFee,max(t1.GoodsName) as GoodsName,t5.FNUMBER as PortNumber,PsRemarks
                                                        ,sum(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost-t1.PreferentialAmount) as OtherTotalCost
                                                        ,max(t1.WriteOffStatus) as WriteOffStatus,sum(t1.Freight) as Freight
                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                        left join T_BD_SUPPORTINFO t5 on t1.PortId=t5.FID 
                                                         
                                                        left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId 
                                                        left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                                                    from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as t6 on t6.FWAYBILLID=t1.Id and t6.FCONTAINERID=t3.Id where {0} 
                                                        group by t1.Address,Tel,t1.Postcode,Consignees,t1.CustomerName,t1.Marks,t1.CustomerId,t3.InsideNO,t3.LoadingDate,t3.EstimatedArrivalDate,
                                                        t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel,t1.Tax,t1.CustomsClearanceFee,t5.FNUMBER,PsRemarks order by t1.Marks", selectSql);
                    // Dapper maps result columns to ContainerSendWayBillModel properties by name.
                    retObj = cnn.Query<ContainerSendWayBillModel>(sql, new { InsideNOs = insideNOs, Ids = Ids }).ToList();
                    if (retObj != null && retObj.Count > 0)
                    {
                        // The returned list is fetched once, before the loop. Its first entry
                        // supplies company details to every group whose CompanyName is blank.
                        PeersInfoModel model1 = new PeersInfoModel();
                        model1.Remarks = "默认地址";
                        List<PeersInfoModel> companyRet = CommonDALHelper.QueryPeersInfo(model1);
                        string noCompanyWaybillId = "";
                        // Each group row is enriched in turn, reusing the open connection for one
                        // extra query per row.
                        for (int i = 0; i < retObj.Count; i++)
                        {
                            // Loads the waybills behind one group, matching the same Marks and
                            // Address within the selected containers. Express numbers for each
                            // waybill are joined with FOR XML PATH, and STUFF removes the leading
                            // comma: "X1", "", "X2" gives ",X1,X2", then "X1,X2". QTY, Weight and
                            // Volume come from the container lines for that waybill and container.
                            sql = @"select isnull(b.JobNo,'') as JobNo,a.GoodsName, a.PsRemarks,a.Id,a.Number,a.Marks,a.Address,Tel,a.Postcode,Consignees,a.Remarks,d.Weight,d.QTY,
                                                        a.CustomerId,d.Volume , f.FEXPRESSNUMBER_CONCAT ExpressNo	
                                                            from V_SAL_WayBill a 
                                                            left join (SELECT v1.FWAYBILLID,
                                                            STUFF((
                                                                 SELECT  CASE  WHEN  isnull(v2.FEXPRESSNUMBER,'')!='' THEN ',' + v2.FEXPRESSNUMBER ELSE '' END                        
                                                                 FROM T_SAL_WAYBILL_V v2
                                                                 WHERE v2.FWAYBILLID = v1.FWAYBILLID
                                                                 FOR XML PATH('')
                                                             ), 1, 1, '') AS FEXPRESSNUMBER_CONCAT
                                                            FROM  T_SAL_WAYBILL_V v1   GROUP BY  v1.FWAYBILLID) f on f.FWAYBILLID=a.Id	
                                                            left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                                            left join V_SAL_Container b on c.ContainerId=b.Id 
                                                            left join (select FWAYBILLID,FContainerId,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                            from T_SAL_CONTAINER_W  group by FWAYBILLID,FContainerId) as d  on d.FWAYBILLID=a.Id AND FContainerId =c.ContainerId
                                                            where b.InsideNO in @InsideNOs and a.Marks=@Marks and a.Address=@Address ";
                            // The same waybill-Id restriction as the grouped query, appended only
                            // when Ids is non-empty so the IN list is never empty.
                            if (Ids.Count > 0)
                                sql += " and a.Id in @Ids ";
                            retObj[i].WayBillCollection = cnn.Query<WayBillModel>(sql, new { Marks = retObj[i].Marks, InsideNOs = insideNOs, Address = retObj[i].ShipAddress, Ids = Ids }).ToList();
                            // The merged fields below are only overwritten when at least one
                            // waybill was found. Otherwise the values from the grouped query stay.
                            if (retObj[i].WayBillCollection.Count > 0)
                            {
                                var psRemarks = "";
                                var jobNo = "";
                                var goodsName = "";
                                var expressNo = "";
                                // PsRemarks are joined with no separator. JobNo keeps the last
                                // non-blank value. Goods names and express numbers are gathered
                                // with a trailing comma each.
                                for (int j = 0; j < retObj[i].WayBillCollection.Count; j++)
                                {
                                    psRemarks += retObj[i].WayBillCollection[j].PsRemarks;
                                    if (!string.IsNullOrWhiteSpace(retObj[i].WayBillCollection[j].JobNo))
                                        jobNo = retObj[i].WayBillCollection[j].JobNo;
                                    if (!string.IsNullOrWhiteSpace(retObj[i].WayBillCollection[j].GoodsName))
                                    {
                                        goodsName += retObj[i].WayBillCollection[j].GoodsName + ",";
                                    }
                                    if (!string.IsNullOrWhiteSpace(retObj[i].WayBillCollection[j].ExpressNo))
                                    {
                                        expressNo += retObj[i].WayBillCollection[j].ExpressNo + ",";
                                    }
                                }

                                retObj[i].PsRemarks = psRemarks;
                                // Every group is labelled with the full cleaned container list,
                                // for example "A1,B2", instead of its own single InsideNO.
                                retObj[i].InsideNO = insideNO;
                                retObj[i].JobNo = jobNo;
                                // Drops the trailing comma: "Shoes,Bags," becomes "Shoes,Bags". A
                                // blank accumulator leaves the grouped query's value in place.
                                if (!string.IsNullOrWhiteSpace(goodsName))
                                    retObj[i].GoodsName = goodsName.Substring(0, goodsName.Length - 1);
                                if (!string.IsNullOrWhiteSpace(expressNo))
                                {
                                    retObj[i].ExpressNo = expressNo.Substring(0, expressNo.Length - 1);
                                }
                                // Keeps the first waybill for each non-null consignee. FindIndex
                                // returns the first matching index, so only that index equals k.
                                // Waybills with a null consignee get -1 and are dropped. Example:
                                // consignees [null,"A","A","B"] keep indices 1 and 3.
                                var ret = retObj[i].WayBillCollection.Where((x, k) => retObj[i].WayBillCollection.FindIndex(z => z.Consignees == x.Consignees && z.Consignees != null) == k).ToList();
                                if (ret.Count > 0)
                                {
                                    // When the group's address is blank, the first
                                    // distinct-consignee waybill with a non-blank address supplies
                                    // address, contact and phone. Later entries leave those values
                                    // alone.
                                    for (int j = 0; j < ret.Count; j++)
                                    {
                                        if (retObj[i].ShipAddress == null ||
                                            string.IsNullOrWhiteSpace(retObj[i].ShipAddress))
                                        {
                                            retObj[i].ShipAddress = ret[j].Address;
                                            retObj[i].ShipToContact = ret[j].Consignees;
                                            retObj[i].ShipToTel = ret[j].Tel;
                                        }
                                    }
                                }
                            }
                            // Records, as a comma-separated string, the Id of each group that is
                            // still without a shipping address after the fallback.
                            if (retObj[i].ShipAddress == null ||
                                string.IsNullOrWhiteSpace(retObj[i].ShipAddress))
                            {
                                noCompanyWaybillId += retObj[i].Id + ",";
                            }
                            // Substitutes the fallback company from the earlier lookup. If there
                            // is none, an exception aborts the export before any file is written.
                            if (retObj[i].CompanyName == null ||
                                string.IsNullOrWhiteSpace(retObj[i].CompanyName))
                            {
                                if (companyRet.Count > 0)
                                {
                                    retObj[i].CompanyId = companyRet[0].Id;
                                    retObj[i].CompanyName = companyRet[0].CompanyName;
                                    retObj[i].CompanyLogo = companyRet[0].CompanyLogo;
                                    retObj[i].CompanyAddr = companyRet[0].ShipToAddr;
                                    retObj[i].CompanyTel = companyRet[0].ShipToTel;
                                }
                                else
                                {
                                    throw new Exception("没有找到公司信息！！！");
                                }
                            }
                        }
                        List<string> Ids1 = new List<string> { };

                        // Template and output folders both sit under the configured export root
                        // and are joined with a backslash.
                        string defaultPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        var exportPath = string.Format(@"{0}\{1}", defaultPath, ExportFilePath.ExportPath);
                        var tempPath = string.Format(@"{0}\{1}", defaultPath, ExportFilePath.SendListTemplate);

                        // Runs FileHelper.DeleteSpecialDirectoryData on the output folder, with
                        // argument 5, before the new file is added.
                        FileHelper.DeleteSpecialDirectoryData(exportPath, 5);
                        // Uses the first group's Marks, which is the lowest Marks because the
                        // grouped query sorts by it.
                        var marks = ExcelHeper.RemoveSpecialCharacter(retObj[0].Marks, "-");
                        // selectSql always holds at least " 1=1 " here, so the name ends with the
                        // cleaned Marks, for example the quoted container list plus "_派送单_" plus
                        // the mark plus ".xlsx".
                        if (!string.IsNullOrWhiteSpace(selectSql))
                        {
                            fileName = ExcelHeper.RemoveSpecialCharacter(containerModel.InsideNO, "-") + "_派送单_" + string.Format("{0}.xlsx", marks);
                        }
                        else
                        {
                            fileName = ExcelHeper.RemoveSpecialCharacter(containerModel.InsideNO, "-") + "_派送单_" + string.Format("{0}.xlsx", retObj.Count);
                        }
                        // Writes the workbook from the template to the output folder. Only the
                        // bare file name is returned, not the full path.
                        ExcelHeper.ExportSendList_ETA(userSession, tempPath, string.Format(@"{0}\{1}", exportPath, fileName), retObj);
                    }
                    else
                    {
                        // An empty grouped result means the selected containers have no
                        // delivery-list data, and the call fails with this message.
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }

                // The file name is empty only if an exception was thrown earlier, and in that case
                // this line is never reached.
                return fileName;
            }
            catch (Exception ex)
            {
                // Every exception above, including the validation messages, goes back to the
                // caller.
                throw ex;
            }

        }


        /// <summary>
        /// 导出派送单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportSendListToMarks_ST(UserSession userSession, ContainerModel containerModel)
        {
            string fileName = "";
            string selectSql = "";
            try
            {
                if (containerModel == null || containerModel.Id == 0)
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                    throw new Exception("查询内部柜号不能为空！");

                selectSql = " 1=1 ";
                List<long?> Ids = new List<long?>();
                // The Marks filter applies only when no specific waybills were passed in, so an
                // explicit waybill list takes precedence over containerModel.Marks.
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    selectSql += String.Format("and t1.Id in @Ids");
                    Ids = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                    if (Ids.Count < 1)
                        throw new Exception("导出运单数据不能为空！");
                }
                else if (!string.IsNullOrEmpty(containerModel.Marks))
                {
                    selectSql += "and t1.Marks =@Marks ";

                }

                // Same InsideNO cleanup and caller-model rewrite as the ETA export: ",A1,B2" gives
                // the parameter list ["A1","B2"] and the model value "('A1','B2')".
                var insideNO = containerModel.InsideNO;
                if (containerModel.InsideNO.Substring(0, 1) == ",")
                {
                    insideNO = insideNO.Substring(1);
                }
                List<string> insideNOs = insideNO.Split(',').ToList();
                containerModel.InsideNO = "(" + insideNO + ")";
                containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                selectSql += " and t3.InsideNO in @InsideNOs   ";
                List<ContainerSendWayBillModel> retObj = new List<ContainerSendWayBillModel>();

                string connectionString = ConfigHelper.GetDBConnectionValue();
                using (SqlConnection cnn = new SqlConnection(connectionString))
                {
                    // Same grouping as the ETA query, plus t4.IsShow, the latest waybill
                    // CreateDate as WaybillDate, and t3.ExternalNO. IsShow and ExternalNO are also
                    // in the GROUP BY, so they can split groups further.
                    string sql = string.Format(@" select Max(t1.Id) as Id,t1.CustomerId, t1.Address as ShipAddress,Tel as ShipToTel,t1.Postcode,Consignees as ShipToContact,t1.Tax,
                                                        t1.CustomerName,t1.Marks,sum(t6.QTY) as QTY ,t3.InsideNO,t3.LoadingDate,sum(t1.Volume) as Volume,sum(t6.Weight) as Weight,
                                                        t4.CompanyName,t4.CompanyLogo,t4.ShipToAddr as CompanyAddr,t4.ShipToTel as CompanyTel,sum(t1.TotalAmount) as TotalAmount,
                                                        t3.EstimatedArrivalDate,sum(t1.CustomsClearanceFee) as CustomsClearanceFee,max(t1.GoodsName) as GoodsName,t5.FNUMBER as PortNumber,PsRemarks
                                                        ,sum(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost-t1.PreferentialAmount) as OtherTotalCost
                                                        ,max(t1.WriteOffStatus) as WriteOffStatus,sum(t1.Freight) as Freight,t4.IsShow
                                                        ,max(t1.CreateDate) WaybillDate,t3.ExternalNO

                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                        left join T_BD_SUPPORTINFO t5 on t1.PortId=t5.FID 
                                                         
                                                        left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId 
                                                        left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                                                    from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as t6 on t6.FWAYBILLID=t1.Id and t6.FCONTAINERID=t3.Id where {0} 
                                                        group by t1.Address,Tel,t1.Postcode,Consignees,t1.CustomerName,t1.Marks,t1.CustomerId,t3.InsideNO,t3.ExternalNO,t3.LoadingDate,t3.EstimatedArrivalDate,t4.IsShow,
                                                        t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel,t1.Tax,t1.CustomsClearanceFee,t5.FNUMBER,PsRemarks order by t1.Marks", selectSql);
                    // Marks is trimmed before binding, and a null Marks stays null.
                    retObj = cnn.Query<ContainerSendWayBillModel>(sql, new { InsideNOs = insideNOs, Ids = Ids, Marks = containerModel.Marks?.Trim() }).ToList();
                    if (retObj != null && retObj.Count > 0)
                    {
                        string noCompanyWaybillId = "";
                        for (int i = 0; i < retObj.Count; i++)
                        {
                            // Express numbers come from the waybill-express link table joined to
                            // the express records, gathered per waybill into one comma list with
                            // FOR XML PATH and STUFF. The query also returns BillRemarks for
                            // merging.
                            sql = @"select isnull(b.JobNo,'') as JobNo,a.GoodsName, a.PsRemarks,a.Id,a.Number,a.Marks,a.Address,Tel,a.Postcode,Consignees,a.Remarks,d.Weight,d.QTY,
                                                        a.CustomerId,d.Volume ,tbexp.ExpressNo ,a.BillRemarks
                                                                from V_SAL_WayBill a 
                                                            left join 
                                                                (
                                                                select FWAYBILLID,val as ExpressNo from (
                                                                select a.FWAYBILLID,val=
                                                                    stuff((select ','+b.FEXPRESSNO from (select a.FWAYBILLID,b.FEXPRESSNO from T_SAL_WAYBILL_E a inner join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID=b.FID) b where a.FWAYBILLID=b.FWAYBILLID for xml path('')),1,1,'')
                                                                    from (select a.FWAYBILLID from T_SAL_WAYBILL_E a   ) a
                                                                ) t
                                                                    group by FWAYBILLID ,val

                                                                ) as tbexp on a.ID=tbexp.FWAYBILLID
                                                            left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                                             left join V_SAL_Container b on c.ContainerId=b.Id 
                                                            left join (select FWAYBILLID,FContainerId,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                            from T_SAL_CONTAINER_W  group by FWAYBILLID,FContainerId) as d  on d.FWAYBILLID=a.Id AND FContainerId =c.ContainerId
                                                             where b.InsideNO in @InsideNOs and a.Marks=@Marks and a.Address=@Address ";
                            // Applies the same waybill-Id restriction as the grouped query, and
                            // only when Ids was filled.
                            if (Ids.Count > 0)
                                sql += " and a.Id in @Ids ";
                            retObj[i].WayBillCollection = cnn.Query<WayBillModel>(sql, new { Marks = retObj[i].Marks, InsideNOs = insideNOs, Address = retObj[i].ShipAddress, Ids = Ids }).ToList();
                            if (retObj[i].WayBillCollection.Count > 0)
                            {
                                var psRemarks = "";
                                var billRemarks = "";
                                var jobNo = "";
                                var goodsName = "";
                                var expressNo = "";
                                var number = "";
                                // For each waybill, PsRemarks and BillRemarks are joined by two
                                // spaces and appended directly to the running text. Example:
                                // ("P1","B1") then ("P2",null) gives "P1  B1P2  ". Numbers are
                                // collected like goods names.
                                for (int j = 0; j < retObj[i].WayBillCollection.Count; j++)
                                {
                                    psRemarks += retObj[i].WayBillCollection[j].PsRemarks + "  " + retObj[i].WayBillCollection[j].BillRemarks;
                                    if (!string.IsNullOrWhiteSpace(retObj[i].WayBillCollection[j].JobNo))
                                        jobNo = retObj[i].WayBillCollection[j].JobNo;
                                    if (!string.IsNullOrWhiteSpace(retObj[i].WayBillCollection[j].GoodsName))
                                    {
                                        goodsName += retObj[i].WayBillCollection[j].GoodsName + ",";
                                    }
                                    if (!string.IsNullOrWhiteSpace(retObj[i].WayBillCollection[j].ExpressNo))
                                    {
                                        expressNo += retObj[i].WayBillCollection[j].ExpressNo + ",";
                                    }
                                    if (!string.IsNullOrWhiteSpace(retObj[i].WayBillCollection[j].Number))
                                    {
                                        number += retObj[i].WayBillCollection[j].Number + ",";
                                    }
                                }

                                retObj[i].PsRemarks = psRemarks;
                                retObj[i].InsideNO = insideNO;
                                retObj[i].JobNo = jobNo;
                                if (!string.IsNullOrWhiteSpace(goodsName))
                                    retObj[i].GoodsName = goodsName.Substring(0, goodsName.Length - 1);
                                if (!string.IsNullOrWhiteSpace(expressNo))
                                {
                                    retObj[i].ExpressNo = expressNo.Substring(0, expressNo.Length - 1);
                                }
                                // Trailing comma removed, so "N1,N2," becomes "N1,N2" in the
                                // group's Number.
                                if (!string.IsNullOrWhiteSpace(number))
                                {
                                    retObj[i].Number = number.Substring(0, number.Length - 1);
                                }
                                // Same first-per-consignee selection as the ETA export: null
                                // consignees are excluded and only the earliest waybill per
                                // consignee is kept.
                                var ret = retObj[i].WayBillCollection.Where((x, k) => retObj[i].WayBillCollection.FindIndex(z => z.Consignees == x.Consignees && z.Consignees != null) == k).ToList();
                                if (ret.Count > 0)
                                {
                                    for (int j = 0; j < ret.Count; j++)
                                    {
                                        if (retObj[i].ShipAddress == null ||
                                            string.IsNullOrWhiteSpace(retObj[i].ShipAddress))
                                        {
                                            retObj[i].ShipAddress = ret[j].Address;
                                            retObj[i].ShipToContact = ret[j].Consignees;
                                            retObj[i].ShipToTel = ret[j].Tel;
                                        }
                                    }
                                }
                            }
                            // Groups still lacking an address are only recorded here. No company
                            // fallback exists in this variant, so a blank CompanyName passes
                            // through to the export unchanged.
                            if (retObj[i].ShipAddress == null ||
                                string.IsNullOrWhiteSpace(retObj[i].ShipAddress))
                            {
                                noCompanyWaybillId += retObj[i].Id + ",";
                            }
                        }
                        List<string> Ids1 = new List<string> { };

                        string defaultPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        var exportPath = string.Format(@"{0}\{1}", defaultPath, ExportFilePath.ExportPath);
                        // The template path is fixed in code rather than taken from
                        // ExportFilePath.
                        var tempPath = string.Format(@"{0}\{1}", defaultPath, "Template\\SendListTemplate_ObviVik.xls");

                        FileHelper.DeleteSpecialDirectoryData(exportPath, 5);
                        var marks = ExcelHeper.RemoveSpecialCharacter(retObj[0].Marks, "-");
                        // As in the ETA export, selectSql is never blank here, so the name uses
                        // the first group's cleaned Marks.
                        if (!string.IsNullOrWhiteSpace(selectSql))
                        {
                            fileName = ExcelHeper.RemoveSpecialCharacter(containerModel.InsideNO, "-") + "_派送单_" + string.Format("{0}.xlsx", marks);
                        }
                        else
                        {
                            fileName = ExcelHeper.RemoveSpecialCharacter(containerModel.InsideNO, "-") + "_派送单_" + string.Format("{0}.xlsx", retObj.Count);
                        }
                        // Writes the workbook and leaves fileName as the value returned to the
                        // caller.
                        ExcelHeper.ExportSendList_ObviVik(userSession, tempPath, string.Format(@"{0}\{1}", exportPath, fileName), retObj);
                    }
                    else
                    {
                        // Raised when the filters, including the optional Marks filter, match no
                        // group rows.
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }

                }

                return fileName;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
    }
}
