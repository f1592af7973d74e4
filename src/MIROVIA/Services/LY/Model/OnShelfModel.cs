using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 上架
    /// </summary>
    public class OnShelfModel
    {
        /// <summary>
        /// 上架的快递
        /// </summary>
        public List<ExpressModel> ExpressCollection { get; set; }
        /// <summary>
        /// JOBNO
        /// </summary>
        public string JOBNO { get; set; }
        /// <summary>
        /// lstDONO
        /// </summary>
        public List<string> lstDONO { get; set; }
        /// <summary>
        /// ShelfNO
        /// </summary>
        public string ShelfNO { get; set; }
    }
}
