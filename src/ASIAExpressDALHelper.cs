/*
 * Posts a tracking query for one waybill to an HTTP endpoint read from configuration and turns the
 * JSON reply into a tracking model. The waybill's Id is sent as the only entry of an OrderNos
 * list, with a token header that is also read from configuration. When no URL is configured, the
 * method returns null before any request is made.
 */
using System;
using System.Collections.Generic;
using log4net;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// ASIA 轨迹接口：按订单号（推送时的运单ID）查询轨迹。
    /// 地址取 appSettings ASIAExpressUrl（为空时不查询），令牌取 ASIAExpressToken。
    /// </summary>
    public class ASIAExpressDALHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 查询运单轨迹
        /// </summary>
        public static ASIAExpressTrackingModel QueryOrderTracking(WayBillModel wayBillModel)
        {
            // An Id that is null, zero or negative throws instead of being sent, so callers face
            // an exception here but a null result when the URL is unset.
            if (wayBillModel == null || wayBillModel.Id == null || wayBillModel.Id <= 0) { throw new Exception("请传入需要查询的运单号"); }
            string url = ConfigHelper.GetConfigValue("ASIAExpressUrl");
            if (string.IsNullOrWhiteSpace(url))
            {
                logger.Info("ASIA未配置地址，不查询轨迹：" + wayBillModel.Id);
                return null;
            }
            string postData = JsonConvert.SerializeObject(new { OrderNos = new List<string> { wayBillModel.Id.ToString() } });
            var headers = new Dictionary<string, string> { { "token", ConfigHelper.GetConfigValue("ASIAExpressToken") } };
            string result = CommonFun.HttpPostData(url, postData, headers: headers);
            logger.Info("ASIA轨迹：" + wayBillModel.Id + "，返回：" + result);
            // The raw reply is logged before parsing, so a body that fails to deserialize still
            // shows in the log; malformed JSON throws to the caller.
            return JsonConvert.DeserializeObject<ASIAExpressTrackingModel>(result);
        }
    }
}
