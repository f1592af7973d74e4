/*
 * Searches waybills together with their fee rows. Selected filters are first pulled out of the
 * incoming model, and the rest of the model is turned into a generic condition. Clauses for the
 * pulled filters, the date range, keywords and the user's data scope are then appended, and the
 * condition goes into one of two SELECT statements chosen by the form number. Form numbers
 * containing "DFK" read base tables under alias t1, so the condition written against alias a is
 * first rewritten to t1 column names; other forms read the V_SAL_WayBill_Fee view. "DL_" forms
 * switch to the _A fee source, and when the model's platform is "count" the method returns count
 * SQL text instead of running a query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.DAL.ToolClass;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Returns the matching rows, or in count mode a single model carrying SQL text. iCount is
        /// handed by ref to SqlHelper.MakeSqlPage and is not touched in count mode. The passed
        /// model is changed in place: the pulled-out filters are nulled and Keywords is rewritten.
        /// A caller that reuses the object no longer sees its original values.
        /// </summary>
        public static List<V_WayBillModel> QueryWayBillUpdateFreight(UserSession userSession, V_WayBillModel v_WayBillModel, ref int iCount)
        {
            List<V_WayBillModel> lstOutInfor = new List<V_WayBillModel>();
            try
            {
                //状态单独处理
                string strStatus = "";
                // Status, WriteOffStatus, InsideNO, IsGroup and Remarks are copied out and nulled,
                // so GetSearchFormate, which reads the model next, gets these properties empty.
                // The saved copies feed the hand-built clauses further down, which need IN lists,
                // LIKE matches or other table aliases.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Status))
                {
                    strStatus = v_WayBillModel.Status;
                    v_WayBillModel.Status = null;
                }
                //核销状态单独处理
                string strWriteOffStatus = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.WriteOffStatus))
                {
                    strWriteOffStatus = v_WayBillModel.WriteOffStatus;
                    v_WayBillModel.WriteOffStatus = null;
                }
                //放行编号
                string strInsideNO = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
                {
                    // Only InsideNO is trimmed; the other saved filters keep their spacing.
                    strInsideNO = v_WayBillModel.InsideNO.Trim();
                    v_WayBillModel.InsideNO = null;
                }
                //是否组包
                string strIsGroup = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.IsGroup))
                {
                    strIsGroup = v_WayBillModel.IsGroup;
                    v_WayBillModel.IsGroup = null;
                }
                //单独处理备注
                string strRemarks = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Remarks))
                {
                    strRemarks = v_WayBillModel.Remarks;
                    v_WayBillModel.Remarks = null;
                }
                //运单号数据，单独查询
                string strNumber = v_WayBillModel.Number;
                v_WayBillModel.Number = null;
                //取得渠道,由于渠道ID与Companyid命名冲突，故现时先行备份，处理完赋值回来
                long? lShippingMethodId = v_WayBillModel.ShippingMethodId;
                v_WayBillModel.ShippingMethodId = null;
                //支持客户ID在表里面，在下面单独处理
                string strCompany = "";
                // The model's Company is quoted item by item through ToSqlStringList below and is
                // separate from userSession.Company, which drives the data scope.
                if (v_WayBillModel != null)
                {
                    strCompany = v_WayBillModel.Company;
                    v_WayBillModel.Company = null;
                }
                //跟踪单号，在下面单独处理
                string strTrackNo = string.Empty;
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.TrackNo))
                {
                    strTrackNo = v_WayBillModel.TrackNo;
                    v_WayBillModel.TrackNo = null;
                }
                //获取条件
                SearchFormateModel comSearch = CommonFunctionHelper.GetSearchFormate<V_WayBillModel>(v_WayBillModel);
                string strWhere = " 1=1 ";
                // A primary key wins: when PKField is set, only a.Id=@Id is added and QueryField
                // is ignored. @Id is bound from the model's Id when Dapper runs the query.
                if (!string.IsNullOrWhiteSpace(comSearch.PKField))
                {
                    strWhere += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(comSearch.QueryField))
                    strWhere += " and a." + comSearch.QueryField.Replace(" and ", " and a.");
                // BegEndDate must hold two parts joined by " - "; with no separator, arr has one
                // element and arr[1] throws. The range is ignored whenever Keywords is given.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    var arr = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    if (string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                    {
                        // The date column depends on the login company: arrival time for one
                        // company, the write-off record date g.FCREATEDATE for another when the
                        // form is a YFK form, and storage date otherwise. Each DATEDIFF pair keeps
                        // rows whose day is on or after arr[0] and on or before arr[1]. Both ends
                        // are therefore inclusive and the time of day is ignored.
                        if (userSession.LoginCompany == "大管家")
                        {
                            strWhere += string.Format(" and DATEDIFF(dd,a.ArrivalTime,'{0}')<=0 and DATEDIFF(dd,a.ArrivalTime,'{1}')>=0 ", arr[0].Replace("'", "''"), arr[1].Replace("'", "''"));
                        }
                        else if (userSession.LoginCompany == "好线鹿" && v_WayBillModel.FormNO != null && v_WayBillModel.FormNO.ToUpper().Contains("YFK"))
                        {
                            // Form numbers containing SYYFK also contain YFK, so they land here
                            // too for this login company.
                            strWhere += string.Format(" and DATEDIFF(dd,g.FCREATEDATE,'{0}')<=0 and DATEDIFF(dd,g.FCREATEDATE,'{1}')>=0 ", arr[0].Replace("'", "''"), arr[1].Replace("'", "''"));
                        }
                        else
                        {
                            strWhere += string.Format(" and DATEDIFF(dd,a.StorageDate,'{0}')<=0 and DATEDIFF(dd,a.StorageDate,'{1}')>=0 ", arr[0].Replace("'", "''"), arr[1].Replace("'", "''"));
                        }
                    }
                }
                //处理关键字
                if (v_WayBillModel.FormNO != null && v_WayBillModel.FormNO.ToUpper().Contains("DFK") && !string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    v_WayBillModel.Keywords = string.Format("%{0}%", v_WayBillModel.Keywords);
                    CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryDFK, ref strWhere);
                }
                else if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    v_WayBillModel.Keywords = string.Format("%{0}%", v_WayBillModel.Keywords);
                    CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryWayBill, ref strWhere);
                }
                if (v_WayBillModel.FormNO != null && v_WayBillModel.FormNO.ToUpper().Contains("SYYFK"))
                {
                    // PaymentStatus is left unqualified here; for DFK forms the rewrite below maps
                    // it to t2.FPaymentStatus.
                    strWhere += " and (PaymentStatus='已付款' or PaymentStatus='已转代理')";
                }
                //处理运单号数据
                if (!string.IsNullOrWhiteSpace(strNumber))
                {
                    // Each line of a pasted number list becomes one IN item after quotes are
                    // doubled: "A1\r\nB2" gives a.Number in ('A1','B2'). A blank line yields an
                    // empty '' item.
                    strWhere += string.Format(" and a.Number in ('{0}') ", strNumber.Replace("'", "''").Replace("\r\n", "','").Replace("\n", "','"));
                }
                //处理跟踪单号数据
                if (!string.IsNullOrWhiteSpace(strTrackNo))
                {
                    // Tracking number and remarks below are substring matches, with quotes
                    // doubled.
                    strWhere += string.Format("  and a.TrackNo like '%{0}%' ", strTrackNo.Replace("'", "''"));
                }
                //处理备注数据
                if (!string.IsNullOrWhiteSpace(strRemarks))
                {
                    strWhere += string.Format("  and a.Remarks like '%{0}%' ", strRemarks.Replace("'", "''"));
                }
                //处理运单状态数据
                if (!string.IsNullOrWhiteSpace(strStatus))
                {
                    // Comma-separated statuses become an IN list, so "X,Y" gives a.Status in
                    // ('X','Y').
                    strWhere += string.Format(" and a.Status in ('{0}') ", strStatus.Replace("'", "''").Replace(",", "','"));
                }
                //处理是否组包
                if (!string.IsNullOrWhiteSpace(strIsGroup))
                {
                    // Only the exact values "是" and "否" filter; any other value adds nothing. A
                    // null GroupId counts as 0 through isnull.
                    if (strIsGroup == "是")
                    {
                        strWhere += string.Format(" and isnull(a.GroupId,0)>0");
                    }
                    else if (strIsGroup == "否")
                    {
                        strWhere += string.Format(" and isnull(a.GroupId,0)=0");
                    }
                }
                //处理渠道数据
                if (lShippingMethodId > 0)
                {
                    strWhere += string.Format(" and a.ShippingMethodId ={0} ", lShippingMethodId);
                }
                //处理放行编号
                if (!string.IsNullOrWhiteSpace(strInsideNO) && (v_WayBillModel.FormNO == null || !v_WayBillModel.FormNO.ToUpper().Contains("DFK")))
                {
                    strWhere += string.Format(" and e.InsideNO like '%{0}%'", strInsideNO.Replace("'", "''"));
                }
                //处理核销状态数据
                if (!string.IsNullOrWhiteSpace(strWriteOffStatus))
                {
                    // WriteOffStatus gets the same comma-to-IN conversion as Status.
                    strWhere += string.Format(" and a.WriteOffStatus in ('{0}') ", strWriteOffStatus.Replace("'", "''").Replace(",", "','"));
                }
                //处理数据权限数据
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    if (userSession.Company == CommonCache.GetHeadCompanyId())
                    {
                        strWhere += string.Format(" and isnull(a.CustomerType,'{1}')= '{1}'  and a.CompanyId in ({0}) ", userSession.AllCompany, CustomerType.customer);
                    }
                    else
                    {
                        strWhere += string.Format(" and a.CompanyId in ({0}) ", userSession.AllCompany);
                    }
                }
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    // AllCountry restricts PortId in the same way, inserted as it stands.
                    strWhere += string.Format(" and a.PortId in ({0}) ", userSession.AllCountry);
                }
                if (!string.IsNullOrWhiteSpace(strCompany))
                {
                    // The model's own company filter is added on top of the session scope, so a
                    // row must pass both. For example, "5, 9" becomes in ('5','9').
                    strWhere += string.Format(" and a.CompanyId in ({0}) ", ToSqlStringList(strCompany));
                }

                //获取正常的数据
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref strWhere);
                // Count mode builds SQL but runs nothing and opens no connection; it returns one
                // new model whose platform holds a query yielding the form number and a row count.
                // Its status list also includes "已扣货", which the list queries leave out. The e
                // join supplies InsideNO for the e.InsideNO clause.
                if (v_WayBillModel.platform == "count")
                {
                    //直接查询运单的数据，因为运单待转大包的数据是最全的查全
                    V_WayBillModel v_WayBillModelCount = new V_WayBillModel();
                    // strWhere1 starts as a space, so an empty agent filter still leaves valid
                    // SQL.
                    string strWhere1 = " ";
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.ToUpper().Contains("DL_"))
                    {
                        strWhere1 += string.Format(" and IsAgent = '是' and Isnull(FeeId,0)>0");
                    }
                    // Slot {0} is the shared condition, {1} is the form number with quotes
                    // doubled, output as FormNumber, and {2} is the agent filter.
                    v_WayBillModelCount.platform = string.Format(@"select '{1}' as FormNumber, count(1) as CountStatus from (select * from  V_SAL_WayBill_Fee where  
                                        Status in ('待出货','部分出货','已出货', '待转大包', '已转大包','已签收','已扣货') 
                                                 ) a  left join (select FWAYBILLID,FInsideNO InsideNO from T_SAL_WAYBILL_STATISTICS) e on case when a.CombineNO <> '' then a.CombineNO else a.Id end =e.FWAYBILLID where  
                                                      {0} {2}", strWhere, v_WayBillModel.FormNO?.Replace("'", "''"), strWhere1);
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.ToUpper().Contains("DL_"))
                    {
                        // Agent forms count from the _A view instead.
                        v_WayBillModelCount.platform = v_WayBillModelCount.platform.Replace("V_SAL_WayBill_Fee", "V_SAL_WayBill_Fee_A");
                    }
                    lstOutInfor.Add(v_WayBillModelCount);
                    return lstOutInfor;
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = "";
                    // The DFK branch selects from T_SAL_WAYBILL t1 with its fee row t2 and lookup
                    // tables; the other branch reads the V_SAL_WayBill_Fee view as a.
                    if (v_WayBillModel.FormNO != null && v_WayBillModel.FormNO.ToUpper().Contains("DFK"))
                    {
                        // The order of these replacements matters. CustomerType and PaymentStatus
                        // are mapped to t2 before the blanket "a." to "t1.F" step, which would
                        // otherwise send them to t1. That step turns a.Status into t1.FStatus and
                        // a.Id=@Id into t1.FId=@Id. It also turns a.CustomerName into
                        // t1.FCustomerName, which the line after it moves to t4.FNAME.
                        strWhere = strWhere.Replace("a.CustomerType", "t2.FCustomerType");
                        strWhere = strWhere.Replace("PaymentStatus", "t2.FPaymentStatus");
                        strWhere = strWhere.Replace("PostStationName", "t11.FNAME");
                        strWhere = strWhere.Replace("a.", "t1.F");
                        strWhere = strWhere.Replace("t1.FCustomerName", "t4.FNAME");
                        if (!string.IsNullOrWhiteSpace(strInsideNO))
                        {
                            // For DFK forms, InsideNO is an exact match against any container
                            // holding the waybill rather than a substring match. The clause is
                            // added after the "a." rewrite, so its inner alias a is left alone.
                            strWhere += string.Format(" and t1.FID in(select FWAYBILLID from T_SAL_CONTAINER_W a left join  T_SAL_CONTAINER b on a.FCONTAINERID=b.FID  where b.FINSIDENO='{0}')", strInsideNO.Replace("'", "''"));
                        }
                        if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.ToUpper().Contains("DL_"))
                        {
                            // Agent forms need an agent customer on t4 and an existing fee row.
                            strWhere += string.Format(" and t4.FISAGENT = '是' and isnull(t2.FId,0)>0");
                        }
                        // strLuTeStockName fills slot {1} with extra columns for certain login
                        // companies; when empty it adds none.
                        string strLuTeStockName = "";
                        if (userSession.LoginCompany == "陆特")
                        {
                            // For one login company, the stock name column is added, and users in
                            // one particular post are also limited to waybills whose stock is one
                            // of their warehouses.
                            strLuTeStockName = @",(select ztc.FName from T_BD_SUPPORTINFO ztc where ztc.FID=t1.FLuTeStockId ) LuTeStockName ";
                            // 添加 海外自提仓操作员 筛选条件
                            if (userSession.PostName == "海外自提仓操作员")
                            {
                                // The staff row's FSTOCK comma list is wrapped into XML and split
                                // into nodes: "3,7" becomes <i>3</i><i>7</i>, giving 3 and 7. Each
                                // item is cast to INT and joined to T_BD_WAREHOUSE. A row passes
                                // when one such warehouse name equals the waybill's stock name,
                                // and a non-numeric item makes the cast fail.
                                strWhere += $@" AND EXISTS (
                                SELECT 1
                                FROM T_BD_STAFF s
                                CROSS APPLY (
                                    SELECT CAST('<i>' + REPLACE(s.FSTOCK, ',', '</i><i>') + '</i>' AS XML)
                                ) x(XmlCol)
                                CROSS APPLY x.XmlCol.nodes('/i') T(c)
                                JOIN T_BD_WAREHOUSE w ON w.FID = CAST(T.c.value('.', 'INT') AS INT)
                                WHERE s.FID = {userSession.UserId}
                                  AND w.FNAME = (
                                        SELECT ztc.FName
                                        FROM T_SAL_WAYBILL ztcWayBill
                                        LEFT JOIN T_BD_SUPPORTINFO ztc ON ztc.FID = ztcWayBill.FLuTeStockId
                                        WHERE ztcWayBill.FNumber = t1.FNumber
                                  )
                            )";
                            }
                        }
                        else if (userSession.LoginCompany == "Exteam" && !v_WayBillModel.FormNO.ToUpper().Contains("DL_"))
                        {
                            // FormNO is non-null here because this branch runs only for DFK forms.
                            strLuTeStockName = @",t2.FSPECIALOPERATIONPRICE SpecialOperationPrice,t2.FSPECIALOPERATIONUNIT SpecialOperationUnit ";
                        }
                        // The OUTER APPLY picks the name of the newest track event. The latest
                        // waybill track and the latest track of any container holding the waybill
                        // are combined, and the newer of the two wins. Waybills with no track
                        // still appear, with a null track_Name.
                        string strLastTrackNo = @" OUTER APPLY (
                                    SELECT TOP 1 FNAME
                                    FROM (
                                        -- Waybill track
                                        SELECT TOP 1 b.FNAME, a.FCREATEDATE
                                        FROM T_SAL_WAYBILL_T a
                                        LEFT JOIN T_BD_SUPPORTINFO b ON a.FTRACKID = b.FID
                                        WHERE a.FWAYBILLID = t1.FID
                                        ORDER BY a.FCREATEDATE DESC

                                        UNION ALL

                                        -- Container track
                                        SELECT TOP 1 b.FNAME, a.FCREATEDATE
                                        FROM T_SAL_CONTAINER_T a
                                        INNER JOIN T_SAL_CONTAINER_W c ON c.FCONTAINERID = a.FCONTAINERID
                                        LEFT JOIN T_BD_SUPPORTINFO b ON a.FTRACKID = b.FID
                                        WHERE c.FWAYBILLID = t1.FID
                                        ORDER BY a.FCREATEDATE DESC
                                    ) AS tracks (FNAME, FCREATEDATE)
                                    ORDER BY FCREATEDATE DESC
                                ) x ";
                        // Slots: {0} is the rewritten condition, {1} the extra columns and {2} the
                        // track APPLY. t13 is matched on the combine number when one is set and on
                        // the waybill id otherwise, and t17 is that statistics row's latest
                        // container. t18 is joined only for receipts belonging to the fee's own
                        // customer. The fixed filter keeps the listed statuses, ungrouped waybills
                        // and non-agent fee rows, newest fee first.
                        strSql = string.Format(@"select  t1.FConsignees Consignees, t1.FAddress Address, t1.FTEL Tel,t4.FISTAX ISTAX, t15.FSST as SST,t1.FRECEVECOMPANY as ReceveCompany , t1.FArrivalTime ArrivalTime,t15.fTotalAmount FeeTotal,(t15.FTotalAmount-t2.fTotalAmount) Difference,t2.FISFORBIDMEMBERSHIP as IsForbidMembership, t2.FMEMBERSHIPDISCOUNT as MembershipDiscount ,t2.FMEMBERSHIPAMOUNT as MembershipAmount,
                        t14.FNAME CurrencyName,t1.FId as Id, t1.FNUMBER as Number, t4.FNUMBER as CustomerNumber, t4.FNAME as CustomerName,t1.fActualDeclaredValue ActualDeclaredValue,
                        t1.FQTY as QTY,t1.FWEIGHT as Weight,t2.FCustomerId as CustomerId,t4.FCurrencyId as CurrencyId,t1.FSHIPPINGCHANNELID as ShippingChannelId,
                        t1.FGoodsNatureId,t1.FVolume as Volume,t1.FGoodsName as GoodsName,FDELIVERYCOMPANYID as DeliveryCompanyId,FISPAYMENT_D as IsPayment_D,
                        t3.FNUMBER  as ShippingMethodNumber,t3.FNAME as ShippingMethodName,t1.FSHIPPINGMETHODID as ShippingMethodId,t1.FBillRemarks BillRemarks,
                        t1.FRemarks as Remarks,t6.FNUMBER as ShippingChannelNumber,t6.FNAME as ShippingChannelName,t2.FFumigationCost as FumigationCost,t2.FEXTRALONGFEE EXTRALONGFEE,t2.FSURCHARGE SURCHARGE,t2.FOVERWEIGHTFEE OVERWEIGHTFEE,t9.FNAME STOCKNAME,t2.FCalRadio CalRadio,
                        t2.FWriteOffStatus as WriteOffStatus,t2.FWriteOffAmount as WriteOffAmount,t2.FFreight as Freight,t2.FTax as Tax,t2.FSST as SST,t2.FExtrasAmount as ExtrasAmount,t2.FID as FeeId,t2.FChargeVolume as ChargeVolume,
                        t2.FDELIVERYCHARGE as DeliveryCharge,t2.FPACKINGCHARGE as PackingCharge,t2.FSPECIALOPERATIONFEE as SpecialOperationFee,t2.FPAYCHARGE as PayCharge,t2.FTOTALAMOUNT as TotalAmount,
                         t1.FCUSTOMERVOLUME as CustomerVolume,t2.FUNITPRICE as UnitPrice,t2.FPREFERENTIALAMOUNT as  PreferentialAmount,t1.FTRACKNO as TrackNo,t2.FCOSTFREIGHT as CostFreight,
                        t2.FCustomsClearanceFee as CustomsClearanceFee,CONVERT(nvarchar,t1.FDELIVERYDATE,20) as DeliveryDate,t1.FSHIPMENTID as ShipmentId,t2.FINSURANCECOST as InsuranceCost,
                        t1.FCUSTNUMER as CustNumer,t1.FCOMPANYID as CompanyId,t7.FCOMPANYNAME as CompanyName,t1.FCONFIRMWEIGHT AS ConfirmWeight,t1.FCONFIRMVOLUME AS ConfirmVolume ,
                        t2.FPAYMENTSTATUS AS PaymentStatus,isnull(ct.SysmBOL,'RM') as SysmBOL,isnull(ct.BalanceAmount,0) as BalanceAmount ,t1.FMARKS as Marks,CONVERT(nvarchar,t1.FCreateDate,23)  as CreateDate,t1.FORDERTYPE AS OrderType,
                        t1.FStatus as Status,case when isnull(t1.FGROUPID,0)=0 then '否' else '是' end as IsGroup,t1.FGROUPID as GroupId,t11.FNAME as PostStationName,CONVERT(nvarchar,t1.FPACKEDDATE,20) PackedDate,
                        t1.FSALERID as SalerId,t8.FName as SalerName ,t1.FPAYMENTMETHOD PaymentMethod,t1.FVALUEADDEDSERVICES ValueAddedServices,t1.FEXPRESSBAG ExpressBag,
                        t1.FWOVENBAGS WovenBags,t1.FCARTONS Cartons,t1.FIsInsurance IsInsurance,t13.FINSIDENO InsideNO,t6.FBillingMethod BillingMethod,t2.FVOLUMEWEIGHT VolumeWeight,
                        t2.FACTUALPAYMENT ActualPayment,t2.FCOUPON as Coupon,t12.FName as PortName,t1.FStorageDate StorageDate,CONVERT(nvarchar,t2.FCREATEDATE,20) FeeCreateDate,
						CONVERT(varchar(100), t17.FLoadingDate, 20)  as LoadingDate ,CONVERT(varchar(100), t17.FSTARTDATE, 20) as StartDate, CONVERT(varchar(100), t17.FEstimatedArrivalDate, 20) as EstimatedArrivalDate,x.FNAME track_Name,t15.FOverweightPrice OverweightPrice,t15.FOverweightCount OverweightCount,t15.FForkliftFee as ForkliftFee
                         ,t1.FPostcode Postcode,t19.FAuditStatus AS AuditStatus {1}
                        from T_SAL_WAYBILL t1 left join T_SAL_WAYBILL_FEE t2 on t1.FID=t2.FWAYBILLID 
                        left join T_BD_SUPPORTINFO t3 on t1.FSHIPPINGMETHODID=t3.FID
                        left join T_BD_CUSTOMER t4 on t2.FCUSTOMERID=t4.FID 
                        left join V_BD_CustomerBalance ct on t2.FCUSTOMERID=ct.Id
                        left join T_BD_SHIPPINGCHANNELENTRY t6 on t1.FSHIPPINGCHANNELID=t6.FID
                        left join T_BD_COMPANY t7 on t1.FCOMPANYID=t7.FID
                        left join T_BD_STAFF t8 on t1.FSALERID=t8.FID
                        left join dbo.T_BD_WAREHOUSE AS t9 ON t9.FID = t1.FSTOCKID
                        left join T_SAL_GROUP t11 on t11.FID=t1.FGROUPID
                        left join T_BD_SUPPORTINFO t12 on t1.FPortId=t12.FID
                        left join T_SAL_WAYBILL_STATISTICS t13 on case when t1.FCombineNO <> ''then fCombineNO else t1.FID end=t13.FWAYBILLID
                        left join T_BD_CURRENCY t14 on t4.FCURRENCYID=t14.fid
                        left join t_sal_waybill_fee t15 on t1.FID=t15.FWAYBILLID --故意小写，避免下面置换掉
                        --left join T_SAL_CONTAINER_W t16 on t16.FWAYBILLID = t1.FID
						left join T_SAL_CONTAINER t17 on t17.FID = t13.FCONTAINERID_MAX
                        left join T_SAL_WAYBILL_R t18 on t18.FWAYBILLID = t1.FID
                                    AND EXISTS (
                                        SELECT 1 
                                        FROM T_AR_RECEIPT r
                                        WHERE r.FID = t18.FRECEIPTID
                                            AND r.FCUSTOMERID = t2.FCUSTOMERID
                                    )
                         left join T_AR_RECEIPT t19 on t19.FID = t18.FRECEIPTID 
                         {2}
                        where  {0}  and t1.FStatus in ('待出货','部分出货','已出货','待转大包','已转大包','已签收')   --and (t1.FCOMBINENO is null or t1.FCOMBINENO='')
                        and isnull(t1.FGROUPID,0)=0 and t2.FCUSTOMERTYPE<>'agent' 
                        order by t2.FCREATEDATE desc, t1.FId desc;", strWhere, strLuTeStockName, strLastTrackNo);
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.ToUpper().Contains("DL_"))
                        {
                            // The view exposes IsAgent and FeeId directly, so the agent filter
                            // uses them unqualified.
                            strWhere += string.Format(" and IsAgent = '是' and Isnull(FeeId,0)>0");
                        }
                        string strLuTeStockName = "";
                        if (userSession.LoginCompany == "陆特")
                        {
                            // Looks up the stock name by going back to the waybill table through
                            // its number.
                            strLuTeStockName = @",(select  ztc.FName from T_SAL_WAYBILL ztcWayBill left join T_BD_SUPPORTINFO ztc on ztc.FID=ztcWayBill.FLuTeStockId  where ztcWayBill.FNumber=a.Number) LuTeStockName ";
                        }
                        else if (userSession.LoginCompany == "Exteam" && (v_WayBillModel.FormNO == null || !v_WayBillModel.FormNO.ToUpper().Contains("DL_")))
                        {
                            // FormNO may be null in this branch, hence the explicit null check.
                            strLuTeStockName = @",a.SpecialOperationPrice,a.SpecialOperationUnit ";
                        }
                        // e maps the combine number, or the waybill's own id, to its statistics
                        // row for InsideNO, estimated arrival and latest container. f totals
                        // express bills, pieces and paid amount per waybill. g is the active
                        // write-off record for the waybill's customer and supplies PayTime and
                        // WriteOffDate.
                        strSql = string.Format(@"select a.ReceveCompany  ,t4.FISTAX ISTAX, isnull(CONVERT(nvarchar,a.ArrivalTime,20),'') ArrivalTime,t15.fTotalAmount FeeTotal,(t15.FTotalAmount-a.TOTALAMOUNT) Difference
                                ,t14.FNAME CurrencyName,g.FCREATEDATE PayTime,a.EXTRALONGFEE,a.SURCHARGE,a.OVERWEIGHTFEE,a.Id,a.Number,a.FeeCustomerNumber as CustomerNumber,a.FeeCustomerName as CustomerName,a.QTY,a.Weight,CombineNO,a.FeeCustomerId as CustomerId,a.GroupId,ActualDeclaredValue
                                                ,a.Volume,a.GoodsName,DeliveryCompanyId, IsPayment_D,a.StorageDate,a.PortName,a.BillingMethod
                                                ,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks,a.BillRemarks,
                                t15.FMembershipAmount AS MembershipAmount,t15.FMembershipDiscount as MembershipDiscount,t15.FIsForbidMembership as IsForbidMembership
                                                ,a.GoodsNatureId,IsCombine, a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,SST,ExtrasAmount,PrintFormatId,PrintFormatName,a.FeeId
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,e.InsideNO,a.CustomsClearanceFee
                                                ,isnull(f.ExpressBill,0) as ExpressBill,a.PackedDate,a.DeliveryDate,e.EstimatedArrivalDate,CustNumer,ExpressQTY
                                                ,a.ShipmentId ,InsuranceCost,FumigationCost,a.IsComplete,PickerName,a.CompanyName
                                                ,a.EXTRALONGFEE,a.SURCHARGE,a.OVERWEIGHTFEE,a.PortName,a.DestinationPortName,a.ShipmentName,a.ShipmentPortName,ConfirmWeight,ConfirmVolume,IsUnpack,PaymentStatus
                                                ,a.PaymentMethod  ,a.ValueAddedServices,a.ExpressBag,a.WovenBags,a.Cartons,a.IsInsurance
                                                ,case when isnull(a.GROUPID,0)=0 then '否' else '是' end as IsGroup,GroupId, PostStationName
                                                ,Coupon,ActualPayment,f.PaidAmount,FeeCreateDate,a.VolumeWeight,a.PackDate
                                                ,CONVERT(varchar(100), t17.FLoadingDate, 20)  as LoadingDate ,CONVERT(varchar(100), t17.FSTARTDATE, 20) as StartDate 
                                                ,CONVERT(varchar(100), t17.FEstimatedArrivalDate, 20) as EstimatedArrivalDate
                                                ,CONVERT(varchar(100), g.FCREATEDATE, 20) as WriteOffDate,t15.FPointsAmount PointsAmount
                                                ,a.OverweightPrice,a.OverweightCount,a.ForkliftFee,a.STOCKNAME,a.CalRadio
                                                {1}
                                                from V_SAL_WayBill_Fee  a 
                                                left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join (select FWAYBILLID,FEstimatedArrivalDate EstimatedArrivalDate,FInsideNO InsideNO,FCONTAINERID_MAX ContainerId from  T_SAL_WAYBILL_STATISTICS) e 
                                                on  case when a.CombineNO <> ''then a.CombineNO else a.Id end =e.FWAYBILLID
                                                left join (select count(FEXPRESSID) as ExpressBill,FWAYBILLID as BillId,sum(b.FPCS) as ExpressQTY,sum(isnull(FPaidAmount,0)) as PaidAmount from T_SAL_WayBill_E a 
                                                left join T_SAL_DeliveryExpress b  on a.FEXPRESSID=b.FId group by FWAYBILLID) f on f.BillId=a.Id  
                                                left join T_AR_WRITEOFFRECORDS g on g.FSRCID=a.id  and g.FDISABLESTATUS=0 and a.CustomerId=g.FCUSTOMERID
  
                                                left join T_BD_CUSTOMER t4 on a.customerid=t4.FID 
                                                left join T_BD_CURRENCY t14 on t4.FCURRENCYID=t14.fid
                                                left join t_sal_waybill_fee t15 on a.ID=t15.FWAYBILLID --故意小写，避免下面置换掉
                                                left join T_SAL_CONTAINER t17 on t17.FID = e.ContainerId
                                                where  {0}  and a.Status in ('待出货','部分出货','已出货','待转大包','已转大包','已签收')
                                                and isnull(GroupId,0)=0 and a.CustomerType<>'agent' -- and (a.COMBINENO is null or a.COMBINENO='')
                                                order by a.FeeCreateDate desc,a.Id desc,e.InsideNO;", strWhere, strLuTeStockName);
                    }
                    // Agent forms switch to the _A fee source. Replace is case-sensitive, so only
                    // the uppercase table name or the view name changes, and t15's lowercase
                    // t_sal_waybill_fee stays on the normal fee table.
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.ToUpper().Contains("DL_"))
                    {
                        if (v_WayBillModel.FormNO.ToUpper().Contains("DFK"))
                        {
                            strSql = strSql.Replace("T_SAL_WAYBILL_FEE", "T_SAL_WayBill_Fee_A");
                        }
                        else
                        {
                            strSql = strSql.Replace("V_SAL_WayBill_Fee", "V_SAL_WayBill_Fee_A");
                        }
                    }
                    // Paging is left to SqlHelper.MakeSqlPage, which returns the SQL to run and
                    // receives iCount by ref. The DFK call also passes the main table with its
                    // alias.
                    if (v_WayBillModel.FormNO != null && v_WayBillModel.FormNO.ToUpper().Contains("DFK"))
                    {
                        strSql = SqlHelper.MakeSqlPage(strSql, v_WayBillModel, conn, ref iCount, "T_SAL_WAYBILL t1", "");
                    }
                    else
                    {
                        strSql = SqlHelper.MakeSqlPage(strSql, v_WayBillModel, conn, ref iCount, "", "");
                    }

                    // Dapper binds @-parameters in the text, such as @Id, from same-named
                    // properties of v_WayBillModel. It maps result columns to V_WayBillModel by
                    // name, so a column alias matching no property is left unmapped.
                    lstOutInfor = conn.Query<V_WayBillModel>(strSql, v_WayBillModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Reached only after the query has run; count mode returns earlier.
            return lstOutInfor;
        }

        /// <summary>
        /// Quotes each comma-separated item for a SQL IN list: items are trimmed and single quotes
        /// doubled, so "5, O'K" gives '5','O''K'. An empty item becomes '', and a null value throws
        /// on Split.
        /// </summary>
        private static string ToSqlStringList(string value)
        {
            return string.Join(",", value.Split(',').Select(p => "'" + p.Trim().Replace("'", "''") + "'"));
        }
    }
}
