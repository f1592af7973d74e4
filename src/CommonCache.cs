/*
 * Keeps process-wide static caches of company records, search conditions, support data and member
 * cards, plus the current login company and two database connection strings. Each cache starts
 * empty and is filled from its DAL helper on the first lookup that finds it empty, then answered
 * from memory. The login company is resolved once from a request URL by substring matching in
 * GetCompanyName and held until something sets it back to null. The connection-string methods read
 * a config value and replace its password part with a DES-decrypted value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL
{
    public static class CommonCache
    {
        /// <summary>
        /// Maps the string form of each company Id to its V_CompanyInfoModel. GetCompanyInfo fills
        /// it only while it is empty, so rows added to the database later are not seen until the
        /// table is cleared.
        /// </summary>
        public static Hashtable CompanyInfoCache = new Hashtable();
        /// <summary>
        /// Assigned while GetCompanyInfo loads the cache. GetHeadCompanyId reads it and triggers
        /// that load when it is still unset.
        /// </summary>
        public static long? HeadCompanyId;//总公司Id
        public static long? CompanyId;
        private static log4net.ILog logger = log4net.LogManager.GetLogger("logger");
        /// <summary>
        /// Built at most once by initCurrentLoginCompany and reused by every later caller until
        /// DeclareTestEnvCompanyServer resets it to null.
        /// </summary>
        private static CompanyServerModel sessionCompanyServer = null;
        /// <summary>
        /// Read from config once, when the class is first used. GetSessionCompanyServer parses it
        /// into a Uri on every call.
        /// </summary>
        private static string requesturl = ConfigHelper.GetConfigValue(ConfigKey.requesturl);
        /// <summary>
        /// 获取公司缓存信息，默认先从缓存中获取，缓存为空时先加载；先按Id查找，找不到再按简称查找，仍不存在则返回空的公司信息
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        public static V_CompanyInfoModel GetCompanyInfo(string Key)
        {
            // Any failure, whether in loading or in a cast, is logged with the key and then
            // rethrown, so callers still see the exception.
            try
            {
                // Returned unchanged when neither the Id lookup nor the ShortName scan finds a
                // match, so callers get an empty model rather than null.
                V_CompanyInfoModel companyInfoModel = new V_CompanyInfoModel();
                // Loads the cache only when it is empty. If the query returns no rows, the table
                // stays empty and the next call queries again.
                if (CompanyInfoCache == null || CompanyInfoCache.Count == 0)
                {
                    // An empty filter model is passed, so every company the query returns is
                    // cached.
                    List<V_CompanyInfoModel> companyList = BaseDataDALHelper.QueryCompany(new V_CompanyInfoModel(), null);
                    if (companyList != null && companyList.Count > 0)
                    {
                        for (int i = 0; i < companyList.Count; i++)
                        {
                            // If several rows carry this type, the last one in list order sets
                            // HeadCompanyId.
                            if (companyList[i].CompanyType == "总公司")
                            {
                                HeadCompanyId = companyList[i].Id;
                            }
                            // The Hashtable indexer overwrites an existing key, so a repeated Id
                            // keeps the later row instead of throwing.
                            CompanyInfoCache[companyList[i].Id.ToString()] = companyList[i];
                        }
                    }
                }
                // The key is first treated as an Id. For example "5" matches the entry stored for
                // Id 5.
                if (CompanyInfoCache.Contains(key: Key.ToStr()))
                {
                    companyInfoModel = (V_CompanyInfoModel)CompanyInfoCache[Key.ToStr()];
                }
                else
                {
                    // Fallback when the key is not an Id: scan every cached company and compare
                    // its ShortName with the key.
                    if (CompanyInfoCache.Keys.Count > 0)
                    {
                        try
                        {
                            // Copies the keys into a list first, so the loop walks a snapshot
                            // rather than the live key collection.
                            List<string> CInfoList = CompanyInfoCache.Keys.Cast<string>().ToList();
                            foreach (var item in CInfoList)
                            {
                                V_CompanyInfoModel CInfo = (V_CompanyInfoModel)CompanyInfoCache[item.ToStr()];
                                // Blank ShortNames are skipped, so an empty or whitespace key
                                // never matches here. The comparison is exact and case-sensitive,
                                // and the first match in key order wins.
                                if (CInfo != null && !string.IsNullOrWhiteSpace(CInfo.ShortName)
                                   && CInfo.ShortName == Key.ToStr())
                                {
                                    companyInfoModel = CInfo;
                                    break;
                                }
                            }
                        }
                        catch
                        {
                            //如果上面语句出现异常，那么用下面原来的语句获取
                            ArrayList CInfoList = new ArrayList(CompanyInfoCache.Keys);
                            // Repeats the same ShortName scan over an ArrayList copy of the keys
                            // and uses the same matching rules.
                            foreach (string item in CInfoList)
                            {
                                V_CompanyInfoModel CInfo = (V_CompanyInfoModel)CompanyInfoCache[item.ToStr()];
                                if (CInfo != null && !string.IsNullOrWhiteSpace(CInfo.ShortName)
                                   && CInfo.ShortName == Key.ToStr())
                                {
                                    companyInfoModel = CInfo;
                                    break;
                                }
                            }
                        }
                    }
                }
                return companyInfoModel;
            }
            catch (Exception ex)
            {
                // `throw;` keeps the original stack trace after logging.
                logger.Error("获取公司信息出错.key:" + (Key == null ? "[null]" : Key) + ",错误信息:" + ex.Message);
                throw;
            }

        }

        /// <summary>
        /// 获取公司域名与名称全缓存
        /// </summary>
        /// <returns></returns>
        public static List<CompanyServerModel> GetCompanyUrl()
        {
            // Builds a new list on every call, so renaming entries in a returned list does not
            // change what the next call returns. The same name can appear with several URLs.
            List<CompanyServerModel> CompanyUrlInfoModel = new List<CompanyServerModel>()
                {
                    new CompanyServerModel(){CompanyName="客户01",CompanyUrl="c01.example"},
                    new CompanyServerModel(){CompanyName="客户12",CompanyUrl="c12service.example"},
                    new CompanyServerModel(){CompanyName="客户16",CompanyUrl="localhost"},
                    new CompanyServerModel(){CompanyName="运营方",CompanyUrl="https://server.example"},
                    new CompanyServerModel(){CompanyName="客户14",CompanyUrl="c14server.example"},
                    new CompanyServerModel(){CompanyName = "客户08", CompanyUrl="c08.example"},
                    new CompanyServerModel(){CompanyName = "客户16", CompanyUrl="c16.example"},
                    new CompanyServerModel(){CompanyName = "客户16", CompanyUrl="testserver.example"}
                };
            // Logs the whole list as JSON each time it is requested.
            logger.Info("公司域名Cache：" + Newtonsoft.Json.JsonConvert.SerializeObject(CompanyUrlInfoModel));
            return CompanyUrlInfoModel;
        }
        /// <summary>
        /// 根据域名获得公司名称
        /// </summary>
        /// <returns></returns>
        public static string GetCompanyName(string url)
        {
            // Returns the name for the first branch whose pattern occurs anywhere in url, so
            // branch order matters. Contains is case-sensitive; initCurrentLoginCompany lowercases
            // the URL before calling.
            string CompanyUrl = "";
            if (url.Contains("c01.example"))
            {
                CompanyUrl = "客户01";
            }
            else if (url.Contains("c02-server.example"))
            {
                CompanyUrl = "客户02";
            }
            else if (url.Contains("site005"))
            {
                CompanyUrl = "客户03";
            }
            else if (url.Contains("site006"))
            {
                CompanyUrl = "客户04";
            }
            else if (url.Contains("site007"))
            {
                CompanyUrl = "客户03";
            }
            else if (url.Contains("c05-server.example"))
            {
                CompanyUrl = "客户05";
            }
            else if (url.Contains("c06-server"))
            {
                CompanyUrl = "客户06";
            }
            else if (url.Contains("c07-server"))
            {
                CompanyUrl = "客户07";
            }
            else if (url.Contains("localhost"))
            {
                CompanyUrl = "客户08";
            }
            else if (url.Contains("c09server.example"))
            {
                CompanyUrl = "客户09";
            }
            else if (url.Contains("c10server.example"))
            {
                CompanyUrl = "客户10";
            }
            else if (url.Contains("dev-laptop.example:81"))
            {
                // Maps to the same name as the localhost branch above, which runs earlier.
                CompanyUrl = "客户08";
            }
            else if (url.Contains("c11cat") || url.Contains("c11-server.example"))
            {
                CompanyUrl = "客户11";
            }
            else if (url.Contains("c12service.example"))
            {
                CompanyUrl = "客户12";
            }
            else if (url.Contains("c13server.example"))
            {
                CompanyUrl = "客户13";
            }
            else if (url.Contains("https://server.example") || url.Contains("https://main-server.example"))
            {
                CompanyUrl = "运营方";
            }
            else if (url.Contains("c14server.example"))
            {
                CompanyUrl = "客户14";
            }
            else if (url.Contains("c15server.example"))
            {
                CompanyUrl = "客户15";
            }
            else if (url.Contains("c08.example") || url.Contains("c08history-server.example") || url.Contains("c08-archive-server.example"))
            {
                // Three host patterns share one name. The localhost and dev-laptop branches also
                // return this name.
                CompanyUrl = "客户08";
            }
            else if (url.Contains("c16.example") || url.Contains("c16-server-hk.example"))
            {
                CompanyUrl = "客户16";
            }
            else if (url.Contains("//c17server.example"))
            {
                CompanyUrl = "客户17";
            }
            else if (url.Contains("//testserver.example"))
            {
                CompanyUrl = "客户18";
            }
            else if (url.Contains("c19server.example"))
            {
                CompanyUrl = "客户19";
            }
            else if (url.Contains("c20.example"))
            {
                CompanyUrl = "客户20";
            }
            else if (url.Contains("c21server.example"))
            {
                CompanyUrl = "客户21";
            }
            else if (url.Contains("https://toolserver.example"))
            {
                CompanyUrl = "测量工具";
            }
            else if (url.Contains("c22server.example"))
            {
                CompanyUrl = "客户22";
            }
            else if (url.Contains("c23.example") || url.Contains("c23b-server.example"))
            {
                CompanyUrl = "客户23";
            }
            else if (url.Contains("c18.example"))
            {
                // Gives the same name as the "//testserver.example" branch, through a separate
                // host.
                CompanyUrl = "客户18";
            }
            else if (url.Contains("c24server.example"))
            {
                CompanyUrl = "客户24";
            }
            else if (url.Contains("c25server.example"))
            {
                CompanyUrl = "客户25";
            }
            else if (url.Contains("c26server.example"))
            {
                CompanyUrl = "客户26";
            }
            else if (url.Contains("c27server.example"))
            {
                CompanyUrl = "客户27";
            }
            else if (url.Contains("c28server.example"))
            {
                CompanyUrl = "客户28";
            }
            else if (url.Contains("c29server.example"))
            {
                CompanyUrl = "客户29";
            }
            else if (url.Contains("c30server.example"))
            {
                CompanyUrl = "客户30";
            }
            else if (url.Contains("c31-server.example")||url.Contains("//my-c31-server.example"))
            {
                CompanyUrl = "客户31";
            }
            else if (url.Contains("c32server.example"))
            {
                CompanyUrl = "客户32";
            }
            else if (url.Contains("c33server.example"))
            {
                CompanyUrl = "客户33";
            }
            else if (url.Contains("c34server.example"))
            {
                CompanyUrl = "客户34";
            }
            else if (url.Contains("https://c35server.example"))
            {
                CompanyUrl = "客户35";
            }
            else if (url.Contains("https://c36server.example"))
            {
                CompanyUrl = "客户36";
            }
            else if (url.Contains("c37-server.example"))
            {
                CompanyUrl = "客户37";
            }
            else if (url.Contains("c38server"))
            {
                CompanyUrl = "客户38";
            }
            else if (url.Contains("c39-server.example"))
            {
                CompanyUrl = "客户39";
            }
            else if (url.Contains("c40-server.example"))
            {
                CompanyUrl = "客户40";
            }
            else if (url.Contains("c41-server.example"))
            {
                CompanyUrl = "客户41";
            }
            else if (url.Contains("c42server.example"))
            {
                CompanyUrl = "客户42";
            }
            else if (url.Contains("c43server.example"))
            {
                CompanyUrl = "客户43";
            }
            else if (url.Contains("//c44-server.example"))
            {
                CompanyUrl = "客户44";
            }
            else if (url.Contains("//c45server.example"))
            {
                CompanyUrl = "客户45";
            }
            else if (url.Contains("//c46server.example"))
            {
                CompanyUrl = "客户46";
            }
            else if (url.Contains("//c47server.example"))
            {
                CompanyUrl = "客户47";
            }
            else if (url.Contains("//c48server.example"))
            {
                CompanyUrl = "客户48";
            }
            else if (url.Contains("//c49server.example"))
            {
                CompanyUrl = "客户49";
            }
            else if (url.Contains("c50-server.example"))
            {
                CompanyUrl = "客户50";
            }
            else if (url.Contains("c51server.example"))
            {
                CompanyUrl = "客户51";
            }
            else if (url.Contains("//c52server.example"))
            {
                CompanyUrl = "客户52";
            }
            else if (url.Contains("c53server.example"))
            {
                CompanyUrl = "客户53";
            }
            else if (url.Contains("c03server.example"))
            {
                // Gives the same name as the site005 and site007 branches, which are checked much
                // earlier.
                CompanyUrl = "客户03";
            }
            else if (url.Contains("c54server.example"))
            {
                CompanyUrl = "客户54";
            }
            else if (url.Contains("c55-server.example"))
            {
                CompanyUrl = "客户55";
            }
            else if (url.Contains("c56-server.example"))
            {
                CompanyUrl = "客户56";
            }
            else if (url.Contains("c57server.example"))
            {
                CompanyUrl = "客户57";
            }
            else if (url.Contains("c58-server.example"))
            {
                CompanyUrl = "客户58";
            }
            else if (url.Contains("c59server.example"))
            {
                CompanyUrl = "客户59";
            }
            else if (url.Contains("c04server.example"))
            {
                CompanyUrl = "客户04";
            }
            else if (url.Contains("c60server.example"))
            {
                CompanyUrl = "客户60";
            }
            else if (url.Contains("//c61server.example"))
            {
                CompanyUrl = "客户61";
            }
            else if (url.Contains("//c62-server.example"))
            {
                CompanyUrl = "客户62";
            }
            else if (url.Contains("//c63server.example"))
            {
                CompanyUrl = "客户63";
            }
            else if (url.Contains("//c64server.example"))
            {
                CompanyUrl = "客户64";
            }
            else if (url.Contains("//c65server.example"))
            {
                CompanyUrl = "客户65";
            }
            else if (url.Contains("//c66server.example"))
            {
                CompanyUrl = "客户66";
            }

            else if (url.Contains("//c67server.example"))
            {
                CompanyUrl = "客户67";
            }
            else if (url.Contains("//c67bserver.example"))
            {
                CompanyUrl = "客户67";
            }
            else if (url.Contains("//c68server.example"))
            {
                CompanyUrl = "客户68";
            }
            else if (url.Contains("//c69server.example"))
            {
                CompanyUrl = "客户69";
            }
            else if (url.Contains("//c70server.example"))
            {
                CompanyUrl = "客户70";
            }
            else if (url.Contains("//c71server.example"))
            {
                CompanyUrl = "客户71";
            }
            else if (url.Contains("//c72server.example"))
            {
                CompanyUrl = "客户72";
            }
            else if (url.Contains("//c73-server.example"))
            {
                CompanyUrl = "客户73";
            }
            else if (url.Contains("//c74server.example"))
            {
                CompanyUrl = "客户74";
            }
            else if (url.Contains("//c75server.example"))
            {
                CompanyUrl = "客户75";
            }
            else if (url.Contains("//c76server.example"))
            {
                CompanyUrl = "客户76";
            }
            else if (url.Contains("//c77server.example"))
            {
                CompanyUrl = "客户77";
            }
            else if (url.Contains("//c78-server.example"))
            {
                CompanyUrl = "客户78";
            }
            else if (url.Contains("//c79server.example"))
            {
                CompanyUrl = "客户79";
            }
            else if (url.Contains("//c80server.example"))
            {
                CompanyUrl = "客户80";
            }
            else if (url.Contains("//c81server.example"))
            {
                CompanyUrl = "客户81";
            }
            else if (url.Contains("//ph-testserver.example"))
            {
                CompanyUrl = "菲律宾测试";
            }
            else if (url.Contains("//c82server.example"))
            {
                CompanyUrl = "客户82";
            }
            else if (url.Contains("//c83server.example"))
            {
                CompanyUrl = "客户83";
            }
            else if (url.Contains("//c84-server.example"))
            {
                CompanyUrl = "客户84";
            }
            else if (url.Contains("//c85-server.example"))
            {
                CompanyUrl = "客户85";
            }
            else
            {
                // Fallback name returned when no pattern occurs in url.
                CompanyUrl = "无";
            }
            return CompanyUrl;
        }

        /// <summary>
        /// 为测试环境登录
        /// </summary>
        /// <param name="companyAndUrl"></param>
        /// <returns></returns>
        public static List<CompanyServerModel> DeclareTestEnvCompanyServer(CompanyServerModel companyAndUrl)
        {
            // Works on a fresh copy from GetCompanyUrl. The rename below only changes this
            // returned list, not later results of GetCompanyUrl. companyAndUrl and its CompanyUrl
            // must be non-null.
            List<CompanyServerModel> test = GetCompanyUrl();
            logger.Info("Declare Test Env,receivd domain and name : " + companyAndUrl.JsonToString() + "; old Cache :" + test.JsonToString());

            bool isModify = false;
            Uri uri = null;
            foreach (var item in test)
            {
                //本地环境的登录
                string localhost = "localhost";
                // Matches only entries whose CompanyUrl is exactly "localhost", and only when the
                // requested CompanyUrl is exactly the same string. Equals is ordinal and
                // case-sensitive.
                if (item.CompanyUrl.Equals(localhost))
                {
                    if (companyAndUrl.CompanyUrl.Equals(item.CompanyUrl))
                    {
                        item.CompanyName = companyAndUrl.CompanyName;
                        uri = new Uri("http://" + localhost);
                        isModify = true;
                        // Stops at the first matching entry. Later duplicates with the same URL
                        // are left unchanged.
                        break;
                    }
                }

                //sever的登录
                string venus = "https://server.example";
                // The second accepted case, again by exact string equality with the requested URL.
                if (item.CompanyUrl.Equals(venus))
                {
                    if (companyAndUrl.CompanyUrl.Equals(item.CompanyUrl))
                    {
                        item.CompanyName = companyAndUrl.CompanyName;
                        uri = new Uri(venus);
                        isModify = true;
                        break;
                    }
                }
            }

            // isModify is set only when one of the two exact matches above renamed an entry.
            if (isModify)
            {
                logger.Info("New Company Cache : " + test.JsonToString() + "; Call init Current Login Company... ");
                // Clearing the session first lets initCurrentLoginCompany rebuild it. The rebuilt
                // session then takes the company name requested for the entry renamed in this list.
                sessionCompanyServer = null;        //Re Init CompanySessionServer
                initCurrentLoginCompany(uri);
                sessionCompanyServer.CompanyName = companyAndUrl.CompanyName;
            }
            else
            {
                //修改公司信息没有
                logger.Error("Nothing be changed");
                // Throws when the requested URL is neither of the two accepted values, so the
                // session company is left as it was.
                throw new Exception("Nothing be changed!");
            }
            // Returns the list with the renamed entry.
            return test;
        }

        /// <summary>
        /// 获取总公司Id，未取到时先加载公司缓存
        /// </summary>
        /// <returns></returns>
        public static long GetHeadCompanyId()
        {
            // A null, zero or negative value counts as unset and triggers a cache load.
            if (HeadCompanyId == null || HeadCompanyId <= 0)
            {
                // Called only for its loading side effect. An empty key matches no Id, and the
                // ShortName scan skips blank names, so the returned model is ignored.
                GetCompanyInfo("");
            }
            // Convert.ToInt64 of a null value gives 0. That is the result when no company of the
            // head type was loaded.
            return Convert.ToInt64(HeadCompanyId);
        }

        #region 搜索条件功能
        /// <summary>
        /// 搜索条件
        /// </summary>
        public static Hashtable SearchConditions = new Hashtable();
        /// <summary>
        /// 获取搜索条件缓存,不存在就实例化
        /// </summary>
        /// <param name="FormNumber"></param>
        /// <returns></returns>
        public static SearchConditionModel GetSearchConditions(string FormNumber)
        {
            // Returned as an empty model when FormNumber has no cached condition.
            SearchConditionModel condition = new SearchConditionModel();
            // All conditions are loaded once, while the table is empty. After that, new database
            // rows are not seen.
            if (SearchConditions == null || SearchConditions.Count <= 0)
            {
                List<SearchConditionModel> conditions = CommonFunctionDALHelper.GetAllSearchCondition();
                if (conditions != null && conditions.Count > 0)
                {
                    for (int i = 0; i < conditions.Count; i++)
                    {
                        // Keyed by FormNumber. A repeated FormNumber keeps the later row, and a
                        // null FormNumber would make the Hashtable throw.
                        SearchConditions[conditions[i].FormNumber] = conditions[i];
                    }
                }
            }
            // Hashtable.Contains throws for a null key, so FormNumber must be non-null.
            if (SearchConditions.Contains(FormNumber))
            {
                condition = (SearchConditionModel)SearchConditions[FormNumber];
            }
            return condition;
        }
        #endregion
        public static List<CompanyServerModel> companyServer = new List<CompanyServerModel>() { };
        /// <summary>
        /// 公司域名缓存
        /// </summary>
        public static Hashtable CompanyUrlInfo = new Hashtable();

        /// <summary>
        /// 会员卡信息缓存
        /// </summary>
        public static List<MemberCardInfoModel> memberCards = new List<MemberCardInfoModel>();

        /// <summary>
        /// 基础资料数据缓存
        /// </summary>
        public static List<SupportInfoModel> lstBasicData = new List<SupportInfoModel>();

        /// <summary>
        /// 根据基础资料编号类型，获取资料列表
        /// 使用的话需要主动请求重置一下基础资料
        /// </summary>
        /// <param name="SupporInfoTypeNumber">基础资料类型编码  LOGISTICSCARRIER</param>
        /// <returns></returns>
        public static List<SupportInfoModel> GetSupportInfoByNumber(string SupporInfoTypeNumber)
        {
            // Loads the list only when it is empty or null. An empty result means the query runs
            // again on every call.
            if (lstBasicData == null || lstBasicData.Count <= 0)
            {
                // Passes a model with ForbidStatus "0" as the filter. The other support-info
                // getters use the same query and share this list.
                lstBasicData = CommonDALHelper.QuerySupportInfo(new SupportInfoModel() { ForbidStatus = "0" }, null);
            }
            // Returns a new list of every row whose type number equals the argument. The result is
            // empty when none match.
            return lstBasicData.Where(i => i.SupporInfoTypeNumber == SupporInfoTypeNumber).ToList();
        }

        /// <summary>
        /// 根据基础资料实际Id获取基础资料
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static SupportInfoModel GetSupportInfoById(long Id)
        {
            if (lstBasicData == null || lstBasicData.Count <= 0)
            {
                lstBasicData = CommonDALHelper.QuerySupportInfo(new SupportInfoModel() { ForbidStatus = "0" }, null);
            }
            // Returns the first row with this Id, or null when none matches.
            return lstBasicData.Where(i => i.Id == Id).FirstOrDefault();
        }

        /// <summary>
        /// 使用唯一标识获取一个基础资料模型
        /// </summary>
        /// <param name="Number"></param>
        /// <returns></returns>
        public static SupportInfoModel GetSupportInfoBySupportInfoNumber(string Number)
        {
            if (lstBasicData == null || lstBasicData.Count <= 0)
            {
                lstBasicData = CommonDALHelper.QuerySupportInfo(new SupportInfoModel() { ForbidStatus = "0" }, null);
            }
            // Matches on Number and returns the first hit, or null.
            return lstBasicData.Where(i => i.Number == Number).FirstOrDefault();
        }

        /// <summary>
        /// 根据会员卡类型编码，获取会员卡信息
        /// </summary>
        /// <param name="Number"></param>
        /// <returns></returns>
        public static MemberCardInfoModel GetMemberCardInfoByNumber(string Number)
        {
            if (memberCards == null || memberCards.Count <= 0)
            {
                // Same lazy load as the support list, filtered by ForbidStatus "0" and shared with
                // GetMemberCardInfoById.
                memberCards = MemberCardInfoDALHelper.QueryMemberCard(new MemberCardInfoModel() { ForbidStatus = "0" }, null);
            }
            // Returns null when no card has this Number.
            return memberCards.Where(i => i.Number == Number).FirstOrDefault();
        }

        /// <summary>
        /// 根据会员卡Id，获取会员卡信息
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static MemberCardInfoModel GetMemberCardInfoById(long Id)
        {
            if (memberCards == null || memberCards.Count <= 0)
            {
                memberCards = MemberCardInfoDALHelper.QueryMemberCard(new MemberCardInfoModel() { ForbidStatus = "0" }, null);
            }
            // Returns null when no card has this Id.
            return memberCards.Where(i => i.Id == Id).FirstOrDefault();
        }

        #region 公司域名服务器
        /// <summary>
        /// 初始化请求当前登录公司的信息
        /// </summary>
        /// <param name="requestUri"></param>
        /// <returns></returns>
        public static void initCurrentLoginCompany(Uri requestUri)
        {
            // A null Uri leaves the session untouched.
            if (requestUri != null)
            {
                // Builds the session only once. Later calls with a different URL keep the first
                // result until the field is reset to null.
                if (sessionCompanyServer == null)
                {
                    // The URL is lowercased before matching because GetCompanyName compares
                    // case-sensitively against lowercase patterns.
                    string CompanyUrl = requestUri.ToString().ToLower();
                    // Unknown hosts still produce a session, named with GetCompanyName's fallback
                    // value.
                    string CompanyName = GetCompanyName(CompanyUrl);
                    sessionCompanyServer = new CompanyServerModel();
                    sessionCompanyServer.CompanyName = CompanyName;
                    sessionCompanyServer.CompanyUrl = CompanyUrl;
                    logger.Info("init Current Login Company ：" + Newtonsoft.Json.JsonConvert.SerializeObject(sessionCompanyServer) + ",requestUri : " + Newtonsoft.Json.JsonConvert.SerializeObject(requestUri));
                }
            }
        }
        /// <summary>
        /// 获取当前的域名公司名称等
        /// </summary>
        /// <returns></returns>
        public static CompanyServerModel GetSessionCompanyServer()
        {
            // Parsing requesturl throws if the config value is not an absolute URI.
            Uri uri = new Uri(requesturl);
            // Only the first call builds the session. Later calls return the cached object and log
            // it again.
            initCurrentLoginCompany(uri);

            logger.Info("session Company Server ：" + Newtonsoft.Json.JsonConvert.SerializeObject(sessionCompanyServer));
            return sessionCompanyServer;
        }
        #endregion

        #region ETA和付款系统连接密码
        /// <summary>
        /// 获取ETA SQL连接字符串
        /// </summary>
        /// <returns></returns>
        public static string GetDBConnectionValue_ETA()
        {
            // Stays empty if reading the config throws. On a later failure it keeps whatever was
            // last assigned, so a decryption error returns the undecrypted config value.
            string connectString = string.Empty;
            try
            {
                connectString = ConfigHelper.GetConfigValue(ConfigKey.ConnectString_ETA);
                if (!string.IsNullOrWhiteSpace(connectString))
                {
                    ////先获取所有的Key-Value
                    string[] keyValueArray = connectString.Split(';');
                    for (int i = 0; i < keyValueArray.Count(); i++)
                    {
                        // Only the first segment containing "Password" (case-sensitive) is
                        // decrypted. Without such a segment, the string is only split and
                        // re-joined.
                        if (keyValueArray[i].Contains("Password"))
                        {
                            //先截取出来密码部分的字符串
                            var encryPw = keyValueArray[i].Replace("Password=", "");
                            // Strips "Password=" and decrypts the rest with a fixed DES key. In
                            // the example above, "XYZ" is the text decrypted.
                            var decryPw = EncryDecryHelper.DESDecrypt(encryPw, "DES_KEY_PLACEHOLDER");
                            //生成完整的Key-Value对
                            keyValueArray[i] = string.Format("Password={0};", decryPw);
                            break;
                        }
                    }

                    // Rebuilds the connection string from the segments in their original order.
                    connectString = string.Join(";", keyValueArray);
                }
                return connectString;
            }
            catch (Exception ex)
            {
            }
            return connectString;
        }

        /// <summary>
        /// 获取付款系统的共享链接字符串
        /// </summary>
        /// <returns></returns>
        public static string GetDBConnectionValue_CheckPay()
        {
            // Same flow as GetDBConnectionValue_ETA, but it reads the CheckPay config key.
            string connectString = string.Empty;
            try
            {
                connectString = ConfigHelper.GetConfigValue(ConfigKey.ConnectString_CheckPay);
                if (!string.IsNullOrWhiteSpace(connectString))
                {
                    ////先获取所有的Key-Value
                    string[] keyValueArray = connectString.Split(';');
                    for (int i = 0; i < keyValueArray.Count(); i++)
                    {
                        // Finds the first segment containing "Password", strips "Password=",
                        // decrypts the rest with the same fixed DES key and rebuilds that segment.
                        if (keyValueArray[i].Contains("Password"))
                        {
                            //先截取出来密码部分的字符串
                            var encryPw = keyValueArray[i].Replace("Password=", "");
                            var decryPw = EncryDecryHelper.DESDecrypt(encryPw, "DES_KEY_PLACEHOLDER");
                            //生成完整的Key-Value对
                            keyValueArray[i] = string.Format("Password={0};", decryPw);
                            break;
                        }
                    }

                    // Joins the segments back with ';' in their original order.
                    connectString = string.Join(";", keyValueArray);
                }
                return connectString;
            }
            catch (Exception ex)
            {
            }
            return connectString;
        }
        #endregion
    }
}
