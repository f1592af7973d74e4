/*
 * Builds and runs a paged per-waybill profit report that puts amounts receivable from customers
 * beside amounts payable to service providers. A WHERE string is assembled from the request model
 * and the user session, and the same CTE query text is then run three times on one connection.
 * First it counts the matching waybills, then it reads one page of waybill IDs, then it loads the
 * full detail rows for those IDs. The request model also supplies the Dapper parameters, so the
 * method clears or rewrites some of its properties along the way, and the caller sees those
 * changes.
 */
using Dapper;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ServersPaymentDALHelper
    {
        /// <summary>
        /// 获取运单单据利润
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="waybillReceivable"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static List<ProfitDetailsModel> WaybillProfitDetailsReport(UserSession userSession, WaybillReceivableModel waybillReceivable, ref int count)
        {
            // Initialised up front so that when no waybill matches, the method returns an empty
            // list rather than null.
            List<ProfitDetailsModel> result = new List<ProfitDetailsModel>();
            try
            {

                //查询类型  0货单 1唛头 2运单
                int searchType = 0;
                // A null SearchType means 0 (match on waybill number); 1 matches on marks, and any
                // other value matches on tracking number. Both the type and rowType are copied
                // into locals and then cleared on the model that later becomes the parameter
                // template.
                searchType = waybillReceivable.SearchType == null ? 0 : ToolClass.Transformation.ToInt(waybillReceivable.SearchType);
                waybillReceivable.SearchType = null;

                // The where clause starts as the always-true " 1=1 " so that every later condition
                // can simply be appended with a leading "and".
                string sqlWhere = " 1=1 ";//运单条件
                List<string> waybillIdList = null;
                List<string> companyIdList = null;
                string rowType = "";
                if (!string.IsNullOrWhiteSpace(waybillReceivable.rowType))
                {
                    rowType = waybillReceivable.rowType;
                    waybillReceivable.rowType = null;
                }

                if (!string.IsNullOrWhiteSpace(waybillReceivable.Keywords))
                {
                    // Keywords holds one term per line. Each line is trimmed and blank lines are
                    // dropped, so "A1\n\n B2 " becomes ["A1", "B2"]. That list replaces any
                    // ListKeywords the caller supplied. When Keywords is blank, a caller-supplied
                    // ListKeywords is used as it is.
                    string[] keywordsArray = waybillReceivable.Keywords.Split('\n');
                    List<string> keywordsList = new List<string>();
                    foreach (string _kw in keywordsArray)
                    {
                        if (!string.IsNullOrWhiteSpace(_kw))
                        {
                            keywordsList.Add(_kw.Trim());
                        }
                    }
                    waybillReceivable.ListKeywords = keywordsList;
                }

                // Dapper expands "in @ListKeywords" into one parameter per element. The Count > 0
                // check keeps an empty list from ever reaching the SQL.
                if (waybillReceivable.ListKeywords != null && waybillReceivable.ListKeywords.Count > 0)
                {
                    if (searchType == 0)
                    {
                        sqlWhere += string.Format("and (sw.FNUMBER in @ListKeywords)");
                    }
                    else if (searchType == 1)
                    {
                        // In a marks search, a single term becomes a substring match: Keywords is
                        // overwritten with "%term%" and bound as @Keywords. Two or more terms must
                        // match exactly. Because Keywords is now non-blank, the date range applied
                        // further down is skipped.
                        if (waybillReceivable.ListKeywords.Count == 1)
                        {
                            waybillReceivable.Keywords = "%" + waybillReceivable.ListKeywords[0] + "%";
                            sqlWhere += string.Format("and (sw.FMARKS like @Keywords)");
                        }
                        else
                        {
                            sqlWhere += string.Format("and (sw.FMARKS in @ListKeywords)");
                        }
                    }
                    else
                    {
                        sqlWhere += string.Format("and (sw.FTrackNo in @ListKeywords)");
                    }
                }

                // sqlYFWhere is kept apart from sqlWhere. It is filled into the {1} slot of the
                // count query and the page-of-IDs query, but the detail query has no {1}, so it is
                // not applied there.
                string sqlYFWhere = " 1=1 ";
                // Serves both as the single column selected for the page of IDs and as the column
                // the detail query filters on.
                string yfFields = "sw.FID";

                if (!string.IsNullOrWhiteSpace(waybillReceivable.Status))
                {
                    // Write-off filtering applies only when Status is "所有应收" and ReceivableStatus
                    // is one of the two handled values. "已付款" requires FWriteoffStatus to be
                    // non-empty and not '未核销'. "未付款" accepts a null, empty or '未核销' status. Any
                    // other combination adds no condition.
                    if (waybillReceivable.Status == "所有应收")
                    {
                        if (!string.IsNullOrWhiteSpace(waybillReceivable.ReceivableStatus))
                        {
                            switch (waybillReceivable.ReceivableStatus)
                            {
                                case "已付款": sqlYFWhere += " and FWriteoffStatus<> '' and FWriteoffStatus<>'未核销'"; break;
                                case "未付款": sqlYFWhere += "and (isnull(FWriteoffStatus,'')= '' or FWriteoffStatus='未核销')"; break;
                            }
                        }

                    }
                }
                // For the "拼柜" row type, only waybills whose statistics row has a non-empty inside
                // number are kept. The same row type also switches the date filter below to the
                // container loading date.
                if (!string.IsNullOrWhiteSpace(rowType) && rowType == "拼柜")
                {
                    sqlWhere += string.Format("  and isnull( sws.FINSIDENO,'') <> '' ");
                }
                if (!string.IsNullOrWhiteSpace(waybillReceivable.WaybillIds))
                {
                    // WaybillIds is a comma-separated string. It becomes a list bound as
                    // @WaybillIdList and is added to the parameters further down.
                    waybillIdList = SplitIdList(waybillReceivable.WaybillIds);
                    sqlWhere += "  and sw.FID in @WaybillIdList";
                }

                // Each ID filter below is added only when its value converts to a positive long,
                // so zero and values that convert to zero leave that field unfiltered.
                if (waybillReceivable.CustServiceId.ToLong() > 0)
                {
                    sqlWhere += string.Format("  and sw.FCustServiceId = {0}", waybillReceivable.CustServiceId);
                }

                if (waybillReceivable.CustomerId.ToLong() > 0)
                {
                    sqlWhere += string.Format("  and sw.FCustomerId = {0}", waybillReceivable.CustomerId);
                }

                if (waybillReceivable.SalerId.ToLong() > 0)
                {
                    sqlWhere += string.Format("  and sw.FSALERID = {0}", waybillReceivable.SalerId);
                }
                if (waybillReceivable.PortId.ToLong() > 0)
                {
                    sqlWhere += string.Format("  and sw.FPortId = {0}", waybillReceivable.PortId);
                }

                if (waybillReceivable.ShippingChannelId.ToLong() > 0)
                {
                    sqlWhere += string.Format("  and sw.FShippingChannelId = {0}", waybillReceivable.ShippingChannelId);
                }
                if (waybillReceivable.ShippingMethodId.ToLong() > 0)
                {
                    sqlWhere += string.Format("  and sw.FShippingMethodId = {0}", waybillReceivable.ShippingMethodId);
                }

                // The session's company list, the requested Company list and CompanyId are all
                // ANDed together, so a waybill must satisfy every one of them that is present.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    sqlWhere += string.Format(" and sw.FCompanyId in ({0}) ", userSession.AllCompany);
                }
                if (userSession != null && !string.IsNullOrWhiteSpace(waybillReceivable.Company))
                {
                    companyIdList = SplitIdList(waybillReceivable.Company);
                    sqlWhere += " and sw.FCompanyId in @CompanyIdList ";
                }

                // The session's country list restricts the waybill's port ID.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    sqlWhere += string.Format(" and sw.FPortId in ({0}) ", userSession.AllCountry);
                }
                if (waybillReceivable != null && waybillReceivable.CompanyId > 0)
                {
                    sqlWhere += string.Format(" and sw.FCompanyId in ({0}) ", waybillReceivable.CompanyId);
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (!string.IsNullOrWhiteSpace(waybillReceivable.InsideNO))
                    {
                        // This subquery keeps waybills that are loaded in any container with the
                        // given inside number. It reads @InsideNO from the model through the
                        // parameter template.
                        sqlWhere += string.Format(" and sw.FID in (select FWAYBILLID from  T_SAL_CONTAINER_W scw left join  T_SAL_CONTAINER sc\r\n                                       ON scw.FCONTAINERID = sc.FID where sc.FINSIDENO = @InsideNO )", waybillReceivable.InsideNO);
                    }
                    if (!string.IsNullOrWhiteSpace(waybillReceivable.BegEndDate))
                    {
                        // BegEndDate is split on " - " into a start and an end. A value without
                        // that separator yields one element, so reading dates[1] throws, and the
                        // catch block rethrows the exception. The range is applied only when
                        // Keywords is blank at this point.
                        string[] dates = waybillReceivable.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                        if (string.IsNullOrWhiteSpace(waybillReceivable.Keywords))
                        {
                            // Single quotes are doubled because both dates are placed inside
                            // quoted SQL literals.
                            string beginDate = dates[0].Replace("'", "''");
                            string endDate = dates[1].Replace("'", "''");
                            sqlWhere += " and (";

                            if (!string.IsNullOrWhiteSpace(rowType) && rowType == "拼柜")
                            {
                                // DATEDIFF(dd, date, begin) <= 0 means the date is on or after the
                                // begin day, and DATEDIFF(dd, date, end) >= 0 means it is on or
                                // before the end day. Both bounds are therefore inclusive at
                                // whole-day precision. Other row types use the storage date,
                                // falling back to the create date.
                                sqlWhere += string.Format(" DATEDIFF(dd,sc.FLoadingDate,'{0}')<=0 and DATEDIFF(dd,sc.FLoadingDate,'{1}')>=0 ", beginDate, endDate);
                            }
                            else
                            {
                                sqlWhere += string.Format(" DATEDIFF(dd,isnull(sw.FSTORAGEDATE,sw.FCREATEDATE),'{0}')<=0 and DATEDIFF(dd,isnull(sw.FSTORAGEDATE,sw.FCREATEDATE),'{1}')>=0", beginDate, endDate);
                            }

                            sqlWhere += ") ";
                        }
                    }

                    string sqlSeleteField = string.Format(@" sws.FINSIDENO InsideNO,
                            Convert(varchar, sc.FLOADINGDATE,23) LoadingDate,
                            company.FCOMPANYNAME CompanyName,
                            bs.FNAME AS SalerName,
                            sw.FNUMBER AS Number,sw.FREMARKS Remarks,sw.FID WaybillId,
                            Convert(varchar,isnull(sw.FSTORAGEDATE,sw.FCREATEDATE) ,23) StorageDate,
                            shipMethod.FNAME ShippingMethodName,
                            shipChannel.FNAME ShippingChannelName,
                            sw.FTRACKNO TrackNo,
                            sw.FMARKS Marks,
                            sw.FGOODSNAME GoodsName,
                            sw.FQTY QTY,
                            sw.FVOLUME Volume,
                            sw.FWEIGHT Weight,
                            g.FNAME AS GoodsNatureName,
                            yf.FUNITPRICE UnitPrice,
                            yf.FCHARGEQUANTITY ChargeQuantity,
                            we.PayTypeName PayType,
                            we.Amount_YDYF,
                            we.Amount_YDBGF,
                            we.Amount_YDCCF,
                            we.Amount_YDXFS,
                            we.Amount_YDPSF,
                            we.Amount_YDMJF,
                            we.Amount_YDQTF,
                            we.TotalAmount,
                            wp.PaymentAmount_YF,
                            wp.PaymentAmount_PSF,
                            wp.PaymentAmount_SHF,
                            wp.PaymentAmount_CCF,
                            wp.PaymentAmount_BGF,
                            wp.PaymentAmount_MJF,
                            wp.PaymentAmount_QTF,
                            wp.PaymentUnitPrice,
                            wp.PaymentChargeQuantity,
                            wp.PaymentTotalAmount,
                            wp.ServerName,
                            Convert(varchar, yf.FPAIDDATE,23) PaidDate,
                            yf.FBANKNAME BankName,
                            yf.FFILENAME FileName", CommonDALHelper.DecimalDigitLength
                                   );

                    // WaybillExpense totals each waybill's receivables per expense-type code. Rows
                    // whose expense type has no match give a null code, and NOT IN on null is not
                    // true, so those rows add 0 to Amount_YDQTF. In TotalAmount, a calculate type
                    // of 1 or null multiplies by the exchange rate; any other type divides by it,
                    // with a zero or null rate treated as 1. The {0} after the CTEs is the
                    // select-list slot.
                    string sqlFromWhere = @"WITH WaybillExpense AS (
                                            SELECT 
                                                ar.FWAYBILLID,
                                                -- 支付类型逻辑：有一个费用是1就显示1(到付)，否则显示2(预付)
                                                MAX(CASE WHEN ar.FPAYTYPE = '1' THEN '到付' ELSE '预付' END) AS PayTypeName,
                                                -- 费用类型聚合
                                                SUM(CASE WHEN c2.FNUMBER = 'YDYF' THEN ar.FAMOUNT ELSE 0 END) AS Amount_YDYF,
                                                SUM(CASE WHEN c2.FNUMBER = 'YDBGF' THEN ar.FAMOUNT ELSE 0 END) AS Amount_YDBGF,
                                             
                                                SUM(CASE WHEN c2.FNUMBER = 'YDCCF' THEN ar.FAMOUNT ELSE 0 END) AS Amount_YDCCF,
                                                    -- SUM(CASE WHEN c2.FNUMBER = 'YDTHF' THEN ar.FAMOUNT ELSE 0 END) AS Amount_YDTHF,--拖车费
                                                   -- SUM(CASE WHEN c2.FNUMBER = 'YDDBF' THEN ar.FAMOUNT ELSE 0 END) AS Amount_YDDBF,
                                                   -- SUM(CASE WHEN c2.FNUMBER = 'YDXHF' THEN ar.FAMOUNT ELSE 0 END) AS Amount_YDXHF,
                                                   -- SUM(CASE WHEN c2.FNUMBER = 'YDDFF' THEN ar.FAMOUNT ELSE 0 END) AS Amount_YDDFF,
                                                SUM(CASE WHEN c2.FNUMBER = 'YDXFS' THEN ar.FAMOUNT ELSE 0 END) AS Amount_YDXFS,
                                                SUM(CASE WHEN c2.FNUMBER = 'YDPSF' THEN ar.FAMOUNT ELSE 0 END) AS Amount_YDPSF,
                                                SUM(CASE WHEN c2.FNUMBER = 'YDMJF' THEN ar.FAMOUNT ELSE 0 END) AS Amount_YDMJF,
                                                SUM(CASE WHEN c2.FNUMBER NOT IN ('YDBGF','YDYF','YDCCF','YDXFS','YDPSF','YDMJF') 
                                                        THEN ar.FAMOUNT ELSE 0 END) AS Amount_YDQTF,
                                                SUM(case when isnull(ar.FCALCULATETYPE,1)=1 then ar.FAMOUNT*ar.FEXCHANGERATE else ar.FAMOUNT/isnull(nullif(ar.FEXCHANGERATE,0),1) end)  AS TotalAmount
                                            FROM T_AR_RECEIVABLE ar
                                            LEFT JOIN T_BD_SUPPORTINFO c2 ON c2.fid = ar.FEXPENSETYPEID
                                            where isnull(ar.FWAYBILLID,0)>0
                                            GROUP BY ar.FWAYBILLID
                                        ),
                                        WaybillPayment AS (
                                            SELECT 
                                                ar.FWAYBILLID,
                                                max(CASE WHEN c2.FNUMBER = 'YDYF' THEN ser.FNAME ELSE '' END) AS ServerName,  --服务商名称
                                                max(CASE WHEN c2.FNUMBER = 'YDYF' THEN ar.FUNITPRICE ELSE '0' END) AS PaymentUnitPrice,  --应付单价
                                                max(CASE WHEN c2.FNUMBER = 'YDYF' THEN ar.FCHARGEQUANTITY ELSE '0' END) AS PaymentChargeQuantity,  --应付计费数量
                                                -- 费用类型聚合
                                                SUM(CASE WHEN c2.FNUMBER = 'YDYF' THEN ar.FAMOUNT ELSE 0 END) AS PaymentAmount_YF,  --应付运费
                                                SUM(CASE WHEN c2.FNUMBER = 'YFPSF' THEN ar.FAMOUNT ELSE 0 END) AS PaymentAmount_PSF,--应付派送费
                                                SUM(CASE WHEN c2.FNUMBER = 'SHF' THEN ar.FAMOUNT ELSE 0 END) AS PaymentAmount_SHF,--广州送货费
                                                SUM(CASE WHEN c2.FNUMBER = 'YFCCF' THEN ar.FAMOUNT ELSE 0 END) AS PaymentAmount_CCF,--叉车费
                                                SUM(CASE WHEN c2.FNUMBER = 'YFBGF' THEN ar.FAMOUNT ELSE 0 END) AS PaymentAmount_BGF,--报关费
                                                SUM(CASE WHEN c2.FNUMBER = 'MJF' THEN ar.FAMOUNT ELSE 0 END) AS PaymentAmount_MJF,--广州木架费
                                                SUM(CASE WHEN c2.FNUMBER NOT IN ('YDYF','YFPSF','SHF','YFCCF','YFBGF','MJF') 
                                                        THEN ar.FAMOUNT ELSE 0 END) AS PaymentAmount_QTF,--其它费用
                                                SUM(case when isnull(ar.FCALCULATETYPE,1)=1 then ar.FAMOUNT*ar.FEXCHANGERATE else ar.FAMOUNT/ar.FEXCHANGERATE end)  AS PaymentTotalAmount
                                            FROM T_AR_PAYMENT ar
                                            LEFT JOIN T_BD_SUPPORTINFO c2 ON c2.fid = ar.FEXPENSETYPEID
                                            left join T_BD_SERVERS ser on ser.FID=ar.FSERVERSID
                                            where isnull(ar.FWAYBILLID,0)>0
                                            GROUP BY ar.FWAYBILLID
                                        ),
                                        WaybillYF AS (
                                            SELECT 
                                                yf.FWAYBILLID,
                                                MAX(yf.FUNITPRICE) AS FUNITPRICE,
                                                MAX(yf.FCHARGEQUANTITY) AS FCHARGEQUANTITY,
                                                MAX(receipt.FPAIDDATE) AS FPAIDDATE,
                                                MAX(bank.FBANKNAME) AS FBANKNAME,
                                                MAX(receipt.FFILENAME) AS FFILENAME,
                                                MAX(yf.FREMARKS) AS FREMARKS
                                            FROM T_AR_RECEIVABLE yf
                                            LEFT JOIN T_AR_RECEIVABLE_R arr ON arr.FRECEIVABLEID = yf.FID
                                            LEFT JOIN T_AR_RECEIPT receipt ON receipt.FID = arr.FRECEIPTID
                                            LEFT JOIN T_BD_BANKACCOUNT bank ON bank.FID = receipt.FACCOUNTID
                                            WHERE yf.FEXPENSETYPEID IN (SELECT FId FROM T_BD_SUPPORTINFO WHERE FNUMBER = 'YDYF')
                                            and isnull(yf.FWAYBILLID,0)>0
                                            GROUP BY yf.FWAYBILLID
                                        )
                                        SELECT 
                                           {0}
                                        FROM T_SAL_WAYBILL sw

                                        --T_SAL_CONTAINER sc
                                        --LEFT JOIN T_SAL_CONTAINER_W scw ON scw.FCONTAINERID = sc.FID
                                        LEFT JOIN T_SAL_WAYBILL_STATISTICS sws ON sw.FID = sws.FWAYBILLID
                                        left join T_SAL_CONTAINER sc on sc.FID= sws.FCONTAINERID_MAX
                                        LEFT JOIN WaybillExpense we ON we.FWAYBILLID = sw.FID
                                        left join WaybillPayment wp on wp.FWAYBILLID = sw.FID
                                        LEFT JOIN WaybillYF yf ON yf.FWAYBILLID = sw.FID
                                        LEFT JOIN T_BD_SUPPORTINFO g ON g.fid = sw.FGOODSNATUREID
                                        LEFT JOIN T_BD_STAFF bs ON bs.FID = sw.FSALERID
                                        LEFT JOIN T_BD_COMPANY company ON company.FId = sw.FCOMPANYID 
                                        left join T_BD_SUPPORTINFO shipMethod on sw.FSHIPPINGMETHODID=shipMethod.FID
                                        left join T_BD_SHIPPINGCHANNELENTRY shipChannel on sw.FSHIPPINGCHANNELID=shipChannel.FID
                                       ";
                    // The doubled braces survive this first Format as a literal {1}. The second
                    // Format then fills {1} with sqlYFWhere and fills {0} in the CTE text with the
                    // select list.
                    string sqlWhere_ = string.Format(@" where  {0} and {{1}} and sw.FStatus in ('处理中','待出货','已出货','部分出货','已出货', '待转大包', '已转大包','已签收','已扣货')  ", sqlWhere);
                    // SQL Server accepts OFFSET/FETCH only after an ORDER BY, so this clause is
                    // appended before sqlPage. It is appended again on the detail query because
                    // "in (...)" keeps no order.
                    string sqlOrderBy = " order by sw.FId desc, sw.FSTORAGEDATE desc";

                    // When either page or limit is 0, both are reset to page 1 with a limit of
                    // 999, and this is written back to the model. For example, page 3 with limit
                    // 20 gives OFFSET 40 ROWS FETCH NEXT 20 ROWS ONLY.
                    if (waybillReceivable.page == 0 || waybillReceivable.limit == 0)
                    {
                        waybillReceivable.page = 1;
                        waybillReceivable.limit = 999;
                    }
                    string sqlPage = string.Format(@" OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY ", waybillReceivable.limit * (waybillReceivable.page - 1), waybillReceivable.limit);
                    // Public properties of the model, such as @Keywords, @ListKeywords and
                    // @InsideNO, become parameters here. The two ID lists are added only when
                    // their filters were set.
                    DynamicParameters parameters = new DynamicParameters(waybillReceivable);
                    if (waybillIdList != null)
                    {
                        parameters.Add("WaybillIdList", waybillIdList);
                    }
                    if (companyIdList != null)
                    {
                        parameters.Add("CompanyIdList", companyIdList);
                    }
                    //获取记录数
                    count = conn.QueryFirstOrDefault<int>(string.Format(sqlFromWhere + sqlWhere_, "count(1)", sqlYFWhere), parameters);
                    if (count > 0)
                    {
                        // Only the IDs on the requested page are read here, using the full filter,
                        // the status list, sqlYFWhere and paging.
                        List<long> waybillIds = conn.Query<long>(string.Format(sqlFromWhere + sqlWhere_, yfFields, sqlYFWhere) + sqlOrderBy + sqlPage, parameters).ToList();
                        // The detail query uses the same CTEs, but its WHERE is only "sw.FID in
                        // (...)" with the page's IDs joined as literals. For this reason no
                        // parameters are passed to it. The order is applied again to match the ID
                        // query.
                        result = conn.Query<ProfitDetailsModel>(string.Format(sqlFromWhere + string.Format(@" where {0} in ({1})", yfFields, string.Join(",", waybillIds)), sqlSeleteField, sqlYFWhere) + sqlOrderBy).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Splits on commas, trims each piece and drops empty pieces, so "1, 2,,3" gives
        /// ["1","2","3"]. The pieces stay as strings and are bound to the IN list as they are.
        /// </summary>
        private static List<string> SplitIdList(string ids)
        {
            return ids.Split(',').Select(id => id.Trim()).Where(id => id.Length > 0).ToList();
        }
    }
}
