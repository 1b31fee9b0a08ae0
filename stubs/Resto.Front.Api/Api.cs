// Stand-in for the POS front's plug-in API: only the types and members that the plug-in uses,
// each in the namespace that the plug-in's using lines name. The host program is not rebuilt.
using System;
using System.Xml.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable { }

    public interface IReceiptPrinter { }

    public interface IPaymentDataContext
    {
        void SetInfoForReports(string accountNumber, string cardScheme);
    }

    /// <summary>What the front calls on a registered payment system.</summary>
    public interface IPaymentProcessor
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }
        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
        void Pay(decimal sum, IOrder order, Data.Payments.IPaymentItem paymentItem, Guid transactionId, Data.Organization.IPointOfSale pointOfSale, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
    }

    public interface IOperationService
    {
        void AddNotificationMessage(string message, string sender, TimeSpan? timeout);
        void AddWarningMessage(string message, string sender);
        void AddErrorMessage(string message, string sender, TimeSpan timeout);
        void Print(IPrinterRef printer, XElement document, bool throwOnError);
        IPrinterRef TryGetReceiptChequePrinter();
        IOrder GetOrderById(Guid orderId);
        void AuthenticateByPin(string pin);
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool isPrimary);
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> callback);
    }

    public interface INotificationService
    {
        IObservable<(IReceiptPrinter, IViewManager)> CafeSessionClosing { get; }
    }

    public interface IIntegrationService
    {
        string GetDataStorageDirectoryPath();
    }
}

namespace Resto.Front.Api.Devices
{
    /// <summary>What the front calls on a registered cheque task processor.</summary>
    public interface IChequeTaskProcessor
    {
        void BeforeZReport(Data.Device.ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager);
    }
}

namespace Resto.Front.Api.Data.Device
{
    public interface ICashRegisterInfo { }
}

namespace Resto.Front.Api.Data.Device.Results
{
    public class PostResult { }

    public class BeforeDoCheckActionResult { }
}

namespace Resto.Front.Api.Data.Device.Tasks
{
    public class ChequeTask { }

    public class CashRegisterChequeExtensions { }
}

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        DateTime OpenTime { get; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentItem
    {
        decimal Sum { get; }
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface IPointOfSale { }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser { }
}

namespace Resto.Front.Api.Data.Print
{
    public interface IPrinterRef { }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager { }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) { ModuleId = moduleId; }

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException() { }

        public PaymentActionFailedException(string message) : base(message) { }
    }

    public class LicenseRestrictionException : Exception
    {
        public LicenseRestrictionException(string message) : base(message) { }
    }
}
