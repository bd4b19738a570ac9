/*
 * Part of the serial device's stand-in (stubs/device.sh), not of the program.
 * A pseudo-terminal has no modem lines, so the kernel answers the modem-line ioctls on it with
 * ENOTTY, and Mono's SerialPort.Open fails there. Loaded with LD_PRELOAD, this answers those four
 * requests with success (all lines low) where the kernel said ENOTTY; every other ioctl, and every
 * answer that is not ENOTTY, passes through unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int result;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (real_ioctl == NULL) {
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    }
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET) {
            *(int *)arg = 0;
        }
        return 0;
    }
    return result;
}
