/*
 * Builds and runs delivery-order queries against SQL Server, and changes the address-visibility
 * flag on delivery orders. QueryDeliveryOrder takes several filter fields off the incoming model
 * and turns them into hand-built SQL conditions. It then passes the rest of the model to Dapper as
 * the parameter object for a wide joined select. QueryDeliveryOrderStatus counts orders per status
 * with a similar condition builder and returns the grouped rows as an object built from JSON.
 * SaveDeliveryOrderIsShowAddress checks and updates orders, container-waybill rows and operation
 * logs inside one transaction. Both query methods change the model they are given, by nulling or
 * rewriting fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using Dapper;
using Newtonsoft.Json;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using log4net;

namespace MIROVIA.Services.LY.DAL
{
    public partial class DeliveryOrderDALHelper
    {
        /// <summary>
        /// 查询派送单
        /// </summary>
        /// <param name="DeliveryOrderModel"></param>
        /// <returns></returns> 
        public static List<V_DeliveryOrderModel> QueryDeliveryOrder(DeliveryOrderModel DeliveryOrderModel, UserSession userSession = null)
        {
            // Starts as an empty list, so a query that matches nothing returns an empty list
            // rather than null.
            var JsonData = new List<V_DeliveryOrderModel>();
            try
            {
                // Status, QueryType, Number, ShipToPostCode and SalerId are copied out and nulled
                // on the model before it reaches GetSearchFormate and Dapper, so those calls see
                // them as unset. Each one is turned into its own SQL fragment further down.
                string Status = "";
                if (!string.IsNullOrWhiteSpace(DeliveryOrderModel.Status))
                {
                    // Single quotes are doubled because Status is later placed straight into the
                    // SQL text inside quoted literals.
                    Status = DeliveryOrderModel.Status.Replace("'", "''");
                    DeliveryOrderModel.Status = null;
                }
                string QueryType = "";
                if (!string.IsNullOrWhiteSpace(DeliveryOrderModel.QueryType))
                {
                    // QueryType only chooses how the postcode filter is matched and is never
                    // placed into SQL, so it is not escaped.
                    QueryType = DeliveryOrderModel.QueryType;
                    DeliveryOrderModel.QueryType = null;
                }
                string Number = "";
                if (!string.IsNullOrWhiteSpace(DeliveryOrderModel.Number))
                {
                    // Number may hold several order numbers, one per line; the newlines are later
                    // turned into an IN list.
                    Number = DeliveryOrderModel.Number.Replace("'", "''");
                    DeliveryOrderModel.Number = null;
                }
                string ShipToPostCode = "";
                if (!string.IsNullOrWhiteSpace(DeliveryOrderModel.ShipToPostCode))
                {
                    // Newlines and full-width commas both count as separators. Example:
                    // "A1\nB2，C3" becomes "A1,B2，C3", then "A1,B2,C3", then "A1','B2','C3", which
                    // forms a three-item list when wrapped in ('...').
                    ShipToPostCode = DeliveryOrderModel.ShipToPostCode.Replace("'", "''").Replace("\n", ",");
                    ShipToPostCode = ShipToPostCode.Replace("，", ",");
                    ShipToPostCode = ShipToPostCode.Replace(",", "','");
                    DeliveryOrderModel.ShipToPostCode = null;
                }

                long? SalerId = null;
                // SalerId is nullable; a null compared with 0 is false, so only a positive id is
                // taken as a filter.
                if (DeliveryOrderModel.SalerId > 0)
                {
                    SalerId = DeliveryOrderModel.SalerId;
                    DeliveryOrderModel.SalerId = null;
                }
                 

                // The condition starts with 1=1 so that every later filter can be added the same
                // way, as " and ...".
                string queryCondition = " 1=1 ";
                // GetSearchFormate runs after the special fields were nulled, so its QueryField
                // reflects only the model properties that remain.
                SearchFormateModel searchEntity = CommonFunctionHelper.GetSearchFormate<DeliveryOrderModel>(DeliveryOrderModel);
                if (DeliveryOrderModel.Id > 0)
                    queryCondition += " and sd.FId=" + DeliveryOrderModel.Id;

                if (!string.IsNullOrWhiteSpace(searchEntity.QueryField))
                    queryCondition += " and sd.F" + searchEntity.QueryField.Replace("and ", "and sd.F"); ;

                if (!string.IsNullOrWhiteSpace(DeliveryOrderModel.Keywords))
                {
                    // Keywords is rewritten in place to "%value%" because the model itself is the
                    // Dapper parameter object, and @Keywords binds to it in both LIKE clauses.
                    DeliveryOrderModel.Keywords = string.Format("%{0}%", DeliveryOrderModel.Keywords.Trim());
                    queryCondition += " and (sd.FNUMBER like @Keywords or sd.FMARKS like @Keywords) ";
                }

                if (!string.IsNullOrWhiteSpace(DeliveryOrderModel.BegEndDate))
                {
                    // BegEndDate must hold a start and an end separated by " - ". Without that
                    // separator, strDateArry has one element and reading index 1 throws.
                    string[] strDateArry = DeliveryOrderModel.BegEndDate.Replace("'", "''").Split(new string[] { " - " }, StringSplitOptions.None);
                    // DATEDIFF(dd, storage, start)<=0 keeps storage days on or after the start.
                    // DATEDIFF(dd, storage, end)>=0 keeps those on or before the end. Both ends
                    // are inclusive, counted by day.
                    queryCondition += string.Format(" and DATEDIFF(dd,sd.FSTORAGEDATE,'{0}')<=0 and DATEDIFF(dd,sd.FSTORAGEDATE,'{1}')>=0 ", strDateArry[0], strDateArry[1]);
                }
                if (!string.IsNullOrWhiteSpace(Status))
                {
                    // The named statuses map to combined conditions rather than equality on
                    // FSTATUS. Any other value is taken as one literal FSTATUS, or as a
                    // comma-separated list of them.
                    if (Status == "待派送")
                    {
                        // Address shown on either the container-waybill row or the order itself,
                        // not self-pickup, and not yet in the signed status.
                        queryCondition += string.Format(" and (isnull(scw.FIsShowAddress,'0') ='1' or  isnull(sd.FIsShowAddress,'0') ='1')and isnull(sd.FISSELFPICKUP,'0') ='0' and sd.FSTATUS!='已签收'");
                    }
                    else if (Status == "可派送")
                    {
                        // Both address flags off, not self-pickup, and status equal to
                        // DeliveryStatus.Uninstalled.
                        queryCondition += string.Format(" and (isnull(scw.FIsShowAddress,'0') ='0' and isnull(sd.FIsShowAddress,'0') ='0') and isnull(sd.FISSELFPICKUP,'0') ='0' and sd.FSTATUS='{0}' ", DeliveryStatus.Uninstalled);
                    }
                    else if (Status == "自提派送")
                    {
                        // No joined delivery-line row and a pickup site is set.
                        queryCondition += string.Format(" and isnull(sdl.FID,0)=0  and isnull(sd.FPICKUPSITEID,0) >'0' ");
                    }
                    else if (Status == "待自提")
                        queryCondition += string.Format(" and isnull(sd.FISSELFPICKUP,'0') ='1'  and isnull(sd.FPLATENO,'') ='' and sd.FSTATUS='{0}' ", DeliveryStatus.Uninstalled);
                    else if (Status == "已自提")
                        queryCondition += string.Format(" and isnull(sd.FISSELFPICKUP,'0') ='1' and sd.FSTATUS='已自提'");
                    else if (Status == "异常件")
                        queryCondition += string.Format("and sd.FUNLOADQTY < sd.FQTY  and sd.FUNLOADQTY IS NOT NULL");
                    else if (Status.Contains(","))
                        queryCondition += string.Format("  and sd.FSTATUS in ('{0}') ", Status.Replace(",", "','"));
                    else if (!Status.Contains(","))
                        queryCondition += string.Format("  and sd.FSTATUS='{0}' ", Status);

                    // Every status except the literal "问题件" also drops orders whose joined problem
                    // record is in progress. Orders with no problem row pass, because isnull turns
                    // the missing value into ''.
                    if(Status!="问题件")
                    {
                        queryCondition += string.Format(" and isnull(bp.FPROCESSINGPROGRESS,'') <> '处理中' ", Status);
                    }
                }
                if (!string.IsNullOrWhiteSpace(ShipToPostCode))
                {
                    // QueryType chooses how ShipToPostCode is matched; an empty or unknown
                    // QueryType falls back to exact IN matching.
                    switch (QueryType)
                    { 
                        case "邮编精确查询":
                            queryCondition += string.Format(" and sd.FshipToPostCode in ('{0}') ", ShipToPostCode);
                            break;
                        case "邮编模糊查询":
                            // With a single value, for example 123, this matches any postcode that
                            // contains 123 anywhere.
                            queryCondition += string.Format(" and sd.FshipToPostCode like '%{0}%'", ShipToPostCode);
                            break;
                        case "邮编区域查询":
                            // The range input must be written "A-B", and otherwise the method
                            // throws. The comparison uses string order, so "100-200" also includes
                            // "1500", since '1500' >= '100' and '1500' <= '200' as text.
                            if (ShipToPostCode.Contains("-"))
                            {
                                // Only the first two pieces of the split are used; any further
                                // hyphenated parts are ignored.
                                var list = ShipToPostCode.Split('-').ToList();
                                queryCondition += string.Format(" and sd.FshipToPostCode >= '{0}' and  sd.FshipToPostCode <= '{1}'", list[0],list[1]);
                            }
                            else
                                throw new Exception("邮编区域查询：请A邮编-B邮编");
                            break;
                        default:
                            queryCondition += string.Format(" and sd.FshipToPostCode in ('{0}') ", ShipToPostCode);
                            break;

                    }
                    
                }
                if (!string.IsNullOrWhiteSpace(Number))
                {
                    // Example: Number "A\nB" becomes "A','B", which gives FNUMBER in ('A','B').
                    queryCondition += string.Format(" and sd.FNUMBER in ('{0}') ", Number.Replace("\n", "','"));
                }
                if (SalerId > 0)
                {
                    // SalerId is a number, so it is inserted directly inside the quotes.
                    queryCondition += string.Format(" and sw.FSALERID in ('{0}') ", SalerId);
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                   
                    // Default order: orders without an urgent level count as 99 and so come last;
                    // within a level, the highest id comes first.
                    string orderStr = "order by isnull(sd.FUrgentLevel,99),sd.FId desc";
                    if (userSession != null && (userSession.LoginCompany == "ENT" || userSession.LoginCompany == "鑫宏")
                         && Status == "可派送")
                    {
                        // For two LoginCompany values viewing the "可派送" status, orders with a
                        // blank postcode go last. The rest sort numerically by postcode; values
                        // TRY_CAST cannot convert become NULL, which SQL Server sorts first in
                        // ascending order. Ties are broken by the first character of the marks.
                        orderStr = @"ORDER BY 
                                        CASE WHEN sd.FShipToPostCode IS NULL 
                                                  OR LTRIM(RTRIM(sd.FShipToPostCode)) = '' 
                                                  THEN 1 ELSE 0 END ASC,
                                        TRY_CAST(sd.FShipToPostCode AS INT) ASC,
                                        LEFT(sd.FMARKS, 1) ASC";
                    }

                    string queryStr = "";
                    string joinStr = "";
                    // The ConnectString app setting is read separately from GetDBConnectionValue.
                    // When it contains a certain marker, scan columns and a staff join for the
                    // scan operator are added through placeholders {2} and {3}. If the setting is
                    // absent, connStr is null and Contains throws.
                    var connStr = System.Configuration.ConfigurationManager.AppSettings["ConnectString"];
                    if (connStr.Contains("PELVOLIN"))
                    {
                        queryStr = ",sd.FISSCAN IsScan,scan.FNAME as ScanName,Convert(nvarchar,sd.FSCANDATA,20) as ScanData";
                        joinStr = "left join T_BD_STAFF scan on sd.FSCANUSERID=scan.FId --扫描操作人";
                    }

                    // Placeholders: {0} is the where condition, {1} the order clause, {2} the
                    // extra select columns and {3} the extra join. Several columns fall back from
                    // the order to the waybill or container-waybill row through isnull.
                    // IsShowAddress is 1 when either flag is set, matching the status filters
                    // above.
                    string strSql = string.Format(@"select sd.FID Id,sd.FSTATUS Status,sd.FNUMBER Number,isnull(sd.FVOLUME, scw.FDELIVERVOLUME) DeliverVolume
                                            ,case when  isnull(scw.FIsShowAddress,'0') ='0' and  isnull(sd.FISSHOWADDRESS,0)='0' then 0 else 1 end as IsShowAddress
                                            ,isnull(sd.FMARKS, sw.FMARKS) Marks,isnull(sd.FQTY,scw.FQTY) as QTY,isnull(sd.FWeight,scw.FWeight) Weight 
                                            --,sd.FLENGTH Length,sd.FWIDTH Width,sd.FHEIGHT Height,isnull(sd.FVolume,0) Volume
                                            --,ForbidStatus,ForbidderName,Forbiddate
                                            ,mbs.FNAME ModiferName,Convert(nvarchar,sd.FModifyDate,20) ModifyDate,cbs.FNAME CreaterName,Convert(nvarchar,sd.FCREATEDATE,20) CreateDate
                                            ,sd.FShipToCountry ShipToCountry,cbsi.FNAME ShipToCountryName ,sd.FSHIPTOSTATE ShipToState,sd.FSHIPTOCITY ShipToCity,sd.FSHIPTOADDR ShipToADDR
                                            ,sd.FSHIPTOCONTACT ShipToContact,sd.FSHIPTOTEL ShipToTel,sd.FShipToPostCode ShipToPostCode,sd.FREMARKS Remarks
                                            ,Convert(nvarchar,sd.FSTORAGEDATE,20) StorageDate,Convert(nvarchar,sd.FTRANSFERDELIVERYDATE,20) TransferDeliveryDate {2}
                                           
											--,bsd.FNAME StartDeliveryName,Convert(nvarchar,sd.FSTARTDELIVERYDATE,20) StartDeliveryDate 
                                           -- ,bsa.FNAME AbnormalName,Convert(nvarchar,sd.FAbnormalDATE,20) AbnormalDate,bsq.FNAME SignForName
                                            --,psbs.FNAME DeliveryMethodName ,FDeliveryMethodId DeliveryMethodId,FPARTITIONAREA PartitionArea,sd.FISDEDUCTION IsDeduction
                                            ,sd.FCONTAINERNO as ContainerNo,isnull(sd.FUrgentLevel,99) UrgentLevel,isnull(sd.FISSELFPICKUP,0) IsSelfPickup
                                            ,sd.FPLATENO PlateNo,sd.FIDCARD IdCard,Convert(nvarchar,sd.FPICKUPTIME,20) PickUpTime,sd.FPickuptel PickUpTel,Convert(nvarchar,sd.FSignForDATE,20) SignForDate
                                            ,bp.FID ProblemId,bp.FPROCESSINGPROGRESS ProcessingProgress,bp.FPROBLEMDESCRIPTION ProblemDescription
                                            ,isnull(sw.FID,0) WaybillId,Convert(nvarchar,sd.FUnloadingDate,20) UnloadingDate
                                            ,sd.FEXPRESSNO ExpressNo,sd.FPICKUPSITEID PickUpSiteId, ztzd.FNUMBER PickUpSiteName,ztzd.FNAME PickUpSiteAddress
                                            ,sd.FEXPRESSCOMPANYID ExpressCompanyId,kdgs.FNAME ExpressCompanyName
                                            ,sd.FDELIVERYDATEINFO DeliveryDateInfo,sd.FUpdateRemarks UpdateRemarks,sd.FPickupAddressId as PickupAddressId
                                            ,(select  top 1 Remarks from  V_BD_ShippingMarks marksAddress where sd.FMARKS=marksAddress.Number) MarksRemarks
                                            ,sd.FSCANQTY as ScanQTY,sd.FPickUpScanQty as PickUpScanQty
                                            from T_SAL_DELIVER sd
                                            left join T_BD_STAFF cbs on sd.FCREATERID=cbs.FId --创建人
                                            left join T_BD_STAFF mbs on sd.FMODIFIERID=mbs.FId --修改人
                                            left join T_BD_SUPPORTINFO cbsi on sd.FShipToCountry=cbsi.FID --收件人国家
											left join T_SAL_WAYBILL sw on sw.FNUMBER=sd.FNUMBER
                                            left join T_SAL_WAYBILL_FEE fee on fee.FWAYBILLID=sw.FID
											left join T_SAL_CONTAINER sc on sc.FINSIDENO=sd.FCONTAINERNO
											left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FID and scw.FCONTAINERID=sc.FID
                                            left join T_BD_PROBLEMWAYBILL bp on bp.FDELIVERID=sd.FID
                                            left join T_BD_SUPPORTINFO ztzd on sd.FPICKUPSITEID=ztzd.FID --自提站点
                                            left join T_BD_SUPPORTINFO kdgs on sd.FEXPRESSCOMPANYID=kdgs.FID --快递公司
                                            left join T_SAL_DELIVER_LINE sdl on sdl.FWAYBILLID=sd.FID
                                            {3}
                                            --left join T_BD_STAFF bsa on sd.FABNORMALID=bsa.FId --异常操作人
                                            -- left join T_BD_STAFF bsd on sd.FSTARTDELIVERYID=bsd.FId --开始派送
                                            --left join T_BD_STAFF bsq on sd.FSIGNFORID=bsq.FId --签收
                                            --left join T_BD_SUPPORTINFO psbs on sd.FDeliveryMethodId=psbs.FID --派送方式
                                                                where  {0}  {1}  ;", queryCondition, orderStr, queryStr, joinStr);

                    // The model is the parameter object, so @Keywords and any parameters written
                    // into QueryField bind to its current property values.
                    JsonData = conn.Query<V_DeliveryOrderModel>(strSql, DeliveryOrderModel).ToList();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the range-format exception, is passed on to the caller.
                throw ex;
            }
            return JsonData;
        }

        /// <summary>
        /// 查询派送单--小卡片
        /// </summary>
        /// <param name="DeliveryOrderModel"></param>
        public static object QueryDeliveryOrderStatus(DeliveryOrderModel DeliveryOrderModel, UserSession userSession = null)
        {
            object JsonData ;
            try
            {
                string Status = "";
                 

                string queryCondition = " 1=1 ";
                // Unlike QueryDeliveryOrder, nothing is cleared from the model here, so every
                // filled property can feed QueryField.
                SearchFormateModel searchEntity = CommonFunctionHelper.GetSearchFormate<DeliveryOrderModel>(DeliveryOrderModel);
                if (DeliveryOrderModel.Id > 0)
                    queryCondition += " and sd.FId=" + DeliveryOrderModel.Id; 
                if (!string.IsNullOrWhiteSpace(searchEntity.QueryField))
                    queryCondition += " and sd.F" + searchEntity.QueryField.Replace("and ", "and sd.F"); ;
                if (!string.IsNullOrWhiteSpace(DeliveryOrderModel.Keywords))
                {
                    // Here the keyword is escaped and inlined into the SQL rather than bound, and
                    // only FNUMBER is searched.
                    DeliveryOrderModel.Keywords = string.Format("%{0}%", DeliveryOrderModel.Keywords.Trim());
                    queryCondition += string.Format(" and sd.FNUMBER like '{0}'", DeliveryOrderModel.Keywords.Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(DeliveryOrderModel.BegEndDate))
                {
                    string[] strDateArry = DeliveryOrderModel.BegEndDate.Replace("'", "''").Split(new string[] { " - " }, StringSplitOptions.None);
                    queryCondition += string.Format(" and DATEDIFF(dd,sd.FSTORAGEDATE,'{0}')<=0 and DATEDIFF(dd,sd.FSTORAGEDATE,'{1}')>=0 ", strDateArry[0], strDateArry[1]);
                }
                if (!string.IsNullOrWhiteSpace(Status))
                {
                    queryCondition += string.Format(" and sd.FStatus in ('{0}') ", Status.Replace(",", "','"));
                }

                if(userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    // AllCountry is inserted raw inside IN (...), so it must already be a SQL list
                    // of country ids such as 1,2,3. It limits the counts to the user's countries.
                    queryCondition += string.Format(" and sd.FSHIPTOCOUNTRY in ({0}) ", userSession.AllCountry);
                }
                // Returns one row per FSTATUS. STATUS and MENUNAME both carry the status, and
                // FCOUNT is the count in parentheses; for example, 12 orders give "(12)".
                string strSql = string.Format(@"select FStatus as STATUS,FStatus as MENUNAME , CONCAT('(',CAST(COUNT(1) AS VARCHAR(10)),')') AS FCOUNT
                              from T_SAL_Deliver sd where  {0} group by  sd.FStatus ;", queryCondition);

                // Runs through SqlHelper rather than Dapper; the first table holds the grouped
                // rows.
                DataSet ds = SqlHelper.Query(strSql);
                DataTable dt = ds.Tables[0];
                // The DataTable goes to JSON and back to an object, so the caller receives a
                // generic object rather than a typed list.
                string json = Transformation.ToJson1(dt); //将Datable转换成Json

                JsonData = Transformation.ToObject<Object>(json);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return JsonData;
        }

        /// <summary>
        /// Sets FISSHOWADDRESS for orders chosen by Number or by comma-separated Ids, inside one
        /// transaction. It first loads the orders and refuses unless every one is in the
        /// Uninstalled status. It then updates the matching container-waybill rows and the orders,
        /// adds hold remarks for one LoginCompany value, writes one operation log per order, and
        /// commits. It returns true, or throws on any failure.
        /// </summary>
        public static bool SaveDeliveryOrderIsShowAddress(UserSession userSession, BatchDeliveryOrder batchDeliveryOrder)
        {
            bool IsTrue = false;
            List<DeliveryOrderModel> OldDeliveryOrderList = new List<DeliveryOrderModel>();
            SupportTrackModel SupportTrackModel = new SupportTrackModel();
            IDbTransaction transaction = null;
            try
            {
                // At least one of Number or Ids is required.
                if (string.IsNullOrWhiteSpace(batchDeliveryOrder.Number) && string.IsNullOrWhiteSpace(batchDeliveryOrder.Ids))
                {
                    throw new Exception("请输入运单号");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    string conditionStr = "";
                    List<string> IdList = null;
                    if (!string.IsNullOrWhiteSpace(batchDeliveryOrder.Number))
                    {
                        conditionStr = " sd.FNumber=@Number;";
                    }
                    // When both are given, Ids wins because conditionStr is overwritten; Number is
                    // still passed as a parameter but does not appear in the SQL.
                    if (!string.IsNullOrWhiteSpace(batchDeliveryOrder.Ids))
                    {
                        // Ids are split on commas and trimmed; Dapper expands "in @IdList" into
                        // one parameter per element.
                        IdList = batchDeliveryOrder.Ids.Split(',').Select(s => s.Trim()).ToList();
                        // The same condition, ending in ";", is used both for loading the orders
                        // and for the final update, so both touch the same set of orders.
                        conditionStr = " sd.FID in @IdList;";
                    }

                    string strSql = string.Format(@"select sd.FID as Id,sw.FID WaybillId,sc.FID ContainerId,sd.FSTATUS as Status,sd.FNUMBER Number,scw.FISSHOWADDRESS IsShowAddress from T_SAL_Deliver sd
                                            left join T_SAL_WAYBILL sw on sw.FNUMBER=sd.FNUMBER
											left join T_SAL_CONTAINER sc on sc.FINSIDENO=sd.FCONTAINERNO
											left join T_SAL_CONTAINER_W scw on scw.FWAYBILLID=sw.FID and scw.FCONTAINERID=sc.FID
                        where  {0} ;", conditionStr);
                    // Loads the current state inside the transaction. WaybillId and ContainerId
                    // come from the joins and are needed for the link-row updates; the loaded list
                    // also drives the logs.
                    OldDeliveryOrderList = conn.Query<DeliveryOrderModel>(strSql, new { Number = batchDeliveryOrder.Number, IdList }, transaction).ToList();

                    if (OldDeliveryOrderList == null || !(OldDeliveryOrderList.Count > 0))
                    {
                        throw new Exception(string.Format("有运单未找到，不可操作"));
                    }

                    if (OldDeliveryOrderList != null && OldDeliveryOrderList.Count > 0)
                    {
                        List<string> InfoWaybillUninstalled = new List<string>();
                        foreach (var s in OldDeliveryOrderList)
                        {
                            // Any order with an empty status or a status other than Uninstalled
                            // adds its number to the list, and the whole operation stops before
                            // any update.
                            if (string.IsNullOrWhiteSpace(s.Status) || s.Status != DeliveryStatus.Uninstalled)
                                InfoWaybillUninstalled.Add(s.Number);
                        }

                        if (InfoWaybillUninstalled != null && InfoWaybillUninstalled.Count > 0)
                        {
                            throw new Exception(string.Format("派送单{0}未卸载，不可转可派送", string.Join(",", InfoWaybillUninstalled.ToArray())));
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format("运单{0}未找到", batchDeliveryOrder.Number));
                    }

                    // Builds one batch of UPDATE statements, one for each order that has both a
                    // container and a waybill. The ids are numbers written into the text, while
                    // the flag is bound once as @IsShowAddress.
                    string conditionSql = "";
                    // 批量更新 T_SAL_CONTAINER_W 表数据，使用 ContainerId 和 WaybillId 作为条件
                    foreach (var item in OldDeliveryOrderList)
                    {
                        if (item.ContainerId > 0 && item.WaybillId > 0)
                        {
                            conditionSql += $@"update T_SAL_CONTAINER_W set FISSHOWADDRESS=@IsShowAddress
                                             where FCONTAINERID={item.ContainerId} and FWAYBILLID={item.WaybillId};
                                        ";
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(conditionSql))
                    {
                        conn.Execute(conditionSql, new
                        {
                            ModifierId = userSession.UserId,
                            IsShowAddress = batchDeliveryOrder.IsShowAddress,
                        },
                        transaction);
                    }

                    var updateStr = "";
                    // Setting the flag back to "0" also stamps FTRANSFERDELIVERYDATE with the
                    // current time.
                    if(batchDeliveryOrder.IsShowAddress == "0")
                    {
                        updateStr = ",FTRANSFERDELIVERYDATE=getdate() ";
                    }

                    // {0} is the same Number or IdList condition used to load the orders; {1} is
                    // the optional transfer-date assignment.
                    var sql = string.Format(@"update sd set sd.FISSHOWADDRESS=@IsShowAddress,sd.FModifierId=@ModifierId,sd.FMODIFYDATE=getdate(){1} from T_SAL_Deliver sd where  {0}", conditionStr, updateStr);
                    int ReCount = conn.Execute(sql, new
                    {
                        IsShowAddress = batchDeliveryOrder.IsShowAddress,
                        ModifierId = userSession.UserId,
                        Number = batchDeliveryOrder.Number,
                        IdList,
                    }, transaction);


                    // Remarks and logs are written only when the order update touched at least one
                    // row.
                    if (ReCount > 0)
                    {
                        List<OperationLogModel> operationLogs = new List<OperationLogModel>();
                        foreach (var Item in OldDeliveryOrderList)
                        {
                            //扣件
                            if(userSession != null && userSession.LoginCompany=="ENT")
                            {
                                //派送备注
                                if(batchDeliveryOrder.IsShowAddress == "1")
                                {
                                    // For that LoginCompany with flag "1", a timestamped hold note
                                    // is appended to each order's FUpdateRemarks. ISNULL lets the
                                    // append work when there are no remarks yet.
                                    var remarks = string.Format("holded(扣件)   update time:{0}\r\n", DateTime.Now);
                                    conn.Execute(@"UPDATE T_SAL_Deliver 
                                     SET FUpdateRemarks = ISNULL(FUpdateRemarks, '') + @UpdateRemarks 
                                     WHERE FID = @Id", new { UpdateRemarks = remarks, Id = Item.Id }, transaction);
                                }
                                

                            }
                            // One log entry is added per loaded order; its type and text are built
                            // from OperationType.
                            operationLogs.Add(new OperationLogModel
                            {
                                UserId = userSession.UserId,
                                BillId = Item.Id,
                                TableName = DBTableName.Deliver,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = "派送订单" + batchDeliveryOrder.OperationType,
                                Contents = string.Format("运单{0}" + batchDeliveryOrder.OperationType + "成功", Item.Number),
                                JsonData = "",
                                Remarks = "",
                            });
                        }
                        logger.Info("派送订单" + batchDeliveryOrder.OperationType + "成功，参数：" + JsonConvert.SerializeObject(batchDeliveryOrder) + ",查询得到信息：" + JsonConvert.SerializeObject(OldDeliveryOrderList));
                        // The log is written on the same connection and transaction, so it is
                        // committed or rolled back together with the updates.
                        CommonDALHelper.WriteOperateLog_D(operationLogs, conn, transaction);
                    }
                    // The commit also runs when ReCount is 0; in that case only the
                    // container-waybill updates, if any, are kept.
                    transaction.Commit();
                    IsTrue = true;
                }
            }
            catch (Exception ex)
            {
                // When this runs, the using block has already disposed the connection, which rolls
                // back the uncommitted transaction. The request and the loaded orders are logged
                // with the error message.
                logger.Info("派送订单" + batchDeliveryOrder.OperationType + "失败，参数：" + JsonConvert.SerializeObject(batchDeliveryOrder) + ",查询得到信息：" + JsonConvert.SerializeObject(OldDeliveryOrderList) + ",错误：" + ex.Message);
                throw ex;
            }
            return IsTrue;
        }
    }
}
