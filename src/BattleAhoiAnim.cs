/*
 * Drives the looping decoration on a battle menu: a dot strip slides left forever, each bottom
 * line fades in and out at its own speed, and the scroll background trails the scroll thumb for a
 * parallax effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleAhoiAnim : MonoBehaviour {

    public GameObject moveDotsRoot;
    public List<GameObject> bottomLines = new List<GameObject>();
    
    public UISprite scrollBg;
    public GameObject scrollThumb;    

    Vector3 scrollBgStartPos;
    Vector3 scrollThumbStartPos;    
    
    private void Start()
    {
        PlayMoveDotsAnim();
        PlayBottomLinesAnim();
        // Rest positions are read once here; Update measures how far the thumb has moved from
        // them.
        scrollThumbStartPos = scrollThumb.transform.localPosition;
        scrollBgStartPos = scrollBg.transform.localPosition;
        
    }
    
    private void PlayMoveDotsAnim()
    {        
        Hashtable moveTo = new Hashtable();
        moveTo.Add("position", new Vector3(-500, 0, 0));
        moveTo.Add("time", 10.0f);
        moveTo.Add("islocal", true);
        moveTo.Add("looptype", iTween.LoopType.loop);
        moveTo.Add("easetype", iTween.EaseType.linear);

        iTween.MoveTo(moveDotsRoot, moveTo);
    }
    
    private void PlayBottomLinesAnim()
    {
        for (int i = 0; i < bottomLines.Count; ++i)
        {
            TweenAlpha alpha = bottomLines[i].AddComponent<TweenAlpha>();
            alpha.from = 1;
            alpha.to = 0;
            // A random duration of 0 to 10 seconds per line keeps the ping-pong fades out of step
            // with each other.
            alpha.duration = Random.Range(0f, 10f);
            alpha.style = UITweener.Style.PingPong;
        }
    }

   


    private void Update()
    {
        // The background moves half the thumb's offset in the opposite direction, so a thumb moved
        // +100 on x puts the background 50 to the left of its start.
        scrollBg.transform.localPosition = scrollBgStartPos - 0.5f * (scrollThumb.transform.localPosition - scrollThumbStartPos);
    }    
}
