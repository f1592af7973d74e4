/*
 * Data-access helpers for a waybill intercept table, the remarks column of the waybill table, and
 * short-lived signatures that gate an image-lookup call. Each database method opens its own
 * SqlConnection from ConfigHelper, runs Dapper queries with bound parameters, and rethrows any
 * failure as a new Exception carrying only the message text. CreateSeeImageSign and
 * CheckSeeImageSign share one ten-minute time bucket scheme and one keyed HMAC, so a sign made by
 * the first is accepted by the second until the following bucket ends. SeeImage must pass that
 * check before it asks TextMessageDeal for the waybill's images.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Stateless static methods; the only shared inputs are the connection string and the
    /// SeeImageSignKey setting read from ConfigHelper on each call.
    /// </summary>
    public class WayBillTwoDALHelper
    {

        /// <summary>
        /// 插入拦截单库
        /// </summary>
        /// <returns></returns>
        public static DALReturnModel InsertInterceptWaybill(UserSession userSession, InterceptWaybillModel interceptWaybillModel)
        {
            try
            {
                // Stays true unless some INSERT reports zero affected rows.
                var result = true;
                if (string.IsNullOrWhiteSpace(interceptWaybillModel.WaybillNumber))
                {
                    throw new Exception("请传入运单号");
                }
                if (string.IsNullOrWhiteSpace(interceptWaybillModel.Reason))
                {
                    throw new Exception("请写明原因");
                }
                // CreateUserId is nullable, so both null and 0 are rejected.
                if (interceptWaybillModel.CreateUserId == 0 || !interceptWaybillModel.CreateUserId.HasValue)
                {
                    throw new Exception("请传入创建人Id");
                }
                // Waybill numbers arrive as one newline-separated block; any line-ending style is
                // split, entries are trimmed, and blank lines dropped. For example "A1\r\n  B2
                // \n\n" gives ["A1", "B2"]. The earlier whitespace check guarantees at least one
                // entry remains.
                var waybills = interceptWaybillModel.WaybillNumber
                    .Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                   .Select(x => x.Trim())
                   .Where(x => !string.IsNullOrEmpty(x))
                   .ToList();

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Dapper expands IN @Numbers into one parameter per list item, so the whole
                    // batch is checked in one round trip.
                    var existSql = $@"SELECT FWaybillNumber as WaybillNumber
                            FROM T_SAL_WAYBILL_Intercept WHERE FWaybillNumber IN @Numbers ";
                    var existWaybills = conn
                        .Query<InterceptWaybillModel>(existSql, new { Numbers = waybills })
                        .ToList();
                    // Any already-stored number rejects the whole batch before anything is
                    // inserted, and the message lists every conflicting number joined by commas.
                    // Numbers repeated within the input itself are not compared with one another
                    // here.
                    if (existWaybills.Count > 0)
                    {
                        string conflictNumbers = string.Join(",", existWaybills.Select(x => x.WaybillNumber));
                        throw new Exception("以下运单已经重复添加了" + conflictNumbers);
                    }

                    var failMessage = "";
                    var failCount = 0;
                    foreach (var item in waybills)
                    {
                        // The caller's model is reused as the parameter object, so WaybillNumber
                        // is overwritten with each entry and holds the last one when the method
                        // returns.
                        interceptWaybillModel.WaybillNumber = item;
                        //拼接插入参数
                        var searchModel = CommonFunctionHelper.GetSearchFormate<InterceptWaybillModel>(interceptWaybillModel);
                        //插入
                        var sql = string.Format(@"INSERT INTO   T_SAL_WAYBILL_Intercept  {0} VALUES  {1}", searchModel.InsertField, searchModel.InsertValue);
                        // Each row is inserted separately with no transaction, so earlier rows
                        // stay stored even if a later one fails.
                        var execute = conn.Execute(sql, interceptWaybillModel);
                        // Execute returns the affected-row count; zero marks that number as failed
                        // without stopping the loop.
                        if (execute == 0)
                        {
                            failMessage += $"运单{item}插入失败，";
                            failCount++;
                            result = false;
                        }
                    }
                    return new DALReturnModel
                    {
                        result = result,
                        failMsg = failMessage,
                        failCount = failCount
                    };
                }
            }
            catch (Exception ex)
            {
                // Validation messages and database errors both reach the caller as a plain
                // Exception with the original message only.
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// 查询拦截单库数据
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="interceptWaybillModel"></param>
        /// <returns></returns>
        public static List<InterceptWaybillModel> QueryInterceptWaybill(UserSession userSession, InterceptWaybillModel interceptWaybillModel)
        {
            try
            {
                List<InterceptWaybillModel> results = new List<InterceptWaybillModel>();
                List<string> waybills = new List<string>();
                // Starts from an always-true condition so the optional number filter can be
                // appended.
                var searchCondition = "where 1=1";
                // With no numbers supplied, no filter is added and every intercept row is
                // returned; the empty Numbers list is then bound but not referenced.
                if (!string.IsNullOrWhiteSpace(interceptWaybillModel.WaybillNumber))
                {
                    waybills = interceptWaybillModel.WaybillNumber
                        .Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                       .Select(x => x.Trim())
                       .Where(x => !string.IsNullOrEmpty(x))
                       .ToList();
                    searchCondition += $@"and FWaybillNumber IN @Numbers ";
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The LEFT JOIN keeps intercept rows whose creator has no staff record,
                    // leaving CreateUserName null. CONVERT style 120 into VARCHAR(19) yields text
                    // such as "yyyy-mm-dd hh:mi:ss", and rows come newest first.
                    var sql = string.Format(@"SELECT a.FID as Id, FWaybillNumber as WaybillNumber ,FReason as Reason,FCreateUserId as CreateUserId ,b.FNAME as CreateUserName, CONVERT(VARCHAR(19), a.FCreateDate, 120) AS CreateDate
                      FROM T_SAL_WAYBILL_Intercept  a  
                      LEFT JOIN T_BD_STAFF b ON a.FCreateUserId =b.FID 
                      {0}
                      ORDER BY a.FCreateDate DESC ", searchCondition);
                    results = conn.Query<InterceptWaybillModel>(sql, new { Numbers = waybills }).ToList();
                    return results;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("查询失败,错误：" + ex.Message);
            }

        }


        /// <summary>
        /// 提供的查看图片内部接口
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="seeImageModel"></param>
        /// <returns></returns>
        public static WxResponseModel SeeImage(UserSession userSession, SeeImageModel seeImageModel)
        {
            try
            {
                // A missing, expired or mismatched sign is reported with the same message.
                if (!CheckSeeImageSign(seeImageModel.WaybillNumber, seeImageModel.Sign))
                {
                    throw new Exception("请求过期请重新查询");
                }
                TextMessageDeal deal = new TextMessageDeal();
                WxResponseModel resultMsg = new WxResponseModel();
                // "GetImage" selects the image lookup inside GetWaybillInfo; the call passes no
                // further argument.
                resultMsg = deal.GetWaybillInfo(seeImageModel.WaybillNumber, userSession, "GetImage", null);
                // Content and images are copied onto the caller's request model as well as
                // returned.
                seeImageModel.Content = resultMsg.Content;
                seeImageModel.Images = resultMsg.ImageList;
                return resultMsg;
            }
            catch (Exception ex)
            {
                throw new Exception("查询失败,错误：" + ex.Message);
            }
        }

        /// <summary>
        /// The sign is the first 10 hex characters of HMAC(bucket + waybill number), where bucket
        /// is the current ten-minute slot from GetTenMinuteBucket.
        /// </summary>
        public static string CreateSeeImageSign(string waybillNumber)
        {
            string bucket = GetTenMinuteBucket();
            return GetSeeImageHmac(bucket + waybillNumber).Substring(0, 10);
        }

        public static bool CheckSeeImageSign(string waybillNumber, string sign)
        {
            // Blank input never matches, so no HMAC is computed for it.
            if (string.IsNullOrWhiteSpace(waybillNumber) || string.IsNullOrWhiteSpace(sign))
            {
                return false;
            }

            // This repeats GetTenMinuteBucket's rounding; both must keep the same eight-hour
            // offset and format or freshly created signs stop matching.
            DateTime nowMy = DateTime.UtcNow.AddHours(8);
            DateTime curBucketTime = new DateTime(
                nowMy.Year,
                nowMy.Month,
                nowMy.Day,
                nowMy.Hour,
                (nowMy.Minute / 10) * 10,
                0
            );

            // Accepting the previous slot too gives each sign a lifetime of 10 to 20 minutes. A
            // sign made at 14:58 (slot 1450) still passes at 15:09 (current 1500, previous 1450)
            // but fails at 15:10 (current 1510, previous 1500).
            DateTime prevBucketTime = curBucketTime.AddMinutes(-10);

            string curBucket = curBucketTime.ToString("yyyyMMddHHmm");
            string prevBucket = prevBucketTime.ToString("yyyyMMddHHmm");

            // 当前桶
            string curSign = GetSeeImageHmac(curBucket + waybillNumber).Substring(0, 10);
            // The comparison ignores case, so a sign in upper-case hex also matches the lower-case
            // HMAC output.
            if (string.Equals(sign, curSign, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // 上一个桶
            string prevSign = GetSeeImageHmac(prevBucket + waybillNumber).Substring(0, 10);
            return string.Equals(sign, prevSign, StringComparison.OrdinalIgnoreCase);
        }






        /// <summary>
        /// 获取10分钟区间
        /// </summary>
        /// <returns></returns>
        public static string GetTenMinuteBucket()
        {
            // Time is taken as UTC shifted eight hours ahead so the result does not depend on the
            // server's local zone.
            DateTime now = DateTime.UtcNow.AddHours(8);
            // Integer division floors the minute to its slot: minute 37 gives 37/10*10 = 30, so
            // 14:37 becomes a stamp ending "1430" in yyyyMMddHHmm form.
            DateTime bucketTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, (now.Minute / 10) * 10, 0);
            return bucketTime.ToString("yyyyMMddHHmm");
        }

        /// <summary>
        /// 以配置项SeeImageSignKey为密钥计算查看图片签名(HMAC-SHA256)
        /// </summary>
        private static string GetSeeImageHmac(string input)
        {
            // The key is read from configuration on every call, so a changed setting takes effect
            // immediately and invalidates signs made with the old key.
            using (var hmac = new System.Security.Cryptography.HMACSHA256(Encoding.UTF8.GetBytes(ConfigHelper.GetConfigValue("SeeImageSignKey"))))
            {
                // The 32-byte hash becomes 64 lower-case hex characters once BitConverter's dashes
                // are removed; callers keep the first 10.
                return BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// 计算md5
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string GetMd5(string input)
        {
            // Returns the 32-character lower-case hex MD5 digest of the UTF-8 bytes of input.
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(input);
                byte[] hash = md5.ComputeHash(bytes);
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (byte b in hash)
                {
                    // "x2" pads each byte to two lower-case hex digits, so 0x0A becomes "0a".
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }



        /// <summary>
        /// 删除拦截单数据（单个或批量删除）
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="interceptWaybillModel"></param>
        /// <returns></returns>
        public static DALReturnModel DeletInterceptWaybill(UserSession userSession, InterceptWaybillModel interceptWaybillModel)
        {
            try
            {
                DALReturnModel dALReturnModel = new DALReturnModel();
                List<InterceptWaybillModel> results = new List<InterceptWaybillModel>();
                // An empty Ids list is rejected before connecting, so the IN clause is never built
                // from an empty list here.
                if (interceptWaybillModel.Ids == null || interceptWaybillModel.Ids.Count == 0)
                {
                    throw new Exception("请传入Ids");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var sql = string.Format(@"
                           DELETE FROM T_SAL_WAYBILL_Intercept WHERE FID IN @Ids
                        ");
                    // Dapper expands @Ids into one parameter per id; every matching row is deleted
                    // in one statement.
                    int result = conn.Execute(sql, new { Ids = interceptWaybillModel.Ids });
                    // result is true when at least one row was deleted, even if some requested ids
                    // did not exist.
                    if (result > 0)
                    {
                        dALReturnModel.result = true;
                    }
                    else
                    {
                        dALReturnModel.result = false;
                    }
                    return dALReturnModel;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 修改拦截单数据
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="interceptWaybillModel"></param>
        /// <returns></returns>
        public static DALReturnModel ModifyInterceptWaybill(UserSession userSession, InterceptWaybillModel interceptWaybillModel)
        {
            try
            {
                DALReturnModel dALReturnModel = new DALReturnModel();
                List<InterceptWaybillModel> results = new List<InterceptWaybillModel>();
                // Id is nullable, so both null and 0 are rejected.
                if (interceptWaybillModel.Id == 0 || !interceptWaybillModel.Id.HasValue)
                {
                    throw new Exception("请传入Id");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var sql = string.Format(@"
                           UPDATE  T_SAL_WAYBILL_Intercept SET FReason = @Reason WHERE FID = @Id
                        ");
                    // Only FReason is changed; the waybill number and creator are left as stored.
                    // Reason is not checked here, so a null value is sent as-is.
                    int result = conn.Execute(sql, new { Reason = interceptWaybillModel.Reason, Id = interceptWaybillModel.Id });
                    // result is false when no row has the given Id.
                    if (result > 0)
                    {
                        dALReturnModel.result = true;
                    }
                    else
                    {
                        dALReturnModel.result = false;
                    }
                    return dALReturnModel;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 反写运单备注信息
        /// </summary>
        /// <returns></returns>
        public static DALReturnModel UpdateWaybillRemark(UserSession userSession, UpdateWaybillRemark updateWaybillRemark)
        {
            try
            {
                DALReturnModel dALReturnModel = new DALReturnModel();
                List<InterceptWaybillModel> results = new List<InterceptWaybillModel>();
                // Same nullable-Id check as the intercept update; this Id refers to T_SAL_WAYBILL
                // rows.
                if (updateWaybillRemark.Id == 0 || !updateWaybillRemark.Id.HasValue)
                {
                    throw new Exception("请传入Id");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var sql = string.Format(@"
                           UPDATE  T_SAL_WAYBILL SET FRemarks = @Remarks WHERE FID = @Id
                        ");
                    // Only FRemarks is rewritten, replacing any previous remark entirely.
                    int result = conn.Execute(sql, new { Remarks = updateWaybillRemark.Remarks, Id = updateWaybillRemark.Id });
                    if (result > 0)
                    {
                        dALReturnModel.result = true;
                    }
                    else
                    {
                        // False means no waybill row matched the Id.
                        dALReturnModel.result = false;
                    }
                    return dALReturnModel;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
    }
}
