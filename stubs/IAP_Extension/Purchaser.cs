// Stand-in for the project's in-app purchaser over the app store: there is no store here, so every
// purchase comes back unpaid and nothing is bought.
using System.Collections.Generic;
using UnityEngine;

namespace IAP_Extension
{
    public class Purchaser : MonoBehaviour
    {
        private List<string> products = new List<string>();

        public void InitializePurchasing(List<string> productIds)
        {
            products = productIds;
        }

        public void BuyConsumable(string productId)
        {
            Debug.LogWarning("Purchase failed, unpaid: " + productId + (products.Contains(productId) ? "" : " (unknown product)"));
        }
    }
}
