// Stands in for Stan's Assets' iCloud key-value store (SA.iOS.Foundation). There is no iCloud here: the store
// holds no keys (lookups give null) and never reports an outside change.
using SA.Foundation.Events;

namespace SA.iOS.Foundation
{
    public class ISN_NSStoreDidChangeExternallyNotification
    {
    }

    public class ISN_NSKeyValueObject
    {
        public string Key { get; }
        public string StringValue { get; }
    }

    public static class ISN_NSUbiquitousKeyValueStore
    {
        private static readonly SA_iEvent<ISN_NSStoreDidChangeExternallyNotification> storeDidChange =
            new SA_iEvent<ISN_NSStoreDidChangeExternallyNotification>();

        public static SA_iEvent<ISN_NSStoreDidChangeExternallyNotification> StoreDidChangeExternallyNotification
        {
            get { return storeDidChange; }
        }

        public static bool Synchronize() { return true; }

        public static ISN_NSKeyValueObject KeyValueStoreObjectForKey(string key) { return null; }
    }
}
