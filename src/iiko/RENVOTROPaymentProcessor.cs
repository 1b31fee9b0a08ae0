/*
 * Adapts the front API's IPaymentProcessor to a card terminal reached through a shared
 * WebSocketClient; apart from the constructor, Pay and CollectData, the members return constants,
 * do nothing or throw. Pay builds a PurchaseRequest from the payment item's sum and the order's
 * open time and sends it. It then polls the client's CurrentMessage until a result marker appears
 * or _paymentTimeout seconds pass. Expected failures are thrown as a local exception and rethrown
 * as PaymentActionFailedException, while any other exception is logged and mapped to one of three
 * messages. On approval it parses ApprovedCallBackMessage, records the account number and scheme
 * for reports, prints the customer receipt and clears the callback.
 */
using LormeDor.Plugins.CalleLio.DTO;
using LormeDor.Plugins.CalleLio.Service;
using LormeDor.Plugins.CalleLio.Properties;
using LormeDor.Plugins.CalleLio.TransactionsRequest;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using System;
using System.Diagnostics;
using System.Threading;

namespace LormeDor.Plugins.CalleLio.iiko
{
    public class RENVOTROPaymentProcessor : MarshalByRefObject, IPaymentProcessor
    {
        /// <summary>
        /// The quoted pair is matched as a raw substring, so spacing must match exactly: text
        /// without the space after the colon would not be detected.
        /// </summary>
        private const string ConnectionError = "\"TerminalAction\": \"72\"";
    
        /// <summary>
        /// Read once per instance from settings; Pay compares it with elapsed seconds, so a value
        /// of 60 allows one minute of polling.
        /// </summary>
        readonly int _paymentTimeout = AppSettings.Default.PaymentTimeout;
        /// <summary>
        /// Pay only reads CurrentMessage and only clears ApprovedCallBackMessage, so both get their
        /// values from code outside this class.
        /// </summary>
        private WebSocketClient _ws;

        public static Decimal PaymentSum;

        public string PaymentSystemKey => "RENVOTRO Terminals";

        public string PaymentSystemName => "RENVOTRO Terminals Payment";

        public RENVOTROPaymentProcessor(WebSocketClient ws)
        {
            _ws = ws;
            PluginContext.Log.Info("Initializing Payment Processor");
        }

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context) => false;

        /// <summary>
        /// Reconnecting the shared client is the whole of data collection; no card or cashier data
        /// is gathered here.
        /// </summary>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, Resto.Front.Api.UI.IViewManager viewManager, IPaymentDataContext context)
        {
             _ws.Reconnect();
        }

        public void Dispose() { }

