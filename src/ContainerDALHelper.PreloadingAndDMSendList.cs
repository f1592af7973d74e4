/*
 * Links a batch of waybills to a container as a pre-load, and exports a container's delivery list
 * to a spreadsheet or PDF. EstimatedContainer checks each requested waybill against the
 * container's warehouse, destination port and shipping method, with exemptions for some login
 * companies. If all checks pass, one transaction inserts the link rows and sets the container
 * status, and then queued push rows and per-waybill statistics are written.
 * ExportSendListToMarks_DM selects delivery rows by container id or inside numbers, optionally
 * narrowed by waybill ids or marks. It recalculates each row's pricing unit and passes the rows to
 * the Excel exporter with a template chosen by method type. Both methods report every failure by
 * throwing an exception with a Chinese message.
 */
using Dapper;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 预装柜
        /// </summary>
        /// <param name="containerModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool EstimatedContainer(ContainerModel containerModel, UserSession userSession)
        {
            // The method never returns false: it either reaches the end of the using block and
            // sets this to true, or an exception propagates to the caller.
            bool flag = false;
            IDbTransaction transaction = null;
            List<string> waybillIds;
            List<V_WayBillModel> waitingWaybills;
            List<string> missingWaybillIds;
            List<V_WayBillModel> portMismatchWaybills;
            string methodExemptCompanies;
            try
            {
                // An Id of 0 counts as no container being selected.
                if (containerModel == null || containerModel.Id == 0L)
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                if (containerModel.WayBillCollection == null || containerModel.WayBillCollection.Count <= 0)
                    throw new Exception("运单信息不能为空！");
                // Waybill ids are compared as strings here, and a null id becomes "0".
                waybillIds = containerModel.WayBillCollection.Select<ContainerWaybillModel, string>(i => i.Id.GetValueOrDefault().ToString()).ToList<string>();
                waitingWaybills = new List<V_WayBillModel>();
                if (waybillIds != null && waybillIds.Count > 0)
                {
                    // QueryWaitLoadingWayBill is sent at most 2000 ids per call. For example, 4500
                    // ids give Ceiling(2.25) = 3 batches of 2000, 2000 and 500, and the results
                    // are concatenated.
                    if (waybillIds.Count <= 2000)
                    {
                        waitingWaybills = ContainerDALHelper.QueryWaitLoadingWayBill(waybillIds);
                    }
                    else
                    {
                        int batchCount = (int)Math.Ceiling((double)waybillIds.Count / 2000.0);
                        for (int index = 0; index < batchCount; ++index)
                        {
                            List<string> batchIds = waybillIds.Skip<string>(index * 2000).Take<string>(2000).ToList<string>();
                            List<V_WayBillModel> batchWaybills = ContainerDALHelper.QueryWaitLoadingWayBill(batchIds);
                            waitingWaybills.AddRange(batchWaybills);
                        }
                    }
                }
                // The container's STOCKID, EndPortId and ShippingMethodId feed every check below.
                V_ContainerModel v_Container = ContainerDALHelper.QueryContainerDetail(containerModel.Id.ToString(), "");
                for (int index = 0; index < waitingWaybills.Count; ++index)
                {
                    long? containerStockId = v_Container.STOCKID;
                    int? waybillStockId = waitingWaybills[index].STOCKID;
                    long? waybillStockIdLong = waybillStockId.HasValue ? new long?((long)waybillStockId.GetValueOrDefault()) : new long?();
                    // This is nullable equality: two values match only when both are null or both
                    // hold the same number, so a null container warehouse never matches a waybill
                    // that has one. The warehouse check is skipped for five fixed login company
                    // names.
                    if (!(containerStockId.GetValueOrDefault() == waybillStockIdLong.GetValueOrDefault() & containerStockId.HasValue == waybillStockIdLong.HasValue) && userSession.LoginCompany != "骐盛" && userSession.LoginCompany != "威达" && userSession.LoginCompany != "陆特" && userSession.LoginCompany != "Exteam" && userSession.LoginCompany != "顺意达")
                        throw new Exception("柜子的仓库和运单" + waitingWaybills[index].Number + "不一致，不能预装！");
                    // For one login company, a waybill of one specific customer with IsComplete
                    // "0" blocks the whole pre-load.
                    if (userSession.LoginCompany == "集豹" && waitingWaybills[index].CustomerId == "75006" && waitingWaybills[index].IsComplete == "0")
                        throw new Exception("客户[" + waitingWaybills[index].CustomerName + "]在柜子的运单[" + waitingWaybills[index].Number + "]未截单，不能预装！");
                }
                // Requested ids that the waiting-waybill query did not return are treated as not
                // loadable. For example, requesting 1, 2 and 3 and getting back 1 and 3 fails with
                // "2".
                missingWaybillIds = waybillIds.Except<string>(waitingWaybills.Select<V_WayBillModel, string>(i => i.Id.GetValueOrDefault().ToString()).ToList<string>()).ToList<string>();
                if (missingWaybillIds != null && missingWaybillIds.Count > 0)
                    throw new Exception(string.Format("运单{0}不可预装柜！！请确认是否已装柜完成！", string.Join<string>(",", missingWaybillIds)));
                // The destination port uses the same nullable equality as the warehouse check, so
                // a null port on only one side counts as a mismatch.
                portMismatchWaybills = waitingWaybills.Where<V_WayBillModel>(i =>
                {
                    long? portId = i.PortId;
                    long? endPortId = v_Container.EndPortId;
                    return !(portId.GetValueOrDefault() == endPortId.GetValueOrDefault() & portId.HasValue == endPortId.HasValue);
                }).ToList<V_WayBillModel>();
                // The first exemption is a substring test against a fixed literal, so any login
                // name contained in that literal is also exempt.
                if (portMismatchWaybills.Count > 0 && !"德羽".Contains(userSession.LoginCompany) && userSession.LoginCompany != "东马")
                {
                    List<string> portMismatchIds = portMismatchWaybills.Select<V_WayBillModel, string>(i => i.Id.GetValueOrDefault().ToString()).ToList<string>();
                    throw new Exception(string.Format("传入运单{0}的目的港信息和柜子目的港信息不同，不可预装柜！", string.Join<string>(",", portMismatchIds)));
                }
                // This list is searched with string.Contains, so a login name that appears
                // anywhere in the comma-separated text is exempt, not only an exact entry.
                methodExemptCompanies = "扬城,顺意达,菲立扬,大马物流,志通,威达,Exteam,六象,东马";
                long? containerShippingMethodId = v_Container.ShippingMethodId;
                // The shipping method is checked only when the container has a positive method id.
                // A container with no method accepts waybills of any method.
                if (containerShippingMethodId.GetValueOrDefault() > 0L & containerShippingMethodId.HasValue && !methodExemptCompanies.Contains(userSession.LoginCompany))
                {
                    List<V_WayBillModel> methodMismatchWaybills = waitingWaybills.Where<V_WayBillModel>(i =>
                    {
                        long? waybillMethodId = i.ShippingMethodId;
                        long? containerMethodId = v_Container.ShippingMethodId;
                        return !(waybillMethodId.GetValueOrDefault() == containerMethodId.GetValueOrDefault() & waybillMethodId.HasValue == containerMethodId.HasValue);
                    }).ToList<V_WayBillModel>();
                    if (methodMismatchWaybills.Count > 0)
                    {
                        List<string> methodMismatchIds = methodMismatchWaybills.Select<V_WayBillModel, string>(i => i.Id.GetValueOrDefault().ToString()).ToList<string>();
                        throw new Exception(string.Format("传入运单{0}的运输方式和柜子运输方式不同，不可预装柜！", string.Join<string>(",", methodMismatchIds)));
                    }
                }
                // All validation above ran through separate helper queries. From here on, the
                // reads and writes share one connection and a single transaction.
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (connection.State == ConnectionState.Closed)
                        connection.Open();
                    transaction = connection.BeginTransaction();
                    string linkedIdsSql = string.Format("select FWAYBILLID  from T_SAL_CONTAINER_W where FContainerId=@ContainerId");
                    var containerIdParam = new{ ContainerId = containerModel.Id };
                    // Existing links are read inside the transaction, so they reflect the database
                    // state just before this method inserts its own rows.
                    List<long> linkedWaybillIds = connection.Query<long>(linkedIdsSql, containerIdParam, transaction, true, new int?(), new CommandType?()).ToList<long>();
                    List<long> incomingWaybillIds = containerModel.WayBillCollection.Select<ContainerWaybillModel, long>(i => i.Id.GetValueOrDefault()).ToList<long>();
                    // If any incoming waybill is already linked to this container, the method
                    // throws before inserting anything. The uncommitted transaction is then
                    // discarded along with the connection.
                    List<long> alreadyLinkedIds = linkedWaybillIds.Intersect<long>(incomingWaybillIds).ToList<long>();
                    if (alreadyLinkedIds != null && alreadyLinkedIds.Count > 0)
                        throw new Exception(string.Format("运单{0}已在所选柜子。如需继续装柜，请到柜子详情刷新运单体积信息！", string.Join<long>(",", alreadyLinkedIds)));
                    foreach (ContainerWaybillModel containerWaybillModel in containerModel.WayBillCollection)
                    {
                        // Each waybill model is turned into a link row: the container id and
                        // waybill id are set, and ShippingMethodId and Number are nulled before
                        // GetSearchFormate builds the insert columns and values from the model.
                        containerWaybillModel.ContainerId = containerModel.Id;
                        containerWaybillModel.WayBillId = containerWaybillModel.Id;
                        containerWaybillModel.ShippingMethodId = null;
                        containerWaybillModel.Number = null;
                        SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate<ContainerWaybillModel>(containerWaybillModel);
                        string insertSql = string.Format("insert T_SAL_CONTAINER_W {0}\r\n                                                                values {1};", searchFormate.InsertField, searchFormate.InsertValue);
                        // Dapper binds the model's properties to the named placeholders that
                        // InsertValue contains.
                        connection.Execute(insertSql, containerWaybillModel, transaction, new int?(), new CommandType?());
                        long? userId = containerModel.CreaterId;
                        long? billId = containerWaybillModel.Id;
                        string operateDate = DateTime.Now.ToString();
                        string logContents = string.Format("运单{0}预装柜", containerWaybillModel.Id);
                        // The log stores the serialized link row as it was inserted, including the
                        // cleared fields.
                        string jsonData = JsonConvert.SerializeObject(containerWaybillModel);
                        var operationLogModel = new OperationLogModel()
                        {
                            UserId = userId,
                            BillId = billId,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = operateDate,
                            OperateType = "预装柜",
                            Contents = logContents,
                            JsonData = jsonData
                        };
                        CommonDALHelper.WriteOperateLog(operationLogModel, connection, null);
                    }
                    // The container is stamped with the operator, the database server time and the
                    // Containing status in the same transaction as the link rows.
                    string updateStatusSql = "Update T_SAL_CONTAINER set FESTIMATEDOPERATOR=@EstimatedOperator,\r\n                                                    FESTIMATEDDATE=getdate(),FSTATUS=@Status where FID=@Id";
                    var statusParams = new
                    {
                        EstimatedOperator = containerModel.CreaterId,
                        Status = ContainerStatus.Containing,
                        Id = containerModel.Id
                    };
                    connection.Execute(updateStatusSql, statusParams, transaction, new int?(), new CommandType?());
                    // Once this commit succeeds, the links and status stay committed. A later
                    // exception from the push or statistics steps still reaches the caller.
                    transaction.Commit();
                    // For one login company, each linked waybill gets a queued push row after the
                    // commit.
                    if (userSession.LoginCompany == "扬城")
                    {
                        foreach (ContainerWaybillModel waybillModel in containerModel.WayBillCollection)
                        {
                            // A number is returned only when the waybill's customer belongs to the
                            // company with the fixed short name in the query. Otherwise the
                            // waybill is skipped.
                            string hflNumberSql = " SELECT a.FNumber as WaybillNumber\r\n                                             FROM T_SAL_WAYBILL a\r\n                                             LEFT JOIN T_BD_CUSTOMER b ON a.FCUSTOMERID = b.FID\r\n                                             left JOIN T_BD_COMPANY c ON b.FCompany = c.FID\r\n                                             where a.FID=@Id AND c.FShortName = 'HFL'";
                            var waybillIdParam = new{ Id = waybillModel.Id };
                            string waybillNumber = connection.QueryFirstOrDefault<string>(hflNumberSql, waybillIdParam, transaction, new int?(), new CommandType?());
                            if (!string.IsNullOrEmpty(waybillNumber))
                            {
                                // The container's inside number is found through the link row
                                // committed above.
                                string insideNoSql = "\r\n                                           SELECT d.FINSIDENO as InsideNo\r\n                                         FROM T_SAL_WAYBILL a\r\n                                         LEFT JOIN T_SAL_CONTAINER_W c on c.FWAYBILLID = a.FID\r\n                                         LEFT JOIN T_SAL_CONTAINER d on d.FID = c.FCONTAINERID\r\n                                        where a.FNUMBER=@Number";
                                var numberParam = new{ Number = waybillNumber };
                                HFLPushContainerMsgDTO containerMsgDto = connection.QueryFirstOrDefault<HFLPushContainerMsgDTO>(insideNoSql, numberParam, transaction, new int?(), new CommandType?());
                                // The push row starts with count 0 and the not-pushed state, with
                                // the inside number as form number and the shipping channel
                                // English name as content.
                                string pushInsertSql = "insert into T_BD_WAYBILLPUSH (FWaybillNumber,FPUSHTYPE,ISPUSH,FFORMNO,FPUSHCOUNT,FPushContent) values(@WaybillNumber,'推送柜号','未推送',@FormNo,0,@PushContent) ";
                                ContainerDALHelper.logger.Info("HFL预装柜时推送柜号，SQL语句：" + pushInsertSql);
                                var pushParams = new
                                {
                                    WaybillNumber = waybillNumber,
                                    FormNo = containerMsgDto.InsideNo ?? "",
                                    PushContent = containerMsgDto.ShippingChannelEname ?? ""
                                };
                                connection.Execute(pushInsertSql, pushParams, null, new int?(), new CommandType?());
                            }
                        }
                    }
                    // Statistics are refreshed for every incoming waybill id in the same 2000-id
                    // batches as the query above.
                    if (incomingWaybillIds != null && incomingWaybillIds.Count > 0)
                    {
                        if (incomingWaybillIds.Count <= 2000)
                        {
                            ContainerDALHelper.UpdateContainerStatistics(incomingWaybillIds);
                        }
                        else
                        {
                            int batchCount = (int)Math.Ceiling((double)incomingWaybillIds.Count / 2000.0);
                            for (int index = 0; index < batchCount; ++index)
                            {
                                List<long> batchIds = incomingWaybillIds.Skip<long>(index * 2000).Take<long>(2000).ToList<long>();
                                ContainerDALHelper.UpdateContainerStatistics(batchIds);
                            }
                        }
                    }
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }

        /// <summary>
        /// 导出派送单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportSendListToMarks_DM(UserSession userSession, ContainerModel containerModel)
        {
            string exportUrl = "";
            string sqlWhere;
            string insideNo;
            List<long?> waybillIds;
            List<SendWaybillModel> sendWaybills;
            string exportFolder;
            string querySql;
            string exportPath;
            string templateFile;
            string templatePath;
            string marksNumber;
            List<string> marks = new List<string>();
            List<string> insideNos = new List<string>();
            ExportType exportType;
            try
            {
                // The container must be identified either by Id or by at least one inside number.
                if (containerModel == null || !containerModel.Id.HasValue && string.IsNullOrWhiteSpace(containerModel.InsideNO))
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                // The " 1=1 " base lets each later filter be appended with a leading "and",
                // whichever filters apply.
                sqlWhere = " 1=1 ";
                insideNo = "";
                waybillIds = new List<long?>();
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    // Waybill filtering uses each item's BillId, while EstimatedContainer uses Id.
                    sqlWhere += string.Format("and t1.Id in @Ids");
                    waybillIds = containerModel.WayBillCollection.Select<ContainerWaybillModel, long?>(i => i.BillId).ToList<long?>();
                    if (waybillIds.Count < 1)
                        throw new Exception("导出运单数据不能为空！");
                }
                else if (!string.IsNullOrEmpty(containerModel.Marks))
                {
                    // The trailing commas are trimmed, and the string is split into separate marks.
                    // For example, "A,B," binds the marks [A, B].
                    marks = containerModel.Marks.TrimEnd(',').Split(',').ToList<string>();
                    // Marks filter only when no waybill collection was supplied. Dapper expands
                    // the bound list into an IN clause.
                    sqlWhere += "and t1.Marks in @Marks ";
                }
                if (containerModel.Id.HasValue)
                {
                    // A container Id is written directly into the SQL text and takes precedence,
                    // so InsideNO is ignored whenever Id is present.
                    sqlWhere += string.Format(" and t3.FID = {0} ", containerModel.Id.Value);
                }
                else if (!string.IsNullOrEmpty(containerModel.InsideNO))
                {
                    insideNo = containerModel.InsideNO;
                    // One leading comma is dropped. For example, ",C1,C2" gives insideNo "C1,C2" and
                    // the inside numbers [C1, C2].
                    if (containerModel.InsideNO.Substring(0, 1) == ",")
                        insideNo = insideNo.Substring(1);
                    // The caller's model is changed here. For example, insideNo "C1,C2" becomes
                    // "(C1,C2)" and then "('C1','C2')" on the next line.
                    containerModel.InsideNO = "(" + insideNo + ")";
                    containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                    // This split list is what the query's @InsideNos parameter receives. For
                    // example, "C1,C2" gives [C1, C2].
                    insideNos = insideNo.Split(',').ToList<string>();
                    sqlWhere += " and t3.FInsideNO in @InsideNos   ";
                }
                sendWaybills = new List<SendWaybillModel>();
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Volume is the chargeable value times quantity, and ChargeVolume falls back
                    // to that product when it is null or zero. Rows are ordered by waybill number,
                    // and the left joins yield one row per volume line of a waybill.
                    querySql = string.Format(" select  t1.CustomerName,t1.Marks,t1.Number, ii.FQTY as QTY ,t5.FTEL Tel,t5.FADDRESS Address,t3.FInsideNO InsideNO,t1.GoodsName,\r\n\t\t\t\t\t    ii.FLength Length,ii.FWidth Width,ii.FHeight Height,ii.FChargeableValue*ii.fQTY Volume , t5.FCORPORATENAME CompanyName,t2.FDELIVERYNO DeliveryNo,t2.FINVOICENO InvoiceNo,\r\n                        t2.FContainerId ContainerId,Convert(varchar,t3.FLoadingDate,23) LoadingDate,t5.FCONSIGNEES Consignees,t5.FCOMPANY AS CompanyId,\r\n                        t1.Id WaybillId,t5.FID AS CustomerId,t5.FWeightPrice Price,--重量单价\r\n                        iif(isnull(ChargeVolume,0)=0,ii.FChargeableValue*ii.fQTY,ChargeVolume)  ChargeVolume,ii.FTOTALFREIGHT Freight,ii.FUnitPrice UnitPrice,ii.FWeight Weight\r\n                        from V_SAL_WayBill t1 \r\n\t\t\t\t\t\tleft join T_SAL_WAYBILL_V ii on ii.FWAYBILLID=t1.Id\r\n\t\t\t\t\t\tleft join T_SAL_Container_W t2 on t1.Id =t2.FWAYBILLID  \r\n                        left join T_SAL_Container t3 on t2.FContainerId=t3.FId                                                    \r\n                        left join T_BD_Customer t5 on t5.FID=t1.CustomerId\r\n                        \r\n                        where  {0}  order by t1.Number  ", sqlWhere);
                    sendWaybills = connection.Query<SendWaybillModel>(querySql, new{ InsideNo = containerModel.InsideNO, Ids = waybillIds, Marks = marks, InsideNos = insideNos }, null, true, new int?(), new CommandType?()).ToList<SendWaybillModel>();
                    if (sendWaybills != null && sendWaybills.Count > 0)
                    {
                        for (int index = 0; index < sendWaybills.Count; ++index)
                        {
                            SendWaybillModel sendWaybillModel = sendWaybills[index];
                            // Every row starts with the CBM unit and is switched to KG below only
                            // when its stored charges match weight-based pricing.
                            sendWaybillModel.Unit = " CBM";
                            decimal unitPrice = Convert.ToDecimal(sendWaybillModel.UnitPrice);
                            string companyId = sendWaybillModel.CompanyId.ToString();
                            // The weight is converted through Transformation.ToDecimal with 3 as
                            // its second argument, and then rounded up depending on the customer's
                            // company id.
                            decimal weight = Transformation.ToDecimal(sendWaybillModel.Weight, 3);
                            // For company "2", the weight is rounded up to two decimals: 12.341
                            // becomes Ceiling(1234.1) = 1235, then 12.35. For company "1", the
                            // division and multiplication cancel before Ceiling, so 12.341 becomes
                            // 13.
                            if (companyId == "2")
                                weight = Math.Ceiling(weight * new Decimal(100)) / new Decimal(100);
                            else if (companyId == "1")
                                weight = Math.Ceiling(weight / new Decimal(1000) * new Decimal(1000)) / new Decimal(1000) * new Decimal(1000);
                            // The expected freight is the weight times the unit price, rounded to
                            // 2 decimals and then passed through RoundToNearestCash.
                            decimal freight = Math.Round(weight * unitPrice, 2);
                            decimal cashFreight = Transformation.RoundToNearestCash(freight);
                            decimal? nullable1;
                            int kgPricing;
                            // A row is treated as kg-priced only when the recomputed cash freight
                            // equals the stored Freight and ChargeVolume equals the rounded
                            // weight. A null on either side keeps CBM.
                            if (cashFreight == (nullable1 = sendWaybillModel.Freight).GetValueOrDefault() & nullable1.HasValue)
                            {
                                nullable1 = sendWaybillModel.ChargeVolume;
                                kgPricing = nullable1.GetValueOrDefault() == weight & nullable1.HasValue ? 1 : 0;
                            }
                            else
                                kgPricing = 0;
                            if (kgPricing != 0)
                            {
                                sendWaybillModel.Unit = " KG";
                                // For kg-priced rows, the unit price is divided by 1000. For
                                // example, 500 becomes 0.5.
                                sendWaybillModel.UnitPrice = sendWaybillModel.UnitPrice / new Decimal(1000);
                            }
                        }
                        
                        exportFolder = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        exportPath = string.Format("{0}\\{1}", exportFolder, ExportFilePath.ExportPath);
                        templateFile = "";
                        // The template is picked by MethodTypeName, and the same value is passed
                        // on to the exporter.
                        if (containerModel.MethodTypeName == "无体积")
                            templateFile = "Template\\东马派送单无体积模板.xlsx";
                        else
                            templateFile = "Template\\东马_派送单.xlsx";
                        templatePath = string.Format("{0}\\{1}", exportFolder, templateFile);
                        FileHelper.DeleteSpecialDirectoryData(exportPath, 5);
                        marksNumber = "";
                        // The first row's mark is used as the file-name part and passed through
                        // RemoveSpecialCharacter with "-".
                        if (!string.IsNullOrWhiteSpace(sendWaybills[0].Marks))
                            marksNumber = ExcelHeper.RemoveSpecialCharacter(sendWaybills[0].Marks, "-");
                        // With explicit waybills, the file name uses the first row's mark.
                        // Otherwise the row count is prefixed to the mark. insideNo stays empty when
                        // the container was chosen by id.
                        if (containerModel.WayBillCollection != null)
                            exportUrl = "DO_" + ExcelHeper.RemoveSpecialCharacter(insideNo, "-") + "_" + string.Format("{0}.xlsx", marksNumber);
                        else
                            exportUrl = "DO_" + ExcelHeper.RemoveSpecialCharacter(insideNo, "-") + "_" + string.Format("{0}.xlsx", sendWaybills.Count.ToString() + marksNumber);
                        exportType = ExportType.Excel;
                        // The export type is matched case-insensitively. A null or unrecognised
                        // value falls back to Excel.
                        switch (containerModel.ExportType?.ToLower())
                        {
                            case "excel":
                                exportType = ExportType.Excel;
                                break;
                            case "pdf":
                                exportType = ExportType.Pdf;
                                break;
                            default:
                                exportType = ExportType.Excel;
                                break;
                        }
                        // The value returned by the exporter replaces the local file name and
                        // becomes the method's result.
                        exportUrl = ExcelHeper.ExportSendList_DM(userSession, templatePath, string.Format("{0}\\{1}", exportPath, exportUrl), sendWaybills, exportType, containerModel.MethodTypeName);
                    }
                    else
                        throw new Exception("所选择的柜子还没有派送单信息！");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return exportUrl;
        }


    }
}
