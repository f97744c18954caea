/*
 * Sends a configured context command with its parameter for the locally controlled body. It sends
 * either at once, or after a yes/no popup when HasAdditionalConfirmPopup is set.
 */
using PrilaRia;
using TalGameCommon.Data;
using TalGameCommon.Utils;
using UnityEngine;
using System;

public class UnityUIEntityContextCommand : MonoBehaviour
{
    public string Command;
    public string Parameter;
    public bool HasAdditionalConfirmPopup;
    public string AdditionalConfirmPopupTitle;
    public string AdditionalConfirmPopupText;
    public string AdditionalConfirmPopupYes;
    public string AdditionalConfirmPopupNo;
    
    public void ReallyExecute()
    {
        // When there is no local controller or no body, the command is dropped without any
        // message.
        if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance != null && UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() != null)
        {
            Body controller = UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody();
            if (controller != null)
            {
                InGameState.Instance.SendEntityContextCommand(UKUnitySingletonManuallyCreated<Game>.Instance, controller.Id, Command, Parameter);
            }
        }
    }
    
    public void Execute()
    {
        if (HasAdditionalConfirmPopup)
        {
            // ReallyExecute is handed to the popup as its callback, so sending is left to the
            // popup; the Command string is passed as the popup's first argument.
            UKUnitySingletonManuallyCreated<UnityUIPopupYesNo>.Instance.Open(
                Command,
                Tr._(AdditionalConfirmPopupTitle),
                Tr._(AdditionalConfirmPopupText),
                Tr._(AdditionalConfirmPopupYes),
                Tr._(AdditionalConfirmPopupNo),
                new Action(ReallyExecute)
            );
        }
        else
        {
            ReallyExecute();
        }
    }
}
