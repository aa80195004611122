/*
 * Defines an exception that carries only a caller-supplied message string.
 */
using System;

namespace DayNotezPPC
{
    public class DnzStartupException : Exception
    {
        public DnzStartupException(string message) : base (message) {;}
    }
}
