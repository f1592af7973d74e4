using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class OfflinePushMessageModel
    {
        public string Content { get; set; }
        public string OpenId { get; set; }
        public string Token { get; set; }
    }
}
