using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;
using PrilaRia;
using Server;
using TalGame.Common;
using TalGame.EventManagement;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Skill;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Client.Tests.GameServerTests;

namespace Client.Tests
{
    /// <summary>
    /// In game (JOBS.md J20-J24): the first commit's in-game components, built as the world scene
    /// holds them, joined to the game-server stand-in on a loopback port; keys go through the
    /// stand-in Input. The world holds one more player's body ("Dummy") before Alice joins.
    /// </summary>
    [Collection("engine")]
    public class InGameTests : IDisposable
    {
        private readonly GameServer server;
        private readonly RestServer rest;
        private readonly Game game;
        private readonly Body dummy;
        private readonly GameObject cursor;
        private readonly List<GameEvent> gameEvents = new List<GameEvent>();

        public InGameTests()
        {
            PlayerLoop.Reset();
            Input.ResetAll();
            server = GameServer.Start(0);
            rest = RestServer.Start("http://127.0.0.1:" + FreePort() + "/", "127.0.0.1:" + server.Port);
            var account = Sessions.Open("account-" + Guid.NewGuid().ToString("N"), "alice");
            var character = Sessions.AddCharacter(account.AccountId, "Alice");
            long uniqueId;
            dummy = server.World.SpawnPlayer("Dummy", out uniqueId);

            var root = Bootstrap(rest, out game);
            cursor = BuildWorld();
            UKMessenger.AddListener<GameEvent>("gameevent", root, it => gameEvents.Add(it));
            PlayerLoop.Step(1f / 60f);

            NewSession.Instance.SessionId = account.Id;
            NewSession.Instance.ClusterCharacterId = character.Id;
        }

        public void Dispose()
        {
            game.Disconnect();
            server.Dispose();
            rest.Dispose();
            PlayerLoop.Reset();
            Input.ResetAll();
        }

        /// <summary>
        /// The world and input objects as the scenes hold them; the art is blank placeholders.
        /// Returns the world cursor the input reader aims at.
        /// </summary>
        internal static GameObject BuildWorld()
        {
            var animations = new GameObject("Animations").AddComponent<AssetAnimationInfoDb>();
            animations.SkillAnimationInfos = new[]
            {
                new AssetSkillAnimationInfo { Name = "wave", ClipMiddle = new AnimationClip(), SpeedMiddle = 1f },
                new AssetSkillAnimationInfo { Name = "cast_staff", ClipMiddle = new AnimationClip(), SpeedMiddle = 1f },
            };
            var factory = BuildMeshFactory();
            var body = GameObject.MakePrefab(new GameObject("Body"));
            body.AddComponent<CapsuleCollider>();
            body.AddComponent<NetworkControlled>();
            var toAnimation = body.AddComponent<BodyStateToAnimation>();
            toAnimation.AnimationInfoDb = animations;
            toAnimation.NormalSpeed = World.PlayerMaxSpeed;
            var meshRoot = new GameObject("Root");
            meshRoot.transform.SetParent(body.transform, false);
            meshRoot.AddComponent<BodyStateToScale>();
            var baker = body.AddComponent<SkinnedMeshBaker>();
            baker.Root = meshRoot;
            baker.BodyState = body.GetComponent<BodyState>();
            baker.BodyStateToAnimation = body.GetComponent<BodyStateToAnimation>();
            baker.EquipmentState = body.GetComponent<EquipmentState>();
            var onDemand = body.AddComponent<UpdateCharacterMeshOnDemand>();
            onDemand.ArmorDb = factory.Armors;
            onDemand.WeaponDb = factory.Weapons;
            var state = body.GetComponent<BodyState>();
            state.RotationTransform = new GameObject("Rotation").transform;
            state.RotationTransform.SetParent(body.transform, false);
            state.AimRotationTransform = new GameObject("Aim").transform;
            state.AimRotationTransform.SetParent(state.RotationTransform, false);

            var popup = GameObject.MakePrefab(new GameObject("Popup"));
            new GameObject("TextMesh").AddComponent<TextMesh>().transform.SetParent(popup.transform, false);
            new GameObject("TextShadow").AddComponent<TextMesh>().transform.SetParent(popup.transform, false);
            var numbers = body.AddComponent<PopupNumbersDamage>().GetComponent<PopupNumbers>();
            numbers.PopupPrefab = popup;
            numbers.FadeTime = 0.5f;
            numbers.YDistance = 1f;
            body.AddComponent<ShaderHitEffect>();
            var burning = GameObject.MakePrefab(new GameObject("vfx_status_burning"));
            burning.AddComponent<StatusVfxManager>().m_arEnableOnDestroy = new Behaviour[0];
            var effects = new GameObject("EffectVfxDb").AddComponent<EffectVfxDb>();
            effects.Entries = new[] { new EffectVfxDb.EffectVfxDbEntry { Effect = EffectType.MAG_DOT_ABS, Prefab = burning, DestroyMessage = "DestroyStatusVfx", PlayOutroEffect = false } };
            body.AddComponent<AttachedEffectVfxs>().EffectVfxDb = effects;

            var projectile = GameObject.MakePrefab(new GameObject("projectile_bolt"));
            projectile.AddComponent<NetworkControlledProjectile>();
            var impact = GameObject.MakePrefab(new GameObject("vfx_bolt_impact"));
            impact.AddComponent<DeleteOnTimeout>();

            var world = new GameObject("World");
            world.AddComponent<GameTime>();
            world.AddComponent<BodyManager>().Prefab = body;
            world.AddComponent<GameEventManager>();
            world.AddComponent<StaticManager>();
            world.AddComponent<InGamePrefabDb>().Prefabs = new List<GameObject> { projectile, impact };
            world.AddComponent<ProjectileManager>().FallbackPrefab = "projectile_bolt";
            world.AddComponent<VfxManager>().FallbackEffectPrefab = "vfx_bolt_impact";

            new GameObject("Camera").AddComponent<CamShaker>().ShakeDuration = 0.3f;

            var local = new GameObject("LocalPlayer");
            var controlled = local.AddComponent<LocalControlledManager>().GetComponent<LocalControlled>();
            controlled.ServerPositionMarker = new GameObject("ServerPosition").transform;
            controlled.LocalPositionMarker = new GameObject("LocalPosition").transform;
            var cursor = new GameObject("Cursor");
            local.GetComponent<InputReader>().Cursor = cursor;

            BuildWindows();

            var input = new GameObject("Input");
            input.AddComponent<InputConfigReader>();
            input.AddComponent<InputMode>().GetComponent<SetMouseCursor>().Cursors = new List<SetMouseCursor.CursorInfo>();
            return cursor;
        }

