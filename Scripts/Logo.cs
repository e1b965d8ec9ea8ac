/*
 * Menu logo. StartDrop moves it to startOffset and tweens it back to the position recorded in
 * Start. On landing it plays a sound, squashes and spawns a ground-hit particle at its base.
 */
using UnityEngine;
using PathologicalGames;
using System;
using Random = UnityEngine.Random;
 
public class Logo : MonoBehaviour
{
    public Vector3 startOffset;
    private Vector3 endOffset;
	public float dropTime;

	void Start ()
	{
        // The resting position is captured in world space here, while StartDrop sets startOffset
        // as a local position.
        endOffset = transform.position;
	}
    
	public void StartDrop()
    {
        transform.localPosition = startOffset;

        iTween.MoveTo(gameObject, iTween.Hash(
            "position", endOffset,
            "time", dropTime,
            "oncomplete", "OnEndDrop",
            "easetype", iTween.EaseType.easeInExpo));
    }

    private void OnEndDrop()
    {
		AudioController.Play("ShapeStop");
		
		iTween.PunchScale(gameObject, iTween.Hash(
	    	"amount", new Vector3(0.2f, -0.2f, 0.2f),
			"time", 0.5f));
			
		// Create particle animation at the foot of the vessel
		Vector3 pos = transform.position;
		// Fixed ground height for the impact particle, independent of where the logo rests.
		pos.y = -0.12f;
		
		Transform trans = PoolManager.Pools["MenuParticles"].prefabs["HitGround"];
		ParticleSystem explodePrefab = trans.GetComponent<ParticleSystem>();
		ParticleSystem particle = PoolManager.Pools["MenuParticles"].Spawn(explodePrefab, pos, transform.rotation);
		particle.transform.parent = this.transform;
	}
}
