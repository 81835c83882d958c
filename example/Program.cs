using System;
using Infrastructure.Services;
using PH1000.Services;

namespace PH1000.Example
{
    /// <summary>
    /// A caller of the library: finds the device's port, prints what it reads there, and sends a
    /// command given on the command line as hex without its CRC, such as 05 06 4E 8A 00 01.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = Ph1000ComSer.ScanPort();
            if (port == null)
            {
                Console.WriteLine("No port answered");
                return;
            }
            Console.WriteLine($"Port: {port}");
            var model = Ph1000ComSer.GetPh1000(port);
            foreach (var property in model.GetType().GetProperties())
            {
                Console.WriteLine($"{property.Name}: {property.GetValue(model)}");
            }
            if (args.Length > 0)
            {
                var command = StringOperater.Instance.GenerateCRCB(string.Join(" ", args));
                Console.WriteLine($"Answer: {Ph1000ComSer.WriteCommand(port, BitConverter.ToString(command).Replace("-", " "))}");
            }
        }
    }
}
