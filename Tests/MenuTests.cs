/*
 * Drives the carousel menu through Cabinet: browsing with a cooldown, player selection against
 * credits, firing into a game, and the operator and panel scenes. Several tests instead build a
 * few GameObjects by hand on the engine and run frames to check single components. FreePlay is
 * shared in ConfigManager.Settings, so the tests that switch it on switch it back off.
 */
using System;
using System.IO;
using Assets.Core;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class MenuTests
    {
        [Fact]
        public void BrowsingClampsAtBothEndsWithACooldownAndShowsTheEntrysBackground()
        {
            var cabinet = new Cabinet(TextWriter.Null);
            // Button 1 at the first entry stays on Classic.
            Assert.Contains("Carousel: [Classic] | Nine Ball", cabinet.Play("button 1", "wait 0.5"));

            string screen = cabinet.Play("button 2");
            Assert.Contains("Classic | [Nine Ball] | HORSE", screen);
            Assert.Contains("Background: Nine Ball background", screen);
            // The second press comes inside the half-second cooldown, so the selection stays on
            // Nine Ball.
            Assert.Contains("[Nine Ball]", cabinet.Play("button 2"));

            cabinet.Play("wait 0.5", "button 2", "wait 0.5", "button 2", "wait 0.5");
            // After two more waited moves reach Skricket, a further move stays there because it is
            // the last entry.
            Assert.Contains("HORSE | [Skricket]", cabinet.Play("button 2"));
        }

        [Fact]
        public void SelectAddsPlayersWhileCreditsAllowUpToTheMaximumAndBackReturns()
        {
            var cabinet = new Cabinet(TextWriter.Null);
            string screen = cabinet.Play("coin", "coin", "coin", "button 2", "wait 0.5", "button 3");
            Assert.Contains("Min: 1 Max: 7", screen);
            Assert.Contains("9 Ball Challenge", screen);
            Assert.Contains("Players: 1", screen);

            // Three presses from one player stop at three, the most that three credits pay for.
            screen = cabinet.Play("button 2", "button 2", "button 2");
            Assert.Contains("Players: 3", screen);
            Assert.Contains("Credits Needed: 3", screen);

            // Button 1 leaves player selection and returns to the carousel at the same entry.
            screen = cabinet.Play("button 1");
            Assert.Contains("Classic | [Nine Ball] | HORSE", screen);
            Assert.DoesNotContain("Players:", screen);
        }

        [Fact]
        public void SelectPastTheMaximumAddsNoPlayerEvenInFreePlay()
        {
            ConfigManager.Settings.FreePlay = true;
            try
            {
                var cabinet = new Cabinet(TextWriter.Null);
                // Classic stays at one player however many presses follow, even when credits are
                // not needed.
                string screen = cabinet.Play("button 3", "button 2", "button 2");
                Assert.Contains("Players: 1", screen);
                Assert.Contains("Free Play", screen);
            }
            finally
            {
                ConfigManager.Settings.FreePlay = false;
            }
        }

        [Fact]
        public void FirePaysAndFadesIntoTheGameWithTheChosenPlayers()
        {
            var cabinet = new Cabinet(TextWriter.Null);
            cabinet.Play("coin", "coin", "coin", "button 2", "wait 0.5", "button 3", "button 2");
            // Two players cost two of the three credits. The scene only changes once the fade has
            // run.
            string screen = cabinet.Play("button 3");
            Assert.Contains("Credits: 1", screen);
            Assert.Equal("Scenes/Menu", SceneManager.GetActiveScene().name);

            screen = cabinet.Play("wait 1");
            Assert.Equal("Scenes/NineBall", SceneManager.GetActiveScene().name);
            Assert.Contains("Player 1 (turn): balls - -", screen);
            Assert.Contains("Player 2: balls", screen);
            Assert.DoesNotContain("Player 3", screen);
            // Credits are no longer shown once the game is running.
            Assert.DoesNotContain("Credits:", screen);
        }

        [Fact]
        public void FireWithTooFewCreditsStartsNothing()
        {
            var cabinet = new Cabinet(TextWriter.Null);
            // With no coins, the second button 3 fires nothing: Play is shown dimmed and the menu
            // scene stays.
            string screen = cabinet.Play("button 3", "button 3", "wait 1");
            Assert.Contains("Play (dimmed)", screen);
            Assert.Equal("Scenes/Menu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void InputIsIgnoredWhileAGameRuns()
        {
            var cabinet = Support.StartGame(0, 0);
            // Input that would browse the carousel must leave the running Classic game untouched.
            string screen = cabinet.Play("button 2", "wait 0.5", "button 1");
            Assert.Contains("Balls left: 9", screen);
            Assert.DoesNotContain("Carousel", screen);
        }

        [Fact]
        public void OperatorLoadsTheOperatorSceneWhereSetSavesTheConfig()
        {
            var output = new StringWriter();
            var cabinet = new Cabinet(output);
            string screen = cabinet.Play("operator", "wait 0.1");
            Assert.Contains("Global Settings [>]", screen);

            // The set command writes the value through to the config file and updates the shown
            // item in the same step.
            screen = cabinet.Play("set Games[1].BallCount 12");
            Assert.Contains("Ball Count = 12, saved", output.ToString());
            Assert.Contains("\"BallCount\": 12", File.ReadAllText(Environment.GetEnvironmentVariable("SKEEBALL_CONFIG")));
            Assert.Contains("Ball Count [12]", screen);
        }

        [Fact]
        public void PanelsStartTheGameInPlaceAndShowTheCarouselWhenItEnds()
        {
            ConfigManager.Settings.FreePlay = true;
            var output = new StringWriter();
            var cabinet = new Cabinet(output, panels: true);
            // Button 3 and then button 1 enter and leave selection. The ball after them lands in
            // the menu and must pay no ticket.
            cabinet.Play("button 3", "button 1", "ball 5");
            string screen = cabinet.Play("button 3", "button 3", "wait 0.1");
            // Switched off here rather than in a finally, so a failure before this line leaves
            // FreePlay on.
            ConfigManager.Settings.FreePlay = false;
            Assert.DoesNotContain("Ticket dispenser", output.ToString());
            Assert.Equal("Scenes/Panels", SceneManager.GetActiveScene().name);
            Assert.Contains("Balls left: 9", screen);
            Assert.DoesNotContain("Player 1", screen);

            for (int i = 0; i < 9; i++)
            {
                screen = cabinet.Play("ball 2");
            }
            Assert.Contains("Score: 180", screen);
            screen = cabinet.Play("button 3", "wait 0.5");
            Assert.Contains("Carousel: [Classic]", screen);
            Assert.DoesNotContain("Score", screen);
            // The carousel answers input again once the panel game has ended.
            Assert.Contains("Classic | [Nine Ball]", cabinet.Play("button 2"));
        }

        [Fact]
        public void FullScreenScalesItsSpriteToTheCamerasView()
        {
            Engine.Reset();
            var camera = new GameObject("Camera").AddComponent<Camera>();
            camera.orthographicSize = 5f;
            camera.transform.position = new Vector3(2f, 3f, -10f);
            var sprite = new GameObject("Backdrop");
            sprite.AddComponent<SpriteRenderer>().sprite = new Sprite("backdrop", new Vector2(4f, 2f));
            sprite.AddComponent<FullScreen>();
            Engine.RunFrame(0.1f);
            // An orthographic size of 5 gives a view 10 units high. At 1920 by 1080 the view is 10
            // × 1920 / 1080 ≈ 17.78 wide, so the 4-wide sprite scales by about 4.44 and the 2-high
            // one by 5. The sprite also moves to the camera's x.
            Assert.Equal(10f * 1920 / 1080 / 4f, sprite.transform.localScale.x, 3);
            Assert.Equal(5f, sprite.transform.localScale.y, 3);
            Assert.Equal(2f, sprite.transform.position.x);
        }

        [Fact]
        public void EndGameQuitsOnEscape()
        {
            var cabinet = new Cabinet(TextWriter.Null);
            cabinet.Play("wait 0.1");
            Assert.False(cabinet.Quit);
            cabinet.Play("escape");
            Assert.True(cabinet.Quit);
        }

        [Fact]
        public void ErrorMessageShowsAMessageAndAnExceptionsMessage()
        {
            Engine.Reset();
            var gameObject = new GameObject("Error");
            var message = gameObject.AddComponent<ErrorMessage>();
            message.myText = gameObject.AddComponent<TextMeshProUGUI>();
            message.myText.text = "old";
            Engine.RunFrame(0.1f);
            // The first frame clears whatever text the label held.
            Assert.Equal("", message.myText.text);
            message.UpdateMessage("Tilt");
            Assert.Equal("Tilt", message.myText.text);
            message.Error(new InvalidOperationException("No board"));
            Assert.Equal("No board", message.myText.text);
        }

        [Fact]
        public void DropdownSampleShowsBothValuesOrItsError()
        {
            Engine.Reset();
            var gameObject = new GameObject("Dropdowns");
            var text = gameObject.AddComponent<TextMeshProUGUI>();
            var without = new GameObject("Without").AddComponent<TMP_Dropdown>();
            var with = new GameObject("With").AddComponent<TMP_Dropdown>();
            var sample = gameObject.AddComponent<DropdownSample>();
            Cabinet.Set(sample, "text", text);
            Cabinet.Set(sample, "dropdownWithoutPlaceholder", without);
            Cabinet.Set(sample, "dropdownWithPlaceholder", with);

            (without.value, with.value) = (2, 1);
            sample.OnButtonClick();
            Assert.Equal("Selected values:\n2 - 1", text.text);
            with.value = -1;
            sample.OnButtonClick();
            Assert.Equal("Error: Please make a selection", text.text);
        }

        [Fact]
        public void CarouselEntryInteractLoadsItsLevel()
        {
            var cabinet = new Cabinet(TextWriter.Null);
            var entry = ScriptableObject.CreateInstance<CarouselEntry>();
            // Points the entry at the operator scene. The Cabinet created first runs the frames in
            // which the load happens.
            Cabinet.Set(entry, "LevelNameToLoad", Cabinet.OperatorScene);
            entry.Interact();
            Assert.Contains("OPERATOR MENU", cabinet.Play("wait 0.1"));
            Assert.Equal(Cabinet.OperatorScene, SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void GameOverRaisesGameRoutineFinishedWhenItsAnimationEnds()
        {
            Engine.Reset();
            var gameOver = new GameObject("Game Over").AddComponent<GameOver>();
            var sprite = new GameObject("Sprite").AddComponent<SpriteRenderer>();
            var background = new GameObject("Background").AddComponent<SpriteRenderer>();
            Cabinet.Set(gameOver, "gameOverSprite", sprite);
            Cabinet.Set(gameOver, "gameOverEaseCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            int finished = 0;
            gameOver.GameRoutineFinished += (sender, e) => finished++;
            Engine.RunFrame(0.1f);

            // Shows the sprite at once but raises GameRoutineFinished only after frames have run.
            // Ten frames of 0.1 s cover the curve's one-second range.
            gameOver.FinishGameRoutine(background);
            Assert.True(sprite.enabled);
            Assert.Equal(0, finished);
            for (int i = 0; i < 10; i++) Engine.RunFrame(0.1f);
            Assert.Equal(1, finished);
            Assert.Equal(1f - 0.86f, background.color.r, 3);
        }
    }
}
