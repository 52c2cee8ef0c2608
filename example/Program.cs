// The start: does the host's part for one plug-in, named by its class, with the input given as
// Name=Value pairs, and prints what it did.
using System;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <Class> [Name=Value ...]");
                return 2;
            }
            try
            {
                Host.Run(args[0], args[1..], Console.Out);
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
                return 1;
            }
        }
    }
}