        /// <summary>
        /// The mesh factory with blank placeholder art for the server's armor and weapon: a
        /// one-triangle skinned part on a rig with a weapon slot, and a weapon with its animator.
        /// </summary>
        private static SkinnedMeshFactory BuildMeshFactory()
        {
            var armor = GameObject.MakePrefab(new GameObject("armor_cloth"));
            var animator = armor.AddComponent<Animator>();
            animator.avatar = new Avatar();
            animator.runtimeAnimatorController = new RuntimeAnimatorController();
            foreach (var trigger in new[] { "skillFullBody", "skillHalfBody", "skillExit", "skillCancel" })
            {
                animator.ResetTrigger(trigger);
            }
            armor.AddComponent<BodyStateToLookAtIkCall>();
            armor.AddComponent<CharacterAnimationEvents>();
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

            var weapon = GameObject.MakePrefab(new GameObject("weapon_staff"));
            weapon.AddComponent<CharacterWeapon>();
            new GameObject("Model").AddComponent<Animator>().transform.SetParent(weapon.transform, false);

            var go = new GameObject("SkinnedMeshFactory");
            var factory = go.AddComponent<SkinnedMeshFactory>();
            factory.TextureNames = new[] { "_MainTex" };
            factory.RootBoneName = "Hips";
            factory.TagTextureNameInShader = "_TagTex";
            factory.Armors = go.AddComponent<AssetArmorDb>();
            factory.Armors.Armors = new[] { new AssetArmor { Name = "armor_cloth", Asset = armor, SkinnedMeshRenderers = new[] { part }, Type = ArmorType.cloth } };
            factory.Weapons = go.AddComponent<AssetWeaponDb>();
            factory.Weapons.Weapons = new[] { new AssetWeapon { Name = "weapon_staff", Type = WeaponType.staff, Main = new AssetWeapon.Slot { Asset = weapon } } };
            factory.Others = go.AddComponent<AssetOtherDb>();
            factory.Others.Others = new AssetOther[0];
            return factory;
        }

