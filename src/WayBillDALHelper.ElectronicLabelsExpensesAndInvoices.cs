/*
 * Requests electronic shipping labels and tracking data from a carrier web service, and edits
 * waybills, their expense rows and their declaration rows in the database. The two web methods
 * first read the waybill's reference or tracking number. They then pick the endpoint and
 * credentials by the waybill's supplier code, post a form body whose last field carries a JSON
 * payload, and wrap the parsed reply in an HttpResponseModel whose code is 0 on success and 1
 * otherwise. Each database method opens its own SqlConnection from ConfigHelper, and most run
 * inside a transaction that is committed after every statement and log write. Validation and
 * database errors surface as exceptions; a false bool result comes only from a receipt
 * confirmation that updates no row.
 */
using Dapper;
using Newtonsoft.Json;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Net.Http;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 获取运单电子面单
        /// </summary>
        /// <param name="wb"></param>
        /// <returns></returns>
        public static HttpResponseModel GetWayBill(V_WayBillModel wb)
        {
            HttpResponseModel Response = new HttpResponseModel();
            // Code starts at the failure value 1 and only a reply with success == 1 switches it to
            // 0, so every early return reports failure.
            Response.code = 1;
            #region 获取运单服务商单号
            // Marks joins FMARKS and FNUMBER with a hyphen, e.g. marks AB and number 123 give
            // AB-123; under SQL Server's default concatenation rules a NULL in either column makes
            // the whole value NULL. This value becomes the customer_reference in the label
            // request.
            string strSql = $@"
            SELECT  W.FMARKS+'-'+W.FNUMBER AS Marks
            FROM    T_SAL_WAYBILL W
            WHERE   W.FID={wb.Id}";
            var wayBillModel = GetWayBillModel(strSql);
            // A null model means no waybill row matched the Id, and the method returns before any
            // web call is made.
            if (wayBillModel == null)
            {
                Response.msg = "未查询到该运单信息";
                return Response;
            }

            //配置运单面单地址、webApiUrl等参数
            var webApiUrl = "";
            var paramsJson = "";
            // Endpoint and credentials depend on the supplier code; for a code other than the two
            // handled here, both strings stay empty.
            if (wb.SupplierCode == "YAMEI")
            {
                webApiUrl = "http://yamei.rtb56.com/webservice/PublicService.asmx/ServiceInterfaceUTF8";
                // The prefix ends with an empty paramsJson= field, so the JSON serialized below
                // can be appended directly as that field's value.
                paramsJson = $"appToken={"YOUR_APP_TOKEN"}&appKey={"YOUR_APP_KEY"}&serviceMethod={"getnewlabel"}&paramsJson=";
                // This company uses its own credentials with the same "getnewlabel" service method.
                if (wb.CompanyName == "志通") {
                    paramsJson = $"appToken={"YOUR_APP_TOKEN_2"}&appKey={"YOUR_APP_KEY_2"}&serviceMethod={"getnewlabel"}&paramsJson=";
                }
                else if (wb.CompanyName == "Exteam") {
                    paramsJson = $"appToken={YAMEIappToken}&appKey={YAMEIappKey}&serviceMethod={"getnewlabel"}&paramsJson=";
                }
            }
            else if (wb.SupplierCode == "YUNDAO")
            {
                webApiUrl = YundaoWebApiUrl;
                paramsJson = $"appToken={YundaoAppToken}&appKey={YundaoAppKey}&serviceMethod={"getnewlabel"}&paramsJson=";
            }
            #endregion
            // The request asks for labels for a single order, keyed by the Marks value read above
            // and sent with an empty end_cuscode; the fixed flag strings are sent as they stand.
            var obj = new 
            {
                data_type = "2",
                paper_on_req = "1",
                drop_off_site = "1",
                label_printable = new { AUTHORIZATION = "Y", NOTE = "", SPEC = "Y", STATE = "" }, // 是否同意返回《面单信息产生收取授权书》（AUTHORIZATION）：Y-同意、N-不同意；
                                                               // 是否返回《报文》（NOTE）：Y-返回、N-不同意；是否同意返回《产品和服务特别说明》（SPEC）：Y-同意、N-不同意；是否返回《面单同城、省内特服电话》（STATE）：Y-返回、N-不返回
                orders = new[] { new { customer_reference = wayBillModel.Marks,end_cuscode="" } }
            };
            var parms = Newtonsoft.Json.JsonConvert.SerializeObject(obj);
            // The body takes the form appToken=…&appKey=…&serviceMethod=getnewlabel&paramsJson=
            // followed by the JSON object.
            var queryParams = paramsJson + parms;

            //获取面单数据
            string strResult = HttpPostData(webApiUrl, queryParams, Encoding.UTF8, "application/x-www-form-urlencoded", null);

            // A reply equal to this exact text is treated as a failed request and is never parsed
            // as JSON.
            if (strResult == "错误")
            {
                Response.msg = "请求接口时出现错误";
                return Response;
            }
            // The parsed reply is attached in both branches, so a caller can read the provider's
            // own error details when success is not 1.
            OrderlabelResult json = Newtonsoft.Json.JsonConvert.DeserializeObject<OrderlabelResult>(strResult);
            if (json.success == 1)
            {
                Response.code = 0;
                Response.msg = "获取成功";
                Response.data = json;
            }
            else
            {
                Response.msg = "获取失败";
                Response.data = json;
            }
            
            return Response;
        }

        /// <summary>
        /// Fetches tracking events for one waybill. The flow mirrors GetWayBill, but it sends the
        /// tracking number under the gettrack method and parses the reply as OrderTrackResult.
        /// </summary>
        public static HttpResponseModel GetWayBillTrack(V_WayBillModel wb)
        {
            HttpResponseModel Response = new HttpResponseModel();
            Response.code = 1;

            #region 获取运单服务商单号
            // A tracking number already on the model is used as given; only a blank one triggers
            // the database lookup.
            if (string.IsNullOrWhiteSpace(wb.TrackNo))
            {
                string strSql = $@"
                    SELECT  W.FTRACKNO AS TrackNo
                    FROM    T_SAL_WAYBILL W
                    WHERE   W.FID={wb.Id}";
                var wayBillModel = GetWayBillModel(strSql);
                if (wayBillModel == null)
                {
                    Response.msg = "未查询到该运单服务商号";
                    return Response;
                }
                // The trimmed value is written back onto the caller's model, so the object leaves
                // this method with TrackNo filled in.
                wb.TrackNo = wayBillModel.TrackNo.Trim();
            }
            #endregion

            //配置webApiUrl等参数
            var webApiUrl = "";
            var paramsJson = "";
            // Three supplier codes are handled. Two share WebApiUrl and differ only in their
            // credential pair, and the third uses its own endpoint; any other code leaves the URL
            // and prefix empty.
            if (wb.SupplierCode == "YAMEI")
            {
                webApiUrl = WebApiUrl;
                paramsJson = $"appToken={YAMEIappToken}&appKey={YAMEIappKey}&serviceMethod={"gettrack"}&paramsJson=";
            }
            else if (wb.SupplierCode == "YAMEI1")
            {
                webApiUrl = WebApiUrl;
                paramsJson = $"appToken={YAMEI1appToken}&appKey={YAMEI1appKey}&serviceMethod={"gettrack"}&paramsJson=";
            }
            else if (wb.SupplierCode == "YUNDAO")
            {
                webApiUrl = YundaoWebApiUrl;
                paramsJson = $"appToken={YundaoAppToken}&appKey={YundaoAppKey}&serviceMethod={"gettrack"}&paramsJson=";
            }

            // ids carries one tracking number as a plain string, serialized e.g. as
            // {"ids":"TN123"}.
            var obj = new
            {
                ids = wb.TrackNo
                };
            var parms = Newtonsoft.Json.JsonConvert.SerializeObject(obj);
            //获取轨迹数据
            var queryParams = paramsJson + parms;
            string strResult = HttpPostData(webApiUrl, queryParams, Encoding.UTF8, "application/x-www-form-urlencoded", null);

            // A reply equal to this exact text is treated as a failed request, and the method
            // returns with code 1 without parsing.
            if (strResult == "错误")
            {
                Response.msg = "请求接口时出现错误";
                return Response;
            }
            // As in GetWayBill, the reply is attached whether or not success is 1, so the caller
            // sees the provider's answer either way.
            OrderTrackResult json = Newtonsoft.Json.JsonConvert.DeserializeObject<OrderTrackResult>(strResult);
            if (json.success == 1)
            {
                Response.code = 0;
                Response.msg = "获取成功";
                Response.data = json;
            }
            else
            {
                Response.msg = "获取失败";
                Response.data = json;
            }

            return Response;
        }

        /// <summary>
        /// Builds a URL-encoded query string from an object's properties, leaving out any property
        /// whose value is null. Example: an object with a = 1, b = null and c = "x y" gives
        /// a=1&amp;c=x+y, since WebUtility.UrlEncode writes spaces as +.
        /// </summary>
        public static string ToPaeameter(Object source)
        {
            StringBuilder sb = new StringBuilder(string.Empty);

            if (source == null)
                throw new System.ArgumentNullException("source", "Unable to convert object to a dictionary. The source object is null.");

            // TypeDescriptor reads properties from anonymous types and ordinary classes alike, and
            // pairs appear in the order GetProperties returns them.
            foreach (System.ComponentModel.PropertyDescriptor propDescriptor in System.ComponentModel.TypeDescriptor.GetProperties(source))
            {
                object val = propDescriptor.GetValue(source);
                if (val != null)
                {
                    sb.Append($"{System.Net.WebUtility.UrlEncode(propDescriptor.Name)}={System.Net.WebUtility.UrlEncode(val?.ToString() ?? "")}&");
                }
            }
            // Each pair ends with &, so the trailing one is trimmed; encoded names and values hold
            // no raw &, so only separators are removed. An object with no non-null properties
            // yields an empty string.
            return sb.ToString().Trim(new char[] { '&' });
        }
        #region 批量修改运单地址
        /// <summary>
        /// Overwrites the address fields of several waybills with one address in a single
        /// transaction, after checking that they all belong to one customer.
        /// </summary>
        public static bool BatchModifyWayBillAddress(BatchWaybillAddress batchWaybillAddress)
        {
            bool b = false;
            try
            {
                IDbTransaction DBtransaction = null;
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == System.Data.ConnectionState.Closed)
                        sqlConnection.Open();
                    DBtransaction = sqlConnection.BeginTransaction();

                    string strWhere = "";
                    strWhere = @"select distinct FCustomerId from T_SAL_WAYBILL where FID in @Ids";
                    // Collects the distinct customer ids across the selected waybills; Dapper
                    // expands the Ids list into the IN clause.
                    List<long> customerIds = sqlConnection.Query<long>(strWhere, new { Ids = batchWaybillAddress.WaybillIds }, DBtransaction).ToList();

                    // Waybills from more than one customer abort the whole batch before any update
                    // runs.
                    if (customerIds.Count > 1)//判断选择的订单是否支持批量修改地址
                    {
                        logger.Error("批量修改地址失败!传入信息" + Newtonsoft.Json.JsonConvert.SerializeObject(new { batchWaybillAddress.WaybillIds, batchWaybillAddress.WayBills }));
                        throw new Exception("批量修改地址只支持修改同客户运单！");
                    }
                    else if (customerIds.Count == 1 && batchWaybillAddress.WayBills.CustomerId.HasValue && batchWaybillAddress.WayBills.CustomerId > 0)
                    {
                        // This check runs only when the address carries a positive CustomerId.
                        // Without one, or when none of the ids matched a row, the update goes
                        // ahead unchecked.
                        if (customerIds[0] != batchWaybillAddress.WayBills.CustomerId)
                        {
                            logger.Error("批量修改地址失败!传入信息" + Newtonsoft.Json.JsonConvert.SerializeObject(new { batchWaybillAddress.WaybillIds, batchWaybillAddress.WayBills }));
                            throw new Exception(" 运单所属客户与地址所属客户不同不可修改 ！");
                        }
                    }
                    // Every listed column is overwritten. Null fields in the address are stored as
                    // empty strings, so a blank input clears the stored value.
                    strWhere = @"Update T_SAL_WAYBILL set  FMarks=@Marks,FConsignees=@Consignees,FTel=@Tel,FAddress=@Address,FPostcode=@Postcode,
                                                    FState=@State,FCity=@City,FArea=@Area
                                                            where FID in @Ids;";
                    int iResult = sqlConnection.Execute(strWhere, new
                    {
                        Ids = batchWaybillAddress.WaybillIds,
                        Marks = batchWaybillAddress.WayBills.Marks ?? "",
                        Consignees = batchWaybillAddress.WayBills.Consignees ?? "",
                        Tel = batchWaybillAddress.WayBills.Tel ?? "",
                        Address = batchWaybillAddress.WayBills.Address ?? "",
                        Postcode = batchWaybillAddress.WayBills.Postcode ?? "",
                        State = batchWaybillAddress.WayBills.State ?? "",
                        City = batchWaybillAddress.WayBills.City ?? "",
                        Area = batchWaybillAddress.WayBills.Area ?? ""
                    }, DBtransaction);

                    // The log shares the update's transaction and is keyed to the first waybill
                    // id, with all ids listed in Contents, so WaybillIds must hold at least one
                    // id.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = batchWaybillAddress.WayBills.ModifierId,
                        BillId = Convert.ToInt32(batchWaybillAddress.WaybillIds[0]),
                        TableName = DBTableName.WAYBILL,
                        OperateDate = System.DateTime.Now.ToString(),
                        OperateType = OperationLogType.Modify,
                        Contents = $"批量修改运单{string.Join(",", batchWaybillAddress.WaybillIds.ToArray())}地址",
                        JsonData = JsonConvert.SerializeObject(batchWaybillAddress)
                    }, sqlConnection, DBtransaction);
                    logger.Info("批量修改运单成功！传入信息" + Newtonsoft.Json.JsonConvert.SerializeObject(new { batchWaybillAddress.WaybillIds, batchWaybillAddress.WayBills }));
                    // Commit comes last, so a failure in the checks, the update or the log leaves
                    // nothing committed; disposing the connection rolls back the uncommitted
                    // transaction.
                    DBtransaction.Commit();
                    b = true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions go back to the caller, so this method either returns true or throws.
                throw ex;
            }
            return b;
        }
        #endregion

        #region 运单确认收货
        /// <summary>
        /// Moves waybills out of the Forecast status into the next warehouse status, then adds a
        /// receipt track entry for each one and writes one operation log.
        /// </summary>
        public static bool WayBillConfirmReceipt(BatchWaybillModel batchWaybillModel, UserSession userSession)
        {
            bool b = false;
            try
            {
                // A missing or empty id list is rejected before any database work.
                if (batchWaybillModel.WaybillIds == null || batchWaybillModel.WaybillIds.Count < 1)
                {
                    throw new Exception(string.Format("请传入运单的Id"));
                }
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strWhere = "";
                    strWhere = string.Format(@"select DISTINCT FStatus as Status from T_SAL_WAYBILL where FID in @Ids;");
                    var res = sqlConnection.Query<dynamic>(strWhere, new { Ids = batchWaybillModel.WaybillIds }).ToList();

                    // The query yields each distinct status among the selected waybills. The batch
                    // is accepted only when there is exactly one status and it is Forecast, so a
                    // mix such as Forecast plus any other status rejects the whole batch.
                    if (res != null && res.Count > 1 || res[0].Status != WayBillStatus.Forecast)
                    {
                        throw new Exception(string.Format("{0}的运单才可以确认收货", WayBillStatus.Forecast));
                    }

                    #region 通过更新状态实现确认收货运单
                    strWhere = string.Format(@"update  T_SAL_WAYBILL set FStatus=@Status,FSTORAGEDATE=getdate() where FID in @Ids;");
                    int iResult = 0;
                    // Logins from three named companies move the waybills to WaitSip, and every
                    // other login moves them to WaitCabinet; both paths stamp FSTORAGEDATE with
                    // the database server's time.
                    if (userSession.LoginCompany == "鑫宏" || userSession.LoginCompany == "顺途" || userSession.LoginCompany == "鑫成")
                    {
                        iResult = sqlConnection.Execute(strWhere, new { Status = WayBillStatus.WaitSip, Ids = batchWaybillModel.WaybillIds });
                    }
                    else
                    {
                        iResult = sqlConnection.Execute(strWhere, new { Status = WayBillStatus.WaitCabinet, Ids = batchWaybillModel.WaybillIds });
                    }
                    // b is true when at least one row changed, and the tracks and log are written
                    // only in that case.
                    b = iResult > 0;
                    #endregion

                    if (b)
                    {
                        #region 添加运单轨迹信息
                        // The track code is looked up once by its support-info number and then
                        // reused for every waybill.
                        var code = CommonCache.GetSupportInfoBySupportInfoNumber("YDRK");
                        // No transaction is used here, so the status update is already saved when
                        // the per-waybill track entries are added.
                        foreach (var item in batchWaybillModel.WaybillIds)
                        {
                            TrackDALHelper.AddWayBillTrack(new SupportTrackModel() { WayBillId = Convert.ToInt32(item), TrackId = code.Id, Token = batchWaybillModel.Token }, userSession);
                        }
                        #endregion

                        #region 记录操作日志
                        // This log passes a null transaction and uses the first waybill id as
                        // BillId.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = Convert.ToInt32(batchWaybillModel.WaybillIds[0]),
                            TableName = DBTableName.WAYBILL,
                            OperateDate = System.DateTime.Now.ToString(),
                            OperateType = "确认收货",
                            Contents = $"运单{string.Join(",", batchWaybillModel.WaybillIds.ToArray())}确认收货成功",
                            JsonData = JsonConvert.SerializeObject(batchWaybillModel)
                        }, sqlConnection, null);
                        #endregion
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return b;
        }
        #endregion

        #region 运单费用信息
        /// <summary>
        /// 新增运单费用信息
        /// </summary>
        /// <param name="wayBillExpenseDetails"></param>
        /// <returns></returns>
        public static bool AddWayBillExpense(WayBillExpenseDetailsModel wayBillExpenseDetails)
        {
            bool b = false;
            IDbTransaction DBtransaction = null;
            try
            {
                if (wayBillExpenseDetails == null)
                {
                    throw new Exception(string.Format("传入的参数不可为空 "));
                }
                // WayBillId must be positive; a null, zero or negative id is rejected before any
                // SQL is built.
                if (wayBillExpenseDetails.WayBillId == null || wayBillExpenseDetails.WayBillId <= 0)
                {
                    throw new Exception(string.Format("运单号不可为空 "));
                }
                // GetSearchFormate supplies the column and value lists. The model itself is the
                // Dapper parameter object, so its properties fill the named parameters in those
                // lists.
                var formateModel = CommonFunctionHelper.GetSearchFormate(wayBillExpenseDetails);

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == System.Data.ConnectionState.Closed)
                        sqlConnection.Open();
                    DBtransaction = sqlConnection.BeginTransaction();

                    #region 新增运单费用
                    string strSql = $@"insert T_BD_EXPENSE {formateModel.InsertField}
                                                                values {formateModel.InsertValue};";
                    int iResult = sqlConnection.Execute(strSql, wayBillExpenseDetails, DBtransaction);
                    #endregion
                    // The single insert is committed, and true is returned whatever the affected
                    // row count.
                    DBtransaction.Commit();
                    b = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return b;
        }

        /// <summary>
        /// 修改运单费用信息
        /// </summary>
        /// <param name="wayBillExpenseDetails"></param>
        /// <returns></returns>
        public static bool ModifyWayBillExpense(WayBillExpenseDetailsModel wayBillExpenseDetails)
        {
            bool b = false;
            IDbTransaction DBtransaction = null;
            try
            {
                // A positive expense Id is required before the update statement is built from the
                // model.
                if (wayBillExpenseDetails == null || wayBillExpenseDetails.Id == null || wayBillExpenseDetails.Id <= 0)
                {
                    throw new Exception(string.Format("传入的参数不可为空 "));
                }
                var formateModel = CommonFunctionHelper.GetSearchFormate(wayBillExpenseDetails);

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == System.Data.ConnectionState.Closed)
                        sqlConnection.Open();
                    DBtransaction = sqlConnection.BeginTransaction();

                    #region 修改运单费用
                    // The row is picked by the formatted PKField condition, and the SET list comes
                    // from the same formatted model.
                    string strSql = $@"update T_BD_EXPENSE set {formateModel.UpdateField}
                                                                where {formateModel.PKField};";
                    int iResult = sqlConnection.Execute(strSql, wayBillExpenseDetails, DBtransaction);
                    #endregion
                    // True is returned after commit even if the condition matched no row.
                    DBtransaction.Commit();
                    b = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return b;
        }

        /// <summary>
        /// 删除运单费用信息
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillExpenseDetails"></param>
        /// <returns></returns>
        public static bool DeleteWayBillExpense(UserSession userSession, WayBillExpenseDetailsModel wayBillExpenseDetails)
        {
            bool b = false;
            IDbTransaction DBtransaction = null;
            try
            {
                // Both the expense id and its waybill id must be at least 1.
                if (wayBillExpenseDetails == null || wayBillExpenseDetails.Id == null || wayBillExpenseDetails.Id < 1
                    || wayBillExpenseDetails.WayBillId == null || wayBillExpenseDetails.WayBillId < 1)
                {
                    throw new Exception("传入的参数不对，订单Id不允许为空！");
                }

                string strWhere = "";
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == System.Data.ConnectionState.Closed)
                        sqlConnection.Open();
                    DBtransaction = sqlConnection.BeginTransaction();

                    #region 查看运单是否存在
                    strWhere = string.Format(@"select t1.FOrdertype from T_SAL_WAYBILL t1 
                                                where t1.FID = @Id  ");
                    var orderType = sqlConnection.QueryFirstOrDefault<string>(strWhere, new { Id = wayBillExpenseDetails.WayBillId }, DBtransaction);
                    // A waybill whose FOrdertype is NULL or blank counts as missing, because only
                    // a non-blank order type passes this check.
                    if (string.IsNullOrWhiteSpace(orderType))
                    {
                        throw new Exception("运单不存在。");
                    }
                    #endregion

                    // Matching on both FID and FWayBillId means an expense id that belongs to
                    // another waybill deletes nothing, yet the method still logs and returns true.
                    strWhere = string.Format(@"delete T_BD_EXPENSE  where FID = @Id and FWayBillId=@WayBillId;");
                    int iResult = sqlConnection.Execute(strWhere, new { Id = wayBillExpenseDetails.Id, WayBillId = wayBillExpenseDetails.WayBillId }, DBtransaction);

                    #region 记录修改日志
                    // The log is written on the same transaction as the delete, so both commit
                    // together.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = wayBillExpenseDetails.WayBillId,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = System.DateTime.Now.ToString(),
                        OperateType = "删除运单费用明细",
                        Contents = $"运单{wayBillExpenseDetails.WayBillId}费用明细{wayBillExpenseDetails.Id}已删除",
                        JsonData = JsonConvert.SerializeObject(wayBillExpenseDetails)
                    }, sqlConnection, DBtransaction);
                    #endregion
                    // The delete and its log commit together; a failure in either leaves both
                    // uncommitted.
                    DBtransaction.Commit();
                    b = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return b;
        }
        #endregion

        #region 报关地址信息
        /// <summary>
        /// 新增运单报关地址
        /// </summary>
        /// <param name="wayBillDeclareModel"></param>
        /// <returns></returns>
        public static bool AddWayBillInvoice(WayBillDeclareModel wayBillDeclareModel)
        {
            bool b = false;
            IDbTransaction DBtransaction = null;
            try
            {
                if (wayBillDeclareModel == null)
                {
                    throw new Exception(string.Format("传入的参数不可为空 "));
                }
                // As with expenses, the declaration row must name a positive waybill id before any
                // SQL is built.
                if (wayBillDeclareModel.WayBillId == null || wayBillDeclareModel.WayBillId <= 0)
                {
                    throw new Exception(string.Format("运单号不可为空 "));
                }
                var formateModel = CommonFunctionHelper.GetSearchFormate(wayBillDeclareModel);

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == System.Data.ConnectionState.Closed)
                        sqlConnection.Open();
                    DBtransaction = sqlConnection.BeginTransaction();

                    #region 新增运单报关地址
                    // Follows the same insert pattern as AddWayBillExpense, but writes to the
                    // waybill declaration table.
                    string strSql = $@"insert T_SAL_WAYBILL_D {formateModel.InsertField}
                                                                values {formateModel.InsertValue};";
                    int iResult = sqlConnection.Execute(strSql, wayBillDeclareModel, DBtransaction);
                    #endregion
                    DBtransaction.Commit();
                    b = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return b;
        }

        /// <summary>
        /// 修改运单报关地址
        /// </summary>
        /// <param name="wayBillDeclareModel"></param>
        /// <returns></returns>
        public static bool ModifyWayBillInvoice(WayBillDeclareModel wayBillDeclareModel)
        {
            bool b = false;
            IDbTransaction DBtransaction = null;
            try
            {
                // A positive declaration Id is required, since the update targets a single
                // existing row.
                if (wayBillDeclareModel == null || wayBillDeclareModel.Id == null || wayBillDeclareModel.Id <= 0)
                {
                    throw new Exception(string.Format("传入的参数不可为空 "));
                }
                var formateModel = CommonFunctionHelper.GetSearchFormate(wayBillDeclareModel);

                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == System.Data.ConnectionState.Closed)
                        sqlConnection.Open();
                    DBtransaction = sqlConnection.BeginTransaction();

                    #region 修改运单报关地址
                    // The row is picked by the formatted PKField condition, and true is returned
                    // after commit whether or not a row matched.
                    string strSql = $@"update T_SAL_WAYBILL_D set {formateModel.UpdateField}
                                                                where {formateModel.PKField};";
                    int iResult = sqlConnection.Execute(strSql, wayBillDeclareModel, DBtransaction);
                    #endregion
                    DBtransaction.Commit();
                    b = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return b;
        }
        #endregion
    }
}
