/*
 * Carries the parameters of one data request as a plain mutable bag of properties, with no logic
 * of its own. Paging, sorting and column selection start from page 1, 30 rows, FID descending and
 * all columns, the same as the default arguments of CurrencyDALHelper.GetPageList. Every
 * auto-property without an initializer starts as null, false or 0. Several pairs reverse the usual
 * casing, with a lower-case public property over an upper-case private field, so code inside the
 * class can set either name.
 */
using System.Data.SqlClient;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL.ToolClass
{
    public class Conditions
    {

        public string IsHaveGuid
        {
            get { return isHaveGuid; }
            set { this.isHaveGuid = value; }
        }
        private string isHaveGuid = "Y";//这个是新加字段是否有guid 用于兼容性，问默认值统一为Y了

        /// <summary>
        /// 第几行开始（从零开始）  与Excel 直接对应
        /// </summary>
        public int rowIndex
        {
            get { return RowIndex; }
            set { this.RowIndex = value; }
        }
        /// <summary>
        /// Zero means the first row, which is also where reading starts when nothing is set.
        /// </summary>
        private int RowIndex = 0;


        /// <summary>
        /// 第几列开始（从零开始）
        /// </summary>
        public int columIndex
        {
            get { return ColumIndex; }
            set { this.ColumIndex = value; }
        }
        private int ColumIndex = 0;

        /// <summary>
        /// 设置固定值
        /// </summary>
        public string setFixedValue
        {
            get { return SetFixedValue; }
            set { this.SetFixedValue = value; }
        }
        /// <summary>
        /// Starts as an empty string, not null, so reads return "" until a value is set.
        /// </summary>
        private string SetFixedValue = "";


        public string ids { get; set; }//批量删除时的ids


        public string bm表名 { get; set; }//这个要查询的表名


        // where语句
        public string withTable { get; set; }
        public string ydrdzd要导入的字段 { get; set; }
        public string sbcs识别参数 { get; set; }
        public string ycxbm要查询的表名 { get; set; }
        public string[] drbt导入表头 { get; set; }
        public string ExportSelectField { get; set; }
        public UserSession userSession { get; set; }


        /// <summary>
        ///  是否执行客户端
        /// </summary>
        public bool IsClient { get; set; }

        /// <summary>
        ///  是否执行服务端
        /// </summary>
        public bool IsServer { get; set; }

        /// <summary>
        ///  前台提交值
        /// </summary>
        public object qttjz前台提交值 { get; set; }

        /// <summary>
        /// 返回的条件 SaveEntity 区分删除还是更新还是新增
        /// </summary>
        public string fhdtj返回的条件 { get; set; }


        public string[] yxczdzd允许操作的字段 { get; set; }
        public string[] cczd查重字段 { get; set; }//这个是要查重的
        /// <summary>
        /// Position i here belongs to position i of cczd查重字段, so the two arrays need the same
        /// length and order.
        /// </summary>
        public string[] cfbc重复报错字段 { get; set; }//这个数组根据cczd(查重字段的 数组位置进行) 对应合并成的是重复的报错字段


        public string copyField
        {
            get { return CopyField; }
            set { this.CopyField = value; }
        }
        private string CopyField = "";


        public string ycxbl要查询的表列 { get; set; }
        public string xxzd消息字段 { get; set; }
        public string[] drblzd导入表列字段 { get; set; }

        //以下两个可实现动态叠加条件
        public string btxzd不体现字段 { get; set; }
        public string btxzdz不体现字段值 { get; set; }
        public object tjdsz提交的数组 { get; set; }
        public object tjdsz0提交的数组0 { get; set; }
        public object tjdsz1提交的数组1 { get; set; }

        /// <summary>
        /// 其它的语句
        /// </summary>
        public string qtyj其它语句 { get; set; }

        /// <summary>
        /// 临时添加问题
        /// </summary>
        public string Token { get; set; }

        public int schs删除行数
        {
            get { return Schs删除行数; }
            set {Schs删除行数 = value; }
        }
        private int Schs删除行数 = 0;


        public string dgcszd单个参数字段 { get; set; }


        public string sidx
        {
            get { return Sidx; }
            set { this.Sidx = value; }
        }
        /// <summary>
        /// Defaults to a SQL sort fragment ordering by FID descending; GetPageList places its own
        /// sidx argument of this form straight after ORDER BY, where the leading spaces are
        /// ignored.
        /// </summary>
        private string Sidx = "  FID desc";

        /// <summary>
        /// 创建人
        /// </summary>
        public string cjr创建人id { get; set; }
        /// <summary>
        /// 修改人
        /// </summary>
        public string xgr修改人id { get; set; }


        /// <summary>
        /// 删除类型 0是批量删除，1是物理删除
        /// </summary>
        public int DeleteType
        {
            get { return _DeleteType; }
            set { _DeleteType = value; }
        }
        private int _DeleteType = 0;


        public int page
        {
            get { return Page; }
            set { this.Page = value; }
        }
        /// <summary>
        /// Page numbers start at 1: with limit 30, page 1 covers rows 1 to 30 and page 2 covers
        /// rows 31 to 60, as GetPageList computes them.
        /// </summary>
        private int Page = 1;


        public int limit
        {
            get { return Limit; }
            set {Limit = value; }
        }
        private int Limit = 30;


        // 分组  where语句
        public string GrouByField { get; set; }
        public string Verification { get; set; }
        public string SelectField
        {
            get { return selectField; }
            set { this.selectField = value; }
        }
        /// <summary>
        /// An unset select list means every column.
        /// </summary>
        private string selectField = "*";
        public string type { get; set; }
        public string htmlname { get; set; }
        public string apiname { get; set; }

    }

}
