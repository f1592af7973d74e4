/*
 * Create-order response holding string e, string s and r, a list of strings.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class myGDEXCreateOrderResponseModel
    {
        public string e { get; set; }
        public List<string> r { get; set; }
        public string s { get; set; }
    }
}
