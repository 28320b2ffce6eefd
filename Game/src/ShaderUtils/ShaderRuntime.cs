namespace ShaderUtils
{
    /// <summary>
    /// Whether the game's runtime drives the materials (true) or the editor does.
    /// </summary>
    public static class ShaderRuntime
    {
        public static bool inGameRuntime = false;
    }
}
