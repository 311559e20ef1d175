/*
 * Collects flat shadow quads from registered caster components and rebuilds them into one mesh on
 * every late update. Callers put a component in the simple list, where it must implement
 * ISimpleCaster, or in the animated list, where it must implement IAnimatedCaster; LateUpdate
 * casts to that interface and throws if it is missing. Each frame LateUpdate counts four vertices
 * per active quad and sizes the position, colour, UV and index arrays to that count.
 * AddSimpleShadow and AddAnimatedShadow then fill the arrays through a shared write index, so the
 * counting pass and the filling pass must skip the same casters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//! Batches simple shadows together

namespace UnityEngine  // Froot cast requires class to be in UnityEngine namespace
{
    public class ShadowManager : MonoBehaviour
    {
        //! Interface for a simplified cylindrical shadow caster
        public interface ISimpleCaster
        {
            float GetSize();
            float GetHeightFadeScale();
        }

        //! Interface for an animated long and short bone caster
        public interface IAnimatedCaster
        {
            List<ShortShadow> ShortShadows { get; }
            List<LongShadow> LongShadows { get; }
        }

        /// <summary>
        /// General Class for Shadows
        /// </summary>
        public class Shadow
        {
            //! Defines how a long axis is constructed from the bone position
            public enum Axis
            {
                X = 0,
                Y = 1,
                Z = 2,
            }

            //! Scale of the shadow
            public Vector2 Scale;
            //! Offset from the bone position
            public Vector2 Offset;
            //! Base height from which the shadow fades
            public float FadeStart;
            //! Reciprocal of the height at which the shadow fades to nothing
            public float FadeRangeRcp;
        }

        //! Sub-class for shadows that get stretched and cast by a single, short bone
        public class ShortShadow : Shadow
        {
            /// <summary>
            /// Chooses which bone direction becomes the shadow's long axis: X uses the negated
            /// right vector, Y the up vector and Z the negated forward vector.
            /// </summary>
            public Shadow.Axis LongAxis;
            public Transform Bone;
        }

        //! Sub-class for shadows that get stretched and cast by 2 long bones, e.g. legs etc.
        public class LongShadow : Shadow
        {
            public Transform Bone0;
            public Transform Bone1;
        }

        MeshFilter m_meshFilter;
        MeshRenderer m_meshRenderer;
        float m_floorHeight = 0.05f;

        //! SIMPLE cylindrical caster, single bone
        List<Component> m_simpleCasters = new List<Component>();
        //! ANIMATED box-shaped casters, stretched along 1 or 2 bones
        List<Component> m_animatedCasters = new List<Component>();

        /// <summary>
        /// Set by the constructor, so it holds the most recently created manager; Get returns it,
        /// and it is null until a manager has been created.
        /// </summary>
        private static ShadowManager s_currentManager = null;

        //! Get the current shadow manager instance
        public static ShadowManager Get
        {
            get { return s_currentManager; }
        }
        
        public ShadowManager()
        {
            s_currentManager = this;
        }
        
        public static ShadowManager StaticInit()
        {
            // AddComponent runs the new manager's Awake at once, which adds its own MeshFilter and
            // MeshRenderer, so the returned manager is ready to batch.
            GameObject obj = new GameObject();
            ShadowManager sm = obj.AddComponent<ShadowManager>();
            return sm;
        }

        //! The height of the floor onto which the shadow is cast
        public float FloorHeight
        {
            get { return m_floorHeight; }
            set { m_floorHeight = value; }
        }
        
        public void Awake()
        {
            m_meshFilter = gameObject.AddComponent<MeshFilter>();
            m_meshRenderer = gameObject.AddComponent<MeshRenderer>();

            m_meshRenderer.material = Resources.Load("Materials/Shadow", typeof(Material)) as Material;
            if (m_meshRenderer.material == null)
                Debug.LogError("Could not find shadow material!");
        }

        /// <summary>
        /// Duplicates are not checked, so a component added twice draws its shadow twice, and
        /// List.Remove in the deregister methods takes out only one entry.
        /// </summary>
        public void RegisterSimpleShadow(Component _caster)
        {
            m_simpleCasters.Add(_caster);
        }

        public void DeregisterSimpleShadow(Component _caster)
        {
            m_simpleCasters.Remove(_caster);
        }

        public void RegisterAnimatedShadow(Component _caster)
        {
            m_animatedCasters.Add(_caster);
        }

        public void DeregisterAnimatedShadow(Component _caster)
        {
            m_animatedCasters.Remove(_caster);
        }

        /// <summary>
        /// Short shadows are written first, then long ones, four vertices each at io_writeIdx;
        /// LateUpdate sizes the arrays by counting these same two lists.
        /// </summary>
        public void AddAnimatedShadow(List<ShortShadow> _shortShadows, 
                                      List<LongShadow> _longShadows, 
                                      Matrix4x4 _transform,
                                      Vector3[] io_vertPositions,
                                      Color[] io_vertColours,
                                      ref int io_writeIdx)
        {
            foreach (ShortShadow shadow in _shortShadows)
            {
                Vector3 longAxis;
                // Zeroing y and normalising lays the axis flat on the floor; a bone axis pointing
                // straight up or down becomes a zero vector, and the quad collapses to a point.
                longAxis = shadow.LongAxis == Shadow.Axis.X ? -shadow.Bone.right :
                           shadow.LongAxis == Shadow.Axis.Y ? shadow.Bone.up : -shadow.Bone.forward;
                longAxis.y = 0;
                longAxis.Normalize();

                Vector3 translation = shadow.Bone.position;
                AddShadowToList(longAxis, translation, shadow, io_vertPositions, io_vertColours, ref io_writeIdx);
            }

            foreach (LongShadow shadow in _longShadows)
            {
                Vector3 bone0 = shadow.Bone0.position;
                Vector3 bone1 = shadow.Bone1.position;
                Vector3 longAxis = bone1 - bone0;

                // The midpoint is taken before y is zeroed, so it keeps the real height used for
                // fading; bones at (0,1,0) and (0,0,2) give (0,0.5,1).
                Vector3 translation = bone0 + longAxis * 0.5f;
                longAxis.y = 0;
                longAxis.Normalize();

                AddShadowToList(longAxis, translation, shadow, io_vertPositions, io_vertColours, ref io_writeIdx);
            }
        }

        private void AddShadowToList(Vector3 _longAxis, 
                                     Vector3 _translation, 
                                     Shadow _shadow,
                                     Vector3[] io_vertPositions,
                                     Color[] io_vertColours,
                                     ref int io_writeIdx)
        {
            // Corners of the quad in a 2D frame where x runs along the side vector and y along the
            // long axis, shifted by Offset; the order matches LateUpdate's UVs and triangles.
            Vector2[] verts = new Vector2[]
            {
                new Vector2(_shadow.Scale.x, -_shadow.Scale.y) + _shadow.Offset,
                new Vector2(-_shadow.Scale.x, -_shadow.Scale.y) + _shadow.Offset,
                new Vector2(_shadow.Scale.x,  _shadow.Scale.y) + _shadow.Offset,
                new Vector2(-_shadow.Scale.x,  _shadow.Scale.y) + _shadow.Offset
            };

            // A point below the floor gets a zero axis, which also zeroes sideVec, so all four
            // corners land on one point and the quad covers no area.
            if (_translation.y < m_floorHeight)
                _longAxis = Vector3.zero;

            // Rotating the flat long axis by 90 degrees about Y gives the perpendicular in the
            // floor plane, for example (1,0,0) becomes (0,0,-1).
            Vector3 sideVec = new Vector3(_longAxis.z, 0.0f, -_longAxis.x);

            Vector3 translated = _translation;
            translated.y = m_floorHeight;

            // Alpha falls linearly with height above FadeStart and is not clamped: with floor
            // 0.05, FadeStart 0.1 and FadeRangeRcp 2, a bone at y 0.4 gives heightAbove 0.25 and
            // alpha 0.5.
            float heightAbove = _translation.y - (m_floorHeight + _shadow.FadeStart);
            float alpha = 1.0f - (heightAbove * _shadow.FadeRangeRcp);
            for (int i = 0; i < 4; i++)
            {
                io_vertColours[io_writeIdx] = new Color(0, 0, 0, alpha);
                io_vertPositions[io_writeIdx] = verts[i].x * sideVec + verts[i].y * _longAxis + translated;
                io_writeIdx++;
            }
        }

        //! Add a simple vegetation shadow to our batch
        public void AddSimpleShadow(float _size, float _heightScale, Vector3 _position, Vector3[] io_vertPositions, Color[] io_vertColours, ref int io_writeIdx)
        {
            float halfsize = 0.5f * _size;

            float heightAbove = _position.y - m_floorHeight;
            // The fade distance is _size times _heightScale: size 2, scale 0.5 and a caster at y
            // 0.55 over a 0.05 floor give alpha 1 - 0.5 / 1 = 0.5.
            float alpha = 1.0f - (heightAbove / (_size * _heightScale));

            Vector3 trans = _position;
            trans.y = this.m_floorHeight;
            Debug.DrawLine(_position, trans);

            for (int i = 0; i < 4; i++)
            {
                // The square is axis-aligned, ignoring the caster's rotation, and its corner order
                // (+h,-h), (-h,-h), (+h,+h), (-h,+h) in x and z matches AddShadowToList, so the
                // shared UVs and triangles fit.
                Vector3 vertPos = new Vector3(i % 2 == 0 ? halfsize : -halfsize, 0, i < 2 ? -halfsize : halfsize) + trans;
                Color vertCol = new Color(0, 0, 0, alpha);

                io_vertPositions[io_writeIdx] = vertPos;
                io_vertColours[io_writeIdx] = vertCol;
                io_writeIdx++;
            }
        }

        public void LateUpdate()
        {
            // Count
            int count = 0;

            // Count up the vertices for the simple shadows
            foreach (Component caster in m_simpleCasters)
            {
                if (caster.gameObject.active)
                    count += 4;
            }

            // Count up the vertices for the animated shadows
            foreach (Component caster in m_animatedCasters)
            {
                if (caster.gameObject.active)
                {
                    count += ((IAnimatedCaster)caster).LongShadows.Count * 4;
                    count += ((IAnimatedCaster)caster).ShortShadows.Count * 4;
                }
            }

            // Allocate the buffer
            Vector3[] positions = new Vector3[count];
            Color[] colours = new Color[count];
            Vector2[] uv = new Vector2[count];
            int[] triangles = new int[count / 4 * 6]; // 6 indices per quad

            // Add the simple shadows to our list
            int voffset = 0;
            foreach (Component cast in m_simpleCasters)
            {
                if (cast.gameObject.active)
                {
                    AddSimpleShadow(((ISimpleCaster)cast).GetSize(),
                                    ((ISimpleCaster)cast).GetHeightFadeScale(),
                                    cast.transform.position,
                                    positions, colours, ref voffset);
                }
            }

            // Add the animated shadows to our list
            foreach (Component cast in m_animatedCasters)
            {
                if (cast.gameObject.active)
                {
                    AddAnimatedShadow(((IAnimatedCaster)cast).ShortShadows,
                                      ((IAnimatedCaster)cast).LongShadows,
                                      cast.transform.localToWorldMatrix,
                                      positions, colours, ref voffset);
                }
            }

            // UV starts at 0,0 goes right to 1,0 and down to 0,1
            for (int i = 0; i < uv.Length; ++i)
            {
                // Within each group of four, vertex i gets u = i % 2 and v = (i / 2) % 2, giving
                // (0,0), (1,0), (0,1), (1,1) for corners 0 to 3.
                uv[i] = new Vector2(i % 2, (i / 2) % 2);
            }

            // 4 Verts per Cast
            int tOffset = 0;
            for (int index = 0; index < positions.Length; index += 4)
            {
                // Triangle 1
                triangles[tOffset++] = index;
                // The two triangles 0-1-2 and 2-1-3 share the diagonal from corner 1 to corner 2
                // and have the same winding; 24 vertices give six quads and 36 indices.
                triangles[tOffset++] = index + 1;
                triangles[tOffset++] = index + 2;

                // Triangle 2
                triangles[tOffset++] = index + 2;
                triangles[tOffset++] = index + 1;
                triangles[tOffset++] = index + 3;
            }

            Mesh mesh = m_meshFilter.mesh;
            // Clearing first stops the previous frame's indices from referring past a shorter new
            // vertex array, and triangles are assigned last for the same reason.
            mesh.Clear();
            mesh.vertices = positions;
            mesh.colors = colours;
            mesh.uv = uv;
            mesh.triangles = triangles;
        }
    }
}
