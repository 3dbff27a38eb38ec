using System;
using System.IO;
using strange.extensions.context.impl;
using TabTale.Zenmenia;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game through its root object as the example does, in a data folder of its own.</summary>
public abstract class GameTest : IDisposable
{
	protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	protected readonly StringWriter Output = new StringWriter();
	readonly TextWriter mConsole = Console.Out;

	protected GameTest() { Console.SetOut(Output); }

	public void Dispose()
	{
		Console.SetOut(mConsole);
		if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
	}

	/// <summary>Starts and waits past the map's first zoom.</summary>
	protected void Start() { ConsoleHost.Start(DataPath); ConsoleHost.Wait(2); }

	protected void StartInDress(bool pFirstSession = true)
	{
		Start();
		Record.firstPlayDressup = pFirstSession;
		Run("click Map_DU", "wait 3");
	}

	protected static void Run(params string[] pLines) { foreach (string tLine in pLines) ConsoleHost.Run(tLine); }
	protected static T Get<T>() { return Context.firstContext.injectionBinder.GetInstance<T>(); }
	protected static GameData Data { get { return Get<GameData>(); } }
	protected static GameRecordStateModel Record { get { return Get<GameRecordStateModel>(); } }
	protected static GameObject Find(string pName) { return GameObject.Find(pName); }
	protected static bool Active(string pName) { return GameObject.Find(pName) != null; }
	protected static string State(string pName) { return Find(pName).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).stateName; }
	protected static Transform Character { get { return Get<GameDressController>().mCharacterTrans; } }

	/// <summary>Steps frames until the condition holds, for at most that many game seconds.</summary>
	protected static bool WaitFor(Func<bool> pCondition, float pSeconds)
	{
		for (float t = 0; t < pSeconds && !pCondition(); t += ConsoleHost.FrameTime) ConsoleHost.Frames(1);
		return pCondition();
	}
}
