using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class ImportMarinePriceListModel
    {

        public string FilePath { get; set; }
        public long? SchemeId { get; set; }
    }
}
