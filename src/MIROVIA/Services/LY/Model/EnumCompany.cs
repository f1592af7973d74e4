/*
 * Member names, including the Chinese ones, are the identifiers themselves, so renaming or
 * reordering members changes their text or numeric values.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 登录公司（名称即 UserSession.LoginCompany 的取值）
    /// </summary>
    public enum EnumCompany
    {
        Exteam,
        SNYPOST,
        WQ,
        东马,
        亚泽,
        六象,
        凯普,
        大马物流,
        威达,
        弘丰,
        弘丰马来,
        志通,
        捷腾,
        晟东,
        松树,
        正奇,
        正奇专线,
        泛亚,
        浚臣,
        菲律宾测试,
        菲鑫杰,
        蓝翼,
        诚邦,
        银合,
        飞鸟
    }
}
