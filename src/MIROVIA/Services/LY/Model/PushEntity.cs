/*
 * Holds declared currency and value, descriptions, goods and parcel-size lists, pieces and service
 * type.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class PushEntity
    {
        public string DeclaredCur { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value reads 0, not null; Pieces behaves the same.
        /// </summary>
        public decimal DeclaredValue { get; set; }
        public string Description { get; set; }
        public string DescriptionCN { get; set; }
        public List<GoodsDescription> GoodsDescription { get; set; }
        public List<ParcelSizes> ParcelSizes { get; set; }
        public int Pieces { get; set; }
        public string ServiceType { get; set; }
    }
}
