// Starts the message-tracking stand-in: MessageTracking.exe [port] (loopback only).
using System;

namespace MessageTracking
{
    static class Program
    {
        static void Main(string[] args)
        {
            var address = "http://127.0.0.1:" + (args.Length > 0 ? args[0] : "8733") + "/MessageTracking";
            using (var host = MessageTrackingService.Open(address))
            {
                Console.WriteLine("Message tracking listening at " + address + "; Enter stops it.");
                Console.ReadLine();
            }
        }
    }
}
