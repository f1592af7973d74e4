/*
 * Carries one customer ID plus a single string of IDs.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class BatchShoppingCartModel
    {
        public long? CustomerId { get; set; }
        public string Ids { get; set; }
    }
}
