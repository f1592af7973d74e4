namespace MIROVIA.Services.LY.DAL
{

}
