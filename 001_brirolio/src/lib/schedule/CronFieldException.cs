/*
 * An Exception subclass with no added members; one constructor forwards an explanation as the
 * message.
 */
using System;

namespace brirolio.lib.schedule
{
    public class CronFieldException : Exception
    {
        public CronFieldException()
        {
        }

        public CronFieldException(string explanation) : base(explanation)
        {
        }
    }
}
