using System;
using System.IO;
using System.Runtime.CompilerServices;
using Assets.Core;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The test process's config: a fresh file named by SKEEBALL_CONFIG, whose Hardware.ComPort is
    /// the board stand-in's port from the start (the serial port is one static per process).
    /// </summary>
    public static class Support
    {
        public static readonly string Directory = Path.Combine(Path.GetTempPath(), "skeeball-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        public static void Initialize()
        {
            Environment.SetEnvironmentVariable("SKEEBALL_CONFIG", Path.Combine(Directory, "config.json"));
            ConfigManager.Settings.Hardware.ComPort = Environment.GetEnvironmentVariable("BOARD_PORT") ?? "no-board";
        }

        /// <summary>
        /// Types each line into the cabinet and returns the last screen.
        /// </summary>
        public static string Play(this Cabinet cabinet, params string[] lines)
        {
            string screen = cabinet.Screen();
            foreach (string line in lines)
            {
                screen = cabinet.Input(line);
            }
            return screen;
        }

        /// <summary>
        /// A menu cabinet in free play, the game at that carousel index opened in player
        /// selection, players added past its minimum, and the game started.
        /// </summary>
        public static Cabinet StartGame(int index, int addedPlayers, TextWriter output = null)
        {
            ConfigManager.Settings.FreePlay = true;
            var cabinet = new Cabinet(output ?? TextWriter.Null);
            for (int i = 0; i < index; i++)
            {
                cabinet.Play("button 2", "wait 0.5");
            }
            cabinet.Play("button 3");
            for (int i = 0; i < addedPlayers; i++)
            {
                cabinet.Play("button 2");
            }
            cabinet.Play("button 3", "wait 1");
            ConfigManager.Settings.FreePlay = false;
            return cabinet;
        }
    }
}
