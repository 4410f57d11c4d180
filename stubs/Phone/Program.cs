// Stand-in for the phone (the device and its operating system): starts the app and reads typed
// touches from standard input, one command a line, printing the screen after each.
using System;
using System.IO;

namespace Phone
{
    static class Program
    {
        static int Main(string[] args)
        {
            string server = null, data = Path.Combine(Path.GetTempPath(), "dravodor-phone");
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--server") server = args[++i];
                else if (args[i] == "--data") data = args[++i];
            }
            using (var phone = new Phone(data, server, Console.Out))
            {
                Console.WriteLine(phone.Screen());
                string line;
                while (!phone.Closed && (line = Console.ReadLine()) != null)
                {
                    if (line.Trim() == "quit")
                        break;
                    if (line.Trim().Length == 0)
                        continue;
                    Console.WriteLine("> " + line);
                    Console.WriteLine(phone.Run(line));
                }
            }
            return 0;
        }
    }
}
