/*
 * Exception for database errors; the three constructors pass the message and inner exception
 * straight to Exception.
 */
using System;

namespace VelraTix.Sql
{
    public class DBException : Exception
    {
        public DBException() : base() { }

        public DBException(string message) : base(message) { }

        public DBException(string message, Exception ex) : base(message, ex) { }
    }
}
