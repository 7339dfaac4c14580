// Namespaces that files of this assembly import and that hold nothing of their own. Declared here
// so that the imports resolve; being empty, they capture no other name. The WinRT ones (Windows.*)
// hold no type in the WinRT stand-in, so they are declared here too: an empty namespace does not
// reach other assemblies.
namespace Evritra.Voice.Common.Utilities { }
namespace Evritra.Voice.Util.AppLanguageFinder { }
namespace SPIDemo.Utility { }
namespace Windows.UI { }
namespace Windows.Media.Devices { }
