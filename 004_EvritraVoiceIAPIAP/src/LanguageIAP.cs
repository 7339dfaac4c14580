/*
 * Wraps the Windows Store StoreContext for a desktop process so it can list add-ons, buy them and
 * settle consumable purchases together with a backend reached through CuiRequestAgent. The
 * constructor binds the one shared StoreContext to the process's main window, and every other
 * method works through that context. Product listing keeps only add-ons whose SKU custom developer
 * data names the configured region, parses each into a StoreProductInfo, then groups the results
 * by category and orders each group by base price. Charging and past-purchase fulfilment first
 * turn a backend token into a customer collections id and have the backend record the order, and
 * only after that report consumable fulfilment to the Store.
 */
using Evritra.Voice.Common;
using Evritra.Voice.VoiceViewModel;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Interop;

using Windows.ApplicationModel;
using Windows.Services.Store;

namespace Evritra.Voice.IAP.IAP
{
    /// <summary>
    /// 多语言加载类
    /// </summary>
    public class LanguageIAP
    {
        /// <summary>
        /// 商店上下文
        /// </summary>
        private StoreContext _storeContext;

        /// <summary>
        /// 初始化窗口
        /// </summary>
        private IInitializeWithWindow _initWindow;

        /// <summary>
        /// 购买区域
        /// </summary>
        private string _purchaseRegion;

        /// <summary>
        /// The region is stored exactly as given, but CheckRegionSupport compares it against
        /// lower-cased available_region entries, so a caller must pass it in lower case for any
        /// product to match.
        /// </summary>
        public LanguageIAP(string region)
        {
            this._storeContext = StoreContext.GetDefault();
            // The store context is cast to IInitializeWithWindow and bound to the process's main
            // window handle, which a desktop process needs before the Store can show purchase
            // dialogs owned by its window.
            this._initWindow = (IInitializeWithWindow)(object)this._storeContext;
            this._initWindow.Initialize(Process.GetCurrentProcess().MainWindowHandle);
            this._purchaseRegion = region;
        }

        /// <summary>
        /// 获取当前地区下的商品
        /// </summary>
        /// <returns>多语言商品</returns>
        public async Task<ObservableCollection<ObservableCollection<StoreProductInfo>>> GetProductForCurrentRegion()
        {
            // The kinds are written out here rather than built with GetProductKinds, so this query
            // always asks for consumable, durable and unmanaged consumable add-ons.
            string[] productKinds = { "Consumable", "Durable", "UnmanagedConsumable" };
            var queryResult = await this._storeContext.GetAssociatedStoreProductsAsync(productKinds);
            // A failed query returns null, which is the same value ProductsGroup returns when no
            // product passes the filters, so a caller cannot tell the two cases apart.
            if (queryResult.ExtendedError != null)//加载失败
            {
                Logger.Instance.Error("LanguageIAP", "GetProductForCurrentRegion", string.Format("Add on is null add message: {0}", queryResult.ExtendedError));
                return null;
            }

            ObservableCollection<StoreProductInfo> storeProducts = new ObservableCollection<StoreProductInfo>();
            foreach (var item in queryResult.Products)
            {
                var product = item.Value;
                Logger.Instance.Info("LanguageIAP", "GetProductForCurrentRegion", $"Current region: {this._purchaseRegion}, Product info: {product.Title}");
                // Products without extended JSON data are skipped without logging, because both
                // the region check and the parser read that JSON.
                if (product != null && product.ExtendedJsonData != null)
                {
                    // Only products whose SKU custom data lists the current region are parsed; any
                    // other product is logged as a mismatch and dropped.
                    if (this.CheckRegionSupport(_purchaseRegion, product.ExtendedJsonData))
                    {
                        var storeProduct = StoreProductParser(product);
                        if (storeProduct != null)
                        {
                            storeProducts.Add(storeProduct);
                        }
                    }
                    else
                    {
                        Logger.Instance.Error("LanguageIAP", "GetProductForCurrentRegion",
                            $"Region not match with client custom. Current region: {this._purchaseRegion}");
                    }
                }
            }

            // Grouping turns the flat list into one inner collection per category, with the first
            // product's category intended to lead.
            return this.ProductsGroup(storeProducts);
        }

