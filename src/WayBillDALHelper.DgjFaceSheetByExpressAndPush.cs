/*
 * Two static data-access routines with separate roles. The first prints label PDFs for waybills
 * found by package express number. It queries the label rows, attaches each waybill's packages,
 * writes a PDF into the configured export directory and returns a download address. The second
 * takes a pushed waybill and checks its required fields. In one transaction it resolves the goods
 * nature, port, shipping channel and customer, inserts the waybill, its image row and its fees,
 * and commits. After the connection closes it records a first tracking node. Each method opens its
 * own SQL connection from configuration, and they share no state.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Builds the face-sheet PDF and returns a fixed download prefix joined to the generated
        /// file name, not the server path. The caller must leave WayBillNumbers empty, and
        /// ExpressNO drives the lookup; for example, ExpressNO ["A","B"] selects every waybill
        /// linked to package A or B.
        /// </summary>
        public static string DGJPrintWayBillFaceSheetByExpressNO(DGJPrintFaceSheetWaybillModel printFaceSheetWaybillModel)
        {
            string UrlFileName = "";
            string exportFilePath = "";
            // Requests by waybill number are rejected outright, so this entry point serves
            // express-number lookups only.
            if (printFaceSheetWaybillModel.WayBillNumbers.Count > 0)
            {
                throw new Exception("该接口不支持查询运单生成！");
            }
            // Fallback filter, used only when ExpressNO is empty; it binds the WaybillNumbers
            // value from the model.
            string sql_where = "t1.FNUMBER=@WaybillNumbers;";
            if (printFaceSheetWaybillModel.ExpressNO.Count>0)
            {
                // Dapper expands the list into one parameter per item. Because the join runs
                // through T_SAL_WAYBILL_E, a waybill linked to several listed packages returns one
                // row per match.
                sql_where = "express.FEXPRESSNO in @ExpressNOs";
            }
            try
            {
                List<HySmallLABELModel> labelModelList = new List<HySmallLABELModel>();
                using (var connection = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // WeightArr joins the per-piece weights with STUFF and FOR XML PATH, rounds
                    // each to two decimals and strips the leading comma. For example, 1.5 and 2
                    // give "1.50,2.00", and no pieces give an empty string. PayMentMethod maps
                    // FPAYMENTMETHOD 1 to the cash-on-delivery label and anything else, including
                    // null, to prepaid.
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
                left join T_SAL_WAYBILL_E w_e on t1.FID=w_e.FWAYBILLID
                left join T_SAL_DELIVERYEXPRESS express on w_e.FEXPRESSID=express.FID
                
                    where {sql_where}";
                    labelModelList = connection.Query<HySmallLABELModel>(sql, new { WaybillNumbers= printFaceSheetWaybillModel.WayBillNumbers ,ExpressNOs = printFaceSheetWaybillModel.ExpressNO }).ToList();
                    // An empty result throws before any export directory or file work happens.
                    if (labelModelList.Count <= 0)
                    {
                        throw new Exception("未查询到运单");

                    }
                    // Runs one extra query per returned row and attaches that waybill's packages
                    // with shelf number and dimensions; the left join to the _V table gives one
                    // entry per dimension row.
                    foreach (var item in labelModelList)
                    {
                            sql = $@"
                             select express.fShelfNO ShelfNO, express.FEXPRESSNO ExpressNO, express_v.FLENGTH Length,
                                express_v.FWIDTH Width, express_v.FHEIGHT Height
                             from T_SAL_DELIVERYEXPRESS express
                             left join T_SAL_DELIVERYEXPRESS_V express_v on express.FID = express_v.FEXPRESSID
                             left join T_SAL_WAYBILL_E w_e on w_e.FEXPRESSID = express.FID
                             where w_e.FWAYBILLID = {item.WayBillId}
                        ";
                            var expresses = connection.Query<ExpressModel>(sql).ToList();
                            item.ExpressModels = expresses;
                    }
                    // The export directory is the configured root joined with a constant sub-path.
                    string exportPath_root = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    exportFilePath = $@"{exportPath_root}\{ExportFilePath.ExportPath}";

                    // Runs before the new PDF is written, so whatever it removes from the export
                    // directory cannot include this request's file.
                    ExcelHeper.DeleteSpecialDirectoryData(exportFilePath, 5);
                    // The name uses only the first row's waybill number plus a 14-digit seconds
                    // timestamp, e.g. "DGJ1001-" followed by the timestamp and ".pdf". Two calls
                    // in the same second for the same first waybill produce the same name.
                    UrlFileName = $"{labelModelList[0].WayBillNumber}" + string.Format("-{0}.pdf", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    //存放路径+文件名+文件
                    ExcelHeper.PRINELORPrintWayBillFaceSheet(string.Format("{0}\\{1}", exportFilePath, UrlFileName), printFaceSheetWaybillModel, labelModelList);
                }

            }
            catch (Exception ex)
            {
                // Rethrows every failure to the caller; nothing is returned on error.
                throw ex;
            }
            return $"https://files.example/Download/Export/" + UrlFileName;
        }

        /// <summary>
        /// Creates one waybill from a pushed request and returns its generated number, "DGJ"
        /// followed by the new id. The customerId is written into the customer query text directly,
        /// and userSession is passed on to fee creation and tracking.
        /// </summary>
        public static string DaGuanJiaWaybillPush(DaGuanJiaWayBillPush waybill,long? customerId,UserSession userSession)
        {

            string Number = "";
            // Consignees, Tel, State, City, Postcode, Address and GoodsName must all be non-empty,
            // or it throws before touching the database; this is also why the later Replace calls
            // on those fields never see null.
            if (!(!string.IsNullOrEmpty(waybill.Consignees) && !string.IsNullOrEmpty(waybill.Tel) && !string.IsNullOrEmpty(waybill.State) && !string.IsNullOrEmpty(waybill.City) && !string.IsNullOrEmpty(waybill.Postcode) && !string.IsNullOrEmpty(waybill.Address)) || string.IsNullOrEmpty(waybill.GoodsName))
            {
                throw new Exception("(联系人、电话、省、市、邮编、地址、品名)信息不能为空");
            }

            System.Data.IDbTransaction transaction = null;
            // Kept outside the using block because tracking needs the id after the connection is
            // disposed.
            long waybillId = 0;
            try
            {
                using (var connection = new System.Data.SqlClient.SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    #region 记录请求参数
                    // The request payload is logged without the transaction, which begins only
                    // below, so this entry is not part of the waybill's commit.
                    CommonDALHelper.WriteOperateLog_D(new List<OperationLogModel>()
                    {
                        new OperationLogModel()
                        {
                            UserId = 99999,
                            BillId = 123,
                            TableName = DBTableName.Deliver,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "===========实体入参==========",
                            Contents = Newtonsoft.Json.JsonConvert.SerializeObject(waybill),
                            JsonData = "123",
                            Remarks = "123"
                        }
                    }, connection);
                    #endregion
                    // BeginTransaction needs an open connection, so it is opened here if still
                    // closed.
                    if (connection.State == System.Data.ConnectionState.Closed) connection.Open();
                    transaction = connection.BeginTransaction();
                    //获取出货渠道
                    string nature_sql = "select FID as Id, FNUMBER as Number from T_BD_SUPPORTINFO where FNUMBER = @Number";
                    SupportInfoModel nature;
                    try
                    {
                        // QueryFirst throws when no row matches, and the catch turns that into a
                        // message naming the requested goods nature number.
                        nature = connection.QueryFirst<SupportInfoModel>(nature_sql, new { Number = waybill.GoodsNatureNumber }, transaction);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("未找到出货渠道："+ waybill.GoodsNatureNumber + "，错误信息"+ ex.Message);
                    }
                    //获取国家
                    string port_sql = "select FID as Id, FNUMBER as Number from T_BD_SUPPORTINFO where FNUMBER = @Number";
                    SupportInfoModel port;
                    try
                    {
                        // Same support-info table as the goods nature, looked up by PortNumber; a
                        // missing row is rewrapped the same way.
                        port = connection.QueryFirst<SupportInfoModel>(port_sql, new { Number = waybill.PortNumber }, transaction);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("未找到国家二字码：" + waybill.PortNumber + "，错误信息" + ex.Message);
                    }
                    //获取出货方式，物流渠道
                    V_ShippingChannelModel vir_shippingChannelModel = CommonDALHelper.QueryShippingChannel(new V_ShippingChannelModel()
                    {
                        Number = waybill.ShippingChannelNumber
                    }).FirstOrDefault();
                    #region 记录请求参数
                    CommonDALHelper.WriteOperateLog_D(new List<OperationLogModel>()
                    {
                        new OperationLogModel()
                        {
                            UserId = 99999,
                            BillId = 123,
                            TableName = DBTableName.Deliver,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "===========出货渠道查询==========",
                            Contents = Newtonsoft.Json.JsonConvert.SerializeObject(vir_shippingChannelModel),
                            JsonData = "123",
                            Remarks = "123"
                        }
                    }, connection);
                    #endregion
                    //检验运单值
                    WayBillModel wayBillModel = new WayBillModel();
                    // Copies the channel and shipping-method ids from the first matching channel;
                    // no match aborts the push.
                    if (vir_shippingChannelModel != null)
                    {
                        wayBillModel.ShippingChannelId = vir_shippingChannelModel.Id;
                        wayBillModel.ShippingMethodId = vir_shippingChannelModel.ShippingMethodId;
                    }
                    else
                    {
                        throw new Exception("未找到出货渠道编码为"+ waybill.ShippingChannelNumber+"的数据");
                    }
                    //获取客户信息
                    string customer_sql = $@"select FID as Id, FNUMBER as Number, FNAME as Name, FCOMPANY as Company  from T_BD_CUSTOMER where FID = {customerId}";
                    CustomerModel customer;
                    try
                    {
                        // No customer row makes QueryFirst throw, which is reported with the
                        // customerId.
                        customer = connection.QueryFirst<CustomerModel>(customer_sql, null, transaction);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception($"未找到公司信息：{customerId}，错误信息{ex.Message}");
                    }
                    //一个事务中获取Id
                    waybillId = getWaybillId();
                    wayBillModel.Number = "DGJ"+ waybillId;
                    Number = wayBillModel.Number;
                    // Single quotes are doubled in text fields; CustNumer and Remarks are
                    // optional, hence the null-conditional calls.
                    wayBillModel.CustNumer = waybill.CustNumer?.Replace("'", "''");
                    wayBillModel.GoodsNatureId = nature.Id;
                    wayBillModel.GoodsName = waybill.GoodsName.Replace("'", "''");
                    wayBillModel.ActualDeclaredValue = ToolClass.Transformation.ToDecimal(waybill.ActualDeclaredValue);
                    wayBillModel.Consignees = waybill.Consignees.Replace("'", "''");
                    wayBillModel.Tel = waybill.Tel.Replace("'", "''");
                    wayBillModel.PortId = port.Id;
                    wayBillModel.State = waybill.State.Replace("'", "''");
                    wayBillModel.City = waybill.City.Replace("'", "''");
                    wayBillModel.Postcode = waybill.Postcode.Replace("'", "''");
                    wayBillModel.Address = waybill.Address.Replace("'", "''");
                    wayBillModel.Remarks = waybill.Remarks?.Replace("'", "''");
                    wayBillModel.CustomerId = customerId;
                    // An empty Company maps to 0; non-numeric text makes long.Parse throw, which
                    // aborts the push.
                    wayBillModel.CompanyId = string.IsNullOrEmpty(customer.Company) == true ? 0 : long.Parse(customer.Company);
                    wayBillModel.STOCKID = 1;//创建运单时目前写死默认  2019年8月30日
                    wayBillModel.Status = "待出货";
                    // Falls back to the customer number when CustNumer is null or whitespace, e.g.
                    // "  " yields customer.Number.
                    wayBillModel.Marks = (!string.IsNullOrWhiteSpace(waybill.CustNumer) ? waybill.CustNumer : customer.Number)?.Replace("'", "''");//客户单号为空时，客户编码作为客户单号
                    wayBillModel.QTY = waybill.Qty;

                    wayBillModel.Supplier = "同行推送";
                    // The column and value lists come from the model. Each Replace acts on every
                    // "(" it finds, so the id is prepended correctly only if "(" appears once,
                    // e.g. "(FNUMBER,…)" becomes "(FID,FNUMBER,…)".
                    SearchFormateModel formate = CommonFunctionHelper.GetSearchFormate(wayBillModel);
                    formate.InsertField = formate.InsertField.Replace("(", "(FID,");
                    formate.InsertValue = formate.InsertValue.Replace("(", "("+ waybillId + ",");
                    string insertWayBillSql = $@"insert into T_SAL_WAYBILL " + formate.InsertField + " values " + formate.InsertValue;
                    // Both inserts run as one batch in one Execute; the image row shares the
                    // waybill id and takes the PDF value as a parameter.
                    insertWayBillSql += "INSERT INTO [dbo].[T_SAL_WAYBILL_I]([FWAYBILLID] ,[FIMAGEURI] ,[FCREATERID] ,[FCREATEDATE] ) VALUES ("+ waybillId+",@PdfImageUri,0,getdate());";
                    // Exposes the waybill model's properties as named parameters, with PdfImageUri
                    // added beside them.
                    var insertParameters = new DynamicParameters(wayBillModel);
                    insertParameters.Add("PdfImageUri", waybill.PDF);
                    connection.Execute(insertWayBillSql, insertParameters, transaction);
                    // The id is set only now so that fee creation and the create log refer to the
                    // inserted row.
                    wayBillModel.Id = waybillId;
                    // Fees are written through the same connection and transaction, so they commit
                    // or vanish with the waybill.
                    bool feeAdded =AddWaybillFee(wayBillModel,transaction,connection,userSession);
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = wayBillModel.CreaterId,
                        BillId = wayBillModel.Id,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.Create,
                        Contents = string.Format($@"大管家推送运单API接收新增运单{wayBillModel.Id}"),
                        JsonData = ""
                    }, connection, transaction);
                    logger.Info("API接收新增运单" + Newtonsoft.Json.JsonConvert.SerializeObject(wayBillModel));
                    // Reached only if every step above succeeded; on an earlier exception,
                    // disposing the connection discards the uncommitted transaction.
                    transaction.Commit();

                }
                //推送预选中物流节点
                SupportInfoModel supportInfo = CommonCache.GetSupportInfoBySupportInfoNumber("YDRK");
                // Runs after commit and after the connection closes, so a failure here reaches the
                // caller even though the waybill is already saved.
                TrackDALHelper.AddWayBillTrack(new SupportTrackModel
                {
                    WayBillId = waybillId,
                    TrackId = supportInfo.Id,
                    Token = waybill.Token
                }, userSession);

            }
            catch (Exception ex)
            {
                // Rethrows to the caller, so no number is returned on failure.
                throw ex;
            }
            // Still empty only if the method threw first; on success it holds the generated
            // number.
            return Number;
        }



    }
}
