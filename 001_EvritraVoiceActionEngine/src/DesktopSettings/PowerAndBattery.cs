/*
 * Puts the machine to sleep or hibernation through Windows Forms, or hands shutdown to
 * ShutDownSys, returning each call's success flag.
 */
using System.Windows.Forms;

namespace Evritra.Voice.ActionEngine.DesktopSettings
{
    public static class PowerAndBattery
    {
        public static bool SetSuspendState()
        {
            // The arguments ask for a suspend without forcing it and disable wake events.
            return Application.SetSuspendState(PowerState.Suspend, false, true);
        }
        public static bool SetHibernateState()
        {
            return Application.SetSuspendState(PowerState.Hibernate, false, true);
        }

        public static bool ShutDownState()
        {
            return ShutDownSys.ShutDown();
        }
    }
}
