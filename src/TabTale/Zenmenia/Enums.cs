/*
 * Enumerations for the game's scenes, roles, entry routes, teaching steps, item categories,
 * buttons, items and sound layers.
 */
namespace TabTale.Zenmenia
{
	/// <summary>
	/// Scenes load by the member's ToString, so each name must match a scene.
	/// </summary>
	public enum GameSceneID { None, CoverPage, Map, Dress, Feed, Park, Race, Bath, Bedroom, Clinic, PhotoStudio, MakeUp }

	public enum GameCharacterTypes { Ada, Bella, Kelly, Regina }

	public enum EnteySceneClickType { From_Other, From_Map_Click }

	public enum TeachStep { None, MapPartyInvitation }

	public enum AssetCategoryType { Basic_Hair, DU_Top, DU_Bottom, DU_Glasser, DU_Hat, DU_Ornament, DU_Shoes, DU_Suit, DU_Bib }

	public enum GameButtonID { None, DressUp_PintingDone }

	public enum GameItemID { None, DressUp_Diapers }

	public enum SoundLayer { Main }
}
