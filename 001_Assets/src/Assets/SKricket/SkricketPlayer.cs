#pragma warning disable 0414
namespace Assets.SKricket
{
    using System.Linq;
    using System.Collections.Generic;
    using UnityEngine;


    /// <summary>
    /// Keeps hit counts for rings 10, 20, 30, 40, 50 and 100, plus the score. It mirrors both on
    /// the segment digits and the ring indicators.
    /// </summary>
    public class SkricketPlayer : MonoBehaviour
    {
        [Header("Display Components")]
        public SevenSegmentNumber[] scoreDigits = new SevenSegmentNumber[4];

        [Header("Ring Status Indicators")]
        public SkricketRingStatus ring10Status;
        public SkricketRingStatus ring20Status;
        public SkricketRingStatus ring30Status;
        public SkricketRingStatus ring40Status;
        public SkricketRingStatus ring50Status;
        public SkricketRingStatus ring100Status;

        [Header("Player Settings")]
        public Color playerColor = Color.red;

        [Header("Active Player Visual")]
        public float activePlayerScaleIncrease = 0.3f;
        public SpriteRenderer playerSprite;

        private Dictionary<int, int> ringHits = new Dictionary<int, int>()
    {
        { 10, 0 },
        { 20, 0 },
        { 30, 0 },
        { 40, 0 },
        { 50, 0 },
        { 100, 0 }
    };

        private int score = 0;
        private bool isActive = false;

        private Vector3 originalScale;
        private float originalAlpha;

        public int Score => score;

        private void Awake()
        {
            // Captured before any SetActive call, so deactivating restores the alpha the sprite
            // had at Awake.
            originalScale = transform.localScale;
            if (playerSprite != null)
            {
                originalAlpha = playerSprite.color.a;
            }
        }

        private void Start()
        {
            UpdateScoreDisplay();
            UpdateAllRingStatus();
        }

        /// <summary>
        /// Process a hit on a specific ring
        /// </summary>
        public int ProcessHit(int ringValue, List<SkricketPlayer> opponents)
        {
            // Check if this is a valid ring
            if (!ringHits.ContainsKey(ringValue))
            {
                // Unknown ring values change no count, score or display.
                return 0;
            }

            // Increment hit count
            ringHits[ringValue]++;
            // Counts keep growing past 3, so GetTotalHits includes scoring hits.
            int totalHits = ringHits[ringValue];

            // Calculate points earned
            int pointsEarned = 0;

            // Scoring rule: Once a ring is closed (3 hits), additional hits
            // on that ring by this player add points ONLY if at least one
            // opponent has not closed that ring (opponentHits < 3)
            bool ringClosedForPlayer = totalHits > 3;
            // With a null or empty opponent list this stays false, so every hit after the third
            // scores. A null entry in the list also keeps it false.
            bool ringClosedForAllOpponents = opponents != null && opponents.Count > 0 &&
                                             opponents.All(opp => opp != null && opp.GetRingHits(ringValue) >= 3);

            if (ringClosedForPlayer && !ringClosedForAllOpponents)
            {
                // Ring closed for this player but not for all opponents: award points
                pointsEarned = ringValue;
                score += pointsEarned;
                UpdateScoreDisplay();
            }

            // Update ring status display
            UpdateRingStatus(ringValue, opponents);

            return pointsEarned;
        }

        // Single-opponent overload
        public int ProcessHit(int ringValue, SkricketPlayer opponent)
        {
            // A null opponent becomes an empty list, so scoring on closed rings is never blocked.
            var opponents = opponent != null ? new List<SkricketPlayer> { opponent } : new List<SkricketPlayer>();
            return ProcessHit(ringValue, opponents);
        }

