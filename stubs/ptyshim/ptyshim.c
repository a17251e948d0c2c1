/*
 * Stand-in for the modem lines of a real serial cable (a null-modem cable), for the satellite
 * terminals' stand-ins that run on pseudo-terminals.
 *
 * Mono's System.IO.Ports.SerialPort, when it opens a port, reads and sets the modem lines
 * (TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC) and, for a non-standard baud rate, the serial info
 * (TIOCGSERIAL/TIOCSSERIAL). A pseudo-terminal has neither and answers ENOTTY/EINVAL, so Open
 * fails. Loaded with LD_PRELOAD, this library answers those requests when the real ioctl refuses
 * them: the modem lines are kept per descriptor, the serial info reads as zeros.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <linux/serial.h>

static int lines[1024];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...) = 0;
    va_list ap;
    void *arg;
    int ret;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    ret = real_ioctl(fd, request, arg);
    if (ret == 0 || (errno != ENOTTY && errno != EINVAL) || fd < 0 || fd >= 1024)
        return ret;

    switch (request) {
    case TIOCMGET:
        *(int *)arg = lines[fd] | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
        return 0;
    case TIOCMSET:
        lines[fd] = *(int *)arg;
        return 0;
    case TIOCMBIS:
        lines[fd] |= *(int *)arg;
        return 0;
    case TIOCMBIC:
        lines[fd] &= ~*(int *)arg;
        return 0;
    case TIOCGSERIAL:
        memset(arg, 0, sizeof(struct serial_struct));
        return 0;
    case TIOCSSERIAL:
        return 0;
    }
    return ret;
}
