/*
 * Holds a single list of strings named images.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class JygjexpFindPod
    {
        public List<string> images { get; set; }
    }
}
