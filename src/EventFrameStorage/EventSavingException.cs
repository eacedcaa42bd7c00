/*
 * An exception type that carries only a caller-supplied message.
 */
using System;

namespace EventFrameStorage;

public class EventSavingException : Exception
{
    public EventSavingException(string message) : base(message)
    {
    }
}
