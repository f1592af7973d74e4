/*
 * Forecasts a batch of express numbers for one customer, and flags express records for rejection,
 * using Dapper over one SqlConnection and transaction per call. BatchAddGroupExpress handles the
 * numbers in order. It normalizes each one (trim, upper-case, and possibly renaming a JD mother
 * number through UpdateExpressNO) and refuses numbers already taken. It then inserts a new record,
 * or updates an unclaimed one, together with its product lines and a derived goods description.
 * Everything commits together; then EMS logins get sub-packages created and the current status of
 * each number is read back. RejectExpress validates a set of record ids and flags them for
 * rejection in one transaction.
 */
using Dapper;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// 批量预报快递
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="batchExpressModel"></param>
        /// <returns>快递预报后最新集合</returns>
        public static List<ExpressModel> BatchAddGroupExpress(UserSession userSession, BatchExpressModel batchExpressModel)
        {
            // Stays empty and is only replaced by the status query after commit; any exception is
            // rethrown instead, so callers never receive a partial list.
            List<ExpressModel> expressCollection = new List<ExpressModel>();
            IDbTransaction trans = null;
            try
            {
                // Every number shares the same customer, group and goods fields from the batch;
                // CustomerId must be present because the ownership check and the final status
                // query compare against it.
                if (batchExpressModel == null || batchExpressModel.ExpressCollection == null || batchExpressModel.ExpressCollection.Count == 0 || batchExpressModel.CustomerId == null)
                {
                    throw new Exception("传入参数不对，快递信息和客户信息不能够为空！");
                }
                // Disposing the connection without a Commit rolls back the open transaction, so a
                // throw for any number undoes the renames, inserts, updates and product lines
                // already written for earlier numbers in the batch.
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (connection.State == ConnectionState.Closed) connection.Open();
                    trans = connection.BeginTransaction();
                    string sql = string.Empty;
                    foreach (string Num in batchExpressModel.ExpressCollection)
                    {
                        // Blank entries are skipped silently, but they stay in ExpressCollection
                        // and are still passed to the final status query.
                        if (Num.Trim() == "")
                        {
                            continue;
                        }

                        // New records always start in Waitstock status; existing records keep
                        // their status because the update below does not set FSTATUS.
                        string status = ExpressStatus.Waitstock;

                        //检查快递是否允许预报
                        sql = string.Format(@"select FID as Id,FCUSTOMERID as CustomerId from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO and (FSTATUS in ('已下单','已拣货') 
                                            or (isnull(FCUSTOMERID,0)>0 and FCUSTOMERID<>@CustomerId) or (isnull(FGRoupID,0)>0)) ;");
                        // The number argument is evaluated first, so the JD rename inside
                        // UpdateExpressNO runs on this transaction before the check. The query
                        // then looks for the normalized number in a blocking state: already
                        // ordered or picked, owned by a different customer, or already in a group.
                        // Any hit stops the whole batch.
                        ExpressModel existingExpress = connection.QueryFirstOrDefault<ExpressModel>(sql, new { ExpressNO = ExpressDALHelper.UpdateExpressNO(Num, userSession, connection, trans), CustomerId = batchExpressModel.CustomerId }, trans);
                        if (existingExpress != null)
                        {
                            // The message shows the normalized number, and the exception rolls
                            // back everything done so far for the batch.
                            throw new Exception(string.Format("快递单号{0}已预报。", Num.Trim().ToUpper()));
                        }

                        string customerNO = "";
                        // CustomerId is already known to be non-null from the guard at the top, so
                        // only the positive test matters here; a zero id leaves customerNO empty
                        // and userSession.Company unchanged.
                        if (batchExpressModel.CustomerId != null && batchExpressModel.CustomerId > 0)
                        {
                            CustomerModel customerModel = connection.QueryFirstOrDefault<CustomerModel>(@"select FCompany as Company,FNUMBER as Number from T_BD_Customer where FId=@Id", new { Id = batchExpressModel.CustomerId }, trans);
                            // Overwrites the caller's session company with the customer's company;
                            // that value is then written as FCOMPANYID on insert or update. The
                            // lookup repeats for every number even though the customer does not
                            // change.
                            userSession.Company = Convert.ToInt32(customerModel.Company);
                            customerNO = customerModel.Number;
                        }
                        sql = string.Format(@"select FID as Id,FCUSTOMERID as CustomerId from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO;");
                        // Uses the same normalized form that UpdateExpressNO returns, so this
                        // finds the row the check above already vetted, including a JD mother
                        // record renamed a moment earlier.
                        ExpressModel model = connection.QueryFirstOrDefault<ExpressModel>(sql, new { ExpressNO = Num.Trim().ToUpper() }, trans);

                        // Truncates the shared model's GoodsName to 200 characters. Later steps
                        // overwrite batchExpressModel.GoodsName with a derived description, so the
                        // next number may see that description rather than the caller's input.
                        if (!string.IsNullOrWhiteSpace(batchExpressModel.GoodsName) && batchExpressModel.GoodsName.Length > 200)
                        {
                            batchExpressModel.GoodsName = batchExpressModel.GoodsName.Substring(0, 200);
                        }

                        // No record exists yet, so one is inserted; otherwise the else branch
                        // updates the existing record.
                        if (model == null)
                        {

                            sql = string.Format(@"insert T_SAL_DELIVERYEXPRESS(FCUSTOMERID,FEXPRESSNO,FSTATUS,FCREATERID,FEXPRESSTYPE,
                                                                                        FISFORECAST,FEXPRESSCOMPANY,FISOPEN,FREMARKS,FCOMPANYID,FMARKS,FPCS,FGOODSNAME,FGOODSVALUE,FGOODSNATUREID,FGROUPID)
                                                                                        values(@CustomerId,@ExpressNO,@Status,@CreaterId,@ExpressType,@IsForecast,@ExpressCompany,@IsOpen,@Remarks,
                                                                                        @CompanyId,@Marks,@PCS,@GoodsName,@GoodsValue,@GoodsNatureId,@GroupId );
                                                                                        SELECT SCOPE_IDENTITY();");
                            // SCOPE_IDENTITY yields the new FID, which ties the product lines, log
                            // and description update to this record. Null optional fields fall
                            // back to defaults: PCS 1, GoodsValue 0.00, GoodsNatureId 0, GroupId
                            // 0, and empty Remarks and GoodsName.
                            int ExpressId = connection.QueryFirstOrDefault<int>(sql, new
                            {
                                ExpressNO = ExpressDALHelper.UpdateExpressNO(Num, userSession, connection, trans),
                                Status = status,
                                CreaterId = userSession.UserId,
                                CustomerId = batchExpressModel.CustomerId,
                                ExpressType = "小件货",
                                Marks = customerNO,
                                IsForecast = 1,
                                GroupId = batchExpressModel.GroupId == null ? 0 : batchExpressModel.GroupId,
                                ExpressCompany = batchExpressModel.ExpressCompany,
                                IsOpen = batchExpressModel.IsOpen,
                                Remarks = batchExpressModel.Remarks == null ? "" : batchExpressModel.Remarks,
                                CompanyId = userSession.Company,
                                PCS = (batchExpressModel.PCS == null ? 1 : batchExpressModel.PCS),
                                GoodsName = (batchExpressModel.GoodsName == null ? "" : batchExpressModel.GoodsName),
                                GoodsValue = (batchExpressModel.GoodsValue == null ? 0.00m : batchExpressModel.GoodsValue),
                                GoodsNatureId = (batchExpressModel.GoodsNatureId == null ? 0 : batchExpressModel.GoodsNatureId)
                            }, trans);

                            // Product lines are optional; without them the record keeps the
                            // GoodsName passed in (or empty) and no description is derived.
                            if (batchExpressModel.ProductCollection != null && batchExpressModel.ProductCollection.Count > 0)
                            {
                                //详细录入
                                foreach (ExpressPModel item in batchExpressModel.ProductCollection)
                                {
                                    connection.Execute(@"insert T_SAL_DELIVERYEXPRESS_P (FEXPRESSID,FPRODUCTNAME,FUNITPRICE,FQTY) values (@ExpressId,@ProductName,@UnitPrice,@QTY);", new { ExpressId = ExpressId, ProductName = item.ProductName, UnitPrice = item.UnitPrice, QTY = item.QTY }, trans);
                                }
                                //生成物品明细=》更新运单的物品描述
                                //物品明细为空时物品描述就为空
                                batchExpressModel.GoodsName = "";
                                // pcs counts only lines with a non-blank name, and temstr collects
                                // a "name*qty," fragment for each of them.
                                int pcs = 0;
                                string temstr = "";
                                for (int temnum = 0; temnum < batchExpressModel.ProductCollection.Count; temnum++)
                                {
                                    if (!string.IsNullOrWhiteSpace(batchExpressModel.ProductCollection[temnum].ProductName))
                                    {
                                        pcs = pcs + 1;
                                        // Stops before the third named line, so at most two lines
                                        // appear: for lines A qty 2, B qty 1 and C qty 5, the text
                                        // becomes "A*2,B*1,".
                                        if (pcs == 3)
                                        {//一件货物直接展示2条。临采需求-核价和下单均按此规则
                                            break;
                                        }
                                        temstr = temstr + batchExpressModel.ProductCollection[temnum].ProductName + "*" + batchExpressModel.ProductCollection[temnum].QTY + ",";
                                        // Checked after appending, so the text can pass 50
                                        // characters by up to one fragment; a 60-character first
                                        // fragment ends the loop with that fragment kept whole.
                                        if (temstr.Length >= 50)
                                        {//限制不超过50个字
                                            break;
                                        }
                                    }
                                }
                                // Drops the trailing comma, so "A*2,B*1," becomes "A*2,B*1". If no
                                // line has a name, GoodsName stays empty and the description
                                // update is skipped, leaving the value inserted earlier.
                                if (!string.IsNullOrWhiteSpace(temstr))
                                {
                                    batchExpressModel.GoodsName = temstr.Substring(0, temstr.Length - 1);
                                }
                            }

                            //物操记录
                            CommonDALHelper.WriteOperateLog(new OperationLogModel
                            {
                                UserId = userSession.UserId,
                                BillId = ExpressId,
                                TableName = DBTableName.DeliveryExpress,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = OperationLogType.Batch,
                                Contents = string.Format("快递{0}预报", Num)
                            }, null, null);
                            //更新物品描述
                            if (!string.IsNullOrWhiteSpace(batchExpressModel.GoodsName))
                            {
                                // Runs after the insert because the description depends on the
                                // product lines, and writes to this record's FID in the same
                                // transaction. The log call before it receives null connection and
                                // transaction arguments, unlike the log calls in RejectExpress.
                                sql = @"update T_SAL_DELIVERYEXPRESS set FGOODSNAME=@GoodsName where FID=@Id;";
                                connection.Execute(sql, new { GoodsName = batchExpressModel.GoodsName, Id = ExpressId }, trans);
                            }
                        }
                        else
                        {
                            // Records owned by another customer were already rejected by the check
                            // at the top, so this branch updates records with no customer or with
                            // the same customer.
                            if (model.CustomerId == null || model.CustomerId == 0 || (model.CustomerId == batchExpressModel.CustomerId))
                            {
                                // Rewrites the customer, company, customer number and goods fields
                                // but not FSTATUS or FEXPRESSNO. Unlike the insert, Remarks and
                                // GroupId are written as given, possibly null, and GoodsNatureId
                                // is not touched.
                                sql = string.Format(@"update T_SAL_DELIVERYEXPRESS set FCUSTOMERID=@CustomerId,FCOMPANYID=@CompanyId,FMARKS = @Marks,FPCS=@PCS,FGOODSNAME=@GoodsName,FGOODSVALUE=@GoodsValue
                                 ,FISFORECAST=1,FEXPRESSCOMPANY=@ExpressCompany,FISOPEN=@IsOpen,FREMARKS=@Remarks,FGroupId=@GroupId where FID=@Id;");
                                connection.Execute(sql, new
                                {
                                    Id = model.Id,
                                    CustomerId = batchExpressModel.CustomerId,
                                    ExpressCompany = batchExpressModel.ExpressCompany,
                                    IsOpen = batchExpressModel.IsOpen,
                                    Remarks = batchExpressModel.Remarks,
                                    GroupId = batchExpressModel.GroupId,
                                    CompanyId = userSession.Company,
                                    Marks = customerNO,
                                    PCS = (batchExpressModel.PCS == null ? 1 : batchExpressModel.PCS),
                                    GoodsName = (batchExpressModel.GoodsName == null ? "" : batchExpressModel.GoodsName),
                                    GoodsValue = (batchExpressModel.GoodsValue == null ? 0.00m : batchExpressModel.GoodsValue)
                                }, trans);

                                // Old product lines are replaced only when new ones are supplied;
                                // a null or empty collection leaves the existing lines untouched
                                // and writes no log.
                                if (batchExpressModel.ProductCollection != null && batchExpressModel.ProductCollection.Count > 0)
                                {
                                    //编辑快递=>先删除明细 再新增
                                    connection.Execute("delete T_SAL_DELIVERYEXPRESS_P where FEXPRESSID=@Id;", new { Id = model.Id }, trans);

                                    // The new lines are inserted under the existing FID after the
                                    // old ones are deleted.
                                    foreach (ExpressPModel item in batchExpressModel.ProductCollection)
                                    {
                                        connection.Execute(@"insert T_SAL_DELIVERYEXPRESS_P (FEXPRESSID,FPRODUCTNAME,FUNITPRICE,FQTY) values (@ExpressId,@ProductName,@UnitPrice,@QTY);", new { ExpressId = model.Id, ProductName = item.ProductName, UnitPrice = item.UnitPrice, QTY = item.QTY }, trans);
                                    }
                                    //生成物品明细=》更新运单的物品描述
                                    //物品明细为空时物品描述就为空
                                    batchExpressModel.GoodsName = "";
                                    // Applies the same description rule as the insert branch: at
                                    // most two named lines, stop once the text reaches 50
                                    // characters, and drop the trailing comma.
                                    int pcs = 0;
                                    string temstr = "";
                                    for (int temnum = 0; temnum < batchExpressModel.ProductCollection.Count; temnum++)
                                    {
                                        if (!string.IsNullOrWhiteSpace(batchExpressModel.ProductCollection[temnum].ProductName))
                                        {
                                            pcs = pcs + 1;
                                            if (pcs == 3)
                                            {//一件货物直接展示2条。临采需求-核价和下单均按此规则
                                                break;
                                            }
                                            temstr = temstr + batchExpressModel.ProductCollection[temnum].ProductName + "*" + batchExpressModel.ProductCollection[temnum].QTY + ",";
                                            if (temstr.Length >= 50)
                                            {//限制不超过50个字
                                                break;
                                            }
                                        }
                                    }
                                    if (!string.IsNullOrWhiteSpace(temstr))
                                    {
                                        batchExpressModel.GoodsName = temstr.Substring(0, temstr.Length - 1);
                                    }
                                    //更新物品描述
                                    if (!string.IsNullOrWhiteSpace(batchExpressModel.GoodsName))
                                    {
                                        // The update above already wrote GoodsName, so this
                                        // overwrites it with the derived description. On this path
                                        // the log below is written only when product lines were
                                        // given.
                                        sql = @"update T_SAL_DELIVERYEXPRESS set FGOODSNAME=@GoodsName where FID=@Id;";
                                        connection.Execute(sql, new { GoodsName = batchExpressModel.GoodsName, Id = model.Id }, trans);
                                    }
                                    //物操记录
                                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                                    {
                                        UserId = userSession.UserId,
                                        BillId = model.Id,
                                        TableName = DBTableName.DeliveryExpress,
                                        OperateDate = DateTime.Now.ToString(),
                                        OperateType = OperationLogType.Batch,
                                        Contents = string.Format("快递{0}预报时修改", Num)
                                    }, null, null);
                                }
                            }
                        }
                    }
                    // Logs the full request, including a GoodsName that may have been replaced by
                    // a derived description.
                    logger.Info("快递批量预报成功！ " + Newtonsoft.Json.JsonConvert.SerializeObject(batchExpressModel));
                    // Commits before the EMS and status steps, so a failure in those steps is
                    // logged and rethrown without undoing the forecast.
                    trans.Commit();

                    // Runs only for EMS logins and iterates batchtExpressCollection, a different
                    // collection from ExpressCollection, giving every package the batch's product
                    // lines.
                    if (userSession.LoginCompany == "EMS")
                    {
                        //同步创建子母件
                        foreach (BatchForecastExpressModel item in batchExpressModel.batchtExpressCollection)
                        {
                            // Uses the public UpdateExpressNO overload, which may rename a JD
                            // mother number through SqlHelper, outside the committed transaction.
                            GouZoonDALHelper.CreateDeliveryPackage(new ExpressModel
                            {
                                ExpressNO = ExpressDALHelper.UpdateExpressNO(item.ExpressNO, userSession),
                                ProductCollection = batchExpressModel.ProductCollection
                            });
                        }
                    }
                    //返回快递状态
                    sql = string.Format(@"select t1.FEXPRESSNO as ExpressNO
                                                                ,(case when (select COUNT(e.FID) from T_SAL_WAYBILL_E e where e.FEXPRESSID=t1.FID)>0 then '已下单'
	                                                                when t1.FSTATUS='已拣货'then '已拣货'
	                                                                when t1.FCUSTOMERID<>@CustomerId then '已有客户预报' else '预报成功' end) as Status 
                                                                from T_SAL_DELIVERYEXPRESS  t1
                                                                where FEXPRESSNO in @ExpressNO;");

                    // Runs without a transaction after commit. Each row reads '已下单' if any waybill
                    // entry references it, else '已拣货' if it has been picked, else '已有客户预报' if
                    // another customer owns it, else '预报成功'. A null FCUSTOMERID makes the
                    // comparison unknown, so such rows read '预报成功'. Numbers are passed as given,
                    // not trimmed or upper-cased, and Dapper expands the list into the IN clause.
                    expressCollection = connection.Query<ExpressModel>(sql, new
                    {
                        CustomerId = batchExpressModel.CustomerId ?? 0,
                        ExpressNO = batchExpressModel.ExpressCollection
                    }, null, true, null).ToList();
                }
            }
            catch (Exception ex)
            {
                // Serializes both the exception and the request into the error log, then rethrows.
                logger.Error("快递批量预报失败！错误信息：" + JsonConvert.SerializeObject(ex) + ",提交数据： " + JsonConvert.SerializeObject(batchExpressModel));
                throw ex;
            }
            return expressCollection;
        }

        /// <summary>
        /// 批量预报时处理京东单号
        /// 如果传来的单号前两位是JD并且包含-1-1-，单号第一个-号之前的部分就是母单号，把母单号的单号更新为传来的单号
        /// </summary>
        /// <param name="ExpressNO"></param>
        /// <returns></returns>
        public static string UpdateExpressNO(string ExpressNO, UserSession userSession)
        {
            // Expects at least two characters after trimming; Substring(0, 2) throws on shorter
            // input.
            ExpressNO = ExpressNO.Trim().ToUpper();
            string loginCompany = "北辰,南湖";
            // The rename applies only to numbers that start with JD and contain "-1-1-", and only
            // when the login company is not found inside the comma-joined list. That is a
            // substring test, so any fragment of the list also counts as excluded.
            if (ExpressNO.Substring(0, 2) == "JD" && ExpressNO.LastIndexOf("-1-1-") > -1
                &&! loginCompany.Contains(userSession.LoginCompany)//排除上面的公司（它们的需要）
                )
            {
                // For "JD0001-1-1-", the text before the first hyphen, "JD0001", is taken as the
                // mother number, and a record stored under it is renamed to the full number.
                int index = ExpressNO.IndexOf("-");
                string newNo = ExpressNO.Substring(0, index);
                // Builds the SQL by concatenation with single quotes doubled, and runs it through
                // SqlHelper on its own, outside any caller's transaction; result is logged as
                // returned.
                string sql = "update T_SAL_DELIVERYEXPRESS set  FEXPRESSNO='" + ExpressNO.Replace("'", "''") + "' where FEXPRESSNO='" + newNo.Replace("'", "''") + "'";
                int result= SqlHelper.ExecuteSQL(sql, null);
                logger.Info($"执行了更新京东运单号的sql:{sql}结果：{result.ToString()}");
            }
            return ExpressNO;
        }

        /// <summary>
        /// Applies the same normalization and rename rule as the public overload, but parameterized
        /// and run on the caller's connection and transaction, so the rename rolls back with the
        /// batch. It returns the normalized number whether or not a row was renamed.
        /// </summary>
        private static string UpdateExpressNO(string ExpressNO, UserSession userSession, IDbConnection connection, IDbTransaction trans)
        {
            ExpressNO = ExpressNO.Trim().ToUpper();
            string loginCompany = "北辰,南湖";
            if (ExpressNO.Substring(0, 2) == "JD" && ExpressNO.LastIndexOf("-1-1-") > -1
                && !loginCompany.Contains(userSession.LoginCompany)//排除上面的公司（它们的需要）
                )
            {
                string newNo = ExpressNO.Substring(0, ExpressNO.IndexOf("-"));
                string sql = "update T_SAL_DELIVERYEXPRESS set  FEXPRESSNO=@ExpressNO where FEXPRESSNO=@OldNO";
                int result = connection.Execute(sql, new { ExpressNO = ExpressNO, OldNO = newNo }, trans);
                logger.Info($"执行了更新京东运单号的sql:{sql} {ExpressNO} {newNo}结果：{result.ToString()}");
            }
            return ExpressNO;
        }

        /// <summary>
        /// Here ExpressCollection holds record ids rather than express numbers: they are matched
        /// against FID and converted to long for the log. Returns true after commit; any failure is
        /// rethrown, so false is never returned.
        /// </summary>
        public static bool RejectExpress(UserSession userSession,BatchExpressModel batchExpressModel)
        {
            bool result = false;
            IDbTransaction trans = null;
            try
            {

                
                    // Only the id list is required; the customer and other batch fields are not
                    // used here.
                    if (batchExpressModel == null || batchExpressModel.ExpressCollection == null || batchExpressModel.ExpressCollection.Count == 0)
                        throw new Exception("传入的参数不允许为空！");

                    using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        if (conn.State == ConnectionState.Closed) conn.Open();

                        trans = conn.BeginTransaction();

                        //检查快递状态是否允许申请拒收
                        string sql = string.Format(@"select FID as Id,FEXPRESSNO as ExpressNO from T_SAL_DELIVERYEXPRESS where FID in @Ids and (FSTATUS<>@Status or FREJECTSTATUS=1);");
                        // Finds requested records that are not in Waitstock status or are already
                        // flagged for rejection; ids with no matching record are not reported.
                        var list = conn.Query<ExpressModel>(sql, new { Status =ExpressStatus.Waitstock, Ids = batchExpressModel.ExpressCollection }, trans, true, null).ToList();
                        // One bad record refuses the whole request, and the message names every
                        // offender, joined by semicolons.
                        if (list != null && list.Count > 0)
                        {
                            throw new Exception(string.Format("快递单号：{0} 的状态不对，请重新刷新数据后再提交！", string.Join(";", list.Select(i => i.ExpressNO))));
                        }

                        foreach (var item in batchExpressModel.ExpressCollection)
                        {
                            // The statement flags all requested ids at once and is issued on each
                            // pass. One log entry per id is written on the same connection and
                            // transaction, each carrying the whole request as JSON.
                            conn.Execute("Update T_SAL_DELIVERYEXPRESS set FREJECTSTATUS=1,FREJECTDATE=GETDATE() where FID in @Ids;", new { Ids = batchExpressModel.ExpressCollection }, trans);
                        
                        //物操记录
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                            {
                                UserId = userSession.UserId,
                            BillId = System.Convert.ToInt64(item),
                                TableName = DBTableName.DeliveryExpress,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = OperationLogType.RejectExpress,
                                Contents = "申请拒收快递",
                                JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(batchExpressModel)
                        },conn,trans);
                        };

                        // Commits the flags and logs together; an earlier throw leaves the
                        // transaction uncommitted, and disposing the connection rolls it back.
                        trans.Commit();
                        result = true;
                    }
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;

        }
    }
}
