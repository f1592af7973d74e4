/*
 * Formats push messages for the QSNEW and ZQZN company codes and returns each one as serialized
 * TaskPayload JSON, with null meaning nothing to send. Waybill-import, finished-container and
 * container-track messages find their contact through GetContact with a customer id, while the
 * external-track message takes it from the waybill. ContainerTrackTemplatePush chooses its text
 * from the Number of a track support-info record, sets businessType and isCheckExists for the
 * caller, and hands two codes to FinishContainerTemplatePush. PackImport is disabled, and the
 * order-level finish and track builders keep the base null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
	/// <summary>
	/// 信息模板 
	/// </summary>
    public class WxPushRpaTemplate_QS : WxPushRpaTemplateBase
    {
        protected override HashSet<string> DisabledBusinessTypes
        {
            // Builds a new set on each read; because PackImport is in it, the PackImport wrapper
            // returns null before any builder runs.
            get { return new HashSet<string> { RpaBusinessTaskType.PackImport }; }
        }

        /// <summary>
        /// A fixed address string, not read from configuration.
        /// </summary>
        public override string GetUrl()
        {
            return "https://portal.harborline.example/";
        }

        /// <summary>
        /// 新订单进仓推送模版
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override string WaybillImportTemplate(V_WayBillModel model)
        {
            // Fills number, marks, quantity and volume from the waybill; the size line is left
            // blank.
            string msg = string.Format(@"货物进仓通知✨
单号：{0}
唛头：{1}
件数: {2}件
尺寸：
体积: {3}
请尽快核实数据并给到货物清单，才能排计划装柜
", model.Number, model.Marks, model.QTY, model.Volume);
            // The customer id goes through StringHelper.ToLong before the contact lookup, and
            // fields left unset serialize with their defaults.
            TaskPayload payload = new TaskPayload() { Contact = GetContact(StringHelper.ToLong(model.CustomerId)), Message = msg };
            return JsonConvert.SerializeObject(payload);
        }

        public override string FinishContainerTemplatePush(List<V_WayBillModel> models, long customerId)
        {
            if (models == null || models.Count == 0) return null;
            // Both schedule dates on the first waybill are required; if either is blank, nothing
            // is pushed.
            if (string.IsNullOrWhiteSpace(models[0].TrackStartDate) || string.IsNullOrWhiteSpace(models[0].TrackEstimatedArrivalDate))
                return null;
            // One line per waybill, such as Marks "A1" with QTY 3 and "B2" with 5 giving "A1
            // 3件\nB2 5件"; container number, dates and CMHC come from models[0] only.
            var marksStr = string.Join("\n", models.Select(e => $"{e.Marks} {e.QTY}件"));
            string msg = "🚢 运单状态更新通知\r\n" + marksStr + "\r\n内部柜号："
                + models[0].InsideNO + "\r\n当前进度：已装柜\r\n预计开船时间："
                + models[0].TrackStartDate + "\r\n预计到港时间：" + models[0].TrackEstimatedArrivalDate + "\r\n船名航次：" + models[0].CMHC + @"

海联公司-货物进度查询网站：https://track.harborline.example
★输入您的唛头号码/shipping mark/单号就可以查询货物，随时查看动态
▲请问需我司代买货运保险吗？我司合作代买的保险公司为人民保险PICC，保险费是按客户的申报货值购买，按货值的0.3%费率，最低消费100元人民币/票。
如果没有购买货运保险，发生货损/货丢/查扣，我司只能按照责任赔偿损失货物体积的1至3倍运输费，具体看责任而定，已付运费不退，易碎品不包赔偿。
";
            var payload = new TaskPayload
            {
                Contact = GetContact(customerId),
                Message = msg,
            };

            return JsonConvert.SerializeObject(payload);
        }

        public override string ContainerTrackTemplatePush(List<V_WayBillModel> waybills, SupportTrackModel supportTrackModel, ref string businessType, ref bool isCheckExists)
        {
            // Set to true before any guard, so every path reports true except GXKCDGRQ, which
            // clears it.
            isCheckExists = true;
            if (waybills == null || waybills.Count == 0 || supportTrackModel == null)
            {
                return null;
            }

            // Without a TrackId there is no support-info record to pick a template from.
            if (!supportTrackModel.TrackId.HasValue)
            {
                return null;
            }

            // When CreateDate parses, it is cut down to the yyyy-MM-dd form; when it does not, the
            // raw string is printed as is.
            var webDate = supportTrackModel.CreateDate;
            if (DateTime.TryParse(supportTrackModel.CreateDate, out DateTime createDate))
            {
                webDate = createDate.ToString("yyyy-MM-dd");
            }

            // The cached support-info record gives Number, which picks the template, and Name,
            // which some templates print as the current progress.
            var trackModel = CommonCache.GetSupportInfoById(StringHelper.ToLong(supportTrackModel.TrackId));
            string msg = "";
            // Set before the switch, for example "OrderContainerTrack_YKC"; it stays set even when
            // the default case returns null.
            businessType = $"{RpaBusinessTaskType.OrderContainerTrack}_{trackModel.Number}";
            var marksStr = string.Join("\n", waybills.Select(e => $"{e.Marks} {e.QTY}件"));
            // Adds a trailing comma so the remark sits directly before the closing text; it is
            // empty when Remarks is blank.
            var remarks = string.IsNullOrWhiteSpace(supportTrackModel.Remarks) ? "" : $"{supportTrackModel.Remarks},";
            switch (trackModel.Number)
            {
                case "YKC":
                    // Prints webDate under the sailing-date label, together with the first
                    // waybill's port and the track Name.
                    msg = "🚢 运单状态更新通知\r\n" + marksStr + "\r\n内部柜号："
                        + waybills[0].InsideNO + "\r\n\r\n开船日期：" + webDate + "\r\n目的地：" + waybills[0].PortName + "\r\n当前进度："
                        + trackModel.Name + "\r\n";
                    break;
                case "YDG":
                    // Same layout, but webDate goes under the arrival-date label and the progress
                    // text is fixed.
                    msg = "🚢 运单状态更新通知\r\n" + marksStr + "\r\n内部柜号："
                        + waybills[0].InsideNO + "\r\n\r\n到港日期：" + webDate + "\r\n目的地：" + waybills[0].PortName + "\r\n当前进度："
                        + "已到港靠港中" + "\r\n";
                    break;
                case "QGZ":
                    // QGZ and QG build the same text, with no date line.
                    msg = "🚢 运单状态更新通知\r\n" + marksStr + "\r\n内部柜号："
                        + waybills[0].InsideNO + "\r\n\r\n目的地：" + waybills[0].PortName + "\r\n当前进度："
                        + trackModel.Name + "\r\n";
                    break;
                case "QG":
                    msg = "🚢 运单状态更新通知\r\n" + marksStr + "\r\n内部柜号："
                        + waybills[0].InsideNO + "\r\n\r\n目的地：" + waybills[0].PortName + "\r\n当前进度："
                        + trackModel.Name + "\r\n";
                    break;
                case "YCG":
                    // Fixed progress and warehouse text replaces trackModel.Name.
                    msg = "🚢 运单状态更新通知\r\n" + marksStr + "\r\n内部柜号："
                        + waybills[0].InsideNO + "\r\n当前进度："
                        + "已到海外仓拆柜完成，预计3-4个工作日左右完成派送。" + "\r\n你好，此票已到国外仓，注意免仓租时间！\r\n";
                    break;
                case "HGCY":
                    // HGCY and HGCYFX differ only in the customs phrase; both insert remarks.
                    msg = "🚢 运单状态更新通知\r\n" + marksStr + "\r\n内部柜号："
                        + waybills[0].InsideNO + "\r\n\r\n中国海关查验," + remarks + "请知悉" + "\r\n";
                    break;
                case "HGCYFX":
                    msg = "🚢 运单状态更新通知\r\n" + marksStr + "\r\n内部柜号："
                        + waybills[0].InsideNO + "\r\n\r\n中国海关查验已放行," + remarks + "请知悉" + "\r\n";
                    break;
                case "GXKCDGRQ":
                    // This is the only case that turns isCheckExists off; it prints the first
                    // waybill's CMHC and its stored start and arrival dates.
                    isCheckExists = false;
                    msg = "🚢 运单状态更新通知\r\n订单编号：" + marksStr + "\r\n内部柜号："
                    + waybills[0].InsideNO + "\r\n船名航次：" + waybills[0].CMHC + "\r\n原定开船：" + waybills[0].TrackStartDate + "->原定到港：" + waybills[0].TrackEstimatedArrivalDate + "\r\n\r\n⚠️ 开船及抵港时间变更\r\n"
                    + remarks + "\r\n如有进一步变动，我们会及时通知。感谢您的理解与配合\r\n";
                    break;
                case "YJKCRQ":
                case "YJDGRQ":
                    // These two codes reuse the finished-container message and report
                    // FinishContainer as businessType; FinishContainerTemplatePush still returns
                    // null when either schedule date is blank.
                    businessType = RpaBusinessTaskType.FinishContainer;
                    return FinishContainerTemplatePush(waybills, StringHelper.ToLong(waybills[0].CustomerId));
                default:
                    return null;
            }

            // The contact comes from the first waybill's customer, matching the container fields
            // taken from waybills[0].
            TaskPayload payload = new TaskPayload()
            {
                Contact = GetContact(StringHelper.ToLong(waybills[0].CustomerId)),
                Message = msg,
            };
            return JsonConvert.SerializeObject(payload);
        }

        public override string ExternalTrackTemplatePush(ExternalTrackPushWaybill waybill, IReadOnlyCollection<ExternalTrackPushEvent> tracks)
        {
            // A contact must already be on the waybill; no database lookup happens here.
            if (waybill == null || string.IsNullOrWhiteSpace(waybill.Contact) || tracks == null)
                return null;

            // Skips null and nameless events, sorts them by CreateDate and formats each one, for
            // example a 14:05 event named " Departed " at " Yard " prints its date, then "14:05
            // Departed（Yard）".
            var trackStr = string.Join("\n", tracks
                .Where(track => track != null && !string.IsNullOrWhiteSpace(track.TrackName))
                .OrderBy(track => track.CreateDate)
                .Select(track => {
                    var location = string.IsNullOrWhiteSpace(track.Location) ? "" : "（" + track.Location.Trim() + "）";
                    return string.Format("{0:yyyy-MM-dd HH:mm} {1}{2}", track.CreateDate, track.TrackName.Trim(), location);
                }));
            // Empty when every event was filtered out, in which case nothing is pushed.
            if (string.IsNullOrWhiteSpace(trackStr))
                return null;

            // Null Marks prints as empty and a null ExpressQTY prints as 0.
            var msg = string.Format(@"运单状态更新通知✨
{0} {1} 件

{2}
", waybill.Marks?.Trim(), waybill.ExpressQTY.GetValueOrDefault(), trackStr);

            var payload = new TaskPayload
            {
                Contact = waybill.Contact,
                Message = msg,
            };
            return JsonConvert.SerializeObject(payload);
        }

    }
}
