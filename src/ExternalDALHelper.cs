/*
 * Provides the data-access calls behind an external, token-checked customer interface, using
 * Dapper over SqlClient with a fresh connection per call. OpenSwitch unlocks or locks a customer
 * and, on unlock, makes sure the customer has a random token, returning "token&pwd" as the
 * credential string. The ProvingToken overloads split that same string on '&' and match both parts
 * against T_BD_Customer, rejecting unknown or locked customers with a message.
 * AddWayBillByExternal and ReceiveAddDiPaiOrder check input field by field, turn external codes
 * into internal Ids, and then save a waybill or a delivery order. The order is saved together with
 * its volume rows and an operation log in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.Data;
using System.Security.Cryptography;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Stateless helper: every method is static and opens and disposes its own SqlConnection, so
    /// calls do not share a connection or a transaction.
    /// </summary>
    public class ExternalDALHelper
    {
        /// <summary>
        /// Shared log4net logger, used to record the incoming JSON payloads and failures of the two
        /// insert methods.
        /// </summary>
        private static log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// Builds a customer token from 16 cryptographically random bytes. BitConverter.ToString
        /// gives uppercase hex pairs joined by dashes, for example "0A-1B-…", and stripping the
        /// dashes leaves a 32-character hex string.
        /// </summary>
        private static string NewCustomerToken()
        {
            byte[] bytes = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        /// <summary>
        /// 1为失败，0为成功
        /// </summary>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static HttpResponseModel OpenSwitch(CustomerModel customerModel)
        {
            // The code starts at 1 (failure) and only becomes 0 once the lock-flag update reports
            // at least one affected row.
            HttpResponseModel httpResponseModel = new HttpResponseModel();
            httpResponseModel.code = 1;
            using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string sql = string.Empty;
                CustomerModel customer = null;
                // Only the unlock path ("0") reads the customer and may create a token. Locking
                // skips this block, so customer stays null and the success message is empty.
                if (customerModel.IsLock == "0")  //开启
                {
                    sql = string.Format(@"select Id, CustomerToken,Name,Token,Pwd from V_BD_Customer where Id=@Id");
                    // QueryFirst throws when no row matches Id, so an unknown customer ends an
                    // unlock with an exception rather than a failure code.
                    customer = conn.QueryFirst<CustomerModel>(sql, customerModel);
                    // A token is generated only when none is stored yet. Unlocking again reuses
                    // the existing token, so credentials already handed out stay valid.
                    if (string.IsNullOrEmpty(customer.CustomerToken))
                    {
                        string CustomerToken = NewCustomerToken();
                        sql = string.Format(@"update T_BD_Customer set FCUSTOMERTOKEN=@CustomerToken WHERE FID=@Id");
                        // The new token is set on the model before the update, because Dapper
                        // binds @CustomerToken and @Id from that object. The same value is later
                        // returned in msg.
                        customer.CustomerToken = CustomerToken;
                        conn.Execute(sql, customer);
                    }
                }

                // This runs for both lock and unlock, after any token write. That write is not
                // rolled back if this update affects no rows.
                sql = string.Format(@"update T_BD_Customer set FISLOCK=@IsLock WHERE FID=@Id");
                int res = conn.Execute(sql, customerModel);
                if (res > 0)
                {
                    httpResponseModel.code = 0;
                    // On unlock the message is the credential string "CustomerToken&Pwd", the
                    // exact format ProvingToken later splits on '&'. On lock it is empty.
                    httpResponseModel.msg = customer == null ? string.Empty : customer.CustomerToken + "&" + customer.Pwd;
                }
                else
                {
                    httpResponseModel.code = 1;
                    httpResponseModel.msg = "失败";
                }
            }
            return httpResponseModel;

        }


        /// <summary>
        /// 新增运单信息(对外接口)(Token验证)
        /// </summary>
        public static long AddWayBillByExternal(UserSession oUserSession, V_WayBillModel v_WayBillModel)
        {
            // Stays -1 unless the final insert call returns a value. Every validation failure
            // throws instead of returning.
            long iResult = -1;
            try
            {
                logger.Info(string.Format("传入参数：{0}", StringUtils.JsonToString(v_WayBillModel)));
                string sql = null;
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Collects the validated, trimmed values into a new WayBillModel. The caller's
                    // model is only read, never changed.
                    WayBillModel waybill = new WayBillModel();

                    waybill.CreaterId = oUserSession.UserId;
                    waybill.OrderType = "传统运单";

                    #region 基本信息

                    // Each required field is checked in turn, and the first missing or
                    // whitespace-only one throws with its own message. Nothing is written until
                    // every check has passed.
                    sql = "";
                    //货物品名
                    if (string.IsNullOrWhiteSpace(v_WayBillModel.GoodsName)) { throw new Exception("货物品名必须传入值"); }
                    waybill.GoodsName = v_WayBillModel.GoodsName.Trim();
                    //唛头
                    if (string.IsNullOrWhiteSpace(v_WayBillModel.Marks)) { throw new Exception("唛头必须传入值"); }
                    waybill.Marks = v_WayBillModel.Marks.Trim();
                    //收货人名称
                    if (string.IsNullOrWhiteSpace(v_WayBillModel.Consignees)) { throw new Exception("收货人必须传入值"); }
                    waybill.Consignees = v_WayBillModel.Consignees.Trim();
                    //收货人电话
                    if (string.IsNullOrWhiteSpace(v_WayBillModel.Tel)) { throw new Exception("收货人电话必须传入值"); }
                    waybill.Tel = v_WayBillModel.Tel.Trim();
                    //收货人地址
                    if (string.IsNullOrWhiteSpace(v_WayBillModel.Address)) { throw new Exception("收货人地址必须传入值"); }
                    waybill.Address = v_WayBillModel.Address.Trim();
                    //收件人邮编
                    if (string.IsNullOrWhiteSpace(v_WayBillModel.Postcode)) { throw new Exception("收货人邮编必须传入值"); }
                    waybill.Postcode = v_WayBillModel.Postcode.Trim();
                    #endregion

                    #region 货物性质
                    if (string.IsNullOrWhiteSpace(v_WayBillModel.GoodsNatureNumber)) { throw new Exception("货物性质必须传入值"); }
                    // Goods nature, shipping method and port are given as external codes and
                    // resolved through CommonCache. An unknown code throws, and a known one stores
                    // the cached record's Id.
                    SupportInfoModel _supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber(v_WayBillModel.GoodsNatureNumber.Trim());
                    if (_supportInfoModel == null) { throw new Exception(string.Format("货物性质编码{0}不正确", v_WayBillModel.GoodsNatureNumber.Trim())); }
                    else { waybill.GoodsNatureId = _supportInfoModel.Id; }
                    #endregion

                    #region 客户
                    if (string.IsNullOrWhiteSpace(v_WayBillModel.CustomerNumber)) { throw new Exception("客户代码必须传入值"); }
                    string _CustomerNumber = v_WayBillModel.CustomerNumber.Trim();

                    CustomerModel _Customer = new CustomerModel();
                    // An explicit stock Id from the caller wins. Only when it is missing or not
                    // positive is a warehouse looked up from the customer's company below.
                    if (v_WayBillModel.STOCKID != null && v_WayBillModel.STOCKID > 0) waybill.STOCKID = v_WayBillModel.STOCKID;

                    //运单信息
                    sql = string.Format(@"SELECT FID Id,FCOMPANY Company,FSALEERID SaleerId from T_BD_CUSTOMER where FNUMBER=@Number");
                    // The customer is found by its number. No row, or a row without a positive Id,
                    // ends in the "customer not found" exception in the else branch.
                    _Customer = conn.QueryFirstOrDefault<CustomerModel>(sql, new { Number = _CustomerNumber });
                    if (_Customer != null && _Customer.Id != null && _Customer.Id > 0)
                    {
                        waybill.CustomerId = _Customer.Id;
                        if (!string.IsNullOrWhiteSpace(_Customer.Company))//公司
                        {
                            // Company is stored as a string and converted here, so a non-numeric
                            // value throws a FormatException.
                            waybill.CompanyId = Convert.ToInt32(_Customer.Company);
                            //仓库ID
                            if (waybill.STOCKID == null || waybill.STOCKID <= 0)
                            {
                                sql = string.Format("select FWAREHOUSEID from T_BD_WAREHOUSECOMPANY where FCOMPANYID=@CompanyId");
                                // A company may map to several warehouses. The first row returned
                                // is used, and that row order depends on the database because the
                                // query has no ORDER BY.
                                List<long> ltStockId = conn.Query<long>(sql, new { CompanyId = waybill.CompanyId }).ToList();
                                if (ltStockId != null && ltStockId.Count >= 1)
                                {
                                    waybill.STOCKID = Convert.ToInt32(ltStockId[0]);
                                }
                            }
                        }
                        if (_Customer.SaleerId != null && _Customer.SaleerId > 0)//业务员
                        {
                            waybill.SalerId = Convert.ToInt32(_Customer.SaleerId);
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format("没有找到客户编码为{0}的客户，请检查！！！", _CustomerNumber));
                    }
                    #endregion

                    #region 运输方式
                    if (string.IsNullOrWhiteSpace(v_WayBillModel.ShippingMethodNumber)) { throw new Exception("运输方式编码必须传入值"); }
                    _supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber(v_WayBillModel.ShippingMethodNumber.Trim());
                    if (_supportInfoModel == null) { throw new Exception(string.Format("运输方式编码{0}不正确", v_WayBillModel.ShippingMethodNumber.Trim())); }
                    else { waybill.ShippingMethodId = _supportInfoModel.Id; }
                    #endregion

                    #region 目的港
                    if (string.IsNullOrWhiteSpace(v_WayBillModel.PortNumber)) { throw new Exception("目的港编码必须传入值"); }
                    _supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber(v_WayBillModel.PortNumber.Trim());
                    if (_supportInfoModel == null) { throw new Exception(string.Format("没有找到编码为{0}的目的港，请检查！！！", v_WayBillModel.PortNumber)); }
                    else { waybill.PortId = _supportInfoModel.Id; }
                    #endregion

                    #region 报关品名
                    // Declaration-name and volume collections are copied only when they hold at
                    // least one item. Otherwise the waybill keeps whatever default WayBillModel
                    // gives them.
                    if (v_WayBillModel.ExpressCollection != null && v_WayBillModel.ExpressCollection.Count > 0)
                    {
                        waybill.ExpressCollection = v_WayBillModel.ExpressCollection;
                    }
                    #endregion

                    #region 体积
                    if (v_WayBillModel.VolumeCollection != null && v_WayBillModel.VolumeCollection.Count > 0)
                    {
                        waybill.VolumeCollection = v_WayBillModel.VolumeCollection;
                    }
                    #endregion

                    #region 派送单号
                    //派送单号
                    if (!string.IsNullOrEmpty(v_WayBillModel.DELIVERYEXPRESSNO))
                    {
                        waybill.DELIVERYEXPRESSNO = v_WayBillModel.DELIVERYEXPRESSNO;
                    }
                    #endregion

                    #region 其他信息

                    long? _result = 0;
                    // The customer's own order number is optional, but when given it must not
                    // already exist on any waybill. A match with a positive FID throws before
                    // anything is inserted.
                    if (!string.IsNullOrWhiteSpace(v_WayBillModel.CustNumer))
                    {
                        sql = string.Format(@"select FID from T_SAL_WAYBILL where FCUSTNUMER=@CustNumer");
                        _result = conn.QueryFirstOrDefault<long?>(sql, new { CustNumer = v_WayBillModel.CustNumer });
                        if (_result != null && _result > 0)
                        {
                            throw new Exception(string.Format("客户单号{0}不可重复插入！！！", v_WayBillModel.CustNumer));
                        }
                        waybill.CustNumer = v_WayBillModel.CustNumer;
                    }

                    //客户备注
                    waybill.CustRemarks = !string.IsNullOrWhiteSpace(v_WayBillModel.CustRemarks) ? v_WayBillModel.CustRemarks : null;
                    //内部备注
                    waybill.Remarks = !string.IsNullOrWhiteSpace(v_WayBillModel.Remarks) ? v_WayBillModel.Remarks : null;
                    //实际保价费(新货建议价值)货物价值
                    waybill.ActualDeclaredValue = v_WayBillModel.ActualDeclaredValue > 0 ? v_WayBillModel.ActualDeclaredValue : null;
                    //图片
                    waybill.PhotoCollection = v_WayBillModel.PhotoCollection;

                    #endregion

                    // The actual insert is delegated, with the same session, to
                    // WayBillDALHelper.AddWayBillByOperator, and its return value becomes this
                    // method's result. The connection opened above is used only for the lookups.
                    iResult = WayBillDALHelper.AddWayBillByOperator(oUserSession, waybill);
                }
            }
            catch (Exception ex)
            {
                // Any failure, validation or database, is passed on to the caller; nothing is
                // logged here beyond the input logged at the start.
                throw ex;
            }
            return iResult;
        }

        /// <summary>
        /// Token验证
        /// </summary>
        /// <param name="_BaseModel"></param>
        /// <param name="Id">out传客户Id</param>
        /// <returns>传错误信息回去，没有错误信息就是验证通过</returns>
        public static string ProvingToken(BaseModel _BaseModel, out long? Id)
        {
            // Id is -1 on every failure path and is replaced with the customer's Id only when the
            // check passes.
            Id = -1;
            if (string.IsNullOrWhiteSpace(_BaseModel.Token))
            {
                return "Token有误";
            }
            else
            {
                // The token must be exactly "CustomerToken&Pwd". No separator, or more than one
                // '&', gives a length other than 2 and the generic token error.
                string[] strArr = _BaseModel.Token.Split('&');
                if (strArr.Length != 2)
                {
                    return "Token有误";
                }
                else
                {
                    string CustomerToken = strArr[0];
                    string strPwd = strArr[1];

                    using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        string sql = string.Format(@"select FID AS Id, FIsLock as IsLock from T_BD_Customer where FCustomerToken=@CustomerToken and FPwd=@Pwd");
                        // Both halves must match the same customer row. No match means an unknown
                        // token/password pair, and a matching row is then checked for its lock
                        // flag.
                        CustomerModel customerModel = conn.QueryFirstOrDefault<CustomerModel>(sql, new { CustomerToken = CustomerToken, Pwd = strPwd });
                        if (customerModel == null)
                        {
                            return "未知用户，请检查Token和Pwd";
                        }
                        else
                        {
                            // Only the value "1" counts as locked. Any other IsLock value,
                            // including null, lets the customer through.
                            if (customerModel.IsLock == "1")
                            {
                                return "该用户已被锁定，请联系管理员解锁";
                            }
                            else
                            {
                                Id = customerModel.Id;
                                // An empty string signals success. Callers must treat any
                                // non-empty return as the error message.
                                return "";
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same check as the overload above, but it returns the customer's Id, lock flag, name and
        /// number through the out model instead of only the Id.
        /// </summary>
        public static string ProvingToken(BaseModel _BaseModel, out CustomerModel customer)
        {
            // On empty or malformed tokens the caller gets this empty model. On an unknown token
            // it is replaced by the null query result, so callers must check the returned message
            // before using customer.
            customer = new CustomerModel();
            if (string.IsNullOrWhiteSpace(_BaseModel.Token))
            {
                return "Token有误";
            }
            else
            {
                string[] strArr = _BaseModel.Token.Split('&');
                if (strArr.Length != 2)
                {
                    return "Token有误";
                }
                else
                {
                    string CustomerToken = strArr[0];
                    string strPwd = strArr[1];

                    using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        string sql = string.Format(@"select FID AS Id, FIsLock as IsLock,FNAME Name,FNUMBER Number from T_BD_Customer where FCustomerToken=@CustomerToken and FPwd=@Pwd");
                        // This overload also reads FNAME and FNUMBER, so a passing caller gets Id,
                        // IsLock, Name and Number filled in.
                        customer = conn.QueryFirstOrDefault<CustomerModel>(sql, new { CustomerToken = CustomerToken, Pwd = strPwd });
                        if (customer == null)
                        {
                            return "你是非法请求吗！！！";
                        }
                        else
                        {
                            if (customer.IsLock == "1")
                            {
                                return "你都被锁了你还来请求我？？？";
                            }
                            else
                            {
                                return "";
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Token验证
        /// </summary>
        /// <param name="_BaseModel"></param>
        /// <returns>传错误信息回去，没有错误信息就是验证通过</returns>
        public static string ProvingToken(BaseModel _BaseModel)
        {
            // Lightest overload: it applies the same format, match and lock rules but returns only
            // the message, with no customer data.
            if (string.IsNullOrWhiteSpace(_BaseModel.Token))
            {
                return "Token有误";
            }
            else
            {
                string[] strArr = _BaseModel.Token.Split('&');
                if (strArr.Length != 2)
                {
                    return "Token有误";
                }
                else
                {
                    string CustomerToken = strArr[0];
                    string strPwd = strArr[1];

                    using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        // Only the lock flag is selected, because a found row and its IsLock value
                        // are all this overload needs.
                        string sql = string.Format(@"select FIsLock as IsLock from T_BD_Customer where FCustomerToken=@CustomerToken and FPwd=@Pwd");
                        CustomerModel customerModel = conn.QueryFirstOrDefault<CustomerModel>(sql, new { CustomerToken = CustomerToken, Pwd = strPwd });
                        if (customerModel == null)
                        {
                            return "非法请求！";
                        }
                        else
                        {
                            if (customerModel.IsLock == "1")
                            {
                                return "该客户已经已经被锁了，请联系管理员！";
                            }
                            return "";
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 新增地派订单预报(船司)(供接口调用)
        /// </summary>
        public static long ReceiveAddDiPaiOrder(UserSession oUserSession, DiPaiOrderModel diPaiOrderModel)
        {
            // Divisor for the volume formula below, used only when the caller sends no positive
            // Volume for a row.
            int mjg = 1000000;
            long iResult = -1;
            // Declared outside the try so the same transaction covers the header insert, the
            // volume rows and the operation log.
            IDbTransaction Transaction = null;
            try
            {
                logger.Info("ReceiveAddDiPaiOrder传入参数：" + StringUtils.JsonToString(diPaiOrderModel));
                // The duplicate-number check runs before the connection and transaction are
                // opened, and outside them, so it does not see uncommitted work.
                if (CommonDALHelper.JudgeDiPaiRepeat(diPaiOrderModel.Number, diPaiOrderModel.Id))
                    throw new Exception(string.Format("单号:{0}重复，请核查！", diPaiOrderModel.Number));
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The connection is opened explicitly because BeginTransaction needs an open
                    // connection, unlike the plain Dapper calls elsewhere.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    Transaction = conn.BeginTransaction();
                    diPaiOrderModel.CreaterId = oUserSession.UserId;
                    SupportInfoModel supportInfoModel = new SupportInfoModel();

                    string sql = "";

                    //单号
                    if (string.IsNullOrWhiteSpace(diPaiOrderModel.Number)) { throw new Exception("单号必须传入值"); }
                    else diPaiOrderModel.Number = diPaiOrderModel.Number.Trim();
                    //收件人国家(编码传入)
                    if (string.IsNullOrWhiteSpace(diPaiOrderModel.ShipToCountry)) { throw new Exception("收件人国家必须传入值"); }
                    // Country and delivery method arrive as codes and are replaced in place by the
                    // cached record's Id as a string. The same model object is later bound into
                    // the INSERT.
                    supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber(diPaiOrderModel.ShipToCountry.Trim());
                    if (supportInfoModel == null) { throw new Exception(string.Format("收件人国家编码{0}不正确", diPaiOrderModel.ShipToCountry.Trim())); }
                    else { diPaiOrderModel.ShipToCountry = supportInfoModel.Id.ToString(); }
                    //收件人名称
                    if (string.IsNullOrWhiteSpace(diPaiOrderModel.ShipToContact)) { throw new Exception("收货人名称必须传入值"); }
                    else diPaiOrderModel.ShipToContact = diPaiOrderModel.ShipToContact.Trim();
                    //收件人电话
                    if (string.IsNullOrWhiteSpace(diPaiOrderModel.ShipToTel)) { throw new Exception("收货人电话必须传入值"); }
                    else diPaiOrderModel.ShipToTel = diPaiOrderModel.ShipToTel.Trim();
                    //收件人省
                    if (string.IsNullOrWhiteSpace(diPaiOrderModel.ShipToState)) { throw new Exception("收货人省必须传入值"); }
                    else diPaiOrderModel.ShipToState = diPaiOrderModel.ShipToState.Trim();
                    //收件人市
                    if (string.IsNullOrWhiteSpace(diPaiOrderModel.ShipToCity)) { throw new Exception("收货人市必须传入值"); }
                    else diPaiOrderModel.ShipToCity = diPaiOrderModel.ShipToCity.Trim();
                    //收件人地址
                    if (string.IsNullOrWhiteSpace(diPaiOrderModel.ShipToADDR)) { throw new Exception("收货人地址必须传入值"); }
                    else diPaiOrderModel.ShipToADDR = diPaiOrderModel.ShipToADDR.Trim();
                    //收件人邮编
                    if (string.IsNullOrWhiteSpace(diPaiOrderModel.ShipToPortCode)) { throw new Exception("收货人邮编必须传入值"); }
                    else diPaiOrderModel.ShipToPostCode = diPaiOrderModel.ShipToPortCode.Trim();
                    // The postcode arrives in ShipToPortCode and has been copied, trimmed, into
                    // ShipToPostCode just above. Clearing the original keeps it from being carried
                    // into the insert as a second value.
                    diPaiOrderModel.ShipToPortCode = null;
                    //体积
                    if (diPaiOrderModel.OrderVolumes == null || !(diPaiOrderModel.OrderVolumes.Count > 0)) { throw new Exception("请传入体积信息"); }
                    //派送方式(编码传入)
                    if (string.IsNullOrWhiteSpace(diPaiOrderModel.DeliveryMethodId)) { throw new Exception("派送方式必须传入值"); }
                    supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber(diPaiOrderModel.DeliveryMethodId.Trim());
                    if (supportInfoModel == null) { throw new Exception(string.Format("派送方式编码{0}不正确", diPaiOrderModel.DeliveryMethodId.Trim())); }
                    else { diPaiOrderModel.DeliveryMethodId = supportInfoModel.Id.ToString(); }

                    #region 其他
                    //备注
                    diPaiOrderModel.Remarks = !string.IsNullOrWhiteSpace(diPaiOrderModel.Remarks) ? diPaiOrderModel.Remarks : null;
                    // Whitespace-only remarks and order types become null rather than empty
                    // strings.
                    diPaiOrderModel.OrderType = !string.IsNullOrWhiteSpace(diPaiOrderModel.OrderType) ? diPaiOrderModel.OrderType : null;

                    //订单状态
                    diPaiOrderModel.Status = DeliveryStatus.Prediction;
                    //分区
                    if (!string.IsNullOrWhiteSpace(diPaiOrderModel.ShipToPostCode))
                    {
                        sql = string.Format("select FRegion as Region,FPOSTCODE PostCode from T_BD_POSTCODE where FPOSTCODE=@PostCode");
                        // Looks up the region of the received postcode inside the open
                        // transaction.
                        PostCodeModel postCodeModel = conn.QueryFirstOrDefault<PostCodeModel>(sql, new { PostCode = diPaiOrderModel.ShipToPostCode }, Transaction);
                        // Partition rule: if the postcode is known and the caller gave a different
                        // region, the request fails. If the caller gave none, the known region is
                        // filled in. If the postcode is unknown, the caller's region is kept as
                        // sent.
                        string Region = diPaiOrderModel.PartitionArea;
                        if (postCodeModel != null)
                        {
                            if (postCodeModel.Region != Region)
                            {
                                if (!string.IsNullOrWhiteSpace(Region)) throw new Exception("传入的邮编和分区不匹配，请检查");
                                else diPaiOrderModel.PartitionArea = postCodeModel.Region;
                            }
                        }
                    }
                    #endregion

                    // The column list and value list for the INSERT come from the model through
                    // GetSearchFormate. A null result means there is nothing to insert.
                    SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<DiPaiOrderModel>(diPaiOrderModel);
                    if (searchFormateModel == null) throw new Exception("插入内容不能为空！");
                    // SCOPE_IDENTITY() in the same batch returns the identity of the new header
                    // row, which becomes the order Id and the foreign key of the volume rows.
                    sql = string.Format(@"insert T_SAL_DIPAIORDER {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                    //当前单据的Id
                    iResult = conn.QueryFirstOrDefault<int>(sql, diPaiOrderModel, Transaction);
                    // If no positive Id comes back, nothing after this runs and the transaction is
                    // never committed, so disposing the connection rolls the header insert back.
                    if (iResult > 0)
                    {
                        //体积
                        if (diPaiOrderModel.OrderVolumes != null && diPaiOrderModel.OrderVolumes.Count > 0)
                        {
                            // Each volume row is checked before its insert. Any non-positive
                            // count, dimension or weight throws and rolls back the whole order,
                            // header included.
                            foreach (DiPaiOrderVolume orderVolume in diPaiOrderModel.OrderVolumes)
                            {
                                orderVolume.WaybillId = iResult;
                                if (orderVolume.QTY <= 0) throw new Exception("件数必须大于0");
                                if (orderVolume.Length <= 0) throw new Exception("长必须大于0");
                                if (orderVolume.Width <= 0) throw new Exception("宽必须大于0");
                                if (orderVolume.Height <= 0) throw new Exception("高必须大于0");
                                if (orderVolume.Volume == null || orderVolume.Volume <= 0)
                                {
                                    // Volume is the product of the three dimensions and the count,
                                    // divided by mjg, then rounded to three decimal places, for
                                    // example 0.12345 becomes 0.123.
                                    orderVolume.Volume = ((orderVolume.Height * orderVolume.Length) * orderVolume.Width * orderVolume.QTY) / mjg;
                                    orderVolume.Volume = Math.Round((decimal)orderVolume.Volume, 3);
                                }
                                if (orderVolume.Weight <= 0) throw new Exception("总重量必须大于0");

                                // Each row is inserted with the header's new Id and the same
                                // transaction, so rows and header are committed or discarded
                                // together.
                                conn.Execute(@"insert T_SAL_DIPAIORDER_V(FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY)
                                                            values(@WaybillId,@Length,@Width,@Height,@Volume,@Weight,@QTY)", orderVolume, Transaction);
                            }
                        }

                        // The operation log is written through the same connection and
                        // transaction, so it is saved only if the order itself is committed.
                        List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
                        operationLogModels.Add(new OperationLogModel()
                        {
                            UserId = oUserSession.UserId,
                            BillId = iResult,
                            TableName = DBTableName.CabinetWaybill,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "地派订单预报",
                            Contents = string.Format("运单{0}预报成功", string.Join(",", new string[] { diPaiOrderModel.Number })),
                            JsonData = "",
                            Remarks = ""
                        });
                        logger.Info("地派订单预报成功，参数：" + Newtonsoft.Json.JsonConvert.SerializeObject(diPaiOrderModel));
                        CommonDALHelper.WriteOperateLog_E(operationLogModels, conn, Transaction);
                        // Commit happens only after the header, all volume rows and the log have
                        // been written without error.
                        Transaction.Commit();
                        // The volume summary runs after the commit. If it throws, the saved order
                        // stays in place, but the exception still reaches the catch block and the
                        // caller.
                        DiPaiOrderDALHelper.SummaryOrderVolume(iResult);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged together with the full input payload and then passed on. An
                // uncommitted transaction is discarded when the connection is disposed.
                logger.Info("ReceiveAddDiPaiOrder传入参数：" + StringUtils.JsonToString(diPaiOrderModel) + ",错误：" + ex.Message);
                throw ex;
            }
            return iResult;
        }
    }
}
