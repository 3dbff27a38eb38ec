using System;
using System.Collections;
using modality;
using StandIns;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace TabTale.Zenmenia
{
	/// <summary>
	/// Lives across scenes on the root object. Loads a scene on loadLevelSignal after a short
	/// transition, keeps the last and current scene ids, and holds SceneTranstionFinished back
	/// while a scene has asked for it with GameDelayLoadLevelSignal(true). Also answers the
	/// scene locks, the daily reset and whether rate-us may show.
	/// </summary>
	public class GameMainController : MonoBehaviour
	{
		public const float TransitionTime = 0.3f;
		/// <summary>Scenes to enter before rate-us is offered.</summary>
		public const int RateusSceneLimit = 3;

		[Inject]
		public GameData gameData { get; set; }

		[Inject]
		public GameLoadLevelSignal loadLevelSignal { get; set; }

		[Inject]
		public GameDelayLoadLevelSignal delayLoadLevelSignal { get; set; }

		[Inject]
		public GameRecordStateModel recordStateModel { get; set; }

		[Inject]
		public CocoAssetsManager cocoAssetsManager { get; set; }

		[Inject]
		public RequestUpdatePriceSignal requestUpdatePriceSignal { get; set; }

		[Inject]
		public GameShowRateUsSignal rateUsSignal { get; set; }

		[Inject]
		public ModalityManager modalityManager { get; set; }

		public bool SceneTranstionFinished;
		public bool rateUsShowed;
		private bool mDelayLoad;

		/// <summary>Hooks the signals up and loads the Map as if coming from the cover page.</summary>
		public void StartGame()
		{
			loadLevelSignal.AddListener(ProcessLoadLevel);
			delayLoadLevelSignal.AddListener(pDelay => mDelayLoad = pDelay);
			rateUsSignal.AddListener(() => modalityManager.Add(new AppModalHandle("Commons/RateUsPrefab", IModalMaskType.Masked), true, false));
			Billing.Changed += requestUpdatePriceSignal.Dispatch;
			if (DateTime.Now >= recordStateModel.dailyResetTime)
			{
				recordStateModel.dailyInvitationShowed = false;
			}
			gameData.currentSceneId = GameSceneID.CoverPage;
			loadLevelSignal.Dispatch(GameSceneID.Map);
		}

		private void ProcessLoadLevel(GameSceneID pSceneId)
		{
			SceneTranstionFinished = false;
			gameData.lastSceneId = gameData.currentSceneId;
			gameData.currentSceneId = pSceneId;
			if (pSceneId != GameSceneID.Map)
			{
				gameData.rateusSceneCount++;
			}
			StartCoroutine(LoadLevel(pSceneId));
		}

		private IEnumerator LoadLevel(GameSceneID pSceneId)
		{
			yield return new WaitForSeconds(TransitionTime);
			SceneManager.LoadScene(pSceneId.ToString());
			yield return null;
			while (mDelayLoad)
			{
				yield return null;
			}
			SceneTranstionFinished = true;
		}

		public bool IsSceneLocked(GameSceneID pSceneId)
		{
			return GetSceneIsLocked(pSceneId);
		}

		/// <summary>A scene the config sells is locked until billing says it was bought.</summary>
		public bool GetSceneIsLocked(GameSceneID pSceneId)
		{
			string tProductId = cocoAssetsManager.GetSceneProductId(pSceneId);
			return tProductId != null && !Billing.IsBought(tProductId);
		}

		/// <summary>Time to the next daily reset.</summary>
		public TimeSpan dailyRemaining
		{
			get { return recordStateModel.dailyResetTime - DateTime.Now; }
		}

		public bool canShowRateus
		{
			get { return !rateUsShowed && gameData.rateusSceneCount >= RateusSceneLimit; }
		}

		public bool IsUGUITouched
		{
			get { return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject(); }
		}
	}
}
