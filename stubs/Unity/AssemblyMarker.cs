// Stand-in for the Unity engine (UnityEngine.dll); the engine's types live beside this file.
