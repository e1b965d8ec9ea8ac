/*
 * Post-process stereo mode that shifts each pixel row of the finished image, or each column when
 * doVerticalInterlace is set, by an amount taken from the camera's depth texture. DoPreCull turns
 * on a depth texture if none is set. It rebuilds a one-stripe-per-pixel mesh whenever the pixel
 * size or the direction changes. OnRenderImage draws that mesh with the Hidden/DDD/Power3D
 * material and passes the linear shift from SetMapping as _Shift. SetMapping therefore computes
 * zFact and wFact in depth-buffer units rather than eye-space distance.
 */
using UnityEngine;
using System;

[Serializable]
public class Power3D : Interface3D
{
  Material depthMaterial;
  bool depthNormals;
  int meshWidth, meshHeight;
  bool meshDirection;
  Mesh mesh;

  public Power3D() { }

  virtual public void Awake() {
    depthMaterial = new Material(Shader.Find("Hidden/DDD/Power3D"));
    mesh = new Mesh();
  }

  virtual public void OnDestroy() {
    // The material and mesh made in Awake go with the component.
    Destroy(depthMaterial);
    Destroy(mesh);
  }

  override public void DoPreCull() {
    if (camera.depthTextureMode == DepthTextureMode.None)
      camera.depthTextureMode = DepthTextureMode.Depth;
    if (camera.pixelWidth != meshWidth || camera.pixelHeight != meshHeight || meshDirection != doVerticalInterlace) {
      meshWidth = (int)camera.pixelWidth;
      meshHeight = (int)camera.pixelHeight;
      meshDirection = doVerticalInterlace;
      int lines = (int)(!meshDirection ? camera.pixelHeight : camera.pixelWidth);
      Position3D position = delegate(int line) {
        float width = 2.0f / lines;
        float y = line * width - 1.0f;
        return new Vector3(y, y + width, (line & 1) == 0 ? -1 : 1);
      };
      UV3D uv = delegate(int line) {
        float width = 1.0f / lines;
        return new Rect(0.0f, width * line, 1.0f, width);
      };
      MakeStripeMesh(lines, meshDirection, mesh, position, uv);
    }
  }

  virtual public void OnRenderImage(RenderTexture src, RenderTexture dest) {
    // Interlace shift negates both coefficients before they reach the shader.
    int shiftDir = !doInterlaceShift ? 1 : -1;
    depthMaterial.SetVector("_Shift", new Vector4(zFact * shiftDir, wFact * shiftDir, 0, 0));
    depthMaterial.SetTexture("_MainTex", src);
    // Pass 1 is used when the camera produces a DepthNormals texture, pass 0 otherwise.
    depthMaterial.SetPass(camera.depthTextureMode == DepthTextureMode.DepthNormals ? 1 : 0);
    // Point filtering keeps each one-pixel stripe from blending with its neighbours.
    src.filterMode = FilterMode.Point;
    Graphics.SetRenderTarget(dest);
    Graphics.DrawMeshNow(mesh, Matrix4x4.identity);
  }

  override public void SetMapping(float near, float far, float separation, Matrix4x4 projection) {
    float a1, b1;
    // a1 and b1 are the NDC depths of the -near and -far eye-space planes under this projection.
    a1 = (projection[2, 2] * -near + projection[2, 3]) / (projection[3, 2] * -near);
    b1 = (projection[2, 2] * -far + projection[2, 3]) / (projection[3, 2] * -far);

    float near2NDC = (projection[2, 2] * -camera.nearClipPlane + projection[2, 3]) / (projection[3, 2] * -camera.nearClipPlane);
    // A camera near plane that lands below -0.5 in NDC marks a -1..1 depth range, so a1 and b1 are
    // remapped into 0..1.
    if (near2NDC < -0.5f) {
      a1 = a1 * 0.5f + 0.5f;
      b1 = b1 * 0.5f + 0.5f;
    }

    // The shift is -0.25 * separation at a1 and 0.5 * separation at b1.
    const float pixelWidthSep = -0.5f;
    float c = pixelWidthSep * separation * 0.5f;
    float d = separation * 0.5f;

    float fact = b1 - a1;
    if (fact == 0) {
      zFact = 0;
      wFact = d;
    }
    else {
      zFact = (d - c) / fact;
      wFact = c - zFact * a1;
    }

    // For DepthNormals the line is rewritten for the stored value x by substituting depthSlope * x
    // + depthOffset for the depth. With near 1 and far 11, that substitution gives 1.1 at x = 0
    // and 1.0 at x = 1.
    if (camera.depthTextureMode == DepthTextureMode.DepthNormals) {
	    float camRange = camera.farClipPlane - camera.nearClipPlane;
	    float depthSlope = -camera.nearClipPlane / camRange;
	    float depthOffset = camera.farClipPlane / camRange;

	    wFact += depthOffset * zFact;
	    zFact = depthSlope * zFact;
	  }
  }
}
