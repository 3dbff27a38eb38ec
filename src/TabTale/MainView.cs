using strange.extensions.mediation.impl;

namespace TabTale
{
	/// <summary>
	/// A view that registers as soon as it wakes, injected by then: OnRegister adds its listeners
	/// and OnUnRegister, on destroy, removes them.
	/// </summary>
	public class MainView : View
	{
		protected override void Awake()
		{
			base.Awake();
			OnRegister();
		}

		protected override void Start()
		{
			base.Start();
		}

		protected override void OnDestroy()
		{
			OnUnRegister();
			base.OnDestroy();
		}

		protected virtual void OnRegister()
		{
			AddListeners();
		}

		protected virtual void OnUnRegister()
		{
			RemoveListeners();
		}

		protected virtual void AddListeners() { }

		protected virtual void RemoveListeners() { }
	}

	public class GameView : MainView { }
}
