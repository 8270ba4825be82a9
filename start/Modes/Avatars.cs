using TalviNix.Assets;
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix.Start
{
    /// <summary>
    /// The characters the modes' players play (data/avatars.json: their parameters, the playable characters and their
    /// rage gadgets, one avatar configuration each): for each faction the entity and the controllers the character
    /// manager spawns (the controller configuration bundle), and for each avatar its configuration's prefabs (avatar,
    /// geometry with its animator, collision with a damage receiver, sounds), served in the bundle the character
    /// manager's packed assets name. Art is blank: a geometry is an empty object with an animator.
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
            Bundles.Add("avatars/controllers", controllers);

            var boss = GameData.Asset<BossAvatarConfiguration>("AvatarConfig_Troll");
            _Configure(boss, typeof(BossAvatar), typeof(BossGeometry));
            boss.upgradedGeometry = boss.geometryPrefab;
            Bundles.Add("avatars/troll", boss);

            foreach (string hero in new[] { "Warrior", "Archer" })
            {
                var config = GameData.Asset<HeroAvatarConfiguration>("AvatarConfig_" + hero);
                _Configure(config, typeof(HeroAvatar), typeof(HeroGeometry));
                Bundles.Add("avatars/" + hero.ToLowerInvariant(), config);
            }
        }

        private static void _Configure(AvatarConfiguration config, System.Type avatar, System.Type geometry)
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
            if (geo.GetComponent<HeroGeometry>() is HeroGeometry heroGeometry) heroGeometry.customizationHelper = customization;
            config.geometryPrefab = geo;

            GameObject collision = SceneContent.Prefab(name + "Collision", typeof(PlayerCollision));
            SceneContent.Child(collision, "Body", typeof(CapsuleCollider), typeof(DamageReceiver));
            config.playerCollision = collision;

        }
    }
}
