using System;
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
    /// geometry (an animator), its collision (a damage receiver), its weapon and the weapon's server effect, a hero's ability item and its effect, its sounds (listed in
    /// the configuration's prefab manifest, which the spawn registers). Art is blank: a geometry is an empty object
    /// with an animator, a weapon slot an empty child.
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
            Bundles.Add("avatars/controllers", controllers);

            var boss = GameData.Asset<BossAvatarConfiguration>("AvatarConfig_Troll");
            _Configure(boss, typeof(BossAvatar), typeof(BossGeometry), typeof(BossWeapon), "BossWeapon_Club", typeof(AvatarWeaponEffect), typeof(BossSounds));
            boss.upgradedGeometry = boss.geometryPrefab;
            boss.cursor = SceneContent.Prefab("TrollCursor", typeof(FreeBossCursor));
            boss.aiAgents = AIAgents.Boss("Troll");
            Bundles.Add("avatars/troll", boss);

            foreach (string hero in new[] { "Hunter", "Archer" })
            {
                var config = GameData.Asset<HeroAvatarConfiguration>("AvatarConfig_" + hero);
                _Configure(config, typeof(HeroAvatar), typeof(HeroGeometry), typeof(HeroWeapon_Ranged), "HeroWeapon_Bow", typeof(HeroWeaponEffect_Ranged), typeof(HeroSounds));
                config.aiAgents = AIAgents.Viking(hero);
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
            var customization = geo.GetComponent<GeometryCustomizationHelper>();
            if (geo.GetComponent<BossGeometry>() is BossGeometry bossGeometry)
            {
                bossGeometry.customizationHelper = customization;
                bossGeometry.centerFxTransform = SceneContent.Child(geo, "CenterFx").transform;
            }
            if (geo.GetComponent<HeroGeometry>() is HeroGeometry heroGeometry)
            {
                heroGeometry.customizationHelper = customization;
                heroGeometry.rightWeaponSlot = SceneContent.Child(model, "RightWeaponSlot").transform;
                heroGeometry.leftWeaponSlot = SceneContent.Child(model, "LeftWeaponSlot").transform;
                var animations = MediaAssets.AnimatorController(name + "Animations");
                MediaAssets.AddBehaviour(animations, 0, ScriptableObject.CreateInstance<HeroAttackStateBehavior>());
                heroGeometry.animator.runtimeAnimatorController = animations;
            }
            config.geometryPrefab = geo;

            GameObject collision = SceneContent.Prefab(name + "Collision", typeof(PlayerCollision), typeof(PlayerAttackTarget));
            collision.GetComponent<PlayerAttackTarget>().targetAffiliation =
                config is BossAvatarConfiguration ? TargetAffiliation.BossPlayer : TargetAffiliation.HeroPlayer;
            SceneContent.Child(collision, "Body", typeof(CapsuleCollider), typeof(DamageReceiver));
            config.playerCollision = collision;

            GameObject effect = SceneContent.Prefab(name + "WeaponEffect", weaponEffect);
            GameObject weaponPrefab = SceneContent.Prefab(name + "Weapon", weapon);
            var item = weaponPrefab.GetComponent<AvatarItem>();
            item.parameters = new Assets.DataAssetReference { name = weaponParameters };
            item.itemEffect = new Assets.PrefabAssetReference { name = effect.name };
            config.weapon = weaponPrefab;

            config.geometrySounds = SceneContent.Prefab(name + "Sounds", sounds);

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
        }
    }
}
