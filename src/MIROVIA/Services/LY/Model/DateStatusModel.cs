using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class DateStatusModel
    {
        public long? CreaterId { get; set; }
        public long? CustomerId { get; set; }
        public string DateType { get; set; }
        public long? Id { get; set; }
        public long? ServiceId { get; set; }
    }
}
