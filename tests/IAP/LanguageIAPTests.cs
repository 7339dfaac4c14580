using System;
using System.Linq;
using System.Threading.Tasks;
using Evritra.Voice.IAP.IAP;
using Newtonsoft.Json.Linq;
using Windows.Services.Store;
using Xunit;

namespace Evritra.Voice.Tests.IAP
{
    public class LanguageIAPTests
    {
        /// <summary>
        /// The Store stand-in has no paid add-on: no active licence, no completed purchase, nothing
        /// to fulfil.
        /// </summary>
        [Fact]
        public async Task WithoutLicence_SubscriptionIsFalseAndPurchaseIsNotFulfilled()
        {
            var iap = new LanguageIAP("cn");

            Assert.False(await iap.CheckIfUserHasSubscriptionAsync("9NBLGGH4R2R6"));
            Assert.Equal(StorePurchaseStatus.NotPurchased, await iap.PurchaseAddOnAsync("9NBLGGH4R2R6"));
            Assert.False(await iap.ConsumeAddOnAsync("9NBLGGH4R2R6", 1));
        }

        private static string ExtendedJsonData(params string[] skuDeveloperData)
        {
            var skus = skuDeveloperData.Select(data => new JObject { ["Sku"] = new JObject { ["Properties"] = new JObject { ["CustomDeveloperData"] = data } } });
            return new JObject { ["DisplaySkuAvailabilities"] = new JArray(skus) }.ToString();
        }

        private static StoreProduct Product(string storeId, string extendedJsonData)
        {
            return new StoreProduct(storeId, "Consumable", storeId, string.Empty, new StorePrice("$1.00", "$1.00"), extendedJsonData);
        }

        /// <summary>
        /// A product is listed for the region when any SKU's developer data names it (any case);
        /// other regions and unreadable data drop it. Display fields come from the first SKU.
        /// </summary>
        [Fact]
        public async Task ProductsForRegion_KeepOnlyThoseWhoseSkuDataNamesTheRegion()
        {
            StoreContext.SetCatalogue(new[]
            {
                Product("inRegion", ExtendedJsonData("{\"available_region\":[\"us\"],\"category\":\"language\",\"header\":\"Japanese\"}", "{\"available_region\":[\"CN\"]}")),
                Product("otherRegion", ExtendedJsonData("{\"available_region\":[\"us\"]}")),
                Product("noRegionData", ExtendedJsonData("")),
                Product("unreadable", "{not json"),
            });
            try
            {
                var groups = await new LanguageIAP("cn").GetProductForCurrentRegion();

                var product = Assert.Single(Assert.Single(groups));
                Assert.Equal("inRegion", product.StoreId);
                Assert.Equal("language", product.Category);
                Assert.Equal("Japanese", product.Header);
            }
            finally
            {
                StoreContext.SetCatalogue(Array.Empty<StoreProduct>());
            }
        }
    }
}