        /// <summary>
        /// Both emergency cancels return without contacting the terminal.
        /// </summary>
        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, Resto.Front.Api.UI.IViewManager viewManager, IPaymentDataContext context) { }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context) { }

        public void OnPaymentAdded(
            Resto.Front.Api.Data.Orders.IOrder order,
            IPaymentItem paymentItem,
            IUser cashier,
            Resto.Front.Api.IOperationService operationService,
            IReceiptPrinter printer,
            Resto.Front.Api.UI.IViewManager viewManager,
            IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Every call throws, so editing a preliminary payment of this type is always refused.
        /// </summary>
        public bool OnPreliminaryPaymentEditing(
          Resto.Front.Api.Data.Orders.IOrder order,
          IPaymentItem paymentItem,
          IUser cashier,
          Resto.Front.Api.IOperationService operationService,
          IReceiptPrinter printer,
          Resto.Front.Api.UI.IViewManager viewManager,
          IPaymentDataContext context)
        {
            throw new PaymentActionFailedException();
        }

        public void PaySilently(decimal sum,
            Guid orderId,
            Guid paymentTypeId,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Returns complete at once without sending anything to the terminal and raise no failure.
        /// </summary>
        public void ReturnPayment(decimal sum,
            Guid? orderId,
            Guid paymentTypeId,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            Resto.Front.Api.UI.IViewManager viewManager,
            IPaymentDataContext context)
        { }

        /// <summary>
        /// A null lease keeps this MarshalByRefObject alive for as long as remoting clients
        /// reference it, instead of letting it expire after the default lease.
        /// </summary>
        public override object InitializeLifetimeService() => null;

        // Pay transaction via payment module
        public void Pay(
            decimal sum,
            Resto.Front.Api.Data.Orders.IOrder order,
            IPaymentItem paymentItem,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            Resto.Front.Api.IOperationService operationService,
            IReceiptPrinter printer,
            Resto.Front.Api.UI.IViewManager viewManager,
            IPaymentDataContext context)
        {
            try
            {
                // A failure in this PIN login is not a terminal result, so it falls to the general
                // catch, which picks its message from CurrentMessage.
                operationService.AuthenticateByPin("PIN_PLACEHOLDER");

                // The terminal is asked for the payment item's amount, so paying 30.00 of a bill by
                // card sends 30.00.
                sum = paymentItem.Sum;

                // The order's open time becomes the ECR number, e.g. 03:07:09.45 PM on 5 Jan 2024
                // gives "01052024150709" followed by "45" (24-hour clock).
                string ecrNum = order.OpenTime.ToString(@"MMddyyyyHHmmssff");
                PluginContext.Log.Info("ECRNumber : " + ecrNum);

                // Amount uses the current culture's decimal format: 30.00m becomes "30.00" where
                // the separator is a dot and "30,00" where it is a comma.
                var purchaseRequest = new PurchaseRequest
                {
                    Amount = sum.ToString(),
                    ECRNumber = ecrNum,
               
                };
                // The helper receives the filled request before serialization, so any setting it
                // writes is part of what is sent.
                TransactionHelper.SetPurchasePrintSettings(purchaseRequest);

                // The send blocks until written, but the reply is not awaited; the loop below polls
                // CurrentMessage for it.
                _ws.SendWSRequest(JsonConvert.SerializeObject(purchaseRequest));

                var timer = new Stopwatch();
                timer.Start();

                // The loop re-reads CurrentMessage with no pause, keeping the thread busy until
                // the message holds one of six markers or _paymentTimeout seconds pass.
                do
                {
                    if (_ws.CurrentMessage.Contains("USER_CANCELLED_AND_TIMEOUT") ||
                        _ws.CurrentMessage.Contains("DECLINED") ||  
                        _ws.CurrentMessage.Contains("APPROVED") ||                      
                        _ws.CurrentMessage.Contains("OnError") ||
                        _ws.CurrentMessage.Contains("BUSY") ||
                        _ws.CurrentMessage.Contains(ConnectionError))
                    {
                        break;
                    }
                } while (timer.Elapsed.TotalSeconds < _paymentTimeout);

                timer.Stop();

                // A wait that ran past _paymentTimeout ended with no terminal result.
                if (timer.Elapsed.TotalSeconds > _paymentTimeout)
                {
                    throw new SaabPaymentFailedException("Timeout issue, try again!");
                }

                // Results are tested in a fixed order, so a message holding both the connection
                // marker and "DECLINED" reports the connection text, not the decline.
                if (_ws.CurrentMessage.Contains(ConnectionError))
                {
                    PluginContext.Operations.AddWarningMessage("Error in pay, try to check internet connection on terminal", "RENVOTRO");
                    PluginContext.Log.Warn("Error in pay, try to check internet connection on terminal");
                    throw new SaabPaymentFailedException("Terminal error, got error code 72. Try to check internet connection");
                }

                // WRITE_SUCCESS is not one of the loop's markers, so on its own it does not stop
                // the wait.
                if (_ws.CurrentMessage.Contains("WRITE_SUCCESS"))
                {
                    PluginContext.Operations.AddWarningMessage("Can't get successful answer from terminal, please try ti reboot terminal and repeat!", "RENVOTRO");
                    PluginContext.Log.Warn("Can't get successful answer from terminal, please try ti reboot terminal and repeat!");
                    throw new SaabPaymentFailedException("Terminal error. Please check terminal connection");
                }

                // These failures pass the raw terminal message on as the exception text, and the
                // first catch below hands it unchanged to the host.
                if (_ws.CurrentMessage.Contains("USER_CANCELLED_AND_TIMEOUT") ||
                    _ws.CurrentMessage.Contains("DECLINED") ||
                    _ws.CurrentMessage.Contains("OnError") ||
                    _ws.CurrentMessage.Contains("BUSY"))
                {
                    throw new SaabPaymentFailedException(_ws.CurrentMessage);
                }

                // Card details and the receipt are handled only when an approved callback has been
                // captured; otherwise the payment fails.
                if (!string.IsNullOrEmpty(_ws.ApprovedCallBackMessage))
                {

                    // The callback is parsed twice: its JsonResult property holds JSON as a
                    // string, which has its CRLF pairs removed and is then read into JsonResult.
                    var terminalResponse = JsonConvert.DeserializeObject<TerminalResponseDTO>(_ws.ApprovedCallBackMessage);
                    var jsonResult = JsonConvert.DeserializeObject<JsonResult>(terminalResponse.JsonResult.Replace("\r\n", ""));
                    var parsedJson = new SaleData(jsonResult);

                    // An empty account number is only logged; the sale still goes ahead and
                    // reports an empty string.
                    if (string.IsNullOrEmpty(parsedJson.PrimaryAccountNumber))
                    {
                        PluginContext.Log.Info("Generated empty sale data from call back message:\n" + _ws.ApprovedCallBackMessage);
                    }

                    context.SetInfoForReports(parsedJson.PrimaryAccountNumber ?? "", parsedJson.CardScheme ?? "");
                    PluginContext.Log.Info($@"Sales Data added to iiko reports. OrderId '{order.Id}'. OrderNumber '{order.Number}'. AccountNumber '{parsedJson.PrimaryAccountNumber}'. CardScheme '{parsedJson.CardScheme}'.");

                    // Only the customer receipt, converted from HTML to text, is sent to the
                    // cheque printer.
                    var receiptCustomerText = ChequeTaskProcessor.GetTextFromHtml(jsonResult.HtmlReceiptForCustomer);
                    _ = ChequeTaskProcessor.GetTextFromHtml(jsonResult.HtmlReceiptForRetailer);

                    var chequePrinter = PluginContext.Operations.TryGetReceiptChequePrinter();
                    ChequeTaskProcessor.PrintCheque(receiptCustomerText, chequePrinter);

                    Thread.Sleep(1000);

                    PluginContext.Operations.GetOrderById(order.Id);

                    PluginContext.Log.Info($@"Added payment sum. OrderId '{order.Id}'. OrderNumber '{order.Number}'. Sum '{sum}'.");
                    // Clearing is required because the non-empty check above would otherwise
                    // accept a stale callback as approval of the next payment.
                    _ws.ApprovedCallBackMessage = string.Empty;
                }
                else
                {
                    throw new SaabPaymentFailedException("Terminal error. Please check terminal connection");
                }
            }
            catch (SaabPaymentFailedException e)
            {
                // The local exception's text becomes the host exception's message, e.g. "Timeout
                // issue, try again!" or the raw declined message.
                throw new PaymentActionFailedException(e.Message);
            }
            catch (Exception ex)
            {
                // Unexpected errors, such as a malformed callback failing deserialization, clear
                // the approval and are logged; the message is then chosen from CurrentMessage:
                // "Could not find file" first, then BUSY, otherwise the generic text.
                _ws.ApprovedCallBackMessage = string.Empty;
                PluginContext.Log.Error($"{ex}");

                if (_ws.CurrentMessage.Contains("Could not find file"))
                {
                    throw new PaymentActionFailedException("Terminal error. Please check terminal connection");
                }

                // BUSY is normally thrown above with the raw message, so this branch is reached
                // only when some other exception occurred while CurrentMessage held BUSY.
                if (_ws.CurrentMessage.Contains("BUSY"))
                {
                    throw new PaymentActionFailedException("Terminal is busy");
                }

                throw new PaymentActionFailedException("Unable to complete transaction. Please use another form of payment");
            }
        }

        public void ReturnPaymentWithoutOrder(decimal sum,
            Guid? orderId,
            Guid paymentTypeId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            Resto.Front.Api.UI.IViewManager viewManager)
        { }

        public void PaySilently(decimal sum,
            Resto.Front.Api.Data.Orders.IOrder order,
            IPaymentItem paymentItem,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IPaymentDataContext context)
        { }
    }
}
