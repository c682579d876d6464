using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class UiTests
{
	public UiTests()
	{
		Host.Reset();
	}

	[Fact]
	public void OkDialogOpenedByGuiManagerShowsItsTextsAndClosesThroughItsButton()
	{
		Host.RegisterPrefab("GUI/Panels/OkDialog", go =>
		{
			go.AddComponent<UIPanel>();
			OkDialog prefabDialog = go.AddComponent<OkDialog>();
			prefabDialog.titleTextLabel = NGUITools.AddChild(go).AddComponent<UILabel>();
			prefabDialog.textLabel = NGUITools.AddChild(go).AddComponent<UILabel>();
		});
		GUIManager gui = new GameObject("GUI").AddComponent<GUIManager>();
		bool okCalled = false;

		UIPanel panel = gui.ShowOkDialog("Title", "Message", "OK", d => okCalled = true);
		OkDialog dialog = panel.GetComponent<OkDialog>();
		Assert.Equal("Title", dialog.titleTextLabel.text);
		Assert.Equal("Message", dialog.textLabel.text);
		// Only one such dialog at a time.
		Assert.Null(gui.ShowOkDialog("Other", "Other", "OK"));

		dialog.OkClicked();
		Host.Step();

		Assert.True(okCalled);
		Assert.False(gui._OkDialogOpen);
		Assert.True(dialog == null);
	}

	[Fact]
	public void OkCancelDialogCancelAndCloseBothRunTheCancelCallback()
	{
		List<string> calls = new List<string>();
		OkCancelDialog first = new GameObject("a").AddComponent<OkCancelDialog>();
		first.OnOkClicked += d => calls.Add("ok");
		first.OnCancelClicked += d => calls.Add("cancel");
		first.CancelClicked();
		OkCancelDialog second = new GameObject("b").AddComponent<OkCancelDialog>();
		second.OnCancelClicked += d => calls.Add("cancel");
		second.CloseClicked();

		Assert.Equal(new[] { "cancel", "cancel" }, calls);
	}

	[Fact]
	public void UseSkullsDialogReportsWhichButtonWasPressedOnce()
	{
		UseSkullsDialog dialog = new GameObject("skulls").AddComponent<UseSkullsDialog>();
		dialog.Init(120, 30);
		int calls = 0;
		bool applied = false;
		dialog.OnClicked += d => { calls++; applied = d.WasApplyClicked; };

		dialog.ApplyClicked();
		dialog.CloseClicked();

		Assert.Equal(1, calls);
		Assert.True(applied);
	}

	[Fact]
	public void NotificationSettingsAreOnUntilTurnedOffAndAreStored()
	{
		PlayerPrefs.DeleteKey("notif_squad_heal");
		Assert.True(NotifSettingPanel.GetSquadHealNotif());

		NotifSettingPanel.SetSquadHealNotif(false);
		Assert.False(NotifSettingPanel.GetSquadHealNotif());
		Assert.Equal(0, PlayerPrefs.GetInt("notif_squad_heal", 1));

		NotifSettingPanel.SetSquadHealNotif(true);
		Assert.True(NotifSettingPanel.GetSquadHealNotif());
	}

	[Fact]
	public void LoadingProgressIsTheFinishedShareOfTheTaskWeights()
	{
		LoadingScreen screen = new GameObject("loading").AddComponent<LoadingScreen>();
		screen.Begin("small", 1f);
		screen.Begin("big", 3f);
		Assert.Equal(0f, screen.Progress);

		screen.Finish("big");
		Assert.Equal(0.75f, screen.Progress);

		screen.TrackNetworkRequest("unsent", -1);
		Assert.Equal(0.8f, screen.Progress, 3);
	}

	[Fact]
	public void TabGroupKeepsOneTabSelectedAndReportsItsIndex()
	{
		UITabGroup group = new GameObject("tabs").AddComponent<UITabGroup>();
		UITab first = new GameObject("Tab1").AddComponent<UITab>();
		UITab second = new GameObject("Tab2").AddComponent<UITab>();
		first.transform.parent = group.transform;
		second.transform.parent = group.transform;
		int changed = -1;
		group.OnChange += i => changed = i;

		group.Select(second);
		Assert.Same(second, group.Selected);
		Assert.Equal(1, changed);

		group.Select(0);
		Assert.Same(first, group.Selected);
		Assert.Equal(0, changed);
	}

	[Fact]
	public void UnreadCountsComeFromThePollPerFriend()
	{
		ChatMessageCountHandler counter = new ChatMessageCountHandler();
		counter.OnPlayerPollCompleted("{\"friendA\": 3, \"friendB\": 0}");

		Assert.Equal(3, counter.GetUnread("friendA"));
		Assert.Equal(0, counter.GetUnread("friendB"));
		Assert.Equal(0, counter.GetUnread("stranger"));
	}
}
