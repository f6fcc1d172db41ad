// Stands in for IAPvalidator, the client of the game maker's receipt-validation server, which cannot be had.
// Instead of posting the receipt, Validate always answers Result.REJECTED (never SUCCESS) through data.cb on the
// next frame, passing data.productID.
using System;
using UnityEngine;

public class IAPvalidator
{
    public enum StoreID
    {
        AppleAppStore,
        GooglePlayStore
    }

    public enum Result
    {
        SUCCESS,
        REJECTED
    }

    public class Data
    {
        public string packageName;
        public string appID;
        public string productID;
        public string timeUTC;
        public string token;
        public string transactionReceipt;
        public StoreID storeID;
        public bool sandbox;
        public Action<Result, string> cb;
    }

    private static readonly IAPvalidator instance = new IAPvalidator();

    private IAPvalidator() { }

    public static IAPvalidator Instance() { return instance; }

    public static long ToUnixTime(DateTime time)
    {
        return new DateTimeOffset(time.ToUniversalTime()).ToUnixTimeSeconds();
    }

    public void Validate(Data data)
    {
        Action tick = null;
        tick = () =>
        {
            EngineHost.FrameTick -= tick;
            if (data.cb != null) data.cb(Result.REJECTED, data.productID);
        };
        EngineHost.FrameTick += tick;
    }
}
