/*
 * Builds waybill label PDFs, lists grouped waybills and runs group write-offs against SQL Server
 * through Dapper. The two print methods load label data for the selected waybills, prune the
 * export folder, name a PDF after a waybill number plus a timestamp, and pass rendering to
 * ExcelHeper, returning only the file name. QueryGroupWayBill first pulls special filters out of
 * the incoming model and nulls them, so the generic search builder ignores them. It then appends
 * those filters to a WHERE string as literals escaped by SqlText and SqlInList, and uses the same
 * model to supply Dapper parameters. AddReceiptAndWriteOffForGroup checks every row of a group
 * before it creates and audits one receipt per row, collecting failures per customer.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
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
    public partial class WayBillDALHelper
    {

        /// <summary>
        /// 打印运单-面单
        /// </summary>
        public static string PrintWayBillFaceSheet(UserSession userSession, BatchWaybillModel batchWaybillModel)
        {
            // Stays empty until a label is produced; the catch below rethrows, so a failed run
            // never returns this empty name.
            string fileName = "";
            try
            {
                #region 数据获取

                // Rejects a null or empty id list before any connection is opened.
                if (batchWaybillModel.WaybillIds == null || batchWaybillModel.WaybillIds.Count <= 0)
                {
                    throw new Exception("请传入需要打印的运单号");
                }

                List<HY_LABELModel2> HY_LABELList = new List<HY_LABELModel2>();
                using (SqlConnection sqlconn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Flattens each waybill into label text. With FMARKS 'A1' and customer number
                    // 'C001', ShippingMarks becomes 'MARK：A1[C001]'. Every join is LEFT, so a
                    // waybill without a customer or port is still returned. Under SQL Server's
                    // default null concatenation, though, a NULL column not wrapped in ISNULL
                    // makes the whole concatenated field NULL. StorageDate falls back to the
                    // creation date and uses style 120 (yyyy-mm-dd hh:mi:ss).
                    string querySqlText = $@"SELECT   t1.FID AS Id, t1.FNUMBER AS WayBillNumber, t1.FSTATUS AS Status, 
                    'MARK：' + t1.FMARKS + '[' + ISNULL(t3.FNUMBER, '') + ']' AS ShippingMarks, 
                    'SHIP：' + t4.FNAME AS ShippingMethodName, t1.FConsignees AS ShipToContact, 
				    t5.FISDEFAULT AS IsDefault,  t1.FAddress + ',' + t1.FPostcode + ',' + t5.FNAME AS ShipToAddress, 
                    'TEL：' + t1.FTEL + '   POSTCODE：' + t1.FPostcode AS ShipToTel, 'PCS：' + CONVERT(varchar, CONVERT(int, t1.FQTY)) 
                    AS Volume, t1.FGOODSNAME AS GoodsName, ISNULL(t5.FNAME, '') AS CountryCode, t1.FDESTINATIONPORTID, 
                    t1.FQTY AS Qty, t1.FMARKS AS Mark, t5.FNUMBER AS ShortNumber, t8.FNAME ShippingChannelName,
                    t1.FDELIVERYEXPRESSNO AS DELIVERYEXPRESSNO,  CONVERT(VARCHAR(19), ISNULL(t1.FSTORAGEDATE, t1.FCREATEDATE), 120) AS StorageDate ,
                    t1.FSTOCKID, t6.FNAME AS StockName, t7.FCODE AS SalesCode, t5.FNAME AS PortName,t1.FWEIGHT Weight
				    ,t1.FCUSTNUMER as CustomerNumber,t1.FCUSTREMARKS CustRemarks , t3.FNUMBER as CustomerCode
				    FROM  dbo.T_SAL_WAYBILL AS t1 LEFT OUTER JOIN
                    dbo.T_BD_CUSTOMER AS t3 ON t1.FCUSTOMERID = t3.FID LEFT OUTER JOIN
                    dbo.T_BD_SUPPORTINFO AS t4 ON t1.FSHIPPINGMETHODID = t4.FID LEFT OUTER JOIN
                    dbo.T_BD_SUPPORTINFO AS t5 ON t1.FPORTID = t5.FID LEFT OUTER JOIN
                    dbo.T_BD_WAREHOUSE AS t6 ON t1.FSTOCKID = t6.FID LEFT OUTER JOIN
                    dbo.T_BD_STAFF AS t7 ON t7.FID = t1.FSALERID
                    LEFT OUTER JOIN T_BD_SHIPPINGCHANNELENTRY t8 ON t1.FSHIPPINGCHANNELID=t8.FID
                    where t1.FId in @WaybillIds;";
                    var param = new DynamicParameters();
                    // Dapper expands a list bound to 'in @WaybillIds' into one parameter per
                    // element, so the ids never become part of the SQL text.
                    param.Add("WaybillIds", batchWaybillModel.WaybillIds);
                    HY_LABELList = sqlconn.Query<HY_LABELModel2>(querySqlText, param).ToList();

                    // Only a result with no rows at all is an error; if some ids match and others
                    // don't, printing goes ahead with just the rows found.
                    if (HY_LABELList.Count <= 0)
                    {
                        throw new Exception("选择的运单未找到！");
                    }
                    // The rows are attached to the incoming model because the renderer reads them
                    // from batchWaybillModel.HY_LABELList instead of taking a separate argument.
                    batchWaybillModel.HY_LABELList = HY_LABELList;

                #endregion 数据获取

                    string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    // The output folder and the template folder both sit under the configured
                    // export root and are joined with backslashes.
                    string rootDirectory = exportFilePath + "\\" + ExportFilePath.ExportPath;
                    string rootDirectory_template = exportFilePath + "\\" + ExportFilePath.PrintWayBillFaceSheetTemplate;

                    // Runs FileHelper's cleanup on the output folder, passing 5 unchanged, before
                    // the new PDF is written.
                    FileHelper.DeleteSpecialDirectoryData(rootDirectory, 5);
                    // The first row returned names the file, and the query has no ORDER BY. A
                    // waybill number 'WB001' gives 'WB001-', a 14-digit yyyyMMddHHmmss stamp and
                    // '.pdf', so two prints led by the same waybill within one second get the same
                    // name.
                    fileName = batchWaybillModel.HY_LABELList[0].WayBillNumber + $"-{DateTime.Now.ToString("yyyyMMddHHmmss")}.pdf";

                    // Rendering runs inside the using block, so the connection stays open until
                    // the PDF has been generated.
                    ExcelHeper.PrintWayBillFaceSheet(userSession, rootDirectory_template, $"{rootDirectory}\\{fileName}", batchWaybillModel);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Only the bare file name is returned; callers must combine it with the export folder
            // themselves.
            return fileName;
        }

        /// <summary>
        /// 打印运单-面单（DHL专用）
        /// </summary>
        public static string PrintWayBillFaceSheet_DHL(UserSession userSession, V_WayBillModel model)
        {
            string fileName = "";
            try
            {
                // Handles exactly one waybill: its Id is wrapped in a one-element list so the
                // batch-style DHLDALHelper.GetCustomsPrintInfo can be reused, and only its first
                // result is kept.
                if (model.Id == null)
                {
                    throw new Exception("请传入需要打印的运单");
                }

                var v_WayBillLabelModel = DHLDALHelper.GetCustomsPrintInfo(new BatchWaybillModel() { WaybillIds = new List<string>() { model.Id.ToString() } }, userSession).FirstOrDefault();

                if (v_WayBillLabelModel == null)
                {
                    throw new Exception("选择的运单未找到！");
                }

                string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string rootDirectory = exportFilePath + "\\" + ExportFilePath.ExportPath;

                // Uses the same cleanup and naming scheme as PrintWayBillFaceSheet, but passes no
                // template folder and names the file after the DHL model's WaybillNumber.
                FileHelper.DeleteSpecialDirectoryData(rootDirectory, 5);
                fileName = v_WayBillLabelModel.WaybillNumber + $"-{DateTime.Now.ToString("yyyyMMddHHmmss")}.pdf";

                ExcelHeper.PrintWayBillFaceSheet_DHL(userSession, $"{rootDirectory}\\{fileName}", v_WayBillLabelModel);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileName;
        }



        /// <summary>
        /// 按组运单列表查询
        /// </summary>
        public static List<V_WayBillModel> QueryGroupWayBill(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            List<V_WayBillModel> list = new List<V_WayBillModel>();
            // Logged before any field is moved or nulled, so the log holds the filter exactly as
            // the caller sent it.
            LogManager.GetLogger("QueryLogger").Info("QueryGroupWayBill: " + JsonConvert.SerializeObject(new { userSession, v_WayBillModel }));
            try
            {
                #region 查询条件

                string statusCondition = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Status))
                {
                    // Status is honoured only when FormNO contains "SY", compared without regard
                    // to case; otherwise it is dropped. Either way it is cleared so
                    // GetSearchFormate won't build its own condition from it. With FormNO 'sy01'
                    // and Status 'A,B', it later becomes a.Status in ('A','B').
                    if (v_WayBillModel.FormNO != null && v_WayBillModel.FormNO.ToUpper().Contains("SY"))
                    {
                        statusCondition = v_WayBillModel.Status;
                    }
                    v_WayBillModel.Status = null;
                }

                string Number = "";
                // Number, WriteOffStatus, IsComplete, InsideNO and SalerId follow the same
                // pattern: copy the value aside, null the model field, then append a hand-written
                // clause further down.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Number))
                {
                    Number = v_WayBillModel.Number;
                    v_WayBillModel.Number = null;
                }

                string writeOffStatusCondition = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.WriteOffStatus))
                {
                    writeOffStatusCondition = v_WayBillModel.WriteOffStatus;
                    v_WayBillModel.WriteOffStatus = null;
                }

                string iscomplete = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.IsComplete))
                {
                    iscomplete = v_WayBillModel.IsComplete;
                    v_WayBillModel.IsComplete = null;
                }

                string insideNoCondition = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
                {
                    insideNoCondition = v_WayBillModel.InsideNO;
                    v_WayBillModel.InsideNO = null;
                }

                string salerIdCondition = "";
                // A SalerId of zero or less counts as no filter and is left in the model.
                if (v_WayBillModel != null && v_WayBillModel.SalerId != null && v_WayBillModel.SalerId > 0)
                {
                    salerIdCondition = v_WayBillModel.SalerId.ToString();
                    v_WayBillModel.SalerId = null;
                }


                #region 理由：特殊查询条件加此代码

                //快递单号
                string expressNo = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.ExpressNo))
                {
                    expressNo = v_WayBillModel.ExpressNo;
                    v_WayBillModel.ExpressNo = null;
                }

                //公司来源
                string company = "";
                // Company is taken even when empty and is always cleared; the empty case is
                // filtered out where the clause is built.
                if (v_WayBillModel != null)
                {
                    company = v_WayBillModel.Company;
                    v_WayBillModel.Company = null;
                }

                #endregion


                #region 拼装查询条件

                // Gets the model after the special fields have been nulled. A non-empty PKField
                // turns the search into a match on a.Id bound to @Id from the model; otherwise the
                // generic QueryField text is appended as it is.
                var v_WayBillSearch = CommonFunctionHelper.GetSearchFormate(v_WayBillModel);
                // Restricts the list to grouped waybills: GroupId must be neither NULL nor empty.
                string condition = " 1=1 and isnull(GroupId,'')<>'' ";
                if (!string.IsNullOrWhiteSpace(v_WayBillSearch.PKField))
                {
                    condition += $@" and a.Id=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(v_WayBillSearch.QueryField)) condition += $@" and {v_WayBillSearch.QueryField}";

                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    // The range text is split on " - ", so 'X - Y' yields X and Y. DATEDIFF(dd,
                    // CreateDate, X)<=0 keeps rows whose creation day is on or after X, and the
                    // second test keeps those on or before Y, both days included.
                    string[] date = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // An inside-number or express-number lookup skips the date range, so those
                    // searches cover every date.
                    if (string.IsNullOrWhiteSpace(insideNoCondition) && string.IsNullOrWhiteSpace(expressNo))
                    {
                        condition += $@" and DATEDIFF(dd,a.CreateDate,'{SqlText(date[0])}')<=0 and DATEDIFF(dd,a.CreateDate,'{SqlText(date[1])}')>=0 ";
                    }

                }

                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // The keyword is wrapped in % for a containment match. The keyword clause
                    // itself is appended to condition by reference inside
                    // CommonFunctionDALHelper.GetKeywordsSearchCondition.
                    v_WayBillModel.Keywords = $@"%{v_WayBillModel.Keywords}%";
                    string TimeLinessIds = CommonFunctionDALHelper.GetKeywordsSearchCondition(v_WayBillModel.FormNO, ref condition);
                }
                if (!string.IsNullOrWhiteSpace(Number))
                {
                    // Exact number match; SqlText doubles any single quotes before they go into
                    // the literal.
                    condition += $@" and a.Number='{SqlText(Number)}'";
                }

                if (!string.IsNullOrWhiteSpace(statusCondition))
                {
                    // Escaping runs first, then each comma becomes quote-comma-quote, so 'A,B'
                    // turns into in ('A','B').
                    condition += $@" and a.Status in ('{SqlText(statusCondition).Replace(",", "','")}') ";
                }
                //内单号查询
                if (!string.IsNullOrWhiteSpace(insideNoCondition))
                {
                    // Substring match against e.InsideNO, the comma-joined inside numbers of all
                    // containers tied to the bill.
                    condition += $@" and e.InsideNO like '%{SqlText(insideNoCondition)}%'";
                }

                if (!string.IsNullOrWhiteSpace(salerIdCondition))
                {
                    // Also lets through waybills that have no saler at all (NULL or 0), not just
                    // those of the given saler.
                    condition += $@" and (a.SalerId ='{salerIdCondition}' or isnull(a.SalerId,0)=0)";
                }
                if (!string.IsNullOrWhiteSpace(iscomplete))
                {
                    // A NULL IsComplete is compared as 0.
                    condition += $@" and isnull(a.IsComplete,0)='{SqlText(iscomplete)}'";
                }

                //核销
                if (!string.IsNullOrWhiteSpace(writeOffStatusCondition))
                {
                    // Built the same way as the status list: 'X,Y' becomes in ('X','Y').
                    condition += $@" and a.WriteOffStatus in ('{SqlText(writeOffStatusCondition).Replace(",", "','")}') ";
                }

                //代打单快递单号查询
                if (!string.IsNullOrWhiteSpace(expressNo))
                {
                    // Keeps waybills linked through T_SAL_WAYBILL_E to a delivery express carrying
                    // exactly this express number.
                    condition += $@" and a.Id in (SELECT a.FWAYBILLID FROM T_SAL_WAYBILL_E a left join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID=b.FID
                                where FEXPRESSNO = '{SqlText(expressNo)}') ";
                }


                // Company limits apply only when no CustomerId is given. The session list goes
                // into the IN list directly, while the requested companies pass through SqlInList;
                // when both are present they narrow the result together.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany) && string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId))
                {
                    condition += $@" and a.CompanyId in ({userSession.AllCompany}) ";
                }

                if (!string.IsNullOrWhiteSpace(company) && string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId))
                {
                    condition += $@" and a.CompanyId in ({SqlInList(company)}) ";
                }

                //销售国家
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    // The session's country limit applies whether or not a customer is given.
                    condition += $@" and a.PortId in ({userSession.AllCountry}) ";
                }

                //是否发货完成
                if (!string.IsNullOrWhiteSpace(iscomplete))
                {
                    condition += $@" and isnull(a.IsComplete,0) ='{SqlText(iscomplete)}' ";
                }

                // The inner if has no braces and is the only statement under the outer one. Only
                // for the "pdapick" platform and a login company containing the given marker, it
                // excludes waybills that have an express in a particular status with no shelf
                // number.
                if (v_WayBillModel.platform != null && v_WayBillModel.platform == "pdapick")
                    if (userSession.LoginCompany!=null&&userSession.LoginCompany.Contains("dalsalix"))
                    {
                        condition += $@" and a.Id not in(select bb.FWAYBILLID from T_SAL_DELIVERYEXPRESS aa inner join T_SAL_WAYBILL_E bb on aa.FID = bb.FEXPRESSID where aa.FSTATUS = '已入库' and isnull(aa.FSHELFNO, '') = '') ";
                    }


                //默认时间范围，直接显示当前状态的数据
                string priceStatus = "";
                // GetDefaultProcessStatus fills priceStatus by reference with a default status
                // clause for this FormNO, or leaves it empty.
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref priceStatus);
                if (!string.IsNullOrEmpty(priceStatus))
                {
                    condition += priceStatus;
                }

                // Count mode runs no query. It returns one model whose platform field holds a
                // count statement for the caller to execute; with no default status clause, 'and
                // 1=0' makes that count zero.
                if (v_WayBillModel.platform == "count")
                {
                    if (string.IsNullOrEmpty(priceStatus))
                    {
                        condition += " and 1=0  ";
                    }
                    V_WayBillModel model = new V_WayBillModel();
                    model.platform = $@"select '{SqlText(v_WayBillModel.FormNO)}' as FormNumber, count(1) as CountStatus from V_SAL_WayBill a where {condition} ";

                    list.Add(model);
                    return list;
                }

                #endregion 拼装查询条件

                #endregion 查询条件

                #region 查询数据

                using (SqlConnection sqlconn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The e subquery joins the container inside numbers of each bill with FOR XML
                    // PATH, and STUFF drops the leading comma, so containers C1 and C2 give
                    // 'C1,C2'. A combined waybill is matched on its CombineNO, any other on its
                    // own Id. f counts the linked express records and adds up their pieces.
                    string querySqlText = $@"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId,a.GroupId
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,a.CompanyName,a.CompanyId
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,e.InsideNO,a.CustomsClearanceFee
                                                ,isnull(f.ExpressBill,0) as ExpressBill,a.PackedDate,a.DeliveryDate,d.EstimatedArrivalDate,CustNumer,ExpressQTY
                                                ,a.ShipmentId ,InsuranceCost,FumigationCost,a.IsComplete,PickerName,a.IsCopy,a.FeeId
                                                ,a.PortName,a.DestinationPortName,a.ShipmentName,a.ShipmentPortName,ConfirmWeight,ConfirmVolume,IsUnpack,PaymentStatus
                                                ,a.ModifyName,a.ModifierId,a.ModifyDate,PaymentDate
                                                ,a.PaymentMethod,a.Area, a.CUSTREMARKS ,PostStationName,KOLName,PickStatus,LineFeature,TimeLiness
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                left join (select t3.BillId,max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from V_SAL_ContrainerEntry t1 
                                                left join V_SAL_Container  t2 on t1.ContainerId=t2.Id where t1.BillId=t3.BillId for xml path('')),1,1,'') as InsideNO
												 from  V_SAL_ContrainerEntry t3 group by t3.BillId ) e on case when a.CombineNO<>''then  CombineNO else a.ID end=e.BillId
												 left join(select Id,EstimatedArrivalDate from  V_SAL_Container) d on d.id=e.ContainerId  
                                                left join (select count(FEXPRESSID) as ExpressBill,FWAYBILLID as BillId,sum(b.FPCS) as ExpressQTY from T_SAL_WayBill_E a 
                                                left join T_SAL_DeliveryExpress b  on a.FEXPRESSID=b.FId group by FWAYBILLID) f on f.BillId=a.Id
                                                where  {condition}  order by a.Id desc,e.InsideNO ;";

                    // The model itself is the Dapper parameter object, so @Id and other
                    // placeholders in condition resolve from its properties; the fields nulled
                    // earlier no longer shape the generic search.
                    list = sqlconn.Query<V_WayBillModel>(querySqlText, v_WayBillModel).ToList();

                }

                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal, so O'Brien becomes O''Brien;
        /// null is returned unchanged.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Splits on commas, drops empty entries, trims spaces and surrounding quotes, then escapes
        /// and requotes each value: " 1, '2',,3" becomes '1','2','3'. Callers check for blank input
        /// first, because value is split without a null check.
        /// </summary>
        private static string SqlInList(string value)
        {
            return string.Join(",", value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => "'" + SqlText(v.Trim().Trim('\'')) + "'"));
        }

        /// <summary>
        /// 添加组核销并执行核销
        /// </summary>
        public static HttpResponseModel AddReceiptAndWriteOffForGroup(ReceiptModel receiptModel, UserSession oUserSession)
        {
            HttpResponseModel httpResponseModel = new HttpResponseModel();
            try
            {
                // Loads the group's detail rows by the receipt Id; the data, account and currency
                // checks below fail in that order.
                var dt = QueryGroupWayBillDetailForWriteOffById(StringHelper.ToStr(receiptModel.Id, ""));
                if (dt == null || dt.Rows.Count == 0)
                {
                    throw new Exception("没有数据");
                }
                if (!receiptModel.AccountId.HasValue)
                {
                    throw new Exception("请先选择账户");
                }
                if (!receiptModel.RechargeCurrencyId.HasValue)
                {
                    throw new Exception("请先选择币别");
                }

                bool flag = false;

                StringBuilder sbMessage = new StringBuilder();
                List<ReceiptModel> rmList = new List<ReceiptModel>();
                Dictionary<long, string> dic = new Dictionary<long, string>();
                foreach (DataRow row in dt.Rows)
                {
                    // A single receiptModel is overwritten for every row and copied at the end of
                    // the loop, so each entry in rmList holds that row's amount, customer, payment
                    // date and currency.
                    receiptModel.Amount = Transformation.ToDecimal(row["TotalAmount"]);

                    receiptModel.CompanyId = StringHelper.ToLong(row["CompanyId"]);
                    receiptModel.CustomerId = StringHelper.ToLong(row["CustomerId"]);


                    receiptModel.PaidDate = StringHelper.ToStr(row["fpaymentdate"], "");
                    receiptModel.RechargeAmount = Transformation.ToDecimal(row["TotalAmount"]);
                    receiptModel.CurrencyId = StringHelper.ToLong(row["fCurrencyid"]);
                    receiptModel.Remarks = StringHelper.ToStr(row["fremarks"], "");

                    receiptModel.FormNO = "group";

                    // Each problem only adds a line instead of throwing, so every customer's
                    // issues are reported together.
                    if (StringHelper.ToStr(row["ISPAY"], "") != "Y")
                    {
                        sbMessage.AppendLine("客户[" + StringHelper.ToStr(row["CustomerInfo"], "") + "]未付清");
                    }
                    if (string.IsNullOrWhiteSpace(StringHelper.ToStr(row["fpaymentdate"], "")))
                    {
                        sbMessage.AppendLine("客户[" + StringHelper.ToStr(row["CustomerInfo"], "") + "]未设置付款日期");
                    }
                    if (receiptModel.Amount == 0)
                    {
                        sbMessage.AppendLine("客户[" + StringHelper.ToStr(row["CustomerInfo"], "") + "]审核的金额必须不可等于0!");
                    }

                    // Each receipt carries exactly one water entry for its own waybill, with the
                    // row's total and no coupon.
                    receiptModel.WaterList = new List<WaterListModel>(){new WaterListModel()
                {
                    Amount = Transformation.ToDecimal(row["TotalAmount"]),
                    Coupon = 0,
                     Number=StringHelper.ToStr(row["FNUMBER"], ""),
                     WayBillId=StringHelper.ToLong(row["id"])
                } };
                    // Maps each customer id to its display text for later error messages; when a
                    // customer appears more than once, the first text is kept.
                    if (!dic.ContainsKey(StringHelper.ToLong(row["CustomerId"])))
                    {
                        dic.Add(StringHelper.ToLong(row["CustomerId"]), StringHelper.ToStr(row["CustomerInfo"], ""));
                    }
                    rmList.Add(receiptModel.Copy());

                }
                // Any validation message aborts the whole group before a single receipt is
                // created.
                if (sbMessage.Length > 0)
                {
                    throw new Exception(sbMessage.ToString());
                }
            
                foreach (ReceiptModel newReceiptModel in rmList)
                {
                    long id = 0;
                    try
                    {
                        // Each receipt is added and then audited on its own. A failure is recorded
                        // for that customer and the loop moves on, so receipts that already
                        // succeeded stay in place. A false return from AddReceipt is neither
                        // counted nor reported.
                        if (ReceiptDALHelper.AddReceipt(newReceiptModel, out id))
                        {
                            newReceiptModel.Id = id;
                            newReceiptModel.AuditStatus = "1";
                            WriteOffDALHelper.AuditReceipt(oUserSession, newReceiptModel);
                            // Records that at least one receipt was created and audited, which
                            // decides whether the partial-success prefix is added.
                            flag = true;
                        }

                    }
                    catch (Exception ex1)
                    {
                        sbMessage.AppendLine("客户[" + dic[StringHelper.ToLong(newReceiptModel.CustomerId)] + "]核销失败:" + ex1.Message);
                    }
                }

                if (sbMessage.Length > 0)
                {
                    // Failures during creation still return a Success code with the collected
                    // messages; the prefix is added only when some receipt went through.
                    if (flag)
                    {
                        sbMessage.Insert(0, "核销部分成功,");
                    }
                    httpResponseModel.code = HttpResponseCode.Success;
                    httpResponseModel.msg = sbMessage.ToString();
                    return httpResponseModel;
                }

                httpResponseModel.code = HttpResponseCode.Success;
                httpResponseModel.msg = "核销成功";
            }
            catch (Exception ex)
            {
                // Any thrown exception, including the combined validation message, becomes a Fail
                // response carrying that message.
                httpResponseModel.code = HttpResponseCode.Fail;
                httpResponseModel.msg = ex.Message;
            }

            return httpResponseModel;
        }
    }
}
