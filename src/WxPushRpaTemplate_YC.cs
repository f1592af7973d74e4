/*
 * Builds the JSON text-message payloads for this template variant: one for a package arriving at
 * the warehouse and one for a container being loaded. Each wraps its message in a TaskPayload
 * whose contact comes from GetContact in the base class.
 */
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WxPushRpaTemplate_YC : WxPushRpaTemplateBase
    {
        /// <summary>
        /// A new set containing only "PackImport" is returned on every read.
        /// </summary>
        protected override HashSet<string> DisabledBusinessTypes => new HashSet<string>() { "PackImport" };
        public override string GetUrl()
        {
            return "https://portal.example";
        }
        public override string PackImportTemplatePush(ExpressModel expressModel)
        {
            // The image link is built from GetUrl() plus the package Id, and each line ends with
            // CRLF.
            var task = $"您的包裹{expressModel.ExpressNO}已入库\r\n唛头：{expressModel.Marks}\r\n件数：{expressModel.QTY}\r\n图片链接：{GetUrl()}/pages/Express/ExpressImages.html?Id={expressModel.Id}\r\n";
            TaskPayload payload = new TaskPayload()
            {
                Contact = GetContact(expressModel.CustomerId),
                Message = task
            };
            return Newtonsoft.Json.JsonConvert.SerializeObject(payload);
        }
        public override string FinishContainerTemplatePush(List<V_WayBillModel> models, long customerId)
        {
            var Number = string.Join(",", models.Select(e => e.Number));
            // For example, "WB0001,WB0002,WB0003" (20 chars) becomes "WB0001,WB0002,W...".
            if (Number.Length > 15)
            {
                Number = Number.Substring(0, 15) + "...";
            }
            // Only the first model supplies InsideNO and LoadingDate, so an empty list throws at
            // models[0].
            var task = "您的柜子" + models[0].InsideNO + "已装柜\r\n" + $"运单：{Number}\r\n日期：{models[0].LoadingDate}\r\n";
            TaskPayload payload = new TaskPayload()
            {
                Contact = GetContact(customerId),
                Message = task
            };
            return Newtonsoft.Json.JsonConvert.SerializeObject(payload);
        }
    }
}
