namespace Lorrevia
{
    /// <summary>
    /// Named by RecipeDefinition's alias; nothing of it is called.
    /// </summary>
    public static class TimeUtils
    {
    }
}
