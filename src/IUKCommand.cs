/// <summary>
/// A step of work that runs over several frames, such as a sound or a spawn: Execute starts it,
/// Step advances it once per frame, Cancel stops it early. Once started it is executing until it
/// either finishes successfully or ends in error (a cancel counts as an error).
/// </summary>
public interface IUKCommand
{
	void Execute();

	void Cancel();

	void Step();

	bool IsExecuting();

	bool IsFinishedSuccessful();

	bool IsFinishedError();
}
