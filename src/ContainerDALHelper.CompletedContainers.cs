/*
 * Builds and runs the SQL for listing shipped containers and their status counts, and moves
 * containers into the delivery warehouse. Both list queries and the count query pull some filter
 * fields off the input model into locals and set them to null before
 * CommonFunctionHelper.GetSearchFormate reads the model, so those fields only feed the hand-built
 * conditions. The list queries union two sources: rows from V_SAL_NewContainer, and container
 * numbers that appear only on T_SAL_Deliver rows and have no T_SAL_Container record.
 * CabinetStorage does all of its database writes in one transaction, commits, and only then pushes
 * track data for containers with order type "YH".
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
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
        /// 查询已出仓的柜子
        /// </summary>
        /// <param name="containerModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<ContainerModel> QueryCompletedContainer(ContainerModel containerModel, UserSession userSession)
        {
            List<ContainerModel> containerModels = new List<ContainerModel>();
            try
            {
                //已对账
                string ReconciliationStatus = "";
                if (!string.IsNullOrWhiteSpace(containerModel.ReconciliationStatus))
                {
                    ReconciliationStatus = containerModel.ReconciliationStatus.Trim();
                    containerModel.ReconciliationStatus = null;
                }
                //订单类型
                string OrderType = "";
                // The local is tested further down: the value "MaYi" turns off the stock, country
                // and company permission filters, and any other value also filters the
                // delivery-only branch by order type.
                if (!string.IsNullOrWhiteSpace(containerModel.OrderType))
                {
                    OrderType = containerModel.OrderType.Trim();
                    containerModel.OrderType = null;
                }

                //柜子条件查询
                string queryField = " 1=1 ";
                //发货信息查询
                string FORDERTYPE = "1=1";
                //查询下发的订单号
                if (!string.IsNullOrWhiteSpace(containerModel.Marks))
                {
                    // Doubling single quotes keeps the inlined value inside its SQL string
                    // literal. The container branch keeps containers linked through
                    // T_SAL_CONTAINER_W to a waybill whose FMARKS or FNUMBER equals the value.
                    queryField += string.Format(" and a.Id in(select FCONTAINERID from T_SAL_CONTAINER_W a inner join T_SAL_WAYBILL b on a.FWAYBILLID =b.FID where (b.FMARKS ='{0}' or b.FNUMBER='{0}')) ", containerModel.Marks.Trim().Replace("'", "''"));
                    // The same match is applied to the delivery-only branch, this time directly on
                    // the T_SAL_Deliver columns.
                    FORDERTYPE += string.Format(" and (sd.FMARKS ='{0}' or sd.FNUMBER='{0}')", containerModel.Marks.Replace("'", "''"));
                    // Cleared so that GetSearchFormate does not add a second, generic condition
                    // for Marks.
                    containerModel.Marks = null;
                }
                // Only the container branch ({0}) gets the generic conditions built from the
                // remaining model fields. The delivery-only branch ({1}) is filtered solely by
                // FORDERTYPE.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(containerModel);
                if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    queryField += " and " + searchFormateModel.QueryField;

                if (!string.IsNullOrWhiteSpace(containerModel.Keywords))
                {
                    containerModel.Keywords = string.Format("%{0}%", containerModel.Keywords.Trim());
                    // The keyword condition is appended to queryField through the ref argument.
                    // The return value is not used.
                    string keyWordsQueryField = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryContainer, ref queryField);
                }

                if (!string.IsNullOrWhiteSpace(containerModel.BegEndDate))
                {
                    // BegEndDate must hold two dates joined by " - ". For example "A - B" gives
                    // strs[0]="A" and strs[1]="B". Without the separator, strs[1] throws
                    // IndexOutOfRangeException.
                    string[] strs = containerModel.BegEndDate.Replace("'", "''").Split(new string[] { " - " }, StringSplitOptions.None);
                    // DATEDIFF(dd,CreateDate,start)<=0 means CreateDate falls on or after the
                    // start day, and DATEDIFF(dd,CreateDate,end)>=0 means it falls on or before
                    // the end day. The range is therefore inclusive and whole-day, and time of day
                    // is ignored.
                    queryField += string.Format(" and DATEDIFF(dd,CreateDate,'{0}')<=0 and DATEDIFF(dd,CreateDate,'{1}')>=0 ", strs[0], strs[1]);
                    FORDERTYPE += string.Format(" and DATEDIFF(dd,sd.CreateDate,'{0}')<=0 and DATEDIFF(dd,sd.CreateDate,'{1}')>=0 ", strs[0], strs[1]);
                }

                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.Stock) && OrderType!="MaYi")
                {
                    // userSession.Stock is inserted as-is into an IN list, so it must already be a
                    // comma-separated list of ids.
                    queryField += string.Format(" and STOCKID in ({0}) ", userSession.Stock);
                }

                //权限到国家 
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry) && OrderType != "MaYi")
                {
                    queryField += string.Format(" and EndPortId in ({0}) ", userSession.AllCountry);
                }
                //权限到公司
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany) && OrderType != "MaYi")
                {
                    queryField += string.Format(" and CompanyId in ({0}) ", userSession.AllCompany);
                }

                // The container-branch conditions test sd, the per-container aggregate joined in
                // the first SELECT. The FORDERTYPE conditions test raw T_SAL_Deliver rows. A
                // status value that matches none of the branches adds no filter at all.
                if (!string.IsNullOrWhiteSpace(ReconciliationStatus))
                {
                    if (ReconciliationStatus == "未同步")
                    {
                        // "未同步" here means the container has no delivery rows that have a waybill,
                        // so the left join leaves sd.FCONTAINERNO null.
                        queryField += string.Format(" and sd.FCONTAINERNO IS NULL ");
                        FORDERTYPE += string.Format(" and sd.FSTATUS='未同步' ");
                    }
                    else if (ReconciliationStatus == "已同步")
                    {
                        // sd.OrderStatus is MAX(FSTATUS) over the container's deliveries, so each
                        // container is judged by a single string-maximum status.
                        queryField += string.Format(" and sd.FCONTAINERNO IS NOT NULL and sd.OrderStatus in ('待入仓','已入仓','已卸载') ");
                        FORDERTYPE += string.Format(" and sd.FSTATUS in ('待入仓','已入仓','已卸载') ");
                    }
                    else if (ReconciliationStatus == "未推送")
                    {
                        queryField += string.Format(" and isnull(IsPush_PS,'0')='0' ");
                        FORDERTYPE += string.Format(" and sd.FSTATUS='未推送' ");
                    }
                    else if (ReconciliationStatus == "已推送")
                    {
                        queryField += string.Format(" and isnull(IsPush_PS,'0')='1' ");
                        FORDERTYPE += string.Format(" and sd.FSTATUS='已推送' ");
                    }
                    else if (ReconciliationStatus == "待入仓")
                    {
                        queryField += string.Format(" and sd.FCONTAINERNO IS NOT NULL and sd.OrderStatus='待入仓' ");
                        FORDERTYPE += string.Format(" and sd.FSTATUS='待入仓' ");
                    }
                    else if (ReconciliationStatus == "已入仓")
                    {
                        queryField += string.Format(" and sd.FCONTAINERNO IS NOT NULL and sd.OrderStatus='已入仓' ");
                        FORDERTYPE += string.Format(" and sd.FSTATUS='已入仓' ");
                    }
                    else if (ReconciliationStatus == "已卸载")
                    {
                        // This branch matches every aggregated status other than the two listed,
                        // not just one specific value.
                        queryField += string.Format(" and sd.FCONTAINERNO IS NOT NULL and sd.OrderStatus not in( '已入仓','待入仓') ");
                        FORDERTYPE += string.Format(" and sd.FSTATUS not in( '已入仓','待入仓') ");
                    }
                }

                if (!string.IsNullOrWhiteSpace(OrderType) && OrderType != "MaYi")
                {
                    // The order-type filter only narrows the delivery-only branch. The container
                    // branch is not filtered by order type.
                    FORDERTYPE += string.Format(" and sd.FORDERTYPE='{0}' ", OrderType.Replace("'", "''"));
                    if (OrderType == "YH" && userSession.LoginCompany =="蓝翼")
                    {
                        queryField += string.Format(" and 1=2 ");
                    }

                }

                // The condition chosen by FormNO is appended through the ref argument after all
                // the other container filters.
                CommonFunctionDALHelper.GetDefaultProcessStatus(containerModel.FormNO, ref queryField);

                if (userSession.LoginCompany == "蓝翼" || userSession.LoginCompany == "银合")
                {
                    // For these two LoginCompany values, view rows are limited to DeliverNumber
                    // 'ANT', except when filtering for "已卸载".
                    if (ReconciliationStatus != "已卸载")
                        queryField += " and DeliverNumber='ANT' ";
                }

                StringBuilder strSql = new StringBuilder();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The first SELECT left-joins each view container to an aggregate of its
                    // deliveries that have a matching waybill (isnull(b.FID,0)>0).
                    // SynchronizedStatus is that aggregate status, or '未同步' when there is none.
                    // The second SELECT takes deliveries whose container number has no
                    // T_SAL_Container row. It groups them by number and order type, so one number
                    // with two order types gives two rows, each with Id 0 and CTN 0. UNION removes
                    // duplicate rows, and ORDER BY sorts the combined result by LoadingDate
                    // descending.
                    strSql.Append(string.Format(@"select Id,ExternalNO,InsideNO,LoadingDate,NewTrack,isnull(IsPush_PS,'0') IsPush_PS,a.Qty as CTN
                        ,CASE  WHEN sd.FCONTAINERNO IS NOT NULL THEN sd.OrderStatus  ELSE '未同步' end as SynchronizedStatus,sd.UnLoadingDate,a.Remarks
                        from V_SAL_NewContainer a
                        left join (select a.FCONTAINERNO,Max(a.FSTATUS) OrderStatus,CONVERT(nvarchar, Max(a.FUNLOADINGDATE),20) UnLoadingDate 
                        from  T_SAL_Deliver a
						left join T_SAL_WAYBILL b on b.FNUMBER=a.FNUMBER where isnull(b.FID,0) >0 group by FCONTAINERNO) sd on sd.FCONTAINERNO=a.InsideNO
						where {0} 
						union 
						SELECT 0 as Id, max(sd.FExternalNO) as ExternalNO, sd.FCONTAINERNO as InsideNO, Max(sd.FCreateDate) as LoadingDate,
                            case when sd.FORDERTYPE = 'YH' then '' else '手动添加柜子' end as NewTrack, '0' as IsPush_PS, 0 as CTN, Max(sd.FSTATUS) as SynchronizedStatus, CONVERT(nvarchar, Max(sd.FUNLOADINGDATE), 20) as UnLoadingDate,max(b.FREMARKS) Remarks
                        from T_SAL_Deliver sd
						left join T_SAL_Container b on b.FInsideNO=sd.FCONTAINERNO where  {1} and isnull(b.FID,0)=0 and sd.FORDERTYPE is not null  
                        group by FCONTAINERNO,sd.FORDERTYPE order by LoadingDate desc
                         ;", queryField, FORDERTYPE));
                    // Logs the final SQL together with the model and the session, so inlined
                    // filter values can be reproduced from the log.
                    logger.Info("sql=" + strSql + "传参" + containerModel.JsonToString() + "操作人" + userSession.JsonToString());
                    // Dapper maps columns to ContainerModel properties by name, and binds any
                    // @-parameters from containerModel.
                    containerModels = conn.Query<ContainerModel>(strSql.ToString(), containerModel).ToList();


                    

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return containerModels;
        }

        /// <summary>
        /// 查询已出仓的柜子
        /// </summary>
        /// <param name="containerModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<ContainerModel> YDQueryCompletedContainer(ContainerModel containerModel, UserSession userSession)
        {
            // Compared with QueryCompletedContainer, this variant has no order-type, date-range,
            // permission or company filters. It also aggregates delivery status differently.
            List<ContainerModel> containerModels = new List<ContainerModel>();
            try
            {
                //已对账
                string ReconciliationStatus = "";
                // Cleared on the model for the same reason as in QueryCompletedContainer:
                // GetSearchFormate must not see it.
                if (!string.IsNullOrWhiteSpace(containerModel.ReconciliationStatus))
                {
                    ReconciliationStatus = containerModel.ReconciliationStatus.Trim();
                    containerModel.ReconciliationStatus = null;
                }

                //柜子条件查询
                string queryField = " 1=1 ";
                //发货信息查询
                string FORDERTYPE = "1=1";
                //查询下发的订单号
                if (!string.IsNullOrWhiteSpace(containerModel.Marks))
                {
                    // Same waybill-mark match as in QueryCompletedContainer. Quotes are doubled
                    // before the value is inlined.
                    queryField += string.Format(" and a.Id in(select FCONTAINERID from T_SAL_CONTAINER_W a inner join T_SAL_WAYBILL b on a.FWAYBILLID =b.FID where (b.FMARKS ='{0}' or b.FNUMBER='{0}')) ", containerModel.Marks.Trim().Replace("'", "''"));
                    FORDERTYPE += string.Format(" and (sd.FMARKS ='{0}' or sd.FNUMBER='{0}')", containerModel.Marks.Replace("'", "''"));
                    containerModel.Marks = null;
                }
                // The generic conditions again apply only to the container branch.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(containerModel);
                if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    queryField += " and " + searchFormateModel.QueryField;

                if (!string.IsNullOrWhiteSpace(containerModel.Keywords))
                {
                    containerModel.Keywords = string.Format("%{0}%", containerModel.Keywords.Trim());
                    string keyWordsQueryField = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryContainer, ref queryField);
                }

                // The sd tested here has only two possible OrderStatus values, '已入仓' and '非已入仓',
                // because of the CASE in the query below.
                if (!string.IsNullOrWhiteSpace(ReconciliationStatus))
                {
                    if (ReconciliationStatus == "未同步")
                    {
                        queryField += string.Format(" and sd.FCONTAINERNO IS NULL ");
                        FORDERTYPE += string.Format(" and sd.FSTATUS='未同步' ");
                    }
                    else if (ReconciliationStatus == "未推送")
                    {
                        queryField += string.Format(" and isnull(IsPush_PS,'0')='0' ");
                        FORDERTYPE += string.Format(" and sd.FSTATUS='未推送' ");
                    }
                    else if (ReconciliationStatus == "已推送")
                    {
                        queryField += string.Format(" and isnull(IsPush_PS,'0')='1' ");
                        FORDERTYPE += string.Format(" and sd.FSTATUS='已推送' ");
                    }
                    else if (ReconciliationStatus == "待入仓" || ReconciliationStatus == "已同步")
                    {
                        // "待入仓" and "已同步" both select containers whose deliveries include none
                        // with status '已入仓'. For the delivery-only branch they both test
                        // FSTATUS='待入仓'.
                        queryField += string.Format(" and sd.FCONTAINERNO IS NOT NULL and sd.OrderStatus='非已入仓' ");
                        FORDERTYPE += string.Format(" and sd.FSTATUS='待入仓' ");
                    }
                    else if (ReconciliationStatus == "已入仓")
                    {
                        queryField += string.Format(" and sd.FCONTAINERNO IS NOT NULL and sd.OrderStatus='已入仓' ");
                        FORDERTYPE += string.Format(" and sd.FSTATUS='已入仓' ");
                    }
                    else if (ReconciliationStatus == "已卸载")
                    {
                        // Against this aggregate, only containers with no deliveries at all are
                        // excluded by the IS NOT NULL test. The NOT IN then only removes '已入仓'.
                        queryField += string.Format(" and sd.FCONTAINERNO IS NOT NULL and sd.OrderStatus not in( '已入仓','待入仓') ");
                        FORDERTYPE += string.Format(" and sd.FSTATUS not in( '已入仓','待入仓') ");
                    }
                }

                // Appends the default process-status condition for FormNO, as in the other query.
                CommonFunctionDALHelper.GetDefaultProcessStatus(containerModel.FormNO, ref queryField);

                StringBuilder strSql = new StringBuilder();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The joined aggregate marks a container '已入仓' as soon as one of its
                    // waybill-linked deliveries has that status, and '非已入仓' otherwise. For
                    // example, statuses {'待入仓','已入仓'} give '已入仓'. The delivery-only branch still
                    // reports Max(FSTATUS).
                    strSql.Append(string.Format(@"select Id,ExternalNO,InsideNO,LoadingDate,NewTrack,isnull(IsPush_PS,'0') IsPush_PS,a.Qty as CTN
                        ,CASE  WHEN sd.FCONTAINERNO IS NOT NULL THEN sd.OrderStatus  ELSE '未同步' end as SynchronizedStatus,sd.UnLoadingDate
                        ,a.Remarks
                        from V_SAL_NewContainer a
                        LEFT JOIN (
                                    SELECT 
                                        a.FCONTAINERNO,
                                        CASE 
                                            WHEN SUM(CASE WHEN a.FSTATUS = '已入仓' THEN 1 ELSE 0 END) > 0 THEN '已入仓'
                                            ELSE '非已入仓'
                                        END AS OrderStatus,
                                        CONVERT(nvarchar, MAX(a.FUNLOADINGDATE), 20) AS UnLoadingDate
                                    FROM T_SAL_Deliver a
                                    LEFT JOIN T_SAL_WAYBILL b ON b.FNUMBER = a.FNUMBER
                                    WHERE ISNULL(b.FID, 0) > 0
                                    GROUP BY a.FCONTAINERNO
                                ) sd ON sd.FCONTAINERNO = a.InsideNO
						where {0} 
						union 
						SELECT 0 as Id, max(sd.FExternalNO) as ExternalNO, sd.FCONTAINERNO as InsideNO, Max(sd.FCreateDate) as LoadingDate,
                            case when sd.FORDERTYPE = 'YH' then '' else '手动添加柜子' end as NewTrack, '0' as IsPush_PS, 0 as CTN, Max(sd.FSTATUS) as SynchronizedStatus, CONVERT(nvarchar, Max(sd.FUNLOADINGDATE), 20) as UnLoadingDate 
                         ,max(b.FREMARKS) Remarks
                        from T_SAL_Deliver sd
						left join T_SAL_Container b on b.FInsideNO=sd.FCONTAINERNO where  {1} and isnull(b.FID,0)=0 and sd.FORDERTYPE is not null  
                        group by FCONTAINERNO,sd.FORDERTYPE order by LoadingDate desc
                         ;", queryField, FORDERTYPE));
                    logger.Info("sql=" + strSql + "传参" + containerModel.JsonToString() + "操作人" + userSession.JsonToString());
                    // userSession is used here only for logging.
                    containerModels = conn.Query<ContainerModel>(strSql.ToString(), containerModel).ToList();



                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return containerModels;
        }

        /// <summary>
        /// 查询已出仓的柜子
        /// </summary>
        /// <param name="DeliverModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static object QueryCompletedContainerStatus(DeliveryOrderModel DeliverModel, UserSession userSession = null)
        {
            // The result is the first result table converted to JSON and back into a plain object,
            // not a typed model.
            object deliveryOrderModel;
            try
            {
                //统计不传状态
                string status = DeliverModel.Status;
                DeliverModel.Status = null;
                //运单条件查询
                string queryField = " 1=1 ";
                //柜子条件
                string containerqueryField = " 1=1 ";
                //发货订单类型
                string OrderType = "";
                // "MaYi" skips the country permission filter and the order-type condition, the
                // same as in QueryCompletedContainer.
                if (!string.IsNullOrWhiteSpace(DeliverModel.OrderType))
                {
                    OrderType = DeliverModel.OrderType.Trim();
                    DeliverModel.OrderType = null;
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(DeliverModel);
                // Conditions built into queryField apply to T_SAL_DELIVER rows (alias sd), not to
                // containers.
                if (DeliverModel.Id != null && DeliverModel.Id > 0)
                {
                    queryField += " and sd.FId=" + DeliverModel.Id;
                }
                if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                    queryField += " and sd.F" + searchFormateModel.QueryField.Replace("and ", "and sd.F");

                if (!string.IsNullOrWhiteSpace(DeliverModel.Keywords))
                {
                    DeliverModel.Keywords = string.Format("%{0}%", DeliverModel.Keywords.Trim());
                    // Unlike the list queries, the wrapped keyword is inlined with quote doubling
                    // and matched against FNUMBER with LIKE.
                    queryField += string.Format(" and sd.FNUMBER like '{0}'", DeliverModel.Keywords.Replace("'", "''"));
                }

                if (!string.IsNullOrWhiteSpace(DeliverModel.BegEndDate))
                {
                    string[] strs = DeliverModel.BegEndDate.Replace("'", "''").Split(new string[] { " - " }, StringSplitOptions.None);
                    // Same inclusive whole-day range as in the list query, but on the storage date
                    // FSTORAGEDATE.
                    queryField += string.Format(" and DATEDIFF(dd,sd.FSTORAGEDATE,'{0}')<=0 and DATEDIFF(dd,sd.FSTORAGEDATE,'{1}')>=0 ", strs[0], strs[1]);
                }

                if (!string.IsNullOrWhiteSpace(status))
                {
                    // A comma list becomes a quoted IN list. For example "X,Y" becomes in
                    // ('X','Y').
                    containerqueryField += string.Format(" and sc.Status in ('{0}') ", status.Replace("'", "''").Replace(",", "','"));
                }

                //权限到国家
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry) && OrderType != "MaYi")
                {
                    containerqueryField += string.Format(" and sc.EndPortId in ({0}) ", userSession.AllCountry);
                }

                if (!string.IsNullOrWhiteSpace(OrderType) && OrderType != "MaYi")
                {
                    queryField += string.Format(" and sd.FORDERTYPE='{0}' ", OrderType.Replace("'", "''"));
                }

                // This method does check userSession for null before reading LoginCompany. The
                // restriction falls on the container side.
                if (userSession != null && (userSession.LoginCompany == "蓝翼" || userSession.LoginCompany == "银合"))
                {
                    containerqueryField += " and sc.DeliverNumber='ANT' ";
                }
                if (queryField.Trim() != "1=1")
                    queryField = string.Format(" EXISTS (select 1 from T_SAL_DELIVER sd where sd.FCONTAINERNO = sc.InsideNO and {0}) ", queryField);

                StringBuilder strSql = new StringBuilder();
                // T counts containers per aggregated status. Containers come from the filtered
                // view plus delivery-only numbers whose deliveries are in one of three statuses.
                // Grouping by sd.FCONTAINERNO puts all containers without deliveries into one null
                // group with status '未同步'. COUNT(sc.Id) also counts the Id 0 rows, because 0 is
                // not null. The outer query sums these per status as "(n)" and adds a '已同步' row
                // covering three statuses. For example, counts 3 and 2 give "(3)", "(2)" and '已同步'
                // "(5)". With no matching rows, SUM is NULL and CONCAT outputs "()".
                strSql.Append(string.Format(@"
WITH T AS
(
    SELECT
        CASE
            WHEN sd.FCONTAINERNO IS NOT NULL THEN OrderStatus
            ELSE '未同步'
        END AS STATUS,
        CASE
            WHEN sd.FCONTAINERNO IS NOT NULL THEN OrderStatus
            ELSE '未同步'
        END AS MENUNAME,
        COUNT(sc.Id) AS Id
    FROM
    (
        SELECT
            Id,
            ExternalNO,
            InsideNO
        FROM V_SAL_NewContainer sc
        WHERE {0}

        UNION

        SELECT
            0 AS Id,
            '' AS ExternalNO,
            a.FCONTAINERNO AS InsideNO
        FROM T_SAL_Deliver a
        LEFT JOIN T_SAL_Container b
            ON b.FInsideNO = a.FCONTAINERNO
        WHERE ISNULL(b.FID,0)=0
          AND a.FSTATUS IN ('待入仓','已入仓','已卸载')
          AND a.FORDERTYPE IS NOT NULL
        GROUP BY a.FCONTAINERNO
    ) sc
    LEFT JOIN
    (
        SELECT
            FCONTAINERNO,
            COUNT(1) AS OrderCount,
            MAX(FStatus) AS OrderStatus,
            MAX(FORDERTYPE) AS FORDERTYPE
        FROM T_SAL_DELIVER
        GROUP BY FCONTAINERNO
    ) sd
        ON sd.FCONTAINERNO = sc.InsideNO
    WHERE {1}
    GROUP BY
        sd.FCONTAINERNO,
        OrderStatus
)

-- 原来的统计
SELECT
    MENUNAME,
    STATUS,
    CONCAT('(', CAST(SUM(Id) AS VARCHAR(10)), ')') AS FCOUNT
FROM T
GROUP BY MENUNAME, STATUS

UNION ALL

-- 新增""已同步""
SELECT
    '已同步' AS MENUNAME,
    '已同步' AS STATUS,
    CONCAT('(', CAST(SUM(Id) AS VARCHAR(10)), ')') AS FCOUNT
FROM T
WHERE STATUS IN ('待入仓','已入仓','已卸载');", containerqueryField, queryField));

                // Runs through SqlHelper instead of Dapper, with all values already inlined. Only
                // the first table is used.
                DataSet ds = SqlHelper.Query(strSql.ToString());
                DataTable dt = ds.Tables[0];
                deliveryOrderModel = Transformation.ToObject<object>(Transformation.ToJson1(dt));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return deliveryOrderModel;
        }
        /// <summary>
        /// 柜子入仓，已备货状态的柜子入仓
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="insideNOCollectionModel"></param>
        /// <returns></returns>
        public static bool CabinetStorage(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            bool isSuccess = false;
            IDbTransaction trans = null;
            List<NewContainerModel> newContainerModels = new List<NewContainerModel>();
            try
            {
                // At least one container number is required. Joining with "','" fits the IN
                // ('{0}') pattern: ["A","B"] becomes "A','B", which gives in ('A','B'). A null
                // entry becomes an empty string.
                string insideNONos = "";
                if (insideNOCollectionModel != null && insideNOCollectionModel.InsideNOCollection != null && insideNOCollectionModel.InsideNOCollection.Count > 0)
                {
                    insideNONos = string.Join("','", insideNOCollectionModel.InsideNOCollection.Select(x => x?.Replace("'", "''")).ToArray());
                }
                else
                {
                    throw new Exception(string.Format("传入的参数不对，请选择柜子! "));
                }
                if (string.IsNullOrWhiteSpace(insideNOCollectionModel.time))
                {
                    // Without a supplied time, the current local time is used, formatted with the
                    // current culture. The same value becomes the storage date and the track time.
                    insideNOCollectionModel.time = DateTime.Now.ToString();
                }
                List<string> wlInsideNOs = new List<string>();
                List<Int64> containerIds = new List<Int64>();
                List<Int64> deliverIds = new List<Int64>();
                // The select, the delivery update, the track inserts and the operation log all
                // share this connection and transaction. If an exception leaves before Commit,
                // disposing the connection rolls the work back.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();
                    //把待入仓的运单挂在柜子号号状态改为已入仓
                    string strSql = string.Format(@"select sd.FCONTAINERNO InsideNO,sc.FId Id,sd.FID DeliverId,sd.FORDERTYPE OrderType
                        from  T_SAL_Deliver sd left join T_SAL_Container sc on sd.FCONTAINERNO=sc.FInsideNO
                        where sd.FCONTAINERNO in ('{0}') and sd.FSTATUS='{1}';", insideNONos, DeliveryStatus.Prediction);
                    newContainerModels = conn.Query<NewContainerModel>(strSql, null, trans).ToList();

                        //更新派送订单出库时间为系统上点击入仓时间
                        if (newContainerModels != null && newContainerModels.Count > 0)
                    {
                        // Each row contributes, without duplicates, its container Id, its delivery
                        // Id, and for order type "YH" its container number. That number has the
                        // first "YH" replaced with an empty string through
                        // BaseDataDALHelper.ReplaceFirstOccurrence before it is collected for the
                        // later push.
                        foreach (NewContainerModel item in newContainerModels)
                        {
                            if (item.Id != null && item.Id > 0)
                            {
                                Int64 id = Convert.ToInt32(item.Id);
                                if (!containerIds.Contains(id))
                                {
                                    containerIds.Add(id);
                                }
                            }
                            //只有云提的大货柜子才推入仓
                            if (!string.IsNullOrWhiteSpace(item.OrderType) && item.OrderType == "YH" && !string.IsNullOrWhiteSpace(item.InsideNO))
                            {
                                string wlInsideNO = BaseDataDALHelper.ReplaceFirstOccurrence(item.InsideNO, "YH", "");
                                if (!wlInsideNOs.Contains(wlInsideNO))
                                {
                                    wlInsideNOs.Add(wlInsideNO);
                                }
                            }
                            if (item.DeliverId != null && item.DeliverId > 0)
                            {
                                Int64 id = Convert.ToInt32(item.DeliverId);
                                if (!deliverIds.Contains(id))
                                {
                                    deliverIds.Add(id);
                                }
                            }
                        }
                    }
                    else if (newContainerModels == null || newContainerModels.Count <= 0)
                    {
                        // No delivery in Prediction status on any given container aborts the whole
                        // operation before any update runs.
                        throw new Exception(string.Format("传入的柜子未找到"));
                    }

                     // Moves exactly the collected deliveries to DeliveryStatus.Warehouse, with
                     // the chosen time as FStorageDate.
                     strSql = string.Format(@"update T_SAL_Deliver set FStorageDate='{0}',FStatus='{1}'
                                                                where FID in ({2});", insideNOCollectionModel.time.Replace("'", "''"), DeliveryStatus.Warehouse, string.Join(",", deliverIds.ToArray()));
                    int isUpdate = conn.QueryFirstOrDefault<int>(strSql, null, trans);

                    //柜子增加物流轨迹
                    Model.SupportInfoModel supportInfo = CommonCache.GetSupportInfoBySupportInfoNumber("ZJPSC");
                    string strContainerTrack = "";
                    if (containerIds != null && containerIds.Count > 0)
                    {
                        foreach (Int64 containerId in containerIds)
                        {
                            if (supportInfo != null && supportInfo.Id != null && supportInfo.Id > 0)
                            {
                                strContainerTrack += string.Format(@"insert T_SAL_CONTAINER_T(FCONTAINERID,FTRACKID,FCREATERID,FCREATEDATE)
                                     values({0} ,{1},{2},'{3}');", containerId, supportInfo.Id, userSession.UserId, insideNOCollectionModel.time.Replace("'", "''"));
                            }
                        }
                        string strcontainerIds = string.Join(",", containerIds.ToArray());
                        // Sets each container's FNEWTRACK to the support name of its newest track
                        // row plus ',' plus that row's date in style 23 (yyyy-mm-dd). This picks
                        // up the rows inserted just above because the statement runs in the same
                        // transaction.
                        strContainerTrack += string.Format(@"update t1 set t1.FNEWTRACK = t2.track from T_SAL_CONTAINER t1
                                    inner join (
                                    select a.FCONTAINERID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 23) as track from T_SAL_CONTAINER_T a inner join
                                    (
                                    select FCONTAINERID,max(FCREATEDATE) as FCREATEDATE from T_SAL_CONTAINER_T group by FCONTAINERID
                                    )  as b on a.FCONTAINERID = b.FCONTAINERID and a.FCREATEDATE = b.FCREATEDATE
                                    inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                    where a.FCREATEDATE is not null
                                    ) as t2 on t1.FID = t2.FCONTAINERID where t1.FID in ({0});", strcontainerIds);
                    }
                    if (!string.IsNullOrWhiteSpace(strContainerTrack))
                        conn.Execute(strContainerTrack, null, trans);

                    List<OperationLogModel> listOperationLog = new List<OperationLogModel>();
                    // One log entry covers the whole call. BillId is the container Id of the first
                    // selected row, which can be null for a delivery-only container, and Contents
                    // lists every requested number.
                    listOperationLog.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = newContainerModels[0].Id,
                        TableName = "T_SAL_Deliver",
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "柜子入派送仓",
                        Contents = string.Format("柜子{0}入派送仓成功", string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray())),
                        JsonData = "",
                        Remarks = ""
                    });
                    CommonDALHelper.WriteOperateLog(listOperationLog, conn, trans);
                    logger.Info("柜子入仓数据成功,参数：" + insideNOCollectionModel.JsonToString() + "查询到的运单" + newContainerModels.JsonToString());
                    // isSuccess becomes true only after the commit. A failure before this point
                    // leaves nothing written.
                    trans.Commit();
                    isSuccess = true;
                }
                //未提前入仓单独推送(末端派送费物流轨迹)  仅仅是大会自己的柜子(不是调度才推)
                if (wlInsideNOs != null && wlInsideNOs.Count > 0)
                {
                    // Only the stripped "YH" container numbers are pushed, with type "ZJPSC" and
                    // the same time and token.
                    InsideNOCollectionModel inm = new InsideNOCollectionModel()
                    {
                        InsideNOCollection = wlInsideNOs,
                        type = "ZJPSC",
                        time = insideNOCollectionModel.time,
                        Token = insideNOCollectionModel.Token
                    };
                    PushInsideNOAddContainerTrack(inm, userSession);
                }
            }
            catch(Exception ex)
            {
                // Logs the input and any deliveries found before the failure, then rethrows to the
                // caller.
                logger.Info("柜子入仓失败,参数："+ insideNOCollectionModel.JsonToString() + "查询到的柜子" + newContainerModels.JsonToString()+"错误："+ex.Message);
                throw ex;
            }
            return isSuccess;
        }

    }
}
