namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 目的地（省市区）
    /// </summary>
    public class DestinationModel
    {

        public string name { get; set; }
        public string parent { get; set; }
        public string value { get; set; }
    }
}
