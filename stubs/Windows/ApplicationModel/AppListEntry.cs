// Stand-in for the WinRT Windows.ApplicationModel.Core.AppListEntry and AppDisplayInfo: the Start
// list entries of an installed package.
namespace Windows.ApplicationModel
{
    public class AppDisplayInfo
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
    }
}

namespace Windows.ApplicationModel.Core
{
    public class AppListEntry
    {
        public AppDisplayInfo DisplayInfo { get; set; }
        public string AppUserModelId { get; set; }
    }
}
