/*
 * Component that holds a port and a NAT-punch setting, but on Awake only logs that the remote
 * console server is disabled.
 */
using UnityEngine;

namespace FlyingWormConsole3
{
    public class ConsoleProRemoteServer : MonoBehaviour
    {

        public int port = 51000;

        public bool useNATPunch = false;


        public ConsoleProRemoteServer()
        {
        }

        public void Awake()
        {
            Debug.Log("Console Pro Remote Server is disabled in release mode, please use a Development build or define DEBUG to use it");
        }

    }
}
