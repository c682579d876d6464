// Stands in for the scenes of the Unity project, which are not shipped: each builder creates the
// root objects of one scene the game loads by name, with the game's own components on them.
using System;
using System.IO;
using UnityEngine;

public static class Scenes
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
	}

	// Prefabs are not shipped either: one named after a component of the game's carries that component.
	static Action<GameObject> PrefabOf(string path)
	{
		Type type = typeof(GameManager).Assembly.GetType(Path.GetFileNameWithoutExtension(path));
		if (type == null || type.IsAbstract || !typeof(MonoBehaviour).IsAssignableFrom(type))
			return null;
		return go => go.AddComponent(type);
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
		UIRoot uiRoot = root.AddComponent<UIRoot>();
		GameObject camera = Inactive("Camera", root.transform);
		Camera cam = camera.AddComponent<Camera>();
		camera.AddComponent<UICamera>();
		GameObject anchor = Inactive("Anchor", camera.transform);
		anchor.AddComponent<UIAnchor>();
		GameObject indicators = Inactive("IndicatorPanel", anchor.transform);
		UIPanel indicatorPanel = indicators.AddComponent<UIPanel>();
		root.SetActive(true);
		camera.SetActive(true);
		anchor.SetActive(true);
		indicators.SetActive(true);

		GameObject gui = Inactive("GUIManager");
		GUIManager manager = gui.AddComponent<GUIManager>();
		manager.uiRoot = uiRoot;
		manager.uiCamera = cam;
		manager.uiAnchor = anchor;
		manager.indicatorPanel = indicatorPanel;
		gui.SetActive(true);

		new GameObject("Loader").AddComponent<Loader>();
	}

	static void BuildManagement()
	{
		new GameObject("GameDataManager").AddComponent<GameDataManager>();
		new GameObject("NetworkManager").AddComponent<NetworkManager>();
		GameObject game = new GameObject("GameManager");
		game.AddComponent<DontDestroyOnLoad>();
		game.AddComponent<GameManager>();
		new GameObject("TutorialsManager").AddComponent<TutorialsManager>();
		new GameObject("UnitManager").AddComponent<UnitManager>();
		new GameObject("BuildingManager").AddComponent<BuildingManager>();
		new GameObject("BlockerManager").AddComponent<BlockerManager>();
		new GameObject("MissionManager").AddComponent<MissionManager>();
		new GameObject("NotificationManager").AddComponent<NotificationManager>();
		new GameObject("SocialManager").AddComponent<SocialManager>();
		new GameObject("ReplayManager").AddComponent<ReplayManager>();
		GameObject music = new GameObject("MusicManager");
		music.AddComponent<AudioSource>();
		music.AddComponent<MusicManager>();
		new GameObject("QualitySetter").AddComponent<QualitySetter>();
		new GameObject("PirateEventCreator").AddComponent<PirateEventCreator>();
	}

	static void BuildStronghold()
	{
		new GameObject("SceneOrigin").AddComponent<SceneScript>();
	}
}
