/*
 * Builds delivery-list Excel workbooks from SQL Server data read with Dapper, for two cases: a
 * whole container and a set of chosen waybills. The container export groups waybills by mark,
 * address, customer and company. It then loads each group's waybill lines, merges their remarks,
 * job numbers and goods names, fills in missing address and company details, and passes the list
 * to ExcelHeper. The waybill export parses an id string and loads one row per waybill and
 * container link. It attaches each waybill's detail and receivable totals, requires a single
 * destination port, and picks a template from that port. Both clear the export folder before
 * writing and return only the file name; validation failures are thrown as exceptions with
 * user-facing messages.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// Needs a containerModel with a non-zero Id and a non-blank InsideNO, otherwise it throws
        /// before touching the database. It rewrites containerModel.InsideNO in place, so the
        /// caller sees the quoted form afterwards. It returns the workbook file name relative to
        /// the export folder, not a full path.
        /// </summary>
        public static string ExportSendListToMarks_ZT(UserSession userSession, ContainerModel containerModel)
        {
            string strWhere = "";
            string strSql = "";
            var filePath = string.Empty;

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

                // The constant true condition lets every optional filter below be appended
                // starting with "and", whichever of them apply.
                strWhere = " 1=1 ";
                string insideNO = "";
                var listIds = new List<long?>();
                var listInsideNO = new List<string>();
                // An explicit waybill selection wins over Marks: the Marks filter applies only
                // when WayBillCollection is null or empty. If neither is given, only the container
                // filter restricts the rows.
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    strWhere += $"and t1.Id in @Ids";
                    listIds = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                    if (listIds.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                else if (!string.IsNullOrEmpty(containerModel.Marks))
                {
                    strWhere += $"and t1.Marks =@Marks ";
                }
                if (!string.IsNullOrEmpty(containerModel.InsideNO))
                {
                    insideNO = containerModel.InsideNO;
                    // A leading comma is dropped before splitting. For example, ",A1,B2" becomes
                    // insideNO "A1,B2" and listInsideNO ["A1","B2"].
                    if (containerModel.InsideNO.Substring(0, 1) == ",")
                    {
                        insideNO = insideNO.Substring(1);
                    }
                    // This list is what both queries bind as @InsideNOList; Dapper expands a list
                    // parameter into the values of an in (...) clause.
                    listInsideNO = insideNO.Split(',').ToList();
                    containerModel.InsideNO = "(" + insideNO + ")";
                    // Trace for "A1,B2": "(A1,B2)" becomes "('A1,B2')" after the two bracket
                    // replacements, then "('A1','B2')" after the comma replacement.
                    containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                    strWhere += $" and t3.InsideNO in @InsideNOList   ";
                }

                List<ContainerSendWayBillModel> listReturn = new List<ContainerSendWayBillModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Yields one row per distinct combination of the grouped columns. Within a
                    // row, Id is the largest waybill id, QTY is summed and LoadingDate is the
                    // latest. Ordering by Marks decides which row is listReturn[0], whose mark is
                    // later used in the file name.
                    strSql = $@"select Max(t1.Id) as Id,t1.CustomerId, t1.Address as ShipAddress,Tel as ShipToTel,t1.Postcode as ShipToPostCode,Consignees as ShipToContact,
                        t1.CustomerName,t1.Marks,sum(t1.QTY) as QTY ,max(t3.LoadingDate) as LoadingDate,t1.CompanyId,t4.IsShow
                        ,t4.CompanyName,t4.CompanyLogo,t4.ShipToAddr as CompanyAddr,t4.ShipToTel as CompanyTel
                        ,t1.Remarks , t5.FISDEFAULT as IsZG,t5.FNAME as CabinetTypeName,t5.FCODE  CabinetTypeCode,t3.TitleNO
                        ,t3.ExternalNO
                        from V_SAL_WayBill t1 
                        left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                        left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId 
                        left join T_BD_SUPPORTINFO t5 on t5.FID = t3.CabinetType
                        where  {strWhere}
                        group by t1.Address,Tel,t1.Postcode,Consignees,t1.CustomerName,t1.Marks,t1.CustomerId,t1.CompanyId,t3.TitleNO
                        ,t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel,t4.IsShow,t1.Remarks ,t5.FISDEFAULT,t5.FNAME,t5.FCODE,t3.ExternalNO
                        order by t1.Marks";
                    
                    // Ids, Marks and InsideNOList are always passed, but only the parameters named
                    // in strWhere are referenced by the SQL.
                    listReturn = conn.Query<ContainerSendWayBillModel>(strSql, new { InsideNO = containerModel.InsideNO, Ids = listIds, Marks = containerModel.Marks, InsideNOList = listInsideNO }).ToList();
                    if (listReturn != null && listReturn.Count > 0)
                    {

                        //加载公司信息
                        PeersInfoModel peers = new PeersInfoModel();
                        // For any login other than this company name, the peers lookup is narrowed
                        // to entries whose Remarks is the default-address marker. For this
                        // company, all peers are loaded so a match can be chosen per customer
                        // company below.
                        if (userSession.LoginCompany != "蓝翼")
                        {
                            peers.Remarks = "默认地址";
                        }
                        var peersList = CommonDALHelper.QueryPeersInfo(peers);

                        string strids = "";
                        for (int i = 0; i < listReturn.Count; i++)
                        {
                            // Loads every waybill in the selected containers that has this group's
                            // Marks and address, and only the chosen waybills when any are given.
                            // Quantity, weight and volume are summed per waybill and container pair.
                            strSql = $@"select isnull(b.JobNo,'') as JobNo, a.GoodsName, a.PsRemarks,a.Id,a.Number,a.Marks,a.Address,Tel,a.Postcode,Consignees,a.Remarks,d.Weight,d.QTY,a.CustomerId,d.Volume 
                                                                from V_SAL_WayBill a left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                                             left join V_SAL_Container b on c.ContainerId=b.Id 
                                                            left join (select FWAYBILLID,FContainerId,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                            from T_SAL_CONTAINER_W  group by FWAYBILLID,FContainerId) as d  on d.FWAYBILLID=a.Id AND FContainerId =c.ContainerId
                                                             where b.InsideNO in @InsideNOList and a.Marks=@Marks and a.Address=@Address " + (listIds.Count > 0 ? " and a.Id in @Ids " : "");
                            // Matching uses SQL equality on Address, so a group whose ShipAddress
                            // is NULL matches no detail rows. Such a group keeps an empty
                            // WayBillCollection.
                            listReturn[i].WayBillCollection = conn.Query<WayBillModel>(strSql, new { Marks = listReturn[i].Marks, InsideNO = containerModel.InsideNO, Address = listReturn[i].ShipAddress, InsideNOList = listInsideNO, Ids = listIds }).ToList();
                            //获取运输联系
                            if (listReturn[i].WayBillCollection.Count > 0)
                            {
                                string strPsRemarks = "";
                                string strJobNo = "";
                                string strGoodsName = "";
                                // Remarks are concatenated with no separator. A JobNo is appended
                                // only when it is not already a substring of the collected text.
                                // JobNo is never null because of isnull in the SQL, and an empty
                                // one is always "contained", so it adds nothing.
                                for (int j = 0; j < listReturn[i].WayBillCollection.Count; j++)
                                {
                                    strPsRemarks += listReturn[i].WayBillCollection[j].PsRemarks;
                                    if (!strJobNo.Contains(listReturn[i].WayBillCollection[j].JobNo))
                                    {
                                        strJobNo += listReturn[i].WayBillCollection[j].JobNo;
                                    }
                                    strGoodsName = strGoodsName + listReturn[i].WayBillCollection[j].GoodsName + ",";
                                }
                                listReturn[i].PsRemarks = strPsRemarks;
                                listReturn[i].InsideNO = insideNO;
                                listReturn[i].JobNo = strJobNo;
                                // The loop leaves one trailing comma, which is cut here:
                                // "Tea","Rice" gives "Tea,Rice,", then "Tea,Rice". The collection
                                // is non-empty inside this branch, so the string has at least one
                                // character to remove.
                                listReturn[i].GoodsName = strGoodsName.Substring(0, strGoodsName.Length - 1);
                                // Keeps the first row for each distinct non-null Consignees. A row
                                // with null Consignees makes FindIndex return -1, which never
                                // equals its index, so that row is dropped.
                                var newlist = listReturn[i].WayBillCollection.Where((x, b) => listReturn[i].WayBillCollection.FindIndex(z => z.Consignees == x.Consignees && z.Consignees != null) == b).ToList();

                                if (newlist.Count > 0)
                                {

                                    for (int j = 0; j < newlist.Count; j++)
                                    {
                                        // Only an empty ShipAddress is filled. Once a consignee
                                        // with a non-blank address has been copied, later entries
                                        // no longer change the address, contact or phone.
                                        if (listReturn[i].ShipAddress == null || string.IsNullOrWhiteSpace(listReturn[i].ShipAddress))
                                        {
                                            listReturn[i].ShipAddress = newlist[j].Address;
                                            listReturn[i].ShipToContact = newlist[j].Consignees;
                                            listReturn[i].ShipToTel = newlist[j].Tel;
                                        }
                                    }
                                }
                            }

                            // Ids of groups that still have no address after the fill are gathered
                            // here, each followed by a comma.
                            if (listReturn[i].ShipAddress == null || string.IsNullOrWhiteSpace(listReturn[i].ShipAddress))
                            {
                                strids += listReturn[i].Id.ToString() + ",";
                            }

                            //公司信息
                            if (listReturn[i].CompanyName == null || string.IsNullOrWhiteSpace(listReturn[i].CompanyName))
                            {
                                // Company details are filled only when the grouped row has no
                                // CompanyName from the peers join. In that case an empty peers
                                // list is an error.
                                if (peersList.Count > 0)
                                {
                                    // peersList[0] is the default choice. It is replaced only for
                                    // this login with a positive CompanyId, by the peer whose
                                    // Remarks equals the company's ShortName. If GetCompanyInfo
                                    // returns null, the first peer stays in place.
                                    var peersInfo = peersList[0];

                                    //按客户订单取公司信息
                                    if (listReturn[i].CompanyId != null && listReturn[i].CompanyId > 0 && userSession.LoginCompany == "蓝翼")
                                    {
                                        //取客户订单关联的公司Id
                                        var companyInfo = CommonCache.GetCompanyInfo(listReturn[i].CompanyId.ToString());
                                        if (companyInfo != null)
                                        {
                                            //用公司简称匹配
                                            peersInfo = peersList.Where(x => x.Remarks == companyInfo.ShortName).FirstOrDefault();
                                        }
                                        //没找到则取设置了默认地址的
                                        if (peersInfo == null)
                                        {
                                            // Reached only when a ShortName lookup ran and found
                                            // no peer. The default-address peer is then used, and
                                            // if none exists the export fails.
                                            var defaultPeersInfo = peersList.Where(x => x.Remarks == "默认地址").FirstOrDefault();
                                            if (defaultPeersInfo != null)
                                            {
                                                peersInfo = defaultPeersInfo;
                                            }
                                            //还是没找到则提示没有公司信息错误
                                            else
                                            {
                                                throw new Exception($"没有找到公司信息！！！");
                                            }
                                        }

                                    }

                                    // The row's CompanyId is overwritten with the peer's Id, so
                                    // after this point it holds a peers-info id, not the order's
                                    // company id.
                                    listReturn[i].CompanyId = peersInfo.Id;
                                    listReturn[i].CompanyName = peersInfo.CompanyName;
                                    listReturn[i].CompanyLogo = peersInfo.CompanyLogo;
                                    listReturn[i].CompanyAddr = peersInfo.ShipToAddr;
                                    listReturn[i].CompanyTel = peersInfo.ShipToTel;
                                    listReturn[i].IsShow = peersInfo.IsShow;
                                }
                                else
                                {
                                    // Raised when the peers query returned nothing while a row
                                    // still lacks a company name.
                                    throw new Exception($"没有找到公司信息！！！");
                                }
                            }
                        }
                        var oReturn = new List<string>();
                        // The export and template locations both sit under the configured export
                        // folder. The template path is passed as-is to the Excel writer.
                        string strExportDictionary = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string strExportPath = $@"{strExportDictionary}\{ExportFilePath.ExportPath}";//导出路径
                        string strTemplateDictionary = $@"{strExportDictionary}\{ExportFilePath.SendListTemplate}";//模板路径
                        //先清空文件目录
                        FileHelper.DeleteSpecialDirectoryData(strExportPath, 5);
                        string strMarks = "";
                        // The file name uses only the mark of the first row in Marks order, with
                        // special characters handled by RemoveSpecialCharacter using "-".
                        if (!string.IsNullOrWhiteSpace(listReturn[0].Marks))
                        {
                            strMarks = ExcelHeper.RemoveSpecialCharacter(listReturn[0].Marks, "-");
                        }

                        // This test is only for null. An empty but non-null WayBillCollection
                        // takes the first form here, even though the filter above treated it as
                        // absent. Example of the second form: InsideNO "A1,B2", 3 groups and mark
                        // "M" give "A1,B2_3M" before the replacement step.
                        if (containerModel.WayBillCollection != null)
                        {
                            filePath = $"{ExcelHeper.RemoveSpecialCharacter(insideNO, "-")}" + "_" + $"{strMarks}.xlsx"; //客户期望的文件名
                        }
                        else
                        {
                            filePath = $"{ExcelHeper.RemoveSpecialCharacter(insideNO, "-")}" + "_" + $"{listReturn.Count.ToString() + strMarks}.xlsx"; //客户期望的文件名
                        }
                        // The workbook is written to the export folder. The helper's result is
                        // kept in invokeResult, but only filePath leaves the method.
                        var invokeResult = ExcelHeper.ExportSendList_ZT(userSession, strTemplateDictionary, $"{strExportPath}\\{filePath}", listReturn);
                    }
                    else
                    {
                        // Thrown when no grouped rows match the filters, so no file is written and
                        // the folder is not cleared.
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }



                }
            }
            catch (Exception all)
            {
                throw all;
            }
            return filePath;
        }

        /// <summary>
        /// Exports a delivery list for waybills chosen by id rather than by container. The template
        /// and writer depend on the login company and on the destination port. The return value is
        /// the file name only.
        /// </summary>
        public static string ExportSendListToMarks_SYD_ByWaybill(UserSession userSession, WayBillModel wayBillModel)
        {
            string strReturnValue = "";
            string strSql = "";

            try
            {
                // 前端传递的是运单ID，后续SQL统一按 t1.Id in @Ids 过滤
                if (wayBillModel == null || string.IsNullOrWhiteSpace(wayBillModel.ids))
                {
                    throw new Exception("导出运单数据不能为空，请选择运单信息！");
                }

                // Ids are split on commas, empty pieces are skipped, each piece is trimmed and
                // parsed, and repeats are removed. For example, "12, 7,,12" gives [12, 7]. Any
                // non-numeric piece aborts the whole export.
                var wayBillIds = wayBillModel.ids
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(id =>
                    {
                        if (!long.TryParse(id.Trim(), out long wayBillId))
                        {
                            throw new Exception("运单ID格式不正确！");
                        }
                        return wayBillId;
                    })
                    .Distinct()
                    .ToList();

                // Reached when the input held only commas, for example ",,".
                if (wayBillIds.Count < 1)
                {
                    throw new Exception("导出运单数据不能为空，请选择运单信息！");
                }

                List<ContainerSendWayBillModel> listReturn = new List<ContainerSendWayBillModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // 先按ids把要导出的运单查出来，再逐条套出派送单数据
                    strSql = @"
                select
                    t1.Id as Id,
                    t1.CustomerId,
                    t1.Address as ShipAddress,
                    t1.Tel as ShipToTel,
                    t1.Postcode,
                    t1.Consignees as ShipToContact,
                    t1.Number,
                    t1.CustomerName,
                    t1.Marks,
                    t1.QTY as QTY,
                    t3.InsideNO as InsideNO,
                    t1.CompanyId,
                    t3.EndPortName as PortName,
                    t3.LoadingDate as LoadingDate,
                    t3.ShippingMethodName as ShippingMethodName
                from V_SAL_WayBill t1
                left join V_SAL_ContrainerEntry t2 on t1.Id = t2.BillId
                left join V_SAL_Container t3 on t2.ContainerId = t3.Id
                where t1.Id in @Ids
                order by t1.Number ASC";

                    // The left joins give one row per waybill and container link. A waybill loaded
                    // into two containers therefore appears twice, and one with no container
                    // appears once with a null InsideNO and PortName.
                    listReturn = conn.Query<ContainerSendWayBillModel>(strSql, new { Ids = wayBillIds }).ToList();

                    // Collects the distinct container ids of the chosen waybills. They are joined
                    // into the file name below.
                    var insideNos = conn.Query<long>(@"
                select distinct t2.ContainerId
                from V_SAL_WayBill t1
                left join V_SAL_ContrainerEntry t2 on t1.Id = t2.BillId
                where t1.Id in @Ids and t2.ContainerId is not null
                order by t2.ContainerId", new { Ids = wayBillIds }).ToList();

                    if (listReturn == null || listReturn.Count < 1)
                    {
                        throw new Exception("所选择的运单还没有派送单信息！");
                    }

                    // Blank port names are ignored, so waybills with no container do not block the
                    // export. Only two or more distinct trimmed names are rejected.
                    var portNames = listReturn
                        .Where(i => !string.IsNullOrWhiteSpace(i.PortName))
                        .Select(i => i.PortName.Trim())
                        .Distinct()
                        .ToList();

                    if (portNames.Count > 1)
                    {
                        throw new Exception("所选择的运单目的地不同，不允许一起导出！");
                    }
                    //加载公司信息
                    PeersInfoModel peers = new PeersInfoModel();
                    // Loads the same peers list as the container export. This method does not read
                    // it afterwards.
                    if (userSession.LoginCompany != "蓝翼")
                    {
                        peers.Remarks = "默认地址";
                    }
                    var peersList = CommonDALHelper.QueryPeersInfo(peers);

                    string strids = "";

                    for (int i = 0; i < listReturn.Count; i++)
                    {
                        // One row per waybill and container entry matching the id. The receivables
                        // subquery sums every amount into total_amount and splits it by FPAYTYPE:
                        // rows equal to 2 go to transfer_amount, and all others, including null,
                        // go to cash_amount. The coalesces turn a waybill with no receivables into
                        // zeros and an empty currency.
                        strSql = $@"
                    SELECT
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
                        a.FMARKS as Marks,
                        d.QTY,
                        d.Weight,
                        d.Volume,
                        e.FNAME AS CustNumer,
                        COALESCE(r.CurrencyNumber, '') AS CurrencyName,
                        COALESCE(r.total_amount, 0) AS TotalAmount,
                        COALESCE(r.cash_amount, 0) AS PayCharge,
                        COALESCE(r.transfer_amount, 0) AS ExtrasAmount
                    FROM T_SAL_WayBill a
                    LEFT JOIN V_SAL_ContrainerEntry b ON b.BillId = a.FID
                    LEFT JOIN (
                        SELECT
                            FWAYBILLID,
                            FCONTAINERID,
                            SUM(FQTY) AS QTY,
                            SUM(FVolume) AS Volume,
                            SUM(FWeight) AS Weight
                        FROM T_SAL_CONTAINER_W
                        GROUP BY FWAYBILLID, FCONTAINERID
                    ) d ON d.FWAYBILLID = a.FID AND d.FCONTAINERID = b.ContainerId
                    LEFT JOIN T_BD_CUSTOMER e ON e.FID = a.FCustomerId
                    LEFT JOIN T_BD_CURRENCY f ON e.FCURRENCYID = f.FID
                    LEFT JOIN (
                        SELECT
                            ar.FWAYBILLID,
                            SUM(ar.FAMOUNT) AS total_amount,
                            SUM(CASE WHEN ISNULL(ar.FPAYTYPE, 1) <> 2 THEN ar.FAMOUNT ELSE 0 END) AS cash_amount,
                            SUM(CASE WHEN ar.FPAYTYPE = 2 THEN ar.FAMOUNT ELSE 0 END) AS transfer_amount,
                            MAX(CASE WHEN sup.FNUMBER = 'YDYF' THEN curr.FNUMBER END) AS CurrencyNumber
                        FROM T_AR_RECEIVABLE ar
                        LEFT JOIN T_BD_SUPPORTINFO sup ON sup.FID = ar.FEXPENSETYPEID
                        LEFT JOIN T_BD_CURRENCY curr ON curr.FID = ar.FCURRENCYID
                        GROUP BY ar.FWAYBILLID
                    ) r ON r.FWAYBILLID = a.FID
                    WHERE b.InsideNO IN @InsideNOList AND a.FID = @Id";
                        // Built from every loaded row, not just the current one. Each waybill's
                        // detail is therefore limited to containers of the whole selection, and a
                        // waybill with no container gets no detail rows.
                        var currentInsideNos = listReturn
                            .Where(x => !string.IsNullOrWhiteSpace(x.InsideNO))
                            .Select(x => x.InsideNO.Trim())
                            .Distinct()
                            .ToList();
                        // Uses the row's own waybill Id, so a waybill listed twice gets the same
                        // detail collection for both rows.
                        listReturn[i].WayBillCollection = conn.Query<WayBillModel>(
                            strSql,
                            new { Id = listReturn[i].Id, InsideNOList = currentInsideNos }).ToList();
                        //获取商品 运输联系
                        if (listReturn[i].WayBillCollection.Count > 0)
                        {
                            string strPsRemarksList = "";
                            string strGoodsNameList = "";
                            for (int j = 0; j < listReturn[i].WayBillCollection.Count; j++)
                            {
                                strPsRemarksList += listReturn[i].WayBillCollection[j].PsRemarks;
                                strGoodsNameList = strGoodsNameList + listReturn[i].WayBillCollection[j].GoodsName + ",";
                            }
                            listReturn[i].PsRemarks = strPsRemarksList;
                            listReturn[i].GoodsName = strGoodsNameList.TrimEnd(',');
                            // The currency shown is taken from the first detail row only. All rows
                            // of one waybill share the same receivables join, so they carry the
                            // same value.
                            listReturn[i].CurrencyName = listReturn[i].WayBillCollection[0].CurrencyName;
                            // As in the container export, this keeps the first row per non-null
                            // Consignees and uses it only to fill a blank ShipAddress, contact and
                            // phone.
                            var newlist = listReturn[i].WayBillCollection.Where((x, b) => listReturn[i].WayBillCollection.FindIndex(z => z.Consignees == x.Consignees && z.Consignees != null) == b).ToList();

                            if (newlist.Count > 0)
                            {

                                for (int j = 0; j < newlist.Count; j++)
                                {
                                    if (string.IsNullOrWhiteSpace(listReturn[i].ShipAddress))
                                    {
                                        listReturn[i].ShipAddress = newlist[j].Address;
                                        listReturn[i].ShipToContact = newlist[j].Consignees;
                                        listReturn[i].ShipToTel = newlist[j].Tel;
                                    }
                                }
                            }
                        }



                        if (string.IsNullOrWhiteSpace(listReturn[i].ShipAddress))
                        {
                            strids += listReturn[i].Id.ToString() + ",";
                        }
                    }
                    
                    // ==================== 派送单导出 ====================
                    var listRegisterMarks = new List<string>();
                    string strExportDictionary = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string strExportPath = $@"{strExportDictionary}\{ExportFilePath.ExportPath}";//导出路径
                    string strTemplateDictionary = $@"{strExportDictionary}\{ExportFilePath.SendListTemplate}";//模板路径
                    // Only this login company switches templates. A port name containing the
                    // Thailand marker selects the Thailand template, and any other port, including
                    // none, selects the Malaysia template.
                    if (userSession.LoginCompany == "顺意达")
                    {
                        if (
                            portNames.Count > 0
                            && 
                            portNames[0].Contains("泰国")
                        )
                        {
                            strTemplateDictionary = $@"{strExportDictionary}\{ExportFilePath.SendListTemplate_SYD_TH}";//泰国模板
                        }
                        else
                        {
                            strTemplateDictionary = $@"{strExportDictionary}\{ExportFilePath.SendListTemplate_SYD_ML}";//马来模板
                        }
                    }

                    //先清空文件目录
                    FileHelper.DeleteSpecialDirectoryData(strExportPath, 5);
                    // Container ids are joined with commas and passed through
                    // RemoveSpecialCharacter with "-". A waybill with mark "M" in containers 5 and
                    // 9 gives "5,9" before that step, then "_M.xlsx" is appended.
                    string strInsideNOs = string.Join(",", insideNos);
                    string strMarks = "";
                    if (!string.IsNullOrWhiteSpace(listReturn[0].Marks))
                    {
                        strMarks = ExcelHeper.RemoveSpecialCharacter(listReturn[0].Marks, "-");
                    }

                    strReturnValue = ExcelHeper.RemoveSpecialCharacter(strInsideNOs, "-") + "_" + $"{strMarks}.xlsx"; //客户期望的文件名
                    string strFilePath = "";
                    // The workbook is written only for this login company, using the same port
                    // test as the template choice. For other logins nothing is written, yet the
                    // file name is still returned.
                    if (userSession.LoginCompany == "顺意达")
                    {
                        var jsonContent = JsonConvert.SerializeObject(listReturn);

                        // 根据目的地港口判断使用哪个模板
                        bool isThailand = portNames.Count > 0 && portNames[0].Contains("泰国");
                        strFilePath = isThailand
                            ? ExcelHeper.ExportSendList_SYD_Thailand(userSession, strTemplateDictionary, $"{strExportPath}\\{strReturnValue}", listReturn)
                            : ExcelHeper.ExportSendList_SYD_Malay(userSession, strTemplateDictionary, $"{strExportPath}\\{strReturnValue}", listReturn);
                    }
                }
            }
            catch
            {
                // A bare throw rethrows the caught exception with its original stack trace.
                throw;
            }
            // Returns the file name alone; callers must combine it with the export folder
            // themselves.
            return strReturnValue;
        }



    }
}
