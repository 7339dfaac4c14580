namespace Evritra.Voice.Common
{
    /// <summary>
    /// The clients that register on the service's channel. The main client registers as
    /// "floatingpoint"; it hosts the client skills and the LeHome template, so those targets share
    /// its value. The music app registers as "music".
    /// </summary>
    public enum ClientType
    {
        Unknown = 0,
        ClientTypeUnknown = Unknown,
        FloatingPoint = 1,
        ClientTypeFloatingPoint = FloatingPoint,
        ClientSkills = FloatingPoint,
        LeHomeTemplateModule = FloatingPoint,
        Kuwo = 2,
        ClientTypeMusic = Kuwo,
    }
}
