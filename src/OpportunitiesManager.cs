using System.Collections.Generic;
using log4net;
using UnityEngine;

/// <summary>
/// <para>
/// Keeps the player's opportunities (small tasks such as studying the map) in three lists: the
/// tracked ones, the others the player knows of, and the completed ones. The opportunity window
/// and the HUD read them through GetData and hear of changes through the Msg
/// "ui.opportunities.changed" (and "ui.opportunities.completed" for each solved one).
/// </para>
/// <para>
/// An opportunity is solved by the server (GameEventManager, NotifyOpportunitySolved) or by the
/// client itself (Msg "opportunity.solve"); Msg "opportunity.show" puts the text of an opportunity
/// or a reminder on screen as a system message (its translation key, which the chat translates),
/// unless that opportunity is completed.
/// </para>
/// </summary>
public class OpportunitiesManager : UKUnitySingletonManuallyCreated<OpportunitiesManager>
{
	private static readonly ILog log = LogManager.GetLogger(typeof(OpportunitiesManager));

	/// <summary>
	/// When the tracked list last changed; OpportunitiesEvents reminds the player after a quiet
	/// spell.
	/// </summary>
	public int UnixTimestampOfLastTrackedUpdate;

	/// <summary>
	/// The opportunities the player knows of from the start (as the scene lists them): the others
	/// until one is tracked or solved.
	/// </summary>
	public List<UnityUIDataOpportunities.Entry> Opportunities = new List<UnityUIDataOpportunities.Entry>();

	private readonly List<UnityUIDataOpportunities.Entry> tracked = new List<UnityUIDataOpportunities.Entry>();
	private readonly List<UnityUIDataOpportunities.Entry> other = new List<UnityUIDataOpportunities.Entry>();
	private readonly List<UnityUIDataOpportunities.Entry> completed = new List<UnityUIDataOpportunities.Entry>();

	protected override void Awake()
	{
		base.Awake();
		UnixTimestampOfLastTrackedUpdate = TimeUtils.UnixTimestamp();
		other.AddRange(Opportunities);
	}

	void Start()
	{
		UKMessenger.AddListener<string>("opportunity.solve", gameObject, NotifyOpportunitySolved);
		UKMessenger.AddListener<string>("opportunity.show", gameObject, Show);
	}

	/// <summary>
	/// Copies of the three lists, so a reader may keep them.
	/// </summary>
	public UnityUIDataOpportunities GetData()
	{
		return new UnityUIDataOpportunities
		{
			Tracked = new List<UnityUIDataOpportunities.Entry>(tracked),
			Other = new List<UnityUIDataOpportunities.Entry>(other),
			Completed = new List<UnityUIDataOpportunities.Entry>(completed)
		};
	}

	/// <summary>
	/// Moves the opportunity into the tracked list; a completed one stays completed.
	/// </summary>
	public void Track(string id)
	{
		if (Find(completed, id) != null || Find(tracked, id) != null)
		{
			return;
		}
		UnityUIDataOpportunities.Entry entry = Find(other, id) ?? NewEntry(id);
		other.Remove(entry);
		tracked.Add(entry);
		UnixTimestampOfLastTrackedUpdate = TimeUtils.UnixTimestamp();
		Changed();
	}

	/// <summary>
	/// Moves a tracked opportunity back to the others.
	/// </summary>
	public void UnTrack(string id)
	{
		UnityUIDataOpportunities.Entry entry = Find(tracked, id);
		if (entry == null)
		{
			return;
		}
		tracked.Remove(entry);
		other.Add(entry);
		UnixTimestampOfLastTrackedUpdate = TimeUtils.UnixTimestamp();
		Changed();
	}

	/// <summary>
	/// Moves the opportunity into the completed list, once.
	/// </summary>
	public void NotifyOpportunitySolved(string id)
	{
		if (string.IsNullOrEmpty(id) || Find(completed, id) != null)
		{
			return;
		}
		UnityUIDataOpportunities.Entry entry = Find(tracked, id);
		if (entry != null)
		{
			tracked.Remove(entry);
			UnixTimestampOfLastTrackedUpdate = TimeUtils.UnixTimestamp();
		}
		else
		{
			entry = Find(other, id) ?? NewEntry(id);
			other.Remove(entry);
		}
		completed.Add(entry);
		log.InfoFormat("opportunity {0} solved", id);
		UKMessenger.Broadcast("ui.opportunities.completed", entry);
		Changed();
	}

	private void Show(string id)
	{
		if (string.IsNullOrEmpty(id) || Find(completed, id) != null)
		{
			return;
		}
		UKMessenger.Broadcast("ev.system_msg", id);
	}

	private void Changed()
	{
		UKMessenger.Broadcast("ui.opportunities.changed", GetData());
	}

	/// <summary>
	/// The text of an opportunity is the translation key named by its id.
	/// </summary>
	private static UnityUIDataOpportunities.Entry NewEntry(string id)
	{
		return new UnityUIDataOpportunities.Entry { Id = id, Text = id };
	}

	private static UnityUIDataOpportunities.Entry Find(List<UnityUIDataOpportunities.Entry> list, string id)
	{
		return list.Find(it => it.Id == id);
	}
}
