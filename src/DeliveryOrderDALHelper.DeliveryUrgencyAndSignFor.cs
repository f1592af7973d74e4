/*
 * Moves delivery orders through three stages: start of delivery for one or more orders, an urgency
 * level with a reason noted in the remarks, and sign-for with photo records. Each public method
 * opens its own SqlConnection, reads the current rows with Dapper, and checks status and flags,
 * throwing an Exception whose message goes back to the caller. Only then does it run the update. A
 * successful update writes operation-log rows through CommonDALHelper.WriteOperateLog_D. Any
 * failure is logged with the input and the looked-up data and then rethrown. ParseIds turns an Ids
 * string into the list bound to the IN filters, and GetStringBetweenAandB lets the urgency method
 * find and rewrite an earlier reason.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    ///  地派订单
    /// </summary>
    public partial class DeliveryOrderDALHelper
    {
        /// <summary>
        /// 派送订单开始派送
        /// </summary>
        public static bool DeliveryOrderDelivery(UserSession userSession, BatchDeliveryOrder batchDeliveryOrder)
        {
            // Stays false unless the final update touches at least one row; validation failures
            // throw rather than return false.
            var result = false;

            // Declared outside the try so the catch block can serialize whatever was loaded into
            // the failure log.
            List<V_DeliveryOrderModel> list = new List<V_DeliveryOrderModel>();

            SupportTrackModel supportTrackModel = new SupportTrackModel();
            try
            {
                // Either a single waybill number or a comma-separated Ids string must be supplied.
                if (string.IsNullOrWhiteSpace(batchDeliveryOrder.Number) && string.IsNullOrWhiteSpace(batchDeliveryOrder.Ids))
                {
                    throw new Exception("请输入运单号");
                }

                using (var connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strwhere = "";
                    if (!string.IsNullOrWhiteSpace(batchDeliveryOrder.Number))
                    {
                        strwhere = " sd.FNumber=@Number;";
                    }
                    // Assigned after the Number filter, so when both inputs are given the Ids
                    // filter replaces the Number filter and Number is ignored.
                    if (!string.IsNullOrWhiteSpace(batchDeliveryOrder.Ids))
                    {
                        strwhere = " sd.FID in @IdList;";
                    }
                    // The left join to T_BD_SUPPORTINFO brings in the delivery method number; only
                    // the filter text is interpolated, while the values travel as Dapper
                    // parameters.
                    var sql = string.Format($@"select sd.FID as Id  ,sd.FSTATUS as Status,sd.FNUMBER Number,psbs.FNumber DeliveryMethodNumber,FISDEDUCTION IsDeduction from T_SAL_DeliveryORDER  sd
                                                left join T_BD_SUPPORTINFO psbs on sd.FDeliveryMethodId=psbs.FID --派送方式
                                                where  {strwhere} ;");

                    // Both parameters are always passed and the unused one is ignored. Dapper
                    // expands the IdList list into the IN clause, and ParseIds returns an empty
                    // list for a blank Ids string.
                    list = connection.Query<V_DeliveryOrderModel>(sql, new { Number = batchDeliveryOrder.Number, IdList = ParseIds(batchDeliveryOrder.Ids) }).ToList();
                    if (list != null && list.Count > 0)
                    {
                        List<string> warehouseNumber = new List<string>();
                        List<string> deliveryMethodNumber = new List<string>();
                        List<string> isDeduction = new List<string>();
                        // Sorts out two kinds of blocked orders: those flagged as deducted, and
                        // those not in Warehouse or Abnormal status. For example, order A in
                        // Warehouse and order B in Delivery puts B in warehouseNumber, and the
                        // whole batch is rejected.
                        foreach (var item in list)
                        {
                            if (item.IsDeduction == "1")
                                isDeduction.Add(item.Number);
                            if (item.Status != DeliveryStatus.Warehouse
                                && item.Status != DeliveryStatus.Abnormal)
                                warehouseNumber.Add(item.Number);
                        }

                        // Deduction is checked first, so an order that is both deducted and in the
                        // wrong status reports only the deduction message. Any single blocked
                        // order stops the whole batch; no partial update happens.
                        if (isDeduction != null && isDeduction.Count > 0)
                        {
                            throw new Exception($"运单{string.Join(",", isDeduction.ToArray())}已扣件，不可操作");
                        }
                        if (warehouseNumber != null && warehouseNumber.Count > 0)
                        {
                            throw new Exception($"已入仓或异常的运单才可以派送，运单{string.Join(",", warehouseNumber.ToArray())}不是已入仓");
                        }
                        if (deliveryMethodNumber != null && deliveryMethodNumber.Count > 0)
                        {
                            throw new Exception($"运单{string.Join(",", warehouseNumber.ToArray())}派送方式不是派送不能做派送操作");
                        }
                    }
                    else
                    {
                        // An empty result means none of the requested orders exist in the delivery
                        // order table.
                        throw new Exception($"运单{batchDeliveryOrder.Number}未入仓，请先入仓");
                    }

                    // Nullable ids become 0 through GetValueOrDefault when missing.
                    List<long> ids = list.Select(s => s.Id.GetValueOrDefault()).ToList();

                    // Moves every loaded order to DeliveryStatus.Delivery, despite the parameter
                    // name Warehouse. It also stamps the start-delivery date and user as well as
                    // the modifier. No transaction is used here, so the update stands as soon as
                    // it runs.
                    sql = string.Format($@"update T_SAL_DeliveryORDER set FSTATUS=@Warehouse ,FModifierId=@ModifierId,FMODIFYDATE=getdate()
                                            ,FSTARTDELIVERYDATE=getdate(),FSTARTDELIVERYID=@ModifierId where FID in @Ids;");
                    int row = connection.Execute(sql,
                        new
                        {
                            ModifierId = userSession.UserId,
                            Warehouse = DeliveryStatus.Delivery,
                            ids = ids
                        }
                    );


                    // True when any row changed, not necessarily every order in the batch.
                    result = row > 0;

                    if (result)
                    {
                        List<OperationLogModel> list_operationLogModel = new List<OperationLogModel>();
                        // Writes one log entry per loaded order, so the log count matches the
                        // batch size, not the affected row count.
                        foreach (var item in list)
                        {
                            list_operationLogModel.Add(new OperationLogModel()
                            {
                                UserId = userSession.UserId,
                                BillId = item.Id,
                                TableName = DBTableName.Deliver,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = "地派订单开始派送",
                                Contents = $"运单{item.Number}开始派送成功",
                                JsonData = "",
                                Remarks = ""
                            });
                        }

                        logger.Info($"地派订单开始派送成功，参数：{JsonConvert.SerializeObject(batchDeliveryOrder)},查询得到信息：{JsonConvert.SerializeObject(list)}");

                        // Runs after the status update on the same connection without a
                        // transaction. If this call throws, the catch rethrows, but the orders
                        // already carry the new status.
                        CommonDALHelper.WriteOperateLog_D(list_operationLogModel, connection);
                    }

                }
            }
            catch (Exception ex)
            {
                // Logged at Info level even for failures; the exception is rethrown so the caller
                // sees the original message.
                logger.Info($"地派订单开始派送失败，参数：{JsonConvert.SerializeObject(batchDeliveryOrder)},查询得到信息：{JsonConvert.SerializeObject(list)},错误：{ex.Message}");
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// 将逗号分隔的ID字符串转换为ID列表
        /// </summary>
        private static List<long> ParseIds(string ids)
        {
            // An empty list is returned for a blank input, so an IN filter built on it matches
            // nothing.
            List<long> result = new List<long>();
            if (string.IsNullOrWhiteSpace(ids))
                return result;
            // Splits on commas and keeps only entries that parse as long; bad entries are skipped
            // silently. For example, "12, '34',x" gives [12, 34].
            foreach (var part in ids.Split(','))
            {
                long id;
                // Trims spaces, then single quotes, then spaces again, so "' 7 '" becomes "7" and
                // quoted id lists are accepted.
                if (long.TryParse(part.Trim().Trim('\'').Trim(), out id))
                    result.Add(id);
            }
            return result;
        }

        /// <summary>
        /// 获取2个字符串之间的值
        /// </summary>
        /// <param name="str">要截取的字符串</param>
        /// <param name="start">开始字符</param>
        /// <param name="end">结束字符</param>
        static string GetStringBetweenAandB(string str, string start, string end)
        {
            //正则表达-开始
            string IRegexString = @"(?<=" + Regex.Escape(start) + ").*?(?=" + Regex.Escape(end) + ")";
            //正则表达式实体-开始 这是.Net正则表达式的基础：“先编制，再使用”
            Match IMatch = Regex.Match(str, IRegexString);
            //只要截取内容里面的东西
            return IMatch.Success ? IMatch.Value : "";
        }
        /// <summary>
        /// 派送订单修改为异常件
        /// </summary>
        public static bool DeliveryOrderUrgentLevel(UserSession userSession, BatchDeliveryOrder batchDeliveryOrder)
        {
            // Unlike the start-delivery method, only one order is updated even when several ids
            // are passed.
            var result = false;

            DeliveryOrderModel deliveryOrder = new DeliveryOrderModel();

            SupportTrackModel supportTrackModel = new SupportTrackModel();

            try
            {
                // Needs a number or an Ids string, as in the start-delivery method.
                if (string.IsNullOrWhiteSpace(batchDeliveryOrder.Number) && string.IsNullOrWhiteSpace(batchDeliveryOrder.Ids))
                {
                    throw new Exception("请输入运单信息");
                }

                using (var connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strwhere = "";
                    if (!string.IsNullOrWhiteSpace(batchDeliveryOrder.Number))
                    {
                        strwhere = " FNumber=@Number;";
                    }
                    if (!string.IsNullOrWhiteSpace(batchDeliveryOrder.Ids))
                    {
                        // Ids overrides Number when both are set, because this assignment comes
                        // last.
                        strwhere = " FID in @IdList;";
                    }
                    var sql = string.Format($@"select FID as Id,FSTATUS as Status,FNUMBER Number,FISSHOWADDRESS IsShowAddress,FREMARKS Remarks from T_SAL_Deliver 
                        where  {strwhere} ;");

                    // FirstOrDefault keeps only the first matching row, so with several ids only
                    // one order is checked and updated.
                    deliveryOrder = connection.Query<DeliveryOrderModel>(sql, new { Number = batchDeliveryOrder.Number, IdList = ParseIds(batchDeliveryOrder.Ids) }).FirstOrDefault();
                    if (deliveryOrder != null)
                    {
                        // An order with its address flag set to "1" is refused.
                        if (deliveryOrder.IsShowAddress == "1")
                            throw new Exception($"运单{deliveryOrder.Number}已关闭地址，不可操作");
                        // Only orders whose status equals DeliveryStatus.Uninstalled pass. The
                        // message is built from DeliveryStatus.Deliverable and the caller's
                        // OperationType.
                        if (deliveryOrder.Status != DeliveryStatus.Uninstalled)
                        {
                            throw new Exception($"{DeliveryStatus.Deliverable}的运单才可{batchDeliveryOrder.OperationType}，运单{deliveryOrder.Number}不是派送中");
                        }
                    }
                    else
                    {
                        throw new Exception($"运单{batchDeliveryOrder.Number}未找到");
                    }
                    string strRemarks = "";
                    string remarksValue = null;
                    // A reason is mandatory; the else branch throws before any update, so FREMARKS
                    // is always written when the update runs.
                    if (!string.IsNullOrWhiteSpace(batchDeliveryOrder.Remarks))
                    {
                        // The new segment has the form " {OperationType}原因：{reason} ; ", so later
                        // calls can find it again between the label and the " ; " terminator.
                        string operationType = " " + batchDeliveryOrder.OperationType + "原因：" + batchDeliveryOrder.Remarks + " ; ";
                        // If the stored remarks already hold a reason for this OperationType, the
                        // old reason text is swapped for the new one. Otherwise the new segment is
                        // appended to the existing remarks.
                        if (!string.IsNullOrWhiteSpace(deliveryOrder.Remarks) && deliveryOrder.Remarks.Contains(batchDeliveryOrder.OperationType + "原因") && deliveryOrder.Remarks.Contains(" ; "))
                        {
                            // Extracts the shortest text between the label and the next " ; ". For
                            // example, stored remarks "x 加急原因：old ; " with OperationType 加急 yield
                            // "old".
                            string s = GetStringBetweenAandB(deliveryOrder.Remarks, " " + batchDeliveryOrder.OperationType + "原因：", " ; ");
                            // string.Replace swaps every occurrence of the old reason anywhere in
                            // the remarks. In the example, a new reason "new" gives "x 加急原因：new ;
                            // ".
                            operationType = deliveryOrder.Remarks.Replace(s, batchDeliveryOrder.Remarks);
                        }
                        else
                        {
                            operationType = deliveryOrder.Remarks + operationType;
                        }
                        strRemarks = ",FREMARKS=@Remarks";
                        // A leading space is prepended on every call, so each update adds one more
                        // space in front of the stored remarks.
                        remarksValue = " " + operationType;
                    }
                    else
                    {
                        throw new Exception($"请输入派送订单{batchDeliveryOrder.Number + batchDeliveryOrder.OperationType}原因");
                    }
                    
                    
                    // Sets the urgency level and modifier on the single loaded order, with the
                    // rebuilt remarks added through strRemarks.
                    sql = string.Format($@"update T_SAL_Deliver set FUrgentLevel=@UrgentLevel,FModifierId=@ModifierId,FMODIFYDATE=getdate() {strRemarks} where FID = @Id;");
                    int row = connection.Execute(sql,
                        new
                        {
                            ModifierId = userSession.UserId,
                            UrgentLevel = batchDeliveryOrder.UrgentLevel,
                            Id = deliveryOrder.Id,
                            Remarks = remarksValue
                        }
                    );


                    // No transaction is used, so the level and remarks stay even if the log write
                    // below fails.
                    result = row > 0;

                    if (result)
                    {
                        supportTrackModel.WayBillId = deliveryOrder.Id;
                        List<OperationLogModel> list_operationLogModel = new List<OperationLogModel>();
                        // One log row is written, with the operation type and content built from
                        // the caller's OperationType.
                        list_operationLogModel.Add(new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = deliveryOrder.Id,
                            TableName = DBTableName.Deliver,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = $"派送订单{batchDeliveryOrder.OperationType}",
                            Contents = $"派送订单{deliveryOrder.Number}" + batchDeliveryOrder.OperationType,
                            JsonData = "",
                            Remarks = ""
                        });
                        logger.Info($"派送订单{batchDeliveryOrder.OperationType}成功，参数：{JsonConvert.SerializeObject(batchDeliveryOrder)},查询得到信息：{JsonConvert.SerializeObject(deliveryOrder)}");

                        CommonDALHelper.WriteOperateLog_D(list_operationLogModel, connection);
                    }

                }
            }
            catch (Exception ex)
            {
                // Logs the failure with the loaded order, which is still the empty model if the
                // failure came before the query, and rethrows.
                logger.Info($"地派订单修改为异常单失败，参数：{JsonConvert.SerializeObject(batchDeliveryOrder)},查询得到信息：{JsonConvert.SerializeObject(deliveryOrder)},错误：{ex.Message}");
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// 派送订单上传签收单（图片）
        /// </summary>
        public static bool DeliveryOrderSignFor(UserSession userSession, BatchDeliveryOrder batchDeliveryOrder)
        {
            var result = false;

            V_DeliveryOrderModel deliveryOrder = new V_DeliveryOrderModel();

            SupportTrackModel supportTrackModel = new SupportTrackModel();

            try
            {
                // Sign-for works only by waybill number; Ids is not used here.
                if (string.IsNullOrWhiteSpace(batchDeliveryOrder.Number))
                {
                    throw new Exception("请输入需要签收的单号");
                }
                // The null check is made here, while the 1 to 10 image range is enforced after the
                // order lookup.
                if (batchDeliveryOrder.ImageList == null || batchDeliveryOrder.ImageList.Count < 0)
                {
                    throw new Exception("请传入签收图片");
                }

                using (var connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // BeginTransaction needs an open connection, so the connection is opened
                    // explicitly instead of letting Dapper open it per call.
                    if (connection.State == ConnectionState.Closed)
                        connection.Open();

                    // The transaction covers the file inserts, the status update and the operation
                    // log. If anything throws before Commit, disposing the connection rolls all of
                    // them back.
                    IDbTransaction _iDbTransaction = connection.BeginTransaction();

                    // The status filter is written into the SQL, so only orders already in
                    // Delivery status are found. The waybill join by number supplies WaybillId, or
                    // null when no waybill row matches.
                    var sql = string.Format($@"select sd.FID as Id  ,sd.FSTATUS as Status,sd.FNUMBER Number,sw.FID WaybillId from T_SAL_Deliver sd
                        left join T_SAL_WAYBILL sw on sw.FNUMBER=sd.FNUMBER                     
                        where sd.FNUMBER= @Number and sd.FSTATUS='{DeliveryStatus.Delivery}';");

                    deliveryOrder = connection.Query<V_DeliveryOrderModel>(sql, new { Number = batchDeliveryOrder.Number }, _iDbTransaction).FirstOrDefault();
                    // For the ENT login company, a number with a hyphen is retried with its part
                    // before the first hyphen. For example, "ABC123-2" is looked up again as
                    // "ABC123".
                    if (deliveryOrder == null && batchDeliveryOrder.Number.Contains('-') && userSession.LoginCompany == "ENT")
                    {
                        string number = batchDeliveryOrder.Number.Split('-')[0];

                        deliveryOrder = connection.Query<V_DeliveryOrderModel>(sql, new { Number = number }, _iDbTransaction).FirstOrDefault();
                    }

                    if (deliveryOrder != null)
                    {
                        // Because the query already filters on Delivery, an order in another
                        // status ends in the not-found branch rather than this one.
                        if (deliveryOrder.Status != DeliveryStatus.Delivery)
                        {
                            throw new Exception($"派送中的订单才可以签收，订单{deliveryOrder.Number}不是派送中");
                        }
                    }
                    else
                    {
                        throw new Exception($"运单{batchDeliveryOrder.Number}未找到");
                    }


                    var files = batchDeliveryOrder.ImageList;
                    List<object> _F_fileModel = new List<object>();
                    // The 1 to 10 image limit is checked before anything is written.
                    if (files.Count < 1)
                    {
                        throw new Exception($"签收必须有一张图片才可以操作");
                    }
                    if (files.Count > 10)
                    {
                        throw new Exception($"签收图片不可超过10张");
                    }
                    // Builds one row object per image URL, all tied to this order with the SignFor
                    // type.
                    for (int i = 0; i < files.Count; i++)
                    {
                        var file = files[i];

                        var _file = new
                        {
                            TableDataId = deliveryOrder.Id,

                            ImageUri = file,
                            ForTable = "T_SAL_DELIVER",
                            Type = "SignFor"
                        };
                        _F_fileModel.Add(_file);
                    }

                    sql = string.Format($@"insert T_BD_FILE(TABLEDATAID,FORTABLE,FILEURL,TYPE) values(@TableDataId,@ForTable,@ImageUri,@Type);");
                    // Dapper runs the insert once for each object in the list, inside the
                    // transaction.
                    int r = connection.Execute(sql,
                    _F_fileModel, _iDbTransaction);
                    string strRemarks = "";
                    string signForRemarks = null;
                    if (!string.IsNullOrWhiteSpace(batchDeliveryOrder.Remarks))
                    {
                        // Appends the reason, wrapped in spaces, to the existing sign-for remarks
                        // instead of replacing them. Without a reason the clause is left out and
                        // the null parameter is unused.
                        strRemarks = ",FSIGNFORREMARKS+=@SignForRemarks";
                        signForRemarks = " " + batchDeliveryOrder.Remarks + " ";
                    }
                    
                    // Marks the order as signed for and stamps the sign-for date and user.
                    sql = string.Format($@"update T_SAL_DELIVER set FMODIFYDATE=getdate(),FMODIFIERID=@ModifierId
                                                        ,FSTATUS=@Status {strRemarks},FSIGNFORDATE=getdate(),FSIGNFORID=@ModifierId
                                                        where FId = @Id;");
                    int row = connection.Execute(sql,
                        new
                        {
                            ModifierId = userSession.UserId,
                            Status = DeliveryStatus.SignFor,
                            Id = deliveryOrder.Id,
                            SignForRemarks = signForRemarks
                        },
                        _iDbTransaction
                    );


                    result = row > 0;

                    if (result)
                    {
                        supportTrackModel.WayBillId = deliveryOrder.Id;
                        List<OperationLogModel> list_operationLogModel = new List<OperationLogModel>();
                        list_operationLogModel.Add(new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = deliveryOrder.Id,
                            TableName = DBTableName.Deliver,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.ContainerWaybillSignFor,
                            Contents = $"派送订单{deliveryOrder.Number}签收成功",
                            JsonData = "",
                            Remarks = ""
                        });

                        // Written inside the transaction, so a failed log insert also undoes the
                        // file rows and the status change.
                        CommonDALHelper.WriteOperateLog_D(list_operationLogModel, connection, _iDbTransaction);

                        logger.Info($"派送订单签收成功，参数：{JsonConvert.SerializeObject(batchDeliveryOrder)},查询得到信息：{JsonConvert.SerializeObject(deliveryOrder)}");

                        // Commit comes before the tracking step, so a failure in tracking leaves
                        // the sign-for saved while the method still throws.
                        _iDbTransaction.Commit();

                        // Looks up the support info numbered "YPS" in CommonCache to use as the
                        // track entry.
                        var supportInfo = CommonCache.GetSupportInfoBySupportInfoNumber("YPS");
                        // With a joined waybill, the track goes on the waybill by its id. A null
                        // WaybillId from the left join fails this test and falls to the else
                        // branch.
                        if (supportInfo != null && supportInfo.Id > 0 && deliveryOrder.WaybillId>0)
                        {
                            supportTrackModel = new SupportTrackModel();
                            supportTrackModel.TrackId = supportInfo.Id;
                            supportTrackModel.ids = deliveryOrder.WaybillId.ToString();
                            supportTrackModel.CreateDate = DateTime.Now.ToString();
                            supportTrackModel.Remarks = batchDeliveryOrder.Remarks;
                            TrackDALHelper.BatchAddWayBillTrack(supportTrackModel, userSession);
                        }
                        else
                        {
                            if (supportInfo != null && supportInfo.Id > 0 && deliveryOrder.Id > 0)
                            {
                                // Without a waybill, the track row is inserted directly against
                                // the delivery order, with its values written into the SQL text
                                // and run outside the committed transaction.
                                string sql_track = $@"insert T_SAL_DELIVER_T(FDELIVERID,FTRACKID,FCREATERID,FCREATEDATE)
                                             values({deliveryOrder.Id} ,{supportInfo.Id},{userSession.UserId},'{DateTime.Now.ToString()}');";
                                if (!string.IsNullOrWhiteSpace(sql_track))
                                    connection.Execute(sql_track,
                                        null);
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Logs the input and the loaded order with the error message, then rethrows the
                // exception.
                logger.Info($"派送订单签收失败，参数：{JsonConvert.SerializeObject(batchDeliveryOrder)},查询得到信息：{JsonConvert.SerializeObject(deliveryOrder)},错误：{ex.Message}");
                throw ex;
            }

            // True only when the status update changed a row and the transaction was committed.
            return result;
        }


    }
}
