/*
 * Swaps the materials of UI Graphics for copies owned by this helper, so shader properties and a
 * tint can be overridden on a set of graphics and later restored. Add records each graphic's
 * original material and color, then assigns one copy per base material; that copy is built with
 * every override stored so far. The Set methods store a named value and also push it into each
 * existing copy, so overrides apply whether they are set before or after Add. RemoveAll and Reset
 * put the originals back and destroy the copies, and the finalizer logs an error if the helper is
 * collected while graphics or copies are still tracked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AM.Utils
{
    public class GraphicMaterialHelper
    {
        /// <summary>
        /// Snapshot of a graphic's material and color, taken in Add and used to restore the
        /// graphic.
        /// </summary>
        private struct BaseProprties
        {
            public Material Material;
            public Color Color;
        }

        /// <summary>
        /// Maps each added graphic to its snapshot. It is null until the first Add and is set back
        /// to null once it is emptied.
        /// </summary>
        private Dictionary<Graphic, BaseProprties> m_BaseProperties;

        /// <summary>
        /// Maps each base material to its single override copy, so graphics that share a base
        /// material also share one copy.
        /// </summary>
        private Dictionary<Material, Material> m_BaseToOverride;

        /// <summary>
        /// Named shader overrides, one map per value type. CreateOverrideMaterial replays them onto
        /// new copies, and the matching Set method pushes them into existing copies.
        /// </summary>
        private Dictionary<string, Color> m_ColorOverride;
        private Dictionary<string, float> m_FloatOverride;
        private Dictionary<string, Matrix4x4> m_MatrixOverride;
        private Dictionary<string, Texture> m_TextureOverride;
        private Dictionary<string, Vector4> m_VectorOverride;
        /// <summary>
        /// Optional tint. While it is null, each graphic keeps the color recorded when it was
        /// added.
        /// </summary>
        private Color? m_OverrideColor;

        public Color? OverrideColor
        {
            get { return m_OverrideColor; }
            // Applies at once to every graphic already added: a value sets that color, and null
            // restores each graphic's recorded color. For example, setting red and then null
            // returns an image recorded as white to white.
            set
            {
                m_OverrideColor = value;
                if (m_BaseProperties != null)
                {
                    foreach (var kvp in m_BaseProperties)
                    {
                        kvp.Key.color = m_OverrideColor.HasValue ? m_OverrideColor.Value : kvp.Value.Color;
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the garbage collector finalizes the helper. It only logs, and only if a map is
        /// still non-null, which means RemoveAll or Reset was not called.
        /// </summary>
        ~GraphicMaterialHelper()
        {
            if (m_BaseProperties != null || m_BaseToOverride != null)
            {
                Development.LogError("You should reset GraphicMaterialHelper before destroying!");
            }
        }

        /// <summary>
        /// Precondition: the graphic must not already be added, because Dictionary.Add throws on a
        /// duplicate key.
        /// </summary>
        public void Add(Graphic graphic)
        {
            var material = graphic.material;

            // If the graphic reports no material, its defaultMaterial is used as the base to copy
            // and to restore.
            if (material == null)
            {
                material = graphic.defaultMaterial;
            }

            if (m_BaseProperties == null)
            {
                m_BaseProperties = new Dictionary<Graphic, BaseProprties>();
            }

            // The snapshot is taken before the material and color are replaced; otherwise a
            // restore would bring back the override.
            var baseProperty = new BaseProprties();
            baseProperty.Material = material;
            baseProperty.Color = graphic.color;

            m_BaseProperties.Add(graphic, baseProperty);

            // Graphics with the same base material receive the same instance, so three images on
            // one base material share one copy.
            graphic.material = FindOrCreateOverrideMaterial(material);

            // Without a tint, the graphic keeps its own color.
            if (m_OverrideColor.HasValue)
                graphic.color = m_OverrideColor.Value;
        }

        /// <summary>
        /// Adds in enumeration order. A duplicate throws partway through and leaves the earlier
        /// graphics added.
        /// </summary>
        public void AddRange(IEnumerable<Graphic> graphics)
        {
            foreach (var graphic in graphics)
            {
                Add(graphic);
            }
        }

        /// <summary>
        /// Precondition: the graphic was added. The indexer throws if the key is absent, and it
        /// fails as well when nothing has been added, because the map is then null.
        /// </summary>
        public void Remove(Graphic graphic)
        {
            var baseProperty = m_BaseProperties[graphic];

            graphic.material = baseProperty.Material;
            graphic.color = baseProperty.Color;

            m_BaseProperties.Remove(graphic);

            // The override copy is not destroyed here; copies stay in m_BaseToOverride until
            // RemoveAll.
            RemoveUnusedMaterials();
            // Nulls m_BaseProperties once the last graphic has been removed, while
            // m_BaseToOverride still holds copies and stays non-null.
            DestroyEmptyDictionaries();
        }

        /// <summary>
        /// Passing false for revertColor leaves each graphic's current color, such as the tint, in
        /// place but still restores the materials.
        /// </summary>
        public void RemoveAll(bool revertColor = true)
        {
            if (m_BaseProperties != null)
            {
                foreach (var kvp in m_BaseProperties)
                {
                    // Unity's overloaded bool check skips graphics destroyed since Add; their
                    // entries are simply dropped with the map.
                    if (kvp.Key)
                    {
                        kvp.Key.material = kvp.Value.Material;
                        if (revertColor)
                        {
                            kvp.Key.color = kvp.Value.Color;
                        }
                    }
                } 

                m_BaseProperties.Clear();
                m_BaseProperties = null;
            }

            // Runs after the graphics are reverted, so each live tracked graphic already points
            // back at its base material when the copies are destroyed.
            if (m_BaseToOverride != null)
            {
                foreach (var kvp in m_BaseToOverride)
                {
                    // Object is UnityEngine.Object here, and Destroy defers the actual destruction
                    // to the end of the frame.
                    Object.Destroy(kvp.Value);
                }

                m_BaseToOverride.Clear();
                m_BaseToOverride = null;
            }
        }

        /// <summary>
        /// Stores the value so later copies receive it and writes it into every existing copy now;
        /// setting the same name again overwrites the value. SetFloat, SetMatrix, SetTexture and
        /// SetVector follow the same pattern.
        /// </summary>
        public void SetColor(string name, Color value)
        {
            if (m_ColorOverride == null)
            {
                m_ColorOverride = new Dictionary<string, Color>();
            }

            m_ColorOverride[name] = value;

            if (m_BaseToOverride != null)
            {
                foreach (var kvp in m_BaseToOverride)
                {
                    kvp.Value.SetColor(name, value);
                }
            }
        }

        public void SetFloat(string name, float value)
        {
            if (m_FloatOverride == null)
            {
                m_FloatOverride = new Dictionary<string, float>();
            }

            m_FloatOverride[name] = value;

            if (m_BaseToOverride != null)
            {
                foreach (var kvp in m_BaseToOverride)
                {
                    kvp.Value.SetFloat(name, value);
                }
            }
        }

        public void SetMatrix(string name, Matrix4x4 value)
        {
            if (m_MatrixOverride == null)
            {
                m_MatrixOverride = new Dictionary<string, Matrix4x4>();
            }

            m_MatrixOverride[name] = value;

            if (m_BaseToOverride != null)
            {
                foreach (var kvp in m_BaseToOverride)
                {
                    kvp.Value.SetMatrix(name, value);
                }
            }
        }

        public void SetTexture(string name, Texture value)
        {
            if (m_TextureOverride == null)
            {
                m_TextureOverride = new Dictionary<string, Texture>();
            }

            m_TextureOverride[name] = value;

            if (m_BaseToOverride != null)
            {
                foreach (var kvp in m_BaseToOverride)
                {
                    kvp.Value.SetTexture(name, value);
                }
            }
        }

        public void SetVector(string name, Vector4 value)
        {
            if (m_VectorOverride == null)
            {
                m_VectorOverride = new Dictionary<string, Vector4>();
            }

            m_VectorOverride[name] = value;

            if (m_BaseToOverride != null)
            {
                foreach (var kvp in m_BaseToOverride)
                {
                    kvp.Value.SetVector(name, value);
                }
            }
        }

        /// <summary>
        /// Restores materials and colors, destroys the copies and forgets all shader overrides.
        /// OverrideColor is left unchanged, so it still tints graphics added later.
        /// </summary>
        public void Reset()
        {
            RemoveAll(true);

            if (m_ColorOverride != null)
            {
                m_ColorOverride.Clear();
            }

            if (m_FloatOverride != null)
            {
                m_FloatOverride.Clear();
            }

            if (m_MatrixOverride != null)
            {
                m_MatrixOverride.Clear();
            }

            if (m_TextureOverride != null)
            {
                m_TextureOverride.Clear();
            }

            if (m_VectorOverride != null)
            {
                m_VectorOverride.Clear();
            }

            // Nulls the emptied override maps so that a later Set call creates them anew.
            DestroyEmptyDictionaries();
        }

        /// <summary>
        /// Creates the map lazily. Each base material gets a copy on first use, and later lookups
        /// return that copy, so calling Add twice with the same base material creates one copy.
        /// </summary>
        private Material FindOrCreateOverrideMaterial(Material baseMaterial)
        {
            Material instance = null;

            if (m_BaseToOverride == null)
            {
                m_BaseToOverride = new Dictionary<Material, Material>();
                instance = CreateOverrideMaterial(baseMaterial);
                m_BaseToOverride[baseMaterial] = instance;
            }
            else if (!m_BaseToOverride.TryGetValue(baseMaterial, out instance))
            {
                instance = CreateOverrideMaterial(baseMaterial);
                m_BaseToOverride[baseMaterial] = instance;
            }

            return instance;
        }

        /// <summary>
        /// The copy starts from the base material's properties, and then stored overrides are
        /// applied in this order: color, float, matrix, texture, vector.
        /// </summary>
        private Material CreateOverrideMaterial(Material baseMaterial)
        {
            var material = new Material(baseMaterial);

            // The suffix marks copies made by this helper.
            material.name = baseMaterial.name + " (GraphicMaterialHelper)";

            if (m_ColorOverride != null)
            {
                foreach (var item in m_ColorOverride)
                {
                    material.SetColor(item.Key, item.Value);
                }
            }

            if (m_FloatOverride != null)
            {
                foreach (var item in m_FloatOverride)
                {
                    material.SetFloat(item.Key, item.Value);
                }
            }

            if (m_MatrixOverride != null)
            {
                foreach (var item in m_MatrixOverride)
                {
                    material.SetMatrix(item.Key, item.Value);
                }
            }

            if (m_TextureOverride != null)
            {
                foreach (var item in m_TextureOverride)
                {
                    material.SetTexture(item.Key, item.Value);
                }
            }

            if (m_VectorOverride != null)
            {
                foreach (var item in m_VectorOverride)
                {
                    material.SetVector(item.Key, item.Value);
                }
            }

            return material;
        }

        private void RemoveUnusedMaterials()
        {
            // Maintaining a one-to-one mapping is not always desirable, and
            // actually the use of this helper class would prefer a small
            // number of shared override materials, ideally one for each of
            // the base materials used by graphic components. However,
            // if we do not maintain a one-to-one mapping then we will have
            // trouble knowing when override materials are no longer
            // required and should be destroyed.
        }

        /// <summary>
        /// Sets each map that exists but holds no entries to null. The null checks elsewhere then
        /// treat it as never created, and the finalizer does not log for it.
        /// </summary>
        private void DestroyEmptyDictionaries()
        {
            if (m_BaseProperties != null)
            {
                if (m_BaseProperties.Count == 0)
                {
                    m_BaseProperties = null;
                }
            }

            if (m_BaseToOverride != null)
            {
                if (m_BaseToOverride.Count == 0)
                {
                    m_BaseToOverride = null;
                }
            }

            if (m_ColorOverride != null)
            {
                if (m_ColorOverride.Count == 0)
                {
                    m_ColorOverride = null;
                }
            }

            if (m_FloatOverride != null)
            {
                if (m_FloatOverride.Count == 0)
                {
                    m_FloatOverride = null;
                }
            }

            if (m_MatrixOverride != null)
            {
                if (m_MatrixOverride.Count == 0)
                {
                    m_MatrixOverride = null;
                }
            }

            if (m_TextureOverride != null)
            {
                if (m_TextureOverride.Count == 0)
                {
                    m_TextureOverride = null;
                }
            }

            if (m_VectorOverride != null)
            {
                if (m_VectorOverride.Count == 0)
                {
                    m_VectorOverride = null;
                }
            }
        }
    }
}