        /// <summary>
        /// The window manager with its templates: the default window and the skills window, whose
        /// skill details show a skill each.
        /// </summary>
        private static void BuildWindows()
        {
            var window = GameObject.MakePrefab(new GameObject("WindowDefault", typeof(RectTransform)));
            var win = window.AddComponent<UnityUIWindow>();
            win.Properties = window.AddComponent<UnityUIProperties>();
            window.AddComponent<Resizeable>();
            win.Title = window.AddComponent<TMPro.TextMeshProUGUI>();
            win.WindowRect = window.GetComponent<RectTransform>();
            foreach (var part in new[] { "Content", "HelpRect" })
            {
                var rect = new GameObject(part, typeof(RectTransform)).GetComponent<RectTransform>();
                rect.SetParent(window.transform, false);
                typeof(UnityUIWindow).GetField(part).SetValue(win, rect);
            }

            var detail = GameObject.MakePrefab(new GameObject("SkillDetails", typeof(RectTransform)));
            var details = detail.AddComponent<UnityUISkillDetails>();
            details.Icon = detail.AddComponent<Image>();
            details.SkillIcon = detail.AddComponent<UnityUISkillIcon>();
            details.SkillIcon.Sprite = details.Icon;
            foreach (var field in new[] { "Title", "Description", "SkillPoints", "EnergyCost", "CastTime", "Cooldown" })
            {
                var text = new GameObject(field, typeof(RectTransform)).AddComponent<TMPro.TextMeshProUGUI>();
                text.transform.SetParent(detail.transform, false);
                typeof(UnityUISkillDetails).GetField(field).SetValue(details, text);
            }
            var skills = GameObject.MakePrefab(new GameObject("Skills", typeof(RectTransform)));
            skills.AddComponent<UnityUIProperties>();
            var list = skills.AddComponent<UnityUISkills>();
            list.PanelSkillDetails = skills.GetComponent<RectTransform>();
            list.SkillDetailsTemplate = detail;

            var ui = new GameObject("IngameCanvas", typeof(RectTransform));
            ui.AddComponent<UnityUITemplates>().Templates = new List<GameObject> { window, skills };
            ui.AddComponent<UnityUISprites>().Sprites = new List<Sprite>();
            var manager = ui.AddComponent<UnityUIWindowManager>();
            manager.WindowContainer = ui.transform;
            manager.Scaler = ui.AddComponent<CanvasScaler>();
            ui.AddComponent<SkillsWindowManager>();
        }

        /// <summary>
        /// Joins as the character list does and waits until the own body is controlled.
        /// </summary>
        private BodyState Enter()
        {
            NewSession.Instance.NextConnect("127.0.0.1:" + server.Port, "TalGameRpg");
            Assert.True(RunUntil(() => LocalControlled.Instance.GetBodyState() != null && InputMode.Instance.IsInGameMoveEnabled));
            // the bodies spawned with the assignment start and take their places
            RunUntil(() => false, 0.2);
            return LocalControlled.Instance.GetBodyState();
        }

        private Body ServerBody()
        {
            return server.World.Bodies().Single(it => it.Id == LocalControlledManager.Instance.GetMainControlledEntityId());
        }

        [Fact]
        public void J20_RightKeyMovesTheBodyAndTheServerFollows()
        {
            var own = Enter();
            Vec2 start = ServerBody().Position;
            cursor.transform.position = own.transform.position + new Vector3(5f, 0f, 0f);

            Input.SetKey(KeyCode.D, true);
            RunUntil(() => false, 1.0);
            Input.SetKey(KeyCode.D, false);
            RunUntil(() => false, 0.5);

            Vec2 moved = ServerBody().Position - start;
            // about a second at the body's speed, along x only
            Assert.InRange(moved.X, 3f, 7.5f);
            Assert.Equal(0f, moved.Y, 2);
            Assert.InRange(InGameUnits.UnityToInGame(own.transform.position).X, ServerBody().Position.X - 0.1f, ServerBody().Position.X + 0.1f);
            Assert.True(LocalControlled.Instance.Error.Count > 0);
        }

