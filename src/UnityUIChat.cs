/*
 * Keeps a ring buffer of formatted chat lines for each channel and shows the buffer of the tab
 * being read. AddMessage writes a message into its channel's next slot, then either redraws
 * through RefreshChatChannel or stars the tab as unread. Tab toggles and NextTab lead to
 * ChangeChannel, which swaps the tab visuals, sets the read and write channels, redraws and may
 * prefill a whisper command. Update keeps the input focused while chat is active and scrolls to
 * the bottom after a redraw has resized the content.
 */
using System.Linq;
using System.Text;
using TalGameCommon;
using TalGameCommon.Data;
using TalGameCommon.Game.Helpers;
using TalGameCommon.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UnityUIChat : UKUnitySingletonManuallyCreated<UnityUIChat> {

	public UnityUIGameInterface GameInterface;
	public UnityUIGameInterfaceWrite GameInterfaceWrite;
	public UnityUIDataGlobal DataGlobal;

	[Header("Custom Values")]
	public int chatLineMax = 50;
	public int characterMax = 5000;

	[Header("Other Objects")]
	public TextMeshProUGUI ConsoleTextUI;
	public ScrollRect scrollRect;
	public Scrollbar scrollUI;
	public RectTransform scrollArea;
	public UnityUISystemChat SystemChat;
	public GameObject placeholderUI;
	public TMP_InputField inputUI;
	public TextMeshProUGUI TextUI;
	public TextMeshProUGUI ChannelName;
	public GameObject ActiveBorder;

	/// <summary>
	/// This is the number of names in ChatMessageType. The enum's integer values index the rows of
	/// chatText and chatPointer, so they must lie between 0 and this count minus one.
	/// </summary>
	private int chatChannelMax;

	[System.Serializable]
	public class Tabs {
		public string TabName;
		public string InputName;
		public bool IsTabNameCurrentServer;
		public bool IsInputNameCurrentServer;
		public ChatMessageType ChannelRead;
		public ChatMessageType ChannelWrite;
		public Color ChatColor;
		public Color InputColor;

		public Transform ChatTransform;
		public Toggle ChatToggle;
		public Image ChatImage;
		public TextMeshProUGUI ChatText;
		public UnityUITooltipStatic Tooltip;

		public bool IsActive;
		public bool IsMarked;
		/// <summary>
		/// NextTab looks up (TabIndex + 1) modulo the tab count, so the values must cover 0 to
		/// chatTabs.Length - 1 without gaps.
		/// </summary>
		[Tooltip("TAB key order of the tabs starting at 0")]
		public int TabIndex;
	}
	public Tabs[] chatTabs;

	public string SoundWhisper;

	private ChatMessageType currentChannelRead;
	public ChatMessageType CurrentChannelRead { get { return currentChannelRead; } }

	private ChatMessageType currentChannelWrite;

	private UnityUIDataCharacter player;

	/// <summary>
	/// Row is the channel and column a line slot. chatPointer holds the next slot to write, which
	/// is also the oldest line once a row has wrapped.
	/// </summary>
	private string [,] chatText;
	private int [] chatPointer;

	private bool wasActiveChat = true;

	/// <summary>
	/// Update acts on this only after scrollArea's height changes, so the jump happens once the new
	/// text is laid out.
	/// </summary>
	private bool scrollDown = false;
	private float oldScrollAreaHeight = 0;

	/// <summary>
	/// Used to tell an untouched whisper prefill apart from text the user typed.
	/// </summary>
	private string lastAutoPrefilledText = "";
	private bool autoFill = false;

	private string lastWhisper = "";

	void Start() {

		chatChannelMax = System.Enum.GetNames(typeof(ChatMessageType)).Length;

		if(DataGlobal != null) {
			this.inputUI.DeactivateInputField();

			chatText = new string[chatChannelMax, this.chatLineMax];
			chatPointer = new int[chatChannelMax];
			for(int i = 0; i < chatChannelMax; i++) {
				this.chatPointer[i] = 0;
				for(int u = 0; u < chatLineMax; u++) {
					chatText[i, u] = "";
				}
			}

			// Both hints pass ignoreMarked so their tabs do not start out starred.
			AddMessage(new UnityUIGameInterface.ChatMessage { Type = ChatMessageType.COMMON, Text = "[" + Tr._("HUD.TAB_TO_SWITCH_CHANNELS") + "]", Nick = null, Receiver = "" }, true);
			AddMessage(new UnityUIGameInterface.ChatMessage { Type = ChatMessageType.WHISPER, Nick = null, Text = "[" + Tr._("HUD.WRITE_DIRECTLY_TO_OTHER_PLAYERS") + "]", Receiver = "" }, true);
			// forceUpdate runs the tab setup even if currentChannelRead already holds COMMON,
			// which would otherwise skip it.
			this.ChangeChannel(ChatMessageType.COMMON, ChatMessageType.COMMON, true);
		}

		foreach(Tabs it in chatTabs) {
			UnityUIHelper.SetText(it.ChatText, Tr._(it.TabName));
			it.Tooltip.Title = Tr._(it.TabName);

			Tabs customTab = it;
			// Only the toggle switched on changes channel. The one switched off ignores the event.
			it.ChatToggle.onValueChanged.AddListener(delegate (bool value) {
				if(customTab.ChatToggle.isOn) {
					scrollDown = true;
					ChangeChannel(customTab.ChannelRead, customTab.ChannelWrite);
				}
			});
		}
	}

	void Update() {

		inputUI.interactable = DataGlobal.IsChatActive;

		if(DataGlobal.IsChatActive && inputUI.isFocused == false && EventSystem.current != null) {
			EventSystem.current.SetSelectedGameObject(inputUI.gameObject, null);
			inputUI.OnPointerClick(new PointerEventData(EventSystem.current));
			inputUI.ActivateInputField();
		}

		// Runs in the Update after AdjustInputIfNecessary sets autoFill, so the caret lands after
		// the prefilled command.
		if(this.autoFill) {
			inputUI.MoveTextEnd(false);
			this.autoFill = false;
		}

		// This acts only on the frame chat opens or closes. Closing discards unsent text, and
		// opening may prefill a whisper.
		if(this.wasActiveChat != DataGlobal.IsChatActive) {
			if(DataGlobal.IsChatActive == false) {
				this.inputUI.text = "";
				this.TextUI.text = "";
				this.inputUI.DeactivateInputField();
			} else {
				this.AdjustInputIfNecessary();
			}

			this.placeholderUI.SetActive(DataGlobal.IsChatActive == false);
			this.ActiveBorder.SetActive(DataGlobal.IsChatActive == true);
		}

		if(InputManager.Instance != null && InputManager.Instance.ButtonDown(InputManager.Button.SWITCH_CHAT_TAB)) {
			this.NextTab();
		}

		this.wasActiveChat = DataGlobal.IsChatActive;

		// verticalNormalizedPosition 0 is the bottom of the ScrollRect.
		if(this.oldScrollAreaHeight != this.scrollArea.sizeDelta.y) {
			if(this.scrollDown) {
				this.scrollRect.verticalNormalizedPosition = 0;
				this.scrollDown = false;
			}

			this.oldScrollAreaHeight = this.scrollArea.sizeDelta.y;
		}
	}

	public void AddMessage(UnityUIGameInterface.ChatMessage message, bool ignoreMarked = false) {
		ChatMessageType msgType = message.Type;
		var msg = message.Text;
		var nick = message.Nick;
		var receiver = message.Receiver;
		var serverName = message.ServerName;
		bool hideServer = message.IsFromSameServer;

		int i = (int)msgType;

		Tabs tab = chatTabs.FirstOrDefault(it => it.ChannelRead == msgType);

		// should never happen; empty tab -> nothing todo
		if(tab == null) {
			Debug.LogWarningFormat("ignoring chat message of type {0} because there is not tab", msgType);
			return;
		}

		string color = UnityUIHelper.ColorToString(tab.ChatColor);

		// common chat GlobalChat / ServerChat
		if(string.IsNullOrEmpty(nick)) {

			// colored [XXX] msg
			this.chatText[i, this.chatPointer[i]] = string.Format("<color={0}>{1}</color>", color, msg);

		// Message
		} else {

			// announcement
			if(msgType == ChatMessageType.ANNOUNCEMENT) {
				// Announcements carry the current time and are also queued to SystemChat.
				this.chatText[i, this.chatPointer[i]] = string.Format("<color={0}>{1:HH:mm}:</color> {2}", color, System.DateTime.Now, Tr.__(msg));
				this.SystemChat.QueueText(string.Format("<color={0}>{1:HH:mm}:</color> {2}", color, System.DateTime.Now, Tr.__(msg)));;

			// whisper
			} else if(msgType == ChatMessageType.WHISPER) {

				// Whispers are stored only once the local player is known, since the direction
				// comes from comparing player.Name with the sender. lastWhisper keeps the other
				// party for the /w prefill.
				if(player != null) {
					string part = "";
					if(player.Name != nick) {
						part = string.Format("{0} {1}", Tr._("from"), this.GetNickname(Tr.__(nick), serverName, hideServer));
						this.lastWhisper = nick;
					} else {
						part = string.Format("{0} {1}", Tr._("to"), this.GetNickname(Tr.__(receiver), serverName, hideServer));
						this.lastWhisper = receiver;
					}

					// with receiver
					this.chatText[i, this.chatPointer[i]] = string.Format("<color={0}>{1}:</color> {2}", color, part, Tr.__(msg));

					if(this.currentChannelRead != ChatMessageType.WHISPER) {
						UKMessenger.Broadcast<string>("audio.play_sound", this.SoundWhisper);
					}
				}

			// normal chat
			} else {
				// with nick
				this.chatText[i, this.chatPointer[i]] = string.Format("<color={0}>{1}:</color> {2}", color, this.GetNickname(Tr.__(nick), serverName, hideServer), Tr.__(msg));
			}
		}

		// With chatLineMax 50, the pointer returns to 0 after slot 49, and the next message
		// overwrites the oldest line.
		this.chatPointer[i]++;
		if(chatPointer[i] >= this.chatLineMax) {
			chatPointer[i] = 0;
		}

		// A visible channel redraws at once. Otherwise the tab title gets a "*" prefix, unless
		// ignoreMarked is set.
		if(msgType == this.currentChannelRead) {
			this.RefreshChatChannel(msgType);
		} else if(ignoreMarked == false) {
			UnityUIHelper.SetTextFormat(tab.ChatText, "*{0}", Tr._(tab.TabName));
			tab.IsMarked = true;
		}
	}

	/// <summary>
	/// Gives "nick (server)" unless the sender is on the same server or no server name is given.
	/// </summary>
	private string GetNickname(string nick, string server, bool hideServer) {
		if(hideServer == false && string.IsNullOrEmpty(server) == false) {
			return string.Format("{0} ({1})", nick, server);
		} else {
			return nick;
		}
	}

	public void RefreshChatChannel(ChatMessageType channelRead) {

		// LocalPlayer is cached on first use. While it is null, the clan and party tabs show their
		// placeholder.
		if(this.player == null) {
			this.player = this.GameInterface.LocalPlayer;
		}

		bool isClan = this.player != null && this.player.ClanId > 0 && string.IsNullOrEmpty(this.player.ClanName) == false;
		bool isParty = this.player != null && this.player.IsInSameParty == true;

		if(channelRead == ChatMessageType.CLAN && isClan == false) {
			Tabs tab = chatTabs.FirstOrDefault(it => it.ChannelRead == channelRead);
			if(tab != null) {
				string color = UnityUIHelper.ColorToString(tab.ChatColor);
				this.ConsoleTextUI.text = string.Format("<color={0}>[{1}]</color>", color, Tr._("HUD.CHAT_YOU_ARE_NOT_IN_A_CLAN"));
			}
		} else if(channelRead == ChatMessageType.PARTY && isParty == false) {
			Tabs tab = chatTabs.FirstOrDefault(it => it.ChannelRead == channelRead);
			if(tab != null) {
				string color = UnityUIHelper.ColorToString(tab.ChatColor);
				this.ConsoleTextUI.text = string.Format("<color={0}>[{1}]</color>", color, Tr._("HUD.CHAT_YOU_ARE_NOT_IN_A_PARTY"));
			}
		} else {
			int characters = 0;

			StringBuilder result = new StringBuilder();

			string line = "";
			// Walks from newest to oldest. With chatPointer 3 and chatLineMax 50, i = 49 reads
			// slot 2 and i = 0 reads slot 3. Each line is prepended, so the text reads oldest
			// first.
			for(int i = this.chatLineMax - 1; i >= 0; i--) {
				line = this.chatText[((int)channelRead), (i + this.chatPointer[((int)channelRead)]) % this.chatLineMax];

				// Empty slots are skipped. Every line after the newest gets a trailing newline, so
				// the text does not end with one.
				if(line.Length > 0) {
					if(characters > 0) {
						line = string.Format("{0}\n", line);
					}

					characters += line.Length;

					// The line that reaches characterMax is counted but not inserted, and older
					// lines are dropped.
					if(characters >= this.characterMax) {
						break;
					} else {
						result.Insert(0, line);
					}
				}
			}


			this.ConsoleTextUI.text = characters > 0 ? result.ToString() : " ";
		}

		// A redraw while scrollUI sits at 0 requests the jump to the bottom.
		if(this.scrollDown == false && this.scrollUI.value == 0) {
			this.scrollDown = true;
		}
	}

	public void ReportCurrentTab() {
		string msg = Tr._("HUD.REPORT_PREFILLED_TEXT", this.ConsoleTextUI.text, this.currentChannelRead.ToString());

		// Both callbacks open the feedback form with the same message, whichever one
		// TakeScreenshot invokes.
		PostFeedback.TakeScreenshot(this, delegate () {
			UnityUIFeedback.Instance.ShowWithPrefilledMessage(msg);
		},
		delegate () {
			UnityUIFeedback.Instance.ShowWithPrefilledMessage(msg);
		});
	}

	public void NextTab() {
		// GetChannelId gives the array position of the current tab, and its TabIndex picks the
		// next one: with four tabs, TabIndex 3 wraps to 0. Setting isOn fires that tab's listener,
		// which calls ChangeChannel.
		int current = this.GetChannelId(this.currentChannelRead);
		int next = (chatTabs[current].TabIndex + 1) % this.chatTabs.Length;
		foreach(Tabs it in chatTabs) {
			if(it.TabIndex == next) {
				it.ChatToggle.isOn = true;
				break;
			}
		}
	}

	private void AdjustInputIfNecessary() {
		if(DataGlobal.IsChatActive) {
			// On the whisper tab an empty input gets "/w ", quoting lastWhisper when one is known.
			if(string.IsNullOrEmpty(this.inputUI.text) && this.currentChannelRead == ChatMessageType.WHISPER) {
				if(string.IsNullOrEmpty(this.lastWhisper)) {
					this.lastAutoPrefilledText = "/w ";
				} else {
					this.lastAutoPrefilledText = string.Format("/w \"{0}\" ", this.lastWhisper);
				}
				this.inputUI.text = this.lastAutoPrefilledText;
				this.autoFill = true;
			} else if(this.currentChannelRead != ChatMessageType.WHISPER && this.lastAutoPrefilledText == this.inputUI.text) {
				this.lastAutoPrefilledText = "";
				this.inputUI.text = this.lastAutoPrefilledText;
			}
		}
	}

	public int GetChannelId(ChatMessageType channel) {
		for(int i = 0; i < this.chatTabs.Length; i++) {
			if(this.chatTabs[i].ChannelRead == channel) {
				return i;
			}
		}

		// Without a match, the first tab's position is returned.
		return 0;
	}

	public void ChangeChannel(ChatMessageType channelRead, ChatMessageType channelWrite, bool forceUpdate = false) {
		// First throws InvalidOperationException when no tab matches, so both the current and the
		// requested read channel need a tab.
		if(forceUpdate || channelRead != this.currentChannelRead) {
			Tabs oldTab = (from it in this.chatTabs
				where it.ChannelRead == this.currentChannelRead
				select it).First();

			Tabs newTab = (from it in this.chatTabs
				where it.ChannelRead == channelRead
				select it).First();

			this.currentChannelRead = channelRead;
			this.currentChannelWrite = channelWrite;

			// The selected tab's toggle is made non-interactable so it cannot be switched off.
			// Resetting its title drops the "*" mark.
			oldTab.ChatToggle.interactable = true;
			oldTab.ChatImage.gameObject.SetActive(false);

			UnityUIHelper.SetText(newTab.ChatText, Tr._(newTab.TabName));
			newTab.IsMarked = false;

			newTab.ChatToggle.interactable = false;
			newTab.ChatImage.gameObject.SetActive(true);

			UnityUIHelper.SetTextFormat(this.ChannelName, "{0}:", Tr._(newTab.InputName));
			UnityUIHelper.SetColor(this.ChannelName, newTab.InputColor, 0.1f);

			UKMessenger.Broadcast<ChatMessageType>("ui.chat.channel", channelRead);

			this.RefreshChatChannel(channelRead);
			this.AdjustInputIfNecessary();
		}
	}

	public void SendChat() {
		string command = this.inputUI.text;

		if(string.IsNullOrEmpty(command) == false) {
			// Non-whisper text is always sent. A whisper needs a target and a non-empty message.
			// The input is cleared in every case.
			if(this.IsWhisper(command) == false || IsWhisperValid(command)) {
				this.GameInterfaceWrite.Chat(this.currentChannelWrite, command);
			}
		}

		this.inputUI.text = "";
		this.TextUI.text = "";
	}

	private bool IsWhisper(string text) {
		return string.IsNullOrEmpty(text) == false && text.StartsWith("/w ");
	}

	private bool IsWhisperValid(string text) {
		string[] parts = StringUtil.CannonicalSplitQuoted(text.Trim(), ' ', '\"', '\\');
		if(parts.Length <= 1) {
			return false;
		}

		string nick = parts[1];

		// Substring(3) drops "/w ", which IsWhisper has checked. For "/w Ann hi" with parts[1]
		// equal to Ann, msg becomes "Ann hi" and then "hi", so the whisper is valid. A quoted
		// target is removed together with its two quotes.
		string msg = text.Substring(3).Trim();
		try {
			if(msg.StartsWith(nick)) {
				msg = msg.Substring(nick.Length).Trim();
			}
			else if(msg.StartsWith("\"" + nick + "\"")) {
				msg = msg.Substring(nick.Length + 2).Trim();
			}

			return string.IsNullOrEmpty(msg) == false;
		}
		catch(System.Exception ex) {
			Debug.LogErrorFormat("cant parse whisper '{0}': {1}", text, ex);
			return false;
		}
	}

}
