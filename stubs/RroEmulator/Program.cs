// Stands in for the fiscal register (РРО): serves LibRro on a pseudo-terminal linked at the given
// path and writes its tape, display, buzzer and cut to standard output until Ctrl+C.
using System;
using System.Text;
using System.Threading;

namespace RroEmulator
{
    static class Program
    {
        static int Main(string[] args)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            int paper = 100000;
            int at = Array.IndexOf(args, "--paper");
            if (args.Length == 0 || args[0].StartsWith("--") || (at >= 0 && (at + 1 >= args.Length || !int.TryParse(args[at + 1], out paper))))
            {
                Console.Error.WriteLine("usage: RroEmulator PATH [--paper N]");
                return 2;
            }
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            using (var register = new Register(args[0], paper))
            {
                register.Start();
                Console.WriteLine($"РРО на {args[0]}, паперу {paper} рядків");
                stop.WaitOne();
            }
            return 0;
        }
    }
}
