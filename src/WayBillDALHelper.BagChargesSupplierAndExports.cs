/*
 * Reads and updates waybill data in SQL Server through Dapper, and exports it to Excel. A
 * woven-bag report filters, groups and pages waybills by container and mark. A fee update changes
 * a waybill's fee row and turns its frozen points records into deductions inside one transaction.
 * Two cost-module methods look up waybill ids by number in batches and reassign cost channels,
 * either per waybill or all to one channel. Both exports load rows through QueryWayBillProfit,
 * fill an Excel template in the export folder, then pass the exported ids to
 * ExportAccountStatementState.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text; 
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

using Dapper;
using MIROVIA.Services.LY.DAL;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 查询运单织袋费表
        /// </summary>
        /// <param name="v_WayBillModel"></param>
        /// <param name="iCount"></param>
        /// <returns></returns>
        public static List<WayBillReportForm> QueryWayBillWovenBagCharges(WayBillReportForm v_WayBillModel, ref int iCount)
        {
            // Starts empty, so a zero count returns an empty list rather than null.
            List<WayBillReportForm> v_WayBillModels = new List<WayBillReportForm>();
            // Each optional filter begins with " and", so it chains after the fixed FWOVENBAGQTY
            // condition in wheresql.
            StringBuilder sbDynamicSql = new StringBuilder();
            DynamicParameters parameters = new DynamicParameters();
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
            {
                // The user text is a parameter; the % wildcards are added inside SQL, so this is a
                // substring match on the container's inside number.
                sbDynamicSql.Append(" and a0.FINSIDENO  like '%' + @InsideNO + '%' ");
                parameters.Add("InsideNO", v_WayBillModel.InsideNO);
            }
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.CustomerName))
            {
                sbDynamicSql.Append(" and a3.FNAME like '%' + @CustomerName + '%'  ");
                parameters.Add("CustomerName", v_WayBillModel.CustomerName);
            }

            if (!string.IsNullOrWhiteSpace(v_WayBillModel.Marks))
            {
                // One Marks value is tested against both the mark and the waybill number, so a
                // match on either keeps the row.
                sbDynamicSql.Append(" and (a2.FMARKS like '%' + @Marks + '%' or a2.FNUMBER like '%' + @Marks + '%') ");
                parameters.Add("Marks", v_WayBillModel.Marks);
            }

            if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
            {
                // BegEndDate must look like "A - B". Without the " - " separator the array has one
                // element and reading index 1 throws. Both bounds are inclusive.
                string[] BegEndDates = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                sbDynamicSql.Append(" and a0.FLOADINGDATE>=@BegDate and  a0.FLOADINGDATE<=@EndDate ");
                parameters.Add("BegDate", BegEndDates[0]);
                parameters.Add("EndDate", BegEndDates[1]);
            }

            using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {

                #region 查询语句
                // WovenBagCharges is the group's bag count times 10; a group with 3 bags gives 30.
                // STRING_AGG joins the numbers of all waybills in the group with commas.
                string selectSql = $@" SELECT  CONVERT(VARCHAR, a0.FLOADINGDATE, 23) AS LOADINGDATE,
                                              a0.FINSIDENO                          AS InsideNO,
                                              a2.FMARKS                             AS Marks,
                                              SUM(a2.FVOLUME)                       AS Volume_w,
                                              sum(a2.FWOVENBAGQTY)                  AS WovenBagQty,
                                              sum(a2.FWOVENBAGQTY) *10              AS WovenBagCharges,
                                              a3.FNAME                              AS CustomerName,
                                              a4.FNAME                              AS SalerName,
                                              a0.Fremarks                           AS Remarks,
                                              STRING_AGG(a2.FNUMBER, ',')           AS Number ";

                // Starts from the waybill table and left-joins containers, so a waybill with no
                // container still yields a row with null container columns unless a filter on a0
                // removes it.
                string fromsql = @" 
                     FROM T_SAL_WAYBILL a2
                     LEFT JOIN T_SAL_CONTAINER_W a1  ON  a2.FID = a1.FWAYBILLID
                     LEFT JOIN T_SAL_CONTAINER a0 ON a0.FID = a1.FCONTAINERID
                     LEFT JOIN T_BD_CUSTOMER a3 ON a2.FCUSTOMERID = a3.FID
                     LEFT JOIN T_BD_STAFF a4 ON a4.FID = a2.FSALERID
                     LEFT JOIN T_BD_SUPPORTINFO a5 ON a0.FCABINETTYPE = a5.FID ";

                // The GROUP BY also includes a5.FNAME, which is not selected, so rows that differ
                // only in cabinet type name stay separate.
                string wheresql = $@"
                     where  a2.FWOVENBAGQTY > 0
                     {sbDynamicSql.ToString()}
                     GROUP BY a2.FMARKS, a0.FLOADINGDATE, a0.FINSIDENO,a3.FNAME, a4.FNAME, a5.FNAME, a0.Fremarks";

                #endregion

                #region 分页相关
                // Either value being zero falls back to page 1 with 999 rows; this writes into the
                // caller's model.
                if (v_WayBillModel.page == 0 || v_WayBillModel.limit == 0)
                {
                    v_WayBillModel.page = 1;
                    v_WayBillModel.limit = 999;
                }
                string orderby = " order by a0.FLOADINGDATE desc  ";
                // Offset is limit × (page − 1); page 3 with limit 20 skips 40 rows and fetches 20.
                string paginationSQL = $" OFFSET {v_WayBillModel.limit * (v_WayBillModel.page - 1)} ROWS FETCH NEXT {v_WayBillModel.limit} ROWS ONLY ";
                #endregion

                // The count query reuses the same FROM and WHERE text, including the GROUP BY, so
                // both queries filter on exactly the same parameters. The grouped rows are
                // counted in a subquery, so iCount is the number of groups.
                iCount = connection.QueryFirstOrDefault<int>($"select count(1) from (select 1 as c {fromsql} {wheresql}) t", parameters);
                // The detail query runs only when the count found at least one group.
                if (iCount > 0)
                {
                    v_WayBillModels = connection.Query<WayBillReportForm>($"{selectSql} {fromsql} {wheresql} {orderby} {paginationSQL}", parameters).ToList();

                }
                return v_WayBillModels;
            }
        }

        /// <summary>
        /// 修改运单费用
        /// </summary>
        /// <param name="wayBillFeeDetails">运单费用实体类</param>
        /// <returns></returns>
        public static bool ModifyWayBillFee(WayBillFeeDetailsModel wayBillFeeDetails)
        {
            bool result = false;
            IDbTransaction tran = null;
            try
            {
                // Validation happens before any connection is opened, so bad input throws without
                // touching the database.
                if (wayBillFeeDetails == null || wayBillFeeDetails.WayBillId == null || wayBillFeeDetails.WayBillId <= 0)
                {
                    throw new Exception(string.Format("传入的参数不可为空 ,运单号必须传入值"));
                }

                // UpdateField becomes the SET list of the update below, and wayBillFeeDetails is
                // that statement's parameter object, so the parameter names it emits must match
                // properties of the model.
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(wayBillFeeDetails);
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (connection.State == ConnectionState.Closed) connection.Open();
                    // The read, both updates and the commit share this transaction, so nothing is
                    // committed if a step throws before Commit.
                    tran = connection.BeginTransaction();

                    // 先根据运单获取金额
                    string sql1 = $@"select a.FWAYBILLID WayBillId,a.FWRITEOFFAMOUNT WriteOffAmount,a.FACTUALPAYMENT ActualPayment,
                                    e.FID ,e.FCURRENCYID ,e.FAMOUNT Amount,e.FRECHARGECURRENCYID ,e.FRECHARGEAMOUNT
                                    from T_SAL_WAYBILL_FEE a
                                    left join T_SAL_WAYBILL_R d on d.FWAYBILLID=a.FWAYBILLID
                                    left join T_AR_RECEIPT e on e.FID=d.FRECEIPTID and e.FCUSTOMERID=a.FCUSTOMERID and a.FACTUALPAYMENT= e.FAMOUNT
                                    where a.FWAYBILLID={wayBillFeeDetails.WayBillId} 
                                      ";
                    // Only the first fee row is used. The receipt join matches only a receipt
                    // whose amount equals the actual payment, but only ActualPayment is read from
                    // the result.
                    WayBillFeeDetailsModel model = connection.Query<WayBillFeeDetailsModel>(sql1, null, tran).FirstOrDefault();
                    if (model != null)
                    {
                        // The stored actual payment replaces the caller's WriteOffAmount. With no
                        // fee row, the caller's value is written as given.
                        wayBillFeeDetails.WriteOffAmount = model.ActualPayment;
                    }

                    string sql = $@"update T_SAL_WAYBILL_FEE set {searchFormate.UpdateField}
                                                                where FWAYBILLID={wayBillFeeDetails.WayBillId};";

                    #region 支付成功 则把积分表的 冻结 改成抵扣
                    // Both statements go in one batch, so only frozen points records of this
                    // waybill switch to deduction, together with the fee update.
                    sql += $" update T_BD_POINTSRECORD set FTYPE='抵扣' where FWAYBILLID=" + wayBillFeeDetails.WayBillId + " and FTYPE='冻结';";
                    #endregion
                    int result2 = connection.Execute(sql, wayBillFeeDetails, tran);
                    logger.Info("微信支付时修改运单费用，参数：" + JsonConvert.SerializeObject(wayBillFeeDetails));
                    // The log entry stores the model after the write-off overwrite, serialized as
                    // JsonData, and its Remarks as the contents.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel { UserId = 8, BillId = wayBillFeeDetails.WayBillId, TableName = DBTableName.WAYBILL, OperateDate = DateTime.Now.ToString(), OperateType = OperationLogType.payment, Contents = wayBillFeeDetails.Remarks, JsonData = JsonConvert.SerializeObject(wayBillFeeDetails) }, connection);
                    tran.Commit();
                    result = true;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Only true is returned; every failure surfaces as an exception instead of false.
            return result;
        }

        /// <summary>
        /// 批量查询运单（按运单号，成本模块使用）
        /// </summary>
        /// <param name="wayBillModels">运单数据合集</param>
        /// <returns></returns>
        public static List<WayBillModel> QueryBatchWayBillsForSupplier(WayBillModels wayBillModels)
        {
            // Throws on a missing or empty list before any query.
            if (wayBillModels == null || wayBillModels.wayBills == null || wayBillModels.wayBills.Count == 0)
            {
                throw new Exception("运单数据不能为空！");
            }
            // Null entries and blank numbers are dropped, the rest trimmed and deduplicated
            // ignoring case, keeping the first spelling: " A1" and "a1" become one entry "A1".
            List<string> numbers = wayBillModels.wayBills.Where(i => i != null && !string.IsNullOrWhiteSpace(i.Number)).Select(i => i.Number.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (numbers.Count == 0)
            {
                throw new Exception("运单号不能为空！");
            }
            using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                List<WayBillModel> dataList = new List<WayBillModel>();
                const int batchSize = 1000;
                // Dapper expands the list into one parameter per item, so batches of 1000 keep
                // each IN query below SQL Server's 2100-parameter limit; 2500 numbers give queries
                // of 1000, 1000 and 500.
                for (int index = 0; index < numbers.Count; index += batchSize)
                {
                    List<string> batchNumbers = numbers.Skip(index).Take(batchSize).ToList();
                    dataList.AddRange(connection.Query<WayBillModel>(@"select FID Id,FNUMBER Number
                                      from T_SAL_WAYBILL
                                      where FNUMBER in @Numbers;", new { Numbers = batchNumbers }));
                }

                // Numbers not found are simply absent, and results follow database order per
                // batch, not input order.
                return dataList;
            }
        }

        /// <summary>
        /// 批量修改运单的成本渠道（成本模块使用）
        /// </summary>
        /// <param name="userSession">用户信息</param>
        /// <param name="wayBillModels">运单数据合集</param>
        /// <returns></returns>
        public static bool BatchModifyChannelSupplier(UserSession userSession, WayBillModels wayBillModels)
        {
            bool result = false;
            IDbTransaction tran = null;
            try
            {
                if (wayBillModels == null || wayBillModels.wayBills == null || wayBillModels.wayBills.Count == 0)
                {
                    throw new Exception(string.Format("传入的参数不对，运单数据不能为空! "));
                }
                // Every entry needs a positive Id and a non-blank Number before either update path
                // runs.
                if (wayBillModels.wayBills.Any(i => i == null || i.Id == null || i.Id <= 0))
                {
                    throw new Exception(string.Format("传入的参数不对，运单Id必填! "));
                }
                if (wayBillModels.wayBills.Any(i => string.IsNullOrWhiteSpace(i.Number)))
                {
                    throw new Exception("运单号不能为空，请检查！");
                }
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (connection.State == ConnectionState.Closed) connection.Open();
                    tran = connection.BeginTransaction();
                    // A missing or non-positive batch ChannelId selects per-waybill mode, where
                    // each item brings its own ChannelSupplierId and TrackNO. Otherwise all
                    // waybills get the batch ChannelId.
                    bool modifyDetail = wayBillModels.ChannelId == null || wayBillModels.ChannelId <= 0;
                    var ids = wayBillModels.wayBills.Select(i => i.Id.Value).ToList();
                    if (modifyDetail)
                    {
                        //重新编辑运单的成本渠道（逐笔重新编辑）

                        if (wayBillModels.wayBills.Any(i => i.ChannelSupplierId == null || i.ChannelSupplierId <= 0))
                        {
                            throw new Exception($"成本渠道不能为空，请检查！");
                        }

                        //国际运单号
                        if (wayBillModels.wayBills.Any(i => string.IsNullOrWhiteSpace(i.TrackNO)))
                        {
                            throw new Exception("国际单号不能为空，请检查！");
                        }

                        string sql = @"select count(1) from T_SAL_WAYBILL where FID in @Ids;";
                        int dbWayBillCount = connection.QueryFirstOrDefault<int>(sql, new { Ids = ids }, tran);
                        // Counts must match exactly, so an unknown id fails, and so do duplicate
                        // ids: [5, 5] counts 1 against 2.
                        if (dbWayBillCount != ids.Count)
                        {
                            throw new Exception("存在无效的运单Id，请刷新后重试！");
                        }

                        // Channel ids are deduplicated before comparing, so many waybills sharing
                        // one channel pass. A disabled channel (FFORBIDSTATUS not 0) counts as
                        // invalid.
                        var channelIds = wayBillModels.wayBills.Select(i => i.ChannelSupplierId.Value).Distinct().ToList();
                        sql = @"select count(1) from T_BD_CHANNEL_SUPPLIER where FID in @ChannelIds and FFORBIDSTATUS=0;";
                        int dbChannelsCount = connection.QueryFirstOrDefault<int>(sql, new { ChannelIds = channelIds }, tran);
                        if (dbChannelsCount != channelIds.Count)
                        {
                            throw new Exception("存在无效或已禁用的成本渠道，请检查！");
                        }

                        foreach (var item in wayBillModels.wayBills)
                        {
                            item.Number = string.IsNullOrWhiteSpace(item.Number) ? item.Number : item.Number.Trim();
                            // TrackNO was already checked non-blank above, so after trimming this
                            // value is not empty.
                            var trackNO = item.TrackNO.Trim();
                            //检验国际单号是否已经被使用
                            if (!string.IsNullOrWhiteSpace(trackNO) && userSession.LoginCompany != "启跑线")  // 这种保税情况 需多个单号相同的 暂不控制
                            {
                                sql = @"select count(1) from T_SAL_WAYBILL
                                          where isnull(FTRACKNO,'') <> '' and FTRACKNO=@TrackNO and FID<>@Id;";
                                // The check runs inside the transaction after earlier updates in
                                // this loop, so two items in the same batch with the same track
                                // number fail on the second one.
                                int useTrackNOCount = connection.QueryFirstOrDefault<int>(sql, new { TrackNO = trackNO, item.Id }, tran);
                                if (useTrackNOCount > 0)
                                {
                                    throw new Exception($"运单{(item.Number ?? item.Id.ToString())}的国际单号已经被使用，请重新录入！");
                                }
                            }

                            sql = @"update T_SAL_WAYBILL
                                      set FCHANNELSUPPLIERID=@ChannelSupplierId,
                                          FTRACKNO=@TrackNO,
                                          FMODIFIERID=@ModifierId,
                                          FMODIFYDATE=GETDATE()
                                      where FID=@Id;";
                            // Each waybill is updated separately with its own channel and trimmed
                            // track number, and the modifier is recorded from the session user.
                            connection.Execute(sql, new { item.Id, item.ChannelSupplierId, TrackNO = string.IsNullOrWhiteSpace(trackNO) ? null : trackNO.Trim(), ModifierId = userSession.UserId }, tran);
                        }
                        // Commit happens only after every item passes its checks and updates; a
                        // throw mid-loop leaves all of them uncommitted.
                        tran.Commit();
                        result = true;


                        return result;
                    }

                    //批量编辑运单的成本渠道（同出同进）
                    string sql1 = $@"select a.FID as Id,a.FChannelNAME as ChannelName from T_BD_CHANNEL_SUPPLIER a
                                       where a.FID=@ChannelId and a.FFORBIDSTATUS=0;";
                    // The batch channel must exist and be enabled; the returned name is not used
                    // further.
                    dynamic dbChannel = connection.QueryFirstOrDefault<dynamic>(sql1, new { wayBillModels.ChannelId }, tran);
                    if (dbChannel == null)
                    {
                        throw new Exception($"成本渠道不存在，请检查！");
                    }

                    sql1 = $@"update T_SAL_WAYBILL set FCHANNELSUPPLIERID=@ChannelId,  FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE()
                                                        where FID in @Ids; ";

                    // A single statement updates all ids. Unlike per-waybill mode, ids are not
                    // checked for existence here and track numbers are left unchanged.
                    int result1 = connection.Execute(sql1, new { ChannelId = wayBillModels.ChannelId, Ids = ids, ModifierId = userSession.UserId }, tran);
                    tran.Commit();
                    result = true;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        public static string ExportAccountStatement_YH(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            string result = "";
            string whereSQL = $" 1=1 ";
            // A customer and a date range are both required before anything is queried.
            if (v_WayBillModel == null || string.IsNullOrWhiteSpace(v_WayBillModel.CustomerId))
            {
                throw new Exception($"导出对账单必须选择一个客户！");
            }
            if (string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
            {
                throw new Exception($"请选择时间范围！");
            }
            AccountStatementModel accountStatementModel = new AccountStatementModel();
            List<V_WayBillModel> v_WayBillModels = new List<V_WayBillModel>();
            string BegEndDates = "";
            #region 开启时间
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
            {
                string[] BegEndDatess = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                // Builds the period label "A至B " from the two halves of BegEndDate.
                BegEndDates += string.Format("{0}至{1} ", BegEndDatess[0], BegEndDatess[1]);
            }
            accountStatementModel.BegEndDate = BegEndDates;
            #endregion
            using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                #region 明细
                // Rows come from QueryWayBillProfit using the same filter model, so the statement
                // contains exactly the profit query's results.
                v_WayBillModels = WayBillDALHelper.QueryWayBillProfit(userSession, v_WayBillModel);
                string sql = string.Format("select CompanyName from V_BD_PeersInfo where CustomerId=@CustomerId");
                // The company name is null when the view has no row for this customer; the export
                // still proceeds.
                string CompanyName = connection.QueryFirstOrDefault<string>(sql, new { CustomerId = v_WayBillModel.CustomerId });
                accountStatementModel.CompanyName = CompanyName;
                // An empty result throws after the company lookup, so no file is written and no
                // state is changed.
                if (v_WayBillModels.Count <= 0)
                {
                    throw new Exception($"没有查相关对账单！");
                }
                string ExportFilePathStr = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string savePath = string.Format("{0}\\{1}", ExportFilePathStr, ExportFilePath.ExportPath);
                string tempFilePath = string.Format("{0}\\{1}", ExportFilePathStr, ExportFilePath.AccountStatementTemplate);
                // Both exports write to the same folder, so each call also prunes files left by
                // the other export.
                FileHelper.DeleteSpecialDirectoryData(savePath, 5);//删除5天前的文件
                // The name comes from the first row's customer with special characters replaced by
                // "-". It is then made to end in "-" and stamped, so "ABC" becomes "ABC-" plus a
                // 14-digit timestamp and ".xlsx".
                string excelFileName = ExcelHeper.RemoveSpecialCharacter(v_WayBillModels[0].CustomerName, "-");//以客户名称命名
                #region 条件判定
                // An empty name gives LastOrDefault '\0', so a lone "-" is still appended.
                if (excelFileName.LastOrDefault() != '-')
                {
                    excelFileName += "-";
                }//如果未包含-就添加
                #endregion
                result = excelFileName + $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                accountStatementModel.v_WayBillModels = v_WayBillModels;
                ExcelHeper.ExportAccountStatement_YH(userSession, tempFilePath, $@"{savePath}\{result}", accountStatementModel);
                // Rows with a null Id contribute 0 to the id list.
                var ids = v_WayBillModels.Select(i => i.Id.GetValueOrDefault()).ToList();
                ExportAccountStatementState(ids);
                #endregion
            }
            // Returns only the file name; the caller must combine it with the export folder to
            // locate the file.
            return result;
        }

        /// <summary>
        /// 导出客户体积统计
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static string ExportCustomerVolumeStatistics(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            // Unlike the statement export, neither a customer nor a date range is required, and a
            // null model throws at the first property read.
            string result = "";
            string whereSQL = $" 1=1 ";
            AccountStatementModel accountStatementModel = new AccountStatementModel();
            List<V_WayBillModel> v_WayBillModels = new List<V_WayBillModel>();
            string BegEndDates = "";
            #region 开启时间
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
            {
                string[] BegEndDatess = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                BegEndDates += string.Format("{0}至{1} ", BegEndDatess[0], BegEndDatess[1]);
            }
            accountStatementModel.BegEndDate = BegEndDates;
            #endregion
            using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                #region 明细
                v_WayBillModels = WayBillDALHelper.QueryWayBillProfit(userSession, v_WayBillModel);
                string sql = string.Format("select CompanyName from V_BD_PeersInfo where CustomerId=@CustomerId");
                // With no customer chosen, this lookup passes a blank id and CompanyName may come
                // back null.
                string CompanyName = connection.QueryFirstOrDefault<string>(sql, new { CustomerId = v_WayBillModel.CustomerId });
                accountStatementModel.CompanyName = CompanyName;
                if (v_WayBillModels.Count <= 0)
                {
                    throw new Exception($"没有查相关运单！");
                }
                string ExportFilePathStr = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string savePath = string.Format("{0}\\{1}", ExportFilePathStr, ExportFilePath.ExportPath);
                string tempFilePath = string.Format("{0}\\{1}", ExportFilePathStr, ExportFilePath.CustomerVolumeStatisticsTemplate);
                FileHelper.DeleteSpecialDirectoryData(savePath, 5);//删除5天前的文件
                string excelFileName = ExcelHeper.RemoveSpecialCharacter(v_WayBillModels[0].CustomerName, "-");//以客户名称命名
                #region 条件判定
                if (excelFileName.LastOrDefault() != '-')
                {
                    excelFileName += "-";
                }//如果未包含-就添加
                #endregion
                // The "HL_" marker before the timestamp separates these files from statement
                // exports for the same customer.
                result = excelFileName + "HL_" + $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                accountStatementModel.v_WayBillModels = v_WayBillModels;
                ExcelHeper.ExportCustomerVolumeStatistics(userSession, tempFilePath, $@"{savePath}\{result}", accountStatementModel);
                var ids = v_WayBillModels.Select(i => i.Id.GetValueOrDefault()).ToList();
                // These exported ids are passed to the same state update as the account statement
                // export.
                ExportAccountStatementState(ids);
                #endregion
            }
            return result;
        }

    }
}
