/*
 * Builds one sound command at the object's position in Start and hands it to a UKCommandRunner
 * added to the same object. OnGUI shows the command's state flags with Execute and Cancel buttons.
 */
using UnityEngine;

public class CommandTest : MonoBehaviour
{
	private IUKCommand command;
	private UKCommandRunner runner;

	void Start()
	{
		command = new MasterAudioSoundCommand("sfx_robe_quake_cast", transform.position, 0.2f);
		runner = gameObject.AddComponent<UKCommandRunner>();
		runner.Command = command;
	}

	void OnGUI()
	{
		GUILayout.Label(string.Format("IsExecuting: {0}", command.IsExecuting()));
		GUILayout.Label(string.Format("IsFinishedSuccessful: {0}", command.IsFinishedSuccessful()));
		GUILayout.Label(string.Format("IsFinishedError: {0}", command.IsFinishedError()));
		if (GUILayout.Button("Execute"))
		{
			runner.Execute();
		}

		if (GUILayout.Button("Cancel"))
		{
			runner.Cancel();
		}
	}
}
