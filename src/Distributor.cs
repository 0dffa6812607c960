/// <summary>
/// The build's channel (MasterMenu). DRMFree, the default, is the direct build MasterMenu's default
/// branches serve (serial "DRM Free"); Demo and Steam run through Steam.
/// </summary>
public enum Distributor
{
	DRMFree,
	Demo,
	Steam
}
