/*
 * Runs a headless client that logs in, picks or creates a character, finds a server, connects and
 * then plays on its own. Start registers a disconnect listener and a chat listener, then launches
 * CoRun through Restart. CoRun applies command-line overrides and retries each step until a
 * session, character id and server id exist. It then waits for the controlled body, installs
 * BotInput as the input reader's delegate and starts the chat, use and cast loops. Chat commands
 * starting with "!bots" toggle DoCast and DoUse and set gotoTarget; while a target is set, using
 * and casting pause.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrilaRia;
using TalGame.Common;
using TalGame.Common.Api;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Skill;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Bot : MonoBehaviour
{
	static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Bot));

	public QualitySettingsExtension QualitySettingsExtension;

	public string SceneDisconnect;

	public string Key;
	public string Username;
	public string Password;

	public string ClusterId;
	public string CharName;
	public string CharId;

	public string ServerId;
	public string ServerGroup;

	public bool DoUseAnyCharacter;

	public bool DoCast;
	public bool DoUse;

	public float MoveFactor = 0.1f;
	public float LookFactor = 0.1f;

	public int SleepTimeInMs = 30;

	public float WaitTimeBetweenCommands = 0.5f;

	public float InitialWaitTime = 1.0f;

	public float OperationTimeout = 30.0f;

	public float OperationTime = 3.0f;

	public float ChatTimeout = 60.0f;
	public float UseTimeout = 5.0f;

	public float GotoTargetReachDistance = 2.0f;

	public float CastTimeout = 1.0f;

	/// <summary>
	/// Stays null until CoRun finds the main controlled body; BotInput reads its transform, so
	/// BotInput must only run after that point.
	/// </summary>
	BodyState myBody;
	int myBodyEntityId;

	public List<GameObject> DisableOnRunning;
	/// <summary>
	/// Set by "!bots goto x y". It is cleared when parsing fails or when BotInput finds the body
	/// within GotoTargetReachDistance of it.
	/// </summary>
	Vec2? gotoTarget;

	/// <summary>
	/// Holds indexes into myBody.SkillsStatus whose Id is positive, rebuilt on every BotInput call;
	/// it is null before the first call, so CoCast casts nothing until then.
	/// </summary>
	List<int> castSkillNrs;
	ApiCluster apiCluster;

	void Start()
	{
		InGamePrefabDb.IsLoggingMissingAssets = false;
		apiCluster = new ApiCluster(UKUnitySingletonManuallyCreated<ClientConfig>.Instance.UrlApiCluster, null);

		// On disconnect every coroutine is stopped before SceneDisconnect loads, so no login or
		// play loop outlives the connection.
		UKMessenger.AddListener("gameserver.disconnected", gameObject, delegate()
		{
			log.Info("disconnected -> restart the bot");
			StopAllCoroutines();

			SceneManager.LoadScene(SceneDisconnect);
		});

		UKUnitySingletonManuallyCreated<Game>.Instance.MessageBus.AddListener(
			EventCode.Chat,
			gameObject,
			delegate(ExitGames.Client.Photon.EventData msg)
		{
			// Inactive bots ignore chat entirely.
			if (!gameObject.activeInHierarchy)
				return;

			string text = msg.GetString(ParameterCode.UserMessage, "???").Trim();

			// A local chat line starting with "!bots" from anyone who is heard is a command to
			// every bot that hears it. Subcommands are matched by prefix in order, so "cast on"
			// and "cast off" differ only by their full prefix.
			if (text.StartsWith("!bots"))
			{
				var cmd = text.Substring("!bots".Length).Trim();

				if (cmd.StartsWith("disconnect"))
				{
					InGameState.Instance.SendChat(UKUnitySingletonManuallyCreated<Game>.Instance, ChatMessageType.Local, "bye bye!");
					UKUnitySingletonManuallyCreated<Game>.Instance.Disconnect();
				}
				else if (cmd.StartsWith("cast on"))
				{
					InGameState.Instance.SendChat(UKUnitySingletonManuallyCreated<Game>.Instance, ChatMessageType.Local, "casting on!");
					DoCast = true;
				}
				else if (cmd.StartsWith("cast off"))
				{
					InGameState.Instance.SendChat(UKUnitySingletonManuallyCreated<Game>.Instance, ChatMessageType.Local, "casting off!");
					DoCast = false;
				}
				else if (cmd.StartsWith("use on"))
				{
					InGameState.Instance.SendChat(UKUnitySingletonManuallyCreated<Game>.Instance, ChatMessageType.Local, "using on!");
					DoUse = true;
				}
				else if (cmd.StartsWith("use off"))
				{
					InGameState.Instance.SendChat(UKUnitySingletonManuallyCreated<Game>.Instance, ChatMessageType.Local, "using off!");
					DoUse = false;
				}
				else if (cmd.StartsWith("quit"))
				{
					InGameState.Instance.SendChat(UKUnitySingletonManuallyCreated<Game>.Instance, ChatMessageType.Local, "bye bye!");
					Application.Quit();
				}
				else if (cmd.StartsWith("who"))
				{
					InGameState.Instance.SendChat(UKUnitySingletonManuallyCreated<Game>.Instance, ChatMessageType.Local, string.Format("hello, me {0} is still there.", Username));
					InGameState.Instance.SendChat(UKUnitySingletonManuallyCreated<Game>.Instance, ChatMessageType.Local, string.Format("{0}", BuildInfo.Text()));
				}
				else if (cmd.StartsWith("goto"))
				{
					cmd = cmd.Substring("goto".Length).Trim();
					Debug.Log(cmd);

					try
					{
						// Splits on single spaces, e.g. "goto 12.5 -3" becomes [12.5, -3] and
						// gotoTarget becomes (12.5, -3); values after the second are ignored. A
						// double space yields an empty part, and fewer than two values fails the
						// index, both landing in the catch.
						var f = (from it in (from it in cmd.Split(new char[] { ' ' })
											 select it.Trim())
								 select float.Parse(it)).ToList();

						Debug.Log(f.Count);

						gotoTarget = new Vec2(f[0], f[1]);
						Debug.Log(gotoTarget);

						InGameState.Instance.SendChat(
						UKUnitySingletonManuallyCreated<Game>.Instance,
						ChatMessageType.Local,
						string.Format("going to {0}.", gotoTarget));
					}
					catch
					{
						// Any parse failure clears the target, so the bot goes back to wandering,
						// using and casting.
						gotoTarget = null;

						InGameState.Instance.SendChat(
						UKUnitySingletonManuallyCreated<Game>.Instance,
						ChatMessageType.Local,
						string.Format("going nowhere."));
					}
				}
				else if (cmd.StartsWith("entity"))
				{
					cmd = cmd.Substring("entity".Length).Trim();

					InGameState.Instance.SendChat(
							UKUnitySingletonManuallyCreated<Game>.Instance,
							ChatMessageType.Local,
							string.Format("executing on myself: {0}", cmd));

					// The text after "entity" is sent as a context command on the bot's own entity
					// id, which is only meaningful once CoRun has found the body.
					InGameState.Instance.SendEntityContextCommand(UKUnitySingletonManuallyCreated<Game>.Instance,
						myBodyEntityId, cmd);
				}
				else if (cmd.StartsWith("adm"))
				{
					cmd = cmd.Substring("adm".Length).Trim();

					InGameState.Instance.SendChat(
							UKUnitySingletonManuallyCreated<Game>.Instance,
							ChatMessageType.Local,
							string.Format("executing admin: {0}", cmd));

					InGameState.Instance.DeferredSendConsoleCommand(UKUnitySingletonManuallyCreated<Game>.Instance,
						cmd);
				}
			}
		});

		// Restart stops any earlier coroutines first, so only one CoRun is ever active.
		Restart();
	}

	void Restart()
	{
		StopAllCoroutines();
		StartCoroutine(CoRun());
	}

	IEnumerator CoRun()
	{
		var commandLineArgs = System.Environment.GetCommandLineArgs();
		DisableOnRunning.ForEach(it => it.SetActive(false));

		// The inspector value is passed as the fallback for each option, so a missing command-line
		// option leaves it unchanged.
		Key = UKCommandLineHelper.GetParameterValue(commandLineArgs, "-key", Key);
		Username = UKCommandLineHelper.GetParameterValue(commandLineArgs, "-user", Username);
		Password = UKCommandLineHelper.GetParameterValue(commandLineArgs, "-pass", Password);

		ClusterId = UKCommandLineHelper.GetParameterValue(commandLineArgs, "-clusterid", ClusterId);

		ServerId = UKCommandLineHelper.GetParameterValue(commandLineArgs, "-serverid", ServerId);
		ServerGroup = UKCommandLineHelper.GetParameterValue(commandLineArgs, "-servergrp", ServerGroup);

		CharId = UKCommandLineHelper.GetParameterValue(commandLineArgs, "-charid", CharId);
		CharName = UKCommandLineHelper.GetParameterValue(commandLineArgs, "-charname", CharName);

		// These flags can only be switched on from the command line, never off.
		DoUseAnyCharacter = DoUseAnyCharacter || UKCommandLineHelper.HasParameter(commandLineArgs, "-anychar");

		DoCast = DoCast || UKCommandLineHelper.HasParameter(commandLineArgs, "-cast");

		yield return new WaitForSeconds(InitialWaitTime);

		var conf = UKUnitySingletonManuallyCreated<ClientConfig>.Instance;
		conf.IsMailCheckRequired = false;
		conf.IsHeadless = true;

		QualitySettings.SetQualityLevel(0, true);
		QualitySettingsExtension.SetQualityLevel(0, true);

		// Registration runs only when a key is given, and its outcome is not checked; the login
		// loop below decides whether a session exists.
		if (!string.IsNullOrEmpty(Key))
		{
			log.InfoFormat("register account with key {0}", Key);
			UKUnitySingletonManuallyCreated<NewSession>.Instance.Register(Username, Password, Key);
			yield return new WaitForSeconds(WaitTimeBetweenCommands);
		}

		// Login is retried every WaitTimeBetweenCommands with no limit until NewSession reports a
		// session id.
		while (string.IsNullOrEmpty(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId))
		{
			UKUnitySingletonManuallyCreated<NewSession>.Instance.Login(Username, Password);
			yield return new WaitForSeconds(WaitTimeBetweenCommands);
		}

		log.InfoFormat("bot with user {0} and sid {1}", Username, UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId);

		// Placeholder entry that is replaced once the chosen server is looked up by AppId.
		var server = new DataServiceServers.Entry
		{
			AppId = null,
			Address = null,
		};

		log.InfoFormat("bot using cluster {0}", ClusterId);

		if (string.IsNullOrEmpty(CharName))
		{
			log.Info("generate random char name");
			// Int Random.Range excludes its upper bound, so each of the six digits is 0–9, giving
			// names like "bot042917".
			CharName = "bot" + Random.Range(0, 10) + Random.Range(0, 10) + Random.Range(0, 10) + Random.Range(0, 10) + Random.Range(0, 10) + Random.Range(0, 10);
		}

		log.InfoFormat("bot using name {0}", CharName);

		// Loops until a character id is known. An exact name match is reused and its current
		// server adopted. Otherwise a character is created, and if creation fails every character
		// on this cluster is deleted and the loop retries.
		while (string.IsNullOrEmpty(CharId))
		{
			TalGame.Common.Api.ApiClusterSync.Character currentCharacter = null;
			bool deleteAllChars = false;

			log.InfoFormat("getting chars...");
			yield return CoroutineTools.CoWaitForPromise(apiCluster.GetCharacters(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId, ClusterId).Done(chars =>
			{
				currentCharacter = chars.FirstOrDefault(it => it.Name == CharName);

				if (null != currentCharacter && !string.IsNullOrEmpty(currentCharacter.CurrentServerId))
				{
					ServerId = currentCharacter.CurrentServerId;
				}
			}));

			yield return new WaitForSeconds(WaitTimeBetweenCommands);

			if (null == currentCharacter)
			{
				log.InfoFormat("bot creating a character with name {0}", CharName);

				yield return CoroutineTools.CoWaitForPromise(apiCluster.CreateCharacter(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId, ClusterId, new ApiClusterSync.CharacterCreation
					{
						IsFriendly = true,
						IsLookingForClan = false,
						Name = CharName
					})
					.Done(id => CharId = id)
					.Fail(() => deleteAllChars = true));
			}
			else
			{
				log.InfoFormat("bot using char id {0}", currentCharacter.Id);
				CharId = currentCharacter.Id;
			}

			yield return new WaitForSeconds(WaitTimeBetweenCommands);

			if (deleteAllChars)
			{
				log.InfoFormat("bot deleting all chars");

				// The delete promises are collected inside the Done callback, so the list is only
				// complete after the GetCharacters wait returns.
				var proms = new List<Promises.Promise>();

				yield return CoroutineTools.CoWaitForPromise(apiCluster.GetCharacters(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId, ClusterId)
					.Done(chars =>
					{
						chars.ForEach(it => proms.Add(apiCluster.DeleteCharacter(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId, ClusterId, it.Id)));
					}));

				yield return CoroutineTools.CoWaitForPromise(Promises.Deferred<object>.When(proms));

				yield return new WaitForSeconds(WaitTimeBetweenCommands);

				continue;
			}
		}

		log.InfoFormat("bot using character id {0}", CharId);
		UKUnitySingletonManuallyCreated<NewSession>.Instance.ClusterCharacterId = CharId;

		// Server lists are requested twice with fixed one- and five-second pauses before polling,
		// and these two results are not read.
		UKUnitySingletonManuallyCreated<DataServiceServers>.Instance.GetServers(false, true);
		yield return new WaitForSeconds(1.0f);

		UKUnitySingletonManuallyCreated<DataServiceServers>.Instance.GetServers(false, true);
		yield return new WaitForSeconds(5.0f);

		while (string.IsNullOrEmpty(ServerId))
		{
			// Picks the first server of the requested cluster and group; the loop repeats until
			// that callback has set ServerId.
			UKUnitySingletonManuallyCreated<DataServiceServers>.Instance.GetServers(false, true)
				.Done(l => ServerId = l.First(it => it.ClusterId == ClusterId && it.Group == ServerGroup).AppId);

			yield return new WaitForSeconds(WaitTimeBetweenCommands);
		}

		log.InfoFormat("bot using server {0}", ServerId);
		UKUnitySingletonManuallyCreated<DataServiceServers>.Instance.GetServers(false, true)
			.Done(l => server = l.First(it => it.AppId == ServerId));

		UKUnitySingletonManuallyCreated<NewSession>.Instance.ServerId = server.AppId;
		UKUnitySingletonManuallyCreated<Game>.Instance.ServerAddress = server.Address;
		UKUnitySingletonManuallyCreated<Game>.Instance.ServerApplicationName = server.AppId;

		log.InfoFormat("server found {0} {1}", UKUnitySingletonManuallyCreated<Game>.Instance.ServerAddress, UKUnitySingletonManuallyCreated<Game>.Instance.ServerApplicationName);
		UKUnitySingletonManuallyCreated<Session>.Instance.Connect();

		// Waits at most OperationTimeout seconds, with a condition that holds while the game is
		// not yet InGame.
		yield return StartCoroutine(CoroutineTools.CoWaitForConditionOrTimeout(OperationTimeout, () => UKUnitySingletonManuallyCreated<Game>.Instance.State != GameState.InGame));

		log.InfoFormat("ingame");

		log.Info("wait for body");

		while (null == UKUnitySingletonManuallyCreated<LocalControlledManager>.Instance)
		{
			yield return new WaitForSeconds(WaitTimeBetweenCommands);
		}

		var startTime = TimeUtils.UnixTimestamp();
		// Int range gives a limit of 60 to 299 seconds per run. Once it passes without a body,
		// Disconnect is called on every further poll.
		var timeout = UnityEngine.Random.Range(60, 300);

		myBody = null;
		while (null == myBody)
		{
			myBody = UKUnitySingletonManuallyCreated<LocalControlledManager>.Instance.GetMainControlledBodyState();
			myBodyEntityId = UKUnitySingletonManuallyCreated<LocalControlledManager>.Instance.GetMainControlledEntityId();
			yield return new WaitForSeconds(WaitTimeBetweenCommands);

			if (TimeUtils.UnixTimestamp() - startTime > timeout)
			{
				UKUnitySingletonManuallyCreated<Game>.Instance.Disconnect();
			}
		}

		log.Info("got a body, lets roll");

		// From here the bot's own input replaces player input.
		FindObjectOfType<InputReader>().ReadInputDelegate = BotInput;
		InGameState.Instance.SendChat(UKUnitySingletonManuallyCreated<Game>.Instance, ChatMessageType.Local, string.Format("hello, I'm a bot. {0}", BuildInfo.Text()));

		StartCoroutine(CoChat());
		StartCoroutine(CoUse());
		StartCoroutine(CoCast());
	}

	IEnumerator CoChat()
	{
		while (true)
		{
			// Sleeps a random span between ChatTimeout and twice that, e.g. 60 to 120 seconds,
			// which spreads out the messages of many bots.
			yield return new WaitForSeconds(ChatTimeout + UnityEngine.Random.Range(0.0f, ChatTimeout));

			InGameState.Instance.SendChat(UKUnitySingletonManuallyCreated<Game>.Instance, ChatMessageType.Local, string.Format("still there :)"));
		}
	}

	IEnumerator CoUse()
	{
		while (true)
		{
			// Every entity with an EntityInfo in the scene gets a use request each round, but only
			// while DoUse is on and no goto target is pending.
			yield return new WaitForSeconds(UseTimeout + UnityEngine.Random.Range(0.0f, UseTimeout));

			if (DoUse)
			{
				if (!gotoTarget.HasValue)
				{
					UnityEngine.Object.FindObjectsOfType<EntityInfo>()
						.Select(it => it.EntityId).ToList()
						.ForEach(it =>
					{
						InGameState.Instance.SendUseEntity(UKUnitySingletonManuallyCreated<Game>.Instance, it);
					});
				}
			}
		}
	}

	IEnumerator CoCast()
	{
		while (true)
		{
			yield return new WaitForSeconds(CastTimeout + UnityEngine.Random.Range(0.0f, CastTimeout));

			if (DoCast)
			{
				if (!gotoTarget.HasValue)
				{
					if (null != castSkillNrs)
					{
						if (0 < castSkillNrs.Count)
						{
							// Calling BotInput here also rebuilds castSkillNrs and may clear
							// gotoTarget. Its ViewAt is used as the cast point unless there are at
							// least two entities, in which case a random entity's position is
							// used.
							var castPoint = BotInput().ViewAt;

							var entities = FindObjectsOfType<EntityInfo>().ToList();
							if (entities.Count >= 2)
								castPoint = entities.PickRandom().transform.position;

							// A random usable skill slot is mapped to its skill definition id.
							var randomSkillId = LocalSkillsHelper.GetSkillDefByNr(castSkillNrs.PickRandom()).Id;

							InGameState.Instance.SendRequestCastStart(UKUnitySingletonManuallyCreated<Game>.Instance, randomSkillId,
								UKUnitySingletonManuallyCreated<GameTime>.Instance.RelativeTicks,
								new SkillTargetInfo { IsSelf = false, Position = InGameUnits.UnityToInGame(castPoint), UniqueEntityId = 0 });
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Builds the per-frame input. The view point circles five units around the body at angle
	/// Time.time × LookFactor; at 0.1 one lap takes about 63 seconds. The walk direction turns with
	/// MoveFactor unless a goto target steers it.
	/// </summary>
	InputData BotInput()
	{
		var lookAt = myBody.transform.position;
		var movement = new Vector3(Mathf.Sin(Time.time * LookFactor), 0.0f, Mathf.Cos(Time.time * LookFactor));

		// Rebuilt from scratch so skills that appear or vanish are reflected on the next cast.
		castSkillNrs = new List<int>();
		if (null != myBody.SkillsStatus)
		{
			for (var skillNr = 0; skillNr < myBody.SkillsStatus.Count; ++skillNr )
			{
				if (0 < myBody.SkillsStatus[skillNr].Id)
				{
					castSkillNrs.Add(skillNr);
				}
			}
		}

		var viewDirection = new Vector3(Mathf.Sin(Time.time * MoveFactor), 0.0f, Mathf.Cos(Time.time * MoveFactor));
		if (gotoTarget.HasValue)
		{
			// The distance is measured in three dimensions, so a height difference also counts
			// toward GotoTargetReachDistance.
			var gotoVec = InGameUnits.InGameToUnity(gotoTarget.Value) - lookAt;
			viewDirection = gotoVec.normalized;

			if (gotoVec.magnitude < GotoTargetReachDistance)
			{
				InGameState.Instance.SendChat(
						UKUnitySingletonManuallyCreated<Game>.Instance,
						ChatMessageType.Local,
						string.Format("target {0} reached.", gotoTarget));
				// Clearing here lets CoUse and CoCast resume on their next tick.
				gotoTarget = null;
			}
		}

		return new InputData
				{
					ViewAt = lookAt + movement * 5.0f,
					Movement = viewDirection
				};
	}

	void Update()
	{
		// Blocks the main thread each frame, so at 30 ms the bot runs at most about 33 frames per
		// second.
		System.Threading.Thread.Sleep(SleepTimeInMs);
	}
}
