/*
 * Builds Excel statement files from waybill data and returns the generated file name, which
 * carries no directory. Each method queries SQL Server through Dapper, fills a model or list, and
 * picks a template path under the configured export root. It then calls the matching ExcelHeper
 * writer to produce a timestamped .xlsx in the export directory. ExportStatement selects waybills
 * by number. ExportAccountStatement builds a customer statement whose query, template and writer
 * depend on userSession.LoginCompany, and ExportAccountStatement_FS_KY builds a per-volume-line
 * statement from its own dynamic filter; both then pass the exported waybill ids to
 * ExportAccountStatementState.
 */
namespace MIROVIA.Services.LY.DAL
{
    using Dapper;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Dynamic;
    using System.Linq;
    using System.Runtime.Caching;
    using System.Web;
    using MIROVIA.Services.LY.DAL.ToolClass;
    using MIROVIA.Services.LY.Library;
    using MIROVIA.Services.LY.Model;

    public partial class WayBillDALHelper
    {

        /// <summary>
        /// 导出对账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static string ExportStatement(UserSession userSession, ExportWaybill v_WayBillModel)
        {
            string fileName = "";
            try
            {
                List<V_WayBillModel> wlist = new List<V_WayBillModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The query aliases every column to a V_WayBillModel property name so Dapper
                    // can map rows by name. The FOR XML PATH('') subquery joins the express
                    // numbers as ",A,B", and STUFF(...,1,1,'') removes the leading comma to give
                    // "A,B". LoadingDate falls back to the waybill DeliveryDate when the container
                    // has no loading date. Arrears is 0 when PaymentStatus equals the literal
                    // passed as {0}; otherwise it is ActualPayment minus WriteOffAmount.
                    string sqlWayBill = string.Format(
                         @" select * from (
                                                    select   
                                                     case when ISNULL(tt.DeliveryExpressDate,'')='' then '' else CONVERT(varchar(100), tt.DeliveryExpressDate, 20) end  DeliveryExpressDate,
                                                    a.RECEVECOMPANY,a.PaymentDate,
                                                    a.SetFreightTime,t15.FTotalAmount FeeTotal,(t15.FTotalAmount-a.TotalAmount) Difference ,d.fLadingNo LadingNo,m.FNAME ShipmentName,
isnull( stuff((
select ',' +t1.FEXPRESSNO  from T_SAL_WAYBILL_E t0 left join T_SAL_DELIVERYEXPRESS t1 on t0.FEXPRESSID=t1.FID   where t0.FWAYBILLID = a.ID for xml path('')),1,1,''),'') '快递单号'
                                                    ,case when ISNULL(d.FLoadingDate,'')='' then CONVERT(varchar(100), a.DeliveryDate, 20)  else CONVERT(varchar(100), d.FLOADINGDATE, 20) end as LoadingDate,
                                                    CONVERT(varchar(100), d.FSTARTDATE, 20)  as StartDate,d.FCMHC CMHC,l.FName DestinationPortName,
                                                    d.FCabinetType CabinetType,n.FNAME CabinetTypeName, CONVERT(varchar(100), d.FEstimatedArrivalDate, 20)  as EstimatedArrivalDate,
                                                    a.Id,a.Number,FeeCustomerNumber CustomerNumber,a.FeeCustomerName CustomerName
                                                    , h.QTY TQTY, a.QTY as QTY,h.Weight TWeight, a.Weight as Weight ,h.Volume TVolume, a.Volume as Volume
                                                    ,CombineNO,a.FeeCustomerId CustomerId,f.FCURRENCYID,g.FNAME as CurrencyName,a.GoodsNatureName,a.Status,a.Remarks,a.CustRemarks
                                                   ,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId
                                                    ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                    ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,a.PortName
                                                    ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                             
                                                    ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId,a.ActualPayment
                                                    ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,(ActualPayment-j.FTOTALAMOUNT) as Profit,CustomsClearanceFee,FumigationCost
                                                    ,case when PaymentStatus='{0}' then 0 else (ActualPayment-WriteOffAmount) end as Arrears
                                                    ,e.ExternalNO,k.FINSIDENO InsideNO,PackedDate,a.DeliveryDate,a.BillRemarks,PaymentStatus,InsuranceCost,a.PackDate
                                                    ,(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost+CustomsClearanceFee-a.PreferentialAmount) as OtherTotalCost,CustNumer
                                                    ,j.FTOTALAMOUNT as TotalCost,a.CompanyName,a.FeeId,g.FNumber as CurrencyNumber,a.StorageDate,a.PsRemarks
                                                    from V_SAL_WayBill_FEE a 
                                                    left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                     left join (select t3.FWAYBILLID,max(t3.FCONTAINERID) ContainerId,  STUFF((select ',' + t1.FExternalNO from 
                                                     T_SAL_Container t1 left join T_SAL_Container_W t2 on t2.FCONTAINERID=t1.FID where t2.FWAYBILLID=t3.FWAYBILLID for xml path('')),1,1,'') as ExternalNO
	                                                    from  T_SAL_Container_W t3 group by t3.FWAYBILLID ) e on a.Id=e.FWAYBILLID
	                                                  
                                                    left join T_BD_CUSTOMER f on f.FID=a.CustomerId
                                                    left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                    from T_SAL_CONTAINER_W  group by FWAYBILLID) as h on h.FWAYBILLID=a.Id 
                                                    left Join T_BD_CURRENCY g on f.FCURRENCYID=g.FID left join T_SAL_WayBill_C j on j.FWAYBILLID=a.Id
                                                    left join T_SAL_WAYBILL_STATISTICS k on a.Id=k.FWAYBILLID 
                                                    left join T_SAL_Container d on d.fId=k.FCONTAINERID_MAX   left join T_BD_SUPPORTINFO l on l.fid=a.PortId
                                                    left join T_BD_SUPPORTINFO m on m.fid=a.ShipmentId
                                                    left join T_BD_SUPPORTINFO n on n.FID=d.FCabinetType
                                                    left join t_sal_waybill_fee t15 on a.ID=t15.FWAYBILLID --故意小写，避免下面置换掉
                                                    left join (	select t16.FWAYBILLID,max(t17.FSTORAGEDATE) 'DeliveryExpressDate' from 
															T_SAL_WAYBILL_E t16 
															left join T_SAL_DELIVERYEXPRESS  t17 on t16.FEXPRESSID=t17.FID							
														    group by t16.FWAYBILLID) tt on tt.FWAYBILLID=a.Id
                                                    where a.Number in @Numbers ) lastData order by Id desc ",
                         "已转代理");
                    // Dapper expands the WaybillIds list into an IN list for @Numbers. The values
                    // are matched against a.Number rather than a.Id, and the rows come back
                    // ordered by Id descending.
                    wlist = conn.Query<V_WayBillModel>(sqlWayBill, new { Numbers = v_WayBillModel.WaybillIds }).ToList();
                }
                string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string exportPath = $@"{exportFilePath}\{ExportFilePath.ExportPath}";
                // The directory cleanup runs before the new file is written, so the file produced
                // by this call is not affected by it.
                FileHelper.DeleteSpecialDirectoryData(exportPath, 5);
                // The name is a 14-digit second-resolution timestamp, so two exports in the same
                // second get the same name and path.
                fileName = $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                string _uploadFilePath = $@"{exportFilePath}\{ExportFilePath.StatementTemplate}";//模型文件
                // The template is read from _uploadFilePath and the output goes to exportPath.
                // Only the bare file name is returned, so callers must rebuild the full path from
                // the same export settings.
                ExcelHeper.ExportStatement(userSession, wlist, _uploadFilePath, $@"{exportPath}\{fileName}");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileName;
        }


        /// <summary>
        /// 导出客户对账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static string ExportAccountStatement(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            string fileName = "";
            try
            {
                // Both checks run before any query. A missing customer or a blank date range stops
                // the export with a message exception.
                if (v_WayBillModel == null || string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId))
                {
                    throw new Exception("导出对账单必须选择一个客户！");
                }
                if (string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    throw new Exception("请选择时间范围！");
                }
                AccountStatementModel accountStatementModel = new AccountStatementModel() { };
                List<V_WayBillModel> wlist = new List<V_WayBillModel>();
                List<V_WayBillModel_WQ> wlist_wq = new List<V_WayBillModel_WQ>();
                //时间范围
                string WQReceDate = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    // The range must be two parts joined by " - ". "A - B" becomes the label "A至B
                    // ", while a value without the separator makes strBegEndDate[1] throw
                    // IndexOutOfRangeException. The label is only shown in the sheet and does not
                    // filter any query here.
                    string[] strBegEndDate = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    WQReceDate += $"{strBegEndDate[0]}至{strBegEndDate[1]} ";
                }
                accountStatementModel.BegEndDate = WQReceDate;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // QueryWayBillProfit applies the caller's filters. The branches below either
                    // add a second, id-based result (wlist_wq) or replace wlist with an id-based
                    // one.
                    wlist = QueryWayBillProfit(userSession, v_WayBillModel);
                    if (userSession.LoginCompany == "WQ"|| userSession.LoginCompany=="泛亚")
                    {
                        // The Id strings of the first result are the input for the per-company
                        // by-id queries. For these two companies wlist is kept as it is, and
                        // wlist_wq is handed to their writers later.
                        List<string> wqids = wlist.Select(x => x.Id.ToString()).ToList();
                        BatchWaybillModel wqid = new BatchWaybillModel() { WaybillIds = wqids };
                        switch (userSession.LoginCompany)
                        {
                            case "泛亚":
                                wlist_wq = QueryWayBillProfitByIds_FANYA(userSession, wqid);
                                break;
                            default:
                                wlist_wq = QueryWayBillProfitByIds_WQ(userSession, wqid);
                                break;
                        }

                        
                    }
                    else if (userSession.LoginCompany == "蓝翼" )
                    {
                        List<string> wqids = wlist.Select(x => x.Id.ToString()).ToList();
                        BatchWaybillModel wqid = new BatchWaybillModel() { WaybillIds = wqids };
                        // For this company the main list itself is replaced. The empty check
                        // further down therefore tests the replaced list.
                        wlist = QueryWayBillProfitByIds_LY(userSession, wqid);
                    }

                    string strSupplier = $"select CompanyName from V_BD_PeersInfo where CustomerId=@CustomerId";
                    // QueryFirstOrDefault returns null when the customer has no row in
                    // V_BD_PeersInfo, and the template then receives a null company name.
                    var companyName = conn.QueryFirstOrDefault<string>(strSupplier,new {CustomerId=v_WayBillModel.CustomerId });
                    accountStatementModel.CompanyName = companyName;


                    // This check must come before wlist[0] is read for the file name, bank lookup
                    // and template choice; without it an empty result would throw an index error
                    // instead of the message.
                    if (wlist.Count<=0)
                    {
                        throw new Exception("没有查相关对账单！");
                    }
                    string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string exportPath = $@"{exportFilePath}\{ExportFilePath.ExportPath}";
                    string _uploadFilePath = $@"{exportFilePath}\{ExportFilePath.AccountStatementTemplate}";
                    if (userSession.LoginCompany == "闽菲")
                    {
                        string sqlCust = $"select ShortCompanyName from V_BD_Customer where Id=@CustomerId";
                        string customerName = conn.QueryFirstOrDefault<string>(sqlCust, new {CustomerId= v_WayBillModel.CustomerId
                         });                        
                        // The template is switched only when the customer's short name equals one
                        // fixed value. Any other name, or no row at all, keeps the default
                        // template.
                        if (!string.IsNullOrWhiteSpace(customerName) && customerName == "菲速国际")
                        {
                            _uploadFilePath = $@"{exportFilePath}\{ExportFilePath.AccountStatementTemplate_fs}";
                        }
                }
                FileHelper.DeleteSpecialDirectoryData(exportPath, 5);
                    //偏离对账模板
                    var customName = ExcelHeper.RemoveSpecialCharacter(wlist[0].CustomerName,"-");
                    customName = customName.LastOrDefault() != '-' ? (customName + "-") : customName;
                    fileName = customName+$"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";                  
                    accountStatementModel.v_WayBillModels = wlist;

                    foreach (var item in accountStatementModel.v_WayBillModels)
                    { 
                        // Remarks is overwritten in place on every waybill object with the
                        // assembled customer remark before any writer runs, so the writers see the
                        // assembled text and not the stored remark.
                        item.Remarks = assembleCustRemarkToWayBillProfit(item);
                    } 
                    if (userSession.LoginCompany == "闽菲")
                    { 
                        ExcelHeper.ExportAccountStatement_MF(userSession, _uploadFilePath,$@"{exportPath}\{fileName}", accountStatementModel, null);
                    }
                    else if (userSession.LoginCompany == "亚泽")
                    {                         
                        ExcelHeper.ExportAccountStatement_YZ(userSession, _uploadFilePath, $@"{exportPath}\{fileName}", accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "磊鑫")
                    {
                        // Some branches replace the template chosen above with a fixed relative
                        // path under the export root. In those branches the configured and
                        // customer-specific templates are ignored.
                        _uploadFilePath = $@"{exportFilePath}\{"Template\\LX_账单.xlsx"}";
                        ExcelHeper.ExportAccountStatement_LX(userSession, _uploadFilePath, $@"{exportPath}\{fileName}", accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "威达" || userSession.LoginCompany == "Exteam")
                    {
                        _uploadFilePath = $@"{exportFilePath}\{"Template\\WD_账单.xlsx"}";
                        //按所属公司使用不同的模板
                        var jiYaInfo = CommonCache.GetCompanyInfo("极亚");
                        long jiYaID = 0;
                        // jiYaID stays 0 when the company lookup fails or returns no positive Id,
                        // and the default template then stays in use. Only the first waybill's
                        // CompanyId decides the template for the whole file.
                        if (jiYaInfo != null && jiYaInfo.Id != null && jiYaInfo.Id > 0)
                        {
                            jiYaID = jiYaInfo.Id.ToInt();
                            if (accountStatementModel.v_WayBillModels[0].CompanyId == jiYaID)
                            {
                                _uploadFilePath = $@"{exportFilePath}\{"Template\\威达极亚国际对账单模板.xlsx"}";
                            }
                        }
                        
                        ExcelHeper.ExportAccountStatement_WD(userSession, _uploadFilePath, $@"{exportPath}\{fileName}", accountStatementModel);
                    }
                    else if (userSession.LoginCompany == "WQ")
                    { 
                        // The bank details are looked up from the first waybill's Number and apply
                        // to the whole statement.
                        var bank = QueryWayBillBank(userSession, accountStatementModel.v_WayBillModels[0].Number);                        
                        ExcelHeper.ExportAccountStatement_WQ(userSession, _uploadFilePath, $@"{exportPath}\{fileName}", accountStatementModel, wlist_wq, bank);
                    }
                    else if (userSession.LoginCompany == "泛亚")
                    {
                        var bank = QueryWayBillBank(userSession, accountStatementModel.v_WayBillModels[0].Number);
                        _uploadFilePath = $@"{exportFilePath}\{"Template\\泛亚账单模板.xlsx"}";
                        ExcelHeper.ExportAccountStatement_TALNEFEN(userSession, _uploadFilePath, $@"{exportPath}\{fileName}", accountStatementModel, wlist_wq, bank);
                    }
                    else if (userSession.LoginCompany == "蓝翼")
                    {
                        ExcelHeper.ExportAccountStatement_LY(userSession, _uploadFilePath, $@"{exportPath}\{fileName}", accountStatementModel);
                    }                    
                    else if (userSession.LoginCompany == "诚邦" )
                    {
                        // This writer receives null and two false flags, unlike the other writers,
                        // which take only the statement model.
                        ExcelHeper.ExportAccountStatement_ZT(userSession, _uploadFilePath, $@"{exportPath}\{fileName}", accountStatementModel, null, false, false);
                    }
                    else
                    {
                        ExcelHeper.ExportAccountStatement(userSession, _uploadFilePath, $@"{exportPath}\{fileName}", accountStatementModel);
                    }
                    
                    // A null Id becomes 0 through GetValueOrDefault. The state update runs only
                    // after the writer returns, so any exception earlier leaves the waybills'
                    // state untouched.
                    var waybillIDs = wlist.Select(i => i.Id.GetValueOrDefault()).ToList();
                    ExportAccountStatementState(waybillIDs);

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileName;
        }


        /// <summary>
        /// 导出客户对账单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static string ExportAccountStatement_FS_KY(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            string fileName = "";
            try
            { 
                // This variant reads one row per volume line and has no customer or date-range
                // validation. The BegEndDate label is built the same way as in
                // ExportAccountStatement and has the same " - " format requirement.
                AccountStatement_MF_KY accountStatementModel = new AccountStatement_MF_KY() { }; 
                //时间范围
                string WQReceDate = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    string[] strBegEndDate = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    WQReceDate += $"{strBegEndDate[0]}至{strBegEndDate[1]} ";
                }
                accountStatementModel.BegEndDate = WQReceDate;

                string currencyId = "";
                // Each special filter value is copied into a local variable and cleared on the
                // model before the model goes to GetSearchFormate and DynamicParameters. The value
                // is then applied only through its own condition added below. The caller's object
                // is mutated as a result.
                if (v_WayBillModel.CurrencyId != null && !string.IsNullOrWhiteSpace(v_WayBillModel.CurrencyId))
                {
                    currencyId = v_WayBillModel.CurrencyId;
                    v_WayBillModel.CurrencyId = null;
                }

                string lstNumber = "";
                if (v_WayBillModel.lstNumber != null && !string.IsNullOrWhiteSpace(v_WayBillModel.lstNumber))
                {
                    lstNumber = v_WayBillModel.lstNumber;
                    v_WayBillModel.lstNumber = null;
                }

                string billId = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.BillId))
                {
                    billId = v_WayBillModel.BillId;
                    v_WayBillModel.BillId = null;
                }
                string marks = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Marks))
                {
                    marks = v_WayBillModel.Marks;
                    v_WayBillModel.Marks = null;
                }
                string company = "";
                if (v_WayBillModel != null )
                {
                    company = v_WayBillModel.Company;
                    v_WayBillModel.Company = null;
                }
                string dates = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.StorageDate))
                {
                    dates = v_WayBillModel.StorageDate;
                    v_WayBillModel.StorageDate = null;
                }
                // The two port ids are cleared the same way and are later written into the SQL as
                // numeric literals.
                long? portid = v_WayBillModel.ShipmentId;
                v_WayBillModel.ShipmentId = null;
                long? destinationPortId = v_WayBillModel.PortId;
                v_WayBillModel.PortId = null;

                SearchFormateModel formateModel = CommonFunctionHelper.GetSearchFormate(v_WayBillModel);
                // "1=1" lets every later condition be appended uniformly with " and ".
                string queryWayBill = $" 1=1 ";
                // RemoveUnused makes Dapper send only the model properties that the final SQL text
                // references as parameters.
                DynamicParameters queryParameters = new DynamicParameters(v_WayBillModel) { RemoveUnused = true };
                // A primary-key field limits the query to @Id. Otherwise QueryField gets the
                // "sw.F" column prefix: "Number=@Number and Status=@Status" would become " and
                // sw.FNumber=@Number and sw.FStatus=@Status".
                if (!string.IsNullOrWhiteSpace(formateModel.PKField))
                {
                    queryWayBill += $" and sw.FId=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(formateModel.QueryField))
                    queryWayBill += $" and  sw.F" + formateModel.QueryField.Replace("and ", "and sw.F");
                if (!string.IsNullOrWhiteSpace(dates))
                {
                    string[] strDates = dates.Split(new string[] { " - " }, StringSplitOptions.None);
                    // DATEDIFF in days ignores the time of day. <=0 against the start keeps
                    // storage dates on or after the start day, and >=0 against the end keeps those
                    // on or before the end day, so both ends are inclusive.
                    queryWayBill += $@" and (DATEDIFF(dd,sw.FStorageDate,@QryStorageDateBeg)<=0 and DATEDIFF(dd,sw.FStorageDate,@QryStorageDateEnd)>=0 )
                                                ";
                    queryParameters.Add("QryStorageDateBeg", strDates[0]);
                    queryParameters.Add("QryStorageDateEnd", strDates[1]);
                }
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // The keywords are wrapped in % for LIKE matching. GetKeywordsSearchCondition
                    // appends its condition to queryWayBill through the ref argument.
                    v_WayBillModel.Keywords = $"%{v_WayBillModel.Keywords}%";
                    string groupKeywords = CommonFunctionDALHelper.GetKeywordsSearchCondition(v_WayBillModel.FormNO, ref queryWayBill);
                }
                if (portid.HasValue)
                {
                    queryWayBill += $" and sw.FShipmentId={portid}";
                }
                if (destinationPortId.HasValue)
                {
                    queryWayBill += $" and sw.FPortId={destinationPortId}";
                }
                if (!string.IsNullOrWhiteSpace(currencyId))
                {
                    queryWayBill += $" and bc.FCurrencyId=@QryCurrencyId";
                    queryParameters.Add("QryCurrencyId", currencyId);
                }
                if (!string.IsNullOrWhiteSpace(marks))
                {
                    queryWayBill += $" and (sw.FMarks like @QryMarks or sw.FNumber like @QryMarks or sw.FTrackNo like @QryMarks)";
                    queryParameters.Add("QryMarks", $"%{marks}%");
                }
                if (userSession != null)
                {
                    // The session's AllCompany value is placed directly inside the IN (...) text,
                    // so it must already be a comma-separated list of ids.
                    queryWayBill += $" and sw.FCompanyId in ({userSession.AllCompany}) ";
                }
                if (!string.IsNullOrWhiteSpace(company))
                {
                    queryWayBill += $" and sw.FCompanyId in @QryCompanyIds ";
                    // Dapper expands the split array into one parameter per element. "1,2"
                    // therefore becomes an IN list of two values, and this narrows the session
                    // company restriction above.
                    queryParameters.Add("QryCompanyIds", company.Split(','));
                }
                if (!string.IsNullOrWhiteSpace(lstNumber))
                {
                    // Newlines are turned into commas so a pasted one-per-line list and a comma
                    // list split the same way. Each piece is matched against number, tracking
                    // number and marks.
                    lstNumber = lstNumber.Replace("\n", ",");
                    queryWayBill += $" and (sw.FNumber in @QryNumbers or sw.FTrackNo in @QryNumbers or sw.FMarks in @QryNumbers )  ";
                    queryParameters.Add("QryNumbers", lstNumber.Split(','));
                }
                if (!string.IsNullOrWhiteSpace(billId))
                {
                    queryWayBill += $" and sw.FID in @QryBillIds   ";
                    queryParameters.Add("QryBillIds", billId.Split(','));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Rows come from T_SAL_WAYBILL_V, so a waybill with several volume lines
                    // produces several rows that share the same WayBillId and fee fields.
                    string sqlVolume = $@"select  sw.FID WayBillId, sw.FMARKS Marks, CONVERT(nvarchar,sw.FSTORAGEDATE,20)as StorageDate,sw.FNUMBER Number,bs.FNAME GoodsNatureName,bc.FNAME CustomerName
                        ,swv.FQTY QTY,swv.FGOODSNAME GoodsName,swv.FWEIGHT Weight,swv.FLENGTH Length,swv.FWIDTH Width,swv.FHEIGHT Height,swv.FVOLUME Volume,swv.FREMARKS Remarks
                        ,fee.FUNITPRICE UnitPrice,sw.FREMARKS  WaybillRemarks,fee.FFreight Freight,fee.FChargeVolume ChargeVolume
                            from T_SAL_WAYBILL_V swv 
                        left join T_SAL_WAYBILL sw on sw.FID=swv.FWAYBILLID
                        left join T_SAL_WAYBILL_FEE fee on fee.FWAYBILLID=swv.FWAYBILLID
                        left join T_BD_CUSTOMER bc on bc.FID=sw.FCUSTOMERID
                        left join T_BD_SUPPORTINFO bs on bs.FID=sw.FGOODSNATUREID
                         where {queryWayBill}   ";
                    accountStatementModel.WaybillVoluemList = conn.Query<AccountStatementWaybill_MF_KY>(sqlVolume, queryParameters).ToList();
                    // Dapper's Query returns an empty list rather than null. The count test is
                    // what stops the export before [0] is read for the file name.
                    if (accountStatementModel.WaybillVoluemList == null || accountStatementModel.WaybillVoluemList.Count<=0)
                    {
                        throw new Exception("没有查相关对账单！");
                    }
                    string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string exportPath = $@"{exportFilePath}\{ExportFilePath.ExportPath}";
                    string _uploadFilePath = $@"{exportFilePath}\{ExportFilePath.AccountStatementTemplate_fsky}";
                    FileHelper.DeleteSpecialDirectoryData(exportPath, 5);
                    //偏离对账模板
                    var customName = ExcelHeper.RemoveSpecialCharacter(accountStatementModel.WaybillVoluemList[0].CustomerName, "-");
                    customName = customName.LastOrDefault() != '-' ? (customName + "-") : customName;
                    fileName = customName + $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";

                        // The template path is always the AccountStatementTemplate_fsky setting in
                        // this method, whatever the login company.
                        ExcelHeper.ExportAccountStatement_MF_KY(userSession, _uploadFilePath, $@"{exportPath}\{fileName}", accountStatementModel);
                    

                    // Distinct is needed because each waybill can appear once per volume line;
                    // without it the same id would be passed to ExportAccountStatementState more
                    // than once.
                    var waybillIDs = accountStatementModel.WaybillVoluemList.Select(i => i.WayBillId.GetValueOrDefault()).Distinct().ToList();
                    ExportAccountStatementState(waybillIDs);

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileName;
        } 
    }
}
