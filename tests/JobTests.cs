/*
 * Runs the plug-in's card payment, Z-report and start-and-stop paths end to end against the bridge
 * server on the loopback address. Results are read back from what FrontHost keeps: InfoForReports,
 * Printed, Messages, Log and the client's CurrentMessage. Payment builds a fresh front and client
 * and returns a pay action that makes the front's two calls in order. AppSettings.Default and
 * Host's bridge on port 5000, with its single card balance, are shared across tests, so every test
 * that changes a setting puts it back in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using Bridge;
using LormeDor.Plugins.CalleLio.iiko;
using LormeDor.Plugins.CalleLio.Properties;
using LormeDor.Plugins.CalleLio.Service;
using Resto.Front.Api;
using Resto.Front.Api.Exceptions;
using Xunit;

namespace LormeDor.Plugins.CalleLio.Tests
{
    // The payment and Z-report jobs sit behind the front's licence check, so these tests begin
    // behind it: the client and processors are made as the plug-in's constructor makes them.
    public class JobTests
    {
        /// <summary>An order, and a pay action that collects the data and pays a card sum of it as the front does.</summary>
        private static (FrontHost, WebSocketClient, Action<decimal>, PaymentDataContext) Payment()
        {
            var front = Host.NewFront();
            WebSocketClient.StartWS(out var ws);
            // The test expects the ECR number to be this open time as month, day, year, hour,
            // minute, second and hundredths digits, so the 450 ms become the final 45 of
            // 1213202615070945.
            var order = new Order { Number = 7, OpenTime = new DateTime(2026, 12, 13, 15, 7, 9, 450) };
            front.Orders.Add(order);
            var processor = new RENVOTROPaymentProcessor(ws);
            var context = new PaymentDataContext();
            void Pay(decimal sum)
            {
                // CollectData runs before every Pay, as on the front; the cashier and view manager
                // are null here.
                processor.CollectData(order.Id, Guid.Empty, null, front.ReceiptPrinter, null, context);
                // The front is passed as the operation service, so the slip lands in front.Printed
                // and messages land in front.Messages.
                processor.Pay(sum, order, new PaymentItem { Sum = sum }, Guid.NewGuid(), null, null, front, front.ReceiptPrinter, null, context);
            }
            return (front, ws, Pay, context);
        }

        [Fact]
        public void Approved_card_payment_of_part_of_the_bill_charges_that_part_reports_the_card_and_prints_the_slip()
        {
            var (front, _, pay, context) = Payment();

            pay(30.00m);

            // The bridge masks the 16-digit card as the first 6 digits, 16 - 10 = 6 stars and the
            // last 4 digits, and reports VISA because the number starts with 4.
            Assert.Equal(("476173******0119", "VISA"), context.InfoForReports.Single());
            var slip = front.Printed.Single().Elements().Select(element => element.Value).ToList();
            Assert.Contains(slip, line => line.StartsWith("AMOUNT ") && line.EndsWith(" 30.00"));
            Assert.Contains(slip, line => line.StartsWith("ECR NO ") && line.EndsWith(" 1213202615070945"));
        }

        [Fact]
        public void Declined_card_payment_fails_with_the_terminal_reply_and_prints_nothing()
        {
            var (front, _, pay, context) = Payment();

            // 5000.00 is above the 1000.00 that the shared bridge starts with, so the card is
            // declined whatever earlier tests have charged.
            var failure = Assert.Throws<PaymentActionFailedException>(() => pay(5000.00m));

            Assert.Contains("\"Status\":\"DECLINED\"", failure.Message);
            Assert.Empty(front.Printed);
            Assert.Empty(context.InfoForReports);
        }

        [Fact]
        public void Card_payment_with_no_terminal_result_within_the_configured_timeout_fails()
        {
            // A separate bridge with a two-second card delay, so its APPROVED reply is expected
            // only after Pay has given up.
            new BridgeServer(5002, 1000.00m, TimeSpan.FromSeconds(2)).Start();
            var (address, paymentTimeout) = (AppSettings.Default.Address, AppSettings.Default.PaymentTimeout);
            AppSettings.Default.Address = "ws://localhost:5002/messages";
            AppSettings.Default.PaymentTimeout = 1;
            try
            {
                var (front, ws, pay, _) = Payment();

                var failure = Assert.Throws<PaymentActionFailedException>(() => pay(30.00m));

                Assert.Equal("Timeout issue, try again!", failure.Message);
                Assert.Empty(front.Printed);
                // The late APPROVED still reaches the client, so the bridge charged the card
                // although Pay failed and nothing was printed.
                Host.WaitFor(() => ws.CurrentMessage.Contains("APPROVED"));
            }
            finally
            {
                AppSettings.Default.Address = address;
                AppSettings.Default.PaymentTimeout = paymentTimeout;
            }
        }

        [Fact]
        public void Z_report_settles_the_terminal_batch_first()
        {
            Host.NewFront();
            WebSocketClient.StartWS(out var ws);

            new ChequeTaskProcessor(ws).BeforeZReport(null, 0, null, null);

            // The bridge sends WRITE_SUCCESS before the reconciliation result, so the wait is for
            // the APPROVED reconciliation reply itself.
            Host.WaitFor(() => ws.CurrentMessage.Contains("\"Operation\":\"RECONCILIATION\",\"Status\":\"APPROVED\""));
        }

        [Fact]
        public void Plugin_starts_behind_the_licence_resets_orders_cash_on_session_close_and_stops()
        {
            var front = Host.NewFront();
            var ordersCash = Path.Combine(front.GetDataStorageDirectoryPath(), "ordersCash.json");
            File.WriteAllText(ordersCash, "{\"cash\":12.50}");

            var plugin = new RENVOTROPlugin();
            Assert.False(front.ShutdownRequested);
            // The licence refusal is logged rather than thrown: the plug-in does not ask to be
            // shut down and still adds its menu button.
            Assert.Contains(front.Log.Lines, line => line.Contains("ERROR The plug-in's licence module is not licensed"));
            Assert.Single(front.PluginsMenu);

            front.CloseCafeSession();
            // Closing the cafe session rewrites the seeded 12.50 file to a single newline.
            Assert.Equal(Environment.NewLine, File.ReadAllText(ordersCash));

            plugin.Dispose();
            // Dispose unsubscribes from CafeSessionClosing and removes the menu button it added.
            Assert.False(front.CafeSessionClosingHasObservers);
            Assert.Empty(front.PluginsMenu);
        }

        [Fact]
        public void Plugin_without_the_bridge_asks_to_be_shut_down()
        {
            var front = Host.NewFront();
            // No bridge listens on port 5001, so the plug-in cannot open its socket.
            AppSettings.Default.Address = "ws://localhost:5001/messages";
            try
            {
                new RENVOTROPlugin().Dispose();
            }
            finally
            {
                // This restores the fixed address of Host's bridge, not a saved value.
                AppSettings.Default.Address = "ws://localhost:5000/messages";
            }

            Assert.True(front.ShutdownRequested);
            Assert.Contains("Error when trying to start websocket. Check the websocket settings in the config.", front.Messages);
        }
    }
}
