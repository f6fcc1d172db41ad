using System;
using System.Collections.Generic;
using DG.Tweening;
using SA.Android;
using SA.Android.Vending.Billing;
using SA.CrossPlatform.InApp;
using SA.Foundation.Templates;
using SA.iOS.StoreKit;
using UnityEngine;

namespace AlvoRo
{
    public class ShopHandler : Singleton<ShopHandler>
    {
        private class ProductInfo
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public double Price { get; set; }
            public string Currency { get; set; }
            public string FullPrice { get; set; }
        }
        public static DSTransactionObserver observer;

         private static List<ProductInfo> serverInApps;

        public const string ProductEnergy = "com.talrinix.alvoro.energy";

        private List<ProductDescription> configProducts;

        private bool inited;
        private static bool productsReceived;
        public bool pricesAquired
        {
            get { return productsReceived && serverInApps.Count > 0; }
        }

        public ShopHandler()
        {
            serverInApps = new List<ProductInfo>();
            Debug.Log("!!!  ShopHandler() -------------------");
            
        }

        public void SetupPurchaseCallbacks()
        {
            Debug.Log("(SetupPurchaseCallbacks)");
            AddProducts();
            
             if (observer == null )
            {
                observer = new DSTransactionObserver();
            }

             UM_InAppService.Client.SetTransactionObserver(observer);

            UM_InAppService.Client.Connect((result) => {
                Debug.Log("Connect result.IsSucceeded: " + result.IsSucceeded);
            if (result.IsSucceeded)
            {
                Debug.Log("AN_Billing.Inventory.Purchases.Count: " + AN_Billing.Inventory.Purchases.Count );
                Debug.Log("AN_Billing.Inventory.Products.Count: " + AN_Billing.Inventory.Products.Count );

            foreach(var purchase in AN_Billing.Inventory.Purchases)
            {
                if (purchase.ProductId == ProductEnergy)
                {
                DSPopup.CreateSystem("Already bought!!!", ProductEnergy, true);
                        PlayerProfile.EndlessEnergy = true;
                        PlayerProfile.AdsLocked = true;
                }
            }  

            foreach(var product in AN_Billing.Inventory.Products)
            {
                Debug.Log("product.ProductId" + product.ProductId + " " + product.Price);
                Debug.Log("----------------------------------------------------");
            }            

            
                    OnBillingConnected(result);
            } else {
                Debug.Log("Billing service connection failed: " + result.Error.FullMessage);
            }
            });

            inited = true;
        }

        private void AddProducts()
        {
            AN_Settings settings = AN_Settings.Instance;
            settings.InAppProducts.Clear();
            configProducts = Store.Instance.GetProducts();
             AN_Product pr = new AN_Product(ShopHandler.ProductEnergy, AN_ProductType.CONSUMABLE);
            
            pr.Title = "Energy";
            pr.IsConsumable = false;

            settings.InAppProducts = new List<AN_Product>();
            
            settings.InAppProducts.Add(pr);            


            foreach (var description in configProducts)
                if (Store.isPresented(description.inapp))
                {
                    AN_Product product = new AN_Product(description.inapp, AN_ProductType.CONSUMABLE);
                    product.Price = "";

                    product.Title = description.key;
                    settings.InAppProducts.Add(product);
                }

            foreach (var offer in Offers.Instance.offerInfos)
            {
                Offers.OfferInfo info = offer;
                AN_Product product = new AN_Product(info.inapp, AN_ProductType.CONSUMABLE);
                product.Price = "";
                
                product.Title = info.mercType.ToString();
                settings.InAppProducts.Add(product);
            }
        }

        private static void OnBillingConnected(SA_Result result)
        {
            Debug.Log("OnBillingConnected result.IsSuccess " + result.IsSucceeded);
            serverInApps = new List<ProductInfo>();
            productsReceived = true;
            foreach (var product in UM_InAppService.Client.Products)
            {
                ProductInfo info = new ProductInfo();
                info.Name = product.Id;
                info.Currency = product.PriceCurrencyCode;
                info.Price = product.PriceInMicros / 1000000f;
                info.FullPrice = product.Price;
                serverInApps.Add(info);
            }
            Singleton<ShopHandler>.Instance.Init();
        }

        public void Init()
        {
            Debug.Log("!!!  ShopHandler Init   --  получены ли цены? : " + Singleton<ShopHandler>.Instance.pricesAquired);            
            RestorePurchases();
        }

        public static void RestorePurchases()
        {
            if (!InternetChecker.InternetIsON)
                return;

            if (AN_Billing.Inventory.IsProdcutPurchased(ProductEnergy))
            {
                PlayerProfile.EndlessEnergy = true;
                PlayerProfile.AdsLocked = true;
                    
            }
        }

        public string GetProductCost(string productName)
        {
            foreach (var pr in UM_InAppService.Client.Products)
            {
                if (pr.Id == productName)
                {
                    if (!pr.IsActive)
                    {
                        return String.Empty;
                    }
                }
            }

            if (serverInApps == null || serverInApps.Count == 0)
                return String.Empty;            

            ProductInfo info = serverInApps.Find(p => p.Name == productName);
            if (info != null)
            {
                return info.FullPrice;
            }
            return String.Empty;
        }

