/*
 * An empty MonoBehaviour component with no fields or methods of its own.
 */
using UnityEngine;
using NexPlugin;
using NexPlugin.Ranking2;

using UnityEngine.Networking;


using static ABaaSGs;

public class NexUtilRanking2Downloader : MonoBehaviour
{
    
}
