/*
 * Runs the out-of-game menu flow as a state machine inherited from FSMOutOfGameMenu. Messenger
 * events, key presses and a splash timeout become FSM triggers. The overridden hooks are the
 * actions the FSM calls for screens, navigation, session and Steam login, audio snapshots and the
 * parallax background. Start publishes the static Instance, collects screens, binds the listeners,
 * starts the FSM and the timeout, launches the parallax coroutine and creates the cluster API
 * client used for automatic character selection.
 */
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using PrilaRia;
using TalGame.Common;
using TalGame.Common.Api;
using TalGameCommon.Data;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;


public class OutOfGameMenu : FSMOutOfGameMenu
{
	/// <summary>
	/// Assigned in Start, and null until then.
	/// </summary>
	public static OutOfGameMenu Instance;

	public float Timeout = 3f;

	public List<UnityUIScreen> Screens;

	public bool HasSelectedServerClassSelection;

	public UnityUIAccountMenu MainNavigation;

	public List<GameObject> Extras;

	public string SceneNameParallax = "parallax";

	public AudioMixerSnapshot MixerSnapshotIngame;

	public AudioMixerSnapshot MixerSnapshotMenu;

	private bool isParallaxVisible;

	private ApiCluster apiCluster;

	private void Start()
	{
		Instance = this;
		// An empty or unassigned list falls back to every active UnityUIScreen found in the scene
		// at startup.
		if (Screens == null || Screens.Count == 0)
		{
			Screens = new List<UnityUIScreen>(FindObjectsOfType<UnityUIScreen>());
		}
		BindTriggers();
		StartFSM();
		StartTimeout();
		StartCoroutine(CoParallaxLoader());
		apiCluster = new ApiCluster(UKUnitySingletonManuallyCreated<ClientConfig>.Instance.UrlApiCluster, null);
		UKMessenger.AddListener<string>("client_custom", base.gameObject, delegate(string text)
		{
			// Any other "client_custom" text is ignored.
			if (text == "tutorial_stop")
			{
				fsm.NotifyTrigger(Trigger.TUTORIAL_FINISHED);
			}
		});
	}

	private void BindTriggers()
	{
		// Link forwards these error strings straight on to "popup.show".
		UKMessenger.Link<string>("session.register.error", base.gameObject, "popup.show");
		UKMessenger.Link<string>("session.logout.error", base.gameObject, "popup.show");
		// "session.login.error" has two listeners. This one shows the popup except during Steam
		// login, and the one further down always fires LOGIN_ERROR.
		UKMessenger.AddListener("session.login.error", base.gameObject, delegate(string text)
		{
			if (fsm.State != FSMOutOfGameMenu.State.LOGIN_STEAM)
			{
				UKMessenger.Broadcast("popup.show", text);
			}
		});
		UKMessenger.AddListener("gameserver.char_created", base.gameObject, delegate
		{
			fsm.NotifyTrigger(Trigger.CHAR_CREATED);
		});
		UKMessenger.AddListener("gameserver.loading_done", base.gameObject, delegate
		{
			fsm.NotifyTrigger(Trigger.LOADING_DONE);
		});
		UKMessenger.AddListener("gameserver.char_selected", base.gameObject, delegate
		{
			fsm.NotifyTrigger(Trigger.CHAR_SELECTED);
		});
		UKMessenger.AddListener("gameserver.connected", base.gameObject, delegate
		{
			fsm.NotifyTrigger(Trigger.GAMESERVER_CONNECTED);
		});
		UKMessenger.AddListener("gameserver.disconnected", base.gameObject, delegate
		{
			fsm.NotifyTrigger(Trigger.GAMESERVER_DISCONNECTED);
		});
		UKMessenger.AddListener("session.login.ok", base.gameObject, delegate
		{
			fsm.NotifyTrigger(Trigger.LOGIN_OK);
		});
		UKMessenger.AddListener("session.login.error", base.gameObject, delegate
		{
			fsm.NotifyTrigger(Trigger.LOGIN_ERROR);
		});
		UKMessenger.AddListener("session.register.ok", base.gameObject, delegate
		{
			fsm.NotifyTrigger(Trigger.REGISTER_OK);
		});
		UKMessenger.AddListener("gameserver.reconnected", base.gameObject, delegate
		{
			fsm.NotifyTrigger(Trigger.RECONNECTED);
		});
		UKMessenger.AddListener("session.logout.error", base.gameObject, delegate(string error)
		{
			fsm.NotifyTrigger(Trigger.SESSION_ERROR);
		});
	}

