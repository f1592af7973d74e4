/*
 * Chooses and drives the per-company templates that build WxPush task payloads. Create reads the
 * configured company code from WxPushRpaHelper.IsEnabled and returns a template subclass, or null
 * when the code is blank or unknown. Each static wrapper builds a fresh template, checks
 * IsSupported with a business type name, and only then calls the matching virtual, so null from
 * any step means no message. WxPushRpaTemplateBase supplies null defaults for every builder, an
 * opt-out set of business types and a customer-to-contact database lookup. The remaining classes
 * hold external-track inputs and string constants for task and business types.
 */
using System.Data.SqlClient;
using Dapper;
using Newtonsoft.Json;
using System;
using System.Linq;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.DAL
{
	public class WxPushRpaTemplate
	{
        /// <summary>
        /// 创建推送模板实例
        /// </summary>
        /// <returns>推送模板实例</returns>
        public static WxPushRpaTemplateBase Create()
        {
            // IsEnabled returns a company code string; a blank or whitespace result disables
            // pushing, and every wrapper below then returns null.
            string expressCompany = WxPushRpaHelper.IsEnabled();
            if (string.IsNullOrWhiteSpace(expressCompany))
                return null;
            // ToUpper makes the match case-insensitive, so "qsnew" still selects the QS template;
            // QSNEW and ZQZN share that template, and an unknown code gives null just like a
            // disabled one.
            switch (expressCompany.ToUpper())
            {
                case "YCWL":
                    return new WxPushRpaTemplate_YC();
                case "QSNEW":
                    return new WxPushRpaTemplate_QS();
                case "ZQZN":
                    return new WxPushRpaTemplate_QS();
                default:
                    return null;
            }
        }

        /// <summary>
        /// 装箱单推送创建WxPush信息
        /// </summary>
        /// <param name="expressModel"></param>
        /// <returns></returns>
        public static string PackImportTemplatePush(ExpressModel expressModel)
        {
            // A fresh template is built on every call, and a business type listed in its
            // DisabledBusinessTypes stops the push before any message is formatted.
            WxPushRpaTemplateBase template = Create();
            if (template == null || !template.IsSupported("PackImport"))
            {
                return null;
            }
            return template.PackImportTemplatePush(expressModel);
        }

        /// <summary>
        /// 新订单进仓创建WxPush信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string WaybillImportTemplatePush(V_WayBillModel model)
        {
            // Checks "WaybillImport", but the virtual called is named WaybillImportTemplate,
            // without the Push suffix the others have.
            WxPushRpaTemplateBase template = Create();
            if (template == null || !template.IsSupported("WaybillImport"))
            {
                return null;
            }
            return template.WaybillImportTemplate(model);
        }

        /// <summary>
        /// 揽收订单推送已装柜创建WxPush信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static string FinishContainerTemplatePush(List<V_WayBillModel> model, long customerId)
        {
            WxPushRpaTemplateBase template = Create();
            if (template == null || !template.IsSupported("FinishContainer"))
                return null;
            return template.FinishContainerTemplatePush(model, customerId);
        }

        /// <summary>
        /// (单个)揽收订单推送已装柜创建WxPush信息
        /// </summary>
        /// <param name="waybill"></param>
        /// <returns></returns>
        public static string OrderFinishContainerTemplatePush(V_WayBillModel waybill)
        {
            WxPushRpaTemplateBase template = Create();
            if (template == null || !template.IsSupported("FinishContainerOrder"))
                return null;
            return template.OrderFinishContainerTemplatePush(waybill);
        }

        /// <summary>
        /// 揽收订单跟踪状态推送创建WxPush信息
        /// </summary>
        /// <param name="waybill"></param>
        /// <returns></returns>
        public static string OrderContainerTrackTemplatePush(V_WayBillModel waybill,
            SupportTrackModel supportTrackModel, ref string businessType)
        {
            WxPushRpaTemplateBase template = Create();
            if (template == null || !template.IsSupported("OrderContainerTrack"))
                return null;
            return template.OrderContainerTrackTemplatePush(waybill, supportTrackModel, ref businessType);
        }


        /// <summary>
        /// 柜子跟踪状态推送创建WxPush信息
        /// </summary>
        /// <param name="waybills"></param>
        /// <returns></returns>
        public static string ContainerTrackTemplatePush(List<V_WayBillModel> waybills, SupportTrackModel supportTrackModel, ref string businessType, ref bool isCheckExists)
        {
            WxPushRpaTemplateBase template = Create();
            // Checks the same "OrderContainerTrack" key as the single-order wrapper, so disabling
            // that type stops both container and order track pushes.
            if (template == null || !template.IsSupported("OrderContainerTrack"))
                return null;
            // businessType and isCheckExists come back through ref; the QS template sets
            // isCheckExists before its first guard, so the caller's value is overwritten even when
            // null is returned.
            return template.ContainerTrackTemplatePush(waybills, supportTrackModel, ref businessType, ref isCheckExists);
        }

        /// <summary>
        /// 外部轨迹接口按自动推送开关推送WxPush
        /// </summary>
        public static string ExternalTrackTemplatePush(ExternalTrackPushWaybill waybill, IReadOnlyCollection<ExternalTrackPushEvent> tracks)
        {
            WxPushRpaTemplateBase template = Create();
            if (template == null || !template.IsSupported("ExternalTrack"))
                return null;
            return template.ExternalTrackTemplatePush(waybill, tracks);
        }
    }

    public abstract class WxPushRpaTemplateBase
    {
        /// <summary>
        /// 获取Rpa界面网站地址
        /// </summary>
        /// <returns></returns>
        public abstract string GetUrl();

        /// <summary>
        /// Null means nothing is disabled; subclasses return a set of RpaBusinessTaskType names to
        /// opt out of.
        /// </summary>
        protected virtual HashSet<string> DisabledBusinessTypes
        {
            get { return null; }
        }

        public bool IsSupported(string businessType)
        {
            // Example: the QS template returns a set holding only "PackImport", so
            // IsSupported("PackImport") is false and IsSupported("WaybillImport") is true.
            return DisabledBusinessTypes == null || !DisabledBusinessTypes.Contains(businessType);
        }

        /// <summary>
        /// Opens its own connection for each call, using the connection string from ConfigHelper.
        /// </summary>
        public virtual string GetContact(long? customerId)
        {
            using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string strSql = @"select c.FID AS Id,c.FWXGROUPID as WxGroupId ,wxgroup.FNAME as WxGroupName
                                         from T_BD_CUSTOMER c
                                         left join dbo.T_BD_SUPPORTINFO wxgroup on wxgroup.FID = c.FWXGROUPID
                                         where c.FID = @Id";
                // The left join still returns a row for a customer with no group, where
                // WxGroupName is null; with no matching customer, data is null and so is the
                // result.
                var data = connection.QueryFirstOrDefault<V_CustomerModel>(strSql, new { Id = customerId });
                return data?.WxGroupName;
            }
        }

        /// <summary>
        /// Each default returns null, meaning no message; a subclass overrides only the builders it
        /// supports.
        /// </summary>
        public virtual string PackImportTemplatePush(ExpressModel expressModel) { return null; }
        public virtual string WaybillImportTemplate(V_WayBillModel model) { return null; }
        public virtual string FinishContainerTemplatePush(List<V_WayBillModel> model, long customerId) { return null; }
        public virtual string OrderFinishContainerTemplatePush(V_WayBillModel waybill) { return null; }
        public virtual string ContainerTrackTemplatePush(List<V_WayBillModel> waybills, SupportTrackModel supportTrackModel, ref string businessType, ref bool isCheckExists) { return null; }
        public virtual string OrderContainerTrackTemplatePush(V_WayBillModel waybill, SupportTrackModel supportTrackModel, ref string businessType) { return null; }
        public virtual string ExternalTrackTemplatePush(ExternalTrackPushWaybill waybill, IReadOnlyCollection<ExternalTrackPushEvent> tracks) { return null; }
    }

    /// <summary>
    /// Carries Contact directly, so ExternalTrackTemplatePush uses it as given and makes no
    /// GetContact lookup.
    /// </summary>
    public class ExternalTrackPushWaybill
    {
        public long WaybillId { get; set; }
        public string WaybillNumber { get; set; }
        public string Marks { get; set; }
        public int? Qty { get; set; }
        public long CustomerId { get; set; }
        public string Contact { get; set; }
        public decimal? ExpressQTY { get; set; }
    }

    /// <summary>
    /// The QS template sorts these by CreateDate and prints each as time, name and optional
    /// location.
    /// </summary>
    public class ExternalTrackPushEvent
    {
        public DateTime CreateDate { get; set; }
        public string TrackName { get; set; }
        public string Location { get; set; }
    }

    public class RpaTaskType
    {
        public const string WX_SEND = "WX_SEND";
        public const string TRACK_PULL = "TRACK_PULL";
    }

    /// <summary>
    /// Values match the string literals the static wrappers pass to IsSupported; QS also uses
    /// OrderContainerTrack as a prefix when it builds businessType.
    /// </summary>
    public class RpaBusinessTaskType
    {
        public const string PackImport = "PackImport";
        public const string WaybillImport = "WaybillImport";
        public const string FinishContainer = "FinishContainer";
        public const string FinishContainerOrder = "FinishContainerOrder";
        public const string OrderContainerTrack = "OrderContainerTrack";
        public const string ExternalTrack = "ExternalTrack";
    }
}
