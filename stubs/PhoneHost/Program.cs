// The phone host's program: starts the app as the phone does and reads one command a line from
// standard input (a terminal or a piped file), printing what each one shows.
using System;

namespace PhoneHosting
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string uri = args.Length > 0 ? args[0] : PhoneHost.DefaultUri;
            using (var host = new PhoneHost())
            {
                Console.Write(host.Start(uri));
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                    Console.WriteLine("> " + line.Trim());
                    Console.Write(host.Run(line));
                }
            }
            return 0;
        }
    }
}
