public static partial class Scenes
{
    static UnityEngine.GameObject ModCenter() { return null; }
}
