namespace Evritra.Voice.IAP.IAP
{
    /// <summary>
    /// Outcome of reporting past paid orders to the Store.
    /// </summary>
    public enum PurchaseFulfillResult
    {
        FulfilledAll,
        NoneNeedFulfill,
        FullfillFailed,
        UnknownError
    }
}
