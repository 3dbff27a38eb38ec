/*
 * Checks widgets on the map: the daily invitation timer, drag and scroll on the map, the scrolling
 * UV textures, the received request view, and the cloning and printing of cinema episode data.
 * Most tests start the game and set record fields directly to reach each case. The request view
 * test builds its own view with Host.Build and separate objects.
 */
using System;
using System.Collections.Generic;
using StandIns;
using TabTale;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MapWidgetTests : GameTest
{
	[Fact]
	public void TheDailyTimerCountsDownWhileParkIsLockedThenCountsAnInvitationAndHides()
	{
		Start();
		Record.dailyInvitationShowed = true;
		int tCount = Record.dailyInvitationCount;
		Run("load Bath", "wait 1", "load Map", "wait 1.5");
		// The invitation has been shown and Park is locked, so the timer reads hh:mm:ss. Setting
		// the reset time to now makes it expire within 1.1 seconds, which hides it and counts one
		// more invitation.
		Assert.Matches(@"^\d\d:\d\d:\d\d$", Find("TimeText").GetComponent<Text>().text);
		Record.dailyResetTime = DateTime.Now;
		Run("wait 1.1");
		Assert.False(Active("DailyTimer"));
		Assert.Equal(tCount + 1, Record.dailyInvitationCount);
		// Park bought before the reset: the timer hides, and no invitation is counted.
		Record.dailyInvitationShowed = true;
		Run("load Bath", "wait 1", "load Map", "wait 1.5");
		Assert.True(Active("DailyTimer"));
		Billing.MarkBoughtForTest("unlock_park");
		Run("wait 1.1");
		Assert.False(Active("DailyTimer"));
		Assert.Equal(tCount + 1, Record.dailyInvitationCount);
	}

	[Fact]
	public void MapDragsAndScrollsReachTheSignalsAndMoveAndZoomTheMap()
	{
		Start();
		List<int> tPhases = new List<int>();
		Data.dragUISignal.AddListener((pPhase, pPos) => tPhases.Add(pPhase));
		Run("uidrag MapBuildings 100 100 40 -20", "scroll MapBuildings 2");
		// The drag reports phase 0, then four updates at phase 1, then the end at phase 2. The map
		// moves by the drag's 40,-20, and a scroll of 2 zooms it to 1.2.
		Assert.Equal(new[] { 0, 1, 1, 1, 1, 2 }, tPhases);
		Assert.Equal(new Vector3(40f, -20f, 0f), Find("MapBuildings").transform.localPosition);
		Assert.Equal(Vector3.one * 1.2f, Find("MapBuildings").transform.localScale);
	}

	[Fact]
	public void TheUVAnimationsScrollTheirTextures()
	{
		Start();
		Func<string, Vector2> tOffset = pName => Find(pName).GetComponent<MeshRenderer>().material.mainTextureOffset;
		float tSpa = tOffset("SpaMesh").x, tHaute = tOffset("HauteMeshFirst").y;
		Run("wait 0.5");
		// After 0.5 seconds, the spa offset has moved by -0.1 in x and the haute offset by 1/6 in
		// y, checked to 2 decimals.
		Assert.Equal(tSpa - 0.1f, tOffset("SpaMesh").x, 2);
		Assert.Equal(tHaute + 0.5f / 3f, tOffset("HauteMeshFirst").y, 2);
	}

	[Fact]
	public void ReceivedRequestViewShowsTheCountOrTheNoRequestGroup()
	{
		Start();
		RequestStateModel tModel = Get<RequestStateModel>();
		tModel.newRequests.AddRange(new[] { new RequestStateData(), new RequestStateData() });
		GameObject tArrived = new GameObject("Arrived"), tNone = new GameObject("None");
		Text tCounter = new GameObject("Counter").AddComponent<Text>();
		// Host.Build lets the fields be set before the view starts, so the count of 2 is already
		// shown. Dispatching the signal with the emptied list swaps the arrived group for the none
		// group.
		Host.Build(() =>
		{
			ReceivedRequestView tView = new GameObject("Requests").AddComponent<ReceivedRequestView>();
			tView.newCounter = tCounter;
			tView.newRequestArrivedUI = new[] { tArrived };
			tView.noNewRequestsUI = new[] { tNone };
		});
		Assert.Equal("2", tCounter.text);
		Assert.True(tArrived.activeSelf);
		Assert.False(tNone.activeSelf);
		tModel.newRequests.Clear();
		Get<RequestReceivedSignal>().Dispatch(tModel.newRequests);
		Assert.False(tArrived.activeSelf);
		Assert.True(tNone.activeSelf);
	}

	[Fact]
	public void CinemaEpisodeDataClonesAndPrints()
	{
		// Clone must give a new object that keeps the date, and ToString prints only the id and
		// the name.
		CinemaEpisodeData tEpisode = new CinemaEpisodeData { id = "7", name = "Bath time", lastDateAsNewVideo = new DateTime(2026, 1, 2) };
		CinemaEpisodeData tCopy = (CinemaEpisodeData)tEpisode.Clone();
		Assert.NotSame(tEpisode, tCopy);
		Assert.Equal(tEpisode.lastDateAsNewVideo, tCopy.lastDateAsNewVideo);
		Assert.Equal("[CinemaEpisodeData: Id=7, Name=Bath time]", tCopy.ToString());
	}
}
