/*
 * Groups a channelCode, a ConsigneeDto, customer count and weight, a desCountryCode, and goods and
 * size item lists. The property names are camelCase exactly as written, unlike the other models
 * here.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class ComoneModel
    {
        public string channelCode { get; set; }
        public ConsigneeDto consigneeDto { get; set; }
        public decimal? customerCount { get; set; }
        public string customerNumber { get; set; }
        public decimal? customerWeight { get; set; }
        public string desCountryCode { get; set; }
        public List<GoodsDtoListItem> goodsDtoList { get; set; }
        public List<SizeDtoListItem> sizeDtoList { get; set; }
        public string userid { get; set; }
    }
}
