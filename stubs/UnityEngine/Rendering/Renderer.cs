// Stand-in for Unity's UnityEngine.Renderer: what a renderer is given (materials, property blocks, flags), kept; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        internal bool _enabled = true;
        private Material[] _materials = new Material[0];
        private readonly List<MaterialPropertyBlock> _blocks = new List<MaterialPropertyBlock>();

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (_gameObject != null && _awoken) Engine.Refresh(this);
            }
        }

        internal override bool IsEnabledForEngine => _enabled;

        /// <summary>Nothing is culled here: an enabled renderer on an active object counts as seen.</summary>
        public bool isVisible => _enabled && _gameObject != null && Engine.InPlay(_gameObject);

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; } = MotionVectorGenerationMode.Object;

        // ---- Materials: shared ones are the assets; material(s) hands out this renderer's own copies ----

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set
            {
                if (_materials.Length == 0) _materials = new Material[1];
                _materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set => _materials = value != null ? (Material[])value.Clone() : new Material[0];
        }

        /// <summary>The first material, copied for this renderer on first use (as Unity instantiates it).</summary>
        public Material material
        {
            get
            {
                if (_materials.Length == 0 || _materials[0] == null) return null;
                return OwnCopy(0);
            }
            set => sharedMaterial = value;
        }

        /// <summary>All the materials, each copied for this renderer on first use.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < _materials.Length; i++)
                    if (_materials[i] != null) OwnCopy(i);
                return (Material[])_materials.Clone();
            }
            set => sharedMaterials = value;
        }

        private Material OwnCopy(int i)
        {
            Material m = _materials[i];
            if (ReferenceEquals(m._instanceOf, this)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)", _instanceOf = this };
            _materials[i] = copy;
            return copy;
        }

        // ---- Property blocks: one for the whole renderer (index -1) or per material ----

        public bool HasPropertyBlock() => _blocks.Exists(b => b != null && !b.isEmpty);
        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (properties == null) throw new ArgumentNullException(nameof(properties));
            int slot = materialIndex + 1;
            properties.CopyFrom(slot < _blocks.Count ? _blocks[slot] : null);
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            int slot = materialIndex + 1;
            while (_blocks.Count <= slot) _blocks.Add(null);
            if (properties == null) { _blocks[slot] = null; return; }
            var kept = new MaterialPropertyBlock();
            kept.CopyFrom(properties);
            _blocks[slot] = kept;
        }
    }
}
