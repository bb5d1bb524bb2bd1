using System;
using Connect.Core;
using Connect.Core.Windows;

namespace Connect.Service
{
    /// <summary>
    /// Starts the runtime with a project file and a licence file, and runs until Enter or the
    /// end of input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Connect.Service <config.xml> <licence file>");
                return 2;
            }
            var core = new ConnectCore();
            try
            {
                core.Start(args[0], args[1], new ConsoleLogger());
            }
            catch (Exception ex)
            {
                var reason = ex is AggregateException ? ex.GetBaseException() : ex;
                Console.Error.WriteLine("Connect was not started: " + reason.Message);
                return 1;
            }
            Console.WriteLine("Connect is running; press Enter to stop.");
            Console.ReadLine();
            core.Stop();
            return 0;
        }
    }
}
