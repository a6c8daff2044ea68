/// <summary>
/// Provides data for the <see cref="PlayerSelection.Play"/> event.
/// </summary>
public class PlayEventArgs
{
    /// <summary>
    /// The number of players.
    /// </summary>
    public readonly int Players;

    /// <summary>
    /// The number of credits used
    /// </summary>
    public readonly int CreditsUsed;

    /// <summary>
    /// Initializes a new instance the <see cref="PlayEventArgs"/> class.
    /// </summary>
    /// <param name="players">The number of players.</param>
    public PlayEventArgs(int players, int creditsUsed)
    {
        Players = players;
        CreditsUsed = creditsUsed;
    }
}
