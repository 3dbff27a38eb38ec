using strange.extensions.signal.impl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TabTale.Zenmenia
{
	/// <summary>Dispatches its object's name when its Button is clicked.</summary>
	public class GameCommonNameButton : GameView
	{
		[Inject]
		public GameCommonNameButtonSignal nameButtonSignal { get; set; }

		protected override void OnRegister()
		{
			base.OnRegister();
			GetComponent<Button>().onClick.AddListener(() => nameButtonSignal.Dispatch(gameObject.name));
		}
	}

	/// <summary>Dispatches its button id when its Button is clicked.</summary>
	public class GameCommonIdButton : GameView
	{
		public GameButtonID buttonId;

		[Inject]
		public GameCommonIdButtonSignal idButtonSignal { get; set; }

		protected override void OnRegister()
		{
			base.OnRegister();
			GetComponent<Button>().onClick.AddListener(() => idButtonSignal.Dispatch(buttonId));
		}
	}

	/// <summary>
	/// A button that is made and then inited at once by a signal, so it takes the first data
	/// dispatched after it woke.
	/// </summary>
	public abstract class InitedButton<T> : GameView
	{
		protected T mData;

		protected abstract Signal<T> InitSignal { get; }

		protected override void OnRegister()
		{
			base.OnRegister();
			InitSignal.AddListener(Init);
		}

		protected override void OnUnRegister()
		{
			InitSignal.RemoveListener(Init);
			base.OnUnRegister();
		}

		private void Init(T pData)
		{
			mData = pData;
			InitSignal.RemoveListener(Init);
		}
	}

	/// <summary>A category button: a click selects its category.</summary>
	public class UICategoryButton : InitedButton<CocoUICategoryData>
	{
		[Inject]
		public InitUICategoryButtonSignal initCategoryButtonSignal { get; set; }

		[Inject]
		public UICategoryButtonSelectSignal categoryButtonSelectSignal { get; set; }

		protected override Signal<CocoUICategoryData> InitSignal { get { return initCategoryButtonSignal; } }

		protected override void OnRegister()
		{
			base.OnRegister();
			GetComponent<Button>().onClick.AddListener(() => categoryButtonSelectSignal.Dispatch(mData));
		}
	}

	/// <summary>An item button: a click dresses the item.</summary>
	public class UICategoryItemButton : InitedButton<CocoAssetData>
	{
		[Inject]
		public InitUICategoryItemButtonSignal initCategoryItemsSignal { get; set; }

		[Inject]
		public GameDressController dressController { get; set; }

		protected override Signal<CocoAssetData> InitSignal { get { return initCategoryItemsSignal; } }

		protected override void OnRegister()
		{
			base.OnRegister();
			GetComponent<Button>().onClick.AddListener(() => dressController.mCurCharacterController.RequestNewClothByClothAssetData(mData.id, true));
		}
	}

	/// <summary>A saved bib: a click wears it, its Delete button removes it.</summary>
	public class BibItemButton : InitedButton<BibAssetData>
	{
		[Inject]
		public InitBibItemButtonSignal bibItemInitSignal { get; set; }

		[Inject]
		public DressBibSignal dressBibSignal { get; set; }

		[Inject]
		public GameDressupBibCloseSigin bibCloseSigin { get; set; }

		[Inject]
		public GameRecordStateModel recordStateModel { get; set; }

		protected override Signal<BibAssetData> InitSignal { get { return bibItemInitSignal; } }

		protected override void OnRegister()
		{
			base.OnRegister();
			foreach (Button tButton in GetComponentsInChildren<Button>())
			{
				if (tButton.name == "Delete")
				{
					tButton.onClick.AddListener(() => bibCloseSigin.Dispatch(mData));
				}
				else
				{
					tButton.onClick.AddListener(Dress);
				}
			}
		}

		private void Dress()
		{
			recordStateModel.CurBibAssetData = mData;
			dressBibSignal.Dispatch(mData);
		}
	}

	/// <summary>
	/// The bib painter's canvas: a drag paints on its texture. Painting allows saving, which is
	/// cleared each time the painter opens.
	/// </summary>
	public class BibPainterView : GameView, IDragHandler
	{
		public Color brushColor = Color.white;

		[Inject]
		public GameData gameData { get; set; }

		private Texture2D mCanvas;

		void OnEnable()
		{
			gameData.CanSavePainting = false;
			mCanvas = new Texture2D(64, 64);
			GetComponent<RawImage>().texture = mCanvas;
		}

		public void OnDrag(PointerEventData eventData)
		{
			mCanvas.SetPixel((int)eventData.position.x * mCanvas.width / Screen.width, (int)eventData.position.y * mCanvas.height / Screen.height, brushColor);
			mCanvas.Apply();
			gameData.CanSavePainting = true;
		}
	}

	/// <summary>Hands the gesture recognizers' messages on as the three gesture signals.</summary>
	public class GestureSignalForwarder : GameView
	{
		[Inject]
		public TapGestureSignal tapGestureSignal { get; set; }

		[Inject]
		public DragGestureSignal dragGestureSignal { get; set; }

		[Inject]
		public PinchGestureSignal pinchGestureSignal { get; set; }

		void OnTap(TapGesture pGesture) { tapGestureSignal.Dispatch(pGesture); }

		void OnDrag(DragGesture pGesture) { dragGestureSignal.Dispatch(pGesture); }

		void OnPinch(PinchGesture pGesture) { pinchGestureSignal.Dispatch(pGesture); }
	}
}
