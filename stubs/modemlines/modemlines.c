/*
 * Stand-in for the modem lines of a serial port, which a pseudo-terminal lacks. The instrument
 * stand-in talks to the program over a pty; Mono's SerialPort reads and sets the modem lines
 * (DSR, CTS, CD) with TIOCMGET/TIOCMSET and fails on a pty. Preloaded with LD_PRELOAD, this
 * library lets those calls succeed on a pty slave and reports DSR, CTS and CD up, so the port
 * opens and shows a connected device. Every other call goes to the real ioctl unchanged.
 *
 * Build: gcc -shared -fPIC -o libmodemlines.so modemlines.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

/* Pty slaves are character devices with majors 136 to 143. */
static int is_pty_slave(int fd)
{
	struct stat st;
	return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode)
		&& major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int r;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	r = real_ioctl(fd, request, arg);
	if (r == -1 && (errno == ENOTTY || errno == EINVAL)
	    && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)
	    && is_pty_slave(fd)) {
		if (request == TIOCMGET)
			*(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
		return 0;
	}
	return r;
}
