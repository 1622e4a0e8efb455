/*
 * Gives each screen of the GUI flow a fixed string identifier. Every value ends in _TEXT, the same
 * form as the string keys read through ResourceManager, and the class holds nothing but these
 * static readonly fields.
 */
namespace Rendavan.Gui.Util
{
	public class ScreenNames
	{
		public static readonly string WELCOME = "WELCOME_TEXT";
		public static readonly string SEARCH_PROGRESS = "SEARCHING_FOR_UPDATES_TEXT";
		public static readonly string USER_INFORMATION = "USER_INFORMATION_TEXT";
		public static readonly string PICK_LIST = "PICK_LIST_TEXT";
		public static readonly string REVIEW_UPDATES = "REVIEW_UPDATES_TEXT";
		public static readonly string INSTALL_PROGRESS = "DOWNLOADING_AND_INSTALLING_TEXT";
		public static readonly string RESULTS = "RESULTS_TEXT";
		public static readonly string UP_TO_DATE = "UP_TO_DATE_TEXT";
		public static readonly string DEFERRED = "INSTALL_DEFERRED_TEXT";
		public static readonly string SCHEDULE_UPDATES = "SCHEDULE_UPDATES_TEXT";
		public static readonly string HISTORY = "HISTORY_TEXT";
		public static readonly string HIDDEN = "RESTORE_HIDDEN_TEXT";
	}
}
