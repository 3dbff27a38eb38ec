// Stand-ins for the outside services the game talks to: the app store's billing (it answers
// unpaid; only a test's own call marks a product bought), analytics and the publisher's
// for-parents page. Each prints what it is asked.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandIns
{
	public static class Billing
	{
		static HashSet<string> sBought = new HashSet<string>();
		/// <summary>Fired after a purchase is answered or a product is marked bought.</summary>
		public static event Action Changed;
		static Billing() { Host.Resetting += () => { sBought.Clear(); Changed = null; }; }

		public static bool IsBought(string productId) { return sBought.Contains(productId); }

		public static void Buy(string productId, Action<bool> done)
		{
			Console.WriteLine("[Billing] " + productId + ": not paid");
			done?.Invoke(false);
			Changed?.Invoke();
		}

		public static void MarkBoughtForTest(string productId)
		{
			sBought.Add(productId);
			Changed?.Invoke();
		}
	}

	public static class Analytics
	{
		public static void LogEvent(string eventName) { Console.WriteLine("[Analytics] " + eventName); }
	}

	public static class Publisher
	{
		public static void ShowForParents() { Console.WriteLine("[Publishing] for-parents page"); }
	}
}
