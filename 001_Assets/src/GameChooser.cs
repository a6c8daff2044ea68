/*
 * Lets the player pick a game from a carousel and hands control to it. Button sensors 1 and 2
 * scroll the carousel, and its IndexChanged handler records the entry, slides the layout content
 * to that panel with an eased coroutine and selects the matching panel. Sensor 3 opens player
 * selection, where Play takes credits unless free play is on and starts the game, and Back returns
 * to the carousel. Every IGame found at Start reports GameEnded, which resets that game and brings
 * the carousel back.
 */
using UnityEngine;
using Assets;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using System;
using JetBrains.Annotations;
using System.Collections;
using Assets.Core;

public class GameChooser : MonoBehaviour
{
    [Header("Game Setup")]
    [SerializeField] private List<GameObject> GameObjects = new List<GameObject>();
    /// <summary>
    /// Order must match the carousel's indices: OnIndexChanged picks a panel by e.Index, and the
    /// scroll offset sums the widths of the panels before it.
    /// </summary>
    [SerializeField] private List<SkeeBallGame> GamePanels = new List<SkeeBallGame>();
    private SkeeBallGame selectedGame;
    private UpdateManager updateManager = new UpdateManager();


    [Header("Animation Setup")]
    [SerializeField][Range(0.25f, 1f)]
    private float duration = 0.5f;
    [SerializeField] private AnimationCurve easeCurve;

    public Carousel2 Carousel;
    public PlayerSelection PlayerSelection;

    [Header("Event Channels")]
    [SerializeField] private ButtonSensorEventChannel buttonSensorEventChannel;
    [SerializeField] private OperatorModeEventChannel operatorModeEventChannel;

    [SerializeField] private HorizontalLayoutGroup horizontalLayoutGroup; // Assign your Horizontal Layout Group in Inspector

    void Awake()
    {
        // Every game starts disabled, so none reacts to input until it is chosen and played.
        foreach (SkeeBallGame game in GamePanels)
        {
            game.enabled = false;
        }
    }

    // Use this for initialization
    private void Start()
    {
        updateManager.ApplyUpdate();

        Carousel.IndexChanged += OnIndexChanged;

        // Searches the whole scene, not just GamePanels; only objects found when Start runs are
        // subscribed.
        var GameList = FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None).OfType<IGame>().ToArray();

        foreach(var game in GameList)
        {
            game.GameEnded += OnGameEnded;
        }

        PlayerSelection.Back += OnPlayerSelectionBack;
        PlayerSelection.Play += OnPlayerSelectionPlay;

