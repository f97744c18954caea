// Part of the start (stubs/Player): the world scene's configuration and art, which the scenes are
// not written to hold, with blank placeholder art: the map spawner's zone configuration and its
// view focus, the prefabs the world spawns by name (the fallback cube, the bolt, its cast and its
// impact, the link between bodies, pond water), the body's mesh, animation, damage numbers and
// effect vfx, and the mesh factory's armor and weapon.
using System.Collections.Generic;
using TalGameCommon.Data;
using UnityEngine;
using static Player.SceneObjects;

namespace Player
{
    public static class WorldScenes
    {
        /// <summary>
        /// The zones' ground, roads and colliders as the map spawner builds them (a splat material
        /// over 4 x 4 segments with the grass and sand textures a generated map's zones name, a
        /// blank road material, colliders 1 and 4 high), and the zone culling's view focus, the
        /// focus of the player's camera.
        /// </summary>
        public static void Zones(Component spawner, GameObject viewFocus)
        {
            Set(spawner, "ZoneSpawnerConfig", new ZoneSpawner.Config
            {
                ZoneGroundSegments = 4,
                ZoneSplatMaterial = new Material(Shader.Find("Zone/Splat")),
                SplattedTextures = new List<Texture2D> { new Texture2D(4, 4) { name = "grass" }, new Texture2D(4, 4) { name = "sand" } },
                ZonePathMaterial = new Material(Shader.Find("Standard")),
                CollisionLowHeight = 1,
                CollisionHighHeight = 4,
                LayerGround = new SingleUnityLayer(),
                LayerColliders = new SingleUnityLayer(),
            });
            if (spawner != null)
            {
                // zones show within a zone's width of the focus, so the one it stands in always does
                Set(Set(spawner.GetComponent("ZoneCulling"), "ViewFocus", viewFocus), "CullingDistance", 32f);
            }
        }

        /// <summary>
        /// The prefabs of InGamePrefabDb the world spawns by name: the cube an unknown static or
        /// zone asset falls back to, the bolt (the projectiles' fallback), its cast effect, its
        /// impact (the effects' fallback; it shakes the camera), the link between two bodies and a
        /// generated map's pond water.
        /// </summary>
        public static void Prefabs(Component prefabDb, Component projectiles, Component vfx)
        {
            var cube = Obj("Cube");
            cube.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            cube.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            var bolt = Obj("projectile_bolt");
            Script(bolt, "NetworkControlledProjectile");
            Script(bolt, "DeleteOnImpact");
            // the impact shakes the camera
            var impact = Obj("vfx_bolt_impact");
            Script(impact, "DeleteOnTimeout");
            Script(impact, "CallCamShake");
            var link = Obj("FallbackLink");
            Script(link, "EffectLink");
            // the bolt's cast effect lasts as long as its cast (0.5 s)
            var cast = Obj("vfx_cast_bolt");
            Set(Script(cast, "SendStopEffectAfterDuration"), "Timeout", 0.5f);
            Script(cast, "DeleteOnStopEffect");
            // the water of a generated map's ponds, on the outline the map gives it
            var water = Obj("PondWater");
            Script(water, "Polygon2DCollider");
            var prefabs = new List<GameObject> { GameObject.MakePrefab(cube), GameObject.MakePrefab(bolt), GameObject.MakePrefab(impact), GameObject.MakePrefab(link), GameObject.MakePrefab(cast), GameObject.MakePrefab(water) };
            Set(prefabDb, "Prefabs", prefabs);
            Set(projectiles, "FallbackPrefab", "projectile_bolt");
            Set(vfx, "FallbackEffectPrefab", "vfx_bolt_impact");
        }

