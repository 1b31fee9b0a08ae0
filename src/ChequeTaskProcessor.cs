/*
 * Hooks into the cash register's cheque task pipeline as a non-primary processor; apart from the Z
 * report, every hook either has an empty body or returns null. Before a Z report it sends a batch
 * settlement request over the shared WebSocketClient passed to the constructor. The static helpers
 * turn terminal text into printer markup. PrintCheque splits a fixed 46-line receipt into centered
 * and left-aligned rows, using CreateSpace to push a value to the right edge of the configured
 * width. GetTextFromHtml and GetTextFromNodes flatten HTML into plain text lines.
 */
using LormeDor.Plugins.CalleLio.iiko;
using LormeDor.Plugins.CalleLio.Service;
using LormeDor.Plugins.CalleLio.TransactionsRequest;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Xml.Linq;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;
using LormeDor.Plugins.CalleLio.Properties;
using Task = System.Threading.Tasks.Task;

namespace LormeDor.Plugins.CalleLio
{
    public class ChequeTaskProcessor : MarshalByRefObject, IChequeTaskProcessor
    {
        /// <summary>
        /// Shared with the payment processor in RENVOTROPlugin; it is set once in the constructor
        /// and, in this class, is only used for the settlement request.
        /// </summary>
        private WebSocketClient _ws;

        public bool IsPrimary => false;

        public ChequeTaskProcessor(WebSocketClient ws)
        {
            _ws = ws;
        }

        /// <summary>
        /// Returning null gives this remoting object an unlimited lease, so the host's proxy to it
        /// does not expire while the plugin is loaded.
        /// </summary>
        public override object InitializeLifetimeService() => null;

        public void AfterDoCheckAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager)
        {
        }

