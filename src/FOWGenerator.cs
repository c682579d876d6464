using UnityEngine;
using System.Collections.Generic;



/// <summary>
/// Builds a textureSize x textureSize fog mask from circular revealers, blurs it and publishes it
/// to shaders as _FogTex0 with FOWParams for world-to-UV mapping.
/// </summary>
public class FOWGenerator : MonoBehaviour
{ 
    /// <summary>
    /// Update moves Idle to NeedUpdate to UpdateTexture and back; each step takes one frame, so a
    /// change reaches the texture at the earliest two frames after the interval expires.
    /// </summary>
    public enum State
    {
        Idle,
        NeedUpdate,
        UpdateTexture,
    }
    /// <summary>
    /// A revealer is an object that digs holes in FOW.
    /// You can dig a one-time hole and forget about it, or potentially
    /// use this for revealing explored area.
    /// </summary>

    public class Revealer
    {
        public Vector3 pos = Vector3.zero;
        private bool _active = false;
        public float inner = 0f;
        public float outer = 0f;

        /// <summary>
        /// Per-revealer mask in texture cells; it is reused every rebuild until set to null, so
        /// changing pos, inner or outer has no effect until the cache is cleared.
        /// </summary>
        public bool[] cachedBuffer = null;
        public int cachedSize = 0;
        public int cachedX = 0;
        public int cachedY = 0;

        public bool isActive
        {
            set
            {
                // Set FOW to recalculate if revealer is changed on/off
                if(_active != value) revealerChanged = true;
                _active = value;
            }
            get
            {
                return _active;
            }
        }
    }

    /// <summary>
    /// Each revealer is part of the revealers list used for the calculation.
    /// </summary>

    static List<Revealer> mRevealers = new List<Revealer>();

    /// <summary>
    /// New operations can be added and deleted while the list is being processed.
    /// </summary>

    static List<Revealer> mAdded = new List<Revealer>();
    /// <summary>
    /// Removals are applied after additions in UpdateBuffer, so a revealer created and deleted
    /// before the next rebuild ends up absent.
    /// </summary>
    static List<Revealer> mRemoved = new List<Revealer>();
    static bool revealerChanged = false;
    static float counter = 0.0f;
    static bool bUpdate = false;

    /// <summary>
    /// Each revealer must be created in order to function.
    /// </summary>

    static public FOWGenerator.Revealer CreateRevealer()
    {
        FOWGenerator.Revealer rev = new FOWGenerator.Revealer();
        // Goes through the setter while _active is already false, so this does not mark the fog as
        // changed.
        rev.isActive = false; // Need to be activated to generate
        mAdded.Add(rev);
        bUpdate = true;
        counter = 0.0f;
        return rev;
    }

    /// <summary>
    /// It's sometimes useful to be able to delete revealers.
    /// </summary>

    static public void DeleteRevealer (FOWGenerator.Revealer rev) { mRemoved.Add(rev); }
    static public FOWGenerator instance;
    protected Transform mTrans;

    protected Vector3 mOrigin = Vector3.zero;
    
    protected Color32[] mBuffer1;
    protected Color32[] mBuffer2;
    public int worldSize = 9512;
    public int textureSize = 128;
    public float updateFrequency = 0.1f;

    public Texture2D mTexture0;

    public float textureBlendTime = 0.5f;
    protected float mNextUpdate = 0f;
    protected int mScreenHeight = 0;
    protected State mState = State.Idle;

    void Awake () { instance = this; }

    /// <summary>
    /// Initialize all variables and set the FOW.
    /// </summary>

    void Start ()
    {
        mTrans = transform;
        mOrigin = mTrans.position;
        // mOrigin is the world corner of the covered square; e.g. a transform at x=0 with
        // worldSize 9512 gives x=-4756.
        mOrigin.x -= worldSize * 0.5f;
        mOrigin.z -= worldSize * 0.5f;

        // Create the buffers for the FOW
        int total = textureSize * textureSize;
        mBuffer1 = new Color32[total];
        mBuffer2 = new Color32[total];
        UpdateBuffer();
        UpdateTexture();

        mNextUpdate = Time.time + updateFrequency;
 
    }


    public int blurIterations;
 
    /// <summary>
    /// In game mode update the buffer and the texture at constant intervals.
    /// </summary>

    void Update()
    {
        switch (mState)
        {
            case State.Idle:
                {


                    float time = Time.time;

                    // bUpdate is never cleared here, so once set it keeps allowing a rebuild check
                    // every updateFrequency seconds; the check is cheap when nothing changed.
                    if (mNextUpdate < time && bUpdate)
                    {
                        mNextUpdate = time + updateFrequency;
                        mState = State.NeedUpdate;
                    }
                }
                break;

            case State.NeedUpdate:
                {
                    counter += Time.deltaTime;

                    if (UpdateBuffer())
                        mState = State.UpdateTexture;
                    else
                        mState = State.Idle;
                }
                break;

            default: UpdateTexture(); break;
        }

    }
    
