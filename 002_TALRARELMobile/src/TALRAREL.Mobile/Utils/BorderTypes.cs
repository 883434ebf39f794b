namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Border Type
    /// </summary>
    public enum BorderTypes
    {
        /// <summary>Standard</summary>
        Standard,
        /// <summary>TALRAREL</summary>
        TALRAREL
    }
}
