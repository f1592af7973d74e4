using System.Text.Json.Serialization;



namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Shape of one package record exchanged as JSON. Each JsonPropertyName pins the wire key, so
    /// renaming a property does not change the JSON; changing the attribute string does. Numeric
    /// fields are double, so a JSON null or string in them fails System.Text.Json deserialization
    /// instead of defaulting to zero.
    /// </summary>
    public class PackageDict
    {

        /// <summary>
        /// 包裹号
        /// </summary>
        [JsonPropertyName("code")]
        public string code { get; set; }

        /// <summary>
        /// 实际出库日期
        /// </summary>
        [JsonPropertyName("shipping_date")]
        public string shipping_date { get; set; }

        /// <summary>
        /// 运输方式
        /// </summary>
        [JsonPropertyName("title")]
        public string title { get; set; }

        /// <summary>
        /// 客户编号
        /// </summary>
        [JsonPropertyName("customer")]
        public string customer { get; set; }
        /// <summary>
        /// 包裹号
        /// </summary>
        [JsonPropertyName("tracking_number")]
        public string tracking_number { get; set; }

        /// <summary>
        /// Kept as a string, so both numeric and text container ids round-trip unchanged.
        /// </summary>
        [JsonPropertyName("container_id")]
        public string container_id { get; set; }

        /// <summary>
        /// 体积
        /// </summary>
        [JsonPropertyName("size")]
        public double size { get; set; }

        /// <summary>
        /// 始发仓库
        /// </summary>
        [JsonPropertyName("from_warehouse")]
        public string from_warehouse { get; set; }
        /// <summary>
        /// 目标仓库
        /// </summary>
        [JsonPropertyName("to_warehouse")]
        public string to_warehouse { get; set; }

        /// <summary>
        /// 包裹商品列表
        /// </summary>
        [JsonPropertyName("package_item")]
        public PackageItem[] package_item { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        [JsonPropertyName("size_uom")]
        public string size_uom { get; set; }

        /// <summary>
        /// 体积
        /// </summary>
        [JsonPropertyName("volume")]
        public double volume { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        [JsonPropertyName("weight")]
        public double weight { get; set; }

        /// <summary>
        /// Carried as one opaque string; the code does not split it into separate dimensions.
        /// </summary>
        [JsonPropertyName("package_dimension")]
        public string package_dimension { get; set; }

        /// <summary>
        /// Held as a plain string, not a nested object, so a JSON object or array here will not
        /// bind.
        /// </summary>
        [JsonPropertyName("pricing_list")]
        public string pricing_list { get; set; }

        /// <summary>
        /// 报关金额
        /// </summary>
        [JsonPropertyName("price")]
        public double price { get; set; }
    }

    /// <summary>
    /// 包裹商品列表
    /// </summary>
    public class PackageItem
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        [JsonPropertyName("item_code")]
        public string item_code { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        [JsonPropertyName("item")]
        public string item { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        [JsonPropertyName("qty")]
        public int qty { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        [JsonPropertyName("uom")]
        public string uom { get; set; }

        /// <summary>
        /// 报关金额
        /// </summary>
        [JsonPropertyName("price")]
        public double price { get; set; }

        /// <summary>
        /// 图片列表
        /// </summary>
        [JsonPropertyName("attach_image")]
        public string attach_image { get; set; }

    }


}
