/*
 * Stereo mode that renders both eyes into halves of one temporary texture and interleaves them on
 * screen line by line. In DoPreCull the hidden copy camera takes the main camera's settings and is
 * squeezed into half the viewport, while the main camera is set to cull and clear nothing.
 * OnPostRender restores those two settings and renders the copy twice, with opposite
 * depth-dependent shifts, into the two halves. It then draws the stripe mesh so that alternate
 * screen lines sample alternate halves. The mesh is rebuilt only when the pixel size or either
 * interlace flag changes.
 */
using UnityEngine;
using System;

[Serializable]
public class Squashed3D : Interface3D
{
  Material recomposeMaterial;
  GameObject otherCamera;
  int meshWidth, meshHeight;
  bool meshDirection;
  bool meshShift;
  Mesh mesh;

  public Squashed3D() { }

  virtual public void Awake() {
    recomposeMaterial = new Material(Shader.Find("Hidden/DDD/Squashed3D"));
    // The copy camera stays inactive and hidden, so it draws only through explicit Render calls.
    otherCamera = new GameObject("Stereo Camera");
    otherCamera.AddComponent(typeof(Camera));
    otherCamera.SetActive(false);
    otherCamera.hideFlags = HideFlags.HideAndDontSave;
    otherCamera.camera.CopyFrom(camera);

    mesh = new Mesh();
  }

  virtual public void OnDestroy() {
    if (otherCamera) {
      // Puts back the culling mask and clear flags that DoPreCull zeroed, reading them from the
      // copy made before they changed.
      camera.cullingMask = otherCamera.camera.cullingMask;
      camera.clearFlags = otherCamera.camera.clearFlags;

      GameObject.Destroy(otherCamera);
    }
    // The material and mesh made in Awake go with the component.
    Destroy(recomposeMaterial);
    Destroy(mesh);
  }

  override public void DoPreCull() {
    if (!enabled || !gameObject.activeInHierarchy)
      return;

    // Copying before zeroing the main camera keeps the real culling mask and clear flags in the
    // copy, where OnPostRender and OnDestroy read them back.
    otherCamera.camera.CopyFrom(camera);

    camera.cullingMask = 0;
    camera.clearFlags = CameraClearFlags.Nothing;

    // Vertical interlace halves the width and doubles the aspect (left half); otherwise the height
    // and aspect are halved (bottom half). Either way the full view is squeezed into that half.
    if (doVerticalInterlace) {
      otherCamera.camera.rect = new Rect(otherCamera.camera.rect.x * 0.5f, otherCamera.camera.rect.y, otherCamera.camera.rect.width * 0.5f, otherCamera.camera.rect.height);
      otherCamera.camera.aspect = otherCamera.camera.aspect * 2;
    }
    else {
      otherCamera.camera.rect = new Rect(otherCamera.camera.rect.x, otherCamera.camera.rect.y * 0.5f, otherCamera.camera.rect.width, otherCamera.camera.rect.height * 0.5f);
      otherCamera.camera.aspect = otherCamera.camera.aspect * 0.5f;
    }

    if (camera.pixelWidth != meshWidth || camera.pixelHeight != meshHeight || meshDirection != doVerticalInterlace || meshShift != doInterlaceShift) {
      meshWidth = (int)camera.pixelWidth;
      meshHeight = (int)camera.pixelHeight;
      meshDirection = doVerticalInterlace;
      meshShift = doInterlaceShift;
      int lines = (int)(!meshDirection ? camera.pixelHeight : camera.pixelWidth);
      Position3D position = delegate(int line) {
        float width = 2.0f / lines;
        float y = line * width - 1.0f;
        return new Vector3(y, y + width, (line & 1) == 0 ? -1 : 1);
      };
      UV3D uv = delegate(int line) {
        float width = 1.0f / lines;
        bool shift = ((line & 1) == 0) != this.meshShift;
        return new Rect(0.0f, width * (line >> 1) + (shift ? 0 : 0.5f), 1.0f, width);
      };
      MakeStripeMesh(lines, meshDirection, mesh, position, uv);
    }
  }

  virtual public void OnPostRender() {
    if (!enabled || !gameObject.activeInHierarchy)
      return;

    Matrix4x4 oldMatrix = otherCamera.camera.worldToCameraMatrix;

    // One pixel-sized texture with a 16-bit depth buffer holds both halves and is released after
    // the recompose draw.
    RenderTexture temp = RenderTexture.GetTemporary((int)camera.pixelWidth, (int)camera.pixelHeight, 16);
    otherCamera.camera.targetTexture = temp;

    camera.cullingMask = otherCamera.camera.cullingMask;
    camera.clearFlags = otherCamera.camera.clearFlags;

    for (int p = 0; p < 2; p++) {
      Matrix4x4 translate = Matrix4x4.identity;
      // The matrix adds zFact * z + wFact to camera-space x. Pass 0 shifts one way into the first
      // half, and pass 1 shifts the other way.
      translate[0, 2] = p == 0 ? -zFact : zFact;
      translate[0, 3] = p == 0 ? -wFact : wFact;
      otherCamera.camera.worldToCameraMatrix = translate * oldMatrix;
      otherCamera.camera.Render();

      // Moves the viewport to the other half for the next pass; the next DoPreCull copy resets it.
      if (doVerticalInterlace)
        otherCamera.camera.rect = new Rect(otherCamera.camera.rect.x + 0.5f, otherCamera.camera.rect.y, otherCamera.camera.rect.width, otherCamera.camera.rect.height);
      else
        otherCamera.camera.rect = new Rect(otherCamera.camera.rect.x, otherCamera.camera.rect.y + 0.5f, otherCamera.camera.rect.width, otherCamera.camera.rect.height);
    }
    otherCamera.camera.clearFlags = camera.clearFlags;

    recomposeMaterial.SetTexture("_MainTex", temp);
    recomposeMaterial.SetPass(0);
    temp.filterMode = FilterMode.Point;
    // The screen is cleared before the mesh refills it from the temporary texture.
    GL.Clear(true, true, Color.black);
    Graphics.DrawMeshNow(mesh, Matrix4x4.identity);
    RenderTexture.ReleaseTemporary(temp);
  }
}