    /// <summary>
    /// Show some debug information.
    /// </summary>

    void OnDrawGizmosSelected ()
    {
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(new Vector3(0f, 5f, 0f), new Vector3(worldSize, 10f, worldSize));
    }

    [ContextMenu("Refresh")]
    void MarkAsChanged ()
    {
        revealerChanged = true;
        mNextUpdate = 0.0f;
        bUpdate = true;
    }

    bool UpdateBuffer()
    {

        while (mAdded.Count > 0)
        {
            int idx = mAdded.Count - 1;
            mRevealers.Add(mAdded[idx]);
            mAdded.RemoveAt(idx);
            revealerChanged = true;
        }

        while (mRemoved.Count > 0)
        {
            int idx = mRemoved.Count - 1;
            mRevealers.Remove(mRemoved[idx]);
            mRemoved.RemoveAt(idx);
            revealerChanged = true;
        }

        // Skips the clear, reveal and blur entirely when no revealer was added, removed or
        // toggled, leaving the texture untouched.
        if (!revealerChanged)
            return false;
        revealerChanged = false;

        // Default all the FOW to black
        for (int i = 0, imax = mBuffer1.Length; i < imax; ++i) mBuffer1[i].r = 0;

        // This value is needed to convert from world coordinate space to texture coordinates
        float worldToTex = (float)textureSize / worldSize;

        // Now revealers " dig up holes " in a safe fog of war
        for (int x = 0; x < mRevealers.Count; ++x)
        {
            FOWGenerator.Revealer rev = mRevealers[x];

            // Skip revealers that are currently not active
            if (!rev.isActive) continue;

            // Revealer's position in texture coordinates
            Reveal(rev, worldToTex);
        }
        // Each pass is a 3x3 box average, so the visible edge spreads about one texel per
        // iteration; zero iterations leaves hard edges.
        for (int i = 0; i < blurIterations; i++)
        {
            Blur();
        }
        return true;
    }
    void Reveal(FOWGenerator.Revealer r, float worldToTex)
    {
        // The circle is computed once and then stamped; later rebuilds only copy the cached cells.
        if (r.cachedBuffer == null)
        {
            RevealCached(r, worldToTex);
        }

        Color32 visible = new Color32(255, 255, 255, 255);

        for (int ty = r.cachedY, ty2 = r.cachedY + r.cachedSize; ty < ty2; ++ty)
        {
            // Cells falling outside the texture are skipped, so revealers near or past the edge
            // are clipped rather than wrapped.
            if (ty > -1 && ty < textureSize)
            {
                int offset = ty * textureSize;
                int offset2 = (ty - r.cachedY) * r.cachedSize;

                for (int tx = r.cachedX, tx2 = r.cachedX + r.cachedSize; tx < tx2; ++tx)
                {
                    if (tx > -1 && tx < textureSize)
                    {
                        int idx2 = (tx - r.cachedX) + offset2;

                        if (r.cachedBuffer[idx2])
                            mBuffer1[tx + offset] = visible;
                    }
                }
            }
        }
    }


