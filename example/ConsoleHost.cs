/*
 * Runs the game headless, driven by standard input. Main starts it once with a data folder, then
 * echoes and runs each line until input ends. Start resets Host, sets the persistent data and
 * Resources folders, creates the GameRoot object and steps one frame. Each command feeds one
 * input: a button click, a recognizer feed, direct event-system handler calls, a key press or a
 * scene-load signal. It then advances frames at FrameTime, so the game reacts before the next line
 * is read. Tree prints the active hierarchy, so a transcript shows the result.
 */
using System;
using System.IO;
using System.Linq;
using strange.extensions.context.impl;
using TabTale.Zenmenia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The console start. It does the engine host's part only: sets the data and resources folders,
/// creates the game's root object, steps frames at a fixed step and turns typed commands into
/// clicks, gestures, pointer events and key presses.
/// </summary>
public static class ConsoleHost
{
	/// <summary>
	/// Each Host.Frame call advances this many seconds, and Wait converts seconds to a frame count
	/// with it.
	/// </summary>
	public const float FrameTime = 1f / 30f;

	public static void Main(string[] args)
	{
		// With no argument the relative folder "data" is used, and Start makes it absolute.
		Start(args.Length > 0 ? args[0] : "data");
		string tLine;
		while ((tLine = Console.ReadLine()) != null)
		{
			// The command is echoed before its output, so the console reads as a transcript.
			Console.WriteLine("> " + tLine);
			Run(tLine);
		}
	}

	public static GameRoot Start(string pDataPath)
	{
		Host.Reset();
		Application.persistentDataPath = Path.GetFullPath(pDataPath);
		Resources.folder = Path.Combine(AppContext.BaseDirectory, "Resources");
		GameRoot tRoot = new GameObject("GameRoot").AddComponent<GameRoot>();
		// One frame is stepped before returning, so the first command runs after that frame.
		Frames(1);
		return tRoot;
	}

	public static void Frames(int pCount)
	{
		for (int i = 0; i < pCount; i++) Host.Frame(FrameTime);
	}

	public static void Wait(float pSeconds)
	{
		// The 0.001 absorbs float error: 0.1 / (1/30) can come out a hair above 3, which would
		// round up to 4 frames, while 0.31 gives 9.3 and still becomes 10 frames. A zero or
		// negative time steps no frames.
		Frames(Mathf.CeilToInt(pSeconds / FrameTime - 0.001f));
	}

	public static void Run(string pLine)
	{
		string[] a = pLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (a.Length == 0) return;
		// An object's name may hold spaces: it is all the words up to the numbers that follow it.
		int tNumbers = a.Reverse().TakeWhile(w => float.TryParse(w, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _)).Count();
		// For "uidrag Scroll View 10 20 0 -50" there are four trailing numbers, so the name is
		// "Scroll View".
		string tName = string.Join(" ", a.Skip(1).Take(a.Length - 1 - tNumbers));
		// The array is rebuilt as command, name, numbers, so f(1) is the first number when there
		// is no name and f(2) when there is one; "tap 10 20" keeps its array.
		if (tName.Length > 0) a = new[] { a[0], tName }.Concat(a.Skip(a.Length - tNumbers)).ToArray();
		// Numbers parse with the invariant culture, so the decimal mark is always "."; a missing
		// or non-numeric argument throws an exception that the catch below reports.
		Func<int, float> f = i => float.Parse(a[i], System.Globalization.CultureInfo.InvariantCulture);
		try
		{
			switch (a[0])
			{
				case "wait": Wait(f(1)); break;
				case "click": Click(a[1]); break;
				case "tap": TapRecognizer.Feed(new Vector2(f(1), f(2))); Frames(1); break;
				case "drag": Drag(f(1), f(2), f(3), f(4)); break;
				case "pinch":
					// The pinch is fed as three phases with a frame after each, and only the
					// Updated phase carries the distance D.
					PinchRecognizer.Feed(ContinuousGesturePhase.Started, 0); Frames(1);
					PinchRecognizer.Feed(ContinuousGesturePhase.Updated, f(1)); Frames(1);
					PinchRecognizer.Feed(ContinuousGesturePhase.Ended, 0); Frames(1);
					break;
				case "uidrag": UiDrag(a[1], f(2), f(3), f(4), f(5)); break;
				case "scroll":
					// Scroll handlers are called directly on the named object, not through an
					// event system raycast.
					Host.PointerOverUI = true;
					foreach (IScrollHandler h in Find(a[1]).GetComponents<IScrollHandler>()) h.OnScroll(new PointerEventData(null) { scrollDelta = new Vector2(0, f(2)) });
					Frames(1);
					break;
				case "back": Host.PressKey(KeyCode.Escape); Frames(1); break;
				case "load":
					// Enum.Parse here is case-sensitive, so an unknown scene name throws
					// ArgumentException and is reported as a bad command.
					Context.firstContext.injectionBinder.GetInstance<GameLoadLevelSignal>().Dispatch((GameSceneID)Enum.Parse(typeof(GameSceneID), a[1]));
					Frames(1);
					break;
				case "tree": Tree(a.Length > 1 ? a[1] : null); break;
				default: Console.WriteLine("commands: wait S | click NAME | tap X Y | drag X Y DX DY | pinch D | uidrag NAME X Y DX DY | scroll NAME D | back | load SCENE | tree [NAME]"); break;
			}
		}
		catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
		{
			// Only these three exception types are reported; any other exception leaves Run and
			// ends Main's loop.
			Console.WriteLine("bad command: " + e.Message);
		}
	}

