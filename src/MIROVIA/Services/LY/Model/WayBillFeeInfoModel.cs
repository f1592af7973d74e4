/*
 * Declares an empty model with no members, so it carries no data of its own.
 */
namespace MIROVIA.Services.LY.Model
{
    public class WayBillFeeInfoModel
    {
    }
}
