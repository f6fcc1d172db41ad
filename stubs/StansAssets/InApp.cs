// Stands in for Stan's Assets' in-app purchase layers: the cross-platform client (SA.CrossPlatform.InApp), the
// Google Play billing inventory and product settings (SA.Android, SA.Android.Vending.Billing) and the App Store
// receipt (SA.iOS.StoreKit). Instead of a store: Connect succeeds and lists the products the game registered in
// AN_Settings, all active at one plain price; every payment answers Failed (unpaid) unless a test called
// UM_InAppService.SucceedNextPurchase() first. Succeeded purchases are the inventory, kept in
// <save folder>/billing.txt (one "productId<TAB>time<TAB>token" line each).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SA.Android;
using SA.Android.Vending.Billing;
using SA.Foundation;
using SA.Foundation.Templates;
using UnityEngine;

namespace SA.CrossPlatform.InApp
{
    public enum UM_TransactionState
    {
        Purchased,
        Failed,
        Restored,
        Deferred
    }

    public class UM_iProduct
    {
        internal UM_iProduct(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public bool IsActive { get { return true; } }
        public string Price { get { return "$0.99"; } }
        public string PriceCurrencyCode { get { return "USD"; } }
        /// <summary>
        /// 990000 micros is the $0.99 above, at one million micros per unit; a real store fills all
        /// four price fields from the product's listing.
        /// </summary>
        public long PriceInMicros { get { return 990000; } }
    }

    public class UM_iTransaction
    {
        internal UM_iTransaction(string id, string productId, UM_TransactionState state, SA_Error error, long timestamp)
        {
            Id = id;
            ProductId = productId;
            State = state;
            Error = error;
            Timestamp = timestamp;
        }

        public string Id { get; }
        public string ProductId { get; }
        public UM_TransactionState State { get; }
        public SA_Error Error { get; }
        public long Timestamp { get; }
    }

    public interface UM_iTransactionObserver
    {
        void OnTransactionUpdated(UM_iTransaction transaction);
        void OnRestoreTransactionsComplete(SA_Result result);
    }

    public class UM_iInAppClient
    {
        private UM_iTransactionObserver observer;
        private readonly List<UM_iProduct> products = new List<UM_iProduct>();
        private int transactionCount;
        internal bool succeedNext;

        public List<UM_iProduct> Products { get { return products; } }

        public void SetTransactionObserver(UM_iTransactionObserver observer)
        {
            this.observer = observer;
        }

        // Lists what the game registered in AN_Settings; answers on the next frame.
        public void Connect(Action<SA_Result> callback)
        {
            products.Clear();
            foreach (var product in AN_Settings.Instance.InAppProducts)
                if (products.Find(p => p.Id == product.ProductId) == null)
                    products.Add(new UM_iProduct(product.ProductId));
            SA_Later.NextFrame(() => callback(new SA_Result()));
        }

        public void AddPayment(string productId)
        {
            bool paid = succeedNext;
            succeedNext = false;
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            string id = "transaction-" + (++transactionCount);
            UM_iTransaction transaction;
            if (paid)
            {
                AN_Billing.Record(new AN_Purchase(productId, now, "token-" + transactionCount));
                transaction = new UM_iTransaction(id, productId, UM_TransactionState.Purchased, null, now);
            }
            else
            {
                transaction = new UM_iTransaction(id, productId, UM_TransactionState.Failed, new SA_Error(1, "Payment not made"), now);
            }
            SA_Later.NextFrame(() =>
            {
                if (observer != null) observer.OnTransactionUpdated(transaction);
            });
        }

        /// <summary>
        /// Does nothing here, whereas the library's client tells the store that the transaction is
        /// finished.
        /// </summary>
        public void FinishTransaction(UM_iTransaction transaction) { }
    }

    public static class UM_InAppService
    {
        private static UM_iInAppClient client = new UM_iInAppClient();

        public static UM_iInAppClient Client { get { return client; } }

        // A new start of the game begins unconnected, with no observer and no purchase made to succeed.
        static UM_InAppService()
        {
            EngineHost.Restarted += () => client = new UM_iInAppClient();
        }

        // For tests only: the next AddPayment answers Purchased instead of Failed.
        public static void SucceedNextPurchase()
        {
            client.succeedNext = true;
        }
    }
}

namespace SA.Android
{
    public class AN_Settings
    {
        private static readonly AN_Settings instance = new AN_Settings();

        public static AN_Settings Instance { get { return instance; } }

        public List<AN_Product> InAppProducts { get; set; } = new List<AN_Product>();
    }
}

namespace SA.Android.Vending.Billing
{
    public enum AN_ProductType
    {
        CONSUMABLE
    }

    public class AN_Product
    {
        /// <summary>
        /// The type argument is dropped here, so IsConsumable stays false even for CONSUMABLE; the
        /// library's product keeps the type it is given.
        /// </summary>
        public AN_Product(string productId, AN_ProductType type)
        {
            ProductId = productId;
        }

        public string ProductId { get; set; }
        public string Title { get; set; }
        public string Price { get; set; }
        public bool IsConsumable { get; set; }
    }

    public class AN_Purchase
    {
        internal AN_Purchase(string productId, long purchaseTime, string token)
        {
            ProductId = productId;
            PurchaseTime = purchaseTime;
            Token = token;
        }

        public string ProductId { get; }
        public long PurchaseTime { get; }
        public string Token { get; }
    }

    public class AN_Inventory
    {
        internal AN_Inventory(List<AN_Purchase> purchases)
        {
            Purchases = purchases;
        }

        public List<AN_Purchase> Purchases { get; }
        public List<AN_Product> Products { get { return AN_Settings.Instance.InAppProducts; } }

        public bool IsProdcutPurchased(string productId)
        {
            return GetPurchaseByProductId(productId) != null;
        }

        public AN_Purchase GetPurchaseByProductId(string productId)
        {
            return Purchases.Find(p => p.ProductId == productId);
        }
    }

    public static class AN_Billing
    {
        private static string FilePath { get { return Path.Combine(EngineHost.SaveDir, "billing.txt"); } }

        // Read from the save folder each time, so it is what was bought there.
        public static AN_Inventory Inventory
        {
            get
            {
                var purchases = new List<AN_Purchase>();
                if (File.Exists(FilePath))
                {
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        var parts = line.Split('\t');
                        if (parts.Length == 3)
                            purchases.Add(new AN_Purchase(parts[0], long.Parse(parts[1], CultureInfo.InvariantCulture), parts[2]));
                    }
                }
                return new AN_Inventory(purchases);
            }
        }

        internal static void Record(AN_Purchase purchase)
        {
            Directory.CreateDirectory(EngineHost.SaveDir);
            File.AppendAllText(FilePath, purchase.ProductId + "\t" + purchase.PurchaseTime.ToString(CultureInfo.InvariantCulture) + "\t" + purchase.Token + "\n");
        }
    }
}

namespace SA.iOS.StoreKit
{
    public class ISN_SKAppStoreReceipt
    {
        // There is no App Store here, so the receipt is empty.
        public string AsBase64String { get { return ""; } }
    }

    public static class ISN_SKPaymentQueue
    {
        public static ISN_SKAppStoreReceipt AppStoreReceipt { get { return new ISN_SKAppStoreReceipt(); } }
    }
}
