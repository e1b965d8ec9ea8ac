/*
 * Bobs the lava 0.1 units up and down over 4 seconds in a ping-pong loop while turning it about Y
 * at one degree per second.
 */
using UnityEngine;

public class Lava : MonoBehaviour
{
	void Start ()
    {
        iTween.MoveBy(
            gameObject,
            iTween.Hash(
                "amount", new Vector3(0.0f, 0.1f, 0.0f),
                "time", 4f,
                "looptype", iTween.LoopType.pingPong,
                "easetype", iTween.EaseType.easeInOutSine)
            );
	}
	
    void Update ()
    {
        transform.Rotate(0.0f, Time.deltaTime, 0.0f);        
	}
}
