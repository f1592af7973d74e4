/*
 * Data-access routines for containers and for the waybills linked to them through
 * T_SAL_CONTAINER_W, each opening its own SqlConnection from ConfigHelper and running its SQL
 * through Dapper. One routine rebuilds per-waybill container statistics, and others delete, forbid
 * or re-annotate containers. Two routines build filtered, paged result sets: a container list from
 * V_SAL_Container, and a per-container table of the seconds that elapsed between tracking
 * milestones. Both query routines assemble WHERE, JOIN and HAVING text from model fields and
 * session scopes, and both report the total row count through a ref parameter. Methods share no
 * state, and only deletion uses an explicit transaction, which also covers its operation log
 * entry.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

using System.Text;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 运单报表 刷新柜号统计
        /// </summary>
        public static void UpdateContainerStatistics(List<long> lstWaybill_n)
        {
            try
            {
                // Each call opens its own connection, and the whole batch runs on it as one
                // command, including the temporary table and its DROP.
                using (var db = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (db.State == System.Data.ConnectionState.Closed) db.Open();
                    // The ids are joined with commas (for example 101,102,103) and placed inside
                    // an NVARCHAR(MAX) literal. The SQL turns that into
                    // <i>101</i><i>102</i><i>103</i> and shreds it into #WaybillParams, dropping
                    // empty entries, so an empty list yields no rows and the UPDATE changes
                    // nothing.
                    string sqlClause = string.Format(
                        @"-- 先创建临时表存储参数，避免IN子句重复解析
                        DECLARE @Str NVARCHAR(MAX);
                        SET @Str = N'{0}';   -- {0} 由外层程序传入的超长字符串，使用NVARCHAR(MAX)避免超过8000字符串被截断

                        DECLARE @Xml XML;
                        SET @Xml = CAST('<i>' + REPLACE(@Str, ',', '</i><i>') + '</i>' AS XML);

                        SELECT i.value('.', 'NVARCHAR(100)') AS FWAYBILLID
                        INTO #WaybillParams
                        FROM @Xml.nodes('//i') AS x(i)
                        WHERE i.value('.', 'NVARCHAR(100)') != '';
                        -- 使用CTE和窗口函数优化字符串拼接
                        WITH ContainerData AS (
                            SELECT 
                                cw.FWAYBILLID,
                                c.FId AS FContainerId,
                                c.FInsideNO,
                                c.FEstimatedArrivalDate EstimatedArrivalDate,
                                -- 使用ROW_NUMBER获取最大ContainerId
                                ROW_NUMBER() OVER (PARTITION BY cw.FWAYBILLID ORDER BY c.FId DESC) as rn_max,
                                -- 使用ROW_NUMBER去重并准备字符串拼接
                                ROW_NUMBER() OVER (PARTITION BY cw.FWAYBILLID, c.FInsideNO ORDER BY c.FId) as rn_inside
                            FROM T_SAL_Container_W cw
                            INNER JOIN #WaybillParams wp ON cw.FWAYBILLID = wp.FWAYBILLID
                            LEFT JOIN T_SAL_Container c ON cw.FContainerId = c.FId
                        ),
                        InsideNOAgg AS (
                            SELECT 
                                FWAYBILLID,
                                STUFF((
                                    SELECT ',' + FInsideNO 
                                    FROM ContainerData cd2 
                                    WHERE cd2.FWAYBILLID = cd1.FWAYBILLID 
                                        AND cd2.rn_inside = 1  -- 去重
                                        AND cd2.FInsideNO IS NOT NULL
                                    ORDER BY cd2.FInsideNO
                                    FOR XML PATH('')
                                ), 1, 1, '') AS InsideNO
                            FROM ContainerData cd1
                            GROUP BY cd1.FWAYBILLID
                        )
                        UPDATE a SET 
                            a.FCONTAINERID_MAX = b.FContainerId,
                            a.FINSIDENO = c.InsideNO,
                            a.FEstimatedArrivalDate = b.EstimatedArrivalDate
                        FROM T_SAL_WAYBILL_STATISTICS a
                        INNER JOIN (
                            SELECT 
                                FWAYBILLID,
                                FContainerId,
                                EstimatedArrivalDate
                            FROM ContainerData
                            WHERE rn_max = 1 -- 取最大的ContainerId
                        ) b ON a.FWAYBILLID = b.FWAYBILLID
                        LEFT JOIN InsideNOAgg c ON a.FWAYBILLID = c.FWAYBILLID
                        WHERE EXISTS (SELECT 1 FROM #WaybillParams wp WHERE wp.FWAYBILLID = a.FWAYBILLID);
                        DROP TABLE #WaybillParams;",
                        string.Join(",", lstWaybill_n.ToArray())
                    );
                    // rn_max = 1 picks each waybill's link with the highest container FId, which
                    // supplies FCONTAINERID_MAX and FEstimatedArrivalDate. rn_inside = 1 keeps one
                    // row per waybill and inside number so the FOR XML PATH list has no repeats,
                    // and STUFF strips the leading comma. Example: a waybill linked to containers
                    // 5 (A1), 9 (B2) and 12 (A1) gets 12, 'A1,B2' and container 12's arrival date.
                    // Waybills without any link row are left as they were, and the affected-row
                    // count is not used.
                    var lstResult = db.Execute(sqlClause);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// 删除柜子
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static bool DeleteContainer(ContainerModel containerModel)
        {
            // Stays false until the delete and the log entry are committed; any failure surfaces
            // as an exception rather than as a false return.
            bool bResult = false;
            System.Data.IDbTransaction trans = null;
            try
            {
                // A null model, a null Id or an Id below 1 is rejected before any connection is
                // opened.
                if (containerModel == null || containerModel.Id == null || containerModel.Id < 1) throw new Exception("删除内容不能为空！");
                using (var db = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (db.State == System.Data.ConnectionState.Closed) db.Open();
                    // The link check, the delete and the operation log all run on this
                    // transaction, so the deletion and its log row are committed together by the
                    // Commit below.
                    trans = db.BeginTransaction();

                    // Returns the container's FId only if some row in T_SAL_CONTAINER_W still
                    // references it, that is, if any waybill is still attached to the container.
                    var strCon = string.Format(@"select t1.FId from T_SAL_CONTAINER t1 where  t1.FID = @Id  and
                                                  FID in  (select FCONTAINERID from  T_SAL_CONTAINER_W )");

                    // The FId is read as a string; a null result (no match) or a blank value means
                    // the container may be deleted.
                    var lstResult = db.QueryFirstOrDefault<string>(strCon, new { Id = containerModel.Id }, trans);
                    if (!string.IsNullOrWhiteSpace(lstResult))
                    {
                        // Throwing here happens before Commit, so nothing is deleted and no log
                        // row is kept.
                        throw new Exception("删除柜子前请先取消预装柜和已装柜的运单");
                    }

                    strCon = string.Format(@"delete T_SAL_CONTAINER  where FID = @Id;");

                    // The affected-row count is not checked, so a container that is already gone
                    // still proceeds to the log step and returns true.
                    var result = db.Execute(strCon, new { Id = containerModel.Id }, trans);

                    // The log entry records ModifierId as the acting user, puts the inside number
                    // in its text and stores the whole model as JSON; it goes through the same
                    // connection and transaction.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel { UserId = containerModel.ModifierId, BillId = containerModel.Id, TableName = DBTableName.WAYBILL, OperateDate = DateTime.Now.ToString(), OperateType = "删除柜子", Contents = $"删除柜子{containerModel.InsideNO}", JsonData = JsonConvert.SerializeObject(containerModel) }, db, trans);
                    trans.Commit();

                    bResult = true;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return bResult;
        }




        /// <summary>
        /// 包柜
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenContainer(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool bResult = false;
            try
            {
                // An empty IdCollection is rejected; IdCollection itself is dereferenced here, so
                // it must not be null.
                if (forbiddenModel == null || forbiddenModel.IdCollection.Count == 0) throw new Exception("Id不允许为空！");
                using (var db = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Dapper expands IN @Ids into one parameter per element of IdCollection, so
                    // three ids become (@Ids1,@Ids2,@Ids3). The forbidder is also recorded as the
                    // modifier, and both dates come from the server clock.
                    var strCon = string.Format(@"Update T_SAL_CONTAINER set FFORBIDSTATUS=@ForbidStatus
                                                                ,FFORBIDDERID=@ForbidderId,FFORBIDDATE=getdate()
                                                                ,FMODIFIERID=@ForbidderId,FMODIFYDATE=getdate()
                                                                where  FID in @Ids;");
                    // The connection is never opened here; Dapper opens a closed connection for
                    // the call and closes it afterwards. The model's Status value is written
                    // unchanged to every matched row.
                    var iResult = db.Execute(strCon, new { ForbidderId = userSession.UserId, ForbidStatus = forbiddenModel.Status, Ids = forbiddenModel.IdCollection });
                    // True when at least one container row matched; ids that match nothing are
                    // skipped without error.
                    bResult = iResult > 0 ? true : false;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return bResult;
        }



        /// <summary>
        /// Builds the container list query from the filter model and the session scope, returns one
        /// page of rows and reports the total through iCount. The caller's model is modified:
        /// consumed filter fields are set to null, page and limit get defaults, and Keywords is
        /// wrapped in %. The same object is later given to GetSearchFormate and used as the Dapper
        /// parameter object.
        /// </summary>
        public static List<ContainerModel> QueryContainer(ContainerModel containerModel, ref int iCount, UserSession userSession = null)
        {
            var lstResult = new List<ContainerModel>();
            try
            {
                var strStatus = "";
                // The 预装柜 choice is translated into a set of statuses kept in strStatus for a
                // later IN clause, and Status is cleared so it is not filtered on directly.
                if (containerModel.Status == "预装柜")
                {
                    // The leading comma makes the first entry a single space, so the later
                    // condition becomes Status in (' ','装柜中','未完成').
                    strStatus = " ,装柜中,未完成";
                    containerModel.Status = null;
                }

                var strReconciliationStatus = "";
                // ReconciliationStatus, like the date ranges and ids below, is moved into a local
                // and nulled on the model, so it is applied only by the hand-built condition
                // further down.
                if (!string.IsNullOrWhiteSpace(containerModel.ReconciliationStatus))
                {
                    strReconciliationStatus = containerModel.ReconciliationStatus.Trim();
                    containerModel.ReconciliationStatus = null;
                }

                // Non-positive paging values are replaced: page 0 becomes 1 and limit 0 becomes
                // 999, so an unset limit asks for 999 rows per page.
                if (containerModel.page <= 0)
                {
                    containerModel.page = 1;
                }
                if (containerModel.limit <= 0)
                {
                    containerModel.limit = 999;
                }

                var strEstimatedArrivalDate = "";
                if (!string.IsNullOrWhiteSpace(containerModel.EstimatedArrivalDate))
                {
                    strEstimatedArrivalDate = containerModel.EstimatedArrivalDate.Trim();
                    containerModel.EstimatedArrivalDate = null;
                }

                var strStartDate = "";
                if (!string.IsNullOrWhiteSpace(containerModel.StartDate))
                {
                    strStartDate = containerModel.StartDate.Trim();
                    containerModel.StartDate = null;
                }

                // Each of these date fields is expected in the form 'start - end' and is split on
                // space-hyphen-space further down.
                var strLoadingDate = "";
                if (!string.IsNullOrWhiteSpace(containerModel.LoadingDate))
                {
                    strLoadingDate = containerModel.LoadingDate.Trim();
                    containerModel.LoadingDate = null;
                }
                var strCustomerIds = "";
                if (!string.IsNullOrWhiteSpace(containerModel.CustomerIds))
                {
                    strCustomerIds = containerModel.CustomerIds;
                    containerModel.CustomerIds = null;
                }
                // CMHC is moved out before GetSearchFormate runs and is applied later as a LIKE
                // filter.
                var strCMHC = "";
                if (!string.IsNullOrWhiteSpace(containerModel.CMHC))
                {
                    strCMHC = containerModel.CMHC;
                    containerModel.CMHC = null;
                }
                // Starting with 1=1 lets every later condition be appended with a leading and.
                var strQueryField = " 1=1 ";
                // Holds extra JOIN text that goes between the FROM clause and WHERE; only the
                // customer filter writes to it.
                StringBuilder strStringBuilder = new StringBuilder("");


                if (!string.IsNullOrWhiteSpace(containerModel.Marks))
                {
                    // Keeps containers holding any waybill whose FMARKS or FNUMBER equals the
                    // trimmed text. Single quotes are doubled because the value is placed directly
                    // into the SQL text.
                    strQueryField += $" and Id in(select FCONTAINERID from T_SAL_CONTAINER_W a inner join T_SAL_WAYBILL b on a.FWAYBILLID =b.FID where (b.FMARKS ='{containerModel.Marks.Trim().Replace("'", "''")}' or b.FNUMBER='{containerModel.Marks.Trim().Replace("'", "''")}')) ";
                    containerModel.Marks = null;

                }
                if (!string.IsNullOrWhiteSpace(containerModel.FormNO))
                {
                    // FormNO 'ZG' selects IsZG='1' and 'SG' selects IsZG='0'. Any other value adds
                    // nothing here, but FormNO is still passed to GetDefaultProcessStatus at the
                    // end.
                    if (containerModel.FormNO == "ZG")
                    {
                        strQueryField += $" and IsZG='1' ";
                    }
                    else if (containerModel.FormNO == "SG")
                    {
                        strQueryField += $" and IsZG='0' ";

                    }

                }

                // NewTrack is a substring match; unlike the other filters it is tested with
                // IsNullOrEmpty, so a whitespace-only value is still applied.
                if (!string.IsNullOrEmpty(containerModel.NewTrack))
                {
                    strQueryField += $"and NewTrack like {"'%" + containerModel.NewTrack.Replace("'", "''") + "%'"}";
                    containerModel.NewTrack = null;

                }

                // GetSearchFormate sees the model after the fields above were cleared, and any
                // QueryField it returns is joined with and.
                var strSearch = CommonFunctionHelper.GetSearchFormate(containerModel);
                if (!string.IsNullOrWhiteSpace(strSearch.QueryField)) strQueryField = strQueryField + " and " + strSearch.QueryField;

                if (!string.IsNullOrWhiteSpace(containerModel.Keywords))
                {
                    // Wrapped as %text% so it can serve as a LIKE pattern bound from the model.
                    // GetKeywordsSearchCondition appends to strQueryField by reference, and its
                    // return value is not used.
                    containerModel.Keywords = $"%{containerModel.Keywords.Trim()}%";
                    var tableOwner = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryContainer, ref strQueryField);
                }
                if (!string.IsNullOrWhiteSpace(containerModel.BegEndDate))
                {
                    var strArr = containerModel.BegEndDate.Replace("'", "''").Split(new[] { " - " }, StringSplitOptions.None);
                    // Each bound is compared by day: DATEDIFF(dd, LoadingDate, start) <= 0 means
                    // the date is not before start, and DATEDIFF(dd, LoadingDate, end) >= 0 means
                    // it is not after end. As a result, 'start - end' keeps both end days.
                    strQueryField += $" and DATEDIFF(dd,LoadingDate,'{strArr[0]}')<=0 and DATEDIFF(dd,LoadingDate,'{strArr[1]}')>=0 ";
                }

                if (!string.IsNullOrWhiteSpace(strEstimatedArrivalDate))
                {
                    var dtArr = strEstimatedArrivalDate.Replace("'", "''").Split(new[] { " - " }, StringSplitOptions.None);
                    // These ranges are applied only when the split yields two parts; a value
                    // without ' - ' is ignored.
                    if (dtArr.Length > 1)
                    {
                        strQueryField += $" and DATEDIFF(dd,EstimatedArrivalDate,'{dtArr[0]}')<=0 and DATEDIFF(dd,EstimatedArrivalDate,'{dtArr[1]}')>=0 ";
                    }
                }

                if (!string.IsNullOrWhiteSpace(strStartDate))
                {
                    var dtArr = strStartDate.Replace("'", "''").Split(new[] { " - " }, StringSplitOptions.None);
                    if (dtArr.Length > 1)
                    {
                        strQueryField += $" and DATEDIFF(dd,StartDate,'{dtArr[0]}')<=0 and DATEDIFF(dd,StartDate,'{dtArr[1]}')>=0 ";
                    }
                }


                // LoadingDate and BegEndDate both filter the LoadingDate column, and when both are
                // given the two ranges are combined with and.
                if (!string.IsNullOrWhiteSpace(strLoadingDate))
                {
                    var dtArr = strLoadingDate.Replace("'", "''").Split(new[] { " - " }, StringSplitOptions.None);
                    if (dtArr.Length > 1)
                    {
                        strQueryField += $" and DATEDIFF(dd,LoadingDate,'{dtArr[0]}')<=0 and DATEDIFF(dd,LoadingDate,'{dtArr[1]}')>=0 ";
                    }
                }
                if (!string.IsNullOrWhiteSpace(strCustomerIds))
                {
                    // Customer ids such as 3,7 become ('3','7'). The subquery is grouped by
                    // container, so a container with several matching waybills joins once and is
                    // not duplicated in the result.
                    strStringBuilder.Append($" join ( select tscw.FContainerId as ContainerId from T_SAL_Container_W tscw join T_SAL_WAYBILL tsw  on  tscw.FWAYBILLID = tsw.FID where tsw.FCUSTOMERID in ('{strCustomerIds.Replace("'", "''").Replace(",", "','")}')  GROUP BY tscw.FContainerId)  b on b.ContainerId = a.Id ");
                }
                if (!string.IsNullOrWhiteSpace(strCMHC))
                {
                    // The CMHC value is matched against the CHMC column as a substring.
                    strQueryField += $" and CHMC like '%{strCMHC.Replace("'", "''")}%'";
                }

                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.Stock))
                {
                    // Stock, and the AllCountry and AllCompany values below, are inserted as-is
                    // into IN lists, so they must already be comma-separated id lists.
                    strQueryField += $" and STOCKID in ({userSession.Stock}) ";

                }

                if (!string.IsNullOrWhiteSpace(strStatus))
                {
                    // Only reached when 预装柜 was requested, since strStatus is set nowhere else.
                    strQueryField += $" and Status in ('{strStatus.Replace(",", "','")}') ";
                }

                //权限控制：目的国
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    strQueryField += $" and EndPortId in ({userSession.AllCountry}) ";
                }

                //权限控制：公司
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany) && userSession.LoginCompany != "银合" && userSession.LoginCompany != "飞鸟")
                {
                    // Reached only when AllCompany is set and the login company is not one of the
                    // two excluded above. For the company matched here, a container is visible if
                    // its own CompanyId is in scope or if any of its waybills has an FCOMPANYID in
                    // scope; other companies filter on CompanyId alone.
                    if (userSession.LoginCompany == "东马")
                    {
                        strQueryField += $" and (exists (select b.FCONTAINERID\r\n                               from T_SAL_CONTAINER_W b\r\n                               left join T_SAL_WAYBILL sw on sw.FID = b.FWAYBILLID\r\n                                where sw.FCOMPANYID in ({userSession.AllCompany}) and b.FCONTAINERID = a.Id) \r\n                            or a.CompanyId  in ({userSession.AllCompany})) ";
                    }
                    else
                    {
                        strQueryField += $" and CompanyId in ({userSession.AllCompany}) ";
                    }
                }
                if (!string.IsNullOrWhiteSpace(strReconciliationStatus))
                {
                    // Each recognised keyword adds one alternative, found by substring so that
                    // several can be sent together. For example, '报关通过,派送通过' yields and
                    // ((IsDeclarant='1') or (IsDeliver='1')).
                    List<string> conditions = new List<string>();
                    if (strReconciliationStatus.Contains("未对账"))
                        conditions.Add("(IsDeclarant='0' or IsClearancePerson='0' or IsDeliver='0')");
                    if (strReconciliationStatus.Contains("报关通过"))
                        conditions.Add("(IsDeclarant='1')");
                    if (strReconciliationStatus.Contains("清关通过"))
                        conditions.Add("(IsClearancePerson='1')");
                    if (strReconciliationStatus.Contains("派送通过"))
                        conditions.Add("(IsDeliver='1')");
                    if (strReconciliationStatus.Contains("全部对账"))
                        conditions.Add("(IsDeclarant='1' and IsClearancePerson='1' and IsDeliver='1')");
                    strQueryField += $"and ({string.Join(" or ", conditions.ToArray())})";
                }

                // Receives FormNO and strQueryField by reference, so whatever it adds lands in the
                // same WHERE text as all the conditions above.
                CommonFunctionDALHelper.GetDefaultProcessStatus(containerModel.FormNO, ref strQueryField);
                using (var db = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // {1} receives the customer JOIN (or nothing) and {0} the combined conditions.
                    // Rows are ordered newest LoadingDate first, with Id as tie-breaker, which
                    // gives paging a stable order.
                    var strCon = string.Format(@"select Id,ExternalNO,TitleNO,InsideNO,EstimatedArrivalDate,ExpectedDeliveryDate,LoadingDate,Remarks,Status,FinishDate,JobNo
                                                                ,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,CompanyId
                                                                ,DeclaRant,DeclarAmount,ClearancePerson,ClearanceAmount,Deliver,IsDeclarant,ActualDeclarAmount
                                                                ,IsClearancePerson,ActualClearanceAmount,IsDeliver,ActualDeliveryAmount,CabinetType,CabinetTypeName
                                                                ,ShippingMethodId,ShippingMethodName,ShippingMethodNumber,NewTrack,DeliverName,BillRemark,ExchangeRate
                                                                ,DeliveryAmount,FromPortId,FromPortName,EndPortId,EndPortName,isnull(Qty,0) as Qty,isnull(Volume,0) as Volume,isnull(Weight,0) as Weight  
                                                                ,LogisticsId,LogisticsName,STOCKNAME,STOCKID,extend.FClearanceCompany as ClearanceCompany,a.CustomerQuotation
                                                                from V_SAL_Container a 
                                                                left join T_SAL_CONTAINER_ZG_EXTEND extend on extend.FCONTAINERID = a.Id
                                                                {1}
                                                                where  {0} order by LoadingDate desc,Id desc ",
                       strQueryField, strStringBuilder);
                    // MakeSqlPage is given the full SQL, the model, the connection and iCount by
                    // reference; the SQL it returns is what runs below, and iCount is read right
                    // after it.
                    var strSqlPage = SqlHelper.MakeSqlPage(strCon, containerModel, db, ref iCount);
                    // 特殊处理：在外层直接计算统计字段
                    if (iCount > 0 && userSession != null && userSession.LoginCompany == "威达")
                    {
                        // 简化的统计计算方式
                        strSqlPage = $@"SELECT a.*,
                                          ISNULL(t.MarksCount,0) AS MarksCount,
                                          ISNULL(t.AddressCount,0) AS AddressCount
                                   FROM (
                                       {strSqlPage}
                                   ) a
                                   OUTER APPLY (
                                       SELECT COUNT(DISTINCT c.FMARKS) AS MarksCount,
                                              COUNT(DISTINCT c.FAddress) AS AddressCount
                                       FROM T_SAL_CONTAINER_W b
                                       JOIN T_SAL_WAYBILL c ON b.FWAYBILLID = c.FID
                                       WHERE b.FCONTAINERID = a.Id
                                   ) t";
                    }
                    // The model doubles as the parameter object, which is how values such as the
                    // %-wrapped Keywords reach the query. For the login company tested above, and
                    // only when the count is positive, each page row also gets MarksCount and
                    // AddressCount. These are the distinct FMARKS and FAddress values among that
                    // container's waybills.
                    lstResult = db.Query<ContainerModel>(strSqlPage, containerModel).ToList();
                }
            }
            catch (Exception)
            {
                throw;
            }
            return lstResult;
        }

        /// <summary>
        /// 修改柜子备注
        /// </summary>
        /// <param name="containerModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool ModifyContainerRemarks(ContainerModel containerModel, UserSession userSession)
        {
            // Id must be present and positive. userSession must also be non-null, because UserId
            // is read from it below.
            if (containerModel == null || containerModel.Id == null || containerModel.Id <= 0)
            {
                throw new Exception("柜子Id不能为空！");
            }

            // A null Remarks value is stored as an empty string rather than NULL.
            string strRemarks = containerModel.Remarks ?? string.Empty;
            // Lines are counted after turning CRLF into LF, so 'a\r\nb\nc' counts as 3 and passes.
            // A trailing newline adds an empty fourth line, so 'a\nb\nc\n' is rejected.
            if (strRemarks.Replace("\r\n", "\n").Split('\n').Length > 3)
            {
                throw new Exception("备注最多输入3行！");
            }

            using (var db = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                int iResult = db.Execute(@"update T_SAL_CONTAINER
                                 set FREMARKS = @Remarks,
                                     FMODIFIERID = @ModifierId,
                                     FMODIFYDATE = GETDATE()
                                 where FID = @Id", new { Remarks = strRemarks, ModifierId = userSession.UserId, Id = containerModel.Id.Value });
                // True only when the id matched an existing container row.
                return iResult > 0;
            }
        }

        /// <summary>
        /// 时效统计
        /// </summary>
        /// <param name="timeModel"></param>
        /// <param name="iCount"></param>
        /// <returns></returns>
        public static List<TimeStatisticsModel> TimeStatistics(TimeStatisticsModel timeModel, UserSession userSession, ref int iCount)
        {
            var lstResult = new List<TimeStatisticsModel>();
            try
            {
                // Placeholders: {0} is the start track id, {1} the end track id, {2} the minimum
                // gap and {3} the maximum gap, both in seconds. Each template uses only its own
                // bound, and string.Format ignores arguments a template does not reference.
                var strTemplateHaving = @"
                                        DATEDIFF(SECOND,
                                            MAX(CASE WHEN b.FTRACKID = {0} THEN b.FCREATEDATE END),
                                            MAX(CASE WHEN b.FTRACKID = {1} THEN b.FCREATEDATE END)
                                        )  >= {2} 
                            ";


                var strTemplateHavingLE = @"
                                        DATEDIFF(SECOND,
                                            MAX(CASE WHEN b.FTRACKID = {0} THEN b.FCREATEDATE END),
                                            MAX(CASE WHEN b.FTRACKID = {1} THEN b.FCREATEDATE END)
                                        )  <= {3} 
                            ";

                // Positive values switch a bound on, zero or negative leaves it off, and a null in
                // either field drops both. For example, FormDate null with ToDate 600 adds no
                // condition.
                string strHaving;

                //>= FormDate 且 ToDate 为0
                if (timeModel.FormDate != null && timeModel.FormDate > 0 && timeModel.ToDate != null && timeModel.ToDate <= 0)
                {
                    // Once a HAVING clause is present, a container lacking either milestone yields
                    // a NULL difference and is excluded, because the comparison is not true.
                    strHaving = "HAVING " + strTemplateHaving;
                }

                //<= ToDate 且 FormDate 为0
                else if (timeModel.FormDate != null && timeModel.FormDate <= 0
                         && timeModel.ToDate != null && timeModel.ToDate > 0)
                {
                    strHaving = "HAVING " + strTemplateHavingLE;
                }

                //两个都有效
                else if (timeModel.FormDate != null && timeModel.FormDate > 0
                         && timeModel.ToDate != null && timeModel.ToDate > 0)
                {
                    // With both bounds, for example 3600 and 86400, only containers whose gap lies
                    // between one hour and one day inclusive remain.
                    strHaving = "HAVING " + strTemplateHaving + " AND " + strTemplateHavingLE;
                }
                else
                {
                    // 其他情况不加条件
                    strHaving = "";
                }

                if (!string.IsNullOrEmpty(strHaving))
                {
                    // DataType picks the milestone pair, matching the duration columns in the
                    // SELECT: '1' is 1389 to 1297, '2' is 1297 to 47, '3' is 47 to 45, '4' is 45
                    // to 50 and '5' is 50 to 1308. Any other value removes the HAVING clause.
                    switch (timeModel.DataType)
                    {
                        case "1":
                            strHaving = string.Format(strHaving, 1389, 1297, timeModel.FormDate ?? 0, timeModel.ToDate);
                            break;
                        case "2":
                            strHaving = string.Format(strHaving, 1297, 47, timeModel.FormDate ?? 0, timeModel.ToDate);
                            break;
                        case "3":
                            strHaving = string.Format(strHaving, 47, 45, timeModel.FormDate ?? 0, timeModel.ToDate);
                            break;
                        case "4":
                            strHaving = string.Format(strHaving, 45, 50, timeModel.FormDate ?? 0, timeModel.ToDate);
                            break;
                        case "5":
                            strHaving = string.Format(strHaving, 50, 1308, timeModel.FormDate ?? 0, timeModel.ToDate);
                            break;
                        default:
                            // 未知类型不加条件
                            strHaving = "";
                            break;
                    }
                }


                var strConTime = "";
                if (!string.IsNullOrEmpty(timeModel.InsideNo))
                {
                    // Matches one container by inside number or external number. This WHERE text
                    // fills the {1} slot before GROUP BY, while strHaving fills {0} after it.
                    strConTime += $"WHERE a.FINSIDENO = '{timeModel.InsideNo.Replace("'", "''")}' or a.FExternalNO = '{timeModel.InsideNo.Replace("'", "''")}'";
                }
                // The track filter sits in the LEFT JOIN's ON clause, so containers with no
                // matching track rows still appear, with NULL durations, when no HAVING applies.
                // Each duration is the seconds between the latest record of each milestone.
                using (var db = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    //1297                          -已开船
                    //1389                          -完成装柜
                    //47                            -已到港
                    //45                            -清关完成
                    //50                      -已拆柜
                    //1308                     -派送完成
                    var strCon = string.Format(@"
                            SELECT
                        a.FID AS ContainerId,a.FINSIDENO as InsideNo,a.FExternalNO as ExternalNO, CONVERT(varchar(10), a.FLoadingDate, 120) AS LoadingDate,

                        -- 完成装柜 - 已开船
                        CASE 
                            WHEN MAX(CASE WHEN b.FTRACKID = 1389 THEN b.FCREATEDATE END) IS NOT NULL
                             AND MAX(CASE WHEN b.FTRACKID = 1297 THEN b.FCREATEDATE END) IS NOT NULL
                            THEN DATEDIFF(SECOND,
                                MAX(CASE WHEN b.FTRACKID = 1389 THEN b.FCREATEDATE END),  -- 完成装柜
                                MAX(CASE WHEN b.FTRACKID = 1297 THEN b.FCREATEDATE END)   -- 已开船
                            )
                        END AS WczgSubtractYkc,  
                        -- 已到港 - 已开船
                        CASE 
                            WHEN MAX(CASE WHEN b.FTRACKID = 47 THEN b.FCREATEDATE END) IS NOT NULL
                             AND MAX(CASE WHEN b.FTRACKID = 1297 THEN b.FCREATEDATE END) IS NOT NULL
                            THEN DATEDIFF(SECOND,
                                MAX(CASE WHEN b.FTRACKID = 1297 THEN b.FCREATEDATE END),  -- 已开船
                                MAX(CASE WHEN b.FTRACKID = 47 THEN b.FCREATEDATE END)     -- 已到港
                            )
                        END AS YdgSubtractYkc,

                        -- 清关完成 - 已到港
                        CASE 
                            WHEN MAX(CASE WHEN b.FTRACKID = 45 THEN b.FCREATEDATE END) IS NOT NULL
                             AND MAX(CASE WHEN b.FTRACKID = 47 THEN b.FCREATEDATE END) IS NOT NULL
                            THEN DATEDIFF(SECOND,
                                MAX(CASE WHEN b.FTRACKID = 47 THEN b.FCREATEDATE END),   -- 已到港
                                MAX(CASE WHEN b.FTRACKID = 45 THEN b.FCREATEDATE END)    -- 清关完成
                            )
                        END AS QgwcSubtractYdg,

                        -- 已拆柜 - 清关完成
                        CASE 
                            WHEN MAX(CASE WHEN b.FTRACKID = 50 THEN b.FCREATEDATE END) IS NOT NULL
                             AND MAX(CASE WHEN b.FTRACKID = 45 THEN b.FCREATEDATE END) IS NOT NULL
                            THEN DATEDIFF(SECOND,
                                MAX(CASE WHEN b.FTRACKID = 45 THEN b.FCREATEDATE END),     -- 清关完成
                                MAX(CASE WHEN b.FTRACKID = 50 THEN b.FCREATEDATE END)    -- 已拆柜
                            )
                        END AS QgwcSubtractYcg,

                        -- 派送完成 - 已拆柜
                        CASE 
                            WHEN MAX(CASE WHEN b.FTRACKID = 1308 THEN b.FCREATEDATE END) IS NOT NULL
                             AND MAX(CASE WHEN b.FTRACKID = 50 THEN b.FCREATEDATE END) IS NOT NULL
                            THEN DATEDIFF(SECOND,
                                MAX(CASE WHEN b.FTRACKID = 50 THEN b.FCREATEDATE END),   -- 已拆柜
                                MAX(CASE WHEN b.FTRACKID = 1308 THEN b.FCREATEDATE END)  -- 派送完成
                            )
                        END AS PswcSubtractYcg

                    FROM T_SAL_CONTAINER a
                    LEFT JOIN T_SAL_CONTAINER_T b
                        ON a.FID = b.FCONTAINERID
                       AND b.FTRACKID IN (1297, 1389, 47, 45, 50, 1308)
                    {1}
                    GROUP BY a.FID,a.FINSIDENO,a.FExternalNO,a.FLoadingDate
                    {0}", strHaving, strConTime);

                    // The total is counted over the same grouped query, including any WHERE and
                    // HAVING, so iCount agrees with the rows being paged.
                    var strCountSql = $@"
                        WITH CTE AS (
                            {strCon}
                        )
                        SELECT COUNT(*) FROM CTE;";

                    iCount = db.QueryFirstOrDefault<int>(strCountSql);
                    // LoadingDate is a yyyy-mm-dd string from CONVERT style 120, so sorting it as
                    // text is chronological. page 1 with limit 20 skips 0 rows, and page 3 skips
                    // 40.
                    var strConSql = $@"
                                        WITH CTE AS (
                                            {strCon}
                                        )
                                        SELECT *
                                        FROM CTE
                                        ORDER BY LoadingDate DESC
                                        OFFSET ({timeModel.page} - 1) * {timeModel.limit} ROWS
                                        FETCH NEXT {timeModel.limit} ROWS ONLY;";
                    lstResult = db.Query<TimeStatisticsModel>(strConSql, timeModel).ToList();
                }
            }
            catch (Exception)
            {
                throw;
            }
            return lstResult;

        }
    }
}
