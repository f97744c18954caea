/*
 * Owns the Photon peer for the client session and routes all network traffic through a swappable
 * state strategy. Start creates the peer and picks the server settings, and Initialize or Connect
 * starts a connection in the waiting state. Update services the peer at a fixed real-time rate,
 * and during that servicing Photon calls OnEvent, OnOperationResponse and OnStatusChanged. Those
 * callbacks pass data to the current strategy, the request handler and the message bus, and
 * disconnect statuses clear the account data.
 */
using ExitGames.Client.Photon;
using System;
using System.Collections.Generic;
using System.Text;
using TalGame.Common;
using UnityEngine;

namespace PrilaRia
{
	public class Game : UKUnitySingletonManuallyCreated<Game>, IPhotonPeerListener
	{
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Game));

		/// <summary>
		/// Fed with every received event in OnEvent.
		/// </summary>
		public TrafficStatistics TrafficStatistics = new TrafficStatistics();

		/// <summary>
		/// Pairs operations sent through SendOperationWithResponse with their responses; running
		/// requests are cancelled on disconnect statuses.
		/// </summary>
		private RequestResponseHandler requestResponseHandler = new RequestResponseHandler();
		/// <summary>
		/// Taken from the GameListener singleton in Start; logging paths dereference it, so Start
		/// must run before any send or peer callback.
		/// </summary>
		private GameListener listener;
		public MessageBus MessageBus = new MessageBus();
		public GameListener Listener
		{
			get { return listener; }
		}

		private int outgoingOperationCount;

		/// <summary>
		/// At 20, servicing runs at most every 0.05 s of real time; a value of zero or less stops
		/// both state updates and peer servicing.
		/// </summary>
		public float ServiceRateInFps = 20;
		public float NetworkInterpolationDelayInSec = 0.1f;

		private PhotonPeer peer;
		public PhotonPeer Peer
		{
			get { return peer; }
		}

		private IGameLogicStrategy stateStrategy;
		/// <summary>
		/// Reports Disconnected while no strategy has been set yet.
		/// </summary>
		public GameState State
		{
			get
			{
				if (stateStrategy == null)
				{
					return GameState.Disconnected;
				}
				return stateStrategy.State;
			}
		}

		public string AccountName;

		public TalGameCommon.Data.Character Character;

		private float lastServiceTime;

		public string LogName
		{
			get { return AccountName != null ? AccountName : "???"; }
		}

		public string ServerAddress;
		public string ServerApplicationName;
		public string ServerReadableName;

		public bool IsRequestRunning
		{
			get { return requestResponseHandler.IsRequestRunning; }
		}

		public void Disconnect()
		{
			peer.Disconnect();
		}

		/// <summary>
		/// Replaces the peer created in Start and, unlike Connect, enters the waiting state before
		/// connecting and does not notify the listener.
		/// </summary>
		public void Initialize(PhotonPeer photonPeer)
		{
			this.peer = photonPeer;
			SetStateStrategy(WaitingForConnectState.Instance);
			photonPeer.Connect(ServerAddress, ServerApplicationName);
		}

		public void OnUnexpectedEventReceive(EventData @event)
		{
			listener.LogWarn(this, string.Format(
				"{0}: unexpected event {1}"
				, LogName
				, (int)@event.Code));
		}

		public void OnUnexpectedOperationError(OperationResponse operationResponse)
		{
			string s = String.Format(
				"{0}: unexpected operation error {1} from operation {2} in state {3}"
				, LogName
				, operationResponse.DebugMessage
				, operationResponse.ReturnCode
				, stateStrategy.State
				);
			listener.LogWarn(this, s);
		}

		public void OnUnexpectedPhotonReturn(OperationResponse operationResponse)
		{
			listener.LogError(this, string.Format(
				"{0}: unexpected return {1}"
				, LogName
				, operationResponse.OperationCode));
		}

		public void SendOperation(OperationCode operationCode, Dictionary<byte, object> parameter, bool sendReliable)
		{
			SendOperation(operationCode, parameter, sendReliable, 0);
		}

		/// <summary>
		/// Registers the operation before sending it, and the dictionary is passed by ref, so
		/// whatever the handler leaves in it is what gets sent; always sent reliably.
		/// </summary>
		public Promises.Deferred<OperationResponse> SendOperationWithResponse(OperationCode operationCode,
			Dictionary<byte, object> parameter)
		{
			var p = requestResponseHandler.RegisterOperation(this, operationCode, ref parameter);
			SendOperation(operationCode, parameter, true);
			return p;
		}

		public void SendOperation(OperationCode operationCode, Dictionary<byte, object> parameter,
			bool sendReliable, byte channelId)
		{
			// The readable dump is built only when debug logging is on, and float arrays print
			// with two decimals.
			if (listener.IsDebugLogEnabled)
			{
				var sb = new StringBuilder();
				sb.AppendFormat("{0}: send operation {1}:", LogName, operationCode);
				if (parameter != null)
				{
					foreach (var i in parameter)
					{
						sb.AppendFormat(" {0}=", (ParameterCode)i.Key);
						if (i.Value is float[])
						{
							sb.Append("float[");
							foreach (var v in (float[])i.Value)
							{
								sb.AppendFormat("{0:0.00},", v);
							}
							sb.Append("]");
						}
						else
						{
							sb.Append(i.Value);
						}
					}
				}
				listener.LogDebug(this, sb.ToString());
			}

			// OpCustom queues the operation, and every eleventh queued operation forces an
			// immediate SendOutgoingCommands.
			peer.OpCustom((byte)operationCode, parameter, sendReliable, channelId);
			++outgoingOperationCount;
			if (outgoingOperationCount > 10)
			{
				peer.SendOutgoingCommands();
				outgoingOperationCount = 0;
			}
		}

		/// <summary>
		/// Connects first, then resets to the waiting state and tells the listener, whose OnConnect
		/// only logs.
		/// </summary>
		public void Connect()
		{
			peer.Connect(ServerAddress, ServerApplicationName);
			SetStateStrategy(WaitingForConnectState.Instance);
			listener.OnConnect(this);
		}

		/// <summary>
		/// Order matters: the old strategy leaves and its state is broadcast before the new one is
		/// stored, entered and broadcast. Passing the current instance again makes it leave and
		/// then re-enter.
		/// </summary>
		public void SetStateStrategy(IGameLogicStrategy stateStrategy)
		{
			if (this.stateStrategy != null)
			{
				Listener.LogInfo(this, "leaving state: " + this.stateStrategy);
				this.stateStrategy.Leave(this);

				UKMessenger.Broadcast("state.leave", this.stateStrategy.State);
			}
			this.stateStrategy = stateStrategy;
			this.stateStrategy.Enter(this);
			UKMessenger.Broadcast("state.enter", stateStrategy.State);
			Listener.LogInfo(this, "entering state: " + this.stateStrategy);
		}

		/// <summary>
		/// Switches to DisconnectedState first, then lets the listener react to the status code.
		/// </summary>
		public void SetDisconnected(StatusCode returnCode)
		{
			Listener.LogInfo(this, "disconnect status code: " + returnCode);
			SetStateStrategy(DisconnectedState.Instance);
			listener.OnDisconnect(this, returnCode);
		}

		// Update is called once per frame
		public void Update()
		{
			if (ServiceRateInFps > 0 && Time.realtimeSinceStartup - lastServiceTime > 1.0f / ServiceRateInFps)
			{
				lastServiceTime = Time.realtimeSinceStartup;
				if (stateStrategy != null)
				{
					stateStrategy.OnUpdate(this);
				}
				if (peer.PeerState != PeerStateValue.Disconnected)
				{
					try
					{
						peer.Service();
					}
					catch (ProtoBuf.ProtoException pe)
					{
						ProtocolException(pe);
					}
				}
			}
		}

		private void UpdateServerTime()
		{
			// Asks for a server timestamp only while the peer is connected.
			if (peer != null && peer.PeerState == PeerStateValue.Connected)
			{
				peer.FetchServerTimestamp();
			}
		}

		/// <summary>
		/// Sets the default server settings, lets the build-server flag override the address, and
		/// then creates the peer with this object as its listener.
		/// </summary>
		private void Start()
		{
			this.listener = UKUnitySingletonManuallyCreated<GameListener>.Instance;

			ServerAddress = "127.0.0.1:5055";
			ServerApplicationName = "TalGameRpg";
			ServerReadableName = "default";

			if (BuildInfo.IS_BUILD_SERVER)
			{
				ServerAddress = "staging-host.example:5055";
			}

			this.peer = new PhotonPeer(this);
		}

		public void DebugReturn(DebugLevel debugLevel, string debug)
		{
			if (listener.IsDebugLogEnabled)
			{
				listener.LogDebug(this, LogName + ": " + debug);
			}
		}

		/// <summary>
		/// Tracks every event, runs admin messages as client commands and hands all other events to
		/// the strategy. Both catches swallow their exception, so the message bus still receives
		/// the event afterwards.
		/// </summary>
		public void OnEvent(EventData ev)
		{
			if (listener.IsDebugLogEnabled)
			{
				var sb = new StringBuilder();
				sb.AppendFormat("{0}: received event {1}:", LogName, (EventCode)ev.Code);
				foreach (var i in ev.Parameters)
				{
					sb.AppendFormat(" {0}=", (ParameterCode)i.Key);
					if (i.Value is float[])
					{
						sb.Append("float[");
						foreach (var v in (float[])i.Value)
						{
							sb.AppendFormat("{0:0.00},", v);
						}
						sb.Append("]");
					}
					else
					{
						sb.Append(i.Value);
					}
				}
				listener.LogDebug(this, sb.ToString());
			}
			TrafficStatistics.Track(ev);
			try
			{
				if (ev.Code == (int)EventCode.AdminMessage)
				{
					// A missing or wrongly typed parameter throws here and lands in the general
					// catch, which only logs it.
					var bytes = (byte[])ev.Parameters[(byte)ParameterCode.ClientCommand];
					var cc = TalGameCommon.Data.Data.Deserialize<TalGameCommon.Data.ClientCommand>(bytes);
					ExecuteClientCommand(cc);
				}
				else
				{
					stateStrategy.OnEventReceive(this, ev);
				}
			}
			catch (ProtoBuf.ProtoException pe)
			{
				ProtocolException(pe);
			}
			catch (Exception e)
			{
				Debug.LogError(string.Format("exception during event code={0} params={1}", ev.Code, ev.Parameters != null ? ev.Parameters.Count : 0));
				Debug.LogException(e);
			}
			MessageBus.Broadcast(ev.Code, ev);
		}

		/// <summary>
		/// Any protobuf failure ends the session: it is logged, announced in a popup and followed
		/// by a disconnect.
		/// </summary>
		private void ProtocolException(ProtoBuf.ProtoException pe)
		{
			if (log.IsErrorEnabled)
			{
				log.Error("invalid protocol", pe);
			}
			UKMessenger.Broadcast("popup.show", "Invalid protocol. Is your client to old?");
			Disconnect();
		}

		private void ExecuteClientCommand(TalGameCommon.Data.ClientCommand cc)
		{
			// The music, sound and popup commands join their arguments with spaces, so [a, b]
			// gives "a b". Without arguments they do nothing, and only unknown commands are
			// logged.
			switch (cc.Command)
			{
				case "music":
					if (cc.Arguments != null && cc.Arguments.Count > 0)
					{
						var p = String.Join(" ", cc.Arguments.ToArray());
						UKMessenger.Broadcast("audio.play_music", p);
						return;
					}
					break;
				case "sound":
					if (cc.Arguments != null && cc.Arguments.Count > 0)
					{
						var p = String.Join(" ", cc.Arguments.ToArray());
						UKMessenger.Broadcast("audio.play_sound", p);
						return;
					}
					break;
				case "popup":
					if (cc.Arguments != null && cc.Arguments.Count > 0)
					{
						var p = String.Join(" ", cc.Arguments.ToArray());
						UKMessenger.Broadcast("popup.show", p);
						return;
					}
					break;
				case "disconnect":
					Disconnect();
					return;
				case "quit":
					Application.Quit();
					return;
				default:
					log.InfoFormat("unknown client command {0}", cc.Command);
					break;
			}
		}

		public void OnOperationResponse(OperationResponse operationResponse)
		{
			// Steps run in the order strategy, request handler, message bus; an exception stops
			// the remaining steps and reaches LogError, which also shows a popup.
			try
			{
				if (listener.IsDebugLogEnabled)
				{
					listener.LogDebug(this, string.Format(
							"{0}: received return {1}"
							, stateStrategy
							, operationResponse.ReturnCode));
				}

				stateStrategy.OnOperationReturn(this, operationResponse);

				requestResponseHandler.OnOperationResponse(operationResponse);

				MessageBus.Broadcast(operationResponse.OperationCode, operationResponse);
			}
			catch (Exception e)
			{
				listener.LogError(this, e);
			}
		}

		public void OnStatusChanged(StatusCode returnCode)
		{
			// Disconnect codes cancel pending requests and clear the account and character before
			// the strategy sees the status.
			switch (returnCode)
			{
				case StatusCode.Disconnect:
				case StatusCode.TimeoutDisconnect:
				case StatusCode.DisconnectByServer:
				case StatusCode.DisconnectByServerUserLimit:
				case StatusCode.DisconnectByServerLogic:
					requestResponseHandler.CancelAllRunningRequests();
					ResetDataOnDisconnect();
					break;
			}
			try
			{
				if (listener.IsDebugLogEnabled)
				{
					listener.LogDebug(this, string.Format(
										"{0}: received callback {1}"
										, LogName
										, returnCode));
				}

				stateStrategy.OnPeerStatusCallback(this, returnCode);
			}
			catch (Exception e)
			{
				listener.LogError(this, e);
			}
		}

		private void ResetDataOnDisconnect()
		{
			AccountName = null;
			Character = null;
		}

		/// <summary>
		/// making interpolation and extrapolation independent from networks jitter
		/// is a non trivial problem because the jitter does not resolve into a constant
		/// delay over a calculated number of packages after which we are sure the
		/// package should be there.
		/// i still decided to see jitter as noise.
		/// </summary>
		public double ServerTimeNow
		{
			get
			{
				if (peer == null)
				{
					return 0;
				}
				// Dividing as a double keeps the fraction, so 12345 ms gives 12.345 s.
				return (double)peer.ServerTimeInMilliSeconds / 1000;
			}
		}

		/// <summary>
		/// Example: a server time of 12.345 s with a 0.1 s delay gives about 12.245 s.
		/// </summary>
		public double ServerTimeDelayed
		{
			get { return ServerTimeNow - (float)NetworkInterpolationDelayInSec; }
		}

		public double GameTimeLocalExtrapolated
		{
			get
			{
				if (GameTime.Instance == null)
				{
					return 0;
				}
				// Returns zero until a GameTime instance exists; otherwise returns the server
				// clock shifted by the game-to-server delta.
				return ServerTimeNow - GameTime.Instance.TimeGameToServerTimeDeltaInSec;
			}
		}

		public double GameTimeLocalDelayedExtrapolated
		{
			// The same local game time, pushed back by the interpolation delay.
			get { return GameTimeLocalExtrapolated - NetworkInterpolationDelayInSec; }
		}

		void OnApplicationQuit()
		{
			if (Peer != null)
			{
				Peer.Disconnect();
			}
		}
	}
}
