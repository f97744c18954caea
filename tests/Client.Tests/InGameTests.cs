using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using PrilaRia;
using Server;
using TalGame.Common;
using TalGame.EventManagement;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using UnityEngine;
using Xunit;
using static Client.Tests.GameServerTests;

namespace Client.Tests
{
    /// <summary>
    /// In game: stubs/Player's scenes started as a user does (login, Play, Join)
    /// against the game-server stand-in, driven through the player's console lines and keys; the
    /// mouse is kept on what the player aims at. The world holds two more players' bodies ("Dummy"
    /// and "Other") before Alice joins; the tests act for them through the server's methods.
    /// </summary>
    [Collection("engine")]
    public class InGameTests : StartFixture
    {
        private readonly Body dummy;
        private readonly Body other;
        private readonly List<GameEvent> gameEvents = new List<GameEvent>();

        public InGameTests()
        {
            long uniqueId;
            dummy = server.World.SpawnPlayer("Dummy", out uniqueId);
            other = server.World.SpawnPlayer("Other", out uniqueId);
            StartTests.BootAndJoin(rest, "alice", "Alice");
            UKMessenger.AddListener<GameEvent>("gameevent", new GameObject("Listener"), it => gameEvents.Add(it));
            // the bodies spawned with the assignment start and take their places
            RunUntil(() => false, 0.2);
        }

        private static Game game
        {
            get { return Game.Instance; }
        }

        private BodyState Own()
        {
            return LocalControlled.Instance.GetBodyState();
        }

        private Body ServerBody()
        {
            return server.World.Bodies().Single(it => it.Id == LocalControlledManager.Instance.GetMainControlledEntityId());
        }

        private static void Say(params string[] said)
        {
            foreach (var line in said)
            {
                Player.Terminal.Lines.Enqueue(line);
            }
        }

        /// <summary>
        /// Keeps the mouse on the point of the world while the view settles (the cursor follows it).
        /// </summary>
        private static void Aim(Vector3 at)
        {
            RunUntil(() =>
            {
                Input.SetMousePosition(Camera.main.WorldToScreenPoint(at));
                return false;
            }, 0.5);
        }

        [Fact]
        public void TheZoneAroundTheBodyShowsAndLoadsItsTerrain()
        {
            var zone = UnityEngine.Object.FindObjectsOfType<MapZone>().Single();
            Assert.True(RunUntil(() => zone.IsVisible && zone.TerrainLoader.State == TerrainLoader.StateType.LOADED));
            Assert.Equal(1, zone.TerrainLoader.transform.childCount);
        }

