/*
 * Thrown by frame storage when no drive accepts a frame.
 */
namespace LongTermDatabaseService.Exceptions;

public class EventSavingException : Exception
{
    public EventSavingException(string message)
        : base(message)
    {
    }
}
