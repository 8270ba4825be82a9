/*
 * Rains damaging projectiles in response to a chat command while the gadget is active. Each
 * command adds one pending batch. A single coroutine drops projectileCount projectiles per batch
 * from startAltitude, at random points within areaRadius, pausing a random time after each drop.
 * It keeps going until no batches remain. Stopping the gadget unregisters the command and halts
 * the coroutine.
 */
using TalviNix.Network;
using System.Collections;
using UnityEngine;

namespace TalviNix
{
    public class StreamerGadget_Rain : TimedStreamerGadget
    {
        public string rainCommand = "rain";
        public GameFxAssetReference projectile;
        public GameFxAssetReference projectileHit;
        public int projectileCount = 2;
        public float projectileWaitMin = 0.05f;
        public float projectileWaitMax = 0.5f;
        public float damage;
        public ObjectPool projectilePool;
        public float startAltitude;
        public float minSpeed;
        public float maxSpeed;
        public float areaRadius;

        private float _lastLaunchTime;
        /// <summary>
        /// Commands received but not yet rained out. The coroutine subtracts one after each batch.
        /// </summary>
        private int _rainLaunchCount;
        private Coroutine _launchRoutine;

        public override void Play()
        {
            base.Play();
            if (_widget)
            {
                // Shows the complete command to type: the configured prefix followed by
                // rainCommand.
                _widget.SetInfo(string.Format("{0}{1}", PlatformManager.Instance.GameSettings.twitchCommandPrefix.Value, rainCommand));
            }
        }

        protected override void _RegisterCommands()
        {
            base._RegisterCommands();
            TwitchClient.Instance.RegisterCommand(rainCommand, _LaunchProjectile);
        }

        protected override void _UnregisterCommands()
        {
            base._UnregisterCommands();
            TwitchClient.Instance.UnregisterCommand(rainCommand);
        }

        protected override void _Stop()
        {
            base._Stop();
            if (_launchRoutine != null)
            {
                StopCoroutine(_launchRoutine);
                // Clearing the handle lets a later command start a fresh coroutine.
                _launchRoutine = null;
            }
        }

        private void _LaunchProjectile(string caller)
        {
            _rainLaunchCount++;
            // Commands that arrive while it is raining only extend the running loop, so a second
            // coroutine is never started.
            if (_launchRoutine == null)
            {
                _launchRoutine = StartCoroutine(_Rain());
            }
        }

        private IEnumerator _Rain()
        {
            do
            {
                for (int i = 0; i < projectileCount; i++)
                {
                    // The Y value is replaced next, so only X and Z keep the random spread, within
                    // areaRadius of the origin.
                    Vector3 position = Random.insideUnitSphere * areaRadius;
                    position = position.WithY(startAltitude);
                    float speed = Random.Range(minSpeed, maxSpeed);
                    var rainDrop = projectilePool.Get<Projectile>();
                    // Damage is truncated to an int, so 12.9 becomes 12. The drop gets no rage, no
                    // owner and the environment damage type.
                    rainDrop.DamageTrigger.damage = (int)damage;
                    rainDrop.DamageTrigger.rage = 0;
                    rainDrop.DamageTrigger.Owner = EntityId.Invalid;
                    rainDrop.DamageTrigger.damageType = DamageType.Environment;
                    // The array holds the start position and then a velocity pointing straight
                    // down at the chosen speed.
                    rainDrop.Play(null, new[] { position, -Vector3.up * speed }, null, projectile, projectileHit, null);
                    // The wait follows every drop, including the last one in a batch.
                    yield return new WaitForSeconds(Random.Range(projectileWaitMin, projectileWaitMax));
                }
                // One batch is used up here. For example, three commands give three batches of
                // projectileCount drops before the coroutine ends.
                _rainLaunchCount--;
            } while (_rainLaunchCount > 0);
            _launchRoutine = null;
        }
    }
}
