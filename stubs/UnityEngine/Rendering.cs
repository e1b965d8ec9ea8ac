// Stand-in for Unity's cameras and drawing (UnityEngine). Cameras keep their real projection and
// view matrices and send their render callbacks; drawing itself draws nothing, though a Mesh keeps
// the vertices, uv and triangles it is given.
using System;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox, SolidColor, Depth, Nothing }

	public enum DepthTextureMode { None, Depth, DepthNormals }

	public enum FogMode { Linear, Exponential, ExponentialSquared }

	public enum FilterMode { Point, Bilinear }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public DepthTextureMode depthTextureMode;
		public Color backgroundColor;
		public RenderTexture targetTexture;
		private float? customAspect;
		private Matrix4x4? customProjection;
		private Matrix4x4? customWorldToCamera;

		public static Camera main
		{
			get
			{
				foreach (GameObject go in Engine.Objects())
				{
					Camera cam = go.GetComponent<Camera>();
					if (cam != null && cam.enabled && go.tag == "MainCamera" && go.activeInHierarchy)
					{
						return cam;
					}
				}
				return null;
			}
		}

		public float pixelWidth { get { return rect.width * Screen.width; } }
		public float pixelHeight { get { return rect.height * Screen.height; } }

		public float aspect
		{
			get { return customAspect ?? pixelWidth / pixelHeight; }
			set { customAspect = value; }
		}

		public void ResetAspect() { customAspect = null; }

		private float TanHalfFov { get { return MathF.Tan(fieldOfView * MathF.PI / 360f); } }

		/// <summary>A perspective projection, laid out as Unity reports it.</summary>
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (customProjection.HasValue)
				{
					return customProjection.Value;
				}
				Matrix4x4 m = new Matrix4x4();
				float f = 1f / TanHalfFov;
				m.m00 = f / aspect;
				m.m11 = f;
				m.m22 = (farClipPlane + nearClipPlane) / (nearClipPlane - farClipPlane);
				m.m23 = 2f * farClipPlane * nearClipPlane / (nearClipPlane - farClipPlane);
				m.m32 = -1f;
				return m;
			}
			set { customProjection = value; }
		}

		public void ResetProjectionMatrix() { customProjection = null; }

		/// <summary>The camera's world-to-local transform with z flipped, as Unity's view matrix is.</summary>
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				if (customWorldToCamera.HasValue)
				{
					return customWorldToCamera.Value;
				}
				Quaternion q = transform.rotation;
				Vector3 p = transform.position;
				Vector3[] axes = { q * new Vector3(1f, 0f, 0f), q * Vector3.up, q * Vector3.forward };
				Matrix4x4 m = Matrix4x4.identity;
				for (int row = 0; row < 3; row++)
				{
					float sign = row == 2 ? -1f : 1f;
					Vector3 a = axes[row];
					m[row, 0] = sign * a.x;
					m[row, 1] = sign * a.y;
					m[row, 2] = sign * a.z;
					m[row, 3] = -sign * (a.x * p.x + a.y * p.y + a.z * p.z);
				}
				return m;
			}
			set { customWorldToCamera = value; }
		}

		public void ResetWorldToCameraMatrix() { customWorldToCamera = null; }

		public void CopyFrom(Camera other)
		{
			fieldOfView = other.fieldOfView;
			nearClipPlane = other.nearClipPlane;
			farClipPlane = other.farClipPlane;
			rect = other.rect;
			cullingMask = other.cullingMask;
			clearFlags = other.clearFlags;
			depthTextureMode = other.depthTextureMode;
			backgroundColor = other.backgroundColor;
			targetTexture = other.targetTexture;
			customAspect = other.customAspect;
			customProjection = other.customProjection;
			customWorldToCamera = other.customWorldToCamera;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
			gameObject.layer = other.gameObject.layer;
		}

		private Vector3 ViewportDirection(float vx, float vy)
		{
			return new Vector3((2f * vx - 1f) * TanHalfFov * aspect, (2f * vy - 1f) * TanHalfFov, 1f);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			float vx = (position.x - rect.x * Screen.width) / pixelWidth;
			float vy = (position.y - rect.y * Screen.height) / pixelHeight;
			Vector3 dir = transform.rotation * ViewportDirection(vx, vy);
			return new Ray(transform.position + dir * nearClipPlane, dir);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			return transform.position + transform.rotation * (ViewportDirection(position.x, position.y) * position.z);
		}

		/// <summary>Sends this camera's callbacks: OnPreCull, OnPostRender and OnRenderImage.</summary>
		public void Render()
		{
			foreach (Component c in gameObject.components.ToArray())
			{
				if (c is MonoBehaviour && !c.destroyed)
				{
					Engine.Invoke(c, "OnPreCull");
				}
			}
			foreach (Component c in gameObject.components.ToArray())
			{
				if (c is MonoBehaviour && !c.destroyed)
				{
					Engine.Invoke(c, "OnPostRender");
					Engine.Invoke(c, "OnRenderImage", new RenderTexture(), new RenderTexture());
				}
			}
		}
	}

	public class GUILayer : Behaviour { }

	public class Light : Behaviour
	{
		public float intensity = 1f;
	}

	public class ParticleSystem : Component
	{
		public void Play() { }
		public void Stop() { }
	}

	public static class RenderSettings
	{
		public static bool fog;
		public static Color fogColor;
		public static FogMode fogMode;
		public static float fogDensity;
		public static float fogStartDistance;
		public static float fogEndDistance;
		public static Material skybox;
	}

	public class Shader : Object
	{
		/// <summary>
		/// Find always returns a new shader with the requested name, even a name no shader has,
		/// whereas Unity returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Texture : Object { }

	public class RenderTexture : Texture
	{
		public FilterMode filterMode;

		/// <summary>
		/// The width, height and depth are ignored and each call makes a new texture, whereas Unity
		/// hands out a pooled texture of the requested size.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(); }
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public class Material : Object
	{
		public Material(Shader shader) { }
		public Material(string shaderSource) { }

		/// <summary>
		/// passCount is fixed at 1 and SetPass always answers true, whatever the shader, whereas in
		/// Unity both depend on the material's shader.
		/// </summary>
		public int passCount { get { return 1; } }

		public bool SetPass(int pass) { return true; }
		public void SetColor(string propertyName, Color color) { }
		public void SetVector(string propertyName, Vector4 vector) { }
		public void SetTexture(string propertyName, Texture texture) { }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices;
		public Vector2[] uv;
		public int[] triangles;

		/// <summary>
		/// Clear leaves the arrays null, so reading vertices.Length afterwards throws here, whereas
		/// a cleared Unity mesh gives empty arrays.
		/// </summary>
		public void Clear()
		{
			vertices = null;
			uv = null;
			triangles = null;
		}
	}

	public static class Graphics
	{
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
		public static void SetRenderTarget(RenderTexture target) { }
	}

	public static class GL
	{
		public const int QUADS = 7;

		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
		public static void ClearWithSkybox(bool clearDepth, Camera camera) { }
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadPixelMatrix() { }
		public static void Begin(int mode) { }
		public static void Vertex3(float x, float y, float z) { }
		public static void End() { }
	}
}
