namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 导出/导入根目录（配置 ExportFilePath / ImportFilePath）下的子目录与模板文件的相对路径
    /// </summary>
    public static class ExportFilePath
    {
        /// <summary>
        /// ALNOZOWaybillTemplate 模板
        /// </summary>
        public const string ALNOZOWaybillTemplate = "Template\\ALNOZOWaybillTemplate.xlsx";

        /// <summary>
        /// ALNOZOWaybillZALROVEXTemplate 模板
        /// </summary>
        public const string ALNOZOWaybillZALROVEXTemplate = "Template\\ALNOZOWaybillZALROVEXTemplate.xlsx";

        /// <summary>
        /// AccountStatementTemplate 模板
        /// </summary>
        public const string AccountStatementTemplate = "Template\\AccountStatementTemplate.xlsx";

        /// <summary>
        /// AccountStatementTemplateOther 模板
        /// </summary>
        public const string AccountStatementTemplateOther = "Template\\AccountStatementTemplateOther.xlsx";

        /// <summary>
        /// AccountStatementTemplate_DL 模板
        /// </summary>
        public const string AccountStatementTemplate_DL = "Template\\AccountStatementTemplate_DL.xlsx";

        /// <summary>
        /// AccountStatementTemplate_XL_ML 模板
        /// </summary>
        public const string AccountStatementTemplate_XL_ML = "Template\\AccountStatementTemplate_XL_ML.xlsx";

        /// <summary>
        /// AccountStatementTemplate_XL_YN 模板
        /// </summary>
        public const string AccountStatementTemplate_XL_YN = "Template\\AccountStatementTemplate_XL_YN.xlsx";

        /// <summary>
        /// AccountStatementTemplate_YS 模板
        /// </summary>
        public const string AccountStatementTemplate_YS = "Template\\AccountStatementTemplate_YS.xlsx";

        /// <summary>
        /// AccountStatementTemplate_bt 模板
        /// </summary>
        public const string AccountStatementTemplate_bt = "Template\\AccountStatementTemplate_bt.xlsx";

        /// <summary>
        /// AccountStatementTemplate_fs 模板
        /// </summary>
        public const string AccountStatementTemplate_fs = "Template\\AccountStatementTemplate_fs.xlsx";

        /// <summary>
        /// AccountStatementTemplate_fsky 模板
        /// </summary>
        public const string AccountStatementTemplate_fsky = "Template\\AccountStatementTemplate_fsky.xlsx";

        /// <summary>
        /// AccountStatementTemplate_yc 模板
        /// </summary>
        public const string AccountStatementTemplate_yc = "Template\\AccountStatementTemplate_yc.xlsx";

        /// <summary>
        /// AccountStatementTemplate_zg 模板
        /// </summary>
        public const string AccountStatementTemplate_zg = "Template\\AccountStatementTemplate_zg.xlsx";

        /// <summary>
        /// BillOfLadingTemplate_JiaJia 模板
        /// </summary>
        public const string BillOfLadingTemplate_JiaJia = "Template\\BillOfLadingTemplate_JiaJia.xlsx";

        /// <summary>
        /// CabinetListTemplate 模板
        /// </summary>
        public const string CabinetListTemplate = "Template\\CabinetListTemplate.xlsx";

        /// <summary>
        /// CabinetListTemplate_ 模板
        /// </summary>
        public const string CabinetListTemplate_ = "Template\\CabinetListTemplate_.xlsx";

        /// <summary>
        /// CabinetListTemplate_FLB 模板
        /// </summary>
        public const string CabinetListTemplate_FLB = "Template\\CabinetListTemplate_FLB.xlsx";

        /// <summary>
        /// CountingCabinetListTemplate 模板
        /// </summary>
        public const string CountingCabinetListTemplate = "Template\\CountingCabinetListTemplate.xlsx";

        /// <summary>
        /// CustomerVolumeStatisticsTemplate 模板
        /// </summary>
        public const string CustomerVolumeStatisticsTemplate = "Template\\CustomerVolumeStatisticsTemplate.xlsx";

        /// <summary>
        /// CustomsDeclarationListTemplate 模板
        /// </summary>
        public const string CustomsDeclarationListTemplate = "Template\\CustomsDeclarationListTemplate.xlsx";

        /// <summary>
        /// CustomsDeclarationListTemplate_DM 模板
        /// </summary>
        public const string CustomsDeclarationListTemplate_DM = "Template\\CustomsDeclarationListTemplate_DM.xlsx";

        /// <summary>
        /// DYCabinetListTemplate 模板
        /// </summary>
        public const string DYCabinetListTemplate = "Template\\DYCabinetListTemplate.xlsx";

        /// <summary>
        /// DeliveryContainerSendListSummaryTemplate 模板
        /// </summary>
        public const string DeliveryContainerSendListSummaryTemplate = "Template\\DeliveryContainerSendListSummaryTemplate.xlsx";

        /// <summary>
        /// DeliveryNoteTemplate 模板
        /// </summary>
        public const string DeliveryNoteTemplate = "Template\\DeliveryNoteTemplate.xlsx";

        /// <summary>
        /// DeliverySendListSummaryTemplate 模板
        /// </summary>
        public const string DeliverySendListSummaryTemplate = "Template\\DeliverySendListSummaryTemplate.xlsx";

        /// <summary>
        /// ExportCustomer 模板
        /// </summary>
        public const string ExportCustomer = "Template\\ExportCustomer.xlsx";

        /// <summary>
        /// ExportDriverDeliveryOrderTemplate 模板
        /// </summary>
        public const string ExportDriverDeliveryOrderTemplate = "Template\\ExportDriverDeliveryOrderTemplate.xlsx";

        /// <summary>
        /// ExportIncomingTemplate 模板
        /// </summary>
        public const string ExportIncomingTemplate = "Template\\ExportIncomingTemplate.xlsx";

        /// <summary>
        /// ExportPackingIncomingTemplate 模板
        /// </summary>
        public const string ExportPackingIncomingTemplate = "Template\\ExportPackingIncomingTemplate.xlsx";

        /// <summary>
        /// 导出文件目录
        /// </summary>
        public const string ExportPath = "Export";

        /// <summary>
        /// 收据模板目录
        /// </summary>
        public const string ExportReceiptForm = "Template\\ExportReceiptForm";

        /// <summary>
        /// ExportWaybillByCreateDate 模板
        /// </summary>
        public const string ExportWaybillByCreateDate = "Template\\ExportWaybillByCreateDate.xlsx";

        /// <summary>
        /// HandoverListTemplate 模板
        /// </summary>
        public const string HandoverListTemplate = "Template\\HandoverListTemplate.xlsx";

        /// <summary>
        /// JCCustomsDeclarationListTemplate 模板
        /// </summary>
        public const string JCCustomsDeclarationListTemplate = "Template\\JCCustomsDeclarationListTemplate.xlsx";

        /// <summary>
        /// JCInvoiceListTemplate 模板
        /// </summary>
        public const string JCInvoiceListTemplate = "Template\\JCInvoiceListTemplate.xlsx";

        /// <summary>
        /// JCPackingListTemplate 模板
        /// </summary>
        public const string JCPackingListTemplate = "Template\\JCPackingListTemplate.xlsx";

        /// <summary>
        /// JinbianHandoverListTemplate 模板
        /// </summary>
        public const string JinbianHandoverListTemplate = "Template\\JinbianHandoverListTemplate.xlsx";

        /// <summary>
        /// PackingListTemplate 模板
        /// </summary>
        public const string PackingListTemplate = "Template\\PackingListTemplate.xlsx";

        /// <summary>
        /// 图片/Logo上传目录
        /// </summary>
        public const string PeersPath = "Peers";

        /// <summary>
        /// PickingLabelTemplate 模板
        /// </summary>
        public const string PickingLabelTemplate = "Template\\PickingLabelTemplate.xlsx";

        /// <summary>
        /// PrintCollectionRequestTemplate 模板
        /// </summary>
        public const string PrintCollectionRequestTemplate = "Template\\PrintCollectionRequestTemplate.xlsx";

        /// <summary>
        /// PrintMarksLabel_h5Template 模板
        /// </summary>
        public const string PrintMarksLabel_h5Template = "Template\\PrintMarksLabel_h5Template.xlsx";

        /// <summary>
        /// PrintPackingListTemplate 模板
        /// </summary>
        public const string PrintPackingListTemplate = "Template\\PrintPackingListTemplate.xlsx";

        /// <summary>
        /// PrintPaymentRequestTemplate 模板
        /// </summary>
        public const string PrintPaymentRequestTemplate = "Template\\PrintPaymentRequestTemplate.xlsx";

        /// <summary>
        /// PrintReceiptOrderWQTemplate 模板
        /// </summary>
        public const string PrintReceiptOrderWQTemplate = "Template\\PrintReceiptOrderWQTemplate.xlsx";

        /// <summary>
        /// PrintWayBillFaceSheetTemplate 模板
        /// </summary>
        public const string PrintWayBillFaceSheetTemplate = "Template\\PrintWayBillFaceSheetTemplate.xlsx";

        /// <summary>
        /// QSWaybillVolumeListTemplate 模板
        /// </summary>
        public const string QSWaybillVolumeListTemplate = "Template\\QSWaybillVolumeListTemplate.xlsx";

        /// <summary>
        /// QuasadexPackingListTemplate 模板
        /// </summary>
        public const string QuasadexPackingListTemplate = "Template\\QuasadexPackingListTemplate.xlsx";

        /// <summary>
        /// QuasadexPackingListTemplateNew 模板
        /// </summary>
        public const string QuasadexPackingListTemplateNew = "Template\\QuasadexPackingListTemplateNew.xlsx";

        /// <summary>
        /// RoadMapENT 模板
        /// </summary>
        public const string RoadMapENT = "Template\\RoadMapENT.xlsx";

        /// <summary>
        /// SendListSummaryTemplate 模板
        /// </summary>
        public const string SendListSummaryTemplate = "Template\\SendListSummaryTemplate.xlsx";

        /// <summary>
        /// SendListTemplate 模板
        /// </summary>
        public const string SendListTemplate = "Template\\SendListTemplate.xlsx";

        /// <summary>
        /// SendListTemplate_FLB 模板
        /// </summary>
        public const string SendListTemplate_FLB = "Template\\SendListTemplate_FLB.xlsx";

        /// <summary>
        /// SendListTemplate_GALDEVEL_ML 模板
        /// </summary>
        public const string SendListTemplate_GALDEVEL_ML = "Template\\SendListTemplate_GALDEVEL_ML.xlsx";

        /// <summary>
        /// SendListTemplate_GALDEVEL_TH 模板
        /// </summary>
        public const string SendListTemplate_GALDEVEL_TH = "Template\\SendListTemplate_GALDEVEL_TH.xlsx";

        /// <summary>
        /// SendListTemplate_Midedor 模板
        /// </summary>
        public const string SendListTemplate_Midedor = "Template\\SendListTemplate_Midedor.xlsx";

        /// <summary>
        /// SendListTemplate_SG 模板
        /// </summary>
        public const string SendListTemplate_SG = "Template\\SendListTemplate_SG.xlsx";

        /// <summary>
        /// SendListTemplate_SYD_ML 模板
        /// </summary>
        public const string SendListTemplate_SYD_ML = "Template\\SendListTemplate_SYD_ML.xlsx";

        /// <summary>
        /// SendListTemplate_SYD_TH 模板
        /// </summary>
        public const string SendListTemplate_SYD_TH = "Template\\SendListTemplate_SYD_TH.xlsx";

        /// <summary>
        /// SendListTemplate_YZ_TH 模板
        /// </summary>
        public const string SendListTemplate_YZ_TH = "Template\\SendListTemplate_YZ_TH.xlsx";

        /// <summary>
        /// 面单文件目录
        /// </summary>
        public const string ShippingLabelPath = "ShippingLabel";

        /// <summary>
        /// StatementTemplate 模板
        /// </summary>
        public const string StatementTemplate = "Template\\StatementTemplate.xlsx";

        /// <summary>
        /// UnloadingListTemplate 模板
        /// </summary>
        public const string UnloadingListTemplate = "Template\\UnloadingListTemplate.xlsx";

        /// <summary>
        /// WDCountingCabinetListTemplate 模板
        /// </summary>
        public const string WDCountingCabinetListTemplate = "Template\\WDCountingCabinetListTemplate.xlsx";

        /// <summary>
        /// WaitShipTemplate 模板
        /// </summary>
        public const string WaitShipTemplate = "Template\\WaitShipTemplate.xlsx";

        /// <summary>
        /// WaitShipTemplate_DZ 模板
        /// </summary>
        public const string WaitShipTemplate_DZ = "Template\\WaitShipTemplate_DZ.xlsx";

        /// <summary>
        /// WayBillPackageLabel 模板
        /// </summary>
        public const string WayBillPackageLabel = "Template\\WayBillPackageLabel.xlsx";

        /// <summary>
        /// WayHYBillPackageLabel 模板
        /// </summary>
        public const string WayHYBillPackageLabel = "Template\\WayHYBillPackageLabel.xlsx";

        /// <summary>
        /// WaybillDetailsTemplate 模板
        /// </summary>
        public const string WaybillDetailsTemplate = "Template\\WaybillDetailsTemplate.xlsx";
    }
}
