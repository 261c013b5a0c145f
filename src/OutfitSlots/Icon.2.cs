namespace OutfitSlots
{
    /// <summary>
    ///     A 16x16 picture, one character per pixel: '.' is left clear and each letter stands
    ///     for a colour.
    /// </summary>
    internal static class Icon
    {
        /// <summary>
        /// Indexed as Pixels[row][column], and all sixteen strings have to stay sixteen characters
        /// long. Letters are case-sensitive, so 'V' and 'v' are different colours.
        /// </summary>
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
}
