/*
 * Holds where a shelf sits as three strings: area, location and shelf.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 货架视图
    /// </summary>
    public class V_ShelfModel
    {
        public string Area { get; set; }
        public string Location { get; set; }
        public string Shelf { get; set; }
    }
}
