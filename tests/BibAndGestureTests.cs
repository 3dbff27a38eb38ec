/*
 * Checks the dress-up scene's bib painter and its touch gestures through ConsoleHost script lines,
 * reading back record state, saved files, animator states and captured console output. Each test
 * starts in the dress scene through GameTest.StartInDress. The painter tests share SaveABib, which
 * paints one stroke, confirms it and returns the only saved bib. The gesture tests feed the tap
 * and drag recognizers directly or through tap, drag and pinch lines, then check what the
 * character and camera did.
 */
using System.Linq;
using System.IO;
using TabTale.Zenmenia;
using UnityEngine;
using Xunit;

public class BibAndGestureTests : GameTest
{
	/// <summary>
	/// Opening the painter must already clear FirstOpenBib. The 1.5-second wait lets the save
	/// finish, and Assert.Single fails unless exactly one bib model was recorded.
	/// </summary>
	BibAssetData SaveABib()
	{
		StartInDress();
		Run("click DU_Bib");
		Assert.True(Active("PaintingPop"));
		Assert.False(Record.FirstOpenBib);
		Run("uidrag PaintingCanvas 100 100 50 0", "click DressUp_PintingDone", "wait 1.5");
		return Assert.Single(Record.getBibModels());
	}

	[Fact]
	public void SavingAPaintedBibWritesItsPicturesAndWearsAndListsIt()
	{
		BibAssetData tBib = SaveABib();
		Assert.False(Active("PaintingPop"));
		Assert.StartsWith("Icon_", Path.GetFileName(tBib.mIconPath));
		Assert.True(File.Exists(tBib.mIconPath));
		Assert.True(File.Exists(tBib.mTexturePath));
		Assert.Equal(tBib.mIconPath, Record.CurBibAssetData.mIconPath);
		// The worn bib's texture is the saved painting, so its width equals the screen width.
		Assert.Equal(Screen.width, Find("bib").GetComponent<SkinnedMeshRenderer>().materials[0].mainTexture.width);
		Assert.Single(Find("Gride_CategoryItems").transform.GetChildren());
		Assert.Contains("[Analytics] DU_Bilb_Completed", Output.ToString());
	}

	[Fact]
	public void DeletingTheWornBibTakesItOffAndOutOfTheList()
	{
		SaveABib();
		Run("click Delete", "wait 0.3");
		Assert.Empty(Record.getBibModels());
		Assert.Null(Record.CurBibAssetData);
		Assert.False(Active("bib"));
		Assert.Empty(Find("Gride_CategoryItems").transform.GetChildren());
	}

	[Fact]
	public void BackWithTheUnpaintedPainterOnlyClosesItThenBackGoesToTheMap()
	{
		StartInDress();
		Run("click DU_Bib", "back");
		Assert.False(Active("PaintingPop"));
		Assert.Empty(Record.getBibModels());
		Assert.Equal(GameSceneID.Dress, Data.currentSceneId);
		Run("back");
		Assert.Equal(GameSceneID.Map, Data.currentSceneId);
		Assert.Equal(EnteySceneClickType.From_Other, Data.ClickEnteySceneType);
	}

	[Fact]
	public void ATapOnTheHeadPlaysTapHeadAndATapBesideFindsNothing()
	{
		StartInDress();
		TapRecognizer.Feed(new Vector2(160, 120));
		// The collider meshes are read after the tap is fed but before its frame runs. Once that
		// frame has run, every one must compare equal to null, so the meshes baked for the tap are
		// destroyed after it is handled.
		Mesh[] tBaked = Character.GetComponentsInChildren<MeshCollider>().Select(pCollider => pCollider.sharedMesh).ToArray();
		ConsoleHost.Frames(1);
		Assert.NotEmpty(tBaked);
		Assert.All(tBaked, pMesh => Assert.True(pMesh == null));
		Assert.Contains("Tapped Object : head", Output.ToString());
		Assert.Equal("TapHead", State("Ada"));
		Run("tap 10 10");
		// A tap at 10,10 misses the character, and the game reports this with a line containing
		// "null !".
		Assert.Contains("null !", Output.ToString());
	}

	[Fact]
	public void OnlyAMostlyLevelDragTurnsTheBabyAndPinchKeepsTheCameraInRange()
	{
		StartInDress();
		float tY = Character.localEulerAngles.y;
		// A mostly vertical drag of 10 across and 80 down leaves the angle unchanged. A mostly
		// level drag of 80 across and 10 down turns it to (y + 320) mod 360, which is 40 degrees
		// back.
		Run("drag 100 100 10 80");
		Assert.Equal(tY, Character.localEulerAngles.y, 2);
		Run("drag 100 100 80 10");
		Assert.Equal((tY + 320f) % 360f, Character.localEulerAngles.y, 1);
		foreach (ContinuousGesturePhase tPhase in new[] { ContinuousGesturePhase.Started, ContinuousGesturePhase.Updated, ContinuousGesturePhase.Ended })
		{
			// The pointer is flagged as over UI before each phase, so the whole drag is ignored
			// and the angle stays where the previous drag left it.
			Host.PointerOverUI = true;
			DragRecognizer.Feed(tPhase, new Vector2(100, 100), new Vector2(80, 0));
			ConsoleHost.Frames(1);
		}
		Assert.Equal((tY + 320f) % 360f, Character.localEulerAngles.y, 1);
		// Pinches far past the range clamp the camera depth: a large positive pinch stops at 0.8
		// and a large negative one at 1.4.
		Run("pinch 1000");
		Assert.Equal(0.8f, Camera.main.transform.localPosition.z, 3);
		Run("pinch -1000");
		Assert.Equal(1.4f, Camera.main.transform.localPosition.z, 3);
	}

	[Fact]
	public void AfterAMinuteIdleTheBabyCrawlsOutInADiaperAndDraggingItOffEndsTheSequence()
	{
		// This is not the first session, so the idle sequence waits a full minute. At 59 seconds
		// the top is still on, and the crawl starts within 3 more.
		StartInDress(false);
		Run("click Top_001", "wait 59");
		Assert.True(Active("top_001"));
		Assert.True(WaitFor(() => State("Ada") == "CrawlDown", 3));
		Assert.True(WaitFor(() => Active("Tip"), 20));
		Assert.False(Active("top_001"));
		SkinnedMeshRenderer tHair = Find("hair").GetComponent<SkinnedMeshRenderer>();
		Assert.Equal(0f, tHair.materials[1].color.a);
		Assert.True(Active("Diapers(Clone)"));

		// Dragging from the tip's point takes the diaper off. A sound plays, the hair alpha
		// returns to 1, the tip and the diaper go, and the crawl comes back only after another
		// idle minute, within 62 seconds.
		Run("drag 137 86 10 10");
		Assert.Contains("[Audio] plays 1.09", Output.ToString());
		Assert.Equal(1f, tHair.materials[1].color.a);
		Assert.False(Active("Tip"));
		Assert.False(Active("Diapers(Clone)"));
		Run("wait 1");
		Assert.False(Active("DropDiapers"));
		Assert.True(WaitFor(() => State("Ada") == "CrawlDown", 62));
	}
}
