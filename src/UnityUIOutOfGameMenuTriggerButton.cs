/*
 * Makes a button send its configured out-of-game menu trigger to the menu's state machine when
 * clicked; the listener reads Trigger at click time.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

[RequireComponent(typeof(Button))]
public class UnityUIOutOfGameMenuTriggerButton : MonoBehaviour
{
    public FSMOutOfGameMenu.Trigger Trigger;

    Button button;

    void Awake()
    {
        this.button = GetComponent<Button>();
    }
    // Use this for initialization
    void Start()
    {
        this.button.onClick.AddListener(() => OutOfGameMenu.Instance.fsm.NotifyTrigger(this.Trigger));
    }
}
