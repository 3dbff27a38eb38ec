// Stand-in for FingerGestures: the gesture types, and recognizer components that send
// OnTap / OnDrag / OnPinch to their object when the host feeds a gesture.
using System.Linq;
using UnityEngine;

public enum ContinuousGesturePhase { None, Started, Updated, Ended }

public class TapGesture { public Vector2 Position; }
public class DragGesture { public ContinuousGesturePhase Phase; public Vector2 Position, DeltaMove; }
public class PinchGesture { public ContinuousGesturePhase Phase; public float Delta; }

public class GestureRecognizer : MonoBehaviour
{
	protected static void Send<T>(string message, object gesture) where T : GestureRecognizer
	{
		foreach (var r in Host.ActiveObjects().SelectMany(g => g.GetComponents<T>()).Where(r => r.enabled).ToList())
			r.gameObject.SendMessage(message, gesture);
	}
}

public class TapRecognizer : GestureRecognizer
{
	/// <summary>
	/// This fires only when fed. The real recognizers read touch input themselves.
	/// </summary>
	public static void Feed(Vector2 position) { Send<TapRecognizer>("OnTap", new TapGesture { Position = position }); }
}

public class DragRecognizer : GestureRecognizer
{
	public static void Feed(ContinuousGesturePhase phase, Vector2 position, Vector2 delta)
	{
		Send<DragRecognizer>("OnDrag", new DragGesture { Phase = phase, Position = position, DeltaMove = delta });
	}
}

public class PinchRecognizer : GestureRecognizer
{
	public static void Feed(ContinuousGesturePhase phase, float delta) { Send<PinchRecognizer>("OnPinch", new PinchGesture { Phase = phase, Delta = delta }); }
}
