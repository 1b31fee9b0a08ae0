/*
 * Defines the JSON messages for terminal transactions. Every class sets Event to "TRANSACTION",
 * and most fix Operation and AppId "11" through field initializers, so a new instance needs only
 * the sale data: an amount and ECR number plus, depending on the operation, an RRN, card,
 * subscription or cashback value. Amounts and numbers are strings, so they go out in whatever
 * format the caller writes, as Pay does with decimal.ToString(). Json.NET serializes the objects
 * and treats public fields and properties alike.
 */
using Newtonsoft.Json;
using System;

namespace LormeDor.Plugins.CalleLio.TransactionsRequest
{
    /// <summary>
    /// Shares its name with the DefaultRequest in ConnectionsRequest, which sends "CONNECTION", so
    /// any file that imports both namespaces must qualify the name.
    /// </summary>
    public class DefaultRequest
    {
        [JsonProperty("Event")]
        public string Event = "TRANSACTION";

        [JsonProperty("Operation")]
        public string Operation { get; set; }
    }

    public class ReversalRequest
    {
        [JsonProperty("ECRNumber")]
        public string ECRNumber { get; set; }

        [JsonProperty("Event")]
        public string Event = "TRANSACTION";

        [JsonProperty("Operation")]
        public string Operation = "REVERSAL";

        [JsonProperty("AppId")]
        public string AppId = "11";
    }

    /// <summary>
    /// Pay fills Amount and ECRNumber and passes the object to
    /// TransactionHelper.SetPurchasePrintSettings before serializing, so these defaults are sent
    /// only if that call leaves them unchanged.
    /// </summary>
    public class PurchaseRequest
    {
        [JsonProperty("Amount")]
        public string Amount { get; set; }

        [JsonProperty("ECRNumber")]
        public string ECRNumber { get; set; }

        [JsonProperty("Event")]
        public string Event = "TRANSACTION";

        [JsonProperty("Operation")]
        public string Operation = "PURCHASE";

        [JsonProperty("PrintSettings")]
        public string PrintSettings = "0";

        [JsonProperty("AppId")]
        public string AppId = "11";
    }

    public class SubscriptionPurchaseRequest
    {
        [JsonProperty("Amount")]
        public string Amount { get; set; }

        [JsonProperty("ECRNumber")]
        public string ECRNumber { get; set; }

        [JsonProperty("SubscriptionNumber")]
        public string SubscriptionNumber { get; set; }

        [JsonProperty("Event")]
        public string Event = "TRANSACTION";

        [JsonProperty("Operation")]
        public string Operation = "PURCHASE_WITH_SUBSCRIPTION";

        [JsonProperty("PrintSettings")]
        public string PrintSettings = "0";

        [JsonProperty("AppId")]
        public string AppId = "11";
    }

    public class CashbackPurchaseRequest
    {
        [JsonProperty("Amount")]
        public string Amount { get; set; }

        [JsonProperty("ECRNumber")]
        public string ECRNumber { get; set; }

        [JsonProperty("CashbackAmount")]
        public string CashbackAmount { get; set; }

        [JsonProperty("Event")]
        public string Event = "TRANSACTION";

        [JsonProperty("Operation")]
        public string Operation = "PURCHASE_WITH_CASHBACK";

        [JsonProperty("PrintSettings")]
        public string PrintSettings = "0";

        [JsonProperty("AppId")]
        public string AppId = "11";
    }

    /// <summary>
    /// TransactionDate is read from the local clock when the object is built, as day, month and
    /// four-digit year with no separators, so a request built before midnight but sent after it
    /// carries the earlier day.
    /// </summary>
    public class RefundRequest
    {
        [JsonProperty("Amount")]
        public string Amount;

        [JsonProperty("ECRNumber")]
        public string ECRNumber;

        [JsonProperty("RRNNumber")]
        public string RRNNumber { get; set; }

        [JsonProperty("Event")]
        public string Event = "TRANSACTION";

        [JsonProperty("Operation")]
        public string Operation = "REFUND";

        [JsonProperty("PrintSettings")]
        public string PrintSettings = "0";

        [JsonProperty("AppId")]
        public string AppId = "11";

        [JsonProperty("TransactionDate")]
        public string TransactionDate = DateTime.Now.ToString("ddMMyyyy");
    }

    /// <summary>
    /// Differs from RefundRequest only by CardNumber; both send Operation "REFUND".
    /// </summary>
    public class CardRefundRequest
    {
        [JsonProperty("Amount")]
        public string Amount;

        [JsonProperty("ECRNumber")]
        public string ECRNumber;

        [JsonProperty("RRNNumber")]
        public string RRNNumber { get; set; }

        [JsonProperty("CardNumber")]
        public string CardNumber { get; set; }

        [JsonProperty("Event")]
        public string Event = "TRANSACTION";

        [JsonProperty("Operation")]
        public string Operation = "REFUND";

        [JsonProperty("PrintSettings")]
        public string PrintSettings = "0";

        [JsonProperty("AppId")]
        public string AppId = "11";

        [JsonProperty("TransactionDate")]
        public string TransactionDate = DateTime.Now.ToString("ddMMyyyy");
    }

    /// <summary>
    /// Operation is left unset, so the caller must name it; otherwise "Operation": null is sent.
    /// </summary>
    public class AdvanceRequest
    {
        [JsonProperty("Amount")]
        public string Amount;

        [JsonProperty("ECRNumber")]
        public string ECRNumber;

        [JsonProperty("Operation")]
        public string Operation { get; set; }

        [JsonProperty("Event")]
        public string Event = "TRANSACTION";

        [JsonProperty("PrintSettings")]
        public string PrintSettings = "0";

        [JsonProperty("AppId")]
        public string AppId = "11";
    }

    public class GetTerminalPorts
    {
        [JsonProperty("Event")]
        public string Event = "TRANSACTION";

        [JsonProperty("Operation")]
        public string Operation = "AVAILABLE_TERMINAL_PORTS";
    }

    /// <summary>
    /// Unlike the purchase-type requests, reconciliation starts with PrintSettings "1" and sends no
    /// AppId.
    /// </summary>
    public class Reconcilation
    {
        [JsonProperty("Event")]
        public string Event = "TRANSACTION";

        [JsonProperty("Operation")]
        public string Operation = "RECONCILIATION";

        [JsonProperty("PrintSettings")]
        public string PrintSettings = "1";
    }
}
