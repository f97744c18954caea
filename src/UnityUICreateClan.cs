/*
 * Handles a "create clan" button whose behaviour depends on Mode. CREATE_POPUP asks for a clan
 * name and sends a clan-create request with the text entered. CLAN_WINDOW and CLAN_FINDER both
 * inject the OPEN_CLAN button. Beforehand they set whether the clan window's finder gets focus on
 * its next open.
 */
using TalGameCommon;
using TalGameCommon.Utils;
using UnityEngine;

public class UnityUICreateClan : MonoBehaviour
{
    public enum ModeType
    {
        CLAN_WINDOW,
        CREATE_POPUP,
        CLAN_FINDER
    }

    public ModeType Mode = ModeType.CLAN_WINDOW;

    public void Create()
    {
        if (Mode == ModeType.CREATE_POPUP)
        {
            // With no popup instance, the click does nothing.
            if (UnityUIPopupText.Instance != null)
            {
                UnityUIPopupText.Instance.Open("create_clan", Tr._("Create a clan"), Tr._("What is the name of your clan?"),
                    inputValue =>
                    {
                        PrilaRia.InGameState.Instance.SendClanCreate(PrilaRia.Game.Instance, inputValue);
                    });
            }
        }
        else if(Mode == ModeType.CLAN_WINDOW)
        {
            // The focus flag is set before the button is injected, so its value is already in
            // place when that input is handled.
            ClanWindowManager.Instance.IsClanFinderFocusedOnNextOpen = false;
            InputManager.Instance.InjectButton(InputManager.Button.OPEN_CLAN);
        }
        else if(Mode == ModeType.CLAN_FINDER)  
        {
            ClanWindowManager.Instance.IsClanFinderFocusedOnNextOpen = true;
            InputManager.Instance.InjectButton(InputManager.Button.OPEN_CLAN);
        }
    }
}
