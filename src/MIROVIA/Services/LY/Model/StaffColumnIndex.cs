using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class StaffColumnIndex
    {

        public int? ColumnIndex { get; set; }
    }
}
