/*
 * Builds delivery-list exports for a container and returns only the generated file name. Both
 * methods validate the request and turn the chosen waybills, marks and comma-separated inside
 * container numbers into a WHERE clause with Dapper list parameters. They then query the waybill
 * views and pass the rows to an ExcelHeper writer. ExportSendListToMarks groups waybills by
 * destination, runs one detail query per group, folds those lines into the group row and fills
 * missing company details from peers info, branching on userSession.LoginCompany throughout.
 * ExportSendListToMarks_MINGSU exports the ungrouped line rows. Both rewrite
 * containerModel.InsideNO in place, so the caller's model is changed after the call.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;


namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 柜管理
    /// </summary>
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 导出派送单
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportSendListToMarks(UserSession userSession, ContainerModel containerModel)
        {
            // The model is logged as JSON before any validation, so rejected requests are also
            // recorded.
            logger.Info("ExportSendListToMarks方法开始执行" + StringUtils.JsonToString(containerModel));
            string fileName = "";
            try
            {
                // A null model or an Id of 0 is rejected before any query runs, and so is a blank
                // InsideNO.
                if (containerModel == null || containerModel.Id == 0)
                {
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                {
                    throw new Exception("查询内部柜号不能为空！");
                }
                // " 1=1 " ends with a space, so each appended condition can start with "and" and
                // still join correctly, giving for example " 1=1 and t1.Id in @Ids".
                string SqlWhere = " 1=1 ";
                // containerNo keeps the raw InsideNO text minus one leading comma and is later
                // used in the file name and copied onto every grouped row.
                string containerNo = "";
                List<long?> wayBillIds = new List<long?>();
                string marks = null;
                List<string> markList = new List<string>();
                List<string> containerNoList = new List<string>();
                // Selected waybills take priority: when the collection has items, marks are not
                // used for filtering even if given.
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {

                    // Dapper expands a list bound to @Ids into an IN list with one parameter per
                    // id.
                    SqlWhere += $"and t1.Id in @Ids";

                    wayBillIds = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                    if (wayBillIds.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                else if (!string.IsNullOrEmpty(containerModel.Marks))
                {
                    // For 陆特 the marks are split with empty entries removed, so "M1,,M2," becomes
                    // [M1, M2]; if every entry is empty no mark filter is added at all.
                    if (userSession.LoginCompany == "陆特")
                    {
                        string listMarkStr = containerModel.Marks.TrimEnd(',');
                        string[] listMarks = listMarkStr.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (listMarks.Length > 0)
                        {
                            markList = listMarks.ToList();
                            SqlWhere += " AND t1.Marks IN @MarkList ";
                        }
                    }                        
                    else
                    {
                        // For other logins the trimmed mark text is split on commas and bound as
                        // a list, so "M1,M2" matches either M1 or M2.
                        marks = containerModel.Marks.TrimEnd(',');
                        // Unlike the 陆特 branch, the split at query time keeps empty entries, so
                        // "M1,,M2" binds ["M1", "", "M2"].
                        SqlWhere += "and t1.Marks in @Marks ";
                    }                   

                }

                if (!string.IsNullOrEmpty(containerModel.InsideNO))
                {
                    containerNo = containerModel.InsideNO;
                    // The Substring call relies on InsideNO being non-blank, which the check above
                    // guarantees.
                    if (containerModel.InsideNO.Substring(0, 1) == ",")
                    {
                        containerNo = containerNo.Substring(1);

                    }
                    // Example: ",A1, B2,,C3" gives containerNo "A1, B2,,C3" and containerNoList
                    // [A1, B2, C3], since pieces are trimmed and empty ones dropped.
                    containerNoList = containerModel.InsideNO
                        .TrimStart(',')
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => x.Trim())
                        .Where(x => !string.IsNullOrEmpty(x))
                        .ToList();
                    if (containerNoList.Count > 0)
                    {
                        // This overwrites the caller's InsideNO with quoted text such as
                        // "('A1','B2','C3')"; the SQL filter itself uses the InsideNOList
                        // parameter.
                        containerModel.InsideNO = "('" + string.Join("','", containerNoList) + "')";
                        SqlWhere += " and t3.InsideNO in @InsideNOList ";
                    }

                }


                List<ContainerSendWayBillModel> oReturn = new List<ContainerSendWayBillModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // For 大马物流 the summary excludes waybills whose ShippingMethodNumber is TXB.
                    if (userSession.LoginCompany == "大马物流")
                    {
                        SqlWhere += $" and t1.ShippingMethodNumber<>'TXB' ";
                    }
                 

                    // Rows are grouped by address, phone, postcode, consignee, customer, mark,
                    // company and peer fields and customer remarks, so each result is one delivery
                    // destination. Within a group QTY is summed, while Id, LoadingDate,
                    // EstimatedArrivalDate, CustomerNumber and Pdf take their maximum.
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
                            ,t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel,t4.IsShow,t1.CUSTREMARKS   order by t1.Marks",  SqlWhere);

                    // 处理 InsideNO
                    string insideNO = containerModel.InsideNO ?? string.Empty;
                    // Each comma-separated piece of the rewritten InsideNO is trimmed and joined
                    // back; with the quoted form "('A1','B2')" the pieces are "('A1'" and "'B2')".
                    string[] insideArray = insideNO.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < insideArray.Length; i++)
                    {
                        insideArray[i] = insideArray[i].Trim();
                    }
                    containerModel.InsideNO = string.Join(",", insideArray);


                    // One query returns every destination group; all list parameters are bound,
                    // and the SQL text decides which are used.
                    oReturn = conn.Query<ContainerSendWayBillModel>(sql, new { InsideNO = containerModel.InsideNO, InsideNOList = containerNoList, Ids = wayBillIds, Marks = marks?.Split(','), MarkList = markList }).ToList();
                    if (oReturn != null && oReturn.Count > 0)
                    {
                        // For every login except 蓝翼 the peers lookup is given Remarks "默认地址"; for
                        // 蓝翼, Remarks is left unset.
                        PeersInfoModel peersInfo = new PeersInfoModel();
                        if (userSession.LoginCompany != "蓝翼")
                        {
                            peersInfo.Remarks = "默认地址";
                        }
                        var info = CommonDALHelper.QueryPeersInfo(peersInfo);

                        // One detail query is issued per grouped row on the same connection.
                        for (int i = 0; i < oReturn.Count; i++)
                        {
                            // Only 陆特 gets the extra LUTESTOCKName column, read through a
                            // correlated subquery on the waybill's stock id; other logins insert
                            // an empty string at {0}.
                            var LUTESTOCKName = "  , (select tbs.Fname from T_BD_SUPPORTINFO tbs left join T_SAL_WAYBILL tsw on tsw.FLUTESTOCKID=tbs.FID where tsw.FID=a.Id  ) LUTESTOCKName";
                            if (userSession.LoginCompany != "陆特")
                            {
                                LUTESTOCKName = "";
                            }
                            // The {1} slot adds the waybill-id filter only when waybills were
                            // selected, matching the filter used for the summary query.
                            sql = string.Format(@"select isnull(b.JobNo,'') as JobNo,a.GoodsName, a.PsRemarks,a.Id,a.Number,a.Marks,a.Address,Tel,A.Weight,
                                                             a.Postcode,Consignees,a.Remarks,d.Weight,d.QTY,a.CustomerId,d.Volume,a.PortName,a.Freight,a.Tax,a.CustomerId,a.PayCharge,f.FNAME CurrencyName,a.ActualPayment,c.SerialNumber
                                                             ,a.UnitPrice,a.TotalAmount,a.SalerId,e.FNAME CustNumer {0}

                                                            from V_SAL_WayBill a left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                                            left join V_SAL_Container b on c.ContainerId=b.Id 
                                                            left join (select FWAYBILLID,FContainerId,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                            from T_SAL_CONTAINER_W  group by FWAYBILLID,FContainerId) as d  on d.FWAYBILLID=a.Id AND FContainerId =c.ContainerId
                                                            left join T_BD_CUSTOMER e on e.fid=a.CustomerId
															left join T_BD_CURRENCY f on e.FCURRENCYID=f.FID
                                                             where b.InsideNO in @InsideNOList and a.Marks=@Marks and a.Address=@Address {1} ", LUTESTOCKName,
                                                             (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0) ? " and a.Id in @Ids " : "");

                            // The detail query is keyed on the container list, mark and address of
                            // the grouped row, and on the chosen waybill ids when given, so each
                            // waybill group gets only the lines that share those values. A row whose Marks or ShipAddress is null
                            // matches nothing under "=" and gets an empty collection.
                            oReturn[i].WayBillCollection = conn.Query<WayBillModel>(sql, new
                            {
                                Marks = oReturn[i].Marks,
                                InsideNO = containerModel.InsideNO,
                                InsideNOList = containerNoList,
                                Address = oReturn[i].ShipAddress,
                                Ids = wayBillIds
                            }).ToList();
                            // Groups with no detail lines keep their summary values, and the
                            // folding below is skipped.
                            if (oReturn[i].WayBillCollection.Count > 0)
                            {
                                var PsRemarks = "";
                                var JobNo = "";
                                var goodsName = "";
                                long SalerId = 0;
                                for (int j = 0; j < oReturn[i].WayBillCollection.Count; j++)
                                {
                                    // PsRemarks are concatenated with no separator, so "a" and "b"
                                    // give "ab".
                                    PsRemarks += oReturn[i].WayBillCollection[j].PsRemarks;
                                    // JobNo is appended only when it is not already a substring of
                                    // the text so far: "J12" followed by "J1" stays "J12", and an
                                    // empty JobNo (isnull gives '') is never appended.
                                    if (!JobNo.Contains(oReturn[i].WayBillCollection[j].JobNo))
                                    {
                                        JobNo += oReturn[i].WayBillCollection[j].JobNo;
                                    }
                                    // Goods names are joined with trailing commas, and the last
                                    // comma is cut below, so "A" and "B" become "A,B"; the
                                    // Substring is safe because at least one line was added.
                                    goodsName += oReturn[i].WayBillCollection[j].GoodsName + ",";
                                    // SalerId ends up as the last line's value, or 0 when that
                                    // line's SalerId is null.
                                    SalerId = oReturn[i].WayBillCollection[j].SalerId ?? 0;
                                }
                                oReturn[i].SalerId = SalerId;
                                oReturn[i].PsRemarks = PsRemarks;
                                oReturn[i].InsideNO = containerNo;
                                oReturn[i].JobNo = JobNo;
                                oReturn[i].GoodsName = goodsName.Substring(0, goodsName.Length - 1);


                                // Keeps the first line for each distinct non-null consignee: a
                                // line is kept only when FindIndex returns its own position, and
                                // lines with a null consignee get -1 and are dropped.
                                List<WayBillModel> listShip = oReturn[i].WayBillCollection.Where(
                                    (x, b) => oReturn[i].WayBillCollection.FindIndex(
                                    z => z.Consignees == x.Consignees && z.Consignees != null) == b).ToList();
                                if (listShip.Count > 0)
                                {
                                    for (int ie = 0; ie < listShip.Count; ie++)
                                    {
                                        // The address, contact and phone are filled together from
                                        // the first kept line with a non-blank address; once
                                        // filled, later lines are ignored.
                                        if (oReturn[i].ShipAddress == null || string.IsNullOrWhiteSpace(oReturn[i].ShipAddress))
                                        {
                                            oReturn[i].ShipAddress = listShip[ie].Address;
                                            oReturn[i].ShipToContact = listShip[ie].Consignees;
                                            oReturn[i].ShipToTel = listShip[ie].Tel;
                                        }
                                    }
                                }

                            }
                            //特定公司优先使用发运单上客户公司(默认发运单的公司信息)
                            if (userSession.LoginCompany != "骐盛" && (oReturn[i].CompanyName == null || string.IsNullOrWhiteSpace(oReturn[i].CompanyName)))
                            {
                                if (info.Count > 0)
                                {
                                    PeersInfoModel model = null;
                                    if (oReturn[i].CustomerId != null && oReturn[i].CustomerId > 0)
                                    {
                                        // CustomerId in peers info is text, so the numeric id is
                                        // compared through ToString().
                                        model = info.Where(x => x.CustomerId == oReturn[i].CustomerId.ToString()).FirstOrDefault();
                                    }
                                    if (model == null && oReturn[i].CompanyId > 0 && userSession.LoginCompany == "蓝翼")
                                    {
                                        var modelCompany = CommonCache.GetCompanyInfo(oReturn[i].CompanyId.ToString());
                                        if (modelCompany != null)
                                        {
                                            model = info.Where(x => x.Remarks == modelCompany.ShortName).FirstOrDefault();
                                        }
                                        if (model == null)
                                        {
                                            var modelDefault = info.Where(x => x.Remarks == "默认地址" ).FirstOrDefault();
                                            if (modelDefault != null)
                                            {
                                                model = modelDefault;
                                            }
                                            else
                                            {
                                                // Under the 蓝翼 condition above this throws whenever
                                                // no default entry exists.
                                                if (userSession.LoginCompany != "陆特")
                                                    throw new Exception("没有找到公司信息！！！");
                                            }
                                        }

                                    }
                                    else if (model == null)
                                    {
                                        // This branch is taken only when no customer match was
                                        // found and the 蓝翼 fallback did not apply; info[0] is
                                        // then used.
                                        model = info[0];

                                    }
                             
                                    // All six company fields, including CompanyId, are replaced
                                    // together from the chosen peers-info entry.
                                    oReturn[i].CompanyId = model.Id;
                                    oReturn[i].CompanyName = model.CompanyName;
                                    oReturn[i].CompanyLogo = model.CompanyLogo;
                                    oReturn[i].CompanyAddr = model.ShipToAddr;
                                    oReturn[i].CompanyTel = model.ShipToTel;
                                    oReturn[i].IsShow = model.IsShow;

                                }
                                else
                                {
                                    // With no peers info at all, 陆特 keeps blank company fields,
                                    // while other logins abort the whole export.
                                    if (userSession.LoginCompany != "陆特")
                                        throw new Exception("没有找到公司信息！！！");
                                }
                            }


                        }

                        // Template and output paths are both built under the configured export
                        // root with a backslash separator.
                        var filePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        var exportPath = string.Format("{0}\\{1}", filePath, ExportFilePath.ExportPath);
                        var templatePath = string.Format("{0}\\{1}", filePath, ExportFilePath.SendListTemplate);
                        // Called on the export folder before the new file is written there.
                        FileHelper.DeleteSpecialDirectoryData(exportPath, 5);

                        string markJoint = "";
                        // Only the first grouped row's mark goes into the file name, with special
                        // characters replaced by "-".
                        if (!string.IsNullOrWhiteSpace(oReturn[0].Marks))
                        {
                            markJoint = ExcelHeper.RemoveSpecialCharacter((oReturn[0].Marks), "-");
                        }

                        // Only null is checked here, so an empty but non-null waybill collection,
                        // which fell through to mark filtering, still gets the name without a
                        // count. Example: containerNo "A1" and mark "M1" give "A1_M1.xlsx" here,
                        // and "A1_3M1.xlsx" below for three grouped rows.
                        if(containerModel.WayBillCollection != null)
                            fileName = ExcelHeper.RemoveSpecialCharacter(containerNo, "-")+"_" + string.Format("{0}.xlsx", markJoint);

                        else
                            fileName = ExcelHeper.RemoveSpecialCharacter(containerNo, "-") + "_" + string.Format("{0}.xlsx", oReturn.Count.ToString() + markJoint);

                        // Each company's writer gets the same template and target path; Ret is
                        // used only to detect zip output.
                        string Ret = "";
                        if (userSession.LoginCompany == "飞鸟")
                        {
                            Ret = ExcelHeper.ExportSendList_FN(userSession, templatePath, string.Format("{0}\\{1}", exportPath, fileName), oReturn);
                        }
                        else if (userSession.LoginCompany == "威达" || userSession.LoginCompany== "Exteam")
                        {
                            Ret = ExcelHeper.ExportSendList_WD(userSession, templatePath, string.Format("{0}\\{1}", exportPath, fileName), oReturn);
                        }
                        else if (userSession.LoginCompany == "陆特")
                        {
                            Ret = ExcelHeper.ExportSendList_LUTE(userSession, templatePath, string.Format("{0}\\{1}", exportPath, fileName), oReturn);
                            // For 陆特 the returned name switches to .pdf whatever the writer
                            // returned.
                            fileName= fileName.Replace(".xlsx",".pdf");
                        }
                        else if (userSession.LoginCompany == "蓝翼")
                        {
                            Ret = ExcelHeper.ExportSendList_LY(userSession, templatePath, string.Format("{0}\\{1}", exportPath, fileName), oReturn, exportPath);
                            // When the 蓝翼 or 骐盛 writer's result mentions ".zip", the returned name
                            // is switched to .zip to match.
                            if (Ret.Contains(".zip"))
                            {
                                fileName = fileName.Replace(".xlsx", ".zip");
                            }
                        }
                        else if (userSession.LoginCompany == "骐盛")
                        {
                            Ret = ExcelHeper.ExportSendList_QS(userSession, templatePath, string.Format("{0}\\{1}", exportPath, fileName), oReturn, exportPath);
                            if (Ret.Contains(".zip"))
                            {
                                fileName = fileName.Replace(".xlsx", ".zip");
                            }
                        }
                        else if (userSession.LoginCompany == "大马物流")
                        {
                            Ret = ExcelHeper.ExportSendList_DMWL(userSession, templatePath, string.Format("{0}\\{1}", exportPath, fileName), oReturn);
                        }
                        else
                        {
                            // Logins not named above use the default writer.
                            Ret = ExcelHeper.ExportSendList(userSession, templatePath, string.Format("{0}\\{1}", exportPath, fileName), oReturn);
                        }
                    }
                    else
                    {
                        // Raised when the filters match no waybill groups for the chosen
                        // container.
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }
            }
            catch (Exception ex)
            {
                // Validation messages and query errors both propagate to the caller; no file name
                // is returned on failure.
                throw ex;
            }
            return fileName;
        }
        /// <summary>
        /// 导出派送单铭速格式
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportSendListToMarks_MINGSU(UserSession userSession, ContainerModel containerModel)
        {
            // Logs the same message text as ExportSendListToMarks, so the two methods are not told
            // apart in the log.
            logger.Info("ExportSendListToMarks方法开始执行" + StringUtils.JsonToString(containerModel));
            string fileName = "";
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
                // The same filter building as the grouped export, but with alias a for waybills
                // and b for containers.
                string SqlWhere = " 1=1 ";
                string containerNo = "";
                List<long?> wayBillIds = new List<long?>();
                string marks = null;
                List<string> containerNoList = new List<string>();
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {

                    // Selected waybills again take priority over marks.
                    SqlWhere += $"and a.Id in @Ids";

                    wayBillIds = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                    if (wayBillIds.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                else if (!string.IsNullOrEmpty(containerModel.Marks))
                {
                    // Marks are bound with a plain comma split at query time, so empty entries are
                    // kept.
                    marks = containerModel.Marks.TrimEnd(',');
                    SqlWhere += "and a.Marks in @Marks ";                    

                }

                if (!string.IsNullOrEmpty(containerModel.InsideNO))
                {
                    containerNo = containerModel.InsideNO;
                    if (containerModel.InsideNO.Substring(0, 1) == ",")
                    {
                        containerNo = containerNo.Substring(1);

                    }
                    containerNoList = containerModel.InsideNO
                        .TrimStart(',')
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => x.Trim())
                        .Where(x => !string.IsNullOrEmpty(x))
                        .ToList();
                    if (containerNoList.Count > 0)
                    {
                        containerModel.InsideNO = "('" + string.Join("','", containerNoList) + "')";
                        SqlWhere += " and b.InsideNO in @InsideNOList ";
                    }

                }


                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // 处理 InsideNO
                    string insideNO = containerModel.InsideNO ?? string.Empty;
                    string[] insideArray = insideNO.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < insideArray.Length; i++)
                    {
                        insideArray[i] = insideArray[i].Trim();
                    }
                    containerModel.InsideNO = string.Join(",", insideArray);


                    // One flat query returns a row per waybill and container entry, with per-entry
                    // quantity, weight and volume summed from T_SAL_CONTAINER_W; there is no
                    // grouping and no company lookup.
                    string sql = string.Format(@"select isnull(b.JobNo,'') as JobNo,a.GoodsName, a.PsRemarks,a.Id,a.Number,a.Marks,a.Address,Tel,
                                                             a.Postcode,Consignees,a.Remarks,d.Weight,d.QTY,a.CustomerId,d.Volume,a.PortName,a.Freight,a.Tax,a.CustomerId,a.PayCharge,f.FNAME CurrencyName,a.ActualPayment,c.SerialNumber
                                                             ,a.UnitPrice,a.TotalAmount,a.SalerId,e.FNAME CustNumer

                                                            from V_SAL_WayBill a left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                                            left join V_SAL_Container b on c.ContainerId=b.Id 
                                                            left join (select FWAYBILLID,FContainerId,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                            from T_SAL_CONTAINER_W  group by FWAYBILLID,FContainerId) as d  on d.FWAYBILLID=a.Id AND FContainerId =c.ContainerId
                                                            left join T_BD_CUSTOMER e on e.fid=a.CustomerId
															left join T_BD_CURRENCY f on e.FCURRENCYID=f.FID
                                                             where  {0}   ", SqlWhere);

                    
                    
                    // The waybill lines are returned as-is; no folding of remarks, job numbers or
                    // goods names is done.
                    List<WayBillModel> oReturn = conn.Query<WayBillModel>(sql, new {  Ids = wayBillIds ,InsideNO=containerModel.InsideNO, InsideNOList = containerNoList, Marks = marks?.Split(',')}).ToList();

                    var filePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    var exportPath = string.Format("{0}\\{1}", filePath, ExportFilePath.ExportPath);
                    var templatePath = string.Format("{0}\\{1}", filePath, ExportFilePath.SendListTemplate);
                    // The export folder is handled the same way as in the grouped export before
                    // writing.
                    FileHelper.DeleteSpecialDirectoryData(exportPath, 5);

                    string markJoint = "";                        
                    if (!string.IsNullOrWhiteSpace(oReturn[0].Marks))
                    {
                        markJoint = ExcelHeper.RemoveSpecialCharacter((oReturn[0].Marks), "-");
                    }

                    // The file name always uses the row-count form, for example "A1_5M1.xlsx" for
                    // five lines whose first mark is M1.
                    fileName = ExcelHeper.RemoveSpecialCharacter(containerNo, "-") + "_" + string.Format("{0}.xlsx", oReturn.Count.ToString() + markJoint);

                    string Ret = "";                        
                        // The MINGSU writer is used for every login, and the returned name always
                        // ends in .xlsx.
                        Ret = ExcelHeper.ExportSendList_MINGSU(userSession, templatePath, string.Format("{0}\\{1}", exportPath, fileName), oReturn);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileName;
        }
    }
}