	static GameObject Find(string pName)
	{
		// GameObject.Find sees only active objects, and the ArgumentException lets Run report a
		// missing one.
		GameObject tObj = GameObject.Find(pName);
		if (tObj == null) throw new ArgumentException("no active object " + pName);
		return tObj;
	}

	/// <summary>The UI takes the click only while the scene's event system is on.</summary>
	public static void Click(string pName)
	{
		// The first active object with that name that also has a Button is used; same-named
		// objects without a Button are skipped.
		Button tButton = Host.ActiveObjects().Where(g => g.name == pName).Select(g => g.GetComponent<Button>()).FirstOrDefault(b => b != null);
		if (tButton == null) throw new ArgumentException("no active button " + pName);
		// The button is looked up first, so an unknown name is an error even while the event
		// system is off.
		if (EventSystem.current == null || !EventSystem.current.enabled)
		{
			Console.WriteLine("click ignored: the event system is off");
			return;
		}
		Host.PointerOverUI = true;
		tButton.onClick.Invoke();
		Frames(1);
	}

	/// <summary>Started, four updates and Ended, a frame each.</summary>
	static void Drag(float x, float y, float dx, float dy)
	{
		// Each step is a quarter of the delta, so four updates end exactly at the drag's end. For
		// "drag 0 0 100 40" the step is (25,10) and the updates go to (25,10) and on to (100,40).
		Vector2 tStep = new Vector2(dx, dy) * 0.25f, tPos = new Vector2(x, y);
		DragRecognizer.Feed(ContinuousGesturePhase.Started, tPos, tStep);
		Frames(1);
		for (int i = 0; i < 4; i++)
		{
			tPos = tPos + tStep;
			DragRecognizer.Feed(ContinuousGesturePhase.Updated, tPos, tStep);
			Frames(1);
		}
		DragRecognizer.Feed(ContinuousGesturePhase.Ended, tPos, Vector2.zero);
		Frames(1);
	}

	static void UiDrag(string pName, float x, float y, float dx, float dy)
	{
		GameObject tObj = Find(pName);
		Vector2 tPos = new Vector2(x, y);
		Host.PointerOverUI = true;
		foreach (IBeginDragHandler h in tObj.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(new PointerEventData(null) { position = tPos });
		Frames(1);
		for (int i = 1; i <= 4; i++)
		{
			// PointerOverUI is set again before each handler call, after each stepped frame.
			Host.PointerOverUI = true;
			// The position is computed from the start on each pass rather than added up, so i = 4
			// lands on x+dx, y+dy.
			tPos = new Vector2(x + dx * i / 4, y + dy * i / 4);
			foreach (IDragHandler h in tObj.GetComponents<IDragHandler>()) h.OnDrag(new PointerEventData(null) { position = tPos });
			Frames(1);
		}
		Host.PointerOverUI = true;
		foreach (IEndDragHandler h in tObj.GetComponents<IEndDragHandler>()) h.OnEndDrag(new PointerEventData(null) { position = tPos });
		Frames(1);
	}

	public static void Tree(string pName)
	{
		if (pName != null) Print(Find(pName).transform, 0);
		else foreach (GameObject g in Host.ActiveObjects().Where(g => g.transform.parent == null).ToList()) Print(g.transform, 0);
	}

	static void Print(Transform t, int pDepth)
	{
		// An inactive object is skipped together with its whole subtree.
		if (!t.gameObject.activeSelf) return;
		// Each line is indented two spaces per depth level.
		string s = new string(' ', pDepth * 2) + t.name + " pos=" + t.localPosition + " scale=" + t.localScale;
		if (t.localEulerAngles != Vector3.zero) s += " euler=" + t.localEulerAngles;
		Text tText = t.GetComponent<Text>();
		if (tText != null) s += " text=\"" + tText.text + "\"";
		Image tImage = t.GetComponent<Image>();
		if (tImage != null) s += " color=" + tImage.color;
		if (tImage != null && tImage.sprite != null) s += " sprite=" + tImage.sprite.texture.width + "x" + tImage.sprite.texture.height;
		Animator tAnimator = t.GetComponent<Animator>();
		// Only the state of animator layer 0 is printed.
		if (tAnimator != null) s += " anim=" + tAnimator.GetCurrentAnimatorStateInfo(0).stateName;
		MeshRenderer tMesh = t.GetComponent<MeshRenderer>();
		if (tMesh != null) s += " offset=" + tMesh.material.mainTextureOffset;
		Console.WriteLine(s);
		foreach (Transform c in t) Print(c, pDepth + 1);
	}
}
