/*
 * Tracks one player's progress toward spelling HORSE and shows it on five seven-segment displays.
 * A caller reports each miss through AddLetter, which advances the letter count, refreshes the
 * displays and reports elimination. The final letter gets a second chance. ResetPlayer clears that
 * state for a new game. SetActive marks the current shooter by enlarging the transform and making
 * the sprite fully opaque. Otherwise it restores the scale and alpha captured in Awake.
 */
using UnityEngine;

namespace Assets.HorseGame
{
    public class HorsePlayer : MonoBehaviour
    {
        [Header("Display Components")]
        public SevenSegmentNumber letterH;
        public SevenSegmentNumber letterO;
        public SevenSegmentNumber letterR;
        public SevenSegmentNumber letterS;
        public SevenSegmentNumber letterE;
        public SpriteRenderer playerSprite;

        [Header("Player Settings")]
        public Color playerColor = Color.red;
        
        [Header("Active Player Visual")]
        public float activePlayerScaleIncrease = 0.3f; // How much bigger the active player should be
        
        private const string HORSE_WORD = "HORSE";
        /// <summary>
        /// Number of HORSE letters earned, from 0 to 5; each display lights once this count reaches
        /// its position.
        /// </summary>
        private int lettersReceived = 0;
        private int lastLetterMisses = 0; // Tracks misses on the 5th and final letter
        private bool isEliminated = false;
        private bool isActive = false;
        /// <summary>
        /// Captured in Awake so SetActive can restore the non-highlighted look later.
        /// </summary>
        private Vector3 originalScale;
        private float originalAlpha;

        // Letter segment patterns for 7-segment displays
        // Segments: top, topLeft, topRight, middle, bottomLeft, bottomRight, bottom
        private static readonly bool[] LETTER_H = { false, true, true, true, true, true, false };      // | |-|
        private static readonly bool[] LETTER_O = { true, true, true, false, true, true, true };        // -|-|-
        private static readonly bool[] LETTER_R = { true, true, false, false, true, false, false };     // -| |
        private static readonly bool[] LETTER_S = { true, true, false, true, false, true, true };       // -|-| -
        private static readonly bool[] LETTER_E = { true, true, false, true, true, false, true };       // -|-|
        private static readonly bool[] BLANK = { false, false, false, false, false, false, false };

        public bool IsEliminated => isEliminated;
        /// <summary>
        /// True after exactly one miss on the final letter, while E is still blank; the next
        /// AddLetter call eliminates the player.
        /// </summary>
        public bool IsOnLastLetterWithOneMiss => lettersReceived == HORSE_WORD.Length - 1 && lastLetterMisses == 1;

        void Awake()
        {
            originalScale = transform.localScale;
            if (playerSprite != null)
                originalAlpha = playerSprite.color.a;
        }

        void Start()
        {
            UpdateLetterDisplay();
        }

        /// <summary>
        /// Records one miss and returns whether the player is now eliminated; an already eliminated
        /// player is left unchanged and true is returned. Example: with H, O, R and S shown, the
        /// first call only raises lastLetterMisses to 1, and the second lights E and eliminates.
        /// </summary>
        public bool AddLetter()
        {
            if (isEliminated) return true;

            // Special case: On the last letter, allow 2 misses
            if (lettersReceived == HORSE_WORD.Length - 1)
            {
                lastLetterMisses++;
                if (lastLetterMisses >= 2)
                {
                    lettersReceived++;
                    isEliminated = true;
                }
            }
            else
            {
                lettersReceived++;
                if (lettersReceived >= HORSE_WORD.Length)
                {
                    isEliminated = true;
                }
            }

            UpdateLetterDisplay();
            return isEliminated;
        }

        public void ResetPlayer()
        {
            lettersReceived = 0;
            lastLetterMisses = 0;
            isEliminated = false;
            UpdateLetterDisplay();
        }

        /// <summary>
        /// Only a non-eliminated player gets the highlight, so passing true for an eliminated
        /// player gives the normal look. This sets the component's own flag and differs from
        /// GameObject.SetActive, which SetVisible uses.
        /// </summary>
        public void SetActive(bool active)
        {
            isActive = active;
            
            if (active && !isEliminated)
            {
                // Active player - make bigger
                transform.localScale = new Vector3(
                    originalScale.x + activePlayerScaleIncrease,
                    originalScale.y + activePlayerScaleIncrease,
                    originalScale.z
                );
                
                if (playerSprite != null)
                {
                    // Full opacity
                    Color brightColor = playerSprite.color;
                    playerSprite.color = new Color(brightColor.r, brightColor.g, brightColor.b, 1f);
                }
            }
            else
            {
                // Reset to normal appearance
                transform.localScale = originalScale;
                
                if (playerSprite != null)
                {
                    Color normalColor = playerSprite.color;
                    // Keeps the current RGB and only restores the alpha recorded in Awake.
                    playerSprite.color = new Color(normalColor.r, normalColor.g, normalColor.b, originalAlpha);
                }
            }
        }

        /// <summary>
        /// Hides or shows the whole GameObject, including its displays and sprite, unlike
        /// SetActive, which only changes the highlight.
        /// </summary>
        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }

        public void ShowWinner()
        {
        }

        /// <summary>
        /// Lights letters in order as the count passes each position, so 3 letters show H, O and R
        /// with S and E blank; unassigned displays are skipped.
        /// </summary>
        private void UpdateLetterDisplay()
        {
            if (letterH != null)
                letterH.SetSegments(lettersReceived >= 1 ? LETTER_H : BLANK);
            
            if (letterO != null)
                letterO.SetSegments(lettersReceived >= 2 ? LETTER_O : BLANK);
            
            if (letterR != null)
                letterR.SetSegments(lettersReceived >= 3 ? LETTER_R : BLANK);
            
            if (letterS != null)
                letterS.SetSegments(lettersReceived >= 4 ? LETTER_S : BLANK);
            
            if (letterE != null)
                letterE.SetSegments(lettersReceived >= 5 ? LETTER_E : BLANK);
        }
    }
}
