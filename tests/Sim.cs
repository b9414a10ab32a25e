using System;
using System.IO;

namespace Emotion.Tests
{
    /// <summary>
    /// What the machine's sensors would do to the simulated card, and a capture of the operator's
    /// messages.
    /// </summary>
    static class Sim
    {
        public static void Reset()
        {
            for (int card = 0; card < 2; card++)
                for (int port = 0; port < 2; port++)
                    LTDMC.InputPorts[card, port] = 0xFFFFFFFF;
            for (int axis = 0; axis < LTDMC.LatchSignals.Length; axis++)
                LTDMC.LatchSignals[axis] = 1;
        }

        public static void SetInput(int bit, bool active, int card = 0)
        {
            uint mask = 1u << (bit % 32);
            if (active)
                LTDMC.InputPorts[card, bit / 32] &= ~mask;
            else
                LTDMC.InputPorts[card, bit / 32] |= mask;
        }

        /// <summary>
        /// Runs the action and returns what it notified as an error.
        /// </summary>
        public static string Errors(Action action)
        {
            var old = Console.Error;
            var writer = new StringWriter();
            Console.SetError(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetError(old);
            }
            return writer.ToString();
        }
    }
}
