/*
 * Fills a shop tab for the current event's building: its name, description, hit points and time
 * for the current and the next level, and which of the build button, upgrade button or max-level
 * label to show. The level comes from a placed event building, or is 0 when none exists, in which
 * case level 1 is shown with the build button. pathsForPrefabs holds one prefab path per level,
 * read at index level-1, and its length is the highest level. Two off-screen image generators
 * render the current and next prefabs into the tab's textures. They are created on the first
 * enable, reused afterwards and destroyed in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpecialShopTab : MonoBehaviour {
	
	public UILabel  nameLabel;
	public UILabel[]  statLabels;
	public UILabel  descLabel;
	public UILabel  currentPriceLabel;
	public UILabel  currentTimeLabel;

	public UILabel nextLevelLabel;
	public UILabel[]  nextStatLabels;
	public UILabel  nextPriceLabel;
	public UILabel  nextTimeLabel;
	public UILabel  maxReachedLabel;
	
	public BuildSpecialButton buildButton;
	public UpgradeSpecialButton upgradeButton;
	
	public UITexture currentImage;
	public UITexture nextImage;

	public  GameObject upgradeContainer;
	public  GameObject currentPanel;
	public  GameObject upgradePanel;
	
	/// <summary>
	/// Index i is the prefab for level i+1; a next level is shown only while level is below the
	/// array length.
	/// </summary>
	public  string[]  pathsForPrefabs;
	
	GameObjectImageGenerator currentImageGenerator;
	GameObjectImageGenerator nextImageGenerator;

	Building			building;
	BuildingBaseData	buildingData;

	private	int			level;

	// Use this for initialization
	void OnEnable () 
	{	
		// Get corresponding building data
		List<BuildingBaseData> infos = new List<BuildingBaseData>();
		// Only the first decorative entry whose class is EVENT and whose event matches the current
		// one is kept.
		BuildingManager.Instance.GetBuildingsByShopCategory(ref infos, eBuildingShopCategory.DECORATIVE);
		foreach(BuildingBaseData lData in infos)
		{
			if(lData.BuildingClass == eBuildingClass.EVENT 
				&& lData.EventType == DeltaDNA.Singleton<GameManager>.Instance.currentEvent )
			{
				buildingData = lData;
				break;
			}
		}
		
		// Get the corresponding building
		foreach(Building lData in Building.AllInstances)
		{
			if(lData.buildingClass == eBuildingClass.EVENT 
				&& lData.buildingEvent == DeltaDNA.Singleton<GameManager>.Instance.currentEvent )
			{
				building = lData;
				break;
			}
		}
		
		if ( maxReachedLabel ) {
			maxReachedLabel.text = Language.Get("MAX_LEVEL_REACHED_EASTER", "Events").Replace("{X}", DeltaDNA.Singleton<GameManager>.Instance.PlayerName).Replace("{Y}", DeltaDNA.Singleton<GameManager>.Instance.PlayerName);
			// The max-level label is hidden here and shown only in the max-level branch below.
			NGUITools.SetActive( maxReachedLabel.gameObject, false );
		}
				
		nameLabel.text = GetName(buildingData).ToUpperInvariant();
		descLabel.text = Language.Get(BuildingLocalization.GetBuildingDescription(buildingData.BuildingType), "Buildings");
		
		BuildingLevel currentBuildingLevel = null;
		// No placed building: show the build button and the level-1 construction time, and show
		// the upgrade button with its disabled sprite.
		if(building == null)
		{
			level = 0;
			
			buildButton.buildingType = buildingData.BuildingType;
		
			NGUITools.SetActive(buildButton.gameObject, true);
			NGUITools.SetActive(currentTimeLabel.gameObject, true);
			NGUITools.SetActive(upgradeButton.gameObject, true);
			NGUITools.SetActive(upgradeButton.disabledSprite, true);
			
			// show the build button
			upgradeButton.building = null;
			
			currentBuildingLevel = BuildingManager.Instance.GetBuildingLevelDataFor(buildingData.BuildingType, 1);
			if(currentBuildingLevel != null)
			{
				// buildingtime is cast to int and then turned into minutes: 45 gives 0.75, under
				// 1, so it is shown as 45 seconds; 90 gives 1.5 and is shown as 1.5 minutes.
				float lTime = (int)currentBuildingLevel.buildingtime/(float)60;
				if(lTime<1)
				{
					currentTimeLabel.text = Language.Get("CONSTRUCTION_TIME", "Buildings")
										+ ": " + (int)(lTime*60) + " " + Language.Get("DURATION_SECOND", "Text");	
				}
				else
				{
					currentTimeLabel.text = Language.Get("CONSTRUCTION_TIME", "Buildings")
										+ ": " + lTime + " " + Language.Get("DURATION_MINUTE", "Text");
				}
			}
		}
		else
		{
			level = building.Level;
			// Placed building: use the level data for its actual level and hide the build button.
			currentBuildingLevel = BuildingManager.Instance.GetBuildingLevelDataFor(buildingData.BuildingType, level);
			
			NGUITools.SetActive(buildButton.gameObject, false);
		}
		
		if ( currentBuildingLevel != null ) {
			statLabels[0].text = currentBuildingLevel.hitpoints.ToString();
		}
		
		// Turn on detail display (they were turned off if no level selected)
        if (level <= pathsForPrefabs.Length - 1)
        {
            // Reached while a next level exists; for example, with three paths, levels 0 to 2 come
            // here and level 3 takes the max-level branch.
            upgradeContainer.SetActive( true );
            
            // Level 0 is raised to 1, so image index level-1 is 0 and the preview compares level 2
            // with level 1.
            if (level == 0)
                level++;
            else
            {
            	NGUITools.SetActive(buildButton.gameObject, false);
				NGUITools.SetActive(currentTimeLabel.gameObject, false);
				// A placed building that can still grow gets a working upgrade button bound to it,
				// with the disabled sprite hidden.
				upgradeButton.building = building;
                upgradeButton.Init();
                NGUITools.SetActive(upgradeButton.gameObject, true);
                NGUITools.SetActive(upgradeButton.disabledSprite, false);
            }
			
				
            nextLevelLabel.text = Language.Get("VALENTINE_NEXT_LEVEL", "Events").Replace("{X}", string.Empty + (level + 1));
			BuildingLevel nextBuildingLevel = BuildingManager.Instance.GetBuildingLevelDataFor(buildingData.BuildingType, level+1);
			if ( nextBuildingLevel != null ) {
				// Shows the gain in hit points, for example 500 to 650 shows "+150".
				nextStatLabels[0].text = "+" + (nextBuildingLevel.hitpoints - currentBuildingLevel.hitpoints);
				
				
				// Upgrade time is read from nextBuildingLevel's data.
				float lTime = (int)nextBuildingLevel.buildingtime/(float)60;
				// Both branches print whole seconds, so 90 gives 90 followed by the seconds text.
				if(lTime<1)
				{
	            	nextTimeLabel.text = Language.Get("UI_UPGRADETIME", "Text").Replace("{X}",( (int)(lTime*60) + " " + Language.Get("DURATION_SECOND", "Text") ));
				}
				else
				{
	            	nextTimeLabel.text = Language.Get("UI_UPGRADETIME", "Text").Replace("{X}",( (int)(lTime*60) + " " + Language.Get("DURATION_SECOND", "Text") ));
				}
			}
			
        }
        else
        {
            // Max level: hide the upgrade details and the time, and show the max-level label.
            upgradeContainer.SetActive( false );
			NGUITools.SetActive( currentTimeLabel.gameObject, false );
            nextLevelLabel.text = Language.Get("LEADER_MAX_LEVEL", "Units");
            NGUITools.SetActive( maxReachedLabel.gameObject, true );	
        }
		
        
        // Set the image of the requested level of the building
        if ( currentImageGenerator == null ) {
			// The generator is loaded once and placed far from the scene so its camera renders
			// only the building prefab; later enables just swap the prefab.
			Object resource = Resources.Load("GUI/GameObjectImage");
			if ( resource ) {
	            GameObject go = (GameObject)Instantiate(resource, new Vector3(10000, 10000, 10000), Quaternion.identity);
	            currentImageGenerator = go.GetComponent<GameObjectImageGenerator>();
	
	            if ( currentImageGenerator ) {
	                currentImageGenerator.BackgroundColor = new Color(69.0f/255.0f, 101.0f/255.0f, 123.0f/255.0f, 0.0f);
	                currentImageGenerator.SetBuilding(pathsForPrefabs[level - 1]);
	            }
			} else {
				Debug.LogError("Missing GameObjectImage generator texture!");
			}
        } else {
            currentImageGenerator.BackgroundColor = new Color(69.0f/255.0f, 101.0f/255.0f, 123.0f/255.0f, 0.0f);
            currentImageGenerator.SetBuilding(pathsForPrefabs[level - 1]);
        }
        
        if ( currentImageGenerator ) {
	        // The current texture's EnableBuildingCamera is pointed at the generator's camera so
	        // the render appears in the tab.
	        EnableBuildingCamera ebc = (currentImage != null)? currentImage.GetComponent<EnableBuildingCamera>() : null;
	        if ( ebc ) {
	            ebc.buildingCamera = currentImageGenerator.rtsCamera;
	        }
        }
        
        // Set the image of the next level of the building
		// Next level doesn't exists if this is the max level
		
		if ( level <= pathsForPrefabs.Length -1 ) {
	        // The next-level generator is placed at the opposite far corner from the current one
	        // so the two renders stay apart.
	        if ( nextImageGenerator == null ) {
				Object resource = Resources.Load("GUI/GameObjectImage2");
				if ( resource ) {
		            GameObject go = (GameObject)Instantiate(resource, new Vector3(-10000, -10000, -10000), Quaternion.identity);
		            nextImageGenerator = go.GetComponent<GameObjectImageGenerator>();
	
		            if ( nextImageGenerator ) {
		                nextImageGenerator.BackgroundColor = new Color(69.0f/255.0f, 101.0f/255.0f, 123.0f/255.0f, 0.0f);
		                nextImageGenerator.SetBuilding(pathsForPrefabs[level]);
		            }
				} else {
					Debug.LogError("Missing GameObjectImage generator texture!");
				}
	        } else {
	            nextImageGenerator.BackgroundColor = new Color(69.0f/255.0f, 101.0f/255.0f, 123.0f/255.0f, 0.0f);
	            nextImageGenerator.SetBuilding(pathsForPrefabs[level]);
	        }
		}
        
        // A generator made on an earlier enable stays linked even when this enable reached max
        // level.
        if ( nextImageGenerator ) {
	        EnableBuildingCamera ebc = (nextImage != null)? nextImage.GetComponent<EnableBuildingCamera>() : null;
	        if ( ebc ) {
	            ebc.buildingCamera = nextImageGenerator.rtsCamera;
	        }
    	}
	}
	
	void OnDestroy()
	{
		// The generators were instantiated with no parent, so they are destroyed here along with
		// the tab.
		if ( currentImageGenerator ) {
			Destroy( currentImageGenerator.gameObject );
		}
		if ( nextImageGenerator ) {
			Destroy( nextImageGenerator.gameObject );
		}
	}
	
	public string GetName(BuildingBaseData buildingBase)
	{
		return Language.Get(BuildingLocalization.GetBuildingName(buildingBase.BuildingType, true), "Buildings");
	}
}
