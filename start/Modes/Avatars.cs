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
    /// geometry (an animator), its collision (a damage receiver), its weapon and the weapon's server effect, its sounds (listed in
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
                entityPrefab = SceneContent.Prefab("BossEntity", typeof(BossModifierStack), typeof(BossAvatarState), typeof(BossPlayer)),
                aiControllerPrefab = SceneContent.Prefab("BossAIController", typeof(Rigidbody), typeof(CapsuleCollider), typeof(BossController)),
            });
            controllers.players.Add(new PlayerControllerConfiguration.Prefabs
            {
                faction = PlayerFaction.HERO,
                entityPrefab = SceneContent.Prefab("HeroEntity", typeof(HeroModifierStack), typeof(HeroAvatarState), typeof(HeroPlayer)),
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
            _Configure(boss, typeof(BossAvatar), typeof(BossGeometry), typeof(BossWeapon), "BossWeapon_Club", typeof(AvatarWeaponEffect), typeof(BossSounds));
            boss.upgradedGeometry = boss.geometryPrefab;
            boss.cursor = SceneContent.Prefab("TrollCursor", typeof(FreeBossCursor), typeof(BossCursorInput));
            Bundles.Add("avatars/troll", boss);

            foreach (string hero in new[] { "Hunter", "Archer" })
            {
                var config = GameData.Asset<HeroAvatarConfiguration>("AvatarConfig_" + hero);
                _Configure(config, typeof(HeroAvatar), typeof(HeroGeometry), typeof(HeroWeapon_Ranged), "HeroWeapon_Bow", typeof(HeroWeaponEffect_Ranged), typeof(HeroSounds));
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

            GameObject collision = SceneContent.Prefab(name + "Collision", typeof(PlayerCollision));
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
            config.manifests.list = new Assets.AssetManifest[] { manifest };
        }
    }
}