        /// <summary>
        /// The body's parts beside its state and network control: the mesh baked from its armor and
        /// weapon (under "Root", scaled with the body), the damage numbers over it, the flash of a
        /// hit and the vfx of its status effects (burning).
        /// </summary>
        public static void Body(GameObject body, SkinnedMeshFactory factory)
        {
            var root = new GameObject("Root");
            root.transform.SetParent(body.transform, false);
            Script(root, "BodyStateToScale");
            var baker = Script(body, "SkinnedMeshBaker");
            Set(baker, "Root", root);
            Set(baker, "BodyState", body.GetComponent("BodyState"));
            Set(baker, "BodyStateToAnimation", body.GetComponent("BodyStateToAnimation"));
            Set(baker, "EquipmentState", body.GetComponent("EquipmentState"));
            var onDemand = Script(body, "UpdateCharacterMeshOnDemand");
            if (factory != null)
            {
                Set(onDemand, "ArmorDb", factory.Armors);
                Set(onDemand, "WeaponDb", factory.Weapons);
            }

            var popup = Obj("Popup");
            new GameObject("TextMesh").AddComponent<TextMesh>().transform.SetParent(popup.transform, false);
            new GameObject("TextShadow").AddComponent<TextMesh>().transform.SetParent(popup.transform, false);
            Script(body, "PopupNumbersDamage");
            var numbers = body.GetComponent("PopupNumbers");
            Set(numbers, "PopupPrefab", GameObject.MakePrefab(popup));
            Set(numbers, "FadeTime", 0.5f);
            Set(numbers, "YDistance", 1f);
            Script(body, "ShaderHitEffect");

            var burning = Obj("vfx_status_burning");
            Script(burning, "StatusVfxManager");
            var effects = Script(Obj("EffectVfxDb"), "EffectVfxDb");
            Set(effects, "Entries", new[] { new EffectVfxDb.EffectVfxDbEntry { Effect = EffectType.MAG_DOT_ABS, Prefab = GameObject.MakePrefab(burning), DestroyMessage = "DestroyStatusVfx" } });
            Set(Script(body, "AttachedEffectVfxs"), "EffectVfxDb", effects);
        }

        /// <summary>
        /// The body's animations: the cast of a staff skill (the server's Bolt).
        /// </summary>
        public static AssetSkillAnimationInfo[] SkillAnimations()
        {
            return new[] { new AssetSkillAnimationInfo { Name = "cast_staff", ClipMiddle = new AnimationClip(), SpeedMiddle = 1f } };
        }

        /// <summary>
        /// The mesh factory with the server's armor and weapon: the cloth armor is a one-triangle
        /// skinned part on a rig with a weapon slot and the animator the body's animation drives,
        /// the staff a model with its animator.
        /// </summary>
        public static void MeshFactory(Component component)
        {
            var factory = component as SkinnedMeshFactory;
            if (factory == null)
            {
                return;
            }
            var armor = Obj("armor_cloth");
            var animator = armor.AddComponent<Animator>();
            animator.avatar = new Avatar();
            animator.runtimeAnimatorController = new RuntimeAnimatorController();
            // the triggers of the controller's skill states
            foreach (var trigger in new[] { "skillFullBody", "skillHalfBody", "skillExit", "skillCancel" })
            {
                animator.ResetTrigger(trigger);
            }
            Script(armor, "BodyStateToLookAtIkCall");
            Script(armor, "CharacterAnimationEvents");
            var hips = new GameObject("Hips").transform;
            hips.SetParent(armor.transform, false);
            new GameObject("WeaponSlot").transform.SetParent(hips, false);
            var part = new GameObject("Torso").AddComponent<SkinnedMeshRenderer>();
            part.transform.SetParent(armor.transform, false);
            part.sharedMesh = new Mesh
            {
                vertices = new[] { Vector3.zero, Vector3.up, Vector3.right },
                uv = new[] { Vector2.zero, new Vector2(0f, 1f), new Vector2(1f, 0f) },
                triangles = new[] { 0, 1, 2 },
                boneWeights = new[] { new BoneWeight { weight0 = 1f }, new BoneWeight { weight0 = 1f }, new BoneWeight { weight0 = 1f } },
            };
            part.bones = new[] { hips };
            part.sharedMaterial = new Material(Shader.Find("Standard")) { mainTexture = new Texture2D(4, 4) };

            var weapon = Obj("weapon_staff");
            Script(weapon, "CharacterWeapon");
            new GameObject("Model").AddComponent<Animator>().transform.SetParent(weapon.transform, false);

            factory.TextureNames = new[] { "_MainTex" };
            factory.RootBoneName = "Hips";
            factory.TagTextureNameInShader = "_TagTex";
            factory.Armors = factory.gameObject.AddComponent<AssetArmorDb>();
            factory.Armors.Armors = new[] { new AssetArmor { Name = "armor_cloth", Asset = GameObject.MakePrefab(armor), SkinnedMeshRenderers = new[] { part }, Type = ArmorType.cloth } };
            factory.Weapons = factory.gameObject.AddComponent<AssetWeaponDb>();
            factory.Weapons.Weapons = new[] { new AssetWeapon { Name = "weapon_staff", Type = WeaponType.staff, Main = new AssetWeapon.Slot { Asset = GameObject.MakePrefab(weapon) } } };
            factory.Others = factory.gameObject.AddComponent<AssetOtherDb>();
            factory.Others.Others = new AssetOther[0];
        }
    }
}
