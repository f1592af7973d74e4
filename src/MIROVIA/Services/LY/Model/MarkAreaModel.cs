using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class MarkAreaModel
    {

        public string Area { get; set; }
        public long? Id { get; set; }
        public string Keywords { get; set; }
        public string Mark { get; set; }
        public string Marks { get; set; }
    }
}
