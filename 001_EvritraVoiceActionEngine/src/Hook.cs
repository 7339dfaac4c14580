/*
 * Base for hooks whose subclasses install and remove them through SetHook and Unhook. Start
 * installs the hook only once and stores its handle. Stop and Dispose release the hook and reset
 * the handle, so Start can install it again.
 */
using System;
using Evritra.Voice.Common;
 
namespace Evritra.Voice.ActionEngine
{
    public abstract class Hook : IDisposable
    {
        private const string className = "Hook";
        /// <summary>
        /// Zero means no hook is installed, and Start checks it to avoid installing the hook twice.
        /// </summary>
        protected IntPtr hookHandle = IntPtr.Zero;

        protected abstract IntPtr SetHook();
        protected abstract void Unhook();

        protected Hook()
        {
        }

        public virtual void Dispose()
        {
            Stop();
        }

        public void Start()
        {
            // Don't install hook if already set.
            if (this.hookHandle != IntPtr.Zero)
            {
                Logger.Instance.Info(className, "Start", "Hook already set");
                return;
            }

            // When SetHook returns zero, the handle stays zero, so a later Start call retries the
            // install.
            this.hookHandle = SetHook();
            if (this.hookHandle == IntPtr.Zero)
            {
                Logger.Instance.Warn(className, "Start", string.Format("Unable to set hook: {0}", System.Runtime.InteropServices.Marshal.GetLastWin32Error()));
                return;
            }
            Logger.Instance.Info(className, "Start", string.Format("Hook is set: {0}", this.hookHandle));
        }

        public void Stop()
        {
            // Unhook runs even when no hook is set, so overrides must cope with a zero handle.
            Unhook();
            this.hookHandle = IntPtr.Zero;
        }
    }
}
