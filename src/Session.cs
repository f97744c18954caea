using UnityEngine;
using System.Collections;
using PrilaRia;
using System.Collections.Generic;
using TalGameCommon.Game.Helpers;
using ExitGames.Client.Photon;
using TalGameCommon.Data;

public class Session : UKUnitySingletonManuallyCreated<Session> {


	public string Username;
	public string Password;
	public string PasswordRepetition;
	public string RegistrationKey;

	// auth
	public string SessionId;
	public string LastSelectedCharacterId;
	public bool AutomaticallyConnectIntoTheGame;


	public void Login() {
		AuthState.Instance.SendLogin(Game.Instance, SessionId);
	}

	public void Signup(){
		if (string.IsNullOrEmpty(Username))	{
			GameListener.Instance.LogError(Game.Instance, "Please enter a user name.");
			return;
		}

		if (string.IsNullOrEmpty(Password) && string.IsNullOrEmpty(PasswordRepetition)) {
			GameListener.Instance.LogError(Game.Instance, "Please enter a password.");
			return;
		}

		if (Password != PasswordRepetition)	{
			GameListener.Instance.LogError(Game.Instance, "Passwords don't match!");
			return;
		}

		if (Password == PasswordRepetition && Username != null) {
			AuthState.Instance.SendSignup(Game.Instance, Username, Password, Username, RegistrationKey);
		}
	}

	public void Connect() {
		AutomaticallyConnectIntoTheGame = false;
		Game.Instance.Connect();
	}

	public void Disconnect() {
		AutomaticallyConnectIntoTheGame = false;
		Game.Instance.Disconnect();
	}

	public void Quit() {
		AutomaticallyConnectIntoTheGame = false;

		#if UNITY_EDITOR
		UnityEditor.EditorApplication.isPlaying = false;
		#else
		Application.Quit();
		#endif
	}

	public bool IsAutoReconnectRunning {
		get {
			return AutomaticallyConnectIntoTheGame
				&& !string.IsNullOrEmpty(LastSelectedCharacterId)
				&& Game.Instance != null;
		}
	}

	IEnumerator Start() {
		while (true) {
			yield return new WaitForSeconds(Random.Range(0.25f, 1.25f));
			if (IsAutoReconnectRunning) {
				switch (Game.Instance.State) {
				case GameState.Disconnected:
					Game.Instance.Connect();
					break;
				case GameState.LoginSignup:
					AuthState.Instance.SendLogin(Game.Instance, SessionId);
					break;
				case GameState.ChooseCharacter:
					CharacterState.Instance.SendSelectCharacter(Game.Instance, LastSelectedCharacterId);
					UKMessenger.Broadcast("gameserver.reconnected");
					break;
				}
			}
		}
	}
}
