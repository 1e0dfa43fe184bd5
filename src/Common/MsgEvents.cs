/*
 * Holds string constants, grouped by prefix into UI, common, in-game, character, hexagon,
 * customization, purchase, twister and mechanism names, that code can pass or compare instead of
 * writing literals. Each is a C# const, so at compile time its value is copied into every assembly
 * that references it, and changing a value means rebuilding those callers. Most values spell out
 * the constant's own name, but a few do not, so any matching must go by the value.
 */
namespace Common
{
	public class MsgEvents
    {
        public const string SIMULATE_TOUCH = "SIMULATE_TOUCH";

        /// <summary>
        /// The value is SHOW_UI_ARROWS, not the constant's name, so a comparison against a
        /// hand-written string must use this value.
        /// </summary>
        public const string UI_SHOW_ARROWS_FOR_ROTATION = "SHOW_UI_ARROWS";

        public const string UI_HIDE_ARROWS_FOR_ROTATION = "HIDE_UI_ARROWS";

        /// <summary>
        /// The energy bar show and hide values leave out the UI_ prefix, unlike UI_START_ENERGY_BAR
        /// below.
        /// </summary>
        public const string UI_HIDE_ENERGY_BAR = "HIDE_ENERGY_BAR";

        public const string UI_SHOW_ENERGY_BAR = "SHOW_ENERGY_BAR";

        public const string UI_START_ENERGY_BAR = "UI_START_ENERGY_BAR";

        public const string UI_TIMER_TICK = "UI_TIMER_TICK";

        /// <summary>
        /// Hidden and showed form a pair, and their values must stay distinct so that a check for
        /// one never matches the other.
        /// </summary>
        public const string UI_CHARACTER_CUSTOMIZATION_HIDDEN = "UI_CHARACTER_CUSTOMIZATION_HIDDEN";

        public const string UI_CHARACTER_CUSTOMIZATION_SHOWED = "UI_CHARACTER_CUSTOMIZATION_SHOWED";


        public const string UI_MAIN_MENU_SCROLL_PANEL_SHOWED = "UI_MAIN_MENU_SCROLL_PANEL_SHOWED";

        public const string UI_MAIN_MENU_SCROLL_PANEL_HIDDEN = "UI_MAIN_MENU_SCROLL_PANEL_HIDDEN";

        public const string UI_MAIN_MENU_INFO_PANEL_SHOWED = "UI_MAIN_MENU_INFO_PANEL_SHOWED";

        public const string UI_MAIN_MENU_INFO_PANEL_HIDDEN = "UI_MAIN_MENU_INFO_PANEL_HIDDEN";

        public const string UI_MAIN_MENU_HIDE_RECORD_DETAIL = "UI_MAIN_MENU_HIDE_RECORD_DETAIL";

        public const string UI_SHOW_PLAYGROUNDS_UNLOCKED_MESSAGE = "UI_SHOW_PLAYGROUNDS_UNLOCKED_MESSAGE";

        public const string UI_TITLE_GRAPHICS_UPDATED = "UI_TITLE_GRAPHICS_UPDATED";

        public const string UI_NEED_COINS = "UI_NEED_COINS";

        public const string UI_REMOVE_COINS = "UI_REMOVE_COINS";

        public const string UI_SHOW_DIALOG_NEED_COINS = "UI_SHOW_DIALOG_NEED_COINS";            

        public const string UI_SHOW_DIALOG_BUY_FOR_COINS = "UI_SHOW_DIALOG_NEED_COINS";
        
        public const string UI_BUY_FOR_COINS_CONFIRMED = "UI_BUY_FOR_COINS_CONFIRMED";



        /// <summary>
        /// START and END are separate strings, so code that waits for the end of a player change
        /// must compare against the END value.
        /// </summary>
        public const string COMMON_PLAYER_CHANGED_START = "COMMON_PLAYER_CHANGED_START";

        public const string COMMON_PLAYER_CHANGED_END = "COMMON_PLAYER_CHANGED_END";        

