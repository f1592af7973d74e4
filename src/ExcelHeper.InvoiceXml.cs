/*
 * Builds a single SL_IV invoice document as text from a group of waybill rows. The first row
 * supplies the customer header, each row becomes one Detail, and DocAmount is the sum of all
 * totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {
        /// <summary>
        /// 销售发票 XML（GenerateXml_WayBillInvoice 用）：同一唛头的运单一张发票，单号为 年月-流水号，
        /// 每张运单一行明细（运单号、柜号、计费量、单价、运费、税、应收合计）
        /// </summary>
        public static string GetXml_WayBillInvoice(List<dynamic> wayBills, int serialNumber, UserSession userSession)
        {
            // The list needs at least one row, since the header is read from the first row.
            dynamic first = wayBills[0];
            // The object casts let the dynamic values become element content. A null value gives
            // an empty element.
            XElement details = new XElement("Details", wayBills.Select(w => new XElement("Detail",
                new XElement("WayBillNumber", (string)w.Number),
                new XElement("InsideNO", (string)w.InsideNO),
                new XElement("TrackNO", (string)w.TrackNO),
                new XElement("QTY", (object)w.QTY),
                new XElement("ChargeVolume", (object)w.ChargeVolume),
                new XElement("UnitPrice", (object)w.UnitPrice),
                new XElement("Freight", (object)w.Freight),
                new XElement("SST", (object)w.SST),
                new XElement("Tax", (object)w.Tax),
                new XElement("Amount", (object)w.TotalAmount))));
            XDocument document = new XDocument(new XDeclaration("1.0", "UTF-8", null),
                new XElement("SL_IV",
                    new XElement("DocNo", DateTime.Now.ToString("yyMM") + "-" + serialNumber.ToString().PadLeft(3, '0')),
                    new XElement("DocDate", DateTime.Now.ToString("yyyy-MM-dd")),
                    new XElement("Code", (string)first.Marks),
                    new XElement("CompanyName", (string)first.ReceveCompany ?? (string)first.CompanyName),
                    new XElement("Address", (string)first.CustomerAddress),
                    new XElement("Attention", (string)first.CustomerContact),
                    new XElement("Phone", (string)first.CustomerTel),
                    new XElement("DocAmount", wayBills.Sum(w => (decimal?)w.TotalAmount ?? 0m)),
                    details));
            // XDocument.ToString leaves the declaration out, so it is prepended with a line break.
            return document.Declaration + Environment.NewLine + document.ToString();
        }
    }
}
