/*
 * Side-by-side or top-and-bottom stereo mode: the main camera draws one eye into one half of its
 * viewport and a hidden copy camera draws the other eye into the other half. DoPreCull copies the
 * camera, mirrors whether a GUILayer is present, halves the main viewport and applies opposite
 * depth-dependent shifts to the two view matrices. OnPostRender restores the main viewport, moves
 * the copy into the other half and renders it. OnPostRender depends on DoPreCull having run that
 * frame, since it reads the copy's unsqueezed rect.
 */
using UnityEngine;
using System;

[Serializable]
public class SquashedLR : Interface3D
{
  GameObject otherCamera;

  public SquashedLR() { }

  virtual public void Awake() {
    otherCamera = new GameObject("Stereo Camera");
    otherCamera.AddComponent(typeof(Camera));
    otherCamera.SetActive(false);
    otherCamera.hideFlags = HideFlags.HideAndDontSave;
  }

  virtual public void OnDestroy() {
    // Undoes the aspect and view matrix that DoPreCull forced on the main camera.
    camera.ResetAspect();
    camera.ResetWorldToCameraMatrix();
    if (otherCamera)
      GameObject.Destroy(otherCamera);
  }

  override public void DoPreCull() {
    if (!enabled || !gameObject.activeInHierarchy)
      return;

    camera.ResetAspect();
    otherCamera.camera.CopyFrom(camera);
    // The copy gets a GUILayer when the main camera's object has one and loses it when the object
    // has none.
    GUILayer otherLayer = (GUILayer)otherCamera.GetComponent(typeof(GUILayer));
    if (gameObject.GetComponent(typeof(GUILayer)) && !otherLayer)
      otherCamera.AddComponent(typeof(GUILayer));
    else if (!gameObject.GetComponent(typeof(GUILayer)) && otherLayer)
      GameObject.Destroy(otherLayer);

    // Vertical interlace halves the width and doubles the aspect (left half); otherwise the height
    // and aspect are halved (bottom half).
    if (doVerticalInterlace) {
      camera.rect = new Rect(camera.rect.x * 0.5f, camera.rect.y, camera.rect.width * 0.5f, camera.rect.height);
      camera.aspect = camera.aspect * 2;
    }
    else {
      camera.rect = new Rect(camera.rect.x, camera.rect.y * 0.5f, camera.rect.width, camera.rect.height * 0.5f);
      camera.aspect = camera.aspect * 0.5f;
    }

    Matrix4x4 translate = Matrix4x4.identity;
    // Without interlace shift, the main camera gets the negative shift and the copy the positive;
    // the flag swaps them.
    int sign = !doInterlaceShift ? -1 : 1;
    translate[0, 2] = zFact * sign;
    translate[0, 3] = wFact * sign;
    camera.worldToCameraMatrix = translate * camera.worldToCameraMatrix;

    sign = -sign;
    translate[0, 2] = zFact * sign;
    translate[0, 3] = wFact * sign;
    // The copy was taken before the main matrix changed, so its shift is applied to the unshifted
    // view.
    otherCamera.camera.worldToCameraMatrix = translate * otherCamera.camera.worldToCameraMatrix;
  }

  virtual public void OnPostRender() {
    if (!enabled || !gameObject.activeInHierarchy)
      return;

    // The copy still holds the main camera's pre-squeeze rect, which puts the main viewport back.
    camera.rect = otherCamera.camera.rect;
    if (doVerticalInterlace) {
      // Halving and then offsetting by 0.5 gives the right half for vertical interlace.
      otherCamera.camera.rect = new Rect(otherCamera.camera.rect.x * 0.5f, otherCamera.camera.rect.y, otherCamera.camera.rect.width * 0.5f, otherCamera.camera.rect.height);
      otherCamera.camera.rect = new Rect(otherCamera.camera.rect.x + 0.5f, otherCamera.camera.rect.y, otherCamera.camera.rect.width, otherCamera.camera.rect.height);
      otherCamera.camera.aspect = otherCamera.camera.aspect * 2;
    }
    else {
      // Same halving and offset on the height, giving the top half.
      otherCamera.camera.rect = new Rect(otherCamera.camera.rect.x, otherCamera.camera.rect.y * 0.5f, otherCamera.camera.rect.width, otherCamera.camera.rect.height * 0.5f);
      otherCamera.camera.rect = new Rect(otherCamera.camera.rect.x, otherCamera.camera.rect.y + 0.5f, otherCamera.camera.rect.width, otherCamera.camera.rect.height);
      otherCamera.camera.aspect = otherCamera.camera.aspect * 0.5f;
    }

    otherCamera.camera.Render();
  }
}
