/*
 * Scrolls texture offsets on a renderer's materials as a game effect. PlayFx resolves the
 * renderer, and for each configured material parameter StartFx finds the material and starts an
 * OffsetRoutine coroutine. Each loop of that coroutine moves the offset one unit along
 * offsetSpeed's direction. The shared _playing flag links the routines to the stop path: StopFx
 * clears it, and each running routine exits at its next loop check. With playAllLoops set, StopFx
 * refuses while playing, so loops run out unless PlayFx forces a stop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TalviNix
{
    [System.Serializable]
    public class OffsetTextureOverTime: MonoBehaviour, IGameFx
    {
        [System.Serializable]
        public struct MaterialParam
        {
            [Tooltip("Name of the material, empty for first instantiated material ")]
            public string materialName;
            [Tooltip("Name of the material property, empty for _MainTex")]
            public string offsetName;
        }

        [Header("Properties")]
        public Vector2 offsetSpeed;
        /// <summary>
        /// A negative value repeats without end; zero runs no loop.
        /// </summary>
        public int loops = -1;
        public bool playAllLoops = true;
        public bool resetOnDisable;
        public bool playOnEnable = true;

        [Header("Materials")]
        public List<MaterialParam> materialParams;

        [Header("References")]
        public Renderer affectedRenderer;

        private bool _playing;

        List<Material>  _materials;

        Vector2 _offset;

        void OnEnable()
        {
            if (playOnEnable)
                PlayFx(null);
        }
        void OnDisable()
        {
            if (playOnEnable)
                StopFx(null);
        }

        IEnumerator OffsetRoutine(Material material, string offsetName)
        {
            Vector2 initialOffset = material.GetTextureOffset(offsetName);
            float magnitudeOffset = offsetSpeed.magnitude;
            Vector2 normalizedOffset = offsetSpeed.normalized;
            float loopCount = 0;

            // Defers the first offset write by one frame after the routine starts.
            yield return null;

            // _playing is checked only between loops, so a stop takes effect only after the
            // current loop ends.
            while ((loopCount < loops || loops < 0) && _playing)
            {
                // One loop covers one texture unit at the given speed. For example, offsetSpeed
                // (0.5, 0) gives a loopTime of 2 seconds, during which x rises from its start by 0
                // to just under 1.
                float loopTime = 1.0f / magnitudeOffset;
                float time = 0;
                //Reset offset  
                initialOffset = material.GetTextureOffset(offsetName);
                while (time < loopTime)
                {
                    float timeRatio = time / loopTime;
                    
                    Vector2 off = normalizedOffset* timeRatio;

                    _offset.x = initialOffset.x + off.x;
                    _offset.y = initialOffset.y + off.y;

                    // Time still advances while the renderer is off-screen; only the write is
                    // skipped.
                    if (affectedRenderer && affectedRenderer.isVisible)
                    {
                        material.SetTextureOffset(offsetName, _offset);
                    }

                    time += Time.deltaTime;
                    yield return null;
                }
                loopCount++;
            }            

            // initialOffset holds the value read when the last loop began, or at routine start if
            // no loop ran, so this restores that point and not the offset from before playback.
            if (resetOnDisable)
            {
                material.SetTextureOffset(offsetName, initialOffset);
            }

            StopFx(null);
        }
        private bool _visible = true;
        private void OnBecameVisible()
        {
            _visible = true;
        }

        private void OnBecameInvisible()
        {
            _visible = false;
        }


        #region IGameFx methods

        public bool PlayFx(GameFxManager.PlayFxData fxData)
        {
            if(_playing)
            {
                // Clearing playAllLoops for this one call lets StopFx go through so the restart
                // can proceed; the setting is then restored.
                if(playAllLoops)
                {
                    playAllLoops=false;
                    StopFx(null);
                    playAllLoops=true;
                }else
                {
                    StopFx(null);
                }
                // Ends every running OffsetRoutine so the routines started below do not run
                // alongside old ones.
                StopAllCoroutines();
            }

            _playing = true;

            // try to find a renderer in this gameObject
            if (affectedRenderer == null)
                affectedRenderer = GetComponent<Renderer>();
            if (affectedRenderer == null) return false;

            if (materialParams == null) return false;

            for(int i = 0; i< materialParams.Count; i++)
            {
                // Stops at the first parameter that fails and returns false, leaving later
                // parameters unstarted while earlier routines keep running.
                if (!StartFx(materialParams[i])) return false;
            }

            return true;
        }

        public void PlayFx(bool play)
        {
            if (play)
            {
                // If playOnEnable is set and the component was disabled, enabling it already
                // starts playback through OnEnable, and the next call restarts it.
                enabled = true;
                PlayFx(null);
            }
            else
                StopFx(null);
        }

        bool StartFx(MaterialParam materialParam)
        {
            Material material = null;

            if (affectedRenderer == null || string.IsNullOrEmpty(materialParam.offsetName))
                return false;

            if(string.IsNullOrEmpty(materialParam.materialName))
            {
                // Unity's material and materials properties hand out per-renderer instances, so
                // changes affect this renderer only.
                material = affectedRenderer.material;
            }else
            {
                for (int i = 0; i < affectedRenderer.materials.Length; i++)
                {
                    // Matches by substring; the first material whose name contains the text is
                    // used.
                    if (affectedRenderer.materials[i].name.Contains(materialParam.materialName))
                    {
                        material = affectedRenderer.materials[i];
                        break;
                    }
                }
            }
            if (material == null || !material.HasProperty(materialParam.offsetName))
                return false;


            // On an inactive object no routine starts, yet the parameter still counts as started.
            if (gameObject.activeInHierarchy)
                StartCoroutine(OffsetRoutine(material, materialParam.offsetName));

            return true;
        }

        public bool StopFx(GameFxManager.StopFxData fxData)
        {
            if (playAllLoops && _playing)
                return false;

            _playing = false;
            return true;
        }


        /// <summary>
        /// Assigns the texture to the property named by each parameter's offsetName, choosing the
        /// material the same way StartFx does.
        /// </summary>
        public void OverrideTextures(Texture texture)
        {
            for (int i = 0; i < materialParams.Count; i++)
            {
               RepTex(materialParams[i], texture);
            }
        }

        void RepTex(MaterialParam materialParam, Texture tex)
        {
            Material material = null;
            if (affectedRenderer == null || string.IsNullOrEmpty(materialParam.offsetName))
                return;
            // An empty materialName selects the renderer's first instance material.
            if (string.IsNullOrEmpty(materialParam.materialName))
            {
                material = affectedRenderer.material;
                material.SetTexture(materialParam.offsetName, tex);
            }
            else
            {
                for (int i = 0; i < affectedRenderer.materials.Length; i++)
                {
                    if (affectedRenderer.materials[i].name.Contains(materialParam.materialName))
                    {
                        material = affectedRenderer.materials[i];
                        material.SetTexture(materialParam.offsetName, tex);
                        break;
                    }
                }
            }

            if (material == null || !material.HasProperty(materialParam.offsetName))
                return;

        }


        public virtual bool Command(GameFxManager.CommandFxData data)
        {
            return true;
        }

        #endregion
    }
}
