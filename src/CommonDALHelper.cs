/*
 * Gathers shared data-access helpers: operation-log inserts into four log tables, a generic
 * model-driven query builder, base-data and shipping-channel lookups, currency rates and
 * duplicate-number checks. Most public queries go through QueryByModel, which takes a WHERE
 * fragment from CommonFunctionHelper.GetSearchFormate and binds the model's properties, plus any
 * extra SQL and parameters, as Dapper parameters. Company scoping comes from comma-separated id
 * strings parsed by Ids. Keyword conditions, forbid toggles and existence counts are forwarded to
 * CommonFunctionDALHelper. Methods open their own connection, except that the log writers use a
 * connection and transaction the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 公共数据访问：操作日志与公共查询
    /// </summary>
    public static partial class CommonDALHelper
    {
        #region 操作日志
        /// <summary>
        /// 写单据操作日志（T_BD_OPERATIONLOG）；conn 或 transaction 为空时自开连接
        /// </summary>
        public static void WriteOperateLog(OperationLogModel operationLog, IDbConnection conn = null, IDbTransaction transaction = null)
        {
            // A null single log becomes a null list, which WriteLog treats as nothing to write.
            WriteLog("T_BD_OPERATIONLOG", operationLog == null ? null : new List<OperationLogModel> { operationLog }, conn, transaction);
        }

        /// <summary>
        /// 批量写单据操作日志（T_BD_OPERATIONLOG）
        /// </summary>
        public static void WriteOperateLog(List<OperationLogModel> operationLogs, IDbConnection conn = null, IDbTransaction transaction = null)
        {
            WriteLog("T_BD_OPERATIONLOG", operationLogs, conn, transaction);
        }

        /// <summary>
        /// 写派送单据操作日志（T_BD_OPERATIONLOG_D）
        /// </summary>
        public static void WriteOperateLog_D(List<OperationLogModel> operationLogs, IDbConnection conn = null, IDbTransaction transaction = null)
        {
            WriteLog("T_BD_OPERATIONLOG_D", operationLogs, conn, transaction);
        }

        /// <summary>
        /// 写快递操作日志（T_BD_OPERATIONLOG_E）
        /// </summary>
        public static void WriteOperateLog_E(List<OperationLogModel> operationLogs, IDbConnection conn = null, IDbTransaction transaction = null)
        {
            WriteLog("T_BD_OPERATIONLOG_E", operationLogs, conn, transaction);
        }

        private static void WriteLog(string table, List<OperationLogModel> operationLogs, IDbConnection conn, IDbTransaction transaction)
        {
            // Null or empty input writes nothing, and null entries inside the list are skipped
            // both when dates are stamped and when rows are inserted.
            if (operationLogs == null || operationLogs.Count == 0) return;
            foreach (OperationLogModel log in operationLogs.Where(l => l != null && string.IsNullOrWhiteSpace(l.OperateDate)))
            {
                // Entries without OperateDate get local time in yyyy-MM-dd HH:mm:ss; this changes
                // the caller's objects, so those instances keep the stamped date afterwards.
                log.OperateDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            // The table name is interpolated into the SQL text, and callers here pass one of the
            // fixed log table names above.
            string sql = $@"insert {table}(FUSERID,FBILLID,FTABLENAME,FOPERATEDATE,FOPERATETYPE,FCONTENTS,FJSONDATA,FREMARKS)
                            values(@UserId,@BillId,@TableName,@OperateDate,@OperateType,@Contents,@JsonData,@Remarks);";
            List<OperationLogModel> rows = operationLogs.Where(l => l != null).ToList();
            // Without the caller's transaction the log goes on its own connection: a command on a
            // connection that holds a pending transaction must be enlisted in it or it throws.
            if (conn == null || transaction == null)
            {
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Dapper runs the insert once for each element of rows, so three logs mean
                    // three insert statements.
                    connection.Execute(sql, rows);
                }
            }
            else
            {
                // Using the caller's connection and transaction makes the log rows commit or roll
                // back together with the caller's own changes.
                conn.Execute(sql, rows, transaction);
            }
        }
        #endregion

        #region 公共查询
        /// <summary>
        /// 体积、重量保留的小数位数
        /// </summary>
        public static int DecimalDigitLength { get; } = 3;

        /// <summary>
        /// 按小数位数的格式串，如 0.000
        /// </summary>
        public static string GetDecimalDigitString()
        {
            // With DecimalDigitLength 3 this builds "0.000", so changing the digit count changes
            // the format string to match.
            return "0." + new string('0', DecimalDigitLength);
        }

        /// <summary>
        /// 执行查询，返回动态行
        /// </summary>
        public static IEnumerable<dynamic> QueryData(string sql, object param = null)
        {
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Rows come back as dynamic objects whose members are named after the result
                // columns.
                return conn.Query(sql, param).ToList();
            }
        }

        /// <summary>
        /// 按实体已赋值的字段查询：select 字段 from (源) a where 条件
        /// </summary>
        internal static List<T> QueryByModel<T>(string source, T model, string extraWhere = "", object extraParam = null, string orderBy = "")
        {
            // A set PKField filters on Id alone and ignores every other field; otherwise
            // QueryField supplies the field conditions, and with neither, only extraWhere narrows
            // the 1=1 base.
            SearchFormateModel formate = CommonFunctionHelper.GetSearchFormate(model);
            string where = " 1=1 ";
            if (!string.IsNullOrWhiteSpace(formate.PKField)) where += " and Id=@Id";
            else if (!string.IsNullOrWhiteSpace(formate.QueryField)) where += " and " + formate.QueryField;
            where += extraWhere;
            // The model's properties become named parameters for the conditions from
            // GetSearchFormate, and extraParam adds names such as @SessionCompanies that are used
            // by extraWhere.
            DynamicParameters parameters = new DynamicParameters(model);
            if (extraParam != null) parameters.AddDynamicParams(extraParam);
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // source may be a table, a view or a parenthesised subquery aliased as a;
                // extraWhere must start with " and" because it is appended straight after the base
                // condition.
                return conn.Query<T>($"select * from {source} a where {where} {orderBy}", parameters).ToList();
            }
        }

        internal static long[] Ids(string commaIds)
        {
            // Example: "3, x,0,5" yields [3,5]; blank, non-numeric and non-positive entries are
            // dropped, and null gives an empty array.
            return (commaIds ?? "").Split(',').Select(s => long.TryParse(s.Trim(), out long v) ? v : 0).Where(v => v > 0).ToArray();
        }

        /// <summary>
        /// 查询基础资料（V_BD_SupportInfo）；给出用户时只取其公司的资料与公共资料
        /// </summary>
        public static List<SupportInfoModel> QuerySupportInfo(SupportInfoModel supportInfoModel, UserSession userSession = null)
        {
            string extra = "";
            long[] companies = Ids(userSession?.AllCompany);
            // With no parseable companies, no condition is added and the session sees all rows;
            // SessionCompanies is still bound but not referenced.
            if (companies.Length > 0) extra = " and (a.CompanyId in @SessionCompanies or isnull(a.CompanyId,0)=0)";
            return QueryByModel("V_BD_SupportInfo", supportInfoModel ?? new SupportInfoModel(), extra, new { SessionCompanies = companies });
        }

        /// <summary>
        /// 查询同行信息（V_BD_PeersInfo）
        /// </summary>
        public static List<PeersInfoModel> QueryPeersInfo(PeersInfoModel peersInfoModel)
        {
            return QueryByModel("V_BD_PeersInfo", peersInfoModel ?? new PeersInfoModel());
        }

        /// <summary>
        /// 查询汇率（V_BD_Rate）
        /// </summary>
        public static List<RateModel> QueryRate(RateModel rateModel, UserSession userSession = null)
        {
            // userSession is accepted but not used, so the result depends only on the model.
            return QueryByModel("V_BD_Rate", rateModel ?? new RateModel());
        }

        /// <summary>
        /// 查询快递渠道（T_BD_SHIPPINGCHANNELENTRY）
        /// </summary>
        public static List<V_ShippingChannelModel> QueryShippingChannel(V_ShippingChannelModel shippingChannelModel)
        {
            string source = @"(select FID as Id,FNUMBER as Number,FNAME as ShippingChannelName,FSHIPPINGMETHODID as ShippingMethodId,
                                      FGOODSNATUREID as GoodsNatureId,FREMARK as Remark,FFORBIDSTATUS as ForbidStatus
                               from T_BD_SHIPPINGCHANNELENTRY)";
            return QueryByModel(source, shippingChannelModel ?? new V_ShippingChannelModel());
        }

        /// <summary>
        /// 渠道计费资料
        /// </summary>
        public static ShippingChannelModel QueryShippingChannelDetail(string shippingChannelId)
        {
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Returns null when no channel has that FID.
                return conn.QueryFirstOrDefault<ShippingChannelModel>(@"select FID as Id,FNUMBER as Number,FBILLINGMETHOD as BillingMethod,FCALRADIO as CalRadio,FMINVOLUME as MinVolume
                                                                        from T_BD_SHIPPINGCHANNELENTRY where FID=@Id", new { Id = shippingChannelId.ToLong() });
            }
        }

        /// <summary>
        /// 查询全部渠道（V_BD_AllShippingChannel）；CompanyIds 给出时只取这些公司可用的渠道（未限定公司的渠道都可用）
        /// </summary>
        public static List<V_AllShippingChannelModel> QueryAllShippingChannel(V_AllShippingChannelModel channelModel)
        {
            // CompanyIds is parsed and then cleared on the passed model, so the comma string is
            // not among the model's assigned fields when QueryByModel reads them; the caller's
            // object is changed too.
            channelModel = channelModel ?? new V_AllShippingChannelModel();
            long[] companies = Ids(channelModel.CompanyIds);
            channelModel.CompanyIds = null;
            string extra = "";
            if (companies.Length > 0)
            {
                // A channel passes if it is linked to any of the companies or has no company links
                // at all; a channel linked only to other companies is excluded.
                extra = @" and (a.ShippingChannelId in (select FSHIPPINGCHANNELID from T_BD_SHIPPINGCHANNELENTRY_COMPANY where FCOMPANYID in @AllCompany)
                                or a.ShippingChannelId not in (select FSHIPPINGCHANNELID from T_BD_SHIPPINGCHANNELENTRY_COMPANY))";
            }
            return QueryByModel("V_BD_AllShippingChannel", channelModel, extra, new { AllCompany = companies }, "order by a.Seq");
        }

        /// <summary>
        /// 运单可用的渠道（按运输方式、目的国与用户公司），按排序号
        /// </summary>
        public static List<TryFreightResultModel> SearchShippingChannel(WayBillModel wayBillModel, UserSession userSession)
        {
            // The waybill's PortId fills the destination country filter; a null waybill or session
            // leaves that filter null.
            V_AllShippingChannelModel query = new V_AllShippingChannelModel
            {
                ShippingMethodId = wayBillModel?.ShippingMethodId,
                CountryId = wayBillModel?.PortId,
                CompanyIds = userSession?.AllCompany
            };
            // Each channel row maps to one result in the same Seq order; Seq is turned into text
            // for SEQ.
            return QueryAllShippingChannel(query).Select(c => new TryFreightResultModel
            {
                ChannelId = c.ShippingChannelId,
                ChannelName = c.Name,
                ChannelEName = c.EName,
                ChannelType = c.ChannelType,
                ShippingMethodName = c.ShippingMethodName,
                ShippingChannelLogo = c.ShippingChannelLogo,
                GoodsType = c.GoodsType,
                MailLimit = c.MailLimit,
                LineFeature = c.LineFeature,
                IsOnLine = c.IsOnLine,
                LimitWeight = c.LimitWeight,
                PortId = c.CountryId,
                Remark = c.Remark,
                SEQ = c.Seq.ToString()
            }).ToList();
        }

        /// <summary>
        /// 运输方式编码（基础资料）
        /// </summary>
        public static string GetShipMethodById(long? shippingMethodId)
        {
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // A null id queries FID 0, and no match returns an empty string instead of null.
                return conn.QueryFirstOrDefault<string>("select FNUMBER from T_BD_SUPPORTINFO where FID=@Id", new { Id = shippingMethodId ?? 0 }) ?? "";
            }
        }

        /// <summary>
        /// 新客户编码：业务员所属公司的编码 + 下一个客户ID
        /// </summary>
        public static string GetCustomerNumber(long saleerId)
        {
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // A missing staff or company gives an empty prefix; with company code "AB" and a
                // maximum customer FID of 41, the result is "AB42".
                string code = conn.QueryFirstOrDefault<string>(@"select c.FCOMPANYCODE from T_BD_STAFF s left join T_BD_COMPANY c on s.FCOMPANYID=c.FID where s.FID=@SaleerId", new { SaleerId = saleerId }) ?? "";
                long next = conn.ExecuteScalar<long>("select isnull(max(FID),0)+1 from T_BD_CUSTOMER");
                return code + next;
            }
        }

        /// <summary>
        /// 查询币别（T_BD_CURRENCY）
        /// </summary>
        public static List<CurrencyModel> QueryCurrency(CurrencyModel currencyModel)
        {
            string source = "(select FID as Id,FNUMBER as Number,FNAME as Name,FFORBIDSTATUS as ForbidStatus from T_BD_CURRENCY)";
            currencyModel = currencyModel ?? new CurrencyModel();
            // Only the four fields that the source subquery exposes are copied into a fresh model,
            // so other values the caller set (such as CurrencyDate) are left out of the query
            // model.
            return QueryByModel(source, new CurrencyModel { Id = currencyModel.Id, Number = currencyModel.Number, Name = currencyModel.Name, ForbidStatus = currencyModel.ForbidStatus });
        }

        /// <summary>
        /// 币别及其兑人民币汇率（T_BD_RATE，人民币ID为2）；CurrencyDate 给出时取该日及以前最新的汇率
        /// </summary>
        public static List<CurrencyModel> QueryALLCurrencyExchangeRate(CurrencyModel currencyModel)
        {
            currencyModel = currencyModel ?? new CurrencyModel();
            // A missing or unparseable CurrencyDate falls back to today.
            bool hasDate = DateTime.TryParse(currencyModel.CurrencyDate, out DateTime currencyDate);
            string dateWhere = hasDate ? " and r.FCREATEDATE<=@CurrencyDate" : "";
            // Each currency takes its newest rate (highest FID) toward currency 2 that was created
            // before the cutoff; currency 2 itself is fixed at 1, a currency with no rate row gets
            // null, and a null ForbidStatus disables the status filter.
            string sql = $@"select a.FID as Id,a.FNUMBER as Number,a.FNAME as Name,a.FFORBIDSTATUS as ForbidStatus,
                                   case when a.FID=2 then 1 else (select top 1 r.FEXCHANGERATE from T_BD_RATE r
                                        where r.FCURRENCYID=a.FID and r.FEXCHANGECURRENCYID=2 {dateWhere} order by r.FID desc) end as ExchangeRate
                            from T_BD_CURRENCY a
                            where (@ForbidStatus is null or a.FFORBIDSTATUS=@ForbidStatus)";
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // The cutoff is midnight after the chosen date, so a date at 15:00 becomes the
                // next day's 00:00 and rates created at any time on the chosen day are included.
                return conn.Query<CurrencyModel>(sql, new { currencyModel.ForbidStatus, CurrencyDate = (hasDate ? currencyDate : DateTime.Now).Date.AddDays(1) }).ToList();
            }
        }

        /// <summary>
        /// 按单据的关键字字段追加查询条件（见 CommonFunctionDALHelper）
        /// </summary>
        public static string GetKeywordsSearchCondition(string formNumber, ref string where)
        {
            return CommonFunctionDALHelper.GetKeywordsSearchCondition(formNumber, ref where);
        }

        /// <summary>
        /// 批量禁用/启用（见 CommonFunctionDALHelper）
        /// </summary>
        public static bool Forbidden(UserSession userSession, string tableName, ForbiddenModel forbiddenModel)
        {
            return CommonFunctionDALHelper.Forbidden(userSession, tableName, forbiddenModel);
        }
        #endregion

        #region 重复判断
        /// <summary>
        /// 派送单号是否已存在（排除自身）
        /// </summary>
        public static bool JudgeDeliveryRepeat(string number, long? id = null)
        {
            // Id defaults to 0, so a new record is checked against all rows, while an existing id
            // skips its own row and can keep its number on update.
            return CommonFunctionDALHelper.Exists("select count(1) from T_SAL_DELIVER where FNUMBER=@Number and FID<>@Id", new { Number = number, Id = id ?? 0 });
        }

        /// <summary>
        /// 派送线路编号是否已存在（排除自身）
        /// </summary>
        public static bool JudgeDeliveryLineRepeat(string number, long? id = null)
        {
            // Same rule as the delivery check: 0 for a new line, its own FID excluded on update.
            return CommonFunctionDALHelper.Exists("select count(1) from T_SAL_DELIVER_LINE where FNUMBER=@Number and FID<>@Id", new { Number = number, Id = id ?? 0 });
        }

        /// <summary>
        /// 地派单号是否已存在（排除自身）
        /// </summary>
        public static bool JudgeDiPaiRepeat(string number, long? id = null)
        {
            return CommonFunctionDALHelper.Exists("select count(1) from T_SAL_DIPAIORDER where FNUMBER=@Number and FID<>@Id", new { Number = number, Id = id ?? 0 });
        }

        /// <summary>
        /// 仓库名称是否已存在（排除自身）
        /// </summary>
        public static bool JudgeWarehouseRepeat(string name, long? id = null)
        {
            // Compares names exactly as stored, with the same exclusion of the row's own FID.
            return CommonFunctionDALHelper.Exists("select count(1) from T_BD_WAREHOUSE where FNAME=@Name and FID<>@Id", new { Name = name, Id = id ?? 0 });
        }
        #endregion
    }
}
