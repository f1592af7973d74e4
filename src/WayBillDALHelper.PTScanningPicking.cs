/*
 * Moves the waybills and parcels of group-buying orders one status forward. From comma-separated
 * group IDs and a target status, it derives the status the group's main waybill must currently
 * have, then finds the groups whose main waybill has that status and whose parcels have express
 * numbers. Inside one transaction it updates those groups' parcels, their main waybills and the
 * child waybills combined into them. Groups that do not qualify are listed by main waybill number
 * in the returned message. The code is 206 for partial success, success when every ID qualifies,
 * and fail when none does.
 */
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Ocsp;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Transactions;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using static log4net.Appender.RollingFileAppender;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// ids must be comma-separated long values, or long.Parse throws before any update is made.
        /// </summary>
        public static HttpResponseModel PTScanningPicking(WayBillModel wayBillModel, UserSession userSession)
        {
            HttpResponseModel result = new HttpResponseModel();
            // The code starts as fail and stays that way when no group qualifies.
            result.code = HttpResponseCode.Fail;

            if (string.IsNullOrEmpty(wayBillModel.ids))
            {
                throw new Exception("请传入拼团ID");
            }
            if (string.IsNullOrEmpty(wayBillModel.Status))
            {
                throw new Exception("请传入运单状态");
            }

            try
            {
                string fevent = "";
                // Maps the target status to the status the main waybill must already have. "已出货"
                // requires "待出货", and "待出货" requires "待拣货". Any other target throws before the
                // database is touched.
                switch (wayBillModel.Status)
                {
                    case "已出货":
                        fevent = "待出货";
                        break;
                    case "待出货":
                        fevent = "待拣货";
                        break;
                    default:
                        throw new Exception("找不到该状态的前置状态");
                }


                //根据拼团ID信息查询对应的快递单信息
                var sql = $@"
                SELECT t8.FEXPRESSNO, t8.FID AS FEXPRESSID, t8.FSTATUS AS KDZT ,t5.FSTATUS FJZT , t5.FNUMBER TDDH,t0.FID as Id
                FROM  T_SAL_GROUPBUYING t0
                LEFT JOIN  T_SAL_GROUPCUSTOMER t01 ON t01.FGROUPID = t0.FID
                LEFT JOIN  T_SAL_WAYBILL t5 ON t0.FWAYBILLID = t5.FID
                LEFT JOIN  T_SAL_WAYBILL t6 ON t0.FWAYBILLID = t6.FCOMBINENO AND t6.FCUSTOMERID = t01.FCUSTOMERID
                LEFT JOIN  T_SAL_WAYBILL_E t7 ON t6.FID = t7.FWAYBILLID
                LEFT JOIN  T_SAL_DELIVERYEXPRESS t8 ON t8.FID = t7.FEXPRESSID
                WHERE  t0.FID in @Ids AND t8.FEXPRESSNO IS NOT NULL AND t5.FSTATUS = @Status";
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var ids = wayBillModel.ids.Split(',').Select(long.Parse).ToArray();
                    // Returns one row per parcel that has an express number, but only for groups
                    // whose main waybill (t5) is in the required prior status. A group with
                    // several customers' parcels yields several rows.
                    var list = conn.Query(sql, new { Ids = ids, Status = fevent }).ToList();
                    // For example, requested IDs 5,7,9 with rows only for groups 5 and 9 give
                    // successIds [5,9] and failIds [7].
                    var successIds = list.Select(r => (long)r.Id).GroupBy(g => g).Select(g => g.Key).ToList();
                    var successZydh = list.Select(r => (string)r.TDDH).GroupBy(g => g).Select(g => g.Key).ToList();
                    var failIds = ids.Where(id => !successIds.Contains(id)).ToArray();

                    sql = $@"
                        SELECT t5.FNUMBER TDDH
                        FROM  T_SAL_GROUPBUYING t0
                        LEFT JOIN  T_SAL_WAYBILL t5 ON t0.FWAYBILLID = t5.FID
                        WHERE  t0.FID in @Ids";
                    // The LEFT JOIN returns a row for each failed group that exists. Null or blank
                    // waybill numbers are dropped from the message text.
                    var failList = conn.Query(sql, new { Ids = failIds }).ToList();
                    var failZydh = string.Join(",", failList.Select(r => r.TDDH?.ToString()).Where(x => !string.IsNullOrWhiteSpace(x)));

                    if (list.Any())
                    {
                        var fexpressno = list.Select(x => x.FEXPRESSNO).ToList();

                        var expressStatus = "";
                        // Parcel status follows the target: "待出货" sets parcels to "已拣货", and "已出货"
                        // sets them to "已出货".
                        switch (wayBillModel.Status)
                        {
                            case "待出货":
                                expressStatus = "已拣货";
                                break;
                            case "已出货":
                                expressStatus = "已出货";
                                break;
                            default:
                                throw new Exception("找不快递修改的状态");
                        }
                        // The connection is opened explicitly because BeginTransaction needs an
                        // open connection. The Dapper queries above open and close it on their
                        // own.
                        conn.Open();
                        var transaction = conn.BeginTransaction();
                        //修改快递状态
                        if (fexpressno.Any())
                        {
                            // The parcel update and the waybill update run in one transaction, so
                            // a failure in the second leaves the parcels unchanged.
                            var sqldeli = @"
                                UPDATE T_SAL_DELIVERYEXPRESS 
                                SET FSTATUS = @Status 
                                WHERE FID IN @FEXPRESSID";
                            conn.Execute(sqldeli, new { Status = expressStatus, FEXPRESSID = list.Select(x => x.FEXPRESSID).ToList() }, transaction);
                        }

                        //根据拼团ID信息查询对应的运单编号
                        sql = $@"
                            SELECT t6.FNUMBER AS ZYDH
                            FROM  T_SAL_GROUPBUYING t0
                            LEFT JOIN  T_SAL_WAYBILL t6 ON t0.FWAYBILLID = t6.FCOMBINENO
                            WHERE  t0.FID in @Ids";
                        // Finds child waybills whose FCOMBINENO points at a successful group's
                        // main waybill. The query runs inside the transaction.
                        var list2 = conn.Query(sql, new { Ids = successIds }, transaction).ToList();
                        var zydh = list2.Select(r => (string)r.ZYDH).GroupBy(g => g).Select(g => g.Key).ToList();
                        // Main and child waybill numbers are merged so that both levels receive
                        // the target status in one UPDATE.
                        zydh.AddRange(successZydh);
                        //更新运单状态
                        var sqlway = @"
                                UPDATE T_SAL_WAYBILL 
                                SET FSTATUS = @Status 
                                WHERE FNUMBER IN @FNUMBER";
                        conn.Execute(sqlway, new { Status = wayBillModel.Status, FNUMBER = zydh }, transaction);
                        transaction.Commit();

                        // The result is partial only when some non-qualifying ID matched a group
                        // row. Unknown IDs leave failList empty, and the call then reports full
                        // success.
                        if (failList.Any())
                        {
                            result.code = 206;
                            result.msg = $"部分转{wayBillModel.Status}成功，下面运单非{fevent}不能{wayBillModel.Status}：{failZydh}";
                        }
                        else
                        {
                            result.code = HttpResponseCode.Success;
                            result.msg = $"出货成功";
                        }
                    }
                    else
                    {
                        // No group qualified, so nothing was updated and the code stays fail.
                        result.msg = $"转{wayBillModel.Status}失败，下面运单非{fevent}不能{wayBillModel.Status}：{failZydh}";
                    }
                }

            }
            catch (Exception ex)
            {
                // Any error, including a rolled-back update, reaches the caller as an exception,
                // so result is returned only on normal completion.
                throw ex;
            }


            return result;
        }
    }
}
