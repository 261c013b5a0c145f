namespace OutfitSlots;

/// <summary>
/// The shared bar's button, drawn as a 16x16 pixel grid.
/// </summary>
internal static class Icon
{
    /// <summary>K outline, V body, W lining, v highlight; '.' is transparent.</summary>
    public static readonly string[] Pixels =
    {
        "................",
        "....KKKKKKKK....",
        "...KVVWWWWVVK...",
        "..KVVVVWWVVVVK..",
        ".KVVVVVVVVVVVvK.",
        "KVVVVVVVVVVVVVvK",
        "KVVVKVVVVVVKVvvK",
        ".KKKKVVVVVvKKKK.",
        "....KVVVVVvK....",
        "....KVVVVVvK....",
        "....KVVVVVvK....",
        "....KVVVVVvK....",
        "....KVVVVvvK....",
        "....KKKKKKKK....",
        "................",
        "................",
    };
}
