/* Stand-in for a USB-RS485 adapter's driver on a pty: LD_PRELOAD shim so Mono's SerialPort opens one.
   Build: gcc -shared -fPIC -O2 -o stubs/libptyserial.so stubs/ptyserial.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <termios.h>
#include <linux/serial.h>

/* Unix98 pty slaves: /dev/pts/N, majors 136-143 */
static int ispty(int fd)
{
	struct stat st;
	return !fstat(fd, &st) && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long req, ...)
{
	static int (*real)(int, unsigned long, void *);
	va_list ap;
	va_start(ap, req);
	void *arg = va_arg(ap, void *);
	va_end(ap);
	if (!real)
		real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	if (ispty(fd))
		switch (req) {
		case TIOCMGET: /* no modem lines set */
			*(int *)arg = 0;
			return 0;
		case TIOCGSERIAL: /* custom baud rates: 14400, 128000 */
			memset(arg, 0, sizeof(struct serial_struct));
			((struct serial_struct *)arg)->baud_base = 24000000;
			return 0;
		case TIOCMBIS: case TIOCMBIC: case TIOCMSET: case TIOCSSERIAL:
			return 0;
		}
	return real(fd, req, arg);
}

/* A pty keeps CS8 and no parity whatever is asked; a real adapter takes them. */
int tcsetattr(int fd, int act, const struct termios *t)
{
	static int (*real)(int, int, const struct termios *);
	if (!real)
		real = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");
	int r = real(fd, act, t);
	return ispty(fd) ? 0 : r;
}
