/*
 * Generates a randomly changing wind and applies it to foliage and particles. WeatherSettings
 * picks a new target direction, strength, shake speed and turbulence at random moments and blends
 * its live values toward that target over random durations. WeatherAnim advances it each frame
 * while a material is set, eases its own copies toward those live values at fixed rates, and
 * writes them to the material and to the force-over-lifetime curves of its child particle systems.
 * In FixedUpdate it also turns the movement of FoliageActor objects inside its trigger into a
 * shake power, and Update sends the positions and powers of the first four to the material.
 */
using System.Collections.Generic;
using TalviNix.Procedural;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// The public fields are the ranges and factors edited in the inspector; the HideInInspector
    /// fields are the live wind values WeatherAnim reads, and the protected fields hold the start
    /// and end of the blend in progress.
    /// </summary>
    [System.Serializable]
    public class WeatherSettings
    {
        /// <summary>
        /// Read as a percent chance per UpdateWind call, so the default 1 means about one new wind
        /// every 100 calls.
        /// </summary>
        public float windChangeProbability = 1.0f;
        /// <summary>
        /// Only x and z of these two ranges are used when picking a direction; the y of a new
        /// direction always stays 0.
        /// </summary>
        public Vector3 windDirStart = new Vector3(-1, 0, -1);
        public Vector3 windDirEnd = new Vector3(1, 0, 1);
        public float windStrengthMin;
        public float windStrengthMax = 0.6f;
        public float windStrengthExp = 1.0f;
        public float windShakeSpeedMin = 100.0f;
        public float windShakeSpeedMax = 300.0f;
        public float windStrengthShakeSpeedFactor = 4.0f;
        public float windTurbulenceMinX = 0.07f;
        public float windTurbulenceMaxX = 0.1f;
        public float windTurbulenceMinZ = 0.07f;
        public float windTurbulenceMaxZ = 0.1f;
        public float windStrengthTurbulenceFactor = 2.0f;

        [HideInInspector]
        public float windStrength = 0.0f;
        [HideInInspector]
        public float windShakeSpeed = 0.0f;
        [HideInInspector]
        public Vector3 windDir = new Vector3(1, 0, 0);
        [HideInInspector]
        public Vector2 windTurbulence = new Vector2(0, 0);
        protected float _prevWindStrength = 0.0f;
        protected float _prevWindShakeSpeed = 0.0f;
        protected float _nextWindStrength = 0.0f;
        protected float _nextWindShakeSpeed = 0.0f;
        protected Vector3 _prevWindDir = new Vector3(1, 0, 0);
        protected Vector2 _prevWindTurbulence = new Vector2(0, 0);
        protected Vector3 _nextWindDir = new Vector3(1, 0, 0);
        protected Vector2 _nextWindTurbulence = new Vector2(0, 0);
        /// <summary>
        /// Time at which the current blend started; it is set to float.MaxValue once both blends
        /// have finished, which stops _TransitionToNewWind from writing the live values.
        /// </summary>
        protected float _windChangeTime;
        /// <summary>
        /// Duration ranges in seconds; each picked duration is then divided by a factor that grows
        /// with the picked strength, so strong wind changes faster.
        /// </summary>
        public float windDirChangeDurationMin = 0.5f;
        public float windDirChangeDurationMax = 1.0f;
        public float windStrengthDirChangeDurationFactor = 2.0f;
        public float windShakeChangeDurationMin = 0.5f;
        public float windShakeChangeDurationMax = 1.0f;
        public float windStrengthShakeChangeDurationFactor = 2.0f;
        protected float _windDirChangeDuration = 1.0f;
        protected float _windShakeChangeDuration = 2.0f;

        /// <summary>
        /// Copies the inspector ranges and factors into o and resets o's current durations to 1 and
        /// 2 seconds; the live wind values, the blend start and end values and _windChangeTime of o
        /// are left untouched.
        /// </summary>
        public void CopyMembers(ref WeatherSettings o)
        {
            o.windChangeProbability = windChangeProbability;
            o.windDirStart = windDirStart;
            o.windDirEnd = windDirEnd;
            o.windStrengthMin = windStrengthMin;
            o.windStrengthMax = windStrengthMax;
            o.windStrengthExp = windStrengthExp;
            o.windShakeSpeedMin = windShakeSpeedMin;
            o.windShakeSpeedMax = windShakeSpeedMax;
            o.windStrengthShakeSpeedFactor = windStrengthShakeSpeedFactor;
            o.windTurbulenceMinX = windTurbulenceMinX;
            o.windTurbulenceMaxX = windTurbulenceMaxX;
            o.windTurbulenceMinZ = windTurbulenceMinZ;
            o.windTurbulenceMaxZ = windTurbulenceMaxZ;
            o.windStrengthTurbulenceFactor = windStrengthTurbulenceFactor;
            o.windDirChangeDurationMin = windDirChangeDurationMin;
            o.windDirChangeDurationMax = windDirChangeDurationMax;
            o.windStrengthDirChangeDurationFactor = windStrengthDirChangeDurationFactor;
            o.windShakeChangeDurationMin = windShakeChangeDurationMin;
            o.windShakeChangeDurationMax = windShakeChangeDurationMax;
            o.windStrengthShakeChangeDurationFactor = 2.0f;
            o._windDirChangeDuration = 1.0f;
            o._windShakeChangeDuration = 2.0f;
        }

        /// <summary>
        /// Moves this toward s by f (0 keeps this, 1 gives s). The direction ranges and the other
        /// ranges are lerped, e.g. 0 to 0.6 at f 0.25 gives 0.15. The
        /// exponent, factors and durations are left as they are.
        /// </summary>
        public void Interpolate(float f, WeatherSettings s)
        {
            windChangeProbability = (1.0f - f) * windChangeProbability + f * s.windChangeProbability;
            windDirStart = (1.0f - f) * windDirStart + f * s.windDirStart;
            windDirEnd = (1.0f - f) * windDirEnd + f * s.windDirEnd;
            windStrengthMin = (1.0f - f) * windStrengthMin + f * s.windStrengthMin;
            windStrengthMax = (1.0f - f) * windStrengthMax + f * s.windStrengthMax;
            windShakeSpeedMin = (1.0f - f) * windShakeSpeedMin + f * s.windShakeSpeedMin;
            windShakeSpeedMax = (1.0f - f) * windShakeSpeedMax + f * s.windShakeSpeedMax;
            windTurbulenceMinX = (1.0f - f) * windTurbulenceMinX + f * s.windTurbulenceMinX;
            windTurbulenceMaxX = (1.0f - f) * windTurbulenceMaxX + f * s.windTurbulenceMaxX;
            windTurbulenceMinZ = (1.0f - f) * windTurbulenceMinZ + f * s.windTurbulenceMinZ;
            windTurbulenceMaxZ = (1.0f - f) * windTurbulenceMaxZ + f * s.windTurbulenceMaxZ;
        }

        public void GatherSettings() { }
        public void Apply() { }

        /// <summary>
        /// WeatherAnim calls this once per frame, so the chance applies per frame: at 60 frames per
        /// second and probability 1 a new wind comes on average every 100 frames, about 1.7
        /// seconds. The blend step runs on every call, also when no new wind was picked.
        /// </summary>
        public void UpdateWind()
        {
            if (Random.Range(0.0f, 1.0f) < (windChangeProbability / 100.0f))
            {
                _GenerateNewWind();
            }

            _TransitionToNewWind();
        }
        public void ForceUpdateWind()
        {
            _GenerateNewWind();
            // _GenerateNewWind has just set _windChangeTime to Time.time, so the early return in
            // _TransitionToNewWind is skipped and force makes all live values jump straight to the
            // new targets.
            _TransitionToNewWind(true);
        }

        protected void _GenerateNewWind()
        {
            // The live values, possibly halfway through an earlier blend, become the start of the
            // new blend, so an interrupted change continues from where it was.
            _prevWindDir = windDir;
            _prevWindStrength = windStrength;
            _prevWindShakeSpeed = windShakeSpeed;
            _prevWindTurbulence = windTurbulence;

            float r0 = Random.Range(0.0f, 1.0f);
            // r0 weights Start and 1 - r0 weights End, so each axis lands between them; with the
            // defaults, r0 0.25 gives 0.25 * -1 + 0.75 * 1 = 0.5. If x and z both come out 0,
            // Unity's Normalize leaves a zero vector.
            _nextWindDir.x = r0 * windDirStart.x + (1.0f - r0) * windDirEnd.x;
            r0 = Random.Range(0.0f, 1.0f);
            _nextWindDir.z = r0 * windDirStart.z + (1.0f - r0) * windDirEnd.z;
            _nextWindDir.Normalize();

            r0 = Random.Range(0.0f, 1.0f);
            r0 = Mathf.Pow(r0, windStrengthExp);
            // The exponent skews r0 before it weights Min, so a larger exponent favours values
            // near Max; with exponent 2, r0 0.5 becomes 0.25 and min 0, max 0.6 give 0.45.
            _nextWindStrength = r0 * windStrengthMin + (1.0f - r0) * windStrengthMax;

            float strengthT;
            // strengthT places the picked strength within its range, 0 at Min and 1 at Max; 0.45
            // in 0 to 0.6 gives 0.75. Equal Min and Max would divide by zero, so 0 is used
            // instead.
            if (windStrengthMax != windStrengthMin)
            {
                strengthT = (_nextWindStrength - windStrengthMin) / (windStrengthMax - windStrengthMin);
            }
            else
            {
                strengthT = 0.0f;
            }

            r0 = Random.Range(0.0f, 1.0f);
            _nextWindShakeSpeed = r0 * windShakeSpeedMin + (1.0f - r0) * windShakeSpeedMax;
            // The multiplier goes linearly from 1 at strengthT 0 to the factor at strengthT 1;
            // strengthT 0.75 and factor 4 give 0.25 + 3 = 3.25, so a picked 200 becomes 650.
            _nextWindShakeSpeed *= 1.0f - strengthT + strengthT * windStrengthShakeSpeedFactor;

            // Same blend as for shake speed: strengthT 0.75 and the default factor 2 give 0.25 +
            // 1.5 = 1.75.
            float turbulenceStength = 1.0f - strengthT + strengthT * windStrengthTurbulenceFactor;

            r0 = Random.Range(0.0f, 1.0f);
            // The x of the turbulence vector holds the X axis and its y holds the Z axis;
            // WeatherAnim later sends it as (x, 0, y).
            _nextWindTurbulence.x = r0 * windTurbulenceMinX + (1.0f - r0) * windTurbulenceMaxX;
            _nextWindTurbulence.x *= turbulenceStength;
            r0 = Random.Range(0.0f, 1.0f);
            _nextWindTurbulence.y = r0 * windTurbulenceMinZ + (1.0f - r0) * windTurbulenceMaxZ;
            _nextWindTurbulence.y *= turbulenceStength;

            _windChangeTime = Time.time;

            r0 = Random.Range(0.0f, 1.0f);
            _windDirChangeDuration = r0 * windDirChangeDurationMin + (1.0f - r0) * windDirChangeDurationMax;
            // With strengthT 0.75 and factor 2 the divisor is 1.75, so a picked 0.75 seconds
            // shrinks to about 0.43 seconds.
            _windDirChangeDuration /= (1.0f - strengthT + strengthT * windStrengthDirChangeDurationFactor);

            r0 = Random.Range(0.0f, 1.0f);
            _windShakeChangeDuration = r0 * windShakeChangeDurationMin + (1.0f - r0) * windShakeChangeDurationMax;
            _windShakeChangeDuration /= 1.0f - strengthT + strengthT * windStrengthShakeChangeDurationFactor;
        }

        /// <summary>
        /// Direction and strength blend over _windDirChangeDuration, while shake speed and
        /// turbulence blend over _windShakeChangeDuration, both measured from _windChangeTime.
        /// </summary>
        protected void _TransitionToNewWind(bool force = false)
        {
            // A finished blend keeps the live values unchanged until _GenerateNewWind sets a new
            // start time.
            if (_windChangeTime == float.MaxValue)
            {
                return;
            }

            float dt;
            if (force)
            {
                // float.MaxValue exceeds both durations, so both branches below assign the targets
                // outright.
                dt = float.MaxValue;
                _windChangeTime = float.MaxValue;
            }
            else
            {
                dt = Time.time - _windChangeTime;
            }

            bool doCutOff = false;
            if (dt > _windDirChangeDuration)
            {
                windDir = _nextWindDir;
                windStrength = _nextWindStrength;
                doCutOff = true;
            }
            else
            {
                // t runs from 0 to 1 over the duration; dt 0.2 with duration 0.5 gives t 0.4. The
                // blended direction is not renormalized, so its length can drop below 1 midway.
                var t = dt / _windDirChangeDuration;
                windDir = t * _nextWindDir + (1.0f - t) * _prevWindDir;
                windStrength = t * _nextWindStrength + (1.0f - t) * _prevWindStrength;
            }
            if (dt > _windShakeChangeDuration)
            {
                windShakeSpeed = _nextWindShakeSpeed;
                windTurbulence = _nextWindTurbulence;
                // The blend is marked finished only when both durations have passed in the same
                // call; if the shake blend ends first, a later call that also passes the direction
                // duration ends both.
                if (doCutOff)
                {
                    _windChangeTime = float.MaxValue;
                }
            }
            else
            {
                var t = dt / _windShakeChangeDuration;
                windShakeSpeed = t * _nextWindShakeSpeed + (1.0f - t) * _prevWindShakeSpeed;
                windTurbulence = t * _nextWindTurbulence + (1.0f - t) * _prevWindTurbulence;
            }
        }
    }

    /// <summary>
    /// All shader values are written to the one assigned Material object, so every renderer that
    /// uses it shows the same wind and actor data.
    /// </summary>
    public class WeatherAnim : MonoBehaviour
    {
        protected List<Renderer> _meshes;

        /// <summary>
        /// This field and the five after it, but not windShakeSpeed, reach the material only in
        /// _UpdateProps, which runs from InitData, so later changes to them need another InitData
        /// call.
        /// </summary>
        public float windBend = 1.0f;
        public float windShakeNoise = 0.0f;
        public float windShakeSpeed = 1.0f;
        public float windShakeTurbulenceX = 1.0f;
        public float windShakeTurbulenceZ = 1.0f;
        public float windShakeScaling = 0.2f;
        public float windBendHeight = 1.0f;

        /// <summary>
        /// Rates per second at which the eased values in Update approach the live WeatherSettings
        /// values; with the default 1000, shake speed goes from 100 to 300 in 0.2 seconds.
        /// </summary>
        public float windDirChange = 5.0f;
        public float windStrengthChange = 5.0f;
        public float windShakeSpeedChange = 1000.0f;
        public float windTurbulenceChange = 5.0f;
        public float windParticleForce = 100.0f;
        /// <summary>
        /// Point of the particle's normalized lifetime where the wind force reaches full strength
        /// after rising from zero at birth; 0 gives a constant force instead.
        /// </summary>
        public float windParticleFullForceLifetime = 0.5f;
        public float windParticleTurbulenceForce = 0.2f;

        public WeatherSettings weatherSettings;
        public Material material;
        /// <summary>
        /// Shake phase in radians, kept below 2 pi by Update.
        /// </summary>
        protected float windShakeTime = 0.0f;
        protected List<ParticleSystem> _psys;


        /// <summary>
        /// Created by the first Awake, and each instance adds itself in its own Awake.
        /// </summary>
        public static List<WeatherAnim> weatherAnimInitList;

        private Vector3 _currWindDir = new Vector3(1, 0, 0);
        /// <summary>
        /// float.MaxValue marks that no value has been eased yet, so the first
        /// _UpdateGlobalWindChange copies the settings directly instead of easing from these
        /// defaults.
        /// </summary>
        private float _currWindStrength = float.MaxValue;
        private float _currWindShakeSpeed;
        private Vector2 _currWindTurbulence = new Vector2(0, 0);

        void Awake()
        {
            if (weatherAnimInitList == null)
            {
                weatherAnimInitList = new List<WeatherAnim>();
            }
            weatherAnimInitList.Add(this);

            // The actor list is made here and not in InitData, so calling InitData again keeps
            // actors already inside the trigger.
            _actors = new List<ActorInteractData>();
        }
        void Start()
        {
            InitData();
        }

        /// <summary>
        /// Can be called again at run time; material must be set first, since _UpdateProps writes
        /// to it without the null check Update has. Particle systems are gathered once here, so
        /// ones added later get no wind.
        /// </summary>
        public void InitData()
        {
            enabled = true;
            _meshes = new List<Renderer>();
            MeshCombiner _meshCombiner = GetComponent<MeshCombiner>();
            _psys = new List<ParticleSystem>();
            var psys = GetComponentsInChildren<ParticleSystem>();
            for (int j = 0; j < psys.Length; ++j)
            {
                _psys.Add(psys[j]);
                // The module is a struct that writes straight through to its particle system, so
                // setting fields on the local copy m is enough; world space keeps the wind along
                // world axes.
                ParticleSystem.ForceOverLifetimeModule m = psys[j].forceOverLifetime;
                m.enabled = true;
                m.space = ParticleSystemSimulationSpace.World;
            }
            _UpdateProps();
        }

        protected void _UpdateProps()
        {
            _UpdateGlobalWindChange();
            _UpdateGlobalProps();
            material.SetFloat("WindBendFactor", this.windBend);
            material.SetFloat("WindShakeTurbulenceFactorX", this.windShakeTurbulenceX);
            material.SetFloat("WindShakeTurbulenceFactorZ", this.windShakeTurbulenceZ);
            material.SetFloat("WindShakeNoiseFactor", this.windShakeNoise);
            material.SetFloat("WindShakeScaling", this.windShakeScaling);
            material.SetFloat("WindBendHeight", this.windBendHeight);
            material.SetFloat("WindShakeTime", windShakeTime);
            _UpdateActorInteractionParams();
        }

        protected void _UpdateGlobalProps()
        {
            // The direction goes out with w 0; turbulence below is sent with 0 on y and its stored
            // Z value on z.
            Vector4 v = new Vector4(_currWindDir.x, _currWindDir.y, _currWindDir.z);
            material.SetVector("WindDir", v);
            material.SetFloat("WindStrength", _currWindStrength);
            v = new Vector4(_currWindTurbulence.x, 0, _currWindTurbulence.y);
            material.SetVector("WindTurbulence", v);
        }

        /// <summary>
        /// Moves param toward target by at most speed * deltaTime and never past it; param 0.2,
        /// target 0.5 and speed 5 reach 0.28 after a 0.016 second frame, while a 0.1 second frame
        /// would overshoot to 0.7 and is clamped to 0.5.
        /// </summary>
        protected void _UpdateGlobalWindParam(ref float param, float target, float speed)
        {
            if (param < target)
            {
                param += speed * Time.deltaTime;
                if (param > target)
                {
                    param = target;
                }
            }
            else if (param > target)
            {
                param -= speed * Time.deltaTime;
                if (param < target)
                {
                    param = target;
                }
            }
        }

        protected void _UpdateGlobalWindChange()
        {
            if (_currWindStrength == float.MaxValue)
            {
                _currWindDir = weatherSettings.windDir;
                _currWindStrength = weatherSettings.windStrength;
                _currWindShakeSpeed = weatherSettings.windShakeSpeed;
                _currWindTurbulence = weatherSettings.windTurbulence;
                return;
            }

            // Each component eases on its own, so the eased direction is not normalized while it
            // turns.
            _UpdateGlobalWindParam(ref _currWindDir.x, weatherSettings.windDir.x, windDirChange);
            _UpdateGlobalWindParam(ref _currWindDir.y, weatherSettings.windDir.y, windDirChange);
            _UpdateGlobalWindParam(ref _currWindDir.z, weatherSettings.windDir.z, windDirChange);
            _UpdateGlobalWindParam(ref _currWindStrength, weatherSettings.windStrength, windStrengthChange);
            _UpdateGlobalWindParam(ref _currWindShakeSpeed, weatherSettings.windShakeSpeed, windShakeSpeedChange);
            _UpdateGlobalWindParam(ref _currWindTurbulence.x, weatherSettings.windTurbulence.x, windTurbulenceChange);
            _UpdateGlobalWindParam(ref _currWindTurbulence.y, weatherSettings.windTurbulence.y, windTurbulenceChange);
        }

        public void Update()
        {
            if (material == null)
            {
                return;
            }
            // Order matters: the settings blend first, the eased values follow them, and only then
            // are shake time, shader values and particle forces derived from the eased values.
            weatherSettings.UpdateWind();
            _UpdateGlobalWindChange();

            // The phase advances at windShakeSpeed * eased shake speed / 100 radians per second;
            // factor 1 and shake speed 200 give 2 radians per second.
            windShakeTime += Time.deltaTime * windShakeSpeed * _currWindShakeSpeed / 100.0f;
            while (windShakeTime > 2.0f * Mathf.PI)
            {
                windShakeTime -= 2.0f * Mathf.PI;
            }
            material.SetFloat("WindShakeTime", windShakeTime);

            _UpdateGlobalProps();

            _UpdateActorInteractionParams();

            if (_psys.Count > 0)
            {
                // One random turbulence pair is drawn per frame and shared by all particle
                // systems.
                float turbulence = Random.Range(-1.0f, 1.0f) * windParticleTurbulenceForce;
                float turbulence1 = Random.Range(-1.0f, 1.0f) * windParticleTurbulenceForce;
                AnimationCurve x = new AnimationCurve();
                AnimationCurve z = new AnimationCurve();
                if (windParticleFullForceLifetime == 0.0f)
                {
                    // Force per axis is (direction + turbulence) * windParticleForce * strength; x
                    // 0.7, turbulence 0.1, force 100 and strength 0.45 give 0.8 * 100 * 0.45 = 36.
                    x.AddKey(0.0f, (_currWindDir.x + turbulence) * windParticleForce * _currWindStrength);
                    z.AddKey(0.0f, (_currWindDir.z + turbulence1) * windParticleForce * _currWindStrength);
                }
                else
                {
                    x.AddKey(0.0f, 0.0f);
                    x.AddKey(windParticleFullForceLifetime, (_currWindDir.x + turbulence) * windParticleForce * _currWindStrength);
                    z.AddKey(0.0f, 0.0f);
                    z.AddKey(windParticleFullForceLifetime, (_currWindDir.z + turbulence1) * windParticleForce * _currWindStrength);
                }
                for (int i = 0, iEnd = _psys.Count; i < iEnd; ++i)
                {
                    ParticleSystem.ForceOverLifetimeModule particleModule = _psys[i].forceOverLifetime;
                    // Curve mode with multiplier 1, so the curve values are used as they are; new
                    // curves replace the old ones every frame.
                    particleModule.x = new ParticleSystem.MinMaxCurve(1.0f, x);
                    particleModule.z = new ParticleSystem.MinMaxCurve(1.0f, z);
                }
            }
        }

        /// <summary>
        /// Actors currently inside the trigger, in order of entry; only the first
        /// _maxActorsInteractNo of them are simulated and sent to the shader.
        /// </summary>
        private List<ActorInteractData> _actors;
        /// <summary>
        /// Four because the shader receives one 4x4 matrix row per actor and one Vector4 of shake
        /// powers.
        /// </summary>
        private const int _maxActorsInteractNo = 4;
        private Matrix4x4 _actorPosMatrix;
        public float actorShakeAmplitude = 0.5f;
        public float actorShakeSpeed = 1.0f;
        public float actorShakeDuration = 2.0f;
        private Vector4 _actorsShakePower = Vector4.zero;
        private Vector4 _posData = Vector4.zero;

        /// <summary>
        /// Inside FixedUpdate Unity returns the fixed step from Time.deltaTime, so the movement
        /// thresholds below are measured per physics step.
        /// </summary>
        public void FixedUpdate()
        {
            _UpdateActorInteractions();
        }

        /// <summary>
        /// Returns the index of c in _actors, or int.MaxValue when c is not there.
        /// </summary>
        private int _ActorInteractPresent(FoliageActor c)
        {
            for (int i = 0; i < _actors.Count; ++i)
            {
                if (_actors[i].actor == c)
                {
                    return i;
                }
            }
            return int.MaxValue;
        }

        private void OnTriggerEnter(Collider other)
        {
            FoliageActor c = other.GetComponent<FoliageActor>();
            // Only actors that shake grass are added, and an actor already in the list is not
            // added twice.
            if (c && c.actorShakesGrass)
            {
                var v = _ActorInteractPresent(c);
                if (v == int.MaxValue)
                {
                    Debug.Log("Interact with actor " + c.name);

                    ActorInteractData d = new ActorInteractData();
                    d.Init(c);
                    _actors.Add(d);

                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            // Removal does not check actorShakesGrass; removing shifts later actors down, so an
            // actor past the first four can become active.
            FoliageActor c = other.GetComponent<FoliageActor>();
            if (c)
            {
                var v = _ActorInteractPresent(c);
                if (v != int.MaxValue)
                {
                    Debug.Log("No longer interacting with actor " + c.name);

                    _actors.RemoveAt(v);
                }
            }
        }

        protected void _UpdateActorInteractions()
        {
            var actorsNo = _actors.Count;
            if (actorsNo > _maxActorsInteractNo)
                actorsNo = _maxActorsInteractNo;
            for (int i = 0; i < actorsNo; ++i)
            {
                // Distance moved since the previous physics step.
                var actorDistanceTravelled = Vector3.Distance(_actors[i].actor.transform.position, _actors[i].priorActorPos);
                bool hasActorStateChanged = false;
                // An actor counts as stopped when it moved no more than actorStopSpeed * step;
                // speed 1 with a 0.02 second step means 0.02 units or less.
                if (actorDistanceTravelled <= _actors[i].actor.actorStopSpeed * Time.deltaTime)
                {
                    if (!_actors[i].actorStopped)
                    {
                        hasActorStateChanged = true;
                        _actors[i].actorStopped = true;
                        _actors[i].actorStopTime = Time.time;
                        _actors[i].actorLastTravelDistance = _actors[i].actorLastTravelVelocity = 0.0f;
                        _actors[i].actorDistanceSinceStop = 0.0f;
                    }
                }
                else
                {
                    if (_actors[i].actorStopped)
                    {
                        _actors[i].actorStopped = false;
                        hasActorStateChanged = true;
                    }
                    _actors[i].actorLastTravelDistance = actorDistanceTravelled;
                    _actors[i].actorDistanceSinceStop += actorDistanceTravelled;
                    if (Time.deltaTime != 0.0f)
                    {
                        _actors[i].actorLastTravelVelocity = actorDistanceTravelled / Time.deltaTime;
                    }
                }
                _actors[i].priorActorPos = _actors[i].actor.transform.position;

                if (_actors[i].actorStopped)
                {
                    // Shaking fades over actorShakeDuration times the shake level reached before
                    // stopping; 2 seconds times 0.5 gives 1 second, after which the grass is fully
                    // settled.
                    var relaxationFactor = actorShakeDuration * _actors[i].shakePercentage;
                    var relaxationTimeSpan = _actors[i].actorStopTime + relaxationFactor;
                    if (Time.time >= relaxationTimeSpan)
                    {
                        _actors[i].settlePercentage = 1.0f;
                        _actors[i].currShakePower = 0f;
                        _actors[i].shakePercentage = 0.0f;
                    }
                    else
                    {
                        float timeSinceStop = Time.time - _actors[i].actorStopTime;
                        // The power falls linearly, then is multiplied by a cosine wave between 0
                        // and 1; shake 0.5, 0.5 seconds since stop, duration 2 and speed 1 give
                        // (0.5 - 0.25) * 0.94, about 0.235, and settle about 0.765.
                        _actors[i].currShakePower = _actors[i].shakePercentage - timeSinceStop / actorShakeDuration;
                        if (_actors[i].currShakePower < 0f)
                            _actors[i].currShakePower = 0f;
                        var relaxation = Mathf.Cos(timeSinceStop * actorShakeSpeed) * 0.5f + 0.5f;
                        _actors[i].currShakePower *= relaxation;
                        _actors[i].settlePercentage = 1.0f - _actors[i].currShakePower;
                    }
                }
                else
                {
                    // Grass that had settled more needs more travel to reach full shake; shaking
                    // starts at 1 - settle and grows with distance, so settle 1, travel 0.1 and
                    // 0.05 units moved give 0.5. With settle 0 the threshold is 0 and the else
                    // branch runs, which avoids dividing by zero.
                    var travelDampening = _actors[i].settlePercentage * _actors[i].actor.travelToShakeGrass;
                    if (_actors[i].actorDistanceSinceStop < travelDampening)
                    {
                        _actors[i].shakePercentage = 1.0f - _actors[i].settlePercentage;
                        _actors[i].shakePercentage += _actors[i].actorDistanceSinceStop / travelDampening;
                    }
                    else
                    {
                        if (hasActorStateChanged)
                        {
                            _actors[i].shakePercentage = 1.0f - _actors[i].settlePercentage;
                        }
                        // Past the threshold the shake grows by 2 per second, reaching 1 from 0 in
                        // half a second.
                        _actors[i].shakePercentage += 2.0f * Time.deltaTime;
                    }
                    if (_actors[i].shakePercentage > 1.0f)
                        _actors[i].shakePercentage = 1.0f;
                    _actors[i].currShakePower = _actors[i].shakePercentage;
                    // Slow movement lowers the power in proportion; speed 0.05 with threshold 0.1
                    // halves it. A threshold of 0 never passes this test, so no division by zero
                    // occurs.
                    if (_actors[i].actorLastTravelVelocity < _actors[i].actor.speedToShakeGrass)
                    {
                        _actors[i].currShakePower *= _actors[i].actorLastTravelVelocity / _actors[i].actor.speedToShakeGrass;
                    }
                }
                // Both branches above set currShakePower from scratch, so this scaling does not
                // compound across steps.
                _actors[i].currShakePower *= (actorShakeAmplitude * _actors[i].actor.actorShakeAmplitude);

            }
        }

        /// <summary>
        /// Row i of the matrix holds the actor's position and the inverse of its radius, so radius
        /// 2 gives w 0.5; rows of absent actors keep old data but get power 0.
        /// </summary>
        private void _UpdateActorInteractionParams()
        {
            for (int i = 0; i < _maxActorsInteractNo; ++i)
            {
                if (i < _actors.Count)
                {
                    _posData.x = _actors[i].actor.transform.position.x;
                    _posData.y = _actors[i].actor.transform.position.y;
                    _posData.z = _actors[i].actor.transform.position.z;
                    _posData.w = 1.0f / _actors[i].actor.actorShakeRadius;
                    _actorPosMatrix.SetRow(i, _posData);
                    _actorsShakePower[i] = _actors[i].currShakePower;
                }
                else
                {
                    _actorsShakePower[i] = 0.0f;
                }
            }
            material.SetMatrix("ActorPos", _actorPosMatrix);
            material.SetVector("ActorShakePower", _actorsShakePower);
        }
    }

    /// <summary>
    /// Per-actor tracking state owned by WeatherAnim's _actors list.
    /// </summary>
    class ActorInteractData
    {
        public FoliageActor actor;
        public bool actorStopped;
        public Vector3 priorActorPos;
        public float actorStopTime;
        public float actorDistanceSinceStop;
        public float actorLastTravelDistance;
        public float actorLastTravelVelocity;
        public float shakePercentage;
        public float settlePercentage;
        public float currShakePower;

        public void Init(FoliageActor a)
        {
            actor = a;
            // An actor starts stopped with stop time 0 and settle 0: if it stands still, the first
            // step settles it at power 0, and if it moves, the state change sets its shake to 1 -
            // 0 = 1 before speed and amplitude scaling.
            actorStopped = true;
            priorActorPos = actor.transform.position;
            actorStopTime = 0.0f;
            actorDistanceSinceStop = 0.0f;
            actorLastTravelDistance = 0.0f;
            actorLastTravelVelocity = 0.0f;
            shakePercentage = 0.0f;
            settlePercentage = 0.0f;
            currShakePower = 0.0f;
        }
    }
}
