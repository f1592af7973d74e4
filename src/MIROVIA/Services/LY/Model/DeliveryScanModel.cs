/*
 * Carries one delivery scan row: its number and marks, the expected Qty beside ScanQty and
 * PickUpScanQty, and the id of its waybill.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送扫描
    /// </summary>
    public class DeliveryScanModel
    {
        public long? Id { get; set; }
        public string Marks { get; set; }
        public string Number { get; set; }
        public decimal? Qty { get; set; }
        public decimal? ScanQty { get; set; }
        public long? WaybillId { get; set; }
        public decimal? PickUpScanQty { get; set; }
    }
}
