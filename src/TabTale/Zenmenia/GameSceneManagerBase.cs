/*
 * Scene controllers build on this base: on register it subscribes PlayEnd to the load-level
 * signal, and on unregister it drops that subscription, so a subclass only overrides PlayEnd to
 * act on the requested scene id.
 */
using modality;

namespace TabTale.Zenmenia
{
	/// <summary>A scene's controller: when a new scene is asked for, PlayEnd runs before this one goes.</summary>
	public class GameSceneManagerBase : GameView
	{
		[Inject]
		public GameData gameData { get; set; }

		[Inject]
		public GameMainController mainController { get; set; }

		[Inject]
		public GameDressController dressController { get; set; }

		[Inject]
		public GamePluginManager pluginManager { get; set; }

		[Inject]
		public GameSoundManager soundManager { get; set; }

		[Inject]
		public GameLoadLevelSignal loadLevelSignal { get; set; }

		[Inject]
		public ModalityManager modalityManager { get; set; }

		protected override void OnRegister()
		{
			base.OnRegister();
			loadLevelSignal.AddListener(PlayEnd);
		}

		protected override void OnUnRegister()
		{
			// Removed first because the signal keeps its listener list; without this it would go
			// on calling PlayEnd on a controller that has been unregistered.
			loadLevelSignal.RemoveListener(PlayEnd);
			base.OnUnRegister();
		}

		protected virtual void PlayEnd(GameSceneID pSceneId) { }
	}
}
