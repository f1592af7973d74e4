/*
 * Wraps a single list of declared-product entries and nothing else.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class ParcelList
    {
        public List<DeclareProductInfo> declareProductInfo { get; set; }
    }
}