        [Fact]
        public void AcksPullThePredictionBackWhereTheServerHoldsTheBody()
        {
            var own = Enter();
            Input.SetKey(KeyCode.D, true);
            RunUntil(() => false, 0.3);
            // the server roots the body: it keeps acking the position it holds
            ServerBody().IsUnableToMove = true;
            Vec2 held = ServerBody().Position;
            RunUntil(() => false, 0.7);
            Input.SetKey(KeyCode.D, false);
            RunUntil(() => false, 0.3);

            Assert.Equal(held.X, ServerBody().Position.X, 3);
            Assert.InRange(InGameUnits.UnityToInGame(own.transform.position).X, held.X - 0.1f, held.X + 0.1f);
            Assert.True(LocalControlled.Instance.Error.Max > 0.01f);
        }

        [Fact]
        public void DespawnEventsRemoveTheBodyAndEndControlOfTheOwnOne()
        {
            var own = Enter();
            int ownId = LocalControlledManager.Instance.GetMainControlledEntityId();
            var other = BodyManager.Instance.FindByEntityId(dummy.Id).GameObject;

            Despawn(dummy.Id);
            Despawn(ownId);
            PlayerLoop.Step(0.02f);

            Assert.True(other == null);
            Assert.Null(BodyManager.Instance.FindByEntityId(dummy.Id));
            Assert.False(LocalControlledManager.Instance.IsAssigned);
            Assert.Null(LocalControlled.Instance.GetBodyState());
            Assert.True(own == null);
        }

        /// <summary>
        /// Hands the client a DespawnEntity event as the Photon peer does.
        /// </summary>
        private void Despawn(int entityId)
        {
            InGameState.Instance.OnEventReceive(game, new EventData { Code = (byte)EventCode.DespawnEntity, Parameters = { { (byte)ParameterKey.TargetId, entityId } } });
        }

        [Fact]
        public void J21_SkillKeysCastBoltAndToggleMend()
        {
            var own = Enter();
            var casting = own.GetComponent<BodyCasting>();
            cursor.transform.position = own.transform.position + new Vector3(4f, 0f, 0f);

            // slot 0 (Bolt) casts at once on the key: the server starts the cast, then finishes it
            Input.SetKey(KeyCode.Mouse0, true);
            Assert.True(RunUntil(() => gameEvents.Any(it => it.Type == GameEvent.GameEventType.StartCasting)));
            Input.SetKey(KeyCode.Mouse0, false);
            Assert.True(casting.IsCastAnimationRunning);
            Assert.True(LocalControlled.Instance.GetComponent<InputReader>().IsCastingAMovementBlockingSkill);
            Assert.True(RunUntil(() => gameEvents.Any(it => it.Type == GameEvent.GameEventType.CastingFinished)));
            Assert.False(LocalControlled.Instance.GetComponent<InputReader>().IsCastingAMovementBlockingSkill);
            Assert.True(own.IsSkillNrOnCooldown(0, (float)game.GameTimeLocalExtrapolated));
            Assert.Equal(90f, ServerBody().Energy.ValueAbsolute);

            // slot 1 (Mend) is a channel: Q switches it on (it heals), Q again switches it off
            Input.SetKey(KeyCode.Q, true);
            Assert.True(RunUntil(() => LocalControlled.Instance.isToggled[1]));
            Input.SetKey(KeyCode.Q, false);
            Assert.True(RunUntil(() => gameEvents.Any(it => it.Type == GameEvent.GameEventType.Heal && it.EntityId == own.GetComponent<EntityInfo>().EntityId)));
            Input.SetKey(KeyCode.Q, true);
            Assert.True(RunUntil(() => !LocalControlled.Instance.isToggled[1]));
            Assert.False(ServerBody().SkillBelt.Skills[1].IsToggled);
        }

        [Fact]
        public void ASecondSkillIsRefusedWhileACastRunsAndCancelStopsTheCast()
        {
            Enter();
            Input.SetKey(KeyCode.Mouse0, true);
            Assert.True(RunUntil(() => gameEvents.Any(it => it.Type == GameEvent.GameEventType.StartCasting)));
            Input.SetKey(KeyCode.Mouse0, false);
            // Mend does not cancel casts: its key is ignored while Bolt is cast
            Input.SetKey(KeyCode.Q, true);
            RunUntil(() => false, 0.1);
            Input.SetKey(KeyCode.Q, false);
            Input.SetKey(KeyCode.Mouse1, true);
            Assert.True(RunUntil(() => gameEvents.Any(it => it.Type == GameEvent.GameEventType.CastCancel)));
            RunUntil(() => false, 0.8);

            Assert.DoesNotContain(gameEvents, it => it.Type == GameEvent.GameEventType.CastingFinished);
            Assert.False(ServerBody().SkillBelt.Skills[1].IsToggled);
            Assert.False(LocalControlled.Instance.GetBodyState().GetComponent<BodyCasting>().IsCastAnimationRunning);
            Assert.Null(ProjectileManager.Instance.GetComponentInChildren<ProjectileState>());
        }
    
