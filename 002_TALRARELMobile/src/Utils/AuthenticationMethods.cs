namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Authentication methods
    /// </summary>
    public enum AuthenticationMethods
    {
        /// <summary>Caldanex One</summary>
        CaldanexOne,
        /// <summary>Café</summary>
        Café,
        /// <summary>Manual</summary>
        Manual,
        /// <summary>QRCode</summary>
        QRCode
    }
}
