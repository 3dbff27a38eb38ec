/*
 * Runs a character dress-up scene. After setup it listens for gesture, button, cloth and bib
 * signals, builds the category buttons and spawns the main character. Once the clothes are ready
 * and the scene transition ends, it starts a 60-second idle countdown. Taps, cloth changes and
 * gestures reset or pause that countdown through shared fields (mStartTime, mOperating,
 * mCommonLogicing). When the countdown runs out, a scripted sequence strips the character and puts
 * a diaper on its head, which the user then drags away. Bib paintings are captured with alpha,
 * saved as PNG files and worn as a texture. PlayEnd restores the scene and saves a round avatar
 * image.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq; //Using LINQ lanauage opertors
using strange.extensions.mediation.impl;
using strange.extensions.command.api;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.signal.impl;
using UGUI.Rect.Extension.STYLE_B;
using UnityEngine.UI;

namespace TabTale.Zenmenia
{
    /// <summary>
    /// Every listener added in OnRegister has a matching RemoveListener in OnUnRegister, so a
    /// handler added to one list needs adding to the other.
    /// </summary>
    public class GameDressupSceneManager : GameSceneManagerBase, IBackButtonListener
    {
        public GameSceneID mSceneId = GameSceneID.Dress; //It's also Defined by each scene

        [Inject]
        public ItemConfigModel itemConfigModel { get; set; }

        [Inject]
        public DragGestureSignal dragGestureSignal { get; set;}

        [Inject]
        public PinchGestureSignal pinchGestureSignal { get; set;}

        [Inject]
        public TapGestureSignal tapGestureSignal { get; set;}

        [Inject]
        public CocoUICategoryData dressCategoryData {get; set;}

        [Inject]
        public GameDelayLoadLevelSignal delayLoadLevelSignal { get; set; }

        [Inject]
        public GameRecordStateModel recordStateModel { get; set; }

        [Inject]
        public GameCommonNameButtonSignal nameButtonSignal { get; set; }

        [Inject]
        public IBackButtonService backButtonService { get; set; }

        [Inject]
        public InitUICategoryButtonSignal initCategoryButtonSignal {get; set;}

        [Inject]
        public UICategoryButtonSelectSignal categoryButtonSelectSignal {get;set;}

        [Inject]
        public InitUICategoryItemButtonSignal initCategoryItemsSignal {get; set;}

        [Inject]
        public CocoAssetsManager cocoAssetsManager { get; set; }

        [Inject]
        public PaintingBibSignal paintingBibSignal { get; set; }

        [Inject]
        public GameCommonIdButtonSignal idButtonSignal { get; set; }

        [Inject]
        public GameDressupBibCloseSigin BibCloseSigin { get; set; }

        [Inject]
        public DressBibSignal dressBibSignal { get; set; }

        /// <summary>
        /// Seconds without user activity before startCommonLogic runs the scripted sequence.
        /// quickStartLogic backdates mStartTime by this amount to skip the wait.
        /// </summary>
        const float CommonLogicTime = 60;

        /// <summary>
        /// Scene id reported with the back-to-map analytics event in ProcessNameButtonClicked.
        /// </summary>
        private GameSceneID curSceneID = GameSceneID.Dress;

        private Camera mMainCamera;

        private Transform mSceneRootTrans;
        private bool mIsDragRotating;        //Whether is Dragging and rotating for characters at present
        private Vector3 mHitPointPos;        //Where Use has tapped Screen for point to drag and rotate
        private Vector3 mHitPointOffset;    //Where Item Hiting the Screen at present
        private Transform mCharacterTrans;
        private Transform mBgTextureTrans;

        private GameCharacterController characterController;
        /// <summary>
        /// Camera start position set in OnRegister. Pinch zoom moves the camera from here along
        /// mCameraMoveDir.
        /// </summary>
        private Vector3 mCameraFarPos;
        /// <summary>
        /// Worked out in OnRegister as mCameraFarPos minus a fixed point, giving (0.07, -1.26,
        /// -1.76). The pinch handler moves along its normalized form.
        /// </summary>
        private Vector3 mCameraMoveDir;
        private float mCameraPosOffSet;
        private float mYLimitUp;
        private float mYLimitDown;
        /// <summary>
        /// Character scale before InitCharacter forces it to one. PlayEnd puts this value back.
        /// </summary>
        private Vector3 mRecordScale;
        /// <summary>
        /// Whether the UI was being touched when the current drag or pinch began. Updated phases
        /// are skipped while it is true, and Ended clears it.
        /// </summary>
        private bool isUGUITouched;
        Animator characterAnimator;
        public RuntimeAnimatorController targetAnimatorController;
        public GameObject mDiapersPrefab;
        public GameObject mDropDiapersObj;
        GameObject mDiapersObj;
        Animator diapersAnimator;
        int recordAnimIndex;
        bool animChanged;
        /// <summary>
        /// Time.time after which Update may pick the next idle action. Cloth reactions push it 2 to
        /// 3 seconds ahead so the reaction is not cut off.
        /// </summary>
        float animDuration;

        /// <summary>
        /// Role active on entry, written back to gameData.curRole by PlayEnd.
        /// </summary>
        GameCharacterTypes recordCharacterType;

        /// <summary>
        /// Painting popup. While it is active, taps are ignored, startLogic does nothing and the
        /// back button acts as the done button.
        /// </summary>
        public GameObject mPaintingPop;
        /// <summary>
        /// Shown while savePainting runs. Its active state also blocks a second save from starting.
        /// </summary>
        public GameObject mPaintingSavePop;

        /// <summary>
        /// Renderer on the icon model. savePainting puts the new bib texture on it before the icon
        /// camera captures it.
        /// </summary>
        public SkinnedMeshRenderer mTestRenderer;

        /// <summary>
        /// Both bib cameras stay inactive except during the two captures in savePainting.
        /// </summary>
        public Camera mBibTextureCamera;
        public Camera mBibIconCamera;
        public RawImage mTestImage;

        /// <summary>
        /// Category named DU_Bib, found by InitDressupCategoriesUI. It is dispatched again to
        /// rebuild the bib list after a save or a delete.
        /// </summary>
        CocoUICategoryData mBibCategoryData;
        /// <summary>
        /// Last category whose items were built. endCommonLogic dispatches it again to rebuild that
        /// list.
        /// </summary>
        CocoUICategoryData mCurCategoryData;

        /// <summary>
        /// Head bone of the character. The diaper object hangs from it, except during the MakeFace
        /// step of the sequence.
        /// </summary>
        Transform mHeadBipTrans;

        /// <summary>
        /// Clothing changes counted during the first dress-up play. The third one triggers
        /// quickStartLogic.
        /// </summary>
        int DressClothNum;

        /// <summary>
        /// Set by quickStartLogic so the sequence opens with a DisLike animation. It is cleared
        /// when used.
        /// </summary>
        bool mQuickStarted;


        /// <summary>
        /// True while the scripted sequence runs. Taps, pinches and cloth changes are then ignored,
        /// and drags handle the diaper instead.
        /// </summary>
        bool mCommonLogic;
        /// <summary>
        /// Becomes true only once the sequence reaches the point where the diaper may be dragged
        /// off.
        /// </summary>
        bool mCommonLogicCanDrag;

        public GameObject mRightPanel;

        /// <summary>
        /// Target the dropped diaper flies to. Its parent slides in to local x 80 and back out to x
        /// -180.
        /// </summary>
        public Transform mHandTrans;

        /// <summary>
        /// Set by endLogic. The countdown loop in startCommonLogic ends without running the
        /// sequence when it sees it.
        /// </summary>
        bool mOperating;
        /// <summary>
        /// True from startLogic until the countdown is cancelled or endCommonLogic finishes. It
        /// stops a second countdown coroutine from starting.
        /// </summary>
        bool mCommonLogicing;

        /// <summary>
        /// Start of the current idle countdown. resetLogic moves it to now, which restarts the 60
        /// seconds.
        /// </summary>
        float mStartTime;

        /// <summary>
        /// Pixel size of the capture rectangle in TakeCharacterAvatarImage.
        /// </summary>
        public Vector2 avatarImageSize = new Vector2(95f, 95f);

        /// <summary>
        /// Distance in pixels from the capture centre beyond which avatar pixels are made
        /// transparent.
        /// </summary>
        public float cutAvatarDiameter = 50f;

        /// <summary>
        /// Local position of the avatar camera under the character transform.
        /// </summary>
        public Vector3 avatarCamPos = new Vector3(0.0f, 0.28f, 0.67f);

        public Camera avatarCamera;

        public GameObject thinkBubbleParent;

        /// <summary>
        /// Found lazily in ShowThinkBubblePopup as the first child of the first child of
        /// thinkBubbleParent.
        /// </summary>
        Image thinkBubbleIconImage;
        static Dictionary<string, int> bfx;


        /// <summary>
        /// Earliest Time.time at which the think bubble may appear again.
        /// </summary>
        private float thinkBubbleTimeCount;

        /// <summary>
        /// Every 3 to 5 seconds, while the base layer is in the Idle state, this tries the think
        /// bubble, which keeps its own timer. With even odds it also replays the Blend Tree from
        /// its start, with Blend set to a whole number from 0 to 5, since int Random.Range excludes
        /// the upper bound 6.
        /// </summary>
        private void Update()
        {
            // Nothing happens until InitCharacter assigns the animator controller, and that
            // happens only after the scene transition ends.
            if (characterAnimator == null || characterAnimator.runtimeAnimatorController == null) return;

            if (animDuration < Time.time)
            {
                animDuration = Time.time + UnityEngine.Random.Range(3.0f, 5.0f);

                if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                {
                    ShowThinkBubblePopup();
                    if (UnityEngine.Random.value < 0.5f)
                    {
                        characterAnimator.SetFloat("Blend", UnityEngine.Random.Range(0, 6));
                        characterAnimator.Play("Blend Tree", 0, 0);
                    }

                }
            }
        }

        /// <summary>
        /// Plays the state named by gameData.playAnimSignal on the base layer from its first frame.
        /// </summary>
        private void ProcessPlayAnimEvent(string pAnimState)
        {
            if (characterAnimator == null) return;

            Debug.LogError("pAnimState is : " + pAnimState);
            characterAnimator.Play(pAnimState, 0, 0);
        }


        protected override void OnRegister()
        {
            base.OnRegister();
            // Reports a load in progress. InitCharacter sends false once the character is built.
            delayLoadLevelSignal.Dispatch(true);
            //Subscribe events
            gameData.changedClothSignal.AddListener(ProcessAfterChangeClothEvent);
            tapGestureSignal.AddListener(ProcessTapGesture);
            dragGestureSignal.AddListener(ProcessDragGesture);
            pinchGestureSignal.AddListener(ProcessPinchGesture);
            categoryButtonSelectSignal.AddListener(ProcessCategorySelectEvent);
            nameButtonSignal.AddListener(ProcessNameButtonClicked);
            paintingBibSignal.AddListener(paintingBib);
            idButtonSignal.AddListener(processIdButton);
            gameData.playAnimSignal.AddListener(ProcessPlayAnimEvent);
            BibCloseSigin.AddListener(removeBib);
            dressBibSignal.AddListener(AddBibDress);

            SubscribeToBackButtonEvent();

            // Kept so PlayEnd can restore curRole after the scene changes it.
            recordCharacterType = gameData.curRole;
            mCameraFarPos = new Vector3(-0.15f, 0.49f, 1.3f);
            mMainCamera = Camera.main;
            mMainCamera.transform.localPosition = mCameraFarPos;
            mMainCamera.transform.localEulerAngles = new Vector3(10f, 180f, 0);
            mMainCamera.transform.localScale = Vector3.one;

            // This point only serves to derive the zoom direction. mCameraPosOffSet is the z gap,
            // 1.3 - 3.06 = -1.76.
            Vector3 tPos = new Vector3(-0.22f, 1.75f, 3.06f);
            mCameraMoveDir = mCameraFarPos - tPos;
            mCameraPosOffSet = mCameraFarPos.z - tPos.z;

            // The background object found here is destroyed in PlayEnd.
            mBgTextureTrans = GameObject.Find("Canvas_SceneBg_Texture").transform;
            mBibTextureCamera.gameObject.SetActive(false);
            mBibIconCamera.gameObject.SetActive(false);

            // Character creation waits over several frames, so it runs as a coroutine.
            StartCoroutine(InitCharacter());

        }
        /// <summary>
        /// Removes each listener added in OnRegister before calling the base.
        /// </summary>
        protected override void OnUnRegister()
        {
            tapGestureSignal.RemoveListener(ProcessTapGesture);
            dragGestureSignal.RemoveListener(ProcessDragGesture);
            pinchGestureSignal.RemoveListener(ProcessPinchGesture);
            gameData.changedClothSignal.RemoveListener(ProcessAfterChangeClothEvent);
            nameButtonSignal.RemoveListener(ProcessNameButtonClicked);
            categoryButtonSelectSignal.RemoveListener(ProcessCategorySelectEvent);
            paintingBibSignal.RemoveListener(paintingBib);
            idButtonSignal.RemoveListener(processIdButton);
            gameData.playAnimSignal.RemoveListener(ProcessPlayAnimEvent);
            BibCloseSigin.RemoveListener(removeBib);
            dressBibSignal.RemoveListener(AddBibDress);

            UnSubscribeFromBackButtonEvent();

            base.OnUnRegister();
        }

        /// <summary>
        /// Puts back what the scene changed: hair colours, the diaper, character position and
        /// scale, running tweens and the current role. It then saves the outfit and starts the
        /// avatar capture.
        /// </summary>
        protected override void PlayEnd(GameSceneID pSceneId)
        {
            base.PlayEnd(pSceneId);

            // An active diaper means the sequence made the hair materials transparent. Their
            // colours go back to white, and index 0 is left alone, as in startCommonLogic.
            if (mDiapersObj != null && mDiapersObj.activeSelf)
            {
                CocoAssetData tHairData = characterController.GetDressupStatusRef(AssetCategoryType.Basic_Hair);
                for (int i = 1; i < tHairData.targetSMRs[0].materials.Length; i++)
                {
                    tHairData.targetSMRs[0].materials[i].color = Color.white;
                }
            }

            mDiapersPrefab = null;
            mDropDiapersObj = null;
            if (mDiapersObj != null)
            {
                Destroy(mDiapersObj);
                mDiapersObj = null;
            }

            //Back to Readj for Playing dress animation on main character
            if (mSceneRootTrans != null)
            {
                mSceneRootTrans.localPosition = Vector3.zero;
            }
            if (mCharacterTrans != null)
            {
                mCharacterTrans.localScale = mRecordScale;
            }
            gameData.lastSceneUICategoryData = null;

            //Stop common logic
            StopCoroutine("startCommonLogic");
            // Stops the crawl tweens on the character's parent and moves it back to the origin.
            LeanTween.cancel(characterController.transform.parent.gameObject);
            characterController.transform.parent.localPosition = Vector3.zero;

            if (recordStateModel.teachStepIndex == 0)
            {
                recordStateModel.teachStepIndex = 1;
            }

            gameData.curRole = recordCharacterType;

            //Save cloth record for character
            dressController.SaveMainCharacterClothRecord();

            if (mBgTextureTrans != null)
            {
                Destroy(mBgTextureTrans.gameObject);
            }

            // The avatar capture spans several frames, so it runs as a coroutine after everything
            // else.
            StartCoroutine(TakeCharacterAvatarImage());
        }


        /// <summary>
        /// Null data, as sent by removeBib, leaves the character's bib as it is.
        /// </summary>
        private void AddBibDress(BibAssetData pBibAssetData)
        {
            if (pBibAssetData != null)
            {
                StartCoroutine(DressBibCloth(pBibAssetData.mTexturePath));
            }
        }

        /// <summary>
        /// Loads the bib PNG from disk, dresses the character in the bib item, then puts the loaded
        /// texture on the object named bib. On a load error the texture stays null, and that null
        /// becomes the bib's main texture.
        /// </summary>
        private IEnumerator DressBibCloth(string pTexturePath)
        {
            // Counts as user activity and restarts the idle countdown.
            resetLogic();
            Texture2D tTargetTexture = null;

            WWW image = new WWW("file://" + pTexturePath);


            yield return image;
            if (image.error == null)
            {
                tTargetTexture = image.texture;

            }
            else
            {
                Debug.LogError(string.Format("load {0} error", pTexturePath));
            }
            image.Dispose();
            // On the first play, a change made while a bib is already worn counts toward the three
            // changes that trigger quickStartLogic.
            if (recordStateModel.firstPlayDressup)
            {
                if (dressController.mCurCharacterController.GetDressupStatusRef(AssetCategoryType.DU_Bib) != null)
                {
                    addClothNum();

                }
            }
            // The bib item is requested first, because the object named bib only exists once
            // IsAllClothReady is true.
            dressController.mCurCharacterController.RequestNewClothByClothAssetData("Bib_001_1", true);

            while (!dressController.mCurCharacterController.IsAllClothReady)
            {
                yield return new WaitForEndOfFrame();
            }
            GameObject tBibObj = GameObject.Find("bib");
            SkinnedMeshRenderer tSkinnedMesh = tBibObj.GetComponent<SkinnedMeshRenderer>();
            Texture tOldTexture = tSkinnedMesh.materials[0].mainTexture;
            // The previous bib texture is destroyed before the new one goes on, so repeated
            // dressing does not keep old textures alive.
            if (tOldTexture != null)
            {
                Destroy(tOldTexture);
                tOldTexture = null;
            }
            tSkinnedMesh.materials[0].mainTexture = tTargetTexture;




        }

        /// <summary>
        /// Stops the idle countdown before opening the popup. startLogic also refuses to start
        /// while the popup is open.
        /// </summary>
        private void paintingBib()
        {
            endLogic();
            mPaintingPop.SetActive(true);
        }

        /// <summary>
        /// Only the painting done button is handled here. ProcessNameButtonClicked and
        /// HandleBackButtonPress repeat the same choice.
        /// </summary>
        private void processIdButton(GameButtonID pButtonId)
        {
            switch (pButtonId)
            {
                case GameButtonID.DressUp_PintingDone:
                    // Without a savable painting the popup just closes and the idle countdown
                    // starts again.
                    if (gameData.CanSavePainting)
                    {
                        StartCoroutine(savePainting());
                    }
                    else
                    {
                        mPaintingPop.SetActive(false);
                        startLogic();
                    }
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Captures the bib with transparency, renders it onto the icon model and captures that as
        /// an icon. Both images are written as PNG files under persistentDataPath. The bib is then
        /// registered, worn, and the bib list is rebuilt.
        /// </summary>
        private IEnumerator savePainting()
        {
            // A save already running keeps its popup up; a second press starts no second save.
            if (mPaintingSavePop.activeSelf) yield break;
            mPaintingSavePop.SetActive(true);

            // The half-second wait lets the save popup appear before the blocking captures run.
            yield return new WaitForSeconds(0.5f);

            mBibTextureCamera.gameObject.SetActive(true);
            // The capture rect is 1024*H/768 wide, centred horizontally and full height. For a
            // 1920x1080 screen the width is 1440 and x is (1920 - 1440) / 2 = 240.
            Texture2D tBibTexture = CaptureAlphaScreen(mBibTextureCamera, new Rect((Screen.width - 1024 * Screen.height / 768f) / 2f, 0, 1024 * Screen.height / 768f, Screen.height));

            mBibTextureCamera.gameObject.SetActive(false);

            mBibIconCamera.gameObject.SetActive(true);

            Texture tBibIconModelTexture = mTestRenderer.materials[0].mainTexture;
            if (tBibIconModelTexture != null)
            {
                Destroy(tBibIconModelTexture);
                tBibIconModelTexture = null;
            }
            mTestRenderer.materials[0].mainTexture = tBibTexture;
            // The icon rect is 640*H/768 wide. A 1920x1080 screen gives 900 pixels at x 510.
            Texture2D tBibIconTexture = CaptureAlphaScreen(mBibIconCamera, new Rect((Screen.width - 640 * Screen.height / 768f) / 2f, 0, 640 * Screen.height / 768f, Screen.height));

            mBibIconCamera.gameObject.SetActive(false);
            byte[] bytes = tBibIconTexture.EncodeToPNG();
            // File names come from CCTool.GetTime(), with the prefixes Icon_ and Texture_ keeping
            // the two files apart.
            string IconPath = string.Format("{0}/Icon_{1}.png", Application.persistentDataPath, CCTool.GetTime());

            File.WriteAllBytes(IconPath, bytes);

            bytes = null;

            // Textures are destroyed once encoded. Only the files on disk are kept.
            Destroy(tBibIconTexture);
            tBibIconTexture = null;

            bytes = tBibTexture.EncodeToPNG();

            string TexturePath = string.Format("{0}/Texture_{1}.png", Application.persistentDataPath, CCTool.GetTime());

            File.WriteAllBytes(TexturePath, bytes);
            bytes = null;
            Destroy(tBibTexture);
            tBibTexture = null;

            yield return new WaitForSeconds(0.5f);

            mPaintingSavePop.SetActive(false);
            mPaintingPop.SetActive(false);


            // The idle countdown restarts only after both popups close, since startLogic returns
            // at once while the painting popup is active.
            startLogic();

            // The record model stores both paths. AddBibDress reads the texture back from
            // TexturePath when dressBibSignal arrives.
            BibAssetData tBibAssetData = recordStateModel.addBib(IconPath, TexturePath, 1);
            dressBibSignal.Dispatch(tBibAssetData);
            recordStateModel.CurBibAssetData = tBibAssetData;
            // Re-selecting the bib category rebuilds its list so the new bib button appears.
            categoryButtonSelectSignal.Dispatch(mBibCategoryData);

            RecordBibCompleteFlurry();



        }

        /// <summary>
        /// A bib is matched to the worn one by icon path. If it is the worn one, it comes off the
        /// character first. The list is then rebuilt by re-selecting the bib category.
        /// </summary>
        private void removeBib(BibAssetData pBibAssetData)
        {
            RecordBibDeleteFlurry();

            if (recordStateModel.CurBibAssetData != null && pBibAssetData.mIconPath == recordStateModel.CurBibAssetData.mIconPath)
            {
                recordStateModel.CurBibAssetData = null;
                dressController.mCurCharacterController.RemoveDressupStatusRef(AssetCategoryType.DU_Bib);
                dressBibSignal.Dispatch(null);
            }
            recordStateModel.removeBib(pBibAssetData);
            categoryButtonSelectSignal.Dispatch(mBibCategoryData);

        }

        /// <summary>
        /// Renders the camera once into a render texture exactly the size of pRect, with a 24-bit
        /// depth buffer and 4x antialiasing, then reads pRect from it. The avatar capture passes a
        /// rect at 0,0, which matches that texture.
        /// </summary>
        private Texture2D CaptureScreenBySize(Camera pCamera, Rect pRect, Color pCameraBGColor)
        {
            // A solid-colour clear makes the background exactly pCameraBGColor, which the alpha
            // recovery relies on. The clear goes back to depth-only afterwards.
            pCamera.clearFlags = CameraClearFlags.SolidColor;

            Texture2D tTexture2D = new Texture2D((int)pRect.width, (int)pRect.height, TextureFormat.ARGB32, false);

            RenderTexture tRenderTexture = new RenderTexture((int)pRect.width, (int)pRect.height, 24);
            tRenderTexture.antiAliasing = 4;
            pCamera.backgroundColor = pCameraBGColor;
            pCamera.targetTexture = tRenderTexture;
            pCamera.Render();
            // ReadPixels reads from RenderTexture.active, so it is set just before the read and
            // cleared after.
            RenderTexture.active = tRenderTexture;
            tTexture2D.ReadPixels(pRect, 0, 0);

            pCamera.targetTexture = null;
            RenderTexture.active = null;
            Destroy(tRenderTexture);
            tRenderTexture.Release();
            tRenderTexture = null;

            // Apply uploads the pixels read into the texture.
            tTexture2D.Apply();

            pCamera.clearFlags = CameraClearFlags.Depth;

            return tTexture2D;
        }

        /// <summary>
        /// Renders twice, once over black and once over white, and solves each pixel's alpha and
        /// colour from the pair with getColor. Pixels that are exactly Color.clear in the black
        /// pass keep their white-pass value. The black texture is destroyed, and the rewritten
        /// white one is returned.
        /// </summary>
        private Texture2D CaptureAlphaScreenBySize(Camera pCamera, Rect pRect)
        {

            Texture2D tBlackBGTexture = CaptureScreenBySize(pCamera, pRect, Color.black);
            Texture2D tWhiteBGTexture = CaptureScreenBySize(pCamera, pRect, Color.white);

            for (int j = 0; j < tWhiteBGTexture.width; j++)
            {
                for (int i = 0; i < tWhiteBGTexture.height; i++)
                {
                    Color tColorWhenBlack = tBlackBGTexture.GetPixel(j, i);
                    Color tColorWhenWhite = tWhiteBGTexture.GetPixel(j, i);

                    if (tColorWhenBlack != Color.clear)
                    {
                        tWhiteBGTexture.SetPixel(j, i, getColor(tColorWhenBlack, tColorWhenWhite));
                    }
                }
            }
            tWhiteBGTexture.Apply();
            UnityEngine.Object.DestroyImmediate(tBlackBGTexture);
            return tWhiteBGTexture;
        }
        /// <summary>
        /// Unlike CaptureScreenBySize, this renders into a full-screen render texture with a 32-bit
        /// depth buffer and reads only pRect from it. That lets pRect sit anywhere on screen, as
        /// savePainting's centred rects do.
        /// </summary>
        private Texture2D CaptureScreen(Camera pCamera, Rect pRect, Color pCameraBGColor)
        {
            pCamera.clearFlags = CameraClearFlags.SolidColor;

            Texture2D tTexture2D = new Texture2D((int)pRect.width, (int)pRect.height, TextureFormat.ARGB32, false);

            RenderTexture tRenderTexture = new RenderTexture(Screen.width, Screen.height, 32);
            pCamera.backgroundColor = pCameraBGColor;
            pCamera.targetTexture = tRenderTexture;
            pCamera.Render();
            RenderTexture.active = tRenderTexture;
            tTexture2D.ReadPixels(pRect, 0, 0);

            pCamera.targetTexture = null;
            RenderTexture.active = null;
            Destroy(tRenderTexture);
            tRenderTexture.Release();
            tRenderTexture = null;

            tTexture2D.Apply();

            pCamera.clearFlags = CameraClearFlags.Depth;

            return tTexture2D;
        }

        /// <summary>
        /// Same black and white solve as CaptureAlphaScreenBySize, but built on the full-screen
        /// CaptureScreen.
        /// </summary>
        private Texture2D CaptureAlphaScreen(Camera pCamera, Rect pRect)
        {

            Texture2D tBlackBGTexture = CaptureScreen(pCamera, pRect, Color.black);
            Texture2D tWhiteBGTexture = CaptureScreen(pCamera, pRect, Color.white);

            for (int j = 0; j < tWhiteBGTexture.width; j++)
            {
                for (int i = 0; i < tWhiteBGTexture.height; i++)
                {
                    Color tColorWhenBlack = tBlackBGTexture.GetPixel(j, i);
                    Color tColorWhenWhite = tWhiteBGTexture.GetPixel(j, i);

                    if (tColorWhenBlack != Color.clear)
                    {
                        tWhiteBGTexture.SetPixel(j, i, getColor(tColorWhenBlack, tColorWhenWhite));
                    }
                }
            }
            tWhiteBGTexture.Apply();
            UnityEngine.Object.DestroyImmediate(tBlackBGTexture);
            return tWhiteBGTexture;
        }
        /// <summary>
        /// Solves a pixel of colour c and alpha a: over black it shows c*a, over white c*a + (1 -
        /// a). Alpha comes from the red channel, and colour is the black value divided by alpha.
        /// For example, c.r 0.6 and a 0.5 give 0.3 and 0.8, so alpha is 1 + 0.3 - 0.8 = 0.5 and red
        /// is 0.3 / 0.5 = 0.6.
        /// </summary>
        private static Color getColor(Color pColorWhenBlack, Color pColorWhenWhite)
        {
            float a = getAlpha(pColorWhenBlack.r, pColorWhenWhite.r);
            // Alpha of zero or less means pure background. Returning clear also avoids dividing by
            // zero.
            if (a <= 0) return Color.clear;
            return new Color(pColorWhenBlack.r / a, pColorWhenBlack.g / a, pColorWhenBlack.b / a, a);
        }
        /// <summary>
        /// White minus black equals 1 - a, so a = 1 + black - white.
        /// </summary>
        private static float getAlpha(float pColorWhenZero, float pColorWhenOne)
        {
            return 1 + pColorWhenZero - pColorWhenOne;
        }

        /// <summary>
        /// Replaces the big category buttons with one button per category of this scene, then
        /// selects the first category.
        /// </summary>
        private void InitDressupCategoriesUI()
        {
            List<CocoUICategoryData> tCategoryDataList = gameData.SceneUIBigCategoryGroup;

            // With no categories at all, the existing buttons are left in place.
            if (tCategoryDataList.Count == 0)
            {
                return;
            }

            List<CocoUICategoryData> tSubDataList = new List<CocoUICategoryData>();

            foreach (CocoUICategoryData data in tCategoryDataList)
            {
                if (data.targetSceneId == mSceneId)
                {
                    tSubDataList.Add(data);
                }
            }

            GridLayoutGroup tCategoryGridGroup = GameObject.Find("Gride - BigCategory").GetComponent<GridLayoutGroup>();
            Button[] tCategorys = tCategoryGridGroup.transform.GetComponentsInChildren<Button>();

            if (tCategorys.Length != 0)
            {
                for (int i = 0; i < tCategorys.Length; i++)
                {
                    // A button nested inside a wrapper is removed together with its wrapper.
                    if (tCategorys[i].transform.parent != tCategoryGridGroup.transform)
                    {
                        Destroy(tCategorys[i].transform.parent.gameObject);
                    }
                    else
                        Destroy(tCategorys[i].gameObject);
                }
            }
            foreach (CocoUICategoryData data in tSubDataList)
            {
                // Remembers the bib category for later list rebuilds.
                if (data.categoryName == "DU_Bib")
                {
                    mBibCategoryData = data;
                }
                GameObject tPrefab = Resources.Load(data.categoryPrefabName, typeof(GameObject)) as GameObject;
                GameObject tObj = Instantiate(tPrefab);
                tObj.transform.SetParent(tCategoryGridGroup.transform);
                tObj.transform.localScale = Vector3.one;
                tObj.name = data.categoryName;
                // The init signal goes out after the button is parented and named.
                initCategoryButtonSignal.Dispatch(data);
            }
            RectTransform tCategoryGridGroupRect = tCategoryGridGroup.GetComponent<RectTransform>();
            // The height treats the buttons as one column: count times cell height plus the gaps.
            // Eight buttons of height 100 with spacing 10 give 870, above the 700 minimum, so the
            // rect becomes 870 tall and moves to y -1305.
            float tHeight = tSubDataList.Count * tCategoryGridGroup.cellSize.y + (tSubDataList.Count - 1) * tCategoryGridGroup.spacing.y;
            if (tHeight > 700)
            {
                tCategoryGridGroupRect.SetHeight(tHeight);
                Vector3 tPos = Vector3.down * tCategoryGridGroupRect.GetHeight() * 1.5f;
                tCategoryGridGroupRect.localPosition = tPos;
            }
            else
            {
                tCategoryGridGroupRect.SetHeight(700);
            }
            // Selecting the first category also builds its item list through
            // ProcessCategorySelectEvent.
            if (tSubDataList.Count > 0)
            {
                categoryButtonSelectSignal.Dispatch(tSubDataList[0]);
            }
        }

        private void ProcessCategorySelectEvent(CocoUICategoryData pCategoryData)
        {
            //Only shows Child Categories with underData
            if (String.IsNullOrEmpty(pCategoryData.itemPrefabName)) return;
            StartCoroutine(CreateCategoryItems(pCategoryData));
        }

        [Inject]
        public InitBibItemButtonSignal bibItemInitSignal { get; set; }

        /// <summary>
        /// Rebuilds the item grid for a category. Its only yield is the final yield break, so it
        /// runs to completion inside the StartCoroutine call, within the same frame.
        /// </summary>
        IEnumerator CreateCategoryItems(CocoUICategoryData pCategoryData)
        {
            mCurCategoryData = pCategoryData;
            resetLogic();
            // The camera tweens to the category's cameraPos over one second.
            OnDressupItemsCreateEvent(pCategoryData);
            var tItemGridGroup = GameObject.Find("Gride_CategoryItems").GetComponent<GridLayoutGroup>();

            var tTargetScrollRect = tItemGridGroup.GetComponentInParent<UnityEngine.UI.ScrollRect>();

            // Scroll content is detached while the grid is rebuilt and resized, then reattached at
            // the end.
            tTargetScrollRect.content = null;

            var tTargetRect = tItemGridGroup.GetComponent<RectTransform>();

            List<Transform> tOldItemTrans = tItemGridGroup.transform.GetChildren().ToList();


            // Old items move into a temporary object at the grid's position. That object slides
            // down by 1.5 grid heights over 0.2 seconds and is destroyed after 0.2 seconds, so the
            // old list animates out while the new one is built.
            if (tOldItemTrans.Count > 0)
            {
                var tObj = new GameObject("OldItems_" + tOldItemTrans.Count);
                tObj.transform.SetParent(tTargetRect.parent);
                tObj.layer = tTargetRect.gameObject.layer;
                tObj.transform.localPosition = tTargetRect.localPosition;

                for (int i = 0; i < tOldItemTrans.Count; i++)
                {
                    tOldItemTrans[i].transform.SetParent(tObj.transform);
                }
                var tTargetPosY = -tTargetRect.GetHeight() * 1.5f;
                LeanTween.moveLocalY(tObj, tTargetPosY, 0.2f);
                Destroy(tObj, 0.2f);
            }

            // The grid is collapsed and moved to y -10000 before the new items are added.
            tTargetRect.SetHeight(0);
            var tOffsetPos = tItemGridGroup.transform.localPosition;
            tOffsetPos.y = -10000;
            tItemGridGroup.transform.localPosition = tOffsetPos;


            int tItemCount = 0;

            var tAssetCategoryTypeArray = pCategoryData.assetCategoryTypes;
            for (int i = 0; i < tAssetCategoryTypeArray.Length; i++)
            {
                AssetCategoryType tAssetCategoryType = tAssetCategoryTypeArray[i];
                if (tAssetCategoryType == AssetCategoryType.DU_Bib)
                {
                    RecordBibCategoryClickFlurry();

                    // The very first opening of the bib category opens the painting popup, once
                    // only.
                    if (recordStateModel.FirstOpenBib)
                    {
                        paintingBibSignal.Dispatch();
                        recordStateModel.FirstOpenBib = false;
                    }
                    // One button per saved bib. Each init signal goes out once its button is in
                    // the grid.
                    foreach (BibAssetData tBibAssetData in recordStateModel.getBibModels())
                    {
                        GameObject tPrefab = Resources.Load("Dressup/Dressup_Bib_button", typeof(GameObject)) as GameObject;
                        tItemCount++;
                        GameObject tObj = Instantiate(tPrefab);
                        tObj.transform.SetParent(tItemGridGroup.transform);
                        tObj.transform.localScale = Vector3.one;
                        bibItemInitSignal.Dispatch(tBibAssetData);
                    }
                }
                else
                {
                    List<CocoAssetsHolder> tList = new List<CocoAssetsHolder>();
                    switch (pCategoryData.targetSceneId)
                    {
                        // MakeUp lists every asset of the type, ordered by index. Other scenes
                        // keep only assets whose scene string equals the enum name of the target
                        // scene id.
                        case GameSceneID.MakeUp:
                            if (cocoAssetsManager.GlobalConfigInit)
                            {
                                CocoDressCategoryConfigHolder tCategoryHolder = cocoAssetsManager.GetTargetCategoryHolder(tAssetCategoryType);
                                if (tCategoryHolder != null)
                                {
                                    tList = tCategoryHolder.assetsHolderList.OrderBy(item => item.index).ToList();

                                }
                            }
                            break;
                        default:
                            if (cocoAssetsManager.GlobalConfigInit)
                            {
                                CocoDressCategoryConfigHolder tCategoryHolder = cocoAssetsManager.GetTargetCategoryHolder(tAssetCategoryType);
                                if (tCategoryHolder != null)
                                {
                                    tList = tCategoryHolder.assetsHolderList.Where(item => item.scene == pCategoryData.targetSceneId.ToString()).OrderBy(item => item.index).ToList();
                                }
                            }
                            break;
                    }
                    GameObject tPrefab = Resources.Load(pCategoryData.itemPrefabName, typeof(GameObject)) as GameObject;
                    foreach (CocoAssetsHolder tAssetsHolder in tList)
                    {
                        tItemCount++;
                        GameObject tObj = Instantiate(tPrefab);
                        tObj.transform.SetParent(tItemGridGroup.transform);
                        tObj.transform.localScale = Vector3.one;
                        // Each item object is named by its asset id.
                        tObj.name = tAssetsHolder.id;
                        CocoAssetData tAssetData = new CocoAssetData();
                        tAssetData.InitAssetData(tAssetsHolder);
                        initCategoryItemsSignal.Dispatch(tAssetData);
                    }
                }

            }
            tItemGridGroup.cellSize = Vector2.zero;
            gameData.processNewCategoryItem = false;
            //Adjust Height for fitting in scroll view
            if (tTargetScrollRect != null && tItemGridGroup != null && tTargetRect != null)
            {

                tItemGridGroup.cellSize = pCategoryData.itemGrideCellVec;
                tItemGridGroup.spacing = pCategoryData.itemGrideSpace;
                Vector3 tPos = tItemGridGroup.transform.localPosition;
                tPos.x = pCategoryData.itemGrideX;
                tItemGridGroup.transform.localPosition = tPos;

                // Rows are the item count divided by constraintCount, rounded up, so 10 items in 3
                // columns give 4 rows. With cell height 150 and spacing 10 that is 600 + 30 + 20 =
                // 650, so the 700 minimum is used.
                int tItemRowNum = Mathf.CeilToInt((float)tItemCount / tItemGridGroup.constraintCount);
                var tHeight = tItemRowNum * tItemGridGroup.cellSize.y + (tItemRowNum - 1) * tItemGridGroup.spacing.y + 20;

                // A grid taller than 700 takes its own height and is placed at minus 1.5 times
                // that height.
                if (tHeight > 700)
                {
                    tTargetRect.SetHeight(tHeight);
                    var tUpPos = tTargetRect.localPosition;
                    tUpPos.y = -tTargetRect.GetHeight() * 1.5f;
                    tTargetRect.localPosition = tUpPos;
                }
                else
                {
                    tTargetRect.SetHeight(700);
                }

                // When an old list was replaced, the grid goes to minus 1.5 heights, whatever its
                // size.
                if (tOldItemTrans.Count != 0)
                {
                    var tDownPos = tTargetRect.localPosition;
                    tDownPos.y = -tTargetRect.GetHeight() * 1.5f;
                    tTargetRect.localPosition = tDownPos;
                }

                tTargetScrollRect.content = tTargetRect;

            }
            else
            {
                yield break;
            }


        }


        /// <summary>
        /// Builds the category UI and then the character, waiting until its clothes are loaded. It
        /// finds the head bone, hangs the hidden diaper from it and fixes scale and facing. The
        /// animator controller is assigned for good only after the scene transition, and the first
        /// idle countdown starts last.
        /// </summary>
        IEnumerator InitCharacter()
        {
            thinkBubbleTimeCount = Time.time + UnityEngine.Random.Range(8f, 12f);
            thinkBubbleParent.transform.localScale = Vector3.zero;
            // The bubble starts hidden, with its first showing put 8 to 12 seconds ahead.
            HideThinkBubblePopup();

            InitDressupCategoriesUI();

            characterController = dressController.CreateMainCharacter(true);
            // The bone search and the diaper setup need the loaded clothes, so this waits here.
            while (!characterController.IsAllClothReady)
            {
                yield return new WaitForEndOfFrame();
            }
            characterController.transform.parent.localPosition = Vector3.zero;

            Transform[] tPlayerBipTrans = characterController.GetComponentsInChildren<Transform>();
            foreach (Transform tTrans in tPlayerBipTrans)
            {
                // The first transform named Bip001 Head becomes the diaper's parent.
                if (tTrans.name == "Bip001 Head")
                {
                    mHeadBipTrans = tTrans;
                    break;
                }
            }

            characterAnimator = characterController.GetComponent<Animator>();
            // The controller is removed and reassigned across frame ends. It stays null again from
            // the Rigidbody step until the transition ends, which keeps Update and the cloth
            // reactions idle.
            characterAnimator.runtimeAnimatorController = null;
            yield return new WaitForEndOfFrame();
            characterAnimator.runtimeAnimatorController = targetAnimatorController;

            yield return new WaitForEndOfFrame();

            // The diaper is created under the head bone and stays hidden until the sequence shows
            // it.
            mDiapersObj = Instantiate(mDiapersPrefab);
            mDiapersObj.transform.parent = mHeadBipTrans;
            diapersAnimator = mDiapersObj.GetComponent<Animator>();
            mDiapersObj.SetActive(false);

            //预先销毁不需要的刚体，防止刚体抖动导致镜头抖动
            characterAnimator.runtimeAnimatorController = null;

            yield return new WaitForEndOfFrame();

            Rigidbody tBodyRigidbody = characterController.gameObject.GetComponent<Rigidbody>();
            if (tBodyRigidbody != null)
            {
                Destroy(tBodyRigidbody);
                tBodyRigidbody = null;
            }

            // The recorded scale is what PlayEnd restores.
            mRecordScale = dressController.mCharacterTrans.localScale;
            dressController.mCharacterTrans.localScale = Vector3.one;
            dressController.mCharacterRootTrans.localPosition = Vector3.zero;

            characterController.MakeCharacterFaceToCamera(mMainCamera.transform);


            // dressController's later calls, such as bib dressing and taps, act on this
            // controller.
            dressController.mCurCharacterController = characterController;

            //报请主控制器释放内存，
            delayLoadLevelSignal.Dispatch(false);

            // Waits for the scene transition before enabling animation.
            while (!mainController.SceneTranstionFinished)
            {
                yield return new WaitForEndOfFrame();
            }

            // From here Update's idle actions and the cloth reactions can run.
            characterAnimator.runtimeAnimatorController = targetAnimatorController;

            thinkBubbleTimeCount = Time.time + UnityEngine.Random.Range(8f, 12f);

            // Starts the first idle countdown.
            startLogic();
        }

        /// <summary>
        /// The camera eases to the category's preset position over one second.
        /// </summary>
        void OnDressupItemsCreateEvent(CocoUICategoryData pTargetData)
        {
            LeanTween.moveLocal(mMainCamera.gameObject, pTargetData.cameraPos, 1f).setEase(LeanTweenType.easeOutQuad);
        }

        /// <summary>
        /// DressupNext does nothing. DressupHome returns to the map after logging the event.
        /// DressUp_PintingDone repeats the save-or-close choice of processIdButton.
        /// </summary>
        void ProcessNameButtonClicked(string pName)
        {
            switch (pName)
            {
                case "DressupNext":

                    break;

                case "DressupHome":
                    gameData.ClickEnteySceneType = EnteySceneClickType.From_Other;
                    pluginManager.SceneBackToMapFlurry(curSceneID, String.Empty);
                    loadLevelSignal.Dispatch(GameSceneID.Map);
                    break;

                case "DressUp_PintingDone":
                    if (gameData.CanSavePainting)
                    {
                        StartCoroutine(savePainting());
                    }
                    else
                    {
                        mPaintingPop.SetActive(false);
                        startLogic();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns true only on the exact third call. By then quickStartLogic has cleared
        /// firstPlayDressup, and callers count only while that flag is set.
        /// </summary>
        private bool addClothNum()
        {
            DressClothNum++;
            if (DressClothNum == 3)
            {
                quickStartLogic();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ignored during the sequence. Otherwise it restarts the idle countdown, counts toward the
        /// first-play trigger, and may play a reaction.
        /// </summary>
        void ProcessAfterChangeClothEvent()
        {
            if (mCommonLogic) return;

            resetLogic();

            if (recordStateModel.firstPlayDressup)
            {
                if (addClothNum())
                    return;
            }

            // Skipped until the controller is assigned, and a running Like or DisLike is not
            // interrupted.
            if (characterAnimator == null || characterAnimator.runtimeAnimatorController == null) return;

            if (characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Like") || characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("DisLike"))
            {
                return;
            }

            // int Random.Range gives 0 to 99. Below 30 (30%) plays Like, 30 to 49 (20%) plays
            // DisLike, and the rest get no reaction. In every case idle actions pause for 2 to 3
            // seconds.
            int tIndex = UnityEngine.Random.Range(0, 100);

            if (tIndex < 30)
            {

                characterAnimator.Play("Like", 0, 0);

            }
            else if (tIndex < 50)
            {
                characterAnimator.Play("DisLike", 0, 0);
            }
            animDuration = Time.time + UnityEngine.Random.Range(2f, 3f);
        }

        /// <summary>
        /// Returns the point where the screen ray crosses the plane z = pZ. For a ray origin z of
        /// 1.3, direction z of -0.8 and pZ of 0.5, the factor is (0.5 - 1.3) / -0.8 = 1. A
        /// direction z of 0 has no crossing.
        /// </summary>
        private Vector3 GetWorldPos(Camera pCamera, Vector2 pScreenPos, float pZ)
        {
            Ray tRay = pCamera.ScreenPointToRay(pScreenPos);
            float tFactor = (pZ - tRay.origin.z) / tRay.direction.z;
            return tRay.GetPoint(tFactor);
        }

        /// <summary>
        /// Gives the worn meshes temporary colliders baked from their current pose and raycasts the
        /// tap. A hit on the object named head plays TapHead.
        /// </summary>
        void ProcessTapGesture(TapGesture pTapGesture)
        {

            if (mainController.IsUGUITouched) return;

            if (mCommonLogic) return;

            if (mPaintingPop.activeSelf) return;


            // The bake happens at unit scale so it does not carry the character scale into the
            // collider mesh. The old scale comes back before the raycast.
            Vector3 tOldScale = dressController.mCharacterTrans.localScale;


            dressController.mCharacterTrans.localScale = Vector3.one;

            List<MeshCollider> tAddedMC = new List<MeshCollider>();

            Dictionary<string, SkinnedMeshRenderer[]> tDic = dressController.mCurCharacterController.GetDressupSkinedMeshRendersDic;

            foreach (KeyValuePair<string, SkinnedMeshRenderer[]> tPair in tDic)
            {
                SkinnedMeshRenderer[] tSMRs = tPair.Value;

                for (int i = 0; i < tSMRs.Length; i++)
                {
                    SkinnedMeshRenderer tSMR = tSMRs[i];

                    if (tSMR == null)
                    {
                        continue;
                    }

                    MeshCollider tMC = tSMR.gameObject.GetComponent<MeshCollider>();

                    // Colliders added here are tracked so that only they are removed after the
                    // raycast.
                    if (tMC == null)
                    {
                        tMC = tSMR.gameObject.AddComponent<MeshCollider>();
                        tAddedMC.Add(tMC);
                    }
                    // The previous baked mesh is destroyed before a new bake replaces it.
                    Mesh tMC_Mesh = tMC.sharedMesh;
                    if (tMC_Mesh != null)
                    {
                        Destroy(tMC_Mesh);
                    }

                    tMC_Mesh = new Mesh();
                    tSMR.BakeMesh(tMC_Mesh);

                    tMC_Mesh.name = tSMR.sharedMesh.name;

                    tMC.sharedMesh = tMC_Mesh;
                }

            }

            dressController.mCharacterTrans.localScale = tOldScale;


            // The body capsule is disabled during the raycast so the ray reaches the mesh
            // colliders. Afterwards it returns to whatever state it had.
            CapsuleCollider tBodyCC = dressController.mCharacterTrans.GetComponent<CapsuleCollider>();
            bool tBodyCCEnabled = tBodyCC.enabled;
            tBodyCC.enabled = false;
            Ray tRay = mMainCamera.ScreenPointToRay(pTapGesture.Position);
            RaycastHit tRayHit;
            GameObject tTargetObj = null;
            // Uses the camera's culling mask as the layer mask, over at most 10000 units.
            if (Physics.Raycast(tRay, out tRayHit, 10000, mMainCamera.cullingMask))
            {
                tTargetObj = tRayHit.transform.gameObject;
            }
            tBodyCC.enabled = tBodyCCEnabled;

            if (tTargetObj != null)
            {
                Debug.LogWarning("Tapped Object : " + tTargetObj.name);
            }
            else
            {
                Debug.LogWarning("null !");
            }


            // Only colliders added during this tap are removed, with their baked mesh. Renderers
            // that already had a MeshCollider keep the newly baked mesh.
            foreach (MeshCollider mc in tAddedMC)
            {
                GameObject.Destroy(mc.sharedMesh);
                GameObject.Destroy(mc);
            }


            if (tTargetObj != null)
            {
                if (tTargetObj.name == "head")
                {
                    characterAnimator.Play("TapHead", 0, 0);
                }
            }

            // Any tap that gets this far restarts the idle countdown.
            resetLogic();
        }


        void ProcessDragGesture(DragGesture pDragGesture)
        {
            if (mainController.IsUGUITouched) return;

            // Depth value 0.3 less than the camera's world z, used as the z of the screen points
            // below.
            float tRoleZ = Camera.main.transform.position.z - 0.3f;

            switch (pDragGesture.Phase)
            {
                case ContinuousGesturePhase.Started:

                    isUGUITouched = mainController.IsUGUITouched;

                    // During the sequence a drag matters only once dragging is allowed. Touching
                    // the diaper collider swaps the head diaper for the loose one under the
                    // finger.
                    if (mCommonLogic)
                    {
                        if (mCommonLogicCanDrag)
                        {
                            foreach (var coll in CCCollider.GetComponents<GameItemIDColliderObject>(Camera.main, new Vector3(pDragGesture.Position.x, pDragGesture.Position.y, tRoleZ)))
                            {
                                if (coll.m_GameItemID == GameItemID.DressUp_Diapers)
                                {
                                    CocoAssetData tHairData = characterController.GetDressupStatusRef(AssetCategoryType.Basic_Hair);
                                    // The hair materials become opaque again as the diaper leaves
                                    // the head.
                                    for (int i = 1; i < tHairData.targetSMRs[0].materials.Length; i++)
                                    {
                                        tHairData.targetSMRs[0].materials[i].color = Color.white;
                                    }
                                    mDiapersObj.SetActive(false);
                                    mDropDiapersObj.SetActive(true);
                                    characterAnimator.Play("DropDiapers", 0, 0);
                                    mDropDiapersObj.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(pDragGesture.Position.x, pDragGesture.Position.y, tRoleZ));
                                    soundManager.PlaySound(new List<string>() { "1.09" }, SoundLayer.Main);
                                    GameObject.FindObjectOfType<GameDressupCommonLogicTip>().hideTip();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Outside the sequence the countdown stops. The drag rotates the character
                        // only when its first movement is more horizontal than vertical.
                        endLogic();
                        mIsDragRotating = Mathf.Abs(pDragGesture.DeltaMove.x) > Mathf.Abs(pDragGesture.DeltaMove.y);
                    }

                    break;
                case ContinuousGesturePhase.Updated:
                    if (!isUGUITouched)
                    {
                        if (mCommonLogic)
                        {
							if (mDropDiapersObj.activeSelf) {
								mDropDiapersObj.transform.position = Camera.main.ScreenToWorldPoint (new Vector3 (pDragGesture.Position.x, pDragGesture.Position.y, tRoleZ));
							}
                        }
                        else
                        {
                            if (mIsDragRotating)
                            {
                                // Turns 0.5 degrees per pixel, in the opposite sense: 40 pixels to
                                // the right gives -20 degrees about Y.
                                characterController.mCharacterTrans.Rotate(0, -pDragGesture.DeltaMove.x * 0.5f, 0);
                            }
                        }
                    }
                    break;
                case ContinuousGesturePhase.Ended:
                    
                    isUGUITouched = false;
                    // During the sequence, releasing with the loose diaper shown finishes it.
                    // Otherwise the idle countdown restarts.
                    if (mCommonLogic)
                    {
                        if (mCommonLogic && mDropDiapersObj.activeSelf)
                        {
                            StartCoroutine(endCommonLogic());
                        }
                    }
                    else
                    {
                        startLogic();
                    }
                    break;
                default:
                    break;
            }
        }

        void ProcessPinchGesture(PinchGesture pPinchGesture)
        {
            // Pinches are ignored for the whole sequence. Outside it, Started stops the countdown
            // and Ended restarts it.
            if (mCommonLogic) return;

            switch (pPinchGesture.Phase)
            {
                case ContinuousGesturePhase.Started:
                    isUGUITouched = mainController.IsUGUITouched;
                    endLogic();
                    break;
                case ContinuousGesturePhase.Updated:
                    if (!isUGUITouched)
                    {
                        Vector3 tPos = mMainCamera.transform.localPosition;
                        // Only z really changes, since x and y are pinned and z is clamped to 0.8
                        // to 1.4. The normalized direction has z about -0.81, so a Delta of 10 at
                        // 0.02 seconds moves z by about -0.13, for example from 1.3 to 1.17.
                        tPos -= mCameraMoveDir.normalized * pPinchGesture.Delta * Time.deltaTime * (-0.8f);
                        tPos.x = -0.16f;
                        tPos.z = Mathf.Clamp(tPos.z, 0.8f, 1.4f);
                        tPos.y = 0.49f;
                        mMainCamera.transform.localPosition = tPos;
                    }
                    break;
                case ContinuousGesturePhase.Ended:
                    isUGUITouched = false;
                    startLogic();
                    break;
                default:
                    break;

            }
        }

        public void SubscribeToBackButtonEvent()
        {
            // Paired with UnSubscribeFromBackButtonEvent, called from OnRegister and OnUnRegister.
            backButtonService.AddListener(this);
        }

        public void UnSubscribeFromBackButtonEvent()
        {
            backButtonService.RemoveListener(this);
        }

        /// <summary>
        /// Always returns true. With the painting popup open it saves or closes the popup;
        /// otherwise it returns to the map.
        /// </summary>
        public bool HandleBackButtonPress()
        {

            if (mPaintingPop.activeSelf)
            {
                if (gameData.CanSavePainting)
                {
                    StartCoroutine(savePainting());
                }
                else
                {
                    mPaintingPop.SetActive(false);
                    startLogic();
                }
                return true;
            }
            gameData.ClickEnteySceneType = EnteySceneClickType.From_Other;
            loadLevelSignal.Dispatch(GameSceneID.Map);
            return true;
        }

        /// <summary>
        /// The coroutine is started by name so PlayEnd can stop it by name. It does nothing if a
        /// countdown is already running or the painting popup is open.
        /// </summary>
        void startLogic()
        {
            if (mCommonLogicing) return;
            if (mPaintingPop.activeSelf) return;
            mOperating = false;
            mCommonLogicing = true;
            StartCoroutine("startCommonLogic");
        }

        void endLogic()
        {
            // The countdown loop sees this and ends, clearing mCommonLogicing so a later
            // startLogic can begin anew.
            mOperating = true;
        }

        void resetLogic()
        {
            // Moves the countdown start without starting a countdown.
            mStartTime = Time.time;
        }
        /// <summary>
        /// startLogic runs the coroutine up to its first yield, stamping mStartTime, and then this
        /// backdates it. At Time.time 100 that gives 40, and 40 + 60 equals 100, so the loop ends
        /// on the next frame. An already waiting countdown ends the same way.
        /// </summary>
        void quickStartLogic()
        {

            startLogic();
            mStartTime = Time.time - CommonLogicTime;
            recordStateModel.firstPlayDressup = false;
            mQuickStarted = true;
            Debug.LogError("quickStartLogic");
        }

        /// <summary>
        /// Waits until 60 seconds pass without endLogic. If endLogic came first it only clears
        /// mCommonLogicing. Otherwise it plays the whole sequence and leaves dragging enabled, so
        /// endCommonLogic must run before another countdown.
        /// </summary>
        IEnumerator startCommonLogic()
        {
            HideThinkBubblePopup();

            mStartTime = Time.time;

            while (mStartTime + CommonLogicTime >= Time.time && !mOperating)
            {
                yield return new WaitForEndOfFrame();
            }

            if (!mOperating)
            {
                mCommonLogic = true;
                mCommonLogicCanDrag = false;

                // The right panel slides out and the camera moves to the far end of the zoom
                // range.
                LeanTween.moveLocal(mRightPanel, new Vector3(485f, 0f, 0f), 0.5f);
                LeanTween.moveLocal(mMainCamera.gameObject, new Vector3(-0.16f, 0.49f, 1.4f), 1f).setEase(LeanTweenType.easeOutQuad);

                yield return new WaitForSeconds(1f);

                characterController.MakeCharacterFaceToCamera(mMainCamera.transform);

                yield return new WaitForSeconds(0.5f);

                if (mQuickStarted)
                {
                    mQuickStarted = false;
                    characterAnimator.Play("DisLike", 0, 0);
                    yield return new WaitForSeconds(3.3f);
                }

                characterAnimator.Play("CrawlDown", 0, 0);

                yield return new WaitForSeconds(1.5f);

                // The character crawls away to (0.95, -0.2, 0) over three seconds, and its clothes
                // are removed while it is away.
                LeanTween.moveLocal(characterController.transform.parent.gameObject, new Vector3(0.95f, -0.2f, 0f), 3f);

                yield return new WaitForSeconds(3f);

                characterController.RemoveAllCloth();
                while (!characterController.IsAllClothReady)
                {
                    yield return new WaitForEndOfFrame();
                }

                if (mDiapersObj != null)
                {
                    mDiapersObj.SetActive(true);
                }
                CocoAssetData tHairData = characterController.GetDressupStatusRef(AssetCategoryType.Basic_Hair);
                // Hair materials from index 1 become fully transparent while the diaper is on the
                // head.
                for (int i = 1; i < tHairData.targetSMRs[0].materials.Length; i++)
                {
                    tHairData.targetSMRs[0].materials[i].color = new Color(1f, 1f, 1f, 0f);
                }

                yield return new WaitForEndOfFrame();

                characterAnimator.Play("Crawl02", 0, 0);
                LeanTween.moveLocal(characterController.transform.parent.gameObject, Vector3.zero, 3f);

                yield return new WaitForSeconds(3f);

                characterAnimator.Play("CrawlUp", 0, 0);

                yield return new WaitForSeconds(2.2f);

                while (!characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                {
                    yield return new WaitForEndOfFrame();
                }

                // The diaper leaves the head during MakeFace and plays its own MakeFace animation.
                mDiapersObj.transform.parent = null;
                characterAnimator.Play("MakeFace", 0, 0);
                diapersAnimator.Play("MakeFace", 0, 0);
                yield return new WaitForSeconds(3f);

                while (!characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                {
                    yield return new WaitForEndOfFrame();
                }

                // Reattached once both animations return to Idle.
                mDiapersObj.transform.parent = mHeadBipTrans;

                // The hand slides in, the tip shows, and from here a drag on the diaper can start
                // the ending.
                LeanTween.moveLocalX(mHandTrans.parent.gameObject, 80f, 0.2f);
                yield return new WaitForSeconds(0.2f);
                GameObject.FindObjectOfType<GameDressupCommonLogicTip>().showTip();
                mCommonLogicCanDrag = true;

            }
            else
            {
                mCommonLogicing = false;
            }
        }

        /// <summary>
        /// Flies the loose diaper to the hand and takes it away. It then clears the worn bib
        /// record, rebuilds the current list, brings the panel back and starts a new countdown.
        /// </summary>
        IEnumerator endCommonLogic()
        {            

            LeanTween.move(mDropDiapersObj,mHandTrans.position, 0.5f);
            yield return new WaitForSeconds(0.5f);
            mDropDiapersObj.transform.parent = mHandTrans;
            LeanTween.moveLocalX(mHandTrans.parent.gameObject, -180f, 0.2f);
            yield return new WaitForSeconds(0.2f);
            mDropDiapersObj.transform.parent = null;
            mDropDiapersObj.SetActive(false);

            recordStateModel.CurBibAssetData = null;
            if (mCurCategoryData != null)
            {
                categoryButtonSelectSignal.Dispatch(mCurCategoryData);
            }

            LeanTween.moveLocal(mRightPanel, Vector3.zero, 0.5f);

            // The flags must be cleared before startLogic, which returns at once while
            // mCommonLogicing is true.
            mCommonLogicCanDrag = false;
            mCommonLogic = false;
            mCommonLogicing = false;
            startLogic();

        }

        //Take Image for Avatar
        IEnumerator TakeCharacterAvatarImage()
        {
            //Set to Front and Idle
            characterController.mCharacterTrans.localEulerAngles = Vector3.zero;

            // The character faces front in Idle so each avatar has the same pose.
            characterAnimator.Play("Idle", 0, 0);

            yield return new WaitForEndOfFrame();

            avatarCamera.gameObject.SetActive(true);

            avatarCamera.transform.SetParent(characterController.mCharacterTrans);

            avatarCamera.transform.localPosition = avatarCamPos;
            avatarCamera.transform.localEulerAngles = new Vector3(0f, -180f, 0);

            yield return new WaitForEndOfFrame();

            // Captures a square with alpha, then clears every pixel farther than cutAvatarDiameter
            // from the centre. With 95x95 and 50, pixel (0,0) is 4512.5 squared units away, above
            // 2500, so it is cleared. Pixel (47,10) is 1406.5 away and kept.
            Texture2D tTex = CaptureAlphaScreenBySize(avatarCamera, new Rect(0f, 0f, avatarImageSize.x, avatarImageSize.y));
            for (int i = 0; i < tTex.width; i++)
            {
                for (int j = 0; j < tTex.height; j++)
                {
                    if (Vector2.SqrMagnitude(new Vector2(tTex.width * 0.5f, tTex.height * 0.5f) - new Vector2(i, j)) > cutAvatarDiameter * cutAvatarDiameter)
                    {
                        Color tC = tTex.GetPixel(i, j);
                        tC.a = 0;
                        tTex.SetPixel(i, j, tC);
                    }
                }
            }

            // The image is saved under the current role's name, and the outfit record is saved
            // again.
            pluginManager.SaveTextureToPersistentDataPath(tTex, gameData.GetImageNameByRoleType(gameData.curRole));

            dressController.SaveMainCharacterClothRecord();
            yield return new WaitForEndOfFrame();

            // The camera is detached and switched off once the capture is saved.
            avatarCamera.transform.SetParent(null);
            avatarCamera.gameObject.SetActive(false);
        }


        /// <summary>
        /// Analytics events for the bib category, sent through pluginManager.
        /// </summary>
        private void RecordBibCategoryClickFlurry()
        {
            pluginManager.LogEvent("DU_Bilb_Category_Clicked");
        }

        private void RecordBibCompleteFlurry()
        {
            pluginManager.LogEvent("DU_Bilb_Completed");
        }

        private void RecordBibDeleteFlurry()
        {
            pluginManager.LogEvent("DU_Bilb_Deleted");
        }

        /// <summary>
        /// Shows only once its timer has passed. It picks a random asset from seven clothing types
        /// and puts its first image in the bubble, as a material or as a sprite, then pops the
        /// bubble in and hides it five seconds later.
        /// </summary>
        private void ShowThinkBubblePopup()
        {
            if (thinkBubbleTimeCount > Time.time) return;
            if (thinkBubbleIconImage == null)
            {
                thinkBubbleIconImage = thinkBubbleParent.transform.GetChild(0).GetChild(0).GetComponent<Image>();
            }

            // The next showing is scheduled before an asset is picked, so a pick with no image
            // path still waits the full 10 to 18 seconds.
            thinkBubbleTimeCount = Time.time + UnityEngine.Random.Range(10f, 18f);

            var tAssetArr = new List<AssetCategoryType>();
            tAssetArr.Add(AssetCategoryType.DU_Top);
            tAssetArr.Add(AssetCategoryType.DU_Bottom);
            tAssetArr.Add(AssetCategoryType.DU_Glasser);
            tAssetArr.Add(AssetCategoryType.DU_Hat);
            tAssetArr.Add(AssetCategoryType.DU_Ornament);
            tAssetArr.Add(AssetCategoryType.DU_Shoes);
            tAssetArr.Add(AssetCategoryType.DU_Suit);

            string tPath = string.Empty;
            bool tUsedMaterial = false;

            var tType = tAssetArr.GetRandomItem();

            var tCategoryHolder = cocoAssetsManager.GetTargetCategoryHolder(tType);
            if (tCategoryHolder != null)
            {
                var tAssetHolder = tCategoryHolder.assetsHolderList.GetRandomItem();
                if (tAssetHolder != null)
                {
                    tPath = tAssetHolder.imageHolderList[0].imagePath;
                    tUsedMaterial = tAssetHolder.iconChangeColor;
                }
            }

            if (string.IsNullOrEmpty(tPath))
                return;

            if (tUsedMaterial)
            {
                var tMaterial = Resources.Load(tPath, typeof(Material)) as Material;
                // The bubble gets its own copy of the loaded material.
                tMaterial = Material.Instantiate(tMaterial);
                thinkBubbleIconImage.material = tMaterial;
                thinkBubbleIconImage.sprite = null;
            }
            else
            {
                var tTexture = Resources.Load(tPath, typeof(Texture2D)) as Texture2D;
                // The sprite covers the whole texture with its pivot at the bottom-left, and the
                // image takes the texture's native size.
                var tSprite = Sprite.Create(tTexture, new Rect(0, 0, tTexture.width, tTexture.height), Vector2.zero);

                thinkBubbleIconImage.sprite = tSprite;
                thinkBubbleIconImage.material = null;
                thinkBubbleIconImage.SetNativeSize();
            }


            thinkBubbleParent.transform.localScale = Vector3.zero;

            // Pops in over 0.4 seconds. Invoke by method name hides the bubble after five seconds.
            LeanTween.scale(thinkBubbleParent, Vector3.one, 0.4f).setEase(LeanTweenType.easeOutBack);

            Invoke("HideThinkBubblePopup", 5f);

        }

        void HideThinkBubblePopup()
        {
            // Returns early without a bubble. Otherwise the bubble shrinks to zero over 0.4
            // seconds.
            if (thinkBubbleParent == null) return;

            LeanTween.scale(thinkBubbleParent, Vector3.zero, 0.4f).setEase(LeanTweenType.easeInBack);
        }
    }
}
