namespace Zalbevan
{
    public enum BitmapRotation
    {
        /// <summary>
        /// None is 0, so an unset rotation means no rotation.
        /// </summary>
        None = 0,
        Rotate90,
        Rotate180,
        Rotate270,
    }
}
