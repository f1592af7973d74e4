/*
 * Two SQL Server workflows run here through Dapper. The first reads one waybill, joined with its
 * customer, port, channel, supplier, fee, company and statistics rows. It passes those label rows
 * to a PDF writer and returns a download address for the new file. The second checks a pushed
 * waybill and resolves its goods nature, country, shipping channel and customer. It then inserts
 * the waybill, its image row, its fee row and a creation log in one transaction, and adds a track
 * record after the commit. AddWaybillFee takes the caller's open connection and transaction, so
 * the fee row commits or rolls back with the waybill.
 */
namespace MIROVIA.Services.LY.DAL
{
    using Dapper;
    using MIROVIA.Services.LY.Model;
    using MIROVIA.Services.LY.Library;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using log4net;
    using Newtonsoft.Json;

    public static class ObroDexDALHelper
    {
        /// <summary>
        /// Shared log4net logger; the push method writes the inserted model to it at Info, and
        /// AddWaybillFee logs failures to it at Error.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// Loads the label data for one waybill, renders it into a timestamped PDF in the export
        /// folder and returns the download address for that file; it throws if no waybill matches.
        /// </summary>
        public static string QSPrintWayBillFaceSheet(DGJPrintFaceSheetWaybillModel printFaceSheetWaybillModel)
        {
            string pdfname = "";
            try
            {
                List<HySmallLABELModel> smallLabelModels = new List<HySmallLABELModel>();
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Builds a WeightArr column holding the per-piece weights from
                    // T_SAL_WAYBILL_V, each rounded to two decimals and comma-joined; stuff drops
                    // the leading comma and isnull yields an empty string when there are no
                    // pieces. Pieces of 1.5 and 2 give "1.50,2.00".
                    string WeightArrsql = "isnull( stuff((\r\nselect ',' + CONCAT(CONVERT(NUMERIC(10, 2),tb0.FWeight),'') from T_SAL_WAYBILL_V tb0  where tb0.FWAYBILLID = t1.FID for xml path('')),1,1,''),'') WeightArr";
                    string sql = $@"select 
{WeightArrsql}
,t1.FTRACKNO as TrackNo,t1.FNUMBER as WayBillNumber, 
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
                ";
                    #region 
// The filter is an equality on FNUMBER, so the WayBillNumbers value is matched as one exact
// waybill number, not as a list.
sql+=@"
                    where t1.FNUMBER=@WaybillNumbers;";
                    #endregion
                    // Any matching rows go into smallLabelModels, but only the first row's
                    // WayBillNumber names the file; the whole list goes to the PDF writer.
                    smallLabelModels = oDapper.Query<HySmallLABELModel>(sql,new { WaybillNumbers= printFaceSheetWaybillModel.WayBillNumbers}).ToList();

                    // An empty result stops the method before any file work, so no PDF is written
                    // and no address is returned.
                    if (smallLabelModels.Count <= 0)
                    {
                        throw new Exception("未查询到运单");
                    }
                    string path = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string exportPath = $"{path}\\{ExportFilePath.ExportPath}";

                    // Calls the export helper's cleanup on the target folder before the new PDF is
                    // written there.
                    ExcelHeper.DeleteSpecialDirectoryData(exportPath, 5);

                    // The file name is the waybill number, a hyphen and the current local time in
                    // yyyyMMddHHmmss form, so each print of the same waybill gets its own file
                    // down to the second.
                    pdfname = smallLabelModels[0].WayBillNumber + $"-{DateTime.Now.ToString("yyyyMMddHHmmss")}.pdf";

                    // The writer gets the full target path, the request model and the label rows;
                    // the address below is only valid if this call succeeded.
                    ExcelHeper.QSPrintWayBillFaceSheet($"{exportPath}\\{pdfname}", printFaceSheetWaybillModel, smallLabelModels);


                }
            }
            catch (Exception)
            {
                // A bare throw rethrows the exception with its stack trace, so callers see the
                // query or PDF error itself.
                throw;
            }

            // The returned address is a fixed download prefix plus the generated file name, not
            // the local export path.
            return "https://labels.example/Download/Export/" + pdfname;
        }

