/*
 * Stereo mode that renders both eyes straight to the screen, one after the other, separated by
 * alternate pixel lines. DoPreCull skips all of this when both shift coefficients are zero.
 * Otherwise it shifts the main view one way, copies the camera into a hidden helper, stops the
 * main camera culling anything, and rebuilds two complementary stripe meshes when the size or an
 * interlace flag changes. OnPostRender restores the main camera, renders the first eye through the
 * helper, then sets the opposite shift and clears depth. It draws the stripe mesh, redraws the
 * background and renders the second eye.
 */
using UnityEngine;
using System;

[Serializable]
public class Standard3D : Interface3D
{
  Material clearMaterial;
  Material stripeMaterial;
  GameObject otherCamera;
  int meshWidth, meshHeight;
  bool meshDirection;
  bool meshShift;
  Mesh mesh, mesh2;
  bool all2D;
  
  public Standard3D() { }
  
  virtual public void Awake() {
    otherCamera = new GameObject("Stereo Camera");
    otherCamera.AddComponent(typeof(Camera));
    otherCamera.SetActive(false);
    otherCamera.hideFlags = HideFlags.HideAndDontSave;
    
    stripeMaterial = new Material(Shader.Find("Hidden/DDD/Standard3D"));

    mesh = new Mesh();
    mesh2 = new Mesh();
    // Clear material built from inline ShaderLab: one pass drawing a _Color fixed colour with
    // ZTest Less, no culling and no depth writes.
    clearMaterial = new Material(
        "Shader \"Stereo Clear\" {" +
        "Properties {" +
        "\t_Color (\"Clear Color\", COLOR) = (1,1,1,1)" +
        "}" +
        "SubShader {" +
        "\tPass {" +
        "\t\tZTest Less Cull Off ZWrite Off" +
        "       Color [_Color] }" +
        "}" +
        "}");
  }
  
  virtual public void OnDestroy() {
    camera.ResetWorldToCameraMatrix();
    GameObject.Destroy(otherCamera);
    // The materials and meshes made in Awake go with the component.
    Destroy(clearMaterial);
    Destroy(stripeMaterial);
    Destroy(mesh);
    Destroy(mesh2);
  }

  override public void DoPreCull() {
    // Zero on both coefficients means both eyes match, so the frame renders as a normal single
    // view.
    all2D = zFact == 0 && wFact == 0;
    if (all2D)
      return;

    Matrix4x4 translate = Matrix4x4.identity;
    translate[0, 2] = -zFact;
    translate[0, 3] = -wFact;
    // The first eye gets the negative shift; the copy below takes this matrix and the real culling
    // mask before the main mask is zeroed.
    camera.worldToCameraMatrix = translate * camera.worldToCameraMatrix;

    otherCamera.camera.CopyFrom(camera);
    camera.cullingMask = 0;

    if (camera.pixelWidth != meshWidth || camera.pixelHeight != meshHeight || meshDirection != doVerticalInterlace || meshShift != doInterlaceShift) {
      meshWidth = (int)camera.pixelWidth;
      meshHeight = (int)camera.pixelHeight;
      meshDirection = doVerticalInterlace;
      meshShift = doInterlaceShift;
      // Each mesh has lines / 2 stripes, one line wide and two lines apart. With 4 lines, mesh
      // covers -1..-0.5 and 0..0.5 while mesh2 covers -0.5..0 and 0.5..1; meshShift swaps them. An
      // odd line count leaves the last line out of both meshes.
      int lines = (int)(!meshDirection ? camera.pixelHeight : camera.pixelWidth);
      Position3D position = delegate(int line) {
        float width = 2.0f / lines;
        float y = line * width * 2.0f - 1.0f;
        if (this.meshShift)
          y += width;
        return new Vector3(y, y + width, -1);
      };
      Position3D position2 = delegate(int line) {
        float width = 2.0f / lines;
        float y = line * width * 2.0f - 1.0f;
        if (!this.meshShift)
          y += width;
        return new Vector3(y, y + width, -1);
      };
      // Every stripe maps the whole texture.
      UV3D uv = delegate(int line) { return new Rect(0, 0, 1, 1); };
      MakeStripeMesh(lines / 2, meshDirection, mesh, position, uv);
      MakeStripeMesh(lines / 2, meshDirection, mesh2, position2, uv);
    }
  }

  virtual public void OnPostRender() {
    if (!enabled || !gameObject.activeInHierarchy || all2D)
      return;

    // Undoes the DoPreCull shift so the second eye's matrix is built from the unshifted view.
    camera.ResetWorldToCameraMatrix();
    camera.cullingMask = otherCamera.camera.cullingMask;
    // With depth-only clearing, mesh2 is drawn with the stripe material before the first eye
    // renders.
    if (camera.clearFlags == CameraClearFlags.Depth) {
      stripeMaterial.SetPass(0);
      Graphics.DrawMeshNow(mesh2, Matrix4x4.identity);
    }

    // The helper must not clear, so it draws over what is already on screen.
    otherCamera.camera.clearFlags = CameraClearFlags.Nothing;
    otherCamera.camera.Render();

    Matrix4x4 translate = Matrix4x4.identity;
    translate[0, 2] = zFact;
    translate[0, 3] = wFact;
    otherCamera.camera.worldToCameraMatrix = translate * camera.worldToCameraMatrix;

    // Clears depth only, keeping the first eye's colour.
    GL.Clear(true, false, Color.black);
    
    stripeMaterial.SetPass(0);
    Graphics.DrawMeshNow(mesh, Matrix4x4.identity);

    // The background is redrawn after the stripes: either the skybox without clearing depth, or a
    // full-pixel quad in the background colour drawn with each clear-material pass.
    if (camera.clearFlags == CameraClearFlags.Skybox)
      GL.ClearWithSkybox(false, otherCamera.camera);
    else if (camera.clearFlags == CameraClearFlags.SolidColor) {
      GL.PushMatrix();
      GL.LoadPixelMatrix();
      clearMaterial.SetColor("_Color", camera.backgroundColor);
      for (int i = 0; i < clearMaterial.passCount; ++i) {
        clearMaterial.SetPass(i);
        GL.Begin(GL.QUADS);
        GL.Vertex3(0, 0, 0);
        GL.Vertex3(camera.pixelWidth, 0, 0);
        GL.Vertex3(camera.pixelWidth, camera.pixelHeight, 0);
        GL.Vertex3(0, camera.pixelHeight, 0);
        GL.End();
      }
      GL.PopMatrix();
    }

    otherCamera.camera.Render();
  }
}
