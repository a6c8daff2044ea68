/*
 * Drives the game without a display, from text. The constructor resets the engine, hooks output
 * lines to the ticket, ball-gate and sound events, registers a builder for each scene name and
 * loads the first scene. Each call to Input turns one command into a channel event or a wait, runs
 * that many fixed frames, and returns the Screen text. Frame polls the BallManager, when there is
 * one, before each engine step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Assets;
using Assets.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>
    /// Does Unity's part for the game: makes the event channel assets, registers the scenes, runs
    /// the frames and turns the cabinet's typed inputs into channel events.
    /// </summary>
    public partial class Cabinet
    {
        public const string MenuScene = "Scenes/Menu";
        public const string PanelsScene = "Scenes/Panels";
        public const string OperatorScene = "Scenes/Operator";
        /// <summary>
        /// Every frame advances the engine by a sixtieth of a second, and wait converts seconds
        /// into frames with this value.
        /// </summary>
        private const float FrameTime = 1f / 60f;

        private readonly TextWriter output;
        private readonly BallSensorEventChannel balls = ScriptableObject.CreateInstance<BallSensorEventChannel>();
        private readonly ButtonSensorEventChannel buttons = ScriptableObject.CreateInstance<ButtonSensorEventChannel>();
        private readonly CreditEventChannel credits = ScriptableObject.CreateInstance<CreditEventChannel>();
        private readonly TicketEventChannel tickets = ScriptableObject.CreateInstance<TicketEventChannel>();
        private readonly OperatorModeEventChannel operatorMode = ScriptableObject.CreateInstance<OperatorModeEventChannel>();
        private readonly ReleaseBallEventChannel releaseBalls = ScriptableObject.CreateInstance<ReleaseBallEventChannel>();
        private readonly BallManager ballManager;

        public Cabinet(TextWriter output, bool panels = false)
        {
            this.output = output;
            Engine.Reset();
            // Quit also becomes true when the application quits, which ends Input's frame loop
            // early.
            Application.quitting += () => Quit = true;
            tickets.OnEventRaised += evt => output.WriteLine($"Ticket dispenser: {evt.Value} ticket(s)");
            releaseBalls.OnEventRaised += evt => output.WriteLine(evt.Hold ? "Ball gate: hold" : $"Ball gate: release {evt.Value} balls");
            AudioSource.played = clip => output.WriteLine($"Sound: {clip.name}");

            entries = MakeEntries();
            SceneManager.Register(MenuScene, BuildMenu);
            SceneManager.Register(PanelsScene, BuildPanels);
            SceneManager.Register(OperatorScene, BuildOperator);
            SceneManager.Register("Scenes/Classic", () => BuildGameScene(BuildClassic));
            SceneManager.Register("Scenes/NineBall", () => BuildGameScene(BuildNineBall));
            SceneManager.Register("Scenes/Horse", () => BuildGameScene(BuildHorse));
            SceneManager.Register("Scenes/Skricket", () => BuildGameScene(BuildSkricket));

            try
            {
                // As ClassicGame does: with no board, there is no ball manager.
                ballManager = new BallManager();
            }
            catch { }

            // The panels flag picks the older all-in-one menu; one frame then runs before any
            // input arrives.
            SceneManager.LoadScene(panels ? PanelsScene : MenuScene);
            Frame();
        }

        public bool Quit { get; private set; }

        /// <summary>
        /// Takes one typed input, runs its frames and returns the screen.
        /// </summary>
        public string Input(string line)
        {
            // The split keeps at most three words, so everything after set's path stays in one
            // value: "set a b c" gives path a and value "b c".
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            int frames = 1;
            try
            {
                switch (words.Length > 0 ? words[0] : "")
                {
                    case "button":
                        // A missing number throws IndexOutOfRangeException and a non-number throws
                        // FormatException; both are caught below.
                        buttons.RaiseEvent(new ButtonSensorEvent { SensorId = int.Parse(words[1]) });
                        break;
                    case "ball":
                        balls.RaiseEvent(new BallSensorEvent { SensorId = int.Parse(words[1]) });
                        break;
                    case "coin":
                        // Each coin is one credit on sensor 0.
                        credits.RaiseEvent(new CreditEvent { SensorId = 0, Value = 1 });
                        break;
                    case "operator":
                        operatorMode.RaiseEvent(new OperatorEvent());
                        break;
                    case "escape":
                        UnityEngine.Input.ReleaseKey(KeyCode.Escape);
                        break;
                    case "wait":
                        // Seconds become frames by rounding: wait 0.5 gives 0.5 / (1/60) = 30
                        // frames, while wait 0 or a negative value runs none. InvariantCulture
                        // keeps the dot as the decimal separator.
                        frames = (int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) / FrameTime);
                        break;
                    case "set":
                        OperatorMenu menu = UnityEngine.Object.FindFirstObjectByType<OperatorMenu>();
                        output.WriteLine(menu == null ? "set works in the operator scene only" : menu.Set(words[1], words[2]));
                        break;
                    case "quit":
                        Quit = true;
                        // Returns at once, with no frames and no screen text.
                        return "";
                    default:
                        output.WriteLine($"Unknown input '{line}': button N, ball N, coin, operator, escape, wait SECONDS, set PATH VALUE, quit");
                        // Unknown and bad inputs return the screen without running a frame.
                        return Screen();
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                output.WriteLine($"Bad input '{line}'");
                return Screen();
            }

            // Stops early once Quit is set during a frame.
            for (int i = 0; i < frames && !Quit; i++)
            {
                Frame();
            }
            return Screen();
        }

        /// <summary>
        /// One frame: the board's ball hits reach the ball channel, then the engine runs.
        /// </summary>
        private void Frame()
        {
            // ballManager stays null when its constructor threw, and in that case polling is
            // skipped.
            ballManager?.PollBallActions(sensor => balls.RaiseEvent(new BallSensorEvent { SensorId = sensor }));
            Engine.RunFrame(FrameTime);
        }
    }
}
