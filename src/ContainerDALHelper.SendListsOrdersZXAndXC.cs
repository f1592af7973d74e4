/*
 * Builds dispatch-list Excel workbooks from waybill and container data in three variants, each
 * returning only the generated file name. Each method validates its input, builds a WHERE clause
 * that starts from ' 1=1 ' and appends optional filters, and runs a grouped Dapper query over the
 * waybill, container-entry, container and peers-info views. The first two variants then run a
 * detail query per grouped row to load its waybills and join their remarks and job numbers. They
 * also fill a blank ship-to contact from the first distinct consignee and fall back to the peers
 * record found by the '默认地址' remark when the row has no company. The third variant relies on its
 * aggregate query alone. Each variant calls FileHelper.DeleteSpecialDirectoryData on the
 * configured export folder, then passes the template path, target path and rows to its matching
 * ExcelHeper writer.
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
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 派送单邮编模板
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportSendListToOrders(UserSession userSession, ContainerModel containerModel)
        {
            // Holds only the file name; the workbook itself is written to ExportPath joined with
            // this name.
            string ReturnFilePath = "";
            // Declared outside the row loop, this collects the container inside number of every
            // detail row, comma-joined, and later becomes both the row's InsideNO and the
            // file-name prefix.
            string DeclareName = "";
            try
            {
                // At least one selected waybill is required; a null or empty collection stops here
                // before any database work.
                if (((null == containerModel.WayBillCollection) || (containerModel.WayBillCollection.Count < 1)))
                {
                    throw new Exception("运单号不能为空！");
                }
                // '1=1' lets each filter be appended with a leading 'and' without tracking whether
                // it is the first; the appended text has no space of its own, so the trailing
                // space in ' 1=1 ' is what separates the two.
                string strWhere = " 1=1 ";
                List<long?> WayBillIds = new List<long?>();
                if (((containerModel.WayBillCollection != null) && (0 < containerModel.WayBillCollection.Count)))
                {
                    // Dapper expands the list bound to @Ids into one parameter per element, so the
                    // ids never enter the SQL text.
                    strWhere += string.Format("and t1.Id in @Ids");
                    WayBillIds = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                }
                List<ContainerSendWayBillModel> oReturn = new List<ContainerSendWayBillModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    // For the ENT company Marks is neither selected nor grouped, so waybills with
                    // different marks can fall into one group; for other companies Marks is
                    // grouped too, so differing marks yield several rows and trip the check below.
                    if (userSession != null && userSession.LoginCompany == "ENT")
                    {
                        sql = string.Format(@" select t1.CustomerId, max(t1.Address) as ShipAddress,Tel as ShipToTel,t1.Postcode,Consignees as ShipToContact,
                                                        t1.CustomerName,sum(t1.QTY) as QTY ,max(t3.LoadingDate) as LoadingDate
                                                        ,t4.CompanyName,t4.CompanyLogo,t4.ShipToAddr as CompanyAddr,t4.ShipToTel as CompanyTel
                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                        left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId where  {0} 
                                                        group by Tel,t1.Postcode,Consignees,t1.CustomerName,t1.CustomerId
                                                            ,t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel ", strWhere);
                    }
                    else
                    {
                        sql = string.Format(@" select t1.CustomerId, max(t1.Address) as ShipAddress,Tel as ShipToTel,t1.Postcode,Consignees as ShipToContact,
                                                        t1.CustomerName,sum(t1.QTY) as QTY ,max(t3.LoadingDate) as LoadingDate,t1.Marks
                                                        ,t4.CompanyName,t4.CompanyLogo,t4.ShipToAddr as CompanyAddr,t4.ShipToTel as CompanyTel
                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                        left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId where  {0} 
                                                        group by Tel,t1.Postcode,Consignees,t1.CustomerName,t1.CustomerId
                                                            ,t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel,t1.Marks ", strWhere);
                    }
                    // Dapper opens the closed connection for the call and closes it again; the
                    // using block disposes it when the method leaves.
                    oReturn = conn.Query<ContainerSendWayBillModel>(sql, new { Ids = WayBillIds }).ToList();
                    if ((null != oReturn) && (0 < oReturn.Count))
                    {
                        // Rows are grouped by phone, postcode, consignee, customer and the
                        // peers-company fields (plus Marks outside ENT), so more than one row
                        // means the selected waybills disagree on one of them. Example: two
                        // waybills for one customer with different postcodes give two rows and
                        // throw.
                        if (1 < oReturn.Count)
                        {
                            throw new Exception("运单的：客户，邮编，电话，收件人必须一样才可以导出！");
                        }
                        PeersInfoModel peersInfoModel = new PeersInfoModel();
                        peersInfoModel.Remarks = "默认地址";
                        // Peers records carrying the '默认地址' remark supply the company fallback
                        // below; only the first one returned is used.
                        List<PeersInfoModel> peersInfo = CommonDALHelper.QueryPeersInfo(peersInfoModel);
                        string WayBillInfo = "";
                        // After the single-row check this list holds exactly one row, so the loop
                        // runs once.
                        for (int i = 0; i < oReturn.Count; i++)
                        {
                            // Reads every selected waybill with its container's JobNo and InsideNO
                            // and its quantity, weight and volume summed per waybill and container
                            // from T_SAL_CONTAINER_W. A waybill loaded in two containers returns
                            // one row per container.
                            sql = string.Format(@"select isnull(b.JobNo,'') as GoodsName, a.PsRemarks,a.Id,a.Number,a.Marks,a.Address,Tel,a.Postcode,Consignees,a.Remarks,d.Weight,d.QTY,
                                                            a.CustomerId,d.Volume,b.InsideNO as DeclareName
                                                                from V_SAL_WayBill a left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                                             left join V_SAL_Container b on c.ContainerId=b.Id 
                                                            left join (select FWAYBILLID,FContainerId,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                            from T_SAL_CONTAINER_W  group by FWAYBILLID,FContainerId) as d  on d.FWAYBILLID=a.Id AND FContainerId =c.ContainerId
                                                             where a.id in  @Ids");
                            oReturn[i].WayBillCollection = conn.Query<WayBillModel>(sql, new { Ids = WayBillIds }).ToList();
                            if (oReturn[i].WayBillCollection.Count > 0)
                            {
                                string PsRemarks = "";
                                string JobNo = "";
                                // Each value is followed by a comma and the last comma is cut on
                                // the final element. Example: job numbers J1, J2, J3 give
                                // 'J1,J2,J3'; a null in the middle gives 'J1,,J3'.
                                for (int j = 0; j < oReturn[i].WayBillCollection.Count; j++)
                                {
                                    PsRemarks += oReturn[i].WayBillCollection[j].PsRemarks + ",";
                                    JobNo += oReturn[i].WayBillCollection[j].GoodsName + ",";
                                    // DeclareName outlives the row loop, so a second row would
                                    // extend this string; the single-row rule above keeps it to
                                    // one row's values.
                                    DeclareName += oReturn[i].WayBillCollection[j].DeclareName + ",";
                                    if (j == oReturn[i].WayBillCollection.Count - 1)
                                    {
                                        PsRemarks = PsRemarks.Substring(0, PsRemarks.Length - 1);
                                        JobNo = JobNo.Substring(0, JobNo.Length - 1);
                                        DeclareName = DeclareName.Substring(0, DeclareName.Length - 1);
                                    }
                                }
                                oReturn[i].PsRemarks = PsRemarks;
                                oReturn[i].InsideNO = DeclareName;
                                oReturn[i].JobNo = JobNo;
                                // Keeps the first waybill for each distinct non-null consignee: an
                                // element survives only when the first index with an equal
                                // consignee is its own index. Waybills with a null consignee never
                                // match and are dropped. Example: consignees A, null, A, B keep
                                // indexes 0 and 3.
                                List<WayBillModel> listtj = oReturn[i].WayBillCollection.Where((x, b) => oReturn[i].WayBillCollection.FindIndex(z => z.Consignees == x.Consignees && z.Consignees != null) == b).ToList();

                                if (listtj.Count > 0)
                                {
                                    // The ship-to fields are written only while ShipAddress is
                                    // still blank. The first distinct consignee with a non-blank
                                    // address therefore wins, while one with a blank address is
                                    // overwritten by the next.
                                    for (int j = 0; j < (listtj.Count); j++)
                                    {
                                        if (oReturn[i].ShipAddress == null || string.IsNullOrWhiteSpace(oReturn[i].ShipAddress))
                                        {
                                            oReturn[i].ShipAddress = listtj[j].Address;
                                            oReturn[i].ShipToContact = listtj[j].Consignees;
                                            oReturn[i].ShipToTel = listtj[j].Tel;
                                        }

                                    }
                                }
                            }
                            if (oReturn[i].ShipAddress == null || string.IsNullOrWhiteSpace(oReturn[i].ShipAddress))
                            {
                                WayBillInfo += oReturn[i].Id.ToString() + ",";
                            }
                            // A row with no company takes the first default-address peers record,
                            // including IsShow; with no such record the export stops.
                            if (oReturn[i].CompanyName == null || string.IsNullOrWhiteSpace(oReturn[i].CompanyName))
                            {
                                if (peersInfo.Count > 0)
                                {
                                    oReturn[i].CompanyId = peersInfo[0].Id;
                                    oReturn[i].CompanyName = peersInfo[0].CompanyName;
                                    oReturn[i].CompanyLogo = peersInfo[0].CompanyLogo;
                                    oReturn[i].CompanyAddr = peersInfo[0].ShipToAddr;
                                    oReturn[i].CompanyTel = peersInfo[0].ShipToTel;
                                    oReturn[i].IsShow = peersInfo[0].IsShow;
                                }
                                else
                                {
                                    throw new Exception("没有找到公司信息！！！");
                                }
                            }
                        }
                        List<string> lTableName = new List<string>();
                        // The export folder and the template both sit under the configured
                        // ExportFilePath root, joined with a backslash; DeleteSpecialDirectoryData
                        // is called on that folder before the new workbook is written.
                        string UploadFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string ExportPath = string.Format(@"{0}\{1}", UploadFilePath, ExportFilePath.ExportPath);
                        string TemplateFilePath = string.Format(@"{0}\{1}", UploadFilePath, ExportFilePath.SendListTemplate);
                        FileHelper.DeleteSpecialDirectoryData(ExportPath, 5);
                        string fileName = "";
                        // The name suffix comes from the row's Marks passed through
                        // RemoveSpecialCharacter with '-'. The ENT query selects no Marks column,
                        // so Dapper leaves that property as the model initialises it.
                        if (!string.IsNullOrWhiteSpace(oReturn[0].Marks))
                        {
                            fileName = ExcelHeper.RemoveSpecialCharacter(oReturn[0].Marks, @"-");
                        }
                        // The opening check guarantees WayBillCollection is non-null here, so the
                        // name is DeclareName and the marks suffix, each passed through
                        // RemoveSpecialCharacter, joined by '_' and ending in '.xlsx'.
                        if (containerModel.WayBillCollection != null)
                        {
                            ReturnFilePath = ExcelHeper.RemoveSpecialCharacter(DeclareName, @"-") + "_" + string.Format(@"{0}.xlsx", fileName);
                        }
                        else
                        {
                            ReturnFilePath = ExcelHeper.RemoveSpecialCharacter(DeclareName, @"-") + "_" + string.Format(@"{0}.xlsx", oReturn.Count);
                        }
                        // The writer receives the template path, the full target path and the row
                        // with its loaded WayBillCollection.
                        string aa = ExcelHeper.ExportSendList(userSession, TemplateFilePath, string.Format(@"{0}\{1}", ExportPath, ReturnFilePath), oReturn);
                    }
                    else
                    {
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ReturnFilePath;
        }
        /// <summary>
        /// 派送单模板
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportSendListToMarks_ZX(UserSession userSession, ContainerModel containerModel)
        {
            string ReturnFilePath = "";
            try
            {
                // Unlike the first variant, a container is required: a null model, an Id of 0 or a
                // blank InsideNO stops the export.
                if (containerModel == null || containerModel.Id == 0)
                {
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                {
                    throw new Exception("查询内部柜号不能为空！");
                }
                string strWhere = " 1=1 ";
                List<long?> WayBillIds = new List<long?>();
                // Selected waybill ids take priority; the caller's Marks filters the summary query
                // only when no waybills were selected.
                if (((containerModel.WayBillCollection != null) && (0 < containerModel.WayBillCollection.Count)))
                {
                    strWhere += string.Format("and t1.Id in @Ids");
                    WayBillIds = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                    if (WayBillIds.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                else if (!string.IsNullOrEmpty(containerModel.Marks))
                {
                    strWhere += "and t1.Marks =@Marks ";
                }
                // Input may be a comma list of inside numbers with one leading comma. Example:
                // ',A1,B2' loses that comma to give 'A1,B2', which splits into A1 and B2 for
                // @InsideNOs. Only one leading comma is removed, and the blank check above
                // guarantees Substring(0, 1) has a character to read.
                string InsideNO = containerModel.InsideNO;
                if (containerModel.InsideNO.Substring(0, 1) == ",")
                {
                    InsideNO = InsideNO.Substring(1);
                }
                List<string> InsideNOs = InsideNO.Split(',').ToList();
                // The caller's containerModel.InsideNO is rewritten in place, 'A1,B2' becoming
                // ('A1','B2'). The local InsideNO keeps 'A1,B2' for the rows and the file name.
                containerModel.InsideNO = $"({InsideNO})";
                containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                // Because the container is reached through left joins, requiring its inside number
                // to be in the list also drops waybills that are not in any container.
                strWhere += " and t3.InsideNO in @InsideNOs   ";
                List<ContainerSendWayBillModel> oReturn = new List<ContainerSendWayBillModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Grouping includes SerialNumber and t1.Number, so each waybill number
                    // normally forms its own row, with Max(t1.Id) as its id. Rows are ordered by
                    // SerialNumber, then Number.
                    string sql = string.Format(@" select Max(t1.Id) as Id,t1.CustomerId, t1.Address as ShipAddress,Tel as ShipToTel,t1.Postcode,Consignees as ShipToContact,t5.FNUMBER as PortNumber,
                                                        t1.CustomerName,t1.Marks,sum(t1.QTY) as QTY ,max(t3.LoadingDate) as LoadingDate,t3.EstimatedArrivalDate,t1.ConfirmVolume
                                                        ,t4.CompanyName,t4.CompanyLogo,t4.ShipToAddr as CompanyAddr,t4.ShipToTel as CompanyTel,t2.SerialNumber
                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                        left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId
                                                        left join T_BD_SUPPORTINFO t5 on t1.PortId=t5.FID where  {0} 
                                                        group by t1.Address,Tel,t1.Postcode,Consignees,t1.CustomerName,t1.Marks,t1.CustomerId,t1.ConfirmVolume,t2.SerialNumber,t1.Number
                                                            ,t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel,t5.FNUMBER,t3.EstimatedArrivalDate order by t2.SerialNumber,t1.Number", strWhere);
                    oReturn = conn.Query<ContainerSendWayBillModel>(sql, new { InsideNO = containerModel.InsideNO, Ids = WayBillIds, InsideNOs = InsideNOs, Marks = containerModel.Marks }).ToList();
                    if ((null != oReturn) && (0 < oReturn.Count))
                    {
                        PeersInfoModel peersInfoModel = new PeersInfoModel();
                        peersInfoModel.Remarks = "默认地址";
                        List<PeersInfoModel> peersInfo = CommonDALHelper.QueryPeersInfo(peersInfoModel);
                        string WayBillInfo = "";
                        for (int i = 0; i < oReturn.Count; i++)
                        {
                            // Each detail row carries per-container quantity, weight and volume,
                            // and per-waybill sums of expenses whose payment method is '到付', split
                            // by the quoted fee-type names into Freight, Tax and ExtrasAmount. The
                            // id filter is added to the text only when waybills were selected.
                            sql = string.Format(@"select isnull(b.JobNo,'') as GoodsName, a.PsRemarks,a.Id,a.Number,a.Marks,a.Address,Tel,a.Postcode,Consignees,a.Remarks,d.Weight,d.QTY,a.CustomerId,d.Volume, 
                                                            e.Freight,f.Tax,g.ExtrasAmount,a.ConfirmVolume,c.SerialNumber
                                                                from V_SAL_WayBill a left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                                                
                                                             left join V_SAL_Container b on c.ContainerId=b.Id 
                                                            left join (select FWAYBILLID,FContainerId,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                            from T_SAL_CONTAINER_W  group by FWAYBILLID,FContainerId) as d  on d.FWAYBILLID=a.Id AND FContainerId =c.ContainerId
                                    left join (select sum(FAMOUNT) as Freight,FWAYBILLID from T_BD_EXPENSE a left join T_BD_SUPPORTINFO b on a.FFEETYPEID=b.FID where FPAYMENTMETHOD='到付' and b.FNAME='运费' group by FWAYBILLID) e on e.FWAYBILLID=a.Id
                                    left join (select sum(FAMOUNT) as Tax,FWAYBILLID from T_BD_EXPENSE a left join T_BD_SUPPORTINFO b on a.FFEETYPEID=b.FID where FPAYMENTMETHOD='到付' and b.FNAME='清关费' group by FWAYBILLID) f on f.FWAYBILLID=a.Id
                                    left join (select sum(FAMOUNT) as ExtrasAmount,FWAYBILLID from T_BD_EXPENSE a left join T_BD_SUPPORTINFO b on a.FFEETYPEID=b.FID where FPAYMENTMETHOD='到付' and b.FNAME  in ('消费税','其他代收费')group by FWAYBILLID) g on g.FWAYBILLID=a.Id
                                                             where b.InsideNO in @InsideNOs and a.Marks=@Marks and a.Address=@Address {0} order by c.SerialNumber,a.Number", WayBillIds.Count > 0 ? " and a.Id in @Ids " : "");
                            // Detail rows are matched to the summary row by its marks and ship
                            // address within the chosen containers, and to the chosen waybills
                            // when any are given. A summary row with a null
                            // address or marks therefore finds no details.
                            oReturn[i].WayBillCollection = conn.Query<WayBillModel>(sql, new { Marks = oReturn[i].Marks, InsideNO = containerModel.InsideNO, Address = oReturn[i].ShipAddress, InsideNOs = InsideNOs, Ids = WayBillIds }).ToList();
                            if (oReturn[i].WayBillCollection.Count > 0)
                            {
                                string PsRemarks = "";
                                string JobNo = "";
                                // Remarks and job numbers are concatenated here with no separator;
                                // 'J1' and 'J2' give 'J1J2'.
                                for (int j = 0; j < oReturn[i].WayBillCollection.Count; j++)
                                {
                                    PsRemarks += oReturn[i].WayBillCollection[j].PsRemarks;
                                    JobNo += oReturn[i].WayBillCollection[j].GoodsName;
                                }
                                oReturn[i].PsRemarks = PsRemarks;
                                // Every row gets the whole stripped inside-number list, e.g.
                                // 'A1,B2', not only its own container's number.
                                oReturn[i].InsideNO = InsideNO;
                                oReturn[i].JobNo = JobNo;
                                List<WayBillModel> listtj = oReturn[i].WayBillCollection.Where((x, b) => oReturn[i].WayBillCollection.FindIndex(z => z.Consignees == x.Consignees && z.Consignees != null) == b).ToList();

                                if (listtj.Count > 0)
                                {
                                    for (int j = 0; j < (listtj.Count); j++)
                                    {
                                        if (oReturn[i].ShipAddress == null || string.IsNullOrWhiteSpace(oReturn[i].ShipAddress))
                                        {
                                            oReturn[i].ShipAddress = listtj[j].Address;
                                            oReturn[i].ShipToContact = listtj[j].Consignees;
                                            oReturn[i].ShipToTel = listtj[j].Tel;
                                        }
                                    }
                                }
                            }
                            if (oReturn[i].ShipAddress == null || string.IsNullOrWhiteSpace(oReturn[i].ShipAddress))
                            {
                                WayBillInfo += oReturn[i].Id.ToString() + ",";
                            }
                            // The company fallback copies the same fields as the first variant
                            // except IsShow. When no default-address record exists, the company
                            // stays blank and the export continues.
                            if (oReturn[i].CompanyName == null || string.IsNullOrWhiteSpace(oReturn[i].CompanyName))
                            {
                                if (peersInfo.Count > 0)
                                {
                                    oReturn[i].CompanyId = peersInfo[0].Id;
                                    oReturn[i].CompanyName = peersInfo[0].CompanyName;
                                    oReturn[i].CompanyLogo = peersInfo[0].CompanyLogo;
                                    oReturn[i].CompanyAddr = peersInfo[0].ShipToAddr;
                                    oReturn[i].CompanyTel = peersInfo[0].ShipToTel;
                                }
                            }
                        }
                        List<string> lTableName = new List<string>();
                        string UploadFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string ExportPath = string.Format(@"{0}\{1}", UploadFilePath, ExportFilePath.ExportPath);
                        string TemplateFilePath = string.Format(@"{0}\{1}", UploadFilePath, ExportFilePath.SendListTemplate);
                        FileHelper.DeleteSpecialDirectoryData(ExportPath, 5);
                        string fileName = "";
                        // The marks of the first row in SerialNumber and Number order name the
                        // file.
                        if (!string.IsNullOrWhiteSpace(oReturn[0].Marks))
                        {
                            fileName = ExcelHeper.RemoveSpecialCharacter(oReturn[0].Marks, @"-");
                        }
                        // A null WayBillCollection names the file by row count instead, e.g.
                        // twelve rows give the suffix '_12.xlsx'. An empty but non-null collection
                        // still uses the marks suffix.
                        if (containerModel.WayBillCollection != null)
                        {
                            ReturnFilePath = ExcelHeper.RemoveSpecialCharacter(InsideNO, @"-") + "_" + string.Format(@"{0}.xlsx", fileName);
                        }
                        else
                        {
                            ReturnFilePath = ExcelHeper.RemoveSpecialCharacter(InsideNO, @"-") + "_" + string.Format(@"{0}.xlsx", oReturn.Count);
                        }
                        // Rows and their loaded details go to the ZX writer, which uses the same
                        // template path as the other variants.
                        string aa = ExcelHeper.ExportSendList_ZX(userSession, TemplateFilePath, string.Format(@"{0}\{1}", ExportPath, ReturnFilePath), oReturn);
                    }
                    else
                    {
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ReturnFilePath;
        }
        /// <summary>
        /// 派送单模板
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportSendListToMarks_XC(UserSession userSession, ContainerModel containerModel)
        {
            string ReturnFilePath = "";
            try
            {
                // The same container and inside-number checks as the ZX variant apply.
                if (containerModel == null || containerModel.Id == 0)
                {
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                {
                    throw new Exception("查询内部柜号不能为空！");
                }
                string strWhere = " 1=1 ";
                List<long?> WayBillIds = new List<long?>();
                // Unlike ZX, the Marks filter below is added whether or not waybills were
                // selected, so ids and marks can narrow the result together.
                if (((containerModel.WayBillCollection != null) && (0 < containerModel.WayBillCollection.Count)))
                {
                    strWhere += string.Format("and t1.Id in @Ids");
                    WayBillIds = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                    if (WayBillIds.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                // Inside numbers are stripped, split and rewritten on the caller's model exactly
                // as in the ZX variant.
                string InsideNO = containerModel.InsideNO;
                if (containerModel.InsideNO.Substring(0, 1) == ",")
                {
                    InsideNO = InsideNO.Substring(1);
                }
                List<string> InsideNOs = InsideNO.Split(',').ToList();
                containerModel.InsideNO = $"({InsideNO})";
                containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                strWhere += " and t3.InsideNO in @InsideNOs   ";
                if (!string.IsNullOrWhiteSpace(containerModel.Marks))
                {
                    strWhere += " and t1.Marks = @Marks   ";
                }
                List<ContainerSendWayBillModel> oReturn = new List<ContainerSendWayBillModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // This single aggregate query supplies every exported value; no detail query
                    // or company fallback follows. Rows group by consignee details, marks,
                    // customer and container, so one consignee split across two containers gives
                    // two rows. Quantity and weight come from T_SAL_CONTAINER_W per waybill and
                    // container, and volume from ConfirmVolume. OtherTotalCost is six fee columns
                    // minus PreferentialAmount; under SQL rules a NULL in any column nulls that
                    // waybill's term, and SUM skips it.
                    string sql = string.Format(@" select Max(t1.Id) as Id,t1.CustomerId, t1.Address as ShipAddress,Tel as ShipToTel,t1.Postcode,Consignees as ShipToContact,t1.Tax,
                                                        t1.CustomerName,t1.Marks,sum(t6.QTY) as QTY ,t3.InsideNO,t3.LoadingDate,sum(t1.ConfirmVolume) as Volume,sum(t6.Weight) as Weight,
                                                        t4.CompanyName,t4.CompanyLogo,t4.ShipToAddr as CompanyAddr,t4.ShipToTel as CompanyTel,sum(t1.TotalAmount) as TotalAmount,
                                                        t3.EstimatedArrivalDate,sum(t1.CustomsClearanceFee) as CustomsClearanceFee,max(t1.GoodsName) as GoodsName,t5.FNUMBER as PortNumber,t1.PsRemarks
                                                        ,sum(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost-t1.PreferentialAmount) as OtherTotalCost
                                                        ,max(t1.WriteOffStatus) as WriteOffStatus,sum(t1.Freight) as Freight
                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                        left join T_BD_SUPPORTINFO t5 on t1.PortId=t5.FID 
                                                        left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId 
                                                        left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                                                    from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as t6 on t6.FWAYBILLID=t1.Id and t6.FCONTAINERID=t3.Id where {0} 
                                                        group by t1.Address,Tel,t1.Postcode,Consignees,t1.CustomerName,t1.Marks,t1.CustomerId,t3.InsideNO,t3.LoadingDate,t3.EstimatedArrivalDate,
                                                        t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel,t1.Tax,t1.CustomsClearanceFee,t5.FNUMBER,t1.PsRemarks order by t1.Marks", strWhere);
                    oReturn = conn.Query<ContainerSendWayBillModel>(sql, new { InsideNO = containerModel.InsideNO, Ids = WayBillIds, InsideNOs = InsideNOs, Marks = containerModel.Marks }).ToList();
                    if ((null != oReturn) && (0 < oReturn.Count))
                    {
                        List<string> lTableName = new List<string>();
                        string UploadFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string ExportPath = string.Format(@"{0}\{1}", UploadFilePath, ExportFilePath.ExportPath);
                        string TemplateFilePath = string.Format(@"{0}\{1}", UploadFilePath, ExportFilePath.SendListTemplate);
                        FileHelper.DeleteSpecialDirectoryData(ExportPath, 5);
                        // The first row in marks order provides the suffix.
                        string fileName = ExcelHeper.RemoveSpecialCharacter(oReturn[0].Marks, @"-");
                        // strWhere always starts with ' 1=1 ', so this test passes and the name
                        // ends with the marks suffix.
                        if (!string.IsNullOrWhiteSpace(strWhere))
                        {
                            // The prefix is the rewritten containerModel.InsideNO, e.g.
                            // ('A1','B2'), rather than the stripped list used by ZX, passed
                            // through RemoveSpecialCharacter with '-'.
                            ReturnFilePath = ExcelHeper.RemoveSpecialCharacter(containerModel.InsideNO, @"-") + "_派送单_" + string.Format(@"{0}.xlsx", fileName);
                        }
                        else
                        {
                            ReturnFilePath = ExcelHeper.RemoveSpecialCharacter(containerModel.InsideNO, @"-") + "_派送单_" + string.Format(@"{0}.xlsx", oReturn.Count);
                        }
                        // Only the aggregated rows are passed; this method never fills their
                        // WayBillCollection.
                        string aa = ExcelHeper.ExportSendList_XC(userSession, TemplateFilePath, string.Format(@"{0}\{1}", ExportPath, ReturnFilePath), oReturn);
                    }
                    else
                    {
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ReturnFilePath;
        }
    }
}
