using Artemis.Blackboard;

namespace TalGameCommon.Data
{
    /// <summary>
    /// What the systems of a WorldRuntime read from the systems' blackboard: the world they step
    /// and the file its state is written to after each step.
    /// </summary>
    public static class WorldBlackBoard
    {
        private const string WorldEntry = "World";
        private const string SerializationFileEntry = "SerializationFile";

        public static void SetWorld(this BlackBoard blackBoard, WorldRuntime world)
        {
            blackBoard.SetEntry(WorldEntry, world);
        }

        public static WorldRuntime GetWorld(this BlackBoard blackBoard)
        {
            return blackBoard.GetEntry<WorldRuntime>(WorldEntry);
        }

        /// <summary>
        /// Path of the file the world's state is written to; null or empty writes nothing.
        /// </summary>
        public static void SetSerializationFile(this BlackBoard blackBoard, string path)
        {
            blackBoard.SetEntry(SerializationFileEntry, path);
        }

        public static string GetSerializationFile(this BlackBoard blackBoard)
        {
            return blackBoard.GetEntry<string>(SerializationFileEntry);
        }
    }
}
