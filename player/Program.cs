// The engine player's part: loads the content, builds the two scenes, runs the frame loop and reads typed commands.
using System;
using System.IO;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        /// <summary>
        /// Runs the script file given as the argument, else standard input; the end of input quits.
        /// </summary>
        public static int Main(string[] args)
        {
            GamePlayer player = new GamePlayer(Console.Out);
            player.Start();
            using TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            string line;
            while (!Application.HasQuit && (line = input.ReadLine()) != null)
            {
                try
                {
                    player.Execute(line);
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine($"bad command '{line}': {e.Message}");
                }
            }
            if (!Application.HasQuit)
            {
                player.Execute("quit");
            }
            return 0;
        }
    }
}
