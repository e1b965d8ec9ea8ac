/*
 * Base component for the stereo modes. It holds a horizontal shift that is linear in depth (zFact,
 * wFact) and two interlace flags, which subclasses read each frame. Callers set the shift directly
 * through SetShift or derive it from a near/far/separation range through SetMapping, and set the
 * flags through SetInterlace. DoPreCull is an empty hook for subclasses. MakeStripeMesh builds the
 * stripe quads that subclasses draw to split or recombine the two eye images.
 */
using UnityEngine;
using System;

[Serializable]
public class Interface3D : MonoBehaviour
{
  /// <summary>
  /// Returns one stripe's start and end along the stripe axis in x and y, plus a per-stripe value
  /// in z that is copied into all four of its vertices.
  /// </summary>
  public delegate Vector3 Position3D(int line);
  public delegate Rect UV3D(int line);
  
  protected bool doVerticalInterlace;
  protected bool doInterlaceShift;
  /// <summary>
  /// Slope and intercept of the shift as a function of depth: shift = zFact * depth + wFact.
  /// </summary>
  protected float zFact, wFact;

  public Interface3D() {}

  virtual public void SetShift(float zFact, float wFact) {
    this.zFact = zFact;
    this.wFact = wFact;
  }

  virtual public void SetInterlace(bool vertical, bool shift) {
    doVerticalInterlace = vertical;
    doInterlaceShift = shift;
  }

  virtual public void DoPreCull() { }

  /// <summary>
  /// Fits shift = zFact * z + wFact through (a, c) and (b, d), where a and b are the negated near
  /// and far distances. For example, a = -1, b = -3, c = 0.5, d = 1.5 gives zFact = (1.5 - 0.5) /
  /// -2 = -0.5 and wFact = 0.5 - 0.5 = 0, and z = -3 maps back to 1.5.
  /// </summary>
  virtual public void SetMapping(float near, float far, float separation, Matrix4x4 projection) {
    float a = -near;
    float b = -far;
    float c = 0.5f * separation * projection[3, 2] * a / projection[0, 0];
    float d = -separation * projection[3, 2] * b / projection[0, 0];

    float fact = b - a;
    // Equal near and far leave no slope, so the shift becomes the constant d.
    if (fact == 0) {
      zFact = 0;
      wFact = d;
      return;
    }

    zFact = (d - c) / fact;
    wFact = c - zFact * a;
  }

  /// <summary>
  /// Fills mesh with count quads of four vertices and two triangles each. With direction false the
  /// stripes are horizontal and span x -1..1; with true they are vertical and span y -1..1. The UV
  /// axes swap with the direction, so the rect's y range always runs across the stripe's width.
  /// </summary>
  virtual public void MakeStripeMesh(int count, bool direction, Mesh mesh, Position3D position, UV3D uv) {
    Vector3[] vertices = new Vector3[count * 4];
    Vector2[] uvs = new Vector2[count * 4];
    int[] triangles = new int[count * 6];

    for (int line = 0; line < count; line++) {
      Vector3 offset = new Vector3(0, 0, 0);
      Vector3 pos = position(line);
      vertices[line * 4 + 0] = new Vector3(direction ? pos.x : -1, direction ? -1 : pos.x, pos.z) + offset;
      vertices[line * 4 + 1] = new Vector3(direction ? pos.y : -1, direction ? -1 : pos.y, pos.z) + offset;
      vertices[line * 4 + 2] = new Vector3(direction ? pos.y :  1, direction ? 1 : pos.y, pos.z) + offset;
      vertices[line * 4 + 3] = new Vector3(direction ? pos.x :  1, direction ? 1 : pos.x, pos.z) + offset;
      Rect rect = uv(line);
      uvs[line * 4 + 0] = new Vector2(direction ? rect.yMin : rect.xMin, direction ? rect.xMin : rect.yMin);
      uvs[line * 4 + 1] = new Vector2(direction ? rect.yMax : rect.xMin, direction ? rect.xMin : rect.yMax);
      uvs[line * 4 + 2] = new Vector2(direction ? rect.yMax : rect.xMax, direction ? rect.xMax : rect.yMax);
      uvs[line * 4 + 3] = new Vector2(direction ? rect.yMin : rect.xMax, direction ? rect.xMax : rect.yMin);
      triangles[line * 6 + 0] = line * 4 + 0;
      triangles[line * 6 + 1] = line * 4 + 1;
      triangles[line * 6 + 2] = line * 4 + 3;
      triangles[line * 6 + 3] = line * 4 + 1;
      triangles[line * 6 + 4] = line * 4 + 2;
      triangles[line * 6 + 5] = line * 4 + 3;
    }
    
    // Clearing first keeps the old triangle indices from pointing past a smaller new vertex array.
    mesh.Clear();
    mesh.vertices = vertices;
    mesh.uv = uvs;
    mesh.triangles = triangles;
  }
}
