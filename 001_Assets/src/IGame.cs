/*
 * Game contract: start with a player count, restart, and signal the end through GameEnded.
 */
using System;

public interface IGame
    {
        event EventHandler<GameEndedEventArgs> GameEnded;
        void RestartGame();
        void PlayGame(int playerCount);
    }
