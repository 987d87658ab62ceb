using System;
using System.Collections;
using System.Threading;

namespace SIP
{
	/// <summary>
	/// Runs callbacks on its own thread in time order; the events list is kept sorted by when and
	/// guarded by the mutex.
	/// </summary>
	public class Scheduler
	{
		private Thread thread;
		private int currentId;
		private ArrayList events;
		private bool running;
		private bool interruptOK;
		private Mutex mutex;
		public UA ua;
		
		// Creater scheduler thread but don't run it
		public Scheduler()
		{
			interruptOK = false;
			thread = null;
			currentId = 0;
			events = new ArrayList();
			mutex = new Mutex(false);
		}
		
		// Lock local object
		public bool Lock()
		{
			return mutex.WaitOne();
		}

		// Unlock local object
		public void Unlock()
		{
			mutex.ReleaseMutex();
		}

		// get next id number
		public int NextId()
		{
            // Ids start at 0 and increase, so a stored -1 can mark "no event".
            Lock();
			int id;
                id = currentId++;
            Unlock();
			return id;
		}
		
		public int ScheduleEvent(DateTime when, SchedCallback callback, object arg)
		{
			SchedEvent ev = new SchedEvent();
			ev.when = when;
			ev.id = NextId();
			ev.callback = callback;
			ev.arg = arg;
			Insert(ev);
			return ev.id;
		}

		public bool Cancel(int schedId)
		{
			Lock();
			for(int i=0; i<events.Count; i++) {
				if(((SchedEvent)events[i]).id == schedId) {
					// Removing and returning at once keeps the index from skipping an element.
					events.Remove((SchedEvent)events[i]);
					Unlock();
					return true;
				}
			}
			Unlock();
			Logger.Debug("Schedule event did not exist");
			return false;
		}

		// Insert in order for simplicity
		private void Insert(SchedEvent ev)
		{
			Lock();
			for(int i=0; i<events.Count; i++) {
				// Strict less-than places equal times after existing ones, so same-time events
				// fire in insertion order.
				if( ev.when < ((SchedEvent)events[i]).when ) {
					events.Insert(i, ev);
					// A new head may be due sooner than the current sleep, so the sleeping thread
					// is interrupted to recompute.
					Wakeup();
					Unlock();
					return;
				}
			}
			// Didn't find one, insert at end
			events.Add(ev);
			Wakeup();
			Unlock();
		}
		
		public void Start(UA ua)
		{
			Lock();
			this.ua = ua;
			running = true;
			if( thread == null ) {
				thread = new Thread(new ThreadStart(Schedule));
				thread.Name = "Scheduler";
				thread.IsBackground = true;
				thread.Start();
			}
			Unlock();
		}

		public void Stop()
		{
			Lock();
			if( thread != null ) {
				running = false;
				Wakeup();
			}
			Unlock();
		}
		public void Wakeup()
		{
			// Cause the timer thread to check for a new timer that
			// needs handling sooner than the one it is sleeping on
			if( ! interruptOK ) {
				return;
			}
			interruptOK = false;
			thread.Interrupt();
		}		

		public void Schedule()
		{
			Logger.Debug("Starting scheduler");
			Lock();
			Logger.Debug("Scheduler started");
			while( running ) {
				try {
					TimeSpan sleeptime = TimeSpan.Zero;
					SchedEvent current = null;
					// Check if an event is scheduled
					if( events.Count > 0 ) {
						current = (SchedEvent)events[0];
						DateTime now = DateTime.Now;
						if( current.when > now ) {
							sleeptime = current.when - now;
						} else {
							// The due event is removed before its callback runs, so a callback may
							// schedule or cancel freely.
							events.RemoveAt(0);
						}
					}
					
					if( sleeptime != TimeSpan.Zero ) {
						interruptOK = true;
						// The mutex is released during sleep so other threads can insert and
						// cancel.
						Unlock();
						Thread.Sleep(sleeptime);
						Lock();
					} else if( current != null ) {
						// The scheduler lock is dropped before taking the UA lock, so a thread
						// holding the UA lock can still schedule without deadlock.
						Unlock();
						ua.Lock();
						try {
							current.callback.Callback(current.arg, this);
						} catch (Exception e) {
							// A failed event must not keep the UA lock or end this thread.
							Logger.Log(LogLevel.ERROR, "Scheduled event failed: " + e);
						}
						ua.Unlock();
						Lock();
					} else {
						interruptOK = true;
						// Wait forever
						Unlock();
						// Sleeping with -1 waits until Wakeup interrupts because an event was
						// added or Stop was called.
						Thread.Sleep(-1);
						Lock();
					}
					interruptOK = false;
				} catch (ThreadInterruptedException){
					// An interrupt arrives while unlocked, so the lock is retaken before the loop
					// re-reads the list.
					Lock();
				}
			}
			// Cleared under the lock, so a Start before this point keeps this thread running.
			thread = null;
			Unlock();
			Logger.Debug("Terminating scheduler");
		}
	}
}
