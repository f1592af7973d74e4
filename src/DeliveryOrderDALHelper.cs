/*
 * Creates, changes, deletes and searches delivery orders stored in T_SAL_Deliver, and issues the
 * next monthly ENT-style number for T_SAL_DELIVERLINE. Each method opens its own SqlConnection
 * from ConfigHelper, runs its SQL through Dapper or SqlHelper, and passes any exception back to
 * the caller. The add, modify and delete paths first check the stored row (duplicate number,
 * existence, status) and then write one OperationLogModel through
 * CommonDALHelper.WriteOperateLog_D on the same connection. Modify and delete commit their
 * transaction before writing that log entry, so if the log write throws, the change stays
 * committed and the caller still gets the exception.
 */
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Dapper;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace MIROVIA.Services.LY.DAL
{
    public partial class DeliveryOrderDALHelper
    {
        /// <summary>
        /// One log4net logger for the class, named after the declaring type; the add, modify and
        /// delete paths write their success or failure messages through it.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 新增派送单单信息
        /// </summary>
        /// <param name="DeliveryOrderModel">派送单</param>
        /// <returns>添加是否成功</returns>
        public static bool AddDeliveryOrder(DeliveryOrderModel DeliveryOrderModel, UserSession userSession)
        {
            bool result = false;
            try
            {
                // The number must be unique. The check is made with both the number and the Id,
                // and a repeat raises an exception naming the number before anything is written.
                if (CommonDALHelper.JudgeDeliveryRepeat(DeliveryOrderModel.Number, DeliveryOrderModel.Id))//单号不能重复
                    throw new Exception(string.Format("单号:{0}重复，请核查！", DeliveryOrderModel.Number));

                // An order saved with a null, empty or whitespace-only status starts as
                // DeliveryStatus.Uninstalled.
                if (string.IsNullOrWhiteSpace(DeliveryOrderModel.Status))
                    DeliveryOrderModel.Status =  DeliveryStatus.Uninstalled;

                using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = "";
                    // GetSearchFormate turns the model into the column and value clauses of the
                    // insert; a null result means there is nothing to insert, and the method
                    // stops.
                    SearchFormateModel formateModel = CommonFunctionHelper.GetSearchFormate(DeliveryOrderModel);
                    if (formateModel == null)
                        throw new Exception("插入内容不能为空！");
                    // Only the clause text is spliced into the SQL. Dapper supplies the values
                    // from the model's properties by name when the statement runs.
                    strSql = string.Format(@"insert T_SAL_Deliver {0}
                                                                values {1};",
                                                                formateModel.InsertField,
                                                                formateModel.InsertValue);
                    // Execute returns the number of affected rows, so one inserted row gives cnt 1
                    // and result true.
                    int cnt = cn.Execute(strSql,DeliveryOrderModel);
                    result = cnt > 0;

                    List<OperationLogModel> operationLogModelList = new List<OperationLogModel>();
                    // The log entry is written after the insert on the same connection. No
                    // transaction joins the insert and the log write.
                    operationLogModelList.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = cnt,
                        TableName = DBTableName.Deliver,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "添加派送订单",
                        Contents = string.Format("派送订单{0}添加成功", DeliveryOrderModel.Number),
                        JsonData = "",
                        Remarks = ""
                    });

                    logger.Info("派送订单添加成功，参数：" + JsonConvert.SerializeObject(DeliveryOrderModel));
                    CommonDALHelper.WriteOperateLog_D(operationLogModelList, cn);
                }
            }
            catch (Exception ex)
            {
                // Every failure goes back to the caller, including the duplicate and empty-content
                // checks above. The method returns result only when nothing was thrown.
                throw ex;
            }

            return result;
        }  

		/// <summary>
        /// 修改派送单单信息
        /// </summary>
        /// <param name="DeliveryOrderModel">派送单</param>
        /// <returns>修改是否成功</returns>
        public static bool ModifyDeliveryOrder(DeliveryOrderModel DeliveryOrderModel, UserSession userSession)
        {
            bool result = false;
            // tran stays null until the connection is opened further down. The duplicate,
            // existence and concurrency reads before that run outside any transaction.
            IDbTransaction tran=null;

            try
            {
                // The modifier is always set to the session user, whatever the incoming model
                // held.
                DeliveryOrderModel.ModifierId = userSession.UserId;

                // The client's ModifyDate is kept as the version it loaded, for the concurrency
                // check below. It is then replaced with server time, so the update carries a new
                // stamp.
                string oldModifyDate = DeliveryOrderModel.ModifyDate;
                DeliveryOrderModel.ModifyDate = DateTime.Now.ToString();//后台给值

                // The clauses are built after ModifierId and ModifyDate are set, so they see the
                // new values. A blank PKField is refused here because the update's WHERE clause is
                // taken from it.
                SearchFormateModel formateModel = CommonFunctionHelper.GetSearchFormate(DeliveryOrderModel);
                if (formateModel == null)
                    throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(formateModel.PKField))
                    throw new Exception("更新时不能没有主键！");

                using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //重复性判断
                    List<DeliveryOrderModel> list = cn.Query<DeliveryOrderModel>(@"select FId as Id,FNUMBER AS Number
                                                                        ,FSTATUS Status,Convert(nvarchar, FMODIFYDATE,20) as ModifyDate from T_SAL_Deliver where FNUMBER=@Number and FContainerNo=isnull(@ContainerNo,(select FContainerNo from T_SAL_Deliver where FID=@Id)) "
                    , (new
                    {
                        Number = DeliveryOrderModel.Number,
                        ContainerNo = DeliveryOrderModel.ContainerNo,
                        Id = DeliveryOrderModel.Id
                    })).ToList();
                    // Rows that share both number and container number count as duplicates; with
                    // no container number given, the order's stored one is used. Two or more
                    // matches, or one match with a different Id, mean another order already holds
                    // this number.
                    if (list != null && list.Count > 1 || (list.Count == 1 && list[0].Id != DeliveryOrderModel.Id))
                    {
                        throw new Exception(string.Format("单号:{0}重复，请核查！", DeliveryOrderModel.Number));
                    }
                    //防止修改已删除数据
                    List<DeliveryOrderModel> DeliveryOrderModelList = cn.Query<DeliveryOrderModel>(@"select FId as Id,FNUMBER AS Number
                                                                        ,FSTATUS Status,Convert(nvarchar, FMODIFYDATE,20) as ModifyDate from T_SAL_Deliver where FID=@Id "
                    , (new
                    {
                        Id = DeliveryOrderModel.Id
                    })).ToList();
                    // The stored row is read by FID. If no row is found, the method aborts with
                    // "order does not exist".
                    if (DeliveryOrderModelList != null && DeliveryOrderModelList.Count > 0)
                    {

                        // An order whose stored status is Delivery or SignFor cannot be changed.
                        // Any other status goes on to the concurrency check.
                        if (DeliveryOrderModelList[0].Status == DeliveryStatus.Delivery || DeliveryOrderModelList[0].Status == DeliveryStatus.SignFor)
                        {
                            //在派送中，已签收不可修改
                            throw new Exception("订单在派送中或已签收!不可修改");
                        }
                        else if (oldModifyDate!=null&& oldModifyDate != DeliveryOrderModelList[0].ModifyDate)
                        {
                            throw new Exception("当前数据已经被其他用户修改，请重新打开页面再修改保存!");
                        }
                    }
                    else
                    {
                        throw new Exception("订单不存在!");
                    }
                     
                    
                    //预缓存 对象
                    DeliveryOrderModel DeliveryOrderModelYC  = cn.Query<DeliveryOrderModel>(@"select FShipToState ShipToState,FShipToPostCode ShipToPostCode,FShipToADDR ShipToADDR
                                   from T_SAL_Deliver where FID=@Id "
                   , (new
                   {
                       Id = DeliveryOrderModel.Id
                   })).FirstOrDefault();


                    // The state, postcode and address read just above are the values before the
                    // update, and they feed the change notes below. Dapper opens a closed
                    // connection for each query and closes it again, so the connection is opened
                    // explicitly here before BeginTransaction.
                    if(cn.State == ConnectionState.Closed) cn.Open();
                    tran = cn.BeginTransaction();//开启一个端口事务


                    
                    // The SET list and key condition come from formateModel. Dapper binds the
                    // values from the model inside the transaction.
                    string strSql = string.Format(@"Update T_SAL_Deliver set {0}
                                                                where  {1};",
                                                    formateModel.UpdateField,
                                                    formateModel.PKField);
                    // The affected row count is not checked, because existence was already
                    // confirmed above.
                    cn.Execute(strSql, DeliveryOrderModel, tran);

                    /**增加功能注释修改字符串并判断修改哪一项**/

                    if (userSession.LoginCompany == "ENT")
                    {
                        // This block runs only for LoginCompany "ENT". Each changed field among
                        // state, postcode and address adds one line holding the old value and the
                        // current server time.
                        string UpdateRemarks = "";
                        // The comparison is plain string inequality, so null and empty count as
                        // different: an old null with a new "" still adds a line, showing the old
                        // value as "blank".
                        if(DeliveryOrderModelYC.ShipToState != DeliveryOrderModel.ShipToState)
                        {
                            if (String.IsNullOrEmpty(DeliveryOrderModelYC.ShipToState)) {
                                DeliveryOrderModelYC.ShipToState = "blank";
                            }
                            // For example, changing the state from "CA" to "NY" appends "last area
                            // :CA   update time:" plus the current time and a CRLF.
                            UpdateRemarks += $"last area :{DeliveryOrderModelYC.ShipToState}   update time:{DateTime.Now}\r\n";
                        }

                        if (DeliveryOrderModelYC.ShipToPostCode != DeliveryOrderModel.ShipToPostCode)
                        {
                            if (String.IsNullOrEmpty(DeliveryOrderModelYC.ShipToPostCode))
                            {
                                DeliveryOrderModelYC.ShipToPostCode = "blank";
                            }

                            UpdateRemarks += $"last postCode :{DeliveryOrderModelYC.ShipToPostCode}   update time:{DateTime.Now}\r\n";
                        }

                        if (DeliveryOrderModelYC.ShipToADDR != DeliveryOrderModel.ShipToADDR)
                        {
                            if (String.IsNullOrEmpty(DeliveryOrderModelYC.ShipToADDR))
                            {
                                DeliveryOrderModelYC.ShipToADDR = "blank";
                            }

                            UpdateRemarks += $"last Address :{DeliveryOrderModelYC.ShipToADDR}   update time:{DateTime.Now}\r\n";
                        }


                        // The notes are appended to FUpdateRemarks rather than replacing it.
                        // ISNULL stops a null column from turning the whole concatenation into
                        // null. With no changed field, an empty string is appended and a null
                        // column becomes ''.
                        string sqlUpdateRemarks = @"UPDATE T_SAL_Deliver 
                     SET FUpdateRemarks = ISNULL(FUpdateRemarks, '') + @UpdateRemarks 
                     WHERE FID = @Id";

                        // This runs in the same transaction as the main update, so both statements
                        // commit or are dropped together.
                        cn.Execute(sqlUpdateRemarks, new
                        {
                            UpdateRemarks,
                            Id = DeliveryOrderModel.Id
                        }, tran);
                    }



                    /**增加功能结束**/

                    tran.Commit();


                    // The log entry is built only after Commit, using the number read from the
                    // stored row rather than the submitted one.
                    List<OperationLogModel> operationLogModelList = new List<OperationLogModel>();
                    operationLogModelList.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = DeliveryOrderModel.Id,
                        TableName = DBTableName.Deliver,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "修改派送订单",
                        Contents = string.Format("派送订单{0}修改成功", DeliveryOrderModelList[0].Number),
                        JsonData = "",
                        Remarks = ""
                    });

                    // The log records both the submitted model and the rows read before the
                    // update, so the old status and stamp can be compared later.
                    logger.Info("派送订单修改成功，参数：" + JsonConvert.SerializeObject(DeliveryOrderModel) + ",查询得到信息：" + JsonConvert.SerializeObject(DeliveryOrderModelList));
                    CommonDALHelper.WriteOperateLog_D(operationLogModelList, cn);

                    result = true;
                }
            }
            catch (Exception ex)
            {
                // The failure log holds the message, the submitted model and the session, and then
                // the exception is rethrown. A transaction that was begun but not committed ends
                // when the connection is disposed.
                logger.Info("修改订单失败，错误信息："+ex.Message+"，参数："+ StringUtils.JsonToString(DeliveryOrderModel)+"，操作人："+StringUtils.JsonToString(userSession));
                throw ex;
            }

            return result;
        }


        /// <summary>
        /// 删除派送单单信息
        /// </summary>
        /// <param name="DeliveryOrderModel">派送单</param>
        /// <returns>删除是否成功</returns>
        public static bool DeleteDeliveryOrder(DeliveryOrderModel DeliveryOrderModel, UserSession userSession)
        {
            bool result = false;
            IDbTransaction tran=null;
            try
            {
                // The Id must be present and at least 1. A null model, a null Id or an Id of 0 all
                // raise the empty-content error before any connection is made.
                if (DeliveryOrderModel == null || !DeliveryOrderModel.Id.HasValue || DeliveryOrderModel.Id < 1)
                    throw new Exception("删除内容不能为空！");

                using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // Here the transaction starts before the status read, so the read and the
                    // delete run in the same transaction.
                    if (cn.State == ConnectionState.Closed) cn.Open();
                    tran = cn.BeginTransaction();//开启一个端口事务

                    //防止删除修改已修改数据
                    List<DeliveryOrderModel> DeliveryOrderModelList = cn.Query<DeliveryOrderModel>(@"select FId as Id,FNUMBER AS Number
                                                                        ,FSTATUS Status,Convert(nvarchar, FMODIFYDATE,20) as ModifyDate from T_SAL_Deliver where FID=@Id "
                    , (new
                    {
                        Id = DeliveryOrderModel.Id,
                        Status = ContainerStatus.Finish
                    }), tran).ToList();
                    // Only the first row, matched exactly by FID, is checked. Delivery and SignFor
                    // block deletion, while any other status, including an empty one, allows it.
                    if (DeliveryOrderModelList != null && DeliveryOrderModelList.Count > 0)
                    {

                        if (DeliveryOrderModelList[0].Status == DeliveryStatus.Delivery || DeliveryOrderModelList[0].Status == DeliveryStatus.SignFor)
                        {
                            //在派送中，已签收不可删除
                            throw new Exception("订单在派送中或已签收!不可删除");
                        }
                     
                    }
                    else
                    {
                        throw new Exception("订单不存在!");
                    }


                    // The row is deleted by key inside the transaction opened above.
                    string strSql = string.Format(@"delete T_SAL_Deliver  where FID = @Id;");
                    int cnt = cn.Execute(strSql, new { Id = DeliveryOrderModel.Id }, tran);

                    // The delete is committed before the log entry is written. The log's order
                    // number comes from the row read before deletion, because the row no longer
                    // exists.
                    tran.Commit();


                    List<OperationLogModel> operationLogModelList = new List<OperationLogModel>();
                    operationLogModelList.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = DeliveryOrderModel.Id,
                        TableName = DBTableName.Deliver,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "删除派送订单",
                        Contents = string.Format("派送订单{0}删除成功", DeliveryOrderModelList[0].Number),
                        JsonData = "",
                        Remarks = ""
                    });

                    logger.Info("派送订单删除成功，参数：" + JsonConvert.SerializeObject(DeliveryOrderModel) + ",查询得到信息：" + JsonConvert.SerializeObject(DeliveryOrderModelList));
                    CommonDALHelper.WriteOperateLog_D(operationLogModelList, cn);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// 查询派送单单信息（单号，柜号，标签，运单号）
        /// </summary>
        /// <param name="DeliveryOrderModel">派送单</param>
        /// 库房操作
        /// <returns>查询是否成功</returns>
        public static List<V_DeliveryOrderModel> QueryDeliveryWayBillOrder(DeliveryOrderModel DeliveryOrderModel,UserSession userSession=null)
        {
            // Builds a WHERE clause from the optional filters and returns waybill rows joined to
            // delivery rows by number, newest waybill first. With every filter empty, the
            // condition stays "1=1" and all rows are returned.
            List<V_DeliveryOrderModel> list = new List<V_DeliveryOrderModel>();

            try
            {
                // The model is the parameter template, and Keywords and ContainerNo are rewritten
                // on the model afterwards yet bound as @Keywords and @ContainerNo. The query
                // therefore relies on Dapper reading the template's values when the query runs.
                DynamicParameters parameters = new DynamicParameters(DeliveryOrderModel);
                string whereCondition = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(DeliveryOrderModel.Status))
                {
                    // Status may hold several values joined by "','". For example, "A','B" becomes
                    // ["A","B"] and binds as an IN list.
                    parameters.Add("StatusList", DeliveryOrderModel.Status.Split(new[] { "','" }, StringSplitOptions.None));
                    whereCondition += " and a.FStatus in @StatusList ";
                }

                string queryNumber = "";
                if (!string.IsNullOrWhiteSpace(DeliveryOrderModel.Number))
                {
                    queryNumber = DeliveryOrderModel.Number;
                    // Number is cleared on the model so the multi-line text is not also bound as
                    // the template's Number; the search uses @NumberList instead.
                    DeliveryOrderModel.Number = null;//换行数据搜索使用
                }

                if (!string.IsNullOrWhiteSpace(queryNumber))
                {
                    // One number per line matches many orders at once. A trailing "\r" from CRLF
                    // line endings is removed from each value.
                    parameters.Add("NumberList", queryNumber.Split('\n').Select(n => n.TrimEnd('\r')).ToArray());
                    // For example, "W1\r\nW2" becomes ["W1","W2"]. An empty line in the middle
                    // becomes an empty value in the list.
                    whereCondition += " and a.FNUMBER in @NumberList ";
                }

                if (!string.IsNullOrWhiteSpace(DeliveryOrderModel.Keywords))
                {
                    // Keywords becomes a contains pattern, so "  abc " turns into "%abc%", matched
                    // against the waybill number or its marks.
                    DeliveryOrderModel.Keywords = string.Format("%{0}%", DeliveryOrderModel.Keywords.Trim());
                    whereCondition += " and (a.FNUMBER like @Keywords or a.FMARKS like @Keywords) ";
                }

              
                if (!string.IsNullOrWhiteSpace(DeliveryOrderModel.ContainerNo))
                {
                    // This filter is on the joined delivery row (b). Once it is set, waybills
                    // without a delivery row drop out, because their FContainerNo is null.
                    DeliveryOrderModel.ContainerNo = string.Format("%{0}%", DeliveryOrderModel.ContainerNo.Trim());
                    whereCondition += " and (b.FContainerNo like @ContainerNo) ";
                }
                if (!string.IsNullOrWhiteSpace(DeliveryOrderModel.ExpressNo))
                {
                    var ExpressNo= DeliveryOrderModel.ExpressNo.Trim();
                    // An express number matches either the waybill's own FDELIVERYEXPRESSNO or any
                    // express record linked through T_SAL_WAYBILL_E. The subquery is tied to the
                    // outer row by a.FID and shares the @ExpressNoLike pattern.
                    parameters.Add("ExpressNoLike", string.Format("%{0}%", ExpressNo));
                    string strsql = string.Format("select  waybill.FID  from T_SAL_DELIVERYEXPRESS de " +
                        "                                         left join T_SAL_WAYBILL_E dee on de.FID=dee.FEXPRESSID" +
                        "                                         left join T_SAL_WAYBILL  waybill on dee.FWAYBILLID=waybill.FID" +
                        "                                         where {0} = {1} and de.FEXPRESSNO like @ExpressNoLike", "waybill.FID", "a.FID");
                    whereCondition += string.Format(" and (a.FDELIVERYEXPRESSNO  like @ExpressNoLike or  a.FID in ({0}) ) ", strsql);
                }

                using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The left join on number keeps waybills that have no delivery row. Their
                    // delivery dates come back null, UrgentLevel defaults to 99, and Marks falls
                    // back to the waybill's own.
                    string strSql = string.Format(@"select a.FID Id, a.FNUMBER Number, a.FDELIVERYEXPRESSNO ExpressNo 
                                                  ,b.FContainerNo ContainerNo,isnull(b.FMARKS, a.FMARKS) Marks,a.FQTY QTY,a.FVOLUME Volume,a.FWEIGHT Weight,isnull(b.FUrgentLevel,99) UrgentLevel
                                                  ,a.FREMARKS Remarks,Convert(nvarchar,b.FUnloadingDate,20) UnloadingDate
                                                  ,Convert(nvarchar,b.FSignForDATE,20) SignForDate,Convert(nvarchar,b.FTRANSFERDELIVERYDATE,20) TransferDeliveryDate
                                                  from T_SAL_WAYBILL a
                                                  left join T_SAL_DELIVER b on b.FNUMBER=a.FNUMBER
						 			
                                                  where  {0} order by  a.FId desc ;",
                                                whereCondition);
                    list = cn.Query<V_DeliveryOrderModel>(strSql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return list;
        }

        /// <summary>
        /// Returns the next number in the form ENT{Mon}-{yy}-{seq}, based on the highest number
        /// among T_SAL_DELIVERLINE rows created in the current month, counted in China time.
        /// </summary>
        public static string GetENTTotalNumber()
        {
            try
            {
                string total = "";

                DateTime utcTime = DateTime.UtcNow;
                // The month boundary follows China Standard Time rather than server local time.
                // Windows names the zone "China Standard Time"; Mono on Linux knows only the tz
                // database name "Asia/Shanghai".
                TimeZoneInfo timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(Environment.OSVersion.Platform == PlatformID.Win32NT ? "China Standard Time" : "Asia/Shanghai"); ;
                DateTime beijingTime = TimeZoneInfo.ConvertTimeFromUtc(utcTime, timeZoneInfo);

                int month = beijingTime.Month;
                int year = beijingTime.Year;
                // startmonth is the first day of the current month and endmonth the first day of
                // the next. AddMonths(1) rolls December over into January of the following year.
                string startmonth= beijingTime.AddMonths(0).ToString("yyyy-MM")+"-01";
                string endmonth = beijingTime.AddMonths(1).ToString("yyyy-MM") + "-01";



                //1.从数据库中查询出这个月最大的ENT总单号，流水号加一，最后操作个符串格式返回。
                string sql = $"SELECT top 1 FNUMBER from T_SAL_DELIVERLINE where FNUMBER like 'ENT___-__-%' and FCREATEDATE > '{DateTime.Parse(startmonth).ToString("yyyy-MM-dd")}' and FCREATEDATE<'{DateTime.Parse(endmonth).ToString("yyyy-MM-dd")}' order by len(FNUMBER) desc,FNUMBER desc";
                // The number follows the highest one this month's lines hold, so deleting a line
                // does not issue a held number again. It is not a reservation: two calls before a
                // new line is saved return the same number.
                var dt = MIROVIA.Services.LY.DAL.ToolClass.SqlHelper.Query(sql);

                // The sequence is the last number's tail plus one, padded to three digits. For
                // example, "ENTJan-24-041" gives "042"; from 999 on it grows to four digits.
                string last = dt.Tables[0].Rows.Count > 0 ? dt.Tables[0].Rows[0][0].ToString() : "";
                // Taking the top row works because the query sorts by length first, so "...-1000"
                // ranks above "...-999", which a plain text sort would not do. With no row this
                // month, last is empty, and the sequence depends on what Transformation.ToInt
                // returns for an empty string.
                string count= (Transformation.ToInt(last.Substring(last.LastIndexOf('-') + 1)) + 1).ToString("D3");

                string enDmonth = "";

                // The month abbreviation is a fixed English name, independent of server culture,
                // and uses the China-time month, the same as the query range.
                switch (month)
                {
                    case 1: enDmonth = "Jan"; break;
                    case 2: enDmonth = "Feb"; break;
                    case 3: enDmonth = "Mar"; break;
                    case 4: enDmonth = "Apr"; break;
                    case 5: enDmonth = "May"; break;
                    case 6: enDmonth = "Jun"; break;
                    case 7: enDmonth = "Jul"; break;
                    case 8: enDmonth = "Aug"; break;
                    case 9: enDmonth = "Sep"; break;
                    case 10: enDmonth = "Oct"; break;
                    case 11: enDmonth = "Nov"; break;
                    case 12: enDmonth = "Dec"; break;
                    default: enDmonth = ""; break;
                }

                // The last two digits of the four-digit year.
                string systemTime=year.ToString().Substring(year.ToString().Length - 2);
                // Joins the prefix, month name, two-digit year and the zero-padded sequence,
                // separated by dashes.
                total =$"ENT{enDmonth}-{systemTime}-{count}";

                return total;
            }
            catch (Exception ex)
            {
                // Query or time-zone lookup failures go back to the caller. No number is returned
                // in that case.
                throw ex;
            }
        }
    }
}
