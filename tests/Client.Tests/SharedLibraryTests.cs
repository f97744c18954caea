/*
 * Checks rules of the shared library that the client relies on, each fact on its own: a map keeps
 * its version and zone lookup through a serialize and deserialize round trip, translations fill in
 * arguments and report missing keys, the account-name validator throws on bad names, and a guarded
 * promise handler runs only while its owning object lives. The xUnit "engine" collection keeps
 * these facts from running in parallel with the other engine-bound tests.
 */
using System.Collections.Generic;
using Promises;
using TalGame.Common.Validators;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Map;
using TalGameCommon.Utils;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    /// <summary>The shared library's rules the client rests on.</summary>
    [Collection("engine")]
    public class SharedLibraryTests
    {
        [Fact]
        public void MapSurvivesSerializationAndFindsItsZones()
        {
            // The second zone starts at x 100 and is the only one with a terrain asset, so the
            // lookup below can tell which zone it hit.
            var map = new Map {
                Version = 3,
                Bounds = new Rect2(0f, 0f, 200f, 100f),
                Zones = new List<Zone> {
                    new Zone { AABB = new Rect2(0f, 0f, 100f, 100f), Biome = Zone.BiomeType.BioEmerald },
                    new Zone { AABB = new Rect2(100f, 0f, 200f, 100f), Biome = Zone.BiomeType.BioEmerald, TerrainAsset = "east" },
                },
            };

            var copy = Data.Deserialize<Map>(Data.Serialize(map));

            Assert.Equal(3, copy.Version);
            // The point (150, 50) falls in the second zone, so getting "east" back shows the zone
            // list survived the copy.
            Assert.Equal("east", copy.GetZoneQuick(new Vec2(150f, 50f)).TerrainAsset);
            // A point at x 250 lies past the 200-wide bounds, and the quick lookup answers null
            // for it instead of throwing.
            Assert.Null(copy.GetZoneQuick(new Vec2(250f, 50f)));
        }

        [Fact]
        public void TranslationFormatsArgumentsAndFallsBackToTheKey()
        {
            var missing = new List<string>();
            // Records every key the lookup misses; the handler is removed in finally so a failing
            // assert cannot leave it attached for later tests.
            Tr.EvTranslationMissingCallback += missing.Add;
            try {
                Tr.Set("test.greeting", "Hello {0}, level {1}");
                // The placeholders take the arguments in order: {0} becomes Ann and {1} becomes 4.
                Assert.Equal("Hello Ann, level 4", Tr._("test.greeting", "Ann", 4));
                // A key that was never set comes back unchanged and also raises the missing-key
                // callback checked next.
                Assert.Equal("test.absent", Tr._("test.absent"));
                Assert.Contains("test.absent", missing);
            } finally {
                Tr.EvTranslationMissingCallback -= missing.Add;
            }
        }

        [Fact]
        public void AccountNameValidatorRejectsBadNames()
        {
            // A valid name passes without throwing; the two below are refused, one for its space
            // and one for having only two characters.
            DefaultValidators.AccountName.Validate("Player_1");
            Assert.Throws<ValidatorException>(() => DefaultValidators.AccountName.Validate("a b"));
            Assert.Throws<ValidatorException>(() => DefaultValidators.AccountName.Validate("ab"));
        }

        [Fact]
        public void RejectedDeferredCarriesItsErrorToAGuardedHandlerWhileItsObjectLives()
        {
            // Resets the player loop so nothing queued by earlier tests runs during this one.
            PlayerLoop.Reset();
            var owner = new GameObject("Screen");
            var codes = new List<int>();
            var request = new Deferred();
            // IfNull ties the Fail handler to owner; the handler reads ErrorCode when it runs, so
            // SetError has to come before Reject.
            PromiseBreaker.IfNull(request, owner).Fail(() => codes.Add(request.ErrorCode));
            request.SetError(402, "buy the game");
            request.Reject();
            Assert.Equal(new[] { 402 }, codes);

            var late = new Deferred();
            PromiseBreaker.IfNull(late, owner).Fail(() => codes.Add(late.ErrorCode));
            // The owner is destroyed before this rejection, so the guarded handler does not run
            // and the list still holds only 402.
            Object.DestroyImmediate(owner);
            late.SetError(500, "gone");
            late.Reject();
            Assert.Equal(new[] { 402 }, codes);
        }
    }
}
