/*
 * Plugins-menu callback that builds the payment sum window on the shared WPF UI thread and shows
 * it topmost as a dialog. Dispatcher.Invoke blocks the caller until the window closes.
 */
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace LormeDor.Plugins.CalleLio.WPFs
{
    class ShowPaymentSumWPF
    {
        public static void ShowPopup((IViewManager, IReceiptPrinter) obj)
        {
            UiDispatcher.DispatcherCallback(() =>
            {
                var paymentSumPopup = new PaymentSumWPF(obj)
                {
                    AllowsTransparency = true,
                    Owner = null,
                    Topmost = true
                };
                paymentSumPopup.ShowDialog();
            });
        }
    }
}
