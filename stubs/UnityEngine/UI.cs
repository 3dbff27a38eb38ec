// Stand-in for Unity's UI (UnityEngine.UI), event system (UnityEngine.EventSystems) and
// UnityEvent (UnityEngine.Events): state only, nothing is drawn; the host sends clicks and
// pointer events.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		List<UnityAction> mCalls = new List<UnityAction>();
		public void AddListener(UnityAction call) { mCalls.Add(call); }
		public void RemoveListener(UnityAction call) { mCalls.Remove(call); }
		public void Invoke() { foreach (var c in mCalls.ToList()) c(); }
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Graphic : Behaviour
	{
		public Color color = Color.white;
		public Material material;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		/// <summary>
		/// Unlike Unity, which also sets anchorMax to anchorMin and divides by the pixels-per-unit
		/// ratio, this stub only copies the sprite rect's size.
		/// </summary>
		public void SetNativeSize()
		{
			if (sprite != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}
	}

	public class RawImage : Graphic
	{
		public Texture texture;
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Button : Behaviour
	{
		public UnityEvent onClick = new UnityEvent();
		internal override Object CloneObject()
		{
			var c = (Button)base.CloneObject();
			c.onClick = new UnityEvent();
			return c;
		}
	}

	public class GridLayoutGroup : Behaviour
	{
		public Vector2 cellSize = new Vector2(100, 100);
		public Vector2 spacing;
		public int constraintCount = 1;
	}

	public class ScrollRect : Behaviour
	{
		public RectTransform content;
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current { get; set; }
		void Awake() { current = this; }
		void OnDestroy() { if (current == this) current = null; }

		/// <summary>True in a frame whose pointer the host sent to a UI element.</summary>
		public bool IsPointerOverGameObject() { return Host.PointerOverUI; }
	}

	public class PointerEventData
	{
		public Vector2 position;
		public Vector2 scrollDelta;
		public PointerEventData(EventSystem eventSystem) { }
	}

	public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IScrollHandler { void OnScroll(PointerEventData eventData); }
}
