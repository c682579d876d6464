/*
 * Derives a shadow size from the object's BoxCollider. Each frame it casts a ray from the
 * collider's centre along the light source's forward direction to find the surface below. Ticking
 * bCreateDebugPlane builds one quad at the hit point, scaled from the collider bounds plus size
 * and parented here. ExecuteInEditMode lets this run outside play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class NextGenBlobShadow : MonoBehaviour
{
    public GameObject lightSource;
    private Vector3 lightDirection = Vector3.down;

    public float size = 3f;
    public bool bCreateDebugPlane;
    public Vector2 UVScale = Vector2.zero, UVOffset = Vector2.zero;

    void Start()
    {
        if (lightSource != null)
            lightDirection = lightSource.transform.forward;

        BoxCollider col = GetComponent<BoxCollider>();

        if (col == null)
            this.gameObject.AddComponent<BoxCollider>();

        // Size is twice the collider's scaled height; for example, a height of 1 at y scale 1.5
        // gives 3. When the collider was only just added, size keeps its serialized value.
        if (col != null)
            size = col.size.y * transform.localScale.y * 2;
    }

    void Awake()
    {
        BoxCollider col = GetComponent<BoxCollider>();

        if (col == null)
            this.gameObject.AddComponent<BoxCollider>();

        if (col != null)
            size = col.size.y * transform.localScale.y * 2;
        
    }

    void Update()
    {        
        RaycastHit hit = new RaycastHit();
        // Stays 0 when the ray hits nothing, which places the plane at the collider centre.
        float distance = 0;

        if (lightSource != null)
            lightDirection = lightSource.transform.forward;
        if (Physics.Raycast(GetComponent<Collider>().bounds.center, lightDirection, out hit))
        {            
            distance = hit.distance;
        }
        if (bCreateDebugPlane)
        {
            // The flag is reset first, so exactly one plane is made each time it is ticked.
            bCreateDebugPlane = false;

            GameObject debugPlane = new GameObject("Shadow Plane");
            debugPlane.AddComponent<MeshRenderer>();      
            MeshFilter thisFilter = debugPlane.AddComponent<MeshFilter>();       
            thisFilter.mesh = CreatePlane();
            debugPlane.transform.position = GetComponent<Collider>().bounds.center + lightDirection * distance;            
            debugPlane.transform.localScale = Vector3.Scale(debugPlane.transform.localScale, gameObject.GetComponent<Collider>().bounds.size + new Vector3(size, size, size));
            debugPlane.transform.forward = hit.normal;            
            // Forward is aligned with the surface normal, and a 90 degree turn about x then points
            // the quad's up axis along that normal before the quad is lifted 0.03 units off the
            // surface.
            debugPlane.transform.Rotate(Vector3.right, 90);            
            debugPlane.transform.position = debugPlane.transform.position + debugPlane.transform.up * 0.03f;
            debugPlane.transform.parent = transform;
        }

    }

    Mesh CreatePlane()
    {
        Mesh m = new Mesh();
        m.name = "Shadow Plane";

        // One quad: four vertices and two triangles of three indices each.
        int arrayCount = 4 * 1 * 1;   // Quads
        int tCount = 6 * 1 * 1;

        Vector3[] newVertices = new Vector3[arrayCount];
        Vector2[] newUVs = new Vector2[arrayCount];
        int[] triangles = new int[tCount];

        int i = 0;
        for (int z = 0; z < 2; z++)
        {
            for (int x = 0; x < 2; x++)
            {
                newVertices[i] = new Vector3(x - 0.5f, 0, z - 0.5f);
                // Vertices run x first, then z, giving 0 (-0.5,-0.5), 1 (0.5,-0.5), 2 (-0.5,0.5)
                // and 3 (0.5,0.5). The UVs span 0 to 0.5 on each axis.
                newUVs[i++] = new Vector2(x * 0.5f, z * 0.5f);
            }
        }

        i = 0;
        int y = 0;
        int z1 = 0;
        // Relate vertices to triangles
        triangles[i] = (y * 2) + z1;
        triangles[i + 1] = ((y + 1) * 2) + z1;
        triangles[i + 2] = (y * 2) + z1 + 1;
        triangles[i + 3] = ((y + 1) * 2) + z1;
        triangles[i + 4] = ((y + 1) * 2) + z1 + 1;
        triangles[i + 5] = (y * 2) + z1 + 1;

        m.vertices = newVertices;
        m.uv = newUVs;
        m.uv2 = newUVs;
        m.uv2 = newUVs;
        m.triangles = triangles;
        m.RecalculateNormals();
        return m;
    }

}