	private void StartTimeout()
	{
		// Schedules SPLASH_TIMEOUT for Timeout seconds later. ShowScreen schedules another one
		// after each screen it shows.
		Invoke("TriggerTimeout", Timeout);
	}

	private void TriggerTimeout()
	{
		fsm.NotifyTrigger(Trigger.SPLASH_TIMEOUT);
	}

	private void Update()
	{
		// Fires once in every frame in which any key went down.
		if (Input.anyKeyDown)
		{
			fsm.NotifyTrigger(Trigger.ANY_KEY);
		}
	}

	public override void DisconnectGameServer()
	{
		UKUnitySingletonManuallyCreated<Session>.Instance.Disconnect();
	}

	public override void ShowScreen()
	{
		if (Screens != null)
		{
			// Shows every screen whose State equals the current FSM state, in list order, so the
			// last match is the one shown last.
			foreach (UnityUIScreen screen in Screens)
			{
				if (screen.State == fsm.State)
				{
					UKUnitySingletonManuallyCreated<UnityUIScreenManager>.Instance.ShowScreen(screen);
					StartTimeout();
				}
			}
		}
	}

	public override void LogoutSession()
	{
		if (UKUnitySingletonManuallyCreated<Session>.Instance != null)
		{
			UKUnitySingletonManuallyCreated<Session>.Instance.Disconnect();
		}
		if (UKUnitySingletonManuallyCreated<NewSession>.Instance != null)
		{
			UKUnitySingletonManuallyCreated<NewSession>.Instance.Logout();
		}
	}

	public override bool IsDev()
	{
		return BuildInfo.IsDevOrElse();
	}

	public override bool IsMailCheckRequired()
	{
		return UKUnitySingletonManuallyCreated<ClientConfig>.Instance != null && UKUnitySingletonManuallyCreated<ClientConfig>.Instance.IsMailCheckRequired;
	}

	public override void QuitApplication()
	{
		Application.Quit();
	}

	public override bool IsAutoReconnectRunning()
	{
		return UKUnitySingletonManuallyCreated<Session>.Instance != null && UKUnitySingletonManuallyCreated<Session>.Instance.IsAutoReconnectRunning;
	}

	public void TriggerBack()
	{
		fsm.NotifyTrigger(Trigger.BACK);
	}

	public override bool IsUsingServerClusters()
	{
		return UKUnitySingletonManuallyCreated<ClientConfig>.Instance != null && UKUnitySingletonManuallyCreated<ClientConfig>.Instance.IsUsingServerClusters;
	}

	public void TriggerReleaseCharacter()
	{
		fsm.NotifyTrigger(Trigger.RELEASE_CHARACTER);
	}

	public override bool IsNewPlayer()
	{
		// Both checks must hold: playtime at login below 60, and an active server without
		// characters. A missing NewSession counts as not new.
		return UKUnitySingletonManuallyCreated<NewSession>.Instance != null && UKUnitySingletonManuallyCreated<NewSession>.Instance.PlaytimeOnLogin < 60 && UKUnitySingletonManuallyCreated<NewSession>.Instance.HasActiveServerWithoutCharacters;
	}

	public override bool IsSteam()
	{
		// Steam is used by default, even with no ClientConfig. It is turned off by UseSteam set to
		// false in the config or by a --no-steam command-line argument.
		if (UKUnitySingletonManuallyCreated<ClientConfig>.Instance != null && !UKUnitySingletonManuallyCreated<ClientConfig>.Instance.UseSteam)
		{
			return false;
		}
		if (UKCommandLineHelper.HasParameter(System.Environment.GetCommandLineArgs(), "--no-steam"))
		{
			return false;
		}
		return true;
	}

	public override void ShowMainNavigation()
	{
		MainNavigation.gameObject.SetActive(value: true);
	}

	public override void HideMainNavigation()
	{
		MainNavigation.gameObject.SetActive(value: false);
	}

