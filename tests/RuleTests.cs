/*
 * Checks the plug-in's rules apart from any payment: how ChequeTaskProcessor flattens receipt HTML
 * and lays a 46-line slip out 40 characters wide, how SaleData picks the card scheme, and which
 * connect message Reconnect sends. Slip(n) builds n lines, L0 to Ln-1, joined by CRLF, so each
 * printed element can be traced back to its source line. Printed output is read from the fresh
 * front's Printed list.
 */
using System.Linq;
using LormeDor.Plugins.CalleLio.DTO;
using LormeDor.Plugins.CalleLio.Properties;
using LormeDor.Plugins.CalleLio.Service;
using Xunit;

namespace LormeDor.Plugins.CalleLio.Tests
{
    public class RuleTests
    {
        private static string Slip(int lines) => string.Join("\r\n", Enumerable.Range(0, lines).Select(i => "L" + i));

        [Fact]
        public void PrintCheque_lays_out_46_lines_with_pairs_padded_to_the_slip_width()
        {
            var front = Host.NewFront();

            ChequeTaskProcessor.PrintCheque(Slip(46), front.ReceiptPrinter);

            var printed = front.Printed.Single().Elements().ToList();
            // 46 lines give 32 elements: 4 header lines, 2 pairs, 7 single lines, 12 pairs and 7
            // footer lines.
            Assert.Equal(32, printed.Count);
            Assert.Equal(("center", "L0"), (printed[0].Name.LocalName, printed[0].Value));
            // The pair L4 and L5 is padded to the width: 2 + 36 + 2 = 40.
            Assert.Equal("L4" + new string(' ', 36) + "L5", printed[4].Value);
            // Element 6 is L8, the first single line after the pairs L4/L5 and L6/L7.
            Assert.Equal("L8", printed[6].Value);
            // The twelfth pair, L37 and L38: 3 + 34 + 3 = 40.
            Assert.Equal("L37" + new string(' ', 34) + "L38", printed[24].Value);
            Assert.Equal(("center", "L45"), (printed[31].Name.LocalName, printed[31].Value));
        }

        [Theory]
        [InlineData(1, true)]
        [InlineData(45, true)]
        [InlineData(46, false)]
        public void PrintCheque_prints_nothing_for_a_slip_it_cannot_lay_out_or_without_a_printer(int lines, bool withPrinter)
        {
            var front = Host.NewFront();

            // Slips of 1 and 45 lines are printed with a printer, and the 46-line slip with a null
            // printer.
            ChequeTaskProcessor.PrintCheque(Slip(lines), withPrinter ? front.ReceiptPrinter : null);

            Assert.Empty(front.Printed);
        }

        [Fact]
        public void CreateSpace_pads_to_the_width_and_breaks_the_line_when_the_pair_fills_it()
        {
            // 5 + 30 + 5 = 40 characters.
            Assert.Equal(new string(' ', 30), ChequeTaskProcessor.CreateSpace("Total", "12.50"));
            // 20 + 19 leaves one column to fill, while 20 + 20 already fill the 40 columns, so a
            // line break is returned instead.
            Assert.Equal(" ", ChequeTaskProcessor.CreateSpace(new string('a', 20), new string('b', 19)));
            Assert.Equal("\n", ChequeTaskProcessor.CreateSpace(new string('a', 20), new string('b', 20)));
        }

        [Fact]
        public void GetTextFromHtml_flattens_the_terminal_receipt()
        {
            var html = "<style>p { margin: 0 }</style><p>Total</p><ul><li>Item</li></ul>"
                + "<a href=\"https://bank.test/r\">Receipt</a><img src=\"https://bank.test/logo.png\"><img src=\"https://bank.test/invis.gif\">";

            // Style is dropped; p ends with CRLF; li is indented by two spaces with no line break;
            // a link's text is followed by its href on its own line; an image gives a blank line
            // and its src, except the invis.gif image, which gives nothing.
            Assert.Equal("Total\r\n  ItemReceipt\r\nhttps://bank.test/r\r\n\r\nhttps://bank.test/logo.png\r\n", ChequeTaskProcessor.GetTextFromHtml(html));
            Assert.Equal("", ChequeTaskProcessor.GetTextFromHtml(null));
        }

        [Theory]
        [InlineData("SHOP|RIYADH|MADA", "MADA")]
        [InlineData("SHOP", "VISA")]
        public void SaleData_takes_the_scheme_from_the_acceptor_name_else_from_CardScheme(string cardAcceptorName, string scheme)
        {
            Host.NewFront();

            // The scheme is the third '|' field when the acceptor name has one; otherwise it falls
            // back to CardScheme.
            var sale = new SaleData(new JsonResult { CardAcceptorName = cardAcceptorName, CardScheme = "VISA", PrimaryAccountNumber = "4761" });

            Assert.Equal((scheme, "4761"), (sale.CardScheme, sale.PrimaryAccountNumber));
        }

        [Fact]
        public void Reconnect_sends_the_connect_of_the_configured_mode()
        {
            Host.NewFront();
            WebSocketClient.StartWS(out var ws);
            var ipAddress = AppSettings.Default.IpAddress;
            try
            {
                AppSettings.Default.WorkViaTCP = true;
                AppSettings.Default.IpAddress = "127.0.0.1";
                ws.Reconnect();
                // The ?. covers a CurrentMessage that is still null before the first reply
                // arrives.
                Host.WaitFor(() => ws.CurrentMessage?.Contains("\"ConnectionMode\":\"TCP\"") == true);

                AppSettings.Default.WorkViaTCP = false;
                ws.Reconnect();
                Host.WaitFor(() => ws.CurrentMessage.Contains("\"ConnectionMode\":\"COM\""));
            }
            finally
            {
                // WorkViaTCP is reset to the fixed false, while IpAddress gets its saved value
                // back.
                AppSettings.Default.WorkViaTCP = false;
                AppSettings.Default.IpAddress = ipAddress;
            }
        }
    }
}
