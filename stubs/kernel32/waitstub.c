/* Plain stand-in for the kernel32.dll function WaitForSingleObject under Mono (mapped by a
 * dllmap in Lin.exe.config), plus the two calls the vxlapi_NET stand-in uses to create and
 * signal the notification handles it hands out. A handle is an eventfd. */
#include <errno.h>
#include <poll.h>
#include <stdint.h>
#include <sys/eventfd.h>
#include <time.h>
#include <unistd.h>

#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 258
#define WAIT_FAILED -1

static long long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000LL + ts.tv_nsec / 1000000;
}

int kstub_create_event(void)
{
    return eventfd(0, EFD_NONBLOCK | EFD_CLOEXEC);
}

void kstub_set_event(int handle)
{
    uint64_t one = 1;
    if (write(handle, &one, sizeof one) < 0) { }
}

/* Returns 0 when the handle is signalled (and resets it), 258 after timeout ms (-1 waits for
 * ever), -1 on a bad handle. Signals that interrupt poll (Mono's GC uses them) do not end it. */
int WaitForSingleObject(int handle, int timeout)
{
    long long end = now_ms() + timeout;
    for (;;)
    {
        struct pollfd p = { handle, POLLIN, 0 };
        long long left = timeout < 0 ? -1 : end - now_ms();
        int r = poll(&p, 1, left < 0 && timeout >= 0 ? 0 : (int)left);
        if (r < 0 && errno == EINTR)
            continue;
        if (r == 0)
            return WAIT_TIMEOUT;
        if (r < 0 || !(p.revents & POLLIN))
            return WAIT_FAILED;
        uint64_t count;
        if (read(handle, &count, sizeof count) == sizeof count)
            return WAIT_OBJECT_0;
    }
}
