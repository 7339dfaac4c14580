/*
 * Opens a command-line string as a URI through the Windows launcher, logging the input before and
 * the result after.
 */
using Evritra.Voice.Common;
using System;
using System.Threading.Tasks;
using Windows.System;

namespace Evritra.Voice.ActionEngine.Applications
{
    public class KugouLauncher
    {
        public static async Task<bool> LaunchUriAsyncEx(string commandLine)
        {
            {
                Logger.Instance.Info("KugouLauncher", "LaunchUriAsyncEx", string.Format("Begin, commandLine={0}.", commandLine), new object[0]);
                // A null or non-absolute URI string makes the Uri constructor throw uncaught,
                // skipping the End log.
                bool result = await Launcher.LaunchUriAsync(new Uri(commandLine));
                Logger.Instance.Info("KugouLauncher", "LaunchUriAsyncEx", string.Format("End, result={0}.", result), new object[0]);
                return result;
            }
        }
    }
}
