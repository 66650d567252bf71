namespace Capture.Silverlight
{
    /// <summary>
    /// An item of a Silverlight data grid that a grid control command can resolve and request.
    /// </summary>
    internal interface IRequestableGridItem
    {
    }
}
