using UnityEngine;

namespace Assets.SKricket
{
    public class SkricketRingStatus : MonoBehaviour
    {
        [Header("Display Components")]
        public SpriteRenderer hitMarker; // Changes to show /, X, or O using sprites
        
        [Header("Marker Sprites")]
        public Sprite slashSprite;       // / sprite
        public Sprite xSprite;          // X sprite  
        public Sprite circleSprite;     // O sprite
        public Sprite closedSprite;     // Checkmark or other closed indicator
        
        [Header("Colors")]
        public Color activeColor = Color.white;
        public Color closedColor = Color.gray;
        
        private RingState currentState = RingState.Opened;
        private int currentHits = 0;

        public void SetState(RingState state, int hits)
        {
            currentState = state;
            // Held to 0..99; any count of three or more shows the closed marker.
            currentHits = Mathf.Clamp(hits, 0, 99);
            UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            if (hitMarker == null) return;
            
            // With no hits the marker stays visible only if a circle sprite is assigned; a missing
            // sprite disables the renderer instead of drawing nothing.
            if (currentHits == 0)
            {
                // No hits yet - show O
                hitMarker.sprite = circleSprite;
                hitMarker.color = activeColor;
                hitMarker.enabled = circleSprite != null;
                return;
            }
            
            // Show hit marker based on hit count (0, 1, 2, 3+)
            
            if (currentHits == 1)
            {
                // First hit - show /
                hitMarker.sprite = slashSprite;
                hitMarker.color = activeColor;
                hitMarker.enabled = slashSprite != null;
            }
            else if (currentHits == 2)
            {
                // Second hit - show X
                hitMarker.sprite = xSprite;
                hitMarker.color = activeColor;
                hitMarker.enabled = xSprite != null;
            }
            else
            {
                // Third hit - ring is closed
                hitMarker.sprite = closedSprite;
                hitMarker.color = closedColor;
                hitMarker.enabled = closedSprite != null;
            }
        }

        /// <summary>
        /// Returns the ring to open with no hits, which shows the circle marker.
        /// </summary>
        public void Reset()
        {
            SetState(RingState.Opened, 0);
        }
    }
}