        public void PurchaseEndlessEnergy()
        {
            UM_iProduct um_prod = UM_InAppService.Client.Products.Find(p => p.Id == ProductEnergy);
            PurchaseProduct(um_prod);
        }
        
        public void ConsumeEndlessEnergy()
        {
           foreach(AN_Purchase purchase in AN_Billing.Inventory.Purchases)
                {
                if (purchase.ProductId == ProductEnergy)
                {
                    string des = purchase.ProductId + " сейчас будет поглощен. (покупка навсегда пропадет из аккаунта)";
                    DSPopup.CreateSystem("Attenton", des, true);                         
                }
            }
        }

        public void PurchaseInappByDescription(ProductDescription description)
        {
            Debug.Log("!!! ShopHandler::PurchaseProduct() <" + description.inapp + ">");

            ProductInfo info = serverInApps.Find(p => p.Name == description.inapp);
            if (info == null)
            {
                Debug.LogErrorFormat("ShopHandler: product with id '{0}' not exist.   Editor?", description.inapp);
                return;
            }

            UM_iProduct um_prod = UM_InAppService.Client.Products.Find(p => p.Id == description.inapp);
            PurchaseProduct(um_prod);
        }
        
        public void PurchaseInappByOfferInfo(Offers.OfferInfo info)
        {
            Debug.Log("!!! ShopHandler::PurchaseProduct() <" + info.inapp + ">");

            ProductInfo product = serverInApps.Find(p => p.Name == info.inapp);
            if (product == null)
            {
                Debug.LogErrorFormat("ShopHandler: product with id '{0}' not exist. Editor?", info.inapp);
                return;
            }

            UM_iProduct um_prod = UM_InAppService.Client.Products.Find(p => p.Id == product.Name);
            PurchaseProduct(um_prod);
        }

        private void PurchaseProduct(UM_iProduct um_prod)
        {
            UM_InAppService.Client.AddPayment(um_prod.Id);
        }

        public Action extraCallbackOnCancel;
        public Action extraCallbackOnPurchase;
        public Action extraCallbackOnConsume;
    
        
        
        public static void OnProductPurchaseResult(UM_iTransaction transaction, bool success)
        {
            if (success)
            {
                DSPopup.CreateSystem("Product Purchased", transaction.ProductId + "\n OrderId: ", false);
                int USD;
                Offers.OfferInfo offer = Offers.Instance.GetOfferByInapp(transaction.ProductId);
                ProductDescription description = Store.Instance.GetProductDescriptionByInapp(transaction.ProductId);
                USD = Math.Max(
                    offer.USD,
                    description.USD
                );

                if (Store.isPresented(transaction.ProductId))
                {
                    OnProcessingPurchasedProduct(transaction);
                    if (transaction.ProductId == ProductEnergy)
                        return;
                    
                    
                    IAPvalidator.Data data = new IAPvalidator.Data();
                    data.packageName = Application.identifier;
                    data.appID = "YOUR_APP_ID";
                    
                    
                    #if UNITY_ANDROID
                    validateAndroid(transaction, data, USD);
                    #endif
                    #if UNITY_IOS
                    validateIOS(transaction, data, USD);
                    #endif

                }
            }
            else
            {
                DSPopup.CreateSystem(transaction.Error.Code + ": Product Purchase Failed", transaction.Error.Message, true);
                if(transaction.Error.Code == 7)
                {
                    Debug.Log("ALREADY OWNED, NEED TO UPDATE");
                    DSPopup.CreateSystem("ALREADY OWNED", "NEED TO UPDATE " + transaction.Error.Code + " ..................................................... ", true);                    
                }

                if (Singleton<ShopHandler>.Instance.extraCallbackOnCancel != null)
                {
                    Debug.Log("extraCallbackOnCancel");
                    Singleton<ShopHandler>.Instance.extraCallbackOnCancel.Invoke();
                }

                DOVirtual.DelayedCall(1.0f, RestorePurchases);
            }
        }

       private static void validateIOS(UM_iTransaction transaction, IAPvalidator.Data data, int USD)
       {
           string currency = "";
           double price = 0;
           ISN_SKAppStoreReceipt appStoreReceipt = ISN_SKPaymentQueue.AppStoreReceipt;
           data.storeID = IAPvalidator.StoreID.AppleAppStore;
           data.timeUTC = (IAPvalidator.ToUnixTime(DateTime.Now)).ToString();
           data.productID = transaction.ProductId;
           data.transactionReceipt = appStoreReceipt.AsBase64String;
           data.sandbox = false;

           data.cb = delegate(IAPvalidator.Result result, string productId)
           {
               DSPopup.CreateSystem("TALRINIX VALUDATION RESULT", result.ToString() + "\nToken:" + data.transactionReceipt, true);
               switch (result)
               {
                   case IAPvalidator.Result.SUCCESS:

                       foreach (var info in serverInApps)
                       {
                           if (info.Name == transaction.ProductId)
                           {
                               currency = info.Currency;
                               price = info.Price;
                           }
                       }

                       if(transaction.ProductId != ProductEnergy)
                       {
                           Analytics.AnalyticsWrapper.Instance.LogPurchase(transaction.ProductId, 1, USD, price, currency,
                            data.token);
                       }
                       
                        PlayerProfile.AdsLocked = true;


                       break;
               }
           };

           IAPvalidator.Instance().Validate(data);
       }

