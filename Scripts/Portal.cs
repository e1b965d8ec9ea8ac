using UnityEngine;
using PathologicalGames;

/// <summary>
/// Portal particle effect on a timer that starts in Initialise. After 0.5s it plays the particles
/// and a sound; once 1.2s have passed since Initialise, it fades to the main menu and goes dormant.
/// </summary>
public class Portal : MonoBehaviour
{
    public ParticleSystem portal;
    private float timer;
    private const float PortalActivateTime = 0.5f;
    
    public PortalState State { get; private set; }

    void Awake()
    {
        portal = GetComponent<ParticleSystem>();
    }

    public void Initialise(Vector3 pos)
    {
        transform.position = pos;
		State = PortalState.WaitToActivate;
        timer = 0.0f;
    }
    
    public void Deactivate()
    {
        portal.Stop();
        State = PortalState.Dormant;
    }
    
    void Update()
    {
        // The timer keeps counting in every state, and it is not reset on activation, so the 1.2s
        // check is measured from Initialise.
        timer += Time.deltaTime;

        switch (State)
        {
            case PortalState.Dormant: break;

            case PortalState.WaitToActivate: WaitToActivate(); break;
            case PortalState.Active: HandleActivePortal(); break;
        }
    }

    private void WaitToActivate()
    {
        if (timer > PortalActivateTime)
        {
            portal.Play();
			AudioController.Play("EnterPortal");

            State = PortalState.Active;
        }
    }

    private void HandleActivePortal()
    {
        if (timer > 1.2f)
        {            
            GameManager.Instance.FadeOutScreen(0.8f, (int)Layer.MainMenu);
            State = PortalState.Dormant;
        }
    }
}
