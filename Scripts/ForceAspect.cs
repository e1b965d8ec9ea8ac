using UnityEngine;
 
/// <summary>
/// Letterboxes or pillarboxes the camera once in Start; later window size changes are not applied.
/// </summary>
public class ForceAspect : MonoBehaviour
{
    // Set this to the in-world distance between the left & right edges of your scene.
    public float targetAspectx = 16f;
	 
    // Set this to the in-world distance between the bottom & top edges of your scene.
    public float targetAspecty = 10f;

    void Start ()
	{
        float target = targetAspectx / targetAspecty;
        float window = (float)Screen.width / (float)Screen.height;
        // E.g. a 16:10 target on a 4:3 window gives 0.833: height 0.833 with bars of 0.083 top and
        // bottom.
        float adjustment = window / target;
        Camera camera = GetComponent<Camera>();
       
      	if (adjustment < 1.0f)
		{
            Rect ncr = camera.rect;
            ncr.width = 1;
            ncr.height = adjustment;
            ncr.x = 0;
            ncr.y = (1.0f - adjustment) / 2.0f;
            camera.rect = ncr;
        }
        else
		{
            // E.g. a 16:9 window gives an adjustment of 1.111, so width 0.9 and x 0.05.
            float scalewidth = 1.0f / adjustment;
            Rect ncr = camera.rect;
            ncr.width = scalewidth;
            ncr.height = 1;
            ncr.x = (1.0f - scalewidth) / 2.0f;
            ncr.y = 0;
            camera.rect = ncr;
        }
    }
}
