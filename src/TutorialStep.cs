/// <summary>
/// The hint steps of the tutorials. None means no step is open. FillArea and FillAreaLower must
/// stay at 2 and 3: the level screen picks between them by casting 2 or 3.
/// </summary>
public enum TutorialStep
{
	None,
	ColourSelect,
	FillArea,
	FillAreaLower,
	CompleteMoves,
	SwitchColoursOptional,
	WorkshopOpenPuzzle,
	WorkshopColourSelect,
	WorkshopColourIn,
	WorkshopExit,
	WorkshopPublish,
	PaletteOpenPuzzle,
	OpenPalettes,
	SelectPalette,
	SpecialPalette,
	Favourite,
	Username,
	FollowPlayer,
	NewMode
}