	public override void HideActiveScreen()
	{
		UKUnitySingletonManuallyCreated<UnityUIScreenManager>.Instance.HideActiveScreen();
	}

	public override void ShowExtras()
	{
		if (Extras != null)
		{
			foreach (GameObject extra in Extras)
			{
				extra.SetActive(value: true);
			}
		}
	}

	public override void HideExtras()
	{
		if (Extras != null)
		{
			foreach (GameObject extra in Extras)
			{
				extra.SetActive(value: false);
			}
		}
	}

	public override void ActivateAutoSelectedCluster()
	{
		if (UKUnitySingletonManuallyCreated<NewSession>.Instance != null)
		{
			// Copies the automatically picked cluster into the cluster in use.
			UKUnitySingletonManuallyCreated<NewSession>.Instance.ClusterId = UKUnitySingletonManuallyCreated<NewSession>.Instance.AutoSelectedClusterId;
		}
	}

	public override void RefreshMainNavigation()
	{
		MainNavigation.SetState(fsm.State);
	}

	public override void LoginViaSteam()
	{
		UKUnitySingletonManuallyCreated<NewSession>.Instance.LoginViaSteam();
	}

	public override void SetAudioMixerToIngame()
	{
		UKUnitySingletonManuallyCreated<AudioMixerSnapshotFader>.Instance.FadeAndSetDefaultSnapshot(MixerSnapshotIngame);
	}

	public override void SetAudioMixerToMenu()
	{
		UKUnitySingletonManuallyCreated<AudioMixerSnapshotFader>.Instance.FadeAndSetDefaultSnapshot(MixerSnapshotMenu);
	}

	public override void StopLoadingIfNotFinished()
	{
		if (UKUnitySingletonManuallyCreated<Loader>.Instance != null)
		{
			UKUnitySingletonManuallyCreated<Loader>.Instance.CancelLoading();
		}
	}

	private IEnumerator CoParallaxLoader()
	{
		// Runs for the menu's whole lifetime and checks isParallaxVisible every frame.
		// ShowParallax and HideParallax only flip that flag.
		while (true)
		{
			if (!isParallaxVisible)
			{
				yield return null;
				continue;
			}
			// Loaded additively, so the menu scene stays loaded alongside it.
			AsyncOperation op = SceneManager.LoadSceneAsync(SceneNameParallax, LoadSceneMode.Additive);
			while (!op.isDone)
			{
				yield return null;
			}
			// If the parallax is hidden while still loading, the load finishes first, this loop
			// exits at once, and the scene is unloaded straight away.
			while (isParallaxVisible)
			{
				yield return null;
			}
			SceneManager.UnloadScene(SceneNameParallax);
			// Frees assets left unused after the unload, before waiting for the next show.
			yield return Resources.UnloadUnusedAssets();
		}
	}

	public override void ShowParallax()
	{
		isParallaxVisible = true;
	}

	public override void HideParallax()
	{
		isParallaxVisible = false;
	}

	public override void CheckForAutoSelectingCharacter()
	{
		StartCoroutine(CoCheckForAutoSelectingCharacter());
	}

	private IEnumerator CoCheckForAutoSelectingCharacter()
	{
		// Waits one second before checking.
		yield return new WaitForSeconds(1f);
		if (UKUnitySingletonManuallyCreated<NewSession>.Instance != null && !string.IsNullOrEmpty(UKUnitySingletonManuallyCreated<NewSession>.Instance.ClusterId) && apiCluster != null)
		{
			apiCluster.GetCharacters(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId, UKUnitySingletonManuallyCreated<NewSession>.Instance.ClusterId).Done(delegate(List<ApiClusterSync.Character> characters)
			{
				// Auto-selects only a single character that has played the tutorial and is not on
				// any server. Any other result leaves the menu where it is.
				if (characters.Count == 1 && characters[0].HasPlayedTutorial && string.IsNullOrEmpty(characters[0].CurrentServerId))
				{
					UKUnitySingletonManuallyCreated<NewSession>.Instance.ClusterCharacterId = characters[0].Id;
					fsm.NotifyTrigger(Trigger.SHOW_SERVERLIST);
				}
			});
		}
	}
}
