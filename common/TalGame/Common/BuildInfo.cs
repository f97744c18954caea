namespace TalGame.Common
{
    /// <summary>
    /// What this build is. The build server replaces the placeholder constants (BRANCH, ID,
    /// IS_BUILD_SERVER) when it builds a release; a local build keeps them and counts as a dev
    /// build of branch master.
    ///
    /// The build type follows the branch: "live" builds are live, "staging" builds are staging,
    /// master (and a build without a branch) is dev; any other branch is none of the three.
    /// VERSION is the protocol version the client announces to the game server, which refuses other
    /// versions, so server and client built from this library always agree on it.
    /// </summary>
    public static class BuildInfo
    {
        /// <summary>
        /// Protocol and build version.
        /// </summary>
        public const int VERSION = 1;

        /// <summary>
        /// Build number of the build server, 0 for a local build.
        /// </summary>
        public const int ID = 0;

        /// <summary>
        /// Branch the build was made from; the unreplaced placeholder "_BRANCH_" for a local build.
        /// </summary>
        public const string BRANCH = "_BRANCH_";

        /// <summary>
        /// True when the build server made this build.
        /// </summary>
        public const bool IS_BUILD_SERVER = false;

        /// <summary>
        /// BRANCH, with the placeholder of a local build read as "master".
        /// </summary>
        public static readonly string BRANCH_OR_MASTER = BRANCH == "_BRANCH_" ? "master" : BRANCH;

        public static bool IsLive()
        {
            return BRANCH_OR_MASTER == "live";
        }

        public static bool IsStaging()
        {
            return BRANCH_OR_MASTER == "staging";
        }

        public static bool IsDev()
        {
            return BRANCH_OR_MASTER == "master";
        }

        /// <summary>
        /// True for every build that is neither live nor staging: dev builds and builds of other
        /// branches.
        /// </summary>
        public static bool IsDevOrElse()
        {
            return !IsLive() && !IsStaging();
        }

        /// <summary>
        /// Readable version, e.g. "1.0" for version 1 build 0.
        /// </summary>
        public static string Version()
        {
            return string.Format("{0}.{1}", VERSION, ID);
        }

        /// <summary>
        /// One line describing the build, e.g. "version 1.0 (master, local build)".
        /// </summary>
        public static string Text()
        {
            return string.Format("version {0} ({1}, {2})", Version(), BRANCH_OR_MASTER, IS_BUILD_SERVER ? "build server" : "local build");
        }
    }
}
