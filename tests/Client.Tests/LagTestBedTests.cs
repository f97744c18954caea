using Player;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    /// <summary>The lag test bed (LGLocal, LGNetwork, LGServer, LGRemote) as Player --test-bed LGLocal loads it.</summary>
    [Collection("engine")]
    public class LagTestBedTests
    {
        [Fact]
        public void LocalMovesServerFollowsAndRemoteInterpolatesTowardsIt()
        {
            PlayerLoop.Reset();
            Input.ResetAll();
            Random.InitState(7);
            Assert.True(TestBedScenes.Boot("LGLocal"));
            PlayerLoop.Step(1f / 60f);
            var network = Object.FindObjectOfType<LGNetwork>();
            network.PacketLossPercent = 0f;
            network.LocationJitterPercent = 0f;
            var local = Object.FindObjectOfType<LGLocal>();
            var server = Object.FindObjectOfType<LGServer>();
            var remote = Object.FindObjectOfType<LGRemote>();

            Input.SetKey(KeyCode.RightArrow, true);
            for (int i = 0; i < 120; ++i) {
                PlayerLoop.Step(1f / 60f);
            }

            // two seconds at Speed 5: the local object is about 10 units along x
            Assert.InRange(local.transform.position.x, 9f, 11f);
            // the server has what was sent up to a ping ago
            Assert.InRange(server.transform.position.x, 8f, local.transform.position.x);
            // the remote trails the server by its time delay and ping, and keeps closing in
            float remoteBefore = remote.transform.position.x;
            Assert.InRange(remoteBefore, 6f, server.transform.position.x + 0.5f);
            Input.SetKey(KeyCode.RightArrow, false);
            for (int i = 0; i < 60; ++i) {
                PlayerLoop.Step(1f / 60f);
            }
            Assert.Equal(server.transform.position.x, local.transform.position.x, 2);
            Assert.True(remote.transform.position.x > remoteBefore);
            Assert.Equal(server.transform.position.x, remote.transform.position.x, 1);
        }
    }
}
