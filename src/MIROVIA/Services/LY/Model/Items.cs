/*
 * Describes one item by its text description, a nullable quantity and a nullable dangerous-goods
 * flag, where null is distinct from false.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class Items
    {
        public bool? is_dangerous_good { get; set; }
        public string item_description { get; set; }
        public decimal? quantity { get; set; }
    }
}
