/* Stand-in for kernel32.dll on Mono: only GetTickCount, which MotionControl imports.
   Milliseconds since the machine started, wrapping as the Win32 counter does. */
#include <time.h>

unsigned int GetTickCount(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (unsigned int)(ts.tv_sec * 1000ULL + ts.tv_nsec / 1000000);
}
