/*
 * Passes events between code through shared channel assets. Each concrete channel below fixes one
 * payload struct, code holding the asset calls RaiseEvent, and every handler added to
 * OnEventRaised receives the same value. The payloads are small value types that carry a sensor id
 * and, for some, an amount or a hold flag.
 */
using System;
using UnityEngine;

namespace Assets.Core
{
    /// <summary>
    /// An asset through which one kind of event passes from whoever raises it to every listener.
    /// </summary>
    public abstract class EventChannel<T> : ScriptableObject
    {
        public event Action<T> OnEventRaised;

        public void RaiseEvent(T evt)
        {
            // With no subscribers this does nothing; otherwise handlers run at once, in the order
            // they were added.
            OnEventRaised?.Invoke(evt);
        }
    }

    public struct BallSensorEvent
    {
        public int SensorId;
    }

    public struct ButtonSensorEvent
    {
        public int SensorId;
    }

    public struct CreditEvent
    {
        public int SensorId;
        public int Value;
    }

    public struct TicketEvent
    {
        public int SensorId;
        public int Value;
    }

    public struct OperatorEvent
    {
    }

    public struct ReleaseBallEvent
    {
        public int SensorId;
        public float Value;
        public bool Hold;
    }

    public class BallSensorEventChannel : EventChannel<BallSensorEvent> { }

    public class ButtonSensorEventChannel : EventChannel<ButtonSensorEvent> { }

    public class CreditEventChannel : EventChannel<CreditEvent> { }

    public class TicketEventChannel : EventChannel<TicketEvent> { }

    public class OperatorModeEventChannel : EventChannel<OperatorEvent> { }

    public class ReleaseBallEventChannel : EventChannel<ReleaseBallEvent> { }
}
