/*
 * Collects appSettings key names as string constants whose values equal their identifiers.
 * Changing a value changes which configuration entry is read, so the config file must change with
 * it. The constants are ordered by ordinal comparison, which puts uppercase before lowercase and
 * digits before the underscore.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// appSettings 的键名（值即键名）
    /// </summary>
    public static class ConfigKey
    {
        /// <summary>
        /// AlfredUser and AlfredPWD pair with AlfredWebApiUrl; the three share one prefix.
        /// </summary>
        public const string AlfredPWD = "AlfredPWD";
        public const string AlfredUser = "AlfredUser";
        public const string AlfredWebApiUrl = "AlfredWebApiUrl";
        /// <summary>
        /// The two BestInc URL keys differ only by the Creat infix. Each value must stay spelled
        /// exactly so to match its configuration entry.
        /// </summary>
        public const string BestIncCreatWebApiUrl = "BestIncCreatWebApiUrl";
        public const string BestIncWebApiUrl = "BestIncWebApiUrl";
        /// <summary>
        /// BrivaVex has four keys: a LableWebApiUrl, an OrderWebApiUrl, a User and a PWD. ElnoLin,
        /// IxriRen, SanSe, YellowDuck and YuanFeng below have the same four.
        /// </summary>
        public const string BrivaVexLableWebApiUrl = "BrivaVexLableWebApiUrl";
        public const string BrivaVexOrderWebApiUrl = "BrivaVexOrderWebApiUrl";
        public const string BrivaVexPWD = "BrivaVexPWD";
        public const string BrivaVexUser = "BrivaVexUser";
        /// <summary>
        /// The two ConnectString_ keys differ only in their suffix.
        /// </summary>
        public const string ConnectString_CheckPay = "ConnectString_CheckPay";
        public const string ConnectString_ETA = "ConnectString_ETA";
        public const string ContainerTrackUrl = "ContainerTrackUrl";
        public const string ElnoLinLableWebApiUrl = "ElnoLinLableWebApiUrl";
        public const string ElnoLinOrderWebApiUrl = "ElnoLinOrderWebApiUrl";
        public const string ElnoLinPWD = "ElnoLinPWD";
        public const string ElnoLinUser = "ElnoLinUser";
        public const string ExportFilePath = "ExportFilePath";
        /// <summary>
        /// Flash has four keys: MerchantID, MerchantPW, SubMchId and WebApiUrl.
        /// </summary>
        public const string FlashMerchantID = "FlashMerchantID";
        public const string FlashMerchantPW = "FlashMerchantPW";
        public const string FlashSubMchId = "FlashSubMchId";
        public const string FlashWebApiUrl = "FlashWebApiUrl";
        /// <summary>
        /// FuKaLe, HuaLei, TaiQi and TianHui each have only an OrderWebApiUrl key.
        /// </summary>
        public const string FuKaLeOrderWebApiUrl = "FuKaLeOrderWebApiUrl";
        public const string HuaLeiOrderWebApiUrl = "HuaLeiOrderWebApiUrl";
        public const string ImportFilePath = "ImportFilePath";
        public const string IxriRenLableWebApiUrl = "IxriRenLableWebApiUrl";
        public const string IxriRenOrderWebApiUrl = "IxriRenOrderWebApiUrl";
        public const string IxriRenPWD = "IxriRenPWD";
        public const string IxriRenUser = "IxriRenUser";
        /// <summary>
        /// Kerry has User, PWD and WebApiUrl keys.
        /// </summary>
        public const string KerryPWD = "KerryPWD";
        public const string KerryUser = "KerryUser";
        public const string KerryWebApiUrl = "KerryWebApiUrl";
        public const string OSSSrvFileVisitUrl = "OSSSrvFileVisitUrl";
        /// <summary>
        /// RTB2_ and RTB_ each hold TrackUrl, appKey and appToken. RTB2_ sorts first because '2'
        /// comes before '_' in ordinal order, and uppercase T comes before lowercase a.
        /// </summary>
        public const string RTB2_TrackUrl = "RTB2_TrackUrl";
        public const string RTB2_appKey = "RTB2_appKey";
        public const string RTB2_appToken = "RTB2_appToken";
        public const string RTB_TrackUrl = "RTB_TrackUrl";
        public const string RTB_appKey = "RTB_appKey";
        public const string RTB_appToken = "RTB_appToken";
        public const string SanSeLableWebApiUrl = "SanSeLableWebApiUrl";
        public const string SanSeOrderWebApiUrl = "SanSeOrderWebApiUrl";
        public const string SanSePWD = "SanSePWD";
        public const string SanSeUser = "SanSeUser";
        public const string SeventeenKey = "SeventeenKey";
        public const string SeventeenUrl = "SeventeenUrl";
        /// <summary>
        /// SuNiao keeps _CS variants of Key and WebApiUrl, but SuNiaoCusID has no _CS counterpart.
        /// </summary>
        public const string SuNiaoCusID = "SuNiaoCusID";
        public const string SuNiaoKey = "SuNiaoKey";
        public const string SuNiaoKey_CS = "SuNiaoKey_CS";
        public const string SuNiaoWebApiUrl = "SuNiaoWebApiUrl";
        public const string SuNiaoWebApiUrl_CS = "SuNiaoWebApiUrl_CS";
        public const string TaiQiOrderWebApiUrl = "TaiQiOrderWebApiUrl";
        public const string TianHuiOrderWebApiUrl = "TianHuiOrderWebApiUrl";
        public const string TrackKey = "TrackKey";
        public const string WaybillTrackUrl = "WaybillTrackUrl";
        public const string WebUri = "WebUri";
        /// <summary>
        /// YAMEI1 and YAMEI each have an appKey and an appToken, and a single YAMEIWebApiUrl key
        /// exists for both prefixes. '1' sorts before 'W', and 'W' before 'a'.
        /// </summary>
        public const string YAMEI1appKey = "YAMEI1appKey";
        public const string YAMEI1appToken = "YAMEI1appToken";
        public const string YAMEIWebApiUrl = "YAMEIWebApiUrl";
        public const string YAMEIappKey = "YAMEIappKey";
        public const string YAMEIappToken = "YAMEIappToken";
        public const string YellowDuckLableWebApiUrl = "YellowDuckLableWebApiUrl";
        public const string YellowDuckOrderWebApiUrl = "YellowDuckOrderWebApiUrl";
        public const string YellowDuckPWD = "YellowDuckPWD";
        public const string YellowDuckUser = "YellowDuckUser";
        public const string YuanFengLableWebApiUrl = "YuanFengLableWebApiUrl";
        public const string YuanFengOrderWebApiUrl = "YuanFengOrderWebApiUrl";
        public const string YuanFengPWD = "YuanFengPWD";
        public const string YuanFengUser = "YuanFengUser";
        /// <summary>
        /// YunDao holds AppKey, AppToken and WebApiUrl, capitalized differently from YAMEI's appKey
        /// and appToken.
        /// </summary>
        public const string YunDaoAppKey = "YunDaoAppKey";
        public const string YunDaoAppToken = "YunDaoAppToken";
        public const string YunDaoWebApiUrl = "YunDaoWebApiUrl";
        /// <summary>
        /// Keys that start in lowercase sort after all uppercase ones. The keys from accessKeyId
        /// through requesturl carry no vendor prefix.
        /// </summary>
        public const string accessKeyId = "accessKeyId";
        public const string accessKeySecret = "accessKeySecret";
        public const string bucketname = "bucketname";
        public const string endpoint = "endpoint";
        public const string partnerID = "partnerID";
        public const string partnerKey = "partnerKey";
        public const string requesturl = "requesturl";
    }
}
