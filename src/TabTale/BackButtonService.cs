using System.Collections.Generic;
using UnityEngine;

namespace TabTale
{
	public interface IBackButtonListener
	{
		/// <summary>True when the press was used up.</summary>
		bool HandleBackButtonPress();
	}

	public interface IBackButtonService
	{
		void AddListener(IBackButtonListener pListener);
		void RemoveListener(IBackButtonListener pListener);
	}

	/// <summary>
	/// The back key (Escape) goes to the listener added last, then down the list until one uses it.
	/// </summary>
	public class BackButtonService : MonoBehaviour, IBackButtonService
	{
		private List<IBackButtonListener> mListeners = new List<IBackButtonListener>();

		public void AddListener(IBackButtonListener pListener)
		{
			mListeners.Add(pListener);
		}

		public void RemoveListener(IBackButtonListener pListener)
		{
			mListeners.Remove(pListener);
		}

		void Update()
		{
			if (!Input.GetKeyDown(KeyCode.Escape)) return;
			for (int i = mListeners.Count - 1; i >= 0; i--)
			{
				if (mListeners[i].HandleBackButtonPress()) return;
			}
		}
	}
}
