/*
 * Delivers NUnit events from a queue to a listener on a thread of its own, started in the
 * constructor; Dispose asks that thread to stop and waits until it ends.
 */
using System;
using System.Threading;
using NUnit.Core;

namespace JetBrains.TeamCity.NUnitLauncher {
  public class MyEventPump : IDisposable {
    private readonly EventListener eventListener;
    private readonly EventQueue events;
    private readonly Thread pumpThread;
    /// <summary>
    /// Changed only while the queue's lock is held, so the pump thread sees the new value once it
    /// wakes.
    /// </summary>
    private volatile bool stopping;

    public MyEventPump(EventListener eventListener, EventQueue events) {
      this.eventListener = eventListener;
      this.events = events;
      this.pumpThread = new Thread(new ThreadStart(PumpThreadProc));
      this.pumpThread.Name = "EventPumpThread";
      this.pumpThread.Start();
    }

    public void Dispose() {
      lock (events) {
        stopping = true;
        Monitor.Pulse(events);
      }
      pumpThread.Join();
    }

    private void PumpThreadProc() {
      lock (events) {
        // The loop keeps draining after stopping is set, so every queued event is sent before the
        // thread ends.
        while (events.Count > 0 || !stopping) {
          while (events.Count > 0) {
            Event e = events.Dequeue(false);
            e.Send(eventListener);
          }

          // Monitor.Wait releases the lock until events is pulsed; checking stopping first avoids
          // waiting again after Dispose has already pulsed.
          if (!stopping)
            Monitor.Wait(events);
        }
      }
    }
  }
}
