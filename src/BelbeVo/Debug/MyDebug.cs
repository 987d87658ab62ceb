/*
 * Keeps one shared instance, created on first request, whose Write method accepts a string and
 * does nothing with it.
 */
using System;

namespace BelbeVo.Debug
{
	/// <summary>
	/// Summary description for MyDebug.
	/// </summary>
	public class MyDebug
	{
		private static MyDebug instance = null;

		public static MyDebug GetInstance()
		{
			if (MyDebug.instance == null) 
			{
				MyDebug.instance = new MyDebug();
			}
			return MyDebug.instance;
		}

		public MyDebug()
		{
		}

		public void Write(String os)
		{
		}
	}
}
