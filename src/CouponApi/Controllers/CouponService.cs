/*
 * Hands out one coupon to a user inside a database transaction, with two layers of concurrency
 * control. AcquireCouponAsync first takes an in-process semaphore keyed by coupon id.
 * ProcessAcquisition then reads the coupon row under an update lock, checks status, stock, expiry,
 * claimant limit and duplicates, and decrements stock with a version-guarded UPDATE before
 * inserting the customer's coupon row. Every failure becomes an error HttpResponseModel rather
 * than an exception. All SQL runs on the single connection opened in the constructor and closed in
 * Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Newtonsoft.Json;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;

namespace CouponApi.Controllers
{
    public class CouponService : IDisposable
    {
        /// <summary>
        /// Shared by every instance, so callers for the same coupon queue behind one semaphore of
        /// capacity 1. Entries are added by GetOrAdd and nothing in this class removes them.
        /// </summary>
        private static readonly ConcurrentDictionary<int, SemaphoreSlim> Locks = new ConcurrentDictionary<int, SemaphoreSlim>();
        /// <summary>
        /// Opened in the constructor and reused by every command and transaction of this instance
        /// until Dispose.
        /// </summary>
        private readonly SqlConnection _connection;
        public CouponService()
        {
            
            _connection = new SqlConnection(ConfigHelper.GetDBConnectionValue());
            _connection.Open();
        }
        /// <summary>
        /// Waits up to 10 seconds for the coupon's semaphore, runs the acquisition, and converts
        /// any thrown exception into a SYSTEM_ERROR response.
        /// </summary>
        public async Task<HttpResponseModel> AcquireCouponAsync(AcquireRequest request)
        {
            var response = new HttpResponseModel();
            var couponLock = GetOrCreateLock(request.couponId);
            bool acquired = false;

            try
            {
                // On timeout acquired stays false, so the finally block skips Release and no slot
                // is freed that was never taken.
                acquired = await couponLock.WaitAsync(TimeSpan.FromSeconds(10));
                if (!acquired)
                {
                    return ErrorResponse("领取超时，请稍后再试", "TIMEOUT");
                }

                return await ProcessAcquisition(request);
            }
            catch (Exception ex)
            {
                return ErrorResponse($"系统错误: {ex.Message}", "SYSTEM_ERROR");
            }
            finally
            {
                if (acquired)
                {
                    couponLock.Release();
                }
            }
        }
        private SemaphoreSlim GetOrCreateLock(int couponId)
        {
            // GetOrAdd may run the factory more than once under a race, but only one semaphore is
            // stored and returned for a given id.
            return Locks.GetOrAdd(couponId, id => new SemaphoreSlim(1, 1));
        }

        /// <summary>
        /// code 1 marks failure; the machine-readable errorCode goes into data.error and the
        /// message into msg.
        /// </summary>
        private HttpResponseModel ErrorResponse(string message, string errorCode)
        {
            return new HttpResponseModel
            {
                code = 1,
                count = 0,
                data = new { error = errorCode },
                msg = message
            };
        }

        /// <summary>
        /// count mirrors whether data is present: 1 with a payload, 0 without.
        /// </summary>
        private HttpResponseModel SuccessResponse(object data = null, string message = "领取成功")
        {
            return new HttpResponseModel
            {
                code = 0,
                count = data == null ? 0 : 1,
                data = data,
                msg = message
            };
        }

        /// <summary>
        /// Early error returns leave the transaction uncommitted, so disposing it at the end of the
        /// using block rolls it back.
        /// </summary>
        private async Task<HttpResponseModel> ProcessAcquisition(AcquireRequest request)
        {
       
            using (var transaction = _connection.BeginTransaction())
            {
                try
                {
                    // The UPDLOCK read holds the coupon row until commit or rollback, blocking
                    // other transactions that try to lock it.
                    var coupon = await GetCouponWithLockAsync(request.couponId, transaction);
                    if (coupon == null) 
                    {
                        return ErrorResponse("优惠券不存在", "NOT_FOUND");
                    }

                    if (coupon.AuditStatus == 0) return ErrorResponse("优惠券未启用", "DISABLED");

                    // Number arrives as the string form of a long, for example "0", which is
                    // rejected here.
                    if (Convert.ToInt32(coupon.Number) <= 0) return ErrorResponse("优惠券库存不足", "OUT_OF_STOCK");

                    // EndDate was produced by DateTime.ToString in the current culture and is
                    // parsed back with the same culture. An EndDate of yesterday is rejected, and
                    // a null or blank EndDate never expires.
                    if (!string.IsNullOrWhiteSpace(coupon.EndDate) && Convert.ToDateTime(coupon.EndDate) < DateTime.Now) return ErrorResponse("优惠券已过期", "OUT_OF_DATE");
                    // A null ClaimantLimit, from a DBNull column, matches neither branch, and
                    // neither does any other value. In those cases no claimant check applies; only
                    // the empty string restricts the coupon to its CustomerId.
                    if (coupon.ClaimantLimit == "newcustomer")
                    {
                        var IsNewCustomer = await IsNewCustomerAsync(request.userId, transaction);
                        if (!IsNewCustomer)
                        {
                            return ErrorResponse("该优惠券仅限新客领取", "NOT_NEW_CUSTOMER");
                        }
                    }
                    else if (coupon.ClaimantLimit == "" && coupon.CustomerId != request.userId)
                    {
                        return ErrorResponse("不符合领取该优惠券的条件", "NOT_ELIGINLR");
                    }
                    //判断优惠券使用期限
                    if (coupon.UseTimeLimit == "ActivitiesCoupon")
                    {
                        coupon.BegDate = coupon.BegDate;
                        coupon.EndDate = coupon.EndDate;
                    }
                    else if (coupon.UseTimeLimit == "UsefulLife")
                    {
                       // The validity window starts at the claim time. With UsefulLife 30, BegDate
                       // is now and EndDate is now plus 30 days, both as current-culture strings.
                       long days = Convert.ToInt64(coupon.UsefulLife);
                       coupon.BegDate = DateTime.Now.ToString();
                       coupon.EndDate=DateTime.Now.AddDays(days).ToString();
                    }
                    // A user may hold each coupon only once. This check runs inside the same
                    // transaction that will insert the record.
                    var hasAcquired = await HasUserAcquiredCouponAsync(request.userId, request.couponId, transaction);
                    if (hasAcquired)
                    {
                        return ErrorResponse("您已领取过此优惠券", "ALREADY_ACQUIRED");
                    }

                    // Passes the Version read under the lock. The UPDATE only succeeds if that
                    // version is still current and stock is positive.
                    var stockReduced = await UpdateStockAsync(request.couponId, 
                       Convert.ToInt32(coupon.Version), transaction);
                    if (!stockReduced)
                    {
                        return ErrorResponse("操作冲突，请重试", "CONCURRENCY_CONFLICT");
                    }

                    // The dates come from the coupon as adjusted above, either its own window or
                    // the UsefulLife window.
                    var customerCoupon = new CustomerCouponModel
                    {
                        CouponId = Convert.ToInt64(request.couponId),
                        CustomerId = Convert.ToInt64(request.userId),
                        BegDate=coupon.BegDate,
                        EndDate=coupon.EndDate,
                        CreaterId=Convert.ToInt64(request.userId),
                    };
                    // Stock is already decremented at this point, so a failed insert must roll
                    // back to restore it.
                    var created = await CreateUserCouponAsync(customerCoupon, transaction);
                    if (!created)
                    {
                        transaction.Rollback();
                        return ErrorResponse("领取记录创建失败", "RECORD_FAILED");
                    }

                    transaction.Commit();
                    // receivedTime is in UTC, while the stored dates use local DateTime.Now.
                    return SuccessResponse(new
                    {
                        receivedTime = DateTime.UtcNow
                    });
                }
                catch (Exception ex)
                {
                    // Rollback covers failures from any step, including a SafeGetField type
                    // mismatch or a date conversion error.
                    transaction.Rollback();
                    return ErrorResponse($"领取失败: {ex.Message}", "TRANSACTION_ERROR");
                }
            }
        }

        /// <summary>
        /// Treats a user as new when there are zero rows for them in T_SAL_DELIVERYEXPRESS; any
        /// existing row makes the result false.
        /// </summary>
        private async Task<bool> IsNewCustomerAsync(int userId, SqlTransaction transaction)
        {
            const string userTagsSql = @"
                SELECT COUNT(1) 
                FROM T_SAL_DELIVERYEXPRESS 
                WHERE FCUSTOMERID = @UserId ";
            using (var command = new SqlCommand(userTagsSql, _connection, transaction))
            {
                command.Parameters.AddWithValue("@UserId", userId);
                var count = (int)await command.ExecuteScalarAsync();
                return count == 0;
            }

        }

        /// <summary>
        /// Builds the model by column position 0 to 19, so the table's column order must match
        /// fieldNames. Version is instead looked up by column name.
        /// </summary>
        private async Task<CouponInfoModel> GetCouponWithLockAsync(int couponId, SqlTransaction transaction)
        {
            // 定义所有字段名
            var fieldNames = new[]
            {
                "Id", "Name", "CouponAmount", "CurrencyId", "BegDate", "EndDate",
                "UseRestriction", "LimitAmount", "UsefulLife", "ClaimantLimit",
                "Number", "AuditStatus", "CreaterId", "CreateDate", "ModifierId",
                "ModifyDate", "UseTimeLimit", "CustomerId", "CompanyId", "InitialNumber", "Version"
            };

            const string sql = @"
                SELECT TOP 1 * 
                FROM T_BD_COUPONINFO WITH (UPDLOCK, ROWLOCK) 
                WHERE FId = @Id";

            using (var command = new SqlCommand(sql, _connection, transaction))
            {
                command.Parameters.AddWithValue("@Id", couponId);
                using (var reader = await command.ExecuteReaderAsync())
                {
                    // Returns null when no row matches, which the caller reports as NOT_FOUND.
                    if (await reader.ReadAsync())
                    {
                        // 创建字段映射字典（使用系统名称）
                        var fieldValues = new Dictionary<string, object>();

                        // 读取所有字段值（使用系统名称）
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string fieldName = reader.GetName(i);
                            object fieldValue = reader.GetValue(i);

                            // 使用系统名称作为键
                            fieldValues[fieldName] = fieldValue;
                        }

                        // Each SafeGetField call requires the column's stored CLR type to be
                        // exactly T. For example, column 2 must hold a string or DBNull, or the
                        // cast throws.
                        return new CouponInfoModel
                        {
                            Id = SafeGetField<long>(reader, 0, fieldNames[0]),
                            Name = SafeGetField<string>(reader, 1, fieldNames[1]),
                            CouponAmount = Convert.ToDecimal(SafeGetField<string>(reader, 2, fieldNames[2])),
                            CurrencyId = SafeGetField<long>(reader, 3, fieldNames[3]),
                            BegDate = SafeGetField<DateTime?>(reader, 4, fieldNames[4])?.ToString(),
                            EndDate = SafeGetField<DateTime?>(reader, 5, fieldNames[5])?.ToString(),
                            UseRestriction = SafeGetField<string>(reader, 6, fieldNames[6]),
                            LimitAmount = SafeGetField<decimal>(reader, 7, fieldNames[7]),
                            UsefulLife = SafeGetField<long>(reader, 8, fieldNames[8]),
                            ClaimantLimit = SafeGetField<string>(reader, 9, fieldNames[9]),
                            Number=SafeGetField<long>(reader, 10, fieldNames[10]).ToString(),
                            AuditStatus = SafeGetField<long>(reader, 11, fieldNames[11]),
                            CreaterId = SafeGetField<long>(reader, 12, fieldNames[12]),
                            CreateDate = SafeGetField<DateTime>(reader, 13, fieldNames[13]).ToString(),
                            ModifierId = SafeGetField<long>(reader, 14, fieldNames[14]),
                            ModifyDate = SafeGetField<DateTime>(reader, 15, fieldNames[15]).ToString(),
                            UseTimeLimit = SafeGetField<string>(reader, 16, fieldNames[16]),
                            CustomerId = SafeGetField<long>(reader, 17, fieldNames[17]),
                            CompanyId = SafeGetField<string>(reader, 18, fieldNames[18]),
                            InitialNumber=SafeGetField<long>(reader, 19, fieldNames[19]).ToString(),
                            Version = fieldValues["FVERSION"].ToLong()
                        };
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns default(T) for DBNull, so a null numeric column reads as 0 and a null string as
        /// null. Otherwise it casts the boxed value directly, with no conversion.
        /// </summary>
        private T SafeGetField<T>(SqlDataReader reader, int index, string fieldName)
        {
            object value = reader[index];

            try
            {
                if (value == DBNull.Value)
                    return default(T);

                // An unboxing cast such as a boxed int to long throws InvalidCastException; the
                // catch below wraps it.
                return (T)value;
            }
            catch (Exception e)
            {
                string actualType = value?.GetType().ToString() ?? "DBNull";
                string errorMsg = $"读取字段 '{fieldName}' (索引={index}) 出错。期望类型：{typeof(T).Name}，实际类型：{actualType}。错误信息：{e.Message}";

                // The message records field name, index, expected and actual type, and the
                // original exception is kept as the inner exception.
                throw new Exception(errorMsg, e);
            }
        }
        /// <summary>
        /// Counts existing claim rows for this user and coupon pair; one or more counts as already
        /// claimed.
        /// </summary>
        private async Task<bool> HasUserAcquiredCouponAsync(int userId, int couponId, SqlTransaction transaction)
        {
            const string sql = @"
                SELECT COUNT(1) 
                FROM T_BD_CUSTOMER_COUPON 
                WHERE FCUSTOMERID = @UserId AND FCouponId = @CouponId";

            using (var command = new SqlCommand(sql, _connection, transaction))
            {
                command.Parameters.AddWithValue("@UserId", userId);
                command.Parameters.AddWithValue("@CouponId", couponId);

                var count = (int)await command.ExecuteScalarAsync();
                return count > 0;
            }
        }

        /// <summary>
        /// Optimistic concurrency check. With stored FNUMBER 5 and FVersion 7 and a currentVersion
        /// of 7, the row becomes 4 and 8 and affected is 1. A stale version or zero stock matches
        /// no row, affected is 0, and the caller reports a conflict.
        /// </summary>
        private async Task<bool> UpdateStockAsync(int couponId, int currentVersion, SqlTransaction transaction)
        {
            const string sql = @"
                UPDATE T_BD_COUPONINFO 
                SET 
                    FNUMBER = FNUMBER - 1,
                    FVersion = FVersion + 1
                WHERE 
                    FId = @CouponId 
                    AND FVersion = @CurrentVersion
                    AND FNUMBER > 0";

            using (var command = new SqlCommand(sql, _connection, transaction))
            {
                command.Parameters.AddWithValue("@CouponId", couponId);
                command.Parameters.AddWithValue("@CurrentVersion", currentVersion);

                var affected = await command.ExecuteNonQueryAsync();
                return affected == 1;
            }
        }
        /// <summary>
        /// Inserts the claim row; success requires exactly one affected row.
        /// </summary>
        private async Task<bool> CreateUserCouponAsync(CustomerCouponModel customerCouponModel, SqlTransaction transaction)
        {
            const string sql = @"
                INSERT INTO T_BD_CUSTOMER_COUPON (FCUSTOMERID, FCouponId, FCREATEDATE,FBEGDATE,FENDDATE)
                VALUES (@UserId, @CouponId, @CreatDate,@BegDate,@EndDate)";

            using (var command = new SqlCommand(sql, _connection, transaction))
            {
                command.Parameters.AddWithValue("@UserId", customerCouponModel.CustomerId);
                command.Parameters.AddWithValue("@CouponId", customerCouponModel.CouponId);
                // The creation timestamp is taken here at insert time in local time, not from the
                // model.
                command.Parameters.AddWithValue("@CreatDate", DateTime.Now);
                command.Parameters.AddWithValue("@BegDate", customerCouponModel.BegDate);
                command.Parameters.AddWithValue("@EndDate", customerCouponModel.EndDate);
                var affected = await command.ExecuteNonQueryAsync();
                return affected == 1;
            }
        }
        /// <summary>
        /// Closes and disposes the shared connection; the instance cannot run further acquisitions
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            _connection?.Close();
            _connection?.Dispose();
        }
    }
}
