/*
 * Plugin entry point. The constructor opens the shared WebSocketClient and builds the payment
 * processor and the cheque task processor on it. It registers both with the front, together with a
 * cafe session closing handler and a plugins-menu button for entering a payment sum. Every
 * registration is pushed onto a stack that Dispose unwinds in reverse order.
 */
using LormeDor.Plugins.CalleLio.Service;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using Resto.Front.Api.Exceptions;
using LormeDor.Plugins.CalleLio.iiko;
using System.Net.WebSockets;
using LormeDor.Plugins.CalleLio.TransactionsRequest;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Attributes;
using LormeDor.Plugins.CalleLio.Properties;
using Resto.Front.Api.UI;
using System.IO;
using LormeDor.Plugins.CalleLio.WPFs;

namespace LormeDor.Plugins.CalleLio
{
    [PluginLicenseModuleId(21016318)]
    public class RENVOTROPlugin : IFrontPlugin
    {
        public static readonly string NotificationSender = "RENVOTRO_Plugin";
        /// <summary>
        /// Static and created once in the constructor; StartWS leaves it null and shuts the plugin
        /// down if connecting fails.
        /// </summary>
        private static WebSocketClient _ws;
        private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();
        private RENVOTROPaymentProcessor _paymentProcessor;
        private IChequeTaskProcessor _chequeProcessor;
        public static string ExternalData;

        public RENVOTROPlugin()
        {
            PluginContext.Log.Info("Start Plugin");
            // If a step throws, the error is logged and the later registrations are skipped; the
            // ones already pushed are still disposed by Dispose.
            try
            {
                WebSocketClient.StartWS(out _ws);
                _paymentProcessor = new RENVOTROPaymentProcessor(_ws);
                _chequeProcessor = new ChequeTaskProcessor(_ws);
                // The handler is passed the receipt printer and view manager as a tuple, but it
                // uses neither.
                _subscriptions.Push(PluginContext.Notifications.CafeSessionClosing.Subscribe(CloseCafeSession));
                _subscriptions.Push(PluginContext.Operations.AddButtonToPluginsMenu("RENVOTRO payment sum", ShowPaymentSumWPF.ShowPopup));
                _subscriptions.Push(PluginContext.Operations.RegisterPaymentSystem(_paymentProcessor, false));
                _subscriptions.Push(PluginContext.Operations.RegisterChequeTaskProcessor(_chequeProcessor));
            }
            catch(LicenseRestrictionException ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }
            catch(Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }
        }

        private void CloseCafeSession((IReceiptPrinter, IViewManager) obj)
        {
            // Overwrites the file, so each cafe session close resets it to one empty line.
            using (var writer = new StreamWriter(Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "ordersCash.json"), false))
            {
                writer.WriteLine("");
            }
        }


        public void Dispose()
        {
            while (_subscriptions.Any())
            {
                var subscription = _subscriptions.Pop();
                try
                {
                    // A RemotingException while unsubscribing is ignored so the remaining
                    // subscriptions are still disposed.
                    subscription.Dispose();
                }
                catch(RemotingException)
                {
                }
            }
            PluginContext.Log.Info("CalleLio Plugin stopped");
        }
    }
}
