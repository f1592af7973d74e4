/*
 * Request body that carries the user and coupon identifiers, both marked as required.
 */
using Microsoft.Build.Framework;

namespace CouponApi.Controllers
{
    public class AcquireRequest
    {
        [Required]
        public int userId { get; set; }

        [Required]
        public int couponId { get; set; }
    }
}
