// Example of a caller: Example.exe CONFIG_FOLDER IMAGE MESSAGE...
// A MESSAGE written as PATH|TEXT is shown with its own image, any other with IMAGE.
using System;
using System.Threading;

namespace pelravel.DraneNo
{
    class Example
    {
        static void Main(string[] args)
        {
            // The first AppId of the library's list
            evriLia toaster = new evriLia("00F47104-12BA-4E58-A7E6-F456C1BA338E", args[1], args[0]);
            Console.WriteLine("ErrorCode: " + toaster.ErrorCode);
            toaster.ActivatedEvent += (sender, e) => Console.WriteLine("Activated: " + e.result);

            for (int n = 2; n < args.Length; n++)
            {
                string[] lParts = args[n].Split('|');
                bool bShown = lParts.Length == 2 ? toaster.Show(lParts[0], lParts[1]) : toaster.Show(args[n]);
                Console.WriteLine("Show \"" + args[n] + "\": " + bShown + ", " + toaster.ErrorCode);
            }

            // Time for the toast server's replies
            Thread.Sleep(2000);
            toaster.Release();
        }
    }
}
