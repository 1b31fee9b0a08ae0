/*
 * Receives the inner result JSON of an approved payment: card data plus customer and retailer
 * receipts as HTML, which Pay converts to text.
 */
namespace LormeDor.Plugins.CalleLio.DTO
{
    public class JsonResult
    {
        public string CardScheme { get; set; }

        public string PrimaryAccountNumber { get; set; }

        public string HtmlReceiptForCustomer { get; set; }

        public string HtmlReceiptForRetailer { get; set; }

        public string CardAcceptorName { get; set; }
    }
}
