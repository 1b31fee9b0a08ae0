// Stand-in for the POS front that loads the plug-in: PluginContext and the services behind it,
// plainly, from what the plug-in and the host hand in. A host program is not rebuilt; this
// keeps what the front would show (log, messages, printed documents) so a caller can read it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Xml.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public static class PluginContext
    {
        /// <summary>The front that loaded the plug-in; the host sets it before creating the plug-in.</summary>
        public static FrontHost Front { get; set; }

        public static Log Log => Front.Log;
        public static IOperationService Operations => Front;
        public static INotificationService Notifications => Front;
        public static IIntegrationService Integration => Front;

        public static void Shutdown() => Front.Shutdown();
    }

    public class Log
    {
        public List<string> Lines { get; } = new List<string>();

        public void Info(string message) => Write("INFO", message);
        public void Warn(string message) => Write("WARN", message);
        public void Error(string message) => Write("ERROR", message);
        public void Error(string message, Exception exception) => Write("ERROR", message + Environment.NewLine + exception);

        private void Write(string level, string message)
        {
            var line = $"{DateTime.Now:HH:mm:ss} {level} {message}";
            lock (Lines)
                Lines.Add(line);
            Console.WriteLine(line);
        }
    }

    public class Printer : IReceiptPrinter, IPrinterRef
    {
        public Printer(string name) { Name = name; }

        public string Name { get; }
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Number { get; set; }
        public DateTime OpenTime { get; set; }
    }

    public class PaymentItem : IPaymentItem
    {
        public decimal Sum { get; set; }
    }

    public class PaymentDataContext : IPaymentDataContext
    {
        public List<(string AccountNumber, string CardScheme)> InfoForReports { get; } = new List<(string, string)>();

        public void SetInfoForReports(string accountNumber, string cardScheme) => InfoForReports.Add((accountNumber, cardScheme));
    }

    public class FrontHost : IOperationService, INotificationService, IIntegrationService
    {
        private readonly string _dataFolder;
        private readonly Subject<(IReceiptPrinter, IViewManager)> _cafeSessionClosing = new Subject<(IReceiptPrinter, IViewManager)>();

        public FrontHost(string dataFolder) { _dataFolder = dataFolder; }

        public Log Log { get; } = new Log();
        public Printer ReceiptPrinter { get; } = new Printer("Receipt printer");
        public List<string> Messages { get; } = new List<string>();
        public List<XElement> Printed { get; } = new List<XElement>();
        public List<IOrder> Orders { get; } = new List<IOrder>();
        public Dictionary<string, Action<(IViewManager, IReceiptPrinter)>> PluginsMenu { get; } = new Dictionary<string, Action<(IViewManager, IReceiptPrinter)>>();
        public bool ShutdownRequested { get; private set; }
        public bool CafeSessionClosingHasObservers => _cafeSessionClosing.HasObservers;

        public IObservable<(IReceiptPrinter, IViewManager)> CafeSessionClosing => _cafeSessionClosing;

        public void CloseCafeSession() => _cafeSessionClosing.OnNext((ReceiptPrinter, null));

        public string GetDataStorageDirectoryPath() => Directory.CreateDirectory(_dataFolder).FullName;

        public void Shutdown()
        {
            ShutdownRequested = true;
            Log.Warn("The plug-in asked the front to shut it down");
        }

        public void AddNotificationMessage(string message, string sender, TimeSpan? timeout) => AddMessage("Notification", message, sender);
        public void AddWarningMessage(string message, string sender) => AddMessage("Warning", message, sender);
        public void AddErrorMessage(string message, string sender, TimeSpan timeout) => AddMessage("Error", message, sender);

        private void AddMessage(string kind, string message, string sender)
        {
            Messages.Add(message);
            Console.WriteLine($"[{kind} from {sender}] {message}");
        }

        /// <summary>
        /// Ignores the printer and throwOnError: each element's text goes to the console and the
        /// document is kept in Printed, where the front prints it on the given printer.
        /// </summary>
        public void Print(IPrinterRef printer, XElement document, bool throwOnError)
        {
            foreach (var element in document.Elements())
                Console.WriteLine(element.Value);
            Printed.Add(document);
        }

        public IPrinterRef TryGetReceiptChequePrinter() => ReceiptPrinter;

        public IOrder GetOrderById(Guid orderId) => Orders.First(order => order.Id == orderId);

        /// <summary>
        /// Ignores the pin and only writes a log line; the front signs in the user the PIN belongs
        /// to.
        /// </summary>
        public void AuthenticateByPin(string pin) => Log.Info("Signed in by PIN");

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool isPrimary) => RefuseUnlicensed();

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor) => RefuseUnlicensed();

        /// <summary>The licence check of the licensed calls: the plug-in's module is not licensed here.</summary>
        private static IDisposable RefuseUnlicensed() =>
            throw new LicenseRestrictionException("The plug-in's licence module is not licensed on this front");

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> callback)
        {
            PluginsMenu[caption] = callback;
            return Disposable.Create(() => PluginsMenu.Remove(caption));
        }
    }
}
