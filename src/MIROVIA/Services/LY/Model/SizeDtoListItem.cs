/*
 * Holds one size entry: decimal length, width, height and weight plus a whole-number count, any of
 * which may be null.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class SizeDtoListItem
    {
        public decimal? height { get; set; }
        public decimal? length { get; set; }
        public int? number { get; set; }
        public decimal? weight { get; set; }
        public decimal? width { get; set; }
    }
}
