/*
 * Builds container paperwork and records from SQL Server through Dapper: a delivery-note workbook
 * for chosen containers, customer applet messages for one container's waybills, a cabinet-type
 * update for many containers, and a paged list and upsert of per-container stage durations. Each
 * public method opens its own SqlConnection from the configured connection string, and no method
 * shares state with another apart from the static logger. ModifyTimeStatistics first calls
 * TimeStatisticsTable to find the container's existing time row, then inserts or updates through
 * field lists built by CommonFunctionHelper.GetSearchFormate. Invalid input is reported as a plain
 * Exception whose message is meant for the user.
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
        private static log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// The format keeps up to ten decimals and drops trailing zeros, so 12.500m gives "12.5",
        /// 3m gives "3" and null gives an empty string.
        /// </summary>
        internal static string FormatDecimal(decimal? value) => value.HasValue ? value.Value.ToString("0.##########") : "";

        /// <summary>
        /// Queries waybill groups for the chosen containers, fills in detail fields for each group,
        /// and has ExcelHeper.ExportDeliveryNote write the workbook from the template. It returns
        /// only the generated file name, not its folder.
        /// </summary>
        public static string ExportDeliveryNote(MIROVIA.Services.LY.Model.UserSession userSession, MIROVIA.Services.LY.Model.ContainerModel containerModel)
        {
            string fileName = "";
            try
            {
                // An Id of 0 is treated the same as a missing model.
                if (containerModel == null || containerModel.Id == 0)
                {
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                {
                    throw new Exception("查询内部柜号不能为空！");
                }

                // " 1=1 " lets each later filter be appended with a leading "and", without
                // checking whether an earlier filter exists.
                string sqlWhere = " 1=1 ";
                string containerNos = "";
                List<long?> ids = new List<long?>();
                List<string> insideNos = new List<string>();
                // When waybills are passed in, only those ids are exported. Otherwise the Marks
                // filter applies, and only when Marks is set.
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    sqlWhere += string.Format("and t1.Id in @Ids");
                    // Dapper expands the @Ids list into an IN list of parameters.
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
                        sqlWhere += "and t1.Marks =@Marks ";
                    }
                }
                if (!string.IsNullOrEmpty(containerModel.InsideNO))
                {
                    containerNos = containerModel.InsideNO;
                    // One leading comma is stripped, so ",A1,B2" becomes "A1,B2". Substring is
                    // safe here because a blank InsideNO was already rejected.
                    if (containerModel.InsideNO.Substring(0, 1) == ",")
                    {
                        containerNos = containerNos.Substring(1);
                    }
                    // This rewrites the caller's model in place: "A1,B2" becomes "('A1','B2')".
                    // The SQL filters read @InsideNOs instead.
                    containerModel.InsideNO = "(" + containerNos + ")";
                    containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                    // insideNos drives the IN filters, while containerNos keeps the plain comma
                    // list for the rows' InsideNO and for the file name.
                    insideNos = containerNos.Split(',').ToList();
                    sqlWhere += " and t3.InsideNO in @InsideNOs   ";
                }

                List<ContainerSendWayBillModel> oReturn = new List<ContainerSendWayBillModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Each result row is one customer, mark and address, together with contact,
                    // phone, postcode, company and cabinet-type attributes. Id is the largest
                    // waybill id in the group, QTY is summed and LoadingDate is the latest date.
                    string sqlCmd = string.Format(@"select Max(t1.Id) as Id,t1.CustomerId, t1.Address as ShipAddress,Tel as ShipToTel,t1.Postcode as ShipToPostCode,Consignees as ShipToContact,
                        t1.CustomerName,t1.Marks,sum(t1.QTY) as QTY ,max(t3.LoadingDate) as LoadingDate,t4.IsShow  --,t1.CompanyId,t1.Remarks
                        ,t4.CompanyName,t4.CompanyLogo,t4.ShipToAddr as CompanyAddr,t4.ShipToTel as CompanyTel
                        ,t5.FISDEFAULT as IsZG,t5.FNAME as CabinetTypeName,t5.FCODE  CabinetTypeCode,t3.TitleNO
                        ,t3.ExternalNO
                        from V_SAL_WayBill t1 
                        left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                        left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId 
                        left join T_BD_SUPPORTINFO t5 on t5.FID = t3.CabinetType
                        where  {0}
                        group by t1.Address,Tel,t1.Postcode,Consignees,t1.CustomerName,t1.Marks,t1.CustomerId,t3.TitleNO --,t1.CompanyId,t1.Remarks 
                        ,t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel,t4.IsShow,t5.FISDEFAULT,t5.FNAME,t5.FCODE,t3.ExternalNO
                        order by t1.Marks", sqlWhere);

                    oReturn = conn.Query<ContainerSendWayBillModel>(sqlCmd, new { InsideNO = containerModel.InsideNO, Ids = ids, Marks = containerModel.Marks, InsideNOs = insideNos }).ToList();
                    // An empty result throws "no delivery note information" instead of producing
                    // an empty workbook.
                    if (oReturn != null && oReturn.Count > 0)
                    {
                        string idss = "";
                        for (var i = 0; i < oReturn.Count; i++)
                        {
                            // Per-group detail: waybill rows for the same containers, marks and
                            // address, and only the chosen waybills when any are given, with
                            // quantity, weight and volume summed per waybill and container from
                            // T_SAL_CONTAINER_W.
                            sqlCmd = @"select isnull(b.JobNo,'') as JobNo, a.GoodsName, a.PsRemarks,a.Id,a.Number,a.Marks,a.Address,Tel,a.Postcode,Consignees,a.Remarks,d.Weight,d.QTY,a.CustomerId,d.Volume 
                                                                from V_SAL_WayBill a left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                                             left join V_SAL_Container b on c.ContainerId=b.Id 
                                                            left join (select FWAYBILLID,FContainerId,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                            from T_SAL_CONTAINER_W  group by FWAYBILLID,FContainerId) as d  on d.FWAYBILLID=a.Id AND FContainerId =c.ContainerId
                                                             where b.InsideNO in @InsideNOs and a.Marks=@Marks and a.Address=@Address " + (ids.Count > 0 ? " and a.Id in @Ids " : "");
                            // Detail rows are matched on the group's Marks and ShipAddress. SQL
                            // treats a NULL address as never equal, so a group without an address
                            // gets an empty collection here and skips the merge below.
                            oReturn[i].WayBillCollection = conn.Query<WayBillModel>(sqlCmd, new { Marks = oReturn[i].Marks, InsideNO = containerModel.InsideNO, Address = oReturn[i].ShipAddress, InsideNOs = insideNos, Ids = ids }).ToList();
                            if (oReturn[i].WayBillCollection.Count > 0)
                            {
                                string psRemarks = "", remarks = "";
                                string jobNo = "", goodsName = "";
                                // Remarks are joined with no separator. A JobNo is appended only
                                // if it is not already a substring of the running text, so
                                // "J1","J1" gives "J1", and an empty JobNo (via isnull) is never
                                // added. Goods names are joined with commas.
                                for (int j = 0; j < oReturn[i].WayBillCollection.Count; j++)
                                {
                                    psRemarks += oReturn[i].WayBillCollection[j].PsRemarks;
                                    remarks += oReturn[i].WayBillCollection[j].Remarks;
                                    if (jobNo.Contains(oReturn[i].WayBillCollection[j].JobNo) == false)
                                    {
                                        jobNo += oReturn[i].WayBillCollection[j].JobNo;
                                    }
                                    goodsName += oReturn[i].WayBillCollection[j].GoodsName + ",";
                                }
                                oReturn[i].PsRemarks = psRemarks;
                                oReturn[i].Remarks = remarks;
                                oReturn[i].InsideNO = containerNos;
                                oReturn[i].JobNo = jobNo;
                                // The loop ran at least once, so goodsName ends with a comma that
                                // this removes.
                                oReturn[i].GoodsName = goodsName.Substring(0, goodsName.Length - 1);
                                // Keeps the first waybill for each distinct non-null consignee,
                                // because FindIndex returns the first matching index and only that
                                // element passes. Consignees [X, Y, X, null] give [X, Y].
                                var a = oReturn[i].WayBillCollection.Where((x, b) => oReturn[i].WayBillCollection.FindIndex(z => z.Consignees == x.Consignees && z.Consignees != null) == b).ToList();
                                if (a.Count > 0)
                                {
                                    for (int j = 0; j < a.Count; j++)
                                    {
                                        // This fills ship-to details only while the group address
                                        // is blank. The first distinct consignee whose address is
                                        // not blank therefore wins, and later ones are ignored.
                                        if (oReturn[i].ShipAddress == null || string.IsNullOrWhiteSpace(oReturn[i].ShipAddress))
                                        {
                                            oReturn[i].ShipAddress = a[j].Address;
                                            oReturn[i].ShipToContact = a[j].Consignees;
                                            oReturn[i].ShipToTel = a[j].Tel;
                                        }
                                    }

                                }
                            }
                            // Collects, each followed by a comma, the Ids of groups that still
                            // have no ship address after the fill-in.
                            if (oReturn[i].ShipAddress == null || string.IsNullOrWhiteSpace(oReturn[i].ShipAddress))
                            {
                                idss = idss + oReturn[i].Id + ",";
                            }
                        }
                        string filePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        // Both the output folder and the template sit under the configured export
                        // root. The old export data is cleared before the new file is written.
                        string tempPathName = $"{filePath}\\{ExportFilePath.ExportPath}";
                        string templateFile = $"{filePath}\\{ExportFilePath.DeliveryNoteTemplate}";
                        FileHelper.DeleteSpecialDirectoryData(tempPathName, 5);
                        string markS = "";
                        // The name suffix comes only from the first group's marks, with special
                        // characters replaced by "-".
                        if (!string.IsNullOrWhiteSpace(oReturn[0].Marks))
                        {
                            markS = ExcelHeper.RemoveSpecialCharacter(oReturn[0].Marks, "-");
                        }

                        // This tests for null only, so an empty waybill list passed in takes this
                        // branch. Without waybills the group count goes before the marks: three
                        // groups with marks "M1" give "<containers>_3M1.xlsx".
                        if (containerModel.WayBillCollection != null)
                        {
                            fileName = ExcelHeper.RemoveSpecialCharacter(containerNos, "-") + "_" + $"{markS}.xlsx";
                        }
                        else
                        {
                            fileName = ExcelHeper.RemoveSpecialCharacter(containerNos, "-") + "_" + $"{oReturn.Count.ToString() + markS}.xlsx";
                        }
                        string fileSavePath = ExcelHeper.ExportDeliveryNote(userSession, templateFile, $"{tempPathName}\\{fileName}", oReturn);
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

            return fileName;
        }

        //更新订阅消息
        public static bool AddMessageByContainerTrack(long ContainerId, UserSession userSession, string Token)
        {
            bool bReturn = false;
            // Finds the container's waybills and their customers. For each customer and port it
            // sums volume and weight and collects comma-joined waybill numbers and de-duplicated
            // marks; STUFF removes the leading comma that FOR XML PATH leaves. It then returns one
            // row per customer with openid and client id.
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string Sql = string.Format(@"WITH ContainerWaybills AS (
                        SELECT DISTINCT FWAYBILLID
                       
                        FROM T_SAL_CONTAINER_W 
                        WHERE FCONTAINERID = {0}
                    ),
                    CustomerWaybills AS (
                        SELECT DISTINCT FCUstomerId
                        FROM T_SAL_WAYBILL 
                        WHERE FId IN (SELECT FWAYBILLID FROM ContainerWaybills)
                    ),
                    CustomerOrderInfo AS (
                        SELECT 
                            w.FCUstomerId,w.FPORTID,bs.FNAME PortName,
                            sum(w.FVOLUME) Volume,sum(FWEIGHT) Weight,
                            OrderNumbers = STUFF((
                                SELECT ',' + w2.FNUMBER 
                                FROM T_SAL_WAYBILL w2
                                WHERE w2.FCUstomerId = w.FCUstomerId 
                                    AND w2.FId IN (SELECT FWAYBILLID FROM ContainerWaybills)
                                FOR XML PATH('')
                            ), 1, 1, ''),
                            Marks = STUFF((
                                SELECT ',' + w3.FMARKS 
                                FROM T_SAL_WAYBILL w3
                                WHERE w3.FCUstomerId = w.FCUstomerId 
                                    AND w3.FId IN (SELECT FWAYBILLID FROM ContainerWaybills)
                                GROUP BY w3.FMARKS  -- 去重
                                FOR XML PATH('')
                            ), 1, 1, '')
                        FROM T_SAL_WAYBILL w
                        left join T_BD_SUPPORTINFO bs on bs.FID=w.FPORTID
                        WHERE w.FId IN (SELECT FWAYBILLID FROM ContainerWaybills)
                        GROUP BY w.FCUstomerId,w.FPORTID,bs.FNAME
                    )
                    SELECT DISTINCT 
                        c.FOPENID as openid,
                        c.FCLIENTID as ClientId,
                        c.FCOMPANY as CompanyName,
                        coi.OrderNumbers as OrderId,
                        coi.PortName as Remarks,
                        coi.Volume,coi.Weight,
                        c.FId,
                        coi.Marks
                    FROM T_BD_CUSTOMER c
                    INNER JOIN CustomerOrderInfo coi ON c.FID = coi.FCUstomerId
                    WHERE c.FID IN (SELECT FCUstomerId FROM CustomerWaybills);  ", ContainerId);

                List<AppletMessageModel> oReturn = conn.Query<AppletMessageModel>(Sql).ToList();
                if (oReturn != null && oReturn.Count > 0)
                {
                    foreach (var item in oReturn)
                    {
                        // A long list is cut to 200 characters and then back to its last comma, so
                        // no number is left partial. For example, a prefix whose last comma is at
                        // index 193 keeps 193 characters. A prefix with no comma makes LastIndexOf
                        // return -1, and Substring then throws ArgumentOutOfRangeException.
                        if (string.IsNullOrWhiteSpace(item.OrderId) == false && item.OrderId.Length > 200)
                        {
                            item.OrderId = item.OrderId.Substring(0, 200);
                            item.OrderId = item.OrderId.Substring(0, item.OrderId.LastIndexOf(','));
                        }
                        if (string.IsNullOrWhiteSpace(item.Marks) == false && item.Marks.Length > 200)
                        {
                            item.Marks = item.Marks.Substring(0, 200);
                            item.Marks = item.Marks.Substring(0, item.Marks.LastIndexOf(','));
                        }
                        // The port name is cut to a flat 200 characters with no comma rule.
                        if (string.IsNullOrWhiteSpace(item.Remarks) == false && item.Remarks.Length > 200)
                        {
                            item.Remarks = item.Remarks.Substring(0, 200);

                        }
                        // A message is pushed only for customers with an openid, and only when the
                        // session company is "WQ". ExpressNO copies the joined order numbers, the
                        // status is Instock, and OperationDate is local time in the current
                        // culture's format.
                        if (string.IsNullOrWhiteSpace(item.openid) == false)
                        {
                            if (userSession.LoginCompany == "WQ")
                            {
                                item.Token = Token;
                                item.OperationDate = DateTime.Now.ToString();
                                item.Status = ExpressStatus.Instock;
                                item.ExpressNO = item.OrderId;
                                item.CompanyName = "WQ";
                                AppletMessageDALHelper.AddPushMessage(item, userSession);
                            }
                        }
                    }
                }
            }
            return bReturn;
        }

        /// <summary>
        /// 批量更新柜型
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="batchCabinet"></param>
        public static bool BatchModifyCabinetType(UserSession userSession, BatchCabinetType batchCabinet)
        {
            bool bReturn = false;
            IDbTransaction transactionScope = null;
            try
            {
                // The cabinet type and the container id list must both be present before any
                // database work starts.
                if (batchCabinet == null || string.IsNullOrWhiteSpace(batchCabinet.CabinetType))
                {
                    throw new Exception(string.Format($"传入的参数不对，柜型必须选择! "));
                }
                if (batchCabinet == null || string.IsNullOrWhiteSpace(batchCabinet.Ids))
                {
                    throw new Exception(string.Format($"传入的参数不对，请选择柜子! "));
                }
                // The requested type must be the Id of one of the "GX" support entries in
                // CommonCache, compared as a string. An entry Id of 1005 matches "1005", and a
                // null Id becomes "0".
                var cabinetTypes = CommonCache.GetSupportInfoByNumber("GX");
                if (cabinetTypes == null || cabinetTypes.Count <= 0)
                {
                    throw new Exception(string.Format($"请配置柜型数据! "));
                }
                var cabinetTypeCodes = cabinetTypes.Select(s => s.Id.GetValueOrDefault().ToString()).ToList();
                if (cabinetTypeCodes != null && !cabinetTypeCodes.Contains(batchCabinet.CabinetType))
                {
                    throw new Exception(string.Format($"传入的参数不对，柜型参数有误! "));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    // The update runs inside a transaction on the opened connection and is
                    // committed straight after the single statement.
                    transactionScope = conn.BeginTransaction();
                    string sql = "";
                    sql = string.Format($@"update T_SAL_CONTAINER set FCabinetType =@CabinetType,  FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE()
                                                    where FID in @Ids ; ");
                    // The comma-separated Ids are split into strings, and Dapper expands them into
                    // the IN list. The affected row count is not checked, so ids that match no
                    // container still return true. FMODIFYDATE takes the database server's time.
                    int result = conn.Execute(sql, new
                    {
                        CabinetType = batchCabinet.CabinetType,
                        Ids = batchCabinet.Ids.Split(',').ToList(),
                        ModifierId = userSession.UserId
                    }, transactionScope);
                    transactionScope.Commit();
                    bReturn = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return bReturn;
        }

        /// <summary>
        /// Builds a filter from the inside or external number, the container id, an optional range
        /// on one of five duration columns and the session's companies. It sets iCount from a count
        /// query and returns one page ordered by loading date, newest first.
        /// </summary>
        public static List<TimeStatisticsModel> TimeStatisticsTable(TimeStatisticsModel timeModel, UserSession userSession, ref int iCount)
        {
            List<TimeStatisticsModel> oReturn = new List<TimeStatisticsModel>();
            try
            {

                string searchSql = "WHERE 1=1 ";
                if (!string.IsNullOrEmpty(timeModel.InsideNo))
                {
                    // A single value matches either the internal or the external container number.
                    searchSql += "and ( a.FINSIDENO = @InsideNo or a.FExternalNO = @InsideNo)";
                }
                if (timeModel.ContainerId != null && timeModel.ContainerId > 0)
                {
                    searchSql += string.Format($@"and  a.FID = {timeModel.ContainerId}");
                }
                string dateOrderBy = "";
                // A FormDate or ToDate of 0 or less counts as absent. Placeholder {0} is the
                // column, {1} the lower bound and {2} the upper bound. For example, FormDate 3,
                // ToDate 0 and DataType "2" give " and b.FYdgSubtractYkc>=3 ". When both bounds
                // are set, BETWEEN includes both ends.
                if (timeModel.FormDate > 0 && timeModel.ToDate <= 0)
                {
                    dateOrderBy = " and {0}>={1} ";
                }
                else if (timeModel.FormDate <= 0 && timeModel.ToDate > 0)
                {
                    dateOrderBy = " and {0}<={2} ";
                }
                else if (timeModel.FormDate > 0 && timeModel.ToDate > 0)
                {
                    dateOrderBy = @"and {0} BETWEEN {1}  AND {2}";
                }

                string strCompany = "";
                if (userSession != null)
                {
                    // The company filter is added only when a session exists, and AllCompany is
                    // inserted as-is inside the IN parentheses.
                    strCompany += string.Format(" and a.FCompanyId in ({0}) ", userSession.AllCompany);
                }

                if (!string.IsNullOrEmpty(dateOrderBy))
                {
                    // DataType "1" to "5" chooses one stage column, in the order labelled in the
                    // select list below. Any other value drops the range filter entirely.
                    switch (timeModel.DataType)
                    {
                        case "1":
                            dateOrderBy = string.Format(dateOrderBy, "b.FWczgSubtractYkc", timeModel.FormDate, timeModel.ToDate);
                            break;
                        case "2":
                            dateOrderBy = string.Format(dateOrderBy, "b.FYdgSubtractYkc", timeModel.FormDate, timeModel.ToDate);
                            break;
                        case "3":
                            dateOrderBy = string.Format(dateOrderBy, "b.FQgwcSubtractYdg", timeModel.FormDate, timeModel.ToDate);
                            break;
                        case "4":
                            dateOrderBy = string.Format(dateOrderBy, "b.FQgwcSubtractYcg", timeModel.FormDate, timeModel.ToDate);
                            break;
                        case "5":
                            dateOrderBy = string.Format(dateOrderBy, "b.FPswcSubtractYcg", timeModel.FormDate, timeModel.ToDate);
                            break;
                        default:
                            dateOrderBy = "";
                            break;

                    }
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The count applies only the company filter, so iCount ignores the number,
                    // container and range filters that the list uses.
                    string countSql = $@"
                        
                        SELECT COUNT(1) FROM T_SAL_CONTAINER a 
                        left join  T_SAL_CONTAINER_TIME b on a.FID=b.FCONTAINERID where 1=1 " + strCompany + ";";
                    iCount = conn.QueryFirstOrDefault<int>(countSql);
                    // The page is 1-based: page 1 with limit 10 gives OFFSET 0 and FETCH 10. A
                    // page of 0 would give a negative offset, which SQL Server rejects. Unlike the
                    // count, the list also applies dateOrderBy.
                    string sqlCmd = string.Format(@"
                                        SELECT b.FID Id, a.FID AS ContainerId,a.FINSIDENO as InsideNo,a.FExternalNO as ExternalNO
                                        ,port.FNAME PortName
                                        , CONVERT(varchar(10), a.FLoadingDate, 120) AS LoadingDate
                                        ,b.FWczgSubtractYkc  AS WczgSubtractYkc --装柜到开船
                                        ,b.FYdgSubtractYkc  AS YdgSubtractYkc  --开船到到港
                                        ,b.FQgwcSubtractYdg  AS QgwcSubtractYdg --到港到清关
                                        ,b.FQgwcSubtractYcg  AS QgwcSubtractYcg --清关到仓库拆柜
                                        ,b.FPswcSubtractYcg  AS PswcSubtractYcg --仓库拆柜到派送
                                        FROM T_SAL_CONTAINER a 
                                        left join T_BD_SUPPORTINFO port on a.FENDPORTID=port.FID
                                        left join  T_SAL_CONTAINER_TIME b on a.FID=b.FCONTAINERID
                                        {0}
                                        ORDER BY a.FLoadingDate DESC
                                        OFFSET ({1} - 1) * {2} ROWS
                                        FETCH NEXT {3} ROWS ONLY;", searchSql + strCompany + " " + dateOrderBy, timeModel.page, timeModel.limit, timeModel.limit);
                    // timeModel is the parameter object, so @InsideNo binds to its InsideNo
                    // property.
                    oReturn = conn.Query<TimeStatisticsModel>(sqlCmd, timeModel).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return oReturn;
        }


        /// <summary>
        /// Saves one container's stage durations, updating its time row if one exists and inserting
        /// one otherwise. It returns true when at least one row is affected.
        /// </summary>
        public static bool ModifyTimeStatistics(TimeStatisticsModel timeModel, UserSession userSession)
        {
            bool bReturn = false;
            if (timeModel == null)
            {
                throw new Exception("更新内容不能为空！");
            }
            if (timeModel.ContainerId == null || timeModel.ContainerId <= 0)
            {
                throw new Exception("柜子Id不能为空！");
            }
            int iCount = 0;
            // The lookup uses only ContainerId and the first page. The session's company filter
            // still applies, so a container outside the user's companies finds no row.
            var PsModel = TimeStatisticsTable(new TimeStatisticsModel() { ContainerId = timeModel.ContainerId, page = 1, limit = 10 }, userSession, ref iCount).FirstOrDefault();
            if (PsModel != null && PsModel.Id > 0)
            {
                // Copying the existing row's Id lets GetSearchFormate produce a key field, which
                // turns the save into an update.
                timeModel.Id = PsModel.Id;
            }
            SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate(timeModel);
            if (searchModel == null) throw new Exception("更新内容不能为空！");
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string sqlCmd = "";
                int iResult = 0;
                // An empty PKField means no key was found, so a row is inserted from InsertField
                // and InsertValue. Otherwise the SET list is applied where PKField matches. Both
                // statements take their parameters from timeModel.
                if (string.IsNullOrWhiteSpace(searchModel.PKField))
                {
                    sqlCmd = string.Format(@"insert T_SAL_CONTAINER_TIME {0}
                                                                values {1};", searchModel.InsertField, searchModel.InsertValue);
                    iResult = conn.Execute(sqlCmd, timeModel);
                }
                else
                {
                    sqlCmd = string.Format(@"Update T_SAL_CONTAINER_TIME set {0}
                                                                where  {1};", searchModel.UpdateField, searchModel.PKField);

                    iResult = conn.Execute(sqlCmd, timeModel);
                }
                bReturn = iResult > 0 ? true : false;
            }
            return bReturn;
        }

    }
}
