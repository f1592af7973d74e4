/*
 * Turns a batch of receivable records into customer statements, and reads one waybill with its
 * receivables. GenerateStatementInfo validates the batch and rejects receivables that already
 * belong to a statement. It then opens one connection and transaction. For each customer it gives
 * a statement a month-based number, inserts it with shipment details summed from the linked
 * waybills and containers, and links its receivables and bank accounts. It commits once at the end
 * and then writes an operation log. QueryWayBillReceivableById reads a waybill header and then
 * every receivable that points at that waybill.
 */
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {

        /// <summary>
        /// Creates one statement per entry in CustomerStatementInfo and returns true after the
        /// commit. Any validation, parsing or SQL failure throws to the caller. The comma-separated
        /// ReceivableIds and BankAccount inputs are required, while AccountPeriod falls back to
        /// today as yyyy-MM-dd.
        /// </summary>
        public static bool GenerateStatementInfo(BatchReceivable batchReceivable, UserSession userSession)
        {
            bool result = false;

            try
            {
                if (string.IsNullOrWhiteSpace(batchReceivable.ReceivableIds))
                {
                    throw new Exception(string.Format("请选择应收单"));
                }

                if (string.IsNullOrWhiteSpace(batchReceivable.AccountPeriod))
                {
                    batchReceivable.AccountPeriod = DateTime.Now.ToString("yyyy-MM-dd");
                }

                if (string.IsNullOrWhiteSpace(batchReceivable.BankAccount))
                {
                    throw new Exception(string.Format("请选择对账单的银行账户"));
                }

                logger.Info("GenerateStatementInfo生成对账单，参数：" + StringUtils.JsonToString(batchReceivable));

                List<string> StatementBanks = batchReceivable.BankAccount.Split(',').ToList();
                List<string> ReceivableIds = batchReceivable.ReceivableIds.Split(',').ToList();
                // Parsing each id with Convert.ToInt64 throws FormatException on any non-numeric
                // or empty entry, such as one left by a trailing comma. The IN list is rebuilt
                // only from parsed numbers before it is formatted into the SQL text below.
                string ReceivableIdList = string.Join(",", ReceivableIds.Select(r => Convert.ToInt64(r)));


                IDbTransaction tran = null;
                long OperateBillID = 0;
                string sql = "";
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    sql = "";
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    // Every query and insert below passes this transaction. If anything throws
                    // before Commit, leaving the using block disposes the connection and the
                    // uncommitted work is rolled back.
                    tran = conn.BeginTransaction();

                    // A receivable counts as already billed when a T_AR_STATEMENTRECEIVABLE row
                    // references it. Any such hit aborts the whole batch, and the message lists
                    // their FNumber values.
                    sql = string.Format(@"select a.FNumber Number  from  T_AR_RECEIVABLE a left join T_AR_STATEMENTRECEIVABLE b on a.FId=b.FRECEIVABLEID 
                                          where a.FID in ({0}) and isnull(b.FRECEIVABLEID,0)>0 ", ReceivableIdList);

                    List<string> WaybillNumbers = conn.Query<string>(sql, null, tran).ToList();
                    if (WaybillNumbers != null && WaybillNumbers.Count > 0)
                    {
                        throw new Exception(string.Format("应收单{0}已生成对账单", string.Join(",", WaybillNumbers.ToArray())));
                    }

                    // Because of the container joins, a waybill in several containers gives one
                    // row per container for the same receivable. The later string joins use
                    // Distinct, so repeated numbers appear once. Dates come back as nvarchar style
                    // 23 (yyyy-mm-dd), so the string Min below orders them chronologically.
                    sql = string.Format(@"SELECT
                          ar.FID AS ReceivableId,
                          sw.FNUMBER AS Number ,
                          sw.FMARKS as Marks,
                          sw.FCreateDate as CreateDate,
                          sc.FINSIDENO as InsideNO,
                         sc.FEXTERNALNO as ExternalNO,
                        CONVERT(nvarchar, sc.FLOADINGDATE, 23 )  LoadingDate,
                        CONVERT ( nvarchar, sc.FSTARTDATE, 23 )  StartDate,
                        CONVERT ( nvarchar,sc.FESTIMATEDARRIVALDATE, 23 ) EstimatedArrivalDate
                        FROM
                          T_AR_RECEIVABLE ar
                          LEFT JOIN T_SAL_WAYBILL sw ON sw.FID= ar.FWAYBILLID 
                          left join T_SAL_CONTAINER_W scw on sw.FID=scw.FWAYBILLID
                          LEFT JOIN T_SAL_CONTAINER sc ON sc.FID= scw.FCONTAINERID 
                        WHERE
                          ar.FID in ({0}) ", ReceivableIdList);

                    List<ContainerModel> waybills = conn.Query<ContainerModel>(sql, null, tran).ToList();

                    string marks = "";
                    string CreateDate = "";
                    string Insiders = "";
                    string outsides = "";
                    string startPointTime = null;
                    string estimatedArrivalTime = null;
                    string LoadingTime = null;
                    if (!string.IsNullOrWhiteSpace(batchReceivable.FormNO) && batchReceivable.FormNO == "FCL")
                    {
                        sql = string.Format(@"SELECT
                          ar.FID AS ReceivableId,
                          sc.FINSIDENO AS Number 
                        FROM
                          T_AR_RECEIVABLE ar
                          LEFT JOIN T_SAL_CONTAINER sc ON sc.FID= ar.FCONTAINERID 
                        WHERE
                          ar.FCONTAINERID IN ( SELECT FCONTAINERID FROM T_AR_RECEIVABLE WHERE FID IN ( {0} ) ) 
                          AND ar.fid NOT IN ( SELECT FRECEIVABLEID FROM T_AR_STATEMENTRECEIVABLE )", ReceivableIdList);
                    }


                    // With no customer entries nothing is inserted. The transaction still commits,
                    // true is returned, and the log is written with bill id 0.
                    if (batchReceivable.CustomerStatementInfo != null && batchReceivable.CustomerStatementInfo.Count > 0)
                    {
                        foreach (CustomerStatementInfo customer in batchReceivable.CustomerStatementInfo)
                        {
                            DateTime now1 = DateTime.Now;
                            // Gives "MS-", then the three-letter English month abbreviation, then
                            // the four-digit year of the current time. The customer's FNUMBER is
                            // appended when found, and the whole text is uppercased, so two
                            // customers in the same month get different bases.
                            string number = "MS-" + now1.ToString("MMMyyyy", CultureInfo.CreateSpecificCulture("en-GB"));

                            sql = "select FNUMBER from T_BD_CUSTOMER where fid=@CustomerId";
                            List<dynamic> cutomerResult = conn.Query<dynamic>(sql, new { CustomerId = customer.CustomerId }, tran).ToList();

                            if (cutomerResult != null && cutomerResult.Count > 0)
                            {
                                number += "-" + cutomerResult[0].FNUMBER;
                            }

                            number = number.ToUpper();

                            sql = "select Max(FNUMBER) from T_AR_STATEMENT where FNUMBER = @Number or FNUMBER like @NumberPrefix";

                            // Max is taken by string order over this exact number and the numbers
                            // that add a one-character suffix to it, so it is the highest letter
                            // suffix.
                            string sequence = conn.QueryFirstOrDefault<string>(sql, new { Number = number, NumberPrefix = number + "-_" }, tran);
                            // Example with base N: no match keeps N, and a max equal to N yields
                            // N-A. A max of N-B takes the last dash segment "B", adds one to get
                            // 'C', drops the final two characters "-B" and appends "-C", giving
                            // N-C. If the last segment is not one character, Convert.ToChar throws
                            // and the catch keeps 'A'.
                            if (!string.IsNullOrWhiteSpace(sequence))
                            {
                                if (sequence == number)
                                {
                                    number = sequence + "-A";
                                }
                                else
                                {
                                    string[] sequences = sequence.Split('-');
                                    if (sequences.Length > 1)
                                    {
                                        char newSequence = 'A';

                                        try
                                        {
                                            newSequence = Convert.ToChar(Convert.ToChar(sequences[sequences.Length - 1]) + 1);
                                        }
                                        catch (Exception)
                                        {
                                        }

                                        number = sequence.Substring(0, sequence.Length - 2) + "-" + newSequence;
                                    }
                                }
                            }

                            // SCOPE_IDENTITY returns the identity created by this insert in the
                            // same batch, which becomes the new statement id.
                            sql = $@"insert T_AR_STATEMENT (FACCOUNTPERIOD,FCREATERID,FAMOUNT,FCUSTOMERID,FCURRENCYID,FSTATUS,FNumber,FRemarks,FCreateDate,FISORIGINAL
                                            ,FWAYBILLNUMBER,FMARKS,FINSIDENO,FEXTERNALNO,FLOADINGDATE,FSTARTDATE,FESTIMATEDARRIVALDATE) 
                                            values (@FACCOUNTPERIOD,@FCREATERID,@FAMOUNT,@FCUSTOMERID,@FCURRENCYID,@FSTATUS
                                            ,@FNumber,@FRemarks,@FCreateDate,@IsOriginal
                                            ,@WaybillNumber,@Marks,@InsideNO,@ExternalNO,@LoadingDate,@StartDate,@EstimatedArrivalDate);
                                            SELECT SCOPE_IDENTITY();";

                            // This customer's own receivable ids, compared as strings against the
                            // container rows and the StatementReceivable entries. An id written as
                            // "07" would therefore not match 7.
                            List<string> lstCustomerReceivableIds = customer.ReceivableIds.Split(',').ToList();

                            // Each value is restricted to rows whose receivable belongs to this
                            // customer. Waybill numbers, marks, inside and external numbers are
                            // joined with commas. The three dates take the earliest string among
                            // those rows. The values reach the insert as WaybillNumber, Marks,
                            // InsideNO, ExternalNO, LoadingDate, StartDate and
                            // EstimatedArrivalDate, in that order.
                            if (waybills != null && waybills.Count > 0)
                            {
                                marks = string.Join(",", waybills.Where(w => lstCustomerReceivableIds.Contains(w.ReceivableId.ToString())).Select(s => s.Number).Distinct());
                                CreateDate = string.Join(",", waybills.Where(w => lstCustomerReceivableIds.Contains(w.ReceivableId.ToString())).Select(s => s.Marks).Distinct());
                                Insiders = string.Join(",", waybills.Where(w => lstCustomerReceivableIds.Contains(w.ReceivableId.ToString())).Select(s => s.InsideNO).Distinct());
                                outsides = string.Join(",", waybills.Where(w => lstCustomerReceivableIds.Contains(w.ReceivableId.ToString())).Select(s => s.ExternalNO).Distinct());
                                startPointTime = waybills.Where(w => lstCustomerReceivableIds.Contains(w.ReceivableId.ToString())).Select(s => s.LoadingDate).Min();
                                estimatedArrivalTime = waybills.Where(w => lstCustomerReceivableIds.Contains(w.ReceivableId.ToString())).Select(s => s.StartDate).Min();
                                LoadingTime = waybills.Where(w => lstCustomerReceivableIds.Contains(w.ReceivableId.ToString())).Select(s => s.EstimatedArrivalDate).Min();
                            }
                            // For this one login company, a missing loading date is replaced by
                            // the latest waybill CreateDate. That latest date is taken over all
                            // rows of the batch, not only this customer's rows.
                            if (userSession.LoginCompany == "gartemex")
                            {
                                if (string.IsNullOrEmpty(startPointTime))
                                {
                                    startPointTime = waybills.Select(s => s.CreateDate).Max();
                                }
                            }

                            // The identity is read as int and widened to long. BillDate, when
                            // given, is stored as the creation date, otherwise the current time as
                            // yyyy-MM-dd HH:mm:ss.
                            long statementId = conn.QueryFirstOrDefault<int>(sql, new
                            {
                                FACCOUNTPERIOD = batchReceivable.AccountPeriod,
                                FCREATERID = userSession.UserId,
                                FAMOUNT = customer.Amount,
                                FCUSTOMERID = customer.CustomerId,
                                FCURRENCYID = customer.CurrencyId,
                                FSTATUS = WriteOffStatus.ToBeVerified,
                                FNumber = number,
                                FRemarks = batchReceivable.Remark,
                                FCreateDate = string.IsNullOrWhiteSpace(batchReceivable.BillDate) ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") : batchReceivable.BillDate,
                                IsOriginal = batchReceivable.IsOriginal,
                                WaybillNumber = marks,
                                Marks = CreateDate,
                                InsideNO = Insiders,
                                ExternalNO = outsides,
                                LoadingDate = startPointTime,
                                StartDate = estimatedArrivalTime,
                                EstimatedArrivalDate = LoadingTime
                            }, tran);

                            // Only the last customer's statement id survives the loop, so the
                            // operation log records that single id even when several statements
                            // were made.
                            OperateBillID = statementId;

                            if (lstCustomerReceivableIds != null && lstCustomerReceivableIds.Count > 0 && statementId > 0)
                            {
                                sql = string.Format($@"insert T_AR_STATEMENTRECEIVABLE(FSTATEMENTID,FRECEIVABLEID,FAMOUNT) values ");
                                DynamicParameters receivableParams = new DynamicParameters();
                                receivableParams.Add("StatementId", statementId);
                                int rowIndex = 0;

                                foreach (string ReceivableId in lstCustomerReceivableIds)
                                {
                                    // The amount comes from the StatementReceivable entry whose
                                    // ReceivableIds equals this single id exactly. Ids with no
                                    // such entry are left out of the link rows.
                                    CustomerStatementInfo receivable= batchReceivable.StatementReceivable.FirstOrDefault(r=>r.ReceivableIds==ReceivableId);
                                    // Convert.ToInt32 throws on a non-numeric id, which aborts the
                                    // batch, and negative ids are skipped.
                                    if (ReceivableId != null && Convert.ToInt32(ReceivableId) >= 0&&receivable!=null)
                                    {
                                        // Each kept id adds its own numbered placeholders. Two
                                        // kept ids give
                                        // "(@StatementId,@ReceivableId0,@Amount0),(@StatementId,@ReceivableId1,@Amount1),"
                                        // before the trailing comma is cut.
                                        sql += $"(@StatementId,@ReceivableId{rowIndex},@Amount{rowIndex}),";
                                        receivableParams.Add("ReceivableId" + rowIndex, Convert.ToInt32(ReceivableId));
                                        receivableParams.Add("Amount" + rowIndex, receivable.Amount);
                                        rowIndex++;
                                    }
                                }
                                // Guarding on rowIndex avoids executing the bare "values" prefix
                                // when every id was skipped. One multi-row insert then links all
                                // kept receivables.
                                if (rowIndex > 0)
                                {
                                    sql = sql.Substring(0, sql.Length - 1);

                                    int ReceivableResult = conn.Execute(sql, receivableParams, tran);
                                }
                            }

                            // The same bank accounts from the batch are linked to every customer's
                            // statement. The ids are checked numerically with Convert.ToInt32 and
                            // then written into the SQL text as given.
                            if (StatementBanks != null && StatementBanks.Count > 0)
                            {
                                sql = string.Format($@"insert T_AR_STATEMENT_BANK(FSTATEMENTID,FACCOUNTID) values ");
                                foreach (string BankId in StatementBanks)
                                {
                                    if (BankId != null && Convert.ToInt32(BankId) >= 0)
                                    {
                                        sql += $"({statementId},{BankId}),";
                                    }
                                }
                                // Removes the comma left after the last value tuple.
                                sql = sql.Substring(0, sql.Length - 1);

                                int BankResult = conn.Execute(sql, null, tran);
                            }
                        }
                    }
                    // A single commit covers every customer, so a failure on any customer discards
                    // the statements already built for earlier ones.
                    tran.Commit();
                    result = true;

                    if (result == true)
                    {
                        // The log runs after the commit on the same connection but outside the
                        // transaction. If logging throws, the statements stay saved while the
                        // caller still receives the exception.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = OperateBillID,
                            TableName = "T_AR_STATEMENT",
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "生成对账单",
                            Contents = string.Format("应收Id{0}生成对账单", batchReceivable.ReceivableIds),
                            JsonData = "",
                            Remarks = ""
                        }, conn);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrowing with throw ex resets the exception's stack trace to this line.
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Returns a waybill's details with its receivables, or null when no waybill has the given
        /// id. An empty Id throws before any connection is opened.
        /// </summary>
        public static WaybillReceivableDetails QueryWayBillReceivableById(UserSession userSession, string Id)
        {
            WaybillReceivableDetails waybillInfo = new WaybillReceivableDetails();

            if (string.IsNullOrWhiteSpace(Id))
            {
                throw new Exception("请传入运单号");
            }

            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    string sql = "";

                    // The container joins can return one row per container for the waybill. The
                    // ORDER BY columns are equal across those rows, so which container's InsideNO
                    // and loading date are read is not fixed. Two columns share the CreateDate
                    // alias, and the second one prefers the container loading date over the
                    // waybill's own date.
                    sql = @"SELECT
                              t1.FId AS Id,
                              t1.FNUMBER AS Number,
                              t4.FID as CustomerId,
                              t4.FNUMBER AS CustomerNumber,
                              t4.FNAME AS CustomerName,
                              t1.FQTY AS QTY,
                              t1.FWEIGHT AS Weight,
                              t1.FCustomerId AS CustomerId,
                              t1.FSHIPPINGCHANNELID AS ShippingChannelId,
                              t1.FVolume AS Volume,
                              t1.FRemarks AS Remarks,
                              t1.FCREATEDATE as CreateDate,
                              t6.FNUMBER AS ShippingChannelNumber,
                              t6.FNAME AS ShippingChannelName,
                              CONVERT ( nvarchar, t1.FSTORAGEDATE, 20 ) AS StorageDate,
                              t1.FCOMPANYID AS CompanyId,
                              t7.FCOMPANYNAME AS CompanyName,
                              t1.FMARKS AS Marks,
                              t1.FMARKS AS CustomerMarks,
                              t1.FGoodsName AS GoodsName,
                               CONVERT ( nvarchar, isnull(sc.FLOADINGDATE, t1.FCreateDate), 20 ) AS CreateDate,--t1.FCreateDate AS CreateDate,
                              t1.FStatus AS Status,
                              t1.FSALERID AS SalerId,
                              t8.FName AS SalerName,
                              sc.FINSIDENO InsideNO,
                              t6.FBillingMethod BillingMethod,
                              t12.FName PortName,
                              t1.FSTOCKID STOCKID,
                              t9.FNAME STOCKNAME 
                            FROM
                              T_SAL_WAYBILL t1
                              LEFT JOIN T_BD_CUSTOMER t4 ON t1.FCUSTOMERID= t4.FID
                              LEFT JOIN T_BD_SHIPPINGCHANNELENTRY t6 ON t1.FShippingChannelId= t6.FID
                              LEFT JOIN T_BD_COMPANY t7 ON t1.FCOMPANYID= t7.FID
                              LEFT JOIN T_BD_STAFF t8 ON t1.FSALERID= t8.FID
                              LEFT JOIN T_BD_WAREHOUSE t9 ON t1.FSTOCKID= t9.FID
                              LEFT JOIN T_SAL_CONTAINER_W scw ON scw.FWAYBILLID= t1.FID
                              LEFT JOIN T_SAL_CONTAINER sc ON sc.FID= scw.FCONTAINERID
                              LEFT JOIN T_BD_SUPPORTINFO t12 ON t1.FPortId= t12.FID 
                            WHERE
                              t1.FId= @Id 
                            ORDER BY
                              t1.FSTORAGEDATE DESC,
                              t1.FId DESC;";

                    // QueryFirstOrDefault returns null when no row matches, which replaces the
                    // empty object created above, so callers must handle null.
                    waybillInfo = conn.QueryFirstOrDefault<WaybillReceivableDetails>(sql, new { Id });
                    if (waybillInfo != null)
                    {
                        waybillInfo.ReceivableList = new List<ReceivableInfoModel>();
                        // Exchange rate and calculate type default to 1 when null. PayTypeName is
                        // empty for a null, empty or '0' pay type, '到付' (collect) for '1', and
                        // '预付' (prepaid) for any other value.
                        sql = $@"select t1.FNUMBER Number,t1.FID Id,t1.FWriteoffStatus WriteoffStatus,t1.FAMOUNT Amount,t1.FUnitPrice UnitPrice,t1.FPAYTYPE PayType
                                                ,t1.FAUDITSTATUS AuditStatus,t1.FREMARKS Remarks,t1.FCURRENCYID CurrencyId,t1.FCHARGEQUANTITY ChargeQuantity
                                                ,t2.FNAME CurrencyName,t2.FNUMBER CurrencyNumber,t2.FSysmBOL SysmBOL,isnull(t1.FEXCHANGERATE,1) ExchangeRate
                                                ,t1.FExpenseTypeId ExpenseTypeId,t3.FNAME ExpenseTypeName ,t4.FID AS CustomerId, t4.FNAME as CustomerName
                                                ,t4.FCURRENCYID CustomerCurrencyId,t5.FNAME CustomerCurrencyName,t5.FNUMBER CustomerCurrencyNumber,t5.FSysmBOL CustomerSysmBOL 
                                                ,t1.FCHARGEUNIT ChargeUnit,t6.FName ChargeUnitName,ISNULL(t1.FCalculateType, 1) AS CalculateType
                                                ,CONVERT(nvarchar,t1.FCreateDate,23) as CreateDate,
                                      (case when (isnull(t1.FPAYTYPE,'') = ''or isnull(t1.FPAYTYPE,'')='0') then '' else case when isnull(t1.FPAYTYPE,'') = '1' then '到付' else '预付' end end) AS PayTypeName
                                                from T_AR_RECEIVABLE t1 
                                                left join T_BD_CURRENCY t2 on t1.FCURRENCYID = t2.FID
                                                left join T_BD_SUPPORTINFO t3 on t1.FExpenseTypeId=t3.FID
                                                left join T_BD_CUSTOMER t4 on t1.FCUSTOMERID=t4.FID 
                                                left join T_BD_CURRENCY t5 on t4.FCURRENCYID = t5.FID
                                                left join T_BD_SUPPORTINFO t6 on t1.FCHARGEUNIT=t6.FID
                                                where FWAYBILLID=@WaybillId ";
                            // Every receivable is loaded whatever its write-off or audit status,
                            // matched on the id read back from the header row.
                            waybillInfo.ReceivableList = conn.Query<ReceivableInfoModel>(sql, new { WaybillId = waybillInfo.Id }).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return waybillInfo;
        }

    }
}
