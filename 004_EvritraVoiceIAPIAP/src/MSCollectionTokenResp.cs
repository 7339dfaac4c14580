namespace Evritra.Voice.IAP.IAP
{
    /// <summary>
    /// The backend's reply to the Store access token request: the token for the Store collections
    /// and purchase services.
    /// </summary>
    public class MSCollectionTokenResp
    {
        public string mstoken { get; set; }
    }
}
