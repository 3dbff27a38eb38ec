// Stand-in for the UGUI.Rect.Extension.STYLE_B helpers: a RectTransform's height is its sizeDelta.y.
using UnityEngine;

namespace UGUI.Rect.Extension.STYLE_B
{
	public static class RectTransformExtension
	{
		public static void SetHeight(this RectTransform trans, float height) { trans.sizeDelta = new Vector2(trans.sizeDelta.x, height); }
		public static float GetHeight(this RectTransform trans) { return trans.sizeDelta.y; }
	}
}
