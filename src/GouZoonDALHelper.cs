/*
 * Pushes parcel and waybill data to the GouZoon service and reads back tracking events for the EMS
 * account set. The three public push methods shape an anonymous payload and hand it, as a
 * delegate, to Post. Post reads the base address and token from appSettings, POSTs the JSON and
 * parses the reply. It reports success from the reply's code field. The tracking query reuses the
 * same Post call and then hands the parsed reply to AddTracks, which appends one track per
 * returned event to the caller's list. No state is kept between calls apart from the shared
 * logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// GouZoon 派送包裹接口（EMS 账套）：快递预报/入库后创建派送包裹，改单号后更新派送包裹。
    /// 地址取 appSettings GouZoonUrl（为空时不推送），令牌取 GouZoonToken。
    /// </summary>
    public static partial class GouZoonDALHelper
    {
        /// <summary>
        /// Named logger shared by every method here, so skip notices and raw replies all go to the
        /// same log.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 创建派送包裹
        /// </summary>
        public static bool CreateDeliveryPackage(ExpressModel expressModel)
        {
            return PostPackage("/deliveryPackage/create", expressModel);
        }

        /// <summary>
        /// 更新派送包裹
        /// </summary>
        public static bool UpdateDeliveryPackage(ExpressModel expressModel)
        {
            return PostPackage("/deliveryPackage/update", expressModel);
        }

        /// <summary>
        /// 运单保存后创建物流订单（EMS 账套）
        /// </summary>
        public static bool CreateLogisticOrder(WayBillModel wayBillModel, UserSession userSession)
        {
            // The bool is false both when no address is configured and when the reply code is
            // neither 0 nor 200. The parsed reply is discarded.
            return Post("/logisticOrder/create", () => new
            {
                orderNo = wayBillModel.Number,
                marks = wayBillModel.Marks,
                consignee = wayBillModel.Consignees,
                tel = wayBillModel.Tel,
                address = wayBillModel.Address,
                weight = wayBillModel.Weight,
                volume = wayBillModel.Volume,
                qty = wayBillModel.QTY,
                @operator = userSession.UserName
            }, "GouZoon未配置地址，不推送物流订单：" + wayBillModel.Number, "GouZoon物流订单：" + wayBillModel.Number, out _);
        }

        /// <summary>
        /// 物流订单轨迹（EMS 账套）：按跟踪号查询，轨迹加入 lstTrackModel 后返回
        /// </summary>
        public static List<V_SupportTrackModel> QueryLogisticTracking(V_WayBillModel waybill, List<V_SupportTrackModel> lstTrackModel)
        {
            // The success flag is ignored here. Only the out JObject matters, and it stays null
            // when the address is blank.
            Post("/logisticOrder/track", () => new { trackNo = waybill.TrackNo },
                "GouZoon未配置地址，不查询物流轨迹：" + waybill.TrackNo, "GouZoon物流轨迹：" + waybill.TrackNo, out JObject json);
            // When json is null nothing is added, and the caller's list comes back unchanged.
            if (json != null)
            {
                // The waybill's numeric Id becomes each track's Number as a string. lstTrackModel
                // must be non-null whenever the reply carries events.
                AddTracks(json, lstTrackModel, waybill.TrackNo, waybill.Marks, waybill.Id.ToString());
            }
            return lstTrackModel;
        }

        private static bool PostPackage(string path, ExpressModel expressModel)
        {
            // The same payload serves both create and update. Only the path differs, and the path
            // is also written into the log text.
            return Post(path, () => new
            {
                packageNo = expressModel.ExpressNO,
                customerNumber = expressModel.CustomerNumber,
                weight = expressModel.Weight,
                volume = expressModel.Volume,
                qty = expressModel.QTY,
                remarks = expressModel.Remarks,
                products = (expressModel.ProductCollection ?? new List<ExpressPModel>())
                    .Select(p => new { name = p.ProductName, qty = p.QTY, unitPrice = p.UnitPrice }).ToList()
            }, "GouZoon未配置地址，不推送派送包裹：" + expressModel.ExpressNO, "GouZoon派送包裹" + path + "：" + expressModel.ExpressNO, out _);
        }

        /// <summary>
        /// 向 GouZoonUrl + path 提交 body（令牌 GouZoonToken）并记录返回；地址为空时记 skipLog、不提交，json 为 null。
        /// 返回 code 为 0 或 200 时为 true
        /// </summary>
        private static bool Post(string path, Func<object> body, string skipLog, string doneLog, out JObject json)
        {
            // Cleared first so that the out parameter has a value on the early-return path too.
            json = null;
            string url = ConfigHelper.GetConfigValue("GouZoonUrl");
            if (string.IsNullOrWhiteSpace(url))
            {
                logger.Info(skipLog);
                return false;
            }
            // The body delegate is only invoked here, after the address check, so the payload is
            // never built when pushing is switched off.
            string data = JsonConvert.SerializeObject(body());
            var headers = new Dictionary<string, string> { { "token", ConfigHelper.GetConfigValue("GouZoonToken") } };
            // Trailing slashes are trimmed so that the leading slash of path is not doubled. A
            // base of "host/api/" plus "/deliveryPackage/create" gives
            // "host/api/deliveryPackage/create".
            string result = CommonFun.HttpPostData(url.TrimEnd('/') + path, data, headers: headers);
            logger.Info(doneLog + "，返回：" + result);
            // A reply that is not a JSON object makes JObject.Parse throw, and that exception
            // leaves Post without being caught.
            json = JObject.Parse(result);
            return IsSuccess(json);
        }

        private static bool IsSuccess(JObject json)
        {
            // The explicit string cast also turns a numeric code into text, so {"code":200} and
            // {"code":"200"} both pass. A missing code gives null, which counts as failure.
            string code = (string)json["code"];
            return code == "0" || code == "200";
        }

        /// <summary>
        /// 轨迹应答：code 为 0 或 200 时 data 的每条（time、content）加入 lstTrack
        /// </summary>
        internal static void AddTracks(JObject json, List<V_SupportTrackModel> lstTrack, string trackNo, string marks = null, string number = null)
        {
            // Tracks are added only when the call succeeded and data is a JSON array. An object or
            // missing data adds nothing.
            if (IsSuccess(json) && json["data"] is JArray data)
            {
                foreach (JToken item in data)
                {
                    // Time and content are copied as raw strings. The same content fills both the
                    // Chinese and the English track name.
                    lstTrack.Add(new V_SupportTrackModel
                    {
                        Marks = marks,
                        Number = number,
                        TrackNo = trackNo,
                        CreateDate = (string)item["time"],
                        TrackName = (string)item["content"],
                        TrackEnName = (string)item["content"]
                    });
                }
            }
        }
    }
}
