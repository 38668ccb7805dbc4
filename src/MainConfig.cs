/// <summary>
/// Fixed settings of the game: features switched on, hint costs and limits, account name and
/// password lengths, and the publishing limit.
/// </summary>
public static class MainConfig
{
	public const bool HINTS_ENABLED = true;
	public const bool ADS_ENABLED = true;
	/// <summary>
	/// A subscription-store build without rating prompts; this build is not one.
	/// </summary>
	public const bool HATCH_VERSION = false;

	public const int STARTING_HINTS = 3;
	public const int HINT_COST_IN_CREDITS = 1;
	/// <summary>
	/// At most this many moves of a solution are offered as hints.
	/// </summary>
	public const int MAXIMUM_HINTS = 30;
	/// <summary>
	/// A solution shorter than this gets no mini hint prompt after a hint.
	/// </summary>
	public const int MIN_MOVE_COUNT_BEFORE_MINI_HINT_PROMPT = 3;
	/// <summary>
	/// Seconds without input in a puzzle before hints are offered.
	/// </summary>
	public const float INACTIVE_TIME_BEFORE_HINTS_PROMPT = 30f;

	public const int MIN_USERNAME_LENGTH = 3;
	public const int MAX_USERNAME_LENGTH = 16;
	public const int MIN_PASSWORD_LENGTH = 6;

	/// <summary>
	/// Most puzzles one account may publish.
	/// </summary>
	public const int MAXIMUM_UPLOADS = 50;
}
