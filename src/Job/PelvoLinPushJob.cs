/*
 * Quartz job that pushes customers through WstDALHelper.PushCustomerToWst, passing a newly
 * constructed WstCustomerPushModel and the tag "Asax", then logs the success and failure numbers
 * it gets back. Every log line, including start and result, uses Error level.
 */
using log4net;
using Quartz;
using System;
using System.Linq;
using System.Threading.Tasks;
using MIROVIA.Services.LY.DAL.WstDAL;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model.Wst;

namespace MIROVIA.Services.LY.DAL.Job
{
    [DisallowConcurrentExecution]
    public class PelvoLinPushJob : IJob
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        public async Task Execute(IJobExecutionContext context)
        {
            await Task.Run(new Action(() =>
             {
                 try
                 {
                     logger.Error("东马推送【用户】开始执行咯，标记时间：" + DateTime.Now.ToString());
                     WstCustomerPushModel pushModel_Wst = new WstCustomerPushModel();
                     WstRequstResult requstResult = WstDALHelper.PushCustomerToWst(pushModel_Wst, "Asax");

                     // Only the Value of each FailNumberInfo entry is kept, so values A1 and B2
                     // join to "A1,B2". A null result or list throws here and ends in the catch.
                     string failedNumbers = string.Join(",", requstResult.FailNumberInfo.Select(e => e.Value));
                     string SuccessNumbers = string.Join(",", requstResult.SuccessNumber);

                     logger.Error("东马推送【用户】执行结果出来啦：成功：" + SuccessNumbers + "，失败：" + failedNumbers + "，标记时间：" + DateTime.Now.ToString());
                 }
                 catch (Exception ex)
                 {
                     logger.Error("进入调度但是，执行东马推送【用户】失败，标记时间：" + DateTime.Now.ToString() + ":" + ex.Message);
                 }

             })
           );

        }
    }
}
