/*
 * Runs the map hub scene. The building layer zooms out of the scene the player came from, the
 * dressed main character is photographed into a round avatar, and map button clicks become zoom-in
 * transitions toward other scenes. OnRegister wires the signals and starts InitMapScene and
 * InitCharacter side by side, and both wait for mainController.SceneTranstionFinished. playStatus
 * is the shared gate: button clicks and the once-a-second invitation check in Update act only in
 * Play. SetTranstionPosAndScale fills targetUIPos and targetUIScale from targetSceneId, and the
 * tween that follows reads them.
 */
using System.Collections;
using modality;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace TabTale.Zenmenia
{
    public class GameMapSceneManager : GameSceneManagerBase
    {
        /// <summary>
        /// Name of the role-picker prefab passed to AppModalHandle. selectRolePopup holds its
        /// handle while it is open, and ProcessPopupFinishedEvent clears it.
        /// </summary>
        private string selectRolePrefab = "SelectRolePopView";
        private IModalHandle selectRolePopup;

        private Animator characterAnimator;
        /// <summary>
        /// Assigned to the created character's Animator in InitCharacter. Update's random idle
        /// variation runs only while the Animator has a controller.
        /// </summary>
        public RuntimeAnimatorController targetAnimatorController;

        /// <summary>
        /// None is set while the store is open, Play accepts clicks and invitation checks, and
        /// Finish is set once a scene switch has begun.
        /// </summary>
        private enum PlayStatus
        {
            None,
            Play,
            ShowPopup,
            Finish
        }

        private PlayStatus playStatus;

        public GameObject mapBuildingParent;
        public Image avatarImage;
        //头像
        public Vector2 avatarImageSize = new Vector2(95,95);
        //需要裁剪的头像半径
        public float cutAvatarDiameter = 50f;
        /// <summary>
        /// Local offset of the avatar camera from the character transform. Combined with the -180
        /// degree Y rotation set in TakeCharacterAvatarImage, the camera looks back at the
        /// character's front.
        /// </summary>
        public Vector3 avatarCamPos = new Vector3(0, 0.28f, 0.67f);
        public Camera avatarCamera;
        private GameCharacterController characterController;

        private GameSceneID curSceneID = GameSceneID.Map;

        public GameObject mDressupHandTip;

        /// <summary>
        /// Next Time.time at which Update checks for the daily invitation, which holds the check to
        /// once per second.
        /// </summary>
        private float idleTime;
        private bool isRateusShowing=false;
        /// <summary>
        /// Next Time.time at which Update may try a random idle animation.
        /// </summary>
        private float animDuration;
        
        /// <summary>
        /// targetUIPos and targetUIScale are the map layer's zoom target. The defaults, zero and
        /// one, mean no offset and unit scale, and they stay in place for scenes
        /// SetTranstionPosAndScale does not list.
        /// </summary>
        private Vector3 targetUIPos = Vector3.zero;
        private Vector3 targetUIScale = Vector3.one;

		/// <summary>
		/// Holds the scene just returned from during InitMapScene, and later the destination picked
		/// by a click handler.
		/// </summary>
		private GameSceneID targetSceneId = GameSceneID.CoverPage;

        /// <summary>
        /// Copied to gameData.ClickEnteySceneType by SwitchToNewScene just before the load is
        /// dispatched.
        /// </summary>
        private EnteySceneClickType entrySceneType = EnteySceneClickType.From_Other;
        
        [Inject] 
        public GameShowRateUsSignal rateUsSignal { get; set; }

        [Inject]
        public GameRecordStateModel recordStateModel { get; set; }

        [Inject]
        public RateUsCloseSignal rateUsCloseSignal { get; set; }
        
        [Inject]
        public GameShowNormalStoreSignal showNormalStoreSignal { get; set; }
        
        [Inject]
        public StorePopupCloseSignal closeStoreSignal { get; set; }

        [Inject]
        public GameCommonNameButtonSignal nameButtonSignal { get; set; }

        [Inject]
        public GameForParentSignal forParentSignal { get; set; }
        [Inject]
        public InvitationGoNowSigin invitationGoNow { get; set;}

        protected override void OnRegister()
        {
            base.OnRegister();

            gameData.currentSceneId = GameSceneID.Map;
            gameData.curRoleChangedSignal.AddListener(ProcessCurRoleChangedEvent);
			showNormalStoreSignal.AddListener (ShowNormalStoreEvent);
            nameButtonSignal.AddListener(ProcessNameButtonClicks);
			invitationGoNow.AddListener (ProcessInvitationGoNow);

            gameData.processTeachStepSignal.AddListener(ProcessTeachStepEvent);
            gameData.dragUISignal.AddListener(ProcessDragUIEvent);
            gameData.pinchUISignal.AddListener(ProcessPinchUIEvent);

            mDressupHandTip.SetActive(false);
            // The two coroutines run in parallel. Only InitMapScene sets playStatus, so the avatar
            // capture does not hold back input.
            StartCoroutine(InitMapScene());
            StartCoroutine(InitCharacter());
        }

        protected override void OnUnRegister()
        {
            gameData.curRoleChangedSignal.RemoveListener(ProcessCurRoleChangedEvent);
            nameButtonSignal.RemoveListener(ProcessNameButtonClicks);
			showNormalStoreSignal.RemoveListener(ShowNormalStoreEvent);
			invitationGoNow.RemoveListener(ProcessInvitationGoNow);

            gameData.processTeachStepSignal.RemoveListener(ProcessTeachStepEvent);
            gameData.dragUISignal.RemoveListener(ProcessDragUIEvent);
            gameData.pinchUISignal.RemoveListener(ProcessPinchUIEvent);
            // Character visibility is switched back on when the map view unregisters.
            dressController.ShowOrHideCharacters(true);
            base.OnUnRegister();
        }
        
        protected override void PlayEnd(GameSceneID pSceneId)
        {
            base.PlayEnd(pSceneId);

            targetAnimatorController = null;
            mDressupHandTip = null;
        }

        private IEnumerator InitCharacter()
        {
            // The resets below place the character at the world origin with no rotation or
            // scaling, so the avatar camera, parented to it later, always frames it the same way.
            characterController = dressController.CreateMainCharacter(true);
            
            characterController.mCharacterTrans.parent.localScale = Vector3.one;
            characterController.mCharacterTrans.parent.localEulerAngles = Vector3.zero;
            characterController.mCharacterTrans.parent.localPosition = Vector3.zero;
            characterController.mCharacterTrans.localScale = Vector3.one;
            characterController.mCharacterTrans.localEulerAngles = Vector3.zero;
            characterController.mCharacterTrans.position = Vector3.zero;
            characterAnimator = characterController.GetComponent<Animator>();
            //清空动画
            characterAnimator.runtimeAnimatorController = null;
            //赋值动画
            characterAnimator.runtimeAnimatorController  = targetAnimatorController;
            // Waiting one frame gives the new controller a frame before TakeCharacterAvatarImage
            // plays Idle.
            yield return new WaitForEndOfFrame();
            // Yielding the nested coroutine makes the capture and save finish first, so the load
            // below reads the file just written for this role.
            yield return StartCoroutine(TakeCharacterAvatarImage());
            string pImageName = pluginManager.GetTexturePersistentDataPath(gameData.GetImageNameByRoleType(gameData.curRole));
            StartCoroutine(pluginManager.ProcessDownloadImage(pImageName, ProcessAvatarImageDownload));

            // Nothing follows the loop; it only keeps this coroutine alive until the transition
            // completes.
            while (!mainController.SceneTranstionFinished)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// 处理头像图片下载回调
        /// </summary>
        /// <param name="pTex"></param>
        private void ProcessAvatarImageDownload(Texture2D pTex)
        {
            // The download callback can arrive after the view's Image is gone, in which case there
            // is nothing to update.
            if (avatarImage == null)
            {
                return;
            }
            // No stored avatar for the role: a bundled icon chosen by role is loaded from
            // Resources instead.
            if (pTex == null)
            {
                string pDefaultHeadIconName = string.Empty;
                switch (gameData.curRole)
                {
                    case GameCharacterTypes.Ada:
                        pDefaultHeadIconName = "ico_1";
                        break;
                    case GameCharacterTypes.Bella:
                        pDefaultHeadIconName = "ico_2";
                        break;
                    case GameCharacterTypes.Kelly:
                        pDefaultHeadIconName = "ico_3";
                        break;
                    case GameCharacterTypes.Regina:
                        pDefaultHeadIconName = "ico_4";
                        break;
                }
                Texture2D pDefaultTex = Resources.Load<Texture2D>(pDefaultHeadIconName);
                // Vector3.one*0.5f converts to a Vector2 pivot of (0.5, 0.5), the sprite's centre,
                // and SetNativeSize then sizes the Image to the texture.
                avatarImage.sprite = Sprite.Create(pDefaultTex
                    , new Rect(0, 0, pDefaultTex.width, pDefaultTex.height)
                    , Vector3.one*0.5f);
                avatarImage.SetNativeSize();
                    return;
            }
            avatarImage.sprite = Sprite.Create(pTex
                , new Rect(0, 0, pTex.width, pTex.height)
                , Vector3.one*0.5f);
            avatarImage.SetNativeSize();
        }

        private IEnumerator InitMapScene()
        {
            targetSceneId = gameData.lastSceneId;

            // Starts the map already zoomed into the scene the player left. Returning from Bath,
            // for example, places the layer at (685, -426) with scale 2.5; from CoverPage the
            // zero/one defaults apply and nothing is zoomed.
            SetTranstionPosAndScale();

            mapBuildingParent.transform.localScale = targetUIScale;
            mapBuildingParent.transform.localPosition = targetUIPos;

            while (!mainController.SceneTranstionFinished)
            {
                yield return new WaitForEndOfFrame();
            }

            // Reverses the zoom-in made by SwitchToNewScene, easing back to the origin at unit
            // scale over 0.8 s. The wait below matches the tween length.
            LeanTween.moveLocal(mapBuildingParent, Vector3.zero, 0.8f).setEase(LeanTweenType.easeOutQuad);
            LeanTween.scale(mapBuildingParent, Vector3.one, 0.8f).setEase(LeanTweenType.easeOutQuad);
            yield return new WaitForSeconds(0.8f);

            if (recordStateModel.FirstFlow)
            {
                // Play is set before the branches, so in the first flow clicks become live right
                // after the zoom-out.
                playStatus = PlayStatus.Play;

                    //第一流程不显示评分面板
                    switch (gameData.lastSceneId)
                    {
                        case GameSceneID.CoverPage:
                            break;
                        case GameSceneID.Park:
                            // Park advances the first flow across two visits. The first return
                            // ends part 1; a later return with part 2 pending opens the role
                            // picker and ends the whole first flow.
                            if (recordStateModel.FirstFlowPart1)
                            {
                                mDressupHandTip.SetActive(false);
                                recordStateModel.FirstFlowPart1 = false;
                            }
                            else if (recordStateModel.FirstFlowPart2)
                            {
                                showSelectRolePop();
                                recordStateModel.FirstFlowPart2 = false;
                                recordStateModel.FirstFlow = false;
                            }

                            break;
                        default:
                            // Any other scene, once unlocked, also ends part 1 when the player
                            // returns from it.
                            if (recordStateModel.FirstFlowPart1 && !mainController.GetSceneIsLocked(gameData.lastSceneId))
                            {
                                mDressupHandTip.SetActive(false);
                                recordStateModel.FirstFlowPart1 = false;
                            }
                            break;
                    }

                    // The hand tip stays visible on every map visit until part 1 has been cleared.
                    if(recordStateModel.FirstFlowPart1)
                    {
                        mDressupHandTip.SetActive(true);
                    }

            }
            else
            {
                #region 评分面板
                // Outside the first flow, a rate-us panel may appear before the map accepts input.
                if (mainController.canShowRateus)
                {
                    isRateusShowing = true;
                    // The close listener is attached before the dispatch so an immediate close
                    // still clears isRateusShowing.
                    rateUsCloseSignal.AddListener(ProcessRateusCloseEvent);
                    gameData.ClearRateusLimitData();
                    rateUsSignal.Dispatch(); 
                    mainController.rateUsShowed = true;

                    // Polls once per frame until ProcessRateusCloseEvent clears the flag.
                    while (isRateusShowing)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                }
                #endregion

                if(gameData.lastSceneId == GameSceneID.Race)
                {
                    //显示race的battle回来的弹窗
                    switch (Random.Range(0, 3))
                    {
                        // The int overload of Random.Range excludes the upper bound, so the three
                        // cases 0, 1 and 2 are equally likely.
                        case 0:
                            AppModalHandle pModalHandle1 = new AppModalHandle("Map/Race_ToBedroom_Popup", IModalMaskType.NonMasked);
                            modalityManager.Add(pModalHandle1, true, false);
                            break;
                        case 1:
                            AppModalHandle pModalHandle2 = new AppModalHandle("Map/Race_ToDoctor_Popup", IModalMaskType.NonMasked);
                            modalityManager.Add(pModalHandle2, true, false);
                            break;
                        case 2:
                            AppModalHandle pModalHandle3 = new AppModalHandle("Map/Race_ToShower_Popup", IModalMaskType.NonMasked);
                            modalityManager.Add(pModalHandle3, true, false);
                            break;
                    }
                }

                // Play is reached only after any rate-us panel has closed, so earlier button
                // clicks are dropped.
                playStatus = PlayStatus.Play;
            }
        }

        private void Update ()
        {
            switch (this.playStatus)
            {
                case PlayStatus.Play:
                    if (this.idleTime < Time.time)
                    {
                        this.idleTime = Time.time + 1.0f;

                        // The invitation is offered at most once: not during part 1 of the first
                        // flow, only while invitations are counted, and only while Park is locked.
                        // Its popup is opened by ProcessTeachStepEvent.
                        if (!recordStateModel.FirstFlowPart1 && !recordStateModel.dailyInvitationShowed
                        && recordStateModel.dailyInvitationCount > 0
                        && mainController.IsSceneLocked(GameSceneID.Park))
                        {
                            recordStateModel.dailyInvitationShowed = true;
                            gameData.processTeachStepSignal.Dispatch(TeachStep.MapPartyInvitation);
                        }
                    }
                    break;
            }
            if(characterAnimator!=null && characterAnimator.runtimeAnimatorController!=null)
            {
                if(animDuration<Time.time)
                {
                    // A new attempt comes every 2 to 3 seconds, picked at random.
                    animDuration = Time.time + UnityEngine.Random.Range(2f,3f);
                    // Only from the Idle state, with a 30% chance, Blend is set to a random
                    // integer 0 to 5 and the blend tree restarts from time 0.
                    if(characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle") && UnityEngine.Random.value<0.3f)
                    {
                        //动画要设置blenspace！！！！！！！！
                        characterAnimator.SetFloat("Blend",UnityEngine.Random.Range(0,6));
                        //播放动画步骤
                        //1.先设置动画，特别要设置好idle和随机休息动画之间的过渡
                        //2.进入场景时在，设置好相应的混合系数 设置为 f
                        //3.然后再这里会出随机休息动画， 调试时在Blend Tree 里面把对应的动画关系改一下就行
                        characterAnimator.Play("Blend Tree",0,0);
                    }
                }
            }
        }

        private void ProcessCurRoleChangedEvent()
        {
            // A role change reloads the stored avatar of the new role; no new capture is taken.
            string pImageName = pluginManager.GetTexturePersistentDataPath(gameData.GetImageNameByRoleType(gameData.curRole));
            StartCoroutine(pluginManager.ProcessDownloadImage(pImageName, ProcessAvatarImageDownload));
        }

		private void ProcessInvitationGoNow()
		{
			// SwitchToNewScene later writes entrySceneType to this same property just before
			// loading.
			gameData.ClickEnteySceneType = EnteySceneClickType.From_Other;
			targetSceneId = GameSceneID.Park;
			SetTranstionPosAndScale ();
			StartCoroutine(SwitchToNewScene());
		}

        private void ProcessNameButtonClicks(string pName)
        {
            // Clicks are ignored while the intro, a store visit or a scene switch is in progress.
            if (playStatus != PlayStatus.Play) return;
            switch (pName)
            {
                case "ForParentButton":
                    forParentSignal.Dispatch();
                    break;
                // Home loads the cover page directly, without the zoom transition.
                case "HomeButton":
                    gameData.ClickEnteySceneType = EnteySceneClickType.From_Other;
                    loadLevelSignal.Dispatch(GameSceneID.CoverPage);
                    break;
                // Each map destination follows one order: set the entry type and target, then
                // compute the zoom values, then start the switch. SetTranstionPosAndScale must
                // come first because the coroutine tweens toward the values it writes.
                case "Map_DU":
                    entrySceneType = EnteySceneClickType.From_Map_Click;
                    targetSceneId = GameSceneID.Dress;
					SetTranstionPosAndScale ();
                    StartCoroutine(SwitchToNewScene());
                    break;
                case "Map_Photo":
                    entrySceneType = EnteySceneClickType.From_Map_Click;
                    targetSceneId = GameSceneID.PhotoStudio;
					SetTranstionPosAndScale ();
                    StartCoroutine(SwitchToNewScene());
                    break;
                case "Map_Kitchen":
					entrySceneType = EnteySceneClickType.From_Map_Click;
                    targetSceneId = GameSceneID.Feed;
					SetTranstionPosAndScale ();
                    StartCoroutine(SwitchToNewScene());
                    break;
                // The race_to_ entries lead to the same scenes as the map buttons but record
                // From_Other as the entry type.
                case "race_to_feed":
                    entrySceneType = EnteySceneClickType.From_Other;

                    targetSceneId = GameSceneID.Feed;
					SetTranstionPosAndScale ();
                    StartCoroutine(SwitchToNewScene());

                    break;
                case "Map_Park":
                    entrySceneType = EnteySceneClickType.From_Map_Click;
					targetSceneId = GameSceneID.Park;
					SetTranstionPosAndScale ();
                    StartCoroutine(SwitchToNewScene());
                    break;
                case "Map_Race":

                    //显示
                    if (gameData.feedMoodFullToRace)
                    {
                        // Entering Race needs feedMoodFullToRace. Otherwise a popup pointing
                        // toward Feed is shown and the map stays put.
                        entrySceneType = EnteySceneClickType.From_Map_Click;
                        targetSceneId = GameSceneID.Race;
                        SetTranstionPosAndScale();
                        StartCoroutine(SwitchToNewScene());
                    }
                    else
                    {
                        AppModalHandle pToFeedModalHandle = new AppModalHandle("Map/Race_ToFeed_Popup", IModalMaskType.NonMasked);
                        modalityManager.Add(pToFeedModalHandle, true, false);
                        break;
                    }
                    
                break;
                case "Map_Bath":
                    entrySceneType = EnteySceneClickType.From_Map_Click;
                    targetSceneId = GameSceneID.Bath;
					SetTranstionPosAndScale ();
                    StartCoroutine(SwitchToNewScene());
                    break;
                case "race_to_bathroom":
                    entrySceneType = EnteySceneClickType.From_Other;

                    targetSceneId = GameSceneID.Bath;
					SetTranstionPosAndScale ();
                    StartCoroutine(SwitchToNewScene());

                    break;
                case "Map_Bedroom":
                    entrySceneType = EnteySceneClickType.From_Map_Click;
                    targetSceneId = GameSceneID.Bedroom;
					SetTranstionPosAndScale ();
                    StartCoroutine(SwitchToNewScene());
                    break;
                case "race_to_bedroom":
                    entrySceneType = EnteySceneClickType.From_Other;

                    targetSceneId = GameSceneID.Bedroom;
					SetTranstionPosAndScale ();
                    StartCoroutine(SwitchToNewScene());

                    break;
                case "Map_Doctor":
                    entrySceneType = EnteySceneClickType.From_Map_Click;
                    targetSceneId = GameSceneID.Clinic;
					SetTranstionPosAndScale ();
                    StartCoroutine(SwitchToNewScene());
                    break;
                case "race_to_Doctor":
                    entrySceneType = EnteySceneClickType.From_Other;

                    targetSceneId = GameSceneID.Clinic;
					SetTranstionPosAndScale ();
                    StartCoroutine(SwitchToNewScene());

                    break;
                case "Map_SelectRole":
                    showSelectRolePop();
                    break;
                case "Map_Store":
                    AppModalHandle pModalHandle = new AppModalHandle("Store/NormalStorePrefab", IModalMaskType.NonMasked);
                    modalityManager.Add(pModalHandle, true, false);
                    break;
            }
        }

        private void showSelectRolePop(){
            // The handle is kept so the close handler can unsubscribe from the same object.
            selectRolePopup = modalityManager.Add(new AppModalHandle(selectRolePrefab, IModalMaskType.NonMasked), true, false);
            selectRolePopup.CloseCompleteEvent += ProcessPopupFinishedEvent;
        }

        private void ProcessPopupFinishedEvent(IModalHandle pModalHandle){
            // Unsubscribing and clearing the field lets a later showSelectRolePop start fresh.
            if (selectRolePopup != null)
            {
                selectRolePopup.CloseCompleteEvent -= ProcessPopupFinishedEvent;
                selectRolePopup = null;
            }
        }

        private void ProcessRateusCloseEvent()
        {
            // Clearing the flag ends the polling loop in InitMapScene; the listener is removed so
            // a later close does nothing here.
            isRateusShowing = false;
            rateUsCloseSignal.RemoveListener(ProcessRateusCloseEvent);
        }

        private void ShowNormalStoreEvent()
        {
            // While the store is open, playStatus None stops both the button handling and the
            // invitation check.
            playStatus = PlayStatus.None;
            closeStoreSignal.AddListener(CloseStoreEvent);
        }

        private void CloseStoreEvent()
        {
            playStatus = PlayStatus.Play;
            // Resuming pushes the next invitation check one second past the store's close.
            idleTime = Time.time+1;
            closeStoreSignal.RemoveListener(CloseStoreEvent);
        }

        #region map ui pos and scale

        private void SetTranstionPosAndScale()
        {
            // Scenes with no case, such as CoverPage, leave targetUIPos and targetUIScale at
            // whatever they last held.
            switch(targetSceneId)
            {
                case GameSceneID.Dress:
                    targetUIPos = new Vector3(841f, 181f, 0f);
                    targetUIScale = Vector3.one*2.3f;
                    break;
                case GameSceneID.Feed:
                    targetUIPos = new Vector3(-467f, 559f, 0f);
                    targetUIScale = Vector3.one*2.5f;
                    break;
                // Park zooms into the centre at twice the size rather than toward an offset.
                case GameSceneID.Park:
                    targetUIPos = Vector3.zero;
                    targetUIScale = Vector3.one*2f;
                    break;
                case GameSceneID.Race:
                    targetUIPos = new Vector3(-941f, 264f, 0f);
                    targetUIScale = Vector3.one*2.5f;
                    break;
                case GameSceneID.Bath:
                    targetUIPos = new Vector3(685f, -426f, 0f);
                    targetUIScale = Vector3.one*2.5f;
                    break;
                case GameSceneID.Bedroom:
                    targetUIPos = new Vector3(-58f, -539f, 0f);
                    targetUIScale = Vector3.one*2.5f;
                    break;
                case GameSceneID.Clinic:
                    targetUIPos = new Vector3(-847f, -326f, 0f);
                    targetUIScale = Vector3.one*2.5f;
                    break;
                case GameSceneID.PhotoStudio:
                    targetUIPos = new Vector3(454f, 554f, 0f);
                    targetUIScale = Vector3.one*2.5f;
                    break;
                // None resets the layer to the origin at unit scale.
                case GameSceneID.None:
                    targetUIPos = Vector3.zero;
                    targetUIScale = Vector3.one;
                    break;
            }
        }

        private IEnumerator SwitchToNewScene()
        {
            // Finish stops any further clicks and invitation checks from starting a second switch.
            playStatus = PlayStatus.Finish;

            //这个只是map界面而已。切记
            if(EventSystem.current!=null)
                EventSystem.current.enabled = false;

            // Input is off while the layer tweens toward the target for 0.8 s. The 1 s wait leaves
            // the tween time to finish before the load.
            LeanTween.scale(mapBuildingParent, targetUIScale, 0.8f).setEase(LeanTweenType.easeOutQuad);
            LeanTween.moveLocal(mapBuildingParent, targetUIPos, 0.8f).setEase(LeanTweenType.easeOutQuad);

            yield return new WaitForSeconds(1f);

            //这个只是map界面而已。切记
            if(EventSystem.current!=null)
                EventSystem.current.enabled = true;
            // The entry type is written right before the load so the next scene reads the value
            // belonging to this click.
            gameData.ClickEnteySceneType = entrySceneType;
            loadLevelSignal.Dispatch(targetSceneId);
        }

        #endregion

        private Vector2 lastDragPos;

        /// <summary>
        /// Moves the map with a drag (phase 0 only takes the start point) and zooms it by a tenth
        /// a unit of scroll.
        /// </summary>
        private void ProcessDragUIEvent(int pPhase, Vector2 pPos)
        {
            // Phase 0 only records the start point. Later phases move the layer by the change
            // since the last event, so a drag from (100, 100) to (130, 90) shifts it by (30, -10).
            if (pPhase != 0)
            {
                mapBuildingParent.transform.localPosition += (Vector3)(pPos - lastDragPos);
            }
            // Storing every position, the end phase included, keeps each step relative to the
            // previous event.
            lastDragPos = pPos;
        }

        private void ProcessPinchUIEvent(Vector2 pDelta)
        {
            // Each axis changes by the same amount; three scroll units of +1 take scale 1 to 1.3.
            mapBuildingParent.transform.localScale += Vector3.one * pDelta.y * 0.1f;
        }

        private void ProcessTeachStepEvent(TeachStep pStep)
        {
            switch (pStep)
            {
                case TeachStep.MapPartyInvitation:
                    //show
                        AppModalHandle pModalHandle = new AppModalHandle("Commons/InvitationPrefab", IModalMaskType.Masked);
                        // Only MapPartyInvitation opens a popup, the masked invitation prefab;
                        // other steps are ignored.
                        modalityManager.Add(pModalHandle, true, false);
                    break;
            }
        }

        private IEnumerator TakeCharacterAvatarImage()
        {

            //调回动作，站立动作
            characterController.mCharacterTrans.localEulerAngles = Vector3.zero;
            // The pose is reset to Idle from its first frame and given one frame to apply before
            // the capture.
            characterAnimator.Play("Idle",0,0);
            yield return new WaitForEndOfFrame();
            

            //暂时这样截屏
            avatarCamera.gameObject.SetActive(true);
            //调整摄像头

            avatarCamera.transform.SetParent(characterController.mCharacterTrans);

            // Parented to the character, the camera sits at avatarCamPos and is turned 180 degrees
            // around Y to face back toward the character.
            avatarCamera.transform.localPosition = avatarCamPos;
            avatarCamera.transform.localEulerAngles = new Vector3(0.0f,-180.0f,0.0f);

            yield return new WaitForEndOfFrame();
            //截取头像
            Texture2D pTex = CaptureAlphaScreenBySize(avatarCamera
                , new Rect(0f,0f, avatarImageSize.x, avatarImageSize.y));

            //剪裁Texture 生成圆形头像
            
            for (int i = 0; i < pTex.width; ++i)
			{
                for (int j = 0; j < pTex.height; ++j)
                {
                    // Pixels farther from the centre than cutAvatarDiameter become transparent.
                    // With a 95x95 capture and 50: pixel (0, 0) lies at 47.5²+47.5² = 4512.5 >
                    // 2500 and is cleared, while (47, 10) at 1406.5 is kept.
                    if (Vector2.SqrMagnitude(new Vector2(pTex.width * 0.5f, pTex.height * 0.5f)
                     - new Vector2(i, j)) > cutAvatarDiameter * cutAvatarDiameter)
                    {
                        Color pColor = pTex.GetPixel(i, j);
                        pColor.a = 0f;
                        pTex.SetPixel(i, j, pColor);
                    }
                }
            }

            // The circle-cut texture is stored under the current role's image name, the name
            // InitCharacter loads next.
            pluginManager.SaveTextureToPersistentDataPath(pTex, gameData.GetImageNameByRoleType(gameData.curRole));
            
            dressController.SaveMainCharacterClothRecord();

            yield return new WaitForEndOfFrame();
            //恢复摄像头和Character的关系
            avatarCamera.transform.SetParent(null);
            //本来没有截图的时候就是关闭的.所以截图结束后要回到原来的值[重要]
            avatarCamera.gameObject.SetActive(false);

        }
        
        /// <summary>
		/// Captures the screen By Unity default error explain: Rect paramnets must be not nagtive error. 
        /// so, new function
        /// (默认Unity反会截屏是不能小于0，所以得重写函数)
		/// </summary>
		/// <returns>The screen.</returns>
		/// <param name="pRect">P rect.</param>
        private Texture2D CaptureScreenBySize(Camera pCamera ,Rect pRect ,Color pCameraBGColor)
        {
            //设置为纯色背景，这样才能根据背景色推算Alpha
            pCamera.clearFlags = CameraClearFlags.SolidColor;

            //设置截图区域
            Texture2D pTex = new Texture2D((int)pRect.width
                , (int)pRect.height, TextureFormat.ARGB32, false);

            // The render target has a 24-bit depth buffer so the character's depth sorts correctly
            // while it renders.
            RenderTexture pRenderTex = new RenderTexture((int)pRect.width
                , (int)pRect.height, 24);

            pRenderTex.antiAliasing = 4;

            //设置Camera的背景色，确定最后保存的Alpha图为  透明或黑色
            pCamera.backgroundColor = pCameraBGColor;
            // Pointing the camera at the render texture sends the following Render call there
            // instead of the screen.
            pCamera.targetTexture = pRenderTex;

            //Camera把内容输到一张Texture里
            pCamera.Render();
            //设置当前激活的纹理
            RenderTexture.active = pRenderTex;

            //读取图片存储到pTex
            pTex.ReadPixels(pRect, 0, 0);

            // The camera and the active target are detached before the render texture is released.
            pCamera.targetTexture = null;
			RenderTexture.active = null;
            GameObject.Destroy(pRenderTex);
            pRenderTex.Release();
            pRenderTex = null;//避免表面响应慢

            // Apply uploads the pixels read by ReadPixels to the texture.
            pTex.Apply();


            //截图结束后Camera只清除深度
            pCamera.clearFlags = CameraClearFlags.Depth;
            // The caller owns the new texture. Afterwards the camera clears only depth.
            return pTex;
        }

        /// <summary>
		/// Captures the alpha icon.
        ///(生成Unity5.x的预设WPF效果)
		/// </summary>
		/// <returns>The alpha icon.</returns>
		/// <param name="pRect">P rect.</param>
        private Texture2D CaptureAlphaScreenBySize(Camera pCamera ,Rect pRect)
        {
            //用黑背景截屏
            Texture2D pBlackBGImage = CaptureScreenBySize(pCamera, pRect, Color.black);

            //切换背景再次截图
            Texture2D pWhiteBGImage = CaptureScreenBySize(pCamera, pRect, Color.white);
            // Compositing over a background B gives a·F + (1−a)·B. On black that is a·F; on white,
            // a·F + 1 − a. Comparing the two recovers a and F for each pixel.
            for(int x = 0;x < pWhiteBGImage.width; x++)
            {
                for(int y = 0;y < pWhiteBGImage.height; y++)
                {
                    //获取黑色和白色背景下该点的颜色
                    Color colorWhenBlackBg = pBlackBGImage.GetPixel(x, y);
					Color colorWhenWhiteBg = pWhiteBGImage.GetPixel(x, y);
                    // Pixels whose black-background capture equals Color.clear keep their
                    // white-background value.
                    if (colorWhenBlackBg != Color.clear)
                    {
                        //根据这两个颜色推算最终颜色
                        pWhiteBGImage.SetPixel(x, y, getColor(colorWhenBlackBg, colorWhenWhiteBg));
                    }
                }
            }

			// The recovered colours are written into the white capture, which then becomes the
			// result.
			pWhiteBGImage.Apply();

            // The black capture is needed only for the comparison and is destroyed here.
            DestroyImmediate(pBlackBGImage);

            return pWhiteBGImage;
        }

        /// <summary>
        /// Divides the black-background colour by alpha to undo the blend. A foreground red 0.8 at
        /// alpha 0.5 captures as 0.4 on black and 0.9 on white; alpha is 1 + 0.4 − 0.9 = 0.5, and
        /// red is 0.4 / 0.5 = 0.8.
        /// </summary>
        private static Color getColor(Color pColorWhenBlack, Color pColorWhenWhite)//计算原色
        {
            float alpha = getAlpha(pColorWhenBlack.r, pColorWhenWhite.r);	//计算alpha值，保证前景色透明的地方alpha值为0，前景色不透明的地方alpha值为1
            // Alpha at or below zero returns Color.clear, which also avoids dividing by zero.
            if (alpha <= 0) return Color.clear;
            return new Color(pColorWhenBlack.r / alpha, pColorWhenBlack.g / alpha, pColorWhenBlack.b / alpha, alpha);
        }

        /// <summary>
        /// Only the red channel is used. White minus black equals 1 − a, so a = 1 + black − white.
        /// An opaque pixel gives equal values and alpha 1.
        /// </summary>
        private static float getAlpha(float pColorWhenZero, float pColorWhenOne)//获取alpha
        {
            return 1 + pColorWhenZero - pColorWhenOne;
        }
    }
}
