// Stand-in for the WinRT Windows.System.Launcher: hands a URI to the system's handler for its
// scheme. Off Windows the ms-* schemes have no handler, so such a launch reports false.
using System;
using System.Diagnostics;
using Windows.Foundation;

namespace Windows.System
{
    public static class Launcher
    {
        public static IAsyncOperation<bool> LaunchUriAsync(Uri uri)
        {
            bool launched;
            try
            {
                launched = Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true }) != null;
            }
            catch (Exception)
            {
                launched = false;
            }
            return AsyncOperation<bool>.FromResult(launched);
        }
    }
}
