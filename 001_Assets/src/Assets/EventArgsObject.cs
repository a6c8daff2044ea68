/*
 * Event argument types for game handlers: ball and button events carry the id of the sensor that
 * fired, while restart and credit events carry nothing.
 */
using System;

namespace Assets
{
    public class BallPlayedEventArgs : EventArgs
    {
        /// <summary>
        /// Read-only after construction; holds the raw sensor id.
        /// </summary>
        public readonly int BallNumber;

        public BallPlayedEventArgs(int ballNumber)
        {
            this.BallNumber = ballNumber;
        }
    }

    public class RestartGameEventArgs : EventArgs
    {
        public RestartGameEventArgs() { }
    }

    public class ButtonPressedEventArgs : EventArgs
    {
        public readonly int ButtonNumber;

        public ButtonPressedEventArgs(int buttonNumber)
        {
            this.ButtonNumber = buttonNumber;
        }
    }

    public class CreditReceivedEventArgs : EventArgs
    {
        public CreditReceivedEventArgs() { }
    }
}
