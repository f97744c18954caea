using UnityEngine;

/// <summary>
/// Follows the life of a game object that was already spawned, such as a cast effect: it is
/// executing while the object lives and finishes successfully once the object has destroyed
/// itself. Cancel destroys the object and ends the command in error.
/// </summary>
public class UKCommandGameObjectLifetime : IUKCommand
{
	private GameObject gameObject;
	private bool executing;
	private bool finished;
	private bool canceled;

	public UKCommandGameObjectLifetime(GameObject gameObject)
	{
		this.gameObject = gameObject;
	}

	public void Execute()
	{
		if (executing || finished || canceled)
		{
			return;
		}
		executing = true;
		Step();
	}

	public void Cancel()
	{
		if (finished || canceled)
		{
			return;
		}
		if (gameObject != null)
		{
			Object.Destroy(gameObject);
		}
		gameObject = null;
		executing = false;
		canceled = true;
	}

	public void Step()
	{
		if (executing && gameObject == null)
		{
			executing = false;
			finished = true;
		}
	}

	public bool IsExecuting()
	{
		return executing;
	}

	public bool IsFinishedSuccessful()
	{
		return finished;
	}

	public bool IsFinishedError()
	{
		return canceled;
	}
}