        /// <summary>
        /// Check if all rings are closed (3+ hits each)
        /// </summary>
        public bool HasClosedAllRings()
        {
            // Only this player's counts are checked; opponents are not considered.
            foreach (int hits in ringHits.Values)
            {
                if (hits < 3)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Get total hits across all rings
        /// </summary>
        public int GetTotalHits()
        {
            int total = 0;
            foreach (int hits in ringHits.Values)
            {
                total += hits;
            }
            return total;
        }

        /// <summary>
        /// Get hits for specific ring
        /// </summary>
        public int GetRingHits(int ringValue)
        {
            if (!ringHits.ContainsKey(ringValue))
                return 0;
            return ringHits[ringValue];
        }

        /// <summary>
        /// Reset player score and ring progress
        /// </summary>
        public void ResetPlayer()
        {
            score = 0;
            // These keys must match the dictionary, GetRingStatusComponent and
            // UpdateAllRingStatus. A new ring needs all four.
            ringHits[10] = 0;
            ringHits[20] = 0;
            ringHits[30] = 0;
            ringHits[40] = 0;
            ringHits[50] = 0;
            ringHits[100] = 0;

            UpdateScoreDisplay();
            UpdateAllRingStatus();
        }

        /// <summary>
        /// Set player as active
        /// </summary>
        public void SetActive(bool active)
        {
            isActive = active;

            // This changes only sprite alpha. The object stays enabled; SetVisible hides it.
            if (active)
            {
                if (playerSprite != null)
                {
                    Color baseColor = playerSprite.color;
                    playerSprite.color = new Color(baseColor.r, baseColor.g, baseColor.b, 1f);
                }
            }
            else
            {
                if (playerSprite != null)
                {
                    Color baseColor = playerSprite.color;
                    playerSprite.color = new Color(baseColor.r, baseColor.g, baseColor.b, originalAlpha);
                }
            }
        }

        /// <summary>
        /// Set display visibility
        /// </summary>
        public void SetVisible(bool visible)
        {
            // Disabling the GameObject also stops this component's updates until it is shown
            // again.
            gameObject.SetActive(visible);
        }

        /// <summary>
        /// Show this player as winner
        /// </summary>
        public void ShowWinner()
        {
        }

        #region Display Update Methods

        /// <summary>
        /// Update score display on seven-segment displays
        /// </summary>
        private void UpdateScoreDisplay()
        {
            // Extract individual digits from score
            int clampedScore = Mathf.Clamp(score, 0, 9999);

            // Lengths 1 and 2 are handled, and each missing digit is skipped.
            if (scoreDigits.Length == 0)
                return;

            // A fourth digit, when there is one, comes first and shows the thousands.
            int first = scoreDigits.Length > 3 ? 1 : 0;
            if (first == 1 && scoreDigits[0] != null)
                scoreDigits[0].SetDisplayValue(((clampedScore / 1000) % 10));

            // Update each digit
            if (scoreDigits[first] != null)
                scoreDigits[first].SetDisplayValue(((clampedScore / 100) % 10));

            if (scoreDigits.Length > first + 1)
                if (scoreDigits[first + 1] != null)
                    scoreDigits[first + 1].SetDisplayValue(((clampedScore / 10) % 10));

            if (scoreDigits.Length > first + 2)
                if (scoreDigits[first + 2] != null)
                    scoreDigits[first + 2].SetDisplayValue((clampedScore % 10));
        }

        /// <summary>
        /// Update all ring status indicators
        /// </summary>
        private void UpdateAllRingStatus()
        {
            // Passing null opponents means every indicator shows Opened after Start or
            // ResetPlayer, whatever the hit counts are.
            UpdateRingStatus(10, null);
            UpdateRingStatus(20, null);
            UpdateRingStatus(30, null);
            UpdateRingStatus(40, null);
            UpdateRingStatus(50, null);
            UpdateRingStatus(100, null);
        }

        /// <summary>
        /// Update status indicator for specific ring.
        /// The ring is shown Closed when this player and every opponent
        /// have at least 3 hits on it.
        /// </summary>
        private void UpdateRingStatus(int ringValue, List<SkricketPlayer> opponents)
        {
            SkricketRingStatus status = GetRingStatusComponent(ringValue);

            if (status == null)
                return;

            int playerHits = GetRingHits(ringValue);

            bool allOpp3 = opponents != null && opponents.Count > 0 && opponents.All(opp => opp != null && opp.GetRingHits(ringValue) >= 3);

            RingState state;
            // Closed needs this player and every opponent at 3 or more hits. A null opponent entry
            // keeps the ring Opened.
            if (playerHits >= 3 && allOpp3)
            {
                state = RingState.Closed;
            }
            else
            {
                state = RingState.Opened;
            }

            status.SetState(state, playerHits);
        }

        /// <summary>
        /// Get reference to ring status component
        /// </summary>
        private SkricketRingStatus GetRingStatusComponent(int ringValue)
        {
            switch (ringValue)
            {
                case 10:
                    return ring10Status;
                case 20:
                    return ring20Status;
                case 30:
                    return ring30Status;
                case 40:
                    return ring40Status;
                case 50:
                    return ring50Status;
                case 100:
                    return ring100Status;
                default:
                    return null;
            }
        }

        #endregion
    }
}
