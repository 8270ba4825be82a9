using System;
using System.Collections.Generic;
using TalviNix.Progression;
using UnityEngine;
using UnityEngine.Hosting;

namespace TalviNix.Start
{
    /// <summary>
    /// The characters the modes' players play (data/avatars.json: their parameters, the playable characters, their rage
    /// gadgets and weapon parameters, one avatar configuration each): for each faction the entity and the AI
    /// controller the character manager spawns (the controller configuration's bundle), and for each avatar its
    /// configuration's prefabs, served in the bundle the character manager's packed assets name: the avatar, its
    /// geometry (an animator whose attack states send their hits), its collision (a damage receiver and an attack
    /// target), its weapon and the weapon's server effect (the boss's hammer, a hero's bow, with their damage triggers
    /// and projectiles), a hero's ability item and its effect, its sounds (listed in the configuration's prefab
    /// manifest, which the spawn registers), a hero's evade and rage gadgets, the boss's cursor and each avatar's AI
    /// agents (AIAgents.cs). Art is blank: a geometry is an empty object with an animator, a weapon slot an empty child.
    /// </summary>
    public static class Avatars
    {
        public static void Register()
        {
            var controllers = GameData.Asset<PlayerControllerConfiguration>("PlayerControllers");
            controllers.players.Add(new PlayerControllerConfiguration.Prefabs
            {
                faction = PlayerFaction.BOSS,
                entityPrefab = SceneContent.Prefab("BossEntity", typeof(BossPlayer), typeof(BossModifierStack), typeof(BossAvatarState)),
                aiControllerPrefab = SceneContent.Prefab("BossAIController", typeof(Rigidbody), typeof(CapsuleCollider), typeof(BossController)),
            });
            controllers.players.Add(new PlayerControllerConfiguration.Prefabs
            {
                faction = PlayerFaction.HERO,
                entityPrefab = SceneContent.Prefab("HeroEntity", typeof(HeroPlayer), typeof(HeroModifierStack), typeof(HeroAvatarState)),
                aiControllerPrefab = SceneContent.Prefab("HeroAIController", typeof(Rigidbody), typeof(CapsuleCollider), typeof(HeroController)),
            });
            // A human's controllers: the boss follows its cursor (the boss configuration's), which its input moves.
            GameObject bossController = SceneContent.Prefab("BossController", typeof(Rigidbody), typeof(CapsuleCollider), typeof(BossController), typeof(BossControllerInput));
            bossController.GetComponent<BossController>().useTarget = true;
            controllers.players[0].controllerPrefab = bossController;
            GameObject heroController = SceneContent.Prefab("HeroController", typeof(Rigidbody), typeof(CapsuleCollider), typeof(HeroController), typeof(HeroLocalInput));
            heroController.GetComponent<HeroLocalInput>().fakeCursorTransform = SceneContent.Child(heroController, "Cursor", typeof(SpriteRenderer)).transform;
            controllers.players[1].controllerPrefab = heroController;
            Bundles.Add("avatars/controllers", controllers);

            var boss = GameData.Asset<BossAvatarConfiguration>("AvatarConfig_Troll");
            _Configure(boss, typeof(BossAvatar), typeof(BossGeometry), typeof(BossWeapon_Jackhammer), "BossWeapon_Club", typeof(BossWeaponEffect_Jackhammer), typeof(BossSounds));
            boss.upgradedGeometry = boss.geometryPrefab;
            boss.cursor = SceneContent.Prefab("TrollCursor", typeof(FreeBossCursor), typeof(BossCursorInput));
            Bundles.Add("avatars/troll", boss);

            foreach (var (hero, evade) in new[] { ("Hunter", typeof(HeroBehaviour_EvadeUnderground)), ("Archer", typeof(HeroBehaviour_Evade)) })
            {
                var config = GameData.Asset<HeroAvatarConfiguration>("AvatarConfig_" + hero);
                _Configure(config, typeof(HeroAvatar), typeof(HeroGeometry), typeof(HeroWeapon_Ranged), "HeroWeapon_Bow", typeof(HeroWeaponEffect_Ranged), typeof(HeroSounds));
                _Hero(config, hero, evade);
                Bundles.Add("avatars/" + hero.ToLowerInvariant(), config);
            }
        }

