// Stand-in for LeanTween: position and scale tweens on game objects, stepped by the player loop.
// A tween whose object is gone ends quietly.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum LeanTweenType { notUsed, linear, easeOutQuad, easeOutBack, easeInBack }

public class LTDescr
{
	internal GameObject mTarget;
	internal Vector3 mFrom, mTo;
	internal float mStart, mTime;
	internal Func<Transform, Vector3> mGet;
	internal Action<Transform, Vector3> mSet;
	internal LeanTweenType mEase = LeanTweenType.linear;

	public LTDescr setEase(LeanTweenType ease) { mEase = ease; return this; }

	internal float Ease(float t)
	{
		const float s = 1.70158f;
		switch (mEase)
		{
			case LeanTweenType.easeOutQuad: return t * (2 - t);
			case LeanTweenType.easeOutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
			case LeanTweenType.easeInBack: return t * t * ((s + 1) * t - s);
			default: return t;
		}
	}
}

public static class LeanTween
{
	static List<LTDescr> sTweens = new List<LTDescr>();
	static LeanTween() { Host.Resetting += () => sTweens.Clear(); }

	static LTDescr Add(GameObject go, Vector3 to, float time, Func<Transform, Vector3> get, Action<Transform, Vector3> set)
	{
		var d = new LTDescr { mTarget = go, mFrom = get(go.transform), mTo = to, mStart = Time.time, mTime = time, mGet = get, mSet = set };
		sTweens.Add(d);
		return d;
	}

	public static LTDescr scale(GameObject go, Vector3 to, float time) { return Add(go, to, time, t => t.localScale, (t, v) => t.localScale = v); }
	public static LTDescr move(GameObject go, Vector3 to, float time) { return Add(go, to, time, t => t.position, (t, v) => t.position = v); }
	public static LTDescr moveLocal(GameObject go, Vector3 to, float time) { return Add(go, to, time, t => t.localPosition, (t, v) => t.localPosition = v); }
	public static LTDescr moveLocalX(GameObject go, float to, float time)
	{
		var p = go.transform.localPosition;
		return Add(go, new Vector3(to, p.y, p.z), time, t => t.localPosition, (t, v) => t.localPosition = new Vector3(v.x, t.localPosition.y, t.localPosition.z));
	}
	public static LTDescr moveLocalY(GameObject go, float to, float time)
	{
		var p = go.transform.localPosition;
		return Add(go, new Vector3(p.x, to, p.z), time, t => t.localPosition, (t, v) => t.localPosition = new Vector3(t.localPosition.x, v.y, t.localPosition.z));
	}
	public static void cancel(GameObject go) { sTweens.RemoveAll(d => d.mTarget == go); }

	internal static void Update()
	{
		foreach (var d in sTweens.ToList())
		{
			if (d.mTarget == null) { sTweens.Remove(d); continue; }
			float t = d.mTime <= 0 ? 1 : Mathf.Clamp01((Time.time - d.mStart) / d.mTime);
			d.mSet(d.mTarget.transform, Vector3.Lerp(d.mFrom, d.mTo, d.Ease(t)));
			if (t >= 1) sTweens.Remove(d);
		}
	}
}
