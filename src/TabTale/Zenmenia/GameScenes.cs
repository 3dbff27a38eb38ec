/*
 * Builds the game's scenes and prefabs in code. Register hands SceneManager one builder per scene
 * name and Resources one factory per resource path. Make and Ui create objects with their
 * components, and the Popup and NameButton helpers build on them. Each scene builder first creates
 * the objects the scene needs, then wires the scene manager's fields to them. BuildDress takes the
 * diaper prefab through Resources.Load on the "Dressup/Diapers" path that Register gives to
 * BuildDiapers.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TabTale.Zenmenia
{
	/// <summary>
	/// The Map and Dress scenes and the prefabs the code loads, in their plainest working form:
	/// only the objects and components the scripts find, look up or take in their fields, with
	/// blank art.
	/// </summary>
	public static class GameScenes
	{
		/// <summary>
		/// Scene keys are the enum names from ToString, so GameSceneID.Map gives "Map". Each
		/// resource factory takes no arguments and returns a new root object.
		/// </summary>
		public static void Register()
		{
			SceneManager.RegisterBuilder(GameSceneID.Map.ToString(), BuildMap);
			SceneManager.RegisterBuilder(GameSceneID.Dress.ToString(), BuildDress);

			Resources.Register("Characters/Baby", BuildCharacter);
			Resources.Register("Dressup/Diapers", BuildDiapers);
			Resources.Register("Dressup/Dressup_Category_button", () => Ui("Dressup_Category_button", null, typeof(Image), typeof(Button), typeof(UICategoryButton)));
			Resources.Register("Dressup/Dressup_Item_button", () => Ui("Dressup_Item_button", null, typeof(Image), typeof(Button), typeof(UICategoryItemButton)));
			Resources.Register("Dressup/Dressup_Bib_button", () =>
			{
				// Unlike the category and item buttons, the bib button shows a RawImage and has a
				// child "Delete" button of its own.
				GameObject tButton = Ui("Dressup_Bib_button", null, typeof(RawImage), typeof(Button), typeof(BibItemButton));
				Ui("Delete", tButton, typeof(Image), typeof(Button));
				return tButton;
			});

			// SelectRolePopView strips "Role_" from these names and parses the rest as
			// GameCharacterTypes, so each name after "Role_" must match a member of that enum.
			// "Close" fails the parse and only closes the popup.
			Resources.Register("SelectRolePopView", () => Popup<SelectRolePopView>("SelectRolePopView", "Role_Ada", "Role_Bella", "Role_Kelly", "Role_Regina", "Close"));
			// Each race popup is a plain GamePopupView, so pressing either its Close or its go
			// button closes it. The go button's name is the second argument.
			Resources.Register("Map/Race_ToBedroom_Popup", () => RacePopup("Race_ToBedroom_Popup", "race_to_bedroom"));
			Resources.Register("Map/Race_ToDoctor_Popup", () => RacePopup("Race_ToDoctor_Popup", "race_to_Doctor"));
			Resources.Register("Map/Race_ToShower_Popup", () => RacePopup("Race_ToShower_Popup", "race_to_bathroom"));
			Resources.Register("Map/Race_ToFeed_Popup", () => RacePopup("Race_ToFeed_Popup", "race_to_feed"));
			// NormalStoreView parses "Park" from "Buy_Park" as GameSceneID.Park and asks billing
			// for that scene's product. "Close" closes the store.
			Resources.Register("Store/NormalStorePrefab", () => Popup<NormalStoreView>("NormalStorePrefab", "Buy_Park", "Close"));
			// InvitationView dispatches its signal only for "GoNow". "Close", like "GoNow", closes
			// the popup.
			Resources.Register("Commons/InvitationPrefab", () => Popup<InvitationView>("InvitationPrefab", "GoNow", "Close"));
			Resources.Register("Commons/RateUsPrefab", () => Popup<RateUsView>("RateUsPrefab", "Rate", "Later"));
		}

		/// <summary>
		/// The GameObject constructor adds the listed types in order. SetParent with false keeps
		/// the new object's local position at zero under the parent. A null parent leaves the
		/// object at the scene root.
		/// </summary>
		static GameObject Make(string pName, GameObject pParent, params Type[] pTypes)
		{
			GameObject tObj = new GameObject(pName, pTypes);
			if (pParent != null) tObj.transform.SetParent(pParent.transform, false);
			return tObj;
		}

		/// <summary>
		/// Puts RectTransform first in the list, so it replaces the plain Transform before the UI
		/// components are added. With no extra types the result is a bare rect, which these
		/// builders use as a container.
		/// </summary>
		static GameObject Ui(string pName, GameObject pParent, params Type[] pTypes)
		{
			return Make(pName, pParent, pTypes.Prepend(typeof(RectTransform)).ToArray());
		}

		/// <summary>
		/// The button's object name is the only thing that sets one name button apart from another.
		/// </summary>
		static GameObject NameButton(string pName, GameObject pParent)
		{
			return Ui(pName, pParent, typeof(Image), typeof(Button), typeof(GameCommonNameButton));
		}

		/// <summary>
		/// Each call makes a new controller with only its name set, so the Map manager, the Dress
		/// manager and every diaper get separate instances.
		/// </summary>
		static RuntimeAnimatorController Animations()
		{
			return new RuntimeAnimatorController { name = "BabyAnimations" };
		}

		/// <summary>
		/// Each name in pButtons becomes a child with Image and Button. GamePopupView.OnRegister
		/// finds those buttons with GetComponentsInChildren and passes the name to OnButton.
		/// </summary>
		static GameObject Popup<T>(string pName, params string[] pButtons) where T : GamePopupView
		{
			GameObject tPopup = Ui(pName, null, typeof(Image), typeof(T));
			foreach (string tButton in pButtons) Ui(tButton, tPopup, typeof(Image), typeof(Button));
			return tPopup;
		}

		static GameObject RacePopup(string pName, string pGoButton)
		{
			GameObject tPopup = Popup<GamePopupView>(pName, "Close");
			NameButton(pGoButton, tPopup);
			return tPopup;
		}

		static void BuildMap()
		{
			Make("EventSystem", null, typeof(EventSystem));
			GameObject tCanvas = Ui("Canvas", null);
			GameObject tBuildings = Ui("MapBuildings", tCanvas, typeof(Image), typeof(MapDragPinchView));
			// Pairs each building's object name with the scene id that its
			// MapSceneLockViewController receives. For example, "Map_Kitchen" gets
			// GameSceneID.Feed.
			var tScenes = new[] {
				("Map_DU", GameSceneID.Dress), ("Map_Photo", GameSceneID.PhotoStudio), ("Map_Kitchen", GameSceneID.Feed),
				("Map_Park", GameSceneID.Park), ("Map_Race", GameSceneID.Race), ("Map_Bath", GameSceneID.Bath),
				("Map_Bedroom", GameSceneID.Bedroom), ("Map_Doctor", GameSceneID.Clinic) };
			foreach (var (tName, tSceneId) in tScenes)
			{
				GameObject tBuilding = NameButton(tName, tBuildings);
				tBuilding.AddComponent<MapSceneLockViewController>().mSceneId = tSceneId;
			}

			// GameObject.Find only returns active objects and takes the first name match, so this
			// lookup depends on the buildings above being active and uniquely named.
			GameObject tDress = GameObject.Find("Map_DU");
			MapHauteUVAnimation tHaute = tDress.AddComponent<MapHauteUVAnimation>();
			tHaute.MeshFirst = Make("HauteMeshFirst", tDress, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
			tHaute.MeshSecond = Make("HauteMeshSecond", tDress, typeof(MeshRenderer)).GetComponent<MeshRenderer>();

			GameObject tBath = GameObject.Find("Map_Bath");
			tBath.AddComponent<MapSpaUVAnimation>().spaMeshRenderer = Make("SpaMesh", tBath, typeof(MeshRenderer)).GetComponent<MeshRenderer>();

			GameObject tPark = GameObject.Find("Map_Park");
			// The timer is a child of the park button. hideTrans holds the timer's transform.
			GameObject tTimer = Ui("DailyTimer", tPark, typeof(Image));
			MapDailyTimer tDaily = tPark.AddComponent<MapDailyTimer>();
			tDaily.timeUIText = Ui("TimeText", tTimer, typeof(Text)).GetComponent<Text>();
			tDaily.hideTrans = new[] { tTimer.transform };

			NameButton("HomeButton", tCanvas);
			NameButton("ForParentButton", tCanvas);
			NameButton("Map_Store", tCanvas);
			// Kept so that the avatar image is created under the select-role button.
			GameObject tSelectRole = NameButton("Map_SelectRole", tCanvas);

			GameObject tCamera = Make("AvatarCamera", null, typeof(Camera));
			tCamera.SetActive(false);

			// Unity runs Awake while AddComponent happens on an active object, which is before
			// these field assignments. The manager can therefore rely on these fields only after
			// Awake.
			GameMapSceneManager tManager = Make("GameMapSceneManager", null, typeof(GameMapSceneManager)).GetComponent<GameMapSceneManager>();
			tManager.mapBuildingParent = tBuildings;
			tManager.avatarImage = Ui("AvatarImage", tSelectRole, typeof(Image)).GetComponent<Image>();
			tManager.avatarCamera = tCamera.GetComponent<Camera>();
			tManager.mDressupHandTip = Ui("DressupHandTip", tCanvas, typeof(Image));
			tManager.targetAnimatorController = Animations();
		}

		static void BuildDress()
		{
			Make("EventSystem", null, typeof(EventSystem));
			Ui("Bg", Ui("Canvas_SceneBg_Texture", null), typeof(RawImage));
			// The tag lets Camera.main find this camera.
			Make("Main Camera", null, typeof(Camera)).tag = "MainCamera";

			GameObject tCanvas = Ui("Canvas", null);
			GameObject tRightPanel = Ui("RightPanel", tCanvas);
			// With 160×160 cells and 20 units of vertical spacing, each row of category buttons
			// takes 180 units.
			GameObject tCategoryGrid = Ui("Gride - BigCategory", Ui("CategoryScroll", tRightPanel, typeof(ScrollRect)), typeof(GridLayoutGroup));
			tCategoryGrid.GetComponent<GridLayoutGroup>().cellSize = new Vector2(160, 160);
			tCategoryGrid.GetComponent<GridLayoutGroup>().spacing = new Vector2(0, 20);
			// The grid's parent is CategoryScroll. Making the grid that ScrollRect's content means
			// scrolling moves the grid.
			tCategoryGrid.transform.parent.GetComponent<ScrollRect>().content = (RectTransform)tCategoryGrid.transform;
			GameObject tItemGrid = Ui("Gride_CategoryItems", Ui("ItemScroll", tRightPanel, typeof(ScrollRect)), typeof(GridLayoutGroup));
			tItemGrid.GetComponent<GridLayoutGroup>().constraintCount = 2;

			NameButton("DressupHome", tCanvas);
			GameObject tHand = Ui("Hand", Ui("HandParent", tCanvas), typeof(Image));
			// The offset goes on HandParent, so the hand's own local position stays zero, relative
			// to a point 180 units left of the canvas centre.
			tHand.transform.parent.localPosition = new Vector3(-180f, 0f, 0f);
			GameObject tBubble = Ui("ThinkBubble", tCanvas);
			Ui("Icon", Ui("Bubble", tBubble, typeof(Image)), typeof(Image));

			// The painting popup holds the paint surface with BibPainterView and a done button
			// that carries the DressUp_PintingDone id.
			GameObject tPaintingPop = Ui("PaintingPop", tCanvas, typeof(Image));
			Ui("PaintingCanvas", tPaintingPop, typeof(RawImage), typeof(BibPainterView));
			Ui("DressUp_PintingDone", tPaintingPop, typeof(Image), typeof(Button), typeof(GameCommonIdButton))
				.GetComponent<GameCommonIdButton>().buttonId = GameButtonID.DressUp_PintingDone;
			// The popup is hidden only after its children exist, so their components have already
			// run Awake.
			tPaintingPop.SetActive(false);
			GameObject tPaintingSavePop = Ui("PaintingSavePop", tCanvas, typeof(Image));
			tPaintingSavePop.SetActive(false);

			// The tip is a child of the logic-tip object. showTip and hideTip switch it on and
			// off, and it starts hidden.
			GameDressupCommonLogicTip tTip = Ui("CommonLogicTip", tCanvas, typeof(GameDressupCommonLogicTip)).GetComponent<GameDressupCommonLogicTip>();
			tTip.tip = Ui("Tip", tTip.gameObject, typeof(Image));
			tTip.tip.SetActive(false);

			GameObject tDropDiapers = Make("DropDiapers", null, typeof(MeshRenderer));
			tDropDiapers.SetActive(false);
			// SendMessage delivers the recognizers' OnTap, OnDrag and OnPinch messages to every
			// component on this object, so the forwarder has to sit beside the recognizers to
			// receive them.
			Make("Gestures", null, typeof(TapRecognizer), typeof(DragRecognizer), typeof(PinchRecognizer), typeof(GestureSignalForwarder));

			GameObject tAvatarCamera = Make("AvatarCamera", null, typeof(Camera));
			tAvatarCamera.SetActive(false);

			// As in BuildMap, the fields below are assigned after the manager's Awake has run.
			GameDressupSceneManager tManager = Make("GameDressupSceneManager", null, typeof(GameDressupSceneManager)).GetComponent<GameDressupSceneManager>();
			tManager.targetAnimatorController = Animations();
			// This loads the object registered under "Dressup/Diapers" in Register.
			tManager.mDiapersPrefab = Resources.Load<GameObject>("Dressup/Diapers");
			tManager.mDropDiapersObj = tDropDiapers;
			tManager.mPaintingPop = tPaintingPop;
			tManager.mPaintingSavePop = tPaintingSavePop;
			tManager.mTestRenderer = Make("BibPreview", null, typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>();
			tManager.mBibTextureCamera = Make("BibTextureCamera", null, typeof(Camera)).GetComponent<Camera>();
			tManager.mBibIconCamera = Make("BibIconCamera", null, typeof(Camera)).GetComponent<Camera>();
			tManager.mTestImage = Ui("BibTestImage", tCanvas, typeof(RawImage)).GetComponent<RawImage>();
			tManager.mRightPanel = tRightPanel;
			tManager.mHandTrans = tHand.transform;
			tManager.avatarCamera = tAvatarCamera.GetComponent<Camera>();
			tManager.thinkBubbleParent = tBubble;
		}

		/// <summary>
		/// The baby: head bone 0.3 up with the head mesh on it and the hair above, the body below,
		/// a body capsule, and the animator the scenes give their controller to.
		/// </summary>
		static GameObject BuildCharacter()
		{
			GameObject tBaby = Make("Baby", null, typeof(Animator), typeof(Rigidbody), typeof(CapsuleCollider), typeof(GameCharacterController));
			CapsuleCollider tCapsule = tBaby.GetComponent<CapsuleCollider>();
			// A capsule of height 0.6 centred at 0.25 spans y −0.05 to 0.55, which covers the body
			// at 0.05 and the hair at 0.5.
			tCapsule.center = new Vector3(0f, 0.25f, 0f);
			tCapsule.radius = 0.2f;
			tCapsule.height = 0.6f;
			GameObject tHeadBone = Make("Bip001 Head", tBaby);
			// Because the head and hair hang under this bone, they follow it. The head sits at y
			// 0.3 and the hair at 0.3 + 0.2 = 0.5.
			tHeadBone.transform.localPosition = new Vector3(0f, 0.3f, 0f);

			GameCharacterController tController = tBaby.GetComponent<GameCharacterController>();
			tController.headRenderer = Part("head", tHeadBone, Vector3.zero, Vector3.one * 0.36f);
			tController.hairRenderer = Part("hair", tHeadBone, new Vector3(0f, 0.2f, 0f), new Vector3(0.3f, 0.08f, 0.3f));
			// Hair is the only part given two material slots.
			tController.hairRenderer.materials = new[] { new Material(), new Material() };
			tController.bodyRenderer = Part("body", tBaby, new Vector3(0f, 0.05f, 0f), new Vector3(0.3f, 0.2f, 0.2f));
			return tBaby;
		}

		static SkinnedMeshRenderer Part(string pName, GameObject pParent, Vector3 pPos, Vector3 pSize)
		{
			GameObject tPart = Make(pName, pParent, typeof(SkinnedMeshRenderer));
			tPart.transform.localPosition = pPos;
			SkinnedMeshRenderer tSMR = tPart.GetComponent<SkinnedMeshRenderer>();
			// Bounds takes a full size, not a half size. A size of 0.36 spans ±0.18 around the
			// part's origin, so the head covers y 0.12 to 0.48 under the baby.
			tSMR.sharedMesh = new Mesh { name = pName, bounds = new Bounds(Vector3.zero, pSize) };
			return tSMR;
		}

		static GameObject BuildDiapers()
		{
			// The box collider gives raycasts something to hit. The diaper has no Rigidbody, so
			// hit.transform is the diaper itself, and CCCollider.GetComponents finds
			// GameItemIDColliderObject there with DressUp_Diapers.
			GameObject tDiapers = Make("Diapers", null, typeof(BoxCollider), typeof(Animator), typeof(GameItemIDColliderObject));
			tDiapers.GetComponent<BoxCollider>().size = Vector3.one * 0.2f;
			tDiapers.GetComponent<Animator>().runtimeAnimatorController = Animations();
			tDiapers.GetComponent<GameItemIDColliderObject>().m_GameItemID = GameItemID.DressUp_Diapers;
			return tDiapers;
		}
	}
}
