/*
 * Each popup sends every child button press to OnButton, keyed by the button's object name. The
 * base class just closes the popup. The subclasses parse names such as "Role_Ada" or "Buy_Park"
 * into enum values and dispatch signals. Close goes through the handle that ModalityManager.Add
 * gives every GamePopupView in the popup. When no handle is set, Close destroys the object
 * instead.
 */
using System;
using modality;
using StandIns;
using UnityEngine.UI;

namespace TabTale.Zenmenia
{
	/// <summary>A popup: any of its buttons closes it through its modal handle.</summary>
	public class GamePopupView : GameView
	{
		public IModalHandle modalHandle;

		protected override void OnRegister()
		{
			base.OnRegister();
			foreach (Button tButton in GetComponentsInChildren<Button>())
			{
				// The name is read at registration, so renaming a button later does not change
				// what OnButton receives.
				string tName = tButton.name;
				tButton.onClick.AddListener(() => OnButton(tName));
			}
		}

		protected virtual void OnButton(string pName)
		{
			Close();
		}

		protected void Close()
		{
			if (modalHandle != null) modalHandle.Close();
			else Destroy(gameObject);
		}
	}

	/// <summary>Role_&lt;role&gt; buttons choose the role.</summary>
	public class SelectRolePopView : GamePopupView
	{
		[Inject]
		public GameData gameData { get; set; }

		protected override void OnButton(string pName)
		{
			GameCharacterTypes tRole;
			// 5 is the length of "Role_", so "Role_Bella" parses "Bella". A name that fails the
			// parse changes nothing and only closes the popup.
			if (pName.StartsWith("Role_") && Enum.TryParse(pName.Substring(5), out tRole))
			{
				gameData.curRole = tRole;
				gameData.curRoleChangedSignal.Dispatch();
			}
			Close();
		}
	}

	/// <summary>The store tells the scene it is open and closed; Buy_&lt;scene&gt; asks billing for that scene.</summary>
	public class NormalStoreView : GamePopupView
	{
		[Inject]
		public GameShowNormalStoreSignal showNormalStoreSignal { get; set; }

		[Inject]
		public StorePopupCloseSignal closeStoreSignal { get; set; }

		[Inject]
		public CocoAssetsManager cocoAssetsManager { get; set; }

		protected override void OnRegister()
		{
			base.OnRegister();
			showNormalStoreSignal.Dispatch();
		}

		protected override void OnButton(string pName)
		{
			GameSceneID tScene;
			// 4 is the length of "Buy_". A purchase returns early, which keeps the store open and
			// skips the close signal.
			if (pName.StartsWith("Buy_") && Enum.TryParse(pName.Substring(4), out tScene))
			{
				Billing.Buy(cocoAssetsManager.GetSceneProductId(tScene), null);
				return;
			}
			closeStoreSignal.Dispatch();
			Close();
		}
	}

	public class InvitationView : GamePopupView
	{
		[Inject]
		public InvitationGoNowSigin invitationGoNow { get; set; }

		protected override void OnButton(string pName)
		{
			// The popup closes first, and with a handle its CloseCompleteEvent fires, before the
			// go-now signal is sent.
			Close();
			if (pName == "GoNow") invitationGoNow.Dispatch();
		}
	}

	public class RateUsView : GamePopupView
	{
		[Inject]
		public RateUsCloseSignal rateUsCloseSignal { get; set; }

		protected override void OnButton(string pName)
		{
			Close();
			rateUsCloseSignal.Dispatch();
		}
	}
}
