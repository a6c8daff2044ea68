/*
 * Defines an event-argument type that adds no data to System.EventArgs.
 */
using System;

public class GameEndedEventArgs : System.EventArgs
{
}
