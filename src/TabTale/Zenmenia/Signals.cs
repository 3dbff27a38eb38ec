/*
 * The game's signals are declared as separate classes because the binder injects by property type,
 * which gives each [Inject] property the instance bound for its own signal. The type argument is
 * the payload passed to listeners. For example, GameLoadLevelSignal carries the scene id that
 * GameSceneManagerBase hands to PlayEnd.
 */
using strange.extensions.signal.impl;

namespace TabTale.Zenmenia
{
	public class GameLoadLevelSignal : Signal<GameSceneID> { }
	public class GameDelayLoadLevelSignal : Signal<bool> { }
	public class RequestUpdatePriceSignal : Signal { }
	public class GameShowRateUsSignal : Signal { }
	public class RateUsCloseSignal : Signal { }
	public class GameShowNormalStoreSignal : Signal { }
	public class StorePopupCloseSignal : Signal { }
	public class GameCommonNameButtonSignal : Signal<string> { }
	public class GameCommonIdButtonSignal : Signal<GameButtonID> { }
	public class GameForParentSignal : Signal { }
	public class InvitationGoNowSigin : Signal { }
	public class DragGestureSignal : Signal<DragGesture> { }
	public class PinchGestureSignal : Signal<PinchGesture> { }
	public class TapGestureSignal : Signal<TapGesture> { }
	public class InitUICategoryButtonSignal : Signal<CocoUICategoryData> { }
	public class UICategoryButtonSelectSignal : Signal<CocoUICategoryData> { }
	public class InitUICategoryItemButtonSignal : Signal<CocoAssetData> { }
	public class PaintingBibSignal : Signal { }
	public class GameDressupBibCloseSigin : Signal<BibAssetData> { }
	public class DressBibSignal : Signal<BibAssetData> { }
	public class InitBibItemButtonSignal : Signal<BibAssetData> { }
}
