/*
 * One row of the online match list. SetSession reads the host's BSON protocol token from a Photon
 * session. _UpdateMatchInfo then fills the row's host name, mode, player count, lock icon and room
 * status from that token and decides whether the row can be joined. A row whose token gives no
 * mode known to the item database stays hidden and drops its session. Join either connects through
 * the owning MatchListMenu or, for private rooms, asks for a key first.
 */
using Bolt.Utils;
using TalviNix.Inventory;
using TalviNix.UI;
using TMPro;
using UdpKit;
using UdpKit.Platform.Photon;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TalviNix
{
    public class MatchListEntry : MonoBehaviour
    {
        public TMP_Text host;
        public TMP_Text players;
        public Button join;
        public GameObject friend;

        public LocalizedText mode;

        public GameObject locked;

        public LocalizedText roomStatus;
        public TweenAnimator roomStatusAnim;
        public Color lateJoinableColor = Color.green;
        public Color notJoinableColor = Color.red;

        /// <summary>
        /// Host names longer than this are cut to this many characters, followed by an ellipsis.
        /// </summary>
        public int hostNameMaxLenght = 20;

        protected PhotonSession _session;
        protected MatchListMenu _menu;

        /// <summary>
        /// Optional. When present, it is deselected as the row hides.
        /// </summary>
        protected SelectTarget _selectTarget;

        protected bool _joinable = true;

        protected const string c_statusPlaying = "online_menu_room_playing";
        protected const string c_statusOversized = "online_menu_room_oversized";
        protected const string c_statusFull = "online_menu_room_full";

        protected bool _sessionIsPrivate;
        protected bool _sessionIsCustom;
        protected string _sessionHostName = "";
        /// <summary>
        /// Assigned only when the token carries a mode id, so a token without one leaves the
        /// previous session's mode in place.
        /// </summary>
        protected GameModeInfo _sessionModeInfo;

        void Awake()
        {
            _selectTarget = GetComponent<SelectTarget>();

        }

        /// <summary>
        /// Rows start hidden, and SetSession shows one only when its token yields a valid mode.
        /// </summary>
        public void Setup(MatchListMenu menu)
        {
            _menu = menu;

            this.gameObject.SetActive(false);
            friend.SetActive(false);
        }

        /// <summary>
        /// A null session or an unusable token hides the row, clears the stored session and marks
        /// the row not joinable, so Join then only plays the status animation.
        /// </summary>
        public void SetSession(PhotonSession session)
        {
            bool matchWasSetup = false;

            if (session != null)
            {
                // The as cast yields null if the token is not a BSONProtocolToken.
                BSONProtocolToken bsonToken = BoltUtils.GetProtocolToken(session) as BSONProtocolToken;
                matchWasSetup = _UpdateMatchInfo(bsonToken);

                // The friend marker comes from the menu's token manager and is refreshed for every
                // non-null session.
                friend.SetActive(_menu.tokenManager.IsHostFriend(session));
                _session = session;
            }

            if (!matchWasSetup)
            {
                if (_selectTarget)
                {
                    _selectTarget.Deselect();
                }

                this.gameObject.SetActive(false);
                _session = null;
                _joinable = false;
            }
        }

        protected virtual bool _UpdateMatchInfo(BSONProtocolToken bsonToken)
        {
            // Each key falls back to a default when absent: a fixed host name, not custom, not
            // private, zero available and zero maximum slots, open, and no late join.
            bool validMode = false;

            _sessionHostName = "Bossgard host";
            if (bsonToken.HasKey(HostTokenProperties.c_HostName))
            {
                _sessionHostName = (string)bsonToken.bson[HostTokenProperties.c_HostName];
            }

            _sessionIsCustom = false;
            if (bsonToken.HasKey(HostTokenProperties.c_HostCustom))
            {
                _sessionIsCustom = (bool)bsonToken.bson[HostTokenProperties.c_HostCustom];
            }

            _sessionIsPrivate = false;
            if (bsonToken.HasKey(HostTokenProperties.c_HostPrivate))
            {
                _sessionIsPrivate = (bool)bsonToken.bson[HostTokenProperties.c_HostPrivate];
            }

            int availableSlots = 0;
            if (bsonToken.HasKey(HostTokenProperties.c_HostAvailableSlots))
            {
                availableSlots = (int)bsonToken.bson[HostTokenProperties.c_HostAvailableSlots];
            }

            int maxSlots = 0;
            if (bsonToken.HasKey(HostTokenProperties.c_HostMaxSlots))
            {
                maxSlots = (int)bsonToken.bson[HostTokenProperties.c_HostMaxSlots];
            }

            bool openSlots = true;
            if (bsonToken.HasKey(HostTokenProperties.c_HostOpen))
            {
                openSlots = (bool)bsonToken.bson[HostTokenProperties.c_HostOpen];
            }

            bool lateJoinPossible = false;
            if (bsonToken.HasKey(HostTokenProperties.c_LateJoinPossible))
            {
                lateJoinPossible = (bool)bsonToken.bson[HostTokenProperties.c_LateJoinPossible];
            }

            int _modeId = -1;
            if (bsonToken.HasKey(HostTokenProperties.c_HostModeId))
            {
                _modeId = (int)bsonToken.bson[HostTokenProperties.c_HostModeId];
                _sessionModeInfo = GameManagers.Inventory.Database.GetItemInfo<GameModeInfo>(_modeId);
            }

            // The row and its join button are shown before the mode is checked. If the mode turns
            // out invalid, SetSession hides the row again.
            _joinable = true;
            this.gameObject.SetActive(true);
            join.gameObject.SetActive(true);

            if (_sessionModeInfo != null)
            {
                validMode = true;

                mode.SetLocalizedId(_sessionModeInfo.localizedName);

                if (_sessionHostName.Length > hostNameMaxLenght)
                {
                    host.text = string.Format("{0}...", _sessionHostName.Substring(0, hostNameMaxLenght));
                }
                else
                {
                    host.text = _sessionHostName;
                }

                locked.SetActive(_sessionIsPrivate);

                // Shows taken slots over total slots, so maxSlots 8 with availableSlots 3 displays
                // "5 / 8".
                players.text = string.Format("{0} / {1}", maxSlots - availableSlots, maxSlots);

                // The first matching check sets the status, in this order: full, then closed, then
                // too few slots for the local couch players, then late join. For example, 1 free
                // slot with a CouchSize of 2 reads as oversized.
                if (availableSlots <= 0)
                {
                    roomStatus.SetLocalizedId(c_statusFull);
                    _joinable = false;
                }
                else if (!openSlots)
                {
                    roomStatus.SetLocalizedId(c_statusPlaying);
                    // Only the closed and late-join cases set a colour, and the other statuses
                    // keep whatever colour the label already had.
                    roomStatus.SetColor(notJoinableColor);
                    _joinable = false;
                }
                else if (availableSlots < InputManager.Instance.CouchSize)
                {
                    roomStatus.SetLocalizedId(c_statusOversized);
                    _joinable = false;
                }
                else if (lateJoinPossible)
                {
                    roomStatus.SetLocalizedId(c_statusPlaying);
                    roomStatus.SetColor(lateJoinableColor);
                    _joinable = true;
                }
                else
                {
                    roomStatus.SetLocalizedId(string.Empty);
                    _joinable = true;
                }

                // Whatever the status, a mode the local user does not own makes the row not
                // joinable.
                if (GameManagers.Inventory.GetUserItems().GetItem(_sessionModeInfo) == null)
                {
                    _joinable = false;
                }
            }

            return validMode;
        }

        /// <summary>
        /// Connecting needs both a session and mode info. The custom flag passed on comes from the
        /// mode info, not from the token's custom key.
        /// </summary>
        public virtual void Join()
        {
            if (!_joinable)
            {
                roomStatusAnim.Play(false);
                return;
            }


            if (_session != null && _sessionModeInfo != null)
            {
                if (!_sessionIsPrivate)
                {
                    _menu.OnConnectToSession(_sessionModeInfo, _session, _sessionHostName, _sessionModeInfo.custom);
                }
                else
                {
                    GamePrivacyMenu.ShowAsPrompt((key) =>
                    {
                        // Only a key of zero or more is stored in the game settings and used to
                        // connect, and the prompt is hidden either way.
                        if (key >= 0)
                        {
                            PlatformManager.Instance.GameSettings.joinPrivacyKey.Value = key;
                            _menu.OnConnectToSession(_sessionModeInfo, _session, _sessionHostName, _sessionModeInfo.custom);
                        }

                        GamePrivacyMenu.Hide();
                    });
                }
            }
        }
    }
}
