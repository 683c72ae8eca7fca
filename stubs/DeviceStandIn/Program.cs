// Starts the device stand-in (DeviceStandIn.cs) with a sample device's state, and serves until
// stopped. Prints the pseudo-terminal's path, or links it to the path given as the argument.
using System;
using System.IO;
using System.Threading;

namespace Stubs
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var device = new DeviceStandIn
            {
                Configuration = { [101] = "1", [102] = "60", [103] = "internet" },
                Features = { "HW_BLUETOOTH_LINE" },
                BlueNrgVersion = "1.4.2",
                LoginIds = { 1001, 1002 },
            }.Start();

            if (args.Length > 0)
            {
                File.Delete(args[0]);
                File.CreateSymbolicLink(args[0], device.PortPath);
            }

            Console.WriteLine(args.Length > 0 ? args[0] : device.PortPath);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
