/*
 * Holds the Display that shows one ball's value or a total.
 */
using Assets;
using UnityEngine;

public class NineBall : MonoBehaviour
{
    public Display display;
}
