/* Stand-in for Windows 10: loaded with LD_PRELOAD by stubs/win10, it makes uname() report
   the release "10.0.19045", which Mono reads as Environment.OSVersion 10.0. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <string.h>
#include <sys/utsname.h>

int uname(struct utsname *buf)
{
    int (*real_uname)(struct utsname *) = (int (*)(struct utsname *))dlsym(RTLD_NEXT, "uname");
    int result = real_uname(buf);

    if (result == 0)
        strcpy(buf->release, "10.0.19045");
    return result;
}