        /// <summary>
        /// 购买附加组件
        /// </summary>
        /// <param name="storeId">商品Id</param>
        /// <returns>购买状态</returns>
        public async Task<StorePurchaseStatus> PurchaseAddOnAsync(string storeId)
        {
            // Only the purchase status is returned, so any extended error from the Store request
            // is not visible to the caller.
            var purchaseStatus = await this._storeContext.RequestPurchaseAsync(storeId);
            return purchaseStatus.Status;
        }

        /// <summary>
        /// 由开发人员上报已购买商品
        /// </summary>
        /// <param name="productStoreId">商品Id</param>
        /// <returns>是否成功</returns>
        public async Task<Tuple<bool, string>> ChargePurchasedAddon(string productStoreId)
        {
            // The flow is: get a token from the backend, turn it into a Store customer collections
            // id, ask the backend to charge, and only on its success code report one unit of
            // fulfilment to the Store.
            string collectionResult = await CuiRequestAgent.GetADAccessToken();
            var mstokenInfo = collectionResult.DeserializeByJsonNet<MSCollectionTokenResp>();//微软Token
            // If the token response lacks a non-blank mstoken, no Store or charge call is made and
            // the method falls through to return false with an empty message.
            if (!string.IsNullOrWhiteSpace(mstokenInfo?.mstoken))//获取微软集合ID
            {
                // The collections id is derived from the backend token and the fixed publisher
                // user id string, and the backend uses it to look up the user's Store purchases.
                var collectionID = await this._storeContext.GetCustomerCollectionsIdAsync(mstokenInfo.mstoken, "LanguageAssist");
                //请求服务器，扣除用户账户金额
                string param = "{\"token\":\"" + mstokenInfo.mstoken + "\", \"storeIdKey\":\"" + collectionID + "\", \"productId\":\"" + productStoreId + "\"}";
                // The request body carries the token, the collections id as storeIdKey, and the
                // product id being charged.
                string chargeResp = await CuiRequestAgent.RequestPurchaseCharge(param);
                string msg = chargeResp;
                Logger.Instance.Info("LanguageIAP", "ChargePurchasedAddon", "Charge info " + msg);
                try
                {
                    // JObject.Parse throws on an empty or non-JSON response; the catch below then
                    // returns false together with the raw response text.
                    JObject jResult = JObject.Parse(msg);
                    if (jResult != null && jResult["code"] != null)
                    {
                        //入账成功则上报微软服务器，通知微软扣除余额
                        if (jResult["code"].ToString() == "10000")
                        {
                            // A fresh tracking GUID and a quantity of 1 are reported only when the
                            // backend code equals the string 10000; the Store status is logged,
                            // and true is returned whatever that status is.
                            Guid trackingId = Guid.NewGuid();
                            var storeResult = await this._storeContext.ReportConsumableFulfillmentAsync(productStoreId, 1, trackingId);
                            Logger.Instance.Info("LanguageIAP", "ChargePurchasedAddon", $"ReportConsumableFulfillmentAsync return {storeResult.Status}");
                            return new Tuple<bool, string>(true, "");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error("LanguageIAP", "ChargePurchasedAddon", ex.Message);
                    return new Tuple<bool, string>(false, msg);
                }
            }

            // Reached when the token is missing, the response has no code, or the code is anything
            // other than 10000.
            return new Tuple<bool, string>(false, "");
        }

        /// <summary>
        /// 上报已付款但尚未上报的商品
        /// </summary>
        /// <returns>上报结果</returns>
        public async Task<PurchaseFulfillResult> FulfillPastPurchase()
        {
            // Uses the same token and collections id sequence as ChargePurchasedAddon, but asks
            // the backend for every order still waiting to be fulfilled.
            string tokenResult = await CuiRequestAgent.GetADAccessToken();
            var mstokenInfo = tokenResult.DeserializeByJsonNet<MSCollectionTokenResp>();//微软Token
            // The result starts as FulfilledAll, and any failing item lowers it to FullfillFailed
            // while the loop still continues through the remaining items.
            PurchaseFulfillResult fulfillResult = PurchaseFulfillResult.FulfilledAll;
            if (!string.IsNullOrWhiteSpace(mstokenInfo?.mstoken))
            {
                var collectionID = await this._storeContext.GetCustomerCollectionsIdAsync(mstokenInfo.mstoken, "LanguageAssist");
                string param = "{\"token\":\"" + mstokenInfo.mstoken + "\", \"storeIdKey\":\"" + collectionID + "\"}";
                string orders = await CuiRequestAgent.QueryAndFulfillAddon(param);
                Logger.Instance.Info("LanguageIAP", "FulfillPastPurchase", "Fulfill orders:" + orders);
                // A blank backend response means there is nothing to report, and this returns
                // before any JSON parsing happens.
                if (string.IsNullOrWhiteSpace(orders))
                {
                    Logger.Instance.Info("LanguageIAP", "FulfillPastPurchase", "No order need to fulfill");
                    return PurchaseFulfillResult.NoneNeedFulfill;
                }

                try
                {
                    JObject jResult = JObject.Parse(orders);
                    // If the response parses but has no items key, nothing is reported and the
                    // result stays FulfilledAll.
                    if (jResult != null && jResult["items"] != null)
                    {
                        if (jResult["items"].Count() == 0)
                        {
                            Logger.Instance.Info("LanguageIAP", "FulfillPastPurchase", "No order need to fulfill");
                            return PurchaseFulfillResult.NoneNeedFulfill;
                        }

                        // Example: three items with payment statuses success, pending and success,
                        // where the Store accepts both reports, give FullfillFailed, yet both paid
                        // orders are still reported.
                        for (int index = 0; index < jResult["items"].Count(); index++)
                        {
                            Logger.Instance.Info("LanguageIAP", "FulfillPastPurchase", $"Fulfill order:{0}", jResult["items"][index]);
                            // The payment status must equal the lowercase text success exactly; a
                            // missing status or any other value counts as a failure for that item.
                            string paymentStatus = jResult["items"][index]?["cui_payment_status"]?.ToString();
                            if ("success".Equals(paymentStatus))
                            {
                                string productId = jResult["items"][index]?["productId"]?.ToString();
                                Guid trackingId = Guid.NewGuid();
                                // Each paid order is reported as one unit with its own new
                                // tracking GUID, and a null result or any status other than
                                // Succeeded marks the whole run as failed.
                                var storeResult = await this._storeContext.ReportConsumableFulfillmentAsync(productId, 1, trackingId);
                                if (storeResult == null || storeResult.Status != StoreConsumableStatus.Succeeded)
                                {
                                    fulfillResult = PurchaseFulfillResult.FullfillFailed;
                                }
                            }
                            else
                            {
                                fulfillResult = PurchaseFulfillResult.FullfillFailed;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After an exception the method returns whatever value the result held at that
                    // moment, for example FulfilledAll if parsing failed before any item was
                    // handled.
                    Logger.Instance.Error("LanguageIAP", "FulfillPastPurchase", ex.Message);
                }
            }
            else
            {
                // A missing token is the only path that yields UnknownError.
                fulfillResult = PurchaseFulfillResult.UnknownError;
            }

            return fulfillResult;
        }

        /// <summary>
        /// 解析多语言商品
        /// </summary>
        /// <param name="product">StoreProduct</param>
        /// <returns>商品信息</returns>
        private StoreProductInfo StoreProductParser(StoreProduct product)
        {
            // Store fields are copied over unchanged, and a product counts as discounted whenever
            // its formatted base price text differs from its formatted current price text.
            StoreProductInfo storeProduct = new StoreProductInfo();
            storeProduct.StoreId = product.StoreId;
            storeProduct.Description = product.Description;
            storeProduct.Title = product.Title;
            storeProduct.BasePrice = product.Price.FormattedBasePrice;
            storeProduct.DisplayPrice = product.Price.FormattedPrice;
            storeProduct.IsDiscount = product.Price.FormattedBasePrice != product.Price.FormattedPrice;

            // Only the first SKU's CustomDeveloperData is read here, while CheckRegionSupport
            // searches every SKU for a region match.
            string customDeveloperData = JObject.Parse(product.ExtendedJsonData)["DisplaySkuAvailabilities"]?[0]?["Sku"]?["Properties"]?["CustomDeveloperData"].ToString();
            if (string.IsNullOrEmpty(customDeveloperData))
            {
                // Without custom data the product is still returned, with a null Category, so
                // ProductsGroup places it in a group keyed by null.
                return storeProduct;
            }

            // The custom developer data is a JSON document stored as a string inside the Store
            // JSON, so it has to be parsed a second time.
            JObject customExtendedJsonData = JObject.Parse(customDeveloperData);
            storeProduct.Category = customExtendedJsonData["category"]?.ToString();
            storeProduct.Header = customExtendedJsonData["header"]?.ToString();

            // category_order entries are copied as strings in their stored order; when the key is
            // absent, CategoryOrder is left unset.
            if (customExtendedJsonData["category_order"] != null)
            {
                storeProduct.CategoryOrder = new List<string>();
                foreach (var category in customExtendedJsonData["category_order"])
                {
                    storeProduct.CategoryOrder.Add(category.ToString());
                }
            }

            return storeProduct;
        }

        /// <summary>
        /// 检查Extended data 中指定的地区是否在列表中
        /// </summary>
        /// <param name="region">注册的地区</param>
        /// <param name="ExtendedJsonData">扩展数据</param>
        /// <returns>是否在列表中</returns>
        private bool CheckRegionSupport(string region, string ExtendedJsonData)
        {
            // Every parse or lookup exception is swallowed, and such a product is treated as
            // unsupported, so malformed data filters it out instead of failing the whole listing.
            try
            {
                var jsonResult = JObject.Parse(ExtendedJsonData);
                if (jsonResult == null)
                {
                    Logger.Instance.Info("LanguageIAP", "CheckRegionSupport", "error message: " + ExtendedJsonData);
                    return false;
                }

                var skuKeys = jsonResult["DisplaySkuAvailabilities"];
                if (skuKeys == null)
                {
                    return false;
                }

                // Every SKU is searched, and the first SKU whose custom data lists the region is
                // enough for the product to pass.
                for (int key = 0; key < skuKeys.Count(); key++)
                {
                    var msg = skuKeys[key]["Sku"]?["Properties"]?["CustomDeveloperData"]?.ToString();
                    // SKUs without custom developer data are skipped rather than rejected, so
                    // another SKU of the same product can still match.
                    if (string.IsNullOrWhiteSpace(msg))
                    {
                        continue;
                    }

                    JObject customDeveloperData = JObject.Parse(msg);
                    if (customDeveloperData["available_region"] != null)
                    {
                        foreach (var item in customDeveloperData["available_region"])
                        {
                            // Only the stored entry is lower-cased before an exact comparison: an
                            // entry CN matches region cn, but region CN never matches anything.
                            if (item.ToString()?.ToLower() == region)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// 获取商品类型
        /// </summary>
        /// <param name="productKind">枚举类</param>
        /// <returns>商品类型集合</returns>
        private string[] GetProductKinds(ProductKind productKind)
        {
            // Each flag set in the ProductKind value maps to the Store's product kind string,
            // always in a fixed order; for example, Durable combined with Consumable gives
            // Consumable, Durable, and a value with no matching flags gives an empty array.
            List<string> kinds = new List<string>();
            if ((productKind & ProductKind.Application) == ProductKind.Application)
            {
                kinds.Add("Application");
            }

            if ((productKind & ProductKind.Consumable) == ProductKind.Consumable)//只有可消耗商品才是我们需要的商品
            {
                kinds.Add("Consumable");
            }

            if ((productKind & ProductKind.Durable) == ProductKind.Durable)
            {
                kinds.Add("Durable");
            }

            if ((productKind & ProductKind.UnmanagedConsumable) == ProductKind.UnmanagedConsumable)
            {
                kinds.Add("UnmanagedConsumable");
            }

            if ((productKind & ProductKind.Game) == ProductKind.Game)
            {
                kinds.Add("Game");
            }

            return kinds.ToArray();
        }

        /// <summary>
        /// 多语言商品分组并排序
        /// </summary>
        /// <param name="storeProducts">多语言商品集合</param>
        /// <returns>分组后的商品集合,默认已经排序</returns>
        private ObservableCollection<ObservableCollection<StoreProductInfo>> ProductsGroup(ObservableCollection<StoreProductInfo> storeProducts)
        {
            Logger.Instance.Info("LanguageIAP", "ProductsGroup", "Begin");
            // A null or empty input returns null rather than an empty collection.
            if (storeProducts == null || storeProducts.Count <= 0)
            {
                return null;
            }

            ObservableCollection<ObservableCollection<StoreProductInfo>> productGroup = new ObservableCollection<ObservableCollection<StoreProductInfo>>();
            // GroupBy yields groups in the order their keys first appear, so the first product's
            // category is already the first group.
            var itemGroups = storeProducts.GroupBy(p => p.Category);
            var firstCategory = storeProducts.FirstOrDefault()?.Category;//优先级顺序

            foreach (var itemGroup in itemGroups)
            {
                // BasePrice is the formatted price text, so the order is a string comparison; for
                // example, a price shown as 10.00 sorts before one shown as 9.99.
                var groups = itemGroup.OrderBy(p => p.BasePrice);//优先级排序
                if (groups != null)
                {
                    productGroup.Add(groups.ToObservableCollection());
                    if (itemGroup.Key == firstCategory && productGroup.Count > 1)
                    {
                        productGroup.Move(productGroup.Count - 1, 0);//交换位置
                    }
                }
            }

            Logger.Instance.Info("LanguageIAP", "ProductsGroup", "End");
            return productGroup;
        }

        /// <summary>
        /// 获取购买Id
        /// </summary>
        /// <returns>purchaseid</returns>
        public async Task<string> GetPurchaseIdAsync()
        {
            var userToken = "<STORE_PURCHASE_SERVICE_TOKEN>";
            // Asks the Store for a customer purchase id, using the token on the line above as the
            // service ticket and the fixed publisher user id string.
            return await _storeContext.GetCustomerPurchaseIdAsync(userToken, "LanguageAssist");
        }

        /// <summary>
        /// 获取Collectionsid
        /// </summary>
        /// <param name="storeId">用户令牌</param>
        /// <returns>collectionid</returns>
        public async Task<string> GetCollectionIdAsync(string storeId)
        {
            // The parameter is passed to the Store as the service ticket, and a null argument
            // falls back to the fixed token.
            var userToken = storeId ?? "<STORE_COLLECTIONS_SERVICE_TOKEN>";
            return await this._storeContext.GetCustomerCollectionsIdAsync(userToken, "LanguageAssist");
        }

        /// <summary>
        /// Get AppInfo
        /// </summary>
        /// <returns>StoreProduct</returns>
        public async Task<StoreProduct> GetAppInfoAsync()
        {
            // A null query result yields null; otherwise the product for the running app is
            // returned, even when the query reported an error.
            var result = await _storeContext.GetStoreProductForCurrentAppAsync();
            return result?.Product;
        }

        /// <summary>
        /// 获取指定商品信息
        /// </summary>
        /// <param name="productKind">商品类型</param>
        /// <param name="storeIds">商品Id</param>
        /// <returns>商品集合</returns>
        public async Task<List<StoreProduct>> GetProductInfoAsync(ProductKind productKind, string[] storeIds)
        {
            // The ProductKind flags are turned into Store kind strings, and only the listed store
            // ids are queried.
            var productKinds = this.GetProductKinds(productKind);
            var queryResult = await this._storeContext.GetStoreProductsAsync(productKinds, storeIds);

            // Any extended error returns null instead of a partial list.
            if (queryResult.ExtendedError != null)
            {
                return null;
            }

            List<StoreProduct> products = new List<StoreProduct>();
            foreach (var item in queryResult.Products)
            {
                var product = item.Value;
                if (product != null)
                {
                    products.Add(product);
                }
            }

            return products;
        }

        /// <summary>
        /// 获取已经购买的商品
        /// </summary>
        /// <param name="productKind">商品类型</param>
        /// <returns>已经购买的商品</returns>
        public async Task<List<StoreProduct>> GetUserCollectionAsync(ProductKind productKind)
        {
            var productKinds = this.GetProductKinds(productKind);
            // Returns the add-ons the current user owns that match the requested kinds, with null
            // entries dropped and null returned on an extended error.
            var queryResult = await this._storeContext.GetUserCollectionAsync(productKinds);

            if (queryResult.ExtendedError != null)
            {
                return null;
            }

            List<StoreProduct> products = new List<StoreProduct>();
            foreach (var item in queryResult.Products)
            {
                var product = item.Value;
                if (product != null)
                {
                    products.Add(product);
                }
            }

            return products;
        }

        /// <summary>
        /// 获取License
        /// </summary>
        /// <returns>多个License</returns>
        public async Task<List<StoreLicense>> GetLicenseInfoAsync()
        {
            var appLicense = await this._storeContext.GetAppLicenseAsync();
            if (appLicense == null)
            {
                return null;
            }

            List<StoreLicense> storeLicenses = new List<StoreLicense>();
            // Every add-on license is collected, including inactive ones; a caller that needs only
            // active licenses must check IsActive itself.
            foreach (var license in appLicense.AddOnLicenses)
            {
                var storeLicense = license.Value;
                if (storeLicense != null)
                {
                    storeLicenses.Add(storeLicense);
                }
            }

            return storeLicenses;
        }

        /// <summary>
        /// 上报已购买商品
        /// </summary>
        /// <param name="addOnStoreId">商品Id</param>
        /// <param name="quantity">数量</param>
        /// <param name="trackingId">Guid</param>
        /// <returns>是否成功</returns>
        public async Task<bool> ConsumeAddOnAsync(string addOnStoreId, uint quantity, Guid trackingId = default)
        {
            // A default GUID is replaced with a new one, so each call reports a separate
            // fulfilment unless the caller supplies its own tracking id.
            if (trackingId.Equals(default(Guid)))
            {
                trackingId = Guid.NewGuid();
            }

            var storeResult = await this._storeContext.ReportConsumableFulfillmentAsync(addOnStoreId, quantity, trackingId);
            // An extended error returns false before the status is examined.
            if (storeResult.ExtendedError != null)
            {
                return false;
            }

            // Only Succeeded yields true; every other status, including ones not listed, yields
            // false.
            switch (storeResult.Status)
            {
                case StoreConsumableStatus.Succeeded:
                    return true;

                case StoreConsumableStatus.InsufficentQuantity:
                    return false;

                case StoreConsumableStatus.NetworkError:
                    return false;

                case StoreConsumableStatus.ServerError:
                    return false;
            }

            return false;
        }

        /// <summary>
        /// 获取可消耗商品的剩余数量。
        /// </summary>
        /// <param name="addOnStoreId">商品id</param>
        /// <returns>剩余数量。</returns>
        public async Task<uint> GetRemainingBalance(string addOnStoreId)
        {
            // A blank id returns 0 without calling the Store, and so does an extended error.
            if (string.IsNullOrWhiteSpace(addOnStoreId))
            {
                return default;
            }

            var storeResult = await _storeContext.GetConsumableBalanceRemainingAsync(addOnStoreId);
            if (storeResult.ExtendedError != null)
            {
                return default;
            }

            switch (storeResult.Status)
            {
                case StoreConsumableStatus.Succeeded:
                    break;

                case StoreConsumableStatus.InsufficentQuantity:
                    break;

                case StoreConsumableStatus.NetworkError:
                    break;

                case StoreConsumableStatus.ServerError:
                    break;
            }

            // When there is no extended error, BalanceRemaining is returned whatever the status
            // is.
            return storeResult.BalanceRemaining;
        }

        /// <summary>
        /// 设置订阅商品信息，InitializeWithWindow 是针对win32进程的，不能在UWP中使用
        /// </summary>
        /// <param name="subscriptionStoreId"></param>
        /// <returns></returns>
        public async Task<bool> SetupSubscriptionInfoAsync(string subscriptionStoreId)
        {
            // An active license whose SKU id starts with the given id means true at once;
            // otherwise the result depends on whether the durable add-on can be found.
            var isSubscribed = await this.CheckIfUserHasSubscriptionAsync(subscriptionStoreId);
            if (isSubscribed)
            {
                return true;
            }

            var subscriptionProduct = await this.GetSubscriptionProductAsync(subscriptionStoreId);
            if (subscriptionProduct == null)
            {
                return false;
            }

            var isTrial = subscriptionProduct.Skus[0].SubscriptionInfo.HasTrialPeriod;
            return true;
        }

        /// <summary>
        /// 订阅商品信息
        /// </summary>
        public async Task GetSubscriptionsInfoAsync()
        {
            // Queries the durable add-ons associated with the app and visits the billing period
            // unit and length of each subscription SKU, keeping them only in locals.
            var productKinds = this.GetProductKinds(ProductKind.Durable);
            var queryResult = await this._storeContext.GetAssociatedStoreProductsAsync(productKinds);
            if (queryResult.ExtendedError != null)
            {
                return;
            }

            foreach (var item in queryResult.Products)
            {
                foreach (var sku in item.Value.Skus)
                {
                    if (sku.IsSubscription)
                    {
                        var subscriptionUnit = sku.SubscriptionInfo.BillingPeriodUnit;
                        var subscriptionLength = sku.SubscriptionInfo.BillingPeriod;
                    }
                }
            }
        }

        /// <summary>
        /// 检查用户是否购买了包含指定速记号子串的订阅。
        /// </summary>
        /// <param name="subscriptionStoreId">订阅商品id</param>
        /// <returns>bool值。</returns>
        public async Task<bool> CheckIfUserHasSubscriptionAsync(string subscriptionStoreId)
        {
            // Matching is by prefix, so an id ABC matches an active SKU id ABC/0010; an empty id
            // matches any active add-on license.
            var appLicense = await this._storeContext.GetAppLicenseAsync();
            foreach (var item in appLicense.AddOnLicenses)
            {
                if (item.Value.SkuStoreId.StartsWith(subscriptionStoreId) && item.Value.IsActive)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 获取订阅商品
        /// </summary>
        /// <param name="subscriptionStoreId">订阅商品编号</param>
        /// <returns>订阅商品</returns>
        private async Task<StoreProduct> GetSubscriptionProductAsync(string subscriptionStoreId)
        {
            // Performs a linear search for an exact StoreId match among the associated durable
            // add-ons, returning null on a query error or when nothing matches.
            var productKinds = this.GetProductKinds(ProductKind.Durable);
            var queryResult = await this._storeContext.GetAssociatedStoreProductsAsync(productKinds);

            if (queryResult.ExtendedError != null)
            {
                return null;
            }

            foreach (var item in queryResult.Products)
            {
                var product = item.Value;
                if (product.StoreId == subscriptionStoreId)
                {
                    return product;
                }
            }

            return null;
        }

        /// <summary>
        /// 展示购买界面
        /// </summary>
        /// <param name="storeProduct">商品信息</param>
        /// <returns></returns>
        public async Task PromptUserToPurchaseAsync(StoreProduct storeProduct)
        {
            // Shows the Store purchase dialog for the given product; the caller gets no status
            // back, so the outcome has to be read from the Store afterwards.
            StorePurchaseResult PurchaseResult = await storeProduct.RequestPurchaseAsync();

            string extendedError = String.Empty;
            if (PurchaseResult.ExtendedError != null)
            {
                // The error message is captured here but stays local, and none of the status
                // branches below acts on it.
                extendedError = PurchaseResult.ExtendedError.Message;
            }

            switch (PurchaseResult.Status)
            {
                case StorePurchaseStatus.AlreadyPurchased:
                    break;

                case StorePurchaseStatus.Succeeded:
                    break;

                case StorePurchaseStatus.NotPurchased:
                    break;

                case StorePurchaseStatus.NetworkError:
                    break;

                case StorePurchaseStatus.ServerError:
                    break;
            }
        }
    }
}
