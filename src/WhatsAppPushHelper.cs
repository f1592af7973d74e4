/*
 * Works a queue of WhatsApp push messages in T_SAL_WAYBILL_WhatsAppPush, and each method opens its
 * own connection and transaction from ConfigHelper's connection string. A caller first claims one
 * pending message, which marks it pushed so it is not handed out again. It then reports the
 * outcome with that message's Id to either the failure or the success method. Failure appends a
 * timestamped reason and raises a fail counter, and success raises a success counter; neither
 * resets the push count. Each method rethrows any exception to its caller.
 */
using Dapper;
using System;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Model.BD.WhatsAppPushModel;

namespace MIROVIA.Services.LY.DAL
{
    public class WhatsAppPushHelper
    {
        /// <summary>
        /// 获取推送消息
        /// </summary>
        /// <returns></returns>
        public static WhatsAppPushMsgModel WhatsAppGetPushMsg()
        {
            WhatsAppPushMsgModel whatsAppPushMsg = new WhatsAppPushMsgModel();
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    conn.Open();
                    using (var transaction = conn.BeginTransaction())
                    {
                        // UPDLOCK holds the chosen row until commit and READPAST skips rows that
                        // other callers hold, so concurrent callers claim different messages. The
                        // filter on b.FTEL also drops rows with no matching waybill, so the LEFT
                        // JOIN acts like an inner one.
                        var sql = $@"SELECT TOP 1 a.FID as Id, a.FMessage as Message , b.FTEL as PushPhone
                                                    FROM T_SAL_WAYBILL_WhatsAppPush a WITH (UPDLOCK, READPAST, ROWLOCK)
                                                    LEFT JOIN T_SAL_WAYBILL b ON b.FID = a.FWAYBILLID 
                                                    WHERE FPushCount < 1 and b.FTEL <> '' and b.FTEL is not null and a.FMessage <> '' and a.FMessage is not null;";
                        whatsAppPushMsg = conn.QueryFirstOrDefault<WhatsAppPushMsgModel>(sql, transaction: transaction);
                        // Throws when no row qualifies. Leaving the using block without a commit
                        // disposes the transaction, which rolls it back.
                        if (whatsAppPushMsg == null)
                        {
                            throw new Exception("暂时没有要推送的消息");
                        }
                        // Raising FPushCount to 1 takes the row out of the FPushCount < 1 filter.
                        // Committing this together with the select is what claims the message.
                        var sql2 = $@"UPDATE T_SAL_WAYBILL_WhatsAppPush SET FPushCount = FPushCount+1,FPushTime = GETDATE() WHERE FID = @Id";
                        var result = conn.Execute(sql2, new { Id = whatsAppPushMsg.Id }, transaction: transaction);
                        if (result < 0)
                        {
                            throw new Exception("程序错误，推送次数递增失败，联系开发者");
                        }
                        transaction.Commit();
                    }
                }
                return whatsAppPushMsg;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 消息推送失败调用接口
        /// </summary>
        /// <param name="whatsAppPushFail"></param>
        /// <returns></returns>
        public static bool WhatsAppPushiFail(WhatsAppPushFailModel whatsAppPushFail)
        {
            bool result = false;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Checked before the connection opens, so a missing or zero Id fails without
                    // touching the database.
                    if (whatsAppPushFail.Id == null || whatsAppPushFail.Id == 0)
                    {
                        throw new Exception("请传入Id");
                    }
                    conn.Open();
                    using (var transaction = conn.BeginTransaction())
                    {
                        // Appends rather than overwrites: each failure adds "，", a style-120
                        // timestamp (yyyy-mm-dd hh:mi:ss) and the reason to any earlier text.
                        var sql = $@"UPDATE T_SAL_WAYBILL_WhatsAppPush SET FFailCount = FFailCount+1,FFailReason = ISNULL(FFailReason, '') +'，'+ CONVERT(varchar(19), GETDATE(), 120)+':'+@FailReason WHERE FID = @Id";
                        var res = conn.Execute(sql, new { FailReason = whatsAppPushFail.FailReason, Id = whatsAppPushFail.Id }, transaction: transaction);
                        transaction.Commit();
                        // False means no row had this Id; the commit has already happened either
                        // way.
                        if (res > 0)
                        {
                            result = true;
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 消息推送成功调用接口
        /// </summary>
        /// <param name="whatsAppPushFail"></param>
        /// <returns></returns>
        public static bool WhatsAppPushiSuccess(WhatsAppPushFailModel whatsAppPushFail)
        {
            bool result = false;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (whatsAppPushFail.Id == null || whatsAppPushFail.Id == 0)
                    {
                        throw new Exception("请传入Id");
                    }
                    conn.Open();
                    using (var transaction = conn.BeginTransaction())
                    {
                        // Only FSuccessCount changes; FPushCount stays as it was set when the
                        // message was claimed.
                        var sql = $@"UPDATE T_SAL_WAYBILL_WhatsAppPush SET FSuccessCount = FSuccessCount+1  WHERE FID = @Id";
                        var res = conn.Execute(sql, new { Id = whatsAppPushFail.Id }, transaction: transaction);
                        transaction.Commit();
                        if (res > 0)
                        {
                            result = true;
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
