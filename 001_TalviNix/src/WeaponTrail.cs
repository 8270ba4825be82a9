/*
 * Builds a ribbon mesh behind a moving transform by adding a pair of vertices along the target's
 * forward axis whenever its midpoint moves farther than sampleDistance. Play starts either a
 * LateUpdate mode, which extends the remaining time on each call, or a one-shot coroutine. Both
 * reset the mesh, seed two coincident segments, and then each frame pin the newest pair to the
 * target, add interpolated segments, rewrite the UVs and push the arrays to the mesh. The vertex,
 * UV and triangle arrays grow by resizing and are reused between plays, with counts tracking the
 * live entries.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class WeaponTrail : MonoBehaviour
    {
        /// <summary>
        /// Target to follow
        /// </summary>
        public Transform target;

        /// <summary>
        /// Offsets along the target's forward axis for the ribbon's two edges.
        /// </summary>
        public float startPoint;
        public float endPoint;

        public float duration = 1.0f;

        public bool useLateUpdate = true;
        
        public float fadeTime = 0.2f;

        public float killSegmentsEvery = 0.2f;

        /// <summary>
        /// Minimum midpoint movement before new segments are added; at 0 or less, any movement adds
        /// one segment.
        /// </summary>
        public float sampleDistance;

        public AnimationCurve fadeCurve;

        /// <summary>
        /// U step per segment when stretchUv is off; with it on, U is spread from 0 to 1 along the
        /// whole trail.
        /// </summary>
        public float uvScale = 0.05f;

        public bool stretchUv = true;

        public Color color = Color.white;

        /// <summary>
        /// Shader property that receives the tint and its fading alpha.
        /// </summary>
        public string colorField = "_TintColor";

        public MeshFilter meshFilter;

        public MeshRenderer meshRenderer;

        private Mesh _mesh;
        /// <summary>
        /// Scratch vectors reused for segment edges, so no vectors are allocated per segment.
        /// </summary>
        private Vector3 _v1 = Vector3.zero;
        private Vector3 _v2 = Vector3.zero;
        private Vector3 _v3 = Vector3.zero;

        private Vector3[] _vertices;
        private Vector2[] _uvs;
        private int[] _triangles;

        /// <summary>
        /// Counts of live entries; the arrays keep their largest size between plays.
        /// </summary>
        private int _vertexCount;
        private int _triangleCount;

        private Coroutine _playCoroutine;

        private Vector3 _lastMidPoint;
        private Quaternion _lastRotation;
        private Vector3 _lastPosition;
        private Vector3 _lastScale;

        /// <summary>
        /// Seconds left in LateUpdate mode; each Play resets this to duration, so repeated calls
        /// keep one trail alive.
        /// </summary>
        private float _timeRemaining;

        void Awake()
        {
            _mesh = new Mesh();
            _mesh.name = "Trail_mesh";
            // The mesh belongs to this component and is marked dynamic, because it is rewritten
            // every frame while playing.
            meshFilter.sharedMesh = _mesh;
            _mesh.MarkDynamic();
            _playCoroutine = null;
            _uvs = new Vector2[0];
            _vertices = new Vector3[0];
            _triangles = new int[0];
        }

        public void Play()
        {
            if (useLateUpdate)
            {
                // Only a trail that has already ended is rebuilt; calling Play during a trail just
                // extends it.
                if (_timeRemaining <= 0)
                {
                    _vertexCount = 0;
                    _triangleCount = 0;
                    _ClearTriangles();
                    _mesh.Clear();

                    var c = color;
                    meshRenderer.material.SetColor(colorField, c);
                    // Two segments at the same pose make the first quad; the second pair is the
                    // live one that LateUpdate pins to the target.
                    _AddSegment(false, target.rotation, target.position, target.lossyScale);
                    _AddSegment(false, target.rotation, target.position, target.lossyScale);
                    _lastRotation = target.rotation;
                    _lastPosition = target.position;

                    meshRenderer.enabled = true;
                }

                _timeRemaining = duration;
            }
            else
            {
                // In coroutine mode, a call made while a trail is active is ignored.
                if (_playCoroutine != null)
                {
                    return;
                }

                _playCoroutine = StartCoroutine(_GenerateTrail());
            }
        }

        private void LateUpdate()
        {
            if (_timeRemaining > 0)
            {
                // Index of the newest vertex pair, the one that follows the target this frame.
                var _b = _vertexCount - 2;

                if (target == null)
                {
                    return;
                }

                var _pos = target.position;
                var _fwd = target.forward;

                var _currentMidPos = Vector3.zero;

                // Pins the newest pair to the target without scale. The midpoint is measured
                // against _lastMidPoint, the midpoint of the pair before it.
                VectorMath.V3AddScaled(_pos, _fwd, startPoint, out _vertices[_b]);
                VectorMath.V3AddScaled(_pos, _fwd, endPoint, out _vertices[_b + 1]);
                VectorMath.V3AddScaled(_pos, _fwd, (startPoint + endPoint) * 0.5f, out _currentMidPos);

                // Example: a midpoint that moved 0.5 with sampleDistance 0.2 gives delta 0.3, so
                // segments are added; a move of 0.1 adds nothing, and only the live pair moves.
                var _delta = VectorMath.V3DeltaMagnitude(_currentMidPos, _lastMidPoint) - sampleDistance;
                if (_delta > 0)
                {
                    _AddInterpolatedSegment(_delta);
                }

                // The mesh is not written until at least one quad exists.
                if (_triangleCount != 0)
                {
                    if (stretchUv)
                    {
                        _UpdateUVS();
                    }

                    _mesh.vertices = _vertices;
                    _mesh.uv = _uvs;
                    _mesh.triangles = _triangles;
                }

                var c = color;
                // Alpha is the curve sampled at the elapsed fraction: 0 on the first frame, rising
                // toward 1 as time runs out.
                c.a = fadeCurve.Evaluate(1.0f - (_timeRemaining / duration));
                meshRenderer.material.SetColor(colorField, c);

                _timeRemaining -= Time.deltaTime;
                // The renderer is hidden when time runs out; the mesh data stays until the next
                // Play rebuilds it.
                if (_timeRemaining <= 0)
                {
                    meshRenderer.enabled = false;
                }
            }
        }

        /// <summary>
        /// With overwriteLast the newest pair is rewritten in place; otherwise a new pair is
        /// appended and joined to the previous pair by two triangles. Edge offsets are scaled by
        /// the z component of scale.
        /// </summary>
        private void _AddSegment(bool overwriteLast, Quaternion rot, Vector3 pos, Vector3 scale)
        {
            var b = _vertexCount - 2;

            var forward = rot * Vector3.forward;
            VectorMath.V3AddScaled(pos, forward, startPoint * scale.z, out _v1);
            VectorMath.V3AddScaled(pos, forward, endPoint * scale.z, out _v2);
            if (overwriteLast)
            {
                _vertices[b] = _v1;
                _vertices[b + 1] = _v2;

                // U is the pair index times uvScale; b is even, so b/2 is the pair's column.
                _SetUV(b, (b / 2) * uvScale, 0);
                _SetUV(b + 1, (b / 2) * uvScale, 1);
            }
            else
            {
                _AddSegmentData(_v1, _v2, ((b + 2) / 2) * uvScale, 0, ((b + 2) / 2) * uvScale, 1);
                // On the first call b is -2, so no triangles are made and no previous midpoint is
                // recorded.
                if (b >= 0)
                {
                    _lastMidPoint = (_vertices[b] + _vertices[b + 1]) * 0.5f;
                    // Two triangles form the quad between pair b, b+1 and the new pair b+2, b+3.
                    _AddTriangles(b, b + 1, b + 2, b + 2, b + 1, b + 3);
                }
            }
        }

        private void _AddInterpolatedSegment(float delta)
        {
            // This value is the step in t. Example: sampleDistance 0.2 and delta 0.3 give a step
            // of about 0.667, so t takes 0 and 0.667. The first pass overwrites the live pair at
            // the last pose, and the second adds one segment. Larger jumps give smaller steps and
            // more segments.
            var numSegmentsRequired = sampleDistance > 0 ? sampleDistance / delta : 1.0f;
            var first = true;
            for (var t = 0.0f; t <= 1.0f; t += numSegmentsRequired)
            {
                var clampedT = Mathf.Clamp01(t);

                var newRotation = Quaternion.Slerp(_lastRotation, target.rotation, clampedT);
                // Position and scale are spherically interpolated as vectors.
                var newPosition = Vector3.Slerp(_lastPosition, target.position, clampedT);
                var newScale = Vector3.Slerp(_lastScale, target.lossyScale, clampedT);

                _AddSegment(first, newRotation, newPosition, newScale);
                first = false;
            }

            // The target's current pose becomes the start of the next interpolation.
            _lastRotation = target.rotation;
            _lastPosition = target.position;
            _lastScale = target.lossyScale;
        }

        /// <summary>
        /// Zeroing the reused index array turns stale triangles from an earlier play into
        /// degenerate ones that draw nothing.
        /// </summary>
        private void _ClearTriangles()
        {
            for (var i = 0; i < _triangles.Length; i++)
            {
                _triangles[i] = 0;
            }
        }

        private void _UpdateUVS()
        {
            if (_vertexCount == 0)
            {
                return;
            }

            // With stretchUv, U runs from 0 to 1 along the trail: 6 vertices make 3 pairs, a step
            // of 0.5, and U values 0, 0.5 and 1.
            var uvStep = 1.0f / ((_vertexCount / 2) - 1);

            for (int i = 0, c = _vertexCount; i < c; i += 2)
            {
                _SetUV(i, (i / 2) * uvStep, 0);
                _SetUV(i + 1, (i / 2) * uvStep, 1);
            }
        }

        private void _AddTriangles(int a, int b, int c, int d, int e, int f)
        {
            // Grows by exactly one quad when full; the array is kept between plays, so later
            // trails reuse the space.
            if (_triangleCount == _triangles.Length)
            {
                System.Array.Resize(ref _triangles, _triangleCount + 6);
            }

            _triangles[_triangleCount++] = a;
            _triangles[_triangleCount++] = b;
            _triangles[_triangleCount++] = c;
            _triangles[_triangleCount++] = d;
            _triangles[_triangleCount++] = e;
            _triangles[_triangleCount++] = f;
        }

        private void _SetUV(int index, float u, float v)
        {
            _uvs[index].x = u;
            _uvs[index].y = v;
        }

        private void _AddSegmentData(Vector3 a, Vector3 b, float u1, float v1, float u2, float v2)
        {
            // Grows by one pair when full, and the UV array is resized alongside so the indices
            // stay matched.
            if (_vertexCount == _vertices.Length)
            {
                System.Array.Resize(ref _vertices, _vertexCount + 2);
                System.Array.Resize(ref _uvs, _vertexCount + 2);
            }

            _vertices[_vertexCount] = a;
            _vertices[_vertexCount + 1] = b;
            _uvs[_vertexCount].x = u1;
            _uvs[_vertexCount].y = v1;
            _uvs[_vertexCount + 1].x = u2;
            _uvs[_vertexCount + 1].y = v2;
            _vertexCount += 2;
        }

        private void _AddVertexData(Vector3 pos, float u, float v)
        {
            if (_vertexCount == _vertices.Length)
            {
                System.Array.Resize(ref _vertices, _vertexCount + 1);
                System.Array.Resize(ref _uvs, _vertexCount + 1);
            }

            _uvs[_vertexCount].x = u;
            _uvs[_vertexCount].y = v;
            _vertices[_vertexCount] = pos;
            _vertexCount++;
        }

        /// <summary>
        /// Coroutine mode: the same reset and seeding as the LateUpdate path, but the loop runs
        /// until time reaches duration and fades alpha linearly over fadeTime.
        /// </summary>
        private IEnumerator _GenerateTrail()
        {
            _vertexCount = 0;
            _triangleCount = 0;
            _ClearTriangles();
            _mesh.Clear();

            var c = color;
            meshRenderer.material.SetColor(colorField, c);
            _AddSegment(false, target.rotation, target.position, target.lossyScale);
            _AddSegment(false, target.rotation, target.position, target.lossyScale);
            _lastRotation = target.rotation;
            _lastPosition = target.position;

            meshRenderer.enabled = true;

            var time = 0f;
            while (time < duration)
            {
                var b = _vertexCount - 2;

                if (target == null)
                {
                    yield break;
                }

                var dt = Time.deltaTime;
                var _pos = target.position;
                var _fwd = target.forward;

                VectorMath.V3AddScaled(_pos, _fwd, startPoint, out _vertices[b]);
                VectorMath.V3AddScaled(_pos, _fwd, endPoint, out _vertices[b + 1]);
                VectorMath.V3AddScaled(_pos, _fwd, (startPoint + endPoint) * 0.5f, out _v1);
                var _delta = VectorMath.V3DeltaMagnitude(_v1, _lastMidPoint) - sampleDistance;
                // Once time has passed fadeTime, it advances only on frames where segments are
                // added, so a still target keeps the loop running.
                if (_delta > 0)
                {
                    time += dt;
                    _AddInterpolatedSegment(_delta);
                }

                if (_triangleCount != 0)
                {
                    if (stretchUv)
                    {
                        _UpdateUVS();
                    }

                    _mesh.vertices = _vertices;
                    _mesh.uv = _uvs;
                    _mesh.triangles = _triangles;
                }

                // During the first fadeTime seconds, alpha drops linearly from 1 toward 0 and time
                // gets a second advance each frame.
                if (time < fadeTime)
                {
                    c = color;
                    c.a = 1f - Mathf.Clamp01(time / fadeTime);
                    meshRenderer.material.SetColor(colorField, c);
                    time += dt;
                }

                yield return null;
            }

            time = 0f;
            c = color;
            c.a = 1f - Mathf.Clamp01(time / fadeTime);
            meshRenderer.material.SetColor(colorField, c);
            time += Time.deltaTime;

            // Clearing the handle lets the next Play start a new trail.
            meshRenderer.enabled = false;
            _playCoroutine = null;
        }
    }
}
