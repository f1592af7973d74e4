/*
 * Builds and runs a paged waybill search against SQL Server through Dapper, driven by a filter
 * model and the caller's session. Filter values are first copied off the model into locals and
 * cleared from it, then turned into one WHERE string, queryIn, that refers to the view alias a and
 * to fixed table aliases. In count mode that string is wrapped into a count statement and returned
 * as text without touching the database. Otherwise the alias names are rewritten to the table
 * join, an optional express-number id query narrows the set, a count fills iCount, and one page of
 * waybill ids is fetched before a wide detail query loads the rows for just those ids. For one
 * login company and operation, an extra step computes a volume weight per row from price-list
 * rules.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using static Dapper.SqlMapper;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 运单服务类
    /// </summary>
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 查询运单速度
        /// </summary>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryWayBillSpeed(UserSession userSession, V_WayBillModel v_WayBillModel, ref int iCount)
        {

            // Result list: it stays empty when the page yields no ids or the express-number id
            // query finds none, holds one placeholder model in count mode, and is otherwise
            // replaced by the detail rows.
            var dataAllList = new List<V_WayBillModel>();
            // Logs the session and filter model as JSON before any property is cleared, so the log
            // shows the request as it arrived.
            log4net.LogManager.GetLogger("QueryLogger").Info($"QueryWayBillSpeed查询: {JsonConvert.SerializeObject(new { userSession, v_WayBillModel })}");

            // Doubles single quotes so a value can sit between quotes in the SQL text built below,
            // e.g. O'Neil becomes O''Neil; null stays null, which string interpolation writes as
            // empty text.
            string EscapeSql(string value) => value?.Replace("'", "''");
            // Keeps only digits and commas for values inserted unquoted as a number or number
            // list, e.g. "12, 3a" becomes "12,3"; null stays null.
            string SqlNumberList(string value) => value == null ? null : new string(value.Where(ch => (ch >= '0' && ch <= '9') || ch == ',').ToArray());
             
            try
            {
                // Receives the Status text only for SY forms; while it stays empty the Status IN
                // condition further down is skipped.
                var numberTemp = "";
                // Status is copied before the next block can clear it from the model, because the
                // later check for the two statuses that exclude flagged express pieces reads this
                // copy.
                var Status = v_WayBillModel.Status;
                // MethodTypeName is not used as a filter: its value is kept in spliceOperator to
                // switch the size column and the volume weight step, and it is cleared so it no
                // longer sits on the model passed to GetSearchFormateF and bound as Dapper
                // parameters.
                var spliceOperator = v_WayBillModel.MethodTypeName;
                v_WayBillModel.MethodTypeName = null;
                // A Status other than the literal tested here is removed from the model; it
                // becomes an IN filter only when FormNO contains SY in any letter case. A Status
                // equal to that literal stays on the model and so reaches GetSearchFormateF
                // unchanged.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Status) && v_WayBillModel.Status != "已取消" && v_WayBillModel.Status != "已取消")
                {
                    if (v_WayBillModel.FormNO != null && v_WayBillModel.FormNO.ToUpper().Contains("SY"))
                    {
                        numberTemp = EscapeSql(v_WayBillModel.Status);
                    }
                    v_WayBillModel.Status = null;
                }
                // From here on each special filter is copied into a local, most of them escaped
                // and text ones trimmed, and then set to null on the model. The model is the
                // caller's own object, so it leaves this method with those properties cleared.
                // Clearing keeps them out of the object given to GetSearchFormateF and to Dapper,
                // while the locals drive the hand-written conditions below. Omnipotent is the free
                // text matched across many columns.
                var expressNo = EscapeSql(v_WayBillModel.Omnipotent);
                if (!string.IsNullOrWhiteSpace(expressNo))
                {
                    v_WayBillModel.Omnipotent = null;
                }
                // Both steps yield the same id; the block then clears it from the model, and the
                // id is later appended unquoted as a number on t1.FSHIPPINGMETHODID.
                var shippingMethodId = v_WayBillModel.ShippingMethodId != null && v_WayBillModel.ShippingMethodId != null ? v_WayBillModel.ShippingMethodId : null;
                if (v_WayBillModel != null && v_WayBillModel.ShippingMethodId.HasValue)
                {
                    shippingMethodId = v_WayBillModel.ShippingMethodId;
                    v_WayBillModel.ShippingMethodId = null;
                }
                var customerId = "";
                // CustomerId is not escaped here because every use passes it through
                // SqlNumberList; a non-empty value also drops the session company scope and
                // changes how the Company filter is applied.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId))
                {
                    customerId = v_WayBillModel.CustomerId;
                    v_WayBillModel.CustomerId = null;
                }
                var writeOffStatus = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.WriteOffStatus))
                {
                    writeOffStatus = EscapeSql(v_WayBillModel.WriteOffStatus);
                    v_WayBillModel.WriteOffStatus = null;
                }
                var isComplete = "";
                // IsComplete feeds two conditions later, a quoted comparison on a.IsComplete and a
                // numeric one on t1.FIsComplete; the alias rewrite turns the first into
                // t1.FIsComplete as well.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.IsComplete))
                {
                    isComplete = v_WayBillModel.IsComplete;
                    v_WayBillModel.IsComplete = null;
                }
                var groupStatus = "";
                // Only the two literal values checked further down add a condition; any other
                // IsGroup value is cleared and has no effect.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.IsGroup))
                {
                    groupStatus = v_WayBillModel.IsGroup;
                    v_WayBillModel.IsGroup = null;
                }
                var insideNumber = "";
                // A non-empty InsideNO, like a non-empty ExpressNo, turns off the date range
                // filter, so a search by these numbers is not bounded by the chosen dates.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
                {
                    insideNumber = EscapeSql(v_WayBillModel.InsideNO.Trim());
                    v_WayBillModel.InsideNO = null;
                }
                var salerId = "";
                // Only a positive SalerId is taken; zero or a negative value stays on the model.
                if (v_WayBillModel != null && v_WayBillModel.SalerId != null && v_WayBillModel.SalerId > 0)
                {
                    salerId = v_WayBillModel.SalerId.ToString();
                    v_WayBillModel.SalerId = null;
                }
                var customerCompany = "";
                // Company is used as a list of company ids and passed through SqlNumberList when
                // appended, so it is not escaped here.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Company))
                {
                    customerCompany = v_WayBillModel.Company;
                    v_WayBillModel.Company = null;
                }
                var expressNumer = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.ExpressNo))
                {
                    expressNumer = EscapeSql(v_WayBillModel.ExpressNo.Trim());
                    v_WayBillModel.ExpressNo = null;
                }
                var number = "";
                // Trimming removes leading and trailing newlines but keeps inner ones, and the
                // later newline test decides whether Number is treated as a pasted list.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Number))
                {
                    number = EscapeSql(v_WayBillModel.Number.Trim());
                    v_WayBillModel.Number = null;
                }
                // Marks, Remarks, GoodsName, CustomerName, CustomerNumber, TrackNo, Tel and
                // CustNumer only add a condition when Keywords holds one of the two search mode
                // literals; with any other Keywords they are cleared and produce nothing.
                var marks = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Marks))
                {
                    marks = EscapeSql(v_WayBillModel.Marks.Trim());
                    v_WayBillModel.Marks = null;
                }
                var remarks = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Remarks))
                {
                    remarks = EscapeSql(v_WayBillModel.Remarks.Trim());
                    v_WayBillModel.Remarks = null;
                }
                var goodsName = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.GoodsName))
                {
                    goodsName = EscapeSql(v_WayBillModel.GoodsName.Trim());
                    v_WayBillModel.GoodsName = null;
                }
                var customerName = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.CustomerName))
                {
                    customerName = EscapeSql(v_WayBillModel.CustomerName.Trim());
                    v_WayBillModel.CustomerName = null;
                }
                var customerNumber = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.CustomerNumber))
                {
                    customerNumber = EscapeSql(v_WayBillModel.CustomerNumber.Trim());
                    v_WayBillModel.CustomerNumber = null;
                }
                var trackNo = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.TrackNo))
                {
                    trackNo = EscapeSql(v_WayBillModel.TrackNo.Trim());
                    v_WayBillModel.TrackNo = null;
                }
                var tel = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Tel))
                {
                    tel = EscapeSql(v_WayBillModel.Tel.Trim());
                    v_WayBillModel.Tel = null;
                }
                var stockId = v_WayBillModel.STOCKID != null && v_WayBillModel.STOCKID != null ? v_WayBillModel.STOCKID : null;
                // Same pattern as the shipping method id: copied, cleared from the model, and
                // later appended unquoted on t1.FSTOCKID.
                if (v_WayBillModel != null && v_WayBillModel.STOCKID.HasValue)
                {
                    stockId = v_WayBillModel.STOCKID;
                    v_WayBillModel.STOCKID = null;
                }
                var shippingMethodName = "";
                // Escaped but not trimmed here; the list split further down trims each name on its
                // own.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.ShippingMethodName))
                {
                    shippingMethodName = EscapeSql(v_WayBillModel.ShippingMethodName);
                    v_WayBillModel.ShippingMethodName = null;
                }
                var custNumer = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.CustNumer))
                {
                    custNumer = EscapeSql(v_WayBillModel.CustNumer);
                    v_WayBillModel.CustNumer = null;
                }
                var custServiceId = "";
                // Only a positive id is taken, and it becomes a condition only for login companies
                // whose code contains the text tested near the end.
                if (v_WayBillModel.CustServiceId != null && v_WayBillModel.CustServiceId != null && v_WayBillModel.CustServiceId > 0)
                {
                    custServiceId = v_WayBillModel.CustServiceId.ToString();
                    v_WayBillModel.CustServiceId = null;
                }
                // An empty list is treated like null, and the list is cleared from the model only
                // when it has items.
                var markList = ( v_WayBillModel.MarkList == null || v_WayBillModel.MarkList.Count <= 0) ? null: v_WayBillModel.MarkList;
                if (v_WayBillModel.MarkList != null && v_WayBillModel.MarkList.Count > 0)
                {
                    markList = v_WayBillModel.MarkList;
                    v_WayBillModel.MarkList = null;
                }
                var paymentStatus = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.PaymentStatus))
                {
                    paymentStatus = EscapeSql(v_WayBillModel.PaymentStatus.Trim());
                    v_WayBillModel.PaymentStatus = null;
                }
                var orderType = "";

                if (!string.IsNullOrWhiteSpace(v_WayBillModel.OrderType))
                {
                    orderType = EscapeSql(v_WayBillModel.OrderType);
                    v_WayBillModel.OrderType = null;
                }
                var ShelfNo = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.ShelfNO))
                {
                    ShelfNo = EscapeSql(v_WayBillModel.ShelfNO);
                    v_WayBillModel.ShelfNO = null;
                }
                // Every condition is appended as " and ..." text, so the seed 1=1 keeps the WHERE
                // valid when no filter applies. Until the rewrite block inside the connection,
                // view columns use alias a, while t1, t2, t4, t16 and e refer to the tables joined
                // later.
                var queryIn = " 1=1 ";
                #region

                // Keywords doubles as the search mode: the equality-mode literal gives an exact
                // match on Consignees, and any other value gives a contains match.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Consignees))
                {
                    if (v_WayBillModel.Keywords == "精确搜索")
                    {
                        queryIn += $" and  a.Consignees = '{EscapeSql(v_WayBillModel.Consignees)}' ";
                    }
                    else
                    {
                        queryIn += $"and  a.Consignees like '%{EscapeSql(v_WayBillModel.Consignees)}%' ";
                    }
                    v_WayBillModel.Consignees = null;
                }
                // GetSearchFormateF sees the model after all special fields were cleared. When it
                // reports a key field only a.Id=@Id is added, which the rewrite later turns into
                // t1.FId=@Id and Dapper binds from the model's Id; its QueryField is then ignored.
                var searchObj = CommonFunctionHelper.GetSearchFormateF(v_WayBillModel);
                //格式化查询条件
                if (!string.IsNullOrWhiteSpace(searchObj.PKField))
                {
                    queryIn += $" and a.Id=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(searchObj.QueryField))
                    queryIn = queryIn + " and " + searchObj.QueryField;
                #endregion

                #region 格式化日期控件
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                   
                    // The range must be two dates joined by space, hyphen, space; a value without
                    // that separator leaves one element and dates[1] throws. DATEDIFF in days
                    // compares whole days, so both end dates are inclusive whatever their time
                    // part.
                    var dates = v_WayBillModel.BegEndDate.Split(new[] { " - " }, StringSplitOptions.None);
                    if (string.IsNullOrWhiteSpace(insideNumber) && string.IsNullOrWhiteSpace(expressNumer))
                    {
                        queryIn += $" and DATEDIFF(dd,a.CreateDate,'{EscapeSql(dates[0])}')<=0 and DATEDIFF(dd,a.CreateDate,'{EscapeSql(dates[1])}')>=0 ";
                    }

                }
                #endregion


                if (markList!=null && markList.Count > 0)
                {
                    // Marks are joined with commas, escaped, and each comma becomes a closing and
                    // opening quote pair, e.g. [A1, B'2] gives in ('A1','B''2'); a mark that
                    // itself contains a comma is split into two values.
                    var ids = string.Join(",", markList);
                    queryIn += $" and a.Marks in ('{EscapeSql(ids).Replace(",", "','")}')";
                }

                if (!string.IsNullOrWhiteSpace(expressNo))
                {
                    // The same text is compared with waybill number, marks, remarks, customer
                    // remarks, goods name, customer name, track number and any linked express
                    // number, by equality in the equality mode and by contains otherwise.
                    if (v_WayBillModel.Keywords == "精确搜索")
                    {
                        queryIn += $" and (a.Number = '{expressNo}' or a.Marks='{expressNo}' or a.Remarks='{expressNo}' or a.CustRemarks='{expressNo}' or a.GoodsName='{expressNo}' or t2.FName='{expressNo}' or t1.FTrackNo='{expressNo}' or  t1.FId in (SELECT a1.FWAYBILLID FROM T_SAL_WAYBILL_E a1 left join T_SAL_DELIVERYEXPRESS b1 on a1.FEXPRESSID=b1.FID  where b1.FEXPRESSNO = '{expressNo}')) ";
                    }
                    else
                    {
                        queryIn += $" and (a.Number like '%{expressNo}%' or a.Marks like '%{expressNo}%' or a.Remarks like '%{expressNo}%' or a.CustRemarks like '%{expressNo}%' or a.GoodsName like '%{expressNo}%' or t2.FName like '%{expressNo}%' or t1.FTrackNo like '%{expressNo}%'  or t1.FId in (SELECT a1.FWAYBILLID FROM T_SAL_WAYBILL_E a1 left join T_SAL_DELIVERYEXPRESS b1 on a1.FEXPRESSID=b1.FID  where b1.FEXPRESSNO like '%{expressNo}%')) ";
                    }
                }


                if (stockId != null)
                {
                    // The nullable id is concatenated as its number text, with no quotes.
                    queryIn += " and t1.FSTOCKID=" + stockId;
                }
                if (!string.IsNullOrWhiteSpace(numberTemp))
                {
                    // The unqualified Status here is rewritten to t1.FStatus by the alias step;
                    // commas split the value, e.g. A,B gives Status in ('A','B').
                    queryIn += $" and Status in ('{numberTemp.Replace(",", "','")}') ";
                }
                if (Status == "已到齐" || Status == "处理中")
                {
                    // Uses the Status copied before clearing. For these two statuses, waybills
                    // linked to any express row whose component field holds the literal tested
                    // here are left out.
                    queryIn += $"  and a.ID not in(select we.FWAYBILLID from T_SAL_DELIVERYEXPRESS w left join T_SAL_WAYBILL_E we on w.fid=we.fexpressid where FABNORMALCOMPONENT='异常件'   and we.FWAYBILLID is not null) ";
                }
                if (shippingMethodId != null)
                {
                    queryIn += $" and t1.FSHIPPINGMETHODID = {shippingMethodId}";
                }

                if (!string.IsNullOrWhiteSpace(insideNumber))
                {
                    // Contains match on the statistics row, whose join reads the combined
                    // waybill's row when FCombineNO is set.
                    queryIn += $" and e.FInsideNO like '%{insideNumber}%'";
                }
                if (v_WayBillModel.FormNO != null && v_WayBillModel.FormNO == "pdaTradition" && !string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // Keywords is wrapped in % and stored back on the model, then wrapped again in
                    // the LIKE text, e.g. AB gives '%%AB%%', which matches the same rows as
                    // '%AB%'.
                    v_WayBillModel.Keywords = $"%{v_WayBillModel.Keywords}%";
                    queryIn += $" and (t1.FNUMBER like '%{EscapeSql(v_WayBillModel.Keywords)}%' or t1.FMarks like '%{EscapeSql(v_WayBillModel.Keywords)}%')";

                    // Except for the one login company tested here, this form is limited to
                    // waybills created from six months ago up to today.
                    if (userSession.LoginCompany != "lanrerio")
                    {
                        var date_h6 = DateTime.Now.AddMonths(-6);
                        // DateTime.ToString uses the current culture of the running process, so
                        // the text must be a date form SQL Server can parse.
                        queryIn += $" and DATEDIFF(dd,a.CreateDate,'{date_h6.ToString()}')<=0 and DATEDIFF(dd,a.CreateDate,'{DateTime.Now.ToString()}')>=0 ";
                    }
                }
                else if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords != "精确搜索" && v_WayBillModel.Keywords != "模糊搜索")
                {
                    // For any Keywords other than the two mode literals, the % wrapped value is
                    // stored back on the model, which is the Dapper parameter object, so it is
                    // what a @Keywords parameter in the condition appended by
                    // GetKeywordsSearchCondition would receive.
                    v_WayBillModel.Keywords = $"%{v_WayBillModel.Keywords}%";
                    var docNo = CommonFunctionDALHelper.GetKeywordsSearchCondition(v_WayBillModel.FormNO, ref queryIn);
                }
                //查看收货列表
                if (v_WayBillModel.FormNO != null && v_WayBillModel.FormNO == "PDA_ViewReceipt_KP" && !string.IsNullOrWhiteSpace(number))
                {
                    // Receipt view: the number matches waybill number, marks or shelf number by
                    // contains. Clearing number skips the general number block below, and clearing
                    // Keywords makes every mode-dependent filter after it add nothing.
                    queryIn += $" and (t1.FNUMBER like '%{number}%' or t1.FMarks like '%{number}%' or t1.FSHELFNO like '%{number}%')";
                    number = null;
                    v_WayBillModel.Keywords = null;
                }
                if (!string.IsNullOrWhiteSpace(shippingMethodName))
                {
                    // Names may be separated by ASCII or full-width commas or semicolons; empty
                    // pieces are dropped, each piece is trimmed and quoted, e.g. "A, B;;C" gives
                    // in ('A','B','C'). A piece of spaces only becomes '' after trimming.
                    var nameList = shippingMethodName.Split(',', '，',';','；').Where(name => !String.IsNullOrEmpty(name)).ToArray();
                    var formattedNames = nameList.Select(name => $"'{name.Trim()}'");
                    var joinedNames = string.Join(",", formattedNames);
                    queryIn += $" and t4.FNAME in ({joinedNames}) ";
                }
                
                if (!string.IsNullOrWhiteSpace(number))
                {
                    // A value with newlines is a pasted list compared by equality against number,
                    // track number and marks, e.g. N1 newline N2 gives in ('N1','N2'). A single
                    // value needs one of the two mode literals in Keywords; otherwise no number
                    // condition is added.
                    if (number.Contains("\n") && number.Split('\n').Length > 0)
                    {
                        number = number.Replace("\n", ",");
                        queryIn += $" and (t1.FNumber in ('{number.Replace(",", "','")}') or t1.FTrackNo in('{number.Replace(",", "','")}') or t1.FMarks in('{number.Replace(",", "','")}') )  ";
                    }
                    else if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "精确搜索")
                    {
                        queryIn += $" and (a.Number = '{number}' or a.TrackNo  = '{number}' or a.Marks = '{number}')";
                    }
                    else if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "模糊搜索")
                    {
                        // The contains mode checks only the number column, whereas the equality
                        // mode also checks track number and marks.
                        queryIn += $" and a.Number like '%{number}%'";
                    }
                }
                if (!string.IsNullOrWhiteSpace(marks))
                {
                   
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "精确搜索")
                    {
                        queryIn += $" and a.Marks = '{marks}'";
                    }
                    else if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "模糊搜索")
                    {
                        queryIn += $" and a.Marks like '%{marks}%'";
                    }
                }
                if (!string.IsNullOrWhiteSpace(remarks))
                {

                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "精确搜索")
                    {
                        queryIn += $" and a.Remarks = '{remarks}'";
                    }
                    else if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "模糊搜索")
                    {
                        queryIn += $" and a.Remarks like '%{remarks}%'";
                    }

                }

                if (!string.IsNullOrWhiteSpace(goodsName))
                {

                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "精确搜索")
                    {
                        queryIn += $" and a.GoodsName = '{goodsName}'";
                    }
                    else if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "模糊搜索")
                    {
                        queryIn += $" and a.GoodsName like '%{goodsName}%'";
                    }
                }

                if (!string.IsNullOrWhiteSpace(customerName))
                {
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "精确搜索")
                    {
                        // t2 is the customer joined on t1.FCUSTOMERID, so this compares the
                        // customer's master name rather than any name stored on the waybill.
                        queryIn += $" and t2.FName = '{customerName}'";
                    }
                    else if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "模糊搜索")
                    {
                        queryIn += $" and t2.FName like '%{customerName}%'";
                    }
                }

                if (!string.IsNullOrWhiteSpace(customerNumber))
                {

                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "精确搜索")
                    {
                        queryIn += $" and t2.FNUMBER = '{customerNumber}'";
                    }
                    else if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "模糊搜索")
                    {
                        queryIn += $" and t2.FNUMBER like '%{customerNumber}%'";
                    }
                }

                if (!string.IsNullOrWhiteSpace(trackNo))
                {
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "精确搜索")
                    {
                        // Exact and contains matching here use t1.FTrackNo directly, so the alias
                        // rewrite does not change this text.
                        queryIn += $" and t1.FTrackNo = '{trackNo}'";
                    }
                    else if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "模糊搜索")
                    {
                        queryIn += $" and t1.FTrackNo like '%{trackNo}%'";
                    }
                }
                if (!string.IsNullOrWhiteSpace(tel))
                {
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "精确搜索")
                    {
                        queryIn += $" and t1.FTel = '{tel}'";
                    }
                    else if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "模糊搜索")
                    {
                        queryIn += $" and t1.FTel like '%{tel}%'";
                    }
                }

                if (!string.IsNullOrWhiteSpace(custNumer))
                {
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "精确搜索")
                    {
                        queryIn += $" and t1.FCustNumer = '{custNumer}'";
                    }
                    else if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords) && v_WayBillModel.Keywords == "模糊搜索")
                    {
                        queryIn += $" and t1.FCustNumer like '%{custNumer}%'";
                    }
                }

                if (!string.IsNullOrWhiteSpace(salerId))
                {
                    // SalerId is compared as quoted text; SQL Server converts it to the column's
                    // type.
                    queryIn += $" and (a.SalerId ='{salerId}') ";
                }
                if (!string.IsNullOrWhiteSpace(isComplete))
                {
                    // Compared as text against isnull(a.IsComplete,0), so a waybill with no
                    // IsComplete value matches a requested 0.
                    queryIn += $" and isnull(a.IsComplete,0)='{EscapeSql(isComplete)}'";
                }

                #region 根据是否集运单分组
                if (!string.IsNullOrWhiteSpace(groupStatus))
                {
                    if (groupStatus == "是")
                    {
                        // A null or zero GroupId counts as not grouped, so the first literal
                        // requires a positive GroupId and the second requires none.
                        queryIn += $" and isnull(a.GroupId,0)>0";
                    }
                    else if (groupStatus == "否")
                    {
                        queryIn += $" and isnull(a.GroupId,0)=0";
                    }
                }

                if (!string.IsNullOrWhiteSpace(writeOffStatus))
                {
                    // Comma-separated statuses become an IN list; a.WriteOffStatus becomes
                    // t1.FWriteOffStatus in the alias step.
                    queryIn += $" and a.WriteOffStatus in ('{writeOffStatus.Replace(",", "','")}') ";
                }

                if (!string.IsNullOrWhiteSpace(customerId))
                {
                   // Matches the real customer when one is set and the ordinary customer
                   // otherwise; with id 12, a row with FCUSTOMERID 12 and no real customer
                   // matches, and so does a row with FCUSTOMERID 5 and FREALCUSTOMERID 12.
                   queryIn += $" and ((t1.FCUSTOMERID={SqlNumberList(customerId)} and isnull(t1.FREALCUSTOMERID,0)=0) or t1.FREALCUSTOMERID={SqlNumberList(customerId)} )";
                }
                #endregion

                #region 根据物流单号
                var wayBillIds = "";
                // Depending on the login company, the express number either becomes a separate id
                // query run once the connection is open, or an IN subquery on T_SAL_WAYBILL_V
                // appended directly. The separate query carries none of the other filters; its ids
                // are added to queryIn later as a literal list.
                if (!string.IsNullOrWhiteSpace(expressNumer))
                {
                    if (userSession.LoginCompany == "gartemex" || userSession.LoginCompany == "lorrevik" || userSession.LoginCompany == "ENT")
                    {
                        // For these companies both the linked express number and the waybill's own
                        // delivery express number match by contains.
                        wayBillIds = $@"select t1.Fid from T_SAL_WAYBILL t1 left join  T_SAL_WAYBILL_E a1 on t1.FID=a1.FWAYBILLID left join T_SAL_DELIVERYEXPRESS b1 on a1.FEXPRESSID=b1.FID
                                where b1.FEXPRESSNO  like '%{ expressNumer }%' or t1.FDELIVERYEXPRESSNO like '%{ expressNumer }%'";
                    }
                     else if (userSession.LoginCompany == "ETA" || userSession.LoginCompany == "syterex") //ETA 查询最新物流单号的
                    {
                        if (v_WayBillModel.Keywords == "精确搜索")
                        {
                            // These companies search T_SAL_WAYBILL_V, equal in the equality mode
                            // and by contains otherwise.
                            queryIn += $" and t1.FID in (select FWAYBILLID from T_SAL_WAYBILL_V where FEXPRESSNUMBER = '{ expressNumer }')";
                        }
                        else
                        {
                            queryIn += $" and t1.FID in (select FWAYBILLID from T_SAL_WAYBILL_V where FEXPRESSNUMBER like '%{ expressNumer }%')";
                        }
                        
                    }
                    else
                    {
                        // Default case: a linked express number must match exactly, while the
                        // waybill's own delivery express number may match by contains.
                        wayBillIds = $@"select t1.Fid from T_SAL_WAYBILL t1 left join  T_SAL_WAYBILL_E a1 on t1.FID=a1.FWAYBILLID left join T_SAL_DELIVERYEXPRESS b1 on a1.FEXPRESSID=b1.FID
                                where b1.FEXPRESSNO = '{ expressNumer }' or t1.FDELIVERYEXPRESSNO like '%{ expressNumer }%'";
                    }
                }

                if (!string.IsNullOrWhiteSpace(v_WayBillModel.ExpressNoFindWillWay))
                {
                    // Matches a waybill number by contains, or the waybill whose linked express
                    // number equals the value. The subquery is compared with =, so it must return
                    // at most one row for the statement to run; this property is not cleared from
                    // the model.
                    queryIn += $@" and ( a.Number like '%{ EscapeSql(v_WayBillModel.ExpressNoFindWillWay) }%' or a.Id = (SELECT a1.FWAYBILLID FROM T_SAL_WAYBILL_E a1 left join T_SAL_DELIVERYEXPRESS b1 on a1.FEXPRESSID=b1.FID
                                  where FEXPRESSNO ='{ EscapeSql(v_WayBillModel.ExpressNoFindWillWay) }'))";
                }
                #endregion

                #region 公司权限
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.Stock))
                {
                    // Session scopes are inserted as given, unquoted, so Stock, AllCompany and
                    // AllCountry must hold comma-separated numeric ids.
                    queryIn += $" and t1.FSTOCKID in ({userSession.Stock}) ";
                }

                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany) && string.IsNullOrWhiteSpace(customerId))
                {
                    // The session company scope is dropped whenever a specific customer id was
                    // requested.
                    queryIn += $" and a.CompanyId in ({userSession.AllCompany}) ";
                }
                if (!string.IsNullOrWhiteSpace(customerCompany) && string.IsNullOrWhiteSpace(customerId) && userSession.LoginCompany != "ENT")
                {
                    // For most login companies a Company filter applies only without a customer
                    // id; for the company tested in the else branch it applies only together with
                    // a customer id.
                    queryIn += $" and t1.FCompanyId in ({SqlNumberList(customerCompany)}) ";
                }
                else if (!string.IsNullOrWhiteSpace(customerCompany) && !string.IsNullOrWhiteSpace(customerId) && userSession.LoginCompany == "ENT")
                {
                    queryIn += $" and t1.FCompanyId in ({SqlNumberList(customerCompany)}) ";
                }
              

                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    // FPortId is rewritten to t1.FPortId in the alias step.
                    queryIn += $" and FPortId in ({userSession.AllCountry}) ";
                }
                #endregion

                if (!string.IsNullOrWhiteSpace(isComplete))
                {
                    // Second IsComplete condition, numeric this time; both end up on
                    // t1.FIsComplete.
                    queryIn += $" and t1.FIsComplete ={SqlNumberList(isComplete)} ";
                }
                if (!string.IsNullOrWhiteSpace(paymentStatus))
                {
                    // t16 is the fee row of the waybill, so this filters on the fee's payment
                    // status.
                    queryIn += $" and t16.FPaymentStatus ='{paymentStatus}' ";
                }
                if (!string.IsNullOrWhiteSpace(orderType))
                {
                    queryIn += $" and t1.FORDERTYPE ='{orderType}' ";
                }
                if (!string.IsNullOrWhiteSpace(ShelfNo))
                {
                    queryIn += $" and t1.FSHELFNO ='{ShelfNo}' ";
                }
                if (!string.IsNullOrWhiteSpace(custServiceId))
                {
                    // Applied only for login companies whose code contains this text, matching
                    // either the customer's or the waybill's own service id; other companies get
                    // no condition for it.
                    if (userSession.LoginCompany.Contains("taltefen"))
                    {
                        queryIn += $" and (t2.FCustServiceId ='{custServiceId}' or t1.FCustServiceId={custServiceId} )";
                    }
                }
                #region  pda拣货查询空白
                if (v_WayBillModel.platform != null && v_WayBillModel.platform == "pdapick")
                {
                    if(userSession.LoginCompany != null && userSession.LoginCompany.Contains("dalsalix"))
                    {
                        // For PDA picking at companies whose code contains this text, waybills
                        // with an express row in the stored status and no shelf number are left
                        // out.
                        queryIn += $" and t1.FId not in(select b1.FWAYBILLID from T_SAL_DELIVERYEXPRESS a1 inner join T_SAL_WAYBILL_E b1 on a1.FID = b1.FEXPRESSID where a1.FSTATUS = '已入库' and isnull(a1.FSHELFNO, '') = '') ";
                    }
                  
                }
                #region 异常提示
                var defaultSqlWhereIn = "";
                // GetDefaultProcessStatus may fill this by reference with the form's default
                // condition; an empty result matters in count mode, where it forces a zero count.
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref defaultSqlWhereIn);
               // 如果客户公司为蓝翼，DZBQ打印标签后，裸标面单出现带收件人信息的面单
                if (userSession.LoginCompany == "jalvera" && v_WayBillModel.FormNO == "dzbq")
                {
                    // The Replace acts only if the default condition contains exactly this text,
                    // and then widens the empty-address test to addresses of one to four zeros.
                    // The added count subquery leaves out waybills whose number already appears in
                    // T_SAL_DELIVER.
                    defaultSqlWhereIn = defaultSqlWhereIn.Replace("or isnull(a.Address,'')=''", " or isnull(a.Address,'')='' or isnull(a.Address,'')='0' or isnull(a.Address,'')='00' or isnull(a.Address,'')='000' or isnull(a.Address,'')='0000' ");
                    defaultSqlWhereIn += $" and  (select count(1) from T_SAL_DELIVER where FNUMBER=t1.FNumber ) <= 0 ";
                }
                if (!string.IsNullOrEmpty(defaultSqlWhereIn))
                {
                    queryIn += defaultSqlWhereIn;
                }
                #endregion

                #region 统计业务份数
                // Count mode returns only the SQL text in platform and runs nothing. It uses the
                // view alias "a" before the column rewrites below, joined to the tables that the
                // t1, t2, t4, t16 and e conditions name.
                if (v_WayBillModel.platform == "count")
                {
                    if (string.IsNullOrEmpty(defaultSqlWhereIn))
                    {
                        // A form without a default condition gets 1=0, so its count statement
                        // returns zero.
                        queryIn += " and 1=0  ";
                    }
                    // A new model carries the statement text in platform, with FormNO escaped into
                    // a literal FormNumber column; iCount is left unchanged and no connection is
                    // opened, so the caller runs the statement.
                    var v_WayBill = new V_WayBillModel();
                    v_WayBill.platform = $@"select '{EscapeSql(v_WayBillModel.FormNO)}' as FormNumber, count(1) as CountStatus from V_SAL_WayBill a left join T_SAL_WAYBILL t1 on t1.FID=a.Id
                    left join T_BD_CUSTOMER t2 on t1.FCUSTOMERID=t2.FId left join T_BD_SUPPORTINFO t4 on t1.FSHIPPINGMETHODID=t4.FID left join T_SAL_WAYBILL_FEE t16 on t16.FID=a.FeeId
                    left join T_SAL_WAYBILL_STATISTICS e on e.FWAYBILLID = COALESCE(NULLIF(t1.FCombineNO, ''), t1.FID) where {queryIn} ";
                    dataAllList.Add(v_WayBill);
                    return dataAllList;
                }
                #endregion

                #endregion

                // The connection string comes from configuration on each call, and the using block
                // disposes the connection on every return and on exceptions.
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    #region 获取最终SQL
                    // Rewrites view-style names to the aliases of the join below. Replace is
                    // plain, case-sensitive substring matching, and order matters: the specific
                    // a.CustomerName and a.PaymentStatus rules run before the general a. rule,
                    // which would otherwise yield t1.FCustomerName. Example: a.Marks = 'X' becomes
                    // t1.FMarks = 'X'. Any search text containing one of these substrings is
                    // rewritten too.
                    queryIn = queryIn.Replace("ShippingMethodName", "t4.FNAME");
                    queryIn = queryIn.Replace("ShippingMethodNumber", "t4.FNUMBER");
                    queryIn = queryIn.Replace("FShippingChannelId", "t1.FShippingChannelId");
                    queryIn = queryIn.Replace("FChannelSupplierId", "t1.FChannelSupplierId");
                    queryIn = queryIn.Replace("a.CustomerName", "t2.FName");
                    // These two rules turn the unqualified Status conditions, with or without an
                    // opening parenthesis, into t1.FStatus.
                    queryIn = queryIn.Replace("and Status", "and t1.FStatus");
                    queryIn = queryIn.Replace("and (Status", "and (t1.FStatus");
                    queryIn = queryIn.Replace("and FStatus", "and t1.FStatus");
                    queryIn = queryIn.Replace("FPortId", "t1.FPortId");
                    queryIn = queryIn.Replace("FCustomerId", "t1.FCUSTOMERID");
                    queryIn = queryIn.Replace("isnull(GroupId,0)", "isnull(a.GroupId,0)");
                    queryIn = queryIn.Replace("PostStationName", "t23.FNAME");
                    queryIn = queryIn.Replace("a.PaymentStatus", "t16.FPaymentStatus");
                    queryIn = queryIn.Replace("a.", "t1.F");
                    #endregion

                    #region 根据快递过滤
                    if (!string.IsNullOrWhiteSpace(wayBillIds))
                    {
                        // Runs the id query built for the express number, buffering all ids; when
                        // none are found the method returns the empty list and iCount keeps its
                        // incoming value.
                        var wayIdLiList = connection.Query<long>(wayBillIds, null, (IDbTransaction)null, true).ToList();
                        if (wayIdLiList != null && wayIdLiList.Count > 0)
                        {
                            // The ids are inlined as a literal list, e.g. 5 and 9 give t1.FId in
                            // (5,9).
                            queryIn += $" and t1.FId in ({string.Join(",", wayIdLiList.ToArray())})";
                        }
                        else
                        {
                            return dataAllList;
                        }
                    }
                    #endregion

                    var userType = "";
                    if (userSession.LoginCompany == "obrivex")
                    {
                        // For one login company, waybills whose fee row is typed agent are left
                        // out of both the count and the page.
                        userType += $" and isnull(t16.FCUSTOMERTYPE,'')<>'agent' ";
                    }
                    //查询相应的闲置字段
                    var sql_id = $"select t1.FID ";


                    // Join shared by the count, page and detail queries. Each waybill gets at most
                    // one row from each OUTER APPLY: the newest invoice for its latest container,
                    // the newest direct track, the newest container track, and latestTrack, the
                    // newer of those two, with the direct track winning an equal date through
                    // Priority. The e join reads the statistics row of the waybill named in
                    // FCombineNO when it is set.
                    var sql_join = $@" from T_SAL_WAYBILL t1
                    left join T_BD_SUPPORTINFO t4 on t1.FSHIPPINGMETHODID=t4.FID
                    left join T_BD_SHIPPINGCHANNELENTRY t6 on t1.FSHIPPINGCHANNELID=t6.FID
                    left join T_BD_SUPPORTINFO t5 on t1.FGOODSNATUREID=t5.FID
                    left join T_BD_CHANNEL_SUPPLIER t7 on t1.FCHANNELSUPPLIERID=t7.FID  
                    left join T_BD_STAFF t8 on t1.FSALERID=t8.FID
                    left join T_BD_SUPPORTINFO t10 on t1.FPORTID=t10.FID
                    left join T_BD_PORTINFO t11 on t1.FDESTINATIONPORTID=t11.FID
                    left join T_BD_SUPPORTINFO t12 on t1.FSHIPMENTID=t12.FID
                    left join T_BD_PORTINFO t13 on t1.FSHIPMENTPORTID=t13.FID
                    left join T_BD_CUSTOMER t2 on t1.FCUSTOMERID=t2.FId
                    left join T_BD_COMPANY t14 on t1.FCOMPANYID=t14.FID
                    left join T_BD_STAFF t15 on t1.FPICKERID=t15.FID
                    left join T_SAL_WAYBILL_FEE t16 on t1.FID=t16.FWAYBILLID
                    left join T_BD_CUSTOMER t17 on t16.FCUSTOMERID=t17.FId
                    left join T_BD_COMPANY t18 on t16.FCOMPANYID=t18.FID
                    left join T_SAL_WAYBILL_Q t19 on t1.FID=t19.FWAYBILLID
                    left join T_BD_STAFF t20 on t1.FMODIFIERID=t20.FID 
                    --left join T_BD_Channel_supplier t21 on t1.FCHANNELSUPPLIERID=t21.FId
					left join T_BD_SUPPORTINFO t22 on t7.FPRINTFORMATID=t22.FID 
					
                    left join T_SAL_WAYBILL_STATISTICS e   ON e.FWAYBILLID = COALESCE(NULLIF(t1.FCombineNO, ''), t1.FID)
                    left join T_SAL_WAYBILL tsw2  on tsw2.FID = t1.FCombineNO
	                left join T_SAL_GROUP t23 on t23.FID=t1.FGROUPID
                    left join T_BD_TABLELOCK g on g.FBILLID=t1.FId
                    left join T_BD_Staff b on b.FId=g.FUSERID
                    left join (select SUM(case when isnull(FISFULLVOLUME,0)=0 then isnull(FQTY,0) else 1 end) QTY_Z,FWAYBILLID from T_SAL_WAYBILL_V  group by FWAYBILLID ) t24 on  t24.FWAYBILLID=t1.FID
                    left join  T_BD_WAREHOUSE t25 on t25.fid=t1.fSTOCKID
                    left join T_BD_SUPPORTINFO t26 on t1.FPACKAGINGTYPEID=t26.FID
                    left join T_BD_SUPPORTINFO t27 on t1.FMATERIALQUALITYID=t27.FID
                    left join T_BD_SUPPORTINFO t28 on t1.FUNPACKINGMETHOD=t28.FID
                    left join T_BD_SUPPORTINFO t29 on t7.FSUPPLIERID=t29.FID 
                    left join T_SAL_CONTAINER t30 on t30.FID = e.FCONTAINERID_MAX
                    --left join T_SAL_Container_W t34 on t34.FWAYBILLID =t1.FID and t34.FContainerId = t30.FID
                    left join T_BD_STAFF t31 on t1.FCREATERID=t31.FID
                    OUTER APPLY (
                        SELECT TOP 1
                            cw.FINVOICENO
                        FROM T_SAL_Container_W cw WITH (NOLOCK)
                        WHERE cw.FWAYBILLID = t1.FID
                          AND cw.FContainerId = t30.FID
                        ORDER BY cw.FINVOICENO DESC
                    ) t34
                    --查询最新的跟踪信息，优先选择直接跟踪信息，如果没有则选择集装箱跟踪信息
                     OUTER APPLY
                    (
                        SELECT TOP (1)
                               si.FNAME,
                               wt.FCREATEDATE
                        FROM dbo.T_SAL_WAYBILL_T wt
                        LEFT JOIN dbo.T_BD_SUPPORTINFO si
                            ON si.FID = wt.FTRACKID
                        WHERE wt.FWAYBILLID = t1.FID
                          AND wt.FCREATEDATE IS NOT NULL
                        ORDER BY wt.FCREATEDATE DESC, wt.FID DESC
                    ) directTrack

                    OUTER APPLY
                    (
                        SELECT TOP (1)
                               si.FNAME,
                               ct.FCREATEDATE
                        FROM dbo.T_SAL_CONTAINER_W cw
                        INNER JOIN dbo.T_SAL_CONTAINER_T ct
                            ON ct.FCONTAINERID = cw.FCONTAINERID
                        LEFT JOIN dbo.T_BD_SUPPORTINFO si
                            ON si.FID = ct.FTRACKID
                        WHERE cw.FWAYBILLID = t1.FID
                          AND ct.FCREATEDATE IS NOT NULL
                        ORDER BY ct.FCREATEDATE DESC, ct.FID DESC
                    ) containerTrack

                    OUTER APPLY
                    (
                        SELECT TOP (1) x.FNAME
                        FROM
                        (
                            VALUES
                                (directTrack.FNAME, directTrack.FCREATEDATE, 1),
                                (containerTrack.FNAME, containerTrack.FCREATEDATE, 2)
                        ) x(FNAME, FCREATEDATE, Priority)
                        WHERE x.FCREATEDATE IS NOT NULL
                        ORDER BY x.FCREATEDATE DESC, x.Priority
                    ) latestTrack
                   --left join (select sum(FAMOUNT) SBHZ ,sum(FQTY) SBJS ,FWAYBILLID from T_SAL_WAYBILL_D  group by FWAYBILLID ) t30 on  t30.FWAYBILLID=t1.FID
                   -- left join (select Min(FID) ImgId ,FWAYBILLID from T_SAL_WAYBILL_I  group by FWAYBILLID ) t32 on  t32.FWAYBILLID=t1.FID
                       
                    ";
                    #region 优化后T_SQL_WAYBILL_I 子查询的 join
                    

                    // Appended only to the detail query, since the count and page queries select
                    // only a count or FID; ImgId is the smallest image row id of each waybill.
                    var leftJoinWayBillI = @" LEFT JOIN (
                        SELECT 
                            MIN(FID) AS ImgId,
                            FWAYBILLID
                        FROM T_SAL_WAYBILL_I
                        GROUP BY FWAYBILLID
                    ) t32 ON t32.FWAYBILLID = t1.FID ";
                    #endregion

                    #region 增加体积尺寸
                    if (userSession.LoginCompany == "prilazo" && spliceOperator == "5")
                    {
                        // Per waybill, every volume row becomes L*W*H*QTY followed by a full-width
                        // comma, joined with commas through FOR XML PATH, and STUFF removes the
                        // leading comma; rows 10,20,30,2 and 5,5,5,1 give "10*20*30*2，,5*5*5*1，".
                        // CONVERT to FLOAT drops trailing decimal zeros, e.g. 10.50 shows as 10.5.
                        sql_join += $"LEFT JOIN (\r\n                                SELECT \r\n                                    t32.FWAYBILLID,  \r\n                                    STUFF((\r\n                                        SELECT ',' + \r\n                                               CONVERT(VARCHAR, CONVERT(FLOAT, t31.FLENGTH)) + '*' +\r\n                                               CONVERT(VARCHAR, CONVERT(FLOAT, t31.FWidth)) + '*' +\r\n                                               CONVERT(VARCHAR, CONVERT(FLOAT, t31.FHEIGHT)) + '*' + \r\n                                               CONVERT(VARCHAR, CONVERT(FLOAT, t31.FQTY)) + '，'\r\n                                        FROM T_SAL_WAYBILL_V t31 \r\n                                        WHERE t31.FWAYBILLID = t32.FWAYBILLID \r\n                                        FOR XML PATH('')\r\n                                    ), 1, 1, '') AS Size\r\n                                FROM T_SAL_WAYBILL_V t32 \r\n                                GROUP BY t32.FWAYBILLID \r\n                            ) t33 ON t1.FId = t33.FWAYBILLID ";
                    }
                    #endregion
                     

                    //排序SQL
                    var sql_where = $" where   {queryIn}  and t1.FGROUPID=0 {userType} ";


                    // The count uses the same join and WHERE as the page, and is taken before the
                    // join is swapped for the company below.
                    var sql_count = $"select count(1) as Id " + sql_join + sql_where;




                    // Dapper binds any @ parameters from the model's properties, including values
                    // left in them by the % wrapping of Keywords.
                    iCount =  connection.QueryFirstOrDefault<int>(sql_count, v_WayBillModel);
                    if (userSession.LoginCompany == "prineza")
                    {
                        // For this company the join is swapped after the count for a shorter one
                        // without the creator, invoice, track, combined-number and image-related
                        // joins; its CASE on FCombineNO picks the same statistics row as the
                        // COALESCE form. The WHERE is rebuilt from the same parts.
                        sql_join = $@" from T_SAL_WAYBILL t1
                    left join T_BD_SUPPORTINFO t4 on t1.FSHIPPINGMETHODID=t4.FID
                    left join T_BD_SHIPPINGCHANNELENTRY t6 on t1.FSHIPPINGCHANNELID=t6.FID
                    left join T_BD_SUPPORTINFO t5 on t1.FGOODSNATUREID=t5.FID
                    left join T_BD_CHANNEL_SUPPLIER t7 on t1.FCHANNELSUPPLIERID=t7.FID  
                    left join T_BD_STAFF t8 on t1.FSALERID=t8.FID
                    left join T_BD_SUPPORTINFO t10 on t1.FPORTID=t10.FID
                    left join T_BD_PORTINFO t11 on t1.FDESTINATIONPORTID=t11.FID
                    left join T_BD_SUPPORTINFO t12 on t1.FSHIPMENTID=t12.FID
                    left join T_BD_PORTINFO t13 on t1.FSHIPMENTPORTID=t13.FID
                    left join T_BD_CUSTOMER t2 on t1.FCUSTOMERID=t2.FId
                    left join T_BD_COMPANY t14 on t1.FCOMPANYID=t14.FID
                    left join T_BD_STAFF t15 on t1.FPICKERID=t15.FID
                    left join T_SAL_WAYBILL_FEE t16 on t1.FID=t16.FWAYBILLID
                    left join T_BD_CUSTOMER t17 on t16.FCUSTOMERID=t17.FId
                    left join T_BD_COMPANY t18 on t16.FCOMPANYID=t18.FID
                    left join T_SAL_WAYBILL_Q t19 on t1.FID=t19.FWAYBILLID
                    left join T_BD_STAFF t20 on t1.FMODIFIERID=t20.FID 
                    --left join T_BD_Channel_supplier t21 on t1.FCHANNELSUPPLIERID=t21.FId
					left join T_BD_SUPPORTINFO t22 on t7.FPRINTFORMATID=t22.FID 
					
                    left join T_SAL_WAYBILL_STATISTICS e  on case when t1.FCombineNO<>''then fCombineNO else t1.FID end=e.FWAYBILLID  --on t1.FId=e.FWAYBILLID 
	                left join T_SAL_GROUP t23 on t23.FID=t1.FGROUPID
                    left join T_BD_TABLELOCK g on g.FBILLID=t1.FId
                    left join T_BD_Staff b on b.FId=g.FUSERID
                    left join (select SUM(case when isnull(FISFULLVOLUME,0)=0 then isnull(FQTY,0) else 1 end) QTY_Z,FWAYBILLID from T_SAL_WAYBILL_V  group by FWAYBILLID ) t24 on  t24.FWAYBILLID=t1.FID
                    left join  T_BD_WAREHOUSE t25 on t25.fid=t1.fSTOCKID
                    left join T_BD_SUPPORTINFO t26 on t1.FPACKAGINGTYPEID=t26.FID
                    left join T_BD_SUPPORTINFO t27 on t1.FMATERIALQUALITYID=t27.FID
                    left join T_BD_SUPPORTINFO t28 on t1.FUNPACKINGMETHOD=t28.FID
                    left join T_BD_SUPPORTINFO t29 on t7.FSUPPLIERID=t29.FID 
                    left join T_SAL_CONTAINER t30 on t30.FID = e.FCONTAINERID_MAX
                   --left join (select sum(FAMOUNT) SBHZ ,sum(FQTY) SBJS ,FWAYBILLID from T_SAL_WAYBILL_D  group by FWAYBILLID ) t30 on  t30.FWAYBILLID=t1.FID
                   --left join (select Min(FID) ImgId ,FWAYBILLID from T_SAL_WAYBILL_I  group by FWAYBILLID ) t31 on  t31.FWAYBILLID=t1.FID
                    ";

                        sql_where = $" where   {queryIn}  and t1.FGROUPID=0 {userType} ";
                    }
                    // OFFSET skips limit times (page - 1) rows, e.g. limit 20 and page 3 skip 40
                    // rows and return the next 20; page is 1-based and the FID descending order
                    // keeps pages stable.
                    var sql_final = $@"select t1.FID " + sql_join + sql_where + $@" order by t1.FID desc  OFFSET {v_WayBillModel.limit * (v_WayBillModel.page - 1)} ROWS FETCH NEXT {v_WayBillModel.limit} ROWS ONLY ";

                    // Only ids are fetched for the page, so the wide column list and its per-row
                    // subqueries run for at most limit waybills.
                    var waybillIds = connection.Query<long>(sql_final, v_WayBillModel, null, true).ToList();
                    // With no ids on this page the detail query is skipped and the empty list is
                    // returned, with iCount already set.
                    if (waybillIds.Any()) // 提高性能
                    {
                        // prineza
                        if (userSession.LoginCompany == "prineza")
                        {
                            // 增加陆特个性化的字段
                            var lutestockType = @" ,t1.FLUTESTOCKID LuTeStockId,(select Fname from T_BD_SUPPORTINFO stockType where stockType.FID =t1.FLUTESTOCKID) as LuTeStockName ";

                            // Differs from the default list: no PDF, creator, invoice, image, size
                            // or track columns and no receivable columns, arrival time formatted
                            // with FORMAT, CombineNO taken raw from FCOMBINENO rather than the
                            // combined waybill's number, and the estimated arrival date read only
                            // from the statistics row.
                            sql_id = $@"select FORMAT(t1.FARRIVALTIME, 'yyyy-MM-dd HH:mm:ss') ArrivalTime,t1.FTag Tag,t1.fStreet Street,t28.FNAME UnpackingMethodName, 
                        t1.FLASTSTATUS LASTSTATUS,t1.FShelfNO ShelfNO,t1.FDELIVERYEXPRESSNO DELIVERYEXPRESSNO,t1.FDELIVERYEXPRESSCOMPANY DELIVERYEXPRESSCOMPANY, t26.FNAME PACKAGINGTYPENAME,
                    iif(isnull(t1.FMATERIALQUALITY,'')='', t27.FNAME, t1.FMATERIALQUALITY) MATERIALQUALITYNAME,t6.FBillingMethod BillingMethod,t1.FID as Id,t1.FNUMBER as Number,isnull(t2.FNumber,'') as CustomerNumber,t2.FName as CustomerName,t1.FCUSTOMERID as CustomerId
                    ,t1.FQTY  as QTY,t1.FWEIGHT as Weight,t1.FVOLUME as Volume,  t1.FGOODSNAME as GoodsName
                    ,CONVERT(nvarchar,t1.FSTORAGEDATE,20)as StorageDate,t1.FDEDUCTIONSTATUS DeductionStatus
                    ,t4.FNUMBER as ShippingMethodNumber,t4.FNAME as ShippingMethodName,t1.FSHIPPINGMETHODID as ShippingMethodId,t5.FNAME as GoodsNatureName,t1.FSTATUS as Status,t1.FREMARKS as Remarks
                    ,t1.FGOODSNATUREID as GoodsNatureId,t1.FISCOMBINE as IsCombine,t16.FCOSTFREIGHT as CostFreight
                    ,CONVERT(nvarchar,t1.FCREATEDATE,20) as CreateDate,t16.FChargeVolume as ChargeVolume,t1.FSALERID as SalerId,t8.FName as SalerName
                    ,t1.FSHIPPINGCHANNELID as ShippingChannelId,t6.FNUMBER as ShippingChannelNumber,t6.FNAME as ShippingChannelName
                    ,t16.FWRITEOFFSTATUS as WriteOffStatus,t16.FWRITEOFFAMOUNT as WriteOffAmount,t1.FORDERTYPE AS OrderType
                    ,t16.FFREIGHT as Freight,t16.FTAX as Tax,t16.FEXTRASAMOUNT as ExtrasAmount,t16.FDELIVERYCHARGE as DeliveryCharge
                    ,t16.FPACKINGCHARGE as PackingCharge,t16.FSPECIALOPERATIONFEE as SpecialOperationFee,t16.FPAYCHARGE as PayCharge
                    ,t16.FTOTALAMOUNT as TotalAmount, t1.FCOMBINENO AS CombineNO,t7.FREMARK as ChannelSupplierRemark,t7.FREMARK  as ChannelRemark
                    ,t1.FCHANNELSUPPLIERID as ChannelSupplierId ,CONVERT(nvarchar,t1.FPACKEDDATE,20) as PackedDate,CONVERT(nvarchar,t1.FDELIVERYDATE,20) as DeliveryDate
                    ,t1.FCUSTOMERVOLUME as CustomerVolume,t16.FUNITPRICE as UnitPrice,t16.FPREFERENTIALAMOUNT as  PreferentialAmount,t1.FTRACKNO as TrackNo
                    ,t1.FPostcode as Postcode, t1.FAddress as Address,t1.FTEL as Tel,t1.FMARKS as Marks,t1.FConsignees as Consignees,t1.FPORTID as PortId 
                    ,t1.FPSREMARKS as PsRemarks,t1.FBILLREMARKS as BillRemarks,t1.FIsExport as IsExport ,t1.FCUSTNUMER as CustNumer
                    ,t1.FISSEPARATECUSTOMSCLEARANCE as IsSeparateCustomsClearance,t1.FGroupId as GroupId,t16.FCUSTOMSCLEARANCEFEE as CustomsClearanceFee,t1.IsLock
                    ,t1.FSHIPMENTID as ShipmentId,t16.FINSURANCECOST as InsuranceCost,t16.FActualPayment ActualPayment
                    ,t16.FFUMIGATIONCOST as FumigationCost,t1.FSHIPMENTPORTID as ShipmentPortId,t1.FCLEARANCEWAY as ClearanceWay,t1.FCABINETTYPE as CabinetType
                    ,t1.FISFUMIGATION as IsFumigation,t1.FISINSURANCE as IsInsurance,t1.FDESTINATIONPORTID as DestinationPortId
                    ,t10.FNAME AS PortName,t11.FNAME AS DestinationPortName,t12.FNAME AS ShipmentName,t13.FNAME AS ShipmentPortName,t1.FISCOMPLETE as IsComplete
                    ,t1.FCONFIRMVOLUME AS ConfirmVolume ,t1.FCONFIRMWEIGHT AS ConfirmWeight,t1.FISUNPACK as IsUnpack,t1.FPICKERID as PickerId,t15.FNAME as PickerName
                    ,t16.FCOMPANYID as CompanyId,t14.FCOMPANYNAME as CompanyName,t16.FPAYMENTSTATUS AS PaymentStatus,t1.FISCOPY as IsCopy
                    ,isnull(t16.FCUSTOMERTYPE,'customer') AS CustomerType,t16.FID as FeeId,t16.FCOMPANYID as FeeCompanyId,t18.FCOMPANYNAME as FeeCompanyName
                    ,t17.FNumber as FeeCustomerNumber,t17.FName as FeeCustomerName,t16.FCUSTOMERID as FeeCustomerId
                    ,t1.FACTUALDECLAREDVALUE as ActualDeclaredValue,t1.FTOTALDECLAREDVALUE as TotalDeclaredValue,t19.FUEN as UEN,T19.FCOMPANYNAME as UCompanyName
                    ,t20.FNAME as ModifyName, t1.FMODIFIERID as ModifierId, CONVERT(nvarchar,t1.FMODIFYDATE,20) as ModifyDate
                    ,t1.FPAYMENTMETHOD PaymentMethod,t1.FVALUEADDEDSERVICES ValueAddedServices,t1.FEXPRESSBAG ExpressBag,t1.FWOVENBAGS WovenBags,t1.FCARTONS Cartons
                    ,t16.FWRITEOFFDATE as WriteOffDate , CONVERT(nvarchar,t16.FPAYMENTDATE,20) PaymentDate, t1.FState as State, t1.FCity as City, t1.FArea as Area, t1.FCUSTREMARKS as CUSTREMARKS
					 ,t7.FPrintFormatId as PrintFormatId,t22.FNAME as PrintFormatName,e.FInsideNO as InsideNO,isnull(e.FExpressBill,0) as ExpressBill, e.FExpressQTY as ExpressQTY,
                    e.FEstimatedArrivalDate as  EstimatedArrivalDate
                        ,case when isnull(t1.FGROUPID,0)=0 then '否' else '是' end as IsGroup,t23.FName PostStationName,isnull(t24.QTY_Z,0) QTY_Z
                    ,t1.FRECEVECOMPANY ReceveCompany,t1.FSTOCKID STOCKID ,t25.FNAME STOCKNAME,isnull(b.FNAME,'') IsPicking,t29.FNUMBER as SupplierCode
                  -- ,t30.SBHZ,t30.SBJS
                    ,t30.FExternalNO as ExternalNO  { lutestockType }";
                        }
                        else
                        {
                            // Default receivable columns are constants, so the result shape has
                            // ReceiveAmount and ReceivableStatus for every other company.
                            var arControl = ",0 AS ReceiveAmount,'' AS ReceivableStatus";
                            // For these companies ReceiveAmount sums the waybill's receivable
                            // amounts, and ReceivableStatus takes one status from receivables of
                            // the waybill or of its first container, mapping an empty or the
                            // tested unpaid value to the first literal and anything else to the
                            // second.
                            if (userSession.LoginCompany == "melbenia" || userSession.LoginCompany == "taltefen" || userSession.LoginCompany == "syterex")
                            {
                                //上架改造，增加是否已核销判断，否走应收
                               arControl = $@",(
                                            SELECT SUM
                                              ( inn_rece.FAMOUNT ) 
                                            FROM
                                              T_AR_RECEIVABLE inn_rece
                                            WHERE
                                              FWAYBILLID = t1.fid 
                                            ) ReceiveAmount,(
                                            -- OR 两个不同列会导致对 T_AR_RECEIVABLE 建整表 spool(worktable 数百万行扫描），拆成 UNION ALL 使两个分支各自走索引 seek
                                            SELECT top 1 inn_status FROM (
                                            SELECT
                                              (CASE

                                                        WHEN isnull( inn_rece.FWriteoffStatus, '' ) = ''
                                                        OR inn_rece.FWriteoffStatus= '未核销' THEN
                                                          '未付款' ELSE '已付款'
                                                        END ) inn_status
                                            FROM
                                              T_AR_RECEIVABLE inn_rece
                                            WHERE
                                              inn_rece.FWAYBILLID = t1.fid
                                            UNION ALL
                                            SELECT
                                              (CASE

                                                        WHEN isnull( inn_rece.FWriteoffStatus, '' ) = ''
                                                        OR inn_rece.FWriteoffStatus= '未核销' THEN
                                                          '未付款' ELSE '已付款'
                                                        END )
                                            FROM
                                              T_AR_RECEIVABLE inn_rece
                                            WHERE
                                              inn_rece.FCONTAINERID =(select top 1 FCONTAINERID from T_SAL_CONTAINER_W where FWAYBILLID=t1.FID)
                                            ) inn_all
                                            ) ReceivableStatus";
                            }
                            var sizeColumn = "";
                            if (userSession.LoginCompany == "prilazo" && spliceOperator == "5")
                            {
                                // Uses the same condition as the size join, so t33 exists whenever
                                // this column is selected.
                                sizeColumn = $",t33.Size";
                            }
                            var actualPaymentColumn = ",t16.FActualPayment ActualPayment";
                            if (userSession != null && userSession.LoginCompany == "vellazo" && !string.IsNullOrWhiteSpace(userSession.PostName) && userSession.PostName.Contains("操作"))
                            {
                                // For this company, users whose PostName contains the tested text
                                // get ActualPayment as null instead of the fee value.
                                actualPaymentColumn = $",null ActualPayment";
                            }
                            // Default column list. The estimated arrival date uses the statistics
                            // value when it converts to a datetime, else the container's value,
                            // formatted with style 23 as year-month-day; CombineNO is the number
                            // of the combined waybill; track_Name is the latestTrack name.
                            sql_id = $@"select t1.FPDF PDF, CONVERT(nvarchar,t1.FARRIVALTIME,20) ArrivalTime,t1.FTag Tag,t1.fStreet Street,t28.FNAME UnpackingMethodName, t1.FLASTSTATUS LASTSTATUS,t1.FShelfNO ShelfNO,t1.FDELIVERYEXPRESSNO DELIVERYEXPRESSNO,t1.FDELIVERYEXPRESSCOMPANY DELIVERYEXPRESSCOMPANY, t26.FNAME PACKAGINGTYPENAME,iif(isnull(t1.FMATERIALQUALITY,'')='', t27.FNAME, t1.FMATERIALQUALITY) MATERIALQUALITYNAME,t6.FBillingMethod BillingMethod,t1.FID as Id,t1.FNUMBER as Number,isnull(t2.FNumber,'') as CustomerNumber,t2.FName as CustomerName,t1.FCUSTOMERID as CustomerId
                            ,t1.FQTY  as QTY,t1.FWEIGHT as Weight,t1.FVOLUME as Volume,  t1.FGOODSNAME as GoodsName,t1.FGOODSENNAME as GoodsEnName
                            ,CONVERT(nvarchar,t1.FSTORAGEDATE,20)as StorageDate,t1.FDEDUCTIONSTATUS DeductionStatus
                            ,t4.FNUMBER as ShippingMethodNumber,t4.FNAME as ShippingMethodName,t1.FSHIPPINGMETHODID as ShippingMethodId,t5.FNAME as GoodsNatureName,t1.FSTATUS as Status,t1.FREMARKS as Remarks
                            ,t1.FGOODSNATUREID as GoodsNatureId,t1.FISCOMBINE as IsCombine,t16.FCOSTFREIGHT as CostFreight
                            ,CONVERT(nvarchar,t1.FCREATEDATE,20) as CreateDate,t31.FName CreaterName, t16.FChargeVolume as ChargeVolume,t1.FSALERID as SalerId,t8.FName as SalerName
                            ,t1.FSHIPPINGCHANNELID as ShippingChannelId,t6.FNUMBER as ShippingChannelNumber,t6.FNAME as ShippingChannelName
                            ,t16.FWRITEOFFSTATUS as WriteOffStatus,t16.FWRITEOFFAMOUNT as WriteOffAmount,t1.FORDERTYPE AS OrderType
                            ,t16.FFREIGHT as Freight,t16.FTAX as Tax,t16.FEXTRASAMOUNT as ExtrasAmount,t16.FDELIVERYCHARGE as DeliveryCharge
                            ,t16.FPACKINGCHARGE as PackingCharge,t16.FSPECIALOPERATIONFEE as SpecialOperationFee,t16.FPAYCHARGE as PayCharge
                            ,t16.FTOTALAMOUNT as TotalAmount, tsw2.FNUMBER AS CombineNO,t7.FREMARK as ChannelSupplierRemark,t7.FREMARK  as ChannelRemark
                            ,t1.FCHANNELSUPPLIERID as ChannelSupplierId ,CONVERT(nvarchar,t1.FPACKEDDATE,20) as PackedDate,CONVERT(nvarchar,t1.FDELIVERYDATE,20) as DeliveryDate
                            ,t1.FCUSTOMERVOLUME as CustomerVolume,t16.FUNITPRICE as UnitPrice,t16.FPREFERENTIALAMOUNT as  PreferentialAmount,t1.FTRACKNO as TrackNo
                            ,t1.FPostcode as Postcode, t1.FAddress as Address,t1.FTEL as Tel,t1.FMARKS as Marks,t1.FConsignees as Consignees,t1.FPORTID as PortId 
                            ,t1.FPSREMARKS as PsRemarks,t1.FBILLREMARKS as BillRemarks,t1.FIsExport as IsExport ,t1.FCUSTNUMER as CustNumer
                            ,t1.FISSEPARATECUSTOMSCLEARANCE as IsSeparateCustomsClearance,t1.FGroupId as GroupId,t16.FCUSTOMSCLEARANCEFEE as CustomsClearanceFee,t1.IsLock
                            ,t1.FSHIPMENTID as ShipmentId,t16.FINSURANCECOST as InsuranceCost {actualPaymentColumn} {arControl}
                            ,t16.FFUMIGATIONCOST as FumigationCost,t1.FSHIPMENTPORTID as ShipmentPortId,t1.FCLEARANCEWAY as ClearanceWay,t1.FCABINETTYPE as CabinetType
                            ,t1.FISFUMIGATION as IsFumigation,t1.FISINSURANCE as IsInsurance,t1.FDESTINATIONPORTID as DestinationPortId
                            ,t10.FNAME AS PortName,t11.FNAME AS DestinationPortName,t12.FNAME AS ShipmentName,t13.FNAME AS ShipmentPortName,t1.FISCOMPLETE as IsComplete
                            ,t1.FCONFIRMVOLUME AS ConfirmVolume ,t1.FCONFIRMWEIGHT AS ConfirmWeight,t1.FISUNPACK as IsUnpack,t1.FPICKERID as PickerId,t15.FNAME as PickerName
                            ,t16.FCOMPANYID as CompanyId,t14.FCOMPANYNAME as CompanyName,t16.FPAYMENTSTATUS AS PaymentStatus,t1.FISCOPY as IsCopy
                            ,isnull(t16.FCUSTOMERTYPE,'customer') AS CustomerType,t16.FID as FeeId,t16.FCOMPANYID as FeeCompanyId,t18.FCOMPANYNAME as FeeCompanyName
                            ,t17.FNumber as FeeCustomerNumber,t17.FName as FeeCustomerName,t16.FCUSTOMERID as FeeCustomerId
                            ,t1.FACTUALDECLAREDVALUE as ActualDeclaredValue,t1.FTOTALDECLAREDVALUE as TotalDeclaredValue,t19.FUEN as UEN,T19.FCOMPANYNAME as UCompanyName
                            ,t20.FNAME as ModifyName, t1.FMODIFIERID as ModifierId, CONVERT(nvarchar,t1.FMODIFYDATE,20) as ModifyDate
                            ,t1.FPAYMENTMETHOD PaymentMethod,t1.FVALUEADDEDSERVICES ValueAddedServices,t1.FEXPRESSBAG ExpressBag,t1.FWOVENBAGS WovenBags,t1.FCARTONS Cartons
                            ,t16.FWRITEOFFDATE as WriteOffDate , CONVERT(nvarchar,t16.FPAYMENTDATE,20) PaymentDate, t1.FState as State, t1.FCity as City, t1.FArea as Area, t1.FCUSTREMARKS as CUSTREMARKS
					            ,t7.FPrintFormatId as PrintFormatId,t22.FNAME as PrintFormatName,e.FInsideNO as InsideNO,isnull(e.FExpressBill,0) as ExpressBill, e.FExpressQTY as ExpressQTY,
                            CONVERT(varchar(10), 
                                ISNULL(TRY_CONVERT(datetime, e.FEstimatedArrivalDate), t30.FEstimatedArrivalDate), 
                                23
                            ) AS EstimatedArrivalDate
                            ,case when isnull(t1.FGROUPID,0)=0 then '否' else '是' end as IsGroup,t23.FName PostStationName,isnull(t24.QTY_Z,0) QTY_Z
                            ,t1.FRECEVECOMPANY ReceveCompany,t1.FSTOCKID STOCKID ,t25.FNAME STOCKNAME,isnull(b.FNAME,'') IsPicking,t29.FNUMBER as SupplierCode,t34.FINVOICENO as InvoiceNo
                            , t1.FEXPRESSITEMNUMBER as ExpressItemNumber
                            -- ,t30.SBHZ,t30.SBJS
                            ,t30.FExternalNO as ExternalNO ,t32.ImgId {sizeColumn}
                            ,latestTrack.FNAME track_Name ";
                        }
                        //排序SQL
                        var sql = sql_id + sql_join + leftJoinWayBillI + " where t1.FID in (" + string.Join(",", waybillIds) + ") order by t1.FID desc ";

                        // Dapper maps each column alias onto the model property of the same name;
                        // the result is buffered, so the connection is free for the queries below.
                        var dataList = connection.Query<V_WayBillModel>(sql, v_WayBillModel, null, true).ToList();


                        dataAllList = dataList;


                        // Volume weight step for one login company, chosen through the value taken
                        // from MethodTypeName.
                        if (userSession.LoginCompany == "Quasadex" && spliceOperator == "空运获取体积重")
                        {
                            // Only rows with the shipping method name tested here and with
                            // customer, channel and port ids set are processed; others keep their
                            // VolumeWeight as loaded.
                            var listCustomerShippingChannelId = dataAllList.Where(x => x != null && x.ShippingMethodName == "空运" && x.CustomerId != null && x.ShippingChannelId != null && x.PortId != null).ToList();
                            if (listCustomerShippingChannelId.Count > 0)
                            {
                                // Distinct ids keep the rule query small; Dapper expands each in
                                // @List into one parameter per element.
                                var listCustomerIds = listCustomerShippingChannelId.Select(x => Convert.ToInt64(x.CustomerId)).Distinct().ToList();
                                var listchannelIds = listCustomerShippingChannelId.Select(x => Convert.ToInt64(x.ShippingChannelId)).Distinct().ToList();
                                var listPortIds = listCustomerShippingChannelId.Select(x => Convert.ToInt64(x.PortId)).Distinct().ToList();

                                var sqlVol_Rule = @"
                                select
                                    c.ID as CustomerId,
                                    a.FSHIPPINGCHANNELID as ShippingChannelId,
                                    b.FCOUNTRYID as PortId,
                                    a.FCALRADIO as CalRadio,
                                    a.FCHARGINGMODE as ChargingMode,
                                    a.FFREEWEIGHT as FreeWeight
                                from T_SAL_AIRPRICELIST a
                                inner join T_SAL_AIRPRICELISTENTRY b on a.FID = b.FAIRPRICELISTID
                                inner join V_BD_CUSTOMER c on a.FSCHEMEID = c.SCHEMEID
                                where c.ID in @CustomerIds
                                  and a.FSHIPPINGCHANNELID in @ChannelIds
                                  and b.FCOUNTRYID in @PortIds";
                                var rules = connection.Query<AirVolumeRule>(sqlVol_Rule, new { CustomerIds = listCustomerIds, ChannelIds = listchannelIds, PortIds = listPortIds }).ToList();
                                // Rules are keyed by customer, channel and port, e.g. 12_3_86;
                                // when several rules share a key, the first in returned order is
                                // used.
                                var dictionary = rules
                                    .GroupBy(x => $"{x.CustomerId}_{x.ShippingChannelId}_{x.PortId}")
                                    .ToDictionary(x => x.Key, x => x.First());
                                foreach (var item in listCustomerShippingChannelId)
                                {
                                    // Built in the same format as the dictionary keys so the
                                    // lookup lines up with the rule rows.
                                    var key = $"{Convert.ToInt64(item.CustomerId)}_{Convert.ToInt64(item.ShippingChannelId)}_{Convert.ToInt64(item.PortId)}";
                                    if (!dictionary.ContainsKey(key))
                                    {
                                        // A row without a matching rule gets a volume weight of 0.
                                        item.VolumeWeight = 0;
                                        continue;
                                    }
                                    var rule = dictionary[key];
                                    // A missing actual weight counts as 0 in the comparison and
                                    // average below.
                                    var weight = item.Weight ?? 0;
                                    var model = new WayBillModel
                                    {
                                        Volume = item.Volume,
                                        Weight = item.Weight
                                    };
                                    // Without a positive ratio the volumetric weight stays 0, so
                                    // the mode below decides the result from the actual weight
                                    // alone.
                                    var cwg_should_calc = 0m;
                                    if (rule.CalRadio > 0)
                                    {
                                        // Loads the waybill's volume rows, one query per processed
                                        // waybill, and CalculateVolumetricWeight derives the
                                        // weight from them and the rule's ratio.
                                        model.VolumeCollection = WayBillDALHelper.QueryWayBillVolumeById(StringHelper.ToStr(item.Id), userSession);
                                        cwg_should_calc = CalculateVolumetricWeight(model, rule.CalRadio);
                                    }

                                    if (rule.ChargingMode == "半抛")
                                    {
                                        // In this charging mode the result is the average of
                                        // volumetric and actual weight, e.g. 30 and 20 give 25.
                                        // For the company tested here, when the volumetric excess
                                        // is within FreeWeight the actual weight is used instead,
                                        // e.g. 22 and 20 with FreeWeight 5 give 20; other
                                        // companies get 21.
                                        if (cwg_should_calc - weight <= rule.FreeWeight && userSession.LoginCompany == "obredex")
                                        {
                                            cwg_should_calc = weight;
                                        }
                                        else
                                        {
                                            cwg_should_calc = (cwg_should_calc + weight) / 2;
                                        }
                                    }
                                    // Rounded to three decimals with the default to-even midpoint
                                    // rule, e.g. 25.12345 gives 25.123; other charging modes keep
                                    // the plain volumetric weight.
                                    item.VolumeWeight = Math.Round(cwg_should_calc, 3);
                                }
                            }

                        }

                    }
                    // Returns the detail rows, or the empty list when the page had no ids.
                    return dataAllList;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
