/// <summary>
/// Holds the border type that the network code sends; it converts both ways with the global Border.
/// </summary>
public static class StructureBase
{
    public struct Border
    {
        private global::Border value;

        public static implicit operator Border(global::Border border)
        {
            return new Border { value = border };
        }

        public static implicit operator global::Border(Border border)
        {
            return border.value;
        }
    }
}