        private static void _Configure(AvatarConfiguration config, Type avatar, Type geometry, Type weapon, string weaponParameters, Type weaponEffect, Type sounds)
        {
            string name = config.name.Replace("AvatarConfig_", "");
            config.avatarPrefab = SceneContent.Prefab(name + "Avatar", avatar);

            GameObject geo = SceneContent.Prefab(name + "Geometry", geometry, typeof(GeometryCustomizationHelper));
            var model = SceneContent.Child(geo, "Model", typeof(Animator), typeof(AnimatorEventReceiver));
            geo.GetComponent<AvatarGeometry>().animator = model.GetComponent<Animator>();
            geo.GetComponent<AvatarGeometry>().rootBone = SceneContent.Child(model, "Root").transform;
            var customization = geo.GetComponent<GeometryCustomizationHelper>();
            if (geo.GetComponent<BossGeometry>() is BossGeometry bossGeometry)
            {
                bossGeometry.customizationHelper = customization;
                bossGeometry.centerFxTransform = SceneContent.Child(geo, "CenterFx").transform;
                bossGeometry.animator.runtimeAnimatorController = _BossAnimations(name);
            }
            if (geo.GetComponent<HeroGeometry>() is HeroGeometry heroGeometry)
            {
                heroGeometry.customizationHelper = customization;
                heroGeometry.rightWeaponSlot = SceneContent.Child(model, "RightWeaponSlot").transform;
                heroGeometry.leftWeaponSlot = SceneContent.Child(model, "LeftWeaponSlot").transform;
                heroGeometry.animator.runtimeAnimatorController = _HeroAnimations(name);
            }
            config.geometryPrefab = geo;

            GameObject collision = SceneContent.Prefab(name + "Collision", typeof(PlayerCollision), typeof(PlayerAttackTarget));
            collision.GetComponent<PlayerAttackTarget>().targetAffiliation =
                config is BossAvatarConfiguration ? TargetAffiliation.BossPlayer : TargetAffiliation.HeroPlayer;
            SceneContent.Child(collision, "Body", typeof(CapsuleCollider), typeof(DamageReceiver));
            // The player's own zone, which interaction triggers (survival's totems) know by its tag.
            collision.AddComponent<CapsuleCollider>().isTrigger = true;
            collision.tag = "Player";
            config.playerCollision = collision;

            GameObject effect = SceneContent.Prefab(name + "WeaponEffect", weaponEffect);
            if (effect.GetComponent<HeroWeaponEffect_Ranged>() is HeroWeaponEffect_Ranged ranged) _Bow(ranged, name);
            if (effect.GetComponent<BossWeaponEffect_Jackhammer>() is BossWeaponEffect_Jackhammer hammer) _Hammer(hammer, name);
            GameObject weaponPrefab = SceneContent.Prefab(name + "Weapon", weapon);
            if (weaponPrefab.GetComponent<BossWeapon_Jackhammer>() is BossWeapon_Jackhammer jackhammer) _Hammer(jackhammer, name);
            var item = weaponPrefab.GetComponent<AvatarItem>();
            item.parameters = new Assets.DataAssetReference { name = weaponParameters };
            item.itemEffect = new Assets.PrefabAssetReference { name = effect.name };
            config.weapon = weaponPrefab;

            config.geometrySounds = SceneContent.Prefab(name + "Sounds", sounds);
            // The hero's sound sources, which its named sounds (e.g. an item picked up) play through.
            if (config.geometrySounds.GetComponent<HeroSounds>() is HeroSounds heroSounds)
            {
                heroSounds.sourcesPrefab = SceneContent.Prefab(name + "SoundSources", typeof(HeroSoundSources));
                var sources = heroSounds.sourcesPrefab.GetComponent<HeroSoundSources>();
                sources.animationSources = new HeroSoundSources.AnimSource[0];
                sources.eventSources = new HeroSoundSources.AnimEventSource[0];
            }

            var manifest = ScriptableObject.CreateInstance<PrefabsManifest>();
            manifest.name = name + "Prefabs";
            manifest.prefabs = new[] { effect };
            if (config is HeroAvatarConfiguration hero)
            {
                // The hero's ability (the avatar adds it when the character's flags give the base ability).
                GameObject abilityEffect = SceneContent.Prefab(name + "AbilityEffect", typeof(AbilityItemEffect));
                hero.abilityItem = SceneContent.Prefab(name + "Ability", typeof(AbilityItem));
                hero.abilityItem.GetComponent<AvatarItem>().itemEffect = new Assets.PrefabAssetReference { name = abilityEffect.name };
                manifest.prefabs = new[] { effect, abilityEffect };
            }
            config.manifests.list = new Assets.AssetManifest[] { manifest };
            config.aiAgents = config is BossAvatarConfiguration ? AIAgents.Boss(name) : AIAgents.Viking(name);
        }

