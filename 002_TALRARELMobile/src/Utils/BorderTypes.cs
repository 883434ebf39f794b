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
        TALRAREL,
        /// <summary>Default, None, Line: the control's own border, as Standard</summary>
        Default = Standard, None = Standard, Line = Standard
    }
}
