/*
 * Batch label lookups and Excel exports for waybills. Each method opens its own SqlConnection from
 * the configured connection string and runs a Dapper query that binds a list to an "in @..."
 * clause. The two label methods return the rows, writing an operation log on the same connection
 * before returning. The three export methods prune the export directory, fill an .xlsx from a
 * template through ExcelHeper, and return only the file name, which the caller joins with the
 * export path. Any failure inside the try blocks is rethrown to the caller.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;


namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 批量包裹打印标签
        /// </summary>
        public static List<HY_LABELModel> BatchDownloadHYPackageLabel_WD(UserSession userSession, BatchWaybillModel batchWaybillModel)
        {
            // Assigned only inside the using block. Any exception is rethrown, so the return below
            // is reached only after both the query and the log have succeeded.
            List<HY_LABELModel> result;

            try
            {
                // An empty or null id list is rejected before any connection is opened.
                if (batchWaybillModel.WaybillIds == null || batchWaybillModel.WaybillIds.Count <= 0)
                {
                    throw new Exception("请传入需要打印的运单号");
                }

                // Filters on a.FID, so the ids are delivery-express record ids. Dapper expands "in
                // @WayBillId" into one parameter per list element. ShortNumber is the literal
                // 'MY'. Remarks is the server's current time as "mm/dd/yyyy hh:mi:ss", using
                // CONVERT styles 101 and 108. Because the joins are left joins, a record with no
                // waybill link still returns, with a null DELIVERYEXPRESSNO. A record linked to
                // several waybills returns one row per link.
                var query = $@"	select a.FEXPRESSNO WayBillNumber , a.FREMARKS Mark,'MY' ShortNumber ,a.FQty Qty ,CONVERT(VARCHAR, GETDATE(), 101) + ' ' + CONVERT(VARCHAR, GETDATE(), 108) Remarks
                                    ,c.FNUMBER DELIVERYEXPRESSNO from T_SAL_DELIVERYEXPRESS  a
                                        left join T_SAL_WAYBILL_E b on b.FEXPRESSID=a.FID
                                        left join T_SAL_WAYBILL c on c.FID=b.FWAYBILLID
																where a.FID  in @WayBillId;";

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A freshly constructed connection is always Closed, so this branch always
                    // opens it.
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();

                    // Column aliases must match HY_LABELModel property names for Dapper to fill
                    // them.
                    result = conn.Query<HY_LABELModel>(query, new { WayBillId = batchWaybillModel.WaybillIds }).ToList();

                    // The log is written after the query, on the still-open connection. BillId
                    // also receives the user id. Contents lists the requested ids joined by
                    // commas. JsonData holds the rows just read. If logging throws, the rows are
                    // not returned.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = userSession.UserId,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "批量包裹打印标签",
                        Contents = $"运单{string.Join(",", batchWaybillModel.WaybillIds)}打印标签",
                        JsonData = JsonConvert.SerializeObject(result),
                    }, conn);
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

            return result;
        }

        /// <summary>
        /// 批量大包打印标签
        /// </summary>
        public static List<HY_LABELModel> BatchDownloadHYPackageLabel(UserSession userSession, BatchWaybillModel batchWaybillModel)
        {
            // Same flow as the method above: validate, query, log on the same connection, return.
            // The difference is that the SQL is assembled from parts that depend on the login
            // company.
            List<HY_LABELModel> result;

            try
            {
                if (batchWaybillModel.WaybillIds == null || batchWaybillModel.WaybillIds.Count <= 0)
                {
                    throw new Exception("请传入需要打印的运单号");
                }

                // Reads label data from the V_SAL_WayBillPackageLabelData view, aliasing
                // StockEnName as StockNumber. CompanyName comes from a correlated subquery run per
                // row: the short name of the company on the waybill whose FID equals the view
                // row's unqualified Id.
                var query = @"select Id,WayBillNumber,ShippingMarks,ShippingMethodName,Status,Remarks
                                                 ,ShipToContact,ShipToAddress,ShipToTel,IsDefault,StockEnName StockNumber
                                                 ,Volume,GoodsName,Qty,Mark,CountryCode,ShortNumber,DELIVERYEXPRESSNO,StorageDate
                                                 ,(select a.FSHORTNAME from T_BD_COMPANY a left join T_SAL_WAYBILL b on a.FID=b.FCOMPANYID where b.FID= Id ) CompanyName ";
				// The FROM clause is kept separate so the company switch can add an alias and a
				// join. Its trailing space is what separates the view name from the "a" alias
				// appended below.
				var ad = " from V_SAL_WayBillPackageLabelData ";
				// Only the "lorrevik" company alters the statement; it appends two columns and
				// aliases the view as "a" with a join on its stock id. Any other LoginCompany
				// value runs the base query against the unaliased view.
				switch (userSession.LoginCompany)
				{
					case "lorrevik":
						// The leading comma continues the select list built above.
						query += " ,b.FNUMBER as StockNumber,a.StockName";
						ad += "a  left join T_BD_SUPPORTINFO b on a.FSTOCKID = b.FID";
						break;
				}
                // Filters on the view's Id column, with the list expanded by Dapper as in the
                // method above.
                var whereByIds = $" where Id in @WayBillId;";
                // Final order: select list (plus any company columns), then the FROM clause (plus
                // any alias and join), then WHERE. Appending in another order would produce
                // invalid SQL.
                query = query + ad + whereByIds;
				using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();

                    // Binds the same WaybillIds list that was validated at the start of the
                    // method.
                    result = conn.Query<HY_LABELModel>(query, new { WayBillId = batchWaybillModel.WaybillIds }).ToList();

                    // Logged like the parcel-label method, but under a different OperateType.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = userSession.UserId,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "批量大包打印标签",
                        Contents = $"运单{string.Join(",", batchWaybillModel.WaybillIds)}打印标签",
                        JsonData = JsonConvert.SerializeObject(result),
                    }, conn);
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

            return result;
        }

        /// <summary>
        /// 导出海运xb运单
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static string ExportWaybillDetails(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            // Returned as an empty string only if no exception escapes before assignment. Every
            // exception is rethrown, so a successful call always returns a built name.
            var fileName = "";
            try
            {
                // An Id of 0 counts as no selection, even though the query below filters on
                // Number, not Id.
                if (v_WayBillModel == null || v_WayBillModel.Id == 0)
                {
                    throw new Exception("请至少选择一个运单！");
                }

                var result = new List<xbWayBillDetailModel>();

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Selects waybills whose CombineNO equals the chosen Number, so one export
                    // covers every waybill combined under it. Subquery c keeps only container
                    // links whose container status equals @Status. Where no such link matches,
                    // IsCabinet comes back null. A waybill matching several container rows appears
                    // once per match.
                    var query = $@"select Address as ShipAddress,TrackNo,IsCabinet,a.PaymentStatus,
                                         b.Account as Account ,a.GoodsName,a.Remarks,a.Weight,a.QTY,a.Volume,a.Number,a.PostCode as ShipToPostCode,
                                         a.Consignees as ShipToContact,a.Tel as ShipToTel
                                         from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                          left join (select isnull(t1.FID,0) as IsCabinet,FWAYBILLID from T_SAL_CONTAINER_W t1 left join T_SAL_CONTAINER t2 on t2.FId=t1.FCONTAINERID where FSTATUS=@Status ) c on c.FWAYBILLID=a.CombineNO
                                         where a.CombineNO=@CombineNO ;";

                    // Status is bound to ContainerStatus.Finish, and CombineNO to the selected
                    // waybill's Number.
                    result = conn.Query<xbWayBillDetailModel>(query, new { CombineNO = v_WayBillModel.Number, Status = ContainerStatus.Finish }).ToList();

                    // No rows means no waybill is combined under this number, so no file is
                    // written.
                    if(result.Count <= 0)
                    {
                        throw new Exception("选择的运单不包含海运小包运单！");
                    }

                    // The export folder and the template both sit under the configured root and
                    // are joined with backslashes.
                    var exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    var exportPath = $"{exportFilePath}\\{ExportFilePath.ExportPath}";
                    var templatePath = $"{exportFilePath}\\{ExportFilePath.WaybillDetailsTemplate}";

                    // Prunes the export directory before writing. The argument 5 is interpreted by
                    // FileHelper.
                    FileHelper.DeleteSpecialDirectoryData(exportPath, 5);

                    // Name is the waybill Number followed by a 14-digit yyyyMMddHHmmss stamp, so
                    // number "ABC" gives "ABC" + 14 digits + ".xlsx". Two exports of the same
                    // number in the same second get the same name.
                    fileName = $"{v_WayBillModel.Number}" + $"{DateTime.Now.ToString("yyyyMMddHHmmss")}" + ".xlsx";


                    // Writes the workbook to exportPath\fileName from the template.
                    ExcelHeper.ExportWaybillDetails(userSession, templatePath, $"{exportPath}\\{fileName}", result);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return fileName;
        }

        /// <summary>
        /// 导出对账单
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static string ExportAccountStatement_PRINELOR(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            var fileName = "";
            try
            {
                // A date range is required. A null model throws a NullReferenceException here,
                // which the catch rethrows.
                if (string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    throw new Exception("请选择时间范围！");
                }


                var accountStatementModel = new AccountStatementModel();

                var result = new List<V_WayBillModel>();



                var dateString = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    // Expects the form "start - end", with spaces around the dash. The two parts
                    // are rejoined as "start至end " with a trailing space, so "A - B" becomes "A至B
                    // ".
                    var dates = v_WayBillModel.BegEndDate.Split(new[] { " - " }, StringSplitOptions.None);
    
                    dateString += $"{dates[0]}至{dates[1]} ";
                }
                accountStatementModel.BegEndDate = dateString;

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Rows come from QueryWayBillProfit, called with the same filter model. It is
                    // not handed this connection.
                    result = QueryWayBillProfit(userSession, v_WayBillModel);

                    var companyNameSql = $"select CompanyName from V_BD_PeersInfo where CustomerId=@CustomerId";
                    // QueryFirstOrDefault yields null when no peer row has this CustomerId,
                    // leaving CompanyName null in the statement.
                    var innerResult = conn.QueryFirstOrDefault<string>(companyNameSql, new { CustomerId = v_WayBillModel.CustomerId });

                    accountStatementModel.CompanyName = innerResult;



                    // Checked only after the company lookup, so an empty result still costs that
                    // query before the method throws.
                    if (result.Count <= 0)
                    {
                        throw new Exception("没有查相关对账单！");
                    }

                    var exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    var exportPath = $"{exportFilePath}\\{ExportFilePath.ExportPath}";
                    var templatePath = $"{exportFilePath}\\{ExportFilePath.AccountStatementTemplate}";

                    FileHelper.DeleteSpecialDirectoryData(exportPath, 5);

                    // The prefix comes from the first row's CustomerName, with "-" passed as the
                    // replacement argument.
                    string fileNamePrefix = ExcelHeper.RemoveSpecialCharacter(result[0].CustomerName, "-");

                    // Ensures exactly one dash before the timestamp: "Acme" becomes "Acme-". An
                    // empty prefix has LastOrDefault of '\0', so it becomes "-".
                    if (fileNamePrefix.LastOrDefault() !='-')
                    {
                        fileNamePrefix += "-";
                    }

                    // For example, "Acme-" plus a 14-digit yyyyMMddHHmmss stamp plus ".xlsx".
                    fileName = fileNamePrefix + $"{DateTime.Now.ToString("yyyyMMddHHmmss")}" + ".xlsx";

                    // The statement model carries the date-range text, the company name and the
                    // rows into the template.
                    accountStatementModel.v_WayBillModels = result;

                    ExcelHeper.ExportAccountStatement(userSession, templatePath, $"{exportPath}\\{fileName}", accountStatementModel);

                    // Null Ids become 0 through GetValueOrDefault.
                    var ids = result.Select(i => i.Id.GetValueOrDefault()).ToList();
                    
                    // Runs only after the workbook is written. If the export throws, no row's
                    // state changes. The call is not given this connection.
                    ExportAccountStatementState(ids);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return fileName;
        }


        /// <summary>
        /// 导出运单
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static string ALNOZOExportWaybill(UserSession userSession, ExportWaybill v_WayBillModel)
        {
            // Unlike the methods above, there is no try/catch or input check, so exceptions
            // propagate directly from Dapper or ExcelHeper.
            List<WayBillExportModel> result = new List<WayBillExportModel>();

            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Filters on t1.FNUMBER, so WaybillIds holds waybill numbers rather than ids; rows
                // are ordered by FID. One-to-many left joins such as T_SAL_WAYBILL_V t40 can
                // return a waybill more than once. MATERIALQUALITYNAME prefers the free-text
                // FMATERIALQUALITY and otherwise uses the support-info name. IsGroup is '是' when
                // FGROUPID is non-zero, otherwise '否'. t35 sums the weight and volume of the
                // delivery-express records linked to each waybill. IsPicking is the name of the
                // staff member holding a table lock on the waybill, or an empty string.
                var query = @"select t28.FNAME UnpackingMethodName, t1.FLASTSTATUS LASTSTATUS,t1.FShelfNO ShelfNO,t1.FDELIVERYEXPRESSNO DELIVERYEXPRESSNO,t1.FDELIVERYEXPRESSCOMPANY DELIVERYEXPRESSCOMPANY, t26.FNAME PACKAGINGTYPENAME,iif(isnull(t1.FMATERIALQUALITY,'')='', t27.FNAME, t1.FMATERIALQUALITY) MATERIALQUALITYNAME,t6.FBillingMethod BillingMethod,t1.FID as Id,t1.FNUMBER as Number,isnull(t2.FNumber,'') as CustomerNumber,t2.FName as CustomerName,t1.FCUSTOMERID as CustomerId
                    ,t1.FQTY as QTY,t1.FWEIGHT as Weight,t1.FVOLUME as Volume,  t1.FGOODSNAME as GoodsName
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
                    ,t1.FISSEPARATECUSTOMSCLEARANCE as IsSeparateCustomsClearance,t1.FGroupId as GroupId,t16.FCUSTOMSCLEARANCEFEE as CustomsClearanceFee
                    ,t1.FSHIPMENTID as ShipmentId,t16.FINSURANCECOST as InsuranceCost,t16.FActualPayment ActualPayment
                    ,t16.FFUMIGATIONCOST as FumigationCost,t1.FSHIPMENTPORTID as ShipmentPortId,FCLEARANCEWAY as ClearanceWay,FCABINETTYPE as CabinetType
                    ,FISFUMIGATION as IsFumigation,FISINSURANCE as IsInsurance,FDESTINATIONPORTID as DestinationPortId
                    ,t10.FNAME AS PortName,t11.FNAME AS DestinationPortName,t12.FNAME AS ShipmentName,t13.FNAME AS ShipmentPortName,FISCOMPLETE as IsComplete
                    ,t1.FCONFIRMVOLUME AS ConfirmVolume ,t1.FCONFIRMWEIGHT AS ConfirmWeight,FISUNPACK as IsUnpack,FPICKERID as PickerId,t15.FNAME as PickerName
                    ,t16.FCOMPANYID as CompanyId,t14.FCOMPANYNAME as CompanyName,t16.FPAYMENTSTATUS AS PaymentStatus,t1.FISCOPY as IsCopy
                    ,isnull(t16.FCUSTOMERTYPE,'customer') AS CustomerType,t16.FID as FeeId,t16.FCOMPANYID as FeeCompanyId,t18.FCOMPANYNAME as FeeCompanyName
                    ,t17.Number as FeeCustomerNumber,t17.Name as FeeCustomerName,t16.FCUSTOMERID as FeeCustomerId
                    ,t1.FACTUALDECLAREDVALUE as ActualDeclaredValue,FTOTALDECLAREDVALUE as TotalDeclaredValue,t19.FUEN as UEN,T19.FCOMPANYNAME as UCompanyName
                    ,t20.FNAME as ModifyName, t1.FMODIFIERID as ModifierId, CONVERT(nvarchar,t1.FMODIFYDATE,20) as ModifyDate
                    ,t1.FPAYMENTMETHOD PaymentMethod,t1.FVALUEADDEDSERVICES ValueAddedServices,t1.FEXPRESSBAG ExpressBag,t1.FWOVENBAGS WovenBags,t1.FCARTONS Cartons
                    ,t16.FWRITEOFFDATE as WriteOffDate , CONVERT(nvarchar,t16.FPAYMENTDATE,20) PaymentDate, t1.FState as State, t1.FCity as City, t1.FArea as Area, t1.FCUSTREMARKS as CUSTREMARKS
					 ,t7.FPrintFormatId as PrintFormatId,t22.FNAME as PrintFormatName,e.FInsideNO as InsideNO,isnull(e.FExpressBill,0) as ExpressBill, e.FExpressQTY as ExpressQTY,
                     e.FEstimatedArrivalDate as EstimatedArrivalDate ,case when isnull(t1.FGROUPID,0)=0 then '否' else '是' end as IsGroup,t23.FName PostStationName
                    ,t1.FRECEVECOMPANY ReceveCompany,t1.FSTOCKID STOCKID ,t25.FNAME STOCKNAME,isnull(b.FNAME,'') IsPicking,t29.FNUMBER as SupplierCode

                    ,t35.WeightS_R,t35.VolumeS_R, t2.FEMAIL Email,t40.FLENGTH WaybillLength, t40.FWIDTH WaybillWidth, t40.FHEIGHT WaybillHeight, t40.FWEIGHT WaybillWeight 
                    
                    from T_SAL_WAYBILL t1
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
                    left join V_BD_CUSTOMER t17 on t16.FCUSTOMERID=t17.Id
                    left join T_BD_COMPANY t18 on t16.FCOMPANYID=t18.FID
                    left join T_SAL_WAYBILL_Q t19 on t1.FID=t19.FWAYBILLID
                    left join T_BD_STAFF t20 on t1.FMODIFIERID=t20.FID 
                    --left join T_BD_Channel_supplier t21 on t1.FCHANNELSUPPLIERID=t21.FId
					left join T_BD_SUPPORTINFO t22 on t7.FPRINTFORMATID=t22.FID 
					
                    left join T_SAL_WAYBILL_STATISTICS e on t1.FId=e.FWAYBILLID 
	                left join T_SAL_GROUP t23 on t23.FID=t1.FGROUPID
                    left join T_BD_TABLELOCK g on g.FBILLID=t1.FId
                    left join T_BD_Staff b on b.FId=g.FUSERID
                    left join (select SUM(case when isnull(FISFULLVOLUME,0)=0 then isnull(FQTY,0) else 1 end) QTY_Z,FWAYBILLID from T_SAL_WAYBILL_V  group by FWAYBILLID ) t24 on  t24.FWAYBILLID=t1.FID
                    left join  T_BD_WAREHOUSE t25 on t25.fid=t1.fSTOCKID
                    left join T_BD_SUPPORTINFO t26 on t1.FPACKAGINGTYPEID=t26.FID
                    left join T_BD_SUPPORTINFO t27 on t1.FMATERIALQUALITYID=t27.FID
                    left join T_BD_SUPPORTINFO t28 on t1.FUNPACKINGMETHOD=t28.FID
                    left join T_BD_SUPPORTINFO t29 on t7.FSUPPLIERID=t29.FID 
                    left join (select a.FWAYBILLID,SUM(b.FWEIGHT) as WeightS_R,SUM(b.FVOLUME) as VolumeS_R from T_SAL_WAYBILL_E  a left join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID=b.FID group by FWAYBILLID ) as  t35 on t1.FID = t35.FWAYBILLID
                    left join T_SAL_WAYBILL_V t40 on t40.FWAYBILLID = t1.FID
                    where 1=1 and t1.FNUMBER in @WaybillIds 
                    order by t1.FID";

                // The whole ExportWaybill object is the parameter object. Its WaybillIds property
                // is expanded by Dapper into the IN list.
                result = conn.Query<WayBillExportModel>(query,v_WayBillModel).ToList();
            }

            // Paths are built after the connection is disposed. The directory is pruned even when
            // Type matches neither branch below.
            var exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
            var exportPath = $"{exportFilePath}\\{ExportFilePath.ExportPath}";


            FileHelper.DeleteSpecialDirectoryData(exportPath, 5);

            // The name is only the 14-digit timestamp plus ".xlsx", so two exports in the same
            // second share a name.
            string fileName = $"{DateTime.Now.ToString("yyyyMMddHHmmss")}" + ".xlsx";

            // Only "IXDATRA" and "ZALROVEX" write a file. Any other Type still returns a file
            // name, but no file is created for it.
            if (v_WayBillModel.Type == "IXDATRA")
            {
                // IXDATRA uses its own template and writer. Both this call and the ZALROVEX one
                // take the rows before the template path, unlike the other ExcelHeper calls in
                // this class.
                var templatePath = $"{exportFilePath}\\{ExportFilePath.ALNOZOWaybillTemplate}";

                ExcelHeper.ALNOZOExportWaybillIxdaTra(userSession, result, templatePath, $"{exportPath}\\{fileName}");
            }
            else if (v_WayBillModel.Type == "ZALROVEX")
            {
                // ZALROVEX uses a separate template and writer, with the same argument order as
                // the IXDATRA call above.
                var templatePath = $"{exportFilePath}\\{ExportFilePath.ALNOZOWaybillZALROVEXTemplate}";

                ExcelHeper.ALNOZOExportWaybillZALROVEX(userSession, result, templatePath, $"{exportPath}\\{fileName}");
            }

            return fileName;
        }
    }
}
