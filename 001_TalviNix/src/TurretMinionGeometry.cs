/*
 * Turret visuals: keeps the static base fixed in world rotation while the rest turns, toggles the
 * out-of-range indicator, and plays attack and death animation triggers. It listens to animator
 * events from a child receiver. On the master, an Attack event calls FireBullet on the turret's
 * attack component, completing the path started by TurretMinion.Shoot.
 */
using UnityEngine;

namespace TalviNix
{
    //----------------------------------------------------------------------------------------------
    public class TurretMinionGeometry : MinionGeometry
    {
        public TalviNix.Utils.PlayerColorMaterialHelper playerColorMaterialHelper;
        public Transform staticBase = null;
        public Transform[] firePoints = null;

        [HeaderAttribute("HUD")]
        public GameObject rangeIndicator = null;

        private TurretMinion _tm;
        private Quaternion initialDirection;

        //--- Overrides -----------------------------------------------------------------------------
        public override Actor TargetObject
        {
            get { return base.TargetObject; }
            set
            {
                base.TargetObject = value;
                // Cached so animator events can reach the turret's master flag and attack
                // component.
                _tm = base.TargetObject as TurretMinion;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // The rotation captured here is reapplied every frame in Update, holding the base
            // steady as the turret body rotates.
            initialDirection = staticBase.transform.rotation;
            // The indicator starts hidden; TurretMinion shows it when power is lost.
            this.SetOutOfRangeIndicator(false);

            AnimatorEventReceiver eventReceiver = GetComponentInChildren<AnimatorEventReceiver>();
            if (eventReceiver)
            {
                // Without an AnimatorEventReceiver child no animator events arrive, so
                // event-driven firing never happens.
                eventReceiver.OnAnimatorEvent += _OnAnimatorEvent;
            }
        }

        protected override void Start()
        {
            base.Start();

            if (spawnSoundsSource && spawnSounds)
                spawnSounds.Play(ref spawnSoundsSource, spawnSoundsOneShot);
        }
        
        protected override void Update()
        {
            this.staticBase.transform.rotation = initialDirection;
        }

        //--- Turret methods ------------------------
        /// <summary>
        /// Plays the attack animation.
        /// </summary>
        public void Attack()
        {
            this.minionAnimator.SetTrigger("Attack");
        }

        public void SetOutOfRangeIndicator(bool active)
        {
            if (this.rangeIndicator)
            {
                this.rangeIndicator.gameObject.SetActive(active);
            }
        }

        public virtual void Death()
        {
            this.minionAnimator.SetTrigger("Death");
        }

        //--- Callbacks --------------------------
        protected override void _OnAnimatorEvent(string eventName)
        {
            base._OnAnimatorEvent(eventName);

            // Only the master launches bullets from the event; _tm is null until TargetObject is
            // set.
            if(eventName.Equals("Attack") && _tm != null && _tm.isMaster)
            {
                ((TurretMinionAttack)_tm.MinionAttack).FireBullet();
            }
        }
    }
}