        /// <summary>
        /// A hero's evade (its behaviour, with the fields components.json gives its type) and a rage gadget for each rage
        /// item its parameters name (data/avatars.json: the rage item's parameters, whose id the gadget answers to), each
        /// gadget's effect in the hero's manifest.
        /// </summary>
        private static void _Hero(HeroAvatarConfiguration config, string name, Type evade)
        {
            config.avatarBehaviours = new[] { SceneContent.Prefab(name + "Evade", evade) };
            var manifest = (PrefabsManifest)config.manifests.list[0];
            var prefabs = new List<GameObject>(manifest.prefabs);
            config.selectableGadgets = new List<GameObject>();
            foreach (int id in GameData.Asset<HeroParameters>("HeroParameters_" + name).rageItems)
            {
                Gadget_RageItemParams parameters = GameData.All<Gadget_RageItemParams>().Find(p => p.id == id);
                GameObject effect = SceneContent.Prefab(name + parameters.name + "Effect", typeof(GadgetEffect_RageActivator));
                var gadget = SceneContent.Prefab(name + parameters.name, typeof(Gadget_RageActivator)).GetComponent<Gadget_RageActivator>();
                gadget.gadgetId = id;
                gadget.parameters = new Assets.DataAssetReference { name = parameters.name };
                gadget.itemEffect = new Assets.PrefabAssetReference { name = effect.name };
                config.selectableGadgets.Add(gadget.gameObject);
                prefabs.Add(effect);
            }
            manifest.prefabs = prefabs.ToArray();
        }

        /// <summary>The boss's attacks: their clips hit as the weapon's hit time comes.</summary>
        private static RuntimeAnimatorController _BossAnimations(string name)
        {
            var animations = MediaAssets.AnimatorController(name + "Animations");
            MediaAssets.AddTriggerClip(animations, "PrimaryAttack", MediaAssets.AnimationClip("Attack", 1.6f, (0.7f, "AnimatorEvent", "Hit")));
            MediaAssets.AddTriggerClip(animations, "SecondaryAttack", MediaAssets.AnimationClip("SecondaryAttack", 1.6f, (0.7f, "AnimatorEvent", "Hit")));
            return animations;
        }

        /// <summary>
        /// A hero's attack (its clip launches the weapon's projectile; its state and the idle entry state it goes back to
        /// are the attack's phases) and respawn.
        /// </summary>
        private static RuntimeAnimatorController _HeroAnimations(string name)
        {
            var animations = MediaAssets.AnimatorController(name + "Animations");
            var attackPhases = ScriptableObject.CreateInstance<HeroAttackStateBehavior>();
            attackPhases.layer = 0;
            attackPhases.attackPhases = new[]
            {
                new HeroAttackStateBehavior.AttackPhase { attackPhaseName = "Attack", attackPhaseId = 1 },
                new HeroAttackStateBehavior.AttackPhase { attackPhaseName = "Idle", attackPhaseId = 0 },
            };
            MediaAssets.AddBehaviour(animations, 0, attackPhases);
            MediaAssets.SetEntryClip(animations, MediaAssets.AnimationClip("Idle", 0f));
            MediaAssets.AddTriggerClip(animations, "PrimaryAttack", MediaAssets.AnimationClip("Attack", 0.6f, (0.3f, "AnimatorEvent", "Launch")));
            MediaAssets.AddTriggerClip(animations, "Respawn", MediaAssets.AnimationClip("Respawn", 0.5f));
            MediaAssets.AddTriggerClip(animations, "RageLevel1_start", MediaAssets.AnimationClip("RageAttack", 0.8f, (0.4f, "AnimatorEvent", "LaunchRope")));
            return animations;
        }

