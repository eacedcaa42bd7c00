/*
 * An exception type that carries only a caller-supplied message.
 */
using System;

namespace EventFrameStorage;

public class MigrationException : Exception
{
    public MigrationException(string message) : base(message)
    {
    }
}
