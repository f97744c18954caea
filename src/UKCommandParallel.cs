using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Runs several commands side by side: Execute, Step and Cancel go to each of them. It is
/// executing while any of them is; once none is, it has finished successfully if all of them
/// did, otherwise it ended in error.
/// </summary>
public class UKCommandParallel : IUKCommand
{
	private readonly List<IUKCommand> commands = new List<IUKCommand>();
	private bool started;

	/// <summary>
	/// Adds command and returns this parallel command, so adds can be chained; a null command
	/// (one that was not needed) is left out.
	/// </summary>
	public UKCommandParallel AddCommand(IUKCommand command)
	{
		if (command != null)
		{
			commands.Add(command);
		}
		return this;
	}

	public void Execute()
	{
		started = true;
		foreach (IUKCommand command in commands)
		{
			command.Execute();
		}
	}

	public void Cancel()
	{
		foreach (IUKCommand command in commands)
		{
			command.Cancel();
		}
	}

	public void Step()
	{
		foreach (IUKCommand command in commands)
		{
			if (command.IsExecuting())
			{
				command.Step();
			}
		}
	}

	public bool IsExecuting()
	{
		return commands.Any(it => it.IsExecuting());
	}

	public bool IsFinishedSuccessful()
	{
		return started && commands.All(it => it.IsFinishedSuccessful());
	}

	public bool IsFinishedError()
	{
		return started && !IsExecuting() && commands.Any(it => it.IsFinishedError());
	}
}
