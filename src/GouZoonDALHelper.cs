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
            string url = ConfigHelper.GetConfigValue("GouZoonUrl");
            if (string.IsNullOrWhiteSpace(url))
            {
                logger.Info("GouZoon未配置地址，不推送物流订单：" + wayBillModel.Number);
                return false;
            }
            var order = new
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
            };
            var headers = new Dictionary<string, string> { { "token", ConfigHelper.GetConfigValue("GouZoonToken") } };
            string result = CommonFun.HttpPostData(url.TrimEnd('/') + "/logisticOrder/create", JsonConvert.SerializeObject(order), headers: headers);
            logger.Info("GouZoon物流订单：" + wayBillModel.Number + "，返回：" + result);
            string code = (string)JObject.Parse(result)["code"];
            return code == "0" || code == "200";
        }

        /// <summary>
        /// 物流订单轨迹（EMS 账套）：按跟踪号查询，轨迹加入 lstTrackModel 后返回
        /// </summary>
        public static List<V_SupportTrackModel> QueryLogisticTracking(V_WayBillModel waybill, List<V_SupportTrackModel> lstTrackModel)
        {
            string url = ConfigHelper.GetConfigValue("GouZoonUrl");
            if (string.IsNullOrWhiteSpace(url))
            {
                logger.Info("GouZoon未配置地址，不查询物流轨迹：" + waybill.TrackNo);
                return lstTrackModel;
            }
            var headers = new Dictionary<string, string> { { "token", ConfigHelper.GetConfigValue("GouZoonToken") } };
            string result = CommonFun.HttpPostData(url.TrimEnd('/') + "/logisticOrder/track", JsonConvert.SerializeObject(new { trackNo = waybill.TrackNo }), headers: headers);
            logger.Info("GouZoon物流轨迹：" + waybill.TrackNo + "，返回：" + result);
            JObject json = JObject.Parse(result);
            string code = (string)json["code"];
            if ((code == "0" || code == "200") && json["data"] is JArray data)
            {
                foreach (JToken item in data)
                {
                    lstTrackModel.Add(new V_SupportTrackModel
                    {
                        Marks = waybill.Marks,
                        Number = waybill.Id.ToString(),
                        TrackNo = waybill.TrackNo,
                        CreateDate = (string)item["time"],
                        TrackName = (string)item["content"],
                        TrackEnName = (string)item["content"]
                    });
                }
            }
            return lstTrackModel;
        }

        private static bool PostPackage(string path, ExpressModel expressModel)
        {
            string url = ConfigHelper.GetConfigValue("GouZoonUrl");
            if (string.IsNullOrWhiteSpace(url))
            {
                logger.Info("GouZoon未配置地址，不推送派送包裹：" + expressModel.ExpressNO);
                return false;
            }
            var package = new
            {
                packageNo = expressModel.ExpressNO,
                customerNumber = expressModel.CustomerNumber,
                weight = expressModel.Weight,
                volume = expressModel.Volume,
                qty = expressModel.QTY,
                remarks = expressModel.Remarks,
                products = (expressModel.ProductCollection ?? new List<ExpressPModel>())
                    .Select(p => new { name = p.ProductName, qty = p.QTY, unitPrice = p.UnitPrice }).ToList()
            };
            var headers = new Dictionary<string, string> { { "token", ConfigHelper.GetConfigValue("GouZoonToken") } };
            string result = CommonFun.HttpPostData(url.TrimEnd('/') + path, JsonConvert.SerializeObject(package), headers: headers);
            logger.Info("GouZoon派送包裹" + path + "：" + expressModel.ExpressNO + "，返回：" + result);
            JObject json = JObject.Parse(result);
            string code = (string)json["code"];
            return code == "0" || code == "200";
        }
    }
}
