using UnityEngine;

/// <summary>
/// Runs one IUKCommand on a game object: Execute starts it, and while it is executing it is
/// stepped once per frame; Cancel stops it. CancelAssignAndExecute replaces the command with a new
/// one, cancelling the old one first.
/// </summary>
public class UKCommandRunner : MonoBehaviour
{
	public IUKCommand Command;

	public void Execute()
	{
		if (Command != null)
		{
			Command.Execute();
		}
	}

	public void Cancel()
	{
		if (Command != null)
		{
			Command.Cancel();
		}
	}

	public void CancelAssignAndExecute(IUKCommand command)
	{
		Cancel();
		Command = command;
		Execute();
	}

	void Update()
	{
		if (Command != null && Command.IsExecuting())
		{
			Command.Step();
		}
	}
}
