using System.Collections.Generic;
using strange.extensions.signal.impl;
using UnityEngine;

namespace TabTale.Zenmenia
{
	/// <summary>
	/// What the scenes share during one run: where the player is and came from, the role, the
	/// dress-up state and the signals the scenes talk through.
	/// </summary>
	public class GameData
	{
		[Inject]
		public CocoAssetsManager cocoAssetsManager { get; set; }

		public GameSceneID currentSceneId = GameSceneID.None;
		public GameSceneID lastSceneId = GameSceneID.None;
		public GameCharacterTypes curRole = GameCharacterTypes.Ada;
		public EnteySceneClickType ClickEnteySceneType = EnteySceneClickType.From_Other;
		public bool CanSavePainting;
		public CocoUICategoryData lastSceneUICategoryData;
		public bool processNewCategoryItem;
		public bool feedMoodFullToRace;

		/// <summary>Scenes entered since rate-us was last offered; the rate-us limit data.</summary>
		public int rateusSceneCount;

		public Signal curRoleChangedSignal = new Signal();
		public Signal<TeachStep> processTeachStepSignal = new Signal<TeachStep>();
		public Signal changedClothSignal = new Signal();
		public Signal<string> playAnimSignal = new Signal<string>();
		public Signal<int, Vector2> dragUISignal = new Signal<int, Vector2>();
		public Signal<Vector2> pinchUISignal = new Signal<Vector2>();

		public List<CocoUICategoryData> SceneUIBigCategoryGroup
		{
			get { return cocoAssetsManager.Config.categories; }
		}

		public string GetImageNameByRoleType(GameCharacterTypes pRole)
		{
			return "Avatar_" + pRole + ".png";
		}

		public void ClearRateusLimitData()
		{
			rateusSceneCount = 0;
		}
	}
}