        [Fact]
        public void J22_SkillsKeyShowsTheSkillsAndANewBarSetupIsApplied()
        {
            Enter();
            Input.SetKey(KeyCode.K, true);
            Assert.True(RunUntil(() => SkillsWindowManager.Instance.IsSkillsOpen));
            Input.SetKey(KeyCode.K, false);
            var shown = UnityUIWindowManager.Instance.GetComponentsInChildren<UnityUISkillDetails>();
            Assert.Equal(new[] { "Bolt", "Mend" }, shown.Select(it => it.Title.text));
            Assert.Equal("0.5s", shown[0].CastTime.text);

            // the loadout's Apply: Mend first, then Bolt
            var setup = new SkillBarSetup { Weapon = WeaponType.staff, Armor = ArmorType.cloth, SkillDefinitionIdSlots = { SkillCasts.MendId, SkillCasts.BoltId }, SkillPointsSlots = { 0, 0 } };
            bool applied = false;
            InGameState.Instance.DeferredSendSetSkillBarSetup(game, setup, 0).Done(it => applied = true);
            Assert.True(RunUntil(() => applied && LocalControlled.Instance.GetBodyState().SkillsStatus[0].Id == SkillCasts.MendId));
            Assert.Equal(SkillCasts.BoltId, ServerBody().SkillBelt.Skills[1].Id);
        }

        [Fact]
        public void J23_BodiesAreBakedAndAnimatedFromTheServersUpdates()
        {
            Enter();
            var target = BodyManager.Instance.FindByEntityId(dummy.Id);
            var animator = target.GameObject.GetComponentInChildren<Animator>();
            var setup = target.GameObject.GetComponentInChildren<CharacterMeshObjectSetup>();

            // the dummy wears its armor (the baked one-triangle mesh) with the staff in its hand
            Assert.Equal(3, target.GameObject.transform.Find("Root").GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.vertexCount);
            Assert.Equal("weapon_staff", target.GameObject.GetComponent<EquipmentState>().Weapon);
            Assert.Equal("WeaponSlot", setup.WeaponMain.transform.parent.name);
            Assert.True(animator.GetBool("isIdle"));

            // the server moves it to the right, bigger, then it dies
            var moved = CoreUpdate.Decode(server.World.CoreOf(dummy, Vec2.Zero).Encode());
            moved.Position = dummy.Position + new Vec2(1f, 0f);
            moved.LastMovementDirection = new Vec2(1f, 0f);
            moved.PositionChangeCounter = 1;
            Receive(EventCode.UpdateCore, moved.Encode());
            RunUntil(() => false, 0.3);
            Assert.False(animator.GetBool("isIdle"));
            Assert.NotEqual(0f, animator.GetFloat("forward") + animator.GetFloat("right"));

            dummy.MeshScale = 2f;
            Receive(EventCode.UpdateBody, Data.Serialize(dummy));
            Receive(EventCode.GameEvent, Data.Serialize(new GameEvent { Type = GameEvent.GameEventType.OneShotAnimation, EntityId = dummy.Id, Name = "wave" }));
            RunUntil(() => false, 0.3);
            Assert.True(target.GameObject.GetComponent<AnimationOverrideController>().IsSkillAnimatinRunning);
            Assert.InRange(target.GameObject.transform.Find("Root").localScale.x, 1.9f, 2f);

            moved.IsDead = true;
            moved.PositionChangeCounter = 2;
            Receive(EventCode.UpdateCore, moved.Encode());
            PlayerLoop.Step(0.02f);
            Assert.True(animator.GetBool("dead"));
        }

        /// <summary>
        /// Hands the client a server event as the Photon peer does.
        /// </summary>
        private void Receive(EventCode code, byte[] buffer)
        {
            InGameState.Instance.OnEventReceive(game, new EventData { Code = (byte)code, Parameters = { { (byte)ParameterKey.Buffer, buffer } } });
        }

