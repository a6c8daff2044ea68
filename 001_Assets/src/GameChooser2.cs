/*
 * Keeps one menu controller alive across scene loads and routes hardware button events between the
 * game carousel and the player selection panel. Carousel index changes update the selected entry
 * and the background, and the Fire button hides the carousel and shows player selection for that
 * entry. When that panel raises Play, credits are charged unless free play is on, the player count
 * is stored, the game is marked active and its scene is faded in. Back, or the end of Play
 * handling, returns to the carousel. ReturnToGameSelection clears the active flag after a game and
 * starts a short button cooldown, and an operator event loads the operator scene.
 */
using Assets.Core;
using Assets.Core.Assets.Core.Scripts.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameChooser2 : MonoBehaviour
{
    [Header("UI Components")]
    [SerializeField] private Carousel2 carousel;
    [SerializeField] private PlayerSelection playerSelection;
    [SerializeField] private Image backgroundImage;
    [SerializeField] private Canvas mainCanvas;

    [Header("Event Channels")]
    [SerializeField] private ButtonSensorEventChannel buttonSensorEventChannel;
    [SerializeField] private OperatorModeEventChannel operatorModeEventChannel;

    private UpdateManager updateManager = new UpdateManager();
    private CarouselEntry selectedEntry;
    private int playerCount = 1;
    
    /// <summary>
    /// Set by the first instance to wake; later copies destroy themselves, and the kept one
    /// survives scene loads, so its selection and player count outlive the menu scene.
    /// </summary>
    public static GameChooser2 Instance { get; private set; }
    private bool isGameActive = false;
    /// <summary>
    /// Seconds left before another button press is accepted; Update counts it down by frame time,
    /// so 0.5 s at 60 fps is about 30 frames.
    /// </summary>
    private float buttonCooldownTimer = 0f;
    private const float BUTTON_COOLDOWN_DURATION = 0.5f;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            Debug.Log("[GameChooser2] Instance created and marked as DontDestroyOnLoad");
        }
        else
        {
            Debug.Log("[GameChooser2] Duplicate instance destroyed");
            Destroy(gameObject);
            return;
        }
        
        if (carousel != null)
        {
            // Subscribed in Awake because Carousel2 raises IndexChanged for index 0 from its own
            // Start, and the Awake calls of the loaded scene run before those Starts.
            carousel.IndexChanged += OnCarouselIndexChanged;
        }
        
        if (playerSelection != null)
        {
            // Disabling runs PlayerSelection's OnDisable, which drops its button subscription, so
            // only the carousel side reacts to buttons until Fire opens the selection panel.
            playerSelection.enabled = false;
        }
    }

    private void Start()
    {
        updateManager.ApplyUpdate();
        if (mainCanvas != null && Assets.Core.Assets.Core.Scripts.Utilities.SceneTransitionManager.Instance != null)
            Assets.Core.Assets.Core.Scripts.Utilities.SceneTransitionManager.Instance.SetMainCanvas(mainCanvas);
        
        if (playerSelection != null)
        {
            playerSelection.Back += OnPlayerSelectionBack;
            playerSelection.Play += OnPlayerSelectionPlay;
        }
    }

    private void OnEnable()
    {
        if (buttonSensorEventChannel != null)
            buttonSensorEventChannel.OnEventRaised += OnButtonSensor;
        
        if (operatorModeEventChannel != null)
            operatorModeEventChannel.OnEventRaised += OnOperatorModeEvent;
    }

    private void OnDisable()
    {
        if (buttonSensorEventChannel != null)
            buttonSensorEventChannel.OnEventRaised -= OnButtonSensor;
            
        if (operatorModeEventChannel != null)
            operatorModeEventChannel.OnEventRaised -= OnOperatorModeEvent;
    }

    private void Update()
    {
        // Update button cooldown timer
        if (buttonCooldownTimer > 0f)
        {
            buttonCooldownTimer -= Time.deltaTime;
        }
    }

    private void OnButtonSensor(ButtonSensorEvent evt)
    {
        // Block all button input if carousel is not active/enabled
        if (carousel == null || !carousel.isActiveAndEnabled || !carousel.enabled)
        {
            Debug.Log($"[GameChooser2] Ignoring button {evt.SensorId} - carousel not active");
            return;
        }

        // Block buttons if game is currently active
        if (isGameActive)
        {
            Debug.Log($"[GameChooser2] Ignoring button {evt.SensorId} - game is active");
            return;
        }
        
        // Block buttons if cooldown is active
        if (buttonCooldownTimer > 0f)
        {
            Debug.Log($"[GameChooser2] Ignoring button {evt.SensorId} - cooldown active ({buttonCooldownTimer:F2}s remaining)");
            return;
        }
        
        // Sensor 1 steps left, 2 steps right and 3 opens player selection for the current entry;
        // any other id does nothing but still starts the cooldown below.
        switch (evt.SensorId)
        {
            case 1: // Back button
                carousel?.ScrollToPrevious();
                break;
            case 2: // Select button
                carousel?.ScrollToNext();
                break;
            case 3: // Fire button
                ShowPlayerSelection();
                break;
        }
        
        // Start cooldown after processing a button press
        buttonCooldownTimer = BUTTON_COOLDOWN_DURATION;
    }

    private void OnCarouselIndexChanged(object sender, IndexChangedEventArgs e)
    {
        // Only process index changes when carousel is enabled (not handling player selection)
        if (!carousel.enabled)
        {
            return;
        }

        selectedEntry = e.CarouselEntry;
        
        // The background changes only when the new entry has its own background sprite; otherwise
        // the previous one stays.
        if (backgroundImage != null && selectedEntry != null && selectedEntry.Background != null)
        {
            backgroundImage.sprite = selectedEntry.Background;
        }
    }

    private void ShowPlayerSelection()
    {
        // Nothing is selected until the carousel has raised IndexChanged at least once.
        if (selectedEntry == null)
        {
            Debug.LogWarning("[GameChooser2] No game selected!");
            return;
        }
        
        if (carousel != null)
        {
            // Hiding the carousel makes OnButtonSensor ignore buttons, while enabling
            // PlayerSelection subscribes it to the same channel, so the two screens take turns
            // handling input.
            carousel.enabled = false;
            carousel.gameObject.SetActive(false);
        }

        if (playerSelection != null)
        {
            // Initialize runs before enabling, so the first Update of PlayerSelection already
            // shows this entry's limits and counts.
            playerSelection.Initialize(selectedEntry);
            playerSelection.enabled = true;
            
            var playerRect = playerSelection.GetComponent<RectTransform>();
            if (playerRect != null)
            {
                playerRect.anchoredPosition = Vector2.zero;
                playerRect.gameObject.SetActive(true);
            }
        }
    }

    private void HidePlayerSelection()
    {
        if (playerSelection != null)
        {
            playerSelection.enabled = false;
            var playerRect = playerSelection.GetComponent<RectTransform>();
            if (playerRect != null)
            {
                playerRect.gameObject.SetActive(false);
            }
        }

        if (carousel != null)
        {
            carousel.enabled = true;
            carousel.gameObject.SetActive(true);
        }
    }

    private void OnPlayerSelectionBack(object sender, System.EventArgs e)
    {
        HidePlayerSelection();
    }

    private void OnPlayerSelectionPlay(object sender, PlayEventArgs e)
    {
        var credits = GetComponentInChildren<Credits>();
        // Credits are looked up among this object's children; outside free play the amount drops
        // by the credits the panel reported, so 3 credits minus 2 used leaves 1.
        if(!ConfigManager.Settings.FreePlay && credits != null)
            credits.UpdateCredits(credits.Amount - e.CreditsUsed);
        
        // Store the selected player count and update GameChooser2
        playerCount = e.Players;
        
        // Check if we have a scene path to load
        if (selectedEntry != null && !string.IsNullOrEmpty(selectedEntry.LevelNameToLoad))
        {
            Debug.Log($"[GameChooser2] Loading game scene: {selectedEntry.LevelNameToLoad} with {playerCount} players");
            
            // Mark that we're starting a game
            isGameActive = true;
            // Use SceneTransitionManager with fade
            SceneTransitionManager.StartFadeLoad(selectedEntry.LevelNameToLoad);
        }
        else
        {
            Debug.LogError("[GameChooser2] Selected entry has no scene name to load!");
            
            // If scene load fails, go back to game selection
            if (carousel != null)
            {
                carousel.enabled = true;
                carousel.gameObject.SetActive(true);
            }
        }
        
        // Runs in both branches, so the carousel is shown again either way; after a successful
        // start, isGameActive is what keeps its buttons blocked until ReturnToGameSelection.
        HidePlayerSelection();
    }
    
    private void OnOperatorModeEvent(OperatorEvent evt)
    {
        // Single mode unloads the current scenes, but this object persists through
        // DontDestroyOnLoad; no gate is checked, so the event acts whatever screen is showing.
        Debug.Log("[GameChooser2] Operator mode triggered - loading Scenes/Operator");
        
        // Load the operator scene directly without fade
        UnityEngine.SceneManagement.SceneManager.LoadScene("Scenes/Operator", UnityEngine.SceneManagement.LoadSceneMode.Single);
    }
    
    /// <summary>
    /// Public method to return to game selection after a game ends
    /// Called by IGame implementations when the game finishes
    /// </summary>
    public void ReturnToGameSelection()
    {
        // Restoring the carousel and clearing isGameActive together reopen the button path in
        // OnButtonSensor once the cooldown runs out.
        if (carousel != null)
        {
            carousel.enabled = true;
            carousel.gameObject.SetActive(true);
        }

        mainCanvas.enabled = true;
        
        // Mark that no game is active
        isGameActive = false;
        
        // Add cooldown to prevent skip button bleed-through to game selection
        buttonCooldownTimer = BUTTON_COOLDOWN_DURATION;
        
        Debug.Log($"[GameChooser2] Returned to game selection - button cooldown active for {BUTTON_COOLDOWN_DURATION}s");
    }
    
    /// <summary>
    /// Get the currently selected player count from GameChooser2
    /// </summary>
    public int GetPlayerCount()
    {
        // Starts at 1 and then holds the count from the latest Play; since this object survives
        // scene loads, the game scene can read it after loading.
        return playerCount;
    }
    
    /// <summary>
    /// Get the currently selected carousel entry
    /// </summary>
    public CarouselEntry GetSelectedEntry()
    {
        return selectedEntry;
    }
    
    /// <summary>
    /// Get whether a game is currently active/running
    /// </summary>
    public bool IsGameActive()
    {
        return isGameActive;
    }
}
