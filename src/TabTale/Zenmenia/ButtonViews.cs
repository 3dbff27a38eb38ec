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
	/// A category button. It is made and then inited at once by InitUICategoryButtonSignal, so it
	/// takes the first data dispatched after it woke; a click selects that category.
	/// </summary>
	public class UICategoryButton : GameView
	{
		[Inject]
		public InitUICategoryButtonSignal initCategoryButtonSignal { get; set; }

		[Inject]
		public UICategoryButtonSelectSignal categoryButtonSelectSignal { get; set; }

		private CocoUICategoryData mData;

		protected override void OnRegister()
		{
			base.OnRegister();
			initCategoryButtonSignal.AddListener(Init);
			GetComponent<Button>().onClick.AddListener(() => categoryButtonSelectSignal.Dispatch(mData));
		}

		protected override void OnUnRegister()
		{
			initCategoryButtonSignal.RemoveListener(Init);
			base.OnUnRegister();
		}

		private void Init(CocoUICategoryData pData)
		{
			mData = pData;
			initCategoryButtonSignal.RemoveListener(Init);
		}
	}

	/// <summary>An item button, inited like the category button; a click dresses the item.</summary>
	public class UICategoryItemButton : GameView
	{
		[Inject]
		public InitUICategoryItemButtonSignal initCategoryItemsSignal { get; set; }

		[Inject]
		public GameDressController dressController { get; set; }

		private CocoAssetData mData;

		protected override void OnRegister()
		{
			base.OnRegister();
			initCategoryItemsSignal.AddListener(Init);
			GetComponent<Button>().onClick.AddListener(() => dressController.mCurCharacterController.RequestNewClothByClothAssetData(mData.id, true));
		}

		protected override void OnUnRegister()
		{
			initCategoryItemsSignal.RemoveListener(Init);
			base.OnUnRegister();
		}

		private void Init(CocoAssetData pData)
		{
			mData = pData;
			initCategoryItemsSignal.RemoveListener(Init);
		}
	}

	/// <summary>A saved bib: a click wears it, its Delete button removes it.</summary>
	public class BibItemButton : GameView
	{
		[Inject]
		public InitBibItemButtonSignal bibItemInitSignal { get; set; }

		[Inject]
		public DressBibSignal dressBibSignal { get; set; }

		[Inject]
		public GameDressupBibCloseSigin bibCloseSigin { get; set; }

		[Inject]
		public GameRecordStateModel recordStateModel { get; set; }

		private BibAssetData mData;

		protected override void OnRegister()
		{
			base.OnRegister();
			bibItemInitSignal.AddListener(Init);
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

		protected override void OnUnRegister()
		{
			bibItemInitSignal.RemoveListener(Init);
			base.OnUnRegister();
		}

		private void Init(BibAssetData pData)
		{
			mData = pData;
			bibItemInitSignal.RemoveListener(Init);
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
