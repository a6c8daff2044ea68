/*
 * Drives a row of seven-segment digits from one optional number, giving each digit its share of
 * the value, least significant first.
 */
using System.Collections.Generic;
using UnityEngine;

public class Display : MonoBehaviour
{
    public int? DisplayValue = null;

    private void Awake()
    {        
        this.SetDisplayValue(DisplayValue);
    }

    public void SetDisplayValue(int? value, bool playSound = true)
    {
        int? intValue = value;
        DisplayValue = value;

        // For example, 427 on three digits gives 7, 2 and 4 at indexes 0 to 2; any extra digits
        // show 0, and null blanks every digit.
        for (int i = 0; i < this.digitDisplays.Count; i++)
        {
            digitDisplays[i].SetDisplayValue(value == null ? null : intValue % 10);
            intValue = value == null ? null : intValue / 10;
        }
    }

    public List<SevenSegmentNumber> digitDisplays = new List<SevenSegmentNumber>();
}
