using System.Collections;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Pooled explosion: Setup places its DamageArea at a point with the given damage and radius
    /// for duration seconds, plays its fx there, then deactivates, which frees it in the pool.
    /// </summary>
    public class WeaponFlakArea : MonoBehaviour, IPoolable
    {
        /// <summary>
        /// When set, the fx is scaled to the radius.
        /// </summary>
        public bool customFxScale;

        private DamageArea _damageArea;
        private SphereCollider _collider;
        private DamageTrigger.DamageDelegate _damageEvent;
        private Coroutine _lifeRoutine;

        public float AliveTimeOverride => -1;

        public DamageArea DamageArea
        {
            get
            {
                if (_damageArea == null)
                {
                    _damageArea = GetComponentInChildren<DamageArea>(true);
                }
                return _damageArea;
            }
        }

        /// <summary>
        /// The owner's id goes on the area, and a player owner's team too, so the owner and its
        /// team are not hit. The handler replaces the one of the previous Setup.
        /// </summary>
        public void Setup(Entity owner, Vector3 position, int damage, DamageType damageType, int rage, float radius,
            float duration, int fx = 0, DamageTrigger.DamageDelegate damageEvent = null)
        {
            transform.position = position;
            gameObject.SetActive(true);

            DamageArea area = DamageArea;
            if (owner)
            {
                area.Owner = owner.Id;

                AvatarState avatarState = owner as AvatarState;
                PlayerEntity player = avatarState ? avatarState.player : owner as PlayerEntity;
                if (player && player.character != null && player.character.RoomPlayer != null)
                {
                    area.TeamId = player.character.RoomPlayer.TeamId;
                }
            }
            area.damage = damage;
            area.damageType = damageType;
            area.rage = rage;
            if (area.throwCentre == null)
            {
                area.throwCentre = transform;
            }

            if (_collider == null)
            {
                _collider = area.GetComponent<SphereCollider>();
            }
            if (_collider)
            {
                _collider.radius = radius;
            }

            if (_damageEvent != null)
            {
                area.DamageEvent -= _damageEvent;
            }
            _damageEvent = damageEvent;
            if (_damageEvent != null)
            {
                area.DamageEvent += _damageEvent;
            }

            area.gameObject.SetActive(true);

            if (fx != 0)
            {
                EntityId ownerId = owner ? owner.Id : EntityId.Invalid;
                Vector3[] fxData = customFxScale
                    ? new[] { position, Vector3.forward, Vector3.one * radius }
                    : new[] { position };
                GameManagers.Fx.Play(FxTarget.Everyone, fx, new GameFxManager.PlayFxData(ownerId, fxData), out _);
            }

            if (_lifeRoutine != null)
            {
                StopCoroutine(_lifeRoutine);
            }
            _lifeRoutine = StartCoroutine(_LifeRoutine(duration));
        }

        private IEnumerator _LifeRoutine(float duration)
        {
            yield return new WaitForSeconds(duration);
            _lifeRoutine = null;
            gameObject.SetActive(false);
        }

        bool IPoolable.IsAvailable()
        {
            return !gameObject.activeSelf;
        }
    }
}
