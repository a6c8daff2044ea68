/*
 * Runs a multi-player game of 3 rounds, with 3 balls for each player per round. Ball events are
 * mapped to points, and PlayBall credits them to the current player. After that player's third
 * ball, NextPlayer moves on, wrapping to player 0 and starting a new round after the last active
 * player; the game ends after round 3. availablePlayers holds the highest active player index,
 * which ShowPlayers uses to hide unused rows. Button 3 restarts a game or, once it is over, hides
 * all rows but the first and raises GameEnded.
 */
using UnityEngine;
using Assets;
using System.Collections.Generic;

public class NineBallGame : SkeeBallGame, IGame
{
    public AudioClip StartGameClip;
    public int CurrentPlayer;
    public bool IsDemo;
    public GameOver GameOverAnimation;

    public List<NineBallPlayer> players = new List<NineBallPlayer>();
    private AudioSource AudioSource;
    /// <summary>
    /// An index, not a count: PlayGame(3) stores 2, and 0 means one player.
    /// </summary>
    private int availablePlayers;

    private int round = 1;
    private int currentBall = 1;
    private bool isGameOver = false;

    public AudioClip BallPlayedClip;

    public event System.EventHandler<GameEndedEventArgs> GameEnded;

    void Awake()
    {
        MaxPlayers = 7;
        GameDescription = "9 Ball Challenge! Play across 3 rounds. Each player gets 3 balls per round. Highest score wins!";
        AudioSource = GetComponent<AudioSource>();

        // availablePlayers is still 0 here, so only the first row shows until PlayGame.
        ShowPlayers();
        RestartGame();
    }

    protected override void OnButtonPressed(object sender, ButtonPressedEventArgs e)
    {
        if (e.ButtonNumber == 3)
        {
            if (isGameOver)
            {
                // Game Ended, return to game chooser
                EndGame();
                // Reset so that only player 0 stays visible while the chooser is shown.
                availablePlayers = 0;
                ShowPlayers();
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

        if (AudioSource != null && StartGameClip != null) AudioSource.PlayOneShot(StartGameClip);
    }

    protected override void OnBallPlayed(object sender, BallPlayedEventArgs e)
    {
        switch (e.BallNumber)
        {
            case 1:
                PlayBall(10);
                break;
            case 2:
                PlayBall(20);
                break;
            case 3:
                PlayBall(30);
                break;
            case 4:
                PlayBall(40);
                break;
            case 5:
                PlayBall(50);
                break;
            case 6:
                PlayBall(100);
                break;
            case 7:
                PlayBall(100);
                break;
        }
    }

    private void PlayBall(int ballValue)
    {
        // After game over, balls are ignored until RestartGame.
        if (!isGameOver)
        {
            players[CurrentPlayer].PlayCurrentBall(ballValue);

            if (AudioSource != null && BallPlayedClip != null) AudioSource.PlayOneShot(BallPlayedClip);

            // Counts 1 to 3 within a turn; reaching 4 hands over to NextPlayer, which sets it back
            // to 1.
            currentBall = currentBall + 1;
            // Current player has played all 3 balls of this round
            if (currentBall > 3)
            {
                NextPlayer();
            }
        }
    }

    public void RestartGame()
    {
        currentBall = 1;
        CurrentPlayer = 0;
        round = 1;
        isGameOver = false;

        for (int i = 0; i < players.Count; i++)
        {
            players[i].Selected = (i == CurrentPlayer);
            players[i].ResetPlayer();
        }

        if (GameOverAnimation != null) GameOverAnimation.Restart(GetComponent<SpriteRenderer>());
    }

    public override void PlayGame(int playerCount)
    {
        // Example: 3 players with 7 rows gives 2; counts above 7 clamp to 6, and 1 or less gives
        // 0.
        availablePlayers = Mathf.Clamp(playerCount - 1, 0, players.Count - 1);
        ShowPlayers();
        RestartGame();
        if (AudioSource != null && StartGameClip != null) AudioSource.PlayOneShot(StartGameClip);
    }

    private void NextPlayer()
    {
        currentBall = 1;
        CurrentPlayer = CurrentPlayer + 1;

        // Example with availablePlayers 1: after player 1's turn CurrentPlayer becomes 2, wraps to
        // 0 and the round goes up.
        if (CurrentPlayer > availablePlayers)
        {
            round = round + 1;
            CurrentPlayer = 0;
        }

        // Game is complete
        if (round > 3)
        {
            GameOver();
        }
        else
        {
            // Marks only the current player, which NineBallPlayer uses to enlarge and tint that
            // row.
            for (int i = 0; i < players.Count; i++)
            {
                players[i].Selected = (i == CurrentPlayer);
            }
        }
    }

    private void ShowPlayers()
    {
        for (int i = 0; i < players.Count; i++)
        {
            // Example: availablePlayers 2 shows rows 0 to 2 and hides the rest.
            if (i>availablePlayers)
            {
                players[i].Visible = false;
            }
            else
            {
                players[i].Visible = true;
            }
        }
    }

    private void GameOver()
    {
        isGameOver = true;
        currentBall = 0;

        if (GameOverAnimation != null) GameOverAnimation.FinishGameRoutine(GetComponent<SpriteRenderer>());
    }
    
}