        /// <summary>
        /// 同行推送
        /// </summary>
        /// <param name="waybill">同行推送的运单信息</param>
        /// <param name="customerId">当前登录用户关联的客户类型ID</param>
        /// <returns></returns>
        public static string ObroDexWaybillPush(DaGuanJiaWayBillPush waybill, long? customerId, UserSession userSession)
        {
            // Holds the new waybill number; it is only returned after the commit and the track
            // insert have both succeeded.
            string waybillid = "";

            //判断必填项
            if (string.IsNullOrEmpty(waybill.Consignees)
                || string.IsNullOrEmpty(waybill.Tel)
                || string.IsNullOrEmpty(waybill.State)
                || string.IsNullOrEmpty(waybill.City)
                || string.IsNullOrEmpty(waybill.Postcode)
                || string.IsNullOrEmpty(waybill.Address)
                || string.IsNullOrEmpty(waybill.GoodsName))
            {
                throw new Exception("(联系人、电话、省、市、邮编、地址、品名)信息不能为空");
            }

            // Declared outside the using block so that wId is still in scope for the track insert
            // after the connection is disposed.
            IDbTransaction transaction = null;
            long wId = 0;

            //事务
            try
            {
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // This log entry is not given the transaction, so it is not rolled back if a
                    // later step fails.
                    CommonDALHelper.WriteOperateLog_D(new List<OperationLogModel> { new OperationLogModel
                    {
                        UserId = 99999,
                        BillId = 123,
                        TableName = DBTableName.Deliver,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "===========实体入参qs==========",
                        Contents = JsonConvert.SerializeObject(waybill),
                        JsonData="123",
                        Remarks="123"
                    } 
                    }, oDapper);
                    //数据库连接
                    if (oDapper.State == ConnectionState.Closed)
                        oDapper.Open();
                    // Every later query and insert that takes this transaction commits or rolls
                    // back together. If an exception leaves the using block before Commit,
                    // disposing the connection rolls the pending transaction back.
                    transaction = oDapper.BeginTransaction();

                    #region 运单相关基础数据验证

                    //出货渠道
                    string sql = @"select FID as Id, FNUMBER as Number from T_BD_SUPPORTINFO where FNUMBER = @Number";
                    SupportInfoModel goodsNature;
                    try
                    {
                        // QueryFirst throws when no row matches, and the catch turns that into a
                        // message naming the missing goods nature number.
                        goodsNature = oDapper.QueryFirst<SupportInfoModel>(sql, new { Number = waybill.GoodsNatureNumber }, transaction);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("未找到出货渠道：" + waybill.GoodsNatureNumber+ "，错误信息"+ex.Message);
                    }

                    //国家
                    sql = @"select FID as Id, FNUMBER as Number from T_BD_SUPPORTINFO where FNUMBER = @Number";
                    SupportInfoModel country;
                    try
                    {
                        // The same T_BD_SUPPORTINFO lookup as above, keyed by PortNumber; its Id
                        // becomes the waybill's PortId.
                        country = oDapper.QueryFirst<SupportInfoModel>(sql, new { Number = waybill.PortNumber }, transaction);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("未找到国家二字码：" + waybill.PortNumber+ "，错误信息" + ex.Message);
                    }

                    //运输渠道
                    V_ShippingChannelModel ship = CommonDALHelper.QueryShippingChannel(new V_ShippingChannelModel
                    {
                        Number = waybill.ShippingChannelNumber
                    }).FirstOrDefault();
                    CommonDALHelper.WriteOperateLog_D(new List<OperationLogModel> { new OperationLogModel
                    {
                        UserId = 99999,
                        BillId = 123,
                        TableName = DBTableName.Deliver,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "===========出货渠道查询qs==========",
                        Contents = JsonConvert.SerializeObject(ship),
                        JsonData="123",
                        Remarks="123"
                    }
                    }, oDapper);


                    // The shipping channel lookup uses FirstOrDefault, so a missing channel shows
                    // up as null here. It is turned into an exception, not a default id.
                    WayBillModel omodel = new WayBillModel();
                    if (ship != null)
                    {
                        omodel.ShippingChannelId = ship.Id;
                        omodel.ShippingMethodId = ship.ShippingMethodId;
                    }
                    else
                    {
                        throw new Exception("未找到出货渠道编码为" + waybill.ShippingChannelNumber + "的数据");
                    }


                    //公司
                    sql = string.Format(@"select FID as Id, FNUMBER as Number, FNAME as Name, FCOMPANY as Company  from T_BD_CUSTOMER where FID = {0}", customerId);
                    CustomerModel companyInfo;
                    try
                    {
                        // The customer row is read by the customerId argument. A null or unknown
                        // id makes QueryFirst fail, and the catch reports that id.
                        companyInfo = oDapper.QueryFirst<CustomerModel>(sql, null, transaction);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format("未找到公司信息：{0}，错误信息{1}" , customerId,ex.Message));
                    }
                    #endregion
                    //运单

                    wId = WayBillDALHelper.getWaybillId();
                    omodel.Number = wId.ToString();
                    waybillid = omodel.Number;
                    omodel.CustNumer = waybill.CustNumer;
                    //运输方式
                    omodel.GoodsNatureId = goodsNature.Id;
                    // Apostrophes are doubled in the goods name, consignee and address before the
                    // values are stored in the model.
                    omodel.GoodsName = waybill.GoodsName.Replace("'", "''");
                    omodel.ActualDeclaredValue = ToolClass.Transformation.ToDecimal(waybill.ActualDeclaredValue);
                    omodel.Consignees = waybill.Consignees.Replace("'", "''");
                    omodel.Tel = waybill.Tel;
                    omodel.PortId = country.Id;
                    omodel.State = waybill.State;
                    omodel.City = waybill.City;
                    omodel.Postcode = waybill.Postcode;
                    omodel.Address = waybill.Address.Replace("'", "''");
                    omodel.Remarks = waybill.Remarks;
                    omodel.CustomerId = customerId;
                    // CompanyId comes from the customer's FCOMPANY text. An empty value gives 0,
                    // and non-numeric text makes long.Parse throw, which leaves the transaction
                    // uncommitted.
                    omodel.CompanyId = string.IsNullOrEmpty(companyInfo.Company) ? 0 : long.Parse(companyInfo.Company);
                    omodel.STOCKID = 1;
                    // New pushed waybills get this initial status text and stock 1; Marks takes
                    // the customer's number.
                    omodel.Status = "待出货";
                    omodel.Marks = companyInfo.Number;
                    omodel.QTY = waybill.Qty;
                    omodel.Supplier = "同行推送";

                    SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(omodel);
                    //转换自增ID
                    searchFormate.InsertField = searchFormate.InsertField.Replace("(", "(FID,");
                    searchFormate.InsertValue = searchFormate.InsertValue.Replace("(", "(" + wId.ToString() + ",");

                    string insert = @"insert into T_SAL_WAYBILL " + searchFormate.InsertField + " values " + searchFormate.InsertValue;
                    // A second statement in the same batch adds the image row. It is keyed by the
                    // same id, stores waybill.PDF through @ImageUri, and records creator 0 with
                    // the server's current time.
                    insert +=@"INSERT INTO [dbo].[T_SAL_WAYBILL_I]([FWAYBILLID] ,[FIMAGEURI] ,[FCREATERID] ,[FCREATEDATE] ) VALUES (" + wId.ToString() + ",@ImageUri,0,getdate());";
                    // DynamicParameters built from omodel exposes the model's properties as named
                    // parameters; ImageUri is added alongside them.
                    DynamicParameters parameters = new DynamicParameters(omodel);
                    parameters.Add("ImageUri", waybill.PDF);
                    int result = oDapper.Execute(insert, parameters, transaction);

                    //运单费用
                    omodel.Id = wId;//运单费用需用到运单ID
                    // The fee row uses the same connection and transaction, so a false result here
                    // leads to the exception below and the waybill insert is rolled back.
                    bool feeResult = AddWaybillFee(omodel, transaction, oDapper, userSession);
                    if (!feeResult)
                    {
                        throw new Exception("运单费用新增失败：" + omodel.Id);
                    }

                    // 新增插入客户端操作日志
                    OperationLogModel operationLog = new OperationLogModel();
                    operationLog.UserId = omodel.CreaterId;
                    operationLog.BillId = omodel.Id;
                    operationLog.TableName = DBTableName.WAYBILL;
                    operationLog.OperateDate = DateTime.Now.ToString();
                    operationLog.OperateType = OperationLogType.Create;
                    operationLog.Contents = $"大管家推送运单API接收新增运单{ omodel.Id}";
                    operationLog.JsonData = "";
                    // Unlike the earlier log calls, this creation log is given the transaction, so
                    // it is kept only if the commit happens.
                    CommonDALHelper.WriteOperateLog(operationLog, oDapper, transaction);

                    logger.Info("API接收新增运单" + JsonConvert.SerializeObject(omodel));

                    transaction.Commit();
                }

