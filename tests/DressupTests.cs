/*
 * Drives the dress-up scene from the map through ConsoleHost lines. It checks the category and
 * item grids, worn clothes and how they are saved per role, the baby's reactions and idle
 * sequence, the think bubble, and the return to the map with the avatar saved first. Items lists
 * the item grid's children by name, in order, for comparison with the expected lists.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TabTale.Zenmenia;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DressupTests : GameTest
{
	static string[] Items() { return Find("Gride_CategoryItems").transform.GetChildren().Select(t => t.name).ToArray(); }

	[Fact]
	public void EnteringBuildsTheCategoriesAndTheCharacterBeforeTheTransitionEnds()
	{
		Start();
		List<string> tLog = new List<string>();
		// Each delayed-load dispatch logs its flag together with whether the transition has
		// finished. The expected log shows a true dispatch, then a false one, both before the
		// transition ends.
		Get<GameDelayLoadLevelSignal>().AddListener(pDelay => tLog.Add(pDelay + " " + Get<GameMainController>().SceneTranstionFinished));
		Run("click Map_DU", "wait 2");
		Assert.Equal(new[] { "True False", "False False" }, tLog);
		Assert.True(Get<GameMainController>().SceneTranstionFinished);
		Assert.Equal(new[] { "DU_Top", "DU_Bottom", "DU_Hat", "DU_Shoes", "DU_Bib" }, Find("Gride - BigCategory").transform.GetChildren().Select(t => t.name));
		Assert.Equal(new[] { "Top_002", "Top_001", "Top_003" }, Items());
		Assert.InRange(Character.localEulerAngles.y, 352f, 354f);
	}

	[Fact]
	public void ACategoryRebuildsItsItemsForThisSceneAndMovesTheCamera()
	{
		StartInDress();
		GameObject tOld = Find("Top_002");
		Run("click DU_Hat", "wait 1.1");
		Assert.Equal(new[] { "Hat_001" }, Items());
		// Compared the Unity way: the old item objects are destroyed when a category rebuilds its
		// grid.
		Assert.True(tOld == null);
		Assert.Equal(new Vector3(-0.15f, 0.55f, 1f), Camera.main.transform.localPosition);
		Assert.Equal(700f, ((RectTransform)Find("Gride_CategoryItems").transform).sizeDelta.y);
	}

	[Fact]
	public void AnItemIsWornSavedForTheRoleAndWornAgainNextTime()
	{
		StartInDress();
		int tChanges = 0;
		Data.changedClothSignal.AddListener(() => tChanges++);
		Run("click Top_001");
		Assert.True(Active("top_001"));
		Assert.Equal(1, tChanges);
		Run("click DressupHome", "wait 1");
		Assert.Equal(new[] { "Top_001" }, Record.GetRoleClothes(GameCharacterTypes.Ada));
		// Starting again in the same data folder reloads the saved record, so the top must be worn
		// again within a second without any click.
		ConsoleHost.Start(DataPath);
		Assert.True(WaitFor(() => Active("top_001"), 1));
	}

	[Fact]
	public void ChangesPlayLikeOrDisLike()
	{
		StartInDress(false);
		HashSet<string> tSeen = new HashSet<string>();
		for (int i = 0; i < 12; i++)
		{
			// i % 3 + 1 runs 1, 2, 3, 1, and so on, so each click changes to a different top. Over
			// twelve changes, both Like and DisLike must show at least once.
			Run("click Top_00" + (i % 3 + 1));
			tSeen.Add(State("Ada"));
			Run("wait 1");
		}
		Assert.Contains("Like", tSeen);
		Assert.Contains("DisLike", tSeen);
	}

	[Fact]
	public void TheThirdChangeOfTheFirstSessionStartsTheIdleSequenceAtOnce()
	{
		StartInDress();
		// In the first session, three changes in a row clear firstPlayDressup. The crawl then
		// follows the reaction within seconds instead of after the idle minute.
		Run("click Top_001", "click Top_002", "click Top_003");
		Assert.False(Record.firstPlayDressup);
		Assert.True(WaitFor(() => State("Ada") == "DisLike", 2));
		Assert.True(WaitFor(() => State("Ada") == "CrawlDown", 4));
	}

	[Fact]
	public void TheThinkBubbleShowsAnItemIconForFiveSecondsAndPlayAnimPlaysAState()
	{
		StartInDress();
		Transform tBubble = Find("ThinkBubble").transform;
		Assert.True(WaitFor(() => tBubble.localScale == Vector3.one, 20));
		Image tIcon = Find("Icon").GetComponent<Image>();
		// The icon may be shown either by a sprite or by a material, so either one passes.
		Assert.True(tIcon.sprite != null || tIcon.material != null);
		Run("wait 5.5");
		Assert.Equal(Vector3.zero, tBubble.localScale);
		Data.playAnimSignal.Dispatch("MakeFace");
		Assert.Equal("MakeFace", State("Ada"));
	}

	[Fact]
	public void LeavingSavesTheAvatarBeforeTheSceneGoesAndTheMapZoomsOutFromDressUp()
	{
		StartInDress();
		string tAvatar = Path.Combine(DataPath, "Avatar_Ada.png");
		File.Delete(tAvatar);
		Run("click DressupHome");
		Assert.Equal(EnteySceneClickType.From_Other, Data.ClickEnteySceneType);
		// The avatar must be written within a quarter second while the dress scene's manager still
		// exists, which proves it is saved before that scene is unloaded.
		Assert.True(WaitFor(() => File.Exists(tAvatar), 0.25f));
		Assert.True(Active("GameDressupSceneManager"));
		Assert.True(WaitFor(() => Active("MapBuildings"), 1));
		Assert.Equal(new Vector3(841f, 181f, 0f), Find("MapBuildings").transform.localPosition);
		Assert.Contains("[Analytics] Dress_Back_To_Map", Output.ToString());
	}
}
