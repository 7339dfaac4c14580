namespace Evritra.Voice.DataModels.UI
{
    /// <summary>
    /// The signed-in EvritraID account as the client holds it and reports it to the service.
    /// </summary>
    public class EvritraIDData
    {
        public string AppID { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string Token { get; set; }
        public string HeadImageUrl { get; set; }
    }
}
