/*
 * Creates the PS4 device objects up front. On each InControl update it attaches a watched device
 * to InputManager, or detaches it, when its IsConnected value differs from the state stored in
 * deviceConnected. Enable registers the manager only when running on the PS4 platform.
 */
using InControl;
using System.Collections.Generic;
using UnityEngine;

// @cond nodoc
public class Playstation4InputDeviceManager : InputDeviceManager
{
	public Playstation4InputDeviceManager()
	{
		for ( var deviceIndex = 0; deviceIndex <= k_MaxDevices; deviceIndex++ )
		{
			var device = new Playstation4InputDevice( deviceIndex );
			devices.Add( device );
		}
			
		// Runs the check once at construction, so devices that are already connected are attached
		// without waiting for the first update.
		UpdateInternal( 0, 0.0f );
	}

	const int k_MaxDevices = 4;

	bool[] deviceConnected = new bool[ k_MaxDevices ];
	
	void UpdateInternal( ulong updateTick, float deltaTime )
	{
		for ( var i = 0; i < k_MaxDevices; i++ )
		{
			var device = devices[ i ] as Playstation4InputDevice;
			if ( device.IsConnected != deviceConnected[ i ] )
			{
				if ( device.IsConnected )
				{
					InputManager.AttachDevice( device );
				}
				else
				{
					InputManager.DetachDevice( device );
				}

				// Storing the new state makes attach and detach happen once per change, not on
				// every update.
				deviceConnected[ i ] = device.IsConnected;
			}
		}
	}
	
	public override void Update( ulong updateTick, float deltaTime )
	{
		UpdateInternal( updateTick, deltaTime );
	}
	
	public override void Destroy()
	{
		// Do nothing.
	}
	
	public static bool CheckPlatformSupport( ICollection<string> errors )
	{
		if ( Application.platform != RuntimePlatform.PS4 )
		{
			return false;
		}
		
		return true;
	}

	internal static bool Enable()
	{
		var supportErrors = new List<string>();
		if ( CheckPlatformSupport( supportErrors ) )
		{
			InputManager.AddDeviceManager<Playstation4InputDeviceManager>();
			return true;
		}
		else
		{
			foreach (var error in supportErrors)
			{
				InControl.Logger.LogError( error );
			}
			return false;
		}
	}
}
// @endcond