        PlayerSelection.enabled = false;
    }

    void OnEnable()
    {
        if (buttonSensorEventChannel != null)
            buttonSensorEventChannel.OnEventRaised += OnButtonSensor;

        if (operatorModeEventChannel != null)
            operatorModeEventChannel.OnEventRaised += OnOperatorModeEvent;
    }

    void OnDisable()
    {
        if (buttonSensorEventChannel != null)
            buttonSensorEventChannel.OnEventRaised -= OnButtonSensor;

        if (operatorModeEventChannel != null)
            operatorModeEventChannel.OnEventRaised -= OnOperatorModeEvent;
    }

    private void OnButtonSensor(ButtonSensorEvent evt)
    {
        // While a game or player selection is showing, the carousel is inactive, so sensor input
        // here is ignored.
        if (!Carousel.isActiveAndEnabled)
            return;

        if (evt.SensorId == 1) // Left
        {
            Carousel?.ScrollToPrevious();
        }
        else if (evt.SensorId == 2) // Right
        {
            Carousel?.ScrollToNext();
        }
        else if (evt.SensorId == 3) // Middle
        {
            // Relies on selectedGame and _selectedEntry, which are set only in OnIndexChanged.
            ShowPlayerSelection();
        }
    }

    private void OnPlayerSelectionPlay(object sender, PlayEventArgs e)
    {
        Credits credits = GetComponentInChildren<Credits>();

        // Decrement credits unless free play is enabled
        if (!ConfigManager.Settings.FreePlay && credits != null)
        {
            // Example: 5 credits with e.CreditsUsed of 2 leaves 3; with free play or no Credits
            // child, nothing changes.
            credits.UpdateCredits(credits.Amount - e.CreditsUsed);
        }

        // This re-shows the carousel, which is why the lines below hide it again once the game
        // starts.
        HidePlayerSelection();

        IGame game = selectedGame as IGame;

        if (game != null) game.PlayGame(e.Players);

        selectedGame.enabled = true;

        Carousel.gameObject.SetActive(false);
        Carousel.enabled = false;
    }

    private void OnPlayerSelectionBack(object sender, EventArgs e)
    {
        HidePlayerSelection();
    }

    private float CalculateOffsetOfItemByIndex(int index)
    {
        float offset = 0;

        for (int i = 0; i < index; i++)
        {
            var rt = GamePanels[i].GetComponentInParent<RectTransform>();
            // Negative because the content moves left to bring later panels into view. Example:
            // panels 800 wide with spacing 20 give -1640 for index 2.
            offset += (rt.rect.width + horizontalLayoutGroup.spacing) * -1f;
        }

        return offset;
    }

    private void ShowPlayerSelection()
    {
        selectedGame.enabled = false;
        Carousel.gameObject.SetActive(false);
        Carousel.enabled = false;

        PlayerSelection.Initialize(_selectedEntry); 
        PlayerSelection.enabled = true;

        var rtd = PlayerSelection.GetComponent<RectTransform>();
        rtd.anchoredPosition = new Vector2(0, 0);
        rtd.gameObject.SetActive(true);
    }

    private void HidePlayerSelection()
    {
        PlayerSelection.enabled = false;

        var rtd = PlayerSelection.GetComponent<RectTransform>();

        rtd.gameObject.SetActive(false);

        selectedGame.enabled = false;

        Carousel.gameObject.SetActive(true);
        Carousel.enabled = true;
    }

    private void OnGameEnded(object sender, GameEndedEventArgs e)
    {
        ((IGame)sender).RestartGame();

        selectedGame.enabled = false;

        Carousel.gameObject.SetActive(true);
        Carousel.enabled = true;
    }

    private IEnumerator LerpToPos(float targetHorizontalPosition)
    {
        float elapsedTime = 0f;
        RectTransform content = horizontalLayoutGroup.GetComponent<RectTransform>();
        float initialPos = content.anchoredPosition.x;

        if (duration > 0)
        {
            while (elapsedTime <= duration)
            {
                // The curve reshapes the linear 0 to 1 time fraction into the easing used for the
                // slide.
                float t = easeCurve.Evaluate(elapsedTime / duration);
                float xPos = Mathf.Lerp(initialPos, targetHorizontalPosition, t);
                content.anchoredPosition = new Vector2(xPos, content.anchoredPosition.y);

                elapsedTime += Time.deltaTime;
                yield return null;
            }
        }

        // Snaps to the exact target, since the loop can stop short once elapsedTime passes
        // duration.
        content.anchoredPosition = new Vector2(targetHorizontalPosition, content.anchoredPosition.y);
    }

    private CarouselEntry _selectedEntry;
    private Coroutine _scrollCoroutine;

    private void OnIndexChanged(object sender, IndexChangedEventArgs e)
    {
        // Index changes while the carousel is disabled are ignored, so the selection cannot move
        // during a game.
        if(!Carousel.enabled)
            return;

        _selectedEntry = e.CarouselEntry;

        // Stops the previous slide so that two coroutines never write the position at once; the
        // new one starts from wherever the old one stopped.
        if (_scrollCoroutine != null)
            StopCoroutine(_scrollCoroutine);

        _scrollCoroutine = StartCoroutine(LerpToPos(CalculateOffsetOfItemByIndex(e.Index)));

        selectedGame = GamePanels[e.Index];
    }

    private void OnOperatorModeEvent(OperatorEvent evt)
    {
        // Show operator testing interface
        Debug.Log("[GameChooser] Operator mode triggered - loading Scenes/Operator");
        UnityEngine.SceneManagement.SceneManager.LoadScene("Scenes/Operator");
    }


}
