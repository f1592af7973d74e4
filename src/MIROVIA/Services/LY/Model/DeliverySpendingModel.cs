using System.Collections.Generic;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送支出
    /// </summary>
    public class DeliverySpendingModel
    {
        /// <summary>
        /// Id
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 支出照片
        /// </summary>
        public List<DeliverySpendingPhotoModel> SpendingPhotoCollection { get; set; }
    }
}
