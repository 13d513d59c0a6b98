// Stand-in for Unity IAP billing: every purchase answers unpaid unless a test marked that product paid.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public static class StoreService
    {
        public static List<string> requested = new List<string>();
        static List<string> paid = new List<string>();

        public static void Purchase(string productId, Action<bool> done)
        {
            requested.Add(productId);
            bool ok = paid.Remove(productId);
            if (done != null)
                done(ok);
        }

        public static void MarkPaid(string productId)
        {
            paid.Add(productId);
        }
    }
}
