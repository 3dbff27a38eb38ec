/*
 * Possible outcomes of an attempt to show an ad.
 */
namespace TabTale.Publishing {
	public enum ShowAdResult {
		Failure,
		NoAd,
		Rewarded,
		Unrewarded
	}
}
