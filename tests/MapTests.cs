/*
 * Checks the map scene: its opening zoom, the first-flow stages, the zoom-out when returning from
 * a scene, and building taps that zoom in and load scenes. It also covers the popups that open on
 * return (rate us, race, invitation, role select), the store and the billing lock on Park, the
 * saved avatar and the map character's rest animations. Tests start through GameTest.Start, may
 * set record flags directly, and move between scenes with load and wait lines. They read back
 * scene ids, object activity, transforms and console lines.
 */
using System.IO;
using StandIns;
using TabTale.Zenmenia;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MapTests : GameTest
{
	[Fact]
	public void StartOpensTheMapAsFromTheCoverPageWithTheHandTipAndInputAfterTheZoom()
	{
		ConsoleHost.Start(DataPath);
		ConsoleHost.Wait(0.5f);
		Assert.Equal(GameSceneID.Map, Data.currentSceneId);
		Assert.Equal(GameSceneID.CoverPage, Data.lastSceneId);
		Assert.Equal(Vector3.one, Find("MapBuildings").transform.localScale);
		// A tap during the opening zoom is not acted on: 1.5 seconds later the map is still
		// current, and the dress-up hand tip shows.
		Run("click Map_DU", "wait 1.5");
		Assert.Equal(GameSceneID.Map, Data.currentSceneId);
		Assert.True(Active("DressupHandTip"));
	}

	[Fact]
	public void ReturningFromAnUnlockedSceneZoomsOutFromItsBuildingAndEndsPart1()
	{
		Start();
		Run("load Bath", "wait 1", "load Map");
		Assert.True(WaitFor(() => Active("MapBuildings"), 1));
		Transform tMap = Find("MapBuildings").transform;
		// Back from Bath, the map starts zoomed in on that building, scaled by 2.5 with offset
		// 685,-426. A second later it is back at the origin with scale 1.
		Assert.Equal(new Vector3(685f, -426f, 0f), tMap.localPosition);
		Assert.Equal(Vector3.one * 2.5f, tMap.localScale);
		Run("wait 1");
		Assert.Equal(Vector3.zero, tMap.localPosition);
		Assert.Equal(Vector3.one, tMap.localScale);
		Assert.False(Record.FirstFlowPart1);
		Assert.False(Active("DressupHandTip"));
	}

	[Fact]
	public void ReturningFromParkEndsPart1ThenPart2WithTheRolePopup()
	{
		Start();
		// The first return from Park ends only part 1. The second return ends the whole first flow
		// and opens role select.
		Run("load Park", "wait 1", "load Map", "wait 2");
		Assert.False(Record.FirstFlowPart1);
		Assert.True(Record.FirstFlow);
		Assert.False(Active("SelectRolePopView"));
		Run("load Park", "wait 1", "load Map", "wait 2");
		Assert.True(Active("SelectRolePopView"));
		Assert.False(Record.FirstFlow);
	}

	[Fact]
	public void RateUsOpensOnceARunAfterTheFirstFlowAndHoldsTheMapUntilClosed()
	{
		Start();
		Record.FirstFlow = false;
		// With the first flow done, a Bath, Feed and Bedroom round opens rate us. It holds the
		// map, so a dress-up tap loads nothing, until Later is tapped. The same round later in the
		// run does not open it again.
		Run("load Bath", "wait 1", "load Feed", "wait 1", "load Bedroom", "wait 1", "load Map", "wait 2");
		Assert.True(Active("RateUsPrefab"));
		Run("click Map_DU", "wait 1.5");
		Assert.Equal(GameSceneID.Map, Data.currentSceneId);
		Run("click Later", "wait 0.1", "click Map_Bath", "wait 1.5");
		Assert.Equal(GameSceneID.Bath, Data.currentSceneId);
		Run("load Feed", "wait 1", "load Bedroom", "wait 1", "load Map", "wait 2");
		Assert.False(Active("RateUsPrefab"));
	}

	[Fact]
	public void AfterTheFirstFlowARaceReturnOpensOneOfTheThreeRacePopups()
	{
		Start();
		Record.FirstFlow = false;
		Run("load Race", "wait 1", "load Map", "wait 2");
		// Active is the filter here, so exactly one of the three popups must be open.
		Assert.Single(new[] { "Race_ToBedroom_Popup", "Race_ToDoctor_Popup", "Race_ToShower_Popup" }, Active);
	}

	[Fact]
	public void BuildingTapsZoomInAndLoadTheirScenes()
	{
		Start();
		// At 0.9 seconds the map has reached its 2.5 zoom but Bath is not loaded yet. By 1.1
		// seconds Bath is current.
		Run("click ForParentButton", "click Map_Bath", "wait 0.9");
		Assert.Contains("[Publishing] for-parents page", Output.ToString());
		Assert.Equal(Vector3.one * 2.5f, Find("MapBuildings").transform.localScale);
		Run("wait 0.2");
		Assert.Equal(GameSceneID.Bath, Data.currentSceneId);
		Assert.Equal(EnteySceneClickType.From_Map_Click, Data.ClickEnteySceneType);

		// A race building tap goes through a choice popup. Entering Feed this way counts as
		// From_Other, not From_Map_Click.
		Run("load Map", "wait 2", "click Map_Race", "click race_to_feed", "wait 1.2");
		Assert.Equal(GameSceneID.Feed, Data.currentSceneId);
		Assert.Equal(EnteySceneClickType.From_Other, Data.ClickEnteySceneType);

		Run("load Map", "wait 2", "click HomeButton");
		Assert.Equal(GameSceneID.CoverPage, Data.currentSceneId);
	}

	[Fact]
	public void TheStorePausesTheMapUntilItClosesAndBillingAnswersUnpaid()
	{
		Start();
		bool tShown = false;
		Get<GameShowNormalStoreSignal>().AddListener(() => tShown = true);
		Run("click Map_Store", "click Map_DU", "wait 1.5");
		Assert.True(tShown);
		Assert.Equal(GameSceneID.Map, Data.currentSceneId);
		// Billing reports unlock_park as not paid, so Park stays locked. Once the store is closed,
		// a dress-up tap loads Dress again.
		Run("click Buy_Park", "click Close", "click Map_DU", "wait 1.5");
		Assert.Contains("[Billing] unlock_park: not paid", Output.ToString());
		Assert.True(Get<GameMainController>().IsSceneLocked(GameSceneID.Park));
		Assert.Equal(GameSceneID.Dress, Data.currentSceneId);
	}

	[Fact]
	public void TheAvatarIsSavedAt95AndARoleWithoutAPictureShowsItsIcon()
	{
		Start();
		Texture2D tSaved = new Texture2D(1, 1);
		tSaved.LoadImage(File.ReadAllBytes(Path.Combine(DataPath, "Avatar_Ada.png")));
		// On start, the avatar file is written 95 pixels wide. The map shows it at 95 by 95
		// instead of the role's icon texture.
		Assert.Equal(95, tSaved.width);
		Image tAvatar = Find("AvatarImage").GetComponent<Image>();
		Assert.Equal(new Vector2(95, 95), tAvatar.rectTransform.sizeDelta);
		Assert.NotSame(Resources.Load<Texture2D>("ico_1"), tAvatar.sprite.texture);

		// Kelly has no saved picture, so the avatar shows the ico_3 icon. Resources caches each
		// load by path and type, which is why Assert.Same can compare instances.
		Run("click Map_SelectRole", "click Role_Kelly", "wait 0.2");
		Assert.Equal(GameCharacterTypes.Kelly, Data.curRole);
		Assert.False(Active("SelectRolePopView"));
		Assert.Same(Resources.Load<Texture2D>("ico_3"), tAvatar.sprite.texture);
	}

	[Fact]
	public void TheDailyInvitationOpensOnceAfterPart1AndGoNowLoadsPark()
	{
		Start();
		Assert.False(Active("InvitationPrefab"));
		// After a dress-up round trip, the return to the map opens the invitation and marks it
		// shown.
		Run("click Map_DU", "wait 3", "click DressupHome", "wait 3");
		Assert.True(Active("InvitationPrefab"));
		Assert.True(Record.dailyInvitationShowed);
		Run("click GoNow", "wait 1.2");
		Assert.Equal(GameSceneID.Park, Data.currentSceneId);
	}

	[Fact]
	public void ParkStaysLockedAndGreyUntilBoughtAndThenInvitesNoMore()
	{
		Start();
		Image tPark = Find("Map_Park").GetComponent<Image>();
		// While Park is locked it is tinted with a red below 1, and an unlocked building stays
		// white.
		Assert.Equal(0.6705882f, tPark.color.r, 4);
		Assert.Equal(Color.white, Find("Map_Bath").GetComponent<Image>().color);
		// Marking the purchase unlocks Park and makes it white at once. With part 1 also ended, no
		// invitation opens, because Park is owned.
		Billing.MarkBoughtForTest("unlock_park");
		Assert.False(Get<GameMainController>().GetSceneIsLocked(GameSceneID.Park));
		Assert.Equal(Color.white, tPark.color);
		Record.FirstFlowPart1 = false;
		Run("wait 1.5");
		Assert.False(Active("InvitationPrefab"));
	}

	[Fact]
	public void TheMapCharacterPlaysRestAnimationsFromIdle()
	{
		Start();
		// From idle, the map character reaches the Blend Tree state within 30 seconds.
		Assert.True(WaitFor(() => State("Ada") == "Blend Tree", 30));
	}
}