    void RevealCached(FOWGenerator.Revealer r, float worldToTex)
    {
        Vector3 worldPos = r.pos;

        // Convert the coordinates from world to texture space
        int xmin = Mathf.FloorToInt((worldPos.x - r.outer) * worldToTex);
        int ymin = Mathf.FloorToInt((worldPos.z - r.outer) * worldToTex);
        int xmax = Mathf.FloorToInt((worldPos.x + r.outer) * worldToTex);
        int ymax = Mathf.FloorToInt((worldPos.z + r.outer) * worldToTex);

        int xc = Mathf.FloorToInt(worldPos.x * worldToTex);
        int yc = Mathf.FloorToInt(worldPos.z * worldToTex);

        xc = Mathf.Clamp(xc, 0, textureSize - 1);
        yc = Mathf.Clamp(yc, 0, textureSize - 1);

        // Width equals height, taken from the larger extent; e.g. outer 30 at 0.0135 cells/unit gives a
        // size of 0 or 1 cell.
        int size = Mathf.Max(xmax - xmin, ymax - ymin);
        r.cachedBuffer = new bool[size * size];
        r.cachedSize = size;
        r.cachedX = xmin;
        r.cachedY = ymin;
        for (int i = 0, imax = size * size; i < imax; ++i)
        {
            r.cachedBuffer[i] = false;
        }

        // Squaring the radiuses allows us to compare squared distances (faster than non-squared)
        int inner = Mathf.FloorToInt(r.inner * r.inner * worldToTex * worldToTex);
        int outer = Mathf.FloorToInt(r.outer * r.outer * worldToTex * worldToTex);

        for (int ty = ymin; ty < ymax; ++ty)
        {
            if (ty > -1 && ty < textureSize)
            {
                for (int tx = xmin; tx < xmax; ++tx)
                {
                    if (tx > -1 && tx < textureSize)
                    {
                        int loc_x = tx - xc;

                        int loc_y = ty - yc;

                        int dist = loc_x * loc_x + loc_y * loc_y;

                        // The centre cell is always revealed, even when both radii round down to
                        // zero.
                        if (dist < inner || xc == tx && yc == ty)
                        {
                            r.cachedBuffer[(tx - xmin) + (ty - ymin) * size] = true;
                        }
                        else if (dist < outer)
                        {
                            // Direction from the revealer
                            Vector2 dir = new Vector2(loc_x, loc_y);
                            dir.Normalize();

                            // dir is scaled by inner converted to texture units; the ring
                            // cell is revealed only if that point lands inside the texture.
                            dir *= r.inner * worldToTex;

                            int vx = xc + Mathf.FloorToInt(dir.x);
                            int vy = yc + Mathf.FloorToInt(dir.y);

                            if (vx > -1 && vx < textureSize && vy > -1 && vy < textureSize)
                            {
                                r.cachedBuffer[(tx - xmin) + (ty - ymin) * size] = true;
                            }
                        }
                    }
                }
            }
        }
    }
    void Blur()
    {

        Color32 c;

        for (int y = 0; y < textureSize; ++y)
        {
            int i0 = y * textureSize;
            int y0 = y - 1;
            // Edges clamp to the border cell, so border cells count themselves twice in the
            // 9-sample average.
            if (y0 < 0) y0 = 0;
            int y2 = y + 1;
            if (y2 == textureSize) y2 = y;

            y0 *= textureSize;
            y2 *= textureSize;

            for (int x = 0; x < textureSize; ++x)
            {
                int x0 = x - 1;
                if (x0 < 0) x0 = 0;
                int x2 = x + 1;
                if (x2 == textureSize) x2 = x;

                int addr000 = i0 + x;

                int alpha = mBuffer1[addr000].r;
                alpha += mBuffer1[x0 + i0].r;
                alpha += mBuffer1[x2 + i0].r;
                alpha += mBuffer1[x + y0].r;
                alpha += mBuffer1[x + y2].r;
                alpha += mBuffer1[x0 + y0].r;
                alpha += mBuffer1[x2 + y0].r;
                alpha += mBuffer1[x0 + y2].r;
                alpha += mBuffer1[x2 + y2].r;

                c = mBuffer2[addr000];

                // Max sum is 9*255=2295, which fits in int; dividing by 9 keeps the result within
                // a byte.
                c.r = (byte)(alpha / 9);
                mBuffer2[addr000] = c;
            }
        }

        // Swapping makes mBuffer1 hold the blurred result for the next pass and for UpdateTexture.
        Color32[] temp = mBuffer1;
        mBuffer1 = mBuffer2;
        mBuffer2 = temp;
    }


    /// <summary>
    /// Update the alpha texture based on the coordinates within the buffer.
    /// </summary>

    void UpdateTexture ()
    {
        // The texture is recreated when the screen height changes or none exists, and that path
        // also consumes a pending UpdateTexture state.
        if (mScreenHeight != Screen.height || mTexture0 == null)
        {
            mScreenHeight = Screen.height;
            // Destroying the old texture before replacing it avoids leaking GPU memory on each
            // recreate.
            if (mTexture0 != null) Object.Destroy(mTexture0);

            // Update the 'to' texture
            mTexture0 = new Texture2D(textureSize, textureSize, TextureFormat.ARGB32, false);
            mTexture0.wrapMode = TextureWrapMode.Clamp;
            mTexture0.SetPixels32(mBuffer1);
            mTexture0.Apply();
            mState = State.Idle;
        }
        else if (mState == State.UpdateTexture)
        {
            // Update the 'to' texture
            mTexture0.SetPixels32(mBuffer1);
            mTexture0.Apply();
            mState = State.Idle;
        }

        // Update the global parameters
        Shader.SetGlobalTexture("_FogTex0", mTexture0);



        // This parameter will shift the texture to UV space from world space 
        float MathOWF2WorldSize = 1.0f / (float)worldSize;
        Transform trans = transform;
        float scaleX = trans.position.x - ((float)worldSize * 0.5f);
        float scaleZ = trans.position.z - ((float)worldSize * 0.5f);
        // Shaders compute UV = world * (1/worldSize) + op; e.g. a transform at 0 gives op.x = 0.5,
        // so world x=0 maps to the texture centre.
        Vector4 op = new Vector4(-scaleX * MathOWF2WorldSize, -scaleZ * MathOWF2WorldSize, 0f, 0f);
        Shader.SetGlobalVector("FOWParams", op);
    }

    /// <summary>
    /// Only allows the next interval check to run; it does not mark the fog as changed, so nothing
    /// is rebuilt unless a revealer toggled.
    /// </summary>
    public static void ForceUpdate()
    {
        bUpdate = true;
        counter = 0.0f;
    }
}
