/*
 * A ScriptableObject for one selectable carousel item. It holds icon and background sprites, the
 * scene that Interact loads, player-count limits and a description, all editable in the inspector
 * but read-only from code.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


[CreateAssetMenu(fileName = "New Carousel Entry", menuName = "Carousel/Carousel Entry")]
public class CarouselEntry : ScriptableObject
{

    [field: SerializeField] public Sprite Icon { get; private set; }

    [field: SerializeField] public Sprite Background { get; private set; }

    /********** INTERACTION METADATA DEFINITIONS ***********/
    [Header("Interaction")]

    [field: SerializeField] public string LevelNameToLoad { get; private set; }

    /// <summary>
    /// Replaces the current scene with the one named by LevelNameToLoad, since the load is not
    /// additive.
    /// </summary>
    public void Interact()
    {
        SceneManager.LoadScene(LevelNameToLoad);
    }

    [Header("Game Settings")]

    [field: SerializeField] public int MinPlayers { get; private set; } = 1;
    [field: SerializeField] public int MaxPlayers { get; private set; } = 1;

    [field: SerializeField, TextArea(3, 5)] public string GameDescription { get; private set; } = "";
}
