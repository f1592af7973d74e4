/*
 * Runs warehouse-side waybill operations against SQL Server, using Dapper on explicit connections
 * and the static SqlHelper for plain statements. It can undo a split by moving child volume rows
 * back to the parent and deleting the child waybills. It can register an inbound waybill after
 * working out the customer from its marks, choose a warehouse id, and apply status or remark
 * updates picked by a status code. It can also mark a dropship order ready by its express number,
 * and create dropship orders one per express number. Multi-step writes run in one transaction on
 * one connection, and fee calculation through AddWaybillFee runs inside that transaction before
 * the commit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Net.Http.Headers;
using System.Data.SqlTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dapper;
using log4net;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 恢复拆单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static bool RestoreSplitWayBill(UserSession userSession, WayBillModel wayBillModel)
        {
            bool result = false;
            try
            {
                // A null model is rejected before anything else, and the outer catch passes the
                // exception on to the caller.
                if (wayBillModel == null)
                {
                    throw new Exception("未接收到参数");
                }

                // Both values are needed: the number builds the LIKE pattern that finds the
                // children, and the Id becomes FWAYBILLID of the restored volume rows.
                if (string.IsNullOrWhiteSpace(wayBillModel.Number) || wayBillModel.Id == null || wayBillModel.Id <= 0)
                {
                    throw new Exception("请传入需要恢复的运单号。");
                }

                logger.Info(DateTime.Now.ToString() + " 恢复拆单开始,接收的参数:" + StringUtils.JsonToString(wayBillModel));

                string sqlStr = "";//要执行的sql语句
                IDbTransaction dbTransaction = null;

                string WayBillNumber = wayBillModel.Number;
                // Children are found by number prefix. For parent "A100" the pattern is "A100-%",
                // which matches "A100-1" and "A100-2" but not the parent row itself.
                string splitPattern = WayBillNumber + "-%";

                long WayBillId = Convert.ToInt64(wayBillModel.Id);

                using (SqlConnection Connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // BeginTransaction requires an open connection, so the connection is opened
                    // first.
                    if (Connection.State == ConnectionState.Closed) Connection.Open();
                    dbTransaction = Connection.BeginTransaction();

                    #region 检查运单是否被拆单

                    string IsSplitSql = @"select Count(FID) SplitCount from  T_SAL_WAYBILL where FNUMBER like @SplitPattern ;";

                    // If the count is zero, nothing has been split, or the number given is itself
                    // a child ("A100-1" has no "A100-1-%" rows). The throw happens before any
                    // write, and the uncommitted transaction ends when the connection is disposed.
                    var SplitCount = Connection.QueryFirstOrDefault<long>(IsSplitSql, new { SplitPattern = splitPattern }, dbTransaction);
                    if (SplitCount <= 0)
                    {
                        throw new Exception(string.Format("请运单号{0}未拆过单或者不是拆单的主单，不可做恢复操作。", WayBillNumber));
                    }
                    #endregion
                    #region 体积明细处理

                    string WayBillVSql = @"select FWayBillId WayBillId,FID Id,FLength Length,FWidth Width,FHeight Height,FVolume Volume,FWeight Weight,FQTY QTY,FRemarks Remarks,FGoodsName GoodsName 
                                                    from T_SAL_WAYBILL_V where FREFERENCENUMBER like @SplitPattern";

                    // Volume rows are selected by FREFERENCENUMBER matching the child pattern, not
                    // by child waybill id.
                    var WayBillVList = Connection.Query<WayBillVolumeModel>(WayBillVSql, new { SplitPattern = splitPattern }, dbTransaction, true).ToList();
                    if (WayBillVList != null && WayBillVList.Count > 0)
                    {
                        // Each child volume row becomes a delete by its FID plus an insert that
                        // copies its dimensions under the parent id, with FREFERENCENUMBER bound
                        // to @Number (the parent number). Text fields have single quotes doubled
                        // because they are inlined into the SQL.
                        foreach (var item in WayBillVList)
                        {
                            /*删除子单体积明细*/
                            sqlStr = sqlStr + "delete T_SAL_WAYBILL_V where FID=" + item.Id + " and FWAYBILLID=" + item.WayBillId + " ; ";
                            /*插入主单单体积明细*/
                            sqlStr += "INSERT INTO [dbo].[T_SAL_WAYBILL_V]([FWAYBILLID],[FLENGTH],[FWIDTH],[FHEIGHT],[FVOLUME]" + "" +
                                ",[FWEIGHT],[FQTY],[FREMARKS],[FREFERENCENUMBER],[FGOODSNAME])VALUES(" + WayBillId + "," + item.Length + "," + item.Width + "," + item.Height + ""
                                + "," + item.Volume + "," + item.Weight + "," + item.QTY + ",N'" + (item.Remarks ?? "").Replace("'", "''") + "',@Number,'" + (item.GoodsName ?? "").Replace("'", "''") + "');";
                        }
                    }


                    #endregion

                    /*删除附属商品表*/
                    sqlStr = sqlStr + "delete from T_SAL_WAYBILL_E  where FWAYBILLID in(select FID from T_SAL_WAYBILL  where FNUMBER like @SplitPattern );";

                    //删除运单子单表数据
                    sqlStr = sqlStr + "delete from T_SAL_WAYBILL where FNUMBER like @SplitPattern ;";

                    //删除运单子单体积明细
                    sqlStr = sqlStr + "delete from T_SAL_WAYBILL_V where FREFERENCENUMBER like @SplitPattern ;";

                    //删除运单子单运费
                    sqlStr = sqlStr + "delete from T_SAL_WAYBILL_I where FWAYBILLNUMBER like @SplitPattern;";

                    // The whole batch runs as one command in the transaction, and its order
                    // matters. The restored rows carry the parent number, which does not match
                    // "A100-%", so the later bulk delete by FREFERENCENUMBER leaves them alone.
                    // The T_SAL_WAYBILL_E delete comes before the child waybill delete because its
                    // subquery needs the child FIDs.
                    Connection.Execute(sqlStr, new { SplitPattern = splitPattern, Number = wayBillModel.Number }, dbTransaction);
                    // The log is written after the commit, on the connection only. A logging
                    // failure therefore makes the method throw even though the restore is already
                    // saved.
                    dbTransaction.Commit();
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = wayBillModel.Id,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "运单恢复拆单",
                        Contents = string.Format("运单{0}恢复拆单成功", WayBillNumber),
                        JsonData = ""
                    }, Connection);

                }
                // Volume totals for the parent are recalculated after the connection is disposed,
                // outside the transaction. A failure here also throws after the restore has been
                // committed.
                UpdateWayBillVolume(WayBillId, userSession);
                // The method only returns true; every failure reaches the caller as an exception.
                result = true;
                return result;
            }
            catch (Exception ex)
            {
                // Rethrows every exception to the caller.
                throw ex;
            }
        }
        /// <summary>
        /// 入库
        /// </summary>
        /// <param name="wayBillModel">客户端传入数据</param>
        /// <returns>根据Company、shippingChannelID、寄件国家规则返回FChannelSupplierId,是否主单 Number,Status,CreateDate,ShippingMethod,FCreaterId,FTotalFreightTCNY</returns>
        public static WayBillModel WayBillWarehousing(UserSession userSession,
            WayBillModel wayBillModel)
        {
            IDbTransaction dbTransaction = null;

            //通过唛码获取客户
            if (!String.IsNullOrWhiteSpace(wayBillModel.Marks) && (userSession.LoginCompany == "威达" || userSession.LoginCompany == "Exteam"))
            {
                // Customer lookup by marks runs only when marks are present, the login company is
                // one of two specific values, and the saler or the customer is still missing.
                if (wayBillModel.SalerId == null || wayBillModel.SalerId < 1 ||
                    wayBillModel.CustomerId == null || wayBillModel.CustomerId < 1)
                {
                    var SHModel = new ShippingMarksModel();
                    // Loads the shipping-mark list using an empty filter model, then matches in
                    // memory in up to three tiers. First it tries an exact mark number, then a
                    // customer number, and then, for one company only, a mark number starting with
                    // the input. For example, "AB" matches mark "AB01" only in the third tier. In
                    // every tier the first match in list order wins.
                    var shippingMarkList = QueryShippingMarks(SHModel, null, false, true);
                    var findShippingMarksModel = shippingMarkList.Where(w => w.Number == wayBillModel.Marks).FirstOrDefault();
                    if (findShippingMarksModel != null)
                    {
                        wayBillModel.CustomerId = findShippingMarksModel.CustomerId;
                        wayBillModel.SalerId = findShippingMarksModel.SaleerId;
                        wayBillModel.CompanyId = findShippingMarksModel.CompanyId;
                    }
                    else
                    {//如果客户唛头没有找到使用客户代码查询对应的客户唛头
                        var findCustomerMarksModel = shippingMarkList.Where(w => w.CustomerNumber == wayBillModel.Marks).FirstOrDefault();
                        if (findCustomerMarksModel != null)
                        {
                            wayBillModel.CustomerId = findCustomerMarksModel.CustomerId;
                            wayBillModel.SalerId = findCustomerMarksModel.SaleerId;
                            wayBillModel.CompanyId = findCustomerMarksModel.CompanyId;
                        }
                        else
                        {
                            if (userSession.LoginCompany == "威达")
                            {//如果没有使用客户代码匹配客户的唛头
                                var findStartsWithMarksModel = shippingMarkList.Where(w => w.Number.StartsWith(wayBillModel.Marks)).FirstOrDefault();
                                if (findStartsWithMarksModel != null)
                                {
                                    wayBillModel.CustomerId = findStartsWithMarksModel.CustomerId;
                                    wayBillModel.SalerId = findStartsWithMarksModel.SaleerId;
                                    wayBillModel.CompanyId = findStartsWithMarksModel.CompanyId;
                                }
                            }
                        }
                    }
                }
            }
            //通过唛码获取客户
            if (userSession.LoginCompany == "威达" && wayBillModel.Marks != null && wayBillModel.Marks.Length >= 3 &&
                (wayBillModel.CustomerId == null || wayBillModel.CustomerId < 1))
            {
                // A second fallback for one company, used when no customer was found: if one of
                // three codes appears anywhere in the marks, the first three characters are looked
                // up as a customer number. "AFU123" gives "AFU", while "XAFU" gives "XAF".
                if (wayBillModel.Marks.IndexOf("AFU") > -1 || wayBillModel.Marks.IndexOf("WIN") > -1 || wayBillModel.Marks.IndexOf("ZQ0") > -1)
                {
                    var cusModel = CustomerDALHelper.QueryCustomerNumber(new CustomerModel() { Number = wayBillModel.Marks.Substring(0, 3) }, userSession).FirstOrDefault();
                    if (cusModel != null)
                    {
                        wayBillModel.CustomerId = cusModel.Id;
                    }
                }
            }

            try
            {
                using (SqlConnection Connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    #region 客户查询 
                    /*查询客户信息*/
                    string sqlStr = "";
                    // Last resort: the marks themselves are looked up as a customer number. The
                    // batch returns two tables, and only the first row of the customer table is
                    // used. Saler and company are overwritten only when the stored values are
                    // positive.
                    if (!String.IsNullOrWhiteSpace(wayBillModel.Marks) && (wayBillModel.CustomerId == null || wayBillModel.CustomerId < 1))
                    {
                        sqlStr = "select * from T_BD_CUSTOMER where FNUMBER in('" + wayBillModel.Marks.Replace("'", "''") + "')";

                        sqlStr += " select * from T_BD_SUPPORTINFO ";

                        DataSet dsCustomer = SqlHelper.Query(sqlStr);
                        DataTable dtCustomer = dsCustomer.Tables[0];
                        DataTable dtCustomerSuport = dsCustomer.Tables[1];
                        if (dtCustomer.Rows.Count > 0)
                        {
                            DataRow row = dtCustomer.Rows[0];
                            wayBillModel.CustomerId = row["FID"].ToLong();
                            if (row["FSALEERID"].ToLong() > 0)
                            {
                                wayBillModel.SalerId = row["FSALEERID"].ToLong();
                            }
                            if (row["FCOMPANY"].ToInt() > 0)
                            {
                                wayBillModel.CompanyId = row["FCOMPANY"].ToInt();
                            }
                        }
                    }

                    // If no step above set a company, the session's company is used.
                    if (wayBillModel.CompanyId == null || wayBillModel.CompanyId == 0)
                    {
                        wayBillModel.CompanyId = userSession.Company;
                    }

                    #endregion


                    /*插入运单数据*/
                    string sqlStr1 = "";
                    // The transaction starts only after customer resolution, so the lookups above
                    // are not part of it.
                    if (Connection.State == ConnectionState.Closed) Connection.Open();
                    dbTransaction = Connection.BeginTransaction();

                    sqlStr = "";

                    #region 根据客户增减配置初始化增减

                    // Every warehousing call forces shipping method 14, replacing any value sent
                    // by the client.
                    wayBillModel.ShippingMethodId = 14;


                    // A missing or non-positive stock becomes 1. Otherwise, for two login
                    // companies the id is checked through QueryStockId, which falls back to the
                    // first warehouse when it is unknown. Other companies keep the client's value.
                    if (wayBillModel.STOCKID == null || wayBillModel.STOCKID <= 0)
                        wayBillModel.STOCKID = 1;
                    else if (userSession.LoginCompany == "蓝翼" || userSession.LoginCompany == "正奇")
                    {
                        wayBillModel.STOCKID = QueryStockId(userSession, Convert.ToInt64(wayBillModel.STOCKID));
                    }

                    wayBillModel.CreaterId = userSession.UserId;
                    wayBillModel.OrderType = "传统运单";
                    wayBillModel.CustNumer = wayBillModel.Marks;

                    // New inbound waybills always start in the WaitSip status.
                    wayBillModel.Status = WayBillStatus.WaitSip;

                    #endregion

                    /*插入运单*/
                    SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(wayBillModel);
                    // The primary key comes from getWaybillId rather than an identity column. It
                    // is spliced in as FID by rewriting "(" in the generated field and value text.
                    long waybillId = getWaybillId();
                    searchFormateModel.InsertField = searchFormateModel.InsertField.Replace("(", "(FID,");
                    searchFormateModel.InsertValue = searchFormateModel.InsertValue.Replace("(", "(" + waybillId.ToString() + ",");
                    sqlStr = string.Format(@"insert T_SAL_WAYBILL {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);

                    // Execute returns a count of affected rows. That value is then replaced by the
                    // pre-allocated id, and Convert.ToInt32 throws OverflowException if the id
                    // exceeds int.MaxValue.
                    int waybillIdAsInt = Connection.Execute(sqlStr, wayBillModel, dbTransaction);
                    waybillIdAsInt = Convert.ToInt32(waybillId);


                    // The creation log is written inside the transaction, so it is discarded
                    // together with the insert if a later step fails.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = waybillIdAsInt,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.Create,
                        Contents = string.Format("pda入库{0}", waybillIdAsInt),
                        JsonData = JsonConvert.SerializeObject(wayBillModel)
                    }, Connection, dbTransaction);

                    // For a positive id this adds a statistics row and an initial tracking row
                    // with the "YDRK" support-info id. It then builds and runs the SQL from
                    // UpdateWaybillNumberSql.
                    if (waybillIdAsInt > 0)
                    {//更新入库时间
                        wayBillModel.Id = waybillIdAsInt;
                        InsertWayBillStatistics(waybillIdAsInt);
                        var supportInfoId = CommonCache.GetSupportInfoBySupportInfoNumber("YDRK").Id;
                        sqlStr1 = string.Format(@"insert T_SAL_WAYBILL_T (FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE)
                                                                values (@WayBillId,@TrackId,@CreaterID,getdate());SELECT SCOPE_IDENTITY();");

                        int InsertID = Connection.QueryFirstOrDefault<int>(sqlStr1, new { WayBillId = waybillIdAsInt, TrackId = supportInfoId, CreaterID = userSession.UserId }, dbTransaction);//插入一开始的追踪信息
                        sqlStr1 = UpdateWaybillNumberSql(waybillIdAsInt, userSession, Connection, dbTransaction);

                        Connection.Execute(sqlStr1, null, dbTransaction);

                    }

                    wayBillModel.Id = waybillIdAsInt;

                    /*更新平度运费*/
                    bool AddWaybillFeeResult = AddWaybillFee(wayBillModel, dbTransaction, Connection, null);
                    if (AddWaybillFeeResult == false)
                    {
                        throw new Exception("添加运单运费信息失败");
                    }
                    // Commit comes before the marks are saved.
                    dbTransaction.Commit();

                    //添加唛头
                    if (!string.IsNullOrWhiteSpace(wayBillModel.Marks))
                    {
                        // Saves the marks through AddMarks with IsSave "1" after the commit. A
                        // failure here throws although the waybill is already stored.
                        AddMarks(new ShippingMarksModel()
                        {
                            Number = wayBillModel.Marks,
                            IsSave = "1"
                        }, userSession);
                    }
                }

            }
            catch (Exception ex)
            {
                // Rethrows every exception to the caller.
                throw ex;
            }
            return wayBillModel;
        }
        /// <summary>
        /// Returns the requested warehouse id if it exists in T_BD_WAREHOUSE, otherwise the first
        /// id ordered by FSeq. With ids [5,3,9], StockId 3 gives 3, while StockId 7 or 0 gives 5.
        /// An empty table throws.
        /// </summary>
        public static long QueryStockId(UserSession userSession, long StockId = 0)
        {
            try
            {
                // The filter is the constant "1=1", so every warehouse row is a candidate.
                string term = " 1=1 ";

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sqlStr = string.Format(@"Select FID from T_BD_WAREHOUSE where {0} order by FSeq;", term);

                    // The query runs without a transaction on its own connection.
                    var stockIdList = conn.Query<long>(sqlStr, null, (IDbTransaction)null, true).ToList();

                    if (stockIdList != null && stockIdList.Count > 0)
                    {
                        if (StockId <= 0 || !stockIdList.Contains(StockId))
                        {
                            return stockIdList[0];
                        }
                        else if (stockIdList.Contains(StockId))
                        {
                            return StockId;
                        }
                        else
                        {
                            return stockIdList[0];
                        }
                    }
                    else
                    {
                        throw new Exception("请配置仓库信息");
                    }

                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 修改运单
        /// </summary>
        /// <returns></returns>
        public static int updateWayBillForRemarks(WayBillModel wayBillModel)
        {
            string sqlStr = "";

            if (wayBillModel.Status == "QXDD")
            {
                // Cancelling saves the current status in FLASTSTATUS. Rows already cancelled are
                // skipped so FLASTSTATUS is not overwritten with the cancelled status, which lets
                // FQX restore the earlier one.
                sqlStr = "update T_SAL_WAYBILL set FLASTSTATUS=FStatus, FStatus='已取消' where fid= " + wayBillModel.Id.ToString() + " and FStatus<>'已取消'";

            }
            else if (wayBillModel.Status == "FQX")
            {
                // Un-cancelling restores FLASTSTATUS, and only on rows that are currently
                // cancelled.
                sqlStr = "update T_SAL_WAYBILL set FStatus=FLASTSTATUS where fid= " + wayBillModel.Id.ToString() + " and FStatus='已取消'";
            }
            else if (wayBillModel.Status == "CH")
            {
                // Marking as shipped also stamps FDELIVERYDATE with the server time.
                sqlStr = "update T_SAL_WAYBILL set FStatus='已出货' , FDELIVERYDATE=getdate() where fid= " + wayBillModel.Id.ToString();
            }
            else if (wayBillModel.Status == "YRK")
            {
                sqlStr = "update T_SAL_WAYBILL set FStatus='已入库' where fid= " + wayBillModel.Id.ToString();
            }
            else if (wayBillModel.Status == "DCH")
            {
                sqlStr = "update T_SAL_WAYBILL set FStatus='待出货' where fid= " + wayBillModel.Id.ToString();
            }
            else if (wayBillModel.Status == "PLCH")//批量出货
            {
                // Batch shipping uses the comma-separated ids, which ToIdList turns into numbers
                // before they go into the IN list.
                sqlStr = "update T_SAL_WAYBILL set FStatus='已出货' , FDELIVERYDATE=getdate() where fid in(" + ToIdList(Convert.ToString(wayBillModel.ids)) + "); ";
            }
            else if (wayBillModel.Status == "XGQD")//修改渠道
            {
                // Changing the channel leaves the status alone and is refused by the WHERE clause
                // once a waybill is waiting for shipment or already shipped.
                sqlStr = "update T_SAL_WAYBILL set FSHIPPINGCHANNELID='" + wayBillModel.ShippingChannelId.ToString() + "' where fid in(" + wayBillModel.Id.ToString() + ") and FStatus!='待出货' and FStatus!='已出货'; ";
            }
            else if (wayBillModel.Status == "DCL")
            {
                sqlStr = "update T_SAL_WAYBILL set FStatus='待测量' where fid= " + wayBillModel.Id.ToString();
            }
            else
            {
                // Any other code updates a remark. Customer remarks take precedence, and only one
                // of the two remark fields is written per call.
                if (!String.IsNullOrEmpty(wayBillModel.CustRemarks))
                {
                    sqlStr = "update T_SAL_WAYBILL set FCustRemarks='" + wayBillModel.CustRemarks.Replace("'", "''") + "' where fid= " + wayBillModel.Id.ToString();
                }
                else if (!String.IsNullOrEmpty(wayBillModel.PsRemarks))
                {
                    sqlStr = "update T_SAL_WAYBILL set FPsRemarks='" + wayBillModel.PsRemarks.Replace("'", "''") + "' where fid= " + wayBillModel.Id.ToString();
                }
            }

            // The shipped update is wrapped in an explicit BEGIN/COMMIT inside the same batch.
            if (wayBillModel.Status == "CH")
            {
                sqlStr = "BEGIN TRANSACTION;" + sqlStr + ";COMMIT;";
            }

            return SqlHelper.ExecuteSQL(sqlStr);
        }

        /// <summary>
        /// Splits on commas, drops empty entries, parses each trimmed piece as a long and joins
        /// them again. " 12, 7,,3" becomes "12,7,3", null becomes "", and a non-numeric piece
        /// throws FormatException.
        /// </summary>
        private static string ToIdList(string ids)
        {
            return string.Join(",", (ids ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => long.Parse(s.Trim()).ToString()));
        }


        /// <summary>
        /// 修改订单状态
        /// </summary>
        /// <param name="kddh"></param>
        public static void updateWayBill(string kddh)
        {
            // Goes from express number to express FID, then to the first T_SAL_WAYBILL_E waybill,
            // and sets it to waiting for shipment only if its order type is one-piece dropship.
            string sqlStr = "update T_SAL_WAYBILL set FSTATUS='待出货' where FORDERTYPE='一件代发' and fid=(select top 1 FWAYBILLID from T_SAL_WAYBILL_E where FEXPRESSID=(select top 1 fid from T_SAL_DELIVERYEXPRESS where FEXPRESSNO='" + (kddh ?? "").Replace("'", "''") + "')) ";

            SqlHelper.ExecuteSQL(sqlStr);
        }

        /// <summary>
        /// 一件代发下单
        /// </summary>
        /// <param name="ba"></param>
        /// <returns></returns>
        public static int OneForDistribution(WayBillModel ba, UserSession oUserSession = null)
        {
            try
            {
                /*日志操作信息*/
                List<OperationLogModel> OperState = new List<OperationLogModel>();
                // The initial log entry is built up front with the incoming Id. The same list is
                // passed to WriteOperateLog on every iteration, so each write includes entries
                // added in earlier iterations.
                OperState.Add(new OperationLogModel()
                {
                    UserId = oUserSession == null ? ba.CustomerId : oUserSession.UserId,
                    BillId = ba.Id,
                    TableName = DBTableName.WAYBILL,
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = "一件代发",
                    Contents = string.Format("一件代发"),
                    JsonData = "",
                    Remarks = ""
                });

                logger.Info("一件代发,参数：" + StringUtils.JsonToString(ba) + "操作人信息：" + StringUtils.JsonToString(oUserSession));
                int intResult = 0;
                List<string> ExpressNoList = new List<string>();
                // Newlines and full-width commas become commas before splitting. "A1\nB2，C3" gives
                // ["A1","B2","C3"], while input with no comma is kept as one element. A null
                // ExpressNo throws here and ends as -99.
                ba.ExpressNo = ba.ExpressNo.Replace("\n", ",").Replace("，", ",");
                if (ba.ExpressNo.LastIndexOf(',') > -1)
                {
                    ExpressNoList = ba.ExpressNo.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                else
                {
                    ExpressNoList.Add(ba.ExpressNo);
                }

                // Quotes are doubled once, before the loop, because these fields are concatenated
                // into SQL on every iteration. Doing it inside the loop would double them again.
                ba.GoodsName = String.IsNullOrWhiteSpace(ba.GoodsName) ? "" : ba.GoodsName.Replace("'", "''");
                ba.Consignees = String.IsNullOrWhiteSpace(ba.Consignees) ? "" : ba.Consignees.Replace("'", "''");
                ba.ReceveCompany = String.IsNullOrWhiteSpace(ba.ReceveCompany) ? "" : ba.ReceveCompany.Replace("'", "''");
                ba.Address = String.IsNullOrWhiteSpace(ba.Address) ? "" : ba.Address.Replace("'", "''");
                ba.Remarks = String.IsNullOrWhiteSpace(ba.Remarks) ? "" : ba.Remarks.Replace("'", "''");

                for (int i = 0; i < ExpressNoList.Count(); i++)
                {
                    using (SqlConnection Connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {

                        ba.ExpressNo = ExpressNoList[i];
                        ba.OrderType = "一件代发";
                        ba.Status = "未到齐";
                        // The direct-ship type switches both the order type and the starting
                        // status to waiting for shipment.
                        if (ba.type == "一件直发")
                        {
                            ba.OrderType = "一件直发";
                            ba.Status = "待出货";
                        }

                        // Null numeric and payment fields default to zero or "0" so that their
                        // text in the SQL is a valid value.
                        if (ba.InsuranceCost == null)
                        {
                            ba.InsuranceCost = Decimal.Zero;
                        }

                        if (ba.TotalDeclaredValue == null)
                        {
                            ba.TotalDeclaredValue = Decimal.Zero;
                        }

                        if (ba.PaymentMethod == null)
                        {
                            ba.PaymentMethod = "0";
                        }

                        if (ba.ActualDeclaredValue == null)
                        {
                            ba.ActualDeclaredValue = Decimal.Zero;
                        }

                        ba.GoodsNatureId = ba.GoodsNatureId == null ? 0 : ba.GoodsNatureId;

                        #region 校验快递单号

                        string sql = " select FID from T_SAL_DELIVERYEXPRESS where  FEXPRESSNO='" + ba.ExpressNo.Replace("'", "''") + "'";
                        DataTable dt = SqlHelper.Query(sql).Tables[0];
                        // A duplicate express number ends the method at once with -1. Earlier
                        // iterations stay committed: for "A,B" where B already exists, A is
                        // created and -1 is returned.
                        if (dt.Rows.Count > 0)
                        {
                            return -1;
                        }
                        #endregion
                        // The waybill id is allocated before the transaction begins.
                        long wayBillId = getWaybillId();
                        if (Connection.State == ConnectionState.Closed) Connection.Open();
                        IDbTransaction dbTransaction = Connection.BeginTransaction();

                        sql = "INSERT INTO T_SAL_WayBill (FID,fConsignees,fReceveCompany,fState,fCity,fArea,fTel,fPortId,fPostcode,fAddress,fShippingChannelId,fRemarks,FSTATUS,FCUSTOMERID,FCOMPANYID,FORDERTYPE,FCREATEDATE,FSHIPPINGMETHODID,fGoodsNatureId,FWEIGHT,FMARKS,fChannelSupplierId,FSTOCKID,FGoodsName,FTotalDeclaredValue,FPAYMENTMETHOD,FACTUALDECLAREDVALUE) VALUES ("
                            + wayBillId.ToString() + ",N'"
                            + ba.Consignees + "','" + ba.ReceveCompany + "',N'" + (ba.State ?? "").Replace("'", "''") + "',N'" + (ba.City ?? "").Replace("'", "''") + "',N'" + (ba.Area ?? "").Replace("'", "''") + "','" + (ba.Tel ?? "").Replace("'", "''") + "','" + ba.PortId.ToString() + "','" + (ba.Postcode ?? "").Replace("'", "''") + "',N'" + ba.Address + "','" + ba.ShippingChannelId.ToString()
                            + "',N'" + ba.Remarks + "','" + ba.Status + "','" + ba.CustomerId.ToString() + "','" + ba.CompanyId.ToString() + "','" + ba.OrderType + "',getdate(),(select top 1 FSHIPPINGMETHODID from T_BD_SHIPPINGCHANNELENTRY where fid=" + ba.ShippingChannelId.ToString() + "),'" + ba.GoodsNatureId.ToString() + "'," + ba.Weight.ToString() + ",'" + (ba.Marks ?? "").Replace("'", "''")
                            + "',(select top 1 fChannelSupplierId from T_BD_SHIPPINGCHANNELENTRY where fid=" + ba.ShippingChannelId.ToString() + "),(select top 1 FID from T_BD_WAREHOUSE where FFORBIDSTATUS=0),'" + ba.GoodsName + "'," + ba.TotalDeclaredValue.ToString() + ",'" + ba.PaymentMethod.Replace("'", "''") + "'," + ba.ActualDeclaredValue.ToString() + ");";
                        // Shipping method and channel supplier come from subqueries on the channel
                        // entry, and the stock is the first warehouse with FFORBIDSTATUS 0.
                        Connection.QueryFirstOrDefault<int>(sql, null, dbTransaction);
                        ba.Id = wayBillId;
                        logger.Info("插入订单表成功");
                        sql = "INSERT INTO T_SAL_DELIVERYEXPRESS (fExpressNO,FCREATEDATE,FSTORAGEDATE,FSTATUS,FISORDER,FPCS,FCOMPANYID,FCUSTOMERID,FWEIGHT,FTYPE,FSTOCKID,FGoodsValue,fGoodsName) " +
                                  "VALUES ('" + ba.ExpressNo.ToUpper().Replace("'", "''") + "',getdate(),getdate(),'待入库','已下单',1,'" + ba.CompanyId.ToString() + "','" + ba.CustomerId.ToString() + "','" + ba.Weight.ToString() + "','上门取件',(select top 1 FID from T_BD_WAREHOUSE where FFORBIDSTATUS=0)," + ba.TotalDeclaredValue.ToString() + ",'" + ba.GoodsName + "');SELECT SCOPE_IDENTITY();";
                        // Stores the express number in upper case, and the SCOPE_IDENTITY value is
                        // read as the new express id.
                        int intDeliveryExpressID = Connection.QueryFirstOrDefault<int>(sql, null, dbTransaction);//快递单插入的ID


                        // Adds a one-piece volume row for the express and links it to the waybill
                        // through T_SAL_WAYBILL_E.
                        sql = "INSERT INTO T_SAL_DELIVERYEXPRESS_V (FEXPRESSID,FWEIGHT,FQTY) VALUES (" + intDeliveryExpressID + ",'" + ba.Weight.ToString() + "','1');";

                        sql += "INSERT INTO T_SAL_WAYBILL_E (FWAYBILLID,FEXPRESSID) VALUES (" + ba.Id.ToString() + "," + intDeliveryExpressID + ");";

                        string number = ba.Id.ToString();
                        // The waybill number is the id unless the session's LoginCompany is a
                        // substring of a fixed company name, in which case the express number is
                        // used. An empty LoginCompany also qualifies, and a null one throws and
                        // ends as -99.
                        if (oUserSession != null && "飞越".LastIndexOf(oUserSession.LoginCompany) > -1)
                        {
                            number = ba.ExpressNo;
                        }
                        sql += " update T_SAL_WayBill set FNUMBER='" + number.Replace("'", "''") + "' where fid='" + ba.Id.ToString() + "';";

                        intResult = Connection.Execute(sql, null, dbTransaction);

                        // Fees run inside the iteration's transaction. A false result throws
                        // before Commit, so that express number's inserts are discarded and the
                        // method returns -99.
                        bool AddWaybillFeeResult = AddWaybillFee(ba, dbTransaction, Connection, oUserSession);
                        if (AddWaybillFeeResult == false)
                        {
                            throw new Exception("添加运单运费信息失败");
                        }

                        logger.Info("下单成功,参数");
                        OperState.Add(new OperationLogModel()
                        {
                            UserId = oUserSession == null ? ba.CustomerId : oUserSession.UserId,
                            BillId = ba.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "一件代发",
                            Contents = string.Format("一件代发成功"),
                            JsonData = "",
                            Remarks = ""
                        });
                        // The log write and the commit share the transaction, so the log is saved
                        // only together with the order.
                        CommonDALHelper.WriteOperateLog(OperState, Connection, dbTransaction);
                        dbTransaction.Commit();
                    }
                }
                return intResult;
            }
            catch (System.Exception)
            {
                // Every exception is turned into -99 with no logging, so callers only see the
                // code.
                return -99;
            }


        }
    }
}
