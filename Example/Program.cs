using System;
using System.Linq;

namespace Example
{
    /// <summary>
    /// The start: the cabinet's inputs as typed lines (button N, ball N, coin, operator, escape,
    /// wait SECONDS, set PATH VALUE, quit), and the screen printed after each.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var cabinet = new Cabinet(Console.Out, args.Contains("--panels"));
            Console.Write(cabinet.Screen());
            string line;
            while (!cabinet.Quit && (line = Console.ReadLine()) != null)
            {
                Console.WriteLine($"> {line}");
                Console.Write(cabinet.Input(line));
            }

            // As a player build's quit does, this ends the process with any thread still
            // running, such as the serial port's reader.
            Environment.Exit(0);
        }
    }
}
