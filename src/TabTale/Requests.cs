/*
 * Keeps the list of new requests, whose count and whether it is non-empty are worked out on each
 * read, and the signal type that carries such a list.
 */
using System.Collections.Generic;
using strange.extensions.signal.impl;

namespace TabTale
{
	public class RequestStateData { }

	public class RequestStateModel
	{
		public List<RequestStateData> newRequests = new List<RequestStateData>();

		public int NewRequestsCount { get { return newRequests.Count; } }

		public bool HasNewRequests { get { return NewRequestsCount > 0; } }
	}

	public class RequestReceivedSignal : Signal<List<RequestStateData>> { }
}
