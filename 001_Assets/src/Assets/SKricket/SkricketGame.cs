/*
 * Runs a timed, turn-based cricket-style Skee-Ball game with three balls per turn and up to four
 * players. The base class routes button, restart and ball events to the overrides here.
 * OnBallPlayed maps a ball number to a ring value, and ProcessHit passes it with the opponent list
 * to SkricketPlayer.ProcessHit, spends one ball, checks for a win and, on the third ball, hands
 * over to EndTurn. Meanwhile Update counts down from GAME_DURATION; at zero, OnTimeExpired picks
 * the winner by score, then by total hits, or declares a tie. An optional BallManager holds the
 * balls when the game ends and releases them on restart. PlayGame sets activePlayers before
 * RestartGame, because every loop and the turn modulo read it.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Assets.SKricket
{
    /// <summary>
    /// Cricket game for SkeeBall. Players take turns of 3 balls, hitting rings to close them and score.
    /// When the timer runs out, the winner is decided by score and then by total hits.
    /// </summary>
    public class SkricketGame : SkeeBallGame, IGame
    {
        [Header("Players")]
        public List<SkricketPlayer> players = new List<SkricketPlayer>();

        [Header("Game Timer")]
        public TextMeshProUGUI timerText;

        [Header("Ball Indicators")]
        public GameObject[] ballIndicators = new GameObject[3]; // Shows balls remaining in the turn

        [Header("Audio Clips")]
        public AudioClip HitNumberClip;
        public AudioClip HitAwardClip;
        public AudioClip PlayerStartTurnClip;
        public AudioClip PlayerTurnOverClip;
        public AudioClip GameWinClip;
        public AudioClip StartGameClip;
        
        [Header("Game Over")]
        public GameOver GameOverAnimation;

        private AudioSource audioSource;
        private int currentPlayerIndex = 0;
        /// <summary>
        /// Reset to 3 by RestartGame and by EndTurn; OnBallPlayed ignores any ball when it is 0 or
        /// less.
        /// </summary>
        private int ballsRemaining = 3;
        /// <summary>
        /// Counted down in Update and restored to GAME_DURATION by RestartGame.
        /// </summary>
        private float timeRemaining = GAME_DURATION;
        private bool isGameOver = false;

        // BallManager for RFID/sensor control
        private BallManager ballManager;

        // Game constants
        private const float GAME_DURATION = 900f; // 15 minutes in seconds
        
        // Event for game end
        public event System.EventHandler<GameEndedEventArgs> GameEnded;

        /// <summary>
        /// Clamped by PlayGame to 2 through the smaller of 4 and players.Count.
        /// </summary>
        private int activePlayers = 2; // Number of active players (2-4)

        private void Awake()
        {
            MinPlayers = 2;
            MaxPlayers = 4;
            GameDescription = "A cricket game for Skee-Ball! Play with up to 4 players and try to get 3 of each ring first!";
            
            audioSource = GetComponent<AudioSource>();
        }

        private void Start()
        {
            // Any exception from the constructor leaves ballManager null, and every later use goes
            // through ?. so the game still runs without it.
            try
            {
                ballManager = new BallManager();
            }
            catch { /* swallow if not available in this context */ }
            // Starts a game with the default two players before any PlayGame call.
            RestartGame();
        }

        private void Update()
        {
            // The countdown runs only while the game is live and time is above zero. Clamping to 0
            // keeps the condition false afterwards, so OnTimeExpired fires exactly once per game.
            // Example: at 0.01 s left, a 0.02 s frame reaches -0.01, which becomes 0 and ends the
            // game.
            if (!isGameOver && timeRemaining > 0)
            {
                timeRemaining -= Time.deltaTime;
                UpdateTimerDisplay();
                
                if (timeRemaining <= 0)
                {
                    timeRemaining = 0;
                    OnTimeExpired();
                }
            }
        }
        
        public void OnDestroy()
        {
            // Releases the BallManager if one was created in Start.
            ballManager?.Dispose();
        }

        protected override void OnButtonPressed(object sender, ButtonPressedEventArgs e)
        {
            // Button 3 restarts/resets
            if (e.ButtonNumber == 3)
            {
                // Button 3 has two meanings: after the game ends it leaves, during play it
                // restarts.
                if (isGameOver)
                {
                    // Return to menu when button pressed at game over
                    EndGame();
                    GameEnded?.Invoke(this, new GameEndedEventArgs());
                }
                else
                {
                    RestartGame();
                }
            }
        }

        protected override void OnRestartGame(object sender, RestartGameEventArgs e)
        {
            RestartGame();
            if (audioSource != null && StartGameClip != null)
            {
                audioSource.PlayOneShot(StartGameClip);
            }
        }

        protected override void OnBallPlayed(object sender, BallPlayedEventArgs e)
        {
            // A ball is ignored once the game is over or while no balls remain in the turn.
            if (isGameOver || ballsRemaining <= 0) return;

            // Process ball hit - map ball numbers to ring values
            int ringValue = 0;
            
            // Numbers outside 1 to 7 leave ringValue at 0 and are skipped; 6 and 7 both score as
            // the 100 ring.
            switch (e.BallNumber)
            {
                case 1: ringValue = 10; break;
                case 2: ringValue = 20; break;
                case 3: ringValue = 30; break;
                case 4: ringValue = 40; break;
                case 5: ringValue = 50; break;
                case 6: ringValue = 100; break; // Triple
                case 7: ringValue = 100; break; // Double
            }

            if (ringValue > 0)
            {
                ProcessHit(ringValue);
            }
        }

        /// <summary>
        /// Restart the game - standard restart/reset functionality  
        /// </summary>
        public void RestartGame()
        {
            // Restores the turn, ball and clock state before the displays below read it.
            isGameOver = false;
            currentPlayerIndex = 0;
            ballsRemaining = 3; // Players get 3 balls per turn
            timeRemaining = GAME_DURATION;
            
            // Reset all active players
            for (int i = 0; i < activePlayers && i < players.Count; i++)
            {
                // Only the first activePlayers entries are reset, bounded by the list length;
                // hidden players keep their old state.
                players[i].ResetPlayer();
            }

            UpdateTimerDisplay();
            UpdateBallIndicators();
            UpdatePlayerTurnIndicators();
            ShowActivePlayers();
            if (GameOverAnimation != null)
                GameOverAnimation.Restart(GetComponent<SpriteRenderer>());
            
            // Allow normal ball play after client restart
            ballManager?.ReleaseBalls();
            
            if (audioSource != null && PlayerStartTurnClip != null)
            {
                audioSource.PlayOneShot(PlayerStartTurnClip);
            }
        }

        /// <summary>
        /// Play the game with a specific number of players (2-4)
        /// </summary>
        public override void PlayGame(int playerCount)
        {
            // Example: playerCount 6 with four players in the list gives 4; playerCount 0 gives 2.
            activePlayers = Mathf.Clamp(playerCount, 2, Mathf.Min(4, players.Count));
            RestartGame();
        }

        private void ProcessHit(int ringValue)
        {
            var currentPlayer = GetCurrentPlayer();
            var opponents = GetOpponents();

            // Process hit on current player
            var result = currentPlayer.ProcessHit(ringValue, opponents);
            
            // The ball counts as spent only after the player has scored it, and the indicators are
            // redrawn at once.
            ballsRemaining--;
            UpdateBallIndicators();

            // Check for game end conditions
            CheckWinCondition();
            
            // End turn if no balls remaining
            bool shouldEndTurn = ballsRemaining <= 0;
            
            // On the third ball the turn-over and start-turn clips from EndTurn replace the hit
            // feedback.
            if (shouldEndTurn)
            {
                EndTurn();
            }
            else
            {
                // Play sound feedback for ball continuation
                if (audioSource != null)
                {
                    // A positive return from SkricketPlayer.ProcessHit is treated as points and
                    // plays the number clip.
                    if (result > 0) // Scored points - successful hit
                    {
                        if (HitNumberClip != null)
                            audioSource.PlayOneShot(HitNumberClip);
                    }
                    else // No points scored
                    {
                        // Check if it's a close hit or award
                        int hits = currentPlayer.GetRingHits(ringValue);
                        // With no points, a hit count that is a non-zero multiple of three plays
                        // the award clip. Example: 3 or 6 hits play it, while 4 hits play the
                        // number clip.
                        if (hits % 3 == 0 && hits > 0) // Award hit
                        {
                            if (HitAwardClip != null)
                                audioSource.PlayOneShot(HitAwardClip);
                        }
                        else // Regular hit
                        {
                            if (HitNumberClip != null)
                                audioSource.PlayOneShot(HitNumberClip);
                        }
                    }
                }
            }
        }

        private void EndTurn()
        {
            // Turn ends when balls are exhausted
            if (audioSource != null && PlayerTurnOverClip != null)
            {
                audioSource.PlayOneShot(PlayerTurnOverClip);
            }

            // Move to next player
            currentPlayerIndex = (currentPlayerIndex + 1) % activePlayers;
            // Each turn starts with a fresh three balls, and the modulo wraps the last player back
            // to index 0.
            ballsRemaining = 3; // Each player gets 3 balls per turn
            
            UpdateBallIndicators();
            UpdatePlayerTurnIndicators();
            
            // When CheckWinCondition has just ended the game on this ball, the start-turn clip is
            // not played.
            if (!isGameOver && audioSource != null && PlayerStartTurnClip != null)
            {
                audioSource.PlayOneShot(PlayerStartTurnClip);
            }
        }

        /// <summary>
        /// Only the player who just threw can win here: all rings closed and no other active player
        /// strictly ahead. A tie in score still wins, for example 120 against 120.
        /// </summary>
        private void CheckWinCondition()
        {
            var currentPlayer = GetCurrentPlayer();
            
            // Win by closing all rings and having highest score
            if (currentPlayer.HasClosedAllRings())
            {
                // Check if this player has the highest score
                bool isHighestScore = true;
                for (int i = 0; i < activePlayers; i++)
                {
                    if (i != currentPlayerIndex && players[i].Score > currentPlayer.Score)
                    {
                        isHighestScore = false;
                        break;
                    }
                }
                
                if (isHighestScore)
                {
                    OnGameWon(currentPlayer);
                }
            }
        }

        private void OnTimeExpired()
        {
            // When time runs out, determine winner by score and hits
            int highestScore = int.MinValue;
            // Collects every active player who shares the top score, dropping earlier ones when a
            // higher score is found. Example: 80, 120, 120 leaves the last two.
            var candidates = new List<SkricketPlayer>();
            
            // Find player(s) with highest score
            for (int i = 0; i < activePlayers; i++)
            {
                if (players[i].Score > highestScore)
                {
                    highestScore = players[i].Score;
                    candidates.Clear();
                    candidates.Add(players[i]);
                }
                else if (players[i].Score == highestScore)
                {
                    candidates.Add(players[i]);
                }
            }
            
            // If only one player has highest score
            if (candidates.Count == 1)
            {
                OnGameWon(candidates[0]);
                return;
            }
            
            // Break tie with total hits
            int highestHits = int.MinValue;
            // Among the tied players the most total hits wins; if the top hit count is still
            // shared, the game is a tie.
            var winners = new List<SkricketPlayer>();
            
            foreach (var candidate in candidates)
            {
                int totalHits = candidate.GetTotalHits();
                if (totalHits > highestHits)
                {
                    highestHits = totalHits;
                    winners.Clear();
                    winners.Add(candidate);
                }
                else if (totalHits == highestHits)
                {
                    winners.Add(candidate);
                }
            }
            
            if (winners.Count == 1)
            {
                OnGameWon(winners[0]);
            }
            else
            {
                OnGameTied();
            }
        }

        private void OnGameWon(SkricketPlayer winner)
        {
            // Set first, so later balls are ignored and Update stops the clock.
            isGameOver = true;
            
            // Hold balls in machine when game ends
            ballManager?.HoldBalls();
            
            winner.ShowWinner();
            
            if (audioSource != null && GameWinClip != null)
            {
                audioSource.PlayOneShot(GameWinClip);
            }
            
            if (GameOverAnimation != null)
                GameOverAnimation.FinishGameRoutine(GetComponent<SpriteRenderer>());
        }

        /// <summary>
        /// Ends the game like a win but shows no winner and plays no win clip.
        /// </summary>
        private void OnGameTied()
        {
            isGameOver = true;
            
            // Hold balls in machine when game ends in tie
            ballManager?.HoldBalls();
            
            if (GameOverAnimation != null)
                GameOverAnimation.FinishGameRoutine(GetComponent<SpriteRenderer>());
        }

        private void UpdateTimerDisplay()
        {
            // This variable first holds total whole seconds rounded up, then is divided into
            // minutes. Example: 125.3 gives 126, then 6 seconds and 2 minutes, shown as "Time:
            // 02:06".
            int minutes = Mathf.Max(0, Mathf.CeilToInt(timeRemaining));
            int seconds = minutes % 60;
            minutes /= 60;
            
            if (timerText != null)
            {
                timerText.text = string.Format("Time: {0:D2}:{1:D2}", minutes, seconds);
            }
        }

        private void UpdateBallIndicators()
        {
            // Show balls remaining for current player
            for (int i = 0; i < ballIndicators.Length; i++)
            {
                if (ballIndicators[i] != null)
                {
                    ballIndicators[i].SetActive(i < ballsRemaining);
                }
            }
        }

        private void UpdatePlayerTurnIndicators()
        {
            for (int i = 0; i < players.Count; i++)
            {
                if (players[i] != null)
                {
                    // Lights only the current player; entries past activePlayers are always off.
                    players[i].SetActive(i == currentPlayerIndex && i < activePlayers);
                }
            }
        }

        private void ShowActivePlayers()
        {
            for (int i = 0; i < players.Count; i++)
            {
                if (players[i] != null)
                {
                    players[i].SetVisible(i < activePlayers);
                }
            }
        }

        private SkricketPlayer GetCurrentPlayer()
        {
            // Falls back to players[0] when the index is out of range, which still needs a
            // non-empty list.
            if (currentPlayerIndex >= 0 && currentPlayerIndex < activePlayers && currentPlayerIndex < players.Count)
            {
                return players[currentPlayerIndex];
            }
            return players[0]; // Fallback
        }

        private List<SkricketPlayer> GetOpponents()
        {
            // Every active player other than the current one, passed to SkricketPlayer.ProcessHit.
            var opponents = new List<SkricketPlayer>();
            for (int i = 0; i < activePlayers; i++)
            {
                if (i != currentPlayerIndex && i < players.Count)
                {
                    opponents.Add(players[i]);
                }
            }
            return opponents;
        }
    }
}
