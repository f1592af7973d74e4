/*
 * Carries a problem waybill's Id, number and its list of photos.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 问题件
    /// </summary>
    public class ProblemWaybillModel : BaseModel
    {
        public long? Id { get; set; }
        public string Number { get; set; }
        /// <summary>
        /// Null until assigned, because nothing here creates the list.
        /// </summary>
        public List<ProblemWaybillPhotoModel> problemWaybillPhotos { get; set; }
    }
}