        [Fact]
        public void J24_TheBoltFliesHitsTheDummyAndShowsImpactDamageNumberAndShake()
        {
            var own = Enter();
            var target = BodyManager.Instance.FindByEntityId(dummy.Id);
            cursor.transform.position = target.GameObject.transform.position;

            Input.SetKey(KeyCode.Mouse0, true);
            Assert.True(RunUntil(() => ProjectileManager.Instance.GetComponentInChildren<ProjectileState>() != null));
            Input.SetKey(KeyCode.Mouse0, false);
            var bolt = ProjectileManager.Instance.GetComponentInChildren<ProjectileState>();
            Assert.Equal(own.GetComponent<EntityInfo>().EntityId, bolt.SourceEntityId);
            Assert.True(RunUntil(() => gameEvents.Any(it => it.Type == GameEvent.GameEventType.Damage)));

            // the bolt reached its end, the impact shows there, the dummy lost 12 and shows "12"
            Assert.True(RunUntil(() => bolt.transform.position == bolt.EndPosition, 1));
            Assert.Null(ProjectileManager.Instance.FindByEntityId(bolt.GetComponent<EntityInfo>().EntityId));
            var impact = VfxManager.Instance.transform.Cast<Transform>().Single(it => it.name.StartsWith("vfx_bolt_impact"));
            Assert.True(Vector3.Distance(bolt.EndPosition, impact.position) < 0.01f);
            Assert.Equal(88f, target.BodyState.Health.Value);
            var number = target.GameObject.GetComponentsInChildren<TextMesh>().Single(it => it.name == "TextMesh");
            Assert.Equal("12", number.text);
            Assert.Equal(Color.red.r, number.color.r);

            var camera = CamShaker.FindObjectOfType<CamShaker>().transform;
            UKMessenger.Broadcast("shake_cam");
            RunUntil(() => false, 0.1);
            Assert.NotEqual(Vector3.zero, camera.localPosition);
            RunUntil(() => false, 0.4);
            Assert.Equal(Vector3.zero, camera.localPosition);
        }

        [Fact]
        public void AnEffectAddedTwiceShowsOnceUntilRemovedTwice()
        {
            Enter();
            var target = BodyManager.Instance.FindByEntityId(dummy.Id).GameObject;
            Func<int> shown = () => target.GetComponentsInChildren<StatusVfxManager>().Length;
            var burn = new GameEvent { Type = GameEvent.GameEventType.AddEffect, EntityId = dummy.Id, Effect = EffectType.MAG_DOT_ABS, Count = 2 };

            GameEventManager.Instance.NotifyEvent(burn);
            PlayerLoop.Step(0.02f);
            Assert.Equal(1, shown());
            burn.Type = GameEvent.GameEventType.RemoveEffect;
            burn.Count = 1;
            GameEventManager.Instance.NotifyEvent(burn);
            PlayerLoop.Step(0.02f);
            Assert.Equal(1, shown());
            GameEventManager.Instance.NotifyEvent(burn);
            PlayerLoop.Step(0.02f);
            Assert.Equal(0, shown());
            Assert.Empty(target.GetComponent<BodyState>().ActiveEffects);
        }

        [Fact]
        public void DamageNumbersComeFromThePoolAndGoBackWhenFaded()
        {
            Enter();
            var target = BodyManager.Instance.FindByEntityId(dummy.Id).GameObject;
            GameEventManager.Instance.NotifyEvent(new GameEvent { Type = GameEvent.GameEventType.Damage, EntityId = dummy.Id, Damage = 3f });
            GameEventManager.Instance.NotifyEvent(new GameEvent { Type = GameEvent.GameEventType.Damage, EntityId = dummy.Id, Damage = 4f });
            var shown = target.GetComponentsInChildren<UKObjectRecyclerDepositMe>().Select(it => it.gameObject).ToList();
            Assert.Equal(2, shown.Count);

            RunUntil(() => false, 0.7);
            Assert.Empty(target.GetComponentsInChildren<UKObjectRecyclerDepositMe>());
            Assert.Equal(0f, shown[0].transform.Find("TextMesh").GetComponent<TextMesh>().color.a);
            GameEventManager.Instance.NotifyEvent(new GameEvent { Type = GameEvent.GameEventType.Damage, EntityId = dummy.Id, Damage = 5f });
            var again = target.GetComponentInChildren<UKObjectRecyclerDepositMe>().gameObject;
            Assert.Contains(again, shown);
            Assert.Equal("5", again.transform.Find("TextMesh").GetComponent<TextMesh>().text);
        }
    }
}
