namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Connection Profile Types.
    /// </summary>
    public enum ConnectionProfileTypes
    {
        /// <summary>Voyager</summary>
        Voyager,
        /// <summary>VoyagerPlus</summary>
        VoyagerPlus,
        /// <summary>Both</summary>
        Both
    }
}
