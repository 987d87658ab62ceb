using System;
using System.Reflection;

namespace BelbeVo.Tests
{
	/// <summary>
	/// Reaches the program's private handlers and fields, as the form's own events do.
	/// </summary>
	static class Reflect
	{
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		public static object Call(object target, string method, params object[] args)
		{
			Type t = target as Type ?? target.GetType();
			try
			{
				return t.GetMethod(method, All).Invoke(target is Type ? null : target, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		public static object Get(object target, string field)
		{
			Type t = target as Type ?? target.GetType();
			return t.GetField(field, All).GetValue(target is Type ? null : target);
		}

		public static void Set(object target, string field, object value)
		{
			Type t = target as Type ?? target.GetType();
			t.GetField(field, All).SetValue(target is Type ? null : target, value);
		}

		/// <summary>
		/// Forgets the settings read so far, as a new start of the program does. The old
		/// instance's finalizer would close the registry key that the new one shares.
		/// </summary>
		public static BelbeVo.Settings.RegistrySetting FreshSettings()
		{
			GC.SuppressFinalize(BelbeVo.Settings.RegistrySetting.GetInstance());
			Set(typeof(BelbeVo.Settings.RegistrySetting), "instance", null);
			return BelbeVo.Settings.RegistrySetting.GetInstance();
		}
	}
}
