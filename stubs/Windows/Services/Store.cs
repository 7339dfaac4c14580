// Stand-in for the WinRT Windows.Services.Store API (the Microsoft Store's licences, add-ons and
// purchases) and for IInitializeWithWindow, the COM interface through which a desktop process
// gives the StoreContext its owner window. No Store account exists here: nothing is paid, no
// licence is active, no purchase completes and no consumable has a balance. The add-on catalogue
// is empty; only a test's own call (SetCatalogue) puts products into it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Windows.Foundation;

namespace Windows.Services.Store
{
    [ComImport, Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInitializeWithWindow
    {
        void Initialize(IntPtr hwnd);
    }

    public enum StorePurchaseStatus
    {
        Succeeded,
        AlreadyPurchased,
        NotPurchased,
        NetworkError,
        ServerError
    }

    public enum StoreConsumableStatus
    {
        Succeeded,
        InsufficentQuantity,
        NetworkError,
        ServerError
    }

    public enum StoreDurationUnit
    {
        Minute,
        Hour,
        Day,
        Week,
        Month,
        Year
    }

    public sealed class StorePrice
    {
        public StorePrice(string formattedBasePrice, string formattedPrice)
        {
            FormattedBasePrice = formattedBasePrice;
            FormattedPrice = formattedPrice;
        }

        public string FormattedBasePrice { get; }
        public string FormattedPrice { get; }
    }

    public sealed class StoreSubscriptionInfo
    {
        public bool HasTrialPeriod { get; }
        public uint BillingPeriod { get; }
        public StoreDurationUnit BillingPeriodUnit { get; }
    }

    public sealed class StoreSku
    {
        public bool IsSubscription { get; }
        public StoreSubscriptionInfo SubscriptionInfo { get; }
    }

    public sealed class StoreProduct
    {
        public StoreProduct(string storeId, string productKind, string title, string description, StorePrice price, string extendedJsonData)
        {
            StoreId = storeId;
            ProductKind = productKind;
            Title = title;
            Description = description;
            Price = price;
            ExtendedJsonData = extendedJsonData;
        }

        public string StoreId { get; }
        public string ProductKind { get; }
        public string Title { get; }
        public string Description { get; }
        public StorePrice Price { get; }
        public string ExtendedJsonData { get; }
        /// <summary>
        /// Skus is always empty here, so no product shows a subscription, where the Store lists
        /// each SKU of the product.
        /// </summary>
        public IReadOnlyList<StoreSku> Skus { get; } = new List<StoreSku>();

        public IAsyncOperation<StorePurchaseResult> RequestPurchaseAsync()
        {
            return StoreContext.NotPurchased();
        }
    }

    public sealed class StoreProductQueryResult
    {
        internal StoreProductQueryResult(IEnumerable<StoreProduct> products)
        {
            // Two products with one StoreId make ToDictionary throw ArgumentException here, where
            // the Store returns each product once under its ID.
            Products = products.ToDictionary(p => p.StoreId);
        }

        public IReadOnlyDictionary<string, StoreProduct> Products { get; }
        public Exception ExtendedError { get; }
    }

    public sealed class StoreProductResult
    {
        public StoreProduct Product { get; }
        public Exception ExtendedError { get; }
    }

    public sealed class StorePurchaseResult
    {
        internal StorePurchaseResult(StorePurchaseStatus status)
        {
            Status = status;
        }

        public StorePurchaseStatus Status { get; }
        public Exception ExtendedError { get; }
    }

    public sealed class StoreConsumableResult
    {
        internal StoreConsumableResult(StoreConsumableStatus status)
        {
            Status = status;
        }

        public StoreConsumableStatus Status { get; }
        public uint BalanceRemaining { get; }
        public Exception ExtendedError { get; }
    }

    public sealed class StoreLicense
    {
        public string SkuStoreId { get; }
        public bool IsActive { get; }
    }

    public sealed class StoreAppLicense
    {
        public IReadOnlyDictionary<string, StoreLicense> AddOnLicenses { get; } = new Dictionary<string, StoreLicense>();
    }

    public sealed class StoreContext : IInitializeWithWindow
    {
        private static readonly StoreContext _default = new StoreContext();
        private static List<StoreProduct> _catalogue = new List<StoreProduct>();

        private StoreContext()
        {
        }

        public static StoreContext GetDefault()
        {
            return _default;
        }

        /// <summary>
        /// Test use only: the add-ons the Store lists for this app (none otherwise).
        /// </summary>
        public static void SetCatalogue(IEnumerable<StoreProduct> products)
        {
            _catalogue = new List<StoreProduct>(products ?? Enumerable.Empty<StoreProduct>());
        }

        /// <summary>
        /// Both RequestPurchaseAsync methods end here and give NotPurchased every time with no
        /// dialog, where the Store shows its purchase dialog and reports what the user did.
        /// </summary>
        internal static IAsyncOperation<StorePurchaseResult> NotPurchased()
        {
            return AsyncOperation<StorePurchaseResult>.FromResult(new StorePurchaseResult(StorePurchaseStatus.NotPurchased));
        }

        /// <summary>
        /// The owner window of the Store dialogs; no dialog is ever shown here.
        /// </summary>
        public void Initialize(IntPtr hwnd)
        {
        }

        public IAsyncOperation<StoreProductQueryResult> GetAssociatedStoreProductsAsync(IEnumerable<string> productKinds)
        {
            var products = _catalogue.Where(p => productKinds.Contains(p.ProductKind));
            return AsyncOperation<StoreProductQueryResult>.FromResult(new StoreProductQueryResult(products));
        }

        public IAsyncOperation<StoreProductQueryResult> GetStoreProductsAsync(IEnumerable<string> productKinds, IEnumerable<string> storeIds)
        {
            var products = _catalogue.Where(p => productKinds.Contains(p.ProductKind) && storeIds.Contains(p.StoreId));
            return AsyncOperation<StoreProductQueryResult>.FromResult(new StoreProductQueryResult(products));
        }

        /// <summary>
        /// The add-ons the user owns: none, as nothing is paid.
        /// </summary>
        public IAsyncOperation<StoreProductQueryResult> GetUserCollectionAsync(IEnumerable<string> productKinds)
        {
            return AsyncOperation<StoreProductQueryResult>.FromResult(new StoreProductQueryResult(Enumerable.Empty<StoreProduct>()));
        }

        public IAsyncOperation<StoreProductResult> GetStoreProductForCurrentAppAsync()
        {
            // The result has a null Product and a null ExtendedError, where the Store gives the
            // app's own listing or an error.
            return AsyncOperation<StoreProductResult>.FromResult(new StoreProductResult());
        }

        public IAsyncOperation<StoreAppLicense> GetAppLicenseAsync()
        {
            return AsyncOperation<StoreAppLicense>.FromResult(new StoreAppLicense());
        }

        public IAsyncOperation<StorePurchaseResult> RequestPurchaseAsync(string storeId)
        {
            return NotPurchased();
        }

        /// <summary>
        /// Nothing was bought, so there is no quantity to fulfil.
        /// </summary>
        public IAsyncOperation<StoreConsumableResult> ReportConsumableFulfillmentAsync(string productStoreId, uint quantity, Guid trackingId)
        {
            return AsyncOperation<StoreConsumableResult>.FromResult(new StoreConsumableResult(StoreConsumableStatus.InsufficentQuantity));
        }

        public IAsyncOperation<StoreConsumableResult> GetConsumableBalanceRemainingAsync(string productStoreId)
        {
            // This gives Succeeded with a BalanceRemaining of 0 for any ID, where the Store
            // reports the balance the user holds.
            return AsyncOperation<StoreConsumableResult>.FromResult(new StoreConsumableResult(StoreConsumableStatus.Succeeded));
        }

        /// <summary>
        /// The Store ID key of the signed-in Store user: none is signed in, so it is empty.
        /// </summary>
        public IAsyncOperation<string> GetCustomerCollectionsIdAsync(string serviceTicket, string publisherUserId)
        {
            return AsyncOperation<string>.FromResult(string.Empty);
        }

        public IAsyncOperation<string> GetCustomerPurchaseIdAsync(string serviceTicket, string publisherUserId)
        {
            return AsyncOperation<string>.FromResult(string.Empty);
        }
    }
}
