/*
 * Copies the PrintPurchaseOnPinPad setting into a purchase request as the string "1" when true and
 * "0" otherwise.
 */
using LormeDor.Plugins.CalleLio.TransactionsRequest;
using LormeDor.Plugins.CalleLio.Properties;

namespace LormeDor.Plugins.CalleLio
{
    public static class TransactionHelper
    {
        public static void SetPurchasePrintSettings(PurchaseRequest transaction)
        {
            transaction.PrintSettings = AppSettings.Default.PrintPurchaseOnPinPad ? "1" : "0";
        }
    }
}
