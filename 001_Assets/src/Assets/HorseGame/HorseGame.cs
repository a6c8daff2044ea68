/*
 * Runs a turn-based Skee-Ball elimination game in which each ball is one turn, aimed at a randomly
 * drawn target ring value. The base class routes button, restart and ball events to the overrides
 * here. OnBallPlayed turns a ball number into a ring value, and ProcessHit compares it with
 * currentTarget. A miss adds a letter through HorsePlayer.AddLetter, and an elimination can end
 * the game through OnGameWon, which holds the balls and dispenses a reward. Otherwise EndTurn
 * draws a new target and moves to the next player who is still in. PlayGame must set activePlayers
 * before RestartGame, because every loop and modulo here reads that field.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Core;

namespace Assets.HorseGame
{
    /// <summary>
    /// HORSE game for SkeeBall - Similar to basketball H.O.R.S.E., players try to hit the
    /// randomly selected target number. Players who miss get letters (H, O, R, S, E).
    /// First to spell HORSE is eliminated. The last player standing wins!
    /// </summary>
    public class HorseGame : SkeeBallGame, IGame
    {
        [Header("Players")]
        public List<HorsePlayer> players = new List<HorsePlayer>();

        [Header("Target Display")]
        public SevenSegmentNumber targetDigit1; // Hundreds
        public SevenSegmentNumber targetDigit2; // Tens  
        public SevenSegmentNumber targetDigit3; // Units

        [Header("Audio Clips")]
        public AudioClip PlayerSwitchClip;
        public AudioClip HitTargetClip;
        public AudioClip MissTargetClip;
        public AudioClip PlayerEliminatedClip;
        public AudioClip GameWinClip;
        public AudioClip StartGameClip;
        
        [Header("Game Over")]
        public GameOver GameOverAnimation;
        
        [Header("Event Channels")]
        [SerializeField] private TicketEventChannel ticketEventChannel;
        [SerializeField] private CreditEventChannel creditEventChannel;
        [SerializeField] private ReleaseBallEventChannel releaseBallEventChannel;

        private AudioSource audioSource;
        /// <summary>
        /// Index into players, kept within 0 to activePlayers - 1 by the modulo in EndTurn.
        /// </summary>
        private int currentPlayerIndex = 0;
        /// <summary>
        /// Stays 2 until PlayGame clamps it, and PlayGame caps it at players.Count so indexing
        /// players[i] for i &lt; activePlayers stays in range.
        /// </summary>
        private int activePlayers = 2;
        /// <summary>
        /// Number of players not yet eliminated, lowered once per elimination; the game is won when
        /// it reaches 1 or less.
        /// </summary>
        private int playersRemaining = 2;
        private int currentTarget;
        /// <summary>
        /// Blocks ball processing after a win and switches button 3 from restart to returning to
        /// the menu.
        /// </summary>
        private bool isGameOver = false;
        
        // Event for game end
        public event System.EventHandler<GameEndedEventArgs> GameEnded;

        // Available targets: 10, 20, 30, 40, 50, and 100
        private List<int> usedTargets = new List<int>();
        /// <summary>
        /// usedTargets records every value drawn since the pool was last refilled, so each of these
        /// six values comes up once before any repeats.
        /// </summary>
        private int[] availableTargets = { 10, 20, 30, 40, 50, 100 };

        /// <summary>
        /// Sets the player limits and caches the AudioSource; that component may be absent, so
        /// every playback below checks it for null.
        /// </summary>
        private void Awake()
        {
            MinPlayers = 2;
            MaxPlayers = 8;
            GameDescription = "A game of HORSE for Skee-Ball! Play with up to 8 players. Hit the target or get a letter!";
            
            audioSource = GetComponent<AudioSource>();
        }

        private void Start()
        {
            // Puts a target and the default two-player board on screen before any PlayGame call.
            RestartGame();
        }

        public void OnDestroy()
        {
        }

        protected override void OnButtonPressed(object sender, ButtonPressedEventArgs e)
        {
            // Button 3 for reset and return to menu
            if (e.ButtonNumber == 3)
            {
                // Button 3 has two meanings: after a win it leaves the game, during play it
                // restarts it.
                if (isGameOver)
                {
                    // Return to menu when button pressed at game over
                    EndGame();
                    // Raised after EndGame so that listeners see the game already ended; the args
                    // carry no data.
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
            if (isGameOver) return;

            // Process ball hit - map ball numbers to ring values
            int ringValue = 0;
            
            // Ball numbers outside 1 to 7 leave ringValue at 0 and are ignored below; 6 and 7 both
            // give 100, so either one satisfies a target of 100.
            switch (e.BallNumber)
            {
                case 1: ringValue = 10; break;
                case 2: ringValue = 20; break;
                case 3: ringValue = 30; break;
                case 4: ringValue = 40; break;
                case 5: ringValue = 50; break;
                case 6: ringValue = 100; break; // Triple
                case 7: ringValue = 100; break; // Double - also counts as 100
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
            // State is reset before PickNewTarget, so the draw starts from the full six-value
            // pool.
            isGameOver = false;
            currentPlayerIndex = 0;
            playersRemaining = activePlayers;
            usedTargets.Clear();
            
            // Reset all active players
            for (int i = 0; i < activePlayers; i++)
            {
                // Only the first activePlayers entries are reset; the rest keep their state but
                // are hidden by ShowActivePlayers.
                if (i < players.Count)
                {
                    players[i].ResetPlayer();
                }
            }

            PickNewTarget();
            // Runs after currentPlayerIndex is back to 0, so player 0 is lit as the active player.
            UpdatePlayerTurnIndicators();
            ShowActivePlayers();
            if (GameOverAnimation != null)
                GameOverAnimation.Restart(GetComponent<SpriteRenderer>());
            
            // Release balls for normal play
            if (releaseBallEventChannel != null)
            {
                // Raised with Hold false to let balls through, the opposite of the Hold true event
                // sent from OnGameWon.
                releaseBallEventChannel.RaiseEvent(new ReleaseBallEvent 
                { 
                    SensorId = 0,
                    Value = 9.0f, 
                    Hold = false 
                });
            }
            
            if (audioSource != null && StartGameClip != null)
            {
                audioSource.PlayOneShot(StartGameClip);
            }
        }

        /// <summary>
        /// Play the game with a specific number of players (2-8)
        /// </summary>
        public override void PlayGame(int playerCount)
        {
            // Example: playerCount 10 with six players in the list gives 6; playerCount 1 gives 2.
            activePlayers = Mathf.Clamp(playerCount, 2, Mathf.Min(8, players.Count));
            RestartGame();
        }

        private void PickNewTarget()
        {
            // Get available targets that haven't been used
            var remainingTargets = new List<int>();
            // Collects the targets not drawn since the last refill, keeping the order of
            // availableTargets.
            foreach (int target in availableTargets)
            {
                if (!usedTargets.Contains(target))
                {
                    remainingTargets.Add(target);
                }
            }

            // If all targets used, reset and start over
            if (remainingTargets.Count == 0)
            {
                // After all six values have been drawn, the seventh call empties the history and
                // draws from the full set again.
                usedTargets.Clear();
                remainingTargets.AddRange(availableTargets);
            }

            // Pick random target
            currentTarget = remainingTargets[Random.Range(0, remainingTargets.Count)];
            // The draw above uses Random.Range with int bounds, whose upper bound is exclusive, so
            // any index in the pool can come up; recording the value keeps it out of later draws
            // until the refill.
            usedTargets.Add(currentTarget);

            UpdateTargetDisplay();
        }

        private void UpdateTargetDisplay()
        {
            // 3 digits to support 100
            int hundreds = currentTarget / 100;
            // Example: 100 gives 1, 0, 0 and 40 gives 0, 4, 0.
            int tens = (currentTarget % 100) / 10;
            int units = currentTarget % 10;

            if (targetDigit1 != null)
                targetDigit1.SetDisplayValue(hundreds);
            
            if (targetDigit2 != null)
                targetDigit2.SetDisplayValue(tens);
            
            if (targetDigit3 != null)
                targetDigit3.SetDisplayValue(units);
        }

        /// <summary>
        /// Hitting the target only plays a sound; a miss adds a letter, and AddLetter returning
        /// true counts as an elimination.
        /// </summary>
        private void ProcessHit(int ringValue)
        {
            var currentPlayer = GetCurrentPlayer();
            
            if (ringValue == currentTarget)
            {
                // Player hit the target - they stay safe, new target
                if (audioSource != null && HitTargetClip != null)
                {
                    audioSource.PlayOneShot(HitTargetClip);
                }
            }
            else
            {
                // Player missed - add a letter
                bool eliminated = currentPlayer.AddLetter();
                
                if (eliminated)
                {
                    playersRemaining--;
                    
                    if (audioSource != null && PlayerEliminatedClip != null)
                    {
                        audioSource.PlayOneShot(PlayerEliminatedClip);
                    }
                    
                    // Check for game end
                    if (playersRemaining <= 1)
                    {
                        // Returns before EndTurn, so on a win neither the target nor the current
                        // player changes.
                        OnGameWon(GetWinner());
                        return;
                    }
                }
                else
                {
                    // Miss but not eliminated
                    if (audioSource != null && MissTargetClip != null)
                    {
                        audioSource.PlayOneShot(MissTargetClip);
                    }
                }
            }

            // Both a hit and a miss that does not eliminate end the turn, so every player throws
            // one ball per turn.
            EndTurn();
        }

        private void EndTurn()
        {
            // Pick new target for next turn
            PickNewTarget();
            
            // Move to next player (skip eliminated players)
            int attempts = 0;
            // Advances at least once and then skips eliminated players, with attempts capping the
            // loop at activePlayers + 1 steps. Example: with three players at index 0 and player 1
            // eliminated, it steps to 1 and then stops at 2.
            do
            {
                currentPlayerIndex = (currentPlayerIndex + 1) % activePlayers;
                attempts++;
            } while (players[currentPlayerIndex].IsEliminated && playersRemaining > 0 && attempts <= activePlayers);
            
            UpdatePlayerTurnIndicators();
            
            if (!isGameOver && audioSource != null && PlayerSwitchClip != null)
            {
                audioSource.PlayOneShot(PlayerSwitchClip);
            }
        }

        /// <summary>
        /// Returns the first player in the active range who is not eliminated, or players[0] if
        /// every one of them is.
        /// </summary>
        private HorsePlayer GetWinner()
        {
            for (int i = 0; i < activePlayers; i++)
            {
                if (!players[i].IsEliminated)
                {
                    return players[i];
                }
            }
            return players[0]; // Fallback
        }

        private void OnGameWon(HorsePlayer winner)
        {
            // Set first, so any ball reported during the rest of this method is ignored by
            // OnBallPlayed.
            isGameOver = true;
            
            // Hold all balls in the machine
            if (releaseBallEventChannel != null)
            {
                releaseBallEventChannel.RaiseEvent(new ReleaseBallEvent 
                { 
                    SensorId = 0,
                    Value = 0, 
                    Hold = true 
                });
            }
            
            winner.ShowWinner();
            
            if (audioSource != null && GameWinClip != null)
            {
                audioSource.PlayOneShot(GameWinClip);
            }
            
            if (GameOverAnimation != null)
                GameOverAnimation.FinishGameRoutine(GetComponent<SpriteRenderer>());

            // Dispense reward based on game settings
            DispenseReward();
        }
        
        /// <summary>
        /// Dispense reward (credit or ticket) based on HORSE game settings
        /// </summary>
        private void DispenseReward()
        {
            // The reward is read from ConfigManager settings. Credit and Ticket each send one unit
            // with SensorId 1 on their channel, or log a warning if that channel is unassigned;
            // None and any other value only log.
            RewardType rewardType = ConfigManager.Settings.HorseGame.RewardType;
            
            switch (rewardType)
            {
                case RewardType.Credit:
                    if (creditEventChannel != null)
                    {
                        creditEventChannel.RaiseEvent(new CreditEvent 
                        { 
                            SensorId = 1, // HORSE game credit sensor
                            Value = 1
                        });
                        Debug.Log("Dispensing credit to winner");
                    }
                    else
                    {
                        Debug.LogWarning("CreditEventChannel not assigned - cannot dispense credit");
                    }
                    break;
                    
                case RewardType.Ticket:
                    if (ticketEventChannel != null)
                    {
                        ticketEventChannel.RaiseEvent(new TicketEvent 
                        { 
                            SensorId = 1, // HORSE game ticket sensor
                            Value = 1
                        });
                        Debug.Log("Dispensing ticket to winner");
                    }
                    else
                    {
                        Debug.LogWarning("TicketEventChannel not assigned - cannot dispense ticket");
                    }
                    break;
                    
                case RewardType.None:
                default:
                    Debug.Log("No reward dispensed");
                    break;
            }
        }

        private void UpdatePlayerTurnIndicators()
        {
            for (int i = 0; i < players.Count; i++)
            {
                if (players[i] != null)
                {
                    // Exactly one indicator is on while the current player is in range and not
                    // eliminated; players past activePlayers are always switched off.
                    players[i].SetActive(i == currentPlayerIndex && i < activePlayers && !players[i].IsEliminated);
                }
            }
        }

        private void ShowActivePlayers()
        {
            for (int i = 0; i < players.Count; i++)
            {
                if (players[i] != null)
                {
                    // Shows only the slots in the chosen player count.
                    players[i].SetVisible(i < activePlayers);
                }
            }
        }

        private HorsePlayer GetCurrentPlayer()
        {
            // Falls back to players[0] when the index is out of range, which still requires the
            // list to have at least one entry.
            if (currentPlayerIndex >= 0 && currentPlayerIndex < activePlayers && currentPlayerIndex < players.Count)
            {
                return players[currentPlayerIndex];
            }
            return players[0]; // Fallback
        }
    }
}
