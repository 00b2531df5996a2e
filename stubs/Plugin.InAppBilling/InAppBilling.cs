// Stand-in for the in-app billing plugin: the store answers that nothing was bought. Only a
// test's own call to AddPurchase records a purchase (ClearPurchases forgets them); app code never
// calls either.
namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
    }

    public class InAppBillingPurchaseException : Exception { }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task DisconnectAsync();
    }

    public class InAppBillingImplementation : IInAppBilling
    {
        private readonly List<InAppBillingPurchase> purchases = new();

        public Task<bool> ConnectAsync()
        {
            return Task.FromResult(true);
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            lock (purchases)
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(purchases.ToList());
        }

        public Task DisconnectAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// For tests only: records a purchase of the product.
        /// </summary>
        public void AddPurchase(string productId)
        {
            lock (purchases)
                purchases.Add(new InAppBillingPurchase { ProductId = productId });
        }

        /// <summary>
        /// For tests only: forgets every recorded purchase.
        /// </summary>
        public void ClearPurchases()
        {
            lock (purchases)
                purchases.Clear();
        }
    }

    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; } = new InAppBillingImplementation();
    }
}
