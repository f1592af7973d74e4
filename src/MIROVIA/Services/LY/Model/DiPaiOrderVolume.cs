/*
 * One volume line of an order: length, width, height, quantity, volume and weight, tied to a
 * waybill through its id.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class DiPaiOrderVolume
    {
        public decimal? Height { get; set; }
        public decimal? Length { get; set; }
        public decimal? QTY { get; set; }
        public decimal? Volume { get; set; }
        public long? WaybillId { get; set; }
        public decimal? Weight { get; set; }
        public decimal? Width { get; set; }
    }
}
