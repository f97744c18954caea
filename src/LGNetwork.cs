/*
 * Simulates a network between LGLocal, LGServer and LGRemote objects matched by Id, delivering
 * each message in its own coroutine after a delay. SendMovement waits PingTime, applies the
 * movement to the server object, sometimes nudges it, then after a jittered delay returns the
 * server position to LGLocal. Every ServiceTimeout, CoService snapshots each server's position,
 * SeqNr and input and sends it to the LGRemote with the same Id, dropping a share of them. Because
 * each message gets its own delay, snapshots can arrive out of order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LGNetwork : UKUnitySingletonManuallyCreated<LGNetwork>
{
    public float PingTime = 0.1f;
    /// <summary>
    /// Compared with Random.value in 0..1, so 0.01 drops about one snapshot in a hundred.
    /// </summary>
    public float PacketLossPercent = 0.01f;
    public float Jitter = 0.1f;
    public float ServiceTimeout = 0.05f;

    public float LocationJitter = 0.1f;
    public float LocationJitterPercent = 0.01f;

    // Use this for initialization
    void Start()
    {
        StartCoroutine("CoService");
    }

    IEnumerator CoService()
    {
        while (true) {
            yield return new WaitForSeconds(ServiceTimeout);
            double currentTime = Time.time;
            foreach (var it in UKListedBehaviour<LGServer>.Instances) {
                SendRemote(it.Id, it.SeqNr, currentTime, it.transform.position, it.CurrentInput);
            }
        }
    }

    void SendRemote(int id, int seqNr, double currentTime, Vector3 currentPosition, Vector3 currentInput) {
        StartCoroutine(CoSendRemote(id, seqNr, currentTime, currentPosition, currentInput));
    }

    IEnumerator CoSendRemote(int id, int seqNr, double currentTime, Vector3 currentPosition, Vector3 currentInput) {
        if (Random.value < PacketLossPercent) {
            yield break;
        }

        yield return new WaitForSeconds(ApplyJitter(PingTime));
        var remote = UKListedBehaviour<LGRemote>.Instances.FirstOrDefault(it => it.Id == id);
        remote.Receive(seqNr, currentTime, currentPosition, currentInput);
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void SendMovement(int id, int seqNr, Vector3 currentMovement, Vector3 currentInput)
    {
        StartCoroutine(CoSendMovement(id, seqNr, currentMovement, currentInput));
    }

    float ApplyJitter(float timeout) {
        // With Jitter 0.1 and PingTime 0.1 the delay falls between 0.09 and 0.11 seconds.
        var jittedPingTime = Random.Range(1 - Jitter, 1 + Jitter);
        return timeout * jittedPingTime;
    }

    IEnumerator CoSendMovement(int id, int seqNr, Vector3 currentMovement, Vector3 currentInput)
    {
        yield return new WaitForSeconds(PingTime);
        var server = UKListedBehaviour<LGServer>.Instances.FirstOrDefault(it => it.Id == id);
        server.transform.Translate(currentMovement);
        // A nudge is a Random.onUnitSphere offset scaled by LocationJitter and passed through
        // SetY(0), applied on a LocationJitterPercent share of packets.
        if (Random.value < LocationJitterPercent) {
            server.transform.Translate((Random.onUnitSphere * LocationJitter).SetY(0));
        }
        server.SeqNr = seqNr;
        server.CurrentInput = currentInput;
        // Captured before the return delay, so the reply carries the position as it was when the
        // packet was applied.
        var pos = server.transform.position;

        yield return new WaitForSeconds(ApplyJitter(PingTime));
        var local = UKListedBehaviour<LGLocal>.Instances.FirstOrDefault(it => it.Id == id);
        local.Receive(seqNr, pos, currentInput);
    }
}
