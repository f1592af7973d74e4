/*
 * Turns selected receivables into one customer statement inside a database transaction, and
 * exports statements to Excel files built from per-destination templates; it also returns a
 * waybill's details plus its express records for API use. GenerateStatementInfoAndExport validates
 * the receivables, inserts a T_AR_STATEMENT header and T_AR_STATEMENTRECEIVABLE links, commits,
 * then hands the new statement id to ExportAccountStatement_LK. The two export methods run the
 * same statement-to-waybill join, require every row to share one destination port and one customer
 * name, and return only the generated file name. Each method opens its own SqlConnection from
 * ConfigHelper, so the statement writer must commit before the export reads its rows back.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Model;
using Dapper;
using System.Data;
using MIROVIA.Services.LY.Library;
namespace MIROVIA.Services.LY.DAL
    {
    public partial class WayBillDALHelper
        {
        /// <summary>
        /// Returns the exported file name, or an empty string when no CustomerStatementInfo is
        /// supplied. Any validation failure throws, and the transaction is then never committed.
        /// </summary>
        public static string GenerateStatementInfoAndExport(BatchReceivable batchReceivable, UserSession userSession)
            {
            //是否已经执行了 业务
            bool isDoingBusiness = false;
            //导出对账单路径
            string url = "";
            // Every failure in this block is rethrown to the caller. Nothing is logged or
            // swallowed here.
            try
                {
                // ReceivableIds is a comma-separated id string, for example "11,12". AccountPeriod
                // falls back to the current year-month in the format "yyyy-MM".
                if (string.IsNullOrWhiteSpace(batchReceivable.ReceivableIds))
                    throw new Exception($"请选择应收单");
                //如果没有传账期，默认等于当前系统年-月
                if (string.IsNullOrWhiteSpace(batchReceivable.AccountPeriod))
                    batchReceivable.AccountPeriod = DateTime.Now.ToString("yyyy-MM");
                // "11,12" becomes ["11","12"]. Dapper expands this list into the IN @ReceivableIds
                // parameters of the queries below.
                List<string> lstReceivableIds = batchReceivable.ReceivableIds.Split(',').ToList();
                IDbTransaction tx = null;
                // The transaction lives only on this connection. If anything throws before Commit,
                // the inserts stay uncommitted and are discarded when the connection is disposed.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                    string sql = "";//生成数据库操作语句
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // The duplicate checks and the inserts all run under this transaction, so the
                    // checks see the same state the inserts change.
                    tx = conn.BeginTransaction();
                    //如果当前应账已经生成了对账单，并且没有作废的则返回错误信息
                    sql = string.Format($@"select a.FNumber Number  from  T_AR_RECEIVABLE a left join T_AR_STATEMENTRECEIVABLE b on a.FId=b.FRECEIVABLEID 
                                          where a.FID in @ReceivableIds and isnull(b.FRECEIVABLEID,0)>0 ");
                    // A receivable counts as already on a statement when any
                    // T_AR_STATEMENTRECEIVABLE row points at it. The query checks no status
                    // column, so every linked receivable is reported, whatever its statement's
                    // state.
                    var lsterror = conn.Query<string>(sql, new { ReceivableIds = lstReceivableIds }, tx, true, null, null).ToList();
                    // All offending receivable numbers are joined with commas into one message, so
                    // the user sees every conflict at once.
                    if (lsterror != null && lsterror.Count > 0)
                        {
                        throw new Exception($"应收单{string.Join(",", lsterror.ToArray())}已生成对账单");
                        }
                    // When there is no customer block, the method returns before any insert is
                    // made, and the transaction is left uncommitted.
                    if (batchReceivable.CustomerStatementInfo == null || batchReceivable.CustomerStatementInfo.Count == 0)
                        return url;
                    //判断选择的应收单是否在同一个客户中
                    if (batchReceivable.CustomerStatementInfo.Count() > 1)
                        {
                        // More than one customer/currency group is rejected. From here on the list
                        // holds exactly one entry, and the loop below runs once.
                        throw new Exception($"请选择相同客户相同币别的收货单");

                        }
                    //判断收货单所有的应收单必须全部选中
                    sql = string.Format($@"SELECT
                          ar.FID AS ReceivableId,
                          sw.FNUMBER AS Number 
                        FROM
                          T_AR_RECEIVABLE ar
                          LEFT JOIN T_SAL_WAYBILL sw ON sw.FID= ar.FWAYBILLID 
                        WHERE
                          ar.FWAYBILLID IN ( SELECT FWAYBILLID FROM T_AR_RECEIVABLE WHERE FID IN @ReceivableIds ) 
                          AND ar.fid NOT IN ( SELECT FRECEIVABLEID FROM T_AR_STATEMENTRECEIVABLE )
                          and ar.FCURRENCYID=@CurrencyId");
                    // The query lists every receivable that shares a waybill with the selected
                    // ones, has the first entry's currency and is not yet on a statement. Example:
                    // waybill W owns unlinked receivables 11, 12 and 13 and the selection is
                    // "11,12", so 13 is returned.
                    List<WaybillReceivableModel> lstReceivableError = conn.Query<WaybillReceivableModel>(sql, new { ReceivableIds = lstReceivableIds, CurrencyId = batchReceivable.CustomerStatementInfo[0].CurrencyId }, tx, true, null, null).ToList();
                    if (lstReceivableError != null && lstReceivableError.Count > 0)
                        {
                        // Finds the first returned receivable whose id is not in the selection. A
                        // null ReceivableId is compared as "0". In the example above, 13 is found
                        // and the message names W's waybill number.
                        WaybillReceivableModel waybillReceivableModel = lstReceivableError.Where(w => !lstReceivableIds.Contains(w.ReceivableId.GetValueOrDefault().ToString())).FirstOrDefault();
                        if (waybillReceivableModel != null)
                            throw new Exception($"收货单{waybillReceivableModel.Number}还有应收未勾选");
                        }
                    // After the loop this holds the id of the last statement inserted. It is the
                    // only id passed on to the export.
                    int statementId = 0;//对账单ID
                    if (batchReceivable.CustomerStatementInfo != null && batchReceivable.CustomerStatementInfo.Count > 0)
                        {
                        foreach (CustomerStatementInfo c in batchReceivable.CustomerStatementInfo)
                            {
                            //插入一条对账单记录
                            sql = String.Format($@"insert T_AR_STATEMENT (FACCOUNTPERIOD,FCREATERID,FAMOUNT,FCUSTOMERID,FCURRENCYID,FSTATUS) 
                                                values (@AccountPeriod,@CreaterId,@Amount,@CustomerId,@CurrencyId,@Status);" + "SELECT SCOPE_IDENTITY();");
                            // The insert is batched with SELECT SCOPE_IDENTITY(), so one round
                            // trip returns the new statement's identity. Status is stored as the
                            // enum member's name, not its numeric value.
                            statementId = conn.QueryFirstOrDefault<int>(sql, new { AccountPeriod = batchReceivable.AccountPeriod, CreaterId = userSession.UserId, Amount = c.Amount, CustomerId = c.CustomerId, CurrencyId = c.CurrencyId, Status = WriteOffStatus.ToBeVerified.ToString() }, tx);
                            // This entry's own ReceivableIds string supplies the link rows. The
                            // top-level list is used only for validation.
                            List<string> lstReceivableId = c.ReceivableIds.Split(',').ToList();
 
                            //关联插入明细表
                            if (lstReceivableId != null && lstReceivableId.Count > 0 && statementId > 0)
                                {
                                // A single multi-row insert is built. For statementId 57 and ids
                                // "11,12" the text becomes "... values (57,11),(57,12),".
                                sql = string.Format($"insert T_AR_STATEMENTRECEIVABLE(FSTATEMENTID,FRECEIVABLEID) values ");
                                foreach (string strReceivableId in lstReceivableId)
                                    {
                                    // Each id goes through Convert.ToInt32 before being appended,
                                    // so a non-numeric id throws a FormatException and nothing is
                                    // committed. Ids that parse to a negative number are left out.
                                    if (strReceivableId != null && Convert.ToInt32(strReceivableId) >= 0)
                                        {
                                        sql += string.Format($"({statementId},{strReceivableId}),");
                                        }
                                    }
                                // Removes the trailing comma left by the last appended tuple,
                                // giving "... values (57,11),(57,12)".
                                sql = sql.Substring(0, sql.Length - 1);
                                int i = conn.Execute(sql, null, tx);
                                }
 
                            }
                        //提交事务
                        tx.Commit();
                        // The commit must happen first: the export opens a separate connection
                        // with no transaction and has to read the rows just written.
                        isDoingBusiness = true;
                        //导出前重新查询
                        url= ExportAccountStatement_LK(userSession,new WaybillReceivableModel() {StatementIds=statementId.ToString() });
                        }
                    }
                }
            catch (Exception EX)
                {
                // Rethrows the same exception object to the caller.
                throw EX;
                }
            // Holds the file name returned by the export, or an empty string when the method left
            // early.
            return url;
            }

        /// <summary>
        /// 导出对账单（按目的地选择模板）
        /// </summary>
        /// <param name="waybillReceivableModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static string ExportAccountStatement_LK(UserSession userSession, WaybillReceivableModel waybillReceivableModel)
            {
            // The export reads its own rows on a new connection, by statement id. It returns the
            // file name and writes the file into the configured export directory.
            string url = "";
            // The where clause is fixed text. The statement ids arrive only through the
            // @StatementIds list parameter.
            string whereStr = " 1=1 ";
            //处理对账单状态条件
            whereStr += " and t1.FID in @StatementIds";
            // Exceptions raised by the checks and by the Excel writer are rethrown unchanged.
            try
                {
                // StatementIds is comma-separated, like "57" or "57,58", and is split into a list
                // for Dapper.
                if (string.IsNullOrWhiteSpace(waybillReceivableModel.StatementIds))
                    throw new Exception("导出对账单必须选择对账单！");
                List<WaybillReceivableModel> lstResult = new List<WaybillReceivableModel>();
                // There is no transaction here, so only committed statement rows are read.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                    // There is one row per statement/receivable/container combination. Because the
                    // joins are all left joins, a statement with no links still gives one row
                    // whose waybill and receivable columns are null.
                    string sqlTem = string.Format($@"select t1.FID StatementId,t1.FAccountPeriod AccountPeriod,t1.FCUSTOMERID CustomerId,t4.FNUMBER as CustomerNumber
                                              ,t4.FNAME as CustomerName,t1.FStatus Status
                                            ,t1.FCURRENCYID CurrencyId,t5.FNAME CurrencyName,t5.FNUMBER CurrencyNumber,t5.FSysmBOL SysmBOL 
                                            ,t1.FNUMBER StatementNumber,t1.FWriteoffAmount WriteoffAmount,isnull(t1.FAMOUNT,0)-isnull(t1.FWriteoffAmount,0) UnverifiedAmount
											,sw.FQTY QTY,sw.FWEIGHT Weight,sw.FVOLUME Volume,sw.FGOODSNAME GoodsName,sw.FNUMBER Number
											,sw.FID WaybillId,sw.FMARKS Marks,CONVERT(nvarchar,sw.FSTORAGEDATE,23) as StorageDate
											,bsp.FNAME PortName,sw.FPORTID PortId,bsp.FNUMBER PortNumber,bss.FNAME as ShippingChannelName,sc.FINSIDENO InsideNO
											,ar.FID ReceivableId,ar.FUNITPRICE UnitPrice,ar.FAMOUNT Amount,bse.FNUMBER ExpenseTypeNumber,bse.FNAME ExpenseTypeName
                                            from T_AR_STATEMENT t1  left join T_BD_CUSTOMER t4 on t1.FCUSTOMERID=t4.FID
                                            left join T_BD_CURRENCY t5 on t1.FCURRENCYID = t5.FID
											left join T_AR_STATEMENTRECEIVABLE asr on asr.FSTATEMENTID=t1.FID
											left join T_AR_RECEIVABLE ar on asr.FRECEIVABLEID=ar.FID
											left join T_BD_SUPPORTINFO bse on bse.FID=ar.FEXPENSETYPEID
											left join T_SAL_WAYBILL sw on ar.FWAYBILLID=sw.FID
											left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FID
											left join T_SAL_CONTAINER sc on sc.FID=scw.FCONTAINERID
											left join T_BD_SUPPORTINFO bsp on bsp.FID=sw.FPORTID
                                            left join T_BD_SUPPORTINFO bss on bss.FID=sw.FSHIPPINGCHANNELID
                                            where {whereStr} order by sw.FCUSTOMERId,sw.FId ");
                    //执行查询返回结果
                    lstResult = conn.Query<WaybillReceivableModel>(sqlTem, new { StatementIds = waybillReceivableModel.StatementIds.Split(',').ToList() }, null, true, null, null).ToList();
                    // An empty result means none of the ids matched a T_AR_STATEMENT row.
                    if(lstResult.Count<=0)
                        throw new Exception("没有查相关对账单！");
                    // The first row's PortNumber is the reference. Every other row must match it
                    // exactly, and a null matches only another null.
                    string portNumberstr = lstResult[0].PortNumber;
                    foreach(WaybillReceivableModel WaybillReceivableModel in lstResult)
                        {
                        if (WaybillReceivableModel.PortNumber != portNumberstr)
                            throw new Exception("所选对账单包含不同目的地的收货单，不能导出对账单！");
                        }
                    // Both the template paths and the output folder are built under the configured
                    // ExportFilePath root.
                    string exportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);//导出的优先目录共用
                    string exportPath_Path = string.Format($"{exportPath}\\{ExportFilePath.ExportPath}");//导出对账单，共用内网配置文件API路径
                    string template_path_YN = string.Format($"{exportPath}\\{ExportFilePath.AccountStatementTemplate_XL_YN}");//印尼模板路径
                    string template_path_ML = string.Format($"{exportPath}\\{ExportFilePath.AccountStatementTemplate_XL_ML}");//马来模板路径           
                    // The output folder is passed to FileHelper.DeleteSpecialDirectoryData before
                    // the new file is written.
                    FileHelper.DeleteSpecialDirectoryData(exportPath_Path, 5);
                    url = $"DZD-{ string.Format($"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx")}";
                    //读取模板
                    string tem_path = "";
                    // 在lstResult根据客户名称分组，若 Count >1  则抛出异常，暂时只支持一起导出同客户对账单并且 获取客户名称                   
                    List<string> customerNameList= lstResult.Select(s => s.CustomerName).Distinct().ToList();
                    if(customerNameList==null|| customerNameList?.Count==0)
                        throw new Exception("导出的对账单必须有客户");
                    // Different customer names stop the export before any file is written.
                    if (customerNameList.Count > 1)
                        throw new Exception("暂时只支持一起导出同客户对账单");
                    // The final name is the customer name with special characters handled by
                    // ExcelHeper.RemoveSpecialCharacter using "-", then "-DZD-", then a 14-digit
                    // yyyyMMddHHmmss timestamp and ".xlsx".
                    url = ExcelHeper.RemoveSpecialCharacter(customerNameList[0], "-")+ "-DZD-" + string.Format($"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx");
                    // Only the port number "IDN" selects the YN template and writer. Every other
                    // value, including null, falls through to the ML template.
                    if (portNumberstr == "IDN")
                        {
                        tem_path = template_path_YN;
                        //印尼
                        ExcelHeper.ExportAccountStatement_XL_YN(userSession, tem_path, $"{exportPath_Path}\\{url}", lstResult);
                        }
                    else
                        {
                        // The ML branch passes the same rows and target path as the IDN branch;
                        // only the template and the writer method differ.
                        tem_path = template_path_ML;
                        //马来
                        ExcelHeper.ExportAccountStatement_XL_ML(userSession, tem_path, $"{exportPath_Path}\\{url}", lstResult);
                        }
                   
                    }
                }
            catch (Exception EX)
                {
                // Rethrows the same exception object to the caller.
                throw EX;
                }
            // Returns the bare file name, not the full path. The file itself was written at
            // exportPath_Path joined with this name.
            return url;
            }
        /// <summary>
        /// 导出-常规模板
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="waybillReceivableModel"></param>
        /// <returns></returns>
        public static string ExportAccountStatement_YS(UserSession userSession, WaybillReceivableModel waybillReceivableModel)
            {
            // Uses the same query and checks as ExportAccountStatement_LK, but with one template
            // for every destination, and the rows are wrapped in an AccountStatementModel.
            string url = "";
            // As in the LK export, the ids reach SQL only through the @StatementIds list
            // parameter.
            string whereStr = " 1=1 ";
            //处理对账单状态条件
            whereStr += " and t1.FID in @StatementIds";
            // Exceptions from the checks and from the Excel writer are rethrown unchanged.
            try
                {
                // StatementIds is a comma-separated id string, split into a list for Dapper below.
                if (string.IsNullOrWhiteSpace(waybillReceivableModel.StatementIds))
                    throw new Exception("导出对账单必须选择对账单！");
                // The rows are attached to this wrapper in v_ReceivableModels, which is what
                // ExcelHeper.ExportAccountStatement_YS receives.
                AccountStatementModel accountStatementModel = new AccountStatementModel();
                List<WaybillReceivableModel> lstResult = new List<WaybillReceivableModel>();
                // A plain connection with no transaction, so only committed statement rows are
                // read.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                    // This column list matches the LK query except that it does not select ar.FID,
                    // so ReceivableId is not set on these rows.
                    string sqlTem = string.Format($@"select t1.FID StatementId,t1.FAccountPeriod AccountPeriod,t1.FCUSTOMERID CustomerId,t4.FNUMBER as CustomerNumber
                                              ,t4.FNAME as CustomerName,t1.FStatus Status
                                            ,t1.FCURRENCYID CurrencyId,t5.FNAME CurrencyName,t5.FNUMBER CurrencyNumber,t5.FSysmBOL SysmBOL 
                                            ,t1.FNUMBER StatementNumber,t1.FWriteoffAmount WriteoffAmount,isnull(t1.FAMOUNT,0)-isnull(t1.FWriteoffAmount,0) UnverifiedAmount
											,sw.FQTY QTY,sw.FWEIGHT Weight,sw.FVOLUME Volume,sw.FGOODSNAME GoodsName,sw.FNUMBER Number
											,sw.FID WaybillId,sw.FMARKS Marks,CONVERT(nvarchar,sw.FSTORAGEDATE,23) as StorageDate
											,bsp.FNAME PortName,sw.FPORTID PortId,bsp.FNUMBER PortNumber,bss.FNAME as ShippingChannelName,sc.FINSIDENO InsideNO
											,ar.FUNITPRICE UnitPrice,ar.FAMOUNT Amount,bse.FNUMBER ExpenseTypeNumber,bse.FNAME ExpenseTypeName
                                            from T_AR_STATEMENT t1  left join T_BD_CUSTOMER t4 on t1.FCUSTOMERID=t4.FID
                                            left join T_BD_CURRENCY t5 on t1.FCURRENCYID = t5.FID
											left join T_AR_STATEMENTRECEIVABLE asr on asr.FSTATEMENTID=t1.FID
											left join T_AR_RECEIVABLE ar on asr.FRECEIVABLEID=ar.FID
											left join T_BD_SUPPORTINFO bse on bse.FID=ar.FEXPENSETYPEID
											left join T_SAL_WAYBILL sw on ar.FWAYBILLID=sw.FID
											left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FID
											left join T_SAL_CONTAINER sc on sc.FID=scw.FCONTAINERID
											left join T_BD_SUPPORTINFO bsp on bsp.FID=sw.FPORTID
                                            left join T_BD_SUPPORTINFO bss on bss.FID=sw.FSHIPPINGCHANNELID
                                            where {whereStr} order by sw.FCUSTOMERId,sw.FId ");
                    //执行查询返回结果
                    lstResult = conn.Query<WaybillReceivableModel>(sqlTem, new { StatementIds = waybillReceivableModel.StatementIds.Split(',').ToList() }, null, true, null, null).ToList();
                    // An empty result means none of the ids matched a T_AR_STATEMENT row.
                    if (lstResult.Count <= 0)
                        throw new Exception("没有查相关对账单！");
                    // Rows must share the first row's PortNumber even though one template serves
                    // every destination.
                    string portNumberstr = lstResult[0].PortNumber;
                    foreach (WaybillReceivableModel WaybillReceivableModel in lstResult)
                        {
                        if (WaybillReceivableModel.PortNumber != portNumberstr)
                            throw new Exception("所选对账单包含不同目的地的收货单，不能导出对账单！");
                        }
                    //转换对账单数据
                    accountStatementModel.v_ReceivableModels = lstResult;
                    // The template and output folder are both resolved under the same configured
                    // export root.
                    string exportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);//导出的优先目录共用
                    string exportPath_Path = string.Format($"{exportPath}\\{ExportFilePath.ExportPath}");//导出对账单，共用内网配置文件API路径
                    string template_path = string.Format($"{exportPath}\\{ExportFilePath.AccountStatementTemplate_YS}");//常规所有目的地模板路径          
                    // The output folder is passed to FileHelper.DeleteSpecialDirectoryData before
                    // the new file is written.
                    FileHelper.DeleteSpecialDirectoryData(exportPath_Path, 5);                                              
                    url = $"DZD-{ string.Format($"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx")}";
                    // Several statements are allowed only when they all resolve to a single
                    // distinct customer name.
                    List<string> customerNameList= lstResult.Select(s => s.CustomerName).Distinct().ToList();
                    if(customerNameList==null|| customerNameList?.Count==0)
                        throw new Exception("导出的对账单必须有客户");
                    if (customerNameList.Count > 1)
                        throw new Exception("暂时只支持一起导出同客户对账单");
                    // Built the same way as in the LK export: the cleaned customer name, "-DZD-",
                    // a yyyyMMddHHmmss timestamp and ".xlsx".
                    url = ExcelHeper.RemoveSpecialCharacter(customerNameList[0], "-") + "-DZD-" + string.Format($"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx");
                    // The workbook is written to exportPath_Path joined with the file name; only
                    // the file name is returned.
                    ExcelHeper.ExportAccountStatement_YS(userSession, template_path, $"{exportPath_Path}\\{url}", accountStatementModel);

                    }
                }
            catch (Exception EX)
                {
                // Rethrows the same exception object to the caller.
                throw EX;
                }
            // The bare file name of the written workbook.
            return url;
            }

        /// <summary>
        /// 运单详情（给API使用）
        /// </summary>
        /// <param name="Number"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static V_WayBillModelDTO QueryWayBillDetailByNumber_ByApi(string Number, UserSession userSession = null)
            {
            // If no waybill matches, the DTO created here is returned with every property at its
            // default, and no error is raised.
            V_WayBillModel v_WayBillModel = new V_WayBillModel();
            V_WayBillModelDTO v_WayBillModelDTO = new V_WayBillModelDTO();   
            try
                {
                // Only a blank number is rejected. An unknown number returns the empty DTO.
                if (string.IsNullOrWhiteSpace(Number))
                    throw new Exception("请传入运单号");
                // Both queries share this connection, and no transaction is used.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                    //查询单个
                    string sql = string.Format($@"select sw.FID Id,sw.FNUMBER Number,sw.FMARKS Marks,sw.FGoodsName GoodsName
                                                ,sw.FQTY QTY,sw.FVolume Volume
                                                ,sw.FWEIGHT Weight,Convert(nvarchar,sw.FStorageDate,20)  StorageDate
                                                ,sw.FREMARKS Remarks,sw.FCompanyId CompanyId,sw.FPORTID PortId,sw.FSTOCKID StockId
                                                ,sw.FADDRESS Address,sw.FTEL Tel,sw.FPOSTCODE PostCode
											  ,sw.FDELIVERYEXPRESSNO DELIVERYEXPRESSNO,sw.FCustomerId CustomerId ,bc.FNAME CustomerName,bc.FNUMBER CustomerNumber
                                              ,sw.FSALERID SalerId,bs.FNAME SalerName,sw.FSHIPPINGCHANNELID ShippingChannelId
                                               ,bss.FNAME ShippingChannelName,bss.FENAME ShippingChannelEName
                                                from T_SAL_WAYBILL sw 
                                                left join T_BD_CUSTOMER bc on bc.FID=sw.FCustomerId
                                                left join T_BD_STAFF bs on bs.FID=sw.FSalerId
                                                left join T_BD_SUPPORTINFO bss on bss.FId=sw.FSHIPPINGCHANNELID
                                                where  (sw.FNumber=@Number or Convert(nvarchar,sw.FID)=@Number)  order by sw.FId desc;");
                    // The parameter is matched against the waybill number and also against the id
                    // rendered as text. With ORDER BY FId DESC, the newest matching waybill is the
                    // one returned.
                    v_WayBillModel = conn.QueryFirstOrDefault<V_WayBillModel>(sql, new { Number = Number });
                    if (v_WayBillModel!=null)
                        {
                        //运单和物流信息关联表
                        sql = string.Format($@"select t1.FID as WayBillId,t3.FEXPRESSNO as ExpressNO,Convert(varchar,t1.FCREATEDATE,120) as CreateDate,
                                             Convert(varchar,t3.FStorageDate,120) as StorageDate,t3.FRemarks as Remarks,t3.FGOODSNAME GoodsName,
                                            case t3.FEXPRESSTYPE when '大件货' then '大' else '' end +t3.FSHELFNO as ShelfNO ,t3.FStatus as Status,t3.FID as ExpressId ,
                                            t3.FMarks as ShippingMarksNumber ,t3.FBatchNumber as BatchNumber,t3.FExpressCompany as ExpressCompany,FPCS as PCS
                                             ,t4.Volume,t4.Weight,  t5.ImageId  from T_SAL_WAYBILL t1 
                                                        inner join T_SAL_WAYBILL_E t2 on t1.FID=t2.FWAYBILLID
                                                        inner join T_SAL_DELIVERYEXPRESS t3 on t2.FEXPRESSID=t3.FID
                        left join (select FEXPRESSID,sum(FVolume) as Volume,sum(FWeight) as Weight from T_SAL_DELIVERYEXPRESS_V group BY FEXPRESSID) t4 on t4.FEXPRESSID=t3.FId
                        left join (select FEXPRESSID, max(FID) as ImageId from T_SAL_DELIVERYEXPRESS_I group by FEXPRESSID) as t5 on t3.FId=t5.FEXPRESSID                                 
                                                        where t1.FID=@Id order by t3.FID desc;");

                        // The inner joins through T_SAL_WAYBILL_E mean a waybill with no linked
                        // express records gets an empty list. Volume and Weight are sums over each
                        // express's T_SAL_DELIVERYEXPRESS_V rows, and ImageId is the largest image
                        // FID per express.
                        List<WayBillExpressModel> lstGoods=conn.Query<WayBillExpressModel>(sql, new { Id = v_WayBillModel.Id }).ToList();
                        // The list is replaced by lstGoods on the next line, so after this block
                        // ExpressCollection always holds the query result.
                        if (v_WayBillModel.ExpressCollection == null)
                            v_WayBillModel.ExpressCollection = new List<WayBillExpressModel>();
                        v_WayBillModel.ExpressCollection = lstGoods;
                        #region 返回信息到DTO
                        // This is the same object, not a copy. Properties the first query did not
                        // select, such as City, Consignees or FeeCollection, carry whatever value
                        // V_WayBillModel gives them by default.
                        V_WayBillModel v_WayBillModelNew = v_WayBillModel;
                        v_WayBillModelDTO.Address = v_WayBillModelNew.Address;
                        v_WayBillModelDTO.City = v_WayBillModelNew.City;
                        v_WayBillModelDTO.Consignees = v_WayBillModelNew.Consignees;
                        v_WayBillModelDTO.CreateDate = v_WayBillModelNew.CreateDate;
                        v_WayBillModelDTO.customerid = v_WayBillModelNew.CustomerId;
                        v_WayBillModelDTO.CustomerName = v_WayBillModelNew.CustomerName;
                        v_WayBillModelDTO.CustomerNumber = v_WayBillModelNew.CustomerNumber;
                        v_WayBillModelDTO.CustRemarks = v_WayBillModelNew.CustRemarks;
                        v_WayBillModelDTO.EstimatedArrivalDate = v_WayBillModelNew.EstimatedArrivalDate;
                        v_WayBillModelDTO.expresscollection = v_WayBillModelNew.ExpressCollection;
                        v_WayBillModelDTO.feecollection = v_WayBillModelNew.FeeCollection;
                        v_WayBillModelDTO.GoodsName = v_WayBillModelNew.GoodsName;
                        v_WayBillModelDTO.GoodsNatureId = v_WayBillModelNew.GoodsNatureId;
                        v_WayBillModelDTO.GoodsNatureName = v_WayBillModelNew.GoodsNatureName;
                        v_WayBillModelDTO.Id = v_WayBillModelNew.Id;
                        v_WayBillModelDTO.InsideNO = v_WayBillModelNew.InsideNO;
                        v_WayBillModelDTO.LoadingDate = v_WayBillModelNew.LoadingDate;
                        v_WayBillModelDTO.Number = v_WayBillModelNew.Number;
                        v_WayBillModelDTO.PackedDate = v_WayBillModelNew.PackedDate;
                        v_WayBillModelDTO.PortId = v_WayBillModelNew.PortId;
                        v_WayBillModelDTO.PortName = v_WayBillModelNew.PortName;
                        v_WayBillModelDTO.Postcode = v_WayBillModelNew.Postcode;
                        v_WayBillModelDTO.QTY = v_WayBillModelNew.QTY;
                        v_WayBillModelDTO.ShippingChannelId = v_WayBillModelNew.ShippingChannelId;
                        v_WayBillModelDTO.ShippingChannelName = v_WayBillModelNew.ShippingChannelName;
                        v_WayBillModelDTO.ShippingMethodId = v_WayBillModelNew.ShippingMethodId;
                        v_WayBillModelDTO.ShippingMethodName = v_WayBillModelNew.ShippingMethodName;
                        v_WayBillModelDTO.StartDate = v_WayBillModelNew.StartDate;
                        v_WayBillModelDTO.State = v_WayBillModelNew.State;
                        v_WayBillModelDTO.Status = v_WayBillModelNew.Status;
                        v_WayBillModelDTO.StorageDate = v_WayBillModelNew.StorageDate;
                        v_WayBillModelDTO.Tel = v_WayBillModelNew.Tel;
                        v_WayBillModelDTO.TrackNo = v_WayBillModelNew.TrackNo;
                        v_WayBillModelDTO.Volume = v_WayBillModelNew.Volume;
                        v_WayBillModelDTO.volumecollection = v_WayBillModelNew.VolumeCollection;
                        v_WayBillModelDTO.Weight = v_WayBillModelNew.Weight;
                        v_WayBillModelDTO.EndDeliveryId = v_WayBillModelNew.EndDeliveryId;
                        // The DTO's OrderStatus is filled from the model's PaymentStatus.
                        v_WayBillModelDTO.OrderStatus = v_WayBillModelNew.PaymentStatus;
                        // This sets the same list again. expresscollection therefore holds the
                        // second query's rows.
                        v_WayBillModelDTO.expresscollection = lstGoods;
                        #endregion
                        }
                    
                    }
                }
            catch (Exception EX)
                {
                // Rethrows the same exception object to the caller.
                throw EX;
                }
            // Returns the filled DTO, or the default-valued one when no waybill matched.
            return v_WayBillModelDTO;
            }

        }
    }
