/*
 * Looks up tracking events for one number. It POSTs {"trackNo": ...} with a token header to the
 * configured address, parses the reply and hands it to GouZoonDALHelper.AddTracks, which fills the
 * returned list.
 */
using System.Collections.Generic;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 宜通物流（YTOExpress）轨迹接口：按跟踪号查询轨迹。
    /// 地址取 appSettings YTOExpressUrl（为空时不查询），令牌取 YTOExpressToken。
    /// </summary>
    public class YTOExpressDALHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 查询跟踪号的轨迹
        /// </summary>
        public static List<V_SupportTrackModel> QueryYTOExpressTrack(string trackNo)
        {
            List<V_SupportTrackModel> lstTrack = new List<V_SupportTrackModel>();
            string url = ConfigHelper.GetConfigValue("YTOExpressUrl");
            if (string.IsNullOrWhiteSpace(url))
            {
                logger.Info("YTOExpress未配置地址，不查询轨迹：" + trackNo);
                return lstTrack;
            }
            var headers = new Dictionary<string, string> { { "token", ConfigHelper.GetConfigValue("YTOExpressToken") } };
            string result = CommonFun.HttpPostData(url, JsonConvert.SerializeObject(new { trackNo }), headers: headers);
            logger.Info("YTOExpress轨迹：" + trackNo + "，返回：" + result);
            // JObject.Parse throws on a reply that is not a JSON object, and the exception reaches
            // the caller.
            GouZoonDALHelper.AddTracks(JObject.Parse(result), lstTrack, trackNo);
            return lstTrack;
        }
    }
}
