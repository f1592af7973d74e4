using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class JygjexpFindPod
    {
        public string images { get; set; }
    }
}
