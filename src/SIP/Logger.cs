/*
 * Writes timestamped console messages whose level is at least the configured one, ERROR by
 * default. A mutex serializes the writers, and Debug discards its message.
 */
using System;
using System.Threading;

namespace SIP
{
	public class Logger
	{
		static LogLevel level = LogLevel.ERROR;
		static Mutex mutex = new Mutex();

		static void Lock()
		{
			mutex.WaitOne();
		}

		static void Unlock()
		{
			mutex.ReleaseMutex();
		}

		public static void SetLevel(LogLevel level)
		{
			Logger.level = level;
		}

		public static void Log(LogLevel l, string message)
		{
			Lock();
			if((int)l >= (int)level)
				Console.WriteLine(DateTime.Now.TimeOfDay + ": " + message);
			Unlock();
		}

		public static void Debug(string message)
		{
		}
	}
}
