// Stands in for the scenes of the Unity project, which are not shipped: each builder creates the
// root objects of one scene the game loads by name, with the game's own components on them.
// The prefabs of the game's screens are built by group, each in a file of its own (Scenes.<Group>.cs):
// Start (loading, HUD, tutorial guide, settings, shop), Base, Army, Battle, Social and Progress.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>Points the game at the server and registers every scene the game loads.</summary>
	public static void Register(string serverUrl)
	{
		NetworkManager.SERVER_URL = serverUrl;
		Host.SetBuildScenes(BuildScenes.Instance.scenes.ToArray());
		Host.RegisterScene("Loader", BuildLoader);
		Host.RegisterScene("Management", BuildManagement);
		Host.RegisterScene("Human_Stronghold", BuildStronghold);
		Host.RegisterScene("Alien_Stronghold", BuildStronghold);
		Host.PrefabResolver = PrefabOf;
		// The message pop-up animates itself in and out; its button has a label.
		Host.RegisterPrefab("GUI/Panels/ImportantMessage", go =>
		{
			go.AddComponent<UIPanel>();
			go.AddComponent<PanelAnimation>();
			ImportantMessage message = go.AddComponent<ImportantMessage>();
			FillFields(message);
			new GameObject("Label").AddComponent<UILabel>().transform.parent = message.showMeHowButton.transform;
		});
		Host.RegisterPrefab("Misc/Plane_Rigged", BuildRiggedPlane);
		// A card's face; a dead squad's card dims the widget it sits on.
		Host.RegisterPrefab("GUI/Panels/Cards/CardBase", go =>
		{
			go.AddComponent<UIWidget>();
			FillFields(go.AddComponent<CardUIBase>());
		});
		RegisterStart();
		RegisterBase();
		RegisterArmy();
		RegisterBattle();
		RegisterSocial();
		RegisterProgress();
	}

	// Each group registers its prefabs, fills what it holds of the GUIManager and of the HUD, and
	// adds its objects to the stronghold scenes.
	static partial void RegisterStart();
	static partial void RegisterBase();
	static partial void RegisterArmy();
	static partial void RegisterBattle();
	static partial void RegisterSocial();
	static partial void RegisterProgress();
	static partial void SetUpStart(GUIManager manager);
	static partial void SetUpBase(GUIManager manager);
	static partial void SetUpArmy(GUIManager manager);
	static partial void SetUpBattle(GUIManager manager);
	static partial void SetUpSocial(GUIManager manager);
	static partial void SetUpProgress(GUIManager manager);
	static partial void BuildHudStart(HUDPanel hud);
	static partial void BuildHudBase(HUDPanel hud);
	static partial void BuildHudArmy(HUDPanel hud);
	static partial void BuildHudBattle(HUDPanel hud);
	static partial void BuildHudSocial(HUDPanel hud);
	static partial void BuildHudProgress(HUDPanel hud);
	static partial void BuildStrongholdStart();
	static partial void BuildStrongholdBase();
	static partial void BuildStrongholdArmy();
	static partial void BuildStrongholdBattle();
	static partial void BuildStrongholdSocial();
	static partial void BuildStrongholdProgress();

	// The plane under a moved building and a tower's range ring is a skinned mesh rigged to its "Root"
	// bone, which the range ring scales.
	static void BuildRiggedPlane(GameObject go)
	{
		SkinnedMeshRenderer renderer = go.AddComponent<SkinnedMeshRenderer>();
		renderer.rootBone = Child(go, "Root").transform;
		renderer.sharedMesh = new Mesh();
	}

	// Prefabs are not shipped either. One named after a component of the game's carries that
	// component; a building's (named after its type) carries the building component of its type. Their
	// widget and object fields get a child of their own, as the prefab's children would be.
	static Action<GameObject> PrefabOf(string path)
	{
		string name = Path.GetFileNameWithoutExtension(path);
		if (path.Contains("/Characters/") || path.Contains("/Leaders/"))
			return BuildSoldier;
		// A rifle tower's model carries its gun: the part that aims and the action that fires.
		if (name.StartsWith("RIFLE_TOWER", StringComparison.OrdinalIgnoreCase) && name.EndsWith("_Model", StringComparison.OrdinalIgnoreCase))
			return go => { go.AddComponent<ActionFireProjectile>(); go.AddComponent<RifleTower>(); };
		Type type;
		if (!NamedPrefabs.TryGetValue(name, out type))
			type = typeof(GameManager).Assembly.GetType(name, false, true);
		bool building = type == null;
		if (building)
			type = BuildingComponent(name);
		if (type == null || type.IsAbstract || !typeof(MonoBehaviour).IsAssignableFrom(type))
			return null;
		return go =>
		{
			if (building)
				go.AddComponent<BoxCollider>();
			else if (path.StartsWith("GUI/") && type != typeof(UIPanel))
				go.AddComponent<UIPanel>();
			Component component = go.AddComponent(type);
			FillFields(component);
			if (building)
			{
				((Building)component).buildingType = (eBuildingType)Enum.Parse(typeof(eBuildingType), name.Replace("_1x1", ""), true);
				// Traps have no construction phase; every other building is built by a carpenter.
				((Building)component).buildable = !(component is DefensiveMine || component is DefensiveBombOClock);
				// Its level models are blank prefabs of their own.
				((Building)component).levelPrefabsString = new[] { name + "_Model" };
				// The tabs its window shows: its type's, else every building's.
				string[] tabs;
				if (BuildingTabs.TryGetValue(((Building)component).buildingType, out tabs) || BuildingTabs.TryGetValue(eBuildingType.NONE, out tabs))
				{
					((Building)component).guiPrefabPath1 = tabs.Length > 0 ? tabs[0] : null;
					((Building)component).guiPrefabPath2 = tabs.Length > 1 ? tabs[1] : null;
					((Building)component).guiPrefabPath3 = tabs.Length > 2 ? tabs[2] : null;
				}
			}
		};
	}

	// The object at a path of names under a root, made where missing.
	public static GameObject Child(GameObject root, string path)
	{
		Transform parent = root.transform;
		foreach (string name in path.Split('/'))
		{
			Transform child = parent.FindChild(name);
			if (child == null)
			{
				child = new GameObject(name).transform;
				child.parent = parent;
			}
			parent = child;
		}
		return parent.gameObject;
	}

	// A unit's model: the soldier AI the game drives it with, walking on its nav agent, its body a
	// capsule, and its animations.
	static void BuildSoldier(GameObject go)
	{
		go.AddComponent<NavMeshAgent>();
		go.AddComponent<CapsuleCollider>();
		go.AddComponent<Animation>();
		go.AddComponent<SquadMemberAI>();
		go.AddComponent<SoldierAnimations>();
	}

	// A close button that the device's back key taps too: the game's AndroidBack registers it with the
	// type of its screen (window, dialog, pop-up), and the back key sends its tap to the open screens of
	// the first type, pop-ups first.
	static GameObject Back(GameObject button, AndroidBackType screen)
	{
		AndroidBack back = button.AddComponent<AndroidBack>();
		back.androidBackState = screen;
		back.BackFunName = "OnClick";
		return button;
	}

	/// <summary>The prefab paths of the tabs a building's window shows, by building type (NONE: every other
	/// building's); the groups fill it as they register their tabs.</summary>
	static readonly Dictionary<eBuildingType, string[]> BuildingTabs = new Dictionary<eBuildingType, string[]>();

	// Prefabs whose name is not the name of the component they carry.
	static readonly Dictionary<string, Type> NamedPrefabs = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
	{
		{ "BattleAhoi", typeof(BattleAhoiMenu) },
		{ "CardStoreScreen", typeof(CardStorePanel) },
		{ "ChestOpeningPanel", typeof(RewardPanel) },
		{ "Collectible", typeof(CollectResource) },
		{ "MissionsPanel", typeof(RecommendationUI) },
		{ "Panel - Conquered", typeof(PanelConquered) },
		{ "BlacksmithScreen", typeof(BuildingBlacksmithPanel) },
		{ "SettingsWindow", typeof(SettingsScreen) },
		{ "SocialHub", typeof(SocialHubMenu) },
		{ "SpecialShop", typeof(SpecialShopWindow) },
		{ "Toplists", typeof(TopLists) },
		{ "TooltipBig", typeof(SimpleTooltip) },
	};

	static Type BuildingComponent(string typeName)
	{
		eBuildingType type;
		if (!Enum.TryParse(typeName.Replace("_1x1", ""), true, out type) || type == eBuildingType.NONE || type == eBuildingType.MAX)
			return null;
		switch (type.ToString().Replace("_ALIEN", ""))
		{
			case "MANSION": return typeof(BuildingMansion);
			case "BASIC_BARRACKS": return typeof(BuildingUnitHiring);
			case "TAVERN": return typeof(BuildingTavern);
			case "CARPENTER": return typeof(BuildingConstructionDronePad);
			case "DISTILLERY": return typeof(BuildingDistillery);
			case "RAID_CAMP": return typeof(BuildingRaidCamp);
			case "RUM_STORAGE": return typeof(BuildingRumStorage);
			case "BLACKSMITH": return typeof(BuildingBlacksmith);
			case "SHIELD_GENERATOR": return typeof(BuildingShieldGenerator);
			case "SPECIAL_SHOP": return typeof(BuildingSpecialShop);
			case "GIFT_BARREL": return typeof(BuildingGiftBarrel);
			case "WALL": return typeof(BuildingWall);
			case "WALL_CORNER": return typeof(BuildingWallCorner);
			case "CANNON_TOWER": case "ROCKET_LAUNCHER": case "ANTI_AIR_TOWER": case "VOODOO_TOWER": return typeof(DefensiveBuilding);
			case "MINE": return typeof(DefensiveMine);
			case "BOMB_O_CLOCK": return typeof(DefensiveBombOClock);
			case "BUFF_TOTEM": return typeof(DefensiveBuffTotem);
			case "TARPIT": return typeof(DefensiveTarPit);
			default: return typeof(Building);
		}
	}

	// A component's serialized fields of the engine's and NGUI's types get a child of their own. With
	// depth, so do those of the game's own components (a screen's panels, rows and buttons), filled in
	// turn with one level less; the game's managers and other singletons are found, not built.
	static void FillFields(Component component, int depth = 0)
	{
		for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				bool serialized = field.IsPublic ? !field.IsNotSerialized : field.IsDefined(typeof(SerializeField), false);
				Type ft = field.FieldType;
				bool widget = ft == typeof(GameObject) || (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract
					&& (ft.Assembly == typeof(GameObject).Assembly || ft.Name.StartsWith("UI") || ft.Name.StartsWith("Tween")));
				bool own = !widget && depth > 0 && typeof(MonoBehaviour).IsAssignableFrom(ft) && !ft.IsAbstract
					&& ft.Assembly == typeof(GameManager).Assembly && !IsSingleton(ft);
				if (!serialized || !(widget || own) || field.GetValue(component) as UnityEngine.Object != null)
					continue;
				GameObject child = new GameObject(field.Name);
				child.transform.parent = component.transform;
				field.SetValue(component, ft == typeof(GameObject) ? (object)child : ft == typeof(Transform) ? child.transform : child.AddComponent(ft));
				if (own)
					FillFields(child.GetComponent(ft), depth - 1);
			}
		}
	}

	// A type that keeps its one instance in a static field or property of its own type.
	static bool IsSingleton(Type type)
	{
		const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
		foreach (FieldInfo f in type.GetFields(statics))
			if (f.FieldType == type)
				return true;
		foreach (PropertyInfo p in type.GetProperties(statics))
			if (p.PropertyType == type)
				return true;
		return false;
	}

	// Objects are built inactive, so that Awake runs once their fields are set, as in a loaded scene.
	static GameObject Inactive(string name, Transform parent = null)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		if (parent != null)
			go.transform.parent = parent;
		return go;
	}

	static void BuildLoader()
	{
		GameObject root = Inactive("UI Root");
		root.AddComponent<DontDestroyOnLoad>();
		UIRoot uiRoot = root.AddComponent<UIRoot>();
		GameObject camera = Inactive("Camera", root.transform);
		Camera cam = camera.AddComponent<Camera>();
		// NGUI's camera sees the UI flat, as its widgets lie, from in front of them to behind.
		cam.orthographic = true;
		cam.nearClipPlane = -10f;
		cam.farClipPlane = 10f;
		camera.AddComponent<UICamera>();
		GameObject anchor = Inactive("Anchor", camera.transform);
		anchor.AddComponent<UIAnchor>();
		GameObject indicators = Inactive("IndicatorPanel", anchor.transform);
		UIPanel indicatorPanel = indicators.AddComponent<UIPanel>();
		camera.SetActive(true);
		anchor.SetActive(true);
		indicators.SetActive(true);

		// The GUIManager sits on the UI root: a later copy of the scene (every level change passes
		// through it) goes with its own GUIManager, and a restart destroys the interface with the session.
		GUIManager manager = root.AddComponent<GUIManager>();
		manager.uiRoot = uiRoot;
		manager.uiCamera = cam;
		manager.uiAnchor = anchor;
		manager.indicatorPanel = indicatorPanel;
		Host.RegisterPrefab("GUI/Panels/HUD", BuildHud);
		GameObject hud = (GameObject)Resources.Load("GUI/Panels/HUD");
		manager.panels = new[] { new PanelContainer { ID = PanelContainer.ContainerID.HUD, panel = hud.GetComponent<UIPanel>() } };
		manager.ingamepanels = new PanelContainer[0];
		manager.newPanels = new NewPanelContainer[0];
		// The loading screen covers the UI while a scene and its data load: its bar, the "Loading"
		// label and a tip. Hiding it after a level loads is what shows the HUD.
		GameObject loading = Inactive("LoadingScreen", anchor.transform);
		loading.AddComponent<UIPanel>();
		manager.loadingScreen = loading.AddComponent<LoadingScreen>();
		FillFields(manager.loadingScreen);
		manager.loadingScreen.loadingLabel = Child(loading, "Loading").AddComponent<UILabel>();
		Child(loading, "Tips/Label").AddComponent<UILabel>();
		SetUpStart(manager);
		SetUpBase(manager);
		SetUpArmy(manager);
		SetUpBattle(manager);
		SetUpSocial(manager);
		SetUpProgress(manager);
		root.SetActive(true);

		new GameObject("Loader").AddComponent<Loader>();
	}

	// The HUD's card store button shows the pack's sprite.
	static void BuildHud(GameObject go)
	{
		go.AddComponent<UIPanel>();
		HUDPanel hud = go.AddComponent<HUDPanel>();
		FillFields(hud);
		hud.cardStoreButton.AddComponent<UISprite>();
		// The shield's time left shows days, hours, minutes and seconds on labels of their own.
		for (int i = 0; i < 4; i++)
			hud.immunityTimeLabels.Add(NGUITools.AddChild(hud.immunityTimeLabelRoot).AddComponent<UILabel>());
		// One layer a place the player can be in; the enemy's is loaded from its own prefab.
		hud.layers = new PanelLayer[5];
		foreach (HUDPanel.Layer layer in new[] { HUDPanel.Layer.STRONGHOLD, HUDPanel.Layer.ENEMY_STRONGHOLD, HUDPanel.Layer.SEA, HUDPanel.Layer.FRIEND_STRONGHOLD, HUDPanel.Layer.REPLAY })
		{
			GameObject layerObject = null;
			if (layer != HUDPanel.Layer.ENEMY_STRONGHOLD)
			{
				layerObject = Child(go, LayerName(layer));
				layerObject.SetActive(false);
			}
			hud.layers[(int)layer] = new PanelLayer { layerID = layer, layerObject = layerObject };
		}
		BuildHudStart(hud);
		BuildHudBase(hud);
		BuildHudArmy(hud);
		BuildHudBattle(hud);
		BuildHudSocial(hud);
		BuildHudProgress(hud);
	}

	/// <summary>The HUD's child that holds a layer ("Stronghold_Layer", ...).</summary>
	public static string LayerName(HUDPanel.Layer layer)
	{
		string name = layer.ToString().ToLowerInvariant().Replace("_", " ");
		name = System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(name).Replace(" ", "");
		return name + "_Layer";
	}

	// The Management scene's managers, like the Loader scene's interface, belong to one session of
	// the game: a restart destroys every object that carries DontDestroyOnLoad, and the Loader builds
	// them anew, as when the app starts.
	static GameObject Session(string name)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<DontDestroyOnLoad>();
		return go;
	}

	static void BuildManagement()
	{
		Session("GameDataManager").AddComponent<GameDataManager>();
		Session("NetworkManager").AddComponent<NetworkManager>();
		GameObject game = Session("GameManager");
		game.AddComponent<GameManager>();
		game.AddComponent<FuseboxxAppParameters>();
		Session("TutorialsManager").AddComponent<TutorialsManager>();
		Session("UnitManager").AddComponent<UnitManager>();
		Session("BuildingManager").AddComponent<BuildingManager>();
		Session("BlockerManager").AddComponent<BlockerManager>();
		Session("MissionManager").AddComponent<MissionManager>();
		Session("NotificationManager").AddComponent<NotificationManager>();
		Session("SocialManager").AddComponent<SocialManager>();
		Session("ReplayManager").AddComponent<ReplayManager>();
		GameObject music = Session("MusicManager");
		music.AddComponent<AudioSource>();
		music.AddComponent<MusicManager>();
		// The atlases that card art and icons are looked up in.
		FillFields(Session("QualitySetter").AddComponent<QualitySetter>());
		Session("PirateEventCreator").AddComponent<PirateEventCreator>();
		Session("OffersManager").AddComponent<OffersManager>();
		Session("LeaderManager").AddComponent<LeaderManager>();
		Session("PurchaseManager").AddComponent<PurchaseManager>();
		Session("RaidManager").AddComponent<RaidManager>();
		Session("SquadManager").AddComponent<SquadManager>();
		Session("ShowMeHowManager").AddComponent<ShowMeHowManager>();
		GameObject touch = Session("TouchManager");
		// A finger is cast into the scene's default layer, where the buildings and the blocked land stand.
		touch.AddComponent<TouchManager>().Mask = 1 << LayerMask.NameToLayer("Default");
		touch.AddComponent<Spawner>();
		Session("ParticleManager").AddComponent<ParticleManager>();
		Session("BtnEffectManager").AddComponent<BtnEffectManager>();
	}

	// The spots where a new base gets the buildings every base must have, and the tutorial's first ones.
	static readonly eBuildingType[] DefaultSpots =
	{
		eBuildingType.MANSION, eBuildingType.CARPENTER, eBuildingType.DISTILLERY, eBuildingType.RAID_CAMP,
		eBuildingType.BASIC_BARRACKS, eBuildingType.GOLD_STORAGE, eBuildingType.BLACKSMITH, eBuildingType.RIFLE_TOWER,
		eBuildingType.SPECIAL_SHOP
	};

	static void BuildStronghold()
	{
		new GameObject("SceneOrigin").AddComponent<SceneScript>();
		// The island's camera, which the player moves about: above the beach, looking at the base.
		GameObject camera = Inactive("Main Camera");
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0f, 40f, -60f);
		camera.AddComponent<Camera>();
		camera.AddComponent<RtsCamera>();
		camera.SetActive(true);
		// The island's ground, its top one unit above the water.
		GameObject ground = new GameObject("Ground");
		ground.layer = LayerMask.NameToLayer("Ground");
		ground.AddComponent<BoxCollider>().size = new Vector3(1000f, 2f, 1000f);
		for (int i = 0; i < DefaultSpots.Length; i++)
		{
			GameObject spot = Inactive("Default " + DefaultSpots[i]);
			spot.transform.position = new Vector3(-40f + 20f * (i % 5), 0f, -20f + 20f * (i / 5));
			spot.AddComponent<DefaultBuildingLocation>().BuildingType = DefaultSpots[i];
			spot.SetActive(true);
		}
		// The beach where attackers land, in front of the base: its corners are its "Vertex" children.
		GameObject zone = Inactive("SpawnZone");
		zone.layer = LayerMask.NameToLayer("SpawnZone");
		zone.transform.position = new Vector3(0f, 1f, -45f);
		zone.AddComponent<MeshRenderer>();
		zone.AddComponent<BoxCollider>().size = new Vector3(100f, 0.1f, 10f);
		Vector3[] corners = { new Vector3(-50f, 0f, -5f), new Vector3(-50f, 0f, 5f), new Vector3(50f, 0f, 5f), new Vector3(50f, 0f, -5f) };
		for (int i = 0; i < corners.Length; i++)
		{
			GameObject vertex = new GameObject("Vertex " + i);
			vertex.transform.parent = zone.transform;
			vertex.transform.localPosition = corners[i];
		}
		zone.AddComponent<SpawnZone>();
		zone.SetActive(true);
		// The rig that shows a consumable's strike (no cut scene of its own here).
		new GameObject("SpaceWeaponCamera").AddComponent<SpaceWeaponCamera>();
		// The land: the start area opens by itself, the north strip beyond it is bought.
		Blocker("START", true, new string[0], new AreaSubGrid(new Vector2(0f, 0f), 62, 37));
		Blocker("NORTH", false, new[] { "START" }, new AreaSubGrid(new Vector2(0f, 37f), 62, 6));
		BuildStrongholdStart();
		BuildStrongholdBase();
		BuildStrongholdArmy();
		BuildStrongholdBattle();
		BuildStrongholdSocial();
		BuildStrongholdProgress();
	}

	static void Blocker(string id, bool autoUnlock, string[] unlockAfterAny, AreaSubGrid area)
	{
		GameObject go = new GameObject("Blocker " + id);
		// The blocker draws its cells: its material is the one the grid's highlight materials copy.
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
		GridBlocker blocker = go.AddComponent<GridBlocker>();
		blocker.UniqueID = id;
		blocker.autoUnlock = autoUnlock;
		blocker.UnlockDependancyALL = new string[0];
		blocker.UnlockDependancyANY = unlockAfterAny;
		blocker.UnlockTargets = new List<GameObject>();
		blocker.subGrids = new[] { area };
	}
}
