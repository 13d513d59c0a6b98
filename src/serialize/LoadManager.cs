/*
 * Holds the save format version that SaveLoadManager writes with each save.
 */
namespace meldenex.serialize
{
    public static class LoadManager
    {
        public const float VER = 0.58f;
    }
}
