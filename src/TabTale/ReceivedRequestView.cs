/*
 * Keeps a new-request badge in step with the injected request state model. It refreshes once on
 * register and again each time the received signal fires, then shows or hides two opposing groups
 * of objects and writes the count.
 */
using System.Collections.Generic;
using strange.extensions.signal.impl;
using UnityEngine;
using UnityEngine.UI;

namespace TabTale
{
	public class ReceivedRequestView : MainView
	{
		public Text newCounter;
		public GameObject[] newRequestArrivedUI;
		public GameObject[] noNewRequestsUI;

		[Inject]
		public RequestStateModel requestsStateModel{ get; set; }

		[Inject]
		public RequestReceivedSignal requestReceivedSignal{ get; set; }

		protected override void OnRegister ()
		{
			base.OnRegister ();

			// Initial refresh so the badge is correct before any signal arrives.
			UpdateCounterUI ();
		}

		protected override void AddListeners ()
		{
			requestReceivedSignal.AddListener (UpdateCounterUI);
		}

		protected override void RemoveListeners ()
		{
			requestReceivedSignal.RemoveListener (UpdateCounterUI);
		}

		/// <summary>
		/// The signal's list argument is ignored; the model is re-read, so the display reflects
		/// model state, not the payload.
		/// </summary>
		protected void UpdateCounterUI (List<RequestStateData> newRequests = null)
		{
			if (requestsStateModel.HasNewRequests) {
				ShowCircleAndCounter (true);
				// When there are no new requests, the counter text keeps its previous value.
				newCounter.text = requestsStateModel.NewRequestsCount.ToString ();

			} else {
				ShowCircleAndCounter (false);
			}
		}

		/// <summary>
		/// Each object in one array gets the flag and each in the other gets its opposite.
		/// </summary>
		private void ShowCircleAndCounter (bool enabled)
		{
			for (int i = 0; i < newRequestArrivedUI.Length; i++) {
				newRequestArrivedUI [i].SetActive (enabled);
			}

			for (int i = 0; i < noNewRequestsUI.Length; i++) {
				noNewRequestsUI [i].SetActive (!enabled);
			}
		}
	}
}
