namespace CommonLibrary.Enums
{
    /// <summary>
    /// Where the program was installed from; reported as the channel.
    /// </summary>
    public enum DataServicesPlatform
    {
        /// <summary>
        /// The program's own installer
        /// </summary>
        Official,
        /// <summary>
        /// The Microsoft Store build
        /// </summary>
        MicrosoftStore,
    }
}
