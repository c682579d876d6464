using UnityEngine;

/// <summary>
///한번에 하나의 창만 선택되는 개념.
/// 선택되면 선택 이미지가 보인다. 선택되지 않은 버튼중에 하나만 선택되는 형태
/// 
/// 제약 조건.
/// 1. Button, Button_selected 라는 2개의 버튼이미지를 가지고 있어야 한다.
/// 2. Window는 타겟 윈도우 창을 가지고 있어아 한다. (필요에 따라서 삭제 가능하게 만들 수 있음)
/// 3. 폰트의 EffectColor의 알파값이 0이면 Outline이 보이지 않는 문제가 있음. (EffectColor를 FF로 해야 보인다.)
/// </summary>
public class UIButton_Tab : MonoBehaviour
{
	/// <summary>
	/// Switches between the normal and selected images and shows the linked window; the tab group
	/// keeps only one tab selected.
	/// </summary>
	Transform mTrans;

	public Transform cachedTransform
	{
		get
		{
			if( mTrans == null )
			{
				mTrans = transform;
			}
			return mTrans;
		}
	}

	bool isSelected;

	public UITabGroup TabGroup;
	public UITab Tab;

	GameObject Button;
	GameObject Button_selected;
	UILabel Label;

	public GameObject Window;			// 버튼을 선택했을때 보여질 창. 필요없을 경우 에는 None으로 해서 사용.
	public GameObject[] otherWindows; 	// 두번째 타겟 윈도우.

	// Use this for initialization
	void Awake( )
	{
		// Button
		Transform findTransform = cachedTransform.FindChild( "Button" );
		if( findTransform != null )
		{
			if( findTransform.gameObject != null )
			{
				Button = findTransform.gameObject;

				// isSelected is always false in Awake, so every tab starts unselected with its
				// window hidden.
				NGUITools.SetActive( Button, !isSelected );
			}
		}

		// Button Selected
		findTransform = cachedTransform.FindChild( "Button_selected" );
		if( findTransform != null )
		{
			if( findTransform.gameObject != null )
			{
				Button_selected = findTransform.gameObject;

				NGUITools.SetActive( Button_selected, isSelected );
			}
		}

		// check button label
		findTransform = cachedTransform.FindChild( "Button_Label" );
		if( findTransform != null )
		{
			if( findTransform.gameObject != null )
			{
				Label = findTransform.GetComponent<UILabel>();
			}
		}

		// set window visible
		if( Window ) 
		{ 
			NGUITools.SetActive( Window, isSelected );
		}
		
	}

	void OnClick()
	{
		if( TabGroup )
		{
			// Selection goes through the group, which is expected to call SetSelected on each tab.
			TabGroup.Select( Tab );
		}
	}

	public void SetSelected( bool bSelected )
	{
		isSelected = bSelected;

		if( Button )
		{
			NGUITools.SetActive( Button, !isSelected );
		}

		if( Button_selected )
		{
			NGUITools.SetActive( Button_selected, isSelected );
		}

		if( Window )
		{
			NGUITools.SetActive( Window, isSelected );
		}

		//update other windows
		if( otherWindows != null )
		{
			for( int i=0 ; i<otherWindows.Length ; ++i )
			{
				// Other windows are only hidden on deselect and never shown here.
				if( !bSelected )
					NGUITools.SetActive( otherWindows[i], isSelected );
			}
		}
	}

	public void SetText( string text )
	{
		if( Label )
		{
			Label.text = text;
		}
	}
}
