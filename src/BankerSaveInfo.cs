using System;

/// <summary>
/// The banker's investment: the day it was accepted (-1 for none), the money put in and whether
/// the return has been gathered.
/// </summary>
[Serializable]
public class BankerSaveInfo
{
	public int dayAccepted = -1;
	public int moneyInvested;
	public bool gathered;
}
