/*
 * Quartz job that calls WstDALHelper.PushPelvoLinEmail on a thread-pool thread and logs the start,
 * the completion or the failure message, all at Error level.
 */
using log4net;
using Quartz;
using System;
using System.Threading.Tasks;
using MIROVIA.Services.LY.DAL.WstDAL;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model.Wst;

namespace MIROVIA.Services.LY.DAL.Job
{
    /// <summary>
    /// Blocks overlapping runs of this job definition.
    /// </summary>
    [DisallowConcurrentExecution]
    public class PelvoLinSendEmailJob : IJob
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        public async Task Execute(IJobExecutionContext context)
        {
            await Task.Run(new Action(() =>
             {
                 try
                 {
                     logger.Error("东马推送【谷歌邮箱】开始执行咯，标记时间：" + DateTime.Now.ToString());
                     WstCustomerPushModel pushModel_Wst = new WstCustomerPushModel();
                     WstDALHelper.PushPelvoLinEmail();
                     // Reached only when the push returns without throwing; a failure skips it and
                     // goes to the catch instead.
                     logger.Error("东马推送【谷歌邮箱】执行完毕");
                 }
                 catch (Exception ex)
                 {
                     logger.Error("进入调度但是，执行东马推送【谷歌邮箱】失败，标记时间：" + DateTime.Now.ToString() + ":" + ex.Message);
                 }

             })
           );

        }
    }
}
