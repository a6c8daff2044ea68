/*
 * Counts credits: each raise of the credit channel adds exactly one and plays the attached sound,
 * while UpdateCredits overwrites the total (GameChooser subtracts credits spent there). The label
 * is rebuilt from Amount every frame, so any change shows on the next Update.
 */
using Assets.Core;
using TMPro;
using UnityEngine;

public class Credits : MonoBehaviour
{
    public TextMeshProUGUI myText;
    public int Amount;

    [Header("Event Channels")]
    [SerializeField] private CreditEventChannel creditEventChannel;

    private AudioSource _creditAudio;

    void Start()
    {
        _creditAudio = GetComponent<AudioSource>();
    }

    void OnEnable()
    {
        if (creditEventChannel != null)
            creditEventChannel.OnEventRaised += OnCreditSensor;
    }

    void OnDisable()
    {
        if (creditEventChannel != null)
            creditEventChannel.OnEventRaised -= OnCreditSensor;
    }

    void Update()
    {
        myText.text = $"Credits: {Amount}";
    }

    private void OnCreditSensor(CreditEvent evt)
    {
        // Always increment by 1 regardless of SensorId
        Amount++;
        _creditAudio?.Play();
    }

    public void UpdateCredits(int credits)
    {
        Amount = credits;
    }
}
