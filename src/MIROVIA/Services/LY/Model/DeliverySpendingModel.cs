using System.Collections.Generic;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送支出
    /// </summary>
    public class DeliverySpendingModel
    {
        public long? Id { get; set; }
        public List<DeliverySpendingPhotoModel> SpendingPhotoCollection { get; set; }
    }
}
