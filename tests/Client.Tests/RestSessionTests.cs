using System;
using System.Collections.Generic;
using System.Linq;
using Server;
using TalGame.Common.Api;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The REST jobs through NewSession and the menu's forms (login, Steam login, sign-up, logout,
    /// the buy offer after the free period). Waits for NewSession to compile: it shares a cycle
    /// with Game, Session and the in-game state classes (LocalControlled, InputReader, ...).
    /// </summary>
    public partial class RestTests
    {
        /// <summary>
        /// The login scene: the singletons NewSession's sign-in uses (Session, the server list and
        /// ping services) and the yes/no popup it opens to sell the game.
        /// </summary>
        static UnityUIPopupYesNo LoginScene()
        {
            Scene();  // ClientConfig first: DataServiceServers takes the server list URL at its start
            // Session, NewSession and the ping and server-list services are the singletons
            // NewSession's sign-in uses. They are made after Scene's REST APIs.
            Make<Session>();
            Make<NewSession>();
            Make<DataServicePing>();
            Make<DataServiceServers>();
            var popup = Make<UnityUIPopupYesNo>();
            // The popup's fields are filled in by hand with bare objects; each button gets a child
            // named Label with its own text.
            popup.Title = new GameObject("Title").AddComponent<TMPro.TextMeshProUGUI>();
            popup.Textbox = new GameObject("Text").AddComponent<TMPro.TextMeshProUGUI>();
            popup.ButtonYes = new GameObject("Yes").AddComponent<UnityEngine.UI.Button>();
            new GameObject("Label").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(popup.ButtonYes.transform);
            popup.ButtonNo = new GameObject("No").AddComponent<UnityEngine.UI.Button>();
            new GameObject("Label").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(popup.ButtonNo.transform);
            // One step lets all the new components start before a test uses them.
            PlayerLoop.Step(0.02f);
            return popup;
        }

        /// <summary>The login form, filled in and clicked.</summary>
        static void LogInWithForm(string name, string password)
        {
            // No Button is added here: the click below relies on the login component's object
            // already having one.
            var form = new GameObject("Login").AddComponent<UnityUISessionLogin>();
            form.Username = new GameObject("Name").AddComponent<UnityEngine.UI.InputField>();
            form.Password = new GameObject("Password").AddComponent<UnityEngine.UI.InputField>();
            form.Username.text = name;
            form.Password.text = password;
            // Stepped once after the texts are set, so the form has started before the click.
            PlayerLoop.Step(0.02f);
            // The click handler runs at once; the REST call it starts finishes over later steps.
            form.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        }

        /// <summary>Records each broadcast of the messages.</summary>
        static List<string> Heard(params string[] messages)
        {
            var heard = new List<string>();
            // One owner object holds all the listeners.
            var owner = new GameObject("Listener");
            foreach (var message in messages)
            {
                var m = message;
                // Each listener adds its own message name, so the list keeps the order in which
                // the broadcasts came.
                UKMessenger.AddListener(m, owner, () => heard.Add(m));
            }
            return heard;
        }

        [Fact]
        public void LoginFormSignsInAndLoadsTheAccountState()
        {
            LoginScene();
            SignedUp("alice");
            var heard = Heard("session.login.ok");

            LogInWithForm("alice", Password);
            // The login.ok broadcast marks that the sign-in finished.
            StepUntil(() => heard.Count > 0);

            var session = NewSession.Instance;
            Assert.Equal("alice", session.Username);
            // The session id NewSession got is the one the Session singleton holds too.
            Assert.Equal(session.SessionId, Session.Instance.SessionId);
            Assert.False(session.OwnsGame || session.IsVip || session.HasMail);
            Assert.Equal("local", session.AutoSelectedClusterId);
            Assert.True(session.HasActiveServerWithoutCharacters);
        }

        [Fact]
        public void LoginAfterTheFreePeriodOffersTheGameToBuyInsteadOfSigningIn()
        {
            var popup = LoginScene();
            SignedUp("alice");
            // The free period ended 60 before RestState.Now().
            state.Change("alice", a => a.FreeUntilTs = RestState.Now() - 60);

            LogInWithForm("alice", Password);
            // The sign-in ends by opening the yes/no popup rather than broadcasting login.ok.
            StepUntil(() => popup.GetOpenId() != null);

            Assert.Equal("time-exceeded", popup.GetOpenId());
            // No session is kept when the game is offered instead.
            Assert.True(string.IsNullOrEmpty(NewSession.Instance.SessionId));
            // Yes opens the store URL, and the sign-in is no longer in progress afterwards.
            popup.ButtonYes.onClick.Invoke();
            Assert.Equal(ClientConfig.Instance.StoreUrl, Application.OpenedUrls.Last());
            Assert.False(NewSession.Instance.IsInProgress);
        }

        /// <summary>
        /// With USE_STEAM on and a Steam user signed in (STEAM_USER), a key on the splash goes to
        /// the Steam login: a Steam user linked to an account ends in the character menu, an
        /// unlinked one is told so in a popup, and one whose account's free period ended is offered
        /// the game to buy.
        /// </summary>
        [Fact]
        public void SteamLoginFromTheStartSignsInALinkedSteamUserOnly()
        {
            // Each account gets its own key, a character and a linked Steam name
            // "<name>_on_steam". Only "late" has its free period over.
            foreach (var name in new[] { "alice", "late" })
            {
                state.AddRegistrationKey("key-" + name);
                state.CreateCharacter(state.Signup(name, Password, "key-" + name), "local", new ApiClusterSync.CharacterCreation { Name = name + "s_hero" });
                state.LinkSteamUser(name + "_on_steam", name);
            }
            state.Change("late", a => a.FreeUntilTs = RestState.Now() - 60);
            // The two variables are saved here and restored in finally; a null restores them as
            // unset.
            var before = new[] { Environment.GetEnvironmentVariable("USE_STEAM"), Environment.GetEnvironmentVariable("STEAM_USER") };
            Environment.SetEnvironmentVariable("USE_STEAM", "true");
            try
            {
                foreach (var steamUser in new[] { "stranger", "late_on_steam", "alice_on_steam" })
                {
                    Environment.SetEnvironmentVariable("STEAM_USER", steamUser);
                    // Each Steam user gets a fresh loop and a fresh boot, so nothing from the
                    // previous pass is left.
                    PlayerLoop.Reset();
                    Player.Program.PointAt(rest.Prefix);
                    Player.Program.Boot();
                    StepUntil(() => Player.Terminal.MenuState == "SPLASH" && Time.time > 1.5f);
                    Player.Terminal.Lines.Enqueue("key Space");
                    StepUntil(() => Player.Terminal.MenuState != "SPLASH");
                    Assert.Equal("LOGIN_STEAM", Player.Terminal.MenuState);
                    var popup = UnityUIPopup.Instance.gameObject;
                    // popup is taken before the wait. The wait ends on the first of three
                    // outcomes: the state leaves LOGIN_STEAM, the plain popup shows, or the yes/no
                    // popup opens.
                    StepUntil(() => Player.Terminal.MenuState != "LOGIN_STEAM" || popup.activeInHierarchy || UnityUIPopupYesNo.Instance.GetOpenId() != null);
                    if (steamUser == "alice_on_steam")
                    {
                        StepUntil(() => Player.Terminal.MenuState == "MAIN_CHAR");
                        Assert.Equal("alice_on_steam", NewSession.Instance.Username);
                        // under Steam the server list has Quit, which quits the program
                        Player.Terminal.Lines.Enqueue("click Play");
                        Player.Terminal.Lines.Enqueue("click Quit");
                        // Quit from the server list asks the application to quit, and the menu is
                        // back at SPLASH.
                        StepUntil(() => Application.QuitRequested);
                        Assert.Equal("SPLASH", Player.Terminal.MenuState);
                        continue;
                    }
                    // The stranger and the late account both end without a session.
                    Assert.True(string.IsNullOrEmpty(NewSession.Instance.SessionId));
                    if (steamUser == "stranger")
                    {
                        Assert.Contains("not linked", string.Join(" ", popup.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(it => it.text)));
                    }
                    else
                    {
                        Assert.Equal("time-exceeded", UnityUIPopupYesNo.Instance.GetOpenId());
                    }
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("USE_STEAM", before[0]);
                Environment.SetEnvironmentVariable("STEAM_USER", before[1]);
                // Clears the program's REST prefix and resets the loop for the next test.
                Player.Program.PointAt(null);
                PlayerLoop.Reset();
            }
        }

        [Fact]
        public void RegisterFormRefusesMismatchedPasswordsAndASignupReachesTheRegisterState()
        {
            LoginScene();
            state.AddRegistrationKey("k1");
            var popups = new List<string>();
            // Collects the text of every popup.show broadcast.
            UKMessenger.AddListener<string>("popup.show", new GameObject("Listener"), text => popups.Add(text));
            var heard = Heard("session.register.ok", "session.login.ok");
            var form = new GameObject("Register").AddComponent<UnityUISessionRegister>();
            // The Register button is added explicitly here, unlike the login form's.
            form.Register = form.gameObject.AddComponent<UnityEngine.UI.Button>();
            form.Username = new GameObject("Name").AddComponent<UnityEngine.UI.InputField>();
            form.Password = new GameObject("Password").AddComponent<UnityEngine.UI.InputField>();
            form.PasswordAgain = new GameObject("Again").AddComponent<UnityEngine.UI.InputField>();
            form.Key = new GameObject("Key").AddComponent<UnityEngine.UI.InputField>();
            PlayerLoop.Step(0.02f);
            form.Username.text = "bob";
            form.Password.text = Password;
            // The repeated password differs by one trailing character.
            form.PasswordAgain.text = Password + "x";
            form.Key.text = "k1";

            form.Register.onClick.Invoke();
            // Asserted without stepping: the mismatch is refused inside the click, with exactly
            // one popup and no REST call.
            Assert.Equal("Signup failed. Your passwords do not match.", popups.Single());

            form.PasswordAgain.text = Password;
            form.Register.onClick.Invoke();
            StepUntil(() => heard.Count > 0);
            // Only register.ok is heard and no login.ok follows.
            Assert.Equal(new[] { "session.register.ok" }, heard);  // what the menu's REGISTER state waits for
            Assert.NotNull(NewSession.Instance.SessionId);
        }

        [Fact]
        public void LogoutForgetsTheSession()
        {
            LoginScene();
            SignedUp("alice");
            var heard = Heard("session.login.ok", "session.logout.ok");
            LogInWithForm("alice", Password);
            StepUntil(() => heard.Count > 0);

            // Asserted right after the call without stepping, so the id is cleared and logout.ok
            // broadcast during Logout itself.
            NewSession.Instance.Logout();

            Assert.True(string.IsNullOrEmpty(NewSession.Instance.SessionId));
            Assert.Equal(new[] { "session.login.ok", "session.logout.ok" }, heard);
        }
    }
}
