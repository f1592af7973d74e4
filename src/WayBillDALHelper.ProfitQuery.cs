/*
 * Runs the waybill profit statistics query and returns one page of rows. Several filter values are
 * moved off the incoming model and cleared before the model goes to GetSearchFormate, and are then
 * appended to the where text by hand, so the caller's model comes back changed. The where text is
 * built in a fixed order and placed into one SELECT. Per-company branches on LoginCompany add
 * columns, a default sort and a warehouse restriction. SqlHelper.MakeSqlPage then rewrites the
 * statement and fills the total count, and Dapper runs it with the model as the parameter object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.DAL.ToolClass;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {

        /// <summary>
        /// 查询运单利润数据(前端利润统计列表使用)
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryWayBillProfit(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            // The total row count that paging fills in goes into this local and is dropped, so
            // callers of this overload get only the rows.
            int iCount = 0;
            return QueryWayBillProfit(userSession, v_WayBillModel, ref iCount);
        }


        /// <summary>
        /// 查询利润统计列表
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        /// <param name="iCount"></param>
        /// <returns></returns>
        public static List<V_WayBillModel> QueryWayBillProfit(UserSession userSession, V_WayBillModel v_WayBillModel, ref int iCount)
        {
            // Starts empty and is replaced only by a completed Dapper query; any failure is
            // rethrown instead of returning this list.
            List<V_WayBillModel> lstResult = new List<V_WayBillModel>();

            try
            {
                // The sort is saved and cleared on the model. It is used only later, in the ORDER
                // BY of the outer select.
                string sortField = v_WayBillModel.SortField;
                v_WayBillModel.SortField = null;

                string currentCurrencyId = "";
                // The saved currency id is later run through long.Parse after Trim, so non-numeric
                // text throws FormatException.
                if (v_WayBillModel.CurrencyId != null && !string.IsNullOrWhiteSpace(v_WayBillModel.CurrencyId))
                {
                    // 临时将币种情况
                    currentCurrencyId = v_WayBillModel.CurrencyId;
                    v_WayBillModel.CurrencyId = null;
                }

                string numberlist = "";
                // The saved number list may be separated by commas or newlines; it becomes an IN
                // list further down.
                if (v_WayBillModel.lstNumber != null && !string.IsNullOrWhiteSpace(v_WayBillModel.lstNumber))
                {
                    numberlist = v_WayBillModel.lstNumber;
                    v_WayBillModel.lstNumber = null;
                }

                string InsideNO = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
                {
                    InsideNO = v_WayBillModel.InsideNO;
                    v_WayBillModel.InsideNO = null;
                }

                string Marks = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Marks))
                {
                    Marks = v_WayBillModel.Marks;
                    v_WayBillModel.Marks = null;
                }

                string CompanyId = "";
                // Company is cleared even when it is empty. A null or blank value simply skips the
                // company filter later.
                if (v_WayBillModel != null)
                {
                    CompanyId = v_WayBillModel.Company;
                    v_WayBillModel.Company = null;
                }

                string storageDate = "";
                // The storage date is expected as two dates joined by " - ", split apart further
                // down.
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.StorageDate))
                {
                    storageDate = v_WayBillModel.StorageDate;
                    v_WayBillModel.StorageDate = null;
                }
                // Shipment and port ids are cleared here and added back below as plain numeric
                // conditions.
                long? ShipmentId = v_WayBillModel.ShipmentId;
                v_WayBillModel.ShipmentId = null;

                long? PortId = v_WayBillModel.PortId;
                v_WayBillModel.PortId = null;

                //临时将感觉该造明细传的Customerid传入
                string WayBillCustomerid = "";
                // For forms whose number contains "DL_", a positive customer id becomes a
                // FeeCustomerId filter instead. Convert.ToInt64 throws on non-numeric text. The
                // same "DL_" test later switches the source view.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.ToUpper().Contains("DL_"))
                {
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId) && Convert.ToInt64(v_WayBillModel.CustomerId) > 0)
                    {
                        WayBillCustomerid = v_WayBillModel.CustomerId;
                        v_WayBillModel.CustomerId = null;
                    }
                }

                // Builds PKField and QueryField from whatever filter properties are still set on
                // the model.
                SearchFormateModel sfmModel = Library.CommonFunctionHelper.GetSearchFormate(v_WayBillModel);

                // "1=1" lets every later condition start with " and ", whether or not earlier ones
                // were added.
                string sWhere = " 1=1 ";
                string pagePWhere = " ";
                if (!string.IsNullOrWhiteSpace(sfmModel.PKField))
                {
                    // @Id is not formatted in here. It is bound at the Dapper call from the
                    // model's matching property.
                    sWhere += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(sfmModel.QueryField))
                    sWhere += " and " + sfmModel.QueryField;

                if (!string.IsNullOrWhiteSpace(storageDate))
                {
                    // Splitting on " - " with spaces keeps the hyphens inside each date intact.
                    // Text with no separator gives one element, and DateArry[1] then throws. The
                    // two DATEDIFF tests keep rows whose storage day falls between both dates
                    // inclusive, ignoring the time of day.
                    string[] DateArry = storageDate.Replace("'", "''").Split(new string[] { " - " }, StringSplitOptions.None);
                    sWhere += string.Format(@" and (DATEDIFF(dd,a.StorageDate,'{0}')<=0 and DATEDIFF(dd,a.StorageDate,'{1}')>=0 )
                                                ", DateArry[0], DateArry[1]);
                }

                // 由于开船日期和卸柜日，不是随着Waybill的单据日期字段变动而顺便带出，所以特殊处理
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    string[] arrDateField = v_WayBillModel.BegEndDate.Replace("'", "''").Split(new string[] { " - " }, StringSplitOptions.None);
                    // AND binds tighter than OR in SQL. A row matches when the container loading
                    // day is in range, or when it has no loading date and its delivery day is in
                    // range. This matches how the LoadingDate column is computed in the select.
                    sWhere += string.Format(@" and (DATEDIFF(dd,d.fLoadingDate,'{0}')<=0 and DATEDIFF(dd,d.fLoadingDate,'{1}')>=0 
                                                  or (DATEDIFF(dd,a.DeliveryDate,'{0}')<=0 and DATEDIFF(dd,a.DeliveryDate,'{1}')>=0 
                                                   and isnull(d.fLoadingDate,'')='' ))
                                                ", arrDateField[0], arrDateField[1]);
                }


                string keywordLetter = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // The keyword is wrapped in % and stays on the model, which is the parameter
                    // object at the Dapper call. GetKeywordsSearchCondition appends its condition
                    // to sWhere through ref.
                    v_WayBillModel.Keywords = string.Format("%{0}%", v_WayBillModel.Keywords);

                    keywordLetter = CommonFunctionDALHelper.GetKeywordsSearchCondition(v_WayBillModel.FormNO, ref sWhere);
                }

                if (ShipmentId.HasValue)
                {
                    // A long? formats as its digits, so only numeric text reaches the SQL.
                    sWhere += string.Format(" and a.ShipmentId={0}", ShipmentId);
                }

                if (PortId.HasValue)
                {
                    sWhere += string.Format(" and a.PortId={0}", PortId);
                }

                if (!string.IsNullOrWhiteSpace(currentCurrencyId))
                {
                    // FCurrencyId is left unqualified and resolves against the joined tables in
                    // the query below.
                    sWhere += string.Format(" and FCurrencyId={0}", long.Parse(currentCurrencyId.Trim()));
                }


                if (!string.IsNullOrEmpty(InsideNO))
                {
                    // Quotes are doubled so the value stays inside the literal. k is the
                    // statistics row joined on the waybill id.
                    sWhere += string.Format(" and k.FINSIDENO like '%{0}%'", InsideNO.Replace("'", "''"));
                }


                if (!string.IsNullOrEmpty(Marks))
                {
                    // One search text is matched as a substring against marks, waybill number and
                    // tracking number.
                    sWhere += string.Format(" and (a.Marks like '%{0}%' or a.Number like '%{0}%' or a.TrackNo like '%{0}%')", Marks.Replace("'", "''"));
                }


                if (userSession != null)
                {
                    // AllCompany is placed as-is into an IN list, limiting rows to the session's
                    // companies.
                    sWhere += string.Format(" and a.CompanyId in ({0}) ", userSession.AllCompany);
                }

                if (!string.IsNullOrWhiteSpace(CompanyId))
                {
                    // This second IN clause combines with the session list above, so only
                    // companies present in both remain.
                    sWhere += string.Format(" and a.CompanyId in ({0}) ", ToIdList(CompanyId));
                }

                if (!string.IsNullOrEmpty(numberlist))
                {
                    numberlist = numberlist.Replace("\n", ",");
                    // Example: "N1\nN2,N3" becomes "N1,N2,N3", then "N1','N2','N3". Inside the
                    // quotes this gives in ('N1','N2','N3'), tried against number, tracking number
                    // and marks.
                    sWhere += string.Format(" and (a.Number in ('{0}') or a.TrackNo in('{0}') or a.Marks in('{0}') )  ", numberlist.Replace("'", "''").Replace(",", "','"));
                }

                if (!string.IsNullOrEmpty(WayBillCustomerid))
                {
                    sWhere += string.Format(" and a.FeeCustomerId={0}", Convert.ToInt64(WayBillCustomerid));
                }

                if (string.IsNullOrWhiteSpace(sortField))
                {
                    // With no sort supplied, two login companies sort by freight-set time and then
                    // id, and all others by id alone, newest first.
                    if ((userSession.LoginCompany == "gartemex") || (userSession.LoginCompany == "lorrevik"))
                    {
                        sortField = " SetFreightTime desc ,Id desc ";
                    }
                    else
                    {
                        sortField = "  Id desc ";
                    }
                }

                // Only letters, digits, whitespace, underscore, comma, dot and brackets pass, so
                // "Id desc, Number" is accepted. Any other character, for example ";", throws
                // ArgumentException before any SQL runs.
                if (sortField.Any(c => !(char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) || c == '_' || c == ',' || c == '.' || c == '[' || c == ']')))
                {
                    throw new ArgumentException("Invalid sort field.", "SortField");
                }

                string sSST = "";
                // The SST column goes into slot {5}, right after a.PaymentDate. It carries its own
                // trailing comma so the next column still follows correctly.
                if ((userSession.LoginCompany == "gartemex") || (userSession.LoginCompany == "Quasadex") ||
                    (userSession.LoginCompany == "lorrevik"))
                {
                    sSST = " t15.FSST SST,";
                }

                //库仓位名称列
                string WarehouseNameQuery = "";
                // This extra column goes into slot {1}, after the last selected column, so it
                // begins with a comma.
                if (userSession.LoginCompany == "prineza")
                {
                    WarehouseNameQuery = $@",(select  ztc.FName from T_SAL_WAYBILL ztcWayBill left join T_BD_SUPPORTINFO ztc on ztc.FID=ztcWayBill.FLuTeStockId  where ztcWayBill.FNumber=a.Number) LuTeStockName ";
                }

                //查询当前单据自定义的默认流程状态
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref sWhere);

                // The same connection serves the paging step and the query, and is disposed when
                // the block ends.
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    #region 处理角色组与仓库关系
                    // FSTOCK holds comma-separated warehouse ids. For example, "3,7" becomes
                    // "<i>3</i><i>7</i>", whose nodes yield 3 and 7. A waybill is kept only when
                    // one of those warehouses has the same name as its stock entry. This is
                    // appended before the SQL text is formatted, so it lands inside {0}.
                    if (userSession.LoginCompany == "prineza")
                    {
                        // The user's warehouses filter the rows in SQL, before the page is taken.
                        sWhere += $@" and exists (select 1 from T_BD_STAFF s
                                        cross apply (select cast('<i>' + replace(s.FSTOCK, ',', '</i><i>') + '</i>' as xml)) x(XmlCol)
                                        cross apply x.XmlCol.nodes('/i') T(c)
                                        join T_BD_WAREHOUSE w on w.FID = T.c.value('.', 'INT')
                                        where s.FID = {userSession.UserId}
                                          and w.FNAME = (select ztc.FName from T_SAL_WAYBILL ztcWayBill left join T_BD_SUPPORTINFO ztc on ztc.FID=ztcWayBill.FLuTeStockId where ztcWayBill.FNumber=a.Number)) ";
                    }
                    #endregion

                    // The inner select is wrapped as lastData so ORDER BY can use output aliases.
                    // Profit is ActualPayment minus the cost total from j. Arrears is 0 when
                    // PaymentStatus equals TransferredAgent, otherwise ActualPayment minus
                    // WriteOffAmount. The express-number column joins the numbers with FOR XML
                    // PATH, and STUFF strips the leading comma.
                    string sql = string.Format(@" select * from (
                                                    select   
                                                     case when ISNULL(tt.DeliveryExpressDate,'')='' then '' else CONVERT(varchar(100), tt.DeliveryExpressDate, 20) end  DeliveryExpressDate,
                                                    a.RECEVECOMPANY,a.PaymentDate,{5}
                                                    a.SetFreightTime,t15.FTotalAmount FeeTotal,(t15.FTotalAmount-a.TotalAmount) Difference ,d.fLadingNo LadingNo,m.FNAME ShipmentName,
isnull( stuff((
select ',' +t1.FEXPRESSNO  from T_SAL_WAYBILL_E t0 left join T_SAL_DELIVERYEXPRESS t1 on t0.FEXPRESSID=t1.FID   where t0.FWAYBILLID = a.ID for xml path('')),1,1,''),'') '快递单号'
                                                    ,case when ISNULL(d.FLoadingDate,'')='' then CONVERT(varchar(100), a.DeliveryDate, 20)  else CONVERT(varchar(100), d.FLOADINGDATE, 20) end as LoadingDate,
                                                    CONVERT(varchar(100), d.FSTARTDATE, 20)  as StartDate,d.FCMHC CMHC,l.FName DestinationPortName,
                                                    d.FCabinetType CabinetType,n.FNAME CabinetTypeName, CONVERT(varchar(100), d.FEstimatedArrivalDate, 20)  as EstimatedArrivalDate,
                                                    a.Id,a.Number,FeeCustomerNumber CustomerNumber,a.FeeCustomerName CustomerName
                                                    , h.QTY TQTY, a.QTY as QTY,h.Weight TWeight, a.Weight as Weight ,h.Volume TVolume, a.Volume as Volume
                                                    ,CombineNO,a.FeeCustomerId CustomerId,f.FCURRENCYID,g.FNAME as CurrencyName,a.GoodsNatureName,a.Status,a.Remarks,a.CustRemarks
                                                   ,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,STOCKNAME
                                                    ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                    ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,a.PortName
                                                    ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                             
                                                    ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId,a.ActualPayment
                                                    ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,(ActualPayment-j.FTOTALAMOUNT) as Profit,CustomsClearanceFee,FumigationCost
                                                    ,case when PaymentStatus='{3}' then 0 else (ActualPayment-WriteOffAmount) end as Arrears
                                                    ,e.ExternalNO,k.FINSIDENO InsideNO,PackedDate,a.DeliveryDate,a.BillRemarks,PaymentStatus,InsuranceCost,a.PackDate
                                                    ,(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost+CustomsClearanceFee-a.PreferentialAmount) as OtherTotalCost,CustNumer
                                                    ,j.FTOTALAMOUNT as TotalCost,a.CompanyName,a.FeeId,g.FNumber as CurrencyNumber,a.StorageDate,a.PsRemarks,p.Fname as Deliver,
                                                    staff.FNAME CustServiceName, a.ActualTotalCost, a.ActualProfit,h.InvoiceNo
                                                    {1}
                                                    from V_SAL_WayBill_FEE a 
                                                    left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                    left join (select t3.FWAYBILLID,max(t3.FCONTAINERID) ContainerId,  STUFF((select ',' + t1.FExternalNO from 
                                                    T_SAL_Container t1 left join T_SAL_Container_W t2 on t2.FCONTAINERID=t1.FID where t2.FWAYBILLID=t3.FWAYBILLID for xml path('')),1,1,'') as ExternalNO
	                                                from  T_SAL_Container_W t3 group by t3.FWAYBILLID ) e on a.Id=e.FWAYBILLID	                                                  
                                                    left join T_BD_CUSTOMER f on f.FID=a.CustomerId
                                                    left join T_BD_STAFF staff on staff.FID=f.FCUSTSERVICEID
                                                    left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                    ,max(FINVOICENO) InvoiceNo
                                                    from T_SAL_CONTAINER_W  group by FWAYBILLID) as h on h.FWAYBILLID=a.Id 
                                                    left Join T_BD_CURRENCY g on f.FCURRENCYID=g.FID left join T_SAL_WayBill_C j on j.FWAYBILLID=a.Id
                                                    left join T_SAL_WAYBILL_STATISTICS k on a.Id=k.FWAYBILLID 
                                                    left join T_SAL_Container d on d.fId=k.FCONTAINERID_MAX   left join T_BD_SUPPORTINFO l on l.fid=a.PortId
                                                    left join T_BD_SUPPORTINFO m on m.fid=a.ShipmentId
                                                    left join T_BD_SUPPORTINFO n on n.FID=d.FCabinetType
                                                    left join T_BD_SUPPORTINFO p on d.FDELIVER = p.FID
                                                    left join t_sal_waybill_fee t15 on a.ID=t15.FWAYBILLID --故意小写，避免下面置换掉
                                                    left join (	select t16.FWAYBILLID,max(t17.FSTORAGEDATE) 'DeliveryExpressDate' from 
													T_SAL_WAYBILL_E t16 
													left join T_SAL_DELIVERYEXPRESS  t17 on t16.FEXPRESSID=t17.FID											
												    group by t16.FWAYBILLID) tt on tt.FWAYBILLID=a.Id
                                                    where  {0} ) lastData order by {4} ", sWhere, WarehouseNameQuery, pagePWhere, PaymentStatus.TransferredAgent, sortField, sSST);
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.FormNO) && v_WayBillModel.FormNO.ToUpper().Contains("DL_"))
                    {
                        // String.Replace is case-sensitive. It turns V_SAL_WayBill_FEE into
                        // V_SAL_WayBill_FEE_A, but leaves the lowercase t_sal_waybill_fee join and
                        // the uppercase T_SAL_ table names untouched.
                        sql = sql.Replace("_SAL_WayBill_FEE", "_SAL_WayBill_FEE_A");
                    }

                    // MakeSqlPage gets the finished statement, the model and the open connection,
                    // returns the SQL that is actually run, and writes the total row count into
                    // iCount through ref.
                    sql = SqlHelper.MakeSqlPage(sql, v_WayBillModel, connection, ref iCount, "", "");


                    // Dapper maps result columns to V_WayBillModel properties by name and binds
                    // @-parameters such as @Id from the model's properties.
                    lstResult = connection.Query<V_WayBillModel>(sql, v_WayBillModel).ToList();
                }


            }
            catch (Exception ex)
            {
                // Any failure from building or running the query reaches the caller as an
                // exception; no partial list is returned.
                throw ex;
            }

            // Holds the page of rows read by Dapper, or an empty list if the query matched
            // nothing.
            return lstResult;
        }
  
    }
}
