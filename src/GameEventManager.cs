/*
 * Dispatches each incoming GameEvent by its Type in one switch, mostly by rebroadcasting its
 * fields as named UKMessenger messages, sometimes after deserializing its Payload into a typed
 * object. Events about a body look the entity up through BodyManager and change its BodyState or
 * BodyCasting directly; when no body is found, some cases stop there while others still broadcast.
 * Many cases then ask LocalControlledManager whether the entity is locally controlled, to pick own
 * or other sounds, show local messages or drive the local casting flow. The class keeps no state
 * of its own between events, and unknown types fall through to a default that shows the event as
 * text.
 */
using System;
using System.Collections.Generic;
using PrilaRia;
using TalGameCommon.Data;
using TalGameCommon.Data.Map;
using TalGameCommon.Data.Scripting;
using TalGameCommon.Data.Skill;
using TalGameCommon.Structures;
using UnityEngine;

/// <summary>
/// Handles received game events.
/// </summary>
public class GameEventManager : UKUnitySingletonManuallyCreated<GameEventManager>
{
    /// <summary>
    /// The main switch statement where all the possible game events get handled.
    /// Events are received from the message loop and then forwarded here.
    /// To add a new event type, simply add a new case here.
    /// </summary>
    public void NotifyEvent(GameEvent ev)
    {
        // Inside the braced case blocks below, an early break leaves the whole switch, so it also
        // skips every later step of that case, including broadcasts that come after it.
        switch (ev.Type)
        {
            case GameEvent.GameEventType.ClanInvalidate:
                // The clan service may be absent; the clan.invalidate broadcast below goes out
                // either way.
                if (DataServiceClans.Instance != null)
                {
                    DataServiceClans.Instance.Invalidate(ev.ClanId);
                }
                UKMessenger.Broadcast("clan.invalidate");
                break;
            case GameEvent.GameEventType.Analytics:
                // Name and Text are passed through unchanged as the tracked fields under the fixed
                // gameevent key.
                Tracking.TrackEvent("gameevent", ev.Name, ev.Text);
                break;
            case GameEvent.GameEventType.ClanInvitation:
                UKMessenger.Broadcast("ui.clan_invite", ev.ClanId, ev.Name);
                break;
            case GameEvent.GameEventType.GroupInvitation:
                UKMessenger.Broadcast("ui.party_invite", ev.PartyId, ev.Name);
                break;
            case GameEvent.GameEventType.MessageBox:
                UKMessenger.Broadcast("popup.show", ev.Text);
                break;
            case GameEvent.GameEventType.Effect:
                // Without a VfxManager the effect event is dropped with no other output.
                if (VfxManager.Instance != null)
                {
                    VfxManager.Instance.SpawnFromEvent(ev);
                }
                break;
            case GameEvent.GameEventType.AddEffect:
                {
                    // A missing body ends the case before any broadcast, so listeners hear nothing
                    // about effects on entities that have no body here.
                    BodyGameObjectContainer gameObjectMonster = BodyManager.Instance.FindByEntityId(ev.EntityId);
                    if (gameObjectMonster == null)
                    {
                        break;
                    }
                    // The effect is added Count times, each with its own broadcast: Count 3 gives
                    // three AddEffect calls and three ev.add_effect messages, while Count 0 or
                    // less does nothing at all.
                    for (int i = 0; i < ev.Count; i++)
                    {
                        gameObjectMonster.BodyState.AddEffect(ev.Effect);
                        UKMessenger.Broadcast("ev.add_effect", ev.EntityId, ev.Effect);
                    }
                }
                break;
            case GameEvent.GameEventType.RemoveEffect:
                {
                    BodyGameObjectContainer gameObjectMonster = BodyManager.Instance.FindByEntityId(ev.EntityId);
                    if (gameObjectMonster == null)
                    {
                        break;
                    }
                    // Mirrors AddEffect: one RemoveEffect call and one ev.remove_effect broadcast
                    // per unit of Count.
                    for (int i = 0; i < ev.Count; i++)
                    {
                        gameObjectMonster.BodyState.RemoveEffect(ev.Effect);
                        UKMessenger.Broadcast("ev.remove_effect", ev.EntityId, ev.Effect);
                    }
                }
                break;
            case GameEvent.GameEventType.PartyChatMessage:
                UKMessenger.Broadcast("ev.party_chat", ev.Name, ev.Text);
                break;
            case GameEvent.GameEventType.SystemMessage:
            // Both message types share one path and broadcast only Text, so no sender name is
            // carried.
            case GameEvent.GameEventType.ChatMessage:
                UKMessenger.Broadcast("ev.system_msg", ev.Text);
                break;
            case GameEvent.GameEventType.WaitingQueueInfo:
                {
                    // The Payload is deserialized into a typed WaitingQueueInfo before
                    // broadcasting, so listeners receive the object rather than raw data.
                    WaitingQueueInfo info = Data.Deserialize<WaitingQueueInfo>(ev.Payload);
                    UKMessenger.Broadcast("waiting_queue_info", info);
                }
                break;
            case GameEvent.GameEventType.ClientCustom:
                UKMessenger.Broadcast("client_custom", ev.Text);
                break;
            case GameEvent.GameEventType.Ping:
            case GameEvent.GameEventType.PingReply:
                // The position is optional; the map marker appears only when one is sent,
                // converted from in-game units to Unity space, but the ping sound below plays in
                // both cases.
                if (ev.Position.HasValue)
                {
                    UKMessenger.Broadcast("map.ping", InGameUnits.InGameToUnity(ev.Position.Value), ev.Duration);
                }
                UKMessenger.Broadcast("audio.play_sound", "map_ping");
                break;
            case GameEvent.GameEventType.RemoveAllEffect:
                {
                    // Unlike RemoveEffect, this ignores Count and clears everything in one call,
                    // with a single broadcast; a missing body skips both.
                    BodyGameObjectContainer gameObjectMonster = BodyManager.Instance.FindByEntityId(ev.EntityId);
                    if (gameObjectMonster == null)
                    {
                        break;
                    }
                    gameObjectMonster.BodyState.RemoveAllEffects();
                    UKMessenger.Broadcast("ev.remove_all_effects", ev.EntityId);
                }
                break;
            case GameEvent.GameEventType.PartyTextNotification:
                // Name here is used as the sound to play; nothing else from the event is
                // broadcast.
                UKMessenger.Broadcast("audio.play_sound", ev.Name);
                break;
            case GameEvent.GameEventType.AudioEvent:
                // With a position the sound is broadcast as positional together with Context;
                // without one a plain play message carries Name and Context.
                if (ev.Position.HasValue)
                {
                    UKMessenger.Broadcast("audio.play_sound_at", ev.Name, ev.Position.Value, ev.Context);
                }
                else
                {
                    UKMessenger.Broadcast("audio.play_sound", ev.Name, ev.Context);
                }
                break;
            case GameEvent.GameEventType.StopAudioEvent:
                // Uses the same positional or plain split as AudioEvent, so a stop should match
                // how the sound was started.
                if (ev.Position.HasValue)
                {
                    UKMessenger.Broadcast("audio.stop_sound_at", ev.Name, ev.Position.Value, ev.Context);
                }
                else
                {
                    UKMessenger.Broadcast("audio.stop_sound", ev.Name, ev.Context);
                }
                break;
            case GameEvent.GameEventType.Popup:
                {
                    var popup = Data.Deserialize<Popup>(ev.Payload);

                    // Each option title is paired with an action that answers the popup with that
                    // option's number.
                    var options = new List<UKTuple<string, System.Action>>();

                    // Options are numbered from 1 in list order, leaving 0 for the close action
                    // passed to Open: for options Yes and No, Yes answers 1, No answers 2 and
                    // closing answers 0.
                    int i = 0;
                    foreach (var title in popup.Options)
                    {
                        i++;
                        // Each lambda must capture its own copy; capturing i itself would give
                        // every option the final count, so all buttons would send the last number.
                        var boundOption = i;
                        options.Add(UKTuple.Create(title, (System.Action)(() => InGameState.Instance.SendPopupAnswer(Game.Instance, popup.Id, boundOption, popup.Source))));
                    }

                    UnityUIPopupOptions.Instance.Open(popup.Id, popup.Title, popup.Text, options, () => InGameState.Instance.SendPopupAnswer(Game.Instance, popup.Id, 0, popup.Source));
                }
                break;
            case GameEvent.GameEventType.StaticHealthUpdate:
                // The integer current and maximum health are cast to float for the broadcast.
                UKMessenger.Broadcast("ev.static_health_update", ev.EntityId, (float)ev.IntCurrent, (float)ev.IntMax);
                break;
            case GameEvent.GameEventType.InfoText:
                // The Payload is optional here; without one the parameters are null and only
                // Template travels with them in the tuple.
                var parameters = ev.Payload != null ? Data.Deserialize<Dictionary<string, Value>>(ev.Payload) : null;
                UKMessenger.Broadcast("ev.info_text", ev.EntityId, ev.Text, UKTuple.Create(ev.Template, parameters));
                break;
            case GameEvent.GameEventType.EventSchedule:
                // The schedule types below arrive serialized in Payload and are broadcast as
                // deserialized objects, except removal, which sends only Text.
                UKMessenger.Broadcast("eventSchedule.global.update", Data.Deserialize<EventSchedule>(ev.Payload));
                break;
            case GameEvent.GameEventType.EventScheduleOneShotAdd:
                UKMessenger.Broadcast("eventSchedule.oneshot.add", Data.Deserialize<EventScheduled>(ev.Payload));
                break;
            case GameEvent.GameEventType.EventScheduleOneShotRemove:
                UKMessenger.Broadcast("eventSchedule.oneshot.remove", ev.Text);
                break;
            case GameEvent.GameEventType.VisualGuideShow:
                UKMessenger.Broadcast("visualGuide.show", Data.Deserialize<VisualGuide>(ev.Payload));
                break;
            case GameEvent.GameEventType.VisualGuideMinimapUpdate:
                // IsInParty alone decides whether the position goes out on the party channel with
                // PartyId or the clan channel with ClanId.
                if (ev.IsInParty)
                {
                    UKMessenger.Broadcast("positionUpdate.party", ev.PartyId, ev.PositionOrZero, ev.EntityId);
                }
                else
                {
                    UKMessenger.Broadcast("positionUpdate.clan", ev.ClanId, ev.PositionOrZero, ev.EntityId);
                }
                break;
            case GameEvent.GameEventType.VisualGuideHide:
                UKMessenger.Broadcast("visualGuide.hide", ev.Text);
                break;
            case GameEvent.GameEventType.StaticAsset:
                UKMessenger.Broadcast("ev.static_asset", ev.EntityId, ev.Asset);
                break;
            case GameEvent.GameEventType.StaticPosition:
                // This case reads Position.Value, so the event must carry a position; reading
                // Value of an empty nullable throws InvalidOperationException.
                UKMessenger.Broadcast("ev.static_position", ev.EntityId, ev.Position.Value);
                break;
            case GameEvent.GameEventType.AnimationState:
                {
                    BodyGameObjectContainer gameObjectMonster = BodyManager.Instance.FindByEntityId(ev.EntityId);
                    if (gameObjectMonster == null)
                    {
                        break;
                    }
                    // Only the body state is set, with no broadcast; a missing body makes the
                    // event a no-op.
                    gameObjectMonster.BodyState.FullBodyOverrideAnimationState = ev.Name;
                }
                break;
            case GameEvent.GameEventType.OneShotAnimation:
                {
                    BodyGameObjectContainer gameObjectMonster = BodyManager.Instance.FindByEntityId(ev.EntityId);
                    if (gameObjectMonster == null)
                    {
                        break;
                    }
                    // Stores the animation name for the body to play next rather than starting it
                    // here; missing bodies are ignored.
                    gameObjectMonster.BodyState.OneShotAnimationToPlayNext = ev.Name;
                }
                break;
            case GameEvent.GameEventType.StartCasting:
                {
                    BodyGameObjectContainer gameObjectMonster = BodyManager.Instance.FindByEntityId(ev.EntityId);
                    // The body's cast runs only if the body exists, but the ev.cast.start
                    // broadcast goes out regardless.
                    if (gameObjectMonster != null)
                    {
                        gameObjectMonster.BodyCasting.TriggerSkillCast(ev.SkillId, ev.UntilTime);
                    }
                    UKMessenger.Broadcast("ev.cast.start", ev.EntityId, ev.SkillId, ev.UntilTime);
                    // The on-screen message and local cast trigger apply only to locally
                    // controlled entities; the skill name comes from Skills by SkillId.
                    if (!LocalControlledManager.Instance.IsEntityControlled(ev.EntityId))
                    {
                        break;
                    }
                    UKMessenger.Broadcast("ui.messagedisplay", $"Casting {Skills.Instance.GetById(ev.SkillId).Name}");
                    LocalControlledManager.Instance.TriggerSkillCast(ev.SkillId, ev.UntilTime);
                }
                break;

            case GameEvent.GameEventType.CastCancel:
            case GameEvent.GameEventType.CastInterrupt:
                {
                    // Cancel and interrupt share one path, differing only in this flag: true for
                    // CastCancel, false for CastInterrupt.
                    bool trulyCanceled = ev.Type == GameEvent.GameEventType.CastCancel;
                    // Broadcast before the body lookup, so listeners learn of the cancel even when
                    // no body is found.
                    UKMessenger.Broadcast("ev.cast.cancel", ev.EntityId, trulyCanceled);
                    BodyGameObjectContainer gameObjectMonster = BodyManager.Instance.FindByEntityId(ev.EntityId);
                    if (gameObjectMonster != null)
                    {
                        gameObjectMonster.BodyCasting.TriggerSkillCastCancel(trulyCanceled);
                    }
                    if (!LocalControlledManager.Instance.IsEntityControlled(ev.EntityId))
                    {
                        break;
                    }

                    LocalControlledManager.Instance.TriggerSkillCastCancel(trulyCanceled);
                }
                break;
            case GameEvent.GameEventType.CastingFinished:
                // This broadcast sits before the block, so it is sent for every finish even
                // without a body.
                UKMessenger.Broadcast("ev.cast.finish", ev.EntityId);
                {
                    BodyGameObjectContainer gameObjectMonster = BodyManager.Instance.FindByEntityId(ev.EntityId);
                    if (gameObjectMonster != null)
                    {
                        gameObjectMonster.BodyCasting.TriggerSkillCastFinished();
                    }
                    if (!LocalControlledManager.Instance.IsEntityControlled(ev.EntityId))
                    {
                        break;
                    }
                    // The local finish gets SkillId and UntilTime, while the body's finish takes
                    // no arguments.
                    LocalControlledManager.Instance.TriggerSkillCastFinished(ev.SkillId, ev.UntilTime);
                }
                break;
            case GameEvent.GameEventType.KO:
                // A non-empty Name overrides everything: only that sound plays, and the local KO
                // trigger and ko.self or ko.other broadcasts are skipped even for the local
                // player. Every branch reads Position.Value, so KO events need a position.
                if (!string.IsNullOrEmpty(ev.Name))
                {
                    UKMessenger.Broadcast("audio.play_sound_at", ev.Name, ev.Position.Value);
                }
                else if (LocalControlledManager.Instance.IsEntityControlled(ev.EntityId))
                {
                    LocalControlledManager.Instance.TriggerSkillKo();
                    UKMessenger.Broadcast("ko.self");
                    UKMessenger.Broadcast("audio.play_sound_at", "sfx_player_ko_own", ev.Position.Value);
                }
                else
                {
                    UKMessenger.Broadcast("ko.other");
                    UKMessenger.Broadcast("audio.play_sound_at", "sfx_player_ko_other", ev.Position.Value);
                }
                break;
            case GameEvent.GameEventType.Revived:
                // Revived, Gankbox and Respawned share one pattern: the _own sound for a locally
                // controlled entity, the _other sound otherwise, both at the event's required
                // position.
                if (LocalControlledManager.Instance.IsEntityControlled(ev.EntityId))
                {
                    UKMessenger.Broadcast("audio.play_sound_at", "sfx_player_getUp_own", ev.Position.Value);
                }
                else
                {
                    UKMessenger.Broadcast("audio.play_sound_at", "sfx_player_getUp_other", ev.Position.Value);
                }
                break;
            case GameEvent.GameEventType.Gankbox:
                if (LocalControlledManager.Instance.IsEntityControlled(ev.EntityId))
                {
                    UKMessenger.Broadcast("audio.play_sound_at", "sfx_player_gank_own", ev.Position.Value);
                }
                else
                {
                    UKMessenger.Broadcast("audio.play_sound_at", "sfx_player_gank_other", ev.Position.Value);
                }
                break;
            case GameEvent.GameEventType.Respawned:
                if (LocalControlledManager.Instance.IsEntityControlled(ev.EntityId))
                {
                    UKMessenger.Broadcast("audio.play_sound_at", "sfx_player_respawn_own", ev.Position.Value);
                }
                else
                {
                    UKMessenger.Broadcast("audio.play_sound_at", "sfx_player_respawn_other", ev.Position.Value);
                }
                break;
            case GameEvent.GameEventType.Heal:
                {
                    BodyGameObjectContainer gameObjectMonster = BodyManager.Instance.FindByEntityId(ev.EntityId);
                    if (gameObjectMonster != null)
                    {
                        // Health changes by the floored heal while NotifyHeal and the broadcasts
                        // get the exact value: a heal of 7.8 adds 7 to Health but reports 7.8.
                        gameObjectMonster.BodyState.Health.Value += Mathf.FloorToInt(ev.Heal);
                        gameObjectMonster.BodyState.NotifyHeal(ev.Heal);
                        // The hit shader effect is optional on the body object and only triggered
                        // when present.
                        ShaderHitEffect shaderHitEffect = gameObjectMonster.GameObject.GetComponent<ShaderHitEffect>();
                        if (shaderHitEffect != null)
                        {
                            shaderHitEffect.TriggerEffect();
                        }
                    }
                    UKMessenger.Broadcast("ui.recentlyHealed", ev.EntityId, ev.Heal);
                    if (LocalControlledManager.Instance.IsEntityControlled(ev.EntityId))
                    {
                        UKMessenger.Broadcast("ui.messagedisplay", $"Heal {ev.Heal}");
                    }
                    // The heal sound plays for any entity's heal, whether or not a body was found.
                    UKMessenger.Broadcast("audio.play_sound", "effect_heal");
                }
                break;
            case GameEvent.GameEventType.LevelUp:
                {
                    // The payload is deserialized once and shared by the local-only broadcast and
                    // the any-entity broadcast.
                    LevelUpInfo levelUpInfo = Data.Deserialize<LevelUpInfo>(ev.Payload);
                    if (LocalControlledManager.Instance.IsEntityControlled(ev.EntityId))
                    {
                        UKMessenger.Broadcast("ui.recentlyLevelUp", ev.EntityId, ev.Points, levelUpInfo);
                    }
                    UKMessenger.Broadcast("ev.levelUpAnybody", ev.EntityId, ev.Points, levelUpInfo);
                    UKMessenger.Broadcast("audio.play_sound", "sfx_ui_events_levelUp");
                }
                break;
            case GameEvent.GameEventType.Experience:
                // Experience is only reported for locally controlled entities; other entities'
                // experience events are dropped.
                if (LocalControlledManager.Instance.IsEntityControlled(ev.EntityId))
                {
                    UKMessenger.Broadcast("ui.recentlyExperience", ev.EntityId, ev.Points);
                }
                break;
            case GameEvent.GameEventType.Damage:
                {
                    BodyGameObjectContainer gameObjectMonster = BodyManager.Instance.FindByEntityId(ev.EntityId);
                    if (gameObjectMonster != null)
                    {
                        // Damage is floored before subtracting, so 12.5 damage removes 12 health
                        // while NotifyDamage and the broadcasts get 12.5.
                        gameObjectMonster.BodyState.Health.Value -= Mathf.FloorToInt(ev.Damage);
                        gameObjectMonster.BodyState.NotifyDamage(ev.Damage);
                        ShaderHitEffect shaderHitEffect = gameObjectMonster.GameObject.GetComponent<ShaderHitEffect>();
                        if (shaderHitEffect != null)
                        {
                            shaderHitEffect.TriggerEffect();
                        }
                    }
                    UKMessenger.Broadcast("ui.recentlyDamaged", ev.EntityId, ev.Damage);
                    if (LocalControlledManager.Instance.IsEntityControlled(ev.EntityId))
                    {
                        // Only locally controlled entities get the ui.selfDamage message;
                        // ui.recentlyDamaged goes out for everyone.
                        UKMessenger.Broadcast("ui.selfDamage", ev.Damage);
                    }
                    UKMessenger.Broadcast("audio.play_sound", "effect_hit");
                }
                break;
            case GameEvent.GameEventType.Draw:
                // The debug shapes below convert positions to Unity space and use the timeout from
                // ClientConfig for how long they stay drawn.
                UKDebug.DrawSphere(InGameUnits.InGameToUnity(ev.PositionOrZero), ev.Radius, ev.ColorOrBlack.ToColor(), UKUnitySingletonManuallyCreated<ClientConfig>.Instance.DebugDrawLineTimeout);
                break;
            case GameEvent.GameEventType.DrawLine:
                UKDebug.DrawLines(new List<Vector3>
                                              {
                                                  InGameUnits.InGameToUnity(ev.PositionOrZero),
                                                  InGameUnits.InGameToUnity(ev.Position2OrZero)
                                              }, ev.ColorOrBlack.ToColor(), UKUnitySingletonManuallyCreated<ClientConfig>.Instance.DebugDrawLineTimeout);
                break;
            case GameEvent.GameEventType.DrawCube:
                // The second corner is lifted one Unity unit on Y after conversion.
                UKDebug.DrawCube(InGameUnits.InGameToUnity(ev.PositionOrZero), InGameUnits.InGameToUnity(ev.Position2OrZero) + new Vector3(0, 1, 0), ev.ColorOrBlack.ToColor(), UKUnitySingletonManuallyCreated<ClientConfig>.Instance.DebugDrawLineTimeout);
                break;
            case GameEvent.GameEventType.MoveItem:
                // Item moves are shown only for the main controlled entity, a stricter test than
                // the IsEntityControlled check used elsewhere.
                if (ev.EntityId != UKUnitySingletonManuallyCreated<LocalControlledManager>.Instance.GetMainControlledEntityId())
                {
                    break;
                }
                UKMessenger.Broadcast("ui.moveitem.until", ev.UntilTime, ev.ItemDefinitionId, ev.Count);
                break;
            case GameEvent.GameEventType.MoveItemCompleted:
                if (ev.EntityId != UKUnitySingletonManuallyCreated<LocalControlledManager>.Instance.GetMainControlledEntityId())
                {
                    break;
                }
                UKMessenger.Broadcast("ui.moveitem.finished", ev.Bool);
                break;
            case GameEvent.GameEventType.ClientCallingEvent:
                // EntityId is taken from OtherEntityId while the event's own EntityId becomes
                // SenderEntityId, and the position comes from Position2OrZero.
                var ccEvent = new ClientCallingEvent
                              {
                                  Command = ev.Text,
                                  Position = ev.Position2OrZero,
                                  EntityId = ev.OtherEntityId,
                                  SenderEntityId = ev.EntityId
                              };

                UKMessenger.Broadcast("clientCalling", ccEvent);
                break;
            case GameEvent.GameEventType.OpportunitySolved:
                // Handled by a direct call with Text rather than by a broadcast.
                OpportunitiesManager.Instance.NotifyOpportunitySolved(ev.Text);
                break;
            case GameEvent.GameEventType.ZergNotification:
                UKMessenger.Broadcast("zerg.notification", Data.Deserialize<ZergInfo>(ev.Payload));
                break;
            case GameEvent.GameEventType.Death:
                // Listed explicitly so death events are ignored instead of reaching the default
                // display.
                break;
            default:
                // Any unhandled type is shown as its ToString text, so new types stay visible
                // until they get a case.
                UKMessenger.Broadcast("ui.messagedisplay", ev.ToString());
                break;
        }
    }
}
