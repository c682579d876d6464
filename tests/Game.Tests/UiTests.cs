/*
 * Checks that the GUI manager's OK dialog shows its title and message, allows only one instance at
 * a time, and closes through its button.
 */
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class UiTests
{
	public UiTests()
	{
		// xUnit builds a new instance per test, so engine state is reset before every test.
		Host.Reset();
	}

	[Fact]
	public void OkDialogOpenedByGuiManagerShowsItsTextsAndClosesThroughItsButton()
	{
		// Gives the dialog prefab the two labels that the asserts read.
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
		// Advances one frame so the deferred Destroy takes effect.
		Host.Step();

		Assert.True(okCalled);
		Assert.False(gui._OkDialogOpen);
		// Unity's overloaded == reports a destroyed object as null.
		Assert.True(dialog == null);
	}
}
