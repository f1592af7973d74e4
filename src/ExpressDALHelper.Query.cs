/*
 * Builds and runs the package (express) search: QueryExpress takes a filter model and an optional
 * user session, and returns matching rows mapped to ExpressModel. Special filter fields are copied
 * out of the model and cleared on it, then turned into hand-written SQL conditions appended to one
 * WHERE string, together with whatever GetSearchFormate, GetKeywordsSearchCondition and
 * GetDefaultProcessStatus add. The session then narrows results by company and stock, and picks
 * one of three SELECT layouts by login company. In count mode nothing is executed: the grouped
 * count SQL is handed back inside a model. EscapeSqlLiteral doubles single quotes in values that
 * are placed inside quoted SQL literals.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExpressDALHelper
    {
        #region 快递查询
        /// <summary>
        /// The model is both the filter input and the Dapper parameter object, and many of its
        /// fields are set to null along the way, so callers get it back changed. Any exception is
        /// rethrown to the caller.
        /// </summary>
        public static List<ExpressModel> QueryExpress(ExpressModel expressModel, UserSession userSession = null)
        {
            // Stays empty unless count mode or a query fills it.
            List<ExpressModel> result = new List<ExpressModel>();
            try
            {
                //快递类别
                var type = expressModel.type;
                //运单状态
                var StatusSql = "";
                // Filled only for the special no-member status value; it becomes the first extra
                // condition after " 1=1 ".
                var StatusDefaultWhere = string.Empty;
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.Status))
                {
                    // For the no-member value, Status is cleared before it is copied, so StatusSql
                    // ends up null and no Status IN filter is added. Only the CustomerId-is-empty
                    // condition applies.
                    if (expressModel.Status == "无会员")
                    {
                        expressModel.Status = null;
                        StatusDefaultWhere = string.Format(" and isnull(a.CustomerId,0)=0  ");
                    }

                    // A comma-separated status list, turned into an IN list further down.
                    StatusSql = expressModel.Status;
                    expressModel.Status = null;
                }
                //公司
                var companySql = "";
                if (expressModel != null)
                {
                    // Company is always moved out and cleared, even when it is empty. The company
                    // filter below checks for blank text itself.
                    companySql = expressModel.Company;
                    expressModel.Company = null;
                }
                //订单状态
                var OrderStatus = "";
                if (expressModel != null && expressModel.OrderStatus != null)
                {
                    OrderStatus = expressModel.OrderStatus;
                    expressModel.OrderStatus = null;
                }

                var SaleerSql = "";
                // Only a positive seller id is taken; zero or null leaves SaleerId on the model
                // unchanged.
                if (expressModel != null && expressModel.SaleerId != null && expressModel.SaleerId > 0)
                {
                    SaleerSql = expressModel.SaleerId.ToString();
                    expressModel.SaleerId = null;
                }

                //发货方式
                var OrderType = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.OrderType))
                {
                    OrderType = expressModel.OrderType;
                    expressModel.OrderType = null;
                }

                var StorageDate = "";
                // From here on the model is used without a null check, so a null model fails here,
                // and the exception reaches the caller through the rethrow.
                if (!string.IsNullOrWhiteSpace(expressModel.StorageDate))
                {
                    StorageDate = expressModel.StorageDate;
                    expressModel.StorageDate = null;
                }

                var ExpressNO = "";
                if (!string.IsNullOrWhiteSpace(expressModel.ExpressNO))
                {
                    // Upper-cased so the IN and LIKE values below are always built from the
                    // upper-case form.
                    ExpressNO = expressModel.ExpressNO.ToUpper();
                    expressModel.ExpressNO = null;
                }
                // A value of 1 selects the LIKE match for ExpressNO. Any other value, including
                // null, selects an exact IN match.
                var isLike = expressModel.IsLike;
                expressModel.IsLike = null;
                //前置条件
                string defaultWhere = " 1=1 " + StatusDefaultWhere;

                // The list is taken whenever it is non-null; an empty list is cleared from the
                // model but adds no condition.
                var RemarkList = (List<string>)null;
                if (expressModel.RemarkList != null && expressModel.RemarkList.Count() >= 0)
                {
                    RemarkList = expressModel.RemarkList;
                    expressModel.RemarkList = null;
                }

                //添加货架状态过滤
                if (!string.IsNullOrEmpty(expressModel.ShelfStatus))
                {
                    // "0" keeps rows without a shelf number and "1" keeps rows with one. Any other
                    // value adds nothing, but ShelfStatus is still cleared.
                    if (expressModel.ShelfStatus == "0")
                    {
                        defaultWhere += string.Format(" and isnull(a.ShelfNO,'')='' ");
                    }
                    else if (expressModel.ShelfStatus == "1")
                    {
                        defaultWhere += string.Format(" and isnull(a.ShelfNO,'')<>'' ");
                    }

                    expressModel.ShelfStatus = null;
                }

                //添加是否转运UK的过滤条件
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.IsDelay))
                {
                    // The value is compared as a quoted literal against isnull(a.IsDelay,0).
                    defaultWhere += string.Format(" and isnull(a.IsDelay,0)='{0}'", EscapeSqlLiteral(expressModel.IsDelay));
                    expressModel.IsDelay = null;
                }
                //添加是否未下单的条件
                if (!string.IsNullOrWhiteSpace(expressModel.IsOrder) && expressModel.IsOrder == "未下单")
                {
                    // Only the exact "not ordered" value is consumed here. Other IsOrder values
                    // stay on the model and reach GetSearchFormate.
                    defaultWhere += string.Format(" and isnull(a.IsOrder,'')='' ");
                    expressModel.IsOrder = null;
                }

                //添加是否已下单的条件
                if (!string.IsNullOrWhiteSpace(expressModel.IsOrder) && expressModel.IsOrder == "已下单")
                {
                    defaultWhere += string.Format(" and a.IsOrder='已下单' ");
                    expressModel.IsOrder = null;
                }

                // Every field moved out above is null by now, so it is no longer set when the
                // model reaches GetSearchFormate and the Dapper call.
                var searchFormate = CommonFunctionHelper.GetSearchFormate<ExpressModel>(expressModel);
                if (!string.IsNullOrWhiteSpace(searchFormate.PKField))
                {
                    // Dapper binds @Id from the model's Id property at execution. In that case the
                    // generic QueryField is not appended.
                    defaultWhere += string.Format(" and Id=@Id");
                }
                else
                    if (!string.IsNullOrWhiteSpace(searchFormate.QueryField)) defaultWhere += " and " + searchFormate.QueryField;

                //日期
                if (!string.IsNullOrWhiteSpace(expressModel.Keywords))
                {
                    // A keyword search drops both date ranges, the creation range and the storage
                    // range.
                    expressModel.BegEndDate = null;
                    StorageDate = null;
                }

                if (RemarkList != null && RemarkList.Count > 0)
                {
                    // Values are joined, escaped, and then each comma becomes "','". For example,
                    // [A, B] gives Remarks in ('A','B'). A remark that contains a comma is split
                    // into two values.
                    var remarkStr = EscapeSqlLiteral(string.Join(",", RemarkList));
                    defaultWhere += string.Format(" and a.Remarks in ('{0}')", remarkStr.Replace(",", "','"));
                }

                //入库日期
                if (!string.IsNullOrWhiteSpace(StorageDate))
                {
                    // The expected form is "start - end". DATEDIFF(dd,StorageDate,start)<=0 keeps
                    // days on or after start, and DATEDIFF(dd,StorageDate,end)>=0 keeps days on or
                    // before end, so both ends are inclusive by day. Text without " - " has no
                    // second element, and indexing it throws.
                    var ArryDate = EscapeSqlLiteral(StorageDate).Split(new string[] { " - " }, StringSplitOptions.None);
                    defaultWhere += string.Format(" and DATEDIFF(dd,StorageDate,'{0}')<=0 and DATEDIFF(dd,StorageDate,'{1}')>=0 ", ArryDate[0], ArryDate[1]);
                }
                if (!string.IsNullOrWhiteSpace(expressModel.BegEndDate))
                {
                    var ArryDate = EscapeSqlLiteral(expressModel.BegEndDate).Split(new string[] { " - " }, StringSplitOptions.None);
                    // Same inclusive day range as above, applied to CreateDate.
                    defaultWhere += string.Format(" and DATEDIFF(dd,CreateDate,'{0}')<=0 and DATEDIFF(dd,CreateDate,'{1}')>=0 ", ArryDate[0], ArryDate[1]);
                }
                if (!string.IsNullOrWhiteSpace(expressModel.Keywords))
                {
                    // Wrapped as %keyword% for a contains match. The helper appends its condition
                    // straight onto defaultWhere through the ref argument.
                    expressModel.Keywords = string.Format("%{0}%", expressModel.Keywords);
                    var keyCondition = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryExpress, ref defaultWhere);
                }
                //处理状态
                if (!string.IsNullOrWhiteSpace(StatusSql))
                {
                    // Same comma-to-IN conversion as the remarks, e.g. "X,Y" gives Status in
                    // ('X','Y').
                    defaultWhere += string.Format(" and Status in ('{0}') ", EscapeSqlLiteral(StatusSql).Replace(",", "','"));
                }
                if (!string.IsNullOrWhiteSpace(SaleerSql))
                {
                    // Rows whose customer has no seller also pass, so unassigned customers stay
                    // visible next to the chosen seller's.
                    defaultWhere += string.Format(" and (t1.SaleerId ='{0}' or isnull(t1.SaleerId,0)=0)", SaleerSql);
                }


                //发货方式
                if (!string.IsNullOrWhiteSpace(OrderType))
                {
                    // This delivery-mode value does not match OrderType directly. It means every
                    // OrderType except the traditional-waybill value, with a null OrderType
                    // counting as included.
                    if (OrderType == "集运运单")
                    {
                        defaultWhere += string.Format(" and isnull(OrderType,'') <>'传统运单'");
                    }
                    else
                    {
                        defaultWhere += string.Format(" and OrderType ='{0}'", EscapeSqlLiteral(OrderType));
                    }

                }

                //订单状态
                if (!string.IsNullOrWhiteSpace(OrderStatus))
                {
                    // This is an exclusion: the listed order statuses are removed, not selected.
                    defaultWhere += string.Format(" and OrderStatus not in('{0}')", EscapeSqlLiteral(OrderStatus).Replace(",", "','"));
                }
                //公司
                if (companySql != null && !string.IsNullOrWhiteSpace(companySql) && !(expressModel.CustomerId > 0))
                {
                    // Skipped when a positive CustomerId is set; a null CustomerId counts as not
                    // set, because !(null > 0) is true.
                    defaultWhere += string.Format(" and CompanyId in ('{0}') ", EscapeSqlLiteral(companySql).Replace(",", "','"));
                }

                if (!string.IsNullOrWhiteSpace(ExpressNO))
                {
                    //模糊查询
                    if ((isLike) == 1)
                    {
                        // "A,B" with the LIKE match gives " and ( 1=2  or  ExpressNO like '%A%' or
                        // ExpressNO like '%B%' )". The always-false 1=2 seeds the OR chain so each
                        // term can start with "or".
                        var WhereCondition = EscapeSqlLiteral(ExpressNO).Split(',');
                        //动态添加条件
                        defaultWhere += " and ( 1=2 ";
                        for (int i = 0; i < WhereCondition.Count(); i++)
                        {
                            defaultWhere += " or  ExpressNO like '%" + WhereCondition[i] + "%'";
                        }
                        defaultWhere += " )";
                    }
                    else
                    {
                        // The exact match uses the same comma-to-IN conversion, e.g. "A,B" gives
                        // ExpressNO in ('A','B').
                        defaultWhere += string.Format(" and ExpressNO in ('{0}') ", EscapeSqlLiteral(ExpressNO).Replace(",", "','"));
                    }

                }
                //type添加过滤条件
                if (type == "虾皮")
                {
                    // One type value selects only that type. Every other request excludes it, and
                    // because SQL != never matches NULL, rows with a null type are excluded too.
                    defaultWhere += " and type='虾皮'";
                }
                else
                {
                    defaultWhere += " and type!='虾皮'";
                }
                //过滤异常件
                if (expressModel.FormNO == "异常件")
                {
                    // FormNO chooses between only the abnormal items and only the items with no
                    // abnormal mark.
                    defaultWhere += string.Format(" and AbnormalComponent ='异常件'");
                }
                else
                {
                    defaultWhere += string.Format(" and isnull(AbnormalComponent,'')=''");
                }
                // 公司限制
                if (userSession != null && !(expressModel.CustomerId > 0))
                {
                    // Limits the search to the session's companies plus rows with no company,
                    // unless a specific customer is requested. AllCompany is a comma list
                    // converted to an IN list.
                    defaultWhere += string.Format(" and (CompanyId in ('{0}') or isnull(CompanyId,0)=0) ", userSession.AllCompany.Replace(",", "','"));
                }

                //部分公司的快递不显示其他公司的数据
                if (userSession != null && (userSession.LoginCompany == "symelia" || userSession.LoginCompany == "eltalin") && userSession.PostName != "管理员")
                {
                    // For these login companies, users who are not administrators lose the rows
                    // without a company that the previous condition still let through.
                    defaultWhere += string.Format(" and (CompanyId in ('{0}')) ", userSession.AllCompany.Replace(",", "','"));
                }


                if (userSession != null && userSession.LoginCompany == "alrania" && !string.IsNullOrWhiteSpace(userSession.Stock))
                {
                    // Stock is inserted without quotes, so it must already be a comma-separated
                    // list of numeric ids.
                    defaultWhere += string.Format(" and a.STOCKID in ({0}) ", userSession.Stock);
                }
                //简单统计
                if (expressModel.platform == "count")
                {
                    // Count mode executes nothing. The finished SQL text is returned in the
                    // platform field of a single model, and the FormNO value is selected as Number
                    // in each row.
                    ExpressModel api = new ExpressModel();
                    // The first branch counts rows per Status. The union adds one row with a count
                    // of the customer-less rows, labelled with the no-member value, under the same
                    // filters. GetDefaultProcessStatus has not run yet, so its conditions are
                    // absent here.
                    api.platform = string.Format(@"select '{1}' as Number, count(1) as count,a.Status from V_SAL_DeliveryExpress a 
                                                left join (select FAdditionCoefficient as AdditionCoefficient,FId,FSALEERID as SaleerId from T_BD_CUSTOMER) as t1 on a.CustomerId=t1.FID 
                                                where ISNULL(ExpressCompany,'')<>'自送' and  {0} group by Status 
                                                union all  
                                                select '{1}' as Number,count(1) as count,'无会员' as Status from V_SAL_DeliveryExpress a 
                                                left join (select FAdditionCoefficient as AdditionCoefficient,FId,FSALEERID as SaleerId from T_BD_CUSTOMER) as t1 on a.CustomerId=t1.FID                
                                                where isnull(a.CustomerId,0)=0  and ISNULL(ExpressCompany,'')<>'自送' and  {0}  ", defaultWhere, EscapeSqlLiteral(expressModel.FormNO));

                    result.Add(api);
                    return result;
                }
                // Adds FormNO-specific status conditions to defaultWhere; it runs only for the
                // real query.
                CommonFunctionDALHelper.GetDefaultProcessStatus(expressModel.FormNO, ref defaultWhere);
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Size lists L*W*H for each detail row, joined with FOR XML PATH, and STUFF
                    // removes the leading comma. b sums weight, volume and quantity per package,
                    // and QTY falls back to 1 when there is no detail. CustomerVolume adds the
                    // customer's percentage, e.g. volume 2 with coefficient 10 gives
                    // 2*(1+10*0.01)=2.2. c takes the highest image id and URI per package, with
                    // spaces stripped from the URI. Rows with the self-delivery ExpressCompany
                    // value are excluded.
                    string strSql = string.Format(@"select stuff((
select ',' + (CONCAT(tb0.FLENGTH,'')+'*'+CONCAT(tb0.FWIDTH,'')+'*'+CONCAT(tb0.FHEIGHT,'')) from T_SAL_DELIVERYEXPRESS_V tb0
                   where tb0.FEXPRESSID = a.Id for xml path('')),1,1,'') as Size,(select  FIMAGECOUNT from T_SAL_DELIVERYEXPRESS where FID=a.Id)  as FIMAGECOUNT
,a.AbnormalComponent,a.PDF, t1.ISSHOWVLOUNM,a.STOCKID,a.STOCKNAME,isnull(ImageId,'0') as ImageId,Id,CustomerId,CustomerName,CustomerNumber,Marks,ExpressNO,ShelfNO,Status,REPLACE(c.ImageUri,' ','') ImageUri,Remarks,OrderType,ExpressCompany
                                                ,GoodsName,GoodsNatureId,GoodsNatureName,BatchNumber,RejectStatus,isnull(b.Weight,0) as Weight,isnull(b.Volume,0) as Volume,isnull(b.QTY,1) as QTY,IsForecast,b.Length,b.Width,b.Height
                                                ,RelMarksUserId,RelMarkDate,PackingUserId,PackingDate,StuffUserId,StuffDate,CreaterId,CreateDate,PrintCount,IsDelay
                                                ,ModifierId,ModifyDate,ExpressType,PaidAmount,StorageDate,PutawayDate,DeliveryDate,OrderNumber,OrderId,OrderStatus,PCS,GoodsValue,CompanyId
                                                ,b.Volume*(1+isnull(t1.AdditionCoefficient,0)*0.01) as CustomerVolume,a.ModifyName,t1.SaleerId,CompanyName,IsOrder,GroupId,PostStationName,IsGroup,a.OrderType
                                                ,a.DecimalPlace
                                                from V_SAL_DeliveryExpress a left join 
                                                (select FEXPRESSID,sum(isnull(FWEIGHT,0)) as Weight, sum(isnull(FVOLUME,0)) as Volume,sum(isnull(FQTY,0)) as QTY,max(FLENGTH) Length,max(FWIDTH) Width,max(FHEIGHT) Height from T_SAL_DELIVERYEXPRESS_V group by FEXPRESSID) b
                                                   on b.FEXPRESSID =a.Id left join (select FAdditionCoefficient as AdditionCoefficient,FId,FSALEERID as SaleerId,FISSHOWVLOUNM ISSHOWVLOUNM from T_BD_CUSTOMER) as t1 on a.CustomerId=t1.FID 
                                                   left join (select FEXPRESSID, max(FID) as ImageId,max(FImageUri) ImageUri from T_SAL_DELIVERYEXPRESS_I group by FEXPRESSID) as c on a.Id=c.FEXPRESSID 
                                                   where 1=1                                          
                                                and ISNULL(ExpressCompany,'')<>'自送' and  {0} order by Id Desc;", defaultWhere);

                    // This login gets the same query plus number, phone, packaging and English
                    // goods name from the package's base table.
                    if (userSession != null && userSession.LoginCompany == "midafen")
                    {
                        // The t2 join is on the package's own id.
                        strSql = string.Format(@"select stuff((
select ',' + (CONCAT(tb0.FLENGTH,'')+'*'+CONCAT(tb0.FWIDTH,'')+'*'+CONCAT(tb0.FHEIGHT,'')) from T_SAL_DELIVERYEXPRESS_V tb0
                   where tb0.FEXPRESSID = a.Id for xml path('')),1,1,'') as Size,(select  FIMAGECOUNT from T_SAL_DELIVERYEXPRESS where FID=a.Id)  as FIMAGECOUNT
,a.AbnormalComponent,a.PDF, t1.ISSHOWVLOUNM,a.STOCKID,a.STOCKNAME,isnull(ImageId,'0') as ImageId,Id,CustomerId,CustomerName,CustomerNumber,Marks,ExpressNO,ShelfNO,Status,REPLACE(c.ImageUri,' ','') ImageUri,Remarks,OrderType,ExpressCompany
                                                ,GoodsName,GoodsNatureId,GoodsNatureName,BatchNumber,RejectStatus,isnull(b.Weight,0) as Weight,isnull(b.Volume,0) as Volume,isnull(b.QTY,1) as QTY,IsForecast,b.Length,b.Width,b.Height
                                                ,RelMarksUserId,RelMarkDate,PackingUserId,PackingDate,StuffUserId,StuffDate,CreaterId,CreateDate,PrintCount,IsDelay
                                                ,ModifierId,ModifyDate,ExpressType,PaidAmount,StorageDate,PutawayDate,DeliveryDate,OrderNumber,OrderId,OrderStatus,PCS,GoodsValue,CompanyId
                                                ,b.Volume*(1+isnull(t1.AdditionCoefficient,0)*0.01) as CustomerVolume,a.ModifyName,t1.SaleerId,CompanyName,IsOrder,GroupId,PostStationName,IsGroup,a.OrderType,t2.FNUMBER as Number,t2.FExpressTel as ExpressTel,t2.FPackagType as PackagType,t2.FGoodsEnName as GoodsEnName
                                                from V_SAL_DeliveryExpress a left join 
                                                (select FEXPRESSID,sum(isnull(FWEIGHT,0)) as Weight, sum(isnull(FVOLUME,0)) as Volume,sum(isnull(FQTY,0)) as QTY,max(FLENGTH) Length,max(FWIDTH) Width,max(FHEIGHT) Height from T_SAL_DELIVERYEXPRESS_V group by FEXPRESSID) b
                                                   on b.FEXPRESSID =a.Id left join (select FAdditionCoefficient as AdditionCoefficient,FId,FSALEERID as SaleerId,FISSHOWVLOUNM ISSHOWVLOUNM from T_BD_CUSTOMER) as t1 on a.CustomerId=t1.FID 
                                                   left join (select FEXPRESSID, max(FID) as ImageId,max(FImageUri) ImageUri from T_SAL_DELIVERYEXPRESS_I group by FEXPRESSID) as c on a.Id=c.FEXPRESSID 
                                                    left join T_SAL_DELIVERYEXPRESS t2 on t2.FID = a.Id
                                                   where 1=1                                          
                                                and ISNULL(ExpressCompany,'')<>'自送' and  {0} order by Id Desc;", defaultWhere);
                    }
                    // This login formats Size through float, so trailing zeros drop, e.g. 10.5000
                    // becomes 10.5. It also joins waybill and container data, so a package linked
                    // to several waybill or container rows comes back once per match.
                    if (userSession != null && userSession.LoginCompany == "Quasadex")
                    {
                        strSql = string.Format(@"select STUFF((
                                SELECT ',' 
                                     + ISNULL(CONVERT(varchar(50), CONVERT(float, tb0.FLENGTH)), '')
                                     + '*'
                                     + ISNULL(CONVERT(varchar(50), CONVERT(float, tb0.FWIDTH)), '')
                                     + '*'
                                     + ISNULL(CONVERT(varchar(50), CONVERT(float, tb0.FHEIGHT)), '')
                                FROM T_SAL_DELIVERYEXPRESS_V tb0
                                WHERE tb0.FEXPRESSID = a.Id
                                FOR XML PATH('')
                            ), 1, 1, '') AS Size,(select  FIMAGECOUNT from T_SAL_DELIVERYEXPRESS where FID=a.Id)  as FIMAGECOUNT
,a.AbnormalComponent,a.PDF, t1.ISSHOWVLOUNM,a.STOCKID,a.STOCKNAME,isnull(ImageId,'0') as ImageId,Id,CustomerId,CustomerName,CustomerNumber,Marks,ExpressNO,ShelfNO,Status,REPLACE(c.ImageUri,' ','') ImageUri,Remarks,OrderType,ExpressCompany
                                                ,GoodsName,GoodsNatureId,GoodsNatureName,BatchNumber,RejectStatus,isnull(b.Weight,0) as Weight,isnull(b.Volume,0) as Volume,isnull(b.QTY,1) as QTY,IsForecast,b.Length,b.Width,b.Height
                                                ,RelMarksUserId,RelMarkDate,PackingUserId,PackingDate,StuffUserId,StuffDate,CreaterId,CreateDate,PrintCount,IsDelay
                                                ,ModifierId,ModifyDate,ExpressType,PaidAmount,StorageDate,PutawayDate,DeliveryDate,OrderNumber,OrderId,OrderStatus,PCS,GoodsValue,CompanyId
                                                ,b.Volume*(1+isnull(t1.AdditionCoefficient,0)*0.01) as CustomerVolume,a.ModifyName,t1.SaleerId,CompanyName,IsOrder,GroupId,PostStationName,IsGroup,a.OrderType
                                                ,a.DecimalPlace,g.FINSIDENO as InsideNO ,e.FShippingMethodId as ShippingMethodId,g.FEstimatedArrivalDate as EstimatedArrivalDate,e.FTRACKNO as TrackNO,e.FShippingMethodId AS ShippingMethodId
                     from V_SAL_DeliveryExpress a 

                     left join (select FEXPRESSID,sum(isnull(FWEIGHT,0)) as Weight, sum(isnull(FVOLUME,0)) as Volume,sum(isnull(FQTY,0)) as QTY,max(FLENGTH) Length,max(FWIDTH) Width,max(FHEIGHT) Height from T_SAL_DELIVERYEXPRESS_V group by FEXPRESSID) b on b.FEXPRESSID =a.Id 

                     left join (select FAdditionCoefficient as AdditionCoefficient,FId,FSALEERID as SaleerId,FISSHOWVLOUNM ISSHOWVLOUNM from T_BD_CUSTOMER) as t1 on a.CustomerId=t1.FID 

                     left join (select FEXPRESSID, max(FID) as ImageId,max(FImageUri) ImageUri from T_SAL_DELIVERYEXPRESS_I group by FEXPRESSID) as c on a.Id=c.FEXPRESSID 
                     
                     left join T_SAL_WAYBILL_E d on d.FEXPRESSID = a.Id
                     LEFT JOIN T_SAL_WAYBILL e on e.FID  = d.FWAYBILLID
                     LEFT JOIN T_SAL_CONTAINER_W f on f.FWAYBILLID = e.FID
                     LEFT JOIN T_SAL_CONTAINER g on g.FID = f.FCONTAINERID
               
                                                   where 1=1                                          
                                                and ISNULL(ExpressCompany,'')<>'自送' and  {0} order by Id Desc;", defaultWhere);
                    }
                    // Runs only when the login company text is not found in the fixed list string.
                    if (!string.IsNullOrWhiteSpace(expressModel.ExpressNoFindWillWay) && userSession != null && "大管家,alrania".LastIndexOf(userSession.LoginCompany) == -1)
                    {
                        // Replaces the whole condition string, so only the ExpressNO
                        // contains-match applies.
                        defaultWhere = string.Format(" where  ExpressNO like '%{0}%'", EscapeSqlLiteral(expressModel.ExpressNoFindWillWay));
                        // Keeps the query up to the literal "where 1=1 " that all three layouts
                        // contain, then attaches the new WHERE. The built filters and the ORDER BY
                        // are dropped.
                        strSql = strSql.Substring(0, strSql.IndexOf("where 1=1 ")) + defaultWhere;
                        result = con.Query<ExpressModel>(strSql, expressModel).ToList();
                    }
                    else
                    {
                        // Dapper maps columns to ExpressModel properties by name and binds any @
                        // parameters from the model.
                        result = con.Query<ExpressModel>(strSql, expressModel).ToList();
                    }

                }

            }
            catch (Exception ex)
            {
                // Every failure, including bad date text and a null model, goes to the caller.
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            // Doubles each single quote so the value stays inside its quoted SQL literal, e.g. a'b
            // becomes a''b. Null passes through as null.
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion
    }
}
