using UnityEngine;

/// <summary>
/// Example script to attach to a game scene to initialize it with the player count
/// from GameChooser2. This ensures the game receives the correct player count
/// regardless of whether it's accessed through the normal game selection flow or
/// directly through the Unity editor.
/// </summary>
public class GameSceneInitializer : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private bool autoStartGame = true;
    [SerializeField] private int defaultPlayerCount = 1;

    private void Start()
    {
        if (autoStartGame)
        {
            InitializeGame();
        }
    }

    /// <summary>
    /// Initialize the game with the correct player count
    /// </summary>
    public void InitializeGame()
    {
        // Try to get player count from GameChooser2
        var gameChooser = FindFirstObjectByType<GameChooser2>();
        int playerCount = defaultPlayerCount;
        
        if (gameChooser != null)
        {
            playerCount = gameChooser.GetPlayerCount();
            Debug.Log($"[GameSceneInitializer] Got player count from GameChooser2: {playerCount}");
        }
        else
        {
            Debug.LogWarning($"[GameSceneInitializer] GameChooser2 not found, using default player count: {defaultPlayerCount}");
        }
        
        // Find the skee-ball game component in the scene
        var skeeBallGame = FindFirstObjectByType<Assets.SkeeBallGame>();
        if (skeeBallGame != null)
        {
            Debug.Log($"[GameSceneInitializer] Starting game with {playerCount} players");
            skeeBallGame.PlayGame(playerCount);
        }
        else
        {
            Debug.LogError("[GameSceneInitializer] No IGame component found in scene!");
        }
    }
}
