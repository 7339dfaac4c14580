/*
 * A voice module for system pages that relies on ApplicationModule, supplying only its module name
 * and SystemPage as its PropertyName.
 */
using Evritra.Voice.DataModels;
using Evritra.Voice.DataModels.Names;
using Evritra.Voice.Util;

namespace Evritra.Voice.Client.SkillModules.Modules
{
    internal class SystemManagementModule : ApplicationModule
    {
        private protected const string ClassName = nameof(SystemManagementModule);

        public override string ModuleName => "SystemManagement";

        private protected override string PropertyName => PropertyNames.SystemPage;
    }
}
