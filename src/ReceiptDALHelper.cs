/*
 * Updates and searches receipt records in SQL Server through Dapper. ModifyReceipt checks currency
 * and audit state, then updates T_AR_RECEIPT in one transaction. It refuses the change when linked
 * waybills have spent points, then rebuilds the receipt-to-waybill link rows and resets and
 * reapplies write-off status on those waybills' fee rows before committing. QueryReceipt takes
 * filter values out of the model and turns them into WHERE text. It then either returns count SQL
 * in the platform field or runs a join of V_AR_Receipt with customers and per-receipt aggregated
 * waybill data. Each call opens its own connection, and the methods share no state.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ReceiptDALHelper
    {
        /// <summary>
        /// Returns true only after the commit. Every validation failure throws before the commit,
        /// so disposing the connection ends the open transaction and none of its writes are kept.
        /// </summary>
        public static bool ModifyReceipt(ReceiptModel receiptModel)
        {
            bool status = false;
            IDbTransaction tran = null;
            try
            {
                // The returned model supplies the SET text (UpdateField) and the key condition
                // (PKField) spliced into the update. A null model or an empty PKField throws
                // before any connection is opened, so an update never runs without a key
                // condition.
                SearchFormateModel sfModel = CommonFunctionHelper.GetSearchFormate(receiptModel);
                if (sfModel == null)
                {
                    throw new Exception("更新内容不能为空！");
                }
                if (string.IsNullOrWhiteSpace(sfModel.PKField))
                {
                    throw new Exception("更新时不能没有主键！");
                }
                using (SqlConnection sqlConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConn.State == ConnectionState.Closed)
                    {
                        sqlConn.Open();
                    }
                    // Every command below passes tran, because SqlClient rejects commands on a
                    // connection that has a pending local transaction unless they carry it.
                    tran = sqlConn.BeginTransaction();
                    // The currency check runs only when both ids are positive; a CurrencyId of 0
                    // skips it entirely.
                    if (receiptModel.CurrencyId>0 && receiptModel.CustomerId > 0)
                    {
                        //判断选择的收款记录币别与客户币别是否相同，相同则为现结
                        var sql = string.Format(@"select CurrencyId from V_BD_CUSTOMER where Id=@CustomerID");
                        // QueryFirstOrDefault<long> yields 0 when no customer row matches, so an
                        // unknown customer with a receipt currency of 2 compares 0 to 2 and
                        // throws.
                        var CurrencyId = sqlConn.QueryFirstOrDefault<long>(sql, new
                        {  CustomerID = receiptModel.CustomerId}, tran);
                        if (CurrencyId != receiptModel.CurrencyId)
                        {
                            logger.Info("ModifyReceipt选择币别与客户币别不同请确认！"+ StringUtils.JsonToString(receiptModel));
                            throw new Exception("选择币别与客户币别不同请确认！");
                        }
                    }
                    var sqlText = "";
                    // The audited lock applies only when the model carries no AuditStatus. A
                    // request that sets AuditStatus goes straight to the update.
                    if (receiptModel.AuditStatus==null)
                    {
                            //用于判断如果已审核，不可操作
                            sqlText = string.Format(@"select FID as Id from T_AR_RECEIPT where FId=@Id and FAuditStatus='1';");
                            // Yields 0 when no audited row with this Id exists, so any positive
                            // result means the receipt is already audited.
                            var Id = sqlConn.QueryFirstOrDefault<long>(sqlText,
                                new {  receiptModel.Id}, tran);
                            if (Id > 0)
                            {
                            logger.Info("ModifyReceipt收款记录已审核不可修改，请反审核后再修改！" + StringUtils.JsonToString(receiptModel));
                            throw new Exception("收款记录已审核不可修改，请反审核后再修改！！");
                        }

                    }
                    // Parameters are bound by name from receiptModel's properties, so every @name
                    // inside the UpdateField and PKField fragments must match a model property.
                    sqlText = string.Format(@"Update T_AR_RECEIPT set {0}
                                                                where  {1};",
                     sfModel.UpdateField, sfModel.PKField);
                    // sqlstatus holds the affected row count. When it is 0, the link rebuild below
                    // is skipped, but the transaction still commits and the method returns true.
                    int sqlstatus = sqlConn.Execute(sqlText, receiptModel, tran);


                    //判断收款记录关联的运单是否使用过积分
                    sqlText = string.Format(@"select FWAYBILLID from T_BD_POINTSRECORD where FINTEGRAL<0 and FWAYBILLID in (select FWAYBILLID from  T_SAL_WAYBILL_R where FRECEIPTID=@ReceiptId )");
                    // This reads the links as they stand before the rebuild below. Because it runs
                    // inside the transaction after the update, throwing here also discards that
                    // update.
                    var lst = sqlConn.Query<long>(sqlText, new { ReceiptId = receiptModel.Id }, tran, true).ToList();
                    if (lst != null && lst.Count > 0)
                    {
                        logger.Info("ModifyReceipt收款记录关联的运单{0}有使用积分不能修改！" + string.Join(",", lst));
                        throw new Exception("收款记录关联的运单有使用积分不能修改只能作废！或者审核");
                    }


                    // The link rows and write-off status are rebuilt only when the update matched
                    // at least one row.
                    if (sqlstatus > 0)//客户修改只是充值类型，不会影响运单的核销数据，如果金额修改也会影响水单的值，故核销数据需要根据水单来更新
                    {
                        #region 先把以前的收款记录核销状态都改为空
                        // This reset has to run before the delete below, because its subquery
                        // finds the waybills through the current link rows. Fee rows already at
                        // Complete, or belonging to another customer, keep their status.
                        sqlText = string.Format(@"update T_SAL_WAYBILL_FEE set FWRITEOFFSTATUS='' where FWAYBILLID in (select FWAYBILLID from  T_SAL_WAYBILL_R where FRECEIPTID=@ReceiptId )and FWRITEOFFSTATUS<>@Complete and FCUstomerId=@CUstomerId");
                        sqlConn.Execute(sqlText, new { Complete = WriteOffStatus.Complete, ReceiptId = receiptModel.Id, CUstomerId = receiptModel.CustomerId }, tran);
                        #endregion

                        //删除以前的关系
                        sqlText = string.Format(@"delete T_SAL_WAYBILL_R where FRECEIPTID=@ReceiptId;");
                        // All old links go, so a null or empty WaterList leaves the receipt with
                        // no linked waybills.
                        sqlConn.Execute(sqlText, new { ReceiptId = receiptModel.Id }, tran);
                        if (receiptModel.WaterList != null && receiptModel.WaterList.Count > 0)
                        {
                            //走新增逻辑
                            foreach (var water in receiptModel.WaterList)
                            {
                                // One link row is inserted per WaterList entry in list order. The
                                // list is not deduplicated, and entries with zero amount are
                                // linked too.
                                sqlText = string.Format(@"insert T_SAL_WAYBILL_R (FWAYBILLID,FRECEIPTID,FAMOUNT)
                                                                values (@WayBillId,@ReceiptId,@Amount);");
                                sqlConn.Execute(sqlText, new { WayBillId = water.WayBillId, Amount = water.Amount, ReceiptId = receiptModel.Id, CustomerId = receiptModel.CreaterId }, tran);


                            }

                            #region 更新核销状态
                            // Only entries with a positive Amount get the WaterBill status, and a
                            // null WayBillId becomes 0. For example, entries {A, 100} and {B, 0}
                            // mark only A's fees, while B's stay blank from the reset. If no entry
                            // qualifies, Dapper expands the empty list into a clause that matches
                            // nothing.
                            var wayBillIds = receiptModel.WaterList.Where(w => w.Amount > 0).Select(i => i.WayBillId.GetValueOrDefault()).ToList();
                            sqlText = string.Format(@"update T_SAL_WAYBILL_FEE set FWRITEOFFSTATUS=@WaterBill where FWAYBILLID in @Ids and FWRITEOFFSTATUS<>@Complete and FCUstomerId=@CUstomerId");
                            sqlConn.Execute(sqlText, new { Ids = wayBillIds, Complete = WriteOffStatus.Complete, WaterBill = WriteOffStatus.WaterBill, CUstomerId = receiptModel.CustomerId }, tran);

                            #endregion
                        }
                    }
                    tran.Commit();
                    status = true;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return status;
        }

        /// <summary>
        /// Filter properties handled here are copied out and set to null before the model reaches
        /// GetSearchFormate, whose QueryField is appended as a further condition. The same model is
        /// later bound as the query parameters.
        /// </summary>
        public static List<ReceiptModel> QueryReceipt(UserSession userSession, ReceiptModel receiptModel)
        {
            List<ReceiptModel> returnData = new List<ReceiptModel>();
            try
            {
                string sqlParm = "";
                // Company is moved into sqlParm and applied later as a CompanyId IN list.
                if (receiptModel!=null) //如果是客户端查询，然后修改Company
                {
                    sqlParm = receiptModel.Company;
                    receiptModel.Company = null;
                }
                // InsideNo is held back here and applied near the end as a contains match.
                var InsideNo = receiptModel.InsideNo;
                receiptModel.InsideNo = null;
                string sqlWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(receiptModel.AmountRange))//金额区间
                {
                    // "100-500" splits into two parts and gives Amount>=100 and Amount<=500.
                    // "-5-10" splits into "", "5" and "10", so parsing the first part fails and no
                    // range is added. AmountRange is cleared either way.
                    var tempAmountRange = receiptModel.AmountRange.Split('-').ToList();
                    decimal minAmount, maxAmount;
                    if (tempAmountRange.Count > 1
                        && decimal.TryParse(tempAmountRange[0], NumberStyles.Number, CultureInfo.InvariantCulture, out minAmount)
                        && decimal.TryParse(tempAmountRange[1], NumberStyles.Number, CultureInfo.InvariantCulture, out maxAmount))
                    {
                        sqlWhere += string.Format(CultureInfo.InvariantCulture, " and Amount>={0} and Amount<={1} ", minAmount, maxAmount);
                    }
                    receiptModel.AmountRange = null;
                }
                // An empty Marks becomes null so that it adds no condition.
                if (receiptModel.Marks != null && receiptModel.Marks == "")
                {
                    receiptModel.Marks = null;
                }
                if (!string.IsNullOrWhiteSpace(receiptModel.Ids))
                {
                    // Accepts ids separated by commas or newlines and keeps only all-digit tokens.
                    // For example, "12,\n34, x" becomes "12,34". If no token survives, "Id in
                    // (NULL)" matches no rows.
                    var idList = receiptModel.Ids.Replace("\n", ",").Split(',')
                        .Select(s => s.Trim()).Where(s => s.Length > 0 && s.All(char.IsDigit)).ToList();
                    sqlWhere += string.Format(" and Id in ({0}) ", idList.Count > 0 ? string.Join(",", idList) : "NULL");
                    receiptModel.Ids = null;
                }
                //是否为充值
                var sqlwhereRecharge="";
                if (!string.IsNullOrWhiteSpace(receiptModel.IsRecharge))
                {
                    sqlwhereRecharge = receiptModel.IsRecharge;
                    receiptModel.IsRecharge = null;
                }
                //单号
                if (!string.IsNullOrWhiteSpace(receiptModel.Marks))
                {
                    receiptModel.Marks = receiptModel.Marks.Trim();
                    // For skjlv2, waybill numbers and marks are matched through the receivable
                    // link tables, otherwise through T_SAL_WAYBILL_R. Both branches also match the
                    // receipt's own WayBillNum.
                    if(receiptModel.FormNO== "skjlv2")
                    {
                        sqlWhere += string.Format(@"  and  (Id in(
                        select c.FRECEIPTID from T_SAL_WAYBILL a left JOIN T_AR_RECEIVABLE b ON b.FWAYBILLID = a.FID left JOIN T_AR_RECEIVABLE_R c ON c.FRECEIVABLEID = b.FID  where a.FNUMBER ='{0}' or a.FMARKS like '%{0}%'
                       )  or a.WayBillNum like '%{0}%' ) ", receiptModel.Marks.Replace("'", "''"));
                    }
                    else
                    {
                        sqlWhere += string.Format(@"  and  (Id in(
                     select c.FRECEIPTID from T_SAL_WAYBILL a left JOIN T_SAL_WAYBILL_R c ON c.FWAYBILLID = a.FID  where a.FNUMBER ='{0}' or a.FMARKS like '%{0}%'
                    )  or a.WayBillNum like '%{0}%' ) ", receiptModel.Marks.Replace("'", "''"));
                    }                
                    receiptModel.Marks = null;
                }

                SearchFormateModel sfModel = CommonFunctionHelper.GetSearchFormate(receiptModel);
                // A non-empty PKField restricts the query to Id=@Id and ignores QueryField.
                if (!string.IsNullOrWhiteSpace(sfModel.PKField))
                {
                    sqlWhere += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(sfModel.QueryField))
                    sqlWhere += " and " + sfModel.QueryField;

                if (!string.IsNullOrWhiteSpace(receiptModel.Keywords))
                {
                    // The keyword is rewritten in place to "%word%" because the model itself
                    // supplies @Keywords when the query runs.
                    receiptModel.Keywords = receiptModel.Keywords.Trim();
                    receiptModel.Keywords = string.Format("%{0}%", receiptModel.Keywords);
                    sqlWhere += @" and (CustomerId like @Keywords or CustomerName like @Keywords or CustomerNumber like @Keywords )";
                }
                //日期
                if (!string.IsNullOrWhiteSpace(receiptModel.BegEndDate))
                {
                    // The value is split on " - " with its spaces. "A - B" keeps PaidDate days
                    // from A through B inclusive, since DATEDIFF(dd,PaidDate,A)<=0 means PaidDate
                    // is on or after A. A single value uses the same day for both bounds.
                    var times = receiptModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    if (times.Length > 1)
                    {
                        sqlWhere += string.Format(" and DATEDIFF(dd,PaidDate,'{0}')<=0 and DATEDIFF(dd,PaidDate,'{1}')>=0 ",
                                times[0].Replace("'", "''"), times[1].Replace("'", "''"));
                    }
                    else if (times.Length == 1)
                    {
                        sqlWhere += string.Format(" and DATEDIFF(dd,PaidDate,'{0}')<=0 and DATEDIFF(dd,PaidDate,'{1}')>=0 ",
                                times[0].Replace("'", "''"), times[0].Replace("'", "''"));
                    }
                }

                // IsRecharge "1" keeps receipts with no aggregated waybill numbers. Any other
                // non-blank value keeps only those that have some.
                if (!string.IsNullOrWhiteSpace(sqlwhereRecharge))
                {
                    if(sqlwhereRecharge=="1")
                    {
                        sqlWhere +=" and WaybillNumber is null";
                    }
                    else
                    {
                        sqlWhere+=" and WaybillNumber is not null";
                    }
                }

                if (!string.IsNullOrWhiteSpace(InsideNo)) //封条号
                {
                    sqlWhere += " and InsideNo like '%" + InsideNo.Replace("'", "''") + "%'";
                }

                //——————————数据隔离——————————
                if (userSession != null && userSession.AllCompany != null)
                {
                    sqlWhere += string.Format(" and CompanyId in ({0}) ", userSession.AllCompany);
                }
                if (!string.IsNullOrWhiteSpace(sqlParm))  //数据隔离
                {
                    // Surrounding quotes are stripped and non-numeric tokens dropped, so "'3','5'"
                    // gives CompanyId in (3,5). If nothing survives, the result is "in (NULL)",
                    // which matches no rows. Combined with AllCompany, both lists must hold.
                    var companyIds = sqlParm.Split(',')
                        .Select(s => s.Trim().Trim('\'')).Where(s => s.Length > 0 && s.All(char.IsDigit)).ToList();
                    sqlWhere += string.Format(" and CompanyId in ({0}) ", companyIds.Count > 0 ? string.Join(",", companyIds) : "NULL");
                }
                //——————————代理角色控制数据查看范围——————————
                if (!string.IsNullOrWhiteSpace(receiptModel.FormNO) && receiptModel.FormNO.ToUpper().Contains("DL_"))
                {
                    sqlWhere += string.Format(" and isnull(b.FISAGENT,'否')='是' ");//查看代理的客户
                }
                else if (!string.IsNullOrWhiteSpace(receiptModel.FormNO) && (receiptModel.FormNO.ToLower() == "kkjl" || receiptModel.FormNO.ToLower() == "skjlv2"))
                {
                    //表示查全部，不做屏蔽
                    sqlWhere += string.Format(" ");
                }
                else
                {
                    sqlWhere += string.Format(" and isnull(b.FISAGENT,'否')='否' ");//不查看代理的客户
                }
                //——————————按角色查看本人的信息——————————
                CommonFunctionDALHelper.GetDefaultProcessStatus(receiptModel.FormNO, ref sqlWhere);

                // && binds before ||, so edit mode applies when Id > 0 or a SerialNumber is given.
                // Otherwise, rows that have a serial number but no audit status are hidden.
                if (receiptModel != null && receiptModel.Id > 0 || !string.IsNullOrWhiteSpace(receiptModel.SerialNumber))    //编辑页面
                {
                    sqlWhere += " ";
                }
                else
                {
                    sqlWhere += " and not (isnull(SerialNumber,'')<>'' and isnull(auditStatus,0)=0) "; //新建页面，显示的对账单是审核的
                }
                // Count mode runs no query and returns one model whose platform holds count SQL.
                // It is built before the wlist join and the NOT EXISTS conditions are added, so it
                // includes neither.
                if (receiptModel.platform == "count")
                {
                    var model = new ReceiptModel();
                    model.platform = string.Format(@"select '{1}' as FormNumber, count(1) as CountStatus from V_AR_Receipt a left join T_BD_CUSTOMER b on a.CustomerId=b.FId  where {0} ", sqlWhere, (receiptModel.FormNO ?? "").Replace("'", "''"));
                    // @CancelStatus and @AuditStatus are replaced as text so the count SQL carries
                    // their values without parameters.
                    model.platform = model.platform.Replace("@CancelStatus", SqlLiteral(receiptModel.CancelStatus));
                    model.platform = model.platform.Replace("@AuditStatus", SqlLiteral(receiptModel.AuditStatus));
                    returnData.Add(model);
                    return returnData;
                }

                // For each receipt, this builds comma-joined distinct marks, waybill numbers and
                // InsideNo values from its linked waybills. For example, FOR XML PATH yields
                // ",X,Y", and STUFF(...,1,1,'') drops the leading comma to give "X,Y".
                var wlist = string.Format(@" SELECT 
                    t3.FRECEIPTID,
                    STUFF((SELECT ',' + t2.Fmarks FROM T_SAL_WAYBILL_R t1 LEFT JOIN T_SAL_WAYBILL t2 ON t1.FWAYBILLID = t2.FId 
                            WHERE t1.FRECEIPTID = t3.FRECEIPTID AND t2.Fmarks IS NOT NULL GROUP BY t2.Fmarks
                            FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, '') AS Marks,
                    STUFF((SELECT ',' + t2.FNUMBER FROM T_SAL_WAYBILL_R t1 LEFT JOIN T_SAL_WAYBILL t2 ON t1.FWAYBILLID = t2.FId 
                            WHERE t1.FRECEIPTID = t3.FRECEIPTID AND t2.FNUMBER IS NOT NULL GROUP BY t2.FNUMBER
                            FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, '') AS WaybillNumber,
                    STUFF((
                            SELECT ',' + c.FINSIDENO 
                            FROM T_SAL_WAYBILL_R t1
                            LEFT JOIN T_SAL_CONTAINER_W b ON t1.FWAYBILLID = b.FWAYBILLID
                            LEFT JOIN T_SAL_CONTAINER c ON b.FCONTAINERID = c.FID
                            WHERE t1.FRECEIPTID = t3.FRECEIPTID AND c.FINSIDENO IS NOT NULL
                            GROUP BY c.FINSIDENO
                            FOR XML PATH('')
                        ), 1, 1, '') AS InsideNo
                    
                FROM T_SAL_WAYBILL_R t3
                GROUP BY t3.FRECEIPTID ");

                // skjlv2 aggregates through receivables and excludes receipts with direct waybill
                // links. Other forms do the reverse, so a receipt linked both ways appears in
                // neither.
                if (receiptModel.FormNO== "skjlv2")
                {

                     wlist = string.Format(@"SELECT 
                        t3.FRECEIPTID,
                        STUFF((SELECT ',' + t2.Fmarks FROM T_AR_RECEIVABLE_R t1 
                                left join T_AR_RECEIVABLE ar on ar.FID=t1.FRECEIVABLEID
                                LEFT JOIN T_SAL_WAYBILL t2 ON ar.FWAYBILLID = t2.FId 
                               WHERE t1.FRECEIPTID = t3.FRECEIPTID AND t2.Fmarks IS NOT NULL GROUP BY t2.Fmarks
                               FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, '') AS Marks,
                        STUFF((SELECT ',' + t2.FNUMBER FROM T_AR_RECEIVABLE_R t1 
                        left join T_AR_RECEIVABLE ar on ar.FID=t1.FRECEIVABLEID
                        LEFT JOIN T_SAL_WAYBILL t2 ON ar.FWAYBILLID = t2.FId 
                               WHERE t1.FRECEIPTID = t3.FRECEIPTID AND t2.FNUMBER IS NOT NULL GROUP BY t2.FNUMBER
                               FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, '') AS WaybillNumber,
                         STUFF((
                                SELECT ',' + c.FINSIDENO 
                                FROM T_AR_RECEIVABLE_R t1
                                left join T_AR_RECEIVABLE ar on ar.FID=t1.FRECEIVABLEID
                                LEFT JOIN T_SAL_CONTAINER_W b ON ar.FWAYBILLID = b.FWAYBILLID
                                LEFT JOIN T_SAL_CONTAINER c ON b.FCONTAINERID = c.FID
                                WHERE t1.FRECEIPTID = t3.FRECEIPTID AND c.FINSIDENO IS NOT NULL
                                GROUP BY c.FINSIDENO
                                FOR XML PATH('')
                            ), 1, 1, '') AS InsideNo
                
                    from  T_AR_RECEIVABLE_R t3 GROUP BY t3.FRECEIPTID 
");
                    sqlWhere += string.Format(" and  NOT EXISTS (SELECT 1 FROM T_SAL_WAYBILL_R WHERE FRECEIPTID = a.Id)");

                }
                else
                {
                    sqlWhere += string.Format(" and  NOT EXISTS (SELECT 1 FROM T_AR_RECEIVABLE_R WHERE FRECEIPTID = a.Id)");
                }
                    using (SqlConnection sqlConn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // The aggregate is left-joined, so receipts without links still return rows
                    // with null WaybillNumber and Marks and an empty InsideNo. Newest Id comes
                    // first.
                    var sqlQuery = string.Format(@"select a.WayBillNum,Id,CustomerId,CustomerNumber,CustomerName,CurrencyId,CurrencyName,SysmBOL,BankName,BankId
                                                ,Amount,Number,FileName,Remarks,Status,CancelStatus,PaidDate,AuditStatus,CompanyId,CompanyName,RechargeMethodId,RechargeMethodName,RechargeMethodNumber,AccountName,AccountId, SerialNumber, PayType 
                                                ,RechargeCurrencyId,RechargeAmount,ExchangeRate,RechargeCurrencyName,e.WaybillNumber,e.Marks,isnull(e.InsideNo,'') InsideNo,CreaterName,CreateDate,CreaterId
                                                from V_AR_Receipt a	 left join T_BD_CUSTOMER b on a.CustomerId=b.FId
	                                            --开始
                                                left join ({1}) e on a.id=e.FRECEIPTID 
                                                --结束
                                               
                                                                where  {0}   order by Id desc;",
                    sqlWhere, wlist);
                    // receiptModel is the parameter object, so @Id, @Keywords and any @names in
                    // the WHERE text bind to its properties. No transaction is used, and results
                    // are buffered.
                    returnData = sqlConn.Query<ReceiptModel>(sqlQuery, receiptModel, null, true).ToList();
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return returnData;
        }

    }
}