        /// <summary>The bow's pools of arrows (its plain and heavy shots, its rage shots).</summary>
        private static void _Bow(HeroWeaponEffect_Ranged bow, string name)
        {
            GameObject arrow = _Projectile(name + "Arrow");
            bow.primaryProjectilePool = SceneContent.Child(bow.gameObject, "Arrows", typeof(ObjectPool)).GetComponent<ObjectPool>();
            bow.primaryProjectilePool.poolObject = arrow;
            bow.heavyProjectilePool = SceneContent.Child(bow.gameObject, "HeavyArrows", typeof(ObjectPool)).GetComponent<ObjectPool>();
            bow.heavyProjectilePool.poolObject = arrow;
            bow.specialSlowProjectilePool = SceneContent.Child(bow.gameObject, "RageArrows", typeof(ObjectPool)).GetComponent<ObjectPool>();
            bow.specialSlowProjectilePool.poolObject = arrow;
        }

        /// <summary>The hammer's effect: the melee strike's reach around the boss, the ranged strike's shock waves, the rage attack's areas.</summary>
        private static void _Hammer(BossWeaponEffect_Jackhammer hammer, string name)
        {
            hammer.meleeAttackDmgTrigger = Trigger(hammer.gameObject, "MeleeHit", 4f);
            hammer.specialAttackDmgTrigger = Trigger(hammer.gameObject, "SpecialHit", 4f);
            hammer.specialAttackDotTrigger = Trigger(hammer.gameObject, "SpecialDot", 4f);
            hammer.rangedAttackBullets = SceneContent.Child(hammer.gameObject, "ShockWaves", typeof(ObjectPool)).GetComponent<ObjectPool>();
            GameObject wave = SceneContent.Prefab(name + "ShockWave", typeof(Rigidbody), typeof(CapsuleCollider), typeof(DamageTrigger), typeof(WeaponBulletArea));
            wave.GetComponent<CapsuleCollider>().isTrigger = true;
            wave.GetComponent<DamageTrigger>().layerMask = ~0;
            wave.SetActive(false);
            hammer.rangedAttackBullets.poolObject = wave;
        }

        /// <summary>The hammer: where its ranged strike starts, and the pools of its strikes' telegraph marks.</summary>
        private static void _Hammer(BossWeapon_Jackhammer hammer, string name)
        {
            hammer.attackFxPos = SceneContent.Child(hammer.gameObject, "AttackFx").transform;
            GameObject mark = SceneContent.Prefab(name + "TelegraphMark", typeof(SpriteRenderer));
            hammer.pathSpritePool = SceneContent.Child(hammer.gameObject, "PathMarks", typeof(ObjectPool)).GetComponent<ObjectPool>();
            hammer.pathSpritePool.poolObject = mark;
            hammer.meleeSpritePool = SceneContent.Child(hammer.gameObject, "MeleeMarks", typeof(ObjectPool)).GetComponent<ObjectPool>();
            hammer.meleeSpritePool.poolObject = mark;
        }

        /// <summary>A damage trigger that hurts every layer: a sphere of that radius on a kinematic body.</summary>
        public static DamageTrigger Trigger(GameObject parent, string name, float radius)
        {
            GameObject trigger = SceneContent.Child(parent, name, typeof(Rigidbody), typeof(SphereCollider), typeof(DamageTrigger));
            trigger.GetComponent<Rigidbody>().isKinematic = true;
            trigger.GetComponent<SphereCollider>().isTrigger = true;
            trigger.GetComponent<SphereCollider>().radius = radius;
            trigger.GetComponent<DamageTrigger>().layerMask = ~0;
            return trigger.GetComponent<DamageTrigger>();
        }

        /// <summary>A projectile: it flies straight from where it is launched, and its trigger damages what it enters.</summary>
        private static GameObject _Projectile(string name)
        {
            GameObject projectile = SceneContent.Prefab(name, typeof(Rigidbody), typeof(SphereCollider), typeof(DamageTrigger),
                typeof(RectiliniarMotion), typeof(Projectile));
            projectile.GetComponent<Rigidbody>().isKinematic = true;
            projectile.GetComponent<SphereCollider>().isTrigger = true;
            projectile.GetComponent<DamageTrigger>().layerMask = ~0;
            projectile.SetActive(false);
            return projectile;
        }
    }
}
