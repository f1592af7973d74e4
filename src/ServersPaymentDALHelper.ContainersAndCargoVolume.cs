/*
 * Builds three container reports on SQL Server through Dapper: an Excel send-list export for
 * selected containers, a paged container search, and a per-salesperson cargo volume summary. Each
 * method opens its own SqlConnection from ConfigHelper's connection string. Each one builds a
 * WHERE string that starts from "1=1", so every later fragment can begin with "and". Rows map to
 * dynamic objects or to model types. QueryContainer changes the ContainerModel it is given before
 * using it as the Dapper parameter object, and all three methods rethrow any exception to the
 * caller.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ServersPaymentDALHelper
    {
        #region 装柜统计

        /// <summary>
        /// Exports the containers whose inside numbers are listed, comma separated, in
        /// containerModel.InsideNO into a copy of the ZG send-list template and returns only the
        /// generated file name. It throws when no container is chosen, when InsideNO is blank, or
        /// when the query finds no rows.
        /// </summary>
        public static string ExportSendListToMarks_ZT(UserSession userSession, ContainerModel containerModel)
        {
            string result = "";
            try
            {
                // An Id of 0 counts as no container selected, the same as a null model.
                if (containerModel == null || containerModel.Id == 0)
                {
                    //限制派送订单导出 2025-03-10
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }
                // Once this check passes InsideNO is non-empty, so the branch at 37 always runs.
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                {
                    //限制派送订单导出 2025-03-10
                    throw new Exception("查询内部柜号不能为空！");
                }

                string sWhere = " 1=1 ";
                string sinsideNO = "";
                List<string> insideNOList = new List<string>();
                if (!string.IsNullOrEmpty(containerModel.InsideNO))
                {
                    //开始准备拼接
                    sinsideNO = containerModel.InsideNO;
                    // Only one leading comma is removed, so ",A1,B2" becomes "A1,B2", but ",,A1"
                    // keeps ",A1" and later splits into an empty first entry.
                    if (containerModel.InsideNO.Substring(0, 1) == ",")
                    {
                        sinsideNO = sinsideNO.Substring(1);
                    }
                    containerModel.InsideNO = "(" + sinsideNO + ")";
                    containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')")
                        .Replace(",", "','");

                    // Dapper expands a list bound to "in @InsideNOList" into one parameter per
                    // element, so "A1,B2" queries FINSIDENO in (@p1, @p2).
                    insideNOList = sinsideNO.Split(',').ToList();
                    sWhere += " and container.FINSIDENO in @InsideNOList   ";
                }
                List<dynamic> list = new List<dynamic>();
                //查询数据库的结果
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Left joins keep containers that have no extension row or cabinet type, and
                    // those columns come back null. Style 23 formats the loading date as
                    // yyyy-mm-dd text. Rows are ordered by container FID, so the sheet follows
                    // container creation order.
                    string sql = string.Format(@"SELECT
                                                      container.FEXTERNALNO,
                                                      container.FINSIDENO ,
                                                      container.FTITLENO,
                                                      container.FMARKS,
                                                      CONVERT ( nvarchar, container.FLOADINGDATE, 23 ) FLOADINGDATE,
                                                      t5.FNAME CabinetTypeName,
                                                      extend.FCONSIGNEES,
                                                      extend.FCONSIGNEESPHONE,
                                                      extend.FCONSIGNEEADDRESS 
                                                    FROM
                                                      T_SAL_CONTAINER container
                                                      LEFT JOIN T_SAL_CONTAINER_ZG_EXTEND extend ON extend.FCONTAINERID = container.FID
                                                      LEFT JOIN T_BD_SUPPORTINFO t5 ON t5.FID = container.fCabinetType 
                                                                            where  {0}
                                                                            order by container.FID", sWhere);
                    list = conn.Query<dynamic>(sql, new
                    {
                        InsideNOList = insideNOList
                    }).ToList();
                }
                // ToList never yields null, so the row count alone decides between export and the
                // error below.
                if (list != null && list.Count > 0)
                {
                    List<string> sMarks = new List<string>();

                    // The output folder is the configured base path plus
                    // ExportFilePath.ExportPath, and the template is read from
                    // Template\SendListTemplate_ZG.xlsx under the same base path.
                    string basepath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string newPath = string.Format("{0}\\{1}", basepath,
                        ExportFilePath.ExportPath);
                    string templatePath = string.Format("{0}\\{1}", basepath,
                        "Template\\SendListTemplate_ZG.xlsx");
                    // Runs FileHelper's directory cleanup on the export folder before the new file
                    // is written there.
                    FileHelper.DeleteSpecialDirectoryData(newPath, 5);
                    // The load number part of the name comes from the first row only, after
                    // ExcelHeper strips special characters. When WayBillCollection is null, the
                    // row count is joined to the load number with no separator, so 3 rows and load
                    // number M9 give "<cleaned inside numbers>_3M9.xlsx".
                    string sLoadNumber = "";
                    if (!string.IsNullOrWhiteSpace(list[0].Marks))
                    {
                        sLoadNumber = ExcelHeper.RemoveSpecialCharacter(list[0].Marks);
                    }
                    //生成拼接后的订舱单号
                    if (containerModel.WayBillCollection != null)
                    {
                        //有勾选运单时，文件名不带记录数
                        result = ExcelHeper.RemoveSpecialCharacter(sinsideNO, "-") + "_" + string.Format("{0}.xlsx", sLoadNumber);
                    }
                    else
                    {
                        //未勾选运单时，文件名带上记录数
                        result = ExcelHeper.RemoveSpecialCharacter(sinsideNO, "-") + "_" + string.Format("{0}.xlsx", list.Count.ToString() + sLoadNumber);
                    }
                    // The workbook is written to newPath\result, but the method returns result,
                    // the bare file name, so callers must join it to the export folder themselves.
                    string fileName = ExcelHeper.ExportSendList_ZG_ZT(userSession,
                        templatePath, string.Format("{0}\\{1}", newPath, result), list);
                }
                else
                {
                    //限制派送订单导出 2025-03-10
                    throw new Exception("所选择的柜子还没有派送单信息！");
                }
            }
            catch (Exception ex)
            {
                // Any validation, database or Excel error reaches the caller from here.
                throw ex;
            }
            return result;
        }


        /// <summary>
        /// 查询柜子
        /// </summary>
        /// <param name="containerModel"></param>
        /// <param name="iCount"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<ContainerModel> QueryContainer(ContainerModel containerModel, ref int iCount, UserSession userSession = null)
        {
            // Runs a filtered, paged search over V_SAL_Container, joined to the container,
            // extension and customer tables. iCount is handed by ref to the paging helper.
            // containerModel serves as both the filter source and the Dapper parameter object.
            // Filters that are written as literal SQL are moved into locals and set to null on the
            // model, so the caller's object comes back changed.
            List<ContainerModel> list = new List<ContainerModel>();
            try
            {
                string forbidStatus = "";
                // This status value is not matched directly. Status is cleared, and forbidStatus
                // later becomes a list of two other statuses. At 249 the Replace turns " ,X,Y"
                // into " ','X','Y", which gives in (' ','X','Y').
                if (containerModel.Status == "预装柜")//forbidStatus
                {
                    forbidStatus = " ,装柜中,未完成";
                    containerModel.Status = null;
                }
                string dRS = "";
                // The reconciliation status is taken off the model here and turned into flag
                // conditions at 273.
                if (!string.IsNullOrWhiteSpace(containerModel.ReconciliationStatus))
                {
                    dRS = containerModel.ReconciliationStatus.Trim();
                    containerModel.ReconciliationStatus = null;
                }

                // A page of zero or less becomes 1, and a limit of zero or less becomes 999 rows.
                if (containerModel.page <= 0)
                {
                    containerModel.page = 1;
                }
                if (containerModel.limit <= 0)
                {
                    containerModel.limit = 999;
                }

                //查询扩展时间
                string sEstimatedArrivalDate = ""; //预计到港日期
                // The three date ranges are copied out and nulled on the model, then applied as
                // DATEDIFF conditions further down.
                if (!string.IsNullOrWhiteSpace(containerModel.EstimatedArrivalDate))
                {
                    sEstimatedArrivalDate = containerModel.EstimatedArrivalDate.Trim();
                    containerModel.EstimatedArrivalDate = null;
                }
                string sStartDate = ""; //到港时间
                if (!string.IsNullOrWhiteSpace(containerModel.StartDate))
                {
                    sStartDate = containerModel.StartDate.Trim();
                    containerModel.StartDate = null;
                }
                string sLoadingDate = ""; //预计离港日期
                if (!string.IsNullOrWhiteSpace(containerModel.LoadingDate))
                {
                    sLoadingDate = containerModel.LoadingDate.Trim();
                    containerModel.LoadingDate = null;
                }

                // Every fragment appended below starts with "and", which the leading "1=1" makes
                // valid.
                string sSqlWhere = " 1=1 ";

                // The two Format calls build one parenthesised OR group. It matches a container
                // linked through T_SAL_CONTAINER_W to a waybill whose mark or number equals the
                // value, or a container whose own FMARKS equals it. Single quotes are doubled.
                if (!string.IsNullOrWhiteSpace(containerModel.Marks))
                {
                    sSqlWhere += string.Format(" and (Id in(select FCONTAINERID from T_SAL_CONTAINER_W a inner join T_SAL_WAYBILL b on a.FWAYBILLID =b.FID where (b.FMARKS ='{0}' or b.FNUMBER='{0}')) ", containerModel.Marks.Trim().Replace("'", "''"));
                    sSqlWhere += string.Format(" or t.fmarks ='{0}') ", containerModel.Marks.Trim().Replace("'", "''"));
                    containerModel.Marks = null;
                }
                if (!string.IsNullOrWhiteSpace(containerModel.FormNO))
                {
                    // Only "ZG" and "SG" add an IsZG condition here, but any FormNO still feeds
                    // GetDefaultProcessStatus at 305.
                    if(containerModel.FormNO == "ZG")
                    {
                        sSqlWhere += string.Format(" and IsZG='1' ");
                    }
                    else if(containerModel.FormNO == "SG")
                    {
                        sSqlWhere += string.Format(" and IsZG='0' ");
                    }
                }
                if (!string.IsNullOrWhiteSpace(containerModel.Keywords))
                {
                    // The keyword is wrapped for LIKE, so "ABC" becomes "%ABC%", and
                    // CommonFunctionDALHelper appends its condition text to sSqlWhere through the
                    // ref argument.
                    containerModel.Keywords = string.Format("%{0}%", containerModel.Keywords.Trim());
                    string Keywords = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryContainer, ref sSqlWhere);
                }
                // Matches NewTrack as a substring, with single quotes doubled.
                if (!string.IsNullOrEmpty(containerModel.NewTrack))
                {

                    sSqlWhere += string.Format("and NewTrack like {0}",
                        "'%" + containerModel.NewTrack.Replace("'", "''") + "%'");
                }


                // BegEndDate is expected as "start - end". The two DATEDIFF tests keep rows whose
                // CreateDate falls on or between those days, counting whole days only.
                if (!string.IsNullOrWhiteSpace(containerModel.BegEndDate))
                {
                    string[] begEnd = containerModel.BegEndDate.Replace("'", "''").Split(new string[] { " - " }, StringSplitOptions.None);
                    sSqlWhere += string.Format(" and DATEDIFF(dd,CreateDate,'{0}')<=0 and DATEDIFF(dd,CreateDate,'{1}')>=0 ", begEnd[0], begEnd[1]);
                }


                // The estimated arrival range is applied only when splitting on " - " yields at
                // least two parts. A single date adds no condition.
                if (!string.IsNullOrWhiteSpace(sEstimatedArrivalDate))
                {
                    string[] begEnd = sEstimatedArrivalDate.Replace("'", "''").Split(new string[] { " - " }, StringSplitOptions.None);
                    if (begEnd.Length > 1)
                    {
                        sSqlWhere += string.Format(" and DATEDIFF(dd,EstimatedArrivalDate,'{0}')<=0 and DATEDIFF(dd,EstimatedArrivalDate,'{1}')>=0 ", begEnd[0], begEnd[1]);
                    }
                }

                // Same day-inclusive range test as above, applied to StartDate.
                if (!string.IsNullOrWhiteSpace(sStartDate))
                {
                    string[] begEnd = sStartDate.Replace("'", "''").Split(new string[] { " - " }, StringSplitOptions.None);
                    if (begEnd.Length > 1)
                    {
                        sSqlWhere += string.Format(" and DATEDIFF(dd,StartDate,'{0}')<=0 and DATEDIFF(dd,StartDate,'{1}')>=0 ", begEnd[0], begEnd[1]);
                    }
                }

                // Same day-inclusive range test, applied to LoadingDate.
                if (!string.IsNullOrWhiteSpace(sLoadingDate))
                {
                    string[] begEnd = sLoadingDate.Replace("'", "''").Split(new string[] { " - " }, StringSplitOptions.None);
                    if (begEnd.Length > 1)
                    {
                        sSqlWhere += string.Format(" and DATEDIFF(dd,LoadingDate,'{0}')<=0 and DATEDIFF(dd,LoadingDate,'{1}')>=0 ", begEnd[0], begEnd[1]);
                    }
                }
                // The session's stock list is inserted as written into the IN list. An explicit
                // STOCKID at 243 narrows the result further within it.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.Stock))
                {
                    sSqlWhere += string.Format(" and STOCKID in ({0}) ", userSession.Stock);
                }
                // StringHelper.ToLong turns the text id into a number, and only positive results
                // add the filter.
                if (StringHelper.ToLong(containerModel.STOCKID) > 0)
                {
                    sSqlWhere += string.Format("  and STOCKID = {0}", StringHelper.ToLong(containerModel.STOCKID));
                }
                if (!string.IsNullOrWhiteSpace(forbidStatus))
                {
                    sSqlWhere += string.Format(" and Status in ('{0}') ", forbidStatus.Replace(",", "','"));
                }
                // The session's AllCountry list restricts the destination port, EndPortId.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    sSqlWhere += string.Format(" and EndPortId in ({0}) ", userSession.AllCountry);
                }
                // Two specific LoginCompany values skip the company restriction, so they see
                // containers of every company in AllCompany and beyond.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    //指定公司可跨分公司查询 - 2025-03-24
                    if (userSession.LoginCompany != "银合" && userSession.LoginCompany != "飞鸟")
                        sSqlWhere += string.Format(" and CompanyId in ({0}) ", userSession.AllCompany);
                }
                if (!string.IsNullOrEmpty(containerModel.NewTrack))
                {
                    sSqlWhere += string.Format("and NewTrack like {0}",
                        "'%" + containerModel.NewTrack.Replace("'", "''") + "%'");
                }
                // Number accepts values split by newlines or commas. For example, "C1\nC2" becomes
                // ('C1','C2'), tested against ExternalNO, InsideNO and the container marks.
                if (!string.IsNullOrWhiteSpace(containerModel.Number))
                {
                    string sBillNo = containerModel.Number;
                    containerModel.Number = null;
                    sBillNo = sBillNo.Replace("\n", ",").Replace("'", "''");
                    sSqlWhere += string.Format(" and (ExternalNO in ('{0}') or InsideNO in('{0}') or t.FMARKS in('{0}') )  ", sBillNo.Replace(",", "','"));
                }
                // Contains lets one string carry several reconciliation choices. Each recognised
                // choice adds one bracketed flag test, and the tests are joined with OR inside a
                // single "and (...)".
                if (!string.IsNullOrWhiteSpace(dRS))
                {
                    List<string> listWhere = new List<string>();
                    if (dRS.Contains("未对账"))
                    {
                        listWhere.Add("(IsDeclarant='0' or IsClearancePerson='0' or IsDeliver='0')");
                    }
                    if (dRS.Contains("报关通过"))
                    {
                        listWhere.Add("(IsDeclarant='1')");
                    }
                    if (dRS.Contains("清关通过"))
                    {
                        listWhere.Add("(IsClearancePerson='1')");
                    }
                    if (dRS.Contains("派送通过"))
                    {
                        listWhere.Add("(IsDeliver='1')");
                    }
                    if (dRS.Contains("全部对账"))
                    {
                        listWhere.Add("(IsDeclarant='1' and IsClearancePerson='1' and IsDeliver='1')");
                    }
                    sSqlWhere += string.Format("and ({0})", string.Join(" or ", listWhere.ToArray()));
                }

                //销售
                if (StringHelper.ToLong(containerModel.SalerId) > 0)
                {
                    sSqlWhere += string.Format("  and cus.FSALEERID = {0}", StringHelper.ToLong(containerModel.SalerId));
                }

                // Appends FormNO-dependent status conditions through the ref argument, after all
                // the other filters.
                CommonFunctionDALHelper.GetDefaultProcessStatus(containerModel.FormNO, ref sSqlWhere);

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Qty, volume and weight fall back to 0 when no extension row exists, and
                    // volume is rounded to CommonDALHelper.DecimalDigitLength places. Sorting by
                    // loading date and then Id, both descending, gives paging a fixed row order.
                    string sql = string.Format(@"select Id,ExternalNO,TitleNO,InsideNO,EstimatedArrivalDate,ExpectedDeliveryDate,LoadingDate,Remarks,Status,FinishDate,JobNo
                                                                ,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,CompanyId
                                                                ,DeclaRant,DeclarAmount,ClearancePerson,ClearanceAmount,Deliver,IsDeclarant,ActualDeclarAmount
                                                                ,IsClearancePerson,ActualClearanceAmount,IsDeliver,ActualDeliveryAmount,CabinetType,CabinetTypeName
                                                                ,ShippingMethodId,ShippingMethodName,ShippingMethodNumber,NewTrack,DeliverName,BillRemark,ExchangeRate,t.FMARKS as Marks
                                                                ,DeliveryAmount,FromPortId,FromPortName,EndPortId,EndPortName,isnull(extend.FGOODSQTY,0) as Qty,ROUND(isnull(extend.FGOODSVOLUME,0),{1}) as Volume,isnull(extend.FGOODSWEIGHT,0) as Weight  
                                                                ,LogisticsId,LogisticsName,STOCKNAME,STOCKID,cus.FNAME as CustomerNameV,t.FCUSTOMERID as CustomerId,extend.FClearanceCompany as ClearanceCompany  
                                                                from V_SAL_Container a
left join t_SAL_Container t on t.FID = a.Id
left join T_SAL_CONTAINER_ZG_EXTEND extend on extend.FCONTAINERID = a.Id
  left join T_BD_CUSTOMER cus on cus.fid=t.FCUSTOMERID
                                                                where  {0} order by LoadingDate desc,Id desc;", sSqlWhere, CommonDALHelper.DecimalDigitLength);

                    // MakeSqlPage receives the query, the model with its page and limit, and
                    // iCount by ref. The SQL it returns is what actually runs.
                    string sWheTemplate = ToolClass.SqlHelper.MakeSqlPage(sql, containerModel, conn, ref iCount, "", "");

                    // The model itself supplies any @-named parameters in the paged query.
                    list = conn.Query<ContainerModel>(sWheTemplate, containerModel).ToList();

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }


        /// <summary>
        /// 销售货量统计
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="receiptModel"></param>
        /// <param name="iCount"></param>
        /// <returns></returns>
        public static List<CargoVolumeStatisticsModel> CargoVolumeStatistics(UserSession userSession, ProfitAnalysisCondition receiptModel, ref int iCount)
        {
            // Produces one row per salesperson: two container counts and three waybill weight
            // sums, with the weights rounded to CommonDALHelper.DecimalDigitLength. iCount is not
            // assigned here.
            List<CargoVolumeStatisticsModel> list = new List<CargoVolumeStatisticsModel>();
            try
            {
                string sSqlWhere = "1=1";
                //柜子时间与运单时间条件
                string sSqlWhere2 = " ";
                string sSqlWhere3 = " ";
                // The salesperson filter applies to the outer derived table, after every per-staff
                // subquery has already been evaluated.
                if (StringHelper.ToLong(receiptModel.SaleerId) > 0)
                {
                    sSqlWhere = sSqlWhere + " and a.SalesId = " + StringHelper.ToLong(receiptModel.SaleerId);
                }
                // The same range feeds two fragments. sSqlWhere2 filters waybills by storage date
                // for the weight sums, and sSqlWhere3 filters containers by loading date for the
                // counts. With no range, both stay blank and the subqueries cover all dates.
                if (!string.IsNullOrWhiteSpace(receiptModel.BegEndDate))
                {
                    string[] begEnd = receiptModel.BegEndDate.Replace("'", "''").Split(new string[] { " - " }, StringSplitOptions.None);
                    sSqlWhere2 += string.Format(" and DATEDIFF(dd,sw.fStorageDate,'{0}')<=0 and DATEDIFF(dd,sw.fStorageDate,'{1}')>=0 ", begEnd[0], begEnd[1]);

                    sSqlWhere3 += string.Format(" and DATEDIFF(dd,sc.FLOADINGDATE,'{0}')<=0 and DATEDIFF(dd,sc.FLOADINGDATE,'{1}')>=0 ", begEnd[0], begEnd[1]);
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The placeholders are {0} the rounding digits, {1} the outer filter, {2} the
                    // waybill date fragment and {3} the container date fragment. Only staff
                    // referenced as FSALEERID by some customer are listed. The ZG count finds the
                    // customer through the container's FCUSTOMERID, while the other count finds it
                    // through each waybill's customer and counts distinct containers. NOT IN is
                    // false for rows whose channel or port name is NULL, so the OTHER sum skips
                    // them. A SUM over no rows yields NULL, while COUNT yields 0.
                    string sql = string.Format(@"SELECT
  SalesId,
  SalesName,
  SUM ( ZG_Contaienr_Count ) AS ZG_Contaienr_Count,
  SUM ( OTHER_Contaienr_Count ) AS OTHER_Contaienr_Count,
  ROUND( SUM ( YM ),{0} ) AS YM,
  ROUND( SUM ( ZD ),{0} ) AS ZD,
  ROUND( SUM ( OTHER ),{0} ) AS OTHER 
FROM
  (-------------------
  SELECT
    sale.FID AS SalesId,
    sale.FNAME AS SalesName,
    (
    SELECT COUNT
      ( 1 ) 
    FROM
      T_SAL_CONTAINER sc
      LEFT JOIN T_BD_SUPPORTINFO t8 ON sc.FCABINETTYPE= t8.FID
      INNER JOIN T_BD_CUSTOMER cus ON cus.fid = sc.FCUSTOMERID 
    WHERE
      t8.FISDEFAULT= '1' 
      AND cus.FSALEERID = sale.FID  {3}
    ) AS ZG_Contaienr_Count,
    (
    SELECT COUNT
      ( DISTINCT sc.FID ) 
    FROM
      T_SAL_CONTAINER sc
      INNER JOIN T_SAL_CONTAINER_W scw ON scw.FCONTAINERID = sc.FID
      INNER JOIN T_SAL_WAYBILL sw ON sw.fid = scw.FWAYBILLID
      LEFT JOIN T_BD_SUPPORTINFO t8 ON sc.FCABINETTYPE= t8.FID
      INNER JOIN T_BD_CUSTOMER cus ON cus.fid = sw.FCUSTOMERID 
    WHERE
      t8.FISDEFAULT!= '1' 
      AND cus.FSALEERID = sale.FID  {3}
    ) AS OTHER_Contaienr_Count,
    (
    SELECT SUM
      ( sw.FWEIGHT ) 
    FROM
      T_SAL_WAYBILL sw
      LEFT JOIN T_BD_SHIPPINGCHANNELENTRY t6 ON sw.FShippingChannelId= t6.FID
      INNER JOIN T_BD_CUSTOMER cus ON cus.fid = sw.FCUSTOMERID 
    WHERE
      t6.FNAME IN ( '西马空运普货', '西马空运敏感货' ) 
      AND cus.FSALEERID = sale.FID {2}
    ) AS YM,
    (
    SELECT SUM
      ( sw.FWEIGHT ) 
    FROM
      T_SAL_WAYBILL sw
      LEFT JOIN T_BD_SHIPPINGCHANNELENTRY t6 ON sw.FShippingChannelId= t6.FID
      INNER JOIN T_BD_CUSTOMER cus ON cus.fid = sw.FCUSTOMERID 
    WHERE
      t6.FNAME IN ( '西马空运自订舱普货', '西马空运自订舱敏感货' ) 
      AND cus.FSALEERID = sale.FID {2} 
    ) AS ZD,
    (
    SELECT SUM
      ( sw.FWEIGHT ) 
    FROM
      T_SAL_WAYBILL sw
      LEFT JOIN T_BD_SUPPORTINFO t12 ON sw.FPortId= t12.FID
      LEFT JOIN T_BD_SHIPPINGCHANNELENTRY t6 ON sw.FShippingChannelId= t6.FID
      INNER JOIN T_BD_CUSTOMER cus ON cus.fid = sw.FCUSTOMERID 
    WHERE
      t12.FNAME NOT IN ( '马来西亚-西马', '马来西亚-东马', '马来西亚-槟城' ) 
      AND t6.FNAME NOT IN ( '西马空运普货', '西马空运敏感货', '西马空运自订舱普货', '西马空运自订舱敏感货' ) 
      AND cus.FSALEERID = sale.FID {2}
    ) AS OTHER 
  FROM
    T_BD_STAFF sale 
  WHERE
    sale.fid IN ( SELECT FSALEERID FROM T_BD_CUSTOMER ) 
    ----------------------
    
  ) a 
  where {1}
GROUP BY
  SalesId,
  SalesName;", CommonDALHelper.DecimalDigitLength, sSqlWhere, sSqlWhere2, sSqlWhere3);

                    // receiptModel is given to Dapper as the parameter object for the assembled
                    // query.
                    list = conn.Query<CargoVolumeStatisticsModel>(sql, receiptModel).ToList();

                }
            }
            catch (Exception ex)
            {
                // Connection and query errors pass to the caller unchanged in type.
                throw ex;
            }
            return list;
        }
        #endregion

    }
}
