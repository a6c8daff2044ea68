/*
 * Runs a one-player game of nine balls. The base class reports each hole, which is mapped to
 * points, and PlayBall adds them to the player's score, counts the balls down on a seven-segment
 * display and raises ticket events for 50- and 100-point balls. When the count reaches zero the
 * game is marked over. Button 3 restarts a running game or, once it is over, ends it and raises
 * GameEnded. BallManager is created only after the first restart, and a constructor failure is
 * swallowed, so every ball-control call goes through ?.
 */
using TMPro;
using UnityEngine;
using Assets;
using Assets.Classic;
using Assets.Core;

public class ClassicGame : SkeeBallGame, IGame
{
    /// <summary>
    /// Balls left in the current game; RestartGame puts it back to 9 and PlayBall counts it down to
    /// 0.
    /// </summary>
    private int _currentBallCount = 9;
    public ClassicGamePlayer player;
    public SevenSegmentNumber ballsRemaining;
    public GameOver GameOverAnimation;
    private BallManager ballManager;

    public AudioClip BallPlayedClip;
    public AudioClip StartGameClip;

    [Header("Output Event Channels")]
    [SerializeField] private TicketEventChannel ticketEventChannel;

    private AudioSource AudioSource;
    public event System.EventHandler<GameEndedEventArgs> GameEnded;
    /// <summary>
    /// Set only by OnGameOver and cleared only by RestartGame; it decides what button 3 does.
    /// </summary>
    private bool _isGameOver = false;

    private void Awake()
    {
        MaxPlayers = 1;
        GameDescription = "Classic Skee-Ball! Roll 9 balls and try to score as high as possible. Score 50+ points to win tickets!";
        AudioSource = GetComponent<AudioSource>();
    }

    private void Start()
    {
        // Runs while ballManager is still null, so this first restart skips ReleaseBalls.
        RestartGame();
        try
        {
            ballManager = new BallManager();
        }
        catch { }
    }

    public void OnDestroy()
    {
        ballManager?.Dispose();
    }

    protected override void OnButtonPressed(object sender, ButtonPressedEventArgs e)
    {
        // Only button 3 is handled; any other button number is ignored.
        if (e.ButtonNumber == 3)
        {
            if(_isGameOver)
            {
                // Game Ended, return to game chooser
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
        if (AudioSource != null && StartGameClip != null) AudioSource.PlayOneShot(StartGameClip);
    }

    protected override void OnBallPlayed(object sender, BallPlayedEventArgs e)
    {
        // Holes 1 to 5 give 10 to 50 points, and holes 6 and 7 both give 100; any other number
        // scores nothing and uses no ball.
        switch(e.BallNumber)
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
    public void RestartGame()
    {
        _currentBallCount = 9;
        _isGameOver = false;
        ballsRemaining.SetDisplayValue(_currentBallCount);
        player.ResetScore();

        if (GameOverAnimation != null) GameOverAnimation.Restart(GetComponent<SpriteRenderer>());

        ballManager?.ReleaseBalls();
    }

    public override void PlayGame(int playerCount)
    {
        RestartGame();
    }

    public void PlayBall(int value)
    {
        // Once the count is 0, further balls are ignored until RestartGame.
        if (_currentBallCount > 0 )
        {
            player.PlayBall(value);

            // Example: a 100 ball raises 4 tickets and a 50 ball raises 1, while 10 to 40 raise
            // none.
            switch (value) 
            {
                case 50: DispenseTickets(1); break;
                case 100: DispenseTickets(4); break;
            }


            _currentBallCount--;
            ballsRemaining.SetDisplayValue(_currentBallCount);

            if (AudioSource != null) AudioSource.Stop();
            if (AudioSource != null && BallPlayedClip != null) AudioSource.PlayOneShot(BallPlayedClip);

            // Example: the ninth ball takes the count from 1 to 0 and ends the game here.
            if (_currentBallCount == 0)
            {
                OnGameOver();
            }
        }
    }

    private void DispenseTickets(int count)
    {
        // With no channel assigned, tickets are dropped without any error.
        if (ticketEventChannel != null)
        {
            ticketEventChannel.RaiseEvent(new TicketEvent
            {
                SensorId = 0,
                Value = count
            });
        }
    }

    private void OnGameOver()
    { 
        _isGameOver = true;

        // Paired with the ReleaseBalls call in RestartGame.
        ballManager?.HoldBalls();

        if (GameOverAnimation != null) GameOverAnimation.FinishGameRoutine(GetComponent<SpriteRenderer>());
    }

}
