// Stand-in for the maker's common library Yoga.Common, which no registry serves: only what the
// library calls. Operator messages go to the console, errors to stderr.
using System;

namespace Yoga.Common
{
    public enum LogMessageDegree
    {
        ERROR,
    }

    public static class Util
    {
        public static void Notify(string msg, bool isError = false)
        {
            if (isError)
                Console.Error.WriteLine(msg);
            else
                Console.WriteLine(msg);
        }

        public static void Notify2(string msg, LogMessageDegree degree)
        {
            Notify(msg, degree == LogMessageDegree.ERROR);
        }
    }
}

namespace Yoga.Common.Json
{
}
