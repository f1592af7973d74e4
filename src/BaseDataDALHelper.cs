/*
 * Reads base reference data (companies, channel suppliers, warehouses, system parameters and mark
 * areas) from SQL Server through Dapper, and also offers two pure helpers for first-match string
 * replacement and postcode-to-state lookup. Each query opens and disposes its own connection using
 * ConfigHelper's connection string. The model-driven queries hand a table, view or aliased
 * subquery to CommonDALHelper.QueryByModel, which builds the filter from the model. For company
 * scoping, the comma-separated AllCompany string on the session is parsed into ids by
 * CommonDALHelper.Ids.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 基础资料查询：公司、渠道供应商、仓库、系统参数、邮编州属
    /// </summary>
    public static class BaseDataDALHelper
    {
        /// <summary>
        /// 只替换第一次出现的 oldValue
        /// </summary>
        public static string ReplaceFirstOccurrence(string source, string oldValue, string newValue)
        {
            // A null or empty source comes back unchanged, and so does any source when oldValue is
            // empty, because IndexOf with an empty string would match at index 0.
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(oldValue)) return source;
            int index = source.IndexOf(oldValue, StringComparison.Ordinal);
            // Example: source "a-b-b", oldValue "b", newValue "X" finds index 2 and returns
            // "a-X-b"; the ordinal search does not fold case or culture.
            return index < 0 ? source : source.Substring(0, index) + newValue + source.Substring(index + oldValue.Length);
        }

        /// <summary>
        /// 按邮编在邮编区间表中找州名，找不到时返回传入的州
        /// </summary>
        public static string PostCodeArea(string postCode, string state, List<PostcodeStateModel> postcodeStates)
        {
            // A blank postcode or a missing table returns the caller's state; otherwise the first
            // range that matches wins, so overlapping ranges resolve by list order.
            if (string.IsNullOrWhiteSpace(postCode) || postcodeStates == null) return state;
            string code = postCode.Trim();
            foreach (PostcodeStateModel item in postcodeStates)
            {
                if (InRange(code, item.PostcodeStart, item.PostcodeEnd)) return item.StateName;
            }
            return state;
        }

        private static bool InRange(string code, string start, string end)
        {
            // A range with either bound blank never matches.
            if (string.IsNullOrWhiteSpace(start) || string.IsNullOrWhiteSpace(end)) return false;
            // When the code and both bounds parse as long, the test is numeric, e.g. "2000" lies
            // within 1000..2999; if any of them is non-numeric, it falls back to ordinal character
            // comparison of the trimmed strings.
            if (long.TryParse(code, out long c) && long.TryParse(start.Trim(), out long s) && long.TryParse(end.Trim(), out long e)) return c >= s && c <= e;
            return string.CompareOrdinal(code, start.Trim()) >= 0 && string.CompareOrdinal(code, end.Trim()) <= 0;
        }

        /// <summary>
        /// 系统参数值（T_BD_ALLOCATION）
        /// </summary>
        public static dynamic QueryAllocation(string parameterKey)
        {
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Returns the whole dynamic row rather than the value, so callers read
                // FPARAMETERVALUE from it; an absent key gives null.
                return conn.QueryFirstOrDefault("select FPARAMETERVALUE from T_BD_ALLOCATION where FPARAMETERKEY=@Key", new { Key = parameterKey });
            }
        }

        /// <summary>
        /// 查询公司（V_BD_Company）
        /// </summary>
        public static List<V_CompanyInfoModel> QueryCompany(V_CompanyInfoModel companyInfoModel, UserSession userSession)
        {
            // userSession is accepted but not used; a null model is replaced with an empty one so
            // QueryByModel always has a model to read.
            return CommonDALHelper.QueryByModel("V_BD_Company", companyInfoModel ?? new V_CompanyInfoModel());
        }

        /// <summary>
        /// Shared select list that aliases T_BD_COMPANY columns to the extend model, mapping FID to
        /// both Id and CompanyId; callers append their own where clause.
        /// </summary>
        private const string CompanyExtendSql = "select FID as Id,FID as CompanyId,FDOPREFIX as DOPrefix,FIVPREFIX as IVPrefix,FLOGO as Logo from T_BD_COMPANY";

        /// <summary>
        /// 公司扩展信息（单号前缀、Logo）
        /// </summary>
        public static V_CompanyExtendModel QueryCompanyExtend(V_CompanyExtendModel companyExtendModel)
        {
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // A null model or CompanyId queries FID 0, which returns null unless such a row
                // exists.
                return conn.QueryFirstOrDefault<V_CompanyExtendModel>(CompanyExtendSql + " where FID=@CompanyId", new { CompanyId = companyExtendModel?.CompanyId ?? 0 });
            }
        }

        /// <summary>
        /// 多个公司的扩展信息
        /// </summary>
        public static List<V_CompanyExtendModel> QueryCompanyExtends(IEnumerable<long> companyIds)
        {
            // Duplicate ids are removed, and null or empty input returns an empty list without
            // opening a connection; Dapper expands @Ids into one parameter per id.
            List<long> ids = (companyIds ?? new long[0]).Distinct().ToList();
            if (ids.Count == 0) return new List<V_CompanyExtendModel>();
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                return conn.Query<V_CompanyExtendModel>(CompanyExtendSql + " where FID in @Ids", new { Ids = ids }).ToList();
            }
        }

        /// <summary>
        /// 查询渠道供应商（V_BD_Channel_supplier）；给出用户时只取其公司的供应商
        /// </summary>
        public static List<ChannelSupplier> QueryChannelSupplier(ChannelSupplier channelSupplier, UserSession userSession)
        {
            long[] companies = CommonDALHelper.Ids(userSession?.AllCompany);
            // With session companies, the query keeps suppliers of those companies plus suppliers
            // with no company (null or 0); without them, no company condition is added.
            string extra = companies.Length > 0 ? " and (a.CompanyId in @SessionCompanies or isnull(a.CompanyId,0)=0)" : "";
            return CommonDALHelper.QueryByModel("V_BD_Channel_supplier", channelSupplier ?? new ChannelSupplier(), extra, new { SessionCompanies = companies });
        }

        /// <summary>
        /// 查询仓库（T_BD_WAREHOUSE）
        /// </summary>
        public static List<StockModel> QueryStock(StockModel stockModel)
        {
            // The derived table renames warehouse columns to model property names, so
            // QueryByModel's conditions can refer to the aliases.
            string source = @"(select FID as Id,FNUMBER as Number,FNAME as Name,FCOMPANYID as CompanyId,FCONTACT as Contact,FPHONE as Phone,FADDRESS as Address,
                                      FCITY as City,FSTATE as State,FPOSTCODE as PostCode,FCOUNTRYNAME as CountryName,FFORBIDSTATUS as ForbidStatus
                               from T_BD_WAREHOUSE)";
            return CommonDALHelper.QueryByModel(source, stockModel ?? new StockModel());
        }

        /// <summary>
        /// 推荐上架区域：客户唛头（客户编码）所在的区域（T_SAL_MARKAREA）
        /// </summary>
        public static List<V_WarehouseCapacityModel> QueryRecommendWarehouseCapacity(string customerId)
        {
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // customerId may be the customer's numeric FID or its FNUMBER, since both are
                // compared with the same string; null becomes an empty string.
                return conn.Query<V_WarehouseCapacityModel>(@"select a.FID as Id,a.FAREA as Name,a.FMARK as Mark
                                                              from T_SAL_MARKAREA a inner join T_BD_CUSTOMER c on a.FMARK=c.FNUMBER
                                                              where convert(varchar(50),c.FID)=@CustomerId or c.FNUMBER=@CustomerId order by a.FID", new { CustomerId = customerId ?? "" }).ToList();
            }
        }
    }
}
