using UnityEngine;
using Assets.Core;
using Assets.Core.Assets.Core.Scripts.Utilities;

namespace Assets
{
    /// <summary>
    /// Base for machine games: forwards ball and button sensor events to the virtual handlers, and
    /// EndGame goes back to the game menu.
    /// </summary>
    public class SkeeBallGame : MonoBehaviour
    {
        [Header("Event Channels")]
        [SerializeField] protected BallSensorEventChannel ballSensorEventChannel;
        [SerializeField] protected ButtonSensorEventChannel buttonSensorEventChannel;

        public int MinPlayers = 1;
        public int MaxPlayers = 1;

        [TextArea(3, 5)]
        public string GameDescription = "";

        protected virtual void OnBallPlayed(object sender, BallPlayedEventArgs e)
        { }

        // Triggered by button sensor
        protected virtual void OnButtonPressed(object sender, ButtonPressedEventArgs e)
        { }

        // Triggered when the game wants to restart
        protected virtual void OnRestartGame(object sender, RestartGameEventArgs e)
        { }

        /// <summary>
        /// Starts a game with the chosen player count; the base does nothing.
        /// </summary>
        public virtual void PlayGame(int playerCount)
        {
        }

        protected virtual void OnBallSensor(BallSensorEvent evt)
        {
            // The ball sensor id is passed on as BallNumber.
            OnBallPlayed(this, new BallPlayedEventArgs(evt.SensorId));
        }

        protected virtual void OnButtonSensor(ButtonSensorEvent evt)
        {
            OnButtonPressed(this, new ButtonPressedEventArgs(evt.SensorId));
        }

        /// <summary>
        /// Every enable subscribes and then raises OnRestartGame, so re-enabling a game restarts
        /// it.
        /// </summary>
        protected void OnEnable()
        {
            // Subscribe to the Event Channels
            if (ballSensorEventChannel != null)
                ballSensorEventChannel.OnEventRaised += OnBallSensor;

            if (buttonSensorEventChannel != null)
                buttonSensorEventChannel.OnEventRaised += OnButtonSensor;

            // Trigger restart when enabled
            OnRestartGame(this, new RestartGameEventArgs());

        }

        /// <summary>
        /// Must remove exactly what OnEnable added; a channel swapped while enabled keeps its old
        /// handler attached.
        /// </summary>
        protected void OnDisable()
        {
            // Unsubscribe from Event Channels
            if (ballSensorEventChannel != null)
                ballSensorEventChannel.OnEventRaised -= OnBallSensor;

            if (buttonSensorEventChannel != null)
                buttonSensorEventChannel.OnEventRaised -= OnButtonSensor;
        }

        protected void EndGame()
        {
            Debug.Log("[SkeeBallGame] EndGame called - returning to main menu");

            // Find the GameChooser2
            GameChooser2 gameChooser = FindFirstObjectByType<GameChooser2>();

            // Unload this game scene
            UnityEngine.SceneManagement.Scene currentScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
            // The active scene is taken to be this game's scene.
            string sceneName = currentScene.name;

            if (SceneTransitionManager.Instance != null)
            {
                Debug.Log($"[SkeeBallGame] Unloading scene: {sceneName}");

                // Use a coroutine on the transition manager to unload the scene, as the unload
                // destroys this object and would stop a coroutine of its own
                SceneTransitionManager.Instance.StartCoroutine(FadeAndUnloadScene(sceneName));
            }
            else
            {
                Debug.LogWarning("[SkeeBallGame] SceneTransitionManager not found! Unloading scene directly.");
                UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(sceneName);
            }

            // Return to the game selection menu
            if (gameChooser != null)
            {
                // Runs straight after the unload starts, without waiting for it to finish.
                gameChooser.ReturnToGameSelection();
                Debug.Log("[SkeeBallGame] Called GameChooser2.ReturnToGameSelection()");
            }
            else
            {
                Debug.LogWarning("[SkeeBallGame] GameChooser2 not found! Cannot return to game selection.");
            }
        }

        /// <summary>
        /// Clears currentSceneName only after the unload has finished.
        /// </summary>
        private System.Collections.IEnumerator FadeAndUnloadScene(string sceneName)
        {
            // Wait for the scene to unload
            yield return UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(sceneName);

            // Reset the SceneManager's current scene reference
            if (SceneTransitionManager.Instance != null)
            {
                SceneTransitionManager.Instance.currentSceneName = null;
            }
        }
    }
}
