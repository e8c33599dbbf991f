// Stands in for the phone: starts ShoppingApp.App on the phone stand-in (Phone.cs) from the command line.
//   dotnet run --project stubs/Phone -- <config server host, e.g. 127.0.0.1> [installation id]
// Prints each page shown and each dialog with its answer, and runs until killed or until its standard
// input closes (standard input from /dev/null does not count). Lines typed: "back" presses the back
// button, "page" prints the page shown, anything else answers the next dialog (a button's text).
using System;
using System.IO;
using System.Threading;

namespace PhoneStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length is < 1 or > 2)
            {
                Console.Error.WriteLine("usage: Phone <config server host> [installation id]");
                return 2;
            }
            Phone.Start(args[0], args.Length > 1 ? args[1] : null);
            if (new FileInfo("/proc/self/fd/0").LinkTarget == "/dev/null") Thread.Sleep(Timeout.Infinite);
            for (string line; (line = Console.ReadLine()?.Trim()) != null;)
            {
                try
                {
                    if (line == "back") Phone.Back();
                    else if (line == "page") Console.WriteLine("SHOWN " + Phone.CurrentPage?.GetType().FullName);
                    else if (line.Length > 0) Phone.Answers.Enqueue(line);
                }
                catch (Exception e) { Console.WriteLine("ERROR " + e.Message); }
            }
            Phone.Stop();
            return 0;
        }
    }
}
