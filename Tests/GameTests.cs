/*
 * Plays each game through Cabinet. Cabinet turns text commands such as "ball 3", "button 3" and
 * "wait 0.5" into cabinet input and returns the screen as text. Support.StartGame opens a game by
 * carousel index and can log hardware output such as tickets, sounds and the ball gate to a
 * writer. The checks cover scoring, turn order, end of game, rewards and the return to the
 * carousel. The Hit and Miss helpers read the HORSE target off the screen, so those tests need not
 * know which hole each turn requires.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Core;
using Assets.Core.Assets.Core.Scripts.Utilities;
using Example;
using Xunit;

namespace Tests
{
    public class GameTests
    {
        /// <summary>
        /// Carousel positions of the four games, in the order the carousel lists them.
        /// </summary>
        private const int Classic = 0, NineBall = 1, Horse = 2, Skricket = 3;

        [Fact]
        public void ClassicPlaysNineBallsAndGoesBackToTheMenu()
        {
            var output = new StringWriter();
            var cabinet = Support.StartGame(Classic, 0, output);
            int[] scores = { 10, 20, 30, 40, 50, 100, 100, 10, 10 };
            int total = 0;
            string screen = null;
            for (int ball = 0; ball < 9; ball++)
            {
                // Holes 1 to 7 for the first seven balls, then hole 1 twice. For ball 7 this gives
                // Math.Min(8, 7) - 6 = 1. The scores array shows hole 7 also counts 100, so the
                // total ends at 370 with 0 balls left.
                screen = cabinet.Play($"ball {Math.Min(ball + 1, 7) - (ball >= 7 ? 6 : 0)}");
                total += scores[ball];
                Assert.Contains($"Score: {total}\n", screen);
                Assert.Contains($"Balls left: {8 - ball}\n", screen);
            }
            Assert.Contains("GAME OVER", screen);

            // After GAME OVER, button 3 and half a second bring back the carousel with Classic
            // selected.
            screen = cabinet.Play("button 3", "wait 0.5");
            Assert.Contains("Carousel: [Classic]", screen);
            Assert.Null(SceneTransitionManager.Instance.currentSceneName);
            // A new game still starts from the menu. Coin adds a credit, button 2 waits out the
            // 0.5 s cooldown, button 3 twice selects and fires, and the last second covers the
            // fade.
            Assert.Contains("Player 1 (turn)", cabinet.Play("coin", "button 2", "wait 0.5", "button 3", "button 3", "wait 1"));
        }

        [Fact]
        public void ClassicDispensesTicketsForFiftyAndHundredAndIgnoresBallsAfterTheNinth()
        {
            var output = new StringWriter();
            var cabinet = Support.StartGame(Classic, 0, output);
            cabinet.Play("ball 4", "ball 1", "button 3");
            // The two balls and the button press before this point leave the score at 0.
            Assert.Contains("Score: 0\n", cabinet.Screen());

            cabinet.Play("ball 5", "ball 6", "ball 7", "ball 1", "ball 2", "ball 3", "ball 4", "ball 1");
            // Among balls 5, 6, 7, 1, 2, 3, 4, 1, only the 50 pays a ticket (1) and the two 100s
            // pay 4 each.
            Assert.Equal(new[] { "1", "4", "4" }, Tickets(output));
            string screen = cabinet.Play("ball 6");
            // The ninth counted ball, a 100, brings 360 up to 460 and ends the game.
            Assert.Contains("Score: 460\n", screen);
            Assert.Contains("GAME OVER", screen);

            Assert.Contains("Score: 460\n", cabinet.Play("ball 7", "ball 5"));
            // Four ticket lines in all: three from before plus one for the ninth ball's 100. Balls
            // after GAME OVER add no ticket and no score.
            Assert.Equal(3, Tickets(output).Length - 1);
        }

        [Fact]
        public void ClassicWithNoAudioSourcePlaysToGameOver()
        {
            var cabinet = Support.StartGame(Classic, 0);
            // Clears the game's AudioSource, so the run must reach GAME OVER with no audio source
            // at all.
            Cabinet.Set(UnityEngine.Object.FindFirstObjectByType<ClassicGame>(), "AudioSource", null);
            Assert.Contains("GAME OVER", cabinet.Play(Enumerable.Repeat("ball 1", 9).ToArray()));
        }

        [Fact]
        public void NineBallPlaysThreeRoundsAndGoesBackToTheMenu()
        {
            var cabinet = Support.StartGame(NineBall, 0);
            string screen = null;
            for (int ball = 0; ball < 9; ball++)
            {
                screen = cabinet.Play("ball 2");
            }
            // One player with three balls per round over three rounds: nine 20s total 180.
            Assert.Contains("Player 1 (turn): balls 20 20 20 20 20 20 20 20 20, total 180", screen);
            Assert.Contains("GAME OVER", screen);
            Assert.Contains("Carousel: Classic | [Nine Ball]", cabinet.Play("button 3", "wait 0.5"));
        }

        [Fact]
        public void NineBallPassesTheTurnInOrderAndWrapsIntoTheNextRound()
        {
            // With 2 here, the screen shows three players and no fourth.
            var cabinet = Support.StartGame(NineBall, 2);
            string screen = cabinet.Play("ball 1", "ball 1", "ball 1");
            Assert.Contains("Player 2 (turn)", screen);
            screen = cabinet.Play("ball 2", "ball 2", "ball 2", "ball 3", "ball 3");
            Assert.Contains("Player 3 (turn): balls 30 30 -", screen);
            screen = cabinet.Play("ball 3");
            Assert.Contains("Player 1 (turn): balls 10 10 10 - ", screen);
            Assert.DoesNotContain("Player 4", screen);

            // Seventeen 50s finish round two (9 balls), give players 1 and 2 round three (6
            // balls), and leave player 3 two balls. That makes 90 + 250 = 340, with one ball still
            // to play.
            for (int ball = 0; ball < 17; ball++)
            {
                screen = cabinet.Play("ball 5");
            }
            Assert.Contains("Player 3 (turn): balls 30 30 30 50 50 50 50 50 -, total 340", screen);
            Assert.DoesNotContain("GAME OVER", screen);
            Assert.Contains("GAME OVER", cabinet.Play("ball 5"));
        }

        [Fact]
        public void HorseEliminatesOnTheSecondMissOnEAndGoesBackToTheMenu()
        {
            var output = new StringWriter();
            var cabinet = Support.StartGame(Horse, 0, output);
            Assert.Contains("Ball gate: release 9 balls", output.ToString());
            // Player 1 hits and player 2 misses each time. The fifth miss leaves HORS_ unchanged
            // and only the sixth adds the E, so six misses eliminate.
            string[] letters = { "H____", "HO___", "HOR__", "HORS_", "HORS_", "HORSE" };
            string screen = null;
            foreach (string expected in letters)
            {
                Hit(cabinet);
                screen = Miss(cabinet);
                // The turn marker depends on whose turn comes next, so the pattern accepts the
                // name with or without it.
                Assert.Matches($@"Player 2( \(turn\))?: {expected}", screen);
            }
            Assert.Contains("Player 1: _____", screen);
            Assert.Contains("GAME OVER", screen);
            // Finds the last ball gate line in the log, which must be a hold once the game is
            // over.
            Assert.EndsWith("Ball gate: hold", output.ToString().Split('\n').Last(l => l.StartsWith("Ball gate")).Trim());
            Assert.Contains("Carousel: Classic | Nine Ball | [HORSE]", cabinet.Play("button 3", "wait 0.5"));
        }

        [Fact]
        public void HorseSkipsAnEliminatedPlayerUntilOneIsLeft()
        {
            var cabinet = Support.StartGame(Horse, 1);
            // Each round, two hits and then a miss by the third player spell HORSE for player 3
            // after six rounds, using the same E rule as above.
            for (int turn = 0; turn < 6; turn++)
            {
                Hit(cabinet);
                Hit(cabinet);
                Miss(cabinet);
            }
            string screen = cabinet.Screen();
            Assert.Contains("Player 3: HORSE", screen);
            Assert.Contains("Player 1 (turn)", screen);
            // Player 3 is out, so the turn goes from 1 to 2 and back to 1.
            Assert.Contains("Player 2 (turn)", Hit(cabinet));
            Assert.Contains("Player 1 (turn)", Hit(cabinet));

            // One miss plus five more in the loop give player 1 six misses. The game must not end
            // before the last one, when player 1 is left with HORSE.
            Miss(cabinet);
            for (int turn = 0; turn < 5; turn++)
            {
                Assert.DoesNotContain("GAME OVER", Hit(cabinet));
                Miss(cabinet);
            }
            Assert.Contains("GAME OVER", cabinet.Screen());
            Assert.Matches(@"Player 1( \(turn\))?: HORSE", cabinet.Screen());
        }

        [Theory]
        [InlineData(RewardType.None, 0, 0)]
        [InlineData(RewardType.Credit, 1, 0)]
        [InlineData(RewardType.Ticket, 0, 1)]
        public void HorsePaysTheConfiguredReward(RewardType reward, int credits, int tickets)
        {
            ConfigManager.Settings.HorseGame.RewardType = reward;
            try
            {
                var output = new StringWriter();
                var cabinet = Support.StartGame(Horse, 0, output);
                for (int turn = 0; turn < 6; turn++)
                {
                    Hit(cabinet);
                    Miss(cabinet);
                }
                // Ticket lines are counted over the whole run, so with RewardType.Ticket exactly
                // one line is expected.
                Assert.Equal(tickets, Tickets(output).Length);
                Assert.Contains($"Credits: {credits}", cabinet.Play("button 3", "wait 0.5"));
            }
            finally
            {
                // The reward type lives in the shared settings, so it is put back even when an
                // assertion fails.
                ConfigManager.Settings.HorseGame.RewardType = RewardType.None;
            }
        }

        [Fact]
        public void SkricketWinsByClosingEveryRingAndGoesBackToTheMenu()
        {
            var output = new StringWriter();
            var cabinet = Support.StartGame(Skricket, 0, output);
            // The game starts with fifteen minutes, the same 900 seconds the timeout test waits
            // out.
            Assert.Contains("Time: 15:00", cabinet.Screen());
            string screen = null;
            // Player 1 closes one ring each turn with three balls. Player 2 only hits the 10 ring,
            // which player 1 has already closed, so player 2 scores nothing.
            for (int ring = 1; ring <= 6; ring++)
            {
                screen = cabinet.Play($"ball {ring}", $"ball {ring}", $"ball {ring}");
                if (ring < 6)
                {
                    screen = cabinet.Play("ball 1", "ball 1", "ball 1");
                }
            }
            Assert.Contains("Player 1: score 0000, rings 10:closed 20:closed 30:closed 40:closed 50:closed 100:closed", screen);
            Assert.Contains("Player 2 (turn): score 0000, rings 10:closed 20:O", screen);
            Assert.Contains("GAME OVER", screen);
            // Player 1 closes every ring with no lower score, so the win sound plays.
            Assert.Contains("Sound: GameWinClip", output.ToString());
            Assert.Contains("Carousel: Classic | Nine Ball | HORSE | [Skricket]", cabinet.Play("button 3", "wait 0.5"));
        }

        [Fact]
        public void SkricketScoresPastTheThirdHitOnlyWhileAnOpponentHasTheRingOpen()
        {
            var cabinet = Support.StartGame(Skricket, 0);
            // One hit on a ring shows "/", two show "X" and three show "closed". After the third
            // ball the turn marker leaves player 1.
            Assert.Contains("Player 1 (turn): score 0000, rings 10:/ 20:O", cabinet.Play("ball 1"));
            Assert.Contains("Player 1 (turn): score 0000, rings 10:X", cabinet.Play("ball 1"));
            Assert.Contains("Player 1: score 0000, rings 10:closed", cabinet.Play("ball 1"));
            cabinet.Play("ball 2", "ball 2", "ball 2");
            // Player 2 has closed 20 but not 10, so player 1's fourth hit on 10 scores 10. The two
            // 40s only mark.
            Assert.Contains("Player 1: score 0010", cabinet.Play("ball 1", "ball 4", "ball 4"));

            cabinet.Play("ball 1", "ball 1", "ball 1");
            // Both players now have 10 closed, so the extra 10 scores nothing.
            Assert.Contains("Player 1: score 0010", cabinet.Play("ball 1", "ball 5", "ball 5"));

            // In each pair of turns player 2 plays three 20s, then player 1 plays three 100s.
            // Player 1's first three close 100, and the next four turns score 300 each while
            // player 2 has 100 open: 10 + 1200 = 1210.
            for (int turn = 0; turn < 5; turn++)
            {
                cabinet.Play("ball 2", "ball 2", "ball 2", "ball 6", "ball 6", "ball 6");
            }
            Assert.Contains("Player 1: score 1210", cabinet.Screen());
        }

        [Fact]
        public void SkricketClosingEveryRingDoesNotWinBehindAHigherScore()
        {
            var cabinet = Support.StartGame(Skricket, 0);
            string screen = null;
            for (int ring = 1; ring <= 6; ring++)
            {
                screen = cabinet.Play($"ball {ring}", $"ball {ring}", $"ball {ring}");
                if (ring < 6)
                {
                    // After rings 1 and 2, player 2 closes 100 and then scores 300 on it while
                    // player 1 still has 100 open. After that, player 2's 10s score nothing.
                    // Player 1 closes every ring on 0 and must not win behind 300.
                    string hole = ring <= 2 ? "ball 6" : "ball 1";
                    screen = cabinet.Play(hole, hole, hole);
                }
            }
            Assert.Contains("Player 1: score 0000, rings 10:closed 20:closed 30:closed 40:closed 50:closed 100:closed", screen);
            Assert.Contains("Player 2 (turn): score 0300", screen);
            Assert.DoesNotContain("GAME OVER", screen);
        }

        /// <summary>
        /// Each case plays the balls and then runs the clock out. In the first, player 1's extra 10
        /// scores while player 2 has 10 open, so player 1 wins on score. In the second, both are on
        /// 0 and player 1 has more hits (3 to 2). In the third, it is 0 to 0 with 3 hits each, a
        /// tie, so no win sound plays.
        /// </summary>
        [Theory]
        [InlineData(new[] { 1, 1, 1, 2, 2, 2, 1 }, true)]
        [InlineData(new[] { 1, 1, 1, 2, 2 }, true)]
        [InlineData(new[] { 1, 1, 1, 2, 2, 2 }, false)]
        public void SkricketAtTimeOutTheHigherScoreWinsThenTheMostHitsElseATie(int[] balls, bool won)
        {
            var output = new StringWriter();
            var cabinet = Support.StartGame(Skricket, 0, output);
            cabinet.Play(balls.Select(b => $"ball {b}").ToArray());
            // 899 seconds is one short of the 900 on the clock, so the game must still be running.
            Assert.DoesNotContain("GAME OVER", cabinet.Play("wait 899"));
            string screen = cabinet.Play("wait 1");
            Assert.Contains("Time: 00:00", screen);
            Assert.Contains("GAME OVER", screen);
            Assert.Equal(won, output.ToString().Contains("Sound: GameWinClip"));
        }

        private static string[] Tickets(StringWriter output)
        {
            // Collects the count from each ticket dispenser line, in the order the lines were
            // logged.
            return Regex.Matches(output.ToString(), @"Ticket dispenser: (\d+)").Select(m => m.Groups[1].Value).ToArray();
        }

        private static string Hit(Cabinet cabinet) => cabinet.Play($"ball {Hole(cabinet, true)}");

        private static string Miss(Cabinet cabinet) => cabinet.Play($"ball {Hole(cabinet, false)}");

        /// <summary>
        /// The hole that hits, or misses, the HORSE target on the screen.
        /// </summary>
        private static int Hole(Cabinet cabinet, bool hit)
        {
            int target = int.Parse(Regex.Match(cabinet.Screen(), @"Target: (\d+)").Groups[1].Value);
            // Maps the target score to its hole: 100 is hole 6, and 10 to 50 are holes 1 to 5. For
            // a miss, hole % 5 + 1 always differs from the hole (for example 5 goes to 1 and 6
            // goes to 2).
            int hole = target == 100 ? 6 : target / 10;
            return hit ? hole : hole % 5 + 1;
        }
    }
}
