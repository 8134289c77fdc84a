/*
 * Runs an installer executable with command-line arguments, waits for it to exit and logs its exit
 * code. Dispose kills the last started process together with its child processes.
 */
using OfflinePatcher.Core;

using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace OfflinePatcher.Installs
{
    internal class InstallDriver : IDisposable
    {
        private Process? currentProcess;

        public async Task DoUpdate(string pathToDistr, string args)
        {
            try
            {

                LogHelper.LogInfo($"Starting installing package {pathToDistr}.");

                currentProcess = new Process();
                currentProcess.StartInfo = new ProcessStartInfo(pathToDistr, args);
                currentProcess.Start();
                // A nonzero exit code is only logged below and the method still completes
                // normally. A failure to start is logged and rethrown.
                await currentProcess.WaitForExitAsync();

                LogHelper.LogInfo($"{pathToDistr} код выхода {currentProcess.ExitCode}");
            }
            catch (Exception e)
            {
                LogHelper.LogError($"Не удалось установить пакет {pathToDistr}", e);
                throw;
            }
        }

        public void Dispose()
        {
            LogHelper.LogInfo("install Dispose");
            if (currentProcess != null)
            {
                try
                {
                    // Reading Id throws when the process never started, so that case is logged
                    // here like any other kill failure.
                    FileUtil.KillProcessAndChildren(currentProcess.Id);
                }
                catch (Exception e)
                {
                    LogHelper.LogError("Can't kill driver process", e);
                }

                currentProcess.Dispose();
            }
        }
    }
}
