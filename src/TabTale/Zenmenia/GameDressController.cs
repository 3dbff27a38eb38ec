using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace TabTale.Zenmenia
{
	/// <summary>
	/// Builds the main character for the current role and keeps it across scenes; wears and saves
	/// the clothes of each role.
	/// </summary>
	public class GameDressController
	{
		[Inject]
		public GameData gameData { get; set; }

		[Inject]
		public GameRecordStateModel recordStateModel { get; set; }

		[Inject]
		public CocoAssetsManager cocoAssetsManager { get; set; }

		public GameCharacterController mCurCharacterController;
		public Transform mCharacterTrans;
		public Transform mCharacterRootTrans;
		private GameCharacterTypes mBuiltRole;

		/// <summary>Builds the character again only when the role changed, and shows or hides it.</summary>
		public GameCharacterController CreateMainCharacter(bool pShow)
		{
			if (mCurCharacterController == null || mBuiltRole != gameData.curRole)
			{
				if (mCharacterRootTrans != null)
				{
					Object.Destroy(mCharacterRootTrans.gameObject);
				}
				GameObject tRoot = new GameObject("CharacterRoot");
				Object.DontDestroyOnLoad(tRoot);
				GameObject tCharacter = Object.Instantiate(Resources.Load<GameObject>("Characters/Baby"));
				tCharacter.name = gameData.curRole.ToString();
				tCharacter.transform.SetParent(tRoot.transform, false);

				mBuiltRole = gameData.curRole;
				mCharacterRootTrans = tRoot.transform;
				mCharacterTrans = tCharacter.transform;
				mCurCharacterController = tCharacter.GetComponent<GameCharacterController>();
				mCurCharacterController.Init(gameData, cocoAssetsManager);
				foreach (string tId in recordStateModel.GetRoleClothes(mBuiltRole))
				{
					mCurCharacterController.RequestNewClothByClothAssetData(tId, false);
				}
			}
			ShowOrHideCharacters(pShow);
			return mCurCharacterController;
		}

		public void ShowOrHideCharacters(bool pShow)
		{
			if (mCharacterRootTrans != null)
			{
				mCharacterRootTrans.gameObject.SetActive(pShow);
			}
		}

		public void SaveMainCharacterClothRecord()
		{
			if (mCurCharacterController == null) return;
			recordStateModel.SetRoleClothes(mBuiltRole, mCurCharacterController.WornAssetIds);
		}
	}

	/// <summary>
	/// The character's body parts and worn clothes. Clothes come from the config; each is a copy
	/// of its prefab on the character, named after the prefab, with its skinned renderer.
	/// </summary>
	public class GameCharacterController : MonoBehaviour
	{
		public SkinnedMeshRenderer headRenderer;
		public SkinnedMeshRenderer bodyRenderer;
		public SkinnedMeshRenderer hairRenderer;

		private GameData gameData;
		private CocoAssetsManager cocoAssetsManager;
		private Dictionary<AssetCategoryType, CocoAssetData> mWorn = new Dictionary<AssetCategoryType, CocoAssetData>();
		private Dictionary<AssetCategoryType, GameObject> mClothObjs = new Dictionary<AssetCategoryType, GameObject>();
		private CocoAssetData mHairData;

		public Transform mCharacterTrans { get { return transform; } }

		/// <summary>Clothes load at once here, so this is false only in the middle of a request.</summary>
		public bool IsAllClothReady { get; private set; }

		public void Init(GameData pGameData, CocoAssetsManager pAssetsManager)
		{
			gameData = pGameData;
			cocoAssetsManager = pAssetsManager;
			mHairData = new CocoAssetData { category = AssetCategoryType.Basic_Hair, targetSMRs = new[] { hairRenderer } };
			IsAllClothReady = true;
		}

		public List<string> WornAssetIds { get { return mWorn.Values.Select(item => item.id).ToList(); } }

		public CocoAssetData GetDressupStatusRef(AssetCategoryType pType)
		{
			if (pType == AssetCategoryType.Basic_Hair) return mHairData;
			CocoAssetData tData;
			return mWorn.TryGetValue(pType, out tData) ? tData : null;
		}

		public void RemoveDressupStatusRef(AssetCategoryType pType)
		{
			GameObject tObj;
			if (mClothObjs.TryGetValue(pType, out tObj))
			{
				// At once, so a new cloth of the same name is the only one GameObject.Find sees.
				DestroyImmediate(tObj);
			}
			mClothObjs.Remove(pType);
			mWorn.Remove(pType);
		}

		/// <summary>Wears the config item of that id in place of its category's; pNotify dispatches changedClothSignal.</summary>
		public void RequestNewClothByClothAssetData(string pAssetId, bool pNotify)
		{
			CocoAssetsHolder tHolder = cocoAssetsManager.GetAssetsHolder(pAssetId);
			if (tHolder == null)
			{
				Debug.LogWarning("No item " + pAssetId);
				return;
			}
			IsAllClothReady = false;
			RemoveDressupStatusRef(tHolder.category);

			GameObject tObj = Instantiate(Resources.Load<GameObject>(tHolder.prefabPath));
			tObj.name = Path.GetFileName(tHolder.prefabPath);
			tObj.transform.SetParent(transform, false);
			SkinnedMeshRenderer tSMR = tObj.GetComponentInChildren<SkinnedMeshRenderer>();
			if (tSMR == null)
			{
				tSMR = tObj.AddComponent<SkinnedMeshRenderer>();
				tSMR.sharedMesh = new Mesh { name = tObj.name };
			}

			CocoAssetData tData = new CocoAssetData();
			tData.InitAssetData(tHolder);
			tData.targetSMRs = new[] { tSMR };
			mWorn[tHolder.category] = tData;
			mClothObjs[tHolder.category] = tObj;
			IsAllClothReady = true;
			if (pNotify)
			{
				gameData.changedClothSignal.Dispatch();
			}
		}

		public void RemoveAllCloth()
		{
			foreach (AssetCategoryType tType in mWorn.Keys.ToList())
			{
				RemoveDressupStatusRef(tType);
			}
			gameData.changedClothSignal.Dispatch();
		}

		/// <summary>Turns the character about Y so its front faces the camera.</summary>
		public void MakeCharacterFaceToCamera(Transform pCamera)
		{
			Vector3 tDir = pCamera.position - transform.position;
			transform.rotation = Quaternion.Euler(0f, Mathf.Atan2(tDir.x, tDir.z) * Mathf.Rad2Deg, 0f);
		}

		/// <summary>The skinned renderers by part: head, body, hair and each worn category.</summary>
		public Dictionary<string, SkinnedMeshRenderer[]> GetDressupSkinedMeshRendersDic
		{
			get
			{
				Dictionary<string, SkinnedMeshRenderer[]> tDic = new Dictionary<string, SkinnedMeshRenderer[]>();
				tDic["head"] = new[] { headRenderer };
				tDic["body"] = new[] { bodyRenderer };
				tDic[AssetCategoryType.Basic_Hair.ToString()] = mHairData.targetSMRs;
				foreach (KeyValuePair<AssetCategoryType, CocoAssetData> tPair in mWorn)
				{
					tDic[tPair.Key.ToString()] = tPair.Value.targetSMRs;
				}
				return tDic;
			}
		}
	}
}
