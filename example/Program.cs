// Example host: does what the POS front does with the plug-in, and no more. It gives the front
// stand-in a data folder, creates the plug-in, raises host events typed on standard input and
// stops the plug-in at the end.
using System;
using System.IO;
using LormeDor.Plugins.CalleLio;
using Resto.Front.Api;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var dataFolder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "CalleLio");
            var front = new FrontHost(dataFolder);
            PluginContext.Front = front;
            var plugin = new RENVOTROPlugin();
            if (front.ShutdownRequested)
            {
                Console.WriteLine("The plug-in asked to be shut down; stopping it.");
                plugin.Dispose();
                return;
            }

            Console.WriteLine("Type 'close' to close the cafe session, 'quit' to stop the plug-in.");
            string line;
            while ((line = Console.ReadLine()?.Trim()) != null && line != "quit")
            {
                if (line != "close")
                    continue;
                front.CloseCafeSession();
                Console.WriteLine("Cafe session closed; " + Path.Combine(front.GetDataStorageDirectoryPath(), "ordersCash.json") + " written.");
            }
            plugin.Dispose();
        }
    }
}
