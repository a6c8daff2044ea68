using System.Collections.Generic;

namespace Assets.Core
{
    /// <summary>
    /// The settings held in the config file. Members that hold objects are made on construction,
    /// so a fresh ConfigData and a file without them both work.
    /// </summary>
    public class ConfigData
    {
        public bool FreePlay { get; set; }

        public List<GameSettings> Games { get; set; } = new List<GameSettings>();

        public HorseGameSettings HorseGame { get; set; } = new HorseGameSettings();

        public HardwareSettings Hardware { get; set; } = new HardwareSettings();

        public string UpdateDirectory { get; set; }

        public string UpdateDownloadUri { get; set; }
    }

    /// <summary>
    /// A class, not a struct: ConfigurationBinder writes into list elements in place.
    /// </summary>
    public class GameSettings
    {
        public string Name { get; set; }

        public bool Enabled { get; set; }

        public int BallCount { get; set; }

        public int TimeLimit { get; set; }
    }

    public class HorseGameSettings
    {
        public RewardType RewardType { get; set; }
    }

    public class HardwareSettings
    {
        public string ComPort { get; set; }
    }

    public enum RewardType
    {
        None,
        Credit,
        Ticket
    }
}
