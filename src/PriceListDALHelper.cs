/*
 * Reads and writes air and sea sales price lists, air and sea cost price lists, and quotation
 * schemes, mostly through Dapper on a new SqlConnection opened from the configured connection
 * string. Most write methods insert or update a header row first. They take its identity from
 * SCOPE_IDENTITY, then insert, update or delete the child entry rows for that id, and commit only
 * after every statement has run; an uncommitted transaction is rolled back when the connection is
 * disposed. Insert, update and filter SQL is assembled from fragments that
 * CommonFunctionHelper.GetSearchFormate builds from a model, and that same model is bound as the
 * Dapper parameter object. Excel imports resolve file names inside the configured import folder,
 * then turn each sheet row into header and entry rows within one transaction. The quotation scheme
 * methods copy a scheme with all its price lists, and the validity-aware methods lock rows
 * serializably and compare validity windows before they change anything.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Data.OleDb;
using Dapper;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Holds only static methods and keeps no state between calls. The shared cache is the
    /// exception: two scheme methods clear CommonCache.lstBasicData after they commit.
    /// </summary>
    public class PriceListDALHelper
    {
        /// <summary>
        /// Row shape for quotation-scheme reads. Dapper fills it through the column aliases in each
        /// SELECT (FID AS Id and so on), so renaming a property means changing every alias that
        /// targets it. A query that selects fewer columns leaves the other properties at their
        /// defaults.
        /// </summary>
        private class QuotationSchemeValidityRow
        {
            public long Id { get; set; }
            public string Name { get; set; }
            public string Number { get; set; }
            /// <summary>
            /// Nullable because the validity columns can hold NULL. ForbiddenQuotationScheme treats
            /// a missing bound as outside the validity window, while
            /// CopyQuotationSchemeWithValidity treats a missing bound as open-ended, so the same
            /// row can count as inactive in one method and active in the other.
            /// </summary>
            public DateTime? StartTime { get; set; }
            public DateTime? EndTime { get; set; }
            public string ForbidStatus { get; set; }
        }

        /// <summary>
        /// 拼接导入文件路径，并确认其位于导入目录下
        /// </summary>
        private static string GetImportFilePath(string fileName)
        {
            // A missing setting becomes the empty string. In that case the name is resolved
            // against the process's current directory, which also serves as the containment base
            // on the next lines.
            string basePath = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath) ?? string.Empty;
            // Plain concatenation with no separator inserted, so the configured folder is expected
            // to end in one. For example, base C:\imports\ and name air.xlsx give
            // C:\imports\air.xlsx.
            string filePath = string.Format("{0}{1}", basePath, fileName);
            // Both sides go through Path.GetFullPath, so the containment test below compares
            // absolute, normalised paths rather than raw text.
            string fullBase = System.IO.Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            string fullPath = System.IO.Path.GetFullPath(filePath);
            // A name with any '..' segment is refused outright. The name is split on both slash
            // kinds and each segment is trimmed, so a segment written as ' .. ' counts too. For
            // example, sub\..\x.xlsx is rejected even though it would resolve back inside the
            // folder.
            bool hasParentSegment = fileName.Split('\\', '/').Any(segment => segment.Trim() == "..");
            // Besides the segment test, the resolved file path must begin with the resolved base.
            // The comparison ignores case, so a base written in different letter case still
            // matches.
            if (hasParentSegment || !fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
                throw new Exception("文件路径不正确!");
            // Returns the concatenated path, not the normalised one. Callers test its existence
            // and hand this string to the Excel reader.
            return filePath;
        }

        /// <summary>
        /// 禁用报价方案：关系表串行事务内完成全量校验和状态更新
        /// </summary>
        public static bool ForbiddenQuotationScheme(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            // Refuses a null model, a null id list or an empty id list before any connection is
            // opened.
            if (forbiddenModel == null || forbiddenModel.IdCollection == null || forbiddenModel.IdCollection.Count == 0)
                throw new Exception("请先选择报价方案！");
            // Only 0 and 1 get past this check, so the UPDATE below can only write one of those
            // two values into FFORBIDSTATUS.
            if (forbiddenModel.Status != 0 && forbiddenModel.Status != 1)
                throw new Exception("禁用状态不正确！");

            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                conn.Open();
                // Serializable isolation together with the UPDLOCK,HOLDLOCK hints keeps the
                // selected rows, and the ranges the checks read, locked until commit or rollback.
                // Two concurrent calls therefore cannot both pass the same-number test on the same
                // data and then both write.
                using (SqlTransaction trans = conn.BeginTransaction(IsolationLevel.Serializable))
                {
                    try
                    {
                        // Loads only selected rows whose FSUPPORTINFOTYPEID is 20. Dapper expands
                        // @Ids into an IN list. Ids of other types are dropped here and are also
                        // excluded by the UPDATE's WHERE clause.
                        List<QuotationSchemeValidityRow> selectedRows =
                            conn.Query<QuotationSchemeValidityRow>(
                                @"SELECT FID AS Id,FNAME AS Name,FNUMBER AS Number,
                                     FStartTime AS StartTime,FEndTime AS EndTime,FFORBIDSTATUS AS ForbidStatus
                                FROM T_BD_SUPPORTINFO WITH (UPDLOCK,HOLDLOCK)
                               WHERE FSUPPORTINFOTYPEID=20 AND FID IN @Ids;",
                                new { Ids = forbiddenModel.IdCollection }, trans).ToList();

                        // Fails only when none of the given ids matched. A partial match goes on
                        // with the rows that were found, and only those rows are checked and
                        // updated.
                        if (selectedRows.Count == 0)
                            throw new Exception("未找到选中的报价方案！");

                        // Only the status-0 path runs the validity checks. Status 1 goes straight
                        // to the update with no date checks at all.
                        if (forbiddenModel.Status == 0)
                        {
                            // Reads the time from the database clock, so the C# comparisons below
                            // agree with the GETDATE() stamps and with the @Now comparisons made
                            // in SQL.
                            DateTime databaseNow =
                                conn.QueryFirstOrDefault<DateTime>("SELECT GETDATE();", null, trans);

                            // Looks for the lowest-id selected scheme whose normalised number is
                            // shared by another type-20 scheme that is inside its own window (both
                            // bounds set, start <= now < end). Example: selecting A while B has
                            // the same normalised number and runs from day 1 to day 30, with now
                            // on day 10, returns A and the call fails. The other scheme may itself
                            // be part of the selection.
                            QuotationSchemeValidityRow activeSameAs =
                                conn.Query<QuotationSchemeValidityRow>(
                                    @"SELECT TOP(1) selected.FID AS Id,selected.FNAME AS Name,selected.FNUMBER AS Number
                                    FROM T_BD_SUPPORTINFO selected WITH (UPDLOCK,HOLDLOCK)
                                   WHERE selected.FSUPPORTINFOTYPEID=20
                                     AND selected.FID IN @Ids
                                     AND EXISTS
                                     (
                                         SELECT 1
                                           FROM T_BD_SUPPORTINFO otherScheme WITH (UPDLOCK,HOLDLOCK)
                                          WHERE otherScheme.FSUPPORTINFOTYPEID=20
                                            AND otherScheme.FID<>selected.FID
                                            AND otherScheme.FStartTime IS NOT NULL
                                            AND otherScheme.FEndTime IS NOT NULL
                                            AND otherScheme.FStartTime<=@Now
                                            AND @Now<otherScheme.FEndTime
                                            AND dbo.F_NormalizeQuotationSchemeNumber(otherScheme.FNUMBER)
                                                =dbo.F_NormalizeQuotationSchemeNumber(selected.FNUMBER)
                                     )
                                   ORDER BY selected.FID;",
                                    new { Ids = forbiddenModel.IdCollection, Now = databaseNow }, trans)
                                .FirstOrDefault();

                            // A hit blocks the whole batch. The message names the selected scheme
                            // by its Name, or by its Number when the Name is blank.
                            if (activeSameAs != null)
                            {
                                string activeSchemeName =
                                    string.IsNullOrWhiteSpace(activeSameAs.Name) ?
                                    activeSameAs.Number : activeSameAs.Name;
                                throw new Exception(string.Format(
                                    "{0}报价方案存在一套有效期内的报价方案，暂不支持反禁用",
                                    activeSchemeName));
                            }

                            // Every selected scheme must have both bounds, with now inside [start,
                            // end). The end is exclusive: with the end at day 10 00:00, a call
                            // made at exactly that moment fails. A start still in the future also
                            // fails. The first offending row in query order is the one reported.
                            QuotationSchemeValidityRow missingOrExpiredScheme =
                                selectedRows.FirstOrDefault(item =>
                                    !item.StartTime.HasValue ||
                                    !item.EndTime.HasValue ||
                                    item.StartTime.Value > databaseNow ||
                                    databaseNow >= item.EndTime.Value);
                            if (missingOrExpiredScheme != null)
                            {
                                string schemeName =
                                    string.IsNullOrWhiteSpace(missingOrExpiredScheme.Name) ?
                                    missingOrExpiredScheme.Number : missingOrExpiredScheme.Name;
                                throw new Exception(string.Format(
                                    "{0}报价方案暂不在有效期内，请设置一个有效期时间范围",
                                    schemeName));
                            }
                        }

                        // One statement updates all selected type-20 rows. It writes the session
                        // user as both forbidder and modifier and stamps both dates with the
                        // database time.
                        int affected = conn.Execute(
                            @"UPDATE T_BD_SUPPORTINFO
                                 SET FFORBIDSTATUS=@ForbidStatus,
                                     FFORBIDDERID=@ForbidderId,
                                     FFORBIDDATE=GETDATE(),
                                     FMODIFIERID=@ForbidderId,
                                     FMODIFYDATE=GETDATE()
                               WHERE FSUPPORTINFOTYPEID=20 AND FID IN @Ids;",
                            new
                            {
                                ForbidderId = userSession.UserId,
                                ForbidStatus = forbiddenModel.Status,
                                Ids = forbiddenModel.IdCollection
                            }, trans);

                        // The commit comes before the cache is touched, so the cache is reset only
                        // for a change that has been saved.
                        trans.Commit();
                        if (affected > 0)
                        {
                            // Runs only when at least one row changed. It drops the cached
                            // basic-data list and then immediately calls GetSupportInfoById(0) on
                            // the cache.
                            CommonCache.lstBasicData = null;
                            CommonCache.GetSupportInfoById(0);
                        }
                        // True when at least one row was updated, false when the UPDATE matched
                        // nothing.
                        return affected > 0;
                    }
                    catch
                    {
                        // The rollback is wrapped so that a failure during rollback, for example
                        // on a broken connection, cannot replace the original exception. The bare
                        // throw rethrows that exception with its stack intact.
                        try { trans.Rollback(); } catch { }
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// 添加海运价目表
        /// </summary>
        /// <param name="marinePriceListModel"></param>
        /// <returns></returns>
        public static int AddMarinePriceList(MarinePriceListModel marinePriceListModel)
        {
            bool Oper = false;
            var result = 0;
            IDbTransaction trans = null;
            try
            {
                // Builds the insert column and value fragments from the model. They are spliced
                // into SQL text, and the model itself is handed to Dapper as the parameter object
                // for whatever parameters those fragments name.
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate<MarinePriceListModel>(marinePriceListModel);
                if (searchModel == null)
                    throw new Exception("插入内容不能为空！");
                // A price list must arrive with at least one entry. A header on its own is
                // rejected before the database is touched.
                if (marinePriceListModel == null || marinePriceListModel.EntityCollection == null || marinePriceListModel.EntityCollection.Count == 0)
                {
                    throw new Exception("价目表明细不能为空！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A newly constructed SqlConnection starts Closed, so this branch opens it on
                    // every call.
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    // The duplicate check, the header insert and every entry insert run in this
                    // transaction. Without a commit, disposing the connection at the end of the
                    // using block rolls all of it back.
                    trans = conn.BeginTransaction();
                    var strSql = "";
                    //搜索当前报价方案是否有所选销售渠道的海运价目表
                    strSql = string.Format(@"select COUNT(FID) as RowIndex from T_SAL_MARINEPRICELIST where FSCHEMEID=@SchemeId and FSHIPPINGCHANNELID=@ShippingChannelId "
                        );
                    // Binds the model's SchemeId and ShippingChannelId. One existing sales list
                    // for the same scheme and channel pair is enough to block the add.
                    int count = conn.QueryFirstOrDefault<int>(strSql, marinePriceListModel, trans);
                    if (count > 0)
                    {
                        throw new Exception("当前报价方案已经有所选销售渠道的价目表，请勿重复添加！");
                    }
                    strSql = string.Format(@"insert T_SAL_MARINEPRICELIST {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchModel.InsertField, searchModel.InsertValue);
                    // SCOPE_IDENTITY returns the identity generated by the insert in this same
                    // batch. It is read as int, so the header identity has to fit in Int32.
                    int id = conn.QueryFirstOrDefault<int>(strSql, marinePriceListModel, trans);
                    Oper = id > 0 ? true : false;
                    // Entries and the commit happen only when a positive id came back. Otherwise
                    // the method returns 0 and the uncommitted header insert is rolled back on
                    // dispose.
                    if (Oper)
                    {
                        result = id;
                        //新增海运价目表明细
                        foreach (var entity in marinePriceListModel.EntityCollection)
                        {
                            // Each entry is linked to the new header and given the header's
                            // creator before its insert fragments are built, so both values appear
                            // in the generated insert.
                            entity.MarinePriceListId = id;
                            entity.CreaterId = marinePriceListModel.CreaterId;
                            searchModel = CommonFunctionHelper.GetSearchFormate<MarinePriceListEntryModel>(entity);
                            strSql = string.Format(@"insert T_SAL_MARINEPRICELISTENTRY {0}
                                                                values {1};", searchModel.InsertField, searchModel.InsertValue);
                            conn.Execute(strSql, entity, trans);
                        }
                        // One commit covers the header and all entries, so a failing entry insert
                        // leaves neither in the database.
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // The new header id, or 0 when the insert produced no id.
            return result;
        }

        /// <summary>
        /// 海运价目表导入
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="importMarinePriceList"></param>
        /// <returns></returns>
        public static bool ImportMarinePriceList(UserSession userSession, ImportMarinePriceListModel importMarinePriceList)
        {
            bool result = false;
            DataTable dt = new DataTable();
            IDbTransaction trans = null;
            try
            {
                // Only the bare file name is supplied. GetImportFilePath adds the configured
                // folder and refuses names that would leave it.
                if (string.IsNullOrWhiteSpace(importMarinePriceList.FilePath))
                {
                    throw new Exception("文件名必须传入!");
                }
                string filePath = GetImportFilePath(importMarinePriceList.FilePath);
                if (!System.IO.File.Exists(filePath))
                {
                    throw new Exception(String.Format("{0}没有找到文件!", filePath));
                }
                // Fills dt from the workbook. The column names it produces are what the header
                // check below compares against.
                ExcelHeper.ReadExcelFile(filePath, ref dt, null);
                // An empty sheet stops the import before any lookup or transaction.
                if (dt == null || dt.Rows.Count == 0)
                    throw new Exception("文件内没有内容!");
                // Required headers: sales channel, currency, country, the three volume columns,
                // volume weight ratio, unit price, billing mode and remarks. Extra columns in the
                // sheet are ignored.
                List<string> lstColumns = new List<string>();
                lstColumns.Add("销售渠道");
                lstColumns.Add("币别");
                lstColumns.Add("国家");
                lstColumns.Add("起运体积");
                lstColumns.Add("开始体积");
                lstColumns.Add("截止体积");
                lstColumns.Add("体积比重");
                lstColumns.Add("单价");
                lstColumns.Add("计费模式");
                lstColumns.Add("备注");
                List<string> lstNotFoundColumns = new List<string>();
                // Collects every missing header before failing, rather than stopping at the first
                // one, and compares case-insensitively. A sheet lacking 单价 and 备注, for example,
                // reports both joined with ';'.
                foreach (string str in lstColumns)
                {
                    bool colExists = false;
                    foreach (DataColumn tempCol in dt.Columns)
                    {
                        if (string.Compare(tempCol.ColumnName, str, true) == 0)
                        {
                            colExists = true;
                            break;
                        }
                    }

                    if (!colExists)
                    {
                        lstNotFoundColumns.Add(str);
                    }
                }
                if (lstNotFoundColumns.Count > 0)
                {
                    throw new Exception(String.Format("The columns field：{0} not found! ", string.Join(";", lstNotFoundColumns)));
                }
                var result1 = 0;
                string strSql = "";
                // Both lists are taken from CommonCache once per import, using the codes passed,
                // and every row is matched against them in memory.
                List<SupportInfoModel> feeModels = CommonCache.GetSupportInfoByNumber("TJJFMS");  //计费模式
                List<SupportInfoModel> countryLst = CommonCache.GetSupportInfoByNumber("ZCGJ");  //国家
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    // One transaction covers all rows and the commit sits after the loop. A bad
                    // value on row 50 therefore also discards rows 1 to 49, so a file is imported
                    // entirely or not at all.
                    trans = conn.BeginTransaction();
                    //海运价目表
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];
                        var marinePriceList = new MarinePriceListModel();
                        var marinePriceListEntry = new MarinePriceListEntryModel();
                        // Cells are converted with Convert.ToString and are not trimmed here, so
                        // leading or trailing spaces become part of the name lookups below.
                        string currencyName = Convert.ToString(dr["币别"]);
                        string name = Convert.ToString(dr["销售渠道"]);
                        string countryName = Convert.ToString(dr["国家"]);
                        string fromVolume = Convert.ToString(dr["起运体积"]);
                        string startVolume = Convert.ToString(dr["开始体积"]);
                        string endVolume = Convert.ToString(dr["截止体积"]);
                        string volumeWeight = Convert.ToString(dr["体积比重"]);
                        string price = Convert.ToString(dr["单价"]);
                        string feemodel = Convert.ToString(dr["计费模式"]);
                        string remarks = Convert.ToString(dr["备注"]);
                        marinePriceList.Remarks = remarks;
                        // Currency is matched on exact FNAME. An unknown name yields null, which
                        // fails the > 0 test, and the row throws with the name shown.
                        strSql = string.Format(@"SELECT FID from T_BD_CURRENCY where FNAME=@Name "
                        );
                        long? currency = conn.QueryFirstOrDefault<long?>(strSql, new { Name = currencyName }, trans);
                        if (currency > 0)
                        {
                            marinePriceList.CurrencyId = currency.ToString();
                        }
                        else
                        {
                            throw new Exception(String.Format("没有找到币别名称为{0}的币别，请检查.",currencyName));
                        }
                        dynamic obj;
                        strSql = string.Format(@"SELECT FID as Id,FSHIPPINGMETHODID as ShippingMethodId from T_BD_SHIPPINGCHANNELENTRY where FNAME=@Name "
                        );
                        // Reads the channel entry as a dynamic row so its id and its shipping
                        // method id come back in one query. If several entries share the name, the
                        // first row the server returns is used.
                        obj = conn.QueryFirstOrDefault<object>(strSql, new { Name = name }, trans);
                        if (obj != null && obj.Id != null && obj.Id > 0)
                        {
                            // Both ids are narrowed with Convert.ToInt32, so a value outside Int32
                            // range throws OverflowException and aborts the import.
                            long? shippingChannelId = (long?)obj.Id;
                            long? shippingMethodId = (long?)obj.ShippingMethodId;
                            if (shippingChannelId > 0)
                            {
                                marinePriceList.ShippingChannelId = Convert.ToInt32(shippingChannelId);
                            }
                            if (shippingMethodId > 0)
                            {
                                marinePriceList.ShippingMethodId = Convert.ToInt32(shippingMethodId);
                            }
                        }
                        else
                        {
                            throw new Exception(String.Format("没有找到销售渠道名称为{0}的销售渠道，请检查.",name));
                        }
                        // 过滤重复内容
                        strSql = string.Format(@"Select FID as Id from T_SAL_MARINEPRICELIST 
                                                            where FSchemeId=@SchemeId and FSHIPPINGCHANNELID=@ShippingChannelId ;");
                        var id = conn.QueryFirstOrDefault<long>(strSql, new { SchemeId = importMarinePriceList.SchemeId, ShippingChannelId = marinePriceList.ShippingChannelId }, trans);
                        // An existing header is reused as is. Its currency and remarks are not
                        // updated from this row.
                        if (id > 0)
                        {
                            result1 = Convert.ToInt32(id);
                        }
                        else
                        {
                            // Only the row that first introduces a channel sets the header's name,
                            // remarks, currency, scheme and creator. Later rows for that channel
                            // add entries only.
                            marinePriceList.CreaterId = userSession.UserId;
                            marinePriceList.Name = name;
                            marinePriceList.SchemeId = importMarinePriceList.SchemeId;
                            SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate<MarinePriceListModel>(marinePriceList);
                            strSql = string.Format(@"insert T_SAL_MARINEPRICELIST {0}
                                                                    values {1};SELECT SCOPE_IDENTITY();", searchModel.InsertField, searchModel.InsertValue);
                            // The new header id comes back from SCOPE_IDENTITY in the same batch
                            // and is carried in result1 for the entry below.
                            int t = conn.QueryFirstOrDefault<int>(strSql, marinePriceList, trans);
                            result1 = t;
                        }
                        //海运价目表明细Entry
                        if (result1 > 0)
                        {
                            marinePriceListEntry.MarinePriceListId = result1;
                            if (!string.IsNullOrWhiteSpace(countryName))
                            {
                                // A linear scan with exact, case-sensitive name equality. Because
                                // the loop does not break, the last country with that name wins
                                // when names repeat.
                                foreach (var country in countryLst)
                                {
                                    if (country.Name == countryName)
                                    {
                                        marinePriceListEntry.CountryId = country.Id;
                                    }
                                }
                                // CountryId stays unset when no name matched, so the row fails and
                                // reports the unknown country name.
                                if (marinePriceListEntry.CountryId == null || marinePriceListEntry.CountryId <= 0)
                                {
                                    throw new Exception(String.Format("没有找到国家名称为{0}的国家，请检查", countryName));
                                }

                                strSql = string.Format(
                                    @"select FID from T_SAL_MARINEPRICELISTENTRY where FCountryId=@CountryId and FMARINEPRICELISTID=@MarinePriceListId and FFROMVOLUME=@FromVolume and FENDVOLUME=@EndVolume");
                                // Rejects a row that repeats the country, list, starting volume
                                // and end volume of an existing entry, including one inserted by
                                // an earlier row of this file. A blank volume binds NULL, and NULL
                                // equals nothing in SQL, so the lookup finds no match and the
                                // required-value check below throws instead. Non-numeric text
                                // makes Convert.ToDecimal throw here, ahead of the friendlier
                                // messages.
                                long getseed = conn.QueryFirstOrDefault<long>(strSql,
                                    new
                                    {
                                        CountryId = marinePriceListEntry.CountryId,
                                        MarinePriceListId = result1,
                                        FromVolume = string.IsNullOrWhiteSpace(fromVolume) ? (decimal?)null : Convert.ToDecimal(fromVolume),
                                        EndVolume = string.IsNullOrWhiteSpace(endVolume) ? (decimal?)null : Convert.ToDecimal(endVolume)
                                    }, trans);
                                if (getseed > 0)
                                {
                                    throw new Exception(String.Format("当前报价方案已有国家为{0}的价目表，请检查", countryName));
                                }
                            }
                            else
                            {
                                throw new Exception(String.Format("国家没有值,请检查"));
                            }
                            //起运体积
                            if (!string.IsNullOrWhiteSpace(fromVolume))
                            {
                                // Decimal fields are parsed with Convert.ToDecimal under the
                                // current culture, so the decimal separator the sheet uses must
                                // match the server's culture.
                                marinePriceListEntry.FromVolume = Convert.ToDecimal(fromVolume);
                            }
                            else
                            {
                                throw new Exception(string.Format("起运体积没有值！！请检查"));
                            }
                            //开始体积
                            if (!string.IsNullOrWhiteSpace(startVolume))
                            {
                                marinePriceListEntry.StartVolume = Convert.ToDecimal(startVolume);
                            }
                            else
                            {
                                throw new Exception(string.Format("开始体积没有值！！请检查"));
                            }
                            //截止体积
                            if (!string.IsNullOrWhiteSpace(endVolume))
                            {
                                marinePriceListEntry.EndVolume = Convert.ToDecimal(endVolume);
                            }
                            else
                            {
                                throw new Exception(string.Format("截止体积没有值！！请检查"));
                            }
                            //体积比重
                            if (!string.IsNullOrWhiteSpace(volumeWeight))
                            {
                                // The volume weight ratio must be whole-number text. A value such
                                // as 5000.5 makes Convert.ToInt32 throw and aborts the import.
                                marinePriceListEntry.VolumeWeight = Convert.ToInt32(volumeWeight);
                            }
                            else
                            {
                                throw new Exception(string.Format("体积比重没有值！！请检查"));
                            }
                            //单价
                            if (!string.IsNullOrWhiteSpace(price))
                            {
                                marinePriceListEntry.Price = Convert.ToDecimal(price);
                            }
                            else
                            {
                                throw new Exception(string.Format("单价没有值！！请检查"));
                            }
                            //计费模式
                            if (!string.IsNullOrWhiteSpace(feemodel))
                            {
                                foreach (var feem in feeModels)
                                {
                                    // The cached name is trimmed but the cell is not, so a cell
                                    // with a trailing space never matches. As with countries, the
                                    // last match wins.
                                    if (feemodel == feem.Name.Trim())
                                    {
                                        marinePriceListEntry.FeemodelId = feem.Id.ToString();
                                    }
                                }
                                // An unmatched billing mode leaves FeemodelId blank and fails the
                                // row with a generic message.
                                if (string.IsNullOrWhiteSpace(marinePriceListEntry.FeemodelId))
                                {
                                    throw new Exception(String.Format("计费模式的值有误，请检查"));
                                }
                            }
                            else
                            {
                                throw new Exception(string.Format("计费模式没有值！请检查"));
                            }
                            //新增海运价目表明细
                            SearchFormateModel searchModel2 = CommonFunctionHelper.GetSearchFormate<MarinePriceListEntryModel>(marinePriceListEntry);
                            // The entry insert is built from the entry model filled above. Its id
                            // comes back through SCOPE_IDENTITY in the same batch.
                            strSql = string.Format(@"insert T_SAL_MARINEPRICELISTENTRY {0}
                                                        values {1};SELECT SCOPE_IDENTITY();", searchModel2.InsertField, searchModel2.InsertValue);
                            int result3 = conn.QueryFirstOrDefault<int>(strSql, marinePriceListEntry, trans);
                        }
                    }
                    // Reached only when every row passed, so this single commit makes the whole
                    // file land at once.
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

        /// <summary>
        /// 修改海运价目表
        /// </summary>
        /// <param name="marinePriceListModel"></param>
        /// <returns></returns>
        public static bool ModifyMarinePriceList(MarinePriceListModel marinePriceListModel)
        {
            bool Oper = false;
            IDbTransaction trans = null;
            try
            {
                // Produces the SET list for the header update. The WHERE clause binds @Id, so the
                // model's Id must identify the stored header.
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate<MarinePriceListModel>(marinePriceListModel);
                if (searchModel == null)
                    throw new Exception("修改内容不能为空！");
                // An update must carry the full set of entries, because stored entries that are
                // missing from it are deleted below.
                if (marinePriceListModel == null || marinePriceListModel.EntityCollection == null || marinePriceListModel.EntityCollection.Count == 0)
                {
                    throw new Exception("价目表明细不能为空！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();
                    var strSql = string.Format(@"update T_SAL_MARINEPRICELIST set {0}
                                                                where FID=@Id;", searchModel.UpdateField, searchModel.PKField);
                    // A count of zero means no header matched the id. In that case no entry work
                    // is done, nothing is committed and the method returns false.
                    int count = conn.Execute(strSql, marinePriceListModel, trans);
                    Oper = count > 0 ? true : false;
                    if (Oper)
                    {
                        //删掉海运价目表Entry表 当前价目表 不是记录的 Entry表信息
                        var KeepEntryIds = marinePriceListModel.EntityCollection.Select(i => i.Id).Distinct().ToList();
                        for (int i = 0; i < KeepEntryIds.Count; i++)
                        {
                            if (KeepEntryIds[i] == null || KeepEntryIds[i] < 1)
                            {
                                KeepEntryIds.RemoveAt(i);
                            }
                        }

                        // The delete runs only when at least one existing id is kept. If every
                        // incoming entry is new, the stored entries stay in place and the new ones
                        // are added next to them.
                        if (KeepEntryIds != null && KeepEntryIds.Count > 0)
                        {
                            strSql = string.Format(@"delete from T_SAL_MARINEPRICELISTENTRY 
                                                                where FMARINEPRICELISTID=@MarinePriceListId and  FID not in @Ids;");
                            conn.Execute(strSql, new { Ids = KeepEntryIds, MarinePriceListId = marinePriceListModel.Id }, trans);
                        }
                        //修改海运价目表明细
                        foreach (var entity in marinePriceListModel.EntityCollection)
                        {
                            // Entries with a positive id are updated in place and take the
                            // header's modifier and modify date. All other entries are inserted
                            // under this header with the header's creator.
                            if (entity.Id > 0)
                            {
                                entity.ModifierId = marinePriceListModel.ModifierId;
                                entity.ModifyDate = marinePriceListModel.ModifyDate;
                                searchModel = CommonFunctionHelper.GetSearchFormate<MarinePriceListEntryModel>(entity);
                                strSql = string.Format(@"Update T_SAL_MARINEPRICELISTENTRY set {0} where FID=@Id;", searchModel.UpdateField, searchModel.PKField);
                                conn.Execute(strSql, entity, trans);
                            }
                            else
                            {
                                entity.CreaterId = marinePriceListModel.CreaterId;
                                entity.MarinePriceListId = marinePriceListModel.Id;
                                searchModel = CommonFunctionHelper.GetSearchFormate<MarinePriceListEntryModel>(entity);
                                strSql = string.Format(@"insert T_SAL_MARINEPRICELISTENTRY {0}
                                                                values {1};", searchModel.InsertField, searchModel.InsertValue);
                                conn.Execute(strSql, entity, trans);
                            }
                        }
                        // The header update, the deletes, the entry updates and the inserts all
                        // commit together.
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Oper;
        }

        /// <summary>
        /// 根据条件查询海运价目表列表数据
        /// </summary>
        /// <param name="v_MarinePriceList"></param>
        /// <returns></returns>
        public static List<V_MarinePriceListModel> QueryMarinePriceList(V_MarinePriceListModel v_MarinePriceList)
        {
            List<V_MarinePriceListModel> lstResult = new List<V_MarinePriceListModel>();
            try
            {
                // Derives the filter fragments and the primary-key marker from whichever
                // properties of the query model are set.
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate<V_MarinePriceListModel>(v_MarinePriceList);
                // Starting from '1=1' lets each optional filter be appended the same way with '
                // and '.
                string condition = " 1=1 ";
                // An id filter takes precedence: when PKField is set, the other property filters
                // in QueryField are not applied.
                if (!string.IsNullOrWhiteSpace(searchModel.PKField))
                {
                    condition += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchModel.QueryField))
                    condition += " and " + searchModel.QueryField;


                // Keywords are wrapped for LIKE, so 'abc' becomes '%abc%', and the caller's model
                // is changed in place. condition is passed by ref to GetKeywordsSearchCondition,
                // which can extend it with the keyword clause.
                if (!string.IsNullOrWhiteSpace(v_MarinePriceList.Keywords))
                {
                    v_MarinePriceList.Keywords = string.Format("%{0}%", v_MarinePriceList.Keywords);
                    string orSql = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryPriceList, ref condition);
                }
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format(@"select Id,ShippingMethodId,ShippingMethodName,Remarks,ForbidStatus,CreateDate,ModifyDate,ShippingChannelName,Name
                                                                ,CurrencyId,CurrencyName,Sysmbol
                                                                from V_SAL_MarinePriceList 
                                                                where  {0};", condition);
                    // The same model is the parameter object, so @Id, @Keywords and the filter
                    // fragment's parameters are all bound from its properties.
                    lstResult = conn.Query<V_MarinePriceListModel>(strSql, v_MarinePriceList).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }

        /// <summary>
        /// 根据Id返回海运价目表信息
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static MarinePriceListModel QueryMarinePriceListDetail(string Id)
        {
            MarinePriceListModel marinePriceList = new MarinePriceListModel();
            try
            {
                // A blank id fails before any connection is opened.
                if (string.IsNullOrWhiteSpace(Id))
                {
                    throw new Exception("传入参数不对，请核查！");
                }
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format(@"select Id,ShippingMethodId,ShippingMethodName,Remarks,ForbidStatus,
                                                    CreateDate,ModifyDate,ShippingChannelId,ShippingChannelName ,Name
                                                            ,CurrencyId,CurrencyName,Sysmbol
                                                                from V_SAL_MarinePriceList
                                                                where  Id=@Id;");
                    // The header is read from the view by id. The entries below are read from the
                    // base entry table by the same id.
                    marinePriceList = conn.QueryFirstOrDefault<MarinePriceListModel>(strSql, new { Id = Id });
                    //价目表Entry >>>>>>>>>>>>>>>>>>>>
                    strSql = string.Format(@"select t1.FID as Id,t1.FMARINEPRICELISTID as MarinePriceListId,t1.FCOUNTRYID CountryId,t2.FName CountryName,
                                                        t1.FFROMVOLUME as FromVolume,t1.FVOLUMEWEIGHT as VolumeWeight,FFEEMODELID FeemodelId,t4.FNAME FeeModelName,
                                                        t1.FADDRATE as AddRate,t1.FPRICE as Price,t1.FSTARTVOLUME as StartVolume,t1.FENDVOLUME as EndVolume,
                                                        t1.FZONEID ZoneId,t3.FName ZoneName
                                                        from T_SAL_MARINEPRICELISTENTRY t1
                                                        left join T_BD_SUPPORTINFO t2 on t1.FCOUNTRYID=t2.FID
                                                        left join T_BD_SUPPORTINFO t3 on t1.FZONEID=t3.FID
                                                        left join T_BD_SUPPORTINFO t4 on t1.FFEEMODELID=t4.FID
                                                        where t1.FMARINEPRICELISTID=@Id ;"
                    );
                    var marinePriceListEntry = conn.Query<MarinePriceListEntryModel>(strSql, new { Id = Id }).ToList();
                    marinePriceList.EntityCollection = new List<MarinePriceListEntryModel>();
                    // The entries are attached to the returned header as its EntityCollection.
                    marinePriceList.EntityCollection = marinePriceListEntry;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return marinePriceList;
        }

        /// <summary>
        /// 删除海运价目表
        /// </summary>
        /// <param name="marinePriceList"></param>
        /// <returns></returns>
        public static bool DelMarinePriceList(UserSession userSession, MarinePriceListModel MarinePriceList)
        {
            bool Oper = false;
            IDbTransaction trans = null;
            try
            {
                // A null model, or a missing or non-positive id, is refused before any connection
                // is opened.
                if (MarinePriceList == null || MarinePriceList.Id == null || MarinePriceList.Id < 1)
                {
                    throw new Exception("传入的参数不对，价目表Id不允许为空！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();
                    // 删除价目表及其Entry表
                    string strSql = string.Format(@"delete T_SAL_MarinePRICELIST  where FID = @Id;delete T_SAL_MarinePRICELISTENTRY  where FMarinePRICELISTID = @Id;");

                    // Execute reports the combined row count of both deletes. The method does not
                    // inspect it and returns true once the commit succeeds.
                    var Result = conn.Execute(strSql, new { Id = MarinePriceList.Id }, trans);

                    #region 写操作日志
                    // The log records the user, the deleted id and the whole submitted model
                    // serialised as JSON.
                    OperationLogModel opermodel = new OperationLogModel();
                    opermodel.UserId = userSession.UserId;
                    opermodel.BillId = MarinePriceList.Id;
                    opermodel.TableName = DBTableName.MarinePriceList;
                    // The log time is the application server's local time, formatted with the
                    // current culture.
                    opermodel.OperateDate = System.DateTime.Now.ToString();
                    opermodel.OperateType = "删除海运价目表";
                    opermodel.Contents = string.Format("海运价目表{0}已删除", MarinePriceList.Id);
                    opermodel.JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(MarinePriceList);
                    CommonDALHelper.WriteOperateLog(opermodel, conn, null);
                    #endregion

                    trans.Commit();
                    Oper = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Oper;
        }

        /// <summary>
        /// 海运价目表禁用操作
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenMarinePriceList(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool result = false;
            try
            {
                // All of the status logic lives in CommonFunctionDALHelper.Forbidden. This method
                // only picks the marine sales table; any exception propagates to the caller.
                result = CommonFunctionDALHelper.Forbidden(userSession, DBTableName.MarinePriceList, forbiddenModel);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 添加空运价目表
        /// </summary>
        /// <param name="marinePriceListModel"></param>
        /// <returns></returns>
        public static int AddAirPriceList(AirPriceListModel airPriceListModel)
        {
            bool Oper = false;
            var result = 0;
            IDbTransaction trans = null;
            try
            {
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate<AirPriceListModel>(airPriceListModel);
                if (searchModel == null)
                    throw new Exception("插入内容不能为空！");
                // Same rule as the marine add: a header without entries is refused.
                if (airPriceListModel == null || airPriceListModel.EntityCollection == null || airPriceListModel.EntityCollection.Count == 0)
                {
                    throw new Exception("价目表明细不能为空！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();
                    var strSql = "";
                    //搜索当前报价方案是否有所选销售渠道的空运价目表
                    strSql = string.Format(@"select COUNT(FID) as RowIndex from T_SAL_AIRPRICELIST where FSCHEMEID=@SchemeId and FSHIPPINGCHANNELID=@ShippingChannelId "
                        );
                    // Blocks a second air list for the same scheme and channel pair, using the
                    // model's SchemeId and ShippingChannelId as parameters.
                    int count = conn.QueryFirstOrDefault<int>(strSql, airPriceListModel, trans);
                    if (count > 0)
                    {
                        throw new Exception("当前报价方案已经有所选销售渠道的价目表，请勿重复添加！");
                    }
                    strSql = string.Format(@"insert T_SAL_AIRPRICELIST {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchModel.InsertField, searchModel.InsertValue);
                    // The new header id comes from SCOPE_IDENTITY read as Int32. A result of 0
                    // skips the entries and the commit, and the method returns 0.
                    int id = conn.QueryFirstOrDefault<int>(strSql, airPriceListModel, trans);
                    Oper = id > 0 ? true : false;
                    if (Oper)
                    {
                        result = id;
                        //新增空运价目表明细
                        foreach (var entity in airPriceListModel.EntityCollection)
                        {
                            entity.AirPriceListId = id;
                            // The creator is converted with Convert.ToInt32, so an id outside
                            // Int32 range throws and nothing is committed.
                            entity.CreaterId = Convert.ToInt32(airPriceListModel.CreaterId);
                            searchModel = CommonFunctionHelper.GetSearchFormate<AirPriceListEntryModel>(entity);
                            strSql = string.Format(@"insert T_SAL_AIRPRICELISTENTRY {0}
                                                                values {1};", searchModel.InsertField, searchModel.InsertValue);
                            conn.Execute(strSql, entity, trans);
                        }
                        // The header and all entries commit together, only after every entry
                        // insert has succeeded.
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 空运价目表导入
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="importAirPriceList"></param>
        /// <returns></returns>
        public static bool ImportAirPriceList(UserSession userSession, ImportAirPriceListModel importAirPriceList)
        {
            bool result = false;
            DataTable dt = new DataTable();
            IDbTransaction trans = null;
            try
            {
                if (string.IsNullOrWhiteSpace(importAirPriceList.FilePath))
                {
                    throw new Exception("文件名必须传入!");
                }
                string filePath = GetImportFilePath(importAirPriceList.FilePath);
                if (!System.IO.File.Exists(filePath))
                {
                    throw new Exception(String.Format("{0}没有找到文件!", filePath));
                }
                ExcelHeper.ReadExcelFile(filePath, ref dt, null);
                if (dt == null || dt.Rows.Count == 0)
                    throw new Exception("文件内容是空的!");
                // Required headers for the air sheet. The handling-fee column that is read later
                // for one login company is not in this list.
                List<string> lstColumns = new List<string>();
                lstColumns.Add("销售渠道");
                lstColumns.Add("币别");
                lstColumns.Add("收费模式");
                lstColumns.Add("免抛重量");
                lstColumns.Add("计算系数");
                lstColumns.Add("国家");
                lstColumns.Add("开始重量");
                lstColumns.Add("截止重量");
                lstColumns.Add("计费模式");
                lstColumns.Add("费用");
                lstColumns.Add("单重");
                lstColumns.Add("计算首重");
                lstColumns.Add("备注");
                List<string> lstNotFoundColumns = new List<string>();
                foreach (string str in lstColumns)
                {
                    bool colExists = false;
                    foreach (DataColumn tempCol in dt.Columns)
                    {
                        if (string.Compare(tempCol.ColumnName, str, true) == 0)
                        {
                            colExists = true;
                            break;
                        }
                    }

                    if (!colExists)
                    {
                        lstNotFoundColumns.Add(str);
                    }
                }
                if (lstNotFoundColumns.Count > 0)
                {
                    throw new Exception(String.Format("列{0} 没有找到! ", string.Join(";", lstNotFoundColumns)));
                }
                var result1 = 0;
                string strSql = "";
                trans = null;
                List<SupportInfoModel> countryList = CommonCache.GetSupportInfoByNumber("ZCGJ");  //国家
                // Billing modes for air rows are looked up under a different cache code from the
                // one the marine import uses.
                List<SupportInfoModel> feeModelList = CommonCache.GetSupportInfoByNumber("JFMS");  //计费模式
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();
                    int result3 = 0;
                    //空运价目表
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];
                        var airPriceList = new AirPriceListModel();
                        var airPriceListEntry = new AirPriceListEntryModel();
                        // Name-like cells are trimmed before lookup. The numeric cells are not
                        // trimmed, but Convert accepts surrounding white space when it parses
                        // numbers.
                        string currencyName = Convert.ToString(dr["币别"]).Trim();
                        string name = Convert.ToString(dr["销售渠道"]).Trim();
                        string chargingMode = Convert.ToString(dr["收费模式"]).Trim();
                        string freeWeight = Convert.ToString(dr["免抛重量"]);
                        string calRadio = Convert.ToString(dr["计算系数"]);
                        string countryName = Convert.ToString(dr["国家"]).Trim();
                        string fromWeight = Convert.ToString(dr["开始重量"]);
                        string endWeight = Convert.ToString(dr["截止重量"]);
                        string price = Convert.ToString(dr["费用"]);
                        string feemodel = Convert.ToString(dr["计费模式"]).Trim();
                        string unitWeight = Convert.ToString(dr["单重"]);
                        string remarks = Convert.ToString(dr["备注"]);
                        airPriceList.Remarks = remarks;
                        string taxRate = "";
                        // The extra handling-fee column is read only when the session's
                        // LoginCompany equals this value. Because the column is not in the
                        // required list, a sheet without it fails at this indexer with DataRow's
                        // own exception.
                        if (userSession.LoginCompany == "norrevo")
                        {
                            taxRate = Convert.ToString(dr["处理费"]);
                        }
                        string isFirstWeight = Convert.ToString(dr["计算首重"]).Trim();
                        strSql = string.Format(@"SELECT FID from T_BD_CURRENCY where FNAME=@Name "
                        );
                        // Currency is matched on exact name. A missing name gives null, fails the
                        // > 0 test and throws with the name shown.
                        long? currency = conn.QueryFirstOrDefault<long?>(strSql, new { Name = currencyName }, trans);
                        if (currency > 0)
                        {
                            airPriceList.CurrencyId = currency;
                        }
                        else
                        {
                            throw new Exception(String.Format("没有找到币别名称为{0}的币种，请检查.",currencyName));
                        }
                        strSql = string.Format(@"SELECT FID from T_BD_SHIPPINGCHANNELENTRY where FNAME=@Name "
                        );
                        // Unlike the marine import, only the channel id is read. No shipping
                        // method is stored on the air header.
                        long? shipping = conn.QueryFirstOrDefault<long?>(strSql, new { Name = name }, trans);
                        if (shipping > 0)
                        {
                            airPriceList.ShippingChannelId = shipping;
                        }
                        else
                        {
                            throw new Exception(String.Format("没有找到销售渠道名称为{0}的销售渠道，请检查.", name));
                        }
                        // 过滤重复内容
                        strSql = string.Format(@"Select FID as Id from T_SAL_AIRPRICELIST 
                                                        where FSchemeId=@SchemeId and FSHIPPINGCHANNELID=@ShippingChannelId ;");
                        // Returns the id of an existing header for this scheme and channel, or 0.
                        // An existing header is reused and none of its fields change.
                        var count = conn.QueryFirstOrDefault<long>(strSql, new { SchemeId = importAirPriceList.SchemeId, ShippingChannelId = airPriceList.ShippingChannelId }, trans);
                        if (count > 0)
                        {
                            result1 = Convert.ToInt32(count);
                        }
                        else
                        {
                            // The coefficient and the free weight default to 0 when blank and must
                            // otherwise be whole-number text. Both come only from the row that
                            // creates the header.
                            if (!string.IsNullOrWhiteSpace(calRadio))
                            {
                                airPriceList.CalRadio = Convert.ToInt32(calRadio);
                            }
                            else
                            {
                                airPriceList.CalRadio = 0;
                            }
                            airPriceList.ChargingMode = chargingMode;
                            if (!string.IsNullOrWhiteSpace(freeWeight))
                            {
                                airPriceList.FreeWeight = Convert.ToInt32(freeWeight);
                            }
                            else
                            {
                                airPriceList.FreeWeight = 0;
                            }
                            airPriceList.Name = name;
                            if (userSession != null)
                                airPriceList.CreaterId = userSession.UserId;
                            airPriceList.SchemeId = importAirPriceList.SchemeId;
                            SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate<AirPriceListModel>(airPriceList);
                            int insertId = 0;
                            strSql = string.Format(@"insert T_SAL_AIRPRICELIST {0}
                                                            values {1};SELECT SCOPE_IDENTITY();", searchModel.InsertField, searchModel.InsertValue);
                            // The new id comes from SCOPE_IDENTITY. result1 is assigned only when
                            // that id is positive.
                            insertId = conn.QueryFirstOrDefault<int>(strSql, airPriceList, trans);
                            if (insertId > 0)
                            {
                                result1 = insertId;
                            }
                        }

                        //空运价目表明细AirPriceListEntryModel
                        if (result1 > 0)
                        {
                            airPriceListEntry.AirPriceListId = result1;
                            // Both weights are required and parsed first, so the duplicate check
                            // below always compares actual numbers.
                            if (!string.IsNullOrWhiteSpace(fromWeight))
                            {
                                airPriceListEntry.FromWeight = Convert.ToDecimal(fromWeight);
                            }
                            else
                            {
                                throw new Exception(string.Format("开始重量没有值,请检查"));
                            }
                            if (!string.IsNullOrWhiteSpace(endWeight))
                            {
                                airPriceListEntry.EndWeight = Convert.ToDecimal(endWeight);
                            }
                            else
                            {
                                throw new Exception(String.Format("截止重量没有值,请检查"));
                            }
                            if (!string.IsNullOrWhiteSpace(countryName))
                            {
                                foreach (var country in countryList)
                                {
                                    if (country.Name == countryName)
                                    {
                                        airPriceListEntry.CountryId = country.Id;
                                    }
                                }
                                if (airPriceListEntry.CountryId == null || airPriceListEntry.CountryId <= 0)
                                {
                                    throw new Exception(String.Format("没有找到国家名称为{0}的国家，请检查", countryName));
                                }

                                // Rejects a row that repeats the country, list, start weight and
                                // end weight of an existing entry, including entries inserted
                                // earlier from this same file, because the query runs inside the
                                // transaction.
                                strSql = string.Format(
                                    @"select FID from T_SAL_AIRPRICELISTENTRY where FCountryId=@CountryId and FAIRPRICELISTID=@AirPriceListId and FFROMWEIGHT=@FromWeight and FENDWEIGHT=@EndWeight");
                                long getseed = conn.QueryFirstOrDefault<long>(strSql,
                                    new
                                    {
                                        CountryId = airPriceListEntry.CountryId,
                                        AirPriceListId = result1,
                                        FromWeight = airPriceListEntry.FromWeight,
                                        EndWeight = airPriceListEntry.EndWeight
                                    }, trans);
                                if (getseed > 0)
                                {
                                    throw new Exception(String.Format("当前报价方案已有国家为{0}的价目表，请检查", countryName));
                                }
                            }
                            else
                            {
                                throw new Exception(String.Format("国家没有值,请检查"));
                            }
                            if (!string.IsNullOrWhiteSpace(feemodel))
                            {
                                // Compares the trimmed cell with the untrimmed cached name
                                // exactly. The loop does not break, so the last match wins.
                                foreach (var feem in feeModelList)
                                {
                                    if (feemodel == feem.Name)
                                    {
                                        airPriceListEntry.FeemodelId = feem.Id.ToString();
                                    }
                                }
                                if (string.IsNullOrWhiteSpace(airPriceListEntry.FeemodelId))
                                {
                                    throw new Exception(String.Format("计费模式的值有误，请检查"));
                                }
                            }
                            else
                            {
                                throw new Exception(String.Format("计费模式没有值，请检查"));
                            }
                            if (!string.IsNullOrWhiteSpace(price))
                            {
                                airPriceListEntry.Price = Convert.ToDecimal(price);
                            }
                            else
                            {
                                throw new Exception(String.Format("费用没有值，请检查"));
                            }
                            if (!string.IsNullOrWhiteSpace(unitWeight))
                            {
                                airPriceListEntry.UnitWeight = Convert.ToDecimal(unitWeight);
                            }
                            else
                            {
                                throw new Exception(String.Format("单重没有值，请检查"));
                            }
                            if (!string.IsNullOrWhiteSpace(isFirstWeight))
                            {
                                // Only the exact text 是 sets the flag to 1. Any other non-blank
                                // value, such as 否 or Y, stores 0.
                                airPriceListEntry.IsFirstWeight = Convert.ToInt32(isFirstWeight == "是" ? "1" : "0");
                            }
                            else
                            {
                                throw new Exception(String.Format("计费首重没有值，请检查"));
                            }
                            // For that one company the handling fee is required and is stored as
                            // text on the entry.
                            if (userSession.LoginCompany == "norrevo")
                            {
                                if (!string.IsNullOrWhiteSpace(taxRate))
                                {
                                    airPriceListEntry.处理费 = taxRate;
                                }
                                else
                                {
                                    throw new Exception(String.Format("处理费没有值，请检查"));
                                }
                            }
                            //新增空运价目表明细
                            SearchFormateModel searchModel2 = CommonFunctionHelper.GetSearchFormate<AirPriceListEntryModel>(airPriceListEntry);
                            strSql = string.Format(@"insert T_SAL_AIRPRICELISTENTRY {0}
                                                        values {1};SELECT SCOPE_IDENTITY();", searchModel2.InsertField, searchModel2.InsertValue);
                            result3 = conn.QueryFirstOrDefault<int>(strSql, airPriceListEntry, trans);
                        }
                    }
                    // Reached only after every row passed, so all headers and entries from the
                    // file commit as one unit.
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

        /// <summary>
        /// 修改空运价目表
        /// </summary>
        /// <param name="marinePriceListModel"></param>
        /// <returns></returns>
        public static bool ModifyAirPriceList(AirPriceListModel airPriceListModel)
        {
            bool Oper = false;
            IDbTransaction trans = null;
            try
            {
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate<AirPriceListModel>(airPriceListModel);
                if (searchModel == null)
                    throw new Exception("修改内容不能为空！");
                if (airPriceListModel == null || airPriceListModel.EntityCollection == null || airPriceListModel.EntityCollection.Count == 0)
                {
                    throw new Exception("价目表明细不能为空！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();
                    var strSql = string.Format(@"update T_SAL_AIRPRICELIST set {0}
                                                                where FID=@Id;", searchModel.UpdateField, searchModel.PKField);
                    // Zero rows updated means the header id matched nothing. Then no entries are
                    // touched, nothing is committed and the method returns false.
                    int count = conn.Execute(strSql, airPriceListModel, trans);
                    Oper = count > 0 ? true : false;
                    if (Oper)
                    {
                        //删掉空运价目表Entry表 当前价目表Id下不是记录的 Entry表信息
                        var KeepEntryIds = airPriceListModel.EntityCollection.Select(i => i.Id).Distinct().ToList();
                        for (int i = 0; i < KeepEntryIds.Count; i++)
                        {
                            if (KeepEntryIds[i] == null || KeepEntryIds[i] < 1)
                            {
                                KeepEntryIds.RemoveAt(i);
                            }
                        }
                        if (KeepEntryIds != null && KeepEntryIds.Count > 0)
                        {
                            strSql = string.Format(@"delete from T_SAL_AIRPRICELISTENTRY 
                                                                    where FAIRPRICELISTID=@AirPriceListId and  FID not in @Ids;");
                            conn.Execute(strSql, new { Ids = KeepEntryIds, AirPriceListId = airPriceListModel.Id }, trans);
                        }
                        //修改空运价目表明细
                        foreach (var entity in airPriceListModel.EntityCollection)
                        {
                            // A positive id updates the stored entry. Anything else is inserted
                            // under this header.
                            if (entity.Id > 0)
                            {
                                // The ids pass through Convert.ToInt32, so a null header value
                                // becomes 0 on the entry rather than throwing.
                                entity.ModifierId = Convert.ToInt32(airPriceListModel.ModifierId);
                                entity.ModifyDate = airPriceListModel.ModifyDate;
                                searchModel = CommonFunctionHelper.GetSearchFormate<AirPriceListEntryModel>(entity);
                                strSql = string.Format(@"Update T_SAL_AIRPRICELISTENTRY set {0} where FID=@Id;", searchModel.UpdateField, searchModel.PKField);
                                conn.Execute(strSql, entity, trans);
                            }
                            else
                            {
                                entity.CreaterId =Convert.ToInt32(airPriceListModel.CreaterId);
                                entity.AirPriceListId = airPriceListModel.Id;
                                searchModel = CommonFunctionHelper.GetSearchFormate<AirPriceListEntryModel>(entity);
                                strSql = string.Format(@"insert T_SAL_AIRPRICELISTENTRY {0}
                                                                values {1};", searchModel.InsertField, searchModel.InsertValue);
                                conn.Execute(strSql, entity, trans);
                            }
                        }
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Oper;
        }

        /// <summary>
        /// 根据条件查询空运价目表列表数据
        /// </summary>
        /// <param name="v_MarinePriceList"></param>
        /// <returns></returns>
        public static List<V_AirPriceListModel> QueryAirPriceList(V_AirPriceListModel airPriceListModel)
        {
            List<V_AirPriceListModel> lstResult = new List<V_AirPriceListModel>();
            try
            {
                // The customer and saler filters are taken off the model so the generic filter
                // builder does not turn them into view columns; they match the quotation scheme
                // of the customer, or of the saler's customers.
                long? customerId = 0;
                // Only a positive id counts as a filter; a null or 0 id leaves the model
                // untouched. After this call the caller's model has CustomerId and SalerId set to
                // null.
                if (airPriceListModel.CustomerId != null && airPriceListModel.CustomerId > 0)
                {
                    customerId = airPriceListModel.CustomerId;
                    airPriceListModel.CustomerId = null;
                }
                long? salerId = 0;
                if (airPriceListModel.SalerId != null && airPriceListModel.SalerId > 0)
                {
                    salerId = airPriceListModel.SalerId;
                    airPriceListModel.SalerId = null;
                }
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate<V_AirPriceListModel>(airPriceListModel);
                string condition = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchModel.PKField))
                {
                    condition += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchModel.QueryField))
                    condition += " and " + searchModel.QueryField;

                if (!string.IsNullOrWhiteSpace(airPriceListModel.Keywords))
                {
                    airPriceListModel.Keywords = string.Format("%{0}%", airPriceListModel.Keywords);
                    string orSql = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryPriceList, ref condition);
                }
                // The parameter bag is seeded from the model so that the extra filter ids can sit
                // next to its properties. The Filter prefix keeps their names apart from the
                // model's own properties.
                DynamicParameters parameters = new DynamicParameters(airPriceListModel);
                if (customerId > 0)
                {
                    // Keeps lists whose scheme is the scheme of the given customer row.
                    condition += " and SchemeId in (select FSCHEMEID from T_BD_CUSTOMER where FID=@FilterCustomerId)";
                    parameters.Add("FilterCustomerId", customerId);
                }
                if (salerId > 0)
                {
                    // Keeps lists whose scheme belongs to any customer of this saler. With both
                    // filters set, a list must pass both.
                    condition += " and SchemeId in (select FSCHEMEID from T_BD_CUSTOMER where FSALEERID=@FilterSalerId)";
                    parameters.Add("FilterSalerId", salerId);
                }
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format(@"select Id,ShippingChannelId,shippingChannelName,ShippingMethodName
                                                                ,ChargingMode,FreeWeight,CalRadio,Name,Remarks,ForbidStatus,CreateDate,ModifyDate
                                                                ,CurrencyId,CurrencyName,Sysmbol
                                                                from V_SAL_AirPriceList 
                                                                where {0};", condition);
                    // The parameter bag carries the model's properties, including the LIKE-wrapped
                    // Keywords, plus any filter ids added above.
                    lstResult = conn.Query<V_AirPriceListModel>(strSql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }

        /// <summary>
        /// 根据Id返回空运价目表信息
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static AirPriceListModel QueryAirPriceListDetail(string Id)
        {
            AirPriceListModel airPriceList = new AirPriceListModel();
            try
            {
                if (string.IsNullOrWhiteSpace(Id))
                {
                    throw new Exception("传入参数不对，请核查！");
                }
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format(@"select Id,ShippingChannelId,shippingChannelName,Name
                                                                ,ChargingMode,FreeWeight,CalRadio ,CurrencyId,CurrencyName,Sysmbol
                                                                ,Remarks,ForbidStatus,CreateDate,ModifyDate
                                                                from V_SAL_AirPriceList
                                                                where  Id=@Id;");
                    airPriceList = conn.QueryFirstOrDefault<AirPriceListModel>(strSql, new { Id = Id });
                    //价目表Entry >>>>>>>>>>>>>>>>>>>>>
                    strSql = string.Format(@"select t1.FID as Id,t1.FAIRPRICELISTID as AirPriceListId,t1.FCOUNTRYID as CountryId,t2.FNAME as CountryName
                                                        ,t1.FFROMWEIGHT as FromWeight,t1.FENDWEIGHT as EndWeight,t1.FZONEID ZoneId,t3.FName ZoneName
                                                        ,t1.FPRICE as Price,t1.FTAXRATE as TaxRate,t1.FFEEMODELID as FeemodelId,t1.FUNITWEIGHT as UnitWeight,t4.FNAME as FeeModelName,
                                                        t1.FISFIRSTWEIGHT as IsFirstWeight,case when isnull(t1.FISFIRSTWEIGHT,0)=1 then  '是' else '否' end as IsFirstWeightName ,t1.f处理费 处理费
                                                        from T_SAL_AIRPRICELISTENTRY t1
                                                        left join T_BD_SUPPORTINFO t4 on t1.FFEEMODELID=t4.FID
                                                        left join T_BD_SUPPORTINFO t2 on t1.FCOUNTRYID=t2.FID
                                                        left join T_BD_SUPPORTINFO t3 on t1.FZONEID=t3.FID
                                                        where t1.FAIRPRICELISTID=@Id ;"
                    );
                    var airPriceListEntry = conn.Query<AirPriceListEntryModel>(strSql, new { Id = Id }).ToList();
                    airPriceList.EntityCollection = new List<AirPriceListEntryModel>();
                    airPriceList.EntityCollection = airPriceListEntry;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return airPriceList;
        }

        /// <summary>
        /// 删除空运价目表
        /// </summary>
        /// <param name="marinePriceList"></param>
        /// <returns></returns>
        public static bool DelAirPriceList(UserSession userSession, V_AirPriceListModel v_AirPriceListModel)
        {
            bool Oper = false;
            IDbTransaction trans = null;
            try
            {
                if (v_AirPriceListModel == null || v_AirPriceListModel.Id == null || v_AirPriceListModel.Id < 1)
                {
                    throw new Exception("传入的参数不对，价目表Id不允许为空！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();
                    // 删除价目表及其Entry表
                    string strSql = string.Format(@"delete T_SAL_AIRPRICELIST  where FID = @Id;delete T_SAL_AIRPRICELISTENTRY  where FAIRPRICELISTID = @Id;");

                    var Result = conn.Execute(strSql, new { Id = v_AirPriceListModel.Id }, trans);

                    #region 写操作日志
                    OperationLogModel opermodel = new OperationLogModel();
                    opermodel.UserId = userSession.UserId;
                    opermodel.BillId = v_AirPriceListModel.Id;
                    opermodel.TableName = DBTableName.AirPriceList;
                    opermodel.OperateDate = System.DateTime.Now.ToString();
                    opermodel.OperateType = "删除空运价目表";
                    opermodel.Contents = string.Format("空运价目表{0}已删除", v_AirPriceListModel.Id);
                    // The log stores the submitted view model serialised as JSON, together with
                    // the user and the deleted id.
                    opermodel.JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(v_AirPriceListModel);
                    CommonDALHelper.WriteOperateLog(opermodel, conn, null);
                    #endregion
                    trans.Commit();
                    Oper = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Oper;
        }

        /// <summary>
        /// 空运价目表禁用操作
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenAirPriceList(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool result = false;
            try
            {
                // Delegates to the shared Forbidden routine with the air sales table name.
                result = CommonFunctionDALHelper.Forbidden(userSession, DBTableName.AirPriceList, forbiddenModel);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 添加海运业务成本价目表
        /// </summary>
        /// <param name="marinePriceListModel"></param>
        /// <returns></returns>
        public static bool AddMarineShippingPriceList(MarineCostPriceListModel marineShippingPriceListModel)
        {
            bool Oper = false;
            IDbTransaction trans = null;
            try
            {
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate<MarineCostPriceListModel>(marineShippingPriceListModel);
                if (searchModel == null)
                    throw new Exception("插入内容不能为空！");
                // Checks for a duplicate header id and channel through CommonFunctionDALHelper,
                // before the transaction is opened.
                var isRepeat = CommonFunctionDALHelper.JudgeMarineShippingPriceListRepeat(marineShippingPriceListModel.Id, marineShippingPriceListModel.ChannelId);
                if (isRepeat)
                {
                    throw new Exception(string.Format("该渠道成本价目表已经添加，不允许重复添加！"));
                }
                if (marineShippingPriceListModel == null || marineShippingPriceListModel.EntityCollection == null || marineShippingPriceListModel.EntityCollection.Count == 0)
                {
                    throw new Exception("价目表明细不能为空！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();
                    var strSql = string.Format(@"insert T_BD_MARINECOSTPRICELIST {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchModel.InsertField, searchModel.InsertValue);
                    int id = conn.QueryFirstOrDefault<int>(strSql, marineShippingPriceListModel, trans);
                    Oper = id > 0 ? true : false;
                    if (Oper)
                    {
                        #region 写操作日志
                        OperationLogModel opermodel = new OperationLogModel();
                        opermodel.UserId = marineShippingPriceListModel.CreaterId;
                        opermodel.BillId = marineShippingPriceListModel.Id;
                        opermodel.TableName = DBTableName.WAYBILL;
                        opermodel.OperateDate = System.DateTime.Now.ToString();
                        opermodel.OperateType = "新增海运成本价目表";
                        opermodel.Contents = string.Format("新增海运成本价目表{0}", marineShippingPriceListModel.ChannelName);
                        opermodel.JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(marineShippingPriceListModel);
                        // This log write passes the open transaction, so the log row is rolled
                        // back together with the header if a later entry insert fails.
                        CommonDALHelper.WriteOperateLog(opermodel, conn, trans);
                        #endregion
                        //新增海运价目表明细
                        foreach (var entity in marineShippingPriceListModel.EntityCollection)
                        {
                            // Cost entries link to their header through MarinePriceListId, set to
                            // the new identity, and take the header's creator.
                            entity.MarinePriceListId = id;
                            entity.CreaterId = marineShippingPriceListModel.CreaterId;
                            searchModel = CommonFunctionHelper.GetSearchFormate<MarineCostPriceListEntryModel>(entity);
                            strSql = string.Format(@"insert T_BD_MARINECOSTPRICELISTENTRY {0}
                                                                values {1};", searchModel.InsertField, searchModel.InsertValue);
                            conn.Execute(strSql, entity, trans);
                        }
                        // The header, the log and all entries commit together.
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Oper;
        }

        /// <summary>
        /// 修改海运业务成本价目表
        /// </summary>
        /// <param name="marinePriceListModel"></param>
        /// <returns></returns>
        public static bool ModifyMarineShippingPriceList(MarineCostPriceListModel marineShippingPriceListModel)
        {
            bool Oper = false;
            IDbTransaction trans = null;
            try
            {
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate<MarineCostPriceListModel>(marineShippingPriceListModel);
                if (searchModel == null)
                    throw new Exception("修改内容不能为空！");
                // The update runs the same repeat check, with the header's own id and channel.
                var isRepeat = CommonFunctionDALHelper.JudgeMarineShippingPriceListRepeat(marineShippingPriceListModel.Id, marineShippingPriceListModel.ChannelId);
                if (isRepeat)
                {
                    throw new Exception(string.Format("该渠道成本价目表已经添加，不允许重复添加！"));
                }
                if (marineShippingPriceListModel == null || marineShippingPriceListModel.EntityCollection == null || marineShippingPriceListModel.EntityCollection.Count == 0)
                {
                    throw new Exception("价目表明细不能为空！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();
                    var strSql = string.Format(@"update T_BD_MARINECOSTPRICELIST set {0}
                                                                where FID=@Id;", searchModel.UpdateField, searchModel.PKField);
                    int count = conn.Execute(strSql, marineShippingPriceListModel, trans);
                    Oper = count > 0 ? true : false;
                    if (Oper)
                    {
                        #region 写操作日志
                        OperationLogModel opermodel = new OperationLogModel();
                        opermodel.UserId = marineShippingPriceListModel.ModifierId;
                        opermodel.BillId = marineShippingPriceListModel.Id;
                        opermodel.TableName = DBTableName.WAYBILL;
                        opermodel.OperateDate = System.DateTime.Now.ToString();
                        opermodel.OperateType = "修改海运成本价目表";
                        opermodel.Contents = string.Format("修改海运成本价目表{0}", marineShippingPriceListModel.ChannelName);
                        opermodel.JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(marineShippingPriceListModel);
                        // As in the add path, the log row joins the transaction and is kept only
                        // if the commit is reached.
                        CommonDALHelper.WriteOperateLog(opermodel, conn, trans);
                        #endregion
                        //删掉海运价目表Entry表 当前价目表Id下不是记录的 Entry表信息
                        var KeepEntryIds = marineShippingPriceListModel.EntityCollection.Where(i => i.Id > 0).Select(i => i.Id).Distinct().ToList();
                        if (KeepEntryIds != null && KeepEntryIds.Count > 0)
                        {
                            strSql = string.Format(@"delete from  T_BD_MARINECOSTPRICELISTENTRY 
                                                                where FMARINEPRICELISTID=@MarinePriceListId and  FID not in @Ids;");
                            conn.Execute(strSql, new { Ids = KeepEntryIds, MarinePriceListId = marineShippingPriceListModel.Id }, trans);
                        }
                        //修改海运价目表明细
                        foreach (var entity in marineShippingPriceListModel.EntityCollection)
                        {
                            // A positive id updates the stored entry with the header's modifier
                            // and date. Otherwise the entry is inserted under this header with the
                            // header's creator.
                            if (entity.Id > 0)
                            {
                                entity.ModifierId = marineShippingPriceListModel.ModifierId;
                                entity.ModifyDate = marineShippingPriceListModel.ModifyDate;
                                searchModel = CommonFunctionHelper.GetSearchFormate<MarineCostPriceListEntryModel>(entity);
                                strSql = string.Format(@"Update T_BD_MARINECOSTPRICELISTENTRY set {0} where FID=@Id;", searchModel.UpdateField, searchModel.PKField);
                                conn.Execute(strSql, entity, trans);
                            }
                            else
                            {
                                entity.CreaterId = marineShippingPriceListModel.CreaterId;
                                entity.MarinePriceListId = marineShippingPriceListModel.Id;
                                searchModel = CommonFunctionHelper.GetSearchFormate<MarineCostPriceListEntryModel>(entity);
                                strSql = string.Format(@"insert T_BD_MARINECOSTPRICELISTENTRY {0}
                                                                values {1};", searchModel.InsertField, searchModel.InsertValue);
                                conn.Execute(strSql, entity, trans);
                            }
                        }
                        // The header update, the log, the deletes, the updates and the inserts
                        // commit together.
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Oper;
        }

        /// <summary>
        /// 根据条件查询海运业务成本价目表列表数据
        /// </summary>
        /// <param name="v_MarinePriceList"></param>
        /// <returns></returns>
        public static List<V_MarineCostPriceListModel> QueryMarineShippingPriceList(V_MarineCostPriceListModel marineShippingPriceListModel, UserSession userSession)
        {
            List<V_MarineCostPriceListModel> lstResult = new List<V_MarineCostPriceListModel>();
            try
            {
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate<V_MarineCostPriceListModel>(marineShippingPriceListModel);
                string condition = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchModel.PKField))
                {
                    condition += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchModel.QueryField))
                    condition += " and " + searchModel.QueryField;

                DynamicParameters parameters = new DynamicParameters(marineShippingPriceListModel);
                // A non-blank AllCompany list restricts results to those company ids. Without a
                // session, or with a blank list, no company filter is added.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    condition += " and CompanyId in @CompanyIds ";
                    // Splits on commas, trims white space and single quotes and drops empty
                    // pieces. For example, '3', '7', becomes 3 and 7, which Dapper expands into
                    // the IN list.
                    parameters.Add("CompanyIds", userSession.AllCompany.Split(',').Select(item => item.Trim().Trim('\'')).Where(item => item.Length > 0).ToList());
                }

                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format(@"select Id,ChannelId,ChannelNumber,ChannelName,Remarks
                                                                ,ForbidStatus,CreateDate,SupplierName,SupplierNumber,ModifyDate
                                                                from V_BD_MarineCostPriceList
                                                                where  {0};", condition);
                    // Binds through the DynamicParameters bag so that the model's properties and
                    // the company list share one parameter set.
                    lstResult = conn.Query<V_MarineCostPriceListModel>(strSql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }

        /// <summary>
        /// 海运业务成本价目表禁用操作
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenMarineShippingPriceList(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool result = false;
            try
            {
                // Delegates to the shared Forbidden routine with the marine cost table name.
                result = CommonFunctionDALHelper.Forbidden(userSession, DBTableName.MarineShippingPriceList, forbiddenModel);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 根据id返回海运业务成本信息
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static MarineCostPriceListModel QueryMarineShippingPriceListDetail(string Id)
        {
            MarineCostPriceListModel marinePriceList = new MarineCostPriceListModel();
            try
            {
                if (string.IsNullOrWhiteSpace(Id))
                {
                    throw new Exception("传入参数不对，请核查！");
                }
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format(@"select Id,ChannelId,ChannelNumber,ChannelName,Remarks
                                                                ,ForbidStatus,CreateDate,SupplierName,SupplierNumber,ModifyDate
                                                                from V_BD_MarineCostPriceList
                                                                where  Id=@Id;");
                    marinePriceList = conn.QueryFirstOrDefault<MarineCostPriceListModel>(strSql, new { Id = Id });
                    //价目表Entry >>>>>>>>>>>>>>>>>>>>
                    strSql = string.Format(@"select t1.FID as Id,t1.FMARINEPRICELISTID as MarinePriceListId
                                                        ,t1.FFROMVOLUME as FromVolume,t1.FVOLUMEWEIGHT as VolumeWeight
                                                        ,t1.FPRICE as Price,t1.FENDVOLUME as EndVolume ,t1.FStartVOLUME as StartVolume 
                                                        from T_BD_MARINECOSTPRICELISTENTRY t1
                                                        where t1.FMARINEPRICELISTID=@Id;"
                    );
                    var marinePriceListEntry = conn.Query<MarineCostPriceListEntryModel>(strSql, new { Id = Id }).ToList();
                    marinePriceList.EntityCollection = new List<MarineCostPriceListEntryModel>();
                    marinePriceList.EntityCollection = marinePriceListEntry;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return marinePriceList;
        }

        /// <summary>
        /// 添加空运业务成本价目表
        /// </summary>
        /// <param name="marinePriceListModel"></param>
        /// <returns></returns>
        public static bool AddAirShippingPriceList(AirCostPriceListModel airShippingPriceListModel)
        {
            bool Oper = false;
            IDbTransaction trans = null;
            try
            {
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate<AirCostPriceListModel>(airShippingPriceListModel);
                if (searchModel == null)
                    throw new Exception("插入内容不能为空！");
                // Checks for a duplicate through the air variant of the repeat test, before the
                // transaction opens.
                var isRepeat = CommonFunctionDALHelper.JudgeAirShippingPriceListRepeat(airShippingPriceListModel.Id, airShippingPriceListModel.ChannelId);
                if (isRepeat)
                {
                    throw new Exception(string.Format("该渠道成本价目表已经添加，不允许重复添加！"));
                }
                if (airShippingPriceListModel == null || airShippingPriceListModel.EntityCollection == null || airShippingPriceListModel.EntityCollection.Count == 0)
                {
                    throw new Exception("价目表明细不能为空！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();
                    var strSql = string.Format(@"insert T_BD_AIRCOSTPRICELIST {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchModel.InsertField, searchModel.InsertValue);
                    int id = conn.QueryFirstOrDefault<int>(strSql, airShippingPriceListModel, trans);
                    Oper = id > 0 ? true : false;
                    if (Oper)
                    {
                        #region 写操作日志
                        OperationLogModel opermodel = new OperationLogModel();
                        opermodel.UserId = airShippingPriceListModel.CreaterId;
                        opermodel.BillId = airShippingPriceListModel.Id;
                        opermodel.TableName = DBTableName.WAYBILL;
                        opermodel.OperateDate = System.DateTime.Now.ToString();
                        opermodel.OperateType = "新增空运成本价目表";
                        opermodel.Contents = string.Format("新增空运成本价目表{0}", airShippingPriceListModel.ChannelName);
                        opermodel.JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(airShippingPriceListModel);
                        // The log write joins the transaction, so it is rolled back if an entry
                        // insert fails.
                        CommonDALHelper.WriteOperateLog(opermodel, conn, trans);
                        #endregion
                        //新增空运价目表明细
                        foreach (var entity in airShippingPriceListModel.EntityCollection)
                        {
                            // Air cost entries go to T_BD_AIRCOSTPRICELISTENTITY, linked by
                            // AirPriceListId to the new header id.
                            entity.AirPriceListId = id;
                            entity.CreaterId = Convert.ToInt32(airShippingPriceListModel.CreaterId);
                            searchModel = CommonFunctionHelper.GetSearchFormate<AirCostPriceListEntryModel>(entity);
                            strSql = string.Format(@"insert T_BD_AIRCOSTPRICELISTENTITY {0}
                                                                values {1};", searchModel.InsertField, searchModel.InsertValue);
                            conn.Execute(strSql, entity, trans);
                        }
                        // The header, the log and all entries commit together.
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Oper;
        }

        /// <summary>
        /// 修改空运业务成本价目表
        /// </summary>
        /// <param name="marinePriceListModel"></param>
        /// <returns></returns>
        public static bool ModifyAirShippingPriceList(AirCostPriceListModel airShippingPriceListModel)
        {
            bool Oper = false;
            IDbTransaction trans = null;
            try
            {
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate<AirCostPriceListModel>(airShippingPriceListModel);
                if (searchModel == null)
                    throw new Exception("修改内容不能为空！");
                // The air update runs the same repeat check by id and channel before any write.
                var isRepeat = CommonFunctionDALHelper.JudgeAirShippingPriceListRepeat(airShippingPriceListModel.Id, airShippingPriceListModel.ChannelId);
                if (isRepeat)
                {
                    throw new Exception(string.Format("该渠道成本价目表已经添加，不允许重复添加！"));
                }
                if (airShippingPriceListModel == null || airShippingPriceListModel.EntityCollection == null || airShippingPriceListModel.EntityCollection.Count == 0)
                {
                    throw new Exception("价目表明细不能为空！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();
                    var strSql = string.Format(@"update T_BD_AIRCOSTPRICELIST set {0}
                                                                where FID=@Id;", searchModel.UpdateField, searchModel.PKField);
                    int count = conn.Execute(strSql, airShippingPriceListModel, trans);
                    Oper = count > 0 ? true : false;
                    if (Oper)
                    {
                        #region 写操作日志
                        OperationLogModel opermodel = new OperationLogModel();
                        opermodel.UserId = airShippingPriceListModel.ModifierId;
                        opermodel.BillId = airShippingPriceListModel.Id;
                        opermodel.TableName = DBTableName.WAYBILL;
                        opermodel.OperateDate = System.DateTime.Now.ToString();
                        opermodel.OperateType = "修改空运成本价目表";
                        opermodel.Contents = string.Format("修改空运成本价目表{0}", airShippingPriceListModel.ChannelName);
                        opermodel.JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(airShippingPriceListModel);
                        CommonDALHelper.WriteOperateLog(opermodel, conn, trans);
                        #endregion
                        //删掉空运价目表Entry表 当前价目表Id下不是记录的 Entry表信息
                        List<long?> KeepEntryIds = new List<long?>();
                        foreach (var item in airShippingPriceListModel.EntityCollection)
                        {
                            if (item.Id > 0)
                            {
                                KeepEntryIds.Add(item.Id);
                            }
                        }
                        if (KeepEntryIds != null && KeepEntryIds.Count > 0)
                        {
                            strSql = string.Format(@"delete from T_BD_AIRCOSTPRICELISTENTITY where FAIRPRICELISTID=@AirPriceListId and  FID not in @Ids;");
                            // The delete runs only when at least one existing id is kept, and it
                            // removes every other entry of this header.
                            conn.Execute(strSql, new { Ids = KeepEntryIds, AirPriceListId = airShippingPriceListModel.Id }, trans);
                        }
                        //修改空运价目表明细
                        foreach (var entity in airShippingPriceListModel.EntityCollection)
                        {
                            // A positive id updates the stored entry. Anything else is inserted
                            // under this header with the header's creator converted to Int32.
                            if (entity.Id > 0)
                            {
                                entity.ModifierId = Convert.ToInt32(airShippingPriceListModel.ModifierId);
                                entity.ModifyDate = airShippingPriceListModel.ModifyDate;
                                searchModel = CommonFunctionHelper.GetSearchFormate<AirCostPriceListEntryModel>(entity);
                                strSql = string.Format(@"Update T_BD_AIRCOSTPRICELISTENTITY set {0} where FID=@Id;", searchModel.UpdateField, searchModel.PKField);
                                conn.Execute(strSql, entity, trans);
                            }
                            else
                            {
                                entity.CreaterId = Convert.ToInt32(airShippingPriceListModel.CreaterId);
                                entity.AirPriceListId = airShippingPriceListModel.Id;
                                searchModel = CommonFunctionHelper.GetSearchFormate<AirCostPriceListEntryModel>(entity);
                                strSql = string.Format(@"insert T_BD_AIRCOSTPRICELISTENTITY {0}
                                                                values {1};", searchModel.InsertField, searchModel.InsertValue);
                                conn.Execute(strSql, entity, trans);
                            }
                        }
                        // Every write of the update commits together, only after all statements
                        // succeeded.
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Oper;
        }

        /// <summary>
        /// 根据条件查询空运业务成本价目表列表数据
        /// </summary>
        /// <param name="v_MarinePriceList"></param>
        /// <returns></returns>
        public static List<V_AirCostPriceListModel> QueryAirShippingPriceList(V_AirCostPriceListModel v_AirShippingPriceList, UserSession userSession)
        {
            List<V_AirCostPriceListModel> lstResult = new List<V_AirCostPriceListModel>();
            try
            {
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate<V_AirCostPriceListModel>(v_AirShippingPriceList);
                string condition = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchModel.PKField))
                {
                    condition += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchModel.QueryField))
                    condition += " and " + searchModel.QueryField;
                DynamicParameters parameters = new DynamicParameters(v_AirShippingPriceList);
                // Same company restriction as the marine cost query: a quoted, comma-separated
                // list becomes a clean id list bound to @CompanyIds.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    condition += " and CompanyId in @CompanyIds ";
                    parameters.Add("CompanyIds", userSession.AllCompany.Split(',').Select(item => item.Trim().Trim('\'')).Where(item => item.Length > 0).ToList());
                }
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format(@"select Id,ChannelId,ChannelNumber,ChannelName,Remarks
                                                                ,ChargingMode,CalRadio,FreeWeight
                                                                ,ForbidStatus,CreateDate,SupplierName,SupplierNumber,ModifyDate
                                                                from V_BD_AirCostPriceList
                                                                where  {0};", condition);
                    // Binds through the parameter bag so the model's properties and the company
                    // list share one set.
                    lstResult = conn.Query<V_AirCostPriceListModel>(strSql, parameters).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }

        /// <summary>
        /// 根据id返回空运业务成本价目表列表数据
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static AirCostPriceListModel QueryAirShippingPriceListDetail(string Id)
        {
            AirCostPriceListModel airPriceList = new AirCostPriceListModel();
            try
            {
                if (string.IsNullOrWhiteSpace(Id))
                {
                    throw new Exception("传入参数不对，请核查！");
                }
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format(@"select Id,ChannelId,ChannelNumber,ChannelName,Remarks
                                                                ,ChargingMode,CalRadio,FreeWeight
                                                                ,ForbidStatus,CreateDate,SupplierName,SupplierNumber,ModifyDate
                                                                from V_BD_AirCostPriceList
                                                                where  Id=@Id;");
                    airPriceList = conn.QueryFirstOrDefault<AirCostPriceListModel>(strSql, new { Id = Id });
                    //价目表Entry >>>>>>>>>>>>>>>>>>>>>
                    strSql = string.Format(@"select t1.FID as Id,t1.FAIRPRICELISTID as AirPriceListId
                                                        ,t1.FFROMWEIGHT as FromWeight,t1.FENDWEIGHT as EndWeight
                                                        ,t1.FPRICE as Price,t1.FFEEMODELID as FeemodelId,t1.FUNITWEIGHT as UnitWeight,t4.FNAME as FeeModelName,
                                                        t1.FISFIRSTWEIGHT as IsFirstWeight,case when isnull(t1.FISFIRSTWEIGHT,0)=1 then  '是' else '否' end as IsFirstWeightName 
                                                        from T_BD_AIRCOSTPRICELISTENTITY t1
                                                        inner join T_BD_SUPPORTINFO t4 on t1.FFEEMODELID=t4.FID
                                                        where t1.FAIRPRICELISTID=@Id ");
                    var airPriceListEntry = conn.Query<AirCostPriceListEntryModel>(strSql, new { Id = Id }).ToList();
                    airPriceList.EntityCollection = new List<AirCostPriceListEntryModel>();
                    airPriceList.EntityCollection = airPriceListEntry;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return airPriceList;
        }

        /// <summary>
        /// 空运业务成本价目表禁用操作
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenAirShippingPriceList(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool result = false;
            try
            {
                // Delegates to the shared Forbidden routine with the air cost table name.
                result = CommonFunctionDALHelper.Forbidden(userSession, DBTableName.AirShippingPriceList, forbiddenModel);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 根据Id查询对应的销售渠道和渠道方式匹配的报价方案(用于货运单选择匹配报价方案)
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static List<V_AirPriceListModel> QuerySchemePriceListByWayBillId(string Id)
        {
            List<V_AirPriceListModel> lstResult = new List<V_AirPriceListModel>();
            try
            {
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Unions marine lists with BillingMethod 1 and air lists whose BillingMethod
                    // is 0 or NULL into one shape; the marine half supplies placeholder air
                    // columns. Then it keeps lists whose scheme is the waybill customer's scheme
                    // and whose ShippingMethodId column equals the waybill's FSHIPPINGCHANNELID.
                    // That column holds the marine list's shipping method, or the air list's
                    // channel, because the first SELECT names it. UNION also drops rows duplicated
                    // across halves.
                    string strSql = @"SELECT *
                                    FROM   (SELECT Id,
                                                    ShippingMethodId,
                                                    ShippingChannelName,
                                                    ShippingMethodName,
                                                    SchemeId,
                                                    BillingMethod,
                                                    '' AS ChargingMode,
                                                    0  AS FreeWeight,
                                                    0  AS CalRadio,
                                                    Name,
                                                    Remarks,
                                                    ForbidStatus,
                                                    CreateDate,
                                                    ModifyDate
                                            FROM   V_SAL_MarinePriceList
                                            WHERE  Isnull(BillingMethod, 0) = 1
                                            UNION
                                            SELECT Id,
                                                    ShippingChannelId,
                                                    shippingChannelName,
                                                    ShippingMethodName,
                                                    SchemeId,
                                                    BillingMethod,
                                                    ChargingMode,
                                                    FreeWeight,
                                                    CalRadio,
                                                    Name,
                                                    Remarks,
                                                    ForbidStatus,
                                                    CreateDate,
                                                    ModifyDate
                                            FROM   V_SAL_AirPriceList
                                            WHERE  Isnull(BillingMethod, 0) = 0) vt
                                            INNER JOIN T_BD_CUSTOMER bc
                                                    ON bc.FSCHEMEID = vt.SchemeId
                                            INNER JOIN T_SAL_WAYBILL sw
                                                    ON sw.FCUSTOMERID = bc.FID
                                                        AND sw.FSHIPPINGCHANNELID = vt.ShippingMethodId
                                    WHERE  1 = 1
                                            AND sw.fid = @Id;";
                    // Id binds as the waybill id, so only the one waybill row with that fid drives
                    // the joins.
                    lstResult = conn.Query<V_AirPriceListModel>(strSql, new { Id = Id }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }

        /// <summary>
        /// 根据条件查询我司报价方案价目表列表数据（用于客户维度）
        /// </summary>
        /// <param name="v_MarinePriceList"></param>
        /// <returns></returns>
        public static List<V_AirPriceListModel> QuerySchemePriceList(V_AirPriceListModel airPriceListModel)
        {
            List<V_AirPriceListModel> lstResult = new List<V_AirPriceListModel>();
            try
            {
                // The filters are built as in the other list queries, with an id taking precedence
                // over property filters.
                SearchFormateModel searchModel = CommonFunctionHelper.GetSearchFormate<V_AirPriceListModel>(airPriceListModel);
                string condition = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchModel.PKField))
                {
                    condition += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchModel.QueryField))
                    condition += " and " + searchModel.QueryField;


                if (!string.IsNullOrWhiteSpace(airPriceListModel.Keywords))
                {
                    // Wraps keywords for LIKE on the caller's model. For example, abc becomes
                    // %abc%.
                    airPriceListModel.Keywords = string.Format("%{0}%", airPriceListModel.Keywords);
                    string orSql = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryPriceList, ref condition);
                }

                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Same union as the waybill lookup, then filtered by the condition built above
                    // against the outer alias a. Filter fragments therefore have to use the
                    // union's column names.
                    string strSql = string.Format(@"select * from (select Id,ShippingMethodId,ShippingChannelName,ShippingMethodName,SchemeId,BillingMethod
                                                ,'' as ChargingMode, 0 as FreeWeight,0 as CalRadio,Name ,Remarks,ForbidStatus,CreateDate,ModifyDate
                                                from V_SAL_MarinePriceList  where isnull(BillingMethod,0)=1
                                                union
                                                select Id,ShippingChannelId,shippingChannelName,ShippingMethodName,SchemeId,BillingMethod
                                                ,ChargingMode,FreeWeight,CalRadio,Name,Remarks,ForbidStatus,CreateDate,ModifyDate
                                                from V_SAL_AirPriceList where isnull(BillingMethod,0)=0
                                                
                                                ) a where {0};", condition);
                    lstResult = conn.Query<V_AirPriceListModel>(strSql, airPriceListModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return lstResult;
        }

        /// <summary>
        /// 复制报价方案+销售价目表+基础关系(复制的新报价方案禁用)
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="customerModel"></param>
        /// <returns></returns>
        public static bool CopyQuotationScheme(UserSession userSession, long? SchemeId)
        {
            bool result = false;
            IDbTransaction trans = null;
            // Checked before the try, so a missing or non-positive id throws directly to the
            // caller.
            if (SchemeId == null || SchemeId <= 0)
            {
                throw new Exception("请选择需要复制的报价方案！");
            }
            try
            {
                // The source scheme is read from the cache; only its comma-separated CompanyId is
                // used below.
                SupportInfoModel supportInfoModel = CommonCache.GetSupportInfoById(Convert.ToInt64(SchemeId));
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();
                    var strSql = "";
                    //查询当前报价方案下所有空运销售价目表
                    strSql = string.Format(@"select FId as Id from T_SAL_AIRPRICELIST where FSCHEMEID=@SchemeId");
                    // Collects the ids of every air and marine sales list of the source scheme
                    // before anything is inserted, so the copies made below are never picked up
                    // and copied again.
                    var lstAirPriceList = conn.Query<AirPriceListModel>(strSql, new { SchemeId = SchemeId }, trans, true).ToList();
                    //查询当前报价方案下所有海运销售价目表
                    strSql = string.Format(@"select FId as Id from T_SAL_MarinePRICELIST where FSCHEMEID=@SchemeId");
                    var lstMarinePriceList = conn.Query<MarinePriceListModel>(strSql, new { SchemeId = SchemeId }, trans, true).ToList();
                    //执行复制报价方案+基础关系
                    strSql = string.Format(@"insert T_BD_SUPPORTINFO (FNUMBER,FNAME,FSUPPORTINFOTYPEID,FSEQ,FREMARKS,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,FCREATERID,FCREATEDATE,FENAME,FCOMPANYID,FISDEFAULT)
                                             select FNUMBER+'复制',FNAME+'复制',FSUPPORTINFOTYPEID,FSEQ,FREMARKS,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,@CreaterId,getdate(),FENAME,FCOMPANYID,FISDEFAULT from  T_BD_SUPPORTINFO   where FId=@Id ;SELECT SCOPE_IDENTITY();");
                    long schemeCopyId = conn.QueryFirstOrDefault<long>(strSql, new { CreaterId = userSession.UserId, Id = SchemeId }, trans);
                    // The copy goes on only when a new id came back. Otherwise nothing is
                    // committed and the method returns false.
                    int companyResult = schemeCopyId > 0 ? 1 : 0;
                    if (companyResult > 0)
                    {
                        if (!string.IsNullOrEmpty(supportInfoModel.CompanyId) && supportInfoModel.CompanyId.Length > 0)
                        {
                            strSql = "";
                            DynamicParameters companyParameters = new DynamicParameters();
                            companyParameters.Add("SchemaId", schemeCopyId);
                            // Builds one INSERT per company id with numbered parameters. For
                            // example, 5,8 gives two statements bound to @CompanyId0 = 5 and
                            // @CompanyId1 = 8, sent as one batch.
                            string[] arr = supportInfoModel.CompanyId.Split(',');
                            for (int i = 0; i < arr.Length; i++)
                            {
                                //新增复制的报价方案下公司
                                strSql += string.Format(@"insert T_BD_COMPANY_SCHEMA(FCOMPANYID,FSCHEMAID) 
                                            values (@CompanyId{0},@SchemaId); ", i);
                                companyParameters.Add("CompanyId" + i, arr[i].Trim());
                            }
                            var k = conn.Execute(strSql, companyParameters, trans);
                        }
                        if (lstAirPriceList != null && lstAirPriceList.Count > 0)
                        {
                            for (int i = 0; i < lstAirPriceList.Count; i++)
                            {
                                //新增复制的报价方案物品种类（空运）
                                strSql = string.Format(@"insert T_SAL_AIRPRICELIST (FCUSTOMERID,FSHIPPINGCHANNELID,FCHARGINGMODE,FFREEWEIGHT,FCALRADIO,FREMARKS,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,FCREATERID,FCREATEDATE,FNAME,FSCHEMEID)
                                                    select FCUSTOMERID,FSHIPPINGCHANNELID,FCHARGINGMODE,FFREEWEIGHT,FCALRADIO,FREMARKS,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,@CreaterId,getdate(),FNAME+'复制'+@Name ,@SchemeId from T_SAL_AIRPRICELIST where Fid=@Id;SELECT SCOPE_IDENTITY();");
                                // Copies the header under the new scheme and appends 复制 plus the
                                // new scheme id to its name. For example, Std under new scheme 57
                                // becomes Std复制57, which keeps copies of the same list apart.
                                var airPricelistId = conn.QueryFirstOrDefault<long>(strSql, new { CreaterId = userSession.UserId, Id = lstAirPriceList[i].Id, SchemeId = schemeCopyId, Name = schemeCopyId.ToString() }, trans);
                                //复制的国家价格（空运）
                                strSql = string.Format(@"insert T_SAL_AIRPRICELISTENTRY (FAIRPRICELISTID,FFROMWEIGHT,FENDWEIGHT,FPRICE,FTAXRATE,FFORBIDDERID,
                                                        FFORBIDSTATUS,FFORBIDDATE,FCREATERID,FCREATEDATE,FFEEMODELID,FUNITWEIGHT,FISFIRSTWEIGHT,FNAME,FCOUNTRYID,FZoneId)
                                                        select @AirPricelistId,FFROMWEIGHT,FENDWEIGHT,FPRICE,FTAXRATE,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,@CreaterId,
                                    getdate(),FFEEMODELID,FUNITWEIGHT,FISFIRSTWEIGHT,FNAME+'复制',FCOUNTRYID,FZoneId from T_SAL_AIRPRICELISTENTRY where FAIRPRICELISTID=@Id;");
                                conn.Execute(strSql, new { CreaterId = userSession.UserId, Id = lstAirPriceList[i].Id, AirPricelistId = airPricelistId }, trans);
                            }
                        }
                        if (lstMarinePriceList != null && lstMarinePriceList.Count > 0)
                        {
                            for (int i = 0; i < lstMarinePriceList.Count; i++)
                            {
                                //新增复制的报价方案物品种类（海运）
                                strSql = string.Format(@"insert T_SAL_MarinePRICELIST (FCUSTOMERID,FSHIPPINGMETHODID,FREMARKS,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,FCREATERID,FCREATEDATE,FSHIPPINGCHANNELID,FNAME,FSCHEMEID)
                                                        select FCUSTOMERID,FSHIPPINGMETHODID,FREMARKS,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,@CreaterId,getdate(),FSHIPPINGCHANNELID,FNAME+'复制'+@Name,@SchemeId from T_SAL_MarinePRICELIST where Fid=@Id;SELECT SCOPE_IDENTITY();");
                                var listId = conn.QueryFirstOrDefault<long>(strSql, new { CreaterId = userSession.UserId, Id = lstMarinePriceList[i].Id, SchemeId = schemeCopyId, Name = schemeCopyId.ToString() }, trans);
                                //复制的国家价格（海运）
                                strSql = string.Format(@"insert T_SAL_MARINEPRICELISTENTRY (FMARINEPRICELISTID,FCOUNTRYID,FGOODSNATUREID,FFROMVOLUME,FVOLUMEWEIGHT,FADDRATE,FPRICE,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,FCREATERID,FCREATEDATE,FSTARTVOLUME,FENDVOLUME,FNAME,FZoneId)
                                                            select @listId,FCOUNTRYID,FGOODSNATUREID,FFROMVOLUME,FVOLUMEWEIGHT,FADDRATE,FPRICE,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,@CreaterId,getdate(),FSTARTVOLUME,FENDVOLUME,FNAME+'复制',FZoneId from T_SAL_MARINEPRICELISTENTRY where FMARINEPRICELISTID=@Id;");
                                conn.Execute(strSql, new { CreaterId = userSession.UserId, Id = lstMarinePriceList[i].Id, listId = listId }, trans);
                            }
                        }
                        // The scheme row, the company links, and every list and entry commit as
                        // one unit.
                        trans.Commit();
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 按有效期复制报价方案+销售价目表+基础关系(同一编码最多两套，有效期内的原方案需确认后截止)
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="copyModel"></param>
        /// <returns></returns>
        public static QuotationSchemeCopyResult CopyQuotationSchemeWithValidity(UserSession userSession, SupportInfoModel copyModel)
        {
            if (copyModel == null || copyModel.Id == null || copyModel.Id <= 0)
                throw new Exception("请选择需要复制的报价方案！");
            // Number and name must both be present. They are trimmed below, and the trimmed values
            // are the ones checked for length and stored.
            if (string.IsNullOrWhiteSpace(copyModel.Number))
                throw new Exception("报价方案编码不能为空！");
            if (string.IsNullOrWhiteSpace(copyModel.Name))
                throw new Exception("报价方案名称不能为空！");
            // The 50-character limits apply after trimming, so surrounding spaces do not count.
            if (copyModel.Number.Trim().Length > 50)
                throw new Exception("报价方案编码不能超过50个字符！");
            if (copyModel.Name.Trim().Length > 50)
                throw new Exception("报价方案名称不能超过50个字符！");
            if (!copyModel.StartTime.HasValue)
                throw new Exception("报价方案开始时间不能为空！");
            if (!copyModel.EndTime.HasValue)
                throw new Exception("报价方案失效时间不能为空！");
            // Only the date parts are kept. A start at 18:00 on day 5 and an end at 09:00 on day 6
            // become day 5 and day 6 and pass the order check.
            DateTime startDate = copyModel.StartTime.Value.Date;
            DateTime endDate = copyModel.EndTime.Value.Date;
            // The end must be a strictly later day; the same day for start and end is refused.
            if (endDate <= startDate)
                throw new Exception("失效时间必须晚于开始时间！");
            copyModel.Number = copyModel.Number.Trim();
            copyModel.Name = copyModel.Name.Trim();

            QuotationSchemeCopyResult copyResult = new QuotationSchemeCopyResult();
            IDbTransaction trans = null;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    conn.Open();
                    // Serializable isolation plus UPDLOCK,HOLDLOCK on the reads keeps the source
                    // row and the same-number range locked, so concurrent copies cannot both count
                    // fewer than two schemes and both insert.
                    trans = conn.BeginTransaction(IsolationLevel.Serializable);
                    // The source row must exist with FSUPPORTINFOTYPEID 20, and it stays locked
                    // until the transaction ends.
                    int sourceCount = conn.QueryFirstOrDefault<int>(
                        @"SELECT COUNT(1) FROM T_BD_SUPPORTINFO WITH (UPDLOCK, HOLDLOCK)
                          WHERE FID=@Id AND FSUPPORTINFOTYPEID=20;",
                        new { Id = copyModel.Id }, trans);
                    if (sourceCount == 0)
                        throw new Exception("所选报价方案不存在或不属于报价方案类别！");

                    // Locks every type-20 scheme whose number, put through
                    // dbo.F_NormalizeQuotationSchemeNumber on both sides, matches the requested
                    // new number. The search uses the requested number, which need not be the
                    // source scheme's number.
                    List<QuotationSchemeValidityRow> sameNumberRows =
                        conn.Query<QuotationSchemeValidityRow>(
                            @"SELECT FID AS Id,FNAME AS Name,FNUMBER AS Number,FStartTime AS StartTime,
                                 FEndTime AS EndTime,FFORBIDSTATUS AS ForbidStatus
                            FROM T_BD_SUPPORTINFO WITH (UPDLOCK, HOLDLOCK)
                           WHERE FSUPPORTINFOTYPEID=20
                             AND dbo.F_NormalizeQuotationSchemeNumber(FNUMBER)=dbo.F_NormalizeQuotationSchemeNumber(@Number)
                           ORDER BY FID;",
                            new { Number = copyModel.Number }, trans).ToList();
                    // At most two schemes may share a normalised number, so with two already
                    // present the copy is refused.
                    if (sameNumberRows.Count >= 2)
                        throw new Exception("同一编码的报价方案最多只允许存在两套，当前编码已达到上限！");

                    // The lowest FID is treated as the old scheme. With a single match, that match
                    // is the old scheme; with none, it is null and no replacement logic runs.
                    QuotationSchemeValidityRow oldScheme = sameNumberRows.FirstOrDefault();
                    // Uses the application server's clock, unlike ForbiddenQuotationScheme, which
                    // asks the database for GETDATE().
                    DateTime now = DateTime.Now;
                    // Missing bounds count as open, so a scheme with no start and no end is
                    // active. The end is exclusive: an end stored as day 30 00:00 stops being
                    // active from that moment.
                    bool oldSchemeActive = oldScheme != null
                        && (!oldScheme.StartTime.HasValue || oldScheme.StartTime.Value <= now)
                        && (!oldScheme.EndTime.HasValue || oldScheme.EndTime.Value > now);

                    // On the first call without ConfirmReplace, nothing is written. The caller
                    // receives the old id and a message proposing old start to new start for the
                    // old scheme and new start to new end for the new one, and must call again
                    // with ConfirmReplace set.
                    if (oldSchemeActive && !copyModel.ConfirmReplace.GetValueOrDefault())
                    {
                        // A missing old start is shown as a fixed default date, the same date the
                        // update below stores when it fills that column.
                        DateTime oldStartDate = oldScheme.StartTime.HasValue ? oldScheme.StartTime.Value.Date : new DateTime(2020, 1, 1);
                        copyResult.RequiresConfirmation = true;
                        copyResult.OldSchemeId = oldScheme.Id;
                        copyResult.ConfirmationMessage = string.Format(
                            "是否将原来的报价方案“{0}”设置为 {1:yyyy-MM-dd} - {2:yyyy-MM-dd}，新的报价方案设置为 {2:yyyy-MM-dd} - {3:yyyy-MM-dd}？",
                            oldScheme.Name, oldStartDate, startDate, endDate);
                        // The rollback releases the locks before the method returns. The
                        // confirming call repeats every check, because the rows can change between
                        // the two calls.
                        trans.Rollback();
                        return copyResult;
                    }

                    if (oldSchemeActive)
                    {
                        DateTime oldStartDate = oldScheme.StartTime.HasValue ? oldScheme.StartTime.Value.Date : new DateTime(2020, 1, 1);
                        // The new start must be after the old start date, or the old scheme's
                        // shortened window would be empty. Example: old start day 10 with new
                        // start day 10 is refused; new start day 11 leaves the old scheme running
                        // from day 10 to day 11.
                        if (startDate <= oldStartDate)
                            throw new Exception(string.Format("新报价方案开始时间必须晚于原报价方案开始时间{0:yyyy-MM-dd}！", oldStartDate));
                        //原报价方案截止到新报价方案开始时间
                        conn.Execute(
                            @"UPDATE T_BD_SUPPORTINFO
                                 SET FStartTime=ISNULL(FStartTime,@DefaultStartTime),
                                     FEndTime=@EndTime,
                                     FMODIFIERID=@ModifierId,
                                     FMODIFYDATE=GETDATE()
                               WHERE FID=@Id;",
                            new
                            {
                                DefaultStartTime = new DateTime(2020, 1, 1),
                                EndTime = startDate,
                                ModifierId = userSession.UserId,
                                Id = oldScheme.Id
                            }, trans);
                    }

                    //复制报价方案主表
                    long newSchemeId = conn.QueryFirstOrDefault<long>(
                        @"INSERT T_BD_SUPPORTINFO
                          (FNUMBER,FNAME,FSUPPORTINFOTYPEID,FSEQ,FREMARKS,FFORBIDDERID,FFORBIDSTATUS,
                           FFORBIDDATE,FCREATERID,FCREATEDATE,FENAME,FCOMPANYID,FISDEFAULT,FStartTime,FEndTime)
                          SELECT @Number,@Name,FSUPPORTINFOTYPEID,FSEQ,FREMARKS,FFORBIDDERID,FFORBIDSTATUS,
                                 FFORBIDDATE,@CreaterId,GETDATE(),FENAME,FCOMPANYID,FISDEFAULT,@StartTime,@EndTime
                            FROM T_BD_SUPPORTINFO WHERE FID=@Id;
                          SELECT CONVERT(bigint,SCOPE_IDENTITY());",
                        new
                        {
                            Number = copyModel.Number,
                            Name = copyModel.Name,
                            CreaterId = userSession.UserId,
                            StartTime = startDate,
                            EndTime = endDate,
                            Id = copyModel.Id
                        }, trans);
                    // A non-positive id means the insert produced nothing, and the throw rolls
                    // back the old scheme's end-date change with it.
                    if (newSchemeId <= 0)
                        throw new Exception("复制报价方案主表失败！");

                    //复制报价方案下公司
                    conn.Execute(
                        @"INSERT T_BD_COMPANY_SCHEMA(FCOMPANYID,FSCHEMAID)
                          SELECT FCOMPANYID,@NewSchemeId
                            FROM T_BD_COMPANY_SCHEMA
                           WHERE FSCHEMAID=@SourceSchemeId;",
                        new { NewSchemeId = newSchemeId, SourceSchemeId = copyModel.Id }, trans);

                    //复制空运销售价目表及明细
                    List<long> airPriceListIds = conn.Query<long>(
                        "SELECT FID FROM T_SAL_AIRPRICELIST WHERE FSCHEMEID=@SchemeId;",
                        new { SchemeId = copyModel.Id }, trans).ToList();
                    foreach (long airPriceListId in airPriceListIds)
                    {
                        // Copies the header under the new scheme and appends 复制 plus the new
                        // scheme id to the name, for example Std复制57, so copies of the same list
                        // stay distinguishable.
                        long newAirPriceListId = conn.QueryFirstOrDefault<long>(
                            @"INSERT T_SAL_AIRPRICELIST
                              (FCUSTOMERID,FSHIPPINGCHANNELID,FCHARGINGMODE,FFREEWEIGHT,FCALRADIO,FREMARKS,
                               FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,FCREATERID,FCREATEDATE,FNAME,FSCHEMEID)
                              SELECT FCUSTOMERID,FSHIPPINGCHANNELID,FCHARGINGMODE,FFREEWEIGHT,FCALRADIO,FREMARKS,
                                     FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,@CreaterId,GETDATE(),FNAME+'复制'+@Suffix,@SchemeId
                                FROM T_SAL_AIRPRICELIST WHERE FID=@Id;
                              SELECT CONVERT(bigint,SCOPE_IDENTITY());",
                            new
                            {
                                CreaterId = userSession.UserId,
                                Id = airPriceListId,
                                SchemeId = newSchemeId,
                                Suffix = newSchemeId.ToString()
                            }, trans);
                        // Copies every entry of the source list under the new header id, appending
                        // 复制 to each entry name.
                        conn.Execute(
                            @"INSERT T_SAL_AIRPRICELISTENTRY
                              (FAIRPRICELISTID,FFROMWEIGHT,FENDWEIGHT,FPRICE,FTAXRATE,FFORBIDDERID,FFORBIDSTATUS,
                               FFORBIDDATE,FCREATERID,FCREATEDATE,FFEEMODELID,FUNITWEIGHT,FISFIRSTWEIGHT,FNAME,FCOUNTRYID,FZoneId)
                              SELECT @NewPriceListId,FFROMWEIGHT,FENDWEIGHT,FPRICE,FTAXRATE,FFORBIDDERID,FFORBIDSTATUS,
                                     FFORBIDDATE,@CreaterId,GETDATE(),FFEEMODELID,FUNITWEIGHT,FISFIRSTWEIGHT,FNAME+'复制',FCOUNTRYID,FZoneId
                                FROM T_SAL_AIRPRICELISTENTRY WHERE FAIRPRICELISTID=@SourcePriceListId;",
                            new
                            {
                                NewPriceListId = newAirPriceListId,
                                CreaterId = userSession.UserId,
                                SourcePriceListId = airPriceListId
                            }, trans);
                    }

                    //复制海运销售价目表及明细
                    List<long> marinePriceListIds = conn.Query<long>(
                        "SELECT FID FROM T_SAL_MARINEPRICELIST WHERE FSCHEMEID=@SchemeId;",
                        new { SchemeId = copyModel.Id }, trans).ToList();
                    foreach (long marinePriceListId in marinePriceListIds)
                    {
                        // Same pattern for marine lists: copy the header under the new scheme with
                        // the suffixed name, then copy its entries.
                        long newMarinePriceListId = conn.QueryFirstOrDefault<long>(
                            @"INSERT T_SAL_MARINEPRICELIST
                              (FCUSTOMERID,FSHIPPINGMETHODID,FREMARKS,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,
                               FCREATERID,FCREATEDATE,FSHIPPINGCHANNELID,FNAME,FSCHEMEID)
                              SELECT FCUSTOMERID,FSHIPPINGMETHODID,FREMARKS,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,
                                     @CreaterId,GETDATE(),FSHIPPINGCHANNELID,FNAME+'复制'+@Suffix,@SchemeId
                                FROM T_SAL_MARINEPRICELIST WHERE FID=@Id;
                              SELECT CONVERT(bigint,SCOPE_IDENTITY());",
                            new
                            {
                                CreaterId = userSession.UserId,
                                Id = marinePriceListId,
                                SchemeId = newSchemeId,
                                Suffix = newSchemeId.ToString()
                            }, trans);
                        conn.Execute(
                            @"INSERT T_SAL_MARINEPRICELISTENTRY
                              (FMARINEPRICELISTID,FCOUNTRYID,FGOODSNATUREID,FFROMVOLUME,FVOLUMEWEIGHT,FADDRATE,
                               FPRICE,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,FCREATERID,FCREATEDATE,FSTARTVOLUME,
                               FENDVOLUME,FNAME,FZoneId)
                              SELECT @NewPriceListId,FCOUNTRYID,FGOODSNATUREID,FFROMVOLUME,FVOLUMEWEIGHT,FADDRATE,
                                     FPRICE,FFORBIDDERID,FFORBIDSTATUS,FFORBIDDATE,@CreaterId,GETDATE(),FSTARTVOLUME,
                                     FENDVOLUME,FNAME+'复制',FZoneId
                                FROM T_SAL_MARINEPRICELISTENTRY WHERE FMARINEPRICELISTID=@SourcePriceListId;",
                            new
                            {
                                NewPriceListId = newMarinePriceListId,
                                CreaterId = userSession.UserId,
                                SourcePriceListId = marinePriceListId
                            }, trans);
                    }

                    // The cache is reset only after a successful commit, so a failure before that
                    // leaves the cache untouched.
                    trans.Commit();
                    CommonCache.lstBasicData = null;
                    copyResult.RequiresConfirmation = false;
                    // OldSchemeId reports the lowest-id same-number scheme even when it was
                    // inactive and left unchanged. It is null when the number was not used before.
                    copyResult.OldSchemeId = oldScheme != null ? (long?)oldScheme.Id : null;
                    copyResult.NewSchemeId = newSchemeId;
                    return copyResult;
                }
            }
            catch
            {
                // trans is still null if the connection failed to open. The rollback is wrapped so
                // it cannot hide the original error, which the bare throw rethrows with its stack
                // intact.
                if (trans != null)
                {
                    try { trans.Rollback(); } catch { }
                }
                throw;
            }
        }
    }
}
