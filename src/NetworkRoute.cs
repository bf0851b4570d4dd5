/// <summary>
/// Names the server request routes and push event names as string constants. Request routes follow
/// a server.handler.method pattern under connector, chat and match handlers, covering account,
/// social, scoring, billing, missions, tournaments, chat, matchmaking and in-match actions. The
/// on-prefixed names are push events, and PUSH_PATHS gathers all twenty-five of them into one array
/// in declaration order. A new push name must be added both as a constant and to that array if code
/// iterating PUSH_PATHS is to see it.
/// </summary>
public class NetworkRoute
{
    public const string CONNECTOR__CONNECTOR_HANDLER__SIGNUP = "connector.connectorHandler.signup";
    public const string CONNECTOR__CONNECTOR_HANDLER__LOGIN = "connector.connectorHandler.login";
    public const string CONNECTOR__CONNECTOR_HANDLER__LOGIN_BY_SESSION_ID = "connector.connectorHandler.loginBySession";
    public const string CONNECTOR__CONNECTOR_HANDLER__LOGOUT = "connector.connectorHandler.logout";
    public const string CONNECTOR__CONNECTOR_HANDLER__CHANGE_PASSWORD = "connector.connectorHandler.changePassword";
    public const string CONNECTOR__CONNECTOR_HANDLER__GET_PROFILE = "connector.connectorHandler.getProfile";
    public const string CONNECTOR__CONNECTOR_HANDLER__UPDATE_PROFILE = "connector.connectorHandler.updateProfile";

    public const string CONNECTOR__CONNECTOR_HANDLER__GET_FOLLOWING = "connector.connectorHandler.getFollowing";
    public const string CONNECTOR__CONNECTOR_HANDLER__GET_FOLLOWERS = "connector.connectorHandler.getFollowers";
    public const string CONNECTOR__CONNECTOR_HANDLER__FOLLOW = "connector.connectorHandler.follow";
    public const string CONNECTOR__CONNECTOR_HANDLER__UNFOLLOW = "connector.connectorHandler.unfollow";

    public const string CONNECTOR__CONNECTOR_HANDLER__GET_CCU = "connector.connectorHandler.getCCU";
    public const string CONNECTOR__CONNECTOR_HANDLER__USERNAMES_TO_NICKNAMES = "connector.connectorHandler.usernamesToNicknames";
    public const string CONNECTOR__CONNECTOR_HANDLER__NICKNAMES_TO_USERNAMES = "connector.connectorHandler.nicknamesToUsernames";
    public const string CONNECTOR__CONNECTOR_HANDLER__USERNAMES_TO_PROFILES = "connector.connectorHandler.usernamesToProfiles";

    public const string CONNECTOR__CONNECTOR_HANDLER__GET_SCORE = "connector.connectorHandler.getScore";
    public const string CONNECTOR__CONNECTOR_HANDLER__GET_RANK = "connector.connectorHandler.getRank";
    public const string CONNECTOR__CONNECTOR_HANDLER__GET_LEADERBOARD = "connector.connectorHandler.getLeaderboard";

    public const string CONNECTOR__CONNECTOR_HANDLER__GET_CONFIG = "connector.connectorHandler.getConfig";
    public const string CONNECTOR__CONNECTOR_HANDLER__RELOAD_CONFIG = "connector.connectorHandler.reloadConfig";
    public const string CONNECTOR__CONNECTOR_HANDLER__RELOAD_PROFILE = "connector.connectorHandler.reloadProfile";
    public const string CONNECTOR__CONNECTOR_HANDLER__UPDATE_REFERER = "connector.connectorHandler.updateReferer";
    public const string CONNECTOR__CONNECTOR_HANDLER__SERVER_LOG = "connector.connectorHandler.serverLog";

    public const string CONNECTOR__CONNECTOR_HANDLER__REGISTER_FIREBASE_PUSH_TOKEN = "connector.connectorHandler.registerFireBasePushToken";
    public const string CONNECTOR__CONNECTOR_HANDLER__PUSH_NOTIFICATION = "connector.connectorHandler.pushNotification";