        public void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager)
        {
        }

        public BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager) => null;

        public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager)
        {
            // Settlement is requested before the Z report is taken, and this method returns
            // without waiting for the terminal's reply.
            ExecuteBatchSettlement();
        }

        private void ExecuteBatchSettlement()
        {
            PluginContext.Log.Info($"Execute batch settlement");
            Reconcilation reconcilationRequest = new Reconcilation();
            // SendWSRequest empties CurrentMessage before sending, and it logs and swallows send
            // errors, so a failed send does not throw out of this hook.
            _ws.SendWSRequest(JsonConvert.SerializeObject(reconcilationRequest));
        }

        public static void PrintCheque(string chequeText, IPrinterRef printerRef)
        {
            XElement printerTask = new XElement("doc");
            try
            {
                // Text with no newline cannot hold the multi-line layout below, so the user gets a
                // notification and nothing is printed.
                if(!chequeText.Contains("\n"))
                {
                    PluginContext.Operations.AddNotificationMessage("Cheque printing error, cannot parse message from terminal", "RENVOTRO plugin", null);
                    PluginContext.Log.Warn($"Cheque printing error, cannot parse message from terminal.\n{chequeText}");
                    return;
                }

                // TrimEnd also strips the '\r' of CRLF line endings and any trailing spaces, so
                // CreateSpace measures only the visible characters.
                List<string> splitted = chequeText.Split('\n').ToList();
                string[] lines = new string[splitted.Count];
                for (int i = 0; i < splitted.Count;i++)
                {
                    lines[i] = splitted[i].TrimEnd();
                }



                // The printer check comes after the split, so a null printer still gets a
                // notification and a warning, but nothing is printed.
                if (printerRef == null)
                {
                    PluginContext.Operations.AddNotificationMessage("Cheque printing error, printer not found", "RENVOTRO plugin", null);
                    PluginContext.Log.Warn($"Cheque printing error, printer not found");
                    return;
                }
                else
                {
                    printerTask.Add(new XElement("center", lines[0]));
                    printerTask.Add(new XElement("center", lines[1]));
                    printerTask.Add(new XElement("center", lines[2]));
                    printerTask.Add(new XElement("center", lines[3]));
                    printerTask.Add(new XElement("left", lines[4] + CreateSpace(lines[4], lines[5]) + lines[5]));
                    printerTask.Add(new XElement("left", lines[6] + CreateSpace(lines[6], lines[7]) + lines[7]));
                    printerTask.Add(new XElement("left", lines[8]));
                    printerTask.Add(new XElement("left", lines[9]));
                    printerTask.Add(new XElement("left", lines[10]));
                    printerTask.Add(new XElement("left", lines[11]));
                    printerTask.Add(new XElement("left", lines[12]));
                    printerTask.Add(new XElement("left", lines[13]));
                    printerTask.Add(new XElement("left", lines[14]));
                    printerTask.Add(new XElement("left", lines[15] + CreateSpace(lines[15], lines[16]) + lines[16]));
                    printerTask.Add(new XElement("left", lines[17] + CreateSpace(lines[17], lines[18]) + lines[18]));
                    printerTask.Add(new XElement("left", lines[19] + CreateSpace(lines[19], lines[20]) + lines[20]));
                    printerTask.Add(new XElement("left", lines[21] + CreateSpace(lines[21], lines[22]) + lines[22]));
                    printerTask.Add(new XElement("left", lines[23] + CreateSpace(lines[23], lines[24]) + lines[24]));
                    printerTask.Add(new XElement("left", lines[25] + CreateSpace(lines[25], lines[26]) + lines[26]));
                    printerTask.Add(new XElement("left", lines[27] + CreateSpace(lines[27], lines[28]) + lines[28]));
                    printerTask.Add(new XElement("left", lines[29] + CreateSpace(lines[29], lines[30]) + lines[30]));
                    printerTask.Add(new XElement("left", lines[31] + CreateSpace(lines[31], lines[32]) + lines[32]));
                    printerTask.Add(new XElement("left", lines[33] + CreateSpace(lines[33], lines[34]) + lines[34]));
                    printerTask.Add(new XElement("left", lines[35] + CreateSpace(lines[35], lines[36]) + lines[36]));
                    printerTask.Add(new XElement("left", lines[37] + CreateSpace(lines[37], lines[38]) + lines[38]));
                    printerTask.Add(new XElement("center", lines[39]));
                    printerTask.Add(new XElement("center", lines[40]));
                    printerTask.Add(new XElement("center", lines[41]));
                    printerTask.Add(new XElement("center", lines[42]));
                    printerTask.Add(new XElement("center", lines[43]));
                    printerTask.Add(new XElement("center", lines[44]));
                    printerTask.Add(new XElement("center", lines[45]));

                    PluginContext.Operations.Print(printerRef, printerTask, false);
                    PluginContext.Log.Info($"Cheque successfully printed!");
                }
            }
            catch (Exception ex)
            {
                // Serialising the partly built XElement shows how far the layout got before the
                // exception, next to the raw terminal text.
                PluginContext.Log.Error($"Error printing check for payment info: {JsonConvert.SerializeObject(printerTask)}\nIncoming cheque text:\n{chequeText}\n{ex}");
            }
        }

        /// <summary>
        /// Returns an empty string for null or empty input without parsing. Otherwise it flattens
        /// every top-level node through GetTextFromNodes with no indent.
        /// </summary>
        public static string GetTextFromHtml(string html)
        {
            if (string.IsNullOrEmpty(html))
                return "";

            var doc = new HtmlDocument();
            doc.LoadHtml(html);

            return GetTextFromNodes(doc.DocumentNode.ChildNodes);
        }

        /// <summary>
        /// Pads between two words so the second ends at the configured width. With the default 40
        /// and the words 'Total' and '12.50' (5 + 5 characters), it returns 30 spaces. When the
        /// words fill or exceed the width, for example 25 + 15, it returns a newline between them
        /// instead of spaces.
        /// </summary>
        public static string CreateSpace(string firstword, string secondword)
        {
            int width = AppSettings.Default.CheckWidthInCharacters;
            // Count() is the LINQ character count, the same as Length here.
            int textLength = firstword.Count() + secondword.Count();
            width = width - textLength;
            if (width > 0)
                return new string(' ', width);
            else return "\n";
        }

        /// <summary>
        /// Depth-first walk that appends leaf text prefixed by indent spaces, then adds per-tag
        /// extras after a node's content. Example: &lt;p&gt;Hi&lt;br&gt;there&lt;/p&gt; gives 'Hi',
        /// a CRLF for the childless br, 'there', then a CRLF for the closing p.
        /// </summary>
        public static string GetTextFromNodes(HtmlNodeCollection nodes, int indent = 0)
        {
            var stringBuilder = new StringBuilder();
            string[] endTags = { "p", "br", "table", "th", "td" };
            string[] specialIndentTags = { "ul", "li" };

            foreach (var node in nodes)
            {
                // Style blocks are skipped whole, children included, so CSS never reaches the
                // text.
                if (node.Name.ToLowerInvariant() == "style")
                    continue;
                if (node.HasChildNodes)
                {
                    // Each nested ul or li adds one space of indent to the text beneath it, so
                    // text in an li inside a ul gets two spaces.
                    if (specialIndentTags.Contains(node.Name.ToLowerInvariant()))
                        stringBuilder.Append(GetTextFromNodes(node.ChildNodes, indent + 1));
                    else
                        stringBuilder.Append(GetTextFromNodes(node.ChildNodes, indent));
                }
                else if (!string.IsNullOrWhiteSpace(node.InnerText))
                    stringBuilder.Append(new string(' ', indent) + node.InnerText);

                // Links add their target on its own line after the link text; with no href the
                // line between the two CRLFs is empty.
                if (node.Name.ToLowerInvariant() == "a")
                    stringBuilder.Append("\r\n" + node.Attributes["href"]?.Value + "\r\n");

                // A missing src makes the comparison null rather than false, so such images are
                // skipped, as are images whose src ends in invis.gif.
                if (node.Name.ToLowerInvariant() == "img" && node.Attributes["src"]?.Value.EndsWith("invis.gif") == false)
                    stringBuilder.Append("\r\n" + node.Attributes["src"].Value + "\r\n");

                // Block-like tags end with a CRLF after their content, which is also how a
                // childless br becomes a line break.
                if (endTags.Contains(node.Name.ToLowerInvariant()))
                    stringBuilder.Append("\r\n");
            }

            return stringBuilder.ToString();
        }

        public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }
    }
}
