/*
 * Tracks balls on the machine from hardware sensor messages and sends release and hold commands
 * back to the hardware. The constructor subscribes to the hardware service, after which OnNext
 * counts presses on the ring, lower-hole and hand sensors and queues every pressed sensor id. A
 * game drains that queue with PollBallActions on its own thread. The holdBalls flag starts true,
 * is set by HoldBalls and cleared by either release method, and decides whether a returned ball
 * also lines up the played and returned counts.
 */
using Assets.Core;
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Assets
{
    public class BallManager : IObserver<HardWareMessage>, IDisposable
    {
        private HardwareService hardwareService;
        private IDisposable hardwareSubscription;
        private object lockObj = new object();
        private ConcurrentQueue<int> ballActions = new ConcurrentQueue<int>();
        private int numberofBallsReturned;
        private int numberOfBallsPlayed;
        private int numberOfBallsReleased;
        private bool holdBalls = true;

        public BallManager()
        {
            hardwareService = HardwareService.Create();
            hardwareSubscription = hardwareService.Subscribe(this);        
        }
        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
            throw new NotImplementedException();
        }

        public void OnNext(HardWareMessage value)
        {

            // Only press messages of the form SEN,Press,<sensor> are handled; any other message is
            // ignored.
            if (value.message.StartsWith("SEN,Press"))
            {
                string[] parts = value.message.Split(',');
                int opticalSensor = Int32.Parse(parts[2]);
                // sensor between 2 and 7 are the ring sensors
                if ((opticalSensor > 1)  &&
                    (opticalSensor < 8))
                {
                    Interlocked.Increment(ref numberOfBallsPlayed);
                } else      
                // sensor 8 is the lower hole sensor (where the balls roll down to be detected again)
                if (opticalSensor == 8)
                {
                    Interlocked.Increment(ref numberofBallsReturned);
                    lock (lockObj)
                    {
                        if (holdBalls)
                        {
                            // While holding, both counters are raised to the larger of the two,
                            // e.g. played 3 and returned 4 both become 4, so a ball returned
                            // without a ring hit still counts as played.
                            numberOfBallsPlayed = Math.Max(numberofBallsReturned, numberOfBallsPlayed);
                            numberofBallsReturned = Math.Max(numberofBallsReturned, numberOfBallsPlayed);
                        }
                    }
                } else
                // sensor 9 is the hand sensor at the top for release balls
                if (opticalSensor == 9)
                {
                    Interlocked.Increment(ref numberOfBallsReleased);
                }
                // Every press is queued, including sensors outside 2 to 9, for PollBallActions to
                // deliver.
                ballActions.Enqueue(opticalSensor);
            }
        }
        
        public void PlayBalls(int numberOfBalls)
        {
            if (numberOfBalls <= 0)
            {
                throw new ArgumentOutOfRangeException("numberOfBalls");
            }            
            ReleaseBalls(numberOfBalls);
        }
        private void ReleaseBalls(int numberOfBalls)
        {
            HardWareMessage message = new HardWareMessage($"Balls,Release,{numberOfBalls}");
            // Clearing the flag stops returned balls from syncing the counters until HoldBalls is
            // called again.
            holdBalls = false;
            hardwareService.TrySendMessage(message);
        }
        public void ReleaseBalls()
        {
            HardWareMessage message = new HardWareMessage($"Balls,Release");
            holdBalls = false;
            hardwareService.TrySendMessage(message);
        }
        public void HoldBalls()
        {
            HardWareMessage message = new HardWareMessage($"Balls,Hold");
            holdBalls = true;
            hardwareService.TrySendMessage(message);
        }
        public void PollBallActions(Action<int> ballsReceived)
        {
            int ballaction;
            // Dequeues in arrival order until the queue is empty, calling the callback once per
            // sensor id; ids queued during the loop are delivered in the same pass.
            while (ballActions.TryDequeue(out ballaction))
            {
                ballsReceived.Invoke(ballaction);
            }
        }
        public void Dispose()
        {
            // Ends the subscription taken in the constructor.
            hardwareSubscription.Dispose();
        }
    }
}