    public const string CONNECTOR__CONNECTOR_HANDLER__TRANSACTION_START = "connector.connectorHandler.transactionStart";
    public const string CONNECTOR__CONNECTOR_HANDLER__ADS_END = "connector.connectorHandler.adsEnd";
    public const string CONNECTOR__CONNECTOR_HANDLER__VERIFY_GOOGLE_BILLING = "connector.connectorHandler.verifyGoogleBilling";
    public const string CONNECTOR__CONNECTOR_HANDLER__VERIFY_APPLE_BILLING = "connector.connectorHandler.verifyAppleBilling";

    public const string CONNECTOR__CONNECTOR_HANDLER__CLAIM_DAILY_MISSION = "connector.connectorHandler.claimDailyMission";
    public const string CONNECTOR__CONNECTOR_HANDLER__GET_DAILY_MISSION = "connector.connectorHandler.getDailyMission";

    public const string CONNECTOR__CONNECTOR_HANDLER__GET_TOURNAMENT_INFO = "connector.connectorHandler.getTournamentInfo";
    public const string CONNECTOR__CONNECTOR_HANDLER__IS_PLAYER_IN_TOUR = "connector.connectorHandler.isPlayerInTour";
    public const string CONNECTOR__CONNECTOR_HANDLER__BUY_TOURNAMENT_TICKET = "connector.connectorHandler.buyTournamentTicket";

    public const string CHAT__CHAT_HANDLER__DIRECT_MESSAGE = "chat.chatHandler.directMessage";
    public const string CHAT__CHAT_HANDLER__GET_DIRECT_MESSAGE_HISTORY = "chat.chatHandler.getDirectMessageHistory";
    public const string CHAT__CHAT_HANDLER__JOIN_CHAT_ROOM = "chat.chatHandler.joinChatRoom";
    public const string CHAT__CHAT_HANDLER__CHAT_GROUP = "chat.chatHandler.chatGroup";
    public const string CHAT__CHAT_HANDLER__GET_GROUP_MESSAGE_HISTORY = "chat.chatHandler.getGroupMessageHistory";
    public const string CHAT__CHAT_HANDLER__GET_CONTACTS = "chat.chatHandler.getContacts";
    public const string CHAT__CHAT_HANDLER__GET_USERS_IN_ROOM = "chat.chatHandler.getUsersInRoom";
    public const string CHAT__CHAT_HANDLER__HAS_USER = "chat.chatHandler.hasUser";
    public const string CHAT__CHAT_HANDLER__DEBUG_CHAT = "chat.chatHandler.debugChat";

    public const string CHAT__CHAT_HANDLER__FIND_OPPONENT = "chat.chatHandler.findOpponent";
    public const string CHAT__CHAT_HANDLER__CANCEL_FIND_OPPONENT = "chat.chatHandler.cancelFindOpponent";
    public const string CHAT__CHAT_HANDLER__CREATE_ROOM = "chat.chatHandler.createRoom";
    public const string CHAT__CHAT_HANDLER__GET_CREATED_ROOMS = "chat.chatHandler.getCreatedRooms";
    public const string CHAT__CHAT_HANDLER__DELETE_ROOM = "chat.chatHandler.deleteRoom";
    public const string CHAT__CHAT_HANDLER__JOIN_ROOM = "chat.chatHandler.joinRoom";
    public const string CHAT__CHAT_HANDLER__INVITE_TO_JOIN_ROOM = "chat.chatHandler.inviteToJoinRoom";
    public const string CHAT__CHAT_HANDLER__GET_MATCH_MAKING_STATE = "chat.chatHandler.getMatchMakingState";

    public const string MATCH__MATCH_HANDLER__GET_LIST_OF_MATCHES = "match.matchHandler.getListOfMatches";
    public const string MATCH__MATCH_HANDLER__LEAVE_MATCH = "match.matchHandler.leaveMatch";
    public const string MATCH__MATCH_HANDLER__CLIENT_READY = "match.matchHandler.clientReady";
    public const string MATCH__MATCH_HANDLER__DO_MOVE = "match.matchHandler.doMove";
    public const string MATCH__MATCH_HANDLER__SEND_COMMAND = "match.matchHandler.sendCommand";
    public const string MATCH__MATCH_HANDLER__RE_MATCH = "match.matchHandler.reMatch";
    public const string MATCH__MATCH_HANDLER__REFUSE_CLAIM = "match.matchHandler.refuseClaim";
    public const string MATCH__MATCH_HANDLER__CLAIM_WIN = "match.matchHandler.claimWin";
    public const string MATCH__MATCH_HANDLER__CLAIM_DRAW = "match.matchHandler.claimDraw";
    public const string MATCH__MATCH_HANDLER__CLAIM_LOSE = "match.matchHandler.claimLose";

