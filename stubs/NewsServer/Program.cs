// Stand-in for the news CMS (its start): serves stubs/NewsServer/data on 127.0.0.1 until the process ends.
using System;
using System.IO;
using System.Threading;

namespace NewsCms
{
    public static class Program
    {
        /// <summary>
        /// Port from the first argument, else NEWS_PORT, else 8055; data folder from the second argument,
        /// else the data folder beside the program.
        /// </summary>
        public static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("NEWS_PORT") ?? "8055";
            string data = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");
            using NewsServer server = NewsServer.Start(int.Parse(port), data);
            Console.WriteLine("News stand-in on http://127.0.0.1:" + port + "/ serving " + data);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
