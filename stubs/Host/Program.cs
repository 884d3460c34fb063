// The host program: `lordaLix.Host [--data DIR]` (else LORDALIX_DATA, else ./lordalix-data). Prints the screen after
// each command read from standard input; ends on "quit", end of input or a crash of the app. The app's own console output and Android's
// log go to standard error, so standard output carries only the screen.
using System;
using System.IO;

namespace lordaLix.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = Environment.GetEnvironmentVariable("LORDALIX_DATA");
            for (int i = 0; i < args.Length; i++)
                if (args[i] == "--data" && i + 1 < args.Length)
                    data = args[++i];
            if (string.IsNullOrEmpty(data))
                data = Path.Combine(Directory.GetCurrentDirectory(), "lordalix-data");
            TextWriter screen = Console.Out;
            Console.SetOut(Console.Error);
            var phone = new Phone();
            screen.Write(phone.Start(data));
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                    break;
                if (line.Trim().Length == 0)
                    continue;
                screen.WriteLine("> " + line.Trim());
                screen.Write(phone.Execute(line));
                screen.Flush();
                if (phone.Stopped)
                    return 1;
            }
            return 0;
        }
    }
}
