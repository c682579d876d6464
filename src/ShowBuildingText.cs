using UnityEngine;
using System.Collections;


public class ShowBuildingText : MonoBehaviour 
{
	public GameObject buildingText;
	
	private PanelAnimation pa;

	/// <summary>
	/// buildingText must be assigned in the inspector or Start throws.
	/// </summary>
	void Start () 
	{
		pa = buildingText.GetComponent<PanelAnimation>();		
	}
	
	void OnClick()
	{
		StartCoroutine(OpenBuildingText());
	}
	
	/// <summary>
	/// Text stays up for two seconds, then the close animation runs; without an animation component
	/// the text stays open.
	/// </summary>
	IEnumerator OpenBuildingText()
	{
		
		// Open the building text
		if(buildingText)
			buildingText.SetActive(true);
		
		if(pa)
			pa.PlayAnimations();
		
		// Wait this duration
		yield return new WaitForSeconds(2);
		
		// Close the text afterwards
		if(pa)
			pa.PlayCloseAnimations();
	}
}
