/*
 * Shows one player's ball boxes and total. PlayCurrentBall writes each value into the next box and
 * adds it to the score, and it ignores balls once every box is filled; ResetPlayer blanks all
 * boxes and the total. Each frame, Update scales and tints the row from Selected and shows or
 * hides all child sprites from Visible, and the game sets both flags.
 */
using Assets;
using System.Collections.Generic;
using UnityEngine;

public class NineBallPlayer : MonoBehaviour
{
    public bool Selected;
    public bool Visible;
    public float ScaleFactor = 1.0f;
    public List<NineBall> balls = new List<NineBall>();
    public Color SelectedColor = new Color(26, 26, 26, 230);
    public Color DefaultColor = new Color(26, 26, 26, 230);
    public NineBall Total;

    private Vector3 originalScale;
    private int currentBallIndex = 0;
    private int score = 0;

    // Start is called before the first frame update
    void Start()
    {
        // Captured once, so ScaleFactor always applies to the base size rather than compounding
        // each frame.
        originalScale = transform.localScale;
        ResetPlayer();
    }

    // Update is called once per frame
    void Update()
    {
        if (Selected)
        {
            Vector3 scale = originalScale * ScaleFactor;
            transform.localScale = scale;
            foreach (var ball in balls)
            {
                ball.GetComponent<SpriteRenderer>().color = SelectedColor;
            }

        }
        else
        {
            transform.localScale = originalScale;
            foreach (var ball in balls)
            {
                ball.GetComponent<SpriteRenderer>().color = DefaultColor;
            }
        }

        enableBalls();
    }

    private void enableBalls()
    {
        // Includes this object's own renderer as well as those on its ball and total children.
        SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
        foreach (var sprite in sprites)
        {
            sprite.enabled = Visible;
        }
    }

    public void PlayCurrentBall(int value)
    {
        // Example: with 9 boxes, a tenth ball is neither shown nor scored.
        if (currentBallIndex < balls.Count)
        {
            score = score + value;
            balls[currentBallIndex].display.SetDisplayValue(value, true);
            currentBallIndex = currentBallIndex + 1;
            Total.display.SetDisplayValue(score, true);
        }
    }

    public void ResetPlayer()
    {
        currentBallIndex = 0;
        score = 0;

        foreach (var ball in balls)
        {
            // Each box and the total are given null in place of a number to empty them.
            ball.display.SetDisplayValue(null, true);
        }

        Total.display.SetDisplayValue(null, true);
    }
}
