// Stand-in for UnityEngine.Material, MaterialPropertyBlock and Shader (engine): named shader properties kept as set (colours as vectors, as Unity stores them).
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, where Shader.Find gives null for a name that no shader has, Find here never
	/// gives null, so a caller's null check never fires.
	/// </summary>
	public class Shader : Object
	{
		public Shader(string name) { this.name = name; }

		// There are no shader assets: any name gives a shader of that name.
		public static Shader Find(string name) { return new Shader(name); }
	}

	public class Material : Object
	{
		public Shader shader;
		public int renderQueue = 2000;
		[System.NonSerialized] Dictionary<string, object> _properties = new Dictionary<string, object>();

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : string.Empty;
		}

		public Material(Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			name = source.name;
			_properties = new Dictionary<string, object>(source._properties);
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public void SetFloat(string name, float value) { _properties[name] = value; }
		public void SetColor(string name, Color value) { _properties[name] = (Vector4)value; }
		public void SetVector(string name, Vector4 value) { _properties[name] = value; }
		public void SetTexture(string name, Texture value) { _properties[name] = value; }
		public void SetMatrix(string name, Matrix4x4 value) { _properties[name] = value; }

		public float GetFloat(string name) { return _properties.TryGetValue(name, out var v) && v is float f ? f : 0f; }
		public Color GetColor(string name) { return GetVector(name); }
		public Vector4 GetVector(string name) { return _properties.TryGetValue(name, out var v) && v is Vector4 f ? f : Vector4.zero; }
	}

	public sealed class MaterialPropertyBlock
	{
		readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

		public void Clear() { _properties.Clear(); }

		internal void CopyFrom(MaterialPropertyBlock other)
		{
			foreach (var pair in other._properties)
				_properties[pair.Key] = pair.Value;
		}

		public void SetFloat(string name, float value) { _properties[name] = value; }
		public void SetColor(string name, Color value) { _properties[name] = (Vector4)value; }
		public void SetVector(string name, Vector4 value) { _properties[name] = value; }
		public void SetTexture(string name, Texture value) { _properties[name] = value; }
		public void SetMatrix(string name, Matrix4x4 value) { _properties[name] = value; }

		public float GetFloat(string name) { return _properties.TryGetValue(name, out var v) && v is float f ? f : 0f; }
		public Color GetColor(string name) { return GetVector(name); }
		public Vector4 GetVector(string name) { return _properties.TryGetValue(name, out var v) && v is Vector4 f ? f : Vector4.zero; }
	}
}
