/*
 * Colors seven segment sprites to show one digit, either by looking the digit up in a fixed table
 * or from seven states the caller supplies. Start reapplies the serialized value, so the inspector
 * setting shows at launch.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SevenSegmentNumber : MonoBehaviour
{
    private AudioSource audioSource;
    public int value;

    /// <summary>
    /// Segment states for the digits 0 to 9.
    /// </summary>
    private static readonly bool[,] SEGMENT_IS_ACTIVE = {
        //  0                      
        { true, true, true, false, true, true, true},
        //  1
        { false, false, true, false, false, true, false},
        //  2
        { true, false, true, true, true, false, true},
        //  3
        { true, false, true, true, false, true, true},
        //  4
        { false, true, true, true, false, true, false},
        //  5
        { true, true, false, true, false, true, true},
        //  6
        { true, true, false, true, true, true, true},
        //  7
        { true, false, true, false, false, true, false},
        //  8
        { true, true, true, true, true, true, true},
        //  9
        { true, true, true, true, false, true, false}
    };

    /// <summary>
    /// Each entry is colored from the table column with the same index, so list order must match
    /// column order. SetDisplayValue reads indexes 0 to 6 without checks and needs at least seven
    /// entries; SetSegments tolerates fewer and skips null ones.
    /// </summary>
    public List<SpriteRenderer> segments = new List<SpriteRenderer>();


    public Color onColor = Color.red;
    public Color offColor = Color.black;

    // Start is called before the first frame update
    void Start()
    {
        this.audioSource = GetComponent<AudioSource>();
        this.SetDisplayValue(this.value);
    }
    /// <summary>
    /// The digit indexes a table row directly, so it must be 0 to 9. Null turns every segment off
    /// but keeps the previous value.
    /// </summary>
    public void SetDisplayValue(int? digit)
    {
        if (digit != null)
        {
            this.value = (int)digit;
        }

        for (int i = 0; i < 7; i++)
        {
            if (digit != null && SEGMENT_IS_ACTIVE[(int)digit, i])
            {
                segments[i].color = this.onColor;
            }
            else
            {
                segments[i].color = this.offColor;
            }
        }
    }

    /// <summary>
    /// Directly sets the segment states of the 7-segment display by passing a bool[7] of desired segment states.
    /// </summary>
    /// <param name="segmentStates">An array of 7 boolean values where true = on (onColor) and false = off (offColor)</param>
    public void SetSegments(bool[] segmentStates)
    {
        // Input of the wrong length only logs a warning and leaves the segments unchanged.
        if (segmentStates == null || segmentStates.Length != 7)
        {
            Debug.LogWarning("SetSegments requires an array of exactly 7 boolean values");
            return;
        }

        for (int i = 0; i < 7 && i < this.segments.Count; i++)
        {
            if (this.segments[i] != null)
            {
                this.segments[i].color = segmentStates[i] ? this.onColor : this.offColor;
            }
        }       
    }
}
