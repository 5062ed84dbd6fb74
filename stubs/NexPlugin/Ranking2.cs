// Stand-in for the NexPlugin online library: only the ranking request modes, which the game passes to its own ABaaSGs ranking download.
namespace NexPlugin.Ranking2
{
	public enum Ranking2Mode
	{
		RANGE_RANKING,
		NEAR_RANKING,
	}
}
