public static partial class Scenes
{
    static UnityEngine.GameObject Game() { return null; }
    static UnityEngine.GameObject ModCenter() { return null; }
}
