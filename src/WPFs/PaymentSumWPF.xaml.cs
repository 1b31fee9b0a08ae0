/*
 * Window for entering a payment sum. OK stores the parsed value in the static
 * RENVOTROPaymentProcessor.PaymentSum and closes; Cancel closes without touching that value.
 */
using LormeDor.Plugins.CalleLio.iiko;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using System.Windows;

namespace LormeDor.Plugins.CalleLio.WPFs
{
    public partial class PaymentSumWPF : Window
    {
        public (IViewManager, IReceiptPrinter) vm { get; set; }
        public PaymentSumWPF((IViewManager, IReceiptPrinter) obj)
        {
            InitializeComponent();
            vm = obj;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
            PluginContext.Log.Info($"Cancel RENVOTRO payment");
        }

        private void Keyboard(object sender, RoutedEventArgs e)
        {
            // Opens the Windows on-screen keyboard through cmd; the sysnative path reaches the
            // 64-bit system folder when the process runs as 32-bit.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = @"c:\windows\sysnative\cmd.exe",
                Arguments = @"/k start osk && exit",
                CreateNoWindow = true,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
            });
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Parsing uses the current culture, and text that does not parse sets the sum to 0
            // rather than keeping the old value.
            if (decimal.TryParse(paymentSumBox.Text, out decimal parsedValue))
            {
                RENVOTROPaymentProcessor.PaymentSum = parsedValue;
            }
            else
            {
                RENVOTROPaymentProcessor.PaymentSum = 0;
            }

            Close();
        }
    }
}
