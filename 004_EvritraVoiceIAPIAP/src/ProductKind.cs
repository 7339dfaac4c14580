using System;

namespace Evritra.Voice.IAP.IAP
{
    /// <summary>
    /// Store product kinds; flags, so one query can ask for several.
    /// </summary>
    [Flags]
    public enum ProductKind
    {
        Application = 1,
        Consumable = 2,
        Durable = 4,
        UnmanagedConsumable = 8,
        Game = 16
    }
}
