/*
 * Checks the JSON config from three sides. The Example program is run twice as a separate process:
 * the first run writes the sample file and the second reads an edited copy of it. The operator
 * menu tree is loaded from the shared ConfigManager.Settings through ConfigurationBinder, and
 * edits are saved back to the file named by SKEEBALL_CONFIG. Bad binding paths must change neither
 * the menu item nor the settings.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Assets.Core;
using Assets.OperatorMenu.Core;
using Example;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class ConfigTests
    {
        [Fact]
        public void FirstAccessWritesTheSampleGamesAndASecondProcessReadsThemBack()
        {
            string directory = Path.Combine(Support.Directory, "first-run");
            string path = Path.Combine(directory, "config.json");
            // SKEEBALL_CONFIG points at a path with no file yet, so the program must not report
            // loading one and instead writes the sample games there.
            Assert.DoesNotContain("Loaded config", RunExample(path, "quit"));

            JObject saved = JObject.Parse(File.ReadAllText(path));
            Assert.Equal(new[] { "Classic", "Speed Mode", "Marathon" }, saved["Games"].Select(game => (string)game["Name"]));
            // The sample's UpdateDirectory is the folder holding the config file, not a fixed
            // location.
            Assert.Equal(directory, (string)saved["UpdateDirectory"]);

            // Flips FreePlay by plain text replacement, which relies on the file being written
            // with exactly one space after the colon.
            File.WriteAllText(path, File.ReadAllText(path).Replace("\"FreePlay\": false", "\"FreePlay\": true"));
            string second = RunExample(path, "button 3");
            Assert.Contains($"Loaded config from {path}", second);
            Assert.Contains("Games.Count = 3", second);
            Assert.Contains("Free Play", second);
        }

        [Fact]
        public void TheMenuTreeLoadsEachItemAndSavesChangesBackToTheFile()
        {
            // Settings is shared with every other test in the process, so the ball count set here
            // and the values saved below are seen by them too.
            ConfigData settings = ConfigManager.Settings;
            settings.Games[1].BallCount = 7;
            MenuNode root = new MenuBuilder().BuildMenuTree(settings);
            Assert.Equal(new[] { "Global Settings", "Hardware Settings", "Game Settings", "Exit" }, root.Children.Select(node => node.Data.Label));
            MenuNode games = root.Children[2];
            Assert.Equal(new[] { "Classic", "Speed Mode", "Marathon", "Back" }, games.Children.Select(node => node.Data.Label));

            var binder = new ConfigurationBinder(settings);
            // Walks the whole tree depth first, so every item, including nested ones, gets its
            // value before the indexed lookups below.
            void Load(MenuNode node)
            {
                binder.LoadValue(node.Data);
                node.Children.ForEach(Load);
            }
            Load(root);
            MenuItemData freePlay = root.Children[0].Children[0].Data;
            MenuItemData speedBalls = games.Children[1].Children[1].Data;
            Assert.Equal("OFF", freePlay.GetDisplayValue());
            Assert.Equal(7, speedBalls.IntValue);
            Assert.False(games.Children[2].Children[0].Data.BoolValue);
            // Games[2] is the third sample game, Marathon. Its first child reads false and its
            // third reads 180.
            Assert.Equal(180, games.Children[2].Children[2].Data.IntValue);

            try
            {
                freePlay.BoolValue = true;
                speedBalls.IntValue = 11;
                binder.SaveValue(freePlay);
                binder.SaveValue(speedBalls);
                ConfigManager.Instance.SaveConfig();
                JObject saved = JObject.Parse(File.ReadAllText(System.Environment.GetEnvironmentVariable("SKEEBALL_CONFIG")));
                Assert.True((bool)saved["FreePlay"]);
                Assert.Equal(11, (int)saved["Games"][1]["BallCount"]);
            }
            finally
            {
                // Restores FreePlay because other tests expect it off; the saved ball count of 11
                // stays in the settings.
                settings.FreePlay = false;
            }
        }

        [Fact]
        public void ABadPathLeavesTheItemAndTheSettingsUnchanged()
        {
            var binder = new ConfigurationBinder(ConfigManager.Settings);
            string port = ConfigManager.Settings.Hardware.ComPort;
            // Each item fails binding in a different way: Games[9] is past the three games, Tilt
            // names no setting, and ComPort is not an integer. LoadValue and SaveValue must leave
            // both the item's preset value and the settings as they were.
            var outOfRange = new MenuItemData("Ball Count", MenuItemType.Integer, "Games[9].BallCount") { IntValue = 4 };
            var unknown = new MenuItemData("Tilt", MenuItemType.Toggle, "Tilt") { BoolValue = true };
            var wrongType = new MenuItemData("Port", MenuItemType.Integer, "Hardware.ComPort") { IntValue = 5 };
            foreach (MenuItemData item in new[] { outOfRange, unknown, wrongType })
            {
                binder.LoadValue(item);
                binder.SaveValue(item);
            }
            Assert.Equal(4, outOfRange.IntValue);
            Assert.True(unknown.BoolValue);
            Assert.Equal(5, wrongType.IntValue);
            Assert.Equal(3, ConfigManager.Settings.Games.Count);
            Assert.Equal(port, ConfigManager.Settings.Hardware.ComPort);
        }

        private static string RunExample(string configPath, string input)
        {
            // Runs the Example assembly, the one that holds Cabinet, through dotnet, with
            // SKEEBALL_CONFIG set only in the child's environment.
            var start = new ProcessStartInfo("dotnet", $"\"{typeof(Cabinet).Assembly.Location}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.Environment["SKEEBALL_CONFIG"] = configPath;
            using Process process = Process.Start(start);
            process.StandardInput.WriteLine(input);
            // Closing stdin ends the child's input after the single command line. Reading all of
            // stdout before WaitForExit keeps a full output pipe from stalling both processes.
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }
}
