/*
 * Moves a locally controlled object from raw or bot input and reports that movement to LGNetwork
 * in numbered packets. Update takes the position from localPosition, moves by input times Speed
 * times frame time, adds the step to CurrentMovement and writes the position back. Every
 * ServiceTimeout seconds CoService sends the accumulated movement with SeqNr, marks the position
 * under that number, clears the accumulator and increments SeqNr. Receive passes the server's
 * position for an acknowledged number to localPosition.Ack, and the next Update uses whatever
 * Value that leaves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LGLocal : UKListedBehaviour<LGLocal>
{
    public int Id;
    public int SeqNr;
    /// <summary>
    /// Sum of every frame step since the last send; CoService zeroes it after each packet.
    /// </summary>
    public Vector3 CurrentMovement;
    public Vector3 CurrentInput;

    public float Speed = 5.0f;
    public float ServiceTimeout = 0.05f;

    public Vector3 LocalBotInput;
    public float BotTimeout = 1.0f;
    public bool IsBot;

    MireVio.LocalValueVector3 localPosition = new MireVio.LocalValueVector3();

    // Use this for initialization
    void Start()
    {
        // CoService waits ServiceTimeout before its first Mark, so the Init below still runs
        // first.
        StartCoroutine("CoService");
        StartCoroutine("CoBot");
        localPosition.Init(SeqNr, transform.position);
    }

    IEnumerator CoBot()
    {
        while (true) {
            // Alternates left and right every BotTimeout; with Speed 5 and BotTimeout 1 the object
            // swings 5 units each way.
            LocalBotInput = new Vector3(-1f, 0f, 0f);
            yield return new WaitForSeconds(BotTimeout);
            LocalBotInput = new Vector3(1f, 0f, 0f);
            yield return new WaitForSeconds(BotTimeout);
        }
    }

    IEnumerator CoBotSphere()
    {
        while (true) {
            LocalBotInput = new Vector3(-1f, 0f, 0f);
            yield return new WaitForSeconds(BotTimeout);
            LocalBotInput = new Vector3(-1f, 0f, 1f);
            yield return new WaitForSeconds(BotTimeout);
            LocalBotInput = new Vector3(0f, 0f, 1f);
            yield return new WaitForSeconds(BotTimeout);
            LocalBotInput = new Vector3(1f, 0f, 1f);
            yield return new WaitForSeconds(BotTimeout);
            LocalBotInput = new Vector3(0f, 0f, 0f);
            yield return new WaitForSeconds(BotTimeout);
            LocalBotInput = new Vector3(1f, 0f, 0f);
            yield return new WaitForSeconds(BotTimeout);
            LocalBotInput = new Vector3(1f, 0f, -1f);
            yield return new WaitForSeconds(BotTimeout);
            LocalBotInput = new Vector3(0f, 0f, -1f);
            yield return new WaitForSeconds(BotTimeout);
            LocalBotInput = new Vector3(-1f, 0f, -1f);
            yield return new WaitForSeconds(BotTimeout);
            LocalBotInput = new Vector3(0f, 0f, 0f);
            yield return new WaitForSeconds(BotTimeout);
        }
    }

    IEnumerator CoService()
    {
        while (true) {
            yield return new WaitForSeconds(ServiceTimeout);
            UKUnitySingletonManuallyCreated<LGNetwork>.Instance.SendMovement(Id, SeqNr, CurrentMovement, CurrentInput);
            // Marked under the SeqNr just sent, before the increment, so a later Ack with that
            // number refers to this position.
            localPosition.Mark(SeqNr, transform.position);
            CurrentMovement = Vector3.zero;
            ++SeqNr;
        }
    }

    void Update()
    {
        transform.position = localPosition.Value;

        CurrentInput = UKInput.GetMovementRaw();
        if (IsBot) {
            CurrentInput = LocalBotInput;
        }

        // Example: input (1,0,0), Speed 5 and deltaTime 0.02 give a step of 0.1 units, so about
        // 0.25 units go into each packet at ServiceTimeout 0.05.
        var movement = CurrentInput * Time.deltaTime * Speed;
        CurrentMovement += movement;
        transform.Translate(movement);
        localPosition.Value = transform.position;
    }

    public void Receive(int seqNr, Vector3 pos, Vector3 currentInput) {
        localPosition.Ack(seqNr, pos);
    }
}
