using System.Collections.Generic;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送支出（视图）
    /// </summary>
    public class V_DeliverySpendingModel : BaseModel
    {
        public long? Id { get; set; }
        public List<DeliverySpendingPhotoModel> SpendingPhotoCollection { get; set; }
    }
}
