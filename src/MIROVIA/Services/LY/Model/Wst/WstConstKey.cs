/*
 * Gathers the appSettings key names for the token, sea stock-in, stock-in and customer-creation
 * endpoints, the user, password and basic authorization, plus the MemoryCache key under which the
 * token is kept.
 */
namespace MIROVIA.Services.LY.Model.Wst
{
    /// <summary>
    /// WST 接口的 appSettings 键名（值即键名）与 Token 缓存键
    /// </summary>
    public static class WstConstKey
    {
        public const string WstGetTokenApiUrl = "WstGetTokenApiUrl";
        public const string WstSeaStockInApiUrl = "WstSeaStockInApiUrl";
        public const string WstStockInApiUrl = "WstStockInApiUrl";
        /// <summary>
        /// The spelling Creat is part of the key string and stands as written.
        /// </summary>
        public const string WstCreatCustomerApiUrl = "WstCreatCustomerApiUrl";
        public const string WstUser = "WstUser";
        public const string WstPwd = "WstPwd";
        public const string WstBasicAuthorization = "WstBasicAuthorization";
        /// <summary>
        /// Token 在 MemoryCache 中的键
        /// </summary>
        public const string WstTokenMemoryCacheKey = "WstTokenMemoryCacheKey";
    }
}