                // The track step runs after the connection is closed and committed. If it throws,
                // the waybill stays saved but the caller gets the exception instead of the number.
                SupportInfoModel support = CommonCache.GetSupportInfoBySupportInfoNumber("YDRK");
                
                //流程跟踪（在事务里执行会报错，所以跳出来新增）
                TrackDALHelper.AddWayBillTrack(new SupportTrackModel {
                    WayBillId=wId,
                    TrackId = support.Id,
                    Token = waybill.Token
                }, userSession);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return waybillid;
        }

        /// <summary>
        /// Inserts one zero-amount fee row for the waybill on the caller's connection and
        /// transaction. It returns true when a row was written; any exception is logged and
        /// reported as false rather than thrown.
        /// </summary>
        public static bool AddWaybillFee(WayBillModel wayBillModel, IDbTransaction oDbTransaction, SqlConnection oDapper, UserSession userSession = null)
        {
            bool result = false;
            try
            {
                List<WayBillFeeDetailsModel> wayBillFees = new List<WayBillFeeDetailsModel>();

                WayBillFeeDetailsModel wayBillFee = new WayBillFeeDetailsModel();
                wayBillFee.ActualPayment = 0;
                wayBillFee.TotalAmount = 0;
                wayBillFee.Coupon = 0;
                wayBillFee.PaymentStatus = PaymentStatus.updatedFreight;
                wayBillFee.CreaterId = wayBillModel.CreaterId;
                // With no creator on the model, the session user becomes the creator; a null
                // session then throws, which the catch turns into a false result.
                if (!wayBillFee.CreaterId.HasValue)
                {
                    wayBillFee.CreaterId = userSession.UserId;
                }
                wayBillFee.CreateDate = DateTime.Now.ToString();
                // A missing customer id is stored as 0, not NULL.
                wayBillFee.CustomerId = wayBillModel.CustomerId.HasValue ? wayBillModel.CustomerId : 0;
                wayBillFee.CompanyId = wayBillModel.CompanyId;
                wayBillFee.WayBillId = wayBillModel.Id;
                // Each optional cost is copied only when it is present and positive; null, zero or
                // negative values are stored as 0. An InsuranceCost of -5 becomes 0.
                if (wayBillModel.InsuranceCost != null && wayBillModel.InsuranceCost.Value > 0)
                {
                    wayBillFee.InsuranceCost = wayBillModel.InsuranceCost;
                }
                else
                {
                    wayBillFee.InsuranceCost = 0;
                }

                if (wayBillModel.FumigationCost != null && wayBillModel.FumigationCost.Value > 0)
                {
                    wayBillFee.FumigationCost = wayBillModel.FumigationCost;
                }
                else
                {
                    wayBillFee.FumigationCost = 0;
                }

                if (wayBillModel.CustomsClearanceFee != null && wayBillModel.CustomsClearanceFee.Value > 0)
                {
                    wayBillFee.CustomsClearanceFee = wayBillModel.CustomsClearanceFee;
                }
                else
                {
                    wayBillFee.CustomsClearanceFee = 0;
                }

                // ForkliftFee is written to the SPECIALOPERATIONFEE column, converted to decimal.
                if (wayBillModel.ForkliftFee != null && wayBillModel.ForkliftFee > 0)
                {
                    wayBillFee.SpecialOperationFee = wayBillModel.ForkliftFee == null ? (decimal?)null : (decimal)wayBillModel.ForkliftFee;
                }
                else
                {
                    wayBillFee.SpecialOperationFee = 0;
                }
                var peersInfo = CommonCache.GetCompanyInfo(wayBillModel.CompanyId.ToString());
                wayBillFee.CustomerType = CustomerType.customer;

                wayBillFees.Add(wayBillFee);

                string sSql = string.Format(@"insert T_SAL_WAYBILL_FEE (FWAYBILLID,FCUSTOMERID,FCOMPANYID,FPAYMENTSTATUS,FCREATERID,FCREATEDATE,FCUSTOMERTYPE,FActualPayment,FTotalAmount,FCoupon,fInsuranceCost,FFumigationCost,FCustomsClearanceFee,FSPECIALOPERATIONFEE)
                                                                values (@WayBillId,@CustomerId,@CompanyId,@PaymentStatus,@CreaterId,@CreateDate,@CustomerType,@ActualPayment,@TotalAmount,@Coupon,@InsuranceCost,@FumigationCost,@CustomsClearanceFee,@SpecialOperationFee);SELECT SCOPE_IDENTITY();");

                // Given a list, Dapper's Execute runs the statement once per element and sums the
                // affected rows. With one element a successful insert gives 1, and the
                // SCOPE_IDENTITY result is not read.
                int nRes = oDapper.Execute(sSql, wayBillFees, oDbTransaction);
            
                result = nRes > 0 ? true : false;
            }
            catch (Exception ex)
            {
                logger.Error("运单费用新增失败：" + wayBillModel.Id, ex);
            }
            return result;
        }
    }
}
