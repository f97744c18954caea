/*
 * Holds the player's account session and drives password login, Steam login, signup, logout and
 * server connection for the client. Login, LoginViaSteam and Register set isInProgress and start a
 * coroutine that waits on an AccountRestApi promise. On success that promise stores SessionId,
 * copies it into the Session singleton, and calls PromGetBasicData, which fills the account flags
 * one request after another. Outcomes reach the rest of the client as UKMessenger broadcasts such
 * as session.login.ok or session.login.error, not as return values. Server switching goes through
 * NextConnect and Connect, with Start polling every frame to run a connect that had to wait for
 * the Game to disconnect.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Promises;
using PrilaRia;
using TalGame.Common;
using TalGame.Common.Api;
using TalGameCommon.Utils;
using UnityEngine;

public class NewSession : UKUnitySingletonManuallyCreated<NewSession>
{
    private static readonly ILog log = LogManager.GetLogger(typeof(NewSession));

    /// <summary>
    /// Null means logged out: IsLoggedIn tests it and Logout clears it, while each successful login
    /// or signup overwrites it and copies it into the Session singleton.
    /// </summary>
    public string SessionId;
    public string Username;
    public bool IsVip;
    public bool IsAdminCharacter;
    public bool OwnsGame;
    public bool HasMail;
    public string ClusterId;
    public string ClusterCharacterId;
    public string ServerId;
    public string ServerName;
    public string LastSelectedCharacterId;
    /// <summary>
    /// Set by Login, LoginViaSteam and Register before their coroutine starts, and cleared on each
    /// failure branch or after the post-login delay; while it is true, further login, signup and
    /// logout calls are ignored.
    /// </summary>
    private bool isInProgress;
    /// <summary>
    /// Set by Buy so that OnApplicationFocus re-queries OwnsGame when the player comes back from
    /// the store page; nothing in this class sets it back to false.
    /// </summary>
    private bool recentlyBuyClicked;
    public int PlaytimeOnLogin;
    public bool HasActiveServerWithoutCharacters;
    public string AutoSelectedClusterId;
    /// <summary>
    /// Seconds between PromGetBasicData resolving and the ok broadcast; isInProgress stays true for
    /// this whole wait, so the default of 3 blocks new login attempts for three seconds after a
    /// success.
    /// </summary>
    public float AfterLoginWaitingTime = 3f;

    private IEnumerator Start()
    {
        // An open.buy message opens the store page just like the buy popup does, and client_custom
        // only ever sets IsAdminCharacter to true, so nothing here turns it off again once it
        // makes IsDevStuffEnabled return true.
        UKMessenger.AddListener("open.buy", gameObject, (UKCallback)Buy);
        UKMessenger.AddListener<string>("client_custom", gameObject, (arg) => {
            if (arg == "is_admin_character")
            {
                IsAdminCharacter = true;
            }
        });


        // Runs every frame for the life of the object. A connection requested through NextConnect
        // while a game connection was active is started here once Game reports Disconnected.
        while (true)
        {
            if (Game.Instance == null || Game.Instance.State == GameState.Disconnected)
            {
                if (!string.IsNullOrEmpty(nextServerAddress) && !string.IsNullOrEmpty(nextServerApplicationName))
                {
                    // The pending values are copied and cleared before Connect so the request runs
                    // once, since Connect only connects after an asynchronous name lookup and the
                    // next frame could still see Disconnected.
                    var address = nextServerAddress;
                    var appId = nextServerApplicationName;
                    nextServerAddress = null;
                    nextServerApplicationName = null;
                    Connect(address, appId);
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Builds a key from the current server application name and the last chosen character, e.g.
    /// application eu1 and character 42 give sc_eu1_42; with no Game instance the middle part is
    /// empty, giving sc__42.
    /// </summary>
    public string UniqueServerCharacterId()
    {
        return $"sc_{(Game.Instance != null ? Game.Instance.ServerApplicationName : "")}_{LastSelectedCharacterId}";
    }

    private IEnumerator CoLoginViaSteam()
    {
        if (SteamManager.Initialized)
        {

            var session = this;
            var steamId = Steamworks.SteamUser.GetSteamID();
            if (log.IsInfoEnabled) log.InfoFormat("login via steam id {0}", steamId);

            // Steam writes the ticket into this 512-byte buffer and reports the used length in
            // steamAuthLength; an invalid handle aborts the login with an error broadcast.
            byte[] steamAuthToken = new byte[512];
            uint steamAuthLength = 0;

            var authSession = Steamworks.SteamUser.GetAuthSessionTicket(steamAuthToken, 512, out steamAuthLength);
            if (authSession.Equals(Steamworks.HAuthTicket.Invalid))
            {
                isInProgress = false;
                UKMessenger.Broadcast<string>("session.login.error", "failed to get session ticket");
                yield break;
            }

            // Only the first steamAuthLength bytes are hex-encoded; BitConverter yields
            // dash-separated pairs, so bytes 0x0A and 0xFF become 0A-FF and then 0AFF once the
            // dashes are removed.
            var token = System.BitConverter.ToString(steamAuthToken.ToArray().Take((int)steamAuthLength).ToArray()).Replace("-", string.Empty);

            var p = UKUnitySingletonManuallyCreated<AccountRestApi>.Instance.LoginViaSteam(token);

            var _ = p
                .Done(sessionId => {
                    Tracking.Track("/login", "");

                    session.SessionId = sessionId;
                    session.Username = Steamworks.SteamFriends.GetPersonaName();
                    UKUnitySingletonManuallyCreated<Session>.Instance.SessionId = session.SessionId;
                    Tracking.TrackCustom("/custom/login");

                    // Login counts as complete only once PromGetBasicData resolves; isInProgress
                    // stays true until the delayed broadcast coroutine or the failure branch
                    // clears it.
                    var pr = session.PromGetBasicData();
                    pr
                        .Done(() => {
                            session.StartCoroutine(session.CoWaitAndBroadcastAndStopBeingInProgress(AfterLoginWaitingTime, "session.login.ok"));
                        })
                        .Fail(() => {
                            session.isInProgress = false;
                            UKMessenger.Broadcast<string>("session.login.error", Tr._("ERROR.LOGIN_FAILED", Tr._(pr.ErrorMessage)));
                        });
                })
                .Fail(() => {
                    // Each failure clears isInProgress first so the user can retry; error code 402
                    // opens the buy popup, 406 shows the translated server message as a plain
                    // popup, and any other code becomes a session.login.error broadcast.
                    isInProgress = false;
                    if (p.ErrorCode == 402)
                    {
                        ShowBuyPopup();
                    }
                    else if (p.ErrorCode == 406)
                    {
                        UKMessenger.Broadcast<string>("popup.show", Tr._(p.ErrorMessage));
                    }
                    else
                    {
                        UKMessenger.Broadcast<string>("session.login.error", Tr._("ERROR.LOGIN_FAILED", Tr._(p.ErrorMessage)));
                    }
                });

            // The coroutine waits only for the login promise itself; the basic-data requests
            // started in its Done handler carry on after the coroutine ends.
            yield return StartCoroutine(CoroutineTools.CoWaitForPromise(p));
        }
        else
        {
            // Without an initialised SteamManager no request is made and the in-progress flag is
            // released at once.
            isInProgress = false;
            UKMessenger.Broadcast<string>("session.login.error", "steam not available");
        }
    }

    /// <summary>
    /// Same flow as the Steam path but with username and password and no separate 406 branch: any
    /// failure other than 402 is reported as session.login.error.
    /// </summary>
    private IEnumerator CoLogin(string username, string password)
    {
        if (log.IsInfoEnabled) log.InfoFormat("login via username {0}", username);

        var p = UKUnitySingletonManuallyCreated<AccountRestApi>.Instance.Login(username, password);

        var session = this;

        var _ = p
            .Done(sessionId => {
                Tracking.Track("/login", "");

                session.SessionId = sessionId;
                session.Username = username;
                UKUnitySingletonManuallyCreated<Session>.Instance.SessionId = session.SessionId;
                Tracking.TrackCustom("/custom/login");

                var pr = session.PromGetBasicData();
                pr
                    .Done(() => {
                        session.StartCoroutine(session.CoWaitAndBroadcastAndStopBeingInProgress(AfterLoginWaitingTime, "session.login.ok"));
                    })
                    .Fail(() => {
                        session.isInProgress = false;
                        UKMessenger.Broadcast<string>("session.login.error", Tr._("ERROR.LOGIN_FAILED", Tr._(pr.ErrorMessage)));
                    });
            })
            .Fail(() => {
                isInProgress = false;
                if (p.ErrorCode == 402)
                {
                    ShowBuyPopup();
                }
                else
                {
                    UKMessenger.Broadcast<string>("session.login.error", Tr._("ERROR.LOGIN_FAILED", Tr._(p.ErrorMessage)));
                }
            });

        yield return StartCoroutine(CoroutineTools.CoWaitForPromise(p));
    }

    /// <summary>
    /// While another login or signup is running, a call here is dropped silently with no broadcast.
    /// </summary>
    public void LoginViaSteam()
    {
        if (!IsInProgress)
        {
            isInProgress = true;
            StartCoroutine(CoLoginViaSteam());
        }
    }

    public void Login(string username, string password)
    {
        if (!IsInProgress)
        {
            isInProgress = true;
            StartCoroutine(CoLogin(username, password));
        }
    }

    /// <summary>
    /// Runs after PromGetBasicData succeeds; the flag is cleared just before the broadcast, so
    /// listeners receive the ok message only when the session already accepts new requests.
    /// </summary>
    private IEnumerator CoWaitAndBroadcastAndStopBeingInProgress(float timeout, string message)
    {
        yield return new WaitForSeconds(timeout);
        isInProgress = false;
        UKMessenger.Broadcast(message);
    }

    /// <summary>
    /// Requests run strictly one after another: VIP status, email, game ownership, playtime,
    /// cluster list, server list and finally the characters of the chosen cluster; a failure
    /// anywhere in the chain rejects the returned Deferred.
    /// </summary>
    private Deferred PromGetBasicData()
    {
        var d = new Deferred();
        // Only these three are reset up front; HasMail, OwnsGame and PlaytimeOnLogin keep their
        // previous values until their own request succeeds.
        AutoSelectedClusterId = null;
        HasActiveServerWithoutCharacters = false;
        IsVip = false;

        var session = this;
        UKUnitySingletonManuallyCreated<AccountRestApi>.Instance.IsVip(SessionId)
            .Done(isVip => {
                IsVip = isVip;

                UKUnitySingletonManuallyCreated<EmailRestApi>.Instance.HasEmail(session.SessionId)
                    .Done(hasMail => {
                        session.HasMail = hasMail;

                        UKUnitySingletonManuallyCreated<AccountRestApi>.Instance.OwnsGame(session.SessionId)
                            .Done(ownsGame => {
                                session.OwnsGame = ownsGame;

                                UKUnitySingletonManuallyCreated<AccountRestApi>.Instance.GetPlaytimeInSec(session.SessionId)
                                    .Done(playtime => {
                                        PlaytimeOnLogin = playtime;

                                        var config = UKUnitySingletonManuallyCreated<ClientConfig>.Instance;
                                        var apiCluster = new ApiCluster(config.UrlApiCluster);
                                        apiCluster
                                            .GetClusters()
                                            .Done(clusters => {
                                                UKUnitySingletonManuallyCreated<DataServiceServers>.Instance
                                                    .GetServers(false, true)
                                                    .Done(servers => {
                                                        // Picks the first cluster that has at least one
                                                        // returned server and whose Group equals
                                                        // ClientConfig.ClusterGroup; for A (right group, no
                                                        // server), B (right group, one server) and C (other
                                                        // group) it picks B.
                                                        var clusterWithAtleastOneServer = clusters
                                                            .Where(it => servers.Any(s => s.ClusterId == it.Id))
                                                            .FirstOrDefault(it => it.Group == config.ClusterGroup);

                                                        // With no matching cluster the Deferred still
                                                        // resolves, leaving AutoSelectedClusterId null.
                                                        if (clusterWithAtleastOneServer == null)
                                                        {
                                                            session.HasActiveServerWithoutCharacters = false;
                                                            d.Resolve();
                                                        }
                                                        else
                                                        {
                                                            apiCluster
                                                                .GetCharacters(session.SessionId, clusterWithAtleastOneServer.Id)
                                                                .Done(characters => {
                                                                    // AutoSelectedClusterId is set only after the
                                                                    // character list arrives, and
                                                                    // HasActiveServerWithoutCharacters is true exactly
                                                                    // when that list is empty.
                                                                    session.AutoSelectedClusterId = clusterWithAtleastOneServer.Id;
                                                                    session.HasActiveServerWithoutCharacters = characters.Count == 0;
                                                                    d.Resolve();
                                                                })
                                                                .Fail(() => { d.Reject(); });
                                                        }
                                                    })
                                                    .Fail(() => { d.Reject(); });
                                            })
                                            .Fail(() => { d.Reject(); });
                                    })
                                    .Fail(() => { d.Reject(); });
                            })
                            .Fail(() => { d.Reject(); });
                    })
                    .Fail(() => { d.Reject(); });
            })
            .Fail(() => { d.Reject(); });

        return d;
    }

    /// <summary>
    /// Follows the login flow but broadcasts session.register.ok on success; a failure of the
    /// signup request itself is sent as session.register.error.
    /// </summary>
    private IEnumerator CoRegister(string username, string password, string key)
    {
        if (log.IsInfoEnabled) log.InfoFormat("register with username {0}", username);

        var p = UKUnitySingletonManuallyCreated<AccountRestApi>.Instance.Signup(username, password, key);
        var session = this;

        var _ = p
            .Done(sessionId => {
                Tracking.Track("/signup", "");

                session.SessionId = sessionId;
                session.Username = username;
                UKUnitySingletonManuallyCreated<Session>.Instance.SessionId = session.SessionId;
                Tracking.TrackCustom("/custom/signup");

                var pr = session.PromGetBasicData();
                pr
                    .Done(() => {
                        session.StartCoroutine(session.CoWaitAndBroadcastAndStopBeingInProgress(AfterLoginWaitingTime, "session.register.ok"));
                    })
                    .Fail(() => {
                        session.isInProgress = false;
                        UKMessenger.Broadcast<string>("session.login.error", Tr._("ERROR.SIGNUP_FAILED", Tr._(pr.ErrorMessage)));
                    });
            })
            .Fail(() => {
                isInProgress = false;
                UKMessenger.Broadcast<string>("session.register.error", Tr._("ERROR.SIGNUP_FAILED", Tr._(p.ErrorMessage)));
            });

        yield return StartCoroutine(CoroutineTools.CoWaitForPromise(p));
    }

    public void Register(string username, string password, string key)
    {
        // Validation runs before the in-progress check, so an invalid account name is reported
        // through session.register.error even while another request is running, and no request is
        // sent.
        var accountNameValidator = TalGame.Common.Validators.DefaultValidators.AccountName;
        try
        {
            accountNameValidator.Validate(username);
        }
        catch (TalGame.Common.Validators.ValidatorException e)
        {
            UKMessenger.Broadcast<string>("session.register.error", e.Message);
            return;
        }

        if (!IsInProgress)
        {
            isInProgress = true;
            StartCoroutine(CoRegister(username, password, key));
        }
    }

    /// <summary>
    /// Passes straight through to AccountRestApi without touching isInProgress or any session
    /// field.
    /// </summary>
    public Deferred PromResetPassword(string username)
    {
        return UKUnitySingletonManuallyCreated<AccountRestApi>.Instance.ResetPassword(username);
    }

    public void Logout()
    {
        if (log.IsInfoEnabled) log.InfoFormat("logout");
        // While a login or signup is running, logout is ignored with no broadcast.
        if (!IsInProgress)
        {
            Tracking.Track("/logout", "");

            SessionId = null;
            UKMessenger.Broadcast("session.logout.ok");
        }
    }

    public bool IsInProgress
    {
        get { return isInProgress; }
    }

    public bool IsLoggedIn
    {
        get { return SessionId != null; }
    }

    public static bool IsDevStuffEnabled()
    {
        // When --enable-dev is on the command line, this method returns true, whatever the build
        // or admin flag says.
        if (UKCommandLineHelper.HasParameter(System.Environment.GetCommandLineArgs(), "--enable-dev"))
        {
            return true;
        }

        // Otherwise true for builds that BuildInfo.IsDevOrElse accepts, or once a client_custom
        // message has marked the character as admin; with no NewSession instance only the build
        // check counts.
        return BuildInfo.IsDevOrElse() || (NewSession.Instance != null && NewSession.Instance.IsAdminCharacter);

    }

    /// <summary>
    /// Pending connection target stored by NextConnect; the Start loop acts only when both are
    /// non-empty, and a later NextConnect overwrites an earlier one.
    /// </summary>
    private string nextServerAddress;
    private string nextServerApplicationName;

    /// <summary>
    /// Connects at once when there is no Game or it is disconnected; otherwise it only stores the
    /// target for the Start loop, which connects after the current connection reports Disconnected.
    /// </summary>
    public void NextConnect(string address, string appid)
    {
        if (Game.Instance == null || Game.Instance.State == GameState.Disconnected)
        {
            Connect(address, appid);
            return;
        }

        nextServerAddress = address;
        nextServerApplicationName = appid;
    }

    public void Connect(string address, string appid)
    {
        if (log.IsInfoEnabled) log.InfoFormat("connection to server {0}/{1}", address, appid);

        // Without a Game instance nothing is changed, so a connect requested while no Game exists
        // has no effect.
        if (Game.Instance == null) return;

        // The old connection is closed and the new target stored before the name lookup, so a
        // failed lookup leaves the Game disconnected with the new address set and only an error
        // logged.
        Game.Instance.Disconnect();

        Game.Instance.ServerAddress = address;
        Game.Instance.ServerApplicationName = appid;
        ServerId = appid;

        // Game.Connect runs only after the server name is known; if DataServiceServers has no
        // instance, no connection is started at all.
        if (DataServiceServers.Instance != null)
        {
            DataServiceServers.Instance
                .GetServerNameByAppId(appid)
                .Done(s => {
                    ServerName = s;
                    Game.Instance.Connect();
                })
                .Fail(() => { Debug.LogErrorFormat("failed to connect to appid {0}", appid); });
        }

    }

    /// <summary>
    /// Shown for login failures with code 402; choosing yes opens the store through Buy, cancel
    /// does nothing.
    /// </summary>
    private void ShowBuyPopup()
    {
        UnityUIPopupYesNo.Instance.Open("time-exceeded",
            Tr._("MENU.BUY_TITLE"),
            Tr._("ERROR.TEST_TIME_EXCEEDED_NEED_TO_BUY"),
            Tr._("MENU.BUY_YES"),
            Tr._("MENU.CANCEL"),
            () => {
                Buy();
            }, null);
    }

    /// <seealso cref="UKMessenger.AddListener(string,UnityEngine.GameObject,UKCallback)"/>
    public void Buy()
    {
        // The flag is set before the store page opens so that the next focus gain triggers an
        // ownership check.
        recentlyBuyClicked = true;
        Application.OpenURL(UKUnitySingletonManuallyCreated<ClientConfig>.Instance.StoreUrl);
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        // OwnsGame is re-fetched on focus gain once Buy has been called; HasMail is re-fetched on
        // every focus change, gained or lost, using whatever SessionId is current at the time,
        // null included.
        if (hasFocus && recentlyBuyClicked)
        {
            recentlyBuyClicked = true;
            UKUnitySingletonManuallyCreated<AccountRestApi>.Instance.OwnsGame(SessionId)
                .Done(ownsGame => {
                    OwnsGame = ownsGame;
                });
        }

        UKUnitySingletonManuallyCreated<EmailRestApi>.Instance.HasEmail(SessionId)
            .Done(hasMail => {
                HasMail = hasMail;
            });
    }

	/// <summary>
	/// consome o evento de login de steam e faz o login
	/// </summary>
	private void HandleSteamLogin(string sessionId)
	{
		// Performs the same success steps as CoLoginViaSteam for an already obtained session id,
		// including the PromGetBasicData call and the delayed session.login.ok broadcast.
		Tracking.Track("/login", "");

		this.SessionId = sessionId;
		this.Username = Steamworks.SteamFriends.GetPersonaName();
		UKUnitySingletonManuallyCreated<Session>.Instance.SessionId = this.SessionId;
		Tracking.TrackCustom("/custom/login");

		var pr = this.PromGetBasicData();
		pr
			.Done(() => {
				this.StartCoroutine(this.CoWaitAndBroadcastAndStopBeingInProgress(AfterLoginWaitingTime, "session.login.ok"));
			})
			.Fail(() => {
				this.isInProgress = false;
				UKMessenger.Broadcast<string>("session.login.error", Tr._("ERROR.LOGIN_FAILED", Tr._(pr.ErrorMessage)));
			});
	}



}
