using System.Collections.Generic;
using System.Linq;
using Server;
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
            Make<Session>();
            Make<NewSession>();
            Make<DataServicePing>();
            Make<DataServiceServers>();
            var popup = Make<UnityUIPopupYesNo>();
            popup.Title = new GameObject("Title").AddComponent<TMPro.TextMeshProUGUI>();
            popup.Textbox = new GameObject("Text").AddComponent<TMPro.TextMeshProUGUI>();
            popup.ButtonYes = new GameObject("Yes").AddComponent<UnityEngine.UI.Button>();
            new GameObject("Label").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(popup.ButtonYes.transform);
            popup.ButtonNo = new GameObject("No").AddComponent<UnityEngine.UI.Button>();
            new GameObject("Label").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(popup.ButtonNo.transform);
            PlayerLoop.Step(0.02f);
            return popup;
        }

        /// <summary>The login form, filled in and clicked.</summary>
        static void LogInWithForm(string name, string password)
        {
            var form = new GameObject("Login").AddComponent<UnityUISessionLogin>();
            form.Username = new GameObject("Name").AddComponent<UnityEngine.UI.InputField>();
            form.Password = new GameObject("Password").AddComponent<UnityEngine.UI.InputField>();
            form.Username.text = name;
            form.Password.text = password;
            PlayerLoop.Step(0.02f);
            form.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        }

        /// <summary>Records each broadcast of the messages.</summary>
        static List<string> Heard(params string[] messages)
        {
            var heard = new List<string>();
            var owner = new GameObject("Listener");
            foreach (var message in messages)
            {
                var m = message;
                UKMessenger.AddListener(m, owner, () => heard.Add(m));
            }
            return heard;
        }

        [Fact]
        public void J01_LoginFormSignsInAndLoadsTheAccountState()
        {
            LoginScene();
            SignedUp("alice");
            var heard = Heard("session.login.ok");

            LogInWithForm("alice", Password);
            StepUntil(() => heard.Count > 0);

            var session = NewSession.Instance;
            Assert.Equal("alice", session.Username);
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
            state.Change("alice", a => a.FreeUntilTs = RestState.Now() - 60);

            LogInWithForm("alice", Password);
            StepUntil(() => popup.GetOpenId() != null);

            Assert.Equal("time-exceeded", popup.GetOpenId());
            Assert.Null(NewSession.Instance.SessionId);
            popup.ButtonYes.onClick.Invoke();
            Assert.Equal(ClientConfig.Instance.StoreUrl, Application.OpenedUrls.Last());
            Assert.False(NewSession.Instance.IsInProgress);
        }

        [Fact]
        public void J02_SteamLoginEndsInSteamNotAvailable()
        {
            LoginScene();
            var errors = new List<string>();
            UKMessenger.AddListener<string>("session.login.error", new GameObject("Listener"), e => errors.Add(e));

            NewSession.Instance.LoginViaSteam();
            StepUntil(() => errors.Count > 0);

            Assert.Equal("steam not available", errors.Single());
            Assert.False(NewSession.Instance.IsInProgress);
        }

        [Fact]
        public void J03_RegisterFormRefusesMismatchedPasswordsAndASignupReachesTheRegisterState()
        {
            LoginScene();
            state.AddRegistrationKey("k1");
            var popups = new List<string>();
            UKMessenger.AddListener<string>("popup.show", new GameObject("Listener"), text => popups.Add(text));
            var heard = Heard("session.register.ok", "session.login.ok");
            var form = new GameObject("Register").AddComponent<UnityUISessionRegister>();
            form.Register = form.gameObject.AddComponent<UnityEngine.UI.Button>();
            form.Username = new GameObject("Name").AddComponent<UnityEngine.UI.InputField>();
            form.Password = new GameObject("Password").AddComponent<UnityEngine.UI.InputField>();
            form.PasswordAgain = new GameObject("Again").AddComponent<UnityEngine.UI.InputField>();
            form.Key = new GameObject("Key").AddComponent<UnityEngine.UI.InputField>();
            PlayerLoop.Step(0.02f);
            form.Username.text = "bob";
            form.Password.text = Password;
            form.PasswordAgain.text = Password + "x";
            form.Key.text = "k1";

            form.Register.onClick.Invoke();
            Assert.Equal("Signup failed. Your passwords do not match.", popups.Single());

            form.PasswordAgain.text = Password;
            form.Register.onClick.Invoke();
            StepUntil(() => heard.Count > 0);
            Assert.Equal(new[] { "session.register.ok" }, heard);  // what the menu's REGISTER state waits for
            Assert.NotNull(NewSession.Instance.SessionId);
        }

        [Fact]
        public void J06_LogoutForgetsTheSession()
        {
            LoginScene();
            SignedUp("alice");
            var heard = Heard("session.login.ok", "session.logout.ok");
            LogInWithForm("alice", Password);
            StepUntil(() => heard.Count > 0);

            NewSession.Instance.Logout();

            Assert.Null(NewSession.Instance.SessionId);
            Assert.Equal(new[] { "session.login.ok", "session.logout.ok" }, heard);
        }
    }
}
