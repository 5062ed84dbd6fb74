// Stand-in for the ABaaS Link matching library (am.abaas.Link): the matching scope values the title screen names.
namespace am.abaas.Link
{
	public enum LocationScope
	{
		SAME,
		REGION,
		ALL,
	}
}
