/*
 * Common part of the online versus connection: the setup state of the online interface, which
 * OnlineVSModule reports through GetInterfaceSetupState.
 */
public class OnlineVSPartsBase
{
	public enum eSetupState
	{
		None,
		Ready,
		Error,
	}
}