        public const string COMMON_MOVE_PROCESSED = "COMMON_MOVE_PROCESSED";

        public const string COMMON_GAME_CONTROLLER_STARTED = "COMMON_GAME_CONTROLLER_STARTED";

        public const string COMMON_ACTION_COROUTINE_STARTED = "COMMON_ACTION_COROUTINE_STARTED";

        public const string COMMON_ACTION_COROUTINE_ENDED = "COMMON_ACTION_COROUTINE_ENDED";



        public const string INGAME_PLAYER_SCORED = "INGAME_PLAYER_SCORED";

        public const string INGAME_HEALTH_BAR_EMPTY = "INGAME_HEALTH_BAR_EMPTY";

        public const string INGAME_PAUSE = "INGAME_PAUSE";

        /// <summary>
        /// One of INGAME_UNPAUSE and INGAME_UNPAUSE_FINISHED is a prefix of the other, so
        /// comparisons must be exact; a StartsWith check on the shorter value would also match the
        /// finished one.
        /// </summary>
        public const string INGAME_UNPAUSE = "INGAME_UNPAUSE";

        public const string INGAME_UNPAUSE_FINISHED = "INGAME_UNPAUSE_FINISHED";

        

        public const string CHARACTER_SELECTED = "CHARACTER_SELECTED";

        public const string CHARACTER_DESELECTED = "CHARACTER_DESELECTED";

        public const string CHARACTER_HIGHLIGHT_DISABLED = "CHARACTER_HIGHLIGHT_DISABLED";
        
        

        public const string OPEN_CASTLE_BRIDGE = "OPEN_CASTLE_BRIDGE";

        public const string CLOSE_CASTLE_BRIDGE = "CLOSE_CASTLE_BRIDGE";        

        public const string UNIT_SELECTED = "UNIT_SELECTED";

        public const string UNIT_DESELECTED = "UNIT_DESELECTED";

        public const string HEXAGON_DESELECTED_BY_CODE = "HEXAGON_DESELECTED_BY_CODE";

        public const string HEX_ARROW_MOVE_UP = "HEX_ARROW_MOVE_UP";

        public const string HEX_ARROW_MOVE_DOWN = "HEX_ARROW_MOVE_DOWN";

        public const string HEX_DETONATOR_FIRE_START = "HEX_DETONATOR_FIRE_START";

        public const string HEX_DETONATOR_FIRE_END = "HEX_DETONATOR_FIRE_END";


        

        public const string CUSTOMIZATION_CHARACTER_VIEW_SELECTED = "CUSTOMIZATION_CHARACTER_VIEW_SELECTED";

        public const string CUSTOMIZATION_USE_PRODUCT = "CUSTOMIZATION_USE_PRODUCT";

        public const string CUSTOMIZATION_CHARACTER_CHANGED = "CUSTOMIZATION_CHARACTER_CHANGED";

        public const string CUSTOMIZATION_WEAPON_CHANGED = "CUSTOMIZATION_WEAPON_CHANGED";
        

        /// <summary>
        /// From here to the end of the class, each value equals its constant's name.
        /// </summary>
        public const string FIRST_PLAYGROUND_PURCHASED = "FIRST_PLAYGROUND_PURCHASED";

        public const string PRODUCT_PURCHASED = "PRODUCT_PURCHASED";

        public const string PRODUCT_PURCHASE_FAILED = "PRODUCT_PURCHASE_FAILED";

        public const string PRODUCT_PURCHASE_CANCELLED = "PRODUCT_PURCHASE_CANCELLED";
        
        

        public const string TWISTER_START_TWISTING = "TWISTER_START_TWISTING";

        public const string TWISTER_END_TWISTING = "TWISTER_END_TWISTING";
        
        

        public const string SHOW_MESSAGE_PANEL = "SHOW_MESSAGE_PANEL";
        


        public const string FORCE_MECHANISMS_MOVEMENT_TO_END = "FORCE_MECHANISMS_MOVEMENT_TO_END";
    }
}