        [Fact]
        public void RightKeyMovesTheBodyAndTheServerFollows()
        {
            var own = Own();
            Vec2 start = ServerBody().Position;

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
            var own = Own();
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
            var own = Own();
            int ownId = LocalControlledManager.Instance.GetMainControlledEntityId();
            var shown = BodyManager.Instance.FindByEntityId(dummy.Id).GameObject;

            Despawn(dummy.Id);
            Despawn(ownId);
            PlayerLoop.Step(0.02f);

            Assert.True(shown == null);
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
        public void SkillKeysCastBoltAndToggleMendAndTheCastModeButtonSwitchesBoltsMode()
        {
            var own = Own();
            var casting = own.GetComponent<BodyCasting>();
            Aim(own.transform.position + new Vector3(4f, 0f, 0f));
            // no energy comes back until the cast's cost is counted
            float energyReg = ServerBody().EnergyReg;
            ServerBody().EnergyReg = 0f;

            // slot 0 (Bolt) casts at once on the key: the server starts the cast, then finishes it
            Input.SetKey(KeyCode.Mouse0, true);
            Assert.True(RunUntil(() => gameEvents.Any(it => it.Type == GameEvent.GameEventType.StartCasting)));
            Input.SetKey(KeyCode.Mouse0, false);
            Assert.True(casting.IsCastAnimationRunning);
            Assert.True(LocalControlled.Instance.GetComponent<InputReader>().IsCastingAMovementBlockingSkill);
            // the cast effect shows for the length of the cast
            Func<Transform> castEffect = () => VfxManager.Instance.transform.Find("vfx_cast_bolt(Clone)");
            Assert.NotNull(castEffect());
            Assert.True(RunUntil(() => gameEvents.Any(it => it.Type == GameEvent.GameEventType.CastingFinished)));
            Assert.True(RunUntil(() => castEffect() == null, 0.2));
            Assert.False(LocalControlled.Instance.GetComponent<InputReader>().IsCastingAMovementBlockingSkill);
            Assert.True(own.IsSkillNrOnCooldown(0, (float)game.GameTimeLocalExtrapolated));
            Assert.Equal(90f, ServerBody().Energy.ValueAbsolute);
            // the body's regeneration brings it back, and the client is told
            ServerBody().EnergyReg = energyReg;
            Assert.True(RunUntil(() => LocalControlled.Instance.GetBodyState().Energy.Value == 100f, 5));

            // slot 1 (Mend) is a channel: Q switches it on (it heals), Q again switches it off
            Input.SetKey(KeyCode.Q, true);
            Assert.True(RunUntil(() => LocalControlled.Instance.isToggled[1]));
            Input.SetKey(KeyCode.Q, false);
            Assert.True(RunUntil(() => gameEvents.Any(it => it.Type == GameEvent.GameEventType.Heal && it.EntityId == own.GetComponent<EntityInfo>().EntityId)));
            Input.SetKey(KeyCode.Q, true);
            Assert.True(RunUntil(() => !LocalControlled.Instance.isToggled[1]));
            Assert.False(ServerBody().SkillBelt.Skills[1].IsToggled);

            // the skills window's cast mode button of Bolt: press, then release
            Say("key K", "click CastMode#1", "click CastMode#1");
            Assert.True(RunUntil(() => DataCastMode.Instance.GetSkill(SkillCasts.BoltId) == SkillDefinition.InputModeDefaultType.KeyRelease));
            Assert.True(Storage.Instance.Exists("castmode.config"));
        }

        [Fact]
        public void ASecondSkillIsRefusedWhileACastRunsAndCancelStopsTheCast()
        {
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
            Assert.False(Own().GetComponent<BodyCasting>().IsCastAnimationRunning);
            Assert.Null(ProjectileManager.Instance.GetComponentInChildren<ProjectileState>());
        }

        private static T Window<T>() where T : Component
        {
            return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(it => it.GetComponentInParent<UnityUIWindow>() != null);
        }

        /// <summary>
        /// Walks the body (holding the keys of the directions) until it stands a unit west of the
        /// static placed for it with that asset, and returns the static's container.
        /// </summary>
        private ItemContainers.Container WalkTo(string asset)
        {
            var usable = EntityInfo.Instances.Select(it => server.World.Items.FindUsable(it.EntityId)).First(it => it != null && it.Static.Asset == asset);
            // along x, then along y, to a unit west of it (away from the other bodies)
            Vec2 to = usable.Static.Position - new Vec2(1f, 0f);
            foreach (var x in new[] { true, false })
            {
                Func<float> way = () => x ? to.X - ServerBody().Position.X : to.Y - ServerBody().Position.Y;
                var key = x ? (way() > 0 ? KeyCode.D : KeyCode.A) : (way() > 0 ? KeyCode.W : KeyCode.S);
                Input.SetKey(key, true);
                Assert.True(RunUntil(() => Math.Abs(way()) < 0.3f));
                Input.SetKey(key, false);
                RunUntil(() => false, 0.3);
            }
            return usable.Container;
        }

        /// <summary>
        /// Whether the own body knows Mend, as the client was last told.
        /// </summary>
        private static bool KnowsMend()
        {
            return LocalControlled.Instance.GetBody().SkillBelt.KnownSkillDefIdLevelMap.ContainsKey(SkillCasts.MendId);
        }

        [Fact]
        public void SkillsKeyShowsTheBarAndTheLoadoutForgetsLearnsAndAppliesASkill()
        {
            Say("key K");
            Assert.True(RunUntil(() => SkillsWindowManager.Instance.IsSkillsOpen));
            var shown = UnityEngine.Object.FindObjectsOfType<UnityUISkillDetails>();
            Assert.Equal(new[] { "Bolt", "Mend" }, shown.Select(it => it.Title.text));
            Assert.Equal("0.5s", shown[0].CastTime.text);
            Say("key K");
            Assert.True(RunUntil(() => !SkillsWindowManager.Instance.IsSkillsOpen && InputMode.Instance.IsInGameMoveEnabled));

            // the ability trainer's loadout: Mend forgotten, learned again from the pattern there
            // (used up), put on the bar's second slot and applied
            var trainer = WalkTo("ability_trainer");
            Say("key Space");
            Assert.True(RunUntil(() => Window<UnityUISkillLoadout>() != null));
            Say("click ForgetButton#2", "click Yes");
            Assert.True(RunUntil(() => !KnowsMend()));
            Assert.Equal(0, ServerBody().SkillBelt.Skills[1].Id);
            Say("click LearnButton");
            Assert.True(RunUntil(KnowsMend));
            Assert.DoesNotContain(trainer.List, it => it.DefinitionId == ItemContainers.MendPatternId);
            Say("drag Icon#2 SkillInBelt#2", "click ButtonApply");
            Assert.True(RunUntil(() => Own().SkillsStatus[1].Id == SkillCasts.MendId));
            Assert.Equal(1, ServerBody().SkillBelt.Skills[1].SkillPointsSpent);
        }

        [Fact]
        public void TheLoadoutShowsWhyTheServerRefusesTheBar()
        {
            // Mend switched on: no bar is set while a skill is in use
            Input.SetKey(KeyCode.Q, true);
            Assert.True(RunUntil(() => LocalControlled.Instance.isToggled[1]));
            Input.SetKey(KeyCode.Q, false);
            WalkTo("ability_trainer");
            Say("key Space", "click ButtonApply");
            Assert.True(RunUntil(() => UnityEngine.Object.FindObjectsOfType<UnityUIPopup>().Any(it => it.Textbox.text.Contains("a skill is in use"))));
        }

        [Fact]
        public void TheLibraryTeachesFromItsPatternAndTheTrainerSpendsTheSkillPoints()
        {
            var library = WalkTo("skill_library");
            Say("key Space");
            Assert.True(RunUntil(() => Window<UnityUISkillLibrary>() != null));
            Say("click ForgetButton#2", "click Yes");
            Assert.True(RunUntil(() => !KnowsMend()));
            Say("click Learn");
            Assert.True(RunUntil(KnowsMend));
            Assert.Empty(library.List);

            // two points on Bolt at the trainer (level 3)
            WalkTo("skill_trainer");
            Say("key Space");
            // the trainer's skills show once the server's answer is in
            Assert.True(RunUntil(() => Window<UnityUISkillTrainer>() != null && Window<UnityUISkillTrainer>().GetComponentsInChildren<UnityUISkillTrainerDetails>().Length == 2));
            RunUntil(() => false, 0.3);
            Say("click ButtonAdd#1", "click ButtonAdd#1", "click ButtonSave");
            Assert.True(RunUntil(() => Own().SkillsStatus[0].SkillPointsSpent == 2));
            Assert.Equal(2, ServerBody().SkillBelt.KnownSkillDefIdLevelMap[SkillCasts.BoltId]);
        }

        [Fact]
        public void BodiesAreBakedAndMoveAndAnimateAsTheServerActsForThem()
        {
            var target = BodyManager.Instance.FindByEntityId(dummy.Id);
            var animator = target.GameObject.GetComponentInChildren<Animator>();
            var setup = target.GameObject.GetComponentInChildren<CharacterMeshObjectSetup>();
            var otherShown = BodyManager.Instance.FindByEntityId(other.Id).GameObject.transform;
            Func<Body, Transform, bool> showsWhereItIs = (body, shown) => Vector2.Distance(InGameUnits.UnityToInGame(shown.position).ToVector2(), body.Position.ToVector2()) < 0.05f;

            // the dummy wears its armor (the baked one-triangle mesh) with the staff in its hand
            Assert.Equal(3, target.GameObject.transform.Find("Root").GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.vertexCount);
            Assert.Equal("weapon_staff", target.GameObject.GetComponent<EquipmentState>().Weapon);
            Assert.Equal("WeaponSlot", setup.WeaponMain.transform.parent.name);
            Assert.True(animator.GetBool("isIdle"));

            // the server walks it half a second to the right: it runs there, the other stands
            var step = new BodyMovement { PositionChange = new Vec2(0.3f, 0f), DeltaTime = 0.05f, LookAt = dummy.Position + new Vec2(5f, 0f), LastMovementDirection = new Vec2(1f, 0f) };
            RunUntil(() =>
            {
                server.Move(dummy.Id, step);
                return false;
            }, 0.5);
            Assert.False(animator.GetBool("isIdle"));
            Assert.NotEqual(0f, animator.GetFloat("forward") + animator.GetFloat("right"));
            server.Move(dummy.Id, new BodyMovement { DeltaTime = 0.05f, LookAt = dummy.Position + new Vec2(5f, 0f) });
            Assert.True(RunUntil(() => showsWhereItIs(dummy, target.GameObject.transform)));
            Assert.True(dummy.Position.X > 132f);
            Assert.True(showsWhereItIs(other, otherShown));

            // it casts Bolt (its skill animation runs) and grows, then it dies
            SkillCasts.OnCastStart(server, dummy, new Dictionary<byte, object> { { (byte)ParameterKey.SkillDefinitionId, SkillCasts.BoltId } });
            dummy.MeshScale = 2f;
            Receive(EventCode.UpdateBody, Data.Serialize(dummy));
            Assert.True(RunUntil(() => target.GameObject.GetComponent<AnimationOverrideController>().IsSkillAnimatinRunning));
            RunUntil(() => false, 0.3);
            Assert.InRange(target.GameObject.transform.Find("Root").localScale.x, 1.9f, 2f);
            dummy.IsDead = true;
            server.SendCore(server.World.CoreOf(dummy, Vec2.Zero));
            Assert.True(RunUntil(() => animator.GetBool("dead")));
        }

        /// <summary>
        /// Hands the client a server event as the Photon peer does.
        /// </summary>
        private void Receive(EventCode code, byte[] buffer)
        {
            InGameState.Instance.OnEventReceive(game, new EventData { Code = (byte)code, Parameters = { { (byte)ParameterKey.Buffer, buffer } } });
        }

        [Fact]
        public void TheBoltFliesHitsTheDummyAndShowsImpactDamageNumberAndShake()
        {
            var own = Own();
            var target = BodyManager.Instance.FindByEntityId(dummy.Id);
            Aim(target.GameObject.transform.position);
            // 12 short of the next level; the dummy does not heal meanwhile
            ServerBody().Progress.XpCurrent = 88;
            dummy.HealthReg = 0f;

            Input.SetKey(KeyCode.Mouse0, true);
            Assert.True(RunUntil(() => ProjectileManager.Instance.GetComponentInChildren<ProjectileState>() != null));
            Input.SetKey(KeyCode.Mouse0, false);
            var bolt = ProjectileManager.Instance.GetComponentInChildren<ProjectileState>();
            Assert.Equal(own.GetComponent<EntityInfo>().EntityId, bolt.SourceEntityId);
            Assert.True(RunUntil(() => gameEvents.Any(it => it.Type == GameEvent.GameEventType.Damage)));

            // the bolt reached its end and is gone, the impact shows there and shakes the camera,
            // the dummy lost 12 and shows "12"
            Assert.True(RunUntil(() => bolt == null, 1));
            var impact = VfxManager.Instance.transform.Cast<Transform>().Single(it => it.name.StartsWith("vfx_bolt_impact"));
            Assert.True(Vector3.Distance(target.GameObject.transform.position, impact.position) < 0.6f);
            Assert.Equal(88f, target.BodyState.Health.Value);
            var number = target.GameObject.GetComponentsInChildren<TextMesh>().Single(it => it.name == "TextMesh");
            Assert.Equal("12", number.text);
            Assert.Equal(Color.red.r, number.color.r);
            // the caster gains the damage as experience and reaches level 2
            Assert.True(RunUntil(() => own.GetComponentsInChildren<TextMesh>().Any(it => it.name == "TextMesh" && it.text.StartsWith("12 "))));
            Assert.True(RunUntil(() => GameObject.Find("LevelUp") != null));
            Assert.Contains("2", GameObject.Find("LevelUp").transform.Find("Level").GetComponent<TMPro.TextMeshProUGUI>().text);
            Assert.Equal(new[] { 2, 5 }, new[] { ServerBody().Progress.Level, ServerBody().Progress.SkillPoints });
            var camera = Camera.main.transform;
            Assert.True(RunUntil(() => camera.localPosition != Vector3.zero, 1));
            Assert.True(RunUntil(() => camera.localPosition == Vector3.zero, 2));

            // the dummy burns until the effect runs out
            Assert.NotNull(target.GameObject.GetComponentInChildren<StatusVfxManager>());
            Assert.True(RunUntil(() => target.GameObject.GetComponentInChildren<StatusVfxManager>() == null, 3));
            Assert.Empty(target.BodyState.ActiveEffects);
        }

        [Fact]
        public void AnEffectAddedTwiceShowsOnceUntilRemovedTwice()
        {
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
