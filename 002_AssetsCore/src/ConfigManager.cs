/*
 * Holds one lazily created settings object that is read from a JSON file, or filled with defaults
 * and written out when that file is absent. The first use of Instance or Settings runs the
 * constructor, which picks the path and loads at once, so all later callers share that one
 * in-memory ConfigData.
 */
using UnityEngine;
using System.IO;

namespace Assets.Core
{
    public class ConfigManager
    {
        private string configurationPath;

        private static ConfigManager instance;

        public static ConfigManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ConfigManager();
                }
                return instance;
            }
        }

        private ConfigData configData = new ConfigData();

        private ConfigManager()
        {
            // The environment variable, if set, overrides the built-in default; the path is fixed
            // for the life of the instance.
            configurationPath = System.Environment.GetEnvironmentVariable("SKEEBALL_CONFIG") ?? @"c:\Example Arcade\Games\SkeeBall\config.json";

            LoadConfig();
        }
        /// <summary>
        /// Callers get the live object, so changes made through it are only written to disk by a
        /// later SaveConfig call.
        /// </summary>
        public static ConfigData Settings => Instance.configData;
        public void SaveConfig()
        {
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(configData, Newtonsoft.Json.Formatting.Indented);

            string directory = Path.GetDirectoryName(configurationPath);
            // Creating the missing folder first keeps WriteAllText from throwing on a first run.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }            

            File.WriteAllText(configurationPath, json);
        }

        private void LoadConfig()
        {
           
            if (File.Exists(configurationPath))
            {
                string json = File.ReadAllText(configurationPath);

                // The loaded object replaces the default instance created with the field.
                configData = Newtonsoft.Json.JsonConvert.DeserializeObject<ConfigData>(json);

                Debug.Log($"[ConfigManager] Loaded config from {configurationPath}");
                Debug.Log($"[ConfigManager] FreePlay = {configData.FreePlay}");
                Debug.Log($"[ConfigManager] Games.Count = {configData.Games.Count}");
                Debug.Log($"[ConfigManager] HorseGame.RewardType = {configData.HorseGame.RewardType}");
            }
            else
            {
                // With no file, the defaults get the config file's folder as UpdateDirectory plus
                // three sample games, two of them enabled.
                string path = Path.GetDirectoryName(configurationPath);

                configData.UpdateDirectory = path;

                // Add some sample games
                configData.Games.Add(new GameSettings
                {
                    Name = "Classic",
                    Enabled = true,
                    BallCount = 9,
                    TimeLimit = 120
                });

                configData.Games.Add(new GameSettings
                {
                    Name = "Speed Mode",
                    Enabled = true,
                    BallCount = 6,
                    TimeLimit = 60
                });

                configData.Games.Add(new GameSettings
                {
                    Name = "Marathon",
                    Enabled = false,
                    BallCount = 15,
                    TimeLimit = 180
                });

                // Writing these defaults makes the next start take the load branch.
                SaveConfig();
            }
        }
    }
}
