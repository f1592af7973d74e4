using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class EncodeDecode
    {
        public string DecryptMsg { get; set; }
        public string EncryptMsg { get; set; }
        public string m_sAppKey { get; set; }
        public string m_sToken { get; set; }
    }
}
