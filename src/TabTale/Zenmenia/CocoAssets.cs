using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TabTale.Zenmenia
{
	public class CocoImageHolder
	{
		public string imagePath;
	}

	/// <summary>One item of the config: its cloth prefab, icon, scene and place in its list.</summary>
	public class CocoAssetsHolder
	{
		public string id;
		public int index;
		public string scene;
		public string prefabPath;
		public bool iconChangeColor;
		public List<CocoImageHolder> imageHolderList = new List<CocoImageHolder>();
		public AssetCategoryType category;
	}

	public class CocoDressCategoryConfigHolder
	{
		public AssetCategoryType category;
		public List<CocoAssetsHolder> assetsHolderList = new List<CocoAssetsHolder>();
	}

	/// <summary>A category button of a scene's menu and the item grid it opens.</summary>
	public class CocoUICategoryData
	{
		public string categoryName;
		public string categoryPrefabName;
		public string itemPrefabName;
		public GameSceneID targetSceneId;
		public AssetCategoryType[] assetCategoryTypes = new AssetCategoryType[0];
		public Vector2 itemGrideCellVec;
		public Vector2 itemGrideSpace;
		public float itemGrideX;
		public Vector3 cameraPos;
	}

	/// <summary>An item as worn or offered: its config entry and the renderers that show it.</summary>
	public class CocoAssetData
	{
		public string id;
		public AssetCategoryType category;
		public CocoAssetsHolder holder;
		public SkinnedMeshRenderer[] targetSMRs = new SkinnedMeshRenderer[0];

		public void InitAssetData(CocoAssetsHolder pHolder)
		{
			holder = pHolder;
			id = pHolder.id;
			category = pHolder.category;
		}
	}

	public class CocoLockedScene
	{
		public GameSceneID scene;
		public string productId;
	}

	public class CocoItemConfig
	{
		public List<CocoLockedScene> lockedScenes = new List<CocoLockedScene>();
		public List<CocoUICategoryData> categories = new List<CocoUICategoryData>();
		public List<CocoDressCategoryConfigHolder> assets = new List<CocoDressCategoryConfigHolder>();
	}

	/// <summary>Reads the item config (Resources/ItemConfig.json) once, on first use.</summary>
	public class CocoAssetsManager
	{
		private CocoItemConfig mConfig;

		public CocoItemConfig Config
		{
			get
			{
				if (mConfig == null)
				{
					mConfig = JsonUtility.FromJson<CocoItemConfig>(Resources.Load<TextAsset>("ItemConfig").text);
					foreach (CocoDressCategoryConfigHolder tHolder in mConfig.assets)
					{
						tHolder.assetsHolderList.ForEach(item => item.category = tHolder.category);
					}
				}
				return mConfig;
			}
		}

		public bool GlobalConfigInit { get { return Config != null; } }

		public CocoDressCategoryConfigHolder GetTargetCategoryHolder(AssetCategoryType pType)
		{
			return Config.assets.FirstOrDefault(item => item.category == pType);
		}

		public CocoAssetsHolder GetAssetsHolder(string pId)
		{
			return Config.assets.SelectMany(item => item.assetsHolderList).FirstOrDefault(item => item.id == pId);
		}

		/// <summary>The product that unlocks a scene, or null for a free scene.</summary>
		public string GetSceneProductId(GameSceneID pSceneId)
		{
			CocoLockedScene tLocked = Config.lockedScenes.FirstOrDefault(item => item.scene == pSceneId);
			return tLocked == null ? null : tLocked.productId;
		}
	}
}
