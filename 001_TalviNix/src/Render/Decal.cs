using TalviNix.Utils;
using UnityEngine;

namespace TalviNix.Render
{
	/// <summary>
	/// A projected decal: while enabled it is listed in DeferredDecalSystem, which the camera's
	/// DeferredDecalRenderer draws each frame with m_Material and the decal's own properties.
	/// </summary>
	public class Decal : MonoBehaviour, IColorable
	{
		public Material m_Material;

		private MaterialPropertyBlock _properties;
		private Color _color = Color.white;
		private Texture _texture;

		/// <summary>
		/// Per-decal overrides of the shared material: its colour and texture.
		/// </summary>
		public MaterialPropertyBlock MaterialProperties
		{
			get
			{
				if (_properties == null)
				{
					_properties = new MaterialPropertyBlock();
				}
				return _properties;
			}
		}

		public Color ColorableColor
		{
			get { return _color; }
			set
			{
				_color = value;
				MaterialProperties.SetColor("_Color", value);
			}
		}

		public Texture texture
		{
			get { return _texture; }
			set
			{
				_texture = value;
				MaterialProperties.SetTexture("_MainTex", value);
			}
		}

		private void OnEnable()
		{
			_Register();
		}

		private void OnDisable()
		{
			_Unregister();
		}

		protected virtual void _Register()
		{
			DeferredDecalSystem.instance.AddDecal(this);
		}

		protected virtual void _Unregister()
		{
			DeferredDecalSystem.instance.RemoveDecal(this);
		}
	}
}
