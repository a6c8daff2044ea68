/*
 * Shares one serial port among all observers and turns each line read from it into a message
 * pushed to them. All state is static, so every instance returned by Create uses the same port and
 * observer set. Subscribing adds the observer, then opens the port and starts a background reader
 * if they are not already running. Disposing the returned handle removes the observer and closes
 * the port once none remain. TrySendMessage writes a line and reports false when the port is
 * closed or the write fails.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using Assets.Core;

public class HardwareService : IObservable<HardWareMessage>
{
    /// <summary>
    /// Created on first use from the configured COM port at 115200 baud; a write that takes over
    /// 300 ms times out, which TrySendMessage reports as false.
    /// </summary>
    private static Lazy<SerialPort> serialPort = new Lazy<SerialPort>(() => 
    {
        return new SerialPort(ConfigManager.Settings.Hardware.ComPort, 115200)
        {
            WriteTimeout = 300,
            DtrEnable = true,
            RtsEnable = true
        };
    });
    private static Thread readThread;
    private static readonly HashSet<IObserver<HardWareMessage>> _observers = new HashSet<IObserver<HardWareMessage>>();

    public static bool IsConnected = false;
    
    private static void Start()
    {
        try
        {
            // Every Subscribe calls Start, but the port is opened and the reader started only
            // while the port is closed.
            if (!serialPort.Value.IsOpen)
            {
                serialPort.Value.Open();
                if (serialPort.Value.IsOpen)
                {
                    IsConnected = true;

                    readThread = new Thread(ReadThread);
                    readThread.Start();
                }
            }

        }
        catch
        {
            throw new Exception($"Could not connect on {serialPort.Value.PortName}");
        }
    }

    private static void Stop()
    {
        try
        {
            if (serialPort.Value.IsOpen)
            {
                readThread.Abort();
                serialPort.Value.Close();
                IsConnected = false;
            }
        }
        catch
        {

        }
        
    }

    public static HardwareService Create()
    {
        return new HardwareService();
    }

    public bool TrySendMessage(HardWareMessage message)
    {
        if (!serialPort.Value.IsOpen)
        {
            return false;
        }

        try
        {
            serialPort.Value.WriteLine(message.message);
        }
        catch
        {
            return false;
        }

        return true;
    }

    public IDisposable Subscribe(IObserver<HardWareMessage> observer)
    {
        var disposable = GenericDisposable.Create(() =>
        {
            lock (_observers)
            {
                _observers.Remove(observer);
            }

            // When the last observer leaves, the port is closed and the reader stopped; a later
            // Subscribe opens them again.
            if (_observers.Count <= 0)
            {
                Stop();
            }
        });

        lock (_observers)
        {
            _observers.Add(observer);
        }
         
        try
        {
            Start();
        }
        catch(Exception ex)
        {
            lock (_observers)
            {
                foreach (var o in _observers)
                {
                    // Each observer, the new one included, gets OnError on a pool thread before
                    // the new one is removed and the exception is thrown to the caller.
                    Task.Run(() => o.OnError(ex));
                }

                // No disposable is returned, so the new observer leaves the set here.
                _observers.Remove(observer);
            }
            
            throw ex;
        }




        return disposable;
    }




    private static void ReadThread()
    {
        // Loops until the port closes; ReadLine waits for a full line, and read errors are
        // swallowed so the loop keeps going.
        while (serialPort.Value.IsOpen)
        {
            try
            {
                var line = serialPort.Value.ReadLine();

                lock (_observers)
                {
                    foreach (var observer in _observers)
                    {
                        // Each observer gets its own message object and its own pool task, so
                        // OnNext calls can overlap, run off Unity's main thread and arrive in no
                        // fixed order.
                        HardWareMessage hardWareMessage = new HardWareMessage(line);
                        Task.Run(() => observer.OnNext(hardWareMessage));
                    }
                }

            }
            catch
            {
            }
        }
    }
}

public class GenericDisposable : IDisposable
{
    private readonly Action _disposeAction;

    public static IDisposable Create(Action disposeAction) { return new GenericDisposable(disposeAction); }

    public GenericDisposable(Action disposeAction)
    {
        _disposeAction = disposeAction;
    }

    public void Dispose()
    {
        _disposeAction();
    }
}
