/*
 * Shows a plain message or an exception's Message in one text label, which Start clears to empty.
 */
using TMPro;
using UnityEngine;

public class ErrorMessage : MonoBehaviour
{
    private string message;
    public TextMeshProUGUI myText;

    public void Start()
    {
        this.myText.text = string.Empty;
    }

    public void UpdateMessage(string message)
    {
        this.myText.text = message;
    }

    public void Error(System.Exception exception)
    {
        this.myText.text = exception.Message;
    }
}
