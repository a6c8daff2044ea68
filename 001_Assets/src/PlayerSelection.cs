/*
 * Drives the player-count screen shown after a game is picked. Initialize loads the entry's player
 * limits, description and icon and resets the count to the minimum. While the component is enabled
 * it takes hardware button events: Back resets the count and raises Back, Select adds a player
 * when the limits and credits allow, and Fire raises Play with the count and the credits needed if
 * the credits suffice. Update redraws the labels every frame and dims each button to a quarter
 * alpha when its action is unavailable.
 */
using Assets.Core;
using System;
using Assets;
using Assets.Core.Assets.Core.Scripts.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerSelection : MonoBehaviour
{
    [Header("Event Channels")]
    [SerializeField] private ButtonSensorEventChannel buttonSensorEventChannel;
    [SerializeField] private CreditEventChannel creditEventChannel;

    public event EventHandler<EventArgs> Back;
    public event EventHandler<PlayEventArgs> Play;

    /// <summary>
    /// Starts at one credit per minimum player and grows by one per added player outside free play.
    /// </summary>
    private int creditsNeeded = 1;
    private int players = 1;
    private int minPlayers = 1;
    private int maxPlayers = 1;

    public TextMeshProUGUI CreditsNeeded;
    public TextMeshProUGUI NumberOfPlayers;
    public TextMeshProUGUI MaxPlayers;
    public TextMeshProUGUI GameDescription;
    public Image GameIcon;
    public Credits Credits;

    public RectTransform BlueButton;
    public RectTransform GreenButton;

    private void OnEnable()
    {
        if (buttonSensorEventChannel != null)
            buttonSensorEventChannel.OnEventRaised += OnButtonSensor;
    }

    private void OnDisable()
    {
        if (buttonSensorEventChannel != null)
            buttonSensorEventChannel.OnEventRaised -= OnButtonSensor;
    }
    public void Initialize(CarouselEntry carouselEntry)
    {
        if (carouselEntry == null)
        {
            Debug.LogWarning("CarouselEntry is null. Using default values.");
            minPlayers = 1;
            maxPlayers = 1;
            creditsNeeded = minPlayers;
            players = minPlayers;
            if (GameDescription != null)
                GameDescription.text = string.Empty;
            if (GameIcon != null)
                GameIcon.sprite = null;
            return;
        }
        
        // Both limits are floored at 1; the count and the credits needed start at the minimum, so
        // MinPlayers 2 gives 2 players needing 2 credits.
        minPlayers = Mathf.Max(1, carouselEntry.MinPlayers); // Ensure minimum is at least 1
        maxPlayers = Mathf.Max(1, carouselEntry.MaxPlayers); // Ensure maximum is at least 1
        creditsNeeded = minPlayers;
        players = minPlayers;
        
        if (GameDescription != null)
            GameDescription.text = carouselEntry.GameDescription ?? string.Empty;
        
        if (GameIcon != null && carouselEntry.Icon != null)
            GameIcon.sprite = carouselEntry.Icon;
    }

    private void OnButtonSensor(ButtonSensorEvent evt)
    {
        switch (evt.SensorId)
        {
            case 1: // Back button
                OnGoBack();
                break;
            case 2: // Select button
                OnAddPlayer();
                break;
            case 3: // Fire button
                OnPlay();
                break;
        }
    }

    /// <summary>
    /// Back button press in Player Selection should trigger Back event
    /// </summary>
    private void OnGoBack()
    {
        creditsNeeded = minPlayers;
        players = minPlayers;
        Back?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// Fire button press in Player Selection should trigger Play event and SceneTransitionManager.StartFadeLoad()
    /// </summary>
    private void OnPlay()
    {
        // Outside free play, Play needs at least creditsNeeded; with no Credits reference the
        // check is skipped and Play is raised.
        if(!ConfigManager.Settings.FreePlay && Credits != null)
            if (Credits.Amount < creditsNeeded) return;
        
        Play?.Invoke(this, new PlayEventArgs(players,creditsNeeded));
    }
    
    /// <summary>
    /// Select button press in Player Selection should increment player count and credits needed
    /// </summary>
    private void OnAddPlayer()
    {
        if (Credits == null)
            return;
            
        // Only increment if free play is enabled OR we have enough credits for the next player
        if (ConfigManager.Settings.FreePlay || Credits.Amount > creditsNeeded)
        {
            if (players < maxPlayers)
            {
                // In free play the player count rises but creditsNeeded stays at the minimum.
                if(!ConfigManager.Settings.FreePlay)
                    creditsNeeded++;
                
                players++;
            }
        }
    }

    private void RefreshBlueButton()
    {
        float alpha = 1.0f;
        // Dims Select at the player limit or, outside free play, when the credits cannot cover one
        // more player, the same test OnAddPlayer uses.
        var selected = maxPlayers == players;
        
        if (!ConfigManager.Settings.FreePlay)
            selected |= Credits.Amount < creditsNeeded + 1;
        
        if (selected)
        {
            alpha = 0.25f;
        }

        RefreshButton(BlueButton, alpha);
    }

    private void RefreshGreenButton()
    {
        float alpha = 1.0f;
        var selected = false;
        
        // Dims Fire when the credits fall short of creditsNeeded, the same test OnPlay uses.
        if (!ConfigManager.Settings.FreePlay)
            selected = creditsNeeded > Credits.Amount;
        
        if (selected)
        {
            alpha = 0.25f;
        }
        
        RefreshButton(GreenButton, alpha);
    }

    private void RefreshButton(RectTransform button, float alpha)
    {
        Image image = button.GetComponent<Image>();
        // Colours are written only when the alpha changes, so the per-frame refresh leaves them
        // alone once they match; child texts fade together with the image.
        if (image.color.a != alpha)
        {
            image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
            TextMeshProUGUI[] tmps = button.GetComponentsInChildren<TextMeshProUGUI>();
            foreach (TextMeshProUGUI tmp in tmps)
            {
                tmp.color = new Color(tmp.color.r, tmp.color.g, tmp.color.b, alpha);
            }
        }
    }

    /// <summary>
    /// Refreshes every frame, so dimming and labels follow credit changes made elsewhere without an
    /// explicit update call.
    /// </summary>
    private void Update()
    {
        RefreshBlueButton();
        RefreshGreenButton();
        
        if (ConfigManager.Settings.FreePlay)
            CreditsNeeded.text = "Free Play";
        else
            CreditsNeeded.text = $"Credits Needed: {creditsNeeded}";
        
        if (NumberOfPlayers != null)
        {
            NumberOfPlayers.text = $"Players: {players}";
        }

        if (MaxPlayers != null)
        {
            MaxPlayers.text = $"Min: {minPlayers} Max: {maxPlayers}";
        }
    }
}
