using System.Collections.Generic;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送支出（视图）
    /// </summary>
    public class V_DeliverySpendingModel : BaseModel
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
