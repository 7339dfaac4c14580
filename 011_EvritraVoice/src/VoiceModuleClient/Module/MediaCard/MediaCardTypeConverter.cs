/*
 * Maps the raw card types "radio", "csRobot" and "VodForEvritraCS" to the names the media card
 * code compares against. Matching is case-sensitive, so "Radio" or any other value is returned
 * unchanged.
 */
namespace Evritra.Voice.VoiceModuleClient.Module.MediaCard
{
    class MediaCardTypeConverter
    {
        public static string TypeNormalization(string type)
        {
            string result;
            switch (type)
            {
                case "radio":
                    result = "Radio";
                    break;
                case "csRobot":
                    result = "Robot";
                    break;
                case "VodForEvritraCS":
                    result = "Vod";
                    break;
                default:
                    result = type;
                    break;
            }
            return result;
        }
    }
}
