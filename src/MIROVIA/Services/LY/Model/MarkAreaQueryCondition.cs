using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class MarkAreaQueryCondition
    {

        public string Area { get; set; }
        public string Ids { get; set; }
    }
}
