/*
 * Sets up the injection context on the game's root object. Each shown model, signal, controller
 * and service is bound as one instance. GameRoot survives scene loads, creates the context in
 * Awake, and in Start asks the bound GameMainController to start the game.
 */
using modality;
using StandIns;
using strange.extensions.context.impl;
using UnityEngine;

namespace TabTale.Zenmenia
{
	/// <summary>Binds every model, signal, controller and service, one instance each.</summary>
	public class GameContext : Context
	{
		public GameContext(ContextView pView) : base(pView) { }

		protected override void mapBindings()
		{
			var b = injectionBinder;
			// Components added to this object live as long as the root, which is kept across scene
			// loads.
			GameObject tRoot = contextView.gameObject;

			b.Bind(new GameData());
			b.Bind(new GameRecordStateModel());
			b.Bind(new ItemConfigModel());
			b.Bind(new RequestStateModel());
			b.Bind(new CocoAssetsManager());
			b.Bind(new CocoUICategoryData());

			b.Bind(new GameLoadLevelSignal());
			b.Bind(new GameDelayLoadLevelSignal());
			b.Bind(new RequestUpdatePriceSignal());
			b.Bind(new GameShowRateUsSignal());
			b.Bind(new RateUsCloseSignal());
			b.Bind(new GameShowNormalStoreSignal());
			b.Bind(new StorePopupCloseSignal());
			b.Bind(new GameCommonNameButtonSignal());
			b.Bind(new GameCommonIdButtonSignal());
			// Publisher.ShowForParents is hooked up as a listener when this signal is bound.
			b.Bind(new GameForParentSignal()).AddListener(Publisher.ShowForParents);
			b.Bind(new InvitationGoNowSigin());
			b.Bind(new DragGestureSignal());
			b.Bind(new PinchGestureSignal());
			b.Bind(new TapGestureSignal());
			b.Bind(new InitUICategoryButtonSignal());
			b.Bind(new UICategoryButtonSelectSignal());
			b.Bind(new InitUICategoryItemButtonSignal());
			b.Bind(new PaintingBibSignal());
			b.Bind(new GameDressupBibCloseSigin());
			b.Bind(new DressBibSignal());
			b.Bind(new InitBibItemButtonSignal());
			b.Bind(new RequestReceivedSignal());

			// The main controller is a component on the root so it can run its loading coroutines
			// across scene loads.
			b.Bind(tRoot.AddComponent<GameMainController>());
			b.Bind(new GameDressController());
			b.Bind(new GamePluginManager());
			b.Bind(new GameSoundManager(tRoot.transform));
			b.Bind(new ModalityManager());
			// It is bound under the interface, so injection asks for IBackButtonService.
			b.Bind<IBackButtonService>(tRoot.AddComponent<BackButtonService>());

			GameScenes.Register();
		}
	}

	/// <summary>The game's root object: it makes the context and loads the Map first.</summary>
	public class GameRoot : ContextView
	{
		void Awake()
		{
			// Kept across loads before the context is made, so the root and its components
			// persist.
			DontDestroyOnLoad(gameObject);
			new GameContext(this);
		}

		void Start()
		{
			// Start follows Awake, so the bindings exist when the controller is looked up.
			context.injectionBinder.GetInstance<GameMainController>().StartGame();
		}
	}
}
