namespace ZenviVio
{
    /// <summary>
    /// Marks the types that the COM tools hand to workbook macros.
    /// </summary>
    public interface IComInterface
    {
    }
}
