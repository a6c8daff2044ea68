/*
 * Keeps one long-lived object that switches game scenes. StartFadeLoad starts a coroutine on that
 * object which darkens fadeImage, loads the scene additively, makes it the active scene, hides the
 * registered menu canvas and fades back in. The static Instance is set by the first Awake.
 * SetMainCanvas must be called before a load for the canvas to be hidden.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Core.Assets.Core.Scripts.Utilities
{
    /// <summary>
    /// Loads a game scene additively behind a fade and makes it the active scene. The first
    /// instance is kept across loads.
    /// </summary>
    public class SceneTransitionManager : MonoBehaviour
    {
        [SerializeField] private Image fadeImage;
        [SerializeField] private float fadeDuration = 0.5f;

        public static SceneTransitionManager Instance { get; private set; }

        public string currentSceneName;

        private Canvas mainCanvas;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                // A later copy, such as one built with a newly loaded scene, removes itself so
                // that Instance stays the first.
                Destroy(gameObject);
            }
        }

        public void SetMainCanvas(Canvas canvas)
        {
            mainCanvas = canvas;
        }

        /// <summary>
        /// With no Instance the scene is loaded additively at once, with no fade.
        /// </summary>
        public static void StartFadeLoad(string sceneName)
        {
            if (Instance == null)
            {
                SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
                return;
            }

            Instance.StartCoroutine(Instance.FadeLoad(sceneName));
        }

        private IEnumerator FadeLoad(string sceneName)
        {
            yield return Fade(1f);
            yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

            // Runs only after the load has finished, since a scene must be loaded before it can
            // become the active scene.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
            currentSceneName = sceneName;

            if (mainCanvas != null)
                mainCanvas.enabled = false;

            yield return Fade(0f);
        }

        private IEnumerator Fade(float targetAlpha)
        {
            if (fadeImage == null)
                yield break;

            float startAlpha = fadeImage.color.a;
            for (float elapsed = 0f; elapsed < fadeDuration; elapsed += Time.deltaTime)
            {
                SetAlpha(Mathf.Lerp(startAlpha, targetAlpha, elapsed / fadeDuration));
                yield return null;
            }

            // The loop stops before elapsed reaches fadeDuration, so this sets the exact target;
            // with a fadeDuration of zero or less the loop never runs and the alpha jumps straight
            // here.
            SetAlpha(targetAlpha);
        }

        private void SetAlpha(float alpha)
        {
            Color color = fadeImage.color;
            fadeImage.color = new Color(color.r, color.g, color.b, alpha);
        }
    }
}
