/*
 * Plays the game-over effect in three parts. FinishGameRoutine plays a clip, shows a sprite and
 * runs a coroutine that darkens a background and resizes the sprite along an ease curve, then
 * raises GameRoutineFinished. Restart hides the sprite and restores its scale and a white
 * background. Start must run first, because it caches the AudioSource and the sprite's starting
 * scale that the animation and Restart rely on.
 */
using System;
using System.Collections;
using UnityEngine;

public class GameOver : MonoBehaviour
{
    public AudioClip GameOverClip;
    private AudioSource AudioSource;

    [SerializeField] private SpriteRenderer gameOverSprite;
    [SerializeField] private AnimationCurve gameOverEaseCurve;
    [SerializeField] private float gameOverSpriteScale = 0.33f;

    [SerializeField][Range(0f, 1f)]
    private float gameOverOpacity = 0.86f;

    [SerializeField][Range(0.25f, 1f)]
    private float gameOverDuration = 0.5f;

    /// <summary>
    /// Keeps the running animation so that a repeated FinishGameRoutine call can stop it before
    /// starting another.
    /// </summary>
    private Coroutine _gameOverRoutine;

    /// <summary>
    /// The sprite scale cached in Start; the animation starts from its x value and Restart puts it
    /// back.
    /// </summary>
    private Vector3 _initialGameEndScale;

    public event EventHandler<EventArgs> GameRoutineFinished;

    // Start is called before the first frame update
    public void Start()
    {
        this.AudioSource = GetComponent<AudioSource>();

        if(this.gameOverSprite != null)
        {
            this.gameOverSprite.enabled = false;
            var gameSpriteRect = this.gameOverSprite.GetComponent<Transform>();
            this._initialGameEndScale = gameSpriteRect.localScale;
        }
    }

    /// <summary>
    /// The background passed here is written on every frame of the coroutine, so it must not be
    /// null.
    /// </summary>
    public void FinishGameRoutine (SpriteRenderer background)
    {        
        if (this.AudioSource != null && this.GameOverClip != null)
        {
            this.AudioSource.PlayOneShot(this.GameOverClip);
        }

        if (this._gameOverRoutine != null)
        {
            StopCoroutine(this._gameOverRoutine);
        }

        if (this.gameOverSprite != null)
        {
            this.gameOverSprite.enabled = true;
        }

        this._gameOverRoutine = StartCoroutine(LerpToGameOver(background));
    }

    public void Restart(SpriteRenderer spriteBackground)
    {
        if (this.gameOverSprite != null)
        {
            this.gameOverSprite.enabled = false;
            var gameSpriteRect = this.gameOverSprite.GetComponent<Transform>();
            gameSpriteRect.localScale = _initialGameEndScale;
        }

        if (spriteBackground != null)
        {
            spriteBackground.color = new Color(1f, 1f, 1f);
        }
    }

    IEnumerator LerpToGameOver(SpriteRenderer spriteBackground)
    {
        var elapsedTime = 0f;
        var gameSpriteRect = this.gameOverSprite != null ? this.gameOverSprite.GetComponent<Transform>() : null;

        if (this.gameOverDuration > 0)
        {
            while (elapsedTime <= this.gameOverDuration)
            {
                // Each frame maps elapsed/duration through the curve and lerps brightness from 1
                // down to 1 - gameOverOpacity. With 0.86 and a curve ending at 1, the background
                // ends as grey 0.14, and the sprite moves toward gameOverSpriteScale on both axes.
                var easePercentage = this.gameOverEaseCurve.Evaluate(elapsedTime / this.gameOverDuration);
                var backgroundOpacity = Mathf.Lerp(0f, this.gameOverOpacity, easePercentage);
                backgroundOpacity = 1f - backgroundOpacity;
                spriteBackground.color =
                    new Color(backgroundOpacity, backgroundOpacity, backgroundOpacity);

                var lerpSpriteSize = Mathf.Lerp(this._initialGameEndScale.x, this.gameOverSpriteScale, easePercentage);
                if (gameSpriteRect != null)
                {
                    gameSpriteRect.localScale = new Vector2(lerpSpriteSize, lerpSpriteSize);
                }

                // The loop ends once elapsed time passes the duration, so the last sampled frame
                // may sit just short of the curve's end.
                elapsedTime += Time.deltaTime;
                yield return null;
            }
        }

        // Raised even when the duration is not positive and no frame was animated.
        GameRoutineFinished?.Invoke(this, new EventArgs());
    }
}
