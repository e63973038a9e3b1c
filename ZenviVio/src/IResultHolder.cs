/*
 * Declares a result with a success flag, a message and a Clear method.
 */
namespace ZenviVio
{
    public interface IResultHolder : IComInterface
    {
        void Clear();
        bool Success { get; set; }
        string Message { get; set; }
    }
}
