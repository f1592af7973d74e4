/*
 * Provides shared data-layer helpers: keyword and default-status WHERE fragments from cached
 * per-form settings, bulk status updates over id lists, count-based duplicate checks, a locked
 * next write-off sequence, Base64 image decoding, and text translation through the Youdao HTTP
 * API. Search settings for one form come from CommonCache, while GetAllSearchCondition reads the
 * whole T_BD_SEARCHCONDITION table. The status and duplicate helpers open their own connection,
 * but GetWriteOffSeq runs on the caller's connection and transaction. Translate and BatchTranslate
 * share one request builder and turn any failure into an empty result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Dapper;
using log4net;
using MIROVIA.Services.LY.DAL.ToolClass.youdao;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json.Linq;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 公共功能：搜索条件、禁用/审核/作废、核销序号、图片、翻译
    /// </summary>
    public static class CommonFunctionDALHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        #region 搜索条件
        /// <summary>
        /// 全部单据的搜索条件配置（T_BD_SEARCHCONDITION）
        /// </summary>
        public static List<SearchConditionModel> GetAllSearchCondition()
        {
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                return conn.Query<SearchConditionModel>(@"select FFORMNUMBER as FormNumber,FKEYWORDSFIELD as KeywordsField,FDEFAULTPROCESSSTATUS as DefaultProcessStatus
                                                          from T_BD_SEARCHCONDITION").ToList();
            }
        }

        private static SearchConditionModel GetSearchCondition(string formNumber)
        {
            // A blank form number returns null without consulting the cache.
            if (string.IsNullOrWhiteSpace(formNumber)) return null;
            return CommonCache.GetSearchConditions(formNumber);
        }

        /// <summary>
        /// 按单据的关键字字段拼出 (字段1 like @Keywords or 字段2 like @Keywords ...)，追加到 where，并返回该段
        /// </summary>
        /// <param name="formNumber">单据编号</param>
        /// <param name="where">查询条件，追加 " and (...)"</param>
        public static string GetKeywordsSearchCondition(string formNumber, ref string where)
        {
            SearchConditionModel condition = GetSearchCondition(formNumber);
            // Missing settings or a blank field list leave where untouched and return an empty
            // string.
            if (condition == null || string.IsNullOrWhiteSpace(condition.KeywordsField)) return "";
            // Example: KeywordsField "FNUMBER; FNAME" gives (FNUMBER like @Keywords or FNAME like
            // @Keywords); the caller binds @Keywords and supplies any % wildcards.
            string[] fields = condition.KeywordsField.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            string orSql = "(" + string.Join(" or ", fields.Select(f => f.Trim() + " like @Keywords")) + ")";
            where += " and " + orSql;
            return orSql;
        }

        /// <summary>
        /// 追加单据默认的流程状态条件
        /// </summary>
        public static string GetDefaultProcessStatus(string formNumber, ref string where)
        {
            SearchConditionModel condition = GetSearchCondition(formNumber);
            // Returns null when there is no default, unlike the keyword method, which returns an
            // empty string; the stored status text is appended as raw SQL.
            if (condition == null || string.IsNullOrWhiteSpace(condition.DefaultProcessStatus)) return null;
            where += " and (" + condition.DefaultProcessStatus + ")";
            return condition.DefaultProcessStatus;
        }
        #endregion

        #region 禁用、审核、作废
        private static bool UpdateByIds(string sql, UserSession userSession, ForbiddenModel forbiddenModel)
        {
            // A missing or empty id list throws instead of running an update.
            if (forbiddenModel == null || forbiddenModel.IdCollection == null || forbiddenModel.IdCollection.Count == 0) throw new Exception("请选择要操作的数据！");
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // True when at least one row changed; UserId is null when there is no session.
                return conn.Execute(sql, new { Status = forbiddenModel.Status, UserId = userSession?.UserId, Ids = forbiddenModel.IdCollection }) > 0;
            }
        }

        /// <summary>
        /// 批量禁用/启用：表的 FFORBIDSTATUS、FFORBIDDERID、FFORBIDDATE
        /// </summary>
        public static bool Forbidden(UserSession userSession, string tableName, ForbiddenModel forbiddenModel)
        {
            // The interpolated table must have FID and the three forbid columns; Audit and Cancel
            // follow the same pattern with their own columns.
            return UpdateByIds($"update {tableName} set FFORBIDSTATUS=@Status,FFORBIDDERID=@UserId,FFORBIDDATE=getdate() where FID in @Ids", userSession, forbiddenModel);
        }

        /// <summary>
        /// 批量审核/反审核：表的 FAUDITSTATUS
        /// </summary>
        public static bool Audit(UserSession userSession, string tableName, ForbiddenModel forbiddenModel)
        {
            return UpdateByIds($"update {tableName} set FAUDITSTATUS=@Status where FID in @Ids", userSession, forbiddenModel);
        }

        /// <summary>
        /// 批量作废/反作废：表的 FCANCELSTATUS、FCANCELLERID、FCANCELDATE
        /// </summary>
        public static bool Cancel(UserSession userSession, string tableName, ForbiddenModel forbiddenModel)
        {
            return UpdateByIds($"update {tableName} set FCANCELSTATUS=@Status,FCANCELLERID=@UserId,FCANCELDATE=getdate() where FID in @Ids", userSession, forbiddenModel);
        }
        #endregion

        #region 重复判断
        internal static bool Exists(string sql, object param)
        {
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Any count above zero means the value is already taken.
                return conn.ExecuteScalar<int>(sql, param) > 0;
            }
        }

        /// <summary>
        /// 空运成本价目表的渠道是否已存在（排除自身）
        /// </summary>
        public static bool JudgeAirShippingPriceListRepeat(long? id, long? channelId)
        {
            return Exists("select count(1) from T_BD_AIRCOSTPRICELIST where FCHANNELID=@ChannelId and FID<>@Id", new { ChannelId = channelId, Id = id ?? 0 });
        }

        /// <summary>
        /// 海运成本价目表的渠道是否已存在（排除自身）
        /// </summary>
        public static bool JudgeMarineShippingPriceListRepeat(long? id, long? channelId)
        {
            return Exists("select count(1) from T_BD_MARINECOSTPRICELIST where FCHANNELID=@ChannelId and FID<>@Id", new { ChannelId = channelId, Id = id ?? 0 });
        }

        /// <summary>
        /// 客户的信用额度是否已存在（排除自身）
        /// </summary>
        public static bool JudgeCustomerCreditRepeat(long? customerId, long? id)
        {
            return Exists("select count(1) from T_BD_CUSTOMERCREDIT where FCUSTOMERID=@CustomerId and FID<>@Id", new { CustomerId = customerId, Id = id ?? 0 });
        }

        /// <summary>
        /// 唛头编号是否已存在；给出客户时只查该客户，给出ID时排除自身
        /// </summary>
        public static bool JudgeShippingMakrsRepeat(string number, string customerId = "", string id = "")
        {
            string sql = "select count(1) from T_BD_SHIPPINGMARKS where FNUMBER=@Number";
            if (long.TryParse(customerId, out long cid) && cid > 0) sql += " and FCUSTOMERID=@CustomerId";
            if (long.TryParse(id, out long sid) && sid > 0) sql += " and FID<>@Id";
            // A blank or non-numeric customerId or id drops its condition; the parsed values,
            // which are 0 in that case, are still bound but go unused.
            return Exists(sql, new { Number = number, CustomerId = cid, Id = sid });
        }
        #endregion

        /// <summary>
        /// 取新的核销序号（核销记录与派送核销记录中最大的序号+1）
        /// </summary>
        public static long GetWriteOffSeq(IDbConnection conn, IDbTransaction transaction)
        {
            // updlock with holdlock keeps both maximum reads locked in the caller's transaction
            // until it ends, so a concurrent caller waits instead of getting the same number; the
            // two tables share one sequence, e.g. maxima 7 and 12 give 13.
            return conn.ExecuteScalar<long>(@"select isnull(max(seq),0)+1 from (
                                                  select max(FWRITEOFFSEQ) seq from T_AR_WRITEOFFRECORDS with (updlock,holdlock)
                                                  union all select max(FWRITEOFFSEQ) from T_AR_WRITEOFFRECORDS_DELIVERY with (updlock,holdlock)) t", null, transaction);
        }

        /// <summary>
        /// Base64 图片（可带 data:image/...;base64, 前缀）转位图
        /// </summary>
        public static Bitmap ImageBase64ConvertBitMap(string base64)
        {
            if (string.IsNullOrWhiteSpace(base64)) return null;
            // Cuts everything up to and including the 7-character marker base64, so
            // data:image/png;base64,AAAA leaves AAAA; input without the marker is decoded as it
            // is.
            int comma = base64.IndexOf("base64,", StringComparison.OrdinalIgnoreCase);
            if (comma >= 0) base64 = base64.Substring(comma + 7);
            // Text that is not valid Base64 makes FromBase64String throw a FormatException to the
            // caller.
            byte[] bytes = Convert.FromBase64String(base64.Trim());
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                // The outer Bitmap copies the decoded image so the result does not depend on the
                // MemoryStream disposed below, because a GDI+ bitmap loaded from a stream needs
                // that stream kept open.
                return new Bitmap(new Bitmap(ms));
            }
        }

        #region 翻译（有道智云文本翻译）
        private static JObject YoudaoTranslate(string query, string from, string to)
        {
            string appKey = ConfigHelper.GetConfigValue("YoudaoAppKey");
            string appSecret = ConfigHelper.GetConfigValue("YoudaoAppSecret");
            string url = ConfigHelper.GetConfigValue("YoudaoUrl");
            // Without a YoudaoUrl setting, the built-in endpoint is used.
            if (string.IsNullOrWhiteSpace(url)) url = "https://openapi.youdao.com/v2/api";
            // query is either one text or an &q=-joined batch; it is split into separate texts,
            // and text without the marker stays a single item.
            List<string> qs = query.Split(new[] { "&q=" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            string all = string.Concat(qs);
            // The signing input is the joined text when it has 20 characters or fewer; otherwise
            // it is the first 10 characters, the total length and the last 10, so a 25-character
            // text gives its first 10 characters, "25", and its last 10.
            string input = all.Length <= 20 ? all : all.Substring(0, 10) + all.Length + all.Substring(all.Length - 10);
            string salt = Guid.NewGuid().ToString();
            // curtime is whole UTC seconds since the Unix epoch; it and the random salt go into
            // both the signature and the form body, which must agree.
            string curtime = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            string sign = CommonFun.GetSHA256HashFromString(appKey + input + salt + curtime + appSecret);
            // Each text is URL-encoded in the body but signed unencoded, and the trailing & after
            // the last q keeps it separate from from=.
            string body = string.Concat(qs.Select(q => "q=" + HttpUtility.UrlEncode(q) + "&")) +
                          $"from={from}&to={to}&appKey={appKey}&salt={salt}&sign={sign}&signType=v3&curtime={curtime}";
            string result = CommonFun.HttpPostData(url, body, Encoding.UTF8, "application/x-www-form-urlencoded");
            return JObject.Parse(result);
        }

        /// <summary>
        /// 翻译一段文本，失败时返回空字符串
        /// </summary>
        public static string Translate(string text, string from, string to)
        {
            if (string.IsNullOrWhiteSpace(text)) return "";
            try
            {
                JObject jo = YoudaoTranslate(text, from, to);
                // Only the first result's translation is used; a missing translateResults key or
                // an empty list gives an empty string.
                TranslateResult first = jo["translateResults"]?.ToObject<List<TranslateResult>>()?.FirstOrDefault();
                return first?.translation ?? "";
            }
            catch (Exception ex)
            {
                // Request, parse and service errors are logged with the input text and swallowed,
                // so an empty result looks the same as blank input.
                logger.Info("翻译失败：" + text + "，" + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// 批量翻译，query 为 "&amp;q=文本1&amp;q=文本2"；失败时返回空列表
        /// </summary>
        public static List<TranslateResult> BatchTranslate(string query, string from, string to)
        {
            if (string.IsNullOrWhiteSpace(query)) return new List<TranslateResult>();
            try
            {
                JObject jo = YoudaoTranslate(query, from, to);
                // A response without translateResults gives an empty list, the same as a failure.
                return jo["translateResults"]?.ToObject<List<TranslateResult>>() ?? new List<TranslateResult>();
            }
            catch (Exception ex)
            {
                logger.Info("批量翻译失败：" + ex.Message);
                return new List<TranslateResult>();
            }
        }
        #endregion
    }
}
