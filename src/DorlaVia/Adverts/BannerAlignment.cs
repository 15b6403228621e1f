namespace DorlaVia.Adverts
{
    /// <summary>
    /// Banner alignment.
    /// </summary>
    public enum BannerAlignment
    {
        /// <summary>
        /// Alignment center
        /// </summary>
        Center, 
        
        /// <summary>
        /// Alignment left
        /// </summary>
        Left, 
        
        /// <summary>
        /// Alignment right
        /// </summary>
        Right
    }
}
