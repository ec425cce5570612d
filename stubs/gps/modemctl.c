/*
 * Stand-in for a GPS receiver, part 2 of 2 (part 1 is receiver.py): an LD_PRELOAD library for
 * FindMe under Mono. Mono's SerialPort sets DTR and RTS through the modem-control ioctls, which a
 * pseudo-terminal lacks, so Open fails with "Inappropriate ioctl for device". This library answers
 * those ioctls with success and passes every other one on to the C library.
 *
 * Build: gcc -shared -fPIC -o stubs/gps/modemctl.so stubs/gps/modemctl.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *) = 0;
    va_list args;
    void *arg;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);

    switch (request) {
    case TIOCMGET:
        *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
        return 0;
    case TIOCMSET:
    case TIOCMBIS:
    case TIOCMBIC:
        return 0;
    }
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    return real_ioctl(fd, request, arg);
}
