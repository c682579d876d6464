using UnityEngine;

/// <summary>
/// Attach to panel scrolling contents to enable panel dragging
/// </summary>
public class UIDragPanelContents : UIDragScrollView
{

}
