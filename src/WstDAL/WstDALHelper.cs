/*
 * Pulls waybills and customers from SQL Server with Dapper, turns them into WST request payloads,
 * posts them one at a time over HTTP, and writes the push outcome back to the database. It also
 * works through an email push queue. For waybills, PushWayBillToWst loads rows either by id or as
 * a scheduled batch of up to 30, with volume details attached. It splits them by
 * ShippingMethodName into sea and air requests, sends each group through SeaStockIn or StockIn,
 * merges the two results, and then sets FISPUSH or increments FPushFailCount. Customers follow the
 * same load, convert, send and mark path. Every HTTP call goes through WstHttpRequest using a
 * token that GetToken caches in MemoryCache.Default behind a static one-slot semaphore. The email
 * side reads up to 5 queued rows, sends each one, and archives rows that succeed or reach 3
 * attempts.
 */
using Dapper;
using Newtonsoft.Json;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Model.Wst;
using System.Data.SqlClient;
using System.Net;
using System.Runtime.Caching;
using System.Threading;

namespace MIROVIA.Services.LY.DAL.WstDAL
{
    /// <summary>
    /// All members are static; the only shared state is the logger, the token semaphore and the
    /// process-wide MemoryCache entry that holds the WST token.
    /// </summary>
    public class WstDALHelper
    {
        /// <summary>
        /// One static logger shared by every method; warnings record per-item push failures and
        /// errors record HTTP and token failures.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("logger");
        /// <summary>
        /// One-slot semaphore shared by all threads in the process, so at most one caller at a time
        /// requests a new token from WST while the cache entry is missing.
        /// </summary>
        private static readonly SemaphoreSlim _tokenLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// 查询WST运单
        /// </summary>
        /// <param name="WstWayBillModel"></param>
        /// <returns></returns>
        public static List<Model.Wst.WstWayBillModel> QueryWstWayBill(Model.Wst.WstWayBillModel WstWayBillModel)
        {
            // Builds a WHERE clause from the filter model and returns matching CompanyId 1
            // waybills, newest Id first; a missing FormNO throws before any connection is opened.
            List<Model.Wst.WstWayBillModel> result = new List<Model.Wst.WstWayBillModel>();
            try
            {
                // Status is read up front and applied further down as a comma-separated IN list
                // rather than through the model's own binding.
                string Status = WstWayBillModel.Status;
                string SalerId = "";
                // A positive SalerId is moved into a local string and cleared on the model before
                // the model reaches GetSearchFormate and DynamicParameters, so the saler condition
                // comes only from the clause built further down.
                if (WstWayBillModel != null && WstWayBillModel.SalerId != null && WstWayBillModel.SalerId > 0)
                {
                    SalerId = WstWayBillModel.SalerId.ToString();
                    WstWayBillModel.SalerId = null;
                }
                // Kept aside for the LIKE condition further down.
                string CustomerName = WstWayBillModel.CustomerName;

                string company = "";
                // Company holds a comma-separated id list; it is moved out and nulled on the model
                // before the model is handed on, and is then bound as CompanyIdList.
                if (WstWayBillModel != null && !string.IsNullOrWhiteSpace(WstWayBillModel.Company))
                {
                    company = WstWayBillModel.Company;
                    WstWayBillModel.Company = null;//否则会出现异常
                }

                // The returned PKField and QueryField decide between an exact Id match and a
                // ready-made condition appended after "a.".
                MIROVIA.Services.LY.Model.SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(WstWayBillModel);
                // The model's remaining properties become named parameters (for example @Id used
                // by the PKField branch), and the extra values below are added onto the same
                // object.
                DynamicParameters parameters = new DynamicParameters(WstWayBillModel);

                // This fixed condition is ANDed with every filter below, so a Company list that
                // lacks 1 returns no rows.
                string where = " a.CompanyId = 1 ";//获取wst的运单

                StringBuilder searchBuilder = new StringBuilder();

                // PKField takes priority; QueryField is used only when no PKField is present, and
                // it is appended as-is.
                if (!string.IsNullOrWhiteSpace(searchFormate.PKField))
                {
                    where += string.Format(@" and a.Id=@Id");

                }
                else if (!string.IsNullOrWhiteSpace(searchFormate.QueryField))
                    where += " and a." + searchFormate.QueryField;

                // BegEndDate is expected as "start - end".
                if (!string.IsNullOrWhiteSpace(WstWayBillModel.BegEndDate))
                {
                    // Text without the " - " separator splits into a single element, and reading
                    // parm[1] then throws IndexOutOfRangeException, which reaches the caller.
                    string[] parm = WstWayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);//修改查询日期错误的问题，原条件少了空格导致错误
                    where += " and DATEDIFF(dd,a.CreateDate,@BegDate)<=0 and DATEDIFF(dd,a.CreateDate,@EndDate)>=0 ";
                    // Both DATEDIFF tests compare in whole days, so the range includes both end
                    // days whatever the time of day.
                    parameters.Add("BegDate", parm[0]);
                    parameters.Add("EndDate", parm[1]);
                }

                // Keywords is a comma list matched exactly against either Number or Marks.
                if (!string.IsNullOrWhiteSpace(WstWayBillModel.Keywords))
                {
                    string _keywords = WstWayBillModel.Keywords;
                    // One trailing comma is removed first, so "A1,B2," becomes ["A1","B2"] and
                    // does not add an empty entry to the list.
                    if (_keywords.EndsWith(","))
                    {
                        _keywords = _keywords.Substring(0, _keywords.Length - 1);
                    }
                    // Dapper expands the array into a parameter list for both IN clauses.
                    parameters.Add("KeywordList", _keywords.Split(','));

                    where += " and (a.Number in @KeywordList or a.Marks in @KeywordList) ";
                }

                // Substring match: "Li" is bound as "%Li%".
                if (!string.IsNullOrWhiteSpace(CustomerName))
                {
                    where += " and a.CustomerName like @CustomerNameLike ";
                    parameters.Add("CustomerNameLike", "%" + CustomerName + "%");
                }

                // Comma-separated statuses, for example "1,3", bound as an IN list.
                if (!string.IsNullOrWhiteSpace(Status))
                {
                    where += " and a.Status in @StatusList ";
                    parameters.Add("StatusList", Status.Split(','));
                }

                // Matches waybills of the given saler and also waybills with no saler (null or 0).
                if (!string.IsNullOrWhiteSpace(SalerId))
                {
                    where += string.Format(" and (a.SalerId ='{0}' or isnull(a.SalerId,0)=0) ", SalerId);
                }

                // Comma-separated company ids, bound as an IN list.
                if (!string.IsNullOrWhiteSpace(company))
                {
                    where += " and a.CompanyId in @CompanyIdList ";
                    parameters.Add("CompanyIdList", company.Split(','));
                }

                // FormNO is required; its suffix picks the push-state filter: _WAIT_PUSH gives not
                // yet pushed (null or not 1), _DONE_PUSH gives pushed; any other suffix adds no
                // push filter.
                if (!string.IsNullOrWhiteSpace(WstWayBillModel.FormNO))
                {
                    //运单推送的筛选条件
                    if (WstWayBillModel.FormNO.EndsWith("_WAIT_PUSH"))
                    {
                        where += " and (a.IsPush is null or a.IsPush <> 1)  ";
                    }
                    else if (WstWayBillModel.FormNO.EndsWith("_DONE_PUSH"))
                    {
                        where += " and a.IsPush = 1 ";
                    }
                }
                else
                {
                    // Thrown when FormNO is empty, before any database work happens.
                    throw new Exception("数据异常，必须传入物流商代码！");
                }
                // A new connection is opened for each call; Dapper opens and closes it around the
                // query.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Joins: b provides the channel supplier name, c the port, f picks the
                    // lowest-FId volume row of each waybill so that e supplies one length, width
                    // and height, and g/h give the currency symbol of the customer.
                    string sql = string.Format(@"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId
                                         ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                         ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                         ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName,c.Number as PortNumber
                                         ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                         ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                         ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                         ,SupplierCode ,Account,OrderId ,a.CompanyId ,a.CompanyName,a.ActualDeclaredValue
                                         ,FLength as Length,FWidth as Width,FHeight as Height ,PaymentStatus,PaymentMethod,State,City,Area,h.FSYSMBOL as SysmBOL
                                         ,b.ChannelName as ChannelSupplierName
                                         from V_SAL_WayBill a 
                                         left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                         left join V_BD_SupportInfo c on a.PortId=c.Id 
                                         left join (select min(FId) as Vid,FWAYBILLID from T_SAL_WayBill_V group by FWAYBILLID) f on f.FWAYBILLID=a.Id
                                         left join (select FID,FLength,FWidth,FHeight from  T_SAL_WayBill_V ) e on e.FID=f.VId
                                         left join T_BD_CUStomer g on g.FId=a.CustomerId left join T_BD_CURRENCY h on h.FId=g.FCURRENCYID
                                         where  {0}    order by a.Id desc;",
                                         where, searchBuilder);
                    // Dapper maps the columns onto WstWayBillModel by name, so the aliases above
                    // (Length, PortName, SysmBOL, ...) must match property names.
                    result = conn.Query<Model.Wst.WstWayBillModel>(sql, parameters).ToList();
                }
            }
            catch (Exception err)
            {
                throw err;
            }
            return result;
        }


        /// <summary>
        /// 推送运单
        /// </summary>
        /// <param name="wstWayBillPushModel"></param>
        /// <returns></returns>
        public static WstRequstResult PushWayBillToWst(WstWayBillPushModel wstWayBillPushModel, string MethodType = null)
        {
            // Pushes waybills to WST and returns the combined result; it throws when nothing is
            // found to push.
            WstRequstResult result = new WstRequstResult();
            // 传入的运单ID
            List<Model.Wst.WstWayBillModel> datas = new List<Model.Wst.WstWayBillModel>();
            // "Asax" selects the scheduled batch, which ignores the passed model; any other value
            // loads the given WayBillIds.
            if (MethodType != null && MethodType == "Asax")
            {
                // Returns at most 30 waybills that were never pushed and never failed, or null.
                datas = GetWstWayBill_Asax();
            }
            else
            {
                // Returns null when none of the ids match.
                datas = GetWstWayBillByIds(wstWayBillPushModel.WayBillIds);
            }
            // Both loaders return null rather than an empty list, so this check covers either
            // case.
            if (datas == null || !datas.Any())
            {
                throw new Exception("运单推送失败，找不到需要推送的运单");
            }
            // Only rows whose ShippingMethodName is one of the two sea names become sea requests.
            List<WstSeaStockInRequest> seaStockList = TransportSeaStockInRequest(datas);
            WstRequstResult seaResult = new WstRequstResult();
            // Each endpoint is called only when it has requests; otherwise its result stays a
            // freshly constructed WstRequstResult.
            if (seaStockList != null && seaStockList.Any())
            {
                seaResult = SeaStockIn(seaStockList);
            }

            // Only rows named "空运" become air stock-in requests.
            List<WstStockInRequest> stockList = TransportStockInRequest(datas);
            WstRequstResult stockResult = new WstRequstResult();
            if (stockList != null && stockList.Any())
            {
                stockResult = StockIn(stockList);
            }

            // Overall success needs both sides to report Success; Union merges success numbers
            // without duplicates.
            if (seaResult.Result == ResultType.Success && stockResult.Result == ResultType.Success)
            {
                result.Result = ResultType.Success;
                result.SuccessNumber = seaResult.SuccessNumber.Union(stockResult.SuccessNumber).ToList();
                result.FailNumberInfo = seaResult.FailNumberInfo.Union(stockResult.FailNumberInfo)
                             .ToDictionary(k => k.Key, k => k.Value);
            }
            else if (seaResult.Result != ResultType.Error || stockResult.Result != ResultType.Error)
            {
                result.Result = ResultType.Fail;
                result.SuccessNumber = seaResult.SuccessNumber.Union(stockResult.SuccessNumber).ToList();
                result.FailNumberInfo = seaResult.FailNumberInfo.Union(stockResult.FailNumberInfo)
                                        .ToDictionary(k => k.Key, k => k.Value);
            }
            else
            {
                // Both sides were Error (every request failed); only the success lists are merged
                // here, and FailNumberInfo stays as constructed.
                result.Result = ResultType.Fail;
                result.SuccessNumber = seaResult.SuccessNumber.Union(stockResult.SuccessNumber).ToList();
            }
            // FailNumber is derived from the loaded rows rather than from the per-endpoint
            // results.
            if (result.SuccessNumber == null)
            {
                result.FailNumber = datas.Select(d => d.Number).ToList();
            }
            else
            {
                // Every loaded number that did not succeed counts as failed, including rows whose
                // shipping method matched neither converter and so were never sent.
                result.FailNumber = datas.Select(d => d.Number).Where(n => !result.SuccessNumber.Contains(n)).ToList();
            }

            // Successful numbers get FISPUSH = 1; the guard leaves rows that are already marked
            // untouched.
            if (result.SuccessNumber != null && result.SuccessNumber.Any())
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //更新推送数据数据
                    string sql = @"update T_SAL_WAYBILL set FISPUSH = 1 where  ( FISPUSH<>1 or FISPUSH is null) and FNUMBER in @WaybillNumbers;";
                    // The list is expanded by Dapper into the IN clause.
                    conn.Execute(sql, new { WaybillNumbers = result.SuccessNumber });
                }
            }
            // Failed numbers that are still unpushed get FPushFailCount raised by 1; the scheduled
            // query only picks rows whose count is 0 or null, so after one failure a waybill
            // leaves the scheduled batch.
            if (result.FailNumber != null && result.FailNumber.Any())
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //更新推送数据数据
                    string sql = @"update T_SAL_WAYBILL set FPushFailCount = isnull(FPushFailCount, 0) + 1  where ( FISPUSH<>1 or FISPUSH is null) and FNUMBER in @WaybillNumbers;";
                    // Uses a separate connection from the success update, and the two updates are
                    // not in one transaction.
                    conn.Execute(sql, new { WaybillNumbers = result.FailNumber });
                }
            }

            // Returns the merged result even when it is Fail; only a missing-data case or an
            // exception stops earlier.
            return result;
        }

        /// <summary>
        /// 推送客户
        /// </summary>
        /// <param name="wstCustomerPushModel"></param>
        /// <returns></returns>
        public static WstRequstResult PushCustomerToWst(WstCustomerPushModel wstCustomerPushModel, string MethodType = null)
        {
            // Pushes customers to WST and records success or failure on T_BD_Customer by customer
            // number, which is also the WST username.
            WstRequstResult result = new WstRequstResult();
            List<WstCustomerModel> datas = new List<WstCustomerModel>();
            // "Asax" uses the scheduled batch of unpushed customers; anything else loads
            // CustomerIds.
            if (MethodType == "Asax" && MethodType != null)
            {
                datas = GetCustomer_Asax();
            }
            else
            {
                datas = GetWstCustomerByIds(wstCustomerPushModel.CustomerIds);
            }
            // Both loaders return null rather than an empty list when no customer matches.
            if (datas == null || !datas.Any())
            {
                throw new Exception("客户推送失败，找不到需要推送的客户");
            }
            // Rows come one per shipping mark and are grouped here into one request per customer,
            // with the marks as addresses.
            List<CreateCustomerRequest> resultList = TransportCreateCustomerRequest(datas);
            // CreateCustomer fills SuccessNumber and FailNumber itself, so its result is used
            // as-is.
            result = CreateCustomer(resultList);
            // Only customers that are not yet pushed are flagged, so repeated success leaves the
            // row unchanged.
            if (result.SuccessNumber != null && result.SuccessNumber.Count > 0)
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //更新推送数据数据
                    string sql = @"update T_BD_Customer set FISPUSH = 1 where (FISPUSH is null or FISPUSH <>1) and FNUMBER in @CustomerNumber;";
                    // SuccessNumber holds usernames, which come from CustomerNumber and so match
                    // FNUMBER.
                    conn.Execute(sql, new { CustomerNumber = result.SuccessNumber });
                }
            }
            // Customers that failed validation or got a WST error are in FailNumber; ones that hit
            // an exception appear only in FailNumberInfo and are not counted here.
            if (result.FailNumber != null && result.FailNumber.Count > 0)
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //更新推送数据数据
                    string sql = @"update T_BD_Customer 
                                              set FPushFailCount = isnull(FPushFailCount, 0) + 1 
                                              where FNUMBER in @CustomerNumber;";
                    // This update has no FISPUSH condition, so the counter is raised for the
                    // number even if the row was pushed before.
                    conn.Execute(sql, new { CustomerNumber = result.FailNumber });
                }
            }
            // The caller receives CreateCustomer's result after both database updates have run.
            return result;
        }

        /// <summary>
        /// Wst 入仓
        /// </summary>
        /// <returns></returns>
        private static WstRequstResult StockIn(List<WstStockInRequest> requestData)
        {
            // Sends each air stock-in request in turn; one failure does not stop the rest, and the
            // result lists per-number success or failure details.
            WstRequstResult result = new WstRequstResult();
            // One token serves the whole batch; if getting it throws, the exception leaves this
            // method before any request is sent.
            string token = GetToken();
            foreach (var request in requestData)
            {
                try
                {
                    // The serialized body is also what the warning log shows when WST rejects it.
                    string requestJson = JsonConvert.SerializeObject(request);
                    string url = ConfigHelper.GetConfigValue(WstConstKey.WstStockInApiUrl);
                    // The response body type is object because only Success and Error are read
                    // here.
                    var wstResult = WstHttpRequest<object>(requestJson, url, token);
                    if (!wstResult.Success)
                    {
                        // WST errors are joined with commas into a single message.
                        string error = string.Join(",", wstResult.Error);
                        result.Result = ResultType.Fail;
                        // Failures are keyed by the first tracking number, which is the waybill
                        // Number set by TransportStockInRequest.
                        result.FailNumberInfo.Add(request.tracking_number[0], $"[运单{request.tracking_number[0]}推送 WST 入仓失败,Wst错误信息:{error}]");
                        logger.Warn($"运单{request.tracking_number[0]}推送 WST 入仓失败,原因{error},请求报文{requestJson}");
                        continue;
                    }
                    // Success is recorded only when WST reports Success.
                    result.SuccessNumber.Add(request.tracking_number[0]);
                }
                catch (Exception ex)
                {
                    // Exceptions from WstHttpRequest (network or parse failures) are recorded
                    // against the number and the loop moves on.
                    result.Result = ResultType.Fail;
                    result.FailNumberInfo.Add(request.tracking_number[0], $"[运单{request.tracking_number[0]}推送 WST 入仓失败,内部异常信息:{ex.Message}]");
                }
            }
            // Error means every request failed, for example 3 sent and 3 failed; 2 of 3 failed
            // leaves Fail.
            if (requestData.Count <= result.FailNumberInfo.Count)
            {
                result.Result = ResultType.Error;
            }
            return result;
        }

        /// <summary>
        /// Wst 海运入仓
        /// </summary>
        /// <returns></returns>
        private static WstRequstResult SeaStockIn(List<WstSeaStockInRequest> requestData)
        {
            // Same flow as StockIn for sea requests, sent to the sea endpoint and keyed by
            // po_number, which holds the waybill Number.
            WstRequstResult result = new WstRequstResult();
            // The token is fetched once before the loop; a failure here leaves the method before
            // any request is sent.
            string token = GetToken();
            foreach (var request in requestData)
            {
                try
                {
                    string requestJson = JsonConvert.SerializeObject(request);
                    // The endpoint URL is read from configuration for each request.
                    string url = ConfigHelper.GetConfigValue(WstConstKey.WstSeaStockInApiUrl);
                    var wstResult = WstHttpRequest<object>(requestJson, url, token);
                    if (!wstResult.Success)
                    {
                        string error = string.Join(",", wstResult.Error);
                        result.Result = ResultType.Fail;
                        // Each failure entry holds a bracketed message that names the number and
                        // the WST error text.
                        result.FailNumberInfo.Add(request.po_number, $"[运单{request.po_number}推送 WST 海运入仓失败,Wst错误信息:{error}]");
                        logger.Warn($"运单{request.po_number}推送 WST 海运入仓失败,原因{error},请求报文{requestJson}");
                        continue;
                    }
                    // po_number is the waybill Number, so PushWayBillToWst can compare it against
                    // the loaded rows.
                    result.SuccessNumber.Add(request.po_number);
                }
                catch (Exception ex)
                {
                    // Marks the batch Fail and records the exception text against this number.
                    result.Result = ResultType.Fail;
                    result.FailNumberInfo.Add(request.po_number, $"[运单{request.po_number}推送 WST 海运入仓失败,内部异常信息:{string.Join(",", ex.Message)}]");
                }
            }
            // Error only when the failure count reaches the request count.
            if (requestData.Count <= result.FailNumberInfo.Count)
            {
                result.Result = ResultType.Error;
            }
            return result;
        }

        /// <summary>
        /// 客户推送
        /// </summary>
        /// <param name="requestData"></param>
        /// <returns></returns>
        private static WstRequstResult CreateCustomer(List<CreateCustomerRequest> requestData)
        {
            // Creates WST customers one by one; unlike the stock-in methods, it fills FailNumber
            // as well as FailNumberInfo.
            WstRequstResult result = new WstRequstResult();
            // A single token is used for every request in the batch.
            string token = GetToken();
            // Counter that grows with each exception and is added to the end of that exception's
            // message.
            int count = 0;
            // Requests are deduplicated by trimmed username and the first one is kept, because WST
            // usernames are unique and the failure dictionaries are keyed by username.
            List<CreateCustomerRequest> resultList = requestData.GroupBy(x => x.username?.Trim())
                                         .Select(g => g.First()).ToList();
            foreach (var request in resultList)
            {
                try
                {
                    string requestJson = JsonConvert.SerializeObject(request);
                    // Validate runs before any HTTP call; a non-empty message list fails the
                    // customer locally without contacting WST.
                    var errorMsg = request.Validate();
                    if (errorMsg != null && errorMsg.Any())
                    {
                        var msg = string.Format("[客户{0}推送失败,内部错误信息:{1}]", request.username, string.Join(",", errorMsg));
                        result.Result = ResultType.Fail;
                        result.FailNumberInfo.Add(request.username, msg);
                        logger.Warn($"客户 {request.username}推送 WST 失败,原因{msg},请求报文{requestJson}");
                        result.FailNumber.Add(request.username);
                        continue;
                    }

                    // The endpoint URL is read from configuration for each request.
                    string url = ConfigHelper.GetConfigValue(WstConstKey.WstCreatCustomerApiUrl);
                    var wstResult = WstHttpRequest<object>(requestJson, url, token);
                    if (!wstResult.Success)
                    {
                        // Only an error list that joins to exactly this one code is treated as
                        // success; the same code together with other errors is a failure.
                        if (string.Join(",", wstResult.Error) == "error_username_exists")//数据已存在，标识当作成功
                        {
                            result.SuccessNumber.Add(request.username);
                        }
                        else
                        {
                            // The bracketed message includes the customer username and WST's
                            // errors joined with commas.
                            var msg = string.Format("[客户{0}推送失败,wst错误信息:{1}]", request.username, string.Join(",", wstResult.Error));
                            result.Result = ResultType.Fail;
                            result.FailNumberInfo.Add(request.username, msg);
                            logger.Warn($"客户 {request.username}推送 WST 失败,原因{msg},请求报文{requestJson}");
                            result.FailNumber.Add(request.username);
                        }
                        // Both branches skip the success line below.
                        continue;
                    }
                    // Reached only when WST reports Success.
                    result.SuccessNumber.Add(request.username);
                }
                catch (Exception ex)
                {
                    // Exceptions mark the batch Fail but do not add to FailNumber.
                    result.Result = ResultType.Fail;
                    result.FailNumberInfo.Add(request.username, string.Format("[客户{0}推送失败,内部异常信息:{1}]", request.username, string.Join(",", ex.Message)) + count++);
                }
            }
            // Compared with the count before deduplication, so 4 requests with 2 distinct
            // usernames that both fail give 4 <= 2, false, and the result stays Fail, not Error.
            if (requestData.Count <= result.FailNumberInfo.Count)
            {
                result.Result = ResultType.Error;
            }
            return result;
        }

        /// <summary>
        /// 获取 Token
        /// </summary>
        /// <returns></returns>
        private static string GetToken()
        {
            // Fast path with no lock: a cached token is returned directly.
            string token = MemoryCache.Default.Get(WstConstKey.WstTokenMemoryCacheKey)?.ToString();
            if (string.IsNullOrWhiteSpace(token))
            {
                // Only callers that found no token wait here, and only one at a time refreshes it.
                _tokenLock.Wait();
                // Read again after acquiring the lock, because another thread may have stored a
                // token while this one waited.
                token = MemoryCache.Default.Get(WstConstKey.WstTokenMemoryCacheKey)?.ToString();
                try
                {
                    // Token endpoint URL from configuration.
                    string url = ConfigHelper.GetConfigValue(WstConstKey.WstGetTokenApiUrl);
                    //从 MemoryCache 中获取
                    if (string.IsNullOrWhiteSpace(token))
                    {
                        // The account credentials and the basic Authorization header value all
                        // come from configuration.
                        string user = ConfigHelper.GetConfigValue(WstConstKey.WstUser);
                        string pwd = ConfigHelper.GetConfigValue(WstConstKey.WstPwd);
                        string authorization = ConfigHelper.GetConfigValue(WstConstKey.WstBasicAuthorization);
                        // The request body carries the username and password as JSON.
                        string requestJson = JsonConvert.SerializeObject(new { username = user, password = pwd });
                        // sensitive = true keeps both the credential body and the token response
                        // out of the logs.
                        var result = WstHttpRequest<WstGetTokenResonse>(requestJson, url, authorization, true);
                        // A failed token call is logged and thrown; the lock is still released in
                        // finally.
                        if (!result.Success)
                        {
                            var msg = "获取Wst账号Token失败,错误信息:" + string.Join(",", result.Error);
                            logger.Error(msg);
                            throw new Exception(msg);
                        }
                        // Data must be present before its fields are read; the token is then built
                        // as "<token_type> <access_token>", for example "Bearer abc".
                        if (result.Data == null)
                        {
                            var msg = "获取Wst账号Token失败,错误信息:返回Token报文为空";
                            logger.Error(msg);
                            throw new Exception(msg);
                        }
                        //获取 token 并拼接 token_type 
                        token = string.Format("{0} {1}", result.Data.token_type, result.Data.access_token);
                        //缓存过期时间为 取获取时间加上85% token过期的时间
                        var now = DateTime.Now;
                        // The cache entry expires at 85% of the token lifetime, for example 3600
                        // seconds gives 3060, so a cached token is replaced before WST rejects it.
                        var memoryCacheExpireTime = now.AddSeconds(result.Data.expires_in * 0.85);
                        //存到 MemoryCache，方便下次取用
                        MemoryCache.Default.Set(WstConstKey.WstTokenMemoryCacheKey, token, memoryCacheExpireTime);
                    }
                }
                finally
                {
                    // Released in finally so that a failed refresh does not block later callers.
                    _tokenLock.Release();
                }
            }
            // Either the cached token or the newly fetched one.
            return token;
        }

        /// <summary>
        /// WstHttpRequest
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="request"></param>
        /// <param name="url"></param>
        /// <param name="token"></param>
        /// <param name="sensitive">报文含账号凭据时不写入日志</param>
        /// <returns></returns>
        private static WstResponse<T> WstHttpRequest<T>(string request, string url, string token, bool sensitive = false)
        {
            // When sensitive, the request body is replaced by "***" in every log line below.
            string requestLog = sensitive ? "***" : request;
            try
            {
                Dictionary<string, string> HeaderDict = new Dictionary<string, string>();
                // The token argument goes straight into the Authorization header: a bearer string
                // for API calls, or the basic value for the token call.
                HeaderDict.Add("Authorization", token);
                //请求方式
                string contentType = "application/json";
                // Stays empty if the post throws, and the method then never reaches the parse
                // step.
                string streamBack = "";
                try
                {
                    // Posts the JSON body as UTF-8 with a JSON content type and the Authorization
                    // header.
                    streamBack = CommonFun.HttpPostData(url, request, Encoding.UTF8, contentType, HeaderDict, "application/json");
                    // Successful calls are logged at Info, including the response unless the call
                    // is sensitive.
                    logger.Info("HTTP请求WST成功!请求url:" + url + ",请求报文" + requestLog + ",响应报文" + (sensitive ? "***" : streamBack));
                }
                catch (WebException webEx)
                {
                    // WebException status and message are logged, then rethrown as a plain
                    // Exception.
                    logger.Error(string.Format("HTTP请求推送WST失败,请求状态码:{0},请求url:{1},错误信息:{2},请求报文{3}", webEx.Status, url, webEx.Message, requestLog));
                    throw new Exception("HTTP请求推送WST失败: " + webEx.Message);
                }
                // The parse step is kept separate so a malformed body gets its own log line.
                try
                {
                    // Deserializes the body into WstResponse<T>; a null result (empty or "null"
                    // body) is treated as a failure, because the remote side may have acted
                    // without saying so.
                    var result = JsonConvert.DeserializeObject<WstResponse<T>>(streamBack);
                    if (result == null)
                        throw new Exception($@"推送成功,但对方系统无结果返回或返回结果结构不正确,需要到目标系统确认结果");
                    return result;
                }
                catch (Exception x)
                {
                    // Logs the parse failure with the URL and the request body.
                    logger.Error("解析HTTP请求推送WST的结果失败,请求url:" + url + ",错误信息:"+x.Message + ",请求报文" + requestLog);
                    // Exceptions thrown above are caught again by the outer handler, so each
                    // failure is logged twice and its message ends up with two prefixes.
                    throw new Exception("解析HTTP请求推送WST的结果失败: " + x.Message);
                }

            }
            catch (Exception err)
            {
                // Final wrap: callers always receive a plain Exception whose message begins
                // "HTTP请求WST失败: ".
                logger.Error("HTTP请求WST失败,请求url:" + url + ",错误信息:" + err.Message + ",请求报文" + requestLog);
                // StockIn, SeaStockIn and CreateCustomer catch this per item; GetToken lets it
                // propagate.
                throw new Exception("HTTP请求WST失败: " + err.Message);
            }
        }

        /// <summary>
        /// 海运小包，海运大包转换成Wst海运推送报文
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        private static List<WstSeaStockInRequest> TransportSeaStockInRequest(List<Model.Wst.WstWayBillModel> datas)
        {
            // Names must match ShippingMethodName exactly; other methods produce no sea request.
            List<string> requestWayBillTypes = new List<string> { "海运小包", "海运大包" };
            // One sea request is built per matching waybill.
            List<WstSeaStockInRequest> results = datas.Where(e => requestWayBillTypes.Contains(e.ShippingMethodName)).Select(x =>
            {
                var request = new WstSeaStockInRequest();
                // po_number carries the waybill Number and is also the key used for success and
                // failure tracking.
                request.po_number = x.Number;//订单号
                // ImageList is the comma-joined image URI list from the loader query; empty pieces
                // are dropped and each URI is trimmed, and a null ImageList gives an empty list.
                request.image_url = x.ImageList != null ? x.ImageList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList() : new List<string>();
                request.reference_tracking_number = "";//关联单号
                // A null QTY is sent as 0.
                request.parcel_quantity = x.QTY ?? 0;//包裹数量
                request.help_pay = 0;//代收服务费
                // A blank shelf number is sent as "0".
                request.box_id = string.IsNullOrWhiteSpace(x.ShelfNO) ? "0" : x.ShelfNO;//货架号(箱号)
                request.supplier = x.Supplier;//供应商
                request.telephone = "";//手機號碼
                request.customer_marking = x.CustomerNumber;//客户编码
                // Fixed warehouse id 1.
                request.warehouse_id = 1;
                // Detail must not be null; both loaders set it to a list, empty when the waybill
                // has no volume rows, so each detail row becomes one packing-list item with
                // dimensions in the form "L*W*H".
                request.order_packing_list = x.Detail.Select(d => new SeaStockInItem
                {
                    name = d.GoodsName,//客户SKU
                    volumetric_details = $"{d.Length}*{d.Width}*{d.Height}",//体积 长宽高
                    weight = d.Weight ?? 0,//重量
                    parcel_quantity = d.QTY ?? 0//包裹数量
                }).ToList();
                // Returns the filled sea request for this waybill.
                return request;
            }).ToList();

            // Can be empty, in which case PushWayBillToWst skips the sea call.
            return results;
        }

        /// <summary>
        /// 空运转换成Wst入仓推送报文
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        private static List<WstStockInRequest> TransportStockInRequest(List<Model.Wst.WstWayBillModel> datas)
        {
            // Exact match on the single air method name.
            List<string> requestWayBillTypes = new List<string> { "空运" };
            // One air request is built per matching waybill.
            List<WstStockInRequest> results = datas.Where(e => requestWayBillTypes.Contains(e.ShippingMethodName)).Select(x =>
            {
                var request = new WstStockInRequest();
                // Every field is a one-element list except volumetric_details, which has one entry
                // per volume detail row.
                request.tracking_number = new List<string>() { x.Number };//运单号
                // The nested list holds this waybill's image URIs as a single entry.
                request.image_url = new List<List<string>>() { x.ImageList != null ? x.ImageList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList() : new List<string>() };
                // A null Weight becomes a null entry inside the list rather than "0".
                request.weight = new List<string>() { x.Weight?.ToString() };//重量
                // A null QTY is sent as "0".
                request.parcel_quantity = new List<string>() { (x.QTY ?? 0).ToString() };//包裹数量
                // Fixed placeholder value sent as "0".
                request.help_pay = new List<string>() { "0" };//代收服务费
                // Each entry is length*width*height*quantity, for example "40*30*20*2"; with no
                // detail rows the list is empty.
                request.volumetric_details = x.Detail.Select(d => $"{d.Length}*{d.Width}*{d.Height}*{d.QTY}").ToList();//体积 长宽高，数量
                request.warehouse_remark = new List<string>() { x.Remarks };//仓库备注
                // Unlike the sea request, a blank shelf number is sent unchanged.
                request.box_id = new List<string>() { x.ShelfNO };//货架号
                request.customer_marking = new List<string>() { x.CustomerNumber };//客户编码
                request.product_name = new List<string>() { x.GoodsName };//货物名称
                // Currency symbol of the customer's currency, joined in by the loader query.
                request.currency_code = new List<string>() { x.SysmBOL };//货币单位
                // A null declared value is sent as 0.
                request.total = new List<decimal>() { x.ActualDeclaredValue ?? 0 };//实际申报价值
                // Quantity and product type are fixed placeholders.
                request.quantity = new List<int>() { 0 };//数量
                request.product_type_id = new List<string>() { "0" };//产品ID
                // Fixed warehouse id 1.
                request.warehouse_id = 1;
                // Returns the filled air request for this waybill.
                return request;
            }).ToList();

            // Can be empty, in which case PushWayBillToWst skips the air call.
            return results;
        }

        /// <summary>
        /// 客户数据转换成Wst创建客户报文
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        private static List<CreateCustomerRequest> TransportCreateCustomerRequest(List<Model.Wst.WstCustomerModel> datas)
        {
            // Groups the one-row-per-mark rows by customer identity; customers whose rows differ
            // in any key field form separate groups, and CreateCustomer later keeps only the first
            // per username; rows with an empty MarkId (customers with no marks) add no address,
            // and every address has a fixed country of "Malaysia".
            List<CreateCustomerRequest> results = datas.GroupBy(g => new { g.CustomerId, g.CustomerName, g.CustomerEmail, g.CustomerNumber, g.Tel }).Select(e => new CreateCustomerRequest
            {
                firstname = e.Key.CustomerName,//客户名
                lastname = "",//客户姓
                telephone = e.Key.Tel,//客服电话
                username = e.Key.CustomerNumber,//客户编码
                email = e.Key.CustomerEmail,//客户邮箱
                army_number = "",
                passport_number = "",
                brn_number = "",
                nric_number = "",
                tin_number = "",
                address = e.Where(d => !string.IsNullOrWhiteSpace(d.MarkId)).Select(d => new WstAddress
                {
                    firstname = d.ShipToContact,//地址名称
                    lastname = "",
                    telephone = d.ShipToTel,//地址电话
                    company = "",//地址公司
                    address_1 = d.ShipToAddr,//地址
                    address_2 = "",
                    city = d.ShipToCity,//城市
                    postcode = d.ShipToPostCode,//邮编
                    zone = d.ShipToState,//省/州
                    country = "Malaysia"//国家
                }).ToList()
            }).ToList();
            // Returns one request per group, with an empty address list when the customer has no
            // marks.
            return results;
        }

        /// <summary>
        /// 根据ID获取Wst需要推送的运单列表
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        private static List<Model.Wst.WstWayBillModel> GetWstWayBillByIds(List<long> ids)
        {
            // Loads the given waybills with images and volume details; returns null when none
            // match.
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // ImageList is built by STUFF over FOR XML PATH, which joins each FIMAGEURI with a
                // leading comma and then removes the first character, giving "u1,u2", or null when
                // there are no images.
                string sql = @"select a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId
                                         ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                         ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                         ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName,c.Number as PortNumber
                                         ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                         ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                         ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                         ,SupplierCode ,Account,OrderId ,a.CompanyId ,a.CompanyName,a.ActualDeclaredValue
                                         ,FLength as Length,FWidth as Width,FHeight as Height ,PaymentStatus,PaymentMethod,State,City,Area,h.FSYSMBOL as SysmBOL
                                         ,b.ChannelName as ChannelSupplierName,a.ISPUSH,a.Supplier,a.ShelfNO,
                                          STUFF((
                                                SELECT ',' + i.FIMAGEURI
                                                FROM T_SAL_WAYBILL_I i
                                                WHERE a.Id = i.FWAYBILLID
                                                FOR XML PATH(''), TYPE
                                            ).value('.', 'NVARCHAR(MAX)'), 1, 1, '') AS ImageList
                                         from V_SAL_WayBill a 
                                         left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                         left join V_BD_SupportInfo c on a.PortId=c.Id 
                                         left join (select min(FId) as Vid,FWAYBILLID from T_SAL_WayBill_V group by FWAYBILLID) f on f.FWAYBILLID=a.Id
                                         left join (select FID,FLength,FWidth,FHeight from  T_SAL_WayBill_V ) e on e.FID=f.VId
                                         left join T_BD_CUStomer g on g.FId=a.CustomerId left join T_BD_CURRENCY h on h.FId=g.FCURRENCYID
                                         where a.Id in @Ids    order by a.Id desc;";
                // The id list is expanded by Dapper into the IN clause.
                var waybillModels = conn.Query<Model.Wst.WstWayBillModel>(sql, new { Ids = ids }).ToList();
                // Returns null, not an empty list, when no rows match; the caller throws on this.
                if (waybillModels == null || !waybillModels.Any())
                {
                    return null;
                }
                // One row per volume record of the requested waybills, mapped to
                // WayBillVolumeModel.
                string sqlpart = @"select a.FID as Id,a.FLENGTH as Length,a.FHSCODE as HsCode,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FBATCHNO as BatchNo,a.FEXPRESSNUMBER as ExpressNumber,a.FWAYBILLNUMBER as WayBillNumber
                                        ,a.FEXPRESSCOMPANY as ExpressCompany,b.FMARKS AS Marks,Convert(nvarchar,b.FCREATEDATE,20) as WaybillCreateDate,a.FGOODSNAME as GoodsName,a.FWaybillId WayBillId
                                        ,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,isnull(FPICTURE,'') as Picture ,FUNITWEIGHT UnitWeight,FREFERENCENUMBER ReferenceNumber
                                        ,c.FMARKS Marks
                                        from T_SAL_WAYBILL_V a left join T_SAL_WAYBILL b on  a.FWAYBILLNUMBER=CONVERT(varchar(20), b.FId) 
                                        left join T_SAL_WAYBILL c on c.FID=a.FWAYBILLID    
                                        where FWAYBILLID in @Ids;";
                // The same id list is reused so all details come back in one query.
                var waybillDetails = conn.Query<WayBillVolumeModel>(sqlpart, new { Ids = ids }).ToList();

                // Matching is done in memory by WayBillId.
                foreach (var wstWayBill in waybillModels)
                {
                    // Each waybill gets a list, possibly empty, which the converters rely on when
                    // they read Detail.
                    wstWayBill.Detail = waybillDetails.Where(d => d.WayBillId == wstWayBill.Id).ToList();
                }
                // Returns the waybills with their Detail lists attached.
                return waybillModels;
            }
        }

        /// <summary>
        /// 根据ID获取Wst需要推送的客户列表
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        private static List<WstCustomerModel> GetWstCustomerByIds(List<long> ids)
        {
            // Loads the requested customers with one row per shipping mark.
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Only customers of a company whose short name is 'ST' qualify; other ids are
                // dropped silently, and the left join yields one row per mark, or one row with
                // null mark fields when there are none.
                string sql = $@"select  t3.FID as CustomerId,t3.FNAME as CustomerName,t3.FNUMBER as CustomerNumber,t3.FTEL as Tel,t3.FEMAIL as CustomerEmail,
                            t1.FSHIPTOTEL as ShipToTel,t1.FRECEVECOMPANY as ReceveCompany,t1.FSHIPTOADDR as ShipToAddr,t1.FSHIPTOCONTACT as ShipToContact,
                            t1.FSHIPTOCITY as ShipToCity,t1.FSHIPTOPOSTCODE as ShipToPostCode,t1.FSHIPTOSTATE as ShipToState,t1.FID AS MarkId
                            from  T_BD_CUSTOMER t3
                            left join T_BD_SHIPPINGMARKS t1 on t1.FCUSTOMERID=t3.FID
                            left join T_BD_COMPANY t5 on t5.FID = t3.FCOMPANY
                            where t3.FCOMPANY>0 and  t5.FShortName ='ST' and t3.FID in @Ids;";
                // Ids are expanded by Dapper into the IN clause.
                var customers = conn.Query<WstCustomerModel>(sql, new { Ids = ids }).ToList();
                // Returns null rather than an empty list when nothing matches.
                if (customers == null || !customers.Any())
                {
                    return null;
                }
                // Returns the rows for grouping in TransportCreateCustomerRequest.
                return customers;
            }
        }

        /// <summary>
        /// 定时任务客户
        /// </summary>
        /// <returns></returns>
        public static List<WstCustomerModel> GetCustomer_Asax()
        {
            // Scheduled batch of customers that were never pushed and never failed.
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // TOP 30 counts mark rows, not customers, so a customer with many marks can be cut
                // off partway; there is no ORDER BY, so the choice of rows is up to SQL Server.
                string sql = $@"select top 30 t3.FID as CustomerId,t3.FNAME as CustomerName,t3.FNUMBER as CustomerNumber,t3.FTEL as Tel,t3.FEMAIL as CustomerEmail,t1.FSHIPTOTEL as  ShipToTel,t1.FRECEVECOMPANY as ReceveCompany,t1.FSHIPTOADDR as ShipToAddr,t1.FSHIPTOCONTACT as ShipToContact,
                            t1.FSHIPTOCITY as ShipToCity,t1.FSHIPTOPOSTCODE as ShipToPostCode,t1.FSHIPTOSTATE as ShipToState,t3.FPushFailCount as PushFailCount,t3.FIsPush as IsPush,t1.FID AS MarkId
                            from  T_BD_CUSTOMER t3
                            left join T_BD_SHIPPINGMARKS t1 on t1.FCUSTOMERID=t3.FID
                            left join T_BD_COMPANY t5 on t5.FID = t3.FCOMPANY
                            where t3.FCOMPANY>0 and  t5.FShortName ='ST' and (t3.FPushFailCount = 0 or t3.FPushFailCount is null) and (t3.FIsPush = 0 or t3.FIsPush is null)";
                // No parameters are needed; all conditions are fixed in the SQL.
                var customers = conn.Query<WstCustomerModel>(sql).ToList();
                // Returns null rather than an empty list when nothing is pending.
                if (customers == null || !customers.Any())
                {
                    return null;
                }
                // Returns up to 30 pending rows.
                return customers;
            }
        }

        /// <summary>
        /// 定时任务运单
        /// </summary>
        /// <returns></returns>
        public static List<Model.Wst.WstWayBillModel> GetWstWayBill_Asax()
        {
            // Scheduled batch: up to 30 CompanyId 1 waybills, highest Id first, that are unpushed
            // and have no recorded push failure.
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Table j is joined to read FPushFailCount and FISPUSH, which feed both the filter
                // and the PushFailCount column.
                string sql = $@"select Top 30 a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId
                                         ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                         ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                         ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName,c.Number as PortNumber
                                         ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                         ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                         ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                         ,SupplierCode ,Account,OrderId ,a.CompanyId ,a.CompanyName,a.ActualDeclaredValue
                                         ,FLength as Length,FWidth as Width,FHeight as Height ,PaymentStatus,PaymentMethod,State,City,Area,h.FSYSMBOL as SysmBOL
                                         ,b.ChannelName as ChannelSupplierName,a.ISPUSH,a.Supplier,a.ShelfNO,j.FPushFailCount as PushFailCount,
                                          STUFF((
                                                SELECT ',' + i.FIMAGEURI
                                                FROM T_SAL_WAYBILL_I i
                                                WHERE a.Id = i.FWAYBILLID
                                                FOR XML PATH(''), TYPE
                                            ).value('.', 'NVARCHAR(MAX)'), 1, 1, '') AS ImageList
                                         from V_SAL_WayBill a 
                                         left join T_SAL_WayBill j on a.Id = j.FID 
                                         left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                         left join V_BD_SupportInfo c on a.PortId=c.Id 
                                         left join (select min(FId) as Vid,FWAYBILLID from T_SAL_WayBill_V group by FWAYBILLID) f on f.FWAYBILLID=a.Id
                                         left join (select FID,FLength,FWidth,FHeight from  T_SAL_WayBill_V ) e on e.FID=f.VId
                                         left join T_BD_CUStomer g on g.FId=a.CustomerId left join T_BD_CURRENCY h on h.FId=g.FCURRENCYID
                                         where (j.FPushFailCount=0 or j.FPushFailCount is null) and ( j.FISPUSH<>1 or j.FISPUSH is null) and  a.CompanyId = 1  order by a.Id desc;";
                // No parameters are needed; all conditions are fixed in the SQL.
                var waybillModels = conn.Query<Model.Wst.WstWayBillModel>(sql).ToList();
                // Returns null rather than an empty list when nothing is pending.
                if (waybillModels == null || !waybillModels.Any())
                {
                    return null;
                }
                // Ids of the loaded batch, used to fetch their volume details in one query.
                var idArray = waybillModels.Select(w => (long?)w.Id).ToList();

                // Same detail query as GetWstWayBillByIds, limited to this batch.
                string sqlpart = $@"select a.FID as Id,a.FLENGTH as Length,a.FHSCODE as HsCode,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume, Convert(nvarchar,a.FCREATEDATE,20) as CreateDate
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume,a.FBATCHNO as BatchNo,a.FEXPRESSNUMBER as ExpressNumber,a.FWAYBILLNUMBER as WayBillNumber
                                        ,a.FEXPRESSCOMPANY as ExpressCompany,b.FMARKS AS Marks,Convert(nvarchar,b.FCREATEDATE,20) as WaybillCreateDate,a.FGOODSNAME as GoodsName,a.FWaybillId WayBillId
                                        ,a.FGoodsEnName as GoodsEnName,a.FPCS as PCS,a.FRemarks as Remarks,isnull(FPICTURE,'') as Picture ,FUNITWEIGHT UnitWeight,FREFERENCENUMBER ReferenceNumber
                                        ,c.FMARKS Marks
                                        from T_SAL_WAYBILL_V a left join T_SAL_WAYBILL b on  a.FWAYBILLNUMBER=CONVERT(varchar(20), b.FId) 
                                        left join T_SAL_WAYBILL c on c.FID=a.FWAYBILLID    
                                        where FWAYBILLID in @Ids;";
                // Dapper expands the id list into the IN clause.
                var waybillDetails = conn.Query<Model.WayBillVolumeModel>(sqlpart, new { Ids = idArray }).ToList();

                // Details are attached in memory by WayBillId.
                foreach (var wstWayBill in waybillModels)
                {
                    // Each waybill gets a Detail list, empty when it has no volume rows.
                    wstWayBill.Detail = waybillDetails.Where(d => d.WayBillId == wstWayBill.Id).ToList();
                }
                // Returns the batch with details attached.
                return waybillModels;
            }
        }


        /// <summary>
        /// 获取东马邮件推送队列（取前5条）
        /// </summary>
        /// <returns></returns>
        public static List<MIROVIA.Services.LY.Model.Wst.EmailPushModel> GetEmailPushList()
        {
            // Queue read for the email job.
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // At most 5 oldest rows (by FID) with fewer than 3 attempts, no success yet and a
                // non-empty address; rows leave this set when they are archived and deleted.
                string sql = @"
                    SELECT TOP 5
                        FID AS Id,
                        FCONTENT AS Content,
                        FCREATEDATA AS CreateData,
                        FSUBJECT AS Subject,
                        FPUSHCOUNT AS PushCount,
                        FSUCCESSCOUNT AS SuccessCount,
                        FEMAIL AS Email,
                        FREMARKS AS Remarks,
                        FCompany as Company
                    FROM dbo.T_SAL_EMAIL_PUSH
                    WHERE ISNULL(FPUSHCOUNT, 0) < 3
                      AND ISNULL(FSUCCESSCOUNT, 0) = 0
                      AND ISNULL(FEMAIL, '') <> ''
                    ORDER BY FID ASC;";

                // Returns an empty list, not null, when the queue is empty.
                return conn.Query<MIROVIA.Services.LY.Model.Wst.EmailPushModel>(sql).ToList();
            }
        }

        /// <summary>
        /// 定时任务执行：邮件推送东马
        /// </summary>
        public static void PushPelvoLinEmail()
        {
            // The whole job is wrapped so that no exception reaches the scheduler; failures are
            // only logged.
            try
            {
                // Takes at most 5 rows per run.
                var pushList = GetEmailPushList();
                // Nothing queued means nothing to do.
                if (pushList == null || !pushList.Any())
                {
                    return;
                }

                // Each row is sent and recorded on its own; a database error in recording one row
                // reaches the outer catch and stops the remaining rows.
                foreach (var model in pushList)
                {
                    // Defaults to failure, so any exception below counts as a failed attempt.
                    bool isSuccess = false;
                    // Receives the sender's message through ref, or the exception text.
                    string resultMsg = "";

                    try
                    {
                        // The query already excludes empty addresses; this check also covers
                        // whitespace-only addresses and turns them into a recorded failure.
                        if (string.IsNullOrWhiteSpace(model.Email))
                        {
                            // Thrown inside the per-row try, so it is recorded as a failed attempt
                            // rather than stopping the run.
                            throw new Exception("接收邮箱不能为空");
                        }

                        // An empty body is recorded as a failed attempt in the same way.
                        if (string.IsNullOrWhiteSpace(model.Content))
                        {
                            // Like the empty-address case, this is caught just below and counted
                            // as a failed attempt.
                            throw new Exception("邮件内容不能为空");
                        }

                        // Maps the queue row onto the sender's input, including the company name.
                        SendEmailInfo sendInfo = new SendEmailInfo
                        {
                            Email = model.Email,
                            Subject = model.Subject,
                            Content = model.Content,
                            ComapnyName = model.Company,
                        };

                        // SendMail returns the outcome and fills resultMsg by reference.
                        isSuccess = AppletMessageDALHelper.SendMail(sendInfo, ref resultMsg);
                    }
                    catch (Exception ex)
                    {
                        // The exception text becomes the failure remark for this row.
                        resultMsg = ex.Message;
                        // Failure is recorded the same way whether it came from validation or from
                        // sending.
                        isSuccess = false;
                    }

                    //推送成功或邮件推送3次之后删除推送队列，并将记录插推送记录表
                    UpdateEmailPushResult(model.Id, isSuccess, resultMsg);
                }
            }
            catch (Exception ex)
            {
                // Logs with the exception object so the stack trace is kept.
                logger.Error("东马邮件推送任务执行失败：" + ex.Message, ex);
            }
        }

        /// <summary>
        /// 推送成功或者3次之后更新推送队列表，推送记录插入记录表
        /// </summary>
        /// <param name="id"></param>
        /// <param name="isSuccess"></param>
        /// <param name="errorMsg"></param>
        private static void UpdateEmailPushResult(long id, bool isSuccess, string errorMsg)
        {
            // Records one attempt for a queue row and archives the row when it is finished.
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Opened explicitly because BeginTransaction below needs an open connection.
                conn.Open();
                // Success and failure both increment FPUSHCOUNT; only success increments
                // FSUCCESSCOUNT.
                if (isSuccess)
                {
                    // The remark is appended on a new line (CRLF) only when one already exists,
                    // stamped in style 120 (yyyy-mm-dd hh:mi:ss); LEFT(..., 1000) keeps the first
                    // 1000 characters, so once the field is full, newer notes are cut off.
                    string updateSql = @"
                UPDATE dbo.T_SAL_EMAIL_PUSH
                SET
                    FPUSHCOUNT = ISNULL(FPUSHCOUNT, 0) + 1,
                    FSUCCESSCOUNT = ISNULL(FSUCCESSCOUNT, 0) + 1,
                    FREMARKS = LEFT(
                        ISNULL(FREMARKS, '')
                        + CASE
                            WHEN ISNULL(FREMARKS, '') = '' THEN ''
                            ELSE CHAR(13) + CHAR(10)
                          END
                        + CONVERT(varchar(19), GETDATE(), 120)
                        + '：推送成功',
                        1000
                    )
                WHERE FID = @Id;";
                    // Runs outside the transaction, so the counts stay incremented even if
                    // archiving fails afterwards.
                    conn.Execute(updateSql, new { Id = id });

                    // Copies the updated row, with its new counts and remark, into the record
                    // table.
                    string addRecordSql = @"
                INSERT INTO dbo.T_SAL_EMAIL_PUSH_RECORD
                (
                    FSendID, FCONTENT, FCREATEDATA, FSUBJECT,
                    FPUSHCOUNT, FSUCCESSCOUNT, FEMAIL, FREMARKS,FCompany
                )
                SELECT
                    FID, FCONTENT, FCREATEDATA, FSUBJECT,
                    FPUSHCOUNT, FSUCCESSCOUNT, FEMAIL, FREMARKS,FCompany
                FROM dbo.T_SAL_EMAIL_PUSH
                WHERE FID = @Id;";

                    // Deletes the queue row once it has been copied.
                    string deleteSql = @"
                DELETE FROM dbo.T_SAL_EMAIL_PUSH
                WHERE FID = @Id;";

                    // The copy and the delete commit together, so a row is never lost or archived
                    // twice by a partial failure.
                    using (var trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // The copy runs first so the delete cannot remove a row that has not
                            // been archived.
                            conn.Execute(addRecordSql, new { Id = id }, trans);
                            conn.Execute(deleteSql, new { Id = id }, trans);
                            // Commit makes the archive and the delete visible together.
                            trans.Commit();
                        }
                        catch
                        {
                            // Rollback leaves the row in the queue with its updated counts.
                            trans.Rollback();
                            // Rethrown to PushPelvoLinEmail, whose outer catch logs it and ends
                            // the run.
                            throw;
                        }
                    }
                }
                else
                {
                    // 失败则更新次数和失败原因
                    string failUpdateSql = @"
                        UPDATE dbo.T_SAL_EMAIL_PUSH
                        SET
                            FPUSHCOUNT = ISNULL(FPUSHCOUNT, 0) + 1,
                            FREMARKS = LEFT(
                                ISNULL(FREMARKS, '')
                                + CASE
                                    WHEN ISNULL(FREMARKS, '') = '' THEN ''
                                    ELSE CHAR(13) + CHAR(10)
                                  END
                                + CONVERT(varchar(19), GETDATE(), 120)
                                + '：'
                                + ISNULL(@ErrorMsg, ''),
                                1000
                            )
                        WHERE FID = @Id;";

                    // Counts the attempt and appends "time：message", with a null message treated
                    // as empty.
                    conn.Execute(failUpdateSql, new { Id = id, ErrorMsg = errorMsg });

                    //推送满3次后向 T_SAL_EMAIL_PUSH_RECORD插入数据，并且删除 T_SAL_EMAIL_PUSH表中的记录
                    string addRecordSql = @"
                        INSERT INTO dbo.T_SAL_EMAIL_PUSH_RECORD
                        (
                            FSendID, FCONTENT, FCREATEDATA, FSUBJECT,
                            FPUSHCOUNT, FSUCCESSCOUNT, FEMAIL, FREMARKS,FCompany
                        )
                        SELECT
                            FID, FCONTENT, FCREATEDATA, FSUBJECT,
                            FPUSHCOUNT, FSUCCESSCOUNT, FEMAIL, FREMARKS,FCompany
                        FROM dbo.T_SAL_EMAIL_PUSH
                        WHERE FID = @Id
                          AND ISNULL(FPUSHCOUNT, 0) >= 3;";

                    // Both statements check FPUSHCOUNT >= 3, so the 1st and 2nd failures leave the
                    // row queued for the next run, while the 3rd failure (count becomes 3)
                    // archives and deletes it.
                    string deleteSql = @"
                        DELETE FROM dbo.T_SAL_EMAIL_PUSH
                        WHERE FID = @Id
                          AND ISNULL(FPUSHCOUNT, 0) >= 3;";

                    // Insert and delete are atomic, as on the success path.
                    using (var trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // Copies nothing unless the attempt limit was reached.
                            conn.Execute(addRecordSql, new { Id = id }, trans);
                            // Deletes nothing unless the attempt limit was reached.
                            conn.Execute(deleteSql, new { Id = id }, trans);
                            // Commits the archive and the delete together.
                            trans.Commit();
                        }
                        catch
                        {
                            // On error neither statement takes effect, and the row keeps its
                            // incremented count.
                            trans.Rollback();
                            // Rethrown to PushPelvoLinEmail, whose outer catch logs it and ends
                            // the run.
                            throw;
                        }
                    }
                }
            }
        }


    }
}
