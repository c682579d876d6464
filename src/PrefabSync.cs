using UnityEngine;

public class PrefabSync : MonoBehaviour
{

}
