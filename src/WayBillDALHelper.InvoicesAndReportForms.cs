/*
 * Provides data access for a waybill's declaration (invoice) lines and for three report queries,
 * using Dapper over a new SqlConnection per call built from ConfigHelper's connection string. The
 * delete method confirms the parent waybill exists, removes one line matched by both its own id
 * and its waybill id, writes an operation log, then commits. The invoice query returns a waybill's
 * lines together with their currency names. Each report method turns the optional filter fields of
 * a WayBillReportForm into SQL conditions, binding the text filters as named parameters, and
 * returns the matching rows, with iCount reporting a total for paging.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{

    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 删除运单发票
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillDeclareModel"></param>
        /// <returns></returns>
        public static bool DeleteWayBillInvoice(UserSession userSession,WayBillDeclareModel wayBillDeclareModel)
        {
            // flag only becomes true once Commit has run; every failure path throws rather than
            // returning false.
            bool flag = false;
            IDbTransaction _transaction = null;
            try
            {
                // Both ids must be present and positive, so Id=5 with WayBillId=0 throws before
                // any connection is opened.
                if (wayBillDeclareModel == null || wayBillDeclareModel.Id == null || wayBillDeclareModel.Id < 1 || wayBillDeclareModel.WayBillId == null || wayBillDeclareModel.WayBillId < 1)
                {
                    throw new Exception("传入的参数不对，订单Id不允许为空！");
                }
                string sSql = "";
                using (SqlConnection _conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (_conn.State == ConnectionState.Closed) _conn.Open();
                    // The existence check and the delete share this transaction; if anything
                    // throws before Commit, the using block disposes the connection and the
                    // uncommitted work is rolled back.
                    _transaction = _conn.BeginTransaction();
                    #region 验证数据
                    sSql = string.Format($@"select t1.FOrdertype from T_SAL_WAYBILL t1 
                                                where t1.FID = @Id  ");
                    // FOrdertype is read only as an existence test, so a waybill row with a null
                    // or blank FOrdertype is rejected as missing too.
                    string SaleOrderType = _conn.QueryFirstOrDefault<string>(sSql, new { Id = wayBillDeclareModel.WayBillId }, transaction: _transaction);
                    if (string.IsNullOrWhiteSpace(SaleOrderType))
                    {
                        throw new Exception("运单不存在。");
                    }
                    #endregion
                    // Matching on both FID and FWAYBILLID means a line id that belongs to a
                    // different waybill deletes nothing; iRet is not checked, so that case still
                    // logs, commits and returns true.
                    sSql = string.Format($@"delete T_SAL_WAYBILL_D  where FID = @Id and FWAYBILLID=@WayBillId;");
                    int iRet = _conn.Execute(sSql, new { Id = wayBillDeclareModel.Id, WayBillId = wayBillDeclareModel.WayBillId }, transaction: _transaction);
                    #region 日志
                    //日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = wayBillDeclareModel.WayBillId,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = $"删除运单发票",
                        Contents = $"运单{wayBillDeclareModel.WayBillId}发票信息{wayBillDeclareModel.Id}已删除",
                        JsonData = JsonConvert.SerializeObject(wayBillDeclareModel)
                    }, _conn, null);
                    #endregion
                    _transaction.Commit();
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                // Validation errors and database errors alike propagate to the caller.
                throw ex;
            }
            return flag;
        }
        /// <summary>
        /// 查询运单发票
        /// </summary>
        /// <param name="wayBillDeclareModel"></param>
        /// <returns></returns>
        public static List<WayBillDeclareModel> QueryWayBillInvoice(WayBillDeclareModel wayBillDeclareModel)
        {
            bool flag = false;
            IDbTransaction _transaction = null;
            // The list stays empty when the waybill has no declaration lines.
            List<WayBillDeclareModel> list = new List<WayBillDeclareModel>();
            try
            {
                if (wayBillDeclareModel == null)
                {
                    throw new Exception($@"传入的参数不可为空 ");
                }
                // Only WayBillId is used as a filter; a null, zero or negative value is rejected,
                // and the model's other fields are ignored.
                if (wayBillDeclareModel.WayBillId == null || wayBillDeclareModel.WayBillId <= 0)
                {
                    throw new Exception($@"运单号不可为空 ");
                }
                using (SqlConnection _conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (_conn.State == ConnectionState.Closed) _conn.Open();
                    // The read runs inside a transaction that is committed as soon as the rows are
                    // buffered.
                    _transaction = _conn.BeginTransaction();
                    string sSql = $@"select a.FID as Id,FDECLARENAME as DeclareName,FQTY as QTY,FPRICE as Price,FAMOUNT as Amount, FCURRENCYID as CurrencyId,
                                            b.FNAME as CurrencyName,FEXCHANGERATE as ExchangeRate,FDECLAREENNAME as DeclareEnName,FOUTQTY as OutQTY
                                            from T_SAL_WAYBILL_D a left join T_BD_CURRENCY b on a.FCURRENCYID=b.FID
                                            where FWAYBILLID=@Id;";
                    // The aliases match WayBillDeclareModel property names so Dapper maps by name;
                    // the left join keeps lines whose currency id has no match, leaving
                    // CurrencyName null.
                    list = _conn.Query<WayBillDeclareModel>(sSql, new { Id = wayBillDeclareModel.WayBillId }, buffered: true, transaction: _transaction).ToList();
                    _transaction.Commit();
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }

        /// <summary>
        /// 查询客户运单报表
        /// </summary>
        /// <returns></returns>
        public static List<WayBillReportForm> QueryWayBillReportForm(WayBillReportForm v_WayBillModel,UserSession userSession,ref int iCount)
        {
            List<WayBillReportForm> listWayBillModel = new List<WayBillReportForm>();

            #region 查询条件
            // Each condition is appended followed by an '&' separator; the pieces are split apart
            // and joined with " and " further down.
            StringBuilder strWhere = new StringBuilder();
            DynamicParameters param = new DynamicParameters();
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
            {
                // Wrapping the parameter in '%' on both sides makes this a substring match
                // anywhere in the inside number.
                strWhere.Append("e.FInsideNO like'%'+@InsideNO+'%' & ");
                param.Add("InsideNO", v_WayBillModel.InsideNO);
            }
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.CustomerName))
            {
                strWhere.Append("t2.FName like'%'+@CustomerName+'%' & ");
                param.Add("CustomerName", v_WayBillModel.CustomerName);
            }
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.Marks))
            {
                // The Marks text matches either the waybill marks or the waybill number.
                strWhere.Append("(t1.FMARKS like'%'+@Marks+'%' or t1.FNUMBER like'%'+@Marks+'%') & ");
                param.Add("Marks", v_WayBillModel.Marks);
            }

            if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
            {
                // BegEndDate is expected as "A - B"; A gets 00:00:00 and B gets 23:59:59 so the
                // whole last day is included. A value without " - " leaves date with one element
                // and date[1] throws.
                var date = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                strWhere.Append(" z.FLoadingDate>=@BegDate and  z.FLoadingDate<=@EndDate &");
                param.Add("BegDate", date[0] + " 00:00:00");
                param.Add("EndDate", date[1] + " 23:59:59");
            }
            if (v_WayBillModel.SalerId != null && v_WayBillModel.SalerId > 0)
            {
                // SalerId is only applied when above zero and is written into the SQL as a number,
                // not as a parameter.
                strWhere.Append($"t1.FSALERID={v_WayBillModel.SalerId} & ");
            }
            if (userSession != null)
            {
                // Rows are limited to the company ids listed in AllCompany, whose text is placed
                // inside the IN list exactly as it is.
                strWhere.Append($" t1.FCompanyId in ({userSession.AllCompany}) & ");
            }
            string strWhereSql = "";
            if (strWhere.Length > 0)
            {
                // Splitting "a & b & " yields "a ", " b " and a trailing blank piece; RemoveAt
                // drops that last piece, which always follows the final separator.
                List<string> strArr1 = strWhere.ToString().Split('&').ToList();
                strArr1.RemoveAt(strArr1.Count - 1);
                // Joining with " and " keeps the keyword apart even from pieces without
                // surrounding spaces, e.g. "a=1" + " and " + "b=2" gives "a=1 and b=2".
                strWhereSql = string.Format($"{string.Join(" and ", strArr1)}");
            }
            else
            {
                // With no conditions, "1=1" keeps the final "where 1=1 and ..." valid.
                strWhereSql = "1=1";
            }
            #endregion

            #region 查询运单信息
            using (SqlConnection _conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Freight is the 'YF' expense, Tax the 'SF' expense, and OtherTotalCost sums every
                // fee type except YF, SF and QGF; TotalAmount adds the three with nulls as 0.
                // PayCharge sums expenses paid 到付. SgValue sums declaration amounts times exchange
                // rate, defaulting the rate to 1, and CustomerConsumptionTax is 7% of the actual
                // declared value, e.g. 1000 gives 70.
                string sSql = $@"select t1.FId as Id, t1.FNUMBER as Number,t2.FName as CustomerName,e.FInsideNO as InsideNO,t1.FMARKS as Marks,
                z.FLOADINGDATE LoadingDate,t1.FQTY as QTY,t1.FVOLUME as Volume,t1.FBILLREMARKS BillRemarks ,t1.FREMARKS as Remarks,
                isnull(j.FAMOUNT,0 )as  Freight,isnull(g.FAMOUNT,0) as Tax ,isnull(i.FAMOUNT,0) as OtherTotalCost,
                isnull(j.FAMOUNT,0)+isnull(i.FAMOUNT,0)+isnull(g.FAMOUNT,0) as  TotalAmount,isnull(h.FAMOUNT,0 )as  PayCharge
                ,k.SgValue,T1.FActualDeclaredValue ActualDeclaredValue,(t1.FActualDeclaredValue*0.07) as CustomerConsumptionTax
                from T_SAL_WAYBILL t1
                left join T_BD_CUSTOMER t2 on t1.FCUSTOMERID=t2.FId
                left join T_SAL_WAYBILL_STATISTICS e on t1.FId=e.FWAYBILLID 
                left join T_SAL_CONTAINER z on e.FCONTAINERID_MAX=z.FID
                left join T_SAL_GROUP t23 on t23.FID=t1.FGROUPID

                left join (select t1.FWAYBILLID,t3.FSYSMBOL,FAMOUNT from T_BD_EXPENSE t1 left join T_BD_SUPPORTINFO t2 on t1.FFEETYPEID=t2.FID 
                left join T_BD_CURRENCY t3 on t1.FCURRENCYID=t3.FID  where t2.FNUMBER='YF') as  j on t1.FId=j.FWAYBILLID

                left join (select t1.FWAYBILLID,t3.FSYSMBOL,FAMOUNT from T_BD_EXPENSE t1 left join T_BD_SUPPORTINFO t2 on t1.FFEETYPEID=t2.FID
                left join T_BD_CURRENCY t3 on t1.FCURRENCYID=t3.FID   where t2.FNUMBER='SF'  ) g on t1.FID=g.FWAYBILLID

                left join (select t1.FWAYBILLID,Max(t3.FSYSMBOL) as FSYSMBOL,sum(FAMOUNT) as FAMOUNT from T_BD_EXPENSE t1 left join T_BD_SUPPORTINFO t2 on t1.FFEETYPEID=t2.FID 
                left join T_BD_CURRENCY t3 on t1.FCURRENCYID=t3.FID   where   FPAYMENTMETHOD='到付'  group by FWAYBILLID ) h on t1.FId=h.FWAYBILLID

                left join (select t1.FWAYBILLID,sum(FAMOUNT) as FAMOUNT from T_BD_EXPENSE t1 left join T_BD_SUPPORTINFO t2 on t1.FFEETYPEID=t2.FID 
                left join T_BD_CURRENCY t3 on t1.FCURRENCYID=t3.FID   where t2.FNUMBER not in('YF','SF','QGF')  group by FWAYBILLID) i on t1.FId=i.FWAYBILLID

                 left join (select sum(FAMOUNT*ISNULL(FEXCHANGERATE,1)) AS SgValue,FWAYBILLID from T_SAL_WAYBILL_d GROUP BY FWAYBILLID) k on k.FWAYBILLID=t1.FId where 1=1 and {strWhereSql} ";
                // The count reuses everything from the first "from" onward, joins and where clause
                // included, and must be built before paging is appended below.
                string sCountSql = string.Format("select count(1) as Id " + sSql.Substring(sSql.IndexOf("from")));
                // The same param object binds both the count query and the page query.
                iCount = _conn.QueryFirstOrDefault<int>(sCountSql, param);
                // page is 1-based: limit 20 and page 3 give OFFSET 40 FETCH NEXT 20; page 0 would
                // produce a negative offset.
                sSql += string.Format($@"order by t1.FID desc  OFFSET {v_WayBillModel.limit * (v_WayBillModel.page - 1)} ROWS FETCH NEXT {v_WayBillModel.limit} ROWS ONLY ");
                listWayBillModel = _conn.Query<WayBillReportForm>(sSql, param, buffered: true).ToList();
            }
            #endregion

            return listWayBillModel;
        }

        /// <summary>
        /// 查询存仓费超期预警表
        /// </summary>
        /// <returns></returns>
        public static List<WayBillReportForm> QueryWayBillExpense(WayBillReportForm v_WayBillModel, ref int iCount)
        {
            List<WayBillReportForm> listWayBillModel = new List<WayBillReportForm>();
            #region 查询条件
            // Here each condition starts with " and " and is appended after the fixed WHERE group,
            // so it filters the inner query's aliased columns.
            StringBuilder strWhere = new StringBuilder();
            DynamicParameters param = new DynamicParameters();
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
            {
                // The InsideNO text matches either the inside number or the external number.
                strWhere.Append(" and (InsideNO like'%'+@InsideNO+'%' or ExternalNO like'%'+@InsideNO+'%' )  ");
                param.Add("InsideNO", v_WayBillModel.InsideNO);
            }
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.CustomerName))
            {
                strWhere.Append(" and CustomerName like'%'+@CustomerName+'%'  ");
                param.Add("CustomerName", v_WayBillModel.CustomerName);
            }
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.Marks))
            {
                strWhere.Append(" and( MARKS like'%'+@Marks+'%' or NUMBER like'%'+@Marks+'%')  ");
                param.Add("Marks", v_WayBillModel.Marks);
            }
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
            {
                // The inner LoadingDate is a yyyy-mm-dd varchar (style 23), so these are text
                // comparisons; appending 23:59:59 to the end value makes a LoadingDate equal to
                // that day still compare as less than it.
                var date = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                strWhere.Append("  and LoadingDate>=@BegDate and  LoadingDate<=@EndDate ");
                param.Add("BegDate", date[0]);
                param.Add("EndDate", date[1] + " 23:59:59");
            }
            #endregion
            using (SqlConnection _conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // 入仓天数 counts days from the storage date (the express record's if set, else the
                // waybill's) to loading, inclusive, so same-day loading is 1. The first 7 days are
                // free: 10 days gives StorageDays 3, and a volume of 2.5 gives StorageCharges 2.5
                // × 3 × 10 = 75. Rows pass when they exceed 7 days with both dates set, or when
                // the cabinet type name contains 整柜.
                string sSql = $@"
         SELECT 
    入仓天数 - 7 AS StorageDays,
    Volume * (入仓天数 - 7) * 10 AS StorageCharges,
    a.*
FROM (
    SELECT          
        f.FEXTERNALNO as ExternalNO,
        g.FNAME as StockName,
        a.FMARKS as Marks,
        h.FNAME AS SalerName,
        f.FINSIDENO as InsideNO,
        CONVERT(varchar(100), f.FLOADINGDATE, 23)  as LoadingDate,
        a.FID as Id,
        a.FNUMBER as Number,
        c.FEXPRESSNO as ExpressNO,
        d.FNAME AS CustomerName,
	    i.FNAME AS CabinetTypeName ,
        DATEDIFF(DAY, ISNULL(c.FSTORAGEDATE, a.FSTORAGEDATE), f.FLOADINGDATE)+1 AS 入仓天数,
        --CONVERT(varchar(100),  ISNULL(c.FSTORAGEDATE, a.FSTORAGEDATE), 23)  as StorageDate,
	    ISNULL(c.FSTORAGEDATE, a.FSTORAGEDATE) as StorageDate,
        ROUND(ISNULL(c.FVOLUME, a.FVOLUME), 2) AS Volume,
        ISNULL(c.FQTY, a.FQTY) AS QTY,
        ISNULL(c.FREMARKS, a.FREMARKS) AS Remarks
    FROM T_SAL_CONTAINER f 
    LEFT JOIN T_SAL_CONTAINER_W e ON e.FCONTAINERID = f.FID
    LEFT JOIN T_SAL_WAYBILL a ON e.FWAYBILLID = a.FID
    LEFT JOIN T_SAL_WAYBILL_E b ON a.FID = b.FWAYBILLID
    LEFT JOIN T_SAL_DELIVERYEXPRESS c ON b.FEXPRESSID = c.FID
    LEFT JOIN T_BD_CUSTOMER d ON a.FCUSTOMERID = d.FID
    LEFT JOIN T_BD_WAREHOUSE g ON g.FID = a.FSTOCKID
    LEFT JOIN T_BD_STAFF h ON h.FID = a.FSALERID
	LEFT JOIN T_BD_SUPPORTINFO i on i.FID=f.FCABINETTYPE
) a
WHERE
(
(入仓天数 > 7 and isnull(LoadingDate,'1900-01-01')!='1900-01-01' and isnull(StorageDate,'1900-01-01')!='1900-01-01') 
or 
(CabinetTypeName like '%整柜%')
)  " + strWhere.ToString();
                // iCount is left at zero, and page and limit are not used; the whole filtered
                // result is returned.
                iCount = 0;
                listWayBillModel = _conn.Query<WayBillReportForm>(sSql, param, buffered: true).ToList();
                // For full containers (整柜) only one row per InsideNO is kept, the one with the
                // earliest StorageDate. A null CabinetTypeName is treated as not a full container.
                List<WayBillReportForm> listA = listWayBillModel.Where(s => (s.CabinetTypeName ?? "").Contains("整柜")).GroupBy(s => s.InsideNO).Select(g => g.OrderBy(s => s.StorageDate).First()).ToList();
               // Rows that are not full containers are kept as they are, then joined with the
               // one-per-InsideNO full-container rows and sorted by LoadingDate, newest first.
               listWayBillModel =  listWayBillModel.Where(s => !(s.CabinetTypeName ?? "").Contains("整柜")).Concat(listA).OrderByDescending(s => s.LoadingDate).ToList();
             
                // Rows that are not full containers stay only when StorageCharges, converted by
                // ToolClass.Transformation.ToDecimal, is above zero; full-container rows stay
                // regardless of their charge.
                listWayBillModel = listWayBillModel.Where(s => ToolClass.Transformation.ToDecimal(s.StorageCharges) > 0 || (s.CabinetTypeName ?? "").Contains("整柜")).ToList();



            }
            return listWayBillModel;
        }
        /// <summary>
        /// 查询超额收费预警表
        /// </summary>
        /// <returns></returns>
        public static List<WayBillReportForm> QueryWayBillExcessCharges(WayBillReportForm v_WayBillModel, ref int iCount)
        {
            List<WayBillReportForm> listWayBillModel = new List<WayBillReportForm>();
            #region 查询条件
            StringBuilder strWhere = new StringBuilder();
            DynamicParameters param = new DynamicParameters();
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
            {
                // These conditions filter the outer aliases of the grouped query, after the
                // 30-express threshold has been applied.
                strWhere.Append(" and InsideNO like'%'+@InsideNO+'%' ");
                param.Add("InsideNO", v_WayBillModel.InsideNO);
            }
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.CustomerName))
            {
                strWhere.Append(" and CustomerName like'%'+@CustomerName+'%'  ");
                param.Add("CustomerName", v_WayBillModel.CustomerName);
            }
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.Marks))
            {
                strWhere.Append(" and (MARKS like'%'+@Marks+'%' or NUMBER like '%'+@Marks+'%') ");
                param.Add("Marks", v_WayBillModel.Marks);
            }
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
            {
                var date = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                strWhere.Append(" and LoadingDate>=@BegDate and  LoadingDate<=@EndDate ");
                param.Add("BegDate", date[0]);
                // Unlike the other two reports, both dates are used exactly as given with no time
                // appended; because LOADINGDATE is a yyyy-mm-dd varchar, an end value in that same
                // form still includes its own day.
                param.Add("EndDate", date[1]);
            }
            #endregion

            using (SqlConnection _conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // The inner query covers only containers whose type name contains 拼柜 and counts
                // the express records linked to each waybill in each container; count(tswe.FID)
                // gives 0 for a waybill with none. The outer query sums volume and express count
                // per marks, loading date, inside number, customer, saler, remarks and waybill
                // number, and keeps only groups with at least 30 express records.
                string sSqlFrom = $@"
                    from (select t.LOADINGDATE,
                                 t.InsideNO,
                                 t.Marks,
                                 SUM(t.Volume)                    AS Volume_w,
                                 SUM(t.ExpressQty)                AS InsideQty,
                                 t.CustomerName,
                                 t.SalerName,
                                 t.Remarks,
                                 t.WayBillNumber                  AS Number
                          from (SELECT CONVERT(VARCHAR, a0.FLOADINGDATE, 23) AS LOADINGDATE,
                                       a0.FINSIDENO                          AS InsideNO,
                                       a2.FMARKS                             AS Marks,
                                       a1.FVOLUME                            AS Volume,
                                       count(tswe.FID)                       as ExpressQty,
                                       a3.FNAME                              AS CustomerName,
                                       a4.FNAME                              AS SalerName,
                                       a0.Fremarks                           AS Remarks,
                                       a2.FNUMBER                            AS WayBillNumber
                                FROM T_SAL_CONTAINER a0
                                         INNER JOIN T_SAL_CONTAINER_W a1 ON a0.FID = a1.FCONTAINERID
                                         INNER JOIN T_SAL_WAYBILL a2 ON a2.FID = a1.FWAYBILLID
                                         LEFT JOIN T_SAL_WAYBILL_E tswe on a2.FID = tswe.FWAYBILLID
                                         LEFT JOIN T_SAL_DELIVERYEXPRESS tsde on tsde.FID = tswe.FEXPRESSID
                                         LEFT JOIN T_BD_CUSTOMER a3 ON a2.FCUSTOMERID = a3.FID
                                         LEFT JOIN T_BD_STAFF a4 ON a4.FID = a2.FSALERID
                                         LEFT JOIN T_BD_SUPPORTINFO a5 ON a0.FCABINETTYPE = a5.FID
                                where a5.FNAME like '%拼柜%'
                                GROUP BY a2.FMARKS, a0.FLOADINGDATE, a0.FINSIDENO, a1.FVOLUME,
                                         a3.FNAME, a4.FNAME, a5.FNAME, a0.Fremarks, a2.FNUMBER) t
                          GROUP BY t.MARKS, t.LOADINGDATE, t.INSIDENO,
                                   t.CustomerName, t.SalerName, t.Remarks,t.WayBillNumber
                          having sum(t.ExpressQty) >= 30) a
                    where 1=1
                         {strWhere.ToString()} ";

                // A page or limit of zero means "no paging requested" and is replaced with the
                // first 999 rows.
                if (v_WayBillModel.page == 0 || v_WayBillModel.limit == 0)
                {
                    v_WayBillModel.page = 1;
                    v_WayBillModel.limit = 999;
                }

                // ExcessCharges is the express count above the threshold of 30, e.g. 42 gives 12;
                // the having clause keeps it at zero or above.
                string pageQuery = "select (a.InsideQty-30) as ExcessCharges, *";
                string sOrderSql = " order by LOADINGDATE desc  ";
                string pageSql = $" OFFSET {v_WayBillModel.limit * (v_WayBillModel.page - 1)} ROWS FETCH NEXT {v_WayBillModel.limit} ROWS ONLY ";

                // The count runs over the same from clause and parameters; when it is zero the
                // page query is skipped and the empty list is returned.
                iCount = _conn.QueryFirstOrDefault<int>($"select count(1) " + sSqlFrom, param);
                if (iCount > 0)
                {
                    listWayBillModel = _conn.Query<WayBillReportForm>($"{pageQuery} {sSqlFrom} {sOrderSql} {pageSql}", param, buffered: true).ToList();
                }

            }
            return listWayBillModel;
        }
    }
}
