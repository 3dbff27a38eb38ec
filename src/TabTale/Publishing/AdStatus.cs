/*
 * Readiness states of an ad, with fixed integer values 0 to 2.
 */
namespace TabTale.Publishing
{
	public enum AdStatus
	{
		Ready = 0,
		NotReady = 1, 
		Unknown = 2
	}
}
