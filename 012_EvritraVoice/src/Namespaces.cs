// Namespaces that files of this assembly import and that hold nothing of their own. Declared here
// so that the imports resolve; being empty, they capture no other name.
namespace Evritra.Voice.VoiceHelper.Common { }
