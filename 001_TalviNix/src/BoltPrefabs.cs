namespace TalviNix
{
    /// <summary>
    /// Ids of the networked prefabs; the host registers the prefab behind each id.
    /// </summary>
    public static class BoltPrefabs
    {
        public static readonly Bolt.PrefabId PhotonActorEntity = new Bolt.PrefabId(1);
        public static readonly Bolt.PrefabId PhotonPlayerEntity = new Bolt.PrefabId(2);
    }
}
