/*
 * Holds client-wide settings edited in the Unity inspector, and at Start overrides some of them
 * from the process environment and the command line. Each ReadEnv call replaces one field only
 * when its environment variable is set. The command-line cluster group is applied last, so it
 * takes precedence over both the inspector value and CLUSTER_GROUP.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.Serialization;

public class ClientConfig : UKUnitySingletonManuallyCreated<ClientConfig>
{
    [Header("Misc")]
    public bool ShowInfoInsteadOfLoadingScreen;

    public string TutorialServerGroup = "tutorial";
    public float DebugDrawLineTimeout = 5.0f;
    public float AddAntiZFightingRandom = 0.01f;

    [FormerlySerializedAs("FeedbackUrlWithSession")]
    public bool IsMailCheckRequired;
    public bool UseSwapsterTokenPopup;
    public bool UseSortingHack;

    public bool AllowAnySslCertificate;

    [Tooltip( "runs as a bot or similar without graphics" )]
    public bool IsHeadless;

    public string StoreUrl = "http://store.example/steam";
    public bool IsUsingServerClusters;
    public bool IsUsingCharacterServerStartNotifications;
    public string ClusterGroup;
    public bool UseSteam;
    public int GoodPingMs = 90;
    public int OkPingMs = 180;

    [Header( "Apis" )]
    public string FeedbackUrl;

    public string UrlTranslations = "http://translations.example/translations/_BRANCH_/lang__LANG_.json";
    public string UrlApiLeaderboard = "http://rest-dev.example/leaderboard/v1";
    public string UrlApiCharCreation = "http://rest-dev.example/char_creation/v1";
    public string UrlApiCluster = "http://rest-dev.example/cluster/v1";
    public string ServerListUrl;
    public string ServerListApiKey;

    [Header( "Dev" )]

    [Tooltip( "quicker loading but with broken collisions, dev only" )]
    public bool DoNotBakeCollisions;
    [Tooltip("quicker loading but without any static assets")]
    public bool DoNotCreateStaticAssets;
    [Tooltip( "quicker loading but without any roads" )]
    public bool DoNotCreateRoads;

    void Start()
    {
        if ( AllowAnySslCertificate && Debug.isDebugBuild )
        {
            ServicePointManager.ServerCertificateValidationCallback = ( sender, certificate, chain, sslPolicyErrors ) =>
            {
                return true;
            };
        }

        // Any value of USE_STEAM other than exactly "true", including "True" or "1", sets UseSteam
        // to false; leaving the variable unset keeps the inspector value.
        ReadEnv( "USE_STEAM", (s) => { this.UseSteam = s == "true"; } );
        ReadEnv( "FEEDBACK_URL", ( s ) => { this.FeedbackUrl = s; } );
        ReadEnv( "TRANSLATIONS_URL", ( s ) => { this.UrlTranslations = s; } );
        ReadEnv( "LEADERBOARD_URL", ( s ) => { this.UrlApiLeaderboard= s; } );
        ReadEnv( "CHAR_CREATION_URL", ( s ) => { this.UrlApiCharCreation= s; } );
        ReadEnv( "CLUSTER_URL", ( s ) => { this.UrlApiCluster= s; } );
        ReadEnv( "CLUSTER_GROUP", ( s ) => { this.ClusterGroup = s; } );
        ReadEnv( "SERVER_LIST_URL", ( s ) => { this.ServerListUrl = s; } );
        ReadEnv( "SERVER_LIST_KEY", ( s ) => { this.ServerListApiKey = s; } );

        // This runs after the environment reads, so --force-cluster-group wins over CLUSTER_GROUP.
        // The current ClusterGroup is passed as GetParameterValue's default argument.
        var cmd = System.Environment.GetCommandLineArgs();
        if ( UKCommandLineHelper.HasParameter( cmd, "--force-cluster-group" ) )
        {
            this.ClusterGroup = UKCommandLineHelper.GetParameterValue( cmd, "--force-cluster-group", this.ClusterGroup );
        }
    }
    
    /// <summary>
    /// Environment.GetEnvironmentVariable returns null for an unset variable, so setVal is skipped
    /// and the field keeps its value. A variable that is set is passed to setVal unchanged.
    /// </summary>
    public static void ReadEnv(string envVar, Action<string> setVal)
    {
        var s = Environment.GetEnvironmentVariable( envVar );
        if ( s != null )
        {
            setVal( s );
        }
    }
}
