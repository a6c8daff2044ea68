/*
 * Keeps one classic-mode player's score: Start zeroes it, each PlayBall adds the ball's value, and
 * every change is pushed to the linked display.
 */
using UnityEngine;

namespace Assets.Classic
{
   public class ClassicGamePlayer : MonoBehaviour
   {
      public Display display;

      public int Score;

      public void Start()
      {
         this.ResetScore();
      }

      public void ResetScore()
      {
         this.Score = 0;
         this.display.SetDisplayValue(this.Score, false);
      }

      public void PlayBall(int value)
      {
         this.Score += value;
         this.display.SetDisplayValue(this.Score, true);
      }
   }
}
