/*
 * Switches delivery orders to or from self-pickup in bulk. For one login company, it then also
 * notifies customers or clears their notification marks. SaveDeliveryOrderSelfPickup selects
 * orders by a single number or a comma-separated id list and rejects the whole batch if any order
 * fails a state check. It then updates the pickup flag and address using the same filter. For a
 * transfer it queues one push message per container and customer and marks those links as pushed;
 * for a cancellation it clears the pushed mark. Operation logs are written only when the update
 * changed a row, and SerializeWithoutToken supplies log text without the Token property.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using log4net;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class DeliveryOrderDALHelper
    {
        /// <summary>
        /// 保存订单自提信息
        /// </summary>
        public static bool SaveDeliveryOrderSelfPickup(UserSession userSession, BatchDeliveryOrder batchDeliveryOrder)
        {
            // result stays false unless the update changes at least one row; deliveryOrders is
            // declared outside the try so the catch block can log whatever was queried before the
            // failure.
            bool result = false;
            List<DeliveryOrderModel> deliveryOrders = new List<DeliveryOrderModel>();
            SupportTrackModel supportTrackModel = new SupportTrackModel();
            try
            {
                // At least one selector is required, either a single waybill number or a list of
                // ids; with neither, the method throws before opening a connection.
                if (string.IsNullOrWhiteSpace(batchDeliveryOrder.Number) && string.IsNullOrWhiteSpace(batchDeliveryOrder.Ids))
                {
                    throw new Exception("请输入运单号");
                }
                // Ids is split on commas and each part trimmed, so "12,,15" becomes ["12","15"];
                // Dapper later expands this list into the IN clause bound to @IdList.
                List<string> idList = string.IsNullOrWhiteSpace(batchDeliveryOrder.Ids)
                    ? new List<string>()
                    : batchDeliveryOrder.Ids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // queryWhere is built once and reused by the update further down, so the
                    // update targets exactly the rows that passed validation.
                    string queryWhere = "";
                    if (!string.IsNullOrWhiteSpace(batchDeliveryOrder.Number))
                    {
                        queryWhere = " sd.FNumber=@Number;";
                    }
                    // When both Number and Ids are supplied, this assignment overwrites the Number
                    // filter, so the id list takes precedence.
                    if (!string.IsNullOrWhiteSpace(batchDeliveryOrder.Ids))
                    {
                        queryWhere = " sd.FID in @IdList;";
                    }
                    // The left join keeps orders without a matching waybill, and ISNULL turns
                    // missing flags into '0' so the string comparisons below always see '0' or a
                    // stored value.
                    string sql = string.Format(@"select sd.FID as Id,sw.FID WaybillId,sd.FSTATUS as Status,sd.FNUMBER Number,isnull(sd.FISSHOWADDRESS, '0') IsShowAddress
                                    ,isnull(sd.FISSELFPICKUP,0) IsSelfPickup from T_SAL_Deliver sd
                                            left join T_SAL_WAYBILL sw on sw.FNUMBER=sd.FNUMBER
                        where  {0} ;", queryWhere);
                    // Both parameters are always passed, but only the one named in queryWhere
                    // appears in the SQL.
                    deliveryOrders = conn.Query<DeliveryOrderModel>(sql, new { Number = batchDeliveryOrder.Number, IdList = idList }).ToList();

                    //拿到ID
                    List<long> ids = deliveryOrders.Select(s => s.Id.GetValueOrDefault()).ToList();

                    //订单是否已正常，正常则进行操作
                    if (deliveryOrders != null && deliveryOrders.Count > 0)
                    {
                        // Each list gathers offending order numbers so a single exception can name
                        // every order that failed the same check.
                        List<string> isShowAddressNos = new List<string>();
                        List<string> batchNos = new List<string>();
                        List<string> isSelfPickupNo = new List<string>();
                        List<string> nosEmpty = new List<string>();

                        foreach (var item in deliveryOrders)
                        {
                            if (item.IsShowAddress == "1")//订单关闭地址
                                isShowAddressNos.Add(item.Number);
                            // Flags are compared as strings: requesting '1' on an order already
                            // '1' is rejected, and requesting '0' on an order still '0' is
                            // rejected; any other requested value passes both checks.
                            if (item.IsSelfPickup == "1" && batchDeliveryOrder.IsSelfPickup == "1")//订单已经转自提
                                batchNos.Add(item.Number);
                            else if (item.IsSelfPickup == "0" && batchDeliveryOrder.IsSelfPickup == "0")  //订单未转自提，无法取消自提订单
                                isSelfPickupNo.Add(item.Number);
                            
                            if (item.Id == null || item.Id <= 0) //无订单
                                nosEmpty.Add(item.Number);
                        }
                        
                        // The checks run in a fixed order and only the first non-empty list is
                        // reported; since every throw comes before the update, a batch with any
                        // bad order changes nothing.
                        if (nosEmpty != null && nosEmpty.Count > 0)
                        {
                            throw new Exception(string.Format("运单{0}未找到，不可操作", string.Join(",", nosEmpty.ToArray())));
                        }

                        if (isShowAddressNos != null && isShowAddressNos.Count > 0)
                        {
                            throw new Exception(string.Format("运单{0}已关闭地址", string.Join(",", isShowAddressNos.ToArray())));
                        }
                        if (batchNos != null && batchNos.Count > 0)
                        {
                            throw new Exception(string.Format("运单{0}已转自提", string.Join(",", batchNos.ToArray())));
                        }
                        if (isSelfPickupNo != null && isSelfPickupNo.Count > 0)
                        {
                            throw new Exception(string.Format("运单{0}已转自提,才可{1}", string.Join(",", isSelfPickupNo.ToArray()), batchDeliveryOrder.OperationType));
                        }
                    }
                    else
                    {
                        // Reached when the filter matches no order; the message shows Number,
                        // which is empty when the caller passed only Ids.
                        throw new Exception(string.Format("运单{0}未找到", batchDeliveryOrder.Number));
                    }

                    sql = "";
                    //将条件查询的订单设置为自提
                    sql = string.Format(@"update  sd set sd.FISSELFPICKUP=@IsSelfPickup ,sd.FPickupAddressId = @PickupAddressId,sd.FModifierId=@ModifierId,sd.FMODIFYDATE=getdate() from T_SAL_Deliver sd
                                             where {0};", queryWhere);
                    // The update uses the same filter and parameter values as the select, and
                    // stamps the session user and the server time as the modifier.
                    int row_count = conn.Execute(sql, new { ModifierId = userSession.UserId, IsSelfPickup = batchDeliveryOrder.IsSelfPickup, PickupAddressId = batchDeliveryOrder.PickupAddressId, Number = batchDeliveryOrder.Number, IdList = idList });
                    result = row_count > 0;
                    // The push and reset steps run only when the session's LoginCompany equals
                    // this literal, and they run after the update so the push query reads the
                    // newly set FPickupAddressId.
                    if (userSession.LoginCompany == "东马")
                    {
                        if (batchDeliveryOrder.OperationType == "转自提")
                        {
                            #region 增加客户自提公众号推送
                            // WaybillFee totals actual payments per waybill. Target keeps
                            // container and customer pairs, limited to the selected orders, where
                            // the customer has an OpenId and the 'ST' company short name, and
                            // where no link of that customer in that container is already pushed.
                            // The final select then aggregates over every waybill of that customer
                            // in the container. It returns total payment, total quantity, one
                            // waybill number and a comma list of waybill ids, built with FOR XML
                            // PATH and trimmed of its leading comma by STUFF.
                            string queryData = @"
                            ;WITH WaybillFee AS
                            (
                                SELECT
                                    FWAYBILLID,
                                    SUM(ISNULL(FACTUALPAYMENT, 0)) AS FACTUALPAYMENT
                                FROM T_SAL_WAYBILL_FEE
                                GROUP BY FWAYBILLID
                            ),
                            Target AS
                            (
                                SELECT DISTINCT
                                    A.FID AS FCONTAINERID,
                                    A.FINSIDENO,
                                    C.FCUSTOMERID,
                                    D.FOpenId,
                                    D.FCOMPANY,
                                    H.FNAME AS PickupAddress
                                FROM T_SAL_CONTAINER A
                                LEFT JOIN T_SAL_CONTAINER_W B ON B.FCONTAINERID = A.FID
                                LEFT JOIN T_SAL_WAYBILL C ON C.FID = B.FWAYBILLID
                                LEFT JOIN T_BD_CUSTOMER D ON D.FID = C.FCUSTOMERID
                                LEFT JOIN T_SAL_Deliver E ON E.FNUMBER = C.FNUMBER
                                LEFT JOIN T_BD_COMPANY G ON G.FID = D.FCOMPANY
                                LEFT JOIN T_BD_SUPPORTINFO H ON H.FID = E.FPickupAddressId
                                WHERE D.FOpenId <> ''
                                  AND ISNULL(G.FSHORTNAME, '') = 'ST'
                                  AND E.FID IN @IdList
                                  AND (B.FISPUSH IS NULL OR B.FISPUSH <> '1')
                                  AND NOT EXISTS (
                                      SELECT 1
                                      FROM T_SAL_CONTAINER_W B1
                                      INNER JOIN T_SAL_WAYBILL C1 ON C1.FID = B1.FWAYBILLID
                                      WHERE B1.FCONTAINERID = A.FID
                                        AND C1.FCUSTOMERID = C.FCUSTOMERID
                                        AND B1.FISPUSH = '1'
                                  )
                            )
                            SELECT
                                T.FCONTAINERID,
                                T.FINSIDENO,
                                T.FCUSTOMERID,
                                MAX(T.FOpenId) AS FOpenId,
                                MAX(C2.FNUMBER) AS FNUMBER,
                                MAX(T.FCOMPANY) AS FCOMPANY,
                                SUM(ISNULL(F2.FACTUALPAYMENT, 0)) AS FACTUALPAYMENT,
                                SUM(ISNULL(C2.FQTY, 0)) AS FQTY,
                                MAX(T.PickupAddress) AS PickupAddress,
                                STUFF((
                                    SELECT ',' + CAST(C3.FID AS VARCHAR(50))
                                    FROM T_SAL_CONTAINER_W B3
                                    INNER JOIN T_SAL_WAYBILL C3
                                        ON C3.FID = B3.FWAYBILLID
                                       AND C3.FCUSTOMERID = T.FCUSTOMERID
                                    WHERE B3.FCONTAINERID = T.FCONTAINERID
                                    FOR XML PATH(''), TYPE
                                ).value('.', 'VARCHAR(MAX)'), 1, 1, '') AS Ids
                            FROM Target T
                            INNER JOIN T_SAL_CONTAINER_W B2 ON B2.FCONTAINERID = T.FCONTAINERID
                            INNER JOIN T_SAL_WAYBILL C2
                                ON C2.FID = B2.FWAYBILLID
                               AND C2.FCUSTOMERID = T.FCUSTOMERID
                            LEFT JOIN WaybillFee F2 ON F2.FWAYBILLID = C2.FID
                            GROUP BY
                                T.FCONTAINERID,
                                T.FINSIDENO,
                                T.FCUSTOMERID
                            ";

                            // The query is bound to ids taken from the orders actually found, not
                            // to the raw idList strings, so it also works when orders were
                            // selected by Number.
                            List<dynamic> dataList = conn.Query<dynamic>(queryData, new { IdList = ids }).ToList();
                            if (dataList != null && dataList.Count > 0)
                            {
                                List<object> paraList = new List<object>();
                                foreach (var data in dataList)
                                {
                                    // Payment goes into Volume with up to three decimals, so 12.50
                                    // becomes "12.5" and 3.000 becomes "3". Quantity goes into
                                    // Weight with no decimals, and a null in either becomes an
                                    // empty string. ExpressNO shows only the largest waybill
                                    // number of the group followed by an ellipsis, while OrderId
                                    // carries the full comma list.
                                    AppletMessageModel mes = new AppletMessageModel()
                                    {
                                        Token = batchDeliveryOrder.Token,
                                        openid = data.FOpenId,
                                        Email = "",
                                        templateId = "YOUR_TEMPLATE_ID",
                                        ExpressNO = data.FNUMBER + "···",
                                        Volume = data.FACTUALPAYMENT?.ToString("0.###") ?? "",
                                        Weight = data.FQTY?.ToString("0") ?? "",
                                        Remarks = data.PickupAddress,
                                        OperationDate = DateTime.Now.ToString(),
                                        Status = PickStatus.TobePickUp,
                                        OrderId = data.Ids,
                                    };

                                    // The company short name shown in the message comes from the
                                    // cache entry keyed by the customer's company id.
                                    V_CompanyInfoModel companyInfoModel = CommonCache.GetCompanyInfo(data.FCOMPANY);
                                    mes.CompanyName = companyInfoModel.ShortName;

                                    // A failed push is logged and skipped rather than aborting the
                                    // loop. Only pairs that were pushed successfully reach
                                    // paraList, so failed pairs stay unmarked and qualify again on
                                    // the next transfer.
                                    try
                                    {
                                        AppletMessageDALHelper.AddPushMessage(mes, userSession);

                                        paraList.Add(new { data.FCONTAINERID, data.FCUSTOMERID });
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.Info("推送自提信息失败：" + ex.Message);
                                    }
                                }

                                // The pushed mark is written per container and customer, covering
                                // all of that customer's links in the container, which is what the
                                // NOT EXISTS test in the push query checks.
                                if (paraList.Count > 0)
                                {
                                    //更新已推送数据
                                    string updateSql = @"
                                UPDATE B
                                SET B.FISPUSH = '1'
                                FROM T_SAL_CONTAINER_W B
                                INNER JOIN T_SAL_WAYBILL C ON C.FID = B.FWAYBILLID
                                WHERE B.FCONTAINERID = @FCONTAINERID
                                  AND C.FCUSTOMERID = @FCUSTOMERID";

                                    // Passing a list makes Dapper execute the update once per
                                    // element, binding FCONTAINERID and FCUSTOMERID from each
                                    // anonymous object.
                                    conn.Execute(updateSql, paraList);
                                }
                            }
                            #endregion
                        }
                        else if (batchDeliveryOrder.OperationType == "取消自提")
                        {
                            #region 取消自提重置推送状态
                            // ROW_NUMBER partitioned by container and customer keeps one row per
                            // pair, so each pair is reset once. Unlike the push query, it does not
                            // require an OpenId or an existing pushed mark.
                            string queryData = @"
                        ;WITH ResetData AS
                        (
                            SELECT
                                A.FID AS FCONTAINERID,
                                C.FCUSTOMERID,
                                ROW_NUMBER() OVER (
                                    PARTITION BY A.FID, C.FCUSTOMERID
                                    ORDER BY C.FID
                                ) AS RN
                            FROM T_SAL_CONTAINER A
                            LEFT JOIN T_SAL_CONTAINER_W B ON B.FCONTAINERID = A.FID
                            LEFT JOIN T_SAL_WAYBILL C ON C.FID = B.FWAYBILLID
                            LEFT JOIN T_BD_CUSTOMER D ON D.FID = C.FCUSTOMERID
                            LEFT JOIN T_SAL_Deliver E ON E.FNUMBER = C.FNUMBER
                            LEFT JOIN T_BD_COMPANY G ON G.FID = D.FCOMPANY
                            WHERE E.FID IN @IdList
                              AND ISNULL(G.FSHORTNAME, '') = 'ST'
                        )
                        SELECT
                            FCONTAINERID,
                            FCUSTOMERID
                        FROM ResetData
                        WHERE RN = 1
                        ";

                            // As in the push branch, the orders are identified by the ids that
                            // were actually queried.
                            List<dynamic> dataList = conn.Query<dynamic>(queryData, new { IdList = ids }).ToList();
                            if (dataList != null && dataList.Count > 0)
                            {
                                //更新已推送数据
                                string updateSql = @"
                            UPDATE B
                            SET B.FISPUSH = '0'
                            FROM T_SAL_CONTAINER_W B
                            INNER JOIN T_SAL_WAYBILL C ON C.FID = B.FWAYBILLID
                            WHERE B.FCONTAINERID = @FCONTAINERID
                              AND C.FCUSTOMERID = @FCUSTOMERID";

                                // Clearing the mark to '0' for every link of the pair lets a later
                                // transfer to self-pickup notify the customer again; Dapper runs
                                // this once per returned row.
                                conn.Execute(updateSql, dataList);
                            }
                            #endregion
                        }
                    }

                    // Log entries are written only when the update changed at least one row, and
                    // one entry is created for each queried order rather than for each changed
                    // row.
                    if (result)
                    {
                        List<string> nos = deliveryOrders.Select(s => s.Number).ToList();
                        //记录操作日志
                        List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
                        foreach (var item in deliveryOrders)
                        {
                            // OperateType and Contents both embed the caller-supplied
                            // OperationType text, so the log wording follows whichever operation
                            // was requested.
                            OperationLogModel operationLogModel = new OperationLogModel()
                            {
                                UserId = userSession.UserId,
                                BillId = item.Id,
                                TableName = DBTableName.Deliver,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = "派送订单" + batchDeliveryOrder.OperationType,
                                Contents = string.Format("运单{0}" + batchDeliveryOrder.OperationType + "成功", item.Number),
                                JsonData = "",
                                Remarks = "",
                            };
                            operationLogModels.Add(operationLogModel);
                        }
                        logger.Info("派送订单" + batchDeliveryOrder.OperationType + "成功，参数：" + SerializeWithoutToken(batchDeliveryOrder) + ",查询得到信息：" + Newtonsoft.Json.JsonConvert.SerializeObject(deliveryOrders));
                        // The operation log is written on the still-open connection, with null
                        // passed as the third argument.
                        CommonDALHelper.WriteOperateLog_D(operationLogModels, conn, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the validation exceptions above, is logged with the
                // request and the queried orders and then rethrown to the caller; deliveryOrders
                // is still empty if the failure came before the select.
                logger.Info("地派订单" + batchDeliveryOrder.OperationType + "失败，参数：" + SerializeWithoutToken(batchDeliveryOrder) + ",查询得到信息：" + Newtonsoft.Json.JsonConvert.SerializeObject(deliveryOrders) + ",错误：" + ex.Message);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Produces compact JSON of the request for log messages, leaving out the Token property.
        /// </summary>
        private static string SerializeWithoutToken(BatchDeliveryOrder batchDeliveryOrder)
        {
            // JObject.FromObject cannot take null, so a null request is serialized directly, which
            // yields the text "null".
            if (batchDeliveryOrder == null)
                return Newtonsoft.Json.JsonConvert.SerializeObject(batchDeliveryOrder);
            Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.FromObject(batchDeliveryOrder);
            // Removing the property by name keeps the token value out of both the success and
            // failure log lines.
            json.Remove("Token");
            return json.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
