/*
 * Opens and closes a console panel, sends typed commands through the in-game state, and appends
 * each CommandOutput event from the game's message bus to the output text. The output is cleared
 * on leaving the InGame state, by the command c, by a leading underscore and by ClearOutput.
 */
using UnityEngine;
using UnityEngine.UI;

// global command system
// holds an output window that allows commands to return data to the client
public class UnityUICommandConsole : UKUnitySingletonManuallyCreated<UnityUICommandConsole>
{
    public RectTransform Panel;
    public Text CommandOutput;
    public InputField CommandInput;
    public string LastCommand;

    private void Start()
    {
        this.Panel.gameObject.SetActive(false);
        if (PrilaRia.Game.Instance != null)
        {
            PrilaRia.Game.Instance.MessageBus.AddListener(TalGame.Common.EventCode.CommandOutput, this.gameObject, (ExitGames.Client.Photon.EventData ev) =>
            {
                var line = ev.Parameters[(byte)TalGame.Common.ParameterCode.CommandOutput] as string;
                AddLineToOutput(line);
            });
        }

        UKMessenger.AddListener<PrilaRia.GameState>("state.leave", this.gameObject, (PrilaRia.GameState state) =>
        {
            if (state == PrilaRia.GameState.InGame)
            {
                // clear table
                this.CommandOutput.text = "";
            }
        });

        // onEndEdit also fires on losing focus, so the Submit check sends only when the edit ended
        // by submitting.
        this.CommandInput.onEndEdit.AddListener((text) => {
            if(Input.GetButtonDown("Submit"))
            {
                CommandEntered(text);
            }
        });
    }

    public void Open()
    {
        this.Panel.gameObject.SetActive(true);
        this.CommandInput.ActivateInputField();
    }

    public void Close()
    {
        this.Panel.gameObject.SetActive(false);
    }

    private void AddLineToOutput(string line)
    {
        // Output over 10000 characters is wiped before the next line is added, keeping the text
        // bounded.
        if (this.CommandOutput.text.Length > 10000)
        {
            this.CommandOutput.text = "";
        }

        this.CommandOutput.text += line.Trim() + "\n";
    }

    public void CommandEntered(string cmd)
    {
        this.CommandInput.text = "";
        // A single dot repeats the last command; because LastCommand is stored after stripping
        // underscores, repeating _foo sends foo without clearing.
        if(cmd == ".")
        {
            cmd = this.LastCommand;
        }

        // The command c clears the output locally and is never sent or stored as LastCommand.
        if (cmd == "c")
        {
            this.ClearOutput();
            return;
        }
        else if (cmd.StartsWith("_"))
        {
            this.ClearOutput();
            cmd = cmd.TrimStart('_');
        }

        this.LastCommand = cmd;

        PrilaRia.InGameState.Instance.DeferredSendConsoleCommand(PrilaRia.Game.Instance, cmd).Fail(() => {
            AddLineToOutput(string.Format("command {0} failed horribly", cmd));
        });
        // Refocuses the input for the next command.
        this.CommandInput.ActivateInputField();
    }

    public void CopyOutput()
    {
        UnityEngine.GUIUtility.systemCopyBuffer = this.CommandOutput.text;
    }

    public void ClearOutput()
    {
        this.CommandOutput.text = "";
        this.CommandInput.ActivateInputField();
    }
}
