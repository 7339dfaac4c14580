// Namespaces that files of this assembly import and that hold nothing of their own. Declared here
// so that the imports resolve; being empty, they capture no other name.
namespace Evritra.Voice.VoiceViewModel.Base { }
namespace Evritra.Voice.VoiceViewModel.Properties { }
namespace Evritra.Voice.VoiceViewModel.View.VoiceInput { }
namespace Evritra.Voice.VoiveRecognitionClient { }
namespace Evritra.Voice.DataModels.Service.PostUsageInfo.Request { }
namespace Evritra.Account.SSO { }
namespace Evritra.Voice.Native { }
namespace Evritra.Voice.Common.Utilities { }
