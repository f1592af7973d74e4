/*
 * Creates consolidation waybills received through the API and renders waybill label PDFs for
 * download. AddWayBillByApi validates the request and resolves its codes to ids. Inside one
 * transaction it then inserts the waybill, its fee, one delivery-express row per comma-separated
 * express number and a link row for each, and sets the waybill number. The two print methods read
 * label data for a waybill number from the database, clear and reuse one export folder, and hand
 * the rows to ExcelHeper to write a PDF whose download path is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Model;
using System.Data;
using System.Data.SqlClient;
using Dapper;
using static System.Net.WebRequestMethods;
using System.IO;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using log4net;
using Newtonsoft.Json;
using System.Collections;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {

        public static long AddWayBillByApi(WayBillModelApi wayBillModel, ref string NumberResult, UserSession userSession)
        {
            long result = -1;
            try
            {
                if (string.IsNullOrWhiteSpace(wayBillModel.ExpressNo))
                {
                    throw new Exception("快递单号不能为空");
                }
                // Splitting keeps empty entries, so "A1,,B2" yields an empty middle item that is
                // still checked and later inserted.
                string[] expressNoArray = wayBillModel.ExpressNo.Split(',');
                // Builds one named placeholder per entry, such as "@ExpressNo0,@ExpressNo1", so
                // the IN list is parameterised rather than concatenated.
                string expressNoIn = string.Join(",", expressNoArray.Select((no, index) => string.Format("@ExpressNo{0}", index)));
                var sqlParameters = expressNoArray.Select((no, index) => new SqlParameter(string.Format("@ExpressNo{0}", index), no.Trim())).ToArray();
                string expressSql = $"SELECT FID FROM T_SAL_DELIVERYEXPRESS WHERE FEXPRESSNO IN ({expressNoIn})";
                DataTable expressData = SqlHelper.Query(expressSql, sqlParameters).Tables[0];
                // If any one of the given express numbers is already stored, the whole request is
                // rejected.
                if (expressData.Rows.Count > 0)
                {
                    throw new Exception("快递单号已存在");
                }

                if (!wayBillModel.QTY.HasValue)
                {
                    throw new Exception("数量不能为空");
                }

                // The goods-nature code must match a cached support-info record. Its id is copied
                // onto the model for the insert.
                SupportInfoModel supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber(wayBillModel.GoodsNatureNumber);
                if (supportInfoModel != null)
                {
                    wayBillModel.GoodsNatureId = supportInfoModel.Id;
                }
                else
                {
                    throw new Exception("未找到货物类型编码为" + wayBillModel.GoodsNatureNumber + "的数据");
                }

                // Each of these six fields must be non-empty. Area and Remarks are not checked and
                // may be null.
                if (string.IsNullOrEmpty(wayBillModel.Consignees) || string.IsNullOrEmpty(wayBillModel.Tel) || string.IsNullOrEmpty(wayBillModel.State) 
                    || string.IsNullOrEmpty(wayBillModel.City) || string.IsNullOrEmpty(wayBillModel.Postcode) || string.IsNullOrEmpty(wayBillModel.Address))
                {
                    throw new Exception("地址(联系人、电话、省、市、地址)信息不能为空");
                }

                if (!wayBillModel.ActualDeclaredValue.HasValue)
                {
                    throw new Exception("申报价值不能为空");
                }

                // Number is set on the filter only when a channel number was given. The first row
                // returned supplies both the channel id and its shipping method id.
                V_ShippingChannelModel v_ShippingChannelModel = new V_ShippingChannelModel();
                if (!string.IsNullOrWhiteSpace(wayBillModel.ShippingChannelNumber))
                {
                    v_ShippingChannelModel.Number = wayBillModel.ShippingChannelNumber;
                }
                V_ShippingChannelModel _shippingChannelModel = CommonDALHelper.QueryShippingChannel(v_ShippingChannelModel).FirstOrDefault();
               if (_shippingChannelModel != null)
                {
                    wayBillModel.ShippingChannelId = _shippingChannelModel.Id;
                    wayBillModel.ShippingMethodId = _shippingChannelModel.ShippingMethodId;
                }
                else
                {
                    throw new Exception("未找到出货渠道编码为" + wayBillModel.ShippingChannelNumber + "的数据");
                }

                // PortNumber is resolved through the same support-info cache as the goods nature,
                // and a miss stops the request.
                supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber(wayBillModel.PortNumber);
                if (supportInfoModel != null)
                {
                    wayBillModel.PortId = supportInfoModel.Id;
                }
                else
                {
                    throw new Exception("未找到国家二字编码为" + wayBillModel.PortNumber + "的数据");
                }
                int t = 0;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Every API waybill is stored with these fixed order-type and status values.
                    wayBillModel.OrderType = "集运运单";
                    wayBillModel.Status = "未到齐";
                    if (!wayBillModel.InsuranceCost.HasValue)
                    {
                        wayBillModel.InsuranceCost = 0.0m;
                    }
                    if (!wayBillModel.TotalDeclaredValue.HasValue)
                    {
                        wayBillModel.TotalDeclaredValue = 0.0m;
                    }
                    // A null payment method becomes "0". The label query later prints any value
                    // other than 1 as prepaid.
                    if(wayBillModel.PaymentMethod == null)
                    {
                        wayBillModel.PaymentMethod = "0";
                    }
                    if (!wayBillModel.ActualDeclaredValue.HasValue)
                    {
                        wayBillModel.ActualDeclaredValue = 0.0m;
                    }
                    wayBillModel.GoodsNatureId = !wayBillModel.GoodsNatureId.HasValue ? 0 : wayBillModel.GoodsNatureId;
                 
                    CustomerModel _customerModel = new CustomerModel() { Id = wayBillModel.CustomerId };
                    // The customer's Company field is parsed as an int, so a non-numeric value
                    // throws here. With no matching customer, CompanyId falls back to 1 and Marks
                    // stays unset.
                    IList<V_CustomerModel> lstOfCustomerModel = CustomerDALHelper.QueryCustomer(_customerModel);
                    if (lstOfCustomerModel != null && lstOfCustomerModel.Count > 0)
                    {
                        wayBillModel.CompanyId = Int32.Parse((lstOfCustomerModel[0]).Company);
                        wayBillModel.Marks = (lstOfCustomerModel[0]).Number;
                    }
                    else
                    {
                        wayBillModel.CompanyId = 1;
                    }

                    // Builds the goods name from the declared name and quantity, for example
                    // "Shoes" and 3 give "Shoes*3". The same text is copied onto every express
                    // row.
                    wayBillModel.GoodsName = wayBillModel.DeclareName + "*" + wayBillModel.QTY;

                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();
                    // Every write until Commit goes through this transaction. If anything throws
                    // first, disposing the connection leaves the transaction uncommitted, so none
                    // of the rows persist.
                    IDbTransaction tran = conn.BeginTransaction();
                    // The id is obtained before the insert rather than from an identity column, so
                    // it can be reused for the fee, the link rows and the number update.
                    long WaybillID = getWaybillId();
                    // Shipping method and channel supplier are read again from the channel entry,
                    // and the stock is the first warehouse with FFORBIDSTATUS=0, all inside the
                    // insert.
                    string sql = "INSERT INTO T_SAL_WayBill (FID,fCustNumer,fConsignees,fState,fCity,fArea,fTel,fPortId,fPostcode,fAddress,fShippingChannelId,fRemarks,FSTATUS,FORDERTYPE,FCREATEDATE,FSHIPPINGMETHODID,fGoodsNatureId,FMARKS,fChannelSupplierId,FSTOCKID,FCompanyId,FCUSTOMERID,FTotalDeclaredValue,FPAYMENTMETHOD,FACTUALDECLAREDVALUE,FWEIGHT,fGoodsName) VALUES ("
                                          + "@WaybillID,@CustNumer,@Consignees,@State,@City,@Area,@Tel,@PortId,@Postcode,@Address,@ShippingChannelId,@Remarks,@Status,@OrderType,getdate(),(select top 1 FSHIPPINGMETHODID from T_BD_SHIPPINGCHANNELENTRY where fid=@ShippingChannelId),@GoodsNatureId,@Marks,(select top 1 fChannelSupplierId from T_BD_SHIPPINGCHANNELENTRY where fid=@ShippingChannelId),(select top 1 FID from T_BD_WAREHOUSE where FFORBIDSTATUS=0),@CompanyId,@CustomerId,@TotalDeclaredValue,@PaymentMethod,@ActualDeclaredValue,@Weight,@GoodsName);";
                    t = conn.Execute(sql, new
                    {
                        WaybillID,
                        wayBillModel.CustNumer,
                        wayBillModel.Consignees,
                        wayBillModel.State,
                        wayBillModel.City,
                        wayBillModel.Area,
                        wayBillModel.Tel,
                        wayBillModel.PortId,
                        wayBillModel.Postcode,
                        wayBillModel.Address,
                        wayBillModel.ShippingChannelId,
                        wayBillModel.Remarks,
                        wayBillModel.Status,
                        wayBillModel.OrderType,
                        wayBillModel.GoodsNatureId,
                        wayBillModel.Marks,
                        wayBillModel.CompanyId,
                        wayBillModel.CustomerId,
                        wayBillModel.TotalDeclaredValue,
                        wayBillModel.PaymentMethod,
                        wayBillModel.ActualDeclaredValue,
                        wayBillModel.Weight,
                        wayBillModel.GoodsName
                    }, tran);

                    // The id is written back to the model here because AddWaybillFee and the link
                    // inserts read it from the model.
                    wayBillModel.Id = WaybillID;
                    string NUMBER = wayBillModel.Id.ToString();
                    result = (long)wayBillModel.Id;
                    NumberResult = "";
                    bool flag = AddWaybillFee(wayBillModel, tran, conn, userSession);
                    // The declared value and weight are split evenly across the parcels. For
                    // example, 90 and 6 over three express numbers give 30 and 2 on each express
                    // row.
                    decimal TotalDeclaredValue = Transformation.ToDecimal(wayBillModel.TotalDeclaredValue / expressNoArray.Length);
                    decimal Weight = Transformation.ToDecimal(wayBillModel.Weight / expressNoArray.Length);
                    foreach (var num in expressNoArray)
                    {
                        // Each express row is created as one piece awaiting inbound, with the
                        // number trimmed and upper-cased. SCOPE_IDENTITY returns its new id, which
                        // is then used for the link row.
                        sql = "INSERT INTO T_SAL_DELIVERYEXPRESS (fExpressNO,FCREATEDATE,FSTORAGEDATE,FSTATUS,FISORDER,FPCS,FCOMPANYID,FCUSTOMERID,FWEIGHT,FTYPE,FSTOCKID,FGoodsValue,fGoodsName) VALUES (@ExpressNo,getdate(),getdate(),'待入库','已下单',1,@CompanyId,@CustomerId,@Weight,'一件代发',(select top 1 FID from T_BD_WAREHOUSE where FFORBIDSTATUS=0),@GoodsValue,@GoodsName);SELECT SCOPE_IDENTITY();";
                        int r = conn.QueryFirstOrDefault<int>(sql, new { ExpressNo = num.Trim().ToUpper(), wayBillModel.CompanyId, wayBillModel.CustomerId, Weight, GoodsValue = TotalDeclaredValue, wayBillModel.GoodsName }, tran);

                        // Links the waybill to the express row just created. Both values are
                        // numeric ids concatenated into the SQL.
                        sql = "INSERT INTO T_SAL_WAYBILL_E (FWAYBILLID,FEXPRESSID) VALUES (" + wayBillModel.Id.ToString() + "," + r.ToString() + ");";
                        t = conn.Execute(sql, null, tran);
                    }
                    sql = "";
                    // For one particular login company the stored and returned waybill number is
                    // the id prefixed with "DGJ". Otherwise it is the bare id.
                    if (userSession.LoginCompany == "大管家")
                    {
                        NumberResult = "DGJ" + NUMBER;
                        sql = sql + " update T_SAL_WayBill set FNUMBER='DGJ" + NUMBER + "' where fid='" + wayBillModel.Id.ToString() + "';";
                    } 
                    else
                    {
                        NumberResult =  NUMBER;
                        sql = sql + " update T_SAL_WayBill set FNUMBER='" + NUMBER + "' where fid='" + wayBillModel.Id.ToString() + "';";
                    }
                    t = conn.Execute(sql, null, tran);

                    // The operation log and info log are written only after commit, using the same
                    // open connection outside the transaction.
                    tran.Commit();
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = result,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = System.DateTime.Now.ToString(),
                        OperateType = OperationLogType.Create,
                        Contents = string.Format("API接收新增运单{0}", wayBillModel.Id),
                        JsonData = ""
                    }, conn);
                    logger.Info("API接收新增运单" + JsonConvert.SerializeObject(wayBillModel));
                }
            }
            catch (Exception ex)
            {
                // Errors are rethrown to the caller, and result is returned only after a
                // successful commit.
                throw ex;
            }
            return result;
        }


        /// <summary>
        /// 大管家-打印运单-三大块面单
        /// </summary>
        public static string DGJPrintHYDBWayBillFaceSheet(DGJPrintFaceSheetWaybillModel printFaceSheetWaybillModel)
        {
            // Returns the download path built from fileName. An error is rethrown, so an empty
            // name is never returned.
            string fileName = "";
            string excelExportFolderDir = "";

            try
            {
                List<HY_LABELModel> ireturnJson = new List<HY_LABELModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = $@"select Id,WayBillNumber,ShippingMarks,ShippingMethodName,Status,Remarks
                                                ,ShipToContact,ShipToAddress,ShipToTel,IsDefault
                                                ,Volume,GoodsName,Qty,Mark,CountryCode,ShortNumber,DELIVERYEXPRESSNO,StorageDate
                                                from V_SAL_WayBillPackageLabelData where WayBillNumber=@WayBillNumber;";

                    // WayBillNumbers is passed as the single value compared with WayBillNumber in
                    // the label view. Every matching view row becomes one label model.
                    ireturnJson = conn.Query<HY_LABELModel>(sql, new { WayBillNumber = printFaceSheetWaybillModel.WayBillNumbers }).ToList();

                    if (ireturnJson.Count <= 0)
                    {
                        throw new Exception("未查询到运单");
                    }

                    string exportFileFolder = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    // Output goes to the configured export root plus the fixed export sub-path.
                    // That same folder is what the returned download path points into.
                    excelExportFolderDir = String.Format("{0}\\{1}", exportFileFolder, ExportFilePath.ExportPath);

                    // The export folder is cleaned, called with 5, before a new file is written.
                    // Both print methods share this folder.
                    ExcelHeper.DeleteSpecialDirectoryData(excelExportFolderDir, 5);

                    // The file is named from the first row's waybill number plus a yyyyMMddHHmmss
                    // timestamp. Two prints of the same waybill in the same second would get the
                    // same name.
                    fileName = ireturnJson[0].WayBillNumber + $@"-{ System.DateTime.Now.ToString("yyyyMMddHHmmss")}.pdf";

                    // All rows and the request model go to one PDF at the combined folder and file
                    // path.
                    ExcelHeper.PRINELORPrintPRIRIZAWayBillFaceSheet($@"{excelExportFolderDir}\{fileName}",
                        printFaceSheetWaybillModel,
                        ireturnJson);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return "https://labels.example/Download/Export/" + fileName;
        }

        /// <summary>
        /// 大管家-打印运单-2025小标签
        /// </summary>
        public static string DGJPrintWayBillFaceSheet(DGJPrintFaceSheetWaybillModel printFaceSheetWaybillModel)
        {
            string fileName = "";
            string excelExportFolderDir = "";

            // A request carrying any express numbers is refused, so only waybill-number lookup is
            // accepted. ExpressNO must be non-null for this check.
            if (printFaceSheetWaybillModel.ExpressNO.Count > 0)
            {
                throw new Exception("该接口不支持使用快递单号生成！");
            }

            // This filter text is inserted verbatim after WHERE, so the query matches waybills by
            // FNUMBER against the bound parameter.
            string waybillTableSql = $@"t1.FNUMBER=@WaybillNumbers;";

            try
            {
                List<HySmallLABELModel> ireturnJson = new List<HySmallLABELModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // WeightArr uses STUFF over FOR XML PATH to join every T_SAL_WAYBILL_V weight
                    // for the waybill with commas, at two decimals. For example, 1.5 and 2 give
                    // "1.50,2.00". ISNULL turns "no rows" into an empty string. A payment method
                    // of 1 prints as COD, and anything else, including null, prints as prepaid.
                    string sql = $@"select 
isnull( stuff((
select ',' + CONCAT(CONVERT(NUMERIC(10, 2),tb0.FWeight),'') from T_SAL_WAYBILL_V tb0  where tb0.FWAYBILLID = t1.FID for xml path('')),1,1,''),'') WeightArr,
t1.FTRACKNO as TrackNo,t1.FNUMBER as WayBillNumber, t1.FID WayBillId,
                t1.FConsignees as ShipToContact,t2.FNAME AS PortName,t1.FACTUALDECLAREDVALUE as ActualDeclaredValue,
                t1.FAddress as ShipToAddress,t1.FWEIGHT as Weight,t8.FSHORTNAME CompanyName,
                '' as ShipToCity,'' as ShipToState,t3.FNAME as CustomerName,t3.FNUMBER as CustomerNumber,t1.FCustomerId CustomerId,
                t1.FPostcode as ShipToPostCode,t1.FTEL as ShipToTel,t1.FSTATUS AS Status,
                t6.FACCOUNT as AccountSupplier,t6.FCHANNELNAME as NameSupplier,t5.FNAME NameChannel,t5.FNUMBER as NumberChannel,
                t1.FTOTALDECLAREDVALUE as DeclareValue ,t1.FQTY as Qty,t1.FRemarks as Remarks,
                t6.FNUMBER as NumberSupplier,e.CompanyLogo,t7.FPayCharge as PayCharge,
                t1.FMARKS as ShippingMarks,t1.FGOODSNAME as GoodsName  ,case isnull(FPAYMENTMETHOD,0) when 1 then 'COD到付' else '预付' end as PayMentMethod,
                isnull(t7.FACTUALPAYMENT,0) ActualPayment,
                t9.FExpressQTY as ExpressQTY
                from T_SAL_WAYBILL t1
                left join T_SAL_WAYBILL_FEE t7 on t1.FId=t7.FWAYBILLID
                left join T_BD_CUSTOMER t3 on t1.FCUSTOMERID=t3.FID
                 left join T_BD_SUPPORTINFO t2 on t1.FPORTID=t2.FID
                left join T_BD_SUPPORTINFO t4 on t1.FSHIPPINGMETHODID=t4.FID
                left join T_BD_SHIPPINGCHANNELENTRY t5 on t1.FSHIPPINGCHANNELID=t5.FID
                left join T_BD_CHANNEL_SUPPLIER t6 on t1.FCHANNELSUPPLIERID=t6.FID
                left join V_BD_PeersInfo e on e.CustomerId=t1.FCustomerId
                left join T_BD_COMPANY t8 on t1.FCompanyId=t8.FId
                left join T_SAL_WAYBILL_STATISTICS t9 on t1.FId=t9.FWAYBILLID 
                outer apply (select top 1 FEXPRESSID from T_SAL_WAYBILL_E where FWAYBILLID=t1.FID) w_e
                left join T_SAL_DELIVERYEXPRESS express on w_e.FEXPRESSID=express.FID
                
                    where {waybillTableSql}";


                    // Only WaybillNumbers is referenced in the SQL. Each matching waybill row
                    // becomes one small-label model.
                    ireturnJson = conn.Query<HySmallLABELModel>(sql, new { WaybillNumbers = printFaceSheetWaybillModel.WayBillNumbers, ExpressNOs = printFaceSheetWaybillModel.ExpressNO }).ToList();

                    if (ireturnJson.Count <= 0)
                    {
                        throw new Exception("未查询到运单");
                    }

                    // Runs one extra query per waybill to attach its parcels through the
                    // T_SAL_WAYBILL_E links. The left join to the dimension table can repeat a
                    // parcel once for each dimension row it has.
                    foreach (HySmallLABELModel model in ireturnJson)
                    {
                        // WayBillId comes from the previous query, so it is a numeric id
                        // interpolated into the SQL text.
                        String expressSql = $@"
                             select express.fShelfNO ShelfNO, express.FEXPRESSNO ExpressNO, express_v.FLENGTH Length,
                                express_v.FWIDTH Width, express_v.FHEIGHT Height
                             from T_SAL_DELIVERYEXPRESS express
                             left join T_SAL_DELIVERYEXPRESS_V express_v on express.FID = express_v.FEXPRESSID
                             left join T_SAL_WAYBILL_E w_e on w_e.FEXPRESSID = express.FID
                             where w_e.FWAYBILLID = {model.WayBillId}
                        ";
                        List<ExpressModel> expressModels = conn.Query<ExpressModel>(expressSql).ToList();
                        model.ExpressModels = expressModels;
                    }

                    // Uses the same export-folder, cleanup and file-naming steps as the
                    // three-block print above.
                    string exportFileFolder = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    excelExportFolderDir = String.Format("{0}\\{1}", exportFileFolder, ExportFilePath.ExportPath);

                    ExcelHeper.DeleteSpecialDirectoryData(excelExportFolderDir, 5);

                    fileName = ireturnJson[0].WayBillNumber + $@"-{ System.DateTime.Now.ToString("yyyyMMddHHmmss")}.pdf";


                    // Writes the small-label PDF from the waybill rows and their attached parcel
                    // lists.
                    ExcelHeper.PRINELORPrintWayBillFaceSheet($@"{excelExportFolderDir}\{fileName}",
                        printFaceSheetWaybillModel,
                        ireturnJson);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return "https://labels.example/Download/Export/" + fileName;
        }
    }
}
