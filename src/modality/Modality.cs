using System;
using System.IO;
using TabTale.Zenmenia;
using UnityEngine;

namespace modality
{
	public enum IModalMaskType
	{
		NonMasked,
		Masked
	}

	public interface IModalHandle
	{
		event Action<IModalHandle> CloseCompleteEvent;
		string PrefabPath { get; }
		GameObject Instance { get; set; }
		void Close();
	}

	public class AppModalHandle : IModalHandle
	{
		public event Action<IModalHandle> CloseCompleteEvent;
		public string PrefabPath { get; private set; }
		public IModalMaskType MaskType { get; private set; }
		public GameObject Instance { get; set; }

		public AppModalHandle(string pPrefabPath, IModalMaskType pMaskType)
		{
			PrefabPath = pPrefabPath;
			MaskType = pMaskType;
		}

		public void Close()
		{
			if (Instance == null) return;
			UnityEngine.Object.Destroy(Instance);
			Instance = null;
			if (CloseCompleteEvent != null) CloseCompleteEvent(this);
		}
	}

	/// <summary>
	/// Opens a popup from its prefab path on top of the scene; the popup closes itself through its
	/// handle. This version shows every popup at once, so the two flags change nothing.
	/// </summary>
	public class ModalityManager
	{
		public IModalHandle Add(IModalHandle pHandle, bool pShowNow, bool pCloseOthers)
		{
			GameObject tObj = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(pHandle.PrefabPath));
			tObj.name = Path.GetFileName(pHandle.PrefabPath);
			pHandle.Instance = tObj;
			foreach (GamePopupView tView in tObj.GetComponentsInChildren<GamePopupView>())
			{
				tView.modalHandle = pHandle;
			}
			return pHandle;
		}
	}
}
