/*
 * Holds Rewired input action IDs as integer constants, each tagged through Rewired's
 * ActionIdFieldInfo attribute with a category and a friendly name equal to the constant's own
 * name. Input code can then refer to actions by name instead of raw numbers. The 48 IDs are all
 * distinct but neither contiguous nor in declaration order: they run from 2 to 73 with gaps. Each
 * number must equal the ID Rewired holds for that action, or a query would read a different
 * action.
 */
namespace RewiredConsts {
	/// <summary>
	/// Members are const, so their values are inlined at each use, and a changed number takes
	/// effect only where the using code is compiled again.
	/// </summary>
	public static class Action {
		/// <summary>
		/// UI Navigation holds 19 actions. None is an ordinary action with ID 6, not a zero
		/// default; no constant in this class equals 0, so default(int) matches none of them.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="UI Navigation", friendlyName="None")]
		public const int None = 6;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="UI Navigation", friendlyName="UIHorizontal")]
		public const int UIHorizontal = 2;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="UI Navigation", friendlyName="UIVertical")]
		public const int UIVertical = 3;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="UI Navigation", friendlyName="UISubmit")]
		public const int UISubmit = 4;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="UI Navigation", friendlyName="UICancel")]
		public const int UICancel = 5;
		/// <summary>
		/// UILeftButton and UIRightButton (7, 8), UIUpButton and UIDownButton (15, 16) and the
		/// UIPrimary set (58 to 61) are separate IDs, so code reading a direction must use the
		/// constant from the set it means.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="UI Navigation", friendlyName="UILeftButton")]
		public const int UILeftButton = 7;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="UI Navigation", friendlyName="UIRightButton")]
		public const int UIRightButton = 8;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="UI Navigation", friendlyName="UIGetFocus")]
		public const int UIGetFocus = 10;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="UI Navigation", friendlyName="UIDeleteElement")]
		public const int UIDeleteElement = 11;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="UI Navigation", friendlyName="UIUpButton")]
		public const int UIUpButton = 15;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="UI Navigation", friendlyName="UIDownButton")]
		public const int UIDownButton = 16;
		/// <summary>
		/// IDs jump from 16 to 47 here; they are not assigned in declaration order, so look
		/// constants up by name rather than counting.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="UI Navigation", friendlyName="UISecondarySubmit")]
		public const int UISecondarySubmit = 47;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="UI Navigation", friendlyName="UISkipIntro")]
		public const int UISkipIntro = 50;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="UI Navigation", friendlyName="UIClosePopup")]
		public const int UIClosePopup = 52;
		/// <summary>
		/// UIPrimaryLeftButton to UIPrimaryDownButton take four consecutive IDs, 58 to 61, in left,
		/// right, up, down order.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="UI Navigation", friendlyName="UIPrimaryLeftButton")]
		public const int UIPrimaryLeftButton = 58;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="UI Navigation", friendlyName="UIPrimaryRightButton")]
		public const int UIPrimaryRightButton = 59;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="UI Navigation", friendlyName="UIPrimaryUpButton")]
		public const int UIPrimaryUpButton = 60;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="UI Navigation", friendlyName="UIPrimaryDownButton")]
		public const int UIPrimaryDownButton = 61;
		/// <summary>
		/// UIScrollOnly (64) is the highest ID in the UI Navigation category.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="UI Navigation", friendlyName="UIScrollOnly")]
		public const int UIScrollOnly = 64;
		/// <summary>
		/// PopupUI holds 10 actions with IDs from 12 to 70; SelectLeftItemList and
		/// SelectRightItemList take the consecutive pair 13 and 14.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="PopupUI", friendlyName="OpenItemOverview")]
		public const int OpenItemOverview = 12;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="PopupUI", friendlyName="SelectLeftItemList")]
		public const int SelectLeftItemList = 13;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="PopupUI", friendlyName="SelectRightItemList")]
		public const int SelectRightItemList = 14;
		/// <summary>
		/// ToggleTabDown (29) and ToggleTabAlternative (53) are different actions, so checking one
		/// does not pick up input meant for the other.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="PopupUI", friendlyName="ToggleTabDown")]
		public const int ToggleTabDown = 29;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="PopupUI", friendlyName="SkipButton")]
		public const int SkipButton = 35;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="PopupUI", friendlyName="RerollButton")]
		public const int RerollButton = 36;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="PopupUI", friendlyName="TakeItemsButton")]
		public const int TakeItemsButton = 48;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="PopupUI", friendlyName="ShowItemDetails")]
		public const int ShowItemDetails = 49;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="PopupUI", friendlyName="ToggleTabAlternative")]
		public const int ToggleTabAlternative = 53;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="PopupUI", friendlyName="ToggleCompendiumCategories")]
		public const int ToggleCompendiumCategories = 70;
		/// <summary>
		/// MainGame holds 9 actions. Declaration order differs from ID order here: TransmuteButton
		/// (44) is declared before ShredButton (39).
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="MainGame", friendlyName="OpenPauseMenu")]
		public const int OpenPauseMenu = 17;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="MainGame", friendlyName="OpenBackpack")]
		public const int OpenBackpack = 18;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="MainGame", friendlyName="LeaveRoomButton")]
		public const int LeaveRoomButton = 37;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="MainGame", friendlyName="UpgradeButton")]
		public const int UpgradeButton = 38;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="MainGame", friendlyName="TransmuteButton")]
		public const int TransmuteButton = 44;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="MainGame", friendlyName="ShredButton")]
		public const int ShredButton = 39;
		/// <summary>
		/// SecondaryRightButton (45) is declared before SecondaryLeftButton (46) and has the lower
		/// ID of the pair.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="MainGame", friendlyName="SecondaryRightButton")]
		public const int SecondaryRightButton = 45;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="MainGame", friendlyName="SecondaryLeftButton")]
		public const int SecondaryLeftButton = 46;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="MainGame", friendlyName="GamblingButton")]
		public const int GamblingButton = 51;
		/// <summary>
		/// ClawMachine holds 6 actions. MoveClawHorizontal, DropClaw and SkipTurn take the
		/// consecutive IDs 23 to 25, and the overlay and compendium actions take 41, 43 and 65.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="ClawMachine", friendlyName="MoveClawHorizontal")]
		public const int MoveClawHorizontal = 23;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="ClawMachine", friendlyName="DropClaw")]
		public const int DropClaw = 24;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="ClawMachine", friendlyName="SkipTurn")]
		public const int SkipTurn = 25;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="ClawMachine", friendlyName="ShowCombatOverlay")]
		public const int ShowCombatOverlay = 41;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="ClawMachine", friendlyName="ShowItemOverlay")]
		public const int ShowItemOverlay = 43;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="ClawMachine", friendlyName="ShowCompendium")]
		public const int ShowCompendium = 65;
		/// <summary>
		/// StartScene holds 4 actions: OpenDeck (57) and the three SelectCharacter actions, 71 to
		/// 73. SelectCharacterRewards (73) is the highest ID in the class.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="StartScene", friendlyName="OpenDeck")]
		public const int OpenDeck = 57;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="StartScene", friendlyName="SelectCharacterDeck")]
		public const int SelectCharacterDeck = 71;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="StartScene", friendlyName="SelectCharacterHighscores")]
		public const int SelectCharacterHighscores = 72;
		[Rewired.Dev.ActionIdFieldInfoAttribute(categoryName="StartScene", friendlyName="SelectCharacterRewards")]
		public const int SelectCharacterRewards = 73;
	}
}