       private static void validateAndroid(UM_iTransaction transaction, IAPvalidator.Data data, int USD)
       {
           string currency = "";
           double price = 0;
           AN_Purchase androidPurchase = AN_Billing.Inventory.GetPurchaseByProductId(transaction.ProductId);

           data.timeUTC = androidPurchase.PurchaseTime.ToString();
           data.productID = androidPurchase.ProductId;
           data.token = androidPurchase.Token;
           data.storeID = IAPvalidator.StoreID.GooglePlayStore;

           data.cb = delegate(IAPvalidator.Result result, string productId)
           {
               DSPopup.CreateSystem("TALRINIX VALUDATION RESULT", result.ToString() + "\nToken:" + data.token, true);
               switch (result)
               {
                   case IAPvalidator.Result.SUCCESS:

                       foreach (var info in serverInApps)
                       {
                           if (info.Name == transaction.ProductId)
                           {
                               currency = info.Currency;
                               price = info.Price;
                           }
                       }

                       if(transaction.ProductId != ProductEnergy)
                       {
                           Analytics.AnalyticsWrapper.Instance.LogPurchase(transaction.ProductId, 1, USD, price, currency,
                            data.token);
                       }
                   

                       PlayerProfile.AdsLocked = true;


                       break;
               }
           };

           IAPvalidator.Instance().Validate(data);
       }

        public static void OnProcessingPurchasedProduct(UM_iTransaction transaction)
        {
            Debug.Log("OnProcessingPurchasedProduct purchase.SKU " + transaction.ProductId);
            if(Singleton<ShopHandler>.Instance.extraCallbackOnPurchase != null)
            {
                Singleton<ShopHandler>.Instance.extraCallbackOnPurchase.Invoke();
            }

            if (transaction.ProductId == ProductEnergy)
            {
                RestorePurchases();
                return;
            }

            ConsumeProduct(transaction);
        }

        private static void ConsumeProduct(UM_iTransaction transaction)
        {
            Debug.Log("ConsumeProduct " + transaction.ProductId);
            ConsumeProduct(transaction.ProductId);
            UM_InAppService.Client.FinishTransaction(transaction);
        }

        private static void ConsumeProduct(string productID)
        {
            ProductDescription description = Store.Instance.GetProducts().Find(p => p.inapp == productID);
            Singleton<ShopHandler>.Instance.processProduct(description);

            Offers.OfferInfo info = Offers.Instance.offerInfos.Find(p => p.inapp == productID);
            Singleton<ShopHandler>.Instance.processProduct(info);

            Singleton<CloudSaver>.Instance.Save();
            if(Singleton<ShopHandler>.Instance.extraCallbackOnConsume != null)
                Singleton<ShopHandler>.Instance.extraCallbackOnConsume.Invoke();
        }

        private void processProduct(ProductDescription product)
        {
            if (product.inapp == null) return;
            Debug.Log(product.productType + "+" + product.productCount);

            if (product.productType == ProductTypes.Credits)
            {
                Singleton<Credits>.Instance.Value += product.productCount;
            }
            else if (product.productType == ProductTypes.Dna)
            {
                Singleton<DNAs>.Instance.Value += product.productCount;
            }
            else if (product.productType == ProductTypes.Case)
            {
                PlayerProfile.PremuimGoldBoxes += product.productCount;
                Singleton<GlobalInventory>.Instance.GoldBoxes += product.productCount;
                SingletonMonoBehaviour<SoundManager>.Instance.GoldboxOpen();
            }
        }

        private void processProduct(Offers.OfferInfo info)
        {
            if (info.inapp == null) return;
            Singleton<Credits>.Instance.Value += info.credits;
            Singleton<Mercenaries>.Instance.increaseExpForMercType(info.mercType, info.exp);
            Singleton<GlobalInventory>.Instance.AddAmmo(info.ammoType, info.ammoCount);

            foreach (var weapon in info.weaponsCounts)
            {
                Singleton<GlobalInventory>.Instance.AddWeapon(weapon.X, false, weapon.Y);
            }
            Singleton<GlobalInventory>.Instance.SaveWeapon();
            Singleton<Timers>.Instance.setUnlockTime(info.mercType, DateTime.MinValue);
            
            Audio.PlaySound("UI/boost", SingletonMonoBehaviour<SoundManager>.Instance.SoundVolume);
        }
    }
}
