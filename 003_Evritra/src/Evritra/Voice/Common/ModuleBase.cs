/*
 * Base for modules that receive a service type, semantic string, text and data object. By default
 * ProcessSemantic reports NoResponse and ProcessResultHandle returns false, so a module acts only
 * through what a subclass overrides.
 */
using Evritra.Voice;
using Evritra.Voice.DataModels;
using Evritra.Voice.DataModels.FaceData;

namespace Evritra.Voice.Common
{
    public class ModuleBase
    {
        public string SourceName
        {
            get;
            set;
        }
        public string ResponseText
        {
            get;
            set;
        }
        public virtual ProcessResult ProcessSemantic(ServiceType type, string semantic, string text, object data)
        {
            return ProcessResult.NoResponse;
        }

        public virtual bool ProcessResultHandle()
        {
            return false;
        }
    }
}