    public const string MATCH__MATCH_HANDLER__HAS_MATCH = "match.matchHandler.hasMatch";

    public const string MATCH__MATCH_HANDLER__JOIN_TO_VIEW_MATCH = "match.matchHandler.joinToViewMatch";
    public const string MATCH__MATCH_HANDLER__GET_STATE = "match.matchHandler.getState";
    public const string MATCH__MATCH_HANDLER__RE_JOIN = "match.matchHandler.reJoin";
    public const string MATCH__MATCH_HANDLER__STAND_UP = "match.matchHandler.standUp";
    public const string MATCH__MATCH_HANDLER__SIT_DOWN = "match.matchHandler.sitDown";

    public const string ON_DIRECT_MESSAGE = "onDirectMessage";
    public const string ON_GROUP_MESSAGE = "onGroupMessage";
    public const string ON_USER_LEAVE_CHAT = "onUserLeaveChat";
    public const string ON_USER_JOIN_CHAT = "onUserJoinChat";
    public const string ON_CREATE_MATCH = "onCreateMatch";
    public const string ON_INVITE_MATCH = "onInviteMatch";
    public const string ON_INVITE_TO_JOIN_ROOM = "onInviteToJoinRoom";
    public const string ON_START_MATCH_FAIL = "onStartMatchFail";
    public const string ON_MATCH_START = "onMatchStart";
    public const string ON_PLAYER_READY = "onPlayerReady";
    public const string ON_PLAYER_LEAVE_MATCH = "onPlayerLeaveMatch";
    public const string ON_PLAYER_CLAIM = "onPlayerClaim";
    public const string ON_REFUSE_CLAIM = "onRefuseClaim";
    public const string ON_GAME_OVER_BY_CLAIM = "onGameOverByClaim";
    public const string ON_ENGINE_PUSH = "onEnginePush";
    public const string ON_GAME_OVER = "onGameOver";
    public const string ON_MATCH_TIME_OUT = "onMatchTimeOut";
    public const string ON_PLAYER_STAND_UP = "onPlayerStandUp";
    public const string ON_PLAYER_SIT_DOWN = "onPlayerSitDown";
    public const string ON_PLAYER_DISCONNECT_FROM_MATCH = "onPlayerDisconnectFromMatch";
    public const string ON_PLAYER_RE_MATCH = "onPlayerReMatch";
    public const string ON_UPDATE_MONEY = "onUpdateMoney";
    public const string ON_PLAYER_FIND_OPPONENT = "onPlayerFindOpponent";
    public const string ON_PLAYER_MOVE = "onPlayerMove";
    public const string ON_MATCH_TERMINATE = "onMatchTerminate";

    public static readonly string[] PUSH_PATHS = new string[] {
        ON_DIRECT_MESSAGE,
        ON_GROUP_MESSAGE,
        ON_USER_LEAVE_CHAT, 
        ON_USER_JOIN_CHAT,
        ON_CREATE_MATCH,
        ON_INVITE_MATCH,
        ON_INVITE_TO_JOIN_ROOM,
        ON_START_MATCH_FAIL,
        ON_MATCH_START,
        ON_PLAYER_READY,
        ON_PLAYER_LEAVE_MATCH,
        ON_PLAYER_CLAIM,
        ON_REFUSE_CLAIM,
        ON_GAME_OVER_BY_CLAIM,
        ON_ENGINE_PUSH, 
        ON_GAME_OVER,
        ON_MATCH_TIME_OUT,
        ON_PLAYER_STAND_UP,
        ON_PLAYER_SIT_DOWN,
        ON_PLAYER_DISCONNECT_FROM_MATCH,
        ON_PLAYER_RE_MATCH,
        ON_UPDATE_MONEY,
        ON_PLAYER_FIND_OPPONENT,
        ON_PLAYER_MOVE,
        ON_MATCH_TERMINATE
    };
}
