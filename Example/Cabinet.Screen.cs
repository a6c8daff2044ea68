/*
 * Turns the running scene into lines of text. Screen visits every component that Shown lets
 * through and prints one line for each kind it recognises. Seven-segment digits are decoded by
 * comparing each segment's colour with its onColor and matching the pattern against tables read
 * once, by reflection, from SevenSegmentNumber and HorsePlayer. The order of lines follows the
 * unsorted order that the object search returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Assets;
using Assets.HorseGame;
using Assets.SKricket;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// What the screen shows, as text: the visible texts, displays, digits and letters, ring
    /// markers, whose turn it is, and the game-over sprite.
    /// </summary>
    public partial class Cabinet
    {
        /// <summary>
        /// Indexed [digit, segment] for digits 0 to 9 and segments 0 to 6, as Read uses it.
        /// </summary>
        private static readonly bool[,] Digits = (bool[,])typeof(SevenSegmentNumber).GetField("SEGMENT_IS_ACTIVE", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        /// <summary>
        /// Holds one pattern per HORSE letter, read from HorsePlayer's LETTER_ fields.
        /// </summary>
        private static readonly Dictionary<char, bool[]> Letters = "HORSE".ToDictionary(letter => letter,
            letter => (bool[])typeof(HorsePlayer).GetField("LETTER_" + letter, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));

        public string Screen()
        {
            var screen = new StringBuilder();
            foreach (MonoBehaviour shown in UnityEngine.Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None).Where(Shown))
            {
                switch (shown)
                {
                    // Empty texts are skipped, and a text whose alpha is below 1 is marked dimmed.
                    case TextMeshProUGUI text when text.enabled && text.text.Length > 0:
                        screen.AppendLine($"{text.text}{(text.color.a < 1f ? " (dimmed)" : "")}");
                        break;
                    case Image image when image.name == "Background" && image.sprite != null:
                        screen.AppendLine($"Background: {image.sprite.name}");
                        break;
                    case Carousel2 _:
                        screen.AppendLine("Carousel: " + string.Join(" | ", entries.Select(e => e == selectedEntry ? $"[{e.name}]" : e.name)));
                        break;
                    // Displays inside a Nine Ball player are left out here because that player's
                    // own line already lists them.
                    case Display display when display.GetComponentInParent<NineBallPlayer>() == null:
                        screen.AppendLine($"{display.name}: {Show(display.DisplayValue)}");
                        break;
                    case ClassicGame classic:
                        screen.AppendLine($"Balls left: {Read(classic.ballsRemaining)}");
                        break;
                    case NineBallPlayer player when player.Visible:
                        screen.AppendLine($"{player.name}{Turn(player.Selected)}: balls {string.Join(" ", player.balls.Select(b => Show(b.display.DisplayValue)))}, total {Show(player.Total.display.DisplayValue)}");
                        break;
                    case HorseGame horse:
                        screen.AppendLine($"Target: {Read(horse.targetDigit1)}{Read(horse.targetDigit2)}{Read(horse.targetDigit3)}");
                        break;
                    case HorsePlayer player:
                        // A HORSE player's turn is taken from its scale: any x scale above 1
                        // counts as its turn.
                        screen.AppendLine($"{player.name}{Turn(player.transform.localScale.x > 1f)}: {Read(player.letterH, true)}{Read(player.letterO, true)}{Read(player.letterR, true)}{Read(player.letterS, true)}{Read(player.letterE, true)}");
                        break;
                    case SkricketGame skricket:
                        screen.AppendLine($"Balls this turn: {skricket.ballIndicators.Count(b => b.activeSelf)}");
                        break;
                    case SkricketPlayer player:
                        var rings = new[] { player.ring10Status, player.ring20Status, player.ring30Status, player.ring40Status, player.ring50Status, player.ring100Status };
                        // Only a sprite alpha of exactly 1 marks the turn, and the builder sets
                        // 0.5. A ring prints its marker sprite's name when the marker is enabled
                        // and a dash otherwise, as in "10:X 20:-".
                        screen.AppendLine($"{player.name}{Turn(player.playerSprite.color.a == 1f)}: score {string.Concat(player.scoreDigits.Select(Read))}, rings "
                            + string.Join(" ", rings.Select((r, i) => $"{new[] { 10, 20, 30, 40, 50, 100 }[i]}:{(r.hitMarker.enabled ? r.hitMarker.sprite.name : "-")}")));
                        break;
                    // Printed only when the private gameOverSprite renderer is enabled.
                    case GameOver gameOver when ((SpriteRenderer)typeof(GameOver).GetField("gameOverSprite", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gameOver)).enabled:
                        screen.AppendLine("GAME OVER");
                        break;
                    case OperatorMenu menu:
                        menu.Print(screen);
                        break;
                }
            }
            return screen.ToString();
        }

        /// <summary>
        /// Hidden: inactive, under a turned-off canvas, or on a game panel that is not running.
        /// </summary>
        private static bool Shown(MonoBehaviour component)
        {
            // GetComponentInParent starts at the component's own object, so the nearest canvas and
            // game count even when they are on that same object.
            Canvas canvas = component.GetComponentInParent<Canvas>();
            SkeeBallGame game = component.GetComponentInParent<SkeeBallGame>();
            return component.gameObject.activeInHierarchy && (canvas == null || canvas.enabled) && (game == null || game.enabled);
        }

        /// <summary>
        /// A display with no value prints a dash.
        /// </summary>
        private static string Show(int? value) => value?.ToString() ?? "-";

        private static string Turn(bool active) => active ? " (turn)" : "";

        /// <summary>
        /// A seven-segment display's digit or HORSE letter, read from its segments' colours.
        /// </summary>
        private static string Read(SevenSegmentNumber digit) => Read(digit, false);

        private static string Read(SevenSegmentNumber digit, bool letter)
        {
            // A segment counts as lit only when its colour equals onColor exactly.
            bool[] lit = digit.segments.Select(s => s.color.Equals(digit.onColor)).ToArray();
            string asLetter = Letters.Where(l => l.Value.SequenceEqual(lit)).Select(l => l.Key.ToString()).FirstOrDefault();
            // With every segment dark an underscore is printed, before any table match is tried.
            if (!lit.Contains(true)) return "_";
            // In letter mode, a pattern that matches a letter prints the letter even if it also
            // matches a digit; in digit mode the digit wins and the letter is only a fallback.
            if (letter && asLetter != null) return asLetter;
            for (int d = 0; d < 10; d++)
            {
                if (Enumerable.Range(0, 7).All(s => Digits[d, s] == lit[s])) return d.ToString();
            }
            // When no digit or letter matches, ? is printed.
            return asLetter ?? "?";
        }
    }
}
